// Stand-in for the native ProxySDKv10 host administration client object (ProxyHA). It reaches a
// host of a stand-in gateway of this process (ProxyGatewayServer, by the gateway's station
// specifier and the host's key) and reads and changes what that host keeps: its settings, status,
// reports, diagnostics and gateway configurations. Events are raised on the calling thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ProxySDKv10
{
    public interface IProxyHA
    {
        IProxyHostSettings settings { get; }
        IProxyHostSettings settingsForTerminalServices { get; }
        IProxyHostStatus status { get; }
        void connectToHostViaGateway(string gatewayProtocol, string gatewayStationSpecifier, string hostKey, string credentials, IProxyCertError certError);
        void disconnect();
        void terminateConnection();
        void beginSysInfoReport();
        IProxyHAHostReports getHostReports(HostReportType reportType);
        IProxyDiagnostics getHostDiagnostics();
        void enableChangeNotifications(HostNotification notifications, int interval, string filter, int enable);
        void testGatewayConnection(string gatewayProtocol, string gatewayStationSpecifier);
        void resendHostStatusToGateways();
    }

    public interface _ProxyHAEvents_Event
    {
        event _ProxyHAEvents_onConnectSucceededEventHandler onConnectSucceeded;
        event _ProxyHAEvents_onConnectProgressEventHandler onConnectProgress;
        event _ProxyHAEvents_onConnectFailedEventHandler onConnectFailed;
        event _ProxyHAEvents_onDisconnectEventHandler onDisconnect;
        event _ProxyHAEvents_onTestGatewayConnectionReportEventHandler onTestGatewayConnectionReport;
        event _ProxyHAEvents_onHostStatusReportProgressEventHandler onHostStatusReportProgress;
        event _ProxyHAEvents_onSettingsChangedEventHandler onSettingsChanged;
        event _ProxyHAEvents_onHostReportChangedEventHandler onHostReportChanged;
    }

    [ComImport, Guid("F63231E7-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyHAClass))]
    public interface ProxyHA : IProxyHA, _ProxyHAEvents_Event { }

    public class ProxyHAClass : ProxyHA
    {
        /// <summary>ERROR_NOT_FOUND: the gateway has no host with the key.</summary>
        public const int E_NO_HOST = unchecked((int)0x80070490);

        private ProxyGWHostClass m_Host;

        public event _ProxyHAEvents_onConnectSucceededEventHandler onConnectSucceeded;
        public event _ProxyHAEvents_onConnectProgressEventHandler onConnectProgress;
        public event _ProxyHAEvents_onConnectFailedEventHandler onConnectFailed;
        public event _ProxyHAEvents_onDisconnectEventHandler onDisconnect;
        public event _ProxyHAEvents_onTestGatewayConnectionReportEventHandler onTestGatewayConnectionReport;
        public event _ProxyHAEvents_onHostStatusReportProgressEventHandler onHostStatusReportProgress;
        public event _ProxyHAEvents_onSettingsChangedEventHandler onSettingsChanged;
        public event _ProxyHAEvents_onHostReportChangedEventHandler onHostReportChanged;

        /// <summary>The host this client is connected to; a call without one fails (E_UNEXPECTED).</summary>
        public ProxyGWHostClass Host
        {
            get { return m_Host ?? throw new COMException("Not connected to a host.", unchecked((int)0x8000FFFF)); }
        }

        /// <summary>The credentials of the last connect.</summary>
        public string LastCredentials { get; private set; }

        /// <summary>What this client asked of the host that has no other effect here.</summary>
        public List<string> Calls { get; } = new List<string>();

        public IProxyHostSettings settings => Host.Settings;
        public IProxyHostSettings settingsForTerminalServices => Host.TerminalServicesSettings;
        public IProxyHostStatus status => Host.Status;

        public void connectToHostViaGateway(string gatewayProtocol, string gatewayStationSpecifier, string hostKey, string credentials, IProxyCertError certError)
        {
            LastCredentials = credentials;
            onConnectProgress?.Invoke(0);
            ProxyGatewayServer server;
            if (!ProxyGatewayServer.Servers.TryGetValue(gatewayStationSpecifier ?? "", out server))
            {
                onConnectFailed?.Invoke(ProxyGWClass.E_NO_GATEWAY);
                return;
            }
            m_Host = server.Hosts.FirstOrDefault(h => ProxyCollection.Same(h.key, hostKey));
            if (m_Host == null)
            {
                onConnectFailed?.Invoke(E_NO_HOST);
                return;
            }
            onConnectSucceeded?.Invoke();
        }

        public void disconnect()
        {
            m_Host = null;
            onDisconnect?.Invoke(0);
        }

        public void terminateConnection() => Calls.Add("terminateConnection");
        public void resendHostStatusToGateways() => Calls.Add("resendHostStatusToGateways");
        public void enableChangeNotifications(HostNotification notifications, int interval, string filter, int enable) => Calls.Add("enableChangeNotifications " + notifications);

        public void beginSysInfoReport()
        {
            var report = new ProxyReportClass(Host.Reports, HostReportType.hostreportSysInfo, ProxyReportClass.SystemInformation("Host " + Host.key));
            Host.Reports.Add(report);
            onHostReportChanged?.Invoke(HostReportProperty.hostreportAdded, report);
        }

        public IProxyHAHostReports getHostReports(HostReportType reportType) =>
            new ProxyCollection<ProxyReportClass>(Host.Reports.Where(r => r.reportType == reportType), r => r.filename);

        public IProxyDiagnostics getHostDiagnostics() => new ProxyCollection<ProxyDiagnosticClass>(Host.Diagnostics, d => d.key);

        /// <summary>Reports whether a gateway of this process has the specifier.</summary>
        public void testGatewayConnection(string gatewayProtocol, string gatewayStationSpecifier)
        {
            int hr = ProxyGatewayServer.Servers.ContainsKey(gatewayStationSpecifier ?? "") ? 0 : ProxyGWClass.E_NO_GATEWAY;
            onTestGatewayConnectionReport?.Invoke(gatewayProtocol, gatewayStationSpecifier, hr, null);
        }
    }

    public class ProxyHostStatusClass : IProxyHostStatus2
    {
        public HostState runState { get; set; }
        public IProxyVersion hostVersion { get; set; } = new ProxyVersionClass(new Version(0, 0, 0));
        public string version { get; set; }
        public int transience { get; set; }
        public int sessionID { get; set; }
        public string connectAddress { get; set; }
        public string connectName { get; set; }
        public uint hostCaps { get; set; }
        public string stationNameEvaluated { get; set; }
    }

    /// <summary>A host's gateway configuration; deleting it removes it from the host's list.</summary>
    public class ProxyGatewayConfigClass : IProxyGatewayConfig2
    {
        private readonly List<ProxyGatewayConfigClass> m_List;

        public ProxyGatewayConfigClass(List<ProxyGatewayConfigClass> list)
        {
            m_List = list;
        }

        public string gatewayKey { get; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string gatewayGUID { get; set; }
        public string gatewayDisplayName { get; set; }
        public string gatewayNetworkAddress { get; set; }
        public string gatewayAuthenticatedIdentity { get; set; }
        public string gatewayStatusReportingProtocol { get; set; }
        public string gatewaySharedSecret { get; set; }
        public string gatewayStationSpecifier { get; set; }
        public string gatewayProtocol { get; set; }
        public GatewayConfigControlMode gatewayControlMode { get; set; }
        public GatewayConfigSecurityModel gatewaySecurityModel { get; set; }
        public int gatewayOrdinal { get; set; }
        public int gatewayIsConnectionActive { get; set; }
        public int gatewayIsControlConnection { get; set; }
        public int gatewayIsDuplicate { get; set; }
        public int gatewayWasControlConnection { get; set; }
        public int gatewayLastStatus { get; set; }
        public object gatewayLastConnect { get; set; } = DateTime.MinValue;
        public object gatewayLastUpdate { get; set; } = DateTime.MinValue;
        public IProxyCertError gatewayCertError { get; set; }
        public void deleteGatewayConfig() => m_List.Remove(this);
    }

    /// <summary>A host's settings as the host keeps them, with what it supports and what is locked.</summary>
    public class ProxyHostSettingsClass : IProxyHostSettings4
    {
        public ProxySettingFlags<SupportedSettings> Supported { get; } = new ProxySettingFlags<SupportedSettings>();
        public int this[SupportedSettings setting] => Supported[setting];
        public ProxySettingFlags<LockedSettings> isSettingLocked { get; } = new ProxySettingFlags<LockedSettings>();
        public string workstationID { get; set; }
        public string stationName { get; set; }
        public WindowAppearance idleAppearance { get; set; }
        public WindowAppearance connectedAppearance { get; set; }
        public int beepOnConnect { get; set; }
        public int beepEvery { get; set; }
        public HostNotificationFlags hostNotifications { get; set; }
        public int showBugPanel { get; set; }
        public int useWindowsSecurity { get; set; }
        public string Password { get; private set; }
        public string AdminPassword { get; private set; }
        public int isPasswordSet => string.IsNullOrEmpty(Password) ? 0 : 1;
        public int isAdminPasswordSet => string.IsNullOrEmpty(AdminPassword) ? 0 : 1;
        public string password { set { Password = value; } }
        public string adminPassword { set { AdminPassword = value; } }
        public RequireAdminPassword adminPasswordRequired { get; set; }
        public int allowRemoteAdmin { get; set; }
        public SuppressKeys keySuppression { get; set; }
        public HostScreenBlanking screenBlanking { get; set; }
        public int lockWorkstationOnDisconnect { get; set; }
        public int sensitiveToLockScreen { get; set; }
        public int reboot { get; set; }
        public int logoutOnDisconnect { get; set; }
        public HostAccess access { get; set; }
        public object accessTimes { get; set; }
        public HostPermission permission { get; set; }
        public int grantTime { get; set; }
        public int requestTime { get; set; }
        public int lockWorkstationOnDefault { get; set; }
        public int accessControlPanel { get; set; }
        public HostServicesEnabledEnum hostServicesAllowed { get; set; }
        public HostServicesEnabledEnum hostServicesEnabled { get; set; }
        public ManageVisualEffectsMode manageVisualEffects { get; set; }
        public VisualEffectsFlags visualEffects { get; set; }
        public List<ProxyProtocolDescriptorClass> Protocols { get; } = new List<ProxyProtocolDescriptorClass>();
        public IEnumerable getProtocols() => Protocols.ToList();
        public int useEncryption { get; set; }
        public string supportedCiphers { get; set; }
        public string preferredCiphers { get; set; }
        public int connectByGateway { get; set; }
        public int configByGateway { get; set; }
        public int preferUserMode { get; set; }
        public IProxyUserModeProfile currentUserModeProfile { get; set; }
        public List<ProxyUserModeProfileClass> UserModeProfiles { get; } = new List<ProxyUserModeProfileClass>();
        public IProxyUserModeProfiles getUserModeProfiles() => new ProxyCollection<ProxyUserModeProfileClass>(UserModeProfiles, p => p.profileKey);
        public int allowKernelMode { get; set; }
        public int attachAtStartup { get; set; }
        public int kernelmodeWaitTimeoutMS { get; set; }
        public int kernelmodeRingBufferSizeKB { get; set; }
        public int citrixDesktopOnly { get; set; }
        public IProxyNamedValuesEdit extensiontags { get; } = new ProxyNamedValuesClass();
        public IProxyLicenseSummary licenseSummary { get; } = new ProxyLicenseSummaryClass();
        public IProxySecurity settingsSecurity { get; } = new ProxySecurityClass();
        public IProxySecurity serviceSecurity { get; } = new ProxySecurityClass();
        public IProxySecurity adminSecurity { get; } = new ProxySecurityClass();
        public IProxySecurity tsUsers { get; } = new ProxySecurityClass();
        public List<ProxyGatewayConfigClass> GatewayConfigs { get; } = new List<ProxyGatewayConfigClass>();
        public IProxyGatewayConfigs getGatewayConfigs() => new ProxyCollection<ProxyGatewayConfigClass>(GatewayConfigs, c => c.gatewayKey);

        public IProxyGatewayConfig addGatewayConfig(string protocol, string stationSpecifier, GatewayConfigControlMode controlMode, int ordinal, int flags)
        {
            var config = new ProxyGatewayConfigClass(GatewayConfigs) { gatewayProtocol = protocol, gatewayStationSpecifier = stationSpecifier, gatewayControlMode = controlMode, gatewayOrdinal = ordinal };
            GatewayConfigs.Add(config);
            return config;
        }

        public HostConsoleWatermarkFlags hostConsoleWatermark { get; set; }
        public string hostPIN { get; set; }
        public int hostWatermarkSize { get; set; }
        public HostConsoleWatermarkLocation hostWatermarkLocation { get; set; }
        public string hostBlankScreenMessage { get; set; }
        public int hostBlankScreenBackground { get; set; }
    }
}
