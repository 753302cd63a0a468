/*
 * Converts numbers between byte buffers, stream readers and .NET types in either byte order,
 * reinterprets values as signed or unsigned, and encodes scaled fixed-point values and two 32-bit
 * float formats. Each public GetXX and SetXX picks a private little- or big-endian routine from a
 * flag. The private getters and little-endian setters throw IndexOutOfRangeException when the
 * buffer holds fewer bytes than the value needs. The signed, fixed-point and float helpers work on
 * values alone and share no state.
 */
global using Binutils = Norlania.Binutils; // the symbol loaders call it from outside namespace Norlania
using System;
using System.IO;

namespace Norlania
{
    /// <summary>
    /// Class with utilities for numeric <-> binary file operations 
    /// </summary>
    public static class Binutils
    {

        public static ushort ReadU16(bool bigendian, BinaryReader r)
        {
            // BinaryReader reads little-endian, so a big-endian source is handled by swapping
            // after the read: stored bytes 12 34 read as 0x3412 and become 0x1234.
            ushort _u16 = r.ReadUInt16();
            if (!bigendian)
                return _u16;

            return LEtoBE(_u16);
        }

        public static UInt32 ReadU32(bool bigendian, BinaryReader r)
        {
            // Same as ReadU16, with all four bytes reversed when bigendian is set.
            uint _u32 = r.ReadUInt32();

            if (!bigendian)
                return _u32;

            return LEtoBE(_u32);

        }

        public static UInt16 LEtoBE(UInt16 i)
        {
            // Swaps the two bytes, so the same call converts in either direction: 0x1234 and
            // 0x3412 map to each other.
            return (UInt16)((((i & 0x00FF) << 8)) | ((i & 0xFF00) >> 8));
        }

        public static UInt32 LEtoBE(UInt32 i)
        {
            // Reverses all four bytes: 0x11223344 becomes 0x44332211.
            return ((i & 0x000000FF) << 24) | ((i & 0x0000FF00) << 8) | ((i & 0x00FF0000) >> 8) | ((i & 0xFF000000) >> 24);
        }

        private static UInt64 GetU64_LE(byte[] buffer, UInt32 offset)
        {
            // Length 8 with offset 0 passes because 8 <= 7 is false; offset 1 throws because byte
            // 8 would be needed.
            if (buffer.Length <= offset + 7)
                throw new IndexOutOfRangeException("Utils.GetU32: required 8 byte, Len=" + buffer.Length.ToString() + ", Ofs=" + offset.ToString());

            // The byte at offset is least significant and each following byte sits 8 bits higher.
            return (UInt64)buffer[offset] + ((UInt64)buffer[offset + 1] << 8) + ((UInt64)buffer[offset + 2] << 16) + ((UInt64)buffer[offset + 3] << 24)
                + ((UInt64)buffer[offset + 4] << 32) + ((UInt64)buffer[offset + 5] << 40) + ((UInt64)buffer[offset + 6] << 48) + ((UInt64)buffer[offset + 7] << 56);
        }

        private static UInt64 GetU64_BE(byte[] buffer, UInt32 offset)
        {
            if (buffer.Length <= offset + 7)
                throw new IndexOutOfRangeException("Utils.GetU32: required 8 byte, Len=" + buffer.Length.ToString() + ", Ofs=" + offset.ToString());

            // Shifts left and ORs in each byte in turn, so the byte at offset ends up most
            // significant.
            return ((((((((((((((UInt64)buffer[offset] << 8) | buffer[offset + 1]) << 8) | buffer[offset + 2]) << 8) | buffer[offset + 3]) << 8)
                  | buffer[offset + 4]) << 8) | buffer[offset + 5]) << 8) | buffer[offset + 6]) << 8) | buffer[offset + 7];
        }

        public static UInt64 GetU64(byte[] buffer, UInt32 offset, bool bigendian)
        {
            if (!bigendian)
                return GetU64_LE(buffer, offset);
            else
                return GetU64_BE(buffer, offset);
        }

        private static UInt32 GetU32_LE(byte[] buffer, UInt32 offset)
        {
            if (buffer.Length <= offset + 3)
                throw new IndexOutOfRangeException("Utils.GetU32: required 4 byte, Len=" + buffer.Length.ToString() + ", Ofs=" + offset.ToString());

            return (UInt32)buffer[offset] + ((UInt32)buffer[offset + 1] << 8) + ((UInt32)buffer[offset + 2] << 16) + ((UInt32)buffer[offset + 3] << 24);
        }

