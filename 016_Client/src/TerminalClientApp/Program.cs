/*
 * Hosts the terminal client web application, either as a Windows service or in localhost mode.
 * Main moves the working directory to the install folder when running as a service. It then hands
 * ApplicationState.RunAsService a callback that registers a ProxyAspNetCoreService as the
 * ProxyAspNetCoreServiceBase singleton. Startup waits for AppConfiguration to load from the
 * database, except in localhost mode outside a service, then configures the server, sign-in and
 * middleware and starts the host. PerformPeriodicTasks compares the loaded configuration hash with
 * the database's latest and, on a change, asks an on-demand manager COM object to restart the
 * service. Failures are logged and reported as numbered system events through the shared
 * EventLogger.
 */
global using Proxy.PIMCoreDB;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authentication.Cookies;
using Duende.IdentityModel.Client;
using Microsoft.Extensions.Hosting;
using Proxy.Log;
using Proxy.Windows.Utilities;
using WebApp.Infrastructure;
using System.Reflection;
using Microsoft.Extensions.Hosting.WindowsServices;
using WebApp.Infrastructure.Models;
using Proxy.Interface.Log;

namespace TerminalClientApp
{

    /// <summary>
    /// Main instantiates this empty type only to locate the assembly that contains it, and from
    /// that the folder the program runs from.
    /// </summary>
    public class PlaceholderObject
    {
    }

    public class Program
    {
        /// <summary>
        /// Shared by Main and the ProxyAspNetCoreService that Main registers; it parses arguments,
        /// sets up logging and supplies the host lifecycle handlers. The constants it reads are
        /// compile-time values, so declaring it above them is harmless.
        /// </summary>
        public static ApplicationState _applicationState = new ApplicationState(cApplicationIdentifier, "TerminalClient", @"\PrxTerminal", Proxy.ProxyComponentType.TerminalClient);
        private static EventLogger _EventLogger = new EventLogger(cServiceName);

        public static string[] programargs = new string[0];

        public const string cApplicationIdentifier = "Terminal";

        /// <summary>
        /// Used as the cookie handler's SessionStore, so the auth cookie carries a key into this
        /// in-memory store instead of the whole ticket; tickets held here are lost when the process
        /// restarts.
        /// </summary>
        public static MemoryCacheTicketStore _ticketStore = new MemoryCacheTicketStore();

        /// <summary>
        /// Used both as the event log source and as the service name passed to RunAsService.
        /// </summary>
        public const string cServiceName = "ProxyTerminalClientService";

        public static EventLogger EventLogger
        {
            get
            {
                return _EventLogger;
            }
        }

        // Main: determines if we are running as a service, and if so establishes the correct 
        //       base directory and CWD so the program doesn't end up in system32!
        
        public static void Main(string[] args)
        {
            try
            {
                Proxy.Debug.Log.WriteInfo("Starting Terminal Client");
                if (WindowsServiceHelpers.IsWindowsService())
                {
                    PlaceholderObject po = new PlaceholderObject();
                    // Assembly.Location is the full path of the loaded file, so its directory is
                    // the folder the service should treat as its working directory.
                    Assembly asm = Assembly.GetAssembly(po.GetType());
                    string dir = Path.GetDirectoryName(asm.Location);
                    LogManager.PrxLog.WriteInfo("Location for CWD = {0}", dir);
                    Directory.SetCurrentDirectory(dir);
                }

                // The callback adds the service instance to the builder's collection and returns
                // that collection for RunAsService to continue with.
                _applicationState.RunAsService(args, cServiceName, builder => {
                    builder.Services.AddSingleton(typeof(ProxyAspNetCoreServiceBase), new ProxyAspNetCoreService(_applicationState));
                    return builder.Services;
                });
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteError("Program.Main caught exception:");
                LogManager.PrxLog.WriteException(e);
                // Only slot 3 (the HResult) and slot 11 (the message) are filled; every other
                // entry stays null.
                string[] eventStrings = new string[12];
                eventStrings[3] = e.HResult.ToString();
                eventStrings[11] = e.Message;
                EventLogger.LogEvent((uint)SystemEvents.TERMINAL_CLIENT_DIDNT_START, eventStrings);
            }
            // Reached both after RunAsService returns and after a startup failure has been logged,
            // so the stopping event is written in either case.
            LogManager.PrxLog.WriteInfo("Program.Main exiting");
            EventLogger.LogEvent((uint)SystemEvents.TERMINAL_CLIENT_STOPPING);
        }
    }

