using System.Collections.Generic;

namespace Proxy.Entity
{
    /// <summary>
    /// The base collection class for all Proxy Entity collection classes. 
    /// </summary>
    /// 
    public abstract class ProxyCollectionBase<T> : List<T> where T : ProxyBase, new()
    {
        /// <summary>
        /// Items must be ProxyBase entities with a parameterless constructor.
        /// </summary>
        public ProxyCollectionBase()
            : base()
        {
        }

        /// <summary>
        /// Copies the given entities into the new list.
        /// </summary>
        public ProxyCollectionBase(IEnumerable<T> entityList)
            : base(entityList)
        {
        }
    }
}
