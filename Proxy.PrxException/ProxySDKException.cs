using System;

namespace Proxy.PrxException
{
    /// <summary>
    /// A failed call of the gateway or host SDK: the SDK's HRESULT (as HResult) and its error text.
    /// </summary>
    public class ProxySDKException : Exception
    {
        public ProxySDKException(string message, Exception innerException, int errorCode, string errorInfo)
            : base(message, innerException)
        {
            HResult = errorCode;
            ErrorInfo = errorInfo;
        }

        public string ErrorInfo { get; }
    }
}
