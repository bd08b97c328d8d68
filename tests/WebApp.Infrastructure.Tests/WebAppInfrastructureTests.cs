using System;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Proxy;
using Proxy.Log;
using Proxy.Mono.NETSDK;
using Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK;
using WebApp.Infrastructure;
using Xunit;

public class WebAppInfrastructureTests
{
    [Fact]
    public void CommandLineWordsAreMatchedAnywhereAndLocalhostWins()
    {
        ApplicationState state = new ApplicationState("Terminal", "TerminalClient", @"\PrxTerminal", ProxyComponentType.TerminalClient);

        state.ParseCommandLineArguments(new[] { "LocalHost", "--DEBUG" });
        Assert.True(state.localhostMode && state.debugMode);

        state.ParseCommandLineArguments(new[] { "--localhost-debug" });
        Assert.True(state.localhostMode);
        Assert.False(state.debugMode);

        state.ParseCommandLineArguments(new string[0]);
        Assert.False(state.localhostMode || state.debugMode);
    }

    [Fact]
    public void LoggingBridgesFrameworkAndProxyLogsAndInitializesThePlatform()
    {
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        ApplicationState state = new ApplicationState("WebAppInfrastructureTests", "Test", @"\Test", ProxyComponentType.TerminalClient);

        state.InitializeLogging(builder, (level, line) => lines.Enqueue(line));

        Assert.IsType<PrxPlatformInfoNETSDK>(Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler);
        Assert.NotEqual(Guid.Empty, PlatformState.WorkstationId);
        Assert.Equal(Guid.Parse(ProxyUtils.GetWorkstationId()), PlatformState.WorkstationId);

        using (WebApplication app = builder.Build())
        {
            ILogger logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Gateway.Check");
            logger.LogWarning("gateway {Name} unreachable", "GW1");
            logger.LogTrace("trace is not written");
            new ProxyLogToILoggerAdapter(logger).WriteError("relay {0}", "failed");
            LogManager.LogLevel = Proxy.Interface.Log.LogLevel.LogWarn;
            logger.LogInformation("information is not written at LogWarn");
            LogManager.LogLevel = Proxy.Interface.Log.LogLevel.LogInfo;
        }

        Assert.Contains(lines, l => l.EndsWith("Gat INFO: gateway GW1 unreachable"));
        Assert.Contains(lines, l => l.EndsWith("Gat INFO: relay failed"));
        Assert.DoesNotContain(lines, l => l.Contains("is not written"));
    }

    [Fact]
    public void ClientAddressIsTheUntrustedPeerSignedWithTheGatewayKey()
    {
        DefaultHttpContext context = new DefaultHttpContext();
        context.Connection.RemoteIpAddress = IPAddress.Parse("10.1.2.3");
        context.Request.Headers["X-Forwarded-For"] = "203.0.113.7";

        string address = ProxyUtils.GetEnduserClientAddr(context);

        // Without configuration no device is trusted, so the forwarded address is not believed.
        using (SHA256 sha = SHA256.Create())
        {
            byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes("GWPIMAPIKey="));
            byte[] ip = Encoding.UTF8.GetBytes("10.1.2.3");
            byte[] data = new byte[ip.Length + key.Length];
            ip.CopyTo(data, 0);
            key.CopyTo(data, ip.Length);
            Assert.Equal("10.1.2.3|" + Convert.ToBase64String(sha.ComputeHash(data)), address);
        }
    }

    [Fact]
    public void ForwardedHopsSeparatedByCommaAndSpaceAreReadWithoutTheSpace()
    {
        // Behind the trusted proxy 10.0.0.1 the client is the public address it forwards, its port removed.
        Assert.Equal("203.0.113.5", ProxyUtils.EvaluateClientIpAddress("198.51.100.9, 203.0.113.5:4711", "10.0.0.1", "10.0.0.0/8", "", "10.0.0.1"));
    }

    [Fact]
    public async Task TicketStoreKeepsTicketsUntilRemovedOrExpired()
    {
        MemoryCacheTicketStore store = new MemoryCacheTicketStore();
        AuthenticationTicket ticket = new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "bob") }, "Cookies")), "Cookies");
        AuthenticationTicket expired = new AuthenticationTicket(ticket.Principal, new AuthenticationProperties { ExpiresUtc = DateTimeOffset.UtcNow.AddSeconds(-1) }, "Cookies");

        string key = await store.StoreAsync(ticket);
        string expiredKey = await store.StoreAsync(expired);

        Assert.Equal("bob", (await store.RetrieveAsync(key)).Principal.FindFirst("sub").Value);
        Assert.Null(await store.RetrieveAsync(expiredKey));
        await store.RemoveAsync(key);
        Assert.Null(await store.RetrieveAsync(key));
    }
}
