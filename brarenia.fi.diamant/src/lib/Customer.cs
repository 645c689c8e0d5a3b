using System.Collections.Generic;
using brarenia.fi.diamant.webServices.CustomerService;
using brarenia.dv;
using DiamantCustomer = brarenia.fi.diamant.webServices.CustomerService.Customer;
using DiamantAddress = brarenia.fi.diamant.webServices.AdressService.Address;
using AddressMessage = brarenia.fi.diamant.webServices.AdressService.Message;

namespace brarenia.fi.diamant.lib
{
    /// <summary>
    /// Reads customers from the customer service; the twin of Vendor, mapped the same way.
    /// </summary>
    internal static class Customer
    {
        /// <summary>
        /// Suchen der Debitoren mit der gewünschten AccountNo im Diamant
        /// </summary>
        /// <param name="sessionKey">Diamant sessionKey</param>
        /// <param name="AccountNo">AccountNo im Diamant, kann mit * auf den Inhalt eingeschränkt werden</param>
        /// <param name="message">Messages in case of an error</param>
        /// <param name="loadAddress">Load the info address of each customer too</param>
        /// <param name="timeout">Custom timeout of the service call</param>
        /// <returns>The customers found, an empty list when none</returns>
        internal static List<XdvObject> GetCustomerBySearch(string sessionKey, string AccountNo, out Message[] message
            , bool loadAddress = true
            , int timeout = 3000000)
        {
            List<XdvObject> result = new List<XdvObject>();

            CustomerService service = HtmlHelper.CorrectURL(new CustomerService()) as CustomerService;
            service.Timeout = timeout;
            DiamantCustomer customer = new DiamantCustomer();
            customer.Key = AccountNo;

            DiamantCustomer[] cusArray = service.LoadTab(sessionKey, customer, 0, null, new SearchParameters(), out message);
            if (cusArray == null)
                return result;

            foreach (DiamantCustomer cus in cusArray)
            {
                DiamantAddress address = new DiamantAddress();
                if (loadAddress && cus.InfoAddressNo != 0)
                {
                    AddressMessage[] addressMessages;
                    address = Address.GetSingleAddress(sessionKey, cus.InfoAddressNo, out addressMessages, true);
                }
                result.Add(Vendor.ConvertToXdvObject(cus, address));
            }
            return result;
        }
    }
}
