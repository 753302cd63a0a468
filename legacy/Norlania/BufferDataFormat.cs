/*
 * Describes one typed field inside a raw byte buffer and converts it both ways: from bytes to a
 * boxed value, from that value to display text, and from user text back into bytes. A description
 * is built from a DataType XML element by CreateFromXml, which also fills the value-to-label table
 * for the E formats. ExtractValue reads a field at a bit offset and returns a boxed value whose
 * runtime type depends on Format. FormatValue turns that same boxed value into text, adding
 * implied decimals, a unit suffix, parameter names or list labels. In the other direction,
 * ParseToArray calls ParseRawValue to turn text into a raw value and writes it at a bit offset.
 * All instances share one static StringBuilder for formatting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Norlania
{
    public struct BufferDataFormat
    {
        /// <summary>
        /// One builder shared by every instance for FormatValue; because it is static, its contents
        /// belong only to the call in progress.
        /// </summary>
        private static StringBuilder FormatSb = new StringBuilder();

        /// <summary>
        /// The number in each name is the field width in bits that BitSize reports. Widths 1 to 7
        /// exist only for the V, U and E groups, and the TD and TB formats are 48 or 128 bits wide
        /// and travel as raw byte arrays.
        /// </summary>
        public enum DataType
        {
            // Misc
            V1, V2, V3, V4, V5, V6, V7, // Void
            U1, U2, U3, U4, U5, U6, U7, // Unsigned
            E1, E2, E3, E4, E5, E6, E7, // List
                                        // 8 Bit
            X8, U8, S8, P8, P1_8, V8, E8,
            // 16 Bit
            X16, U16, S16, P16, P1_16, V16, E16,
            // 32 Bit
            X32, U32, S32, F32, T32, P32, P1_32, V32, E32,
            // 64 Bit
            T64, X64, U64, S64, G64, F64,
            // 128 Bit
            TD128, TB128,
            // 48 Bit
            TD48, TB48
        }

        public readonly string Name;
        public readonly DataType Format;
        public readonly Boolean IsBigEndian;
        /// <summary>
        /// May be null; FormatValue then prints P and P1 values as plain numbers.
        /// </summary>
        public readonly ParamDescList ParamDescList;
        public readonly uint DisplayUL;
        public readonly string Header;
        public readonly string UM;
        /// <summary>
        /// Count of implied decimal digits in integer U and S values. Counts 0 to 6 are scaled, so
        /// raw 1234 with a count of 2 shows as 12.34; larger counts are shown unscaled.
        /// </summary>
        public readonly uint NDecimal;             

        /// <summary>
        /// Label table for the E formats, keyed by raw value. The struct holds only a reference to
        /// it, so all copies of one BufferDataFormat share the same dictionary.
        /// </summary>
        public readonly Dictionary<uint, string> ListDict;

        public BufferDataFormat(string name, DataType format, Boolean is_be,
            ParamDescList pdl, uint display_ul, string head, string um, uint ndecimal)
        {
            Name = name;
            Format = format;
            IsBigEndian = is_be;
            ParamDescList = pdl;
            DisplayUL = display_ul;
            Header = head;
            UM = um;
            NDecimal = ndecimal;

            // Always created, even for formats that are not enums, so FormatValue and
            // ParseRawValue can look it up without a null check.
            ListDict = new Dictionary<uint, string>();
        }

        /// <summary>
        /// The reader must already sit on a DataType element; only that element's attributes are
        /// read, and the reader is not advanced. Format is required and matched without regard to
        /// case by upper-casing it, so "u16" gives U16. An unknown name makes Enum.Parse throw, and
        /// a missing one makes ToUpper fail on null. The other attributes are optional and default
        /// to false, 0 or empty.
        /// </summary>
        public static BufferDataFormat CreateFromXml(XmlReader r, ParamDescList pdl)
        {
            if (r.Name != "DataType")
            {
                throw new XmlException("Node is not DataType");
            }

            string name = r.GetAttribute("Name");
            DataType format = (DataType)Enum.Parse(typeof(DataType),
                r.GetAttribute("Format").ToUpper());


            bool is_be = false;
            if (r.GetAttribute("IsBigEndian") != null)
            {
                // Convert.ToBoolean on a string accepts only true or false, in any letter case;
                // other text throws FormatException.
                is_be = Convert.ToBoolean(r.GetAttribute("IsBigEndian"));
            }

            uint display_ul = 0;
            if (r.GetAttribute("DisplayUL") != null)
            {
                display_ul = Convert.ToUInt32(r.GetAttribute("DisplayUL"));
            }

            string head = "";
            if (r.GetAttribute("Header") != null)
            {
                head = r.GetAttribute("Header");
            }

            string um = "";
            if (r.GetAttribute("UM") != null)
            {
                um = r.GetAttribute("UM");
            }

            uint ndecimal = 0;
            if (r.GetAttribute("NDecimal") != null)
            {
                ndecimal = Convert.ToUInt32(r.GetAttribute("NDecimal"));
            }

            BufferDataFormat bdl = new BufferDataFormat(name, format, is_be, pdl,
                display_ul, head, um, ndecimal);

            // Only the E formats read the two list attributes, and for them the attributes are
            // required. They are parallel ';'-separated lists: ListValues "0;1;2" with ListStrings
            // "Off;On;Auto" maps 1 to On. Values are parsed as decimal, and a count mismatch
            // throws before any entry is added.
            if (bdl.IsEnum())
            {
                string[] values = r.GetAttribute("ListValues").Split(';');
                uint[] uvalues = new uint[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    uvalues[i] = Convert.ToUInt32(values[i]);
                }

                string[] strings = r.GetAttribute("ListStrings").Split(';');
                if (uvalues.Length != strings.Length)
                {
                    throw new Exception(String.Format("BufferDataFormat: ENUM description error: ListValues.Len={0}, ListStrings.Len={1}",
                        uvalues.Length, strings.Length));
                }

                for (int i = 0; i < uvalues.Length; i++)
                {
                    // Dictionary.Add throws on a repeated key, so each raw value may appear only
                    // once in ListValues.
                    bdl.ListDict.Add(uvalues[i], strings[i]);
                }
            }

            return bdl;
        }

        /// <summary>
        /// Width of the field in bits, which ParseToArray uses to choose how to store a parsed
        /// value. Every declared DataType has a case, so the default only catches values outside
        /// the enum.
        /// </summary>
        public byte BitSize()
        {
            switch (Format)
            {
                case DataType.V1:
                case DataType.U1:
                case DataType.E1:
                    return 1;

                case DataType.V2:
                case DataType.U2:
                case DataType.E2:
                    return 2;

                case DataType.V3:
                case DataType.U3:
                case DataType.E3:
                    return 3;

                case DataType.V4:
                case DataType.U4:
                case DataType.E4:
                    return 4;

                case DataType.V5:
                case DataType.U5:
                case DataType.E5:
                    return 5;

                case DataType.V6:
                case DataType.U6:
                case DataType.E6:
                    return 6;

                case DataType.V7:
                case DataType.U7:
                case DataType.E7:
                    return 7;

                case DataType.X8:
                case DataType.U8:
                case DataType.S8:
                case DataType.P8:
                case DataType.P1_8:
                case DataType.V8:
                case DataType.E8:
                    return 8;

                case DataType.X16:
                case DataType.U16:
                case DataType.S16:
                case DataType.P16:
                case DataType.P1_16:
                case DataType.V16:
                case DataType.E16:
                    return 16;

                case DataType.X32:
                case DataType.U32:
                case DataType.S32:
                case DataType.F32:
                case DataType.T32:
                case DataType.P32:
                case DataType.P1_32:
                case DataType.V32:
                case DataType.E32:
                    return 32;

                case DataType.TD48:
                case DataType.TB48:
                    return 48;

                case DataType.T64:
                case DataType.X64:
                case DataType.U64:
                case DataType.S64:
                case DataType.G64:
                case DataType.F64:
                    return 64;

                case DataType.TD128:
                case DataType.TB128:
                    return 128;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// bit_offset counts bits from the start of the buffer. Fields under 8 bits are read from
        /// the single byte at bit_offset / 8, shifted right by bit_offset % 8 and masked, so they
        /// must not cross a byte boundary; for example, U3 at bit 13 reads bits 5 to 7 of
        /// buffer[1]. Wider fields ignore the bit part and start at the whole byte.
        /// </summary>
        public object ExtractValue(byte[] buffer, uint bit_offset)
        {
            uint byte_offset = bit_offset / 8;
            byte bit_sel = (byte)(bit_offset % 8);

            switch (Format)
            {
                case DataType.U1:
                case DataType.E1:
                    return (byte)((buffer[byte_offset] >> bit_sel) & 1);

                case DataType.U2:
                case DataType.E2:
                    return (byte)((buffer[byte_offset] >> bit_sel) & 3);

                case DataType.U3:
                case DataType.E3:
                    return (byte)((buffer[byte_offset] >> bit_sel) & 7);

                case DataType.U4:
                case DataType.E4:
                    return (byte)((buffer[byte_offset] >> bit_sel) & 15);

                case DataType.U5:
                case DataType.E5:
                    return (byte)((buffer[byte_offset] >> bit_sel) & 31);

                case DataType.U6:
                case DataType.E6:
                    return (byte)((buffer[byte_offset] >> bit_sel) & 63);

                case DataType.U7:
                case DataType.E7:
                    return (byte)((buffer[byte_offset] >> bit_sel) & 127);

                case DataType.S8:
                    return Binutils.S8FromU8(buffer[byte_offset]);

                case DataType.X8:
                case DataType.U8:
                case DataType.P8:
                case DataType.P1_8:
                case DataType.V8:
                case DataType.E8:
                    return buffer[byte_offset];

                case DataType.S16:
                    return Binutils.S16FromU16(Binutils.GetU16(buffer, byte_offset, IsBigEndian));

                case DataType.X16:
                case DataType.U16:
                case DataType.P16:
                case DataType.P1_16:
                case DataType.V16:
                case DataType.E16:
                    return Binutils.GetU16(buffer, byte_offset, IsBigEndian);

                case DataType.S32:
                    return Binutils.S32FromU32(Binutils.GetU32(buffer, byte_offset, IsBigEndian));

                case DataType.X32:
                case DataType.U32:
                case DataType.T32:
                case DataType.P32:
                case DataType.P1_32:
                case DataType.V32:
                case DataType.E32:
                    return Binutils.GetU32(buffer, byte_offset, IsBigEndian);

                case DataType.F32:
                    return Binutils.U32ToFloat(Binutils.GetU32(buffer, byte_offset, IsBigEndian));

                case DataType.F64:
                    return Binutils.U64ToDouble(Binutils.GetU64(buffer, byte_offset, IsBigEndian));

                case DataType.X64:
                case DataType.U64:
                    return Binutils.GetU64(buffer, byte_offset, IsBigEndian);

                case DataType.S64:
                    return Binutils.S64FromU64(Binutils.GetU64(buffer, byte_offset, IsBigEndian));

                case DataType.T64:
                case DataType.G64:
                    return Binutils.GetU64(buffer, byte_offset, IsBigEndian);

                case DataType.TD48:
                case DataType.TB48:
                    // Date and time fields are copied out as raw bytes; FormatValue later turns
                    // them into text through StrUtils.
                    byte[] b6 = new byte[6];
                    Array.Copy(buffer, byte_offset, b6, 0, 6);
                    return b6;

                case DataType.TD128:
                case DataType.TB128:
                    byte[] b16 = new byte[16];
                    Array.Copy(buffer, byte_offset, b16, 0, 16);
                    return b16;

                // Reached by V1 to V7, which have no case here. V8, V16 and V32 are read as plain
                // numbers above.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns a value as returned by ExtractValue into display text, followed by a space and UM
        /// when UM is set. The X, F32, T32, T64 and G64 cases unbox the object with a direct cast,
        /// such as (byte)value for X8, which throws InvalidCastException unless the boxed type
        /// matches exactly. The U, S, P and E cases go through Convert and accept any numeric type.
        /// Formats without a case, the V types, yield only the unit suffix or an empty string.
        /// </summary>
        public string FormatValue(object value)
        {
            // Cleared first, so text left by a previous call from any instance does not carry
            // over.
            FormatSb.Length = 0;
            ulong ulval;

            switch (Format)
            {
                case DataType.U1:
                case DataType.U2:
                case DataType.U3:
                case DataType.U4:
                case DataType.U5:
                case DataType.U6:
                case DataType.U7:
                case DataType.U8:
                case DataType.U16:
                case DataType.U32:
                case DataType.U64:
                    // Implied decimals are inserted by integer division and remainder, with the
                    // remainder zero-padded to NDecimal digits: 1205 with NDecimal 2 gives 12 and
                    // 5, printed as 12.05.
                    ulval = Convert.ToUInt64(value);
                    switch (NDecimal)
                    {
                        case 0:
                            FormatSb.AppendFormat("{0:d}", ulval);
                            break;

                        case 1:
                            FormatSb.AppendFormat("{0:d}.{1:d}", ulval / 10, ulval % 10);
                            break;

                        case 2:
                            FormatSb.AppendFormat("{0:d}.{1:d2}", ulval / 100, ulval % 100);
                            break;

                        case 3:
                            FormatSb.AppendFormat("{0:d}.{1:d3}", ulval / 1000, ulval % 1000);
                            break;

                        case 4:
                            FormatSb.AppendFormat("{0:d}.{1:d4}", ulval / 10000, ulval % 10000);
                            break;

                        case 5:
                            FormatSb.AppendFormat("{0:d}.{1:d5}", ulval / 100000, ulval % 100000);
                            break;

                        case 6:
                            FormatSb.AppendFormat("{0:d}.{1:d6}", ulval / 1000000, ulval % 1000000);
                            break;

                        default:
                            // Decimal counts above 6 are logged through LOG.Error, and the integer
                            // is printed unscaled.
                            LOG.Error(String.Format("NDecim>6 not supported on BufferDataFormat"));
                            FormatSb.AppendFormat("{0:d}", ulval);
                            break;
                    }
                    break;

                case DataType.S8:
                case DataType.S16:
                case DataType.S32:
                case DataType.S64:
                    long slval = Convert.ToInt64(value);
                    // The sign is written first and the magnitude formatted afterwards, so values
                    // between -1 and 0 keep their sign. For example, -5 with NDecimal 1 prints as
                    // -0.5, whereas dividing -5 by 10 directly would give 0 and a remainder of -5.
                    if (slval < 0)
                    {
                        FormatSb.Append("-");
                    }
                    slval = Math.Abs(slval);
                    switch (NDecimal)
                    {
                        case 0:
                            FormatSb.AppendFormat("{0:d}", slval);
                            break;

                        case 1:
                            FormatSb.AppendFormat("{0:d}.{1:d}", slval / 10, slval % 10);
                            break;

                        case 2:
                            FormatSb.AppendFormat("{0:d}.{1:d2}", slval / 100, slval % 100);
                            break;

                        case 3:
                            FormatSb.AppendFormat("{0:d}.{1:d3}", slval / 1000, slval % 1000);
                            break;

                        case 4:
                            FormatSb.AppendFormat("{0:d}.{1:d4}", slval / 10000, slval % 10000);
                            break;

                        case 5:
                            FormatSb.AppendFormat("{0:d}.{1:d5}", slval / 100000, slval % 100000);
                            break;

                        case 6:
                            FormatSb.AppendFormat("{0:d}.{1:d6}", slval / 1000000, slval % 1000000);
                            break;

                        default:
                            LOG.Error(String.Format("NDecim>6 not supported on BufferDataFormat"));
                            FormatSb.AppendFormat("{0:d}", slval);
                            break;
                    }
                    break;

                case DataType.X8:
                    FormatSb.AppendFormat("0x{0:X2}", (UInt32)(byte)value);
                    break;

                case DataType.X16:
                    FormatSb.AppendFormat("0x{0:X4}", (UInt32)(UInt16)value);
                    break;

                case DataType.X32:
                    FormatSb.AppendFormat("0x{0:X8}", (UInt32)value);
                    break;

                case DataType.X64:
                    FormatSb.AppendFormat("0x{0:X16}", (UInt64)value);
                    break;

                case DataType.P8:
                case DataType.P16:
                case DataType.P32:
                    // P and P1 differ only in the second argument passed to FindByNumber and in
                    // the prefix of the fallback text. A found entry prints its path followed by
                    // its name; a missing one prints, for number 7, P0_007 (no description).
                    int par = Convert.ToInt32(value);
                    if (ParamDescList == null)
                    {
                        // This early return skips the UM suffix and leaves the shared builder
                        // empty.
                        return par.ToString();
                    }

                    ParamDesc pd = ParamDescList.FindByNumber(par, 0);
                    if (pd != null)
                    {
                        FormatSb.Append(pd.FormatPath(true));
                        FormatSb.Append(pd.Name);
                    }
                    else
                    {
                        FormatSb.AppendFormat("P0_{0:d3} (no description)", par);
                    }
                    break;

                case DataType.P1_8:
                case DataType.P1_16:
                case DataType.P1_32:
                    int pol = Convert.ToInt32(value);
                    if (ParamDescList == null)
                    {
                        return pol.ToString();
                    }

                    ParamDesc pdl = ParamDescList.FindByNumber(pol, 1);
                    if (pdl != null)
                    {
                        FormatSb.Append(pdl.FormatPath(true));
                        FormatSb.Append(pdl.Name);
                    }
                    else
                    {
                        FormatSb.AppendFormat("P1_{0:d3} (no description)", pol);
                    }
                    break;

                case DataType.F32:
                    // Unboxing cast: the value must be a boxed float, and it is printed with the
                    // StrUtils.UsNF number format.
                    float flo = (float)value;
                    FormatSb.Append(flo.ToString(StrUtils.UsNF));
                    break;

                case DataType.T32:
                    FormatSb.Append(StrUtils.FormatT32_200ms((uint)value));
                    break;

                case DataType.T64:
                case DataType.G64:
                    FormatSb.Append(StrUtils.Format_T64((UInt64)value));
                    break;

                case DataType.E1:
                case DataType.E2:
                case DataType.E3:
                case DataType.E4:
                case DataType.E5:
                case DataType.E6:
                case DataType.E7:
                case DataType.E8:
                case DataType.E16:
                case DataType.E32:
                    // Known raw values print their label from ListDict; any other value prints as
                    // a decimal number, so an unlisted code still shows.
                    uint ulvale = Convert.ToUInt32(value);
                    if (ListDict.ContainsKey(ulvale))
                    {
                        FormatSb.Append(ListDict[ulvale]);
                    }
                    else
                    {
                        FormatSb.Append(ulvale.ToString());
                    }
                    break;

                case DataType.TB48:
                    FormatSb.Append(StrUtils.RtcPrint_Bin6byte((byte[])value));
                    break;

                case DataType.TD48:
                    FormatSb.Append(StrUtils.RtcPrint_Bcd6byte((byte[])value));
                    break;

                case DataType.TB128:
                    FormatSb.Append(StrUtils.RtcPrint_Bin16byte((byte[])value));
                    break;

                case DataType.TD128:
                    FormatSb.Append(StrUtils.RtcPrint_Bcd16byte((byte[])value));
                    break;
            }

            // Applied to every format that reaches this point, including hex, time and list text.
            if (!String.IsNullOrEmpty(UM))
            {
                FormatSb.Append(" " + UM);
            }

            return FormatSb.ToString();
        }

        /// <summary>
        /// True for the ten V formats; FormatValue prints nothing for them, and ParseRawValue
        /// refuses them.
        /// </summary>
        public Boolean IsVoid()
        {
            if (Format == DataType.V1)
            {
                return true;
            }

            if (Format == DataType.V2) return true;
            if (Format == DataType.V3) return true;
            if (Format == DataType.V4) return true;
            if (Format == DataType.V5) return true;
            if (Format == DataType.V6) return true;
            if (Format == DataType.V7) return true;
            if (Format == DataType.V8) return true;
            if (Format == DataType.V16) return true;
            if (Format == DataType.V32) return true;
            return false;
        }

        /// <summary>
        /// True for the ten E formats, the ones whose labels CreateFromXml reads into ListDict.
        /// </summary>
        public Boolean IsEnum()
        {
            if (Format == DataType.E1)
            {
                return true;
            }

            if (Format == DataType.E2) return true;
            if (Format == DataType.E3) return true;
            if (Format == DataType.E4) return true;
            if (Format == DataType.E5) return true;
            if (Format == DataType.E6) return true;
            if (Format == DataType.E7) return true;
            if (Format == DataType.E8) return true;
            if (Format == DataType.E16) return true;
            if (Format == DataType.E32) return true;
            return false;
        }

        /// <summary>
        /// Converts user text to the raw integer scale by multiplying by 10 to the power NDecimal:
        /// "12.34" with NDecimal 2 gives 1234. The text is parsed with StrUtils.UsNF. A count above
        /// 6 leaves the multiplier at 1, matching the unscaled display that FormatValue falls back
        /// to. The result can still hold a fraction, e.g. "1.239" gives 123.9, which the callers'
        /// integer casts truncate toward zero to 123.
        /// </summary>
        private decimal ParseDecimalToRaw(string s)
        {
            decimal dec = decimal.One;

            switch (NDecimal)
            {
                case 0:
                    dec = decimal.One;
                    break;

                case 1:
                    dec = new decimal(10);
                    break;

                case 2:
                    dec = new decimal(100);
                    break;

                case 3:
                    dec = new decimal(1000);
                    break;

                case 4:
                    dec = new decimal(10000);
                    break;

                case 5:
                    dec = new decimal(100000);
                    break;

                case 6:
                    dec = new decimal(1000000);
                    break;
            }

            return decimal.Parse(s, StrUtils.UsNF) * dec;
        }

        /// <summary>
        /// Inverse of FormatValue: text in the display form of Format becomes the raw value that
        /// ParseToArray stores. Casting the decimal to an integer type throws OverflowException
        /// when the value is out of range, such as "300" for U8, or "2.56" for U8 with NDecimal 2.
        /// Formats without a case here, such as F64, reach the default and throw.
        /// </summary>
        public object ParseRawValue(string value_str)
        {
            switch (Format)
            {
                case DataType.V1:
                case DataType.V2:
                case DataType.V3:
                case DataType.V4:
                case DataType.V5:
                case DataType.V6:
                case DataType.V7:
                case DataType.V8:
                case DataType.V16:
                case DataType.V32:
                    throw new Exception("Unable to parse void value");

                // Formats U1 to U7 are parsed as plain integers without NDecimal scaling. Extra
                // bits are masked off rather than rejected, so "5" for U2 gives 5 & 3 = 1. Text
                // above 255 makes byte.Parse throw.
                case DataType.U1:
                    return (byte)(byte.Parse(value_str) & 1);
                case DataType.U2:
                    return (byte)(byte.Parse(value_str) & 3);
                case DataType.U3:
                    return (byte)(byte.Parse(value_str) & 7);
                case DataType.U4:
                    return (byte)(byte.Parse(value_str) & 15);
                case DataType.U5:
                    return (byte)(byte.Parse(value_str) & 31);
                case DataType.U6:
                    return (byte)(byte.Parse(value_str) & 63);
                case DataType.U7:
                    return (byte)(byte.Parse(value_str) & 127);

                case DataType.U8:
                    return (byte)ParseDecimalToRaw(value_str);

                case DataType.U16:
                    return (UInt16)ParseDecimalToRaw(value_str);

                case DataType.U32:
                    return (UInt32)ParseDecimalToRaw(value_str);

                case DataType.U64:
                    return (UInt64)ParseDecimalToRaw(value_str);

                case DataType.S8:
                    return (sbyte)ParseDecimalToRaw(value_str);

                case DataType.S16:
                    return (Int16)ParseDecimalToRaw(value_str);

                case DataType.S32:
                    return (Int32)ParseDecimalToRaw(value_str);

                case DataType.S64:
                    return (Int64)ParseDecimalToRaw(value_str);

                // The 0x prefix is optional and may be in either letter case, since StripHexHeader
                // removes it before the text is parsed as hex.
                case DataType.X8:
                    return byte.Parse(StripHexHeader(value_str), System.Globalization.NumberStyles.HexNumber);

                case DataType.X16:
                    return UInt16.Parse(StripHexHeader(value_str), System.Globalization.NumberStyles.HexNumber);

                case DataType.X32:
                    return UInt32.Parse(StripHexHeader(value_str), System.Globalization.NumberStyles.HexNumber);

                case DataType.X64:
                    return UInt64.Parse(StripHexHeader(value_str), System.Globalization.NumberStyles.HexNumber);

                // The parsed float is passed through Binutils.FloatToU32 before being returned to
                // the caller for storing.
                case DataType.F32:
                    return Binutils.FloatToU32(float.Parse(value_str, StrUtils.UsNF));

                case DataType.T32:
                    return StrUtils.ParseT32_200ms(value_str);

                case DataType.T64:
                case DataType.G64:
                    return StrUtils.ParseT64(value_str);

                case DataType.E1:
                case DataType.E2:
                case DataType.E3:
                case DataType.E4:
                case DataType.E5:
                case DataType.E6:
                case DataType.E7:
                case DataType.E8:
                case DataType.E16:
                case DataType.E32:
                    // A label match wins over a number: text equal to a ListStrings entry returns
                    // its key as a boxed uint. Otherwise E8, E16 and E32 parse the text as a
                    // decimal number of their own width, while E1 to E7 return int 0 for any
                    // unmatched text.
                    foreach (KeyValuePair<uint, string> V in ListDict)
                    {
                        if (V.Value == value_str)
                        {
                            return V.Key;
                        }
                    }

                    if (Format == DataType.E8)
                    {
                        return byte.Parse(value_str);
                    }
                    else if (Format == DataType.E16)
                    {
                        return UInt16.Parse(value_str);
                    }
                    else if (Format == DataType.E32)
                    {
                        return UInt32.Parse(value_str);
                    }
                    else
                    {
                        return 0;
                    }

                // ParseToArray casts the StrUtils result to byte[] and copies 6 bytes from it for
                // the 48-bit formats and 16 bytes for the 128-bit ones.
                case DataType.TB48:
                    return StrUtils.DateTime_TB48(value_str);

                case DataType.TD48:
                    return StrUtils.DateTime_TD48(value_str);

                case DataType.TB128:
                    return StrUtils.DateTime_TB128(value_str);

                case DataType.TD128:
                    return StrUtils.DateTime_TD128(value_str);

                default:
                    throw new Exception(String.Format("Unable to parse fmt={0} value",
                        Format));
            }
        }

        /// <summary>
        /// Removes a leading 0x or 0X; text without it is returned unchanged.
        /// </summary>
        private static string StripHexHeader(string s)
        {
            if (s.ToLower().StartsWith("0x"))
            {
                return s.Substring(2);
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Two descriptions are equal when Name, Format and IsBigEndian match. The other fields,
        /// including the unit, the decimals and the list labels, are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is BufferDataFormat))
            {
                return false;
            }

            BufferDataFormat o = (BufferDataFormat)obj;

            if (Name != o.Name)
            {
                return false;
            }

            if (Format != o.Format)
            {
                return false;
            }

            if (IsBigEndian != o.IsBigEndian)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Both operators box b and call Equals on a, so they follow the same three-field
        /// comparison.
        /// </summary>
        public static bool operator ==(BufferDataFormat a, BufferDataFormat b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(BufferDataFormat a, BufferDataFormat b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Parses str_val and writes it into new_data at bit_offset, leaving bytes outside the
        /// field untouched. Byte order comes from the is_be argument, not from IsBigEndian, so the
        /// caller chooses it. new_data must be long enough to hold the field at that offset.
        /// </summary>
        public void ParseToArray(string str_val, byte[] new_data, uint bit_offset, bool is_be)
        {
            // First get the raw value
            object raw_val = ParseRawValue(str_val);

            // We have the raw val, now store it into the memory buffer
            uint byte_offset = bit_offset / 8;
            // Used only by the branch for fields under 8 bits; wider fields start at byte_offset
            // whatever the low three bits of bit_offset are.
            byte offset_in_byte = (byte)(bit_offset % 8);

            // Set the data
            byte bitsz = BitSize();
            if (bitsz <= 32)
            {
                switch (bitsz)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        // Reads, modifies and writes one byte so that neighbouring fields keep
                        // their values. For U3 at bit 5 the mask is 0xE0 and the value 6 becomes
                        // 0xC0; bits 5 to 7 are cleared and 0xC0 is OR-ed in, while bits 0 to 4
                        // keep their old value. Bits of val above the field width are cut off by
                        // the mask.
                        byte mask = (byte)(((1 << bitsz) - 1) << offset_in_byte);
                        byte val = Convert.ToByte(raw_val);
                        val = (byte)((val << offset_in_byte) & mask);
                        new_data[byte_offset] = (byte)(new_data[byte_offset] & ~mask);
                        new_data[byte_offset] = (byte)(new_data[byte_offset] | val);
                        break;

                    case 8:
                        // Signed results are reinterpreted rather than range-checked, so -1 from
                        // S8 is stored as 0xFF. Any other boxed type goes through Convert.ToByte,
                        // which throws OverflowException above 255.
                        byte b8 = raw_val is sbyte ? unchecked((byte)(sbyte)raw_val) : Convert.ToByte(raw_val);
                        new_data[byte_offset] = b8;
                        break;

                    case 16:
                        // An Int16 result is reinterpreted the same way, so -2 becomes 0xFFFE
                        // before being written in the chosen byte order.
                        UInt16 b16 = raw_val is Int16 ? unchecked((UInt16)(Int16)raw_val) : Convert.ToUInt16(raw_val);
                        Binutils.SetU16(new_data, byte_offset, b16, is_be);
                        break;

                    case 32:
                        // An Int32 result becomes its two's complement bit pattern, so -1 becomes
                        // 0xFFFFFFFF; any other boxed type goes through Convert.ToUInt32.
                        UInt32 b32 = raw_val is Int32 ? unchecked((UInt32)(Int32)raw_val) : Convert.ToUInt32(raw_val);
                        Binutils.SetU32(new_data, byte_offset, b32, is_be);
                        break;
                }
            }
            else
            {
                switch (bitsz)
                {
                    case 64:
                        // An Int64 result is reinterpreted the same way, and other boxed types go
                        // through Convert.ToUInt64. F64 never gets here, because ParseRawValue
                        // throws for it first.
                        ulong l64 = raw_val is Int64 ? unchecked((ulong)(Int64)raw_val) : Convert.ToUInt64(raw_val);
                        Binutils.SetU64(new_data, byte_offset, l64, is_be);
                        break;

                    case 48:
                        // Raw date and time bytes are copied as they are, with no byte-order
                        // handling.
                        byte[] b48_raw = (byte[])raw_val;
                        Array.Copy(b48_raw, 0, new_data, byte_offset, 6);
                        break;

                    case 128:
                        byte[] b128_raw = (byte[])raw_val;
                        Array.Copy(b128_raw, 0, new_data, byte_offset, 16);
                        break;
                }
            }
        }
    } // End of BufferDataFormat
}
