/*
 * Builds the SQL Server connection string once from a 64-bit registry key and caches it, along
 * with the server, database and authentication descriptions it works out along the way.
 * GetDatabaseConnectionString fills the static fields under a lock. The three description getters
 * call it first, so they return registry values rather than the defaults.
 * GetDatabaseVersionDescription connects with the cached string and reads back a one-line server
 * version label, tagged when the server looks hosted. Registry changes made after the first call
 * are not picked up, because nothing resets the cached string.
 */
using System;
using System.Data;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;

using Microsoft.Win32;
using Microsoft.Data.SqlClient;

using static Proxy.Log.LogManager;

namespace Proxy.Entity
{
    public class PROXYDatabaseConfiguration
    {
        /// <summary>
        /// Guards the one-time build so that concurrent first callers cannot both read the registry
        /// and overwrite the description fields.
        /// </summary>
        private static readonly object _synchronize = new object();
        /// <summary>
        /// Null until the first GetDatabaseConnectionString call finishes; after that the same
        /// string is returned on every call.
        /// </summary>
        private static string _connectionString  = null;

        /// <summary>
        /// Default server and database, kept when the registry key is missing or its SQLInstance or
        /// SQLDatabase value is empty.
        /// </summary>
        private static string dbInstance = @".\SQLExpress";
        private static string dbDatabase = @"RemoteControlGatewayDb";
        /// <summary>
        /// Stays empty until the connection string has been built, because only the authentication
        /// switch assigns it.
        /// </summary>
        private static string dbAuthentication = string.Empty;

        public static string GetDatabaseInstanceDescription()
        {
            GetDatabaseConnectionString(); // make sure the dbInstance string is loaded from registry
            return dbInstance;
        }

        public static string GetDatabaseDatabaseDescription()
        {
            GetDatabaseConnectionString(); // make sure the dbDatabase string is loaded from registry
            return dbDatabase;
        }

        public static string GetDatabaseServiceAuthenticationDescription()
        {
            GetDatabaseConnectionString(); // make sure the dbAuthentication string is loaded from registry
            return dbAuthentication;
        }

