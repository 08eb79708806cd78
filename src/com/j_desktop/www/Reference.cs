/*
 * Client proxy for an XML web service at a fixed URL, exposing operations to read the caller's
 * external IP, check for updates, publish and retrieve an IP under an email account, and test
 * reachability. Each operation has a blocking method that passes its arguments to Invoke and casts
 * the first result. A Begin/End pair runs the same call asynchronously. Update is the reply object
 * of CheckUpdate, filled by XML deserialization.
 */
namespace J_Desktop.com.j_desktop.www {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// SoapHttpClientProtocol carries out the HTTP transport and SOAP serialization; these
    /// attributes give the binding name and XML namespace every call uses.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GeneralSoap", Namespace="http://www.service-host.example/")]
    public class General : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Url is a settable property, so callers can point the proxy at another endpoint after
        /// construction.
        /// </summary>
        public General() {
            this.Url = "http://www.service-host.example/General.asmx";
        }
        
        /// <summary>
        /// Sends a request with no arguments and returns the string in the first result slot; a
        /// SOAP fault from the server surfaces as a SoapException from Invoke.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.service-host.example/GetExternalIP", RequestNamespace="http://www.service-host.example/", ResponseNamespace="http://www.service-host.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetExternalIP() {
            object[] results = this.Invoke("GetExternalIP", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the same call without blocking; the returned IAsyncResult must be passed to
        /// EndGetExternalIP, which blocks until the reply arrives and extracts the result.
        /// </summary>
        public System.IAsyncResult BeginGetExternalIP(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetExternalIP", new object[0], callback, asyncState);
        }
        
        public string EndGetExternalIP(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends the caller's version string and returns the deserialized Update describing what
        /// the service offers.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.service-host.example/CheckUpdate", RequestNamespace="http://www.service-host.example/", ResponseNamespace="http://www.service-host.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Update CheckUpdate(string strCurrentVersion) {
            object[] results = this.Invoke("CheckUpdate", new object[] {
                        strCurrentVersion});
            return ((Update)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckUpdate(string strCurrentVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckUpdate", new object[] {
                        strCurrentVersion}, callback, asyncState);
        }
        
        public Update EndCheckUpdate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Update)(results[0]));
        }
        
        /// <summary>
        /// The argument array must list values in the same order as the method's parameters,
        /// because Invoke maps them by position onto this signature.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.service-host.example/PingPong", RequestNamespace="http://www.service-host.example/", ResponseNamespace="http://www.service-host.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool PingPong(int iPort, bool bHTTPS, string strUsername, string strPassword) {
            object[] results = this.Invoke("PingPong", new object[] {
                        iPort,
                        bHTTPS,
                        strUsername,
                        strPassword});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginPingPong(int iPort, bool bHTTPS, string strUsername, string strPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PingPong", new object[] {
                        iPort,
                        bHTTPS,
                        strUsername,
                        strPassword}, callback, asyncState);
        }
        
        public bool EndPingPong(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Unlike PingPong, the port travels here as a string along with a protocol string; the
        /// boolean reply comes from the first result slot.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.service-host.example/PublishIP", RequestNamespace="http://www.service-host.example/", ResponseNamespace="http://www.service-host.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool PublishIP(string strEmail, string strPassword, string strProtocol, string strPort) {
            object[] results = this.Invoke("PublishIP", new object[] {
                        strEmail,
                        strPassword,
                        strProtocol,
                        strPort});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginPublishIP(string strEmail, string strPassword, string strProtocol, string strPort, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishIP", new object[] {
                        strEmail,
                        strPassword,
                        strProtocol,
                        strPort}, callback, asyncState);
        }
        
        public bool EndPublishIP(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Looks up an IP under the given account and returns it as a string.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.service-host.example/RetrieveIP", RequestNamespace="http://www.service-host.example/", ResponseNamespace="http://www.service-host.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RetrieveIP(string strEmail, string strPassword) {
            object[] results = this.Invoke("RetrieveIP", new object[] {
                        strEmail,
                        strPassword});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRetrieveIP(string strEmail, string strPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RetrieveIP", new object[] {
                        strEmail,
                        strPassword}, callback, asyncState);
        }
        
        public string EndRetrieveIP(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
    
    /// <summary>
    /// XmlSerializer fills these public fields by element name in the service namespace; a missing
    /// element leaves the field at false, 0 or null.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.service-host.example/")]
    public class Update {
        
        public bool Newer;
        
        public int Size;
        
        public string URL;
        
        public string Version;
        
        public string Description;
    }
}
