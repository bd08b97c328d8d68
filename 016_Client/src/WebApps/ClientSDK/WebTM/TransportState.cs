// Placeholder for 024's TransportState (024_Proxy/src/WebApps/ClientSDK/WebTM/TransportState.cs),
// whose transports live in Proxy.Mono libraries that are not in this build yet. Nothing in the
// Terminal Client opens a transport so far; when 024 builds, this project references it instead.
namespace Proxy.WebApps.ClientSDK.WebTM
{
    internal static class TransportState
    {
        public static void TransportInit()
        {
            Proxy.Debug.Log.WriteInfo("TransportInit: the web terminal transports are not in this build");
        }
    }
}
