using System;
using System.Runtime.InteropServices;
using System.Linq;
using Proxy.Mono.Transport.Security;

namespace Phd
{
    /// <summary>
    /// Wraps one native Diffie-Hellman session, identified by an integer id held in DhSessionId,
    /// which stays WRONG_DH_SESSION until Init succeeds and after Dispose.
    /// </summary>
    public class DiffieHellmanPrx : IDisposable, IDiffieHellmanPrx
    {
        public const int WRONG_DH_SESSION = -1;
        public enum prxopenssl_errors
        {
            PRXOPENSSL_SUCCESS = 0, /** < no error. */
            PRXOPENSSL_ERR_SYSTEM = 1001, /** < failed due to a system error. */
            PRXOPENSSL_ERR_NO_SESSION = 1002, /** < session does not exist. */
            PRXOPENSSL_ERR_BUFFER = 1003, /** < bufer too small. */
            PRXOPENSSL_BAD_PARAMS = 1004, /** < BAD params. */
        }

        int DhSessionId = WRONG_DH_SESSION;

        public static int prxopensll_dh_create(ref int dh_session_id, byte[] p, int p_size, byte[] g, int g_size, int l) => LibPrxOpenSsl.prxopensll_dh_create(ref dh_session_id, p, p_size, g, g_size, l);

        public static int prxopensll_dh_create_key_exchange(int dh_session_id, byte[] public_key_buf, int public_key_buf_size, ref int public_key_size) => LibPrxOpenSsl.prxopensll_dh_create_key_exchange(dh_session_id, public_key_buf, public_key_buf_size, ref public_key_size);

        public static int prxopensll_dh_decrypt_key_exchange(int dh_session_id, byte[] peer_public_key, int peer_public_key_size, byte[] pre_master_secret_buf, int pre_master_secret_buf_size, ref int pre_master_secret_size) => LibPrxOpenSsl.prxopensll_dh_decrypt_key_exchange(dh_session_id, peer_public_key, peer_public_key_size, pre_master_secret_buf, pre_master_secret_buf_size, ref pre_master_secret_size);

        public static int prxopensll_dh_destroy(int dh_session_id) => LibPrxOpenSsl.prxopensll_dh_destroy(dh_session_id);

        public bool Init(byte[] p, byte[] g, int l)
        {
            // Both checks are needed: a success code with the id still at WRONG_DH_SESSION is also
            // treated as failure, so later calls see an uninitialized session.
            if (prxopensll_dh_create(ref DhSessionId, p, p.Length, g, g.Length, l) != (int)prxopenssl_errors.PRXOPENSSL_SUCCESS || DhSessionId == WRONG_DH_SESSION)
            {
                return false;
            }
            return true;
        }
        
        public byte[] CreateKeyExchange()
        {
            if (DhSessionId == WRONG_DH_SESSION)
            {
                throw new Exception("Session is not initialized.");
            }

            int pubKeySize = 0;

            // First call passes a null buffer to query the size; the native side must answer
            // PRXOPENSSL_ERR_BUFFER with a positive size, and any other result, including success,
            // counts as failure.
            if (prxopensll_dh_create_key_exchange(DhSessionId, null, 0, ref pubKeySize) != (int)prxopenssl_errors.PRXOPENSSL_ERR_BUFFER || pubKeySize <= 0)
            {
                throw new Exception("Cannot get the public key size.");
            }

            byte[] keyExBuf = new byte[pubKeySize];

            // pubKeySize is both the buffer size passed in and the written length coming back, so
            // it may shrink on this call.
            if (prxopensll_dh_create_key_exchange(DhSessionId, keyExBuf, pubKeySize, ref pubKeySize) != (int)prxopenssl_errors.PRXOPENSSL_SUCCESS || pubKeySize <= 0)
            {
                throw new Exception("Cannot get the public key.");
            }

            // Trims to the length actually written; for example a 256-byte buffer with 255 bytes
            // written returns 255 bytes.
            return keyExBuf.Take(pubKeySize).ToArray();
        }

        public byte[] DecryptKeyExchange(byte[] keyEx)
        {
            if (DhSessionId == WRONG_DH_SESSION)
            {
                throw new Exception("Session is not initialized.");
            }

            int preMasterSecretSize = 0;

            // Same two-step size query as the key exchange: a null peer key and null buffer must
            // yield PRXOPENSSL_ERR_BUFFER and a positive size.
            if (prxopensll_dh_decrypt_key_exchange(DhSessionId, null, 0, null, 0, ref preMasterSecretSize) != (int)prxopenssl_errors.PRXOPENSSL_ERR_BUFFER || preMasterSecretSize <= 0)
            {
                throw new Exception("Cannot get the premaster secret size.");
            }

            byte[] preMasterSecretBuf = new byte[preMasterSecretSize];
            // keyEx must not be null, since its Length is read here.
            if (prxopensll_dh_decrypt_key_exchange(DhSessionId, keyEx, keyEx.Length, preMasterSecretBuf, preMasterSecretSize, ref preMasterSecretSize) != (int)prxopenssl_errors.PRXOPENSSL_SUCCESS || preMasterSecretSize <= 0)
            {
                throw new Exception("Cannot get the premaster secret.");
            }

            // Returns only the bytes the native call reported as written.
            return preMasterSecretBuf.Take(preMasterSecretSize).ToArray();
        }

        public void Dispose()
        {
            // Guarding on the id makes repeated Dispose calls destroy the native session only
            // once.
            if (DhSessionId != WRONG_DH_SESSION)
            {
                prxopensll_dh_destroy(DhSessionId);
                DhSessionId = WRONG_DH_SESSION;
            }
        }
    }
}
