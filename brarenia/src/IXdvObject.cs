/*
 * Contract for a store of XdvObject records: fetch all, by identifier or by property filters,
 * write changes back and add new records, with flags telling whether creating and updating are
 * allowed.
 */
using System.Collections.Generic;
using docuvita.Contract.Common;
using log4net;
using brarenia.dv;

namespace brarenia
{
    public interface IXdvObject
    {
        #region Properties
        ILog Log { get; set; }
        bool CanCreateObject { get; }
        bool CanUpdateObject { get; }
        #endregion

        IList<XdvObject> GetObjects();
        IList<XdvObject> GetObjects(string identifier);
        IList<XdvObject> GetObjects(IList<dvObjectProperty> searchPropertyList);
        IList<XdvObject> SetObjects(IList<XdvObject> updateObjectsList);
        XdvObject AddObject(XdvObject newObject);
    }
}
