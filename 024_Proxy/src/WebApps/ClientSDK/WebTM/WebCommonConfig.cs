/*
 * Keeps configuration as an in-memory map of string names to string values and serves it through
 * the config handler interface. Only the string overloads of GetValue and SetValue work. Reload
 * does nothing, and every other member throws NotImplementedException, so values are never saved,
 * removed or read from elsewhere, and they last only as long as the instance.
 */
using System.Collections.Generic;
using Proxy.Mono.Utility.PrxConfig;

namespace Proxy.WebApps.ClientSDK.WebTM
{
    // Implementation of the IPrxConfigHandler interface.
    public class WebCommonConfig : IPrxConfigHandler
    {
        /// <summary>
        /// Uses the default string comparer, so names are matched case-sensitively.
        /// </summary>
        private Dictionary<string, string> StringValues { get; set; }

        public WebCommonConfig()
        {
            StringValues = new Dictionary<string, string>();
        }

        public void GetValue(string Name, out string Value)
        {
            // An unknown name yields null rather than throwing; a null Name throws from
            // ContainsKey.
            Value = null;

            if (StringValues.ContainsKey(Name))
                Value = StringValues[Name];
        }

        public void GetValue(string Name, out Dictionary<string, string> Value)
        {
            throw new System.NotImplementedException();
        }

        public void GetValue(string Name, out List<Dictionary<string, string>> Value)
        {
            throw new System.NotImplementedException();
        }

        public void SetValue(string Name, string Value)
        {
            // Adds or overwrites, so setting a name twice keeps the last value; a null Value is
            // stored as given.
            if (StringValues.ContainsKey(Name))
                StringValues[Name] = Value;
            else
                StringValues.Add(Name, Value);
        }

        public void SetValue(string Name, Dictionary<string, string> Value)
        {
            throw new System.NotImplementedException();
        }

        public void SetValue(string Name, List<Dictionary<string, string>> Value)
        {
            throw new System.NotImplementedException();
        }

        public void RemoveValue(string Name)
        {
            throw new System.NotImplementedException();
        }

        public void GetUserPreferenceValue(string Name, out string Value)
        {
            throw new System.NotImplementedException();
        }

        public void SetUserPreferenceValue(string Name, string Value)
        {
            throw new System.NotImplementedException();
        }

        public void Save()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Clears nothing, so values set earlier survive a reload.
        /// </summary>
        public void Reload()
        {
        }
    }
}
