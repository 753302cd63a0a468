/*
 * Collects every top-level variable with a fixed address from the parser's compilation units and
 * stores it under its name, with a TypeNode tree describing its C type. The constructor passes
 * each candidate to HandleVar, which resolves the declaration and calls BuildType. BuildType
 * recurses through the referenced type entries, using BaseType and IntType for scalars and
 * SetMemberPlace for struct members. After all symbols are added, the parser is handed the whole
 * table, and the public accessors pass the table to Utils.
 */
using System;
using System.Collections.Generic;

namespace Dwarf2
{
    /// <summary>
    /// Variables with a static address found in the DWARF2 compilation units, each with its
    /// type tree; values are then fetched from the symbol file. Sizes, member offsets and
    /// addresses are converted from bytes to allocation units as the DWARF1 table does.
    /// </summary>
    internal class SymbolTable : SortedDictionary<string, Symbol.Symbol>, ISymbolTable
    {
        /// <summary>
        /// Values of the DWARF base-type encoding attribute; BaseType returns null for any encoding
        /// not handled in its switch.
        /// </summary>
        private enum DW_ATE
        {
            address = 0x1,
            boolean = 0x2,
            complex_float = 0x3,
            float_ = 0x4,
            signed = 0x5,
            signed_char = 0x6,
            unsigned = 0x7,
            unsigned_char = 0x8,
        }

        /// <summary>
        /// GetRef on the parser follows reference attributes, and arch supplies the allocation
        /// unit, endianness and C type sizes used in every conversion.
        /// </summary>
        private Parser parser;
        private IMachineArch arch;

        /// <summary>
        /// With expand_ptrs a pointer to a struct or union gets the members it points to as
        /// children, one level deep.
        /// </summary>
        public SymbolTable(Parser p, bool expand_ptrs, bool debug)
        {
            // Both fields must be set before the loop, because HandleVar and BuildType read them.
            parser = p;
            arch = p.Arch;
            foreach (DebugEntry cu in p.Units)
            {
                // Only direct children of a unit are visited, so variables declared inside
                // functions or other scopes are not examined.
                foreach (DebugEntry de in cu.Childs)
                {
                    if (de.Tag == DW_TAG.variable)
                        HandleVar(de, cu, expand_ptrs);
                }
            }
            // Runs only once the table is complete, so the parser sees every symbol at once.
            p.FetchSymbolValues(this);
            if (debug)
                LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.INFO, Dump(false));
        }

