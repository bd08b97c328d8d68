/*
 * Registers an Entra ID tenant as an OpenID Connect external login scheme. The provider casts its
 * base settings to the Entra ID settings model, and AddAuthProviderToBuilder adds a scheme only
 * when those settings are enabled and valid and the client id, application key and domain are all
 * non-empty. Sign-in results go to IdentityServer's external cookie, and received tickets pass
 * through a shared helper. Exceptions thrown while adding the scheme are logged and raised as an
 * event instead of propagating.
 */
using AuthServer.Models;
using Duende.IdentityServer;
using Duende.IdentityServer.Models;
using GrpcClientStructures;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OAuth;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authentication.OpenIdConnect.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using PIMIBroker;
using ProxyIdentityAgent;
using ProxyIPCNotification;
using ProxySharedModels;
using ProxyUtils;
using System;
using System.Net.NetworkInformation;
using System.Security.Claims;

namespace AuthServer.Providers
{
    /// <summary>
    /// Fixed base addresses for the Entra ID sign-in authority and the Graph API, each ending with
    /// a slash.
    /// </summary>
    public class AzureCloudEndpoints
    {
        public static string AzureADEndpoint
        {
            get { return "https://login.microsoftonline.com/"; }
        }

        public static string MicrosoftGraphEndpoint
        {
            get { return "https://graph.microsoft.com/"; }
        }
    }

    public class EntraIDProvider : BaseProvider
    {
        /// <summary>
        /// Passes the settings and directory to BaseProvider together with 40, which this class
        /// does not read itself.
        /// </summary>
        public EntraIDProvider(
            EntraIDProviderSettingsModel settings,
            EntraIDProviderDirectory directory) : base(settings, directory, 40)
        {
        }

        public override BaseProviderUIState GetProviderUIState()
        {
            // The cast throws InvalidCastException if _settings holds another settings type.
            return new EntraIDProviderUIState((EntraIDProviderSettingsModel)_settings);
        }

        public override void AddAuthProviderToBuilder(AuthenticationBuilder authBuilder)
        {
            var aadsettings = (EntraIDProviderSettingsModel)_settings;
            // A null _settings casts to null and is skipped here, but a wrong type throws at the
            // cast, outside the try.
            if (aadsettings != null && aadsettings.IsEnabledAndValid)
            {
                try
                {
                    // `?.Length > 0` is false for null and for empty, so a missing client id, key
                    // or domain skips registration without logging.
                    if (aadsettings.EntraID_ClientId?.Length > 0)
                    {
                        if (aadsettings.EntraID_ApplicationKey?.Length > 0)
                        {
                            if (aadsettings.EntraID_Domain?.Length > 0)
                            {
                                // The instance name is the scheme name, so each configured
                                // instance needs a distinct one.
                                authBuilder.AddOpenIdConnect(aadsettings.InstanceName, aadsettings.EntraID_AuthorityUIName, options =>
                                {
                                    // The client id is lowercased before use.
                                    options.ClientId = aadsettings.EntraID_ClientId.ToLower();
                                    options.ClientSecret = aadsettings.EntraID_ApplicationKey;
                                    options.Authority = aadsettings.EntraID_Authority;

                                    // A per-instance callback, e.g. instance "tenantA" gives
                                    // /signin-tenantA, keeps instances from sharing one path.
                                    options.CallbackPath = new PathString("/signin-" + aadsettings.InstanceName);

                                    // Copies "sub" into the Microsoft object-id claim type; the
                                    // unique action skips it when an equal claim already exists.
                                    options.ClaimActions.Add(
                                            new UniqueJsonKeyClaimAction(
                                                "sub",
                                                ClaimValueTypes.String, Config.claimTypesMicrosoftOID));

                                    // These claims appear only if the user data carries
                                    // displayName or accountName keys.
                                    options.ClaimActions.MapJsonKey(Config.claimTypesOIDCName, "displayName");
                                    options.ClaimActions.MapJsonKey(Config.claimTypesMicrosoftUniqueName, "accountName");


                                    // The login is stored in IdentityServer's external cookie
                                    // scheme, not the main session cookie.
                                    options.SignInScheme = IdentityServerConstants.ExternalCookieAuthenticationScheme;
                                    options.UsePkce = true;

                                    options.Scope.Add("openid");
                                    options.Scope.Add("email");
                                    options.Scope.Add("profile");

                                    // Every Entra ID instance shares the same ticket handler.
                                    options.Events.OnTicketReceived = ProviderHelpers.OnTicketReceived;
                                });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.PrxLog.WriteException(e);
                    // Only slot 3 (HResult) and slot 11 (message) are filled; the other slots stay
                    // null.
                    string[] eventArgs = new string[12];
                    eventArgs[3] = e.HResult.ToString();
                    eventArgs[11] = e.Message;
                    GlobalState.EventLogger.LogEvent(3255042652u, eventArgs);
                }
            }
        }
    }
}
