// Stand-in for Duende IdentityServer (a paid licence, marked not to use): the interaction, event and
// profile services that the Authentication Manager's pages call.
using System.Collections.Specialized;
using System.Web;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Extensions;
using Duende.IdentityServer.Models;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Duende.IdentityServer.Services
{
    public interface IIdentityServerInteractionService
    {
        Task<ErrorMessage?> GetErrorContextAsync(string? errorId);
        Task<AuthorizationRequest?> GetAuthorizationContextAsync(string? returnUrl);
        bool IsValidReturnUrl(string? returnUrl);
        Task<LogoutRequest?> GetLogoutContextAsync(string? logoutId);
    }

    public interface IEventService
    {
        Task RaiseAsync(Event evt);
    }

    public interface IProfileService
    {
        Task GetProfileDataAsync(ProfileDataRequestContext context);
        Task IsActiveAsync(IsActiveContext context);
    }

    /// <summary>
    /// Issues the subject's claims that the request asks for.
    /// </summary>
    public class DefaultProfileService : IProfileService
    {
        protected readonly ILogger Logger;

        public DefaultProfileService(ILogger<DefaultProfileService> logger) { Logger = logger; }

        public virtual Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            context.LogProfileRequest(Logger);
            context.IssuedClaims.AddRange(context.Subject.Claims.Where(c => context.RequestedClaimTypes.Contains(c.Type)));
            context.LogIssuedClaims(Logger);
            return Task.CompletedTask;
        }

        public virtual Task IsActiveAsync(IsActiveContext context)
        {
            context.IsActive = true;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Events go to the log, as IdentityServer's default sink writes them.
    /// </summary>
    public class DefaultEventService : IEventService
    {
        private readonly ILogger<DefaultEventService> _logger;
        public DefaultEventService(ILogger<DefaultEventService> logger) { _logger = logger; }

        public Task RaiseAsync(Event evt)
        {
            _logger.LogInformation("{name}: {event}", evt.Name, System.Text.Json.JsonSerializer.Serialize(evt, evt.GetType()));
            return Task.CompletedTask;
        }
    }

    public class DefaultIdentityServerInteractionService : IIdentityServerInteractionService
    {
        internal const string LogoutPurpose = "Duende.IdentityServer.LogoutId";
        private readonly IMemoryCache _errors;
        private readonly IEnumerable<Client> _clients;
        private readonly IDataProtector _logoutProtector;

        public DefaultIdentityServerInteractionService(IMemoryCache errors, IEnumerable<Client> clients, IDataProtectionProvider protection)
        {
            _errors = errors;
            _clients = clients;
            _logoutProtector = protection.CreateProtector(LogoutPurpose);
        }

        public Task<ErrorMessage?> GetErrorContextAsync(string? errorId)
        {
            return Task.FromResult(errorId != null && _errors.TryGetValue("idsrv.error." + errorId, out ErrorMessage? message) ? message : null);
        }

        private static NameValueCollection? QueryOf(string? url, string endpoint)
        {
            if (string.IsNullOrEmpty(url) || !url.StartsWith('/') || url.StartsWith("//"))
            {
                return null;
            }
            string[] parts = url.Split('?', 2);
            return parts[0].TrimEnd('/').EndsWith(endpoint) ? HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty) : null;
        }

        /// <summary>
        /// The request behind a local return URL that leads to the authorization endpoint, for a
        /// registered client; null for any other URL.
        /// </summary>
        public Task<AuthorizationRequest?> GetAuthorizationContextAsync(string? returnUrl)
        {
            NameValueCollection? query = QueryOf(returnUrl, "/connect/authorize");
            Client? client = query == null ? null : _clients.FirstOrDefault(c => c.ClientId == query["client_id"]);
            if (query == null || client == null)
            {
                return Task.FromResult<AuthorizationRequest?>(null);
            }
            string? idp = query["acr_values"]?.Split(' ').FirstOrDefault(v => v.StartsWith("idp:"))?.Substring(4);
            return Task.FromResult<AuthorizationRequest?>(new AuthorizationRequest
            {
                Client = client, RedirectUri = query["redirect_uri"], IdP = idp, LoginHint = query["login_hint"], Parameters = query,
            });
        }

        public bool IsValidReturnUrl(string? returnUrl)
        {
            return GetAuthorizationContextAsync(returnUrl).Result != null;
        }

        public Task<LogoutRequest?> GetLogoutContextAsync(string? logoutId)
        {
            string? endSessionUrl = null;
            try
            {
                endSessionUrl = string.IsNullOrEmpty(logoutId) ? null : _logoutProtector.Unprotect(logoutId);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
            }
            NameValueCollection? query = QueryOf(endSessionUrl, "/connect/endsession");
            return Task.FromResult(query == null ? null : new LogoutRequest
            {
                ClientId = query["client_id"], PostLogoutRedirectUri = endSessionUrl, Parameters = query,
            });
        }
    }
}

namespace Duende.IdentityServer.Events
{
    public abstract class Event
    {
        protected Event(string name) { Name = name; }
        public string Name { get; }
        public DateTime TimeStamp { get; } = DateTime.UtcNow;
    }

    public class UserLoginSuccessEvent : Event
    {
        public UserLoginSuccessEvent(string provider, string providerUserId, string subjectId, string name, bool interactive = true, string? clientId = null)
            : base("User Login Success")
        {
            Provider = provider; ProviderUserId = providerUserId; SubjectId = subjectId; Username = name; Interactive = interactive; ClientId = clientId;
        }
        public string Provider { get; }
        public string ProviderUserId { get; }
        public string SubjectId { get; }
        public string Username { get; }
        public bool Interactive { get; }
        public string? ClientId { get; }
    }

    public class UserLoginFailureEvent : Event
    {
        public UserLoginFailureEvent(string username, string error, bool interactive = true, string? clientId = null)
            : base("User Login Failure")
        {
            Username = username; Message = error; Interactive = interactive; ClientId = clientId;
        }
        public string Username { get; }
        public string Message { get; }
        public bool Interactive { get; }
        public string? ClientId { get; }
    }
}
