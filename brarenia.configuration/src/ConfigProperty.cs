using System;
using System.Collections.Generic;

namespace brarenia.configuration
{
  public  class ConfigProperty
  {
        public string FieldName { get; set; }
        public string FieldTyp { get; set; }
        public object FieldValue { get; set; }
        public string FieldDesription { get; set; }

        /// <summary>
        /// Creates an item named "NewItem" whose value is an empty string, so its FieldTyp is "S".
        /// </summary>
        public ConfigProperty(): this("NewItem",string.Empty,"")
        {
        }

        public ConfigProperty(string fieldName,  object fieldValue, string description = "")
        {
          FieldName = fieldName;
          FieldValue = fieldValue;
          FieldDesription = description;
          // FieldTyp is derived only here; assigning FieldValue later leaves the type code
          // unchanged.
          FieldTyp = GetFieldType(fieldValue);
        }
        /// <summary>
        /// Maps the value's exact runtime type to a one-letter code; fieldValue must not be null,
        /// because GetType is called on it.
        /// </summary>
        private string GetFieldType(object fieldValue)
        {
          if (Equals(fieldValue.GetType(),typeof(int)))
            return "N";
          if (Equals(fieldValue.GetType(), typeof(bool)))
            return "B";
          if (Equals(fieldValue.GetType(), typeof(double)))
            return "C";
          if (Equals(fieldValue.GetType(), typeof(string)))
            return "S";
          if (Equals(fieldValue.GetType(), typeof(System.DateTime)))
            return "D";
          if (Equals(fieldValue.GetType(), typeof(List<ConfigProperty>)))
            return "L";
          // Any unmatched type falls back to "S", e.g. a long or float value.
          return "S";
        }
    }
}
