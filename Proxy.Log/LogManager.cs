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
        /// The log file of the program, set by the logger that the program initializes with a file.
        /// </summary>
        internal static string ProgramLogFile { get; private set; }

        /// <summary>
        /// Makes PrxLog write to the log file named after the program.
        /// </summary>
        public static IPrxLog InitializeFileLogger(string name)
        {
            ProgramLogFile = Path.Combine(LogDirectory, name + ".log");
            PrxLog = new PrxLogger(null, ProgramLogFile, null);
            return PrxLog;
        }

        /// <summary>
        /// Creates a logger whose lines carry the prefix and go to the debug sink, the handler and
        /// the program's log file. With useFileLogger the log file is named after the application
        /// and becomes the program's, and the logger becomes PrxLog.
        /// </summary>
        public static IPrxLog InitializeDebugLogger(string appName, string prefix, Assembly assembly, bool useFileLogger = false, Action<LogLevel, string> logMessageHandler = null)
        {
            string file = useFileLogger ? Path.Combine(LogDirectory, appName + ".log") : null;
            PrxLogger logger = new PrxLogger(prefix, file, logMessageHandler);
            if (useFileLogger)
            {
                ProgramLogFile = file;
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
