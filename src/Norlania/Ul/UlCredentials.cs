/*
 * Reads a JSON user level credentials file into a set of levels reachable by list, by numeric user
 * level and by name. Load reads the text and hands it to Parse, which builds a JsonDocument and
 * runs the private constructor. The constructor checks the version, then calls ParseLevel for each
 * entry; ParseLevel calls ParsePc and ParseMcu for password levels, and each relies on GetInt and
 * GetHex for typed fields. Every problem is raised as a UlCredentialsException naming the file, so
 * a caller gets either a fully checked object or an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Norlania.Ul
{
	/// <summary>
	/// User level credentials file: one entry per user level, either open
	/// (no password) or protected by a pc digest and an mcu key derivation.
	/// </summary>
	public class UlCredentials
	{
		public const int MIN_VERSION = 1;
		public const int MAX_VERSION = 2;

		public readonly string FileName;
		public readonly int Version;
		public readonly string Created;
		public readonly string Modified;

		/// <summary>
		/// The list and both dictionaries are filled together in the constructor and hold the same
		/// UlLevel objects; ByName ignores case, so 'Admin' and 'admin' count as one name.
		/// </summary>
		private readonly List<UlLevel> LevelList = new List<UlLevel>();
		private readonly Dictionary<byte, UlLevel> ByUserLevel = new Dictionary<byte, UlLevel>();
		private readonly Dictionary<string, UlLevel> ByName = new Dictionary<string, UlLevel>(StringComparer.OrdinalIgnoreCase);

		public IList<UlLevel> Levels
		{
			get { return LevelList; }
		}

		/// <summary>number of levels that need no password.</summary>
		public int OpenLevelCount
		{
			get
			{
				int count = 0;
				for (int i = 0; i < LevelList.Count; i++)
				{
					if (LevelList[i].NoPassword)
					{
						count++;
					}
				}
				return count;
			}
		}

		/// <summary>highest user level defined, -1 if none.</summary>
		public int MaxUserLevel
		{
			get
			{
				// Starts at -1 so that an empty list yields -1.
				int max = -1;
				for (int i = 0; i < LevelList.Count; i++)
				{
					if (LevelList[i].UserLevel > max)
					{
						max = LevelList[i].UserLevel;
					}
				}
				return max;
			}
		}

		public static UlCredentials Load(string path)
		{
			string json;
			try
			{
				json = File.ReadAllText(path);
			}
			catch (Exception ex)
			{
				// Read failures are wrapped so that callers catch one exception type, and the
				// original exception is kept as the inner one.
				throw new UlCredentialsException("Unable to read credentials file '" + path + "': " + ex.Message, ex);
			}
			return Parse(json, path);
		}

		public static UlCredentials Parse(string json, string path)
		{
			try
			{
				JsonDocumentOptions options = new JsonDocumentOptions();
				// Comments and trailing commas are accepted, so hand-edited files still parse.
				options.CommentHandling = JsonCommentHandling.Skip;
				options.AllowTrailingCommas = true;
				// The document is disposed on return; the constructor copies every value it needs
				// into strings, ints and byte arrays, so no level keeps a reference to it.
				using (JsonDocument doc = JsonDocument.Parse(json, options))
				{
					return new UlCredentials(doc.RootElement, path);
				}
			}
			catch (UlCredentialsException)
			{
				// Errors already raised by the constructor are passed on as they are; only a
				// JsonException from the parser is wrapped with the file name.
				throw;
			}
			catch (JsonException ex)
			{
				throw new UlCredentialsException("Invalid JSON in credentials file '" + path + "': " + ex.Message, ex);
			}
		}

		private UlCredentials(JsonElement root, string path)
		{
			FileName = path;
			if (root.ValueKind != JsonValueKind.Object)
			{
				throw new UlCredentialsException("Credentials file '" + path + "' does not contain a JSON object");
			}
			JsonElement el;
			if (!root.TryGetProperty("version", out el) || el.ValueKind != JsonValueKind.Number)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': missing or invalid 'version'");
			}
			Version = el.GetInt32();
			if (Version < MIN_VERSION || Version > MAX_VERSION)
			{
				throw new UlCredentialsException(string.Format("Credentials file '{0}': unsupported schema version {1} (expected {2}..{3})", path, Version, MIN_VERSION, MAX_VERSION));
			}
			// created and modified are optional and become empty strings when absent or not
			// strings.
			Created = GetOptString(root, "created");
			Modified = GetOptString(root, "modified");
			if (!root.TryGetProperty("levels", out el) || el.ValueKind != JsonValueKind.Object)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': missing or invalid 'levels'");
			}

			// version 1 files have no user_level: it is the index in the sorted names
			List<string> v1Names = new List<string>();
			// Sorting ignores case, so levels admin, Guest and operator get 0, 1 and 2 whatever
			// their order in the file; a level that has its own numeric user_level still keeps it.
			if (Version == 1)
			{
				foreach (JsonProperty prop in el.EnumerateObject())
				{
					v1Names.Add(prop.Name);
				}
				v1Names.Sort(StringComparer.OrdinalIgnoreCase);
			}

			// Levels are checked for duplicates in file order, and the first clash stops loading.
			// A name repeated as a JSON key is caught here too; in version 1 both copies get the
			// same index, so the user_level message comes first.
			foreach (JsonProperty prop in el.EnumerateObject())
			{
				UlLevel level = ParseLevel(prop.Name, prop.Value, path, v1Names);
				if (ByUserLevel.ContainsKey(level.UserLevel))
				{
					throw new UlCredentialsException(string.Format("Credentials file '{0}': duplicated user_level {1} ", path, level.UserLevel) + "(levels '" + ByUserLevel[level.UserLevel].Name + "' and '" + level.Name + "')");
				}
				if (ByName.ContainsKey(level.Name))
				{
					throw new UlCredentialsException("Credentials file '" + path + "': duplicated level name '" + level.Name + "'");
				}
				LevelList.Add(level);
				ByUserLevel.Add(level.UserLevel, level);
				ByName.Add(level.Name, level);
			}
			// A levels object with no entries is rejected, so a loaded set never starts out empty.
			if (LevelList.Count == 0)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': no user level defined");
			}
		}

		private static UlLevel ParseLevel(string name, JsonElement el, string path, List<string> v1_names)
		{
			if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': empty level name");
			}
			if (el.ValueKind != JsonValueKind.Object)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' is not a JSON object");
			}
			UlLevel level = new UlLevel();
			level.Name = name;
			JsonElement ulEl;
			JsonElement noPswEl;
			JsonElement pcEl;
			JsonElement mcuEl;
			// An explicit numeric user_level wins in every version and must lie in UlLevel's
			// range. Otherwise a version 1 file falls back to the sorted index, and a version 2
			// file, whose v1_names is empty, fails.
			if (el.TryGetProperty("user_level", out ulEl) && ulEl.ValueKind == JsonValueKind.Number)
			{
				int ul = ulEl.GetInt32();
				if (ul < UlLevel.MIN_USER_LEVEL || ul > UlLevel.MAX_USER_LEVEL)
				{
					throw new UlCredentialsException(string.Format("Credentials file '{0}': level '{1}' has user_level {2} out of {3}..{4}", path, name, ul, UlLevel.MIN_USER_LEVEL, UlLevel.MAX_USER_LEVEL));
				}
				level.UserLevel = (byte)ul;
			}
			else if (v1_names != null && v1_names.Count > 0)
			{
				// IndexOf always finds the name because v1_names was filled from the same keys;
				// the range check rejects indexes that do not fit the allowed user levels.
				int idx = v1_names.IndexOf(name);
				if (idx < UlLevel.MIN_USER_LEVEL || idx > UlLevel.MAX_USER_LEVEL)
				{
					throw new UlCredentialsException("Credentials file '" + path + "': too many levels to assign a unique U8 user_level");
				}
				level.UserLevel = (byte)idx;
			}
			else
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has no 'user_level'");
			}
			// When present, no_password must be a literal true or false; a string such as "true"
			// is rejected.
			if (el.TryGetProperty("no_password", out noPswEl))
			{
				if (noPswEl.ValueKind != JsonValueKind.True && noPswEl.ValueKind != JsonValueKind.False)
				{
					throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has invalid 'no_password'");
				}
				level.NoPassword = noPswEl.GetBoolean();
			}
			// A pc or mcu entry that is not a JSON object counts as missing.
			bool hasPc = el.TryGetProperty("pc", out pcEl) && pcEl.ValueKind == JsonValueKind.Object;
			bool hasMcu = el.TryGetProperty("mcu", out mcuEl) && mcuEl.ValueKind == JsonValueKind.Object;
			if (level.NoPassword)
			{
				// Open levels must carry neither section and password levels need both, so each
				// level is either fully open or fully protected.
				if (hasPc | hasMcu)
				{
					throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' is marked no_password but has 'pc'/'mcu' sections");
				}
				return level;
			}
			if (!hasPc)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has no 'pc' section");
			}
			if (!hasMcu)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has no 'mcu' section");
			}
			level.Pc = ParsePc(name, pcEl, path);
			level.Mcu = ParseMcu(name, mcuEl, path);
			return level;
		}

		private static UlPcKdf ParsePc(string name, JsonElement el, string path)
		{
			UlPcKdf pc = new UlPcKdf();
			// A missing or non-string algo defaults to argon2id; the comparison ignores case, but
			// Algo keeps the spelling from the file.
			pc.Algo = GetOptString(el, "algo");
			if (string.IsNullOrEmpty(pc.Algo))
			{
				pc.Algo = UlPcKdf.ALGO_ARGON2ID;
			}
			if (!string.Equals(pc.Algo, UlPcKdf.ALGO_ARGON2ID, StringComparison.OrdinalIgnoreCase))
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' uses unsupported pc algo '" + pc.Algo + "' (expected 'argon2id')");
			}
			JsonElement pars;
			// Each tuning value keeps the UlPcKdf default when it is absent or when params is
			// missing or not an object.
			if (el.TryGetProperty("params", out pars) && pars.ValueKind == JsonValueKind.Object)
			{
				pc.MemoryKib = GetInt(pars, "m_kib", pc.MemoryKib, name, path);
				pc.Iterations = GetInt(pars, "t", pc.Iterations, name, path);
				pc.Parallelism = GetInt(pars, "p", pc.Parallelism, name, path);
			}
			// These checks match the ones in Argon2idHash, so bad parameters show up at load time
			// rather than at login. p is checked first so that 8*p in the memory test is
			// meaningful: p = 4 requires m_kib of at least 32.
			if (pc.Parallelism < 1)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has pc p < 1");
			}
			if (pc.Iterations < 1)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has pc t < 1");
			}
			if (pc.MemoryKib < 8 || pc.MemoryKib < 8 * pc.Parallelism)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has pc m_kib < max(8, 8*p)");
			}
			// Salt and hash must be hex strings of exactly the lengths set in UlKdfDefaults.
			pc.Salt = GetHex(el, "salt", UlKdfDefaults.SALT_BYTES, name, path);
			pc.Hash = GetHex(el, "hash", UlKdfDefaults.HASH_BYTES, name, path);
			return pc;
		}

		private static UlMcuKdf ParseMcu(string name, JsonElement el, string path)
		{
			UlMcuKdf mcu = new UlMcuKdf();
			mcu.Algo = GetOptString(el, "algo");
			if (string.IsNullOrEmpty(mcu.Algo))
			{
				mcu.Algo = UlMcuKdf.ALGO_PBKDF2_SHA256;
			}
			if (!string.Equals(mcu.Algo, UlMcuKdf.ALGO_PBKDF2_SHA256, StringComparison.OrdinalIgnoreCase))
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' uses unsupported mcu algo '" + mcu.Algo + "' (expected 'pbkdf2-hmac-sha256')");
			}
			JsonElement pars;
			if (el.TryGetProperty("params", out pars) && pars.ValueKind == JsonValueKind.Object)
			{
				// Only the iteration count can be tuned here, and no hash is kept, because the mcu
				// section only feeds key derivation in UlCrypto.
				mcu.Iterations = GetInt(pars, "iter", mcu.Iterations, name, path);
			}
			if (mcu.Iterations < 1000)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + name + "' has mcu iter < 1000");
			}
			mcu.Salt = GetHex(el, "salt", UlKdfDefaults.SALT_BYTES, name, path);
			return mcu;
		}

		/// <summary>
		/// Returns null for an unknown user level; TryGet does the same lookup without a null
		/// result.
		/// </summary>
		public UlLevel Get(byte user_level)
		{
			UlLevel level;
			if (ByUserLevel.TryGetValue(user_level, out level))
			{
				return level;
			}
			return null;
		}

		public bool TryGet(byte user_level, out UlLevel level)
		{
			return ByUserLevel.TryGetValue(user_level, out level);
		}

		/// <summary>
		/// A null name returns null instead of reaching the dictionary, and the lookup ignores
		/// case.
		/// </summary>
		public UlLevel GetByName(string name)
		{
			UlLevel level;
			if (name != null && ByName.TryGetValue(name, out level))
			{
				return level;
			}
			return null;
		}

		public bool Contains(byte user_level)
		{
			return ByUserLevel.ContainsKey(user_level);
		}

		public string Describe()
		{
			return string.Format("UlCred '{0}': TotalUL={1}, OpenUL={2}", FileName, LevelList.Count, OpenLevelCount);
		}

		private static string GetOptString(JsonElement el, string name)
		{
			JsonElement prop;
			// Absent or non-string properties yield an empty string, never null, which the callers
			// treat as not given.
			if (el.TryGetProperty(name, out prop) && prop.ValueKind == JsonValueKind.String)
			{
				return prop.GetString();
			}
			return "";
		}

		private static int GetInt(JsonElement el, string name, int def, string level, string path)
		{
			JsonElement prop;
			// Absent means the default. A value that is present but not a number, or a number that
			// does not fit an Int32 such as 1.5 or 3000000000, is an error rather than being
			// ignored.
			if (!el.TryGetProperty(name, out prop))
			{
				return def;
			}
			if (prop.ValueKind != JsonValueKind.Number)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + level + "' has non numeric '" + name + "'");
			}
			int value;
			if (!prop.TryGetInt32(out value))
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + level + "' has out of range '" + name + "'");
			}
			return value;
		}

		private static byte[] GetHex(JsonElement el, string name, int expected_bytes, string level, string path)
		{
			JsonElement prop;
			// The field is required, so a missing or non-string value is an error. TryHexToBytes
			// returns null on bad hex, and the length test needs exactly 2*expected_bytes hex
			// digits.
			if (!el.TryGetProperty(name, out prop) || prop.ValueKind != JsonValueKind.String)
			{
				throw new UlCredentialsException("Credentials file '" + path + "': level '" + level + "' has no '" + name + "'");
			}
			byte[] data = UlCrypto.TryHexToBytes(prop.GetString());
			if (data == null || data.Length != expected_bytes)
			{
				throw new UlCredentialsException(string.Format("Credentials file '{0}': level '{1}' field '{2}' is not {3}-byte hex", path, level, name, expected_bytes));
			}
			return data;
		}
	}
}
