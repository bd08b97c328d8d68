// Stand-in for Duende IdentityServer (a paid licence, marked not to use): registration, the local
// API scheme and the endpoint middleware, all handing the OpenID Connect work on to OpenIddict.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Duende.IdentityServer;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Hosting;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using OpenIddict.Abstractions;
using OpenIddict.Server.AspNetCore;
using OpenIddict.Validation.AspNetCore;
using static OpenIddict.Abstractions.OpenIddictConstants;

namespace Duende.IdentityServer.Hosting
{
    /// <summary>
    /// The store of OpenIddict's applications, codes and tokens, in memory.
    /// </summary>
    public class IdentityServerDbContext : DbContext
    {
        public IdentityServerDbContext(DbContextOptions<IdentityServerDbContext> options) : base(options) { }
    }

    /// <summary>
    /// Registers the configured clients with OpenIddict when the host starts. A confidential client
    /// without a secret (its key not read from the database) is left out and logged.
    /// </summary>
    public class ClientRegistration : IHostedService
    {
        private readonly IServiceProvider _services;
        public ClientRegistration(IServiceProvider services) { _services = services; }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            using IServiceScope scope = _services.CreateScope();
            IOpenIddictApplicationManager manager = scope.ServiceProvider.GetRequiredService<IOpenIddictApplicationManager>();
            ILogger logger = scope.ServiceProvider.GetRequiredService<ILogger<ClientRegistration>>();
            foreach (Client client in scope.ServiceProvider.GetRequiredService<IEnumerable<Client>>())
            {
                string? secret = client.ClientSecrets.FirstOrDefault()?.Value;
                if (string.IsNullOrEmpty(secret))
                {
                    logger.LogWarning("Client {client} has no secret and is not registered", client.ClientId);
                    continue;
                }
                OpenIddictApplicationDescriptor descriptor = new OpenIddictApplicationDescriptor
                {
                    ClientId = client.ClientId, ClientSecret = secret, ClientType = ClientTypes.Confidential, DisplayName = client.ClientName,
                };
                descriptor.Permissions.UnionWith(new[] { Permissions.Endpoints.Token, Permissions.Endpoints.Revocation, Permissions.Endpoints.Introspection });
                foreach (string grant in client.AllowedGrantTypes)
                {
                    descriptor.Permissions.Add(Permissions.Prefixes.GrantType + grant);
                    if (grant == OpenIddictConstants.GrantTypes.AuthorizationCode)
                    {
                        descriptor.Permissions.UnionWith(new[] { Permissions.Endpoints.Authorization, Permissions.Endpoints.EndSession, Permissions.ResponseTypes.Code });
                    }
                }
                if (client.AllowOfflineAccess)
                {
                    descriptor.Permissions.Add(Permissions.GrantTypes.RefreshToken);
                }
                descriptor.Permissions.UnionWith(client.AllowedScopes.Select(s => Permissions.Prefixes.Scope + s));
                if (client.RequirePkce && client.AllowedGrantTypes.Contains(OpenIddictConstants.GrantTypes.AuthorizationCode))
                {
                    descriptor.Requirements.Add(Requirements.Features.ProofKeyForCodeExchange);
                }
                foreach (string uri in client.RedirectUris) descriptor.RedirectUris.Add(new Uri(uri));
                foreach (string uri in client.PostLogoutRedirectUris) descriptor.PostLogoutRedirectUris.Add(new Uri(uri));
                await manager.CreateAsync(descriptor, cancellationToken);
            }
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>
    /// Answers the protocol endpoints that OpenIddict has validated and passed through, and sends
    /// the errors it passes through to the error page.
    /// </summary>
    public class IdentityServerMiddleware
    {
        private static readonly HashSet<string> TokenOnlyClaims = new HashSet<string> { "iss", "aud", "exp", "iat", "nbf", "jti", "azp", "auth_time", "amr", "at_hash", "nonce" };
        private readonly RequestDelegate _next;
        private readonly IdentityServerOptions _options;

        public IdentityServerMiddleware(RequestDelegate next, IOptions<IdentityServerOptions> options)
        {
            _next = next;
            _options = options.Value;
        }

