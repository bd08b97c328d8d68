using Duende.IdentityServer;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AuthServer.Pages.Logout
{
    /// <summary>
    /// Asks before signing out; a user of an external provider may sign out of it too.
    /// </summary>
    public class Index : PageModel
    {
        private readonly IIdentityServerInteractionService _interaction;

        public Index(IIdentityServerInteractionService interaction)
        {
            _interaction = interaction;
        }

        [BindProperty]
        public string? LogoutId { get; set; }
        public string? ExternalIdPDisplayName { get; set; }
        public string? Username { get; set; }

        /// <summary>
        /// The external provider instance the user signed in with, if it is an external scheme.
        /// </summary>
        private string? ExternalScheme()
        {
            string? idp = User.FindFirst("idp")?.Value;
            var provider = idp == null ? null : GlobalState.StartupConfiguration.Providers.GetProviderByInstanceName(idp, false);
            return provider?.GetProviderSettings().Type == AuthServer.CoreServices.ProviderType.IdentityProviderExternal ? idp : null;
        }

        /// <summary>
        /// A user who is not signed in is sent straight on, as if the logout had been confirmed.
        /// </summary>
        public async Task<IActionResult> OnGet(string? logoutId)
        {
            LogoutId = logoutId;
            if (User.Identity?.IsAuthenticated != true)
            {
                LogoutRequest? context = await _interaction.GetLogoutContextAsync(logoutId);
                return LocalRedirect(context?.PostLogoutRedirectUri ?? Url.Content("~/"));
            }
            Username = User.FindFirst(Config.claimTypesAccountName)?.Value ?? User.FindFirst("name")?.Value;
            string? scheme = ExternalScheme();
            ExternalIdPDisplayName = scheme == null ? null : GlobalState.StartupConfiguration.Providers.GetProviderByInstanceName(scheme, false)?.GetProviderSettings().UIName;
            return Page();
        }

        public Task<IActionResult> OnPost() => Logout(LogoutAction.AuthMgrOnly);

        public Task<IActionResult> OnPostLogoutBoth() => Logout(LogoutAction.Both);

        private async Task<IActionResult> Logout(LogoutAction action)
        {
            LogoutRequest? context = await _interaction.GetLogoutContextAsync(LogoutId);
            string? scheme = ExternalScheme();
            await HttpContext.SignOutAsync(IdentityServerConstants.DefaultCookieAuthenticationScheme);
            string redirect = context?.PostLogoutRedirectUri ?? Url.Content("~/");
            LogManager.PrxLog.WriteInfo("Logout ({0}) of {1}", action, Username);
            if (action == LogoutAction.Both && scheme != null)
            {
                return SignOut(new AuthenticationProperties { RedirectUri = redirect }, scheme);
            }
            return LocalRedirect(redirect);
        }
    }
}
