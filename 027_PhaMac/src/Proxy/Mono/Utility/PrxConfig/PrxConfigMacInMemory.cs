using System;
using System.Collections.Generic;

namespace Proxy.Mono.Utility.PrxConfig
{

    /// <summary>
    /// Values live only for the lifetime of the instance; Save and Reload do nothing.
    /// </summary>
    public class PrxConfigMacInMemory : IPrxConfigHandler
    {
        private Utility.PrxLog.InstanceLogger instanceLogger;
        private Dictionary<string, string> stringValues = new Dictionary<String, String>();

        /// <summary>
        /// The argument is not used.
        /// </summary>
        public PrxConfigMacInMemory(string gwsid = "")
        {
        }

        public void GetValue(string Name, out string Value)
        {
            // Unlike the disk store, a missing key yields an empty string, not null.
            Value = "";
            if (stringValues.ContainsKey(Name))
            {
                Value = stringValues[Name];
            }
        }

        public void GetValue(string Name, out System.Collections.Generic.Dictionary<string, string> Value)
        {
            throw new NotImplementedException();
        }

        public void GetValue(string Name, out System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> Value)
        {
            throw new NotImplementedException();
        }

        public void SetValue(string Name, string Value)
        {
            if (stringValues.ContainsKey(Name))
            {
                stringValues[Name] = Value;
            }
            else
            {
                stringValues.Add(Name, Value);
            }
        }

        public void SetValue(string Name, System.Collections.Generic.Dictionary<string, string> Value)
        {
            throw new NotImplementedException();
        }

        public void SetValue(string Name, List<Dictionary<string, string>> Value)
        {
            throw new NotImplementedException();
        }

        public void RemoveValue(string Name)
        {
            throw new NotImplementedException();
        }

        public void GetUserPreferenceValue(string Name, out string Value)
        {
            throw new NotImplementedException();
        }

        public void SetUserPreferenceValue(string Name, string Value)
        {
            throw new NotImplementedException();
        }

        public void Save() { }
        public void Reload() { }

        private Proxy.Mono.Utility.PrxLog.InstanceLogger Log
        {
            get
            {
                if (instanceLogger is null)
                    instanceLogger = new Proxy.Mono.Utility.PrxLog.InstanceLogger(Proxy.Debug.Log, this);
                return instanceLogger;
            }
        }
    }
}
