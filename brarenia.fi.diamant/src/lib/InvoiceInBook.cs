/*
 * Creates incoming invoice transactions in the Diamant invoice-in book, looks them up, posts and
 * deletes them, and closes their workflow, all through the IIBTransactionService SOAP proxy. Every
 * method builds a fresh proxy with HtmlHelper.CorrectURL, so the URL and credentials come from
 * HtmlHelper's static fields, which the overload taking urlRoot must have set first. Booking data
 * arrives as an XdvObject read by property name. CreateInvoice maps it to a two-line transaction,
 * saves it, reloads it by the returned key and saves it again with its workflow steps assigned.
 * Load calls pass an IIBTransactionUsedFields whose "Y" flags choose which fields come back.
 */
using System;
using System.Web.Services.Protocols;
using System.Linq;
using brarenia.fi.diamant.webServices.InvoiceInBookService;
using brarenia.dv;

namespace brarenia.fi.diamant.lib
{
    internal static class InvoiceInBook
    {
        /// <summary>
        /// erstellt eine Eingangsrechnung im REB
        /// </summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <param name="bookingValues">Objekt mit hinterlegen Rechnungsdaten nach Regeln vom Kunden</param>
        /// <returns>DiamantKey vom REB</returns>
        internal static int CreateInvoice(string sessionKey
            , out webServices.InvoiceInBookService.Message[] messages
            , XdvObject bookingValues)
        {
            // The one-argument CorrectURL uses HtmlHelper.ServerUriBase when it is set, because
            // this proxy's URL does not contain SessionService.asmx; otherwise it uses the stored
            // UrlRoot.
            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());

            IIBTransaction transaction = new IIBTransaction();
            
            try
            {
                // Any exception here, for example ToString on a null value, is rethrown as a plain
                // Exception whose message is the German prefix followed by the inner message.
                transaction.Barcode = bookingValues.GetPropertyValue("OBJ_OBJECTID").ToString();
            }
            catch (Exception ex)
            {
                throw new Exception ("Fehler bei der Objectid. " +  ex.Message);
            }

            //Eine Transaktion besteht immer aus zwei Tabellenendpunkten.
            //Einmal der StartPunkt(Soll). Die zu belastende Geldquelle.
            //DIA 102392
            AccountAssignment accountAssi, accountAssi2;

            //Belegart 4= Rechnung, 5 = Gutschrift
            try
            {
                // The type starts as the configured Belegrechnung value and is replaced by
                // Beleggutschrift when obj_VoucherType starts with "Gu", ignoring case;
                // "Gutschrift" and "GU-7" both match, "Rechnung" does not.
                transaction.TransactionType = bookingValues.GetPropertyValue("Belegrechnung").ToString();
                if (bookingValues.GetPropertyValue("obj_VoucherType").ToString().StartsWith("Gu", StringComparison.InvariantCultureIgnoreCase))
                    transaction.TransactionType = bookingValues.GetPropertyValue("Beleggutschrift").ToString();
                // Convert.ToDateTime parses string values with the current culture and turns a
                // null object into DateTime.MinValue.
                transaction.TransDate = Convert.ToDateTime(bookingValues.GetPropertyValue("obj_Voucherdate"));
                // The XML serializer only sends a value-type element whose matching Specified flag
                // is true, so each value set here needs its flag.
                transaction.TransDateSpecified = true;
                transaction.TransNumber = Convert.ToString(bookingValues.GetPropertyValue("obj_externalvouchernumber"));
                transaction.TransNumberInternSpecified = true;
                string postingPeriod = bookingValues.GetPropertyValue("PostingPeriod").ToString();

                // An empty PostingPeriod is built as "month.year" from DeliveryDate without zero
                // padding, so a March delivery gives "3." followed by the four-digit year.
                if (string.IsNullOrEmpty(postingPeriod))
                    transaction.PostingPeriod = string.Format("{0}.{1}", Convert.ToDateTime(bookingValues.GetPropertyValue("DeliveryDate")).Month
                    , Convert.ToDateTime(bookingValues.GetPropertyValue("DeliveryDate")).Year);
                else
                    transaction.PostingPeriod = postingPeriod;

                transaction.DateOfReceipt = Convert.ToDateTime(bookingValues.GetPropertyValue("obj_datecreated"));
            }
            catch (Exception ex)
            {
                // Any parse failure in this block, including a missing property, ends the import
                // before anything reaches the service.
                throw new Exception("Fehler bei den Datumsformaten." + ex.Message);
            }
            accountAssi = new AccountAssignment();
            accountAssi2 = new AccountAssignment();

