/*
 * Holds the shared logger that both clipboard classes wrap per instance.
 */
using PrxLog = Proxy.Mono.Utility.PrxLog;

namespace Proxy {
    static class Debug {
        public static PrxLog.Logger Log = new PrxLog.Logger ("PrxClWin");
    }
}
