using System.Collections.Generic;

namespace Proxy.Entity
{
    /// <summary>
    /// The base collection class for all Proxy Entity Dictionary classes. 
    /// </summary>
    /// 
    public abstract class ProxyDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
            where TValue: ProxyBase, new()
    {
        /// <summary>
        /// Protected, so only derived dictionary types can be created; values must be ProxyBase
        /// entities.
        /// </summary>
        protected ProxyDictionaryBase()
            : base()
        {
        }
    }
}