            // DIA 102815
            try
            {
                //Belegart 4= Rechnung, 5 = Gutschrift
                accountAssi = new AccountAssignment();
                // The first line holds Account1 and the second holds Account2; both carry the same
                // GrossAmount.
                accountAssi.AccountNo = bookingValues.GetPropertyValueS("Account1");
                // Convert.ToDecimal on a string uses the current culture, so the decimal separator
                // in GrossAmount has to match it.
                accountAssi.Credit = Convert.ToDecimal(bookingValues.GetPropertyValue("GrossAmount").ToString());
                accountAssi.CreditSpecified = true;
                // For an invoice, line one carries only Credit and line two only Debit, so a
                // GrossAmount of 119.00 credits Account1 and debits Account2 by 119.00 each; for a
                // credit note both lines carry 119.00 on both sides.
                if (transaction.TransactionType == bookingValues.GetPropertyValue("Beleggutschrift").ToString())
                {
                    accountAssi.Debit = Convert.ToDecimal(bookingValues.GetPropertyValue("GrossAmount").ToString());
                    accountAssi.DebitSpecified = true;
                }

                //Eine Transaktion besteht immer zwischen zwei Adressen
                //Einmal der Kreditor(Haben) sprich der Empfänger bzw. einzunehmende Kredit
                accountAssi2 = new AccountAssignment();
                accountAssi2.AccountNo = bookingValues.GetPropertyValueS("Account2");
                accountAssi2.Debit = Convert.ToDecimal(bookingValues.GetPropertyValue("GrossAmount").ToString());
                accountAssi2.DebitSpecified = true;
                if (transaction.TransactionType == bookingValues.GetPropertyValue("Beleggutschrift").ToString())
                {
                    accountAssi2.Credit = Convert.ToDecimal(bookingValues.GetPropertyValue("GrossAmount").ToString());
                    accountAssi2.CreditSpecified = true;
                }

                try
                {
                    // BookingText is optional; if reading it fails, the line has no text and the
                    // import goes on.
                    accountAssi2.Text = bookingValues.GetPropertyValue("BookingText").ToString();
                }
                catch (Exception)
                {
                }

                // Kostenträger aus den ersten beiden Zeichen des Zahlers
                try
                {
                    // This runs before anything in the block that can throw, so line two sends its
                    // Credit element even for an invoice, where Credit holds its default of 0.
                    accountAssi2.CreditSpecified = true;
                    CAccData costData = new CAccData();
                    // The cost object is the first two characters of Payers, so "AB123" gives
                    // "AB"; a shorter or missing value makes Substring throw, the catch ignores
                    // it, and the line goes out without CAccDataTab.
                    costData.CostObject = bookingValues.GetPropertyValue("Payers").ToString().Substring(0, 2);
                    accountAssi2.CAccDataTab = new CAccData[] { costData };
                }
                catch (Exception)
                {
                }
            }          
            catch (Exception ex)
            {
                // Failures outside the two inner try blocks, such as an unparsable GrossAmount,
                // stop the import with this prefixed message.
                throw new Exception("Fehler bei den Konten." + ex.Message);
            }

            string taxCodeText = "";
            try
            {
                // Only the first space-separated token of BookingKey counts, so "12 abc" yields
                // "12"; if the property cannot be read, the text stays empty.
                taxCodeText = bookingValues.GetPropertyValue("BookingKey").ToString().Split(' ').First();
            }
            catch (Exception)
            {
            }
            int taxCode = 0;
            // A token that is not an integer, or is 0, leaves the tax code unset; only line two
            // ever receives one.
            if(int.TryParse(taxCodeText, out taxCode))
            {
                if (taxCode != 0)
                {
                    accountAssi2.TaxCode = taxCode;
                    accountAssi2.TaxCodeSpecified = true;
                }
            }
            // The order of the array gives the line order: the Account1 line first, then the
            // Account2 line.
            transaction.AccountAssignmentTab = new AccountAssignment[] { accountAssi, accountAssi2 };
            bool result=false;
            string newDiamantId;
            try
            {
                // Save returns the new transaction key through newDiamantId and the service
                // messages through messages; an exception from the call is rethrown with a prefix.
                result = service.Save(sessionKey, transaction, 0, null, out newDiamantId, out messages);
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler bei den Import ins REB." + ex.Message);
            }

