/*
 * Describes one field of a binary buffer: its bit width, how to read it at a bit offset, how to
 * show it as text and how to parse text back into bytes. CreateFromXml builds an instance from a
 * DataType element. ExtractValue returns a boxed raw value whose type FormatValue relies on, and
 * FormatValue renders it with NDecimal scaling, enum labels, parameter names or time formats plus
 * the unit. ParseRawValue and ParseToArray run the same path backwards to write a value into a
 * byte array. FormatValue builds its text in one static StringBuilder that every instance shares
 * and clears on each call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Norlania;

public struct BufferDataFormat
{
	//* Data Types
	public enum DataType
	{
		//* Void 1..7 bits
		V1, V2, V3, V4, V5, V6, V7,
		//* Int Unsigned 1..7 bits, if destination is >= type then display as raw signed integer
		U1, U2, U3, U4, U5, U6, U7,
		//* Enum 1..7 bits
		E1, E2, E3, E4, E5, E6, E7,
		//* Integer Hex format <type> : internal display format <hex>
		X8, U8, S8, P8, P1_8, V8, E8,
		X16, U16, S16, P16, P1_16, V16, E16,
		X32, U32, S32, F32, T32, P32, P1_32, V32, E32,
		T64, X64, U64, S64, G64, F64,
		//* Date&Time BCD (old format)
		TD128, TB128, TD48, TB48
	};

	//* Name
	public readonly string Name;
	//* Data format
	public readonly DataType Format;
	//* If multibyte format is specified in Big Endian
	public readonly bool IsBigEndian;
	//* ParamDesc list reference for data convert
	public readonly ParamDescList ParamDescList;
	public readonly uint DisplayUL;
	public readonly string Header;
	public readonly string UM;
	/// <summary>
	/// Number of implied decimal digits in the raw integer: with NDecimal 2, raw 1234 is shown as
	/// 12.34 and "12.34" parses back to 1234.
	/// </summary>
	public readonly uint NDecimal;
	/// <summary>
	/// Maps raw enum values to labels, filled only for enum formats; non-enum instances keep an
	/// empty dictionary.
	/// </summary>
	public readonly Dictionary<uint, string> ListDict;

	public BufferDataFormat(string name, DataType format, bool is_be, ParamDescList pdl, uint display_ul, string head, string um, uint ndecimal)
	{
		this.Name = name;
		this.Format = format;
		this.IsBigEndian = is_be;
		this.ParamDescList = pdl;
		this.DisplayUL = display_ul;
		this.Header = head;
		this.UM = um;
		this.NDecimal = ndecimal;
		this.ListDict = new Dictionary<uint, string>();
	}

	/// <summary>
	/// The reader must be positioned on a DataType element. Format is required, because a missing
	/// attribute makes ToUpper fail and Enum.Parse throws on an unknown name. The other attributes
	/// default to false, 0 or an empty string when absent.
	/// </summary>
	public static BufferDataFormat CreateFromXml(XmlReader r, ParamDescList pdl)
	{
		if (r.Name != "DataType") throw new XmlException("Node is not DataType");
		var name = r.GetAttribute("Name");
		var format = (DataType)Enum.Parse(typeof(DataType),
			r.GetAttribute("Format").ToUpper());
		var big_endian = false;
		if (r.GetAttribute("IsBigEndian") != null)
			big_endian = Boolean.Parse(r.GetAttribute("IsBigEndian"));
		uint display_ul = 0;
		if (r.GetAttribute("DisplayUL") != null)
			display_ul = uint.Parse(r.GetAttribute("DisplayUL"));
		string head = "";
		if (r.GetAttribute("Header") != null)
			head = r.GetAttribute("Header");
		string um = "";
		if (r.GetAttribute("UM") != null)
			um = r.GetAttribute("UM");
		uint ndecimal = 0;
		if (r.GetAttribute("NDecimal") != null)
			ndecimal = uint.Parse(r.GetAttribute("NDecimal"));

		var o = new BufferDataFormat(name, format, big_endian, pdl, display_ul, head, um, ndecimal);

		// The struct copy o still refers to the same dictionary the constructor created, so
		// entries added here are present in the returned value.
		if (o.IsEnum())
		{
			// For ListValues "0;1;2" and ListStrings "Off;On;Fault", raw 1 maps to "On". A
			// repeated value makes Dictionary.Add throw.
			string[] s_vals = r.GetAttribute("ListValues").Split(';');
			uint[] vals = new uint[s_vals.Length];
			for (int i = 0; i < s_vals.Length; i++)
			{
				vals[i] = uint.Parse(s_vals[i]);
			}
			string[] strs = r.GetAttribute("ListStrings").Split(';');
			if (vals.Length != strs.Length)
			{
				throw new Exception(String.Format(
					"BufferDataFormat: ENUM description error: ListValues.Len={0}, ListStrings.Len={1}",
					vals.Length, strs.Length));
			}
			for (int i = 0; i < vals.Length; i++)
			{
				o.ListDict.Add(vals[i], strs[i]);
			}
		}

		return o;
	}

	/// <summary>
	/// Size in bit for this data type
	/// </summary>
	public byte BitSize()
	{
		// Sub-byte formats return 1 to 7. The time formats return 48 and 128, the byte counts of
		// their arrays times 8. Any unlisted value falls back to 1.
		switch (this.Format)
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
	/// Extract D data value from buffer, bit_offset is offset from the start of the buffer
	/// </summary>
	/// <param name="buffer">byte array</param>
	/// <param name="bit_offset">bit offset from buffer first bit</param>
	/// <returns>data value</returns>
	public object ExtractValue(byte[] buffer, uint bit_offset)
	{
		// bi is the byte index and bs the bit position inside that byte: bit_offset 13 gives bi 1
		// and bs 5. Only sub-byte formats use bs; wider formats read from byte bi.
		var bi = bit_offset / 8;
		var bs = bit_offset % 8;
		switch (this.Format)
		{
			case DataType.U1:
			case DataType.E1:
				// Sub-byte fields are shifted down from bs and masked to their width. U3 at bs 5
				// on byte 0xE0 gives (0xE0 >> 5) & 0x07 = 7.
				return (byte)((buffer[bi] >> (int)bs) & 0x01);
			case DataType.U2:
			case DataType.E2:
				return (byte)((buffer[bi] >> (int)bs) & 0x03);
			case DataType.U3:
			case DataType.E3:
				return (byte)((buffer[bi] >> (int)bs) & 0x07);
			case DataType.U4:
			case DataType.E4:
				return (byte)((buffer[bi] >> (int)bs) & 0x0F);
			case DataType.U5:
			case DataType.E5:
				return (byte)((buffer[bi] >> (int)bs) & 0x1F);
			case DataType.U6:
			case DataType.E6:
				return (byte)((buffer[bi] >> (int)bs) & 0x3f);
			case DataType.U7:
			case DataType.E7:
				return (byte)((buffer[bi] >> (int)bs) & 0x7f);
			case DataType.S8:
				// The boxed type differs per format (byte, UInt16, UInt32, UInt64, float, double
				// or byte[]), and FormatValue's direct unboxing casts depend on it. V1 to V7 fall
				// to the default and return null.
				return Binutils.S8FromU8(buffer[bi]);
			case DataType.X8:
			case DataType.U8:
			case DataType.P8:
			case DataType.P1_8:
			case DataType.V8:
			case DataType.E8:
				return buffer[bi];
			case DataType.S16:
				return Binutils.S16FromU16(Binutils.GetU16(buffer, bi, this.IsBigEndian));
			case DataType.X16:
			case DataType.U16:
			case DataType.P16:
			case DataType.P1_16:
			case DataType.V16:
			case DataType.E16:
				return Binutils.GetU16(buffer, bi, this.IsBigEndian);
			case DataType.S32:
				return Binutils.S32FromU32(Binutils.GetU32(buffer, bi, this.IsBigEndian));
			case DataType.X32:
			case DataType.U32:
			case DataType.T32:
			case DataType.P32:
			case DataType.P1_32:
			case DataType.V32:
			case DataType.E32:
				return Binutils.GetU32(buffer, bi, this.IsBigEndian);
			case DataType.F32:
				// F32 and F64 read the unsigned bit pattern and reinterpret it as floating point.
				return (float)Binutils.U32ToFloat(Binutils.GetU32(buffer, bi, this.IsBigEndian));
			case DataType.F64:
				return (double)Binutils.U64ToDouble(Binutils.GetU64(buffer, bi, this.IsBigEndian));
			case DataType.X64:
			case DataType.U64:
				return Binutils.GetU64(buffer, bi, this.IsBigEndian);
			case DataType.S64:
				return Binutils.S64FromU64(Binutils.GetU64(buffer, bi, this.IsBigEndian));
			case DataType.T64:
			case DataType.G64:
				return Binutils.GetU64(buffer, bi, this.IsBigEndian);
			case DataType.TD48:
			case DataType.TB48:
				{
					// Time formats copy their 6 or 16 bytes unchanged; decoding them is left to
					// the StrUtils print functions.
					var a = new byte[6];
					Array.Copy(buffer, bi, a, 0, 6);
					return a;
				}
			case DataType.TD128:
			case DataType.TB128:
				{
					var a = new byte[16];
					Array.Copy(buffer, bi, a, 0, 16);
					return a;
				}
			default:
				return null;
		}
	}

	/// <summary>
	/// Format D data value to string
	/// </summary>
	static StringBuilder FormatSb = new StringBuilder();
	public string FormatValue(object value)
	{
		// Clears the shared builder so text from the previous call is dropped.
		FormatSb.Length = 0;
		switch (this.Format)
		{
			case DataType.U1: case DataType.U2: case DataType.U3: case DataType.U4:
			case DataType.U5: case DataType.U6: case DataType.U7:
			case DataType.U8: case DataType.U16: case DataType.U32: case DataType.U64:
				{
					var mag = Convert.ToUInt64(value);
					AppendScaled(FormatSb, mag, this.NDecimal);
				}
				break;
			case DataType.S8: case DataType.S16: case DataType.S32: case DataType.S64:
				{
					// The sign is written first, then the magnitude is scaled like an unsigned
					// value. For -1234 with NDecimal 2, mag is -(-1233)+1 = 1234 and the output is
					// "-12.34".
					var so = Convert.ToInt64(value);
					if (so < 0) FormatSb.Append("-");
					var mag = (ulong)((so < 0) ? (-(so + 1)) + 1 : so);
					AppendScaled(FormatSb, mag, this.NDecimal);
				}
				break;
			case DataType.X8:
				// These casts unbox directly, so value must be boxed as exactly byte, UInt16,
				// UInt32 or UInt64, as ExtractValue and ParseRawValue produce; any other boxed
				// type throws InvalidCastException.
				FormatSb.AppendFormat("0x{0:X2}", (byte)value);
				break;
			case DataType.X16:
				FormatSb.AppendFormat("0x{0:X4}", (UInt16)value);
				break;
			case DataType.X32:
				FormatSb.AppendFormat("0x{0:X8}", (UInt32)value);
				break;
			case DataType.X64:
				FormatSb.AppendFormat("0x{0:X16}", (UInt64)value);
				break;
			case DataType.P8: case DataType.P16: case DataType.P32:
				{
					var ai1 = Convert.ToInt32(value);
					// Without a parameter list the bare number is returned early, so no unit is
					// appended. Otherwise the number is looked up in table 0 (table 1 in the P1
					// branch), and an unknown number prints padded to three digits, e.g. 7 as
					// "P0_007 (no description)".
					if (this.ParamDescList == null) return ai1.ToString();
					var pd = this.ParamDescList.FindByNumber(ai1, 0);
					if (pd != null)
					{
						FormatSb.Append(pd.FormatPath(true));
						FormatSb.Append(pd.Name);
					}
					else
					{
						FormatSb.AppendFormat("P0_{0:d3} (no description)", ai1);
					}
				}
				break;
			case DataType.P1_8: case DataType.P1_16: case DataType.P1_32:
				{
					var ai1 = Convert.ToInt32(value);
					if (this.ParamDescList == null) return ai1.ToString();
					var pd = this.ParamDescList.FindByNumber(ai1, 1);
					if (pd != null)
					{
						FormatSb.Append(pd.FormatPath(true));
						FormatSb.Append(pd.Name);
					}
					else
					{
						FormatSb.AppendFormat("P1_{0:d3} (no description)", ai1);
					}
				}
				break;
			case DataType.F32:
				{
					var f = (float)value;
					FormatSb.Append(f.ToString(StrUtils.UsNF));
				}
				break;
			case DataType.F64:
				{
					var d = (double)value;
					FormatSb.Append(d.ToString(StrUtils.UsNF));
				}
				break;
			case DataType.T32:
				{
					FormatSb.Append(StrUtils.FormatT32_200ms((uint)value));
				}
				break;
			case DataType.T64:
			case DataType.G64:
				{
					FormatSb.Append(StrUtils.Format_T64((ulong)value));
				}
				break;
			case DataType.E1: case DataType.E2: case DataType.E3: case DataType.E4:
			case DataType.E5: case DataType.E6: case DataType.E7:
			case DataType.E8: case DataType.E16: case DataType.E32:
				{
					// Shows the enum label when the value has one, otherwise the plain number.
					var u = Convert.ToUInt32(value);
					if (this.ListDict.ContainsKey(u))
						FormatSb.Append(this.ListDict[u]);
					else
						FormatSb.Append(u.ToString());
					break;
				}
			case DataType.TB48:
				{
					FormatSb.Append(StrUtils.RtcPrint_Bin6byte((byte[])value));
					break;
				}
			case DataType.TD48:
				{
					FormatSb.Append(StrUtils.RtcPrint_Bcd6byte((byte[])value));
					break;
				}
			case DataType.TB128:
				{
					FormatSb.Append(StrUtils.RtcPrint_Bin16byte((byte[])value));
					break;
				}
			case DataType.TD128:
				{
					FormatSb.Append(StrUtils.RtcPrint_Bcd16byte((byte[])value));
					break;
				}
		}
		// The unit follows after a space for every format that reaches this point. Void formats
		// match no case, so they yield only the unit or an empty string.
		if (!string.IsNullOrEmpty(this.UM))
		{
			FormatSb.Append(" " + this.UM);
		}
		return FormatSb.ToString();
	}

	/// <summary>
	/// Splits mag by 10^ndec and zero-pads the fraction to ndec digits: 1234 with 3 gives "1.234",
	/// and 5 with 2 gives "0.05". ndec above 6 is logged and printed unscaled.
	/// </summary>
	static void AppendScaled(StringBuilder sb, ulong mag, uint ndec)
	{
		if (ndec == 0)
		{
			sb.Append(mag.ToString());
			return;
		}

		if (ndec > 6)
		{
			LOG.Error(String.Format("NDecim>6 not supported on BufferDataFormat"));
			sb.Append(mag.ToString());
			return;
		}

		ulong div = 1;
		for (uint i = 0; i < ndec; i++) div *= 10;

		sb.Append((mag / div).ToString());
		sb.Append('.');
		sb.Append((mag % div).ToString().PadLeft((int)ndec, '0'));
	}

	/// <summary>
	/// V8, V16 and V32 count as void together with the sub-byte V formats.
	/// </summary>
	public bool IsVoid()
	{
		if (this.Format == DataType.V1) return true;
		if (this.Format == DataType.V2) return true;
		if (this.Format == DataType.V3) return true;
		if (this.Format == DataType.V4) return true;
		if (this.Format == DataType.V5) return true;
		if (this.Format == DataType.V6) return true;
		if (this.Format == DataType.V7) return true;
		if (this.Format == DataType.V8) return true;
		if (this.Format == DataType.V16) return true;
		if (this.Format == DataType.V32) return true;
		return false;
	}

	public bool IsEnum()
	{
		if (this.Format == DataType.E1) return true;
		if (this.Format == DataType.E2) return true;
		if (this.Format == DataType.E3) return true;
		if (this.Format == DataType.E4) return true;
		if (this.Format == DataType.E5) return true;
		if (this.Format == DataType.E6) return true;
		if (this.Format == DataType.E7) return true;
		if (this.Format == DataType.E8) return true;
		if (this.Format == DataType.E16) return true;
		if (this.Format == DataType.E32) return true;
		return false;
	}

	/// <summary>
	/// Multiplies the parsed text by 10^NDecimal, so "12.34" with NDecimal 2 gives 1234. NDecimal
	/// above 6 leaves the factor at 1. Callers cast the result to an integer type, which truncates
	/// toward zero ("12.345" gives 1234) and throws OverflowException when the value does not fit.
	/// </summary>
	decimal ParseDecimalToRaw(string s)
	{
		var m = decimal.One;
		switch (this.NDecimal)
		{
			case 0: m = decimal.One; break;
			case 1: m = new decimal(10); break;
			case 2: m = new decimal(100); break;
			case 3: m = new decimal(1000); break;
			case 4: m = new decimal(10000); break;
			case 5: m = new decimal(100000); break;
			case 6: m = new decimal(1000000); break;
		}
		return decimal.Parse(s, StrUtils.UsNF) * m;
	}
	/// <summary>
	/// Parse value from string to raw value object
	/// </summary>
	/// <param name="value_str"></param>
	/// <returns></returns>
	public object ParseRawValue(string value_str)
	{
		// Returns a boxed value sized for ParseToArray. P formats match no case and reach the
		// final throw, and void formats throw at once.
		switch (this.Format)
		{
			case DataType.V1: case DataType.V2: case DataType.V3: case DataType.V4:
			case DataType.V5: case DataType.V6: case DataType.V7: case DataType.V8:
			case DataType.V16: case DataType.V32:
				throw new Exception("Unable to parse void value");
			case DataType.U1:
				// Sub-byte unsigned values ignore NDecimal and keep only their low bits: "9" as U3
				// gives 9 & 7 = 1.
				return (byte)((byte.Parse(value_str) & 0x01));
			case DataType.U2:
				return (byte)((byte.Parse(value_str) & 0x03));
			case DataType.U3:
				return (byte)((byte.Parse(value_str) & 0x07));
			case DataType.U4:
				return (byte)((byte.Parse(value_str) & 0x0F));
			case DataType.U5:
				return (byte)((byte.Parse(value_str) & 0x1F));
			case DataType.U6:
				return (byte)((byte.Parse(value_str) & 0x3f));
			case DataType.U7:
				return (byte)((byte.Parse(value_str) & 0x7f));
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
				return (short)ParseDecimalToRaw(value_str);
			case DataType.S32:
				return (int)ParseDecimalToRaw(value_str);
			case DataType.S64:
				return (long)ParseDecimalToRaw(value_str);
			case DataType.X8:
				return byte.Parse(StripHexHeader(value_str),
					System.Globalization.NumberStyles.HexNumber);
			case DataType.X16:
				return UInt16.Parse(StripHexHeader(value_str),
					System.Globalization.NumberStyles.HexNumber);
			case DataType.X32:
				return UInt32.Parse(StripHexHeader(value_str),
					System.Globalization.NumberStyles.HexNumber);
			case DataType.X64:
				return UInt64.Parse(StripHexHeader(value_str),
					System.Globalization.NumberStyles.HexNumber);
			case DataType.F32:
				// Floats come back as their UInt32 or UInt64 bit pattern rather than as float or
				// double, so ParseToArray writes the raw bits.
				return Binutils.FloatToU32(float.Parse(value_str, StrUtils.UsNF));
			case DataType.F64:
				return (UInt64)BitConverter.DoubleToInt64Bits(double.Parse(value_str, StrUtils.UsNF));
			case DataType.T32:
				{
					return StrUtils.ParseT32_200ms(value_str);
				}
			case DataType.T64:
			case DataType.G64:
				{
					return StrUtils.ParseT64(value_str);
				}
			case DataType.E1: case DataType.E2: case DataType.E3: case DataType.E4:
			case DataType.E5: case DataType.E6: case DataType.E7:
			case DataType.E8: case DataType.E16: case DataType.E32:
				// An exact label match wins and returns the uint key. Otherwise the text is parsed
				// as a number for E8, E16 and E32, while E1 to E7 return the int 0.
				foreach (var p in this.ListDict)
				{
					if (p.Value == value_str) return p.Key;
				}
				if (this.Format == DataType.E8) return byte.Parse(value_str);
				if (this.Format == DataType.E16) return UInt16.Parse(value_str);
				if (this.Format == DataType.E32) return UInt32.Parse(value_str);
				return 0;
			case DataType.TB48:
					return StrUtils.DateTime_TB48(value_str);
			case DataType.TD48:
					return StrUtils.DateTime_TD48(value_str);
			case DataType.TB128:
					return StrUtils.DateTime_TB128(value_str);
			case DataType.TD128:
					return StrUtils.DateTime_TD128(value_str);

		}
		throw new Exception(String.Format("Unable to parse fmt={0} value", Format));
	}

	/// <summary>
	/// Remove "0x" string header if present
	/// </summary>
	/// <param name="s"></param>
	/// <returns></returns>
	static string StripHexHeader(string s)
	{
		// The prefix check ignores case, so "0XFF" and "0xff" both become "FF".
		if (s.ToLower().StartsWith("0x"))
			return s.Substring(2);
		return s;
	}

	/// <summary>
	/// Only Name, Format and IsBigEndian are compared; the parameter list, unit, decimals and enum
	/// labels do not affect equality. Both operators delegate here.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (!(obj is BufferDataFormat)) return false;
		BufferDataFormat o = (BufferDataFormat)obj;
		if (this.Name != o.Name) return false;
		if (this.Format != o.Format) return false;
		if (this.IsBigEndian != o.IsBigEndian) return false;
		return true;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static bool operator ==(BufferDataFormat a, BufferDataFormat b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(BufferDataFormat a, BufferDataFormat b)
	{
		return !a.Equals(b);
	}

	/// <summary>
	/// Parse D value to byte array
	/// </summary>
	public void ParseToArray(string str_val, byte[] new_data, uint bit_offset, bool is_be)
	{
		// Byte order comes from the is_be argument, not from the IsBigEndian field.
		var v = ParseRawValue(str_val);
		var off = bit_offset / 8;
		var rbit_off = (byte)(bit_offset % 8);
		var bit_sz = BitSize();
		if (bit_sz < 8)
		{
			// The mask covers the field's bits and keeps the rest of the byte: for bit_sz 3 and
			// rbit_off 5 it is 0x07 << 5 = 0xE0, so only bits 5 to 7 of new_data[off] change.
			var mask = (byte)(((1 << bit_sz) - 1) << rbit_off);
			var val = (byte)Convert.ToUInt32(v);
			val = (byte)((val << rbit_off) & mask);
			new_data[off] = (byte)((new_data[off] & ~mask));
			new_data[off] = (byte)((new_data[off] | val));
		}
		else switch (bit_sz)
			{
				case 8:
					{
						// Signed values are reinterpreted as two's complement, so sbyte -1 is
						// written as 0xFF. Other types go through Convert, which throws
						// OverflowException when the value does not fit the width.
						var val = (v is sbyte) ? unchecked((byte)(sbyte)v) : Convert.ToByte(v);
						new_data[off] = val;
					}
					break;
				case 16:
					{
						var val = (v is short) ? unchecked((UInt16)(short)v) : Convert.ToUInt16(v);
						Binutils.SetU16(new_data, off, val, is_be);
					}
					break;
				case 32:
					{
						var val = (v is int) ? unchecked((UInt32)(int)v) : Convert.ToUInt32(v);
						Binutils.SetU32(new_data, off, val, is_be);
					}
					break;
				case 64:
					{
						var val = (v is long) ? unchecked((UInt64)(long)v) : Convert.ToUInt64(v);
						Binutils.SetU64(new_data, off, val, is_be);
					}
					break;
				case 48:
					{
						// Time formats copy the 6 or 16 bytes produced by the StrUtils parse
						// functions.
						Array.Copy((byte[])v, 0, new_data, off, 6);
					}
					break;
				case 128:
					{
						Array.Copy((byte[])v, 0, new_data, off, 16);
					}
					break;
			}
	}
}
