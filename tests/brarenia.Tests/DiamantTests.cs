/*
 * Drives Booking, BookingKey, Diamantcreditor and Diamantdebitor directly against the fixture's
 * server. Config builds a DiamantConfig for one login with a chosen password. Bill builds an
 * XdvObject holding every property a booking reads. Stored calls BookInvoice to fetch the saved
 * transaction, so a test can inspect what CreateNewInvoice sent. Most tests create an invoice
 * first and then read, check, close or delete it, passing the object's LogMessages as the
 * assertion message so a failure shows the last service text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using brarenia.dv;
using brarenia.fi.diamant;
using brarenia.fi.diamant.webServices.InvoiceInBookService;
using docuvita.Contract.Common;
using Xunit;

namespace brarenia.Tests
{
    /// <summary>The Diamant connector's jobs against the stand-in's Diamant services.</summary>
    [Collection("StandIn")]
    public class DiamantTests
    {
        readonly StandInFixture fixture;

        public DiamantTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Only the password varies, so a wrong one exercises the login failure path while the user
        /// and server root stay valid.
        /// </summary>
        DiamantConfig Config(string password = "geheim")
        {
            var config = new DiamantConfig(true);
            config.Username.FieldValue = "buchhaltung";
            config.Password.FieldValue = password;
            config.UrlRoot.FieldValue = fixture.Url + "/";
            return config;
        }

        /// <summary>
        /// Splits the fixed string on ';' and then on '=' into name and value; no value contains
        /// '=', so pair[1] is always the whole value. The three parameters are set after the loop
        /// so a test can vary voucher number, voucher type and posting period.
        /// </summary>
        static XdvObject Bill(string number, string voucherType = "Rechnung", string period = "3.2024")
        {
            var bill = new XdvObject();
            foreach (var pair in ("OBJ_OBJECTID=4711;Belegrechnung=4;Beleggutschrift=5;obj_Voucherdate=2024-03-01;DeliveryDate=2024-02-20;"
                + "obj_datecreated=2024-03-02;Account1=70001;Account2=3400;GrossAmount=119;BookingText=Papier;Payers=KS100;"
                + "BookingKey=9 Vorsteuer 19 %;FirstUser=anna;LastUser=bernd;BookingCommit=gebucht").Split(';').Select(p => p.Split('=')))
                bill.SetPropertyValue(pair[0], pair[1]);
            bill.SetPropertyValue("obj_externalvouchernumber", number);
            bill.SetPropertyValue("obj_VoucherType", voucherType);
            bill.SetPropertyValue("PostingPeriod", period);
            return bill;
        }

        /// <summary>The stored bill as BookInvoice loads it before posting.</summary>
        static IIBTransaction Stored(Booking booking, XdvObject bookingObject)
        {
            IIBTransaction bill;
            // BookInvoice returns false on failure and leaves the reason in LogMessages, which
            // becomes the assertion message here.
            Assert.True(booking.BookInvoice(bookingObject, out bill), booking.LogMessages);
            return bill;
        }

        [Fact]
        public void CreateNewInvoice_SavesTheInvoiceWithTaxCodeFromBookingKeyAndStartsTheWorkflow()
        {
            var booking = new Booking(Config());
            int key = booking.CreateNewInvoice(Bill("RE-1"));
            Assert.True(key > 0, booking.LogMessages);

            var bill = Stored(booking, Bill("RE-1"));
            // The key returned by CreateNewInvoice is the stored Key, and TransactionType 4
            // matches Belegrechnung for the voucher type Rechnung.
            Assert.Equal((key.ToString(), "4", "3.2024", "RE-1"), (bill.Key, bill.TransactionType, bill.PostingPeriod, bill.TransNumber));
            var first = bill.AccountAssignmentTab[0];
            var second = bill.AccountAssignmentTab[1];
            // Account1 is booked on the credit side and Account2 on the debit side, both with
            // GrossAmount 119. TaxCode 9 is the leading number of BookingKey, and the expected
            // cost object is "KS" although Payers holds "KS100".
            Assert.Equal(("70001", 119m, 0m), (first.AccountNo, first.Credit, first.Debit));
            Assert.Equal(("3400", 119m, 9, "Papier", "KS"), (second.AccountNo, second.Debit, second.TaxCode, second.Text, second.CAccDataTab[0].CostObject));
            var steps = bill.WorkflowTab[0].WFStepTab;
            // Two workflow steps are expected: PREB for FirstUser with state 1 and PRLB for
            // LastUser with state 2.
            Assert.Equal(new[] { ("PREB", "anna", 1), ("PRLB", "bernd", 2) }, steps.Select(s => (s.ActivityAbbreviation, s.User, s.State)));
        }

        [Fact]
        public void CreateNewInvoice_CreditNoteWithoutPostingPeriod_GetsCreditNoteTypeAndPeriodOfDeliveryDate()
        {
            var booking = new Booking(Config());
            // A lower-case "gutschrift" still selects the credit-note type, and the empty posting
            // period is expected to fall back to month.year of DeliveryDate, giving 2.2024.
            var note = Bill("GS-1", "gutschrift", "");
            Assert.True(booking.CreateNewInvoice(note) > 0, booking.LogMessages);

            var bill = Stored(booking, note);
            Assert.Equal(("5", "2.2024"), (bill.TransactionType, bill.PostingPeriod));
            // For a credit note each assignment line carries 119 on both debit and credit.
            Assert.All(bill.AccountAssignmentTab, a => Assert.Equal((119m, 119m), (a.Debit, a.Credit)));
        }

        [Fact]
        public void CheckBookingState_FalseBeforeBookInvoice_TrueAfter()
        {
            var booking = new Booking(Config());
            booking.CreateNewInvoice(Bill("RE-2"));
            string billKey;
            // Before BookInvoice has run the bill counts as not yet complete, and the German
            // sentence is the exact text logged.
            Assert.False(booking.CheckBookingState(Bill("RE-2"), out billKey));
            Assert.Equal("Rechnung ist nocht nicht vollständig in Diamant erfasst.", booking.LogMessages);

            var bill = Stored(booking, Bill("RE-2"));
            Assert.True(booking.CheckBookingState(Bill("RE-2"), out billKey), booking.LogMessages);
            // After booking, the key handed out by CheckBookingState equals the Key that
            // BookInvoice returned.
            Assert.Equal(bill.Key, billKey);
        }

        [Fact]
        public void EndWorkflow_ClosesThePrlbStepForLastUserWithTheComment()
        {
            var booking = new Booking(Config());
            booking.CreateNewInvoice(Bill("RE-3"));
            // Comparing the session count before and after shows that EndWorkflow logs out every
            // session it opens.
            int open = fixture.Server.Diamant.OpenSessions;
            Assert.True(booking.EndWorkflow(Bill("RE-3")), booking.LogMessages);
            Assert.Equal(open, fixture.Server.Diamant.OpenSessions);

            var step = Stored(booking, Bill("RE-3")).WorkflowTab[0].WFStepTab.Single(s => s.ActivityAbbreviation == "PRLB");
            // The PRLB step now has state 1 and carries BookingCommit as its comment.
            Assert.Equal(("bernd", 1, "gebucht"), (step.User, step.State, step.Comment));
        }

        [Fact]
        public void DeleteInvocie_RemovesTheBill_ASecondDeleteFailsWithTheServiceMessage()
        {
            var booking = new Booking(Config());
            string key = booking.CreateNewInvoice(Bill("RE-4")).ToString();
            Assert.True(booking.DeleteInvocie(key), booking.LogMessages);
            // After the first delete the key is gone, so the second delete returns false and
            // LogMessages holds the service's not-found text with the key.
            Assert.False(booking.DeleteInvocie(key));
            Assert.Equal("Transaction " + key + " not found.", booking.LogMessages);
        }

        [Fact]
        public void SaveBookingKeys_WritesAllTaxCodesSortedByKey()
        {
            string file = Path.GetTempFileName();
            new BookingKey(Config()).SaveBookingKeys(file);
            // Each line is the key, two spaces and the description, ordered 0, 8, 9 and joined
            // with CRLF, with no line break after the last line.
            Assert.Equal("0  steuerfrei\r\n8  Vorsteuer 7 %\r\n9  Vorsteuer 19 %", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void Creditors_GetObjects_AllAndBySearch_WithTheirInfoAddress()
        {
            var creditor = new Diamantcreditor { Configuration = Config() };
            Assert.Equal(3, creditor.GetObjects().Count);
            // A trailing '*' in the search works as a prefix match and finds two of the three
            // creditors.
            var found = creditor.GetObjects("7000*");
            Assert.Equal(new[] { "70001", "70002" }, found.Select(o => o.GetPropertyValueS("Account1")));
            Assert.Equal(("Papier Müller GmbH", "München", "3400"), (found[0].GetPropertyValueS("CustomerName"), found[0].GetPropertyValueS("City"), found[0].GetPropertyValueS("Account2")));
        }

        [Fact]
        public void Creditors_SearchThatFindsNothing_GivesAnEmptyListAndTheServiceMessage()
        {
            var creditor = new Diamantcreditor { Configuration = Config() };
            Assert.Empty(creditor.GetObjects("99999"));
            // A search with no hits gives an empty list rather than null, and puts the service
            // message in LogMessages.
            Assert.Equal("No Vendor found for 99999.", creditor.LogMessages);
        }

        [Fact]
        public void Debitors_GetObjects_All_BySearch_AndByProperties()
        {
            var debitor = new Diamantdebitor { Configuration = Config() };
            Assert.Equal(2, debitor.GetObjects().Count);
            Assert.Equal("Kunde Maier KG", debitor.GetObjects("10001").Single().GetPropertyValueS("CustomerName"));
            // Searching by a property list matches Account2 against the ledger account value 8300
            // of a single debitor.
            var byLedger = debitor.GetObjects(new List<dvObjectProperty> { new dvObjectProperty { FieldName = "Account2", FieldValueString = "8300" } });
            Assert.Equal("10002", byLedger.Single().GetPropertyValueS("Key"));
        }

        [Fact]
        public void WrongPassword_GivesZeroOrNullWithTheServiceMessage()
        {
            var booking = new Booking(Config("falsch"));
            Assert.Equal(0, booking.CreateNewInvoice(Bill("RE-5")));
            Assert.Equal("Login failed: unknown user, wrong password or company.", booking.LogMessages);
            var creditor = new Diamantcreditor { Configuration = Config("falsch") };
            // A failed login gives 0 from CreateNewInvoice and null, not an empty list, from
            // GetObjects, and both log the same message.
            Assert.Null(creditor.GetObjects());
            Assert.Equal(booking.LogMessages, creditor.LogMessages);
        }

        [Fact]
        public void DiamantConfig_SavedAndLoadedBack_LogsIn_AndMandantSwitchesTheCompany()
        {
            string file = Path.GetTempFileName();
            // Round-trips the config through SaveConfig and LoadConfig. The file is deleted before
            // the first call, so the loaded object must already hold every setting in memory.
            Config().SaveConfig(file);
            var booking = new Booking(DiamantConfig.LoadConfig(file));
            File.Delete(file);
            Assert.True(booking.CreateNewInvoice(Bill("RE-6")) > 0, booking.LogMessages);
            // The user's password "geheim" is the one of company 1 only.
            booking.Mandant = 2;
            // Mandant switches the company on the same Booking without a new config, so the next
            // login is refused and CreateNewInvoice returns 0.
            Assert.Equal(0, booking.CreateNewInvoice(Bill("RE-7")));
        }
    }
}
