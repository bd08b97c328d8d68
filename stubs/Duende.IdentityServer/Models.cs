// Stand-in for Duende IdentityServer (a paid licence, marked not to use): the configuration and
// request models the Authentication Manager uses. The protocol work is done by OpenIddict.
using System.Collections.Specialized;
using System.Security.Claims;
using Microsoft.Extensions.Logging;

namespace Duende.IdentityServer.Models
{
    public class Secret
    {
        public Secret(string value) { Value = value; }
        public string Value { get; set; }
    }

    public static class GrantTypes
    {
        public static ICollection<string> Code => new List<string> { "authorization_code" };
        public static ICollection<string> ClientCredentials => new List<string> { "client_credentials" };
    }

    /// <summary>
    /// An application that may ask for tokens; it is registered with OpenIddict at start.
    /// </summary>
    public class Client
    {
        public string ClientId { get; set; } = string.Empty;
        public string? ClientName { get; set; }
        public ICollection<Secret> ClientSecrets { get; set; } = new List<Secret>();
        public ICollection<string> AllowedGrantTypes { get; set; } = new List<string>();
        public bool RequirePkce { get; set; } = true;
        public bool AllowOfflineAccess { get; set; }
        public ICollection<string> RedirectUris { get; set; } = new List<string>();
        public ICollection<string> PostLogoutRedirectUris { get; set; } = new List<string>();
        public ICollection<string> AllowedScopes { get; set; } = new List<string>();
    }

    public class IdentityResource
    {
        public IdentityResource() { }
        public IdentityResource(string name, IEnumerable<string> userClaims) { Name = name; UserClaims = userClaims.ToList(); }
        public string Name { get; set; } = string.Empty;
        public string? DisplayName { get; set; }
        public ICollection<string> UserClaims { get; set; } = new List<string>();
    }

    public static class IdentityResources
    {
        public class OpenId : IdentityResource { public OpenId() : base("openid", new[] { "sub" }) { } }
        public class Profile : IdentityResource { public Profile() : base("profile", new[] { "name", "family_name", "given_name", "preferred_username", "updated_at" }) { } }
        public class Email : IdentityResource { public Email() : base("email", new[] { "email", "email_verified" }) { } }
    }

    public class ApiScope
    {
        public ApiScope() { }
        public ApiScope(string name, string displayName) { Name = name; DisplayName = displayName; }
        public string Name { get; set; } = string.Empty;
        public string? DisplayName { get; set; }
    }

    public class ErrorMessage
    {
        public string? Error { get; set; }
        public string? ErrorDescription { get; set; }
        public string? RequestId { get; set; }
    }

    /// <summary>
    /// The sign-in request of a client, as the login pages see it behind their return URL.
    /// </summary>
    public class AuthorizationRequest
    {
        public Client Client { get; set; } = new Client();
        public string? RedirectUri { get; set; }
        public string? IdP { get; set; }
        public string? LoginHint { get; set; }
        public NameValueCollection Parameters { get; set; } = new NameValueCollection();
    }

    /// <summary>
    /// A client's sign-out request. PostLogoutRedirectUri leads back through the end-session endpoint,
    /// which sends the browser on to the client's registered address once the session is gone.
    /// </summary>
    public class LogoutRequest
    {
        public string? ClientId { get; set; }
        public string? PostLogoutRedirectUri { get; set; }
        public NameValueCollection Parameters { get; set; } = new NameValueCollection();
    }

    public class ProfileDataRequestContext
    {
        public ProfileDataRequestContext(ClaimsPrincipal subject, Client client, string caller, IEnumerable<string> requestedClaimTypes)
        {
            Subject = subject;
            Client = client;
            Caller = caller;
            RequestedClaimTypes = requestedClaimTypes;
        }
        public ClaimsPrincipal Subject { get; set; }
        public Client Client { get; set; }
        public string Caller { get; set; }
        public IEnumerable<string> RequestedClaimTypes { get; set; }
        public List<Claim> IssuedClaims { get; set; } = new List<Claim>();
    }

    public class IsActiveContext
    {
        public IsActiveContext(ClaimsPrincipal subject) { Subject = subject; }
        public ClaimsPrincipal Subject { get; }
        public bool IsActive { get; set; } = true;
    }
}

namespace Duende.IdentityServer.Extensions
{
    using Duende.IdentityServer.Models;

    public static class IdentityServerExtensions
    {
        public static string GetSubjectId(this System.Security.Principal.IPrincipal principal)
        {
            return (principal as ClaimsPrincipal)?.FindFirst("sub")?.Value ?? throw new InvalidOperationException("sub claim is missing");
        }

        public static void LogProfileRequest(this ProfileDataRequestContext context, ILogger logger)
        {
            logger.LogDebug("Get profile called for subject {subject} from client {client} with claim types {claimTypes} via {caller}",
                context.Subject.FindFirst("sub")?.Value, context.Client.ClientName ?? context.Client.ClientId, string.Join(" ", context.RequestedClaimTypes), context.Caller);
        }

        public static void LogIssuedClaims(this ProfileDataRequestContext context, ILogger logger)
        {
            logger.LogDebug("Issued claims: {claims}", string.Join(" ", context.IssuedClaims.Select(c => c.Type)));
        }
    }
}
