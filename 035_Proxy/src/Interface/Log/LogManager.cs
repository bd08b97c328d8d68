namespace Proxy.Interface.Log
{
    /// <summary>
    /// This is one process-wide logger. Every component writes to whichever sink was set last.
    /// </summary>
    public sealed class LogManager
    {
        #region Static Variables
        private static ParentLogger m_EvvorioLog;
        #endregion

        #region Public Properties
        public static IPrxLog EvvorioLog
        {
            get
            {
                return m_EvvorioLog;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Sets the Parent Diagnostic Sink for the Proxy Diagnostic Logger.
        /// </summary>
        /// <param name="parent">
        /// Parent Logging sink.
        /// </param>
        public static void SetParentLogger(IParentDiagnosticLogSink parent)
        {
            var log = EvvorioLog;
            m_EvvorioLog.SetParentLogger(parent);
        }
        #endregion

        #region Static Constructors
        /// <summary>
        /// The logger is created before first use, so EvvorioLog is never null and SetParentLogger
        /// can run at any time.
        /// </summary>
        static LogManager()
        {
            m_EvvorioLog = new ParentLogger();
        }
        #endregion
    }
}
