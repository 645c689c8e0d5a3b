/*
 * Client proxy for the session SOAP service: Login returns a session key for a user, password and
 * company number, and Logout ends that session. The other services take this key as their session
 * parameter, and UserSession wraps both calls.
 */
namespace brarenia.fi.diamant.webServices.SessionService {
    using System.Web.Services;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SessionServiceSoap", Namespace="http://diamant-software/webservices/")]
    public partial class SessionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public SessionService() {
            // The default Url comes from the application setting. UserSession passes the service
            // through HtmlHelper.CorrectURL, and Login also hands it the configured URL root,
            // before either call.
            this.Url = brarenia.fi.diamant.webServices.Properties.Settings.Default.brarenia_Diamant_lib_SessionService_SessionService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/Login", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Login(string user, string password, int company, out Message[] messages) {
            // The company goes out as an int. UserSession.Login converts the configured CompanyID
            // with Convert.ToInt32, so a non-numeric setting throws before any request is sent.
            object[] results = this.Invoke("Login", new object[] {
                        user,
                        password,
                        company});
            messages = ((Message[])(results[1]));
            // The key is read as a string from index 0, and UserSession.Login passes it on
            // unchanged to its caller.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/Logout", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool Logout(string session, out Message[] messages) {
            object[] results = this.Invoke("Logout", new object[] {
                        session});
            // LogMessage.WriteMessages has an overload for this Message type, which logs each Text
            // as a warning and joins the texts into one.
            messages = ((Message[])(results[1]));
            return ((bool)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class Message {
        
        /// <remarks/>
        public string Text { get; set; }
    }
}
