/*
 * Client proxy for the customer SOAP service: LoadTab sends a search Customer and returns the
 * customers found, together with the service's messages. Customer adds nothing to the vendor
 * service's PersAccount, which is why Customer.GetCustomerBySearch can hand each result to
 * Vendor.ConvertToXdvObject. CustomerUsedFields and SearchParameters have no members, so an
 * instance of either carries no values.
 */
namespace brarenia.fi.diamant.webServices.CustomerService {
    using System.Web.Services;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomerServiceSoap", Namespace="http://diamant-software/webservices/")]
    public partial class CustomerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public CustomerService() {
            // The starting Url is the application setting for this service. As an ordinary
            // property, it can be changed before LoadTab runs.
            this.Url = brarenia.fi.diamant.webServices.Properties.Settings.Default.brarenia_Diamant_lib_CustomerService_CustomerService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/LoadTab", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Customer[] LoadTab(string session, Customer search, int flags, CustomerUsedFields fields_to_load, SearchParameters search_parameters, out Message[] messages) {
            // GetCustomerBySearch calls this with only Key set on the search Customer, flags 0,
            // fields_to_load null and an empty SearchParameters. Beforehand it sets Timeout, in
            // milliseconds, to 3,000,000 by default, which is 50 minutes for this one call.
            object[] results = this.Invoke("LoadTab", new object[] {
                        session,
                        search,
                        flags,
                        fields_to_load,
                        search_parameters});
            // The reply array holds the return value at index 0 and the out parameter after it, so
            // the messages come from index 1.
            messages = ((Message[])(results[1]));
            // The cast passes null through, and GetCustomerBySearch answers a null array with an
            // empty list.
            return ((Customer[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class Customer : brarenia.fi.diamant.webServices.VendorService.PersAccount {
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class CustomerUsedFields {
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
