/*
 * Holds a static debug logger for this assembly, created on first use with name
 * "WebApp.Infrastructure" and prefix "WAI".
 */
using Proxy.Interface.Log;
using Proxy.Log;

namespace Proxy
{
    internal static class Debug
    {
        internal static IPrxLog Log = LogManager.InitializeDebugLogger("WebApp.Infrastructure", "WAI", System.Reflection.Assembly.GetExecutingAssembly());
    }
}
