using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AuthServer;
using Proxy.Identity.PIMInterfaceLib;
using Proxy.Interface.Log;
using Xunit;

/// <summary>
/// The client library against the started Authentication Manager, configured as a COM host does
/// it: server URL, API client and key, access flags and a log sink.
/// </summary>
public class PIMInterfaceTests : IClassFixture<AuthServerFixture>
{
    private readonly AuthServerFixture _server;

    public PIMInterfaceTests(AuthServerFixture server)
    {
        _server = server;
    }

    private class Sink : IParentDiagnosticLogSink
    {
        public readonly List<string> Lines = new List<string>();
        public void WriteLine(string message) { lock (Lines) Lines.Add(message); }
    }

    private IPIMInterface Configure(string client, string key, IParentDiagnosticLogSink sink = null)
    {
        IPIMInterface pim = new PIMInterface();
        pim.configuration.serverURL = _server.BaseUri.ToString();
        pim.configuration.PIMAPIClient = client;
        pim.configuration.PIMAPIKey = key;
        pim.configuration.localAccessFlags = PIMLocalAccessFlags.UseLDAPS;
        if (sink != null) pim.configuration.Logger = sink;
        return pim;
    }

    private IPIMInterface Gateway(IParentDiagnosticLogSink sink = null) => Configure(Config.GatewayClientId, AuthServerFixture.GatewayKey, sink);

    /// <summary>
    /// A signed-in user's access and refresh tokens of the Terminal Client (authorize with PKCE, then the code).
    /// </summary>
    private async Task<(string Access, string Refresh)> UserTokens()
    {
        string verifier = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        string challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        using HttpClient user = _server.Browser(AuthServerFixture.User(2));
        Uri callback = (await user.GetAsync("connect/authorize?response_type=code&client_id=TerminalClient&scope=openid%20profile%20email%20proxyidentity%20offline_access"
            + "&redirect_uri=" + Uri.EscapeDataString(AuthServerFixture.RedirectUri) + "&code_challenge=" + challenge + "&code_challenge_method=S256&state=s1")).Headers.Location!;
        HttpResponseMessage tokens = await user.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["code"] = System.Web.HttpUtility.ParseQueryString(callback.Query)["code"]!, ["redirect_uri"] = AuthServerFixture.RedirectUri,
            ["code_verifier"] = verifier, ["client_id"] = Config.TerminalClientId, ["client_secret"] = AuthServerFixture.TerminalKey,
        }));
        JsonElement answer = JsonDocument.Parse(await tokens.Content.ReadAsStringAsync()).RootElement;
        return (answer.GetProperty("access_token").GetString()!, answer.GetProperty("refresh_token").GetString()!);
    }

    [Fact]
    public void AuthoritiesComeWithTheClientTokenAndAreLogged()
    {
        Sink sink = new Sink();
        IPIMInterface pim = Gateway(sink);
        Assert.Contains(Environment.MachineName, pim.accountAuthorities.Split(','));
        Assert.Contains(Environment.MachineName, pim.computerAuthorities.Split(','));
        Assert.Contains(sink.Lines, l => l.StartsWith("INFO: GetAccountAuthorities returning"));
    }

    [Fact]
    public void SearchAndComputerQueriesAnswer()
    {
        IPIMInterface pim = Gateway();
        IPIMAccountCollection accounts = pim.SearchForAccounts(Environment.MachineName, "a", PIMSearchFlags.Users | PIMSearchFlags.Groups, 10);
        Assert.Equal(0, accounts.Count);
        Assert.Equal(string.Empty, pim.GetDistinguishedNameForComputer("EXAMPLE (example.test)", "PC1"));
        Assert.Equal(string.Empty, pim.GetMembershipsForComputer("EXAMPLE (example.test)", "PC1"));
        // A refused search (size limit out of the directory's bounds) reaches the COM caller as a COMException.
        Assert.Throws<COMException>(() => pim.SearchForAccounts(Environment.MachineName, "a", PIMSearchFlags.Users, 5000));
    }

    [Fact]
    public async Task ModeFlagsAndSignonInfoComeFromDiscovery()
    {
        IPIMInterface pim = Gateway();
        Assert.Equal("domain", pim.GetPIMOperationMode);
        Assert.Equal("True", pim.GetPIMPreferUPNname);
        Assert.Equal("False", pim.GetPIMRequireLDAPS);
        using HttpClient browser = _server.Browser();
        int entries = JsonDocument.Parse(await browser.GetStringAsync(".well-known/openid-configuration")).RootElement.EnumerateObject().Count();
        Assert.Equal(entries, pim.GetPIMSignonInfo().Count);
    }

    [Fact]
    public async Task ValidateTokenGivesTheUserAndRefusesABadToken()
    {
        (string access, string refresh) = await UserTokens();
        IPIMInterface pim = Configure(Config.TerminalClientId, AuthServerFixture.TerminalKey);
        IPIMAccount account = pim.ValidateToken(access, null, out string groups);
        Assert.Equal("EXAMPLE\\alice", account.name);
        Assert.Equal("EXAMPLE (example.test)", account.authority);
        Assert.Equal("CN=alice,DC=example,DC=test", account.accountID);
        Assert.False(account.isGroup);

        COMException refused = Assert.Throws<COMException>(() => pim.ValidateToken("not-a-token", null, out groups));
        Assert.Equal(unchecked((int)0x8A0C01DC), refused.HResult);
        Assert.Equal("", groups);
    }

    /// <summary>
    /// A refused access token is renewed with the refresh token; a revoked refresh token renews nothing.
    /// </summary>
    [Fact]
    public async Task RefreshTokenRenewsUntilRevoked()
    {
        (string _, string refresh) = await UserTokens();
        IPIMInterface pim = Configure(Config.TerminalClientId, AuthServerFixture.TerminalKey);
        Assert.Equal("EXAMPLE\\alice", pim.ValidateToken("not-a-token", refresh, out _).name);

        (string access2, string refresh2) = await UserTokens();
        string access3 = pim.RefreshToken(refresh2, out string refresh3);
        Assert.NotEqual(access2, access3);
        Assert.Equal("EXAMPLE\\alice", pim.ValidateToken(access3, null, out _).name);

        PIMInterface_v11 net = new PIMInterface_v11();
        net.configuration.serverURL = _server.BaseUri.ToString();
        net.configuration.PIMAPIClient = Config.TerminalClientId;
        net.configuration.PIMAPIKey = AuthServerFixture.TerminalKey;
        await net.RevokeTokenAsync(refresh3);
        Assert.ThrowsAny<Exception>(() => pim.RefreshToken(refresh3, out _));
        Assert.Throws<COMException>(() => pim.ValidateToken("not-a-token", refresh3, out _));
    }

    [Fact]
    public void DirectoryCallsAnswerInTheApiEnvelope()
    {
        PIMInterface_v11 net = new PIMInterface_v11();
        net.configuration.serverURL = _server.BaseUri.ToString();
        net.configuration.PIMAPIClient = Config.GatewayClientId;
        net.configuration.PIMAPIKey = AuthServerFixture.GatewayKey;
        Assert.True(net.GetDirectoryAuthority().Success);
        // Without an Entra ID provider the directory calls are refused with the server's own code.
        var users = net.GetUsersExInDirectory("Staff");
        Assert.False(users.Success);
        Assert.Equal("NO_PROVIDER", users.ErrorCode);
        Assert.Equal("NO_PROVIDER", net.AddSecGroupMembershipInDirectory("Staff", "alice").ErrorCode);
    }
}
