using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.IO;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreFoundation;
using CoreGraphics;
using SystemConfiguration;
using PListNet;
using Proxy.Mono.Utility;

namespace Pha_Mac {
	/// <summary>
	/// The Register name lets the nib create this object and wire the HostMenu outlet and the menu
	/// actions declared at the end of the class.
	/// </summary>
	[Register ("AppController")]
	public class AppController : NSObject, Proxy.Mono.Common.Host.IHostUI, Proxy.Mono.Common.Host.IHostUIEx {
		private const string configSharedName      = "hostservice.settings.config";
		private const string configSharedPath      = "com.brisarix";

		private static AppController ctrlInstance = null;

		private bool running        = false;
		private bool closing        = false;
		private bool updating       = false;
		private bool loading        = false;
		private bool saving         = false;

		private Proxy.Mono.Common.Host.HostState            hostState_;
		private Proxy.Mono.Common.Host.StatusReportingModuleState statusReportingState_;
		/// <summary>
		/// Indexes of items in the nib's HostMenu. InitializeHost removes items and lowers the
		/// active-users, terminate and about indexes by 2 in Root mode, so these fields hold
		/// positions in the trimmed menu, not in the nib.
		/// </summary>
		private int                              menuposShowControlPanel = 0;
		private int                              menuposShowPIN          = 1;
		private int                              menuposShowActiveUsers  = 2;
		private int                              menuposTerminateConnection  = 3;
		/// <summary>
		/// Maps the Tag of each "Stop Sharing with ..." item that EnableMenuItems inserts to its
		/// context name, which OnUnloadContext reads back when the item is clicked.
		/// </summary>
		private Dictionary<nint, string>         contextMenuItems        = new Dictionary<nint,string>();
		private int                              menuposAbout            = 8;
		private int                              menupos3rdSeparator     = 9;
		private int menuposExit        = 10;
		private int menuposQuit        = 11;

		/// <summary>
		/// Counts failed restarts of the ServiceHost in CheckPhdConnectivity; it selects the retry
		/// interval and is reset to 0 after a successful restart.
		/// </summary>
		private int checkPhdFailedCount = 0;
		private bool notifications_ = false;


		private HostSettingsController    settingsCtrl     = null;
		private MainWindowController      mainCtrl         = null;
		private AboutDialogController     aboutDlgCtrl     = null;
		private ViewActiveUsersController activeUsersCtrl  = null;
		private HostPINDialogController   hostPINCtrl      = null;
		private NSImage                   errorStatusImg   = null;
		private NSImage                   loadingStatusImg = null;
		private NSImage                   idleStatusImg    = null; 
		private NSImage                   connectedStatusImg = null;
		/// <summary>
		/// Only one permission dialog is shown at a time; permissionDlgActive also switches the
		/// title of the active-users window through ActiveUsersCtrlTitle.
		/// </summary>
		private PermissionToConnectController permissionDlg      = null;
		private bool                          permissionDlgActive = false;

		private Phs.ServiceHost services_ = null;
		private Proxy.Mono.Transport.MsgServer.MessageServer msgserver_ = null;
		private Proxy.Mono.Common.PrxClipboard.ClipboardServicesForPha clipboardServices_ = null;
		/// <summary>
		/// Defaults to Mac/Root. SetInitialState overwrites it, and PostInitializeModuleState
		/// copies it into the global HostModuleState.
		/// </summary>
		private Proxy.Mono.Common.Host.HostModuleState initialState = new Proxy.Mono.Common.Host.HostModuleState(Proxy.Mono.Common.Host.HostServerPlatform.Mac, Proxy.Mono.Common.Host.HostServerMode.Root);
		private bool initComplete_ = false;
		private bool active_ = false;

		private bool checkingPhd_ = false;
		/// <summary>
		/// Time of the first failed check in the current outage, used to stop waiting after 180
		/// seconds in file mode; it is cleared only when a status check succeeds.
		/// </summary>
		private DateTime? lastConnectPhd_ = null;
		/// <summary>
		/// Delay between connectivity checks in RunTimer; CheckPhdConnectivity raises it to 10
		/// seconds after repeated failures and sets it back to 5 seconds after a restart.
		/// </summary>
		private int checkPhdInterval = 5 * 1000; // 5 seconds

		/// <summary>
		/// Lets only one gateway test run at a time: it is set in OnReachabilityChange and cleared
		/// in OnTestGatewayConnectionReport, both under lock(this).
		/// </summary>
		private bool checkingGateway_ = false;

		CancellationTokenSource cancel_ = new CancellationTokenSource();

		/// <summary>
		/// Copies of the gateway that SetupReachability watches. They are read under the lock so
		/// that the reachability callback can run its test off the main thread.
		/// </summary>
		string reachProtocol = "";
		string reachStation = "";
		int reachPort = 0;
		NetworkReachability reachability = null;
		NetworkReachabilityFlags flags;

		/// <summary>
		/// Re-entry guards for the confirmation prompts. Each is set before the question is shown
		/// and cleared once it is answered, so a second click while the prompt is open does
		/// nothing.
		/// </summary>
		private bool terminating_ = false;
		private bool stoppingsharing_ = false;
		private bool quitting_ = false;
		private bool exiting_ = false;

