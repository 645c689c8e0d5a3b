// Stand-in for the SoftActivate licensing SDK, which no package registry serves. It holds no
// signing key, so it verifies no licence: see KeyValidator and LicensingClient.
using System.Xml;

namespace SoftActivate.Licensing
{
    /// <summary>
    /// A licence template read from XML; only the signing service URL is taken from it, as
    /// &lt;LicenseTemplate&gt;&lt;SigningServiceUrl&gt;...&lt;/SigningServiceUrl&gt;&lt;/LicenseTemplate&gt;.
    /// </summary>
    public class LicenseTemplate
    {
        public string SigningServiceUrl { get; set; }

        public void LoadXml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            SigningServiceUrl = doc.SelectSingleNode("//SigningServiceUrl")?.InnerText;
        }
    }
}
