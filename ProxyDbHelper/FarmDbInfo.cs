using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace ProxyDbHelper
{
    /// <summary>
    /// The farm database: configuration items, identity manager and gateway settings, gateway
    /// protocols and certificate, and the components installed in the farm. The connection opens
    /// on the first call and stays open until Close.
    /// </summary>
    public class FarmDbInfo
    {
        private readonly SqlConnection connection;

        public FarmDbInfo(PrxDbConnectionInfo DbConnectionInfo)
        {
            connection = new SqlConnection(DbConnectionInfo.ConnectionString);
        }

        public void Close()
        {
            connection.Close();
        }

        private SqlCommand Command(string sql, params (string name, object value)[] parameters)
        {
            if (connection.State != ConnectionState.Open)
            {
                Util.Open(connection);
            }
            SqlCommand command = new SqlCommand(sql, connection);
            foreach (var p in parameters)
            {
                command.Parameters.AddWithValue(p.name, p.value ?? DBNull.Value);
            }
            return command;
        }

        private string GetSetting(string table, string nameColumn, string valueColumn, string name)
        {
            object value = Command(string.Format("SELECT {0} FROM {1} WHERE {2} = @name", valueColumn, table, nameColumn), ("@name", name)).ExecuteScalar();
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        private void SetSetting(string table, string nameColumn, string valueColumn, string name, string value)
        {
            Command(string.Format("UPDATE {1} SET {2} = @value WHERE {0} = @name; IF @@ROWCOUNT = 0 INSERT INTO {1} ({0}, {2}) VALUES (@name, @value)", nameColumn, table, valueColumn),
                ("@name", name), ("@value", value)).ExecuteNonQuery();
        }

        /// <summary>
        /// A PrxConfiguration value; "" when there is none.
        /// </summary>
        public string GetConfigItem(string Key) { return GetSetting("PrxConfiguration", "ConfigKey", "ConfigValue", Key); }
        public void SetConfigItem(string Key, string Value) { SetSetting("PrxConfiguration", "ConfigKey", "ConfigValue", Key, Value); }
        public string GetPIMSetting(string Name) { return GetSetting("PrxPIMSetting", "SettingName", "SettingValue", Name); }
        public void SetPIMSetting(string Name, string Value) { SetSetting("PrxPIMSetting", "SettingName", "SettingValue", Name, Value); }
        public string GetGatewaySetting(string Name) { return GetSetting("PrxGatewaySetting", "SettingName", "SettingValue", Name); }
        public void SetGatewaySetting(string Name, string Value) { SetSetting("PrxGatewaySetting", "SettingName", "SettingValue", Name, Value); }

        /// <summary>
        /// The SchemaVersion item; 0 when it is missing.
        /// </summary>
        public int GetSchemaVersion()
        {
            int.TryParse(GetConfigItem("SchemaVersion"), out int version);
            return version;
        }

        /// <summary>
        /// The schema version the component's installers must expect, kept as the item
        /// "&lt;Component&gt;CompatibleSchemaVersion", e.g. GatewayCompatibleSchemaVersion.
        /// </summary>
        public int GetComponentCompatibleVersion(ComponentType Component)
        {
            string key = Component + "CompatibleSchemaVersion";
            string value = GetConfigItem(key);
            if (!int.TryParse(value, out int version))
            {
                throw new Exception(string.Format("The farm database has no valid {0} ('{1}')", key, value));
            }
            return version;
        }

        /// <summary>
        /// Records where on-demand applications are reached, and the custom URL for them.
        /// </summary>
        public void SetOnDemandAccessMode(OnDemandApplicationAccessType AccessType, string CustomURL)
        {
            SetConfigItem("OnDemandAccessMode", ((int)AccessType).ToString());
            SetConfigItem("OnDemandCustomURL", CustomURL ?? "");
        }

        /// <summary>
        /// The components of one type, or of every type for -1.
        /// </summary>
        public List<PrxComponent> GetComponentTable(int ComponentType)
        {
            List<PrxComponent> result = new List<PrxComponent>();
            using (SqlDataReader reader = Command("SELECT ComponentId, ComponentType, ServerName, RunAs, ComponentVersion, InstallDate, InstalledBy, PIMAPIKey FROM PrxComponent WHERE @type = -1 OR ComponentType = @type ORDER BY ComponentType",
                ("@type", ComponentType)).ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new PrxComponent
                    {
                        WorkstationId = reader.GetGuid(0),
                        ComponentType = reader.GetInt32(1),
                        ServerName = reader[2] as string,
                        RunAs = reader[3] as string,
                        Version = reader[4] as string,
                        InstalledDate = reader.IsDBNull(5) ? DateTime.MinValue : reader.GetDateTime(5),
                        InstalledBy = reader[6] as string,
                        PIMAPIKey = reader[7] as string,
                    });
                }
            }
            return result;
        }

        public List<PrxComponent> GetComponentTable(PrxComponentType ComponentType)
        {
            return GetComponentTable((int)ComponentType);
        }

        /// <summary>
        /// Adds the component's row or updates the one of the same machine and type.
        /// </summary>
        public void SetComponentTable(PrxComponent Component)
        {
            Command("UPDATE PrxComponent SET ServerName = @server, RunAs = @runAs, ComponentVersion = @version, InstallDate = @date, InstalledBy = @by, PIMAPIKey = @key WHERE ComponentId = @id AND ComponentType = @type; " +
                "IF @@ROWCOUNT = 0 INSERT INTO PrxComponent (ComponentId, ComponentType, ServerName, RunAs, ComponentVersion, InstallDate, InstalledBy, PIMAPIKey) VALUES (@id, @type, @server, @runAs, @version, @date, @by, @key)",
                ("@id", Component.WorkstationId), ("@type", Component.ComponentType), ("@server", Component.ServerName), ("@runAs", Component.RunAs),
                ("@version", Component.Version), ("@date", Component.InstalledDate), ("@by", Component.InstalledBy), ("@key", Component.PIMAPIKey)).ExecuteNonQuery();
        }

        public void DeleteComponent(Guid WorkstationId, int ComponentType)
        {
            Command("DELETE FROM PrxComponent WHERE ComponentId = @id AND ComponentType = @type", ("@id", WorkstationId), ("@type", ComponentType)).ExecuteNonQuery();
        }

        /// <summary>
        /// Keeps the gateway's one certificate: its encoding, name, thumbprint and validity.
        /// </summary>
        public void SetGatewayCertificate(byte[] RawData, int EncodingType, string CommonName, byte[] Thumbprint, DateTime NotBefore, DateTime NotAfter)
        {
            Command("DELETE FROM PrxGatewayCertificate; INSERT INTO PrxGatewayCertificate (Certificate, EncodingType, CertificateName, Thumbprint, CertNotBefore, CertNotAfter) VALUES (@raw, @encoding, @name, @thumbprint, @notBefore, @notAfter)",
                ("@raw", RawData), ("@encoding", EncodingType), ("@name", CommonName), ("@thumbprint", Thumbprint), ("@notBefore", NotBefore), ("@notAfter", NotAfter)).ExecuteNonQuery();
        }

        /// <summary>
        /// Throws when the gateway has no certificate. The thumbprint comes as lowercase hex.
        /// </summary>
        public void GetGatewayCertificate(out string CertificateID, out string Thumbprint, out DateTime NotBefore, out DateTime ExpirationDate, out string EncodingType, out string CommonName)
        {
            using (SqlDataReader reader = Command("SELECT TOP 1 CertificateId, Thumbprint, CertNotBefore, CertNotAfter, EncodingType, CertificateName FROM PrxGatewayCertificate").ExecuteReader())
            {
                if (!reader.Read())
                {
                    throw new Exception("The farm database holds no gateway certificate");
                }
                CertificateID = reader[0].ToString();
                Thumbprint = BitConverter.ToString((byte[])reader[1]).Replace("-", "").ToLowerInvariant();
                NotBefore = reader.GetDateTime(2);
                ExpirationDate = reader.GetDateTime(3);
                EncodingType = reader[4].ToString();
                CommonName = reader[5] as string;
            }
        }

        public void SetGatewayProtocolPort(string ProtocolName, long Port)
        {
            Command("UPDATE PrxGatewayProtSetting SET Port = @port WHERE ProtocolName = @name", ("@port", Port), ("@name", ProtocolName)).ExecuteNonQuery();
        }

        public void EnableGatewayProtocol(string ProtocolName, bool Enable)
        {
            Command("UPDATE PrxGatewayProtSetting SET IsEnabled = @enabled WHERE ProtocolName = @name", ("@enabled", Enable), ("@name", ProtocolName)).ExecuteNonQuery();
        }

        public List<(string protocol, bool enabled, ushort port)> GetAllGatewayProtocolSettings()
        {
            var result = new List<(string protocol, bool enabled, ushort port)>();
            using (SqlDataReader reader = Command("SELECT ProtocolName, IsEnabled, Port FROM PrxGatewayProtSetting ORDER BY ProtocolName").ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add((reader.GetString(0), Convert.ToBoolean(reader[1]), Convert.ToUInt16(reader[2])));
                }
            }
            return result;
        }

        /// <summary>
        /// Throws when the protocol has no row.
        /// </summary>
        public void GetGatewayProtocolSetting(string ProtocolName, out bool Enabled, out ushort Port, out int ServerAccessMode, out int ServerAccessModeHost, out string ServerRestrictions, out string ServerRestrictionsHost)
        {
            using (SqlDataReader reader = Command("SELECT TOP 1 IsEnabled, Port, ServerAccessMode, ServerAccessModeHost, ServerRestrictions, ServerRestrictionsHost FROM PrxGatewayProtSetting WHERE ProtocolName = @name",
                ("@name", ProtocolName)).ExecuteReader())
            {
                if (!reader.Read())
                {
                    throw new Exception(string.Format("The farm database has no gateway protocol '{0}'", ProtocolName));
                }
                Enabled = Convert.ToBoolean(reader[0]);
                Port = Convert.ToUInt16(reader[1]);
                ServerAccessMode = Convert.ToInt32(reader[2]);
                ServerAccessModeHost = Convert.ToInt32(reader[3]);
                ServerRestrictions = reader[4] as string;
                ServerRestrictionsHost = reader[5] as string;
            }
        }

        /// <summary>
        /// Runs the caller's statement; a timeout of 0 waits as long as it takes.
        /// </summary>
        public int ExecuteNonQueryWithTimeout(int TimeoutSeconds, string Sql)
        {
            SqlCommand command = Command(Sql);
            command.CommandTimeout = TimeoutSeconds;
            return command.ExecuteNonQuery();
        }
    }
}
