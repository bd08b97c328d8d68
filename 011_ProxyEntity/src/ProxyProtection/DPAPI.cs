using System.Security.Cryptography;

namespace ProxyProtection
{
    /// <summary>
    /// Data protection with the user's or this machine's key, handed on to the framework's
    /// ProtectedData. The description is not kept with the data.
    /// </summary>
    public static class DPAPI
    {
        public enum KeyType
        {
            UserKey = 1,
            MachineKey = 2,
        }

        public static byte[] Encrypt(KeyType keyType, byte[] plainText, byte[] entropy, string description)
        {
            return ProtectedData.Protect(plainText, entropy, keyType == KeyType.MachineKey ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
        }

        public static byte[] Decrypt(byte[] cipherText, byte[] entropy, out string description)
        {
            description = string.Empty;
            try
            {
                return ProtectedData.Unprotect(cipherText, entropy, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException)
            {
                return ProtectedData.Unprotect(cipherText, entropy, DataProtectionScope.CurrentUser);
            }
        }
    }
}
