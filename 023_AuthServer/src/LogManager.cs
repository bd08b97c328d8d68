/*
 * Creates one shared debug logger for this assembly and exposes it through a static read-only
 * property.
 */
using System.Reflection;

namespace AuthServer
{
    public class LogManager
    {
        private static Proxy.Interface.Log.IPrxLog m_PrxLog;
        public static Proxy.Interface.Log.IPrxLog PrxLog
        {
            get { return m_PrxLog; }
        }
        /// <summary>
        /// The static constructor runs once, before PrxLog is first read, so every caller gets the
        /// same logger.
        /// </summary>
        static LogManager()
        {
            m_PrxLog = Proxy.Log.LogManager.InitializeDebugLogger("AuthMgr", "ATH", Assembly.GetExecutingAssembly(), true, null);
        }
    }
}
