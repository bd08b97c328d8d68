using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProxyHelper;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The installer's calls into the product's helper library: licence keys and service accounts.
    /// </summary>
    public static class ProxyWixHelperGlue
    {
        /// <summary>
        /// Returns 1 when the account is ready for the service, 0 with the reason when not, and a
        /// negative value when the user cancelled. Kind: 0 gateway, 1 web console, 2
        /// authentication manager.
        /// </summary>
        public static int Account_ProcessUserAccount(int Kind, string UserName, string Password, IntPtr WindowHandle, out string ErrorMessage)
        {
            StringBuilder error = new StringBuilder(1024);
            int result = Exports.Account_ProcessUserAccount(Kind, UserName, Password, WindowHandle, error, error.Capacity);
            ErrorMessage = error.ToString();
            return result;
        }

        public static bool License_CheckAllLicenseKeys(string LicenseKeys)
        {
            return Exports.License_CheckAllLicenseKeys(LicenseKeys) != 0;
        }

        public static List<string> License_FindExistingLicenseKeys()
        {
            StringBuilder keys = new StringBuilder(4096);
            Exports.License_FindExistingLicenseKeys(keys, keys.Capacity);
            return keys.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static bool License_Is30DayAllowed()
        {
            return Exports.License_Is30DayAllowed() != 0;
        }

        /// <summary>
        /// True when the key is valid; the key is then rewritten in its canonical form.
        /// </summary>
        public static bool License_ValidateOneLicenseReformat(ref string LicenseKey)
        {
            StringBuilder reformatted = new StringBuilder(256);
            if (Exports.License_GatewayValidateOneKeyReformat(LicenseKey, reformatted, reformatted.Capacity) == 0)
            {
                return false;
            }
            LicenseKey = reformatted.ToString();
            return true;
        }
    }
}
