// Does the COM host's part for PIMInterfaceLib (009). It starts the Authentication Manager (023) in
// process on 127.0.0.1 as its tests do: the database step goes to a closed port of this machine and
// fails at once, and the component API keys that the database would give are set here. Then it
// configures PIMInterface against it, calls each job and prints the results. A signed-in user's
// tokens come from the Terminal Client's sign-in, with the sign-in cookie made here, because the
// login page needs the gateway database for the user's category.
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AuthServer;
using Duende.IdentityServer.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Proxy.Identity.PIMInterfaceLib;
using Proxy.Interface.Log;
using WebApp.Infrastructure;

class Program
{
    const string GatewayKey = "example-gateway-key-0123456789";
    const string TerminalKey = "example-terminal-key-0123456789";
    const string RedirectUri = "http://127.0.0.1/app/Terminal/signin-oidc";

    class CountingSink : IParentDiagnosticLogSink
    {
        public int Lines;
        public void WriteLine(string message) => Interlocked.Increment(ref Lines);
    }

    static async Task<int> Main()
    {
        SetStatic(typeof(DatabaseAccess), "_connectionString", "Data Source=tcp:127.0.0.1,1;Connect Timeout=1;Integrated Security=true;Encrypt=false");
        SetStatic(typeof(AppConfiguration), "_pimAPIKey", TerminalKey);
        SetStatic(typeof(AppConfiguration), "_pimGWSAPIKey", GatewayKey);
        SetStatic(typeof(AppConfiguration), "_isFullyInitialized", true);
        WebApplication app = AuthServer.Program.BuildWebApplication(new[] { "localhost", "--Logging:LogLevel:Default=Warning" });
        app.Services.GetRequiredService<IEnumerable<Client>>().First(c => c.ClientId == Config.TerminalClientId).RedirectUris.Add(RedirectUri);
        await app.StartAsync();
        string url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http://127.0.0.1")) + "/auth/";
        Console.WriteLine("Authentication Manager: " + url);

        // The gateway's configuration: its API client and key, the access flags and its log sink.
        CountingSink sink = new CountingSink();
        IPIMInterface pim = new PIMInterface();
        pim.configuration.serverURL = url;
        pim.configuration.PIMAPIClient = Config.GatewayClientId;
        pim.configuration.PIMAPIKey = GatewayKey;
        pim.configuration.localAccessFlags = PIMLocalAccessFlags.PreferSAMAccountName;
        pim.configuration.Logger = sink;

        Run("accountAuthorities", () => pim.accountAuthorities);
        Run("computerAuthorities", () => pim.computerAuthorities);
        Run("SearchForAccounts", () => pim.SearchForAccounts(Environment.MachineName, "a", PIMSearchFlags.Users | PIMSearchFlags.Groups, 10).Count + " account(s)");
        Run("GetDistinguishedNameForComputer", () => "'" + pim.GetDistinguishedNameForComputer("EXAMPLE (example.test)", "PC1") + "'");
        Run("GetMembershipsForComputer", () => "'" + pim.GetMembershipsForComputer("EXAMPLE (example.test)", "PC1") + "'");
        Run("GetPIMOperationMode", () => pim.GetPIMOperationMode);
        Run("GetPIMPreferUPNname", () => pim.GetPIMPreferUPNname);
        Run("GetPIMRequireLDAPS", () => pim.GetPIMRequireLDAPS);
        Run("GetPIMSignonInfo", () => pim.GetPIMSignonInfo().Count + " named values");

        // The directory user and group calls of the .NET interface.
        PIMInterface_v11 net = new PIMInterface_v11();
        net.configuration.serverURL = url;
        net.configuration.PIMAPIClient = Config.GatewayClientId;
        net.configuration.PIMAPIKey = GatewayKey;
        Run("GetDirectoryAuthority", () => net.GetDirectoryAuthority().ToString());
        Run("GetUsersInDirectory", () => net.GetUsersInDirectory().ToString());
        Run("GetUsersExInDirectory", () => net.GetUsersExInDirectory("Staff").ToString());
        Run("GetUserDetailsInDirectory", () => net.GetUserDetailsInDirectory("alice").ToString());
        Run("GetSecurityGroupsInDirectory", () => net.GetSecurityGroupsInDirectory().ToString());
        Run("CreateSecGroupInDirectory", () => net.CreateSecGroupInDirectory("Staff").ToString());
        Run("AddSecGroupMembershipInDirectory", () => net.AddSecGroupMembershipInDirectory("Staff", "alice").ToString());
        Run("RemoveSecGroupMembershipInDirectory", () => net.RemoveSecGroupMembershipInDirectory("Staff", "alice").ToString());
        Run("DeleteSecGroupInDirectory", () => net.DeleteSecGroupInDirectory("Staff").ToString());
        Run("CreateUserInDirectory", () => net.CreateUserInDirectory("alice@example.test").ToString());
        Run("DeleteUserInDirectory", () => net.DeleteUserInDirectory("alice@example.test").ToString());

        // The user's tokens are the Terminal Client's, so the token calls go with that client.
        (string access, string refresh) = await SignIn(app, new Uri(url));
        IPIMInterface terminal = new PIMInterface();
        terminal.configuration.serverURL = url;
        terminal.configuration.PIMAPIClient = Config.TerminalClientId;
        terminal.configuration.PIMAPIKey = TerminalKey;
        Run("ValidateToken", () => { IPIMAccount a = terminal.ValidateToken(access, refresh, out string groups); return $"{a.name}, {a.authority}, {a.accountID}, groups '{groups}'"; });
        Run("RefreshToken", () => { string old = access; access = terminal.RefreshToken(refresh, out refresh); return access != old ? "new access and refresh tokens" : "same token"; });
        Run("ValidateToken (refreshed)", () => terminal.ValidateToken(access, null, out _).name);
        PIMInterface_v11 revoker = new PIMInterface_v11();
        revoker.configuration.serverURL = url;
        revoker.configuration.PIMAPIClient = Config.TerminalClientId;
        revoker.configuration.PIMAPIKey = TerminalKey;
        Run("RevokeTokenAsync", () => { revoker.RevokeTokenAsync(refresh).Wait(); return "refresh token revoked"; });
        Run("ValidateToken (refused token, revoked refresh token)", () => terminal.ValidateToken("not-a-token", refresh, out _).name);
        Console.WriteLine("Log sink: {0} lines", sink.Lines);

        await app.StopAsync();
        return 0;
    }

