namespace Proxy
{
    /// <summary>
    /// The logger of this assembly, under the module name that hosts enable ("PrxTransportDisk").
    /// </summary>
    internal static class Debug
    {
        public static Proxy.Mono.Utility.PrxLog.Logger Log = new Proxy.Mono.Utility.PrxLog.Logger("PrxTransportDisk");
    }
}
