using System;

namespace Proxy.Mono.Utility.PrxCom
{
    /// <summary>
    /// COM-style result codes: negative values are failures.
    /// </summary>
    public static class HRESULT
    {
        public enum S_RESULT
        {
            S_OK = 0,
            S_FALSE = 1
        }

        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_FAIL = unchecked((int)0x80004005);

        public static bool FAILED(int hr)
        {
            return hr < 0;
        }

        public static bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }

        /// <summary>
        /// The text shown for a result: the product's own codes by name, others by number.
        /// </summary>
        public static string GetProxyErrorString(int hr)
        {
            switch ((uint)hr)
            {
                case 0: return "The operation completed successfully.";
                case 1: return "The operation completed.";
                case 0x8A0D0304: return "The host application is not ready.";
                case 0x8A0D0306: return "The connection was terminated at the host.";
                case 0xC004C012: return "The host is busy with another viewer.";
                case 0xC004C04C: return "The host is suspended.";
                case 0xC004C005: return "The host's server died.";
                default: return string.Format("Error 0x{0:X8}", hr);
            }
        }
    }
}
