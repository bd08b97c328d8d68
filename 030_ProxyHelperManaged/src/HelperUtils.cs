using System;
using System.Net.NetworkInformation;

namespace ProxyHelperManaged
{
	public static class HelperUtils
	{
		/// <summary>
		/// This machine's host name with its DNS domain, e.g. server.example.com; the host name
		/// alone when the machine has no domain.
		/// </summary>
		public static string GetMachineFQDN()
		{
			IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
			return string.IsNullOrEmpty(properties.DomainName) || properties.DomainName == "(none)"
				? properties.HostName
				: properties.HostName + "." + properties.DomainName;
		}

		/// <summary>
		/// Quotes a value for a distinguished name (CN=...) when it holds a character the name
		/// syntax gives a meaning, doubling the quotes inside it.
		/// </summary>
		public static string EscapeRDNValue(string Value)
		{
			if (Value.IndexOfAny(new[] { ',', '+', '=', '"', '\\', '<', '>', ';', '#', '\r', '\n' }) < 0 && Value.Trim() == Value)
			{
				return Value;
			}
			return "\"" + Value.Replace("\"", "\"\"") + "\"";
		}
	}
}
