using System.Security.Claims;
using System.Text.Json.Serialization;
using AuthServer.CoreServices;
using Duende.IdentityServer.Models;
using Proxy;
using Proxy.Windows.Utilities;
using ProxySDKv10;
using WebApp.Infrastructure;

namespace AuthServer
{
    /// <summary>
    /// The process-wide state of the Authentication Manager: the settings it started with, its
    /// database, the bad-password throttle, the event log and the error shown while settings apply.
    /// </summary>
    public static class GlobalState
    {
        public static SettingsModel StartupConfiguration { get; set; } = null!;
        public static DatabaseAccessEx theDatabase { get; } = new DatabaseAccessEx();
        public static BadPasswordManager BadPasswordManager { get; } = new BadPasswordManager();
        public static EventLogger EventLogger { get; } = new EventLogger(Program.cServiceName);
        public static string GlobalErrorState { get; set; } = string.Empty;

        /// <summary>
        /// The client's address behind the trusted devices of the gateway's network settings.
        /// </summary>
        public static string EvaluateClientIpAddress(string xForwardedFor, string remoteAddr)
        {
            AppConfiguration.GetNetworkConfigStrings(out string networks, out string exceptions, out string trusted);
            return ProxyUtils.EvaluateClientIpAddress(xForwardedFor, remoteAddr, networks, exceptions, trusted);
        }

        /// <summary>
        /// Whether the address lies in the given local network list (the gateway's setting when
        /// empty) and not in its exceptions.
        /// </summary>
        public static bool IsIPAddressLocal(string localNetworkAddresses, string ipAddress)
        {
            AppConfiguration.GetNetworkConfigStrings(out string networks, out string exceptions, out string trusted);
            try
            {
                IProxyNetworkUtilities utilities = new ProxyNetworkUtilitiesClass();
                return utilities.EvaluateLocalNetworkAddressWithExceptions(ipAddress, string.IsNullOrEmpty(localNetworkAddresses) ? networks : localNetworkAddresses, exceptions) != 0;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("IsIPAddressLocal({0}) failed: {1}", ipAddress, ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// The claim types the Authentication Manager issues and reads, and the identity resources, API
    /// scopes and clients of its callers: the Terminal Client (code with PKCE) and the gateway's
    /// identity library (client credentials).
    /// </summary>
    public static class Config
    {
        public const string claimTypesAccountName = "accountName";
        public const string claimTypesPIMauthority = "PIMauthority";
        public const string claimTypesDisplayName = "displayName";
        public const string claimTypesEmailaddress = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress";
        public const string claimTypesGroups = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/groups";
        public const string claimTypesOIDCName = "name";
        public const string claimTypesOIDCEmail = "email";
        public const string claimTypesMicrosoftOID = "http://schemas.microsoft.com/identity/claims/objectidentifier";
        public const string claimTypesMicrosoftUPN = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn";
        public const string claimTypesMicrosoftUniqueName = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
        public const string claimTypesMicrosoftUserPrincipalName = "upn";
        public const string claimTypesMicrosoftPreferredUsername = "preferred_username";
        public const string claimTypesProxyUserCategory = "ProxyUserCategory";
        public const string claimTypesProxyTokenID = "ProxyTokenID";

        public const string TerminalClientId = "TerminalClient";
        public const string GatewayClientId = "GatewayServer";
        public const string ApiScopeName = "api.identity";

        public static IEnumerable<IdentityResource> IdentityResources =>
        [
            new IdentityResources.OpenId(),
            new IdentityResources.Profile(),
            new IdentityResources.Email(),
            new IdentityResource("proxyidentity", [claimTypesAccountName, claimTypesPIMauthority, claimTypesDisplayName, claimTypesEmailaddress,
                claimTypesGroups, claimTypesMicrosoftUniqueName, claimTypesProxyUserCategory, claimTypesProxyTokenID]),
        ];

        public static IEnumerable<ApiScope> ApiScopes => [new ApiScope(ApiScopeName, "Authentication Manager API")];

        /// <summary>
        /// The Terminal Client signs in with the Authentication Manager's component API key as its
        /// secret; its redirects are the registered applications' and those under the web console
        /// roots. The gateway's identity library uses the gateway's key.
        /// </summary>
        public static IEnumerable<Client> Clients
        {
            get
            {
                List<string> redirectURIs = new List<string>();
                List<string> postLogoutRedirectURIs = new List<string>();
                GlobalState.theDatabase.GetRegisteredApplicationURIs(ref redirectURIs, ref postLogoutRedirectURIs);
                foreach (string root in new[] { GlobalState.StartupConfiguration.WebConsoleRootInternal, GlobalState.StartupConfiguration.WebConsoleRootExternal })
                {
                    if (Uri.IsWellFormedUriString(root, UriKind.Absolute))
                    {
                        redirectURIs.Add(root + "app/Terminal/signin-oidc");
                        postLogoutRedirectURIs.Add(root + "app/Terminal/signout-callback-oidc");
                    }
                }
                return
                [
                    new Client
                    {
                        ClientId = TerminalClientId,
                        ClientSecrets = { new Secret(AppConfiguration.GetPIMAPIKey()) },
                        AllowedGrantTypes = GrantTypes.Code,
                        RequirePkce = true,
                        AllowOfflineAccess = true,
                        RedirectUris = redirectURIs.Distinct().ToList(),
                        PostLogoutRedirectUris = postLogoutRedirectURIs.Distinct().ToList(),
                        AllowedScopes = { "openid", "profile", "email", "proxyidentity", "offline_access" },
                    },
                    new Client
                    {
                        ClientId = GatewayClientId,
                        ClientSecrets = { new Secret(AppConfiguration.GetGatewayServerPIMAPIKey()) },
                        AllowedGrantTypes = GrantTypes.ClientCredentials,
                        AllowedScopes = { ApiScopeName },
                    },
                ];
            }
        }
    }

    /// <summary>
    /// A signed-in user of one provider, with the claims the session cookie carries.
    /// </summary>
    public class ApplicationUser
    {
        public string SubjectId { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string ProviderName { get; set; } = string.Empty;
        public string ProviderSubjectId { get; set; } = string.Empty;
        [JsonConverter(typeof(ClaimListJsonConverter))]
        public List<Claim> Claims { get; set; } = new List<Claim>();
    }

    public static class ProxyFilterGroupMemberships
    {
        /// <summary>
        /// Keeps the group ids that the database knows (imported accounts); when the database can't
        /// be asked the list goes on unfiltered.
        /// </summary>
        public static string FilterGroupMemberships(string groupList)
        {
            try
            {
                return GlobalState.theDatabase.PrxFilterExistingAccountIds(groupList);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("FilterGroupMemberships failed, groups are not filtered:");
                LogManager.PrxLog.WriteException(ex);
                return groupList;
            }
        }
    }
}
