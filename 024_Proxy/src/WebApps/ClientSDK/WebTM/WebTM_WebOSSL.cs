using System;

namespace Proxy.WebApps.ClientSDK.WebTM
{
    /// <summary>
    /// WebOpenssl interface for Windows and Linux
    /// </summary>
    internal interface IWebOpenssl
    {
        /// <summary>
        /// Creates a Diffie-Hellman session.
        /// </summary>
        int webopenssl_dh_create(ref int dh_session_id, byte[] p, int p_size, byte[] g, int g_size, int l);

        /// <summary>
        /// Creates the public key for the key exchange.
        /// </summary>
        int webopenssl_dh_create_key_exchange(int dh_session_id, byte[] public_key_buf, int public_key_buf_size, ref int public_key_size);

        /// <summary>
        /// Derives the pre master secret from the peer's public key.
        /// </summary>
        int webopenssl_dh_decrypt_key_exchange(int dh_session_id, byte[] peer_public_key, int peer_public_key_size, byte[] pre_master_secret_buf, int pre_master_secret_buf_size, ref int pre_master_secret_size);

        /// <summary>
        /// Destroys a Diffie-Hellman session.
        /// </summary>
        int webopenssl_dh_destroy(int dh_session_id);


    }
    /// <summary>
    /// WebTM errors.
    /// </summary>
    internal enum webopenssl_errors
    {
        /// <summary>
        /// No error.
        /// </summary>
        WEBOPENSSL_SUCCESS = 0,
        /// <summary>
        /// System error.
        /// </summary>
        WEBOPENSSL_ERR_SYSTEM = 1001,

        /// <summary>
        /// No session.
        /// </summary>
        WEBOPENSSL_ERR_NO_SESSION = 1002,

        /// <summary>
        /// Buffer Error.
        /// </summary>
        WEBOPENSSL_ERR_BUFFER = 1003,

        /// <summary>
        /// Bad Parameter
        /// </summary>
        WEBOPENSSL_BAD_PARAMS = 1004

    }
}
