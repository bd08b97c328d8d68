/*
 * Reads server product settings from the registry, reads and changes IIS site configuration, and
 * reads and writes the proxy database. Every method that uses _dbHelper first checks that
 * InitializeDatabaseHelper has been called and throws otherwise. The registry and IIS methods
 * create their helpers on each call and do not need that setup. Failures are handled in three
 * ways: some methods log and rethrow, some log or swallow the error and return false, null or an
 * empty list, and the plain database pass-throughs let exceptions reach the caller.
 */
using Microsoft.Win32;
using static Proxy.Log.LogManager;
using ProxyHelperManaged;
using Proxy.OnDemandMgr.Helper;
using PrxCertificateLib;
using System;
using System.Collections.Generic;
using ProxyDbHelper;
using System.Linq;
using System.Security.AccessControl;

namespace ProxyServerConfigUtil
{
	/// <summary>
	/// Manages server health and configuration
	/// </summary>
	public class ServerCheckManager
	{
		public SqlAuthenticationType SqlAuthenticationType;
		public string SQLUsername;
		public string SQLPassword;

		/// <summary>
		/// Null until InitializeDatabaseHelper runs; it is shared by all database accessors in this
		/// class.
		/// </summary>
		private DatabaseHelper _dbHelper;

		public ServerCheckManager()
		{
			// Defaults to Windows integrated authentication with empty credentials; callers can
			// overwrite these public fields after construction.
			SqlAuthenticationType = SqlAuthenticationType.WindowsIntegrated;
			SQLUsername = "";
			SQLPassword = "";
		}
		/// <summary>
		/// Opens the product's registry configuration under the product-specific subkey and copies
		/// its site values into the ref arguments. Returns true when the reads succeed and false
		/// after logging any exception.
		/// </summary>
		public bool DiscoverInstalledSoftware(string productName, ref string siteName, ref string sitePort)
		{
			try
			{
				ServerProductConfiguration spc = new ServerProductConfiguration(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + productName, true);
				// The match ignores case. On the gateway path only sitePort is written, so
				// siteName keeps whatever value the caller passed in.
				if (productName.Equals(CommonHelper.PROXYV10_GWS_REG_PATH,StringComparison.OrdinalIgnoreCase))
				{
					// Gateway Server doesn't have SecureSiteName but SSLPort
					sitePort = spc.SSLPort;
					PrxLog.WriteInfo("DiscoverInstalledSoftware({0}) SSLport='{1}'", productName, sitePort);
				}
				else
				{
					siteName = spc.SecureSiteName;
					sitePort = spc.SecureSitePort;
					PrxLog.WriteInfo("DiscoverInstalledSoftware({0}) siteName='{1}' port='{2}'", productName, siteName, sitePort);
				}

				return true;
			}
			catch (Exception e)
			{
				PrxLog.WriteError("Exception in DiscoverInstalledSoftware({0})", productName);
				PrxLog.WriteException(e);
			}

			// Reached only through the catch block.
			return false;
		}

		/// <summary>
		/// returns service account name from service registry key ("ObjectName")
		/// </summary>
		/// <param name="serviceName">[in] Service name</param>
		/// <returns>Service Account name</returns>
		public string GetServiceAccountName(string serviceName)
		{
			string serviceAccount = null;
			// Returns null when either the service key or its ObjectName value is missing, so
			// callers must handle null as "unknown account".
			RegistryKey regServiceKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + serviceName);

			if (regServiceKey != null)
			{
				object objName = regServiceKey.GetValue("ObjectName");
				serviceAccount = objName != null ? objName.ToString() : null;
			}

			return serviceAccount;
		}


		#region Database accessor methods

		/// <summary>
		/// Initializes the database helper, required for all database calls
		/// </summary>
		public void InitializeDatabaseHelper()
		{
			// Each call replaces the previous helper. This must run before any accessor that
			// guards on _dbHelper.
			_dbHelper = new DatabaseHelper();
		}

		/// <summary>
		/// Loads the list of components from the database
		/// </summary>
		/// <returns>List of Prx components</returns>
		public List<PrxComponent> LoadComponentsFromDatabase()
		{
			// This guard is repeated in every database accessor. Calling any of them before
			// InitializeDatabaseHelper throws this plain Exception rather than a
			// NullReferenceException.
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			return _dbHelper.ReadComponents();
		}

		/// <summary>
		/// Loads PIM settings from the database
		/// </summary>
		public PIMSettingsModel LoadPIMSettingsFromDatabase()
        {
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			return _dbHelper.ReadPIMSettingUrls();
		}

