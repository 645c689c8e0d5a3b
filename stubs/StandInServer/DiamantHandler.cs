// Stand-in for the Diamant accounting web services (SOAP 1.1, document/literal, under
// /ws/BAPIServices/): the session, incoming-invoice (IIBTransaction), tax code, vendor, customer
// and address services that brarenia.fi.diamant calls. Users, tax codes, vendors, customers and
// addresses are loaded from diamant.xml; sessions and transactions live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandInServer
{
    public class DiamantHandler
    {
        static readonly XNamespace Ws = "http://diamant-software/webservices/";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly string[] BoolMethods = { "Logout", "Save", "SaveAndPost", "DeleteTransaction" };

        readonly XElement data;
        readonly HashSet<string> sessions = new HashSet<string>();
        public int OpenSessions => sessions.Count;
        readonly List<XElement> transactions = new List<XElement>();
        int lastKey = 1000;
        // The out parameters (in declaration order) and the messages of the call being answered.
        List<XElement> outs;
        List<string> messages;

        public DiamantHandler(string dataFile)
        {
            data = XElement.Load(dataFile);
        }

        public void Handle(HttpListenerContext context)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            string service = Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath);
            string method = call.Name.LocalName;
            outs = new List<XElement>();
            messages = new List<string>();
            object result;
            if (service == "SessionService" && method == "Login")
                result = Login(call);
            else if (!sessions.Contains(Param(call, "session")))
                result = Refuse("Unknown session.", BoolMethods.Contains(method) ? (object)false : null);
            else
                result = Dispatch(service + "." + method, call);

            XElement response = new XElement(Ws + method + "Response");
            if (result != null)
                response.Add(new XElement(Ws + method + "Result", result));
            response.Add(outs, new XElement(Ws + "messages", messages.Select(m => new XElement(Ws + "Message", new XElement(Ws + "Text", m)))));
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", response));
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        object Dispatch(string call, XElement request)
        {
            XElement item = request.Element(Ws + "data");
            switch (call)
            {
                case "SessionService.Logout":
                    return sessions.Remove(Param(request, "session"));
                case "IIBTransactionService.Save":
                    return Store(item) != null;
                case "IIBTransactionService.SaveAndPost":
                    return Post(item);
                case "IIBTransactionService.Load":
                    return Find(Param(request, "key"))?.Elements();
                case "IIBTransactionService.LoadTab":
                    return Items(SearchTransactions(request.Element(Ws + "search")), "Nothing found.");
                case "IIBTransactionService.DeleteTransaction":
                    XElement stored = Find((string)item?.Element(Ws + "Key"));
                    return stored != null && transactions.Remove(stored);
                case "TaxCodeService.LoadTab":
                    return Search("TaxCode", request);
                case "VendorService.LoadTab":
                    return Search("Vendor", request);
                case "CustomerService.LoadTab":
                    return Search("Customer", request);
                case "AddressService.Load":
                    XElement address = data.Elements("Address").FirstOrDefault(a => (string)a.Element("Number") == Param(request, "number"));
                    return address == null ? Refuse("Address " + Param(request, "number") + " not found.", null) : InWs(address).Elements();
                default:
                    throw new NotSupportedException(call);
            }
        }

        string Login(XElement call)
        {
            bool known = data.Elements("User").Any(u => (string)u.Attribute("name") == Param(call, "user")
                && (string)u.Attribute("password") == Param(call, "password") && (string)u.Attribute("company") == Param(call, "company"));
            if (!known)
                return (string)Refuse("Login failed: unknown user, wrong password or company.", "");
            string key = Guid.NewGuid().ToString("N");
            sessions.Add(key);
            return key;
        }

        /// <summary>Stores a transaction: a new one (no key) gets a key, status 1 and the workflow
        /// steps PREB and PRLB; one with a key replaces the stored one and keeps its status.</summary>
        XElement Store(XElement item)
        {
            if (item == null)
                return (XElement)Refuse("No transaction given.", null);
            XElement transaction = new XElement(Ws + "IIBTransaction", item.Elements());
            string key = (string)transaction.Element(Ws + "Key");
            if (string.IsNullOrEmpty(key))
            {
                key = (++lastKey).ToString();
                transaction.SetElementValue(Ws + "Key", key);
                transaction.SetElementValue(Ws + "IIBStatus", 1);
                transaction.Add(new XElement(Ws + "WorkflowTab", new XElement(Ws + "Workflow", new XElement(Ws + "WFStepTab",
                    new[] { "PREB", "PRLB" }.Select(s => new XElement(Ws + "WorkflowStep", new XElement(Ws + "ActivityAbbreviation", s), new XElement(Ws + "State", 0)))))));
            }
            else
            {
                XElement stored = Find(key);
                if (stored == null)
                    return null;
                transaction.SetElementValue(Ws + "IIBStatus", (int)stored.Element(Ws + "IIBStatus"));
                transactions.Remove(stored);
            }
            transactions.Add(transaction);
            outs.Add(new XElement(Ws + "key", key));
            return transaction;
        }

        bool Post(XElement item)
        {
            var assignments = item?.Descendants(Ws + "AccountAssignment").ToList() ?? new List<XElement>();
            decimal debit = assignments.Sum(a => (decimal?)a.Element(Ws + "Debit") ?? 0);
            decimal credit = assignments.Sum(a => (decimal?)a.Element(Ws + "Credit") ?? 0);
            if (debit != credit)
                return (bool)Refuse(string.Format("Debit {0} and credit {1} do not balance.", debit, credit), false);
            XElement transaction = Store(item);
            transaction?.SetElementValue(Ws + "IIBStatus", 2);
            return transaction != null;
        }

        XElement Find(string key)
        {
            XElement found = transactions.FirstOrDefault(t => (string)t.Element(Ws + "Key") == key);
            return found ?? (XElement)Refuse("Transaction " + key + " not found.", null);
        }

        /// <summary>By key when the search has one, else by TransNumber and the first AccountNo.</summary>
        IEnumerable<XElement> SearchTransactions(XElement search)
        {
            string key = (string)search?.Element(Ws + "Key");
            if (!string.IsNullOrEmpty(key))
                return transactions.Where(t => (string)t.Element(Ws + "Key") == key);
            return transactions.Where(t => (string)t.Element(Ws + "TransNumber") == (string)search?.Element(Ws + "TransNumber")
                && FirstAccount(t) == FirstAccount(search));
        }

        static string FirstAccount(XElement transaction)
        {
            return (string)transaction?.Descendants(Ws + "AccountNo").FirstOrDefault();
        }

        /// <summary>The items of the data file whose Key matches the search's Key, "*" as wildcard.</summary>
        object Search(string type, XElement request)
        {
            string pattern = ((string)request.Element(Ws + "search")?.Element(Ws + "Key") ?? "").Trim();
            Regex key = new Regex("^" + Regex.Escape(pattern == "" ? "*" : pattern).Replace("\\*", ".*") + "$");
            return Items(data.Elements(type).Where(e => key.IsMatch(((string)e.Element("Key") ?? "").Trim())).Select(InWs), "No " + type + " found for " + pattern + ".");
        }

        object Items(IEnumerable<XElement> items, string notFound)
        {
            var list = items.ToList();
            return list.Count == 0 ? Refuse(notFound, null) : list;
        }

        object Refuse(string message, object result)
        {
            messages.Add(message);
            return result;
        }

        static XElement InWs(XElement element)
        {
            return new XElement(Ws + element.Name.LocalName, element.Attributes(), element.Nodes().Select(n => n is XElement e ? InWs(e) : n));
        }

        static string Param(XElement call, string name)
        {
            return (string)call.Element(Ws + name);
        }
    }
}
