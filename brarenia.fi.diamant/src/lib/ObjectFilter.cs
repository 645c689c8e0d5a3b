using System;
using System.Collections.Generic;
using System.Linq;
using docuvita.Contract.Common;
using brarenia.dv;

namespace brarenia.fi.diamant.lib
{
    /// <summary>
    /// Picks the objects whose named properties hold the values of the search properties.
    /// </summary>
    internal static class ObjectFilter
    {
        /// <summary>
        /// Values are compared as strings; a null list of objects stays null.
        /// </summary>
        internal static IList<XdvObject> Select(IList<XdvObject> objects, IList<dvObjectProperty> searchPropertyList)
        {
            if (objects == null)
                return null;
            return objects.Where(o => searchPropertyList.All(p => Convert.ToString(o.GetPropertyValue(p.FieldName)) == ValueOf(p))).ToList();
        }

        private static string ValueOf(dvObjectProperty property)
        {
            // The search property's value is read through an XdvObject, so both sides are
            // formatted alike.
            XdvObject holder = new XdvObject();
            holder.SetProperty(property);
            return Convert.ToString(holder.GetPropertyValue(property.FieldName));
        }
    }
}
