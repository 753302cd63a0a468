using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Norlania.Com
{
    /// <summary>
    /// Crypto channel with the AES-128 CTR envelope of MsgCryptoChannel_AES128_EC, whose key comes
    /// from a 32 bit Diffie-Hellman exchange (TargetCmd EXCHANGE_KEYS_32, 4 bytes each way, big-endian):
    /// public = G^x mod P; key = first 16 bytes of SHA-256 of the 4 byte shared secret.
    /// </summary>
    public class MsgCryptoChannel_AES128_DH : MsgCryptoChannel_AES128_EC
    {
        /// <summary> Largest prime below 2^32 and its generator </summary>
        public const uint DH_P = 4294967291, DH_G = 5;

        private readonly uint[] LocalSecrets = new uint[16];

        public MsgCryptoChannel_AES128_DH(MsgBaseChannel inner_channel) : base(inner_channel)
        {
        }

        public byte[] GenerateLocalKeyPair32(uint target)
        {
            if (target >= LocalSecrets.Length)
                throw new Exception("Target number exceeded in GenerateLocalKeyPair32");
            byte[] rnd = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(rnd);
            LocalSecrets[target] = 2 + (BitConverter.ToUInt32(rnd, 0) % (DH_P - 3));
            return ToBytes(ModPow(DH_G, LocalSecrets[target]));
        }

        public void ComputeSharedKey32(uint target, byte[] remote_public)
        {
            if (target >= LocalSecrets.Length || LocalSecrets[target] == 0)
                throw new Exception("ComputeSharedKey32 called before GenerateLocalKeyPair32");
            if (remote_public == null || remote_public.Length != 4)
                throw new Exception("ComputeSharedKey32: remote public key must be 4 byte");
            uint remote = ((uint)remote_public[0] << 24) | ((uint)remote_public[1] << 16) | ((uint)remote_public[2] << 8) | remote_public[3];
            byte[] secret = ToBytes(ModPow(remote, LocalSecrets[target]));
            LocalSecrets[target] = 0;
            using (SHA256 sha = SHA256.Create()) SetSharedKey(sha.ComputeHash(secret));
        }

        private static uint ModPow(uint b, uint e)
        {
            return (uint)BigInteger.ModPow(b, e, DH_P);
        }

        private static byte[] ToBytes(uint v)
        {
            return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }
    }
}
