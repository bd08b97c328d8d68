// Stand-in for the native ProxySDKv10 gateway client object (ProxyGW). This machine has no
// gateway service: the object reports this machine's workstation id, and it connects to a
// ProxyGatewayServer of this process (the stand-in gateway, found by its station specifier), whose
// groups, hosts, live sessions, recordings, reports and settings it reads and changes. Events are
// raised on the calling thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ProxySDKv10
{
    public interface IProxyGW
    {
        /// <summary>
        /// Two type characters followed by the workstation GUID.
        /// </summary>
        string workstationID { get; }

        string networkDisplayName { get; set; }
        IDictionary<int, string> networkProtocolInfoStrings { get; }
        IProxyGWSettings settings { get; }
        void connectToGatewayByName(string protocol, string gatewaySpecifier, string credentials, IProxyCertError certError);
        IProxyGWGroups getAllGroups();
        IProxyGWHost lookupHost(string hostKey);
        IProxyGWSession lookupSession(string sessionKey);
        IActiveGWHosts getActiveHosts();
        IActiveGWClients getActiveClients();
        IActiveGWMasters getActiveMasters();
        IActiveGWHostCtrlConnections getActiveHostCtrlConnections();
        IActiveGWRecordings getActiveRecordings();
        IProxyGWActiveRecording beginRecording(string hostKey, double relativeStopTime, object reserved, int flags, string extensionTag);
        void beginSysInfoReport();
        IActiveGWGatewayReports getGatewayReports(GatewayReportType reportType);
        void InvalidateMaxAccess(ProxySecurityType securityType, string objectId);
    }

    public interface _ProxyGWEvents_Event
    {
        event _ProxyGWEvents_onConnectSucceededEventHandler onConnectSucceeded;
        event _ProxyGWEvents_onConnectProgressEventHandler onConnectProgress;
        event _ProxyGWEvents_onConnectFailedEventHandler onConnectFailed;
        event _ProxyGWEvents_onDisconnectEventHandler onDisconnect;
        event _ProxyGWEvents_onGroupDataChangedEventHandler onGroupDataChanged;
        event _ProxyGWEvents_onRecordingDataChangedEventHandler onRecordingDataChanged;
        event _ProxyGWEvents_onSettingsDataChangedEventHandler onSettingsDataChanged;
        event _ProxyGWEvents_onGatewayReportDataChangedEventHandler onGatewayReportDataChanged;
        event _ProxyGWEvents_onLicenseDataChangedEventHandler onLicenseDataChanged;
    }

    [ComImport, Guid("0D3E2F4A-5B6C-4D7E-8F90-A1B2C3D4E5F6"), CoClass(typeof(ProxyGWClass))]
    public interface ProxyGW : IProxyGW, _ProxyGWEvents_Event { }

    public class ProxyGWClass : ProxyGW
    {
        /// <summary>RPC_S_SERVER_UNAVAILABLE: no gateway of this process has the specifier.</summary>
        public const int E_NO_GATEWAY = unchecked((int)0x800706BA);

        private ProxyGatewayServer m_Server;

        public string workstationID
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    return "W:" + new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString("B").ToUpperInvariant();
                }
            }
        }

        public string networkDisplayName { get; set; }
        public IDictionary<int, string> networkProtocolInfoStrings { get; } = new Dictionary<int, string>();

        public event _ProxyGWEvents_onConnectSucceededEventHandler onConnectSucceeded;
        public event _ProxyGWEvents_onConnectProgressEventHandler onConnectProgress;
        public event _ProxyGWEvents_onConnectFailedEventHandler onConnectFailed;
        public event _ProxyGWEvents_onDisconnectEventHandler onDisconnect;
        public event _ProxyGWEvents_onGroupDataChangedEventHandler onGroupDataChanged;
        public event _ProxyGWEvents_onRecordingDataChangedEventHandler onRecordingDataChanged;
        public event _ProxyGWEvents_onSettingsDataChangedEventHandler onSettingsDataChanged;
        public event _ProxyGWEvents_onGatewayReportDataChangedEventHandler onGatewayReportDataChanged;
        public event _ProxyGWEvents_onLicenseDataChangedEventHandler onLicenseDataChanged;

        /// <summary>The gateway this client is connected to; a call without one fails (E_UNEXPECTED).</summary>
        public ProxyGatewayServer Server
        {
            get { return m_Server ?? throw new COMException("Not connected to a gateway.", unchecked((int)0x8000FFFF)); }
        }

        /// <summary>The protocol, specifier and credentials of the last connect.</summary>
        public string[] LastConnect { get; private set; }

        public void connectToGatewayByName(string protocol, string gatewaySpecifier, string credentials, IProxyCertError certError)
        {
            LastConnect = new[] { protocol, gatewaySpecifier, credentials };
            onConnectProgress?.Invoke(0);
            ProxyGatewayServer server;
            if (!ProxyGatewayServer.Servers.TryGetValue(gatewaySpecifier ?? "", out server))
            {
                onConnectFailed?.Invoke(E_NO_GATEWAY);
                return;
            }
            m_Server = server;
            server.Clients.Add(this);
            onConnectSucceeded?.Invoke();
        }

        /// <summary>Ends the connection as the gateway does when it drops a client.</summary>
        public void Disconnect(int hr)
        {
            m_Server?.Clients.Remove(this);
            m_Server = null;
            onDisconnect?.Invoke(hr);
        }

        internal void RaiseGroupDataChanged(GroupProperty flags, IProxyGWGroup group) => onGroupDataChanged?.Invoke(flags, group);
        internal void RaiseRecordingDataChanged(ActiveRecordingProperty flags, IProxyGWActiveRecording recording) => onRecordingDataChanged?.Invoke(flags, recording);
        internal void RaiseSettingsDataChanged(SettingsProperty flags, IProxyGWSettings settings) => onSettingsDataChanged?.Invoke(flags, settings);
        internal void RaiseGatewayReportDataChanged(GatewayReportProperty flags, IProxyGWGatewayReport report) => onGatewayReportDataChanged?.Invoke(flags, report);
        internal void RaiseLicenseDataChanged(LicenseProperty flags, IProxyLicense license) => onLicenseDataChanged?.Invoke(flags, license);

        public IProxyGWSettings settings => Server.Settings;
        public IProxyGWGroups getAllGroups() => new ProxyCollection<ProxyGWGroupClass>(Server.Groups, g => g.groupID);
        public IProxyGWHost lookupHost(string hostKey) => Server.Hosts.FirstOrDefault(h => ProxyCollection.Same(h.key, hostKey));
        public IProxyGWSession lookupSession(string sessionKey) => Server.Sessions.FirstOrDefault(s => ProxyCollection.Same(s.key, sessionKey));
        public IActiveGWHosts getActiveHosts() => new ProxyCollection<ProxyGWActiveItemClass>(Server.ActiveHosts, a => a.key);
        public IActiveGWClients getActiveClients() => new ProxyCollection<ProxyGWActiveItemClass>(Server.ActiveClients, a => a.key);
        public IActiveGWMasters getActiveMasters() => new ProxyCollection<ProxyGWActiveItemClass>(Server.ActiveMasters, a => a.key);
        public IActiveGWHostCtrlConnections getActiveHostCtrlConnections() => new ProxyCollection<ProxyGWActiveItemClass>(Server.HostCtrlConnections, a => a.key);
        public IActiveGWRecordings getActiveRecordings() => new ProxyCollection<ProxyGWActiveRecordingClass>(Server.Recordings, r => r.key);
        public IActiveGWGatewayReports getGatewayReports(GatewayReportType reportType) =>
            new ProxyCollection<ProxyReportClass>(Server.Reports.Where(r => (int)r.reportType == (int)reportType), r => r.filename);

        /// <summary>Starts recording a host of the gateway until the given number of seconds.</summary>
        public IProxyGWActiveRecording beginRecording(string hostKey, double relativeStopTime, object reserved, int flags, string extensionTag)
        {
            if (lookupHost(hostKey) == null)
            {
                throw new COMException("Unknown host: " + hostKey, unchecked((int)0x80070490));
            }
            var recording = new ProxyGWActiveRecordingClass(Server, hostKey, extensionTag) { relativeStopTime = relativeStopTime };
            Server.Recordings.Add(recording);
            return recording;
        }

        public void beginSysInfoReport()
        {
            var report = new ProxyReportClass(Server.Reports, HostReportType.hostreportSysInfo, ProxyReportClass.SystemInformation("Gateway " + Server.StationSpecifier));
            Server.Reports.Add(report);
            Server.Raise(c => c.RaiseGatewayReportDataChanged(GatewayReportProperty.gatewayreportpropAdded, report));
        }

        public void InvalidateMaxAccess(ProxySecurityType securityType, string objectId) => Server.Calls.Add("InvalidateMaxAccess " + securityType + " " + objectId);
    }

    /// <summary>
    /// The stand-in gateway: what a gateway server holds for its clients, kept in this process
    /// under its station specifier. It starts empty; whoever plays the gateway's part (an example,
    /// a test) adds its groups, hosts, sessions, rights and settings, and the clients change them.
    /// Calls that only command other machines are kept in Calls.
    /// </summary>
    public class ProxyGatewayServer
    {
        public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, ProxyGatewayServer> Servers = new System.Collections.Concurrent.ConcurrentDictionary<string, ProxyGatewayServer>(StringComparer.OrdinalIgnoreCase);

        public ProxyGatewayServer(string stationSpecifier)
        {
            StationSpecifier = stationSpecifier;
            Servers[stationSpecifier] = this;
        }

        public string StationSpecifier { get; }
        public ProxyGWSettingsClass Settings { get; } = new ProxyGWSettingsClass();
        public List<ProxyGWGroupClass> Groups { get; } = new List<ProxyGWGroupClass>();
        public List<ProxyGWHostClass> Hosts { get; } = new List<ProxyGWHostClass>();
        public List<ProxyGWSessionClass> Sessions { get; } = new List<ProxyGWSessionClass>();
        public List<ProxyGWActiveItemClass> ActiveHosts { get; } = new List<ProxyGWActiveItemClass>();
        public List<ProxyGWActiveItemClass> ActiveClients { get; } = new List<ProxyGWActiveItemClass>();
        public List<ProxyGWActiveItemClass> ActiveMasters { get; } = new List<ProxyGWActiveItemClass>();
        public List<ProxyGWActiveItemClass> HostCtrlConnections { get; } = new List<ProxyGWActiveItemClass>();
        public List<ProxyGWActiveRecordingClass> Recordings { get; } = new List<ProxyGWActiveRecordingClass>();
        public List<ProxyReportClass> Reports { get; } = new List<ProxyReportClass>();
        public List<string> Calls { get; } = new List<string>();
        public List<ProxyGWClass> Clients { get; } = new List<ProxyGWClass>();

        public void Raise(Action<ProxyGWClass> raise)
        {
            foreach (ProxyGWClass client in Clients.ToList())
            {
                raise(client);
            }
        }

        /// <summary>Adds a group under a parent (none for a top group) and tells the clients.</summary>
        public ProxyGWGroupClass AddGroup(ProxyGWGroupClass parent, string name, string description, GroupType type)
        {
            var group = new ProxyGWGroupClass(this, parent, name, description, type);
            Groups.Add(group);
            Raise(c => c.RaiseGroupDataChanged(GroupProperty.grouppropAdded, group));
            return group;
        }

        /// <summary>Adds a host that reports to this gateway.</summary>
        public ProxyGWHostClass AddHost(string key, int transience = 0)
        {
            var host = new ProxyGWHostClass(this, key, transience);
            Hosts.Add(host);
            return host;
        }

        public ProxyGWGroupClass FindGroup(string groupId)
        {
            Guid id;
            return Guid.TryParse(groupId, out id) ? Groups.FirstOrDefault(g => Guid.Parse(g.groupID) == id) : null;
        }
    }

    /// <summary>A group of the stand-in gateway: its name, type, parent, member hosts and rights.</summary>
    public class ProxyGWGroupClass : IProxyGWGroup3
    {
        private readonly ProxyGatewayServer m_Server;
        private string m_Name;

        public ProxyGWGroupClass(ProxyGatewayServer server, ProxyGWGroupClass parent, string name, string description, GroupType type)
        {
            m_Server = server;
            Parent = parent;
            m_Name = name;
            this.description = description;
            GroupType = type;
        }

        public string groupID { get; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string description { get; set; }
        public GroupType GroupType { get; set; }
        public ProxyGWGroupClass Parent { get; private set; }
        public List<string> HostKeys { get; } = new List<string>();
        public IProxySecurity_v9 groupSecurity { get; } = new ProxySecurityClass();
        public IProxySecurity_v9 sessionSecurity { get; } = new ProxySecurityClass();
        public IProxySecurity_v9 hostSecurity { get; } = new ProxySecurityClass();

        public string groupName
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                m_Server.Raise(c => c.RaiseGroupDataChanged(GroupProperty.grouppropName, this));
            }
        }

        public void addHost(IProxyGWHost pHost)
        {
            if (!HostKeys.Contains(pHost.key))
            {
                HostKeys.Add(pHost.key);
            }
        }

        public void removeHost(IProxyGWHost pHost) => HostKeys.Remove(pHost.key);

        public IProxyGWGroup addGroup(string bstrGroupName, string bstrDescription, GroupType eType) => m_Server.AddGroup(this, bstrGroupName, bstrDescription, eType);

        /// <summary>Deletes the group with its subgroups.</summary>
        public void deleteGroup()
        {
            foreach (ProxyGWGroupClass child in m_Server.Groups.Where(g => g.Parent == this).ToList())
            {
                child.deleteGroup();
            }
            m_Server.Groups.Remove(this);
            m_Server.Raise(c => c.RaiseGroupDataChanged(GroupProperty.grouppropDeleted, this));
        }

        public void reparentGroup(IProxyGWGroup pNewParentGroup)
        {
            Parent = m_Server.FindGroup(pNewParentGroup.groupID);
            m_Server.Raise(c => c.RaiseGroupDataChanged(GroupProperty.groupPropParent, this));
        }
    }

    /// <summary>
    /// A host that reports to the stand-in gateway: the gateway's view of it and what a host
    /// administration client (ProxyHA) reaches on it through the gateway.
    /// </summary>
    public class ProxyGWHostClass : IProxyGWHost2
    {
        private readonly ProxyGatewayServer m_Server;

        public ProxyGWHostClass(ProxyGatewayServer server, string key, int transience)
        {
            m_Server = server;
            this.key = key;
            this.transience = transience;
        }

        public string key { get; }
        public int isManaged { get; set; }
        public int transience { get; }
        public ProxyHostSettingsClass Settings { get; } = new ProxyHostSettingsClass();
        public ProxyHostSettingsClass TerminalServicesSettings { get; } = new ProxyHostSettingsClass();
        public ProxyHostStatusClass Status { get; } = new ProxyHostStatusClass();
        public List<ProxyReportClass> Reports { get; } = new List<ProxyReportClass>();
        public List<ProxyDiagnosticClass> Diagnostics { get; } = new List<ProxyDiagnosticClass>();

        public void deleteHost()
        {
            m_Server.Hosts.Remove(this);
            m_Server.Groups.ForEach(g => g.HostKeys.Remove(key));
        }

        public void moveHost(string bstrFromGroupID, string bstrToGroupID)
        {
            m_Server.FindGroup(bstrFromGroupID).removeHost(this);
            m_Server.FindGroup(bstrToGroupID).addHost(this);
        }

        public void sendWOLSignal() => m_Server.Calls.Add("sendWOLSignal " + key);
        public void updateHostStatus() => m_Server.Calls.Add("updateHostStatus " + key);
        public void stopHostInstance() => m_Server.Calls.Add("stopHostInstance " + key);
    }

    /// <summary>A recorded session kept by the stand-in gateway.</summary>
    public class ProxyGWSessionClass : IProxyGWSession
    {
        private readonly ProxyGatewayServer m_Server;

        public ProxyGWSessionClass(ProxyGatewayServer server, string key, string workstationID)
        {
            m_Server = server;
            this.key = key;
            WorkstationID = workstationID;
        }

        public string key { get; }
        public string WorkstationID { get; }
        public void deleteSession() => m_Server.Sessions.Remove(this);
    }

    /// <summary>
    /// A live connection at the stand-in gateway: an active host, a client, a master or a host's
    /// control connection; ending it removes it from its list.
    /// </summary>
    public class ProxyGWActiveItemClass : IProxyGWActiveHost, IProxyGWActiveClient, IProxyGWActiveMaster, IProxyGWHostCtrlConnection
    {
        private readonly List<ProxyGWActiveItemClass> m_List;

        public ProxyGWActiveItemClass(List<ProxyGWActiveItemClass> list, string key, string workstationID = null)
        {
            m_List = list;
            this.key = key;
            this.workstationID = workstationID;
            list.Add(this);
        }

        public string key { get; }
        public string workstationID { get; }
        public int hasInputControl { get; private set; }
        public void takeInputControl(int take) => hasInputControl = take;
        public void releaseInputControl() => hasInputControl = 0;
        public void disconnectHost() => m_List.Remove(this);
        public void disconnectClient() => m_List.Remove(this);
    }

    /// <summary>A recording in progress; ending it keeps it as a recorded session.</summary>
    public class ProxyGWActiveRecordingClass : IProxyGWActiveRecording, IProxyGWRecordingMetadata
    {
        private readonly ProxyGatewayServer m_Server;

        public ProxyGWActiveRecordingClass(ProxyGatewayServer server, string workstationID, string extensionTag)
        {
            m_Server = server;
            recordedSessionWorkstationID = workstationID;
            ExtensionTag = extensionTag;
        }

        public string key { get; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public int status { get; set; }
        public double relativeStopTime { get; set; }
        public string ExtensionTag { get; }
        public string recordedSessionWorkstationID { get; }
        public IProxyGWRecordingMetadata metadata => this;

        public void endRecording()
        {
            m_Server.Recordings.Remove(this);
            m_Server.Sessions.Add(new ProxyGWSessionClass(m_Server, key, recordedSessionWorkstationID));
        }

        /// <summary>Sets the recording's status and tells the clients, as the gateway does when a recording fails.</summary>
        public void SetStatus(int hr)
        {
            status = hr;
            m_Server.Raise(c => c.RaiseRecordingDataChanged(ActiveRecordingProperty.activerecordingpropStatus, this));
        }
    }
}
