using Microsoft.Win32;
using static Proxy.Log.LogManager;
using ProxyDbHelper;
using ProxyProtection;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;

namespace ProxyHelperManaged
{
	///
	/// <summary>
	/// This class is a convenient approach to reading and writing
	/// key information pertinent to CS operation. For example, locating
	/// sql instances and databases, specifying and acquiring SQL username/password,
	/// accessing the install location of the product and so on.
	/// </summary>
	///
	public class ServerProductConfiguration
	{
		///
		/// <summary>
		/// This c-ctor can be used to specify what subkey - e.g., which version string of the CS Server
		/// we are working with. For product upgrades, there is an
		/// entry in both the 64-bit and the Wow6432Node registry views.
		/// 
		/// In the case of a brand new installation, there may only be one subkey,
		/// such as 10.0.30000. In the case of an upgrade test, there are at least two:
		/// 10.2.xxxx and 11.0.yyyy.
		/// </summary>
		///
		public ServerProductConfiguration(String subkey, bool ReadOnly = true)
		{
			subkey_ = subkey;
			isReadOnly_ = ReadOnly;

			Boolean OpenExistingProductConfig = false;
			if (isReadOnly_)
			{
				// Read-only mode opens an existing configuration and fails unless it holds
				// ProgramDir or a SQL instance; write mode creates the key if absent.
				OpenExistingProductConfig = this.Open(subkey_, out productConfigurationKey);
			}
			else
			{
				OpenExistingProductConfig = this.Create(subkey_, out productConfigurationKey);
			}

			if (OpenExistingProductConfig == false)
			{
				// Construction either succeeds with a usable key or throws, so members can use
				// productConfigurationKey without a null check.
				throw new Exception(String.Format("Unable to read product configuration for '{0}'", subkey));
			}
		}


		///
		/// <summary>
		/// Position within the registry tree of the product
		/// configuration
		/// </summary>
		///
		private String subkey_;
		///
		/// <summary>
		/// Handle for registry sub tree
		/// </summary>
		///
		private RegistryKey productConfigurationKey;

		private Boolean isReadOnly_ = true;

		private bool Open(String SubKey, out RegistryKey ProductConfigurationKey)
		{
			Boolean bResult = false;
			ProductConfigurationKey = null;

			try
			{
				// By default we use the first directory that has configuration when using Open.
				// (presumably non-native, but that's not a detail we track.)
				RegistryKey BaseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
				RegistryKey ServerKey = BaseKey.OpenSubKey(SubKey, RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey);
				if (ServerKey != null)
				{
					// A subkey ending in "Server Database" counts as found when it has SQLInstance
					// even without ProgramDir. Only the 64-bit view gets this check.
					if (SubKey.EndsWith(@"Server Database") && (ServerKey.GetValue("SQLInstance") != null))
					{
						ProductConfigurationKey = ServerKey;
						bResult = true;
					}
					else if (ServerKey.GetValue(CommonHelper.REG_NAM_PROGRAMDIR) != null)
					{
						ProductConfigurationKey = ServerKey;
						bResult = true;
					}
				}

				if (!bResult)
				{
					// try the x86 path- - but only use it if the x64 isn't the path we want
					BaseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
					ServerKey = BaseKey.OpenSubKey(SubKey, RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey);
					if ((ServerKey != null) && (ServerKey.GetValue(CommonHelper.REG_NAM_PROGRAMDIR) != null))
					{
						ProductConfigurationKey = ServerKey;
						bResult = true;
					}

				}

				if (!bResult)
				{
					PrxLog.WriteInfo("ServerProductConfiguration did not find ProgramDir in '{0}' (x86 or x64)", SubKey);
				}
			}
			catch (Exception e)
			{
				PrxLog.WriteInfo("Failure: {0}", e.Message);
				throw;
			}
			return bResult;
		}
		private bool Create(String SubKey, out RegistryKey ProductConfigurationKey)
		{
			Boolean bResult = false;
			ProductConfigurationKey = null;

			try
			{
				PrxLog.WriteInfo("creating key {0}", SubKey);
				RegistryKey BaseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
				// The second argument opens the key writable; without it the setters below would
				// fail.
				ProductConfigurationKey = BaseKey.CreateSubKey(SubKey, true); // SS-40038: added true
				if (ProductConfigurationKey != null)
				{
					bResult = true;
				}
				else
				{
					PrxLog.WriteInfo("Failed to create key: {0}", SubKey);
				}
			}
			catch (Exception e)
			{
				PrxLog.WriteInfo("Failure: {0}", e.Message);
				throw;
			}
			return bResult;
		}

