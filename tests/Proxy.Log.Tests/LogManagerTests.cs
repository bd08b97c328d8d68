using System;
using System.Collections.Generic;
using System.IO;
using Proxy.Interface.Log;
using Proxy.Log;
using Xunit;

public class LogManagerTests
{
    [Fact]
    public void FileLoggerWritesTheLinesItIsGivenToItsFile()
    {
        string name = "ProxyLogTest_" + Guid.NewGuid().ToString("N");
        LogManager.InitializeFileLogger(name);

        LogManager.PrxLog.WriteInfo("gateway {0} started on port {1}", "GW1", 2303);
        LogManager.PrxLog.WriteError("Worker", 12, "literal {braces} kept");
        LogManager.PrxLog.WriteException(new InvalidOperationException("database unreachable"));

        string[] lines = File.ReadAllLines(Path.Combine(LogManager.LogDirectory, name + ".log"));
        Assert.Equal(3, lines.Length);
        Assert.EndsWith("INFO: gateway GW1 started on port 2303", lines[0]);
        Assert.EndsWith("ERROR: Worker::12:: literal {braces} kept", lines[1]);
        Assert.Contains("EXCEPTION: System.InvalidOperationException: database unreachable", lines[2]);
    }

    [Fact]
    public void DebugLoggerHandsPrefixedLinesToTheHandlerAndFiltersByLevel()
    {
        List<(LogLevel, string)> received = new List<(LogLevel, string)>();
        IPrxLog before = LogManager.PrxLog;
        IPrxLog log = LogManager.InitializeDebugLogger("LogTests", "TST", typeof(LogManagerTests).Assembly, false, (level, line) => received.Add((level, line)));
        Assert.Same(before, LogManager.PrxLog);

        LogLevel saved = LogManager.LogLevel;
        try
        {
            LogManager.LogLevel = LogLevel.Warning;
            log.WriteInfo("not written");
            log.WriteDebug("not written");
            log.WriteWarning("disk {0}% full", 91);
            log.WriteError("failed");
            Assert.False(log.IsLogLevelEnable(LogLevel.Info));
            LogManager.LogLevel = LogLevel.None;
            log.WriteError("not written");
        }
        finally
        {
            LogManager.LogLevel = saved;
        }

        Assert.Equal(2, received.Count);
        Assert.Equal(LogLevel.Warning, received[0].Item1);
        Assert.EndsWith("TST WARNING: disk 91% full", received[0].Item2);
        Assert.EndsWith("TST ERROR: failed", received[1].Item2);
    }

    [Fact]
    public void FileDebugLoggerBecomesPrxLogAndHandedInLoggerReplacesIt()
    {
        string app = "ProxyLogTestApp_" + Guid.NewGuid().ToString("N");
        IPrxLog log = LogManager.InitializeDebugLogger(app, "APP", typeof(LogManagerTests).Assembly, true);
        Assert.Same(log, LogManager.PrxLog);
        LogManager.InitializeDebugLogger("Category", "CAT", null).WriteWarning("from a category logger");
        string text = File.ReadAllText(Path.Combine(LogManager.LogDirectory, app + ".log"));
        Assert.Contains("APP INFO: " + app + " ", text);
        Assert.Contains("CAT WARNING: from a category logger", text);

        IPrxLog hostLog = LogManager.InitializeDebugLogger("Host", "HST", null);
        Assert.Same(hostLog, LogManager.InitializeFromIPrxLog(hostLog));
        Assert.Same(hostLog, LogManager.PrxLog);
        Assert.Same(hostLog, LogManager.EvvorioLog);
    }
}
