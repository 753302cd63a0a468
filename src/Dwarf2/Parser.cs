/*
 * Turns the raw DWARF section bytes into linked entry trees. A format-specific subclass fills
 * DebugInfo, DebugAbbrev, DebugStr and DebugTypes, supplies Arch, and then calls BuildParser.
 * BuildParser walks each unit header, ParseAbbrevs decodes that unit's abbreviation table, and
 * ParseEntries rebuilds the parent and child tree from the flat entry stream. ReadAttribute
 * decodes each value and turns unit-relative references into section offsets. Entries and
 * TypeUnits are the lookup tables that GetRef later uses to follow a reference to its entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dwarf2
{
    /// <summary>
    /// Debugging information entry: a tag, its attributes and the entries nested in it.
    /// </summary>
    internal class DebugEntry
    {
        /// <summary>
        /// Offset of the entry in its section.
        /// </summary>
        public ulong Key;
        public DW_TAG Tag;
        /// <summary>
        /// Holds one value per attribute; if an entry repeats an attribute, the last one read is
        /// kept.
        /// </summary>
        public Dictionary<DW_ATTRIB, DebugAttribute> Attribs = new Dictionary<DW_ATTRIB, DebugAttribute>();
        /// <summary>
        /// Null for a unit's root entry.
        /// </summary>
        public DebugEntry Parent;
        public List<DebugEntry> Childs = new List<DebugEntry>();
        /// <summary>
        /// Entries of the section the references of this entry point into.
        /// </summary>
        public Dictionary<ulong, DebugEntry> Scope;

        /// <summary>
        /// Gives the name only when it was decoded as a string, inline or through a resolvable
        /// strp; otherwise it is null.
        /// </summary>
        public string Name
        {
            get
            {
                DebugAttribute a;
                return Attribs.TryGetValue(DW_ATTRIB.name, out a) ? a.SData : null;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Produces one line: the hex offset, the tag and each attribute's own text.
            sb.AppendFormat("0x{0:x} {1}: ", Key, Tag);
            foreach (DebugAttribute a in Attribs.Values)
                sb.Append(a.ToString());
            sb.Append("\r\n");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Reads the DWARF sections of a symbol file (32-bit DWARF, versions 2 to 5) into entry
    /// trees; the file format parsers give it the section bytes and the target architecture.
    /// </summary>
    internal abstract class Parser
    {
        public abstract IMachineArch Arch { get; }
        /// <summary>
        /// Only switches on the summary log line at the end of BuildParser.
        /// </summary>
        public bool Debug;
        public byte[] DebugInfo;
        public byte[] DebugAbbrev;
        public byte[] DebugStr;
        public byte[] DebugTypes;

        /// <summary>
        /// All .debug_info entries by offset.
        /// </summary>
        public Dictionary<ulong, DebugEntry> Entries = new Dictionary<ulong, DebugEntry>();
        /// <summary>
        /// Root entry of each compilation unit that is not excluded.
        /// </summary>
        public List<DebugEntry> Units = new List<DebugEntry>();
        public Dictionary<ulong, TypeUnit> TypeUnits = new Dictionary<ulong, TypeUnit>();

        public abstract void FetchSymbolValues(ISymbolTable sym_tab);

        /// <summary>
        /// Parses every unit of .debug_info (and .debug_types when present); a unit whose name,
        /// or file name, is in cu_exclusion stays out of Units.
        /// </summary>
        protected void BuildParser(string[] cu_exclusion)
        {
            // The byte order of every multi-byte field comes from the target architecture.
            bool be = Arch.BigEndian;
            uint offs = 0;
            // 11 bytes is the shortest version 2 to 4 header: a 4-byte length, a 2-byte version, a
            // 4-byte abbreviation offset and a 1-byte address size.
            while (offs + 11 <= DebugInfo.Length)
            {
                uint unit_ofs = offs;
                uint len = Binutils.GetU32(DebugInfo, offs, be);
                if (len == 0xFFFFFFFF)
                    throw new Exception("Unsupported 64bit DWARF");
                // The length excludes its own 4 bytes, so a unit at 0x100 with length 0x50 ends at
                // 0x154.
                uint end = unit_ofs + 4 + len;
                ushort version = Binutils.GetU16(DebugInfo, offs + 4, be);
                uint abbrev_ofs;
                byte addr_size;
                offs += 6;
                // Version 5 puts the unit type and the address size before the abbreviation
                // offset; earlier versions put the offset first.
                if (version >= 5)
                {
                    byte unit_type = DebugInfo[offs];
                    addr_size = DebugInfo[offs + 1];
                    abbrev_ofs = Binutils.GetU32(DebugInfo, offs + 2, be);
                    offs += 6;
                    // Type units carry a signature and a type offset, skeleton and split units
                    // an id.
                    if (unit_type == 2 || unit_type == 6)
                        offs += 12;
                    else if (unit_type == 4 || unit_type == 5)
                        offs += 8;
                }
                else
                {
                    abbrev_ofs = Binutils.GetU32(DebugInfo, offs, be);
                    addr_size = DebugInfo[offs + 4];
                    offs += 5;
                }

                // Each unit gets its own abbreviation table, and all of its entries go into the
                // shared Entries table.
                List<DebugEntry> roots = ParseEntries(DebugInfo, offs, end, unit_ofs, ParseAbbrevs(abbrev_ofs), addr_size, version, Entries, null);
                // An excluded unit's entries stay in Entries, so references into it still resolve;
                // only its root is left out of Units.
                foreach (DebugEntry root in roots)
                {
                    string name = root.Name;
                    if (name != null && cu_exclusion != null &&
                        (Array.IndexOf(cu_exclusion, name) >= 0 || Array.IndexOf(cu_exclusion, System.IO.Path.GetFileName(name)) >= 0))
                    {
                        LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, "DWARF2: excluded CU " + name);
                        continue;
                    }
                    Units.Add(root);
                }
                // The next unit starts at the computed end, not where entry parsing stopped, so
                // trailing bytes within a unit are skipped.
                offs = end;
            }

            offs = 0;
            // 23 bytes is the shortest .debug_types header: the 11 bytes plus an 8-byte signature
            // and a 4-byte type offset.
            while (DebugTypes != null && offs + 23 <= DebugTypes.Length)
            {
                TypeUnit tu = new TypeUnit(DebugTypes, offs, be);
                tu.Abbrevs = ParseAbbrevs(tu.AbbrevOfs);
                // Type-unit entries go into the unit's own tables rather than Entries, so their
                // unit-local references resolve within that unit.
                ParseEntries(DebugTypes, tu.DataOfs, tu.DataOfs + tu.DataLen, tu.BaseOfs, tu.Abbrevs, tu.AddrSize, tu.Version, tu.Entries, tu.ListEntries);
                // A later unit with the same signature replaces an earlier one.
                TypeUnits[tu.Signature] = tu;
                offs = tu.DataOfs + tu.DataLen;
            }

            if (Debug)
                LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, string.Format("DWARF2: {0} entries, {1} units, {2} type units", Entries.Count, Units.Count, TypeUnits.Count));
        }

        /// <summary>
        /// The abbreviation table at offs: code, tag, children flag, then (attribute, form)
        /// pairs up to (0, 0); a code 0 ends the table.
        /// </summary>
        Dictionary<uint, DebugAbbrevDecl> ParseAbbrevs(uint offs)
        {
            Dictionary<uint, DebugAbbrevDecl> ret = new Dictionary<uint, DebugAbbrevDecl>();
            while (offs < DebugAbbrev.Length)
            {
                uint code, tag;
                offs = Leb.DecodeULeb128(DebugAbbrev, offs, out code);
                // A zero code ends this table, so the bytes after it are never read here.
                if (code == 0)
                    break;
                offs = Leb.DecodeULeb128(DebugAbbrev, offs, out tag);
                // The children flag is a single byte, not a LEB128.
                DebugAbbrevDecl decl = new DebugAbbrevDecl() { Tag = (DW_TAG)tag, Child = DebugAbbrev[offs++] != 0 };
                while (true)
                {
                    uint at, form;
                    long impl = 0;
                    offs = Leb.DecodeULeb128(DebugAbbrev, offs, out at);
                    offs = Leb.DecodeULeb128(DebugAbbrev, offs, out form);
                    if (at == 0 && form == 0)
                        break;
                    // Only implicit_const carries an extra signed value in the declaration;
                    // ReadAttribute returns it without reading any entry bytes.
                    if ((DW_FORM)form == DW_FORM.implicit_const)
                        offs = Leb.DecodeSLeb128(DebugAbbrev, offs, out impl);
                    decl.Attribs.Add(new DebugAbbrevDecl.Entry((DW_ATTRIB)at, (DW_FORM)form, (int)impl));
                }
                // A repeated code replaces the earlier declaration.
                ret[code] = decl;
            }
            return ret;
        }

        /// <summary>
        /// Reads the entries of one unit into entries (and list when given); an entry with
        /// children is the parent of those that follow up to a null entry.
        /// </summary>
        List<DebugEntry> ParseEntries(byte[] data, uint offs, uint end, uint unit_ofs, Dictionary<uint, DebugAbbrevDecl> abbrevs,
            byte addr_size, ushort version, Dictionary<ulong, DebugEntry> entries, List<DebugEntry> list)
        {
            List<DebugEntry> roots = new List<DebugEntry>();
            DebugEntry parent = null;
            while (offs < end)
            {
                // The key is the entry's offset within data, the same numbering that references
                // use once made absolute.
                ulong key = offs;
                uint code;
                offs = Leb.DecodeULeb128(data, offs, out code);
                // A null entry closes the current parent's list of children; at top level it is
                // simply skipped.
                if (code == 0)
                {
                    if (parent != null)
                        parent = parent.Parent;
                    continue;
                }
                DebugAbbrevDecl decl;
                // An unknown code leaves the entry's size unknown, so parsing stops with an
                // exception.
                if (!abbrevs.TryGetValue(code, out decl))
                    throw new Exception(string.Format("DWARF2: unknown abbreviation {0} at 0x{1:x}", code, key));

                // Scope is the table this entry is stored in, which lets GetRef resolve its
                // unit-local references in the same section.
                DebugEntry e = new DebugEntry() { Key = key, Tag = decl.Tag, Parent = parent, Scope = entries };
                foreach (DebugAbbrevDecl.Entry a in decl.Attribs)
                {
                    DebugAttribute da = new DebugAttribute() { Attrib = a.Attr, Format = a.Form, ImplicitConst = a.ImplicitConst };
                    offs = ReadAttribute(data, offs, da, unit_ofs, addr_size, version);
                    e.Attribs[a.Attr] = da;
                }
                entries[key] = e;
                if (list != null)
                    list.Add(e);
                if (parent == null)
                    roots.Add(e);
                else
                    parent.Childs.Add(e);
                // The entries that follow one with children become its children, up to the
                // matching null entry.
                if (decl.Child)
                    parent = e;
            }
            return roots;
        }

        /// <summary>
        /// Reads one attribute value at offs; references within the unit are made absolute.
        /// </summary>
        /// <returns>The offset past the value.</returns>
        uint ReadAttribute(byte[] data, uint offs, DebugAttribute da, uint unit_ofs, byte addr_size, ushort version)
        {
            bool be = Arch.BigEndian;
            uint len = 0;
            // Fixed-size forms return at once or jump to reference; block forms only set len and
            // break to the copy below the switch.
            switch (da.Format)
            {
                case DW_FORM.addr:
                    da.Data = ReadUnsigned(data, offs, addr_size);
                    return offs + addr_size;
                case DW_FORM.ref_addr:
                    // DWARF 2 writes it with the address size, later versions with the offset size.
                    uint size = (version <= 2) ? addr_size : 4u;
                    da.Data = ReadUnsigned(data, offs, size);
                    return offs + size;
                case DW_FORM.block1:
                    len = data[offs];
                    offs += 1;
                    break;
                case DW_FORM.block2:
                    len = Binutils.GetU16(data, offs, be);
                    offs += 2;
                    break;
                case DW_FORM.block4:
                    len = Binutils.GetU32(data, offs, be);
                    offs += 4;
                    break;
                case DW_FORM.block:
                case DW_FORM.exprloc:
                    offs = Leb.DecodeULeb128(data, offs, out len);
                    break;
                // data16 is a fixed 16 bytes, kept in BData like a block.
                case DW_FORM.data16:
                    len = 16;
                    break;
                case DW_FORM.data1:
                case DW_FORM.ref1:
                case DW_FORM.flag:
                case DW_FORM.strx1:
                case DW_FORM.addrx1:
                    da.Data = data[offs];
                    offs += 1;
                    goto reference;
                case DW_FORM.data2:
                case DW_FORM.ref2:
                case DW_FORM.strx2:
                case DW_FORM.addrx2:
                    da.Data = Binutils.GetU16(data, offs, be);
                    offs += 2;
                    goto reference;
                case DW_FORM.strx3:
                case DW_FORM.addrx3:
                    da.Data = ReadUnsigned(data, offs, 3);
                    return offs + 3;
                case DW_FORM.data4:
                case DW_FORM.ref4:
                case DW_FORM.sec_offset:
                case DW_FORM.strx4:
                case DW_FORM.addrx4:
                case DW_FORM.ref_sup4:
                case DW_FORM.line_strp:
                case DW_FORM.strp_sup:
                    da.Data = Binutils.GetU32(data, offs, be);
                    offs += 4;
                    goto reference;
                case DW_FORM.data8:
                case DW_FORM.ref8:
                case DW_FORM.ref_sig8:
                case DW_FORM.ref_sup8:
                    da.Data = Binutils.GetU64(data, offs, be);
                    offs += 8;
                    goto reference;
                case DW_FORM.strp:
                    da.Data = Binutils.GetU32(data, offs, be);
                    // A strp outside .debug_str, or with no such section, leaves SData null but
                    // keeps the offset in Data.
                    if (DebugStr != null && da.Data < (ulong)DebugStr.Length)
                        da.SData = StrUtils.GetString(DebugStr, (uint)da.Data);
                    return offs + 4;
                case DW_FORM.string_:
                    da.SData = StrUtils.GetString(data, offs);
                    // Advances past the string and its null terminator.
                    return offs + (uint)da.SData.Length + 1;
                case DW_FORM.sdata:
                    long sv;
                    offs = Leb.DecodeSLeb128(data, offs, out sv);
                    // A negative value is kept as its two's complement bit pattern.
                    da.Data = (ulong)sv;
                    return offs;
                case DW_FORM.udata:
                case DW_FORM.ref_udata:
                case DW_FORM.strx:
                case DW_FORM.addrx:
                case DW_FORM.loclistx:
                case DW_FORM.rnglistx:
                    ulong uv;
                    offs = Leb.DecodeULeb128(data, offs, out uv);
                    da.Data = uv;
                    goto reference;
                case DW_FORM.flag_present:
                    // The form has no bytes, so offs does not move.
                    da.Data = 1;
                    return offs;
                case DW_FORM.implicit_const:
                    da.Data = (ulong)(long)da.ImplicitConst;
                    return offs;
                case DW_FORM.indirect:
                    uint form;
                    offs = Leb.DecodeULeb128(data, offs, out form);
                    da.Format = (DW_FORM)form;
                    // The inline form code replaces Format and the value is read again with it;
                    // the recursion also handles a chain of indirect forms.
                    return ReadAttribute(data, offs, da, unit_ofs, addr_size, version);
                default:
                    throw new Exception(string.Format("DWARF2: unknown form 0x{0:x} at 0x{1:x}", (uint)da.Format, offs));
            }
            // Block forms: len bytes follow.
            da.BData = new byte[len];
            Array.Copy(data, offs, da.BData, 0, len);
            return offs + len;

        // Unit-relative references get the unit's start added: ref4 0x2A in the unit at 0x100
        // becomes 0x12A, the Key of the target entry. ref_addr, ref_sig8 and the data forms keep
        // the value as read.
        reference:
            if (da.Format == DW_FORM.ref1 || da.Format == DW_FORM.ref2 || da.Format == DW_FORM.ref4 ||
                da.Format == DW_FORM.ref8 || da.Format == DW_FORM.ref_udata)
                da.Data += unit_ofs;
            return offs;
        }

        /// <summary>
        /// Reads size bytes in the architecture's byte order: 12 34 56 give 0x123456 big-endian and
        /// 0x563412 little-endian.
        /// </summary>
        ulong ReadUnsigned(byte[] data, uint offs, uint size)
        {
            ulong ret = 0;
            for (uint i = 0; i < size; i++)
            {
                int shift = (int)(Arch.BigEndian ? (size - 1 - i) : i) * 8;
                ret |= (ulong)data[offs + i] << shift;
            }
            return ret;
        }

        /// <summary>
        /// The entry an attribute of e refers to, or null when e has no such attribute or the
        /// target is unknown.
        /// </summary>
        public DebugEntry GetRef(DebugEntry e, DW_ATTRIB at)
        {
            DebugAttribute a;
            if (e == null || !e.Attribs.TryGetValue(at, out a))
                return null;
            DebugEntry ret;
            // A ref_sig8 holds a type signature. The result is the type entry at TypeOfs inside
            // that type unit, found under its absolute key BaseOfs + TypeOfs.
            if (a.Format == DW_FORM.ref_sig8)
            {
                TypeUnit tu;
                if (TypeUnits.TryGetValue(a.Data, out tu) && tu.Entries.TryGetValue(tu.BaseOfs + tu.TypeOfs, out ret))
                    return ret;
                return null;
            }
            // ref_addr offsets span all of .debug_info; other references use the table of the
            // section that e came from.
            Dictionary<ulong, DebugEntry> scope = (a.Format == DW_FORM.ref_addr) ? Entries : e.Scope;
            return scope.TryGetValue(a.Data, out ret) ? ret : null;
        }
    }
}
