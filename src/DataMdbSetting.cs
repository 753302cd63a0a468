/*
 * Holds the settings for one register-based data value (address, register count, target, name,
 * unit, scaling and display mode), saves and loads them as one XML element, and converts raw boxed
 * register values to and from doubles and display text. Every conversion takes the data size in
 * bytes as NReg * 2 and picks its behaviour from DisplayMode, IsFloatingpoint and that size.
 * Fixed-point values go through Binutils.IntToQ and QToInt with QFactor and Endscale. PrintValue
 * reuses one static StringBuilder for all instances and clears it at the start of each call.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;

public class DataMdbSetting {
  public ushort Addr;
  public byte NReg;
  public byte TargetN;
  public string Name;
  public string Um;
  public byte DisplayUserlevel;
  public byte QFactor;
  public double Endscale;
  public ValueDisplayMode DisplayMode;
  public bool Readonly;
  public bool IsFloatingpoint;

  /// <summary>
  /// ndecimal and decimal_format_str must stay in step; both defaults mean 3 decimals, and only the
  /// NDecimal setter keeps them matched afterwards.
  /// </summary>
  private byte ndecimal = 3;
  private string decimal_format_str = "{0:F3}";
  public byte NDecimal {
    get { return this.ndecimal; }
    // The doubled braces produce a literal format string, so NDecimal = 2 stores "{0:F2}", which
    // PrintValue then uses for Fraction values.
    set { this.ndecimal = value; this.decimal_format_str = String.Format("{{0:F{0}}}", this.ndecimal); }
  }

  /// <summary>
  /// -1 means no row index; SaveToXml writes RowIdx only when it is 0 or more, and LoadFromXml
  /// restores -1 when the attribute is absent.
  /// </summary>
  public int RowIdx = -1;

  /// <summary>
  /// Builds a one-line summary, adding the scale and Q factor only when Endscale is nonzero and
  /// NDec only in Fraction mode, e.g. "1:Speed F100:Q15 Um=rpm UL=0 ValueMode=Fraction NDec=3".
  /// </summary>
  public override string ToString() {
    StringBuilder sb = new StringBuilder();
    sb.Append(this.VarName(true));
    if (this.Endscale != 0) {
      sb.AppendFormat(" F{0}:Q{1}", this.Endscale, this.QFactor);
    }
    sb.AppendFormat( " Um={0} UL={1} ValueMode={2}", this.Um, this.DisplayUserlevel, this.DisplayMode);
    if (this.DisplayMode == ValueDisplayMode.Fraction) {
      sb.AppendFormat(" NDec={0}", this.NDecimal);
    }
    if (this.Readonly) {
      sb.Append(" RDonly");
    }
    return sb.ToString();
  }
  /// <summary>
  /// Without a name the register address stands in as a label: TargetN 1, Addr 0x10 and NReg 2 give
  /// "1:0010x2", or "0010x2" without the target.
  /// </summary>
  public string VarName(bool show_target) { 
    if (string.IsNullOrEmpty(this.Name)) {
      if (show_target) {
        return String.Format("{0}:{1:x4}x{2}", this.TargetN, this.Addr, this.NReg);
      } else {
        return String.Format("{0:x4}x{1}", this.Addr, this.NReg);
      }
    } else {
      if (show_target) {
        return String.Format("{0}:{1}", this.TargetN, this.Name);
      } else {
        return this.Name;
      }
    }
  }
  /// <summary>
  /// Only Integral and Fraction are treated as signed; Unsigned, Hexadecim and Symbolic return
  /// false.
  /// </summary>
  public bool DisplayModeSigned {
    get { 
      switch (this.DisplayMode) {
      case ValueDisplayMode.Integral:
        return true;
      case ValueDisplayMode.Fraction:
        return true;
      default: return false;
      }
    }
  }
  /// <summary>
  /// The numeric values 0 to 4 are what SaveToXml writes as ValueMode, and LoadFromXml maps only
  /// these back.
  /// </summary>
  public enum ValueDisplayMode : int {
    Fraction=0x00, Integral, Unsigned, Hexadecim, Symbolic,
  };
  /// <summary>
  /// Name and Um are passed through XmlConvert.EncodeName so LoadFromXml can restore them with
  /// DecodeName; Endscale and QFactor are written together and only when Endscale is nonzero, which
  /// is how the loader knows to read QFactor.
  /// </summary>
  public void SaveToXml(XmlWriter w) {
    w.WriteStartElement("DataMdbSettings");
    // Written as "0x" plus four lowercase hex digits; LoadFromXml drops the first two characters
    // before parsing as hex, e.g. "0x0010" gives 16.
    w.WriteAttributeString("Address", String.Format("0x{0:x4}", this.Addr));
    w.WriteAttributeString("NReg", this.NReg.ToString());
    w.WriteAttributeString("TargetN", this.TargetN.ToString());
    w.WriteAttributeString("Name", XmlConvert.EncodeName(this.Name));
    w.WriteAttributeString("Um", XmlConvert.EncodeName(this.Um));
    w.WriteAttributeString("MinUL", this.DisplayUserlevel.ToString());
    w.WriteAttributeString("ValueMode", ((byte)this.DisplayMode).ToString());
    w.WriteAttributeString("NDecimal", this.NDecimal.ToString());
    w.WriteAttributeString("Readonly", this.Readonly.ToString());
    w.WriteAttributeString("IsFloatingpoint", this.IsFloatingpoint.ToString());
    if (this.Endscale != 0) {
      w.WriteAttributeString("Endscale", this.Endscale.ToString(StrUtils.UsNF));
      w.WriteAttributeString("QFactor", this.QFactor.ToString());
    }
    if (this.RowIdx >= 0) {
      w.WriteAttributeString("RowIdx", this.RowIdx.ToString());
    }
    w.WriteEndElement();
  }
  /// <summary>
  /// The reader must be positioned on a DataMdbSettings element. Address, NReg, TargetN and
  /// ValueMode must be present, since a missing one leaves a null that the parse calls reject; all
  /// other attributes fall back to defaults.
  /// </summary>
  public static DataMdbSetting LoadFromXml(XmlReader r, ISymbolTable sym) {
    DataMdbSetting new_item = new DataMdbSetting();
    if (r.Name != "DataMdbSettings") {
      throw new XmlException("Node is not a DataMdbSettings");
    }
    new_item.Addr = UInt16.Parse(r.GetAttribute("Address").Substring(2), NumberStyles.HexNumber);
    new_item.NReg = Byte.Parse(r.GetAttribute("NReg"));
    String s;
    s = r.GetAttribute("TargetN");
    new_item.TargetN = Byte.Parse(s);

    new_item.Name = "";
    if (!String.IsNullOrEmpty(r.GetAttribute("Name"))) {
      s = r.GetAttribute("Name");
      new_item.Name = XmlConvert.DecodeName(s);
    }

    new_item.Um = "";
    if (!String.IsNullOrEmpty(r.GetAttribute("Um"))) {
      s = r.GetAttribute("Um");
      new_item.Um = XmlConvert.DecodeName(s);
    }
    new_item.DisplayUserlevel = 0;
    if (!String.IsNullOrEmpty(r.GetAttribute("MinUL"))) {
      s = r.GetAttribute("MinUL");
      new_item.DisplayUserlevel = Byte.Parse(s);
    }
    s = r.GetAttribute("ValueMode");
    // Any ValueMode outside 0 to 4 stops loading with an XmlException that names the bad value.
    switch (Byte.Parse(s)) {
    case (byte)ValueDisplayMode.Fraction: new_item.DisplayMode = ValueDisplayMode.Fraction; break;
    case (byte)ValueDisplayMode.Integral: new_item.DisplayMode = ValueDisplayMode.Integral; break;
    case (byte)ValueDisplayMode.Unsigned: new_item.DisplayMode = ValueDisplayMode.Unsigned; break;
    case (byte)ValueDisplayMode.Hexadecim: new_item.DisplayMode = ValueDisplayMode.Hexadecim; break;
    case (byte)ValueDisplayMode.Symbolic: new_item.DisplayMode = ValueDisplayMode.Symbolic; break;
    default: throw new XmlException("Unknown ValueMode="+s);
    }
    new_item.Endscale = 0;
    s = r.GetAttribute("Endscale");
    // When Endscale is present, QFactor is required too, because it is parsed without a null
    // check.
    if (s != null) {
      new_item.Endscale = StrUtils.ParseDouble(s);
      new_item.QFactor = 0;
      s = r.GetAttribute("QFactor");
      new_item.QFactor = Byte.Parse(s);
    }
    // Assigned through the property so the format string is rebuilt as well.
    new_item.NDecimal = 3;
    s = r.GetAttribute("NDecimal");
    if (s != null) {
      new_item.NDecimal = Byte.Parse(s);
    }
    new_item.Readonly = false;
    s = r.GetAttribute("Readonly");
    if (s != null) {
      new_item.Readonly = Boolean.Parse(s);
    }
    new_item.IsFloatingpoint = false;
    s = r.GetAttribute("IsFloatingpoint");
    if (s != null) {
      new_item.IsFloatingpoint = Boolean.Parse(s);
    }
    new_item.RowIdx = -1;
    s = r.GetAttribute("RowIdx");
    if (s != null) {
      new_item.RowIdx = Int32.Parse(s);
    }
    return new_item;
  }

  static StringBuilder FormatBuilder = new StringBuilder();
  public string PrintValue(object value) { return this.PrintValue(value, false); }
  /// <summary>
  /// With max_res false, floating-point Fraction values use NDecimal decimals; fixed-point Fraction
  /// values are sign-extended by ConvertToInt64 and scaled by IntToQ before formatting. Modes not
  /// listed yield an empty string.
  /// </summary>
  public string PrintValue(object value, bool max_res) {
    FormatBuilder.Length = 0;
    int data_size = this.NReg * 2;
    switch (this.DisplayMode) {
    case ValueDisplayMode.Fraction:
      if (this.IsFloatingpoint) {
        FormatBuilder.AppendFormat(StrUtils.UsNF, this.decimal_format_str, value);
        // Long fixed-decimal text falls back to the general format: 123456789.5 with F3 is
        // "123456789.500", 13 characters, so it prints as "123456789.5".
        if (FormatBuilder.Length > 12 | max_res) {
          FormatBuilder.Length = 0;
          FormatBuilder.AppendFormat(StrUtils.UsNF, "{0:g}", value);
        }
      } else {
        double value2 = Binutils.IntToQ(this.ConvertToInt64(value), this.QFactor, this.Endscale);
        FormatBuilder.AppendFormat(StrUtils.UsNF, this.decimal_format_str, value2);
      }
      break;
    case ValueDisplayMode.Integral:
      FormatBuilder.AppendFormat("{0}", this.ConvertToInt64(value));
      break;
    case ValueDisplayMode.Unsigned:
      {
        ulong uvalue = this.ConvertToUInt64(value);
        switch (data_size) {
        // Masks the value to the register width, so a 2-byte value keeps only its low 16 bits
        // whatever the boxed type held.
        case 2: uvalue &= 0xffff; break;
        case 4: uvalue &= 0xffffffff; break;
        }
        FormatBuilder.AppendFormat("{0}", uvalue);
      }
      break;
    case ValueDisplayMode.Hexadecim:
    case ValueDisplayMode.Symbolic: {
        ulong uvalue = this.ConvertToUInt64(value);
        switch (data_size) {
        case 2: uvalue &= 0xffff; break;
        case 4: uvalue &= 0xffffffff; break;
        }
        // The digit count follows the masked value's size, not the register width: 0x1234 prints
        // as "0x1234" and 0x12345 as "0x00012345".
        if (uvalue <= 0xffff) {
          FormatBuilder.AppendFormat("0x{0:X4}", uvalue);
        } else if (uvalue <= 0xffffffff) {
          FormatBuilder.AppendFormat("0x{0:X8}", uvalue);
        } else {
          FormatBuilder.AppendFormat("0x{0:X16}", uvalue);
        }
      }
      break;
    default: break;
    }
    return FormatBuilder.ToString();
  }
  /// <summary>
  /// Returns a boxed value whose type matches the register width, such as Int16 for NReg 1 or
  /// UInt32 for NReg 2. Sizes that no case handles end in an exception.
  /// </summary>
  public object ParseValue(string value, bool apply_fract) {
    int data_size = this.NReg * 2;
    switch (this.DisplayMode) {
    case ValueDisplayMode.Fraction:
      if (this.IsFloatingpoint && data_size == 4) {
        return (float)StrUtils.ParseDouble(value); // Float-variables have a special format, do not apply fraction scaling
      } else if (this.IsFloatingpoint && data_size == 8) {
        return StrUtils.ParseDouble(value);
      } else {
        double value2 = StrUtils.ParseDouble(value);
        long int_value;
        if (apply_fract) {
          int_value = Binutils.QToInt(value2, this.QFactor, this.Endscale);
        } else {
          // Without fraction scaling the cast truncates toward zero, so "2.7" gives 2 and "-2.7"
          // gives -2.
          int_value = (long)value2;
        }
        switch (data_size) {
        // In an unchecked context these narrowing casts wrap instead of failing, e.g. 40000 as
        // Int16 becomes -25536.
        case 2: return (Int16)int_value;
        case 4: return (Int32)int_value;
        case 8: return int_value;
        default: throw new Exception(String.Format("Unknown byte size {0}", data_size));
        }
      }
    case ValueDisplayMode.Integral: {
        switch (data_size) {
        case 2: return Int16.Parse(value);
        case 4: return Int32.Parse(value);
        case 8: return Int64.Parse(value);
        }
        break;
      }
    case ValueDisplayMode.Unsigned:
    case ValueDisplayMode.Hexadecim:
    case ValueDisplayMode.Symbolic: {
        // A "0x" prefix in either case selects hex parsing ("0x1F" gives 31); otherwise the text
        // is parsed as a plain number.
        string value2 = value.ToUpper();
        bool is_hex = false;
        if (value2.StartsWith("0X")) {
          value2 = value2.Substring(2);
          is_hex=true;
        }
        NumberStyles number_style = NumberStyles.Number;
        if (is_hex) { number_style = NumberStyles.HexNumber; }
        switch (data_size) {
        case 2: return UInt16.Parse(value2, number_style);
        case 4: return UInt32.Parse(value2, number_style);
        case 8: return UInt64.Parse(value2, number_style);
        }
        break;
      }
    }
    throw new Exception(String.Format("Unable to parse value '{0}' as {1} with field '{2}'",
      value, this.DisplayMode, this.VarName(true)));
  }
  /// <summary>
  /// Turns a raw boxed register value into a double. Fixed-point sizes unbox to one exact type, so
  /// the boxed value must be that signed type or its unsigned twin, which is reinterpreted as
  /// signed first; other types throw InvalidCastException.
  /// </summary>
  public double ConvertToDouble(object value) {
    int data_size = this.NReg * 2;
    switch (this.DisplayMode) {
    case ValueDisplayMode.Fraction:
      if (this.IsFloatingpoint && data_size == 4) {
        if (value is double) {
          return (double)value;
        } else {
          return Convert.ToDouble(value);
        }
      } else if (this.IsFloatingpoint && data_size == 8) {
        return (double)value;
      } else {
      double result = 0;
      switch (data_size) {
      case 1: if (value is byte) { value = Binutils.S8FromU8((byte)value); }
        result = Binutils.IntToQ((sbyte)value, this.QFactor, this.Endscale); break;
      case 2: if (value is ushort) { value = Binutils.S16FromU16((ushort)value); }
        result = Binutils.IntToQ((Int16)value, this.QFactor, this.Endscale);  break;
      case 4: if (value is uint)   { value = Binutils.S32FromU32((uint)value); }
        result = Binutils.IntToQ((Int32)value, this.QFactor, this.Endscale); break;
      case 8: if (value is ulong)  { value = Binutils.S64FromU64((ulong)value); }
        result = Binutils.IntToQ((long)value, this.QFactor, this.Endscale); break;
      }
      return result;
      }
    // Convert to the width's type throws OverflowException when the value does not fit, e.g. 70000
    // at 2 bytes.
    case ValueDisplayMode.Integral:
      switch (data_size) {
      case 1: return Convert.ToSByte(value);
      case 2: return Convert.ToInt16(value);
      case 4: return Convert.ToInt32(value);
      case 8: return Convert.ToInt64(value);
      }
      break;
    case ValueDisplayMode.Unsigned:
    case ValueDisplayMode.Hexadecim:
    case ValueDisplayMode.Symbolic:
      switch (data_size) {
      case 1: return Convert.ToByte(value);
      case 2: return Convert.ToUInt16(value);
      case 4: return Convert.ToUInt32(value);
      case 8: return Convert.ToUInt64(value);
      }
      break;
    default: break;
    }
    // Reached when the data size matches no case in the chosen mode.
    throw new FormatException(String.Format("Unknown bytesize {0}", data_size));
  }
  /// <summary>
  /// Inverse of ConvertToDouble. Fixed-point values come back as unsigned raw bits masked to the
  /// width, while Integral floors first, so -1.5 becomes -2.
  /// </summary>
  public object ConvertFromDouble(double value) {
    int data_size = this.NReg * 2;
    switch (this.DisplayMode) {
    case ValueDisplayMode.Fraction:
      if (this.IsFloatingpoint && data_size == 4) {
        return (float)value;
      } else if (this.IsFloatingpoint && data_size == 8) {
        return (double)value;
      } else {
      long iv = Binutils.QToInt(value, this.QFactor, this.Endscale);
      switch (data_size) {
      // The mask keeps only the register's bits: at 2 bytes a QToInt result of -1 returns 0xFFFF.
      case 1: return (byte)(iv&0xff);
      case 2: return (ushort)(iv&0xffff);
      case 4: return (uint)(iv&0xffffffff);
      case 8: return (ulong)iv;
      }
      break;
      }
    case ValueDisplayMode.Integral: {
        long iv = (long)Math.Floor(value);
        switch (data_size) {
        case 1: return (sbyte)iv;
        case 2: return (Int16)iv;
        case 4: return (Int32)iv;
        case 8: return (Int64)iv;
        }
        break;
      }
    case ValueDisplayMode.Unsigned:
    case ValueDisplayMode.Hexadecim:
    case ValueDisplayMode.Symbolic: {
        // Floors first, so 3.9 becomes 3, then narrows to the signed width before the Binutils
        // call produces the unsigned type.
        long iv = (long)Math.Floor(value);
        switch (data_size) {
        case 1: return Binutils.U8FromS8((sbyte)iv);
        case 2: return Binutils.U16FromS16((Int16)iv);
        case 4: return Binutils.U32FromS32((Int32)iv);
        case 8: return Binutils.U64FromS64((Int64)iv);
        }
        break;
      }
    default: break;
    }
    throw new FormatException(String.Format("Unknown bytesize {0}", data_size));
  }
  /// <summary>
  /// Signed types go through the Binutils helpers, unsigned types widen directly, float and double
  /// become their bit patterns, and any other type, including null, yields 0.
  /// </summary>
  ulong ConvertToUInt64(object value) {
    /* Converts the object to UInt64 by the simple way */
    ulong uvalue = 0;
    if (value is sbyte) { uvalue = Binutils.U8FromS8((sbyte)value); }
    else if (value is Int16) { uvalue = Binutils.U16FromS16((Int16)value); }
    else if (value is Int32) { uvalue = Binutils.U32FromS32((Int32)value); }
    else if (value is Int64) { uvalue = Binutils.U64FromS64((Int64)value); }
    else if (value is byte) { uvalue = (byte)value; }
    else if (value is UInt16) { uvalue = (UInt16)value; }
    else if (value is UInt32) { uvalue = (UInt32)value; }
    else if (value is UInt64) { uvalue = (UInt64)value; }
    else if (value is float) { uvalue = Binutils.FloatToU32((float)value); }
    else if (value is double) { uvalue = Binutils.DoubleToU64((double)value); }
    return uvalue;
  }
  /// <summary>
  /// Sign-extends from the register width: at 2 bytes 0xFFFE has bit 15 set, so the upper bits are
  /// filled and the result is -2. 8-byte values need no extension, and float and double bit
  /// patterns are returned without it.
  /// </summary>
  long ConvertToInt64(object value) {
    /* Converts the object to UInt64 with respect of bytesize and than to Int64 */
    uint data_size = (uint)this.NReg * 2;
    ulong uvalue = this.ConvertToUInt64(value);
    if (value is float || value is double) { return (Int64)uvalue; }
    switch (data_size) {
    case 1: if ((uvalue & 0x0000_0000_0000_0080) != 0) { uvalue |= 0xffff_ffff_ffff_ff00; }
      break;
    case 2: if ((uvalue & 0x0000_0000_0000_8000) != 0) { uvalue |= 0xffff_ffff_ffff_0000; }
      break;
    case 4: if ((uvalue & 0x0000_0000_8000_0000) != 0) { uvalue |= 0xffff_ffff_0000_0000; }
      break;
    }
    return (Int64)uvalue;
  }
}
