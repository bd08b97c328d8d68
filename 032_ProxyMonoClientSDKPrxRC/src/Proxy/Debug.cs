namespace Proxy
{
    // a little hacky, but the jump to a new project from a monolithic DLL, didn't need as much documentation level
    // at this point, then it was better to have something simple to work with than none at all.
    internal static class Debug
    {
        /// <summary>
        /// Shared logger for this assembly, tagged "PrxRC" so its entries can be told apart from
        /// other components.
        /// </summary>
        public static Proxy.Mono.Utility.PrxLog.Logger Log = new Proxy.Mono.Utility.PrxLog.Logger("PrxRC");

        /// <summary>
        /// Debug category of the remote control application's own lines.
        /// </summary>
        public const ulong LOGGING_MAIN = (ulong)Proxy.Mono.Utility.PrxLog.DebugFlag.DebugClient;
    }
}
