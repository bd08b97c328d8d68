// Stand-in for declarations of the native ProxySDKv10 type library that the product's sources
// name but do not hold. Members are added as callers use them; the numbering of enums whose values
// the sources do not give is this stand-in's own.
using System.Collections;

namespace ProxySDKv10
{
    public enum CertErrorAction
    {
        certerroractionCancel = 0,
        certerroractionContinue = 1,
        certAcceptAny = 2,
    }

    public enum ActiveRecordingProperty
    {
        activerecordingpropAll = 0,
        activerecordingpropStatus = 1,
    }

    public enum GatewayCollection
    {
        collectNothing = 0,
    }

    /// <summary>Screen blanking of a host, as the host settings carry it.</summary>
    public enum HostScreenBlanking
    {
    }

    public enum ProxyAccessRightMask
    {
        acgwsettingDDViewCertificate = 0x400,
    }

    /// <summary>The sections of the gateway settings, as bits of the settings security's maxAccess.</summary>
    public enum ProxyGatewaySettingsAccess
    {
        prxGWSettingsAccessGeneral = 0x1,
        prxGWSettingsAccessAudit = 0x2,
        prxGWSettingsAccessConference = 0x4,
        prxGWSettingsAccessGrouping = 0x8,
        prxGWSettingsAccessListeners = 0x10,
        prxGWSettingsAccessOverride = 0x20,
        prxGWSettingsAccessPoll = 0x40,
        prxGWSettingsAccessReverseConnect = 0x80,
        prxGWSettingsAccessRouting = 0x100,
        prxGWSettingsAccessWebConsole = 0x200,
    }

    public enum ProxyLicenseQuery
    {
        licensequeryManagedHosts = 1,
        licensequeryManagedHostsUnm,
        licensequeryManagedHostsTS,
        licensequeryManagedHostsHD,
        licensequeryManagedHostsVDI,
        licensequeryConcurrentAdmins,
        licensequeryConcurrentMasters,
        licensequeryConcurrentPersonalUsers,
        licensequeryConcurrentGlobalUsers,
        licensequeryConcurrentSubAdmins,
        licensequeryCurrentManagedHosts,
        licensequeryCurrentManagedHostsTS,
        licensequeryCurrentManagedHostsHD,
        licensequeryCurrentManagedHostsVDI,
        licensequeryCurrentManagedHostsHDPinned,
        licensequeryCurrentManagedHostsMobile,
        licenseQuerySubscription,
        licenseQueryCurrentSubscriptions,
        licensequeryCurrentConcurrentAdmins,
        licensequeryCurrentConcurrentMasters,
        licensequeryCurrentConcurrentUsers,
        licensequeryCurrentConcurrentLimitedAdmins,
        licensequeryCurrentConcurrentGlobalUsers,
        licensequeryCurrentConcurrentSubAdmins,
    }

    public interface IProxySecurity
    {
        int maxAccess { get; }
    }

    public interface IProxySecurity_v9 : IProxySecurity
    {
        IProxyAccessRights GetProxyAccessRights();
    }

    public interface IProxyLicense
    {
        string license { get; }
        string description { get; }
        void deleteLicense();
    }

    public interface IActiveSummaryLicenses : IEnumerable { }

    public interface IProxyNamedValue
    {
        string name { get; }
        string value { get; }
    }

    public interface IProxyNamedValuesEdit : IEnumerable
    {
        void Add(string name, string value);
        void Remove(string name);
    }

    public interface IProxyUserAccount
    {
        string accountName { get; }
        string accountID { get; }
        string accountAuthority { get; }
        ProxyAccountType accountType { get; }
        string emailAddress { get; }
        string displayName { get; }
    }

    public interface IProxyUserAccounts : IEnumerable
    {
        void addItemByName(string accountName, string accountID, string accountAuthority, ProxyAccountType accountType, string emailAddress, string displayName);
    }

    public interface IProxyErrorInfo
    {
        string MessageForID(uint id);
    }

