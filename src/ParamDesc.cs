/*
 * Holds the description of one parameter read from a <Param> XML element and converts its values
 * between raw words and display text. The XML constructor checks the element and fills only the
 * fields that belong to the chosen DisplayKind. It also caches the parameter numbers in Numbers
 * and sets Par32bit last; that flag decides whether a raw word is 16 or 32 bits wide. FormatValue
 * and ParseValue serve single-word kinds, FormatValue2 and ParseValue2 serve Numeric2 through
 * JoinNumeric2 and SplitNumeric2, and the X/Y variants serve graph axes. Several formatters build
 * their text in one static StringBuilder that all instances share. IsUlValid decides readability
 * from the UL list or from a legacy threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using Norlania;

/// <summary>
/// Each instance is built either from a bare path, which leaves every display field at its default,
/// or from a &lt;Param&gt; element, and is read-only afterwards apart from TargetN.
/// </summary>
public class ParamDesc {
	/// <summary>
	/// Values start at 1, so a default-initialised Kind of 0 matches no member; the constructor
	/// maps the Kind attribute onto these names with Enum.Parse, which is case-sensitive.
	/// </summary>
	public enum DisplayKind {
		Numeric = 1,
		List,
		Graph,
		GraphXY,
		Numeric2,
		Bitfield,
		String
	}

	/// <summary>
	/// Chosen by name from the NumericMode, NumericModeX or NumericModeY attributes; the same value
	/// selects both the formatting and the parsing branch, so the two must be kept in step.
	/// </summary>
	public enum DisplayNumericMode {
		Signed = 1,
		Unsigned,
		Hex,
		Binary,
		Float,
		Ipv4,
        Ascii
	}

	/// <summary>
	/// Menu path split on backslashes, e.g. "A\B" gives {"A","B"}; it is an empty array when the
	/// attribute is missing.
	/// </summary>
	public readonly string[] Path;
	public readonly string Name = "";

	/// <summary>
	/// all parameters: indicates which UL can read this Param
	/// </summary>
	public readonly byte[] UL;

	/// <summary>
	/// Indicates which UL can read this Param, using old version of the <descriptor> format. Only users with H2, M4 or M5 access were allowed to read all parameters, while lower UL can read some.
	/// </summary>
	private readonly bool LegacyUl; 

	public readonly DisplayKind Kind;
	public readonly string Description;
	public readonly string MeasureUnit;
	public readonly bool BatchLoad;

	/// <summary>
	/// Stays 0 when the Table attribute is absent or empty.
	/// </summary>
	public readonly byte Table;

	public readonly DisplayNumericMode NumericMode = DisplayNumericMode.Signed;

	// valid only for num1/num2
	public readonly double KScale = 1.0;

	/// <summary>
	/// For Graph and GraphXY it is set to the first Y or X number, so ToString and error text still
	/// have a number to print.
	/// </summary>
	public readonly ushort NumberLo;
	public readonly ushort NumberHi; // only used for Numeric2
	public readonly byte NDecimal;
	public readonly byte NItems; // only used in enum
	/// <summary>
	/// Holds the matching values for List and bit numbers for Bitfield; the constructor makes it
	/// exactly NItems long, the same as ListStrings.
	/// </summary>
	public readonly uint[] ListValues;
	public readonly string[] ListStrings; // list values as strings
	public readonly byte NPoints; // for both Graph and GraphXY
	public readonly ushort[] XNumbers; // GraphXY only
	public readonly int[] XValues; // Graph only
	public readonly ushort[] YNumbers; // for both Graph and GraphXY

	public readonly string XLabel;
	public readonly string YLabel;
	public readonly byte NDecimalX; // GraphXY only
	public readonly byte NDecimalY;
	public readonly string MeasureUnitX;
	public readonly string MeasureUnitY;
	public readonly DisplayNumericMode NumericModeX = DisplayNumericMode.Signed; // GraphXY only
	public readonly DisplayNumericMode NumericModeY = DisplayNumericMode.Signed;

	/// <summary>
	/// Copied from the constructor argument at the very end of parsing; together with Kind it
	/// selects 16-bit, 32-bit or 64-bit handling in every formatter and parser.
	/// </summary>
	private bool Par32bit;

	/// <summary>
	/// Cached representation of the Numbers iterator (possibly a joined map of multiple params)
	/// </summary>
	ushort[] Numbers;

	public int TargetN = -1;

	/// <summary>
	/// Only Path is set: Kind stays 0, so FormatValue and ParseValue reach their final throw, and
	/// ToString prints just the path because Name is empty.
	/// </summary>
	public ParamDesc(string[] path) {
		Path = path;
	}

    public ParamDesc(XElement el, bool par32bit) {

		// The line number is only used to point XmlException messages at the failing element.
		int line = ((IXmlLineInfo)el).LineNumber;

		// chech tag name
		if (el.Name != "Param") {
			// The caller must hand over <Param> elements one at a time; any other tag aborts
			// parsing.
			throw new XmlException(string.Format("Param description parsing out of sync, aborting (line {0})", line));
		}

		// read the common attributes
		Name = (string)el.Attribute("Name");

		string sTable = (string)el.Attribute("Table");
		if (!string.IsNullOrEmpty(sTable)) {
			// byte.Parse throws for values above 255 or for non-numeric text, which stops the
			// whole element.
			Table = byte.Parse(sTable);
		}

		string sPath = (string)el.Attribute("Path");
		if (!string.IsNullOrEmpty(sPath)) {
			Path = sPath.Split('\\');
		} else {
			Path = new string[0];
		}

		// UL can be a ';' separated lost of user levels
		// or a single number: in this case mark the parameter as "LegacyUl"
		string sUL = (string)el.Attribute("UL");
		// For example UL="0;3;5" gives UL = {0,3,5} and strict matching in IsUlValid; each entry
		// must parse as a byte or an XmlException names it.
		if (!string.IsNullOrEmpty(sUL)) {
			LegacyUl = false;
			// use UL as a list of numbers (a UL can be 0)
			string[] values = sUL.Split(';');
			if (values.Length == 0) {
				throw new XmlException(string.Format("UL attribute expects a ';' separated list of displaying user levels (line {0})", line));
			}
			UL = new byte[values.Length];
			for (int i = 0; i < values.Length; ++i) {
				try {
					UL[i] = byte.Parse(values[i]);
				} catch {
					throw new XmlException(string.Format("UL[{0}] is not a valid value (line {1})", values[i], line));
				}
			}
        } else {
            // Legacy User Level
            LegacyUl = true;
            // Without UL the DisplayUL attribute is required; its single value becomes the minimum
            // level checked in IsUlValid.
            UL = new byte[1];
            UL[0] = byte.Parse((string)el.Attribute("DisplayUL"));
        }

		// BatchLoad is true when the attribute is missing and also when its text is not a valid
		// bool, so only an explicit "false" turns it off.
		BatchLoad = true;
		if (el.Attribute("BatchLoad") != null && !bool.TryParse((string)el.Attribute("BatchLoad"), out BatchLoad)) {
			BatchLoad = true;
		}

		// Enum.Parse throws on an unknown name, and a missing Kind attribute also throws, so every
		// element must carry a valid Kind.
		Kind = (DisplayKind)Enum.Parse(typeof(DisplayKind),
			(string)el.Attribute("Kind"));

		switch (Kind) {
			case DisplayKind.Numeric:
				NumberLo = ushort.Parse((string)el.Attribute("Number"));
				NumericMode = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (string)el.Attribute("NumericMode"));
				// This check uses the par32bit argument because the Par32bit field is not assigned
				// until the end of the constructor.
				if (NumericMode == DisplayNumericMode.Ipv4 && !par32bit) {
					throw new XmlException(string.Format("Ipv4 numeric mode allowed with \"numeric2\" kind (line {0})", line));
				}

				if (el.Attribute("NDecimal") != null) {
					NDecimal = byte.Parse((string)el.Attribute("NDecimal"));
				}

				if (el.Attribute("MeasureUnit") != null) {
					MeasureUnit = (string)el.Attribute("MeasureUnit");
				}

				if (el.Attribute("KScale") != null) {
					KScale = StrUtils.ParseDouble(((string)el.Attribute("KScale")));
				}

				// A single-word parameter caches just its own number in Numbers.
				Numbers = new ushort[] { NumberLo };
				break;

			// Reads two parameter numbers; JoinNumeric2 later combines the words read from
			// NumberLo and NumberHi into one value.
			case DisplayKind.Numeric2:
				NumberLo = ushort.Parse((string)el.Attribute("NumberLo"));
				NumberHi = ushort.Parse((string)el.Attribute("NumberHi"));
				NumericMode = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (string)el.Attribute("NumericMode"));

				if (el.Attribute("NDecimal") != null) {
					NDecimal = byte.Parse((string)el.Attribute("NDecimal"));
				}

				if (el.Attribute("MeasureUnit") != null) {
					MeasureUnit = (string)el.Attribute("MeasureUnit");
				}

				if (el.Attribute("KScale") != null) {
					KScale = StrUtils.ParseDouble((string)el.Attribute("KScale"));
				}

				// With 32-bit words a Numeric2 is a 64-bit value, and InternalFormatNumeric64 has
				// no Ipv4 branch, so the combination is rejected while parsing.
				if (par32bit && NumericMode == DisplayNumericMode.Ipv4) {
					throw new XmlException(string.Format("Ipv4 numeric mode not allowed for 64bit \"numeric2\" kind (line {0})", line));
				}

				// Numbers keeps the low word first, the order used by ParseValue2 and
				// SplitNumeric2.
				Numbers = new ushort[] { NumberLo, NumberHi };
				break;

			case DisplayKind.List:
			case DisplayKind.Bitfield:
				NumberLo = ushort.Parse((string)el.Attribute("Number"));
				NItems = byte.Parse((string)el.Attribute("NItems"));
				// For example ListValues="0;1;2" with NItems="3" and three ListStrings gives the
				// pairs used by FormatValue and ParseValue; a count mismatch throws below.
				string[] items = ((string)el.Attribute("ListValues")).Split(';');
				ListValues = new uint[items.Length];
				for (int n = 0; n < items.Length; n++) {
					ListValues[n] = uint.Parse(items[n]);
				}
				ListStrings = ((string)el.Attribute("ListStrings")).Split(';');
				if (ListValues.Length != NItems || ListStrings.Length != NItems) {
					throw new Exception(string.Format("Parameter LIST description error: NItems={0}, ListValues.Len={1}, ListStrings.Len={2}", NItems, ListValues.Length, ListStrings.Length));
				}
				Numbers = new ushort[] { NumberLo };
				break;

			case DisplayKind.Graph: {
					if (el.Attribute("NPoints") == null) {
						throw new Exception("Parameter description list: unable to find NPoints in Graph");
					}

					// Fewer than 3 points is rejected; NPoints is also the bound used by
					// XNumbersContains and YNumbersContains.
					NPoints = byte.Parse((string)el.Attribute("NPoints"));
					if (NPoints < 3) {
						throw new Exception("Parameter description list: Graph needs at least 3 points");
					}

					XLabel = (string)el.Attribute("XLabel") ?? "";
					YLabel = (string)el.Attribute("YLabel") ?? "";

					NumericModeX = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (string)el.Attribute("NumericModeX"));
					NumericModeY = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (string)el.Attribute("NumericModeY"));

					if (el.Attribute("NDecimalX") != null) {
						NDecimalX = byte.Parse((string)el.Attribute("NDecimalX"));
					}

					if (el.Attribute("NDecimalY") != null) {
						NDecimalY = byte.Parse((string)el.Attribute("NDecimalY"));
					}

					if (el.Attribute("MeasureUnitX") != null) {
						MeasureUnitX = (string)el.Attribute("MeasureUnitX");
					}

					if (el.Attribute("MeasureUnitY") != null) {
						MeasureUnitY = (string)el.Attribute("MeasureUnitY");
					}

					// In a Graph the X axis holds fixed integers read from the XML, while only the
					// Y points are parameters; XNumbers is set to null to mark that.
					string[] xvalues = ((string)el.Attribute("XValues")).Split(';');
					XValues = new int[xvalues.Length];
					XNumbers = null;
					for (int i = 0; i < xvalues.Length; ++i) { XValues[i] = int.Parse(xvalues[i]); }

					string[] ypnumbers = ((string)el.Attribute("YNumbers")).Split(';');
					YNumbers = new ushort[ypnumbers.Length];
					for (int i = 0; i < ypnumbers.Length; ++i) { YNumbers[i] = ushort.Parse(ypnumbers[i]); }
					if (YNumbers.Length > 0) {
						NumberLo = YNumbers[0]; // dummy redefinition for consistency;
					}

					// Numbers refers to the same array as YNumbers, not a copy.
					Numbers = YNumbers;

					break;
				}

			case DisplayKind.GraphXY: {
					if (el.Attribute("NPoints") == null) {
						throw new Exception("Parameter description list: unable to find NPoints in GraphXY");
					}
					NPoints = byte.Parse((string)el.Attribute("NPoints"));
					if (NPoints < 3) {
						throw new Exception("Parameter description list: GraphXY needs at least 3 points");
					}

					XLabel = (string)el.Attribute("XLabel") ?? "";
					YLabel = (string)el.Attribute("YLabel") ?? "";

					NumericModeX = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (string)el.Attribute("NumericModeX"));
					NumericModeY = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (string)el.Attribute("NumericModeY"));

					if (el.Attribute("NDecimalX") != null) {
						NDecimalX = byte.Parse((string)el.Attribute("NDecimalX"));
					}

					if (el.Attribute("NDecimalY") != null) {
						NDecimalY = byte.Parse((string)el.Attribute("NDecimalY"));
					}

					if (el.Attribute("MeasureUnitX") != null) {
						MeasureUnitX = (string)el.Attribute("MeasureUnitX");
					}

					if (el.Attribute("MeasureUnitY") != null) {
						MeasureUnitY = (string)el.Attribute("MeasureUnitY");
					}

					// In GraphXY both axes are parameters, one number per point for X and one for
					// Y.
					string[] xp = ((string)el.Attribute("XNumbers")).Split(';');
					XNumbers = new ushort[xp.Length];
					for (int i = 0; i < xp.Length; ++i) { XNumbers[i] = ushort.Parse(xp[i]); }

					string[] yp = ((string)el.Attribute("YNumbers")).Split(';');
					YNumbers = new ushort[yp.Length];
					for (int i = 0; i < yp.Length; ++i) { YNumbers[i] = ushort.Parse(yp[i]); }

					if (XNumbers.Length > 0) {
						NumberLo = XNumbers[0]; // dummy redefinition for consistency;
					}

					// The layout is all X numbers followed by all Y numbers, e.g. X {10,11,12} and
					// Y {20,21,22} give {10,11,12,20,21,22}.
					Numbers = new ushort[XNumbers.Length * 2];
					for (int i = 0; i < xp.Length; ++i) { Numbers[i] = XNumbers[i]; }
					for (int i = 0; i < xp.Length; ++i) { Numbers[i + xp.Length] = YNumbers[i]; }

					break;
				}

			case DisplayKind.String: {
                // A String parameter spans several words; FormatValueStr turns their raw values
                // back into characters in this order.
                string[] xp = ((string)el.Attribute("Numbers")).Split(';');
					Numbers = new ushort[xp.Length];
					for (int i = 0; i < xp.Length; ++i) {
						Numbers[i] = ushort.Parse(xp[i]);
					}

					break;
				}

			default:
				throw new Exception(string.Format("Unknown parameter kind {0}", Kind));
		}

		// The description is the text of the first child element, or empty when there is none.
		string desc = el.Elements().FirstOrDefault()?.Value ?? "";

		// workaround for some badly formatted html descriptors
		if (desc.Contains("<html")) {
			// Text containing "<html" loses its line breaks, while plain text has each \n turned
			// into \r\n.
			desc = desc.Replace("\n", "");
			Description = desc;
		} else {
			Description = desc.Replace("\n", "\r\n");
		}

		Par32bit = par32bit;
	}

	string ConvertPlainToHtml(string s) {
		s = s.Replace("\n", "\r\n"); // testerminal wants crlf in and out, differs from Win32

		return s;
	}


	/// <summary>
	/// With last_separator true a separator follows every element, so {"A","B"} gives "A &gt; B
	/// &gt; ", ready for a name to be appended; otherwise it gives "A &gt; B".
	/// </summary>
	public string FormatPath(bool last_separator) {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < Path.Length; ++i) {
			sb.Append(Path[i]);
			if (last_separator) {
				sb.Append(" > ");
			} else {
				if (i < Path.Length - 1) {
					sb.Append(" > ");
				}
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Uses the same backslash separator that the constructor splits Path on, so {"A","B"} with
	/// Name "X" gives "A\B\X".
	/// </summary>
	public string FormatPathName() {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < Path.Length; ++i) {
			sb.Append(Path[i]);
			sb.Append("\\");
		}
		sb.Append(Name);
		return sb.ToString();
	}

	/// <summary>
	/// With no Name only the path is shown, which is the case for instances built from a bare path.
	/// </summary>
	public override string ToString() {
		StringBuilder sb = new StringBuilder();

		if (string.IsNullOrEmpty(Name)) {
			sb.Append(FormatPath(false));
			return sb.ToString();
		}

		sb.Append(FormatPath(true));
		sb.Append(Name);

		switch (Kind) {
			case DisplayKind.Bitfield:
				sb.Append(" (Bitfield) P=");
				sb.Append(NumberLo.ToString());
				break;
			case DisplayKind.List:
				sb.Append(" (List) P=");
				sb.Append(NumberLo.ToString());
				break;
			case DisplayKind.Numeric:
				sb.Append(" (Num) P=");
				sb.Append(NumberLo.ToString());
				break;
			// Numeric2 is shown high number first, e.g. NumberHi 101 and NumberLo 100 give
			// "P=101-100".
			case DisplayKind.Numeric2:
				sb.Append(" (Num) P=");
				sb.Append(NumberHi.ToString());
				sb.Append("-");
				sb.Append(NumberLo.ToString());
				break;
			case DisplayKind.Graph:
				sb.Append(" (Graph) X=");
				for (int i = 0; i < XValues.Length; ++i) {
					sb.Append(XValues[i].ToString());
					if (i < XValues.Length - 1) {
						sb.Append(",");
					}
				}
				sb.Append(" Y=");
				for (int i = 0; i < YNumbers.Length; ++i) {
					sb.Append("P" + YNumbers[i].ToString());
					if (i < YNumbers.Length - 1) {
						sb.Append(",");
					}
				}
				break;
			case DisplayKind.GraphXY:
				sb.Append(" (GraphXY) X=");
				for (int i = 0; i < XNumbers.Length; ++i) {
					sb.Append("P" + XNumbers[i].ToString());
					if (i < XNumbers.Length - 1) {
						sb.Append(",");
					}
				}
				sb.Append(" Y=");
				for (int i = 0; i < YNumbers.Length; ++i) {
					sb.Append("P" + YNumbers[i].ToString());
					if (i < YNumbers.Length - 1) {
						sb.Append(",");
					}
				}
				break;
			case DisplayKind.String:
				sb.Append(" (String) ");
				for (int i = 0; i < Numbers.Length; ++i) {
					sb.Append("P" + Numbers[i].ToString());
					if (i < Numbers.Length - 1) {
						sb.Append(",");
					}
				}
				break;
		}
		return sb.ToString();
	}

	/// <summary>
	/// Static, so all instances share this buffer; each user clears it before writing.
	/// </summary>
	static StringBuilder FormatSb = new StringBuilder();

	/// <summary>
	/// Handles the single-word kinds; a 64-bit Numeric2 must go through FormatValue2 instead, and
	/// Graph, GraphXY and String fall through to the throw.
	/// </summary>
	public string FormatValue(uint raw_value) {
		switch (Kind) {
			case DisplayKind.Numeric:
				return InternalFormatNumeric(raw_value, NDecimal, NumericMode);

			case DisplayKind.Numeric2: 
					if (Is64bit) {
						throw new Exception("Use FormatValue2 for 64bit Numeric2 (par=" + FormatPathName() + ")");
					}
					return InternalFormatNumeric(raw_value, NDecimal, NumericMode);

			case DisplayKind.Bitfield:
				FormatSb.Length = 0;
				// Every defined bit yields one entry in ListValues order: its name when set, "__"
				// when clear. For bits {0,3} named {"A","B"}, raw 9 gives "A, B" and raw 1 gives
				// "A, __".
				for (int i = 0; i < ListValues.Length; ++i) {
					byte bitno = (byte)ListValues[i];
					uint mask = (uint)(1 << bitno);
					if ((raw_value & mask) != 0) {
						if (FormatSb.Length > 0) {
							FormatSb.Append(", ");
						}
						FormatSb.Append(ListStrings[i]);
					} else {
						if (FormatSb.Length > 0) {
							FormatSb.Append(", ");
						}
						FormatSb.Append("__");
					}
				}
				return FormatSb.ToString();

			case DisplayKind.List:
				FormatSb.Length = 0;
				// If no list value matches, the raw number is shown as decimal text instead of
				// throwing.
				for (int i = 0; i < NItems; ++i) {
					if (raw_value == ListValues[i]) {
						return ListStrings[i];
					}
				}
				FormatSb.AppendFormat("{0}", raw_value);
				return FormatSb.ToString();
		}

		throw new Exception(string.Format("Don't know how to FormatValue for Kind {0}", Kind));
	}

	/// <summary>
	/// decim means decimal places for Signed, Unsigned and Float, but digit count for Hex and bit
	/// count for Binary. Numeric2 is always handled as 32-bit, because it is either two 16-bit
	/// words joined or a single word here.
	/// </summary>
	private string InternalFormatNumeric(uint raw_value, byte decim, DisplayNumericMode num_mode) {
		FormatSb.Length = 0;
		long svalue = raw_value;
		bool par32 = Par32bit || (Kind == DisplayKind.Numeric2);

		switch (num_mode) {
			case DisplayNumericMode.Signed:
				if (par32) {
					// The raw word is first sign-extended from 32 or 16 bits, so 16-bit raw 0xFFF6
					// becomes -10.
					svalue = Binutils.S32FromU32(raw_value);
				} else {
					svalue = Binutils.S16FromU16((ushort)(raw_value & 0xFFFF));
				}

				svalue = (long)Math.Round((svalue / KScale));

				if (decim > 0) {
					// The sign is printed separately because integer division drops it for small
					// values: -5 with decim 1 gives 0 from -5/10, but formatting the magnitude
					// prints "-0.5".
					bool isneg = svalue < 0;
					svalue = Math.Abs(svalue);
					long tenpow = (long)Math.Pow(10, decim);
					FormatSb.AppendFormat("{0}{1}.", isneg ? "-" : "", svalue / tenpow);
					// The pattern pads the fractional part to decim digits, so 1234 with decim 3
					// prints "1.234" and 1005 prints "1.005".
					string pattern = string.Format("{{0:D{0}}}", decim);
					FormatSb.AppendFormat(pattern, (Math.Abs(svalue) % tenpow));
				} else {
					FormatSb.AppendFormat("{0}", svalue);
				}
				return FormatSb.ToString();

			case DisplayNumericMode.Unsigned:
				if (!par32) {
					// Only the low 16 bits count for a 16-bit parameter, whatever the upper bits
					// hold.
					svalue = svalue & 0xFFFF;
				}

				svalue = (long)Math.Round((svalue / KScale));

				if (decim > 0) {
					long tenpow = (long)Math.Pow(10, decim);
					FormatSb.AppendFormat("{0}.", svalue / tenpow);
					string pattern = string.Format("{{0:D{0}}}", decim);
					FormatSb.AppendFormat(pattern, (Math.Abs(svalue) % tenpow));
				} else {
					FormatSb.AppendFormat("{0}", svalue);
				}
				return FormatSb.ToString();

			case DisplayNumericMode.Hex:
				if (par32) {
					// decim sets the number of hex digits, defaulting to the full width: 16-bit
					// raw 0x1A prints "0x001A".
					if (decim == 0) decim = 8;
					string pattern = string.Format("0x{{0:X{0}}}", decim);
					FormatSb.AppendFormat(pattern, svalue);
				} else {
					if (decim == 0) decim = 4;
					string pattern = string.Format("0x{{0:X{0}}}", decim);
					FormatSb.AppendFormat(pattern, svalue & 0xFFFF);
				}
				return FormatSb.ToString();

			case DisplayNumericMode.Binary:
				if (par32) {
					if (decim == 0) decim = 32;
					// decim is the number of binary digits, defaulting to 32 or 16.
					return StrUtils.FormatBinary((uint)svalue, decim);
				} else {
					if (decim == 0) decim = 16;
					return StrUtils.FormatBinary((uint)svalue, decim);
				}

			case DisplayNumericMode.Float:
				if (!par32) {
					throw new Exception("Floating point not supported on 16 bit parameters");
				}
				{
					// The 32-bit raw word is taken as the bit pattern of a float, then printed
					// with decim decimals.
					float f = Binutils.U32ToFloat(raw_value);
					string pattern = string.Format("{{0:F{0}}}", decim);
					return string.Format(pattern, f);
				}

			case DisplayNumericMode.Ipv4:
				byte[] ipv4 = BitConverter.GetBytes(raw_value);
				Array.Reverse(ipv4);
				return new System.Net.IPAddress(ipv4).ToString();

            case DisplayNumericMode.Ascii:
                FormatSb.Clear();
                // The low byte is the first character; 16-bit parameters give two characters,
                // 32-bit ones give four.
                FormatSb.Append((char)(svalue & 0xFF));
                FormatSb.Append((char)((svalue >> 8) & 0xFF));
                if (par32) {
                    FormatSb.Append((char)((svalue >> 16) & 0xFF));
                    FormatSb.Append((char)((svalue >> 24) & 0xFF));
                }
                return FormatSb.ToString();
        }

		throw new Exception(string.Format("unknown DisplayNumericMode {0}", num_mode));
	}

	/// <summary>
	/// Only Numeric2 on a 32-bit parameter spans 64 bits; on a 16-bit parameter the two words fit
	/// in 32 bits and still work with FormatValue and ParseValue.
	/// </summary>
	public bool Is64bit { get { return (Kind == DisplayKind.Numeric2 && Par32bit); } }

	/// <summary>
	/// Combine two uint (hi & lo) got from a Par/Par2 operation into a single 64bit value
	/// ready to be passed to FormatValue2 (or in general to all do-something-with-me 64bit functions)
	/// In 16bp mode it ignores the high 16bit part of the uints and simply joins the little endian lower 16bit part of lo and hi in a 32bit value
	/// </summary>
	public ulong JoinNumeric2(uint lo, uint hi) {
		if (Par32bit) {
			// With Par32bit, lo=1 and hi=2 give 0x0000000200000001.
			return lo | ((ulong)hi << (32));
		} else {
			// Without Par32bit, lo=0x1234 and hi=0xABCD give 0xABCD1234, and any bits above 16 in
			// either word are dropped.
			return (lo & 0xFFFF) | (ulong)((hi & 0xFFFF) << (16));
		}
	}

	/// <summary>
	/// Does the opposite of JoinNumeric2
	/// In 16bp mode returns a 2 sized uint array ignoring the high significant 16 bits of each item
	/// </summary>
	public uint[] SplitNumeric2(ulong value) {
		// SplitNumeric2(JoinNumeric2(lo, hi)) gives back {lo, hi}, with 16-bit values masked,
		// which keeps the order used by Numbers.
		if (Par32bit) {
			return new uint[] { (uint)(value), (uint)(value >> 32) };
		} else {
			return new uint[] {
				(uint)(value & 0xFFFF),
				(uint)((value >> 16) & 0xFFFF)
			};
		}
	}

	/// <summary>
	/// Formats a 64 bit value obtained from a Par2 operation to be displayed
	/// </summary>
	/// <param name="lo">Low endian Part of the anwser obtained from Par2 operation</param>
	/// <param name="hi">High endian Part of the anwser obtained from Par2 operation</param>
	public string FormatValue2(uint lo, uint hi) {
		// In 16-bit mode the joined value fits in 32 bits and takes the 32-bit formatting path,
		// since Kind is Numeric2.
		ulong value = JoinNumeric2(lo, hi);
		if (Par32bit) {
			return InternalFormatNumeric64(value, NDecimal, NumericMode);
		} else {
			return InternalFormatNumeric((uint)value, NDecimal, NumericMode);
		}
	}

	/// <summary>
	/// Parses a string represenation of a Num2, Num1, etc into a 32 or 64 bit uints[2] to be ready to be passed to Par/Par2 with this->Number and this->NumberHi ordered in the obvious way
	/// </summary>
    public uint[] ParseValue2(string str_value) {
		// In 16-bit mode the 32-bit parse result is cut into two 16-bit words, e.g. 0x00012345
		// becomes {0x2345, 0x0001}.
		if (Par32bit) {
			return SplitNumeric2(ParseValueInternal64(str_value, NDecimal, NumericMode));
		} else {
			return SplitNumeric2(ParseValueInternal(str_value, NDecimal, NumericMode));
		}
	}

	/// <summary>
	/// Unlike ConvertToDoubleX/Y, conversion is based on this->NumericMode
	/// </summary>
	public double RawToDouble2(uint lo, uint hi) {
		// Unlike ConvertToDoubleInternal, this ignores NDecimal and KScale and returns the plain
		// numeric value of the joined bits.
		ulong value64 = JoinNumeric2(lo, hi);

		switch (NumericMode) {
			case DisplayNumericMode.Signed:
				if (Par32bit) {
					return (long)value64;
				} else {
					// The two 16-bit words form a 32-bit value, which is then taken as signed.
					return Binutils.S32FromU32((uint)value64);
				}

			case DisplayNumericMode.Float: {
					if (Par32bit) {
						return Binutils.U64ToDouble(value64);
					} else {
						return Binutils.U32ToFloat((uint)value64);
					}
				}

			default:
				// Unsigned, Hex, Binary and other modes return the joined bits as an unsigned
				// number.
				return value64;
		}
	}

	private string InternalFormatNumeric64(ulong raw_value, byte decim, DisplayNumericMode num_mode) {
		switch (num_mode) {
			case DisplayNumericMode.Signed: {
					// The 64-bit pattern is taken as two's complement, so 0xFFFFFFFFFFFFFFFF is
					// -1.
					long sval = (long)raw_value;

					// The division only runs for a non-unit KScale, so large values keep their
					// exact integer when no scaling applies.
					if (this.KScale != 1) {
						sval = (long)Math.Round(sval / this.KScale);
					}

					bool isneg = (sval < 0);
					// The sign is printed separately and the magnitude is passed on as an unsigned
					// value; writing it as -(sval+1)+1 avoids negating long.MinValue directly.
					ulong mag = (ulong)(sval >= 0 ? sval : (-(sval + 1) + 1)); // b2s, ulong overflow
					return (isneg ? "-" : "") + FormatDecimal64(mag, decim);
				}

			case DisplayNumericMode.Unsigned: {
					ulong uval = raw_value;
					if (this.KScale != 1) {
						uval = (ulong)Math.Round(uval / this.KScale);
					}

					return FormatDecimal64(uval, decim);
				}

			case DisplayNumericMode.Hex:
				// decim is the hex digit count and defaults to all 16 digits.
				if (decim == 0) decim = 16;
				return "0x" + raw_value.ToString("X" + decim);

			case DisplayNumericMode.Binary:
				if (decim == 0 || decim > 64) decim = 64;
				return StrUtils.FormatBinary(raw_value, decim);

			case DisplayNumericMode.Float:
				// The raw bits are taken as a double, unlike the 32-bit path, which treats them as
				// a float.
				return Binutils.U64ToDouble(raw_value).ToString("F" + decim);

            case DisplayNumericMode.Ascii:
                StringBuilder ascii = new StringBuilder();
                // All eight bytes become characters, lowest byte first, including any zero bytes.
                for (int n = 0; n < 8; ++n) {
                    ascii.Append((char)((raw_value >> (8 * n)) & 0xFF));
                }
                return ascii.ToString();
        }

		throw new Exception(string.Format("DisplayNumericMode {0} not supported for 64bit values", num_mode));
	}

	/// <summary>
	/// Left-pads with zeros so at least one digit stays before the point: mag 5 with decim 2 pads
	/// to "005" and gives "0.05", and 12345 gives "123.45".
	/// </summary>
	private static string FormatDecimal64(ulong mag, byte decim) {
		if (decim == 0) {
			return mag.ToString();
		} else {
			// formato zpd
			string s = mag.ToString().PadLeft(decim + 1, '0');
			return s.Substring(0, s.Length - decim) + "." + s.Substring(s.Length - decim);
		}
	}

	private ulong ParseValueInternal64(string str_value, byte decim, DisplayNumericMode mode) {
		System.Globalization.CultureInfo ic = CultureInfo.InvariantCulture;
		switch (mode) {
			case DisplayNumericMode.Signed:
			case DisplayNumericMode.Unsigned:
				// The comma becomes a point and the text is parsed with invariant culture, so
				// "1,5" and "1.5" give the same value.
				decimal dec_val = decimal.Parse(str_value.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, ic);
				// Scaling happens before truncation, so "12.345" with decim 2 and KScale 1 gives
				// 1234.5, which truncates to 1234.
				dec_val = decimal.Truncate(dec_val * (decimal)KScale * (decimal)System.Math.Pow(10, decim));
				if (mode == DisplayNumericMode.Signed) {
					// Out-of-range input is clamped to the long range rather than rejected; the
					// result is then reinterpreted as unsigned bits for SplitNumeric2.
					if (dec_val > (decimal)long.MaxValue) {
						dec_val = long.MaxValue;
					}
					if (dec_val < (decimal)long.MinValue) {
						dec_val = long.MinValue;
					}
					return (ulong)(long)dec_val;
				} else {
					if (dec_val > (decimal)ulong.MaxValue) {
						dec_val = ulong.MaxValue;
					}
					// Negative input becomes 0 for an unsigned parameter.
					if (dec_val < decimal.Zero) {
						dec_val = 0;
					}
					return (ulong)dec_val;
				}

			case DisplayNumericMode.Binary:
				if (str_value.ToUpper().StartsWith("0B")) {
					str_value = str_value.Substring(2);
				}
				// Only the digits after an optional "0b" prefix are counted against the 64-bit
				// limit.
				if (str_value.Length > 64) {
					throw new System.OverflowException("Binary value exceeds 64 bit");
				}
				return StrUtils.ParseBinary(str_value);

			case DisplayNumericMode.Hex:
				if (str_value.ToUpper().StartsWith("0X")) {
					str_value = str_value.Substring(2);
				}
				return ulong.Parse(str_value, System.Globalization.NumberStyles.HexNumber);

			case DisplayNumericMode.Float:
				return Binutils.DoubleToU64(double.Parse(str_value.Replace(',', '.'), StrUtils.UsNF));

            case DisplayNumericMode.Ascii:
                ulong ascii = 0;
                // Up to eight characters are packed, the first into the low byte, mirroring the
                // 64-bit Ascii formatter; each character keeps only its low 8 bits.
                for (int i = 0; i < 8 && i < str_value.Length; ++i) {
                    ascii |= (ulong)(str_value[i] & 0xFF) << (8 * i);
                }
                return ascii;
        }

		throw new Exception(string.Format("NumericMode {0} not supported for 64bit values", mode));
	}

	/// <summary>
	/// Uses the axis's own mode and decimals, but still the parameter-wide KScale and word width.
	/// </summary>
	public string FormatXValue(uint raw_value) {
		return InternalFormatNumeric(raw_value, NDecimalX, NumericModeX);
	}

	public string FormatYValue(uint raw_value) {
		return InternalFormatNumeric(raw_value, NDecimalY, NumericModeY);
	}

	/// <summary>
	/// Each raw word gives two characters, or four when Par32bit is set, low byte first; all of
	/// them are appended, including zero bytes.
	/// </summary>
	public string FormatValueStr(uint[] raw_values) {
		FormatSb.Clear();
		foreach (uint c in raw_values) {
			FormatSb.Append((char)(c & 0xFF));
			FormatSb.Append((char)((c>>8) & 0xFF));
			if (Par32bit) {
                FormatSb.Append((char)((c >> 16) & 0xFF));
                FormatSb.Append((char)((c >> 24) & 0xFF));
			}
		}
		return FormatSb.ToString();
	}

	/// <summary>
	/// The reverse of FormatValue for the same kinds; a 64-bit Numeric2 must use ParseValue2.
	/// </summary>
	public uint ParseValue(string str_value) {
		switch (Kind) {
			case DisplayKind.Numeric:
				return ParseValueInternal(str_value, NDecimal, NumericMode);

			case DisplayKind.Numeric2: 
					if (Is64bit) {
						throw new Exception("Use ParseValue2 for 64bit Numeric2 (par=" + FormatPathName() + ")");
					}
					return ParseValueInternal(str_value, NDecimal, NumericMode);

			case DisplayKind.Bitfield:
				// Spaces are removed and empty entries skipped, so "A, B" and "A,,B" both set the
				// bits of A and B; an unknown name throws.
				str_value = str_value.Replace(" ", "");
				string[] sfields = str_value.Split(',');
				uint value = 0;
				for (int i = 0; i < sfields.Length; ++i) {
					if (sfields[i].Length >= 1) {
						// search this field
						bool found = false;
						for (int j = 0; j < NItems; ++j) {
							if (string.Equals(sfields[i], ListStrings[j])) {
								byte set_bit = (byte)ListValues[j];
								// With bits {0,3} named {"A","B"}, "A,B" gives 1 | 8 = 9.
								value |= (uint)(1 << set_bit);
								found = true;
								break;
							}
						}
						if (!found) {
							throw new Exception(string.Format("Unable to parse '{0}' as a bitfield value", sfields[i]));
						}
					}
				}
				return value;

			case DisplayKind.List:
				// search this sting
				for (int i = 0; i < NItems; ++i) {
					if (string.Equals(str_value, ListStrings[i])) {
						return ListValues[i];
					}
				}
				// A name that is not in the list is read as a plain number, so the decimal text
				// FormatValue prints for an unlisted raw value can be parsed back.
				return uint.Parse(str_value);
		}

		throw new Exception(string.Format("Don't know how to ParseValue for Kind {0}", Kind));
	}

	public uint ParseValueX(string str_value) {
		return ParseValueInternal(str_value, NDecimalX, NumericModeX);
	}

	public uint ParseValueY(string str_value) {
		return ParseValueInternal(str_value, NDecimalY, NumericModeY);
	}

	private uint ParseValueInternal(string str_value, byte decim, DisplayNumericMode mode) {

		bool par32 = (Par32bit || (Kind == DisplayKind.Numeric2));

		switch (mode) {
			case DisplayNumericMode.Signed: {
					// The input is multiplied by KScale and 10^decim and cast to long, so "1.5"
					// with decim 1 gives 15; the cast drops any remaining fraction toward zero.
					double temp = StrUtils.ParseDouble(str_value.Replace(',', '.'));
					temp *= KScale;

					long tenpow = (long)Math.Pow(10, decim);

					long value = (long)(temp * tenpow);

					// Out-of-range values are clamped, not rejected: on a 16-bit parameter "40000"
					// becomes 32767 before conversion to the raw word.
					if (par32) {
						// check overflow
						if (value > int.MaxValue)
							value = int.MaxValue;
						if (value < int.MinValue)
							value = int.MinValue;

						return Binutils.U32FromS32((int)value);
					} else {
						// check overflow
						if (value > short.MaxValue)
							value = short.MaxValue;
						if (value < short.MinValue)
							value = short.MinValue;

						return Binutils.U16FromS16((short)value);
					}
				}

			case DisplayNumericMode.Unsigned: {
					double temp = StrUtils.ParseDouble(str_value.Replace(',', '.'));
					temp *= KScale;

					long tenpow = (long)Math.Pow(10, decim);

					long value = (long)(temp * tenpow);

					if (par32) {
						// check overflow
						if (value > uint.MaxValue)
							value = uint.MaxValue;
						// Negative input becomes 0 and large input is capped at the word's
						// maximum.
						if (value < 0)
							value = 0;

						return (uint)value;
					} else {
						// check overflow
						if (value > ushort.MaxValue)
							value = ushort.MaxValue;
						if (value < 0)
							value = 0;

						return (ushort)value;
					}
				}

			case DisplayNumericMode.Binary:
				if (str_value.ToUpper().StartsWith("0B")) {
					str_value = str_value.Substring(2);
				}
				ulong lvalue = StrUtils.ParseBinary(str_value);
				// A binary string wider than the parameter is capped at the all-ones value, not
				// cut short.
				if (par32) {
					// check overflow
					if (lvalue > uint.MaxValue)
						lvalue = uint.MaxValue;
					return (uint)lvalue;
				} else {
					// check overflow
					if (lvalue > ushort.MaxValue)
						lvalue = ushort.MaxValue;
					return (ushort)lvalue;
				}
		   
			case DisplayNumericMode.Hex:
				if (str_value.ToUpper().StartsWith("0X")) {
					str_value = str_value.Substring(2);
				}
				if (par32) {
					// Hex input is not clamped: text too large for the word width makes Parse
					// throw.
					return uint.Parse(str_value, System.Globalization.NumberStyles.HexNumber);
				} else {
					return (UInt16)UInt16.Parse(str_value, System.Globalization.NumberStyles.HexNumber);
				}

			case DisplayNumericMode.Float:
				return Binutils.FloatToU32(float.Parse(str_value.Replace(',', '.'), StrUtils.UsNF));

			case DisplayNumericMode.Ipv4:
				byte[] bytes = System.Net.IPAddress.Parse(str_value).GetAddressBytes();
				Array.Reverse(bytes);
				return BitConverter.ToUInt32(bytes, 0);

			case DisplayNumericMode.Ascii: {
					uint ascii = 0;
					// Low byte is the first character, as in the formatter.
					int nchars = par32 ? 4 : 2;
					for (int i = 0; i < nchars && i < str_value.Length; ++i) {
						ascii |= (uint)(str_value[i] & 0xFF) << (8 * i);
					}
					return ascii;
				}
		}

		throw new Exception(string.Format("Unknown NumericMode {0}", mode));
	}

	/// <summary>
	/// Used for graph axes; it divides by 10^decim but leaves KScale out, so 16-bit raw 0xFFF6 with
	/// decim 1 gives -1.0.
	/// </summary>
	private double ConvertToDoubleInternal(uint raw_value, byte decim, DisplayNumericMode mode) {
		long lvalue;
		long tenpow;

		bool par32 = (Par32bit || (Kind == DisplayKind.Numeric2));

		switch (mode) {
			case DisplayNumericMode.Signed:
				if (par32) {
					lvalue = Binutils.S32FromU32(raw_value);
				} else {
					lvalue = Binutils.S16FromU16((UInt16)(raw_value & 0xFFFF));
				}

				// moves the point in the right place
				tenpow = (long)Math.Pow(10, decim);
				return (double)lvalue / (double)tenpow;

			case DisplayNumericMode.Unsigned:
				if (par32) {
					lvalue = raw_value;
				} else {
					lvalue = (raw_value & 0xFFFF);
				}

				// moves the point in the right place
				tenpow = (long)Math.Pow(10, decim);
				return (double)lvalue / (double)tenpow;
		}

		// Any mode other than Signed and Unsigned returns the raw word unchanged as a number.
		return raw_value;
	}

	public double RawToDoubleX(uint raw_value) {
		return ConvertToDoubleInternal(raw_value, NDecimalX, NumericModeX);
	}

	public double RawToDoubleY(uint raw_value) {
		return ConvertToDoubleInternal(raw_value, NDecimalY, NumericModeY);
	}

	public bool XNumbersContains(ushort number) {
		// Checks the first NPoints entries; GraphXY fills XNumbers, while Graph and single-value
		// kinds leave it null, so the result is false for them.
		if (XNumbers != null) for (int i = 0; i < NPoints; ++i) {
			if (XNumbers[i] == number) {
				return true;
			}
		}
		return false;
	}

	public bool YNumbersContains(ushort number) {
		// For Graph this array is the same one returned by GetNumbers.
		if (YNumbers != null) for (int i = 0; i < NPoints; ++i) {
			if (YNumbers[i] == number) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the cached array itself, not a copy; for a bare-path instance it is null.
	/// </summary>
	public ushort[] GetNumbers() {
		return Numbers;
	}

    /// <summary>
    /// Does the user (UL) have to right to read this parameter?
    /// </summary>
    /// <param name="value">User level as defined in MCube</param>
    /// <returns>true if user can read this parameter</returns>
    public bool IsUlValid(byte value)
    {
        // For a legacy parameter any level at or above the single stored threshold passes: with
        // UL[0] = 3, levels 3 and 5 pass and 2 fails.
        if (LegacyUl)
        {
            // In 'Legacy UL' mode, accept all UL greater than UL[0] (Limit)
            return (value >= UL[0]);

        } else
        {
            // Use Strict UL, iterate over all allowed UL values and return true if the UL is found
            for (int i = 0; i < UL.Length; i++)
            {
                // In strict mode only an exact match passes: with UL = {0,3}, level 3 passes but 4
                // does not.
                if (UL[i] == value)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