		public SqlConnectionParameters ReadAllSqlParameters(Boolean bAdminStyle = true)
		{
			try
			{
				SqlConnectionParameters results = new SqlConnectionParameters();
				results.SqlServerAndInstance = this.SqlInstance;
				results.SqlDatabaseName = this.SqlDatabase;
				results.authType = SqlAuthenticationType.SqlServer;
				// A missing or non-numeric auth type, or a decrypt failure, leaves the defaults
				// set above: SqlServer authentication with no credentials, or only those read
				// before the failure.
				try
				{
					// fails for private operation, just ignore, should expand to DPAPI NG if we use it
					if (bAdminStyle)
					{
						results.authType = (SqlAuthenticationType)Int32.Parse((String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLADMINAUTHTYPE));
						results.authUsername = (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLADMINUSERNAME);
						String EncryptedPassword = (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLADMINPASSWORD);
						results.authPassword = ProxyProtectMachineData.Decrypt(EncryptedPassword);
					}
					else
					{
						results.authType = (SqlAuthenticationType)Int32.Parse((String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLSERVICEAUTHTYPE));
						results.authUsername = (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLSERVICEUSERNAME);
						String EncryptedPassword = (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLSERVICEPASSWORD);
						results.authPassword = ProxyProtectMachineData.Decrypt(EncryptedPassword);
					}
				}
				catch (Exception)
				{
					// ignore if we fail to read or decrypt the existing admin credentials in the registry
				}
				return results;
			}
			catch (Exception)
			{
				// ignore if we fail to read SqlInstance and SqlDatabase in the registry
			}
			// Null is returned only when reading the instance or database throws.
			return null;
		}

		public String SqlInstance
		{
			get
			{
				return (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLINSTANCE);
			}
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLINSTANCE, value);
				PrxLog.WriteInfo("ServerProductConfiguration wrote SqlInstance={0} to {1}", value, subkey_);
			}
		}

		public String SqlDatabase
		{
			get
			{
				return (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SQLDATABASE);
			}
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLDATABASE, value);
				PrxLog.WriteInfo("ServerProductConfiguration wrote SqlDatabase={0} to {1}", value, subkey_);
			}
		}
		///
		/// <summary>
		/// Saves admin-style parameters into the registry
		/// </summary>
		///
		public SqlConnectionParameters SqlAdminParameters
		{
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLINSTANCE, value.SqlServerAndInstance);
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLDATABASE, value.SqlDatabaseName);

				// The auth type is written as a numeric string, the form ReadAllSqlParameters parses;
				// a mismatch there is swallowed and leaves SqlServer as the type.
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLADMINAUTHTYPE, ((int)value.authType).ToString());
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLADMINUSERNAME, value.authUsername);
				string EncryptedPassword = ProxyProtectMachineData.Encrypt(value.authPassword);
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLADMINPASSWORD, EncryptedPassword);
			}
		}
		///
		/// <summary>
		/// Saves the minimum service-style values into the registr.
		/// </summary>
		///
		public SqlConnectionParameters SqlServiceParameters
		{
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLINSTANCE, value.SqlServerAndInstance);
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLDATABASE, value.SqlDatabaseName);

				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLSERVICEAUTHTYPE, ((int)value.authType).ToString());
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLSERVICEUSERNAME, value.authUsername);
				string EncryptedPassword = ProxyProtectMachineData.Encrypt(value.authPassword);
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SQLSERVICEPASSWORD, EncryptedPassword);
			}
		}
		///
		/// <summary>
		/// Reads or writes the default path at which product binaries were
		/// installed on this machine.
		/// </summary>
		///
		public String ProgramDir
		{
			get
			{
				return (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_PROGRAMDIR);
			}
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_PROGRAMDIR, value);
			}
		}
		///
		/// <summary>
		/// Reads the SSL port.
		/// </summary>
		///
		public String SSLPort
		{
			get
			{
				object SSLPortValue = productConfigurationKey.GetValue(CommonHelper.REG_NAM_SSLPORT);
				if (SSLPortValue == null)
				{
					return null;
				}
				// ToString accepts both a string and a DWORD value, unlike the other getters'
				// string casts.
				return SSLPortValue.ToString();
			}
		}

		public String SecureSiteName
		{
			get
			{
				return (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SECURESITE_NAME);
			}
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SECURESITE_NAME, value);
			}
		}

		public String SecureSitePort
		{
			get
			{
				return (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SECURESITE_PORT);
			}
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SECURESITE_PORT, value);
			}
		}

		public List<long> SecureSitePortList
		{
			get
			{
				List<long> results = new List<long>();
				// Throws if the port value is absent, and long.Parse throws on any non-numeric
				// element, e.g. "443,,8443".
				String[] PortStrings = this.SecureSitePort.Split(',');
				foreach (string PortString in PortStrings)
				{
					results.Add(long.Parse(PortString));
				}
				return results;
			}
			set
			{
				String PortString = "";
				// Written as "443,8443" with no spaces, the form the getter splits and parses; an
				// empty list stores "".
				foreach (long PortNumber in value)
				{
					if (PortString != "")
					{
						PortString += ',';
					}
					PortString += PortNumber.ToString();
				}
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SECURESITE_PORT, PortString);
			}
		}

		public String SecureSiteAppPool
		{
			get
			{
				return (String)productConfigurationKey.GetValue(CommonHelper.REG_NAM_SECURESITE_APPPOOL);
			}
			set
			{
				productConfigurationKey.SetValue(CommonHelper.REG_NAM_SECURESITE_APPPOOL, value);
			}
		}
	}
}
