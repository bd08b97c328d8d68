/*
 * Holds the Cisco Duo API hostname, client ID and secret, and validates them.
 * ComputeParametersFromSettings and UpdateSettingsFromParameters form the JSON round trip. Both
 * use default property names, so the JSON keys match the property names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace AuthServer.Providers {
	public class DuoMFAProviderSettingsModel : BaseProviderSettingsModel {

		private static readonly JsonSerializerOptions jsonopts = new() {
			AllowTrailingCommas = true,
			IgnoreReadOnlyProperties = true,	// do not serialize properties that have only a get, but no set
			WriteIndented = false
		};

		public DuoMFAProviderSettingsModel() { }

		protected override string ComputeParametersFromSettings() {
			return JsonSerializer.Serialize(this, typeof(DuoMFAProviderSettingsModel), jsonopts);
		}
		/// <summary>
		/// Only the three Duo fields and AuthoritiesList are copied from the JSON, and other
		/// properties keep their current values. Null input is ignored. Malformed JSON leaves the
		/// settings unchanged and is logged with its length rather than its text.
		/// </summary>
		protected override void UpdateSettingsFromParameters(string value) {
			if (value == null)
				return;
			try {
				DuoMFAProviderSettingsModel? deserialized = JsonSerializer.Deserialize<DuoMFAProviderSettingsModel>(value);
				if(deserialized != null) {
					DuoMFA_ClientId = deserialized.DuoMFA_ClientId;
					DuoMFA_Secret = deserialized.DuoMFA_Secret;
					DuoMFA_APIhostname = deserialized.DuoMFA_APIhostname;
					AuthoritiesList = deserialized.AuthoritiesList;
				}
			}
			catch (Exception ex) {
				LogManager.PrxLog.WriteError("DuoMFAProviderSettingsModel.UpdateSettingsFromParameters exception");
				LogManager.PrxLog.WriteError("trying to process JSON of length {0}", value.Length);
				LogManager.PrxLog.WriteException(ex);
			}
		}

        private string? _DuoMFA_ClientId;
        public string? DuoMFA_ClientId {
			get {
				return _DuoMFA_ClientId;
			}
			set {
                _DuoMFA_ClientId = value;
			}
		}

		private string? _DuoMFA_Secret;
		public string? DuoMFA_Secret {
			get {
				return _DuoMFA_Secret;
			}
			set {
				_DuoMFA_Secret = value;
			}
		}

		private string? _DuoMFA_APIhostname;
		public string? DuoMFA_APIhostname {
			get {
				return _DuoMFA_APIhostname;
			}
			set {
				_DuoMFA_APIhostname = value;
			}
		}

		public override bool IsEnabledAndValid {
			get {
				// A null property makes ?.Length yield null, and null > 0 is false, so any missing
				// value leaves the provider disabled.
				return Enabled && DuoMFA_ClientId?.Length > 0 && DuoMFA_Secret?.Length > 0 && DuoMFA_APIhostname?.Length > 0;
			}
		}

		/// <summary>
		/// Returns empty text when all three values are present, otherwise the error message.
		/// </summary>
		public override string? TestSettingsConfiguration() {
			if(string.IsNullOrEmpty(DuoMFA_ClientId) || string.IsNullOrEmpty(DuoMFA_Secret) || string.IsNullOrEmpty(DuoMFA_APIhostname)) {
				return "Cisco Duo MFA configruation requires non-blank API Hostname, Client ID, and Client Secret";
			}

			return string.Empty;
		}

		public string EndUserSigninEndpoint() {
			return $"https://{DuoMFA_APIhostname}/";
		}
	}
}
