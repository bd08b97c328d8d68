using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;

namespace AuthServer.Providers
{
    /// <summary>
    /// The OpenID Connect events of the external providers.
    /// </summary>
    public static class ProviderHelpers
    {
        /// <summary>
        /// The callback page finds the provider instance under the "scheme" item.
        /// </summary>
        public static Task OnTicketReceived(TicketReceivedContext context)
        {
            context.Properties!.Items["scheme"] = context.Scheme.Name;
            LogManager.PrxLog.WriteInfo("OnTicketReceived from {0} for {1}", context.Scheme.Name, context.Principal?.FindFirst("sub")?.Value);
            return Task.CompletedTask;
        }

        public static Task OnAuthenticationFailed(AuthenticationFailedContext context)
        {
            LogManager.PrxLog.WriteError("External sign-in with {0} failed:", context.Scheme.Name);
            LogManager.PrxLog.WriteException(context.Exception);
            context.HandleResponse();
            context.Response.Redirect(context.Request.PathBase + "/Error/Index?httpresult=401");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The provider calls back to the Authentication Manager's public address (the registered
        /// "Application Callback URI"), not the address this request came in on.
        /// </summary>
        public static Task OnRedirectToIdentityProvider(RedirectContext context)
        {
            string root = GlobalState.StartupConfiguration.IdentityManagerRoot;
            if (!string.IsNullOrEmpty(root))
            {
                context.ProtocolMessage.RedirectUri = root + "signin-" + context.Scheme.Name;
            }
            return Task.CompletedTask;
        }
    }
}
