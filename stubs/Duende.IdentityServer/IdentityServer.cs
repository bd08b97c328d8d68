// Stand-in for Duende IdentityServer (a paid licence, marked not to use). AddIdentityServer registers
// the sign-in cookies and OpenIddict's server (endpoints under connect/, the discovery document,
// in-memory clients and scopes, ephemeral keys); UseIdentityServer adds IdentityServerMiddleware,
// which answers the endpoints that OpenIddict passes through: authorize (sends a signed-out user to
// the login page, else issues the code with the profile service's claims), token (client
// credentials, code and refresh token grants), userinfo and end session (through the logout page).
using System.Security.Claims;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Duende.IdentityServer
{
    public static class IdentityServerConstants
    {
        public const string DefaultCookieAuthenticationScheme = "idsrv";
        public const string ExternalCookieAuthenticationScheme = "idsrv.external";

        public static class LocalApi
        {
            public const string AuthenticationScheme = "IdentityServerAccessToken";
            public const string PolicyName = AuthenticationScheme;
        }
    }

    /// <summary>
    /// The licence a production deployment registers. The stand-in registers none.
    /// </summary>
    public class IdentityServerLicense
    {
    }

    /// <summary>
    /// A signed-in user of the sign-in cookie.
    /// </summary>
    public class IdentityServerUser
    {
        public IdentityServerUser(string subjectId) { SubjectId = subjectId; }
        public string SubjectId { get; }
        public string? DisplayName { get; set; }
        public string? IdentityProvider { get; set; }
        public DateTime? AuthenticationTime { get; set; }
        public ICollection<Claim> AdditionalClaims { get; set; } = new HashSet<Claim>();

        public ClaimsPrincipal CreatePrincipal()
        {
            List<Claim> claims = new List<Claim> { new Claim("sub", SubjectId) };
            if (!string.IsNullOrEmpty(DisplayName)) claims.Add(new Claim("name", DisplayName));
            if (!string.IsNullOrEmpty(IdentityProvider)) claims.Add(new Claim("idp", IdentityProvider));
            claims.Add(new Claim("auth_time", new DateTimeOffset(AuthenticationTime ?? DateTime.UtcNow).ToUnixTimeSeconds().ToString(), ClaimValueTypes.Integer64));
            claims.AddRange(AdditionalClaims.Where(c => !claims.Any(x => x.Type == c.Type && (c.Type == "sub" || c.Type == "name" || c.Type == "idp"))));
            return new ClaimsPrincipal(new ClaimsIdentity(claims, IdentityServerConstants.DefaultCookieAuthenticationScheme, "name", "role"));
        }
    }

    public static class HttpContextExtensions
    {
        public static Task SignInAsync(this HttpContext context, IdentityServerUser user, AuthenticationProperties? properties)
        {
            return context.SignInAsync(IdentityServerConstants.DefaultCookieAuthenticationScheme, user.CreatePrincipal(), properties);
        }
    }
}

namespace Duende.IdentityServer.Configuration
{
    public class IdentityServerOptions
    {
        public UserInteractionOptions UserInteraction { get; set; } = new UserInteractionOptions();
        public DiscoveryOptions Discovery { get; set; } = new DiscoveryOptions();
    }

    /// <summary>
    /// Entries added to the discovery document.
    /// </summary>
    public class DiscoveryOptions
    {
        public Dictionary<string, object> CustomEntries { get; set; } = new Dictionary<string, object>();
    }

    public class UserInteractionOptions
    {
        public string LoginUrl { get; set; } = "/Account/Login";
        public string LoginReturnUrlParameter { get; set; } = "ReturnUrl";
        public string LogoutUrl { get; set; } = "/Account/Logout";
        public string LogoutIdParameter { get; set; } = "logoutId";
        public string ErrorUrl { get; set; } = "/Home/Error";
        public string ErrorIdParameter { get; set; } = "errorId";
    }
}
