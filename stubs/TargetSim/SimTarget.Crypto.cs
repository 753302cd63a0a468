// Stand-in for the target's side of the encrypted sessions (Working\ComCryptoMode): the key
// exchange of TargetCmd EXCHANGE_KEYS_32 (32 bit Diffie-Hellman: public G^x mod P, key = first 16
// bytes of SHA-256 of the 4 byte secret) and EXCHANGE_KEYS_512 (ECDH P-256: public X||Y, key = first
// 16 bytes of the shared X), then the AES-128 CTR envelope of the frames sent to addr|0x80, func 0:
// payload AES-CTR(func||data)||IV16.
using System;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;

namespace TargetSim
{
    public partial class SimTarget
    {
        private const byte EXCHANGE_KEYS_32 = 0x21, EXCHANGE_KEYS_512 = 0x22;
        private const uint DH_P = 4294967291, DH_G = 5;

        /// <summary> The session key (null until a key exchange) </summary>
        public byte[] SessionKey;
        private readonly RandomNumberGenerator KeyRnd = RandomNumberGenerator.Create();

        /// <summary> Answers the program's public part (q from offset 2) with the target's own in p, and takes the shared key </summary>
        private void KeyExchange(byte cmd, byte[] q, byte[] p)
        {
            if (cmd == EXCHANGE_KEYS_32)
            {
                byte[] r = new byte[4];
                KeyRnd.GetBytes(r);
                BigInteger x = 2 + BitConverter.ToUInt32(r, 0) % (DH_P - 3);
                Array.Copy(Be(BigInteger.ModPow(DH_G, x, DH_P), 4), 0, p, 2, 4);
                BigInteger remote = Num(q, 2, 4);
                using (SHA256 sha = SHA256.Create()) SessionKey = Head16(sha.ComputeHash(Be(BigInteger.ModPow(remote, x, DH_P), 4)));
                return;
            }
            byte[] rd = new byte[40];
            KeyRnd.GetBytes(rd);
            BigInteger d = 1 + Num(rd, 0, 40) % (N - 1);
            BigInteger qx, qy, sx, sy;
            Mul(d, Gx, Gy, out qx, out qy);
            Array.Copy(Be(qx, 32), 0, p, 2, 32);
            Array.Copy(Be(qy, 32), 0, p, 34, 32);
            Mul(d, Num(q, 2, 32), Num(q, 34, 32), out sx, out sy);
            SessionKey = Head16(Be(sx, 32));
        }

        /// <summary> The function and data of an encrypted request (payload enc(func||data)||IV); false without a key </summary>
        public bool Decrypt(ref byte func, ref byte[] req)
        {
            if (SessionKey == null || req.Length < 17) return false;
            byte[] plain = new byte[req.Length - 16];
            Array.Copy(req, plain, plain.Length);
            Ctr(plain, plain.Length, Tail16(req));
            func = plain[0];
            req = new byte[plain.Length - 1];
            Array.Copy(plain, 1, req, 0, req.Length);
            return true;
        }

        /// <summary> The encrypted reply payload: enc(func||payload)||IV </summary>
        public byte[] Encrypt(byte func, byte[] payload)
        {
            byte[] e = new byte[payload.Length + 17];
            e[0] = func;
            payload.CopyTo(e, 1);
            byte[] iv = new byte[16];
            KeyRnd.GetBytes(iv);
            iv.CopyTo(e, payload.Length + 1);
            Ctr(e, payload.Length + 1, iv);
            return e;
        }

        /// <summary> AES-128 CTR over the first n bytes of b (the counter starts at iv and counts big-endian) </summary>
        private void Ctr(byte[] b, int n, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = SessionKey;
                ICryptoTransform enc = aes.CreateEncryptor();
                byte[] ks = new byte[16];
                for (int i = 0; i < n; i += 16)
                {
                    enc.TransformBlock(iv, 0, 16, ks, 0);
                    for (int x = 0; x < 16 && i + x < n; x++) b[i + x] ^= ks[x];
                    for (int x = 15; x >= 0 && ++iv[x] == 0; x--) ;
                }
            }
        }

        private static byte[] Head16(byte[] b) { byte[] r = new byte[16]; Array.Copy(b, r, 16); return r; }
        private static byte[] Tail16(byte[] b) { byte[] r = new byte[16]; Array.Copy(b, b.Length - 16, r, 0, 16); return r; }

        // NIST P-256
        private static readonly BigInteger P = Big("FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF");
        private static readonly BigInteger N = Big("FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551");
        private static readonly BigInteger Gx = Big("6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296");
        private static readonly BigInteger Gy = Big("4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5");

        private static BigInteger Big(string h) { return BigInteger.Parse("0" + h, NumberStyles.HexNumber); }
        private static BigInteger Mod(BigInteger x) { x %= P; return x.Sign < 0 ? x + P : x; }

        /// <summary> k·(x, y) on P-256: double-and-add in Jacobian coordinates (Z = 0 is the point at infinity), one inversion at the end </summary>
        private static void Mul(BigInteger k, BigInteger x, BigInteger y, out BigInteger rx, out BigInteger ry)
        {
            BigInteger X = 0, Y = 1, Z = 0;
            for (int bit = (int)BigInteger.Log(k, 2) + 1; bit >= 0; bit--)
            {
                if (Z != 0)
                {
                    // doubling (a = -3)
                    BigInteger delta = Mod(Z * Z), gamma = Mod(Y * Y), beta = Mod(X * gamma), alpha = Mod(3 * (X - delta) * (X + delta));
                    BigInteger x3 = Mod(alpha * alpha - 8 * beta);
                    Z = Mod((Y + Z) * (Y + Z) - gamma - delta);
                    Y = Mod(alpha * (4 * beta - x3) - 8 * gamma * gamma);
                    X = x3;
                }
                if (((k >> bit) & 1) == 0) continue;
                if (Z == 0) { X = x; Y = y; Z = 1; continue; }
                // adding the affine (x, y)
                BigInteger zz = Mod(Z * Z), h = Mod(x * zz - X), r = Mod(y * Z * zz - Y);
                if (h == 0) throw new InvalidOperationException("P-256: doubling by addition");
                BigInteger hh = Mod(h * h), hhh = Mod(h * hh), v = Mod(X * hh);
                BigInteger X3 = Mod(r * r - hhh - 2 * v);
                Y = Mod(r * (v - X3) - Y * hhh);
                Z = Mod(Z * h);
                X = X3;
            }
            BigInteger zi = BigInteger.ModPow(Z, P - 2, P);
            rx = Mod(X * zi * zi);
            ry = Mod(Y * zi * zi * zi);
        }

        /// <summary> Big-endian bytes as a non-negative number </summary>
        private static BigInteger Num(byte[] b, int at, int n)
        {
            byte[] le = new byte[n + 1];
            for (int i = 0; i < n; i++) le[i] = b[at + n - 1 - i];
            return new BigInteger(le);
        }

        /// <summary> A non-negative number as n big-endian bytes </summary>
        private static byte[] Be(BigInteger v, int n)
        {
            byte[] le = v.ToByteArray();
            byte[] be = new byte[n];
            for (int i = 0; i < n && i < le.Length; i++) be[n - 1 - i] = le[i];
            return be;
        }
    }
}
