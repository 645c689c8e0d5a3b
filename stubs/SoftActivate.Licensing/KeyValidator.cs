// Stand-in for the SoftActivate licensing SDK, which no package registry serves. It holds no
// signing key, so no key is ever valid and no key data can be read.
using System;

namespace SoftActivate.Licensing
{
    public class KeyValidator
    {
        public KeyValidator(LicenseTemplate template, string key)
        {
        }

        public void SetValidationData(string fieldName, object data)
        {
        }

        public bool IsKeyValid()
        {
            return false;
        }

        public byte[] QueryValidationData(string fieldName)
        {
            throw new InvalidOperationException("The license key is not valid.");
        }

        public int QueryIntKeyData(string fieldName)
        {
            throw new InvalidOperationException("The license key is not valid.");
        }

        public DateTime QueryDateKeyData(string fieldName)
        {
            throw new InvalidOperationException("The license key is not valid.");
        }
    }
}
