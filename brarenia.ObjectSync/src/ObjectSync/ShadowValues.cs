/*
 * Pairs a foreign key string with an integer hash; SyncDataBase keeps a list of these and stores
 * it as JSON.
 */
using System;

namespace brarenia.ObjectSync
{
    public class ShadowValues
    {
        #region Constructors

        public ShadowValues(String foreignKey, int hashValue)
        {
            ForeignKey = foreignKey;
            HashValue = hashValue;
        }


        #endregion

        #region Properties

        public String ForeignKey { get; set; }

        public int HashValue { get; set; }

        #endregion
    }
}
