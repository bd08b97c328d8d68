/*
 * Backs the host settings window on macOS: it loads values from the shared Settings singleton into
 * the controls, writes user edits back, and keeps the gateway and tag tables, the screen profile
 * sliders and the permission radios in step. Most edit paths first check
 * CanEditManagedRootSettings, which is false outside HostService mode or when the app delegate
 * reports root-settings edits restricted by MDM, so restricted users get read-only views. Ordering
 * the window front subscribes to Settings change notifications and status-reporting progress, then
 * reloads the UI. Closing unsubscribes and saves the station name, when editable, and the chat
 * notification bit. Change notifications carry an ID and are marshalled to the main thread, where
 * LoadConfigToUI refreshes only the controls tied to that ID. Gateway and tag edits run through
 * sheet controllers whose completion callbacks write into Settings and reload the matching table.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Phd;
using Phs;
using Proxy.Mono;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Host.PhServer;
using Proxy.Mono.Utility.PrxCom;

namespace Pha_Mac
{
	[Register("HostSettingsController")]
	public class HostSettingsController : AppKit.NSWindowController
	{
		/// <summary>
		/// Each outlet is wired from the nib by property name, so renaming one needs the matching
		/// change in the nib.
		/// </summary>
		[Outlet]
		AppKit.NSButton btnEnablePopupNotifications { get; set; }

		[Outlet]
		AppKit.NSButton btnGatewayResendStatus { get; set; }

		[Outlet]
		AppKit.NSButtonCell btnPermitGrant { get; set; }

		[Outlet]
		AppKit.NSButtonCell btnPermitNone { get; set; }

		[Outlet]
		AppKit.NSButtonCell btnPermitRequest { get; set; }

		[Outlet]
		AppKit.NSButton btnScreenApply { get; set; }

		[Outlet]
		AppKit.NSComboBox comboPermTimout { get; set; }

		[Outlet]
		AppKit.NSComboBox comboScreenProfile { get; set; }

		[Outlet]
		AppKit.NSTextField labelBandwidthLimit { get; set; }

		[Outlet]
		AppKit.NSTextField labelCaptureRate { get; set; }

		[Outlet]
		AppKit.NSTextField labelImageQuality { get; set; }

		[Outlet]
		AppKit.NSTextField labelStatReport { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl segGateway { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl segTags { get; set; }

		[Outlet]
		AppKit.NSSlider sliderBandwidthLimit { get; set; }

		[Outlet]
		AppKit.NSSlider sliderCaptureRate { get; set; }

		[Outlet]
		AppKit.NSSlider sliderImageQuality { get; set; }

		[Outlet]
		AppKit.NSTableView tblGateways { get; set; }

		[Outlet]
		AppKit.NSTableView tblTags { get; set; }

		[Outlet]
		AppKit.NSTextField txtBandwidthLimit { get; set; }

		[Outlet]
		AppKit.NSTextField txtCaptureRate { get; set; }

		[Outlet]
		NSTextFieldExtended txtEvaluatesTo { get; set; }

		[Outlet]
		NSTextFieldExtended txtHostPin { get; set; }

		[Outlet]
		AppKit.NSTextField txtImageQuality { get; set; }

		[Outlet]
		NSTextFieldExtended txtStationName { get; set; }

		[Outlet]
		NSTextFieldExtended txtWorkstationID { get; set; }

		/// <summary>
		/// Disposes each bound outlet and clears it, skipping any already null, so a second call
		/// does nothing.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (btnEnablePopupNotifications != null)
			{
				btnEnablePopupNotifications.Dispose();
				btnEnablePopupNotifications = null;
			}
			if (btnGatewayResendStatus != null)
			{
				btnGatewayResendStatus.Dispose();
				btnGatewayResendStatus = null;
			}
			if (btnPermitGrant != null)
			{
				btnPermitGrant.Dispose();
				btnPermitGrant = null;
			}
			if (btnPermitNone != null)
			{
				btnPermitNone.Dispose();
				btnPermitNone = null;
			}
			if (btnPermitRequest != null)
			{
				btnPermitRequest.Dispose();
				btnPermitRequest = null;
			}
			if (btnScreenApply != null)
			{
				btnScreenApply.Dispose();
				btnScreenApply = null;
			}
			if (comboPermTimout != null)
			{
				comboPermTimout.Dispose();
				comboPermTimout = null;
			}
			if (comboScreenProfile != null)
			{
				comboScreenProfile.Dispose();
				comboScreenProfile = null;
			}
			if (labelBandwidthLimit != null)
			{
				labelBandwidthLimit.Dispose();
				labelBandwidthLimit = null;
			}
			if (labelCaptureRate != null)
			{
				labelCaptureRate.Dispose();
				labelCaptureRate = null;
			}
			if (labelImageQuality != null)
			{
				labelImageQuality.Dispose();
				labelImageQuality = null;
			}
			if (labelStatReport != null)
			{
				labelStatReport.Dispose();
				labelStatReport = null;
			}
			if (segGateway != null)
			{
				segGateway.Dispose();
				segGateway = null;
			}
			if (segTags != null)
			{
				segTags.Dispose();
				segTags = null;
			}
			if (sliderBandwidthLimit != null)
			{
				sliderBandwidthLimit.Dispose();
				sliderBandwidthLimit = null;
			}
			if (sliderCaptureRate != null)
			{
				sliderCaptureRate.Dispose();
				sliderCaptureRate = null;
			}
			if (sliderImageQuality != null)
			{
				sliderImageQuality.Dispose();
				sliderImageQuality = null;
			}
			if (tblGateways != null)
			{
				tblGateways.Dispose();
				tblGateways = null;
			}
			if (tblTags != null)
			{
				tblTags.Dispose();
				tblTags = null;
			}
			if (txtBandwidthLimit != null)
			{
				txtBandwidthLimit.Dispose();
				txtBandwidthLimit = null;
			}
			if (txtCaptureRate != null)
			{
				txtCaptureRate.Dispose();
				txtCaptureRate = null;
			}
			if (txtEvaluatesTo != null)
			{
				txtEvaluatesTo.Dispose();
				txtEvaluatesTo = null;
			}
			if (txtImageQuality != null)
			{
				txtImageQuality.Dispose();
				txtImageQuality = null;
			}
			if (txtStationName != null)
			{
				txtStationName.Dispose();
				txtStationName = null;
			}
			if (txtHostPin != null)
			{
				txtHostPin.Dispose();
				txtHostPin = null;
			}
			if (txtWorkstationID != null)
			{
				txtWorkstationID.Dispose();
				txtWorkstationID = null;
			}
		}

		/// <summary>
		/// Shared settings object read and written by every handler here; the table data sources
		/// use the same Settings.Instance.
		/// </summary>
		Settings settings = Settings.Instance;
		/// <summary>
		/// True only when the host runs in HostService mode, as set in AwakeFromNib; it gates
		/// CanEditManagedRootSettings and the enabled state of the root-only fields.
		/// </summary>
		bool bRoot = true;

		public delegate void ComboSelectionDelegate();

		/// <summary>
		/// Forwards table selection changes to GatewayTableSelectionChanged along with the table it
		/// was created for, so one class serves both the gateways and tags tables.
		/// </summary>
		internal class TableViewDelegate : NSTableViewDelegate
		{
			HostSettingsController Controller { get; set; }
			public enum TableType
			{
				Gateways,
				Tags
			};
			public TableType CurrentTableType { get; private set; }
			
			public TableViewDelegate(HostSettingsController controller, TableType type)
			{
				Controller = controller;
				CurrentTableType = type;
			}
			public override void SelectionDidChange(NSNotification notification)
			{
				Controller.GatewayTableSelectionChanged(CurrentTableType);
			}
		}

		/// <summary>
		/// Minimal combo box delegate exported under the AppKit selector, so a plain C# callback
		/// runs when an item is picked; the callbacks filter out programmatic selections with
		/// internalSelect.
		/// </summary>
		internal class ComboBoxDelegate : NSObject
		{
			private ComboSelectionDelegate SelectionDelegate { get; set; }

			public ComboBoxDelegate(ComboSelectionDelegate selDelegate)
			{
				SelectionDelegate = selDelegate;
			}
			[Export("comboBoxSelectionDidChange:")]
			public void SelectionDidChange(NSNotification notification)
			{
				SelectionDelegate();
			}
		}
		/// <summary>
		/// Serves the tags table from ExtensionTagsAsDictionary, one row per key.
		/// </summary>
		internal class TagsTableDataSource : NSTableViewDataSource
		{
			private string[] keys;
			HostSettingsController Controller { get; set; }
			Settings settings = Settings.Instance;

			public TagsTableDataSource(HostSettingsController controller)
			{
				Controller = controller;
			}

			public override nint GetRowCount(NSTableView tableView)
			{
				// Keys are snapshotted on every row count request, and GetObjectValue indexes into
				// this snapshot, so a count and the cell fetches after it see the same key order.
				keys = settings.ExtensionTagsAsDictionary.Keys.ToArray();
				return keys.Length;
			}

			public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// Guards against a fetch before any row count, or a row beyond the snapshot, by
				// returning an empty string.
				if (keys == null || row >= keys.Length) return (NSString)"";

				NSString columnID = (NSString)tableColumn.Identifier.ToString();
				try
				{
					string key = keys[row];
					// The key may have been removed since the snapshot was taken; the lookup then
					// throws KeyNotFoundException, which is swallowed so the cell shows empty.
					string tag = settings.ExtensionTagsAsDictionary[key];

					switch ((string)columnID)
					{
						case "NAME":
							return (NSString)key;
						case "VALUE":
							return (NSString)tag;
					}
				}
				catch (KeyNotFoundException)
				{
				}
				return (NSString)"";
			}
		}
		/// <summary>
		/// Serves the gateways table from settings.GatewayConfigs, mapping column identifiers to
		/// gateway fields and status images.
		/// </summary>
		internal class GatewaysTableDataSource : NSTableViewDataSource
		{
			NSImage redStatusImg;
			NSImage yellowStatusImg;
			NSImage greenStatusImg;
			HostSettingsController Controller { get; set; }
			Settings settings = Settings.Instance;

			public GatewaysTableDataSource(HostSettingsController controller)
			{
				Controller = controller;
				// Status images are loaded once per data source and reused for every row.
				redStatusImg = NSImage.ImageNamed("GatewayDisconnected.png");
				yellowStatusImg = NSImage.ImageNamed("GatewayUnsecured.png");
				greenStatusImg = NSImage.ImageNamed("GatewayConnected.png");
			}

			public override nint GetRowCount(NSTableView tableView)
			{
				return settings.GatewayConfigs.Count;
			}

			public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// A row past the current count returns null instead of throwing, which covers the
				// list shrinking before the table reloads.
				if (row >= settings.GatewayConfigs.Count)
					return null;

				NSString columnID = (NSString)tableColumn.Identifier.ToString();
				GatewayConfig gateway = settings.GatewayConfigs[(int)row];
				switch ((string)columnID)
				{
					case "GWS_NAME":
						return (NSString)gateway.Name;
					case "STATION_SPEC":
						return (NSString)gateway.StationSpecifier;
					case "STATUS_ICON":
						// S_OK with an active connection shows green, S_OK without one shows
						// yellow, and any other status, S_FALSE included, shows red.
						switch (gateway.LastStatus)
						{
							case (int)HRESULT.S_RESULT.S_OK:
								if (!gateway.IsConnectionActive) return yellowStatusImg;
								return greenStatusImg;
							default:
								return redStatusImg;
						}

					case "LAST_STATUS":
						// S_OK and S_FALSE both display as "0x0"; other codes show as eight
						// upper-case hex digits, so 255 becomes "Error: 0x000000FF".
						switch (gateway.LastStatus)
						{
							case (int)HRESULT.S_RESULT.S_OK:
							case (int)HRESULT.S_RESULT.S_FALSE:
								return (NSString)"0x0";
							default:
								return (NSString)("Error: 0x" + gateway.LastStatus.ToString("X8"));
						}

					case "PROTOCOL":
						// The port is appended only when non-zero: protocol "P" on port 443 reads
						// "P on 443", and with port 0 it reads just "P".
						return (NSString)(gateway.Protocol + (gateway.Port != 0 ? " on " + gateway.Port : ""));
					case "ADDRESS":
						return (NSString)gateway.Address;
					case "LAST_STATUS_MSG":
						// In this column S_FALSE gets its own pending message, unlike the status
						// columns; other codes go through HRESULT.GetProxyErrorString.
						switch (gateway.LastStatus)
						{
							case (int)HRESULT.S_RESULT.S_OK:
								return (NSString)"Ok";
							case (int)HRESULT.S_RESULT.S_FALSE:
								return (NSString)"Connection attempt is pending";
							default:
								return (NSString)(HRESULT.GetProxyErrorString(gateway.LastStatus));
						}
				}
				return (NSString)"";
			}
		}

		public HostSettingsController(ObjCRuntime.NativeHandle handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public HostSettingsController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// Loads the window from the "HostSettings" nib.
		/// </summary>
		public HostSettingsController() : base("HostSettings")
		{
			Initialize();
		}

		/// <summary>
		/// Attached at construction, whichever constructor ran, so that closing always saves and
		/// ordering front always reloads.
		/// </summary>
		void Initialize()
		{
			Window.WillClose += HandleWillClose;
			Window.BeforeOrderFront += HandleBeforeOrderFront;
		}

		public override void AwakeFromNib()
		{
			// Lets the settings window appear on whichever Space is active.
			Window.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;
			
			// Outside HostService mode the window is titled for the on-demand host, and every
			// root-only control below ends up disabled.
			bRoot = HostModuleState.Instance.ServerMode == HostServerMode.HostService;
			if (!bRoot)
			{
				Window.Title = "PROXY Pro Host on Demand Settings";
			}
			else
			{
				// Mirrors the window horizontally: the new X is the visible frame width less the
				// window width and the old X, floored at 0. With equal frames on a 1440-wide
				// screen, a 600-wide window at X 100 moves to X 740.
				CGPoint wpoint = Window.Frame.Location;
				CGRect screenPoint = Window.Screen.Frame;
				CGRect visibleScreenPoint = Window.Screen.VisibleFrame;
				nfloat topBarHeight = (screenPoint.Width - visibleScreenPoint.Width);
				wpoint.X = (nfloat)Math.Max(0, (double)(screenPoint.Width - topBarHeight - Window.Frame.Width - wpoint.X));
				Window.SetFrameOrigin(wpoint);
			}
			txtStationName.EditingEnded += OnStationNameEditingEnded;
			txtStationName.Enabled = CanEditManagedRootSettings;
			txtEvaluatesTo.Enabled = bRoot;
			txtHostPin.Enabled = bRoot;
			txtWorkstationID.Enabled = bRoot;

			// The popup notification toggle is live only when Utilities.OSXMajorMinorVersion is at
			// least 1008; below that it is forced off and disabled.
			if (Utilities.OSXMajorMinorVersion >= 1008)
			{
				// Clicking the checkbox sets or clears only the ChatNotifications bit of
				// HostNotifications and leaves the other bits untouched.
				btnEnablePopupNotifications.Activated += (sender, e) =>
				{
					if (btnEnablePopupNotifications.State == NSCellStateValue.On)
					{
						settings.HostNotifications |= (int)NotificationsBitmask.ChatNotifications;
					}
					else
					{
						settings.HostNotifications &= ~(int)NotificationsBitmask.ChatNotifications;
					}
				};
				btnEnablePopupNotifications.Enabled = bRoot;
			}
			else
			{
				btnEnablePopupNotifications.State = NSCellStateValue.Off;
				btnEnablePopupNotifications.Enabled = false;
			}
			
			// The delegate and data source are created once here; their data is read again from
			// Settings on each ReloadData.
			tblGateways.Delegate = new TableViewDelegate(this, TableViewDelegate.TableType.Gateways);
			tblGateways.DataSource = new GatewaysTableDataSource(this);
			tblGateways.DoubleClick += OnGatewaysDoubleClick;

			btnGatewayResendStatus.Activated += OnGatewayResendStatus;

			// Screen Options
			comboScreenProfile.WeakDelegate = new ComboBoxDelegate(OnScreenProfileChanged);
			comboScreenProfile.Enabled = CanEditManagedRootSettings;
			comboPermTimout.WeakDelegate = new ComboBoxDelegate(OnPermitTimeChanged);
			comboPermTimout.Enabled = CanEditManagedRootSettings;
			
			btnPermitNone.Activated += OnPermitChangedNone;
			btnPermitNone.Enabled = CanEditManagedRootSettings;
			btnPermitGrant.Activated += OnPermitChangedGrant;
			btnPermitGrant.Enabled = CanEditManagedRootSettings;
			btnPermitRequest.Activated += OnPermitChangedRequest;
			btnPermitRequest.Enabled = CanEditManagedRootSettings;

			// Tags
			tblTags.Delegate = new TableViewDelegate(this, TableViewDelegate.TableType.Tags);
			tblTags.DataSource = new TagsTableDataSource(this);
			tblTags.DoubleClick += OnTagsDoubleClick;
			// Slider actions are bound by selector to the exported methods below, so the Export
			// names must match these strings.
			sliderImageQuality.Action = new ObjCRuntime.Selector("sliderImageQualityAction:");
			sliderImageQuality.Enabled = bRoot;
			sliderCaptureRate.Action = new ObjCRuntime.Selector("sliderCaptureRateAction:");
			sliderCaptureRate.Enabled = bRoot;
			sliderBandwidthLimit.Action = new ObjCRuntime.Selector("sliderBandwidthLimitAction:");
			sliderBandwidthLimit.Enabled = bRoot;
			btnScreenApply.Activated += OnScreenApply;
			segTags.Action = new ObjCRuntime.Selector("segTagsAction:");

			// Gateways
			GatewayTableSelectionChanged(TableViewDelegate.TableType.Gateways);
			GatewayTableSelectionChanged(TableViewDelegate.TableType.Tags);

			// First subscription; HandleBeforeOrderFront removes and re-adds these handlers, so
			// they stay single even when the window is shown repeatedly.
			settings.SettingsChangedOccasionally += OnSettingsChanged;
			AppController.Instance.Services.pha.StatusReportingProgressEvent += OnStatusReportingProgress;
		}


		/// <summary>
		/// Runs each time the window is ordered front. The handlers are removed and then added,
		/// which leaves exactly one subscription whether or not HandleWillClose ran first; then
		/// edit rights, fields and both tables are refreshed from Settings.
		/// </summary>
		public void HandleBeforeOrderFront(object sender, EventArgs e)
		{
			settings.SettingsChangedOccasionally -= OnSettingsChanged;
			settings.SettingsChangedOccasionally += OnSettingsChanged;
			AppController.Instance.Services.pha.StatusReportingProgressEvent -= OnStatusReportingProgress;
			AppController.Instance.Services.pha.StatusReportingProgressEvent += OnStatusReportingProgress;
			RefreshRestrictedEditingState();
			LoadConfigToUI();
			tblGateways.ReloadData();
			tblTags.ReloadData();
		}

		void HandleWillClose(object sender, EventArgs e)
		{
			// Unsubscribes before saving so no events reach a closed window. Ordering the window
			// front again reloads the UI and restores the subscriptions.
			AppController.Instance.Services.pha.StatusReportingProgressEvent -= OnStatusReportingProgress;
			settings.SettingsChangedOccasionally -= OnSettingsChanged;

			SaveConfigFromUI();
		}

		/// <summary>
		/// ID -9999 is the default and refreshes every group; any other ID refreshes only the
		/// groups listed for it, so OnSettingsChanged can pass along the ID it received.
		/// </summary>
		async void LoadConfigToUI(int ID = -9999)
		{
			// The context passed to the pha calls is "Root" in HostService mode; otherwise it is
			// the web console URL, or an empty string when that is null.
			string context = HostModuleState.Instance.ServerMode != HostServerMode.HostService
				? (HostModuleState.Instance.WebConsoleURL ?? "")
				: "Root";
			RefreshRestrictedEditingState();

			if (ID == -9999 || ID == 1 || ID == 306)
			{
				txtStationName.StringValue = settings.StationName;
				// This await may suspend the method, so later blocks can run after other events
				// have been handled; each block reads Settings itself when it runs.
				txtEvaluatesTo.StringValue = await AppController.Instance.Services.pha.GetStationNameEvaluated(context);
			}

			if (ID == -9999 || ID == 45)
			{
				if (Utilities.OSXMajorMinorVersion >= 1008)
				{
					btnEnablePopupNotifications.State = (settings.HostNotifications & (int)NotificationsBitmask.ChatNotifications) != 0 ? NSCellStateValue.On : NSCellStateValue.Off;
				}
			}

			if (ID == -9999 || ID == 304)
			{
				txtHostPin.StringValue = settings.HostPIN;
			}

			if (ID == -9999 || ID == 28)
			{
				txtWorkstationID.StringValue = "w=" + settings.WorkstationID;
			}

			// internalSelect is set and cleared with no await between, so any combo selection
			// notification raised by these SelectItem calls returns early in
			// OnScreenProfileChanged and OnPermitTimeChanged instead of writing back to Settings.
			internalSelect = true;
			if (ID == -9999 || ID == 47)
			{
				comboScreenProfile.SelectItem(GetIndexFromProfileKey(settings.CurrentProfileKey));
				ShowScreenProfile(settings.CurrentProfileKey);
			}
			if (ID == -9999 || ID == 9 || ID == 10 || ID == 11)
			{
				// The combo shows the grant or the request timeout, depending on the active
				// permission. With PERM_NONE it is disabled and its selection is left as is, and a
				// value outside the three cases leaves the radios unchanged.
				switch (settings.Permission)
				{
					case (int)PermissionType.PERM_NONE:
						btnPermitNone.State = NSCellStateValue.On;
						btnPermitGrant.State = NSCellStateValue.Off;
						btnPermitRequest.State = NSCellStateValue.Off;
						comboPermTimout.Enabled = false;
						break;
					case (int)PermissionType.PERM_GRANT:
						btnPermitNone.State = NSCellStateValue.Off;
						btnPermitGrant.State = NSCellStateValue.On;
						btnPermitRequest.State = NSCellStateValue.Off;
						comboPermTimout.Enabled = CanEditManagedRootSettings;
						comboPermTimout.SelectItem(GetIndexFromNumberOfSeconds(settings.GrantTime));
						break;
					case (int)PermissionType.PERM_REQUEST:
						btnPermitNone.State = NSCellStateValue.Off;
						btnPermitGrant.State = NSCellStateValue.Off;
						btnPermitRequest.State = NSCellStateValue.On;
						comboPermTimout.Enabled = CanEditManagedRootSettings;
						comboPermTimout.SelectItem(GetIndexFromNumberOfSeconds(settings.RequestTime));
						break;
				}
			}
			internalSelect = false;

			// Shows the last status report, if the service has one, so the label is filled without
			// waiting for a new progress event.
			StatusReportingMessage msg = await AppController.Instance.Services.pha.LastStatusReportingProgress(context);
			if (msg != null)
			{
				ShowStatusReport((ReportingModuleEventCode)msg.EventCode, msg.Info);
			}
		}
		/// <summary>
		/// Only the station name and the chat notification bit are saved here; other controls write
		/// to Settings as they change.
		/// </summary>
		void SaveConfigFromUI()
		{
			if (CanEditManagedRootSettings)
			{
				settings.StationName = txtStationName.StringValue.Trim();
			}
			// Same bit update as the checkbox handler, so the stored value matches the checkbox
			// state at close.
			if (Utilities.OSXMajorMinorVersion >= 1008)
			{
				if (btnEnablePopupNotifications.State == NSCellStateValue.On)
				{
					settings.HostNotifications |= (int)NotificationsBitmask.ChatNotifications;
				}
				else
				{
					settings.HostNotifications &= ~(int)NotificationsBitmask.ChatNotifications;
				}
			}
		}
		//strongly typed window accessor
		public new HostSettings Window
		{
			get
			{
				return (HostSettings)base.Window;
			}
		}

		/// <summary>
		/// Settings notifications may come from another thread, so all UI work is marshalled to the
		/// main thread.
		/// </summary>
		public void OnSettingsChanged(int ID)
		{
			this.InvokeOnMainThread(delegate
			{
				RefreshRestrictedEditingState();
				// IDs 95 and 93 reload the gateways table. Every ID except 49 then also goes to
				// LoadConfigToUI, while 49 reloads only the tags table.
				if (ID == 95 || ID == 93)
				{
					tblGateways.ReloadData();
				}
				if (ID == 49)
				{
					tblTags.ReloadData();
				}
				else
				{
					LoadConfigToUI(ID);
				}
			});
		}

#region screen profiles
		/// <summary>
		/// True while the custom profile sliders hold values that OnScreenApply has not yet
		/// written; it keeps RefreshRestrictedEditingState from overwriting them.
		/// </summary>
		bool customProfileChanged = false;

		/// <summary>
		/// Ignores selections made by code under internalSelect and by users without edit rights;
		/// picking the key already stored does nothing.
		/// </summary>
		private void OnScreenProfileChanged()
		{
			if (internalSelect || !CanEditManagedRootSettings) return;

			int newIndex = (int)comboScreenProfile.SelectedIndex;
			string newKey = GetProfileKeyFromIndex(newIndex);
			if (newKey != settings.CurrentProfileKey)
			{
				settings.CurrentProfileKey = newKey;
				ShowScreenProfile(settings.CurrentProfileKey);
			}
		}

		/// <summary>
		/// Fills the image quality, capture rate and bandwidth controls from the profile with this
		/// key; an unknown key leaves the controls untouched.
		/// </summary>
		private void ShowScreenProfile(string currentProfileKey)
		{
			UserModeProfile prof = settings.UserModeProfiles.ByKey(currentProfileKey);
			if (prof == null) return;
			// Only profile "0" is editable, and only with edit rights. For other profiles the
			// Apply button is hidden, and in every case it starts disabled until a slider moves.
			bool editable = currentProfileKey == "0";
			bool editable2 = editable && CanEditManagedRootSettings;

			labelImageQuality.Enabled = editable2;
			labelCaptureRate.Enabled = editable2;
			labelBandwidthLimit.Enabled = editable2;
			txtImageQuality.Enabled = editable2;
			txtCaptureRate.Enabled = editable2;
			txtBandwidthLimit.Enabled = editable2;
			sliderImageQuality.Enabled = editable2;
			sliderCaptureRate.Enabled = editable2;
			sliderBandwidthLimit.Enabled = editable2;

			btnScreenApply.Hidden = !editable;
			btnScreenApply.Enabled = false;
			// The shown text and the slider position come from the same profile fields, so each
			// slider and its label start in step.
			txtImageQuality.StringValue = prof.ImageQuality + "%";
			sliderImageQuality.IntValue = prof.ImageQuality;
			txtCaptureRate.StringValue = "" + prof.CaptureFrequency;
			sliderCaptureRate.IntValue = prof.CaptureFrequency;
			txtBandwidthLimit.StringValue = GetBandwidthLimitText(prof.BandwidthLimit);
			sliderBandwidthLimit.IntValue = GetBandwidthLimitSliderValue(prof.BandwidthLimit);
			// Reset because the controls now show the stored profile, discarding any unapplied
			// slider moves.
			customProfileChanged = false;

		}

		/// <summary>
		/// Each slider action only updates its label, marks the profile as changed and enables
		/// Apply; Settings is untouched until OnScreenApply.
		/// </summary>
		[Export("sliderImageQualityAction:")]
		public void sliderImageQualityAction(NSObject sender)
		{
			if (!CanEditManagedRootSettings) return;
			customProfileChanged = true;
			btnScreenApply.Enabled = CanEditManagedRootSettings;
			txtImageQuality.StringValue = sliderImageQuality.IntValue + "%";
		}

		[Export("sliderCaptureRateAction:")]
		public void sliderCaptureRateAction(NSObject sender)
		{
			if (!CanEditManagedRootSettings) return;
			customProfileChanged = true;
			btnScreenApply.Enabled = CanEditManagedRootSettings;
			txtCaptureRate.StringValue = "" + sliderCaptureRate.IntValue;
		}

		[Export("sliderBandwidthLimitAction:")]
		public void sliderBandwidthLimitAction(NSObject sender)
		{
			if (!CanEditManagedRootSettings) return;
			customProfileChanged = true;
			btnScreenApply.Enabled = CanEditManagedRootSettings;
			// The label is derived from the slider position through the byte value, so it shows
			// what OnScreenApply would store.
			txtBandwidthLimit.StringValue = GetBandwidthLimitText(GetBandwidthLimitValue(sliderBandwidthLimit.IntValue));
		}

		/// <summary>
		/// Writes all three slider values into profile "0" together, then clears the pending flag
		/// and disables Apply.
		/// </summary>
		private void OnScreenApply(object sender, EventArgs e)
		{
			if (!CanEditManagedRootSettings) return;
			settings.UserModeProfiles.ByKey("0").ImageQuality = sliderImageQuality.IntValue;
			settings.UserModeProfiles.ByKey("0").CaptureFrequency = sliderCaptureRate.IntValue;
			settings.UserModeProfiles.ByKey("0").BandwidthLimit = GetBandwidthLimitValue(sliderBandwidthLimit.IntValue);
			customProfileChanged = false;
			btnScreenApply.Enabled = false;
		}

		/// <summary>
		/// Takes a limit in bytes per second. -1 and anything above 200 KB/s show as unlimited, and
		/// anything up to 20 KB/s shows as 20 KB/sec, so 102400 bytes reads "100 KB/sec".
		/// </summary>
		private string GetBandwidthLimitText(int limit)
		{
			if (limit == -1)
				return "<unlimited>".tr();

			limit = limit / 1024;
			if (limit > 200)
				return "<unlimited>".tr();
			else if (limit <= 20)
				return "20 KB/sec";

			return string.Format("{0} KB/sec", limit);
		}

		/// <summary>
		/// Maps bytes per second to slider position 0..100, where 100 means unlimited; 102400 bytes
		/// is 100 KB/s, and ceil(80 / 1.81) gives position 45.
		/// </summary>
		private int GetBandwidthLimitSliderValue(int limit)
		{
			if (limit == -1)
				return 100;

			limit = limit / 1024;
			if (limit > 200)
				return 100;
			else if (limit <= 20)
				return 0;

			// Inverse of GetBandwidthLimitValue over slider 0..99: a limit of 200 KB/s gives
			// ceil(180 / 1.81) = 100, capped to 99, and 21 KB/s gives ceil(0.55) = 1. Integer
			// division above truncates bytes to whole KB first.
			return Math.Min(99, (int)Math.Ceiling((limit - 20) / 1.81));
		}

		/// <summary>
		/// Position 100 means unlimited (-1). Other positions give 1024 × ceil(20 + 1.81 ×
		/// position), so position 45 gives 1024 × 102 = 104448 bytes, and position 0 gives 20480.
		/// </summary>
		private int GetBandwidthLimitValue(int limit)
		{
			if (limit == 100)
				return -1;

			return 1024 * (int)Math.Ceiling((double)(20f + 1.81f * limit));
		}
		/// <summary>
		/// Without edit rights, any typed text is reverted to the stored name.
		/// </summary>
		private void OnStationNameEditingEnded(object sender, EventArgs e)
		{
			if (!CanEditManagedRootSettings)
			{
				txtStationName.StringValue = settings.StationName;
				return;
			}
			// Alert is not awaited, so the text is cut to 80 characters while the sheet is still
			// up; the result is then trimmed and stored, and trimming may shorten it further.
			if (txtStationName.StringValue.Length > 80)
			{
				string str = txtStationName.StringValue;
				Alert(this.Window, "'Station Name' cannot be longer than 80 characters.", NSAlertStyle.Warning);
				txtStationName.StringValue = str.Substring(0, 80);
			}
			settings.StationName = txtStationName.StringValue.Trim();
		}
		#endregion

		#region gateways
		/// <summary>
		/// Handles both tables. It enables segments according to edit rights and to whether the
		/// selected row is in range for the current data.
		/// </summary>
		void GatewayTableSelectionChanged(TableViewDelegate.TableType CurrentTableType)
		{
			bool canEdit = CanEditManagedRootSettings;
			if (CurrentTableType == TableViewDelegate.TableType.Gateways)
			{
				// Segment 0 adds and needs only edit rights. With a valid row, segments 1 to 4
				// follow edit rights, 5 is always on, and 6 is on only when the row's config has a
				// certificate error.
				segGateway.Cell.SetEnabled(canEdit, 0);
				int row = (int)tblGateways.SelectedRow;
				if (row >= 0 && row < settings.GatewayConfigs.Count)
				{
					for (int i = 1; i < 5; i++)
					{
						segGateway.Cell.SetEnabled(canEdit, i);//enable 'remove', 'up', 'down', 'edit'
					}
					segGateway.Cell.SetEnabled(true, 5); //'view'
					if (Utilities.GetConfigErrorType(settings.GatewayConfigs[row]) == ConfigErrorType.CertError)
					{
						segGateway.Cell.SetEnabled(true, 6); //'error'
					}
					else
					{
						segGateway.Cell.SetEnabled(false, 6); //'error'
					}
				}
				else
				{
					// With no row selected, or a stale index past the end, segments 1 to 6 are all
					// disabled.
					for (int i = 1; i < 7; i++)
					{
						segGateway.Cell.SetEnabled(false, i);
					}
				}
			}
			else
			{
				// Tags use segment 0 for adding and segments 1 and 2 when a row is selected; with
				// no valid row, segments 1 to 3 are disabled.
				segTags.Cell.SetEnabled(canEdit, 0);
				int row = (int)tblTags.SelectedRow;
				if (row >= 0 && row < settings.ExtensionTagsAsDictionary.Count)
				{
					segTags.Cell.SetEnabled(canEdit, 1);
					segTags.Cell.SetEnabled(canEdit, 2);
				}
				else
				{
					for (int i = 1; i < 4; i++)
					{
						segTags.Cell.SetEnabled(false, i);
					}
				}
			}
		}

		/// <summary>
		/// The three permission buttons are made to act as a radio group by hand: each turns itself
		/// on and the other two off before OnPermitChanged writes the choice.
		/// </summary>
		void OnPermitChangedNone(object sender, EventArgs e)
		{
			if (!CanEditManagedRootSettings) return;
			btnPermitNone.State = NSCellStateValue.On;
			btnPermitGrant.State = NSCellStateValue.Off;
			btnPermitRequest.State = NSCellStateValue.Off;
			OnPermitChanged();
		}

		void OnPermitChangedGrant(object sender, EventArgs e)
		{
			if (!CanEditManagedRootSettings) return;
			btnPermitNone.State = NSCellStateValue.Off;
			btnPermitGrant.State = NSCellStateValue.On;
			btnPermitRequest.State = NSCellStateValue.Off;
			OnPermitChanged();
		}

		void OnPermitChangedRequest(object sender, EventArgs e)
		{
			if (!CanEditManagedRootSettings) return;
			btnPermitNone.State = NSCellStateValue.Off;
			btnPermitGrant.State = NSCellStateValue.Off;
			btnPermitRequest.State = NSCellStateValue.On;
			OnPermitChanged();
		}

		bool internalSelect = false;

		/// <summary>
		/// Reads back whichever button is on, stores that permission and selects the stored timeout
		/// for grant or request; internalSelect keeps that selection from being written back as a
		/// user change.
		/// </summary>
		void OnPermitChanged()
		{
			if (!CanEditManagedRootSettings) return;
			// AppController.Instance.Updating is set before each Settings write made from this
			// window's edit handlers.
			AppController.Instance.Updating = true;
			internalSelect = true;
			if (btnPermitNone.State == NSCellStateValue.On)
			{
				settings.Permission = (int)PermissionType.PERM_NONE;
				comboPermTimout.Enabled = false;
			}
			else if (btnPermitGrant.State == NSCellStateValue.On)
			{
				settings.Permission = (int)PermissionType.PERM_GRANT;
				comboPermTimout.SelectItem(GetIndexFromNumberOfSeconds(settings.GrantTime));
				comboPermTimout.Enabled = CanEditManagedRootSettings;
			}
			else if (btnPermitRequest.State == NSCellStateValue.On)
			{
				settings.Permission = (int)PermissionType.PERM_REQUEST;
				comboPermTimout.SelectItem(GetIndexFromNumberOfSeconds(settings.RequestTime));
				comboPermTimout.Enabled = CanEditManagedRootSettings;
			}
			internalSelect = false;
		}

		/// <summary>
		/// Stores the picked timeout into GrantTime or RequestTime, depending on the active
		/// permission; with PERM_NONE nothing is written.
		/// </summary>
		void OnPermitTimeChanged()
		{
			if (internalSelect || !CanEditManagedRootSettings) return;
			AppController.Instance.Updating = true;
			if (btnPermitGrant.State == NSCellStateValue.On)
			{
				settings.GrantTime = GetNumberOfSecondsFromIndex((int)comboPermTimout.SelectedIndex);
			}
			else if (btnPermitRequest.State == NSCellStateValue.On)
			{
				settings.RequestTime = GetNumberOfSecondsFromIndex((int)comboPermTimout.SelectedIndex);
			}
		}

		/// <summary>
		/// The new gateway is built from the sheet's fields, with control mode enabled, and passed
		/// to AddGatewayConfig with index -1, but only when the sheet was neither cancelled nor
		/// left unchanged.
		/// </summary>
		private void AddGateway()
		{
			if (!CanEditManagedRootSettings) return;
			ctrlEditGateway = new EditGatewayController();
			this.Window.BeginSheet(ctrlEditGateway.Window, (nint res) =>
			{
				if (!ctrlEditGateway.IsCanceled && ctrlEditGateway.IsChanged)
				{
					var cfg = new GatewayConfig();
					cfg.Port = ctrlEditGateway.Port;
					cfg.Protocol = ctrlEditGateway.Protocol;
					cfg.StationSpecifier = ctrlEditGateway.StationSpecifier;
					cfg.ControlMode = (int)ControlMode.CM_ENABLED;
					cfg.CertError = ctrlEditGateway.AcceptedCertError;

					AppController.Instance.Updating = true;
					settings.AddGatewayConfig(cfg, -1);

					tblGateways.ReloadData();
				}
			});
		}

		/// <summary>
		/// Works from a copied array, so the row lookup does not change while the confirmation
		/// sheet is up; answering No leaves the list unchanged.
		/// </summary>
		private async void RemoveGateway()
		{
			if (!CanEditManagedRootSettings) return;
			int row = (int)tblGateways.SelectedRow;
			GatewayConfig[] cfgs = settings.GatewayConfigs.CopyToArray();
			// The row is range-checked against the copy; -1 for no selection is rejected here.
			if (row >= 0 && row < cfgs.Count())
			{
				GatewayConfig Gateway = cfgs[row];

				if (!await ActionDialog2Btn(this.Window, "Do you really want to delete Gateway: " + Gateway.StationSpecifier + "?", "Yes", "No", NSAlertStyle.Warning))
				{
					return;
				}
				AppController.Instance.Updating = true;
				settings.DeleteGatewayConfig(Gateway);

				tblGateways.ReloadData();
			}
		}

		/// <summary>
		/// Needs at least two gateways and a selected row below the first; the selection follows
		/// the moved item to row - 1.
		/// </summary>
		private void UpGateway()
		{
			if (!CanEditManagedRootSettings) return;
			if (settings.GatewayConfigs.Count < 2) return;
			int row = (int)tblGateways.SelectedRow;
			// Check for valid data.
			if (row > 0 && row < settings.GatewayConfigs.Count)
			{
				AppController.Instance.Updating = true;
				// Move the GWS up the list.
				settings.GatewayConfigs.MoveUp(row);
				tblGateways.SelectRow(row - 1, false);

				// Reload the GWS list.
				tblGateways.ReloadData();
			}
		}

		/// <summary>
		/// Mirror of UpGateway: the last row can't move down, and the selection moves to row + 1.
		/// </summary>
		private void DownGateway()
		{
			if (!CanEditManagedRootSettings) return;
			if (settings.GatewayConfigs.Count < 2) return;
			int row = (int)tblGateways.SelectedRow;
			if (row >= 0 && row < settings.GatewayConfigs.Count - 1)
			{
				AppController.Instance.Updating = true;
				// Move the GWS down the list.
				settings.GatewayConfigs.MoveDown(row);
				tblGateways.SelectRow(row + 1, false);

				// Reload the GWS list.
				tblGateways.ReloadData();
			}
		}

		/// <summary>
		/// Opens the editor read-only when edit rights are missing. On completion the rights are
		/// checked again, and the old config is deleted and the new one added at the same index, so
		/// its position is kept.
		/// </summary>
		private void EditGateway()
		{
			int index = (int)tblGateways.SelectedRow;
			GatewayConfig[] cfgs = settings.GatewayConfigs.CopyToArray();
			if (index >= 0 && index < cfgs.Count())
			{
				GatewayConfig conf = cfgs[index];

				ctrlEditGateway = new EditGatewayController(conf.Port, conf.Protocol, conf.StationSpecifier, !CanEditManagedRootSettings);
				this.Window.BeginSheet(ctrlEditGateway.Window, (nint res) =>
				{
					if (!ctrlEditGateway.IsCanceled && ctrlEditGateway.IsChanged && CanEditManagedRootSettings)
					{
						var cfg = new GatewayConfig();
						cfg.Port = ctrlEditGateway.Port;
						cfg.Protocol = ctrlEditGateway.Protocol;
						cfg.StationSpecifier = ctrlEditGateway.StationSpecifier;
						cfg.ControlMode = (int)ControlMode.CM_ENABLED;
						cfg.CertError = ctrlEditGateway.AcceptedCertError;

						AppController.Instance.Updating = true;
						settings.DeleteGatewayConfig(conf);
						settings.AddGatewayConfig(cfg, index);

						tblGateways.ReloadData();
					}
				});
			}
		}

		/// <summary>
		/// Opens a view-only sheet for the selected gateway; its completion handler does nothing.
		/// </summary>
		private void ViewGateway()
		{
			int index = (int)tblGateways.SelectedRow;
			if (index >= 0 && index < settings.GatewayConfigs.Count)
			{
				GatewayConfig conf = settings.GatewayConfigs[index];
				ctrlViewGateway = new ViewGatewayController(conf);
				this.Window.BeginSheet(ctrlViewGateway.Window, (nint nint) => { });
			}
		}

		/// <summary>
		/// The sheet edits a copy of the stored certificate error. Only if its Action changed is
		/// the copy stored on the config and AppController notified through
		/// OnCertErrorActionChanged.
		/// </summary>
		private void ViewError()
		{
			int index = (int)tblGateways.SelectedRow;
			if (index >= 0 && index < settings.GatewayConfigs.Count)
			{
				GatewayConfig conf = settings.GatewayConfigs[index];
				ProxyCertError ce = new ProxyCertError();
				ce.Action = conf.CertError.Action;
				ce.Cert = conf.CertError.Cert;
				ce.Error = conf.CertError.Error;
				GatewayCertificateController gcc = new GatewayCertificateController(conf.StationSpecifier, ce);
				this.Window.BeginSheet(gcc.Window, async (nint nint) =>
				{
					if (ce.Action != conf.CertError.Action)
					{
						conf.CertError = ce;
						await AppController.Instance.OnCertErrorActionChanged();
					}
				});
			}
		}
		[Action("segGatewayAction:")]
		void segGatewayAction(NSObject sender)
		{
			// Without edit rights, only the view and error segments get through.
			if (!CanEditManagedRootSettings && segGateway.SelectedSegment != (int)SEG_GWS.ViewGW && segGateway.SelectedSegment != (int)SEG_GWS.Error) return;
			switch (segGateway.SelectedSegment)
			{
				case (int)SEG_GWS.AddGW:
					AddGateway();
					break;
				case (int)SEG_GWS.RemoveGW:
					RemoveGateway();
					break;
				case (int)SEG_GWS.UpGW:
					UpGateway();
					break;
				case (int)SEG_GWS.DownGW:
					DownGateway();
					break;
				case (int)SEG_GWS.EditGW:
					EditGateway();
					break;
				case (int)SEG_GWS.ViewGW:
					ViewGateway();
					break;
				case (int)SEG_GWS.Error:
					ViewError();
					break;
			}
		}

		/// <summary>
		/// Double-click edits when editing is allowed and otherwise falls back to the read-only
		/// view.
		/// </summary>
		void OnGatewaysDoubleClick(object sender, EventArgs e)
		{
			if (CanEditManagedRootSettings)
			{
				EditGateway();
			}
			else
			{
				ViewGateway();
			}
		}

		private async void OnGatewayResendStatus(object sender, EventArgs e)
		{
			await AppController.Instance.Services.pha.ResendHostStatusToGateways();
		}

		/// <summary>
		/// Progress can arrive off the main thread, so the label update is marshalled there; events
		/// that arrive while the app is closing are dropped.
		/// </summary>
		private void OnStatusReportingProgress(ReportingModuleEventCode eventCode, string wszInfo)
		{
			if (AppController.Instance.IsClosing) return;
			this.InvokeOnMainThread(() => ShowStatusReport(eventCode, wszInfo));
		}

		/// <summary>
		/// Maps each progress code to a localized message, inserting the info string for the
		/// resolving, connecting and updating stages; EVENT_ACTION shows the info text as is.
		/// </summary>
		private void ShowStatusReport(ReportingModuleEventCode eventCode, string wszInfo)
		{
			switch (eventCode)
			{
				case ReportingModuleEventCode.EVENT_ACTION:
					labelStatReport.StringValue = wszInfo;
					break;
				case ReportingModuleEventCode.EVENT_IDLE:
					labelStatReport.StringValue = "Status Reporting is idle.".tr();
					break;
				case ReportingModuleEventCode.EVENT_HOST_RESOLVING:
					labelStatReport.StringValue = string.Format("Host is resolving Gateway '{0}'...".tr(), wszInfo);
					break;
				case ReportingModuleEventCode.EVENT_HOST_RESOLVED:
					labelStatReport.StringValue = string.Format("Host name resolution complete: {0}".tr(), wszInfo);
					break;
				case ReportingModuleEventCode.EVENT_HOST_CONNECTING:
					labelStatReport.StringValue = string.Format("Host is connecting to '{0}'...".tr(), wszInfo);
					break;
				case ReportingModuleEventCode.EVENT_HOST_CONNECTED:
					labelStatReport.StringValue = string.Format("Host connection complete: {0}".tr(), wszInfo);
					break;
				case ReportingModuleEventCode.EVENT_HOST_UPDATING:
					labelStatReport.StringValue = string.Format("Host is updating Gateway '{0}'...".tr(), wszInfo);
					break;
				default:
					labelStatReport.StringValue = string.Format("Action # {0} : {0}".tr(), eventCode, wszInfo);
					break;
			}
		}
#endregion

#region helper
		/// <summary>
		/// Combo order puts profile "0" last: keys "1" to "4" map to items 0 to 3, and "0" maps to
		/// item 4; an unknown key selects item 0.
		/// </summary>
		private int GetIndexFromProfileKey(string key)
		{
			switch (key)
			{
				case "0":
					return 4;
				case "1":
					return 0;
				case "2":
					return 1;
				case "3":
					return 2;
				case "4":
					return 3;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse of GetIndexFromProfileKey; an index outside 0..4, such as -1 for no selection,
		/// gives "1".
		/// </summary>
		private string GetProfileKeyFromIndex(int index)
		{
			switch (index)
			{
				case 0:
					return "1";
				case 1:
					return "2";
				case 2:
					return "3";
				case 3:
					return "4";
				case 4:
					return "0";
				default:
					return "1";
			}
		}


		/// <summary>
		/// Rounds a stored time up to the next combo entry, so 45 seconds selects the 1 minute
		/// item. 0 selects Never, and negative values or anything above 300 seconds select item 5.
		/// </summary>
		private int GetIndexFromNumberOfSeconds(int seconds)
		{
			if (seconds == 0)// "Never"
				return 6;
			if (seconds > 0 && seconds <= 10)// "10 seconds"
				return 0;
			if (seconds > 10 && seconds <= 30)// "30 seconds"
				return 1;
			if (seconds > 30 && seconds <= 60)// "1 minute"
				return 2;
			if (seconds > 60 && seconds <= 120)// "2 minutes"
				return 3;
			if (seconds > 120 && seconds <= 300)// "5 minutes"
				return 4;
			return 5;
		}

		/// <summary>
		/// Item 5 stores 900 seconds and item 6 stores 0; any other index, such as -1, gives 30.
		/// </summary>
		private int GetNumberOfSecondsFromIndex(int index)
		{
			switch (index)
			{
				case 0:// "10 seconds"
					return 10;
				case 1:// "30 seconds"
					return 30;
				case 2:// "1 minute"
					return 60;
				case 3:// "2 minutes"
					return 120;
				case 4:// "5 minutes"
					return 300;
				case 5:// "15 minutes"
					return 900;
				case 6:// "Never"
					return 0;
				default:
					return 30;
			}
		}
		#endregion
		/// <summary>
		/// One shared slot for the open alert, set while a sheet is showing and cleared when it
		/// ends, so that Close can end it.
		/// </summary>
		private static NSAlert alert;
		/// <summary>
		/// Async void, so callers continue at once while the sheet is showing.
		/// </summary>
		public static async void Alert(NSWindow window, string alertStr, NSAlertStyle style)
		{
			alert = new NSAlert();
			alert.MessageText = alertStr.tr();
			alert.AlertStyle = style;
			alert.AddButton("Ok".tr());
			alert.Buttons[0].KeyEquivalent = "";	// don't want to clobber the PHA's Return UI

			await alert.BeginSheetAsync(window);
			alert = null;
		}

		public static Task<bool> ActionAlert(NSWindow window, string alertStr)
		{
			return ActionDialog2Btn(window, alertStr, "Ok", "Cancel", NSAlertStyle.Warning);
		}
		/// <summary>
		/// Returns true only when the first button is chosen; the alert text and both button titles
		/// are localized through tr().
		/// </summary>
		public static async Task<bool> ActionDialog2Btn(NSWindow window, string alertStr, string firstButton, string secondButton, NSAlertStyle style)
		{
			alert = new NSAlert();
			alert.MessageText = alertStr.tr();
			alert.AlertStyle = style;
			alert.AddButton(firstButton.tr());
			alert.AddButton(secondButton.tr());
			alert.Buttons[0].KeyEquivalent = "";    // don't want to clobber the PHA's Return UI
			alert.Buttons[1].KeyEquivalent = "";    // don't want to clobber the PHA's Return UI

			var response = await alert.BeginSheetAsync(window);
			alert = null;
			return (int)response == (int)NSAlertButtonReturn.First;
		}

		private EditGatewayController ctrlEditGateway;
		private ViewGatewayController ctrlViewGateway;

		public enum ModalResult
		{
			Unknown,
			OK,
			Cancel
		}

		/// <summary>
		/// Sheet controllers are kept in fields so that Close can end any still attached.
		/// </summary>
		private EditTagController ctrlEditTag;

		/// <summary>
		/// A name that already exists shows a warning and leaves the tags unchanged. Otherwise the
		/// dictionary is updated and assigned back through ExtensionTagsAsDictionary, so Settings
		/// receives it.
		/// </summary>
		private void AddTag()
		{
			if (!CanEditManagedRootSettings) return;
			ctrlEditTag = new EditTagController();
			this.Window.BeginSheet(ctrlEditTag.Window, (nint res) =>
			{
				if (!ctrlEditTag.IsCanceled && ctrlEditTag.IsChanged)
				{
					var tags = settings.ExtensionTagsAsDictionary;
					if (tags.ContainsKey(ctrlEditTag.Name))
					{
						Alert(this.Window, string.Format("Tag Name {0} already exists.", ctrlEditTag.Name), NSAlertStyle.Warning);
						return;
					}
					AppController.Instance.Updating = true;
					tags[ctrlEditTag.Name] = ctrlEditTag.Value;
					settings.ExtensionTagsAsDictionary = tags;
					tblTags.ReloadData();
				}
			});
		}

		private void RemoveTag()
		{
			if (!CanEditManagedRootSettings) return;
			int row = (int)tblTags.SelectedRow;
			var tags = settings.ExtensionTagsAsDictionary;
			if (row >= 0 && row < tags.Count)
			{
				// The key comes from the cell text in column 0 of the row; if Remove finds no such
				// key, nothing is written.
				NSCell cell = tblTags.GetCell(0, row);
				if (tags.Remove(cell.StringValue))
				{
					AppController.Instance.Updating = true;
					settings.ExtensionTagsAsDictionary = tags;
					tblTags.ReloadData();
				}
			}
		}

		/// <summary>
		/// The selected row's name is read from the table cell and must still exist in the
		/// dictionary. The dictionary is read again when the sheet completes, so changes made in
		/// the meantime are kept.
		/// </summary>
		private void DoEditTag()
		{
			if (!CanEditManagedRootSettings) return;
			int row = (int)tblTags.SelectedRow;
			var tags = settings.ExtensionTagsAsDictionary;
			if (row >= 0 && row < tags.Count)
			{
				string tagName = tblTags.GetCell(0, row).StringValue;
				if (!tags.ContainsKey(tagName))
					return;
				string tagValue = tags[tagName];

				ctrlEditTag = new EditTagController(tagName, tagValue, !CanEditManagedRootSettings);
				this.Window.BeginSheet(ctrlEditTag.Window, (nint res) =>
				{
					if (!ctrlEditTag.IsCanceled && ctrlEditTag.IsChanged && CanEditManagedRootSettings)
					{
						tags = settings.ExtensionTagsAsDictionary;
						AppController.Instance.Updating = true;
						tags[ctrlEditTag.Name] = ctrlEditTag.Value;
						settings.ExtensionTagsAsDictionary = tags;
						tblTags.ReloadData();
					}
				});
			}
		}

		/// <summary>
		/// Tag actions need edit rights; segments map through SEG_TAGS to add, remove and edit.
		/// </summary>
		[Export("segTagsAction:")]
		public void segTagsAction(NSObject sender)
		{
			if (!CanEditManagedRootSettings) return;
			switch (segTags.SelectedSegment)
			{
				case (int)SEG_TAGS.Add:
					AddTag();
					break;
				case (int)SEG_TAGS.Remove:
					RemoveTag();
					break;
				case (int)SEG_TAGS.Edit:
					DoEditTag();
					break;
			}
		}

		void OnTagsDoubleClick(object sender, EventArgs e)
		{
			if (CanEditManagedRootSettings)
			{
				DoEditTag();
			}
		}

		/// <summary>
		/// Before closing, ends any sheet whose controller or alert field is still set, so no sheet
		/// stays attached to the window.
		/// </summary>
		public override void Close()
		{
			if (alert != null)
				this.Window.EndSheet(alert.Window);
			if (ctrlEditGateway != null)
				this.Window.EndSheet(ctrlEditGateway.Window);
			if (ctrlViewGateway != null)
				this.Window.EndSheet(ctrlViewGateway.Window);
			if (ctrlEditTag != null)
				this.Window.EndSheet(ctrlEditTag.Window);

			base.Close();
		}

		/// <summary>
		/// False outside HostService mode. In that mode, editing is allowed unless the app delegate
		/// reports that root-settings edits are restricted by MDM, and a missing AppDelegate counts
		/// as not restricted.
		/// </summary>
		private bool CanEditManagedRootSettings
		{
			get
			{
				if (!bRoot) return false;
				return !((NSApplication.SharedApplication.Delegate as AppDelegate)?.AreRootSettingsEditsRestrictedByMDM ?? false);
			}
		}

		/// <summary>
		/// Re-applies edit rights to the controls they gate; called on order front, on each
		/// settings change and from LoadConfigToUI.
		/// </summary>
		private void RefreshRestrictedEditingState()
		{
			txtStationName.Enabled = CanEditManagedRootSettings;
			comboScreenProfile.Enabled = CanEditManagedRootSettings;
			btnPermitNone.Enabled = CanEditManagedRootSettings;
			btnPermitGrant.Enabled = CanEditManagedRootSettings;
			btnPermitRequest.Enabled = CanEditManagedRootSettings;
			// Re-applies the per-profile enabled state, since those controls also depend on edit
			// rights, unless unapplied custom edits are pending and still allowed.
			if (!customProfileChanged || !CanEditManagedRootSettings)
				ShowScreenProfile(settings.CurrentProfileKey);
			GatewayTableSelectionChanged(TableViewDelegate.TableType.Gateways);
			GatewayTableSelectionChanged(TableViewDelegate.TableType.Tags);
		}
	}
}