		/// <summary>
		/// The ApplicationServices accessibility-trust check; IsProcessTrusted passes it a
		/// dictionary of options.
		/// </summary>
		[DllImport ("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
		private static extern bool AXIsProcessTrustedWithOptions (IntPtr options);

		private NSStatusItem statusItem = null;

		/// <summary>
		/// Publishes this object through the static Instance before anything else and builds the
		/// ServiceHost with this object as its host UI and with the clipboard services it shares.
		/// </summary>
		public AppController () {
			Log.WriteInfo(PrxLog.RC, "AppController Called");
			ctrlInstance = this;
			clipboardServices_ = new Proxy.Mono.Common.PrxClipboard.ClipboardServicesForPha();
			services_ = new Phs.ServiceHost(this, clipboardServices_);
			initComplete_ = false;
			active_ = false;
		}

		public static AppController Instance {
			get { return ctrlInstance; }
		}

		public Phs.ServiceHost Services {
			get { return services_; }
		}

		/// <summary>
		/// Template images let the menu bar tint the icons to match the light or dark appearance;
		/// all four are swapped in and out of the status item by OnUpdate.
		/// </summary>
		public override void AwakeFromNib () {
			Log.WriteInfo(PrxLog.RC, "AwakeFromNib Called");
			errorStatusImg   = NSImage.ImageNamed("host-error.png");
			loadingStatusImg = NSImage.ImageNamed("host-loading.png");
			idleStatusImg    = NSImage.ImageNamed("host-idle.png");
			connectedStatusImg = NSImage.ImageNamed("host-connected.png");
			errorStatusImg.Template   = true;
			loadingStatusImg.Template = true;
			idleStatusImg.Template    = true;
			connectedStatusImg.Template = true;
		}

		// Initialize state of the controller.
		public async Task InitializeHost() {
			// The ServerMode is logged at several steps so that a change made by the settings or
			// the service start shows up in the log.
			Log.WriteInfo(PrxLog.RC, "InitializeHost Called");
			Log.WriteInfo(PrxLog.RC, "InitializeHost(1) HostModuleState.ServerMode={0}", Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode);
			// A WebConsoleURL of "file" means a run that only delivers settings from a file; it
			// gets no status item, menu or accessibility prompts, and OnUpdate returns early
			// because statusItem stays null.
			if(!Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file")) {
				statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(30);
				statusItem.Menu = HostMenu;
				statusItem.Button.Image = loadingStatusImg;
				statusItem.Button.Highlighted = true;

				HostMenu.AutoEnablesItems = false;
				// Items are removed from the highest index down (11, 10, 9, then 1, 0) so that
				// each removal leaves the indexes of the items still to be removed unchanged.
				HostMenu.RemoveItemAt(menuposQuit);
				HostMenu.RemoveItemAt(menuposExit);
				HostMenu.RemoveItemAt(menupos3rdSeparator);

				// Root mode has no control-panel or PIN items; after removing indexes 1 and 0,
				// every later item moves up by 2, which is why only the indexes after them are
				// adjusted.
				if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode == Proxy.Mono.Common.Host.HostServerMode.Root) {
					HostMenu.RemoveItemAt(menuposShowPIN);
					HostMenu.RemoveItemAt(menuposShowControlPanel);
					menuposShowActiveUsers -= 2;
					menuposTerminateConnection -= 2;
					menuposAbout -= 2;
				}
				// Menu items stay disabled until a status update reports sharing.
				EnableMenuItems(false);
			}

			// Any change to the active users refreshes the enabled state of the
			// terminate-connection item.
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.ActiveUserAdded += OnActiveUsersChanged;
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.ActiveUserRemoved += OnActiveUsersChanged;
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.ActiveUserChanged += OnActiveUsersChanged;
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.RecordsChanged += OnActiveUsersBulkChanged;

			string envFileType = "";

			/*
			* The service gets initialized before the viewer (notwithstanding the fact that
			* there is nothing in launchd to operate that way - we try to make the viewer wait for the host),
			* so we should not create our config file on the viewer side in this case, but should instead
			* insist that the viewer wait until it exists and populate itself from it.
			*/
			Proxy.Mono.Utility.PrxConfig.Global.Handler = new Proxy.Mono.Utility.PrxConfig.PrxConfigMacOnDisk(configSharedName, configSharedPath, envFileType, true, 4);
			// The platform version set here is read by CheckAccessibilitySettings to choose which
			// macOS permissions to ask for.
			Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = new Proxy.Mono.Utility.PrxPlatformInfo.PrxPlatformInfoMac {
				PlatformVersionAsString = Foundation.NSProcessInfo.ProcessInfo.OperatingSystemVersionString
			};

			if(!Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file")) {
				CheckAccessibilitySettings();
			}

			services_.StatusUpdateEvent      += HandleStatusUpdate;
			services_.SettingsChangedEvent   += HandleSettingsChanged;
			clipboardServices_.ContentsChanged += OnContentsChanged;
			// Runs once before the service starts, so the icon reflects the Error state straight
			// away because services_ is not yet running.
			HandleStatusUpdate(this, null);

			Proxy.Mono.Transport.TransportTCP.TransportTCP.Initialize();
			Proxy.Mono.Transport.PrxNetClient.ClientApplication.CryptoV6Factory =
				new Proxy.Mono.Transport.Security.CryptoV6Factory(
					new Phd.DiffieHellmanPrxFactory(), // IDiffieHellmanPrxFactory based on a full dotnet crypto library
					null
				);

			// When we initialize a client which can talk to a Viewer, we need to inform the client
			// about the interoperability id of AutoConnect we're using, otherwise it will fault when
			// it tries to decrypt the information.  A value of 2 indicates PROXY PRO 7.1 GA.
			Proxy.Mono.Transport.PrxNetClient.ClientApplication.InteroperabilityIds = new ushort[]{0x2};

			// Settings must know the platform and mode before the service starts and RunAfterStart
			// loads settings into them.
			Proxy.Mono.Host.PhSettings.Settings.Instance.InitializePlatform(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerPlatform);
			Proxy.Mono.Host.PhSettings.Settings.Instance.InitializeMode(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode);

			try {
				Log.WriteInfo(PrxLog.RC, "InitializeHost(2) HostModuleState.ServerMode={0}", Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode);
				await services_.Start(cancel_.Token);
				Log.WriteInfo(PrxLog.RC, "InitializeHost(3) HostModuleState.ServerMode={0}", Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode);
			} catch(Exception e) {
				Log.WriteError( "InitializeHost caught exception: ServiceHost failed to start or connect with Phd.");
				Log.WriteException( PrxLog.RC, e );
				// Only a Root instance may keep going without Phd. Other instances quit, but
				// DoQuit only queues termination, so the rest of this handler and RunAfterStart
				// still run.
				if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root &&
				   !Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file")) {
					Log.WriteError( "InitializeHost Instance Agent cannot run without connection to Phd, exiting.");
					DoQuit();
				}
				// A RegistrationResult Scode other than -1 is taken as a refusal from Phd and also
				// ends the app; otherwise the timer keeps retrying.
				if(services_.RegistrationResult.Scode != -1) {
					Log.WriteError( "InitializeHost Error {0:X8} taken as signal to exit.", services_.RegistrationResult.Scode);
					DoQuit();
				}
				Log.WriteError( "InitializeHost Will retry in timed loop.");
			}

			Log.WriteInfo(PrxLog.RC, "InitializeHost(4) HostModuleState.ServerMode={0}", Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode);
			// Skipped inside when the service did not start; CheckPhdConnectivity calls it again
			// after a later restart.
			await RunAfterStart();
			Log.WriteInfo(PrxLog.RC, "InitializeHost(5) HostModuleState.ServerMode={0}", Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode);

			// Do this unconditionally, because our list of contexts is often populated
			// *before* State={Running,Sharing} or settings are ready.
			foreach(var ctx in Proxy.Mono.Host.PhSettings.SettingsContextManager.Instance.GetAllContexts()) {
				// Replays each known context as if it had just been added; with a null sender
				// these calls go through the same main-thread path as live events.
				OnSettingsContextAdded(null, new Proxy.Mono.Host.PhSettings.SettingsContextChangedEventArgs(ctx, Proxy.Mono.Common.Host.SettingsID.ChangedAll));
			}

			// The handlers are attached only after the replay so that each existing context is
			// handled once at this point.
			Proxy.Mono.Host.PhSettings.Settings.Instance.SettingsChangedOccasionally
				+= OnSettingsChanged;
			Proxy.Mono.Host.PhSettings.SettingsContextManager.Instance.SettingsContextAdded
				+= OnSettingsContextAdded;
			Proxy.Mono.Host.PhSettings.SettingsContextManager.Instance.SettingsContextDeleted
				+= OnSettingsContextDeleted;

			HandleStatusUpdate(this, null);
			// initComplete_ is set after the first RunAfterStart so that contexts added during
			// start-up do not trigger a second settings fetch in HandleSettingsContextAdded.
			StartTimer();
			initComplete_ = true;
			active_ = true;
		}
		
		// handle a call from phd on a background thread, leverage the call to schedule
		// something to run on the main thread. Oh, my kingdom for C#/ObjC++...
		private void OnSettingsContextAdded(object sender, Proxy.Mono.Host.PhSettings.SettingsContextChangedEventArgs e)
		{
			// Events arriving after AppClosing or DoQuit are dropped so that no new windows or
			// processes are started while the app shuts down.
			if(closing) {
				return;
			}
			InvokeOnMainThread(      () =>  { HandleSettingsContextAdded(e.SettingsContext); } );
		}
		private void OnSettingsContextDeleted(object sender, Proxy.Mono.Host.PhSettings.SettingsContextChangedEventArgs e)
		{
			// Same context key used throughout: Root mode always uses "Root", other modes use the
			// current WebConsoleURL, or "" when it is null.
			string myContext = (Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) ?
				(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL ?? "") : "Root";
			Log.WriteInfo("AppController.OnSettingsContextDeleted (from SettingsContextManager) context {0}",
				e.SettingsContext.Context);
			if (closing) {
				return;
			}

			// there are only ever two contexts: Root and the current context.
			// In the presence of more of either of those, the tear-down of each one would necessarily
			// be coincident with the same event for the process itself going down.
			// If the context being deleted is for us, then we quit, otherwise we ignore it.
			if(myContext.EqualsNoCase(e.SettingsContext.Context)) {
				// Called directly on this background thread; DoQuit marshals the termination to
				// the main thread itself.
				DoQuit();
			} else {
				InvokeOnMainThread(      () =>  { HandleSettingsContextDeleted(e.SettingsContext); } );
			}
		}
		/// <summary>
		/// Runs the polling loop on a pool thread. The loop ends once IsClosing becomes true,
		/// checked before each pass.
		/// </summary>
		private void StartTimer() {
			Task.Factory.StartNew(() => {
				RunTimer();
			});
		}
		private async Task RunTimer() {
			while(!IsClosing) {
				// CheckPhdConnectivity is async void, so the loop does not wait for it. A check
				// that lasts longer than one interval is skipped through checkingPhd_ rather than
				// run twice.
				CheckPhdConnectivity();
				await Task.Delay(checkPhdInterval);
			}
		}
		private void HandleSettingsContextAdded(Proxy.Mono.Host.PhSettings.SettingsContext ctx)
		{
			// The Root instance does not adopt contexts itself: it starts one agent process per
			// context and passes its own process id and the context name on the command line.
			if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode == Proxy.Mono.Common.Host.HostServerMode.Root) {
				try {
					ProcessStartInfo info = new ProcessStartInfo();
					info.FileName  = "/Library/PrivilegedHelperTools/PROXY Pro Host.app/Contents/MacOS/PROXY Pro Host";
					info.ArgumentList.Add("-context");
					info.ArgumentList.Add("ondemand");
					info.ArgumentList.Add("-from_instance");
					info.ArgumentList.Add(System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
					info.ArgumentList.Add("-wc");
					info.ArgumentList.Add(ctx.Context ?? "");
					info.UseShellExecute = false; // must be false (so env var can be inherited, cf https://msdn.microsoft.com/en-us/library/system.diagnostics.processstartinfo.useshellexecute.aspx)
					Log.WriteInfo("HandleSettingsContextAdded (from SettingsContextManager) about to launch new agent for {0}", ctx.Context);
					Process.Start(info);
				} catch(Exception ex) {
					Log.WriteError("HandleSettingsContextAdded (from SettingsContextManager) caught exception launching agent for {0}", ctx.Context);
					Log.WriteException(ex);
				}
			} else {
				Log.WriteInfo("HandleSettingsContextAdded (from SettingsContextManager) setting current context to {0}", ctx.Context);
				// A non-Root instance takes the context as its own; a later deletion of this
				// context is what makes OnSettingsContextDeleted quit.
				Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL = ctx.Context;
				if(initComplete_) {
					// Not awaited; the settings fetch finishes in the background while the PIN and
					// workstation ID from the context are applied and the panels are shown.
					RunAfterStart();
				}
				Proxy.Mono.Host.PhSettings.Settings.Instance.InitWorkstationID(ctx.WorkstationID);
				Proxy.Mono.Host.PhSettings.Settings.Instance.InitHostPIN(ctx.HostPIN);
				EnableMenuItems(services_.Sharing);
				ShowControlPanel(true);
				ShowHostPIN(true);
			}
		}