    public interface IProxyProtocolDescriptor
    {
        string protocolName { get; }
        int port { get; set; }
        int actualPort { get; }
        int startupPort { get; }
        int isEnabled { get; set; }
        string primaryAddress { get; }
        string fullAddress { get; }
        int status { get; }
        int serverAccessMode { get; set; }
        string serverRestrictions { get; set; }
        int serverAccessModeHost { get; set; }
        string serverRestrictionsHost { get; set; }
        string listenerAddressBindings { get; set; }
    }

    public interface IProxyGWSubscription2
    {
        string subscriptionName { get; }
        int adminLimit { get; }
        int userLimit { get; }
        int hostLimit { get; }
        int adminInUse { get; }
        int userInUse { get; }
        int hostInUse { get; }
        void deleteLicense(string license);
    }

    public interface IProxyGWSubscriptions : IEnumerable
    {
        string subscriptionName { get; }
        int isItem(object varIndex);
        IProxyGWSubscription2 Item(object varIndex);
    }

    public interface IProxyGWSettings
    {
        IProxySecurity_v9 gatewaySecurity { get; }
        IProxySecurity_v9 operationSecurity { get; }
        IProxySecurity_v9 settingsSecurity { get; }
        IProxyEncodedCert gatewayCertificate { get; }
        IProxyGWPollSchedules getPollSchedules();
        int autoLogoutWarningSeconds { get; set; }
        int autoLogoutAdditionalSeconds { get; set; }
        int autoLogoutReconnectSeconds { get; set; }
    }

    public interface IProxyGWSettings3 : IProxyGWSettings
    {
        IProxyVersion gatewayVersion { get; }
        IProxyLicenseSummary licenseSummary { get; }
        string gatewayName { get; set; }
        int HostManagementPolicy { get; set; }
        string globalHostGroupingGroup { get; set; }
        int globalHostGroupingPolicy { get; set; }
        int reportUserAuthority { get; set; }
        int maxHostStatusAge { get; set; }
        int maxHostAge { get; set; }
        int cleanEmptyADGroups { get; set; }
        int autoInputTimeoutSeconds { get; set; }
        string databaseServer { get; }
        string databaseDriver { get; }
        string databaseName { get; }
        int databaseIsOpen { get; }
        IProxyGWSchedule cleanupSchedule { get; }
        string localNetworkAddresses { get; set; }
        string localNetworkAddressExceptions { get; set; }
        string trustedDeviceList { get; set; }
        string allLocalNetworkAddresses { get; }
        IEnumerable getProtocols();
        int auditLogToEventLog { get; set; }
        int auditLogToTextFile { get; set; }
        string auditOutputFileName { get; set; }
        int auditFileRollover { get; set; }
        int auditOnlyLogFailures { get; set; }
        int auditMaxFileAge { get; set; }
        int auditTransformInterval { get; set; }
        string smtpFrom { get; set; }
        string smtpHost { get; set; }
        string smtpUsername { get; set; }
        string smtpPassword { set; }
        int maxRecordedSessionAge { get; set; }
        int preventDeleteRecordings { get; set; }
        string recordingDirectory { get; set; }
        int checkpointSeconds { get; set; }
        int checkpointBytes { get; set; }
        int minCheckpointBytes { get; set; }
        int maxRecordedSessionDuration { get; set; }
        int maxRecordedSessionSize { get; set; }
        int preferUserModeScrCap { get; set; }
        int overrideHostScrCapSettings { get; set; }
        IProxyUserModeProfile currentUserModeProfile { get; set; }
        IProxyUserModeProfiles getUserModeProfiles();
        int autoRecordingEnabled { get; set; }
        string autoRecordingGroups { get; set; }
        IProxyUserAccounts autoRecordingUsers { get; set; }
        IProxyGWHostGroupingRules getHostGroupingRules();
        void addHostGroupingRule(HostGroupingRuleType ruleType, string content, string group);
        int webConsoleHideInactiveTab { get; set; }
        string webConsoleGatewayMessage { get; set; }
        int webConsoleDefaultTableSize { get; set; }
        int webConsoleDisplayCustomStyle { get; set; }
        string gatewayProtocolInternal { get; set; }
        string gatewaySpecifierInternal { get; set; }
        string gatewayProtocolExternal { get; set; }
        string gatewaySpecifierExternal { get; set; }
        string onDemandAppsCustomURL { get; set; }
        int onDemandAppsMode { get; set; }
        string hodStationName { get; set; }
        int hodPermissionToConnect { get; set; }
        int hodPermissionToConnectTimeout { get; set; }
        int hodLockWorkstationOnDefault { get; set; }
        int hodJsonDeliveryMode { get; set; }
        string hodExtensionTag { get; set; }
        int hodHostServicesEnabled { get; set; }
        string hodUserModeProfile { get; set; }
        string hodCustomProfile { get; set; }
        void addPollSchedule(string protocol, string address, string months, string daysofmonth, string daysofweek, string hours, string minutes);
        void CheckCertificateHealth();
        void TestSMTPSettings(string emailTo, string subject, string body);
        void InvalidateTriggerRules();
    }

