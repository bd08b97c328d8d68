using System;
using System.Text;

namespace ProxyProtection
{
    /// <summary>
    /// This class protects data using MachineKey DPAPI to decrypt and encrypt.  There is a shared entropy.
    /// </summary>
    public static class ProxyProtectMachineData
    {
        private readonly static byte[] s_ProxyEntropyBytes = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise the result is "#" plus Base64 of a
        /// machine-key DPAPI blob, which any account on this machine can decrypt but other machines
        /// cannot.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) { return string.Empty; }

            
            string encryptedString = Convert.ToBase64String(DPAPI.Encrypt(DPAPI.KeyType.MachineKey, Encoding.UTF8.GetBytes(plainText), s_ProxyEntropyBytes, string.Empty));

            return "#" + encryptedString ;
        }
        /// <summary>
        /// The prefix decides the format. Null or empty gives an empty string, and text after "#"
        /// that is not Base64 makes FromBase64String throw FormatException.
        /// </summary>
        public static string Decrypt(string encryptedString)
        {
            if (string.IsNullOrEmpty(encryptedString)) { return string.Empty; }

            // Unprotected text
            if (encryptedString.StartsWith("!"))  { return encryptedString.Substring(1); }

            // Not encrypted text with entropy (bad data)
            if (!encryptedString.StartsWith("#")) { return string.Empty; }

            // Encrypted text with entropy (including "# " char)
            byte[] encryptedBytes = Convert.FromBase64String(encryptedString.Substring(1));
            string flags = string.Empty;
            // Needs the same entropy as Encrypt and the same machine that protected the data.
            byte[] plainBytes = DPAPI.Decrypt(encryptedBytes, s_ProxyEntropyBytes, out flags);

            return Encoding.UTF8.GetString(plainBytes);
        }
    }
}
