/*
 * Wraps another message channel and, once a 128-bit key is set, turns every request and reply into
 * an AES-CTR frame sent to the device address with its top bit set; until then, calls pass
 * straight through. The key comes from an ECDH P-256 exchange. GenerateLocalKeyPair512 creates and
 * stores a per-target local key and returns its public point, and ComputeSharedKey256 then
 * combines it with the peer's point, so for one target they must be called in that order. When the
 * platform ECDH is unavailable, the managed EcP256 class does the curve arithmetic. Requests and
 * replies share one buffer pair, so calls must not overlap.
 */
using System;
using System.IO;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;

namespace Norlania.Com
{
    /// <summary>
    /// Crypto channel that wraps another channel and encrypts request/reply pairs
    /// with AES-128 in CTR mode. The key is the first 16 bytes of the raw ECDH
    /// P-256 shared secret (GenerateLocalKeyPair512 + ComputeSharedKey256).
    /// SetKeyValid enables or disables encrypted messaging. IV carried in frame.
    /// </summary>
	public class MsgCryptoChannel_AES128_EC : MsgBaseChannel
    {
        public MsgCryptoChannel_AES128_EC( MsgBaseChannel inner_channel )
        {
            InnerChannel = inner_channel;
            Aes128KeyValid = false;
        }
        public readonly MsgBaseChannel InnerChannel;

        # region "MsgBaseChannel"

        public override bool ChangeBaudrate( ComV3.BAUDRATE_CODE code )
        {
            return InnerChannel.ChangeBaudrate(code);
        }

        public override void Dispose()
        {
            // Pending per-target key pairs and the cached encryptor are released before the inner
            // channel. Setting LogData to false at the end closes this channel's log file.
            if ( AesEcb != null ) { AesEcb.Dispose(); AesEcb = null; }
            for ( int i = 0; i < LocalKeys.Length; i++ )
                if ( LocalKeys[i] != null ) { LocalKeys[i].Dispose(); LocalKeys[i] = null; }
            if ( RndGen != null ) { RndGen.Dispose(); }
            InnerChannel.Dispose();
            LogData = false;
        }

        public override bool ReInit()
        {
            // Clearing the flag sends traffic after re-initialisation unencrypted until
            // SetKeyValid, SetSharedKey or ComputeSharedKey256 enables it again.
            Aes128KeyValid = false;
            return InnerChannel.ReInit();
        }

        public override bool LogData
        {
            get { return LogFile != null; }
            set
            {
                // The flag is always forwarded to the inner channel. The local log file is opened
                // only when none is open and closed only when one is, so repeated sets have no
                // further effect.
                InnerChannel.LogData = value;
                if ( value && LogFile == null )
                {
                    // The file is opened in append mode relative to the current working directory,
                    // so earlier sessions stay in it.
                    LogFile = new StreamWriter( "Crypto_data_dump.log", true );
                    LogFile.WriteLine();
                    LogFile.WriteLine(" *****************");
                    LogFile.WriteLine(" ** {0}, LOG Started on {1}", ToString(), DateTime.Now.ToString("HH:mm:ss.fff") );
                    LogFile.WriteLine();
                    LogFile.Flush();
                }
                if ( !value && LogFile != null )
                {
                    LogFile.Close();
                    LogFile = null;
                }
            }
        }