        public async Task Invoke(HttpContext context, IProfileService profiles, IEnumerable<Client> clients, IMemoryCache errors, IDataProtectionProvider protection)
        {
            OpenIddictRequest? request = context.GetOpenIddictServerRequest();
            OpenIddictResponse? error = context.GetOpenIddictServerResponse();
            if (request == null)
            {
                await _next(context);
            }
            else if (!string.IsNullOrEmpty(error?.Error))
            {
                string errorId = Guid.NewGuid().ToString("N");
                errors.Set("idsrv.error." + errorId, new ErrorMessage { Error = error.Error, ErrorDescription = error.ErrorDescription }, TimeSpan.FromMinutes(10));
                context.Response.Redirect(context.Request.PathBase + _options.UserInteraction.ErrorUrl + "?" + _options.UserInteraction.ErrorIdParameter + "=" + errorId);
            }
            else
            {
                Client? client = clients.FirstOrDefault(c => c.ClientId == request.ClientId);
                switch (context.GetOpenIddictServerEndpointType())
                {
                    case OpenIddict.Server.OpenIddictServerEndpointType.Authorization:
                        await Authorize(context, request, profiles, client!);
                        break;
                    case OpenIddict.Server.OpenIddictServerEndpointType.Token:
                        await Token(context, request);
                        break;
                    case OpenIddict.Server.OpenIddictServerEndpointType.UserInfo:
                        await UserInfo(context, profiles, clients);
                        break;
                    case OpenIddict.Server.OpenIddictServerEndpointType.EndSession:
                        await EndSession(context, request, protection);
                        break;
                    default:
                        await _next(context);
                        break;
                }
            }
        }

        /// <summary>
        /// The request as a local URL, so that the login and logout pages can come back to it.
        /// </summary>
        private static string LocalUrl(HttpContext context, OpenIddictRequest request)
        {
            return context.Request.PathBase + context.Request.Path + QueryString.Create(request.GetParameters().Select(p => new KeyValuePair<string, string?>(p.Key, (string?)p.Value)));
        }

        private static ClaimsIdentity NewIdentity(IEnumerable<Claim> claims)
        {
            ClaimsIdentity identity = new ClaimsIdentity(claims, TokenValidationParameters.DefaultAuthenticationType, Claims.Name, Claims.Role);
            identity.SetDestinations(c => c.Type.StartsWith("oi_") ? Array.Empty<string>() : new[] { Destinations.AccessToken, Destinations.IdentityToken });
            return identity;
        }

        private async Task Authorize(HttpContext context, OpenIddictRequest request, IProfileService profiles, Client client)
        {
            AuthenticateResult cookie = await context.AuthenticateAsync(IdentityServerConstants.DefaultCookieAuthenticationScheme);
            if (!cookie.Succeeded)
            {
                if (request.HasPromptValue(PromptValues.None))
                {
                    await context.ForbidAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme, new AuthenticationProperties(new Dictionary<string, string?>
                    {
                        [OpenIddictServerAspNetCoreConstants.Properties.Error] = Errors.LoginRequired,
                    }));
                    return;
                }
                context.Response.Redirect(context.Request.PathBase + _options.UserInteraction.LoginUrl + "?" + _options.UserInteraction.LoginReturnUrlParameter + "=" + UrlEncoder.Default.Encode(LocalUrl(context, request)));
                return;
            }
            ProfileDataRequestContext profile = new ProfileDataRequestContext(cookie.Principal!, client, "AuthorizeEndpoint", request.GetScopes());
            await profiles.GetProfileDataAsync(profile);
            ClaimsIdentity identity = NewIdentity(profile.IssuedClaims.Where(c => !TokenOnlyClaims.Contains(c.Type)).Select(c => new Claim(c.Type, c.Value, c.ValueType)));
            if (!identity.HasClaim(c => c.Type == Claims.Subject))
            {
                identity.AddClaim(new Claim(Claims.Subject, cookie.Principal!.FindFirst("sub")!.Value));
            }
            identity.SetScopes(request.GetScopes());
            await context.SignInAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
        }

