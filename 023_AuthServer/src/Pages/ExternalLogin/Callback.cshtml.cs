/*
 * Finishes sign-in after an external identity provider returns, turning the temporary external
 * cookie into a local IdentityServer session. OnGet identifies the external user and provider,
 * gathers group memberships, and finds or auto-provisions the local user. It then builds the local
 * claims through CaptureExternalLoginContext, which also decides from the database user category
 * whether access is allowed. When a secondary MFA provider applies to the user's authority, the
 * pending login is parked in session state and resumed by OnGetMFACallback after the MFA round
 * trip. Otherwise, or after MFA succeeds, CompleteExternalLogin issues the local cookie and
 * redirects to the return URL.
 */
using System.Security.Claims;
using System.Text.Json;
using DuoUniversal;
using Duende.IdentityServer;
using Duende.IdentityModel;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.WebUtilities;
using Proxy;
using AuthServer.Providers;

namespace AuthServer.Pages.ExternalLogin
{
    [AllowAnonymous]
    public class Callback : PageModel
    {
        private readonly ProxyLocalIdentityManager _userManager;
        private readonly IIdentityServerInteractionService _interaction;
        private readonly ILogger<Callback> _logger;
        private readonly IEventService _events;

        /// <summary>
        /// Asks the configured provider's directory service for the user's groups. Returns null
        /// when no provider has that instance name or the provider offers no directory service.
        /// </summary>
        private async Task<string?> GetUserGroups(string providerId, string userid)
        {
            BaseProvider? provider = GlobalState.StartupConfiguration.Providers.GetProviderByInstanceName(providerId, true);
            BaseProviderDirectory? directory = provider?.GetDirectoryServices();
            if (directory == null)
            {
                return null;
            }
            return await directory.GetUserGroups(userid);
        }

        public Callback(
            IIdentityServerInteractionService interaction,
            IEventService events,
            ILogger<Callback> logger,
            ProxyLocalIdentityManager users)
        {
            _userManager = users;
            _interaction = interaction;
            _logger = logger;
            _events = events;
        }

        /// <summary>
        /// Throws rather than redirecting when the external cookie does not authenticate, yields no
        /// principal, lacks a recognizable user id or has no scheme property.
        /// </summary>
        public async Task<IActionResult> OnGet()
        {
            // read external identity from the temporary cookie

            var result = await HttpContext.AuthenticateAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme);
            if (result?.Succeeded != true)
            {
                throw new InvalidOperationException($"External authentication error: {result?.Failure}");
            }

            var externalUser = result.Principal ?? throw new InvalidOperationException("External authentication produced a null Principal");

            // Claims are formatted only when debug logging is on, so the string work is skipped
            // otherwise.
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                var externalClaims = externalUser.Claims.Select(c => $"{c.Type}: {c.Value}");
                Log.ExternalClaims(_logger, externalClaims);
            }

            // lookup our user and external provider info
            // try to determine the unique id of the external user (issued by the provider)
            // the most common claim type for that are the sub claim and the NameIdentifier
            // depending on the external provider, some other claim type might be used

            var userIdClaim = externalUser.FindFirst(JwtClaimTypes.Subject) ??
                externalUser.FindFirst(Config.claimTypesMicrosoftOID) ??
                externalUser.FindFirst(Config.claimTypesMicrosoftUPN);
            // The lookup above tries sub, then the Microsoft object id, then the UPN, and takes
            // the first one present. When none exists, the claims are logged and the login fails.
            if (userIdClaim == null)
            {
                _logger.Log(LogLevel.Error, "Fatal error in ExternalLogin/Callhback: externalClaims does not have recognizable userID");
                var externalClaims = externalUser.Claims.Select(c => $"{c.Type}: {c.Value}");
                Log.ExternalClaims(_logger, externalClaims);
                throw new InvalidOperationException("externalClaims does not have recognizable userID");
            }

