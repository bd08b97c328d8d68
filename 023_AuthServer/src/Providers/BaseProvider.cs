/*
 * Common base for authentication and MFA providers. It holds a settings model and a directory
 * object, derives a card sort order from the instance name, and pre-loads cached data for enabled
 * providers. Subclasses supply UI state, CSP host names and authentication-builder registration,
 * and may supply an MFA-only processor. TestProviderConfiguration runs the directory (or settings)
 * check first and the MFA processor check second, and returns the first error text.
 */
using System.Text.RegularExpressions;

namespace AuthServer.Providers {
	public abstract class BaseProvider {
		protected readonly BaseProviderSettingsModel _settings;
		protected readonly BaseProviderDirectory _directory;

		public BaseProvider(BaseProviderSettingsModel settings, BaseProviderDirectory directory, int cardSortOrder) {
			_settings = settings;
			_directory = directory;
			CardSortOrder = cardSortOrder;

			// apply a CardSortOrder based on the last 3 digits of the instance name's instance value
			string pattern = @"^[^-]+-([0-9]+)$"; // match ".-000" where "." stands for a character in the instance tag, and 000 is the modifier number
			// The 150 ms timeout makes Match throw RegexMatchTimeoutException rather than run on.
			Regex regexObject = new(pattern, RegexOptions.None, TimeSpan.FromMilliseconds(150));
			Match res = regexObject.Match(_settings.InstanceName);
			if (res.Success) {
				CardSortOrder += Convert.ToInt32(res.Groups[1].Value);
			}

			if (_settings.IsEnabledAndValid) {
				_settings.RefreshCachedData(false); // pre-load cached access token
			}
		}
		public int CardSortOrder { get; init; }
		public BaseProviderDirectory GetDirectoryServices() {
			return _directory;
		}
		public IExtendedProviderDirectoryServices? GetExtendedDirectoryServices() {
			if (_directory is IExtendedProviderDirectoryServices)
				return _directory as IExtendedProviderDirectoryServices;
			else
				return null;
		}
		public BaseProviderSettingsModel GetProviderSettings() {
			return _settings;
		}
		public abstract BaseProviderUIState GetProviderUIState();
		public abstract string GetThirdPartyProviderDNSnames(); // indicate what Authority provider is required to make CSP ConnectSrc policy happy

		public virtual BaseMFAOnlyProcessor? GetMFAOnlyProcessor(string redirectURI) { return null; }
		public abstract void AddAuthProviderToBuilder(Microsoft.AspNetCore.Authentication.AuthenticationBuilder authBuilder);
		/// <summary>
		/// The username is not consulted here: the result is the sole configured authority when
		/// exactly one exists, and null for zero or several.
		/// </summary>
		public virtual string? ComputeAuthorityFromUsername(string username) {
			if (_settings.AuthoritiesList.Count == 0)
				return null;
			else if (_settings.AuthoritiesList.Count == 1)
				return _settings.AuthoritiesList[0];
			else
				return null;
		}

		/// <summary>
		/// Success is null or empty text. The MFA processor is checked only after the first check
		/// passes, and only when redirectURI is non-empty.
		/// </summary>
		public async Task<string?> TestProviderConfiguration(string redirectURI, bool bClearTokenCache = false) {
			string? configError = null;
			BaseProviderDirectory? directory = GetDirectoryServices();
			if (directory == null)
				configError = GetProviderSettings()?.TestSettingsConfiguration() ?? string.Empty;
			else {
				if (bClearTokenCache)
					directory.InvalidateTokenCache();
				// A null task from the directory is treated as success through an empty-string
				// result.
				configError = await (directory.TestClientApplicationAccess() ?? Task.FromResult(string.Empty));
			}

			if (string.IsNullOrEmpty(configError) && !string.IsNullOrEmpty(redirectURI)) {
				// For DuoMFAProvider this constructs a new processor whose constructor throws
				// ArgumentException when a Duo credential is blank, and that exception reaches the
				// caller.
				configError = await (GetMFAOnlyProcessor(redirectURI)?.TestClientApplicationAccess() ?? Task.FromResult(string.Empty));
			}

			return configError;
		}
	}
}
