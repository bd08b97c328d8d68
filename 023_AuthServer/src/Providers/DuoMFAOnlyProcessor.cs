/*
 * Runs Cisco Duo as a second factor through the DuoUniversal client. The constructor builds a
 * client bound to a redirect URI. BeginEndUserMFA stores a fresh state and the username in the
 * ASP.NET session and redirects to Duo. CompleteEndUserMFA then compares the returned state with
 * the session before exchanging the code, so the two calls must run in that order on the same
 * session. TestClientApplicationAccess checks settings, network reachability and Duo health,
 * returning empty text on success or an error message.
 */
using DuoUniversal;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace AuthServer.Providers {
	public class DuoMFAOnlyProcessor : BaseMFAOnlyProcessor {
		/// <summary>
		/// These session keys are shared by the begin and complete steps, and both are removed once
		/// a callback's state matches.
		/// </summary>
		internal const string STATE_SESSION_KEY = "_State";
		internal const string USERNAME_SESSION_KEY = "_Username";

		private DuoMFAProviderSettingsModel settings_;
		private readonly Client? _duoClient;

		/// <summary>
		/// All three credentials must be non-blank or this throws, so every constructed instance
		/// has a _duoClient.
		/// </summary>
		public DuoMFAOnlyProcessor(DuoMFAProviderSettingsModel settings, string redirectURI) {
			settings_ = settings;
			if(!string.IsNullOrWhiteSpace(settings_.DuoMFA_ClientId)
				&& !string.IsNullOrWhiteSpace(settings_.DuoMFA_Secret)
				&& !string.IsNullOrWhiteSpace(settings_.DuoMFA_APIhostname)) {

				_duoClient = new ClientBuilder(settings_.DuoMFA_ClientId, settings_.DuoMFA_Secret, settings_.DuoMFA_APIhostname, redirectURI)
					.Build();
			}
			else
				throw new ArgumentException("Cisco Duo MFA parameters are invalid (null or empty)");
		}

		public override async Task<string?> TestClientApplicationAccess() {
			string validationString = settings_.TestSettingsConfiguration();
			if (!string.IsNullOrEmpty(validationString)) {
				return validationString;
			}

			using var client = new HttpClient();

			// A plain GET to the API host root checks reachability before the authenticated health
			// check runs.
			string endpoint = settings_.EndUserSigninEndpoint();

			try {
				// The inner handlers report failures of the GET; the outer handler reports
				// exceptions thrown by the health check.
				try {
					var response = await client.GetAsync(endpoint);
					if (!response.IsSuccessStatusCode) {
						return $"Cannot access Cisco Duo service at %endpoint%. Please check firewalls and network connectivity.".Replace("%endpoint%", endpoint);
					}
				}
				catch (HttpRequestException hre) {
					return $"Cannot access Cisco Duo service at %endpoint%.  HttpRequestException error = %exception%. Please check firewalls and network connectivity.".Replace("%endpoint%", endpoint).Replace("%exception%", hre.Message);
				}
				catch (Exception otherexception) {
					string detail = otherexception.Message;
					if (otherexception.InnerException != null && !string.IsNullOrEmpty(otherexception.InnerException.Message))
						detail += " Inner exception: " + otherexception.InnerException.Message;

					return $"Cannot access Cisco Duo service at %endpoint%. Exception error = %exception%.".Replace("%endpoint%", endpoint).Replace("%exception%", detail);
				}

				bool healthSuccess = await _duoClient.DoHealthCheck();
				return healthSuccess ? string.Empty : "Cisco Duo service health check failed.  Please verify client information is correct, and that Duo service is reachable and operational.";
			}
			catch (Exception ex) {
				string detail = ex.Message;
				if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
					detail += " Inner exception: " + ex.InnerException.Message;

				return $"Cannot access Cisco Duo service at %endpoint%. Exception error = %exception%.".Replace("%endpoint%", endpoint).Replace("%exception%", detail);
			}
		}


		public override async Task<IActionResult> BeginEndUserMFA(ISession session, string username, object state) {
			var healthSuccess = await _duoClient.DoHealthCheck(true);
			// The state links this redirect to the later callback, and it is stored before
			// redirecting so CompleteEndUserMFA can compare it.
			var duoState = Client.GenerateState();
			session.SetString(STATE_SESSION_KEY, duoState);
			session.SetString(USERNAME_SESSION_KEY, username);

			var authUrl = _duoClient.GenerateAuthUri(username, duoState);
			var redirectResult = new RedirectResult(authUrl);

			return redirectResult;
		}

		/// <summary>
		/// Throws DuoException on blank inputs, on missing session values or on a state mismatch;
		/// otherwise returns the Duo result as indented JSON.
		/// </summary>
		public override async Task<string> CompleteEndUserMFA(ISession session, string username, object state, string mfastate, string code) {
			if (string.IsNullOrWhiteSpace(mfastate)) {
				throw new DuoException("Required state value was empty");
			}

			if (string.IsNullOrWhiteSpace(code)) {
				throw new DuoException("Required code value was empty");
			}

			var duoState = session.GetString(STATE_SESSION_KEY);
			var duoUsername = session.GetString(USERNAME_SESSION_KEY);

			if (string.IsNullOrEmpty(duoState) || string.IsNullOrEmpty(duoUsername)) {
				throw new DuoException("State or username were missing from your session");
			}

			if (!duoState.Equals(mfastate)) {
				throw new DuoException("Session state did not match the expected state");
			}

			// Both keys are cleared before the code exchange, so the same state cannot be accepted
			// a second time even if the exchange throws.
			session.Remove(STATE_SESSION_KEY);
			session.Remove(USERNAME_SESSION_KEY);

			// The username sent to Duo is the one BeginEndUserMFA stored in the session, not the
			// username argument.
			IdToken result = await _duoClient.ExchangeAuthorizationCodeFor2faResult(code, duoUsername);

			var opts = new JsonSerializerOptions { WriteIndented = true };
			var jsonstring = JsonSerializer.Serialize(result, opts);

			LogManager.PrxLog.WriteInfo("DuoMFA response = {0}", jsonstring);
			return jsonstring;
		}
	}
}
