/*
 * Loads the tax codes matched by an empty TaxCode template from TaxCodeService and returns each
 * one as an XdvObject holding only its Key and Text. The proxy gets its URL and credentials from
 * HtmlHelper's static state through CorrectURL.
 */
using System.Collections.Generic;
using System.Web.Services.Protocols;
using brarenia.fi.diamant.webServices.TaxCodeService;
using brarenia.dv;

namespace brarenia.fi.diamant.lib
{
    internal static class TaxValues
    {
        /// <summary>
        /// Alle TaxCodes des Mandanten abfragen per Service
        /// </summary>
        /// <param name="sessionKey">Session Key</param>
        /// <param name="messages">Messages in case of an error</param>
        /// <returns>TaxCodes in XdvObject-Format</returns>
        internal static List<XdvObject> GetAllTaxCodes(string sessionKey, out Message[] messages)
        {
            List<XdvObject> taxValues = new List<XdvObject>();

            TaxCodeService service = HtmlHelper.CorrectURL(new TaxCodeService()) as TaxCodeService;
            TaxCode taxCode = new TaxCode();
            // Null field and search parameters are passed, so the service applies its own defaults
            // for both.
            TaxCode[] taxCodes = service.LoadTab(sessionKey, taxCode, 0, null, null, out messages);
            // A null answer gives an empty list rather than null, and messages still holds what
            // the service returned.
            if (taxCodes != null)
            {
                foreach (TaxCode tax in taxCodes)
                {
                    XdvObject singleObj = new XdvObject();
                    singleObj.SetPropertyValue("Key", tax.Key);
                    singleObj.SetPropertyValue("Text", tax.Text);
                    taxValues.Add(singleObj);
                }
            }
            return taxValues;
        }

    }

}
