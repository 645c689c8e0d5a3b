/*
 * Round-trips a Config through SaveToFile and LoadFromFile, and checks how loading fails. The
 * first test saves one object type and checks that enums are written as quoted names rather than
 * numbers. It then loads the file back and compares the values, including a Format of "{0}" that
 * the field never set. The second test shows that a missing file raises FileNotFoundException and
 * unparsable text raises an exception whose message is "DeserializeFromString".
 */
using System;
using System.Collections.Generic;
using System.IO;
using brarenia.ObjectSync;
using Xunit;

namespace brarenia.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// A fresh temporary path per test instance, so the two tests never share a file; nothing
        /// here deletes it afterwards.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");

        [Fact]
        public void SavedConfigLoadsBackWithEnumsByName()
        {
            var config = new Config
            {
                WorkDirectory = "work",
                QuickSync = new QuickSync { QuickSyncActive = true, QuickSyncInterval = 5 },
                ObjectTypes = new List<ObjectType>
                {
                    new ObjectType
                    {
                        ImportType = ImportType.Diamant, ExportFile = ExportMode.txt, KeyField = new KeyField("Key", FieldTypes.String),
                        Fields = new List<Field> { new Field { Fieldname = "Name", Display = "Name1" } }
                    }
                }
            };
            config.SaveToFile(file);
            Assert.Contains("\"Diamant\"", File.ReadAllText(file));
            Assert.Contains("\"txt\"", File.ReadAllText(file));

            var loaded = Config.LoadFromFile(file);
            Assert.Equal(5, loaded.QuickSync.QuickSyncInterval);
            Assert.Equal(ImportType.Diamant, loaded.ObjectTypes[0].ImportType);
            Assert.Equal(ExportMode.txt, loaded.ObjectTypes[0].ExportFile);
            Assert.Equal(FieldTypes.String, loaded.ObjectTypes[0].KeyField.FieldType);
            Assert.Equal("{0}", loaded.ObjectTypes[0].Fields[0].Format);
            // ToJsonString and ToClass give the same round trip in memory, and KeyFieldName comes
            // back as the name given to the KeyField.
            Assert.Equal("Key", Config.ToClass(config.ToJsonString()).ObjectTypes[0].KeyFieldName);
        }

        [Fact]
        public void LoadingAMissingOrBadFileThrows()
        {
            Assert.Throws<FileNotFoundException>(() => Config.LoadFromFile(file));
            File.WriteAllText(file, "not json");
            Assert.Equal("DeserializeFromString", Assert.ThrowsAny<Exception>(() => Config.LoadFromFile(file)).Message);
        }
    }
}