        public override void WriteRequest( byte device_addr, byte function, byte[] data, int ndata )
        {
            // Without a valid key the request goes out unchanged through the inner channel.
            if ( !Aes128KeyValid )
            {
                InnerChannel.WriteRequest( device_addr, function, data, ndata );
                return;
            }

            // A fresh random IV is drawn per request and sent in clear after the ciphertext, so
            // the receiver can rebuild the same keystream.
            RndGen.GetBytes( IV );

            // The frame body is the function byte followed by the data, encrypted together. For
            // example, ndata 3 gives 4 encrypted bytes plus the 16-byte IV, 20 bytes in all; ndata
            // + 17 must fit the 4096-byte buffer.
            AesBuffer1[0] = function;
            Array.Copy( data, 0, AesBuffer1, 1, ndata );
            aes_ctr( AesBuffer1, ndata + 1, Aes128Key, IV );
            Array.Copy( IV, 0, AesBuffer1, ndata + 1, AES_BLOCK_SIZE );

            // Bit 7 marks the frame as encrypted, so address 0x05 becomes 0x85. The real function
            // travels inside the ciphertext, and the outer function is 0.
            byte crypto_addr = (byte)(device_addr | 0x80);
            InnerChannel.WriteRequest( crypto_addr, 0, AesBuffer1, ndata + 1 + AES_BLOCK_SIZE );

            // The clear bytes are printed from data, since AesBuffer1 now holds ciphertext.
            if ( LogFile != null )
            {
                LogFile.WriteLine("{0} - REQ [{1}->{2}byte]:", DateTime.Now.ToString("HH:mm:ss.fff"), ndata + 2, ndata + 3 + AES_BLOCK_SIZE );
                LogFile.Write("  IV: ");
                for ( int i = 0; i < AES_BLOCK_SIZE; i++ )
                    LogFile.Write("{0:x2} ", IV[i] );
                LogFile.WriteLine();
                LogFile.Write("  Clear: {0:x2} __ | {1:x2} ", device_addr, function );
                for ( int i = 0; i < ndata; i++ ) LogFile.Write("{0:x2} ", data[i] );
                LogFile.WriteLine("");
                LogFile.Write("  Crypto:{0:x2} {1:x2} | ", crypto_addr, 0x00 );
                for ( int i = 0; i < ndata + 1 + AES_BLOCK_SIZE; i++ )
                    LogFile.Write("{0:x2} ", AesBuffer1[i] );
                LogFile.WriteLine("");
                LogFile.Flush();
            }
        }

        public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms)
        {
            if ( !Aes128KeyValid )
                return InnerChannel.ReadReply( device_addr, function, data_out, ndata_out, additional_timeout_ms );

            byte crypto_addr = (byte)(device_addr | 0x80);

            // The expected reply size mirrors the request frame: function byte, ndata_out data
            // bytes and trailing IV, read from the marked address with outer function 0.
            ReplyResult res = InnerChannel.ReadReply( crypto_addr, 0x00, AesBuffer1, ndata_out + 1 + AES_BLOCK_SIZE, additional_timeout_ms);
            // Errors from the inner channel are returned unchanged, and data_out is not touched.
            if ( res != ReplyResult.OK )
            {
                if ( LogFile != null )
                {
                    LogFile.WriteLine("{0} - RES: [{1}->{2}byte] (Ch:{3})", DateTime.Now.ToString("HH:mm:ss.fff"), ndata_out + 3 + AES_BLOCK_SIZE, ndata_out + 2, res );
                    LogFile.WriteLine("");
                }
                return res;
            }
            // The IV is the 16 bytes after the ciphertext. The raw frame is copied to AesBuffer2
            // because decryption overwrites AesBuffer1 in place and the log prints the ciphertext.
            Array.Copy( AesBuffer1, ndata_out + 1, IV, 0, AES_BLOCK_SIZE );
            Array.Copy( AesBuffer1, AesBuffer2, ndata_out + 1 + AES_BLOCK_SIZE );

            // CTR decryption is the same keystream XOR as encryption, with the IV taken from the
            // reply.
            aes_ctr( AesBuffer1, ndata_out + 1, Aes128Key, IV );
            // The decrypted first byte must equal the requested function; on a mismatch
            // ERROR_FUNCTION is returned and data_out is left untouched.
            if ( function != AesBuffer1[0] )
            {
                if ( LogFile != null )
                {
                    LogFile.WriteLine("{0} - RES: [{1}->{2}byte] - FUNC ({3:x2}!={4:x2})", DateTime.Now.ToString("HH:mm:ss.fff"), ndata_out + 3 + AES_BLOCK_SIZE, ndata_out + 2, function, AesBuffer1[0] );
                    LogFile.WriteLine("");
                }
                return ReplyResult.ERROR_FUNCTION;
            }
            // Only after that check are the decrypted data bytes copied out, skipping the function
            // byte.
            Array.Copy( AesBuffer1, 1, data_out, 0, ndata_out );

            if ( LogFile != null )
            {
                LogFile.WriteLine("{0} - RES: ok [{1}->{2}byte]", DateTime.Now.ToString("HH:mm:ss.fff"), ndata_out+3+AES_BLOCK_SIZE, ndata_out+2 );
                LogFile.Write("  Crypto:{0:x2} {1:x2} | ",  crypto_addr, 0x00 );
                for ( int i = 0; i < ndata_out+1+AES_BLOCK_SIZE; i++ ) LogFile.Write("{0:x2} ", AesBuffer2[i] );
                LogFile.WriteLine("");
                LogFile.Write("  Clear: {0:x2} __ | {1:x2} ",  device_addr, function );
                for ( int i = 0; i < ndata_out; i++ ) LogFile.Write("{0:x2} ", data_out[i] );
                LogFile.WriteLine("");
                LogFile.WriteLine("");
                LogFile.Flush();
            }

            return ReplyResult.OK;
        }

