/*
 * A list of ActiveGatewayConfig entries with a public critical section that guards snapshots and
 * key lookups.
 */
using System.Threading;
using System.Collections.Generic;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Host.PhServer
{
    public class ActiveGatewayConfigList : List<ActiveGatewayConfig>
    {
        public ActiveGatewayConfigList() : base()
        {
            m_crit = new PrxCriticalSection();
        }

        /// <summary>
        /// Copies the entries of init but gets its own lock instead of sharing init's.
        /// </summary>
        public ActiveGatewayConfigList(ActiveGatewayConfigList init) : base(init)
        {
            m_crit = new PrxCriticalSection();
        }

        public ActiveGatewayConfig[] CopyToArray()
        {
            SimpleLock guard = new SimpleLock(ref m_crit, true);
            ActiveGatewayConfig[] copy = this.ToArray();
            guard.Unlock();
            return copy;
        }

        /// <summary>
        /// Holds m_crit and returns the first entry whose key equals key by ordinal string
        /// equality, or null if none does.
        /// </summary>
        public ActiveGatewayConfig ByKey(string key)
        {
            ActiveGatewayConfig pRet = null;

            m_crit.Lock(() =>
            {
                pRet =  this.Find((p)=> { return p.key == key; });
            });

            return pRet;
        }

        /// <summary>
        /// Only CopyToArray and ByKey take this lock; the inherited List members do not.
        /// </summary>
        public PrxCriticalSection m_crit;
    };
}