		private void HandleSettingsContextDeleted(Proxy.Mono.Host.PhSettings.SettingsContext ctx)
		{
			EnableMenuItems(services_.Sharing);
		}

		private async void CheckPhdConnectivity() {
			// Re-entry guard: a check that is still awaiting Phd when the next tick comes makes
			// that tick return at once.
			if(checkingPhd_) return;
			checkingPhd_ = true;
			if(services_.Running) {
				// is phd connnection alive?
				string myContext = (Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) ?
					(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL ?? "") : "Root";
				Phd.StatusReportingMessage status = await services_.pha.CheckStatusReportingProgress(myContext);
				// A non-null status with EventCode 0 or above counts as a live link; it refreshes
				// the UI and clears the outage start time.
				if(status != null && status.EventCode >= 0) {
					InvokeOnMainThread(() => {
						OnUpdate(0);
					});
					checkingPhd_ = false;
					lastConnectPhd_ = null;
					return;
				}
				Log.WriteError("CheckPhdConnectivity: LastStatusReportingProgress failed, stopping ServiceHost");
				// A failed status check stops the ServiceHost so that the restart branch below
				// runs in this same pass.
				await services_.Stop(cancel_.Token);
			}

			if(!services_.Running) {
				// restart!
				if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root &&
				   !Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file")) {
					Log.WriteError("CheckPhdConnectivity: ServiceHost not running, exiting");
					DoQuit();
				}
				// Keeps the time of the first failure across passes, so the 180-second limit below
				// counts from the start of the outage, not from the latest retry.
				if(lastConnectPhd_ == null) {
					lastConnectPhd_ = DateTime.UtcNow;
				}
				Log.WriteError("CheckPhdConnectivity: ServiceHost not running, restarting");
				try {
					// Configuration is reloaded before each restart attempt so that settings
					// changed on disk during the outage are used.
					Proxy.Mono.Utility.PrxConfig.Global.Handler.Reload();
					// restart
					await services_.Start(cancel_.Token);
					checkPhdInterval    = (5 * 1000);
					checkPhdFailedCount = 0;
					await RunAfterStart();
					// In file mode, once Phd is reachable the JSON from HODSettingsFile is sent
					// under the "Root" context and the process quits whether or not the delivery
					// worked.
					if(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file")
					   && Proxy.Mono.Common.Host.HostModuleState.Instance.HODSettingsFile != null) {
						string filename  = Proxy.Mono.Common.Host.HostModuleState.Instance.HODSettingsFile;
						string json = "";
						try {
							Log.WriteInfo(PrxLog.RC, "CheckPhdConnectivity reading from file {0}", filename);
							AppDelegate.LoadJson(Proxy.Mono.Common.Host.HostModuleState.Instance.HODSettingsFile, out json);
							// Logs at most the first 128 characters; for a 40-character file,
							// Math.Min gives 40 and the whole text is logged.
							Log.WriteDebug(PrxLog.RC, "CheckPhdConnectivity read json[0,127]:{0} [...]", json.Substring(0, Math.Min(json.Length, 128)));
						}
						catch(Exception ex) {
							Log.WriteError( PrxLog.RC, "CheckPhdConnectivity caught exception opening/reading file: {0}", filename );
							Log.WriteException( PrxLog.RC, ex );
						}
						try {
							var context = "Root"; // HODSettingsFile is only valid
							// in HOD instance
							Log.WriteDebug(PrxLog.RC, "CheckPhdConnectivity calling pha.LoadSettingsContext({0})", context);
							await Instance.Services.pha.LoadSettingsContext(context, json, false);
						}
						catch(Exception ex) {
							Log.WriteError(PrxLog.RC, "CheckPhdConnectivity caught exception from LoadSettingsContext" );
							Log.WriteException(PrxLog.RC, ex);
						}
						Log.WriteError("CheckPhdConnectivity: done attempting to deliver settings via file, exiting");
						DoQuit();
					}
				} catch(Exception e) {
					Log.WriteError( "CheckPhdConnectivity caught exception: ServiceHost failed to start or connect with Phd.");
					Log.WriteException( PrxLog.RC, e );
					if(services_.RegistrationResult.Scode != -1) {
						Log.WriteError( "CheckPhdConnectivity Error {0:X8} taken as signal to exit.", services_.RegistrationResult.Scode);
						DoQuit();
					}
					if(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file")) {
						// Example: a first failure at 12:00:00 and a failure at 12:03:05 give 185
						// seconds, which is over 180, so the app quits.
						if((DateTime.UtcNow - lastConnectPhd_.Value).TotalSeconds > 180) {
							Log.WriteError("CheckPhdConnectivity waited over 3 minutes, exiting.");
							DoQuit();
						}
					}
					// With the 5-second interval, 36 failures take about 180 seconds, after which
					// retries slow to every 10 seconds. The branch for 30 to 35 failures keeps the
					// value at 5 seconds.
					checkPhdFailedCount += 1;
					if(checkPhdFailedCount >= 36) {
						checkPhdInterval = (10 * 1000);
					} else if(checkPhdFailedCount >= 30) {
						checkPhdInterval = (5 * 1000);
					}
					Log.WriteError( "CheckPhdConnectivity Will retry after {0} ms", checkPhdInterval);
				}
				// Refreshes the icon after every restart attempt, so a failed attempt shows the
				// Error state.
				HandleStatusUpdate(this, null);
			}
			checkingPhd_ = false;
		}
		
		private async Task RunAfterStart() {
			Log.WriteInfo(PrxLog.RC, "RunAfterStart(1) HostModuleState.ServerMode={0}", Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode);
			// Does nothing when the service is not running; callers rely on this to call it before
			// a successful start.
			if(services_ != null && services_.Running) {
				string context = (Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) ?
					(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL ?? "") : "Root";
				var sessionParms = await services_.pha.GetSessionParameters(context);
				if(sessionParms != null) {
					Proxy.Mono.Host.PhSettings.Settings.Instance.InitHostPIN         (sessionParms.HostPIN         );
					Proxy.Mono.Host.PhSettings.Settings.Instance.InitWorkstationID   (sessionParms.WorkstationID   );
				}
				// loading stays true while fetched settings are applied, so OnSettingsChanged and
				// HandleSettingsChanged neither save them back to Phd nor fetch them again.
				loading = true;
				var haveSettings = await services_.pha.GetSettingsJson(context);
				if(haveSettings != null) {
					// Gateway configs are cleared first so that the set in the fetched settings is
					// not added on top of the current one.
					Proxy.Mono.Host.PhSettings.Settings.Instance.DeleteAllGatewayConfigs(false);
					Proxy.Mono.Host.PhSettings.Settings.Instance.LoadSettingsInternal(context, haveSettings.Settings, false);
				}
				loading = false;
			}
		}
		private void Msgsrv_Disconnected(object sender, Proxy.Mono.Transport.PrxNetClient.DisconnectedEventArgs e)
		{
			Log.WriteInfo(PrxLog.RC, "AppController.Msgsrv_Disconnected Called");
		}

		private void Msgsrv_ConnectFailed(object sender, Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs e)
		{
			Log.WriteInfo(PrxLog.RC, "AppController.Msgsrv_ConnectFailed Called");
		}

		private void Msgsrv_ConnectSucceeded(object sender, Proxy.Mono.Transport.PrxNetClient.ConnectedEventArgs e)
		{
			Log.WriteInfo(PrxLog.RC, "AppController.Msgsrv_ConnectSucceeded Called");
		}

