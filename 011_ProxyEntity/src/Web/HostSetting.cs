/*
 * Holds a host's settings as typed setting items and turns them into grouped, localized rows for
 * display, with the host's permission flags deciding which rows appear and which can be edited.
 * The four-argument constructor stores the browser locale and a ProxyHostPermission set, and the
 * setting items are then assigned through the property setters. DisplaySettings calls
 * PopulateDisplaySettrigs once, caches the dictionary from HostSettingGroup to
 * SettingItemCollection, and keeps it until ClearDisplay drops it. Each group is built only when
 * its permission and support flags allow it, and most groups also need a valid license or the
 * no-license flag. Static lazy tables map pairs of integers for image quality and capture
 * frequency in both directions, and ProtocolItems builds a cached protocol list from the same
 * flags.
 */
using System;
using System.Collections.Generic;
using Proxy.Common.Enums;
using Proxy.Common.Extensions;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using Proxy.Entity.Gateway;
using Proxy.Entity.Security;

namespace Proxy.Entity.Web
{
	/// <summary>
	/// Localized text goes through LocalizeManager.Localize with browserLocale. ProtocolItems,
	/// DisplaySettings and the permission-based getters read m_ProxyHostPermission directly, so
	/// they need an instance built with the four-argument constructor.
	/// </summary>
	public class HostSetting : ProxyWebBase
	{
		/// <summary>
		/// DateTimeFormat
		/// </summary>
		public string DateTimeFormat { get; private set; }
		/// <summary>
		/// TimeFormat
		/// </summary>
		public string TimeFormat { get; private set; }

		/// <summary>
		/// Cache behind DisplaySettings. Null means the groups have not been built yet or were
		/// dropped by ClearDisplay.
		/// </summary>
		private Dictionary<HostSettingGroup, SettingItemCollection> displaySettings;

		/// <summary>
		/// Builds the grouped rows on first read and returns the same dictionary on every later
		/// read. Changes to setting properties after that first read do not show until ClearDisplay
		/// is called. The rows reflect the permission flags and property values present at the
		/// moment of the build.
		/// </summary>
		public Dictionary<HostSettingGroup, SettingItemCollection> DisplaySettings
		{
			get
			{
				if (displaySettings == null)
				{
					displaySettings = this.PopulateDisplaySettrigs();
				}
				return displaySettings;
			}
		}

		/// <summary>
		/// Drops the cached groups so the next DisplaySettings read rebuilds them from the current
		/// property values. ProtocolItems keeps its own cache in _ddlValues, and this method does
		/// not reset it.
		/// </summary>
		public void ClearDisplay()
		{
			displaySettings = null;
		}

		/// <summary>
		/// Leaves browserLocale and m_ProxyHostPermission null, and only the other constructor ever
		/// assigns them. Members that localize text or read permissions therefore cannot be used on
		/// an instance made this way.
		/// </summary>
		public HostSetting()
		{
		}

		/// <summary>
		/// Locale passed to every LocalizeString call in this class. It is set only by the
		/// four-argument constructor and cannot be changed afterwards.
		/// </summary>
		private string browserLocale;
		/// <summary>
		/// Permission and support flags that decide which groups, rows and protocol choices appear
		/// and whether rows are editable. HostPermission exposes this same object read-only.
		/// </summary>
		private ProxyHostPermission m_ProxyHostPermission;

		/// <summary>
		/// DateTimeFormat is used later to format diagnostics timestamps. The setting item
		/// properties must be assigned before DisplaySettings is first read, because many of them
		/// are dereferenced while the groups are built.
		/// </summary>
		public HostSetting(string locale, ProxyHostPermission hostPermissions, string dateTimeFormat, string timeFormat)
			: base()
		{
			this.browserLocale = locale;
			this.m_ProxyHostPermission = hostPermissions;
			this.DateTimeFormat = dateTimeFormat;
			TimeFormat = timeFormat;
		}

		public ProxyHostPermission HostPermission
		{
			get
			{
				return m_ProxyHostPermission;
			}
		}

		/// <summary>
		/// Static, so one table is shared by every instance and built on first access to
		/// ImageQualityTransform.
		/// </summary>
		private static Dictionary<int, int> imageQualityTransform;
		
		public static Dictionary<int, int> ImageQualityTransform
		{
			get
			{
				// Keys run from 6 to 24 in steps of 3 and map to 25, 38, 50, 63, 75, 88 and 100;
				// ImageQualityDisplay holds the same pairs reversed. Reading an unlisted key such
				// as 7 with the indexer throws KeyNotFoundException, so unchecked input needs
				// TryGetValue or ContainsKey.
				if (imageQualityTransform == null)
				{
					imageQualityTransform = new Dictionary<int, int>();
					imageQualityTransform.Add(6, 25);
					imageQualityTransform.Add(9, 38);
					imageQualityTransform.Add(12, 50);
					imageQualityTransform.Add(15, 63);
					imageQualityTransform.Add(18, 75);
					imageQualityTransform.Add(21, 88);
					imageQualityTransform.Add(24, 100);
				}
				return imageQualityTransform;
			}
		}

		private static Dictionary<int, int> imageQualityTransformH264;
		/// <summary>
		///  Returns the dictionary to convert the UI values (shown and returned to client) into the real values the Host stores and returns (amount output by ProFX encoder to the host)
		/// </summary>
		public static Dictionary<int, int> ImageQualityTransformH264
		{
			get
			{
				// Ten pairs whose keys run from 600 to 4200 in steps of 400 and whose values run
				// from 10 to 100 in steps of 10, so key equals 200 plus 40 times value. For
				// example, 2200 gives 50, and 200 + 40 × 50 = 2200. ImageQualityDisplayH264 is the
				// exact inverse.
				if (imageQualityTransformH264 == null)
				{
					imageQualityTransformH264 = new Dictionary<int, int>();
					imageQualityTransformH264.Add(600,10);
					imageQualityTransformH264.Add(1000,20);
					imageQualityTransformH264.Add(1400,30);
					imageQualityTransformH264.Add(1800,40);
					imageQualityTransformH264.Add(2200,50);
					imageQualityTransformH264.Add(2600,60);
					imageQualityTransformH264.Add(3000,70);
					imageQualityTransformH264.Add(3400,80);
					imageQualityTransformH264.Add(3800,90);
					imageQualityTransformH264.Add(4200,100);
				}
				return imageQualityTransformH264;
			}
		}

		private static Dictionary<int, int> imageQualityDisplay;

		/// <summary>
		///  Returns the dictionary to convert the UI values (shown and returned to client) into the real values the Host stores and returns (amount)
		/// </summary>
		public static Dictionary<int, int> ImageQualityDisplay
		{
			get
			{
				// Inverse of ImageQualityTransform: 25 gives 6 and 100 gives 24. Values between
				// the listed ones, such as 60, are not keys, so an input must be one of the seven
				// listed values before lookup.
				if (imageQualityDisplay == null)
				{
					imageQualityDisplay = new Dictionary<int, int>();
					imageQualityDisplay.Add(25, 6);
					imageQualityDisplay.Add(38, 9);
					imageQualityDisplay.Add(50, 12);
					imageQualityDisplay.Add(63, 15);
					imageQualityDisplay.Add(75, 18);
					imageQualityDisplay.Add(88, 21);
					imageQualityDisplay.Add(100,24);
				}
				return imageQualityDisplay;
			}
		}

