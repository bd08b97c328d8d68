/*
 * Provides a single, lazily created ConsoleManager instance that holds its own PrxCriticalSection.
 */
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Host.PhServer
{
    public class ConsoleManager
    {
        static ConsoleManager instance;

        static ConsoleManager() {}

        private ConsoleManager()
        {
            this.CritSec_ = new PrxCriticalSection();
        }

        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        public static ConsoleManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConsoleManager();
                }

                return instance;
            }
        }

        public void onStatusChanged()
        {
        }

        PrxCriticalSection CritSec_;
    }
}
