using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace brarenia.ObjectSync
{
    public class ObjectType
    {
        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString { get; set; }
        /// <summary>
        /// Gets or sets the select.
        /// </summary>
        /// <value>
        /// The select.
        /// </value>
        public string SelectStatement { get; set; }

        public bool IsActive { get; set; }

        public string QuickSyncFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [update always].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [update always]; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateAlways { get; set; }

        /// <summary>
        /// Odbc applies when the JSON omits ImportType.
        /// </summary>
        public ImportType ImportType { get; set; } = ImportType.Odbc;
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        [IgnoreDataMember] // ignore when serializing; it's a proxy property
        public string KeyFieldName
        {
            // Throws NullReferenceException if KeyField is null, because nothing here creates it.
            // A null FieldName comes back as an empty string.
            get
            {
                return this.KeyField.FieldName ?? new KeyField().FieldName;
            }
            set
            {
                // Also requires KeyField to be set first.
                this.KeyField.FieldName = value;
            }
        }

        public ExportMode ExportFile { get; set; }
        /// <summary>
        /// Only KeyField is persisted. KeyFieldName is skipped by the serializer because of
        /// IgnoreDataMember.
        /// </summary>
        public KeyField KeyField { get; set; }

        public string DocuvitaObjectName { get; set; }
        public string OutputPath { get; set; }
        public bool UseGuidForFilename { get; set; }

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>
        /// The fields.
        /// </value>
        public List<Field> Fields { get; set; }

    }

    /// <summary>
    /// Written to JSON by name, so renaming a member changes the file format and breaks existing
    /// files.
    /// </summary>
    public enum ExportMode
    {
        dvimport,
        xml,
        txt
    }
}
