using System;
using System.IO;
using System.Reflection;
using Proxy.Interface.Log;

namespace Proxy.Log
{
    /// <summary>
    /// The process-wide logging facade. PrxLog is the logger that library code writes to; the
    /// Initialize methods create a logger and, for a program's own log, make it PrxLog.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Until a program initializes logging, lines go to the debug sink only.
        /// </summary>
        public static IPrxLog PrxLog { get; set; } = new PrxLogger(null, null, null);

        public static IPrxLog EvvorioLog
        {
            get { return PrxLog; }
            set { PrxLog = value; }
        }

        /// <summary>
        /// The most verbose level written, in the order of LogLevel's values.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// The folder of the product's log files.
        /// </summary>
        public static string LogDirectory
        {
            get { return Path.Combine(Path.GetTempPath(), "ProxyLogs"); }
        }

        /// <summary>
        /// Makes PrxLog write to the log file named after the program.
        /// </summary>
        public static IPrxLog InitializeFileLogger(string name)
        {
            PrxLog = new PrxLogger(null, Path.Combine(LogDirectory, name + ".log"), null);
            return PrxLog;
        }

        /// <summary>
        /// Creates a logger whose lines carry the prefix and go to the debug sink and the handler.
        /// With useFileLogger they also go to the application's log file, and the logger becomes
        /// PrxLog.
        /// </summary>
        public static IPrxLog InitializeDebugLogger(string appName, string prefix, Assembly assembly, bool useFileLogger = false, Action<LogLevel, string> logMessageHandler = null)
        {
            PrxLogger logger = new PrxLogger(prefix, useFileLogger ? Path.Combine(LogDirectory, appName + ".log") : null, logMessageHandler);
            if (useFileLogger)
            {
                PrxLog = logger;
                logger.WriteInfo("{0} {1} logging started", appName, assembly?.GetName().Version);
            }
            return logger;
        }

        /// <summary>
        /// Makes a logger that the host hands in PrxLog.
        /// </summary>
        public static IPrxLog InitializeFromIPrxLog(IPrxLog log)
        {
            PrxLog = log;
            return log;
        }
    }
}
