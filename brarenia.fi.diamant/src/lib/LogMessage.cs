using System.Collections.Generic;
using System.Linq;
using log4net;

namespace brarenia.fi.diamant.lib
{
    /// <summary>
    /// Logs the messages of a service call one by one and returns them as one text, a line each.
    /// A null message list gives an empty text.
    /// </summary>
    internal static class LogMessage
    {
        internal static void WriteMessages(webServices.SessionService.Message[] messages, ILog log, out string text) { Write(messages?.Select(m => m.Text), log, out text); }
        internal static void WriteMessages(webServices.InvoiceInBookService.Message[] messages, ILog log, out string text) { Write(messages?.Select(m => m.Text), log, out text); }
        internal static void WriteMessages(webServices.TaxCodeService.Message[] messages, ILog log, out string text) { Write(messages?.Select(m => m.Text), log, out text); }
        internal static void WriteMessages(webServices.VendorService.Message[] messages, ILog log, out string text) { Write(messages?.Select(m => m.Text), log, out text); }
        internal static void WriteMessages(webServices.CustomerService.Message[] messages, ILog log, out string text) { Write(messages?.Select(m => m.Text), log, out text); }

        private static void Write(IEnumerable<string> texts, ILog log, out string text)
        {
            List<string> lines = (texts ?? Enumerable.Empty<string>()).ToList();
            foreach (string line in lines)
                log.Warn(line);
            text = string.Join("\r\n", lines);
        }
    }
}
