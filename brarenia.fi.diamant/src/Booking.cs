using log4net;
using brarenia.fi.diamant.webServices.SessionService;
using brarenia.fi.diamant.webServices.InvoiceInBookService;
using brarenia.dv;

namespace brarenia.fi.diamant
{
    /// <summary>
    /// Class to booking diamant bills.
    /// </summary>
    public class Booking
    {
        /// <summary>
        /// Each public operation logs in, does its work and logs out again; no session outlives one
        /// call.
        /// </summary>
        private ILog log;
        public ILog Log { set { log = value; } }
        private DiamantConfig configuration;
        public DiamantConfig Configuration { set { this.configuration = value; } }
        /// <summary>
        /// Writes into the loaded configuration, so Configuration must be set first or this throws
        /// on a null reference.
        /// </summary>
        public int Mandant { set { this.configuration.CompanyID.FieldValue = value; } }
        /// <summary>
        /// Overwritten by every Login call; only valid between Login and the following LogOut.
        /// </summary>
        string sessionKey = "";
        /// <summary>
        /// Holds the text of the last failure only; successful calls do not clear it.
        /// </summary>
        string logMessages;
        public string LogMessages { get { return logMessages; } }

        /// <summary>
        /// Constructor 
        /// </summary>
        public Booking(DiamantConfig config)
        {
            Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            this.configuration = config;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="log">The Logging system</param>
        public Booking(ILog log)
        {
            // This constructor leaves the configuration null, so Configuration must be set before
            // any operation.
            Log = log;
        }

        /// <summary>
        /// Constructor for the booking class
        /// </summary>
        /// <param name="log">Reference to Log</param>
        /// <param name="configurationFile">Path to the configuration file</param>
        public Booking(ILog log, string configurationFile)
            : this(log)
        {
            Configuration = DiamantConfig.LoadConfig(configurationFile);
        }

        /// <summary>
        /// Create the bill in diamant.
        /// </summary>
        /// <param name="bookingObject">The XdvObject with the data for booking</param>
        /// <returns>The diamant key to the bill or 0 on error.</returns>
        public int CreateNewInvoice(XdvObject bookingObject)
        {
            // On a failed login no session exists, so there is nothing to log out from.
            if (!Login())
                return 0;

            var messages = new webServices.InvoiceInBookService.Message[0];
            var saveSessionMessages = new webServices.SessionService.Message[0];
            int diamantKey = 0;

            try
            {
                diamantKey = lib.InvoiceInBook.CreateInvoice(sessionKey, out messages, bookingObject);
                // The service signals failure with a key of zero or less, and 0 is returned to the
                // caller in that case.
                if (diamantKey <= 0)
                {
                    lib.LogMessage.WriteMessages(messages, log, out logMessages);
                }
            }
            catch (System.Exception exp)
            {
                throw new System.Exception("Create invoice. " + exp);
            }
            finally
            {
                // Logout runs on success, failure and error so the service session is released.
                lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
            }
            return diamantKey;
        }

        /// <summary>
        /// Delete bill by diamant key
        /// </summary>
        /// <param name="diamantKey">The unique key of the bill</param>
        /// <returns>True if successfull</returns>
        public bool DeleteInvocie(string diamantKey)
        {
            if (!Login())
                return false;

            webServices.InvoiceInBookService.Message[] messages;
            var saveSessionMessages = new webServices.SessionService.Message[0];
            bool success = false;
            // The service messages are only read when the delete reports failure.
            try
            {
                success = lib.InvoiceInBook.DeleteInvoice(sessionKey, out messages, diamantKey);
                if (!success)
                {
                    lib.LogMessage.WriteMessages(messages, log, out logMessages);
                }
            }
            catch (System.Exception exp)
            {
                throw new System.Exception("Delete invoice. " + exp);
            }
            finally
            {
                lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
            }
            return success;
        }

        /// <summary>
        /// Mark the bill in docuvita workflow as completed or not in error cases and save comment
        /// </summary>
        /// <param name="bookingObject">The booking object (Diamantrechnung)</param>
        /// <returns>True on success</returns>
        public bool EndWorkflow(XdvObject bookingObject)
        {
            webServices.InvoiceInBookService.Message[] messages;
            var saveSessionMessages = new webServices.SessionService.Message[0];
            if(!Login())
                return false;

            // The bill is looked up from the workflow object before the step can be closed, and an
            // empty key ends the call early with a logout.
            string billKey = lib.InvoiceInBook.GetBill(sessionKey, bookingObject, out messages);
            if (string.IsNullOrEmpty(billKey))
            {
                lib.LogMessage.WriteMessages(messages, log, out logMessages);
                lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
                return false;
            }

            // Each failure branch logs out itself before returning, so every exit path releases
            // the session.
            if (!lib.InvoiceInBook.EndWorkflow(sessionKey, billKey, bookingObject, out messages))
            {
                lib.LogMessage.WriteMessages(messages, log, out logMessages);
                lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
                return false;
            }

            lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
            return true;
        }

        /// <summary>
        /// Booking the bill in diamant and return the next state for the docuvita workflow.
        /// </summary>
        /// <param name="bookingObject">The booking object (Diamantrechnung)</param>
        /// <param name="bill">The diamant bill object</param>
        public bool BookInvoice(XdvObject bookingObject, out IIBTransaction bill)
        {
            bill = null;
            string billKey = null;

            if (!Login())
                return false;

            var saveSessionMessages = new webServices.SessionService.Message[0];
            webServices.InvoiceInBookService.Message[] messages;
            billKey = lib.InvoiceInBook.GetBill(sessionKey, bookingObject, out messages);
            if (string.IsNullOrEmpty(billKey))
            {
                lib.LogMessage.WriteMessages(messages, log, out logMessages);
                lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
                return false;
            }

            // A failed booking is logged but the method still returns true; callers must inspect
            // bill and LogMessages to tell the two apart.
            if (!lib.InvoiceInBook.Booking(sessionKey, billKey, out messages, out bill))
            {
                lib.LogMessage.WriteMessages(messages, log, out logMessages);
            }  

            lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
            return true;
        }

        /// <summary>
        /// Check result of booking operation if it is completed.
        /// </summary>
        /// <param name="bookingObject">The booking object (Diamantrechnung)</param>
        /// <param name="billKey">Return diamant key of the bill</param>
        /// <returns>True if completed</returns>
        public bool CheckBookingState(XdvObject bookingObject, out string billKey)
        {
            billKey = null;
            if (!Login())
                return false;

            var saveSessionMessages = new webServices.SessionService.Message[0];
            webServices.InvoiceInBookService.Message[] messages;
            billKey = lib.InvoiceInBook.GetBill(sessionKey, bookingObject, out messages);
            if (string.IsNullOrEmpty(billKey))
            {
                lib.LogMessage.WriteMessages(messages, log, out logMessages);
                lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
                return false;
            }

            // A false result with no service messages means the bill is known but not yet fully
            // entered, so a fixed text is stored instead.
            if (!lib.InvoiceInBook.BookingComplete(sessionKey, billKey, out messages))
            {
                if (messages.Length == 0)
                    logMessages = "Rechnung ist nocht nicht vollständig in Diamant erfasst.";
                else
                    lib.LogMessage.WriteMessages(messages, log, out logMessages);
                lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
                return false;

            }

            lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
            return true;
        }

        /// <summary>
        /// Stores the new session key in the field that every operation then passes to the service.
        /// </summary>
        private bool Login()
        {
            webServices.SessionService.Message[] messages;
            sessionKey = lib.UserSession.Login(configuration, out messages);
            if (string.IsNullOrEmpty(sessionKey))
            {
                lib.LogMessage.WriteMessages(messages, log, out logMessages);
                return false;
            }
            return true;
        }
    }
}
