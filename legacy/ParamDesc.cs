/*
 * Describes one device parameter read from a "Param" XML element and converts between its raw
 * register values and display strings. The XML constructor fills the readonly fields. Which
 * attributes it requires depends on Kind, and it builds the Numbers array of parameter numbers
 * that GetNumbers exposes. FormatValue, FormatXValue and FormatYValue turn raw values into text
 * through InternalFormatNumeric or through list and bitfield lookups. ParseValue, ParseValueX and
 * ParseValueY reverse this through ParseValueInternal, and RawToDoubleX/Y give plain numbers using
 * the X or Y settings. The text-building formatters share one static StringBuilder across all
 * instances and reset it before writing.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

public class ParamDesc
{
    /// <summary>
    /// Shared by every instance; each path that writes to it first resets its length or clears it,
    /// then returns ToString() of the contents, so a returned string does not change when the
    /// builder is reused.
    /// </summary>
    private static StringBuilder FormatSb = new StringBuilder();

    // must be kept updated the DisplayKind enum in Parameters.cs
    public enum DisplayKind
    {
        Numeric = 1,
        List = 2,
        Graph = 3,
        GraphXY = 4,
        Numeric2 = 5,
        Bitfield = 6,
        String = 7,
    }

    // must be kept updated the DisplayNumericMode enum in Parameters.cs
    public enum DisplayNumericMode
    {
        Signed = 1,
        Unsigned = 2,
        Hex = 3,
        Binary = 4,
        Float = 5,
        Ipv4 = 6,
        Ascii = 7,
    }

    /// <summary>
    /// Filled from the ';'-separated UL attribute, or as a single element from DisplayUL when UL is
    /// absent; IsUlValid is the reader.
    /// </summary>
    public readonly byte[] UL;          // user level to access the parameter (multiple UL values can be defined)

    private readonly bool LegacyUl;          // used to support the older UL convention: smaller-than-UL parameters are allowed

    public readonly ParamDesc.DisplayKind Kind;
    public readonly string Name = "";
    public readonly string Description;
    public readonly string MeasureUnit;
    public readonly bool BatchLoad;     // indicates if this parameter may be loaded in batch
    public readonly String[] Path;            // path to the parameter in the tree

    public readonly byte Table;
    public readonly UInt16 NumberLo;            // Par number (for LIST/BITFIELD/NUMERIC1 modes)
    public readonly UInt16 NumberHi;            // Par number (for NUMERIC2 modes)
    public readonly DisplayNumericMode NumericMode = DisplayNumericMode.Signed;
    public readonly byte NDecimal = 0;          // if NumericMode in {Signed, Unsigned} and RawStyle==False, divides value by 10^NDecimal
    /// <summary>
    /// In Signed and Unsigned modes display divides the raw value by KScale before applying
    /// NDecimal, and parsing multiplies by it, so with KScale 2.0 a raw 250 shows as 125.
    /// </summary>
    public readonly double KScale = 1.0;         // 3.17
    // for LIST/BITFIELD kinds
    public readonly byte NItems;             // how many items in array
    /// <summary>
    /// For List each entry is a raw value matched against the input; for Bitfield each entry is a
    /// bit position. Entries pair index for index with ListStrings.
    /// </summary>
    public readonly UInt32[] ListValues;
    public readonly String[] ListStrings;   // maps UInt32 values into friendly strigs
    // for Graph kind
    public readonly byte NPoints;          // how many items in array
    /// <summary>
    /// Set only for GraphXY; Graph leaves it null and uses the literal XValues for its X axis.
    /// </summary>
    public readonly UInt16[] XNumbers;
    public readonly Int32[] XValues;
    public readonly UInt16[] YNumbers;
    // for Graph and GraphXY kinds
    public readonly string XLabel;
    public readonly string YLabel;
    public readonly DisplayNumericMode NumericModeX = DisplayNumericMode.Signed;
    public readonly DisplayNumericMode NumericModeY = DisplayNumericMode.Signed;
    public readonly byte NDecimalX = 0;
    public readonly byte NDecimalY = 0;
    public readonly string MeasureUnitX;
    public readonly string MeasureUnitY;

    // these attributes are set from outside
    public int TargetN = -1;          // can be shown in batch load and device profile
    /// <summary>
    /// Parameter numbers this description reads, laid out per Kind by the XML constructor: one
    /// number for Numeric, List and Bitfield, {NumberLo, NumberHi} for Numeric2, the Y numbers for
    /// Graph, X numbers then Y numbers for GraphXY, and the listed numbers for String.
    /// </summary>
    private UInt16[] Numbers;

    /// <summary>
    /// Set only by the XML constructor; the path-only constructor leaves it false, so such
    /// descriptions format as 16-bit unless Kind is Numeric2.
    /// </summary>
    private bool Par32bit;

    /// <summary>
    /// Sets only Path: Name stays "", so ToString prints just the path, while Kind, UL and the
    /// number fields keep their defaults.
    /// </summary>
    public ParamDesc(String[] path)  // temporary parDesc, not loaded from any file
    {
        Path = path;
    }

    private string ConvertPlainToHtml(string s)
    {
        s = s.Replace("\n", "\r\n");
        return s;
    }

    /// <summary>
    /// Reads one Param element. A missing required attribute or a bad number throws from the parse
    /// calls, and the explicit checks report the element's line number (0 when the document was
    /// loaded without line info).
    /// </summary>
    public ParamDesc(XElement el, bool par32bit)      // construct from Xml element
    {
        var line_n = ((IXmlLineInfo)el).LineNumber;
        if (el.Name != "Param")
        {
            throw new XmlException(string.Format("Param description parsing out of sync, aborting (line {0})", line_n));
        }
        Name = (String)el.Attribute("Name");
        // Table is optional and stays 0 when the attribute is absent or empty.
        String t = (String)el.Attribute("Table");
        if (!String.IsNullOrEmpty(t))
            Table = byte.Parse(t);
        String path = (String)el.Attribute("Path");                   // format: "dir1\\dir2\\...\\dirn"
        if (!String.IsNullOrEmpty(path))
        {
            // "A\B" yields {"A","B"}; a missing or empty attribute gives an empty array, so
            // FormatPath and FormatPathName still work.
            Path = path.Split('\\');
        }
        else
        {
            Path = new String[0];
        }
        // get UL or DisplayUL
        String ul_str = (String)el.Attribute("UL");
        // A non-empty UL switches to exact-match levels, each ';' part parsed as a byte. Otherwise
        // DisplayUL is required and acts as a minimum level (see IsUlValid).
        if (!String.IsNullOrEmpty(ul_str))
        {
            LegacyUl = false;
            var ul_str_parts = ul_str.Split(';');
            if (ul_str_parts.Length == 0)
                throw new XmlException(string.Format("UL attribute expects a ';' separated list of displaying user levels (line {0})", line_n));
            UL = new byte[ul_str_parts.Length];
            for (int i = 0; i < ul_str_parts.Length; i++)
            {
                try
                {
                    UL[i] = byte.Parse(ul_str_parts[i]);
                }
                catch
                {
                    throw new XmlException(string.Format("UL[{0}] is not a valid value (line {1})", ul_str_parts[i], line_n));
                }
            }
        }
        else
        {
            LegacyUl = true;
            UL = new byte[1] { byte.Parse((String)el.Attribute("DisplayUL")) };
        }
        BatchLoad = true;
        // TryParse writes false to BatchLoad when it fails, so the next line restores the default
        // true; only a parsable "false" turns batch loading off.
        if (el.Attribute("BatchLoad") != null &&
            !bool.TryParse((String)el.Attribute("BatchLoad"), out BatchLoad))
        {
            BatchLoad = true;  // compatibility with older versions (no BatchLoad field) => ON by default
        }
        // Enum.Parse accepts a member name or a numeric string, so "Numeric" and "1" give the same
        // kind; a number with no member reaches the default branch below and throws there.
        Kind = (DisplayKind)Enum.Parse(typeof(DisplayKind), (String)el.Attribute("Kind"));

        switch (Kind)
        {
            case DisplayKind.Numeric:
                // Numeric reads a single number; Ipv4 mode is rejected unless the file is marked
                // 32-bit.
                NumberLo = UInt16.Parse((String)el.Attribute("Number"));
                NumericMode = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (String)el.Attribute("NumericMode"));
                if (NumericMode == DisplayNumericMode.Ipv4 && !par32bit)
                    throw new XmlException(string.Format("Ipv4 numeric mode allowed with \"numeric2\" kind (line {0})", line_n));
                if (el.Attribute("NDecimal") != null)
                    NDecimal = byte.Parse((String)el.Attribute("NDecimal"));
                if (el.Attribute("MeasureUnit") != null)
                    MeasureUnit = (String)el.Attribute("MeasureUnit");
                if (el.Attribute("KScale") != null)
                    KScale = StrUtils.ParseDouble((String)el.Attribute("KScale"));
                Numbers = new ushort[] { NumberLo };
                break;
            case DisplayKind.Numeric2:
                // Numeric2 spans two parameter numbers, kept as {NumberLo, NumberHi} in Numbers;
                // it is rejected for 32-bit files after the other attributes have been parsed.
                NumberLo = UInt16.Parse((String)el.Attribute("NumberLo"));
                NumberHi = UInt16.Parse((String)el.Attribute("NumberHi"));
                NumericMode = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (String)el.Attribute("NumericMode"));
                if (el.Attribute("NDecimal") != null)
                    NDecimal = byte.Parse((String)el.Attribute("NDecimal"));
                if (el.Attribute("MeasureUnit") != null)
                    MeasureUnit = (String)el.Attribute("MeasureUnit");
                if (el.Attribute("KScale") != null)
                    KScale = StrUtils.ParseDouble((String)el.Attribute("KScale"));
                // FormatPathName can be used in this message because Path and Name were already
                // set earlier in this constructor.
                if (par32bit)
                    throw new Exception($"Parameter LIST description error: Numeric2 not supported for 32bit (par={FormatPathName()})");
                Numbers = new ushort[] { NumberLo, NumberHi };
                break;
            case DisplayKind.List:
            case DisplayKind.Bitfield:
                // List and Bitfield share parsing: NItems must equal both the ';' counts of
                // ListValues and ListStrings, so NItems 3 needs e.g. "0;1;2" and "Off;On;Auto".
                NumberLo = UInt16.Parse((String)el.Attribute("Number"));
                NItems = byte.Parse((String)el.Attribute("NItems"));
                String[] values_split = ((String)el.Attribute("ListValues")).Split(';');
                ListValues = new uint[values_split.Length];
                for (int i = 0; i < values_split.Length; i++)
                {
                    ListValues[i] = uint.Parse(values_split[i]);
                }
                ListStrings = ((String)el.Attribute("ListStrings")).Split(';');
                if (ListValues.Length != NItems || ListStrings.Length != NItems)
                {
                    throw new Exception($"Parameter LIST description error: NItems={NItems}, ListValues.Len={ListValues.Length}, ListStrings.Len={ListStrings.Length}");
                }
                Numbers = new ushort[] { NumberLo };
                break;
            case DisplayKind.Graph:
                {
                    // Graph pairs literal X values with parameter numbers for Y; NPoints must be
                    // present and at least 3, but it is not compared with the lengths of the two
                    // lists.
                    if (el.Attribute("NPoints") == null)
                    {
                        throw new Exception("Parameter description list: unable to find NPoints in Graph");
                    }
                    NPoints = byte.Parse((String)el.Attribute("NPoints"));
                    if (NPoints < 3)
                    {
                        throw new Exception("Parameter description list: Graph needs at least 3 points");
                    }
                    // Labels default to empty, NumericModeX/Y are required, decimals default to 0
                    // and units stay null when absent.
                    XLabel = (string)el.Attribute("XLabel") ?? "";
                    YLabel = (string)el.Attribute("YLabel") ?? "";
                    NumericModeX = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (String)el.Attribute("NumericModeX"));
                    NumericModeY = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (String)el.Attribute("NumericModeY"));
                    if (el.Attribute("NDecimalX") != null)
                        NDecimalX = byte.Parse((String)el.Attribute("NDecimalX"));
                    if (el.Attribute("NDecimalY") != null)
                        NDecimalY = byte.Parse((String)el.Attribute("NDecimalY"));
                    if (el.Attribute("MeasureUnitX") != null)
                        MeasureUnitX = (String)el.Attribute("MeasureUnitX");
                    if (el.Attribute("MeasureUnitY") != null)
                        MeasureUnitY = (String)el.Attribute("MeasureUnitY");
                    String[] xvalues_split = ((String)el.Attribute("XValues")).Split(';');
                    XValues = new int[xvalues_split.Length];
                    XNumbers = null;
                    for (int i = 0; i < xvalues_split.Length; i++)
                    {
                        XValues[i] = int.Parse(xvalues_split[i]);
                    }
                    var yvalues_split = ((String)el.Attribute("YNumbers")).Split(';');
                    YNumbers = new UInt16[yvalues_split.Length];
                    for (int i = 0; i < yvalues_split.Length; i++)
                    {
                        YNumbers[i] = UInt16.Parse(yvalues_split[i]);
                    }
                    if (YNumbers.Length > 0)
                        NumberLo = YNumbers[0];  // GetNumbers() generic method auxiliar
                    // Numbers is the same array as YNumbers, not a copy.
                    Numbers = YNumbers;
                    break;
                }
            case DisplayKind.GraphXY:
                {
                    if (el.Attribute("NPoints") == null)
                    {
                        throw new Exception("Parameter description list: unable to find NPoints in GraphXY");
                    }
                    NPoints = byte.Parse((String)el.Attribute("NPoints"));
                    if (NPoints < 3)
                    {
                        throw new Exception("Parameter description list: GraphXY needs at least 3 points");
                    }
                    XLabel = (string)el.Attribute("XLabel") ?? "";
                    YLabel = (string)el.Attribute("YLabel") ?? "";
                    NumericModeX = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (String)el.Attribute("NumericModeX"));
                    NumericModeY = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (String)el.Attribute("NumericModeY"));
                    if (el.Attribute("NDecimalX") != null)
                        NDecimalX = byte.Parse((String)el.Attribute("NDecimalX"));
                    if (el.Attribute("NDecimalY") != null)
                        NDecimalY = byte.Parse((String)el.Attribute("NDecimalY"));
                    if (el.Attribute("MeasureUnitX") != null)
                        MeasureUnitX = (String)el.Attribute("MeasureUnitX");
                    if (el.Attribute("MeasureUnitY") != null)
                        MeasureUnitY = (String)el.Attribute("MeasureUnitY");
                    // Unlike Graph, both axes here are parameter numbers.
                    var xvalues_split = ((String)el.Attribute("XNumbers")).Split(';');
                    XNumbers = new UInt16[xvalues_split.Length];
                    for (int i = 0; i < xvalues_split.Length; i++)
                    {
                        XNumbers[i] = UInt16.Parse(xvalues_split[i]);
                    }
                    var yvalues_split = ((String)el.Attribute("YNumbers")).Split(';');
                    YNumbers = new UInt16[yvalues_split.Length];
                    for (int i = 0; i < yvalues_split.Length; i++)
                    {
                        YNumbers[i] = UInt16.Parse(yvalues_split[i]);
                    }
                    if (XNumbers.Length > 0)
                        NumberLo = XNumbers[0];  // GetNumbers() generic method auxiliar
                    // Numbers holds the X numbers followed by the Y numbers: X "10;11;12" and Y
                    // "20;21;22" give {10,11,12,20,21,22}. Both copies loop over the X count, so
                    // YNumbers needs at least as many entries as XNumbers, and any extra Y entries
                    // are left out of Numbers.
                    Numbers = new UInt16[2 * XNumbers.Length];
                    for (int i=0; i<xvalues_split.Length; i++)
                    {
                        Numbers[i] = (UInt16)XNumbers[i];
                    }
                    for (int i=0; i<xvalues_split.Length; i++)
                    {
                        Numbers[i+xvalues_split.Length] = (UInt16)YNumbers[i];
                    }
                    break;
                }
            case DisplayKind.String:
                {
                    // String kind only fills Numbers from the ';' list; NumberLo stays 0 and
                    // ToString prints every number.
                    String[] str_split = ((String)el.Attribute("Numbers")).Split(';');
                    Numbers = new ushort[str_split.Length];
                    for (int i = 0; i < str_split.Length; i++)
                    {
                        Numbers[i] = UInt16.Parse(str_split[i]);
                    }
                    break;
                }
            default:
                throw new Exception(string.Format("Unknown parameter kind {0}", Kind));
        }

        // optional value: description
        String desc = el.Elements().FirstOrDefault()?.Value ?? "";
        // HTML text has its newlines removed, while plain text has each \n turned into \r\n.
        if (desc.Contains("<html"))
        {
            desc = desc.Replace("\n", "");
            Description = desc;
        }
        else
        {
            Description = desc.Replace("\n", "\r\n");
        }

        // store par32bit
        Par32bit = par32bit;
    }

    // used for IO excel and GUI param description dialog
    public string FormatPath(bool last_separator)
    {
        // Joins Path with " > ". With last_separator the separator also follows the last element,
        // so {"A","B"} gives "A > B > " rather than "A > B"; an empty Path gives "".
        StringBuilder sb = new StringBuilder();
        for (int ii = 0; ii < Path.Length; ii++)
        {
            sb.Append(Path[ii]);
            if (last_separator)
                sb.Append(" > ");
            else if (ii < Path.Length - 1)
                sb.Append(" > ");
        }

        return sb.ToString();
    }

    public string FormatPathName()
    {
        // Every path element is followed by a backslash, so {"A","B"} and Name "Speed" give
        // "A\B\Speed", and an empty Path gives just the name.
        StringBuilder sb = new StringBuilder();
        for (int ii = 0; ii < Path.Length; ii++)
        {
            sb.Append(Path[ii]);
            sb.Append("\\");
        }
        sb.Append(Name);
        return sb.ToString();
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        if (string.IsNullOrEmpty(Name))
        {
            // in this case we are evaluating a full PATH from OPC enter in the filter field!
            sb.Append(FormatPath(false));
            return sb.ToString();
        }
        // The path is printed with a trailing separator so the name follows it, e.g. "A > B >
        // Speed (Num) P=12"; the suffix depends on Kind and stays empty for kinds not listed.
        sb.Append(FormatPath(true));
        sb.Append(Name);
        switch (Kind)
        {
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
            // The high number is printed first: NumberHi 41 and NumberLo 40 print as "P=41-40".
            case DisplayKind.Numeric2:
                sb.Append(" (Num) P=");
                sb.Append(NumberHi.ToString());
                sb.Append("-");
                sb.Append(NumberLo.ToString());
                break;
            // Graph prints literal X values but Y as parameter numbers, e.g. " (Graph) X=0,50,100
            // Y=P20,P21,P22".
            case DisplayKind.Graph:
                sb.Append(" (Graph) X=");
                for (int i = 0; i < XValues.Length; i++)
                {
                    sb.Append(XValues[i].ToString());
                    if (i < XValues.Length - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append(" Y=");
                for (int i = 0; i < YNumbers.Length; i++)
                {
                    sb.Append("P" + YNumbers[i].ToString());
                    if (i < YNumbers.Length - 1)
                    {
                        sb.Append(",");
                    }
                }
                break;
            case DisplayKind.GraphXY:
                sb.Append(" (GraphXY) X=");
                for (int i = 0; i < XNumbers.Length; i++)
                {
                    sb.Append("P" + XNumbers[i].ToString());
                    if (i < XNumbers.Length - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append(" Y=");
                for (int i = 0; i < YNumbers.Length; i++)
                {
                    sb.Append("P" + YNumbers[i].ToString());
                    if (i < YNumbers.Length - 1)
                    {
                        sb.Append(",");
                    }
                }
                break;
            case DisplayKind.String:
                sb.Append(" (String) ");
                for (int i = 0; i < Numbers.Length; i++)
                {
                    sb.Append("P" + Numbers[i].ToString());
                    if (i < Numbers.Length - 1)
                    {
                        sb.Append(",");
                    }
                }
                break;
        }
        return sb.ToString();
    }

    #region Format raw values into strings (views converts binary and floats from 16 bits to string representation);

    /// <summary>
    /// Dispatches on Kind. Numeric kinds go through InternalFormatNumeric with the main NDecimal
    /// and NumericMode, List and Bitfield map through ListValues/ListStrings, and graph and String
    /// kinds throw here.
    /// </summary>
    public string FormatValue(uint raw_value)
    {
        switch (Kind)
        {
            case DisplayKind.Numeric:
            case DisplayKind.Numeric2:
                return InternalFormatNumeric(raw_value, NDecimal, NumericMode);
            case DisplayKind.Bitfield:
                FormatSb.Length = 0;
                for (int i = 0; i < ListValues.Length; i++)
                {
                    // Every listed bit yields one entry, so the output always has
                    // ListValues.Length entries: positions {0,3}, strings {"Run","Fault"} and raw
                    // 0x8 give "__, Fault".
                    byte bpos = (byte)ListValues[i];
                    uint mask = (uint)(1 << bpos);
                    if ((raw_value & mask) != 0)
                    {
                        if (FormatSb.Length > 0)
                            FormatSb.Append(", ");
                        FormatSb.Append(ListStrings[i]);
                    }
                    else
                    {
                        if (FormatSb.Length > 0)
                            FormatSb.Append(", ");
                        FormatSb.Append("__");
                    }
                }
                return FormatSb.ToString();
            case DisplayKind.List:
                FormatSb.Length = 0;
                // The first ListValues entry equal to raw_value wins; a value with no entry is
                // shown as its decimal number, which ParseValue can read back through uint.Parse.
                for (int i = 0; i < NItems; i++)
                {
                    if (raw_value == ListValues[i])
                    {
                        return ListStrings[i];
                    }
                }
                FormatSb.AppendFormat("{0}", raw_value);
                return FormatSb.ToString();
            default:
                throw new Exception(string.Format("Don't know how to FormatValue for Kind {0}", Kind));
        }
    }

    /// <summary>
    /// Shared by FormatValue and the X/Y formatters: decim and num_mode come from the caller, while
    /// KScale and the width rule come from this instance. Values count as 32-bit when the file is
    /// 32-bit or Kind is Numeric2; otherwise the signed, unsigned, hex and ASCII paths use only the
    /// low 16 bits.
    /// </summary>
    private string InternalFormatNumeric(uint raw_value, byte decim, DisplayNumericMode num_mode)
    {
        FormatSb.Length = 0;
        long lvalue = (long)raw_value;
        bool is32bit = Par32bit || (Kind == DisplayKind.Numeric2);
        switch (num_mode)
        {
            case DisplayNumericMode.Signed:
                // The raw bits are converted to a signed 16- or 32-bit value, divided by KScale
                // and rounded, then split at decim digits: raw 1234 with decim 2 gives "12." plus
                // "34".
                if (is32bit)
                    lvalue = Binutils.S32FromU32(raw_value);
                else
                    lvalue = Binutils.S16FromU16((ushort)(raw_value & 0xFFFF));
                lvalue = (long)Math.Round(lvalue / KScale);
                if (decim > 0)
                {
                    // The sign is written separately from the magnitude, so -5 with decim 2 shows
                    // as "-0.05"; integer division alone would print "0" with no minus sign.
                    var neg = lvalue < 0;
                    lvalue = Math.Abs(lvalue);
                    var l_before = (long)Math.Pow(10.0, decim);
                    FormatSb.AppendFormat("{0}{1}.", neg ? "-" : "", lvalue / l_before);
                    var s_decim_format = string.Format("{{0:D{0}}}", decim);
                    FormatSb.AppendFormat(s_decim_format, (ulong)(Math.Abs(lvalue) % l_before));
                }
                else
                {
                    FormatSb.AppendFormat("{0}", lvalue);
                }
                return FormatSb.ToString();
            case DisplayNumericMode.Unsigned:
                // With decim 1 and KScale 1, raw 125 gives "12." plus "5", i.e. "12.5".
                if (!is32bit)
                {
                    lvalue = (long)(lvalue & 0xFFFF);
                }
                lvalue = (long)Math.Round(lvalue / KScale);
                if (decim > 0)
                {
                    var l_before = (long)Math.Pow(10.0, decim);
                    FormatSb.AppendFormat("{0}.", lvalue / l_before);
                    var s_decim_format = string.Format("{{0:D{0}}}", decim);
                    FormatSb.AppendFormat(s_decim_format, (ulong)(Math.Abs(lvalue) % l_before));
                }
                else
                {
                    FormatSb.AppendFormat("{0}", lvalue);
                }
                return FormatSb.ToString();
            case DisplayNumericMode.Hex:
                // decim doubles as the digit count and defaults to the full width, so a 16-bit raw
                // 0x1A prints "0x001A" and a 32-bit one "0x0000001A".
                if (is32bit)
                {
                    if (decim == 0)
                        decim = 8;
                    var s_decim_format = string.Format("0x{{0:X{0}}}", decim);
                    FormatSb.AppendFormat(s_decim_format, lvalue);
                }
                else
                {
                    if (decim == 0)
                        decim = 4;
                    var s_decim_format = string.Format("0x{{0:X{0}}}", decim);
                    FormatSb.AppendFormat(s_decim_format, lvalue & 0xFFFF);
                }
                return FormatSb.ToString();
            case DisplayNumericMode.Binary:
                // decim likewise becomes the width passed to StrUtils.FormatBinary, defaulting to
                // 32 or 16.
                if (is32bit)
                {
                    if (decim == 0)
                        decim = 32;
                    return StrUtils.FormatBinary((uint)lvalue, decim);
                }
                else
                {
                    if (decim == 0)
                        decim = 16;
                    return StrUtils.FormatBinary((uint)lvalue, decim);
                }
            case DisplayNumericMode.Float:
                // Only 32-bit values can hold a float; decim sets the digits after the point
                // through the F format specifier.
                if (!is32bit)
                    throw new Exception("Floating point not supported on 16 bit parameters");
                return string.Format(string.Format("{{0:F{0}}}", decim), Binutils.U32ToFloat(raw_value));
            case DisplayNumericMode.Ipv4:
                // BitConverter.GetBytes follows machine byte order; on little-endian hosts
                // reversing puts the most significant byte first, so it becomes the first dotted
                // group.
                var inv = BitConverter.GetBytes(raw_value);
                Array.Reverse(inv);
                var ip = new IPAddress(inv);
                return ip.ToString();
            case DisplayNumericMode.Ascii:
                FormatSb.Clear();
                // The lowest byte becomes the first character, giving 2 characters for 16-bit
                // values and 4 for 32-bit; zero bytes are kept as '\0' characters.
                FormatSb.Append((char)(lvalue & 0xFF));
                FormatSb.Append((char)((lvalue >> 8) & 0xFF));
                if (is32bit)
                {
                    FormatSb.Append((char)((lvalue >> 16) & 0xFF));
                    FormatSb.Append((char)((lvalue >> 24) & 0xFF));
                }
                return FormatSb.ToString();

            default:
                throw new Exception(string.Format("unknown DisplayNumericMode {0}", num_mode));
        }
    }

    /// <summary>
    /// Axis formatters use the per-axis decimals and modes but share KScale and the width rule with
    /// FormatValue.
    /// </summary>
    public string FormatXValue(uint raw_value)
    {
        return InternalFormatNumeric(raw_value, NDecimalX, NumericModeX);
    }

    public string FormatYValue(uint raw_value)
    {
        return InternalFormatNumeric(raw_value, NDecimalY, NumericModeY);
    }

    /// <summary>
    /// Concatenates the characters of each raw value low byte first, 2 per value or 4 when the file
    /// is 32-bit. Unlike the numeric helpers it does not look at Kind when choosing width, and an
    /// empty array gives "".
    /// </summary>
    public string FormatValueStr(uint[] raw_values)
    {
        FormatSb.Clear();
        foreach (uint raw in raw_values)
        {
            FormatSb.Append((char)(raw & 0xFF));
            FormatSb.Append((char)((raw >> 8) & 0xFF));
            if (Par32bit)
            {
                FormatSb.Append((char)((raw >> 16) & 0xFF));
                FormatSb.Append((char)((raw >> 24) & 0xFF));
            }
        }
        return FormatSb.ToString();
    }

    #endregion

    #region Parse string into raw values

    /// <summary>
    /// Reverses FormatValue for the same kinds; graph and String kinds throw.
    /// </summary>
    public uint ParseValue(string str_value)
    {
        switch (Kind)
        {
            case DisplayKind.Numeric:
            case DisplayKind.Numeric2:
                return ParseValueInternal(str_value, NDecimal, NumericMode);
            case DisplayKind.Bitfield:
                // Spaces are removed and the text is split on ','. Empty items are skipped, and
                // each remaining item must equal one of the first NItems ListStrings exactly
                // (case-sensitive) or the call throws; "Run, Fault" with positions {0,3} yields
                // 0x9.
                str_value = str_value.Replace(" ", "");
                String[] items = str_value.Split(',');
                uint result = 0;
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].Length >= 1)
                    {
                        bool found = false;
                        for (int j = 0; j < NItems; j++)
                        {
                            if (String.Equals(items[i], ListStrings[j]))
                            {
                                byte bpos = (byte)ListValues[j];
                                result |= (uint)(1 << bpos);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            throw new Exception(string.Format("Unable to parse '{0}' as a bitfield value", items[i]));
                        }
                    }
                }
                return result;
            case DisplayKind.List:
                // Only an exact, case-sensitive match on ListStrings returns its value; unmatched
                // non-numeric text throws from uint.Parse below.
                for (int i = 0; i < NItems; i++)
                {
                    if (String.Equals(str_value, ListStrings[i]))
                    {
                        return ListValues[i];
                    }
                }
                // failing all else, try to parse the value as uint
                // (cells may aggregate a formula instead of direct value)
                return uint.Parse(str_value);
            default:
                throw new Exception(string.Format("Don't know how to ParseValue for Kind {0}", Kind));
        }
    }

    public uint ParseValueX(string str_value)
    {
        return ParseValueInternal(str_value, NDecimalX, NumericModeX);
    }

    public uint ParseValueY(string str_value)
    {
        return ParseValueInternal(str_value, NDecimalY, NumericModeY);
    }

    /// <summary>
    /// Turns text into raw bits for the given mode, with the same width rule as
    /// InternalFormatNumeric: 32 bits when the file is 32-bit or Kind is Numeric2.
    /// </summary>
    private uint ParseValueInternal(string str_value, byte decim, DisplayNumericMode mode)
    {
        bool is_32bit = Par32bit || (Kind == DisplayKind.Numeric2);
        switch (mode)
        {
            case DisplayNumericMode.Signed:
                // A comma is accepted as the decimal separator. The value is multiplied by KScale
                // and 10^decim and truncated toward zero by the cast, so "12,5" with decim 1 gives
                // 125 and "-0.019" with decim 2 gives -1.
                var value = StrUtils.ParseDouble(str_value.Replace(',', '.')) * KScale;
                var multipl = (long)Math.Pow(10.0, decim);
                Int64 larger_p = (Int64)(value * multipl);
                // Out-of-range results clamp to the signed limits instead of wrapping, e.g. 40000
                // on a 16-bit parameter becomes 32767.
                if (is_32bit)
                {
                    if (larger_p > Int32.MaxValue)
                        larger_p = Int32.MaxValue;
                    if (larger_p < Int32.MinValue)
                        larger_p = Int32.MinValue;
                    return Binutils.U32FromS32((int)larger_p);
                }
                else
                {
                    if (larger_p > Int16.MaxValue)
                        larger_p = Int16.MaxValue;
                    if (larger_p < Int16.MinValue)
                        larger_p = Int16.MinValue;
                    return Binutils.U16FromS16((short)larger_p);
                }
            case DisplayNumericMode.Unsigned:
                // Same scaling as Signed, but clamped to 0 and the unsigned maximum, so negative
                // input becomes 0.
                var value2 = StrUtils.ParseDouble(str_value.Replace(',', '.')) * KScale;
                var multipl2 = (long)Math.Pow(10.0, decim);
                Int64 larger_p2 = (Int64)(value2 * multipl2);
                if (is_32bit)
                {
                    if (larger_p2 > UInt32.MaxValue)
                        larger_p2 = UInt32.MaxValue;
                    if (larger_p2 < 0)
                        larger_p2 = 0;
                    return (uint)larger_p2;
                }
                else
                {
                    if (larger_p2 > UInt16.MaxValue)
                        larger_p2 = UInt16.MaxValue;
                    if (larger_p2 < 0)
                        larger_p2 = 0;
                    return (ushort)larger_p2;
                }
            case DisplayNumericMode.Binary:
                // An optional "0b"/"0B" prefix is dropped, and results above the width maximum
                // clamp to it.
                if (str_value.ToUpper().StartsWith("0B"))
                    str_value = str_value.Substring(2);
                var larger_p3 = StrUtils.ParseBinary(str_value);
                if (is_32bit)
                {
                    if (larger_p3 > UInt32.MaxValue)
                        larger_p3 = UInt32.MaxValue;
                    return (uint)larger_p3;
                }
                else
                {
                    if (larger_p3 > UInt16.MaxValue)
                        larger_p3 = UInt16.MaxValue;
                    return (ushort)larger_p3;
                }
            case DisplayNumericMode.Hex:
                // An optional "0x"/"0X" prefix is dropped; unlike the decimal modes, values too
                // large for the width throw OverflowException instead of clamping.
                if (str_value.ToUpper().StartsWith("0X"))
                    str_value = str_value.Substring(2);
                if (is_32bit)
                {
                    return UInt32.Parse(str_value, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    return UInt16.Parse(str_value, System.Globalization.NumberStyles.HexNumber);
                }
            case DisplayNumericMode.Float:
                // A comma becomes a dot and StrUtils.UsNF is passed as the number format before
                // Binutils.FloatToU32 produces the raw value.
                var f_val = float.Parse(str_value.Replace(',', '.'), StrUtils.UsNF);
                return Binutils.FloatToU32(f_val);
            case DisplayNumericMode.Ipv4:
                // Address bytes are reversed before BitConverter.ToUInt32 so that, on
                // little-endian hosts, the round trip with InternalFormatNumeric keeps the first
                // dotted group in the top byte.
                var val = IPAddress.Parse(str_value);
                var bytes = val.GetAddressBytes();
                Array.Reverse(bytes);
                return BitConverter.ToUInt32(bytes, 0);
            case DisplayNumericMode.Ascii:
                // Characters are packed low byte first, as InternalFormatNumeric reads them.
                uint a_val = 0;
                // Text beyond 2 (or 4) characters is ignored, shorter text leaves the upper bytes
                // 0, and only the low 8 bits of each char are kept.
                int a_len = is_32bit ? 4 : 2;
                for (int i = 0; i < a_len && i < str_value.Length; i++)
                    a_val |= (uint)(str_value[i] & 0xFF) << (8 * i);
                return a_val;
            default:
                throw new Exception(string.Format("Unknown NumericMode {0}", mode));
        }
    }

    public double RawToDoubleX(uint raw_value)
    {
        return ConvertToDoubleInternal(raw_value, NDecimalX, NumericModeX);
    }

    public double RawToDoubleY(uint raw_value)
    {
        return ConvertToDoubleInternal(raw_value, NDecimalY, NumericModeY);
    }

    /// <summary>
    /// Signed and Unsigned raw values get the same signed conversion or 16-bit masking as in
    /// InternalFormatNumeric and are divided by 10^decim, so a 16-bit unsigned raw 125 with decim 1
    /// gives 12.5. Every other mode returns the raw value unchanged as a double.
    /// </summary>
    private double ConvertToDoubleInternal(uint raw_value, byte decim, DisplayNumericMode mode)
    {
        bool is32bit = (Par32bit || (Kind == DisplayKind.Numeric2));
        switch (mode)
        {
            case DisplayNumericMode.Signed:
                long svalue;
                if (is32bit)
                {
                    svalue = Binutils.S32FromU32(raw_value);
                }
                else
                {
                    svalue = Binutils.S16FromU16((ushort)(raw_value & 0xFFFF));
                }
                long lmult = (long)Math.Pow(10.0, decim);
                return ((double)svalue / (double)lmult);
            case DisplayNumericMode.Unsigned:
                long uvalue = raw_value;
                if (!is32bit)
                {
                    uvalue = (uint)(raw_value & 0xFFFF);
                }
                long lmult2 = (long)Math.Pow(10.0, decim);
                return ((double)uvalue / (double)lmult2);
            default:
                return (double)raw_value;
        }
    }
    #endregion

    // dynamic check for parameter update state
    public bool XNumbersContains(UInt16 number)
    {
        // Scans the first NPoints entries, so the result is false for Graph (XNumbers null) and
        // for non-graph kinds; the array must hold at least NPoints entries or indexing throws.
        if (XNumbers != null)
            for (int i = 0; i < NPoints; i++)
                if (XNumbers[i] == number)
                    return true;
        return false;
    }

    public bool YNumbersContains(UInt16 number)
    {
        // Same scan over YNumbers; for non-graph kinds YNumbers is null, so the result is false.
        if (YNumbers != null)
            for (int i = 0; i < NPoints; i++)
                if (YNumbers[i] == number)
                    return true;
        return false;
    }

    // user level may change between the parameter is in upload or it is being formatted
    // so we always re-evaluate user level before every display update
    public bool IsUlValid(byte value)
    {
        // Legacy descriptions treat UL[0] as a minimum (DisplayUL 2 accepts 2, 3 and above).
        // Otherwise only listed levels match, so UL "1;3" accepts 1 and 3 but not 2.
        if (LegacyUl)  // handles older defdal.xml files
            return value >= UL[0];
        else
        {
            for (int i = 0; i < UL.Length; i++)
                if (UL[i] == value)
                    return true;
        }
        return false;
    }

    // auxiliar method to avoid need to check Parameter kind repeatedly in order to acess numbers
    public ushort[] GetNumbers()
    {
        // Returns the internal array itself, so a caller's changes are seen by this description;
        // for Graph it is the same array as YNumbers, and for path-only descriptions it is null.
        return Numbers;
    }
}
