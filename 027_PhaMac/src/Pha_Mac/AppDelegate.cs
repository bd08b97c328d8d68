/*
 * Acts as the macOS application delegate of the Host app. It turns launch arguments, custom-scheme
 * URL events and managed (MDM) preferences into HostModuleState objects and hands them to
 * AppController. WillFinishLaunching prepares module state and registers the URL handler.
 * DidFinishLaunching builds the initial state, starts the host, hooks parent-process, sleep/wake
 * and session notifications, then applies the MDM, command-line and cached URL states in that
 * order. Every later state passes through AcceptState, which refuses overlapping calls, may offer
 * an upgrade and settles the context before SetState loads settings from MDM URLs, a file, a
 * base64 blob or a URL. Downloads run one at a time and use a two-pass certificate check, so the
 * user can approve a failing server certificate before a single retry.
 */
using AppKit;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Foundation;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Mac.InstallerLogic;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Utility.PrxPlatformInfo;
using Proxy.Mono.Utility.PrxCom;
using static Pha_Mac.Extensions;

namespace Pha_Mac
{
    /// <summary>
    /// Exposed to the Objective-C runtime under the name AppDelegate; the selectors exported
    /// further down receive the GetURL Apple Event and the workspace sleep, wake and session
    /// notifications through this registration.
    /// </summary>
    [Register ("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Printed as the Block No field of the startup banner written by the constructor.
        /// </summary>
        public const int debugblockno = 1020;

        /// <summary>
        /// Each of the two keys is used only when ObjectIsForced reports it as managed for
        /// MDM_PREFERENCES_DOMAIN; an unmanaged value under the same key is read as null by
        /// ReadMDMConfig.
        /// </summary>
        public const string MDM_EXTERNAL_URL_KEY = "mdm_external_settings_url";
        public const string MDM_INTERNAL_URL_KEY = "mdm_internal_settings_url";
        public const string MDM_PREFERENCES_DOMAIN = "com.brisarix.phs";

        /// <summary>
        /// Holds the first URL-launch state that arrived while AppController services were not
        /// running. DidFinishLaunching seeds the initial state from it and accepts it after
        /// startup; ProcessURL drops any further URL while this is set.
        /// </summary>
        HostModuleState                         CachedStateFromUrl;

        /// <summary>
        /// Filled from the process arguments in DidFinishLaunching; its FromOtherInstance value
        /// later decides whether the parent process is watched and whether MDM configuration is
        /// read at all.
        /// </summary>
        HostModuleState                         CmdLineState;

        /// <summary>
        /// Created only for a workstation instance that was not launched by another instance;
        /// WillTerminate stops it and clears the reference.
        /// </summary>
        MdmConfigurationWatcher                 MDMWatcher;
        /// <summary>
        /// True only after an MDM-derived state has been accepted. While true, SetState rejects
        /// every non-MDM state whose context is "persist", the context that other loads store under
        /// owner "Root".
        /// </summary>
        bool                                    DontAcceptRootStatesOtherThanMDM = false;

        /// <summary>
        /// Busy flag for AcceptState: set on entry and cleared in its finally block, so a state
        /// that arrives while another is still being accepted, for example during a user prompt, is
        /// rejected with false rather than queued.
        /// </summary>
        bool                                    accepting_ = false;

        /// <summary>
        /// Set after PostInitializeModuleState but before InitializeHost is awaited, so it is
        /// already true while host initialization is running and stays true if that initialization
        /// later fails.
        /// </summary>
        public bool                             InstanceDidFinishLaunching { get; private set; }

        /// <summary>
        /// Set right after AppController.SetInitialState and before PostInitializeModuleState.
        /// </summary>
        public bool                             InitialStateIsSet { get; private set; }

        /// <summary>
        /// Reports whether accepted MDM settings currently lock out other "persist" states.
        /// </summary>
        public bool                             AreRootSettingsEditsRestrictedByMDM
        {
            get { return DontAcceptRootStatesOtherThanMDM; }
        }

        PrxLog.InstanceLogger instanceLogger;
        /// <summary>
        /// Creates the instance logger on first use, bound to this delegate and to Proxy.Debug.Log;
        /// later calls reuse the same logger.
        /// </summary>
        PrxLog.InstanceLogger Log {
            get { 
                if (instanceLogger == null) {
                    instanceLogger = new PrxLog.InstanceLogger(Proxy.Debug.Log, this);
                }
                return instanceLogger;
            } 
        }

        /// <summary>
        /// Runs before any launch callback, so the banner and the macOS platform-info handler are
        /// both in place before WillFinishLaunching.
        /// </summary>
        public AppDelegate ()
        {
            // Only X64 is told apart here; every other process architecture is labelled "Arm64".
            string arch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64 ? "x64" : "Arm64";
            // An X64 process on an Arm64 operating system is running under translation, so the
            // label is replaced to say both.
            if(System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64
               && System.Runtime.InteropServices.RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64)
            {
                arch = "x64 running on Arm64";
            } 

            // Placeholders are not in order: {4} takes debugblockno and {5} the architecture
            // label, following argument positions rather than their order in the text.
            string msg = string.Format("AppDelegate Created. App Version: {0}, Block No: {4}, App Path: {1}. OSX Version: {2}, Process Architecture: {5}, PID: {3}",
                                       GetHostAppVersion().ToString(), GetHostAppPath(),
                                       NSProcessInfo.ProcessInfo.OperatingSystemVersionString, NSProcessInfo.ProcessInfo.ProcessIdentifier,
                                       debugblockno, arch);
            Console.WriteLine(msg);
            Log.WriteError(msg);

            PrxPlatformInfo.Global.Handler = new PrxPlatformInfoMac();
        }

        /// <summary>
        /// Stores the bundle version in PrxConfig, lets AppController prepare module state, and
        /// registers for GetURL Apple Events, all before DidFinishLaunching runs.
        /// </summary>
        public override void WillFinishLaunching (NSNotification notification)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "WillFinishLaunching - PreInitializeModuleState");

            try
            {
                PrxConfig.Global.Version = GetHostAppVersion();

                AppController.Instance.PreInitializeModuleState();

                var sel = new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:");
                // Registering here, before launch completes, lets the URL event that started the
                // app reach HandleGetURLEvent; ProcessURL then caches it because services are not
                // yet running.
                NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this, sel, AEEventClass.Internet, AEEventID.GetUrl);
            }
            catch(Exception e)
            {
                // Logging is set up with true only to record this failure, then shut down again,
                // and the exception is rethrown to the caller.
                MainClass.SetupLogging(true);
                string msg = String.Format("WillFinishLaunching caught exception: {0} - {1}", e, e.Message);
                Console.WriteLine(msg);
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), msg);
                MainClass.ShutdownLogging();
                throw;
            }
        }

        /// <summary>
        /// An async void handler: the launch sequence yields at each await, so URL events and
        /// notifications can be handled between its steps. The order matters: the initial state is
        /// set before PostInitializeModuleState, InitializeHost must succeed before any state is
        /// accepted, and MDM settings are applied before the command-line and cached URL states so
        /// the MDM lock already applies when those reach SetState.
        /// </summary>
        public override async void DidFinishLaunching (NSNotification notification)
        {
            try
            {
                // Every argument, including the executable path in element 0, is joined with
                // spaces purely for the log line.
                string[] cmdargs = System.Environment.GetCommandLineArgs();

                StringBuilder sbuilder = new StringBuilder();
                foreach(String a in cmdargs)
                {
                    sbuilder.AppendFormat("{0} ", a);
                }

                string logMessage = String.Format("DidFinishLaunching Called, with command line {0}", sbuilder.ToString());
                Console.WriteLine(logMessage);
                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), logMessage);

                // StateFromCmdLine fills CmdLineState and returns 0, or a nonzero failure code
                // when parsing throws.
                CmdLineState = new HostModuleState(HostServerPlatform.MacOS, HostServerMode.Workstation);
                int cmdlineres = StateFromCmdLine(cmdargs, CmdLineState);
                // -registerURL is a one-shot mode: the bundle is registered for the custom URL
                // scheme, the result is logged and the app terminates without initializing the
                // host.
                if (CmdLineState.RegisterURL)
                {
                    // Call up the registration proc here.
                    UInt32 result = CoreFoundationMonoDevelop.RegisterApplication(NSBundle.MainBundle.BundlePath);
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching called RegisterApplication with result {0}, exiting...", result);
                    NSApplication.SharedApplication.Terminate(this);
                    return;
                }

                // A nonzero result means argument parsing threw; the about dialog is shown modally
                // and the app terminates instead of running with partly parsed settings.
                if (cmdlineres != 0)
                {
                    // Invalid set of parameters, turning into regular launch mode.
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching: Host launched from command line with invalid set of parameters.");
                    AppController.Instance.ShowAboutDialogModal(true);
                    NSApplication.SharedApplication.Terminate(this);
                    return;
                }

                // A debug value of "9" throws here, driving the outer catch that logs the failure
                // and rethrows.
                if ((CmdLineState.DebugMode) && (CmdLineState.DebugValue == "9"))
                {
                    logMessage = String.Format("DidFinishLaunching found DebugValue {0}, throwing...", CmdLineState.DebugValue);
                    throw new System.Exception(logMessage);
                }

                // The initial state defaults to workstation mode. A cached URL state takes
                // priority over the command line, and in either source a settings file overrides
                // everything else.
                HostModuleState initState = new HostModuleState(HostServerPlatform.MacOS, HostServerMode.Workstation);

                if (CachedStateFromUrl != null)
                {
                    // A settings file forces on-demand mode with WebConsoleURL "file"; later
                    // failure handling tests WebConsoleURL for "file" to decide whether to keep
                    // waiting instead of quitting.
                    if (CachedStateFromUrl.HODSettingsFile != null && CachedStateFromUrl.HODSettingsFile != "")
                    {
                        initState.Context = "ondemand";
                        initState.WebConsoleURL = "file";
                        initState.HODSettingsFile = CachedStateFromUrl.HODSettingsFile;
                        initState.ServerMode = HostServerMode.Ondemand;
                    }
                    else {
                        // Without a file, the cached URL state is copied whole into the initial
                        // state.
                        initState.CopyFrom(CachedStateFromUrl);
                    }
                }
                else
                { 
                    if (CmdLineState.HODSettingsFile != null && CmdLineState.HODSettingsFile != "")
                    {
                        initState.Context = "ondemand";
                        initState.WebConsoleURL = "file";
                        initState.HODSettingsFile = CmdLineState.HODSettingsFile;
                        initState.ServerMode = HostServerMode.Ondemand;
                    }
                    else {
                        // Server mode follows the context: only a context matching "ondemand"
                        // selects on-demand; any other value, such as "persist" or "ask", starts
                        // the host in workstation mode.
                        initState.Context = CmdLineState.Context;
                        initState.WebConsoleURL = CmdLineState.WebConsoleURL;
                        initState.ServerMode = CmdLineState.Context.EqualsNoCase("ondemand") ? HostServerMode.Ondemand : HostServerMode.Workstation;
                    }
                    // In this branch the parent process ID is taken from the command line.
                    initState.FromOtherInstance = CmdLineState.FromOtherInstance;
                }

                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching(0) initstate={0}", initState);

                // SetInitialState receives the merged state; the log lines around it read
                // HostModuleState.Instance, so they show what AppController actually applied.
                AppController.Instance.SetInitialState(initState);

                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching(1) HostModuleState.ServerMode={0}, HostModuleState.WebConsoleURL={1}",
                              HostModuleState.Instance.ServerMode, HostModuleState.Instance.WebConsoleURL);

                InitialStateIsSet = true;

                AppController.Instance.PostInitializeModuleState();

                InstanceDidFinishLaunching = true;

                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching(2) HostModuleState.ServerMode={0}, HostModuleState.WebConsoleURL={1}",
                              HostModuleState.Instance.ServerMode, HostModuleState.Instance.WebConsoleURL);

                try
                {
                    // Host initialization is treated as fatal on failure: a critical alert shows
                    // the exception message, the app is asked to terminate and the rest of the
                    // launch sequence is skipped by the return.
                    await AppController.Instance.InitializeHost();

                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching(3) HostModuleState.ServerMode={0}, HostModuleState.WebConsoleURL={1}",
                                  HostModuleState.Instance.ServerMode, HostModuleState.Instance.WebConsoleURL);
                }
                catch(Exception e)
                {
                    MainClass.SetupLogging(true);

                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AppController.InitializeHost caught exception");
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);

                    NSAlert alert = new NSAlert();

                    alert.MessageText = string.Format("The Host was unable to initialize correctly due to a fatal error. " +
                                                      "The software will exit when OK is clicked, and Host will not be available.\r\n" +
                                                      "Additional details are below, and should be reported to technical support:");
                    alert.InformativeText = e.Message;
                    alert.AlertStyle = NSAlertStyle.Critical;

                    alert.AddButton("OK");
                    alert.RunModal();

                    NSApplication.SharedApplication.Terminate(this);

                    MainClass.ShutdownLogging();
                    return;
                }

                // A nonzero FromOtherInstance is the PID of the launching instance. If that
                // process is found, its exit raises Parent_Exited and this instance quits as well.
                if (CmdLineState.FromOtherInstance != 0)
                {
                    // watch for unexpected termination of the our parent process
                    int parentProcId = CmdLineState.FromOtherInstance;
                    Process parentProcess = null;
                    // A PID with no running process makes GetProcessById throw ArgumentException,
                    // which is swallowed so that no watch is set and launch continues.
                    try
                    {
                        parentProcess = Process.GetProcessById(parentProcId);
                    }
                    catch (ArgumentException)
                    {
                    }
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AppDelegate.DidFinishLaunching looking for parent process {0}, found {1}", parentProcId, parentProcess?.ProcessName ?? "nothing");
                    if (parentProcess != null)
                    {
                        // Exited is raised only after EnableRaisingEvents is true, so the order of
                        // these two lines matters.
                        parentProcess.EnableRaisingEvents = true;
                        parentProcess.Exited += new EventHandler(Parent_Exited);
                    }
                }


                // Register sleep/wake notifications
                var sleepNote = (NSString)NSObject.FromObject("NSWorkspaceWillSleepNotification");
                // Workspace notifications are posted on the NSWorkspace notification center, not
                // the default one; each name is routed to one of the exported receive* selectors
                // further down.
                var wakeNote = (NSString)NSObject.FromObject("NSWorkspaceDidWakeNotification");
                var nsSessionDidBecomeActive = (NSString)NSObject.FromObject("NSWorkspaceSessionDidBecomeActiveNotification");
                var nsSessionDidResignActive = (NSString)NSObject.FromObject("NSWorkspaceSessionDidResignActiveNotification");
                var nsScreensDidSleep = (NSString)NSObject.FromObject("NSWorkspaceScreensDidSleepNotification");
                var nsScreensDidWakeNotification = (NSString)NSObject.FromObject("NSWorkspaceScreensDidWakeNotification");

                AppKit.NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(this, new ObjCRuntime.Selector("receiveSleepNote:"), sleepNote, null);
                AppKit.NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(this, new ObjCRuntime.Selector("receiveScreenSleepNote:"), nsScreensDidSleep, null);
                AppKit.NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(this, new ObjCRuntime.Selector("receiveScreenWakeNote:"), nsScreensDidWakeNotification, null);
                AppKit.NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(this, new ObjCRuntime.Selector("receiveWakeNote:"), wakeNote, null);
                AppKit.NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(this, new ObjCRuntime.Selector("receiveActivateNote:"), nsSessionDidBecomeActive, null);
                AppKit.NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(this, new ObjCRuntime.Selector("receiveResignNote:"), nsSessionDidResignActive, null);

                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching(mdm) HostModuleState.ServerMode={0}, CmdLineState.FromOtherInstance={1}"
                    , HostModuleState.Instance.ServerMode, CmdLineState.FromOtherInstance);

                // MDM configuration is read only for a workstation instance not started by another
                // instance. The first read is awaited so the MDM lock is in force before the
                // command-line state below is accepted, and the watcher re-applies it when a
                // managed key changes.
                if ((HostModuleState.Instance.ServerMode == HostServerMode.Workstation) &&
                    (CmdLineState.FromOtherInstance == 0))
                {
                    await ReadAndAcceptMDMConfig();

                    MDMWatcher = new MdmConfigurationWatcher();
                    MDMWatcher.ConfigurationChanged += HandleMDMConfigurationChange;
                    MDMWatcher.StartWatching();
                }

                if (cmdlineres == 0)
                {
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching(4) HostModuleState.ServerMode={0}", HostModuleState.Instance.ServerMode);
                    // Outcomes of a failed accept: in workstation mode it is ignored; in on-demand
                    // mode with console "file" and services not running the app keeps waiting; any
                    // other on-demand failure quits the app.
                    bool accepted = await AcceptState(CmdLineState);
                    if (!accepted)
                    {
                        if (HostModuleState.Instance.ServerMode == HostServerMode.Workstation)
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching failed to AcceptState from command line, ignoring.");
                        }
                        else if (HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file") && !AppController.Instance.Services.Running)
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching failed to AcceptState from command line, waiting.");
                        }
                        else 
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching failed to AcceptState from command line, exiting.");
                            AppController.Instance.DoQuit();
                            return;
                        }
                    }
                }

                // The cached URL state is accepted last with the same three outcomes, except that
                // any failure also ends the method here.
                if (CachedStateFromUrl != null)
                {
                    bool accepted = await AcceptState(CachedStateFromUrl);
                    if (!accepted)
                    {
                        if (HostModuleState.Instance.ServerMode == HostServerMode.Workstation)
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching failed to AcceptState from CachedStateFromUrl, ignoring.");
                        }
                        else if (HostModuleState.Instance.WebConsoleURL.EqualsNoCase("file") && !AppController.Instance.Services.Running)
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching failed to AcceptState from CachedStateFromUrl, waiting.");
                        }
                        else 
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching completed AcceptState from CachedStateFromUrl, exiting.");
                            AppController.Instance.DoQuit();
                        }
                        return;
                    }
                }
            }
            catch(Exception e)
            {
                // Any other launch failure is logged with forced logging setup and then rethrown
                // out of the async void handler.
                MainClass.SetupLogging(true);

                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "DidFinishLaunching Failed to launch Host.");
                Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);

                MainClass.ShutdownLogging();

                throw;
            }
        }

        /// <summary>
        /// The parent instance exiting ends this one too; the PID in the log comes from
        /// HostModuleState.Instance, not from the Process that raised the event.
        /// </summary>
        private void Parent_Exited(object sender, EventArgs e)
        {
            Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AppDelegate received notice that parent process {0} has exited!", HostModuleState.Instance.FromOtherInstance);
            AppController.Instance.DoQuit();
        }

        /// <summary>
        /// Stops and drops the MDM watcher before AppController runs its closing logic.
        /// </summary>
        public override void WillTerminate (NSNotification notification)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "WillTerminate Called");

            if (MDMWatcher != null)
            {
                MDMWatcher.StopWatching();
                MDMWatcher = null;
            }

            AppController.Instance.AppClosing();
            return;
        }
        
        /// <summary>
        /// Returning false keeps the app running with no windows open, for example after the
        /// context or update dialog closes.
        /// </summary>
        public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
        {
            return false;
        }

        /// <summary>
        /// Called on each managed-key change. The reload is started as a separate task and not
        /// awaited, so this handler returns at once while the reload proceeds; if another accept is
        /// in progress, AcceptState returns false and the MDM lock is cleared.
        /// </summary>
        private void HandleMDMConfigurationChange(string changedKey)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "Configuration key '" + changedKey + "' has changed. Reloading settings now...");
            Task reloadTask = new System.Threading.Tasks.Task(async () => {
                await ReadAndAcceptMDMConfig();
            });
            reloadTask.Start();
        }

        /// <summary>
        /// A URL counts only when its key is forced by management; otherwise its out value is null.
        /// Returns true when at least one URL is non-empty, e.g. a forced external URL with an
        /// unmanaged internal one gives (url, null) and true.
        /// </summary>
        private bool ReadMDMConfig(out string externalSettingsUrl, out string internalSettingsUrl)
        {
            NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults;

            externalSettingsUrl = defaults.ObjectIsForced(MDM_EXTERNAL_URL_KEY, MDM_PREFERENCES_DOMAIN) ?
                defaults.StringForKey(MDM_EXTERNAL_URL_KEY) : null;
            internalSettingsUrl = defaults.ObjectIsForced(MDM_INTERNAL_URL_KEY, MDM_PREFERENCES_DOMAIN) ?
                defaults.StringForKey(MDM_INTERNAL_URL_KEY) : null;

            return !string.IsNullOrEmpty(externalSettingsUrl) || !string.IsNullOrEmpty(internalSettingsUrl);
        }

        /// <summary>
        /// Builds a "persist" state holding only the MDM URLs, which makes SetState route it to
        /// SetStateFromMDM. The lock flag ends true only when that state is accepted; no URLs, a
        /// busy AcceptState or a failed load all clear it.
        /// </summary>
        private async Task ReadAndAcceptMDMConfig()
        {
            HostModuleState state = new HostModuleState(HostServerPlatform.MacOS, HostServerMode.Workstation);
            state.Context = "persist";

            string externalUrl;
            string internalUrl;

            ReadMDMConfig(out externalUrl, out internalUrl);

            state.MDMExternalSettingsUrl = externalUrl;
            state.MDMInternalSettingsUrl = internalUrl;

            if (!string.IsNullOrEmpty(state.MDMExternalSettingsUrl) || !string.IsNullOrEmpty(state.MDMInternalSettingsUrl))
            {
                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ReadAndAcceptMDMConfig found MDM external settings URL: {0}, MDM internal settings URL: {1}",
                    state.MDMExternalSettingsUrl, state.MDMInternalSettingsUrl);

                bool accepted = await AcceptState(state);

                if (accepted)
                {
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ReadAndAcceptMDMConfig successfully accepted MDM state.");
                    DontAcceptRootStatesOtherThanMDM = true;
                }
                else {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ReadAndAcceptMDMConfig failed to AcceptState from MDM, ignoring.");
                    DontAcceptRootStatesOtherThanMDM = false;
                }
            }
            else {
                DontAcceptRootStatesOtherThanMDM = false;
                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ReadAndAcceptMDMConfig found no MDM settings URLs.");
            }
        }

        /// <summary>
        /// Gatekeeper for every state: refuses overlapping calls, may offer an upgrade, requires
        /// running services, settles the context (possibly by asking the user), then returns
        /// SetState's result. Any false return means nothing was loaded.
        /// </summary>
        private async Task<bool> AcceptState(HostModuleState state)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState {0}", state.ToString());

            // A second call while one is running returns false at once without changing any state.
            if (accepting_)
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: AppDelegate is busy accepting another state!");
                return false;
            }
            accepting_ = true;
            try
            {
                // Compared against CFBundleShortVersionString only; the ProxyVersion key used by
                // GetHostAppVersion plays no part here.
                Version hostVersion = GetHostAppVersion_Mac();

                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: Current Host version: {0}, Version in State: {1}", hostVersion, state.HODVersion);

                // The upgrade offer needs both a version and an installer URL, and is skipped
                // entirely while managed MDM URLs exist.
                if (!string.IsNullOrEmpty(state.HODVersion) && !string.IsNullOrEmpty(state.WebConsolAppsURL))
                {
                    // Only update if there is no mdm_external_settings_url or mdm_internal_settings_url defined.
                    string externalUrl;
                    string internalUrl;

                    if (!ReadMDMConfig(out externalUrl, out internalUrl))
                    {
                        try
                        {
                            // The Version constructor throws on text such as "2.x"; the catch
                            // below only logs it, so a malformed version never blocks acceptance.
                            Version mandatoryVersion = new Version(state.HODVersion);

                            // Example: host 2.1.5 against a state version of "2.2" compares as
                            // smaller (minor 1 < 2), so the user is asked; an equal or higher host
                            // version skips the question.
                            if (hostVersion.CompareTo(mandatoryVersion) < 0)
                            {
                                string question = string.Format(tr("You are running Host version: {0}. There is a newer version of Host available: {1}. Do you want to upgrade?"),
                                    hostVersion, mandatoryVersion);

                                int userAnswer = await AppController.AskUserAsync(question, new string[]{"Yes", "No"});

                                // An answer of 1 starts the update: UpdateFromURL runs its
                                // progress window modally and the state is then reported as not
                                // accepted.
                                if (userAnswer == 1)
                                {
                                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: User choose to upgrade Host version. Exiting.");
                                    UpdateFromURL(state.WebConsolAppsURL, state);
                                    return false;
                                }
                                else
                                {
                                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: User choose NOT to upgrade Host version. Continuing.");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: Wrong version format passed down in State: {0}", state.HODVersion);
                            Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                        }
                    }
                    else {
                        Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: Host version in State is {0}, but MDM configuration is present, skipping update check.", state.HODVersion);
                    }
                }

                // States that arrive before services run are rejected here; ProcessURL avoids
                // reaching this point by caching its state instead.
                if (!AppController.Instance.Services.Running)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: AppController Services not running, ignoring state.");
                    return false;
                }
                // Context rules: missing becomes "ondemand", "ask" lets the user choose, "persist"
                // and "ondemand" pass unchanged, anything else becomes "ondemand".
                if(string.IsNullOrEmpty(state.Context))
                {
                    state.Context = "ondemand";
                }
                if(state.Context.EqualsNoCase("ask"))
                {
                    if (!string.IsNullOrEmpty(state.WebConsoleURL))
                    {
                        // The selection dialog is built around the console URL, so an "ask" state
                        // without one is rejected.
                        SelectContextController ctrlSelectContext = new SelectContextController(state.WebConsoleURL);

                        ctrlSelectContext.Window.MakeKeyAndOrderFront(this);
                        ctrlSelectContext.Window.OrderFrontRegardless();
                        ctrlSelectContext.Window.Level = NSWindowLevel.ModalPanel;
                        AppKit.NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);

                        // The window's close event signals an AutoResetEvent; the wait runs on a
                        // pool thread through Task.Run so the main thread stays free to run the
                        // dialog, and the method resumes only after the window closes.
                        var select = new System.Threading.AutoResetEvent(false);

                        ctrlSelectContext.Window.WillClose += delegate {
                            select.Set();
                        };
                        await System.Threading.Tasks.Task.Run(() => select.WaitOne());

                        // Save-and-connect turns the state into "persist", connect into
                        // "ondemand"; any other result, such as closing the window, cancels with
                        // false.
                        if (ctrlSelectContext.Result == (int)SelectContextController.Options.SaveAndConnect)
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: User chose to save permanently.");
                            state.Context = "persist";
                        }
                        else if (ctrlSelectContext.Result == (int)SelectContextController.Options.Connect)
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: User chose just for now.");
                            state.Context = "ondemand";
                        }
                        else 
                        {
                            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: User chose to cancel.");
                            return false;
                        }
                    }
                    else
                    {
                        Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: WebConsoleURL is null or empty, ignoring.");
                        return false;
                    }
                }
                else if (!state.Context.EqualsNoCase("persist") && !state.Context.EqualsNoCase("ondemand"))
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: invalid context option {0}, defaulting to ondemand.", state.Context);
                    state.Context = "ondemand";
                }

                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "AcceptState: Passed version check, controller services check and context check. State is accepted by this instance");

                // The finally block clears the busy flag on every path, including early returns,
                // the user cancelling and exceptions.
                return await SetState(state);
            }
            finally
            {
                accepting_ = false;
            }
        }

        /// <summary>
        /// Shows the update progress window as a modal session; its close event stops the session,
        /// so this call does not return until the window has closed.
        /// </summary>
        private void UpdateFromURL(string appBlobURL, HostModuleState state)
        {
            // Show a progress bar until the loading is finished.

            AppUpdateController ctrlProgress = new AppUpdateController(appBlobURL, state);

            ctrlProgress.Window.MakeKeyAndOrderFront(this);
            ctrlProgress.Window.OrderFrontRegardless();
            ctrlProgress.Window.WillClose += delegate {
                AppKit.NSApplication.SharedApplication.StopModal();
            };
            AppKit.NSApplication.SharedApplication.RunModalForWindow(ctrlProgress.Window);
        }

        /// <summary>
        /// Reads the file line by line, trims leading whitespace, drops lines that then begin with
        /// "//" and concatenates the rest with no separator. Example: "{", "  // note", "  \"a\": 1
        /// }" give {"a": 1 }. A "//" after other text on a line is kept, and a missing file throws
        /// to the caller.
        /// </summary>
        public static void LoadJson(string file, out string json)
        {
            json = "";

            using (StreamReader r = new StreamReader(file))
            {
                while (r.Peek() >= 0)
                {
                    string l = r.ReadLine();
                    if(l != null)
                    {
                        string s = l.TrimStart();
                        if(!s.StartsWith("//"))
                            json += s;
                    }
                }
            }
        }

        // Used internally to set protocol states
        public async Task<bool> SetState(HostModuleState state)
        {
            // Routing: MDM URLs with context "persist" go to the MDM loader; a "persist" state
            // without MDM URLs is refused while the MDM lock is set; everything else, including
            // every non-"persist" state, goes to SetStateFromCmdOrUrl.
            if ((!string.IsNullOrEmpty(state.MDMExternalSettingsUrl) || !string.IsNullOrEmpty(state.MDMInternalSettingsUrl))
                 && state.Context.EqualsNoCase("persist"))
            {
                return await SetStateFromMDM(state);
            }

            if (DontAcceptRootStatesOtherThanMDM &&
                        state.Context.EqualsNoCase("persist"))
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState: Cannot accept Root context state when MDM is set, ignoring.");
                return false;
            }

            return await SetStateFromCmdOrUrl(state);
        }

        /// <summary>
        /// Downloads settings from the configured MDM URLs and loads them under owner "Root" with
        /// the MDM flag set. Both downloads go through DownloadSettings, whose semaphore makes them
        /// take turns rather than run in parallel. Every download or load failure ends in false,
        /// never an exception.
        /// </summary>
        public async Task<bool> SetStateFromMDM(HostModuleState state)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM [called from AcceptState] {0}", state.ToString());

            List<Task<string>> mdmLoadTasks = new List<Task<string>>();

            Task<string> externalURLTask = null;
            Task<string> internalURLTask = null;

            string json;
            try
            {
                if (!string.IsNullOrEmpty(state.MDMExternalSettingsUrl))
                {
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM downloading from external URL: {0}", state.MDMExternalSettingsUrl);
                    externalURLTask = DownloadSettings(state.MDMExternalSettingsUrl);
                    mdmLoadTasks.Add(externalURLTask);
                }
                if (!string.IsNullOrEmpty(state.MDMInternalSettingsUrl))
                {
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM downloading from internal URL: {0}", state.MDMInternalSettingsUrl);
                    internalURLTask = DownloadSettings(state.MDMInternalSettingsUrl);
                    mdmLoadTasks.Add(internalURLTask);
                }

                // A state with no MDM URL at all is rejected with false.
                if (mdmLoadTasks.Count == 0)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM: No MDM URLs provided in state, ignoring.");
                    return false;
                }

                // WhenAny returns whichever download finished first, whether it succeeded or
                // failed.
                Task<string> firstCompletedTask = await Task.WhenAny(mdmLoadTasks.ToArray());

                // If the first finished download failed and the other one exists, awaiting it
                // either yields its result or rethrows its failure into the catch below, which
                // returns false; with only one URL configured, its failure returns false here.
                if (firstCompletedTask.IsFaulted)
                {
                    // If internal is faulted, try external, if external is faulted, try internal
                    if (firstCompletedTask == externalURLTask && internalURLTask != null)
                    {
                        await internalURLTask;
                    }
                    else if (firstCompletedTask == internalURLTask && externalURLTask != null)
                    {
                        await externalURLTask;
                    }
                    else
                    {
                        Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM: Cannot download settings from MDM configuration.");
                        return false;
                    }
                }

                // The internal result is preferred when it has finished successfully, otherwise
                // the external one. Example: the external download finishes first and the internal
                // one is still running, so the external JSON is used; if both have finished
                // successfully, the internal JSON wins.
                if (internalURLTask != null && internalURLTask.IsCompleted && !internalURLTask.IsFaulted)
                {
                    json = internalURLTask.Result;
                }
                else if (externalURLTask != null && externalURLTask.IsCompleted && !externalURLTask.IsFaulted)
                {
                    json = externalURLTask.Result;
                }
                else
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM: Failed to download settings from MDM URLs.");
                    return false;
                }
            }
            catch(Exception e)
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM caught exception downloading from MDM URLs");
                Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                return false;
            }
                    
            // An empty response body counts as a failed download.
            if(string.IsNullOrEmpty(json))
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromMDM: Failed to download settings from MDM URLs.");
                return false;
            }

            // The debug log shows at most the first 128 characters of the JSON.
            Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState downloaded json[0,127]:{0} [...]", json.Substring(0, Math.Min(json.Length, 128)));

            try
            {
                string ownerName = "Root"; 

                Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState calling pha.LoadSettingsContext({0})", ownerName);

                bool mdm = true; // this is mdm call

                // Passing true marks this as an MDM load; every load in SetStateFromCmdOrUrl
                // passes false.
                return await AppController.Instance.Services.pha.LoadSettingsContext(ownerName, json, mdm);

            }
            catch(Exception e)
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception from LoadSettingsContext");
                Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                return false;
            }
        }

        /// <summary>
        /// Uses exactly one source, chosen in the order file, base64 blob, URL. A file always loads
        /// under owner "Root"; a blob or URL loads under "Root" for context "persist" and otherwise
        /// under the WebConsoleURL value, so on-demand settings are keyed by console URL.
        /// </summary>
        public async Task<bool> SetStateFromCmdOrUrl(HostModuleState state)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetStateFromCmdOrUrl [called from AcceptState] {0}", state.ToString());

            string json = null;
            string file  = state.HODSettingsFile;
            string blob  = state.HODSettingsBlob;
            string url = state.HODSettingsUrl;

            if (file != null)
            {
                try
                {
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState reading from file {0}", file);

                    // Any failure to open or read the file, including a missing path, is logged
                    // and returns false.
                    LoadJson(file, out json);
                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception opening/reading file: {0}", file);
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                    return false;
                }

                Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState read json[0,127]:{0} [...]", json.Substring(0, Math.Min(json.Length, 128)));

                try
                {
                    string ownerName = "Root"; 

                    Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState calling pha.LoadSettingsContext({0})", ownerName);

                    return await AppController.Instance.Services.pha.LoadSettingsContext(ownerName, json, false);

                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception from LoadSettingsContext");
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                    return false;
                }
            }
            else if (blob != null)
            {
                byte[] json_buffer;
                try
                {
                    // Text that is not valid base64 throws here and the state is rejected with
                    // false.
                    json_buffer = System.Convert.FromBase64String(blob);
                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception converting from Base64");
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                    return false;
                }

                try
                {
                    // The decoded bytes are turned into text with the platform default encoding
                    // before being passed on as JSON.
                    json = System.Text.Encoding.Default.GetString(json_buffer);
                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception converting from byte[]");
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                    return false;
                }

                Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState wcurl: {0}, json[0,127]:{1} [...]", state.WebConsoleURL, json.Substring(0, Math.Min(json.Length, 128)));

                try
                {
                    // Example: context "ondemand" with a given WebConsoleURL loads under that URL
                    // as owner; context "persist" loads under "Root" whatever the URL is.
                    string ownerName = state.Context.EqualsNoCase("persist") ? "Root" : state.WebConsoleURL;

                    Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState calling pha.LoadSettingsContext({0})", ownerName);

                    return await AppController.Instance.Services.pha.LoadSettingsContext(ownerName, json, false);

                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception from LoadSettingsContext");
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                    return false;
                }
            }
            else if (url != null)
            {
                try
                {
                    // DownloadSettings may prompt the user about a certificate; any failure,
                    // including the user refusing that certificate, returns false.
                    json = await DownloadSettings(url);
                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception downloading from URL: {0}", url);
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                    return false;
                }

                Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState downloaded json[0,127]:{0} [...]", json.Substring(0, Math.Min(json.Length, 128)));

                try
                {
                    string ownerName = state.Context.EqualsNoCase("persist") ? "Root" : state.WebConsoleURL;

                    Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState calling pha.LoadSettingsContext({0})", ownerName);

                    return await AppController.Instance.Services.pha.LoadSettingsContext(ownerName, json, false);

                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState caught exception from LoadSettingsContext");
                    Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
                    return false;
                }
            }
            else
            {
                // A state with no settings source is logged but reported as accepted, so callers
                // treat it as success.
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "SetState no URL or BLOB in state, ignoring");
                return true;
            }
        }

        /// <summary>
        /// Raised by the download path for failures; DownloadSettings catches it to decide whether
        /// a certificate prompt and retry are due.
        /// </summary>
        public class FailedLoadSettingsException : Exception
        {
            public FailedLoadSettingsException() : base() {}
            public FailedLoadSettingsException(string s) : base(s) {}
        }

        /// <summary>
        /// Records the first certificate failure seen during a download; Accept holds the user's
        /// decision and is what the callback returns on the retry.
        /// </summary>
        class CertificateValidationInfo
        {
            public string Destination { get; private set; }
            public SslPolicyErrors PolicyErrors { get; private set; }
            public bool Accept { get; set; }

            public CertificateValidationInfo(string dest, SslPolicyErrors sslPolicyErrors)
            {
                Destination = dest;
                PolicyErrors = sslPolicyErrors;
                Accept = false;
            }
        }

        /// <summary>
        /// Shared by the validation callback and DownloadSettings; cleared at the start and end of
        /// each download while settingsDownloadLock is held.
        /// </summary>
        CertificateValidationInfo LastCertificateValidationInfo { get; set; } = null;

        /// <summary>
        /// Lets one download run at a time, since LastCertificateValidationInfo and the
        /// ServicePointManager callback are shared by all downloads.
        /// </summary>
        readonly System.Threading.SemaphoreSlim settingsDownloadLock = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// First attempt; if it fails and the callback recorded a certificate error, the user is
        /// asked. On approval Accept is set and the download is retried once, when the callback
        /// returns true for the same host and error set; a refusal throws. Failures with no
        /// recorded certificate error are rethrown unchanged. The lock, record and global callback
        /// are released in finally on every path.
        /// </summary>
        private async Task<string> DownloadSettings(string url)
        {
            await settingsDownloadLock.WaitAsync();
            LastCertificateValidationInfo = null;
            // The callback is attached to ServicePointManager as well as to the handler built in
            // TryDownloadSettings; the matching removal in finally keeps it from outliving this
            // download.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationCallback;
            try
            {
                try
                {
                    return await TryDownloadSettings(url);
                }
                catch(FailedLoadSettingsException)
                {
                    // If we have information about untrusted certificate, ask User to accept it and  try downloading from URL again.
                    if(LastCertificateValidationInfo == null || LastCertificateValidationInfo.PolicyErrors == SslPolicyErrors.None)
                        throw;
                }
                catch(Exception e)
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "LoadSettings caught exception downloading from URL: {0}, Error: {1}", url, e);
                    await AppController.AskUserAsync(string.Format("Web Console: Failed to load settings from {0}.\nUnable to continue.", url), new string[]{"Ok"});
                    throw new FailedLoadSettingsException(string.Format("Failed to load settings from the URL. Stage: Download. {0}", e.Message));
                }

                // Reached only after a FailedLoadSettingsException with a recorded, non-empty
                // policy error.
                if(await UserAcceptsCertificateForSettings(LastCertificateValidationInfo.Destination, LastCertificateValidationInfo.PolicyErrors))
                {
                    LastCertificateValidationInfo.Accept = true;

                    try
                    {
                        return await TryDownloadSettings(url);
                    }
                    catch(Exception e)
                    {
                        Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "LoadSettings caught exception downloading from URL despite prior approval: {0}, Error: {1}", url, e);
                        await AppController.AskUserAsync("Failed to load settings from the URL despite prior approval.", new string[]{"Ok"});
                        throw new FailedLoadSettingsException();
                    }
                }
                else  // User refused to accept certificate
                {
                    throw new FailedLoadSettingsException(string.Format("Failed to load settings from the URL. Server presented invalid certificate which User didn't accept."));
                }
            }
            finally
            {
                // Clearing the record before releasing the lock keeps one download's certificate
                // answer from being read by the next.
                LastCertificateValidationInfo = null;
                System.Net.ServicePointManager.ServerCertificateValidationCallback -= RemoteCertificateValidationCallback;
                settingsDownloadLock.Release();
            }
        }

        /// <summary>
        /// Makes one GET with caching disabled and a 20-second timeout; a non-success status throws
        /// through EnsureSuccessStatusCode. Every failure, timeouts included, becomes
        /// FailedLoadSettingsException carrying the original message, and a fresh handler per call
        /// carries the validation callback.
        /// </summary>
        async Task<string> TryDownloadSettings(string url)
        {
            try
            {
                var httpCustomHandler = new HttpClientHandler();
                httpCustomHandler.ServerCertificateCustomValidationCallback = RemoteCertificateValidationCallback;
                using (HttpClient httpClient = new HttpClient(httpCustomHandler))
                {
                    httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() { NoCache = true };
                    httpClient.Timeout = TimeSpan.FromSeconds(20.0);
                    using (var response = await httpClient.GetAsync(url))
                    using (var content = response.Content)
                    {
                        response.EnsureSuccessStatusCode();
                        return await content.ReadAsStringAsync();
                    }
                }
            }
            catch(Exception e)
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "LoadSettings caught exception downloading from URL: {0}, Error: {1}", url, e);
                throw new FailedLoadSettingsException(string.Format("Failed to load settings from the URL. Stage: Download. {0}", e.Message));
            }
        }

        /// <summary>
        /// Two-pass check: no errors is accepted at once. The destination is the request host when
        /// sender is an HttpRequestMessage, otherwise the sender's text. The first failure is
        /// recorded and rejected; on the retry, a matching host and error set returns the user's
        /// answer. A failure that differs from the record is rejected without replacing it, so only
        /// the first problem of a download is offered to the user.
        /// </summary>
        bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "RemoteCertificateValidationCallback Destination: {0}, SslPolicyErrors: {1}.", sender, sslPolicyErrors);

            if(sslPolicyErrors == SslPolicyErrors.None) return true;

            string destination = (sender as HttpRequestMessage)?.RequestUri?.Host ?? sender?.ToString();

            if(LastCertificateValidationInfo != null)
            {
                if(LastCertificateValidationInfo.Destination == destination && LastCertificateValidationInfo.PolicyErrors == sslPolicyErrors)
                {
                    return LastCertificateValidationInfo.Accept; // This is the second attempt to connect, return user answer.
                }
            }
            else 
            {
                LastCertificateValidationInfo = new CertificateValidationInfo(destination, sslPolicyErrors);
            }

            return false; // See above for the second attempt.

        }

        /// <summary>
        /// Matches the flag value exactly: RemoteCertificateNotAvailable (1),
        /// RemoteCertificateNameMismatch (2) and RemoteCertificateChainErrors (4) each get their
        /// own question. A combination such as 6 (name mismatch plus chain errors) falls to default
        /// and returns false without asking.
        /// </summary>
        async Task<bool> UserAcceptsCertificateForSettings(string dest, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "UserAcceptsCertificateForSettings Destination: {0}, SslPolicyErrors: {1}.", dest, sslPolicyErrors);

            string question = "Unknown error.";

            switch (sslPolicyErrors)
            {
                case SslPolicyErrors.None:
                    return true;
                case SslPolicyErrors.RemoteCertificateChainErrors:
                    question = string.Format(tr("Web Console: {0}, presented untrusted certificate. Do you want to continue and connect?"), dest);
                    break;
                case SslPolicyErrors.RemoteCertificateNameMismatch:
                    question = string.Format(tr("Web Console: {0}, certificate didn't match DNS name. Do you want to continue and connect?"), dest);
                    break;
                case SslPolicyErrors.RemoteCertificateNotAvailable:
                    question = string.Format(tr("Web Console: {0}, didn't present SSL certificate. Do you want to continue and connect?"), dest);
                    break;
                default:
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "UserAcceptsCertificateForSettings Unknown SslPolicyErrors: {0}.", sslPolicyErrors);
                    return false;
            }

            int userAnswer = await AppController.AskUserAsync(question, new string[]{"Yes", "No"});
            // An answer of 1 counts as accepting the certificate; any other answer rejects it.
            if (userAnswer == 1)
            {
                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "UserAcceptsCertificateForSettings User choose to accept untrusted certificate for: {0}.", dest);
                return true;
            }

            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "UserAcceptsCertificateForSettings User choose to reject untrusted certificate for: {0}.", dest);
            return false;
        }

        /// <summary>
        /// Cuts the executable path after the last ".app", matched without regard to case. Example:
        /// "/Applications/Host.app/Contents/MacOS/Host" gives "/Applications/Host.app", since idx+4
        /// keeps the suffix; with no ".app" the result is "??".
        /// </summary>
        string GetHostAppPath()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            string arg0 = args[0];
            int idx = arg0.LastIndexOf(".app", StringComparison.CurrentCultureIgnoreCase);
            if (idx == -1)
            {
                return "??";
            }
            else
            {
                return arg0.Substring(0, idx+4);
            }
        }

        Version GetHostAppVersion()
        {
            string ver = (NSString) NSBundle.MainBundle.InfoDictionary["ProxyVersion"];
            // An empty ProxyVersion entry falls back to CFBundleShortVersionString.
            if (ver.Length == 0)
            {
                ver = (NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];
            }

            string[] parts = ver.Split('.');

            switch(parts.Length)
            {
                case 4:
                    return new Version(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[3].Trim()));
                case 3:
                    return new Version(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[2].Trim()));
                case 2:
                    return new Version(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), 0);
                default:
                    return new Version(10, 0, 1000);
            }
        }

        /// <summary>
        /// Same mapping as GetHostAppVersion but always from CFBundleShortVersionString; this is
        /// the version AcceptState compares against the state's version.
        /// </summary>
        Version GetHostAppVersion_Mac()
        {
            string ver = (NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];
            string[] parts = ver.Split('.');

            switch(parts.Length)
            {
                case 4:
                    return new Version(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[3].Trim()));
                case 3:
                    return new Version(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[2].Trim()));
                case 2:
                    return new Version(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), 0);
                default:
                    return new Version(10, 0, 1000);
            }
        }

        /// <summary>
        /// Returns fixed usage text describing the launch switches and the accepted context values.
        /// </summary>
        public string GetCmdLineHelp()
        {
            return 
                "Options:\n" +
				"                    -debug\n" +
				"                        Launch Host in Debug mode.\n" +
				"                    -hod url\n" +
				"                        URL to HOD Settings.\n" +
				"                    -hodsettings base64data\n" +
				"                        Base64 encoded HOD Settings.\n" +
				"                    -ver version\n" +
				"                        Version of HOD software in wcapps location.\n" +
				"                    -wc url\n" +
				"                        URL to web console landing page.\n" +
				"                    -wcapps url\n" +
                "                        URL for Universal version of the Host installer.\n" +
                "                    -gwsid GUID\n" + 
				"                        WorkstationID of WC+Gateway installation.\n" +
                "                    -registerURL\n" + 
				"                        Register this app for the custom URL scheme 'proxyremotehost:'\n" +
                "                    -context [ask|persist|ondemand] \n" +
				"                ";

        }

        /// <summary>
        /// Fills state from launch arguments, treating a switch the CommandLine indexer returns as
        /// null as absent. Returns 0 on success; any exception during parsing is logged and turned
        /// into a nonzero failure code.
        /// </summary>
        int StateFromCmdLine(string[] args, HostModuleState state)
        {
            try 
            {
                CommandLine cmdline = new CommandLine(args);

                state.FromCommandLine = true;

                // -registerURL returns at once, so no other switch is read in that mode.
                state.RegisterURL = cmdline["registerURL"] != null;

                if (state.RegisterURL)
                {
                    return 0;
                }

                state.DebugMode = cmdline["debug"] != null;
                // The -debug value is kept as text; DidFinishLaunching checks it for "9".
                state.DebugValue = cmdline["debug"];

                int procId = 0;
                // A missing or non-numeric from_instance leaves FromOtherInstance at its default,
                // meaning no parent instance to watch.
                if(Int32.TryParse(cmdline["from_instance"], out procId))
                    state.FromOtherInstance = procId;

                // settings information
                if(!String.IsNullOrEmpty(cmdline["file"])) {
                    // Only one settings source is recorded: the first non-empty of file, hod and
                    // hodsettings. Example: both -hod and -hodsettings given keeps only the URL.
                    state.HODSettingsFile = cmdline["file"];
                }
				else if (!String.IsNullOrEmpty(cmdline["hod"])) {
                    state.HODSettingsUrl = cmdline["hod"];
                }
                else if (!String.IsNullOrEmpty(cmdline["hodsettings"])) {
                    state.HODSettingsBlob = cmdline["hodsettings"];
                }

                // The remaining values are copied as given and may be null when absent.
                state.HODVersion = cmdline["ver"];

                state.WebConsoleURL = cmdline["wc"];

                // use for updates
                state.WebConsolAppsURL = cmdline["wcapps"];

                state.GatewayWorkstationID = cmdline["gwsid"];

                // use to define the context
                state.Context = cmdline["context"];

                return 0;
            }
            catch(Exception e)
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "StateFromCmdLine Argument's parsing failed. Error: {0}", e.Message);
                return unchecked((int)0x80004005);
            }
        }

        /// <summary>
        /// Fills state from a URL query string. An empty query, a query that parses to nothing, or
        /// one without file, hod or hodsettings each shows a critical alert and returns a nonzero
        /// failure code; the source precedence matches StateFromCmdLine.
        /// </summary>
        int StateFromUrl(string queryString, HostModuleState state)
        {
            Log.WriteDebug((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "StateFromUrl()");
            if (queryString==null || queryString.Length==0)
            {
                NSAlert alert = new NSAlert();
                alert.MessageText = "Host requires additional information supplied as application parameters in URL (missing activation URI).";
                alert.AlertStyle = NSAlertStyle.Critical;
                alert.AddButton("OK");
                alert.RunModal();
                return unchecked((int)0x80070057);
            }

            NameValueCollection args = ConvertQueryToDictionary(queryString);

            if (args is null || args.Count == 0)
            {
                NSAlert alert = new NSAlert();
                alert.MessageText = "Host requires additional information supplied as application parameters in URL (missing activation URI).";
                alert.AlertStyle = NSAlertStyle.Critical;
                alert.AddButton("OK");
                alert.RunModal();
                return unchecked((int)0x80070057);
            }

            // settings information
            string file = args["file"];
            // Keys arrive lowercased from ConvertQueryToDictionary, so the lookups here use
            // lowercase names.
            string hod = args["hod"];
            string hodsettings = args["hodsettings"];
            if (file != null && file.Length != 0)
            {
                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "StateFromUrl setting HODSettingsFile to {0}", file);
                state.HODSettingsFile = file;
            }
			else if(hod != null && hod.Length != 0) {
                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "StateFromUrl setting HODSettingsUrl to {0}", hod);
                state.HODSettingsUrl = hod;
            }
            else if (hodsettings != null && hodsettings.Length != 0)
            {
                Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "StateFromUrl setting HODSettingsBlob");
                state.HODSettingsBlob = hodsettings;
            }
            else
            {
                NSAlert alert = new NSAlert();
                alert.MessageText = "Host requires additional information supplied as application parameters in URL (missing hod=url or hodsettings=blob).";
                alert.AlertStyle = NSAlertStyle.Critical;
                alert.AddButton("OK");
                alert.RunModal();
                return unchecked((int)0x80070057);
            }

            // A missing context stays null here; AcceptState later turns it into "ondemand".
            state.HODVersion = args["ver"];
            state.WebConsoleURL = args["wc"];
            state.WebConsolAppsURL = args["wcapps"];
            state.GatewayWorkstationID = args["gwsid"];
            state.Context = args["context"];

            return 0;

        }

        /// <summary>
        /// Parses a scheme URL into an on-demand state. While services are not running, the first
        /// such state is cached for DidFinishLaunching and later ones are dropped; otherwise the
        /// state goes straight to AcceptState. Exceptions are logged here rather than rethrown.
        /// </summary>
        async Task ProcessURL(NSUrl url)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ProcessURL({0}) Called.", url.AbsoluteString);

            try
            {
                // this will be filled from the command line parameters or the activation URI
                HostModuleState state = new HostModuleState(HostServerPlatform.MacOS, HostServerMode.Ondemand);

                // NSUrl.Query is the text after the question mark; a URL without one yields a null
                // or empty query, which StateFromUrl rejects with an alert.
                int statefromurlres = StateFromUrl(url.Query, state);

                if(PrxCom.HRESULT.FAILED(statefromurlres))
                {
                    Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ProcessURL StateFromUrl() failed with error: {0}.", statefromurlres);
                    return;
                }

                if(!AppController.Instance.Services.Running)
                {
                    if(CachedStateFromUrl == null) {
                        Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ProcessURL: AppController Services not running, caching state.");
                        CachedStateFromUrl = state;
                        return;
                    }
                    else 
                    {
                        Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ProcessURL: AppController Services not running, cache full, ignoring state.");
                        return;
                    }
                }

                // apply the state when all is fine
                bool accepted = await AcceptState(state);
                if (!accepted)
                {
                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ProcessURL AcceptState() failed.");
                    return;
                }
            }
            catch(Exception e)
            {
                Log.WriteError((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "ProcessURL Failed.");
                Log.WriteException((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), e);
            }
        }

        //For Base64, we may need to urlencode the string when to construct the argument string, for example, '+' in
        // base64 string will be lost. We need to urlencode the base64 string '+' to "%2b". the built-in 
        // url query parser will parsing it right back.
        // See: http://www.ietf.org/rfc/rfc1738.txt section 2.2

        [Export ("handleGetURLEvent:withReplyEvent:")]
        public void HandleGetURLEvent (NSAppleEventDescriptor evt, NSAppleEventDescriptor replyEvt)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "HandleGetURLEvent Called");

            for (int i = 1; i <= evt.NumberOfItems; i++)
            {
                var item = evt.DescriptorAtIndex(i);
                if (item != null && item.StringValue != null && item.StringValue.StartsWith("proxyremotehost://", StringComparison.OrdinalIgnoreCase))
                {
                    NSUrl url = new NSUrl(item.StringValue);

                    Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "HandleGetURLEvent Got URL: {0}", url.AbsoluteUrl);

                    ProcessURL(url);
                }
            }
        }

        /// <summary>
        /// Marks both system and screen as asleep; the host is suspended only while this session is
        /// active and the host runs in workstation mode.
        /// </summary>
        [Export("receiveSleepNote:")]
        public async void receiveSleepNote(NSNotification note)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "receiveSleepNote System is going to Sleep mode");

            AppController.Instance.SystemIsSuspending = true;
            AppController.Instance.ScreenIsAsleep = true;

            if (AppController.Instance.Active && HostModuleState.Instance.ServerMode == HostServerMode.Workstation)
            {
                await AppController.Instance.Services.pha.SystemSuspend();
            }
        }

        /// <summary>
        /// Screen sleep only updates the flag; no host call is made.
        /// </summary>
        [Export("receiveScreenSleepNote:")]
        public void receiveScreenSleepNote(NSNotification note)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "receiveScreenSleepNote Screen is going to Sleep mode");

            AppController.Instance.ScreenIsAsleep = true;
        }

        /// <summary>
        /// Clears the screen flag set by either sleep notification.
        /// </summary>
        [Export("receiveScreenWakeNote:")]
        public void receiveScreenWakeNote(NSNotification note)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "receiveScreenWakeNote Screen is waking up");

            AppController.Instance.ScreenIsAsleep = false;
        }

        /// <summary>
        /// Mirrors receiveSleepNote: both flags are cleared and the host is resumed under the same
        /// active-session and workstation-mode condition.
        /// </summary>
        [Export("receiveWakeNote:")]
        public async void receiveWakeNote(NSNotification note)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "receiveWakeNote System wakes up");

            AppController.Instance.SystemIsSuspending = false;
            AppController.Instance.ScreenIsAsleep = false;

            if (AppController.Instance.Active && HostModuleState.Instance.ServerMode == HostServerMode.Workstation)
            {
                await AppController.Instance.Services.pha.SystemResume();
            }
        }

        /// <summary>
        /// Runs when the user session becomes active after a switch; it marks the app active and
        /// calls SetActiveAgent whatever the server mode.
        /// </summary>
        [Export("receiveActivateNote:")]
        public async void receiveActivateNote(NSNotification note)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "receiveActivateNote session activated");

            AppController.Instance.Active = true;

            await AppController.Instance.Services.pha.SetActiveAgent();
        }

        /// <summary>
        /// Runs when the session is switched away; it marks the app inactive and stops display
        /// capture.
        /// </summary>
        [Export("receiveResignNote:")]
        public async void receiveResignNote(NSNotification note)
        {
            Log.WriteInfo((UInt64)((UInt64)1 << ProxyTrace.SourceID_Mac_AppDelegate), "receiveResignNote session deactivated");

            AppController.Instance.Active = false;

            await AppController.Instance.Services.StopDisplayCapture();
        }




        /// <summary>
        /// Splits on "&amp;", then on the first "=" only, so a value may itself contain "=". Names
        /// are lowercased and empty names skipped; a name without "=" gets the value "1"; "+"
        /// becomes a space before percent-decoding. A repeated name keeps its last value.
        /// </summary>
        public static NameValueCollection ConvertQueryToDictionary(String Query)
        {
            NameValueCollection nvc = new NameValueCollection();

            foreach (var parmValues in Query.Split((char)'&'))
            {
                string[] parmValue = parmValues.Split('=', 2);

                if (parmValue.Length != 0)
                {
                    if (parmValue[0] != "")
                    {
                        // Example: "hod=a%2Bb+c&debug" gives hod = "a+b c" and debug = "1", since
                        // "%2B" decodes to "+" only after the plus-to-space step.
                        string arg = parmValue.Length > 1 ? parmValue[1] : "1";
                        arg = arg.Replace('+', ' ');
                        nvc[parmValue[0].ToLower()] = Uri.UnescapeDataString(arg);
                    }
                }
            }

            return nvc;
        }
    }
}
