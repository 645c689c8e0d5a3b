namespace brarenia.fi.diamant.webServices.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ws/BAPIServices/SessionService.asmx")]
        public string brarenia_Diamant_lib_SessionService_SessionService {
            get {
                return ((string)(this["brarenia_Diamant_lib_SessionService_SessionService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ws/BAPIServices/IIBTransactionService.asmx")]
        public string brarenia_Diamant_lib_InvoiceInBookService_IIBTransactionService {
            get {
                return ((string)(this["brarenia_Diamant_lib_InvoiceInBookService_IIBTransactionService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ws/BAPIServices/TaxCodeService.asmx")]
        public string brarenia_Diamant_lib_TaxCodeService_TaxCodeService {
            get {
                return ((string)(this["brarenia_Diamant_lib_TaxCodeService_TaxCodeService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ws/BAPIServices/VendorService.asmx")]
        public string brarenia_Diamant_lib_VendorService_VendorService {
            get {
                return ((string)(this["brarenia_Diamant_lib_VendorService_VendorService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ws/BAPIServices/CustomerService.asmx")]
        public string brarenia_Diamant_lib_CustomerService_CustomerService {
            get {
                return ((string)(this["brarenia_Diamant_lib_CustomerService_CustomerService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ws/BAPIServices/AddressService.asmx")]
        public string brarenia_Diamant_lib_AdressService_AddressService {
            get {
                return ((string)(this["brarenia_Diamant_lib_AdressService_AddressService"]));
            }
        }
    }
}
