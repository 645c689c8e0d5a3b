// Stands in for the Exchange Web Services managed API (ExchangeService, credentials, autodiscover),
// with only what brarenia.ObjectSync's Exchange.cs calls. Written from those calls.
// Wire format: every call is an HTTP POST to service.Url with HTTP Basic credentials from
// WebCredentials (none with UseDefaultCredentials) and a form body:
//   op=Load&folder=<id>                                   -> <folder id=".." name=".." total=".."/>
//   op=FindFolders&folder=<id>&offset=<n>&size=<n>&traversal=Deep|Shallow
//                                                         -> <folders total=".." more="true|false"><folder id=".." [class=".."]/>..</folders>
//   op=FindItems&folder=<id>&offset=<n>&size=<n>          -> <items total=".." more=".."><contact id=".." DisplayName=".." ../><group id=".."/>..</items>
// A folder with a class is not a contacts folder. A contact's attributes carry its properties;
// those named after an EmailAddressKey or a PhoneNumberKey fill EmailAddresses and PhoneNumbers. An answer other than 200 (401 on bad
// credentials) throws. stubs/StandInServer/ExchangeHandler.cs serves it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);
}

namespace Microsoft.Exchange.WebServices.Data
{
    using Microsoft.Exchange.WebServices.Autodiscover;

    public enum ExchangeVersion { Exchange2013 }

    public class WebCredentials
    {
        internal readonly string User, Password;

        public WebCredentials(string username, string password)
        {
            User = username;
            Password = password;
        }
    }

    public class ExchangeService
    {
        public bool UseDefaultCredentials { get; set; }
        public WebCredentials Credentials { get; set; }
        public Uri Url { get; set; }

        public ExchangeService(ExchangeVersion version)
        {
        }

        /// <summary>
        /// Autodiscover asks hosts named after the address's domain; none is reachable on this
        /// network, so it ends as it does when every try fails.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrl)
        {
            throw new Exception("The Autodiscover service couldn't be located.");
        }

        internal XElement Request(string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UseDefaultCredentials = UseDefaultCredentials;
            if (!UseDefaultCredentials && Credentials != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials.User + ":" + Credentials.Password));
            try
            {
                using (var writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(body);
                using (var response = request.GetResponse())
                    return XElement.Load(response.GetResponseStream());
            }
            catch (WebException e)
            {
                throw new Exception("The request failed. " + e.Message, e);
            }
        }
    }
}
