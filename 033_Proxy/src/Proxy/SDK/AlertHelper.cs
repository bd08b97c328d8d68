using System;
using ProxySDKv10;

namespace Proxy.SDK
{
    public static class AlertHelper
    {
        /// <summary>
        /// The name of each gateway collection, indexed by its value: the prefix of the resource
        /// names of its alert parameters.
        /// </summary>
        public static readonly string[] CollectionEnumNameArray = Enum.GetNames(typeof(GatewayCollection));
    }
}
