namespace Proxy.Entity.Common
{
    /// <summary>
    /// ProxyConfig object for storing key/value pairs
    /// </summary>
    public class ProxyConfig : ProxyWebBase
    {
        public ProxyConfig()
        {
        }

        public ProxyConfig(string key, string value)
        {
            // ConfigKey can only be set through this constructor.
            ConfigKey = key;
            ConfigValue = value;
        }

        /// <summary>
        /// public property ConfigKey
        /// </summary>
        public string ConfigKey { get; private set; }

        /// <summary>
        /// public property ConfigValue
        /// </summary>
        public string ConfigValue { get; set; }
    } // end of class ProxyConfig
}
