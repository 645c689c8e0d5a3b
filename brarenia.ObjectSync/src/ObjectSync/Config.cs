using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.IO;

namespace brarenia.ObjectSync
{
    /// <summary>
    /// Root settings object, stored as JSON through ServiceStack.Text; SaveToFile and LoadFromFile
    /// read and write the same shape.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Gets or sets the work directory.
        /// </summary>
        /// <value>
        /// The work directory.
        /// </value>
        public string WorkDirectory { get; set; }

        /// <summary>
        /// Gets or sets the sync interval.
        /// </summary>
        /// <value>
        /// The sync interval.
        /// </value>
        public int SyncInterval { get; set; } = 10;

        /// <summary>
        /// Gets or sets the quick synchronize.
        /// </summary>
        /// <value>
        /// The quick synchronize.
        /// </value>
        public QuickSync QuickSync { get; set; }

        /// <summary>
        /// Gets or sets the object types.
        /// </summary>
        /// <value>
        /// The object types.
        /// </value>
        public List<ObjectType> ObjectTypes { get; set; }

        /// <summary>
        /// To the json string.
        /// </summary>
        /// <returns></returns>
        public string ToJsonString()
        {
            return this.ToJson();
        }

        /// <summary>
        /// Saves the configuration as json to the specified file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void SaveToFile(string filename)
        {
            var json = this.ToJsonString();
            // Overwrites an existing file completely and creates it if it does not exist.
            File.WriteAllText(filename, json);
        }

        /// <summary>
        /// Froms the json string.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <returns></returns>
        public static Config ToClass(string json)
        {
            try
            {
                return JsonSerializer.DeserializeFromString<Config>(json);
            }
            catch (Exception ex)
            {
                // Any parse error is rethrown with the fixed message "DeserializeFromString"; the
                // actual cause is kept in InnerException.
                throw new Exception("DeserializeFromString", ex);
            }
        }

        /// <summary>
        /// Reads from file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>The configuration read from the file.</returns>
        public static Config LoadFromFile(string filename)
        {
            Config result;
            if (!File.Exists(filename))
            {
                // Checked before reading, so a missing file reaches the caller as
                // FileNotFoundException itself rather than inside the generic wrapper; the
                // exception carries no file name.
                throw new FileNotFoundException();
            }

            try
            {
                // Parsed the same way as ToClass, but from the whole file read at once.
                result = JsonSerializer.DeserializeFromString<Config>(File.ReadAllText(filename));
            }
            catch (Exception ex)
            {
                throw new Exception("DeserializeFromString", ex);
            }

            return result;
        }
    }
}
