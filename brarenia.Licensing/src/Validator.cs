/*
 * Loads and checks a product license in two stages: it first reads a local .lic file whose name is
 * the license key and whose Base64 content is the registration name, then validates that pair
 * against a licensing template. It then either checks an existing activation key or runs an online
 * activation, and turns the result into a License object. GetLicense is the public entry point and
 * drives the whole sequence. It retries once with a fresh activation when the version, expiry or
 * product checks fail. The private methods share the key, name, template and product fields, and
 * several of them overwrite those fields as they run.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using log4net;
using SoftActivate.Licensing;
using brarenia.Licensing.Base;

namespace brarenia.Licensing
{
    public class Validator
    {
        /// <summary>
        /// Static, so every Validator instance writes to the same value. Each failure path sets it
        /// just before it throws or returns, so it holds the most recent failure reason.
        /// </summary>
        public static Datentypen.States Status;
        public static ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #region properties
        public License PurchasedLicense { get { return _purchasedLicense; } }

        public License ActivationLicense { get { return _activationLicense; } }
        #endregion

        #region init licensing/template

        public Validator()
        {
        }

        /// <summary>
        /// The template file is read and parsed here, so a missing or malformed template fails
        /// construction. The parameterless constructor leaves the template null, and every
        /// validation method that builds a KeyValidator or licensing client needs it. licensePath
        /// is the folder that holds the .lic files.
        /// </summary>
        public Validator(string templatePath, string licenseKey, string licensePath, string activationKey = null, ProductIds product = ProductIds.Empty)
        {
            template = LoadTemplate(templatePath);
            _licenseKey = licenseKey;
            _assemblyPath = licensePath;
            _activationKey = activationKey;
            _product = product;
        }

        #endregion

        License _purchasedLicense, _activationLicense;
        LicenseTemplate template;

        string _licenseKey = string.Empty;
        string _activationKey = string.Empty;
        string _registrationName = string.Empty;

        ProductIds _product;
        string _assemblyPath;

        /// <summary>
        /// Builds the path as folder, backslash, then key plus ".lic". For example, folder C:\App
        /// and key ABC give C:\App\ABC.lic.
        /// </summary>
        void ReadLicenseFile()
        {
            string path = string.Format(@"{0}\{1}.lic", _assemblyPath, _licenseKey);
            ReadLicenseFile(path);
        }

        /// <summary>Reads the content of the *.lic file</summary>
        /// <param name="filename"/>
        public void ReadLicenseFile(string filename)
        {
            // Each check sets Status before it throws, so callers can read the reason from Status
            // as well as from the exception.
            if(string.IsNullOrEmpty(filename))
            {
                Status = Datentypen.States.NoLicenseKey;
                throw new FileLoadException("No licensefile found.");
            }

            if (!File.Exists(filename))
            {
                Status = Datentypen.States.NoLicenseFileFound;
                throw new FileNotFoundException(string.Format("No licensefile found.", _licenseKey, filename));
            }

            try
            {
                // The license key comes from the file name, not from the file content. This
                // replaces any key passed to the constructor.
                _licenseKey = Path.GetFileNameWithoutExtension(filename);
                File.ReadAllText(filename);

                // The whole file must be Base64 text that decodes as UTF-8. Any decoding error is
                // reported as InvalidLicenseFile.
                byte[] custBytes = Convert.FromBase64String(File.ReadAllText(filename));
                _registrationName = Encoding.UTF8.GetString(custBytes);
            }
            catch (Exception ex)
            {
                Status = Datentypen.States.InvalidLicenseFile;
                throw ex;
            }


            // A file that decodes to an empty string is still rejected.
            if (string.IsNullOrEmpty(_registrationName))
            {
                Status = Datentypen.States.NoRegistrationName;
                throw new FileLoadException("Could not read license file.");
            }
        }

        /// <summary>Loads the licensing template file</summary>
        LicenseTemplate LoadTemplate(string templatePath)
        {
            var licenseTemplate = new LicenseTemplate();
            var lic = File.ReadAllText(templatePath);
            licenseTemplate.LoadXml(lic);
            // Assigns the field as well as returning the template, so the constructor's assignment
            // stores the same object twice.
            template = licenseTemplate;
            return licenseTemplate;
        }

        /// <summary>
        /// Returns the machine id from the licensing library. When useInstallFolder is true, it
        /// appends an id derived from a folder. Any exception yields an empty string and sets
        /// Status instead of throwing.
        /// </summary>
        public string GetHardwareId(bool useInstallFolder)
        {
            try
            {
                var hardwareId = KeyHelper.GetCurrentHardwareId();
                if (!useInstallFolder)
                    return hardwareId;

                var perInstallFmt = "";
                // One product id hashes the user's roaming AppData folder. All other products hash
                // the application base directory.
                if (_product == ProductIds.Link2Mail)
                    perInstallFmt = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                else
                    perInstallFmt = AppDomain.CurrentDomain.BaseDirectory;

                // Uppercasing makes the hash ignore differences in letter case within the path.
                perInstallFmt = perInstallFmt.ToUpper();
                var md5 = MD5.Create();
                var perInstallIdBytes = Encoding.ASCII.GetBytes(perInstallFmt);
                // Formats only the first 15 of the 16 MD5 bytes as dashed hex, which gives 30 hex
                // digits once the dashes are removed.
                var perInstallIdMd = BitConverter.ToString(md5.ComputeHash(perInstallIdBytes), 0, 15);
                perInstallIdMd = perInstallIdMd.Replace("-", "");
                // Keeps the first 15 hex digits as three groups of five, for example
                // 1A2B3C4D5E6F7A8... becomes 1A2B3-C4D5E-6F7A8.
                perInstallIdMd = String.Format("{0}-{1}-{2}", perInstallIdMd.Substring(0, 5), perInstallIdMd.Substring(5, 5), perInstallIdMd.Substring(10, 5));
                return hardwareId + "-" + perInstallIdMd;
            }
            catch (Exception)
            {
                Status = Datentypen.States.ErrorOnGetHardwareId;
                return string.Empty;
            }
        }

        /// <summary>
        /// Overwrites the shared key and name fields before it validates. Later steps such as
        /// WriteLicenseData then use these values.
        /// </summary>
        byte[] ValidateCustomerName(string key, string customer)
        {
            _licenseKey = key;
            _registrationName = customer;
            return ValidateCustomerName();
        }

        /// <summary>Validates the customer name against the license key</summary>
        byte[] ValidateCustomerName()
        {
            byte[] customernumber = null;

            /* The KeyValidator class can be used to check license keys. 
             * Note: Before calling KeyValidator methods, 
             * you must set the value of every field on which the key is based,
             * using the methods SetValidationData*/
            var keyValidator = new KeyValidator(template, _licenseKey);
            // The template's key is built over the Customer field, so the name must be set before
            // IsKeyValid is called. Otherwise the key cannot match.
            keyValidator.SetValidationData("Customer", _registrationName);

            if (keyValidator.IsKeyValid())
            {
                // The bytes returned here are passed to the licensing client as the customer
                // number.
                customernumber = keyValidator.QueryValidationData(null);
            }
            else
            {
                Status = Datentypen.States.RegistrationInvalid;
                throw new Exception("Registration invalid");
            }
            return customernumber;
        }

        /// <summary>
        /// Unpacks a version from one integer. Bits 4 to 8 (mask 496) give the major number, 0 to
        /// 31, and bits 0 to 3 (mask 15) give the minor number, 0 to 15. For example, 82 gives
        /// (80&gt;&gt;4)=5 and 82&amp;15=2, which is "5.2".
        /// </summary>
        string CalculateVersion(int version)
        {
            const int high = 496;
            const int low = 15;
            var left = (version & high) >> 4;
            var right = version & low;
            return string.Format("{0}.{1}", left, right);
        }

        /// <summary>
        /// Decodes the activation key, not the license key, through the template. The key and
        /// customer come from the shared fields. Integer flags become true when they are nonzero.
        /// Valid is always set to true here.
        /// </summary>
        License WriteLicenseData(LicensingClient licenseClient)
        {
            var keyValidator = new KeyValidator(template, licenseClient.ActivationKey);
            var lic = new License();
            lic.ActivationKey = licenseClient.ActivationKey;
            lic.Key = _licenseKey;
            lic.Customer = _registrationName;

            lic.HardwareId = licenseClient.HardwareId;
            // Lizenz-Daten
            lic.UpdateService = Convert.ToBoolean(keyValidator.QueryIntKeyData("UpdateService"));
            lic.PerDocuvitaServer = Convert.ToBoolean(keyValidator.QueryIntKeyData("PerServer"));
            lic.DocuvitaSystemCount = keyValidator.QueryIntKeyData("SystemCount");

            lic.ProduktId = (ProductIds)keyValidator.QueryIntKeyData("ProductId");
            lic.PerInstall = Convert.ToBoolean(keyValidator.QueryIntKeyData("PerInstall"));
            lic.LicenseType = (LicenseType)keyValidator.QueryIntKeyData("LicenseType");
            lic.UserCount = keyValidator.QueryIntKeyData("UserCount");
            lic.Valid = true;
            lic.Counter = keyValidator.QueryIntKeyData("Counter");
            lic.ValidUntilDate = keyValidator.QueryDateKeyData("ExpirationDate").ToUniversalTime();
            lic.MinVersion = CalculateVersion(keyValidator.QueryIntKeyData("MinVersion"));
            lic.MaxVersion = CalculateVersion(keyValidator.QueryIntKeyData("MaxVersion"));
            lic.Options = keyValidator.QueryIntKeyData("Options");
            return lic;
        }

        /// <summary>
        /// Must run after _activationLicense is assigned, because the OK case calls Info on it.
        /// Statuses not listed fall through without an error.
        /// </summary>
        void ActivationState(LicensingClient licensingClient)
        {
            switch (licensingClient.LicenseStatus)
            {
                case LICENSE_STATUS.OK: _activationLicense.Info(); break;
                case LICENSE_STATUS.INVALID_ACTIVATION_KEY: throw new Exception("ActivationKey invalid");
                case LICENSE_STATUS.INVALID_HARDWARE_ID: throw new Exception("HardwareId invalid");
                case LICENSE_STATUS.LICENSE_EXPIRED: throw new Exception("License expired.");
                case LICENSE_STATUS.INVALID_LICENSE: throw new Exception("License invalid");
            }
        }

        /// <summary>
        /// Returns true when the current version is at least the license version, comparing major
        /// numbers and then minor ones. For example, current 3.1 against license 3.2 returns false.
        /// Both strings need a numeric major and minor part separated by a dot; otherwise Split
        /// indexing or Convert.ToInt16 throws.
        /// </summary>
        internal bool CheckMinVersion(string currentVersion, string licenseVersion)
        {
            var splitCV = currentVersion.Split(new[] { '.' });
            var splitLV = licenseVersion.Split(new[] { '.' });

            var currentMajor = Convert.ToInt16(splitCV[0]);
            var licenseMajor = Convert.ToInt16(splitLV[0]);
            var currentMinor = Convert.ToInt16(splitCV[1]);
            var licenseMinor = Convert.ToInt16(splitLV[1]);

            if (currentMajor < licenseMajor)
                return false;

            if (currentMajor == licenseMajor)
            {
                if (currentMinor < licenseMinor)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the current version is at most the license version. For example,
        /// current 4.0 against license 3.9 fails both tests and returns false, while 3.9 against
        /// 3.9 returns true.
        /// </summary>
        internal bool CheckMaxVersion(string currentVersion, string licenseVersion)
        {
            var splitCV = currentVersion.Split(new[] { '.' });
            var splitLV = licenseVersion.Split(new[] { '.' });

            var currentMajor = Convert.ToInt16(splitCV[0]);
            var licenseMajor = Convert.ToInt16(splitLV[0]);
            var currentMinor = Convert.ToInt16(splitCV[1]);
            var licenseMinor = Convert.ToInt16(splitLV[1]);

            bool newerVersion = (currentMajor < licenseMajor);
            bool newerMinor = (currentMajor == licenseMajor && currentMinor <= licenseMinor);

            if (newerVersion || newerMinor)
                return true;

            return false;
        }

        License LicenseActivate(bool proInstall = true)
        {
            Log.Debug("Activating license...");

            GetHardwareId(proInstall);

            byte[] customernumber = null;
            // Both the name and the key must already be filled, normally by ReadLicenseFile,
            // before any network call is made.
            if (string.IsNullOrEmpty(_registrationName))
            {
                Status = Datentypen.States.RegistrationInvalid;
                throw new InvalidDataException("RegistrationName invalid");
            }

            if (string.IsNullOrEmpty(_licenseKey))
            {
                Status = Datentypen.States.NoLicenseKey;
                throw new InvalidDataException("LicenseKey not found");
            }

            customernumber = ValidateCustomerName(_licenseKey, _registrationName);

            var licensingClient = new BrareniaLicensingClient(template.SigningServiceUrl, template, _licenseKey, customernumber, (int)_product, proInstall);
            BrareniaLicensingClient._Log = Log;

            //Validate True for installations behind proxy //http://www.componentsource.com/fr/forum/General%20troubleshooting/72325335-Whatsnewin657/thread.aspx#73163789
            licensingClient.TimeValidationMethod = TIME_VALIDATION_METHOD.NONE;

            try
            {
                // Contacts the template's signing service. Failures are rethrown with the original
                // exception as InnerException, which GetLicense logs.
                licensingClient.AcquireLicense();
            }
            catch (Exception ex)
            {
                throw new Exception("License activation error", ex);
            }

            // The license data is written before ActivationState runs, because the OK case in
            // ActivationState reads _activationLicense.
            _activationLicense = WriteLicenseData(licensingClient);
            ActivationState(licensingClient);

            Log.Debug("Activation OK");
            return _activationLicense;
        }

        License LicenseActivate(string customer, ProductIds product, bool proInstall = true, bool proDvServer = true, bool proDvSystem = false)
        {
            return LicenseActivate(_licenseKey, customer, product, proInstall, proDvServer, proDvSystem);
        }

        License LicenseActivate(string key, string customer, ProductIds product, bool proInstall = true, bool proDvServer = true, bool proDvSystem = false)
        {
            GetHardwareId(proInstall);

            byte[] customernumber = null;
            // Replaces the shared key and name fields with the arguments.
            customernumber = ValidateCustomerName(key, customer);

            var licensingClient = new BrareniaLicensingClient(template.SigningServiceUrl, template, key, customernumber, (int)product, proInstall);
            BrareniaLicensingClient._Log = Log;

            //Validate True for installations behind proxy //http://www.componentsource.com/fr/forum/General%20troubleshooting/72325335-Whatsnewin657/thread.aspx#73163789
            licensingClient.TimeValidationMethod = TIME_VALIDATION_METHOD.NONE;

            try
            {
                licensingClient.AcquireLicense();
            }
            catch (Exception ex)
            {
                // Unlike the other overload, only the message of the original exception is kept.
                throw new Exception("Activation error: " + ex.Message);
            }

            _activationLicense = WriteLicenseData(licensingClient);
            ActivationState(licensingClient);

            return _activationLicense;
        }

        License GetLicenseData(string activationKey, bool proInstall = false, bool forceActivation = false)
        {
            // The product must be set in the constructor. The result is later compared with the
            // license's product id.
            if (_product == ProductIds.Empty)
                throw new Exception("Product invalid");

            if (forceActivation)
            {
                Log.Debug("GetLicenseData forced validation");
                _activationLicense = LicenseActivate(_registrationName, _product, proInstall);
            }

            // Validates the stored key and name, so it throws if ReadLicenseFile has not filled
            // them with a matching pair.
            var customernumerierung = ValidateCustomerName();
            var licensingClient = new BrareniaLicensingClient(template,
                                                         _licenseKey,
                                                         customernumerierung, GetHardwareId(proInstall),
                                                         activationKey, false);
            BrareniaLicensingClient._Log = Log;

            // When the check fails, _activationLicense keeps its earlier value, and
            // ActivationState then decides whether to throw.
            if (licensingClient.IsLicenseValid())
            {
                _activationLicense = WriteLicenseData(licensingClient);
            }

            ActivationState(licensingClient);
            return _activationLicense;
        }

        /// <summary>
        /// Runs at most two passes. The first pass uses the stored activation key if one exists. If
        /// any check requests reactivation, the second pass clears the key and activates online,
        /// and the same checks then throw instead of retrying. timeSpan is the number of days past
        /// expiry after which fresh data is downloaded at once.
        /// </summary>
        public License GetLicense(bool proInstall = false, int timeSpan = 5)
        {
            ReadLicenseFile();

            var triedOnce = false;
            License lic = null;

            while (true)
            {
                bool needReactivation = false;
                bool downloaded = false;
                if (!string.IsNullOrEmpty(_activationKey))
                {
                    try
                    {
                        lic = GetLicenseData(_activationKey, proInstall);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("GetLicenseData failed - Reactivation required: " + ex.Message);
                        needReactivation = true;
                        lic = null;
                    }
                }

                // Runs on a first call without a key, and on the second pass because
                // _activationKey is cleared below. An activation failure returns null rather than
                // throwing.
                if (string.IsNullOrEmpty(_activationKey))
                {
                    lic = null;
                    Log.Debug("No ActivationKey - reactivating license");
                    try
                    {
                        lic = LicenseActivate(proInstall);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message + Environment.NewLine + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                        return lic;
                    }
                }

                // The version compared is that of the assembly that called GetLicense, reduced to
                // major.minor.
                var currentVersion = System.Reflection.Assembly.GetCallingAssembly().GetName().Version;
                var curVersionStr = string.Format("{0}.{1}", currentVersion.Major, currentVersion.Minor);
                if (lic != null && !CheckMinVersion(curVersionStr, lic.MinVersion))
                {
                    if (triedOnce)
                    {
                        throw new Exception("License not valid for this version (min)");
                    }
                    needReactivation = true;
                }

                if (lic != null && !CheckMaxVersion(curVersionStr, lic.MaxVersion))
                {
                    // With the update service, a version above the licensed maximum is accepted by
                    // raising MaxVersion to the current version on this object only.
                    if (lic.UpdateService)
                    {
                        lic.MaxVersion = curVersionStr;
                        Log.DebugFormat("Max-Version expired / Update service enabled - Activating license (MaxVersion={0})", lic.MaxVersion);
                    }
                    else
                    {
                        if (triedOnce)
                        {
                            throw new Exception("License not valid for this version (max)");
                        }
                        needReactivation = true;
                    }
                }

                if (lic != null)
                {
                    // When the expiry date lies more than timeSpan days in the past, new data is
                    // fetched at once. On failure, the old license is returned rather than an
                    // error.
                    if (DateTime.Now.AddDays(-timeSpan) > lic.ValidUntilDate)
                    {
                        needReactivation = true;
                        Log.Debug("Downloading new license information");
                        try
                        {
                            var xlic = LicenseActivate(proInstall);
                            Log.Debug("License successfully activated.");
                            lic = xlic;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message);
                            return lic;
                        }
                        downloaded = true;
                    }
                }

                if (lic != null && !downloaded)
                {
                    // Otherwise a license that is expired or within one day of expiry triggers a
                    // retry, and it throws on the second pass. downloaded skips this check for
                    // data that was just fetched.
                    if (DateTime.Now.AddDays(1) > lic.ValidUntilDate)
                    {
                        if (triedOnce)
                        {
                            throw new Exception(string.Format("License expired on {0}", lic.ValidUntilDate));
                        }
                        needReactivation = true;
                    }
                }
                // Compares the product of the ActivationLicense property, the stored field, not
                // the local lic.
                if (lic!= null && ActivationLicense.ProduktId != _product)
                {
                    if (triedOnce)
                    {
                        throw new Exception("License not valid for this product.");
                    }
                    needReactivation = true;
                }

                // Leaves the loop when every check passed or after the second pass. A second pass
                // that only flagged problems without throwing also ends here.
                if (needReactivation == false || triedOnce)
                    break;

                triedOnce = true;
                _activationKey = null;
            }
            lic.Valid = true;
            // Customer must hold at least nine characters: the first eight are the customer
            // number, the ninth is skipped, and the rest is the name.
            lic.CustomerNumber = lic.Customer.Substring(0, 8);
            lic.CustomerName = lic.Customer.Substring(9);

            return lic;
        }
    }
}