        private static UInt32 GetU32_BE(byte[] buffer, UInt32 offset)
        {
            if (buffer.Length <= offset + 3)
                throw new IndexOutOfRangeException("Utils.GetU32: required 4 byte, Len=" + buffer.Length.ToString() + ", Ofs=" + offset.ToString());

            return ((((((UInt32)buffer[offset] << 8) | buffer[offset + 1]) << 8) | buffer[offset + 2]) << 8) | buffer[offset + 3];
        }

        public static UInt32 GetU32(byte[] buffer, UInt32 offset, bool bigendian)
        {
            if (!bigendian)
                return GetU32_LE(buffer, offset);
            else
                return GetU32_BE(buffer, offset);
        }

        private static UInt16 GetU16_LE(byte[] buffer, UInt32 offset)
        {
            if (buffer.Length <= offset + 1)
                throw new IndexOutOfRangeException("Utils.GetU16: required 2 byte, Len=" + buffer.Length.ToString() + ", Ofs=" + offset.ToString());

            // Bytes 34 12 give 0x1234.
            return (UInt16)(buffer[offset] + (buffer[offset + 1] << 8));
        }

        private static UInt16 GetU16_BE(byte[] buffer, UInt32 offset)
        {
            if (buffer.Length <= offset + 1)
                throw new IndexOutOfRangeException("Utils.GetU16: required 2 byte, Len=" + buffer.Length.ToString() + ", Ofs=" + offset.ToString());

            // Bytes 12 34 give 0x1234.
            return (UInt16)((buffer[offset] << 8) | buffer[offset + 1]);
        }

        public static UInt16 GetU16(byte[] buffer, UInt32 offset, bool bigendian)
        {
            if (!bigendian)
                return GetU16_LE(buffer, offset);
            else
                return GetU16_BE(buffer, offset);
        }

        public static Int32 S32FromU32(UInt32 u)
        {
            // Widening to Int64 lets values above Int32.MaxValue be moved down by 2^32 without
            // overflow: 0xFFFFFFFF becomes -1 and 0x80000000 becomes Int32.MinValue.
            Int64 _s = (Int64)u;

            if (_s > Int32.MaxValue)
                _s = _s -4294967296;
            return (Int32)_s;
        }

        public static Int64 S64FromU64(UInt64 u)
        {
            return (Int64)u;
        }

        public static Int16 S16FromU16(UInt16 u)
        {
            Int32 _s = u;

            // Values above 32767 are moved down by 2^16: 65535 becomes -1 and 32768 becomes
            // -32768.
            if (_s > Int16.MaxValue)
                _s = _s - 65536;

            return (Int16)_s;
        }

        public static SByte S8FromU8(byte u)
        {
            Int16 _s = u;

            if (_s > 2047)
                _s = (Int16)(_s - 256);

            return (SByte)_s;
        }

        public static UInt64 U64FromS64(Int64 i)
        {
           
            // A negative value needs unchecked because a checked conversion would throw; the bits
            // are kept, so -1 gives UInt64.MaxValue.
            if (i >= 0)
                return (UInt64)i;
            else
                return unchecked((UInt64)i);
        }

        public static UInt32 U32FromS32(Int32 i)
        {
            // The sum 4294967296 + i is computed as long, so -1 gives 4294967295, the same bits
            // read as unsigned.
            if (i >= 0)
                return (UInt32)i;
            else
                return (UInt32)(4294967296 + i);
        }

        public static UInt16 U16FromS16(Int16 s)
        {
            // Adding 2^16 to a negative value gives its two's-complement pattern: -1 gives 65535.
            if (s >= 0)
                return (UInt16)s;
            else
                return (UInt16)(65536 + s);
        }

        public static byte U8FromS8(SByte s)
        {
            // Adding 256 to a negative value gives its two's-complement pattern: -1 gives 255.
            if (s >= 0)
                return (byte)s;
            else
                return (byte)(256 + s);
        }
        private static void SetU64_LE(byte[] buffer, UInt32 offset, UInt64 value)
        {
            if (buffer.Length <= offset + 7)
                throw new IndexOutOfRangeException("Utils.SetU64: required 8 byte");


            // The least significant byte goes to the lowest offset.
            buffer[offset] = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
            buffer[offset + 2] = (byte)((value >> 16) & 0xFF);
            buffer[offset + 3] = (byte)((value >> 24) & 0xFF);
            buffer[offset + 4] = (byte)((value >> 32) & 0xFF);
            buffer[offset + 5] = (byte)((value >> 40) & 0xFF);
            buffer[offset + 6] = (byte)((value >> 48) & 0xFF);
            buffer[offset + 7] = (byte)((value >> 56) & 0xFF);
        }

