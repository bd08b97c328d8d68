/*
 * Plugs Cisco Duo into the provider model as an MFA-only provider with base card sort order 1020.
 * It registers nothing with the authentication builder, needs no extra CSP hosts, and creates a
 * new DuoMFAOnlyProcessor on every call.
 */
using AuthServer.CoreServices;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AuthServer.Providers {
	public class DuoMFAProvider : BaseProvider {
		public DuoMFAProvider(DuoMFAProviderSettingsModel settings, BaseProviderDirectory directory) : base(settings, directory, 1020) { }
		public override string GetThirdPartyProviderDNSnames() { return string.Empty; }
		public override BaseMFAOnlyProcessor? GetMFAOnlyProcessor(string redirectURI) {
			// The cast holds because the constructor accepts only DuoMFAProviderSettingsModel.
			return new DuoMFAOnlyProcessor((DuoMFAProviderSettingsModel)_settings, redirectURI);
		}
		public override BaseProviderUIState GetProviderUIState() {
			return new DuoMFAProviderUIState((DuoMFAProviderSettingsModel)_settings);
		}
		public override void AddAuthProviderToBuilder(Microsoft.AspNetCore.Authentication.AuthenticationBuilder authBuilder) {
			// do nothing - we're not a true OpenID Connect provider
		}
	}
}
