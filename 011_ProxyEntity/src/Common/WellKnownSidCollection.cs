/*
 * Models a named SID entry with an enabled flag and OS-version bounds, plus a typed collection of
 * such entries.
 */
using Proxy.Entity.Version1;

namespace Proxy.Entity.Common
{
    public class WellKnownSid : ProxyBase
    {
		public string ObjectName { get; set; }
		public string SidValue { get; set; }
		public bool IsEnabled { get; set; }
		public int MinOSVersion { get; set; }
		public int? MaxOSVersion { get; set; }
	}
	public class WellKnownSidCollection : ProxyCollectionBase<WellKnownSid>
	{

	}

}
