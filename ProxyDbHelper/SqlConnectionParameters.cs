using System;

namespace ProxyDbHelper
{
    /// <summary>
    /// A SQL Server instance, database and login as the installer collects them.
    /// </summary>
    public class SqlConnectionParameters
    {
        public string SqlServerAndInstance;
        public string SqlDatabaseName;
        public SqlAuthenticationType authType;
        public string authUsername;
        public string authPassword;
        public SqlCredentialsValidation authValidation;

        public SqlConnectionParameters()
        {
        }

        public SqlConnectionParameters(string SqlServerAndInstance, string SqlDatabaseName)
        {
            this.SqlServerAndInstance = SqlServerAndInstance;
            this.SqlDatabaseName = SqlDatabaseName;
        }

        /// <summary>
        /// Writes this machine, under any of its names, as "."; "(local)\SQLEXPRESS" becomes
        /// ".\SQLEXPRESS". Other servers are kept as given.
        /// </summary>
        public static string NormalizeSqlServerAndInstanceName(string SqlServerAndInstance)
        {
            string name = (SqlServerAndInstance ?? "").Trim();
            int slash = name.IndexOf('\\');
            string server = slash < 0 ? name : name.Substring(0, slash);
            string instance = slash < 0 ? "" : name.Substring(slash);
            if (server == "" || server == "." || server == "127.0.0.1"
                || string.Equals(server, "(local)", StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                server = ".";
            }
            return server + instance;
        }
    }
}
