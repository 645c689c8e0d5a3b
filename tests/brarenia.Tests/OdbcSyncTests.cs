/*
 * Checks SyncLink with ImportType.Odbc, and QuickSyncThread, against a database reached through
 * the BRARENIA_ODBC connection string. Each instance creates its own table with two rows and its
 * own work folder. Type builds an ObjectType over that table. Sync empties the output folder, runs
 * one full sync and returns the sorted file names, so each result lists only that run's exports.
 * The work folder stays the same across Sync calls within a test, and later runs export only new
 * or changed rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using brarenia.ObjectSync;
using log4net;
using Xunit;

namespace brarenia.Tests
{
    /// <summary>
    /// ODBC sources against the PostgreSQL that tests/run.sh starts (connection string in
    /// BRARENIA_ODBC); each test makes its own table.
    /// </summary>
    public class OdbcSyncTests
    {
        private static readonly string Odbc = Environment.GetEnvironmentVariable("BRARENIA_ODBC");
        private static readonly ILog Log = LogManager.GetLogger(typeof(OdbcSyncTests));
        /// <summary>
        /// A 't' followed by twelve hex digits is a valid unquoted SQL name that no other test
        /// uses; nothing here drops the table afterwards.
        /// </summary>
        private readonly string table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private string Output => Path.Combine(work, "out");

        public OdbcSyncTests()
        {
            Sql(string.Format("CREATE TABLE {0} (id integer, name varchar(50), city varchar(50))", table));
            Insert(1, "Alpha", "Berlin");
            Insert(2, "Beta", "Hamburg");
        }

        private void Sql(string sql, params object[] values)
        {
            using (var connection = new OdbcConnection(Odbc))
            {
                connection.Open();
                var command = new OdbcCommand(sql, connection);
                foreach (var value in values)
                    command.Parameters.AddWithValue("p", value);
                command.ExecuteNonQuery();
            }
        }

        private void Insert(int id, string name, string city)
        {
            Sql(string.Format("INSERT INTO {0} (id, name, city) VALUES (?, ?, ?)", table), id, name, city);
        }

        /// <summary>
        /// The key id is numeric. The Address field lists two comma-separated columns in Display,
        /// which fill {0} and {1} of its Format, so Alpha and Berlin give "Alpha, Berlin".
        /// </summary>
        private ObjectType Type(ExportMode mode = ExportMode.dvimport)
        {
            return new ObjectType
            {
                ConnectionString = Odbc,
                SelectStatement = string.Format("SELECT id, name, city FROM {0}", table),
                IsActive = true,
                ImportType = ImportType.Odbc,
                ExportFile = mode,
                KeyField = new KeyField("id", FieldTypes.Nummeric),
                DocuvitaObjectName = table,
                OutputPath = Output,
                Fields = new List<Field>
                {
                    new Field { Fieldname = "Name", Display = "name" },
                    new Field { Fieldname = "Address", Display = "name , city", Format = "{0}, {1}" }
                }
            };
        }

        private string[] Sync(ObjectType type)
        {
            // Recreating the output folder keeps files from earlier runs out of the result, while
            // work is kept.
            if (Directory.Exists(Output))
                Directory.Delete(Output, true);
            Directory.CreateDirectory(Output);
            new SyncLink(type, Log, work, 0).DoWork(int.MaxValue, 0);
            return Directory.GetFiles(Output).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        private XElement Exported(string file)
        {
            return XDocument.Load(Path.Combine(Output, file)).Root.Element("data").Element("object");
        }

        [Fact]
        public void FullSyncExportsNewAndChangedRowsOnly()
        {
            var type = Type();
            // Each file name is "0_", the table name taken from DocuvitaObjectName, the key value
            // and the extension.
            Assert.Equal(new[] { "0_" + table + "_1.dvimport", "0_" + table + "_2.dvimport" }, Sync(type));
            var row = Exported("0_" + table + "_1.dvimport");
            Assert.Equal("Alpha", (string)row.Attribute("Name"));
            Assert.Equal("Alpha, Berlin", (string)row.Attribute("Address"));
            Assert.Equal(table, (string)row.Attribute("Type"));

            // Rows that did not change are not exported again.
            Assert.Empty(Sync(type));

            Sql(string.Format("UPDATE {0} SET city = ? WHERE id = ?", table), "Bremen", 2);
            Assert.Equal(new[] { "0_" + table + "_2.dvimport" }, Sync(type));
        }

        [Fact]
        public void AChangeInTheFirstColumnOfAWideRowIsFound()
        {
            var type = Type();
            // Sixty-four computed columns after name make the row wide, and a change in the first
            // column, name, must still be detected.
            type.SelectStatement = string.Format("SELECT name, id, {1} FROM {0}", table, string.Join(", ", Enumerable.Range(0, 64).Select(i => "city || '" + i + "' AS c" + i)));
            Sync(type);
            Sql(string.Format("UPDATE {0} SET name = ? WHERE id = ?", table), "Gamma", 2);
            Assert.Equal(new[] { "0_" + table + "_2.dvimport" }, Sync(type));
        }

        [Fact]
        public void ARecordWhoseFileFailsIsExportedOnTheNextRun()
        {
            var type = Type();
            // A field name containing a space makes writing both files fail, so nothing is
            // exported. The next run with valid fields still exports both rows.
            type.Fields[0].Fieldname = "Kunden Name";
            Assert.Empty(Sync(type));
            Assert.Equal(2, Sync(Type()).Length);
        }

        [Fact]
        public void GetDataReturnsAReaderOverTheSelect()
        {
            // The two-argument constructor is enough for GetData, which returns a reader over
            // SelectStatement; the using block disposes it.
            using (var reader = new SyncLink(Type(), Log).GetData())
            {
                Assert.True(reader.Read());
                Assert.Equal("Alpha", reader["name"]);
            }
        }

        [Fact]
        public void UpdateAlwaysExportsAllRowsEveryRun()
        {
            var type = Type();
            type.UpdateAlways = true;
            Sync(type);
            // With UpdateAlways set, the second run exports both rows again although nothing
            // changed.
            Assert.Equal(2, Sync(type).Length);
        }

        [Fact]
        public void TextExportWritesAllRowsIntoOneFileEachRun()
        {
            Sync(Type(ExportMode.txt));
            // Text mode writes one file named after the table, with a tab between the field values
            // of each row, and rewrites it on every run even with no change.
            Assert.Equal(new[] { table + ".txt" }, Sync(Type(ExportMode.txt)));
            Assert.Equal(new[] { "Alpha\tAlpha, Berlin", "Beta\tBeta, Hamburg" }, File.ReadAllLines(Path.Combine(Output, table + ".txt")));
        }

        [Fact]
        public void XmlExport()
        {
            Assert.Equal(2, Sync(Type(ExportMode.xml)).Length);
            Assert.Equal("Beta, Hamburg", (string)XDocument.Load(Path.Combine(Output, "0_" + table + "_2.xml")).Root.Element("Address"));
        }

        [Fact]
        public void GuidFileNames()
        {
            var type = Type();
            type.UseGuidForFilename = true;
            // With UseGuidForFilename every name without its extension must parse as a Guid,
            // because Guid.Parse throws otherwise.
            Assert.All(Sync(type), f => Guid.Parse(Path.GetFileNameWithoutExtension(f)));
        }

        [Fact]
        public void MissingConnectionStringOrSelectExportsNothing()
        {
            var type = Type();
            // A null ConnectionString exports nothing and does not throw.
            type.ConnectionString = null;
            Assert.Empty(Sync(type));
            type = Type();
            // An empty SelectStatement likewise exports nothing.
            type.SelectStatement = "";
            Assert.Empty(Sync(type));
        }

        [Fact]
        public void ADuplicateKeyInOneRunIsKeptOnce()
        {
            // A second row with key 1 still yields one file per key, and that file holds the first
            // row read.
            Insert(1, "Again", "Bonn");
            Assert.Equal(2, Sync(Type()).Length);
            Assert.Equal("Alpha", (string)Exported("0_" + table + "_1.dvimport").Attribute("Name"));
        }

        private Config QuickSyncConfig(ObjectType type)
        {
            // The QuickSync folder receives key files; a file named like "2.txt" asks for the row
            // with key 2.
            type.QuickSyncFolder = Directory.CreateDirectory(Path.Combine(work, "quick")).FullName;
            return new Config { WorkDirectory = work, ObjectTypes = new List<ObjectType> { type } };
        }

        [Fact]
        public void QuickSyncExportsTheRowOfEachKeyFileAndDeletesTheFile()
        {
            var config = QuickSyncConfig(Type());
            File.WriteAllText(Path.Combine(config.ObjectTypes[0].QuickSyncFolder, "2.txt"), "");
            File.WriteAllText(Path.Combine(config.ObjectTypes[0].QuickSyncFolder, "9.txt"), "");

            // SyncConfig is static, so it must be set before DoWork and is shared with every other
            // user of QuickSyncThread.
            QuickSyncThread.SyncConfig = config;
            QuickSyncThread.DoWork();

            // Key 2 has a row and is exported, key 9 has none, and the empty folder check
            // afterwards shows that both key files are deleted.
            Assert.Equal(new[] { "0_" + table + "_2.dvimport" }, Directory.GetFiles(Output).Select(Path.GetFileName));
            Assert.Equal("Beta, Hamburg", (string)Exported("0_" + table + "_2.dvimport").Attribute("Address"));
            Assert.Empty(Directory.GetFiles(config.ObjectTypes[0].QuickSyncFolder));
        }

        [Fact]
        public void QuickSyncLeavesTheFilesOfAnInactiveType()
        {
            var type = Type();
            type.IsActive = false;
            type.UpdateAlways = true;
            new SyncLink(type, Log, work, 0); // as the full sync makes it; must not throw
            var config = QuickSyncConfig(type);
            File.WriteAllText(Path.Combine(type.QuickSyncFolder, "1.txt"), "");

            QuickSyncThread.SyncConfig = config;
            QuickSyncThread.DoWork();

            // The inactive type is skipped: no output folder is created and its key file stays in
            // place.
            Assert.False(Directory.Exists(Output));
            Assert.Single(Directory.GetFiles(type.QuickSyncFolder));
        }
    }
}
