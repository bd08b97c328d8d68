/*
 * Exposes one shared static logger to code in this assembly.
 */
using System.Runtime.CompilerServices;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy
{
	static class Debug
	{
		internal static Logger Log = new Logger( "WebApps" );
	}
}