        private static async Task Token(HttpContext context, OpenIddictRequest request)
        {
            ClaimsIdentity identity;
            if (request.IsClientCredentialsGrantType())
            {
                identity = NewIdentity(new[] { new Claim(Claims.Subject, request.ClientId!), new Claim(Claims.ClientId, request.ClientId!) });
                identity.SetScopes(request.GetScopes());
            }
            else
            {
                AuthenticateResult grant = await context.AuthenticateAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
                if (!grant.Succeeded)
                {
                    await context.ForbidAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
                    return;
                }
                identity = NewIdentity(grant.Principal!.Claims);
            }
            await context.SignInAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
        }

        private static async Task UserInfo(HttpContext context, IProfileService profiles, IEnumerable<Client> clients)
        {
            AuthenticateResult token = await context.AuthenticateAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
            if (!token.Succeeded)
            {
                await context.ChallengeAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
                return;
            }
            Client client = clients.FirstOrDefault(c => c.ClientId == token.Principal!.GetClaim(Claims.Private.Presenter)) ?? new Client();
            ProfileDataRequestContext profile = new ProfileDataRequestContext(token.Principal!, client, "UserInfoEndpoint", token.Principal!.GetScopes());
            await profiles.GetProfileDataAsync(profile);
            Dictionary<string, object> answer = profile.IssuedClaims
                .Where(c => !c.Type.StartsWith("oi_") && !TokenOnlyClaims.Contains(c.Type))
                .GroupBy(c => c.Type)
                .ToDictionary(g => g.Key, g => g.Skip(1).Any() ? g.Select(c => c.Value).Distinct().ToArray() : (object)g.First().Value);
            await context.Response.WriteAsJsonAsync(answer);
        }

