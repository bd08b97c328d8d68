using System;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using ProxyProtection;

namespace ProxyDbHelper
{
    /// <summary>
    /// How to reach the farm database: the instance, the database and one login (the
    /// administrator's or the services'), as kept in the registry key of the server database.
    /// </summary>
    public class PrxDbConnectionInfo
    {
        public const string RegistryPath = @"Software\Proxy Networks, Inc.\Proxy v10\Proxy Server Database";

        public string DbInstanceName { get; set; }
        public string DbName { get; set; }
        public SqlAuthenticationType SqlAuthentication { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Reads the registered database and the administrator's (Admin) or the services' login.
        /// Throws when no database is registered.
        /// </summary>
        public PrxDbConnectionInfo(bool Admin)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(RegistryPath))
            {
                if (key == null || string.IsNullOrEmpty(key.GetValue("SQLInstance") as string))
                {
                    throw new Exception(string.Format("No farm database is registered in HKLM\\{0}", RegistryPath));
                }
                string login = Admin ? "SQLAdmin" : "SQLService";
                DbInstanceName = (string)key.GetValue("SQLInstance");
                DbName = (string)key.GetValue("SQLDatabase");
                SqlAuthentication = (SqlAuthenticationType)Convert.ToInt32(key.GetValue(login + "AuthenticationType", 0));
                Username = (string)key.GetValue(login + "Username", "");
                Password = ProxyProtectMachineData.Decrypt((string)key.GetValue(login + "Password", ""));
            }
        }

        public PrxDbConnectionInfo(string DbInstanceName, string DbName, SqlAuthenticationType SqlAuthentication, string Username, string Password)
        {
            this.DbInstanceName = DbInstanceName;
            this.DbName = DbName;
            this.SqlAuthentication = SqlAuthentication;
            this.Username = Username;
            this.Password = Password;
        }

        /// <summary>
        /// Registers this database and login as the administrator's (Admin) or the services'.
        /// </summary>
        public void WriteCredentials(bool Admin)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(RegistryPath))
            {
                string login = Admin ? "SQLAdmin" : "SQLService";
                key.SetValue("SQLInstance", DbInstanceName);
                key.SetValue("SQLDatabase", DbName);
                key.SetValue(login + "AuthenticationType", ((int)SqlAuthentication).ToString());
                key.SetValue(login + "Username", Username ?? "");
                key.SetValue(login + "Password", ProxyProtectMachineData.Encrypt(Password));
            }
        }

        public string ConnectionString
        {
            get { return BuildConnectionString(DbInstanceName, DbName, SqlAuthentication, Username, Password); }
        }

        internal static string BuildConnectionString(string server, string database, SqlAuthenticationType authentication, string username, string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                ApplicationName = "ProxyDbHelper",
                Encrypt = SqlConnectionEncryptOption.Mandatory,
                TrustServerCertificate = true,
                IntegratedSecurity = authentication == SqlAuthenticationType.WindowsIntegrated || authentication == SqlAuthenticationType.WindowsExplicitCredentials,
            };
            if (authentication == SqlAuthenticationType.SqlAccountExplicitCredentials || authentication == SqlAuthenticationType.AzureADExplicitCredentials)
            {
                builder.Authentication = authentication == SqlAuthenticationType.SqlAccountExplicitCredentials ? SqlAuthenticationMethod.SqlPassword : SqlAuthenticationMethod.ActiveDirectoryPassword;
                builder.UserID = username;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }
    }
}
