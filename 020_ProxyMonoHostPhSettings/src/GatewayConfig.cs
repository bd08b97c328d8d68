using System;
using System.Collections;
using System.Collections.Generic;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxCom;

namespace Proxy.Mono.Host.PhSettings
{
    /// <summary>
    /// Values of GatewayConfig.LastStatus besides HRESULTs.
    /// </summary>
    public static class GatewayStatus
    {
        public const int Success = 0;
        public const int Unused = 1;
    }

    /// <summary>
    /// A gateway that the host reports its status to and takes connections through: its station
    /// specifier (address), protocol and port, with the settings context it belongs to ("" or
    /// "Root" for the machine's own). The Last... and Is... members are the state of the host's
    /// connection to it, kept while the host runs.
    /// </summary>
    public class GatewayConfig
    {
        public string Key { get; set; } = Guid.NewGuid().ToString("B");
        public string Name { get; set; } = "";
        public string Address { get; set; } = "";
        public string StationSpecifier { get; set; } = "";
        public string Protocol { get; set; } = "";

        /// <summary>
        /// The protocol as the settings JSON writes it.
        /// </summary>
        public string ProtocolForSerialization
        {
            get { return Protocol; }
            set { Protocol = value; }
        }

        public int Port { get; set; }
        public int ControlMode { get; set; }
        public int SecurityModel { get; set; }
        public int StatusReportingProtocol { get; set; }
        public string SettingsContext { get; set; } = "";
        public string GatewayGUID { get; set; } = "";
        public ProxyCertError CertError { get; set; }
        public int LastStatus { get; set; } = GatewayStatus.Unused;
        public DateTime LastUpdate { get; set; }
        public DateTime LastConnect { get; set; }
        public bool IsConnectionActive { get; set; }
        public bool IsControlConnection { get; set; }
        public int Ordinal { get; set; }

        public JsonObject Serialize(bool withState = false)
        {
            var jo = new JsonObject();
            JsonObjectHelper.SetJsonString(jo, "key", Key);
            JsonObjectHelper.SetJsonString(jo, "name", Name);
            JsonObjectHelper.SetJsonString(jo, "stationSpecifier", StationSpecifier);
            JsonObjectHelper.SetJsonString(jo, "protocol", ProtocolForSerialization);
            JsonObjectHelper.SetJsonInt(jo, "port", Port);
            JsonObjectHelper.SetJsonInt(jo, "controlMode", ControlMode);
            JsonObjectHelper.SetJsonInt(jo, "securityModel", SecurityModel);
            JsonObjectHelper.SetJsonInt(jo, "statusReportingProtocol", StatusReportingProtocol);
            JsonObjectHelper.SetJsonString(jo, "settingsContext", SettingsContext);
            JsonObjectHelper.SetJsonString(jo, "gatewayGUID", GatewayGUID);
            if (CertError != null)
                jo["certError"] = PrxCertErrorJson.SerializeProxyCertError(CertError);
            if (withState)
            {
                JsonObjectHelper.SetJsonString(jo, "address", Address);
                JsonObjectHelper.SetJsonInt(jo, "lastStatus", LastStatus);
                JsonObjectHelper.SetJsonString(jo, "lastUpdate", LastUpdate.ToString("o"));
                JsonObjectHelper.SetJsonString(jo, "lastConnect", LastConnect.ToString("o"));
                JsonObjectHelper.SetJsonBool(jo, "isConnectionActive", IsConnectionActive);
                JsonObjectHelper.SetJsonBool(jo, "isControlConnection", IsControlConnection);
            }
            return jo;
        }

