/*
 * Provides the shared "PhServer" logger that the InstanceLogger wrappers and error logs write to.
 */
using Proxy.Mono.Utility.PrxLog;

namespace Proxy
{
    internal static class Debug
    {
        public static Logger Log = new Logger("PhServer");
    }
}
