/*
 * Reads a per-machine workstation GUID from the 64-bit HKLM registry view and, when asked,
 * generates and stores one if none is readable. The key's default value holds the GUID's 16 bytes
 * as 32 lowercase hex digits in ToByteArray order, which HexStringToGuid turns back into the same
 * GUID; a GUID value beside it holds the braced form, which is only written, never read.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using static Proxy.Log.LogManager;
using System.Security.AccessControl;

namespace ProxyHelperManaged
{
	public class ProxyWorkstationId
	{
		public Guid GetWorkstationId(bool CreateIfNotPresent)
		{
			Guid result = Guid.Empty;

			RegistryKey LocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			if (LocalMachine != null)
			{
				// Any failure while reading, such as a malformed or wrong-length hex string, is
				// swallowed and leaves result empty, so the create path below can still run.
				try
				{
					RegistryKey ClassesRoot = LocalMachine.OpenSubKey("Software\\Classes\\Proxy.Host\\HostID", RegistryKeyPermissionCheck.Default, RegistryRights.QueryValues);
					if (ClassesRoot != null)
					{
						object pwV = ClassesRoot.GetValue(null);
						if (pwV != null)
						{
							String GuidHexValue = (string)pwV;
							// The cast above runs before this kind check, so a non-string default
							// value throws and is swallowed by the catch.
							if (ClassesRoot.GetValueKind("") == RegistryValueKind.String)
							{
								result = HexStringToGuid(GuidHexValue);
							}
						}
					}
				}
				catch (Exception)
				{
					// continue
				}
			}

			// SN-100028 - we don't need to continue to the macaddr/hostid code below,
			// if we have already established the wid above.
			if (result == Guid.Empty)
			{
				// With CreateIfNotPresent false, a missing or unreadable id returns Guid.Empty
				// rather than throwing.
				if (CreateIfNotPresent)
				{
					if (LocalMachine != null)
					{
						result = Guid.NewGuid();
						try
						{
							RegistryKey ClassesRoot = LocalMachine.CreateSubKey("Software\\Classes\\Proxy.Host\\HostID");
							if (ClassesRoot != null)
							{
								String StringForm = GuidToHexString(result);
								ClassesRoot.SetValue(null, StringForm);
								ClassesRoot.SetValue("GUID", result.ToString("B")); // set curly braces as well
							}
							else
							{
								throw new Exception("Unexpected error from CreateSubKey(\"Software\\Classes\\Proxy.Host\\HostID\")");
							}
						}
						catch (Exception CkEx)
						{
							PrxLog.WriteError("Unexpected exception from CreateSubKey(\"Software\\Classes\\Proxy.Host\\HostID\")");
							PrxLog.WriteException(CkEx);
							// bubble
							throw;
						}
					}
					else
					{
						throw new Exception("Unexpected error from GetWorkstationId");
					}
				}
			}

			return result;
		}

		private String GuidToHexString(Guid GuidObj)
		{
			String result = "";
			byte[] GuidBytes = GuidObj.ToByteArray();
			for (int i = 0; i < GuidBytes.Length; i++)
			{
				result += String.Format("{0:x2}", GuidBytes[i]);
			}
			return result;
		}

		private Guid HexStringToGuid(string StringObj)
		{
			if (StringObj.Length != 32) // two hex digits per byte, 16 bytes per Guid
			{
				throw new ArgumentOutOfRangeException();
			}

			byte[] buffer = new byte[16];
			for (int i = 0; i < 16; i++)
			{
				// Convert.ToByte with base 16 throws FormatException on a non-hex pair.
				buffer[i] = Convert.ToByte(StringObj.Substring(i * 2, 2), 16);
			}
			return new Guid(buffer);
		}
	}
}