            string? providerId = null;
            // The scheme property names the provider instance; it is used to find the provider's
            // directory and the local user, and it is recorded as the identity provider. When it
            // is missing, the other properties are logged, leaving out the .Token. entries that
            // hold stored tokens.
            if (!result.Properties.Items.TryGetValue("scheme", out providerId) || String.IsNullOrEmpty(providerId))
            {
                _logger.Log(LogLevel.Error, "Fatal error in ExternalLogin/Callhback: null scheme in authentication properties");
                var authPropsDump = String.Join(", ", result.Properties.Items
                    .Where(c => !c.Key.StartsWith(".Token.", StringComparison.Ordinal))
                    .Select(c => $"{c.Key}: {c.Value}"));
                _logger.Log(LogLevel.Error, "result.Properties: {0}", authPropsDump);

                throw new InvalidOperationException("Null scheme in authentiation properties");
            }

            var providerUserId = userIdClaim.Value;
            LogManager.PrxLog.WriteInfo("ExternalLogin/Callback for Provider={0}, UserID={1}", providerId, providerUserId);

            // Joins every groups claim with commas, e.g. claims "a" and "b" give "a,b". With no
            // such claims the result is an empty string, which triggers the directory lookup
            // below.
            String? groupList = String.Join<string>(',', externalUser.FindAll("groups").Select(x => x.Value));

            if (String.IsNullOrEmpty(groupList))
            {
                // May still be null or empty when the provider has no directory service. Only a
                // non-empty directory result goes through the application filter; groups supplied
                // as claims are not filtered.
                groupList = await GetUserGroups(providerId, providerUserId);
                if (!String.IsNullOrEmpty(groupList))
                {
                    // Appplication-specific group filtering
                    groupList = ProxyFilterGroupMemberships.FilterGroupMemberships(groupList);
                }
            }

            // find external user
            var user = _userManager.FindByExternalProvider(providerId, providerUserId);
            // A user not yet known for this provider and id is created. Its claims are all the
            // external claims except the one used as the id, which is passed separately as
            // providerUserId.
            if (user == null)
            {
                // this might be where you might initiate a custom workflow for user registration
                // in this sample we don't show how that would be done, as our sample implementation
                // simply auto-provisions new external user

                var additionalClaims = externalUser.Claims.ToList();
                additionalClaims.Remove(userIdClaim);
                user = _userManager.AutoProvisionUser(providerId, providerUserId, additionalClaims);
            }

            // this allows us to collect any additonal claims or properties
            // for the specific prtotocols used and store them in the local auth cookie.
            // this is typically used to store data needed for signout from those protocols.
            var additionalLocalClaims = new List<Claim>();
            var localSignInProps = new AuthenticationProperties();
            // Fills additionalLocalClaims and localSignInProps in place. False means the database
            // placed the user in no category, so the user goes back to the login page with the
            // message in session instead of being signed in.
            var success = CaptureExternalLoginContext(result, providerUserId, groupList, additionalLocalClaims, localSignInProps);
            if (!success)
            {
                HttpContext.Session.SetString("LoginError", "Authentication successful, but access to the system is denied. Make sure your account or a group your account belongs to has been imported into the system.");
                return RedirectToPage("/Account/Login/Index", new { ReturnUrl = result.Properties.Items["returnUrl"] ?? "~/" });
            }

            // Bundles everything CompleteExternalLogin needs so it can be serialized to session if
            // MFA interrupts the flow.
            var intermediateState = new ExternalLoginIntermediateState()
            {
                User = user,
                IsNativeClient = false /*isNative*/,
                Provider = providerId,
                ProviderUserId = providerUserId,
                AdditionalLocalClaims = additionalLocalClaims,
                LocalSignInProps = localSignInProps,
                ReturnUrl = result.Properties.Items["returnUrl"] ?? "~/"
            };

            // The handler name routes the MFA provider's return to OnGetMFACallback. The same URL
            // is built there so both processors are created alike.
            var mfacallbackurl = Url.PageLink("/ExternalLogin/Callback", "MFAcallback");

