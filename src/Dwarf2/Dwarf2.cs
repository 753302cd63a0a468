/*
 * Holds the data shapes used while decoding DWARF debug sections: a type unit header read from
 * big- or little-endian bytes, abbreviation declarations listing attribute and form pairs, and
 * decoded attribute values. A type unit keeps its abbreviations and entries in dictionaries, plus
 * an entry list, and its ToString dumps the header, then the abbreviations, then the entries. An
 * attribute value keeps a number, a byte block and a string side by side, and its Format decides
 * which one is printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dwarf2
{
    internal class TypeUnit
    {
        public uint DataLen;
        public UInt16 Version;
        public uint AbbrevOfs;
        public byte AddrSize;
        public UInt64 Signature;
        /// <summary>
        /// Base offset of this structure in debug_types section
        /// </summary>
        public uint BaseOfs;
        /// <summary>
        /// Absolute offset of the data that follows the unit header
        /// </summary>
        public uint DataOfs;
        /// <summary>
        /// Offset in types section where type description begins
        /// </summary>
        public uint TypeOfs;
        public Dictionary<uint, DebugAbbrevDecl> Abbrevs = new Dictionary<uint, DebugAbbrevDecl>();
        public Dictionary<ulong, DebugEntry> Entries = new Dictionary<ulong, DebugEntry>();
        public List<DebugEntry> ListEntries = new List<DebugEntry>();

        /// <summary>
        /// Reads the header fields in stream order from offs, advancing by each field's size:
        /// 4-byte length, 2-byte version, 4-byte abbrev offset, 1-byte address size, 8-byte
        /// signature and 4-byte type offset, 23 bytes in all.
        /// </summary>
        public TypeUnit(byte[] data, uint offs, bool bigendian)
        {
            BaseOfs = offs;
            var len = Binutils.GetU32(data, offs, bigendian);
            offs += 4;
            // A length of 0xFFFFFFFF is the DWARF escape for the 64-bit format, whose wider header
            // is not decoded here, so parsing stops with an exception.
            if (len == 0xFFFFFFFF)
            {
                throw new Exception("Unsupported DWARFv4 64bit");
            }

            Version = Binutils.GetU16(data, offs, bigendian);
            offs += 2;
            AbbrevOfs = Binutils.GetU32(data, offs, bigendian);
            offs += 4;
            AddrSize = data[offs];
            offs += 1;
            Signature = Binutils.GetU64(data, offs, bigendian);
            offs += 8;
            var type_ofs = Binutils.GetU32(data, offs, bigendian);
            offs += 4;

            // The length field does not count its own 4 bytes, so adding 4 and subtracting the 23
            // header bytes leaves the payload size: a length of 0x40 gives 64 + 4 - 23 = 45 bytes.
            DataLen = len + 4 - 4 - 2 - 4 - 1 - 8 - 4;
            // DataOfs points just past the 23-byte header, so a unit at BaseOfs 0x100 has its data
            // at 0x117.
            DataOfs = BaseOfs + 4 + 2 + 4 + 1 + 8 + 4;
            // TypeOfs is kept exactly as read and is not added to BaseOfs.
            TypeOfs = type_ofs;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("TypeUnit @ 0x{0:x}: {1} bytes, Dwarf V{2}, Abbrev@0x{3:x}, sizeof(void*)={4}, signature=0x{5:x16}, TypeOfs@0x{6:x}\r\n",
                BaseOfs,
                DataLen,
                Version,
                AbbrevOfs,
                AddrSize,
                Signature,
                TypeOfs
                );
            // Each abbreviation is printed with its key in hex, followed by the declaration's own
            // text.
            foreach (var a in Abbrevs)
            {
                sb.AppendFormat(" {0:x}-{1}", a.Key, a.Value.ToString());
            }

            foreach (var e in Entries.Values)
            {
                sb.AppendFormat(" {0}", e.ToString());
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Debug_abbrev is a variable length structure that stores description of how info text sections
    /// are stored
    /// </summary>
    internal class DebugAbbrevDecl
    {
        public DW_TAG Tag;
        /// <summary>
        /// Set when entries using this declaration have children; ToString marks such declarations
        /// with (ch).
        /// </summary>
        public bool Child;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}: ", Tag);
            for (int i = 0; i < Attribs.Count; i++)
            {
                sb.AppendFormat("{0},{1} ", Attribs[i].Attr, Attribs[i].Form);
            }

            if (Child)
            {
                sb.Append(" (ch)");
            }

            sb.Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Class used to decode DWARF version 5 debug_abbrev section
        /// each [Entry] is one attribute class
        /// </summary>
        public class Entry
        {
            public DW_ATTRIB Attr;
            public DW_FORM Form;
            /// <summary>
            /// Holds the constant given for the implicit_const form; for other forms it keeps
            /// whatever the caller passed.
            /// </summary>
            public int ImplicitConst;

            public Entry(DW_ATTRIB at, DW_FORM fmt, int impl_const)
            {
                Attr = at;
                Form = fmt;
                ImplicitConst = impl_const;
            }
        }

        /// <summary>
        /// List of attributes for this entry
        /// </summary>
        public List<Entry> Attribs = new List<Entry>();
    }

    /// <summary>
    /// Class to encapsulate debug info fields of all possible
    /// types as described on DWARF standard
    /// </summary>
    internal class DebugAttribute
    {
        public DW_FORM Format;
        public DW_ATTRIB Attrib;
        /// <summary>
        /// Data holds numeric and reference forms, BData holds block and exprloc bytes, and SData
        /// holds inline or strp strings.
        /// </summary>
        public ulong Data;
        public byte[] BData;
        public string SData;
        /// <summary>
        /// Implicit constant is provided by some entry types as they
        /// are already explicitely declared inside [.debug_info]
        /// </summary>
        public int ImplicitConst;

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The hex width follows the form's byte size, so data2 with value 0x1f prints as
            // 0x001f; forms without a case add nothing and yield an empty string.
            switch(Format)
            {
                case DW_FORM.addr:
                case DW_FORM.ref_addr:
                    sb.AppendFormat("{0}=0x{1:x8}, ", Attrib, Data);
                    break;
                case DW_FORM.block:
                case DW_FORM.block1:
                case DW_FORM.block2:
                case DW_FORM.block4:
                case DW_FORM.exprloc:
                    sb.AppendFormat("{0}=", Attrib);
                    sb.Append("{");;
                    // Bytes are printed comma-separated inside braces, with no comma after the
                    // last one, so two bytes 1 and 2 print as {0x01,0x02}.
                    for(int i=0; i<BData.Length; i++)
                    {
                        sb.AppendFormat("0x{0:x2}", BData[i]);
                        if (i < BData.Length - 1)
                        {
                            sb.Append(",");
                        }
                    }
                    sb.Append("}, ");
                    break;
                case DW_FORM.data1:
                case DW_FORM.ref1:
                case DW_FORM.flag:
                    sb.AppendFormat("{0}=0x{1:x2}, ", Attrib, Data);
                    break;
                case DW_FORM.data2:
                case DW_FORM.ref2:
                    sb.AppendFormat("{0}=0x{1:x4}, ", Attrib, Data);
                    break;
                case DW_FORM.data4:
                case DW_FORM.ref4:
                case DW_FORM.sec_offset:
                    sb.AppendFormat("{0}=0x{1:x8}, ", Attrib, Data);
                    break;
                case DW_FORM.data8:
                case DW_FORM.ref8:
                // udata and ref_udata have no fixed size, so they are shown at full 64-bit width.
                case DW_FORM.udata:
                case DW_FORM.ref_udata:
                case DW_FORM.ref_sig8:
                    sb.AppendFormat("{0}=0x{1:x16}, ", Attrib, Data);
                    break;
                case DW_FORM.sdata:
                    // Only the low 32 bits of Data are passed to Binutils.S32FromU32 before
                    // printing.
                    sb.AppendFormat("{0}={1}, ", Attrib, Binutils.S32FromU32((uint)Data));
                    break;
                case DW_FORM.strp:
                    // strp shows both the string offset held in Data and the resolved text in
                    // SData.
                    sb.AppendFormat("{0}@0x{1:x4}={2}, ", Attrib, Data, SData);
                    break;
                case DW_FORM.string_:
                    sb.AppendFormat("{0}={1}, ", Attrib, SData);
                    break;
                // flag_present carries no value, so only the attribute name is printed.
                case DW_FORM.flag_present:
                    sb.AppendFormat("{0}, ", Attrib);
                    break;
            }
            return sb.ToString();
        }
    }
}
