using System.Reflection;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Proxy.Log;

namespace WebApp.Infrastructure
{
    /// <summary>
    /// The Authentication Manager's OpenID Connect settings for a web app. The authority is the
    /// IdentityManagerRoot setting, the app is the client named after its program, and its secret
    /// is the Authentication Manager's component API key.
    /// </summary>
    public static class GetAuthMgrInfo
    {
        public static void GetOIDCforAuthMgr(OpenIdConnectOptions options)
        {
            options.Authority = AppConfiguration.GetPIMAuthority();
            options.ClientId = Assembly.GetEntryAssembly()?.GetName().Name;
            options.ClientSecret = AppConfiguration.GetPIMAPIKey();
            LogManager.PrxLog.WriteInfo("GetOIDCforAuthMgr: authority '{0}', client '{1}'", options.Authority, options.ClientId);
        }
    }
}
