using Proxy.Common.Enums;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// ProxyNamedValue object for storing name/value pairs
    /// </summary>
    public class ProxyNamedValue : ProxyWebBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProxyNamedValue()
        {
            // New items default to DataState.New.
            DataState = DataState.New;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProxyNamedValue(string name, string value, DataState dataState)
        {
            ItemName = name;
            ItemValue = value;
            DataState = dataState;
        }

        public ProxyNamedValue(string name, string value)
        {
            ItemName = name;
            ItemValue = value;
            // The two-argument form always marks the item as New; use the three-argument
            // constructor to give another state.
            DataState = DataState.New;
        }

        public string ItemName { get; set; }

        /// <summary>
        /// public property ItemValue
        /// </summary>
        public string ItemValue { get; set; }

        public DataState DataState { get; set; }
    } // end of class Proxy Named Value
}
