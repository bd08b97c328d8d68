using System;
using System.Collections.Generic;
using Proxy.Interface.Log;

namespace Proxy.Mono.Utility.PrxLog
{
    /// <summary>
    /// The most verbose level that a Logger writes, in increasing order: Off writes nothing.
    /// </summary>
    public enum LogLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4
    }

    /// <summary>
    /// Debug categories. A line written with categories is kept when LogManager.DebugFlags holds
    /// one of them (errors and warnings are always kept).
    /// </summary>
    [Flags]
    public enum DebugFlag : ulong
    {
        DebugUnmanaged = 0x1,
        DebugClient = 0x2
    }

    /// <summary>
    /// The logging settings of the Mono-side libraries: level, debug categories, the modules that
    /// write, and the sink. Until a program sets PrxLog, lines go to Proxy.Log.LogManager.PrxLog.
    /// </summary>
    public static class LogManager
    {
        private static IPrxLog prxLog;
        private static readonly HashSet<string> modules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        public static ulong DebugFlags { get; set; }

        public static IPrxLog PrxLog
        {
            get { return prxLog ?? Proxy.Log.LogManager.PrxLog; }
            set { prxLog = value; }
        }

        /// <summary>
        /// Once a module is added, only the added modules write; with none added, all do.
        /// </summary>
        public static void AddModule(string name)
        {
            lock (modules)
            {
                modules.Add(name);
            }
        }

        public static bool IsModuleEnabled(string name)
        {
            lock (modules)
            {
                return modules.Count == 0 || name == null || modules.Contains(name);
            }
        }
    }
}
