using System;
using System.Text;
using Proxy.Interface.Log;
using Proxy.Log;

using static Proxy.Debug;

namespace ProxyProtection
{
    /// <summary>
    /// Protects strings with this machine's DPAPI key. The stored form carries a one-character
    /// prefix that Decrypt uses to tell the formats apart.
    /// </summary>
    public static class ProxyProtectMachineData
    {
        /// <summary>
        /// Decrypt must pass the same entropy that Encrypt used, so changing these bytes makes
        /// every previously stored value undecryptable.
        /// </summary>
        private static readonly byte[] s_ProxyEntropyBytes = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        ///  Encrypt a string to be stored in this machine, using DPAPI.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            // Null and empty both give an unprefixed empty string, and Decrypt maps that back to
            // empty.
            if (String.IsNullOrEmpty(plainText))
                return String.Empty;

            string encryptedString = Convert.ToBase64String(DPAPI.Encrypt(
               DPAPI.KeyType.MachineKey,
               Encoding.UTF8.GetBytes(plainText),
               s_ProxyEntropyBytes,
               String.Empty));

            // Only values prefixed with "#" are decrypted. Decrypt returns empty for any other
            // prefix except the legacy "!".
            return "#" + encryptedString;
        }

        /// <summary>
        /// Decrypt a string previously encrypted with ProxyProtectMachineData::Encrypt() using DPAPI.
        /// This can run as a local Windows admin user to allow WIndows to recover the encryption key for this machine.
        /// </summary>
        public static string Decrypt(string encryptedString)
        {
            if (string.IsNullOrEmpty(encryptedString))
                return String.Empty;

            // first check for legacy unencrypted text by looking for the first character, and return the rest of the string.
            if (encryptedString.StartsWith("!"))
            {
                return encryptedString.Substring(1);
            }

            // if this machine encrypted text, check the first character to make sure it is our encoded type, or return an empty string.
            if (!encryptedString.StartsWith("#"))
                return String.Empty;

            // The prefix is stripped before decoding. Text that is not valid Base64 throws
            // FormatException.
            byte[] encryptedBytes = Convert.FromBase64String(encryptedString.Substring(1));

            string CertThumbprint = String.Empty;

            // note this decrypt succeeds if running as SYSTEM or a Local Admin user locally.
            byte[] decryptedText = DPAPI.Decrypt(encryptedBytes, s_ProxyEntropyBytes, out CertThumbprint);

            return Encoding.UTF8.GetString(decryptedText);
        }
    }
}
