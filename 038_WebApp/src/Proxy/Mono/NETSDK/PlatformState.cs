using System;
using Proxy.Log;
using Proxy.Mono.Utility.PrxPlatformInfo;
using WebApp.Infrastructure;

namespace Proxy.Mono.NETSDK
{
    /// <summary>
    /// The process-wide platform state of a .NET web app: the platform information handler that
    /// the product's libraries read through Global.Handler, the log level and the workstation id.
    /// </summary>
    public static class PlatformState
    {
        public static Guid WorkstationId { get; private set; }

        public static void GlobalInit(IPrxPlatformInfoHandler infoHandler, LogConfig logConfig, Guid workstationId)
        {
            Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = infoHandler;
            LogManager.LogLevel = logConfig.level;
            WorkstationId = workstationId;
        }
    }
}
