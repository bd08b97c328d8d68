using System;
using System.Collections.Generic;
using System.Reflection;

namespace Proxy.Mono.Utility.PrxConfig
{
    /// <summary>
    /// The product's configuration store of a platform (a settings file, memory). Each platform
    /// implements it and sets Global.Handler.
    /// </summary>
    public interface IPrxConfigHandler
    {
        void GetValue(string Name, out string Value);
        void GetValue(string Name, out Dictionary<string, string> Value);
        void GetValue(string Name, out List<Dictionary<string, string>> Value);
        void SetValue(string Name, string Value);
        void SetValue(string Name, Dictionary<string, string> Value);
        void SetValue(string Name, List<Dictionary<string, string>> Value);
        void RemoveValue(string Name);
        void GetUserPreferenceValue(string Name, out string Value);
        void SetUserPreferenceValue(string Name, string Value);
        void Save();
        void Reload();
    }

    /// <summary>
    /// The process's configuration store and product version.
    /// </summary>
    public static class Global
    {
        public static IPrxConfigHandler Handler { get; set; }

        /// <summary>
        /// Until the program sets it, the version of the program's own assembly.
        /// </summary>
        public static Version Version { get; set; } =
            (Assembly.GetEntryAssembly() ?? typeof(Global).Assembly).GetName().Version ?? new Version(1, 0, 0, 0);
    }

    /// <summary>
    /// The machine's lasting identity: its workstation ID and host PIN. They are kept in the
    /// configuration store under "WorkstationID" and "HostPIN" when there is one, else in memory.
    /// A workstation ID is made on first use when none is stored.
    /// </summary>
    public class WorkstationConfig
    {
        private static readonly WorkstationConfig instance = new WorkstationConfig();
        private readonly Dictionary<string, string> memory = new Dictionary<string, string>();

        public static WorkstationConfig Instance
        {
            get { return instance; }
        }

        public Guid WorkstationId
        {
            get
            {
                lock (memory)
                {
                    Guid id;
                    if (!Guid.TryParse(Get("WorkstationID"), out id))
                    {
                        id = Guid.NewGuid();
                        Set("WorkstationID", id.ToString("B"));
                    }
                    return id;
                }
            }
            set
            {
                lock (memory)
                {
                    Set("WorkstationID", value.ToString("B"));
                }
            }
        }

        public string HostPIN
        {
            get
            {
                lock (memory)
                {
                    return Get("HostPIN") ?? "";
                }
            }
            set
            {
                lock (memory)
                {
                    Set("HostPIN", value);
                }
            }
        }

        private string Get(string name)
        {
            string value;
            if (Global.Handler != null)
                Global.Handler.GetValue(name, out value);
            else
                memory.TryGetValue(name, out value);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private void Set(string name, string value)
        {
            if (Global.Handler != null)
                Global.Handler.SetValue(name, value);
            else
                memory[name] = value;
        }
    }
}
