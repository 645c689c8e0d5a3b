/*
 * Keeps the list of ShadowValues for one object name in a JSON file under a work path. Both
 * file-based constructors build the file name and load the list right away, so a corrupt file
 * makes construction throw. SaveData writes the whole list back, replacing the file.
 */
using System;
using System.Collections.Generic;
using ServiceStack;

namespace brarenia.ObjectSync
{
    public class SyncDataBase
    {
        private string _filename;
        private string _objectName;

        #region Constructors

        public SyncDataBase(string objectName, string path, int tableCounter)
        {
            // Example: path C:\work, counter 3 and name Orders give C:\work\3_Orders.dat; the
            // counter prefix keeps types with the same name in separate files.
            _filename = string.Format("{0}\\{1}_{2}.dat", path, tableCounter, objectName);
            _objectName = objectName;

            Data = new List<ShadowValues>();
            LoadData(_filename);
        }

        public SyncDataBase(string objectName, string path)
        {
            _filename = string.Format("{0}\\{1}.dat", path, objectName);
            _objectName = objectName;

            Data = new List<ShadowValues>();
            LoadData(_filename);
        }

        /// <summary>
        /// Constructor (Only for UnitTest)
        /// </summary>
        /// <param name="filename">full filename with path</param>
        public SyncDataBase(string filename)
        {
            // Nothing is loaded here; the list starts empty.
            _filename = filename;
            this.Data = new List<ShadowValues>();
        }

        #endregion

        public List<ShadowValues> Data { get; set; }

        /// <summary>
        /// Save data to file
        /// </summary>
        public void SaveData()
        {
            String data = Data.ToJson();
            String dir = System.IO.Path.GetDirectoryName(_filename);
            // The directory is created on the first save, so a new work path needs no setup.
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);

            System.IO.File.WriteAllText(_filename, data);
        }

        /// <summary>
        /// Load data from file to object
        /// </summary>
        private void LoadData(String filename)
        {
            String rawData = String.Empty;
            if (System.IO.File.Exists(filename))
                rawData = System.IO.File.ReadAllText(filename);

            try
            {
                Data = ServiceStack.Text.JsonSerializer.DeserializeFromString<List<ShadowValues>>(rawData);
            }
            catch (Exception ex)
            {
                // Any deserialization error is rethrown wrapped, with the original as the inner
                // exception.
                throw new Exception("DeserializeFromString", ex);
            }
        }
    }
}
