namespace WebApp.Infrastructure
{
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Concurrent;
    using System.Reflection;

    /// <summary>
    /// Proxy logger provider that creates ProxyFileILogger instances.
    /// </summary>
    [ProviderAlias("ProxyFileLogger")]
    public sealed class ProxyFileILoggerProvider : ILoggerProvider
    {
        private readonly IDisposable _onChangeToken;
        private ProxyFileILoggerConfiguration _currentConfig;
        /// <summary>
        /// Cache keyed case-insensitively: categories differing only in case share one logger
        /// instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProxyFileILogger> _loggers = new ConcurrentDictionary<string, ProxyFileILogger>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Constructor for proxy logger provider
        /// </summary>
        /// <param name="config"> Returns updated logger configuration</param>
        public ProxyFileILoggerProvider(
            IOptionsMonitor<ProxyFileILoggerConfiguration> config)
        {
            _currentConfig = config.CurrentValue;
            // The change callback replaces the field that GetCurrentConfig returns; loggers read
            // it through the delegate rather than holding a copy.
            _onChangeToken = config.OnChange(updatedConfig => _currentConfig = updatedConfig);
        }

        /// <summary>
        /// Based on the category name returns a new or existing logger instance
        /// </summary>
        /// <param name="categoryName"> Category name</param>
        /// <returns> Instance of Microsoft.Extensions.Logging.ILogger</returns>
        public ILogger CreateLogger(string categoryName)
        {
            // The first three characters of the category become the file prefix, so a category
            // shorter than three characters throws here.
            return _loggers.GetOrAdd(categoryName, name => new ProxyFileILogger(name, name.Substring(0, 3), GetCurrentConfig, Assembly.GetCallingAssembly()));
        }

        /// <summary>
        /// Get the current logger configuration
        /// </summary>
        /// <returns></returns>
        private ProxyFileILoggerConfiguration GetCurrentConfig() => _currentConfig;

        /// <summary>
        /// Dipose of logger and on changed token
        /// </summary>
        public void Dispose()
        {
            // Clearing the cache drops references only; the cached loggers hold nothing that is
            // disposed here.
            _loggers.Clear();
            _onChangeToken?.Dispose();
        }
    }
}
