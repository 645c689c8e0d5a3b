/*
 * Holds one record as a list of dvObjectProperty entries found by case-insensitive name, each
 * tagged with a one-letter type (D, C, N, B or S) that says which of its value fields counts.
 * Reads go through GetProperty and GetPropertyValue, which pick the typed field and fill in a
 * default when it is empty; the suffixed getters turn that result into text and parse it back.
 * Writes go through SetProperty, which adds a new entry typed by its first filled field or lets
 * UpdateFieldValues convert the value into an existing entry's type. SetPropertyValue<T> builds
 * that incoming entry from a plain value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using docuvita.Contract.Common;
using log4net;

namespace brarenia.dv
{
    public class XdvObject
    {
        /// <summary>
        /// Each instance gets a logger named after XdvObject, because the initializer runs inside
        /// this class's constructor, whose declaring type is XdvObject.
        /// </summary>
        public ILog Log { get; set; } = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing list for all entries; the constructor creates it empty, and SetProperty appends
        /// only when no entry with the same name (ignoring case) exists, so names stay unique
        /// through that path.
        /// </summary>
        private IList<dvObjectProperty> properties;

        public XdvObject()
        {
            properties = new List<dvObjectProperty>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so entries the caller adds or changes become part of
        /// this object without going through SetProperty's type inference or its duplicate check.
        /// </summary>
        public IList<dvObjectProperty> GetProperties()
        {
            return properties;
        }

        /// <summary>
        /// Returns null only when no entry is found, including for an empty name; every found entry
        /// yields a non-null object. The type letter is upper-cased before matching, so "d" reads
        /// as a date. Empty fields fall back per type: D gives DateTime.MinValue, C gives the
        /// string "0.00", N gives 0 and B gives false, while an empty S or an unknown type letter
        /// ends as string.Empty through the final null check.
        /// </summary>
        public object GetPropertyValue(string fieldName)
        {
            object result = null;
            var property = GetProperty(fieldName);

            if (property == null)
                return null;

            switch (property.FieldType.ToUpper())
            {
                // Datum: wenn FieldValueDatetime <> NULL, gebe über result zurück
                case "D":
                    if (property.FieldValueDateTime != null)
                    {
                        result = property.FieldValueDateTime;
                    }
                    else
                    {
                        result = DateTime.MinValue;
                    }
                    break;

                // Währung: wenn FieldValueCurrency <> NULL, gebe über result zurück
                case "C":
                    if (property.FieldValueCurrency != null)
                    {
                        result = property.FieldValueCurrency;
                    }
                    else
                    {
                        // The currency default is text rather than a number, so for an empty C
                        // field callers receive a string here, whereas a filled one yields the
                        // stored value.
                        result = "0.00";
                    }

                    break;

                // Numerisch: wenn FieldValueNumeric <> NULL, gebe über result zurück
                case "N":
                    if (property.FieldValueNumeric != null)
                    {
                        result = property.FieldValueNumeric;
                    }
                    else
                    {
                        result = 0;
                    }
                    break;

                // Boolean: wenn FieldValueBool <> NULL, gebe über result zurück
                case "B":
                    if (property.FieldValueBool != null)
                    {
                        result = property.FieldValueBool;
                    }
                    else
                    {
                        result = false;
                    }
                    break;

                // A null or empty string leaves result unset here, and it becomes string.Empty
                // below, the same as an unrecognised type letter.
                case "S":
                    if (!string.IsNullOrEmpty(property.FieldValueString))
                    {
                        result = property.FieldValueString;
                    }
                    break;

                default:
                    break;
            }

            if (result == null)
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Reads the value as text and parses it as an int, giving three distinguishable outcomes:
        /// a missing entry gives int.MaxValue, unparsable text gives int.MinValue, and parsable
        /// text gives the number. For example, an N field holding 42 becomes "42" and then 42,
        /// while an empty S field yields "" and therefore int.MinValue. GetPropertyValue runs
        /// twice, once for the null check and once for the parse.
        /// </summary>
        public int GetPropertyValueN(string fieldName)
        {
            var returnValue = int.MaxValue;

            if (GetPropertyValue(fieldName) == null)
                return returnValue;

            if (int.TryParse(Convert.ToString(GetPropertyValue(fieldName)), out returnValue))
                return returnValue;

            return int.MinValue;
        }

        /// <summary>
        /// Same pattern as GetPropertyValueN, with double: a missing entry gives double.MaxValue
        /// and unparsable text gives double.MinValue. double.TryParse reads the text with the
        /// current culture's number format, and that includes the "0.00" default of an empty C
        /// field.
        /// </summary>
        public double GetPropertyValueC(string fieldName)
        {
#pragma warning disable 252,253
            double returnValue = double.MaxValue;
#pragma warning restore 252,253

            if (GetPropertyValue(fieldName) == null)
                return returnValue;

            // A failed TryParse overwrites returnValue with 0, which is why the sentinel is
            // returned explicitly below rather than returnValue.
            if (double.TryParse(Convert.ToString(GetPropertyValue(fieldName)), out returnValue))
                return returnValue;

            return double.MinValue;
        }

        /// <summary>
        /// A missing entry gives DateTime.MaxValue and unparsable text gives DateTime.MinValue. A D
        /// field round-trips through its current-culture default string form, which drops fractions
        /// of a second, and an empty D field comes back as DateTime.MinValue through its default
        /// rather than through a parse failure.
        /// </summary>
        public DateTime GetPropertyValueD(string fieldName)
        {
            var returnValue = DateTime.MaxValue;

            if (GetPropertyValue(fieldName) == null)
                return returnValue;

            if (DateTime.TryParse(Convert.ToString(GetPropertyValue(fieldName)), out returnValue))
                return returnValue;

            return DateTime.MinValue;
        }

        /// <summary>
        /// Missing entries and text that bool.TryParse rejects both give false, so false cannot be
        /// told apart from absence. A B field becomes "True" or "False" and parses back, while an S
        /// field holding "1" or "yes" gives false, unlike UpdateFieldValues, which maps "1" to
        /// true.
        /// </summary>
        public bool GetPropertyValueB(string fieldName)
        {
#pragma warning disable 252,253
            var returnValue = false;
#pragma warning restore 252,253

            if (GetPropertyValue(fieldName) == null)
                return returnValue;

            if (bool.TryParse(Convert.ToString(GetPropertyValue(fieldName)), out returnValue))
                return returnValue;

            return false;
        }

        /// <summary>
        /// The direct cast works only when GetPropertyValue returns a string or null: a missing
        /// entry, an S field, an empty C field or an unknown type letter. It throws
        /// InvalidCastException for any other result, such as the DateTime.MinValue, 0 or false
        /// defaults of empty D, N and B fields.
        /// </summary>
        public string GetPropertyValueS(string fieldName)
        {
            return (string)GetPropertyValue(fieldName);
        }

        /// <summary>
        /// Returns the first entry whose name matches ignoring case, or null for an empty name, an
        /// empty list or no match. Max over the per-entry booleans is true when any entry matches,
        /// since true sorts above false, and the Count check keeps Max from throwing on an empty
        /// sequence.
        /// </summary>
        public dvObjectProperty GetProperty(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return null;

            if (properties != null &&
                properties.Count > 0 &&
                properties.Select(
                    x => x.FieldName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                    .Max())
            {
                return
                    properties.Where(x => x.FieldName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                        .First();
            }
            return null;
        }

        /// <summary>
        /// Works like SetProperty, but uses a generic parameter instead of a dvObjectProperty (this does not support negative dates and the "FieldValueUpdateMode" field).
        /// </summary>
        /// <typeparam name="T">Only "int", "double", "string", "DateTime" and "bool" are allowed as values.</typeparam>
        /// <param name="fieldName">Specifies the name of the property value (or: metadata) of the object.</param>
        /// <param name="value">Specifies the actual value to set into the object.</param>
        public void SetPropertyValue<T>(string fieldName, T value)
        {
            if (string.IsNullOrEmpty(fieldName))
                throw new ArgumentNullException("Fieldname");

            // Only one value field is filled and FieldType is left unset; SetProperty infers the
            // type for a new entry, and for an existing entry UpdateFieldValues converts into the
            // stored type. For example, SetPropertyValue("Amount", 12.5) fills FieldValueCurrency
            // and creates a C entry, but on an existing N entry it throws ArgumentNullException,
            // because the N branch reads only the numeric and string fields.
            dvObjectProperty newProperty = new dvObjectProperty();
            newProperty.FieldName = fieldName;

            // Types are compared exactly, so long, float, decimal or a nullable int falls through
            // to the FormatException below.
            if (typeof(T) == typeof(int))
            {
                newProperty.FieldValueNumeric = Convert.ToInt32(value);
            }
            else if (typeof(T) == typeof(double))
            {
                newProperty.FieldValueCurrency = Convert.ToDouble(value);
            }
            else if (typeof(T) == typeof(string))
            {
                newProperty.FieldValueString = Convert.ToString(value);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                newProperty.FieldValueDateTime = Convert.ToDateTime(value);
            }
            else if (typeof(T) == typeof(bool))
            {
                newProperty.FieldValueBool = Convert.ToBoolean(value);
            }
            else
            {
                throw new FormatException("value");
            }

            SetProperty(newProperty);
        }

        /// <summary>
        /// Adds or updates one entry by name. The caller's object is never stored: a match is
        /// updated in place through UpdateFieldValues and keeps its existing FieldType, and
        /// otherwise a fresh entry is built. The incoming FieldType is ignored on both paths.
        /// </summary>
        public void SetProperty(dvObjectProperty setProperty)
        {
            #region Parameter check
            if (string.IsNullOrEmpty(setProperty.FieldName))
                throw new ArgumentNullException("Fieldname");
            #endregion

            dvObjectProperty property = null;

            if (properties != null &&
                properties.Count > 0 &&
                properties.Select(x => x.FieldName.Equals(setProperty.FieldName, StringComparison.OrdinalIgnoreCase)).Max())
            {
                property = properties.Where(x => x.FieldName.Equals(setProperty.FieldName, StringComparison.OrdinalIgnoreCase)).First();
                // UpdateFieldValues changes and returns the same instance already held in the
                // list, so no re-insertion is needed.
                property = UpdateFieldValues(property, setProperty);
            }
            else
            {
                // A new entry takes its type from the first filled field in the order Numeric,
                // Currency, DateTime, Bool, String, and only that field is copied. An incoming
                // object with numeric 5 and string "5" both filled becomes an N entry holding 5,
                // and one with no field filled becomes an S entry holding string.Empty.
                property = new dvObjectProperty();
                property.FieldName = setProperty.FieldName;

                if (setProperty.FieldValueNumeric != null)
                {
                    property.FieldType = "N";
                    property.FieldValueNumeric = setProperty.FieldValueNumeric;
                }
                else
                {
                    if (setProperty.FieldValueCurrency != null)
                    {
                        property.FieldValueCurrency = setProperty.FieldValueCurrency;
                        property.FieldType = "C";
                    }
                    else
                    {
                        if (setProperty.FieldValueDateTime != null)
                        {
                            property.FieldValueDateTime = setProperty.FieldValueDateTime;
                            property.FieldType = "D";
                        }
                        else
                        {
                            if (setProperty.FieldValueBool != null)
                            {
                                property.FieldValueBool = setProperty.FieldValueBool;
                                property.FieldType = "B";
                            }
                            else
                            {
                                if (setProperty.FieldValueString != null)
                                {
                                    property.FieldValueString = setProperty.FieldValueString;
                                    property.FieldType = "S";
                                }
                                else
                                {
                                    property.FieldValueString = string.Empty;
                                    property.FieldType = "S";
                                }
                            }
                        }
                    }
                }

                properties.Add(property);
            }
        }

        /// <summary>
        /// Converts the incoming value into the stored entry's type and writes it onto
        /// updateProperty. The type letter is matched case-sensitively, so a stored type outside
        /// the five upper-case letters leaves the entry unchanged without error. Each branch tries
        /// the matching typed field first, then falls back to other fields. It throws
        /// ArgumentNullException when no usable field is filled, or ArgumentOutOfRangeException
        /// when fallback text does not parse.
        /// </summary>
        private dvObjectProperty UpdateFieldValues(dvObjectProperty updateProperty, dvObjectProperty setProperty)
        {
            switch (updateProperty.FieldType)
            {
                // S accepts every field, converted to text in the order String, Bool, Currency,
                // Numeric, DateTime, a different precedence from the one SetProperty uses for new
                // entries; a bool becomes "True" or "False".
                case "S": if (setProperty.FieldValueString != null)
                    {
                        updateProperty.FieldValueString = setProperty.FieldValueString;
                    }
                    else
                    {
                        if (setProperty.FieldValueBool != null)
                        {
                            updateProperty.FieldValueString = Convert.ToString(setProperty.FieldValueBool);
                        }
                        else
                        {
                            if (setProperty.FieldValueCurrency != null)
                            {
                                updateProperty.FieldValueString = Convert.ToString(setProperty.FieldValueCurrency);
                            }
                            else
                            {
                                if (setProperty.FieldValueNumeric != null)
                                {
                                    updateProperty.FieldValueString = Convert.ToString(setProperty.FieldValueNumeric);
                                }
                                else
                                {
                                    if (setProperty.FieldValueDateTime != null)
                                    {
                                        updateProperty.FieldValueString = Convert.ToString(setProperty.FieldValueDateTime);
                                    }
                                    else
                                    {
                                        throw new ArgumentNullException("FieldValueString");
                                    }
                                }
                            }
                        }
                    }
                    break;
                case "N":
                        if (setProperty.FieldValueNumeric != null)
                        {
                            updateProperty.FieldValueNumeric = setProperty.FieldValueNumeric;
                        }
                        else
                        {
                            // Only integer text parses: "12" gives 12, while "12.5" or "abc"
                            // throws; a filled Currency field is not consulted here.
                            if (!string.IsNullOrEmpty(setProperty.FieldValueString))
                            {
                                int fieldValueNumeric;
                                if (int.TryParse(setProperty.FieldValueString, out fieldValueNumeric))
                                {
                                    updateProperty.FieldValueNumeric = fieldValueNumeric;
                                }
                                else
                                {
                                    throw new ArgumentOutOfRangeException("FieldValueString");
                                }
                            }
                            else
                            {
                                throw new ArgumentNullException("FieldValueNummeric");
                            }
                        }
                    break;
                case "D":
                        if (setProperty.FieldValueDateTime != null)
                        {
                            updateProperty.FieldValueDateTime = setProperty.FieldValueDateTime;
                        }
                        else
                        {
                            // The text is parsed with DateTime.TryParse under the current culture,
                            // so the same date string can succeed or fail depending on the
                            // thread's culture.
                            if (!string.IsNullOrEmpty(setProperty.FieldValueString))
                            {
                                DateTime fieldValue;
                                if (DateTime.TryParse(setProperty.FieldValueString, out fieldValue))
                                {
                                    updateProperty.FieldValueDateTime = fieldValue;
                                }
                                else
                                {
                                    throw new ArgumentOutOfRangeException("FieldValueString");
                                }
                            }
                            else
                            {
                                throw new ArgumentNullException("FieldValueDateTime");
                            }
                        }
                    break;
                case "B":
                        if (setProperty.FieldValueBool != null)
                        {
                            updateProperty.FieldValueBool = setProperty.FieldValueBool;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(setProperty.FieldValueString))
                            {
                                bool fieldValue;
                                // Lower-cased text is tried as a boolean first. Any other text
                                // falls back to "1" meaning true and everything else, such as "0"
                                // or "yes", meaning false, so this branch never throws for
                                // non-empty text.
                                if (Boolean.TryParse(setProperty.FieldValueString.ToLower(), out fieldValue))
                                {
                                    updateProperty.FieldValueBool = fieldValue;
                                }
                                else
                                {
                                    if (setProperty.FieldValueString == "1")
                                    {
                                        updateProperty.FieldValueBool = true;
                                    }
                                    else
                                    {
                                        updateProperty.FieldValueBool = false;
                                    }
                                }
                            }
                            else
                            {
                                throw new ArgumentNullException("FieldValueBool");
                            }
                        }
                    break;
                case "C":
                        if (setProperty.FieldValueCurrency != null)
                        {
                            updateProperty.FieldValueCurrency = setProperty.FieldValueCurrency;
                        }
                        else
                        {
                            if (setProperty.FieldValueNumeric != null)
                            {
                                updateProperty.FieldValueCurrency = Convert.ToDouble(setProperty.FieldValueNumeric);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(setProperty.FieldValueString))
                                {
                                    double fieldValue;
                                    if (double.TryParse(setProperty.FieldValueString, out fieldValue))
                                    {
                                        updateProperty.FieldValueCurrency = fieldValue;
                                    }
                                    else
                                    {
                                        throw new ArgumentOutOfRangeException("FieldValueString");
                                    }
                                }
                                else
                                {
                                    throw new ArgumentNullException("FieldValueCurrency");
                                }
                            }
                        }
                    break;
            }

            // Returns the same instance it received, changed in place.
            return updateProperty;
        }
    }
}
