using System;

namespace Proxy.PrxException
{
    /// <summary>
    /// A failed read of gateway, group or host rights; the cause is the inner exception.
    /// </summary>
    public class ProxySecurityException : Exception
    {
        public ProxySecurityException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
