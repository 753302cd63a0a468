/*
 * Holds the display and edit settings for one variable taken from a symbol table: which field and
 * target, its label, unit, user level, display mode, decimal count and fixed-point scaling.
 * SaveToXml writes these settings as one element with attributes, and LoadFromXml rebuilds them by
 * looking the field up again through an ISymbolTable. PrintValue turns a raw boxed value into text
 * for the current DisplayMode. ParseValue turns text back into a boxed value whose type matches
 * the field's byte size. ConvertToDouble and ConvertFromDouble move between raw values and
 * doubles. Field must be set before any method that reads its size or type, and all instances
 * share the static FormatBuilder that PrintValue uses.
 */
using System;
using System.Text;
using System.Xml;

public class VarSettings
{

    public VarSettings()
	{
	}

    /// <summary>
    /// Symbol field that supplies the name, byte size, C type, signedness and ExpPtr. It stays null
    /// when LoadFromXml cannot find the symbol.
    /// </summary>
    public Symbol.Field Field;
    public byte TargetN;
    public string Name;
    public string Um;
    public byte DisplayUserlevel;
    public byte QFactor;
    /// <summary>
    /// Scale used with QFactor by Binutils.IntToQ/QToInt. A value of 0 means no scaling is shown or
    /// saved.
    /// </summary>
    public double Endscale;

    public enum ValueDisplayMode : int
    {
        Fraction = 0,
        Integral = 1, // Signed Integral. Upper Bit is +-
        Unsigned = 2,
        Hexadecim = 3
    }

    public ValueDisplayMode DisplayMode;
    public bool Readonly;

    /// <summary>
    /// ndecimal and decimal_format_str are kept in step only through the NDecimal setter, so change
    /// ndecimal through that setter.
    /// </summary>
    private byte ndecimal = 3;
    private string decimal_format_str = "{0:F3}";

    public byte NDecimal {
        get { return ndecimal; }
        set {
            ndecimal = value;
            // The doubled braces come out as literal braces, so NDecimal = 2 gives the format
            // string "{0:F2}".
            decimal_format_str = string.Format("{{0:F{0}}}", ndecimal);
        }
    }

    /// <summary>
    /// Builds a one-line summary. For example, TargetN 1, Name "speed", Endscale 100, QFactor 15,
    /// Um "rpm", user level 0, Fraction and 3 decimals give "1:speed F100:Q15 Um=rpm UL=0
    /// ValueMode=Fraction NDec=3".
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append(VarName(true));
        if (Endscale != 0)
            sb.AppendFormat(" F{0}:Q{1}", Endscale, QFactor);

        sb.AppendFormat(" Um={0} UL={1} ValueMode={2}", Um, DisplayUserlevel, DisplayMode);
        if (DisplayMode == ValueDisplayMode.Fraction)
            sb.AppendFormat(" NDec={0}", NDecimal);
        if (Readonly)
            sb.Append(" RDonly");

