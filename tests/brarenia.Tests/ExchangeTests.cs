/*
 * Runs SyncLink with ImportType.Exchange against the mailbox served by the fixture's server and
 * checks which contacts get exported. Sync writes each run into its own out folder, numbered by
 * runs, and reads the Name attribute from every .dvimport file, so a test sees only that run's
 * exports. Tests that edit the shared mailbox XML undo the edit in finally blocks, because one
 * fixture serves the whole collection. Dispose removes the work directory after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using brarenia.ObjectSync;
using log4net;
using Xunit;

namespace brarenia.Tests
{
    /// <summary>The Exchange source of SyncLink against the stand-in's mailbox (exchange.xml).</summary>
    [Collection("StandIn")]
    public class ExchangeTests : IDisposable
    {
        private readonly StandInFixture fixture;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own directory and
        /// runs starts at zero.
        /// </summary>
        private readonly string workDirectory = Path.Combine(Path.GetTempPath(), "ExchangeTests" + Guid.NewGuid().ToString("N"));
        private int runs;

        public ExchangeTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        public void Dispose()
        {
            if (Directory.Exists(workDirectory))
                Directory.Delete(workDirectory, true);
        }

        /// <summary>One sync run into a new output folder; returns the exported names, sorted.</summary>
        private string[] Sync(string password = "Winter2024")
        {
            var table = new ObjectType
            {
                ImportType = ImportType.Exchange,
                IsActive = true,
                ConnectionString = "server:" + fixture.Url + ";username:anna.berg@brarenia.local;password:" + password,
                KeyField = new KeyField("UniqueId", FieldTypes.String),
                DocuvitaObjectName = "Contact",
                OutputPath = Path.Combine(workDirectory, "out" + ++runs),
                ExportFile = ExportMode.dvimport,
                Fields = new List<Field> { new Field { Fieldname = "Name", Display = "DisplayName" } }
            };
            new SyncLink(table, LogManager.GetLogger(typeof(ExchangeTests)), workDirectory, 0).DoWork(int.MaxValue, 0);
            if (!Directory.Exists(table.OutputPath))
                return new string[0];
            return Directory.GetFiles(table.OutputPath, "*.dvimport")
                .Select(f => (string)XElement.Load(f).Element("data").Element("object").Attribute("Name")).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ExportsContactsOfAllFoldersButNotGroups()
        {
            // Seven contacts are expected from all folders, with contact groups left out.
            Assert.Equal(new[] { "Frieda Meyer", "Jonas Keller", "Maria Roth", "Ole Hansen", "Papier Schmidt", "Petra Lang", "Stadtwerke Nord" }, Sync());
        }

        [Fact]
        public void SecondRunWithoutChangeExportsNothing()
        {
            Sync();
            // Nothing changed since the first run, so no file is written; the out folder may not
            // even exist, and Sync reports that as an empty array.
            Assert.Empty(Sync());
        }

        [Fact]
        public void ChangedContactIsExportedAgain()
        {
            var contact = fixture.Server.Exchange.Mailbox.Descendants("contact").Single(c => (string)c.Attribute("id") == "AAMk-c5");
            Sync();
            // Editing the shared mailbox element changes what the server returns, so only this
            // contact counts as changed on the next run.
            contact.SetAttributeValue("DisplayName", "Ole Hansen-Berg");
            try
            {
                Assert.Equal(new[] { "Ole Hansen-Berg" }, Sync());
            }
            finally
            {
                contact.SetAttributeValue("DisplayName", "Ole Hansen");
            }
        }

        [Fact]
        public void AFolderThatFailsEndsOnlyItsOwnReading()
        {
            // Items of Privat may not be read; Notizen is no contacts folder.
            var folders = new[] { new XElement("folder", new XAttribute("id", "Privat"), new XAttribute("name", "Privat"), new XAttribute("denied", "true")),
                new XElement("folder", new XAttribute("id", "Notizen"), new XAttribute("name", "Notizen"), new XAttribute("class", "IPF.Note")) };
            fixture.Server.Exchange.Mailbox.Element("folder").Add(folders);
            try
            {
                // Runs on a task with a timeout, so a hang while reading the failing folders fails
                // the test instead of blocking it.
                var sync = Task.Run(() => Sync());
                Assert.True(sync.Wait(TimeSpan.FromSeconds(30)), "the sync does not end");
                // All seven contacts still arrive, although one folder denies access to its items
                // and another is not a contacts folder.
                Assert.Equal(7, sync.Result.Length);
            }
            finally
            {
                foreach (var folder in folders)
                    folder.Remove();
            }
        }

        [Fact]
        public void WrongPasswordFailsAndExportsNothing()
        {
            // SyncLink passes the error on; ObjectSync's loop over the object types logs it.
            var error = Assert.ThrowsAny<Exception>(() => Sync("Sommer2024"));
            // The server's 401 status appears in the exception message, and the work directory is
            // never created because the error comes before any export.
            Assert.Contains("401", error.Message);
            Assert.False(Directory.Exists(workDirectory));
        }

        [Fact]
        public void ExtractUserDataReadsTheConnectionString()
        {
            string server, password, username;
            bool trusted;
            // The password keeps its ';' but loses its space, the server gets the service path
            // appended, and with no trusted_connection pair trusted stays false.
            new Exchange().ExtractUserData("server:https://mail.brarenia.local:443;username:anna.berg@brarenia.local;password:Se;cret 1", out server, out password, out username, out trusted);
            Assert.Equal("https://mail.brarenia.local:443/EWS/Exchange.asmx", server);
            Assert.Equal("anna.berg@brarenia.local", username);
            Assert.Equal("Se;cret1", password);
            Assert.False(trusted);
            // A user name containing a domain backslash, an underscore and a hyphen comes through
            // unchanged.
            new Exchange().ExtractUserData("username:BRARENIA\\anna_berg-2;password:x", out server, out password, out username, out trusted);
            Assert.Equal("BRARENIA\\anna_berg-2", username);
        }

        [Theory]
        [InlineData("trusted_connection:true;server:http://mail")]
        [InlineData("server:http://mail;Trusted_Connection=TRUE")]
        public void ExtractUserDataReadsTrustedConnectionInBothSpellings(string connectionString)
        {
            string server, password, username;
            bool trusted;
            new Exchange().ExtractUserData(connectionString, out server, out password, out username, out trusted);
            Assert.True(trusted);
        }
    }
}
