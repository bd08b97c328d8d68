using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Microsoft.Data.Sql;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace ProxyDbHelper
{
    /// <summary>
    /// SQL Server checks the installers make before they use an instance and database.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The oldest SQL Server the farm database runs on (SQL Server 2016).
        /// </summary>
        public static readonly Version MinimumSqlVersion = new Version(13, 0);

        /// <summary>
        /// Turns a user principal name (user@domain) into DOMAIN\user, asking the domain with the
        /// user's own password. Other names are returned as they are.
        /// </summary>
        public static string UserIdentity2SamAccountName(string UserIdentity, string UserPassword)
        {
            return UserIdentity.IndexOf('@') < 0 ? UserIdentity : Directory.SamAccountName(UserIdentity, UserPassword);
        }

        /// <summary>
        /// The SQL Server instances installed on this machine (".\NAME", "." for the default one),
        /// then, unless LocalOnly, those that answer on the network.
        /// </summary>
        public static List<string> FindAvailableSQLServers(bool LocalOnly)
        {
            List<string> result = new List<string>();
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
            {
                foreach (string name in key?.GetValueNames() ?? new string[0])
                {
                    result.Add(name == "MSSQLSERVER" ? "." : @".\" + name);
                }
            }
            if (!LocalOnly)
            {
                foreach (DataRow row in SqlDataSourceEnumerator.Instance.GetDataSources().Rows)
                {
                    string instance = row["InstanceName"] as string;
                    result.Add(row["ServerName"] + (string.IsNullOrEmpty(instance) ? "" : @"\" + instance));
                }
            }
            return result;
        }

        /// <summary>
        /// Throws ProxySqlLoginFailed when SQL Server refused the login; returns otherwise.
        /// </summary>
        public static void ProcessSqlException(SqlException e)
        {
            if (e.Number == 18456 || e.Number == 18452 || e.Number == 4060)
            {
                throw new ProxySqlLoginFailed(e.Message, e);
            }
        }

        internal static SqlConnection Open(string server, string database, SqlAuthenticationType authentication, string username, string password)
        {
            SqlConnection connection = new SqlConnection(PrxDbConnectionInfo.BuildConnectionString(server, database, authentication, username, password));
            Open(connection);
            return connection;
        }

        internal static void Open(SqlConnection connection)
        {
            try
            {
                connection.Open();
            }
            catch (SqlException e)
            {
                ProcessSqlException(e);
                throw;
            }
        }

        /// <summary>
        /// Logs in and reads the instance's version. Returns the exception to raise when the
        /// instance is older than MinimumSqlVersion, else null.
        /// </summary>
        public static SqlRequiresUpgradeException ValidateAcceptableSQLInstanceNoSMO(string SqlServerAndInstance, string Database, SqlAuthenticationType Authentication, string Username, string Password, ref Version SqlVersion, ref string SqlDescription)
        {
            using (SqlConnection connection = Open(SqlServerAndInstance, Database, Authentication, Username, Password))
            using (SqlDataReader reader = new SqlCommand("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)), @@VERSION", connection).ExecuteReader())
            {
                reader.Read();
                SqlVersion = new Version(reader.GetString(0));
                SqlDescription = reader.GetString(1).Split('\n')[0].Trim();
            }
            if (SqlVersion < MinimumSqlVersion)
            {
                return new SqlRequiresUpgradeException(SqlVersion.Major, string.Format("SQL Server {0} at '{1}' is older than the oldest supported version {2}.", SqlVersion, SqlServerAndInstance, MinimumSqlVersion));
            }
            return null;
        }

        /// <summary>
        /// True when the database does not exist yet or holds no tables of its own. The
        /// instance's version check goes to UpgradeException.
        /// </summary>
        public static bool ValidateEmptyDatabaseNoSMO(string SqlServerAndInstance, string Database, SqlAuthenticationType Authentication, string Username, string Password, ref Version SqlVersion, ref string SqlDescription, ref SqlRequiresUpgradeException UpgradeException)
        {
            UpgradeException = ValidateAcceptableSQLInstanceNoSMO(SqlServerAndInstance, "master", Authentication, Username, Password, ref SqlVersion, ref SqlDescription);
            using (SqlConnection connection = Open(SqlServerAndInstance, "master", Authentication, Username, Password))
            {
                SqlCommand command = new SqlCommand("DECLARE @sql nvarchar(max) = N'SELECT COUNT(*) FROM ' + QUOTENAME(@db) + N'.sys.tables WHERE is_ms_shipped = 0'; " +
                    "IF DB_ID(@db) IS NULL SELECT 0 ELSE EXEC sp_executesql @sql", connection);
                command.Parameters.AddWithValue("@db", Database);
                return Convert.ToInt32(command.ExecuteScalar()) == 0;
            }
        }

        /// <summary>
        /// A database name SQL Server takes without quoting: a letter, _, @ or # first, then
        /// letters, digits, @, $, # or _, at most 123 characters.
        /// </summary>
        public static bool ValidateDatabaseName(string Database, bool ThrowOnError)
        {
            bool valid = Regex.IsMatch(Database ?? "", @"^[\p{L}_@#][\p{L}\p{Nd}@$#_]{0,122}$");
            if (!valid && ThrowOnError)
            {
                throw new Exception(string.Format("'{0}' is not a valid database name", Database));
            }
            return valid;
        }

        /// <summary>
        /// Logs in to the instance (the connection is handed back for the caller to dispose) and
        /// tells whether the login holds the server role.
        /// </summary>
        public static bool ValidateUserHasDatabaseRole(ref SqlConnection Connection, string Role, string SqlServerAndInstance, SqlAuthenticationType Authentication, string Username, string Password)
        {
            Connection = new SqlConnection(PrxDbConnectionInfo.BuildConnectionString(SqlServerAndInstance, "master", Authentication, Username, Password));
            Open(Connection);
            SqlCommand command = new SqlCommand("SELECT ISNULL(IS_SRVROLEMEMBER(@role), 0)", Connection);
            command.Parameters.AddWithValue("@role", Role);
            return Convert.ToInt32(command.ExecuteScalar()) == 1;
        }
    }

    /// <summary>
    /// Kept apart from Util so that the directory services assembly is loaded only for a user
    /// principal name.
    /// </summary>
    internal static class Directory
    {
        internal static string SamAccountName(string UserIdentity, string UserPassword)
        {
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain, UserIdentity.Substring(UserIdentity.IndexOf('@') + 1), UserIdentity, UserPassword))
            using (UserPrincipal user = UserPrincipal.FindByIdentity(context, IdentityType.UserPrincipalName, UserIdentity))
            {
                if (user == null)
                {
                    throw new Exception(string.Format("User '{0}' was not found in its domain", UserIdentity));
                }
                return user.Sid.Translate(typeof(NTAccount)).Value;
            }
        }
    }
}
