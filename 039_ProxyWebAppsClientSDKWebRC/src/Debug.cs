using Proxy.Mono.Utility.PrxLog;

namespace Proxy
{
    /// <summary>
    /// The logger of this assembly ("WebRC") and the debug category of the media data lines.
    /// </summary>
    internal static class Debug
    {
        internal static Logger Log = new Logger("WebRC");

        internal const ulong Log_Data = (ulong)DebugFlag.DebugClient;
    }
}
