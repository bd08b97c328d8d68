/*
 * Shared base for the EntraID providers. It passes the variant's sort order to BaseProvider and
 * returns the Microsoft sign-in hosts for the CSP connect-src list. When settings are enabled and
 * complete, it registers an OpenID Connect scheme named after the instance. Registration
 * exceptions are logged and raised as an event instead of escaping.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authentication.OpenIdConnect.Claims;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Security.Claims;

namespace AuthServer.Providers {
	public class EntraIDProviderBase : BaseProvider {
		public EntraIDProviderBase(EntraIDProviderSettingsModel settings, EntraIDProviderDirectory directory, CardSortOrderEnum sortOrder) : base(settings, directory, (int)sortOrder) { }

		public override BaseProviderUIState GetProviderUIState() {
			return new EntraIDProviderUIState((EntraIDProviderSettingsModel)_settings, (EntraIDProviderDirectory)_directory);
		}
		public override string GetThirdPartyProviderDNSnames() {
			// The hosts are space-separated, as a CSP source list expects.
			return "https://login.microsoftonline.com/ https://*.ciamlogin.com/";
		}

		public override void AddAuthProviderToBuilder(AuthenticationBuilder authBuilder) {
			EntraIDProviderSettingsModel aadsettings = (EntraIDProviderSettingsModel)this._settings;
			EntraIDProviderDirectory aaddirectory = (EntraIDProviderDirectory)this._directory;
			// Both this check and the field-length check below must pass; otherwise no scheme is
			// added and this instance offers no sign-in.
			if (aadsettings != null && aadsettings.IsEnabledAndValid && aaddirectory != null) {
				try {
					if (aadsettings.EntraID_ClientId?.Length > 0 && aadsettings.EntraID_ApplicationKey?.Length > 0 && aadsettings.EntraID_Domain?.Length > 0) {
						// Sign-in users with the Microsoft identity platform
						authBuilder.AddOpenIdConnect(aadsettings.InstanceName, aadsettings.EntraID_AuthorityUIName, options => {
							options.ClientId = aadsettings.EntraID_ClientId.ToLower();
							options.ClientSecret = aadsettings.EntraID_ApplicationKey;
							options.Authority = aadsettings.GetOpenIdConnectAuthority(aaddirectory);
							// Each instance gets its own callback path, e.g. InstanceName
							// entraid-1 gives /signin-entraid-1, so several instances do not
							// collide.
							options.CallbackPath = $"/signin-{aadsettings.InstanceName}";
							// The sub claim is copied into the Microsoft object-ID claim type,
							// while displayName and accountName map to the name and
							// preferred-username types.
							options.ClaimActions.Add(new UniqueJsonKeyClaimAction("sub", "http://www.w3.org/2001/XMLSchema#string", Config.claimTypesMicrosoftOID));
							options.ClaimActions.MapJsonKey(Config.claimTypesOIDCName, "displayName");
							options.ClaimActions.MapJsonKey(Config.claimTypesMicrosoftPreferredUsername, "accountName");

							// Sign-in results are written to the idsrv.external cookie scheme, the
							// value of the IdentityServer constant named beside it.
							options.SignInScheme = "idsrv.external"; // IdentityServerConstants.ExternalCookieAuthenticationScheme;
							options.UsePkce = true;

							options.Scope.Add("openid");
							options.Scope.Add("email");
							options.Scope.Add("profile");

							options.Events.OnTicketReceived = ProviderHelpers.OnTicketReceived;
							options.Events.OnAuthenticationFailed = ProviderHelpers.OnAuthenticationFailed;
							options.Events.OnRedirectToIdentityProvider = ProviderHelpers.OnRedirectToIdentityProvider;
						});
					}
				}
				catch (Exception ex) {
					LogManager.PrxLog.WriteException(ex);

					// HResult fills slot 3 and the message fills slot 11 of the event's insert
					// list; the other slots stay null.
					string?[] sEventInserts = { null, null, null, ex.HResult.ToString(), null, null, null, null, null, null, null, ex.Message };
					GlobalState.EventLogger.LogEvent(3255042652u, sEventInserts);
				}
			}
		}
	}
}
