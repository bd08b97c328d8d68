using System.Collections.Concurrent;
using System.Threading;
using Proxy;
using Proxy.Log;
using TerminalClientApp;
using WebApp.Infrastructure;
using Xunit;

public class PeriodicTaskTests
{
    [Fact]
    public void HashCheckReachesTheDatabaseAndTheRestartRequestNamesTheService()
    {
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        LogManager.InitializeFromIPrxLog(LogManager.InitializeDebugLogger("PeriodicTaskTests", "TST", null, false, (level, line) => lines.Enqueue(line)));
        ProxyAspNetCoreService service = new ProxyAspNetCoreService(new ApplicationState("Terminal", "TerminalClient", @"\PrxTerminal", ProxyComponentType.TerminalClient));

        service.PerformPeriodicTasks(CancellationToken.None);

        Assert.Contains(lines, l => l.EndsWith("WARNING: SiteController::PerformDatabaseChangeCheck caught exception:"));
        Assert.Contains(lines, l => l.Contains("EXCEPTION: Microsoft.Data.SqlClient.SqlException"));
        Assert.DoesNotContain(lines, l => l.Contains("RecycleThisApplicationPool"));

        bool restarted = ProxyOnDemandManagerHelper.RecycleThisApplicationPool();

        Assert.Contains(lines, l => l.EndsWith("INFO: RecycleThisApplicationPool requesting restart of service='ProxyTerminalClientService'"));
        // There is no Windows service manager here, so the request fails and is logged.
        Assert.False(restarted);
        Assert.Contains(lines, l => l.EndsWith("ERROR: RecycleThisApplicationPool failed: exception is..."));
    }
}
