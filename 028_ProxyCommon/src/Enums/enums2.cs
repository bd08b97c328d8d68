/*
 * Declares shared enumerations for the proxy and gateway code: dialog results, access-right and
 * security types, settings groups, feature and visual-effect bit masks, recording statuses, and
 * account and user categories. Many enums add alias members equal to a canonical member, so
 * several spellings, some lowercase, parse to the same number. Calling ToString on such a value
 * yields only one of its names. No methods or state are declared here; the types only fix numeric
 * values.
 */
using System;

namespace Proxy.Common.Enums
{
    public enum ProxyDialogResult
    {
        Failed = 0,
        Succeeded = 1,
        Wait = 2,
        Close = 3,
        EndToEndAuth = 4,
        /// <summary>
        /// Values jump from 5 to 9, so no member is named 6 through 8.
        /// </summary>
        TSSettings = 5,
        Error = 9
    }

    public enum ProxyAccessRightType
    {
        /// <summary>
        /// Each right type is a distinct single bit: specific is 0x10000, general 0x20000, group
        /// 0x40000.
        /// </summary>
        PROXY_ACCESS_GROUP = 0x00040000,
        // IgnoreCase use to make name match DB
        // all right types are individual unless explicited mentioned like GENERAL
        // specific application access
        PROXY_ACCESS_SPECIFIC = 0x00010000,
        PROXY_ACCESS_GENERAL = 0x00020000,
    }

    public enum WCAuthentication
    {
        Forms,
        Basic,
        Windows,
        /// <summary>
        /// Unknown is set to 99 so it stays clear of the auto-numbered values 0 to 2.
        /// </summary>
        Unknown = 99
    }

    public enum SettingGroup
    {
        /// <summary>
        /// Canonical members run from General = 0 to SMTP = 17, counting in declaration order.
        /// Every member after SMTP is an alias with no value of its own. For example, "hod",
        /// "HostOnDemand" and "HostonDemand" all mean 11. Enum.Parse is case-sensitive by default,
        /// so "audit" and "Audit" are separate aliases of Auditing (1).
        /// </summary>
        General,
        Auditing,
        Protocols,
        Encryption,
        Schedule,
        Recording,
        Network,
        Grouping,
        Information,
        AutoRecording,
        WebConsole,
        HostonDemand,
        AccessInternal,
        AccessExternal,
        OnDemadAppsUrl,
        PIMSettings,
        DataRetention,
        SMTP,
        Audit = Auditing,
        Logging = Auditing,
        audit = Auditing,
        Protocol = Protocols,
        NetworkProtocols = Protocols,
        protocols = Protocols,
        Scheduele = Schedule,
        MaintenanceSchedule = Schedule,
        HostOnDemand = HostonDemand,
        hod = HostonDemand,
        InternalAccess = AccessInternal,
        GWPInternalConnection = AccessInternal,
        reverse = AccessInternal,
        ExternalAccess = AccessExternal,
        GWPExternalConnection = AccessExternal,
        reverseExternal = AccessExternal,
        GatewaySettings = General,
        general = General,
        computedSettings = Information,
        SMTPSettings = SMTP,
        smtp = SMTP,
        Recordings = DataRetention,
        desktopCapture = DataRetention,
        RecordingOptions = Recording,
        conference = Recording,
        AccessControl = Network,
        advanced = Network,
        AdvancedSettings = Encryption,
        GroupingRules = Grouping,
        grouping = Grouping,
        routing = AutoRecording,
        webConsole = WebConsole,
        OnDemandApps = OnDemadAppsUrl,
        onDemandApps = OnDemadAppsUrl
    }

    // a bit mask corresponding to @Features on /Gateway/Settings
    public enum ProductFeatures : uint
    {
        /// <summary>
        /// Single-bit flags meant to be ORed together and tested with bitwise AND. The two members
        /// at the end reuse existing bits. Because of that, HasFlag(FEATURE_HOSTADMIN) is true
        /// whenever FEATURE_MASTER is set, and the reverse also holds.
        /// </summary>
        FEATURE_HOST = 0x00000001, // G2H
        FEATURE_MASTER = 0x00000002,
        FEATURE_SCREENCAPTURE = 0x00000004,
        FEATURE_INPUTCONTROL = 0x00000008,
        FEATURE_GATEWAY = 0x00000010,
        FEATURE_PEER2PEER = 0x00000020,
        FEATURE_FILEXF = 0x00000040,
        FEATURE_PRINTREDIR = 0x00000080,
        FEATURE_CLIPBOARD = 0x00000100,
        FEATURE_ALLOW_RECORDING = 0x00000200,
        FEATURE_FIPSMODE = 0x00000400,
        FEATURE_CHAT = 0x00000800, // for H2G
        FEATURE_INVENTORY = 0x00001000,
        FEATURE_MEDIACAPTURE = 0x00002000,
        FEATURE_PLAYBACK = 0x00008000,
        FEATURE_CYCLINGMON = 0x00010000,
        FEATURE_VNCCLIENT = 0x00020000, // for H2G
        FEATURE_SPEAKER = 0x00040000,
        FEATURE_TERMINAL = 0x00080000, // RDP
        FEATURE_SWDEPLOYMENT = 0x00100000,
        /// <summary>
        /// Shares value 2 with FEATURE_MASTER, so ToString on that value may print either name.
        /// </summary>
        FEATURE_HOSTADMIN = 0x00000002, // uses same as FEATURE_MASTER
        FEATURE_HOSTONDEMAND = 0x00002000, // uses same as FEATURE_MEDIACAPTURE
    }

