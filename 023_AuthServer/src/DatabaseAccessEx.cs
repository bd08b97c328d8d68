/*
 * Reads and writes the auth server's settings, user categories, gateway permissions, registered
 * application URIs and identity provider records in SQL Server. It extends DatabaseAccess and
 * relies on its connection string and the ReadMultiSetting and ReadSingleColumn row readers. Each
 * public method opens its own SqlConnection inside a using block, runs one stored procedure or
 * text query (or reuses one command across a collection), and closes it, so no connection state
 * carries over between calls. Query results come back as rows of name/value pairs, which the
 * methods search by column name and parse into typed values. Most methods first log the connection
 * string with its password removed.
 */
using Microsoft.Data.SqlClient;
using Proxy;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WebApp.Infrastructure;

namespace AuthServer
{
    public class DatabaseAccessEx : DatabaseAccess
    {
        private static readonly DatabaseAccessEx theDatabase = new DatabaseAccessEx();

        /// <summary>
        /// Parses the connection string and drops the Password key so the result can be written to
        /// the log; every other key, such as the user id, is kept.
        /// </summary>
        private string GetLoggableConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetDatabaseConnectionString());
            builder.Remove("Password");
            return builder.ConnectionString;
        }

        /// <summary>
        /// Writes one named setting through PrxUpdatePIMSetting, with parameter types inferred from
        /// the string values; whether a missing setting is inserted is up to the procedure.
        /// </summary>
        public void UpdateOnePIMSetting(string settingName, string settingValue)
        {
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                SqlCommand command = new SqlCommand("PrxUpdatePIMSetting");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("SettingName", settingName));
                command.Parameters.Add(new SqlParameter("SettingValue", settingValue));
                // The explicit Close is for the normal path; if ExecuteNonQuery throws, disposing
                // the using block still releases the connection.
                command.Connection.Open();
                command.ExecuteNonQuery();
                command.Connection.Close();
            }
        }

        public void DeleteOnePIMSetting(string settingName)
        {
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                SqlCommand command = new SqlCommand("PrxDeletePIMSetting");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("SettingName", settingName));

                command.Connection.Open();
                command.ExecuteNonQuery();
                command.Connection.Close();
            }
        }

        /// <summary>
        /// Batch form of UpdateOnePIMSetting: one connection and one command serve every pair, and
        /// only the parameter values change per iteration. There is no transaction, so an exception
        /// partway leaves earlier pairs written. An empty collection just opens and closes the
        /// connection.
        /// </summary>
        public void UpdatePIMSettings(ProxyNameValuePairCollection collection)
        {
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                SqlCommand command = new SqlCommand("PrxUpdatePIMSetting");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                // Declared without a size, so each value's length sets the size sent on that
                // execution.
                command.Parameters.Add(new SqlParameter("SettingName", SqlDbType.NVarChar));
                command.Parameters.Add(new SqlParameter("SettingValue", SqlDbType.NVarChar));
                command.Connection.Open();
                foreach (ProxyNameValuePair pair in collection)
                {
                    // Parameters are addressed by position, so these indexes must follow the Add
                    // order above.
                    command.Parameters[0].Value = pair.Name;
                    command.Parameters[1].Value = pair.Value;
                    command.ExecuteNonQuery();
                }
                command.Connection.Close();
            }
        }

        /// <summary>
        /// Asks PrxGetUserCategory to classify an account from its id, name, groups, email, display
        /// name and authority, and returns the category plus a token id from the first result row.
        /// With no rows or missing columns the results stay None and -1. A TokenId that is not an
        /// integer leaves tokenId at 0, because int.TryParse writes 0 when it fails.
        /// </summary>
        public ProxyUserCategory GetUserCategory
        (string accountId
            , string accountName
            , string emailAddress
            , string friendlyName
            , string groupsList
            , string authority
            , out int tokenId
        )
        {
            ProxyUserCategory userCategory = ProxyUserCategory.None;
            tokenId = -1;

            LogManager.PrxLog.WriteInfo("GetUserCategory: Accessing database via '{0}'", GetLoggableConnectionString());
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                ProxyRowCollection collection = new ProxyRowCollection();

                SqlCommand command = new SqlCommand("PrxGetUserCategory");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("AccountName", SqlDbType.NVarChar, 255));
                command.Parameters.Add(new SqlParameter("AccountId", SqlDbType.NVarChar, 128));
                // Size -1 maps to nvarchar(max), so the group list has no length cap, unlike the
                // fixed sizes of the other parameters.
                command.Parameters.Add(new SqlParameter("SecurityGroupIdList", SqlDbType.NVarChar, -1));
                command.Parameters.Add(new SqlParameter("EmailAddress", SqlDbType.NVarChar, 512));
                command.Parameters.Add(new SqlParameter("DisplayName", SqlDbType.NVarChar, 512));
                command.Parameters.Add(new SqlParameter("AccountAuthority", SqlDbType.NVarChar, 512));
                // Nulls become empty strings so that every parameter always carries a value to the
                // procedure.
                command.Parameters[0].Value = accountName ?? string.Empty;
                command.Parameters[1].Value = accountId ?? string.Empty;
                command.Parameters[2].Value = groupsList ?? string.Empty;
                command.Parameters[3].Value = emailAddress ?? string.Empty;
                command.Parameters[4].Value = friendlyName ?? string.Empty;
                command.Parameters[5].Value = authority ?? string.Empty;
                command.Connection.Open();
                // Collects the UserCategory and TokenId columns of the result into collection,
                // which is read only after the connection is closed.
                ReadMultiSetting(command, new string[] { "UserCategory", "TokenId" }, ref collection);
                command.Connection.Close();
                // Only the first row counts and any further rows are ignored; column names are
                // matched with a case-sensitive Equals.
                if (collection.Count > 0) {
                    var firstrow = collection.First();
                    var userCategorySetting = firstrow.Properties.Where(
                        p => p.Name.Equals("UserCategory")).FirstOrDefault();
                    if (userCategorySetting != null)
                    {
                        // Enum.TryParse accepts either a member name or its numeric text, e.g.
                        // "AdminUser" or the matching number.
                        Enum.TryParse(userCategorySetting.Value, out userCategory);
                    }
                    var tokenIdSetting = firstrow.Properties.Where(
                        p => p.Name.Equals("TokenId")).FirstOrDefault();
                    if(tokenIdSetting != null)
                    {
                        int.TryParse(tokenIdSetting.Value, out tokenId);
                    }
                }
            }
            return userCategory;
        }

        /// <summary>
        /// Returns the maximum settings access level for a user. Only AdminUser and Trustee reach
        /// the database; every other category gets 0 without a query. Example: Trustee with tokenId
        /// 7 calls PrxGetGatewayPermission(7, Trustee's numeric value), and a SettingMaxAccess of
        /// "3" returns 3. No row or a non-numeric value gives 0.
        /// </summary>
        public int GetSettingsMaxAccess
        (ProxyUserCategory proxyUserCategory, int tokenId)
        {
            int gatewayRole = 0;
            switch (proxyUserCategory)
            {
                case ProxyUserCategory.AdminUser:
                case ProxyUserCategory.Trustee:
                   LogManager.PrxLog.WriteInfo("GetGatewaySettingMaxAccess: Accessing database via '{0}'", GetLoggableConnectionString());
                    using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
                    {
                        ProxyRowCollection collection = new ProxyRowCollection();

                        SqlCommand command = new SqlCommand("PrxGetGatewayPermission");
                        command.Connection = connection;
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Add(new SqlParameter("TokenId", SqlDbType.Int));
                        command.Parameters.Add(new SqlParameter("UserCategory", SqlDbType.Int));
                        command.Parameters[0].Value = tokenId;
                        // The category goes over as its underlying integer, so the enum's numeric
                        // values must match what the procedure expects.
                        command.Parameters[1].Value = (int)proxyUserCategory;
                        command.Connection.Open();
                        ReadMultiSetting(command, new string[] { "SettingMaxAccess" }, ref collection);
                        command.Connection.Close();
                        if (collection.Count > 0)
                        {
                            var firstrow = collection.First();
                            var gatewayRoleSetting = firstrow.Properties.Where(p => p.Name.Equals("SettingMaxAccess")).FirstOrDefault();

                            if (gatewayRoleSetting != null)
                            {
                                int.TryParse(gatewayRoleSetting.Value, out gatewayRole);
                            }
                        }
                    }
                    // Returning here ends the shared case, since C# case sections cannot fall
                    // through to the next label.
                    return gatewayRole;
            }
            // Reached for every category other than the two above, with gatewayRole still 0.
            return gatewayRole;
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them, so a second call adds the same URIs
        /// again. Each column is checked on its own, so a row with only a redirect URI adds to just
        /// the first list.
        /// </summary>
        public void GetRegisteredApplicationURIs(ref List<string> redirectURIs, ref List<string> postLogoutRedirectURIs)
        {
            LogManager.PrxLog.WriteInfo("GetRegisteredApplicationURIs: Accessing database via '{0}'", GetLoggableConnectionString());
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                ProxyRowCollection collection = new ProxyRowCollection();
                try
                {
                    // Plain text query with no filter, so every registered application row is
                    // read.
                    SqlCommand command = new SqlCommand("SELECT PIMRedirectURI, PIMPostLogoutRedirectURI FROM PrxPIMApplication");
                    command.Connection = connection;
                    command.CommandType = CommandType.Text;
                    command.Connection.Open();
                    ReadMultiSetting(command, new string[] { "PIMRedirectURI", "PIMPostLogoutRedirectURI" }, ref collection);
                    command.Connection.Close();
                    foreach (var row in collection)
                    {
                        // Add Redirect URI
                        ProxyNameValuePair setting = row.Properties.Where(p => p.Name.Equals("PIMRedirectURI")).FirstOrDefault();
                        // Null and empty values are skipped, so neither list receives blank
                        // entries.
                        if (setting != null && setting.Value != null && setting.Value.ToString().Length > 0)
                        {
                            redirectURIs.Add(setting.Value.ToString());
                        }
                        // Add Post Logout ReDirect URI
                        setting = row.Properties.Where(p => p.Name.Equals("PIMPostLogoutRedirectURI")).FirstOrDefault();
                        if (setting != null && setting.Value != null && setting.Value.ToString().Length > 0)
                        {
                            postLogoutRedirectURIs.Add(setting.Value.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A missing PrxPIMApplication table is ignored silently and any other error is
                    // only logged. Either way the method returns normally with whatever was added
                    // before the failure, so callers cannot tell a failure from an empty table.
                    if (!ex.Message.Contains("Invalid object name 'PrxPIMApplication'"))
                    {
                        LogManager.PrxLog.WriteError("GetRegisteredApplicationURIs caught exception:");
                        LogManager.PrxLog.WriteException(ex);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Passes an account id list to PrxFilterExistingAccountIdsAsString and returns the list
        /// the procedure writes to its output parameter. The list format is whatever the procedure
        /// parses; a null output comes back as an empty string.
        /// </summary>
        public string PrxFilterExistingAccountIds(string groupList)
        {
            LogManager.PrxLog.WriteInfo("PrxFilterExistingAccountIds: Accessing database via '{0}'", GetLoggableConnectionString());
            string filteredList = string.Empty;
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                SqlCommand sqlCommand = new SqlCommand("PrxFilterExistingAccountIdsAsString");
                sqlCommand.Connection = connection;
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add(new SqlParameter("InputAccountIdList", SqlDbType.NVarChar, -1));
                sqlCommand.Parameters[0].Value = groupList;
                // A variable-length output parameter needs an explicit size; -1 gives
                // nvarchar(max) so the returned list is not truncated.
                SqlParameter filteredListParam = sqlCommand.Parameters.Add("ValidatedAccountIdList", SqlDbType.NVarChar, -1);
                filteredListParam.Direction = ParameterDirection.Output;
                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();
                // Output values are only filled in once execution has finished, so this read must
                // follow ExecuteNonQuery.
                filteredList = filteredListParam.Value?.ToString() ?? string.Empty;
                sqlCommand.Connection.Close();
            }
            return filteredList;
        }

        /// <summary>
        /// Loads every PrxPIMProvider row as a ProviderModel. Name, Provider and Authorities are
        /// read without null checks, so a row missing one of those columns throws a
        /// NullReferenceException. Parameters, Type and Enabled fall back to null, None or 0.
        /// </summary>
        public List<AuthServer.CoreServices.ProviderModel> GetProvidersFromDatabase()
        {
            List<AuthServer.CoreServices.ProviderModel> configsource = new List<AuthServer.CoreServices.ProviderModel>();
            ProxyRowCollection collection = new ProxyRowCollection();
            LogManager.PrxLog.WriteInfo("GetGatewayConnectInfo: Accessing database via '{0}'", GetLoggableConnectionString());
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                SqlCommand command = new SqlCommand("SELECT [Name],[Provider],[Authorities],[Type],[Enabled],[Parameters] FROM [PrxPIMProvider]");
                command.Connection = connection;
                command.CommandType = CommandType.Text;
                command.Connection.Open();
                ReadMultiSetting(command, new string[] {"Name", "Provider","Authorities", "Type", "Enabled", "Parameters" }, ref collection);
                command.Connection.Close();
                foreach (var row in collection)
                {
                    if (collection.Count > 0)
                    {
                        string name = row.Properties.Where(p => p.Name.Equals("Name")).FirstOrDefault().Value;
                        string provider = row.Properties.Where(p => p.Name.Equals("Provider")).FirstOrDefault().Value;
                        string authorities = row.Properties.Where(p => p.Name.Equals("Authorities")).FirstOrDefault().Value;
                        string providerc = row.Properties.Where(p => p.Name.Equals("Parameters"))?.FirstOrDefault()?.Value;
                        string strempty = row.Properties.Where(p => p.Name.Equals("Type"))?.FirstOrDefault()?.Value;
                        long lngEmpty = 0;
                        AuthServer.CoreServices.ProviderType providertype = AuthServer.CoreServices.ProviderType.None;
                        // Only a positive integer is cast to ProviderType. Example: "2" gives
                        // (ProviderType)2, while "0", "-1", "x" or an empty value give None.
                        if (!string.IsNullOrEmpty(strempty) && long.TryParse(strempty, out lngEmpty) && lngEmpty > 0)
                        {
                            providertype = (AuthServer.CoreServices.ProviderType)lngEmpty;
                        }

                        strempty = row.Properties.Where(p => p.Name.Equals("Enabled"))?.FirstOrDefault()?.Value;
                        int iEnabled = 0;
                        // Any nonzero integer counts as enabled. Example: "-1" or "5" gives 1,
                        // while "0" or "true" gives 0, because long.TryParse rejects "true".
                        if (!string.IsNullOrEmpty(strempty) && long.TryParse(strempty, out lngEmpty) && lngEmpty != 0)
                        {
                            iEnabled = 1;
                        }

                        configsource.Add(new AuthServer.CoreServices.ProviderModel(name, provider, authorities, providertype, iEnabled, providerc));
                    }
                }
                command.Connection.Close();
            }
            LogManager.PrxLog.WriteInfo("GetProvidersFromDatabase returns {0} items", configsource.Count);
            return configsource;
        }

        /// <summary>
        /// Makes PrxPIMProvider match the given list: it reads the stored names, upserts each
        /// provider through PrxUpdatePIMProvider, then deletes stored names the list did not
        /// contain. Example: stored A, B, C and list A, D write A and D, then delete B and C. An
        /// empty list deletes every row. Nothing runs in a transaction, so a failure partway leaves
        /// the table partly updated.
        /// </summary>
        public void WriteProvidersToDatabase(List<AuthServer.CoreServices.ProviderModel> collection)
        {
            LogManager.PrxLog.WriteInfo("GetGatewayConnectInfo: Accessing database via '{0}'", GetLoggableConnectionString());
            using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
            {
                // Opened once up front because the name read, the upserts and the deletes all
                // share this connection.
                connection.Open();
                List<string> obsoleteInstanceNames = new List<string>();
                
                SqlCommand getnamecommand = new SqlCommand("SELECT [Name] FROM [PrxPIMProvider]");
                getnamecommand.Connection = connection;
                getnamecommand.CommandType = CommandType.Text;
                // Starts as every stored name; each name written below is removed, and whatever is
                // left gets deleted.
                ReadSingleColumn(getnamecommand, "Name", ref obsoleteInstanceNames);
               
                SqlCommand sqlCommand = new SqlCommand("PrxUpdatePIMProvider");
                sqlCommand.Connection = connection;
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add(new SqlParameter("Name", SqlDbType.NVarChar));
                sqlCommand.Parameters.Add(new SqlParameter("Provider", SqlDbType.NVarChar));
                sqlCommand.Parameters.Add(new SqlParameter("Authorities", SqlDbType.NVarChar));
                sqlCommand.Parameters.Add(new SqlParameter("Type", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("Enabled", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("Parameters", SqlDbType.NVarChar));

                foreach (AuthServer.CoreServices.ProviderModel p in collection)
                {
                    sqlCommand.Parameters[0].Value = p.InstanceName;
                    sqlCommand.Parameters[1].Value = p.ProviderId;
                    sqlCommand.Parameters[2].Value = p.Authorities;
                    sqlCommand.Parameters[3].Value = (int)p.Type;
                    sqlCommand.Parameters[4].Value = p.Enabled;
                    // A null Parameters value becomes an empty string, while the other fields are
                    // sent exactly as the model holds them.
                    sqlCommand.Parameters[5].Value = p.Parameters ?? string.Empty;
                    int rows = sqlCommand.ExecuteNonQuery();
                    // Removed only after its write succeeds, so a provider whose write throws is
                    // never reached for deletion either, because the exception ends the method.
                    obsoleteInstanceNames.Remove(p.InstanceName);
                }
                
                foreach (string instancename in obsoleteInstanceNames)
                {
                    // A new parameterized command is built for each obsolete name, and [Name] is
                    // matched against that value.
                    SqlCommand deletecommand = new SqlCommand("DELETE FROM [PrxPIMProvider] where [Name]=@InstanceName");
                    deletecommand.Connection = connection;
                    deletecommand.CommandType = CommandType.Text;
                    deletecommand.Parameters.AddWithValue("@InstanceName", instancename);
                    int rows = deletecommand.ExecuteNonQuery();
                }

                // Logs the size of the supplied list, not the number of rows deleted or changed.
                LogManager.PrxLog.WriteInfo("WriteProvidersToDatabase completed {0} rows", collection.Count);
                connection.Close();
            }
            LogManager.PrxLog.WriteInfo("WriteProvidersToDatabase wrote {0} items", collection.Count);
        }
    }
}
