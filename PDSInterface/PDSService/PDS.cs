/*
 * Client proxy for a SOAP RPC operation, SoapXMLRequest, which sends a cookie string and an XML
 * string and returns a string result. It can be called synchronously or through a Begin/End
 * asynchronous pair. The endpoint URL is fixed at construction from application settings, with a
 * built-in fallback address.
 */
namespace PDSInterface.PDSService {
    using System;
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CMainSoapBinding", Namespace="http://tempuri.org/wsdl/")]
    public class PDS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public PDS() {
            // When this appSettings key is absent the lookup returns null, so the hard-coded
            // address below is used.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["PDSSample.PDSService.PDS"];
            if ((urlSetting != null)) {
                this.Url = (urlSetting + "");
            }
            else {
                this.Url = "http://project-server.example/ProjectServer/PDS.WSDL";
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://tempuri.org/action/CMain.SoapXMLRequest", RequestNamespace="http://tempuri.org/message/", ResponseNamespace="http://tempuri.org/message/")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string SoapXMLRequest(string sCookie, string sXML) {
            // Arguments go in the order the RPC expects, and the single return value arrives as
            // the first results element.
            object[] results = this.Invoke("SoapXMLRequest", new object[] {
                        sCookie,
                        sXML});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSoapXMLRequest(string sCookie, string sXML, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SoapXMLRequest", new object[] {
                        sCookie,
                        sXML}, callback, asyncState);
        }
        
        /// <summary>
        /// Pass the IAsyncResult from BeginSoapXMLRequest; this completes that call and returns its
        /// first result as a string.
        /// </summary>
        public string EndSoapXMLRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
