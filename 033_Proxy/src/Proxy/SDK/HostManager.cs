/*
 * Wraps one ProxyHA SDK object to manage a host connection. It starts and ends connections, caches
 * the host's settings, gateway configurations and parsed permissions, and translates between SDK
 * settings and the application's HostSetting model. SDK callbacks wired in the constructor update
 * the connection state, raise this class's events and set stale flags, which the next
 * ReadHostSettings or ReadGatewayConfig call acts on. Caches are guarded by one static lock and
 * emptied by ClearObjects, which runs at every connect and disconnect. GetHostSettings reads
 * everything and re-reads it when the terminal-services template mode changes; SetHostSettings
 * writes one setting group at a time while change notifications are ignored. SDK failures in
 * public methods are logged and rethrown as ProxySDKException, carrying the HRESULT and its
 * message text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Proxy.Common.Enums;
using Proxy.Entity;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.Interface.Log;
using Proxy.Log;
using Proxy.PrxException;
using ProxySDKv10;
using ProxyCertError = Proxy.Entity.Web.ProxyCertError;
using ProxySecurityType = ProxySDKv10.ProxySecurityType;
using ProxyAccessRightType = ProxySDKv10.ProxyAccessRightType;
using HostReportType = ProxySDKv10.HostReportType;
using CertErrorAction = ProxySDKv10.CertErrorAction;
using HostAccess = ProxySDKv10.HostAccess;
using HostServicesEnabled = ProxySDKv10.HostServicesEnabledEnum;
using HostAppearance = ProxySDKv10.WindowAppearance;
using HostAdminPasswordRequired = ProxySDKv10.RequireAdminPassword;
using HostSuppression = ProxySDKv10.SuppressKeys;
using HostManageVisualEffects = ProxySDKv10.ManageVisualEffectsMode;
using HostVisualEffects = ProxySDKv10.VisualEffectsFlags;
using ProxyImageType = ProxySDKv10.UserModeImageType;

namespace Proxy.SDK
{
	/// <summary>
	/// One instance owns one ProxyHA object for its whole lifetime, and connecting again reuses it
	/// after ClearObjects has emptied the caches. Because syncObj is static, every instance in the
	/// process serializes its cache reads on the same lock.
	/// </summary>
	public sealed class HostManager
	{
		#region Events

		public delegate void ProxyConnectSucceededHandler(object sender, EventArgs e);

		public delegate void ProxyConnectFailedHandler(object sender, ProxyEventArgs e);

		public delegate void ProxyGwyTestConnectiondHandler(object sender, ProxyTestConnectionEventArgs e);

		public delegate void ProxyDisconnectHandler(object sender, ProxyEventArgs e);

		public delegate void SysInfoCompleteHandler(object sender, EventArgs e);

		/// <summary>
		/// ProxyConnectSucceededEvent is raised with this manager as sender and null EventArgs, and
		/// SysInfoCompleteEvent with both sender and args null, so handlers of these two must not
		/// dereference their arguments.
		/// </summary>
		public event ProxyConnectSucceededHandler ProxyConnectSucceededEvent;

		public event ProxyConnectFailedHandler ProxyConnectFailedEvent;

		public event ProxyGwyTestConnectiondHandler ProxyGwyTestConnectiondEvent;

		/// <summary>
		/// Raised with the disconnect HRESULT and an empty message; the formatted error text is
		/// only available afterwards through HostConnectError.
		/// </summary>
		public event ProxyDisconnectHandler ProxyDisconnectEvent;

		public event SysInfoCompleteHandler SysInfoCompleteEvent;

		#endregion

		/// <summary>
		/// Bits of the maxAccess masks. READ_DAC, WRITE_DAC and WRITE_OWNER are tested against the
		/// settings, admin and service security objects in ParseHostPermissions, alongside literal
		/// low bits used there.
		/// </summary>
		private const int DELETE = 0x10000;
		private const int READ_DAC = 0x20000;
		private const int WRITE_DAC = 0x40000;
		private const int WRITE_OWNER = 0x80000;
		/// <summary>
		/// Static, so the lock is shared by every HostManager. It guards the cached settings,
		/// gateway configs, permission objects and the flags that mark them stale.
		/// </summary>
		private static object syncObj = new object();
		private ProxyHA m_ProxyHA;
		/// <summary>
		/// Cached settings object. Null means the next ReadHostSettings fetches it from m_ProxyHA,
		/// taking the terminal-services variant when template mode is on.
		/// </summary>
		private IProxyHostSettings m_HostSettings;
		/// <summary>
		/// Selects which settings object ReadHostSettings fetches, and makes ParseHostPermissions
		/// refuse protocol editing. Only GetHostSettings changes it, and ClearObjects resets it to
		/// false.
		/// </summary>
		private bool m_IsTSTemplateMode;
		private IProxyGatewayConfigs m_HostGatewayConfigs;
		private IPrxLog m_PrxLog;
		private HostSettingHelper m_SettingHelper;
		private CommonHelper m_Helper;
		private string m_HostConnectError;
		private int m_HostConnectErrorCode;
		private HostConnectedState m_ConnectedState;
		/// <summary>
		/// True only while AddHostLicense or SetHostSettings is writing, so onSettingsChanged does
		/// not mark caches stale during those writes. Both methods reset it in a finally block.
		/// </summary>
		private bool m_IgnoreUpdateNotifications;
		/// <summary>
		/// Right names per security type, filled by AddHostRights under the type name and that name
		/// plus "General" or "Description". HostRightsList hands out this same instance, and it is
		/// cleared in place, never replaced.
		/// </summary>
		private Dictionary<string, Dictionary<int, string>> m_HostRightsEnum;
		private ProxyHostPermission m_ProxyHostPermission;
		/// <summary>
		/// Stale markers set by SDK callbacks and by SetHostSettings. The next ReadHostSettings or
		/// ReadGatewayConfig call re-fetches and clears the matching flag.
		/// </summary>
		private bool m_RefreshSettings;
		private bool m_RefreshGatewayConfigs;
		/// <summary>
		/// Set by DisconnectAllMasterConnections and consumed by CheckReloadHostSettings. It is
		/// also cleared when a connection succeeds or when ClearObjects resets the caches.
		/// </summary>
		private bool m_TerminateConnectionCalled;

		#region Constructor

		/// <summary>
		/// Handlers are attached once here and never detached, so they stay live across every
		/// connect and disconnect of this instance's ProxyHA object.
		/// </summary>
		public HostManager()
		{
			m_PrxLog = LogManager.PrxLog;
			m_SettingHelper = new HostSettingHelper();
			m_Helper = new CommonHelper();
			m_HostRightsEnum = new Dictionary<string, Dictionary<int, string>>();
			m_ProxyHA = new ProxyHA();
			m_ProxyHA.onConnectSucceeded += m_ProxyHA_onConnectSucceeded;
			m_ProxyHA.onConnectProgress += m_ProxyHA_onConnectProgress;
			m_ProxyHA.onConnectFailed += m_ProxyHA_onConnectFailed;
			m_ProxyHA.onDisconnect += m_ProxyHA_onDisconnect;
			m_ProxyHA.onTestGatewayConnectionReport += m_ProxyHA_onTestGatewayConnectionReport;
			m_ProxyHA.onHostStatusReportProgress += m_ProxyHA_onHostStatusReportProgress;
			m_ProxyHA.onSettingsChanged += m_ProxyHA_onSettingsChanged;
			m_ProxyHA.onHostReportChanged += m_ProxyHA_onHostReportChanged;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Exposes the SDK object itself; the handlers attached in the constructor keep reacting to
		/// anything done through it.
		/// </summary>
		public ProxyHA ProxyHA
		{
			get { return m_ProxyHA; }
		}

		/// <summary>
		/// StationName and HostKey both read through the cached settings object. They fetch from
		/// the SDK on first use and after a change notification marks the cache stale, and they
		/// reflect the terminal-services settings while template mode is on.
		/// </summary>
		public string StationName
		{
			get { return ReadHostSettings().stationName; }
		}

		public string HostKey
		{
			get { return ReadHostSettings().workstationID; }
		}

		/// <summary>
		/// Written by the SDK callbacks, DisConnectFromHost and ClearObjects, and read here without
		/// taking the lock.
		/// </summary>
		public HostConnectedState ConnectedState
		{
			get { return m_ConnectedState; }
		}

		public string HostConnectError
		{
			get { return m_HostConnectError; }
		}

		public int HostConnectErrorCode
		{
			get { return m_HostConnectErrorCode; }
		}

		/// <summary>
		/// Live dictionary, not a copy. It is emptied by ClearObjects on connect and disconnect and
		/// refilled after a successful connection or a template-mode switch.
		/// </summary>
		public Dictionary<string, Dictionary<int, string>> HostRightsList
		{
			get { return m_HostRightsEnum; }
		}

		// Be careful accessing the 'HostPermission' property. Any alteration
		// to the host settings will likely invalidate the 'HostPermission'
		// property.  Therefore, it is suggested that a local instance of
		// HostPermission is created prior to any modifications to host settings.
		// This HostPermission object can then be used with any SDK method 
		// that accepts HostPermission as a method parameter.
		public ProxyHostPermission HostPermission
		{
			get { return ReadHostPermission(); }
		}

		#endregion

		#region Libray Events

		/// <summary>
		/// Runs when the SDK reports a completed connection. ConnectToHost has just called
		/// ClearObjects, so the settings read here are a fresh fetch, and the rights enumerations
		/// are rebuilt from them before subscribers are told. Any failure along the way goes to the
		/// failed path instead: state becomes ConnectError and subscribers see
		/// ProxyConnectFailedEvent rather than success.
		/// </summary>
		private void m_ProxyHA_onConnectSucceeded()
		{
			try
			{
				m_PrxLog.WriteInfo("m_ProxyHA_onConnectSucceeded, connection to host successful");

				m_ConnectedState = HostConnectedState.Connected;

				IProxyHostSettings settings = ReadHostSettings();
				ReadEnumerations(settings);

				// Terminal-services user rights are added only when the host's supported-settings
				// indexer reports a nonzero value for TS support.
				if (settings[SupportedSettings.supportTSSettings] != 0)
				{
					ReadTSUsersEnumerations(settings);
				}

				// Report notifications are enabled only after the settings and rights reads
				// succeed, so a failure above leaves them off. Clearing the terminate flag means a
				// later CheckReloadHostSettings reports only gateway refreshes.
				m_ProxyHA.enableChangeNotifications(HostNotification.hostnotifyReports, -1, "", 1);
				m_TerminateConnectionCalled = false;

				if (ProxyConnectSucceededEvent != null)
				{
					ProxyConnectSucceededEvent(this, null);
				}
			}
			catch (Exception ex)
			{
				// GetHRForException yields the exception's HRESULT, which for a COMException from
				// the SDK is its error code. That value is both logged and handed on as the
				// failure code.
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error in onConnectSucceeded.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				m_ProxyHA_onConnectFailed(hr); //because connecting to Host still failed for proxySdk 
			}
		}

		/// <summary>
		/// Each progress callback only moves the state to Connecting; the hr is logged, not stored.
		/// </summary>
		private void m_ProxyHA_onConnectProgress(int hr)
		{
			m_ConnectedState = HostConnectedState.Connecting;
			m_PrxLog.WriteInfo("Received Host onConnectProgress event: {0}", hr);
		}

		/// <summary>
		/// Also reached from onConnectSucceeded when reading settings fails. The stored text is
		/// GatewayHelper's message followed by the code in lowercase hex; for example, an hr of -1
		/// ends in " Error code: 0xffffffff".
		/// </summary>
		private void m_ProxyHA_onConnectFailed(int hr)
		{
			m_ConnectedState = HostConnectedState.ConnectError;
			m_PrxLog.WriteError($"Received Host onConnectFailed event: 0x{hr:x}");

			// One specific failure code is replaced by another before the message is built, so
			// HostConnectErrorCode and the event carry the replacement. The log line prints the
			// replacement code in its signed decimal form.
			if (hr == unchecked((int)0x8A0C011E))
			{
				m_PrxLog.WriteError($"Note: Host onConnectFailed event: hr = 0x{hr:x} mapped to new hr = 0x{-1073430444:x}");
				hr = unchecked((int) 0xC004C054);
			}

			m_HostConnectError = GatewayHelper.GetProxyErrorInfo(hr) + string.Format(" Error code: 0x{0:x}", hr);
			m_HostConnectErrorCode = hr;

			if (ProxyConnectFailedEvent != null)
			{
				ProxyConnectFailedEvent(this, new ProxyEventArgs(m_HostConnectErrorCode, m_HostConnectError));
			}
		}

		/// <summary>
		/// Sets NotConnected for any hr, including a callback that follows DisConnectFromHost. The
		/// message is stored for HostConnectError, while the event itself carries an empty string.
		/// </summary>
		private void m_ProxyHA_onDisconnect(int hr)
		{
			m_ConnectedState = HostConnectedState.NotConnected;
			m_PrxLog.WriteError($"Received Host onDisconnect event: 0x{hr:x}");

			m_HostConnectError = GatewayHelper.GetProxyErrorInfo(hr) + string.Format(" Error code: 0x{0:x}", hr);
			m_HostConnectErrorCode = hr;

			if (ProxyDisconnectEvent != null)
			{
				ProxyDisconnectEvent(this, new ProxyEventArgs(m_HostConnectErrorCode, string.Empty));
			}
		}

		/// <summary>
		/// Nothing is built when no one subscribes. The info text stays empty when hr is 0;
		/// otherwise it uses the same message-plus-hex form as connect failures. A certificate
		/// error from the test is wrapped with empty GatewayKey and Locale, unlike the wrappers
		/// built in SetGatewayConfigProperties.
		/// </summary>
		private void m_ProxyHA_onTestGatewayConnectionReport(string bstrProtocol, string bstrGatewayStationSpecifier,
			int hr, IProxyCertError pCertError)
		{
			if (ProxyGwyTestConnectiondEvent != null)
			{
				string info = string.Empty;
				if (hr != 0)
				{
					info = GatewayHelper.GetProxyErrorInfo(hr) + string.Format(" Error code: 0x{0:x}", hr);
				}

				// No certificate
				if (pCertError == null)
				{
					ProxyGwyTestConnectiondEvent(this,
						new ProxyTestConnectionEventArgs(bstrProtocol, bstrGatewayStationSpecifier, hr, info, null));
					return;
				}

				ProxyGwyTestConnectiondEvent(this,
					new ProxyTestConnectionEventArgs(bstrProtocol, bstrGatewayStationSpecifier, hr, info,
						new ProxyCertError()
						{
							GatewayName = bstrGatewayStationSpecifier,
							GatewayKey = "",
							Locale = "",
							CertName = pCertError.cert.name,
							CertData = pCertError.cert.data,
							CertThumbprint = pCertError.cert.thumbprint,
							Encoding = pCertError.cert.encoding,
							CertAction = (int)pCertError.action,
							CertErrorCode = pCertError.error,
							CertErrorDescription = GatewayHelper.GetProxyErrorInfo(pCertError.error),
							CertificateData = m_SettingHelper.GetCertificateData(pCertError.cert.data, pCertError)
						})
					);
			}
		}

		/// <summary>
		/// Only activity 0 marks the gateway configs stale, so the next ReadGatewayConfig reloads
		/// them. The flag is set under the shared lock.
		/// </summary>
		private void m_ProxyHA_onHostStatusReportProgress(int nActivity, string bstrInformation)
		{
			lock (syncObj)
			{
				if (nActivity == 0)
				{
					m_RefreshGatewayConfigs = true;
				}
			}
		}

		/// <summary>
		/// Turns SDK change notifications into stale flags instead of reloading at once.
		/// Notifications during this class's own writes are dropped, as are dispids 91 and 92.
		/// Dispids 93 and 95 leave the settings object cached; every other dispid marks it for
		/// reload. Exceptions are logged and not rethrown, so a failure never propagates back into
		/// the SDK callback.
		/// </summary>
		private void m_ProxyHA_onSettingsChanged(int dispid)
		{
			try
			{
				if ((!m_IgnoreUpdateNotifications) && (dispid != 91 && dispid != 92))
				{
					Proxy.Log.LogManager.PrxLog.WriteDebug(
						"m_ProxyHA_onSettingsChanged - Parameters - dispid: {0}, IgnoreUpdateNotifications: {1}", dispid,
						m_IgnoreUpdateNotifications);

					// Gateway configs are marked stale only when the permissions allow reading
					// them. ReadHostPermission may itself fetch settings and parse permissions if
					// its cache is empty.
					if (ReadHostPermission().HostsettingsReadGatewayConfigs)
					{
						Proxy.Log.LogManager.PrxLog.WriteDebug(
							"m_ProxyHA_onSettingsChanged - setting m_RefreshGatewayConfigs to true");
						m_RefreshGatewayConfigs = true;
					}

					switch (dispid)
					{
						case 93:
						case 95:
							break;
						default: // Default to refresh settings
							m_RefreshSettings = true;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error in onSettingsChanged.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
			}
		}

		/// <summary>
		/// Only the Added bit matters; a notification without it raises nothing, whatever other
		/// flags it carries.
		/// </summary>
		private void m_ProxyHA_onHostReportChanged(HostReportProperty eFlags, IProxyHAHostReport pHostReport)
		{
			if ((eFlags & HostReportProperty.hostreportAdded) == HostReportProperty.hostreportAdded && SysInfoCompleteEvent != null)
			{
				SysInfoCompleteEvent(null, null);
			}
		}

		#endregion

		#region Management Methods

		/// <summary>
		/// Reads in the current template mode without forcing a reload, so the cached object is
		/// returned unless it is null or marked stale.
		/// </summary>
		private IProxyHostSettings ReadHostSettings()
		{
			return ReadHostSettings(m_IsTSTemplateMode, false);
		}

		/// <summary>
		/// Returns the cached settings, fetching from m_ProxyHA when the cache is empty, overWrite
		/// is true, or a notification marked it stale; templateMode picks
		/// settingsForTerminalServices over settings. The stale flag is cleared only here, inside
		/// the lock, so a notification arriving after the fetch marks the new object stale again.
		/// Permissions and gateway configs cached from an older object are not touched here.
		/// </summary>
		private IProxyHostSettings ReadHostSettings(bool templateMode, bool overWrite)
		{
			IProxyHostSettings ret = null;

			lock (syncObj)
			{
				if (m_HostSettings == null
					| overWrite
					| m_RefreshSettings)
				{
					Proxy.Log.LogManager.PrxLog.WriteDebug(
						"ReadHostSettings - Reading host settings from PrxHA. Parameters - templateMode: {0}, overWrite: {1}, RefreshSettings: {2}",
						templateMode, overWrite, m_RefreshSettings);
					if (templateMode)
					{
						m_HostSettings = m_ProxyHA.settingsForTerminalServices;
					}
					else
					{
						m_HostSettings = m_ProxyHA.settings;
					}
					if (m_RefreshSettings)
					{
						m_RefreshSettings = false;
					}
				}
				ret = m_HostSettings;
			}
			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadHostSettings - returning settings object");
			return ret;
		}

		/// <summary>
		/// Tells a poller whether to reload. It returns true when gateway configs are marked stale,
		/// or when a terminate was requested and the host is no longer running-connected; in that
		/// second case the terminate flag is consumed. The gateway flag is only read here and
		/// clears on the next ReadGatewayConfig.
		/// </summary>
		public bool CheckReloadHostSettings()
		{
			bool retValue = m_RefreshGatewayConfigs;
			// If you terminateConnection and then call the host settings, it crashes
			// don't call it. Will refresh in about 30 seconds when we are sure to have a connection
			if (m_TerminateConnectionCalled && m_ProxyHA.status.runState != HostState.stateRunningConnected)
			{
				retValue = true;
				m_TerminateConnectionCalled = false;
			}
			return retValue;
		}

		/// <summary>
		/// Permissions are parsed once and kept until ClearObjects runs or the template mode
		/// switches in GetHostSettings. A settings change does not
		/// invalidate this cache, which is why callers are advised to take a local copy before they
		/// modify settings.
		/// </summary>
		private ProxyHostPermission ReadHostPermission()
		{
			ProxyHostPermission ret = null;

			lock (syncObj)
			{
				if (m_ProxyHostPermission == null)
				{
					Proxy.Log.LogManager.PrxLog.WriteDebug("ReadHostPermission - Parseing Host Permissions.");
					m_ProxyHostPermission = ParseHostPermissions(ReadHostSettings());
				}

				ret = m_ProxyHostPermission;
			}

			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadHostPermission - returning hostPermission object");
			return ret;
		}

		/// <summary>
		/// Same caching rule as ReadHostSettings, but for the gateway collection, fetched from
		/// whichever settings object ReadHostSettings currently returns. GetHostSettings passes
		/// overWrite true after a template-mode switch, so configs from the other mode are not
		/// reused.
		/// </summary>
		private IProxyGatewayConfigs ReadGatewayConfig(bool overWrite)
		{
			IProxyGatewayConfigs ret = null;
			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadGatewayConfig - Parameters. RefreshGatewayConfigs: {0}, " +
								 "overWrite: {1}.", m_RefreshGatewayConfigs, overWrite);
			lock (syncObj)
			{
				if (m_HostGatewayConfigs == null
					|| overWrite
					|| m_RefreshGatewayConfigs)
				{
					m_HostGatewayConfigs = ReadHostSettings().getGatewayConfigs();
					Proxy.Log.LogManager.PrxLog.WriteDebug("ReadGatewayConfig - Reading Gateway configs from settings object. Config Count {0}.", m_HostGatewayConfigs.Count);
					if (m_RefreshGatewayConfigs)
					{
						Proxy.Log.LogManager.PrxLog.WriteDebug(
							"ReadGatewayConfig - setting m_RefreshGatewayConfigs to false.");
						m_RefreshGatewayConfigs = false;
					}
				}
                ret = m_HostGatewayConfigs;
			}
			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadGatewayConfig - return GatewayConfigs");
			return ret;
		}

		/// <summary>
		/// Always forces the credential prompt, so no host user name or host password is passed on.
		/// </summary>
		public void ConnectToHost(string gwyProtocol, string gwyStationSpecifier, string hostKey, string accountName,
			string password)
		{
			ConnectToHost(gwyProtocol, gwyStationSpecifier, hostKey, accountName, password, null, null, true);
		}

		/// <summary>
		/// Starts a connection whose outcome arrives through onConnectProgress, onConnectSucceeded
		/// or onConnectFailed, which set ConnectedState. ClearObjects runs first, so no settings,
		/// permissions or rights from a previous host survive into the new session.
		/// </summary>
		public void ConnectToHost(string gwyProtocol, string gwyStationSpecifier, string hostKey, string accountName,
			string password, string hostUserName, string hostUserPwd, bool ForceCredentialsPrompt)
		{
			ClearObjects();

			// With no host user name, or when a prompt is forced, the user name becomes the prompt
			// marker and any supplied host password is replaced by an empty one.
			if (string.IsNullOrEmpty(hostUserName) | ForceCredentialsPrompt)
			{
				hostUserName = "[<DisplayPrimaryPrompt>]";
				hostUserPwd = "";
			}

			// The credential string is laid out as the token marker, "|", the password, a newline,
			// the host user name, "|" and the host password. For example, password "p" with a
			// forced prompt gives "[<Token>]|p\n[<DisplayPrimaryPrompt>]|".
			m_ProxyHA.connectToHostViaGateway(gwyProtocol, gwyStationSpecifier, hostKey,
                string.Format("[<Token>]|{1}\n{2}|{3}", accountName, password, hostUserName, hostUserPwd), null);
			m_PrxLog.WriteInfo("Init connection to Host with HostKey: {0} for WC user {1} with End-to-End account {2}",
				hostKey, accountName, hostUserName);
		}

		/// <summary>
		/// Calls disconnect only when a connection is believed to exist, then empties the caches in
		/// every case. ClearObjects sets NotConnected, so Disconnecting is visible only while the
		/// SDK call runs.
		/// </summary>
		public void DisConnectFromHost()
		{
			if (m_ConnectedState != HostConnectedState.NotConnected)
			{
				m_ConnectedState = HostConnectedState.Disconnecting;
				m_ProxyHA.disconnect();
			}
            ClearObjects();
		}

		/// <summary>
		/// Drops every cached object and also resets the connection state fields. After this call
		/// ConnectedState reads NotConnected, even if the SDK connection is still open.
		/// </summary>
		public void ClearCache()
		{
			ClearObjects();
		}

		/// <summary>
		/// The flag is set before the SDK call, so it stays set even if terminateConnection throws.
		/// CheckReloadHostSettings then reports a reload once the host leaves the running-connected
		/// state.
		/// </summary>
		public void DisconnectAllMasterConnections()
		{
			try
			{
				m_TerminateConnectionCalled = true;
				m_ProxyHA.terminateConnection();
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error terminating host connection.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Each security getter returns an object from the cached settings, which in template mode
		/// come from the terminal-services settings.
		/// </summary>
		public IProxySecurity GetSettingSecurity()
		{
			return ReadHostSettings().settingsSecurity;
		}

		public IProxySecurity GetServiceSecurity()
		{
			return ReadHostSettings().serviceSecurity;
		}

		public IProxySecurity GetAdminSecurity()
		{
			return ReadHostSettings().adminSecurity;
		}

		public IProxySecurity GetTSUsers()
		{
			return ReadHostSettings().tsUsers;
		}

		/// <summary>
		/// Only starts the report on the host. Completion is signalled separately, when
		/// onHostReportChanged sees an added report and raises SysInfoCompleteEvent.
		/// </summary>
		public void BeginSysInfoGeneration()
		{
			try
			{
				m_ProxyHA.beginSysInfoReport();
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error starting host system information report.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Queries the host's system-information reports on every call and maps each one to a
		/// ProxySysInfo stamped with the caller's date format. Entries the collection already
		/// Contains are skipped, so the collection's own equality decides what counts as a
		/// duplicate.
		/// </summary>
		public ProxySysInfoCollection GetHostSysInfoReports(string dateFormat, string locale)
		{
			try
			{
				// A new SysInfoCollection object every time
				var sysInfoCollection = new ProxySysInfoCollection();
				IProxyHAHostReports sysInfoReports = m_ProxyHA.getHostReports(HostReportType.hostreportSysInfo);
				ProxySysInfo sysInfo = null;
				foreach (IProxyHAHostReport hostReport in sysInfoReports)
				{
					sysInfo = new ProxySysInfo
					{
						FileName = hostReport.filename,
						ReportType = (Proxy.Common.Enums.HostReportType)hostReport.reportType,
						SizeBytes = hostReport.sizeBytes,
						Generated = (DateTime)hostReport.dateTime,
						Status = hostReport.status,
						DateTimeFormat = dateFormat
					};
					if (!sysInfoCollection.Contains(sysInfo))
					{
						sysInfoCollection.Add(sysInfo);
					}
				}
				return sysInfoCollection;
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error reading host system information reports.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Matches file names with case-sensitive ordinal equality. It returns an empty string when
		/// nothing matches and, if several reports share the name, the contents of the last one.
		/// </summary>
		public string GetSysInfoContent(string fileName)
		{
			try
			{
				string fileContent = string.Empty;
				IProxyHAHostReports sysInfoReports = m_ProxyHA.getHostReports(HostReportType.hostreportSysInfo);
				foreach (IProxyHAHostReport hostReport in sysInfoReports)
				{
					if (hostReport.filename.Equals(fileName))
					{
						fileContent = hostReport.getContents();
					}
				}
				return fileContent;
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error reading host system information report.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Deletes every report whose file name matches exactly; finding no match is not an error.
		/// A failure part way stops the loop and is rethrown with the file name in the message.
		/// </summary>
		public void DeleteSysInfoReport(string fileName)
		{
			try
			{
				IProxyHAHostReports sysInfoReports = m_ProxyHA.getHostReports(HostReportType.hostreportSysInfo);
				foreach (IProxyHAHostReport hostReport in sysInfoReports)
				{
					if (hostReport.filename.Equals(fileName))
					{
						hostReport.deleteReport();
					}
				}
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error deleting host system information report: " + fileName, ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Builds the HostSetting model. Example: with the cached mode false and isTSTemplateMode
		/// true, the switch is true, so the terminal-services settings are fetched afresh, the mode
		/// field is updated, the permission cache is dropped and the rights rebuilt before
		/// permissions are parsed again. Gateway configs and diagnostics are added only when the
		/// parsed permissions allow reading them.
		/// </summary>
		public HostSetting GetHostSettings(string locale, string brandName, string hostKey, bool isTSTemplateMode, 
			string dateTimeFormat, string timeFormat)
		{
			try
			{
				Proxy.Log.LogManager.PrxLog.WriteDebug(
					"HostManager::GetHostSettings - locale: {0}, brandName: {1}, hostKey: {2}, isTSTemplateMode: {3}, dateTimeFormat: {4}, timeFormat: {5}",
					locale,
					brandName, hostKey, isTSTemplateMode, dateTimeFormat, timeFormat);
				bool retemplateSwitch = !(isTSTemplateMode == m_IsTSTemplateMode);
				IProxyHostSettings settings = ReadHostSettings(isTSTemplateMode, retemplateSwitch);
				// The mode must be stored before ReadHostPermission runs below, because
				// ParseHostPermissions reads it for ProtocolsEditable and later default reads use
				// it to pick the settings object.
				m_IsTSTemplateMode = isTSTemplateMode;
				if (retemplateSwitch)
				{
					// settings object refreshed (or new) - re-read the enums
					m_ProxyHostPermission = null;
					ReadEnumerations(settings);
					if (settings[SupportedSettings.supportTSSettings] != 0)
					{
						ReadTSUsersEnumerations(settings);
					}
				}

				ProxyHostPermission hostPermission = ReadHostPermission();

				if (hostPermission.HostsettingsReadGatewayConfigs)
				{
					// Reloads the collection when the mode switched or a notification marked it
					// stale. GetGatewayConfigs below then reads the cached result.
					ReadGatewayConfig(retemplateSwitch);
				}

				Proxy.Log.LogManager.PrxLog.WriteDebug("HostManager::GetHostSettings - Translating settings");
				// Translation uses the freshly parsed permissions and the current connection
				// status; the gateway configs and diagnostics parts of the model are filled in
				// afterwards.
				HostSetting hostSetting = m_SettingHelper.TranslateSettings(settings, hostPermission, m_ProxyHA.status,
					locale,
					m_Helper,
					hostKey, m_IsTSTemplateMode, dateTimeFormat, timeFormat);

				if (hostPermission.HostsettingsReadGatewayConfigs)
				{
					Proxy.Log.LogManager.PrxLog.WriteDebug("HostManager::GetHostSettings - parsing gateway configs");
					hostSetting.GatewayConfigs.Value = GetGatewayConfigs(locale, dateTimeFormat, timeFormat);
				}

				if (hostPermission.HostsettingsReadConfiguration)
				{
					Proxy.Log.LogManager.PrxLog.WriteDebug("HostManager::GetHostSettings - host diagnostics");
					SetHostDiagnostics(ref hostSetting);
				}

				return hostSetting;
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error reading host settings.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Uses the cached permissions. Without the gateway-read right, the returned collection is
		/// empty rather than an error.
		/// </summary>
		public GatewayConfigCollection GetGatewayConfigs(string locale,
			string dateTimeFormat, string timeFormat)
		{
			return GetGatewayConfigs(locale, dateTimeFormat, timeFormat, ReadHostPermission());
		}

		/// <summary>
		/// Builds new model objects from the cached SDK collection, merged by gateway key. A second
		/// SDK entry whose key is already in the result overwrites that entry's properties instead
		/// of adding a row. A config that fails to convert is logged, and the loop goes on; a new
		/// one is left out, an existing one may be left partly updated.
		/// </summary>
		private GatewayConfigCollection GetGatewayConfigs(string locale, string dateTimeFormat,
			string timeFormat, ProxyHostPermission hostPermission)
		{
			var gatewayConfigCollection = new GatewayConfigCollection();
			GatewayConfig gatewayConfig = null;

            if (hostPermission.HostsettingsReadGatewayConfigs)
			{
				IProxyGatewayConfigs gatewayConfigs = ReadGatewayConfig(false);

				foreach (ProxySDKv10.IProxyGatewayConfig gwyConfig in gatewayConfigs)
				{
					try
					{
						gatewayConfig = gatewayConfigCollection.Where(p => p.GatewayKey == gwyConfig.gatewayKey).FirstOrDefault();
						if (gatewayConfig == null)
						{
							// Adding a new one
							gatewayConfig = new GatewayConfig();
							SetGatewayConfigProperties(gatewayConfig, gwyConfig, locale, dateTimeFormat, timeFormat, 
								hostPermission.GatewayConfigsEditable);
							gatewayConfigCollection.Add(gatewayConfig);
						}
						else
						{
							// Updating 
							SetGatewayConfigProperties(gatewayConfig, gwyConfig, locale, dateTimeFormat, timeFormat, 
									hostPermission.GatewayConfigsEditable);
						}
					}
					catch (Exception e)
					{
						Proxy.Log.LogManager.PrxLog.WriteWarning(
							"HostManager::GetGatewayConfigs - Error in SetGatewayConfigProperties. ");
						Proxy.Log.LogManager.PrxLog.WriteException(e);
					}
				}
			}
			return gatewayConfigCollection;
		}

		/// <summary>
		/// Errors from starting the test are rethrown here. Results are forwarded to
		/// ProxyGwyTestConnectiondEvent by onTestGatewayConnectionReport.
		/// </summary>
		public void TestGatewayConnection(string gwyProtocol, string gwyStationSpecifier)
		{
			try
			{
				m_ProxyHA.testGatewayConnection(gwyProtocol, gwyStationSpecifier);
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error testing gateway connection.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		public void ResendHostStatusToGateways()
		{
			try
			{
				m_ProxyHA.resendHostStatusToGateways();
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error resending Host status to Gateways.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
		}

		/// <summary>
		/// The license is added through the cached settings object while notifications are ignored,
		/// so this write does not mark settings or gateway configs stale. The flag is reset in
		/// finally even if addLicense throws.
		/// </summary>
		public void AddHostLicense(string hostLicense)
		{
			try
			{
				m_IgnoreUpdateNotifications = true;
				ReadHostSettings().licenseSummary.addLicense(hostLicense);
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error adding host license.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
			finally
			{
				m_IgnoreUpdateNotifications = false;
			}
		}

		/// <summary>
		/// Writes one settingGroup of the model back to the SDK settings object. A setting is
		/// written only when its group matches, the model's HostPermission marks it editable, and
		/// the SDK value differs. Most groups also need HostsettingsRead; gateway configs, TS
		/// advanced settings and extension tags are gated separately. An exception outside the
		/// per-gateway loop stops the remaining writes, leaves earlier ones applied, and is
		/// rethrown wrapped.
		/// </summary>
		public void SetHostSettings(HostSetting hostSetting, string locale, bool isTSTemplateMode,
			HostSettingGroup settingGroup)
		{
			try
			{
				Proxy.Log.LogManager.PrxLog.WriteDebug(
					"SetHostSettings - Parameters - locale: {0}, isTSTemplateMode: {1}, settingGroup: {2}", locale,
					isTSTemplateMode, settingGroup.ToString());
				IProxyHostSettings settings = ReadHostSettings();
				// The direct cast throws InvalidCastException if the settings object lacks
				// IProxyHostSettings2, which ends the call before any write.
				IProxyHostSettings2 settings2 = (IProxyHostSettings2)settings;

				Proxy.Log.LogManager.PrxLog.WriteDebug("SetHostSettings - set IgnoreUpdateNotifications to true.");
				// Set before any write and reset in finally, so onSettingsChanged ignores every
				// notification raised during this call, including ones from other sources.
				m_IgnoreUpdateNotifications = true;

                // Two permission sources are used. This freshly read cache gates reading and the
                // gateway and tag blocks, while hostSetting.HostPermission, the copy handed out
                // with the model, gates each individual edit.
                ProxyHostPermission hostPermission = ReadHostPermission();

				if (hostPermission.HostsettingsRead)
				{
					// Connection and configuration restrictions are written only for hosts that
					// support them, and configByGateway additionally needs SupportConfigByGateway.
					if (settingGroup == HostSettingGroup.GATEWAYS && !hostSetting.HostPermission.SupportNoConnectionRestrictions)
					{
						if (hostSetting.HostPermission.ConnectByGatewayEditable
							&& settings.connectByGateway != (hostSetting.ConnectByGatewayOnly.Value ? 1 : 0))
						{
							settings.connectByGateway = hostSetting.ConnectByGatewayOnly.Value ? 1 : 0;
						}
						if (hostSetting.HostPermission.SupportConfigByGateway
							&& hostSetting.HostPermission.ConfigByGatewayEditable
							&& settings.configByGateway != (hostSetting.ConfigByGatewayOnly.Value ? 1 : 0))
						{
							settings.configByGateway = hostSetting.ConfigByGatewayOnly.Value ? 1 : 0;
						}
					}

					if (settingGroup == HostSettingGroup.APPEARANCE && hostSetting.HostPermission.StationNameEditable
						&& settings.stationName != hostSetting.StationName.Value)
					{
						settings.stationName = hostSetting.StationName.Value;
					}

					// Appearance values are cast straight to the SDK enum, so the model's integers
					// must equal the SDK's member values.
					if (settingGroup == HostSettingGroup.APPEARANCE && !hostSetting.HostPermission.SupportNoAppearance)
					{
						if (hostSetting.HostPermission.IdleAppearanceEditable
							&& settings.idleAppearance != (HostAppearance)hostSetting.IdleAppearance.Value)
						{
							settings.idleAppearance = (HostAppearance)hostSetting.IdleAppearance.Value;
						}

						if (hostSetting.HostPermission.ConnectedAppearanceEditable && settings.connectedAppearance !=
							(HostAppearance)hostSetting.ConnectedAppearance.Value)
						{
							settings.connectedAppearance = (HostAppearance)hostSetting.ConnectedAppearance.Value;
						}
					}

					if (settingGroup == HostSettingGroup.APPEARANCE && !hostSetting.HostPermission.SupportNoBeep)
					{
						if (hostSetting.HostPermission.BeepOnConnectEditable
							&& settings.beepOnConnect != (hostSetting.BeepOnConnect.Value ? 1 : 0))
						{
							settings.beepOnConnect = hostSetting.BeepOnConnect.Value ? 1 : 0;
						}
						if (hostSetting.HostPermission.BeepEveryEditable
							&& settings.beepEvery != hostSetting.BeepInterval.Value)
						{
							settings.beepEvery = hostSetting.BeepInterval.Value;
						}
					}

					if (settingGroup == HostSettingGroup.APPEARANCE && hostPermission.SupportHostNotifications
						&& hostSetting.HostPermission.HostNotificationsEditable
						&& settings.hostNotifications != (HostNotificationFlags) hostSetting.HostNotifications.Value)
					{
						settings.hostNotifications = (HostNotificationFlags) hostSetting.HostNotifications.Value;
                    }						

					if (settingGroup == HostSettingGroup.APPEARANCE && hostSetting.HostPermission.SupportShowBugPanel
						&& hostSetting.HostPermission.ShowBugPanelEditable
						&& settings.showBugPanel != (hostSetting.ShowBugPanel.Value ? 1 : 0))
					{
						settings.showBugPanel = hostSetting.ShowBugPanel.Value ? 1 : 0;
					}

					if (settingGroup == HostSettingGroup.APPEARANCE && hostSetting.HostPermission.SupportWatermarks)
					{
						// Watermark flags are rebuilt from two booleans: monitors contribute 2 and
						// connections 4. Both checked gives 6 and neither gives 0, and that
						// combined value is compared with the host's.
						HostConsoleWatermarkFlags monitors = (HostConsoleWatermarkFlags)(hostSetting.WatermarkMonitors.Value ? 2 : 0);
						HostConsoleWatermarkFlags connections = (HostConsoleWatermarkFlags)(hostSetting.WatermarkConnections.Value ? 4 : 0);
						HostConsoleWatermarkFlags flags = monitors | connections;
					
						if (hostSetting.HostPermission.WatermarksEditable
							&& settings2.hostConsoleWatermark != flags)
						{
							settings2.hostConsoleWatermark = flags;
						}

						if (hostSetting.HostPermission.SupportWatermarkSettings)
						{
							// Size and location exist only on IProxyHostSettings4, and the cast
							// runs only when the host reports watermark-settings support.
							var settings_v9 = (IProxyHostSettings4)settings;

							if (hostSetting.HostPermission.WatermarksEditable
								&& settings_v9.hostWatermarkSize != hostSetting.WatermarkSize.Value)
							{
								settings_v9.hostWatermarkSize = hostSetting.WatermarkSize.Value;
							}
							if (hostSetting.HostPermission.WatermarksEditable
								&& settings_v9.hostWatermarkLocation != (HostConsoleWatermarkLocation)hostSetting.WatermarkLocation.Value)
							{
								settings_v9.hostWatermarkLocation = (HostConsoleWatermarkLocation)hostSetting.WatermarkLocation.Value;
							}

						}
					}

					if (settingGroup == HostSettingGroup.SECURITY && hostSetting.HostPermission.SupportUseWindowsSecurity
						&& hostSetting.HostPermission.UseWindowsSecurityEditable
						&& settings.useWindowsSecurity != (hostSetting.UseWindowsSecurity.Value ? 1 : 0))
					{
						settings.useWindowsSecurity = hostSetting.UseWindowsSecurity.Value ? 1 : 0;
					}

					if (settingGroup == HostSettingGroup.SECURITY && !hostSetting.HostPermission.SupportNoSimplePassword)
					{
						if (hostSetting.HostPermission.AdminPasswordRequiredEditable
							&& settings.adminPasswordRequired != (HostAdminPasswordRequired)hostSetting.RequireAdminPasword.Value)
						{
							settings.adminPasswordRequired = (HostAdminPasswordRequired)hostSetting.RequireAdminPasword.Value;
						}

						if (hostSetting.HostPermission.AllowRemoteAdminEditable
							&& settings.allowRemoteAdmin != (hostSetting.AllowRemoteAdmin.Value ? 1 : 0))
						{
							settings.allowRemoteAdmin = hostSetting.AllowRemoteAdmin.Value ? 1 : 0;
						}

						// Passwords are not compared with the host value. They are written
						// whenever the model marks them as set.
						if (hostSetting.HostPermission.PasswordEditable
							&& hostSetting.SimplePassword.ValueSet)
						{
							settings.password = hostSetting.SimplePassword.Value;
						}

						if (hostSetting.HostPermission.AdminSecurityEditable
							&& hostSetting.AdminPassword.ValueSet)
						{
							settings.adminPassword = hostSetting.AdminPassword.Value;
						}
					}

					if (settingGroup == HostSettingGroup.TSSETTINGS)
					{
						// Key suppression is written when the host supports either suppression
						// mode.
						if (hostSetting.HostPermission.SuppressEnabledSupported
							|| hostSetting.HostPermission.SuppressAlwaysSupported)
						{
							if (hostSetting.HostPermission.KeySuppressionEditable
								&& settings.keySuppression != (HostSuppression)hostSetting.KeySuppression.Value)
							{
								settings.keySuppression = (HostSuppression)hostSetting.KeySuppression.Value;
							}
						}
					}

					if (settingGroup == HostSettingGroup.TSSETTINGS)
					{
						if (hostSetting.HostPermission.SupportPermitScreenBlankingOnConnect
							|| hostSetting.HostPermission.SupportPermitScreenBlankingOnStartup)
						{
							if (hostSetting.HostPermission.ScreenBlankingEditable
								&& settings.screenBlanking != (HostScreenBlanking)hostSetting.BlankScreen.Value)
							{
								settings.screenBlanking = (HostScreenBlanking)hostSetting.BlankScreen.Value;
							}

							// Message and background are reached through IProxyHostSettings4 only
							// when the host supports the extra blanking settings, and each is
							// compared before it is written.
							if (hostSetting.HostPermission.SupportScreenBlankingSettings
								&& hostSetting.HostPermission.ScreenBlankingEditable)
							{
								var settings_v9 = (IProxyHostSettings4) settings;

								if (settings_v9.hostBlankScreenMessage != hostSetting.BlankScreenMessage.Value)
								{
									settings_v9.hostBlankScreenMessage = hostSetting.BlankScreenMessage.Value;
								}

								if (settings_v9.hostBlankScreenBackground != hostSetting.BlankScreenBackground.Value)
								{
									settings_v9.hostBlankScreenBackground = hostSetting.BlankScreenBackground.Value;
								}
							}
						}
					}

					if (settingGroup == HostSettingGroup.TSSETTINGS && hostSetting.HostPermission.SupportLockWorkstationOnDisconnect
						&& hostSetting.HostPermission.LockWorkstationOnDisconnectEditable
						&& settings.lockWorkstationOnDisconnect != (hostSetting.LockWorkstationOnDisconnect.Value ? 1 : 0))
					{
						settings.lockWorkstationOnDisconnect = hostSetting.LockWorkstationOnDisconnect.Value ? 1 : 0;
					}

					if (settingGroup == HostSettingGroup.TSSETTINGS && hostSetting.HostPermission.SupportRebootOnDisconnect
						&& hostSetting.HostPermission.RebootEditable
						&& settings.reboot != (hostSetting.RebootComputerOnDisconnect.Value ? 1 : 0))
					{
						settings.reboot = hostSetting.RebootComputerOnDisconnect.Value ? 1 : 0;
					}

					if (settingGroup == HostSettingGroup.TSSETTINGS && hostSetting.HostPermission.SupportLogoutOnDisconnect
						&& hostSetting.HostPermission.LogoutOnDisconnectEditable
						&& settings.logoutOnDisconnect != (hostSetting.LogoutOnDisconnect.Value ? 1 : 0))
					{
						settings.logoutOnDisconnect = hostSetting.LogoutOnDisconnect.Value ? 1 : 0;
					}

					if (settingGroup == HostSettingGroup.CONNECTION && !hostSetting.HostPermission.SupportNoAccess
						&& hostSetting.HostPermission.AccessEditable
						&& settings.access != (HostAccess)hostSetting.HostAccess.Value)
					{
						settings.access = (HostAccess)hostSetting.HostAccess.Value;
					}

					// Permission is written before the grant and request checks below, which read
					// settings.permission back and so see the new value. For example, switching to
					// permitRequest in the same call makes the request time writable at once.
					if (settingGroup == HostSettingGroup.CONNECTION
						&& hostSetting.HostPermission.PermissionEditable
						&& settings.permission != (ProxySDKv10.HostPermission)hostSetting.HostConnectionPermission.Value)
					{
						settings.permission = (ProxySDKv10.HostPermission)hostSetting.HostConnectionPermission.Value;
					}

					if (settingGroup == HostSettingGroup.CONNECTION
						&& hostSetting.HostPermission.PermissionEditable
						&& settings.permission == ProxySDKv10.HostPermission.permitGrant
						&& hostSetting.HostPermission.GrantTimeEditable
						&& settings.grantTime != hostSetting.GrantTime.Value)
					{
						settings.grantTime = hostSetting.GrantTime.Value;
					}

					if (settingGroup == HostSettingGroup.CONNECTION
						&& hostSetting.HostPermission.PermissionEditable
						&& settings.permission == ProxySDKv10.HostPermission.permitRequest)
					{
						if (hostSetting.HostPermission.RequestTimeEditable
							&& settings.requestTime != hostSetting.RequestTime.Value)
						{
							settings.requestTime = hostSetting.RequestTime.Value;
						}

						if (hostSetting.HostPermission.SupportLockWorkstationOnDefault
							&& hostSetting.HostPermission.LockWorkstationOnDefaultEditable
							&& settings.lockWorkstationOnDefault != (hostSetting.LockWorkstationOnDefault.Value ? 1 : 0))
						{
							settings.lockWorkstationOnDefault = hostSetting.LockWorkstationOnDefault.Value ? 1 : 0;
						}
					}

					// Lock-screen sensitivity is written only when the host's permission, as
					// possibly just written above, is a nonzero value.
					if (settingGroup == HostSettingGroup.CONNECTION
						&& hostSetting.HostPermission.SupportSensitiveToLockScreen
						&& hostSetting.HostPermission.PermissionEditable
						&& (int)settings.permission != 0
						&& hostSetting.HostPermission.SensitiveToLockScreenEditable
						&& settings.sensitiveToLockScreen != (hostSetting.SensitiveToLockScreen.Value ? 1 : 0))
					{
						settings.sensitiveToLockScreen = hostSetting.SensitiveToLockScreen.Value ? 1 : 0;
					}

					// Access times are written only when the access mode, possibly just changed
					// above, is accessTime. The bytes are assigned without comparing them to the
					// current value.
					if (settingGroup == HostSettingGroup.CONNECTION
						&& !hostSetting.HostPermission.SupportNoAccessTimes
						&& hostSetting.HostPermission.AccessTimesEditable
						&& settings.access == HostAccess.accessTime)
					{
						settings.accessTimes = hostSetting.AccessTimesBytes;
					}

					if (settingGroup == HostSettingGroup.CONNECTION
						&& hostSetting.HostPermission.SupportHostServicesEnabled
						&& hostSetting.HostPermission.HostServicesEditable
						&& settings.hostServicesEnabled != (HostServicesEnabled)hostSetting.HostServicesEnabled.Value)
					{
						settings.hostServicesEnabled = hostSetting.HostServicesEnabled.Value;
					}

					if (settingGroup == HostSettingGroup.OS_PERFORMANCE
						&& hostSetting.HostPermission.SupportManageVisualEffects)
					{
						if (hostSetting.HostPermission.ManageVisualEffectsEditable
							&& settings.manageVisualEffects !=
							(HostManageVisualEffects)hostSetting.ManageVisualEffects.Value)
						{
							settings.manageVisualEffects = (HostManageVisualEffects)hostSetting.ManageVisualEffects.Value;
						}

						if (hostSetting.HostPermission.VisualEffectsEditable
							&& settings.visualEffects != (HostVisualEffects)hostSetting.VisualEffects.Value)
						{
							settings.visualEffects = (HostVisualEffects)hostSetting.VisualEffects.Value;
						}
					}

					// Walks the host's protocol descriptors and matches them by name. "IP" takes
					// the model's UDP values unless the host reports no UDP, "TCP" takes the TCP
					// values, and "IPX" takes only port and enabled state unless IPX is dropped.
					// Any other name is left alone. ProtocolsEditable is false in template mode,
					// so this block never runs there.
					if (settingGroup == HostSettingGroup.PEER_TO_PEER
						&& !hostSetting.HostPermission.SupportNoPeerToPeer && hostSetting.HostPermission.ProtocolsEditable)
					{
						foreach (IProxyProtocolDescriptor prot in settings.getProtocols())
						{
							switch (prot.protocolName)
							{
								case "IP":
									if (m_ProxyHostPermission.SupportNoUDP)
									{
										break;
									}

									if (prot.port != hostSetting.UDPProtocol.Value.Port)
									{
										prot.port = hostSetting.UDPProtocol.Value.Port;
									}
									if (prot.isEnabled != (hostSetting.UDPProtocol.Value.IsEnabled ? 1 : 0))
									{
										prot.isEnabled = hostSetting.UDPProtocol.Value.IsEnabled ? 1 : 0;
									}
									if (prot.serverAccessMode != hostSetting.UDPProtocol.Value.HostAccessMode)
									{
										prot.serverAccessMode = hostSetting.UDPProtocol.Value.HostAccessMode;
									}
									if (prot.serverRestrictions != hostSetting.UDPProtocol.Value.HostRestrictionsList)
									{
										prot.serverRestrictions = hostSetting.UDPProtocol.Value.HostRestrictionsList;
									}
									break;
								case "TCP":
									if (prot.port != hostSetting.TCPProtocol.Value.Port)
									{
										prot.port = hostSetting.TCPProtocol.Value.Port;
									}
									if (prot.isEnabled != (hostSetting.TCPProtocol.Value.IsEnabled ? 1 : 0))
									{
										prot.isEnabled = hostSetting.TCPProtocol.Value.IsEnabled ? 1 : 0;
									}
									if (prot.serverAccessMode != hostSetting.TCPProtocol.Value.HostAccessMode)
									{
										prot.serverAccessMode = hostSetting.TCPProtocol.Value.HostAccessMode;
									}
									if (prot.serverRestrictions != hostSetting.TCPProtocol.Value.HostRestrictionsList)
									{
										prot.serverRestrictions = hostSetting.TCPProtocol.Value.HostRestrictionsList;
									}
									break;
								case "IPX":
									if (!hostPermission.SupportDropProtocolIPX)
									{
										if (prot.port != hostSetting.IPXProtocol.Value.Port)
										{
											prot.port = hostSetting.IPXProtocol.Value.Port;
										}
										if (prot.isEnabled != (hostSetting.IPXProtocol.Value.IsEnabled ? 1 : 0))
										{
											prot.isEnabled = hostSetting.IPXProtocol.Value.IsEnabled ? 1 : 0;
										}
									}
									break;
							}
						}
					}

					if (settingGroup == HostSettingGroup.PEER_TO_PEER && !hostSetting.HostPermission.SupportNoConfigureEncryption)
					{
						if (hostSetting.HostPermission.UseEncryptionEditable
							&& settings.useEncryption != (hostSetting.UseEncryption.Value ? 1 : 0))
						{
							settings.useEncryption = hostSetting.UseEncryption.Value ? 1 : 0;
						}
						// Preferred ciphers are carried on the UseEncryption model entry, not in a
						// separate entry.
						if (hostSetting.HostPermission.PreferredCiphersEditable
							&& settings.preferredCiphers != hostSetting.UseEncryption.PreferredCiphers)
						{
							settings.preferredCiphers = hostSetting.UseEncryption.PreferredCiphers;
						}
					}

					// User-mode preference is written only on hosts that report kernel-mode
					// support.
					if (settingGroup == HostSettingGroup.ADVANCED_SETTINGS
						&& hostSetting.HostPermission.SupportKernelMode
						&& hostSetting.HostPermission.PreferUserModeEditable
						&& settings.preferUserMode != (hostSetting.PreferUserMode.Value ? 1 : 0))
					{
						settings.preferUserMode = hostSetting.PreferUserMode.Value ? 1 : 0;
					}
				}

				// Gateway configs are applied even without HostsettingsRead, as long as the read
				// and edit rights for them are present. Each model entry acts by its DataState:
				// new entries are added, deleted ones removed by key, edited ones updated field by
				// field, and any other state is skipped. Each change marks the cache stale; a
				// failing entry is logged and the rest still go through.
				if (settingGroup == HostSettingGroup.GATEWAYS && hostPermission.HostsettingsReadGatewayConfigs
					&& hostPermission.GatewayConfigsEditable)
				{
					// Fetched straight from the settings object rather than the cached collection,
					// so edits and deletes address the host's current entries.
					IProxyGatewayConfigs currentConfigs = settings.getGatewayConfigs();
					foreach (GatewayConfig cfg in (List<GatewayConfig>)hostSetting.GatewayConfigs.Value)
					{
						try
						{
							if (cfg.DataState == DataState.eNew)
							{
								// add new one
								IProxyGatewayConfig newConfig = settings.addGatewayConfig(cfg.GatewayProtocol,
									cfg.GatewayStationSpecifier, cfg.GatewayControlMode, -1, 0);

								if (newConfig != null)
								{
									// check if the gateway config is secure.. if yes then create IProxyCertError..
										// set the value wit user input state..
									if (cfg.GatewayProtocol.StartsWith("SSL") || cfg.GatewayProtocol.StartsWith("WSS"))
									{
										if (cfg.ProxyCertError != null)
										{
											var cert = new ProxyEncodedCert();
											cert.data = cfg.ProxyCertError.CertData;
											cert.thumbprint = cfg.ProxyCertError.CertThumbprint;
											cert.name = cfg.ProxyCertError.CertName;
											cert.encoding = cfg.ProxyCertError.Encoding;

											var certError = new ProxySDKv10.ProxyCertError();
											certError.action = (CertErrorAction)cfg.ProxyCertError.CertAction;
											certError.cert = cert;
											certError.error = cfg.ProxyCertError.CertErrorCode;

											newConfig.gatewayCertError = certError;
										}
									}

									// Copying the host's view back into cfg fills in its key and
									// status and resets DataState to None, so the same model entry
									// is not added again if it is sent a second time.
									SetGatewayConfigProperties(cfg, newConfig, locale, 
										hostSetting.DateTimeFormat, hostSetting.TimeFormat, hostPermission.GatewayConfigsEditable);
								}
								Proxy.Log.LogManager.PrxLog.WriteDebug(
									"SetHostSettings - added Gateway config, setting m_RefreshGatewayConfigs to true.");
								m_RefreshGatewayConfigs = true;
							}
							else if (cfg.DataState == DataState.eDelete)
							{
								// remove current one
								currentConfigs.Item(cfg.GatewayKey).deleteGatewayConfig();
								Proxy.Log.LogManager.PrxLog.WriteDebug(
									"SetHostSettings - removed Gateway config, setting m_RefreshGatewayConfigs to true.");
								m_RefreshGatewayConfigs = true;
							}
							else if (cfg.DataState == DataState.eEdited)
							{
								// update current one
								IProxyGatewayConfig currentConfig = currentConfigs.Item(cfg.GatewayKey);
								if (currentConfig.gatewayStationSpecifier != cfg.GatewayStationSpecifier)
								{
									currentConfig.gatewayStationSpecifier = cfg.GatewayStationSpecifier;
								}
								if (currentConfig.gatewayProtocol != cfg.GatewayProtocol)
								{
									currentConfig.gatewayProtocol = cfg.GatewayProtocol;
								}
								if (currentConfig.gatewayControlMode != cfg.GatewayControlMode)
								{
									currentConfig.gatewayControlMode = cfg.GatewayControlMode;
								}
								if (currentConfig.gatewaySecurityModel != cfg.GatewaySecurityModel)
								{
									currentConfig.gatewaySecurityModel = cfg.GatewaySecurityModel;
								}
								if (currentConfig.gatewayOrdinal != cfg.GatewayOrdinal)
								{
									currentConfig.gatewayOrdinal = cfg.GatewayOrdinal;
								}
								// For an edited entry only the certificate action is carried over,
								// and only if the host already holds a certificate error for it.
								// The modified object is assigned back through the property
								// setter.
								if (cfg.ProxyCertError != null
									&& currentConfig.gatewayCertError != null)
								{
									IProxyCertError certError = currentConfig.gatewayCertError;
									certError.action = (CertErrorAction)cfg.ProxyCertError.CertAction;
									currentConfig.gatewayCertError = certError;
								}
								Proxy.Log.LogManager.PrxLog.WriteDebug(
									"SetHostSettings - updated Gateway config, setting m_RefreshGatewayConfigs to true.");
								m_RefreshGatewayConfigs = true;
							}
						}
						catch (Exception e)
						{
							Proxy.Log.LogManager.PrxLog.WriteError("Error setting Gateway Config... ", e );
						}
					}
				}

				// Checked outside the HostsettingsRead block; it relies only on the model's
				// IsTSSettingSupported and its edit flag.
				if (settingGroup == HostSettingGroup.TS_ADVANCED_SETTINGS
					&& hostSetting.IsTSSettingSupported
					&& hostSetting.HostPermission.CitrixDesktopOnlyEditable
					&& settings.citrixDesktopOnly != (hostSetting.CitrixDesktopOnly.Value ? 1 : 0))
				{
					settings.citrixDesktopOnly = hostSetting.CitrixDesktopOnly.Value ? 1 : 0;
				}

				if (settingGroup == HostSettingGroup.ADVANCED_SETTINGS && hostPermission.HostsettingsRead)
				{
					// The profile key in the model selects one of the host's profiles. If no
					// profile has that key, the current profile stays in place without error.
					if (hostSetting.HostPermission.UserModeProfilesEditable
						&& settings.currentUserModeProfile.profileKey != hostSetting.CurrentUserModeProfile.Value.ProfileId)
					{
						IProxyUserModeProfile selectedProfile = null;

						foreach (IProxyUserModeProfile profile in settings.getUserModeProfiles())
						{
							if (profile.profileKey == hostSetting.CurrentUserModeProfile.Value.ProfileId)
							{
								selectedProfile = profile;
								break;
							}
						}

						if (selectedProfile != null)
						{
							settings.currentUserModeProfile = selectedProfile;
						}
					}

					// Kernel-mode options need kernel-mode support, while ring buffer size and
					// wait timeout also need the separate advanced-settings support.
					if (hostSetting.HostPermission.SupportKernelMode && hostSetting.HostPermission.AllowKernelModeEditable
						&& settings.allowKernelMode != (hostSetting.AllowKernelMode.Value ? 1 : 0))
					{
						settings.allowKernelMode = hostSetting.AllowKernelMode.Value ? 1 : 0;
					}

					if (hostSetting.HostPermission.SupportKernelMode && hostSetting.HostPermission.AttachAtStartupEditable
						&& settings.attachAtStartup != (hostSetting.AttachAtStartup.Value ? 1 : 0))
					{
						settings.attachAtStartup = hostSetting.AttachAtStartup.Value ? 1 : 0;
					}

					if (hostSetting.HostPermission.SupportKernelModeAdvSettings
						&& hostSetting.HostPermission.KernelRingBufferSizeEditable
						&& settings.kernelmodeRingBufferSizeKB != hostSetting.KernelmodeRingBufferSizeKB.Value)
					{
						settings.kernelmodeRingBufferSizeKB = hostSetting.KernelmodeRingBufferSizeKB.Value;
					}
					if (hostSetting.HostPermission.SupportKernelModeAdvSettings
						&& hostSetting.HostPermission.KernelWaitTimeoutEditable
						&& settings.kernelmodeWaitTimeoutMS != hostSetting.KernelmodeWaitTimeoutMS.Value)
					{
						settings.kernelmodeWaitTimeoutMS = hostSetting.KernelmodeWaitTimeoutMS.Value;
					}

					// The profile with key "0" has its fields synced from the model. Selection
					// happens above, so a switch to profile "0" in this same call also has its
					// fields written. Background and foreground polling are skipped when the host
					// reports no advanced capture settings.
					if (hostSetting.HostPermission.UserModeProfilesEditable
                        && settings.currentUserModeProfile.profileKey == "0") // Sync profile
					{
						if (settings.currentUserModeProfile.description != hostSetting.CurrentUserModeProfile.Value.Description) {
							settings.currentUserModeProfile.description = hostSetting.CurrentUserModeProfile.Value.Description;
						}
						if (settings.currentUserModeProfile.bandwidthLimit != hostSetting.CurrentUserModeProfile.Value.GatewayBandWidthLimit) {
							settings.currentUserModeProfile.bandwidthLimit = hostSetting.CurrentUserModeProfile.Value.GatewayBandWidthLimit;
						}
						if (settings.currentUserModeProfile.captureFrequency != hostSetting.CurrentUserModeProfile.Value.CaptureFrequency) {
							settings.currentUserModeProfile.captureFrequency = hostSetting.CurrentUserModeProfile.Value.CaptureFrequency;
						}
						if (!hostSetting.HostPermission.SupportNoAdvancedCaptureSettings) {
							if (settings.currentUserModeProfile.bgPollingFrequency != hostSetting.CurrentUserModeProfile.Value.BgPollingFrequency) {
								settings.currentUserModeProfile.bgPollingFrequency = hostSetting.CurrentUserModeProfile.Value.BgPollingFrequency;
							}
							if (settings.currentUserModeProfile.fgPollingFrequency != hostSetting.CurrentUserModeProfile.Value.FpPollingFrequency) {
								settings.currentUserModeProfile.fgPollingFrequency = hostSetting.CurrentUserModeProfile.Value.FpPollingFrequency;
							}
						}
						if (settings.currentUserModeProfile.imageQuality != hostSetting.CurrentUserModeProfile.Value.ImageQuality) {
							settings.currentUserModeProfile.imageQuality = hostSetting.CurrentUserModeProfile.Value.ImageQuality;
						}
						if (settings.currentUserModeProfile.imageType != (ProxyImageType)hostSetting.CurrentUserModeProfile.Value.ImageType) {
							settings.currentUserModeProfile.imageType = (ProxyImageType)hostSetting.CurrentUserModeProfile.Value.ImageType;
						}			
					}
                }

				// Needs the tag read/write right and tag support from the fresh permissions, plus
				// the model's edit flag. New and deleted tags map to Add and Remove, an edited tag
				// is removed and re-added with its new value, and unchanged tags are skipped.
				if (settingGroup == HostSettingGroup.APPLICATION_TAGS
					&& hostPermission.HostsettingsReadWriteExtensionTags
					&& hostSetting.HostPermission.ExtensionTagsEditable
					&& hostPermission.SupportExtensionTags)
				{
					IProxyNamedValuesEdit tags = settings.extensiontags;
					foreach (ProxyNamedValue extensionTag in (List<ProxyNamedValue>)hostSetting.ExtensionTags.Value)
					{
						if (extensionTag.DataState == DataState.eNew)
						{
							tags.Add(extensionTag.ItemName, extensionTag.ItemValue);
						}
						else if (extensionTag.DataState == DataState.eDelete)
						{
							tags.Remove(extensionTag.ItemName);
						}
						else if (extensionTag.DataState == DataState.eEdited)
						{
							tags.Remove(extensionTag.ItemName);
							tags.Add(extensionTag.ItemName, extensionTag.ItemValue);
						}
					}
				}
			}
			catch (Exception ex)
			{
				int hr = Marshal.GetHRForException(ex);
				var exception = new ProxySDKException("Error updating host settings.", ex, hr, GatewayHelper.GetProxyErrorInfo(hr));
				m_PrxLog.WriteException(exception);
				throw exception;
			}
			finally
			{
				Proxy.Log.LogManager.PrxLog.WriteDebug("SetHostSettings - reset IgnoreUpdateNotifications to false.");
				m_IgnoreUpdateNotifications = false;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Resets all cached state under the lock so the next read fetches everything again.
		/// Settings, gateway configs and permissions become null, the rights dictionary is emptied
		/// in place, template mode returns to false and every flag is cleared. ConnectedState,
		/// HostConnectError and HostConnectErrorCode also go back to NotConnected, empty and 0.
		/// </summary>
		private void ClearObjects()
		{
			lock (syncObj)
			{
				m_ConnectedState = HostConnectedState.NotConnected;
				m_HostConnectError = string.Empty;
				m_HostConnectErrorCode = 0;
				m_ProxyHostPermission = null;
				m_HostGatewayConfigs = null;
				m_HostSettings = null;
				m_HostRightsEnum.Clear();
				m_IsTSTemplateMode = false;
				m_IgnoreUpdateNotifications = false;
				m_RefreshSettings = false;
				m_RefreshGatewayConfigs = false;
				m_TerminateConnectionCalled = false;
			}
		}

		/// <summary>
		/// Rebuilds the rights dictionary for the settings, service and admin security objects.
		/// Each object is cast to IProxySecurity_v9 directly, so a security object without that
		/// interface throws here, which onConnectSucceeded turns into a connect failure.
		/// </summary>
		private void ReadEnumerations(IProxyHostSettings settings)
		{
			m_HostRightsEnum.Clear(); // Just to be safe
			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadEnumerations - Begin");
			AddHostRights(((IProxySecurity_v9)settings.settingsSecurity).GetProxyAccessRights(),
				ProxySecurityType.sectypeHostSettings);
			AddHostRights(((IProxySecurity_v9)settings.serviceSecurity).GetProxyAccessRights(),
				ProxySecurityType.sectypeHostService);
			AddHostRights(((IProxySecurity_v9)settings.adminSecurity).GetProxyAccessRights(), ProxySecurityType.sectypeHostAdmin);
			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadEnumerations - End");
		}

		/// <summary>
		/// Adds only the TS users entries and does not clear first, so it must follow
		/// ReadEnumerations. Called twice without a clear, Dictionary.Add would throw on the
		/// repeated key.
		/// </summary>
		private void ReadTSUsersEnumerations(IProxyHostSettings settings)
		{
			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadTSUsersEnumerations - Begin");
			AddHostRights(((IProxySecurity_v9)settings.tsUsers).GetProxyAccessRights(),
				ProxySecurityType.sectypeHostTSUsers);
			Proxy.Log.LogManager.PrxLog.WriteDebug("ReadTSUsersEnumerations - End");
		}

		/// <summary>
		/// Splits the rights into three maps keyed by bitmask: specific rights, general rights, and
		/// entries of right type 0, kept as descriptions; any other type is ignored. The first name
		/// seen for a bitmask wins. Example: for sectypeHostAdmin the maps are stored as
		/// "sectypeHostAdmin", "sectypeHostAdminGeneral" and "sectypeHostAdminDescription". A
		/// second call for the same type without a clear throws.
		/// </summary>
		private void AddHostRights(IProxyAccessRights accessRights, ProxySecurityType secType)
		{
			Dictionary<int, string> rights = new Dictionary<int, string>();
			Dictionary<int, string> generalRights = new Dictionary<int, string>();
			Dictionary<int, string> description = new Dictionary<int, string>();

			foreach (IProxyAccessRight au in accessRights)
			{
				if (au.rightType == ProxyAccessRightType.PROXY_ACCESS_SPECIFIC)
				{
					if (!rights.ContainsKey(au.bitmask))
					{
						rights.Add(au.bitmask, au.name);
					}
				}
				else if (au.rightType == ProxyAccessRightType.PROXY_ACCESS_GENERAL)
				{
					if (!generalRights.ContainsKey(au.bitmask))
					{
						generalRights.Add(au.bitmask, au.name);
					}
				}
				else if ((int)au.rightType == 0)
				{
					if (!description.ContainsKey(au.bitmask))
					{
						description.Add(au.bitmask, au.name);
					}
				}
			}

			m_HostRightsEnum.Add(secType.ToString(), rights);
			m_HostRightsEnum.Add(secType.ToString() + "General", generalRights);
			m_HostRightsEnum.Add(secType.ToString() + "Description", description);
		}

		/// <summary>
		/// Turns the three maxAccess masks, the host's supported-feature flags and its
		/// locked-setting flags into one ProxyHostPermission. Each Support flag is true when the
		/// settings indexer returns nonzero. Each Editable flag needs the setting unlocked and the
		/// matching right; for example, StationNameEditable is true only when lockFirst reads 0 and
		/// HostsettingsWrite is set.
		/// </summary>
		private ProxyHostPermission ParseHostPermissions(IProxyHostSettings settings)
		{
			IProxyVersion version = m_ProxyHA.status.hostVersion;
			bool supportEnhancedUDP = false;
			// Example: build 1700 and build 10 both give true, while build 500 gives false. The
			// result feeds only SupportKernelModeVersionCheck.
			if (version.buildNo >= 1676 || version.buildNo <= 20)
			{
				supportEnhancedUDP = true;
			}

			int access = settings.settingsSecurity.maxAccess;
			ProxyHostPermission retValue = new ProxyHostPermission();
			// Settings
			retValue.HostsettingsRead = Convert.ToBoolean(access & 0x1);
			retValue.HostsettingsReadGatewayConfigs = Convert.ToBoolean(access & 0x20);
			retValue.HostsettingsWriteGatewayConfigs = Convert.ToBoolean(access & 0x40) 
				&& retValue.HostsettingsReadGatewayConfigs;
			retValue.HostsettingsWrite = Convert.ToBoolean(access & 0x2);
			retValue.HostsettingsWriteEx = Convert.ToBoolean(access & 0x100);
			retValue.HostsettingsWriteAccess = Convert.ToBoolean(access & 0x4);
			retValue.HostsettingsReadLicenses = Convert.ToBoolean(access & 0x8);
			retValue.HostsettingsWriteLicenses = Convert.ToBoolean(access & 0x10);
			retValue.HostsettingsReadConfiguration = Convert.ToBoolean(access & 0x80);
			retValue.HostsettingsReadPermissions = Convert.ToBoolean(access & READ_DAC);
			retValue.HostsettingsWritePermissions = Convert.ToBoolean(access & WRITE_DAC);
			retValue.HostsettingsTakeOwnership = Convert.ToBoolean(access & WRITE_OWNER);
			retValue.HostsettingsReadWriteExtensionTags = Convert.ToBoolean(access & 0x200);

			// True only when all five write rights are present.
			retValue.RunningLocalSettingsAsNormalUser = retValue.HostsettingsWrite
				&& retValue.HostsettingsWriteAccess && retValue.HostsettingsWriteLicenses
				&& retValue.HostsettingsWriteGatewayConfigs &&
				retValue.HostsettingsWriteEx;

			// Admin
			access = settings.adminSecurity.maxAccess;
			retValue.HostadminReadHostStatus = Convert.ToBoolean(access & 0x2);
			retValue.HostadminTerminateConnection = Convert.ToBoolean(access & 0x4);
			retValue.HostadminPauseResumeScreenCap = Convert.ToBoolean(access & 0x10);
			retValue.HostadminReadPermissions = Convert.ToBoolean(access & READ_DAC);
			retValue.HostadminWritePermissions = Convert.ToBoolean(access & WRITE_DAC);
			retValue.HostadminTakeOwnership = Convert.ToBoolean(access & WRITE_OWNER);

			// Service
			access = settings.serviceSecurity.maxAccess;
			retValue.HostserviceReadPermissions = Convert.ToBoolean(access & READ_DAC);
			retValue.HostserviceWritePermissions = Convert.ToBoolean(access & WRITE_DAC);
			retValue.HostserviceTakeOwnership = Convert.ToBoolean(access & WRITE_OWNER);

			// TS read uses the read bit of the settings mask, and TS users read uses the tsUsers
			// mask. Both are set only when the host reports TS support and stay false otherwise.
			if (settings[SupportedSettings.supportTSSettings] != 0)
			{
				retValue.HostsettingsTSRead = Convert.ToBoolean(settings.settingsSecurity.maxAccess & 0x1);
				retValue.TSUsersReadPermissions = Convert.ToBoolean(settings.tsUsers.maxAccess & READ_DAC);
			}
			else
			{
				retValue.HostsettingsTSRead = false;
				retValue.TSUsersReadPermissions = false;
			}

			// Host Version dependent stuff
			retValue.SuppressAlwaysSupported = settings[SupportedSettings.supportKeySuppressionOnStartup] != 0;
			retValue.SuppressEnabledSupported = settings[SupportedSettings.supportFirst] != 0;
			retValue.SupportPermitScreenBlankingOnConnect = settings[SupportedSettings.supportPermitScreenBlankingOnConnect] != 0;
			retValue.SupportPermitScreenBlankingOnStartup = settings[SupportedSettings.supportPermitScreenBlankingOnStartup] != 0;
			retValue.SupportScreenBlankingSettings = settings[SupportedSettings.supportBlankScreenSettings] != 0;
			retValue.SupportRebootOnDisconnect = settings[SupportedSettings.supportRebootOnDisconnect] != 0;
			retValue.SupportLogoutOnDisconnect = settings[SupportedSettings.supportLogoutOnDisconnect] != 0;
			retValue.SupportGatewayCapabilities = settings[SupportedSettings.supportGatewayCapabilities] != 0;
			retValue.SupportConfigByGateway = settings[SupportedSettings.supportConfigByGateway] != 0;
			retValue.SupportUseWindowsSecurity = settings[SupportedSettings.supportUseWindowsSecurity] != 0;
			retValue.SupportSecurityProxy = settings[SupportedSettings.supportSecurityProxy] != 0;
			retValue.SupportAllowRemoteAdmin = settings[SupportedSettings.supportAllowRemoteAdmin] != 0;
			retValue.SupportNormalizePerformance = settings[SupportedSettings.supportNormalizePerformance] != 0;
			retValue.SupportUseEncryption = settings[SupportedSettings.supportUseEncryption] != 0;
			retValue.SupportLockWorkstationOnDisconnect = settings[SupportedSettings.supportLockWorkstationOnDisconnect] != 0;
			retValue.SupportManageVisualEffects = settings[SupportedSettings.supportManageVisualEffects] != 0;
			retValue.SupportProtocolTCP = settings[SupportedSettings.supportProtocolTCP] != 0;
			retValue.SupportAltPorts = settings[SupportedSettings.supportAltPorts] != 0;
			retValue.SupportAddressRestrictionsTCP = settings[SupportedSettings.supportAddressRestrictionsTCP] != 0;
			retValue.SupportAddressRestrictionsIP = settings[SupportedSettings.supportAddressRestrictionsIP] != 0;
			retValue.SupportPreferredCiphers = settings[SupportedSettings.supportPreferredCiphers] != 0;
			retValue.SupportControlConnections = settings[SupportedSettings.supportControlConnections] != 0;
			retValue.SupportUserModeProfiles = settings[SupportedSettings.supportUserModeProfiles] != 0;
			retValue.SupportHostNotifications = settings[SupportedSettings.supportHostNotifications] != 0;
			retValue.SupportShowBugPanel = settings[SupportedSettings.supportShowBugPanel] != 0;
			retValue.SupportWatermarks = settings[SupportedSettings.supportHostConsoleWatermark] != 0;
			retValue.SupportWatermarkSettings = settings[SupportedSettings.supportWatermarkSettings] != 0;
			retValue.SupportLockWorkstationOnDefault = settings[SupportedSettings.supportLockWorkstationOnDefault] != 0;
			retValue.SupportKernelMode = settings[SupportedSettings.supportKernelMode] != 0;
			retValue.SupportKernelModeVersionCheck = supportEnhancedUDP;
			retValue.SupportUserModeScreenCapture = settings[SupportedSettings.supportUserModeScreenCapture] != 0;
			retValue.SupportTSSettings = settings[SupportedSettings.supportTSSettings] != 0;
			retValue.SupportHextileEncoding = settings[SupportedSettings.supportHextileEncoding] != 0;
			retValue.SupportScreenH264Encoding = settings[SupportedSettings.supportScreenH264Encoding] != 0;
			retValue.SupportDropAllowAccessInControlPanel = settings[SupportedSettings.supportDropAllowAccessInControlPanel] != 0;
			retValue.SupportTerminalServices = settings[SupportedSettings.supportTerminalServices] != 0;
			retValue.SupportTSUsers = settings[SupportedSettings.supportTSUsers] != 0;
			retValue.SupportDisableAeroGlass = settings[SupportedSettings.supportDisableAeroGlass] != 0;
			retValue.SupportExtensionTags = settings[SupportedSettings.supportExtensionTags] != 0;
			retValue.SupportRunningAsRootInstance = settings[SupportedSettings.supportRunningAsRootInstance] != 0;
			retValue.SupportHostActiveUsers = settings[SupportedSettings.supportHostActiveUsers] != 0;
			retValue.SupportCitrixDesktopOnly = settings[SupportedSettings.supportCitrixDesktopOnly] != 0;
			retValue.SupportKernelModeAdvSettings = settings[SupportedSettings.supportKernelModeAdvSettings] != 0;
			retValue.SupportDropProtocolIPX = settings[SupportedSettings.supportDropProtocolIPX] != 0;
			retValue.SupportWebSocketProtocols = settings[SupportedSettings.supportWebsocketProtocols] != 0;
			retValue.SupportRemoteSecurity_v9 = settings[SupportedSettings.supportRemoteSecurity_v9] != 0;
			retValue.SupportHostServicesEnabled = settings[SupportedSettings.supportHostServicesEnabled] != 0;
			retValue.SupportSensitiveToLockScreen = settings[SupportedSettings.supportSensitiveToLockScreen] != 0;

			// Host Version dependent methods that are not supported, so display nothing
			retValue.SupportNoSimplePassword = settings[SupportedSettings.supportFirstOldThing] != 0;
			retValue.SupportNoBeep = settings[SupportedSettings.supportNoBeep] != 0;
			retValue.SupportNoAppearance = settings[SupportedSettings.supportNoAppearance] != 0;
			retValue.SupportNoAccess = settings[SupportedSettings.supportNoAccess] != 0;
			retValue.SupportNoAccessTimes = settings[SupportedSettings.supportNoAccessTimes] != 0;
			retValue.SupportNoPermissionToConnect = settings[SupportedSettings.supportNoPermissionToConnect] != 0;
			retValue.SupportNoConfigureEncryption = settings[SupportedSettings.supportNoConfigureEncryption] != 0;
			retValue.SupportNoConnectionRestrictions = settings[SupportedSettings.supportNoConnectionRestrictions] != 0;
			retValue.SupportNoLicense = settings[SupportedSettings.supportNoLicense] != 0;
			retValue.SupportNoPeerToPeer = settings[SupportedSettings.supportNoPeerToPeer] != 0;
			retValue.SupportNoUDP = settings[SupportedSettings.supportNoUDP] != 0;

			retValue.SupportTLSSecurityModel = settings[SupportedSettings.supportSecurityModelTLSCertificate] != 0;
			retValue.SupportNoAdvancedCaptureSettings = settings[SupportedSettings.supportNoAdvancedCaptureSettings] != 0;
			retValue.SupportRemoteSysInfoReport = settings[SupportedSettings.supportRemoteSysInfoReport] != 0;

			retValue.SupportHostPIN = settings[SupportedSettings.supportHostPIN] != 0;

			// Settings
			retValue.StationNameEditable = settings.isSettingLocked[LockedSettings.lockFirst] == 0
				&& retValue.HostsettingsWrite;
			retValue.PasswordEditable = settings.isSettingLocked[LockedSettings.lockPassword] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.BeepOnConnectEditable = settings.isSettingLocked[LockedSettings.lockBeepOnConnect] == 0
				&& retValue.HostsettingsWrite;
			retValue.BeepEveryEditable = settings.isSettingLocked[LockedSettings.lockBeepEvery] == 0
				&& retValue.HostsettingsWrite;
			retValue.ShowBugPanelEditable = settings.isSettingLocked[LockedSettings.lockShowBugPanel] == 0 && retValue.HostsettingsWrite;
			retValue.WatermarksEditable = settings.isSettingLocked[LockedSettings.lockHostConsoleWatermark] == 0 && retValue.HostsettingsWrite;
			retValue.IdleAppearanceEditable = settings.isSettingLocked[LockedSettings.lockIdleAppearance] == 0
				&& retValue.HostsettingsWrite;
			retValue.ConnectedAppearanceEditable = settings.isSettingLocked[LockedSettings.lockConnectedAppearance] ==
				0 && retValue.HostsettingsWrite;
			retValue.AccessEditable = settings.isSettingLocked[LockedSettings.lockAccess] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.AccessTimesEditable = settings.isSettingLocked[LockedSettings.lockAccessTimes] == 0
				&& retValue.HostsettingsWriteAccess;

			retValue.HostServicesEditable = settings.isSettingLocked[LockedSettings.lockHostServicesEnabled] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.PermissionEditable = settings.isSettingLocked[LockedSettings.lockPermission] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.GrantTimeEditable = settings.isSettingLocked[LockedSettings.lockGrantTime] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.RequestTimeEditable = settings.isSettingLocked[LockedSettings.lockRequestTime] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.KeySuppressionEditable = settings.isSettingLocked[LockedSettings.lockKeySuppression] == 0
				&& retValue.HostsettingsWrite;
			retValue.ScreenBlankingEditable = settings.isSettingLocked[LockedSettings.lockScreenBlanking] == 0
				&& retValue.HostsettingsWrite;
			retValue.RebootEditable = settings.isSettingLocked[LockedSettings.lockReboot] == 0
				&& retValue.HostsettingsWrite;
			retValue.NormalizePerformanceEditable = settings.isSettingLocked[LockedSettings.lockNormalizePerformance] == 0
				&& retValue.HostsettingsWrite;
			retValue.SettingsSecurityEditable = settings.isSettingLocked[LockedSettings.lockSettingsSecurity] == 0
				&& retValue.HostsettingsWritePermissions;
			retValue.AllowRemoteAdminEditable = settings.isSettingLocked[LockedSettings.lockAllowRemoteAdmin] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.ConfigByGatewayEditable = settings.isSettingLocked[LockedSettings.lockConfigByGateway] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.ConnectByGatewayEditable = settings.isSettingLocked[LockedSettings.lockConnectByGateway] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.AccessControlPanelEditable = settings.isSettingLocked[LockedSettings.lockAccessControlPanel] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.LicensesEditable = settings.isSettingLocked[LockedSettings.lockLicenses] == 0
				&& retValue.HostsettingsWriteLicenses;
			retValue.LogoutOnDisconnectEditable = settings.isSettingLocked[LockedSettings.lockLogoutOnDisconnect] == 0
				&& retValue.HostsettingsWrite;
			retValue.AdminPasswordEditable = settings.isSettingLocked[LockedSettings.lockAdminPassword] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.AdminPasswordRequiredEditable = settings.isSettingLocked[LockedSettings.lockAdminPasswordRequired] ==
				0 && retValue.HostsettingsWriteAccess;
			retValue.UseWindowsSecurityEditable = settings.isSettingLocked[LockedSettings.lockUseWindowsSecurity] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.SecurityProxyEditable = settings.isSettingLocked[LockedSettings.lockSecurityProxy] == 0
				&& retValue.HostsettingsWriteAccess;
			// Protocol editing is also refused in template mode, which is why GetHostSettings
			// drops the permission cache when the mode changes.
			retValue.ProtocolsEditable = settings.isSettingLocked[LockedSettings.lockProtocols] == 0
				&& retValue.HostsettingsWrite
				&& !m_IsTSTemplateMode;
			retValue.GatewayConfigsEditable = settings.isSettingLocked[LockedSettings.lockGatewayConfigs] == 0
				&& retValue.HostsettingsWriteGatewayConfigs;
			retValue.ServiceSecurityEditable = settings.isSettingLocked[LockedSettings.lockServiceSecurity] == 0
				&& retValue.HostserviceWritePermissions;
			retValue.AdminSecurityEditable = settings.isSettingLocked[LockedSettings.lockAdminSecurity] == 0
				&& retValue.HostadminWritePermissions;
			retValue.EmergencyPasswordEditable = settings.isSettingLocked[LockedSettings.lockEmergencyPassword] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.UseEncryptionEditable = settings.isSettingLocked[LockedSettings.lockUseEncryption] == 0
				&& retValue.HostsettingsWrite;
			retValue.LockWorkstationOnDisconnectEditable =
				settings.isSettingLocked[LockedSettings.lockLockWorkstationOnDisconnect] == 0
				&& retValue.HostsettingsWrite;
			retValue.VisualEffectsEditable = settings.isSettingLocked[LockedSettings.lockVisualEffects] == 0
				&& retValue.HostsettingsWrite;
			retValue.ManageVisualEffectsEditable = settings.isSettingLocked[LockedSettings.lockManageVisualEffects] == 0
				&& retValue.HostsettingsWrite;
			retValue.PreferredCiphersEditable = settings.isSettingLocked[LockedSettings.lockPreferredCiphers] == 0
				&& retValue.HostsettingsWrite;
			retValue.LockWorkstationOnDefaultEditable =
				settings.isSettingLocked[LockedSettings.lockLockWorkstationOnDefault] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.SensitiveToLockScreenEditable = settings.isSettingLocked[LockedSettings.lockSensitiveToLockScreen] == 0
				&& retValue.HostsettingsWriteAccess;
			retValue.HostNotificationsEditable = settings.isSettingLocked[LockedSettings.lockHostNotifications] == 0
				&& retValue.HostsettingsWrite;
			retValue.PreferUserModeEditable = settings.isSettingLocked[LockedSettings.lockPreferUserMode] == 0
				&& retValue.HostsettingsWrite;
			retValue.UserModeProfilesEditable = settings.isSettingLocked[LockedSettings.lockUserModeProfiles] == 0
				&& retValue.HostsettingsWrite;
			retValue.ExtensionTagsEditable = settings.isSettingLocked[LockedSettings.lockExtensionTags] == 0
				&& retValue.HostsettingsReadWriteExtensionTags;
			retValue.AllowKernelModeEditable = settings.isSettingLocked[LockedSettings.lockAllowKernelMode] == 0
				&& retValue.HostsettingsWrite;
			retValue.AttachAtStartupEditable = settings.isSettingLocked[LockedSettings.lockAttachAtStartup] == 0
				&& retValue.HostsettingsWrite;
			retValue.CitrixDesktopOnlyEditable = settings.isSettingLocked[LockedSettings.lockCitrixDesktopOnly] == 0
				&& retValue.HostsettingsWrite;
			retValue.KernelWaitTimeoutEditable = settings.isSettingLocked[LockedSettings.lockKernelWaitTimeout] == 0
				&& retValue.HostsettingsWrite;
			retValue.KernelRingBufferSizeEditable = settings.isSettingLocked[LockedSettings.lockKernelRingBufferSize] == 0
				&& retValue.HostsettingsWrite;
			retValue.TSSettingsEditable = settings.isSettingLocked[LockedSettings.lockTSSettings] == 0
				&& retValue.HostsettingsTSRead;
			retValue.TSUsersEditable = settings.isSettingLocked[LockedSettings.lockTSUsers] == 0
				&& retValue.TSUsersReadPermissions;
			// Any one of the three read-permission rights sets HostReadAnyPermissions. That flag,
			// or an admin or service write right, sets SetSecurityPermissions.
			retValue.HostReadAnyPermissions = retValue.HostsettingsReadPermissions
				|| retValue.HostserviceReadPermissions || retValue.HostadminReadPermissions;
			retValue.SetSecurityPermissions = retValue.HostReadAnyPermissions
				|| retValue.HostadminWritePermissions
				|| retValue.HostserviceWritePermissions || retValue.HostadminWritePermissions;

			return retValue;
		}

		/// <summary>
		/// Copies one SDK gateway config into the model object and marks it unchanged. It reads
		/// m_ProxyHostPermission directly, so the permission cache must already be filled; both
		/// callers get there through ReadHostPermission. The network address and the was-control
		/// flag are read defensively: a failure leaves an empty address or a null flag instead of
		/// aborting.
		/// </summary>
		private void SetGatewayConfigProperties(GatewayConfig cfg, IProxyGatewayConfig gatewayConfig, string locale, 
			string dateTimeFormat, string timeFormat, bool gatewayConfigEditable)
		{
			cfg.DateTimeFormat = dateTimeFormat;
			cfg.TimeFormat = timeFormat;
			cfg.SupportNoUDP = m_ProxyHostPermission.SupportNoUDP;
			cfg.SupportTLSSecurityModel = m_ProxyHostPermission.SupportTLSSecurityModel;
			cfg.GatewayConfigsEditable = gatewayConfigEditable;
			try
			{
				cfg.GatewayNetworkAddress = gatewayConfig.gatewayNetworkAddress;
			}
			catch (Exception)
			{
				cfg.GatewayNetworkAddress = string.Empty;
			}
			cfg.GatewayLastStatus = gatewayConfig.gatewayLastStatus;
			cfg.GatewayLastStatusStr = string.Empty;
			cfg.GatewayStationSpecifier = gatewayConfig.gatewayStationSpecifier;
			cfg.IsTSTemplateMode = m_IsTSTemplateMode;
			cfg.GatewayDisplayName = gatewayConfig.gatewayDisplayName;
			cfg.GatewayAuthenticatedIdentity = gatewayConfig.gatewayAuthenticatedIdentity;
			cfg.GatewayControlMode = gatewayConfig.gatewayControlMode;
			cfg.GatewayGUID = gatewayConfig.gatewayGUID;
			cfg.GatewayIsConnectionActive = gatewayConfig.gatewayIsConnectionActive;
			cfg.GatewayIsControlConnection = gatewayConfig.gatewayIsControlConnection;
			cfg.GatewayIsDuplicate = gatewayConfig.gatewayIsDuplicate;
			cfg.GatewayKey = gatewayConfig.gatewayKey;
			cfg.GatewayStatusReportingProtocol = gatewayConfig.gatewayStatusReportingProtocol;
			var gwyConfig2 = (IProxyGatewayConfig2)gatewayConfig;
			cfg.GatewayWasControlConnection = null;
			if (gwyConfig2 != null)
			{
				try
				{
					cfg.GatewayWasControlConnection = gwyConfig2.gatewayWasControlConnection;
				}
				catch (Exception)
				{
				}
			}
			if (!m_IsTSTemplateMode)
			{
				// These haven't been provided in template mode
				cfg.GatewayLastConnect = (DateTime)gatewayConfig.gatewayLastConnect;
				cfg.GatewayLastUpdate = (DateTime)gatewayConfig.gatewayLastUpdate;
				// Status 0 reads "OK", 1 reads "Connection attempt pending", and any other code is
				// looked up through GetProxyErrorInfo. In template mode the string stays empty,
				// and the two dates keep whatever cfg already held.
				cfg.GatewayLastStatusStr = gatewayConfig.gatewayLastStatus == 0 ? "OK" : (gatewayConfig.gatewayLastStatus == 1 ? "Connection attempt pending" : GetProxyErrorInfo(gatewayConfig.gatewayLastStatus));
			}
			cfg.GatewayOrdinal = gatewayConfig.gatewayOrdinal;
			cfg.GatewayProtocol = gatewayConfig.gatewayProtocol;
			cfg.GatewaySecurityModel = gatewayConfig.gatewaySecurityModel;
			cfg.GatewaySharedSecret = gatewayConfig.gatewaySharedSecret;
			// DataState None means the object now mirrors the host, so SetHostSettings skips it
			// until the model marks it changed. The certificate wrapper is rebuilt from the host,
			// or left null when the host holds none.
			cfg.DataState = DataState.None;
			cfg.ProxyCertError = null;

			IProxyCertError cert = gatewayConfig.gatewayCertError;
			if (cert != null)
			{
				cfg.ProxyCertError = new ProxyCertError
				{
					GatewayName = gatewayConfig.gatewayStationSpecifier,
					GatewayKey = gatewayConfig.gatewayKey,
					Locale = locale,
					CertName = cert.cert.name,
					CertData = cert.cert.data,
					CertThumbprint = cert.cert.thumbprint,
					Encoding = cert.cert.encoding,
					CertAction = (int)cert.action,
					CertErrorCode = cert.error,
					CertErrorDescription = GatewayHelper.GetProxyErrorInfo(cert.error),
					CertificateData = m_SettingHelper.GetCertificateData(cert.cert.data, cert)
				};
			}
		}

		/// <summary>
		/// Fills the model's diagnostics from the host, skipping duplicates through the
		/// collection's Contains. If reading fails, whatever was collected before the failure is
		/// still stored, so the result may be empty or partial.
		/// </summary>
		private void SetHostDiagnostics(ref HostSetting hostSettings)
		{
			DiagnoticsItemCollection diagnosticsItemCollection = new DiagnoticsItemCollection();

			try
			{
				IProxyDiagnostics hostDiagnostics = m_ProxyHA.getHostDiagnostics();
				DiagnoticsItem diagnosticsItem = null;

                foreach (IProxyDiagnostic diagnostic in hostDiagnostics)
				{
					// The timestamp is unboxed straight to DateTime; a failure here lands in the
					// catch below like any other read error.
					diagnosticsItem = new DiagnoticsItem{ Key = diagnostic.key, Timestamp = (DateTime)diagnostic.timestamp, Value = diagnostic.value };
					if (!diagnosticsItemCollection.Contains(diagnosticsItem))
					{
						diagnosticsItemCollection.Add(diagnosticsItem);
					}
				}
			}
			catch (Exception ex)
			{
				// We're actually not interested in "Do not have permission to view Host Diagnostics settings."
				// It's an old Host so, just bypass, but log for piece of mind
				// -2147168668 = 0x80040101 = siAccessViolation
				if (ex.HResult != int.Parse("80040101", System.Globalization.NumberStyles.HexNumber))
				{
					Proxy.Log.LogManager.PrxLog.WriteWarning("Error occured while reading Host Diagnostics.");
					Proxy.Log.LogManager.PrxLog.WriteException(ex);
				}
			}

			hostSettings.HostDiagnoticsItem.Value = diagnosticsItemCollection;
		}

		/// <summary>
		/// Looks up the message text for a code and falls back to "Unknown error" if the lookup
		/// throws. The int is reinterpreted as unsigned, so -1 is looked up as 4294967295.
		/// </summary>
		public string GetProxyErrorInfo(int code)
		{
			string retMessage = "Unknown error";
			try
			{
				var log = new ProxyErrorInfo();
				retMessage = log.MessageForID((uint)code);
				//retmessage removes \r\n from message, so that validation doesnt fail for few tests for error codes
				retMessage = retMessage.Replace("\r\n", " ");
			}
			catch (Exception) { }
			return retMessage;
			}

		#endregion
	}
}
