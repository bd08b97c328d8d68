namespace Proxy.Entity.Common
{
    /// <summary>
    /// ProxyConfigCollection object for storing key/value pairs (in configuration)
    /// </summary>
    public class ProxyConfigCollection : ProxyCollectionBase<ProxyConfig>
    {
        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ProxyConfigCollection()
        {
        }
        #endregion
    } // end of class ProxyConfigCollection
}
