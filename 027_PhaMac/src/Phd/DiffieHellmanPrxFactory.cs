using Proxy.Mono.Transport.Security;

namespace Phd
{
    public class DiffieHellmanPrxFactory : IDiffieHellmanPrxFactory
    {
        /// <summary>
        /// Each call returns a new, uninitialized exchange; the caller must call Init and owns
        /// disposal of the result.
        /// </summary>
        public IDiffieHellmanPrx Create()
        {
            return new DiffieHellmanPrx();
        }
    }
}