    public interface IProxyGWSettings7 : IProxyGWSettings3
    {
        int maxHodAge { get; set; }
        int globalLoggingInterval { get; set; }
        string hodAdditionalGateways { get; set; }
        int hodContextMode { get; set; }
        int useWebConsoleCertificate { get; set; }
        IProxyGWSubscriptions getSubscriptions();
        void synchWebConsoleCertficate();
    }

    public interface IProxyGWSettings8 : IProxyGWSettings7
    {
        int webConsoleShowQuickConnect { get; set; }
        IProxyGWSubscriptions addSubscriptionLicense(string license);
    }

    public interface IProxyGWGatewayReport
    {
        string filename { get; }
        HostReportType reportType { get; }
        int sizeBytes { get; }
        int status { get; }
        object dateTime { get; }
        string getContents();
        void deleteReport();
    }

    public interface IActiveGWGatewayReports : IEnumerable { }

    public interface IProxyHAHostReport
    {
        string filename { get; }
        HostReportType reportType { get; }
        int sizeBytes { get; }
        int status { get; }
        object dateTime { get; }
        string getContents();
        void deleteReport();
    }

    public interface IProxyHAHostReports : IEnumerable { }

    public interface IProxyGWActiveHost
    {
        string key { get; }
        void disconnectHost();
    }

    public interface IActiveGWHosts : IEnumerable
    {
        IProxyGWActiveHost Item(object varIndex);
    }

    public interface IProxyGWActiveClient
    {
        string key { get; }
        void disconnectClient();
    }

    public interface IActiveGWClients : IEnumerable { }

    public interface IProxyGWActiveMaster
    {
        string key { get; }
        int hasInputControl { get; }
        void takeInputControl(int take);
        void releaseInputControl();
    }

    public interface IActiveGWMasters : IEnumerable { }

    public interface IActiveGWHostCtrlConnections : IEnumerable { }

    public interface IProxyGWRecordingMetadata
    {
        string recordedSessionWorkstationID { get; }
    }

    public interface IProxyGWActiveRecording
    {
        string key { get; }
        int status { get; }
        double relativeStopTime { get; set; }
        IProxyGWRecordingMetadata metadata { get; }
        void endRecording();
    }

    public interface IActiveGWRecordings : IEnumerable { }

    public interface IProxyHostStatus
    {
        HostState runState { get; }
        IProxyVersion hostVersion { get; }
        string version { get; }
        int transience { get; }
        int sessionID { get; }
        string connectAddress { get; }
        string connectName { get; }
        uint hostCaps { get; }
    }

    public interface IProxyHostStatus2 : IProxyHostStatus
    {
        string stationNameEvaluated { get; }
    }

    public interface IProxyGatewayConfig
    {
        string gatewayKey { get; }
        string gatewayGUID { get; }
        string gatewayDisplayName { get; }
        string gatewayNetworkAddress { get; }
        string gatewayAuthenticatedIdentity { get; }
        string gatewayStatusReportingProtocol { get; }
        string gatewaySharedSecret { get; }
        string gatewayStationSpecifier { get; set; }
        string gatewayProtocol { get; set; }
        GatewayConfigControlMode gatewayControlMode { get; set; }
        GatewayConfigSecurityModel gatewaySecurityModel { get; set; }
        int gatewayOrdinal { get; set; }
        int gatewayIsConnectionActive { get; }
        int gatewayIsControlConnection { get; }
        int gatewayIsDuplicate { get; }
        int gatewayLastStatus { get; }
        object gatewayLastConnect { get; }
        object gatewayLastUpdate { get; }
        IProxyCertError gatewayCertError { get; set; }
        void deleteGatewayConfig();
    }