    // this object controls the application level initializations, such as handling the kestrel state transitions,
    // AppConfiguration, initialization, and dispatch to the registered application-level controllers
    public class ProxyAspNetCoreService : ProxyAspNetCoreServiceBase
    {
        private readonly ApplicationState _applicationState;

        public ProxyAspNetCoreService(ApplicationState astate)
        {
            _applicationState = astate;
        }

        /// <summary>
        /// Builds, configures and starts the web host. The order matters: logging first so later
        /// steps can log, arguments parsed before localhostMode is read, configuration loaded
        /// before the server is set up, and every service registered before builder.Build. Any
        /// exception not handled inside is logged as fatal and reported as
        /// TERMINAL_CLIENT_DIDNT_RUN.
        /// </summary>
        public override async Task Startup(string[] args, CancellationToken stoppingToken)
        {
            try
            {
                var builder = WebApplication.CreateBuilder(args);
                _applicationState.InitializeLogging(builder);
                LogManager.PrxLog.WriteInfo("ProxyAspNetCoreService::Startup has initialized logging");

                // Loop, if the program is to be started from a service, and the database is not yet attached!
                _applicationState.ParseCommandLineArguments(args);
                // The wait for the database is skipped only when localhostMode is set and the
                // process is not a Windows service; in every other case the loop below runs until
                // configuration is loaded.
                if (_applicationState.localhostMode == false || WindowsServiceHelpers.IsWindowsService())
                {

                    // Each pass tries to load configuration once. An SqlException is logged and
                    // reported as DATABASE_COMMS_FAILURE, and then the loop sleeps 15 seconds and
                    // retries. Other exception types are not caught here and go to the outer
                    // handler.
                    while (WebApp.Infrastructure.AppConfiguration.IsFullyInitialized() == false)
                    {
                        try
                        {
                            AppConfiguration.InitializeAppConfigurationFromDb();
                        }
                        catch (Microsoft.Data.SqlClient.SqlException aSqlExcep)
                        {
                            LogManager.PrxLog.WriteError("Startup error: unable to read configuration from SQL database");
                            LogManager.PrxLog.WriteError("Message: "+aSqlExcep.Message);
                            if (aSqlExcep.InnerException!=null)
                            {
                                LogManager.PrxLog.WriteError("Inner Message:"+aSqlExcep.InnerException.Message);
                            }
                            string[] eventStrings = new string[7];
                            eventStrings[3] = aSqlExcep.HResult.ToString();
                            eventStrings[6] = aSqlExcep.Message;
                            Program.EventLogger.LogEvent((uint)SystemEvents.DATABASE_COMMS_FAILURE, eventStrings);
                        }

                        if (WebApp.Infrastructure.AppConfiguration.IsFullyInitialized() == false)
                        {
                            LogManager.PrxLog.WriteInfo("Waiting to retry database operation...");
                            // If the token is cancelled during this wait, Task.Delay throws
                            // TaskCanceledException, which the outer catch handles; the check
                            // below covers a cancellation seen between waits.
                            await Task.Delay(15000, stoppingToken);
                        }

                        if (stoppingToken.IsCancellationRequested)
                        {
                            LogManager.PrxLog.WriteInfo("ProxyAspNetCoreService.Startup exiting due to cancellation request");
                            return;
                        }
                    }

                    // Reached only once the loop ends with configuration fully initialized.
                    Program.EventLogger.LogEvent((uint)SystemEvents.DATABASE_OPERATIONAL);
                }

                LogManager.PrxLog.WriteInfo("AppConfiguration.IsFullyInitialized() == {0}, initializing web server", WebApp.Infrastructure.AppConfiguration.IsFullyInitialized());

                // Localhost mode uses Kestrel. Otherwise the app runs on HTTP.sys with URL
                // prefixes taken from the registry.
                if (_applicationState.localhostMode)
                {
                    builder.WebHost.UseKestrelCore();                           
                }
                else
                {
                    // harvest registry url bindings
                    Microsoft.Win32.RegistryKey urlsKey = null;
                    // OpenSubKey returns null when the key is absent, and an exception while
                    // opening is swallowed; either way urlsKey stays null and the default binding
                    // below is used.
                    try
                    {
                        urlsKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Proxy Networks, Inc.\Proxy v10\Proxy Server Database\Bindings");
                    }
                    catch (Exception) { }

                    builder.WebHost.UseHttpSys(
                        options =>
                        {
                            // security config
                            options.AllowSynchronousIO = false;
                            // HTTP.sys does no Windows authentication and lets every request
                            // through; outside localhost mode, users are authenticated by the
                            // cookie and OIDC handlers registered below.
                            options.Authentication.Schemes = Microsoft.AspNetCore.Server.HttpSys.AuthenticationSchemes.None;
                            options.Authentication.AllowAnonymous = true;
                            options.MaxConnections = null; // no quota
                            options.MaxRequestBodySize = 30000000; // 30 MB

                            // add bindings
                            if (urlsKey != null)
                            {
                                string[] vals = urlsKey.GetValueNames();
                                foreach (string s in vals)
                                {
                                    options.UrlPrefixes.Add(string.Format("{0}app/{1}/", s, Program.cApplicationIdentifier));
                                }
                            }
                            else
                            {
                                // default for browser install and/or testing
                                options.UrlPrefixes.Add(string.Format("{0}app/{1}/", "https://+:443/", Program.cApplicationIdentifier));
                            }
                        }
                    );
                }

                builder.Services.AddRazorPages();
                builder.Services.AddControllers();

                // Sign-in, authorization and HSTS are registered only outside localhost mode; in
                // localhost mode the app runs without authentication.
                if (_applicationState.localhostMode == false)
                {
                    builder.Services.AddHttpClient();
                    // DiscoveryCache fetches and caches the OIDC discovery document from the PIM
                    // authority using clients from IHttpClientFactory. As a singleton, the cache
                    // is shared by all requests.
                    builder.Services.AddSingleton<IDiscoveryCache>(r =>
                    {
                        var factory = r.GetRequiredService<IHttpClientFactory>();
                        return new DiscoveryCache(AppConfiguration.GetPIMAuthority(), () => factory.CreateClient());
                    });

                    // Unauthenticated requests are challenged through OIDC, and after sign-in the
                    // identity is kept by the cookie scheme.
                    builder.Services.AddAuthentication(options =>
                    {
                        options.DefaultScheme = "Cookies";
                        options.DefaultChallengeScheme = "oidc";

                    })
                    .AddCookie("Cookies", options =>
                    {
                        options.Cookie.Name = "auth.Terminal";
                        options.Cookie.HttpOnly = true;
                        options.Cookie.SameSite = SameSiteMode.Lax;
                        options.SessionStore = Program._ticketStore;
                    })
                    .AddOpenIdConnect("oidc", options =>
                    {
                        // GetOIDCforAuthMgr fills in the remaining OIDC options; the assignments
                        // after it override whatever it set for response type, PKCE, scopes and
                        // claim handling.
                        GetAuthMgrInfo.GetOIDCforAuthMgr(options);
                        // Authorization code flow with PKCE. offline_access asks for a refresh
                        // token, and SaveTokens keeps the tokens inside the ticket held in the
                        // ticket store.
                        options.ResponseType = "code";
                        options.UsePkce = true;

                        options.GetClaimsFromUserInfoEndpoint = true;
                        options.SaveTokens = true;
                        // Keeps claim types exactly as the provider sends them instead of
                        // translating them into long URI forms.
                        options.MapInboundClaims = false;
                        options.DisableTelemetry = true;

                        options.Scope.Clear();
                        options.Scope.Add("openid");
                        options.Scope.Add("profile");
                        options.Scope.Add("email");
                        options.Scope.Add("proxyidentity");
                        options.Scope.Add("offline_access");
                        options.AccessDeniedPath = "/";

                        // mapping role claims from userinfo endpoint (all oid ids)
                        options.ClaimActions.Add(new Microsoft.AspNetCore.Authentication.OAuth.Claims.MapAllClaimsAction());
                    });
                    // Lock down the site!!  
                    builder.Services.AddAuthorization(options =>
                    {
                        // The fallback policy applies to endpoints that carry no authorization
                        // metadata of their own, and since it always fails they are denied. The
                        // terminal endpoint opts in below with RequireAuthorization, which uses
                        // the default authenticated-user policy instead.
                        options.FallbackPolicy = new Microsoft.AspNetCore.Authorization.AuthorizationPolicyBuilder().RequireAssertion(ctx => false).Build();
                    }
                    );
                    builder.Services.AddHsts(options =>
                    {
                        options.IncludeSubDomains = true;
                        // Browsers are told to use HTTPS for this host and its subdomains for one
                        // year.
                        options.MaxAge = TimeSpan.FromDays(365);
                    });
                }

                // Session data lives in an in-process memory cache, so it is not shared between
                // processes and is lost on restart; a session expires after 20 idle minutes.
                builder.Services.AddDistributedMemoryCache();
                builder.Services.AddSession(options =>
                {
                    options.IdleTimeout = TimeSpan.FromMinutes(20);
                    options.Cookie.Name = ".TerminalClient.Session";
                    options.Cookie.HttpOnly = true;
                    // IsEssential lets the session cookie be set even when cookie consent has not
                    // been given.
                    options.Cookie.IsEssential = true;
                });
                var app = builder.Build();
                
                // Handoff every major ASP.Net event to our state machine to handle
                _applicationState.InitializeWebApplication(app);

                Proxy.WebApps.ClientSDK.WebTM.TransportState.TransportInit();

                // Outside development, unhandled exceptions re-execute the pipeline at /Error.
                // HSTS headers are also added, except in localhost mode.
                if (app.Environment.IsDevelopment() == false)
                {
                    app.UseExceptionHandler("/Error");
                    // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                    if (_applicationState.localhostMode == false)
                    {
                        app.UseHsts();
                    }
                }

                if (_applicationState.localhostMode == false)
                {
                    app.UseHttpsRedirection();
                }

                app.UseStaticFiles();

                // Routing runs before authorization so the chosen endpoint's policy is known.
                // WebSockets and session are in place before any endpoint executes.
                app.UseRouting();
                app.UseAuthorization();
                // A keep-alive ping every 10 seconds keeps idle terminal sockets open.
                app.UseWebSockets(new WebSocketOptions
                {
                    KeepAliveInterval = TimeSpan.FromSeconds(10.0)
                });
                app.UseSession();

                // lock further js execution
                app.Use(async (context, next) =>
                {
                    context.Response.OnStarting(() =>
                    {
                        PopulateSecurityResponseHeaders(context);
                        // Returns an already-completed task, since the work is synchronous.
                        return Task.FromResult(0);
                    });

                    await next();
                });

                app.MapRazorPages();
                app.MapControllers();
                // The returned builder lets the terminal route be placed behind sign-in outside
                // localhost mode.
                IEndpointConventionBuilder terminal = TerminalSocket.Map(app);
                if (_applicationState.localhostMode == false)
                {
                    terminal.RequireAuthorization();
                }

                // The shared ApplicationState is notified when the host has started and when it
                // begins to stop.
                app.Lifetime.ApplicationStarted.Register(_applicationState.ApplicationStartedHandler);
                app.Lifetime.ApplicationStopping.Register(_applicationState.ApplicationStoppingHandler);

                Proxy.Debug.Log.WriteInfo("TerminalClient WebApp starting main loop");
                Program.EventLogger.LogEvent((uint)SystemEvents.TERMINAL_CLIENT_STARTING);
                // RunAsync starts the host and returns a task that completes when the host stops
                // or the token is cancelled; Startup does not await it.
                Task appTask = app.RunAsync(stoppingToken);
                // Runs only if the host task faults: it logs the base exception and reports
                // TERMINAL_CLIENT_DIDNT_RUN with the HResult in slot 3. The discard leaves the
                // continuation task itself unobserved.
                _ = appTask.ContinueWith(t =>
                {
                    Exception hostEx = t.Exception.GetBaseException();
                    LogManager.PrxLog.WriteError("TerminalClient WebApp host faulted:");
                    LogManager.PrxLog.WriteException(hostEx);
                    string[] hostEventStrings = new string[4];
                    hostEventStrings[3] = hostEx.HResult.ToString();
                    Program.EventLogger.LogEvent((uint)SystemEvents.TERMINAL_CLIENT_DIDNT_RUN, hostEventStrings);
                }, TaskContinuationOptions.OnlyOnFaulted);
                // Logs the host task's status at the moment Startup returns.
                Proxy.Debug.Log.WriteInfo("TerminalClient WebApp RunAsync returned Task.Status = {0}", appTask.Status);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("FATAL ERROR in top level: exception caught:");
                LogManager.PrxLog.WriteException(ex);
                // Only slot 3 is filled, with the HResult.
                string[] eventStrings = new string[4];
                eventStrings[3] = ex.HResult.ToString();
                Program.EventLogger.LogEvent((uint)SystemEvents.TERMINAL_CLIENT_DIDNT_RUN, eventStrings);
            }
        }

