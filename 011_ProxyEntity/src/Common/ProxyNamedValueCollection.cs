namespace Proxy.Entity.Common
{
    /// <summary>
    /// ProxyNamedValueCollection object for storing name/value pairs
    /// </summary>
    public class ProxyNamedValueCollection : ProxyCollectionBase<ProxyNamedValue>
    {
        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ProxyNamedValueCollection()
        {
        }
        #endregion
    } // end of class ProxyNamedValueCollection
}
