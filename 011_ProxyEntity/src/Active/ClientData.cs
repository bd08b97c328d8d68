/*
 * Holds the details of one active client as plain public fields: identifiers, address, machine,
 * user and authentication names, protocol, encryption and start time. Port is nullable, so a
 * record can have no port.
 */
using System;

namespace Proxy.Entity.Active
{
    public class ClientData :ProxyBase
    {
		public Guid Id;
		public Guid GatewayId;
		public Guid ProcessId;
		public string ApplicationName;
		public string ClientKey;
		public string EncryptionDescription;
		public string ClientUser;
		public string IpAddress;
		public string MachineName;
		public string AuthenticatedUser;
		public string AuthenticationMethod;
		public string Protocol;
		public Nullable<int> Port;
		public bool IsEncrypted;
		public DateTime StartTime;
		public int IdentityId;
		public string IpAddressSortable;
		public int UserCategory;
		public string Authority;
		public string Subscription;
	}
}