		private static Dictionary<int, int> imageQualityDisplayH264;
		/// <summary>
		/// Returns the dictionary to convert the real values the Host stores and returns (ProFX-encoder value) into the UI values (shown and returned to client)
		/// </summary>
		public static Dictionary<int, int> ImageQualityDisplayH264
		{
			get
			{
				// Inverse of ImageQualityTransformH264: 10 gives 600 and 70 gives 3000. Only
				// multiples of 10 from 10 to 100 are keys, and anything else throws on an indexer
				// lookup.
				if (imageQualityDisplayH264 == null)
				{
					imageQualityDisplayH264 = new Dictionary<int, int>();
					imageQualityDisplayH264.Add(10 ,600);
					imageQualityDisplayH264.Add(20 ,1000);
					imageQualityDisplayH264.Add(30 ,1400);
					imageQualityDisplayH264.Add(40 ,1800);
					imageQualityDisplayH264.Add(50 ,2200);
					imageQualityDisplayH264.Add(60 ,2600);
					imageQualityDisplayH264.Add(70 ,3000);
					imageQualityDisplayH264.Add(80 ,3400);
					imageQualityDisplayH264.Add(90 ,3800);
					imageQualityDisplayH264.Add(100, 4200);
				}
				return imageQualityDisplayH264;
			}
		}

		private static Dictionary<int, int> captureFrequencyDisplayH264;
		/// <summary>
		/// Returns the dictionary to convert the real values the Host stores  (frequency) into the UI values (shown and returned to client)
		/// </summary>
		public static Dictionary<int, int> CaptureFrequencyDisplayH264
		{
			get
			{
				// Two entries only, 5 to 30 and 10 to 60, the reverse of
				// CaptureFrequencyTransformH264. Any other key is absent.
				if (captureFrequencyDisplayH264 == null)
				{
					captureFrequencyDisplayH264 = new Dictionary<int, int>();
					captureFrequencyDisplayH264.Add(5,30);
					captureFrequencyDisplayH264.Add(10,60);
				}
				return captureFrequencyDisplayH264;
			}
		}

		private static Dictionary<int, int> captureFrequencyTransformH264;
		/// <summary>
		///  Returns the dictionary to convert the UI values (shown and returned to client) into the real values the Host stores  (frequency)
		/// </summary>
		public static Dictionary<int, int> CaptureFrequencyTransformH264
		{
			get
			{
				// Reverse of CaptureFrequencyDisplayH264: 30 gives 5 and 60 gives 10. One table's
				// outputs are the other's inputs, so the pairs must be changed in both tables
				// together.
				if (captureFrequencyTransformH264 == null)
				{
					captureFrequencyTransformH264 = new Dictionary<int, int>();
					captureFrequencyTransformH264.Add(30,5);
					captureFrequencyTransformH264.Add(60,10);
				}
				return captureFrequencyTransformH264;
			}
		}

		/// <summary>
		///  The string to at the top of the grid in the MyHost preference window.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The Farm ID used to identify the session in Farm Manager (Multihead)
		/// </summary>
		public int TSSessionId { get; set; }

		/// <summary>
		/// Describes whether the host is from the Host Service, the Terminal server Services or the Host on Demand.
		/// </summary>
		public int Transience { get; set; }

		/// <summary>
		/// Gates the TSUsers group in PopulateDisplaySettrigs, on top of that group's license and
		/// permission checks.
		/// </summary>
		public bool IsTSSettingSupported { get; set; }

		/// <summary>
		/// When true, PopulateDisplaySettrigs leaves out the Status group, the advanced kernel-mode
		/// rows, the Licenses group and the Information group.
		/// </summary>
		public bool IsTSTemplateMode { get; set; }

		/// <summary>
		/// Gates the Diagnostics group and the kernel-mode wait and buffer rows. In the Tags group
		/// it also decides whether EditPermission is a bool or null.
		/// </summary>
		public bool IsHostSettingsModeAdvanced { get; set; }

		/// <summary>
		/// Adds the file-transfer notification row to the General group, but only when host
		/// notifications are also supported.
		/// </summary>
		public bool FileTransferCapabilityEnabled { get; set; }

		#region Setting Items

		/// <summary>
		/// Cache behind ProtocolItems. It is built once from the permission flags and is not reset
		/// by ClearDisplay.
		/// </summary>
		private SortListItemCollection _ddlValues;

		/// <summary>
		/// Builds the protocol choices in a fixed order: IPX, UDP/IP, TCP/IP, SSL, then WS and WSS.
		/// TCP/IP and SSL are always present, and the others depend on flags. With IPX dropped, UDP
		/// allowed and web sockets supported, the list is UDP/IP, TCP/IP, SSL, WS, WSS. The UDP/IP
		/// entry carries the Value "IP", not "UDP".
		/// </summary>
		public SortListItemCollection ProtocolItems
		{
			get
			{
				if (_ddlValues == null)
				{
					SortListItemCollection sortItemColl = new SortListItemCollection();
					// Negated flag: IPX is listed unless the host reports that it has dropped IPX.
					if (!m_ProxyHostPermission.SupportDropProtocolIPX)
                    {
						sortItemColl.Add(new SortListItem { Text = "IPX", Value = "IPX" });
					}
					// Also negated: UDP/IP appears unless SupportNoUDP is set.
					if (!m_ProxyHostPermission.SupportNoUDP)
					{
						sortItemColl.Add(new SortListItem { Text = "UDP/IP", Value = "IP" });
					}
					sortItemColl.Add(new SortListItem { Text = "TCP/IP", Value = "TCP" });
					sortItemColl.Add(new SortListItem { Text = "SSL", Value = "SSL" });
					if(m_ProxyHostPermission.SupportWebSocketProtocols)
					{
						sortItemColl.Add(new SortListItem { Text = "WS", Value = "WS" });
						sortItemColl.Add(new SortListItem { Text = "WSS", Value = "WSS" });
					}
					// Assigned only after every item has been added, so the cached list is always
					// complete.
					this._ddlValues = sortItemColl;
				}
				return _ddlValues;
			}
		}

		public HostStringSettingItem ConnectedName { get; set; }
		/// <summary>
		/// May be null; the Status group checks for null and for an empty Value before it adds a
		/// PIN row.
		/// </summary>
		public HostStringSettingItem HostPIN { get; set; }
		
