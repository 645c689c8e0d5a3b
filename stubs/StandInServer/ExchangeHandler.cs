// Stand-in for an Exchange server's web services at /EWS/Exchange.asmx, serving the mailbox of
// exchange.xml from memory (Mailbox). It speaks the wire format told at the top of
// stubs/Microsoft.Exchange.WebServices/ExchangeService.cs: form posts op=Load|FindFolders|FindItems
// with HTTP Basic credentials, answered in small XML. Folders are the <folder> elements (found
// by id anywhere), items the other children of a folder. 401 on wrong credentials, 404 on an
// unknown path, folder or op, 403 on FindItems in a folder marked denied="true".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace StandInServer
{
    public class ExchangeHandler
    {
        public XElement Mailbox { get; }

        public ExchangeHandler(string dataFile)
        {
            Mailbox = XElement.Load(dataFile);
        }

        public void Handle(HttpListenerContext context)
        {
            if (!context.Request.Url.AbsolutePath.Equals("/EWS/Exchange.asmx", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }
            var user = Mailbox.Attribute("user").Value + ":" + Mailbox.Attribute("password").Value;
            // Only the one user and password on the mailbox root pass, and only by HTTP Basic; a
            // real Exchange server checks its own accounts and usually offers Negotiate or NTLM
            // too.
            if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user)))
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"EWS\"");
                return;
            }
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = reader.ReadToEnd();
            var form = body.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            var folder = Mailbox.Descendants("folder").FirstOrDefault(f => (string)f.Attribute("id") == form["folder"]);
            XElement answer = null;
            if (folder != null)
                switch (form["op"])
                {
                    case "Load":
                        answer = new XElement("folder", folder.Attribute("id"), folder.Attribute("name"), new XAttribute("total", Items(folder).Count()));
                        break;
                    case "FindFolders":
                        answer = Page("folders", form["traversal"] == "Deep" ? folder.Descendants("folder") : folder.Elements("folder"), form, f => new XElement("folder", f.Attribute("id"), f.Attribute("class")));
                        break;
                    case "FindItems":
                        if ((string)folder.Attribute("denied") == "true")
                        {
                            context.Response.StatusCode = 403;
                            return;
                        }
                        answer = Page("items", Items(folder), form, item => item);
                        break;
                }
            // A missing folder or unknown op gives 404 here, where real Exchange Web Services
            // answer with an error code in a SOAP body.
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static IEnumerable<XElement> Items(XElement folder)
        {
            return folder.Elements().Where(e => e.Name != "folder");
        }

        private static XElement Page(string name, IEnumerable<XElement> all, Dictionary<string, string> form, Func<XElement, XElement> select)
        {
            var list = all.ToList();
            int offset = int.Parse(form["offset"]), size = int.Parse(form["size"]);
            return new XElement(name, new XAttribute("total", list.Count), new XAttribute("more", offset + size < list.Count),
                list.Skip(offset).Take(size).Select(select));
        }
    }
}
