/*
 * Gives synchronous callers access to an identity service. Directory queries go to a lazily
 * created PIMWebInterface, while OpenID Connect token work (userinfo lookup, refresh and
 * revocation) is done here with Duende.IdentityModel over one HttpClient shared by all instances.
 * Each synchronous wrapper runs the async call on the thread pool and blocks on its result, so
 * failures surface as AggregateException. Configuration must be filled in through the
 * configuration property before the first call that reaches Impl, because the web interface is
 * created at that point. ValidateToken ties the token methods together: it tries the access token,
 * falls back to a refresh, and maps the returned claims to a PIMAccount.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Duende.IdentityModel.Client;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Claims;
using Proxy.Interface.Log;
using Proxy.Identity.Log;
using Proxy.Identity.PIMInterfaceAbstract;

namespace Proxy.Identity.PIMInterfaceLib
{
    public class PIMInterface_v11
    {
        /// <summary>
        /// HRESULT carried by the COMExceptions that ValidateToken throws when it cannot obtain
        /// usable claims or identity values.
        /// </summary>
        private const int ClaimNotFoundHResult = unchecked((int)0x8A0C01DC);

        private PIMConfiguration configuration_;

        //  Keep one shared http client.
        static readonly object lock_ = new();
        /// <summary>
        /// Static, so every instance reuses one client and its default headers; GetSharedHttpClient
        /// creates it on first use.
        /// </summary>
        static HttpClient oidcHttpClient_ = null;

        public PIMInterface_v11()
        {
            // Sets a process-wide static in Duende.IdentityModel each time an instance is
            // constructed, so it affects all users of that library, not just this object.
            Duende.IdentityModel.Internal.TaskHelpers.CanConfigureAwaitFalse = false;

            configuration_ = new PIMConfiguration();
        }

        /// <summary>
        /// Created lazily by Impl and then kept for the life of this object; syncImpl_ guards only
        /// its creation.
        /// </summary>
        private IPIMInterfaceImpl impl_ = null;
        private readonly object syncImpl_ = new();

        private IPIMInterfaceImpl Impl
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the interface exists,
                // and the inner test stops two threads that both saw null from creating two web
                // interfaces.
                if (impl_ == null)
                {
                    lock (syncImpl_)
                    {
                        if (impl_ == null)
                        {
                            // Logs the URL and client as they are at first use; values assigned to
                            // configuration later do not appear in this line.
                            LogManager.PrxLog.WriteInfo("Instantiating PIMWebInterface against url={0} client={1}", configuration_.serverURL, configuration_.PIMAPIClient);
                            impl_ = new PIMWebInterface(configuration_);
                        }
                    }
                }
                return impl_;
            }
        }

        public IPIMConfiguration configuration { get { return configuration_; } }

        public string accountAuthorities
        {
            get
            {
                // Task.Run moves the await to a pool thread and .Result blocks the caller until it
                // finishes; the other synchronous wrappers below follow the same pattern.
                var response = Task.Run(async () => { return await Impl.GetAccountAuthorities(); });
                return response.Result;
            }
        }

        public string computerAuthorities
        {
            get
            {
                var response = Task.Run(async () => { return await Impl.GetComputerAuthorities(); });
                return response.Result;
            }
        }

        /// <summary>
        /// Sends the same request as SearchForAccounts but returns the concrete collection type
        /// instead of the interface.
        /// </summary>
        public PIMAccountCollectionNet SearchForAccounts_forNET(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
        {
            var response = Task.Run(async () => { return await Impl.SearchForAccounts(Authority, SearchText, Flags, SizeLimit); });
            return response.Result;
        }

        public IPIMAccountCollection SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
        {
            var response = Task.Run(async () => { return await Impl.SearchForAccounts(Authority, SearchText, Flags, SizeLimit); });
            return response.Result;
        }

        public string GetDistinguishedNameForComputer(string Authority, string MachineName)
        {
            var response = Task.Run(async () => { return await Impl.GetDistinguishedNameForComputer(Authority, MachineName); });
            return response.Result;
        }

        public string GetMembershipsForComputer(string Authority, string MachineName)
        {
            var response = Task.Run(async () => { return await Impl.GetMembershipsForComputer(Authority, MachineName); });
            return response.Result;
        }

        public string GetPIMOperationMode
        {
            get
            {
                var response = Task.Run(async () => { return await Impl.GetPIMOperationMode(); });
                return response.Result;
            }
        }

        public string GetPIMPreferUPNname
        {
            get
            {
                var response = Task.Run(async () => { return await Impl.GetPIMPreferUPNname(); });
                return response.Result;
            }
        }

        public string GetPIMRequireLDAPS
        {
            get
            {
                var response = Task.Run(async () => { return await Impl.GetPIMRequireLDAPS(); });
                return response.Result;
            }
        }

        public PRXCMNLib.IProxyNamedValues GetPIMSignonInfo()
        {
            var response = Task.Run(async () => { return await Impl.GetPIMSignonInfo(); });
            return response.Result;
        }
 
        //  Directory API
        public ApiResult<string> GetDirectoryAuthority()
        {
            var response = Task.Run(async () => { return await Impl.GetDirectoryAuthority(); });
            return response.Result;
        }

        public ApiResult<string[]> GetUsersInDirectory(string group=null)
        {
            var response = Task.Run(async () => { return await Impl.GetUsersInDirectory(group); });
            return response.Result;
        }

        public ApiResult<DirectoryUserInfo[]> GetUsersExInDirectory(string group=null)
        {
            var response = Task.Run(async () => { return await Impl.GetUsersExInDirectory(group); });
            return response.Result;
        }

        public ApiResult<DirectoryUserInfo>GetUserDetailsInDirectory(string username)
        {
            var response = Task.Run(async () => { return await Impl.GetUserDetailsInDirectory(username); });
            return response.Result;
        }

        public ApiResult<string[]> GetSecurityGroupsInDirectory()
        {
            var response = Task.Run(async () => { return await Impl.GetSecurityGroupsInDirectory(); });
            return response.Result;
        }

        public ApiResult<string> CreateSecGroupInDirectory(string group)
        {
            var response = Task.Run(async () => { return await Impl.CreateSecGroupInDirectory(group); });
            return response.Result;
        }

        public ApiResult<bool> DeleteSecGroupInDirectory(string group)
        {
            var response = Task.Run(async () => { return await Impl.DeleteSecGroupInDirectory(group); });
            return response.Result;
        }

        public ApiResult<string> CreateUserInDirectory(string username, string subscription=null)
        {
            var response = Task.Run(async () => { return await Impl.CreateUserInDirectory(username, subscription); });
            return response.Result;
        }

        public ApiResult<bool> DeleteUserInDirectory(string username)
        {
            var response = Task.Run(async () => { return await Impl.DeleteUserInDirectory(username); });
            return response.Result;
        }

        public ApiResult<bool> AddSecGroupMembershipInDirectory(string group, string username)
        {
            var response = Task.Run(async () => { return await Impl.AddSecGroupMembershipInDirectory(group, username); });
            return response.Result;
        }

        public ApiResult<bool> RemoveSecGroupMembershipInDirectory(string group, string username)
        {
            var response = Task.Run(async () => { return await Impl.RemoveSecGroupMembershipInDirectory(group, username); });
            return response.Result;
        }

        /// <summary>
        /// Needs at least one of the two tokens; a blank access token goes straight to the refresh
        /// path.
        /// </summary>
        public IPIMAccount ValidateToken(string accessToken, string refreshToken, out string groupMemberships)
        {
            IEnumerable<Claim> innerUserInfoClaims = null;

            LogManager.PrxLog.WriteInfo("ValidateToken(access={0}, refresh={1})", MaskToken(accessToken), MaskToken(refreshToken));

            if ((accessToken != null) && (accessToken.Length > 0))
            {
                try
                {
                    // Blocks on the task directly rather than through Task.Run. Any failure,
                    // including a discovery or network error, is logged and leaves the claims null
                    // so the refresh path can run.
                    innerUserInfoClaims = internalGetUserInfoClaims(accessToken).Result;
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteException(ex);
                }

                if (innerUserInfoClaims == null)
                {
                    LogManager.PrxLog.WriteWarning("ValidateToken(access={0}) failed getting claims", MaskToken(accessToken));
                }
            }

            // Runs only when the access token produced no claims; the new access token replaces
            // accessToken, so the later warning masks the refreshed value.
            if ((innerUserInfoClaims == null) && (refreshToken != null) && (refreshToken.Length > 0))
            {
                try
                {
                    string refreshTokenOut;
                    // RefreshToken throws, wrapped in AggregateException, when the token endpoint
                    // rejects the request, and the catch below logs it.
                    accessToken = RefreshToken(refreshToken, out refreshTokenOut);

                    LogManager.PrxLog.WriteInfo("ValidateToken used refreshToken to get new accessToken={0}", MaskToken(accessToken));

                    innerUserInfoClaims = internalGetUserInfoClaims(accessToken).Result;
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteException(ex);
                }

                if (innerUserInfoClaims == null)
                {
                    LogManager.PrxLog.WriteWarning("ValidateToken(refresh={0}) failed refreshing token", MaskToken(refreshToken));
                }
            }

            if (innerUserInfoClaims == null)
            {
                // The out parameter must be assigned before throwing.
                groupMemberships = "";

                LogManager.PrxLog.WriteWarning("ValidateToken(access={0}) failed getting claims, userInfoClaims==null", MaskToken(accessToken));

                // Callers receive a COMException with ClaimNotFoundHResult, not the underlying
                // HTTP or token error, which appears only in the log.
                throw new System.Runtime.InteropServices.COMException("UserInfo claims is null - invalid token", ClaimNotFoundHResult);
            }

            //  Get all needed claims ...
            string accountID = "";
            string authority = "";
            string username = "";
            string name = "";
            string email = "";
            groupMemberships = "";
            // Maps claims to account fields, and a later duplicate of an unconditional claim type
            // overwrites an earlier one. Example: claims name="Display", sub="s1" and
            // PIMauthority="A" with no accountName give username "", friendly name "Display",
            // accountID "s1" and authority "A".
            foreach (var claim in innerUserInfoClaims)
            {
                if (claim.Type == "sub")
                {
                    accountID = claim.Value;
                }
                else if (claim.Type == "accountName")
                {
                    // accountName is taken unconditionally, so it overrides a username filled
                    // earlier from the name URI claim.
                    username = claim.Value;
                }
                else if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")
                {
                    //  Support OIDC services that still use 'name'
                    if (String.IsNullOrEmpty(username))
                    {
                        username = claim.Value;
                    }
                }
                else if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")
                {
                    email = claim.Value;
                }
                else if (claim.Type == "displayName")
                {
                    name = claim.Value;
                }
                else if (claim.Type == "name")
                {
                    //  Support OIDC services that still use 'name'
                    if (String.IsNullOrEmpty(username))
                    {
                        // This fills the friendly name, yet the guard tests username. A name claim
                        // that arrives after accountName is ignored, and a later displayName
                        // overwrites one that arrives earlier.
                        name = claim.Value;
                    }
                }
                else if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/groups")
                {
                    // The groups claim is copied as a single raw string, and if several groups
                    // claims are present only the last is kept.
                    groupMemberships = claim.Value;
                }
                else if (claim.Type == "PIMauthority")
                {
                    authority = claim.Value;
                }
            }

            // sub and PIMauthority are the only required claims; username, friendly name and email
            // may stay empty.
            if (String.IsNullOrWhiteSpace(accountID) || String.IsNullOrWhiteSpace(authority))
            {
                throw new System.Runtime.InteropServices.COMException("AccountID or Authority is blank - invalid data", ClaimNotFoundHResult);
            }

            // Accounts built from tokens are always marked as non-groups.
            return new PIMAccount(username, authority, name, email, accountID, false);
        }

        public string RefreshToken(string refreshTokenIn, out string refreshTokenOut)
        {
            // Blocks on the async refresh; Item1 is the new access token and Item2 the new refresh
            // token.
            var response = internalRefreshToken(refreshTokenIn).Result;
            refreshTokenOut = response.Item2;
            return response.Item1;
        }

        public async Task<Tuple<string, string>> RefreshTokenAsync(string refreshTokenIn)
        {
            // Unlike RefreshToken, awaiting here surfaces the original exception instead of an
            // AggregateException.
            return await internalRefreshToken(refreshTokenIn);
        }

        public async Task RevokeTokenAsync(string token)
        {
            await internalRevokeToken(token);
        }

        private static string MaskToken(string token)
        {
            // Reports only whether a token was present, so log lines that use it do not include
            // token text.
            return String.IsNullOrEmpty(token) ? "<empty>" : "<redacted>";
        }

        private HttpClient GetSharedHttpClient()
        {
            lock (lock_)
            {
                // Runs under lock_, so concurrent first callers create only one client and TLS
                // setup runs once per process.
                if (oidcHttpClient_ == null)
                {
                    // Set TLS protocol once
                    TLSEnvironment.ConfigureTLSSecureProtocol();

                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("User-Agent", "Chrome/142 (Windows NT) HttpClient/PIMInterfaceLib");
                    oidcHttpClient_ = client;
                }

                return oidcHttpClient_;
            }
        }

        private async Task<IEnumerable<Claim>> internalGetUserInfoClaims(string token)
        {
            //  Get OpenID Discovery Information
            PIMDiscoveryInformation info = Impl.GetDiscoveryInformation();
            // A discovery failure is reported as a null result rather than an exception, and
            // ValidateToken then treats it like an invalid token.
            if (info == null)
            {
                LogManager.PrxLog.WriteInfo("GetUserInfoClaims: error! DiscoveryInfo == null with server={0}", configuration.serverURL);
                return null;
            }

            //  Retrieve users profile claims
            UserInfoResponse response = await GetSharedHttpClient().GetUserInfoAsync(new UserInfoRequest
            {
                Address = info._UserInfoEndpoint,
                Token = token
            });

            //  Check for errors in response
            if (response.IsError)
            {
                LogManager.PrxLog.WriteError("GetUserInfoClaims: error! Type={1} Error={0}", response.Error, response.ErrorType);
                LogManager.PrxLog.WriteError("GetUserInfoClaims: Endpoint={0} token={1}", info._UserInfoEndpoint, MaskToken(token));
                if (response.Json.ToString().Length > 0)
                {
                    LogManager.PrxLog.WriteError("GetUserInfoClaims: JSON = {0}", response.Json.ToString());
                }

                return null;
            }

            foreach (var claim in response.Claims)
            {
                // Each claim type and value is written at info level without masking.
                LogManager.PrxLog.WriteInfo("Claim({0}) => {1}", claim.Type, claim.Value);
            }

            return response.Claims;
        }

        private async Task<Tuple<string, string>> internalRefreshToken(string token)
        {
            //  Get OpenID Discovery Information
            PIMDiscoveryInformation info = Impl.GetDiscoveryInformation();

            if ( info == null)
            {
                LogManager.PrxLog.WriteInfo("RefreshToken: error! DiscoveryInfo == null with server={0}", configuration.serverURL);
                return null;
            }

            //  Request new token with old token
            var additionalValues = new Parameters();
            additionalValues.Add("grant_type", "refresh_token", Duende.IdentityModel.Client.ParameterReplaceBehavior.None);
            additionalValues.Add("refresh_token", token, Duende.IdentityModel.Client.ParameterReplaceBehavior.None);

            // Authenticates as the configured client, using PIMAPIClient as the client id and
            // PIMAPIKey as the client secret.
            TokenResponse response = await GetSharedHttpClient().RequestTokenAsync(new TokenRequest
            {
                Address = info._TokenEndpoint,
                GrantType = "refresh_token",

                ClientId = configuration.PIMAPIClient,
                ClientSecret = configuration.PIMAPIKey,
                Parameters = additionalValues
            });

            //  Check for errors in response
            if (response.IsError)
            {
                LogManager.PrxLog.WriteError("RefreshToken: error! Type={0} Error={1}", response.ErrorType, response.Error);
                LogManager.PrxLog.WriteError("RefreshToken: error! Description={0}", response.ErrorDescription);
                LogManager.PrxLog.WriteError("RefreshToken: error! Endpoint={0} Client={1}", info._TokenEndpoint, configuration.PIMAPIClient);
                if (response.Json.ToString().Length > 0)
                {
                    LogManager.PrxLog.WriteError("RefreshToken: error! JSON = {0}", response.Json.ToString());
                }

                // A transport-level failure rethrows the exception the library captured; a
                // protocol error from the server becomes a plain Exception carrying only
                // response.Error.
                if (response.ErrorType == ResponseErrorType.Exception)
                {
                    LogManager.PrxLog.WriteException(response.Exception);

                    throw response.Exception;
                }
                else
                {
                    throw new Exception(response.Error);
                }
            }

            LogManager.PrxLog.WriteInfo("TokenResponse.AccessToken = {0}", MaskToken(response.AccessToken));
            LogManager.PrxLog.WriteInfo("TokenResponse.RefreshToken = {0}", MaskToken(response.RefreshToken));

            // Keeps the access token first and the refresh token second, matching how RefreshToken
            // unpacks the tuple.
            return new Tuple<string, string>(response.AccessToken, response.RefreshToken);
        }

        private async Task internalRevokeToken(string token)
        {
            //  Get OpenID Discovery Information
            PIMDiscoveryInformation info = Impl.GetDiscoveryInformation();

            // With no discovery information the revocation is skipped after logging, and the
            // method still completes normally.
            if (info == null)
            {
                LogManager.PrxLog.WriteInfo("RevokeToken: error! DiscoveryInfo == null with server={0}", configuration.serverURL);
                return;
            }

            // The revocation response is not examined, so the task completes whether or not the
            // server accepted the revocation.
            await GetSharedHttpClient().RevokeTokenAsync(new TokenRevocationRequest
            {
                Address = info._RevocationEndpoint,

                ClientId = configuration.PIMAPIClient,
                ClientSecret = configuration.PIMAPIKey,
                Token = token
            });
        }
    }
}
