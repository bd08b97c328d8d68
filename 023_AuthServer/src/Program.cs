using System.Security.Claims;
using AuthServer.CoreServices;
using AuthServer.Providers;
using Duende.IdentityServer;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Proxy;
using WebApp.Infrastructure;

namespace AuthServer
{
    /// <summary>
    /// Starts the Authentication Manager: as the Windows service ProxyAuthenticationService, or as a
    /// console program ("localhost": Kestrel on the loopback addresses, dynamic ports). The settings
    /// and keys come from the gateway database; without it the server starts with the defaults.
    /// </summary>
    public class Program
    {
        public const string cServiceName = "ProxyAuthenticationService";
        public const string cPathBase = "/auth";

        public static void Main(string[] args)
        {
            BuildWebApplication(args).Run();
        }

        public static WebApplication BuildWebApplication(string[] args)
        {
            LogManager.PrxLog.WriteInfo("Starting Authentication Manager");
            ApplicationState applicationState = new ApplicationState("AuthMgr", "AuthMgr", @"\PrxAuthMgr", ProxyComponentType.compTypeAuthMgr);
            applicationState.ParseCommandLineArguments(args);
            if (!AppConfiguration.IsFullyInitialized())
            {
                try
                {
                    AppConfiguration.InitializeAppConfigurationFromDb();
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError("Startup: the configuration can't be read from the database ({0}); starting with the defaults", ex.Message);
                }
            }
            GlobalState.StartupConfiguration = SettingsModel.InitializeSettingsFromDatabase() ?? SettingsModel.CreateDefault();

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ApplicationName = typeof(Program).Assembly.GetName().Name });
            builder.Host.UseWindowsService(options => options.ServiceName = cServiceName);
            builder.Services.AddRazorPages(options =>
            {
                options.RootDirectory = "/src/Pages";
                options.Conventions.AddPageRoute("/Home/Index", "");
            });
            builder.Services.AddControllers();
            builder.Services.AddDistributedMemoryCache();
            builder.Services.AddSession(options =>
            {
                options.IdleTimeout = TimeSpan.FromMinutes(20);
                options.Cookie.Name = ".AuthMgr.Session";
                options.Cookie.HttpOnly = true;
                options.Cookie.IsEssential = true;
            });

            builder.Services.AddIdentityServer(options =>
                {
                    options.UserInteraction.LoginUrl = "/Account/Login/Index";
                    options.UserInteraction.LogoutUrl = "/Account/Logout/Index";
                    options.UserInteraction.ErrorUrl = "/Error/Index";
                    // What the gateway's identity library reads from discovery: the operation mode of the
                    // directory interface (Models/LocalMachineDirectoryInterface) and the Windows provider's settings.
                    WindowsProviderSettingsModel windows = GlobalState.StartupConfiguration.Providers.GetProviderById("windows", true)?.GetProviderSettings() as WindowsProviderSettingsModel ?? new WindowsProviderSettingsModel();
                    options.Discovery.CustomEntries["PIMOperationMode"] = "domain";
                    options.Discovery.CustomEntries["PIMPreferUPNname"] = windows.PreferUPNname.ToString();
                    options.Discovery.CustomEntries["PIMRequireLDAPS"] = windows.RequireLDAPS.ToString();
                })
                .AddInMemoryIdentityResources(Config.IdentityResources)
                .AddInMemoryApiScopes(Config.ApiScopes)
                .AddInMemoryClients(Config.Clients)
                .AddProfileService<ProxyProfileService>();
            builder.Services.AddLocalApiAuthentication();
            builder.Services.PostConfigure<CookieAuthenticationOptions>(IdentityServerConstants.DefaultCookieAuthenticationScheme,
                options => options.Events.OnRedirectToAccessDenied = context => { context.Response.StatusCode = StatusCodes.Status403Forbidden; return Task.CompletedTask; });
            AuthenticationBuilder authBuilder = builder.Services.AddAuthentication();
            foreach (BaseProvider provider in GlobalState.StartupConfiguration.Providers.Where(p => p.GetProviderSettings().Enabled))
            {
                provider.AddAuthProviderToBuilder(authBuilder);
            }
            builder.Services.AddAuthorization(options =>
            {
                options.AddPolicy("AuthMgrFunctionality", policy => policy.RequireAuthenticatedUser());
                options.AddPolicy("AuthMgrSettingsAccessRight", policy => policy.RequireAuthenticatedUser().RequireAssertion(ctx => HasSettingsAccess(ctx.User)));
                options.AddPolicy("ProxyUserMgmtAPI", policy => policy.AddAuthenticationSchemes(IdentityServerConstants.LocalApi.AuthenticationScheme)
                    .RequireAuthenticatedUser().RequireClaim("scope", Config.ApiScopeName));
            });
            builder.Services.AddTransient(services => new ProxyLocalIdentityManager(
                GlobalState.StartupConfiguration.Providers.GetProviderById("windows", true)?.GetProviderSettings() as WindowsProviderSettingsModel));

            WebApplication app = builder.Build();
            applicationState.InitializeWebApplication(app);
            app.UsePathBase(cPathBase);
            app.UseStaticFiles();
            app.UseRouting();
            app.UseSession();
            app.UseIdentityServer();
            app.UseAuthorization();
            app.MapRazorPages();
            app.MapControllers();
            app.Lifetime.ApplicationStarted.Register(applicationState.ApplicationStartedHandler);
            return app;
        }

        /// <summary>
        /// The provider settings are open to the system and server administrators, and to the
        /// administrative users whose gateway permission grants settings access.
        /// </summary>
        private static bool HasSettingsAccess(ClaimsPrincipal user)
        {
            int.TryParse(user.FindFirst(Config.claimTypesProxyUserCategory)?.Value, out int category);
            int.TryParse(user.FindFirst(Config.claimTypesProxyTokenID)?.Value, out int tokenId);
            ProxyUserCategory userCategory = (ProxyUserCategory)category;
            if (userCategory == ProxyUserCategory.SysAdministrator || userCategory == ProxyUserCategory.ServerAdministrator)
            {
                return true;
            }
            try
            {
                return GlobalState.theDatabase.GetSettingsMaxAccess(userCategory, tokenId) > 0;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("HasSettingsAccess: the permission can't be read ({0})", ex.Message);
                return false;
            }
        }
    }
}
