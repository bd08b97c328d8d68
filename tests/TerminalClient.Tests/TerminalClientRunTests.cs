using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Runs the Terminal Client as its users start it (dotnet TerminalClient.dll [args]), each run with
/// its own log folder, and stops it with SIGTERM as the service manager or Ctrl+C would.
/// </summary>
public sealed class TerminalClientProcess : IDisposable
{
    public readonly string LogFolder = Path.Combine(Path.GetTempPath(), "TerminalClientTests-" + Guid.NewGuid().ToString("N"));
    public readonly Process Process;
    public readonly List<string> Output = new List<string>();

    public TerminalClientProcess(params string[] args)
    {
        string projectDir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(projectDir, "016_Client")))
        {
            projectDir = Path.GetDirectoryName(projectDir.TrimEnd(Path.DirectorySeparatorChar));
        }
        ProcessStartInfo startInfo = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.Combine(projectDir, "016_Client"),
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TerminalClient.dll"));
        foreach (string arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }
        startInfo.Environment["TMPDIR"] = LogFolder;
        Directory.CreateDirectory(LogFolder);
        Process = Process.Start(startInfo);
        Process.OutputDataReceived += (s, e) => { lock (Output) { if (e.Data != null) Output.Add(e.Data); } };
        Process.BeginOutputReadLine();
    }

    public string Log => File.Exists(LogPath) ? File.ReadAllText(LogPath) : string.Empty;

    private string LogPath => Path.Combine(LogFolder, "ProxyLogs", "Terminal.log");

    /// <summary>
    /// Waits up to a minute for the condition.
    /// </summary>
    public void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 600 && !condition() && !Process.HasExited; i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(condition());
    }

    public string ListeningLine()
    {
        Func<string> line = () => { lock (Output) { return Output.FirstOrDefault(l => l.Contains("is listening on addresses:")); } };
        WaitFor(() => line() != null);
        return line();
    }

    public void Stop()
    {
        Process.Start("kill", "-TERM " + Process.Id).WaitForExit();
        Assert.True(Process.WaitForExit(30000));
    }

    public void Dispose()
    {
        if (!Process.HasExited)
        {
            Process.Kill();
        }
        Process.Dispose();
    }
}

public class TerminalClientRunTests
{
    [Fact]
    public void LocalhostDebugStartBindsLoopbackOnDynamicPortsAndLogsTheStop()
    {
        using (TerminalClientProcess client = new TerminalClientProcess("localhost", "debug"))
        {
            string line = client.ListeningLine();
            Assert.Matches(@"http://127\.0\.0\.1:[1-9][0-9]*,http://\[::1\]:[1-9][0-9]*$", line);
            client.WaitFor(() => client.Log.Contains("WindowsServiceMainThread::ExecuteAsync waiting for AppConfiguration.IsFullyInitialized == true"));
            Assert.Contains("AppConfiguration.IsFullyInitialized() == False, initializing web server", client.Log);
            Assert.DoesNotContain("SQL", client.Log);

            client.Stop();
            Assert.Equal(0, client.Process.ExitCode);
            Assert.EndsWith("INFO: Program.Main exiting", client.Log.TrimEnd());
        }
    }

    [Fact]
    public void ServiceStartWaitsForTheDatabaseAndRetries()
    {
        using (TerminalClientProcess client = new TerminalClientProcess())
        {
            client.WaitFor(() => client.Log.Contains("Waiting to retry database operation..."));
            Assert.Contains("AppConfiguration.InitializeAppConfigurationFromDb - Error getting AllPIMSettings", client.Log);
            Assert.Contains("Microsoft.Data.SqlClient.SqlException", client.Log);
            Assert.Contains("Startup error: unable to read configuration from SQL database", client.Log);
            Assert.DoesNotContain("initializing web server", client.Log);

            client.Stop();
            Assert.Contains("Program.Main exiting", client.Log);
        }
    }
}

/// <summary>
/// The /Test page of one Terminal Client running in localhost mode.
/// </summary>
public class TestPageTests : IClassFixture<TestPageTests.Running>
{
    public sealed class Running : IDisposable
    {
        public readonly TerminalClientProcess Client = new TerminalClientProcess("localhost");
        public readonly Uri Address;

