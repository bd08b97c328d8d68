/*
 * Holds the shared debug logger for this assembly, created when the class is first used.
 */
namespace Proxy
{
    internal static class Debug
    {
        internal static Proxy.Interface.Log.IPrxLog Log = Proxy.Log.LogManager.InitializeDebugLogger(
            "WebApps.ClientSDK.WebTM", "WTM", System.Reflection.Assembly.GetExecutingAssembly(), false, null);
    }
}
