/*
 * Holds the setting items and the user-mode performance profile that a web UI reads to show and
 * edit host settings. Every item derives from HostSettingItemBase and keeps a raw Value, with
 * read-only properties that turn it into localized text using BrowserLocale through
 * LocalizeManager. Enum items compare Value for equality and pick one of three labels, while flag
 * items test bits of an integer or flags enum. EncryptionSettingItem splits strings of
 * two-character cipher codes into display lists. In HostUserModeProfile, ImageType selects ranges,
 * lookup tables and clamping, so ImageType must be set before ImageQuality and CaptureFrequency
 * for their H264 rules to apply.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using System;
using System.Collections.Generic;
using System.Security;


namespace Proxy.Entity.Web
{
    /// <summary>
    /// Common state for every setting item; subclasses add a typed Value and display properties
    /// that read BrowserLocale whenever they are evaluated.
    /// </summary>
    public abstract class HostSettingItemBase
    {
        /// <summary>
        /// Runs before every subclass constructor, so each item gets its own Guid even when two
        /// items share a Name and Group, and starts with Status DataState.None until something else
        /// changes it.
        /// </summary>
        protected HostSettingItemBase()
        {
            Id = Guid.NewGuid();
            Status = DataState.None;
        }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public HostSettingGroup Group { get; set; }
        public DataState Status { get; set; }

		// The HTTP request's #1 prioritized locale; used for localization
		//
		public string BrowserLocale { get; set; }
	}


	/// <summary>
	/// Plain text setting; Value is stored exactly as given and never checked.
	/// </summary>
	public class HostStringSettingItem : HostSettingItemBase
	{
		public HostStringSettingItem(string name, HostSettingGroup group, string value)
		{
			Name = name;
			Group = group;
			Value = value;
		}
		public string Value { get; set; }
		/// <summary>
		/// Computed on every read from the current Value and not cached, so a change to Value shows
		/// up in the next read.
		/// </summary>
		public string EncodedValue {
			get { return ProxyUtils.EncodeString(Value); }
		}
	}

	/// <summary>
	/// Setting whose text is kept only in a SecureString; ValueSet reports whether SetValue has
	/// run, because there is no other way to test for the hidden value.
	/// </summary>
	public class HostSecureStringSettingItem : HostSettingItemBase
	{
		public HostSecureStringSettingItem(string name, HostSettingGroup group)
		{
			Name = name;
			Group = group;
			ValueSet = false;
		}
		/// <summary>
		/// Builds a fresh SecureString one character at a time and replaces any earlier one. An
		/// empty string still sets ValueSet to true, and a null string fails at ToCharArray before
		/// any state changes.
		/// </summary>
		public void SetValue(string value)
		{
			SecureString secureValue = new SecureString();
			foreach (var chr in value.ToCharArray())
			{
				secureValue.AppendChar(chr);
			}

			InternalValue = secureValue;
			ValueSet = true;
		}
		private SecureString InternalValue { get; set; }
		/// <summary>
		/// Decrypts on every read. Before SetValue, InternalValue is null, and
		/// Marshal.SecureStringToBSTR throws ArgumentNullException for a null SecureString, so
		/// check ValueSet first.
		/// </summary>
		public string Value
		{
			get { return ReadSecureStringValue(); }
		}
		/// <summary>
		/// Copies the secret to an unmanaged BSTR, copies that into a managed string, then zeroes
		/// and frees the BSTR. The free has to come after PtrToStringBSTR because the pointer is
		/// invalid once released.
		/// </summary>
		private string ReadSecureStringValue()
		{
			IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(InternalValue);
			string value = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptr);
			System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr);
			return value;
		}
		public bool ValueSet { get; set; }
	}

	/// <summary>
	/// Yes/no setting; the locale is taken in the constructor so DisplayValue can be localized
	/// right away.
	/// </summary>
	public class HostBoolSettingItem : HostSettingItemBase
	{
		public HostBoolSettingItem(string name, HostSettingGroup group, bool value, string locale)
		{
			Name = name;
			Group = group;
			Value = value;
			BrowserLocale = locale;
		}
		public bool Value { get; set; }
		/// <summary>
		/// False gives the IDS_NO resource and true gives IDS_YES, both looked up again on each
		/// read.
		/// </summary>
		public string DisplayValue
		{
			get
			{
				if (Value == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}
	}


	public class HostIntSettingItem : HostSettingItemBase
	{
		public HostIntSettingItem(string name, HostSettingGroup group, int value)
		{
			Name = name;
			Group = group;
			Value = value;
		}
		public int Value { get; set; }
	}

	/// <summary>
	/// Watermark size kept as an integer, with a fixed English label for display.
	/// </summary>
	public class HostWatermarkSizeSettingItem : HostSettingItemBase
	{
		public HostWatermarkSizeSettingItem(string name, HostSettingGroup group, int value)
		{
			Name = name;
			Group = group;
			Value = value;
		}
		public int Value { get; set; }

		public string DisplayValue
		{
			get
			{
				// Only 24 and 36 have their own labels; every other value, such as 0 or 48, shows
				// "Large".
				switch (Value)
				{
					case 24: return "Small";
					case 36: return "Medium";
					default: return "Large";
				}
			}
		}
	}

	/// <summary>
	/// Watermark position kept as an integer code, with a fixed English label for display.
	/// </summary>
	public class HostWatermarkLocationSettingItem : HostSettingItemBase
	{
		public HostWatermarkLocationSettingItem(string name, HostSettingGroup group, int value)
		{
			Name = name;
			Group = group;
			Value = value;
		}
		public int Value { get; set; }

		public string DisplayValue
		{
			get
			{
				// Codes 1 to 4 have their own labels; 0, negatives and anything above 4 all show
				// "Upper-right".
				switch (Value)
				{
					case 1: return "Lower-right";
					case 2: return "Lower-left";
					case 3: return "Upper-left";
					case 4: return "Centered";
					default: return "Upper-right";
				}
			}
		}
	}

	/// <summary>
	/// Background color kept as an int and shown as a hex color string.
	/// </summary>
	public class HostBlankScreenBackgroundSettingItem : HostSettingItemBase
	{
		public HostBlankScreenBackgroundSettingItem(string name, HostSettingGroup group, int value)
		{
			Name = name;
			Group = group;
			Value = value;
		}
		public int Value { get; set; }

		public string DisplayValue
		{
			get
			{
				// Writes '#' and at least six uppercase hex digits, for example 16711680 gives
				// "#FF0000" and 255 gives "#0000FF". Values above 0xFFFFFF give more digits, and
				// -1 gives "#FFFFFFFF".
				return string.Format("#{0:X6}", Value);
			}
		}
	}

	/// <summary>
	/// Window appearance choice with a two-entry drop-down list and a localized label.
	/// </summary>
	public class WindowAppearanceSettingItem : HostSettingItemBase
	{
		/// <summary>
		/// Cache for WindowAppearanceItems, built on first read and never rebuilt, so its texts
		/// keep the BrowserLocale that was set at that first read.
		/// </summary>
		SortListItemCollection _ddlValues = null;

		public WindowAppearance Value { get; set; }

		public SortListItemCollection WindowAppearanceItems
		{
			get
			{
				if (_ddlValues == null)
				{
					SortListItemCollection items = new SortListItemCollection();

					// Each option's Value is the enum member's integer written as a string, so a
					// posted selection must be parsed back to int to match WindowAppearance.
					items.Add(new SortListItem
					{
						Text = LocalizeManager.Localize.LocalizeString("IDS_HIDDEN", BrowserLocale)
					   , Value = ((int)WindowAppearance.Hidden).ToString()
					});
					items.Add(new SortListItem
					{
						Text = LocalizeManager.Localize.LocalizeString("IDS_SHOWN", BrowserLocale)
						, Value = ((int)WindowAppearance.Trayed).ToString()
					});

					_ddlValues = items;
				}

				return _ddlValues;
			}
		}

		public string DisplayValue
		{
			get
			{
				// Only Hidden and Trayed have labels; any other enum value shows an empty string.
				switch (Value)
				{
					case WindowAppearance.Hidden:
						return LocalizeManager.Localize.LocalizeString("IDS_HIDDEN", BrowserLocale);
					case WindowAppearance.Trayed:
						return LocalizeManager.Localize.LocalizeString("IDS_SHOWN", BrowserLocale);
					default:
						return string.Empty;
				}
			}
		}
	}


	/// <summary>
	/// Notification options packed as bits in one integer Value, each shown as a bool and a
	/// localized yes/no.
	/// </summary>
	public class HostNotificationsSettingItem : HostSettingItemBase
	{
		public HostNotificationsSettingItem()
		{
		}
		public int Value { get; set; }

		/// <summary>
		/// True only when every bit of the ConnectDisconnect flag is set in Value; other bits in
		/// Value do not affect the result.
		/// </summary>
		public bool ConnectDisconnect
		{
			get
			{
				return ((Value & (int)HostNotifications.ConnectDisconnect) == (int)HostNotifications.ConnectDisconnect);
			}
		}
		public string ConnectDisconnectDisplay
		{
			get
			{
				if (ConnectDisconnect == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		/// <summary>
		/// Same all-bits test as ConnectDisconnect, but for the FileTransferOperations flag.
		/// </summary>
		public bool FileTransferOperations
		{
			get
			{
				return ((Value & (int)HostNotifications.FileTransferOperations) == (int)HostNotifications.FileTransferOperations);
			}
		}
		public string FileTransferOperationsDisplay
		{
			get
			{
				if (FileTransferOperations == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}


        /// <summary>
        /// Same all-bits test, for the ShowActiveUsersAtConnect flag.
        /// </summary>
        public bool ShowActiveUsersAtConnect
        {
            get
            {
                return ((Value & (int)HostNotifications.ShowActiveUsersAtConnect) == (int)HostNotifications.ShowActiveUsersAtConnect);
            }
        }
        public string ShowActiveUsersAtConnectDisplay
        {
            get
            {
                if (ShowActiveUsersAtConnect == false)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                }
                else
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
                }
            }
        }

    }

	/// <summary>
	/// Three-way key suppression mode, with one bool per mode and a localized label.
	/// </summary>
	public class SuppressKeysSettingItem : HostSettingItemBase
	{
		public SuppressKeysSettingItem()
		{
		}
		public SuppressKeys Value { get; set; }

		/// <summary>
		/// Checks Never first, then Always; SuppressPermitted and any undefined enum value both
		/// show the IDC_SUPPRESS_ENABLED text.
		/// </summary>
		public string SuppressKeysDisplay
		{
			get
			{
				if (SuppressNever)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_SUPPRESS_NEVER", BrowserLocale);
				}
				else if (SuppressAlways)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_SUPPRESS_ALWAYS", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDC_SUPPRESS_ENABLED", BrowserLocale);
				}
			}
		}
		public bool SuppressAlways
		{
			get
			{
				return Value == SuppressKeys.SuppressAlways;
			}
		}
		public bool SuppressNever
		{
			get
			{
				return Value == SuppressKeys.SuppressNever;
			}
		}
		public bool SuppressPermit
		{
			get
			{
				return Value == SuppressKeys.SuppressPermitted;
			}
		}
	}

	/// <summary>
	/// Three-way local screen blanking mode, shown with fixed English sentences instead of resource
	/// lookups.
	/// </summary>
	public class BlankScreenSettingItem : HostSettingItemBase
	{
		public BlankScreenSettingItem()
		{
		}
		public BlankScreen Value { get; set; }

		/// <summary>
		/// BlankNever and BlankAlways get their own sentences; BlankPermitted and any other value
		/// get the "Permit blanking" sentence.
		/// </summary>
		public string BlankScreenDisplay
		{
			get
			{
				if (BlankNever)
				{
					return "Never blank the local screen";
				}
				else if (BlankAlways)
				{
					return "Blank the local screen at system startup";
				}
				else
				{
					return "Permit blanking the local screen, if the Master requests it";
				}
			}
		}
		public bool BlankAlways
		{
			get
			{
				return Value == BlankScreen.BlankAlways;
			}
		}
		public bool BlankNever
		{
			get
			{
				return Value == BlankScreen.BlankNever;
			}
		}
		public bool BlankPermit
		{
			get
			{
				return Value == BlankScreen.BlankPermitted;
			}
		}
	}


	/// <summary>
	/// Holds a protocol descriptor with no display logic of its own.
	/// </summary>
	public class HostProtocolSettingItem : HostSettingItemBase
	{
		public HostProtocolSettingItem()
		{
		}
		public HostProtocolDescriptor Value { get; set; }
	}


	/// <summary>
	/// Encryption on/off flag, plus two strings that each hold two-character cipher codes joined
	/// end to end, such as "A4A2".
	/// </summary>
	public class EncryptionSettingItem : HostSettingItemBase
	{
		/// <summary>
		/// sC becomes SupportedCiphers and pC becomes PreferredCiphers; both are read in
		/// two-character steps later, so their lengths should be even.
		/// </summary>
		public EncryptionSettingItem(string name
			, HostSettingGroup group
			, bool value
			, string sC, string pC, string locale
			)
		{
			Value = value;

			SupportedCiphers = sC;
			PreferredCiphers = pC;

			BrowserLocale = locale;
		}

		public bool Value { get; set; }

		public string DisplayValue
		{
			get
			{
				if (Value == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		public string SupportedCiphers { get; set; }
		/// <summary>
		/// Rebuilt on every read, for example "A4A233" gives A4, A2, 33. An odd length makes the
		/// last Substring throw ArgumentOutOfRangeException, and a null string throws too.
		/// </summary>
		public List<string> SupportedCiphersList
		{
			get { 
				List<string> rtn = new List<string>();
				for (int i=0; i<SupportedCiphers.Length; i+=2)
				{
					rtn.Add(SupportedCiphers.Substring(i, 2));
				}
				return rtn;
			}
		}

		public string PreferredCiphers { get; set; }

		/// <summary>
		/// Working set of the codes listed as enabled, refilled on every read of
		/// CipherConnectionList so it is used to drop preferred codes from the disabled part.
		/// </summary>
		private HashSet<string> cipherConnectionEnabledHash = new HashSet<string>();
		private HashSet<string> cipherDataEnabledHash = new HashSet<string>();
		/// <summary>
		/// Builds an ordered list for the UI: an "EN" divider, the preferred codes in their given
		/// order, a "DS" divider, then supported codes that are not preferred. For example,
		/// Preferred "A4A2" and Supported "A4A3A2R2" give EN, A4, A2, DS, A3, R2.
		/// </summary>
		public IEnumerable<EncryptionItem> CipherConnectionList
		{
			get
			{
				// Clearing first keeps codes from an earlier read, or from a PreferredCiphers
				// value that has since changed, from hiding supported codes now.
				cipherConnectionEnabledHash.Clear();

				EncryptionItemCollection rtn = new EncryptionItemCollection();

				rtn.Add(new EncryptionItem { EncCode = "EN", EncDescription = LocalizeManager.Localize.LocalizeString("IDS_DIVIDER_ENABLED", BrowserLocale) });

				string s;
				for (int i=0; i<PreferredCiphers.Length; i+=2)
				{
					s = PreferredCiphers.Substring(i, 2);
					rtn.Add(new EncryptionItem { EncCode = s, EncDescription = TranslateEncryptionCode(s) });
					// A code repeated in PreferredCiphers is listed twice, because only the set
					// ignores the duplicate.
					cipherConnectionEnabledHash.Add(s);
				}

				rtn.Add(new EncryptionItem { EncCode = "DS", EncDescription = LocalizeManager.Localize.LocalizeString("IDS_DIVIDER_DISABLED", BrowserLocale) });
				for (int i = 0; i < SupportedCiphers.Length; i += 2)
				{
					s = SupportedCiphers.Substring(i, 2);
					if (!cipherConnectionEnabledHash.Contains(s))
					{
						rtn.Add(new EncryptionItem { EncCode = s, EncDescription = TranslateEncryptionCode(s) });
					}
				}

				return rtn;
			}
		}

		/// <summary>
		/// Maps a two-character code to a localized cipher name; any code not in the switch,
		/// including the divider codes, shows the IDS_ENCRYPTIONTYPE_NONE text.
		/// </summary>
		private string TranslateEncryptionCode(string encCode)
		{
			switch (encCode)
			{
				case "A4":
					return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_AES_256", BrowserLocale);
				case "A3":
					return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_AES_192", BrowserLocale);
				case "A2":
					return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_AES_128", BrowserLocale);
				case "33":
					return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_3DES_192", BrowserLocale);
				case "R2":
					return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_RC4_128", BrowserLocale);
				default:
					return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_NONE", BrowserLocale);
			}
		}
	}


	/// <summary>
	/// Admin password requirement, shown as two bools; an enum value that matches neither one
	/// leaves both false.
	/// </summary>
	public class RequireAdminPaswordSettingItem : HostSettingItemBase
	{
		public RequireAdminPaswordSettingItem()
		{
		}
		public RequiredAdminPassword Value { get; set; }
		public bool RequireDifferent
		{
			get
			{
				return Value == RequiredAdminPassword.RequireDifferent;
			}
		}
		public bool RequireSameAsConnect
		{
			get
			{
				return Value == RequiredAdminPassword.RequireSameAsConnect;
			}
		}
	}


	/// <summary>
	/// Host access mode with a localized label and one bool per mode.
	/// </summary>
	public class HostAccessSettingItem : HostSettingItemBase
	{
		public HostAccessSettingItem()
		{
		}
		public HostAccess Value { get; set; }

		/// <summary>
		/// Permitted is checked before Locked; AccessTimezone and any undefined value both show the
		/// IDC_TIMEZONE text.
		/// </summary>
		public string HostAccessDisplay
		{
			get
			{
				if (AccessPermit)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_PERMIT", BrowserLocale);
				}
				else if (AccessLocked)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_LOCK", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDC_TIMEZONE", BrowserLocale);
				}
			}
		}

		public bool AccessLocked
		{
			get
			{
				return Value == HostAccess.AccessLocked;
			}
		}
		public bool AccessPermit
		{
			get
			{
				return Value == HostAccess.AccessPermitted;
			}
		}
		public bool AccessTime
		{
			get
			{
				return Value == HostAccess.AccessTimezone;
			}
		}

	}


	/// <summary>
	/// Connection permission mode, plus a fixed list of permission durations.
	/// </summary>
	public class PermissionSettingItem : HostSettingItemBase
	{
		public PermissionSettingItem()
		{
		}
		public HostPermission Value { get; set; }

		/// <summary>
		/// Request is checked first, then Grant; PermitNone and any undefined value show
		/// IDC_NOPERMISSIONREQD.
		/// </summary>
		public string HostPermissionDisplay
		{
			get
			{
				if (PermitRequest)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_PERMISSIONREQUEST", BrowserLocale);
				}
				else if (PermitGrant)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_PERMISSIONGRANTED", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDC_NOPERMISSIONREQD", BrowserLocale);
				}
			}
		} 
		public bool PermitGrant
		{
			get
			{
				return Value == HostPermission.PermitGrant;
			}
		}
		public bool PermitNone
		{
			get
			{
				return Value == HostPermission.PermitNone;
			}
		}
		public bool PermitRequest
		{
			get
			{
				return Value == HostPermission.PermitRequest;
			}
		}

		/// <summary>
		/// Cache for HostPermissionDurationItems, filled on first read and shared by later reads of
		/// the same instance.
		/// </summary>
		SortListItemCollection _ddlValues = null;

		public SortListItemCollection HostPermissionDurationItems
		{
			get
			{
				if (_ddlValues == null)
				{
					// Option values are durations in seconds written as strings, for example "120"
					// for 2 minutes; "0" is the Unlimited entry, and the texts are fixed English.
					SortListItemCollection items = new SortListItemCollection
					{
						new SortListItem { Text = "10 seconds",  Value = "10" },
						new SortListItem { Text = "30 seconds",  Value = "30" },
						new SortListItem { Text = "1 minute",    Value = "60" },
						new SortListItem { Text = "2 minutes",   Value = "120" },
						new SortListItem { Text = "5 minutes",   Value = "300" },
						new SortListItem { Text = "15 minutes",  Value = "900" },
						new SortListItem { Text = "Unlimited",   Value = "0" },
					};

					_ddlValues = items;
				}

				return _ddlValues;
			}
		}
	}

	/// <summary>
	/// Three-way visual effects management mode with a localized label.
	/// </summary>
	public class ManageVisualEffectsSettingItem : HostSettingItemBase
	{
		public ManageVisualEffectsSettingItem()
		{
		}
		public ManageVisualEffectsMode Value { get; set; }

		/// <summary>
		/// ManagePermitted is checked before ManageAlways; ManageNever and any undefined value show
		/// IDC_MANAGE_NEVER.
		/// </summary>
		public string ManageVisualEffectsModeDisplay
		{
			get
			{
				if (ManagePermit)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_MANAGE_PERMIT", BrowserLocale);
				}
				else if (ManageAlways)
				{
					return LocalizeManager.Localize.LocalizeString("IDC_MANAGE_ALWAYS", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDC_MANAGE_NEVER", BrowserLocale);
				}
			}
		}

		public bool ManageAlways
		{
			get
			{
				return Value == ManageVisualEffectsMode.ManageAlways;
			}
		}
		public bool ManageNever
		{
			get
			{
				return Value == ManageVisualEffectsMode.ManageNever;
			}
		}
		public bool ManagePermit
		{
			get
			{
				return Value == ManageVisualEffectsMode.ManagePermitted;
			}
		}
	} 

	/// <summary>
	/// Visual effects kept as a flags enum, with one bool, and for most flags a localized yes/no,
	/// computed by casting to int and testing bits.
	/// </summary>
	public class VisualEffectsFlagsSettingItem : HostSettingItemBase
	{
		public VisualEffectsFlagsSettingItem()
		{
		}
		public VisualEffectsFlags Value { get; set; }
		/// <summary>
		/// Gate for VeAeroGlass; while this is false, VeAeroGlass and its display read false
		/// whatever bits Value holds.
		/// </summary>
		public bool SupportAeroGlass {get; set;}

		/// <summary>
		/// Like every flag property here, this is true only when all bits of the named flag are
		/// set, so a flag made of several bits needs every one of them.
		/// </summary>
		public bool V50_VeAllEffects
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.V50_VeAllEffects) == (int)VisualEffectsFlags.V50_VeAllEffects;
			}
		}


		public bool VeActiveDesktop
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeActiveDesktop) == (int)VisualEffectsFlags.VeActiveDesktop;
			}
		}
		public string VeActiveDesktopDisplay
		{
			get
			{
				if (VeActiveDesktop == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		/// <summary>
		/// Both conditions must hold; &amp;&amp; skips the bit test when SupportAeroGlass is false.
		/// </summary>
		public bool VeAeroGlass
		{
			get 
			{
				return SupportAeroGlass && 
					((int)Value & (int)VisualEffectsFlags.VeAeroGlass) == (int)VisualEffectsFlags.VeAeroGlass;
			}
		}
		public string VeAeroGlassDisplay
		{
			get
			{
				if (VeAeroGlass == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		/// <summary>
		/// A combined flag, if it spans several bits, reads true only when every bit is set, not
		/// when just one effect is on.
		/// </summary>
		public bool VeAllEffects
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeAllEffects) == (int)VisualEffectsFlags.VeAllEffects;
			}
		}

		public bool VeFontSmoothing
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeFontSmoothing) == (int)VisualEffectsFlags.VeFontSmoothing;
			}
		}
		public string VeFontSmoothingDisplay
		{
			get
			{
				if (VeFontSmoothing == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		public bool VeFullDrag
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeFullDrag) == (int)VisualEffectsFlags.VeFullDrag;
			}
		}
		public string VeFullDragDisplay
		{
			get
			{
				if (VeFullDrag == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		public bool VeMouseEffects
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeMouseEffects) == (int)VisualEffectsFlags.VeMouseEffects;
			}
		}
		public string VeMouseEffectsDisplay
		{
			get
			{
				if (VeMouseEffects == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		public bool VeNone
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeNone) == (int)VisualEffectsFlags.VeNone;
			}
		}

		public bool VeScreenSaver
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeScreenSaver) == (int)VisualEffectsFlags.VeScreenSaver;
			}
		}
		public string VeScreenSaverDisplay
		{
			get
			{
				if (VeScreenSaver == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		public bool VeWallPaper
		{
			get
			{
				// For Windows OS >= 8, VeWallPaper is considered selected if either
				// VeWallPaper or VeActiveDesktop is selected.  VeActiveDesktop itself
				// only applies to Windows 7 or older.
				//
				return ((int)Value & (int)VisualEffectsFlags.VeWallPaper) == (int)VisualEffectsFlags.VeWallPaper ||
                       ((int)Value & (int)VisualEffectsFlags.VeActiveDesktop) == (int)VisualEffectsFlags.VeActiveDesktop;
			}
		}
		/// <summary>
		/// Uses VeWallPaper, so this shows yes when either the wallpaper bit or the active desktop
		/// bit is set.
		/// </summary>
		public string VeWallPaperDisplay
		{
			get
			{
				if (VeWallPaper == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}

		public bool VeWindowEffects
		{
			get
			{
				return ((int)Value & (int)VisualEffectsFlags.VeWindowEffects) == (int)VisualEffectsFlags.VeWindowEffects;
			}
		}
		public string VeWindowEffectsDisplay
		{
			get
			{
				if (VeWindowEffects == false)
				{
					return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
				}
				else
				{
					return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
				}
			}
		}
	} 


	/// <summary>
	/// User-mode performance profile: bandwidth, polling and capture rates, and image quality, with
	/// bounds and step sizes for UI sliders that depend on ImageType.
	/// </summary>
	public class HostUserModeProfile : ProxyWebBase
	{
		/// <summary>
		/// Shared backing field for GatewayBandWidthLimit and BandwidthLimit; -1 is stored in place
		/// of 200.
		/// </summary>
		int _bandwidthLimit;
		
		/// <summary>
		/// Exposes the stored value as it is, so it reads -1 after BandwidthLimit is set to 200.
		/// Assigning 200 here stores 200, which BandwidthLimit also reads as 200.
		/// </summary>
		public int GatewayBandWidthLimit
		{
			get { return _bandwidthLimit; }
			set { _bandwidthLimit = value; }
		}
		/// <summary>
		/// Converts between 200 and the stored -1. Setting 200 stores -1 and reads back 200, while
		/// setting 50 stores and reads 50 through both properties.
		/// </summary>
		public int BandwidthLimit
		{
			get {
			    return _bandwidthLimit == -1 ? 200 : _bandwidthLimit;
            }
			set 
			{
				if (value == 200) _bandwidthLimit = -1;
				else _bandwidthLimit = value;
			}
		}
		public int BgPollingFrequency { get; set; }

        int _captureFrequency;
        /// <summary>
        /// For H264, a value is kept as given if any key of CaptureFrequencyDisplayH264 is greater
        /// than or equal to it; otherwise MaxCaptureFrequency (60) is stored. The value itself is
        /// stored, not the matching key, and ImageType must already be H264 when this runs.
        /// </summary>
        public int CaptureFrequency
        {
            get
            {
                return _captureFrequency;
            }
            set
            {
                if (ImageType == ImageType.H264)
                {
                    _captureFrequency = MaxCaptureFrequency;
                    foreach (var key in HostSetting.CaptureFrequencyDisplayH264.Keys)
                    {
                        if (key >= value)
                        {
                            _captureFrequency = value;
                            break;
                        }
                    }
                }
                else
                {
                    _captureFrequency = value;
                }
            }
        }

        /// <summary>
        /// For H264, the stored frequency is used as a key into CaptureFrequencyDisplayH264, so it
        /// needs to be one of that table's keys; other image types return the stored value.
        /// </summary>
        public int CaptureFrequencyDisplay
        {
            get
            {
                return (ImageType == ImageType.H264)
                    ? HostSetting.CaptureFrequencyDisplayH264[_captureFrequency]
                    : _captureFrequency;
            }
        }

        /// <summary>
        /// Uses the imageType argument, not this profile's ImageType, so a value can be translated
        /// for a type before switching to it; non-H264 input comes back unchanged.
        /// </summary>
        public int TranslateCaptureFrquency(ImageType imageType, int inVal)
        {
            return (imageType == ImageType.H264)
                ? HostSetting.CaptureFrequencyTransformH264[inVal]
                : inVal;
        }

        public string Description { get; set; }
        public string BrowserLocale { get; set; }

        /// <summary>
        /// Only profile "0" gets text built from the current settings; every other ProfileId
        /// returns Description. ProfileId must not be null, because Equals is called on it.
        /// </summary>
        public string DescriptionDisplay
		{
			get
			{
                if (ProfileId.Equals("0"))
                {
                    // 200 shows the localized unlimited text; any other value is divided by 1024
                    // using integer division, for example 2048 gives "2 KB/sec".
                    string bandStr = (BandwidthLimit == 200) ? LocalizeManager.Localize.LocalizeString("IDS_BANDWIDTH_UNLIMITED", BrowserLocale) : (BandwidthLimit / 1024).ToString() + " KB/sec";
                    // Hextile and Jpeg share one format resource and differ only in the type name
                    // and unit ("bpp" or "%"). H264 uses its own format, which takes four
                    // arguments and leaves out polling and bandwidth.
                    switch (ImageType)
                    {
                        case ImageType.Hextile:
                            return string.Format(LocalizeManager.Localize.LocalizeString("IDS_CUSTOM_HEXTILE_PROFILE_FMT", BrowserLocale)
                                , LocalizeManager.Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale)
                                , LocalizeManager.Localize.LocalizeString("IDS_IMAGETYPE_HEXTILE", BrowserLocale)
                                , ImageQualityValue + " bpp"
                                , CaptureFrequency
                                , FpPollingFrequency
                                , BgPollingFrequency
                                , bandStr
                                );

                        case ImageType.Jpeg:
                            return string.Format(LocalizeManager.Localize.LocalizeString("IDS_CUSTOM_HEXTILE_PROFILE_FMT", BrowserLocale)
                                , LocalizeManager.Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale)
                                , LocalizeManager.Localize.LocalizeString("IDS_IMAGETYPE_JPEG", BrowserLocale)
                                , ImageQualityValue + "%"
                                , CaptureFrequency
                                , FpPollingFrequency
                                , BgPollingFrequency
                                , bandStr
                                );

                        case ImageType.H264:
                            return string.Format(LocalizeManager.Localize.LocalizeString("IDS_CUSTOM_H264_PROFILE_FMT", BrowserLocale)
                                , LocalizeManager.Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale)
                                , LocalizeManager.Localize.LocalizeString("IDS_IMAGETYPE_H264", BrowserLocale)
                                , (ImageQualityValue < 1000) ? (ImageQualityValue + "Kbit/sec") : ((ImageQualityValue / 1000.0).ToString("F1") + "Mbit/sec")
                                , CaptureFrequencyDisplay
                                );
                         default: // Unexpected
                            return Description;
                     }
                }
                else
				{
					return Description;
				}
			}
		}

		public int FpPollingFrequency { get; set; }

        int _imageQuality;
        /// <summary>
        /// Same clamping as CaptureFrequency, using ImageQualityDisplayH264 keys and falling back
        /// to MaxImageQuality (4200) when no key reaches the value; it depends on ImageType being
        /// set first.
        /// </summary>
        public int ImageQuality
        {
            get
            {
                return _imageQuality;
            }
            set
            {
                if (ImageType == ImageType.H264)
                {
                    _imageQuality = MaxImageQuality;
                    foreach (var key in HostSetting.ImageQualityDisplayH264.Keys)
                    {
                        if (key >= value)
                        {
                            _imageQuality = value;
                            break;
                        }
                    }
                }
                else
                {
                    _imageQuality = value;
                }
            }
        }

        /// <summary>
        /// Hextile and H264 turn the stored index into a display number through their tables, and
        /// Jpeg returns the stored percentage; DescriptionDisplay shows this value.
        /// </summary>
        public int ImageQualityValue
        {
            get
            {
                return (ImageType == ImageType.Hextile)
                    ? HostSetting.ImageQualityDisplay[_imageQuality]
                    : ((ImageType == ImageType.H264)
                        ? HostSetting.ImageQualityDisplayH264[_imageQuality]
                        : _imageQuality);
            }
        }

        /// <summary>
        /// Picks the transform table from the imageType argument; Jpeg and any other type return
        /// inVal unchanged.
        /// </summary>
        public int TranslateImageQuality(ImageType imageType, int inVal)
        {
            return (imageType == ImageType.Hextile)
                ? HostSetting.ImageQualityTransform[inVal]
                : ((imageType == ImageType.H264)
                    ? HostSetting.ImageQualityTransformH264[inVal]
                    : inVal);
        }

        public ImageType ImageType { get; set; }
        public string ProfileId { get; set; }

		/// <summary>
		/// Slider bounds and steps; each large step equals max minus min, so it jumps from one end
		/// to the other, for example 200 - 20 = 180 for bandwidth.
		/// </summary>
		public int MinBandwidthLimit { get { return 20; } }
		public int MaxBandwidthLimit { get { return 200; } }
		public int BandwidthLimitSmallStep { get { return 2; } }
		public int BandwidthLimitLargeStep { get { return 180; } }
		public int MinBgPollingFrequency { get { return 1; } }
		public int MaxBgPollingFrequency { get { return 10; } }
		public int BgPollingFrequencySmallStep { get { return 1; } }
		public int BgPollingFrequencyLargeStep { get { return 9; } }
		public int MinFpPollingFrequency { get { return 1; } }
		public int MaxFpPollingFrequency { get { return 10; } }
		public int FpPollingFrequencySmallStep { get { return 1; } }
		public int FpPollingFrequencyLargeStep { get { return 9; } }
		/// <summary>
		/// These read ImageType at access time, so the capture range is 30 to 60 in steps of 30 for
		/// H264 and 1 to 10 otherwise.
		/// </summary>
		public int MinCaptureFrequency { get { return (ImageType == ImageType.H264) ? 30 : 1; } }
        public int MaxCaptureFrequency { get { return (ImageType == ImageType.H264) ? 60 : 10; } }
        public int CaptureFrequencySmallStep { get { return (ImageType == ImageType.H264) ? 30 : 1; } }
        public int CaptureFrequencyLargeStep { get { return (ImageType == ImageType.H264) ? 30 : 9; } }
        /// <summary>
        /// Quality ranges: H264 runs 600 to 4200 in steps of 400 (nine steps), Jpeg 20 to 100 with
        /// large step 80, and any other type 6 to 24 with small step 3 and large step 18.
        /// </summary>
        public int MinImageQuality { get { return (ImageType == ImageType.H264) ? 600 : ((ImageType == ImageType.Jpeg) ? 20 : 6); } }
        public int MaxImageQuality { get { return (ImageType == ImageType.H264) ? 4200 : ((ImageType == ImageType.Jpeg) ? 100 : 24); } }
        public int ImageQualitySmallStep { get { return (ImageType == ImageType.H264) ? 400 : ((ImageType == ImageType.Jpeg) ? 1 : 3); } }
        public int ImageQualityLargeStep { get { return (ImageType == ImageType.H264) ? 400 : ((ImageType == ImageType.Jpeg) ? 80 : 18); } }
    }

    /// <summary>
    /// Typed collection of profiles that adds no members to ProxyCollectionBase.
    /// </summary>
    public class HostUserModeProfileCollection : ProxyCollectionBase<HostUserModeProfile>
	{
	}


}