        /// <summary>
        /// Adds each security header only where the response does not already set it.
        /// Content-Security-Policy and Permissions-Policy are replaced when missing or empty, while
        /// the other three are tested only for the presence of the key, so an existing but empty
        /// Referrer-Policy is kept.
        /// </summary>
        public static void PopulateSecurityResponseHeaders(HttpContext context)
        {
            if (string.IsNullOrEmpty((string)context.Response.Headers["Content-Security-Policy"]))
            {
                context.Response.Headers["Content-Security-Policy"] = "frame-ancestors 'none'; object-src 'none'; script-src 'self' 'unsafe-inline'; style-src 'self' 'unsafe-inline'; img-src 'self' data:; media-src 'none'; base-uri 'self'; sandbox allow-forms allow-popups allow-same-origin allow-scripts;";
            }
            if (string.IsNullOrEmpty((string)context.Response.Headers["Permissions-Policy"]))
            {
                // disables all external apis
                context.Response.Headers["Permissions-Policy"] = "accelerometer=(), bluetooth=(), camera=(), geolocation=(), microphone=(), payment=()";
            }
            if (!context.Response.Headers.ContainsKey("Referrer-Policy"))
            {
                // never send referrer
                context.Response.Headers["Referrer-Policy"] = "no-referrer";
            }
            if (!context.Response.Headers.ContainsKey("X-Content-Type-Options"))
            {
                // block sniffing
                context.Response.Headers["X-Content-Type-Options"] = "nosniff";
            }
            if (!context.Response.Headers.ContainsKey("X-Frame-Options"))
            {
                // Forbids framing in every origin, matching the frame-ancestors rule in the policy
                // above.
                context.Response.Headers["X-Frame-Options"] = "DENY";
            }
        }