        /// <summary>
        /// Adds a variable whose location is an address; name and type may stand on the
        /// declaration it completes. A second variable of the same name is left out.
        /// </summary>
        private void HandleVar(DebugEntry de, DebugEntry cu, bool expand_ptrs)
        {
            DebugAttribute loc;
            // Locations that are not a block starting with DW_OP_addr are skipped, such as
            // register or stack locations or a location without block data.
            if (!de.Attribs.TryGetValue(DW_ATTRIB.location, out loc) || loc.BData == null ||
                loc.BData.Length == 0 || loc.BData[0] != (byte)DW_OP.addr)
                return;

            DebugEntry decl = de;
            // A definition that carries no name takes its name and type from the entry it
            // completes, trying specification first and abstract_origin second.
            if (de.Name == null)
                decl = parser.GetRef(de, DW_ATTRIB.specification) ?? parser.GetRef(de, DW_ATTRIB.abstract_origin);
            if (decl == null || decl.Name == null)
                return;
            string name = decl.Name;

            // The type is taken from decl, not de, so a completing definition uses its
            // declaration's type.
            Symbol.TypeNode node = BuildType(parser.GetRef(decl, DW_ATTRIB.type), null, expand_ptrs);
            if (node == null)
            {
                LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.WARNING, "DWARF2: unhandled type for symbol " + name);
                return;
            }
            // The type is built before this check, so the symbol from the earliest unit in p.Units
            // is kept and later ones are only logged.
            if (ContainsKey(name))
            {
                LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.WARNING, string.Format("DWARF2: duplicate symbol {0} in {1}", name, cu.Name));
                return;
            }
            // The byte address is converted to allocation units. For example, 0x200 with 2-byte
            // units gives 0x100.
            uint addr = AtLocation.ParseGlobalVar(loc, arch.BigEndian);
            Symbol.Symbol s = new Symbol.Symbol(name, node, addr / arch.AllocationUnit, arch.AllocationUnit);
            s.IsBigEndian = arch.BigEndian;
            s.CompUnitName = cu.Name ?? "";
            Add(name, s);
        }

        private uint ByteSize(DebugEntry t)
        {
            DebugAttribute a;
            // A missing byte_size gives 0, and callers handle that themselves: pointers fall back
            // to SizeofPtr, base types clamp to 1, and structs keep 0.
            return t.Attribs.TryGetValue(DW_ATTRIB.byte_size, out a) ? (uint)a.Data : 0;
        }

        /// <summary>
        /// The type tree of type entry t; null for void or a type that cannot be read.
        /// </summary>
        private Symbol.TypeNode BuildType(DebugEntry t, Symbol.TypeNode parent, bool expand_ptrs)
        {
            if (t == null)
                return null;
            // A declaration in a compilation unit may stand for a type unit's type.
            t = parser.GetRef(t, DW_ATTRIB.signature) ?? t;
            byte au = arch.AllocationUnit;
            Symbol.TypeNode node;
            switch (t.Tag)
            {
                case DW_TAG.base_type:
                    return BaseType(t, parent);

                case DW_TAG.typedef:
                case DW_TAG.const_type:
                case DW_TAG.volatile_type:
                case DW_TAG.restrict_type:
                case DW_TAG.packed_type:
                case DW_TAG.shared_type:
                    // Typedefs and qualifiers add no node; the referenced type is built under the
                    // same parent, so the typedef name is not recorded.
                    return BuildType(parser.GetRef(t, DW_ATTRIB.type), parent, expand_ptrs);

                case DW_TAG.pointer_type:
                case DW_TAG.reference_type:
                case DW_TAG.rvalue_reference_type:
                    node = new Symbol.TypeNode(parent, Symbol.CTYPE.FT_POINTER, t.Key);
                    // byte_size is converted to units, so 4 bytes with 2-byte units gives Size 2.
                    node.Size = (ByteSize(t) != 0) ? ByteSize(t) / au : arch.SizeofPtr;
                    if (expand_ptrs)
                    {
                        // The target is built with expansion off, so only one level is added and a
                        // struct that points to its own type cannot recurse. Only the target's
                        // children are appended; its own node is discarded.
                        Symbol.TypeNode target = BuildType(parser.GetRef(t, DW_ATTRIB.type), node, false);
                        if (target != null && target.Childs != null)
                        {
                            foreach (Symbol.TypeNode c in target.Childs)
                                node.AppendChild(c);
                        }
                    }
                    return node;

                case DW_TAG.structure_type:
                case DW_TAG.class_type:
                case DW_TAG.union_type:
                    // class_type is read as a plain struct.
                    node = new Symbol.TypeNode(parent, (t.Tag == DW_TAG.union_type) ? Symbol.CTYPE.FT_UNION : Symbol.CTYPE.FT_STRUCT, t.Key);
                    node.Size = ByteSize(t) / au;
                    foreach (DebugEntry m in t.Childs)
                    {
                        if (m.Tag != DW_TAG.member)
                            continue;
                        // Members whose type builds to null, such as void or an unhandled tag, are
                        // dropped. Unnamed members get an empty name.
                        Symbol.TypeNode item = BuildType(parser.GetRef(m, DW_ATTRIB.type), node, expand_ptrs);
                        if (item == null)
                            continue;
                        item.Name = m.Name ?? "";
                        SetMemberPlace(m, item);
                        node.AppendChild(item);
                    }
                    return node;

                case DW_TAG.array_type:
                    // The array shares the element's node, parented to the same parent, with
                    // ArrayDim holding the total element count.
                    node = BuildType(parser.GetRef(t, DW_ATTRIB.type), parent, expand_ptrs);
                    if (node == null)
                        return null;
                    // Dimensions are flattened: int a[2][3] is read as 6 ints.
                    uint n = node.IsArray ? node.ArrayDim : 1u;
                    // Each subrange multiplies n. A count of 3 multiplies by 3, and upper_bound 9
                    // with no lower_bound multiplies by 10. A subrange with neither sets n to 0,
                    // and later subranges cannot raise it again.
                    foreach (DebugEntry sub in t.Childs)
                    {
                        if (sub.Tag != DW_TAG.subrange_type)
                            continue;
                        DebugAttribute a;
                        if (sub.Attribs.TryGetValue(DW_ATTRIB.count, out a))
                            n *= (uint)a.Data;
                        else if (sub.Attribs.TryGetValue(DW_ATTRIB.upper_bound, out a))
                        {
                            DebugAttribute lower;
                            ulong low = sub.Attribs.TryGetValue(DW_ATTRIB.lower_bound, out lower) ? lower.Data : 0;
                            n *= (uint)(a.Data - low + 1);
                        }
                        else
                            n = 0;
                    }
                    // The cast to ushort keeps only the low 16 bits of counts above 65535.
                    node.ArrayDim = (ushort)n;
                    return node;

                case DW_TAG.enumeration_type:
                    // An enumeration has no type name here, so IntType picks its type by size
                    // alone, always unsigned.
                    uint size = ByteSize(t) / au;
                    node = new Symbol.TypeNode(parent, IntType(size, null, false), t.Key);
                    node.Size = size;
                    node.EnumValues = new Dictionary<uint, string>();
                    foreach (DebugEntry en in t.Childs)
                    {
                        DebugAttribute v;
                        // If two enumerators share a value, the later one overwrites the earlier
                        // name.
                        if (en.Tag == DW_TAG.enumerator && en.Attribs.TryGetValue(DW_ATTRIB.const_value, out v))
                            node.EnumValues[(uint)v.Data] = en.Name;
                    }
                    return node;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Member offset from DW_AT_data_member_location, bit field from DW_AT_bit_size and
        /// DW_AT_bit_offset (bits from the top of the storage unit), or from
        /// DW_AT_data_bit_offset (bits from the start of the struct).
        /// </summary>
        private void SetMemberPlace(DebugEntry m, Symbol.TypeNode item)
        {
            byte au = arch.AllocationUnit;
            DebugAttribute a;
            if (m.Attribs.TryGetValue(DW_ATTRIB.data_member_location, out a))
                item.Offset = AtLocation.ParseMember(a, arch.BigEndian) / au;
            if (!m.Attribs.TryGetValue(DW_ATTRIB.bit_size, out a))
                return;
            item.BitSize = (byte)a.Data;
            // DW_AT_bit_offset is stored unchanged.
            if (m.Attribs.TryGetValue(DW_ATTRIB.bit_offset, out a))
                item.BitOffset = (byte)a.Data;
            else if (m.Attribs.TryGetValue(DW_ATTRIB.data_bit_offset, out a) && item.Size != 0)
            {
                // For a 4-byte int with 1-byte units, storage is 32 bits. A data_bit_offset of 40
                // then gives Offset 4 and low 8. With BitSize 3, a little-endian target gets
                // BitOffset 32-8-3=21 and a big-endian target gets 8. This Offset replaces any
                // value read from data_member_location.
                ulong storage = (ulong)item.Size * au * 8;
                item.Offset = (uint)(a.Data / storage) * item.Size;
                ulong low = a.Data % storage;
                item.BitOffset = (byte)(arch.BigEndian ? low : storage - low - item.BitSize);
            }
        }

        private Symbol.TypeNode BaseType(DebugEntry t, Symbol.TypeNode parent)
        {
            uint bytes = ByteSize(t);
            // Sizes below one unit are raised to 1, so a 1-byte type on a 2-byte-unit target has
            // Size 1.
            uint size = Math.Max(bytes / arch.AllocationUnit, 1);
            DW_ATE enc = (DW_ATE)t.Attribs[DW_ATTRIB.encoding].Data;
            Symbol.CTYPE ct;
            switch (enc)
            {
                case DW_ATE.float_:
                    // Floats are chosen by raw byte size, so a 10- or 16-byte long double returns
                    // null and its variable is skipped with a warning.
                    if (bytes == 4)
                        ct = Symbol.CTYPE.FT_FLOAT;
                    else if (bytes == 8)
                        ct = Symbol.CTYPE.FT_DOUBLE;
                    else
                        return null;
                    break;
                case DW_ATE.signed:
                case DW_ATE.signed_char:
                    ct = IntType(size, t.Name, true);
                    break;
                case DW_ATE.unsigned:
                case DW_ATE.unsigned_char:
                // Booleans and address-encoded bases are read as unsigned integers.
                case DW_ATE.boolean:
                case DW_ATE.address:
                    ct = IntType(size, t.Name, false);
                    break;
                default:
                    return null;
            }
            return new Symbol.TypeNode(parent, ct, t.Key) { Size = size };
        }

        /// <summary>
        /// The C integer type by the type's name (char, short, long, int), else by its size on
        /// the target.
        /// </summary>
        private Symbol.CTYPE IntType(uint size, string name, bool signed)
        {
            int k;
            name = name ?? "";
            // The order matters. "unsigned char" matches char, and "long int" matches long before
            // int is tested. "long long" also maps to long.
            if (name.Contains("char"))
                k = 0;
            else if (name.Contains("short"))
                k = 1;
            else if (name.Contains("long"))
                k = 3;
            else if (name.Contains("int"))
                k = 2;
            else if (size == arch.SizeofChar)
                k = 0;
            else if (size == arch.SizeofShort)
                k = 1;
            else if (size == arch.SizeofInt)
                k = 2;
            else
                k = 3;
            Symbol.CTYPE[] s = { Symbol.CTYPE.FT_SCHAR, Symbol.CTYPE.FT_SSHORT, Symbol.CTYPE.FT_SINT, Symbol.CTYPE.FT_SLONG };
            Symbol.CTYPE[] u = { Symbol.CTYPE.FT_UCHAR, Symbol.CTYPE.FT_USHORT, Symbol.CTYPE.FT_UINT, Symbol.CTYPE.FT_ULONG };
            return signed ? s[k] : u[k];
        }

        /// <summary>
        /// These accessors pass this table to the shared Utils helpers.
        /// </summary>
        public string Dump(bool show_data)
        {
            return Utils.Dump(this, show_data);
        }

        public Symbol.Field GetSymbolField(string sfname, bool exp_ptrs)
        {
            return Utils.GetSymbolField(this, sfname, exp_ptrs);
        }

        public IMachineArch GetArch()
        {
            return arch;
        }

        public string GetString(string sym_name)
        {
            return Utils.GetString(this, sym_name);
        }

        public uint GetUShort(string sym_name)
        {
            return Utils.GetUShort(this, sym_name);
        }

        public uint GetUInt(string sym_name)
        {
            return Utils.GetUInt(this, sym_name);
        }
    }
}
