namespace WebApp.Infrastructure
{
    using Microsoft.Extensions.Logging;
    using LogLevel = Microsoft.Extensions.Logging.LogLevel;
    using Proxy.Interface.Log;
    using System;
    using System.Reflection;

    // Class for our Microsoft.Extensions.Logging.ILogger implementation. This will log to the proxy logging, ProxyNET proprietary log files
    public sealed class ProxyFileILogger : ILogger
    {
        /// <summary>
        /// Category name this logger was created for; also the source of the log file prefix chosen
        /// by the provider.
        /// </summary>
        private readonly string _name;
        private readonly Func<ProxyFileILoggerConfiguration> _getCurrentConfig;
        private readonly IPrxLog _logger;

        /// <summary>
        /// Constructor for ProxyFileILogger
        /// </summary>
        /// <param name="name"> Category name</param>
        /// <param name="prefix"> Log file prefix</param>
        /// <param name="getCurrentConfig"> Logger configuration</param>
        /// <param name="targetAssembly"> Assembly the logger is created for</param>
        public ProxyFileILogger(string name, string prefix, Func<ProxyFileILoggerConfiguration> getCurrentConfig, Assembly targetAssembly)
        {
            _name = name;
            _getCurrentConfig = getCurrentConfig;
            // The config delegate is called once here, so the message handler is fixed at
            // construction; later option changes do not reach this logger's handler.
            _logger = Proxy.Log.LogManager.InitializeDebugLogger(name, prefix, targetAssembly, false, _getCurrentConfig().LogMessageHandler);  
        }

        /// <summary>
        /// Method for ILogger
        /// </summary>
        /// <typeparam name="TState"> Not used</typeparam>
        /// <param name="state"> Not used</param>
        /// <returns> Return null</returns>
        public IDisposable BeginScope<TState>(TState state)
        {
            // Scopes are not supported; callers get null, so a using block around BeginScope must
            // tolerate a null disposable.
            return null;
        }

        /// <summary>
        /// Method used to select is logger is enabled for the assigned log level
        /// </summary>
        /// <param name="logLevel"> Logger level</param>
        /// <returns> If logger is enabled</returns>
        public bool IsEnabled(LogLevel logLevel)
        {
            // Enablement reads the proxy log manager's global level, not this logger's
            // configuration, so every category shares one threshold.
            switch (logLevel)
            {
                // Trace is enabled only when the proxy level is exactly LogTrace; Log below drops
                // Trace even when this returns true.
                case LogLevel.Trace:
                    return Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogTrace;
                case LogLevel.Debug:
                    // LogWarn and LogError do not enable Debug here, while LogDebug, LogInfo and
                    // LogTrace do.
                    return Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogDebug || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogInfo || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogTrace;
                case LogLevel.Information:
                    return Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogInfo || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogTrace;
                case LogLevel.Warning:
                    return Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogWarn || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogDebug || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogInfo || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogTrace;
                case LogLevel.Error:
                    return Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogError || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogWarn || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogDebug || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogInfo || Proxy.Log.LogManager.LogLevel == global::Proxy.Interface.Log.LogLevel.LogTrace;
                case LogLevel.Critical:
                    // Critical is always enabled, whatever the proxy level.
                    return true;
                case LogLevel.None:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Method to write the formatted message to the proxy log when the log level is enabled.
        /// </summary>
        /// <typeparam name="TState"> State type</typeparam>
        /// <param name="logLevel"> Assigned log level</param>
        /// <param name="eventId"> Not used</param>
        /// <param name="state"> State passed to the formatter</param>
        /// <param name="exception"> Exception passed to the formatter</param>
        /// <param name="formatter"> Message string</param>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!this.IsEnabled(logLevel))
            {
                return;
            }

            // Every level that reaches the proxy log is written through WriteInfo, so the severity
            // is not carried into the proxy file.
            switch (logLevel)
            {
                case LogLevel.Debug:
                case LogLevel.Information:
                case LogLevel.Warning:
                case LogLevel.Error:
                case LogLevel.Critical:
                    // The formatted text is passed as an argument to a fixed "{0}" format, so
                    // braces inside the message are not read as placeholders.
                    _logger.WriteInfo("{0}", formatter(state, exception));
                    break;
                default:
                    break;
            }                 
        }
    }
}
