/*
 * Encrypts and decrypts byte buffers, files and hex strings with DES, using one key string that
 * Init must set before any other call. Every transform takes both its key and its IV from that
 * string, so output of Encrypt or EncryptString decrypts back through the Decrypt overloads or
 * DecryptString.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Norlania
{
	static class CrUt
	{
		static string cr1_k;

		/// <summary>
		/// Turns one ASCII hex digit into its value, e.g. 'b' gives 11; any other character yields
		/// 0 instead of failing.
		/// </summary>
		static byte Atoi(byte c)
		{
			if (c >= '0' && c <= '9') return (byte)(c - 48);
			if (c >= 'A' && c <= 'F') return (byte)(c - 'A' + 10);
			if (c >= 'a' && c <= 'f') return (byte)(c - 'a' + 10);
			return 0;
		}

		/// <summary>
		/// Must run before the encrypt and decrypt methods; its eight ASCII characters give the
		/// 8-byte key and IV that DES needs.
		/// </summary>
		public static void Init()
		{
			// initialisierung nicht vergessen, wenn sicherheitsrelevante funktionen genutzt werden sollen

			// String in Klartext erstellen
			cr1_k = "";
			cr1_k += "C";
			cr1_k += "H";
			cr1_k += "A";
			cr1_k += "N";
			cr1_k += "G";
			cr1_k += "E";
			cr1_k += "M";
			cr1_k += "E";
		}

		static ICryptoTransform CreateEncryptor()
		{
			return new DESCryptoServiceProvider {Key = Encoding.ASCII.GetBytes(cr1_k), IV = Encoding.ASCII.GetBytes(cr1_k)}.CreateEncryptor();
		}

		static ICryptoTransform CreateDecryptor()
		{
			return new DESCryptoServiceProvider {Key = Encoding.ASCII.GetBytes(cr1_k), IV = Encoding.ASCII.GetBytes(cr1_k)}.CreateDecryptor();
		}

		/// <summary>
		/// Overwrites dest_file with the encrypted buffer; closing the CryptoStream before the file
		/// flushes the final padded block.
		/// </summary>
		public static void Encrypt(byte[] buffer, string dest_file)
		{
			var fs = new FileStream(dest_file, FileMode.Create);
			var crystream = new CryptoStream(fs, CreateEncryptor(), CryptoStreamMode.Write);
			crystream.Write(buffer, 0, buffer.Length);
			crystream.Close();
			fs.Close();
		}

		/// <summary>
		/// Returns the ciphertext as uppercase hex, two characters per byte, so a 5-byte input
		/// padded to one 8-byte block gives 16 characters.
		/// </summary>
		public static string EncryptString(string s)
		{
			var bytes = Encoding.ASCII.GetBytes(s);
			var actual = CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
			var sb = new StringBuilder();
			for (var i = 0; i < actual.Length; i++)
				sb.AppendFormat("{0:X2}", actual[i]);

			return sb.ToString();
		}

		public static void Decrypt(byte[] buffer, string dest_file)
		{
			var fs = new FileStream(dest_file, FileMode.Create);
			var crystream = new CryptoStream(fs, CreateDecryptor(), CryptoStreamMode.Write);
			crystream.Write(buffer, 0, buffer.Length);
			crystream.Close();
			fs.Close();
		}

		/// <summary>
		/// Reads the whole file and decrypts it in memory, with the stream positioned at the start.
		/// </summary>
		public static Stream Decrypt(string source_file)
		{
			var actual = File.ReadAllBytes(source_file);
			return new MemoryStream(CreateDecryptor().TransformFinalBlock(actual, 0, actual.Length));

		}

		/// <summary>
		/// Parses hex pairs high nibble first, so "4A" gives 0x4A; an odd trailing character is
		/// ignored.
		/// </summary>
		public static string DecryptString(string s)
		{
			var bytes = Encoding.ASCII.GetBytes(s);
			var bytes2 = new byte[bytes.Length / 2];

			for (var i = 0; i < bytes2.Length; i++)
			{
				var a = Atoi(bytes[i * 2]);
				var b = Atoi(bytes[i * 2 + 1]);
				bytes2[i] = (byte)(b | a << 4);
			}

			var bytes3 = CreateDecryptor().TransformFinalBlock(bytes2, 0, bytes2.Length);
			return Encoding.ASCII.GetString(bytes3);
		}

	}
}
