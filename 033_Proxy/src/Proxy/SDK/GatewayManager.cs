/*
 * Wraps one ProxyGW SDK connection for the web console. It connects to a gateway, turns SDK
 * callbacks into its own .NET events and connection state, and exposes group, host, recording,
 * license, polling, report and settings operations as public methods. Gateway settings, the
 * license summary and the group table are fetched lazily and cached, and SDK change callbacks
 * replace or reset those caches. ConnectToGatewayByName starts the connect flow;
 * onConnectSucceeded then loads the access-right tables and gateway name before raising
 * ProxyConnectSucceededEvent. Most public methods log a failure as a ProxySDKException carrying
 * the HRESULT and its text, then rethrow it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;
using ProxySDKv10;

using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.Interface.Log;
using Proxy.Log;
using ProxySecurityType = ProxySDKv10.ProxySecurityType;
using UserCategoryEnum = Proxy.Common.Enums.UserCategoryEnum;
using HostReportType = Proxy.Common.Enums.HostReportType;
using ProxyAccessRightType = ProxySDKv10.ProxyAccessRightType;
using ProxyCertError = ProxySDKv10.ProxyCertError;
using CertErrorAction = ProxySDKv10.CertErrorAction;

namespace Proxy.SDK
{
/// <summary>
/// Owns a single ProxyGW instance for its whole life and subscribes to its callbacks in the
/// constructor. Shared state is split between two locks: syncObj covers connection state, the last
/// error text and the cached settings and license summary, while syncGroup covers the group table.
/// The callbacks and the lazy readers take the same locks, so a callback swapping a cached object
/// does not interleave with a reader filling it.
/// </summary>
public sealed class GatewayManager
{
    #region Constants / Fields

    public const string m_AllHostGroupId = "5C11BD82-CFAA-11DE-847B-005056C00008";
    //Special error code returned by underlying API
    private const int CLASS_E_NOTLICENSED = unchecked((int)0x80040112);

    /// <summary>
    /// Guards m_ConnectedState, m_GatewayConnectError, m_GatewaySettings and m_LicenseSummary.
    /// ReadLicenseSummary and onLicenseDataChanged call ReadSettings while already holding this
    /// lock. That works because a C# lock is re-entrant for the thread that owns it.
    /// </summary>
    private static readonly object syncObj = new object();
    private static readonly object syncSysInfo = new object();
    /// <summary>
    /// Guards m_Groups in the group callback and in both group readers, so the table is never built
    /// and edited at the same time.
    /// </summary>
    private static readonly object syncGroup = new object();

    //This object provides access to the underlying API server functions
    private IProxyGWSettings3 m_GatewaySettings;
    /// <summary>
    /// Lazy cache read through ReadLicenseSummary. onLicenseDataChanged refreshes it after a
    /// license is added or deleted.
    /// </summary>
    private IProxyLicenseSummary m_LicenseSummary;
    /// <summary>
    /// Group table keyed by the parsed group ID. Null means it is not loaded yet: GetAllGWGroups or
    /// GetGWGroup fill it on first use, and onGroupDataChanged only edits it once it exists.
    /// </summary>
    private Dictionary<Guid, IProxyGWGroup> m_Groups = null;
    private ProxyGW m_ProxyGW;
    private IPrxLog m_PrxLog;

    private string m_GatewayName;
    private string m_GatewayDisplayName;
    /// <summary>
    /// Filled by AddGatewayRights during connect. Each key is a security type name plus an optional
    /// suffix, and each value maps a right bitmask to its name. The dictionary is created once in
    /// the constructor and cleared on every successful connect.
    /// </summary>
    private Dictionary<string, Dictionary<int, string>> m_GatewayRightsList;
    private string m_Protocol;
    private SettingHelper m_SettingHelper;
    /// <summary>
    /// Written under syncObj by the connect callbacks. Progress sets Connecting, completed setup
    /// sets Connected, failure sets ConnectError and disconnect sets NotConnected.
    /// </summary>
    private GateWayConnectedState m_ConnectedState;
    /// <summary>
    /// User-facing text about the last connect failure or disconnect. ConnectToGatewayByName resets
    /// it to empty, and onConnectFailed and onDisconnect write it.
    /// </summary>
    private string m_GatewayConnectError;
    private GatewayHelper m_GWHelper;
    public string m_AllHostGroupName;
    private CommonHelper m_Helper;

    //Active Directory Logon
    private UserCategoryEnum m_UserCategory = UserCategoryEnum.Active_Directory;
    private int m_identityId;
    private int m_tokenId;
    private string m_accountName;
    private string m_accountId;
    private string m_authority;
    private string m_subscription;

    #endregion

    #region Constructor

    /// <summary>
    /// Wires all nine SDK callbacks to the private handlers right after creating ProxyGW. From then
    /// on, every connect, group, recording, settings, report and license notification for this
    /// instance reaches this object.
    /// </summary>
    public GatewayManager()
    {
        m_PrxLog = LogManager.PrxLog;
        m_SettingHelper = new SettingHelper();
        m_Helper = new CommonHelper();
        m_GatewayRightsList = new Dictionary<string, Dictionary<int, string>>();
        m_ProxyGW = new ProxyGW();
        m_ProxyGW.onConnectSucceeded += m_ProxyGW_onConnectSucceeded;
        m_ProxyGW.onConnectProgress += m_ProxyGW_onConnectProgress;
        m_ProxyGW.onConnectFailed += m_ProxyGW_onConnectFailed;
        m_ProxyGW.onDisconnect += m_ProxyGW_onDisconnect;
        m_ProxyGW.onGroupDataChanged += m_ProxyGW_onGroupDataChanged;
        m_ProxyGW.onRecordingDataChanged += m_ProxyGW_onRecordingDataChanged;
        m_ProxyGW.onSettingsDataChanged += m_ProxyGW_onSettingsDataChanged;
        m_ProxyGW.onGatewayReportDataChanged += m_ProxyGW_onGatewayReportDataChanged;
        m_ProxyGW.onLicenseDataChanged += m_ProxyGW_onLicenseDataChanged;
    }

    #endregion

    #region Delegates

    public delegate void LicenseModelHandler(object sender, EventArgs e);
    public delegate void ProxyConnectFailedHandler(object sender, ProxyEventArgs e);
    public delegate void ProxyConnectSucceededHandler(object sender, EventArgs e);
    public delegate void ProxyDisconnectHandler(object sender, ProxyEventArgs e);
    public delegate void RecordingErrorHandler(object sender, SessionEventArgs e);
    public delegate void RefreshGroupHandler(object sender, EventArgs e);
    public delegate void SysInfoCompleteHandler(object sender, EventArgs e);

    #endregion

    #region public interface

    /// <summary>
    /// These events are raised from inside SDK callbacks and are each checked for null before
    /// invoking. LicenseModelEvent, RefreshGroupEvent and the added-report case of
    /// SysInfoCompleteEvent pass null as sender. The failed-report case of SysInfoCompleteEvent
    /// passes a ProxySysInfo as sender.
    /// </summary>
    public event LicenseModelHandler LicenseModelEvent;
    public event RecordingErrorHandler RecordingErrorEvent;
    public event ProxyConnectSucceededHandler ProxyConnectSucceededEvent;
    public event ProxyConnectFailedHandler ProxyConnectFailedEvent;
    public event ProxyDisconnectHandler ProxyDisconnectEvent;
    public event SysInfoCompleteHandler SysInfoCompleteEvent;
    public event RefreshGroupHandler RefreshGroupEvent;
    public string GatewayName { get { return m_GatewayName; } }
    public string GatewayDisplayName { get { return m_GatewayDisplayName; } }
    public string Protocol { get { return m_Protocol; } }
    public GateWayConnectedState ConnectedState 
    { 
        get { return m_ConnectedState;}
    }

    public string GatewayConnectError 
    {
        get { return m_GatewayConnectError; }
    }

    public UserCategoryEnum UserCategory
    {
        get { return m_UserCategory; }
    }

    public int IdentityId
    {
        get { return m_identityId; }
    }

    public int TokenId
    {
        get { return m_tokenId; }
    }

    public string AccountName
    {
        get { return m_accountName; }
    }

    public string AccountId
    {
        get { return m_accountId; }
    }

    public string Authority
    {
        get { return m_authority; }
    }

    public string Subscription
    {
        get { return m_subscription; }
    }

    /// <summary>
    /// Keys follow AddGatewayRights, for example "sectypeGatewaySettings",
    /// "sectypeGatewaySettingsGeneral" and "sectypeGatewaySettingsDescription", and each value maps
    /// a right bitmask to its name. This is the live instance, so a caller holding it sees it
    /// cleared and refilled on reconnect.
    /// </summary>
    public Dictionary<string, Dictionary<int, string>> GatewayRightsList { get { return m_GatewayRightsList; } }

    #endregion

    #region Event Handling
    /// <summary>
    /// Runs when the SDK reports a successful connect, and the order matters. The rights list is
    /// cleared first because AddGatewayRights uses Dictionary.Add, which would throw on keys left
    /// from an earlier connect. Next the rights and gateway name are read, and only then is the
    /// state set to Connected and ProxyConnectSucceededEvent raised. If any step throws, including
    /// ReadEnumerations finding no groups, the error is logged and passed to onConnectFailed, so
    /// listeners get ProxyConnectFailedEvent instead.
    /// </summary>
    private void m_ProxyGW_onConnectSucceeded()
    {
        try
        {
            m_PrxLog.WriteInfo("Received onConnectSucceeded event");
            m_GatewayRightsList.Clear();
            ReadEnumerations();
            m_GatewayName = ReadSettings().gatewayName;
            lock (syncObj)
            {
                m_ConnectedState = GateWayConnectedState.Connected;
            }
            if (ProxyConnectSucceededEvent != null)
                ProxyConnectSucceededEvent.Invoke(this, null);
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            m_PrxLog.WriteException(new ProxySDKException("Error in onConnectSucceeded event handler.", ex, code,
                    GatewayHelper.GetProxyErrorInfo(code)));
            m_ProxyGW_onConnectFailed(code);
        }
    }

    /// <summary>
    /// Keeps the cached group table in step with gateway changes. Flags are tested in the order
    /// added, deleted, renamed, and only the first match acts; a value holding both the added and
    /// name bits takes only the added branch. The table is untouched when it is not loaded yet or
    /// when the group ID does not parse as a Guid. RefreshGroupEvent is raised in the finally
    /// block, so listeners hear about every callback, even unmatched flags or a failed update.
    /// </summary>
    private void m_ProxyGW_onGroupDataChanged(GroupProperty eFlags, IProxyGWGroup pGroup)
    {
        try
        {
            m_PrxLog.WriteInfo("onGroupDataChanged eFlags={0}", eFlags);
            // (value & bit) == bit is true only when that single bit is set, whatever other bits
            // the flag value carries.
            if ((( (int)eFlags & (int)GroupProperty.grouppropAdded ) == (int)GroupProperty.grouppropAdded))
            {
                lock (syncGroup)
                {
                    Guid guid;
                    // Dictionary.Add throws ArgumentException when the ID is already cached. That
                    // exception lands in the catch below and is logged, and the finally block
                    // still raises the refresh event.
                    if (m_Groups != null && Guid.TryParse(pGroup.groupID, out guid))
                        m_Groups.Add(guid, pGroup);
                }
            }
            else if ((( (int)eFlags & (int)GroupProperty.grouppropDeleted ) == (int)GroupProperty.grouppropDeleted))
            {
                lock (syncGroup)
                {
                    Guid guid;
                    if (m_Groups != null && Guid.TryParse(pGroup.groupID, out guid))
                        m_Groups.Remove(guid);
                }
            }
            else if ((( (int)eFlags & (int)GroupProperty.grouppropName ) == (int)GroupProperty.grouppropName))
            {
                lock (syncGroup)
                {
                    Guid guid;
                    // Indexer assignment adds the entry when it is missing and replaces it
                    // otherwise, so a rename of an uncached group also caches that group.
                    if (m_Groups != null && Guid.TryParse(pGroup.groupID, out guid))
                        m_Groups[guid] = pGroup;  //apply the group changes to the group custom object
                }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            m_PrxLog.WriteException(new ProxySDKException("Error in onGroupDataChanged event handler.", ex, code,
                    GatewayHelper.GetProxyErrorInfo(code)));
        }
        finally
        {
            if (RefreshGroupEvent != null)
               RefreshGroupEvent.Invoke(null, null);
        }

    }

    private bool CheckPermission(int enumMask, int accessMask)
    {
        bool bEnabled = ((accessMask & enumMask) == enumMask);
        return bEnabled;
    }

    /// <summary>
    /// Reports recording failures. A callback is examined only when its flags include the status
    /// bit and the status is nonzero, and statuses in the fixed list below are skipped. Any other
    /// status is logged as a warning and, if anyone listens, raised as RecordingErrorEvent with the
    /// workstation ID, the hex code, the error text and the recording key.
    /// </summary>
    private void m_ProxyGW_onRecordingDataChanged(ActiveRecordingProperty eFlags, IProxyGWActiveRecording pActiveRecording)
    {
        try
        {
            m_PrxLog.WriteInfo("onRecordingDataChanged eFlags={0}", eFlags);
        if ((((int)eFlags & (int)ActiveRecordingProperty.activerecordingpropStatus) == (int)ActiveRecordingProperty.activerecordingpropStatus))
        {
               
            if (pActiveRecording.status != 0)
            {

                // Round-trips through hex to turn the signed 32-bit status into its unsigned value
                // held in a long, so it can be compared with the literals below. For example, a
                // status whose hex form is 8a0c102c is negative as an int but parses here to
                // 2316046380, which equals the literal 0x8a0c102c.
                long status = Convert.ToInt64("0x" + pActiveRecording.status.ToString("x"), 16);
                m_PrxLog.WriteInfo("onRecordingDataChanged::activerecordingpropStatus status={0}", "0x" + status.ToString());

                // A status equal to any of these six values produces no warning and no event.
                if ((status != 0xa0c1012) &&
                    (status != 0xa0c1013) &&
                    (status != 0xa0c1014) &&
                    (status != 0xa0c1015) &&
                    (status != 0xa0c1016) &&
                    (status != 0x8a0c102c))
                {
                    m_PrxLog.WriteWarning("onRecordingDataChanged - Error:", "0x" + status.ToString("x"));

                    if (RecordingErrorEvent != null)
                    {
                        SessionEventArgs erEventData = new SessionEventArgs(new SessionError
                        {
                            WorkstationId = pActiveRecording.metadata.recordedSessionWorkstationID,
                            ErrorCode = "0x" + pActiveRecording.status.ToString("x"),
                            ErrorText = GatewayHelper.GetProxyErrorInfo(pActiveRecording.status),
                            key = pActiveRecording.key
                        });
                        RecordingErrorEvent.Invoke(this, erEventData);
                    }
                }
            }
        } 
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            m_PrxLog.WriteException(new ProxySDKException("Error in onRecordingDataChanged event handler.", ex, code,
                    GatewayHelper.GetProxyErrorInfo(code)));
        }
     }

    /// <summary>
    /// Swaps in the settings object the SDK passes with each settings change, so the next
    /// ReadSettings returns it without fetching again. eFlags is not inspected, and the swap
    /// happens under syncObj.
    /// </summary>
    private void m_ProxyGW_onSettingsDataChanged(SettingsProperty eFlags, IProxyGWSettings pSettings)
    {
        lock (syncObj)
        {
            m_GatewaySettings = (IProxyGWSettings3)pSettings;
        }
    }

    /// <summary>
    /// Marks the connection as in progress. The hr value is only logged.
    /// </summary>
    private void m_ProxyGW_onConnectProgress(int hr)
    {
        lock (syncObj)
        {
            m_ConnectedState = GateWayConnectedState.Connecting;
        }
        m_PrxLog.WriteInfo("Received onConnectProgress event: {0}", hr);

    }
    /// <summary>
    /// Turns a connect-failure HRESULT into user text stored in m_GatewayConnectError. The
    /// access-denied code and two further codes get fixed messages plus the code in hex, and any
    /// other code gets a generic message followed by the text from GatewayHelper.GetProxyErrorInfo.
    /// State and text are written under syncObj; the log entry and ProxyConnectFailedEvent come
    /// after the lock is released. onConnectSucceeded also calls this directly when post-connect
    /// setup throws.
    /// </summary>
    private void m_ProxyGW_onConnectFailed(int hr)
    {
        lock (syncObj)
        {
            m_ConnectedState = GateWayConnectedState.ConnectError;
            if (hr == unchecked((int)0x80070005)) //Access is denied.
            {
                m_GatewayConnectError = "Authentication successful, but access to the system is denied. Make sure your account or a group your account belongs to has been imported into the system.";
                // {0:x} formats the int as lowercase two's-complement hex, so the access-denied
                // code appears as 80070005 after the "0x" prefix.
                m_GatewayConnectError += String.Format(" Error code: 0x{0:x}", hr);
            }
            else if (hr == unchecked((int)0xc004c066) || hr == unchecked((int)0xc004c05e))
            {
                m_GatewayConnectError = "Web Console is unable to connect user to Gateway Server, possibly because Gateway Server is resynchronizing settings.  Please wait a minute, and try again.";
                m_GatewayConnectError += String.Format(" Underlying error code: 0x{0:x}", hr);
            }
            else
            {
                m_GatewayConnectError = String.Format(
                    "Web Console is unable to connect user to Gateway Server, possibly because Gateway Server is unavailable.  Underlying error code: 0x{0:x}. {1}",
                    hr,
                    GatewayHelper.GetProxyErrorInfo(hr));
            }
        }
        m_PrxLog.WriteError("Received onConnectFailed event: 0x{0:x}", hr);
        if (ProxyConnectFailedEvent != null)
            ProxyConnectFailedEvent.Invoke(this, new ProxyEventArgs(hr, m_GatewayConnectError));
            
    }
    /// <summary>
    /// On disconnect, sets the state to NotConnected and stores the SDK's error text for hr
    /// followed by the hex code. ProxyDisconnectEvent is then raised outside the lock with that
    /// same text.
    /// </summary>
    private void m_ProxyGW_onDisconnect(int hr)
    {
        lock (syncObj)
        {
            m_ConnectedState = GateWayConnectedState.NotConnected;
            //It seems some dacom errors are not defined in the API, so the system will return "Unknown" for those
            //functions.  We will still set the metadata error message to the original decimal/hex description in this case.
            m_GatewayConnectError = GatewayHelper.GetProxyErrorInfo(hr) + String.Format(" Error code: 0x{0:x}", hr);
        }
        m_PrxLog.WriteWarning("Received onDisconnect event: 0x{0:x}, Info: {1}", hr, GatewayHelper.GetProxyErrorInfo(hr));
        if (ProxyDisconnectEvent != null)
            ProxyDisconnectEvent.Invoke(this, new ProxyEventArgs(hr, m_GatewayConnectError));
    
    }
    /// <summary>
    /// Bridges sysinfo report progress to SysInfoCompleteEvent. An added report raises the event
    /// with a null sender. A status change on a non-null report raises it only when
    /// ProxyUtils.FAILED reports the status as failed, with a placeholder ProxySysInfo as sender
    /// that carries that status and the report time. Added is tested first, so a flag value holding
    /// both bits takes the added branch; successful status changes raise nothing.
    /// </summary>
    private void m_ProxyGW_onGatewayReportDataChanged(GatewayReportProperty eFlags, IProxyGWGatewayReport pReport)
    {
        if (((eFlags & GatewayReportProperty.gatewayreportpropAdded) == GatewayReportProperty.gatewayreportpropAdded))
        {
            if (SysInfoCompleteEvent != null)
                SysInfoCompleteEvent.Invoke(null, null);
        }
        else if ((((eFlags & GatewayReportProperty.gatewayreportpropStatus) != 0) && (pReport != null)))
        {
            int status = pReport.status;
            // dateTime is read through dynamic and stored in Generated as is, with no time-zone
            // adjustment, unlike the listing in GetGatewaySysInfoReports.
            dynamic datetime = pReport.dateTime;
            if (ProxyUtils.FAILED(pReport.status))
            {
                ProxySysInfo sysInfo = new ProxySysInfo()
                {
                    FileName = "",
                    ReportType = HostReportType.sysinfoGateway,  //close enough
                    SizeBytes = 0,
                    Status = status,
                    Generated = datetime,
                    DateTimeFormat = ""
                };
                if (SysInfoCompleteEvent != null)
                    SysInfoCompleteEvent.Invoke(sysInfo, null);
            }
        }
    }

    /// <summary>
    /// Only license additions and deletions are handled. Inside syncObj, the cached settings are
    /// dropped and the license summary is fetched again from fresh settings; ReadSettings takes the
    /// same lock again, which the re-entrant lock allows. LicenseModelEvent fires afterwards. A
    /// failure is logged as a warning and swallowed, and in that case no event is raised.
    /// </summary>
    private void m_ProxyGW_onLicenseDataChanged(LicenseProperty eFlags, IProxyLicense pLicense)
    {
        if (((eFlags & LicenseProperty.licensepropAdded) == LicenseProperty.licensepropAdded) ||
            ((eFlags & LicenseProperty.licensepropDeleted) == LicenseProperty.licensepropDeleted))
        {
            try
            {
                lock (syncObj)
                {
                    this.m_GatewaySettings = null;
                    this.m_LicenseSummary = ReadSettings().licenseSummary;
                }
                //Fire the license changed event
                if (LicenseModelEvent != null)
                    LicenseModelEvent.Invoke(null, null);
            }
            catch (Exception ex)
            {
                m_PrxLog.WriteWarning("GatewayManager::m_ProxyGW_onLicenseDataChanged, Error updating HOD Is Licensed flag based on license count.");
                m_PrxLog.WriteException(ex);
            }
        }
    }

    /// <summary>
    /// Lazy settings accessor behind most public calls. The first call, or the first one after
    /// onLicenseDataChanged cleared the cache, fetches m_ProxyGW.settings and casts it to
    /// IProxyGWSettings3. Later calls return that same object. Callers cast the result up to
    /// IProxyGWSettings7 or IProxyGWSettings8 where they need newer members.
    /// </summary>
    private IProxyGWSettings3 ReadSettings()
    {
        IProxyGWSettings3 settings = null;
        lock (syncObj)
        {
            if (this.m_GatewaySettings == null)
                this.m_GatewaySettings = (IProxyGWSettings3)m_ProxyGW.settings;
            settings = this.m_GatewaySettings;
        }
        return settings;
    }
    /// <summary>
    /// Same lazy pattern for the license summary. It is taken from the current settings the first
    /// time, then reused until onLicenseDataChanged replaces it.
    /// </summary>
    private IProxyLicenseSummary ReadLicenseSummary()
    {
        IProxyLicenseSummary licenseSummary = null;
        lock (syncObj)
        {
            if (m_LicenseSummary == null)
                m_LicenseSummary = ReadSettings().licenseSummary;
            licenseSummary = m_LicenseSummary;
        }
        return licenseSummary;
    }

    /// <summary>
    /// Builds the group table from getAllGroups on first use, skipping any group whose ID does not
    /// parse as a Guid. It then returns a new list copied from the table, so callers iterate that
    /// copy outside syncGroup and later callbacks editing m_Groups do not disturb them. The list
    /// order is whatever Dictionary enumeration yields.
    /// </summary>
    private List<IProxyGWGroup> GetAllGWGroups()
    {
        List<IProxyGWGroup> proxyGroups = null;
        lock (syncGroup)
        {
            if (m_Groups == null)
            {
                m_Groups = new Dictionary<Guid, IProxyGWGroup>();
                Guid guid;
                foreach (IProxyGWGroup proxyGroup in m_ProxyGW.getAllGroups())
                {
                    if (Guid.TryParse(proxyGroup.groupID, out guid))
                        m_Groups.Add(guid, proxyGroup);
                }
            }
            proxyGroups = new List<IProxyGWGroup>(m_Groups.Values);
        }
        return proxyGroups;

    }

    /// <summary>
    /// Returns one group, loading the whole table first if needed. A Guid missing from the table is
    /// fetched through getAllGroups().Item in braced uppercase form: Guid
    /// 1a2b3c4d-5e6f-7a8b-9c0d-1e2f3a4b5c6d becomes "{1A2B3C4D-5E6F-7A8B-9C0D-1E2F3A4B5C6D}".
    /// Whatever Item returns is stored under that Guid and returned. The public callers test the
    /// result for null.
    /// </summary>
    private IProxyGWGroup GetGWGroup(Guid groupId)
    {
        IProxyGWGroup proxyGroup = null;
        lock (syncGroup)
        {
            if (m_Groups == null)
            {
                m_Groups = new Dictionary<Guid, IProxyGWGroup>();
                Guid guid;
                foreach (IProxyGWGroup proxyGroup1 in m_ProxyGW.getAllGroups())
                {
                    if (Guid.TryParse(proxyGroup1.groupID, out guid))
                        m_Groups.Add(guid, proxyGroup1);
                }
            }
            if (!m_Groups.ContainsKey(groupId))
            {
                m_Groups.Add(groupId, m_ProxyGW.getAllGroups().Item(groupId.ToString("B").ToUpper()));
            }
            proxyGroup = m_Groups[groupId];
        }
        return proxyGroup;
    }

    #endregion

    #region Console Commands

    /// <summary>
    /// Starts a gateway connection for one console user. It clears the last error, sets the network
    /// display name, puts a client-address entry at index 1 of networkProtocolInfoStrings, and
    /// sends the password behind a "[&lt;Token&gt;]|" prefix. The outcome reaches this class
    /// through the onConnect callbacks, which set ConnectedState and GatewayConnectError. There is
    /// no catch here, so SDK exceptions go straight to the caller.
    /// </summary>
    public void ConnectToGatewayByName(string protocol, string gatewaySpecifier, string userName, string password, string clientIpAddress, string GWPIMAPIKey)
    {
        m_GatewayConnectError = string.Empty;
        m_ProxyGW.networkDisplayName = userName;

        //Protocol protocol string added to avoid javascript complications ([<Token>] was being cut off)
        string clientAddressString = String.Concat("GWPIMAPIKey=", GWPIMAPIKey);

        // Runs two rounds of SHA-256. The first is over the UTF-8 bytes of "GWPIMAPIKey=" plus the
        // key; the second is over the client IP bytes followed by that 32-byte digest, so an
        // 8-character IP string gives a 40-byte second input. The second 32-byte digest becomes 44
        // Base64 characters, which follow the "|" in the protocol info entry.
        using (SHA256 sha1 = SHA256.Create())
        {
            byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(clientAddressString));
            hash = sha1.ComputeHash(Concat(Encoding.UTF8.GetBytes(clientIpAddress), hash));
            clientAddressString = System.Convert.ToBase64String(hash);
        }

        m_ProxyGW.networkProtocolInfoStrings[1] = "PROXYClientAddress=" + clientIpAddress + "|" + clientAddressString ;
        ProxyCertError cb = new ProxyCertError();
        //careful! this instantiates a com object and failure here will cause null ref crashiness in connectToGatewayByName
        cb.action = CertErrorAction.certAcceptAny;
        m_ProxyGW.connectToGatewayByName(protocol, gatewaySpecifier, "[<Token>]|" + password, cb);
    }

    /// <summary>
    /// Returns a new array holding a then b. A 4-byte input and a 32-byte input give 36 bytes, with
    /// b starting at index 4. Neither input is modified.
    /// </summary>
    private static byte[] Concat(byte[] a, byte[] b)
    {
        byte[] output = new byte[a.Length + b.Length];
        a.CopyTo(output, 0);
        b.CopyTo(output, a.Length);
        return output;
    }

    /// <summary>
    /// Builds major.minor.buildNo from the gateway version; for example 9, 2 and 1234 give
    /// "9.2.1234". Any failure is logged and yields an empty string instead of an exception.
    /// </summary>
    public string GetGatewayInternalVersionString()
    {
        try
        {
            IProxyVersion version = ReadSettings().gatewayVersion;
            return String.Format("{0}.{1}.{2}", version.major, version.minor, version.buildNo); //Multiple worksites use this value for Gateway version validation and if the description changes, it would break existing customers, hence creating a new method.
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception while reading license model. ", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns the SDK's own version text unchanged. Like the internal form, it yields an empty
    /// string on any failure.
    /// </summary>
    public string GetGatewayDisplayVersionString()
    {
        try
        {
            IProxyVersion version = ReadSettings().gatewayVersion;
            return version.version;
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception while reading license model. ", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            return string.Empty;
        }
    }

    /// <summary>
    /// Writes only the properties that differ from the requested values. The sticky flag is set
    /// with OR and cleared with AND-NOT, so all other GroupType bits keep their values. A missing
    /// group raises ApplicationException, which the catch below wraps, like any SDK error, into a
    /// ProxySDKException that is logged and rethrown.
    /// </summary>
    public void UpdateGroup(Guid groupId, string groupName, string groupDescription, bool bGroupSticky)
    {
        try
        {
            IProxyGWGroup group = GetGWGroup(groupId);
            if (group != null)
            {
                if (!group.groupName.Equals(groupName)) { group.groupName = groupName; }
                if (!group.description.Equals(groupDescription)) { group.description = groupDescription; }
                if (bGroupSticky)
                {
                    group.GroupType = group.GroupType | ProxySDKv10.GroupType.groupTypeSticky;
                }
                else
                {
                    group.GroupType = group.GroupType & ~ProxySDKv10.GroupType.groupTypeSticky;
                }
            }
            else
            {
                LogManager.PrxLog.WriteWarning("HostsController::UpdateGroup, The group with id:{0} returned from m_ProxyGW is NULL.", groupId.ToString());
                throw new ApplicationException("Error reading group from Gateway.");
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error updating group with name: " + groupName + ".", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Creates a child group under the parent and returns the new group's ID, parsed from the SDK
    /// string. The console GroupType is cast by numeric value, so each member maps to the
    /// ProxySDKv10.GroupType member with the same number. An unknown parent raises
    /// ApplicationException, which is wrapped and rethrown as a ProxySDKException.
    /// </summary>
    public Guid AddGroup(string groupName, string groupDescription, Guid parentGroupId, Proxy.Common.Enums.GroupType groupType)
    {
        try
        {
            IProxyGWGroup parentGroup = GetGWGroup(parentGroupId);
            if (parentGroup != null)
            {
                return Guid.Parse(parentGroup.addGroup(groupName, groupDescription, (ProxySDKv10.GroupType)groupType).groupID);
            }
            else
                throw new ApplicationException(String.Format(
                    "Incorrect parent group id {0} passed. No group was found with this id.",
                    parentGroupId.ToString()));
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error inserting new group with name: " + groupName + ".", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }

    }

    /// <summary>
    /// Deletes the group if it is found and does nothing otherwise. m_Groups is not edited here;
    /// the entry leaves the table only when onGroupDataChanged receives a deleted flag.
    /// </summary>
    public void DeleteGroup(Guid groupId)
    {
        try
        {
            IProxyGWGroup group = GetGWGroup(groupId);
            if (group != null)
            {
                group.deleteGroup();
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error deleting group.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Adds the host to the group. When either the group or the host-key lookup comes back null,
    /// the call quietly does nothing.
    /// </summary>
    public void AddGroupMember(string hostKey, Guid groupId)
    {
        try
        {
            IProxyGWGroup group = GetGWGroup(groupId);

            if (group != null)
            {
                IProxyGWHost host = m_ProxyGW.lookupHost(hostKey);
                if (host != null) { group.addHost(host); }
            } 
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error adding group member.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

	/// <summary>
	/// Reparenting needs IProxyGWGroup3, so the moved group is cast to it. An object lacking that
	/// interface throws InvalidCastException, which is wrapped and rethrown. Nothing happens when
	/// either group is null.
	/// </summary>
	public void MoveGroupToGroup(Guid moveGroupId, Guid toGroupId)
    {
        try
        {
            IProxyGWGroup3 group = (IProxyGWGroup3)GetGWGroup(moveGroupId);
            IProxyGWGroup grp = GetGWGroup(toGroupId);
            if (grp != null && group !=null) 
            { 
                group.reparentGroup(grp); 
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error moving (reparenting) group.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
	}

    /// <summary>
    /// Both groups are looked up only to confirm they exist. The move itself passes the IDs to
    /// IProxyGWHost2.moveHost in braced "B" form, which stays lowercase here, unlike the uppercase
    /// form GetGWGroup uses. Missing groups or an unknown host leave everything unchanged.
    /// </summary>
    public void MoveGroupMember(string hostKey, Guid fromGroupId, Guid toGroupId)
    {
        try
        {
            IProxyGWGroup group = GetGWGroup(fromGroupId);
            IProxyGWGroup otherGroup = GetGWGroup(toGroupId);
            if (otherGroup != null && group != null)
            {
                IProxyGWHost2 host = (IProxyGWHost2)m_ProxyGW.lookupHost(hostKey);
                if (host != null) { host.moveHost(fromGroupId.ToString("B"), toGroupId.ToString("B")); }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error moving group member.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }

    }

    /// <summary>
    /// Mirror of AddGroupMember: removes the host from the group and skips silently when the group
    /// or host is not found.
    /// </summary>
    public void RemoveGroupMember(string hostKey, Guid groupId)
    {
        try
        {
            IProxyGWGroup group = GetGWGroup(groupId);
            if (group != null)
            {
                IProxyGWHost host = m_ProxyGW.lookupHost(hostKey);
                if (host != null) { group.removeHost(host); }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error removing group member.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Switches a host to managed only when its transience is 0. Other hosts and unknown keys are
    /// left alone without error.
    /// </summary>
    public void MoveHostToManaged(string hostKey)
    {
        try
        {
            IProxyGWHost host = m_ProxyGW.lookupHost(hostKey);
            if (host != null && host.transience == 0) 
            {
                host.isManaged = 1;
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error moving host to Managed group.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Reverse of MoveHostToManaged, except that IsOperationModeHosted also lets transient hosts be
    /// set to unmanaged. With the default false, a host with nonzero transience is skipped.
    /// </summary>
    public void MoveHostToUnmanaged(string hostKey, bool IsOperationModeHosted = false)
    {
        try
        {
            IProxyGWHost host = m_ProxyGW.lookupHost(hostKey);
            if (host != null && (host.transience == 0 || IsOperationModeHosted)) { host.isManaged = 0; }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error moving host to unmanaged group.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Calls sendWOLSignal only on a found host whose transience is 0. Transient or unknown hosts
    /// are skipped silently.
    /// </summary>
    public void SendWOL(string hostKey)
    {
        try
        {
            IProxyGWHost host = m_ProxyGW.lookupHost(hostKey);
            if (host != null && host.transience == 0) { host.sendWOLSignal(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error sending WOL signal.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Asks the gateway to refresh one host's status, using the same transience-0 gate as SendWOL.
    /// </summary>
    public void QueueHostStatusUpdate(string hostKey)
    {
        try
        {
            IProxyGWHost host = m_ProxyGW.lookupHost(hostKey);
            if (host != null && host.transience == 0) { host.updateHostStatus(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error queueing status update.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Stops the host instance for any host found, with no transience check.
    /// </summary>
    public void StopHostInstance(string hostKey)
    {
        try
        {
            IProxyGWHost host = m_ProxyGW.lookupHost(hostKey);
            if (host != null) { host.stopHostInstance(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error stopping Host on Demand instance.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Looks up the active host by clientId in getActiveHosts and disconnects it if present. An
    /// unknown ID is a no-op.
    /// </summary>
    public void DisconnectHostService(string hostkey, string clientId)
    {
        try
        {
            IProxyGWActiveHost item = null;
            //For HoD commands, we pass active host key, withe higher level call passes hostkey
            IActiveGWHosts iActiveHosts = m_ProxyGW.getActiveHosts();
            item = iActiveHosts.Item(clientId);
            if (item != null) { item.disconnectHost(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error disconnecting host service.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Scans the active clients for a key equal to connectionId, ignoring case under the current
    /// culture. It disconnects the first match and stops; no match means no action.
    /// </summary>
    public void DisconnectActiveConnection(string connectionId)
    {
        try
        {
            IActiveGWClients clients = m_ProxyGW.getActiveClients();
            foreach (IProxyGWActiveClient client in clients)
            {
                if (client.key.Equals(connectionId, StringComparison.CurrentCultureIgnoreCase))
                {
                    client.disconnectClient();
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error disconnecting client connection.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Takes input control (passing 1) for the first master whose key matches. If that master
    /// already has input control, the loop exits without a call.
    /// </summary>
    public void GiveInputControl(string activeMasterId)
    {
        try
        {
            IActiveGWMasters masters = m_ProxyGW.getActiveMasters();
            foreach (IProxyGWActiveMaster master in masters)
            {
                if (master.key.Equals(activeMasterId, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (master.hasInputControl != 0) { break; }
                    master.takeInputControl(1);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error giving input control to master.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Opposite of GiveInputControl: the first matching master is released only if it currently has
    /// input control.
    /// </summary>
    public void ReleaseInputControl(string activeMasterId)
    {
        try
        {
            IActiveGWMasters masters = m_ProxyGW.getActiveMasters();
            foreach (IProxyGWActiveMaster master in masters)
            {
                if (master.key.Equals(activeMasterId, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (master.hasInputControl == 0) { break; }
                    master.releaseInputControl();
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            // int.Parse with HexNumber reads the eight hex digits as two's complement. That yields
            // the same negative int GetHRForException returns for this HRESULT, so the comparison
            // matches. On a match the method returns without logging or throwing.
            if(code == int.Parse("8a0c0113", System.Globalization.NumberStyles.HexNumber))
            {
                return; //some race condition can exist where getActiveMasters returns an master that is no longer active; ignore this.
            }
            ProxySDKException se = new ProxySDKException("Error releasing input control from master.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Matches host control connections on workstationID, ignoring case under the current culture,
    /// and disconnects only the first match.
    /// </summary>
    public void DisconnectHostControlConnection(string workstationId)
    {
        try
        {
            IActiveGWHostCtrlConnections connections = m_ProxyGW.getActiveHostCtrlConnections();
            foreach (IProxyGWHostCtrlConnection connection in connections)
            {
                if (connection.workstationID.Equals(workstationId, StringComparison.CurrentCultureIgnoreCase))
                {
                    connection.disconnectHost();
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error disconnecting host control connection.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Converts minutes to seconds through decimal, so the multiply cannot overflow int; 5 minutes
    /// gives 300.0 seconds. Returns the new recording's key, which StopRecording and
    /// AdjustRecording later compare against rec.key. The null and 0 arguments go to beginRecording
    /// unchanged.
    /// </summary>
    public string StartRecording(int timeInMinutes, string hostKey, string extensionTag)
    {
        try
        {
            double seconds = (double)(timeInMinutes * 60m);
            var recs = m_ProxyGW.beginRecording(hostKey, seconds, null, 0, extensionTag);  
            return recs.key;
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception starting recording for host with key: " + hostKey, ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Ends the first active recording whose key matches, ignoring case. An unknown ID is a no-op.
    /// </summary>
    public void StopRecording(string recordingId)
    {
        try
        {
            IActiveGWRecordings recs = m_ProxyGW.getActiveRecordings();
            foreach (IProxyGWActiveRecording rec in recs)
            {
                if (rec.key.Equals(recordingId, StringComparison.CurrentCultureIgnoreCase))
                {
                    rec.endRecording();
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception stopping recording with id: " + recordingId, ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }
    /// <summary>
    /// Sets relativeStopTime on the matching recording to the new length in seconds; 10 minutes
    /// becomes 600.0. Unknown IDs do nothing.
    /// </summary>
    public void AdjustRecording(int timeInMinutes, string recordingId)
    {
        try
        {
            double seconds = (double)(timeInMinutes * 60m);
            IActiveGWRecordings recs = m_ProxyGW.getActiveRecordings();
            foreach (IProxyGWActiveRecording rec in recs)
            {
                if (rec.key.Equals(recordingId, StringComparison.CurrentCultureIgnoreCase))
                {
                    rec.relativeStopTime = seconds;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception starting recording with id: " + recordingId,
                ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Deletes a stored recorded session by its session key, skipping keys that lookupSession does
    /// not find.
    /// </summary>
    public void DeleteRecording(string sessionKey)
    {
        try
        {
            IProxyGWSession rec = m_ProxyGW.lookupSession(sessionKey);
            if (rec != null) { rec.deleteSession(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException(
                "Exception deleting recorded session with key: " + sessionKey, ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Unlike the other host commands, this one accepts any transience of 0 or below.
    /// </summary>
    public void DeleteHost(string hostkey)
    {
        try
        {
            IProxyGWHost host = ((ProxyGW)m_ProxyGW).lookupHost(hostkey);
            if ((host != null && host.transience <= 0)) { host.deleteHost(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception deleting host with key: " + hostkey, ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Only starts report generation. Completion comes back later through
    /// onGatewayReportDataChanged as SysInfoCompleteEvent, after which GetGatewaySysInfoReports
    /// lists the result.
    /// </summary>
    public void BeginSysInfoGeneration()
    {
        try
        { m_ProxyGW.beginSysInfoReport(); }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error starting gateway system information report.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Gets gateway sysinfo reports.
    /// </summary>
    /// <param name="localTimeOffset">Difference between UTC and location displaying the UTC times included in the SysInfo reports.</param>
    /// <param name="dateFormat">Specifies what format the generated time should be in</param>
    /// <param name="locale">Specifies the langauge the generated time should be in</param>
    /// <returns></returns>
    public ProxySysInfoCollection GetGatewaySysInfoReports(TimeSpan localTimeOffset, string dateFormat, string locale)
    {
        try
        {
            ProxySysInfoCollection sysInfos = new ProxySysInfoCollection();
            // Requests only sysinfo-type reports. Each report becomes one ProxySysInfo carrying
            // its own status, so failed reports are listed too.
            IActiveGWGatewayReports reports = m_ProxyGW.getGatewayReports(GatewayReportType.gatewayreportSysInfo);

            ProxySysInfo item = null;
            foreach (IProxyGWGatewayReport report in reports)
            {
                //Set the time zone offset to apply to the timestamps within the SysInfo report.
                var utcTime = (DateTime)report.dateTime;
                //First, apply offset to bring the UTC time from the SysInfo report up-to-date with location's current timezone offset against UTC (taking into account daylight savings time.)
                //Second, apply user timezone offset to UTC time from the SysInfo report to the time zone expected by the end user.
                DateTime adjUtcTime = utcTime + (DateTime.UtcNow - DateTime.Now) + localTimeOffset;
                // Worked example for the adjustment above: on a server at UTC+2, DateTime.UtcNow -
                // DateTime.Now is -2 hours. With localTimeOffset of +5 hours, a report stamped
                // 12:00 becomes 15:00 in Generated.
                item = new ProxySysInfo()
                {
                    FileName = report.filename,
                    ReportType = (HostReportType)report.reportType,
                    SizeBytes = report.sizeBytes,
                    Status = report.status,
                    Generated = adjUtcTime,
                    DateTimeFormat = dateFormat
                };
                // Skips an item the collection already reports as contained, so equal reports are
                // listed once. What counts as equal is decided by ProxySysInfoCollection.Contains.
                if (!sysInfos.Contains(item))
                    sysInfos.Add(item);
            }
            return sysInfos;
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error reading gateway system information reports.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Returns the contents of the report whose file name matches exactly and case-sensitively.
    /// With no match the result is empty. If several reports match, the last one's contents win,
    /// because the loop does not stop at the first.
    /// </summary>
    public string GetSysInfoContent(string fileName)
    {
        try
        {
            string assemble = string.Empty;
            IActiveGWGatewayReports reports = m_ProxyGW.getGatewayReports(GatewayReportType.gatewayreportSysInfo);

            foreach (IProxyGWGatewayReport report in reports)
            {
                if (report.filename.Equals(fileName))
                    assemble = report.getContents();
            }
            return assemble;
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error reading gateway system information reports.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Deletes every sysinfo report with exactly this file name, continuing past the first match.
    /// </summary>
    public void DeleteSysInfoReport(string fileName)
    {
        try
        {
            IActiveGWGatewayReports reports = m_ProxyGW.getGatewayReports(GatewayReportType.gatewayreportSysInfo);

            foreach (IProxyGWGatewayReport report in reports)
            {
                if (report.filename.Equals(fileName))
                    report.deleteReport();
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error deleting gateway system information report: " + fileName,
                ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Builds a GatewayLicense from the cached license summary by asking checkCapability for each
    /// limit and each current count. Limits are stored as numbers and current counts as strings.
    /// Subscription counts are read only when the license supports MT mode. Full license keys are
    /// listed only when includeLicenses is true.
    /// </summary>
    public GatewayLicense GetLicenses(bool includeLicenses)
    {
        GatewayLicense license = null;
        try
        {
            IProxyLicenseSummary licenseSummary = ReadLicenseSummary();
            license = new GatewayLicense(licenseSummary);
            long managedHosts = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryManagedHosts);
            //If no Managed host licenses exist, check for Unmanaged host licenses 
            if (managedHosts == 0)
            {
                managedHosts = licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryManagedHostsUnm);
            }
            // The long from checkCapability is cast to int here. A summary with 0 managed-host and
            // 25 unmanaged-host licenses yields MaxManagedHostsCount 25.
            license.MaxManagedHostsCount = (int)managedHosts;
            license.MaxManagedHostsTSCount =
                licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryManagedHostsTS);
            license.MaxManagedHostsHDCount =
                licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryManagedHostsHD);
            license.MaxManagedHostsVDICount =
                licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryManagedHostsVDI);
            license.MaxConcurrentAdminsCount =
                licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryConcurrentAdmins);
            license.MaxConcurrentMastersCount =
                licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryConcurrentMasters);
            license.MaxConcurrentPersonalUsersCount =
                licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryConcurrentPersonalUsers);
            license.MaxConcurrentGlobalUsersCount =
                licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryConcurrentGlobalUsers);
            license.MaxConcurrentSubAdminsCount =
                licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryConcurrentSubAdmins);
            license.CurrentManagedHosts = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryCurrentManagedHosts).ToString();
            license.CurrentManagedHostsTS = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryCurrentManagedHostsTS).ToString();
            license.CurrentManagedHostsHDSession = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryCurrentManagedHostsHD).ToString();
            license.CurrentManagedHostsVDI = licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryCurrentManagedHostsVDI).ToString();
            license.CurrentManagedHostsHDPinned = licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryCurrentManagedHostsHDPinned).ToString();
            license.CurrentManagedHostsMobile = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryCurrentManagedHostsMobile).ToString();
            // SupportMTMode comes from the GatewayLicense built from the summary. When it is
            // false, the two subscription counts keep whatever that constructor set.
            if (license.SupportMTMode)
            {
                license.MaxSubscriptionsCount = licenseSummary.checkCapability((int)ProxyLicenseQuery.licenseQuerySubscription);
                license.CurrentSubscriptionsCount = licenseSummary.checkCapability((int)ProxyLicenseQuery.licenseQueryCurrentSubscriptions);
            }
            license.CurrentConcurrentAdmins = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryCurrentConcurrentAdmins).ToString();
            license.CurrentConcurrentMasters = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryCurrentConcurrentMasters).ToString();
            license.CurrentConcurrentUsers = licenseSummary.checkCapability((int)ProxyLicenseQuery.licensequeryCurrentConcurrentUsers).ToString();
            license.CurrentConcurrentLimitedAdmins = licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryCurrentConcurrentLimitedAdmins).ToString();
            license.CurrentConcurrentGlobalUsers = licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryCurrentConcurrentGlobalUsers).ToString();
            license.CurrentConcurrentSubAdmins = licenseSummary.checkCapability((int) ProxyLicenseQuery.licensequeryCurrentConcurrentSubAdmins).ToString();

            if (includeLicenses)
            {
                ProxyLicenseKeyCollection licenseCollection = new ProxyLicenseKeyCollection();
                foreach (IProxyLicense license1 in licenseSummary.getLicenses())
                {
                    // Each key is listed in full with its description and a hash computed by
                    // m_Helper.GetMd5Hash. RemovePermission is left empty.
                    licenseCollection.Add(new ProxyLicenseKey()
                    {
                        ProxyKeyHash = m_Helper.GetMd5Hash(license1.license),
                        ProxyKey = license1.license,
                        Description = license1.description,
                        RemovePermission = String.Empty
                    });
                }
                license.LicenseKeys = licenseCollection;
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error reading license.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
        return license;
    }

    /// <summary>
    /// Adds the key through the cached license summary. The refresh of that cache comes from
    /// onLicenseDataChanged when the gateway reports the addition.
    /// </summary>
    public void AddLicense(string licenseKey)
    {
        try { ReadLicenseSummary().addLicense(licenseKey); }
        catch (Exception ex)
        {

            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error adding license key.", ex, code,
                GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Deletes the first license whose key matches, ignoring case. An unknown key is a no-op.
    /// </summary>
    public void RemoveLicense(string licenseKey)
    {
        try
        {
            IProxyLicenseSummary licenseSummary = ReadLicenseSummary();
            IActiveSummaryLicenses licenses = licenseSummary.getLicenses();
            foreach (IProxyLicense license in licenses)
            {
                if (license.license.Equals(licenseKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    license.deleteLicense();
                    break;
                }
            }

        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error removing license key.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Returns null, not an exception, when the gateway has no subscription list or none with this
    /// name. Otherwise it copies the admin, concurrent-user and managed-host limits and their
    /// current use. The settings are cast to IProxyGWSettings7 for getSubscriptions.
    /// </summary>
    public HostedSubscriptionUsage GetSubscriptionUsage(string subscriptionName)
    {
        HostedSubscriptionUsage usage = null;
        try
        {
            IProxyGWSettings7 settings = (IProxyGWSettings7)ReadSettings();
            IProxyGWSubscriptions subscriptions = settings.getSubscriptions();

            // Both checks run before Item, so a missing name leaves usage null without calling
            // Item.
            if (subscriptions != null && subscriptions.isItem(subscriptionName) != 0)
            {
                IProxyGWSubscription2 subscription = subscriptions.Item(subscriptionName);
                usage = new HostedSubscriptionUsage();

                usage.SubscriptionName = subscriptionName;
                usage.AdminUserLimit = subscription.adminLimit;
                usage.ConcurrentUserLimit = subscription.userLimit;
                usage.ManagedHostLimit = subscription.hostLimit;
                usage.AdminUserInUse = subscription.adminInUse;
                usage.ConcurrentUserInUse = subscription.userInUse;
                usage.ManagedHostInUse = subscription.hostInUse;
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error retrieving subscription usage.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
        return usage;
    }

    /// <summary>
    /// Adds a subscription license through IProxyGWSettings8 and returns the subscriptionName of
    /// the object the SDK hands back.
    /// </summary>
    public string AddSubscriptionLicense(string licenseKey)
    {
        string subscriptionName = "";
        try
        {
            IProxyGWSubscriptions subscriptions = ((IProxyGWSettings8)ReadSettings()).addSubscriptionLicense(licenseKey);
            subscriptionName = subscriptions.subscriptionName;
            
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error adding license key.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
        return subscriptionName;
    }

    /// <summary>
    /// Matches the subscription name exactly and case-sensitively, unlike the case-insensitive key
    /// matches elsewhere. The key is deleted from the first match only.
    /// </summary>
    public void RemoveSubscriptionLicense(string subscription, string licenseKey)
    {
        try
        {

            IProxyGWSubscriptions subscriptions = ((IProxyGWSettings8)ReadSettings()).getSubscriptions();
            foreach (IProxyGWSubscription2 subscript in subscriptions)
            {
                if (subscript.subscriptionName.Equals(subscription))
                {
                    subscript.deleteLicense(licenseKey);
                    break;
                }
            }

        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error removing license key.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Returns an HRESULT instead of throwing. 0 is returned both when the check passes and when it
    /// is not attempted: missing settings, or a maxAccess value without the view-certificate bit. A
    /// missing certificate gives a fixed failure code. Otherwise CheckCertificateHealth runs, and
    /// any exception is turned into its HRESULT.
    /// </summary>
    public int CheckGatewayCertificateHealth()
    {
        try
        {
            IProxyGWSettings3 gwSettings = ReadSettings();

            // Example: when maxAccess has the view-certificate bit clear, the AND gives 0 and the
            // method returns 0 without reading the certificate.
            if (gwSettings == null || ((gwSettings.settingsSecurity.maxAccess & (int)ProxyAccessRightMask.acgwsettingDDViewCertificate) == 0))
                return 0;
            else if (gwSettings.gatewayCertificate == null)
                return unchecked((int)0x8A0C01DD);
            gwSettings.CheckCertificateHealth();
        }
        catch (Exception ex)
        {
            return Marshal.GetHRForException(ex);
        }
        return 0;
    }

    #region Polling

    /// <summary>
    /// Polling reads hand the cached settings to SettingHelper, which builds the console objects
    /// for the given locale.
    /// </summary>
    public GatewayPollScheduleCollection GetPollingSchedules(string locale)
    {
        try { return m_SettingHelper.GetPollSchedules(ReadSettings(), locale); }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error reading gateway polling schedules.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    public GatewayPollSchedule GetPollingSchedule(string key, string locale)
    {
        try { return m_SettingHelper.GetPollSchedule(ReadSettings(), key, locale); }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error reading gateway polling schedules.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Ignores a null schedule. Otherwise it passes protocol, address and the five schedule fields
    /// straight to addPollSchedule.
    /// </summary>
    public void AddPollingSchedule(GatewayPollSchedule pollSchedule)
    {
        try
        {
            if (pollSchedule != null)
            {
                ReadSettings().addPollSchedule(pollSchedule.Protocol, pollSchedule.Address, pollSchedule.PollSchedule.Months, pollSchedule.PollSchedule.DaysOfMonth, pollSchedule.PollSchedule.DaysOfWeek, pollSchedule.PollSchedule.Hours, pollSchedule.PollSchedule.Minutes);
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error adding polling schedule.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Finds the existing schedule by its Key and writes only the fields that differ from the new
    /// values. A null argument is ignored.
    /// </summary>
    public void UpdatePollingSchedule(GatewayPollSchedule pollSchedule)
    {
        try
        {
            if (pollSchedule != null)
            {
                IProxyGWPollSchedule schedule = ReadSettings().getPollSchedules().Item(pollSchedule.Key);
                if (schedule.protocol != pollSchedule.Protocol) { schedule.protocol = pollSchedule.Protocol; }
                if (schedule.address != pollSchedule.Address) { schedule.address = pollSchedule.Address; }
                if (schedule.schedule.months != pollSchedule.PollSchedule.Months) { schedule.schedule.months= pollSchedule.PollSchedule.Months; }
                if (schedule.schedule.daysofmonth != pollSchedule.PollSchedule.DaysOfMonth) { schedule.schedule.daysofmonth = pollSchedule.PollSchedule.DaysOfMonth; }
                if (schedule.schedule.daysofweek != pollSchedule.PollSchedule.DaysOfWeek) { schedule.schedule.daysofweek = pollSchedule.PollSchedule.DaysOfWeek; }
                if (schedule.schedule.hours != pollSchedule.PollSchedule.Hours) { schedule.schedule.hours = pollSchedule.PollSchedule.Hours; }
                if (schedule.schedule.minutes != pollSchedule.PollSchedule.Minutes) { schedule.schedule.minutes = pollSchedule.PollSchedule.Minutes; }
            }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error updating polling schedule.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Deletes the schedule with this key if Item returns one.
    /// </summary>
    public void RemovePollingSchedule(string key)
    {
        try
        {
            IProxyGWPollSchedule schedule = ReadSettings().getPollSchedules().Item(key);
            if (schedule != null) { schedule.deleteSchedule(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error deleteing polling schedule.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Triggers an immediate poll for one schedule found by key.
    /// </summary>
    public void PollNow(string key)
    {
        try
        {
            IProxyGWPollSchedule schedule = ReadSettings().getPollSchedules().Item(key);
            if (schedule != null) { schedule.pollNow(); }
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error starting poll now for polling schedule.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    #endregion

    /// <summary>
    /// Translates the cached settings into the console's ProxySetting through SettingHelper, using
    /// locale and brandName.
    /// </summary>
    public ProxySetting GetSettings(string locale, string brandName)
    {
        try
        {
            ReadSettings();
            ProxySetting gwSetting = m_SettingHelper.TranslateSettings(ReadSettings(), locale, brandName);
            return gwSetting;
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error reading gateway settings.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// The out values start at 45, 15 and 180, so callers get those when ReadSettings itself fails;
    /// the failure is logged, not thrown. On success, each value is the gateway's seconds divided
    /// by 60 with integer division, so 2700 gives 45 and 90 gives 1.
    /// </summary>
    public void GetCheckInitializationSettings(out int warningTimeout, out int suspendPastWarning, out int logoutPastSuspend)
    {
        warningTimeout = 45;
        suspendPastWarning = 15;
        logoutPastSuspend = 180;
        try
        {
            IProxyGWSettings gwSettings = ReadSettings();
            warningTimeout = gwSettings.autoLogoutWarningSeconds / 60;
            suspendPastWarning = gwSettings.autoLogoutAdditionalSeconds / 60;
            logoutPastSuspend = gwSettings.autoLogoutReconnectSeconds / 60;
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Error reading gateway settings.", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
        }
    }

    /// <summary>
    /// Invalidate Trigger Rules cache for any Worksite Integration to obtain latest data.
    /// </summary>
    public void InvalidateTriggerRules()
    {
        try
        {
            this.ReadSettings().InvalidateTriggerRules();
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            string errorText = GatewayHelper.GetProxyErrorInfo(code);
            ProxySDKException se = new ProxySDKException("Error calling InvalidateTriggerRules.", ex, code, errorText);
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Asks the gateway, through IProxyGWSettings7, to synchronize the web console certificate.
    /// Errors are logged and rethrown with the gateway's error text.
    /// </summary>
    public void SynchronizeWebConsoleCertificate()
    {
        try
        {
            ((IProxyGWSettings7)ReadSettings()).synchWebConsoleCertficate();
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            string errorText = GatewayHelper.GetProxyErrorInfo(code);
            ProxySDKException se = new ProxySDKException("Error calling SynchronizeWebConsoleCertificate.", ex, code, errorText);
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Copies one group of console settings to the gateway. settingGroup selects a single branch,
    /// and within it each gateway property is written only when it differs from the new value, with
    /// unit and flag conversions along the way. `current` names the property being written, so an
    /// invalid-argument HRESULT can be mapped to a specific message in the catch.
    /// </summary>
    public void SetGatewaysettings(ProxySetting gwSetting, SettingGroup settingGroup)
    {
        string current = string.Empty;
        try
        {
            IProxyGWSettings3 gwSettings = ReadSettings();
            // The same settings object is also viewed through IProxyGWSettings7 before any branch
            // runs, because several branches use its newer members.
            IProxyGWSettings7 gwSettings7 = (IProxyGWSettings7)gwSettings;
            if (settingGroup == SettingGroup.GatewaySettings)
            {
                // Holds the property name only around the write that has a tailored message in the
                // catch, then resets to empty. A failure anywhere else therefore keeps the generic
                // text.
                current = "gatewayName";
                if (gwSettings.gatewayName != gwSetting.GatewayName.Value) { gwSettings.gatewayName = gwSetting.GatewayName.Value; }
                current = string.Empty;
                if (gwSettings.HostManagementPolicy != gwSetting.HostManagement.Value) { gwSettings.HostManagementPolicy = gwSetting.HostManagement.Value; }
                if (gwSettings.globalHostGroupingGroup != gwSetting.DefaultManagedGroupId.Value) 
                { 
                    gwSettings.globalHostGroupingGroup = gwSetting.DefaultManagedGroupId.Value; 
                }
                // This flag is stored inverted on the gateway: true is sent as 0 and false as 1.
                if (gwSettings.reportUserAuthority != (gwSetting.ReportUserAuthority.Value ? 0 : 1)) { gwSettings.reportUserAuthority = gwSetting.ReportUserAuthority.Value ? 0 : 1; }
                // Console minutes become gateway seconds; 5 minutes is compared with, and written
                // as, 300. The four auto-timeout values below use the same conversion.
                if (gwSettings.maxHostStatusAge != (int)(gwSetting.MaxHostStatusAge.Value * 60)) { gwSettings.maxHostStatusAge = gwSetting.MaxHostStatusAge.Value * 60; }
                if (gwSettings.maxHostAge != gwSetting.MaxHostAge.Value) { gwSettings.maxHostAge = gwSetting.MaxHostAge.Value; }
                if (gwSettings7.maxHodAge != gwSetting.MaxHodAge.Value) { gwSettings7.maxHodAge = gwSetting.MaxHodAge.Value; }
                if (gwSettings.cleanEmptyADGroups != (gwSetting.CleanEmptyADGroups.Value ? 1 : 0)) { gwSettings.cleanEmptyADGroups = gwSetting.CleanEmptyADGroups.Value ? 1 : 0; }
                if (gwSettings.autoInputTimeoutSeconds != (int)(gwSetting.AutoInputTimeoutSeconds.Value * 60)) { gwSettings.autoInputTimeoutSeconds = gwSetting.AutoInputTimeoutSeconds.Value * 60; }
                if (gwSettings.autoLogoutAdditionalSeconds != (int)(gwSetting.AutoLogoutAdditionalSeconds.Value * 60)) { gwSettings.autoLogoutAdditionalSeconds = gwSetting.AutoLogoutAdditionalSeconds.Value * 60; }
                if (gwSettings.autoLogoutWarningSeconds != (int)(gwSetting.AutoLogoutWarningSeconds.Value * 60)) { gwSettings.autoLogoutWarningSeconds = gwSetting.AutoLogoutWarningSeconds.Value * 60; }
                if (gwSettings.autoLogoutReconnectSeconds != (int)(gwSetting.AutoLogoutReconnectSeconds.Value * 60)) { gwSettings.autoLogoutReconnectSeconds = gwSetting.AutoLogoutReconnectSeconds.Value * 60; }
            }
            else if (settingGroup == SettingGroup.MaintenanceSchedule)
            {
                IProxyGWSchedule cleanupSched = gwSettings.cleanupSchedule;
                if (cleanupSched.hours != gwSetting.GatewaySchedule.Hours) { cleanupSched.hours = gwSetting.GatewaySchedule.Hours; }
                // Minutes are written only when given, so an empty field keeps the gateway's
                // existing minutes value.
                if (!string.IsNullOrEmpty(gwSetting.GatewaySchedule.Minutes))
                {
                    if (cleanupSched.minutes != gwSetting.GatewaySchedule.Minutes) { cleanupSched.minutes = gwSetting.GatewaySchedule.Minutes; }
                }
                if (cleanupSched.daysofmonth != gwSetting.GatewaySchedule.DaysOfMonth) { cleanupSched.daysofmonth = gwSetting.GatewaySchedule.DaysOfMonth; }
                if (cleanupSched.daysofweek != gwSetting.GatewaySchedule.DaysOfWeek) { cleanupSched.daysofweek = gwSetting.GatewaySchedule.DaysOfWeek; }
                if (cleanupSched.months != gwSetting.GatewaySchedule.Months) { cleanupSched.months = gwSetting.GatewaySchedule.Months; }
            }
            else if (settingGroup == SettingGroup.Logging)
            {
                if (gwSettings.auditLogToEventLog != (gwSetting.AuditLogToEventLog.Value ? 1 : 0)) { gwSettings.auditLogToEventLog = gwSetting.AuditLogToEventLog.Value ? 1 : 0; }
                if (gwSettings.auditLogToTextFile != (gwSetting.AuditLogToTextFile.Value ? 1 : 0)) { gwSettings.auditLogToTextFile = gwSetting.AuditLogToTextFile.Value ? 1 : 0; }
                current = "auditOutputFileName";
                if (gwSettings.auditOutputFileName != gwSetting.AuditOutputFileName.Value) { gwSettings.auditOutputFileName = gwSetting.AuditOutputFileName.Value; }
                current = string.Empty;
                if (gwSettings.auditFileRollover != gwSetting.AuditFileRollover.Value) { gwSettings.auditFileRollover = gwSetting.AuditFileRollover.Value; }
                if (gwSettings.auditOnlyLogFailures != (gwSetting.AuditOnlyLogFailures.Value ? 1 : 0)) { gwSettings.auditOnlyLogFailures = gwSetting.AuditOnlyLogFailures.Value ? 1 : 0; }
                if (gwSettings.auditMaxFileAge != gwSetting.AuditMaxFileAge.Value) { gwSettings.auditMaxFileAge = gwSetting.AuditMaxFileAge.Value; }
                if (gwSettings.auditTransformInterval != gwSetting.AuditTransformInterval.Value) { gwSettings.auditTransformInterval = gwSetting.AuditTransformInterval.Value; }
                if (gwSettings7.globalLoggingInterval != gwSetting.GlobalLoggingInterval.Value) { gwSettings7.globalLoggingInterval = gwSetting.GlobalLoggingInterval.Value; }
            }
            else if (settingGroup == SettingGroup.SMTPSettings)
            {
                current = "smtpFrom";
                if (gwSettings.smtpFrom != gwSetting.SMTPFrom.Value) { gwSettings.smtpFrom = gwSetting.SMTPFrom.Value; }
                current = string.Empty;
                current = "smtpHost";
                if (gwSettings.smtpHost != gwSetting.SMTPHost.Value) { gwSettings.smtpHost = gwSetting.SMTPHost.Value; }
                current = string.Empty;
                current = "smtpCredentials";
                //If credentials are specified then SMTP Authentication values should be always set
                if (gwSettings.smtpUsername != gwSetting.SMTPUsername.Value || !string.IsNullOrEmpty(gwSetting.SMTPUserPassword.Value)) {
                    // Username and password are always written together. A changed username writes
                    // both, even with an empty password, and a nonempty password alone also
                    // rewrites both.
                    gwSettings.smtpUsername = gwSetting.SMTPUsername.Value;
                    gwSettings.smtpPassword = gwSetting.SMTPUserPassword.Value; 
                }
                current = string.Empty;
            }
            else if (settingGroup == SettingGroup.Recordings)
            {
                // Console hours become gateway seconds; 24 hours gives 86400. The same conversion
                // applies to the maximum session duration below.
                if (gwSettings.maxRecordedSessionAge != (gwSetting.MaxRecordedSessionAge.Value * 3600)) { gwSettings.maxRecordedSessionAge = gwSetting.MaxRecordedSessionAge.Value * 3600; }
                if (gwSettings.preventDeleteRecordings != (gwSetting.PreventDeleteRecordings.Value ? 1 : 0)) { gwSettings.preventDeleteRecordings = gwSetting.PreventDeleteRecordings.Value ? 1 : 0; }
            }
            else if (settingGroup == SettingGroup.RecordingOptions)
            {
                current = "recordingDirectory";
                if (gwSettings.recordingDirectory != gwSetting.RecordingFileDirectory.Value) { gwSettings.recordingDirectory = gwSetting.RecordingFileDirectory.Value; }
                current = string.Empty;
                if (gwSettings.checkpointSeconds != gwSetting.CheckpointSeconds.Value) { gwSettings.checkpointSeconds = gwSetting.CheckpointSeconds.Value; }
                // Console kilobytes become gateway bytes; 64 gives 65536. The minimum checkpoint
                // size below uses the same factor.
                if (gwSettings.checkpointBytes != (gwSetting.CheckpointBytes.Value * 1024)) { gwSettings.checkpointBytes = gwSetting.CheckpointBytes.Value * 1024; }
                if (gwSettings.minCheckpointBytes != (gwSetting.MinCheckpointBytes.Value * 1024)) { gwSettings.minCheckpointBytes = gwSetting.MinCheckpointBytes.Value * 1024; }
                if (gwSettings.maxRecordedSessionDuration != (gwSetting.MaxRecordedSessionDuration.Value * 3600)) { gwSettings.maxRecordedSessionDuration = gwSetting.MaxRecordedSessionDuration.Value * 3600; }
                if (gwSettings.maxRecordedSessionSize != gwSetting.MaxRecordedSessionSize.Value) { gwSettings.maxRecordedSessionSize = gwSetting.MaxRecordedSessionSize.Value; }
                if (gwSettings.preferUserModeScrCap != (gwSetting.PreferUserModeScrCap.Value ? 1 : 0)) { gwSettings.preferUserModeScrCap = gwSetting.PreferUserModeScrCap.Value ? 1 : 0; }
                if (gwSettings.overrideHostScrCapSettings != (gwSetting.OverrideHostScrCapSettings.Value ? 1 : 0)) { gwSettings.overrideHostScrCapSettings = gwSetting.OverrideHostScrCapSettings.Value ? 1 : 0; }
                // When the profile key differs, the new profile is looked up among
                // getUserModeProfiles by key, ignoring case. If there is no match, the current
                // profile stays in place.
                if (gwSettings.currentUserModeProfile.profileKey != gwSetting.CurrentUserModeProfile.Value.ProfileId)
                {
                    IProxyUserModeProfile userModeProfile = null;
                    foreach (IProxyUserModeProfile profile in gwSettings.getUserModeProfiles())
                    {
                        if (profile.profileKey.Equals(gwSetting.CurrentUserModeProfile.Value.ProfileId, StringComparison.CurrentCultureIgnoreCase))
                        {
                            userModeProfile = profile;
                            break;
                        }
                    }
                    if (userModeProfile != null) { gwSettings.currentUserModeProfile = userModeProfile; }
                }
                // Only the profile with key "0" has its individual fields edited here. Any other
                // profile is used as it stands.
                if (gwSettings.currentUserModeProfile.profileKey == "0")
                {
                    if (gwSettings.currentUserModeProfile.description != gwSetting.CurrentUserModeProfile.Value.Description) { gwSettings.currentUserModeProfile.description = gwSetting.CurrentUserModeProfile.Value.Description; }
                    if (gwSettings.currentUserModeProfile.bandwidthLimit != gwSetting.CurrentUserModeProfile.Value.GatewayBandWidthLimit) { gwSettings.currentUserModeProfile.bandwidthLimit = gwSetting.CurrentUserModeProfile.Value.GatewayBandWidthLimit; }
                    if (gwSettings.currentUserModeProfile.bgPollingFrequency != gwSetting.CurrentUserModeProfile.Value.BgPollingFrequency) { gwSettings.currentUserModeProfile.bgPollingFrequency = gwSetting.CurrentUserModeProfile.Value.BgPollingFrequency; }
                    if (gwSettings.currentUserModeProfile.captureFrequency != gwSetting.CurrentUserModeProfile.Value.CaptureFrequency) { gwSettings.currentUserModeProfile.captureFrequency = gwSetting.CurrentUserModeProfile.Value.CaptureFrequency; }
                    if (gwSettings.currentUserModeProfile.fgPollingFrequency != gwSetting.CurrentUserModeProfile.Value.FgPollingFrequency) { gwSettings.currentUserModeProfile.fgPollingFrequency = gwSetting.CurrentUserModeProfile.Value.FgPollingFrequency; }
                    if (gwSettings.currentUserModeProfile.imageQuality != gwSetting.CurrentUserModeProfile.Value.ImageQuality) { gwSettings.currentUserModeProfile.imageQuality = gwSetting.CurrentUserModeProfile.Value.ImageQuality; }
                    if (gwSettings.currentUserModeProfile.imageType != gwSetting.CurrentUserModeProfile.Value.ImageType) { gwSettings.currentUserModeProfile.imageType = gwSetting.CurrentUserModeProfile.Value.ImageType; }
                }
            }
            else if (settingGroup == SettingGroup.AccessControl)
            {
                if (gwSettings.localNetworkAddresses != gwSetting.LocalNetworkAddresses.Value) { gwSettings.localNetworkAddresses = gwSetting.LocalNetworkAddresses.Value; }
                if (gwSettings.localNetworkAddressExceptions != gwSetting.LocalNetworkAddressExceptions.Value) { gwSettings.localNetworkAddressExceptions = gwSetting.LocalNetworkAddressExceptions.Value; }
                if (gwSettings.trustedDeviceList != gwSetting.TrustedDeviceList.Value) { gwSettings.trustedDeviceList = gwSetting.TrustedDeviceList.Value; }

            }
            else if (settingGroup == SettingGroup.AdvancedSettings)
            {
                // A gateway value above 0 counts as true, and the new value is written as 1 or 0.
                if ((gwSettings7.useWebConsoleCertificate > 0) != gwSetting.UseWebConsoleCertificate) { gwSettings7.useWebConsoleCertificate = gwSetting.UseWebConsoleCertificate ? 1 : 0; }
            }
            else if (settingGroup == SettingGroup.NetworkProtocols)
            {
                // Protocols are matched by name: "IP" takes the UDPProtocol values, and HTTPSYS
                // has no port field. A protocol with any other name is left alone.
                foreach (IProxyProtocolDescriptor protocolDescriptor in gwSettings.getProtocols())
                {
                    switch (protocolDescriptor.protocolName)
                    {
                        case "IP":
                            if (protocolDescriptor.port != gwSetting.UDPProtocol.Value.Port) { protocolDescriptor.port = gwSetting.UDPProtocol.Value.Port; }
                            if (protocolDescriptor.isEnabled != (gwSetting.UDPProtocol.Value.IsEnabled ? 1 : 0)) { protocolDescriptor.isEnabled = gwSetting.UDPProtocol.Value.IsEnabled ? 1 : 0; }
                            if (protocolDescriptor.serverAccessMode != gwSetting.UDPProtocol.Value.ServerAccessMode) { protocolDescriptor.serverAccessMode = gwSetting.UDPProtocol.Value.ServerAccessMode; }
                            if (protocolDescriptor.serverRestrictions != gwSetting.UDPProtocol.Value.ServerRestrictionsList) { protocolDescriptor.serverRestrictions = gwSetting.UDPProtocol.Value.ServerRestrictionsList; }
                            if (protocolDescriptor.serverAccessModeHost != gwSetting.UDPProtocol.Value.ServerAccessModeHost) { protocolDescriptor.serverAccessModeHost = gwSetting.UDPProtocol.Value.ServerAccessModeHost; }
                            if (protocolDescriptor.serverRestrictionsHost != gwSetting.UDPProtocol.Value.ServerRestrictionsHostList) { protocolDescriptor.serverRestrictionsHost = gwSetting.UDPProtocol.Value.ServerRestrictionsHostList; }
                            break;
                        case "SSL":
                            if (protocolDescriptor.port != gwSetting.SSLProtocol.Value.Port) { protocolDescriptor.port = gwSetting.SSLProtocol.Value.Port; }
                            if (protocolDescriptor.isEnabled != (gwSetting.SSLProtocol.Value.IsEnabled ? 1 : 0)) { protocolDescriptor.isEnabled = gwSetting.SSLProtocol.Value.IsEnabled ? 1 : 0; }
                            if (protocolDescriptor.serverAccessMode != gwSetting.SSLProtocol.Value.ServerAccessMode) { protocolDescriptor.serverAccessMode = gwSetting.SSLProtocol.Value.ServerAccessMode; }
                            if (protocolDescriptor.serverRestrictions != gwSetting.SSLProtocol.Value.ServerRestrictionsList) { protocolDescriptor.serverRestrictions = gwSetting.SSLProtocol.Value.ServerRestrictionsList; }
                            if (protocolDescriptor.serverAccessModeHost != gwSetting.SSLProtocol.Value.ServerAccessModeHost) { protocolDescriptor.serverAccessModeHost = gwSetting.SSLProtocol.Value.ServerAccessModeHost; }
                            if (protocolDescriptor.serverRestrictionsHost != gwSetting.SSLProtocol.Value.ServerRestrictionsHostList) { protocolDescriptor.serverRestrictionsHost = gwSetting.SSLProtocol.Value.ServerRestrictionsHostList; }
                            if (protocolDescriptor.listenerAddressBindings != gwSetting.SSLProtocol.Value.AddressBindingList) { protocolDescriptor.listenerAddressBindings = gwSetting.SSLProtocol.Value.AddressBindingList; }
                            break;
                        case "TCP":
                            if (protocolDescriptor.port != gwSetting.TCPProtocol.Value.Port) { protocolDescriptor.port = gwSetting.TCPProtocol.Value.Port; }
                            if (protocolDescriptor.isEnabled != (gwSetting.TCPProtocol.Value.IsEnabled ? 1 : 0)) { protocolDescriptor.isEnabled = gwSetting.TCPProtocol.Value.IsEnabled ? 1 : 0; }
                            if (protocolDescriptor.serverAccessMode != gwSetting.TCPProtocol.Value.ServerAccessMode) { protocolDescriptor.serverAccessMode = gwSetting.TCPProtocol.Value.ServerAccessMode; }
                            if (protocolDescriptor.serverRestrictions != gwSetting.TCPProtocol.Value.ServerRestrictionsList) { protocolDescriptor.serverRestrictions = gwSetting.TCPProtocol.Value.ServerRestrictionsList; }
                            if (protocolDescriptor.serverAccessModeHost != gwSetting.TCPProtocol.Value.ServerAccessModeHost) { protocolDescriptor.serverAccessModeHost = gwSetting.TCPProtocol.Value.ServerAccessModeHost; }
                            if (protocolDescriptor.serverRestrictionsHost != gwSetting.TCPProtocol.Value.ServerRestrictionsHostList) { protocolDescriptor.serverRestrictionsHost = gwSetting.TCPProtocol.Value.ServerRestrictionsHostList; }
                            if (protocolDescriptor.listenerAddressBindings != gwSetting.TCPProtocol.Value.AddressBindingList) { protocolDescriptor.listenerAddressBindings = gwSetting.TCPProtocol.Value.AddressBindingList; }
                            break;
                        case "HTTPSYS":
                            if (protocolDescriptor.isEnabled != (gwSetting.HTTPSYSProtocol.Value.IsEnabled ? 1 : 0)) { protocolDescriptor.isEnabled = gwSetting.HTTPSYSProtocol.Value.IsEnabled ? 1 : 0; }
                            if (protocolDescriptor.serverAccessMode != gwSetting.HTTPSYSProtocol.Value.ServerAccessMode) { protocolDescriptor.serverAccessMode = gwSetting.HTTPSYSProtocol.Value.ServerAccessMode; }
                            if (protocolDescriptor.serverRestrictions != gwSetting.HTTPSYSProtocol.Value.ServerRestrictionsList) { protocolDescriptor.serverRestrictions = gwSetting.HTTPSYSProtocol.Value.ServerRestrictionsList; }
                            if (protocolDescriptor.serverAccessModeHost != gwSetting.HTTPSYSProtocol.Value.ServerAccessModeHost) { protocolDescriptor.serverAccessModeHost = gwSetting.HTTPSYSProtocol.Value.ServerAccessModeHost; }
                            if (protocolDescriptor.serverRestrictionsHost != gwSetting.HTTPSYSProtocol.Value.ServerRestrictionsHostList) { protocolDescriptor.serverRestrictionsHost = gwSetting.HTTPSYSProtocol.Value.ServerRestrictionsHostList; }
                            break;
                    }
                }
            }
            else if (settingGroup == SettingGroup.GroupingRules)
            {
                // Each rule carries its own DataState. New adds a rule, Update edits the rule
                // found by Key, and Delete removes it if found; any other state is skipped. The
                // global policy is written after all rules have been handled.
                foreach (HostGroupingRule rule in gwSetting.HostGroupingRules.Value)
                {
                    if (rule.DataState == DataState.New)
                    {
                        gwSettings.addHostGroupingRule((ProxySDKv10.HostGroupingRuleType)rule.RuleType, rule.Content, rule.Group);
                    }
                    else if (rule.DataState == DataState.Update)
                    {
                        IProxyGWHostGroupingRule gwRule = gwSettings.getHostGroupingRules().Item(rule.Key);
                        if (gwRule.content != rule.Content) { gwRule.content = rule.Content; }
                        if (gwRule.group != rule.Group) { gwRule.group = rule.Group; }
                        if (gwRule.ruleType != (ProxySDKv10.HostGroupingRuleType)rule.RuleType) { gwRule.ruleType = (ProxySDKv10.HostGroupingRuleType)rule.RuleType; }
                    }
                    else if (rule.DataState == DataState.Delete)
                    {
                        IProxyGWHostGroupingRule gwRule = gwSettings.getHostGroupingRules().Item(rule.Key);
                        if (gwRule != null) { gwRule.deleteRule(); }
                    }
                }
                if (gwSettings.globalHostGroupingPolicy != gwSetting.HostGroupingRules.GlobalHostGroupingPolicy) { gwSettings.globalHostGroupingPolicy = gwSetting.HostGroupingRules.GlobalHostGroupingPolicy; }
            }
            else if (settingGroup == SettingGroup.AutoRecording)
            {
                if ((gwSettings.autoRecordingEnabled != 0) != gwSetting.AutoRecordingEnabled.Value) { gwSettings.autoRecordingEnabled = gwSetting.AutoRecordingEnabled.Value ? 1 : 0; }
                if (gwSettings.autoRecordingGroups != gwSetting.AutoRecordingGroups.Value) { gwSettings.autoRecordingGroups = gwSetting.AutoRecordingGroups.Value; }
                // The auto-recording user list is rebuilt from every account and assigned as a
                // whole, and only when the list is marked Update.
                if (gwSetting.AutoRecordingUsers.DataState == DataState.Update)
                {
                    ProxyUserAccounts users = new ProxyUserAccounts();
                    foreach (ProxyAccount user in gwSetting.AutoRecordingUsers.Value)
                    {
                        // The account type is cast by numeric value to the SDK enum, along with
                        // name, ID, authority, email and display name.
                        users.addItemByName(user.AccountName, user.AccountId, user.AccountAuthority, (ProxySDKv10.ProxyAccountType)user.AccountType, user.EmailAddress, user.DisplayName);
                    }
                    gwSettings.autoRecordingUsers = users;
                }
            }
            else if (settingGroup == SettingGroup.WebConsole)
            {
                if ((gwSettings.webConsoleHideInactiveTab != 0) != gwSetting.WebConsoleHideInactiveTab.Value) { gwSettings.webConsoleHideInactiveTab = gwSetting.WebConsoleHideInactiveTab.Value ? 1 : 0; }
                if (gwSettings.webConsoleGatewayMessage != gwSetting.WebConsoleGatewayMessage.Value) { gwSettings.webConsoleGatewayMessage = gwSetting.WebConsoleGatewayMessage.Value; }
                if (gwSettings.webConsoleDefaultTableSize != gwSetting.WebConsoleDefaultTableSize.Value) { gwSettings.webConsoleDefaultTableSize = gwSetting.WebConsoleDefaultTableSize.Value; }
                if ((gwSettings.webConsoleDisplayCustomStyle != 0) != gwSetting.WebConsoleDisplayCustomStyle.Value) { gwSettings.webConsoleDisplayCustomStyle = gwSetting.WebConsoleDisplayCustomStyle.Value ? 1 : 0; }
                // The quick-connect flag is only available through IProxyGWSettings8.
                IProxyGWSettings8 gwSettings8 = (IProxyGWSettings8)gwSettings;
                if ((gwSettings8.webConsoleShowQuickConnect != 0) != gwSetting.WebConsoleShowQuickConnect.Value) { gwSettings8.webConsoleShowQuickConnect = gwSetting.WebConsoleShowQuickConnect.Value ? 1 : 0; }
            }
            else if (settingGroup == SettingGroup.GWPInternalConnection)
            {
                if (gwSettings.gatewayProtocolInternal != gwSetting.GatewayProtocolInternal.Value) { gwSettings.gatewayProtocolInternal = gwSetting.GatewayProtocolInternal.Value; }
                if (gwSettings.gatewaySpecifierInternal != gwSetting.GatewaySpecifierInternal.Value) { gwSettings.gatewaySpecifierInternal = gwSetting.GatewaySpecifierInternal.Value; }
            }
            else if (settingGroup == SettingGroup.GWPExternalConnection)
            {
                if (gwSettings.gatewayProtocolExternal != gwSetting.GatewayProtocolExternal.Value) { gwSettings.gatewayProtocolExternal = gwSetting.GatewayProtocolExternal.Value; }
                if (gwSettings.gatewaySpecifierExternal != gwSetting.GatewaySpecifierExternal.Value) { gwSettings.gatewaySpecifierExternal = gwSetting.GatewaySpecifierExternal.Value; }
            }
            else if (settingGroup == SettingGroup.OnDemandApps)
            {
                if (gwSettings.onDemandAppsCustomURL != gwSetting.OnDemandAppsCustomURL.Value) { gwSettings.onDemandAppsCustomURL = gwSetting.OnDemandAppsCustomURL.Value; }
                if (gwSettings.onDemandAppsMode != gwSetting.OnDemandAppsUrlMode.Value) { gwSettings.onDemandAppsMode = gwSetting.OnDemandAppsUrlMode.Value; }
            }
            else if (settingGroup == SettingGroup.HostOnDemand)
            {
                if (gwSettings.hodStationName != gwSetting.HodStationName.Value) { gwSettings.hodStationName = gwSetting.HodStationName.Value; }
                if (gwSettings.hodPermissionToConnect != gwSetting.HodPermissionToConnect.Value) { gwSettings.hodPermissionToConnect = gwSetting.HodPermissionToConnect.Value; }
                if (gwSettings.hodPermissionToConnectTimeout != gwSetting.HodPermissionToConnectTimeout.Value) { gwSettings.hodPermissionToConnectTimeout = gwSetting.HodPermissionToConnectTimeout.Value; }
                if ((gwSettings.hodLockWorkstationOnDefault != 0) != gwSetting.HodLockWorkstationOnDefault.Value) { gwSettings.hodLockWorkstationOnDefault = gwSetting.HodLockWorkstationOnDefault.Value ? 1 : 0; }
                if (gwSettings.hodJsonDeliveryMode != gwSetting.HodJsonDeliveryMode.Value) { gwSettings.hodJsonDeliveryMode = gwSetting.HodJsonDeliveryMode.Value; }
                if (gwSettings.hodExtensionTag != gwSetting.HodExtensionTag.Value) { gwSettings.hodExtensionTag = gwSetting.HodExtensionTag.Value; }
                if (gwSettings.hodHostServicesEnabled != gwSetting.HodHostServicesEnabled.Value) { gwSettings.hodHostServicesEnabled = gwSetting.HodHostServicesEnabled.Value; }
                if (gwSettings.hodUserModeProfile != gwSetting.HodCurrentUserModeProfile.Value.ProfileId) { gwSettings.hodUserModeProfile = gwSetting.HodCurrentUserModeProfile.Value.ProfileId; }
                if (gwSetting.HodCurrentUserModeProfile.Value.ProfileId.Equals("0"))
                {
                    String hodCustomProfile = gwSetting.HodCustomProfile.Value.ToJson();  // set hodCustomProfile only when HodUserModeProfileId is changed to 0, so that user preferences are not overwritten.
                    if(gwSettings.hodCustomProfile != hodCustomProfile) {gwSettings.hodCustomProfile = hodCustomProfile;}
                }
                if (gwSettings7.hodAdditionalGateways != gwSetting.HodAdditionalGateways.Value) { gwSettings7.hodAdditionalGateways = gwSetting.HodAdditionalGateways.Value; }
                if (gwSettings7.hodContextMode != gwSetting.HodContextMode.Value) { gwSettings7.hodContextMode = gwSetting.HodContextMode.Value; }
            }
        }
        catch (Exception ex)
        {
            // The gateway text from GetProxyErrorInfo is kept unless the code is 80070057 and
            // `current` names one of three properties. In that case a specific user message
            // replaces it. The exception is then logged and rethrown.
            int code = Marshal.GetHRForException(ex);
            string errorText = GatewayHelper.GetProxyErrorInfo(code);
            if (code == int.Parse("80070057", System.Globalization.NumberStyles.HexNumber))
            {
                if (settingGroup == SettingGroup.GatewaySettings && current.Equals("gatewayName"))
                {
                    errorText = "Station name specified is invalid and could not be set.  Station name must be 1 to 31 characters, and must contain only letters, numbers, and other characters valid in a filename.";
                }
                else if (settingGroup == SettingGroup.RecordingOptions && current.Equals("recordingDirectory"))
                {
                    errorText = "Recording directory specified is invalid and could not be set.  This must be a valid path that the Gateway Server can read and write, and should be relative to the Gateway Server “Data” directory, a full path to a local drive and directory, or a UNC path.";
                }
                else if (settingGroup == SettingGroup.Logging && current.Equals("auditOutputFileName"))
                {
                    errorText = "Audit log directory specified is invalid and could not be set.  This must be a valid path that the Gateway Server can read and write, and should be relative to the Gateway Server “Data” directory, a full path to a local drive and directory, or a UNC path.";
                }
            }
            ProxySDKException se = new ProxySDKException("Error updating gateway settings.", ex, code, errorText);
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Sends a test mail through the gateway using its current SMTP settings, and wraps any failure
    /// with the gateway's error text.
    /// </summary>
    public void TestSMTPSettings(string emailto, string emailSubject, string emailBody)
    {
        try
        {
            ReadSettings().TestSMTPSettings(emailto, emailSubject, emailBody);
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            string errorText = GatewayHelper.GetProxyErrorInfo(code);
            ProxySDKException se = new ProxySDKException("Error sending test email.", ex, code, errorText);
            m_PrxLog.WriteException(se);
            throw se;
        }
    }

    /// <summary>
    /// Clears cached maximum access for the three gateway-level security types. Failures are logged
    /// and swallowed, so callers continue either way.
    /// </summary>
    public void InvalidateGatewayMaxAccess()
    {
        try
        {
            //GWDAccess | Query for the General V2 rights that apply to Hosts, Groups, Recordings & AuditOutputs
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeGatewayDataServices, string.Empty);
            //GWOP | Query for the General V1 rights that apply to connect and remote control
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeGatewayOperations, string.Empty);
            //GWSettings | Query for the General V2 rights that apply to various operations across Groups
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeGatewaySettings, string.Empty);
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception in InvalidateGatewayMaxAccess", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
        }
    }

    /// <summary>
    /// Does the same for the three group-level types, keyed by the group ID in braced uppercase
    /// form. Errors are only logged.
    /// </summary>
    public void InvalidateGroupMaxAccess(Guid groupId)
    {
        try 
        {
            //GrpGroupAccess | Query the access rights for child Groups of this Group
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeGroupGroupAccess, groupId.ToString("B").ToUpper());
            //GrpHostAccess | Query the access rights for Hosts in this Group
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeGroupHostAccess, groupId.ToString("B").ToUpper());
            //GrpSessionAccess | Query the access rights for Recordings in this Group
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeGroupSessionAccess, groupId.ToString("B").ToUpper());
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception in InvalidateGroupMaxAccess", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
        }
    }

    /// <summary>
    /// Host-level counterpart: two security types keyed by the host ID in braced uppercase form,
    /// with errors only logged.
    /// </summary>
    public void InvalidateHostMaxAccess(Guid hostId)
    {
        try
        {
            //WkstHostAccess | Query the access for a Host
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeWorkstationHostAccess, hostId.ToString("B").ToUpper());
            //WkstSessionAccess | Query the access for a Recorded Session
            this.m_ProxyGW.InvalidateMaxAccess(ProxySecurityType.sectypeWorkstationSessionAccess, hostId.ToString("B").ToUpper());
        }
        catch (Exception ex)
        {
            int code = Marshal.GetHRForException(ex);
            ProxySDKException se = new ProxySDKException("Exception in InvalidateHostMaxAccess", ex, code, GatewayHelper.GetProxyErrorInfo(code));
            m_PrxLog.WriteException(se);
        }
    }

    #endregion

    /// <summary>
    /// Fills m_GatewayRightsList during connect. The three gateway-level security objects come from
    /// settings, and the three group-level ones come from the first group in the GetAllGWGroups
    /// list, which also loads the group table. With six types and three entries each, one connect
    /// adds 18 keys. If there are no groups, it throws, and onConnectSucceeded turns that into a
    /// connect failure.
    /// </summary>
    private void ReadEnumerations()
    {
        IProxyGWSettings settings = (IProxyGWSettings)ReadSettings(); 
        IProxySecurity_v9 gwSecurity = settings.gatewaySecurity;
        IProxySecurity_v9 opSecurity = settings.operationSecurity;
        IProxySecurity_v9 sttSecurity = settings.settingsSecurity;
        
        AddGatewayRights(gwSecurity.GetProxyAccessRights(), ProxySecurityType.sectypeGatewayDataServices);
        AddGatewayRights(opSecurity.GetProxyAccessRights(), ProxySecurityType.sectypeGatewayOperations);
        AddGatewayRights(sttSecurity.GetProxyAccessRights(), ProxySecurityType.sectypeGatewaySettings);
        List<IProxyGWGroup> groups = GetAllGWGroups();
        if (groups.Count > 0)
        {
            IProxyGWGroup grp = groups[0];
            IProxySecurity_v9 grpSecurity = grp.groupSecurity;
            IProxySecurity_v9 hostSecurity = grp.hostSecurity;
            IProxySecurity_v9 sessionSecurity = grp.sessionSecurity;
            AddGatewayRights(grpSecurity.GetProxyAccessRights(), ProxySecurityType.sectypeGroupGroupAccess);
            AddGatewayRights(hostSecurity.GetProxyAccessRights(), ProxySecurityType.sectypeGroupHostAccess);
            AddGatewayRights(sessionSecurity.GetProxyAccessRights(), ProxySecurityType.sectypeGroupSessionAccess);
            // ReleaseComObject drops the runtime wrapper's reference immediately instead of
            // waiting for garbage collection. The IsComObject check keeps it from throwing
            // ArgumentException on a non-COM object.
            if (Marshal.IsComObject(grpSecurity)) Marshal.ReleaseComObject(grpSecurity);
            grpSecurity = null;
            if (Marshal.IsComObject(hostSecurity)) Marshal.ReleaseComObject(hostSecurity);
            hostSecurity = null;
            if (Marshal.IsComObject(sessionSecurity)) Marshal.ReleaseComObject(sessionSecurity);
            sessionSecurity = null;
        }
        else
            throw new Exception("A connection to the server was completed, but user has no access to any group.");
        if (Marshal.IsComObject(gwSecurity)) Marshal.ReleaseComObject(gwSecurity);
        gwSecurity = null;
        if (Marshal.IsComObject(opSecurity)) Marshal.ReleaseComObject(opSecurity);
        opSecurity = null;
        if (Marshal.IsComObject(sttSecurity)) Marshal.ReleaseComObject(sttSecurity);
        sttSecurity = null;
    }
    /// <summary>
    /// Sorts one security type's rights into three bitmask-to-name maps by right type: specific,
    /// general and group. The first name seen for a bitmask is kept and later ones are dropped, and
    /// other right types are ignored. The maps are stored under the type name, the name plus
    /// "General" and the name plus "Description". Dictionary.Add throws on an existing key, which
    /// is why onConnectSucceeded clears the list first.
    /// </summary>
    private void AddGatewayRights(IProxyAccessRights accessRights, ProxySecurityType secType)
    {
        Dictionary<int, string> bitSpecificRights = new Dictionary<int, string>();
        Dictionary<int, string> bitGeneralRights = new Dictionary<int, string>();
        Dictionary<int, string> bitDescriptionRights = new Dictionary<int, string>();
        foreach (IProxyAccessRight gwRight in accessRights)
        {
            if (gwRight.rightType == ProxyAccessRightType.PROXY_ACCESS_SPECIFIC)
            {    
                if(!bitSpecificRights.ContainsKey(gwRight.bitmask))
                    bitSpecificRights.Add(gwRight.bitmask, gwRight.name);
            } 
            else if (gwRight.rightType == ProxyAccessRightType.PROXY_ACCESS_GENERAL)
            {
                if (!bitGeneralRights.ContainsKey(gwRight.bitmask))
                    bitGeneralRights.Add(gwRight.bitmask, gwRight.name);
            }
            else if (gwRight.rightType == ProxyAccessRightType.PROXY_ACCESS_GROUP)
            {
                if (!bitDescriptionRights.ContainsKey(gwRight.bitmask))
                    bitDescriptionRights.Add(gwRight.bitmask, gwRight.name);
            }
        }

        // Add the rights
        m_GatewayRightsList.Add(secType.ToString(), bitSpecificRights);
        m_GatewayRightsList.Add(secType.ToString() + "General", bitGeneralRights);
        m_GatewayRightsList.Add(secType.ToString() + "Description", bitDescriptionRights);
    }

    /// <summary>
    /// Instance pass-through to the static GatewayHelper.GetProxyErrorInfo for callers that hold a
    /// GatewayManager.
    /// </summary>
    public string GetProxyErrorInfo(int code)
    {
        return GatewayHelper.GetProxyErrorInfo(code);
    }
}
}
