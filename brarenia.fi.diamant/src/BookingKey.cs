/*
 * Reads all tax codes from diamant and writes them, sorted by their Key property, to a plain text
 * file. SaveBookingKeys logs in, fetches the list, turns it into text with BuildFileContent,
 * passes that to SaveFile and then logs out. Login must run first because it stores the session
 * key in the sessionKey field, which the later requests use. No failure is thrown to the caller:
 * the latest error text is left in LogMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using log4net;
using brarenia.fi.diamant.webServices.SessionService;
using brarenia.fi.diamant.webServices.TaxCodeService;
using brarenia.dv;

namespace brarenia.fi.diamant
{
    public class BookingKey
    {
        private ILog log;
        public ILog Log { set { log = value; } }
        private DiamantConfig configuration;
        public DiamantConfig Configuration { set { this.configuration = value; } }
        string sessionKey = "";
        string logMessages;
        public string LogMessages { get { return logMessages; } }

        public BookingKey(DiamantConfig config)
        {
            Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            this.configuration = config;
        }

        /// <summary>
        /// This constructor leaves the configuration null, so set Configuration before calling
        /// SaveBookingKeys.
        /// </summary>
        public BookingKey(ILog log)
        {
            Log = log;
        }

        /// <summary>
        /// A null log falls back to the class logger. A missing configuration file gives the
        /// default settings from DiamantConfig.LoadConfig.
        /// </summary>
        public BookingKey(ILog log, string configurationFile)
        {
            if(log != null)
                Log = log;
            else
                Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            Configuration = DiamantConfig.LoadConfig(configurationFile);
        }

        public void SaveBookingKeys(string destination)
        {
            try
            {                
                // A failed login keeps its messages in LogMessages and sends no further request.
                if (!Login())
                    return;
                var saveSessionMessages = new webServices.SessionService.Message[0];
                var messages = new webServices.TaxCodeService.Message[0];
                try
                {
                    List<XdvObject> taxlist = lib.TaxValues.GetAllTaxCodes(sessionKey, out messages);
                    if (taxlist == null || taxlist.Count == 0)
                        lib.LogMessage.WriteMessages(messages, log, out logMessages);
                    else
                    {
                        SaveFile(destination, BuildFileContent(taxlist));

                    }
                }
                finally
                {
                    // This runs even when the tax code request throws, so the session is closed
                    // before the outer catch records the exception.
                    lib.UserSession.LogOut(sessionKey, out saveSessionMessages);
                }
             
            }
            catch (Exception exp)
            {
                // This catches exceptions from login, the tax code request and logout. SaveFile
                // handles its own write errors, so they never reach here.
                log.Warn(exp.Message);
                logMessages = exp.Message;
            }
        }

        private void SaveFile(string destination, string content)
        {
            try
            {
                // Write errors are logged and kept in LogMessages.
                File.WriteAllText(destination, content, Encoding.UTF8);

            }
            catch (Exception)
            {
                log.Warn("Error on writing file for TaxKey");
                logMessages = "Error on writing file for TaxKey";
            }
        }


        private string BuildFileContent(List<XdvObject> taxlist)
        {
            string result = "";
            // Each tax object becomes one line of its property values, in GetProperties order,
            // separated by two spaces. Lines are joined by CRLF, with none after the last line.
            // For example, objects {Key 2, Rate 19} and {Key 1, Rate 7} give "1  7\r\n2  19". If
            // the keys are strings, they sort as text, so "10" comes before "2".
            var sortedList = taxlist.OrderBy(o => o.GetPropertyValue("Key"));
            foreach (var tax in sortedList)
            {
                string line = "";
                foreach (var field in tax.GetProperties())
                {
                    if (string.IsNullOrEmpty(line))
                        line = Convert.ToString(tax.GetPropertyValue(field.FieldName));
                    else
                        line += "  " + Convert.ToString(tax.GetPropertyValue(field.FieldName));
                }
                if (string.IsNullOrEmpty(result))
                    result = line;
                else
                    result += "\r\n" + line;
            }

            return result;

        }

        private bool Login()
        {
            webServices.SessionService.Message[] messages;
            // Every call overwrites the shared sessionKey, and a null or empty key counts as a
            // failed login.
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
