/*
 * Encrypts byte arrays, files and strings with AES-256-CBC and adds an HMAC-SHA256 tag, using two
 * keys that PBKDF2 stretches from one of two built-in password strings. Each public entry point
 * first calls Init if its key is unset. It then passes either the data key (cr2_k) or the config
 * key (cr2_k_cfg) to SimpleEncryptWithPassword or SimpleDecryptWithPassword, and moves the result
 * to or from a file, a stream or an uppercase hex string. The password layer derives the keys from
 * fresh random salts and stores those salts as the message's cleartext prefix, while SimpleEncrypt
 * and SimpleDecrypt handle the IV, the cipher and the tag. The finished layout is cryptSalt(8) |
 * authSalt(8) | IV(16) | ciphertext | tag(32).
 */
using System;
using System.IO;
using System.Security.Cryptography;

//Шифрование
// Encrypt-Decrypt with password-derived keys
namespace Norlania
{
    internal static class CrUA
    {
        /// <summary>
        /// AES block size in bits, which is 16 bytes; this is also the IV length that SimpleDecrypt
        /// reads back.
        /// </summary>
        private static readonly int BlockBitSize = 128;
        /// <summary>
        /// Bit length of both the AES key and the HMAC key, so every key array must be exactly 32
        /// bytes or the Simple* methods throw.
        /// </summary>
        private static readonly int KeyBitSize = 256;

        /// <summary>
        /// Each PBKDF2 salt is 8 bytes, and the two salts together form the 16-byte cleartext
        /// prefix.
        /// </summary>
        private static readonly int SaltBitSize = 64;
        /// <summary>
        /// PBKDF2 round count. Encryption and decryption must use the same value, otherwise the
        /// derived keys differ and the tag check fails.
        /// </summary>
        private static readonly int Iterations = 10000;
        private static readonly int MinPasswordLength = 12;

        /// <summary>
        /// Password for general data, used by Encrypt, Decrypt, EncryptString and DecryptString.
        /// </summary>
        private static string cr2_k;

        /// <summary>
        /// Password for config files, used only by EncryptCfg and DecryptCfg; data written under
        /// one password cannot be read under the other.
        /// </summary>
        private static string cr2_k_cfg;

        /// <summary>
        /// Maps one ASCII hex digit of either case to its value 0–15. Any other byte yields 0, so
        /// malformed hex decodes without raising an error.
        /// </summary>
        private static byte Atoi(byte c)
        {
            if (c >= '0' && c <= '9') return (byte)(c - '0');
            if (c >= 'A' && c <= 'F') return (byte)(c - 'A' + 10);
            if (c >= 'a' && c <= 'f') return (byte)(c - 'a' + 10);
            return 0;
        }

        /// <summary>
        /// Sets both passwords at once. Callers test only the field they need for null, so the
        /// first public call of either kind fills both fields.
        /// </summary>
        private static void Init()
        {
            cr2_k = "REPLACE_WITH_DATA_KEY";

            cr2_k_cfg = "REPLACE_WITH_CONFIG_KEY";
        }


        /// <summary>
        /// Derives the AES key and the HMAC key from the same password with two separate random
        /// salts, and records both salts so the decrypting side can rebuild the same keys.
        /// </summary>
        private static byte[] SimpleEncryptWithPassword(byte[] secretMessage, string key)
        {
            var password = key;

            // Rejects null, blank and short passwords before doing any key work.
            if (string.IsNullOrWhiteSpace(password) || password.Length < MinPasswordLength)
                throw new ArgumentException(string.Format("Must have a password of at least {0} characters!", MinPasswordLength), "password");
            if (secretMessage == null || secretMessage.Length == 0)
                throw new ArgumentException("Secret Message Required!", "secretMessage");

            // Room for both salts, 8 + 8 = 16 bytes, with the crypt salt first and the auth salt
            // second.
            byte[] nonSecretPayload = new byte[(SaltBitSize / 8) * 2];
            int sizeOfCopiedNonSecretPayload = 0;

            byte[] cryptKey;
            // This constructor generates a random 8-byte salt itself, and the code reads it back
            // through the Salt property.
            using (var PBKDF2watcher = new Rfc2898DeriveBytes(password, SaltBitSize / 8, Iterations, HashAlgorithmName.SHA1))
            {
                var cryptKeySalt = PBKDF2watcher.Salt;
                cryptKey = PBKDF2watcher.GetBytes(KeyBitSize / 8);
                Array.Copy(cryptKeySalt, 0, nonSecretPayload, sizeOfCopiedNonSecretPayload, cryptKeySalt.Length);
                sizeOfCopiedNonSecretPayload += cryptKeySalt.Length;
            }

            // Use the Password and HMAC Salt as the password for our PBKDF2 key derivation
            byte[] authKey;
            using (var PBKDF2watcher = new Rfc2898DeriveBytes(password, SaltBitSize / 8, Iterations, HashAlgorithmName.SHA1))
            {
                var authKeySalt = PBKDF2watcher.Salt;
                authKey = PBKDF2watcher.GetBytes(KeyBitSize / 8);
                // The auth salt is copied at offset 8, right after the crypt salt, which is the
                // order SimpleDecryptWithPassword reads them in.
                Array.Copy(authKeySalt, 0, nonSecretPayload, sizeOfCopiedNonSecretPayload, authKeySalt.Length);
            }

            return SimpleEncrypt(secretMessage, cryptKey, authKey, nonSecretPayload);
        }


