using System;
using System.Collections;
using System.Collections.Generic;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Utility;

namespace Proxy.Mono.Host.PhSettings
{
    /// <summary>
    /// A settings context: the settings that a web console (or "ondemand") loaded beside the
    /// machine's own, with their own workstation ID and host PIN.
    /// </summary>
    public class SettingsContext
    {
        public SettingsContext(string context, Settings settings)
        {
            Context = context;
            Settings = settings;
        }

        public string Context { get; private set; }
        public Settings Settings { get; private set; }

        public string WorkstationID
        {
            get { return Settings.WorkstationID; }
        }

        public string HostPIN
        {
            get { return Settings.HostPIN; }
        }
    }

    public class SettingsContextChangedEventArgs : EventArgs
    {
        public SettingsContextChangedEventArgs(SettingsContext context, SettingsID id)
        {
            SettingsContext = context;
            ID = id;
        }

        public SettingsContext SettingsContext { get; private set; }
        public SettingsID ID { get; private set; }
    }

    /// <summary>
    /// The loaded settings contexts by name (compared without case).
    /// </summary>
    public class SettingsContextManager : IEnumerable<SettingsContext>
    {
        private static readonly SettingsContextManager instance = new SettingsContextManager();
        private readonly Dictionary<string, SettingsContext> contexts = new Dictionary<string, SettingsContext>(new NoCaseComparer());

        public static SettingsContextManager Instance
        {
            get { return instance; }
        }

        public event EventHandler<SettingsContextChangedEventArgs> SettingsContextAdded;
        public event EventHandler<SettingsContextChangedEventArgs> SettingsContextDeleted;

        public SettingsContext GetContext(string context)
        {
            SettingsContext sc;
            lock (contexts)
                return contexts.TryGetValue(context ?? "", out sc) ? sc : null;
        }

        public List<SettingsContext> GetAllContexts()
        {
            lock (contexts)
                return new List<SettingsContext>(contexts.Values);
        }

        /// <summary>
        /// Loads (or reloads) a context: settings with the platform and mode defaults of the
        /// machine's settings, the given workstation ID and PIN, and the JSON when given.
        /// </summary>
        public bool LoadSettingsContext(string context, string json, string workstationID, string hostPIN)
        {
            var settings = new Settings();
            settings.InitializePlatform(Settings.Instance.ServerPlatform);
            settings.InitializeMode(Settings.Instance.ServerMode);
            settings.InitWorkstationID(workstationID);
            settings.InitHostPIN(hostPIN);
            if (!string.IsNullOrEmpty(json))
                settings.LoadSettings(json);

            var sc = new SettingsContext(context, settings);
            lock (contexts)
                contexts[context] = sc;
            SettingsContextAdded?.Invoke(this, new SettingsContextChangedEventArgs(sc, SettingsID.ChangedAll));
            return true;
        }

        public bool UnloadSettingsContext(string context)
        {
            SettingsContext sc;
            lock (contexts)
            {
                if (!contexts.TryGetValue(context, out sc))
                    return false;
                contexts.Remove(context);
            }
            SettingsContextDeleted?.Invoke(this, new SettingsContextChangedEventArgs(sc, SettingsID.ChangedAll));
            sc.Settings.Dispose();
            return true;
        }

        public IEnumerator<SettingsContext> GetEnumerator()
        {
            return GetAllContexts().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
