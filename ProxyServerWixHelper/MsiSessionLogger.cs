using System;
using Proxy.Interface.Log;
using WixToolset.Dtf.WindowsInstaller;

namespace ProxyServerWixHelper
{
    /// <summary>
    /// Sends the product's log lines to the installer's log of the session.
    /// </summary>
    public class MsiSessionLogger : IPrxLog
    {
        private readonly Session session;

        public MsiSessionLogger(Session SessionObj)
        {
            session = SessionObj;
        }

        public IntPtr LoggerContext { get; set; }

        public bool IsLogLevelEnable(LogLevel level)
        {
            return level != LogLevel.None && level <= Proxy.Log.LogManager.LogLevel;
        }

        private void Write(LogLevel level, string module, int threadId, string format, object[] arguments)
        {
            if (IsLogLevelEnable(level))
            {
                string text = arguments == null || arguments.Length == 0 ? format : string.Format(format, arguments);
                session.Log("{0}: {1}{2}", level == LogLevel.Error ? "ERROR" : level == LogLevel.Warning ? "WARNING" : level == LogLevel.Debug ? "DEBUG" : "INFO",
                    module == null ? "" : string.Format("{0}::{1}:: ", module, threadId), text);
            }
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
    }
}
