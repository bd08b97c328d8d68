/*
 * Connects the auth server to one Entra ID tenant through Microsoft Graph, using app-only
 * client-credential tokens for the app registration described by the settings model. Every Graph
 * operation builds a GraphServiceClient whose tokens come from ProxyTokenProvider, which draws on
 * one process-wide confidential client application cached by ProxyTokenProviderFactory and rebuilt
 * when tenant, client id or secret change. Token failures are stored in memorizedTokenError_ so
 * the diagnostic methods can report them in place of the request failure that follows. On top of
 * this sit configuration checks, account lookup and search for sign-in, and the extended directory
 * services that list, create and delete security groups and users, invite guests and change group
 * membership, mostly after resolving names to object ids through LookupGroup and LookupUser.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Users.Item.MemberOf;
using Proxy.Identity.PIMInterfaceAbstract;
using AuthServer.Providers;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static AuthServer.LogManager;

namespace AuthServer.Providers
{
    /// <summary>
    /// Serves both the base provider contract (overrides for the token cache, access test, user
    /// groups, authorities and search) and the extended services region. Its instance state is the
    /// settings, the endpoint traits and the last token error.
    /// </summary>
    public class EntraIDProviderDirectory : BaseProviderDirectory, IExtendedProviderDirectoryServices
    {
        /////////////////////////////////////////////////////////////////////
        #region fields

        private const int ASYNC_WEBAPI_MAX_RETRY_COUNT = 6;
        /// <summary>
        /// With a retry count of 6 and this 750 ms delay, DeleteUser makes up to 7 purge attempts.
        /// It waits 6 × 750 = 4500 ms in total before giving up, because the delay is only taken
        /// before the second and later attempts.
        /// </summary>
        private const int ASYNC_WEBAPI_RETRY_DELAY_MS = 750;

        /// <summary>
        /// Handed to every ProxyTokenProvider this class creates, which reads tenant, client id and
        /// secret from it on each token request.
        /// </summary>
        EntraIDProviderSettingsModel settings_;

        /////////////////////////////////////////////////////////////////////
        #region singleton instance of a custom implementation of IAccessTokenProvider

        public static class ProxyTokenProviderFactory
        {
            /// <summary>
            /// Nulling the cached application under the lock forces the next GetProxyTokenBuilder
            /// call to build a fresh one, even when tenant, client id and secret are unchanged, so
            /// tokens cached by the old instance are no longer used.
            /// </summary>
            public static void InvalidateTokenCache()
            {
                lock (_lock)
                {
                    _confidentialClientApplication = null;
                }
            }

            /// <summary>
            /// Returns the process-wide confidential client application. It builds a new one when
            /// none exists, or when the lowercased tenant, the lowercased client id or the exact
            /// secret differ from those used for the last build. Lowercasing lets
            /// 'Contoso.onmicrosoft.com' and 'contoso.onmicrosoft.com' reuse the same instance,
            /// while any change to the secret forces a rebuild. The comparison and the rebuild both
            /// run under _lock, so two concurrent calls with the same values do not both build.
            /// </summary>
            public static IConfidentialClientApplication GetProxyTokenBuilder(EntraIDProviderSettingsModel settings_, EntraIDProviderDirectory directory_)
            {
                string tenant = settings_.EntraID_Domain.ToLower(); // guid or custom domain name e.g. contoso.onmicrosoft.com
                string app = settings_.EntraID_ClientId.ToLower();  // guid is always lowercase
                string key = settings_.EntraID_ApplicationKey;

                lock (_lock)
                {
                    if (_confidentialClientApplication == null || _lastTenantID != tenant || _lastClientID != app || _lastKey != key)
                    {
                        // The authority URL comes from the directory's endpoint traits and is
                        // passed with validation turned on (the second argument true). If Build
                        // throws, the assignments below are skipped, so the next call compares
                        // against the old values and tries again.
                        _confidentialClientApplication = ConfidentialClientApplicationBuilder.Create(app)
                            .WithAuthority(directory_.endpoints_.AppTokenAuthorityURL(settings_), true)
                            .WithClientSecret(key)
                            .Build();
                        // Only populate our cache state if the build succeeded.
                        _lastTenantID = tenant;
                        _lastClientID = app;
                        _lastKey = key;
                    }
                }
                return _confidentialClientApplication;
            }

            /// <summary>
            /// Guards the cached application and the three remembered values, which are only
            /// changed inside lock blocks.
            /// </summary>
            private static object _lock = new object();

            private static IConfidentialClientApplication _confidentialClientApplication = null;

            /// <summary>
            /// Inputs of the last successful build, compared against the current settings to decide
            /// whether to rebuild.
            /// </summary>
            private static string _lastTenantID = "";
            private static string _lastClientID = "";
            private static string _lastKey = "";
        }

        /// <summary>
        /// Kiota token provider wrapped by BaseBearerTokenAuthenticationProvider. The Graph client
        /// asks it for a token when it authenticates a request, and it answers with an app-only
        /// token for the Graph '.default' scope.
        /// </summary>
        public class ProxyTokenProvider : IAccessTokenProvider
        {
            private readonly EntraIDProviderSettingsModel settings_;
            private readonly EntraIDProviderDirectory directory_;

            /// <summary>
            /// Constructed with a null host list and exposed unchanged through the
            /// AllowedHostsValidator property.
            /// </summary>
            private AllowedHostsValidator _ahvalidator = new AllowedHostsValidator(null);

            public ProxyTokenProvider(EntraIDProviderSettingsModel settings, EntraIDProviderDirectory directory)
            {
                settings_ = settings;
                directory_ = directory;
            }

            public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
            {
                // Cleared first so that a message left by an earlier failed request is not
                // reported for this one.
                directory_.MemorizeTokenError(null);

                try
                {
                    IConfidentialClientApplication builder = ProxyTokenProviderFactory.GetProxyTokenBuilder(settings_, directory_);
                    var scopes = new List<string> { string.Format("{0}.default", directory_.endpoints_.MicrosoftGraphEndpoint(settings_)) };
                    var builderForScopes = builder.AcquireTokenForClient(scopes);
                    // .Result waits synchronously, and failures come out wrapped in an
                    // AggregateException; the catch therefore prefers InnerException's message.
                    var result = builderForScopes.ExecuteAsync(cancellationToken).Result;
                    if (result != null)
                    {
                        return Task.FromResult(result.AccessToken);
                    }
                }
                catch (Exception ex)
                {
                    PrxLog.WriteError("ProxyTokenProvider::GetAuthorizationTokenAsync failed with exception:");
                    PrxLog.WriteException(ex);
                    // For an AggregateException the inner message names the actual MSAL or network
                    // cause, rather than the generic 'One or more errors occurred.' text of the
                    // wrapper.
                    if (ex.InnerException != null)
                    {
                        directory_.MemorizeTokenError(ex.InnerException.Message);
                    }
                    else
                    {
                        directory_.MemorizeTokenError(ex.Message);
                    }
                    return Task.FromResult(string.Empty);
                }

                // Reached only when MSAL returned null without throwing.
                directory_.MemorizeTokenError("Cannot get access token for this application - no result returned");
                return Task.FromResult(string.Empty);

            }

            public AllowedHostsValidator AllowedHostsValidator => _ahvalidator;

        }
        #endregion

        /// <summary>
        /// Set once through init. It supplies the token authority URL and the Graph base endpoint,
        /// and the token factory reads it through the directory instance.
        /// </summary>
        public IEntraTraits endpoints_ { get; init; }

        /// <summary>
        /// The permissions ComputeEntraIDRegistrationErrors checks against the registration's
        /// required resource access. Each entry gives the resource name and identifier, the
        /// permission name and identifier, 'role' for an application permission or 'scope' for a
        /// delegated one, and a boolean flag.
        /// </summary>
        private readonly List<EntraIDRequiredAPIPermission> requiredAPIPermissions = new List<EntraIDRequiredAPIPermission>() {
            new EntraIDRequiredAPIPermission(
                "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "User.Read.All", "df021288-bdef-4463-88db-98f22de89214", "role", true),
            new EntraIDRequiredAPIPermission(
                "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "Group.Read.All", "5b567255-7703-4780-807c-7be8301ae99b", "role", true),
            new EntraIDRequiredAPIPermission(
                "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "Application.Read.All", "9a5d68dd-52b0-4cc2-bd40-abcf44ac3a30", "role", true),
            new EntraIDRequiredAPIPermission(
                 "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "User.Read", "e1fe6dd8-ba31-4d61-89e7-88639da4683d", "scope", false)
        };
        /// <summary>
        /// A wider set that adds read-write, directory-wide and role-management permissions; every
        /// entry here passes false as its final flag.
        /// </summary>
        private readonly List<EntraIDRequiredAPIPermission> requiredAPIPermissionsMT = new List<EntraIDRequiredAPIPermission>() {
            // Needed for User Coll Services
            new EntraIDRequiredAPIPermission(
                "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "User.ReadWrite.All", "741f803b-c850-494e-b5df-cde7c675a1ca", "role", false),
            new EntraIDRequiredAPIPermission(
                "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "Group.ReadWrite.All", "62a82d76-70ea-41e2-9197-370581804d09", "role", false),
            new EntraIDRequiredAPIPermission(
                "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "Application.Read.All", "9a5d68dd-52b0-4cc2-bd40-abcf44ac3a30", "role", false),
            new EntraIDRequiredAPIPermission(
                 "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "Directory.ReadWrite.All", "19dbc75e-c2e2-444c-a770-ec69d8559fc7", "role", false),
            new EntraIDRequiredAPIPermission(
                 "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "RoleManagement.ReadWrite.Directory", "9e3f62cf-ca93-4989-b6ce-bf83c28f9fe8", "role", false),
            new EntraIDRequiredAPIPermission(
                 "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "User.Read", "e1fe6dd8-ba31-4d61-89e7-88639da4683d", "scope", false)
        };
 
        #endregion
        /////////////////////////////////////////////////////////////////////
        #region constructor

        public EntraIDProviderDirectory(EntraIDProviderSettingsModel settings, IEntraTraits endpoints)
        {
            settings_ = settings;
            endpoints_ = endpoints;

            // Gives the settings model a back-reference to this directory, so from here on the
            // settings and the directory refer to each other.
            settings_.SetDirectory(this);
        }


        #endregion
        /////////////////////////////////////////////////////////////////////
        #region methods

        private string? memorizedTokenError_ = null;
        /// <summary>
        /// Holds the latest token acquisition error for this instance, and null clears it.
        /// ProxyTokenProvider sets it on every token request. The catch blocks of
        /// TestClientApplicationAccess and TryFetchCachedProperties return it when it is set, in
        /// place of the Graph request exception that follows a missing token.
        /// </summary>
        public void MemorizeTokenError(string msg)
        {
            memorizedTokenError_ = msg;
        }

        /// <summary>
        /// Delegates to the static factory, so the cached application is dropped for every
        /// EntraIDProviderDirectory in the process, not only this one.
        /// </summary>
        public override void InvalidateTokenCache()
        {
            ProxyTokenProviderFactory.InvalidateTokenCache();
        }

        /// <summary>
        /// Runs three stages and returns the first error text, or an empty string on success. First
        /// the settings are validated, then their cached data is refreshed with force, and then a
        /// live Graph call lists up to 10 users. A reply with zero users also counts as a failure,
        /// and gets a message that names both possible causes.
        /// </summary>
        public override async Task<string> TestClientApplicationAccess()
        {
            string err;
            err = settings_.TestSettingsConfiguration();
            if (!string.IsNullOrEmpty(err))
            {
                return err;
            }
            // Refresh the settings cache so that the console screens show proper current status
            err = settings_.RefreshCachedData(bForceRefresh: true);
            if (!string.IsNullOrEmpty(err))
            {
                return err;
            }

            GraphServiceClient graphServiceClient;
            try
            {
                // A new client and token provider are built on every call; only the MSAL
                // application behind them is shared.
                var tokenProvider = new BaseBearerTokenAuthenticationProvider(new ProxyTokenProvider(settings_, this));
                graphServiceClient = new GraphServiceClient(tokenProvider, endpoints_.MicrosoftGraphEndpoint(settings_) + "v1.0");
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
                return string.Format("Exception creating GraphServiceClient: {0}", ex.Message);
            }

            try
            {
                // For some reason we need to specify eventual consistency and skip the odata $count=true queryparam to get user count
                var usersCollectionResponse = await graphServiceClient.Users.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                    // Only the size of this first page is logged, so at most 10 users are
                    // transferred.
                    requestConfiguration.QueryParameters.Top = 10;
                });

                if (null == usersCollectionResponse || null == usersCollectionResponse.Value || usersCollectionResponse.Value?.Count <= 0)
                {
                    return string.Format("Directory either has no users, or Application configuration is incorrect.");
                }

                PrxLog.WriteInfo("EntraIDProviderDirectory.TestClientApplicationAccess found directory={0} has {1} users", settings_.EntraID_Domain, usersCollectionResponse.Value?.Count);
            }
            catch (Exception ex)
            {
                // When token acquisition failed, its message is returned in place of this
                // exception, and the exception is not logged here; the token provider has already
                // logged its own.
                if (null != memorizedTokenError_)
                {
                    return memorizedTokenError_;
                }

                PrxLog.WriteException(ex);
                return string.Format("Exception querying count of users: {0}", ex.Message);
            }

            return string.Empty; // null or empty indicates success
        }

        /// <summary>
        /// Result of TryFetchCachedProperties. An empty resultMessage means the reads went through,
        /// possibly with WarningMsgs. A non-empty one is an error, and in that case the object was
        /// created fresh, so the other fields are null.
        /// </summary>
        public class CachedPropertiesResult
        {
            public string resultMessage;
            public CachedPropertiesResult(string msg)
            {
                resultMessage = msg;
            }

            public string? AppReg_ObjectId;
            public string? AppKey_DisplayName;
            public string? AppKey_KeyId;
            public DateTime? AppKey_Expiration;
            public string? WarningMsgs;
        }

        /// <summary>
        /// Validates the settings, then reads the service principal for its object id and the app
        /// registration for its display name, the metadata of the matching secret and any
        /// registration warnings. Any failure in the service principal read ends the method with an
        /// error result. An ODataError in the app registration read is downgraded to a warning
        /// instead, because the token and the first read already succeeded, and the expected
        /// permission list is reported.
        /// </summary>
        public async Task<CachedPropertiesResult> TryFetchCachedProperties()
        {
            string err;
            err = settings_.TestSettingsConfiguration();
            if (!string.IsNullOrEmpty(err))
            {
                return new CachedPropertiesResult(err);
            }

            GraphServiceClient graphServiceClient;
            try
            {
                var tokenProvider = new BaseBearerTokenAuthenticationProvider(new ProxyTokenProvider(settings_, this));
                graphServiceClient = new GraphServiceClient(tokenProvider, endpoints_.MicrosoftGraphEndpoint(settings_) + "v1.0");
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
                return new CachedPropertiesResult(string.Format("Exception creating GraphServiceClient: {0}", ex.Message));
            }

            CachedPropertiesResult propsResult = new CachedPropertiesResult(string.Empty);

            // 1. Read the service principal to obtain the enterprise app's ObjectID
            try
            {
                var servicePrincipals = await graphServiceClient.ServicePrincipals.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                    requestConfiguration.QueryParameters.Select = new string[] { "id", "appDisplayName", "displayName" };
                    requestConfiguration.QueryParameters.Filter = string.Format("appid eq '{0}'", settings_.EntraID_ClientId);
                });

                // Takes the first match. An empty Value list makes the [0] indexer throw, and the
                // catch below turns that into an error result.
                var servicePrincipal = servicePrincipals?.Value?[0];
                if (null != servicePrincipal)
                {
                    PrxLog.WriteInfo("ServicePrincial {0} = {1}", servicePrincipal?.Id, servicePrincipal?.DisplayName);
                    propsResult.AppReg_ObjectId = servicePrincipal?.Id; 
                }
            }
            catch (Exception ex)
            {
                // Token failures surface here first, since this is the first Graph call of the
                // method.
                if (null != memorizedTokenError_)
                {
                    return new CachedPropertiesResult(memorizedTokenError_);
                }

                PrxLog.WriteException(ex);
                return new CachedPropertiesResult(ex.Message);
            }

            // 2. Read the app registration to obtain
            //    Display name
            //    Client secret keyID, expiration
            //    Required API permissions
            //    Correct account types
            //    Correct redirect URIs
            try
            {
                var applications = await graphServiceClient.Applications.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                    // Selects only what the checks below use: passwordCredentials for key
                    // metadata, requiredResourceAccess for permissions, web for redirect URIs and
                    // ID token issuance, and groupMembershipClaims for the claims check.
                    requestConfiguration.QueryParameters.Select = new string[] { "id", "appId", "displayName", "groupMembershipClaims", "passwordCredentials", "requiredResourceAccess", "web" };
                    requestConfiguration.QueryParameters.Filter = string.Format("appid eq '{0}'", settings_.EntraID_ClientId);
                });

                var app = applications?.Value?[0];
                if (null != app)
                {
                    PrxLog.WriteInfo("Application ClientID={0}, ObjectID={1}, DisplayName={2}",app?.AppId, app?.Id, app?.DisplayName);
                    propsResult.AppKey_DisplayName = app?.DisplayName;

                    if (null != app?.PasswordCredentials)
                    {
                        foreach (PasswordCredential pc in app.PasswordCredentials)
                        {
                            // A credential whose Hint is a prefix of the configured secret is
                            // taken as the one in use; if several match, the last one in the list
                            // wins. EndDateTime is converted to UTC with its offset applied.
                            if (null != pc.Hint && settings_.EntraID_ApplicationKey.StartsWith(pc.Hint))
                            {
                                propsResult.AppKey_KeyId = pc.KeyId.ToString();
                                propsResult.AppKey_Expiration = pc.EndDateTime?.UtcDateTime;
                            }
                        }
                    }

                    // ComputeEntraIDRegistrationErrors returns null when nothing is wrong, so
                    // IsNullOrEmpty covers both null and an empty string.
                    string warnings = ComputeEntraIDRegistrationErrors(app);
                    if (!string.IsNullOrEmpty(warnings))
                    {
                        propsResult.WarningMsgs = (propsResult.WarningMsgs ?? string.Empty) + warnings;
                    }
                }
            }
            catch (ODataError ode)
            {
                PrxLog.WriteException(ode);
                // resultMessage stays empty, so callers see a successful read that carries
                // warnings rather than a failure.
                propsResult.WarningMsgs = "Client secret is correct, but application is missing required permissions to read data.\n";

                // This is a special case. If we couldn't read the Application that means we don't have Delegated Permission Directory.Read.All
                // So we should compute and return the strings that we *should* have in the Application and their implications.
                string warnings = ComputeEntraIDRegistrationErrors(null);
                if (!String.IsNullOrEmpty(warnings))
                {
                    propsResult.WarningMsgs = (propsResult.WarningMsgs ?? string.Empty) + warnings;
                }
            }
            catch (Exception ex)
            {
                // Non-OData failures end the method with an error result; unlike the first step, a
                // memorized token error is not consulted here.
                PrxLog.WriteException(ex);
                return new CachedPropertiesResult(ex.Message);
            }

            return propsResult; // we succeeded.
        }
 
        /// <summary>
        /// Builds a list of configuration warnings for an app registration, each ending in a
        /// newline. Given null, it returns whatever IsPermissionListed(null) reports for each
        /// required permission, which may be an empty string. Given an app, it checks permissions,
        /// the callback URI among the web redirect URIs, ID token issuance and
        /// groupMembershipClaims, and returns null when all of them pass.
        /// </summary>
        public string? ComputeEntraIDRegistrationErrors(Application? app)
        {
            string warnings = string.Empty;

            if (null == app)
            {
                // We could not ready application properties because admin consent was not granted.
                foreach (var req in requiredAPIPermissions)
                {
                    string w = req.IsPermissionListed(null);
                    if (!string.IsNullOrEmpty(w))
                    {
                        warnings += w;
                    }
                }
                return warnings;
            }

            // Local definitions of the directory-wide read and read-write permissions. An empty
            // result from IsPermissionListed is read as no warning, so if either of them gives
            // none, checkSubRequirements becomes true.
            EntraIDRequiredAPIPermission reqDirectoryReadAll = new EntraIDRequiredAPIPermission(
                "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "Directory.Read.All", "7ab1d382-f21e-4acd-a863-ba3e13f7da61", "role", false);
            EntraIDRequiredAPIPermission reqDirectoryReadWriteAll = new EntraIDRequiredAPIPermission(
                 "Microsoft Graph", "00000003-0000-0000-c000-000000000000", "Directory.ReadWrite.All", "19dbc75e-c2e2-444c-a770-ec69d8559fc7", "role", false);

            bool checkSubRequirements = string.IsNullOrEmpty(reqDirectoryReadAll.IsPermissionListed(app.RequiredResourceAccess)) ||
                                        string.IsNullOrEmpty(reqDirectoryReadWriteAll.IsPermissionListed(app.RequiredResourceAccess));

            foreach (var req in requiredAPIPermissions)
            {
                // Avoid nagging folks about permissions that are subsumed by Required Directory.Read.All and have already been granted.
                if (req.IsCoveredByDirectoryReadAll && checkSubRequirements)
                {
                    continue; 
                }
                string w = req.IsPermissionListed(app.RequiredResourceAccess);
                if (!string.IsNullOrEmpty(w))
                {
                    PrxLog.WriteInfo("Application {0} warning: {1}", settings_.EntraID_ClientId, w);
                    warnings += w;
                }
            }

            string reqCallback = settings_.GetCallbackUri().ToLower();
            // A null Web, a null list and an empty list all lead to the same warning.
            if (app.Web?.RedirectUris == null || app.Web?.RedirectUris?.Count == 0)
            {
                PrxLog.WriteInfo("Application {0} warning: RedirectUris '{1}' is not configured - either couldn't read them or none are configured", settings_.EntraID_ClientId, reqCallback);
                warnings += String.Format("Unabled to read Application Redirect URIs, or none are configured. Must include Provider callback URI '{0}'.\n", reqCallback);
            }
            else
            {
                bool foundCallback = false;
                foreach (string uri in app.Web.RedirectUris)
                {
                    if (reqCallback.Equals(uri, StringComparison.OrdinalIgnoreCase))
                    {
                        foundCallback = true;
                    }
                }
                if (!foundCallback)
                {
                    PrxLog.WriteInfo("Application {0} warning: RedirectUris '{1}' is not configured", settings_.EntraID_ClientId, reqCallback);
                    warnings += String.Format("Provider callback URI '{0}' is not configured as an Application Redirect URI\n", reqCallback);
                }
            }
 
            // Null counts like false: unless ID token issuance is explicitly true, a warning is
            // added.
            if (app.Web?.ImplicitGrantSettings?.EnableIdTokenIssuance == null ||
                false == app.Web?.ImplicitGrantSettings?.EnableIdTokenIssuance)
            {
                PrxLog.WriteInfo("Application {0} warning: EnableIdTokenIssuance if not set", settings_.EntraID_ClientId);
                warnings += String.Format("Authentication > Settings > Implicit Grant and Hybrid Flows must have 'ID Tokens' enabled\n");
            }

            // Compared ignoring case, so 'SecurityGroup' passes. A null value compares unequal and
            // gets the warning, as does any other value such as 'All'.
            if (0 != string.Compare("securitygroup", app.GroupMembershipClaims, true))
            {
                PrxLog.WriteInfo("Application {0} warning: GroupMembershipClaims should be 'SecurityGroup', is {1}", settings_.EntraID_ClientId, app.GroupMembershipClaims);
                warnings += "Manifest editor should be used to set groupMembershipClaims to 'SecurityGroup' (optimization)\n";
            }

            if (!string.IsNullOrEmpty(warnings))
            {
                return warnings; // we got application-read, and we got some errors.
            }

            return null; // we succeeded perfectly!
        }
        /// <summary>
        /// Returns the object ids of every group the user belongs to, directly or transitively, as
        /// a comma-separated string, following next links until the pages run out; for example,
        /// groups with ids a1 and b2 give 'a1,b2'. Any failure, including an unknown user id,
        /// yields an empty string, the same result as a user in no groups.
        /// </summary>
        public override async Task<string> GetUserGroups(string userid)
        {
            GraphServiceClient graphServiceClient;
            try
            {
                var scopes = new[] { endpoints_.MicrosoftGraphEndpoint(settings_) + ".default" };

                var tokenProvider = new BaseBearerTokenAuthenticationProvider(new ProxyTokenProvider(settings_, this));
                graphServiceClient = new GraphServiceClient(tokenProvider, endpoints_.MicrosoftGraphEndpoint(settings_) + "v1.0");
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("GetUserGroups() failed to create GraphServiceClient");
                PrxLog.WriteException(ex);
                return string.Empty;
            }

            try
            {
                string groupList = string.Empty;
                var memberOf = await graphServiceClient.Users[userid].TransitiveMemberOf.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select = new string[] { "id", "displayName" };
                });

                while (null != memberOf)
                {
                    foreach (DirectoryObject dir in memberOf.Value)
                    {
                        // TransitiveMemberOf can also return non-group directory objects such as
                        // directory roles; only Group entries that have an id are kept.
                        if (dir is Microsoft.Graph.Models.Group && false == string.IsNullOrEmpty(dir.Id))
                        {
                            // No separator goes before the first id, and a comma goes before each
                            // later one.
                            if (groupList.Length > 0)
                            {
                                groupList = groupList + "," + dir.Id;
                            }
                            else
                            {
                                groupList = dir.Id;
                            }
                        }
                    }

                    // This spins until the paging runs out. Wild, because it seems like it can be a lot of distinct calls
                    if (!string.IsNullOrEmpty(memberOf.OdataNextLink))
                    {
                        memberOf = await graphServiceClient.Users[userid].TransitiveMemberOf.WithUrl(memberOf.OdataNextLink)
                        .GetAsync(requestConfiguration =>
                        {
                            requestConfiguration.QueryParameters.Select = new string[] { "id", "displayName" };
                        });
                    }
                    else
                    {
                        memberOf = null; // done.
                    }
                }
                return groupList;
            }
            catch (Exception ex)
            {
                PrxLog.WriteError(string.Format("GetUserGroups() failed to lookup user '{0}' or get groups", userid));
                PrxLog.WriteException(ex);
                return string.Empty;
            }
        }
 
        /// <summary>
        /// Returns the authority display name only when EntraID_Domain is empty; when a domain is
        /// configured, the result is an empty string.
        /// </summary>
        public override Task<string> GetAccountAuthorities()
        {
            if (!string.IsNullOrEmpty(settings_.EntraID_Domain))
            {
                return Task.FromResult(string.Empty);
            }
            return Task.FromResult(settings_.EntraID_AuthorityUIName);
        }

        /// <summary>
        /// Doubles single quotes, which is how an OData string literal escapes them: O'Brien
        /// becomes O''Brien inside the quotes of a $filter. No other characters are changed.
        /// </summary>
        private static string EncodeForMicrosoftGraph(string parm)
        {
            // This is kinda redundant, but I wanted to leave this hook for char sanitizing as it
            // is something I expect we might need to expand later on.
            return parm.Replace("'", "''");
        }

        /// <summary>
        /// Searches the tenant by name prefix for security groups and/or enabled users, as the flag
        /// bits ask, and returns them as PIMAccounts. It returns null when the authority does not
        /// match the configured UI name or when the Graph client cannot be built. A failed group or
        /// user query is only logged, so the results of the other query are still returned.
        /// </summary>
        public override async Task<PIMAccountCollection> SearchForAccountsAsync(string Authority, string SearchTextParameter, PIMSearchFlags Flags, int SizeLimit)
        {
            string SearchText = EncodeForMicrosoftGraph(SearchTextParameter);
 
            PrxLog.WriteInfo("SearchForAccounts Authority({0}), SearchText({1}) encoded=({3}), Flags({2})",
                Authority, SearchTextParameter, Flags.ToString(), SearchText);

            // This is mostly worried about manually grabbing a GUID that might not match. 
            if (!String.Equals(Authority, settings_.EntraID_AuthorityUIName, StringComparison.OrdinalIgnoreCase))
            {
                PrxLog.WriteInfo("SearchForAccounts authority '{1}' does not match Azure domain '{0}'", settings_.EntraID_Domain, Authority);
                return null;
            }
 
            GraphServiceClient graphServiceClient;
            var scopes = new[] { endpoints_.MicrosoftGraphEndpoint(settings_) + ".default" };
            try
            {
                var tokenProvider = new BaseBearerTokenAuthenticationProvider(new ProxyTokenProvider(settings_, this));
                graphServiceClient = new GraphServiceClient(tokenProvider, endpoints_.MicrosoftGraphEndpoint(settings_) + "v1.0");
             }
            catch (Exception ex)
            {
                PrxLog.WriteError("SearchForAccountsAsync({0}, '{1}', flags={2}, size={3}) failed to create GraphServiceClient:", Authority, SearchText, Flags, SizeLimit);
                PrxLog.WriteException(ex);
                return null;
            }

            PIMAccountCollection results = new PIMAccountCollection();

            // Flags is a bit set. SearchGroups and SearchUsers may both be set, in which case
            // groups are added to the results before users.
            if (0 != ((int)Flags & (int)PIMSearchFlags.SearchGroups))
            {
                int nnResults = 0;

                PrxLog.WriteInfo("SearchForAccounts querying groups...");
                try
                {
                    var groups = await graphServiceClient.Groups.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.QueryParameters.Select = new string[] { "id", "displayName", "description", "securityEnabled" };
                        // Server-side filter for security-enabled groups whose display name starts
                        // with the escaped text; the SecurityEnabled check below repeats the
                        // condition on the returned objects.
                        requestConfiguration.QueryParameters.Filter = string.Format("securityEnabled eq true and startswith(displayName, '{0}')", SearchText);
                    });

                    // Because of the break below, the body runs at most once and only the first
                    // page returned is read. SizeLimit only decides whether that page is read at
                    // all: a SizeLimit of 0 returns no groups, while any positive limit admits
                    // every matching group on that page.
                    while (nnResults < SizeLimit && null != groups?.Value)
                    {
                        foreach ( var group in groups.Value )
                        {
                            if ( group.SecurityEnabled == true )
                            {
                                // Group accounts use the display name as name and the description
                                // as description, with no mail, the object id, and true as the
                                // final argument.
                                results.Add(new PIMAccount(group.DisplayName, Authority, group.Description, null, group.Id, true));
                                PrxLog.WriteDebug("Group {0} = {1}", group.Id, group.DisplayName);
                                nnResults++;
                            }
                        }
                        // Quick hack to avoid paging, since I don't really want to mess with that at the moment.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    PrxLog.WriteError("SearchForAccounts({0}, '{1}', flags={2}, size={3}) failed to enuerate groups:", Authority, SearchText, Flags, SizeLimit);
                    PrxLog.WriteException(ex);
                }
            }

            if (0 != ((int)Flags & (int)PIMSearchFlags.SearchUsers))
            {
                int nnResults = 0;

                PrxLog.WriteInfo("SearchForAccounts querying users...");
                try
                {
                    var users = await graphServiceClient.Users.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.QueryParameters.Select = new string[] { "id", "userPrincipalName", "displayName", "mail", "accountEnabled" };
                        // Matches the prefix against display name, UPN, given name or surname,
                        // among enabled accounts only; the same escaped text fills all four {0}
                        // slots.
                        requestConfiguration.QueryParameters.Filter = string.Format("accountEnabled eq true and (startswith(displayName,'{0}') or startswith(userPrincipalName,'{0}') or startswith(givenName,'{0}') or startswith(surname,'{0}'))", SearchText);
                    });

                    // Same single-pass shape as the group loop: one page is read, and SizeLimit is
                    // checked only before it.
                    while (nnResults < SizeLimit && null != users?.Value)
                    {
                        foreach (var user in users.Value)
                        {
                            if (user.AccountEnabled == true)
                            {
                                // User accounts use the UPN as name and the display name as
                                // description, followed by mail and object id.
                                results.Add(new PIMAccount(user.UserPrincipalName, Authority, user.DisplayName, user.Mail, user.Id, true));
                                PrxLog.WriteDebug("User {0} = {1}", user.Id, user.UserPrincipalName);
                                nnResults++;
                            }
                        }
                        // Quick hack to avoid paging, since I don't really want to mess with that at the moment.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    PrxLog.WriteError("SearchForAccounts({0}, '{1}', flags={2}, size={3}) failed to enumerate users:", Authority, SearchText, Flags, SizeLimit);
                    PrxLog.WriteException(ex);
                }
            }

            PrxLog.WriteInfo("SearchForAccounts returning {0} results", results.Count.ToString());

            return results;
        }


        /////////////////////////////////////////////////////////////////////
        #region IExtendedProviderDirectoryServices

        private GraphServiceClient GetGraphServiceClient()
        {
            // Builds the client that the extended services use. Creation errors are logged and
            // rethrown, and callers invoke this before their own try, so such an error reaches
            // their caller without their own logging.
            GraphServiceClient graphServiceClient;
            try
            {
                var scopes = new[] { endpoints_.MicrosoftGraphEndpoint(settings_) + ".default" };

                var tokenProvider = new BaseBearerTokenAuthenticationProvider(new ProxyTokenProvider(settings_, this));
                graphServiceClient = new GraphServiceClient(tokenProvider, endpoints_.MicrosoftGraphEndpoint(settings_) + "v1.0");
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
                throw;
            }
            return graphServiceClient;
        }

        /// <summary>
        /// Resolves a display name to the id of a non-mail security group with exactly that name.
        /// Top=2 lets a duplicate show up: two matches, like none, give null, so an ambiguous name
        /// is handled as not found. A null name is searched as the empty name.
        /// </summary>
        private async Task<string?> LookupGroup(GraphServiceClient graphServiceClient, string groupname)
        {
            var groups = await graphServiceClient.Groups.GetAsync(requestConfiguration =>
            {
                requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                requestConfiguration.QueryParameters.Select = new string[] { "displayName","id" };
                requestConfiguration.QueryParameters.Filter = string.Format("mailEnabled eq false and securityEnabled eq true and displayName eq '{0}'", EncodeForMicrosoftGraph(groupname ?? string.Empty));
                requestConfiguration.QueryParameters.Top = 2;
            });

            if (groups == null || groups.Value == null || groups.Value.Count != 1)
            {
                return null;
            }

            return groups.Value[0].Id;
        }
        /// <summary>
        /// Resolves a sign-in name to a user id. Members are matched on userPrincipalName and
        /// Guests on mail, under the same exactly-one-match rule as LookupGroup.
        /// </summary>
        private async Task<string?> LookupUser(GraphServiceClient graphServiceClient, string username)
        {
            var users = await graphServiceClient.Users.GetAsync(requestConfiguration =>
            {
                requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                requestConfiguration.QueryParameters.Select = new string[] { "displayName", "id", "userPrincipalName", "mail" };
                requestConfiguration.QueryParameters.Filter = string.Format("(usertype eq 'Member' and userPrincipalName eq '{0}') or (usertype eq 'Guest' and mail eq '{0}')", EncodeForMicrosoftGraph(username ?? string.Empty));
                requestConfiguration.QueryParameters.Top = 2;
            });

            if (users == null || users.Value == null || users.Value.Count != 1)
            {
                return null;
            }

            return users.Value[0].Id;
        }

        /// <summary>
        /// Walks the InnerException chain for an ODataError and returns its code and message, using
        /// 'GRAPH_ERROR' and the exception text when the error body lacks them. Without an
        /// ODataError it returns 'EXCEPTION' with the outermost message. For example, an
        /// AggregateException wrapping an ODataError yields the ODataError's code, while one
        /// wrapping an HttpRequestException yields 'EXCEPTION' with the aggregate's own message.
        /// </summary>
        private static (string Code, string Message) ExtractGraphError(Exception ex)
        {
            if (ex is Microsoft.Graph.Models.ODataErrors.ODataError graphEx)
            {
                string code = graphEx.Error?.Code ?? "GRAPH_ERROR";
                string message = graphEx.Error?.Message ?? ex.Message;
                return (code, message);
            }
            if (ex.InnerException != null)
            {
                var inner = ExtractGraphError(ex.InnerException);
                if (inner.Code != "EXCEPTION") return inner;
            }
            return ("EXCEPTION", ex.Message);
        }

        /// <summary>
        /// Returns the display names of non-mail security groups from one request capped at 999
        /// entries. Names that are empty are dropped, and a directory with no such groups gives an
        /// empty array. Exceptions are logged and rethrown rather than turned into a failed
        /// ApiResult.
        /// </summary>
        public async Task<ApiResult<string[]>> GetSecGroups()
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                var groups = await graphServiceClient.Groups.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                    requestConfiguration.QueryParameters.Select = new string[] { "displayName" };
                    requestConfiguration.QueryParameters.Filter = string.Format("mailEnabled eq false and securityEnabled eq true");
                    requestConfiguration.QueryParameters.Top = 999;
                });

                if ( null == groups || groups.Value == null || groups.Value.Count == 0)
                {
                    return ApiResult<string[]>.Ok(Array.Empty<string>());
                }

                PrxLog.WriteInfo("EntraIDProviderDirectory.GetSecGroups found directory={0} has {1} groups", settings_.EntraID_Domain, groups?.OdataCount);

                var displaynames = groups?.Value?.Where(g => !String.IsNullOrEmpty(g.DisplayName)).Select(g => g.DisplayName);
                return ApiResult<string[]>.Ok(displaynames?.ToArray() ?? Array.Empty<string>());
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.GetSecGroups exception in directory={0}", settings_.EntraID_Domain);
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Create-if-missing: returns the id of an existing group with this name, or creates a
        /// non-mail security group and returns the new id. It fails with 'UNEXPECTED' when the
        /// create response carries no id; other errors are logged and rethrown.
        /// </summary>
        public async Task<ApiResult<string>> CreateSecGroup(string groupname)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                string? groupId = await LookupGroup(graphServiceClient, groupname);

                // If group doesn't exist, create it.
                if (string.IsNullOrEmpty(groupId))
                {
                    // An empty GroupTypes list with MailEnabled false and SecurityEnabled true
                    // describes a plain security group. MailNickname replaces spaces with
                    // underscores, so 'Help Desk' gives 'Help_Desk'; other characters pass through
                    // unchanged.
                    var group = new Group
                    {
                        DisplayName = groupname,
                        Description = String.Format("{0} group", groupname),
                        GroupTypes = new List<string>(),
                        MailNickname = groupname.Replace(' ', '_'),
                        MailEnabled = false,
                        SecurityEnabled = true
                    };
                    
                    var ng = await graphServiceClient.Groups.PostAsync(group);
                    groupId = ng?.Id;
                    PrxLog.WriteInfo("EntraIDProviderDirectory.CreateSecGroup directory={0} created group {1}, ID={2}", settings_.EntraID_Domain, groupname, groupId);
                }
                else
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.CreateSecGroup directory={0} found group {1} already existed, ID={2}", settings_.EntraID_Domain, groupname, groupId);
                }

                if (string.IsNullOrEmpty(groupId))
                {
                    return ApiResult<string>.Fail("UNEXPECTED", String.Format("Group named '{0}' may have been created but does not have ID.", groupname));
                }

                return ApiResult<string>.Ok(groupId);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.CreateSecGroup exception in directory={0} creating '{1}'", settings_.EntraID_Domain, groupname);
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns Ok(true) both after a delete and when LookupGroup resolves no single group;
        /// Graph errors are logged and rethrown.
        /// </summary>
        public async Task<ApiResult<bool>> DeleteSecGroup(string groupname)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                string? groupId = await LookupGroup(graphServiceClient, groupname);

                if (string.IsNullOrEmpty(groupId))
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.DeleteSecGroup directory={0} found group {1} did not exist", settings_.EntraID_Domain, groupname);
                    return ApiResult<bool>.Ok(true); // desired state is achieved, if it never existed it doesn't need deleting.
                }

                await graphServiceClient.Groups[groupId].DeleteAsync();
                PrxLog.WriteInfo("EntraIDProviderDirectory.DeleteSecGroup directory={0} deleted group {1}, ID={2}", settings_.EntraID_Domain, groupname, groupId);

                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.DeleteSecGroup exception in directory={0} deleting '{1}'", settings_.EntraID_Domain, groupname);
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Lists sign-in names for the members of a named group, or for all enabled users when no
        /// name is given, from one request of at most 999 entries. A group name that LookupGroup
        /// cannot resolve fails with NOT_FOUND. Members.GraphUser returns only user members, and
        /// this branch does not filter on accountEnabled.
        /// </summary>
        public async Task<ApiResult<string[]>> GetUsers(string? groupname)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                Microsoft.Graph.Models.UserCollectionResponse? usersCollectionResponse = null;
                string? groupID = null;
                if (!string.IsNullOrEmpty(groupname))
                {
                    groupID = await LookupGroup(graphServiceClient, groupname);
                    if (string.IsNullOrEmpty(groupID))
                    {
                        return ApiResult<string[]>.Fail("NOT_FOUND", "Group '" + groupname + "' not found");
                    }
                    usersCollectionResponse = await graphServiceClient.Groups[groupID].Members.GraphUser.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                        requestConfiguration.QueryParameters.Select = new string[] { "id", "userType", "userPrincipalName", "mail", "accountEnabled" };
                        requestConfiguration.QueryParameters.Top = 999;
                    });
                }
                else
                {
                    usersCollectionResponse = await graphServiceClient.Users.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                        requestConfiguration.QueryParameters.Select = new string[] { "id", "userType", "userPrincipalName", "mail", "accountEnabled" };
                        requestConfiguration.QueryParameters.Filter = string.Format("accountEnabled eq true");
                        requestConfiguration.QueryParameters.Top = 999;
                    });
                }

                if (null == usersCollectionResponse || null == usersCollectionResponse.Value || usersCollectionResponse.Value?.Count <= 0)
                {
                    return ApiResult<string[]>.Ok(Array.Empty<string>());
                }

                PrxLog.WriteInfo("EntraIDProviderDirectory.GetUsers found directory={0} has {1} users in group {2} ID={3}", settings_.EntraID_Domain, usersCollectionResponse.Value?.Count, groupname??"ALL", groupID??"*");
                
                // Return UserPrincipalName for Member users; Mail (= original email) for Guest users.
                var names = usersCollectionResponse.Value?.Where(u => !string.IsNullOrEmpty(u.UserPrincipalName)).Select(u => (u.UserType == "Guest") ? u.Mail : u.UserPrincipalName);
                return ApiResult<string[]>.Ok(names?.ToArray() ?? Array.Empty<string>());
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.GetUsers exception in directory={0} for group {1}", settings_.EntraID_Domain, groupname ?? "ALL");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Same selection as GetUsers, but returns DirectoryUserInfo records carrying the user
        /// type, guest invitation state and its change time, mail, UPN and object id. A Guest's
        /// Name is its Mail unless Mail is empty, in which case the UPN is used. Users without a
        /// UPN are left out.
        /// </summary>
        public async Task<ApiResult<DirectoryUserInfo[]>> GetUsersEx(string? groupname)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                Microsoft.Graph.Models.UserCollectionResponse? usersCollectionResponse = null;
                string? groupID = null;
                if (!string.IsNullOrEmpty(groupname))
                {
                    groupID = await LookupGroup(graphServiceClient, groupname);
                    if (string.IsNullOrEmpty(groupID))
                    {
                        return ApiResult<DirectoryUserInfo[]>.Fail("NOT_FOUND", "Group '" + groupname + "' not found");
                    }
                    usersCollectionResponse = await graphServiceClient.Groups[groupID].Members.GraphUser.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                        requestConfiguration.QueryParameters.Select = new string[] { "id", "userType", "userPrincipalName", "mail", "accountEnabled", "externalUserState", "externalUserStateChangeDateTime" };
                        requestConfiguration.QueryParameters.Top = 999;
                    });
                }
                else
                {
                    usersCollectionResponse = await graphServiceClient.Users.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                        requestConfiguration.QueryParameters.Select = new string[] { "id", "userType", "userPrincipalName", "mail", "accountEnabled", "externalUserState", "externalUserStateChangeDateTime" };
                        requestConfiguration.QueryParameters.Filter = string.Format("accountEnabled eq true");
                        requestConfiguration.QueryParameters.Top = 999;
                    });
                }

                if (null == usersCollectionResponse || null == usersCollectionResponse.Value || usersCollectionResponse.Value?.Count <= 0)
                {
                    return ApiResult<DirectoryUserInfo[]>.Ok(Array.Empty<DirectoryUserInfo>());
                }

                PrxLog.WriteInfo("EntraIDProviderDirectory.GetUsersEx found directory={0} has {1} users in group {2} ID={3}", settings_.EntraID_Domain, usersCollectionResponse.Value?.Count, groupname ?? "ALL", groupID ?? "*");

                // ExternalUserStateChangeDateTime keeps the clock time of the DateTimeOffset but
                // drops its offset through .DateTime.
                var userInfos = usersCollectionResponse.Value?
                    .Where(u => !string.IsNullOrEmpty(u.UserPrincipalName))
                    .Select(u => new DirectoryUserInfo(
                        Name: (u.UserType == "Guest" && !string.IsNullOrEmpty(u.Mail)) ? u.Mail! : u.UserPrincipalName!,
                        UserType: u.UserType,
                        ExternalUserState: u.ExternalUserState,
                        ExternalUserStateChangeDateTime: u.ExternalUserStateChangeDateTime?.DateTime,
                        Mail: u.Mail,
                        UserPrincipalName: u.UserPrincipalName,
                        ObjectId: u.Id));

                return ApiResult<DirectoryUserInfo[]>.Ok(userInfos?.ToArray() ?? Array.Empty<DirectoryUserInfo>());
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.GetUsersEx exception in directory={0} for group {1}", settings_.EntraID_Domain, groupname ?? "ALL");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Collects the display names of all groups the user belongs to, directly or transitively,
        /// following next links page by page. Errors are logged and swallowed, and the names
        /// gathered before the failure are returned, so a failed call looks like partial or no
        /// membership.
        /// </summary>
        private async Task<string[]> GetUserGroupNames(GraphServiceClient graphServiceClient, string objectId)
        {
            List<string> groupNames = new List<string>();
            try
            {
                var memberOf = await graphServiceClient.Users[objectId].TransitiveMemberOf.GetAsync(cfg =>
                {
                    cfg.QueryParameters.Select = new[] { "id", "displayName" };
                });
                while (memberOf != null)
                {
                    foreach (var dir in memberOf.Value ?? new List<DirectoryObject>())
                    {
                        if (dir is Microsoft.Graph.Models.Group grp && !string.IsNullOrEmpty(grp.DisplayName))
                        {
                            groupNames.Add(grp.DisplayName);
                        }
                    }
                    if (string.IsNullOrEmpty(memberOf.OdataNextLink)) break;
                    memberOf = await graphServiceClient.Users[objectId].TransitiveMemberOf
                        .WithUrl(memberOf.OdataNextLink)
                        .GetAsync(cfg => { cfg.QueryParameters.Select = new[] { "id", "displayName" }; });
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("GetUserGroupNames() failed for objectId '{0}'", objectId);
                PrxLog.WriteException(ex);
            }
            return groupNames.ToArray();
        }

        /// <summary>
        /// Finds one user whose UPN or mail equals the given name and fills in its group names. No
        /// match gives Ok(null); with two matches, the first one that has a UPN is used. Errors are
        /// logged and rethrown.
        /// </summary>
        public async Task<ApiResult<DirectoryUserInfo?>> GetUserDetails(string username)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                var users = await graphServiceClient.Users.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                    requestConfiguration.QueryParameters.Select = new string[] { "id", "userType", "userPrincipalName", "mail", "accountEnabled", "externalUserState", "externalUserStateChangeDateTime" };
                    requestConfiguration.QueryParameters.Filter = $"userPrincipalName eq '{EncodeForMicrosoftGraph(username ?? string.Empty)}' or mail eq '{EncodeForMicrosoftGraph(username ?? string.Empty)}'";
                    requestConfiguration.QueryParameters.Top = 2;
                });

                if (users == null || users.Value == null || users.Value.Count == 0)
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.GetUserDetails did not find user {0}", username);
                    return ApiResult<DirectoryUserInfo?>.Ok(null);
                }

                var user = users.Value.Where(u => !string.IsNullOrEmpty(u.UserPrincipalName)).Select(u =>
                new DirectoryUserInfo(
                    Name: (u.UserType == "Guest" && !string.IsNullOrEmpty(u.Mail)) ? u.Mail! : u.UserPrincipalName!,
                    UserType: u.UserType,
                    ExternalUserState: u.ExternalUserState,
                    ExternalUserStateChangeDateTime: u.ExternalUserStateChangeDateTime?.DateTime,
                    Mail: u.Mail,
                    UserPrincipalName: u.UserPrincipalName,
                    ObjectId: u.Id)).FirstOrDefault();

                // Groups are only fetched when an object id is present; otherwise the record is
                // returned without Groups being set.
                if (user != null && !string.IsNullOrEmpty(user.ObjectId))
                {
                    user.Groups = await GetUserGroupNames(graphServiceClient, user.ObjectId);

                    PrxLog.WriteInfo("EntraIDProviderDirectory.GetUserDetails found user {0}, ID={1}", username, user.ObjectId);
                }
                else
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.GetUserDetails did not find user {0}", username);
                }
                return ApiResult<DirectoryUserInfo?>.Ok(user);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.GetUserDetails exception in directory={0}", settings_.EntraID_Domain);
                PrxLog.WriteException(ex);
                throw;
            }
        }
        /// <summary>
        /// Sends a guest invitation email through Graph and returns the invited address as Graph
        /// echoes it back. After redemption the guest is sent to the web console root, extended
        /// with 'Service/' and the escaped subscription when one is given; for example,
        /// subscription 'Team A' appends 'Service/Team%20A'. Graph errors become a failed ApiResult
        /// through ExtractGraphError instead of being rethrown.
        /// </summary>
        public async Task<ApiResult<string>> InviteUser(string emailaddress, string? subscription=null)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                string inviteRedirectUrl = GlobalState.StartupConfiguration.WebConsoleRootExternal;
                if (!string.IsNullOrEmpty(subscription))
                {
                    // EscapeDataString also encodes '/' and '?', so the subscription stays a
                    // single path segment.
                    inviteRedirectUrl = inviteRedirectUrl + "Service/" + System.Uri.EscapeDataString(subscription);
                }

                Invitation invitation = new Invitation
                {
                    InvitedUserEmailAddress = emailaddress,
                    InvitedUserDisplayName = emailaddress,
                    InvitedUserType = "Guest",
                    InviteRedirectUrl = inviteRedirectUrl,
                    SendInvitationMessage = true,
                    InvitedUserMessageInfo = new InvitedUserMessageInfo
                    {
                        CustomizedMessageBody = "You have been invited to join the PROXY Pro installation.",
                    },
                };
                Invitation? redemption = await graphServiceClient.Invitations.PostAsync(invitation);
                if (null == redemption)
                {
                    return ApiResult<string>.Fail("API_CALL", "Failed to invite user " + emailaddress + ": unexpected result (null)");
                }

                PrxLog.WriteInfo("EntraIDProviderDirectory.InviteUser directory={0} invited user {1} ID={2}", settings_.EntraID_Domain, emailaddress, redemption.Id);

                // An invitation without an InvitedUser object is treated as failed even though
                // Graph returned a response.
                if (null == redemption.InvitedUser)
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.InviteUser directory={0} invited user {1} ID={2}, but did not get InvitedUser object back", settings_.EntraID_Domain, emailaddress);
                    return ApiResult<string>.Fail("API_CALL", "Failed to invite user " + emailaddress + ": unexpected result");
                }

                // Grab the URL that the user can visit to manually resend the invite emaiil.
                PrxLog.WriteInfo(" ... Redemption Url={0}", redemption.InviteRedeemUrl);

                // Success! State has been installed.
                return ApiResult<string>.Ok(redemption.InvitedUserEmailAddress);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.InviteUser exception in directory={0}", settings_.EntraID_Domain);
                PrxLog.WriteException(ex);

                var (errCode, errMsg) = ExtractGraphError(ex);
                return ApiResult<string>.Fail(errCode, "Failed to invite user " + emailaddress + ": " + errMsg);
            }
        }

        /// <summary>
        /// Deletes the user that LookupUser resolves, then tries to purge it from deleted items so
        /// the account is removed for good. A name that does not resolve returns Ok(true), as
        /// already deleted. A failed purge is only logged and the method still returns Ok(true),
        /// while a failure of the first delete is logged and rethrown.
        /// </summary>
        public async Task<ApiResult<bool>> DeleteUser(string username)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                string? userID = await LookupUser(graphServiceClient, username);

                if (string.IsNullOrEmpty(userID))
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.DeleteUser directory={0} error user {1} does not exist", settings_.EntraID_Domain, username);
                    return ApiResult<bool>.Ok(true);
                }

                await graphServiceClient.Users[userID].DeleteAsync();

                // Contrary to documented Microsoft behavior, guest users are not immediately purged from directory - but they do eventually get there...
                bool purged = false;
                // attempt runs from 0 through 6, so there are up to 7 purge calls; the loop stops
                // as soon as one succeeds.
                for (int attempt = 0; attempt < ASYNC_WEBAPI_MAX_RETRY_COUNT + 1 && !purged; attempt++)
                {
                    if (attempt > 0)
                    {
                        await Task.Delay(ASYNC_WEBAPI_RETRY_DELAY_MS);
                    }
                    try
                    {
                        await graphServiceClient.Directory.DeletedItems[userID].DeleteAsync();
                        purged = true;
                    }
                    catch (Exception ex)
                    {
                        // Attempts 0 to 5 log an info line and go round again; a failure on
                        // attempt 6 logs a warning with the exception text, and the loop ends.
                        if (attempt < ASYNC_WEBAPI_MAX_RETRY_COUNT)
                        {
                            PrxLog.WriteInfo("EntraIDProviderDirectory.DeleteUser directory={0} permanent purge of {1} not yet available (attempt {2}), retrying...",
                                        settings_.EntraID_Domain, username, attempt + 1);
                        }
                        else
                        {
                            PrxLog.WriteWarning("EntraIDProviderDirectory.DeleteUser directory={0} could not permanently purge {1} after {2} attempts: {3}",
                                        settings_.EntraID_Domain, username, attempt + 1, ex.Message);
                        }
                    }
                }

                PrxLog.WriteInfo("EntraIDProviderDirectory.DeleteUser directory={0} deleted user {1}, ID={2} (successfully purged={3})",
                            settings_.EntraID_Domain, username, userID, purged);

                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.DeleteUser exception in directory={0}", settings_.EntraID_Domain);
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Adds a named user to a named security group. The group id is resolved first and then the
        /// user id, and each fails with NOT_FOUND when unresolved. A membership already found among
        /// the user's direct groups returns Ok(true) without posting. Exceptions inside the try
        /// become a failed ApiResult through ExtractGraphError.
        /// </summary>
        public async Task<ApiResult<bool>> AddSecGroupMembership(string groupname, string username)
        {
            var graphServiceClient = GetGraphServiceClient();
            // Declared outside the try so that the error log can show whichever ids were resolved
            // before the failure, or null.
            string? userID = null;
            string? groupID = null;
            try
            {
                groupID = await LookupGroup(graphServiceClient, groupname);

                if (string.IsNullOrEmpty(groupID))
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.AddSecGroupMembership directory={0} error group {1} does not exist", settings_.EntraID_Domain, groupname);
                    return ApiResult<bool>.Fail("NOT_FOUND", "Group '" + groupname + "' not found");
                }

                userID = await LookupUser(graphServiceClient, username);

                if (string.IsNullOrEmpty(userID))
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.AddSecGroupMembership directory={0} error user {1} does not exist", settings_.EntraID_Domain, username);
                    return ApiResult<bool>.Fail("NOT_FOUND", "User '" + username + "' not found");
                }

                // Only the direct memberships on the first page that MemberOf returns are checked;
                // a group not found there leads to the add request below.
                var Users_item_memberOf_response = await graphServiceClient.Users[userID].MemberOf.GetAsync();
                if (Users_item_memberOf_response != null)
                {
                    if (Users_item_memberOf_response.Value?.FirstOrDefault(x => x.Id == groupID) != null)
                    {
                        PrxLog.WriteInfo("EntraIDProviderDirectory.AddSecGroupMembership directory={0} found user {1} ID={2} already in group {3} ID={4}", settings_.EntraID_Domain, username, userID, groupname, groupID);
                        return ApiResult<bool>.Ok(true);
                    }
                }

                // The reference names the user by a directoryObjects URL under the same Graph
                // endpoint and version the client uses, in the form
                // '{endpoint}v1.0/directoryObjects/{userID}'.
                var directoryObject = new ReferenceCreate
                {
                    OdataId = string.Format("{0}v1.0/directoryObjects/{1}", endpoints_.MicrosoftGraphEndpoint(settings_), userID),
                };
                await graphServiceClient.Groups[groupID].Members.Ref.PostAsync(directoryObject);

                PrxLog.WriteInfo("EntraIDProviderDirectory.AddSecGroupMembership directory={0} added user {1} ID={2} to group {3} ID={4}", settings_.EntraID_Domain, username, userID, groupname, groupID);

                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.AddSecGroupMembership exception in directory={0} for user {1} ID={2}, group {3} ID={4}", settings_.EntraID_Domain, username, userID, groupname, groupID);
                PrxLog.WriteException(ex);

                var (errCode, errMsg) = ExtractGraphError(ex);
                return ApiResult<bool>.Fail(errCode, $"Failed to add user {username} to group {groupname}: {errMsg}");
            }
        }

        /// <summary>
        /// Removes a user from a group by deleting the membership reference. An unresolved group or
        /// user fails here with code 'ARGS', not the NOT_FOUND used by AddSecGroupMembership. Graph
        /// errors from the delete become a failed ApiResult through ExtractGraphError.
        /// </summary>
        public async Task<ApiResult<bool>> RemoveSecGroupMembership(string groupname, string username)
        {
            var graphServiceClient = GetGraphServiceClient();
            try
            {
                string? groupID = await LookupGroup(graphServiceClient, groupname);

                if (string.IsNullOrEmpty(groupID))
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.RemoveSecGroupMembership directory={0} error group {1} does not exist", settings_.EntraID_Domain, groupname);
                    return ApiResult<bool>.Fail("ARGS", $"Cannot locate group {groupname}");
                }

                string? userID = await LookupUser(graphServiceClient, username);
                if (string.IsNullOrEmpty(userID))
                {
                    PrxLog.WriteInfo("EntraIDProviderDirectory.RemoveSecGroupMembership directory={0} error user {1} does not exist", settings_.EntraID_Domain, username);
                    return ApiResult<bool>.Fail("ARGS", $"Cannot locate user {username}");
                }

                await graphServiceClient.Groups[groupID].Members[userID].Ref.DeleteAsync();
                PrxLog.WriteInfo("EntraIDProviderDirectory.RemoveSecGroupMembership directory={0} removed user {1} from group {2}", settings_.EntraID_Domain, username, groupname);

                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("EntraIDProviderDirectory.RemoveSecGroupMembership exception in directory={0} for user {1} group {2}", settings_.EntraID_Domain, username, groupname);
                PrxLog.WriteException(ex);

                var (errCode, errMsg) = ExtractGraphError(ex);
                return ApiResult<bool>.Fail(errCode, $"Failed to remove user {username} from group {groupname}: {errMsg}");
            }
        }

        #endregion
        /////////////////////////////////////////////////////////////////////
        #endregion


    }
}
