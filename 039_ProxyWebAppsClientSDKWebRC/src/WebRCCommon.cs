/*
 * Performs process-wide client setup: installs the configuration and platform-info handlers, sets
 * the workstation id, applies log level and flags, registers log modules and picks a logger, then
 * initializes the WebSockets, TCP, disk-reader, SSL and TLS-upgrade transports and sets the crypto
 * factory and interoperability ids on ClientApplication. All of it writes static state.
 */
using Proxy.Mono.AppLogs;
using Proxy.Mono.ClientSDK.PrxRC;
using static Proxy.Mono.ClientSDK.PrxRC.SSP2007Protocol;
using Proxy.Mono.Transport.Security;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.TransportDisk;
using Proxy.Mono.Transport.TransportSSL;
using Proxy.Mono.Transport.TransportTCP;
using Proxy.Mono.Transport.TransportWebSockets;
using Proxy.Mono.Utility.PrxConfig;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Utility.PrxPlatformInfo;
using System;

namespace Proxy.WebApps.ClientSDK.WebRC
{
	public class WebRCCommon
	{
		public static void Initialize(IPrxPlatformInfoHandler infoHandler, LogConfig logConfig, Guid workstationId)
		{
			Proxy.Mono.Utility.PrxConfig.Global.Handler = new WebCommonConfig();
			Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = infoHandler;
			WorkstationConfig.Instance.WorkstationId = workstationId;

			LogManager.LogLevel = logConfig.level;
			LogManager.DebugFlags = logConfig.flags;

			LogManager.AddModule("WebRC");
			LogManager.AddModule("PrxRC");
			LogManager.AddModule("PrxNetClient");
			LogManager.AddModule("PrxNetSecurity");
			LogManager.AddModule("PrxSecCertificates");
			LogManager.AddModule("PrxSecSSL");
			LogManager.AddModule("PrxTransportDisk");
			LogManager.AddModule("PrxTransportTCP");
			LogManager.AddModule("PrxTransportWebSockets");
			// Without a logger in the configuration, a FileLogger built with null is used.
			LogManager.PrxLog = logConfig.logger ?? new FileLogger(null);

			TransportWebSockets.Initialize();
			TransportTCP.Initialize();
			TransportDiskReader.Initialize();
			TransportSSL.Initialize();
			TlsUpgradeProvider.Initialize();

			// The second factory argument is passed as null.
			ClientApplication.CryptoV6Factory = new CryptoV6Factory(new DiffieHellmanFactoryImpl(), null);
			ClientApplication.InteroperabilityIds = new ushort[] { 99 };
		}
	}
}