            // A failed first save returns 0 before any workflow handling, and messages holds what
            // the service reported.
            if (!result)
                return 0;

            //US 731 Workflow starten 	
            try
            {
                //Transaktion neu laden mit dem Key
                IIBTransactionUsedFields usedFields = new IIBTransactionUsedFields();
                // The reload asks for WorkflowTab so the steps below can be found, plus the other
                // fields the second Save sends back.
                usedFields.IIBStatus = "Y";
                usedFields.Key = "Y";
                usedFields.TransNumber = "Y";
                usedFields.TransactionType = "Y";
                usedFields.TransDate = "Y";
                usedFields.PostingPeriod = "Y";
                usedFields.DateOfReceipt = "Y";
                usedFields.AccountAssignmentTab = "Y";
                usedFields.WorkflowTab = "Y";
                usedFields.BYTransNumberIntern = "Y";
                usedFields.InternalTransNo = "Y";
                usedFields.NumberOfPeriods = "Y";
                usedFields.TransNumberIntern = "Y";
                usedFields.Currency = "Y";

                // The reload replaces the local transaction with the stored version by key and
                // overwrites messages from the first save.
                transaction = service.Load(sessionKey, newDiamantId, 0, usedFields, out messages);
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Laden der Belegdaten aus dem REB." + ex.Message);
            }
            

            // Only a true first save gets this far, so this branch always runs.
            if (result)
            {
                try
                {
                    // DIA102 728 Dynamische Zuweisung Vorgang und Nachgang
                    WorkflowStep[] workflowTab = transaction.WorkflowTab[0].WFStepTab;

                    // Vorgang
                    WorkflowStep stepToSet = workflowTab.First(p => p.ActivityAbbreviation == "PREB");
                    // The PREB step gets FirstUser, the current time and State 1.
                    stepToSet.User = bookingValues.GetPropertyValueS("FirstUser");
                    stepToSet.Date = DateTime.Now;
                    stepToSet.DateSpecified = true;
                    stepToSet.State = 1;
                    stepToSet.StateSpecified = true;

                    // Nachgang
                    WorkflowStep stepToForward = workflowTab.First(p => p.ActivityAbbreviation == "PRLB");
                    stepToForward.User = bookingValues.GetPropertyValueS("LastUser");
                    stepToForward.State = 2;
                    stepToForward.StateSpecified = true;
                    // The PRLB step goes to LastUser with State 2 and a date five days from now.
                    stepToForward.Date = DateTime.Now.AddDays(5);
                    stepToForward.DateSpecified = true;

                    // The second save reports through the same newDiamantId and messages,
                    // replacing the values from the first save.
                    result = service.Save(sessionKey, transaction, 0, null, out newDiamantId, out messages);
                }
                catch(Exception)
                {
                    // Any workflow failure only sets result to false; the invoice stays saved in
                    // the invoice-in book.
                    result = false;
                }
            }

           // A positive key means saved with workflow set, a negative key means saved but the
           // workflow step failed, and 0 comes from the early return; key "4711" gives 4711 or
           // -4711. Convert.ToInt32 throws if the key is not numeric.
           return result ? Convert.ToInt32(newDiamantId) : -Convert.ToInt32(newDiamantId);
        }


