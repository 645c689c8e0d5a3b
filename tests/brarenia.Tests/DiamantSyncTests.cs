/*
 * Runs SyncLink with ImportType.Diamant against the fixture's server and checks the files it
 * exports. The constructor saves a DiamantConfig holding the login and server root into the test
 * binaries' directory. Sync names that config in ConnectionString, so the config must be saved
 * before any Sync call. Sync returns the sorted file names found in the output folder, and
 * Exported reads one element of an exported XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using brarenia.fi.diamant;
using brarenia.ObjectSync;
using log4net;
using Xunit;

namespace brarenia.Tests
{
    /// <summary>The Diamant source of SyncLink against the stand-in's Diamant services.</summary>
    [Collection("StandIn")]
    public class DiamantSyncTests
    {
        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// The leading backslash matters because the constructor saves the file at the base
        /// directory string plus this name, and Sync passes this same name as ConnectionString.
        /// </summary>
        private readonly string configFile = "\\" + Guid.NewGuid() + ".json";
        private string Output => Path.Combine(work, "out");

        public DiamantSyncTests(StandInFixture fixture)
        {
            var config = new DiamantConfig(true);
            config.Username.FieldValue = "buchhaltung";
            config.Password.FieldValue = "geheim";
            config.UrlRoot.FieldValue = fixture.Url + "/";
            config.SaveConfig(AppDomain.CurrentDomain.BaseDirectory + configFile);
        }

        private string[] Sync(string select, string keyField = "Key", string connectionString = null)
        {
            var type = new ObjectType
            {
                ImportType = ImportType.Diamant,
                IsActive = true,
                ConnectionString = connectionString ?? configFile,
                SelectStatement = select,
                KeyField = new KeyField(keyField, FieldTypes.String),
                DocuvitaObjectName = "Account",
                OutputPath = Output,
                ExportFile = ExportMode.xml,
                Fields = new List<Field> { new Field { Fieldname = "Name", Display = "CustomerName" }, new Field { Fieldname = "City", Display = "City" } }
            };
            // Every call builds a new SyncLink over the same work directory and output folder, and
            // nothing clears either between calls.
            new SyncLink(type, LogManager.GetLogger(typeof(DiamantSyncTests)), work, 0).DoWork(int.MaxValue, 0);
            return Directory.Exists(Output) ? Directory.GetFiles(Output).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
        }

        private string Exported(string file, string field)
        {
            return (string)XDocument.Load(Path.Combine(Output, file)).Root.Element(field);
        }

        [Fact]
        public void CreditorsAndDebitorsAreExportedWithTheirFields()
        {
            Assert.Equal(new[] { "0_Account_70001.xml", "0_Account_70002.xml" }, Sync("SELECT 7000* FROM KREDITOR"));
            Assert.Equal("Papier Müller GmbH", Exported("0_Account_70001.xml", "Name"));
            Assert.Equal("München", Exported("0_Account_70001.xml", "City"));

            // The output folder still holds the two creditor files from the first call, so they
            // are listed beside the two new debitor files.
            Assert.Equal(new[] { "0_Account_10001.xml", "0_Account_10002.xml", "0_Account_70001.xml", "0_Account_70002.xml" }, Sync("SELECT * FROM DEBITOR"));
            Assert.Equal("Kunde Maier KG", Exported("0_Account_10001.xml", "Name"));
        }

        [Fact]
        public void BookingKeysAreWrittenIntoTheKeyFieldFolder()
        {
            // The second argument puts work into keyField, so the booking key list lands in the
            // work folder as Booking_Key.txt and the output folder stays empty.
            Assert.Empty(Sync("SELECT * FROM BOOKINGKEY", work));
            Assert.Equal(new[] { "0  steuerfrei", "8  Vorsteuer 7 %", "9  Vorsteuer 19 %" }, File.ReadAllLines(Path.Combine(work, "Booking_Key.txt")));
        }

        [Fact]
        public void AMissingDiamantConfigFileExportsNothing()
        {
            // A config name that does not exist under the base directory makes the sync export
            // nothing instead of throwing.
            Assert.Empty(Sync("SELECT * FROM CREDITOR", connectionString: "\\missing.json"));
        }
    }
}
