// Stand-in for the Duo Universal Prompt client library (DuoUniversal), which no feed serves. It does
// the OAuth work of the prompt against https://{api host}/oauth/v1/: requests and client assertions
// are JWTs signed (HS512) with the client secret, the health check and the code exchange are HTTP
// POSTs, and the returned id_token is checked (signature, audience, user) before it is handed back.
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DuoUniversal
{
    public class DuoException : Exception
    {
        public DuoException(string message) : base(message) { }
        public DuoException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The verified result of a second-factor sign-in.
    /// </summary>
    public class IdToken
    {
        public string? Username { get; set; }
        public string? AuthResult { get; set; }
        public DateTime IssuedAt { get; set; }
        public Dictionary<string, string> Claims { get; set; } = new Dictionary<string, string>();
    }

    public class ClientBuilder
    {
        private readonly string _clientId, _clientSecret, _apiHost, _redirectUri;

        public ClientBuilder(string clientId, string clientSecret, string apiHost, string redirectUri)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _apiHost = apiHost;
            _redirectUri = redirectUri;
        }

        public Client Build()
        {
            return new Client(_clientId, _clientSecret, _apiHost, _redirectUri);
        }
    }

    public class Client
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string _clientId, _apiHost, _redirectUri;
        private readonly byte[] _key;

        internal Client(string clientId, string clientSecret, string apiHost, string redirectUri)
        {
            _clientId = clientId;
            _apiHost = apiHost;
            _redirectUri = redirectUri;
            _key = Encoding.UTF8.GetBytes(clientSecret);
        }

        private string Endpoint(string name) => $"https://{_apiHost}/oauth/v1/{name}";

        /// <summary>
        /// A random state of 36 characters for one sign-in.
        /// </summary>
        public static string GenerateState()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(18)).ToLowerInvariant();
        }

        // HS512 over header.payload with the secret as it is: Duo's 40-character secrets are
        // shorter than the 512 bits that token libraries ask of an HS512 key.
        private byte[] Mac(string signedPart) => HMACSHA512.HashData(_key, Encoding.ASCII.GetBytes(signedPart));

        private string Sign(Dictionary<string, object> claims)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            (claims["iat"], claims["exp"]) = (now, now + 300);
            string signedPart = Base64Url.EncodeToString(Encoding.UTF8.GetBytes("{\"alg\":\"HS512\",\"typ\":\"JWT\"}")) + "." + Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(claims));
            return signedPart + "." + Base64Url.EncodeToString(Mac(signedPart));
        }

        /// <summary>
        /// The claims of an HS512 JWT whose signature verifies with the secret.
        /// </summary>
        private JsonElement Verify(string? jwt)
        {
            string[] parts = (jwt ?? string.Empty).Split('.');
            try
            {
                if (parts.Length == 3 && CryptographicOperations.FixedTimeEquals(Mac(parts[0] + "." + parts[1]), Base64Url.DecodeFromChars(parts[2])))
                {
                    return JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1])).RootElement;
                }
            }
            catch (Exception ex) when (ex is FormatException or JsonException)
            {
            }
            throw new DuoException("Duo id_token is not valid: its signature does not verify");
        }

        private string ClientAssertion(string audience)
        {
            return Sign(new Dictionary<string, object> { ["iss"] = _clientId, ["sub"] = _clientId, ["aud"] = audience, ["jti"] = GenerateState() });
        }

        public string GenerateAuthUri(string username, string state)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(state))
            {
                throw new DuoException("Username and state are required");
            }
            string request = Sign(new Dictionary<string, object>
            {
                ["response_type"] = "code", ["scope"] = "openid", ["client_id"] = _clientId, ["redirect_uri"] = _redirectUri,
                ["state"] = state, ["duo_uname"] = username, ["iss"] = _clientId, ["aud"] = $"https://{_apiHost}",
            });
            return Endpoint("authorize") + "?response_type=code&client_id=" + Uri.EscapeDataString(_clientId) + "&request=" + Uri.EscapeDataString(request);
        }

        private async Task<JsonElement> Post(string name, Dictionary<string, string> form)
        {
            form["client_assertion_type"] = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
            form["client_assertion"] = ClientAssertion(Endpoint(name));
            try
            {
                using HttpResponseMessage response = await http.PostAsync(Endpoint(name), new FormUrlEncodedContent(form));
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new DuoException($"Duo {name} answered {(int)response.StatusCode}: {body}");
                }
                return JsonDocument.Parse(body).RootElement;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // 023's callers catch DuoException only.
                throw new DuoException($"Duo {name} could not be reached: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// True when the service answers the health check with stat OK. With handleException false
        /// (the default) a failure of the call is thrown as a DuoException instead of answering false.
        /// </summary>
        public async Task<bool> DoHealthCheck(bool? handleException = null)
        {
            try
            {
                JsonElement result = await Post("health_check", new Dictionary<string, string> { ["client_id"] = _clientId });
                return result.TryGetProperty("stat", out JsonElement stat) && stat.GetString() == "OK";
            }
            catch (Exception ex) when (handleException == true)
            {
                return false;
            }
            catch (Exception ex) when (ex is not DuoException)
            {
                throw new DuoException("Duo health check failed: " + ex.Message, ex);
            }
        }

        public async Task<IdToken> ExchangeAuthorizationCodeFor2faResult(string code, string username)
        {
            JsonElement result = await Post("token", new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = _redirectUri,
            });
            if (!result.TryGetProperty("id_token", out JsonElement idToken))
            {
                throw new DuoException("Duo token answer has no id_token");
            }
            JsonElement claims = Verify(idToken.GetString());
            IdToken token = new IdToken { IssuedAt = DateTime.UtcNow };
            foreach (JsonProperty claim in claims.EnumerateObject())
            {
                token.Claims[claim.Name] = claim.Value.ToString();
            }
            // Audience, issuer and lifetime (five minutes' clock skew allowed).
            bool audience = claims.TryGetProperty("aud", out JsonElement aud)
                && (aud.ValueKind == JsonValueKind.Array ? aud.EnumerateArray().Any(a => a.ToString() == _clientId) : aud.ToString() == _clientId);
            if (!audience || token.Claims.GetValueOrDefault("iss") != Endpoint("token")
                || !(claims.TryGetProperty("exp", out JsonElement exp) && exp.TryGetInt64(out long expires) && expires > DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 300))
            {
                throw new DuoException("Duo id_token is not valid: wrong audience or issuer, or expired");
            }
            token.Username = token.Claims.GetValueOrDefault("preferred_username");
            token.AuthResult = token.Claims.GetValueOrDefault("auth_result");
            if (!string.Equals(token.Username, username, StringComparison.Ordinal))
            {
                throw new DuoException("Duo id_token names another user");
            }
            return token;
        }
    }
}
