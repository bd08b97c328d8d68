/*
 * Holds one shared debug logger for the TerminalClient component, created by the class's static
 * field initializer.
 */
global using Proxy.PIMCoreDB;
using System.Reflection;

namespace Proxy
{
    internal static class Debug
    {
        internal static Proxy.Interface.Log.IPrxLog Log = Proxy.Log.LogManager.InitializeDebugLogger("TerminalClient", "TMC", System.Reflection.Assembly.GetExecutingAssembly(),true);
    }
}
