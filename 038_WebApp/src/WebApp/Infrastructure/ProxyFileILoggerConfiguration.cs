using System;

namespace WebApp.Infrastructure
{
    /// <summary>
    /// Options of ProxyFileILoggerProvider: a handler that the proxy loggers also give each line to.
    /// </summary>
    public class ProxyFileILoggerConfiguration
    {
        public Action<Proxy.Interface.Log.LogLevel, string> LogMessageHandler { get; set; }
    }
}