        public Running()
        {
            Address = new Uri(Regex.Match(Client.ListeningLine(), @"http://127\.0\.0\.1:\d+").Value);
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }

    private readonly Uri address;
    private readonly CookieContainer cookies = new CookieContainer();
    private readonly HttpClient http;

    public TestPageTests(Running running)
    {
        address = running.Address;
        http = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = address, Timeout = TimeSpan.FromSeconds(30) };
    }

    [Fact]
    public async Task GetFillsTheFormFromItsCookiesAndLoadsItsScript()
    {
        cookies.Add(address, new Cookie("hostname", "gw-host"));
        cookies.Add(address, new Cookie("protocol2", "TCP"));

        string page = await http.GetStringAsync("/Test");

        Assert.Contains("id=\"hostnameCP\" value=\"gw-host\"", page);
        Assert.Contains("$(\"#protocolCP2\").val(\"TCP\");", page);
        Assert.Contains("<script src=\"/lib/jquery/jquery.min.js\"></script>", page);
        Assert.Equal(HttpStatusCode.OK, (await http.GetAsync("/lib/jquery/jquery.min.js")).StatusCode);
    }

    [Fact]
    public async Task SaveSettingsStoresTheTenCookiesForAYear()
    {
        // The user filled the gateway form; the other form's fields are empty.
        string[] names = { "hostname", "hostname2", "protocol", "protocol2", "port", "port2", "gateway", "station", "username", "username2" };
        Func<string, string> value = n => n.EndsWith("2") || n == "station" ? "" : n + "-value";
        string query = string.Join("&", names.Select(n => n + "=" + value(n)));

        HttpResponseMessage response = await http.GetAsync("/Test?handler=SaveSettings&" + query);

        Assert.Equal("null", await response.Content.ReadAsStringAsync());
        CookieCollection saved = cookies.GetCookies(address);
        Assert.Equal(names.OrderBy(n => n), saved.Select(c => c.Name).OrderBy(n => n));
        Assert.All(saved, c => Assert.Equal(value(c.Name), c.Value));
        Assert.All(saved, c => Assert.InRange(c.Expires, DateTime.Now.AddDays(364), DateTime.Now.AddDays(366)));
    }

    [Fact]
    public async Task ThePlainGetOfTheConnectRedirectGetsTheTerminalView()
    {
        string view = await http.GetStringAsync("/tcp:2303?gateway=gw1&hostkey=K1&username=Ym9i&password=cA%3D%3D&remote=True&minui=False");

        Assert.Contains("<title>Terminal</title>", view);
        Assert.Contains("new WebSocket(", view);
    }

    [Fact]
    public async Task ConnectHandlersTakeThePostedCredentialsAndRedirectToTheHost()
    {
        string page = await http.GetStringAsync("/Test");
        string token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        Func<string, bool, Task<HttpResponseMessage>> post = (url, withToken) => http.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["username"] = "bob",
            ["password"] = "p@ss word",
            ["__RequestVerificationToken"] = withToken ? token : "",
        }));

        HttpResponseMessage viaGateway = await post("/Test?handler=ConnectToHostViaGateway&hostname=web.example&protocol=WSS&port=443&gateway=gw1&hostkey=K1&minui=true", true);
        HttpResponseMessage direct = await post("/Test?handler=ConnectToHost&hostname=web.example&protocol=TCP&port=1505&station=st1&minui=false", true);
        HttpResponseMessage forged = await post("/Test?handler=ConnectToHost&hostname=web.example&protocol=TCP&port=1505&station=st1&minui=false", false);

        Assert.Equal(HttpStatusCode.Redirect, viaGateway.StatusCode);
        Assert.Equal("//web.example/wss:443?gateway=gw1&hostkey=K1&username=Ym9i&password=cEBzcyB3b3Jk&remote=True&minui=True", viaGateway.Headers.Location.OriginalString);
        Assert.Equal("//web.example/tcp:1505?station=st1&username=Ym9i&password=cEBzcyB3b3Jk&remote=True&minui=False", direct.Headers.Location.OriginalString);
        Assert.Equal(HttpStatusCode.BadRequest, forged.StatusCode);
    }
}