		/// <summary>
		/// Sets Mac/Root defaults in the global module state; PostInitializeModuleState later
		/// overwrites them from initialState.
		/// </summary>
		public void PreInitializeModuleState() {
			Log.WriteInfo(PrxLog.RC, "PreInitializeModuleState Called");
			Proxy.Mono.Common.Host.HostModuleState.Instance.ServerPlatform = Proxy.Mono.Common.Host.HostServerPlatform.Mac;
			Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode     = Proxy.Mono.Common.Host.HostServerMode.Root;
		}

		public void PostInitializeModuleState() {
			Log.WriteInfo(PrxLog.RC, "PostInitializeModuleState Called");
			Proxy.Mono.Common.Host.HostModuleState.Instance.CopyFrom(initialState);
		}

		/// <summary>
		/// Setting this also forwards the value to the ServiceHost; permission results are raised
		/// only while it is true.
		/// </summary>
		public bool Active {
			get { return active_; }
			set {
				active_ = value;
				Services.SetActive(value);
			}
		}

		public bool IsClosing {
			get { return closing; }
		}

		public bool Updating {
			get { return updating; }
			set { updating = value; }
		}

		public bool Loading {
			get { return loading; }
		}

		public bool Saving {
			get { return saving; }
		}

		public void SetInitialState(Proxy.Mono.Common.Host.HostModuleState state) {
			initialState.CopyFrom(state);
		}

