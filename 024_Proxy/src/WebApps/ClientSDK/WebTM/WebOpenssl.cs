/*
 * Provides two IWebOpenssl bindings, one for 32-bit and one for 64-bit processes, and
 * DiffieHellmanImpl picks between them by pointer size. Each public method passes its arguments to
 * a private static helper, which forwards them unchanged to the matching LibPrxOpenSsl function
 * and returns its int status. The two classes therefore behave the same and differ only in their
 * DLL_Filename constant. Sessions are identified by an int id, with the constant in
 * webopenssl_constants marking that there is none. The key-exchange calls take an output buffer,
 * its capacity and a ref size that receives a length.
 */
using System.Runtime.InteropServices;

namespace Proxy.WebApps.ClientSDK.WebTM
{
    class webopenssl_constants
    {
        /// <summary>
        /// Sentinel id for no session; DiffieHellmanImpl starts with it, treats it as a failed
        /// create and restores it after destroy.
        /// </summary>
        public const int WRONG_DH_SESSION = -1;
    }

    internal class WebOpenssl_x86 : IWebOpenssl
    {
        /// <summary>
        /// Library name for the 32-bit binding; the helpers below call through LibPrxOpenSsl.
        /// </summary>
        const string DLL_Filename = "WebRenderer_x86.dll";

        /// <summary>
        /// p and g are passed with their byte lengths and l as given; the new session id comes back
        /// through the ref parameter.
        /// </summary>
        private static int webopenssl_dh_create_(ref int dh_session_id, 
                        byte[] p, int p_size, byte[] g, int g_size, int l)
            => LibPrxOpenSsl.prxopensll_dh_create(ref dh_session_id, p, p_size, g, g_size, l);

        /// <summary>
        /// DiffieHellmanImpl calls this first with a null buffer and capacity 0, expecting status
        /// 1003 and the needed size, and then with a buffer, expecting 0.
        /// </summary>
        private static int webopenssl_dh_create_key_exchange_(int dh_session_id, 
                        byte[] public_key_buf, int public_key_buf_size, 
                        ref int public_key_size)
            => LibPrxOpenSsl.prxopensll_dh_create_key_exchange(dh_session_id, public_key_buf, public_key_buf_size, ref public_key_size);

        /// <summary>
        /// The peer key and output buffer follow the same query-then-fill pattern; on the size
        /// query both buffers are null with zero sizes.
        /// </summary>
        private static int webopenssl_dh_decrypt_key_exchange_(int dh_session_id, 
                        byte[] peer_public_key, int peer_public_key_size, 
                        byte[] pre_master_secret_buf, int pre_master_secret_buf_size, 
                        ref int pre_master_secret_size)
            => LibPrxOpenSsl.prxopensll_dh_decrypt_key_exchange(dh_session_id, peer_public_key, peer_public_key_size, pre_master_secret_buf, pre_master_secret_buf_size, ref pre_master_secret_size);

        /// <summary>
        /// Releases the native session for the id; DiffieHellmanImpl.Dispose ignores the returned
        /// status.
        /// </summary>
        private static int webopenssl_dh_destroy_(int dh_session_id)
            => LibPrxOpenSsl.prxopensll_dh_destroy(dh_session_id);

        /// <summary>
        /// Each public method only forwards to its private helper, adding no checks of its own.
        /// </summary>
        public int webopenssl_dh_create(ref int dh_session_id,
            byte[] p, int p_size, byte[] g, int g_size, int l)
        {
            return webopenssl_dh_create_(ref dh_session_id, p, p_size, g, g_size, l);
        }

        public int webopenssl_dh_create_key_exchange(int dh_session_id,
            byte[] public_key_buf, int public_key_buf_size, ref int public_key_size)
        {
            return webopenssl_dh_create_key_exchange_(dh_session_id, public_key_buf,
                public_key_buf_size, ref public_key_size);
        }

