using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Proxy.Interface.Log;

namespace Proxy.Mono.Utility.PrxLog
{
    /// <summary>
    /// A sink that appends each line to the log file named after the program, in the product's log
    /// folder (Proxy.Log.LogManager.LogDirectory), and to the debug trace. Logger has filtered the
    /// lines already, so every line it gets is written.
    /// </summary>
    public class FileLogger : IPrxLog
    {
        private static readonly object fileLock = new object();
        private readonly string filePath;

        public FileLogger(string name)
        {
            filePath = Path.Combine(Proxy.Log.LogManager.LogDirectory, (name ?? "ProxyMono") + ".log");
        }

        protected FileLogger()
        {
        }

        public string FilePath
        {
            get { return filePath; }
        }

        public IntPtr LoggerContext { get; set; }

        public bool IsLogLevelEnable(Proxy.Interface.Log.LogLevel level) { return level != Proxy.Interface.Log.LogLevel.None; }

        public void WriteError(string format, params object[] arguments) { Write("ERROR", null, 0, format, arguments); }
        public void WriteError(string module, int threadId, string format, params object[] arguments) { Write("ERROR", module, threadId, format, arguments); }
        public void WriteWarning(string format, params object[] arguments) { Write("WARNING", null, 0, format, arguments); }
        public void WriteWarning(string module, int threadId, string format, params object[] arguments) { Write("WARNING", module, threadId, format, arguments); }
        public void WriteDebug(string format, params object[] arguments) { Write("DEBUG", null, 0, format, arguments); }
        public void WriteDebug(string module, int threadId, string format, params object[] arguments) { Write("DEBUG", module, threadId, format, arguments); }
        public void WriteInfo(string format, params object[] arguments) { Write("INFO", null, 0, format, arguments); }
        public void WriteInfo(string module, int threadId, string format, params object[] arguments) { Write("INFO", module, threadId, format, arguments); }
        public void WriteException(Exception ex) { Write("ERROR", null, 0, "EXCEPTION: {0}", new object[] { ex }); }
        public void WriteException(string module, int threadId, Exception ex) { Write("ERROR", module, threadId, "EXCEPTION: {0}", new object[] { ex }); }

        private void Write(string level, string module, int threadId, string format, object[] arguments)
        {
            string text = arguments == null || arguments.Length == 0 ? format : string.Format(format, arguments);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}", DateTime.Now,
                threadId == 0 ? Thread.CurrentThread.ManagedThreadId : threadId, module, level, text);
            Trace.WriteLine(line);
            if (filePath != null)
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    File.AppendAllText(filePath, line + Environment.NewLine);
                }
            }
        }
    }

    /// <summary>
    /// The fallback sink: the debug trace only.
    /// </summary>
    public class SystemDiagnosticsLogger : FileLogger
    {
    }
}
