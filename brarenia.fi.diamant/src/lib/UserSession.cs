using System;
using brarenia.fi.diamant.webServices.SessionService;

namespace brarenia.fi.diamant.lib
{
    /// <summary>
    /// Logs in to and out of the session service. The login sets the URL root and the credentials
    /// once through HtmlHelper.CorrectURL; every later service call of the session reuses them.
    /// </summary>
    internal static class UserSession
    {
        /// <summary>
        /// Anmeldung am Diamant mit den Werten der Konfiguration
        /// </summary>
        /// <param name="configuration">Login settings; values read from the JSON file are strings</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <returns>Session key, empty when the login failed</returns>
        internal static string Login(DiamantConfig configuration, out Message[] messages)
        {
            string user = Convert.ToString(configuration.Username.FieldValue);
            string password = Convert.ToString(configuration.Password.FieldValue);
            // With single sign-on the server takes the Windows user, so neither the login nor the
            // web requests carry a user or password.
            if (Convert.ToBoolean(configuration.UseSignleSignOn.FieldValue))
                user = password = "";
            // Shared hosting needs user and password on the web requests too; otherwise the
            // process identity is sent.
            bool sharedHosting = Convert.ToBoolean(configuration.IsSharedHosting.FieldValue);
            SessionService service = (SessionService)HtmlHelper.CorrectURL(new SessionService()
                , Convert.ToString(configuration.UrlRoot.FieldValue)
                , sharedHosting ? user : ""
                , sharedHosting ? password : "");
            return service.Login(user, password, Convert.ToInt32(configuration.CompanyID.FieldValue), out messages);
        }

        /// <summary>
        /// Abmeldung vom Diamant
        /// </summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <returns>True if the session was ended</returns>
        internal static bool LogOut(string sessionKey, out Message[] messages)
        {
            SessionService service = (SessionService)HtmlHelper.CorrectURL(new SessionService());
            return service.Logout(sessionKey, out messages);
        }
    }
}
