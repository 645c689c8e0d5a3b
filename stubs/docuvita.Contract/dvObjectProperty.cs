// Stand-in for the docuvita contract assembly (docuvita.Contract), which no package registry
// serves: only the metadata field type that XdvObject and the Diamant connector use.
using System;

namespace docuvita.Contract.Common
{
    /// <summary>
    /// One named metadata field of a document object. FieldType is the type code S, N, C, D or B;
    /// the matching FieldValue slot holds the value.
    /// </summary>
    public class dvObjectProperty
    {
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public string FieldValueString { get; set; }
        public int? FieldValueNumeric { get; set; }
        public double? FieldValueCurrency { get; set; }
        public DateTime? FieldValueDateTime { get; set; }
        public bool? FieldValueBool { get; set; }
    }
}