        public int webopenssl_dh_decrypt_key_exchange(int dh_session_id,
            byte[] peer_public_key, int peer_public_key_size, byte[] pre_master_secret_buf,
            int pre_master_secret_buf_size, ref int pre_master_secret_size)
        {
            return webopenssl_dh_decrypt_key_exchange_(dh_session_id, peer_public_key,
                peer_public_key_size, pre_master_secret_buf, pre_master_secret_buf_size,
                ref pre_master_secret_size);
        }

        public int webopenssl_dh_destroy(int dh_session_id)
        {
            return webopenssl_dh_destroy_(dh_session_id);
        }
    }

    /// <summary>
    /// Mirrors WebOpenssl_x86 member for member except for the library name, so any change to one
    /// class must be copied to the other.
    /// </summary>
    internal class WebOpenssl_x64 : IWebOpenssl
    {
        /// <summary>
        /// Library name for the 64-bit binding.
        /// </summary>
        const string DLL_Filename = "WebRenderer_x64.dll";

        /// <summary>
        /// Same forwarding as the 32-bit class: arguments go unchanged to LibPrxOpenSsl, and the
        /// session id is written back through the ref parameter.
        /// </summary>
        private static int webopenssl_dh_create_(ref int dh_session_id, 
                    byte[] p, int p_size, byte[] g, int g_size, int l)
            => LibPrxOpenSsl.prxopensll_dh_create(ref dh_session_id, p, p_size, g, g_size, l);

        /// <summary>
        /// Returns the native status unchanged; the caller checks for 1003 on the size query and 0
        /// on the fill.
        /// </summary>
        private static int webopenssl_dh_create_key_exchange_(int dh_session_id,
                byte[] public_key_buf, int public_key_buf_size, 
                ref int public_key_size)
            => LibPrxOpenSsl.prxopensll_dh_create_key_exchange(dh_session_id, public_key_buf, public_key_buf_size, ref public_key_size);

        /// <summary>
        /// The ref size receives the premaster secret length, which DiffieHellmanImpl requires to
        /// be positive.
        /// </summary>
        private static int webopenssl_dh_decrypt_key_exchange_(int dh_session_id, 
                byte[] peer_public_key, int peer_public_key_size, 
                byte[] pre_master_secret_buf, int pre_master_secret_buf_size, 
                ref int pre_master_secret_size)
            => LibPrxOpenSsl.prxopensll_dh_decrypt_key_exchange(dh_session_id, peer_public_key, peer_public_key_size, pre_master_secret_buf, pre_master_secret_buf_size, ref pre_master_secret_size);

        private static int webopenssl_dh_destroy_(int dh_session_id)
            => LibPrxOpenSsl.prxopensll_dh_destroy(dh_session_id);

        public int webopenssl_dh_create(ref int dh_session_id, 
            byte[] p, int p_size, byte[] g, int g_size, int l)
        {
            return webopenssl_dh_create_(ref dh_session_id, p, p_size, g, g_size, l);
        }

        public int webopenssl_dh_create_key_exchange(int dh_session_id, 
            byte[] public_key_buf, int public_key_buf_size, ref int public_key_size)
        {
            return webopenssl_dh_create_key_exchange_(dh_session_id, 
                                                    public_key_buf, 
                                                    public_key_buf_size,
                                                    ref public_key_size);
        }

        public int webopenssl_dh_decrypt_key_exchange(int dh_session_id,
            byte[] peer_public_key, int peer_public_key_size, 
            byte[] pre_master_secret_buf, int pre_master_secret_buf_size,
            ref int pre_master_secret_size)
        {
            return webopenssl_dh_decrypt_key_exchange_(dh_session_id, peer_public_key,
                peer_public_key_size, pre_master_secret_buf, pre_master_secret_buf_size,
                ref pre_master_secret_size);
        }

        /// <summary>
        /// The returned status is passed up; DiffieHellmanImpl resets its id whatever the status
        /// is.
        /// </summary>
        public int webopenssl_dh_destroy(int dh_session_id)
        {
            return webopenssl_dh_destroy_(dh_session_id);

        }
    }
}