    public enum ProxySecurityType
    {
        /// <summary>
        /// Friendly names point at the sectype members declared below them, which C# permits. The
        /// sectype members number themselves: DataServices is 1, then each following member adds
        /// one, ending at GatewayAutoRecording = 13. For example, HostSessionSecurity equals
        /// sectypeWorkstationSessionAccess, which is 8.
        /// </summary>
        GwyDataReports = sectypeGatewayDataServices,
        GwySettings = sectypeGatewaySettings,
        GwyOperations = sectypeGatewayOperations,
        GroupGroupSecurity = sectypeGroupGroupAccess,
        GroupHostSecurity = sectypeGroupHostAccess,
        GroupSessionSecurity = sectypeGroupSessionAccess,
        HostHostSecurity = sectypeWorkstationHostAccess,
        HostSessionSecurity = sectypeWorkstationSessionAccess,
        sectypeGatewayDataServices = 1,
        sectypeGatewaySettings,
        sectypeGatewayOperations,
        sectypeGroupGroupAccess,
        sectypeGroupHostAccess,
        sectypeGroupSessionAccess,
        sectypeWorkstationHostAccess,
        sectypeWorkstationSessionAccess,
        sectypeHostService,
        sectypeHostAdmin,
        sectypeHostSettings,
        sectypeHostTSUsers,
        sectypeGatewayAutoRecording
    }

    public enum PollingNetworkType
    {
        /// <summary>
        /// NetworkTypeNone is 0, the default value of an uninitialised field of this type.
        /// </summary>
        NetworkTypeNone,
        BroadcastIPV4,
        ScanIPV4Range,
        BroadcastIPV6LinkLocal, /* doesn't decide if you want to prefer local or remote address, you'll have to check peer's address */
        BraodcastIPV6SiteLocal, /* doesn't decide if you want to prefer local or remote address, you'll have to check peer's address */
        IPV6Single
    }

    public enum RecordingGroupBy
    {
        /// <summary>
        /// StationName is 0. The last three members are aliases: User is 2, Machine is 3 and
        /// AccessUser is 1.
        /// </summary>
        StationName,
        StartedBy,
        WorkstationUser,
        MachineName,
        User = WorkstationUser,
        Machine = MachineName,
        AccessUser = StartedBy
    }

    public enum ScheduleType : int
    {
        OnceDaily = 0,
        Periodically,
        Advanced,
        /// <summary>
        /// None is 99, well above the auto-numbered 0 to 2.
        /// </summary>
        None = 99
    }

    public enum ProxyAccountType
    {
        /// <summary>
        /// The friendly names take their values from the acctype members below. Invalid is -1, User
        /// is 0 and Group is 1, because acctypeGroup follows acctypeUser = 0. All (2) and
        /// Interactive (3) continue the same sequence.
        /// </summary>
        Invalid = acctypeInvalid,
        User = acctypeUser,
        Group = acctypeGroup,
        All = 2,
        Interactive = 3,
        acctypeInvalid = -1,
        acctypeUser = 0,
        acctypeGroup,
        acctypeUnknown = 99,
    }

    public enum RecordingStatus : uint
    {
        /// <summary>
        /// The underlying type is uint so that codes with the high bit set, such as 0x8A0C1007, fit
        /// without a cast. E_ACCESSDENIED is the standard Windows HRESULT for access denied.
        /// </summary>
        S_OK = 0,
        S_GATEWAY_RECEIVINGDATA = 0xA0C1012, // 'a' is for active, info
        S_GATEWAY_RECORDINGTIMEEXPIRED = 0xA0C1013, // info, manually stopped
        S_GATEWAY_RECORDINGSIZEEXCEEDED = 0xA0C1014, // info, manually stopped
        S_GATEWAY_STOPPING = 0xA0C1015, // 'A', auto stopped, info
        S_GATEWAY_STOPOBJECT = 0xA0C1016, // 'A', auto stopped, info
        E_NETSESSIONMGR_HOST_NOT_FOUND = 0xC004C001,
        E_NETSESSIONMGR_PEER_DISCONNECT = 0xC004C005,
        E_NETSESSIONMGR_SERVER_INUSE = 0xC004C012,
        E_GATEWAY_HOST_REFUSED_CONNECTION = 0x8A0C1007,
        E_GATEWAY_HOST_ACCESS_DENIED = 0x8A0C1009,
        E_GATEWAY_HOST_OFFLINE = 0x8A0C100A,
        E_ACCESSDENIED = 0x80070005,
        E_GATEWAY_ACTIVEOBJECT_CLOSEDBYADMIN = 0x8A0C102C
    }

