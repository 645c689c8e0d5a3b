using System.Collections.Generic;
using System.Web.Services.Protocols;
using brarenia.fi.diamant.webServices.VendorService;
using brarenia.dv;
using DiamantVendor = brarenia.fi.diamant.webServices.VendorService.Vendor;
using DiamantAddress = brarenia.fi.diamant.webServices.AdressService.Address;
using AddressMessage = brarenia.fi.diamant.webServices.AdressService.Message;


namespace brarenia.fi.diamant.lib
{
    /// <summary>
    /// Reads vendors from the vendor service and maps them, with their info address when requested,
    /// onto flat objects.
    /// </summary>
    internal static class Vendor
    {
        /// <summary>
        /// Suchen der Kreditoren mit der gewünschtne AccountNo im Diamant
        /// </summary>
        /// <param name="sessionKey">Diamant sessionKey</param>
        /// <param name="AccountNo">AccountNo im Diamant, kann mit * auf den Inhalt eingeschränkt werden</param>
        /// <param name="message">Messages in case of an error</param>
        /// <param name="loadAddress">Compolete Address should be loaded or not, form false for faster service calls</param>
        /// <param name="timeout">Services can be pretty stow, custome timeout</param>
        /// <returns></returns>
        internal static List<XdvObject> GetVendorBySearch(string sessionKey, string AccountNo, out Message[] message
            , bool loadAddress = true
            , int timeout = 3000000)
        {
            List<XdvObject> result = new List<XdvObject>();

            VendorService service = HtmlHelper.CorrectURL(new VendorService()) as VendorService;
            message = null;
            // The default timeout of 3000000 ms is 50 minutes, since loading all vendors can be
            // slow.
            service.Timeout = timeout;
            DiamantVendor vendor = new DiamantVendor();
            // The account number doubles as the key filter; "*" selects all vendors.
            vendor.Key = AccountNo;

            SearchParameters par = new SearchParameters();

            DiamantVendor[] venArray = service.LoadTab(sessionKey, vendor, 0, FieldToLoad(), par, out message);

            if (venArray == null)
                return result;

            foreach (DiamantVendor ven in venArray)
            {
                // get the addresses one by one
                DiamantAddress address = new DiamantAddress();
                // Vendors without an info address, or calls with loadAddress false, get an empty
                // address so the mapping still finds all fields.
                if (loadAddress && ven.InfoAddressNo != 0)
                {
                    AddressMessage[] addressMessages;
                    // Each address is a separate service call, so loading addresses costs one
                    // extra round trip per vendor.
                    address = Address.GetSingleAddress(sessionKey, ven.InfoAddressNo, out addressMessages, true);
                }

                result.Add(ConvertToXdvObject(ven, address));
            }
            return result;
        }

        /// <summary>
        /// Alle Kreditoren des Mandanten im Diamant auslesen.
        /// Um die Last des Webservices zu verringern bei Bedarf loadAddress disablen
        /// </summary>
        /// <param name="sessionKey">Session of Diamant</param>
        /// <param name="message">Messages in case of an error</param>
        /// <param name="loadAddress">Vendor without Addres load is much faster</param>
        /// <param name="timeout">Web services sometimes are slow for response. adjust timeout</param>
        /// <returns>List of XdvObject with all the requested Information</returns>
        internal static List<XdvObject> GetAllVendor(string sessionKey, out Message[] message
            , bool loadAddress = true
            , int timeout = 3000000)
        {
            // "*" as the search key returns every vendor of the client.
            return GetVendorBySearch(sessionKey, "*", out message, loadAddress, timeout);
        }

