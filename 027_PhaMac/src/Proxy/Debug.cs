using Proxy.Mono.Utility.PrxLog;

namespace Proxy
{
    public static class Debug
    {
        /// <summary>
        /// Single shared logger; other classes wrap it in per-instance loggers.
        /// </summary>
        public static Logger Log = new Logger("Phs");
    }
}
