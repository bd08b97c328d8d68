/*
 * Supplies three IEntraTraits variants: single-tenant workforce, government cloud and External ID.
 * They differ in sort order, provider id, UI text and sign-in host. Each builds its token
 * authority and end-user sign-in URLs from EntraID_Domain, and all three return the same Graph
 * endpoint.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features; // HttpContext, FeatureReference
using System;
using System.Linq;
using System.Security.Claims; // ClaimsIdentity and ClaimsTransformation
using System.Text.Encodings.Web;
using System.Text.Json;

namespace AuthServer.Providers {
	public class EntraIDProvider_SingleTenant : IEntraTraits {
		public CardSortOrderEnum SortOrder { get { return CardSortOrderEnum.EntraID; } }
		public string ProviderId { get { return "entraid"; } }
		public string UIName { get { return "Microsoft EntraID Single Tenant (Workforce) authentication"; } }

		public string UIDescription { get { return "EntraID support for accounts in this Workforce organizational directory only (single tenant)."; } }

		public string AppTokenAuthorityURL(EntraIDProviderSettingsModel model) {
			return $"https://login.microsoftonline.com/{model.EntraID_Domain.ToLower()}/v2.0/";
		}

		public string EndUserSigninEndpoint(EntraIDProviderSettingsModel model) {
			// An empty or null domain yields empty text instead of a URL with no tenant.
			if (!string.IsNullOrEmpty(model.EntraID_Domain)) {
				return $"https://login.microsoftonline.com/{model.EntraID_Domain.ToLower()}/v2.0/";
			}
			else
				return string.Empty;
		}
		public string MicrosoftGraphEndpoint(EntraIDProviderSettingsModel model) {
			return "https://graph.microsoft.com/";
		}
	}


	public class EntraIDProvider_GovtCloud : IEntraTraits {
		public CardSortOrderEnum SortOrder { get { return CardSortOrderEnum.EntraID_Govt; } }
		public string ProviderId { get { return "entraid-govt"; } }
		public string UIName { get { return "Microsoft EntraID Government Cloud authentication"; } }

		public string UIDescription { get { return "EntraID support for accounts in this organizational directory only (single tenant), in the Azure Government cloud."; } }

		public string AppTokenAuthorityURL(EntraIDProviderSettingsModel model) {
			// Same shape as the single-tenant URL, but on the login.microsoftonline.us host.
			return $"https://login.microsoftonline.us/{model.EntraID_Domain.ToLower()}/v2.0/";
		}

		public string EndUserSigninEndpoint(EntraIDProviderSettingsModel model) {
			if (!string.IsNullOrEmpty(model.EntraID_Domain)) {
				return $"https://login.microsoftonline.us/{model.EntraID_Domain.ToLower()}/v2.0/";
			}
			else
				return string.Empty;
		}
		public string MicrosoftGraphEndpoint(EntraIDProviderSettingsModel model) {
			return "https://graph.microsoft.com/";
		}
	}


	public class EntraIDProvider_ExternalID : IEntraTraits {
		public CardSortOrderEnum SortOrder { get { return CardSortOrderEnum.EntraID_CIAM; } }
		public string ProviderId { get { return "entraid-ciam"; } }
		public string UIName { get { return "Microsoft Entra External ID CIAM authentication"; } }

		public string UIDescription { get { return "EntraID support for External tenant using guest accounts from any organizational directory and personal Microsoft Accounts.  This provider is required by PROXY Pro MultiTenant mode."; } }

		public string AppTokenAuthorityURL(EntraIDProviderSettingsModel model) {
			// The token authority stays on login.microsoftonline.com; only end-user sign-in moves
			// to a ciamlogin.com host.
			return $"https://login.microsoftonline.com/{model.EntraID_Domain.ToLower()}/v2.0/";
		}

		public string EndUserSigninEndpoint(EntraIDProviderSettingsModel model) {
			// EndsWith here is case-sensitive and culture-sensitive, so only domains ending
			// exactly in lower-case .onmicrosoft.com get a URL, and others yield empty text.
			if (!string.IsNullOrEmpty(model.EntraID_Domain) && model.EntraID_Domain.EndsWith(".onmicrosoft.com")) {
				var prefix = model.EntraID_Domain.Split('.');
				return $"https://{prefix[0]}.ciamlogin.com/{model.EntraID_Domain}/v2.0/";
			}
			else
				return string.Empty;
		}
		public string MicrosoftGraphEndpoint(EntraIDProviderSettingsModel model) {
			return "https://graph.microsoft.com/";
		}
	}
}
