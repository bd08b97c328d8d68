/*
 * Minimal IMsi implementation handed to IISCfg. Log and diagnostic calls are forwarded to PrxLog,
 * while property, diagnostic-value and dialog calls return fixed values and store or show nothing.
 */
using ProxyHelperManaged;
using static Proxy.Log.LogManager;

namespace ProxyServerConfigUtil
{
    public class LoggingHelper : IMsi
    {
        public string FormatString(string LineToWrite)
        {
            return LineToWrite;
        }

        public uint GetInstallDiagnosticValue(string Name, uint DefaultValue)
        {
            return DefaultValue;
        }

        public string GetProperty(string PropertyName, bool Format = false)
        {
            return "";
        }

        public void Log(System.Exception exc)
        {
            PrxLog.WriteException(exc);
        }

        public void Log(string Format, params object[] Arguments)
        {
            PrxLog.WriteInfo(Format, Arguments);
        }

        /// <summary>
        /// The caption is dropped; only the formatted message is logged.
        /// </summary>
        public void ReportDiagnostic(string Caption, string MessageFmt, params object[] Arguments)
        {
            PrxLog.WriteInfo(MessageFmt, Arguments);
        }

        public bool SetProperty(string PropertyName, string PropertyValue)
        {
            return true;
        }

        /// <summary>
        /// No dialog is shown, and 0 is returned whatever the flags.
        /// </summary>
        public uint ShowErrorDialog(MessageBoxFlags MBFlags, string Format, params object[] Arguments)
        {
            return 0;
        }
    }
}
