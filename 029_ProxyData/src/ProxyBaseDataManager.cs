namespace Proxy.Data
{
    /// <summary>
    /// Base of the data managers: the context over the gateway database that their calls go
    /// through. It is made on first use from the web console's database settings; a caller may
    /// hand in another.
    /// </summary>
    public abstract class ProxyBaseDataManager
    {
        private Db m_Db;

        public Db Db
        {
            get { return m_Db ?? (m_Db = new Db()); }
            set { m_Db = value; }
        }
    }
}
