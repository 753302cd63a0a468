/*
 * Describes how one symbol field is displayed and edited: its display name, unit, display mode,
 * decimals, Q scaling, read-only flag, row index and default value. It saves and loads these
 * settings as a VarSettings XML element, resolving the field through an ISymbolTable on load. It
 * converts between the field's raw boxed numbers, text and doubles. Field must be set before any
 * conversion, because every converter reads its byte size, C type, signedness or enum table.
 * NDecimal keeps decimal_format_str in step, and all instances share one static StringBuilder for
 * printing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using System.Text;

public class DataSetting {
    /// <summary>Fraction (Q xxx), Signed integral; Unsigned; Hex; Symbolic; Char Esadecim</summary>
    public enum ValueDisplayMode {
        /// <summary>
        /// The numeric values are written to and read from the ValueMode XML attribute through a
        /// byte cast, so renumbering members would misread saved settings.
        /// </summary>
        Fraction = 0,

        /// <summary>Signed integral</summary>
        Integral = 1,

        Unsigned = 2,

        /// <summary>Hex</summary>
        Hexadecim = 3,

        /// <summary>Enum</summary>
        Symbolic = 4,

        Char = 5
    };

    public Symbol.Field Field;
    /// <summary>
    /// Shown as the "n:" prefix in VarName(true) and stored as the TargetN attribute; LoadFromXml
    /// parses it with byte.Parse, so it stays within 0 to 255.
    /// </summary>
    public byte TargetN = 0;
    public string Name;
    public string Um;
    public byte QFactor = 0;
    /// <summary>
    /// A nonzero Endscale marks Q scaling as present: ToString, SaveToXml and LoadFromXml handle
    /// Endscale and QFactor together only in that case, and both go to Binutils in the Fraction
    /// conversions of integer fields.
    /// </summary>
    public double Endscale = 0.0;
    public byte NDecimal {
        get { return ndecimal; }
        set {
            ndecimal = value;
            // Rebuilds the composite format used by PrintValue; for example NDecimal = 2 yields
            // "{0:F2}", since the doubled braces survive String.Format as literal braces.
            decimal_format_str = String.Format("{{0:F{0}}}", ndecimal);
        }
    }

    /// <summary>Display mode</summary>
    public ValueDisplayMode DisplayMode = ValueDisplayMode.Fraction;
    /// <summary>Read only</summary>
    public bool Readonly = false;
    /// <summary>Default value (if present)</summary>
    public string DefaultValue;

    /// <summary>
    /// Builds a one-line summary, for example "1:Speed F100:Q15 Um=rpm ValueMode=Fraction NDec=3
    /// RDonly". Endscale here is formatted with the current culture, not StrUtils.UsNF.
    /// </summary>
    public override string ToString() {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(VarName(true));
        if (Endscale != 0.0) {
            sb.AppendFormat(" F{0}:Q{1}", Endscale, QFactor);
        }
        sb.AppendFormat(" Um={0} ValueMode={1}", Um, DisplayMode);
        if(DisplayMode == ValueDisplayMode.Fraction) {
            sb.AppendFormat(" NDec={0}", NDecimal);
        }
        if(Readonly) {
            sb.Append(" RDonly");
        }
        return sb.ToString();
    }

    /// <summary>
    /// return Var Name
    /// </summary>
    /// <param name="show_target">append Target n° at name start (xy:Name)</param>
    public string VarName(bool show_target) {
        // An empty or null Name falls back to the field's own name, so a setting without a custom
        // label still shows something.
        if(String.IsNullOrEmpty(Name)) {
            if(show_target) {
                return String.Format("{0}:{1}", TargetN, Field.GetName());
            } else {
                return Field.GetName();
            }
        }

        if(show_target) {
            return String.Format("{0}:{1}", TargetN, Name);
        } else
        {
            return Name;
        }
    }

    /// <summary>ritorna vero se il valore è rappresentato in modo signed</summary>
    public bool DisplayModeSigned {
        // Only Fraction and Integral count as signed; Unsigned, Hexadecim, Symbolic and Char
        // return false.
        get {
            if(DisplayMode == ValueDisplayMode.Integral) return true;
            if(DisplayMode == ValueDisplayMode.Fraction) return true;
            return false;
        }
    }

    /// <summary>row index in columns list. when &lt; 0, is not a column</summary>
    public int RowIdx = -1;

    /// <summary>NDecimal must be positive</summary>
    private byte ndecimal = 3;
    /// <summary>Format string for decimal fraction</summary>
    private string decimal_format_str = "{0:F3}";

    /// <summary>
    /// Writes one VarSettings element with attributes only, plus DefaultValue as its text content.
    /// Names and units go through XmlConvert.EncodeName, and LoadFromXml reverses this with
    /// DecodeName.
    /// </summary>
    public void SaveToXml(XmlWriter w) {
        w.WriteStartElement("VarSettings");
        string name = Field.GetName();
        w.WriteAttributeString("Field", XmlConvert.EncodeName(name));
        w.WriteAttributeString("TargetN", TargetN.ToString());
        w.WriteAttributeString("Name", XmlConvert.EncodeName(Name));
        w.WriteAttributeString("Um", XmlConvert.EncodeName(Um));
        w.WriteAttributeString("MinUL", "0");
        w.WriteAttributeString("ValueMode", ((byte)DisplayMode).ToString());
        w.WriteAttributeString("NDecimal", NDecimal.ToString());
        w.WriteAttributeString("Readonly", Readonly.ToString());

        // Endscale is written with the invariant-style StrUtils.UsNF so that StrUtils.ParseDouble
        // can read it back. QFactor is written only with it, because LoadFromXml reads QFactor
        // only when Endscale is present.
        if (Endscale != 0) {
            w.WriteAttributeString("Endscale", Endscale.ToString(StrUtils.UsNF));
            w.WriteAttributeString("QFactor", QFactor.ToString());
        }

        // A negative RowIdx is omitted, and on load a missing attribute restores -1.
        if(RowIdx >= 0) {
            w.WriteAttributeString("RowIdx", RowIdx.ToString());
        }

        // Always written as "false"; LoadFromXml reads it before the field lookup and passes it to
        // GetSymbolField.
        w.WriteAttributeString("ExpPtr", "false");

        if (DefaultValue != null)
        {
            if (DefaultValue != null && DefaultValue.Length > 0)
            {
                w.WriteString(DefaultValue);
            }
        }

        w.WriteEndElement();
    }

    /// <summary>load var settings from xml node</summary>
    /// <param name="el">Xml node containing varsettings data</param>
    /// <param name="sym">input symbol table, usefull for retriving symbol information</param>
    public static DataSetting LoadFromXml(XElement el, ISymbolTable sym) {
        // The result comes from parsing the attributes. Optional attributes fall back to the same
        // defaults as a new instance (NDecimal 3, Readonly false, RowIdx -1, no scaling). A
        // malformed bool or number makes Parse throw instead of falling back.
        DataSetting var = new DataSetting();
        string str;
        bool expptr = false;
        // ExpPtr is read before the element name is checked, so a bad ExpPtr value throws a parse
        // error even on a non-VarSettings element.
        str = (string)el.Attribute("ExpPtr");
        if(str != null) {
            expptr = bool.Parse(str);
        }

        if(el.Name != "VarSettings") {
            throw new System.Xml.XmlException("Node is not a Varsetting");
        }
        str = (string)XmlConvert.DecodeName((string)el.Attribute("Field"));
        // When the symbol table cannot resolve the field, the branch at the end only keeps the
        // decoded field text as Name. All other attributes are ignored, and Field stays null,
        // which the converters below cannot use.
        var.Field = sym.GetSymbolField(str, expptr);
        if(var.Field != null) {
            // TargetN and ValueMode are required here: a missing attribute gives byte.Parse a null
            // string and it throws.
            var.TargetN = byte.Parse((string)el.Attribute("TargetN"));
            var.Name = "";
            string namee = (string)el.Attribute("Name");
            if(!string.IsNullOrEmpty(namee)) {
                var.Name = XmlConvert.DecodeName(namee);
            }
            var.Um = "";
            string um = (string)el.Attribute("Um");
            if (!string.IsNullOrEmpty(um)) {
                var.Um = XmlConvert.DecodeName(um);
            }
            str = (string)el.Attribute("ValueMode");
            // Maps each stored byte to its enum member explicitly, so a value outside 0 to 5
            // becomes an XmlException rather than an undefined enum value.
            switch(byte.Parse(str)) {
                case (byte)ValueDisplayMode.Fraction: var.DisplayMode = ValueDisplayMode.Fraction; break;
                case (byte)ValueDisplayMode.Integral: var.DisplayMode = ValueDisplayMode.Integral; break;
                case (byte)ValueDisplayMode.Unsigned: var.DisplayMode = ValueDisplayMode.Unsigned; break;
                case (byte)ValueDisplayMode.Hexadecim: var.DisplayMode = ValueDisplayMode.Hexadecim; break;
                case (byte)ValueDisplayMode.Symbolic: var.DisplayMode = ValueDisplayMode.Symbolic; break;
                case (byte)ValueDisplayMode.Char: var.DisplayMode = ValueDisplayMode.Char; break;
                default:
                    throw new System.Xml.XmlException("Unknown ValueMode="+str);
            }
            var.Endscale = 0;
            string scale = (string)el.Attribute("Endscale");
            if(scale != null) {
                var.Endscale = StrUtils.ParseDouble(scale);
                // QFactor is required whenever Endscale is present, matching how SaveToXml writes
                // the pair.
                var.QFactor = byte.Parse((string)el.Attribute("QFactor"));
            }
            // Setting through the property also resets decimal_format_str, so a missing NDecimal
            // attribute still leaves a consistent "{0:F3}" format.
            var.NDecimal = 3;
            string ndec = (string)el.Attribute("NDecimal");
            if(ndec != null) {
                var.NDecimal = byte.Parse(ndec);
            }
            var.Readonly = false;
            string ronly = (string)el.Attribute("Readonly");
            if(ronly != null) {
                var.Readonly = bool.Parse(ronly);
            }
            var.RowIdx = -1;
            string ridx = (string)el.Attribute("RowIdx");
            if(ridx != null) {
                var.RowIdx = int.Parse(ridx);
            }
        } else {
            var.Name = str;
        }

        // el.Value joins all text content of the element, which SaveToXml fills only with
        // DefaultValue; empty text leaves DefaultValue null.
        string def_val = el.Value;
        if(!string.IsNullOrEmpty(def_val)) {
            var.DefaultValue = def_val;
        }

        return var;
    }

    /// <summary>Convert value to string</summary>
    public string PrintValue(object value) {
        return PrintValue(value, false);
    }

    /// <summary>Convert value to string</summary>
    /// <param name="value">Value to stringify</param>
    /// <param name="max_res">Increase size due to reslution</param>
    public string PrintValue(object value, bool max_res){
        // The shared static builder is cleared first, and its text is copied out by ToString
        // before returning.
        FormatBuilder.Length = 0;

        int bytes = (int)Field.GetByteSize();

        switch(DisplayMode) {
            case ValueDisplayMode.Fraction:
            // Float and double fields are formatted directly with NDecimal digits. When the fixed
            // text exceeds 12 characters, or max_res is set, it switches to the general "g"
            // format; for example 123456789.0 with F3 gives "123456789.000" (13 characters) and is
            // reprinted as "123456789".
            if(Field.GetCType() == Symbol.CTYPE.FT_FLOAT || Field.GetCType() == Symbol.CTYPE.FT_DOUBLE) {
                FormatBuilder.AppendFormat(StrUtils.UsNF, decimal_format_str, value);
                if(FormatBuilder.Length > 12 | max_res) {
                    FormatBuilder.Length = 0;
                    FormatBuilder.AppendFormat(StrUtils.UsNF, "{0:g}", value);
                }
                
            } else {
                // Integer fields are first sign-extended to the field size by ConvertToInt64 and
                // then scaled by Binutils.IntToQ with QFactor and Endscale.
                double vv = Binutils.IntToQ(ConvertToInt64(value), QFactor, Endscale);
                FormatBuilder.AppendFormat(StrUtils.UsNF, decimal_format_str, vv);
            }
            break;

            case ValueDisplayMode.Integral:
                FormatBuilder.AppendFormat("{0}", ConvertToInt64(value));
                break;

            case ValueDisplayMode.Unsigned:
                // The raw bits are masked to the field width, so a boxed signed value prints as
                // its unsigned pattern of that size. 8-byte fields are not masked.
                ulong valu = ConvertToUInt64(value);
                switch(bytes) {
                    case 1: valu &= 0xFF; break;
                    case 2: valu &= 0xFFFF; break;
                    case 4: valu &= 0xFFFFFFFF; break;
                }
                FormatBuilder.AppendFormat("{0}", valu);
                break;

            case ValueDisplayMode.Hexadecim:
                ulong valh = ConvertToUInt64(value);
                switch (bytes) {
                    case 1: valh &= 0xFF; break;
                    case 2: valh &= 0xFFFF; break;
                    case 4: valh &= 0xFFFFFFFF; break;
                }
                // The digit count follows the masked magnitude, not the field size: a 4-byte field
                // holding 5 prints "0x05", and one holding 0x1234 prints "0x1234".
                if (valh <= 0xFF) {
                    FormatBuilder.AppendFormat("0x{0:X2}", valh);
                } else if (valh <= 0xFFFF) {
                    FormatBuilder.AppendFormat("0x{0:X4}", valh);
                } else if (valh <= 0xFFFFFFFF) {
                    FormatBuilder.AppendFormat("0x{0:X8}", valh);
                } else {
                    FormatBuilder.AppendFormat("0x{0:X16}", valh);
                }
            break;

            case ValueDisplayMode.Symbolic:
                ulong vals = ConvertToUInt64(value);
                switch (bytes) {
                    case 1: vals &= 0xFF; break;
                    case 2: vals &= 0xFFFF; break;
                    case 4: vals &= 0xFFFFFFFF; break;
                }
                // Looks up the value in the field's enum table by a uint key. For 8-byte fields
                // the cast keeps only the low 32 bits, and values missing from the table print as
                // plain decimal.
                if (Field.IsEnum()) {
                    Dictionary<uint, string> enum_values = Field.EnumValues();
                    if (enum_values.ContainsKey((uint)vals)) {
                        FormatBuilder.Append(enum_values[(uint)vals]);
                    } else {
                        FormatBuilder.AppendFormat("{0}", vals);
                    }
                } else {
                    FormatBuilder.AppendFormat("{0}", vals);
                }
                break;

            case ValueDisplayMode.Char:
                byte b0;
                byte b1;
                ulong valc = ConvertToUInt64(value);
                switch (bytes) {
                    case 1:
                    FormatBuilder.AppendFormat("{0}", (char)(valc & 0xFF));
                    break;
                    // Bytes are emitted most significant first, so 0x4142 in a 2-byte field prints
                    // "AB". The 4-byte case follows the same order.
                    case 2:
                    b1 = (byte)valc;
                    b0 = (byte)(valc >> 8);
                    FormatBuilder.AppendFormat("{0}{1}", (char)b0, (char)b1);
                    break;
                    case 4:
                    b0 = (byte)(valc >> 24 & 0xFF);
                    b1 = (byte)(valc >> 16 & 0xFF);
                    byte b2 = (byte)(valc >> 8 & 0xFF);
                    byte b3 = (byte)(valc >> 0 & 0xFF);
                    FormatBuilder.AppendFormat("{0}{1}{2}{3}", (char)b0, (char)b1, (char)b2, (char)b3);
                    break;
                }
            break;
        }

        return FormatBuilder.ToString();
    }

    /// <summary>
    /// convert string to object value
    /// </summary>
    public object ParseValue(string value, bool apply_fract) {
        // The boxed result type follows the field: float or double for float fields, and otherwise
        // an integer type of the field's byte size. Parse failures and unsupported sizes throw.
        int bytes = (int)Field.GetByteSize();
        bool is_signed = Field.IsSigned();

        switch (DisplayMode) {
            case ValueDisplayMode.Fraction:
                if (Field.GetCType() == Symbol.CTYPE.FT_FLOAT) {
                    return (float)StrUtils.ParseDouble(value);
                } else if (Field.GetCType() == Symbol.CTYPE.FT_DOUBLE) {
                    return StrUtils.ParseDouble(value);
                } else {
                    double dbl = StrUtils.ParseDouble(value);
                    long uval;
                    // With apply_fract the text is treated as a scaled value and turned into its
                    // raw integer by Binutils.QToInt. Without it, the cast just truncates toward
                    // zero, for example "-2.7" gives -2.
                    if (apply_fract) {
                        uval = Binutils.QToInt(dbl, QFactor, Endscale);
                    } else {
                        uval = (long)dbl;
                    }

                    // Signedness comes from the field itself, not from DisplayModeSigned; for
                    // example a 2-byte unsigned field returns a ushort.
                    if (is_signed) {
                        switch (bytes) {
                            case 1: return (sbyte)uval;
                            case 2: return (short)uval;
                            case 4: return (int)uval;
                            case 8: return (long)uval;
                        }
                    } else {
                        switch (bytes) {
                            case 1: return (byte)uval;
                            case 2: return (ushort)uval;
                            case 4: return (uint)uval;
                            case 8: return (ulong)uval;
                        }
                    }
                    throw new Exception($"Unknown byte size {bytes}");
                }
            case ValueDisplayMode.Integral:
                switch (bytes) {
                    // The Parse methods throw on text out of the target range, for example "200"
                    // for a 1-byte field.
                    case 1: return sbyte.Parse(value);
                    case 2: return short.Parse(value);
                    case 4: return int.Parse(value);
                    case 8: return long.Parse(value);
                }
                break;
            case ValueDisplayMode.Unsigned:
            case ValueDisplayMode.Hexadecim:
            case ValueDisplayMode.Symbolic:
                bool check_symbol = Field.IsEnum();
                if (DisplayMode != ValueDisplayMode.Symbolic) check_symbol = false;

                // A matching enum name returns its uint key as is, whatever the field size. Any
                // other text, including a number, continues to numeric parsing.
                if (check_symbol) {
                    // Cerca il valore
                    foreach (KeyValuePair<uint, string> kv in Field.EnumValues()) {
                        if (kv.Value == value) {
                            return kv.Key;
                        }
                    }
                    // Se non lo trova, usa il normale parse number
                }

                string onlynum = value.ToUpper();
                bool is_hex = false;
                // A "0x" prefix, in either case after ToUpper, selects hex parsing of the rest.
                // For example "0x1f" becomes "1F", which parses to 31. Without the prefix,
                // NumberStyles.Number applies.
                if (onlynum.StartsWith("0X")) {
                    onlynum = onlynum.Substring(2);
                    is_hex = true;
                }

                NumberStyles mode = NumberStyles.Number;
                if (is_hex) {
                    mode = NumberStyles.HexNumber;
                }
                switch (bytes) {
                    case 1: return byte.Parse(onlynum, mode);
                    case 2: return ushort.Parse(onlynum, mode);
                    case 4: return uint.Parse(onlynum, mode);
                    case 8: return ulong.Parse(onlynum, mode);
                }
                break;
            case ValueDisplayMode.Char:
                switch (bytes) {
                    case 1:
                    // The text length must equal the byte size, one character per byte. Characters
                    // are packed most significant first, so "AB" in a 2-byte field gives 0x4142.
                    if (value.Length != 1) throw new Exception("Unable to parse");
                    return (byte)value[0];

                    case 2:
                    if (value.Length != 2) throw new Exception("Unable to parse");
                    return (ushort)(value[0] << 8 | value[1]);

                    case 4:
                    if (value.Length != 4) throw new Exception("Unable to parse");
                    return (uint)((value[0] << 8 | value[1]) << 8 | value[2]) << 8 | value[3];

                    case 8:
                    if (value.Length != 8) throw new Exception("Unable to parse");
                    return (((((((ulong)value[0] << 8 | value[1]) << 8 | value[2]) << 8 | value[3]) << 8 | value[4]) << 8 | value[5]) << 8 | value[6]) << 8 | value[7];
                }
                break;
        }
        throw new Exception($"Unable to parse value '{value}' as {DisplayMode} with field '{Field.GetName()}'");
    }

    public double ConvertToDouble(object value) {
        // Returns the value as a double in display units: float and double fields pass through,
        // scaled integer fields go through Binutils.IntToQ, and the other modes convert
        // numerically.
        int bytes = (int)Field.GetByteSize();
        switch (DisplayMode) {
            case ValueDisplayMode.Fraction:
            if(Field.GetCType() == Symbol.CTYPE.FT_FLOAT) {
                if(value is double) {
                    return (double)value;
                } else {
                    return Convert.ToDouble(value);
                }
            } else if(Field.GetCType() == Symbol.CTYPE.FT_DOUBLE) {
                // The unboxing cast requires the object to be a boxed double; any other boxed type
                // throws InvalidCastException.
                return (double)value;
            } else {
                double ret=0;
                switch (bytes) {
                    case 1:
                    // An unsigned boxed value of the field size is turned into its signed
                    // counterpart first. The unboxing casts that follow need exactly the signed
                    // type of that size, so a value of any other type throws.
                    if (value is byte) {
                        value = Binutils.S8FromU8((byte)value);
                    }
                    ret = Binutils.IntToQ((sbyte)value, QFactor, Endscale);
                    break;
                    case 2:
                    if (value is ushort) {
                        value = Binutils.S16FromU16((ushort)value);
                    }
                    ret = Binutils.IntToQ((short)value, QFactor, Endscale);
                    break;
                    case 4:
                    if (value is uint) {
                        value = Binutils.S32FromU32((uint)value);
                    }
                    ret = Binutils.IntToQ((int)value, QFactor, Endscale);
                    break;
                    case 8:
                    if (value is ulong) {
                        value = Binutils.S64FromU64((ulong)value);
                    }
                    ret = Binutils.IntToQ((long)value, QFactor, Endscale);
                    break;
                }
                return ret;
            }
            case ValueDisplayMode.Integral:
            switch (bytes) {
                // The Convert methods check the range for the field size, so an out-of-range value
                // throws OverflowException before being widened to double.
                case 1: return Convert.ToSByte(value);
                case 2: return Convert.ToInt16(value);
                case 4: return Convert.ToInt32(value);
                case 8: return Convert.ToInt64(value);
            }
            break;
            case ValueDisplayMode.Unsigned:
            case ValueDisplayMode.Hexadecim:
            case ValueDisplayMode.Symbolic:
            case ValueDisplayMode.Char:
            double dbl = Convert.ToDouble(value);
            // NaN and negative inputs are clamped to 0 before the cast to the unsigned type of the
            // field size, which truncates any fraction.
            if(double.IsNaN(dbl) || dbl < 0) dbl = 0;
            switch (bytes) {
                case 1: return (byte)dbl;
                case 2: return (ushort)dbl;
                case 4: return (uint)dbl;
                case 8: return (ulong)dbl;
            }
            break;
        }
        throw new FormatException($"Unknown bytesize {bytes}");
    }

    public object ConvertFromDouble(double value) {
        // Acts as the reverse of ConvertToDouble, returning a boxed value shaped for the field.
        // Sizes other than 1, 2, 4 or 8 end in the FormatException at the bottom.
        int bytes = (int)Field.GetByteSize();
        switch (DisplayMode) {
            case ValueDisplayMode.Fraction:
                if (Field.GetCType() == Symbol.CTYPE.FT_FLOAT) {
                    return (float)value;
                } else if (Field.GetCType() == Symbol.CTYPE.FT_DOUBLE) {
                    return value;
                } else {
                    // Scaled integer fields come back as unsigned types masked to the field width,
                    // even for signed fields, unlike ParseValue, which returns signed types for
                    // them.
                    long conv = Binutils.QToInt(value, QFactor, Endscale);
                    switch (bytes) {
                        case 1: return (byte)(conv & 0xFF);
                        case 2: return (ushort)(conv & 0xFFFF);
                        case 4: return (uint)(conv & 0xFFFFFFFF);
                        case 8: return (ulong)conv;
                    }
                }
                break;
            case ValueDisplayMode.Integral:
                // Math.Floor rounds toward negative infinity, so -1.5 becomes -2 rather than -1.
                long floored = (long)(Math.Floor(value));
                switch (bytes) {
                    case 1: return (sbyte)floored;
                    case 2: return (short)floored;
                    case 4: return (int)floored;
                    case 8: return floored;
                }
                break;
            case ValueDisplayMode.Unsigned:
            case ValueDisplayMode.Hexadecim:
            case ValueDisplayMode.Symbolic:
            case ValueDisplayMode.Char:
                long flooru = (long)(Math.Floor(value));
                switch (bytes) {
                    // The floored value is narrowed to the signed type of the field size and
                    // handed to the Binutils U*FromS* helpers, which produce the unsigned type
                    // that is returned.
                    case 1: return Binutils.U8FromS8((sbyte)flooru);
                    case 2: return Binutils.U16FromS16((short)flooru);
                    case 4: return Binutils.U32FromS32((int)flooru);
                    case 8: return Binutils.U64FromS64(flooru);
                }
                break;
        }
        throw new FormatException($"Unknown bytesize {bytes}");
    }

    /// <summary>
    /// Shared by every instance and reused on each PrintValue call rather than allocating a new
    /// builder.
    /// </summary>
    private static StringBuilder FormatBuilder = new StringBuilder();

    /// <summary>
    /// Convert any numeric type to its bit-to-bit 64-bit representation
    /// </summary>
    private ulong ConvertToUInt64(object value) {
        // Types not listed, such as decimal, string or null, fall through and give 0.
        ulong ret = 0;
        // Sequence order important for boxing
        if (value is sbyte) {
            ret = Binutils.U8FromS8((sbyte)value);
        } else if (value is short) {
            ret = Binutils.U16FromS16((short)value);
        } else if (value is int) {
            ret = Binutils.U32FromS32((int)value);
        } else if (value is long) {
            ret = Binutils.U64FromS64((long)value);
        } else if (value is byte) {
            ret = (byte)value;
        } else if (value is ushort) {
            ret = (ushort)value;
        } else if (value is uint) {
            ret = (uint)value;
        } else if (value is ulong) {
            ret = (ulong)value;
        }else if (value is float) {
            // Floats and doubles yield their bit patterns through Binutils rather than numeric
            // conversions, consistent with the summary's bit-to-bit contract.
            ret = Binutils.FloatToU32((float)value);
        } else if (value is double) {
            ret = Binutils.DoubleToU64((double)value);
        }

        return ret;
    }
    
    private long ConvertToInt64(object value) {
        // Rebuilds a signed value from the raw bits by sign-extending from the field's byte size,
        // whatever the boxed type was.
        uint size = Field.GetByteSize();
        ulong v = ConvertToUInt64(value);

        // If is float or double read directly
        if(value is float || value is double) {
            return (long)v;
        }

        switch (size) {
            case 1:
            // Sign extension copies the top bit of the field width into all higher bits. For
            // example a 1-byte field holding 0xFF becomes 0xFFFFFFFFFFFFFFFF, which is -1 as a
            // long. 8-byte fields need no extension.
            if ((v & 0x80) != 0) {
                v |= 0xFFFFFFFFFFFFFF00;
            }
            break;
            case 2:
            if ((v & 0x8000) != 0) {
                v |= 0xFFFFFFFFFFFF0000;
            }
            break;
            case 4:
            if ((v & 0x80000000) != 0) {
                v |= 0xFFFFFFFF00000000;
            }
            break;
        }
        return (long)v;
    }
}