        /// <summary>
        /// Returns true only when the database reports a non-empty hash that differs from the one
        /// loaded into AppConfiguration. For example, loaded "A" and database "B" gives true. An
        /// empty or null hash, a match, or any exception gives false, so a failed database read
        /// here does not trigger a restart.
        /// </summary>
        private bool PerformDatabaseChangeCheck()
        {
            bool rv = false;

            try
            {
                string hash = AppConfiguration.theDatabase.GetLatestPIMConfigHash();
                if (string.IsNullOrEmpty(hash) == false && hash.Equals(WebApp.Infrastructure.AppConfiguration.GetPIMConfigHash()) == false)
                {
                    LogManager.PrxLog.WriteWarning("PerformDatabaseChangeCheck deteched HASH CHANGE! '{0}' -> '{1}'", WebApp.Infrastructure.AppConfiguration.GetPIMConfigHash(), hash);
                    rv = true;   // update!
                }
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("SiteController::PerformDatabaseChangeCheck caught exception:");
                LogManager.PrxLog.WriteException(e);
            }

            return rv;
        }


        /// <summary>
        /// When the configuration hash has changed, the service is restarted so that Startup loads
        /// configuration from the database again. The result of the restart request and the
        /// cancellation token are not used.
        /// </summary>
        public override void PerformPeriodicTasks(CancellationToken cancellationToken)
        {
            if (PerformDatabaseChangeCheck())
            {
                ProxyOnDemandManagerHelper.RecycleThisApplicationPool();
            }
        }
    }


