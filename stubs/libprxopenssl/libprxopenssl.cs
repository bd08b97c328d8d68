// Stand-in for the product's native library libprxopenssl, of which the Mac agent calls the
// Diffie-Hellman functions, and for the same functions of the native web renderer library
// (webopenssl_dh_*, which the web terminal 024 calls). The key exchange is handed on to the framework: BigInteger does the
// modular arithmetic, RandomNumberGenerator makes the private keys. Numbers travel as unsigned
// big-endian bytes. A call with no output buffer, or one too small, answers PRXOPENSSL_ERR_BUFFER
// (1003) with the size needed.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;

public static class LibPrxOpenSsl
{
    private const int SUCCESS = 0;
    private const int ERR_NO_SESSION = 1002;
    private const int ERR_BUFFER = 1003;
    private const int BAD_PARAMS = 1004;

    private class Session
    {
        public BigInteger P, G, X;
        public int Size;
    }

    private static readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
    private static int lastId;

    /// <summary>
    /// Opens a session with the prime p and generator g; l is the private key's length in bits
    /// (0: one bit less than p).
    /// </summary>
    public static int prxopensll_dh_create(ref int dh_session_id, byte[] p, int p_size, byte[] g, int g_size, int l)
    {
        if (p == null || g == null || p_size <= 0 || g_size <= 0 || p_size > p.Length || g_size > g.Length)
            return BAD_PARAMS;
        var s = new Session { P = Number(p, p_size), G = Number(g, g_size) };
        if (s.P < 5 || s.G < 2 || s.G >= s.P)
            return BAD_PARAMS;
        s.Size = (int)((s.P.GetBitLength() + 7) / 8);
        int bits = l > 0 ? l : (int)s.P.GetBitLength() - 1;
        s.X = 2 + Number(RandomNumberGenerator.GetBytes((bits + 7) / 8), (bits + 7) / 8) % (s.P - 3);
        lock (sessions)
        {
            dh_session_id = ++lastId;
            sessions[dh_session_id] = s;
        }
        return SUCCESS;
    }

    /// <summary>
    /// Writes this side's public key, g^x mod p.
    /// </summary>
    public static int prxopensll_dh_create_key_exchange(int dh_session_id, byte[] public_key_buf, int public_key_buf_size, ref int public_key_size)
    {
        Session s = Find(dh_session_id);
        if (s == null)
            return ERR_NO_SESSION;
        return Output(BigInteger.ModPow(s.G, s.X, s.P), public_key_buf, public_key_buf_size, ref public_key_size);
    }

    /// <summary>
    /// Writes the shared secret from the peer's public key y, y^x mod p.
    /// </summary>
    public static int prxopensll_dh_decrypt_key_exchange(int dh_session_id, byte[] peer_public_key, int peer_public_key_size, byte[] pre_master_secret_buf, int pre_master_secret_buf_size, ref int pre_master_secret_size)
    {
        Session s = Find(dh_session_id);
        if (s == null)
            return ERR_NO_SESSION;
        if (pre_master_secret_buf == null || pre_master_secret_buf_size < s.Size)
        {
            pre_master_secret_size = s.Size;
            return ERR_BUFFER;
        }
        if (peer_public_key == null || peer_public_key_size <= 0 || peer_public_key_size > peer_public_key.Length)
            return BAD_PARAMS;
        BigInteger y = Number(peer_public_key, peer_public_key_size);
        if (y < 2 || y >= s.P - 1)
            return BAD_PARAMS;
        return Output(BigInteger.ModPow(y, s.X, s.P), pre_master_secret_buf, pre_master_secret_buf_size, ref pre_master_secret_size);
    }

    public static int prxopensll_dh_destroy(int dh_session_id)
    {
        lock (sessions)
            return sessions.Remove(dh_session_id) ? SUCCESS : ERR_NO_SESSION;
    }

    private static Session Find(int id)
    {
        lock (sessions)
            return sessions.TryGetValue(id, out Session s) ? s : null;
    }

    private static BigInteger Number(byte[] bytes, int size)
    {
        return new BigInteger(bytes.AsSpan(0, size), isUnsigned: true, isBigEndian: true);
    }

    private static int Output(BigInteger value, byte[] buf, int buf_size, ref int size)
    {
        byte[] bytes = value.ToByteArray(isUnsigned: true, isBigEndian: true);
        size = bytes.Length;
        if (buf == null || buf_size < bytes.Length)
            return ERR_BUFFER;
        Array.Copy(bytes, buf, bytes.Length);
        return SUCCESS;
    }
}
