using System;
using System.Diagnostics;
using System.IO;

using AppKit;
using Proxy.Mono.Mac.DebugLogSettings;

using LogManager = global::Proxy.Mono.Utility.PrxLog.LogManager;
using LogLevel = global::Proxy.Mono.Utility.PrxLog.LogLevel;
using IPrxLog = global::Proxy.Mono.Utility.PrxLog.IPrxLog;
using InstanceLogger = global::Proxy.Mono.Utility.PrxLog.InstanceLogger;
using MacFileLogger = global::Proxy.Mono.Utility.PrxLog.MacFileLogger;
using SystemDiagnosticsLogger = global::Proxy.Mono.Utility.PrxLog.SystemDiagnosticsLogger;
using Utilities = global::Proxy.Mono.Utility.Utilities;

namespace Pha_Mac
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            // Logging is configured before anything else so native loading and the AppKit run loop
            // are already covered by the settings file.
            SetupLogging(false);
            try
            {
                // Native capture components load before NSApplication starts and unload only after
                // Main returns; an exception skips the unload and goes to the catch.
                Phs.RCMacNativeCapturing.LoadNativeComponents();
                NSApplication.Init();
                NSApplication.Main(args);
                Phs.RCMacNativeCapturing.UnloadNativeComponents();
            }
            catch (Exception e)
            {
                // The console line is written first because the emergency logger set up below may
                // itself fail.
                System.Console.WriteLine("Main caught exception: "
                    + e.Message + ", HResult: 0x" + e.HResult.ToString("X")
                    + ", StackTrace:\r" + e.StackTrace);
                //
                // If an exception is thrown, log it in Emergency mode
                //
                SetupLogging(true);
                Proxy.Debug.Log.WriteInfo("Main caught exception:");
                Proxy.Debug.Log.WriteException(e);
                ShutdownLogging();
                // The exception is rethrown after logging so the process still ends with the
                // original failure.
                throw;
            }
            ShutdownLogging();
        }

        /// <summary>
        /// Setups the logging to be controlled by settings file.
        /// Must be called as soon as possible after parsing command-line arguments,
        ///   so that all logging is controlled.
        /// </summary>
        static public void SetupLogging(bool Emergency = false) {
            // Write to console as well as log... no in mac this outputs to the terminal only on new shell sessions and very rarely
            Console.WriteLine("");
            Console.WriteLine($"---------- {DateTime.Now.ToString()} ----------------------------------------");

	    // Logging starts fully off; only a found settings file, or emergency mode, raises it. With
	    // no plist at either location, logging stays off.
	    LogManager.LogLevel = LogLevel.Off;
            LogManager.DebugFlags = 0ul;

	    string EmergencyString = Emergency ? " (Emergency)" : "";
            
	    try
            {
                //
                // LogLevel
                //
                if (!Emergency)
                {
                    DebugLogSettings LogSettings = new DebugLogSettings();
                    string LogSettingsFilename = "Library/Preferences/com.brisarix/hostagent.logging.plist";
                    // The per-user plist takes priority over the system-wide one under the root
                    // directory; the system file is read only when the user file is absent.
                    string UserLogSettingsFilename = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "~", LogSettingsFilename);
                    string SystemLogSettingsFilename = Path.Combine("/", LogSettingsFilename);
                    if (File.Exists(UserLogSettingsFilename))
                    {
                        LogSettings.LoadLogSettings(UserLogSettingsFilename);
                    }
                    else if (File.Exists(SystemLogSettingsFilename))
                    {
                        LogSettings.LoadLogSettings(SystemLogSettingsFilename);
                    }
                }
                else
                {
                    // Emergency mode skips the settings files and turns on every level and debug
                    // flag so the failure is captured in full.
                    LogManager.LogLevel = LogLevel.Debug;
                    LogManager.DebugFlags = ulong.MaxValue;
                }

                // Choose the best writable logging directory
                string LogDirectorySuffix = "Library/Logs/com.brisarix/";
                
                // HOME is set by pha as the user it runs as, whether root, daemon, or a logged-in user
                var HomeEnvValue = Environment.GetEnvironmentVariable("HOME") ?? "~";
                // An empty user name is handled like root, so both log to
                // /Library/Logs/com.brisarix/.
                var username = Environment.UserName;
                
                // When daemon runs as root, to be more easily useful, AND for the app to be able to clear logs, put them in /Library/Logs because "~/library/logs" is otherwise not readable
                if ((username.Length == 0) || (username == "root"))
                    HomeEnvValue = "/";

                string UserDirectory = Path.Combine(HomeEnvValue, LogDirectorySuffix);
                string SystemDirectory = Path.Combine("/", LogDirectorySuffix);
                // The home or root directory is tried first, then the system directory; if neither
                // is writable, the throw below sends control to the syslog fallback.
                if (Utilities.IsDirectoryWritableNoThrow(UserDirectory))
                {
                    System.Console.WriteLine($"SetupLogging{EmergencyString} found writable directory {UserDirectory}");
                    // Group and other are given full access so another account can read and clear
                    // these logs; chmod runs as a separate process and is not awaited.
                    Process.Start("chmod", new[] { "g=rwx,o=rwx", UserDirectory });
                    MacFileLogger.Setup(UserDirectory, "hostagent", LogManager.LogLevel);
                }
                else if (Utilities.IsDirectoryWritableNoThrow(SystemDirectory))
                {
                    System.Console.WriteLine($"SetupLogging{EmergencyString} found writable directory {SystemDirectory}");
                    Process.Start("chmod", new[] { "g=rwx,o=rwx", SystemDirectory });
                    MacFileLogger.Setup(SystemDirectory, "hostagent", LogManager.LogLevel);
                }
                else
                {
                    throw new Exception($"SetupLogging{EmergencyString} Failed to find write-accessible log directory");
                }
                
                // The file logger is installed only after MacFileLogger.Setup has succeeded for
                // one of the directories.
                LogManager.PrxLog = new MacFileLogger("Phs");
                new InstanceLogger(Proxy.Debug.Log).WriteInfo("SetupLogging{0} complete", new object[] { EmergencyString });
            }
            catch (Exception e)
            {
                string str = $"Phs SetupLogging{EmergencyString} Failed setup logging: {e} - {e.Message}";
                Console.WriteLine(str); // For 'nix viable launchdaemons, stdout is /dev/null
                MacFileLogger.WriteErrorToSyslog(str); // Use syslog as a fallback
                // On any setup failure logging goes to System.Diagnostics so later Proxy.Debug.Log
                // calls still have a target.
                LogManager.PrxLog = new SystemDiagnosticsLogger();
                Proxy.Debug.Log.WriteError(str);
            }
        }
		// Shutdown all logging
		static public void ShutdownLogging() {
			// Written before the file logger shuts down so the message reaches the log file.
			Proxy.Debug.Log.WriteInfo("Phs ShutdownLogging");

            //
            // Cleanup loggers
            //
            MacFileLogger.Shutdown();

		}

    }
}
