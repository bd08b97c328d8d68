using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.Text.RegularExpressions;
using AuthServer;
using Duende.IdentityServer.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using WebApp.Infrastructure;
using Xunit;

/// <summary>
/// Starts the Authentication Manager once, as its Program builds it ("localhost": 127.0.0.1, dynamic
/// port). The database step goes to a closed port of this machine, so it fails at once; the keys
/// the database would give (the component API keys) are set in AppConfiguration, and the AD
/// stand-in gets its own accounts file.
/// </summary>
public sealed class AuthServerFixture : IAsyncLifetime
{
    public const string TerminalKey = "terminal-client-key-0123456789";
    public const string GatewayKey = "gateway-server-key-0123456789";
    public const string RedirectUri = "http://127.0.0.1/app/Terminal/signin-oidc";
    public WebApplication App = null!;
    public Uri BaseUri = null!;

    public async Task InitializeAsync()
    {
        SetStatic(typeof(DatabaseAccess), "_connectionString", "Data Source=tcp:127.0.0.1,1;Connect Timeout=1;Integrated Security=true;Encrypt=false");
        SetStatic(typeof(AppConfiguration), "_pimAPIKey", TerminalKey);
        SetStatic(typeof(AppConfiguration), "_pimGWSAPIKey", GatewayKey);
        SetStatic(typeof(AppConfiguration), "_isFullyInitialized", true);
        string accounts = Path.Combine(Path.GetTempPath(), "AuthServerTests-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(accounts, "[" + Account("alice") + "," + Account("bob") + "," + Account("dave") + "]");
        Environment.SetEnvironmentVariable("PRXADLIB_ACCOUNTS", accounts);

        App = Program.BuildWebApplication(new[] { "localhost" });
        // The Terminal Client's address, as a PrxPIMApplication row registers it.
        App.Services.GetRequiredService<IEnumerable<Client>>().First(c => c.ClientId == Config.TerminalClientId).RedirectUris.Add(RedirectUri);
        await App.StartAsync();
        string address = App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http://127.0.0.1"));
        BaseUri = new Uri(address + "/auth/");
    }

    private static string Account(string name) =>
        $"{{\"User\":\"EXAMPLE\\\\{name}\",\"Password\":\"{name}-password\",\"DistinguishedName\":\"CN={name},DC=example,DC=test\",\"Authority\":\"EXAMPLE (example.test)\"}}";

    private static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);
    }

    public async Task DisposeAsync()
    {
        using CancellationTokenSource stop = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await App.StopAsync(stop.Token);
    }

    /// <summary>
    /// A browser: keeps cookies, does not follow redirects; with claims, it holds the sign-in
    /// cookie of that user.
    /// </summary>
    public HttpClient Browser(params Claim[] claims)
    {
        CookieContainer cookies = new CookieContainer();
        if (claims.Length > 0)
        {
            CookieAuthenticationOptions options = App.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get("idsrv");
            ClaimsPrincipal user = new ClaimsPrincipal(new ClaimsIdentity(claims, "idsrv", "name", "role"));
            string ticket = options.TicketDataFormat.Protect(new AuthenticationTicket(user, new AuthenticationProperties(), "idsrv"));
            cookies.Add(BaseUri, new Cookie(options.Cookie.Name!, ticket, "/auth"));
        }
        return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies }) { BaseAddress = BaseUri, Timeout = TimeSpan.FromSeconds(60) };
    }

    public static Claim[] User(int category) =>
    [
        new Claim("sub", "CN=alice,DC=example,DC=test"), new Claim("name", "Alice"), new Claim(Config.claimTypesAccountName, "EXAMPLE\\alice"),
        new Claim(Config.claimTypesPIMauthority, "EXAMPLE (example.test)"), new Claim(Config.claimTypesProxyUserCategory, category.ToString()),
        new Claim(Config.claimTypesProxyTokenID, "7"),
    ];

    public static string Token(string page) =>
        Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// Posts a form of the page (its antiforgery token included) to one of its handlers.
    /// </summary>
    public static async Task<HttpResponseMessage> Post(HttpClient browser, string page, string handler, params (string, string)[] fields)
    {
        string token = Token(await browser.GetStringAsync(page));
        List<KeyValuePair<string, string>> form = fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)).ToList();
        form.Add(new KeyValuePair<string, string>("__RequestVerificationToken", token));
        string url = handler == null ? page : page + (page.Contains('?') ? "&" : "?") + "handler=" + handler;
        return await browser.PostAsync(url, new FormUrlEncodedContent(form));
    }
}
