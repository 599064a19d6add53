/*
 * Sends a cookie string and an XML request string to one SOAP RPC operation and returns the reply
 * string. The call can run synchronously, or be started with BeginSoapXMLRequest and then finished
 * by passing the returned IAsyncResult to EndSoapXMLRequest.
 */
namespace SAPCOPDSExtender.PDSService {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CMainSoapBinding", Namespace="http://tempuri.org/wsdl/")]
    public class PDS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public PDS() {
            // Every call goes to this address unless Url is set again after construction.
            this.Url = "http://ServerName/ProjectServer/PDS.WSDL";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://tempuri.org/action/CMain.SoapXMLRequest", RequestNamespace="http://tempuri.org/message/", ResponseNamespace="http://tempuri.org/message/")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string SoapXMLRequest(string sCookie, string sXML) {
            // The two arguments are sent in this order as the operation's RPC parameters.
            object[] results = this.Invoke("SoapXMLRequest", new object[] {
                        sCookie,
                        sXML});
            // The reply's "Result" element is the first entry of the results array.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSoapXMLRequest(string sCookie, string sXML, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SoapXMLRequest", new object[] {
                        sCookie,
                        sXML}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndSoapXMLRequest(System.IAsyncResult asyncResult) {
            // Waits until the call started by BeginSoapXMLRequest completes, and rethrows any
            // fault it raised.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
