// Stand-in for the Curve25519 key agreement library (small working replacement on BouncyCastle's X25519; see README).
using System;
using Org.BouncyCastle.Math.EC.Rfc7748;

/// <summary>Curve25519 (X25519, RFC 7748) Diffie-Hellman.</summary>
public static class Curve25519
{
    private const int KeySize = 32;

    /// <summary>
    /// The 32-byte shared secret of our private key and the peer's public key. The private key is
    /// clamped as X25519 requires (a key made with the usual clamping is unchanged by it).
    /// </summary>
    public static byte[] GetSharedSecret(byte[] privateKey, byte[] peerPublicKey)
    {
        if (privateKey == null || privateKey.Length != KeySize)
        {
            throw new ArgumentException("Curve25519: the private key must be 32 bytes.", "privateKey");
        }
        if (peerPublicKey == null || peerPublicKey.Length != KeySize)
        {
            throw new ArgumentException("Curve25519: the peer public key must be 32 bytes.", "peerPublicKey");
        }
        byte[] sharedSecret = new byte[KeySize];
        X25519.ScalarMult(privateKey, 0, peerPublicKey, 0, sharedSecret, 0);
        return sharedSecret;
    }
}
