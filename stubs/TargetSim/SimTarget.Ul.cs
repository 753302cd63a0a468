// Stand-in part of a target: the challenge-response user level log-in (GET_UL_CHALLENGE,
// SET_UL_TOKEN). As a provisioned device, the target keeps for each level of the credentials file
// (TargetN\ULCred) the mcu salt, and the key that PBKDF2-HMAC-SHA256 derives from its own password
// (TargetN\ULPasswords) with that salt and the mcu iterations; the token it accepts is
// HMAC-SHA256(key, nonce) of its last challenge, or 32 zero bytes for a level without password.
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Norlania.Com;

namespace TargetSim
{
    public partial class SimTarget
    {
        /// <summary> ComV3.UlChallengeType.PBKDF2 </summary>
        private const byte UL_CHALLENGE_PBKDF2 = 1;

        private class UlSecret
        {
            public byte[] Salt = new byte[ComV3.UL_SALT_LEN];
            public byte[] Key; // null: no password
        }

        /// <summary> Secrets by user level; null without credentials (the datagrams get no answer) </summary>
        private Dictionary<byte, UlSecret> UlSecrets;
        private byte UlPendingLevel;
        private byte[] UlNonce; // of the challenge a token may answer, null when none

        private void UlInit(Dictionary<string, string> ini, string k, string dir)
        {
            string file = Simulator.Get(ini, k + "ULCred", "");
            if (file == "") return;
            UlSecrets = new Dictionary<byte, UlSecret>();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, file))))
            {
                foreach (JsonProperty l in doc.RootElement.GetProperty("levels").EnumerateObject())
                {
                    byte ul = l.Value.GetProperty("user_level").GetByte();
                    UlSecret s = new UlSecret();
                    JsonElement mcu;
                    if (l.Value.TryGetProperty("mcu", out mcu))
                    {
                        string hex = mcu.GetProperty("salt").GetString();
                        for (int i = 0; i < s.Salt.Length; i++) s.Salt[i] = System.Convert.ToByte(hex.Substring(2 * i, 2), 16);
                        int iter = mcu.GetProperty("params").GetProperty("iter").GetInt32();
                        string pwd = ul < Passwords.Length ? Passwords[ul] : "";
                        using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pwd), s.Salt, iter, HashAlgorithmName.SHA256))
                            s.Key = kdf.GetBytes(32);
                    }
                    UlSecrets[ul] = s;
                }
            }
        }

        /// <summary> [UL][type] -> R [type][nonce:16][salt:16] </summary>
        private byte[] UlChallenge(byte[] q)
        {
            if (UlSecrets == null) return null;
            byte[] p = Result(ReplyResult.OK, 2 + ComV3.UL_NONCE_LEN + ComV3.UL_SALT_LEN);
            p[1] = q[1];
            UlSecret s;
            UlNonce = null;
            if (q[1] != UL_CHALLENGE_PBKDF2) p[0] = (byte)ReplyResult.ERROR_UL_CHALLENGE_TYPE;
            else if (!UlSecrets.TryGetValue(q[0], out s)) p[0] = (byte)ReplyResult.ERROR_WRONG_UL_VALUE;
            else
            {
                UlPendingLevel = q[0];
                UlNonce = new byte[ComV3.UL_NONCE_LEN];
                Rnd.NextBytes(UlNonce);
                System.Array.Copy(UlNonce, 0, p, 2, UlNonce.Length);
                System.Array.Copy(s.Salt, 0, p, 2 + UlNonce.Length, s.Salt.Length);
            }
            return p;
        }

        /// <summary> [token:32] -> R [UL]; one token per challenge, a wrong one is refused </summary>
        private byte[] UlToken(byte[] q)
        {
            if (UlSecrets == null) return null;
            byte[] p = Result(ReplyResult.ERROR_UL_ACCESS_DENIED, 2);
            if (UlNonce != null && q.Length == ComV3.UL_TOKEN_LEN)
            {
                byte[] key = UlSecrets[UlPendingLevel].Key;
                byte[] expected = new byte[ComV3.UL_TOKEN_LEN];
                if (key != null) using (HMACSHA256 h = new HMACSHA256(key)) expected = h.ComputeHash(UlNonce);
                int diff = 0;
                for (int i = 0; i < expected.Length; i++) diff |= expected[i] ^ q[i];
                if (diff == 0)
                {
                    UserLevel = UlPendingLevel;
                    p[0] = (byte)ReplyResult.OK;
                }
            }
            UlNonce = null;
            p[1] = UserLevel;
            return p;
        }
    }
}
