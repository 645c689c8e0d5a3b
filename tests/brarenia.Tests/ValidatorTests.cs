/*
 * Tests Validator's license file reading, license lookup, hardware id and version checks.
 * Validator.Status is static and is set as a side effect, so each test reads it right after the
 * call that sets it. Template writes a minimal license template whose signing service URL points
 * at a loopback port, so the service call fails as the GetLicense test expects.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using brarenia.Licensing;
using brarenia.Licensing.Base;
using SoftActivate.Licensing;
using Xunit;

namespace brarenia.Tests
{
    public class ValidatorTests
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private string Template()
        {
            var path = Path.Combine(folder, "test.ltpl");
            File.WriteAllText(path, "<LicenseTemplate><SigningServiceUrl>http://127.0.0.1:9/</SigningServiceUrl></LicenseTemplate>");
            return path;
        }

        [Fact]
        public void ReadLicenseFileSetsTheStatusOfAMissingOrInvalidFile()
        {
            var validator = new Validator();
            // A missing file throws FileNotFoundException and sets Status to NoLicenseFileFound.
            Assert.Throws<FileNotFoundException>(() => validator.ReadLicenseFile(Path.Combine(folder, "missing.lic")));
            Assert.Equal(Datentypen.States.NoLicenseFileFound, Validator.Status);

            var invalid = Path.Combine(folder, "invalid.lic");
            File.WriteAllText(invalid, "not base64!");
            // Text that is not Base64 throws FormatException and sets Status to
            // InvalidLicenseFile.
            Assert.Throws<FormatException>(() => validator.ReadLicenseFile(invalid));
            Assert.Equal(Datentypen.States.InvalidLicenseFile, Validator.Status);
        }

        [Fact]
        public void GetLicenseOfAValidFileEndsInNullBecauseTheLicensingServiceRefuses()
        {
            // The file is named after the key passed to the constructor and holds Base64 text, so
            // it reads without error, and the failed service call then gives null and
            // RegistrationInvalid.
            File.WriteAllText(Path.Combine(folder, "ABCDE-12345.lic"), Convert.ToBase64String(Encoding.UTF8.GetBytes("10000001 Test Customer")));
            var validator = new Validator(Template(), "ABCDE-12345", folder, null, ProductIds.ObjectSync);

            Assert.Null(validator.GetLicense(true));
            Assert.Equal(Datentypen.States.RegistrationInvalid, Validator.Status);
        }

        [Fact]
        public void HardwareIdPerInstallAddsThreeGroupsOfFiveHexDigits()
        {
            var id = new Validator(Template(), "KEY", folder, null, ProductIds.ObjectSync).GetHardwareId(true);

            Assert.StartsWith(KeyHelper.GetCurrentHardwareId() + "-", id);
            // The per-install id is the machine's hardware id followed by three hyphen-led groups
            // of five upper-case hex digits.
            Assert.Matches(new Regex("-[0-9A-F]{5}-[0-9A-F]{5}-[0-9A-F]{5}$"), id);
        }

        [Fact]
        public void VersionBounds()
        {
            var validator = new Validator();
            // CheckMinVersion is true when the first version is at least the second, and
            // CheckMaxVersion when it is at most the second; 5.4 and 6.0 exceed 5.3, while 4.9
            // does not.
            Assert.False(validator.CheckMinVersion("5.2", "5.3"));
            Assert.True(validator.CheckMinVersion("5.3", "5.3"));
            Assert.True(validator.CheckMinVersion("6.0", "5.3"));
            Assert.True(validator.CheckMaxVersion("5.3", "5.3"));
            Assert.True(validator.CheckMaxVersion("4.9", "5.3"));
            Assert.False(validator.CheckMaxVersion("5.4", "5.3"));
            Assert.False(validator.CheckMaxVersion("6.0", "5.3"));
            // A version without a dot throws IndexOutOfRangeException instead of returning false.
            Assert.Throws<IndexOutOfRangeException>(() => validator.CheckMinVersion("5", "5.3"));
        }
    }
}
