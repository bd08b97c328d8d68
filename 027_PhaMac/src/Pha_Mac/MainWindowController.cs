using Proxy.Mono.Host.PhSettings;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System;
using System.Threading.Tasks;

namespace Pha_Mac
{
	[Register ("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
		NSButton alertButton;
		NSButton exitButton;
		NSButton settingsButton;
		NSButton terminateButton;
		NSTimer alertTimer;
		bool checkForAlerts;
		GatewayErrorController ctrlGatewayError;
		[Outlet]
		NSButton btnAlert {
			get { return this.alertButton;  }
			set { this.alertButton = value; }
		}
		[Outlet]
		NSButton btnExit {
			get { return this.exitButton;  }
			set { this.exitButton = value; }
		}
		[Outlet]
		NSButton btnSettings {
			get { return this.settingsButton;  }
			set { this.settingsButton = value; }
		}
		[Outlet]
		NSButton btnTerminate {
			get { return this.terminateButton;  }
			set { this.terminateButton = value; }
		}
		void ReleaseDesignerOutlets ()
		{
			if (btnExit != null) {
				btnExit.Dispose ();
				btnExit = null;
			}

			if (btnSettings != null) {
				btnSettings.Dispose ();
				btnSettings = null;
			}

			if (btnTerminate != null) {
				btnTerminate.Dispose ();
				btnTerminate = null;
			}

			if (btnAlert != null) {
				btnAlert.Dispose ();
				btnAlert = null;
			}
		}
		/// <summary>
		///  Occurs when the window's state changes.
		/// </summary>
		public event EventHandler<EventArgs> StatusUpdate;

		#region Constructors

		// Called when created from unmanaged code
		public MainWindowController (NativeHandle handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public MainWindowController () : base ("MainWindow")
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		//strongly typed window accessor
		public new MainWindow Window {
			get {
				return (MainWindow)base.Window;
			}
		}

		#region NSWindowDelegate
		/// <summary>
		/// Called when the window is loaded from the nib.
		/// </summary>
		public override void AwakeFromNib ()
		{
			Window.CollectionBehavior
				= NSWindowCollectionBehavior.CanJoinAllSpaces;
			Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Initializing.png"));

			btnSettings.Activated += (object sender, EventArgs e) => {
				AppController.Instance.ShowPreferences ();
			};

			btnExit.Activated += (object sender, EventArgs e) => {
				var contexts = Proxy.Mono.Host.PhSettings.SettingsContextManager.Instance.GetAllContexts ();

				// Sharing is stopped only for the first context; with no contexts, the button does
				// nothing.
				if (contexts != null && contexts.Count > 0)
					AppController.Instance.StopSharing (contexts[0].Context);
			};

			btnTerminate.Activated += (object sender, EventArgs e) => {
				AppController.Instance.TerminateConnection ();
			};

			btnAlert.Activated += ShowGatewayErrors;

			// Tells the system not to draw a modified image when the button is disabled
			btnTerminate.Cell.ImageDimsWhenDisabled = false;
			// The terminate and alert buttons start disabled until UpdateState or the alert timer
			// enables them.
			EnableButtonTerminate (false);

			btnAlert.Cell.ImageDimsWhenDisabled = false;
			EnableButtonAlert (false);
		}

		/// <summary>
		/// Sets the window state.
		/// </summary>
		public void UpdateState ()
		{
			// Without an application controller there is no state to show, so the window and the
			// StatusUpdate event are left untouched.
			if (AppController.Instance == null)
				return;

			switch (AppController.Instance.State) {
			case Phs.HostState.Inactive:
				Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Error.png"));
				EnableButtonTerminate (false);
				break;
			case Phs.HostState.Initializing:
				// In Initializing, Waiting and Failed an active share takes priority over the host
				// state for the background and the terminate button.
				if (AppController.Instance.SharingState == Phs.HostSharingState.Active) {
					Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Sharing.png"));
					EnableButtonTerminate (true);
				} else {
					Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Initializing.png"));
					EnableButtonTerminate (false);
				}

				break;
			case Phs.HostState.Waiting:
				if (AppController.Instance.SharingState == Phs.HostSharingState.Active) {
					Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Sharing.png"));
					EnableButtonTerminate (true);
				} else {
					Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Connected.png"));
					EnableButtonTerminate (false);
				}

				// Waiting turns alert monitoring off and Failed turns it on; Inactive and
				// Initializing leave the current monitoring state as it was.
				EnableCheckForAlerts (false);
				break;
			case Phs.HostState.Failed:
				if (AppController.Instance.SharingState == Phs.HostSharingState.Active) {
					Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Sharing.png"));
					EnableButtonTerminate (true);
				} else {
					Window.BackgroundColor = NSColor.FromPatternImage (NSImage.ImageNamed ("~BugPanelBackground~-Error.png"));
					EnableButtonTerminate (false);
				}

				EnableCheckForAlerts (true);
				break;
			default:
				break;
			}
			// Listeners are notified after every call, even when the state matched no case.
			if (StatusUpdate != null)
				StatusUpdate (this, new EventArgs ());
		}
		/// <summary>
		/// Brings up new Gateway Errors view disallowing the Error view from activing again.
		/// Opens the settings afterwards if requested by the Gateway Errors view.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		async void ShowGatewayErrors (object sender, EventArgs e)
		{
			// Block subseqent attempts to show Gateway Error window.
			if (ctrlGatewayError != null)
				return;

			// Build window instance.
			ctrlGatewayError = new GatewayErrorController (this);

			// Show the window.
			ctrlGatewayError.Window.MakeKeyAndOrderFront (this);
			ctrlGatewayError.Window.OrderFrontRegardless ();
			ctrlGatewayError.Window.Level = NSWindowLevel.ModalPanel;
			NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);

			// Wait until window has closed.
			var select = new System.Threading.AutoResetEvent (false);

			ctrlGatewayError.Window.WillClose += (object obj, EventArgs args) => {
				select.Set ();
			};

			await System.Threading.Tasks.Task.Run<bool> (() => {
				return select.WaitOne ();
			});

			// Open Settings control if requested.
			if (ctrlGatewayError.InvokeHostSettings)
				AppController.Instance.ShowPreferences ();

			// Clearing the field is what lets the alert button open the window again; until this
			// runs, further clicks return early.
			ctrlGatewayError = null; // Fully release controller.
		}
		#endregion

		#region Button Management

		private void EnableButtonTerminate (bool enabled)
		{
			btnTerminate.Enabled = enabled;
			btnTerminate.Image = enabled ? NSImage.ImageNamed ("Terminate-Up.png") : NSImage.ImageNamed ("Terminate-Disabled.png");
		}

		#endregion

		#region Alert Management
		/// <summary>
		/// Activates and Deactivates monitoring of Gateway Errors and displays Alert accordingly.
		/// </summary>
		/// <param name="enabled">Alerts.</param>
		private void EnableCheckForAlerts (bool enabled)
		{
			// Setting the flag before the immediate check makes disabling take effect at once:
			// with the flag false, CheckForAlerts turns the button off regardless of gateway
			// state.
			checkForAlerts = enabled;

			// Set the initial state of the Alert.
			CheckForAlerts (alertTimer);

			// Any existing timer is dropped first so at most one repeating timer is ever
			// scheduled; when monitoring is off, none remains.
			ResetAlertTimer ();

			if (checkForAlerts)
				SetAlertTimer ();
		}

		/// <summary>
		/// Sets periodic alert timer and checks error status.
		/// </summary>
		private void SetAlertTimer ()
		{
			ResetAlertTimer ();

			// Fires every second on the current run loop and keeps firing until invalidated by
			// ResetAlertTimer.
			alertTimer = NSTimer.CreateRepeatingScheduledTimer (1, (timer) => {
				CheckForAlerts (timer);
			});
		}

		/// <summary>
		/// Resets alert timer via timer invalidate.
		/// </summary>
		private void ResetAlertTimer ()
		{
			// Invalidate is only called on a timer that is still valid; the reference is cleared
			// either way so a later reset is a no-op.
			if (alertTimer != null) {
				if (alertTimer.IsValid)
					alertTimer.Invalidate ();

				alertTimer = null;
			}
		}

		/// <summary>
		/// Checks for error and updates Alert display accordingly.
		/// </summary>
		/// <param name="timer">Timer.</param>
		private void CheckForAlerts (NSTimer timer)
		{
			// The flag gates the gateway scan, so while monitoring is off the settings are not
			// read and the button stays disabled.
			var alert = checkForAlerts && HasGatewayErrors ();

			EnableButtonAlert (alert);
		}

		private void EnableButtonAlert (bool enabled)
		{
			btnAlert.Enabled = enabled;
			btnAlert.Image = enabled ? NSImage.ImageNamed ("Alert-Up.png") : NSImage.ImageNamed ("Alert-Disabled.png");
		}

		/// <summary>
		/// Checks whether any gateway reported an error status.
		/// </summary>
		/// <returns><c>true</c>, if a gateway has an error, <c>false</c> otherwise.</returns>
		private bool HasGatewayErrors ()
		{
			// Any status other than Success or Unused counts as an error. An empty gateway list
			// yields false.
			foreach (var g in Settings.Instance.GatewayConfigs) {
				if (g.LastStatus != Proxy.Mono.Host.PhSettings.GatewayStatus.Success
					&& g.LastStatus != Proxy.Mono.Host.PhSettings.GatewayStatus.Unused)
					return true;
			}

			return false;
		}

		#endregion

		#region Controls

		/// <summary>
		/// Handles window closing event to cleanup alert timer.
		/// </summary>
		/// <param name="notification">Notification.</param>
		[Export ("windowWillClose:")]
		public void WindowWillClose (NSNotification notification)
		{
			// The timer is stopped on close so it does not keep updating the button of a closed
			// window.
			ResetAlertTimer ();
		}
		#endregion

		#region AppDelegate
		/// <summary>
		/// Called when the application is closing.  Stops the alert timer and notifies the window.
		/// </summary>
		public void AppClosing ()
		{
			// The timer is stopped before the window is told the application is closing.
			ResetAlertTimer ();
			Window.AppClosing ();
		}

		#endregion
	}
}
