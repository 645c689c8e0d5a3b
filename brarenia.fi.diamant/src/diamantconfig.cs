/*
 * Holds the diamant connection settings as six ConfigProperty values and moves them between memory
 * and a JSON file using ServiceStack.Text. LoadConfig reads the file when it exists and otherwise
 * returns the built-in defaults without writing them. SaveConfig writes the current values back.
 */
using brarenia.configuration;
namespace brarenia.fi.diamant
{
    public class DiamantConfig
    {
        public ConfigProperty Username { get; set; }
        public ConfigProperty Password { get; set; }
        public ConfigProperty CompanyID { get; set; }
        public ConfigProperty IsSharedHosting { get; set; }
        public ConfigProperty UseSignleSignOn { get; set; }
        public ConfigProperty UrlRoot { get; set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="useDefault">Load the default values for the diamant config</param>
        public DiamantConfig(bool useDefault = false)
        {
            // Without useDefault every property stays null, so only values set by deserialization
            // or by the setters are present.
            if (useDefault)
            {
                Username = new ConfigProperty("Username", "username", "Username of the diamant user");
                Password = new ConfigProperty("Password", "password", "Password of the selected diamant user");
                // The company number defaults to 1. Booking.Mandant overwrites its FieldValue.
                CompanyID = new ConfigProperty("CompanyID", 1, "Number of the company");
                IsSharedHosting = new ConfigProperty("IsSharedHosting", true, "If diamant is shared hosting (diamant cloud)");
                UseSignleSignOn = new ConfigProperty("UseSignleSignOn", false, "USe the windows username and password for diamant login");
                UrlRoot = new ConfigProperty("UrlRoot", "https://hosting.diamant-software.de/Managed/Rechnungswesen/services/", "The base url for soap services");
            }
        }

        public static DiamantConfig LoadConfig(string filename)
        {
            DiamantConfig configuration = null;
            if (System.IO.File.Exists(filename))
            {
                string jsonConfig = System.IO.File.ReadAllText(filename);
                configuration = ServiceStack.Text.JsonSerializer.DeserializeFromString<DiamantConfig>(jsonConfig);
            }
            else
                configuration = new DiamantConfig(true);
            return configuration;
        }

        public void SaveConfig(string filename)
        {
            // This overwrites any existing file and writes the whole object as JSON, including
            // Password.
            string jsonConfig = ServiceStack.Text.JsonSerializer.SerializeToString(this, typeof(DiamantConfig));
            System.IO.File.WriteAllText(filename, jsonConfig);
        }
    }
}
