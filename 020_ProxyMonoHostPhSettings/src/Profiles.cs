using System;
using System.Collections;
using System.Collections.Generic;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Utility.PrxCom;

namespace Proxy.Mono.Host.PhSettings
{
    /// <summary>
    /// A protocol the host listens on for connections: its port and the local addresses it binds
    /// to ("127.0.0.1,::1"). Port 0 lets the system choose.
    /// </summary>
    public class ProtocolDescriptor
    {
        public ProtocolDescriptor(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsEnabled { get; set; } = true;
        public int Port { get; set; }
        public string ListenerAddressBindings { get; set; } = "";
    }

    /// <summary>
    /// The host's listening protocols. Adding one raises SettingsChanged with SettingsID.Protocols.
    /// </summary>
    public class ProtocolDescriptorList
    {
        private readonly List<ProtocolDescriptor> items = new List<ProtocolDescriptor>();

        public event Settings.OnSettingsChanged SettingsChanged;

        /// <summary>
        /// Inserts at the ordinal; -1, or an ordinal past the end, appends.
        /// </summary>
        public void Insert(int ordinal, ProtocolDescriptor descriptor)
        {
            lock (items)
                items.Insert(ordinal < 0 || ordinal > items.Count ? items.Count : ordinal, descriptor);
            SettingsChanged?.Invoke((int)SettingsID.Protocols);
        }

        public ProtocolDescriptor[] CopyToArray()
        {
            lock (items)
                return items.ToArray();
        }

        public ProtocolDescriptor ByName(string name)
        {
            lock (items)
                return items.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The screen capture profiles a viewer can choose from, by key. Loading them raises
    /// SettingsChanged with SettingsID.UserModeProfiles.
    /// </summary>
    public class UserModeProfileList : IEnumerable<UserModeProfile>
    {
        private readonly List<UserModeProfile> items = new List<UserModeProfile>();

        public event Settings.OnSettingsChanged SettingsChanged;

        /// <summary>
        /// With defaults, the list starts with the profile "1".
        /// </summary>
        public UserModeProfileList(bool withDefaults)
        {
            if (withDefaults)
                items.Add(new UserModeProfile("Default", 0, 80, 100, 1000, 10, 0, "1"));
        }

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public UserModeProfile this[int index]
        {
            get { lock (items) return items[index]; }
        }

        public UserModeProfile ByKey(string key)
        {
            lock (items)
                return items.Find(p => p.Key == key);
        }

        public JsonArray Serialize()
        {
            var ja = new JsonArray();
            foreach (UserModeProfile p in this)
            {
                var jo = new JsonObject();
                JsonObjectHelper.SetJsonString(jo, "key", p.Key);
                JsonObjectHelper.SetJsonString(jo, "description", p.Description);
                JsonObjectHelper.SetJsonInt(jo, "imageType", p.ImageType);
                JsonObjectHelper.SetJsonInt(jo, "imageQuality", p.ImageQuality);
                JsonObjectHelper.SetJsonInt(jo, "foregroundPollingFrequency", p.ForegroundPollingFrequency);
                JsonObjectHelper.SetJsonInt(jo, "backgroundPollingFrequency", p.BackgroundPollingFrequency);
                JsonObjectHelper.SetJsonInt(jo, "captureFrequency", p.CaptureFrequency);
                JsonObjectHelper.SetJsonInt(jo, "bandwidthLimit", p.BandwidthLimit);
                ja.Add(jo);
            }
            return ja;
        }

        /// <summary>
        /// Replaces the profiles with those of the array.
        /// </summary>
        public void Deserialize(JsonArray ja)
        {
            var profiles = new List<UserModeProfile>();
            foreach (JsonValue jv in ja)
            {
                if (jv == null || jv.JsonType != JsonType.Object)
                    continue;
                var jo = (JsonObject)jv;
                profiles.Add(new UserModeProfile(
                    JsonObjectHelper.GetJsonString(jo, "description", ""),
                    JsonObjectHelper.GetJsonInt(jo, "imageType", 0),
                    JsonObjectHelper.GetJsonInt(jo, "imageQuality", 0),
                    JsonObjectHelper.GetJsonInt(jo, "foregroundPollingFrequency", 0),
                    JsonObjectHelper.GetJsonInt(jo, "backgroundPollingFrequency", 0),
                    JsonObjectHelper.GetJsonInt(jo, "captureFrequency", 0),
                    JsonObjectHelper.GetJsonInt(jo, "bandwidthLimit", 0),
                    JsonObjectHelper.GetJsonString(jo, "key", "")));
            }
            lock (items)
            {
                items.Clear();
                items.AddRange(profiles);
            }
            SettingsChanged?.Invoke((int)SettingsID.UserModeProfiles);
        }

        public IEnumerator<UserModeProfile> GetEnumerator()
        {
            lock (items)
                return new List<UserModeProfile>(items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