    // Proxy On-Demand Manager stuff is below (may be used to recycle application pool, etc.)

    public class ProxyOnDemandManagerHelper
    {
        /// <summary>
        /// Holds the same value as Program.cServiceName, so the restart targets this program's own
        /// service.
        /// </summary>
        private static readonly string authMgrServiceName = "ProxyTerminalClientService";

        /// <summary>
        /// Asks the on-demand manager COM object to restart the named Windows service and returns
        /// its result. Any exception is logged and reported as TERMINAL_CLIENT_DIDNT_START, with
        /// the HResult in slot 3 and the message in slot 11, and the method then returns false.
        /// </summary>
        public static bool RecycleThisApplicationPool()
        {
            LogManager.PrxLog.WriteInfo("RecycleThisApplicationPool entered");
            
            try
            {
                // This object is 'borrowed' from COM/IIS 

                ProxyOnDemandMgrLib.IProxyOnDemandMgr pODM = new ProxyOnDemandMgrLib.ProxyOnDemandMgrClass();
                LogManager.PrxLog.WriteInfo("RecycleThisApplicationPool requesting restart of service='{0}'", authMgrServiceName);
                return pODM.RestartWindowsService(authMgrServiceName);
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                LogManager.PrxLog.WriteError("RecycleThisApplicationPool failed: COM exception is...");
                LogManager.PrxLog.WriteException(comEx);
                string[] eventStrings = new string[12];
                eventStrings[3] = comEx.HResult.ToString();
                eventStrings[11] = comEx.Message;
                Program.EventLogger.LogEvent((uint)SystemEvents.TERMINAL_CLIENT_DIDNT_START, eventStrings);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteError("RecycleThisApplicationPool failed: exception is...");
                LogManager.PrxLog.WriteException(e);
                string[] eventStrings = new string[12];
                eventStrings[3] = e.HResult.ToString();
                eventStrings[11] = e.Message;
                Program.EventLogger.LogEvent((uint)SystemEvents.TERMINAL_CLIENT_DIDNT_START, eventStrings);
            }

            return false;
        }
    }
}
