namespace Norlania.Ul
{
	/// <summary>
	/// Defaults of the two supported key derivation functions:
	/// Argon2id (preferred) and PBKDF2-HMAC-SHA256 (fallback).
	///
	/// These freeze the per-access cost the UL server must pay to recompute
	/// the Obfuscation Key from the user's UI password. They must NOT be
	/// reduced without a corresponding upgrade of all existing ULx.y files -
	/// every prior-saved blob would otherwise fail Verify.
	/// </summary>
	public static class UlKdfDefaults
	{
		/// <summary>
		/// Each unit is a KiB, so 65536 KiB is 64 MiB of memory for each hash.
		/// </summary>
		public const int ARGON2_MEMORY_KIB = 65536;  // 64 MiB
		public const int ARGON2_ITERATIONS = 3;       // t
		public const int ARGON2_PARALLELISM = 1;      // p
		/// <summary>
		/// Any change here alters every derived key, so existing blobs would no longer verify.
		/// </summary>
		public const int PBKDF2_ITERATIONS = 100000;
		/// <summary>
		/// Salt and hash lengths are saved along with existing blobs, so changing them breaks
		/// Verify.
		/// </summary>
		public const int SALT_BYTES = 16;             // 128 bits
		public const int HASH_BYTES = 32;             // 256 bits
		public const int NONCE_BYTES = 16;
		public const int TOKEN_BYTES = 32;
	}
}
