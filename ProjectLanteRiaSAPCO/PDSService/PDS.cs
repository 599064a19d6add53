/*
 * Wraps one remote SOAP operation that takes a cookie string and an XML string and returns a
 * string. Calls can be synchronous, or split into a Begin/End pair, and every call goes to the
 * endpoint in Url.
 */
namespace Project.LanteRia.SAP.CO.PDSService {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    
    
    [System.Web.Services.WebServiceBindingAttribute(Name="CMainSoapBinding", Namespace="http://tempuri.org/wsdl/")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public PDS() {
            // Default endpoint; callers can assign Url before any call to target another server.
            this.Url = "http://ServerName/ProjectServer/PDS.WSDL";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://tempuri.org/action/CMain.SoapXMLRequest", RequestNamespace="http://tempuri.org/message/", ResponseNamespace="http://tempuri.org/message/")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string SoapXMLRequest(string sCookie, string sXML) {
            // Arguments are sent in this order as the RPC operation's parameters.
            object[] results = this.Invoke("SoapXMLRequest", new object[] {
                        sCookie,
                        sXML});
            // The return value, read from the "Result" element, arrives as the first array entry.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSoapXMLRequest(string sCookie, string sXML, System.AsyncCallback callback, object asyncState) {
            // The returned IAsyncResult must later be passed to EndSoapXMLRequest to get the
            // string.
            return this.BeginInvoke("SoapXMLRequest", new object[] {
                        sCookie,
                        sXML}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndSoapXMLRequest(System.IAsyncResult asyncResult) {
            // Waits for completion if needed, and any fault from the call is raised here.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
