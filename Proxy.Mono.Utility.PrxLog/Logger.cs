using System;
using System.Threading;
using Proxy.Interface.Log;

namespace Proxy.Mono.Utility.PrxLog
{
    /// <summary>
    /// A module's logger. Lines pass the module, level and debug-category filters of LogManager and
    /// go to its sink, or to the sink given to the constructor.
    /// </summary>
    public class Logger
    {
        private readonly string module;
        private readonly IPrxLog target;

        public Logger(string module) : this(module, null)
        {
        }

        public Logger(IPrxLog target) : this(null, target)
        {
        }

        protected Logger(string module, IPrxLog target)
        {
            this.module = module;
            this.target = target;
        }

        protected Logger(Logger other) : this(other.module, other.target)
        {
        }

        public string Module
        {
            get { return module; }
        }

        /// <summary>
        /// Text put before each line's format, such as the instance of an InstanceLogger.
        /// </summary>
        protected virtual string Prefix
        {
            get { return ""; }
        }

        public bool IsEnabled(LogLevel level, ulong flags)
        {
            if (level == LogLevel.Off || level > LogManager.LogLevel || !LogManager.IsModuleEnabled(module))
                return false;
            return flags == 0 || level <= LogLevel.Warning || (flags & LogManager.DebugFlags) != 0;
        }

        public void Write(LogLevel level, ulong flags, string format, object[] args)
        {
            if (!IsEnabled(level, flags))
                return;

            IPrxLog log = target ?? LogManager.PrxLog;
            if (log == null)
                return;

            string text = Prefix + format;
            string name = module ?? "";
            int threadId = Thread.CurrentThread.ManagedThreadId;
            switch (level)
            {
                case LogLevel.Error: log.WriteError(name, threadId, text, args); break;
                case LogLevel.Warning: log.WriteWarning(name, threadId, text, args); break;
                case LogLevel.Info: log.WriteInfo(name, threadId, text, args); break;
                default: log.WriteDebug(name, threadId, text, args); break;
            }
        }

        public void WriteError(string format, params object[] args) { Write(LogLevel.Error, 0, format, args); }
        public void WriteError(ulong flags, string format, params object[] args) { Write(LogLevel.Error, flags, format, args); }
        public void WriteWarning(string format, params object[] args) { Write(LogLevel.Warning, 0, format, args); }
        public void WriteWarning(ulong flags, string format, params object[] args) { Write(LogLevel.Warning, flags, format, args); }
        public void WriteInfo(string format, params object[] args) { Write(LogLevel.Info, 0, format, args); }
        public void WriteInfo(ulong flags, string format, params object[] args) { Write(LogLevel.Info, flags, format, args); }
        public void WriteDebug(string format, params object[] args) { Write(LogLevel.Debug, 0, format, args); }
        public void WriteDebug(ulong flags, string format, params object[] args) { Write(LogLevel.Debug, flags, format, args); }
        public void WriteException(Exception ex) { WriteException(0, ex); }
        public void WriteException(ulong flags, Exception ex) { Write(LogLevel.Error, flags, "EXCEPTION: {0}", new object[] { ex }); }
    }

    /// <summary>
    /// A module's logger for one object: each line names the object's type and hash code.
    /// </summary>
    public class InstanceLogger : Logger
    {
        private readonly string prefix;

        public InstanceLogger(Logger log, object instance = null) : base(log)
        {
            prefix = instance == null ? "" : string.Format("[{0}@0x{1:x8}] ", instance.GetType().Name, instance.GetHashCode());
        }

        public InstanceLogger(IPrxLog log, object instance) : this(new Logger(log), instance)
        {
        }

        protected override string Prefix
        {
            get { return prefix; }
        }
    }

    /// <summary>
    /// The logger of code that has no module of its own (the host settings).
    /// </summary>
    public static class Debug
    {
        public static Logger Log = new Logger("PrxLog");
    }
}
