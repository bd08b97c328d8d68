namespace WebApp.Infrastructure
{
    using Microsoft.Extensions.Logging;
    using ProxyWindowsEventLog;
    using System;

    /// <summary>
    /// Adapter for mapping PRX logger to Microsoft's ILogger interface.
    /// </summary>
    public class ProxyLogToILoggerAdapter : Proxy.Interface.Log.IPrxLog
    {
        /// <summary>
        /// NetLog property
        /// </summary>
        private ILogger NetLog { get; set; }

        /// <summary>
        /// Constructor for adapter
        /// </summary>
        /// <param name="netLog"> Microsoft logger</param>
        public ProxyLogToILoggerAdapter(ILogger netLog)
        {
            // Every proxy-style call below is forwarded to this Microsoft logger, so its filtering
            // decides what is written.
            this.NetLog = netLog;
        }

        /// <summary>
        /// Write error log
        /// </summary>
        /// <param name="format"> format string</param>
        /// <param name="arguments"> arguments for format string</param>
        public void WriteError(string format, params object[] arguments)
        {
            // The format string is used as a message template, so its placeholders are bound to
            // the arguments by position.
            NetLog.LogError(format, arguments);
        }

        /// <summary>
        /// Write warning log
        /// </summary>
        /// <param name="format"> format string</param>
        /// <param name="arguments"> arguments for format string</param>
        public void WriteWarning(string format, params object[] arguments)
        {
            NetLog.LogWarning(format, arguments);
        }

        /// <summary>
        /// Write debug log
        /// </summary>
        /// <param name="format"> format string</param>
        /// <param name="arguments"> arguments for format string</param>
        public void WriteDebug(string format, params object[] arguments)
        {
            NetLog.LogDebug(format, arguments);
        }

        /// <summary>
        /// Write Information log
        /// </summary>
        /// <param name="format"> format string</param>
        /// <param name="arguments"> arguments for format string</param>
        public void WriteInfo(string format, params object[] arguments)
        {
            NetLog.LogInformation(format, arguments);
        }

        /// <summary>
        /// Write exception log
        /// </summary>
        /// <param name="ex"> Exception class</param>
        public void WriteException(Exception ex)
        {
            // The exception goes to LogError with the fixed text "Exception" as the message.
            NetLog.LogError(ex, "Exception");
        }

        /// <summary>
        /// Function to check if LogLevel is Enable or Disable in the Logger
        /// </summary>
        /// <param name="level">Proxy LogLevel</param>
        /// <returns>Returns True or False</returns>
        public bool IsLogLevelEnable(global::Proxy.Interface.Log.LogLevel level) => 
            NetLog.IsEnabled(MapProxyToMicrosoftLogLevel(level));

        /// <summary>
        /// Function mapping a Proxy LogLevel to a Microsoft LogLevel
        /// </summary>
        /// <param name="level">Proxy Log level</param>
        /// <returns>Returns the Microsoft Error log level</returns>
        private global::Microsoft.Extensions.Logging.LogLevel MapProxyToMicrosoftLogLevel(Proxy.Interface.Log.LogLevel level)
        {
            // The level argument is ignored; every proxy level maps to Error, so IsLogLevelEnable
            // reports only whether Error is enabled.
            return global::Microsoft.Extensions.Logging.LogLevel.Error;
        }

        /// <summary>
        /// Write debug with Module and ThreadID
        /// </summary>
        /// <param name="module"> Module</param>
        /// <param name="threadId"> ThreadID</param>
        /// <param name="format"> Format string</param>
        /// <param name="arguments"> Arguments for format string</param>
        public void WriteDebug(string module, int threadId, string format, params object[] arguments)
        {
            // The module and thread prefix is prepended to the template, so braces in the module
            // name would be read as placeholders.
            NetLog.LogDebug(this.Prefix(module, threadId) + format, arguments);
        }

        /// <summary>
        /// Write error with Module and ThreadID
        /// </summary>
        /// <param name="module"> Module</param>
        /// <param name="threadId"> ThreadID</param>
        /// <param name="format"> Format string</param>
        /// <param name="arguments"> Arguments for format string</param>
        public void WriteError(string module, int threadId, string format, params object[] arguments)
        {
            this.NetLog.LogError(this.Prefix(module, threadId) + format, arguments);
        }

        /// <summary>
        /// Write exception with Module and ThreadID
        /// </summary>
        /// <param name="module"> Module</param>
        /// <param name="threadId"> ThreadID</param>
        /// <param name="ex"> Exception class</param>
        public void WriteException(string module, int threadId, Exception ex)
        {
            this.NetLog.LogError(ex, this.Prefix(module, threadId) + "Exception");
        }

        /// <summary>
        /// Write Info with Module and ThreadID
        /// </summary>
        /// <param name="module"> Module</param>
        /// <param name="threadId"> ThreadID</param>
        /// <param name="format"> Format string</param>
        /// <param name="arguments"> Arguments for format string</param>
        public void WriteInfo(string module, int threadId, string format, params object[] arguments)
        {
            this.NetLog.LogInformation(this.Prefix(module, threadId) + format, arguments);
        }

        /// <summary>
        /// Write warning with Module and ThreadID
        /// </summary>
        /// <param name="module"> Module</param>
        /// <param name="threadId"> ThreadID</param>
        /// <param name="format"> Format string</param>
        /// <param name="arguments"> Arguments for format string</param>
        public void WriteWarning(string module, int threadId, string format, params object[] arguments)
        {
            this.NetLog.LogWarning(this.Prefix(module, threadId) + format, arguments);
        }

        /// <summary>
        /// Not used
        /// </summary>
        public IntPtr LoggerContext
        {
            // Reading or writing this property always throws NotSupportedException.
            get
            {
                // No equivalent in ILogger
                throw new NotSupportedException();
            }

            set
            {
                // No equivalent in ILogger
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Format a prefex message
        /// </summary>
        /// <param name="module"> Module</param>
        /// <param name="threadId"> ThreadID</param>
        /// <returns> Return prefix</returns>

        private string Prefix(string module, int threadId)
        {
            // Produces text such as "Auth::12:: " ahead of the message.
            return $"{module}::{threadId}:: ";
        }
    }
}
