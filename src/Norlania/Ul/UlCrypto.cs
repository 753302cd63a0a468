/*
 * Provides the primitives behind user level login: hex conversion, buffer wiping and comparison,
 * Argon2id for checking a password against a level's pc digest, and PBKDF2-SHA256 with HMAC-SHA256
 * for answering a target's challenge. VerifyOffline hashes with the level's pc settings and
 * compares the result. DeriveMcuKey and ComputeUlToken derive a 32-byte key from the mcu settings,
 * and the token is the HMAC of the target's nonce under that key. Password bytes and intermediate
 * keys are zeroed in finally blocks once used.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;

namespace Norlania.Ul
{
	/// <summary>
	/// Key derivation and token helpers for the user level login.
	/// </summary>
	public static class UlCrypto
	{
		/// <summary>hex string to bytes, null if empty, odd length or not hex.</summary>
		public static byte[] TryHexToBytes(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return null;
			}
			// Odd lengths are rejected before allocation: "0aF3" gives { 0x0a, 0xf3 }, while "abc"
			// gives null.
			if ((s.Length & 1) != 0)
			{
				return null;
			}
			byte[] data = new byte[s.Length / 2];
			for (int i = 0; i < data.Length; i++)
			{
				int hi = HexDigit(s[i * 2]);
				int lo = HexDigit(s[i * 2 + 1]);
				if (hi < 0 || lo < 0)
				{
					return null;
				}
				data[i] = (byte)((hi << 4) | lo);
			}
			return data;
		}

		private static int HexDigit(char c)
		{
			if (c >= '0' && c <= '9')
			{
				return c - '0';
			}
			if (c >= 'a' && c <= 'f')
			{
				return c - 'a' + 10;
			}
			if (c >= 'A' && c <= 'F')
			{
				return c - 'A' + 10;
			}
			return -1;
		}

		public static string BytesToHex(byte[] data)
		{
			if (data == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder(data.Length * 2);
			for (int i = 0; i < data.Length; i++)
			{
				// Output is always lowercase with two digits per byte, so a valid hex string comes
				// back lowercased after TryHexToBytes and BytesToHex.
				sb.Append(data[i].ToString("x2", CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		public static byte[] ToUtf8(string password)
		{
			if (password == null)
			{
				// A null password becomes an empty array, so the KDFs below receive a buffer
				// instead of throwing.
				return new byte[0];
			}
			return Encoding.UTF8.GetBytes(password);
		}

		/// <summary>constant time comparison.</summary>
		public static bool FixedTimeEquals(byte[] a, byte[] b)
		{
			if (a == null || b == null)
			{
				return false;
			}
			// Only a length difference returns early. For equal lengths every byte is visited and
			// the differences are ORed together, so the time does not depend on where the first
			// mismatch is.
			if (a.Length != b.Length)
			{
				return false;
			}
			int diff = 0;
			for (int i = 0; i < a.Length; i++)
			{
				diff |= a[i] ^ b[i];
			}
			return diff == 0;
		}

		public static void Zero(byte[] data)
		{
			if (data == null)
			{
				return;
			}
			// Clears in place, which is how callers wipe the passwords and keys they own; null is
			// ignored so that finally blocks can pass buffers that were never set.
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = 0;
			}
		}

		public static byte[] Argon2idHash(byte[] password, byte[] salt, int m_kib, int t, int p, int out_len)
		{
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}
			if (salt == null)
			{
				throw new ArgumentNullException("salt");
			}
			// Checked here so that bad parameters raise a named argument exception before the
			// library object is created.
			if (p < 1)
			{
				throw new ArgumentOutOfRangeException("p", "Argon2id p must be >= 1");
			}
			if (t < 1)
			{
				throw new ArgumentOutOfRangeException("t", "Argon2id t must be >= 1");
			}
			if (m_kib < 8 * p)
			{
				throw new ArgumentOutOfRangeException("m_kib", "Argon2id m_kib must be >= 8*p");
			}
			if (out_len < 4)
			{
				throw new ArgumentOutOfRangeException("out_len");
			}
			using (Argon2id argon = new Argon2id(password))
			{
				argon.Salt = salt;
				argon.DegreeOfParallelism = p;
				// MemorySize is given m_kib as is, in KiB.
				argon.MemorySize = m_kib;
				argon.Iterations = t;
				return argon.GetBytes(out_len);
			}
		}

		public static byte[] Pbkdf2Sha256(byte[] password, byte[] salt, int iter, int out_len)
		{
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}
			if (salt == null)
			{
				throw new ArgumentNullException("salt");
			}
			if (iter < 1)
			{
				throw new ArgumentOutOfRangeException("iter");
			}
			if (out_len < 4)
			{
				throw new ArgumentOutOfRangeException("out_len");
			}
			// Uses the SHA256 overload, since Rfc2898DeriveBytes defaults to SHA1.
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, iter, HashAlgorithmName.SHA256))
			{
				return kdf.GetBytes(out_len);
			}
		}

		public static byte[] HmacSha256(byte[] key, byte[] data)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			using (HMACSHA256 hmac = new HMACSHA256(key))
			{
				// HMAC-SHA256 always yields 32 bytes whatever the key length.
				return hmac.ComputeHash(data);
			}
		}

		/// <summary>checks the password against the pc digest of the level.</summary>
		public static bool VerifyOffline(UlLevel level, string password)
		{
			if (level == null)
			{
				throw new ArgumentNullException("level");
			}
			if (!level.CanVerifyOffline)
			{
				throw new InvalidOperationException(string.Format("User level {0} '{1}' has no offline digest to verify against", level.UserLevel, level.Name));
			}
			byte[] pwd = ToUtf8(password);
			byte[] hash = null;
			try
			{
				// The hash is recomputed at the stored hash's length, so the whole stored digest
				// is compared.
				hash = Argon2idHash(pwd, level.Pc.Salt, level.Pc.MemoryKib, level.Pc.Iterations, level.Pc.Parallelism, level.Pc.Hash.Length);
				// The comparison result is taken before the finally block wipes both buffers.
				return FixedTimeEquals(hash, level.Pc.Hash);
			}
			finally
			{
				Zero(hash);
				Zero(pwd);
			}
		}

		public static byte[] DeriveMcuKey(UlLevel level, string password)
		{
			if (level == null)
			{
				throw new ArgumentNullException("level");
			}
			if (!level.CanAuthOnline)
			{
				throw new InvalidOperationException(string.Format("User level {0} '{1}' has no mcu section: online authentication is not possible", level.UserLevel, level.Name));
			}
			byte[] pwd = ToUtf8(password);
			try
			{
				// The returned key is not wiped here; the caller owns it and may hand it to
				// UlSession.Store, which keeps its own copy.
				return Pbkdf2Sha256(pwd, level.Mcu.Salt, level.Mcu.Iterations, 32);
			}
			finally
			{
				Zero(pwd);
			}
		}

		public static byte[] TokenFromKey(byte[] k_mcu, byte[] nonce)
		{
			if (k_mcu == null)
			{
				throw new ArgumentNullException("k_mcu");
			}
			if (nonce == null)
			{
				throw new ArgumentNullException("nonce");
			}
			// TokenFromKey(DeriveMcuKey(level, pwd), nonce) gives the same bytes as
			// ComputeUlToken(level, pwd, nonce, null).
			return HmacSha256(k_mcu, nonce);
		}

		/// <summary>
		/// Token for the target challenge; the salt sent by the target is used
		/// when given, the file one otherwise.
		/// </summary>
		public static byte[] ComputeUlToken(UlLevel level, string password, byte[] nonce, byte[] mcu_salt)
		{
			if (level == null)
			{
				throw new ArgumentNullException("level");
			}
			if (nonce == null)
			{
				throw new ArgumentNullException("nonce");
			}
			if (!level.CanAuthOnline)
			{
				throw new InvalidOperationException(string.Format("User level {0} '{1}' has no mcu section: online authentication is not possible", level.UserLevel, level.Name));
			}
			// A salt supplied by the target overrides the file one, but the iteration count always
			// comes from the file; SaltMatches tells whether the two salts agree.
			byte[] salt = mcu_salt != null ? mcu_salt : level.Mcu.Salt;
			byte[] pwd = ToUtf8(password);
			byte[] key = null;
			try
			{
				key = Pbkdf2Sha256(pwd, salt, level.Mcu.Iterations, 32);
				// The HMAC result is a new array, so wiping key in the finally block does not
				// affect the returned token.
				return HmacSha256(key, nonce);
			}
			finally
			{
				Zero(key);
				Zero(pwd);
			}
		}

		/// <summary>token of an open level: all zero.</summary>
		public static byte[] OpenLevelToken()
		{
			// Each call returns a new TOKEN_BYTES array, so callers may modify it freely.
			return new byte[UlKdfDefaults.TOKEN_BYTES];
		}

		public static bool IsAllZero(byte[] data)
		{
			if (data == null)
			{
				// null gives false, but an empty array gives true because the loop never runs.
				return false;
			}
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != 0)
				{
					return false;
				}
			}
			return true;
		}

		public static bool SaltMatches(UlLevel level, byte[] mcu_salt)
		{
			// Any missing piece gives false; present salts go through FixedTimeEquals.
			if (level == null || level.Mcu == null || level.Mcu.Salt == null || mcu_salt == null)
			{
				return false;
			}
			return FixedTimeEquals(level.Mcu.Salt, mcu_salt);
		}
	}
}
