// Example host of the Diamant connector (brarenia.fi.diamant): reads a DiamantConfig file and a
// booking object from a Name=Value file, runs one job and prints its result and LogMessages.
// Usage: DiamantExample.exe <config.json> <booking.txt> <job> [search | key | file]
//   job: creditors, debitors (optional search, * as wildcard), taxcodes (optional output file),
//        create, check, book, endworkflow, delete (the Diamant key)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using brarenia.dv;
using brarenia.fi.diamant;
using brarenia.fi.diamant.webServices.InvoiceInBookService;

namespace DiamantExample
{
    /// <summary>
    /// Runs one Diamant job chosen by the third argument. It returns 1 for too few arguments or an
    /// unknown job and 0 otherwise; exceptions thrown by a job are not caught here.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: DiamantExample.exe <config.json> <booking.txt> <job> [search | key | file]");
                return 1;
            }
            DiamantConfig config = DiamantConfig.LoadConfig(args[0]);
            XdvObject bookingObject = new XdvObject();
            // Every line holding '=' becomes a property: the text before the first '=' is the name
            // and everything after it is the value, both trimmed. For example, "Amount = 12=5"
            // sets Amount to "12=5". Lines without '=' are skipped.
            foreach (string line in File.ReadAllLines(args[1]).Where(l => l.Contains("=")))
                bookingObject.SetPropertyValue(line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
            // The optional fourth argument means something different for each job: a search
            // pattern for creditors and debitors, an output file for taxcodes, and the key to
            // remove for delete.
            string extra = args.Length > 3 ? args[3] : null;

            // Booking is built for every job because its LogMessages is printed whenever the
            // chosen job sets none of its own.
            Booking booking = new Booking(config);
            string result, key;
            string logMessages = null;
            switch (args[2])
            {
                case "creditors":
                    Diamantcreditor creditor = new Diamantcreditor { Configuration = config };
                    // With no search given, "*" is passed so that all creditors are asked for;
                    // debitors below do the same.
                    result = Print(creditor.GetObjects(extra ?? "*"));
                    logMessages = creditor.LogMessages;
                    break;
                case "debitors":
                    Diamantdebitor debitor = new Diamantdebitor { Configuration = config };
                    result = Print(debitor.GetObjects(extra ?? "*"));
                    logMessages = debitor.LogMessages;
                    break;
                case "taxcodes":
                    BookingKey bookingKey = new BookingKey(config);
                    string file = extra ?? "taxcodes.txt";
                    bookingKey.SaveBookingKeys(file);
                    result = File.Exists(file) ? File.ReadAllText(file) : "no file written";
                    logMessages = bookingKey.LogMessages;
                    break;
                case "create":
                    result = "Diamant key: " + booking.CreateNewInvoice(bookingObject);
                    break;
                case "check":
                    result = "Posted: " + booking.CheckBookingState(bookingObject, out key) + ", bill " + key;
                    break;
                case "book":
                    IIBTransaction bill;
                    // The null-conditional keeps the line printable when BookInvoice leaves bill
                    // null.
                    result = "Booked: " + booking.BookInvoice(bookingObject, out bill) + ", bill " + bill?.Key;
                    break;
                case "endworkflow":
                    result = "Workflow ended: " + booking.EndWorkflow(bookingObject);
                    break;
                case "delete":
                    // With no fourth argument, extra is null and is passed on as the key.
                    result = "Deleted: " + booking.DeleteInvocie(extra);
                    break;
                default:
                    Console.WriteLine("Unknown job " + args[2]);
                    return 1;
            }
            Console.WriteLine(result);
            // The creditor, debitor and tax code jobs print their own object's log; the booking
            // jobs fall back to booking.LogMessages.
            Console.WriteLine("LogMessages: " + (logMessages ?? booking.LogMessages));
            return 0;
        }

        /// <summary>
        /// Writes one line per object with its Key, CustomerName, City and Account2 values joined
        /// by two spaces. A null list gives "null" and an empty list gives an empty string.
        /// </summary>
        static string Print(IList<XdvObject> objects)
        {
            if (objects == null)
                return "null";
            return string.Join(Environment.NewLine, objects.Select(o => string.Join("  ",
                new[] { "Key", "CustomerName", "City", "Account2" }.Select(name => o.GetPropertyValue(name)))));
        }
    }
}