        /// <summary>
        /// Encrypts with a fresh random IV and appends an HMAC over everything written before it.
        /// For example, a 5-byte message pads to 16 bytes of ciphertext, giving 16 + 16 + 16 + 32 =
        /// 80 bytes in total.
        /// </summary>
        private static byte[] SimpleEncrypt(byte[] secretMessage, byte[] cryptKey, byte[] authKey, byte[] nonSecretPayload)
        {
            if (cryptKey == null || cryptKey.Length != KeyBitSize / 8)
                throw new ArgumentException(string.Format("Key needs to be {0} bit!", KeyBitSize), "cryptKey");

            if (authKey == null || authKey.Length != KeyBitSize / 8)
                throw new ArgumentException(string.Format("Key needs to be {0} bit!", KeyBitSize), "authKey");

            if (secretMessage == null || secretMessage.Length < 1)
                throw new ArgumentException("Secret Message Required!", "secretMessage");

            // A null payload becomes empty, and the output then starts directly with the IV.
            nonSecretPayload = nonSecretPayload ?? new byte[] { };

            byte[] cipherText;
            byte[] Iv;

            using (var aes = Aes.Create())
            {
                aes.KeySize = KeyBitSize;
                aes.BlockSize = BlockBitSize;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // Use random IV
                aes.GenerateIV();
                // The IV is kept because it has to be written into the output for decryption to
                // work.
                Iv = aes.IV;

                using (var encrypter = aes.CreateEncryptor(cryptKey, Iv))
                using (var cipherStream = new MemoryStream())
                {
                    // The crypto stream and writer must be disposed before the ToArray call below,
                    // because disposal writes the final PKCS7-padded block; reading any earlier
                    // would lose that block.
                    using (var cryptoStream = new CryptoStream(cipherStream, encrypter, CryptoStreamMode.Write))
                    using (var binaryWriter = new BinaryWriter(cryptoStream))
                    {
                        //Encrypt data
                        binaryWriter.Write(secretMessage);
                    }

                    // The ciphertext length is always a whole number of 16-byte blocks, and a
                    // 16-byte message gets a full padding block and becomes 32 bytes.
                    cipherText = cipherStream.ToArray();
                }

            }

            // Assemble encrypted message and add authentication
            using (var hmac = new HMACSHA256(authKey))
            using (var encryptedStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(encryptedStream))
                {
                    //Prepend non-secret payload if any
                    binaryWriter.Write(nonSecretPayload);
                    //Prepend IV
                    binaryWriter.Write(Iv);
                    //Write Ciphertext
                    binaryWriter.Write(cipherText);
                    // Flushes the writer so that ToArray sees every byte written so far; the tag
                    // therefore covers the payload, IV and ciphertext but not itself.
                    binaryWriter.Flush();

                    //Authenticate all data
                    var tag = hmac.ComputeHash(encryptedStream.ToArray());
                    // Postpend tag
                    binaryWriter.Write(tag);
                }
                // The returned array is payload | IV | ciphertext | 32-byte tag.
                return encryptedStream.ToArray();
            }

        }