    public enum SuppressKeys
    {
        SuppressAlways,
        SuppressPermit,
        SuppressNever,
        /// <summary>
        /// Alias of SuppressPermit (1).
        /// </summary>
        SuppressPermitted = SuppressPermit
    }

    // don't change as these are stored in the database in that form
    public enum RequiredAdminPassword
    {
        requireSameAsConnect,
        requireDifferent,
        /// <summary>
        /// The capitalised names are aliases, so both spellings map to the same value, 0 or 1.
        /// </summary>
        RequireSameAsConnect = requireSameAsConnect,
        RequireDifferent = requireDifferent
    }

    public enum TriggerParamType
    {
        Param,
        ParamEx,
        Action
    }

    public enum UserCategoryEnum : int
    {
        /// <summary>
        /// HostBased and Workstation both equal 3 (usercatPersonal). GroupBased is 4 and
        /// Subscription is 2.
        /// </summary>
        HostBased = usercatPersonal,
        Workstation = usercatPersonal,
        GroupBased = usercatLimitedAdmin,
        Subscription = usercatMaster,
        /// <summary>
        /// Values 9 to 11 sit above usercatLast (8).
        /// </summary>
        Active_Directory = 9,
        CreateGroup = 10,
        EditGroup = 11,
        usercatUnknown = -1,
        usercatSystem = 0,
        usercatAdministrator = 1,
        // recording master, shadow act on all clients, even private ones
        usercatMaster = 2,
        usercatPersonal = 3,
        usercatLimitedAdmin = 4,
        usercatGlobalUser = 5,
        usercatSubscriptionAdmin = 6,
        usercatServerAdmin = 7,
        usercatLimitedSubAdmin = 8,
        /// <summary>
        /// Shares the value 8 with usercatLimitedSubAdmin.
        /// </summary>
        usercatLast = 8,
    }

    /// <summary>
    /// Stored in a single byte. ThisObjectOnly is 0 and ThisGroupSubGroupsAndHosts is 1. The
    /// Without and With permission names are aliases of those two.
    /// </summary>
    public enum PropagationType : byte
    {
        ThisObjectOnly,
        ThisGroupSubGroupsAndHosts,
        WithoutPermission = ThisObjectOnly,
        WithPermission = ThisGroupSubGroupsAndHosts
    }

    public enum VisualEffectsFlags : int
    {
        /// <summary>
        /// The capitalised names alias the lowercase bit values below, so each pair has the same
        /// value.
        /// </summary>
        VeNone = veNone,
        VeActiveDesktop = veActiveDesktop,
        VeWallPaper = veWallPaper,
        VeMouseEffects = veMouseEffects,
        VeFontSmoothing = veFontSmoothing,
        VeWindowEffects = veWindowEffects,
        VeFullDrag = veFullDrag,
        VeScreenSaver = veScreenSaver,
        V50_VeAllEffects = v50_veAllEffects,
        VeAeroGlass = veAeroGlass,
        VeAllEffects = veAllEffects,
        veNone = 0,
        veActiveDesktop = 0x1,
        veWallPaper = 0x2,
        veMouseEffects = 0x4,
        veFontSmoothing = 0x8,
        veWindowEffects = 0x10,
        veFullDrag = 0x20, // only effective in MSTSC 6.1 or above. With this feature, contents of windows are displayed while dragging the windows.
        veScreenSaver = 0x40,
        /// <summary>
        /// Worked value: 0x1|0x2|0x4|0x8|0x10|0x20|0x40 = 0x7F, which covers the seven flags before
        /// veAeroGlass.
        /// </summary>
        v50_veAllEffects = veActiveDesktop | veWallPaper | veMouseEffects | veFontSmoothing | veWindowEffects | veFullDrag | veScreenSaver,
        veAeroGlass = 0x80,
        /// <summary>
        /// 0x7F | 0x80 = 0xFF, so every defined bit is set.
        /// </summary>
        veAllEffects = v50_veAllEffects|veAeroGlass            
    }

    public enum PropertyFlags
    {
        All,
        Specific
    }

    public enum WindowAppearance
    {
        /// <summary>
        /// windowHide is 0 and windowIcon is set to 2, so no member has the value 1. Hidden and
        /// Trayed are aliases of these two.
        /// </summary>
        windowHide,
        windowIcon = 2,
        Hidden = windowHide,
        Trayed = windowIcon
    }
}
