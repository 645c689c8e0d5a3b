/*
 * Client proxy for the address SOAP service: AddressService.Load sends a session key and an
 * address number and returns the Address together with the service's messages. Address and Message
 * are the shapes the reply is read into. Customer.GetCustomerBySearch reaches this through
 * Address.GetSingleAddress, once for each customer's info address.
 */
namespace brarenia.fi.diamant.webServices.AdressService {
    using System.Web.Services;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AddressServiceSoap", Namespace="http://diamant-software/webservices/")]
    public partial class AddressService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public AddressService() {
            // Url is set from the application setting and is an ordinary property, so it can be
            // replaced before Load is called.
            this.Url = brarenia.fi.diamant.webServices.Properties.Settings.Default.brarenia_Diamant_lib_AdressService_AddressService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/Load", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Address Load(string session, int number, out Message[] messages) {
            // Invoke sends session and number, in this order, as the Load request and waits for
            // the reply. SOAP faults surface as exceptions, not as messages.
            object[] results = this.Invoke("Load", new object[] {
                        session,
                        number});
            // Out parameters follow the return value in the reply array, so the messages sit at
            // index 1.
            messages = ((Message[])(results[1]));
            return ((Address)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class Address {
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string FirstName { get; set; }
        public string Street { get; set; }
        public string POBox { get; set; }
        public string Postcode { get; set; }
        public string Town { get; set; }
        public string CountryByNorm { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string EMail { get; set; }
        public string Homepage { get; set; }
        /// <summary>
        /// A DateTime cannot be null, so an Address that GetSingleAddress builds empty reports
        /// DateTime.MinValue here.
        /// </summary>
        public System.DateTime ChangeDate { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class Message {
        
        /// <remarks/>
        public string Text { get; set; }
    }
}
