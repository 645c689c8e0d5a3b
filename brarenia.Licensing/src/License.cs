/*
 * Holds the data of one activated licence in settable properties that do no checks of their own,
 * and turns it into a one-line text with Info. Nothing here fills in or checks any value.
 */
using System;
using brarenia.Licensing.Base;

namespace brarenia.Licensing
{
    /// <summary>The data of an activated licence, as the Validator reads it from the key.</summary>
    public class License
    {
        public string Key { get; set; }
        public string ActivationKey { get; set; }
        public string HardwareId { get; set; }
        public string Customer { get; set; }
        public string CustomerNumber { get; set; }
        public string CustomerName { get; set; }
        public ProductIds ProduktId { get; set; }
        public LicenseType LicenseType { get; set; }
        public bool UpdateService { get; set; }
        public bool PerDocuvitaServer { get; set; }
        public bool PerInstall { get; set; }
        public int DocuvitaSystemCount { get; set; }
        public int UserCount { get; set; }
        public int Counter { get; set; }
        public int Options { get; set; }
        public bool Valid { get; set; }
        public DateTime ValidUntilDate { get; set; }
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }

        public string Info()
        {
            // Enums print by name, for example Link2Mail and Trial. The count shown as data
            // sources is UserCount, a null string prints as empty, and an unset date prints as
            // 0001-01-01.
            return string.Format("License {0} for {1} ({2}, {3}): {4} data sources, versions {5} to {6}, valid until {7:yyyy-MM-dd}.",
                Key, Customer, ProduktId, LicenseType, UserCount, MinVersion, MaxVersion, ValidUntilDate);
        }
    }
}