        private static void SetU32_LE(byte[] buffer, UInt32 offset, UInt32 value)
        {
            if (buffer.Length <= offset + 3)
                throw new IndexOutOfRangeException("Utils.SetU32: required 4 byte");

            buffer[offset] = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
            buffer[offset + 2] = (byte)((value >> 16) & 0xFF);
            buffer[offset + 3] = (byte)((value >> 24) & 0xFF);
        }

        private static void SetU16_LE(byte[] buffer, UInt32 offset, UInt16 value)
        {
            if (buffer.Length <= offset + 1)
                throw new IndexOutOfRangeException("Utils.SetU16: required 2 byte");

            buffer[offset] = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        private static void SetU64_BE(byte[] buffer, UInt32 offset, UInt64 value)
        {
            // Writes from the last byte backwards, shifting value down 8 bits each step, so the
            // most significant byte lands at offset. A buffer too short fails on this first write,
            // at offset + 7, so nothing is written.
            buffer[offset + 7] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 6] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 5] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 4] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 3] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 2] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 1] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset] = (byte)(value & 0xFF);
        }

        private static void SetU32_BE(byte[] buffer, UInt32 offset, UInt32 value)
        {
            buffer[offset + 3] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 2] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset + 1] = (byte)(value & 0xFF);
            value = value >> 8;
            buffer[offset] = (byte)(value & 0xFF);
        }

        private static void SetU16_BE(byte[] buffer, UInt32 offset, UInt16 value)
        {
            buffer[offset + 1] = (byte)(value & 0xFF);
            value = (UInt16)(value >> 8);
            buffer[offset] = (byte)(value & 0xFF);
        }

        public static void SetU64(byte[] buffer, UInt32 offset, UInt64 value, bool is_bigendian)
        {
            if (is_bigendian)
                SetU64_BE(buffer, offset, value);
            else
                SetU64_LE(buffer, offset, value);
        }

        public static void SetU32(byte[] buffer, UInt32 offset, UInt32 value, bool is_bigendian)
        {
            if (is_bigendian)
                SetU32_BE(buffer, offset, value);
            else
                SetU32_LE(buffer, offset, value);
        }

        public static void SetU16(byte[] buffer, UInt32 offset, UInt16 value, bool is_bigendian)
        {
            if (is_bigendian)
                SetU16_BE(buffer, offset, value);
            else
                SetU16_LE(buffer, offset, value);
        }

        /// <summary>
        /// Converte un dato da formato int con fattore di scala floattante                
        /// </summary>
        /// <param name="v">il valore</param>
        /// <param name="q_value">numero di bit della parte frazionaria</param>
        /// <param name="fondoscala">fondo scala</param>
        /// <returns></returns>
        public static double IntToQ(Int64 v, UInt16 q_value, double fondoscala)
        {
            // A full scale of zero turns scaling off and returns the raw integer as is.
            if (fondoscala == 0.0)
                return v;

            UInt64 _tmp = 0;
            if (q_value == 0)
                _tmp = 1;

            if (q_value > 31)
                q_value = 31;
            // The divisor is 2^q with q capped at 31: v = 16384, q = 15, fondoscala = 10 gives
            // 16384 / 32768 * 10 = 5.
            _tmp = (UInt64)1 << q_value;

            return (((double)(v)) / _tmp) * fondoscala;
        }

        /// <summary>
        /// converte un dato dal formato floattante con fattore di scala a intero
        /// </summary>
        /// <param name="v"></param>
        /// <param name="q_value"></param>
        /// <param name="fondoscala"></param>
        /// <returns></returns>
        public static Int64 QToInt(double v, UInt16 q_value, double fondoscala)
        {
            // With no full scale the value is only floored: 2.7 gives 2 and -2.7 gives -3.
            if (fondoscala == 0.0)
                return (Int64)Math.Floor(v);

            // Inputs are clamped to ±2^(31 - q) times the full scale, which keeps the raw result
            // within ±2^31.
            var _tmp = (1L << (32 - q_value - 1)) * fondoscala;

            if (v > _tmp)
                v = _tmp;

            if (v < -_tmp)
                v = -_tmp;

            var _d = v / fondoscala;


            var _r = (Int64)1 << q_value;

            // The cast truncates toward zero. v = 5, q = 15, fondoscala = 10 gives 0.5 * 32768 =
            // 16384, the inverse of the IntToQ example.
            return (Int64)(_d * _r);
        }

        public static float U32ToFloat(uint i)
        {
            // GetBytes and ToSingle use the same machine byte order, so the bit pattern passes
            // through unchanged: under IEEE 754, 0x3F800000 gives 1.0f.
            var _b = System.BitConverter.GetBytes(i);
            return System.BitConverter.ToSingle(_b, 0);

        }

        public static uint FloatToU32(float f)
        {
            byte[] _b = BitConverter.GetBytes(f);
            return BitConverter.ToUInt32(_b, 0);

        }

        /// <summary>
        /// The same bit-for-bit reinterpretation, for 64-bit doubles.
        /// </summary>
        public static UInt64 DoubleToU64(Double v)
        {
            var _b = BitConverter.GetBytes(v);
            return BitConverter.ToUInt64(_b, 0);
        }

        public static Double U64ToDouble(UInt64 v)
        {
            var _b = BitConverter.GetBytes(v);
            return BitConverter.ToDouble(_b, 0);

        }

        public static Double U32ToFloatTexas(uint i)
        {
            bool _sign = false;

            // The word holds a signed 8-bit exponent in bits 24 to 31, a sign in bit 23 and 23
            // fraction bits. The mantissa is 1.fraction in [1, 2) when positive and lies in [-2,
            // -1) when negative.
            if ((i & 0x00800000) != 0)
                _sign = true;

            Int32 v = (Int32)(i & 0x007FFFFF);

            // Negative: the fraction minus 2^24, so fraction 0 gives -16777216, which is -2.0
            // after scaling. Positive: the implicit bit 2^23 is added, so fraction 0 gives 1.0.
            if (_sign)
                v = (16777216 | v) - 33554432;
            else
                v = v | 8388608;

            Int32 e = (Int32)((i & 0xFF000000) >> 24);

            // The top byte is read as two's complement, so 0xFF is -1.
            if (e >= 128)
                e = e - 256;

            // Exponent -128 (top byte 0x80) stands for zero whatever the other bits hold.
            if (e == -128)
                return 0;

            // The mantissa is scaled by 2^-23 and then by 2^e: 0x01400000 gives 1.5 * 2 = 3.0 and
            // 0x01C00000 gives -1.5 * 2 = -3.0.
            double d = (double)v / 8388608;

            d = Math.Pow(2, e) * d;

            return d;

        }
        public static uint FloatTexasToU32(Double d)
        {
            // Zero is written with exponent -128, which U32ToFloatTexas turns back into 0.
            if (d == 0)
                return 0x80000000;


            if (d > 0)
            {
                // e = floor(log2 d) puts d / 2^e in [1, 2); for d = 3, e = 1 and the mantissa is
                // 1.5.
                int e = (int)Math.Floor(Math.Log(d) / Math.Log(2));

                uint v = (uint)(d / Math.Pow(2, (double)e) * 8388608);

                // Masking drops the implicit bit 23: 1.5 * 2^23 = 0xC00000 becomes 0x400000, so
                // 3.0 encodes as 0x01400000.
                v &= 0x007FFFFF;

                // A negative exponent is stored as its two's-complement byte, so -1 becomes 0xFF.
                if (e < 0)
                    e += 256;

                return (uint)(e << 24) | v;
            }
            else
            {
                int e = (int)Math.Floor(Math.Log(-d) / Math.Log(2));

                // For negative d the mantissa d / 2^e falls in (-2, -1]; d = -3 gives e = 1 and
                // -1.5.
                double _s = d / Math.Pow(2, (double)e);

                // A negative mantissa must lie in [-2, -1), so -1 is written as -2 with the
                // exponent one lower.
                if (_s == -1)
                {
                    e -= 1;
                    _s = -2;
                }

                // Adding 2^25 gives the bits that U32ToFloatTexas reverses: -1.5 gives 33554432 -
                // 12582912 = 0x1400000, masked to 0x400000. With the sign bit set, -3.0 encodes as
                // 0x01C00000.
                uint v = (uint)(33554432 + _s * 8388608);

                v &= 0x007FFFFF;

                if (e < 0)
                    e += 256;

                return (uint)(e << 24 | 0x00800000) | v;
            }
        }

        public static bool Float32Equals(double d1, double d2)
        {
            // The ceiling of log2 |d| gives the power of two at or above the value, and dividing
            // by 2^24 gives about one float32 step at that size: 1.0 allows 2^-24 and 3.0 allows
            // 2^-22.
            double pok1 = Math.Ceiling(Math.Log(Math.Abs(d1), 2));
            double pok2 = Math.Ceiling(Math.Log(Math.Abs(d2), 2));

            double ok1 = Math.Pow(2, pok1) / Math.Pow(2, 24);
            double ok2 = Math.Pow(2, pok2) / Math.Pow(2, 24);

            // The larger of the two tolerances is used. A zero argument gives log -infinity and so
            // a tolerance of 0, which leaves the other value to decide.
            double ok = ok1;
            if (ok2 >= ok)
                ok = ok2;

            if (Math.Abs(d1 - d2) > ok)
                return false;

            return true;
        }
    }
}
