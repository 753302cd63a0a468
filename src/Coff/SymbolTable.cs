using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.IO;
using Symbol;

namespace Coff
{
    /// <summary>
    /// List of variables in the COFF table.
    /// This contains also member variables of structs and unions, avoiding duplications of known symbol types.
    /// </summary>
    internal class SymbolTable : SortedDictionary<string, Symbol.Symbol>, ISymbolTable
    {
        private IMachineArch arch;

        /// <summary>
        /// Build the Symbol.SymbolTable from a COFF object.
        /// Each variable symbol is readd from COFF and added to the new SymbolTable.
        /// Type of each variable is extracted from CoffSymbol, and derived type is expanded into atomic C types.
        /// Types for struct or union variable are built in a 'tree' of atomic C types, each node rapresent a child type (struct member is a child of struct).
        /// </summary>
        public SymbolTable(Coff.File coff)
        {
            // The architecture is stored before the loop because CTypeSize reads it while nodes
            // are built.
            arch = coff.Arch;

            foreach (var item in coff.Symtab)
            {
                TypeNode node = BuildTypeNode(coff.Symtab, item.Value, null);
                // The Symtab key is also the table key, so a name appearing twice would make Add
                // throw.
                Symbol.Symbol sym = new Symbol.Symbol(item.Key, node, item.Value.Address, coff.Arch.AllocationUnit);
                sym.IsBigEndian = coff.Arch.BigEndian;
                this.Add(item.Key, sym);
            }

            // Values are fetched only after every symbol has been added, so FetchSymbolValues sees
            // the complete table.
            coff.FetchSymbolValues(this);
        }


        /// <summary>
        /// Build the TypeNode variable tree.
        /// </summary>
        private TypeNode BuildTypeNode(CoffSymtab symtab, CoffSymbol sym, TypeNode parent)
        {
            TypeNode node = new TypeNode(parent, 0);

            // A pointer is never expanded: its target type is not followed, so self-referencing
            // structs cannot recurse forever, and the node is a leaf with only the pointer size.
            if (sym.DerivedType == CoffSymbol.CoffDerivedType.DT_PTR)
            {
                node.CType = Symbol.CTYPE.FT_POINTER;
                // Pointer size depends only on the architecture, never on the pointed-to type.
                node.Size = this.CTypeSize(CTYPE.FT_POINTER);
                return node;
            }

            // An array node keeps the element type and size from the switch below; ArrayDim only
            // records the count, so Size here is the size of one element, not of the whole array.
            if (sym.DerivedType == CoffSymbol.CoffDerivedType.DT_ARY)
            {
                // The dimension is narrowed to ushort, so counts above 65535 wrap.
                node.ArrayDim = (ushort) sym.ArrayDim;
            }


            switch (sym.BasicType)
            {
                case CoffSymbol.CoffBasicType.T_STRUCT:
                case CoffSymbol.CoffBasicType.T_UNION:
                    if (sym.BasicType == CoffSymbol.CoffBasicType.T_STRUCT)
                        node.CType = Symbol.CTYPE.FT_STRUCT;
                    else
                        node.CType = Symbol.CTYPE.FT_UNION;

                    // Members can only be expanded when the tag of the struct or union was
                    // collected in KnownStruct; otherwise the whole table build fails rather than
                    // producing a node without children.
                    if (symtab.KnownStruct.ContainsKey(sym.TagIndex) == false)
                        throw new Exception(String.Format("Variable {0} of type unknown (tag 0x{1:x4}", sym.Name, sym.TagIndex));

                    CoffStruct elnk = symtab.KnownStruct[sym.TagIndex];
                    node.Childs = new List<TypeNode>();
                    node.Size = 0;
                    for (int i = 0; i < elnk.Count; i++)
                    {
                        // Each member is built recursively with this node as parent, so nested
                        // structs and unions become subtrees; member name, offset and bit-field
                        // position are set afterwards because BuildTypeNode only knows the type.
                        TypeNode chl = BuildTypeNode(symtab, elnk[i], node);
                        chl.Name = elnk[i].Name;
                        // The member offset is narrowed to ushort, so offsets above 65535 wrap.
                        chl.Offset = (ushort)elnk[i].Offset;
                        chl.BitSize = elnk[i].BitSize;
                        chl.BitOffset = elnk[i].BitOffset;

                        // For a struct the members lie one after another, so sizes add up; for a
                        // union they overlap, so the largest member wins.
                        if (node.CType == CTYPE.FT_STRUCT)
                            node.Size += chl.Size;

                        if (node.CType == CTYPE.FT_UNION && chl.Size > node.Size)
                            node.Size = chl.Size;

                        node.Childs.Add(chl);
                    }
                    // The declared size of the struct or union symbol replaces the sum or maximum
                    // computed in the loop, so padding the compiler added between members is
                    // counted; the loop total is overwritten and only the declared size is kept.
                    node.Size = sym.Size;
                    break;

                // Plain char is treated as signed.
                case CoffSymbol.CoffBasicType.T_SCHAR1:
                case CoffSymbol.CoffBasicType.T_CHAR:
                    node.CType = Symbol.CTYPE.FT_SCHAR;
                    node.Size = this.CTypeSize(CTYPE.FT_SCHAR);
                    break;

                case CoffSymbol.CoffBasicType.T_UCHAR:
                    node.CType = Symbol.CTYPE.FT_UCHAR;
                    node.Size = this.CTypeSize(CTYPE.FT_UCHAR);
                    break;

                case CoffSymbol.CoffBasicType.T_SHORT:
                    node.CType = Symbol.CTYPE.FT_SSHORT;
                    node.Size = this.CTypeSize(CTYPE.FT_SSHORT);
                    break;

                case CoffSymbol.CoffBasicType.T_USHORT:
                    node.CType = Symbol.CTYPE.FT_USHORT;
                    node.Size = this.CTypeSize(CTYPE.FT_USHORT);
                    break;

                case CoffSymbol.CoffBasicType.T_INT:
                    node.CType = Symbol.CTYPE.FT_SINT;
                    node.Size = this.CTypeSize(CTYPE.FT_SINT);
                    break;

                case CoffSymbol.CoffBasicType.T_UINT:
                    node.CType = Symbol.CTYPE.FT_UINT;
                    node.Size = this.CTypeSize(CTYPE.FT_UINT);
                    break;

                case CoffSymbol.CoffBasicType.T_LONG:
                    node.CType = Symbol.CTYPE.FT_SLONG;
                    node.Size = this.CTypeSize(CTYPE.FT_SLONG);
                    break;

                case CoffSymbol.CoffBasicType.T_ULONG:
                    node.CType = Symbol.CTYPE.FT_ULONG;
                    node.Size = this.CTypeSize(CTYPE.FT_ULONG);
                    break;

                case CoffSymbol.CoffBasicType.T_FLOAT:
                    node.CType = Symbol.CTYPE.FT_FLOAT;
                    node.Size = this.CTypeSize(CTYPE.FT_FLOAT);
                    break;

                // An enum is read as an unsigned short, whatever its declared values are.
                case CoffSymbol.CoffBasicType.T_ENUM:
                    node.CType = Symbol.CTYPE.FT_USHORT;
                    node.Size = this.CTypeSize(CTYPE.FT_USHORT);
                    break;

                default:
                    throw new System.Exception(String.Format("var {0}, type {1} not handled in this architecture",sym.Name,sym.BasicType));
            }

            return node;
        }

