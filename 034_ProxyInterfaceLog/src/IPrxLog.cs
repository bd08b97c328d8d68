/*
 * Defines the severity levels and the logging contract: each severity gets a format-string write
 * method plus an overload tagging module and thread id, alongside exception writers and a level
 * check.
 */
using System;

namespace Proxy.Interface.Log
{
    /// <summary>
    /// Values are powers of two, with several names sharing one value, so only DebugFatal and None
    /// have a single name.
    /// </summary>
    public enum LogLevel
    {
        DebugFatal = 1,     // Exception level
        DebugError = 2,
        DebugWarn = 4,
        DebugDebug = 8,
        DebugInfo = 32,     // info or general purpose level
        DebugTrace = 64,
        /// <summary>
        /// These are aliases: each equals its Debug-prefixed counterpart numerically, so
        /// comparisons and casts cannot tell them apart.
        /// </summary>
        LogError = 2, LogWarn = 4, LogDebug = 8, LogInfo = 32, LogTrace = 64, eInfo = 32,  // the names the web apps (038) use

        // to have for .NET component
        None = 0,
        /// <summary>
        /// Error, Warning, Info and Debug equal DebugError, DebugWarn, DebugInfo and DebugDebug.
        /// </summary>
        Error = 2,
        Warning = 4,
        Info = 32,
        Debug = 8
    }

    public interface IPrxLog
    {
        #region Properties

        IntPtr LoggerContext { get; set; }

        #endregion

        #region Public Methods
        void WriteError(string format, params object[] arguments);
        void WriteError(string module,Int32 threadId, string format, params object[] arguments);
        void WriteWarning(string format, params object[] arguments);
        void WriteWarning(string module, Int32 threadId, string format, params object[] arguments);
        void WriteDebug(string format, params object[] arguments);
        void WriteDebug(string module, Int32 threadId, string format, params object[] arguments);
        void WriteInfo(string format, params object[] arguments);
        void WriteInfo(string module, Int32 threadId, string format, params object[] arguments);
        void WriteException(Exception ex);
        void WriteException(string module, Int32 threadId, Exception ex);
        bool IsLogLevelEnable(LogLevel level);
        #endregion
    }
}
