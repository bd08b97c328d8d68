// Stand-ins for the native ProxySDKv10 objects that the gateway and host clients hand out and that
// callers create: settings, rights, licence summaries, reports, certificates, user accounts and the
// collections of the type library. They keep what is set and give it back. The licence summary
// holds no licence: every capability query answers 0 and a key is always refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace ProxySDKv10
{
    public static class ProxyCollection
    {
        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A snapshot of the stand-in's objects, as the type library's collections hand them out: by
    /// enumeration, or by index (a number) or key (a string) through Item.
    /// </summary>
    public class ProxyCollection<T> : List<T>, IActiveSummaryLicenses, IActiveGWHosts, IActiveGWClients, IActiveGWMasters,
        IActiveGWHostCtrlConnections, IActiveGWRecordings, IActiveGWGatewayReports, IProxyHAHostReports, IProxyAccessRights,
        IProxyDiagnostics, IProxyUserModeProfiles, IProxyGWGroups, IProxyGWPollSchedules, IProxyGWHostGroupingRules,
        IProxyGatewayConfigs, IProxyGWSubscriptions
    {
        private readonly Func<T, string> m_Key;

        public ProxyCollection(IEnumerable<T> items, Func<T, string> key = null) : base(items)
        {
            m_Key = key;
        }

        private object Find(object index)
        {
            if (index is int)
            {
                return this[(int)index];
            }
            return this.FirstOrDefault(item => ProxyCollection.Same(m_Key(item), Convert.ToString(index)));
        }

        IEnumerator IProxyAccessRights.GetEnumerator() => GetEnumerator();
        IEnumerator IProxyDiagnostics.GetEnumerator() => GetEnumerator();
        IEnumerator IProxyUserModeProfiles.GetEnumerator() => GetEnumerator();
        IEnumerator IProxyGWGroups.GetEnumerator() => GetEnumerator();
        IEnumerator IProxyGWPollSchedules.GetEnumerator() => GetEnumerator();
        IEnumerator IProxyGWHostGroupingRules.GetEnumerator() => GetEnumerator();
        IProxyGWActiveHost IActiveGWHosts.Item(object varIndex) => (IProxyGWActiveHost)Find(varIndex);
        IProxyDiagnostic IProxyDiagnostics.Item(object varIndex) => (IProxyDiagnostic)Find(varIndex);
        IProxyUserModeProfile IProxyUserModeProfiles.Item(object varIndex) => (IProxyUserModeProfile)Find(varIndex);
        IProxyGWGroup IProxyGWGroups.Item(object varIndex) => (IProxyGWGroup)Find(varIndex);
        IProxyGWPollSchedule IProxyGWPollSchedules.Item(object varIndex) => (IProxyGWPollSchedule)Find(varIndex);
        IProxyGWHostGroupingRule IProxyGWHostGroupingRules.Item(object varIndex) => (IProxyGWHostGroupingRule)Find(varIndex);
        IProxyGatewayConfig IProxyGatewayConfigs.Item(object varIndex) => (IProxyGatewayConfig)Find(varIndex);
        IProxyGWSubscription2 IProxyGWSubscriptions.Item(object varIndex) => (IProxyGWSubscription2)Find(varIndex);
        int IProxyGWSubscriptions.isItem(object varIndex) => Find(varIndex) != null ? 1 : 0;
        string IProxyGWSubscriptions.subscriptionName => null;
    }

    /// <summary>Values kept per enum key, 0 for a key never set.</summary>
    public class ProxySettingFlags<TKey>
    {
        private readonly Dictionary<TKey, int> m_Values = new Dictionary<TKey, int>();

        public int this[TKey key]
        {
            get { int value; return m_Values.TryGetValue(key, out value) ? value : 0; }
            set { m_Values[key] = value; }
        }
    }

    public class ProxyAccessRightClass : IProxyAccessRight
    {
        public ProxyAccessRightClass(string name, int bitmask, ProxyAccessRightType rightType)
        {
            this.name = name;
            this.bitmask = bitmask;
            this.rightType = rightType;
        }

        public string name { get; }
        public int bitmask { get; }
        public ProxyAccessRightType rightType { get; }
    }

    /// <summary>A security object: the caller's maximum access and the rights it defines.</summary>
    public class ProxySecurityClass : IProxySecurity_v9
    {
        public int maxAccess { get; set; }
        public List<ProxyAccessRightClass> Rights { get; } = new List<ProxyAccessRightClass>();
        public IProxyAccessRights GetProxyAccessRights() => new ProxyCollection<ProxyAccessRightClass>(Rights);
    }

    public class ProxyVersionClass : IProxyVersion
    {
        public ProxyVersionClass(Version version)
        {
            major = version.Major;
            minor = version.Minor;
            buildNo = version.Build;
            this.version = version.ToString();
        }

        public int major { get; }
        public int minor { get; }
        public int buildNo { get; }
        public string version { get; }
    }

    /// <summary>The licence summary of a gateway or host without a licence; adding a key is refused.</summary>
    public class ProxyLicenseSummaryClass : IProxyLicenseSummary
    {
        /// <summary>The HRESULT of a refused key (E_INVALIDARG).</summary>
        public const int E_LICENSE_REFUSED = unchecked((int)0x80070057);

        public int isLicenseValid => 0;
        public int isTrialLicense => 0;
        public object trialExpiration => null;
        public string trialInfo => string.Empty;
        public int isFIPSMode => 0;
        public int checkCapability(int lType) => 0;
        public void addLicense(string license) => throw new COMException("The licence key is not valid.", E_LICENSE_REFUSED);
        public IActiveSummaryLicenses getLicenses() => new ProxyCollection<IProxyLicense>(new IProxyLicense[0]);
    }

    public class ProxyUserModeProfileClass : IProxyUserModeProfile
    {
        public string profileKey { get; set; }
        public string description { get; set; }
        public UserModeImageType imageType { get; set; }
        public int imageQuality { get; set; }
        public int fgPollingFrequency { get; set; }
        public int bgPollingFrequency { get; set; }
        public int captureFrequency { get; set; }
        public int bandwidthLimit { get; set; }
    }

    public class ProxyProtocolDescriptorClass : IProxyProtocolDescriptor
    {
        public ProxyProtocolDescriptorClass(string protocolName, int port)
        {
            this.protocolName = protocolName;
            this.port = port;
            actualPort = port;
            startupPort = port;
        }

        public string protocolName { get; }
        public int port { get; set; }
        public int actualPort { get; set; }
        public int startupPort { get; set; }
        public int isEnabled { get; set; }
        public string primaryAddress { get; set; }
        public string fullAddress { get; set; }
        public int status { get; set; }
        public int serverAccessMode { get; set; }
        public string serverRestrictions { get; set; }
        public int serverAccessModeHost { get; set; }
        public string serverRestrictionsHost { get; set; }
        public string listenerAddressBindings { get; set; }
    }

    public class ProxyGWScheduleClass : IProxyGWSchedule
    {
        public string months { get; set; }
        public string daysofmonth { get; set; }
        public string daysofweek { get; set; }
        public string hours { get; set; }
        public string minutes { get; set; }
    }

    /// <summary>A polling schedule; polling now marks it running at its address.</summary>
    public class ProxyGWPollScheduleClass : IProxyGWPollSchedule
    {
        private readonly List<ProxyGWPollScheduleClass> m_List;

        public ProxyGWPollScheduleClass(List<ProxyGWPollScheduleClass> list)
        {
            m_List = list;
        }

        public string key { get; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string protocol { get; set; }
        public string address { get; set; }
        public IProxyGWSchedule schedule { get; } = new ProxyGWScheduleClass();
        public int running { get; private set; }
        public string runningAddress { get; private set; }
        public void deleteSchedule() => m_List.Remove(this);

        public void pollNow()
        {
            running = 1;
            runningAddress = address;
        }
    }

    public class ProxyGWHostGroupingRuleClass : IProxyGWHostGroupingRule
    {
        private readonly List<ProxyGWHostGroupingRuleClass> m_List;

        public ProxyGWHostGroupingRuleClass(List<ProxyGWHostGroupingRuleClass> list)
        {
            m_List = list;
        }

        public string key { get; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public HostGroupingRuleType ruleType { get; set; }
        public string content { get; set; }
        public string group { get; set; }
        public void deleteRule() => m_List.Remove(this);
    }

    [ComImport, Guid("F63231E5-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyEncodedCertClass))]
    public interface ProxyEncodedCert : IProxyEncodedCert { }

    public class ProxyEncodedCertClass : ProxyEncodedCert
    {
        public int encoding { get; set; }
        public byte[] data { get; set; }
        public byte[] thumbprint { get; set; }
        public string name { get; set; }
    }

    [ComImport, Guid("F63231E4-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyCertErrorClass))]
    public interface ProxyCertError : IProxyCertError { }

    public class ProxyCertErrorClass : ProxyCertError
    {
        public IProxyEncodedCert cert { get; set; }
        public int error { get; set; }
        public CertErrorAction action { get; set; }
    }

    /// <summary>The texts of HRESULTs, handed on to the system's error messages.</summary>
    [ComImport, Guid("F63231E3-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyErrorInfoClass))]
    public interface ProxyErrorInfo : IProxyErrorInfo { }

    [Guid("F63231E2-2910-11E2-A0AC-005056C00008")]
    public class ProxyErrorInfoClass : ProxyErrorInfo
    {
        public string MessageForID(uint id)
        {
            int code = (id & 0xFFFF0000) == 0x80070000 ? (int)(id & 0xFFFF) : (int)id;
            return new Win32Exception(code).Message;
        }
    }

    public class ProxyUserAccountClass : IProxyUserAccount
    {
        public string accountName { get; set; }
        public string accountID { get; set; }
        public string accountAuthority { get; set; }
        public ProxyAccountType accountType { get; set; }
        public string emailAddress { get; set; }
        public string displayName { get; set; }
    }

    [ComImport, Guid("F63231E6-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyUserAccountsClass))]
    public interface ProxyUserAccounts : IProxyUserAccounts { }

    public class ProxyUserAccountsClass : List<ProxyUserAccountClass>, ProxyUserAccounts
    {
        public void addItemByName(string accountName, string accountID, string accountAuthority, ProxyAccountType accountType, string emailAddress, string displayName)
        {
            Add(new ProxyUserAccountClass { accountName = accountName, accountID = accountID, accountAuthority = accountAuthority, accountType = accountType, emailAddress = emailAddress, displayName = displayName });
        }
    }

    public class ProxyNamedValueClass : IProxyNamedValue
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class ProxyNamedValuesClass : List<ProxyNamedValueClass>, IProxyNamedValuesEdit
    {
        public void Add(string name, string value) => Add(new ProxyNamedValueClass { name = name, value = value });
        public void Remove(string name) => RemoveAll(v => ProxyCollection.Same(v.name, name));
    }

    public class ProxyDiagnosticClass : IProxyDiagnostic
    {
        public string key { get; set; }
        public string value { get; set; }
        public object timestamp { get; set; }
    }

    /// <summary>
    /// A system information report of a gateway or host: made when it is asked for, with the
    /// machine's basic facts and the time in UTC.
    /// </summary>
    public class ProxyReportClass : IProxyGWGatewayReport, IProxyHAHostReport
    {
        private static int s_Count;
        private readonly List<ProxyReportClass> m_List;
        private readonly string m_Contents;

        public ProxyReportClass(List<ProxyReportClass> list, HostReportType reportType, string contents)
        {
            m_List = list;
            this.reportType = reportType;
            m_Contents = contents;
            DateTime now = DateTime.UtcNow;
            dateTime = now;
            filename = string.Format("SysInfo_{0:yyyyMMdd_HHmmss}_{1}.txt", now, ++s_Count);
            sizeBytes = contents.Length;
        }

        public string filename { get; }
        public HostReportType reportType { get; }
        public int sizeBytes { get; }
        public int status { get; set; }
        public object dateTime { get; }
        public string getContents() => m_Contents;
        public void deleteReport() => m_List.Remove(this);

        public static string SystemInformation(string title)
        {
            return string.Format("{0}\r\nMachine: {1}\r\nOperating system: {2}\r\nProcessors: {3}\r\nCreated (UTC): {4:u}\r\n",
                title, Environment.MachineName, Environment.OSVersion, Environment.ProcessorCount, DateTime.UtcNow);
        }
    }

    /// <summary>A gateway's settings as the stand-in gateway keeps them.</summary>
    public class ProxyGWSettingsClass : IProxyGWSettings8
    {
        public IProxySecurity_v9 gatewaySecurity { get; } = new ProxySecurityClass();
        public IProxySecurity_v9 operationSecurity { get; } = new ProxySecurityClass();
        public IProxySecurity_v9 settingsSecurity { get; } = new ProxySecurityClass();
        public IProxyEncodedCert gatewayCertificate { get; set; }
        public List<ProxyGWPollScheduleClass> PollSchedules { get; } = new List<ProxyGWPollScheduleClass>();
        public IProxyGWPollSchedules getPollSchedules() => new ProxyCollection<ProxyGWPollScheduleClass>(PollSchedules, s => s.key);
        public int autoLogoutWarningSeconds { get; set; }
        public int autoLogoutAdditionalSeconds { get; set; }
        public int autoLogoutReconnectSeconds { get; set; }
        public IProxyVersion gatewayVersion { get; set; } = new ProxyVersionClass(typeof(ProxyGWSettingsClass).Assembly.GetName().Version);
        public IProxyLicenseSummary licenseSummary { get; } = new ProxyLicenseSummaryClass();
        public string gatewayName { get; set; }
        public int HostManagementPolicy { get; set; }
        public string globalHostGroupingGroup { get; set; }
        public int globalHostGroupingPolicy { get; set; }
        public int reportUserAuthority { get; set; }
        public int maxHostStatusAge { get; set; }
        public int maxHostAge { get; set; }
        public int cleanEmptyADGroups { get; set; }
        public int autoInputTimeoutSeconds { get; set; }
        public string databaseServer { get; set; }
        public string databaseDriver { get; set; }
        public string databaseName { get; set; }
        public int databaseIsOpen { get; set; }
        public IProxyGWSchedule cleanupSchedule { get; } = new ProxyGWScheduleClass();
        public string localNetworkAddresses { get; set; }
        public string localNetworkAddressExceptions { get; set; }
        public string trustedDeviceList { get; set; }
        public string allLocalNetworkAddresses { get; set; }
        public List<ProxyProtocolDescriptorClass> Protocols { get; } = new List<ProxyProtocolDescriptorClass>();
        public IEnumerable getProtocols() => Protocols.ToList();
        public int auditLogToEventLog { get; set; }
        public int auditLogToTextFile { get; set; }
        public string auditOutputFileName { get; set; }
        public int auditFileRollover { get; set; }
        public int auditOnlyLogFailures { get; set; }
        public int auditMaxFileAge { get; set; }
        public int auditTransformInterval { get; set; }
        public string smtpFrom { get; set; }
        public string smtpHost { get; set; }
        public string smtpUsername { get; set; }
        public string smtpPassword { private get; set; }
        public int maxRecordedSessionAge { get; set; }
        public int preventDeleteRecordings { get; set; }
        public string recordingDirectory { get; set; }
        public int checkpointSeconds { get; set; }
        public int checkpointBytes { get; set; }
        public int minCheckpointBytes { get; set; }
        public int maxRecordedSessionDuration { get; set; }
        public int maxRecordedSessionSize { get; set; }
        public int preferUserModeScrCap { get; set; }
        public int overrideHostScrCapSettings { get; set; }
        public IProxyUserModeProfile currentUserModeProfile { get; set; }
        public List<ProxyUserModeProfileClass> UserModeProfiles { get; } = new List<ProxyUserModeProfileClass>();
        public IProxyUserModeProfiles getUserModeProfiles() => new ProxyCollection<ProxyUserModeProfileClass>(UserModeProfiles, p => p.profileKey);
        public int autoRecordingEnabled { get; set; }
        public string autoRecordingGroups { get; set; }
        public IProxyUserAccounts autoRecordingUsers { get; set; } = new ProxyUserAccountsClass();
        public List<ProxyGWHostGroupingRuleClass> HostGroupingRules { get; } = new List<ProxyGWHostGroupingRuleClass>();
        public IProxyGWHostGroupingRules getHostGroupingRules() => new ProxyCollection<ProxyGWHostGroupingRuleClass>(HostGroupingRules, r => r.key);

        public void addHostGroupingRule(HostGroupingRuleType ruleType, string content, string group)
        {
            HostGroupingRules.Add(new ProxyGWHostGroupingRuleClass(HostGroupingRules) { ruleType = ruleType, content = content, group = group });
        }

        public int webConsoleHideInactiveTab { get; set; }
        public string webConsoleGatewayMessage { get; set; }
        public int webConsoleDefaultTableSize { get; set; }
        public int webConsoleDisplayCustomStyle { get; set; }
        public string gatewayProtocolInternal { get; set; }
        public string gatewaySpecifierInternal { get; set; }
        public string gatewayProtocolExternal { get; set; }
        public string gatewaySpecifierExternal { get; set; }
        public string onDemandAppsCustomURL { get; set; }
        public int onDemandAppsMode { get; set; }
        public string hodStationName { get; set; }
        public int hodPermissionToConnect { get; set; }
        public int hodPermissionToConnectTimeout { get; set; }
        public int hodLockWorkstationOnDefault { get; set; }
        public int hodJsonDeliveryMode { get; set; }
        public string hodExtensionTag { get; set; }
        public int hodHostServicesEnabled { get; set; }
        public string hodUserModeProfile { get; set; }
        public string hodCustomProfile { get; set; }

        public void addPollSchedule(string protocol, string address, string months, string daysofmonth, string daysofweek, string hours, string minutes)
        {
            var poll = new ProxyGWPollScheduleClass(PollSchedules) { protocol = protocol, address = address };
            IProxyGWSchedule s = poll.schedule;
            s.months = months;
            s.daysofmonth = daysofmonth;
            s.daysofweek = daysofweek;
            s.hours = hours;
            s.minutes = minutes;
            PollSchedules.Add(poll);
        }

        /// <summary>Fails with CERT_E_EXPIRED when the gateway's certificate is out of its validity period.</summary>
        public void CheckCertificateHealth()
        {
            var certificate = new X509Certificate2(gatewayCertificate.data);
            if (DateTime.Now < certificate.NotBefore || DateTime.Now > certificate.NotAfter)
            {
                throw new COMException("The certificate is outside its validity period.", unchecked((int)0x800B0101));
            }
        }

        /// <summary>Sends the test mail through the SMTP server of the settings ("host" or "host:port").</summary>
        public void TestSMTPSettings(string emailTo, string subject, string body)
        {
            string[] host = (smtpHost ?? "").Split(':');
            using (var client = new SmtpClient(host[0], host.Length > 1 ? int.Parse(host[1]) : 25) { Timeout = 10000 })
            {
                if (!string.IsNullOrEmpty(smtpUsername))
                {
                    client.Credentials = new NetworkCredential(smtpUsername, smtpPassword);
                }
                client.Send(smtpFrom, emailTo, subject, body);
            }
        }

        public List<string> Calls { get; } = new List<string>();
        public void InvalidateTriggerRules() => Calls.Add("InvalidateTriggerRules");
        public int maxHodAge { get; set; }
        public int globalLoggingInterval { get; set; }
        public string hodAdditionalGateways { get; set; }
        public int hodContextMode { get; set; }
        public int useWebConsoleCertificate { get; set; }
        public IProxyGWSubscriptions getSubscriptions() => new ProxyCollection<IProxyGWSubscription2>(new IProxyGWSubscription2[0]);
        public void synchWebConsoleCertficate() => Calls.Add("synchWebConsoleCertficate");
        public int webConsoleShowQuickConnect { get; set; }
        public IProxyGWSubscriptions addSubscriptionLicense(string license) => throw new COMException("The licence key is not valid.", ProxyLicenseSummaryClass.E_LICENSE_REFUSED);
    }
}
