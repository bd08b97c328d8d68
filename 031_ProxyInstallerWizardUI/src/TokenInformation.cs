using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ProxyInstaller
{
    /// <summary>
    /// The elevation of this process's Windows token.
    /// </summary>
    public static class TokenInformation
    {
        public enum TOKEN_ELEVATION_TYPE
        {
            TokenElevationTypeDefault = 1,
            TokenElevationTypeFull,
            TokenElevationTypeLimited,
        }

        private const int TokenElevationType = 18;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle, int TokenInformationClass, out int TokenInformation, int TokenInformationLength, out int ReturnLength);

        /// <summary>
        /// Limited for an administrator running without elevation; Default where the token says
        /// nothing (no UAC, or not Windows).
        /// </summary>
        public static TOKEN_ELEVATION_TYPE ProcessElevationType
        {
            get
            {
                try
                {
                    using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    {
                        int elevationType, length;
                        if (GetTokenInformation(identity.Token, TokenElevationType, out elevationType, sizeof(int), out length))
                        {
                            return (TOKEN_ELEVATION_TYPE)elevationType;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;
            }
        }
    }
}