        /// <summary>
        /// Struktur des Rückgabeobjekts für den Kreditor festlegen
        /// </summary>
        /// <returns></returns>
        private static VendorUsedFields FieldToLoad()
        {
            // Only these fields come back from the service; others read in ConvertToXdvObject stay
            // at their defaults.
            VendorUsedFields usedFields = new VendorUsedFields();
            usedFields.TaxCode = "Y";
            usedFields.TaxNumber = "Y";
            usedFields.VATIdentNo = "Y";
            usedFields.Key = "Y";
            usedFields.InfoAddressNo = "Y";
            usedFields.GeneralLedgerAcc = "Y";
            usedFields.IBANNumber = "Y";
            usedFields.AccountNo = "Y";
            usedFields.ChangeDate = "Y";
            usedFields.Class = "Y";
            usedFields.CustomerID = "Y";
            usedFields.TaxNumber = "Y";
            usedFields.BankSwift = "Y";
            usedFields.PaymentCondition = "Y";
            return usedFields;
        }

        /// <summary>
        /// Converts Diamant vendor and adress data to xdvobject
        /// </summary>
        /// <param name="account"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        internal static XdvObject ConvertToXdvObject(PersAccount account, DiamantAddress address)
        {
            // Field names follow the document side: AccountNo becomes both CustomerID and
            // Account1, the ledger account becomes Account2, VATIdentNo becomes TaxNumber and
            // TaxNumber becomes TaxId.
            XdvObject xdvObject = new XdvObject();
            xdvObject.SetPropertyValue("Key", account.Key);
            xdvObject.SetPropertyValue("CustomerID", account.AccountNo);
            xdvObject.SetPropertyValue("TaxNumber", account.VATIdentNo);
            xdvObject.SetPropertyValue("TaxId", account.TaxNumber);
            xdvObject.SetPropertyValue("PaymentTerms", account.PaymentCondition);
            xdvObject.SetPropertyValue("Account2", account.GeneralLedgerAcc);
            xdvObject.SetPropertyValue("Account1", account.AccountNo);

            xdvObject.SetPropertyValue("Iban1", account.IBANNumber);
            xdvObject.SetPropertyValue("Bic1", account.BankSwift);

            xdvObject.SetPropertyValue("Telephone", address.Telephone);
            xdvObject.SetPropertyValue("Telefax", address.Fax);
            xdvObject.SetPropertyValue("EMail", address.EMail);
            xdvObject.SetPropertyValue("Website", address.Homepage);
            xdvObject.SetPropertyValue("CustomerName", address.Name1);
            xdvObject.SetPropertyValue("Address1", address.Street);
            xdvObject.SetPropertyValue("Address2", address.POBox);

            xdvObject.SetPropertyValue("Country", address.CountryByNorm);
            xdvObject.SetPropertyValue("Postcode", address.Postcode);
            xdvObject.SetPropertyValue("City", address.Town);

            xdvObject.SetPropertyValue("FirstName", address.FirstName);
            xdvObject.SetPropertyValue("Name1", address.Name1);
            xdvObject.SetPropertyValue("Name2", address.Name2);
            xdvObject.SetPropertyValue("Name3", address.Name3);
            xdvObject.SetPropertyValue("ChangeDateAddress", address.ChangeDate);
            xdvObject.SetPropertyValue("ChangeDateCreditor", account.ChangeDate);

            // The remaining properties are added empty so every vendor object has the same
            // property set.
            xdvObject.SetPropertyValue("GlobalId", "");
            xdvObject.SetPropertyValue("CostCenter", "");
            xdvObject.SetPropertyValue("BookingKey", "");
            xdvObject.SetPropertyValue("PaymentKey", "");
            xdvObject.SetPropertyValue("PatternDocumentDate", "");
            xdvObject.SetPropertyValue("PatternOwnOrderNumber", "");
            xdvObject.SetPropertyValue("PatternDeliveryDate", "");
            xdvObject.SetPropertyValue("PatternDocumentNumber", "");
            xdvObject.SetPropertyValue("PatternPaymentReference", "");
            xdvObject.SetPropertyValue("PatternCreditor", "");

            return xdvObject;
        }
    }
}