        /// <summary>
        /// Checks the trailing tag over everything before it and decrypts only if the tag matches.
        /// nonSecretPayloadLength tells it how many leading bytes to skip before the IV.
        /// </summary>
        private static byte[] SimpleDecrypt(byte[] encryptedMessage, byte[] cryptKey, byte[] authKey,
                int nonSecretPayloadLength)
        {


            if (cryptKey == null || cryptKey.Length != KeyBitSize / 8)
                throw new ArgumentException(string.Format("CryptKey needs to be {0} bit!", KeyBitSize), "cryptKey");

            if (authKey == null || authKey.Length != KeyBitSize / 8)
                throw new ArgumentException(string.Format("AuthKey needs to be {0} bit!", KeyBitSize), "authKey");

            if (encryptedMessage == null || encryptedMessage.Length == 0)
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");

            using (var hmac = new HMACSHA256(authKey))
            {
                // 32 bytes, the output size of HMAC-SHA256.
                var sentTag = new byte[hmac.HashSize / 8];
                //Calculate Tag
                var calcTag = hmac.ComputeHash(encryptedMessage, 0, encryptedMessage.Length - sentTag.Length);
                var ivLength = (BlockBitSize / 8);

                // The minimum accepted length is tag + payload + IV, for example 32 + 16 + 16 = 64
                // bytes, and shorter messages return null.
                if (encryptedMessage.Length < sentTag.Length + nonSecretPayloadLength + ivLength)
                    return null;

                //Grab Sent Tag
                Array.Copy(encryptedMessage, encryptedMessage.Length - sentTag.Length, sentTag, 0, sentTag.Length);

                //Compare Tag with constant time comparison
                var compare = 0;
                // ORs together the XOR of every byte pair, so compare ends at zero only when all
                // 32 bytes match. The loop always covers every byte instead of stopping at the
                // first difference.
                for (var i = 0; i < sentTag.Length; i++)
                    compare |= sentTag[i] ^ calcTag[i];

                //if message doesn't authenticate return null
                if (compare != 0)
                    return null;

                using (var aes = Aes.Create())
                {
                    aes.KeySize = KeyBitSize;
                    aes.BlockSize = BlockBitSize;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    // Grab IV from message
                    var iv = new byte[ivLength];
                    // The IV sits directly after the payload, which is offset 16 for password
                    // messages.
                    Array.Copy(encryptedMessage, nonSecretPayloadLength, iv, 0, iv.Length);

                    // The ciphertext length is the total minus payload, IV and tag; for the
                    // 80-byte example that is 80 − 16 − 16 − 32 = 16 bytes.
                    using (var decrypter = aes.CreateDecryptor(cryptKey, iv))
                    using (var plainTextStream = new MemoryStream())
                    {
                        // Disposing this stream before ToArray processes the last block and strips
                        // the padding. This step runs only after the tag has matched, so a wrong
                        // password yields null rather than a padding exception.
                        using (var decrypterStream = new CryptoStream(plainTextStream, decrypter, CryptoStreamMode.Write))
                        using (var binaryWriter = new BinaryWriter(decrypterStream))
                        {
                            //decrypt cipher text from message
                            binaryWriter.Write(
                                encryptedMessage,
                                nonSecretPayloadLength + iv.Length,
                                encryptedMessage.Length - nonSecretPayloadLength - iv.Length - sentTag.Length
                            );
                        }
                        //Return Plain Text
                        return plainTextStream.ToArray();
                    }
                }
            }

        }

        /// <summary>
        /// Reads the two salts from the message's first 16 bytes and re-derives both keys exactly
        /// as encryption did. It then hands the whole message to SimpleDecrypt with a payload
        /// length of 16.
        /// </summary>
        private static byte[] SimpleDecryptWithPassword(byte[] encryptedMessage, string key)
        {
            var password = key;

            if (string.IsNullOrWhiteSpace(password) || password.Length < MinPasswordLength)
                throw new ArgumentException(string.Format("Must have a password of at least {0} characters!", MinPasswordLength), "password");
            if (encryptedMessage == null || encryptedMessage.Length == 0)
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");

            byte[] cryptSalt = new byte[SaltBitSize / 8];
            byte[] authSalt = new byte[SaltBitSize / 8];
            // The salt order must match SimpleEncryptWithPassword, with the crypt salt at offset 0
            // and the auth salt at offset 8.
            Array.Copy(encryptedMessage, 0, cryptSalt, 0, cryptSalt.Length);
            Array.Copy(encryptedMessage, cryptSalt.Length, authSalt, 0, authSalt.Length);

            byte[] cryptKey;
            using (var PBKDF2watcher = new Rfc2898DeriveBytes(password, cryptSalt, Iterations, HashAlgorithmName.SHA1))
            {
                cryptKey = PBKDF2watcher.GetBytes(KeyBitSize / 8);
            }

            byte[] authKey;
            using (var PBKDF2watcher = new Rfc2898DeriveBytes(password, authSalt, Iterations, HashAlgorithmName.SHA1))
            {
                authKey = PBKDF2watcher.GetBytes(KeyBitSize / 8);
            }

            return SimpleDecrypt(encryptedMessage, cryptKey, authKey, cryptSalt.Length + authSalt.Length);
        }

