namespace Proxy.Mono.Common.Host
{
    /// <summary>
    /// The IDs of the host settings, which change notifications carry as ints. ChangedAll means
    /// that everything may have changed. The ranges NetClientTimeout..ServerListenPort and
    /// SERVICES_WKSHOSTID..SERVICES_HOSTPIN are compared as ranges, so their members stay
    /// together.
    /// </summary>
    public enum SettingsID
    {
        ChangedAll = -1,
        StationName = 1,
        WORKSTATION_ID,
        HostPin,
        STATION_PERMISSION,
        STATION_GRANTTIME,
        STATION_REQUESTTIME,
        HOST_NOTIFICATIONS,
        ShowBugPanel,
        ShowPinPanel,
        ExtensionTags,
        CurrentUserModeProfile,
        /// <summary>
        /// The gateway configs, user mode profiles and protocols were changed (added, deleted,
        /// moved or loaded).
        /// </summary>
        GatewayConfigs,
        UserModeProfiles,
        Protocols,
        /// <summary>
        /// The lists' own aggregate IDs, which the settings do not pass on.
        /// </summary>
        GATEWAY_CONFIGS,
        PROFILES,
        PROTOCOLS,
        StatusReport,
        AlwaysReportContactInfo,
        NetClientTimeout,
        ServerListenPort,
        SERVICES_WKSHOSTID,
        SERVICES_HOSTPIN
    }

    /// <summary>
    /// How the host was started. The host daemon and the settings name some modes differently:
    /// Ondemand is HostOnDemand and HSM_MOBILE is Mobile.
    /// </summary>
    public enum HostServerMode
    {
        Normal = 0,
        Root,
        Workstation,
        HostOnDemand,
        Ondemand = HostOnDemand,
        DaFile,
        Mobile,
        HSM_MOBILE = Mobile,
        HostView,
        HostService,
        Managed,
        HSM_AGENTLESS,
        HSM_VIRTUAL,
        HSM_VDI
    }

    /// <summary>
    /// The host's operating system; Mac and MacOS are other names of Macintosh.
    /// </summary>
    public enum HostServerPlatform
    {
        Windows = 0,
        Macintosh,
        Mac = Macintosh,
        MacOS = Macintosh,
        Linux,
        IPhone,
        Android
    }

    /// <summary>
    /// The host's run state as reported to gateways.
    /// </summary>
    public enum HostState
    {
        BLANK = 0,
        ATTENDED = 1,
        ACTIVE = 2
    }

    /// <summary>
    /// Whether the host is installed (persistent) or lives for one session (transient).
    /// </summary>
    public enum HostTransience
    {
        IA_PERSISTENT = 0,
        IA_TRANSIENT = 1,
        IA_TRANSIENT_VIRT = 2,
        IA_TRANSIENT_VDI = 3,
        IA_TRANSIENT_MOBILE = 4
    }

    /// <summary>
    /// The kind of a host application that a viewer uses.
    /// </summary>
    public enum HostApplicationType
    {
        none = 0,
        ViewOnly,
        RemoteControl,
        Clipboard,
        Terminal,
        RC2,
        RDP,
        Generic
    }

    public enum StatusReportingModuleState
    {
        Idle = 0
    }

    [System.Flags]
    public enum VisualEffectsFlags
    {
        None = 0,
        NoEffects = None,
        AllEffects = 0xff
    }
}
