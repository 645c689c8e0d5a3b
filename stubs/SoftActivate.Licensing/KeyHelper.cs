// Stand-in for the SoftActivate licensing SDK, which no package registry serves.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SoftActivate.Licensing
{
    public static class KeyHelper
    {
        /// <summary>
        /// An id of this machine: two groups of five hex digits from a hash of its name, its
        /// processor count and its operating system.
        /// </summary>
        public static string GetCurrentHardwareId()
        {
            var machine = string.Format("{0}|{1}|{2}", Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion);
            var hex = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(machine))).Replace("-", "");
            return hex.Substring(0, 5) + "-" + hex.Substring(5, 5);
        }
    }
}
