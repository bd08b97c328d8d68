using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Proxy.Identity.PIMInterfaceAbstract;
using Proxy.Identity.Log;
using Duende.IdentityModel.Client;
using System.Net.Http.Headers;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// Web interface to PIM, implements IPIMInterface methods.
    /// </summary>
    public class PIMWebInterface : IPIMInterfaceImpl
    {
        // Shared HTTP client configuration for all instances.
        // This prevents socket exhaustion by reusing a single HttpClient per process.
        // https://learn.microsoft.com/en-us/dotnet/fundamentals/networking/http/httpclient-guidelines
        private static object lock_ = new object();
        /// <summary>
        /// This is null until the first request, and it is set back to null to force a rebuild
        /// after a 401 or a failure.
        /// </summary>
        private static HttpClient sharedHttpClient_ = null;

        // Token caching - shared across all instances to maximize cache hits.
        // Access token is buffered by up to 30 seconds to avoid mid-flight expiration.
        private static int s_cacheBuffer = 30;
        /// <summary>
        /// One token serves every instance in the process, whichever configuration each was built
        /// with.
        /// </summary>
        private static string s_access_token = string.Empty;
        /// <summary>
        /// MinValue counts as expired, so the first call always requests a token.
        /// </summary>
        private static DateTime s_access_token_expiration = DateTime.MinValue;

        private IPIMConfiguration pimconfiguration_;
        private PIMDiscoveryInformation pimdiscoveryinfo_;
        private async Task<HttpClient> GetSharedHttpClient()
        {
            // The token is fetched before the lock is taken because C# does not allow await inside
            // a lock block.
            string bearerToken = await ComputeBearerTokenValue();

            lock (lock_)
            {
                if (sharedHttpClient_ == null)
                {
                    // This runs only when a client is being built, before its first request.
                    TLSEnvironment.ConfigureTLSSecureProtocol();
                    sharedHttpClient_ = new HttpClient
                    {
                        Timeout = TimeSpan.FromSeconds(120)
                    };

                    HttpClient client = sharedHttpClient_;
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("User-Agent", @"Chrome/142 (Windows NT) HttpClient/PIMInterfaceLib");
                    // The default Authorization header is set only while the client is being built;
                    // each request also carries the current token on its own message.
                    sharedHttpClient_.SetBearerToken(bearerToken);
                }

                return sharedHttpClient_;
            }
        }

        /// <summary>
        /// Construct an instance of a PIMWebInterface class using the indicated configuration.
        /// </summary>
        /// <param name="configuration">IPIMConfiguration which provides configuration information on how to connect to the service.</param>
        public PIMWebInterface(IPIMConfiguration configuration)
        {
            pimconfiguration_ = configuration;
        }

        /// <summary>
        /// Encode a user name and password into a string suitable for supplying as
        /// the Credential member of a PIMOptions structure.
        /// </summary>
        /// <param name="userName">Name of a user.</param>
        /// <param name="password">Password the user.</param>
        /// <returns>An encoding of the credential suitable for supplying to the interface.</returns>
        private static string EncodeCredential(string userName, string password)
        {
            // Each part is URL-encoded before joining, so a colon inside the user name cannot
            // shift the split point. User "u" with password "p" gives "u:p", which becomes "dTpw".
            Encoding utf8 = Encoding.UTF8;
            string toEncode = string.Format("{0}:{1}", UrlEncoder.Default.Encode(userName), UrlEncoder.Default.Encode(password));
            string retVal = Convert.ToBase64String(utf8.GetBytes(toEncode));
            return retVal;
        }

        /// <summary>
        /// Compute a bearer token string to use in HttpClient authorization.
        /// </summary>
        /// <returns></returns>
        private async Task<string> ComputeBearerTokenValue()
        {
            // Check if we have a valid cached token (thread-safe read)
            lock (lock_)
            {
                // The lock is released before the network request, so several callers that find
                // the cache expired may each fetch a token. Each one overwrites the cache, and the
                // last write stays.
                if (s_access_token_expiration > DateTime.UtcNow)
                {
                    return s_access_token;
                }
            }
            
            // The token request uses its own short-lived client rather than the shared one,
            // because GetSharedHttpClient calls this method first and the token request must not
            // carry a bearer header. The client is disposed when the request is done.
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("User-Agent", "Chrome/142 (Windows NT) HttpClient/PIMInterfaceLib");

                // Get a JWT token from the identity server.
                TokenResponse rspTokenMemberId = await client.RequestClientCredentialsTokenAsync(
                        new ClientCredentialsTokenRequest
                        {
                            Address = pimconfiguration_.serverURL + "connect/token",

                            ClientId = pimconfiguration_.PIMAPIClient,

                            ClientSecret = pimconfiguration_.PIMAPIKey,

                            Scope = "api.identity",
                        });

                // Was there an error hitting the server or processing the result?
                if (rspTokenMemberId.IsError)
                {
                    LogManager.PrxLog.WriteError("Error in ComputeBearerTokenValue hitting {0}",
                        pimconfiguration_.serverURL + "connect/token");
                    LogManager.PrxLog.WriteError(rspTokenMemberId.Error + "; " + rspTokenMemberId.ErrorDescription,
                        new object[0]);
                    if (rspTokenMemberId.Exception != null)
                        LogManager.PrxLog.WriteException(rspTokenMemberId.Exception);
                    // Nothing is cached on this path. In GetStringResultFromIdMgr the exception is
                    // caught, the cache is cleared, and the exception is rethrown.
                    throw new HttpRequestException(
                        rspTokenMemberId.Error + "; " + rspTokenMemberId.HttpErrorReason + "; " + rspTokenMemberId.ErrorDescription);
                }

                // Extract access token and calculate expiration time
                string accessToken = string.Empty;
                DateTime newExpiration = DateTime.UtcNow;
                try
                {
                    // If access_token or expires_in is missing, GetProperty throws
                    // KeyNotFoundException. That is caught below, and nothing is cached.
                    JsonElement? tokenDescriptor = JsonDocument.Parse(rspTokenMemberId.Raw)?.RootElement;
                    accessToken = tokenDescriptor?.GetProperty("access_token").GetString();
                    // expires_in must be integer text. "3600" parses, but 3600.5 throws
                    // FormatException and ends in the catch below.
                    int expires_in = int.Parse(tokenDescriptor?.GetProperty("expires_in").ToString());
                    // Cache the token for (expires_in - cacheBuffer) seconds, with a minimum buffer floor.
                    // For short-lived tokens (60s), use 10% buffer instead of fixed 30s to avoid instant expiration.
                    newExpiration = DateTime.UtcNow.AddSeconds(expires_in - Math.Min(s_cacheBuffer, expires_in / 10));
                }
                catch (Exception exInner)
                {
                    // Invalid JSON response: treat as failure, do not use defaults
                    LogManager.PrxLog.WriteError("ComputeBearerTokenValue failed with exception");
                    LogManager.PrxLog.WriteException(exInner);
                    LogManager.PrxLog.WriteError("JSON content length = {0}", rspTokenMemberId.Raw?.Length ?? 0);
                    // The exception leaves the cache unchanged, so the next call requests a token
                    // again.
                    throw new InvalidOperationException("Invalid JSON response", exInner);
                }

                // Update cache atomically (single lock acquisition)
                lock (lock_)
                {
                    // Token and expiry are written under one lock so a reader never pairs a new
                    // expiry with the old token.
                    s_access_token = accessToken;
                    s_access_token_expiration = newExpiration;
                    return accessToken;
                }
            }
        }

        /// <summary>
        /// Get the discovery information from the service, initializing pimdiscoveryinfo_ on first use.
        /// </summary>
        /// <returns>A PIMDiscoveryInformation object with the specified values from the service.</returns>
        public PIMDiscoveryInformation GetDiscoveryInformation()
        {
            // The lock is on the configuration object, so instances sharing one configuration also
            // share this lock.
            lock (pimconfiguration_)
            {
                if (pimdiscoveryinfo_ == null)
                {
                    try
                    {
                        this.pimdiscoveryinfo_ = new PIMDiscoveryInformation(this.pimconfiguration_.serverURL);
                        // This blocks on Init, so callers reach it through Task.Run to keep the
                        // blocking wait off their own thread. A failure is logged, and the
                        // discovery object is returned as it stands.
                        Int64 result = this.pimdiscoveryinfo_.Init().Result;
                    }
                    catch (Exception ex)
                    {
                        // Let this go, we just wont know the available APIs
                        LogManager.PrxLog.WriteError("PIMWebInterface::GetDiscoveryInformation failed on discovery:");
                        LogManager.PrxLog.WriteException(ex);
                    }
                }
            }
            return this.pimdiscoveryinfo_;
        }

        /// <summary>
        /// Get the result string from either the query or command interface to the identity manager service.
        /// This method waits for the result so that factors such as session tokens can be later read from this object.
        /// </summary>
        /// <returns>The result string from the most recent query or command.</returns>
        private async Task<string> GetStringResultFromIdMgr(string urlSuffix)
        {
            try
            {
                // Retry loop to handle token expiration (401) with automatic renewal
                int retryCount = 0;
                // Each call sends at most two GETs. A 401 drops the cached client and token, and
                // the second pass builds both again. A second 401 leaves the loop and reaches the
                // throw below.
                while (retryCount < 2)
                {
                    HttpClient client = await GetSharedHttpClient();
                    string bearerToken = await ComputeBearerTokenValue();
                    // serverURL is joined directly to the suffix, so it must end with a slash for
                    // paths like "api/..." to resolve. The same applies to "connect/token".
                    Uri uri = new Uri(this.pimconfiguration_.serverURL + urlSuffix);
                    HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, uri);
                    req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                    HttpResponseMessage rsp = await client.SendAsync(req);

                    // Check for 401 Unauthorized - invalidate token and retry
                    if (rsp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        LogManager.PrxLog.WriteError("PIMWebInterface::GetStringResultFromIdMgr({0}) got status={1}, retrying...",
                            urlSuffix, rsp.StatusCode);

                        // Force token refresh by invalidating both client and token cache
                        lock (lock_)
                        {
                            // The next GetSharedHttpClient builds a new client and sets the Accept
                            // and User-Agent headers again.
                            sharedHttpClient_ = null; // Force new client with fresh token
                            s_access_token_expiration = DateTime.MinValue; // Force token refresh
                        }
                        // Continue to retry loop - will get fresh client and token
                        retryCount++;
                        continue;
                    }

                    // Check for non-success status codes
                    if (rsp.StatusCode != HttpStatusCode.OK)
                    {
                        // Any status other than 200, including other 2xx codes, is treated as
                        // failure. The catch below also drops the cached client and token.
                        throw new HttpRequestException(string.Format("PIMWebInterface::GetStringResultFromIdMgr({0}) http error StatusCode={1}", urlSuffix, rsp.StatusCode));                        
                    }

                    string rspstr = rsp.Content.ReadAsStringAsync().Result;
                    // An empty body comes back as string.Empty, never null.
                    return ((rspstr == null) || rspstr.Length == 0) ? string.Empty : rspstr;
                }

                // If we exhausted retries, throw an exception
                throw new HttpRequestException(string.Format("PIMWebInterface::GetStringResultFromIdMgr({0}) http error StatusCode={1}", urlSuffix, HttpStatusCode.Unauthorized));
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::GetStringResultFromIdMgr({0}) threw exception:", urlSuffix);
                LogManager.PrxLog.WriteException(exp);
                
                // Invalidate cached client and token on communication failure
                lock (lock_)
                {
                    // Any failure here, including a timeout after the 120 s client limit, forces a
                    // fresh client and token on the next call before the exception is rethrown.
                    sharedHttpClient_ = null;
                    s_access_token_expiration = DateTime.MinValue;
                }
                throw;
            }
        }

        /// <summary>
        /// One options instance is reused because JsonSerializerOptions caches type metadata after
        /// first use.
        /// </summary>
        private static readonly JsonSerializerOptions s_apiResultJsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Deserialize a JSON response into an ApiResult object, with proper error handling and logging.
        /// </summary>
        /// <typeparam name="T">The data type to deserialize into ApiResult.Data</typeparam>
        /// <param name="json">The JSON string to deserialize</param>
        /// <param name="methodName">The name of the method making the request, for logging purposes</param>
        /// <returns>An ApiResult object deserialized from the JSON response</returns>
        private ApiResult<T> DeserializeApiResult<T>(string json, string methodName)
        {
            // Handle empty response
            if (string.IsNullOrEmpty(json))
            {
                // The UserMgmt callers get one of four results: EMPTY_RESPONSE, INVALID_JSON,
                // NULL_RESULT, or the server's own ApiResult.
                LogManager.PrxLog.WriteError("{0}: Empty response from AuthMgr", methodName);
                return new ApiResult<T>
                {
                    Success = false,
                    ErrorCode = "EMPTY_RESPONSE",
                    ErrorMessage = "Empty response from AuthMgr"
                };
            }

            // Attempt deserialization
            ApiResult<T> result;
            try
            {
                // The case-insensitive options let "success" and "Success" both map to
                // ApiResult.Success.
                result = JsonSerializer.Deserialize<ApiResult<T>>(json, s_apiResultJsonOptions);
            }
            catch (JsonException ex)
            {
                // At most 500 characters are logged, e.g. an 800-character body logs its first 500
                // followed by "...".
                string truncatedJson = json.Length > 500 ? json.Substring(0, 500) + "..." : json;
                LogManager.PrxLog.WriteError("{0}: Invalid JSON response: {1}", methodName, truncatedJson);
                return new ApiResult<T>
                {
                    Success = false,
                    ErrorCode = "INVALID_JSON",
                    ErrorMessage = "Invalid response from AuthMgr: " + ex.Message
                };
            }

            // Handle null result (can happen with certain malformed JSON)
            if (result == null)
            {
                // The JSON literal null deserializes to a null reference without throwing.
                LogManager.PrxLog.WriteError("{0}: Null result after deserialization", methodName);
                return new ApiResult<T>
                {
                    Success = false,
                    ErrorCode = "NULL_RESULT",
                    ErrorMessage = "Null response from AuthMgr"
                };
            }

            // Log failures from the server
            if (!result.Success)
            {
                // Log what we have, falling back to defaults for missing fields
                string errorCode = result.ErrorCode ?? "UNKNOWN";
                string errorMessage = result.ErrorMessage ?? "Unknown error";
                LogManager.PrxLog.WriteError("{0} failed: [{1}] {2}", methodName, errorCode, errorMessage);
            }

            // A server-reported failure is returned as the server sent it, with Success false and
            // its own ErrorCode.
            return result;
        }

        /// <summary>
        /// Gets the account authorities that are available to this user.
        /// </summary>
        /// <returns>A list of the authorities, as comma-separated string of names.</returns>
        public async Task<string> GetAccountAuthorities()
        {
            string authorities = "";
            try
            {
                string jsonString = await GetStringResultFromIdMgr(@"api/AccountAuthorities");

                // Deserializes the data into a list of strings
                List<string> authorityList = JsonSerializer.Deserialize<List<string>>(jsonString);

                // Joins the names with commas
                foreach (string authorityUrl in authorityList)
                {
                    // ["a","b"] becomes "a,b"; an empty list gives "".
                    if (authorities.Length > 0) authorities += ",";
                    authorities += authorityUrl;
                }  // end foreach
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetAccountAuthorities threw exception:");
                LogManager.PrxLog.WriteException(exp);
                throw;
            }
            LogManager.PrxLog.WriteInfo("GetAccountAuthorities returning '{0}'",authorities);
            return authorities;
        }

        /// <summary>
        /// Gets the computer authorities that are available to this user.
        /// </summary>
        /// <returns>A list of the authorities, as comma-separated string of names.</returns>
        public async Task<string> GetComputerAuthorities()
        {
            string authorities = "";
            try
            {
                string jsonString = await GetStringResultFromIdMgr(@"api/ComputerAuthorities");

                // Deserializes the data into a list of strings
                List<string> authorityList = JsonSerializer.Deserialize<List<string>>(jsonString);

                // Joins the names with commas
                foreach (string authorityUrl in authorityList)
                {
                    if (authorities.Length > 0) authorities += ",";
                    authorities += authorityUrl;
                }  // end foreach
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetComputerAuthorities threw exception:");
                LogManager.PrxLog.WriteException(exp);
                throw;
            }
            LogManager.PrxLog.WriteInfo("GetComputerAuthorities returning '{0}'",authorities);
            return authorities;
        }

        /// <summary>
        /// Search for accounts in the indicated authority with matching properties.
        /// </summary>
        /// <param name="Authority">URI of service authority to consult. If empty, use all.</param>
        /// <param name="SearchText">The text to match as the searched-for account. May have wild cards</param>
        /// <param name="Flags">How should we interpret that search text. May contradict operation name, but operation
        /// name trumps these flags.</param>
        /// <param name="SizeLimit">Maximum number of accounts that should be returned, 0 for no limit.</param>
        /// <returns>A PIMAccountCollection of the matching accounts.</returns>
        public async Task<PIMAccountCollectionNet> SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
        {
            try
            {
                // WebUtility.UrlEncode returns null for null, which interpolates as empty, so a
                // null Authority is sent as "Authority=". Flags is sent as its enum name text.
                string url = $"api/SearchForAccounts?Authority={WebUtility.UrlEncode(Authority)}&SearchText={WebUtility.UrlEncode(SearchText)}&Flags={Flags}&SizeLimit={SizeLimit}";
                string jsonString = await GetStringResultFromIdMgr(url);

                // Default options are case-sensitive, so JSON property names must match PIMAccount
                // member names exactly.
                IEnumerable<PIMAccount> accounts = JsonSerializer.Deserialize<List<PIMAccount>>(jsonString);
                PIMAccountCollectionNet retVal = new PIMAccountCollectionNet(accounts);
                return retVal;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::PIMWebInterface::SearchForAccounts threw exception:");
                LogManager.PrxLog.WriteException(exp);
                throw;
            }
        }

        /// <summary>
        /// Return the DistinguishedName of the indicated computer if it exists in the indicated
        /// authority, null otherwise.
        /// </summary>
        /// <param name="Authority">Name of the authority. If empty, use any.</param>
        /// <param name="MachineName">Name of the computer.</param>
        /// <returns>The indicated computer, null if there is no such account of if the Authority name is given but not supported.</returns>
        public async Task<string> GetDistinguishedNameForComputer(string Authority, string MachineName)
        {
            try
            {
                string url = $"api/DistinguishedNameForComputer?Authority={WebUtility.UrlEncode(Authority)}&MachineName={WebUtility.UrlEncode(MachineName)}";
                string retVal = await GetStringResultFromIdMgr(url);
                // Decode the plain JSON string response; JSON null gives a null reference
                return retVal.Length == 0 ? retVal : JsonSerializer.Deserialize<string>(retVal);
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetDistinguishedNameForComputer threw exception:");
                LogManager.PrxLog.WriteException(exp);
                throw;
            }
        }

        /// <summary>
        /// Return the PIM operation mode.
        /// </summary>
        /// <returns>The PIM operation mode string.</returns>
        public async Task<string> GetPIMOperationMode()
        {
            try
            {
                // Task.Run keeps the blocking .Result inside GetDiscoveryInformation off the
                // caller's thread.
                PIMDiscoveryInformation info = await Task.Run(() => GetDiscoveryInformation());
                if (info == null)
                {
                    throw new Exception("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_ == null)");
                }
                // Null or empty values throw, so this caller gets an exception where PreferUPNname
                // and RequireLDAPS get a default.
                if (info._PIMOperationMode == null)
                {
                    throw new Exception("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_._PIMOperationMode == null)");
                }
                if (info._PIMOperationMode == "")
                {
                    throw new Exception("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_._PIMOperationMode == '')");
                }
                LogManager.PrxLog.WriteInfo("GetPIMOperationMode returning '{0}'", info._PIMOperationMode);
                return info._PIMOperationMode;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetPIMOperationMode threw exception:");
                LogManager.PrxLog.WriteException(exp);
                throw;
            }
        }

        /// <summary>
        /// Return the PIM's value of PreferUPNname to be used to find other UserManager attribute values.
        /// </summary>
        /// <returns>PIM's value of PreferUPNname to be used to find other UserManager attribute values.</returns>
        public async Task<string> GetPIMPreferUPNname()
        {
            try
            {
                PIMDiscoveryInformation info = await Task.Run(() => GetDiscoveryInformation());
                if (info == null)
                {
                    throw new Exception("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_ == null)");
                }
                if (info._PIMPreferUPNname == null)
                {
                    throw new Exception("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_._PIMPreferUPNname == null)");
                }
                if (info._PIMPreferUPNname == "")
                {
                    throw new Exception("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_._PIMPreferUPNname == '')");
                }
                LogManager.PrxLog.WriteInfo("GetPIMPreferUPNname returning '{0}'", info._PIMPreferUPNname);
                return info._PIMPreferUPNname;
            }
            catch (Exception exp)
            {
                // Any failure, including missing discovery, yields the string "True" and is logged
                // only at info level.
                LogManager.PrxLog.WriteInfo("GetPIMPreferUPNname returning 'True' as default value. Lookup error: {0}", exp.Message);
                return "True";
            }
        }

        /// <summary>
        /// Return the PIM's boolean value of RequireLDAPS for reading the Directory
        /// </summary>
        /// <returns>PIM's boolean value of RequireLDAPS for reading the Directory</returns>
        public async Task<string> GetPIMRequireLDAPS()
        {
            try
            {
                PIMDiscoveryInformation info = await Task.Run(() => GetDiscoveryInformation());
                if (info == null)
                {
                    throw new Exception("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_ == null)");
                }
                if (info._PIMRequireLDAPS == null)
                {
                    throw new Exception("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_._PIMRequireLDAPS == null)");
                }
                if (info._PIMRequireLDAPS == "")
                {
                    throw new Exception("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_._PIMRequireLDAPS == '')");
                }
                LogManager.PrxLog.WriteInfo("GetPIMRequireLDAPS returning '{0}'", info._PIMRequireLDAPS);
                return info._PIMRequireLDAPS;
            }
            catch (Exception exp)
            {
                // Any failure yields the string "False" and is logged only at info level.
                LogManager.PrxLog.WriteInfo("GetPIMRequireLDAPS returning 'False' as default value. Lookup error: {0}", exp.Message);
                return "False";
            }
        }

        /// <summary>
        /// Return the PIM information that must later be supplied to the initialization call
        /// for PIM signon.
        /// </summary>
        /// <returns>The signon information as IProxyNamedValues.</returns>
        public async Task<PRXCMNLib.IProxyNamedValues> GetPIMSignonInfo()
        {
            PRXCMNLib.IProxyNamedValuesEdit result;
            try
            {
                PIMDiscoveryInformation info = await Task.Run(() => GetDiscoveryInformation());
                if (info == null)
                {
                    throw new Exception("GetPIMSignonInfo has no discovery information (pimdiscoveryinfo_ == null)");
                }
                // This needs to be a new instance for each call to GetPIMSignonInfo because PIMInterface component
                // gets away with changing things in what it is given.  If we return a shared instance, then it can
                // trash all kinds of stuff on subsequent calls.  (Examples of things that PIM changes or deletes on this:
                // it changes SignonAs to "Machine Account Signon", and if it doesn't exist it'll say "Unauthorized.")
                result = (PRXCMNLib.IProxyNamedValuesEdit)new PRXCMNLib.ProxyNamedValues();
                // The discovery root must be a JSON object, or EnumerateObject throws.
                // JsonElement.ToString gives string values without quotes and other values as raw
                // JSON text, e.g. {"a":"x","b":5} gives "x" and "5".
                foreach(var item in info.Json.Value.EnumerateObject())
                {
                    result.Add(item.Name, item.Value.ToString());
                }
                LogManager.PrxLog.WriteInfo("GetPIMSignonInfo returning {0} values", result.Count);
                return result;
             }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetPIMSignonInfo threw exception:");
                LogManager.PrxLog.WriteException(exp);
                throw;
            }
        }

        /// <summary>
        /// Return comma-separated string of UPN's of groups of which the indicated machine is a member.
        /// </summary>
        /// <param name="Authority">URI of service authority to consult. If empty, use all.</param>
        /// <param name="MachineName">Machine whose group memberships we want.</param>
        /// <returns>List of memberships separated by commas.</returns>
        public async Task<string> GetMembershipsForComputer(string Authority, string MachineName)
        {
            try
            {
                string url = $"api/MembershipsForComputer?Authority={WebUtility.UrlEncode(Authority)}&MachineName={WebUtility.UrlEncode(MachineName)}";
                string retVal = await GetStringResultFromIdMgr(url);
                // Decode the plain JSON string response; JSON null gives a null reference
                return retVal.Length == 0 ? retVal : JsonSerializer.Deserialize<string>(retVal);
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetMembershipsForComputer threw exception:");
                LogManager.PrxLog.WriteException(exp);
                throw;
            }
        }

        // UserMgmt methods
        // These methods call AuthMgr UserMgmt endpoints which return ApiResult-wrapped responses.
        // DeserializeApiResult<T> logs failures automatically; do not log again.

        public async Task<ApiResult<string>> GetDirectoryAuthority()
        {
            try
            {
                string jsonString = await GetStringResultFromIdMgr(@"api/usermgmt/Authority");
                ApiResult<string> result = this.DeserializeApiResult<string>(jsonString, "GetDirectoryAuthority");
                // DeserializeApiResult<T> logs failures; only log success here
                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0} returning '{1}'", "GetDirectoryAuthority", result.Data ?? "");
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "GetDirectoryAuthority");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<string>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<string[]>> GetUsersInDirectory(string group = null)
        {
            try
            {
                // A null or empty group requests the unfiltered list, and any other value is
                // URL-encoded into groupname.
                string jsonString = string.IsNullOrEmpty(group)
                    ? @"api/usermgmt/Users"
                    : @"api/usermgmt/Users?groupname=" + WebUtility.UrlEncode(group);

                string response = await GetStringResultFromIdMgr(jsonString);
                ApiResult<string[]> result = this.DeserializeApiResult<string[]>(response, "GetUsersInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}) returning {2} users", "GetUsersInDirectory", group ?? "null", result.Data?.Length ?? 0);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "GetUsersInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<string[]>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<DirectoryUserInfo[]>> GetUsersExInDirectory(string group = null)
        {
            try
            {
                string jsonString = string.IsNullOrEmpty(group)
                    ? @"api/usermgmt/UsersEx"
                    : @"api/usermgmt/UsersEx?groupname=" + WebUtility.UrlEncode(group);

                string response = await GetStringResultFromIdMgr(jsonString);
                ApiResult<DirectoryUserInfo[]> result = this.DeserializeApiResult<DirectoryUserInfo[]>(response, "GetUsersExInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}) returning {2} users", "GetUsersExInDirectory", group ?? "null", result.Data?.Length ?? 0);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "GetUsersExInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<DirectoryUserInfo[]>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<DirectoryUserInfo>> GetUserDetailsInDirectory(string username)
        {
            try
            {
                string jsonString = @"api/usermgmt/UserDetails?username=" + WebUtility.UrlEncode(username);

                string jsonOutput = await GetStringResultFromIdMgr(jsonString);
                ApiResult<DirectoryUserInfo> result = this.DeserializeApiResult<DirectoryUserInfo>(jsonOutput, "GetUserDetailsInDirectory");

                if (result.Success)
                {
                    // Missing fields are logged as "(null)" rather than throwing.
                    LogManager.PrxLog.WriteInfo("{0}({1}) returning user name={2} ID={3}", "GetUserDetailsInDirectory", username, result.Data?.UserName ?? "(null)", result.Data?.ObjectId ?? "(null)");
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "GetUserDetailsInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<DirectoryUserInfo>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<string[]>> GetSecurityGroupsInDirectory()
        {
            try
            {
                string jsonString = await GetStringResultFromIdMgr(@"api/usermgmt/SecGroups");
                ApiResult<string[]> result = this.DeserializeApiResult<string[]>(jsonString, "GetSecurityGroupsInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0} returning {1} groups", "GetSecurityGroupsInDirectory", result.Data?.Length ?? 0);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "GetSecurityGroupsInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<string[]>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<string>> CreateSecGroupInDirectory(string group)
        {
            try
            {
                // Creates and deletes go out as GET like every other call here. A 401 resends the
                // same request once with a fresh token.
                string jsonString = @"api/usermgmt/CreateSecGroup?groupname=" + WebUtility.UrlEncode(group);

                string jsonOutput = await GetStringResultFromIdMgr(jsonString);
                ApiResult<string> result = this.DeserializeApiResult<string>(jsonOutput, "CreateSecGroupInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}) returning ID={2}", "CreateSecGroupInDirectory", group, result.Data);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "CreateSecGroupInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<string>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<bool>> DeleteSecGroupInDirectory(string group)
        {
            try
            {
                string jsonString = @"api/usermgmt/DeleteSecGroup?groupname=" + WebUtility.UrlEncode(group);

                string jsonOutput = await GetStringResultFromIdMgr(jsonString);
                // In the failure results built here, Data is left at its default of false.
                ApiResult<bool> result = this.DeserializeApiResult<bool>(jsonOutput, "DeleteSecGroupInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}) returning {2}", "DeleteSecGroupInDirectory", group, result.Data);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "DeleteSecGroupInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<bool>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<string>> CreateUserInDirectory(string username, string subscription = null)
        {
            try
            {
                string jsonString = @"api/usermgmt/CreateUser?username=" + WebUtility.UrlEncode(username);
                // If subscription is not specified, it will be picked from config by the service
                if (!string.IsNullOrEmpty(subscription))
                {
                    jsonString += @"&subscription=" + WebUtility.UrlEncode(subscription);
                }

                string jsonOutput = await GetStringResultFromIdMgr(jsonString);
                ApiResult<string> result = this.DeserializeApiResult<string>(jsonOutput, "CreateUserInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}, {2}) returning invited user ID={3}", "CreateUserInDirectory", username, subscription ?? "<null>", result.Data ?? "");
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "CreateUserInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<string>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<bool>> DeleteUserInDirectory(string username)
        {
            try
            {
                string jsonString = @"api/usermgmt/DeleteUser?username=" + WebUtility.UrlEncode(username);

                string jsonOutput = await GetStringResultFromIdMgr(jsonString);
                ApiResult<bool> result = this.DeserializeApiResult<bool>(jsonOutput, "DeleteUserInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}) returning '{2}'", "DeleteUserInDirectory", username, result.Data);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "DeleteUserInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<bool>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<bool>> AddSecGroupMembershipInDirectory(string group, string username)
        {
            try
            {
                string jsonString = @"api/usermgmt/AddSecGroupMembership" +
                    @"?groupname=" + WebUtility.UrlEncode(group) +
                    @"&username=" + WebUtility.UrlEncode(username);

                string jsonOutput = await GetStringResultFromIdMgr(jsonString);
                ApiResult<bool> result = this.DeserializeApiResult<bool>(jsonOutput, "AddSecGroupMembershipInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}, {2}) returning '{3}'", "AddSecGroupMembershipInDirectory", group, username, result.Data);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "AddSecGroupMembershipInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<bool>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

        public async Task<ApiResult<bool>> RemoveSecGroupMembershipInDirectory(string group, string username)
        {
            try
            {
                string jsonString = @"api/usermgmt/RemoveSecGroupMembership" +
                    @"?groupname=" + WebUtility.UrlEncode(group) +
                    @"&username=" + WebUtility.UrlEncode(username);

                string jsonOutput = await GetStringResultFromIdMgr(jsonString);
                ApiResult<bool> result = this.DeserializeApiResult<bool>(jsonOutput, "RemoveSecGroupMembershipInDirectory");

                if (result.Success)
                {
                    LogManager.PrxLog.WriteInfo("{0}({1}, {2}) returning '{3}'", "RemoveSecGroupMembershipInDirectory", group, username, result.Data);
                }
                return result;
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PIMWebInterface::{0} threw exception:", "RemoveSecGroupMembershipInDirectory");
                LogManager.PrxLog.WriteException(exp);
                return new ApiResult<bool>
                {
                    Success = false,
                    ErrorCode = "EXCEPTION",
                    ErrorMessage = exp.Message
                };
            }
        }

    }
}
