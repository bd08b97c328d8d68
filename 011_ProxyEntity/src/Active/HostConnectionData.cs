/*
 * Holds one host connection's state as public fields, including its endpoint, encryption, inbound,
 * control and connected flags, and status. Port is nullable and may be unset.
 */
using System;

namespace Proxy.Entity.Active
{
    public class HostConnectionData : ProxyBase
	{
		public Guid Id;
		public Guid GatewayId;
		public Guid WorkstationId;
		public string HostName;
		public string EncryptionDescription;
		public string IpAddress;
		public string Protocol;
		public Nullable<int> Port;
		public bool IsEncrypted;
		public bool IsControlConnection;
		public bool IsConnected;
		public bool IsInbound;
		public int HostStatus;
		public DateTime StartTime;
		public int Transience;
		public string IpAddressSortable;
	}
}
