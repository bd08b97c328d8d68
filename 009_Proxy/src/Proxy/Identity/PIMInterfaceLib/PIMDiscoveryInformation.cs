/*
 * Fetches an OpenID Connect discovery document from a base address and exposes selected entries,
 * including several PIM-specific keys, as string properties. UpdateDiscoveryInformation (or Init,
 * which returns its task) sets the TLS protocols, requests the well-known configuration path and
 * passes the outcome to one of the two DiscoveryResponse overloads. Those overloads set the shared
 * state that every property getter reads through LookupJsonValue: the error flag, the HTTP failure
 * details, Raw and Json. Properties therefore return values only after a successful discovery and
 * throw otherwise.
 */
using static Proxy.Identity.Log.LogManager;
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Proxy.Identity.PIMInterfaceLib
{
    public class PIMDiscoveryInformation
    {
        /// <summary>
        /// Set once in the constructor; UpdateDiscoveryInformation appends the discovery path to
        /// it.
        /// </summary>
        public readonly string _BaseAddress;
        private bool _isHttpError;
        private HttpStatusCode _httpErrorstatusCode;
        private string _httpErrorReason;

        public PIMDiscoveryInformation(string BaseAddress)
        {
            _BaseAddress = BaseAddress;
            // Starts in the error state, so any property read before discovery completes throws;
            // no HTTP failure has been recorded yet, so that message shows an empty reason.
            _isHttpError = true;
        }

        public string Raw { get; protected set; }
        /// <summary>
        /// Parsed root element of Raw; stays null until a response body parses.
        /// </summary>
        public JsonElement? Json { get; protected set; }

        public string _AuthorizeEndpoint
        {
            get
            {
                return LookupJsonValue("authorization_endpoint");
            }
        }

        public string _TokenEndpoint
        {
            get
            {
                return LookupJsonValue("token_endpoint");
            }
        }

        public string _UserInfoEndpoint
        {
            get
            {
                return LookupJsonValue("userinfo_endpoint");
            }
        }

        public string _EndSessionEndpoint
        {
            get
            {
                return LookupJsonValue("end_session_endpoint");
            }
        }

        public string _CheckSessionEndpoint
        {
            get
            {
                return LookupJsonValue("check_session_iframe");
            }
        }

        public string _RevocationEndpoint
        {
            get
            {
                return LookupJsonValue("revocation_endpoint");
            }
        }

        public string _IntrospectionEndpoint
        {
            get
            {
                return LookupJsonValue("introspection_endpoint");
            }
        }

        public string _PIMOperationMode
        {
            get
            {
                return LookupJsonValue("PIMOperationMode");
            }
        }

        public string _PIMSignonURL
        {
            get
            {
                return LookupJsonValue("PIMSignonURL");
            }
        }

        public string _PIMSignonCompleteURL
        {
            get
            {
                return LookupJsonValue("PIMSignonCompleteURL");
            }
        }

        public string _PIMSignonCookie
        {
            get
            {
                return LookupJsonValue("PIMSignonCookie");
            }

        }

        public string _PIMSignonWindowSize
        {
            get
            {
                return LookupJsonValue("PIMSignonWindowSize");
            }

        }

        public string _PIMPreferUPNname
        {
            get
            {
                return LookupJsonValue("PIMPreferUPNname");
            }
        }

        public string _PIMRequireLDAPS
        {
            get
            {
                return LookupJsonValue("PIMRequireLDAPS");
            }
        }

        /// <summary>
        /// Checks run in order: recorded HTTP failure, then missing Json, then missing or empty
        /// value. Each raises a plain Exception that names the key.
        /// </summary>
        private string LookupJsonValue(string key)
        {
            string strRetVal = string.Empty;

            if (_isHttpError)
            {
                throw new Exception(string.Format(
                    "LookupJsonValue({0}) Error: Discovery was either not complete or not successful (httpErrorReason={1})",
                    key, _httpErrorReason));
            }

            JsonElement value;
            if (!Json.HasValue)
            {
                throw new Exception(string.Format(
                    "LookupJsonValue({0}) Error: Discovery was either not complete or not successful - no Json",
                    key));
            }

            // An absent key leaves the empty default, and a JSON null gives a null string; both
            // are caught by the empty check below. A non-string value such as a number makes
            // GetString throw instead.
            if (Json.HasValue && Json.Value.TryGetProperty(key, out value))
            {
                strRetVal = value.GetString();
            }

            if (string.IsNullOrEmpty(strRetVal))
            {
                throw new Exception(string.Format(
                    "LookupJsonValue({0}) Error: Discovery did not return value for key {0}", key));
            }

            return strRetVal;
        }


        /// <summary>
        /// Success path returns 0. A body that fails to parse is logged in full and rethrown as
        /// InvalidOperationException, with the parser's exception as the inner exception.
        /// </summary>
        public Int64 DiscoveryResponse(string raw)
        {
            _isHttpError = false;
            Raw = raw;
            try
            {
                Json = JsonDocument.Parse(raw).RootElement;
            }
            catch (Exception e)
            {
                EvvorioLog.WriteError(
                    "DiscoveryResponse failed with exception");
                EvvorioLog.WriteException(e);
                EvvorioLog.WriteError("JSON content = {0}",
                    raw);
                throw new InvalidOperationException("Invalid JSON response", e);
            }

            return 0;
        }


        /// <summary>
        /// Failure path records the status and reason for later lookup messages and returns the
        /// numeric status, e.g. 404 for NotFound, which callers can tell apart from the 0 of
        /// success.
        /// </summary>
        public Int64 DiscoveryResponse(HttpStatusCode statusCode, string reason)
        {
            _isHttpError = true;
            _httpErrorstatusCode = statusCode;
            _httpErrorReason = reason;

            return (int)_httpErrorstatusCode;
        }

        public async System.Threading.Tasks.Task<Int64> UpdateDiscoveryInformation()
        {
            // Runs before the client is created so that this request uses the selected protocols.
            TLSEnvironment.ConfigureTLSSecureProtocol();
            Uri discoveryUri = new Uri(_BaseAddress + ".well-known/openid-configuration");

            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("User-Agent", "Chrome/142 (Windows NT) HttpClient/PIMInterfaceLib");

                EvvorioLog.WriteDebug("UpdateDiscoveryInformation: calling GetAsync '{0}' (with Timeout={1})",
                    discoveryUri.AbsoluteUri, client.Timeout);
                System.Net.Http.HttpResponseMessage response = await client.GetAsync(discoveryUri);
                EvvorioLog.WriteDebug("UpdateDiscoveryInformation: got response.StatusCode: {0} ReasonPhrase: {1}",
                                                response?.StatusCode.ToString(), response?.ReasonPhrase);
                // Only 200 counts as success; any other status, including other 2xx codes, is
                // returned as its numeric code. Exceptions from GetAsync are not caught here.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    return DiscoveryResponse(content);
                }        
                else
                {
                    return DiscoveryResponse(response.StatusCode, response.ReasonPhrase);
                }
            }
        }

        /// <summary>
        /// Returns the same task as UpdateDiscoveryInformation, so awaiting it gives 0 or the HTTP
        /// status code.
        /// </summary>
        public System.Threading.Tasks.Task<Int64> Init()
        {
            return UpdateDiscoveryInformation();
        }
    }
}