        return sb.ToString();
    }

    /// <summary>
    /// An empty Name falls back to the symbol field's name. show_target adds the "TargetN:" prefix,
    /// for example "2:Name".
    /// </summary>
    public string VarName(bool show_target)
    {
        if (string.IsNullOrEmpty(Name))
        {
            if (show_target)
                return string.Format("{0}:{1}", TargetN, Field.GetName());

            return Field.GetName();
        }

        if (show_target)
            return string.Format("{0}:{1}", TargetN, Name);

        return Name;
    }

    /// <summary>
    /// Fraction counts as signed as well as Integral, so only Unsigned and Hexadecim report false.
    /// </summary>
    public bool DisplayModeSigned
    {
        get
        {
            if (DisplayMode == ValueDisplayMode.Integral)
                return true;
            if (DisplayMode == ValueDisplayMode.Fraction)
                return true;
            return false;
        }
    }

    // Save settings of the variable
    public void SaveToXml(XmlWriter w)
    {
        // The element name is the type name, and LoadFromXml rejects any node whose name differs.
        w.WriteStartElement(GetType().ToString());
        string field_name = Field.GetName();
        // Field, Name and Um are made into valid XML names with EncodeName, and LoadFromXml
        // reverses this with DecodeName.
        w.WriteAttributeString("Field", XmlConvert.EncodeName(field_name));
        w.WriteAttributeString("TargetN", TargetN.ToString());
        w.WriteAttributeString("Name", XmlConvert.EncodeName(Name));
        w.WriteAttributeString("Um", XmlConvert.EncodeName(Um));
        w.WriteAttributeString("MinUL", DisplayUserlevel.ToString());
        // The mode is stored as its number 0–3, which LoadFromXml maps back through its switch.
        w.WriteAttributeString("ValueMode", ((byte)DisplayMode).ToString());
        w.WriteAttributeString("NDecimal", NDecimal.ToString());
        w.WriteAttributeString("Readonly", Readonly.ToString());
        // Endscale and QFactor are written only together and only when scaling is set. On load, a
        // missing Endscale leaves the value at 0.
        if (Endscale != 0)
        {
            // Written with StrUtils.UsNF and read back with StrUtils.ParseDouble, so the decimal
            // separator does not depend on the machine's culture.
            w.WriteAttributeString("Endscale", Endscale.ToString(StrUtils.UsNF));
            w.WriteAttributeString("QFactor", QFactor.ToString());
        }
        // RowIdx is omitted while it still holds -1, and loading then restores -1.
        if (RowIdx >= 0)
			w.WriteAttributeString("RowIdx", RowIdx.ToString());
        w.WriteAttributeString("ExpPtr", Field.ExpPtr.ToString());
        w.WriteEndElement();
    }

    /// <summary>
    /// Reads only the attributes of the current node and does not move the reader. ExpPtr is read
    /// before the symbol lookup because GetSymbolField takes it as a flag.
    /// </summary>
    public static VarSettings LoadFromXml(XmlReader r, ISymbolTable sym)
    {
        var v = new VarSettings();

        string attrib;
        bool has_explicit_ref = false;
        
        // add support for explicit address references
        attrib = r.GetAttribute("ExpPtr");
        if (attrib != null)
        	has_explicit_ref = bool.Parse (attrib);

        if (r.Name != v.GetType().ToString())
            throw new System.Xml.XmlException("Node is not a WatchSettings");

        attrib = r.GetAttribute("Field");
        attrib = XmlConvert.DecodeName(attrib);
        // When the lookup returns null, the early return below keeps only Name set to the decoded
        // field name. Everything else keeps its default: Field null, TargetN 0, Fraction mode,
        // NDecimal 3 and RowIdx -1.
        v.Field = sym.GetSymbolField(attrib, has_explicit_ref);
        if (v.Field == null)
        {
            // Symbol not found!!! e.g. after flash update
            v.Name = attrib;
            return v;
        }

        attrib = r.GetAttribute("TargetN");
        // TargetN is required, and byte.Parse throws if it is missing or out of range.
        v.TargetN = byte.Parse(attrib);
        v.Name = "";
        // Name, Um and MinUL are optional and default to "", "" and 0.
        if (!string.IsNullOrEmpty(r.GetAttribute("Name")))
        {
            attrib = r.GetAttribute("Name");
            v.Name = XmlConvert.DecodeName(attrib);
        }
        v.Um = "";
        if (!string.IsNullOrEmpty(r.GetAttribute("Um")))
        {
            attrib = r.GetAttribute("Um");
            v.Um = XmlConvert.DecodeName(attrib);
        }

        v.DisplayUserlevel = 0;
        if (!string.IsNullOrEmpty(r.GetAttribute("MinUL")))
        {
            attrib = r.GetAttribute("MinUL");
            v.DisplayUserlevel = byte.Parse(attrib);
        }

        attrib = r.GetAttribute("ValueMode");
        // ValueMode is required. Any number other than 0–3 raises an XmlException.
        switch (Byte.Parse (attrib)) {
            case 0:
                v.DisplayMode = ValueDisplayMode.Fraction;
                break;
            case 1:
                v.DisplayMode = ValueDisplayMode.Integral;
                break;
            case 2:
                v.DisplayMode = ValueDisplayMode.Unsigned;
                break;
            case 3:
                v.DisplayMode = ValueDisplayMode.Hexadecim;
                break;
            default:
                throw new XmlException ("Unknown ValueMode=" + attrib);
        }

        v.Endscale = 0;
        attrib = r.GetAttribute("Endscale");
        if (attrib != null)
        {
            v.Endscale = StrUtils.ParseDouble(attrib);
            v.QFactor = 0;
            attrib = r.GetAttribute("QFactor");
            // QFactor is required whenever Endscale is present.
            v.QFactor = byte.Parse(attrib);
        }

        // Set through the property so the format string is rebuilt, with a default of 3 when the
        // attribute is absent.
        v.NDecimal = 3;
        attrib = r.GetAttribute("NDecimal");
        if (attrib != null)
        {
            v.NDecimal = byte.Parse(attrib);
        }

        v.Readonly = false;
        attrib = r.GetAttribute("Readonly");
        if (attrib != null)
           v.Readonly = bool.Parse(attrib);

        v.RowIdx = -1;
        attrib = r.GetAttribute("RowIdx");
        if (attrib != null)
        {
            v.RowIdx = Int32.Parse(attrib);
        }

        return v;
    }

    /// <summary>
    /// Shared by every instance, so PrintValue clears it at the start of each call.
    /// </summary>
    static StringBuilder FormatBuilder = new StringBuilder();

    public string PrintValue(object value)
    {
        return this.PrintValue(value, false);
    }
    /// <summary>
    /// max_res forces the "g" format for float and double fields. It has no effect in other modes.
    /// </summary>
    public string PrintValue(object value, bool max_res)
    {
        FormatBuilder.Length = 0;
        int bytesize = (int)Field.GetByteSize();

        switch (DisplayMode)
        {
            case ValueDisplayMode.Fraction:
                // Special behavior for float and double data types:
                // don't use fraction or endscale. always show real number.
                if (Field.GetCType() == Symbol.CTYPE.FT_FLOAT ||
                    Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
                {
                    FormatBuilder.AppendFormat(StrUtils.UsNF, decimal_format_str, value);
                    // if the use_decimals string is too long (e.g. very large floats),
                    // use scientific string format (e.g. 1.23e20
                    if (FormatBuilder.Length > 12 || max_res)
                    {
                        FormatBuilder.Length = 0;
                        FormatBuilder.AppendFormat(StrUtils.UsNF, "{0:g}", value);
                    }
                }
                else
                {
                    // Integer fields are sign-extended to the field's width first, then scaled by
                    // QFactor and Endscale.
                    double target = Binutils.IntToQ(ConvertToInt64(value), QFactor, Endscale);
                    FormatBuilder.AppendFormat(StrUtils.UsNF, decimal_format_str, target);
                }
                break;
            case ValueDisplayMode.Integral:
                // Printed after sign extension, so a 1-byte field holding 0xFF shows as -1.
                FormatBuilder.AppendFormat("{0}", ConvertToInt64(value));
                break;
            case ValueDisplayMode.Unsigned:
            case ValueDisplayMode.Hexadecim:

                UInt64 uvalue = ConvertToUInt64(value);
                // The value is masked to the field width, so a 2-byte field holding -1 shows as
                // 65535 or 0xFFFF. 8-byte values are left whole.
                switch (bytesize)
                {
                    case 1: uvalue &= 0xff; break;
                    case 2: uvalue &= 0xffff; break;
                    case 4: uvalue &= 0xffffffff; break;
                } // don't clip the 64bit integer..

                if (DisplayMode == ValueDisplayMode.Unsigned)
                {
                    FormatBuilder.AppendFormat("{0}", uvalue);
                    break;
                }

                // The number of hex digits follows the value's size, not the field's. A 4-byte
                // field holding 0x12 prints as "0x12".
                if (uvalue <= 0xff)
                    FormatBuilder.AppendFormat("0x{0:X2}", uvalue);
                else if (uvalue <= 0xffff)
                    FormatBuilder.AppendFormat("0x{0:X4}", uvalue);
                else if (uvalue <= 0xffffffff)
                    FormatBuilder.AppendFormat("0x{0:X8}", uvalue);
                else
                    FormatBuilder.AppendFormat("0x{0:X16}", uvalue);

                break;
        }

        return FormatBuilder.ToString();
    }

    /// <summary>
    /// Returns a boxed value whose type matches the field's byte size and, for Fraction integers,
    /// its signedness. apply_fract applies the Q scaling through QToInt. Without it, the double is
    /// cast, which drops the fraction.
    /// </summary>
    public object ParseValue(string value, bool apply_fract)
    {
        int bytesize = (int)Field.GetByteSize();
        bool signed = Field.IsSigned();

        switch (DisplayMode)
        {
            case ValueDisplayMode.Fraction:

                if (Field.GetCType() == Symbol.CTYPE.FT_FLOAT)
                    return (float)StrUtils.ParseDouble(value);

                if (Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
                    return StrUtils.ParseDouble(value);

                var fvalue = StrUtils.ParseDouble(value);

                long ivalue;

                if (apply_fract)
                    ivalue = Binutils.QToInt(fvalue, QFactor, Endscale);
                else
                    ivalue = (long)fvalue;

                if (signed)
                    switch (bytesize)
                    {
                        case 1: return (sbyte)ivalue;
                        case 2: return (short)ivalue;
                        case 4: return (int)ivalue;
                        case 8: return (ivalue);
                    }
                else
                    switch (bytesize)
                    {
                        case 1: return (byte)ivalue;
                        case 2: return (ushort)ivalue;
                        case 4: return (uint)ivalue;
                        case 8: return (ulong)ivalue;
                    }
                // Reached only for integer fields whose byte size is not 1, 2, 4 or 8.
                throw new Exception(string.Format("Unknown byte size {0}", bytesize));
            case ValueDisplayMode.Integral:
                // Integral text is always parsed into a signed type of the field's size. Parse
                // throws on bad text or a value out of range.
                switch (bytesize)
                {
                    case 1: return sbyte.Parse(value);
                    case 2: return short.Parse(value);
                    case 4: return int.Parse(value);
                    case 8: return long.Parse(value);
                }
                break;

            case ValueDisplayMode.Unsigned:
            case ValueDisplayMode.Hexadecim:
                // A "0x" prefix, in either case, selects hex parsing in both Unsigned and
                // Hexadecim mode. "0x1f" becomes "1F", which is 31. Without the prefix, "10" is
                // read as decimal 10 even in Hexadecim mode.
                string number = value.ToUpper();
                bool hexadecim = false;
                if (number.StartsWith("0X"))
                {
                    number = number.Substring(2);
                    hexadecim = true;
                }

                var numberstyle = System.Globalization.NumberStyles.Number;
                if (hexadecim)
                    numberstyle = System.Globalization.NumberStyles.HexNumber;

                switch (bytesize)
                {
                    case 1: return byte.Parse(number, numberstyle);
                    case 2: return ushort.Parse(number, numberstyle);
                    case 4: return uint.Parse(number, numberstyle);
                    case 8: return ulong.Parse(number, numberstyle);
                }
                break;
        }

        // Reached when Integral, Unsigned or Hexadecim meets a byte size other than 1, 2, 4 or 8.
        throw new Exception(string.Format("Unable to parse value '{0}' as {1} with field '{2}'", value, DisplayMode, Field.GetName()));
    }

    // Convert the value to double by using the fraction format (QFactor and Endscale)
    //  if not a fraction ValueMode is used, the value is just cast
    public double ConvertToDouble(object value)
    {
        int bytesize = (int)Field.GetByteSize();

        switch (DisplayMode)
        {
            case ValueDisplayMode.Fraction:

                // A float field may arrive boxed as double or as float, and both are accepted.
                if (Field.GetCType () == Symbol.CTYPE.FT_FLOAT) {
                    if (value is double)
                        return (double)value;
                    return Convert.ToDouble (value);
                }
                if (Field.GetCType () == Symbol.CTYPE.FT_DOUBLE)
                    return (double)value;

                double result = 0;

                // Unsigned boxed values are first reinterpreted as signed of the same width, so a
                // raw byte 0xFF scales as -1. Unboxing needs the exact boxed type, so a value of
                // another width throws InvalidCastException.
                switch (bytesize)
                {
                    case 1:
                        if (value is byte)
                            value = Binutils.S8FromU8((byte)value);
                        result = Binutils.IntToQ((sbyte)value, QFactor, Endscale); break;
                    case 2:
                        if (value is ushort)
                            value = Binutils.S16FromU16((ushort)value);
                        result = Binutils.IntToQ((Int16)value, QFactor, Endscale); break;
                    case 4:
                        if (value is uint)
                            value = Binutils.S32FromU32((uint)value);
                        result = Binutils.IntToQ((Int32)value, QFactor, Endscale); break;
                    case 8:
                        if (value is ulong)
                            value = Binutils.S64FromU64((ulong)value);
                        result = Binutils.IntToQ((Int64)value, QFactor, Endscale); break;
                }
                // In Fraction mode, a byte size other than 1, 2, 4 or 8 returns 0 instead of
                // throwing.
                return result;

            case ValueDisplayMode.Integral:
                // Convert throws OverflowException when the value does not fit the signed type of
                // the field's size.
                switch (bytesize)
                {
                    case 1: return Convert.ToSByte(value);
                    case 2: return Convert.ToInt16(value);
                    case 4: return Convert.ToInt32(value);
                    case 8: return Convert.ToInt64(value);
                }
                break;
            case ValueDisplayMode.Unsigned:
            case ValueDisplayMode.Hexadecim:
                switch (bytesize)
                {
                    case 1: return Convert.ToByte(value);
                    case 2: return Convert.ToUInt16(value);
                    case 4: return Convert.ToUInt32(value);
                    case 8: return Convert.ToUInt64(value);
                }
                break;
        }

        throw new FormatException(string.Format("Unknown bytesize {0}", bytesize));
    }

    /// <summary>
    /// The inverse of ConvertToDouble. Fraction integers come back as unsigned types of the field
    /// width, so a QToInt result of -1 on a 2-byte field becomes ushort 0xFFFF.
    /// </summary>
    public object ConvertFromDouble(double value)
    {
        int bytesize = (int)Field.GetByteSize();

        switch (DisplayMode)
        {
            case ValueDisplayMode.Fraction:

                if (Field.GetCType() == Symbol.CTYPE.FT_FLOAT)
                    return (float)value;
                if (Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
                    return value;

                long newvalue = Binutils.QToInt(value, QFactor, Endscale);
                switch (bytesize)
                {
                    case 1: return (byte)(newvalue & 0xff);
                    case 2: return (ushort)(newvalue & 0xffff);
                    case 4: return (uint)(newvalue & 0xffffffff);
                    case 8: return (ulong)(newvalue);
                }
                break;

            case ValueDisplayMode.Integral:
                // Floor rounds toward negative infinity, so -1.5 becomes -2. ParseValue's cast
                // would give -1.
                long longvalue = (long)Math.Floor(value);
                switch (bytesize)
                {
                    case 1: return (sbyte)(longvalue);
                    case 2: return (short)(longvalue);
                    case 4: return (int)(longvalue);
                    case 8: return (longvalue);
                }
                break;
            case ValueDisplayMode.Unsigned:
            case ValueDisplayMode.Hexadecim:
                // The value is floored, narrowed to signed at the field width, then reinterpreted
                // as unsigned by Binutils.
                long s64 = (long)Math.Floor(value);
                switch (bytesize)
                {
                    case 1: return Binutils.U8FromS8((sbyte)s64);
                    case 2: return Binutils.U16FromS16((short)s64);
                    case 4: return Binutils.U32FromS32((int)s64);
                    case 8: return Binutils.U64FromS64((s64));
                }
                break;
        }
        throw new FormatException(string.Format("Unknown bytesize {0}", bytesize));
    }

    /// <summary>
    /// Signed types go through the Binutils U*FromS* helpers, unsigned types widen directly, and
    /// float and double go through FloatToU32 and DoubleToU64. Any other input, null included,
    /// gives 0.
    /// </summary>
    ulong ConvertToUInt64(object value)
    {
        UInt64 uvalue = 0;

        if (value is SByte)
            uvalue = Binutils.U8FromS8((SByte)value);
        else if (value is Int16)
            uvalue = Binutils.U16FromS16((Int16)value);
        else if (value is Int32)
            uvalue = Binutils.U32FromS32((Int32)value);
        else if (value is Int64)
            uvalue = Binutils.U64FromS64((Int64)value);
        else if (value is Byte)
            uvalue = (Byte)value;
        else if (value is UInt16)
            uvalue = (UInt16)value;
        else if (value is UInt32)
            uvalue = (UInt32)value;
        else if (value is UInt64)
            uvalue = (UInt64)value;
        else if (value is Single)
            uvalue = Binutils.FloatToU32((Single)value);
        else if (value is Double)
            uvalue = Binutils.DoubleToU64((Double)value);

        return uvalue;
    }

    /// <summary>
    /// Sign-extends from the field's byte size. For a 1-byte field holding 0xF0, bit 0x80 is set,
    /// the upper bytes are filled with ones, and the result is -16. Float and double values return
    /// the result of ConvertToUInt64 without extension.
    /// </summary>
    Int64 ConvertToInt64(object value)
    {
        uint bytesize = Field.GetByteSize();
        ulong uvalue = ConvertToUInt64(value);

        if (value is Single || value is Double)
            return (Int64)uvalue;

        switch (bytesize)
        {
            case 1: if ((uvalue & 0x80) != 0) uvalue |= 0xFFFFFFFFFFFFFF00; break;
            case 2: if ((uvalue & 0x8000) != 0) uvalue |= 0xFFFFFFFFFFFF0000; break;
            case 4: if ((uvalue & 0x80000000) != 0) uvalue |= 0xFFFFFFFF00000000; break;
				// nothing to do for 64 bit integer!
        }

        return (Int64)uvalue;
    }

	public int RowIdx = -1; // row index, -1 if not set
}
