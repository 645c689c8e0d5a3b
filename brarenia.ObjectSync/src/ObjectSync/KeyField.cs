/*
 * Stores a key field's name and type, and renders a raw key value as a string according to that
 * type.
 */
using System;

namespace brarenia.ObjectSync
{
    public class KeyField
    {
        public string FieldName { get; set; }
        public FieldTypes FieldType { get; set; }

        public KeyField(string fieldName, FieldTypes fieldType)
        {
            this.FieldName = fieldName;
            this.FieldType = fieldType;
        }

        /// <summary>
        /// FieldType stays 0, which matches no enum member, so GetFieldValue returns an empty
        /// string.
        /// </summary>
        public KeyField()
        {
            this.FieldName = string.Empty;
        }

        /// <summary>
        /// The casts unbox, so the value must be boxed as exactly that type; a long under Nummeric
        /// throws InvalidCastException.
        /// </summary>
        public string GetFieldValue(object value)
        {
            switch (this.FieldType)
            {
                case FieldTypes.Guid:
                    return ((Guid)value).ToString();
                case FieldTypes.Nummeric:
                    return ((Int32)value).ToString();
                case FieldTypes.String:
                    return (String)value;
                case FieldTypes.Boolean:
                    return ((Boolean)value).ToString();
                case FieldTypes.Currency:
                    // Round-trips through double text, e.g. "12.50" becomes "12.5" where '.' is
                    // the decimal separator.
                    return Convert.ToDouble(value.ToString()).ToString();
                default:
                    return string.Empty;
            }
        }
    }
}
