/*
 * Routes log messages from the identity code to one process-wide ParentLogger, which adds a
 * severity prefix and hands each line to a diagnostic sink supplied from outside. LogManager
 * creates that single ParentLogger in its static constructor and exposes it through two
 * properties. SetParentLogger attaches the sink and also publishes the same logger to
 * Proxy.Log.LogManager.PrxLog. Until a sink is attached, every write is formatted and then
 * dropped. The IPrxLog overloads ignore module and thread id and reuse the simple formatting
 * methods.
 */
using System;
using Proxy.Interface.Log;

namespace Proxy.Identity.Log
{
    /// <summary>
    /// Top-level object that implements a parent/child logging relationship.
    ///    The destination of the log output, the enabled log levels, and whether logging
    ///    is done in a thread-safe manner is all handled within the parent logger, which
    ///    class provides all control and output functions for logging. Child objects
    ///    simple hold a reference to the parent log to access all of this.
    /// </summary>
    public sealed class LogManager
    {
        /// <summary>
        /// Created once by the static constructor and never replaced, so every caller of PrxLog and
        /// EvvorioLog shares this instance and its sink.
        /// </summary>
        private static ParentLogger m_PrxLog;

        public static IPrxLog PrxLog
        {
            get { return m_PrxLog; }
        }

        /// <summary>
        /// Returns the same instance as PrxLog, so the two properties are interchangeable.
        /// </summary>
        public static IPrxLog EvvorioLog
        {
            get { return m_PrxLog; }
        }

        public static void SetParentLogger(IParentDiagnosticLogSink parent)
        {
            var prxLogSav = PrxLog;

            m_PrxLog.SetParentLogger(parent);

            // Publishes the shared logger to the Proxy.Log LogManager, so that property refers to
            // this same ParentLogger and its newly attached sink.
            Proxy.Log.LogManager.PrxLog = prxLogSav;
        }

        static LogManager()
        {
            m_PrxLog = new ParentLogger();
        }
    }

    public class ParentLogger : IPrxLog
    {
        /// <summary>
        /// Null until SetParentLogger runs, and WriteLine checks it, so logging before
        /// configuration does nothing.
        /// </summary>
        private IParentDiagnosticLogSink parentLoggingSink;

        public nint LoggerContext { get; set; }

        public ParentLogger() {
        }

        ~ParentLogger()
        {
            parentLoggingSink = null;
        }

        /// <summary>
        /// Replaces any previous sink, and passing null turns output off again.
        /// </summary>
        public void SetParentLogger(IParentDiagnosticLogSink parent)
        {
            parentLoggingSink = parent;
        }

        private void WriteLine(string message)
        {
            if (parentLoggingSink != null)
            {
                parentLoggingSink.WriteLine(message);
            }
        }

        public void WriteError(string format, params object[] arguments)
        {
            // string.Format runs before the sink check, so a format string with more placeholders
            // than arguments throws FormatException even when no sink is attached.
            this.WriteLine("ERROR: " + string.Format(format, arguments));
        }

        public void WriteInfo(string format, params object[] arguments)
        {
            this.WriteLine("INFO: " + string.Format(format, arguments));
        }

        public void WriteWarning(string format, params object[] arguments)
        {
            this.WriteLine("WARNING: " + string.Format(format, arguments));
        }

        public void WriteException(Exception ex)
        {
            // Builds a multi-line entry from the message and stack trace, plus the message and
            // stack trace of one level of InnerException; deeper inner exceptions are not
            // included.
            string exceptionString = "EXCEPTION: " + ex.Message + Environment.NewLine + ex.StackTrace;

            if (ex.InnerException != null)
            {
                exceptionString = exceptionString + Environment.NewLine + " INNEREXCEPTION: " + ex.InnerException.Message + Environment.NewLine + ex.InnerException.StackTrace;
            }

            this.WriteLine(exceptionString);
        }

        /**************************************************************************/
        /* IPrxLog interface support
        /**************************************************************************/
        public void WriteDebug(string format, params object[] arguments)
        {
            // Debug output has no prefix of its own, so it is written with the INFO: prefix.
            this.WriteInfo(format, arguments);
        }

        /// <summary>
        /// Module and threadId are discarded, and only the formatted message reaches the sink.
        /// </summary>
        void Interface.Log.IPrxLog.WriteError(string module, int threadId, string format, params object[] arguments)
        {
            this.WriteError(format, arguments);
        }

        void Interface.Log.IPrxLog.WriteWarning(string module, int threadId, string format, params object[] arguments)
        {
            this.WriteWarning(format, arguments);
        }

        void Interface.Log.IPrxLog.WriteDebug(string module, int threadId, string format, params object[] arguments)
        {
            this.WriteDebug(format, arguments);
        }

        void Interface.Log.IPrxLog.WriteInfo(string module, int threadId, string format, params object[] arguments)
        {
            this.WriteInfo(format, arguments);
        }

        void Interface.Log.IPrxLog.WriteException(string module, int threadId, Exception ex)
        {
            this.WriteException(ex);
        }

        bool Interface.Log.IPrxLog.IsLogLevelEnable(Interface.Log.LogLevel level)
        {
            // Every level reports as enabled, so callers that check before formatting always
            // format and write.
            return true;
        }
    }
}
