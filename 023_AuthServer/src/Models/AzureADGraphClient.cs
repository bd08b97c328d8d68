using Duende.IdentityServer.Events;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using Proxy.Identity.Log;
using Proxy.Identity.PIMInterfaceLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace AuthServer.Models
{
    public class AzureADGraphClient
    {
        public string GetAccountAuthorities()
        {
            var settings = GlobalState.StartupConfiguration;
            // Without Azure AD enabled and a configured domain there is no cloud authority to
            // offer, so callers get an empty string rather than the UI name.
            if (!settings.UseAzureADAuthentication || settings.AzureAD_azureDomain.Length == 0)
            {
                return "";
            }
            return settings.AzureAD_AuthorityUIName;
        }

        /// <summary>
        /// Graph OData filters delimit strings with single quotes, so O'Brien becomes O''Brien;
        /// without this an apostrophe would end the literal and break the filter.
        /// </summary>
        private static string EncodeForMicrosoftGraph(string parm)
        {
            // double up the single quotes to make them a literal in the search string
            return parm.Replace("'", "''");
        }

        //Use the Microsoft Graph to read the Groups or Users in a directory

        //To create a customized search in this scenario, we use a class called ProxyTokenProvider,
        //which is derived from the interface IAccessTokenProvider, which is used to build up a GraphServiceClient
        //with that custom provider

        // flags is a combination of users = 1, groups = 2 
        // size is the limit on the number of results return from each query.
        public async Task<IPIMAccountCollection?> SearchForAccountsAsync(string Authority, string SearchTextParameter, PIMSearchFlags Flags, int SizeLimit)
        {
            // The escaped text is what goes into both filters below; the raw parameter is kept
            // only for logging.
            var SearchText = EncodeForMicrosoftGraph(SearchTextParameter);  // hack to fix apostrophe...
            
            LogManager.PrxLog.WriteInfo("SearchForAccounts Authority({0}), SearchText({1}) encoded=({3}), Flags({2})",Authority, SearchTextParameter, Flags.ToString(), SearchText);

            var settings = GlobalState.StartupConfiguration;
            // A null return, unlike an empty collection, tells the caller this authority is not
            // the cloud one and the local directory should be searched instead. The authority
            // match ignores case.
            if (!settings.UseAzureADAuthentication || !String.Equals(Authority, settings.AzureAD_AuthorityUIName, StringComparison.OrdinalIgnoreCase))
            {
                LogManager.PrxLog.WriteInfo("SearchForAccounts authority '{1}' does not match Azure domain '{0}', will try local",settings.AzureAD_azureDomain,Authority);
                return null;
            }

            // Even if no query is done, create the GraphServiceClient to see that the configuration is valid
            GraphServiceClient graphServiceClient;
            // A failure building the client is reported as null, the same as a non-cloud
            // authority, so configuration errors also fall through to the caller's local path.
            try
            {
                var scopes = new string[] { $"{CoreServices.AzureCloudEndpoints.MicrosoftGraphEndpoint}.default" };

                BaseBearerTokenAuthenticationProvider authProvider = new BaseBearerTokenAuthenticationProvider(new ProxyTokenProvider());
                graphServiceClient = new GraphServiceClient(authProvider, $"{CoreServices.AzureCloudEndpoints.MicrosoftGraphEndpoint}v1.0");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("SearchForAccountsAsync({0}, '{1}', flags={2}, size={3}) failed to create GraphServiceClient:", Authority, SearchText, Flags, SizeLimit);
                LogManager.PrxLog.WriteException(ex);
                return null;
            }

            // Groups and users go into one collection, groups first. Each part's errors are caught
            // on their own, so a failed group query still lets the user query run and returns
            // partial results.
            PIMAccountCollection results = new PIMAccountCollection();

            // Flags is a bit set, so groups and users may both be requested in one call.
            if (((int)Flags & (int)PIMSearchFlags.groups) != 0)  // do we need to search for groups
            {
                int nnResults = 0;
                LogManager.PrxLog.WriteInfo("SearchForAccounts querying groups...");
                try
                {
                    var groups = await graphServiceClient.Groups
                        .GetAsync((requestConfiguration) =>
                        {
                            requestConfiguration.QueryParameters.Select = new[] { "id", "displayName", "description", "securityEnabled" };
                            // The server-side filter already limits results to security groups
                            // whose display name starts with the escaped text.
                            requestConfiguration.QueryParameters.Filter = $"securityEnabled eq true and startswith(displayName, '{SearchText}')";
                        });

                    // Only the first page of the response is read: setting groups to null after
                    // one pass ends the loop. SizeLimit is checked only before that pass, so a
                    // page is added in full even when it holds more than SizeLimit entries. A
                    // SizeLimit of zero or less skips the results.
                    while (nnResults < SizeLimit && groups?.Value != null)
                    {
                        foreach (Microsoft.Graph.Models.Group group in groups.Value)
                        {
                            // This repeats the server filter on the client, and a missing
                            // SecurityEnabled value counts as false.
                            if (group.SecurityEnabled.GetValueOrDefault())  // is this an AD group
                            {
                                // The final true argument is passed for every group and user found
                                // here.
                                results.Add(new PIMAccount(group.DisplayName, Authority, group.Description, null, group.Id,true));
                                LogManager.PrxLog.WriteDebug("Group {0} = {1}", group.Id, group.DisplayName);
                                nnResults++;
                            }
                        }
                        // Clears the page so the while loop runs at most once.
                        groups = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError("SearchForAccounts({0}, '{1}', flags={2}, size={3}) failed to enuerate groups:", Authority, SearchText, Flags, SizeLimit);
                    LogManager.PrxLog.WriteException(ex);
                }
            }

            if (((int)Flags & (int)PIMSearchFlags.users) != 0)  // do we need to search for users
            {
                // Counting starts again here, so SizeLimit applies to users and groups separately
                // and the total can reach twice the limit.
                int nnResults = 0;
                LogManager.PrxLog.WriteInfo("SearchForAccounts querying users...");
                try
                {
                    var users = await graphServiceClient.Users
                        .GetAsync((requestConfiguration) =>
                        {
                            requestConfiguration.QueryParameters.Select = new[] { "id", "userPrincipalName", "displayName", "mail", "accountEnabled" };
                            // One escaped text is matched as a prefix against display name,
                            // principal name, given name and surname; only enabled accounts
                            // qualify.
                            requestConfiguration.QueryParameters.Filter = $"accountEnabled eq true and (startswith(displayName,'{SearchText}') or startswith(userPrincipalName,'{SearchText}') or startswith(givenName,'{SearchText}') or startswith(surname,'{SearchText}'))";
                        });

                    // As with groups, only the first page is used and the limit is tested before
                    // adding it.
                    while (nnResults < SizeLimit && users?.Value != null)
                    {
                        foreach (Microsoft.Graph.Models.User user in users.Value)
                        {
                            // A missing AccountEnabled value is treated as disabled.
                            if (user.AccountEnabled.GetValueOrDefault())
                            {
                                // For users the principal name is the account name and the display
                                // name fills the description slot.
                                results.Add(new PIMAccount(user.UserPrincipalName, Authority, user.DisplayName, user.Mail, user.Id, true));
                                LogManager.PrxLog.WriteDebug("User {0} = {1}", user.Id, user.UserPrincipalName);
                                nnResults++;
                            }
                        }
                        // Ends the loop after one page.
                        users = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError("SearchForAccounts({0}, '{1}', flags={2}, size={3}) failed to enumerate users:", Authority, SearchText, Flags, SizeLimit);
                    LogManager.PrxLog.WriteException(ex);
                }
            }

            LogManager.PrxLog.WriteInfo("SearchForAccounts returning {0} results", results.Count.ToString());
            return results;
        }

        /// <summary>
        /// Keeps one confidential client application per process, rebuilt only when tenant, client
        /// id or secret changes, so a configuration change takes effect on the next token request
        /// without a restart.
        /// </summary>
        public class ProxyTokenProviderFactory
        {
            private static object _lock = new Object();
            private static IConfidentialClientApplication _confidentialClientApplication = null;
            private static string _lastTenantID = "";
            private static string _lastClientID = "";
            private static string _lastKey = "";

            //create an Azure AD App Registration request that is doing a client credentials flow.  That is, 
            //an automated API request that doesn't require a user to log in 
            //Note:  this requires that the Azure AD App must have been granted adminstrative permissions to the specific
            //graph resource call made
            public static IConfidentialClientApplication GetProxyTokenBuilder()
            {
                // Settings are read on every call so that changes are noticed; the lowercasing
                // below makes a case-only change not count as a change.
                var settings = GlobalState.StartupConfiguration;
                // create a case-insensitive compare for tenantID
                var tenantId = settings.AzureAD_azureDomain.ToLower();
                // create a case-insensitive compare for clientID
                var clientId = settings.AzureAD_ClientId.ToLower();

                var key = settings.AzureAD_AppKey;

                // The lock stops two threads from building clients at the same time and keeps the
                // cached client and its three keys matching.
                lock (_lock) 
                { 
                    // A changed secret forces a rebuild, so a rotated key is used on the next
                    // request.
                    if (_confidentialClientApplication == null || _lastTenantID != tenantId || _lastClientID != clientId || _lastKey != key)
                    {
                        // The tenant goes into the authority path of the configured Azure AD
                        // endpoint, using the v2.0 endpoint.
                        var authority = $"{CoreServices.AzureCloudEndpoints.AzureADEndpoint}{tenantId}/v2.0";
                        _confidentialClientApplication = ConfidentialClientApplicationBuilder
                            .Create(clientId)
                            .WithAuthority(authority)
                            .WithClientSecret(key)
                            .Build();

                        _lastTenantID = tenantId;
                        _lastClientID = clientId;
                        _lastKey = key;
                    }
                }

                // Returned outside the lock; a later rebuild replaces the reference but leaves an
                // application already handed out unchanged.
                return _confidentialClientApplication;
            }

        }

        //This is a token provier that is a client credentials grant type request
        //that uses the ProxyTokenProviderFactory to create the Token Provider 
        public class ProxyTokenProvider : IAccessTokenProvider
        {
            /// <summary>
            /// Uses the client credentials grant with application permissions only, so no user
            /// context is involved, and the call blocks until MSAL returns a token.
            /// </summary>
            public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = default, CancellationToken cancellationToken = default)
            {
                IConfidentialClientApplication proxyTKBuilder = ProxyTokenProviderFactory.GetProxyTokenBuilder();
                var ucp = proxyTKBuilder.AcquireTokenForClient(new List<string>() { "https://graph.microsoft.com/.default" });

                var task = ucp.ExecuteAsync(cancellationToken);
                var result = task.Result;

                // A null result gives an empty token string instead of an exception.
                if (result != null)
                {
                    return Task.FromResult(result.AccessToken);
                }

                return Task.FromResult(string.Empty);
            }

            /// <summary>
            /// A validator built with null has no host list, so token requests are not restricted
            /// by host.
            /// </summary>
            private AllowedHostsValidator? _ahvalidator = new AllowedHostsValidator(null);
            public AllowedHostsValidator? AllowedHostsValidator => _ahvalidator;
        }
    }
}
