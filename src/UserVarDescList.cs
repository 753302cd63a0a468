/*
 * Loads user-variable descriptions from an XML file, which is opened directly or as a decrypted
 * stream, and converts each variable's raw ulong value to display text and back. UserVarDescList
 * opens the stream and walks the UserVar elements. UserVarDesc parses each element according to
 * its Kind and then fills the list and both lookup dictionaries. FormatValue and ParseValue
 * dispatch on Kind. Numeric kinds continue to helpers keyed on NumericMode and Size. Every
 * instance shares one static StringBuilder as the formatting buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Net;
using System.Web;
using Norlania;

/// <summary>
/// A list of variable descriptions with two indexes, by Name and by Number. The indexes are filled
/// only by the file constructor, so items added later through List methods cannot be found by
/// FindByName or FindByNumber.
/// </summary>
public class UserVarDescList : List<UserVarDesc> {

    /// <summary>
    /// Keys are unique because the file constructor uses Dictionary.Add, so a second variable with
    /// the same Number aborts loading.
    /// </summary>
    Dictionary<int, UserVarDesc> NumDict = new Dictionary<int, UserVarDesc>();
    Dictionary<string, UserVarDesc> NameDict = new Dictionary<string, UserVarDesc>();


    public UserVarDescList() {}

    /// <summary>
    /// Builds the list from a file, tagging each variable with target. Any failure during parsing
    /// is rethrown as an XmlException that names the file, the last UserVar element's line, and how
    /// many variables were added.
    /// </summary>
    public UserVarDescList(string file, int target, bool encrypt) {
        Stream s = null;

        // With encrypt set, CrUA.Decrypt is tried first and CrUD.Decrypt only if it returned null.
        // If both return null, s stays null, XDocument.Load fails, and the catch below reports the
        // error.
        if (encrypt) {
            s = CrUA.Decrypt(file);
            if (s == null) s= CrUD.Decrypt(file);
        }
        else
            s= File.Open(file, FileMode.Open, FileAccess.Read);

        bool sort = false;
        // Kept outside the try so the catch can report the position of the element being processed
        // when the exception was raised.
        XElement parent = null; // to retrieve line number on exception
        try {
            // SetLineInfo is required so the IXmlLineInfo casts in the catch return real line and
            // position numbers instead of 0.
            XDocument xd = XDocument.Load(s, LoadOptions.SetLineInfo);
            var root = xd.Root;
            if (root.Name.LocalName != "UserVarDescList") {
                throw new XmlException("Malformed xml in parsing UserVarDescList");
            }

            // Sort is optional. Only the value 1 turns sorting on, and an unparsable value is
            // ignored and leaves it off.
            string atr_sort = (string)root.Attribute("Sort");
            if (atr_sort != null) {
                try {
                    sort = (uint.Parse(atr_sort) == 1);
                }
                catch {};
            }
                
            // Child elements other than UserVar are skipped. Each UserVar is handed to UserVarDesc,
            // which requires the element to be named "UserVar".
            foreach (XElement el in root.Elements()) {
                // Assigned before the name check, so the reported position can also point at a
                // skipped non-UserVar element.
                parent = el;
                if (el.Name.LocalName == "UserVar") {
                    UserVarDesc par = new UserVarDesc(el);
                    par.TargetN = target;
                    this.Add(par);
                    // Dictionary.Add throws on a duplicate Name or Number. It also throws on a
                    // null Name when the attribute is missing. Either way the variable has already
                    // been appended to the list, so Count in the error message includes it.
                    NameDict.Add(par.Name, par);
                    NumDict.Add(par.Number, par);
                }
            }
        }
        catch (Exception ex) {
            int line = (parent != null) ? ((IXmlLineInfo)parent).LineNumber : 0;
            int pos = (parent != null) ? ((IXmlLineInfo)parent).LinePosition : 0;
            throw new XmlException(string.Format("{0}: Malformed xml on line {1} row {2} ({3}).\r\n\r\n{4} variable parsed so far.", file, line, pos, ex.Message, Count));
        }
        finally {
            // Runs on success and on failure, so the stream is closed even when the rethrown
            // XmlException leaves the constructor.
            if (s != null)
                s.Close();
        }
        if (sort) {
            LOG.Info(string.Format("{0}: sort variable by number", file));
            // Sorting happens after indexing. It reorders only the list, and the dictionaries keep
            // pointing at the same objects.
            this.Sort((x, y) => x.Number.CompareTo(y.Number));
        }
    }

    /// <summary>
    /// Returns null rather than throwing when no variable has that number.
    /// </summary>
    public UserVarDesc FindByNumber(int i) {
        if (NumDict.ContainsKey(i))
            return NumDict[i];
        return null;
    }


    public UserVarDesc FindByName(string name) {
        if (NameDict.ContainsKey(name))
            return NameDict[name];
        return null;
    }

    public bool IsEmpty { get { return Count == 0;  } }

    /// <summary>
    /// Returns 0 for an empty list, which cannot be told apart from a list whose highest number is
    /// 0.
    /// </summary>
    public uint FindMaxParN() {
        uint maxn = 0;
        foreach (var p in this) {
            ushort n = p.Number;
            if (maxn < n)
                maxn = n;
        }
        return maxn;
    }
    
}   

/// <summary>
/// Describes one variable: its kind, how its raw value is shown and typed in, optional user levels
/// that may see it, and an HTML description.
/// </summary>
public class UserVarDesc {
    /// <summary>
    /// Graph and GraphXY have values but no parsing branch, so the constructor rejects them through
    /// its default case.
    /// </summary>
    public enum DisplayKind {
        Numeric = 1,
        List,
        Graph,
        GraphXY,
        Bitfield = 6
    }

    public enum DisplayNumericMode {
        Signed = 1,
        Unsigned,
        Hex,
        Binary,
        Float,
        Ipv4,
        Ascii,
    }

    // optional attributes
    public readonly byte[] UL = null;
    /// <summary>
    /// Filled from the Name attribute, which overwrites this initializer with null when the
    /// attribute is absent.
    /// </summary>
    public readonly string Name = "";

    // mandatory attributes
    public readonly DisplayKind Kind;
    public readonly string Description;
    /// <summary>
    /// Stays -1 unless UserVarDescList's file constructor assigns it.
    /// </summary>
    public int TargetN = -1;

    // optional attributes by Kind
    public readonly DisplayNumericMode NumericMode = DisplayNumericMode.Signed;
    /// <summary>
    /// Raw values are divided by KScale when formatted and multiplied by it when parsed.
    /// </summary>
    public readonly double KScale = 1.0;

    public readonly string MeasureUnit; // only numeric
    /// <summary>
    /// Size in bytes, from the optional Size attribute of a Numeric variable. Without it Size stays
    /// 0 and the formatting and parsing branches take their fall-through cases.
    /// </summary>
    public readonly byte Size;
    public readonly ushort Number;
    /// <summary>
    /// Number of decimal places for Signed, Unsigned and Float. For Hex and Binary it is the digit
    /// count instead.
    /// </summary>
    public readonly byte NDecimal;
    public readonly byte NItems;

    /// <summary>
    /// Parallel to ListStrings. For List, entries are the raw values. For Bitfield, the low byte of
    /// each entry is a bit position.
    /// </summary>
    public readonly uint[] ListValues;
    public readonly string[] ListStrings;

    /// <summary>
    /// Shared by all instances. Each formatting branch that uses it resets it first, and returns a
    /// copy through ToString.
    /// </summary>
    static StringBuilder FormatSb = new StringBuilder();


    public UserVarDesc() {}
    public UserVarDesc(XElement el) {
        if (el.Name.LocalName != "UserVar") {
            throw new XmlException(string.Format("Param description parsing out of sync, aborting (line {0})", ((IXmlLineInfo)el).LineNumber));
        }

        Name = (string)el.Attribute("Name");

        // Optional attributes
        string s_ul = (string)el.Attribute("UL");
        // A missing or empty UL leaves UL null, which ValidUL treats as visible to every level.
        if (!string.IsNullOrEmpty(s_ul)) {
            string[] sp_ul = s_ul.Split(new char[]{';'});
            if (sp_ul.Length == 0) {
                throw new XmlException(string.Format("UL attribute expects a ';' separated list of displaying user levels (line {0})", ((IXmlLineInfo)el).LineNumber));
            }
            UL = new byte[sp_ul.Length];
            for (int i = 0; i < sp_ul.Length; ++i) {
                try {
                    UL[i] = byte.Parse(sp_ul[i]);
                }
                catch {
                    throw new XmlException(string.Format("UL[{0}] is not a valid value (line {1})", sp_ul[i], ((IXmlLineInfo)el).LineNumber));
                }
            }
        }

        // mandatory attributes
        Kind = (DisplayKind)Enum.Parse(typeof(DisplayKind), (string)el.Attribute("Kind"));

        // they depend on the Kind
        switch (Kind) {

        // Numeric requires Number and NumericMode. NDecimal, MeasureUnit, KScale and Size are
        // optional, and without them the field defaults apply (0, null, 1.0 and 0).
        case DisplayKind.Numeric:
            Number = ushort.Parse((string)el.Attribute("Number"));
            NumericMode = (DisplayNumericMode)Enum.Parse(typeof(DisplayNumericMode), (string)el.Attribute("NumericMode"));
            if (NumericMode == DisplayNumericMode.Ipv4) {
                throw new XmlException(string.Format("Ipv4 numeric mode allowed with \"numeric2\" kind (line {0})", ((IXmlLineInfo)el).LineNumber));
            }

            // cast the attribute if it exists, otherwise leave the default (0)
            if (el.Attribute("NDecimal") != null)
                NDecimal = byte.Parse((string)el.Attribute("NDecimal"));

            // optional
            if (el.Attribute("MeasureUnit") != null)
                MeasureUnit = (string)el.Attribute("MeasureUnit");

            // optional
            if (el.Attribute("KScale") != null)
                KScale = StrUtils.ParseDouble((string)el.Attribute("KScale"));

            // optional
            if (el.Attribute("Size") != null)
                Size = byte.Parse((string)el.Attribute("Size"));
            break;
    
        // List and Bitfield need Number, NItems, ListValues and ListStrings. Both ';' lists must
        // contain exactly NItems entries, so "0;1;2" with NItems 2 throws.
        case DisplayKind.List:
        case DisplayKind.Bitfield:
            Number = ushort.Parse((string)el.Attribute("Number"));
            NItems = byte.Parse((string)el.Attribute("NItems"));
            string[] lv = ((string)el.Attribute("ListValues")).Split(new char[]{';'});
            ListValues = new uint[lv.Length];
            for (int i = 0; i < lv.Length; ++i)
                ListValues[i] = uint.Parse(lv[i]);
            ListStrings = ((string)el.Attribute("ListStrings")).Split(new char[]{';'});

            if (ListValues.Length != NItems || ListStrings.Length != NItems) {
                throw new Exception(string.Format("Parameter LIST description error: NItems={0}, ListValues.Len={1}, ListStrings.Len={2}",
                        NItems, ListValues.Length, ListStrings.Length));
            }
            break;

        default:
            throw new Exception(string.Format("Unknown parameter kind {0}", Kind));
        }


        // the first child element holds the description: html text is kept as it is,
        // plain text is converted to html
        XElement desc_el = el.Elements().FirstOrDefault();
        // Value concatenates all text inside the first child element, so HTML there must be
        // escaped or wrapped in CDATA to be detected below.
        string text = (desc_el != null ? desc_el.Value : "");

        if (text.Contains("<html")) {
            text = text.Replace("\n", ""); // i hate xml
            Description = text;
        }
        else {
            // Plain text is HTML-encoded inside a pre-wrap block, so characters such as '<'
            // display literally and line breaks are kept.
            Description = ConvertPlainToHtml(text);
        }
    }

    private string ConvertPlainToHtml(string s) {
        var sb = new System.Text.StringBuilder();
        sb.Append("<html><head></head><body style=\"margin: 10px;background-color: ButtonFace; color: ButtonText; border: 1px solid ButtonShadow;\">");
        sb.Append("<pre style=\"white-space: pre-wrap; font: 11.25pt sans-serif;\">");
        sb.Append(System.Web.HttpUtility.HtmlEncode(s));
        sb.Append("</pre></body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Graph and GraphXY fall through the switch and yield only the Name.
    /// </summary>
    public override string ToString() {
        StringBuilder sb = new StringBuilder();
        sb.Append(Name);

        switch (Kind) {
        case DisplayKind.Numeric:
            sb.Append(" (Num) V=");
            sb.Append(Number.ToString());
            break;
        case DisplayKind.List:
            sb.Append(" (List) V=");
            sb.Append(Number.ToString());
            break;
        case DisplayKind.Bitfield:
            sb.Append(" (Bitfield) V=");
            sb.Append(Number.ToString());
            break;
        }
        return sb.ToString();
    }

    public string FormatValue(ulong raw_value) {
        switch (Kind) {
        case DisplayKind.Numeric:
            return InternalFormatNumeric(raw_value, NDecimal, NumericMode);
        // Lists every entry in ListValues order, giving its string when its bit is set and "__"
        // when it is not. With ListValues "0;2", ListStrings "A;B" and raw 5 (binary 101) the
        // result is "A, B". With raw 1 it is "A, __".
        case DisplayKind.Bitfield: {
            FormatSb.Length = 0;
            for (int i = 0; i < ListValues.Length; ++i) {
                byte b = (byte)ListValues[i];
                // The mask is a uint, so only bits 0 to 31 of raw_value can be tested.
                uint bit = (1u << b);
                bool btest = ((raw_value & bit) != 0);
                if (btest) {
                    if (FormatSb.Length>0) FormatSb.Append(", ");
                    FormatSb.Append(ListStrings[i]);
                }
                else {
                    if (FormatSb.Length>0) FormatSb.Append(", ");
                    FormatSb.Append("__");
                }
            }
            return FormatSb.ToString();
        }
        // Returns the string of the first ListValues entry equal to raw_value. If none matches, it
        // returns the plain decimal number, so raw 7 with no entry 7 yields "7".
        case DisplayKind.List: {
            FormatSb.Length = 0;
            for (int i = 0; i < NItems; ++i) {
                if (raw_value == ListValues[i]) {
                    return ListStrings[i];
                }
            }
            FormatSb.AppendFormat("{0}", raw_value);
            return FormatSb.ToString();
        }
        }
        throw new Exception(string.Format("Don't know how to FormatValue for Kind {0}", Kind));
    }

    private string InternalFormatNumeric(ulong raw_value, byte decim, DisplayNumericMode num_mode) {
        FormatSb.Length = 0;
        switch (num_mode) {
        case DisplayNumericMode.Signed: {
            long signed_value = 0;
            // Sign-extends from the declared size. With Size 2, raw 0xFFF6 is taken as -10. Size 0
            // or any other size treats all 64 bits as signed.
            if (Size == 1) signed_value = Binutils.S8FromU8((byte)(raw_value & 0xff));
            else if (Size == 2) signed_value = Binutils.S16FromU16((ushort)(raw_value & 0xffff));
            else if (Size == 4) signed_value = Binutils.S32FromU32((uint)(raw_value & 0xffffffff));
            else signed_value = Binutils.S64FromU64(raw_value);
            // Math.Round without a mode rounds halves to even. With raw 1234 and KScale 2 the
            // result is 617.
            signed_value = (long) Math.Round(signed_value/KScale);
            // The decimal point is placed by integer division. For -10 with decim 1: neg is true,
            // 10 / 10 gives "-1." and 10 % 10 padded by D1 gives "0", producing "-1.0".
            if (decim > 0) {
                bool neg = signed_value < 0;
                signed_value = Math.Abs(signed_value);
                long redec = (long)Math.Pow(10, decim);
                // The sign is written separately because the integer part can be 0. For -5 with
                // decim 1, the output is "-0.5", not "0.5".
                FormatSb.AppendFormat("{0}{1}.", neg ? "-" : "", signed_value / redec);
                var fmt_string = string.Format("{{0:D{0}}}", decim);
                FormatSb.AppendFormat(fmt_string, (ulong)(Math.Abs(signed_value) % redec));
            }
            else
                FormatSb.AppendFormat("{0}", signed_value);
            return FormatSb.ToString();
        }
        case DisplayNumericMode.Unsigned: {
            ulong unsigned_value = 0;
            if (Size == 1) unsigned_value = (byte)(raw_value & 0xff);
            else if (Size == 2) unsigned_value = (ushort)(raw_value & 0xffff);
            else if (Size == 4) unsigned_value = (uint)(raw_value & 0xffffffff);
            else unsigned_value = raw_value;
            // Same scaling and decimal placement as Signed but without a sign. With Size 1, raw
            // 0x1FF is first masked to 255.
            unsigned_value = (ulong) Math.Round(unsigned_value/KScale);
            if (decim > 0) {
                ulong redec = (ulong)Math.Pow(10, decim);
                FormatSb.AppendFormat("{0}.", unsigned_value / redec);
                var fmt_string = string.Format("{{0:D{0}}}", decim);
                FormatSb.AppendFormat(fmt_string, unsigned_value % redec);
            }
            else
                FormatSb.AppendFormat("{0}", unsigned_value);
            return FormatSb.ToString();
        }
        case DisplayNumericMode.Hex: {
            ulong hex_value = 0;
            if (Size == 1) hex_value = (byte)(raw_value & 0xff);
            else if (Size == 2) hex_value = (ushort)(raw_value & 0xffff);
            else if (Size == 4) hex_value = (uint)(raw_value & 0xffffffff);
            else hex_value = raw_value;
            // Without NDecimal, the digit count is two per byte. With Size 2, raw 0xAB formats as
            // "0x00AB". With Size 0 the width is 0, which gives the minimal digits.
            if (decim == 0)
                decim = (byte)(2*Size);
            var fmt_string = string.Format("0x{{0:X{0}}}", decim);
            FormatSb.AppendFormat(fmt_string, hex_value);
            return FormatSb.ToString();
        }
        case DisplayNumericMode.Binary: {
            ulong binary_value = 0;
            if (Size == 1) binary_value = (byte)(raw_value & 0xff);
            else if (Size == 2) binary_value = (ushort)(raw_value & 0xffff);
            else if (Size == 4) binary_value = (uint)(raw_value & 0xffffffff);
            else binary_value = raw_value;
            // Without NDecimal, the digit count is eight per byte of Size.
            if (decim == 0)
                decim = (byte)(8*Size);
            return StrUtils.FormatBinary(binary_value, decim);
        }
        // decim sets the decimal places. With Size 4 the low 32 bits are read as a float, and with
        // any other size other than 1 or 2 all 64 bits are read as a double.
        case DisplayNumericMode.Float: 
            if (Size == 1)
                throw new Exception("Floating point not supported on 8bit values");
            if (Size == 2)
                throw new Exception("Floating point not supported on 16bit values");
            if (Size == 4)
                return string.Format(string.Format("{{0:F{0}}}", decim), Binutils.U32ToFloat((uint)raw_value));
            else
                return string.Format(string.Format("{{0:F{0}}}", decim), Binutils.U64ToDouble(raw_value));

        case DisplayNumericMode.Ipv4: {
            byte[] bytes = BitConverter.GetBytes((uint)raw_value);
            Array.Reverse(bytes);
            return new IPAddress(bytes).ToString();
        }
        
        // Emits characters low byte first. Size 0 or 1 gives one character, 2 gives two, 3 or 4
        // gives four, and anything above 4 gives eight.
        case DisplayNumericMode.Ascii: {
            ulong ascii_value = raw_value;
            FormatSb.Clear();
            FormatSb.Append((char)(ascii_value & 0xff));
            if (Size > 1) {
                FormatSb.Append((char)((ascii_value >> 8) & 0xff));
                if (Size > 2) {
                    FormatSb.Append((char)((ascii_value >> 16) & 0xff));
                    FormatSb.Append((char)((ascii_value >> 24) & 0xff));
                    if (Size > 4) {
                        FormatSb.Append((char)((ascii_value >> 32) & 0xff));
                        FormatSb.Append((char)((ascii_value >> 40) & 0xff));
                        FormatSb.Append((char)((ascii_value >> 48) & 0xff));
                        FormatSb.Append((char)((ascii_value >> 56) & 0xff));
                    }
                }
            }
            
            return FormatSb.ToString();
        }


        }
        throw new Exception(string.Format("unknown DisplayNumericMode {0}", num_mode));
    }

    /// <summary>
    /// Inverse of FormatValue for typed text. It throws when the text does not fit the variable's
    /// kind or mode.
    /// </summary>
    public ulong ParseValue(string str_value) {
        switch (Kind) {
        case DisplayKind.Numeric:
            return ParseValueInternal(str_value, NDecimal, NumericMode);
        // Spaces are removed and each comma-separated name among the first NItems ListStrings sets
        // its bit. "A, B" with the lists above gives 5, an empty string gives 0, and "__" throws
        // unless it is itself a list string.
        case DisplayKind.Bitfield: {
            // remove blanks
            str_value = str_value.Replace(" ", "");
            string[] sp = str_value.Split(new char[]{','});
            uint ret = 0;
            for (int i = 0; i < sp.Length; ++i) {
                if (sp[i].Length >= 1) {    // ignore empty strings (not sure we can get here)
                    bool found = false;
                    for (int j = 0; j < NItems; ++j) {
                        if (sp[i].Equals(ListStrings[j])) { // search the right value for ListString
                            byte b = (byte)ListValues[j];
                            ret |= (1u << b);
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        throw new Exception(string.Format("Unable to parse '{0}' as a bitfield value", sp[i]));
                    }
                }
            }
            return ret;
        }
        // Any of the first NItems strings maps to its value. Otherwise the text must be a plain
        // uint, or uint.Parse throws.
        case DisplayKind.List: {
            for (int i = 0; i < NItems; ++i)
                if (str_value.Equals(ListStrings[i])) { 
                    return ListValues[i];
                }
            return uint.Parse(str_value);
        }
        }
        throw new Exception(string.Format("Don't know how to ParseValue for Kind {0}", Kind));
    }

    private ulong ParseValueInternal(string str_value, byte decim, DisplayNumericMode mode) {
        switch (mode) {
        case DisplayNumericMode.Signed: {
            // Accepts ',' or '.' as the decimal separator and applies KScale before shifting by
            // NDecimal.
            double dbl_val = StrUtils.ParseDouble(str_value.Replace(',', '.')) * KScale;
            long factor = (long)Math.Pow(10, decim);
            // The cast truncates toward zero. With decim 1, "-1.5" becomes -15, which is then
            // clamped to the range of the declared size before conversion.
            long val = (long)(dbl_val * factor);
            if (Size == 1) {
                if (val > sbyte.MaxValue) val = sbyte.MaxValue;
                if (val < sbyte.MinValue) val = sbyte.MinValue;
                return Binutils.U8FromS8((sbyte)val);
            }
            else if (Size == 2) {
                if (val > short.MaxValue) val = short.MaxValue;
                if (val < short.MinValue) val = short.MinValue;
                return Binutils.U16FromS16((short)val);
            }
            else if (Size == 4) {
                if (val > int.MaxValue) val = int.MaxValue;
                if (val < int.MinValue) val = int.MinValue;
                return Binutils.U32FromS32((int)val);
            }
            else { // size==8
                // Any Size other than 1, 2 or 4, including 0, reaches this branch.
                if (val > long.MaxValue) val = long.MaxValue;
                if (val < long.MinValue) val = long.MinValue;
                return Binutils.U64FromS64(val);
            }
        }
        case DisplayNumericMode.Unsigned: {
            // "12.34" with decim 2 gives 1234. For Size 1, 2 and 4, negative results clamp to 0
            // and large ones clamp to the size's maximum.
            double dbl_val = StrUtils.ParseDouble(str_value.Replace(',', '.')) * KScale;
            long factor = (long)Math.Pow(10, decim);
            long val = (long)(dbl_val * factor);
            if (Size == 1) {
                if (val > byte.MaxValue) val = byte.MaxValue;
                if (val < byte.MinValue) val = byte.MinValue;
                return (ulong)val;
            }
            else if (Size == 2) {
                if (val > ushort.MaxValue) val = ushort.MaxValue;
                if (val < ushort.MinValue) val = ushort.MinValue;
                return (ulong)val;
            }
            else if (Size == 4) {
                if (val > uint.MaxValue) val = uint.MaxValue;
                if (val < uint.MinValue) val = uint.MinValue;
                return (ulong)val;
            }
            else { // size==8
                return (ulong)val;
            }
        }
        case DisplayNumericMode.Binary: {
            // The "0b" prefix is optional and case-insensitive. Values too large for Size are
            // clamped to its maximum rather than rejected.
            if (str_value.ToUpper().StartsWith("0B"))
                str_value = str_value.Substring(2);
            ulong val = StrUtils.ParseBinary(str_value);
            if (Size == 1 && val > byte.MaxValue) {
                val = byte.MaxValue;
            }
            else if (Size == 2 && val > ushort.MaxValue) {
                val = ushort.MaxValue;
            }
            else if (Size == 4 && val > uint.MaxValue)
                val = uint.MaxValue;

            return val;
        } 
        case DisplayNumericMode.Hex: {
            // The "0x" prefix is optional and case-insensitive. Parsing uses the type matching
            // Size, so "1FF" with Size 1 throws OverflowException instead of clamping.
            if (str_value.ToUpper().StartsWith("0X"))
                str_value = str_value.Substring(2);
            if (Size == 1) {
                return byte.Parse(str_value, NumberStyles.HexNumber);
            }
            else if (Size == 2) {
                return ushort.Parse(str_value, NumberStyles.HexNumber);
            }
            else if (Size == 4) {
                return uint.Parse(str_value, NumberStyles.HexNumber);
            }
            else
                return ulong.Parse(str_value, NumberStyles.HexNumber);
        }
        case DisplayNumericMode.Float: {
            string str_value_us = str_value.Replace(',', '.');  // force dot 
            // Only Size 8 stores a double. Every other size, including 0, stores the 32-bit float
            // pattern.
            if (Size == 8) {
                return Binutils.DoubleToU64(double.Parse(str_value_us, StrUtils.UsNF));

            }
            else {
                return Binutils.FloatToU32(float.Parse(str_value_us, StrUtils.UsNF));
            }
        }
        case DisplayNumericMode.Ipv4: {
            byte[] bytes = IPAddress.Parse(str_value).GetAddressBytes();
            // Reverses the address bytes so that, on a little-endian machine, ToUInt32 puts the
            // first octet in the highest byte, matching the Ipv4 formatting.
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }
       }

        throw new Exception(($"Unknown NumericMode {mode}"));
    }


    public bool ValidUL(byte value) {
        // UL is null when the UL attribute is absent; then every user level is allowed.
        if (UL == null) return true;
        // Linear search through UL. A level is allowed only if it appears in the list exactly.
        for (int i = 0; i < UL.Length; ++i) {
            if (UL[i] == value)
                return true;
        }
        return false;
    }

}
