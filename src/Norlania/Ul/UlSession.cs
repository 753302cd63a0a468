/*
 * Keeps, for each target and user level, a copy of the mcu key of every level that passed login,
 * behind one lock shared by all calls. Stored keys are wiped when they are replaced or cleared.
 */
using System;
using System.Collections.Generic;

namespace Norlania.Ul
{
	/// <summary>
	/// Keys of the authenticated user levels, per target.
	/// </summary>
	public static class UlSession
	{
		private static readonly Dictionary<string, byte[]> Keys = new Dictionary<string, byte[]>();
		private static readonly object Lock = new object();

		private static string MakeKey(uint target_n, byte user_level)
		{
			// Target 3 and level 5 give "3/5"; the slash keeps pairs such as 1/23 and 12/3 apart.
			return target_n.ToString() + "/" + user_level.ToString();
		}

		public static void Store(uint target_n, byte user_level, byte[] k_mcu)
		{
			byte[] copy = null;
			// The input is copied so the caller may wipe its own buffer. A null key still creates
			// an entry, so IsAuthenticated returns true while GetKey returns null.
			if (k_mcu != null)
			{
				copy = new byte[k_mcu.Length];
				Array.Copy(k_mcu, copy, k_mcu.Length);
			}
			lock (Lock)
			{
				string key = MakeKey(target_n, user_level);
				byte[] old;
				if (Keys.TryGetValue(key, out old))
				{
					UlCrypto.Zero(old);
				}
				Keys[key] = copy;
			}
		}

		public static bool IsAuthenticated(uint target_n, byte user_level)
		{
			lock (Lock)
			{
				return Keys.ContainsKey(MakeKey(target_n, user_level));
			}
		}

		/// <summary>copy of the stored key, null if none.</summary>
		public static byte[] GetKey(uint target_n, byte user_level)
		{
			lock (Lock)
			{
				byte[] stored;
				if (!Keys.TryGetValue(MakeKey(target_n, user_level), out stored) || stored == null)
				{
					return null;
				}
				// A copy is returned so callers may zero it without touching the stored key.
				byte[] copy = new byte[stored.Length];
				Array.Copy(stored, copy, stored.Length);
				return copy;
			}
		}

		public static void ClearAll()
		{
			lock (Lock)
			{
				foreach (KeyValuePair<string, byte[]> kv in Keys)
				{
					UlCrypto.Zero(kv.Value);
				}
				Keys.Clear();
			}
		}
	}
}
