/*
 * Client for the tax code SOAP service. TaxCodeService, built on SoapHttpClientProtocol, sends
 * LoadTab as a document/literal wrapped call to the URL taken from the application settings. The
 * XML serializer maps the request and answer onto TaxCode, TaxCodeUsedFields, SearchParameters and
 * Message in the diamant-software webservices namespace. LoadTab returns the tax codes found and
 * passes the server's messages back through an out parameter. TaxCodeUsedFields and
 * SearchParameters declare no members here, so they carry no fields on the wire.
 */
namespace brarenia.fi.diamant.webServices.TaxCodeService {
    using System.Web.Services;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TaxCodeServiceSoap", Namespace="http://diamant-software/webservices/")]
    public partial class TaxCodeService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public TaxCodeService() {
            // The endpoint is read from the settings when the proxy is built, so another server is
            // reached by changing that setting or by assigning Url before the first call.
            this.Url = brarenia.fi.diamant.webServices.Properties.Settings.Default.brarenia_Diamant_lib_TaxCodeService_TaxCodeService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/LoadTab", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TaxCode[] LoadTab(string session, TaxCode search, int flags, TaxCodeUsedFields fields_to_load, SearchParameters search_parameters, out Message[] messages) {
            // Invoke serializes the five arguments, in this order, as children of a LoadTab
            // element. It returns the method's result first and then the out values in declaration
            // order, so the tax codes are at index 0 and the messages at index 1. A SOAP fault
            // from the server is thrown as a SoapException here, and then no messages are
            // returned.
            object[] results = this.Invoke("LoadTab", new object[] {
                        session,
                        search,
                        flags,
                        fields_to_load,
                        search_parameters});
            messages = ((Message[])(results[1]));
            return ((TaxCode[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class TaxCode {
        
        /// <remarks/>
        public string Key { get; set; }
        
        /// <remarks/>
        public string Text { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class TaxCodeUsedFields {
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class SearchParameters {
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class Message {
        
        /// <remarks/>
        public string Text { get; set; }
    }
}
