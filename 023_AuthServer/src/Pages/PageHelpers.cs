using System.Diagnostics.Metrics;
using Duende.IdentityServer.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AuthServer.Pages
{
    public static class Extensions
    {
        /// <summary>
        /// A client whose redirect address is not a web address (a custom scheme) runs natively.
        /// </summary>
        public static bool IsNativeClient(this AuthorizationRequest context)
        {
            return context.RedirectUri != null && !context.RedirectUri.StartsWith("https", StringComparison.Ordinal) && !context.RedirectUri.StartsWith("http", StringComparison.Ordinal);
        }

        /// <summary>
        /// The page that shows a moment's wait and then goes on to the local address.
        /// </summary>
        public static IActionResult LoadingPage(this PageModel page, string redirectUri)
        {
            return page.RedirectToPage("/Redirect/Index", new { redirectUri });
        }
    }

    public static class Telemetry
    {
        public static class Metrics
        {
            private static readonly Meter meter = new Meter("AuthServer");
            private static readonly Counter<long> userLogins = meter.CreateCounter<long>("user_login");

            public static void UserLogin(string? clientId, string provider)
            {
                userLogins.Add(1, new KeyValuePair<string, object?>("client", clientId), new KeyValuePair<string, object?>("idp", provider));
            }
        }
    }

    public static class Log
    {
        public static void ExternalClaims(ILogger logger, IEnumerable<string> claims)
        {
            logger.LogDebug(new EventId(EventIds.ExternalClaims), "External claims: {claims}", string.Join(", ", claims));
        }
    }

    /// <summary>
    /// Named by the settings page's usings; none of its members is called.
    /// </summary>
    public static class LogoutMessage
    {
    }
}
