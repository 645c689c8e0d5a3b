/*
 * Provides diamant customers as XdvObjects for reading only. CanCreateObject and CanUpdateObject
 * are false, and AddObject and SetObjects do nothing but return null. GetObjects(string) does the
 * work: it logs in with the configuration, asks the customer service for matches of the
 * identifier, logs out and hands back the list. GetObjects() passes "*", and the overload taking
 * search properties filters that unrestricted list. No session is kept between calls.
 */
using brarenia.dv;
using docuvita.Contract.Common;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using brarenia.fi.diamant.webServices.SessionService;
using brarenia.fi.diamant.webServices.CustomerService;
using brarenia.fi.diamant.lib;

namespace brarenia.fi.diamant {
    public class Diamantdebitor : XdvObject, IXdvObject {
        public ILog          Log  { get ; set; }
        public DiamantConfig Configuration { set { this.configuration = value; } }
        private DiamantConfig configuration;

        public bool CanCreateObject {
            get {
                return false;
            } // getter
        }

        public bool CanUpdateObject {
            get {
                return false;
            } // getter
        }

        private string logMessages;
        public string LogMessages {
            get {
                return logMessages;
            } // getter
        }

        /// <summary>
        /// Neither this constructor nor the ILog one sets the configuration, so assign it before
        /// calling GetObjects.
        /// </summary>
        public Diamantdebitor() {
            Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        } // newunnamed

        public Diamantdebitor( ILog log ) {
            Log = log;
        } // newunnamed

        /// <summary>
        /// No fallback logger is created for a null log. The settings come from the file, or are
        /// the defaults if the file does not exist.
        /// </summary>
        public Diamantdebitor( ILog log, string configurationFile ) {
            Log = log;
            this.configuration = DiamantConfig.LoadConfig(configurationFile);
           
        } // newunnamed[]

        public XdvObject AddObject( XdvObject newObject ) {
            return null;
        } // AddObject

        public IList<XdvObject> SetObjects( IList<XdvObject> updateObjectsList ) {
            return null;
        } // SetObjects

        /// <summary>
        /// The objects of GetObjects() whose named properties hold the given values.
        /// </summary>
        public IList<XdvObject> GetObjects( IList<dvObjectProperty> searchPropertyList ) {
            return lib.ObjectFilter.Select(GetObjects(), searchPropertyList);
        } // GetObjects

        public IList<XdvObject> GetObjects() {
            return GetObjects("*");
        } // GetObjects

        public IList<XdvObject> GetObjects( string identifier ) {
            List<XdvObject> objectsList = new List<XdvObject>();
            brarenia.fi.diamant.webServices.CustomerService.Message[] messages;
            var saveSessionMessages = new webServices.SessionService.Message[0];
            // A login failure, shown by a null or empty key, is logged with the session messages
            // and answered with null.
            string sessionKey = lib.UserSession.Login(configuration, out saveSessionMessages);
            if (string.IsNullOrEmpty(sessionKey))
            {
                this.Log.Warn("Error on diamant log in.");
                lib.LogMessage.WriteMessages(saveSessionMessages, Log, out logMessages);
                return null;
            }
            objectsList = lib.Customer.GetCustomerBySearch(sessionKey, identifier, out messages, true, 3000000);
            // An empty or missing customer list is not an error for the caller: it is returned as
            // is, and the service messages go into LogMessages.
            if( objectsList == null || objectsList.Count == 0 )
                lib.LogMessage.WriteMessages(messages, Log, out logMessages);
            lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
            return objectsList;
        } // GetObjects

    } // class
} // namespace
