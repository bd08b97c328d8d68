using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using Proxy;
using Proxy.Log;

namespace WebApp.Infrastructure
{
    /// <summary>
    /// The web apps' access to the gateway database (SQL Server). Each call opens its own
    /// connection. The connection string is built once from the database key that setup writes
    /// under HKLM, with the defaults of a local SQL Express when the key can't be read.
    /// </summary>
    public class DatabaseAccess
    {
        private const string REGKEY_DATABASE = @"Software\Proxy Networks, Inc.\Proxy v10\Proxy Server Database";
        private static readonly object _synchronize = new object();
        private static string _connectionString = null;

        protected string GetDatabaseConnectionString()
        {
            lock (_synchronize)
            {
                if (_connectionString == null)
                {
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
                    {
                        DataSource = @".\SQLExpress",
                        InitialCatalog = "RemoteControlGatewayDb",
                        IntegratedSecurity = true,
                        Encrypt = SqlConnectionEncryptOption.Mandatory,
                        TrustServerCertificate = true,
                        MultipleActiveResultSets = false,
                        ApplicationName = "WebApp",
                    };
                    try
                    {
                        using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(REGKEY_DATABASE))
                        {
                            string instance = key?.GetValue("SQLInstance") as string;
                            string database = key?.GetValue("SQLDatabase") as string;
                            string authentication = (key?.GetValue("SQLServiceAuthenticationType") ?? key?.GetValue("SQLAuthenticationType")) as string;
                            if (!string.IsNullOrEmpty(instance)) builder.DataSource = instance;
                            if (!string.IsNullOrEmpty(database)) builder.InitialCatalog = database;
                            // 1: SQL account, 3: Azure AD account; otherwise the service's Windows account.
                            if (authentication == "1" || authentication == "3")
                            {
                                string password = key.GetValue("SQLServicePassword") as string;
                                builder.IntegratedSecurity = false;
                                builder.Authentication = authentication == "1" ? SqlAuthenticationMethod.SqlPassword : SqlAuthenticationMethod.ActiveDirectoryPassword;
                                builder.UserID = key.GetValue("SQLServiceUsername") as string;
                                builder.Password = string.IsNullOrEmpty(password) ? string.Empty : ProxyProtection.ProxyProtectMachineData.Decrypt(password);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.PrxLog.WriteWarning("DatabaseAccess: the database key can't be read ({0}), using {1}", ex.Message, builder.DataSource);
                    }
                    _connectionString = builder.ConnectionString;
                }
                return _connectionString;
            }
        }

        /// <summary>
        /// Adds one row per record with the named columns; binary values become hex text.
        /// </summary>
        protected static void ReadMultiSetting(SqlCommand command, string[] columns, ref ProxyRowCollection rows)
        {
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    ProxyRow row = new ProxyRow();
                    foreach (string column in columns)
                    {
                        object value = reader[column];
                        row.Properties.Add(new ProxyNameValuePair(column, value is byte[] bytes ? BitConverter.ToString(bytes).Replace("-", "") : Convert.ToString(value)));
                    }
                    rows.Add(row);
                }
            }
        }

        protected static void ReadSingleColumn(SqlCommand command, string column, ref List<string> values)
        {
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    values.Add(Convert.ToString(reader[column]));
                }
            }
        }

        /// <summary>
        /// Runs a query whose rows are name and value pairs.
        /// </summary>
        private ProxyNameValuePairCollection ReadNameValuePairs(string query, params SqlParameter[] parameters)
        {
            ProxyNameValuePairCollection pairs = new ProxyNameValuePairCollection();
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        pairs.Add(new ProxyNameValuePair(Convert.ToString(reader[0]), Convert.ToString(reader[1])));
                    }
                }
            }
            return pairs;
        }

        public ProxyNameValuePairCollection GetAllPIMSettings()
        {
            return ReadNameValuePairs("SELECT [SettingName], [SettingValue] FROM [PrxPIMSetting]");
        }

        /// <summary>
        /// The API key of each component, named by its component type ("0" gateway, "2"
        /// Authentication Manager).
        /// </summary>
        public ProxyNameValuePairCollection GetComponentAPIKeys()
        {
            return ReadNameValuePairs("SELECT [ComponentType], [PIMAPIKey] FROM [PrxComponent] WHERE [PIMAPIKey] IS NOT NULL");
        }

        /// <summary>
        /// The gateway's local network addresses, their exceptions and the trusted devices (proxies
        /// whose X-Forwarded-For is believed); a setting that is not there is empty.
        /// </summary>
        public void GetNetworkConfigStrings(out string networkAddress, out string networkAddressExceptions, out string trustedDeviceList)
        {
            ProxyNameValuePairCollection settings = ReadNameValuePairs(
                "SELECT [SettingName], [SettingValue] FROM [PrxGatewaySetting] WHERE [SettingName] IN (@Addresses, @Exceptions, @Trusted)",
                new SqlParameter("@Addresses", "LocalNetworkAddresses"),
                new SqlParameter("@Exceptions", "LocalNetworkAddressExceptions"),
                new SqlParameter("@Trusted", "TrustedDeviceList"));
            networkAddress = settings.Find(s => s.Name == "LocalNetworkAddresses")?.Value ?? string.Empty;
            networkAddressExceptions = settings.Find(s => s.Name == "LocalNetworkAddressExceptions")?.Value ?? string.Empty;
            trustedDeviceList = settings.Find(s => s.Name == "TrustedDeviceList")?.Value ?? string.Empty;
        }

        /// <summary>
        /// The current value of the PIMConfigHash setting, or empty when there is none.
        /// </summary>
        public string GetLatestPIMConfigHash()
        {
            ProxyNameValuePairCollection settings = ReadNameValuePairs(
                "SELECT [SettingName], [SettingValue] FROM [PrxPIMSetting] WHERE [SettingName] = @SettingName",
                new SqlParameter("@SettingName", "PIMConfigHash"));
            return settings.Count > 0 ? settings[0].Value : string.Empty;
        }

        /// <summary>
        /// Records the process id of this machine's component of the given type.
        /// </summary>
        public void UpdateComponentProcessID(ProxyComponentType componentType, int processId)
        {
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            using (SqlCommand command = new SqlCommand("UPDATE [PrxComponent] SET [ProcessId] = @ProcessId WHERE [ComponentType] = @ComponentType AND [WorkstationId] = @WorkstationId", connection))
            {
                command.Parameters.Add("@ProcessId", SqlDbType.Int).Value = processId;
                command.Parameters.Add("@ComponentType", SqlDbType.Int).Value = (int)componentType;
                command.Parameters.Add("@WorkstationId", SqlDbType.NVarChar, 64).Value = ProxyUtils.GetWorkstationId();
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
