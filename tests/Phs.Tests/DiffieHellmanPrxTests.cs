using Phd;
using Xunit;

namespace Phs.Tests
{
    /// <summary>
    /// The Mac agent's Diffie-Hellman key exchange (027), handed on to the framework.
    /// </summary>
    public class DiffieHellmanPrxTests
    {
        // The Mersenne prime 2^127 - 1.
        private static readonly byte[] P = { 0x7F, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        private static readonly byte[] G = { 3 };

        [Fact]
        public void BothSidesReachTheSameSecret()
        {
            var factory = new DiffieHellmanPrxFactory();
            using (var host = factory.Create())
            using (var viewer = factory.Create())
            {
                Assert.True(host.Init(P, G, 100));
                Assert.True(viewer.Init(P, G, 100));
                byte[] hostKey = host.CreateKeyExchange(), viewerKey = viewer.CreateKeyExchange();

                Assert.NotEqual(hostKey, viewerKey);
                Assert.Equal(host.DecryptKeyExchange(viewerKey), viewer.DecryptKeyExchange(hostKey));
            }
        }

        [Fact]
        public void SessionMustBeInitializedWithAUsableGroup()
        {
            var dh = new DiffieHellmanPrx();
            Assert.Throws<Exception>(() => dh.CreateKeyExchange());
            Assert.False(dh.Init(P, P, 100));
            Assert.True(dh.Init(P, G, 0));
            Assert.Throws<Exception>(() => dh.DecryptKeyExchange(new byte[] { 1 }));
            dh.Dispose();
            Assert.Throws<Exception>(() => dh.CreateKeyExchange());
        }
    }
}
