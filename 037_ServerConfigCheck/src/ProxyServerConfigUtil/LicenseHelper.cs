/*
 * Validates one license key per call through a native entry point in ProxyHelper.dll, sending the
 * native log messages to PrxLog through a managed callback. A nonzero native result means valid,
 * and only then is the caller's key replaced with the text the native code writes back. Any
 * exception is logged as a warning and counts as invalid.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using static Proxy.Log.LogManager;
using ProxyHelperManaged;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System.Security.Principal;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using PrxCertificateLib;

namespace ProxyServerConfigUtil
{
    static class LicenseHelper
    {
        public delegate void CLRPROC_LOGMESSAGE([In, MarshalAs(UnmanagedType.LPWStr)] String message);

        [DllImport("ProxyHelper.dll", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "License_GatewayValidateOneKeyReformat")]
        private static extern int License_GatewayValidateOneKey(CLRPROC_LOGMESSAGE lpfn, [MarshalAs(UnmanagedType.LPWStr)] string szLicenseKey, StringBuilder outBuf, UIntPtr outBufSz);

        /// <summary>
        /// Kept in a static field for the life of the process, so the garbage collector cannot
        /// reclaim the callback while native code may still call it.
        /// </summary>
        private static readonly CLRPROC_LOGMESSAGE _logDelegate;

        static LicenseHelper()
        {
            // Build the delegates that will be passed to the native code.
            _logDelegate = new CLRPROC_LOGMESSAGE(delegate (string msg)
            {
                PrxLog.WriteInfo("{0}", msg);
                return;
            });
        }

        public static Boolean ValidateOneLicense(ref String key)
        {
            try
            {
                System.Text.StringBuilder outBuf = new System.Text.StringBuilder(256);

                // The size passed matches the builder's capacity of 256 characters.
                int res = License_GatewayValidateOneKey(_logDelegate, key, outBuf, (UIntPtr)256);

                if (res != 0)
                {
                    key = outBuf.ToString();
                }

                return res != 0;
            }
            catch (Exception e)
            {
                PrxLog.WriteWarning("LicenseHelper.ValidateOneLicense exception: {0}", e.Message);
                return false;
            }
        }
    }
}
