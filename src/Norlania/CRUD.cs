/*
 * Encrypts and decrypts byte arrays, files and strings with single DES, using the ASCII bytes of
 * one built-in string as both the key and the IV. Every call builds a fresh encryptor or decryptor
 * through CreateEncryptor or CreateDecryptor, which set the key lazily. The public methods then
 * either push data through a CryptoStream into a file or run TransformFinalBlock over the whole
 * buffer, and convert strings to and from uppercase hex.
 */
using System.IO;
using System.Security.Cryptography;

// Encrypt-Decrypt of files
namespace Norlania
{
    internal static class CrUD
    {
        private static string cr1_k;
        private static byte Atoi(byte c)
        {
            if (c >= '0' && c <= '9') return (byte)(c - '0');
            if (c >= 'A' && c <= 'F') return (byte)(c - 'A' + 10);
            if (c >= 'a' && c <= 'f') return (byte)(c - 'a' + 10);
            return 0;
        }
        private static void Init()
        {
            // 8 characters DES key
            cr1_k = "CHANGEME";
        }

        private static ICryptoTransform CreateEncryptor()
        {
            if (cr1_k == null) Init();
            // Mode and padding stay at the library defaults, CBC with PKCS7, so the output length
            // is always a multiple of 8 bytes.
            using (DES tdes = DES.Create())
            {
                // cr1_k must encode to exactly 8 ASCII bytes, which is both the DES key size and
                // the block size, or these assignments throw.
                tdes.Key = System.Text.Encoding.ASCII.GetBytes(cr1_k);
                tdes.IV = System.Text.Encoding.ASCII.GetBytes(cr1_k);
                return tdes.CreateEncryptor();
            }
        }
        private static ICryptoTransform CreateDecryptor()
        {
            if (cr1_k == null) Init();
            using (DES tdes = DES.Create())
            {
                tdes.Key = System.Text.Encoding.ASCII.GetBytes(cr1_k);
                tdes.IV = System.Text.Encoding.ASCII.GetBytes(cr1_k);
                return tdes.CreateDecryptor();
            }
        }

        public static void Encrypt(byte[] buffer, string dest_file)
        {
            FileStream fso = new FileStream(dest_file, FileMode.Create);
            // Closing the CryptoStream writes the final padded block and also closes fso.
            CryptoStream cs = new CryptoStream(fso, CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(buffer, 0, buffer.Length);
            cs.Close();
            fso.Close();
        }

        /// <summary>
        /// Encrypts the ASCII bytes in a single TransformFinalBlock call; a 5-character string pads
        /// to 8 bytes and comes out as 16 hex characters.
        /// </summary>
        public static string EncryptString(string s)
        {
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(s);
            byte[] b = CreateEncryptor().TransformFinalBlock(buffer, 0, buffer.Length);
            var builder = new System.Text.StringBuilder();
            for (int i = 0; i < b.Length; i++)
            {
                builder.AppendFormat("{0:X2}", b[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A padding error from corrupt or wrongly keyed input throws before dest_file is created.
        /// No tag is checked here, so failures appear as exceptions rather than a null or false
        /// result.
        /// </summary>
        public static void Decrypt(byte[] buffer, string dest_file)
        {
            var b = CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length);
            FileStream fso = new FileStream(dest_file, FileMode.Create);
            fso.Write(b, 0, b.Length);
            fso.Close();
        }

        public static Stream Decrypt(string source_file)
        {
            byte[] buffer = System.IO.File.ReadAllBytes(source_file);
            var b = CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length);
            var memfile = new MemoryStream(b);

            return memfile;

        }

        /// <summary>
        /// Uses the same hex decoding as CrUA.DecryptString: digits are read in pairs with the high
        /// nibble first, non-hex characters count as 0, and an odd trailing character is dropped.
        /// </summary>
        public static string DecryptString(string s)
        {
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(s);
            byte[] inbuff = new byte[buffer.Length / 2];
            for (int i = 0; i < inbuff.Length; i++)
            {
                byte b1 = Atoi(buffer[i * 2 + 0]);
                byte b2 = Atoi(buffer[i * 2 + 1]);
                inbuff[i] = (byte)(b2 | (b1 << 4));
            }

            byte[] b = CreateDecryptor().TransformFinalBlock(inbuff, 0, inbuff.Length);
            return System.Text.Encoding.ASCII.GetString(b);
        }
    }
}