		/// <summary>
		/// Loads IIS configuration from physical IIS instance
		/// </summary>
		/// <param name="webSiteName">name of web site, e.g. 'Default Web Site'</param>
		public WebSiteModel LoadIISConfiguration(string webSiteName)
		{
			IISConfigHelper iisConfigHelper = new IISConfigHelper();
			CertificateHelper ch = new CertificateHelper();
			
			WebSiteModel model = null;

			try
			{
				// The error is logged here and then rethrown, so the caller still sees the
				// failure.
				model = iisConfigHelper.ReadWebSiteInfo(webSiteName, ch);
			}
			catch (Exception e)
			{
				PrxLog.WriteError("LoadIISConfiguration error:");
				PrxLog.WriteException(e);
				throw;
			}			
			return model;
		}

		/// <summary>
		/// Loads Application Pool Identity from physical IIS instance
		/// </summary>
		/// <param name="poolName">name of application pool</param>
		public string LoadIISApplicationPoolIdentity(string poolName)
		{
			IISConfigHelper iisConfigHelper = new IISConfigHelper();
			string identity = null;			
			
			try
			{
				// Logged and rethrown in the same way as LoadIISConfiguration.
				identity = iisConfigHelper.ReadAppPoolIdentity(poolName);
			}
			catch (Exception e)
			{
				PrxLog.WriteError("LoadIISApplicationPoolIdentity error:");
				PrxLog.WriteException(e);
				throw;
			}
			return identity;
		}

		/// <summary>
		/// Loads Gateway Server certificate from database
		/// </summary>
		public CertificateInfo LoadGatewayCertificate(string fqdn)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			CertificateInfo cert = _dbHelper.ReadGatewayCertificate(fqdn);

