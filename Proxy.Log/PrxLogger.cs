using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Proxy.Interface.Log;

namespace Proxy.Log
{
    /// <summary>
    /// Writes each enabled line to the debug sink, to the log file when it has one, and to the
    /// message handler when one is given.
    /// </summary>
    internal sealed class PrxLogger : IPrxLog
    {
        private static readonly object fileLock = new object();
        private readonly string prefix;
        private readonly string filePath;
        private readonly Action<LogLevel, string> messageHandler;

        public PrxLogger(string prefix, string filePath, Action<LogLevel, string> messageHandler)
        {
            this.prefix = prefix;
            this.filePath = filePath;
            this.messageHandler = messageHandler;
        }

        public IntPtr LoggerContext { get; set; }

        public bool IsLogLevelEnable(LogLevel level)
        {
            return level != LogLevel.None && level <= LogManager.LogLevel;
        }

        public void WriteError(string format, params object[] arguments) { Write(LogLevel.Error, null, 0, format, arguments); }
        public void WriteError(string module, int threadId, string format, params object[] arguments) { Write(LogLevel.Error, module, threadId, format, arguments); }
        public void WriteWarning(string format, params object[] arguments) { Write(LogLevel.Warning, null, 0, format, arguments); }
        public void WriteWarning(string module, int threadId, string format, params object[] arguments) { Write(LogLevel.Warning, module, threadId, format, arguments); }
        public void WriteDebug(string format, params object[] arguments) { Write(LogLevel.Debug, null, 0, format, arguments); }
        public void WriteDebug(string module, int threadId, string format, params object[] arguments) { Write(LogLevel.Debug, module, threadId, format, arguments); }
        public void WriteInfo(string format, params object[] arguments) { Write(LogLevel.Info, null, 0, format, arguments); }
        public void WriteInfo(string module, int threadId, string format, params object[] arguments) { Write(LogLevel.Info, module, threadId, format, arguments); }
        public void WriteException(Exception ex) { Write(LogLevel.Error, null, 0, "EXCEPTION: {0}", new object[] { ex }); }
        public void WriteException(string module, int threadId, Exception ex) { Write(LogLevel.Error, module, threadId, "EXCEPTION: {0}", new object[] { ex }); }

        private void Write(LogLevel level, string module, int threadId, string format, object[] arguments)
        {
            if (!IsLogLevelEnable(level))
            {
                return;
            }

            // Without arguments the format is the text itself, so braces in it are kept.
            string text = arguments == null || arguments.Length == 0 ? format : string.Format(format, arguments);
            if (module != null)
            {
                text = string.Format("{0}::{1}:: {2}", module, threadId, text);
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}: {4}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, prefix == null ? "" : prefix + " ", LevelName(level), text);

            Trace.WriteLine(line);
            // A logger without a file of its own writes to the program's log file, once there is one.
            string path = filePath ?? LogManager.ProgramLogFile;
            if (path != null)
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            messageHandler?.Invoke(level, line);
        }

        // The aliases share values with the Debug* members, so the names are spelled out.
        private static string LevelName(LogLevel level)
        {
            return level == LogLevel.Error ? "ERROR" : level == LogLevel.Warning ? "WARNING" : level == LogLevel.Debug ? "DEBUG" : "INFO";
        }
    }
}