            // The MFA provider is chosen by the authority computed from the local user's provider
            // name and username. When no provider matches, the authority stays null and is passed
            // to the MFA lookup as such.
            var provider = GlobalState.StartupConfiguration.Providers.GetProviderByInstanceName(intermediateState.User.ProviderName, true);
            var authority = provider != null ? provider.ComputeAuthorityFromUsername(intermediateState.User.Username) : null;
            var mfaProvider = GlobalState.StartupConfiguration.Providers.GetProviderSecondaryMFA(authority, true);
            var processor = mfaProvider?.GetMFAOnlyProcessor(mfacallbackurl);

            // MFA runs only when both an MFA provider and its processor exist. The provider's
            // instance name and the serialized state are stored first, so the callback, a separate
            // request, can rebuild them.
            if (mfaProvider != null && processor != null)
            {
                string intermediateStateJson = JsonSerializer.Serialize(intermediateState);
                HttpContext.Session.SetString("MFAprovider", mfaProvider.GetProviderSettings().InstanceName);
                HttpContext.Session.SetString("ExternalLoginIntermediateState", intermediateStateJson);

                return await processor.BeginEndUserMFA(HttpContext.Session, intermediateState.User.Username, intermediateState);
            }
            else
            {
                return await CompleteExternalLogin(intermediateState.User, intermediateState.IsNativeClient, intermediateState.Provider, intermediateState.ProviderUserId, intermediateState.AdditionalLocalClaims, intermediateState.LocalSignInProps, intermediateState.ReturnUrl);
            }
        }

        /// <summary>
        /// Resumes a login parked by OnGet. Without the MFAprovider session key, as when OnGet did
        /// not start MFA in this session, it redirects to the site root.
        /// </summary>
        public async Task<IActionResult> OnGetMFACallback(string state, string code)
        {
            string? providerName = HttpContext.Session.GetString("MFAprovider");

            if (String.IsNullOrEmpty(providerName))
            {
                return this.Redirect("~/");
            }

            var mfacallbackurl = Url.PageLink("/ExternalLogin/Callback", "MFAcallback");

            var provider = GlobalState.StartupConfiguration.Providers.GetProviderByInstanceName(providerName, true);
            var processor = provider?.GetMFAOnlyProcessor(mfacallbackurl);

            if (provider != null && processor != null)
            {
                string? intermediateStateJson = HttpContext.Session.GetString("ExternalLoginIntermediateState");
                // A missing state falls back to an empty JSON object rather than passing null to
                // the deserializer.
                var interstate = JsonSerializer.Deserialize<ExternalLoginIntermediateState>(intermediateStateJson ?? "{}");

                if (interstate != null)
                {
                    String? result = null;
                    try
                    {
                        // A DuoException is logged and leaves result null; any other exception
                        // propagates.
                        result = await processor.CompleteEndUserMFA(HttpContext.Session, interstate.User.Username, interstate, state, code);

                    }
                    catch (DuoException ex)
                    {
                        LogManager.PrxLog.WriteException(ex);
                    }

                    // Both keys are cleared whatever the MFA outcome, so a second callback finds
                    // no provider and goes to the root.
                    HttpContext.Session.Remove("MFAprovider");
                    HttpContext.Session.Remove("ExternalLoginIntermediateState");

                    // Only a non-null MFA result completes the login; otherwise control falls
                    // through to the root redirect.
                    if (result != null)
                    {
                        return await CompleteExternalLogin(interstate.User, interstate.IsNativeClient, interstate.Provider, interstate.ProviderUserId, interstate.AdditionalLocalClaims, interstate.LocalSignInProps, interstate.ReturnUrl);
                    }
                }
            }
            return this.Redirect("~/");
        }


        /// <summary>
        /// Signs in locally and sends the browser on. The local cookie is issued before the
        /// temporary external cookie is removed. The authorization context looked up from returnUrl
        /// supplies the client id for the success event and the login metric.
        /// </summary>
        public async Task<IActionResult> CompleteExternalLogin(ApplicationUser user, bool isNativeClient, string provider, string providerUserId, List<Claim> additionalLocalClaims, AuthenticationProperties localSignInProps, string returnUrl)
        {
            // issue authentication cookie for user
            var isuser = new IdentityServerUser(user.SubjectId)
            {
                DisplayName = user.Username,
                IdentityProvider = provider,
                AdditionalClaims = additionalLocalClaims
            };

            await HttpContext.SignInAsync(isuser, localSignInProps);

            // delete temporary cookie used during external authentication
            await HttpContext.SignOutAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme);

            // check if external login is in the context of an OIDC request
            var context = await _interaction.GetAuthorizationContextAsync(returnUrl);
            // context is null when returnUrl is not part of an authorization request, and the
            // client id passed on is then null.
            await _events.RaiseAsync(new UserLoginSuccessEvent(provider, providerUserId, user.SubjectId, user.Username, true, context?.Client.ClientId));

            Telemetry.Metrics.UserLogin(context?.Client.ClientId, provider);

            if (context?.IsNativeClient() == true)
            {
                // The client is native, so this change in how to
                // return the response is for better UX for the end user.
                return this.LoadingPage(returnUrl);
            }

            return this.Redirect(returnUrl);
        }

        /// <summary>
        /// Builds the local claim set and sign-in properties from the external result and returns
        /// whether the database grants a user category. localClaims and localSignInProps are
        /// changed in place, and because each check searches localClaims, claims added earlier are
        /// seen by later lookups.
        /// </summary>
        private static bool CaptureExternalLoginContext(AuthenticateResult externalResult, string providerUserId, string? groupList, List<Claim> localClaims, AuthenticationProperties localSignInProps)
        {
            // Throws ArgumentNullException for a null principal, which OnGet has already ruled
            // out.
            ArgumentNullException.ThrowIfNull(externalResult.Principal, "Principal");

            // The idp claim records the provider scheme, or a fixed placeholder when the
            // properties are null.
            localClaims.Add(new Claim(JwtClaimTypes.IdentityProvider, externalResult.Properties?.Items["scheme"] ?? "unknown identity provider"));

            var sid = externalResult.Principal.Claims.FirstOrDefault(x => x.Type == JwtClaimTypes.SessionId);
            if (sid != null)
            {
                localClaims.Add(new Claim(JwtClaimTypes.SessionId, sid.Value));
            }

            // The external id_token, when present, is carried into the local sign-in properties.
            var idToken = externalResult.Properties?.GetTokenValue("id_token");
            if (idToken != null)
            {
                localSignInProps.StoreTokens(new[] { new AuthenticationToken
                    {
                        Name = "id_token", Value = idToken
                    }
                });
            }

            // Make sure that the core claims are provided in the laims collection
            string[] claimTypes = { Config.claimTypesAccountName, Config.claimTypesPIMauthority, Config.claimTypesDisplayName, Config.claimTypesEmailaddress,
                                    Config.claimTypesMicrosoftUniqueName, Config.claimTypesOIDCName, "login_hint" };
            // Row i lists, in priority order, the external claim types that can supply
            // claimTypes[i]. Both arrays hold seven entries and must stay aligned, since the loop
            // pairs them by position.
            string[][] externalClaimsAlternatives = { [Config.claimTypesAccountName,
                                                        Config.claimTypesMicrosoftUPN,
                                                        Config.claimTypesMicrosoftUniqueName,
                                                        Config.claimTypesMicrosoftUserPrincipalName,
                                                        Config.claimTypesMicrosoftPreferredUsername,
                                                        Config.claimTypesOIDCName],
                                                      [Config.claimTypesPIMauthority],
                                                      [Config.claimTypesDisplayName,
                                                        Config.claimTypesOIDCName],
                                                      [Config.claimTypesEmailaddress,
                                                        Config.claimTypesOIDCEmail],
                                                      [Config.claimTypesAccountName,
                                                        Config.claimTypesMicrosoftUPN,
                                                        Config.claimTypesMicrosoftUniqueName,
                                                        Config.claimTypesMicrosoftUserPrincipalName,
                                                        Config.claimTypesMicrosoftPreferredUsername,
                                                        Config.claimTypesOIDCName],
                                                      [Config.claimTypesDisplayName,
                                                        Config.claimTypesOIDCName],
                                                      ["login_hint"]
            };

            // Example: if the account name is absent locally and the external principal has no
            // account-name claim but does have a Microsoft UPN claim, that UPN value is added
            // under the account-name type. Types already present locally are left as they are.
            var index = 0;
            foreach (string claimName in claimTypes)
            {
                var name = localClaims.FirstOrDefault(c => c.Type == claimName);
                if (name == null)
                {
                    // Alternatives are tried in row order and the first external claim found wins.
                    // When none exists, the type is not added.
                    foreach (string axam in externalClaimsAlternatives[index])
                    {
                        var called = externalResult.Principal.Claims.FirstOrDefault(x => x.Type == axam);
                        if (called != null)
                        {
                            localClaims.Add(new Claim(claimName, called.Value));
                            break;
                        }
                    }
                }
                index += 1;
            }

            // Guarantees a sub claim, falling back to providerUserId; the database lookup below
            // relies on it.
            if (localClaims.FirstOrDefault(c => c.Type == JwtClaimTypes.Subject) == null)
            {
                localClaims.Add(new Claim(JwtClaimTypes.Subject, providerUserId));
            }
            // When no authority claim was copied, the provider named by the scheme computes one
            // from an empty username. If that fails, the scheme name itself becomes the authority
            // and an error is logged. With no scheme, only the error is logged.
            var authority = localClaims.FirstOrDefault(c => c.Type == Config.claimTypesPIMauthority);
            if (authority == null)
            {
                var useAuthority = false;
                var name = externalResult.Properties?.Items["scheme"];
                if (!String.IsNullOrEmpty(name))
                {
                    var provider = GlobalState.StartupConfiguration.Providers.GetProviderByInstanceName(name, true);
                    if (provider != null)
                    {
                        String? computedauthority = provider.ComputeAuthorityFromUsername("");
                        if (!String.IsNullOrEmpty(computedauthority))
                        {
                            localClaims.Add(new Claim(Config.claimTypesPIMauthority, computedauthority));
                            useAuthority = true;
                        }
                    }
                }
                if (!useAuthority)
                {
                    if (!String.IsNullOrEmpty(name))
                    {
                        localClaims.Add(new Claim(Config.claimTypesPIMauthority, name));
                        LogManager.PrxLog.WriteError("UNKNOWN SCHEME -- authentication scheme is '{0}'", name);
                    }
                    else
                    {
                        LogManager.PrxLog.WriteError("UNKNOWN SCHEME -- authentication scheme is null or empty");

                    }
                }
            }

            // The groups claim is always added, as an empty string when no groups were found.
            localClaims.Add(new Claim(Config.claimTypesGroups, groupList ?? string.Empty));

            int IdentityID = -1;
            // The category is resolved from the subject, account name, email, display name, raw
            // group list and authority. Account name, email and display name may be null here.
            ProxyUserCategory cat = GlobalState.theDatabase.GetUserCategory(localClaims.FirstOrDefault(c => c.Type == JwtClaimTypes.Subject)!.Value,
                                                                            localClaims.FirstOrDefault(c => c.Type == Config.claimTypesAccountName)?.Value,
                                                                            localClaims.FirstOrDefault(c => c.Type == Config.claimTypesEmailaddress)?.Value,
                                                                            localClaims.FirstOrDefault(c => c.Type == Config.claimTypesDisplayName)?.Value,
                                                                            (groupList ?? string.Empty),
                                                                            localClaims.FirstOrDefault(c => c.Type == Config.claimTypesPIMauthority)!.Value,
                                                                            out IdentityID);

            // The category is stored as its underlying integer and the identity id as text, e.g. a
            // category whose value is 2 gives the claim "2".
            localClaims.Add(new Claim(Config.claimTypesProxyUserCategory, ((int)cat).ToString()));
            localClaims.Add(new Claim(Config.claimTypesProxyTokenID, IdentityID.ToString()));

            // ProxyUserCategory.None means denial, which makes OnGet send the user back to the
            // login page.
            return cat != ProxyUserCategory.None;
        }
    }
}
