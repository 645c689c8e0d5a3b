using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Services.Protocols;
using Microsoft.Win32;

namespace brarenia.fi.diamant.lib
{
    /// <summary>
    /// Points web service proxies and HTTP clients at the configured server and sets their
    /// credentials. URL root and credentials are static and shared by all later calls.
    /// </summary>
    internal static class HtmlHelper
    {
        /// <summary>
        /// diamant UserName
        /// </summary>
        static string DiamantUsername = string.Empty;

        /// <summary>
        /// domain UserPassword
        /// </summary>
        static string UserPassword = string.Empty;

        /// <summary>
        /// UrlRoot
        /// </summary>
        static string UrlRoot = string.Empty;

        /// <summary>
        /// Server Url mit root beim Versuch der Anmamldung 
        /// wurde die URL in einer anderen Quelle gefunden
        /// </summary>
        public static string ServerUriBase { get; set; }

        /// <summary>
        /// Korrigiert die URL für die WebService Aufrufe 
        /// so das dieser auf den Diamant.Doamin des Aufzurufenden Systems zeigt
        /// </summary>
        /// <param name="aWebService">Die korrekt anzusprechende Schnittstelle</param>
        /// <param name="urlRoot">Mit welchem Urlroot wird der Dienst aufgerufen</param>
        /// <param name="diamantUsername">Echter Benutzername in Diamant für einzelne Id</param>
        /// <param name="userPassword">PAsswort im Domain für einzelne Id</param>
        /// <returns>Korrigierte URL</returns>
        internal static SoapHttpClientProtocol CorrectURL(SoapHttpClientProtocol aWebService, string urlRoot, string diamantUsername = "", string userPassword = "")
        {
            // These values stay for every later CorrectURL call without arguments.
            DiamantUsername = diamantUsername;
            UserPassword = userPassword;
            UrlRoot = urlRoot;
            return CorrectURL(aWebService);
        }
        /// <summary>
        /// Korrigiert die URL für die WebService Aufrufe 
        /// so das dieser auf den Diamant.Doamin des Aufzurufenden Systems zeigt
        /// </summary>
        /// <param name="aWebService">Die korrekt anzusprechende Schnittstelle</param>
        /// <returns>Korrigierte URL</returns>
        internal static SoapHttpClientProtocol CorrectURL(SoapHttpClientProtocol aWebService)
        {
            // The session service always uses UrlRoot; other services use ServerUriBase once it is
            // set.
            string newUrlRoot = ServerUriBase != null && !aWebService.Url.Contains("SessionService.asmx") ? ServerUriBase : UrlRoot;

            string url = aWebService.Url;

            //findet bei "http://server.example/ws/BAPIServices/SessionService.asmx" die Position
            //von "/ws", also am Ende von "http://server.example"
            int index = url.ToUpper().IndexOf("/WS", 0);
            // Explicit credentials are used only when both user and password are non-empty;
            // otherwise the process identity is sent.
            if (!string.IsNullOrEmpty(DiamantUsername) && !string.IsNullOrEmpty(UserPassword))
            {
                aWebService.Credentials = new NetworkCredential(DiamantUsername, UserPassword);
            }
            else
            {
                aWebService.UseDefaultCredentials = true;
                //DIA102 752
                // Hinzugefügte If-Abfrage zur Kontrolle, ob es sich um einen lokalen Server handelt
                if (Directory.Exists("C:\\DIA2\\Make32"))// Local Server
                {
                    // On a local server the cut starts one path segment earlier, so that segment
                    // is taken from the new root as well.
                    index = url.LastIndexOf("/", index - 1, index); //gibt Position des Vorletzten / zurück			
                }
            }

            // When the root ends with "/", the index is moved past the slash so the joined URL has
            // no double slash.
            if (newUrlRoot.Substring(newUrlRoot.Length - 1).Equals("/"))
                index++;
            //der Rest ab index ist der Pfad zum Dienst, z.B. "/ws/BAPIServices/SessionService.asmx"
            //(auch mit Unterordnern wie "/ws/BAPIServices/financialservices/SessionService.asmx")
            string urlPart = url.Substring(index);

            aWebService.Url = newUrlRoot + urlPart;

            return aWebService;
        }

        /// <summary>
        /// Builds a client for ServerUriBase that sends the session id in the X-DiamantSessionId
        /// header; ServerUriBase must be set, or the Uri constructor throws.
        /// </summary>
        internal static HttpClient GetAuthenticatedClient(string sessionID)
        {
            HttpClientHandler handler = new HttpClientHandler() { PreAuthenticate = true };

            // get the server url
            Uri serverUri = new Uri(ServerUriBase);

            // create the http client
            HttpClient client = new HttpClient(handler) { BaseAddress = serverUri };

            // set the session request header
            client.DefaultRequestHeaders.Add("X-DiamantSessionId", sessionID);
            // set the credentials if passed. 
            // If empty, the default credentials are sent with the handler
            if (!string.IsNullOrEmpty(DiamantUsername) && !string.IsNullOrEmpty(UserPassword))
            {
                handler.Credentials = new NetworkCredential(DiamantUsername, UserPassword);
            }
            else
                handler.UseDefaultCredentials = true;
            return client;
        }
    }
}