        /// <summary>
        /// Return Symbol table as string
        /// </summary>
        /// <returns>Symbol table.</returns>
        public override String ToString()
        {
            StringBuilder sbuild = new StringBuilder();


            sbuild.Append("SymbolTable:\r\n");
            foreach (KeyValuePair<string, Symbol.Symbol> sym in this)
            {
                sbuild.AppendFormat("\t{0}\r\n", sym.Value.ToString());
            }

            return sbuild.ToString();
        }

        /// <summary>
        /// Dump the whole symbol table (one variable per line).
        /// </summary>
        /// <param name="show_data">If true, attach to the variable name also the rapresentation of its value.</param>
        public string Dump(bool show_data)
        {
            return Utils.Dump(this, show_data);
        }

        /// <summary>
        /// Get a struct member variables/field.
        /// </summary>
        /// <param name="sfname">Struct and field name. In the format "struct_name.member_name".</param>
        /// <param name="exp_ptrs">If true, pointers fields will be expanded too.</param>
        /// <returns>Field element.</returns>
        public Field GetSymbolField(string sfname, bool exp_ptrs)
        {
            return Utils.GetSymbolField(this, sfname, exp_ptrs);
        }



        /// <summary>
        /// Return a C atomic type size in bytes.
        /// </summary>
        private ushort CTypeSize(CTYPE ctype)
        {
            // Sizes come from the target architecture, not from the host, because the firmware
            // processor may use different widths for the same C type.
            switch (ctype)
            {
                case CTYPE.FT_DOUBLE:
                    throw new Exception("Coff.SymbolTable: Double not supported");
                case CTYPE.FT_FLOAT:
                    // Float is 4 bytes, expressed in allocation units of the target: with a 2-byte
                    // unit the size is 2, with a 1-byte unit it is 4. Integer division truncates
                    // if the unit does not divide 4.
                    return (ushort)(4 / arch.AllocationUnit);
                case CTYPE.FT_POINTER:
                    return arch.SizeofPtr;
                case CTYPE.FT_UCHAR:
                case CTYPE.FT_SCHAR:
                    return arch.SizeofChar;
                case CTYPE.FT_USHORT:
                case CTYPE.FT_SSHORT:
                    return arch.SizeofShort;
                case CTYPE.FT_UINT:
                case CTYPE.FT_SINT:
                    return arch.SizeofInt;
                case CTYPE.FT_ULONG:
                case CTYPE.FT_SLONG:
                    return arch.SizeofLong;
                default:
                    throw new Exception("Coff.SymbolTable: struct or union are not funtamental type");

            }
        }

        /// <summary>
        /// Get a variable as string from symbol table.
        /// </summary>
        /// <param name="sym_name">Variable name.</param>
        /// <returns>Variable string.</returns>
        public string GetString(string sym_name)
        {
            return Utils.GetString(this, sym_name);
        }

        public IMachineArch GetArch()
        {
            return arch;
        }

        /// <summary>
        /// Get a variable as unsigned short from symbol table.
        /// </summary>
        /// <param name="sym_name">Variable name.</param>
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