    public interface IProxyGatewayConfig2 : IProxyGatewayConfig
    {
        int gatewayWasControlConnection { get; }
    }

    public interface IProxyGatewayConfigs : IEnumerable
    {
        int Count { get; }
        IProxyGatewayConfig Item(object varIndex);
    }

    public interface IProxyHostSettings
    {
        /// <summary>Nonzero when the host supports the setting.</summary>
        int this[SupportedSettings setting] { get; }
        ProxySettingFlags<LockedSettings> isSettingLocked { get; }
        string workstationID { get; }
        string stationName { get; set; }
        WindowAppearance idleAppearance { get; set; }
        WindowAppearance connectedAppearance { get; set; }
        int beepOnConnect { get; set; }
        int beepEvery { get; set; }
        HostNotificationFlags hostNotifications { get; set; }
        int showBugPanel { get; set; }
        int useWindowsSecurity { get; set; }
        int isPasswordSet { get; }
        int isAdminPasswordSet { get; }
        string password { set; }
        string adminPassword { set; }
        RequireAdminPassword adminPasswordRequired { get; set; }
        int allowRemoteAdmin { get; set; }
        SuppressKeys keySuppression { get; set; }
        HostScreenBlanking screenBlanking { get; set; }
        int lockWorkstationOnDisconnect { get; set; }
        int sensitiveToLockScreen { get; set; }
        int reboot { get; set; }
        int logoutOnDisconnect { get; set; }
        HostAccess access { get; set; }
        object accessTimes { get; set; }
        HostPermission permission { get; set; }
        int grantTime { get; set; }
        int requestTime { get; set; }
        int lockWorkstationOnDefault { get; set; }
        int accessControlPanel { get; set; }
        HostServicesEnabledEnum hostServicesAllowed { get; }
        HostServicesEnabledEnum hostServicesEnabled { get; set; }
        ManageVisualEffectsMode manageVisualEffects { get; set; }
        VisualEffectsFlags visualEffects { get; set; }
        IEnumerable getProtocols();
        int useEncryption { get; set; }
        string supportedCiphers { get; }
        string preferredCiphers { get; set; }
        int connectByGateway { get; set; }
        int configByGateway { get; set; }
        int preferUserMode { get; set; }
        IProxyUserModeProfile currentUserModeProfile { get; set; }
        IProxyUserModeProfiles getUserModeProfiles();
        int allowKernelMode { get; set; }
        int attachAtStartup { get; set; }
        int kernelmodeWaitTimeoutMS { get; set; }
        int kernelmodeRingBufferSizeKB { get; set; }
        int citrixDesktopOnly { get; set; }
        IProxyNamedValuesEdit extensiontags { get; }
        IProxyLicenseSummary licenseSummary { get; }
        IProxySecurity settingsSecurity { get; }
        IProxySecurity serviceSecurity { get; }
        IProxySecurity adminSecurity { get; }
        IProxySecurity tsUsers { get; }
        IProxyGatewayConfigs getGatewayConfigs();
        IProxyGatewayConfig addGatewayConfig(string protocol, string stationSpecifier, GatewayConfigControlMode controlMode, int ordinal, int flags);
    }

    public interface IProxyHostSettings2 : IProxyHostSettings
    {
        HostConsoleWatermarkFlags hostConsoleWatermark { get; set; }
    }

    public interface IProxyHostSettings3 : IProxyHostSettings2
    {
        string hostPIN { get; }
    }

    public interface IProxyHostSettings4 : IProxyHostSettings3
    {
        int hostWatermarkSize { get; set; }
        HostConsoleWatermarkLocation hostWatermarkLocation { get; set; }
        string hostBlankScreenMessage { get; set; }
        int hostBlankScreenBackground { get; set; }
    }

    public interface ProxySpeakerCustomization : IProxyCustomization { }
}