        public static GatewayConfig Deserialize(JsonObject jo, bool withState = false)
        {
            var g = new GatewayConfig();
            g.Key = JsonObjectHelper.GetJsonString(jo, "key", g.Key);
            g.Name = JsonObjectHelper.GetJsonString(jo, "name", "");
            g.StationSpecifier = JsonObjectHelper.GetJsonString(jo, "stationSpecifier", "");
            g.ProtocolForSerialization = JsonObjectHelper.GetJsonString(jo, "protocol", "");
            g.Port = JsonObjectHelper.GetJsonInt(jo, "port", 0);
            g.ControlMode = JsonObjectHelper.GetJsonInt(jo, "controlMode", 0);
            g.SecurityModel = JsonObjectHelper.GetJsonInt(jo, "securityModel", 0);
            g.StatusReportingProtocol = JsonObjectHelper.GetJsonInt(jo, "statusReportingProtocol", 0);
            g.SettingsContext = JsonObjectHelper.GetJsonString(jo, "settingsContext", "");
            g.GatewayGUID = JsonObjectHelper.GetJsonString(jo, "gatewayGUID", "");
            JsonValue ce;
            if (jo.TryGetValue("certError", out ce) && ce != null && ce.JsonType == JsonType.Object)
                g.CertError = PrxCertErrorJson.DeserializeProxyCertError((JsonObject)ce);
            if (withState)
            {
                DateTime t;
                g.Address = JsonObjectHelper.GetJsonString(jo, "address", "");
                g.LastStatus = JsonObjectHelper.GetJsonInt(jo, "lastStatus", g.LastStatus);
                if (DateTime.TryParse(JsonObjectHelper.GetJsonString(jo, "lastUpdate", ""), null, System.Globalization.DateTimeStyles.RoundtripKind, out t))
                    g.LastUpdate = t;
                if (DateTime.TryParse(JsonObjectHelper.GetJsonString(jo, "lastConnect", ""), null, System.Globalization.DateTimeStyles.RoundtripKind, out t))
                    g.LastConnect = t;
                g.IsConnectionActive = JsonObjectHelper.GetJsonBool(jo, "isConnectionActive", false);
                g.IsControlConnection = JsonObjectHelper.GetJsonBool(jo, "isControlConnection", false);
            }
            return g;
        }
    }

    /// <summary>
    /// The host's gateway configs in their order. Every change of the list raises SettingsChanged
    /// with SettingsID.GatewayConfigs, after the list's lock is released.
    /// </summary>
    public class GatewayConfigList : IEnumerable<GatewayConfig>
    {
        private readonly List<GatewayConfig> items = new List<GatewayConfig>();
        private PrxCriticalSection m_crit = new PrxCriticalSection();

        public event Settings.OnSettingsChanged SettingsChanged;

        public int Count
        {
            get { using (new SimpleLock(ref m_crit)) return items.Count; }
        }

        public GatewayConfig this[int index]
        {
            get { using (new SimpleLock(ref m_crit)) return items[index]; }
        }

        public GatewayConfig Find(Predicate<GatewayConfig> match)
        {
            using (new SimpleLock(ref m_crit))
                return items.Find(match);
        }

        public List<GatewayConfig> FindAll(Predicate<GatewayConfig> match)
        {
            using (new SimpleLock(ref m_crit))
                return items.FindAll(match);
        }

        public GatewayConfig ByKey(string key)
        {
            return Find(g => g.Key == key);
        }

        public GatewayConfig[] CopyToArray()
        {
            using (new SimpleLock(ref m_crit))
                return items.ToArray();
        }

        /// <summary>
        /// Inserts at the ordinal; -1, or an ordinal past the end, appends.
        /// </summary>
        public void Insert(int ordinal, GatewayConfig config)
        {
            Change(() => { items.Insert(ordinal < 0 || ordinal > items.Count ? items.Count : ordinal, config); return true; });
        }

        /// <summary>
        /// Returns 0 when the config was deleted, else 1.
        /// </summary>
        public int Delete(GatewayConfig config)
        {
            return Change(() => items.Remove(config)) ? 0 : 1;
        }

        public int Delete(string key)
        {
            GatewayConfig config = ByKey(key);
            return config == null ? 1 : Delete(config);
        }

        public void DeleteAll()
        {
            Change(() => { items.Clear(); return true; });
        }

        public void MoveUp(GatewayConfig config)
        {
            Move(config, -1);
        }

        public void MoveDown(GatewayConfig config)
        {
            Move(config, 1);
        }

        private void Move(GatewayConfig config, int by)
        {
            Change(() =>
            {
                int i = items.IndexOf(config);
                if (i < 0 || i + by < 0 || i + by >= items.Count)
                    return false;
                items.RemoveAt(i);
                items.Insert(i + by, config);
                return true;
            });
        }

        /// <summary>
        /// Runs a change under the lock and, when it changed the list, renumbers the configs and
        /// notifies.
        /// </summary>
        private bool Change(Func<bool> change)
        {
            using (new SimpleLock(ref m_crit))
            {
                if (!change())
                    return false;
                for (int i = 0; i < items.Count; ++i)
                    items[i].Ordinal = i;
            }
            SettingsChanged?.Invoke((int)SettingsID.GatewayConfigs);
            return true;
        }

