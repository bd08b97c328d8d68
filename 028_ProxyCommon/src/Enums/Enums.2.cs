namespace Proxy.Common.Enums
{

  /// <summary>
  /// Specifies whether configutation service shall insert a new recording or
  /// ammend existing one on hosts/queryhosts
  /// </summary>
  public enum HostReportType
  {
    sysinfoGateway = hostreportSysInfo,
    /// <summary>
    /// denotes sysinfo report
    /// </summary>
    hostreportSysInfo = 1,

    /// <summary>
    /// denotes install report
    /// </summary>
    hostreportInstall = 2
  }

  /// <summary>
  /// Network target
  /// </summary>
  public enum NetworkTarget
  {
    /// <summary>
    /// Unknown target
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Network target for Client TCP network address
    /// </summary>
    TCPClient = 1,

    /// <summary>
    /// Network target for Host TCP network address
    /// </summary>
    TCPHost = 2,

    /// <summary>
    /// Network target for Client SSL network address
    /// </summary>
    SSLClient = 3,

    /// <summary>
    /// Network target for Host SSL network address
    /// </summary>
    SSLHost = 4,

    /// <summary>
    /// Network target for Network item security session override
    /// </summary>
    NetworkItem = 5,

    /// <summary>
    /// network item sessions active for host connections
    /// </summary>
    HostTCPHost = 6,

    /// <summary>
    /// Network target for Network item security session exception
    /// </summary>
    NetworkItemException = 7,

    /// <summary>
    /// Trusted Device List
    /// </summary>
    TrustedDeviceList = 8,

    /// <summary>
    /// network UDP enabled for client enabled;
    /// Only for Network item security session override
    /// </summary>
    UDPClient = 9,

    /// <summary>
    /// network UDP enabled for host enabled;
    /// Only for Network item security session override
    /// </summary>
    UDPHost = 10,

    /// <summary>
    /// network UDP host enabled;
    /// Only for Network item security session override
    /// </summary>
    HostUDPHost = 11,


    /// <summary>
    /// Network target for Client TCP(HTTPS.SYS) network address
    /// </summary>
    HTTPSYSClient = 12,

    /// <summary>
    /// Network target for Host TCP(HTTPS.SYS) network address
    /// </summary>
    HTTPSYSHost = 13

  }

  /// <summary>
  /// Network item type
  /// </summary>
  public enum NetworkItemType
  {
    /// <summary>
    /// Network type
    /// </summary>
    NetworkTypeNone = 0,

    /// <summary>
    /// Single IP V4 address
    /// </summary>
    IPV4Single = 1,

    /// <summary>
    /// IPV4 group by start ip address with mask applied
    /// </summary>
    IPV4GroupByMask = 2,

    /// <summary>
    /// IPV4 group by sart ip address and address count
    /// </summary>
    IPV4GroupByCount = 3,

    /// <summary>
    /// Single IP V4 address
    /// </summary>
    IPV6Single = 4,

    /// <summary>
    /// IPV6 group by start ip address with mask applied
    /// </summary>
    IPV6GroupByMask = 5

  }

  /// <summary>
  /// Host Caps Bitwise enum
  /// </summary>
  public enum HostCaps : uint
  {
    /// <summary>
    /// bit flag to indicate image capture
    /// </summary>
    hostcapScreenCapture = 4,

    /// <summary>
    /// bit flag to indicate input control
    /// </summary>
    hostcapInputControl = 8,

    /// <summary>
    /// bit flag to indicate gateway enabled
    /// </summary>
    hostcapGatewayEnabled = 16,

    /// <summary>
    /// bit flag to indicate file transferring
    /// </summary>
    hostcapFileTransfer = 64,

    /// <summary>
    /// bit flag to indicate Remote Printing
    /// </summary>
    hostcapRemotePrinting = 128,

    /// <summary>
    /// bit flag to indicate clip transferring
    /// </summary>
    hostcapClipboardTransfer = 256,

    /// <summary>
    /// bit flag to indicate recording
    /// </summary>
    hostcapRecording = 512,

    /// <summary>
    /// bit flag to indicate chat
    /// </summary>
    hostcapChat = 2048,

    /// <summary>
    /// bit flag to indicate Remote Management
    /// </summary>
    hostcapInventory = 4096,

    /// <summary>
    /// bit flag to indicate Remote Speaker
    /// </summary>
    hostcapSpeaker = 262144,

    /// <summary>
    /// bit flag to indicate Remote Terminal
    /// </summary>
    hostcapRemoteTerminal = 524288,

    /// <summary>
    /// bit flag to indicate Software Deployment
    /// </summary>
    hostcapSoftwareDeployment = 1048576
  }

  /// <summary>
  /// Objects granularity of services enabled
  /// </summary>
  public enum HostService
  {
    /// <summary>
    /// service to control host remotely using RC
    /// </summary>
    hostserviceRC = 1,

    /// <summary>
    /// service to control host clipboard remotely using RC
    /// </summary>
    hostserviceCL = 2,

    /// <summary>
    /// service to control host files remotely using RC
    /// </summary>
    hostserviceFT = 3,

    /// <summary>
    /// service to control host printing remotely using RC
    /// </summary>
    hostserviceRP = 4,

    /// <summary>
    /// service to control host managability remotely using RC
    /// </summary>
    hostserviceAD = 5,

    /// <summary>
    /// service to control host chat remotely using RC
    /// </summary>
    hostserviceCH = 6,

    /// <summary>
    /// service to control host controlling screen remotely using RC
    /// </summary>
    hostserviceMP4 = 7,

    /// <summary>
    /// service to control host speaker remotely using RC
    /// </summary>
    hostserviceSP = 8,

    /// <summary>
    /// service to control host terminal remotely using RC
    /// </summary>
    hostserviceTM = 9,

    /// <summary>
    /// service to control host software deployment remotely using RC
    /// </summary>
    hostserviceSD = 10
  }

  /// <summary>
  /// Bit flags of services enabled on a host
  /// </summary>
  public enum HostServicesEnabled
  {
    /// <summary>
    /// no service enabled
    /// </summary>
    servicesNone = 0,

    /// <summary>
    /// input control enabled
    /// </summary>
    servicesEnabledInputControl = 8,

    /// <summary>
    /// file transfer enabled
    /// </summary>
    servicesEnabledFileTransfer = 64,

    /// <summary>
    /// remote printing enabled
    /// </summary>
    servicesEnabledRemotePrinting = 128,

    /// <summary>
    /// clipboard transfer enabled
    /// </summary>
    servicesEnabledClipboardTransfer = 256,

    /// <summary>
    /// chat enabled
    /// </summary>
    servicesEnabledChat = 2048,

    /// <summary>
    /// remote management enabled
    /// </summary>
    servicesEnabledRemoteManagement = 4096,

    /// <summary>
    /// remote speaker enabled
    /// </summary>
    servicesEnabledSpeaker = 262144,

    /// <summary>
    /// remote terminal enabled
    /// </summary>
    servicesEnabledRemoteTerminal = 524288,

    /// <summary>
    /// software deployment enabled
    /// </summary>
    servicesEnabledSoftwareDeployment = 1048576,

    /// <summary>
    /// all services enabled
    /// </summary>
    servicesEnabledAll = 1841608
  }

  /// <summary>
  /// GatewayConfigControlMode Mode
  /// </summary>
  public enum GatewayConfigControlMode
  {
    /// <summary>
    /// Indicates that controlmode is auto and will be distributed
    /// per user basis access to the Gateway 
    /// </summary>
    controlmodeAuto = -1,

    /// <summary>
    /// Indicates that controlmode is never and no control will
    /// be available to access the Gateway
    /// </summary>
    controlmodeNever = 0,

    /// <summary>
    /// Indicates that controlmode is always so remote control
    /// will be available to the end user
    /// </summary>
    controlmodeAlways = 1
  }

  /// <summary>
  /// Proxy configuration service model for authentication
  /// </summary>
  public enum GatewayConfigSecurityModel
  {
    /// <summary>
    /// Proxy configuration service model supports new authentication
    /// </summary>
    securitymodelNew = 0,

    /// <summary>
    /// Proxy configuration service model supports shared secret authentication
    /// </summary>
    securitymodelSharedSecret = 1,

    /// <summary>
    /// Proxy configuration service model supports Windows authentication 
    /// </summary>
    securitymodelWindowsAuth = 2,

    /// <summary>
    /// Proxy configuration service model supports Windows authentication only
    /// </summary>
    securitymodelWindowsAuthOnly = 3,

    /// <summary>
    /// Proxy configuration service model supports TLS Certificate authentication only
    /// </summary>
    securitymodelTLSCertificate = 4
  }

  /// <summary>
  /// Proxy configuration encryption users categories
  /// </summary>
  public enum GatewayEncryption
  {
    /// <summary>
    /// no encryption required
    /// </summary>
    EncryptNone = 0x0000,

    /// <summary>
    /// encryption required for gateway administrators privileges
    /// </summary>
    EncryptMasterAdmin = 0x0001,

    /// <summary>
    /// encryption required for gateway viewers privileges
    /// </summary>
    EncryptMasterViewer = 0x0002,

    /// <summary>
    /// encryption required for host administrators privileges
    /// </summary>
    EncryptHostAdmin = 0x0004,

    /// <summary>
    /// encryption required for host connection privileges
    /// </summary>
    EncryptHostConnection = 0x0008,
  }


  /// <summary>
  /// Operation modes for Host
  /// </summary>
  public enum HostTransience
  {
    /// <summary>
    /// Deleted host transience
    /// </summary>
    hostDeletedHostRecordingID = -100,

    /// <summary>
    /// Host Subscription transience
    /// </summary>
    hostSubscriptionRecordingID = -9,

    /// <summary>
    /// Mobile host Subscription transience
    /// </summary>
    hostMobileHostRecordingID = -6,

    /// <summary>
    /// Host for Transient VDI transience
    /// </summary>
    hostTransientVDIRecordingID = -4,

    /// <summary>
    /// Load Test Simulation Host transience
    /// </summary>
    hostLoadTestSimulationRecordingID = -3,

    /// <summary>
    /// Host On Demand transience
    /// </summary>
    hostHostOnDemandRecordingID = -2,

    /// <summary>
    /// Terminal Services Host transience
    /// </summary>
    hostTerminalServicesRecordingID = -1,

    /// <summary>
    /// User Computer transience
    /// </summary>
    hostNormal = 0,

    /// <summary>
    /// Terminal Services Host Session transience
    /// </summary>
    hostTerminalServicesSession = 1,

    /// <summary>
    /// Host On Demand transience
    /// </summary>
    hostHostOnDemand = 2,

    /// <summary>
    /// Load Test Simulation Host transience
    /// </summary>
    hostLoadTestSimulation = 3,

    /// <summary>
    /// Host for Transient VDI transience
    /// </summary>
    hostTransientVDI = 4,

    /// <summary>
    /// Pinned Host On Demand transience
    /// </summary>
    hostHostOnDemandPinned = 5,

    /// <summary>
    /// Mobile Host transience
    /// </summary>
    hostMobileHost = 6,

    /// <summary>
    /// Dummy Host last transience value
    /// </summary>
    hostTransienceLast = 6
  }

  /// <summary>
  /// Security enum denoting what type of hosts this controlling account can manage
  /// </summary>
  public enum HostType
  {
    Physical = HostTypeWorkstation,
    /// <summary>
    /// Host type Invalid
    /// </summary>
    hostTypeInvalid = 0,

    /// <summary>
    /// Host type Worksation Computer
    /// </summary>
    HostTypeWorkstation = 1,

    /// <summary>
    /// Host type User Computer
    /// </summary>
    HostTypeUser = 2
  }

  /// <summary>
  /// host grouping policy operational modes
  /// </summary>
  public enum HostGroupingPolicy
  {
    /// <summary>
    /// use grouping to managed hosts
    /// </summary>
    hostgrouppolicyManagement = 0,

    /// <summary>
    /// use grouping to assign permissions on hosts
    /// </summary>
    hostgrouppolicyRuleGroupsOnly = 1,

    /// <summary>
    /// use grouping to assign host permissions on a host even if the host is  or does not match the filter
    /// </summary>
    hostgrouppolicyAdditiveOnly = 2,

    /// <summary>
    /// use grouping to assign permissions on hosts that match the filter, and
    /// manage hosts that only match the filter
    /// </summary>
    hostgrouppolicyManageIfMatched = 3
  }

  /// <summary>
  /// host grouping rule types
  /// </summary>
  public enum HostGroupingRuleType
  {
    PreMappedGroup = hostgroupruleOrganizationalUnit,
    Subnet = hostgroupruleIPv4Address,
    DomainTag = hostgroupruleExtensionTag,
    ADSubGroup = hostgroupruleSecurityGroups,
    /// <summary>
    /// host grouping rule per organizational unit
    /// </summary>
    hostgroupruleOrganizationalUnit = 0,

    /// <summary>
    /// host grouping rule per ip address
    /// </summary>
    hostgroupruleIPv4Address = 1,

    /// <summary>
    /// host grouping rule per extension tag
    /// </summary>
    hostgroupruleExtensionTag = 2,

    /// <summary>
    /// host grouping rule per group membership
    /// </summary>
    hostgroupruleSecurityGroups = 3
  }

  /// <summary>
  /// Event type of activity generated by the proxy system
  /// </summary>
  public enum EventType : uint
  {
    /// <summary>
    /// normal event
    /// </summary>
    eventTypeNormal = 0x00000000,

  }

  /// <summary>
  /// Last status of the host
  /// </summary>
  public enum LastHostStatus
  {
    Ready = Ok,
    neverConnected = New,
    /// <summary>
    /// last status of the host is ok
    /// </summary>
    Ok = 0,

    /// <summary>
    /// last status of the host is new
    /// </summary>
    New = -1978920954,

    /// <summary>
    /// last status of the host is unreachable01
    /// </summary>
    Unreachable01 = -1073430527,

    /// <summary>
    /// last status of the host is unreachable4D
    /// </summary>
    Unreachable4D = -1073430451,

    /// <summary>
    /// last status of the host is unreachable4E
    /// </summary>
    Unreachable4E = -1073430450,

    /// <summary>
    /// last status of the host is unreachable50
    /// </summary>
    Unreachable50 = -1073430448,

    /// <summary>
    /// last status of the host is unreachable2C
    /// </summary>
    Unreachable2C = -1978920916,

    /// <summary>
    /// last status of the host is offline
    /// </summary>
    Offline = -1978920950,

    /// <summary>
    /// last status of the host is autherror09
    /// </summary>
    AuthError09 = -1073430519,

    /// <summary>
    /// last status of the host is autherror0A
    /// </summary>
    AuthError0A = -1073430518,

    /// <summary>
    /// last status of the host is autherro018
    /// </summary>
    AuthError18 = -1073430504,

    /// <summary>
    /// last status of the host is autherro01C
    /// </summary>
    AuthError1C = -1073430500,

    /// <summary>
    /// last status of the host not at last home
    /// </summary>
    NotAtHome = -1978920948,

    /// <summary>
    /// last status of the host is no reverse connection
    /// </summary>
    NoReverseConnection = -1978920913,

    /// <summary>
    /// last status of the host is application timeout
    /// </summary>
    ApplicationTimeout = -1978728180
  }

  /// <summary>
  /// Host image type
  /// </summary>
  public enum ImageType
  {
    Jpeg = imagetypeJPEG,
    Hextile = imagetypeHextile,
    H264 = imagetypeH264,
    /// <summary>
    /// image type JPEG
    /// </summary>
    imagetypeJPEG = 1,

    /// <summary>
    /// image type HDPhoto
    /// </summary>
    imagetypeHDPhoto = 2,

    /// <summary>
    /// image type JPEG2000
    /// </summary>
    imagetypeJPEG2000 = 3,

    /// <summary>
    /// image type Hextile
    /// </summary>
    imagetypeHextile = 4,

    /// <summary>
    /// image type Bitmap
    /// </summary>
    imagetypeBMP = 5,

    /// <summary>
    /// image type Bitmap XOR
    /// </summary>
    imagetypeBMPXOR = 6,

    /// <summary>
    /// image type H264
    /// </summary>
    imagetypeH264 = 7
  }

  /// <summary>
  /// Configuration Server On Demand Commands serial numbers
  /// </summary>
  public enum OnDemandAppsMode
  {
    /// <summary>
    /// Webconsole(2.x) like sessions to wmi
    /// </summary>
    webconsole = 0,

    /// <summary>
    /// Sessions like oemhosted application
    /// </summary>
    oemhosted = 1,

    /// <summary>
    /// Customized Sessions pointing to external url of another wmi provider
    /// </summary>
    custom = 2,

    /// <summary>
    /// Unknown session type
    /// </summary>
    unknown = 99
  }

  #region WebServiceObjects

  /// <summary>
  /// ActionOnDisconnect enum
  /// </summary>
  public enum ActionOnDisconnect
  {
    /// <summary>
    /// Take No action on disconnect
    /// </summary>
    None = 0,

    /// <summary>
    /// Lock system on disconnect
    /// </summary>
    Lock,

    /// <summary>
    /// Reboot on disconnect
    /// </summary>
    Reboot
  }

  /// <summary>
  /// Operation modes for Auditing file rollover
  /// </summary>
  public enum AuditFileRollover
  {
    /// <summary>
    /// Auditing log file rollover happens every 6 hours
    /// </summary>
    auditFileRolloverMin = 6,

    /// <summary>
    /// Auditing log file rollover happens in every 24 hours (daily)
    /// </summary>
    auditFileRolloverDaily = 24,

    /// <summary>
    /// Auditing log file rollover happens in every 168 hours (weekly)
    /// </summary>
    auditFileRolloverWeekly = 168
  }

  /// <summary>
  /// Certificate error actions
  /// </summary>
  public enum CertErrorAction
  {
    /// <summary>
    /// Take no action on cert error
    /// </summary>
    certNone = -1,

    /// <summary>
    /// Reject the presented cert on error
    /// </summary>
    certReject = 0,

    /// <summary>
    /// Accept the presented cert with error
    /// </summary>
    certAcceptCertWithError = 1,

    /// <summary>
    /// Accept any cert action
    /// </summary>
    certAcceptAny = 2
  }

  /// <summary>
  /// Alert Parameter Data Types
  /// </summary>
  public enum AlertParamDataType
  {
    /// <summary>
    /// Parameter data type is string
    /// </summary>
    paramtypeString = 0,

    /// <summary>
    /// Parameter data type is integer
    /// </summary>
    paramtypeInteger = 1,

    /// <summary>
    /// Parameter data type is datetime
    /// </summary>
    paramtypeDateTime = 2,

    /// <summary>
    /// Parameter data type is an IPAddress
    /// </summary>
    paramtypeIPAddress = 3,

    /// <summary>
    /// Parameter data type is duration seconds (a specific type of integer)
    /// </summary>
    paramtypeDurationSeconds = 4,

    /// <summary>
    /// Parameter data type is a text string containing protocol and a port number (webservice utilities provide ease of use with this type)
    /// </summary>
    paramtypeProtocolAndPort = 5,

    /// <summary>
    /// Paramater data type is a boolean.
    /// </summary>
    paramtypeBoolean = 6,

    /// <summary>
    /// Paramater data type is a string containing combination of hex values grouped together using bitwise operations
    /// </summary>
    paramtypeFlags = 7,

    /// <summary>
    /// Paramater data type is a GUID typically created through the printf operation on GUID
    /// </summary>
    paramtypeGuidFormatted = 8,

    /// <summary>
    /// Paramater data type is wksTESTKEY
    /// </summary>
    paramtypeWksKey = 9,

    /// <summary>
    /// Paramater data type is Enum
    /// </summary>
    paramtypeEnum = 10,

    /// <summary>
    /// Paramater data type is a File
    /// </summary>
    paramtypeFile = 11
  }

  /// <summary>
  /// Actions that an alert can trigger
  /// </summary>
  public enum AlertAction
  {
    /// <summary>
    /// Action is for alert to send a text message
    /// </summary>
    actionSendEmail = 0,

    /// <summary>
    /// Action is for alert to begin recording a host's host
    /// </summary>
    actionBeginRecording = 1
  }

  /// <summary>
  /// Display Modes which Host supports
  /// </summary>
  public enum DisplayMode
  {
    /// <summary>
    /// DisplayMode supports Text
    /// </summary>
    SCREENRESOLUTION_DISPLAYMODE_TEXT = 0x0001,

    /// <summary>
    /// DisplayMode supports Graphics
    /// </summary>
    SCREENRESOLUTION_DISPLAYMODE_GRAPHICS = 0x0002,

    /// <summary>
    /// DisplayMode supports Media
    /// </summary>
    SCREENRESOLUTION_DISPLAYMODE_MEDIA = 0x0004,

    /// <summary>
    /// DisplayMode supports Mask
    /// </summary>
    SCREENRESOLUTION_DISPLAYMODE_MASK = 0x000F,

    /// <summary>
    /// DisplayMode supports Mixed
    /// </summary>
    SCREENRESOLUTION_DISPLAYMODE_MIXED = 0x0010
  }

  /// <summary>
  /// Group types
  /// </summary>
  public enum GroupType : uint
  {
    Normal = groupTypeNormal,
    System = groupTypeSystem,
    AD = groupTypeActiveDirectory,
    Sticky = groupTypeSticky,
    AllHosts = groupTypeManagedHosts,
    SystemInfo = groupTypeSystemInfo,
    TransientHosts = groupTypeTransientHosts,
    TerminalServices = groupTypeTerminalServices,
    UnmanagedHosts = groupTypeUnmanagedHosts,
    MyHosts = groupTypeMyHosts,
    /// <summary>
    /// Normal group type
    /// </summary>
    groupTypeNormal = 0x00000000,

    /// <summary>
    /// Group type system flags
    /// </summary>
    groupTypeSystemFlags = 0xFF000000,

    /// <summary>
    /// Group type system
    /// </summary>
    groupTypeSystem = 0x40000000,

    /// <summary>
    /// Group type ActiveDirectory
    /// </summary>
    groupTypeActiveDirectory = 0x20000000,

    /// <summary>
    /// this group is not actually stored but created
    /// by group policy module at runtime
    /// </summary>
    groupTypeVirtual = 0x80000000,

    /// <summary>
    /// staff can create, rename and delete a user defined group, 
    /// move hosts in and out of the group
    /// </summary>
    groupTypeUserEditable = 0x00FF0000,

    /// <summary>
    /// created at runtime if group policy is not based on names
    /// </summary>
    groupTypeSticky = 0x00010000,

    /// <summary>
    /// group that is automatically maintained to contain all active hosts
    /// </summary>
    groupTypeManagedHosts = 0x40000001,

    /// <summary>
    /// group that contains all system information hosts
    /// </summary>
    groupTypeSystemInfo = 0x40000002,

    /// <summary>
    /// group that contains all debugging hosts
    /// </summary>
    groupTypeDebugging = 0x40000004,

    /// <summary>
    /// system group that contains all transient hosts
    /// </summary>
    groupTypeTransientHosts = 0x40000008,

    /// <summary>
    /// system group that contains all terminal services hosts
    /// </summary>
    groupTypeTerminalServices = 0x40000010,

    /// <summary>
    /// system group that contains all unmananged hosts
    /// </summary>
    groupTypeUnmanagedHosts = 0x40000020,

    /// <summary>
    /// created at runtime if group policy is not based on names
    /// </summary>
    groupTypeMyHosts = 0xC0000040
  }

  /// <summary>
  /// JSON result status
  /// </summary>
  public enum JSONStatus
  {
    /// <summary>
    /// JSON result is OK
    /// </summary>
    OK = 0,

    /// <summary>
    /// JSON result is Error
    /// </summary>
    Error = 1,

    /// <summary>
    /// JSON result is Fatal
    /// </summary>
    Fatal = 2,

    /// <summary>
    /// JSON result is FatalRedirect
    /// </summary>
    FatalRedirect = 3,

    /// <summary>
    /// JSON result is Warning
    /// </summary>
    Warning = 4
  }

  #endregion

  /// <summary>
  /// Host transience as the recordings list names it; the values are HostTransience's.
  /// </summary>
  public enum TransienceTypes
  {
    TsRecording = HostTransience.hostTerminalServicesRecordingID,
    HodRecording = HostTransience.hostHostOnDemandRecordingID,
    VdiRecording = HostTransience.hostTransientVDIRecordingID,
    NotTransient = HostTransience.hostNormal,
    RdsHost = HostTransience.hostTerminalServicesSession,
    HodHost = HostTransience.hostHostOnDemand,
    VdiHost = HostTransience.hostTransientVDI,
    PhodHost = HostTransience.hostHostOnDemandPinned
  }

  /// <summary>
  /// Alert trigger rule types; the code names only the recording-completed rule.
  /// </summary>
  public enum RuleType
  {
    RecordingCompleted = 1
  }

  /// <summary>
  /// Rights on a group, on the hosts in it and on their sessions, as the hosted-mode group list
  /// grants them. The code gives no values; these are single bits of the specific-rights part
  /// of the masks.
  /// </summary>
  public enum GroupAccess
  {
    Read = 0x1
  }

  [System.Flags]
  public enum GroupHostAccess
  {
    None = 0,
    ResolveHost = 0x1,
    HostKeys = 0x2,
    VncConnect = 0x4
  }

  [System.Flags]
  public enum GroupSessionAccess
  {
    None = 0,
    Control = 0x1,
    Key = 0x2
  }

  /// <summary>
  /// The user categories that hosted mode lets reach hosts; the values are UserCategoryEnum's.
  /// </summary>
  public enum IdentityCategories
  {
    Administrator = UserCategoryEnum.usercatAdministrator,
    User = UserCategoryEnum.usercatMaster,
    Web = UserCategoryEnum.usercatPersonal
  }

  /// <summary>
  /// Host transience as the host list's pin marks it; the values are HostTransience's.
  /// </summary>
  public enum PersistenceType
  {
    Changing = HostTransience.hostHostOnDemandPinned
  }
}