        /// <summary>
        /// Encrypts with the data password and writes the result to dest_file, creating or
        /// truncating the file. It always returns true, and any failure surfaces as an exception.
        /// </summary>
        public static bool Encrypt(byte[] plain_text, string dest_file)
        {
            if (cr2_k == null) Init();

            var fso = new FileStream(dest_file, FileMode.Create);
            byte[] buffer = SimpleEncryptWithPassword(plain_text, cr2_k);
            fso.Write(buffer, 0, buffer.Length);
            fso.Close();

            return (true);
        }
        /// <summary>
        /// Same as Encrypt but uses the config password.
        /// </summary>
        public static bool EncryptCfg(byte[] plain_text, string dest_file)
        {
            if (cr2_k_cfg == null) Init();

            var fso = new FileStream(dest_file, FileMode.Create);
            byte[] buffer = SimpleEncryptWithPassword(plain_text, cr2_k_cfg);
            fso.Write(buffer, 0, buffer.Length);
            fso.Close();

            return (true);
        }

        /// <summary>
        /// Encrypts the string's ASCII bytes and returns two uppercase hex digits per byte, so a
        /// 5-character string becomes the 80-byte message, or 160 hex characters.
        /// </summary>
        public static string EncryptString(string s)
        {
            if (cr2_k == null) Init();

            // ASCII encoding replaces non-ASCII characters with '?', so strings containing them do
            // not round-trip.
            byte[] buffer = SimpleEncryptWithPassword(System.Text.Encoding.ASCII.GetBytes(s), cr2_k);
            var builder = new System.Text.StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                builder.AppendFormat("{0:X2}", buffer[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads the whole file, decrypts it with the data password and returns the plaintext in a
        /// memory stream, or null if the tag does not match.
        /// </summary>
        public static Stream Decrypt(string src_file)
        {
            if (cr2_k == null) Init();

            byte[] buffer = System.IO.File.ReadAllBytes(src_file);
            var b = SimpleDecryptWithPassword(buffer, cr2_k);
            if (b == null) return null;
            var memfile = new MemoryStream(b);

            return memfile;
        }
        /// <summary>
        /// Config-password counterpart of Decrypt(string).
        /// </summary>
        public static Stream DecryptCfg(string src_file)
        {
            if (cr2_k_cfg == null) Init();

            byte[] buffer = System.IO.File.ReadAllBytes(src_file);
            var b = SimpleDecryptWithPassword(buffer, cr2_k_cfg);
            if (b == null) return null;
            var memfile = new MemoryStream(b);

            return memfile;
        }


        /// <summary>
        /// Returns false on a tag mismatch before opening dest_file, so no output file is created
        /// in that case. Otherwise it writes the plaintext and returns true.
        /// </summary>
        public static bool Decrypt(byte[] cipher_text, string dest_file)
        {
            if (cr2_k == null) Init();

            var b = SimpleDecryptWithPassword(cipher_text, cr2_k);
            if (b == null)
            {
                return false;//can't auth
            }

            var fso = new FileStream(dest_file, FileMode.Create);
            fso.Write(b, 0, b.Length);
            fso.Close();
            return true;

        }

        /// <summary>
        /// Reverses EncryptString: each pair of hex digits becomes one byte, and the bytes are then
        /// decrypted and read as ASCII. Returns null if the tag does not match.
        /// </summary>
        public static string DecryptString(string s)
        {
            if (cr2_k == null) Init();

            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(s);
            // Integer division silently drops a trailing odd character.
            byte[] inbuff = new byte[buffer.Length / 2];
            for (int i = 0; i < inbuff.Length; i++)
            {
                byte b1 = Atoi(buffer[i * 2 + 0]);
                byte b2 = Atoi(buffer[i * 2 + 1]);
                // The first digit is the high nibble, so "4F" gives 4 << 4 | 15 = 0x4F.
                inbuff[i] = (byte)(b2 | (b1 << 4));
            }

            var b = SimpleDecryptWithPassword(inbuff, cr2_k);
            if (b == null) return null;
            return System.Text.Encoding.ASCII.GetString(b);
        }
    }
}
