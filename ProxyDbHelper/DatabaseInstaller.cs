using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using static Proxy.Log.LogManager;

namespace ProxyDbHelper
{
    /// <summary>
    /// Runs one setup step on the farm database. Grant gives a Windows account (the parameter
    /// "samusername", DOMAIN\user, else "username") a login, a user in the farm database and the
    /// rights to read, write and run its procedures.
    /// </summary>
    public class DatabaseInstaller
    {
        public enum Mode
        {
            Grant,
        }

        private const string GrantSql =
            "DECLARE @q nvarchar(300) = QUOTENAME(@login); " +
            "IF SUSER_ID(@login) IS NULL EXEC(N'CREATE LOGIN ' + @q + N' FROM WINDOWS'); " +
            "IF USER_ID(@login) IS NULL EXEC(N'CREATE USER ' + @q + N' FOR LOGIN ' + @q); " +
            "EXEC(N'ALTER ROLE db_datareader ADD MEMBER ' + @q); " +
            "EXEC(N'ALTER ROLE db_datawriter ADD MEMBER ' + @q); " +
            "EXEC(N'GRANT EXECUTE TO ' + @q);";

        private readonly Mode mode;
        private readonly PrxDbConnectionInfo connectionInfo;
        private readonly bool logStatements;
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public DatabaseInstaller(Mode InstallMode, PrxDbConnectionInfo ConnectionInfo, bool LogStatements)
        {
            mode = InstallMode;
            connectionInfo = ConnectionInfo;
            logStatements = LogStatements;
        }

        public void SetParameter(string Name, string Value)
        {
            parameters[Name] = Value;
        }

        public void Run()
        {
            string login = parameters.TryGetValue("samusername", out string sam) && !string.IsNullOrEmpty(sam) ? sam : parameters["username"];
            PrxLog.WriteInfo("DatabaseInstaller {0}: login '{1}' on {2} {3}", mode, login, connectionInfo.DbInstanceName, connectionInfo.DbName);
            if (logStatements)
            {
                PrxLog.WriteInfo("DatabaseInstaller {0}: {1}", mode, GrantSql);
            }
            using (SqlConnection connection = new SqlConnection(connectionInfo.ConnectionString))
            {
                Util.Open(connection);
                SqlCommand command = new SqlCommand(GrantSql, connection);
                command.Parameters.AddWithValue("@login", login);
                command.ExecuteNonQuery();
            }
        }
    }
}
