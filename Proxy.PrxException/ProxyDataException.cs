using System;

namespace Proxy.PrxException
{
    /// <summary>
    /// A failed read or write of the gateway database; the database's own error is the inner
    /// exception.
    /// </summary>
    public class ProxyDataException : Exception
    {
        public ProxyDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
