using log4net;
using SoftActivate.Licensing;

namespace brarenia.Licensing.Base
{
    public static class Datentypen
    {
        /// <summary>Why the last licence check failed.</summary>
        public enum States
        {
            NoLicenseKey,
            NoLicenseFileFound,
            InvalidLicenseFile,
            NoRegistrationName,
            ErrorOnGetHardwareId,
            RegistrationInvalid
        }
    }

    /// <summary>The products a licence key is issued for (key data "ProductId").</summary>
    public enum ProductIds
    {
        Empty = 0,
        Link2Mail = 1,
        ObjectSync = 2
    }

    /// <summary>Key data "LicenseType".</summary>
    public enum LicenseType
    {
        Full = 0,
        Trial = 1
    }

    /// <summary>
    /// The licensing client for brarenia products: online activation for a product, or the offline
    /// check of an activation key issued before.
    /// </summary>
    public class BrareniaLicensingClient : LicensingClient
    {
        public static ILog _Log;

        public int ProductId { get; }
        public bool PerInstall { get; }

        public BrareniaLicensingClient(string url, LicenseTemplate template, string licenseKey, byte[] customerNumber, int productId, bool perInstall)
            : base(url, template, licenseKey, customerNumber, KeyHelper.GetCurrentHardwareId())
        {
            ProductId = productId;
            PerInstall = perInstall;
        }

        public BrareniaLicensingClient(LicenseTemplate template, string licenseKey, byte[] customerNumber, string hardwareId, string activationKey, bool perInstall)
            : base(template, licenseKey, customerNumber, hardwareId, activationKey)
        {
            PerInstall = perInstall;
        }
    }
}
