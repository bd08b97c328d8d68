/*
 * Writes a program's events to the Windows Application log and renders their message text from the
 * message file registered for the event source. PGEVTSRC holds the 32-bit event codes, whose top
 * two bits carry a severity, together with severity, facility and category constants.
 * EventLogger's constructor reads the source's EventMessageFile path from the registry, loads that
 * file as a resource-only module and registers the source. FormatEventMessage then looks up text
 * in that module, and LogEvent writes through the managed EventLog class, picking the entry type
 * from the code's severity bits. Dispose releases the module and the source handle; after that,
 * formatting yields empty strings while logging still works.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;

namespace Proxy.Windows.Utilities
{
    /// <summary>
    /// Holds values from several unrelated number spaces in one type, so some names share a value:
    /// 0x2 is at once STATUS_SEVERITY_WARNING, FACILITY_RPC_RUNTIME and PRXCAT_HOST_CHECK, and 0x3
    /// is shared the same way. For a shared value, Enum.ToString may return any of the names, so
    /// compare numbers rather than printed names.
    /// </summary>
    public enum PGEVTSRC : uint
    {
        /// <summary>
        /// These are the two-bit severity values that sit in bits 30 and 31 of each PRXMSG code.
        /// LogEvent shifts a masked code right by 30 and compares the result against
        /// STATUS_SEVERITY_ERROR and STATUS_SEVERITY_WARNING.
        /// </summary>
        STATUS_SEVERITY_SUCCESS = 0x0,
        STATUS_SEVERITY_INFORMATIONAL = 0x1,
        STATUS_SEVERITY_WARNING = 0x2,
        STATUS_SEVERITY_ERROR = 0x3,
        /// <summary>
        /// Facility numbers occupy bits 16 to 27 of a message code: 0x42020064 carries 0x202,
        /// 0x42030190 carries 0x203, 0x42040258 carries 0x204 and 0x420501F4 carries 0x205.
        /// </summary>
        FACILITY_RPC_RUNTIME = 0x2,
        FACILITY_RPC_STUBS = 0x3,
        FACILITY_IO_ERROR_CODE = 0x4,
        FACILITY_GATEWAYSERVICE_ERROR_CODE = 0x202,
        FACILITY_WEBCONSOLE_ERROR_CODE = 0x203,
        FACILITY_AUTHMGR_ERROR_CODE = 0x204,
        FACILITY_TERMINALCLIENT_ERROR_CODE = 0x205,
        // the categories
        PRXCAT_GENERAL = 0x00000001,
        /// <summary>
        /// Category numbers run from 1 to 7 as plain small integers, and they are not packed into
        /// the message codes the way severity and facility are.
        /// </summary>
        PRXCAT_HOST_CHECK = 0x00000002,
        PRXCAT_GATEWAY_CHECK = 0x00000003,
        PRXCAT_SETTINGS_CHECK = 0x00000004,
        PRXCAT_GROUP_CHECK = 0x00000005,
        PRXCAT_SESSION_CHECK = 0x00000006,
        PRXCAT_OPERATION_CHECK = 0x00000007,
        // the messages
        PRXMSG_SERVICE_STARTED = 0x42020064,
        PRXMSG_SERVICE_STOPPING = 0x42020065,
        PRXMSG_SERVICE_STOPPED = 0x42020066,
        /// <summary>
        /// Codes starting with 0xC carry severity 3 and are logged as Error, those starting with
        /// 0x8 carry severity 2 and are logged as Warning, and those starting with 0x4 carry
        /// severity 1 and are logged as Information.
        /// </summary>
        PRXMSG_SERVICE_ABORT = 0xC2020067,
        PRXMSG_WIN32_ERROR = 0xC2020068,
        PRXMSG_CANT_VERIFY_DATABASE = 0xC2020069,
        PRXMSG_DEMO_EXPIRED = 0x4202006A,
        PRXMSG_CANT_ACCESS_REGISTRY = 0xC202006B,
        PRXMSG_CANT_ACCESS_DATADIR = 0xC202006C,
        PRXMSG_CANT_ACCESS_RECORDINGDIR = 0xC202006D,
        PRXMSG_CANT_ACCESS_AUDITDIR = 0xC202006E,
        PRXMSG_SETTINGS_ERROR = 0xC202006F,
        PRXMSG_MISSING_SPN = 0xC2020070,
        PRXMSG_DATABASE_PARAMS_ERROR = 0xC2020071,
        PRXMSG_DATABASE_ACCESS_ERROR = 0xC2020072,
        PRXMSG_DATABASE_ACCESS_RESTORED = 0xC2020073,
        PRXMSG_ERROR_READING_SAVED_EVENTS = 0xC2020074,
        PRXMSG_INITIALIZATION_DATABASE_ERROR = 0x82020078,
        PRXMSG_INITIALIZATION_DATABASE_COMPLETE = 0x42020079,
        PRXMSG_INITIALIZATION_DISCOVERY_COMPLETE = 0x4202007A,
        PRXMSG_INITIALIZATION_DISCOVERY_ERROR = 0xC202007B,
        /// <summary>
        /// Web console codes carry facility 0x203 and low numbers from 0x190 (400); numbers skipped
        /// in the sequence, such as 0x196, have no member here.
        /// </summary>
        PRXMSG_WEBCONSOLE_SERVICE_STARTED = 0x42030190,
        PRXMSG_WEBCONSOLE_SERVICE_STOPPING = 0x42030191,
        PRXMSG_WEBCONSOLE_SERVICE_STOPPED = 0x42030192,
        PRXMSG_WEBCONSOLE_SERVICE_ABORT = 0xC2030193,
        PRXMSG_WEBCONSOLE_WIN32_ERROR = 0xC2030194,
        PRXMSG_WEBCONSOLE_CANT_VERIFY_DATABASE = 0xC2030195,
        PRXMSG_WEBCONSOLE_CANT_ACCESS_REGISTRY = 0xC2030197,
        PRXMSG_WEBCONSOLE_SETTINGS_ERROR = 0xC203019B,
        PRXMSG_WEBCONSOLE_MISSING_SPN = 0xC203019C,
        PRXMSG_WEBCONSOLE_DATABASE_PARAMS_ERROR = 0xC203019D,
        PRXMSG_WEBCONSOLE_DATABASE_ACCESS_ERROR = 0xC203019E,
        PRXMSG_WEBCONSOLE_DATABASE_ACCESS_RESTORED = 0xC203019F,
        PRXMSG_WEBCONSOLE_INITIALIZATION_DATABASE_ERROR = 0x820301A4,
        PRXMSG_WEBCONSOLE_INITIALIZATION_DATABASE_COMPLETE = 0x420301A5,
        PRXMSG_WEBCONSOLE_INITIALIZATION_DISCOVERY_COMPLETE = 0x420301A6,
        PRXMSG_WEBCONSOLE_INITIALIZATION_DISCOVERY_ERROR = 0xC20301A7,
        /// <summary>
        /// Terminal client codes carry facility 0x205 and low numbers from 0x1F4 (500).
        /// </summary>
        PRXMSG_TERMINALCLIENT_SERVICE_STARTED = 0x420501F4,
        PRXMSG_TERMINALCLIENT_SERVICE_STOPPING = 0x420501F5,
        PRXMSG_TERMINALCLIENT_SERVICE_STOPPED = 0x420501F6,
        PRXMSG_TERMINALCLIENT_SERVICE_ABORT = 0xC20501F7,
        PRXMSG_TERMINALCLIENT_WIN32_ERROR = 0xC20501F8,
        PRXMSG_TERMINALCLIENT_CANT_VERIFY_DATABASE = 0xC20501F9,
        PRXMSG_TERMINALCLIENT_CANT_ACCESS_REGISTRY = 0xC20501FB,
        PRXMSG_TERMINALCLIENT_SETTINGS_ERROR = 0xC20501FF,
        PRXMSG_TERMINALCLIENT_MISSING_SPN = 0xC2050200,
        PRXMSG_TERMINALCLIENT_DATABASE_PARAMS_ERROR = 0xC2050201,
        PRXMSG_TERMINALCLIENT_DATABASE_ACCESS_ERROR = 0xC2050202,
        PRXMSG_TERMINALCLIENT_DATABASE_ACCESS_RESTORED = 0xC2050203,
        PRXMSG_TERMINALCLIENT_INITIALIZATION_DATABASE_ERROR = 0x82050208,
        PRXMSG_TERMINALCLIENT_INITIALIZATION_DATABASE_COMPLETE = 0x42050209,
        /// <summary>
        /// AUTHMGR codes carry facility 0x204 and low numbers from 0x258 (600).
        /// </summary>
        PRXMSG_AUTHMGR_SERVICE_STARTED = 0x42040258,
        PRXMSG_AUTHMGR_SERVICE_STOPPING = 0x42040259,
        PRXMSG_AUTHMGR_SERVICE_STOPPED = 0x4204025A,
        PRXMSG_AUTHMGR_SERVICE_ABORT = 0xC204025B,
        PRXMSG_AUTHMGR_WIN32_ERROR = 0xC204025C,
        PRXMSG_AUTHMGR_CANT_VERIFY_DATABASE = 0xC204025D,
        PRXMSG_AUTHMGR_CANT_ACCESS_REGISTRY = 0xC204025F,
        PRXMSG_AUTHMGR_SETTINGS_ERROR = 0xC2040263,
        PRXMSG_AUTHMGR_MISSING_SPN = 0xC2040264,
        PRXMSG_AUTHMGR_DATABASE_PARAMS_ERROR = 0xC2040265,
        PRXMSG_AUTHMGR_DATABASE_ACCESS_ERROR = 0xC2040266,
        PRXMSG_AUTHMGR_DATABASE_ACCESS_RESTORED = 0xC2040267,
        PRXMSG_AUTHMGR_INITIALIZATION_DATABASE_ERROR = 0x8204026C,
        PRXMSG_AUTHMGR_INITIALIZATION_DATABASE_COMPLETE = 0x4204026D,
        /// <summary>
        /// From here on every code is in facility 0x202 again, and the low 16 bits group related
        /// events into blocks, such as 0xC8 (200) for polling and host status and 0x12C (300) for
        /// connection failures and maintenance tasks.
        /// </summary>
        PRXMSG_POLL_STARTED = 0x420200C8,
        PRXMSG_POLL_COMPLETED = 0x420200C9,
        PRXMSG_UPDATE_HOST_STATUS = 0x420200CA,
        PRXMSG_HOST_REVERSE_CONNECT = 0x420200CB,
        PRXMSG_NEW_WORKSTATION = 0x420200CC,
        PRXMSG_NEW_USER = 0x420200CD,
        PRXMSG_HOST_STATUS_FAILED = 0x420200CE,
        PRXMSG_HOST_SETTINGS_CHANGED = 0x420200CF,
        PRXMSG_HOST_CONTROL_CONNECTION_OPENED = 0x420200D0,
        PRXMSG_HOST_CONTROL_CONNECTION_CLOSED = 0x420200D1,
        PRXMSG_DUPLICATE_HOST_GUID = 0x420200D2,
        PRXMSG_HOST_DID_TEST_CONNECTION = 0x420200D3,
        PRXMSG_MASTER_CONNECTION_FAILED = 0x8202012C,
        PRXMSG_ADMIN_CONNECTION_FAILED = 0x8202012D,
        PRXMSG_INBOUND_CONNECTION_FAILED = 0x8202012E,
        PRXMSG_HOST_REVERSE_CONNECTION_FAILED = 0x8202012F,
        PRXMSG_REVERSE_CONNECTION_FAILED = 0x82020130,
        PRXMSG_NETWORK_ADDRESS_CHANGED = 0x42020131,
        PRXMSG_DELETEOLDLOGFILES_STARTED = 0x42020132,
        PRXMSG_DELETEOLDLOGFILES_ENDED = 0x42020133,
        PRXMSG_DELETEOLDRECORDINGS_STARTED = 0x42020134,
        PRXMSG_DELETEOLDRECORDINGS_ENDED = 0x42020135,
        PRXMSG_COMPACTDATABASE_STARTED = 0x42020136,
        PRXMSG_COMPACTDATABASE_ENDED = 0x42020137,
        PRXMSG_DELETEOLDHOSTS_STARTED = 0x42020138,
        PRXMSG_DELETEOLDHOSTS_ENDED = 0x42020139,
        PRXMSG_INBOUND_BAD_PASSWORD_THROTTLE = 0x8202013A,
        PRXMSG_HOST_REVERSE_CONNECTION_REJECTED = 0x8202013B,
        PRXMSG_CLEANEMPTYADGROUPS_STARTED = 0x4202013C,
        PRXMSG_CLEANEMPTYADGROUPS_ENDED = 0x4202013D,
        PRXMSG_UNKNOWN_HOST_REVERSE_CONNECTION_FAILED = 0x8202013E,
        PRXMSG_STOPOLDHODS_STARTED = 0x42020140,
        PRXMSG_STOPOLDHODS_ENDED = 0x42020141,
        PRXMSG_CHECKWEBCONSOLECERTIFICATE_STARTED = 0x42020142,
        PRXMSG_CHECKWEBCONSOLECERTIFICATE_ENDED = 0x42020143,
        PRXMSG_CHECKWEBCONSOLECERTIFICATE_NOTFOUND = 0x42020144,
        PRXMSG_PRXGW_CONNECTION_LICENSE_LIMIT = 0x420202BC,
        PRXMSG_INPUTCONTROL_LICENSE_LIMIT = 0x820202BD,
        PRXMSG_PRXGW_CONNECTION_LICENSE_OVERAGE = 0x420202BE,
        PRXMSG_PRXGW_CONNECTION_CATEGORY_UNKNOWN = 0x420202BF,
        PRXMSG_PRXGW_CONNECTION_NOSUBSCRIPTION = 0x420202C0,
        PRXMSG_PRXGW_CONNECTION_SUBSCRIPTION_LIMIT = 0x420202C1,
        PRXMSG_INPUTCONTROL_SUBSCRIPTION_LIMIT = 0x820202C2,
        PRXMSG_ADMIN_CONNECTION_OPENED = 0x42020320,
        PRXMSG_ADMIN_CONNECTION_CLOSED = 0x42020321,
        PRXMSG_ADMIN_CONNECTION_DENIED = 0x82020322,
        PRXMSG_MASTER_CONNECTION_OPENED = 0x4202032A,
        PRXMSG_MASTER_CONNECTION_CLOSED = 0x4202032B,
        PRXMSG_MASTER_CONNECTION_DENIED = 0x8202032C,
        PRXMSG_HOST_CONNECTION_OPENED = 0x42020334,
        PRXMSG_HOST_CONNECTION_CLOSED = 0x42020335,
        PRXMSG_HOST_CONNECTION_DENIED = 0x82020336,
        PRXMSG_HOST_CONNECTION_GRANTED = 0x42020337,
        PRXMSG_HOST_CONNECTION_REJECTED = 0x82020338,
        PRXMSG_HOST_CONNECTION_NOT_CONNECTED = 0x8202033A,
        PRXMSG_HOST_CONNECTION_FAILED = 0x8202033B,
        PRXMSG_RECORDING_HOST_DENIED = 0x82020340,
        PRXMSG_RECORDING_HOST_GRANTED = 0x42020341,
        PRXMSG_RECORDING_HOST_CANCEL = 0x42020342,
        PRXMSG_RECORDING_HOST_CANCEL_DENIED = 0x42020343,
        PRXMSG_RECORDING_HOST_MODIFY = 0x42020344,
        PRXMSG_RECORDING_HOST_MODIFY_DENIED = 0x42020345,
        PRXMSG_SESSION_PLAYBACK_BEGIN = 0x42020348,
        PRXMSG_SESSION_PLAYBACK_END = 0x42020349,
        PRXMSG_SESSION_PLAYBACK_DENIED = 0x8202034A,
        PRXMSG_SESSION_PLAYBACK_GRANTED = 0x4202034B,
        PRXMSG_RECORDINGFILE_CONNECTION_CREATED = 0x42020352,
        PRXMSG_RECORDINGFILE_CONNECTION_CLOSED = 0x42020353,
        PRXMSG_RECORDINGFILE_CONNECTION_OPENED_FOR_PLAYBACK = 0x42020354,
        PRXMSG_RECORDINGFILE_RECEIVINGDATA = 0x4202035B,
        PRXMSG_ADMIN_IPC_SENT = 0x420203E8,
        PRXMSG_ADMIN_IPC_DENIED = 0x820203E9,
        PRXMSG_ADMIN_NOTIFICATIONS_ENABLED = 0x420203EA,
        PRXMSG_ADMIN_NOTIFICATIONS_DENIED = 0x820203EB,
        PRXMSG_ADMIN_CLIENT_NOTIFICATIONS_ENABLED = 0x420203EC,
        PRXMSG_ADMIN_CLIENT_NOTIFICATIONS_DENIED = 0x820203ED,
        PRXMSG_ADMIN_GROUPS_REORDERED = 0x420203EE,
        PRXMSG_ADMIN_REORDER_DENIED = 0x820203EF,
        PRXMSG_ADMIN_DELETED = 0x420203F0,
        PRXMSG_ADMIN_DELETE_DENIED = 0x820203F1,
        PRXMSG_ADMIN_MODIFIED = 0x420203F2,
        PRXMSG_ADMIN_MODIFY_DENIED = 0x820203F3,
        PRXMSG_ADMIN_QUERIED = 0x420203F4,
        PRXMSG_ADMIN_QUERY_DENIED = 0x820203F5,
        PRXMSG_ADMIN_CREATE_GROUP = 0x420203F6,
        PRXMSG_ADMIN_CREATE_GROUP_DENIED = 0x820203F7,
        PRXMSG_ADMIN_MANAGE_HOST = 0x420203F8,
        PRXMSG_ADMIN_MANAGE_DENIED = 0x820203F9,
        PRXMSG_ADMIN_UNMANAGE_HOST = 0x420203FA,
        PRXMSG_ADMIN_UNMANAGE_DENIED = 0x820203FB,
        PRXMSG_ADMIN_CREATE_HOST = 0x420203FC,
        PRXMSG_ADMIN_CREATE_HOST_DENIED = 0x820203FD,
        PRXMSG_ADMIN_DELETE_VIEWER = 0x420203FE,
        PRXMSG_ADMIN_DELETE_VIEWER_DENIED = 0x820203FF,
        PRXMSG_ADMIN_POLLNOW = 0x42020400,
        PRXMSG_ADMIN_POLLNOW_DENIED = 0x82020401,
        PRXMSG_ADMIN_DELETE_ACTIVEHOST = 0x42020402,
        PRXMSG_ADMIN_DELETE_ACTIVEHOST_DENIED = 0x82020403,
        PRXMSG_ADMIN_QUERY_ACTIVEHOST = 0x42020404,
        PRXMSG_ADMIN_QUERY_ACTIVEHOST_DENIED = 0x82020405,
        PRXMSG_ADMIN_HOST_PAUSED = 0x42020406,
        PRXMSG_ADMIN_HOST_PAUSE_DENIED = 0x82020407,
        PRXMSG_ADMIN_HOST_RESUMED = 0x42020408,
        PRXMSG_ADMIN_HOST_RESUME_DENIED = 0x82020409,
        PRXMSG_ADMIN_STOPHOSTINSTANCE = 0x4202040A,
        PRXMSG_ADMIN_STOPHOSTINSTANCE_DENIED = 0x8202040B,
        PRXMSG_ADMIN_DELETE_SUBSCRIPTION = 0x4202040C,
        PRXMSG_ADMIN_DELETE_SUBSCRIPTION_DENIED = 0x8202040D,
        PRXMSG_ADMIN_DELETE_ACCOUNT = 0x4202040E,
        PRXMSG_ADMIN_DELETE_ACCOUNT_DENIED = 0x8202040F,
        PRXMSG_ADMIN_MODIFY_ACCOUNT = 0x42020410,
        PRXMSG_ADMIN_MODIFY_ACCOUNT_DENIED = 0x82020411,
        PRXMSG_ADMIN_CREATE_ACCOUNT = 0x42020412,
        PRXMSG_ADMIN_CREATE_ACCOUNT_DENIED = 0x82020413,
        PRXMSG_ADMIN_MODIFY_SUBSCRIPTION = 0x42020414,
        PRXMSG_ADMIN_MODIFY_SUBSCRIPTION_DENIED = 0x82020415,
        /// <summary>
        /// ALERT_FIRST and ALERT_LAST bound the alert block, low numbers 0x4B0 to 0x513 (1200 to
        /// 1299). Only the two codes between them are named, so a range test against these bounds
        /// also admits alert codes that have no name.
        /// </summary>
        PRXMSG_ALERT_FIRST = 0x420204B0,
        PRXMSG_ALERT_SENT_EMAIL = 0x420204B1,
        PRXMSG_ALERT_STARTED_RECORDING = 0x420204B2,
        PRXMSG_ALERT_LAST = 0x42020513,
        PRXMSG_MASTER_CONTROL_GRANTED = 0x420207D0,
        PRXMSG_MASTER_CONTROL_DENIED = 0x820207D1,
        PRXMSG_MASTER_RELEASE_GRANTED = 0x420207D2,
        PRXMSG_MASTER_RELEASE_DENIED = 0x820207D3,
        PRXMSG_HOST_NOTIFICATIONS_ENABLED = 0x420207D4,
        PRXMSG_HOST_NOTIFICATIONS_DENIED = 0x820207D5,
        PRXMSG_HOST_CONTROL_QUERIED = 0x420207D6,
        PRXMSG_HOST_CONTROL_DENIED = 0x820207D7,
        PRXMSG_RECORDING_NOTIFICATIONS_ENABLED = 0x420207D8,
        PRXMSG_RECORDING_NOTIFICATIONS_DENIED = 0x820207D9,
        PRXMSG_HOST_DELETE = 0x420207DA,
        PRXMSG_HOST_DELETE_DENIED = 0x820207DB,
        PRXMSG_HOST_MODIFY = 0x420207DC,
        PRXMSG_HOST_MODIFY_DENIED = 0x820207DD,
        PRXMSG_HOST_QUERY = 0x420207DE,
        PRXMSG_HOST_QUERY_DENIED = 0x820207DF,
        PRXMSG_HOST_DELETE_MEMBERSHIP = 0x420207E0,
        PRXMSG_HOST_DELETE_MEMBERSHIP_DENIED = 0x820207E1,
        PRXMSG_HOST_ADD_MEMBERSHIP = 0x420207E2,
        PRXMSG_HOST_ADD_MEMBERSHIP_DENIED = 0x820207E3,
        PRXMSG_HOST_WOLSIGNAL = 0x420207E4,
        PRXMSG_HOST_WOLSIGNAL_DENIED = 0x820207E5,
        PRXMSG_HOST_UPDATESTATUS = 0x420207E6,
        PRXMSG_HOST_UPDATESTATUS_DENIED = 0x820207E7,
        PRXMSG_HOST_UPDATESTATUS_INTERNAL = 0x420207E8,
        PRXMSG_SETTINGS_NOTIFICATIONS_ENABLED = 0x42020BB8,
        PRXMSG_SETTINGS_NOTIFICATIONS_DENIED = 0x82020BB9,
        PRXMSG_SETTINGS_LOGGING_READ = 0x42020BBA,
        PRXMSG_SETTINGS_LOGGING_READ_DENIED = 0x82020BBB,
        PRXMSG_SETTINGS_LOGGING_WRITE = 0x42020BBC,
        PRXMSG_SETTINGS_LOGGING_WRITE_DENIED = 0x82020BBD,
        PRXMSG_SETTINGS_DELETE = 0x42020BBE,
        PRXMSG_SETTINGS_DELETE_DENIED = 0x82020BBF,
        PRXMSG_SETTINGS_DELETE_LICENSE = 0x42020BC0,
        PRXMSG_SETTINGS_DELETE_LICENSE_DENIED = 0x82020BC1,
        PRXMSG_SETTINGS_ADD_LICENSE = 0x42020BC2,
        PRXMSG_SETTINGS_ADD_LICENSE_DENIED = 0x82020BC3,
        PRXMSG_SETTINGS_QUERY_LICENSE = 0x42020BC4,
        PRXMSG_SETTINGS_QUERY_LICENSE_DENIED = 0x82020BC5,
        PRXMSG_SETTINGS_MODIFY_PROTOCOL = 0x42020BC6,
        PRXMSG_SETTINGS_MODIFY_PROTOCOL_DENIED = 0x82020BC7,
        PRXMSG_SETTINGS_QUERY_PROTOCOL = 0x42020BC8,
        PRXMSG_SETTINGS_QUERY_PROTOCOL_DENIED = 0x82020BC9,
        PRXMSG_SETTINGS_POLLNOW = 0x42020BCA,
        PRXMSG_SETTINGS_POLLNOW_DENIED = 0x82020BD0,
        PRXMSG_SETTINGS_DELETE_POLL = 0x42020BD1,
        PRXMSG_SETTINGS_DELETE_POLL_DENIED = 0x82020BD2,
        PRXMSG_SETTINGS_WRITE_POLL = 0x42020BD3,
        PRXMSG_SETTINGS_WRITE_POLL_DENIED = 0x82020BD4,
        PRXMSG_SETTINGS_READ_POLL = 0x42020BD5,
        PRXMSG_SETTINGS_READ_POLL_DENIED = 0x82020BD6,
        PRXMSG_SETTINGS_DELETE_GROUPING = 0x42020BD7,
        PRXMSG_SETTINGS_DELETE_GROUPING_DENIED = 0x82020BD8,
        PRXMSG_SETTINGS_WRITE_GROUPING = 0x42020BD9,
        PRXMSG_SETTINGS_WRITE_GROUPING_DENIED = 0x82020BDA,
        PRXMSG_SETTINGS_READ_GROUPING = 0x42020BDB,
        PRXMSG_SETTINGS_READ_GROUPING_DENIED = 0x82020BDC,
        PRXMSG_MODIFY_GROUP = 0x42020FA0,
        PRXMSG_MODIFY_GROUP_DENIED = 0x82020FA1,
        PRXMSG_DELETE_GROUP = 0x42020FA2,
        PRXMSG_DELETE_GROUP_DENIED = 0x82020FA3,
        PRXMSG_GROUP_NOTIFICATIONS_ENABLED = 0x42020FA4,
        PRXMSG_GROUP_NOTIFICATIONS_DENIED = 0x82020FA5,
        PRXMSG_MODIFY_SESSION = 0x42021388,
        PRXMSG_MODIFY_SESSION_DENIED = 0x82021389,
        PRXMSG_DELETE_SESSION = 0x4202138A,
        PRXMSG_DELETE_SESSION_DENIED = 0x8202138B,
        PRXMSG_MODIFY_SESSIONSECURITY = 0x4202138C,
        PRXMSG_MODIFY_SESSIONSECURITY_DENIED = 0x8202138D,
        PRXMSG_DELETE_SESSIONSECURITY = 0x4202138E,
        PRXMSG_DELETE_SESSIONSECURITY_DENIED = 0x8202138F,
        PRXMSG_OPERATION_DIAGNOSTIC = 0x42021770,
        PRXMSG_OPERATION_DIAGNOSTIC_DENIED = 0x82021771,
        PRXMSG_OPERATION_CONNECTTOFILE = 0x42021772,
        PRXMSG_OPERATION_CONNECTTOFILE_DENIED = 0x82021773,
        PRXMSG_OPERATION_RECORDTOFILE = 0x42021774,
        PRXMSG_OPERATION_RECORDTOFILE_DENIED = 0x82021775
    }

    /// <summary>
    /// Owns two native handles, the loaded message module and the registered event source, from
    /// construction until Dispose. Each handle is zero when acquiring it failed or after it is
    /// released, and the methods that use a handle check for zero first.
    /// </summary>
    public class EventLogger : IDisposable
    {
        /// <summary>
        /// Holds the handle returned by RegisterEventSource, which in this class only Dispose
        /// reads, to pass to DeregisterEventSource. LogEvent writes through the managed EventLog
        /// instead.
        /// </summary>
        private IntPtr _hEventSource = IntPtr.Zero;
        /// <summary>
        /// Holds the message file path read from the registry. It becomes null, not empty, when the
        /// key exists but has no EventMessageFile value, and both cases skip loading.
        /// </summary>
        private string _dllPath = "";
        /// <summary>
        /// Holds the module handle from LoadLibraryEx; while it is zero, FormatEventMessage returns
        /// an empty string without calling FormatMessage.
        /// </summary>
        private IntPtr _hModule = IntPtr.Zero;
        /// <summary>
        /// Names both the registry subkey under EventLog\Application and the EventLog.Source used
        /// for writing, so it has to match the registered source name.
        /// </summary>
        private string _sourceName = "";
        /// <summary>
        /// Keeps only bits 30 and 31; masking and then shifting right by 30 gives a severity from 0
        /// to 3.
        /// </summary>
        private const uint SEVERITY_MASK = 0xC0000000;
        private static EventLogEntryType[] rgwEventTypes;

        // EventLog types
        private enum EventLogTypes
        {
            /// <summary>
            /// These mirror the Win32 EVENTLOG_* event types. LogEvent uses EventLogEntryType
            /// instead, whose Error, Warning and Information members have the same numbers 1, 2 and
            /// 4.
            /// </summary>
            EVENTLOG_SUCCESS = 0x0000,
            EVENTLOG_ERROR_TYPE = 0x0001,
            EVENTLOG_WARNING_TYPE = 0x0002,
            EVENTLOG_INFORMATION_TYPE = 0x0004,
            EVENTLOG_AUDIT_SUCCESS = 0x0008,
            EVENTLOG_AUDIT_FAILURE = 0x0010,
        }

        /// <summary>
        /// These are Win32 LoadLibraryEx flag bits; InitializeEventSource combines only
        /// LOAD_LIBRARY_AS_DATAFILE and LOAD_LIBRARY_AS_IMAGE_RESOURCE, giving 0x22.
        /// </summary>
        private enum LoadLibraryFlags
        {
            DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
            LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
            LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008,
            LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
            LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020,
            LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE = 0x00000040,
            LOAD_LIBRARY_REQUIRE_SIGNED_TARGET = 0x00000080,
            LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100,
            LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x00000200,
            LOAD_LIBRARY_SEARCH_USER_DIRS = 0x00000400,
            LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
            LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000
        }

        /// <summary>
        /// These are FormatMessage flag bits, and FORMAT_MESSAGE_MAX_WIDTH_MASK is a mask for a
        /// line width in the low byte rather than a single flag. FormatEventMessage combines 0x100
        /// and 0x800 with either 0x2000 or 0x200, giving 0x2900 or 0xB00.
        /// </summary>
        private enum FormatMessageFlags
        {
            FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100,
            FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200,
            FORMAT_MESSAGE_FROM_STRING = 0x00000400,
            FORMAT_MESSAGE_FROM_HMODULE = 0x00000800,
            FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000,
            FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000,
            FORMAT_MESSAGE_MAX_WIDTH_MASK = 0x000000FF
        }

        /// <summary>
        /// CharSet.Unicode binds the wide-character entry point and passes the path as UTF-16. The
        /// call returns zero on failure, and SetLastError keeps the error code for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, uint dwFlags);

        /// <summary>
        /// Returns nonzero on success; Dispose does not look at the result.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int FreeLibrary(IntPtr hModule);

        /// <summary>
        /// With FORMAT_MESSAGE_ALLOCATE_BUFFER the function allocates the text itself and writes
        /// its address through lpBuffer, which is why that parameter is ref IntPtr. The string
        /// array is marshalled as an array of pointers to UTF-16 strings for
        /// FORMAT_MESSAGE_ARGUMENT_ARRAY.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int FormatMessage(
            uint dwFlags, IntPtr lpSource,
            uint dwMessageId, uint dwLanguageId,
            ref IntPtr lpBuffer, uint nSize, string[] Arguments);

        /// <summary>
        /// No CharSet is given, so the DllImport default of ANSI applies: the runtime binds
        /// RegisterEventSourceA and marshals both names as ANSI strings. A null server name means
        /// the local computer, and a failed call returns zero.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr RegisterEventSource(string lpUNCServerName, string lpSourceName);

        /// <summary>
        /// Closes a handle obtained from RegisterEventSource.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeregisterEventSource(IntPtr hEventLog);

        /// <summary>
        /// Does all native setup at once. InitializeEventSource swallows its exceptions, so a
        /// missing source or a registry access error does not make the constructor throw; the
        /// object just keeps zero handles.
        /// </summary>
        public EventLogger(string sourceName)
        {
            _sourceName = sourceName;
            InitializeEventSource();
        }

        private void InitializeEventSource()
        {
            // The steps run in order: registry lookup, module load, then source registration. An
            // exception in an earlier step skips the later ones, so a registry SecurityException
            // leaves both handles zero.
            try
            {
                // Get the DLL path from registry
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    $"SYSTEM\\CurrentControlSet\\Services\\EventLog\\Application\\{_sourceName}"))
                {
                    // A missing subkey leaves _dllPath at its initial empty string, so no module
                    // is loaded, but the source is still registered.
                    if (key != null)
                    {
                        // GetValue expands environment variables in a REG_EXPAND_SZ value by
                        // default, so a path such as one under %SystemRoot% reaches LoadLibraryEx
                        // already expanded.
                        _dllPath = key.GetValue("EventMessageFile")?.ToString();
                    }
                }

                // Load the message DLL if path is valid
                if (!string.IsNullOrEmpty(_dllPath))
                {
                    // These flags map the file for resource lookup only: the entry point is not
                    // called and the code is not prepared to run, and resource lookup is all
                    // FormatMessage needs. If the load fails, the handle stays zero.
                    _hModule = LoadLibraryEx(_dllPath, IntPtr.Zero,
                        (uint)(LoadLibraryFlags.LOAD_LIBRARY_AS_DATAFILE | LoadLibraryFlags.LOAD_LIBRARY_AS_IMAGE_RESOURCE));
                }

                // Register the event source
                _hEventSource = RegisterEventSource(null, _sourceName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up eventId in the loaded message file and returns its text. The id is matched as
        /// given, so pass the full PGEVTSRC code with its severity bits, such as 0xC2020067. The
        /// result is empty when no module is loaded or the lookup fails.
        /// </summary>
        public string FormatEventMessage(uint eventId, params string[] insertionStrings)
        {
            if (_hModule == IntPtr.Zero) return string.Empty;

            IntPtr vBuffer = IntPtr.Zero;
            string message = string.Empty;

            try
            {
                // When strings are given, %1, %2 and so on are replaced in order, so passing
                // ("srv1") turns %1 into srv1. With no strings, or with a null array where the
                // null-conditional comparison is false, inserts are ignored and the placeholders
                // stay in the text. Language 0 lets the system pick the language, and nSize 0
                // leaves the size to the allocation.
                int result = FormatMessage(
                    (uint)(FormatMessageFlags.FORMAT_MESSAGE_ALLOCATE_BUFFER |
                          FormatMessageFlags.FORMAT_MESSAGE_FROM_HMODULE |
                          (insertionStrings?.Length > 0 ? FormatMessageFlags.FORMAT_MESSAGE_ARGUMENT_ARRAY :
                                                       FormatMessageFlags.FORMAT_MESSAGE_IGNORE_INSERTS)),
                    _hModule, eventId, 0, ref vBuffer, 0, insertionStrings);

                Marshal.GetLastWin32Error();

                // result is the count of characters written, not counting the terminator, and it
                // is 0 on failure; in that case message stays empty.
                if (result > 0 && vBuffer != IntPtr.Zero)
                {
                    message = Marshal.PtrToStringUni(vBuffer) ?? string.Empty;
                }
            }
            finally
            {
                // This runs even if reading the string throws. Marshal.FreeHGlobal releases
                // through LocalFree, which matches the LocalAlloc that
                // FORMAT_MESSAGE_ALLOCATE_BUFFER uses.
                if (vBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(vBuffer);
                }
            }

            return message;
        }

        /// <summary>
        /// Writes one Application log entry under _sourceName, using the given strings as
        /// insertions. It does not touch either native handle, so it still writes when
        /// initialization failed or after Dispose.
        /// </summary>
        public void LogEvent(uint eventId, params string[] insertionStrings)
        {
            try
            {
                // Opens a new EventLog and closes it on every call, so no log object is kept
                // between writes.
                using (EventLog log = new EventLog("Application"))
                {
                    log.Source = _sourceName;
                    // The full 32-bit code is passed, severity bits included, so the stored ID
                    // matches the message file entry. Category is 0. The entry type is taken
                    // from the code's severity bits.
                    uint severity = (eventId & SEVERITY_MASK) >> 30;
                    // Worked values: 0xC2020068 gives 3, so Error; 0x82020078 gives 2, so Warning.
                    // 0x42020064 gives 1, and any code whose top bits are 00 gives 0; both fall
                    // through to Information.
                    EventLogEntryType entryType = severity == (uint)PGEVTSRC.STATUS_SEVERITY_ERROR ? EventLogEntryType.Error :
                        severity == (uint)PGEVTSRC.STATUS_SEVERITY_WARNING ? EventLogEntryType.Warning : EventLogEntryType.Information;
                    // The cast to long keeps the unsigned value, so 0xC2020068 is stored as
                    // 3254911080 rather than as a negative number.
                    EventInstance eventInstance = new EventInstance((long)eventId, 0, entryType);
                    // Any exception from opening the log, setting the source or writing is
                    // swallowed by the catch below, so the caller gets no signal when an entry is
                    // not written.
                    log.WriteEvent(eventInstance, insertionStrings);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Releases both handles and zeroes them, so a second call does nothing. After it runs,
        /// FormatEventMessage returns empty strings.
        /// </summary>
        public void Dispose()
        {
            if (_hEventSource != IntPtr.Zero)
            {
                DeregisterEventSource(_hEventSource);
                _hEventSource = IntPtr.Zero;
            }

            if (_hModule != IntPtr.Zero)
            {
                // Once the module is freed its resources are gone, so _hModule is zeroed to make
                // the check in FormatEventMessage stop before FormatMessage.
                FreeLibrary(_hModule);
                _hModule = IntPtr.Zero;
            }
        }
    }
}
