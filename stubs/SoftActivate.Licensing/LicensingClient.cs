// Stand-in for the SoftActivate licensing SDK and its licensing server, which can't be had. It
// always refuses: AcquireLicense throws and IsLicenseValid is false.
using System;

namespace SoftActivate.Licensing
{
    public enum LICENSE_STATUS
    {
        OK,
        INVALID_ACTIVATION_KEY,
        INVALID_HARDWARE_ID,
        LICENSE_EXPIRED,
        INVALID_LICENSE
    }

    public enum TIME_VALIDATION_METHOD
    {
        NONE
    }

    public class LicensingClient
    {
        public string ActivationKey { get; set; }
        public string HardwareId { get; set; }
        public LICENSE_STATUS LicenseStatus { get; protected set; } = LICENSE_STATUS.INVALID_LICENSE;
        public TIME_VALIDATION_METHOD TimeValidationMethod { get; set; }

        /// <summary>Online activation against the licensing service at licensingServiceUrl.</summary>
        public LicensingClient(string licensingServiceUrl, LicenseTemplate template, string licenseKey, byte[] validationData, string hardwareId)
        {
            HardwareId = hardwareId;
        }

        /// <summary>Offline check of an activation key issued earlier.</summary>
        public LicensingClient(LicenseTemplate template, string licenseKey, byte[] validationData, string hardwareId, string activationKey)
        {
            HardwareId = hardwareId;
            ActivationKey = activationKey;
        }

        public void AcquireLicense()
        {
            LicenseStatus = LICENSE_STATUS.INVALID_LICENSE;
            throw new Exception("The licensing server refused the activation.");
        }

        public bool IsLicenseValid()
        {
            LicenseStatus = LICENSE_STATUS.INVALID_ACTIVATION_KEY;
            return false;
        }
    }
}
