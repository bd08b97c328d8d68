/*
 * Holds per-process startup state for the web app and performs its host setup. It turns
 * command-line words into localhost and debug flags. In localhost mode it rebinds Kestrel to
 * dynamic loopback ports, writes the bound URL (and the process id in debug mode) under HKCU once
 * the app starts, and deletes those values when it stops. It also configures logging and platform
 * initialization, and can run a generic host as a Windows service. ParseCommandLineArguments
 * should run before the other methods, which read its flags. InitializeWebApplication must run
 * before ApplicationStartedHandler, which dereferences webApplication.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using Proxy.Log;

using Proxy;
using Proxy.Interface.Log;
using Proxy.Mono.NETSDK;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Win32;
using static Proxy.Debug;
using WebApp.Infrastructure;

namespace WebApp.Infrastructure
{
    public class ApplicationState
    {
        public WebApplication? webApplication {get;internal set; }
        public bool debugMode {get;internal set;}
        public bool localhostMode {get;internal set;}
        public string appName {get;internal set;}
        public ProxyComponentType componentType {get;internal set;}
        public string localhostRegName {get;internal set;}
        public string localhostRegKey {get;internal set;}
        public string[] programargs {get; internal set;} = new string[0];
        /// <summary>
        /// 15000 ms, that is 15 seconds.
        /// </summary>
        public const int DATABASE_RETRY_INTERVAL = 15000;  // 1,000 milliseconds. * 15
        /// <summary>
        /// localhostRegKey is appended to this path by plain concatenation, so any separator must
        /// be part of localhostRegKey.
        /// </summary>
        private const string REGKEY_SOFTWARE_FUNK_PROXYV4_HKCU = "Software\\Proxy Networks, Inc.\\Proxy v10";  // If/when this cahnges, all sub-components must know this.

        /// <summary>
        /// The process id makes the value name unique per instance. For example, localhostRegName
        /// "Agent" with pid 4120 gives "AgentURL-4120".
        /// </summary>
        private string processKeyName
        {
            get
            {
                int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                return string.Format("{0}URL-{1}", localhostRegName, pid);
            }
        }

        /// <summary>
        /// This name holds no process id, so one value exists per localhostRegName, and a later
        /// debug instance overwrites an earlier one.
        /// </summary>
        private string debugKeyName
        {
            get
            {
                int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                return string.Format("{0}DebugPid", localhostRegName);
            }
        }

        public ApplicationState(string _appName, string _localhostRegName, string _localhostRegKey, ProxyComponentType cType)
        {
            appName = _appName;
            localhostRegName = _localhostRegName;
            localhostRegKey = _localhostRegKey;
            componentType = cType;
        }

        public void ParseCommandLineArguments(string[] args)
        {
            // Both flags are reset first, so a repeated call reflects only the latest arguments.
            debugMode = localhostMode = false;
            foreach (var arg in args)
            {
                // This is a case-insensitive substring test, so "--LocalHost" matches. Because of
                // the else-if, a single argument such as "localhost-debug" sets only
                // localhostMode.
                if (arg.Contains("localhost", StringComparison.CurrentCultureIgnoreCase))
                    localhostMode = true;
                else if (arg.Contains("debug", StringComparison.CurrentCultureIgnoreCase))
                    debugMode = true;
            }
        }

        public void ApplicationStartedHandler()
        {
            /////////////////////////////////////////////////////////
            // Write the listening URLs so the gateway, can find them.
            IServerAddressesFeature? serverAddressesFeature = webApplication!.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>();
            int thisProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
            Log.WriteInfo("WebApp ({0}) is listening on addresses: {1}", thisProcessId, string.Join(",", serverAddressesFeature?.Addresses));
            Console.WriteLine("WebApp ({0}) is listening on addresses: {1}"   , thisProcessId, string.Join(",", serverAddressesFeature?.Addresses));

            if (localhostMode)
            {
                // Extract port number from one of the URLs (assuming they all use the same port)
                var httpUrl = serverAddressesFeature?.Addresses.First(x => x.StartsWith("http://"));
                var httpUri = new Uri(httpUrl!);
                int port = httpUri.Port;

                // Store the run-time URL in the Windows Registry, so apps like DesktopAgent can find it
                RegistryKey processUrlKey = Registry.CurrentUser.CreateSubKey(REGKEY_SOFTWARE_FUNK_PROXYV4_HKCU + localhostRegKey);
                string url = string.Format("http://localhost:{0}", port);
                processUrlKey.SetValue(processKeyName, url);
                Log.WriteInfo("Port hint {0} written to Registry under HKCU with key {1} and name {2}", url, REGKEY_SOFTWARE_FUNK_PROXYV4_HKCU + localhostRegKey, processKeyName);

                if (debugMode)
                {
                    // Store the debugger process id in the Windows Registry, so other apps can find it to allow attaching to a running debug task.
                    processUrlKey.SetValue(debugKeyName, thisProcessId);
                }
                processUrlKey.Close();
            } // end if localhostMode
        }

        public void ApplicationStoppingHandler()
        {
            // The key is opened or created even when localhostMode is false. It is closed at the
            // end in either case.
            RegistryKey processUrlKey = Registry.CurrentUser.CreateSubKey(REGKEY_SOFTWARE_FUNK_PROXYV4_HKCU + localhostRegKey);

            // At process shutdown, let's clear the run-time URL in the Windows Registry
            if (localhostMode)
            {
                try
                {
                    // The false argument means a value that is already absent is not an error.
                    if (processKeyName != null)
                        processUrlKey.DeleteValue(processKeyName, false);
                    if (debugKeyName != null)
                        processUrlKey.DeleteValue(debugKeyName, false);
                }
                catch (Exception e) //ignore any errors when deleting
                {
                    Log.WriteError("ApplicationStoppingHandler reports exception cleaning registry:");
                    Log.WriteException(e);
                }
            }
            processUrlKey.Close();
        }

        public void InitializeWebApplication(WebApplication app)
        {
            webApplication = app;
            /////////////////////////////////////////////////////////////////
            // Configure Kestrel web ports if this is a localhost instance...
            if (localhostMode)
            {
                // Remove all existing URLs from the endpoints
                while (app.Urls.Count > 0)
                {
                    app.Urls.Remove(app.Urls.First());
                }
                // port 0 means dynamic assignment.
                app.Urls.Add("http://127.0.0.1:0" );
                app.Urls.Add("http://[::1]:0" );
            }
        } // end InitializeWebApplication()

        public void InitializeLogging(WebApplicationBuilder builder, Action<Proxy.Interface.Log.LogLevel, string>? logMessageHandler = null)
        {
            ILoggingBuilder bldr = builder.Logging;
            // Drops the default logging providers. Only Debug output, the file provider below, and
            // any handler passed in remain.
            bldr.ClearProviders();
            bldr.AddDebug();
            if (logMessageHandler != null)
            {
                // The handler reaches the file logger options only when one is supplied.
                builder.Services.Configure<ProxyFileILoggerConfiguration>(options =>
                {
                    options.LogMessageHandler = logMessageHandler;
                });
            }
            // TryAddEnumerable skips the registration if this provider type is already registered,
            // so a second call adds no duplicate.
            bldr.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, ProxyFileILoggerProvider>());
            // GetCallingAssembly names the assembly that called InitializeLogging, not this one.
            IPrxLog debugLogger = LogManager.InitializeDebugLogger(appName: this.appName, prefix:"WEB", Assembly.GetCallingAssembly(), useFileLogger: true, logMessageHandler: logMessageHandler);  // useFileLogger

            //////////////////////////////////////////////////////
            // Initialize the PlatformState class last, so that its startup can be modified with command line args.
            LogConfig logConfig = new()
            {
                logger = debugLogger,
                level = Proxy.Interface.Log.LogLevel.eInfo,
                flags = LogConfig.LogFlags.EnableProxyDefaultLogging,
            };
            Guid guid = Guid.NewGuid();
            Guid.TryParse(ProxyUtils.GetWorkstationId(), out guid);
            // Runs after logging is set up so that platform startup logs through the file-backed
            // debug logger. It passes the workstation id as a Guid.
            PlatformState.GlobalInit(new Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK.PrxPlatformInfoNETSDK(), logConfig, guid);
            Log.WriteInfo("ApplicationState::InitializeLogging complete");
        }

        /// <summary>
        /// Builds a generic host, lets registrationFcn add the app's services, adds the
        /// WindowsServiceMainThread hosted service, then blocks in host.Run until shutdown.
        /// Registering this instance as a singleton gives services the same state object.
        /// </summary>
        public void RunAsService(string[] args, string serviceName, Func<HostApplicationBuilder, IServiceCollection> registrationFcn)
        {
            programargs = args;
            HostApplicationBuilder builder = Host.CreateApplicationBuilder(args);

            if (WindowsServiceHelpers.IsWindowsService())
            {
                // The Windows service lifetime is registered only when the process was started by
                // the service control manager. Otherwise the default lifetime stays.
                builder.Services.AddSingleton<IHostLifetime, WindowsServiceLifetime>();
                builder.Services.Configure<WindowsServiceLifetimeOptions>(options =>
                {
                    options.ServiceName = serviceName;
                });
            }

            builder.Services.AddSingleton(typeof(ApplicationState), this);
            registrationFcn(builder);
            builder.Services.AddHostedService<WindowsServiceMainThread>();

            var host = builder.Build();

            if (WindowsServiceHelpers.IsWindowsService())
            {
                // Suppress duplicate start/stop messages in the event log. Also relevant if you need 
                // to trace any messages in servce startup and shutdown.
                if (host.Services.GetRequiredService<IHostLifetime>() is WindowsServiceLifetime winsvc)
                    winsvc.AutoLog = false;
            }
            host.Run();
        }
    } // end class ApplicationState
}
