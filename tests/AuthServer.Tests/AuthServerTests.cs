using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AuthServer;
using AuthServer.CoreServices;
using AuthServer.Providers;
using DuoUniversal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Proxy.Identity.PIMInterfaceAbstract;
using Xunit;

/// <summary>
/// Each job of the started Authentication Manager, over HTTP.
/// </summary>
public class AuthServerTests : IClassFixture<AuthServerFixture>
{
    private readonly AuthServerFixture _server;
    private static readonly JsonSerializerOptions CaseInsensitive = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

    public AuthServerTests(AuthServerFixture server)
    {
        _server = server;
    }

    private async Task<string> ClientCredentialsToken(string secret)
    {
        using HttpClient client = _server.Browser();
        HttpResponseMessage response = await client.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials", ["client_id"] = Config.GatewayClientId, ["client_secret"] = secret, ["scope"] = "api.identity",
        }));
        string body = await response.Content.ReadAsStringAsync();
        return response.IsSuccessStatusCode ? JsonDocument.Parse(body).RootElement.GetProperty("access_token").GetString()! : "error:" + body;
    }

    [Fact]
    public async Task PagesAnswer()
    {
        using HttpClient browser = _server.Browser();
        string home = await browser.GetStringAsync("");
        Assert.Contains(BrandInfoManaged.Resource1.ProductName + " Authentication Manager", home);
        Assert.Contains("Version 1.0.0", home);

        HttpRequestMessage ie = new HttpRequestMessage(HttpMethod.Get, "Home");
        ie.Headers.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; Trident/7.0; rv:11.0)");
        HttpResponseMessage redirected = await browser.SendAsync(ie);
        Assert.Equal("/auth/Error/Unsupported", redirected.Headers.Location!.OriginalString);

        Assert.Contains("HTTP status 404", await browser.GetStringAsync("Error/Index?httpresult=404"));
        Assert.Contains("url=/auth/Home", await browser.GetStringAsync("Redirect/Index?redirectUri=/auth/Home"));
        Assert.Equal("/auth/Error", (await browser.GetAsync("Redirect/Index?redirectUri=https://elsewhere.test/")).Headers.Location!.OriginalString);

        // Signed out, the user pages send to the login page; signed in, they show the user.
        Assert.StartsWith("http://127.0.0.1", (await browser.GetAsync("UserInfo")).Headers.Location!.OriginalString);
        using HttpClient user = _server.Browser(AuthServerFixture.User(1));
        string userInfo = await user.GetStringAsync("UserInfo");
        Assert.Contains("EXAMPLE\\alice", userInfo);
        Assert.Contains("Administrative (1)", userInfo);
        Assert.Contains("127.0.0.1 (external)", userInfo);
        Assert.Contains("CN=alice,DC=example,DC=test", await user.GetStringAsync("Diagnostics"));
        Assert.Contains(Environment.MachineName, await user.GetStringAsync("SystemInfo"));
    }

    [Fact]
    public async Task LogoutAsksThenEndsTheSession()
    {
        using HttpClient user = _server.Browser(AuthServerFixture.User(2));
        Assert.Contains("Would you like to logout of " + BrandInfoManaged.Resource1.ProductName + " ?", await user.GetStringAsync("Account/Logout/Index"));
        HttpResponseMessage done = await AuthServerFixture.Post(user, "Account/Logout/Index", null!);
        Assert.Equal("/auth/", done.Headers.Location!.OriginalString);
        Assert.Equal(HttpStatusCode.Redirect, (await user.GetAsync("UserInfo")).StatusCode);
    }

    [Fact]
    public async Task DiscoveryNamesTheEndpointsAndScopes()
    {
        using HttpClient browser = _server.Browser();
        JsonElement discovery = JsonDocument.Parse(await browser.GetStringAsync(".well-known/openid-configuration")).RootElement;
        Assert.EndsWith("/auth", discovery.GetProperty("issuer").GetString());
        Assert.EndsWith("/auth/connect/token", discovery.GetProperty("token_endpoint").GetString());
        Assert.EndsWith("/auth/connect/userinfo", discovery.GetProperty("userinfo_endpoint").GetString());
        string[] scopes = discovery.GetProperty("scopes_supported").EnumerateArray().Select(s => s.GetString()!).ToArray();
        Assert.Subset(scopes.ToHashSet(), new HashSet<string> { "openid", "profile", "email", "proxyidentity", "offline_access", "api.identity" });
    }

    [Fact]
    public async Task TokenIsIssuedToTheClientCredentialsClientWithItsKeyOnly()
    {
        Assert.DoesNotContain("error:", await ClientCredentialsToken(AuthServerFixture.GatewayKey));
        Assert.Contains("invalid_client", await ClientCredentialsToken("wrong-key"));
    }

    /// <summary>
    /// The Terminal Client's sign-in: authorize (code with PKCE) for the signed-in user, the code for
    /// tokens, then userinfo with the user's claims.
    /// </summary>
    [Fact]
    public async Task AuthorizeCodeFlowAndUserInfo()
    {
        string verifier = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        string challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        string authorize = "connect/authorize?response_type=code&client_id=TerminalClient&scope=openid%20profile%20email%20proxyidentity%20offline_access"
            + "&redirect_uri=" + Uri.EscapeDataString(AuthServerFixture.RedirectUri) + "&code_challenge=" + challenge + "&code_challenge_method=S256&state=s1";

        using HttpClient anonymous = _server.Browser();
        string login = (await anonymous.GetAsync(authorize)).Headers.Location!.OriginalString;
        Assert.Contains("/auth/Account/Login/Index?ReturnUrl=%2Fauth%2Fconnect%2Fauthorize", login);

        using HttpClient user = _server.Browser(AuthServerFixture.User(2));
        Uri callback = (await user.GetAsync(authorize)).Headers.Location!;
        Assert.StartsWith(AuthServerFixture.RedirectUri, callback.ToString());
        string code = System.Web.HttpUtility.ParseQueryString(callback.Query)["code"]!;
        HttpResponseMessage tokens = await user.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = AuthServerFixture.RedirectUri, ["code_verifier"] = verifier,
            ["client_id"] = Config.TerminalClientId, ["client_secret"] = AuthServerFixture.TerminalKey,
        }));
        JsonElement answer = JsonDocument.Parse(await tokens.Content.ReadAsStringAsync()).RootElement;
        Assert.True(answer.TryGetProperty("refresh_token", out _));

        HttpRequestMessage userinfo = new HttpRequestMessage(HttpMethod.Get, "connect/userinfo");
        userinfo.Headers.Authorization = new AuthenticationHeaderValue("Bearer", answer.GetProperty("access_token").GetString());
        JsonElement claims = JsonDocument.Parse(await (await user.SendAsync(userinfo)).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal("CN=alice,DC=example,DC=test", claims.GetProperty("sub").GetString());
        Assert.Equal("EXAMPLE\\alice", claims.GetProperty("accountName").GetString());
        Assert.Equal("EXAMPLE (example.test)", claims.GetProperty("PIMauthority").GetString());
    }

    [Fact]
    public async Task LocalLoginChecksTheCredentialsAndThrottlesBadPasswords()
    {
        using HttpClient browser = _server.Browser();
        // Accepted by the AD stand-in, the login goes on to the user category, where the database is not there.
        string accepted = await (await AuthServerFixture.Post(browser, "Account/Login/Index", null!, ("Username", "EXAMPLE\\alice"), ("Password", "alice-password"))).Content.ReadAsStringAsync();
        Assert.DoesNotContain("Invalid user name or password", accepted);
        Assert.Contains("SQL Server", accepted);

        string refused = await (await AuthServerFixture.Post(browser, "Account/Login/Index", null!, ("Username", "EXAMPLE\\alice"), ("Password", "wrong"))).Content.ReadAsStringAsync();
        Assert.Contains("Invalid user name or password", refused);

        // Four different bad passwords within 20 seconds: the right one is refused too.
        for (int i = 0; i < 4; i++)
        {
            await AuthServerFixture.Post(browser, "Account/Login/Index", null!, ("Username", "EXAMPLE\\bob"), ("Password", "wrong" + i));
        }
        string blocked = await (await AuthServerFixture.Post(browser, "Account/Login/Index", null!, ("Username", "EXAMPLE\\bob"), ("Password", "bob-password"))).Content.ReadAsStringAsync();
        Assert.Contains("Invalid user name or password", blocked);
    }

    /// <summary>
    /// Only a change of wrong password counts: one wrong password, then another typed four times,
    /// is two failures, so the right one is accepted.
    /// </summary>
    [Fact]
    public async Task RepeatingTheLastWrongPasswordDoesNotCount()
    {
        using HttpClient browser = _server.Browser();
        await AuthServerFixture.Post(browser, "Account/Login/Index", null!, ("Username", "EXAMPLE\\dave"), ("Password", "wrong"));
        for (int i = 0; i < 4; i++)
        {
            await AuthServerFixture.Post(browser, "Account/Login/Index", null!, ("Username", "EXAMPLE\\dave"), ("Password", "wrong again"));
        }
        string accepted = await (await AuthServerFixture.Post(browser, "Account/Login/Index", null!, ("Username", "EXAMPLE\\dave"), ("Password", "dave-password"))).Content.ReadAsStringAsync();
        Assert.Contains("SQL Server", accepted);
    }

    /// <summary>
    /// The Duo second factor as the login page drives it (its session keys are written after the
    /// user category, beyond the database here), with a 40-character secret like Duo's: the redirect
    /// carries a request JWT signed HS512 with that secret; Duo's host not answering, the code
    /// exchange fails with the DuoException that the page's callback turns into "The second factor
    /// check did not succeed".
    /// </summary>
    [Fact]
    public async Task DuoSecondFactorSignsWithTheSecretAndFailsAsDuoException()
    {
        BaseProvider duo = ProviderCollection.CreateNewProvider("duomfa", "duomfa", true, null)!;
        DuoMFAProviderSettingsModel settings = (DuoMFAProviderSettingsModel)duo.GetProviderSettings();
        string secret = "0123456789abcdefghij0123456789ABCDEFGHIJ";
        // Duo's API host: a closed port of this machine, so every call fails at the connection.
        (settings.DuoMFA_ClientId, settings.DuoMFA_Secret, settings.DuoMFA_APIhostname) = ("DIAAAAAAAAAAAAAAAAAA", secret, "127.0.0.1:1");
        BaseMFAOnlyProcessor processor = duo.GetMFAOnlyProcessor(_server.BaseUri + "Account/Login/Index?handler=MFAcallback")!;
        ISession session = _server.App.Services.GetRequiredService<ISessionStore>().Create("duo", TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1), () => true, true);

        RedirectResult redirect = (RedirectResult)await processor.BeginEndUserMFA(session, "alice", new object());
        string[] jwt = System.Web.HttpUtility.ParseQueryString(new Uri(redirect.Url).Query)["request"]!.Split('.');
        Assert.Equal(HMACSHA512.HashData(Encoding.UTF8.GetBytes(secret), Encoding.ASCII.GetBytes(jwt[0] + "." + jwt[1])), Base64Url.DecodeFromChars(jwt[2]));
        JsonElement request = JsonDocument.Parse(Base64Url.DecodeFromChars(jwt[1])).RootElement;
        Assert.Equal("alice", request.GetProperty("duo_uname").GetString());

        string state = request.GetProperty("state").GetString()!;
        await Assert.ThrowsAsync<DuoException>(() => processor.CompleteEndUserMFA(session, "alice", new object(), state, "code-1"));
    }

    /// <summary>
    /// Stored provider settings that do not parse (here cut short) are logged without their text, so
    /// the Entra ID application key and the Duo secret stay out of the log.
    /// </summary>
    [Fact]
    public void SettingsThatDoNotParseKeepTheirSecretsOutOfTheLog()
    {
        BaseProviderSettingsModel entra = ProviderCollection.CreateNewProvider("entraid", "entraid", true, null)!.GetProviderSettings();
        BaseProviderSettingsModel duo = ProviderCollection.CreateNewProvider("duomfa", "duomfa", true, null)!.GetProviderSettings();
        StringWriter log = new StringWriter();
        TextWriterTraceListener listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            entra.Parameters = "{\"EntraID_ClientId\":\"Client-1\",\"EntraID_ApplicationKey\":\"entra-key-1\"";
            duo.Parameters = "{\"DuoMFA_ClientId\":\"DIAAAAAAAAAAAAAAAAAA\",\"DuoMFA_Secret\":\"duo-secret-1\"";
        }
        finally
        {
            Trace.Listeners.Remove(listener);
        }
        Assert.Contains("trying to process JSON", log.ToString());
        Assert.DoesNotContain("entra-key-1", log.ToString());
        Assert.DoesNotContain("duo-secret-1", log.ToString());
    }

    /// <summary>
    /// The settings editor: the cards, add a provider, edit a value with its type check, enabling runs
    /// the provider test, cancel, delete, and apply up to the database.
    /// </summary>
    [Fact]
    public async Task SettingsHandlersRoundTripUpToTheDatabase()
    {
        using HttpClient standard = _server.Browser(AuthServerFixture.User(2));
        Assert.Equal(HttpStatusCode.Forbidden, (await standard.GetAsync("Settings")).StatusCode);

        using HttpClient admin = _server.Browser(AuthServerFixture.User(1));
        string cards = await admin.GetStringAsync("Settings");
        Assert.Contains("Global settings (global)", cards);
        Assert.Contains("Windows native authentication (windows)", cards);

        HttpResponseMessage added = await AuthServerFixture.Post(admin, "Settings", "AddProvider", ("providerName", "entraid"));
        Assert.Equal("/auth/Settings/Edit?card=entraid", added.Headers.Location!.OriginalString);
        string edit = "Settings/Edit?card=entraid";
        string badDomain = await (await AuthServerFixture.Post(admin, edit, "UpdateSingleSetting", ("settingName", "EntraID_Domain"), ("displayName", "Entra ID Domain"), ("settingValue", "bad domain!"))).Content.ReadAsStringAsync();
        Assert.Contains("is a DNS name", badDomain);
        string goodDomain = await (await AuthServerFixture.Post(admin, edit, "UpdateSingleSetting", ("settingName", "EntraID_Domain"), ("displayName", "Entra ID Domain"), ("settingValue", "contoso.onmicrosoft.com"))).Content.ReadAsStringAsync();
        Assert.Contains("value=\"contoso.onmicrosoft.com\"", goodDomain);
        string enable = await (await AuthServerFixture.Post(admin, edit, "UpdateEnabled", ("settingName", "Enabled"), ("settingValue", "on"))).Content.ReadAsStringAsync();
        Assert.Contains("Cannot enable this provider: Entra ID configruation requires", enable);
        Assert.Equal("/auth/Settings", (await AuthServerFixture.Post(admin, edit, "CancelSettingsChanges")).Headers.Location!.OriginalString);
        Assert.DoesNotContain("(entraid)", await admin.GetStringAsync("Settings"));

        string deleted = await (await AuthServerFixture.Post(admin, "Settings", "DeleteCard", ("card", "windows"), ("settingName", "DELETE"), ("settingValue", "on"))).Content.ReadAsStringAsync();
        Assert.DoesNotContain("(windows)", deleted);
        Assert.Contains("handler=ApplyAllSettings", deleted);
        string applied = await (await AuthServerFixture.Post(admin, "Settings", "ApplyAllSettings")).Content.ReadAsStringAsync();
        Assert.Contains("Unable to save settings.  No changes have been persisted.", applied);
        Assert.Contains("(windows)", await (await AuthServerFixture.Post(admin, "Settings", "CancelSettingsChanges")).Content.ReadAsStringAsync());
    }

    /// <summary>
    /// A web address is decoded once, then checked: "%2520" is kept as "%20", not decoded again into a
    /// space that the check refuses.
    /// </summary>
    [Fact]
    public async Task WebAddressSettingIsDecodedOnlyOnce()
    {
        using HttpClient admin = _server.Browser(AuthServerFixture.User(1));
        await admin.GetStringAsync("Settings");
        string edited = await (await AuthServerFixture.Post(admin, "Settings/Edit?card=global", "UpdateSingleSetting", ("settingName", "IdentityManagerRoot"), ("displayName", "Authentication Manager URL"), ("settingValue", "https://server.example.test/auth%2520x"))).Content.ReadAsStringAsync();
        Assert.Contains("value=\"https://server.example.test/auth%20x/\"", edited);
    }

    /// <summary>
    /// The routes of the gateway's identity library, with its bearer token: the directory queries and
    /// the user management envelope (no Entra ID provider is configured here).
    /// </summary>
    [Fact]
    public async Task ApiRoutesAnswerWithTheBearerToken()
    {
        using HttpClient api = _server.Browser();
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.GetAsync("api/AccountAuthorities")).StatusCode);
        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await ClientCredentialsToken(AuthServerFixture.GatewayKey));

        List<string> authorities = JsonSerializer.Deserialize<List<string>>(await api.GetStringAsync("api/AccountAuthorities"))!;
        Assert.Contains(Environment.MachineName, authorities);
        Assert.Contains(Environment.MachineName, await api.GetStringAsync("api/ComputerAuthorities"));
        List<PIMAccount> accounts = JsonSerializer.Deserialize<List<PIMAccount>>(await api.GetStringAsync($"api/SearchForAccounts?Authority={Environment.MachineName}&SearchText=a&Flags=Users,%20Groups&SizeLimit=10"))!;
        Assert.Empty(accounts);
        Assert.Equal(HttpStatusCode.OK, (await api.GetAsync("api/DistinguishedNameForComputer?Authority=EXAMPLE%20(example.test)&MachineName=PC1")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await api.GetAsync("api/MembershipsForComputer?Authority=EXAMPLE%20(example.test)&MachineName=PC1")).StatusCode);

        ApiResult<string> authority = JsonSerializer.Deserialize<ApiResult<string>>(await api.GetStringAsync("api/usermgmt/Authority"), CaseInsensitive)!;
        Assert.True(authority.Success);
        ApiResult<DirectoryUserInfo[]> users = JsonSerializer.Deserialize<ApiResult<DirectoryUserInfo[]>>(await api.GetStringAsync("api/usermgmt/UsersEx"), CaseInsensitive)!;
        Assert.False(users.Success);
        Assert.Equal("NO_PROVIDER", users.ErrorCode);
        Assert.True(users.NoRetry);
    }

    /// <summary>
    /// The external login with an Entra ID provider configured: the login page offers it, its
    /// challenge goes to the authority's metadata (the HTTP call, which fails here), and the callback,
    /// given the external cookie the provider's sign-in leaves, maps the claims and asks the database
    /// for the user category, which fails at the connection. Without that cookie it stops at once.
    /// (The optional Duo factor follows the category, so here it lies beyond the database.)
    /// </summary>
    [Fact]
    public async Task ExternalLoginGoesToTheAuthorityThenToTheUserCategory()
    {
        // The settings as the database would give them; the provider's scheme as Program adds it.
        BaseProvider entra = ProviderCollection.CreateNewProvider("entraid", "entraid", true, null)!;
        EntraIDProviderSettingsModel settings = (EntraIDProviderSettingsModel)entra.GetProviderSettings();
        (settings.EntraID_Domain, settings.EntraID_ClientId, settings.EntraID_ApplicationKey) = ("Contoso.onmicrosoft.com", "Client-1", "key");
        ServiceCollection services = new ServiceCollection();
        services.AddLogging().AddDataProtection();
        entra.AddAuthProviderToBuilder(services.AddAuthentication());
        // Entra ID can't be reached from here: its HTTP calls fail at the connection, at once.
        services.Configure<OpenIdConnectOptions>("entraid", o => o.BackchannelHttpHandler = new SocketsHttpHandler
        {
            ConnectCallback = (_, _) => throw new HttpRequestException("no network here"),
        });
        IServiceProvider server = _server.App.Services;
        server.GetRequiredService<IOptionsMonitorCache<OpenIdConnectOptions>>().TryAdd("entraid", services.BuildServiceProvider().GetRequiredService<IOptionsMonitor<OpenIdConnectOptions>>().Get("entraid"));
        server.GetRequiredService<IAuthenticationSchemeProvider>().AddScheme(new AuthenticationScheme("entraid", null, typeof(OpenIdConnectHandler)));
        GlobalState.StartupConfiguration.Providers.Add(entra);
        LoggedErrors errors = new LoggedErrors();
        server.GetRequiredService<ILoggerFactory>().AddProvider(errors);
        try
        {
            using HttpClient anonymous = _server.Browser();
            Assert.Contains("scheme=entraid", await anonymous.GetStringAsync("Account/Login/Index"));
            Assert.Equal(HttpStatusCode.InternalServerError, (await anonymous.GetAsync("Account/Login/Index?handler=External&scheme=entraid")).StatusCode);
            Assert.Contains("https://login.microsoftonline.com/contoso.onmicrosoft.com/v2.0/.well-known/openid-configuration", errors.Last().Message);

            Assert.Equal(HttpStatusCode.InternalServerError, (await anonymous.GetAsync("ExternalLogin/Callback")).StatusCode);
            Assert.Contains("External authentication error", errors.Last().Message);

            CookieAuthenticationOptions external = server.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get("idsrv.external");
            ClaimsPrincipal outside = new ClaimsPrincipal(new ClaimsIdentity(
                [new Claim("sub", "oid-1"), new Claim("name", "Carol"), new Claim("preferred_username", "carol@contoso.onmicrosoft.com"), new Claim("groups", "group-1")], "entraid"));
            AuthenticationProperties properties = new AuthenticationProperties(new Dictionary<string, string?> { ["scheme"] = "entraid", ["returnUrl"] = "~/" });
            CookieContainer cookies = new CookieContainer();
            cookies.Add(_server.BaseUri, new Cookie(external.Cookie.Name!, external.TicketDataFormat.Protect(new AuthenticationTicket(outside, properties, "idsrv.external")), "/auth"));
            using HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies }) { BaseAddress = _server.BaseUri, Timeout = TimeSpan.FromSeconds(60) };
            Assert.Equal(HttpStatusCode.InternalServerError, (await browser.GetAsync("ExternalLogin/Callback")).StatusCode);
            Assert.IsType<Microsoft.Data.SqlClient.SqlException>(errors.Last());
        }
        finally
        {
            GlobalState.StartupConfiguration.Providers.Remove(entra);
            server.GetRequiredService<IAuthenticationSchemeProvider>().RemoveScheme("entraid");
        }
    }

    /// <summary>
    /// The exceptions the server logs, a request's unhandled exception among them.
    /// </summary>
    private sealed class LoggedErrors : ConcurrentQueue<Exception>, ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel) => logLevel >= Microsoft.Extensions.Logging.LogLevel.Error;
        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (exception != null)
            {
                Enqueue(exception);
            }
        }
        public void Dispose() { }
    }
}
