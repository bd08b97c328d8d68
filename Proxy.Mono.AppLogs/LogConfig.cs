using Proxy.Interface.Log;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.AppLogs
{
    /// <summary>
    /// The logging settings a program hands to the Mono-side libraries when it sets them up: the
    /// level, the debug categories (DebugFlag bits) and the sink (null: a file logger).
    /// </summary>
    public struct LogConfig
    {
        public IPrxLog logger;
        public Proxy.Mono.Utility.PrxLog.LogLevel level;
        public ulong flags;
    }
}
