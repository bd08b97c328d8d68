// ProxyLogToILoggerAdapter.cs imports this namespace and uses none of its types.
namespace ProxyWindowsEventLog
{
}
