/*
 * Formats log lines with a level tag and hands them to an optional parent sink. Until
 * SetParentLogger supplies a sink, every message is dropped. The module-and-thread overloads put a
 * "module::threadId:: " prefix in front of the format string and then call the plain overloads,
 * which run string.Format and add the tag. For example, WriteError("Net", 7, "code {0}", 5) yields
 * "ERROR: Net::7:: code 5". Debug output goes through the info path, so it carries the INFO tag.
 */
using Proxy.Interface.Log;
using System;

namespace Proxy.Interface.Log
{
    public class ParentLogger : IPrxLog
    {
        #region Construction
        public ParentLogger()
        {

        }
        ~ParentLogger()
        {
            parentLoggingSink = null;

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the Parent Diagnostic Sink for the Proxy Diagnostic Logger.
        /// </summary>
        /// <param name="parent">
        /// Parent Logging sink.
        /// </param>
        public void SetParentLogger(IParentDiagnosticLogSink parent)
        {
            // Replaces any earlier sink. Passing null turns output off again, since WriteLine
            // checks for null.
            parentLoggingSink = parent;
        }

        /// <summary>
        /// Every Write method ends here, and the text reaches the sink only when one is set.
        /// </summary>
        private void WriteLine(string message)
        {
            if (parentLoggingSink != null)
            {
                parentLoggingSink.WriteLine(message);
            }
        }
        public void WriteError(string format, params object[] arguments)
        {
            WriteLine("ERROR: " + string.Format(format, arguments));
        }
        public void WriteInfo(string format, params object[] arguments)
        {
            WriteLine("INFO: " + string.Format(format, arguments));
        }
        public void WriteWarning(string format, params object[] arguments)
        {
            WriteLine("WARNING: " + string.Format(format, arguments));
        }
        public void WriteException(Exception ex)
        {
            // Message and stack trace go on separate lines. Only the first inner exception is
            // added, and deeper ones are not walked.
            string exceptionmessage = "EXCEPTION: " + ex.Message + Environment.NewLine + ex.StackTrace;

            if (ex.InnerException != null)
            {
                exceptionmessage += Environment.NewLine + " INNEREXCEPTION: " + ex.InnerException.Message + Environment.NewLine + ex.InnerException.StackTrace;
            }

            WriteLine(exceptionmessage);
        }
        public void WriteDebug(string format, params object[] arguments)
        {
            this.WriteInfo(format, arguments);
        }
        /// <summary>
        /// Reports every level as enabled, whatever is passed.
        /// </summary>
        public bool IsLogLevelEnable(LogLevel level)
        {
            return true;
        }
        public void WriteDebug(string module, int threadId, string format, params object[] arguments)
        {
            // The prefix becomes part of the format string, so a brace in module would be parsed
            // as a format item by string.Format.
            this.WriteDebug(this.Prefix(module, threadId) + format, arguments);
        }
        public void WriteError(string module, int threadId, string format, params object[] arguments)
        {
            this.WriteError(this.Prefix(module, threadId) + format, arguments);
        }
        public void WriteException(string module, int threadId, Exception ex)
        {
            // Writes the prefixed "ERROR: ... Exception" line first, then the full exception text
            // as a second, unprefixed line.
            this.WriteError(this.Prefix(module, threadId) + "Exception");
            this.WriteException(ex);
        }

        public void WriteInfo(string module, int threadId, string format, params object[] arguments)
        {
            this.WriteInfo(this.Prefix(module, threadId) + format, arguments);
        }


        public void WriteWarning(string module, int threadId, string format, params object[] arguments)
        {
            this.WriteWarning(this.Prefix(module, threadId) + format, arguments);
        }
        #endregion

        #region Properties
        public IntPtr LoggerContext
        {
            get
            {
                // No context handle exists here, so both get and set throw NotSupportedException.
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region Private Methods
        private string Prefix(string module, int threadId)
        {
            return string.Format("{0}::{1}:: ", module, threadId);
        }
        #endregion

        #region Members
        private IParentDiagnosticLogSink parentLoggingSink;
        #endregion
    }
}
