/*
 * Plain data classes describing a user level and its password-derivation settings. UlLevel holds
 * the level number, a name and a no-password flag, plus optional parameter sets for a PC-side
 * Argon2id derivation and an MCU-side PBKDF2-HMAC-SHA256 derivation. It also reports which checks
 * those parameter sets make possible. Every ToString formats with the invariant culture.
 */
using System;
using System.Text.Json;                       //вынужденно перешли на более производительный

namespace Norlania.Ul
{
    /// <summary>
    /// Параметры PC-Kdf, argon2 https://tools.ietf.org/id/draft-irtf-cfrg-argon2-04.html
    /// </summary>
    public class UlPcKdf
    {
        public const string ALGO_ARGON2ID = "argon2id";

        public string Algo = ALGO_ARGON2ID; // "argon2id"
        /// <summary>
        /// 65536 KiB is 64 MiB of memory per derivation.
        /// </summary>
        public int MemoryKib = 65536;       // 64Mb
        public int Iterations = 3;          // t-cost
        public int Parallelism = 1;         // p-cost. Threads number
        public byte[] Salt;
        /// <summary>
        /// Stored derivation output; offline verification needs this value together with Salt.
        /// </summary>
        public byte[] Hash;                 //result of key derivation function
        public override string ToString()
        {
            return FormattableString.Invariant($"{Algo}(m={MemoryKib}KiB,t={Iterations},p={Parallelism})");
        }
    }

    /// <summary>
    /// Параметры MCU-Kdf
    /// </summary>
    public class UlMcuKdf
    {
        public const string ALGO_PBKDF2_SHA256 = "pbkdf2-hmac-sha256";

        public string Algo = ALGO_PBKDF2_SHA256; // "pbkdf2-hmac-sha256"
        public int Iterations = 100000;     // c-cost
        /// <summary>
        /// Only a salt is kept for the MCU side, and no derived value is stored.
        /// </summary>
        public byte[] Salt;
        public override string ToString()
        {
            return FormattableString.Invariant($"{Algo}(iter={ Iterations})");
        }
    }

    /// <summary>
    /// Параметры уровня пользователя, хранится в базе
    /// </summary>
    public class UlLevel
    {
        public const int MIN_USER_LEVEL = 0;
        public const int MAX_USER_LEVEL = 255;

        /// <summary>
        /// A byte, so its range already matches MIN_USER_LEVEL..MAX_USER_LEVEL.
        /// </summary>
        public byte UserLevel;
        public string Name = ""; //имя пользователя
        public bool NoPassword; //указывает, что пароля нет (нужно для т.к. у нас не хранится NullObject)

        public UlPcKdf Pc;
        public UlMcuKdf Mcu;

        // Операции доступны, если задан пароль
        public bool CanVerifyOffline { get { return (!NoPassword) && (Pc != null) && (Pc.Salt != null) && (Pc.Hash != null); } }
        /// <summary>
        /// Online authentication needs only the MCU salt, while offline verification also requires
        /// a stored PC hash. Both properties are false whenever NoPassword is set.
        /// </summary>
        public bool CanAuthOnline { get { return (!NoPassword) && (Mcu != null) && (Mcu.Salt != null); } }
        public override string ToString()
        {
            if (NoPassword)
            {
                return FormattableString.Invariant($"ul={UserLevel} '{Name}' free-access");
            }
            else
            {
                // A null Pc or Mcu prints as empty text after "pc=" or "mcu=".
                return FormattableString.Invariant($"ul={UserLevel} '{Name}' pc={Pc} mcu={Mcu}");
            }
        }
    }
}
