using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ProxyHelperManaged
{
	/// <summary>
	/// Field layout follows the native struct.
	/// </summary>
	struct HTTP_SERVICE_CONFIG_URLACL_KEY
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pUrlPrefix;
	}

	struct HTTP_SERVICE_CONFIG_URLACL_PARAM
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pStringSecurityDescriptor;
	}

	/// <summary>
	/// URL reservations of HTTP.SYS (the HTTP Server API of httpapi.dll). The methods return the
	/// API's error code, 0 for success.
	/// </summary>
	public class HttpSysAPIUtils
	{
		struct HTTPAPI_VERSION
		{
			public ushort Major;
			public ushort Minor;
		}

		private const uint HTTP_INITIALIZE_CONFIG = 2;

		[DllImport("httpapi.dll")]
		static extern uint HttpInitialize(HTTPAPI_VERSION Version, uint Flags, IntPtr pReserved);

		[DllImport("httpapi.dll")]
		static extern uint HttpTerminate(uint Flags, IntPtr pReserved);

		[DllImport("httpapi.dll")]
		static extern uint HttpSetServiceConfiguration(IntPtr ServiceHandle, HTTP_SERVICE_CONFIG_ID ConfigId, ref HTTP_SERVICE_CONFIG_URLACL_SET pConfigInformation, int ConfigInformationLength, IntPtr pOverlapped);

		[DllImport("httpapi.dll")]
		static extern uint HttpDeleteServiceConfiguration(IntPtr ServiceHandle, HTTP_SERVICE_CONFIG_ID ConfigId, ref HTTP_SERVICE_CONFIG_URLACL_SET pConfigInformation, int ConfigInformationLength, IntPtr pOverlapped);

		/// <summary>
		/// Reserves the URL (e.g. https://+:443/) for the Windows account, to listen and/or to
		/// delegate; ReplaceExisting first drops a reservation the URL already has. An unknown
		/// account throws IdentityNotMappedException.
		/// </summary>
		public uint AddURL(string Url, string Account, bool Listen, bool Delegate, bool ReplaceExisting)
		{
			string sid = new NTAccount(Account).Translate(typeof(SecurityIdentifier)).Value;
			string sddl = string.Format("D:(A;;{0}{1};;;{2})", Listen ? "GX" : "", Delegate ? "GW" : "", sid);
			if (ReplaceExisting)
			{
				RemoveURL(Url);
			}
			return Configure(Url, sddl);
		}

		public uint RemoveURL(string Url)
		{
			return Configure(Url, null);
		}

		/// <summary>
		/// Sets the reservation, or deletes it when the security descriptor is null.
		/// </summary>
		private uint Configure(string Url, string SecurityDescriptor)
		{
			uint status = HttpInitialize(new HTTPAPI_VERSION { Major = 1 }, HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
			if (status != 0)
			{
				return status;
			}
			try
			{
				HTTP_SERVICE_CONFIG_URLACL_SET set = new HTTP_SERVICE_CONFIG_URLACL_SET();
				set.KeyDesc.pUrlPrefix = Url;
				set.ParamDesc.pStringSecurityDescriptor = SecurityDescriptor;
				int size = Marshal.SizeOf(set);
				return SecurityDescriptor == null
					? HttpDeleteServiceConfiguration(IntPtr.Zero, HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, ref set, size, IntPtr.Zero)
					: HttpSetServiceConfiguration(IntPtr.Zero, HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, ref set, size, IntPtr.Zero);
			}
			finally
			{
				HttpTerminate(HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
			}
		}
	}
}