    static void Run(string job, Func<string> call)
    {
        try
        {
            Console.WriteLine("{0}: {1}", job, call());
        }
        catch (Exception ex)
        {
            Console.WriteLine("{0}: {1} (0x{2:X8}) {3}", job, ex.GetType().Name, ex.HResult, ex.Message);
        }
    }

    static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);
    }

    /// <summary>
    /// The Terminal Client's sign-in of a user: authorize (code with PKCE) with the user's sign-in
    /// cookie, then the code for the access and refresh tokens.
    /// </summary>
    static async Task<(string, string)> SignIn(WebApplication app, Uri baseUri)
    {
        CookieAuthenticationOptions options = app.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get("idsrv");
        ClaimsPrincipal user = new ClaimsPrincipal(new ClaimsIdentity(new[]
        {
            new Claim("sub", "CN=alice,DC=example,DC=test"), new Claim("name", "Alice"), new Claim(Config.claimTypesAccountName, "EXAMPLE\\alice"),
            new Claim(Config.claimTypesPIMauthority, "EXAMPLE (example.test)"), new Claim(Config.claimTypesProxyUserCategory, "2"),
        }, "idsrv", "name", "role"));
        System.Net.CookieContainer cookies = new System.Net.CookieContainer();
        cookies.Add(baseUri, new System.Net.Cookie(options.Cookie.Name!, options.TicketDataFormat.Protect(new AuthenticationTicket(user, new AuthenticationProperties(), "idsrv")), "/auth"));
        using HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies }) { BaseAddress = baseUri, Timeout = TimeSpan.FromSeconds(60) };

        string verifier = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        string challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        Uri callback = (await browser.GetAsync("connect/authorize?response_type=code&client_id=" + Config.TerminalClientId + "&scope=openid%20profile%20email%20proxyidentity%20offline_access"
            + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri) + "&code_challenge=" + challenge + "&code_challenge_method=S256&state=1")).Headers.Location!;
        HttpResponseMessage tokens = await browser.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["code"] = System.Web.HttpUtility.ParseQueryString(callback.Query)["code"]!, ["redirect_uri"] = RedirectUri,
            ["code_verifier"] = verifier, ["client_id"] = Config.TerminalClientId, ["client_secret"] = TerminalKey,
        }));
        JsonElement answer = JsonDocument.Parse(await tokens.Content.ReadAsStringAsync()).RootElement;
        return (answer.GetProperty("access_token").GetString()!, answer.GetProperty("refresh_token").GetString()!);
    }
}