        public JsonArray Serialize()
        {
            var ja = new JsonArray();
            foreach (GatewayConfig g in CopyToArray())
                ja.Add(g.Serialize());
            return ja;
        }

        /// <summary>
        /// Replaces all configs with those of the array.
        /// </summary>
        public void Deserialize(JsonArray ja)
        {
            var configs = new List<GatewayConfig>();
            foreach (JsonValue jv in ja)
                if (jv != null && jv.JsonType == JsonType.Object)
                    configs.Add(GatewayConfig.Deserialize((JsonObject)jv));
            Change(() =>
            {
                items.Clear();
                items.AddRange(configs);
                return true;
            });
        }

        private static bool InContext(GatewayConfig g, string context)
        {
            if (string.IsNullOrEmpty(context) || context == "Root")
                return g.SettingsContext == "" || g.SettingsContext == "Root";
            return g.SettingsContext.EqualsNoCase(context);
        }

        /// <summary>
        /// The configs of one settings context; the server side adds each connection's state.
        /// </summary>
        public JsonArray SerializeInternal(string context, bool server)
        {
            var ja = new JsonArray();
            foreach (GatewayConfig g in CopyToArray())
                if (InContext(g, context))
                    ja.Add(g.Serialize(server));
            return ja;
        }

        /// <summary>
        /// Replaces the configs of one settings context with those of the array; the client side
        /// also takes each connection's state.
        /// </summary>
        public void DeserializeInternal(string context, JsonArray ja, bool server)
        {
            var configs = new List<GatewayConfig>();
            foreach (JsonValue jv in ja)
            {
                if (jv == null || jv.JsonType != JsonType.Object)
                    continue;
                GatewayConfig g = GatewayConfig.Deserialize((JsonObject)jv, !server);
                g.SettingsContext = context ?? "";
                configs.Add(g);
            }
            Change(() =>
            {
                items.RemoveAll(g => InContext(g, context));
                items.AddRange(configs);
                return true;
            });
        }

        public IEnumerator<GatewayConfig> GetEnumerator()
        {
            return ((IEnumerable<GatewayConfig>)CopyToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The gateway that the host prefers for its connections.
    /// </summary>
    public class PreferredGatewayConfig
    {
        public string StationSpecifier { get; set; } = "";
        public string Protocol { get; set; } = "";
        public int Port { get; set; }

        public JsonObject Serialize()
        {
            var jo = new JsonObject();
            JsonObjectHelper.SetJsonString(jo, "stationSpecifier", StationSpecifier);
            JsonObjectHelper.SetJsonString(jo, "protocol", Protocol);
            JsonObjectHelper.SetJsonInt(jo, "port", Port);
            return jo;
        }

        public static PreferredGatewayConfig Deserialize(JsonObject jo)
        {
            return new PreferredGatewayConfig
            {
                StationSpecifier = JsonObjectHelper.GetJsonString(jo, "stationSpecifier", ""),
                Protocol = JsonObjectHelper.GetJsonString(jo, "protocol", ""),
                Port = JsonObjectHelper.GetJsonInt(jo, "port", 0)
            };
        }
    }

    /// <summary>
    /// A certificate error as JSON: {"error":int, "action":int, "cert":name}.
    /// </summary>
    public static class PrxCertErrorJson
    {
        public static JsonObject SerializeProxyCertError(ProxyCertError ce)
        {
            var jo = new JsonObject();
            JsonObjectHelper.SetJsonInt(jo, "error", ce.Error);
            JsonObjectHelper.SetJsonInt(jo, "action", (int)ce.Action);
            if (ce.Cert != null)
                JsonObjectHelper.SetJsonString(jo, "cert", ce.Cert.Name);
            return jo;
        }

        public static ProxyCertError DeserializeProxyCertError(JsonObject jo)
        {
            string cert = JsonObjectHelper.GetJsonString(jo, "cert", null);
            return new ProxyCertError
            {
                Error = JsonObjectHelper.GetJsonInt(jo, "error", 0),
                Action = (CertErrorAction)JsonObjectHelper.GetJsonInt(jo, "action", 0),
                Cert = cert == null ? null : new ProxyCertificate { Name = cert }
            };
        }
    }
}
