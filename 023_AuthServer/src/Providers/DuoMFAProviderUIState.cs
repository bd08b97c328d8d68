/*
 * Describes the Cisco Duo settings form. Each entry is keyed by the settings property name and
 * gives a label, a description, an input type, and getter/setter delegates that cast the base
 * model to DuoMFAProviderSettingsModel. Getters turn null into empty text, and the cloud endpoint
 * is derived from the hostname and shown read-only.
 */
using AuthServer.CoreServices;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace AuthServer.Providers {
	public class DuoMFAProviderUIState : BaseProviderUIState {

		/// <summary>
		/// Tells the compiler this constructor sets the required members, so callers need no object
		/// initializer.
		/// </summary>
		[SetsRequiredMembers]
		public  DuoMFAProviderUIState(DuoMFAProviderSettingsModel m) : base(m) { }

		public override Dictionary<string, UIDefinition> GetProviderSettingsUI() {
			// The AuthoritiesList setter splits on commas, trims entries and drops blanks, e.g. "
			// a, b,,c" becomes [a, b, c]. CloudEndpoints has no setter and is recomputed from
			// DuoMFA_APIhostname on every read.
			return new Dictionary<string, UIDefinition>() {
				{ "DuoMFA_APIhostname", new UIDefinition() {
					UIName = "Web App API hostname",
					UIDescription = "This is the DNS name to make API calls to",
					UISettingType = UIDataType.isDNSname,
					UIGetProp = m => ((DuoMFAProviderSettingsModel)m).DuoMFA_APIhostname ?? string.Empty,
					UIPutProp = (m, s) => { ((DuoMFAProviderSettingsModel)m).DuoMFA_APIhostname = s; },
					UIDisplayStyleValue = () => { return "style-emphasis"; },
				} },
				{ "DuoMFA_ClientId", new UIDefinition() {
					UIName = "Client ID",
					UIDescription = "This is the Client ID found in the Duo management portal.  Note well: string is case sensitive.",
					UISettingType = UIDataType.isString,
					UIGetProp = m => ((DuoMFAProviderSettingsModel)m).DuoMFA_ClientId ?? string.Empty,
					UIPutProp = (m,s) => { ((DuoMFAProviderSettingsModel)m).DuoMFA_ClientId = s; }
				} },
				{ "DuoMFA_Secret", new UIDefinition() {
					UIName = "Client Secret",
					UIDescription = "This is the application password found in the Duo management portal",
					UISettingType = UIDataType.isString,
					UIGetProp = m => ((DuoMFAProviderSettingsModel)m).DuoMFA_Secret ?? string.Empty,
					UIPutProp = (m,s) => { ((DuoMFAProviderSettingsModel)m).DuoMFA_Secret = s; }
				} },
				{ "AuthoritiesList", new UIDefinition() {
					UIName = "Protected Authorities",
					UIDescription = "This is a comma-delimited list of Authorities that this MFA provider protects",
					UISettingType = UIDataType.isMultiselect,
					UIGetProp = m => ((DuoMFAProviderSettingsModel)m).Authorities,
					UIPutProp = (m,s) => { ((DuoMFAProviderSettingsModel)m).AuthoritiesList = s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList(); }
				} },
				{ "CloudEndpoints", new UIDefinition() {
					UIName = "Duo Cloud Endpoint",
					UIDescription = "URL for accessing Duo service",
					UISettingType = UIDataType.isURI,
					UIGetProp = m => ((DuoMFAProviderSettingsModel)m).EndUserSigninEndpoint(),
					UIPutProp = null, // not user editable
				} },
			};
		}
	}
}