        /// <summary>Löschen einer Eingangsrechnung</summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <param name="key">Diamant Id der Rechnung</param>
        /// <returns >true or false </returns>
        internal static bool DeleteInvoice(string sessionKey, out webServices.InvoiceInBookService.Message[] messages
            , string key)
        {

            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());
            IIBTransaction transaction = new IIBTransaction();
            // The delete request carries only the key; all other transaction fields are left at
            // their defaults.
            transaction.Key = key;
            return service.DeleteTransaction(sessionKey, transaction, out messages);
        }

        /// <summary>Überprüfen ob gebucht ist.</summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="message">Meldungen von Diamant</param>
        /// <param name="billKey">Diamant Id der Rechnung</param>
        /// <returns >true or false </returns>
        internal static bool BookingComplete(string sessionKey 
            , string billKey
            , out webServices.InvoiceInBookService.Message[] message)
        {
            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());
            IIBTransaction transaction;
            IIBTransactionUsedFields usedFields = new IIBTransactionUsedFields();
            usedFields.IIBStatus = "Y";
            usedFields.Key = "Y";
            usedFields.TransNumber = "Y";
            usedFields.TransactionType = "Y";
            usedFields.TransDate = "Y";
            usedFields.PostingPeriod = "Y";
            usedFields.DateOfReceipt = "Y";
            usedFields.AccountAssignmentTab = "Y";
            usedFields.WorkflowTab = "Y";
            usedFields.BYTransNumberIntern = "Y";

            // The loaded status is the only thing checked; a null result or any IIBStatus other
            // than 2 gives false.
            transaction = service.Load(sessionKey, billKey, 0, usedFields, out message);
            if (transaction == null || transaction.IIBStatus != 2)
                return false;
            else
                return true;
        }

        /// <summary>Buchen</summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="message">Meldungen von Diamant</param>
        /// <param name="billKey">Diamant Id der Rechnung</param>
        /// <returns >true or false </returns>
        internal static bool Booking(string sessionKey
            , string billKey
            , out webServices.InvoiceInBookService.Message[] message
            , out IIBTransaction bill)
        {
            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());
            IIBTransactionUsedFields usedFields = new IIBTransactionUsedFields();
            usedFields.IIBStatus = "Y";
            usedFields.Key = "Y";
            usedFields.TransNumber = "Y";
            usedFields.TransactionType = "Y";
            usedFields.TransDate = "Y";
            usedFields.PostingPeriod = "Y";
            usedFields.DateOfReceipt = "Y";
            usedFields.AccountAssignmentTab = "Y";
            usedFields.WorkflowTab = "Y";
            usedFields.BYTransNumberIntern = "Y";

            // The loaded transaction goes to the caller through bill and is passed unchanged to
            // SaveAndPost, even if Load returned null.
            bill = service.Load(sessionKey, billKey, 0, usedFields, out message);
            // SaveAndPost writes its key into the local billKey parameter and overwrites message
            // from the load.
            return service.SaveAndPost(sessionKey, bill, 0, null, out billKey, out message);
        }

        /// <summary>Zur Rechnung zugehörige Rechnungsnr ermitteln</summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="bookingObject">XdvObject mit Rechnungsdaten</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <returns >Rechnungsnummer</returns>
        internal static string GetBill(string sessionKey
            , XdvObject bookingObject
            , out webServices.InvoiceInBookService.Message[] messages)
        {
            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());
            
            IIBTransaction transaction = new IIBTransaction();
            // The search template matches on the external voucher number and the account1 value
            // together.
            transaction.TransNumber = Convert.ToString(bookingObject.GetPropertyValue("obj_externalvouchernumber"));

            AccountAssignment accountAssi = new AccountAssignment();
            accountAssi.AccountNo = Convert.ToString(bookingObject.GetPropertyValue("account1"));

            transaction.AccountAssignmentTab = new AccountAssignment[] { accountAssi };

            SearchParameters search = new SearchParameters();
            IIBTransactionUsedFields returnFields = new IIBTransactionUsedFields();
            returnFields.Key = "Y";
            returnFields.TransNumber = "Y";
            returnFields.TransactionType = "Y";
            returnFields.TransDate = "Y";
            returnFields.PostingPeriod = "Y";
            returnFields.DateOfReceipt = "Y";
            returnFields.AccountAssignmentTab = "Y";
            returnFields.WorkflowTab = "Y";
            returnFields.BYTransNumberIntern = "Y";

            // LoadTab searches by the filled template fields; only the key of the first match is
            // returned, and a null result gives an empty string.
            IIBTransaction[] bill = service.LoadTab(sessionKey, transaction, 0, returnFields, search, out messages);
            if (bill != null)
                return bill[0].Key;
            else
                return string.Empty;
        }
        /// <summary>Zur Rechnung zugehörige Rechnungsnr ermitteln</summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="vouchernumber">Rechnungsnr wie sie im Datacenter auch gespeichert ist</param>
        /// <param name="accountNo">Debitorennummer</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <returns>Rechnungsnummer</returns>
        internal static string GetBill(string sessionKey
            , string vouchernumber
            , string accountNo
            , out webServices.InvoiceInBookService.Message[] messages)
        {
            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());
            IIBTransaction transaction = new IIBTransaction();
            // Same search as the XdvObject overload, with the voucher number and account passed in
            // directly.
            transaction.TransNumber = vouchernumber;
            
            AccountAssignment accountAssi = new AccountAssignment();
            accountAssi.AccountNo = accountNo;

            transaction.AccountAssignmentTab = new AccountAssignment[] { accountAssi };

            SearchParameters search = new SearchParameters();
            IIBTransactionUsedFields returnFields = new IIBTransactionUsedFields();
            returnFields.Key = "Y";
            returnFields.TransNumber = "Y";
            returnFields.TransactionType = "Y";
            returnFields.TransDate = "Y";
            returnFields.PostingPeriod = "Y";
            returnFields.DateOfReceipt = "Y";
            returnFields.AccountAssignmentTab = "Y";
            returnFields.WorkflowTab = "Y";
            returnFields.BYTransNumberIntern = "Y";

            IIBTransaction[] bill = service.LoadTab(sessionKey, transaction, 0, returnFields, search, out messages);
            if (bill != null)
                return bill[0].Key;
            else
                return string.Empty;
        }

        /// <summary>Zur Rechnung zugehörige Rechnungsnr ermitteln</summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="diamantKey">diamantKey wie er im REB vergeben wird</param>
        /// <param name="messages">Meldungen von Diamant</param>
        /// <returns>Rechnungsnummer</returns>
        internal static string GetBill(string sessionKey
            , string diamantKey
            , out webServices.InvoiceInBookService.Message[] messages)
        {
            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());
            IIBTransaction transaction = new IIBTransaction();
            // The template holds only the key, so the search returns the transaction with that
            // key.
            transaction.Key = diamantKey;
            
            SearchParameters search = new SearchParameters();
            IIBTransactionUsedFields returnFields = new IIBTransactionUsedFields();
            returnFields.Key = "Y";
            returnFields.TransNumber = "Y";
            returnFields.TransactionType = "Y";
            returnFields.TransDate = "Y";
            returnFields.PostingPeriod = "Y";
            returnFields.DateOfReceipt = "Y";
            returnFields.AccountAssignmentTab = "Y";
            returnFields.WorkflowTab = "Y";
            returnFields.BYTransNumberIntern = "Y";

            IIBTransaction[] bill = service.LoadTab(sessionKey, transaction, 0, returnFields, search, out messages);
            if (bill != null)
                return bill[0].Key;
            else
                return string.Empty;
        }

        /// <summary>Beendet den letzten Workflowschritt.</summary>
        /// <param name="sessionKey">Diamant Session nummer</param>
        /// <param name="message">Meldungen von Diamant</param>
        /// <param name="billKey">Id der Diamantrechnung</param>
        /// <param name="bookingValues">XdvObject mit Diamant Belegdaten</param>
        /// <returns></returns>
        internal static bool EndWorkflow(string sessionKey, string billKey
            , XdvObject bookingValues, out webServices.InvoiceInBookService.Message[] message)
        {
            IIBTransactionService service = (IIBTransactionService)HtmlHelper.CorrectURL(new IIBTransactionService());
            IIBTransaction transaction = new IIBTransaction();

            #region   Workflow abschließen

            IIBTransactionUsedFields usedFields = new IIBTransactionUsedFields();
            usedFields.Key = "Y";
            usedFields.TransNumber = "Y";
            usedFields.TransactionType = "Y";
            usedFields.TransDate = "Y";
            usedFields.PostingPeriod = "Y";
            usedFields.DateOfReceipt = "Y";
            usedFields.AccountAssignmentTab = "Y";
            usedFields.WorkflowTab = "Y";
            usedFields.BYTransNumberIntern = "Y";

            // The transaction is loaded before LastUser is checked, so a missing LastUser still
            // costs one service call.
            transaction = service.Load(sessionKey, billKey, 0, usedFields
                , out message);
            
            if (transaction != null)
            {
                //Workflowschritte einer Rechnungstransaktion
                WorkflowStep[] workflowTab = transaction.WorkflowTab[0].WFStepTab;
                // This checks whether the LastUser property exists, not whether it has a value.
                if (bookingValues.GetProperty("LastUser") == null)
                    return false;

                //Letzten Workflowschritt anpassen
                WorkflowStep stepToForward = workflowTab.First(p => p.ActivityAbbreviation == "PRLB");
                stepToForward.User = bookingValues.GetPropertyValueS("LastUser");
                stepToForward.Date = DateTime.Now;
                stepToForward.DateSpecified = true;
                // Convert.ToString gives an empty string when BookingCommit is null, so the
                // comment is never null.
                stepToForward.Comment = Convert.ToString(bookingValues.GetPropertyValue("BookingCommit"));
                stepToForward.State = 1;
                stepToForward.StateSpecified = true;

                //Transaktion abschließen
                return service.Save(sessionKey, transaction, 0, null, out billKey, out message);
            }
            else
                return false;

            #endregion
        }

    }
}
