// Stand-in for the exports of the product's native helper library ProxyHelper.dll that the
// installer calls. The licence functions stand for the product's licence validator and always
// refuse: no key is valid, no trial is allowed and no valid key is found on this machine. The
// account function cannot look up, create or grant rights to a Windows account here; it checks
// only that an account is named in DOMAIN\user or user@domain form.
using System;
using System.Text;

namespace ProxyHelper
{
    public static class Exports
    {
        /// <summary>
        /// Writes the key in its canonical form to outBuf when it is valid; returns 0 when not.
        /// </summary>
        public static int License_GatewayValidateOneKeyReformat(string licenseKey, StringBuilder outBuf, int outBufSize)
        {
            return 0;
        }

        /// <summary>
        /// Nonzero when the comma-separated keys together license the gateway.
        /// </summary>
        public static int License_CheckAllLicenseKeys(string licenseKeys)
        {
            return 0;
        }

        /// <summary>
        /// Nonzero when this machine may still start its trial period.
        /// </summary>
        public static int License_Is30DayAllowed()
        {
            return 0;
        }

        /// <summary>
        /// Writes the valid keys installed on this machine, comma-separated, to outBuf; returns
        /// their number.
        /// </summary>
        public static int License_FindExistingLicenseKeys(StringBuilder outBuf, int outBufSize)
        {
            return 0;
        }

        /// <summary>
        /// Makes the account ready to run a service of the given kind (0 gateway, 1 web console,
        /// 2 authentication manager). Returns 1 when it is, 0 with the reason in errorBuf when it
        /// is not, and -1 when the user cancelled.
        /// </summary>
        public static int Account_ProcessUserAccount(int kind, string userName, string password, IntPtr hwndParent, StringBuilder errorBuf, int errorBufSize)
        {
            string name = (userName ?? "").Trim();
            int slash = name.IndexOf('\\');
            int at = name.IndexOf('@');
            if ((slash > 0 && slash < name.Length - 1) || (at > 0 && at < name.Length - 1))
            {
                return 1;
            }
            errorBuf.Append(string.Format("'{0}' is not an account name; enter it as DOMAIN\\user or user@domain.", name));
            return 0;
        }
    }
}