        public static string GetDatabaseVersionDescription()
        {
            // Opening the connection to the database will force the reading and parsing of the registry key

            string myConnectionString = GetDatabaseConnectionString();
            // This is the result; it stays null if opening the connection or the first query
            // fails, since the catch only logs.
            String versionFull = null;
            try
            {
                using (SqlConnection connection = new SqlConnection(myConnectionString))
                {
                    connection.Open();

                    var command = new SqlCommand("select @@version", connection);
                    versionFull = (string)command.ExecuteScalar();
                    // Keeps only the first line of @@version by cutting at the first carriage
                    // return, then at the first line feed, so "A\r\nB" and "A\nB" both become "A".
                    if (versionFull != null)
                        if (versionFull.IndexOf('\r') >= 0)
                            versionFull = versionFull.Substring(0, versionFull.IndexOf('\r')).Trim();

                    if (versionFull != null)
                        if (versionFull.IndexOf('\n') >= 0)
                            versionFull = versionFull.Substring(0, versionFull.IndexOf('\n')).Trim();


                    // An edition text containing "sql azure", in any letter case, adds an Azure
                    // SQL tag after the version has been cut to one line.
                    command = new SqlCommand("select CAST(ServerProperty('Edition') AS nvarchar(128))", connection);
                    String text = (string)command.ExecuteScalar();
                    if (text.ToLower().Contains("sql azure"))
                    {
                        versionFull += " [AzureSQL]";
                    }

                    // ExecuteScalar returns null when no row matches, so a non-null result means
                    // msdb holds the rds_backup_database procedure, which is read as a sign of
                    // Amazon RDS.
                    string q = "SELECT 1 FROM msdb.sys.objects WHERE name = N'rds_backup_database' AND type = N'P'";
                    command = new SqlCommand(q, connection);
                    object o = command.ExecuteScalar();
                    if (o != null)
                    {
                        versionFull += " [AWS RDS]";
                    }

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets whatever label was built
                // before the failure, possibly null.
                PrxLog.WriteError("Error getting SQL server @@version");
                PrxLog.WriteException(ex);
            }

            return versionFull;
        }

        /// <summary>
        /// Gets PROXY's database connection string based on the database registry key.
        /// </summary>
        public static string GetDatabaseConnectionString()
        {
            // The whole registry read and build runs inside the lock, so the description fields
            // and the cached string are set together.
            lock (_synchronize)
            {
                if (_connectionString == null)
                {
                    // Opens the 64-bit registry view so that a 32-bit process reads the same key;
                    // OpenSubKey returns null for a missing key, and every later read guards
                    // against that with an if or "?.".
                    RegistryKey myRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                                                                        .OpenSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\Proxy Server Database", RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey);  // get database to connect
  
                    if (myRegistryKey != null)
                    {
                        // Only non-empty registry values replace the defaults; an empty string
                        // keeps the built-in instance or database name.
                        if (!string .IsNullOrEmpty ((string)myRegistryKey.GetValue("SQLInstance"))) { dbInstance = (string)myRegistryKey.GetValue("SQLInstance"); }
                        if (!string.IsNullOrEmpty((string)myRegistryKey.GetValue("SQLDatabase"))) { dbDatabase = (string)myRegistryKey.GetValue("SQLDatabase"); }
                    }

                    // When this value is absent, the code falls back to the older
                    // SQLAuthenticationType value and then to "0", so a missing key still produces
                    // a connection string.
                    string SQLServiceAuthenticationType = (string)myRegistryKey?.GetValue("SQLServiceAuthenticationType",null);
                    if (string.IsNullOrEmpty(SQLServiceAuthenticationType))
                    {
                        PrxLog.WriteInfo("GetDatabaseConnectionString: SQLServiceAuthenticationType missing from registry");
                        // ERRR3 backwards compatible, if earlier version
                        SQLServiceAuthenticationType = (string)myRegistryKey?.GetValue("SQLAuthenticationType", null);

                        if (string.IsNullOrEmpty(SQLServiceAuthenticationType))
                        {
                            PrxLog.WriteInfo("GetDatabaseConnectionString: SQLAuthenticationType missing from registry");
                            SQLServiceAuthenticationType = "0";// assume "windows as service" authentication
                        }
                    }

                    int SQLServiceAuthenticationInt = 0;

                    SqlAuthenticationType SqlAuthentication = SqlAuthenticationType.WindowsIntegrated;

                    PrxLog.WriteInfo("GetDatabaseConnectionString: TryParse({0}) to get authentication type", SQLServiceAuthenticationType);

                    // Text that does not parse as an integer leaves WindowsIntegrated in place; an
                    // integer that matches no case below falls to the default branch, which also
                    // uses integrated security.
                    if (int.TryParse(SQLServiceAuthenticationType, out SQLServiceAuthenticationInt))
                    {
                        SqlAuthentication = (SqlAuthenticationType)SQLServiceAuthenticationInt;

                        PrxLog.WriteInfo("GetDatabaseConnectionString: SqlAuthentication = {1} ({0})", SQLServiceAuthenticationType, SqlAuthentication);
                    }


                    string SQLServiceUsername = (string)myRegistryKey?.GetValue("SQLServiceUsername");
                    string SQLServicePassword = (string)myRegistryKey?.GetValue("SQLServicePassword"); //encrypted
              
                    // Decrypt returns empty for empty input, strips a leading "!" from plain text,
                    // DPAPI-decrypts the base64 text after a leading "#", and returns empty for
                    // anything else.
                    string dbSQLServicePassword = string.IsNullOrEmpty(SQLServicePassword) ? string.Empty : ProxyProtection.ProxyProtectMachineData.Decrypt(SQLServicePassword);

                    string SqlAccount = ""; 

                    // Only the two explicit-credential cases put the user name and password into
                    // the string; both Windows cases and the default use Integrated Security.
                    switch (SqlAuthentication)
                    {
                        case SqlAuthenticationType.WindowsIntegrated:
                        default:
                            // Windows account as service account
                            SqlAccount = string.Format(@"Integrated Security=true");
                            dbAuthentication = string.Format(@"Windows Authentication as Service account");
                            break;

                        case SqlAuthenticationType.WindowsExplicitCredentials:
                            SqlAccount = string.Format(@"Integrated Security=true");
                            dbAuthentication = string.Format(@"Windows Authentication as Service account");
                            break;

                        // The password goes through SqlConnectionStringBuilder, so its Password
                        // fragment comes out quoted and escaped when it holds characters such as
                        // ";".
                        case SqlAuthenticationType.SqlAccountExplicitCredentials:
                            // Connecting to SQL Server using SQL authentication
                            SqlAccount = string.Format(@"Authentication=Sql Password;User ID={0};{1}", SQLServiceUsername, new SqlConnectionStringBuilder { Password = dbSQLServicePassword }.ConnectionString);
                            dbAuthentication = string.Format(@"SQL Account Authentication as account = {0}", SQLServiceUsername);
                            break;

                        case SqlAuthenticationType.AzureADExplicitCredentials:
                            {
                                // Same pattern as SQL authentication, but using Active Directory
                                // Password authentication.
                                SqlAccount = string.Format(@"Authentication=Active Directory Password;User ID={0};{1}", SQLServiceUsername, new SqlConnectionStringBuilder { Password = dbSQLServicePassword }.ConnectionString);
                                dbAuthentication = string.Format(@"AzureAD Authentication as account = {0}", SQLServiceUsername);
                            }
                            break;
                    }

                    // Example with no registry key and integrated security:
                    // Server=.\SQLExpress;Database=RemoteControlGatewayDb;Integrated
                    // Security=true;Encrypt=yes;… followed by the fixed options.
                    _connectionString = string.Format(@"Server={0};Database={1};{2};Encrypt=yes;TrustServerCertificate=yes;MultipleActiveResultSets=false;Application Name=WebConsole",
                                dbInstance, dbDatabase, SqlAccount);
                }
            }
            return _connectionString;
        }
    }
}