			return cert;
		}

		/// <summary>
		/// Loads Gateway Server HTTP or HTTPS port from database
		/// </summary>
		/// <returns>port number or 0 if port is disabled</returns>
		public ushort LoadGatewayPort(string protocol)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			GatewayProtocol proto = _dbHelper.ReadGatewayProtocol(protocol);
			// A missing or disabled protocol becomes 0. For example, an enabled protocol with Port
			// 443 returns 443, and a disabled one returns 0 whatever port is stored.
			return (proto != null && proto.Enabled) ? proto.Port : (ushort)0;
		}
		
		public List<GatewayProtocol> LoadAllGatewayProtocols()
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			try
			{
				return _dbHelper.ReadAllGatewayProtocols();
			}
			catch (Exception)
			{
				// Any read failure is swallowed, and the empty list it returns cannot be told
				// apart from "no protocols configured". The missing-helper guard above still
				// throws.
				return new List<GatewayProtocol>();
			}
		}
				
		/// <summary>
		/// Collects HTTPS ports from the value names under the Bindings key. On an exception it
		/// logs and returns whatever ports were already parsed.
		/// </summary>
		public List<ushort> LoadHttpSysConfiguredPorts()
		{
			List<ushort> ret = new List<ushort>();
			try
			{
				// Uses the 64-bit registry view, so a 32-bit process reads the same key as a
				// 64-bit one. The key is opened with ExecuteKey rights, which gives read access
				// only.
				var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				var bindingsKey = hive.OpenSubKey(
					CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" +
					CommonHelper.PROXYV11_SERVERDATABASE_PATH + @"\Bindings",
					RegistryKeyPermissionCheck.Default,
					RegistryRights.ExecuteKey
				);

				if (bindingsKey == null)
				{
					// A missing Bindings key yields an empty list rather than an error.
					return ret;
				}

				const string HTTPS_PREFIX = "https://+:";
				foreach (string valueName in bindingsKey.GetValueNames())
				{
					ushort port;
					if (valueName.StartsWith(HTTPS_PREFIX, StringComparison.OrdinalIgnoreCase) &&
						valueName.EndsWith("/") &&
						ushort.TryParse(valueName.Substring(HTTPS_PREFIX.Length, valueName.Length - HTTPS_PREFIX.Length - "/".Length), out port))
					{
						PrxLog.WriteInfo("LoadHttpSysConfiguredPorts: found port {0}", port);
						ret.Add(port);
				    }
				}
			}
			catch (Exception e)
			{
				PrxLog.WriteException(e);
			}
			return ret;
		}

		/// <summary>
		/// Loads Gateway Server HTTP or HTTPS port from database
		/// </summary>
		/// <returns>GatewayProtocol</returns>
		public GatewayProtocol LoadGatewayProtocol(string protocol)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			try
			{
				// A failed read returns null, the same as a protocol that does not exist. Only the
				// missing-helper guard throws.
				return _dbHelper.ReadGatewayProtocol(protocol);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public string GetGwsProgramDir()
		{
			try
			{
				// Returns null after logging if the gateway registry configuration cannot be read.
				ServerProductConfiguration spc = new ServerProductConfiguration(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_GWS_REG_PATH, true);

				return spc.ProgramDir;
			}
			catch (Exception e)
			{
				PrxLog.WriteError("GetGwsProgramDir error:");
				PrxLog.WriteException(e);
				return null;
			}
		}

		/// <summary>
		/// Loads license keys from database
		/// </summary>
		public List<String> LoadLicenseKeys()
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");
			
			return _dbHelper.ReadLicenseKeys();
		}

		public void EnsureSQLLoginWindowsAccount(string account)
		{
			try
			{
				// Does not use _dbHelper. It builds its own connection info and runs a
				// DatabaseInstaller in Grant mode, with the account passed as both username and
				// samusername. Failures are logged and rethrown.
				PrxDbConnectionInfo dbconninfo = new PrxDbConnectionInfo(true);

				DatabaseInstaller di = new DatabaseInstaller(DatabaseInstaller.Mode.Grant, dbconninfo, false);
				di.SetParameter("username", account);
				di.SetParameter("samusername", account);

				di.Run();
			}
			catch (Exception e)
			{
				PrxLog.WriteError("EnsureSQLLoginWindowsAccount exception for account='{0}':", account);
				PrxLog.WriteException(e);
				throw;
			}
		}

		public void ClearPrxComponentTable()
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			_dbHelper.ClearPrxComponentTable();
		}

		public void ClearActiveTables()
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			_dbHelper.ClearActiveTables();
		}

		public void ResetPrxGatewayTable(Guid workstationID)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			_dbHelper.ResetPrxGatewayTable(workstationID);
		}

		public void UpdateConfigurationSetting(string name, string value)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");
			
			_dbHelper.UpdateConfigurationSetting(name, value);
		}

		public void InsertPrxComponent(string componentType, System.Guid workstationID, string machinename, string serviceaccount, string version, string username)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");
			
			_dbHelper.InsertPrxComponent(componentType, workstationID, machinename, serviceaccount, version, username);
		}
		/// <summary>
		/// version and username default to null and bReplaceExistingRow to false. All of them are
		/// forwarded unchanged, so any meaning of null is decided by the database helper.
		/// </summary>
		public void UpdatePrxComponent(string component, System.Guid wksID, string machinename, string serviceaccount, string version = null, string username = null, bool bReplaceExistingRow = false) 
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");
			
			_dbHelper.UpdatePrxComponent(component, wksID, machinename, serviceaccount, version, username, bReplaceExistingRow);
		}
		public void UpdatePIMSetting(string name, string value)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			_dbHelper.UpdatePIMSetting(name, value);
		}
		public GatewaySettingsModel LoadGatewaySettings()
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			return _dbHelper.ReadGatewaySettings();
		}
		public void UpdateGatewaySetting(string name, string value)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");
			
			_dbHelper.UpdateGatewaySetting(name, value);
		}

		public void AddWebSiteBinding(string websiteName, string port, string thumbprint)
		{
			// The IIS binding methods create a fresh helper on each call and have no try/catch, so
			// exceptions reach the caller without being logged here.
			IISConfigHelper iisConfigHelper = new IISConfigHelper();

			iisConfigHelper.AddWebSiteBinding(websiteName, port, thumbprint);
		}

		public void RemoveWebSiteBinding(string websiteName, string port)
		{
			IISConfigHelper iisConfigHelper = new IISConfigHelper();

			iisConfigHelper.RemoveWebSiteBinding(websiteName, port);
		}

		public void AlterWebSiteBinding(string websiteName, string port, CertificateInfo cert)
		{
			IISConfigHelper iisConfigHelper = new IISConfigHelper();

			// cert must be non-null, because only its Thumbprint is passed to IIS.
			iisConfigHelper.AlterWebSiteBinding(websiteName, port, cert.Thumbprint);
		}

		public void UpdateGwsPortBinding(string protocol, string port)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			// Writes the port for the named protocol to the database only. The IIS binding methods
			// above are separate calls.
			_dbHelper.UpdateGwsPortBinding(protocol, port);
		}

		public void UpdateGwsCertficiateSelection(CertificateInfo cert)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			_dbHelper.UpdateGwsCertificateSelection(cert);
		}

		public void WriteLicenseKeys(List<string> keys)
		{
			if (_dbHelper == null)
				throw new Exception("Database parameters must be initialized before this call.");

			// The whole key list is handed to the database helper in a single call.
			_dbHelper.WriteLicenseKeys(keys);
		}

		#endregion
	}
}
