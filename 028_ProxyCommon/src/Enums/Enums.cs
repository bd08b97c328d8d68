namespace Proxy.Common.Enums
{
  #region Console Enums

  /// <summary>
  /// Typing groups that define the console workspace of hosts or users
  /// </summary>
  public enum GroupListDisplayMode
  {
    /// <summary>
    /// default
    /// </summary>
    None = 0,

    /// <summary>
    /// Host Group Display Mode
    /// </summary>
    StationGroup = 1,

    /// <summary>
    /// User Group Display Mode
    /// </summary>
    AccountGroup = 2,

    /// <summary>
    /// User Group Display Mode
    /// </summary>
    UserImportWizard = 3,

    /// <summary>
    /// Host Group Display Mode for AutoRecording UI
    /// </summary>
    AutoRecording = 4
  }

  /// <summary>
  /// Host's access permission & control settings
  /// </summary>
  public enum HostAccess
  {
    AccessPermitted = accessPermit,
    AccessLocked = accessLocked,
    AccessTimezone = accessTime,
    /// <summary>
    /// Option that permits access and control of remote machine
    /// </summary>
    accessPermit = 0,

    /// <summary>
    /// Option that locks access and control of remote machine
    /// </summary>
    accessLocked = 1,

    /// <summary>
    /// Option that limits access and control of remote machine to defined time period
    /// </summary>
    accessTime = 2
  }

  /// <summary>
  /// Host's blank screen settings
  /// </summary>
  public enum BlankScreen
  {
    BlankPermitted = BlankPermit,
    /// <summary>
    /// Option to blank screen for all admin users switching to host by default
    /// </summary>
    BlankAlways = 0,

    /// <summary>
    /// Option to not blank screen for admin users switching to host 
    /// </summary>
    BlankPermit = 1,

    /// <summary>
    /// Option to blank screen for admin users switching to host and to provide capability
    /// for the remote admin/user to control whether screen will be blanked or not
    /// </summary>
    BlankNever = 2
  }


  /// <summary>
  /// Host's management control settings
  /// </summary>
  public enum HostManagement
  {
    /// <summary>
    /// Option to manage neither computer nor user
    /// </summary>
    ManageNone = 0,

    /// <summary>
    /// Option to manage only computer
    /// </summary>
    ManageWorkstations = 1,

    /// <summary>
    /// Option to manage only user
    /// </summary>
    ManageUsers = 2,

    /// <summary>
    /// Option to manage komputer & user
    /// </summary>
    ManageBoth = 3,
  }

  /// <summary>
  /// Host's Manage Visual Effects Settings
  /// </summary>
  public enum ManageVisualEffectsMode
  {
    ManageAlways = manageAlways,
    ManagePermitted = managePermit,
    ManageNever = manageNever,
    /// <summary>
    /// Option to display visual effects always
    /// </summary>
    manageAlways = 0,

    /// <summary>
    /// Option to display visual effects when permitted
    /// </summary>
    managePermit = 1,

    /// <summary>
    /// Option to not display visual effects
    /// </summary>
    manageNever = 2
  }

  /// <summary>
  /// Host's Conection Notification Settings
  /// </summary>
  public enum HostNotifications
  {
    ConnectDisconnect = NotifyOnConnectDisconnect,
    FileTransferOperations = NotifyOnFileTransferOperations,
    ShowActiveUsersAtConnect = NotifyShowActiveUsersAtConnect,
    /// <summary>
    /// Option to notify on connect & disconnect only
    /// </summary>
    NotifyOnConnectDisconnect = 1,

    /// <summary>
    /// Option to notify on file transfer operations only
    /// </summary>
    NotifyOnFileTransferOperations = 2,

    /// <summary>
    /// Option to show active users at connect
    /// </summary>
    NotifyShowActiveUsersAtConnect = 65536,
  }

  /// <summary>
  /// Host's EndUser Authentication Settings
  /// </summary>
  public enum HostPermission
  {
    PermitNone = permitNone,
    PermitGrant = permitGrant,
    PermitRequest = permitRequest,
    /// <summary>
    /// Option to authenticate end user as none
    /// </summary>
    permitNone = 0,

    /// <summary>
    /// Option to grant access permission for video mirroring to administrator
    /// </summary>
    permitGrant = 1,

    /// <summary>
    /// Option to request access permission for video mirroring from end user
    /// </summary>
    permitRequest = 2
  }

  /// <summary>
  /// Host's Protocol and Port Settings
  /// </summary>
  public enum OperationModeEnum
  {
    /// <summary>
    /// Option to open direct incoming connection not going through gateway
    /// </summary>
    opmodeManagedHosts = 1,

    /// <summary>
    /// Option to open reverse connection going through gateway
    /// </summary>
    opmodeConcurrentUsers = 2,

    /// <summary>
    /// Only valid if system wide operation model is Concurrent User,
    /// opens reverse connection bypassing gateway
    /// </summary>
    opmodeMultiTenant = 3
  }

  /// <summary>
  /// Host's proxy access control settings
  /// </summary>
  public enum AccessMode
  {
    AccessModeGrant = grantAllExcept,
    AccessModeDeny = denyAllExcept,
    granted = grantAllExcept,
    denied = denyAllExcept,
    /// <summary>
    /// grant all except mentioned hosts
    /// </summary>
    grantAllExcept = 0,

    /// <summary>
    /// deny all except mentioned hosts
    /// </summary>
    denyAllExcept = 1
  }

  /// <summary>
  /// Console top level tabs 
  /// </summary>
  public enum ConsoleSettingGroup
  {
    /// <summary>
    /// general console settings
    /// </summary>
    General = 0,

    /// <summary>
    /// internal web console settings
    /// </summary>
    Internal = 1,

    /// <summary>
    /// external web console settings
    /// </summary>
    External = 2,

    /// <summary>
    /// hod web console settings
    /// </summary>
    HOD = 3,
  }

  /// <summary>
  /// Values follow the tab order of the host settings pages; storing or comparing them as numbers
  /// ties them to that order.
  /// </summary>
  public enum HostSettingGroup
  {
    Information = About,
    Screens = Screen,
    TSUsers = TerminalServices,
    HostSettingGroupHostStatus = Status,
    HostSettingGroupConnected = Status,
    HostSettingGroupLocalMode = General,
    APPEARANCE = General,
    HostSettingGroupAuthentication = Security,
    SECURITY = Security,
    HostSettingGroupSecurity = Options,
    TSSETTINGS = Options,
    HostSettingGroupConnection = Access,
    CONNECTION = Access,
    HostSettingGroupPerformance = Effects,
    OS_PERFORMANCE = Effects,
    HostSettingGroupProtocols = Protocols,
    PEER_TO_PEER = Protocols,
    HostSettingGroupGateways = Gateways,
    GATEWAYS = Gateways,
    HostSettingGroupScreenCapture = Screen,
    ADVANCED_SETTINGS = Screen,
    HostSettingGroupTerminalServices = TerminalServices,
    TS_ADVANCED_SETTINGS = TerminalServices,
    HostSettingGroupExtensionTags = Tags,
    APPLICATION_TAGS = Tags,
    HostStatusDiagnosticSoftware = Diagnostics,
    HostSettingGroupLicenses = Licenses,
    /// <summary>
    /// Numbering starts at zero with no gaps, so inserting a member shifts the meaning of every
    /// later value.
    /// </summary>
    Status = 0,
    General = 1,
    Security = 2,
    Options = 3,
    Access = 4,
    Effects = 5,
    Protocols = 6,
    Gateways = 7,
    Screen = 8,
    TerminalServices = 9,
    Tags = 10,
    About = 11,
    Diagnostics = 12,
    Licenses = 13,
    HostReports = 14,
  }

  /// <summary>
  /// Finer tuning of permissions.  Rules that allow accounts to perform something can differ from
  ///  their inheritance.  Each has specific management rules e.g. users cannot inherit permission
  ///  to themself
  /// </summary>
  public enum PermissionType
  {
    /// <summary>
    /// Don't know
    /// </summary>
    All,

    /// <summary>
    /// Explict permission (managed by a particular parameter type)
    /// </summary>
    Explicit,

    /// <summary>
    /// Inherited permission
    /// </summary>
    Inherited
  }

  /// <summary>
  /// Types of connection windows authentication password modes supported
  /// </summary>
  public enum ConnectionWindowAuthMode
  {
    /// <summary>
    /// Userid that should be hashed along with a guid and encrypted 
    /// with configured secret
    /// </summary>
    PWCUSer = 0,

    /// <summary>
    /// Prompt user for password everytime
    /// </summary>
    AlwaysPrompt = 1
  }

  /// <summary>
  /// Host On Demand delivery modes supported
  /// </summary>
  public enum HODFileDeliveryMode
  {
    Debug = 2,
    /// <summary>
    /// Return zipped file
    /// </summary>
    File = 0,

    /// <summary>
    /// Return as base64 encoded stream with additional wrapper in json needed to install from base64 content
    /// </summary>
    Inline = 1
  }
  /// <summary>
  /// Host on Demand context modes
  /// </summary>
  public enum HodContextMode
  {
    /// <summary>
    /// Ask from enduser upon every connection
    /// </summary>
    Ask = 0,

    /// <summary>
    /// Reuse the context created in the past
    /// </summary>
    Persist = 1,

    /// <summary>
    /// Create context on demand
    /// </summary>
    OnDemand = 2
  }

  /// <summary>
  /// For Exporting
  /// </summary>
  public enum ExportMode
  {
    /// <summary>
    /// For exporting the grid
    /// </summary>
    Grid = 0,

    /// <summary>
    /// For exporting the details page
    /// </summary>
    Details
  }

  /// <summary>
  /// For Exported Pages 
  /// </summary>
  public enum ExportPage
  {
    /// <summary>
    /// to export all the pages
    /// </summary>
    All = 0,

    /// <summary>
    /// to export the Current Page
    /// </summary>
    Current
  }

  /// <summary>
  /// For export types
  /// </summary>
  public enum ExportTo
  {
    /// <summary>
    /// for exporting to CSV
    /// </summary>
    Csv = 0,

    /// <summary>
    /// for exporting to Excel
    /// </summary>
    Excel
  }

  /// <summary>
  /// Types of context menu links
  /// </summary>
  public enum ContextMenuLinkType
  {
    /// <summary>
    /// plain text link
    /// </summary>
    Text = 0,

    /// <summary>
    /// url link
    /// </summary>
    Url = 1,

    /// <summary>
    /// javascript link
    /// </summary>
    Javascript = 2
  }

  /// <summary>
  /// State of an edited data item
  /// </summary>
  public enum DataState
  {
    None = original,
    New = added,
    eNew = added,
    Add = added,
    Deleted = removed,
    Delete = removed,
    eDelete = removed,
    Update = updated,
    eEdited = updated,
    Edit = updated,
    /// <summary>
    /// item is unchanged
    /// </summary>
    original = 0,

    /// <summary>
    /// item was added
    /// </summary>
    added = 1,

    /// <summary>
    /// item was removed
    /// </summary>
    removed = 2,

    /// <summary>
    /// item was updated
    /// </summary>
    updated = 3,

    /// <summary>
    /// change was cancelled
    /// </summary>
    cancelled = 5,

    /// <summary>
    /// unknown state
    /// </summary>
    unknown = 99
  }

  #endregion
}