		public Phs.HostState State {
			get {
					// No running ServiceHost always means Error, whatever the gateways report.
					if(services_ == null || !services_.Running) {
						return Phs.HostState.Error;
					}
					switch(services_.Reporting) {
					case Phd.SystemStatusReporting.Running:
						// In Root mode while Running: with at least one gateway config and none
						// that has LastStatus 0 and an active connection, the result is Connected;
						// otherwise, including an empty list, it is Idle.
						if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode == Proxy.Mono.Common.Host.HostServerMode.Root) {
							if(Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Count > 0 &&
							   Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Find(g => (g.LastStatus == 0 && g.IsConnectionActive)) == null) {
								return Phs.HostState.Connected;
							}
							return Phs.HostState.Idle;
						}
						// In other modes: with at least one config and every LastStatus 0 or 1,
						// the result is Idle; any other status, or no configs at all, gives
						// Connected. For example, statuses {0, 1} give Idle and {0, 5} give
						// Connected.
						if(Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Count > 0 &&
						   Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Find(g => (g.LastStatus != 0 && g.LastStatus != 1)) == null) {
							return Phs.HostState.Idle;
						}
						return Phs.HostState.Connected;
					// Starting is Loading for Root; other modes apply the same status-0-or-1 test
					// but answer Loading instead of Idle.
					case Phd.SystemStatusReporting.Starting:
						if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode == Proxy.Mono.Common.Host.HostServerMode.Root) {
							return Phs.HostState.Loading;
						}
						if(Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Count > 0 &&
						   Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Find(g => (g.LastStatus != 0 && g.LastStatus != 1)) == null) {
							return Phs.HostState.Loading;
						}
						return Phs.HostState.Connected;
					// NotRunning is handled exactly like Running.
					case Phd.SystemStatusReporting.NotRunning:
						if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode == Proxy.Mono.Common.Host.HostServerMode.Root) {
							if(Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Count > 0 &&
							   Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Find(g => (g.LastStatus == 0 && g.IsConnectionActive)) == null) {
								return Phs.HostState.Connected;
							}
							return Phs.HostState.Idle;
						}
						if(Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Count > 0 &&
						   Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.Find(g => (g.LastStatus != 0 && g.LastStatus != 1)) == null) {
							return Phs.HostState.Idle;
						}
						return Phs.HostState.Connected;
					default: return Phs.HostState.Connected;
				}
			}
		}

		public Phs.HostSharingState SharingState {
			get {
				return (services_ != null && services_.Sharing) ? Phs.HostSharingState.Sharing : Phs.HostSharingState.NotSharing;
			}
		}

		public bool Waiting {
			get {
				if(services_ == null) {
						return false;
				}
				return services_.Waiting;
			}
		}

		/// <summary>
		/// Sets closing first so the handlers, the timer loop and new context events stop, then
		/// detaches the events before stopping the service.
		/// </summary>
		public async void AppClosing() {
			closing = true;
			services_.StatusUpdateEvent      -= HandleStatusUpdate;
			services_.SettingsChangedEvent   -= HandleSettingsChanged;
			clipboardServices_.ContentsChanged -= OnContentsChanged;
			await services_.Stop(cancel_.Token);
		}

		public async Task OnCertErrorActionChanged() {
			// saving stays true during the push so that the settings-changed echo from Phd is not
			// reloaded by HandleSettingsChanged.
			saving = true;
			string context = (Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) ?
				(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL ?? "") : "Root";
			string settingsJson = Proxy.Mono.Host.PhSettings.Settings.Instance.SaveSettingsInternal(context, true);
			await Services.pha.PutSettingsJson(context, settingsJson);
			saving = false;
		}

		void OnContentsChanged() {
			// A local async function lets this parameterless void event handler start the awaited
			// call to forward the clipboard change.
			async void f()
			{
				await Services.phcla.ClipboardContentsChanged();
			}
			f();
		}

		async void OnSettingsChanged(int ID) {
			// Clears updating so that a refresh cut off by an earlier exception cannot block later
			// ones.
			updating = false;
			if(IsClosing || loading) {
				return;
			}
			// ShowControlPanel and ShowHostPIN are called without ForceShow here, so they toggle:
			// the menu actions flip ShowBugPanel or ShowPinPanel, and that change arrives here to
			// open or close the window.
			InvokeOnMainThread(() => {
				// show settings changed from phd
				if(ID == (int)Proxy.Mono.Common.Host.SettingsID.ShowBugPanel) {
					ShowControlPanel();
				}
				if(ID == (int)Proxy.Mono.Common.Host.SettingsID.ShowPinPanel) {
					ShowHostPIN();
				}
			});
			// Only Root pushes individual changes back to Phd; ChangedAll is skipped because it
			// marks a full load, and the saving flag stops pushes from overlapping.
			if(!saving && ID != (int)Proxy.Mono.Common.Host.SettingsID.ChangedAll &&
				Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode == Proxy.Mono.Common.Host.HostServerMode.Root) {
				// settings changed
				saving = true;
				// Inside this branch the mode is Root, so the context is always "Root".
				string context = (Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) ?
					(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL ?? "") : "Root";
				string settingsJson = Proxy.Mono.Host.PhSettings.Settings.Instance.SaveSettingsInternal(context, true);
				await Services.pha.PutSettingsJson(context, settingsJson);
				saving = false;
			}
		}

		void OnControlPanelEx(object sender, EventArgs e) {
			OnControlPanel(null);
		}

		void OnShowPINEx(object sender, EventArgs e) {
			OnShowPIN(null);
		}

		public void RequestPermissionToConnect(string Application, Proxy.Mono.Common.Host.IHostApplication AppInstance, string Gateway) {  // declared, but unused
		}

		public event EventHandler<Proxy.Mono.Common.Host.PermissionGrantedEventArgs> PermissionGrantedEvent;

		/// <summary>
		/// Runs on the main thread; the answer is not returned to the caller but raised through
		/// PermissionGrantedEvent when the dialog window closes.
		/// </summary>
		private void RequestPermissionToConnectOnMain(string Application, int Permission, int Timeoutsecs, string Gateway) {
			Log.WriteInfo(PrxLog.RC, "RequestPermissionToConnect Called");

			if(permissionDlgActive) {
				Log.WriteWarning(PrxLog.RC, "RequestPermissionToConnect Is already active");
				return;
			}
			permissionDlgActive = true;
			if(activeUsersCtrl  != null) {
				activeUsersCtrl.SetTitle(ActiveUsersCtrlTitle);
			}
			permissionDlg = new PermissionToConnectController(Permission, Timeoutsecs, Gateway);
			if(mainCtrl != null) {
				mainCtrl.Window.ReleasedWhenClosed = true;
			}

			// Closing the window, by a button, a timeout or CloseDialog from OnUpdate, is the
			// single point where the answer is reported and the active-users title is restored.
			permissionDlg.Window.WillClose += (object sender, EventArgs e) => {
				Log.WriteInfo(PrxLog.RC, "PermissionToConnectGranted Permission to Connect granted: {0}",permissionDlg.Granted);
				permissionDlgActive = false;
				if(Active && PermissionGrantedEvent != null) {
					PermissionGrantedEvent(this, new Proxy.Mono.Common.Host.PermissionGrantedEventArgs(permissionDlg.Granted));
				}
				if(activeUsersCtrl != null) {
					activeUsersCtrl.SetTitle(ActiveUsersCtrlTitle);
				}
				HandleStatusUpdate(sender, e);
			};
			
			// The dialog is placed above the screen-saver level and allowed before login so that
			// it can be answered when no user session is in front.
			permissionDlg.Window.CanBecomeVisibleWithoutLogin = true;
			permissionDlg.Window.MakeKeyAndOrderFront(this);
			permissionDlg.Window.Level = NSWindowLevel.ScreenSaver + 1;
			permissionDlg.Window.OrderFront(this);
			permissionDlg.Window.OrderFrontRegardless();
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
		}

		public static DateTime NSDateToDateTime(NSDate date) {
			double seconds = date.SecondsSinceReferenceDate;
			// Seconds relative to the NSDate reference date at the bounds of DateTime; values
			// outside them are clamped to MinValue or MaxValue instead of being converted.
			const double secondsMinDateTime = -63113904000;//(new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc) - NSDate.ReferenceDate).TotalSeconds;
			
			// NSDate has a wider range than DateTime 
			if (seconds < secondsMinDateTime)
				return DateTime.MinValue;
			const double secondsMaxDateTime = 252423993599;//(new DateTime(9999, 12, 13, 23, 59, 59, DateTimeKind.Utc) - NSDate.ReferenceDate).TotalSeconds;
			if (seconds > secondsMaxDateTime)
				return DateTime.MaxValue;
			return (DateTime)date;
		}

		/// <summary>
		/// Converts a DateTime to an NSDate
		/// </summary>
		public static NSDate DateTimeToNSDate(DateTime date) {
			// silently chnage the date kind if it's unspecified (which is assumed as UTC)
			if (date.Kind == DateTimeKind.Unspecified)
				date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
			return (NSDate)date;
		}

		public void UserNotification(string Title, string Text) {
			Log.WriteInfo(PrxLog.RC, "UserNotification Notification({0} : {1})", Title, Text);
			// The version is compared as a single number; the log text ties values below 1008 to
			// versions before 10.8.
			if(Utilities.OSXMajorMinorVersion < 1008) {
				Log.WriteInfo(PrxLog.RC, "UserNotification Notifications are only available in OS X v10.8 and later.");
				return;
			}
			// Only bit 0 of HostNotifications enables notifications; for example 2 gives 2 & 1 = 0
			// and the notification is skipped.
			if((Proxy.Mono.Host.PhSettings.Settings.Instance.HostNotifications & 1) == 0) {
				Log.WriteInfo(PrxLog.RC, "UserNotification Notifications are disabled by User.");
				return;
			}
			NSUserNotification notification = new NSUserNotification {
				Title             = Title,
				InformativeText   = Text,
				DeliveryDate      = DateTimeToNSDate(DateTime.Now),
				SoundName         = NSUserNotification.NSUserNotificationDefaultSoundName
			};
			NSUserNotificationCenter nc = NSUserNotificationCenter.DefaultUserNotificationCenter;
			// Returning true asks the notification center to present the notification even while
			// this app is frontmost.
			nc.ShouldPresentNotification = ((c, n) => { return true; });
			nc.ScheduleNotification(notification);
		}

		public bool ScreenIsAsleep { get; set; }

		public bool RequestPermissionToConnectEx(string Application, int Permission, int Timeoutsecs, Proxy.Mono.Common.Host.IHostApplication AppInstance, string Gateway) {
			// this always runs on a background thread (via async AppStart)
			InvokeOnMainThread(() => RequestPermissionToConnectOnMain(Application, Permission, Timeoutsecs, Gateway));
			return true;
		}

		public bool SystemIsSuspending { get; set; }

		public void ViewerEnteredJoint(Proxy.Mono.Transport.PrxNetClient.WireProtocolViewerEnteredJointArgs Viewer, string Gateway, Proxy.Mono.Common.Host.HostApplicationType ApplicationType) {
			Log.WriteInfo("ViewerEnteredJoint: {0}", Viewer.DisplayName);
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.ViewerEnteredJoint(Viewer, Gateway, ApplicationType);
		}

		public void ViewerLeftJoint(Proxy.Mono.Transport.PrxNetClient.WireProtocolViewerEnteredJointArgs Viewer, string Gateway, Proxy.Mono.Common.Host.HostApplicationType ApplicationType) {
			Log.WriteInfo("ViewerLeftJoint: {0}", Viewer.DisplayName);
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.ViewerLeftJoint(Viewer, Gateway, ApplicationType);
		}

		public void FyiMedControlId(Proxy.Mono.Transport.PrxNetClient.WireProtocolFyiControlIdEventArgs ev) {
			Log.WriteInfo("FyiMedControlId: {0}", ev.IsGuid ? ev.ControlIdGuid.ToString() : ev.ControlId.ToString());
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.FyiMedControlId(ev);
		}

		public void ClientApplicationDisconnected(Proxy.Mono.Common.Host.HostApplicationType ApplicationType, string AuthenticatedName, string Address, Guid ProcessId, string DisplayName) {
			Log.WriteInfo("ClientApplicationDisconnected: {0}, ProcessId={1}, DisplayName={2}", ApplicationType, ProcessId, DisplayName);
			Proxy.Mono.Host.PhServer.ActiveUsers.Instance.ClientApplicationDisconnected(ApplicationType, AuthenticatedName, Address, ProcessId, DisplayName);
		}

		public void SettingsContextAdded(string Context, string WorkstationID, string HostPIN) {
      Log.WriteInfo("SettingsContextAdded: {0}", Context);
			// Only non-Root instances take the context as their own URL; the
			// SettingsContextManager call then raises SettingsContextAdded, which is handled by
			// OnSettingsContextAdded.
			if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) {
				Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL = Context;
			}
			Proxy.Mono.Host.PhSettings.SettingsContextManager.Instance.LoadSettingsContext(Context, null, WorkstationID, HostPIN);
		}

		public void SettingsContextDeleted(string Context) {
      Log.WriteInfo("SettingsContextDeleted: {0}", Context);
      Proxy.Mono.Host.PhSettings.SettingsContextManager.Instance.UnloadSettingsContext(Context);
		}

		public void SettingsContextChanged(string Context, int ID) {
      Log.WriteInfo("SettingsContextChanged(Context:{0}, ID:{1}) ", Context, ID);
		}

		/// <summary>
		/// Toggles the control panel. A visible window that already existed is closed and its
		/// controller dropped, unless ForceShow is set; otherwise it is created or refreshed and
		/// brought to the front. The menu check mark follows the result.
		/// </summary>
		public void ShowControlPanel (bool ForceShow = false) {
			bool constructed = false;
			if (mainCtrl == null) {
				mainCtrl = new MainWindowController ();
				mainCtrl.Window.ReleasedWhenClosed = true;
				mainCtrl.Window.MakeKeyAndOrderFront (this);
				constructed = true;
			}

			if (mainCtrl.Window.IsVisible && !constructed && !ForceShow) {
				mainCtrl.Window.Close();
				mainCtrl = null;
				HostMenu.ItemAt(menuposShowControlPanel).State = NSCellStateValue.Off;
			} else {
				mainCtrl.UpdateState();
				mainCtrl.Window.MakeKeyAndOrderFront (this);
				mainCtrl.Window.OrderFrontRegardless ();
				mainCtrl.Window.Level = NSWindowLevel.ScreenSaver + 1;
				mainCtrl.Window.Display ();
				HostMenu.ItemAt(menuposShowControlPanel).State = NSCellStateValue.On;
			}
		}

		string ActiveUsersCtrlTitle {
			get {
				// This text is used both when the active-users window is created and when a
				// permission request starts or ends.
				return permissionDlgActive ? "Permission To Connect is requested by:" : "Active Users";
			}
		}
		/// <summary>
		/// Returns true only when it opens a new window. With a window already open it returns
		/// false, closing that window only when toggle is true.
		/// </summary>
		public bool ShowActiveUsers(bool toggle = true) {
			if (activeUsersCtrl != null) {
				if (toggle) {
					activeUsersCtrl.Window.Close ();
				}
				return false;
			}

			activeUsersCtrl = new ViewActiveUsersController (ActiveUsersCtrlTitle);
			activeUsersCtrl.Window.ReleasedWhenClosed = true;
			// The controller is dropped on close, so the next call builds a fresh window.
			activeUsersCtrl.Window.WillClose += (object sender, EventArgs e) => {
				activeUsersCtrl = null;
				HostMenu.ItemAt(menuposShowActiveUsers).State = NSCellStateValue.Off;
			};
			
			activeUsersCtrl.Window.CanBecomeVisibleWithoutLogin = true;
			activeUsersCtrl.Window.MakeKeyAndOrderFront (this);
			activeUsersCtrl.Window.OrderFrontRegardless ();
			CGPoint origin;
			if (mainCtrl != null) {
				// Places the window relative to the control panel: a panel at x=100 that is 400
				// wide and a window 300 wide give x = 100 - |300 - 400| / 2 = 50, with the top 10
				// points below the panel's top.
				origin = new CGPoint (mainCtrl.Window.Frame.Location.X - Math.Abs (activeUsersCtrl.Window.Frame.Width - mainCtrl.Window.Frame.Width) / 2, mainCtrl.Window.Frame.Top - 10);
			} else {
				// With no control panel, the window is centred horizontally on the mouse position.
				origin = new CGPoint (NSEvent.CurrentMouseLocation.X - (activeUsersCtrl.Window.Frame.Width / 2), 0);
			}
			activeUsersCtrl.Window.CascadeTopLeftFromPoint (origin);
			HostMenu.ItemAt(menuposShowActiveUsers).State = NSCellStateValue.On;
			return true;
		}

		public void ShowPreferences() {
			if (settingsCtrl == null) {
				// The preferences window is not released on close, so the same controller is
				// brought back each time.
				settingsCtrl = new HostSettingsController ();
				settingsCtrl.Window.ReleasedWhenClosed = false;
				settingsCtrl.Window.MakeKeyAndOrderFront (this);
			}
			settingsCtrl.Window.OrderFront (this);
			settingsCtrl.Window.OrderFrontRegardless ();
		}

		
		public void ShowAboutDialog (bool showMessage) {
			if (aboutDlgCtrl == null) {
				aboutDlgCtrl = new AboutDialogController ();
				aboutDlgCtrl.Window.ReleasedWhenClosed = false;
				aboutDlgCtrl.Window.MakeKeyAndOrderFront (this);
				aboutDlgCtrl.Window.OrderFrontRegardless ();
				aboutDlgCtrl.Window.Level = NSWindowLevel.ModalPanel;
			}
			aboutDlgCtrl.ShowMessage = showMessage;
			aboutDlgCtrl.Window.OrderFront (this);
			aboutDlgCtrl.Window.OrderFrontRegardless ();
		}

		/// <summary>
		/// Same toggle rules as ShowControlPanel, except that the controller is kept after the
		/// window closes and reused.
		/// </summary>
		public void ShowHostPIN (bool ForceShow = false) {
			bool constructed = false;
			if (hostPINCtrl == null) {
				hostPINCtrl = new HostPINDialogController ();
				hostPINCtrl.Window.ReleasedWhenClosed = false;
				hostPINCtrl.Window.MakeKeyAndOrderFront (this);
				// Clears the check mark when the window is closed in any way, not only through
				// this method.
				hostPINCtrl.Window.WillClose +=  (object sender, EventArgs e) => {
					HostMenu.ItemAt(menuposShowPIN).State = NSCellStateValue.Off;
				};
				constructed = true;
			}

			if (hostPINCtrl.Window.IsVisible && !constructed && !ForceShow) {
				hostPINCtrl.Window.Close();
				HostMenu.ItemAt(menuposShowPIN).State = NSCellStateValue.Off;
				return;
			}

			hostPINCtrl.UpdatePIN();
			hostPINCtrl.Window.MakeKeyAndOrderFront (this);
			hostPINCtrl.Window.OrderFrontRegardless ();
			hostPINCtrl.Window.Level = NSWindowLevel.ModalPanel;
			hostPINCtrl.Window.Display ();
			HostMenu.ItemAt(menuposShowPIN).State = NSCellStateValue.On;
		}

		/// <summary>
		/// Blocks in a modal run loop until the dialog closes; the WillClose handler ends the modal
		/// session.
		/// </summary>
		public void ShowAboutDialogModal (bool showMessage) {
			AboutDialogController dialog = new AboutDialogController ();
			dialog.Window.MakeKeyAndOrderFront (this);
			
			dialog.ShowMessage = showMessage;
			dialog.Window.WillClose += (object sender, EventArgs e) => {
				NSApplication.SharedApplication.StopModal ();
			};
			NSApplication.SharedApplication.RunModalForWindow (dialog.Window);
		}

		async public void TerminateConnection() {
			if(terminating_) {
				return;
			}
			terminating_ = true;
			Log.WriteInfo(PrxLog.RC, "TerminateConnection Called");
			// Callers treat 1 as the first button, here "Yes"; any other answer cancels.
			int um = await AskUserAsync("Do you really want to terminate current connection?", new string[] {"Yes", "No"});
			terminating_ = false;
			if(um != 1) {
				return;
			}
			await services_.phs.TerminateConnection(-1978858746);
		}

		async public void Quit() {
			if(quitting_) {
				return;
			}
			quitting_ = true;
			Log.WriteInfo(PrxLog.RC, "Quit Called");
			int um = await AskUserAsync("Do you really want to quit?", new string[] {"Yes", "No"});
			quitting_ = false;
			if(um != 1) {
				return;
			}
			DoQuit();
		}

		public void DoQuit() {
			Log.WriteInfo(PrxLog.RC, "DoQuit Called");
			// closing is set at once so that the background handlers stop before the queued
			// termination runs on the main thread.
			closing = true;
			InvokeOnMainThread(() => {
				if (settingsCtrl != null) {
					settingsCtrl.Close ();
				}
				NSApplication.SharedApplication.Terminate (this);
			});
		}

		async public void Exit() {
			if(exiting_) {
				return;
			}
			exiting_ = true;
			Log.WriteInfo(PrxLog.RC, "Exit Called");
			int um = await AskUserAsync("Do you really want to stop the Host and exit?", new string[] {"Yes", "No"});
			exiting_ = false;
			if(um != 1) {
				return;
			}
			DoExit();
		}

		/// <summary>
		/// Unlike DoQuit, this asks Phd through ExitHost before terminating this app, and it runs
		/// Terminate directly, so it is expected to be called on the main thread.
		/// </summary>
		public async void DoExit() {
			Log.WriteInfo(PrxLog.RC, "DoExit Called");
			closing = true;
			if (settingsCtrl != null) {
				settingsCtrl.Close ();
			}
			await Services.pha.ExitHost();
			NSApplication.SharedApplication.Terminate (this);
		}

		/// <summary>
		/// The dialog title depends on the mode; the awaited result is the answer from the
		/// controller, which callers compare with 1 for the first button.
		/// </summary>
		public static async Task<int> AskUserAsync(string Prompt, string[] Buttons) {
			string msg = "PROXY Pro Host";
			if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) {
				msg = "PROXY Pro Host On Demand";
			}

			AskUserAsyncController modaldlg = new AskUserAsyncController (msg, Prompt, NSAlertStyle.Informational, Buttons);
			modaldlg.Window.ReleasedWhenClosed = true;
			modaldlg.Window.MakeKeyAndOrderFront (Instance);
			modaldlg.Window.OrderFrontRegardless();
			modaldlg.Window.Level = NSWindowLevel.ModalPanel;
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			return await modaldlg.GetAnswer();
		}

		public bool AskUser(string question, NSAlertStyle style) {
			var alert = new NSAlert () { MessageText = question, AlertStyle = style};
			alert.AddButton ("Ok");
			alert.AddButton ("Cancel");
			// Runs a synchronous modal alert; true means the first button, "Ok", was pressed.
			return alert.RunModal() ==  (int)NSAlertButtonReturn.First;
		}		

		void OnUpdate(int ID) {
			// Re-entry guard, and a no-op in file mode where no status item exists.
			if(updating || statusItem == null) {
				return;
			}
			updating = true;
			// Closes the password request dialog if the main state has changed.
			if(permissionDlg != null) {
				// The permission dialog is closed once the host is not sharing or is no longer
				// waiting, since the request it answers is over.
				if(SharingState != Phs.HostSharingState.Sharing || !Waiting) {
					permissionDlg.CloseDialog();
				}
			}

			// Outside Root, settings from Phd decide whether the control panel and PIN windows are
			// shown; ForceShow opens a window that is hidden, and a false setting closes a window
			// that is open.
			if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) {
				if(ID == (int)Proxy.Mono.Common.Host.SettingsID.ShowBugPanel) {
					if(Proxy.Mono.Host.PhSettings.Settings.Instance.ShowBugPanel) {
						if(mainCtrl == null || !mainCtrl.Window.IsVisible) {
							ShowControlPanel(true);
						} else {
							mainCtrl.UpdateState();
						}
					} else {
						if(mainCtrl != null) {
							ShowControlPanel(false);
						}
					}
				}
				if(ID == (int)Proxy.Mono.Common.Host.SettingsID.ShowPinPanel) {
					if(Proxy.Mono.Host.PhSettings.Settings.Instance.ShowPinPanel) {
						if(hostPINCtrl == null || !hostPINCtrl.Window.IsVisible) {
							ShowHostPIN(true);
						} else {
							hostPINCtrl.UpdatePIN();
						}
					} else {
						if(hostPINCtrl != null) {
							ShowHostPIN(false);
						}
					}
				}
			}
			EnableMenuItems(services_.Sharing);
			// Icons: Error shows the error icon; Loading and Idle show the connected icon while
			// sharing and otherwise the loading or idle icon; Connected shows the connected icon
			// only while sharing and the error icon when not sharing.
			switch (State) {
			case Phs.HostState.Error:
				statusItem.Button.Image = errorStatusImg;
				if(settingsCtrl != null) {
					settingsCtrl.OnSettingsChanged((int)Proxy.Mono.Common.Host.SettingsID.StatusReport);
				}
				break;
			case Phs.HostState.Loading:
				if (SharingState == Phs.HostSharingState.Sharing) {
					statusItem.Button.Image = connectedStatusImg;
				} else {
					statusItem.Button.Image = loadingStatusImg;
				}
				break;
			case Phs.HostState.Idle:
				if (SharingState == Phs.HostSharingState.Sharing) {
					statusItem.Button.Image = connectedStatusImg;
				} else {
					statusItem.Button.Image = idleStatusImg;
				}
				break;
			case Phs.HostState.Connected:
				if (SharingState == Phs.HostSharingState.Sharing) {
					statusItem.Button.Image = connectedStatusImg;
				} else {
					statusItem.Button.Image = errorStatusImg;
				}
				break;
			}
			updating = false;
			return;
		}

		private static bool HasRemoteControlActiveUser() {
			const Proxy.Mono.Host.PhServer.ActiveUserRecord.Services remoteControlFlag =
				Proxy.Mono.Host.PhServer.ActiveUserRecord.Services.RemoteControl;
			foreach(var user in Proxy.Mono.Host.PhServer.ActiveUsers.Instance.Records) {
				// A user counts only if the RemoteControl bit is set among its ActiveServices,
				// whatever other services it has.
				if((user.ActiveServices & remoteControlFlag) != 0) {
					return true;
				}
			}
			return false;
		}

		private void RefreshTerminateConnectionMenuItem() {
			// Touching AppKit on the .NET thread used to trip a dotnet/runtime
			// ObjC callback panic. Marshal to the main thread since this is read during UI refresh.
			BeginInvokeOnMainThread(() => {
				HostMenu.ItemAt(menuposTerminateConnection).Enabled =
					services_ != null && services_.Sharing && HasRemoteControlActiveUser();
			});
		}

		private void OnActiveUsersChanged(object sender, Proxy.Mono.Host.PhServer.ActiveUserEventArgs e) {
			RefreshTerminateConnectionMenuItem();
		}

		private void OnActiveUsersBulkChanged(object sender, EventArgs e) {
			RefreshTerminateConnectionMenuItem();
		}

		private void EnableMenuItems(bool connectionExist) {
			// Active users can be viewed only while sharing; terminating also needs an active user
			// with remote control.
			HostMenu.ItemAt(menuposShowActiveUsers).Enabled = connectionExist;
			HostMenu.ItemAt(menuposTerminateConnection).Enabled =
				connectionExist && HasRemoteControlActiveUser();
			// Outside Root, the per-context "Stop Sharing" items are rebuilt on every call,
			// starting at index 4.
			if(Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) {
				(mainCtrl as MainWindowController)?.UpdateState();
				unsafe {
					nint mpos = 4;
					// Removes as many items at index 4 as the menu holds beyond index 9. With 9
					// items and none inserted nothing is removed; with 2 items inserted earlier,
					// Count is 11 and two items are removed, which clears that earlier pass's
					// items.
					for(nint pos = HostMenu.Count; pos > menupos3rdSeparator; pos -= 1) {
						HostMenu.RemoveItemAt(mpos);
					}
					contextMenuItems.Clear();
					foreach(Proxy.Mono.Host.PhSettings.SettingsContext context in Proxy.Mono.Host.PhSettings.SettingsContextManager.Instance) {
						var newItem = new NSMenuItem($"Stop Sharing with {context.Context}", OnUnloadContext);
						// The tag is the item's position, which OnUnloadContext uses as the key
						// into contextMenuItems.
						newItem.Tag = mpos;
						HostMenu.InsertItem(newItem, (nint)mpos);
						contextMenuItems[mpos] = context.Context;
						mpos += 1;
					}
					// Every inserted item moves About down by one, so mpos - 4 inserted items
					// shift its index from menuposAbout.
					var OldaboutItem = HostMenu.ItemAt(menuposAbout + (mpos-4));
					OldaboutItem.Title = "About PROXY Pro Host On Demand";
				}
			}
		}

		private void OnUnloadContext(object sender, EventArgs e) {
			if (sender == null) {
				return;
			}
			NSMenuItem menuItem = (NSMenuItem)sender;
			Log.WriteInfo("OnUnloadContext {0}:{1}", menuItem.Tag, menuItem.Title);
			string context = "";
			try {
				// A tag with no entry, for example from an item inserted by an earlier rebuild, is
				// ignored.
				context = contextMenuItems[menuItem.Tag];
			} catch(Exception) {
				return;
			}
			StopSharing(context);
		}

		public async void StopSharing(string context) {
			if(stoppingsharing_) {
				return;
			}
			stoppingsharing_ = true;
			int um = await AskUserAsync($"Do you really want to stop sharing with {context}?", new string[] {"Yes", "No"});
			stoppingsharing_ = false;
			if(um != 1) {
				return;
			}
			// The app quits only when Phd reports that the context was unloaded.
			if(await services_.pha.UnloadSettingsContext(context)) {
				DoQuit();
			}
		}

		async void HandleStatusUpdate(object sender, EventArgs e) {
			if(closing || updating) {
				return;
			}
			// A null e marks an internal refresh; only a real status event while not sharing stops
			// display capture.
			if(e != null && SharingState != Phs.HostSharingState.Sharing) {
				// we can get here from the webconsole wanting to stop sharing
				// (ie host moves from SHARING to IDLE State), so there's no user on the host
				// to tell to hit cancel on the screen recording and accessibility permission dialogs.
				Log.WriteInfo("AppController.HandleStatusUpdate detects not sharing, preemptively calling StopDisplayCapture");
				await Services.StopDisplayCapture();
			}
			InvokeOnMainThread(() => {
				OnUpdate(0);
			});
		}

		async void HandleSettingsChanged(object sender, Phs.ServiceHost.SettingsChangedEventArgs e) {
			// Skips changes while a load or a save is already in progress, so that a push made by
			// OnSettingsChanged does not come back as a reload.
			if(!loading && !saving && !updating) {
				loading = true;
				Log.WriteInfo("HandleSettingsChanged (from phd), about to call GetSettingsJson");
				string context = (Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Root) ?
					(Proxy.Mono.Common.Host.HostModuleState.Instance.WebConsoleURL ?? "") : "Root";
				var haveSettings = await services_.pha.GetSettingsJson(context);
				if(haveSettings != null) {
					Log.WriteInfo("HandleSettingsChanged (from phd), about to call LoadSettingsInternal on global settings");
					Proxy.Mono.Host.PhSettings.Settings.Instance.LoadSettingsInternal(context, haveSettings.Settings, false);
				}
				InvokeOnMainThread(() => {
					// The settings ID is passed on so that OnUpdate can show or hide the control
					// panel or PIN window in non-Root modes.
					OnUpdate(e.ID);
				});
				if(settingsCtrl != null) {
					settingsCtrl.BeginInvokeOnMainThread(() => {
						settingsCtrl.HandleBeforeOrderFront(this, null);
					});
				}
				loading = false;
			}
		}

		void HandleExitInstance(object sender, EventArgs e) {
		}
		
		void HandleStopHostInstance(object sender, EventArgs e) {
			if(closing) {
				return;
			}
			BeginInvokeOnMainThread(() => {
				DoQuit ();
			});
		}

		public static bool IsProcessTrusted(bool prompt) {
			// A true prompt lets the system show its accessibility dialog when the process is not
			// trusted; the dictionary is disposed once the call returns.
			using(NSDictionary options = NSDictionary.FromObjectsAndKeys(
				new NSObject[] { NSNumber.FromBoolean(prompt) },
				new NSObject[] { NSObject.FromObject("AXTrustedCheckOptionPrompt") })) {
				return AXIsProcessTrustedWithOptions(options.Handle);
			}
		}

		private void CheckAccessibilitySettings() {
			var osver = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.PlatformVersion;

			Log.WriteInfo("CheckAccessibilitySettings: osver={0}", osver);
			// Before 10.14 no permission is requested; 10.14 only checks trust and prompts; 10.15
			// and later also wait for trust and ask for screen recording.
			if(osver < new Version(10,14)) {
				Log.WriteInfo($"CheckAccessibilitySettings: not mojave or later, returning");
				return;
			}
			var trusted = IsProcessTrusted(true);
			Log.WriteInfo("CheckAccessibilitySettings: trusted={0}", trusted);
			if(osver < new Version(10,15)) {
				return;
			}
			Log.WriteInfo($"CheckAccessibilitySettings: catalina or later, will wait up to 2 min till trusted, then trigger screen recording");
			// Full Disk Access is suggested only in a Root instance that was not started by
			// another instance.
			var primeFullDiskAccess = Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode == Proxy.Mono.Common.Host.HostServerMode.Root &&
				Proxy.Mono.Common.Host.HostModuleState.Instance.FromOtherInstance == 0; // no host UI in HOD
			_ = Task.Run(async () =>
			{
				if(!trusted)
				{
					// Waits up to 120 one-second polls for trust before going on to screen
					// recording.
					for(int i = 0; i < 2 * 60; i++)
					{
						await Task.Delay(1000);
						if(IsProcessTrusted(false)) break;
					}
				}
				var screenRecordingRequested = new TaskCompletionSource<bool>();
				// The screen-capture request is made on the main thread; the result is set in
				// finally so that the background task does not wait forever if the native calls
				// throw.
				BeginInvokeOnMainThread(() =>
				{
					try
					{
						if(!Phs.RCMacNativeCapturing.prxcap_is_screen_capture_authorized())
						{
							Phs.RCMacNativeCapturing.prxcap_request_screen_capture_access();
						}
					}
					finally
					{
						screenRecordingRequested.TrySetResult(true);
					}
				});
				await screenRecordingRequested.Task;
				// Gives the user up to about 120 seconds to grant screen recording, then continues
				// either way.
				for(int i = 0; i < 2 * 60; i++)
				{
					if(Phs.RCMacNativeCapturing.prxcap_is_screen_capture_authorized()) break;
					await Task.Delay(1000);
				}
				// PrimeOnce decides whether the Full Disk Access question is asked; answer 1,
				// "Open", opens the privacy settings.
				if(primeFullDiskAccess && FullDiskAccessPrimer.PrimeOnce())
				{
					BeginInvokeOnMainThread(async () =>
					{
						try
						{
							int um = await AskUserAsync("PROXY Pro Host needs Full Disk Access for Remote Terminal. Open Privacy settings to enable it?",
								new[] { "Open", "Later" });
							if(um == 1)
							{
								FullDiskAccessPrimer.OpenFullDiskAccessSettings();
							}
						}
						catch(Exception ex)
						{
							this.Log.WriteException(PrxLog.RC, ex);
						}
					});
				}
			});
		}

		void SetupReachability () {
			// Sets up only one watcher. It takes the first gateway config with LastStatus 0 from a
			// copied array, so changes to the list during the loop do not affect it.
			lock (this) {
				if(reachability == null) {
					// first enabled gatewayconfig that has a connection up
					foreach(var g in Proxy.Mono.Host.PhSettings.Settings.Instance.GatewayConfigs.CopyToArray()) {
						if(g.LastStatus == 0) {
							reachProtocol = g.Protocol;
							reachPort     = g.Port;
							reachStation = g.StationSpecifier;
							reachability = new NetworkReachability (g.StationSpecifier);
							reachability.TryGetFlags (out flags);
							reachability.SetNotification (this.OnReachabilityChange);
							// The notifications are scheduled on the run loop of the calling
							// thread, and TearDownReachability unschedules them.
							reachability.Schedule (CFRunLoop.Current, CFRunLoop.ModeDefault);
							break;
						}
					}
				}
			}
		}

		void TearDownReachability() {
			lock (this) {
				if (reachability != null) {
					reachability.Unschedule ();
					reachability = null;
				}
			}
		}

		private async void OnReachabilityChange(NetworkReachabilityFlags flags) {
			// reachabilty callback happens on a worker thread not running runloop. Do not access directly things owned by main runloop
			string  localProtocol, localStation;
			int     localPort;
			// The gateway fields are copied under the lock and the report handler is attached
			// before the test starts, so the completion can find it; the test itself runs outside
			// the lock.
			lock (this) {
				string msg = String.Format("OnReachabilityChange: New state for station {0}: " + flags.ToString(), reachStation);
				Console.WriteLine(msg);
				Log.WriteDebug(msg);
				// Changes are ignored while the system suspends, while the service is down, or
				// while another test is running.
				if(SystemIsSuspending) {
					return;
				}

				if(services_ == null || !services_.Running) {
					return;
				}
        
				if(checkingGateway_) {
					return;
				}
				checkingGateway_ = true;
        
				localProtocol = reachProtocol;
				localPort     = reachPort;
				localStation  = reachStation;
				msg = String.Format("OnReachabilityChange: starting Gateway connectivity test");
				Console.WriteLine(msg);
				Log.WriteDebug(msg);
				Services.pha.TestGatewayConnectionReport += OnTestGatewayConnectionReport;
			}
			await Services.pha.TestGateway(localProtocol, localPort, localStation);
		}

		private async void OnTestGatewayConnectionReport(string Protocol, int Port, string Station, int hResult, string Message, Proxy.Mono.Utility.PrxCom.ProxyCertError CertError) {
			// TestGatewayConnection completion handler happens on a worker thread not running runloop. Do not access directly things owned by main runloop
			var msg = String.Format("OnTestGatewayConnectionReport result={0}: ", hResult);
			Console.WriteLine(msg);
			Log.WriteDebug(msg);
			bool socketReset = false;
			// Clears the single-test flag and detaches this handler together, so the next
			// reachability change can start a new test.
			lock (this) {
				if(checkingGateway_) {
					checkingGateway_ = false;
					Services.pha.TestGatewayConnectionReport -= OnTestGatewayConnectionReport;
				}
			}
			if(socketReset) {
				await Services.pha.ResendHostStatusToGateways();
			}
		}
		/// <summary>
		/// Created on first use and bound to this instance; every Log call in the class goes
		/// through this property.
		/// </summary>
		private PrxLog.InstanceLogger Log {
			get {
				if(instanceLogger == null) {
					instanceLogger = new PrxLog.InstanceLogger(Proxy.Debug.Log, this);
				}
				return instanceLogger;
			}
		}
		PrxLog.InstanceLogger instanceLogger = null;

		[Outlet]
		private NSMenu HostMenu { get; set; }

		[Action ("OnAbout:")]
		private void OnAbout (NSObject sender) {
			ShowAboutDialog(false);
		}

		[Action ("OnControlPanel:")]
		private void OnControlPanel (NSObject sender) {
			// Flips the setting only; the window itself is opened or closed when the change comes
			// back through OnSettingsChanged.
			Proxy.Mono.Host.PhSettings.Settings.Instance.ShowBugPanel = !Proxy.Mono.Host.PhSettings.Settings.Instance.ShowBugPanel;
		}

		[Action ("OnExit:")]
		private void OnExit (NSObject sender) {
			Log.WriteInfo(PrxLog.RC, "OnExit Called");
			Exit();
		}

		[Action ("OnHelp:")]
		private void OnHelp (NSObject sender) {
			Log.WriteInfo(PrxLog.RC, "OnHelp Called");
			// Opens the user guide PDF with the system's default viewer; ErrorDialog asks for an
			// error dialog if it cannot be opened.
			Process.Start(new ProcessStartInfo {
				FileName        = "/Library/Application Support/com.brisarix/PROXYProHostUserGuide.pdf",
				UseShellExecute = true,
				ErrorDialog     = true
			});
		}

		[Action ("OnPreferences:")]
		private void OnPreferences (NSObject sender) {
			ShowPreferences();
		}

		[Action ("OnQuit:")]
		private void OnQuit (NSObject sender) {
			Log.WriteInfo(PrxLog.RC, "OnQuit Called");
			Quit();
		}

		[Action ("OnShowActiveUsers:")]
		private void OnShowActiveUsers (NSObject sender) {
			ShowActiveUsers(true);
		}

		[Action ("OnShowPIN:")]
		private void OnShowPIN (NSObject sender) {
			// Like OnControlPanel, this flips the setting, and the PIN window follows through
			// OnSettingsChanged.
			Proxy.Mono.Host.PhSettings.Settings.Instance.ShowPinPanel = !Proxy.Mono.Host.PhSettings.Settings.Instance.ShowPinPanel;
		}

		[Action ("OnTerminateConnection:")]
		private void OnTerminateConnection (NSObject sender) {
			TerminateConnection();
		}

		/// <summary>
		/// Disposes the menu outlet and clears it, so later accesses find null instead of a
		/// disposed object.
		/// </summary>
		private void ReleaseDesignerOutlets () {
			if (HostMenu != null) {
				HostMenu.Dispose ();
				HostMenu = null;
			}
		}
	}
}
