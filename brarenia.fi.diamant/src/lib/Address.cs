using brarenia.fi.diamant.webServices.AdressService;
using DiamantAddress = brarenia.fi.diamant.webServices.AdressService.Address;

namespace brarenia.fi.diamant.lib
{
    /// <summary>
    /// Loads single addresses from the address service.
    /// </summary>
    internal static class Address
    {
        /// <summary>
        /// Eine Adresse mit ihrer Nummer aus Diamant laden
        /// </summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="addressNo">Nummer der Adresse</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <param name="emptyIfMissing">Return an empty address instead of null when none is found</param>
        /// <returns>The address</returns>
        internal static DiamantAddress GetSingleAddress(string sessionKey, int addressNo, out Message[] messages, bool emptyIfMissing)
        {
            AddressService service = HtmlHelper.CorrectURL(new AddressService()) as AddressService;
            DiamantAddress address = service.Load(sessionKey, addressNo, out messages);
            return address == null && emptyIfMissing ? new DiamantAddress() : address;
        }
    }
}