        public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out)
        {
            return ReadReply(device_addr, function, data_out, ndata_out, 0);
        }

        # endregion

        #region "Crypto - AES-based"

        /// <summary>Enable/disable AES framing for all subsequent request/reply pairs</summary>
        public void SetKeyValid( bool valid )
        {
            // Only the flag changes and the key bytes stay as they are, so disabling and
            // re-enabling resumes with the same key.
            Aes128KeyValid = valid;
        }

        /// <summary>Sets the AES-128 key agreed by a key exchange and enables encryption</summary>
        protected void SetSharedKey( byte[] key )
        {
            // key must hold at least 16 bytes; only the first 16 are used.
            Array.Copy( key, Aes128Key, AES_KEY_SIZE );
            Aes128KeyValid = true;
        }

        /// <summary>
        /// AesEcb is the encryptor built for aes_key_cached. aes_ctr rebuilds it whenever the key
        /// passed in differs from that copy.
        /// </summary>
        private ICryptoTransform AesEcb;
        private byte[] aes_key_cached;
        private byte[] IV = new byte[AES_BLOCK_SIZE];
        /// <summary>
        /// These are shared working buffers for request and reply frames, capping one frame,
        /// including the function byte and IV, at 4096 bytes.
        /// </summary>
        private byte[] AesBuffer1 = new byte[4096];
        private byte[] AesBuffer2 = new byte[4096];
        private byte[] Aes128Key = new byte[16];
        /// <summary>
        /// These are scratch blocks for aes_ctr: the running counter and that counter encrypted,
        /// which serves as keystream.
        /// </summary>
        private byte[] aes_counter = new byte[AES_BLOCK_SIZE];
        private byte[] aes_keystream = new byte[AES_BLOCK_SIZE];

        #endregion

        #region "Crypto - EC key exchange (ECDH P-256)"

        // Generates a new ECDH P-256 key pair, stores it for the later key derivation
        // and returns the local public point as 64 bytes (X||Y, big-endian, 32+32).
        private const int EC_COORD_SIZE = 32;
        private const int EC_PUBLIC_SIZE = 64;
        /// <summary>
        /// There are sixteen slots indexed by target. A slot holds either a platform key in
        /// LocalKeys or, on the fallback path, a raw private scalar in LocalD.
        /// </summary>
        private ECDiffieHellman[] LocalKeys = new ECDiffieHellman[16];
        private byte[][] LocalD = new byte[16][];

        public byte[] GenerateLocalKeyPair512(uint target)
        {
            // Valid targets are 0 to 15.
            if (target >= LocalKeys.Length)
                throw new Exception("Target number exceeded in GenerateLocalKeyPair512");

            // Calling again for the same target discards the earlier key pair, so only the latest
            // public key can complete the exchange.
            if (LocalKeys[target] != null)
                LocalKeys[target].Dispose();
            LocalKeys[target] = null;

            ECDiffieHellman localEc;
            try { localEc = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256); }
            catch (NotImplementedException)
            {
                // Mono has no ECDH of its own: the key pair is made with EcP256
                LocalD[target] = EcP256.NewPrivateKey(RndGen);
                return EcP256.PublicKey(LocalD[target]);
            }
            LocalKeys[target] = localEc;
            // Exporting without private parameters yields only the public point; the private
            // scalar is exported later by DeriveRawSecret.
            ECParameters localPars = localEc.ExportParameters(false);

            byte[] result = new byte[EC_PUBLIC_SIZE];
            // Each coordinate is fitted to exactly 32 bytes, so the output is always 64 bytes, X
            // then Y.
            CopyFixed(localPars.Q.X, result, 0, EC_COORD_SIZE);
            CopyFixed(localPars.Q.Y, result, EC_COORD_SIZE, EC_COORD_SIZE);
            return result;
        }

        // Derives the 128-bit key from the stored local private key and the remote
        // public point (first 16 bytes of the raw ECDH shared X coordinate),
        // releases the local key pair and enables encryption.
        public void ComputeSharedKey256(uint target, byte[] remote_public)
        {
            if (target >= LocalKeys.Length)
                throw new Exception("Target number exceeded in ComputeSharedKey256");
            if (LocalKeys[target] == null && LocalD[target] == null)
                throw new Exception("ComputeSharedKey256 called before GenerateLocalKeyPair512");
            // The peer's point must be exactly 64 bytes in the same X-then-Y layout this class
            // sends.
            if (remote_public == null || remote_public.Length != EC_PUBLIC_SIZE)
                throw new Exception(string.Format("ComputeSharedKey256: remote public key must be {0} byte", EC_PUBLIC_SIZE));

            byte[] x = new byte[EC_COORD_SIZE];
            byte[] y = new byte[EC_COORD_SIZE];
            Array.Copy(remote_public, 0, x, 0, EC_COORD_SIZE);
            Array.Copy(remote_public, EC_COORD_SIZE, y, 0, EC_COORD_SIZE);

            ECParameters remotePars = new ECParameters();
            remotePars.Curve = ECCurve.NamedCurves.nistP256;
            remotePars.Q = new ECPoint();
            remotePars.Q.X = x;
            remotePars.Q.Y = y;

            // A fallback scalar in LocalD takes precedence over a platform key. Either way, the
            // 32-byte shared X is cut to its first, most significant 16 bytes for the AES key. A
            // point not on P-256 throws here, before the slot or key changes.
            Array.Copy(LocalD[target] != null ? EcP256.SharedSecretX(LocalD[target], x, y) : DeriveRawSecret(LocalKeys[target], remotePars), 0,
                       Aes128Key, 0, 16);

            // Clearing the slot makes each key pair usable for one exchange only. A second call
            // for the same target throws until a new pair is generated.
            if (LocalKeys[target] != null) LocalKeys[target].Dispose();
            LocalKeys[target] = null;
            LocalD[target] = null;
            Aes128KeyValid = true;
        }

        // Shared secret = X coordinate of d·Q on P-256, computed by EcP256.
        private static byte[] DeriveRawSecret(ECDiffieHellman local, ECParameters remote_pars)
        {
            // The platform key only supplies its scalar; EcP256 does the multiplication, so both
            // paths yield the same raw X coordinate.
            ECParameters localPars = local.ExportParameters(true); // includes private D
            return EcP256.SharedSecretX(localPars.D, remote_pars.Q.X, remote_pars.Q.Y);
        }

        // Fit a big-endian coordinate into exactly 'size' bytes: right-justified if
        // shorter, keeping the last 'size' bytes if longer.
        private static void CopyFixed(byte[] src, byte[] dst, int offset, int size)
        {
            // Example with size 32: a 31-byte input lands at offset + 1 after one zero byte, while
            // a 33-byte input loses its first byte.
            if (src.Length > size)
            {
                Array.Copy(src, src.Length - size, dst, offset, size);
                return;
            }

            Array.Copy(src, 0, dst, offset + (size - src.Length), src.Length);
        }

        // We could but no need for a generic ctr mode
        private void aes_ctr( byte[] data, int length, byte[] key, byte[] iv )
        {
            // The ECB encryptor is cached and rebuilt only when the key bytes change, so frames
            // under one key reuse it.
            if ( AesEcb == null || aes_key_cached == null || !ByteEquals(aes_key_cached, key) )
            {
                if ( AesEcb != null ) AesEcb.Dispose();
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.KeySize = 128;
                aes.Key = key;
                AesEcb = aes.CreateEncryptor();
                aes_key_cached = (byte[])key.Clone();
            }
            // The counter starts as a copy of the IV, so iv itself is not modified.
            Array.Copy( iv, aes_counter, AES_BLOCK_SIZE );
            // Example: length 20 uses two counter blocks, all 16 keystream bytes of the first and
            // only 4 of the second.
            for ( int i = 0; i < length; i += AES_BLOCK_SIZE )
            {
                AesEcb.TransformBlock( aes_counter, 0, AES_BLOCK_SIZE, aes_keystream, 0 );
                for ( int x=0;x<AES_BLOCK_SIZE && i + x < length; x++ ) data[i+x] ^= aes_keystream[x];
                // This is a big-endian increment of the 128-bit counter: a last byte of 0xFF wraps
                // to 0 and carries into the byte before it.
                for ( int x=AES_BLOCK_SIZE-1; x>=0; x-- ) { aes_counter[x]++; if ( aes_counter[x] != 0 ) break; }
            }
        }

        private static bool ByteEquals( byte[] a, byte[] b )
        {
            if ( a.Length != b.Length ) return false;
            for ( int i=0; i < a.Length; i++ ) if ( a[i] != b[i] ) return false;
            return true;
        }

        #endregion

        #region "Private"

        private const int AES_BLOCK_SIZE = 16;
        private const int AES_KEY_SIZE = 16;
        private bool Aes128KeyValid;
        /// <summary>
        /// RndGen supplies the per-request IVs and the fallback private keys.
        /// </summary>
        private RandomNumberGenerator RndGen = RandomNumberGenerator.Create();
        private TextWriter LogFile = null;
        #endregion
    }

    # region "Ecc256Utils"

    // Managed ECDH over NIST P-256.
    // Returns the raw X coordinate of the shared point (32-byte big-endian).
    internal static class EcP256
    {
        // NIST P-256 (secp256r1) domain parameters
        private static readonly BigInteger P = Hex(
            "FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF");
        private static readonly BigInteger A = Hex(
            "FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFC");
        private static readonly BigInteger B = Hex(
            "5AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B");

        private static BigInteger Hex(string h)
        {
            // The leading "0" stops NumberStyles.HexNumber from reading a high first digit as a
            // negative two's-complement value.
            return BigInteger.Parse("0" + h, NumberStyles.HexNumber);
        }

        private static BigInteger Mod(BigInteger x, BigInteger m)
        {
            // C# % keeps the sign of x, so a negative remainder is shifted into 0..m-1; for
            // example, -3 mod 7 gives -3, then 4.
            x %= m;
            if (x.Sign < 0) x += m;
            return x;
        }

        private static BigInteger Inv(BigInteger a)
        {
            // The inverse comes from Fermat's little theorem, a^(P-2) mod P, which holds because P
            // is prime; an input of zero yields zero.
            return BigInteger.ModPow(Mod(a, P), P - 2, P);
        }

        // Affine point addition; the bool flags mark the point at infinity.
		// Returns whether the result (rx, ry) is the point at infinity.
        private static bool Add(bool inf, BigInteger px, BigInteger py,
                                bool qinf, BigInteger qx, BigInteger qy,
                                out BigInteger rx, out BigInteger ry)
        {
            // Infinity is the identity: adding it returns the other point unchanged.
            if (inf) { rx = qx; ry = qy; return qinf; }
            if (qinf) { rx = px; ry = py; return false; }

            BigInteger slope;
            if (px == qx)
            {
                // Equal x with y values summing to zero mod P means one point is the other's
                // negation, so the sum is infinity. Otherwise equal x means equal points, and the
                // doubling tangent slope is used.
                if (Mod(py + qy, P) == 0) { rx = 0; ry = 0; return true; }
                slope = Mod((3 * px * px + A) * Inv(2 * py), P);
            }
            else
            {
                slope = Mod((qy - py) * Inv(qx - px), P);
            }
            // These are the affine chord-and-tangent formulas, with each result reduced into
            // 0..P-1.
            rx = Mod(slope * slope - px - qx, P);
            ry = Mod(slope * (px - rx) - py, P);
            return false;
        }

        // ECDH on P-256: returns the X coordinate of d·Q as a fixed 32-byte
        // big-endian value (leading zeros kept).
        public static byte[] SharedSecretX(byte[] d, byte[] qx, byte[] qy)
        {
            BigInteger scalar = FromBE(d);
            BigInteger bx     = FromBE(qx);
            BigInteger by     = FromBE(qy);

            // Off-curve peer points are refused with CryptographicException before any
            // multiplication.
            if (!IsOnCurve(bx, by))
                throw new CryptographicException("Remote public point is not on P-256");

            BigInteger x, y;
            Mul(scalar, bx, by, out x, out y);
            return ToBE32(x);
        }

        // Base point and order of P-256
        private static readonly BigInteger Gx = Hex(
            "6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296");
        private static readonly BigInteger Gy = Hex(
            "4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5");
        private static readonly BigInteger N = Hex(
            "FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551");

        // A random private key 1..N-1 (32-byte big-endian)
        public static byte[] NewPrivateKey(RandomNumberGenerator rng)
        {
            byte[] r = new byte[40];
            rng.GetBytes(r);
            // Forty random bytes are reduced mod N-1 and then raised by one, giving 1..N-1. The 64
            // bits beyond the 256-bit range keep the modulo bias negligible.
            return ToBE32(1 + FromBE(r) % (N - 1));
        }

        // The public point d·G as X||Y (32+32 bytes big-endian)
        public static byte[] PublicKey(byte[] d)
        {
            BigInteger x, y;
            // This is the same double-and-add as SharedSecretX, with the base point G in place of
            // a peer's point.
            Mul(FromBE(d), Gx, Gy, out x, out y);
            byte[] q = new byte[64];
            Array.Copy(ToBE32(x), 0, q, 0, 32);
            Array.Copy(ToBE32(y), 0, q, 32, 32);
            return q;
        }

        // k·(bx, by); (x, y) stays (0, 0) for the point at infinity
        private static void Mul(BigInteger scalar, BigInteger bx, BigInteger by, out BigInteger x, out BigInteger y)
        {
            // "point at infinity" state of R is represented by (inf,0,0).
            bool accInf = true;
            x = 0; y = 0;
            bool baseInf = false;
            BigInteger bxx = bx, byy = by;

            // Right-to-left double-and-add over the scalar bits.
            for (BigInteger n = scalar; n > 0; n >>= 1)
            {
                // Example, scalar 5 (binary 101): bit 0 adds B, giving B. The base then doubles to
                // 2B and 4B, and bit 2 adds 4B, giving 5B.
                if (!n.IsEven)
                    accInf = Add(accInf, x, y, baseInf, bxx, byy, out x, out y);
                // A scalar of 0 skips the loop, leaving the infinity state (0, 0).
                baseInf = Add(baseInf, bxx, byy, baseInf, bxx, byy, out bxx, out byy);
            }
        }

        // Checks 0 <= x,y < p and y^2 = x^3 + a*x + b (mod p).
        private static bool IsOnCurve(BigInteger x, BigInteger y)
        {
            // Coordinates must already be reduced; a value of P or more is refused rather than
            // reduced.
            if (x.Sign < 0 || y.Sign < 0 || x >= P || y >= P) return false;
            return Mod(y * y - (x * x * x + A * x + B), P) == 0;
        }

        private static BigInteger FromBE(byte[] b)
        {
            // Bytes are reversed because BigInteger reads little-endian. For example, {0x80}
            // becomes {0x80, 0x00}, which is 128 rather than -128.
            byte[] le = new byte[b.Length + 1];              // +1 => non-negative
            for (int i = 0; i < b.Length; i++) le[i] = b[b.Length - 1 - i];
            le[b.Length] = 0;
            return new BigInteger(le);
        }

        private static byte[] ToBE32(BigInteger v)
        {
            // ToByteArray is little-endian two's complement and may add a 0x00 sign byte when the
            // top bit is set. After that byte is stripped, the bytes are written right-justified,
            // keeping leading zeros, and anything beyond 32 bytes is dropped.
            byte[] le = v.ToByteArray();
            int sz = le.Length;
            if (sz > 1 && le[sz - 1] == 0) sz--;             // strip sign byte
            byte[] be = new byte[32];
            for (int i = 0; i < sz && i < 32; i++)
                be[32 - 1 - i] = le[i];
            return be;
        }
    }
	    #endregion
}