		public HostStringSettingItem StationName { get; set; }
		/// <summary>
		/// Shown only when its Value is non-empty. StationName itself always gets a row in the
		/// General group, so it must be set.
		/// </summary>
		public HostStringSettingItem StationNameEvaluated { get; set; }
		public WindowAppearanceSettingItem IdleAppearance { get; set; }
		public WindowAppearanceSettingItem ConnectedAppearance { get; set; }
		public HostBoolSettingItem BeepOnConnect { get; set; }
		/// <summary>
		/// When BeepEvery is true, the General group shows BeepInterval followed by " seconds".
		/// When it is false, the row shows the localized IDS_NO text and BeepInterval is not read.
		/// </summary>
		public HostBoolSettingItem BeepEvery { get; set; }
		public HostNotificationsSettingItem HostNotifications { get; set; }
		public HostBoolSettingItem ShowBugPanel { get; set; }
		public HostBoolSettingItem WatermarkMonitors { get; set; }
		public HostBoolSettingItem WatermarkConnections { get; set; }
		public HostWatermarkSizeSettingItem WatermarkSize { get; set; }
		public HostWatermarkLocationSettingItem WatermarkLocation { get; set; }

		public HostIntSettingItem BeepInterval { get; set; }
		public bool ViewGeneralPermission { get; set; }
		public bool EditGeneralPermission { get; set; }
		public HostBoolSettingItem UseWindowsSecurity { get; set; }
		public HostBoolSettingItem IsPasswordSet { get; set; }
		public HostBoolSettingItem IsAdminPasswordSet { get; set; }
		public RequireAdminPaswordSettingItem RequireAdminPasword { get; set; }
		public HostBoolSettingItem AllowRemoteAdmin { get; set; }
		public HostSecureStringSettingItem SimplePassword { get; set; }
		public HostSecureStringSettingItem AdminPassword { get; set; }
		public RemoteHostSecurity RemoteHostSecurity { get; set; }
		public bool RemoteHostSecurityModified { get; set; }
		public TSUsersSecurity TSUsersSecurity { get; set; }
		public bool TSUsersSecurityModified { get; set; }
		public SuppressKeysSettingItem KeySuppression { get; set; }
		public BlankScreenSettingItem BlankScreen { get; set; }
		public HostStringSettingItem BlankScreenMessage { get; set; }
		public HostBlankScreenBackgroundSettingItem BlankScreenBackground { get; set; }
		//Disconnect Action
		public string ActionOnDisconnectDisplay
		{
			get
			{
				// Lock is checked before reboot, so if both flags are true the display says lock.
				// Logout is checked last and may be null. Lock and reboot items must be non-null.
				if (LockWorkstationOnDisconnect.Value)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_LOCK_ON_DISC", this.browserLocale);
				}
				else if (RebootComputerOnDisconnect.Value)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_REBOOT_ON_DISC", this.browserLocale);
				}
				else if (LogoutOnDisconnect != null && LogoutOnDisconnect.Value)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_LOGOUT_ON_DISC", this.browserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDC_NONE_ON_DISC", this.browserLocale);
				}
			}
		}
		public HostBoolSettingItem LockWorkstationOnDisconnect { get; set; }

        public HostBoolSettingItem SensitiveToLockScreen { get; set; }

		public HostBoolSettingItem RebootComputerOnDisconnect { get; set; }
		public HostBoolSettingItem LogoutOnDisconnect { get; set; }

		// Access
		public HostAccessSettingItem HostAccess { get; set; }
		public PermissionSettingItem HostConnectionPermission { get; set; }
		public byte[] AccessTimesBytes { get; set; }
		/// <summary>
		/// A number of seconds that is passed through TranslateAccessTime when the connection
		/// permission allows granting. RequestTime is used the same way when requests are
		/// permitted.
		/// </summary>
		public HostIntSettingItem GrantTime { get; set; }
		public HostIntSettingItem RequestTime { get; set; }
		public HostBoolSettingItem AccessControlPanel { get; set; }

		public HostBoolSettingItem LockWorkstationOnDefault { get; set; }

		/// <summary>
		/// All HostDiagnostics Items
		/// </summary>
		public HostDiagnoticsItem HostDiagnoticsItem { get; set; }

		public HostServicesEnabledItem HostServicesEnabled { get; set; }
		/// <summary>
		/// Maps LockWorkstationOnDefault to localized Yes or No text, so that item must be set when
		/// this is read. The Access group reads it only when granting or requesting is permitted
		/// and lock-on-disconnect is supported.
		/// </summary>
		public string LockWorkstationOnDefaultDisplay
		{
			get
			{
				if (!LockWorkstationOnDefault.Value)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", this.browserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", this.browserLocale);
				}
			}
		}

        /// <summary>
        /// Same Yes/No mapping for SensitiveToLockScreen. The Access group reads it only when
        /// HostPermission.SupportSensitiveToLockScreen is true.
        /// </summary>
        public string SensitiveToLockScreenDisplay
        {
            get
            {
                if (!SensitiveToLockScreen.Value)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", this.browserLocale);
                }
                else
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", this.browserLocale);
                }
            }
        }

        /// <summary>
        /// Turns a count of seconds into English text that is not passed through LocalizeString.
        /// Examples: 45 gives "45 seconds", 60 gives "1 minute", 150 gives "2 minutes" because
        /// integer division drops the 30-second remainder, and 0 gives "Unlimited".
        /// </summary>
        private string TranslateAccessTime(int val)
		{
			// Default for values no branch matches: 1 to 9 and any negative number all return "10
			// seconds".
			string time = "10 seconds";
			try
			{
				// Any value from 10 to 59 is shown as given, in seconds.
				if (val >= 10 && val < 60)
				{
					time = val.ToString() + " seconds";
				}
				else if (val == 60)
				{
					time = "1 minute";
				}
				else if (val > 60)
				{
					// Integer division truncates, so every value from 120 to 179 shows as 2
					// minutes.
					time = (val / 60).ToString() + " minutes";
				}
				else if (val == 0)
				{
					// Zero fails all three range checks above, so testing it last does not change
					// the result.
					time = "Unlimited";
				}
			}
			catch (System.Exception)
			{
			}
			return time;
		}

		public ManageVisualEffectsSettingItem ManageVisualEffects { get; set; }
		public VisualEffectsFlagsSettingItem VisualEffects { get; set; }

		public HostProtocolSettingItem UDPProtocol { get; set; }
		public HostProtocolSettingItem TCPProtocol { get; set; }
		public HostProtocolSettingItem IPXProtocol { get; set; }

		public bool ViewProtocolPermission { get; set; }
		public bool EditProtocolPermission { get; set; }
		public bool HasCertificate { get; set; }
		/// <summary>
		/// Returns the HTML attribute fragment disabled="disabled" when there is no certificate,
		/// and an empty string otherwise.
		/// </summary>
		public string CertificateLinkClass
		{
			get
			{
				if (!HasCertificate)
				{
					return "disabled=\"disabled\"";
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public GatewayStats CertificateData { get; set; }
		public EncryptionSettingItem UseEncryption { get; set; }
		public HostStringSettingItem WorkstationID { get; set; }

		public GatewayConfigsItem GatewayConfigs { get; set; }
		public HostBoolSettingItem ConnectByGatewayOnly { get; set; }
		public HostBoolSettingItem ConfigByGatewayOnly { get; set; }

		public HostBoolSettingItem NormalizePerformance { get; set; }
		public HostBoolSettingItem PreferUserMode { get; set; }
		public HostProfileSettingItem CurrentUserModeProfile { get; set; }
		public HostUserModeProfileCollection UserModeProfiles { get; set; }
		public HostBoolSettingItem AllowKernelMode { get; set; }
		public HostBoolSettingItem AttachAtStartup { get; set; }
		public HostIntSettingItem KernelmodeWaitTimeoutMS { get; set; }
		public HostIntSettingItem KernelmodeRingBufferSizeKB { get; set; }
		public HostBoolSettingItem CitrixDesktopOnly { get; set; }
		public int CitrixLicenseCount { get; set; }
		public ExtensionTagsItem ExtensionTags { get; set; }
		public HostLicenseItem HostLicenses { get; set; }
		public HostStringSettingItem HostVersion { get; set; }

		#endregion

		/// <summary>
		/// Builds the groups in a fixed sequence: Status, General, Security, Options, Access,
		/// Effects, Protocols, Gateways, Screen, TSUsers, Diagnostics, Tags, Licenses, Information.
		/// Each group gets a new SettingItemCollection, a letter prefix, a GroupId, a name and one
		/// edit flag shared by all its rows. Every row uses SettingType 2. A group that fails its
		/// checks is absent from the result, so readers should use ContainsKey or TryGetValue
		/// rather than the indexer.
		/// </summary>
		private Dictionary<HostSettingGroup, SettingItemCollection> PopulateDisplaySettrigs()
		{
			// Held in a local because almost every row needs a localized label.
			Localize localize = LocalizeManager.Localize;
			string groupCode;
			string groupPrefix;
			// Localized edit label, used as the Text of most rows. The Status connection rows and
			// the Information rows leave Text empty, and the license rows use a fixed label
			// instead.
			string localizeEdit = localize.LocalizeString("IDS_ACTION_EDIT", this.browserLocale);
			// Nullable so that some groups can pass null instead of true or false: Diagnostics,
			// Information, and Tags outside advanced mode. Each group sets this before adding
			// rows, and Status sets it inside each branch.
			bool? canEditSetting = false;
			// Transience 2, 5 or 6 sets this flag. It removes edit rights in the Security, TSUsers
			// and Licenses groups and chooses the version label in Information.
			bool isHostOnDemand = Transience == 2 || Transience == 5 || Transience == 6;

			// Each HostSettingGroup key is added at most once, because each block runs once. A
			// repeated key would make Dictionary.Add throw ArgumentException.
			Dictionary<HostSettingGroup, SettingItemCollection> retval =
				new Dictionary<HostSettingGroup, SettingItemCollection>();

			// Status
			if (m_ProxyHostPermission.HostadminReadHostStatus ||
				m_ProxyHostPermission.HostadminTerminateConnection)
			{
				// Status needs host-status read rights or terminate-connection rights, then the
				// license check. It is also skipped in TS template mode.
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					if (!this.IsTSTemplateMode)
					{
						SettingItemCollection settingItemCollection = new SettingItemCollection();
						groupPrefix = "A";
						groupCode = "Status";
						if (m_ProxyHostPermission.HostadminReadHostStatus &&
							(ConnectedName.Value.Equals("-1")))
						{
							canEditSetting = false;
							settingItemCollection.Add(new SettingItem
							{
								Description = "Connected to",
								Text = string.Empty,
								EditPermission = canEditSetting,
								SettingValue = "<none>",
								GroupId = 0,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						else
						{
							// From here on, canEditSetting follows terminate rights and also
							// applies to the PIN and workstation rows below. For example,
							// terminate allowed and read denied gives an editable row showing the
							// localized IDS_PERM_DENIED text, even if ConnectedName is "-1".
							canEditSetting = m_ProxyHostPermission.HostadminTerminateConnection;
							if (m_ProxyHostPermission.HostadminReadHostStatus)
							{
								settingItemCollection.Add(new SettingItem
								{
									Description = "Connected to",
									Text = string.Empty,
									EditPermission = canEditSetting,
									SettingValue = ConnectedName.Value,
									GroupId = 0,
									GroupName = groupCode,
									GroupPrefix = groupPrefix,
									SettingType = 2
								});
							}
							else
							{
								settingItemCollection.Add(new SettingItem
								{
									Description = "Connected to",
									Text = string.Empty,
									EditPermission = canEditSetting,
									SettingValue = localize.LocalizeString("IDS_PERM_DENIED", this.browserLocale),
									GroupId = 0,
									GroupName = groupCode,
									GroupPrefix = groupPrefix,
									SettingType = 2
								});
							}
						}

						// The PIN row appears only when the item exists and its Value is
						// non-empty. It uses the edit flag chosen above, which is false in the
						// "-1" case.
						if (this.HostPIN != null && !String.IsNullOrEmpty(this.HostPIN.Value))
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = "Host Personal Identification Number",
								Text = string.Empty,
								EditPermission = canEditSetting,
								SettingValue = HostPIN.Value,
								GroupId = 0,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}

						// WorkstationID is not null-checked, so it must be set whenever this group
						// is built.
						if (!String.IsNullOrEmpty(WorkstationID.Value))
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = "Host workstation ID",
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = WorkstationID.Value,
								GroupId = 0,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}

						// Added even when the collection holds only the connection row.
						retval.Add(HostSettingGroup.Status, settingItemCollection);
					}
				}
			}

			// General
			if (m_ProxyHostPermission.HostsettingsRead)
			{
				// General needs settings-read rights and the license check. Every row in it is
				// editable only with HostsettingsWrite.
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					SettingItemCollection settingItemCollection = new SettingItemCollection();
					groupPrefix = "B";
					groupCode = localize.LocalizeString("IDS_GENERAL", this.browserLocale);
					canEditSetting = m_ProxyHostPermission.HostsettingsWrite;

					//Command Station
					settingItemCollection.Add(new SettingItem
					{
						Description = localize.LocalizeString("IDS_STATION_NAME", this.browserLocale),
						Text = localizeEdit,
						EditPermission = canEditSetting,
						SettingValue = StationName.Value,
						GroupId = 1,
						GroupName = groupCode,
						GroupPrefix = groupPrefix,
						SettingType = 2
					});
					// The evaluated station name row appears only for a non-empty value, and
					// always after the configured name row.
					if (!String.IsNullOrEmpty(StationNameEvaluated.Value))
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDS_STATION_NAME_EVALUATED", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = StationNameEvaluated.Value,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}

					// Appearance
					if (!m_ProxyHostPermission.SupportNoAppearance)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_NOCONN_DISPLAY", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = IdleAppearance.DisplayValue,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
                        settingItemCollection.Add(new SettingItem
                        {
                            Description = localize.LocalizeString("IDC_CONN_DISPLAY", this.browserLocale),
                            Text = localizeEdit,
                            EditPermission = canEditSetting,
                            SettingValue = ConnectedAppearance.DisplayValue,
                            GroupId = 1,
                            GroupName = groupCode,
                            GroupPrefix = groupPrefix,
                            SettingType = 2
                        });
					}

					// Beep
					if (!m_ProxyHostPermission.SupportNoBeep)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_CONNECTBEEP", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = BeepOnConnect.DisplayValue,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						// The interval is not localized: with BeepEvery true and BeepInterval 30,
						// the value is "30 seconds".
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_BEEP", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = BeepEvery.Value ? BeepInterval.Value.ToString() + " seconds" : Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_NO", this.browserLocale),
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}

					// Notifications
					if (m_ProxyHostPermission.SupportHostNotifications)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_CONNECTNOTIFY", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostNotifications.ConnectDisconnectDisplay,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						// The file-transfer notification row needs both host-notification support
						// and FileTransferCapabilityEnabled.
						if (FileTransferCapabilityEnabled)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_NOTIFYFILETRANSFER", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = HostNotifications.FileTransferOperationsDisplay,
								GroupId = 1,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
					}
					// The active-users row depends on its own flag but still reads
					// HostNotifications. That item must therefore be set when
					// SupportHostActiveUsers is true, even if host notifications are not
					// supported.
					if (m_ProxyHostPermission.SupportHostActiveUsers)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SHOWACTIVEUSERS", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostNotifications.ShowActiveUsersAtConnectDisplay,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}

					// ShowBugPanel
					if (m_ProxyHostPermission.SupportShowBugPanel)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SHOWBUGPANEL", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = ShowBugPanel.DisplayValue,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}

					// Watermarks
					if (m_ProxyHostPermission.SupportWatermarks)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_WATERMARKMONITORS", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = WatermarkMonitors.DisplayValue,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_WATERMARKCONNECTIONS", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = WatermarkConnections.DisplayValue,
							GroupId = 1,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						// The size and location rows need SupportWatermarkSettings on top of
						// SupportWatermarks.
						if (m_ProxyHostPermission.SupportWatermarkSettings)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_WATERMARKSIZE", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = WatermarkSize.DisplayValue,
								GroupId = 1,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_WATERMARKLOCATION", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = WatermarkLocation.DisplayValue,
								GroupId = 1,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
					}

					// Added even when every optional flag is off, since the station name row is
					// always present.
					retval.Add(HostSettingGroup.General, settingItemCollection);
				}
			}

			// Security
			if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
				m_ProxyHostPermission.SupportNoLicense)
			{
				// Security checks the license first, then Windows-security support, then whether
				// any one of four read-permission flags is set.
				if (m_ProxyHostPermission.SupportUseWindowsSecurity)
				{
					if (m_ProxyHostPermission.HostsettingsRead ||
						m_ProxyHostPermission.HostserviceReadPermissions ||
						m_ProxyHostPermission.HostsettingsReadPermissions ||
						m_ProxyHostPermission.HostadminReadPermissions)
					{
						SettingItemCollection settingItemCollection = new SettingItemCollection();
						groupPrefix = "C";
						groupCode = "Security";
						// && binds tighter than ||, so this reads as (remote security v9 and
						// read-any) or (Windows security editable and simple password supported).
						// Example: v9 off, editable on and no-simple-password off gives true.
						canEditSetting = m_ProxyHostPermission.SupportRemoteSecurity_v9 &&
										 m_ProxyHostPermission.HostReadAnyPermissions ||
										 (m_ProxyHostPermission.UseWindowsSecurityEditable &&
										  !m_ProxyHostPermission.SupportNoSimplePassword);
						// A non-short-circuit & with a bool? on the left. The left side was just
						// assigned a bool, so this acts as a plain and. With Transience 2, the
						// result is false whatever the line above produced.
						canEditSetting = canEditSetting & !isHostOnDemand;

						// Full rows only with settings-read rights. Holders of only
						// permission-read rights get a single blank row, so the group still
						// appears.
						if (m_ProxyHostPermission.HostsettingsRead)
                        {
							settingItemCollection.Add(new SettingItem
							{
								Description = "Authentication configuration",
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = UseWindowsSecurity.Value ? localize.LocalizeString("IDC_RADIO_WINDOWS_AUTH", this.browserLocale) : localize.LocalizeString("IDC_RADIO_SIMPLE_AUTH", this.browserLocale),
								GroupId = 2,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});

							// RequireDifferent and RequireSameAsConnect are checked independently.
							// Each true flag adds its own administrator password row.
							if (this.RequireAdminPasword.RequireDifferent)
							{
								settingItemCollection.Add(new SettingItem
								{
									Description = "Administrator password",
									Text = localizeEdit,
									EditPermission = canEditSetting,
									SettingValue = localize.LocalizeString("IDC_ADMIN_PASSWORD_DIFFERENT", this.browserLocale),
									GroupId = 2,
									GroupName = groupCode,
									GroupPrefix = groupPrefix,
									SettingType = 2
								});
							}

							if (this.RequireAdminPasword.RequireSameAsConnect)
							{
								settingItemCollection.Add(new SettingItem
								{
									Description = "Administrator password",
									Text = localizeEdit,
									EditPermission = canEditSetting,
									SettingValue = localize.LocalizeString("IDC_ADMIN_PASSWORD_SAME", this.browserLocale),
									GroupId = 2,
									GroupName = groupCode,
									GroupPrefix = groupPrefix,
									SettingType = 2
								});
							}

							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_ALLOW_REMOTE_ADMIN", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.AllowRemoteAdmin.DisplayValue,
								GroupId = 2,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						else
                        {
							settingItemCollection.Add(new SettingItem
							{
								Description = string.Empty,
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = string.Empty,
								GroupId = 2,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						retval.Add(HostSettingGroup.Security, settingItemCollection);
					}
				}
			}

			// Options
			if (m_ProxyHostPermission.HostsettingsRead)
			{
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					SettingItemCollection settingItemCollection;
					// The Options group exists only when at least one of these five flags is set.
					// Screen-blanking support alone does not create it, because the
					// screen-blanking check sits inside this block.
					if (m_ProxyHostPermission.SuppressEnabledSupported ||
						m_ProxyHostPermission.SuppressAlwaysSupported ||
						m_ProxyHostPermission.SupportRebootOnDisconnect ||
						m_ProxyHostPermission.SupportLogoutOnDisconnect ||
						m_ProxyHostPermission.SupportLockWorkstationOnDisconnect)
					{
						settingItemCollection = new SettingItemCollection();
						groupPrefix = "D";
						groupCode = "Options";
						canEditSetting = m_ProxyHostPermission.HostsettingsWrite;

						// CheckBoxes
						if (m_ProxyHostPermission.SupportRebootOnDisconnect ||
							m_ProxyHostPermission.SupportLogoutOnDisconnect ||
							m_ProxyHostPermission.SupportLockWorkstationOnDisconnect)
						{
							// A single row sums up the disconnect action through
							// ActionOnDisconnectDisplay, which needs the lock and reboot items to
							// be set.
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_ONDISC_GROUP_BOX", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = ActionOnDisconnectDisplay,
								GroupId = 3,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}

						// ListView
						if (m_ProxyHostPermission.SuppressEnabledSupported ||
							m_ProxyHostPermission.SuppressAlwaysSupported)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_SUPPRESS_GROUP_BOX", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = KeySuppression.SuppressKeysDisplay,
								GroupId = 3,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}

						// Screen Blanking
						if (m_ProxyHostPermission.SupportPermitScreenBlankingOnConnect ||
							m_ProxyHostPermission.SupportPermitScreenBlankingOnStartup)
						{
							// The screen blanking row reads BlankScreen. The message and
							// background rows also need SupportScreenBlankingSettings.
							settingItemCollection.Add(new SettingItem
							{
								Description = "Screen Blanking",
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = BlankScreen.BlankScreenDisplay,
								GroupId = 3,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});

							if (m_ProxyHostPermission.SupportScreenBlankingSettings)
							{
								settingItemCollection.Add(new SettingItem
								{
									Description = localize.LocalizeString("IDC_BLANKSCREENMESSAGE", this.browserLocale),
									Text = localizeEdit,
									EditPermission = canEditSetting,
									SettingValue = BlankScreenMessage.Value,
									GroupId = 3,
									GroupName = groupCode,
									GroupPrefix = groupPrefix,
									SettingType = 2
								});
								settingItemCollection.Add(new SettingItem
								{
									Description = localize.LocalizeString("IDC_BLANKSCREENBACKGROUND", this.browserLocale),
									Text = localizeEdit,
									EditPermission = canEditSetting,
									SettingValue = BlankScreenBackground.DisplayValue,
									GroupId = 3,
									GroupName = groupCode,
									GroupPrefix = groupPrefix,
									SettingType = 2
								});
							}
						}
						retval.Add(HostSettingGroup.Options, settingItemCollection);
					}

					// Access
					settingItemCollection = new SettingItemCollection();
					// Access is always added within this block, even when it has no rows. Its rows
					// are editable only with HostsettingsWriteAccess, not HostsettingsWrite.
					groupPrefix = "E";
					groupCode = "Access";
					canEditSetting = m_ProxyHostPermission.HostsettingsWriteAccess;
					if (!m_ProxyHostPermission.SupportNoAccess)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_GRPBOX_ACCESS_RESTIONS", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = this.HostAccess.HostAccessDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}
					if (!m_ProxyHostPermission.SupportNoPermissionToConnect)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_GRPBOX_CONNECT_PERM", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = this.HostConnectionPermission.HostPermissionDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}
					// The grant and request checks read HostConnectionPermission without a null
					// check. It must therefore be set even when SupportNoPermissionToConnect hides
					// its own row.
					if (this.HostConnectionPermission.PermitGrant)
					{
						// The grant timeout text comes from TranslateAccessTime; for example, a
						// GrantTime of 0 shows "Unlimited".
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_GRANT_TIMEOUT_PROMPT", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = TranslateAccessTime(this.GrantTime.Value),
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						if (m_ProxyHostPermission.SupportLockWorkstationOnDisconnect)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_LOCKONDEFAULT", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = LockWorkstationOnDefaultDisplay,
								GroupId = 4,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
					}
					// The request timeout follows the same pattern as grant, including the
					// optional lock-on-default row.
					if (this.HostConnectionPermission.PermitRequest)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_REQUEST_TIMEOUT_PROMPT2", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = TranslateAccessTime(this.RequestTime.Value),
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						if (m_ProxyHostPermission.SupportLockWorkstationOnDisconnect)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_LOCKONDEFAULT", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = LockWorkstationOnDefaultDisplay,
								GroupId = 4,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
					}

                    // Reads through the HostPermission property, which returns the same object as
                    // m_ProxyHostPermission.
                    if (HostPermission.SupportSensitiveToLockScreen)
                    {
                        settingItemCollection.Add(new SettingItem
                        {
                            Description = localize.LocalizeString("IDC_SENSITIVETOLOCKSCREEN", this.browserLocale),
                            Text = localizeEdit,
                            EditPermission = canEditSetting,
                            SettingValue = this.SensitiveToLockScreenDisplay,
                            GroupId = 4,
                            GroupName = groupCode,
                            GroupPrefix = groupPrefix,
                            SettingType = 2
                        });
					}

					// Services
					if (m_ProxyHostPermission.SupportHostServicesEnabled)
					{
						// All eight service rows are added together when host services are
						// supported. The speaker and terminal labels are fixed English text rather
						// than localized strings.
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SERVICE_INPUTCONTROL", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledInputControlDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SERVICE_FILETRANSFER", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledFileTransferDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SERVICE_CLIPBOARD", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledClipboardTransferDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SERVICE_REMOTEMGMT", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledRemoteManagementDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SERVICE_REMOTEPRINTING", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledRemotePrintingDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_SERVICE_CHAT", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledChatDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = "Remote Speaker",
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledSpeakerDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = "Remote Terminal",
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = HostServicesEnabled.ServicesEnabledRemoteTerminalDisplay,
							GroupId = 4,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}
					retval.Add(HostSettingGroup.Access, settingItemCollection);

					// Effects
					if (m_ProxyHostPermission.SupportManageVisualEffects)
					{
						// The Effects group needs SupportManageVisualEffects and uses
						// HostsettingsWrite for editing. The mode row comes first, then the
						// visual-effect flag rows from VisualEffects.
						settingItemCollection = new SettingItemCollection();
						groupPrefix = "F";
						groupCode = "Effects";
						canEditSetting = m_ProxyHostPermission.HostsettingsWrite;
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_MANAGE_GROUPBOX", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = ManageVisualEffects.ManageVisualEffectsModeDisplay,
							GroupId = 5,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						// The only optional row in this group; it needs SupportDisableAeroGlass.
						if (m_ProxyHostPermission.SupportDisableAeroGlass)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_EFFECTS_AEROGLASS", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = VisualEffects.VeAeroGlassDisplay,
								GroupId = 5,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_EFFECTS_WALLPAPER", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = VisualEffects.VeWallPaperDisplay,
							GroupId = 5,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_EFFECTS_MOUSEEFFECTS", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = VisualEffects.VeMouseEffectsDisplay,
							GroupId = 5,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_EFFECTS_FONTSMOOTHING", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = VisualEffects.VeFontSmoothingDisplay,
							GroupId = 5,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_EFFECTS_WINDOWEFFECTS", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = VisualEffects.VeWindowEffectsDisplay,
							GroupId = 5,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_EFFECTS_FULLDRAG", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = VisualEffects.VeFullDragDisplay,
							GroupId = 5,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_EFFECTS_SCREENSAVER", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = VisualEffects.VeScreenSaverDisplay,
							GroupId = 5,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						retval.Add(HostSettingGroup.Effects, settingItemCollection);
					}

					// Protocols
					if (!m_ProxyHostPermission.SupportNoPeerToPeer)
					{
						// Protocols is built unless SupportNoPeerToPeer is set. Its group name is
						// localized, while several other groups use plain English names.
						settingItemCollection = new SettingItemCollection();
						groupPrefix = "G";
						groupCode = localize.LocalizeString("IDS_PAGETITLE_PROTOCOLS", this.browserLocale);
						canEditSetting = m_ProxyHostPermission.HostsettingsWrite;
						// UDPProtocol is null-checked, and its row is skipped when the item is
						// absent.
						if (this.UDPProtocol != null)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_IP", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.UDPProtocol.Value.PrimaryAddressDisplay,
								GroupId = 6,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						// TCPProtocol has no null check, so it must be set whenever this group is
						// built.
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_TCP", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = this.TCPProtocol.Value.PrimaryAddressDisplay,
							GroupId = 6,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						// The IPX row needs the drop-IPX flag to be clear and an IPXProtocol item
						// to exist, which matches the IPX rule in ProtocolItems.
						if (!m_ProxyHostPermission.SupportDropProtocolIPX &&
							this.IPXProtocol != null)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_IPX", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.IPXProtocol.Value.PrimaryAddressDisplay,
								GroupId = 6,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						// The encryption row is added unless configuring encryption is
						// unsupported, and it reads UseEncryption directly.
						if(!m_ProxyHostPermission.SupportNoConfigureEncryption)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = "Use encryption",
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.UseEncryption.DisplayValue,
								GroupId = 6,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						retval.Add(HostSettingGroup.Protocols, settingItemCollection);
					}
				}
			}

			// Gateways
			if (m_ProxyHostPermission.HostsettingsReadGatewayConfigs)
			{
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					// Gateways needs read rights for gateway configs and the license check.
					SettingItemCollection settingItemCollection = new SettingItemCollection();
					groupPrefix = "H";
					groupCode = "Gateways";
					// Either write rights for gateway configs or ConnectByGatewayEditable makes
					// every gateway row editable.
					canEditSetting = m_ProxyHostPermission.HostsettingsWriteGatewayConfigs ||
									 this.m_ProxyHostPermission.ConnectByGatewayEditable;
					// The requirement rows need connection restrictions to be supported and
					// settings-read rights. With config-by-gateway support two rows appear;
					// otherwise one row with a different label appears.
					if (!m_ProxyHostPermission.SupportNoConnectionRestrictions &&
						m_ProxyHostPermission.HostsettingsRead)
					{
						if (m_ProxyHostPermission.SupportConfigByGateway)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = LocalizeManager.Localize.LocalizeString("IDC_GATEWAY_REQUIREGW2", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.ConnectByGatewayOnly.DisplayValue,
								GroupId = 7,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
							settingItemCollection.Add(new SettingItem
							{
								Description = LocalizeManager.Localize.LocalizeString("IDC_REMOTE_ADMIN_REQUIREGW", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.ConfigByGatewayOnly.DisplayValue,
								GroupId = 7,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						else
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = LocalizeManager.Localize.LocalizeString("IDC_GATEWAY_REQUIREGW", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.ConnectByGatewayOnly.DisplayValue,
								GroupId = 7,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
					}
					if (m_ProxyHostPermission.HostsettingsReadGatewayConfigs)
					{
						// One row per GatewayConfig. GatewayConfigs must be set, since its Value
						// is enumerated directly.
						foreach (GatewayConfig config in this.GatewayConfigs.Value)
						{
							// The Description uses the display name, or the station specifier when
							// that name is null or empty, followed by the last status. The
							// SettingValue joins specifier, " via ", protocol and address with
							// nothing between the last two: specifier S, protocol P and address A
							// give "S via PA". Any separator must come from the display strings.
							settingItemCollection.Add(new SettingItem
							{
								Description = string.Format("{0} {1}", (String.IsNullOrEmpty(config.GatewayDisplayName) ? config.GatewayStationSpecifier : config.GatewayDisplayName), config.GatewayLastStatusDisplay), // Station Name + GW Last Status
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = string.Format("{0} via {1}{2}", config.GatewayStationSpecifier, config.GatewayProtocolDisplay, config.GatewayNetworkAddressDisplay), // Station Specifier + Protocol + Network Address
								GroupId = 7,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
					}

					retval.Add(HostSettingGroup.Gateways, settingItemCollection);
				}
			}

			// Screen
			if (m_ProxyHostPermission.HostsettingsRead)
			{
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					SettingItemCollection settingItemCollection = new SettingItemCollection();
					groupPrefix = "I";
					groupCode = "Screen";
					// Screen rows are editable with HostsettingsWrite. The group is stored under
					// HostSettingGroup.Screens.
					canEditSetting = m_ProxyHostPermission.HostsettingsWrite;
					if (m_ProxyHostPermission.SupportKernelMode)
					{
						// Needs kernel-mode support. PreferUserMode true shows "User-mode", and
						// false shows "Kernel-mode".
						settingItemCollection.Add(new SettingItem
						{
							Description = "Screen capture preference",
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = this.PreferUserMode.Value ? "User-mode" : "Kernel-mode",
							GroupId = 8,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}
					// The user-mode profile row is always added here, so CurrentUserModeProfile
					// must be set.
					settingItemCollection.Add(new SettingItem
					{
						Description = localize.LocalizeString("IDS_PREFER_CURRENTUSERMODEPROFILE", this.browserLocale),
						Text = localizeEdit,
						EditPermission = canEditSetting,
						SettingValue = this.CurrentUserModeProfile.Value.DescriptionDisplay,
						GroupId = 8,
						GroupName = groupCode,
						GroupPrefix = groupPrefix,
						SettingType = 2
					});
					if (m_ProxyHostPermission.SupportKernelMode
						&& m_ProxyHostPermission.SupportKernelModeVersionCheck)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = "Allow use of kernel-mode screen capture",
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = AllowKernelMode.DisplayValue,
							GroupId = 8,
							GroupName =groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}
					// The advanced wait and buffer rows need advanced-setting support and advanced
					// mode, and are left out in TS template mode.
					if (m_ProxyHostPermission.SupportKernelModeAdvSettings &&
						this.IsHostSettingsModeAdvanced &&
						!this.IsTSTemplateMode)
					{
						// A wait timeout or buffer size of zero is shown as an empty string
						// instead of 0.
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_KERNELADV_WAITTIME", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = KernelmodeWaitTimeoutMS.Value == 0 ? string.Empty : KernelmodeWaitTimeoutMS.Value.ToString(),
							GroupId = 8,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
						settingItemCollection.Add(new SettingItem
						{
							Description = localize.LocalizeString("IDC_KERNELADV_BUFFERSIZE", this.browserLocale),
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = KernelmodeRingBufferSizeKB.Value == 0 ? string.Empty : KernelmodeRingBufferSizeKB.Value.ToString(),
							GroupId = 8,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}
					retval.Add(HostSettingGroup.Screens, settingItemCollection);
				}
			}

			// TSUsers
			if (this.IsTSSettingSupported)
			{
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					// Either settings-read rights or TS users read-permission rights open this
					// group.
					if (m_ProxyHostPermission.HostsettingsRead ||
						m_ProxyHostPermission.TSUsersReadPermissions)
					{
						SettingItemCollection settingItemCollection = new SettingItemCollection();
						groupPrefix = "J";
						groupCode = localize.LocalizeString("IDC_TS_CAPTION", this.browserLocale);
						// Edit rights come from the desktop-only editable flag or from TS users
						// read-permission rights. They are removed for Transience 2, 5 or 6.
						canEditSetting = (m_ProxyHostPermission.CitrixDesktopOnlyEditable ||
										  m_ProxyHostPermission.TSUsersReadPermissions) && !isHostOnDemand;
						// The desktop-only row needs settings-read rights and its support flag.
						// The users row below needs TS users read rights and remote security v9,
						// and it shows only fixed placeholder text.
						if (this.m_ProxyHostPermission.HostsettingsRead &&
							HostPermission.SupportCitrixDesktopOnly)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = localize.LocalizeString("IDC_CHECK_CITRIXDESKTOPONLY", this.browserLocale),
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = this.CitrixDesktopOnly.DisplayValue,
								GroupId = 9,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						if (this.m_ProxyHostPermission.TSUsersReadPermissions &&
							m_ProxyHostPermission.SupportRemoteSecurity_v9)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = "Users who get Host services",
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = "[Edit settings to see list]",
								GroupId = 9,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}

						// Added even with no rows when neither inner condition holds.
						retval.Add(HostSettingGroup.TSUsers, settingItemCollection);
					}
				}
			}

			// Diagnostics
			if (this.IsHostSettingsModeAdvanced &&
				m_ProxyHostPermission.HostsettingsReadConfiguration)
			{
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					SettingItemCollection settingItemCollection = new SettingItemCollection();
					groupPrefix = "K";
					groupCode = "Diagnostics";
					// Every diagnostics row gets a null edit flag.
					canEditSetting = null;
					foreach (DiagnoticsItem diagnoticsItem in this.HostDiagnoticsItem.Value)
					{
						// Each row shows the item's value, a comma, and its timestamp formatted
						// with DateTimeFormat through ProxyUtils.ToDateTimeString. GroupId 12
						// pairs with prefix K.
						settingItemCollection.Add(new SettingItem
						{
							Description = diagnoticsItem.Key,
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = diagnoticsItem.Value + ", " + ProxyUtils.ToDateTimeString(diagnoticsItem.Timestamp, this.DateTimeFormat),
							GroupId = 12,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}

					retval.Add(HostSettingGroup.Diagnostics, settingItemCollection);
				}
			}

			// Tags
			if (m_ProxyHostPermission.SupportExtensionTags &&
				m_ProxyHostPermission.HostsettingsReadWriteExtensionTags)
			{
				if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid) ||
					m_ProxyHostPermission.SupportNoLicense)
				{
					SettingItemCollection settingItemCollection = new SettingItemCollection();
					groupPrefix = "L";
					groupCode = "Tags";
					// In advanced mode the flag is ExtensionTagsEditable. Outside advanced mode
					// this yields false, and the next check replaces it with null.
					canEditSetting = m_ProxyHostPermission.ExtensionTagsEditable && this.IsHostSettingsModeAdvanced;
					if (!this.IsHostSettingsModeAdvanced)
					{
						canEditSetting = null;
					}
					// An empty tag list still gets one blank row, so the group is not empty.
					if (this.ExtensionTags.Value.Count == 0)
					{
						settingItemCollection.Add(new SettingItem
						{
							Description = string.Empty,
							Text = localizeEdit,
							EditPermission = canEditSetting,
							SettingValue = string.Empty,
							GroupId = 10,
							GroupName = groupCode,
							GroupPrefix = groupPrefix,
							SettingType = 2
						});
					}
					else
					{
						// One row per named value, with the name as the description and the value
						// as the setting.
						foreach (ProxyNamedValue item in this.ExtensionTags.Value)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = item.ItemName,
								Text = localizeEdit,
								EditPermission = canEditSetting,
								SettingValue = item.ItemValue,
								GroupId = 10,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
					}

					retval.Add(HostSettingGroup.Tags, settingItemCollection);
				}
			}

			// Licenses and Information are both left out in TS template mode.
			if (!this.IsTSTemplateMode)
			{
				// Manage Licenses
				if (this.Transience == 0 &&
					m_ProxyHostPermission.HostsettingsReadLicenses &&
					!m_ProxyHostPermission.SupportNoLicense)
				{
					// Needs Transience 0, license read rights and SupportNoLicense clear.
					// HostLicenses is dereferenced here without a null check.
					SettingItemCollection settingItemCollection = new SettingItemCollection();
					groupPrefix = "N";
					groupCode = "License(s)";
					// Because Transience must be 0 here, isHostOnDemand is false, so only the two
					// license permission flags decide editing.
					canEditSetting = m_ProxyHostPermission.HostsettingsWriteLicenses &&
						m_ProxyHostPermission.LicensesEditable && !isHostOnDemand;
					// A null key collection still adds the group, but with no rows. An empty
					// collection gets a single placeholder row.
					if (this.HostLicenses.Value.LicenseKeys != null)
					{
						ProxyLicenseKeyCollection licenseKeys = this.HostLicenses.Value.LicenseKeys;
						if (licenseKeys.Count == 0)
						{
							settingItemCollection.Add(new SettingItem
							{
								Description = string.Empty,
								Text = "Add License...",
								EditPermission = canEditSetting,
								SettingValue = string.Empty,
								GroupId = 13,
								GroupName = groupCode,
								GroupPrefix = groupPrefix,
								SettingType = 2
							});
						}
						else
						{
							// Each key gives a row with its description and key value. Every row's
							// Text is the fixed "Add License..." label.
							foreach (ProxyLicenseKey licenseKey in licenseKeys)
							{
								settingItemCollection.Add(new SettingItem
								{
									Description = licenseKey.Description,
									Text = "Add License...",
									EditPermission = canEditSetting,
									SettingValue = licenseKey.ProxyKey,
									GroupId = 13,
									GroupName = groupCode,
									GroupPrefix = groupPrefix,
									SettingType = 2
								});
							}
						}
					}

					retval.Add(HostSettingGroup.Licenses, settingItemCollection);
				}

				// Information
				SettingItemCollection settings = new SettingItemCollection();
				// Information is added whenever the host is not in TS template mode, with no
				// permission or license check and a null edit flag.
				groupPrefix = "M";
				canEditSetting=null;
				groupCode = localize.LocalizeString("IDS_INFORMATION", this.browserLocale);

				// HostVersion must be set. The row label depends on isHostOnDemand.
				settings.Add(new SettingItem
				{
					Description = isHostOnDemand ? "Host on Demand version" : "Host Service version",
					Text = string.Empty,
					EditPermission = canEditSetting,
					SettingValue = HostVersion.Value,
					GroupId = 11,
					GroupName = groupCode,
					GroupPrefix = groupPrefix,
					SettingType = 2
				});
				// The trial info row appears only when HostLicenses exists and reports a trial
				// license.
				if (this.HostLicenses != null && this.HostLicenses.Value.IsTrialLicense)
				{
					settings.Add(new SettingItem
					{
						Description = "License Info",
						Text = string.Empty,
						EditPermission = canEditSetting,
						SettingValue = this.HostLicenses.Value.TrialInfo,
						GroupId = 11,
						GroupName = groupCode,
						GroupPrefix = groupPrefix,
						SettingType = 2
					});
				}


				retval.Add(HostSettingGroup.Information, settings);

			}

			// This is the dictionary that DisplaySettings caches until ClearDisplay is called.
			return retval;
		}
	}
}
