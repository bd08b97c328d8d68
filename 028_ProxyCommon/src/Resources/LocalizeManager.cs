/*
 * Hands out one shared Localize instance, created on first read of the Localize property and
 * reused by every later caller.
 */
using System.Web.Configuration;

namespace Proxy.Common.Resources
{
    public sealed class LocalizeManager
    { 
        private static Localize m_Localize;
        private static object syncObj = new object();

        public static Localize Localize
        {
            get
            {

                // The unlocked check skips locking once the instance exists; the second check
                // under the lock stops two racing threads from each constructing one.
                if (m_Localize == null)
                {
                    lock (syncObj)
                    {
                        if (m_Localize == null)
                        {
                            m_Localize = new Localize();
                        }
                    }
                }

                return m_Localize;
            }
        }


        private LocalizeManager()
        {

        }

    }
}