        /// <summary>
        /// A signed-in user is asked on the logout page first; the page comes back here once the
        /// session is gone, and OpenIddict then returns to the client's post-logout address.
        /// </summary>
        private async Task EndSession(HttpContext context, OpenIddictRequest request, IDataProtectionProvider protection)
        {
            AuthenticateResult cookie = await context.AuthenticateAsync(IdentityServerConstants.DefaultCookieAuthenticationScheme);
            if (cookie.Succeeded)
            {
                string logoutId = protection.CreateProtector(DefaultIdentityServerInteractionService.LogoutPurpose).Protect(LocalUrl(context, request));
                context.Response.Redirect(context.Request.PathBase + _options.UserInteraction.LogoutUrl + "?" + _options.UserInteraction.LogoutIdParameter + "=" + UrlEncoder.Default.Encode(logoutId));
                return;
            }
            await context.SignOutAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme, new AuthenticationProperties { RedirectUri = context.Request.PathBase + "/" });
        }
    }

    /// <summary>
    /// Bearer tokens that this server issued, for its own APIs: OpenIddict validates them, and the
    /// granted scopes are given as "scope" claims.
    /// </summary>
    public class LocalApiAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public LocalApiAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder) { }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            AuthenticateResult token = await Context.AuthenticateAsync(OpenIddictValidationAspNetCoreDefaults.AuthenticationScheme);
            if (!token.Succeeded)
            {
                return token.None ? AuthenticateResult.NoResult() : AuthenticateResult.Fail(token.Failure!);
            }
            ClaimsIdentity identity = new ClaimsIdentity(token.Principal!.Claims, Scheme.Name, Claims.Name, Claims.Role);
            identity.AddClaims(token.Principal!.GetScopes().Select(s => new Claim("scope", s)));
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name));
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            Response.StatusCode = StatusCodes.Status401Unauthorized;
            Response.Headers.WWWAuthenticate = "Bearer";
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public interface IIdentityServerBuilder
    {
        IServiceCollection Services { get; }
    }

    public static class IdentityServerServiceCollectionExtensions
    {
        private class Builder : IIdentityServerBuilder
        {
            public Builder(IServiceCollection services) { Services = services; }
            public IServiceCollection Services { get; }
        }

        public static IIdentityServerBuilder AddIdentityServer(this IServiceCollection services, Action<IdentityServerOptions>? setup = null)
        {
            IdentityServerOptions options = new IdentityServerOptions();
            setup?.Invoke(options);
            services.Configure<IdentityServerOptions>(o => setup?.Invoke(o));
            services.AddMemoryCache();
            services.AddTransient<IIdentityServerInteractionService, DefaultIdentityServerInteractionService>();
            services.AddTransient<IEventService, DefaultEventService>();
            services.AddTransient<IProfileService, DefaultProfileService>();
            services.AddAuthentication(IdentityServerConstants.DefaultCookieAuthenticationScheme)
                .AddCookie(IdentityServerConstants.DefaultCookieAuthenticationScheme, o =>
                {
                    o.LoginPath = options.UserInteraction.LoginUrl;
                    o.LogoutPath = options.UserInteraction.LogoutUrl;
                    o.ReturnUrlParameter = options.UserInteraction.LoginReturnUrlParameter;
                })
                .AddCookie(IdentityServerConstants.ExternalCookieAuthenticationScheme);
            string database = "IdentityServer-" + Guid.NewGuid().ToString("N");
            services.AddDbContext<IdentityServerDbContext>(o => o.UseInMemoryDatabase(database).UseOpenIddict());
            services.AddOpenIddict()
                .AddCore(o => o.UseEntityFrameworkCore().UseDbContext<IdentityServerDbContext>())
                .AddServer(o =>
                {
                    o.SetAuthorizationEndpointUris("connect/authorize").SetTokenEndpointUris("connect/token")
                        .SetUserInfoEndpointUris("connect/userinfo").SetEndSessionEndpointUris("connect/endsession")
                        .SetRevocationEndpointUris("connect/revocation").SetIntrospectionEndpointUris("connect/introspect");
                    o.AllowAuthorizationCodeFlow().AllowClientCredentialsFlow().AllowRefreshTokenFlow();
                    o.AddEphemeralEncryptionKey().AddEphemeralSigningKey();
                    o.UseAspNetCore().EnableAuthorizationEndpointPassthrough().EnableTokenEndpointPassthrough()
                        .EnableUserInfoEndpointPassthrough().EnableEndSessionEndpointPassthrough().EnableErrorPassthrough()
                        .DisableTransportSecurityRequirement();
                    o.AddEventHandler<OpenIddict.Server.OpenIddictServerEvents.HandleConfigurationRequestContext>(handler => handler.UseInlineHandler(context =>
                    {
                        foreach (KeyValuePair<string, object> entry in options.Discovery.CustomEntries)
                        {
                            context.Metadata[entry.Key] = new OpenIddictParameter(System.Text.Json.JsonSerializer.SerializeToElement(entry.Value));
                        }
                        return default;
                    }));
                });
            services.AddHostedService<ClientRegistration>();
            return new Builder(services);
        }

        public static IIdentityServerBuilder AddInMemoryIdentityResources(this IIdentityServerBuilder builder, IEnumerable<IdentityResource> resources)
        {
            builder.Services.AddOpenIddict().AddServer(o => o.RegisterScopes(resources.Select(r => r.Name).ToArray()));
            return builder;
        }

        public static IIdentityServerBuilder AddInMemoryApiScopes(this IIdentityServerBuilder builder, IEnumerable<ApiScope> scopes)
        {
            builder.Services.AddOpenIddict().AddServer(o => o.RegisterScopes(scopes.Select(s => s.Name).ToArray()));
            return builder;
        }

        public static IIdentityServerBuilder AddInMemoryClients(this IIdentityServerBuilder builder, IEnumerable<Client> clients)
        {
            builder.Services.AddSingleton(clients);
            return builder;
        }

        public static IIdentityServerBuilder AddProfileService<T>(this IIdentityServerBuilder builder) where T : class, IProfileService
        {
            builder.Services.AddTransient<IProfileService, T>();
            return builder;
        }

        public static IServiceCollection AddLocalApiAuthentication(this IServiceCollection services)
        {
            services.AddOpenIddict().AddValidation(o =>
            {
                o.UseLocalServer();
                o.UseAspNetCore();
            });
            services.AddAuthentication().AddScheme<AuthenticationSchemeOptions, LocalApiAuthenticationHandler>(IdentityServerConstants.LocalApi.AuthenticationScheme, null);
            return services;
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class IdentityServerApplicationBuilderExtensions
    {
        /// <summary>
        /// Authentication (where OpenIddict reads the protocol requests), then the endpoint answers.
        /// </summary>
        public static IApplicationBuilder UseIdentityServer(this IApplicationBuilder app)
        {
            app.UseAuthentication();
            return app.UseMiddleware<IdentityServerMiddleware>();
        }
    }
}
