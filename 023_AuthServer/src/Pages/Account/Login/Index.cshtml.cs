using System.Security.Claims;
using System.Text.Json;
using AuthServer.CoreServices;
using AuthServer.Providers;
using Duende.IdentityServer;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using DuoUniversal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AuthServer.Pages.Login
{
    /// <summary>
    /// The sign-in page: Windows credentials (checked by ProxyLocalIdentityManager, with the
    /// bad-password throttle), or a button per external provider; a second factor follows when an
    /// MFA provider protects the user's authority.
    /// </summary>
    [AllowAnonymous]
    public class Index : PageModel
    {
        internal const string LocalLoginStateKey = "LocalLoginIntermediateState";

        private readonly ProxyLocalIdentityManager _users;
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IEventService _events;

        public Index(ProxyLocalIdentityManager users, IIdentityServerInteractionService interaction, IEventService events)
        {
            _users = users;
            _interaction = interaction;
            _events = events;
        }

        [BindProperty]
        public string? Username { get; set; }
        [BindProperty]
        public string? Password { get; set; }
        [BindProperty(SupportsGet = true)]
        public string? ReturnUrl { get; set; }

        public string? ErrorMessage { get; set; }
        public bool EnableLocalLogin { get; set; }
        public List<BaseProviderSettingsModel> ExternalProviders { get; set; } = new List<BaseProviderSettingsModel>();

        public class LocalLoginIntermediateState
        {
            public ApplicationUser User { get; set; } = new ApplicationUser();
            public string? ReturnUrl { get; set; }
        }

        /// <summary>
        /// Sign-in from an external address is refused when ExternalLoginAllowed is off.
        /// </summary>
        private bool IsLoginAllowedFromHere()
        {
            if (GlobalState.StartupConfiguration.ExternalLoginAllowed)
            {
                return true;
            }
            string client = GlobalState.EvaluateClientIpAddress(Request.Headers["X-Forwarded-For"].FirstOrDefault() ?? "", HttpContext.Connection.RemoteIpAddress?.ToString() ?? "");
            return GlobalState.IsIPAddressLocal(string.Empty, client);
        }

        private IActionResult? BuildPage()
        {
            ExternalProviders = GlobalState.StartupConfiguration.Providers
                .Where(p => p.GetProviderSettings().Enabled && p.GetProviderSettings().Type == ProviderType.IdentityProviderExternal)
                .Select(p => p.GetProviderSettings()).ToList();
            EnableLocalLogin = GlobalState.StartupConfiguration.Providers.GetProviderById("windows", true) != null
                && !GlobalState.StartupConfiguration.RequireExternalLoginForWC;
            ErrorMessage ??= string.IsNullOrEmpty(GlobalState.GlobalErrorState) ? null : GlobalState.GlobalErrorState;
            if (!IsLoginAllowedFromHere())
            {
                ErrorMessage = "Login is not allowed from external addresses.";
                EnableLocalLogin = false;
                ExternalProviders.Clear();
            }
            else if (!EnableLocalLogin && ExternalProviders.Count == 1 && ErrorMessage == null)
            {
                return OnGetExternal(ExternalProviders[0].InstanceName);
            }
            return null;
        }

        public IActionResult OnGet()
        {
            ErrorMessage = HttpContext.Session.GetString("LoginError");
            HttpContext.Session.Remove("LoginError");
            return BuildPage() ?? Page();
        }

        public async Task<IActionResult> OnPost()
        {
            BuildPage();
            if (!EnableLocalLogin || !string.IsNullOrEmpty(GlobalState.GlobalErrorState))
            {
                ErrorMessage ??= "Windows account login is not available.";
                return Page();
            }
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                ErrorMessage = "Please enter a user name and password.";
                return Page();
            }
            ApplicationUser? user;
            try
            {
                user = await _users.ValidateCredentials(Username, Password);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("Login of {0} failed:", Username);
                LogManager.PrxLog.WriteException(ex);
                ErrorMessage = ex.Message;
                return Page();
            }
            if (user == null)
            {
                await _events.RaiseAsync(new UserLoginFailureEvent(Username, "invalid credentials"));
                ErrorMessage = "Invalid user name or password.";
                return Page();
            }

            string? authority = user.Claims.FirstOrDefault(c => c.Type == Config.claimTypesPIMauthority)?.Value;
            BaseProvider? mfaProvider = GlobalState.StartupConfiguration.Providers.GetProviderSecondaryMFA(authority, true);
            BaseMFAOnlyProcessor? processor = mfaProvider?.GetMFAOnlyProcessor(Url.PageLink("/Account/Login/Index", "MFAcallback")!);
            if (mfaProvider != null && processor != null)
            {
                LocalLoginIntermediateState state = new LocalLoginIntermediateState { User = user, ReturnUrl = ReturnUrl };
                HttpContext.Session.SetString("MFAprovider", mfaProvider.GetProviderSettings().InstanceName);
                HttpContext.Session.SetString(LocalLoginStateKey, JsonSerializer.Serialize(state));
                return await processor.BeginEndUserMFA(HttpContext.Session, user.Username, state);
            }
            return await CompleteLocalLogin(user, ReturnUrl);
        }

        /// <summary>
        /// Return from the second-factor provider; only a passed check signs the user in.
        /// </summary>
        public async Task<IActionResult> OnGetMFAcallback(string state, string code)
        {
            string? providerName = HttpContext.Session.GetString("MFAprovider");
            string? json = HttpContext.Session.GetString(LocalLoginStateKey);
            HttpContext.Session.Remove("MFAprovider");
            HttpContext.Session.Remove(LocalLoginStateKey);
            BaseProvider? provider = providerName == null ? null : GlobalState.StartupConfiguration.Providers.GetProviderByInstanceName(providerName, true);
            BaseMFAOnlyProcessor? processor = provider?.GetMFAOnlyProcessor(Url.PageLink("/Account/Login/Index", "MFAcallback")!);
            LocalLoginIntermediateState? pending = json == null ? null : JsonSerializer.Deserialize<LocalLoginIntermediateState>(json);
            if (processor != null && pending != null)
            {
                try
                {
                    await processor.CompleteEndUserMFA(HttpContext.Session, pending.User.Username, pending, state, code);
                    return await CompleteLocalLogin(pending.User, pending.ReturnUrl);
                }
                catch (DuoException ex)
                {
                    LogManager.PrxLog.WriteException(ex);
                }
            }
            HttpContext.Session.SetString("LoginError", "The second factor check did not succeed.");
            return RedirectToPage("/Account/Login/Index", new { ReturnUrl = pending?.ReturnUrl });
        }

        /// <summary>
        /// Starts the sign-in with an external provider instance; its callback page finishes it.
        /// </summary>
        public IActionResult OnGetExternal(string scheme)
        {
            AuthenticationProperties properties = new AuthenticationProperties { RedirectUri = Url.Page("/ExternalLogin/Callback") };
            properties.Items["scheme"] = scheme;
            properties.Items["returnUrl"] = Url.IsLocalUrl(ReturnUrl) ? ReturnUrl : "~/";
            return Challenge(properties, scheme);
        }

        private async Task<IActionResult> CompleteLocalLogin(ApplicationUser user, string? returnUrl)
        {
            IdentityServerUser isuser = new IdentityServerUser(user.SubjectId)
            {
                DisplayName = user.Claims.FirstOrDefault(c => c.Type == Config.claimTypesOIDCName)?.Value ?? user.Username,
                IdentityProvider = user.ProviderName,
                AdditionalClaims = user.Claims.Where(c => c.Type != "sub").ToList(),
            };
            await HttpContext.SignInAsync(isuser, new AuthenticationProperties());
            AuthorizationRequest? context = await _interaction.GetAuthorizationContextAsync(returnUrl);
            await _events.RaiseAsync(new UserLoginSuccessEvent(user.ProviderName, user.ProviderSubjectId, user.SubjectId, user.Username, true, context?.Client.ClientId));
            Telemetry.Metrics.UserLogin(context?.Client.ClientId, user.ProviderName);
            return Url.IsLocalUrl(returnUrl) ? LocalRedirect(returnUrl) : LocalRedirect("~/");
        }
    }
}
