/*
 * Wraps a native Diffie-Hellman session behind the transport layer's DH interfaces. The factory
 * returns a new instance on each call, and the constructor picks the 32- or 64-bit native binding
 * by pointer size. Callers must call Init before CreateKeyExchange or DecryptKeyExchange, which
 * throw while the session id is still the sentinel. Dispose releases the native session and resets
 * the id, so a second Dispose does nothing. Both exchange methods call the native code twice:
 * first with no buffer to learn the size, then with a buffer of that size.
 */
using System;
using Proxy.Mono.Transport.Security;

namespace Proxy.WebApps.ClientSDK.WebTM
{
    public class DiffieHellmanFactoryImpl : IDiffieHellmanPrxFactory
    {
        public IDiffieHellmanPrx Create()
        {
            return new DiffieHellmanImpl();
        }
    }

    public class DiffieHellmanImpl : IDiffieHellmanPrx, IDisposable
    {
        private readonly IWebOpenssl WebOpenssl;
        /// <summary>
        /// The sentinel value means no native session; Init replaces it and Dispose restores it.
        /// </summary>
        private int DhSessionId = webopenssl_constants.WRONG_DH_SESSION;

        public DiffieHellmanImpl()
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one; any other value throws.
            if (IntPtr.Size == 8)
                this.WebOpenssl = new WebOpenssl_x64();
            else if (IntPtr.Size == 4)
                this.WebOpenssl = new WebOpenssl_x86();
            else
                throw new ArgumentException("Invalid IntPtr.Size");
        }

        public bool Init(byte[] p, byte[] g, int l)
        {
            // Init fails if the native call returns nonzero or leaves the id at the sentinel; a
            // null p or g throws on Length first.
            if (WebOpenssl.webopenssl_dh_create(ref DhSessionId,
                    p, p.Length, g, g.Length, l) != 0 ||
                DhSessionId == webopenssl_constants.WRONG_DH_SESSION)
                return false;

            return true;
        }


        public byte[] CreateKeyExchange()
        {
            if (DhSessionId == webopenssl_constants.WRONG_DH_SESSION)
                throw new Exception("Session is not initialized.");

            int size = 0;
            // The size query passes no buffer and must return status 1003 with a positive size.
            if (WebOpenssl.webopenssl_dh_create_key_exchange(DhSessionId, null, 0, ref size) != 1003 || size <= 0)
                throw new Exception("Cannot get the public key size.");

            byte[] public_key_buf = new byte[size];
            // The second call fills the buffer and must return 0.
            if (WebOpenssl.webopenssl_dh_create_key_exchange(DhSessionId,
                    public_key_buf, size, ref size) != 0 || size <= 0)
                throw new Exception("Cannot get the public key.");

            return public_key_buf;
        }


        public byte[] DecryptKeyExchange(byte[] keyEx)
        {
            if (DhSessionId == webopenssl_constants.WRONG_DH_SESSION)
                throw new Exception("Session is not initialized.");

            int size = 0;
            // The size query passes no peer key and no output buffer; keyEx is only used in the
            // second call.
            if (WebOpenssl.webopenssl_dh_decrypt_key_exchange(DhSessionId, null, 0, null, 0,
                    ref size) != 1003 || size <= 0)
                throw new Exception("Cannot get the premaster secret size.");

            byte[] pre_master_secret_buf = new byte[size];
            // keyEx is the peer's public key; a null keyEx throws on keyEx.Length before the
            // native call.
            if (WebOpenssl.webopenssl_dh_decrypt_key_exchange(DhSessionId, keyEx, keyEx.Length, 
                    pre_master_secret_buf, size, ref size) != 0 || size <= 0)
                throw new Exception("Cannot get the premaster secret.");

            return pre_master_secret_buf;
        }

        public void Dispose()
        {
            if (DhSessionId != webopenssl_constants.WRONG_DH_SESSION)
            {
                WebOpenssl.webopenssl_dh_destroy(DhSessionId);
                DhSessionId = webopenssl_constants.WRONG_DH_SESSION;
            }
        }
    }
}
