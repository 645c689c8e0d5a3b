/*
 * Client proxy for the incoming-invoice SOAP service: IIBTransactionService saves, saves and
 * posts, loads, searches and deletes IIBTransaction records. Each call takes the session key and
 * returns the service's messages. An IIBTransaction carries account assignments with cost data,
 * and workflows made of steps. Value-type members paired with an XmlIgnore Specified flag are
 * written by XmlSerializer only when that flag is true, so a caller must set the flag as well as
 * the value.
 */
namespace brarenia.fi.diamant.webServices.InvoiceInBookService {
    using System.Web.Services;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IIBTransactionServiceSoap", Namespace="http://diamant-software/webservices/")]
    public partial class IIBTransactionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public IIBTransactionService() {
            // Url comes from the application setting and, as an ordinary property, can be replaced
            // before the first call.
            this.Url = brarenia.fi.diamant.webServices.Properties.Settings.Default.brarenia_Diamant_lib_InvoiceInBookService_IIBTransactionService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/Save", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool Save(string session, IIBTransaction data, int flags, IIBTransactionUsedFields fields_to_save, out string key, out Message[] messages) {
            // Save and SaveAndPost send the same four parameters in this order and read the same
            // reply shape. The only difference between them is the SOAP operation named.
            object[] results = this.Invoke("Save", new object[] {
                        session,
                        data,
                        flags,
                        fields_to_save});
            // Out parameters follow the return value in the reply array: index 1 is the key of the
            // saved record and index 2 the messages.
            key = ((string)(results[1]));
            messages = ((Message[])(results[2]));
            // Unboxing to bool throws if the reply holds null here, so a missing result raises an
            // exception instead of reading as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/SaveAndPost", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SaveAndPost(string session, IIBTransaction data, int flags, IIBTransactionUsedFields fields_to_save, out string key, out Message[] messages) {
            object[] results = this.Invoke("SaveAndPost", new object[] {
                        session,
                        data,
                        flags,
                        fields_to_save});
            key = ((string)(results[1]));
            messages = ((Message[])(results[2]));
            // Same layout as Save: result at index 0, key at 1, messages at 2.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/Load", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public IIBTransaction Load(string session, string key, int flags, IIBTransactionUsedFields fields_to_load, out Message[] messages) {
            // Load takes a record key as a string, the same kind of value that Save and
            // SaveAndPost hand back through key.
            object[] results = this.Invoke("Load", new object[] {
                        session,
                        key,
                        flags,
                        fields_to_load});
            messages = ((Message[])(results[1]));
            // The record is cast straight from index 0, so a reply without one yields null.
            return ((IIBTransaction)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/LoadTab", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public IIBTransaction[] LoadTab(string session, IIBTransaction search, int flags, IIBTransactionUsedFields fields_to_load, SearchParameters search_parameters, out Message[] messages) {
            // LoadTab takes an IIBTransaction as the search value, as CustomerService.LoadTab
            // takes a Customer, and returns an array.
            object[] results = this.Invoke("LoadTab", new object[] {
                        session,
                        search,
                        flags,
                        fields_to_load,
                        search_parameters});
            messages = ((Message[])(results[1]));
            // The cast lets a null array through, so callers check it before iterating.
            return ((IIBTransaction[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://diamant-software/webservices/DeleteTransaction", RequestNamespace="http://diamant-software/webservices/", ResponseNamespace="http://diamant-software/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteTransaction(string session, IIBTransaction data, out Message[] messages) {
            // DeleteTransaction sends the whole IIBTransaction, not only its key, and reads the
            // bool at index 0 and the messages at index 1.
            object[] results = this.Invoke("DeleteTransaction", new object[] {
                        session,
                        data});
            messages = ((Message[])(results[1]));
            return ((bool)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class IIBTransaction {
        public string Key { get; set; }
        /// <summary>
        /// IIBStatus has no Specified flag, so it is always written, as 0 when left unset.
        /// </summary>
        public int IIBStatus { get; set; }
        public string Barcode { get; set; }
        public string TransactionType { get; set; }
        public System.DateTime TransDate { get; set; }
        /// <summary>
        /// With TransDateSpecified false, TransDate stays out of the request even when a date is
        /// set. When XmlSerializer reads a reply that contains the element, it sets the flag to
        /// true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransDateSpecified { get; set; }
        public string TransNumber { get; set; }
        public int TransNumberIntern { get; set; }
        /// <summary>
        /// Same pairing for TransNumberIntern: 0 with the flag false is not sent, while 0 with the
        /// flag true is sent as 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransNumberInternSpecified { get; set; }
        public string PostingPeriod { get; set; }
        /// <summary>
        /// DateOfReceipt has no Specified flag, so it is always written; left unset, it goes out as
        /// 0001-01-01T00:00:00.
        /// </summary>
        public System.DateTime DateOfReceipt { get; set; }
        /// <summary>
        /// A null array is left out of the XML, while an empty array is written as an empty
        /// element.
        /// </summary>
        public AccountAssignment[] AccountAssignmentTab { get; set; }
        public Workflow[] WorkflowTab { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class AccountAssignment {
        public string AccountNo { get; set; }
        public decimal Debit { get; set; }
        /// <summary>
        /// Debit and Credit each need their own flag. For example, Debit 100.00 with DebitSpecified
        /// true and CreditSpecified false sends only the debit amount.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DebitSpecified { get; set; }
        public decimal Credit { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreditSpecified { get; set; }
        public string Text { get; set; }
        public int TaxCode { get; set; }
        /// <summary>
        /// TaxCode is sent only when TaxCodeSpecified is true, so code 0 and no code can be told
        /// apart.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TaxCodeSpecified { get; set; }
        public CAccData[] CAccDataTab { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class CAccData {
        public string CostObject { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class Workflow {
        public WorkflowStep[] WFStepTab { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class WorkflowStep {
        public string ActivityAbbreviation { get; set; }
        public string User { get; set; }
        public System.DateTime Date { get; set; }
        /// <summary>
        /// Date and State of a workflow step follow the same rule: each is written only when its
        /// Specified flag is true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateSpecified { get; set; }
        public int State { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StateSpecified { get; set; }
        public string Comment { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diamant-software/webservices/")]
    public partial class IIBTransactionUsedFields {
        /// <summary>
        /// Every member is a string, including those named like int or DateTime fields of
        /// IIBTransaction, and XmlSerializer leaves null members out of the request.
        /// </summary>
        public string IIBStatus { get; set; }
        public string Key { get; set; }
        public string TransNumber { get; set; }
        public string TransactionType { get; set; }
        public string TransDate { get; set; }
        public string PostingPeriod { get; set; }
        public string DateOfReceipt { get; set; }
        public string AccountAssignmentTab { get; set; }
        public string WorkflowTab { get; set; }
        public string BYTransNumberIntern { get; set; }
        public string InternalTransNo { get; set; }
        public string NumberOfPeriods { get; set; }
        public string TransNumberIntern { get; set; }
        public string Currency { get; set; }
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
