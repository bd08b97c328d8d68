using System;
using System.Collections.Generic;
using System.Threading;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Host.PhServer
{
    public enum ActiveGatewayConfigState
    {
        not_resolved = 0,
        connected = 1,
        failed = 2
    }

    /// <summary>
    /// The host's status reporting. It keeps the gateway configs resolved (ActiveGatewayConfig),
    /// the admin connections that gateways opened to this host, and sends each of them a status
    /// report (RPC StatusReportRpcId: event flags, the status record, the station name) at startup,
    /// on each configuration, status or network change, on request and at shutdown.
    /// </summary>
    public class StatRpt : IStatusReport, IStatusReportEx
    {
        public const uint StatusReportRpcId = 4u;
        private const uint ConfigurationFlags = 0x1u;
        private const ulong LogMask = 0x40000ul;

        private static StatRpt instance;
        private static readonly object instanceLock = new object();

        private PrxCriticalSection m_crit = new PrxCriticalSection();
        private ActiveGatewayConfigList configs = new ActiveGatewayConfigList();
        private readonly List<HostMessageServer> connections = new List<HostMessageServer>();
        private readonly ManualResetEvent shutdownWait = new ManualResetEvent(false);
        private InstanceLogger instanceLogger;

        protected StatRpt()
        {
        }

        public static StatRpt Instance
        {
            get
            {
                lock (instanceLock)
                    return instance ?? (instance = new StatRpt());
            }
        }

        public ReportingModuleStateEnum State { get; private set; }

        /// <summary>
        /// A copy of the resolved gateway configs.
        /// </summary>
        public ActiveGatewayConfig[] ActiveGatewayConfigs
        {
            get { using (new SimpleLock(ref m_crit)) return configs.CopyToArray(); }
        }

        public static string EnsureWorkstationIDPrefix(string workstationID)
        {
            return workstationID.EnsureWorkstationIDPrefix();
        }

        public void StatusReportStartup()
        {
            State = ReportingModuleStateEnum.modeulStateOK;
            shutdownWait.Reset();
            Status.Instance.Set(StatusID.DID_CMN_IHT9_STATUSREPORTINGSTATE, ((int)State).ToString());
            ResolveGatewayConfigs();
            Report((uint)StatusReportEventFlags.startup);
        }

        public void StatusReportShutdown()
        {
            Report((uint)StatusReportEventFlags.shutdown);
            State = ReportingModuleStateEnum.moduleStateInitializing;
            Status.Instance.Set(StatusID.DID_CMN_IHT9_STATUSREPORTINGSTATE, ((int)State).ToString());
        }

        public void UpdateStatusReportAtInterrupt(uint dwEvent)
        {
            Report(dwEvent);
        }

        public void UpdateStatusReportInternal(uint dwEvent)
        {
            Report(dwEvent);
        }

        public void UpdateStatusReportConfiguration()
        {
            ResolveGatewayConfigs();
            Report(ConfigurationFlags);
        }

        public void AbortShutdownWait()
        {
            shutdownWait.Set();
        }

        public void StatusReportProcessOpenAdminConnection(HostMessageServer pServer, bool bIsControlConnection, int hrCtrlConnReason, bool bFirstCall, STATRPT_CTX caller)
        {
            Log.WriteInfo(LogMask, "OpenAdminConnection {0} control={1} hr=0x{2:X} caller={3}", pServer.ID, bIsControlConnection, hrCtrlConnReason, caller);
            using (new SimpleLock(ref m_crit))
            {
                if (!connections.Contains(pServer))
                    connections.Add(pServer);
            }
            ActiveGatewayConfig agc = ConfigOf(pServer);
            if (agc == null)
                return;
            agc.state = ActiveGatewayConfigState.connected;
            agc.isConnectionActive = true;
            agc.isCtrlConnection = bIsControlConnection;
            agc.msgServerKey = pServer.ID;
            agc.consecutiveFailures = 0;
            agc.config.IsConnectionActive = true;
            agc.config.IsControlConnection = bIsControlConnection;
            agc.config.LastStatus = hrCtrlConnReason;
            agc.config.LastConnect = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns true when the closed connection was a reported one and the gateway is to be
        /// reached again.
        /// </summary>
        public bool StatusReportProcessClosedAdminConnection(HostMessageServer pServer, bool bNeedToReconnectToGateway, int dwReportAgainTime)
        {
            bool known;
            using (new SimpleLock(ref m_crit))
                known = connections.Remove(pServer);
            ActiveGatewayConfig agc = ConfigOf(pServer);
            if (agc != null && agc.msgServerKey == pServer.ID)
            {
                agc.isConnectionActive = false;
                agc.isCtrlConnection = false;
                agc.config.IsConnectionActive = false;
                agc.config.IsControlConnection = false;
            }
            return known && bNeedToReconnectToGateway;
        }

        /// <summary>
        /// A connection whose gateway is no longer configured is no longer a control connection.
        /// </summary>
        public void StatusReportReEvaluateSecurityModel(MessageServer pServer)
        {
            var server = pServer as HostMessageServer;
            if (server != null && server.IsGatewayControlConnection && ConfigOf(server) == null)
            {
                Log.WriteInfo(LogMask, "ReEvaluateSecurityModel {0}: its gateway is no longer configured", server.ID);
                using (new SimpleLock(ref m_crit))
                    connections.Remove(server);
            }
        }

        public int ProcessNewMessageServerConnection(HostMessageServer server)
        {
            Send(server, (uint)StatusReportEventFlags.startup);
            return 0;
        }

        public void ProcessMessageServerConnectionError(string id, Exception e)
        {
            Log.WriteError(LogMask, "Connection to gateway {0} failed: {1}", id, e.Message);
            ActiveGatewayConfig agc;
            using (new SimpleLock(ref m_crit))
                agc = configs.ByKey(id);
            if (agc == null)
                return;
            agc.state = ActiveGatewayConfigState.failed;
            agc.consecutiveFailures++;
            agc.config.LastStatus = e.HResult;
            agc.config.LastUpdate = DateTime.UtcNow;
        }

        public void ProcessSettingsContextAdded(SettingsContext ctx)
        {
            UpdateStatusReportConfiguration();
        }

        public void ProcessSettingsContextDeleted(SettingsContext ctx)
        {
            UpdateStatusReportConfiguration();
        }

        public void ProcessSettingsContextChanged(SettingsContext ctx)
        {
            UpdateStatusReportConfiguration();
        }

        /// <summary>
        /// Keeps the resolved configs that still match the settings, and resolves the others.
        /// </summary>
        private void ResolveGatewayConfigs()
        {
            var resolved = new ActiveGatewayConfigList();
            foreach (GatewayConfig g in Settings.Instance.GatewayConfigs)
            {
                ActiveGatewayConfig agc;
                using (new SimpleLock(ref m_crit))
                    agc = configs.ByKey(g.Key);
                if (agc == null || !agc.TestGatewayConfigForEquivalence(g))
                {
                    agc = new ActiveGatewayConfig();
                    agc.StoreConfig(g);
                }
                resolved.Add(agc);
            }
            using (new SimpleLock(ref m_crit))
                configs = resolved;
        }

        private ActiveGatewayConfig ConfigOf(HostMessageServer server)
        {
            string reference = server.CurrentConnection == null ? "" : server.CurrentConnection.Reference ?? "";
            using (new SimpleLock(ref m_crit))
                return configs.ByKey(reference.Split('|')[0]);
        }

        private void Report(uint dwEvent)
        {
            if (State != ReportingModuleStateEnum.modeulStateOK)
                return;
            HostMessageServer[] servers;
            using (new SimpleLock(ref m_crit))
            {
                servers = connections.ToArray();
                foreach (ActiveGatewayConfig agc in configs)
                    agc.lastReport = dwEvent;
            }
            foreach (HostMessageServer server in servers)
                Send(server, dwEvent);
        }

        private void Send(HostMessageServer server, uint dwEvent)
        {
            Log.WriteDebug(LogMask, "Sending status report 0x{0:X} to {1}", dwEvent, server.ID);
            var rpc = new RpcClient(server, StatusReportRpcId);
            rpc.AddParam(dwEvent);
            rpc.AddParam(Status.Instance.Record.Data);
            rpc.AddParam(Settings.Instance.StationNameEvaluated);
            rpc.InvokeNoWait();
        }

        private InstanceLogger Log
        {
            get { return instanceLogger ?? (instanceLogger = new InstanceLogger(Debug.Log, this)); }
        }
    }

    /// <summary>
    /// The status reporting of a mobile host, chosen by Server.Init for it; it reports as the
    /// installed host does.
    /// </summary>
    public class StatRptMobile : StatRpt
    {
        private static StatRptMobile instance;
        private static readonly object instanceLock = new object();

        public static new StatRptMobile Instance
        {
            get
            {
                lock (instanceLock)
                    return instance ?? (instance = new StatRptMobile());
            }
        }
    }

    /// <summary>
    /// The message servers of the connections that gateways opened to this host.
    /// </summary>
    public class HostMessageServerManager
    {
        private static readonly HostMessageServerManager instance = new HostMessageServerManager();
        private readonly List<HostMessageServer> servers = new List<HostMessageServer>();

        public static HostMessageServerManager Instance
        {
            get { return instance; }
        }

        public HostMessageServer[] MessageServers
        {
            get { lock (servers) return servers.ToArray(); }
        }

        public void RegisterMessageServer(HostMessageServer server)
        {
            lock (servers)
                if (!servers.Contains(server))
                    servers.Add(server);
        }

        public void UnregisterMessageServer(HostMessageServer server)
        {
            lock (servers)
                servers.Remove(server);
        }

        /// <summary>
        /// A status change is reported to the gateways.
        /// </summary>
        public void onStatusChanged()
        {
            ConsoleManager.Instance.onStatusChanged();
            Server.StatusReport?.UpdateStatusReportInternal((uint)StatusReportEventFlags.statuschange);
        }

        /// <summary>
        /// When the gateway configs change, each connection checks that its gateway is still one
        /// of them.
        /// </summary>
        public void onSettingsChanged(int ID)
        {
            if (ID != (int)SettingsID.GatewayConfigs && ID != (int)SettingsID.ChangedAll)
                return;
            foreach (HostMessageServer server in MessageServers)
                server.ReEvaluateSecurityModel();
        }
    }

    /// <summary>
    /// The RPC methods that a gateway calls on a host message server.
    /// </summary>
    public static class HostRpcServer
    {
        public static void Init(RpcDirectory directory)
        {
            directory.Register("MarkAsGWSControlConnection", (s, a) => { ((HostMessageServer)s).MarkAsGWSControlConnection(); return 0; });
            directory.Register("MarkHostStatusProcessComplete", (s, a) =>
            {
                ((HostMessageServer)s).MarkHostStatusProcessComplete(Convert.ToBoolean(a[0]), Convert.ToInt32(a[1]), Convert.ToInt32(a[2]));
                return 0;
            });
            directory.Register("SetAppName", (s, a) => { ((HostMessageServer)s).SetAppName((string)a[0]); return 0; });
            directory.Register("ReEvaluateSecurityModel", (s, a) => { ((HostMessageServer)s).ReEvaluateSecurityModel(); return 0; });
            directory.Register("ClientApplicationDisconnected", (s, a) =>
            {
                ActiveUsers.Instance.ClientApplicationDisconnected((HostApplicationType)Convert.ToInt32(a[0]), (string)a[1], (string)a[2], (Guid)a[3], (string)a[4]);
                return 0;
            });
        }
    }
}
