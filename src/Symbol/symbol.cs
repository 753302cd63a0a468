/*
 * Describes a symbol, with its base address, allocation unit size and type tree, and a Field that
 * selects one member inside it as a path of type nodes with array indices. A Field is built from
 * the root down, either by GetFirstField and AddFirst, which descend to the first leaf, or by
 * successive AddNode calls. Most queries read the last node and throw while the path is empty.
 * GetAddresses turns the path into a base address plus one further offset per pointer crossed, and
 * GetName turns it into a dotted name with indices. RawToValue and RawFromValue convert between
 * raw units and typed values using the leaf's type and size.
 */
using System;
using System.Collections.Generic;

namespace Symbol
{
    public class Field
    {
        Symbol symbol;
        public Symbol Symbol { get { return symbol; } }

        /// <summary>
        /// Whether the field was looked up with pointers expanded, so a saved field is found
        /// again the same way.
        /// </summary>
        public bool ExpPtr { get; set; }

        /// <summary>
        /// Path from the symbol's root type to the selected member; entry 0 is the root, and the
        /// last entry answers every type query.
        /// </summary>
        List<FieldNode> Nodes = new List<FieldNode>();

        public Field(Symbol s)
        {
            symbol = s;
        }

        /// <summary>
        /// Builds the copy from f, not from this instance. Nodes go into a new list so the two
        /// paths can grow apart, and ExpPtr keeps its default of false.
        /// </summary>
        public Field Clone(Field f)
        {
            Field ret = new Field(f.Symbol);
            for (int i = 0; i < f.Nodes.Count; i++)
            {
                ret.Nodes.Add(f.Nodes[i]);
            }
            return ret;
        }

        /// <summary>
        /// Starts the path at the root with element 0 and follows first children until the last
        /// node is a value type, so an array or struct resolves to its first scalar. A node without
        /// children ends the walk on a non-value type. The root is appended after any existing
        /// nodes, so the path should be empty beforehand.
        /// </summary>
        public void AddFirst()
        {
            TypeNode stn = Symbol.TypeNode;
            Nodes.Add(new FieldNode(stn, 0));
            while (!IsValueType())
            {
                if (stn.Childs == null)
                    return;

                if (stn.Childs.Count == 0)
                    return;

                stn = stn.Childs[0];
                Nodes.Add(new FieldNode(stn, 0));
            }
        }

        /// <summary>
        /// Appends without validation, so callers must add nodes in order from the root or
        /// addresses and names come out wrong.
        /// </summary>
        public void AddNode(TypeNode stn, uint elem)
        {
            /* We don't have to check the name because we are navigating from the root */
            FieldNode fn = new FieldNode(stn, elem);
            Nodes.Add(fn);
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(GetName());
            uint[] addr = GetAddresses();

            // The first address prints as 8 hex digits and each later pointer-level offset as +0x
            // with at least two digits, for example a.p.x @0x00001000+0x04.
            sb.AppendFormat(" @0x{0:x8}", addr[0]);
            for (int i = 1; i < addr.Length; i++)
                sb.AppendFormat("+0x{0:x2}", addr[i]);

            return sb.ToString();
        }

        public string TypeValueToString()
        {
            if (!IsValueType())
                throw new Exception("SymbolField.TypeValueToString: Unable to format value which is not valuetype");

            string ret;
            TypeNode stn = Nodes[Nodes.Count - 1].TNode;
            ret = stn.GetCType();
            return ret;
        }


        /// <summary>
        /// Returns the base-level address first, then one offset per pointer-with-target-type
        /// crossed. Each other node adds its Offset and, for arrays, element × Size. Example: base
        /// 0x1000, root array element 3 of size 2 at offset 0, then a member at offset 4, gives
        /// 0x100A; a following pointer with children and a member at offset 2 give {0x100A, 0x2}.
        /// </summary>
        public uint[] GetAddresses()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            uint[] ret = new uint[1];
            ret[0] = symbol.BaseAddress;
            uint curr_ptr = 0;
            for (int i = 0; i < Nodes.Count; i++)
            {
                bool ptr = Nodes[i].TNode.CType == CTYPE.FT_POINTER;
                int chlds = 0;
                if (Nodes[i].TNode.Childs != null)
                    chlds = Nodes[i].TNode.Childs.Count;

                if (!ptr || (ptr && chlds == 0))
                {
                    if (Nodes[i].TNode.IsArray)
                        ret[curr_ptr] += Nodes[i].ArrayElement * Nodes[i].TNode.Size;
                    ret[curr_ptr] += Nodes[i].TNode.Offset;
                }
                else
                {
                    // Each dereferenced pointer starts a new level at offset 0.
                    curr_ptr++;
                    Array.Resize(ref ret, (int)curr_ptr + 1);
                }
            }
            return ret;
        }

        public bool IsValueType()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            return Nodes[Nodes.Count - 1].TNode.IsValueType;
        }
        public bool IsArray()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            return Nodes[Nodes.Count - 1].TNode.IsArray;
        }
        /// <summary>
        /// Returns 1, not 0, when the leaf isn't an array.
        /// </summary>
        public uint ArrayIndex()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            if (Nodes[Nodes.Count - 1].TNode.IsArray)
                return Nodes[Nodes.Count - 1].ArrayElement;

            return 1;
        }
        public int ArrayElements()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            if (Nodes[Nodes.Count - 1].TNode.IsArray)
                return Nodes[Nodes.Count - 1].TNode.ArrayDim;

            return 1;
        }
        public bool IsEnum()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            return Nodes[Nodes.Count - 1].TNode.IsEnum;
        }
        public Dictionary<uint, string> EnumValues()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            return Nodes[Nodes.Count - 1].TNode.EnumValues;
        }
        /// <summary>
        /// Unlike the other queries this has no empty-path check, so an empty path reaches the list
        /// indexer and throws ArgumentOutOfRangeException.
        /// </summary>
        public bool IsSigned()
        {
            return Nodes[Nodes.Count - 1].TNode.IsSigned;
        }
        public uint GetAUSize()
        {
            if (!IsValueType())
                throw new Exception("SymbolField not a value type");

            return Nodes[Nodes.Count - 1].TNode.Size;
        }
        /// <summary>
        /// Size is in allocation units, so 2 units with AllocationSize 2 give 4 bytes.
        /// </summary>
        public uint GetByteSize()
        {
            return GetAUSize() * Symbol.AllocationSize;
        }
        public uint GetBitSize()
        {
            if (!IsValueType())
                throw new Exception("SymbolField not a value type");

            return Nodes[Nodes.Count - 1].TNode.BitSize;
        }
        /// <summary>
        /// The symbol's name replaces the root node's name, so node 0 adds only its index. Later
        /// nodes add a dot, their name and an index when they are arrays, giving for example
        /// arr[2].x.
        /// </summary>
        public string GetName()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            ret.Append(symbol.Name);
            if (Nodes[0].TNode.IsArray)
                ret.AppendFormat("[{0}]", Nodes[0].ArrayElement);

            for (int i = 1; i < Nodes.Count; i++)
            {
                ret.Append('.');
                ret.Append(Nodes[i].TNode.Name);
                if (Nodes[i].TNode.IsArray)
                    ret.AppendFormat("[{0}]", Nodes[i].ArrayElement);
            }

            return ret.ToString();
        }
        public CTYPE GetCType()
        {
            if (Nodes.Count < 1)
                throw new Exception("SymbolField not yet selected");

            return Nodes[Nodes.Count - 1].TNode.CType;
        }

        /// <summary>
        /// Float and double leaves reinterpret the raw bits, and signed leaves of 1, 2, 4 or 8
        /// bytes go through the signed conversion for that width. Anything else returns raw_value
        /// unchanged. Convert throws OverflowException when raw_value doesn't fit the unsigned
        /// width it is read as.
        /// </summary>
        public object RawToValue(object raw_value)
        {
            if (GetCType() == CTYPE.FT_FLOAT)
                return Binutils.U32ToFloat(Convert.ToUInt32(raw_value));
            else if (GetCType() == CTYPE.FT_DOUBLE)
                return Binutils.U64ToDouble(Convert.ToUInt64(raw_value));
            if (IsSigned())
            {
                switch (GetByteSize())
                {
                    case 1:
                        return Binutils.S8FromU8(Convert.ToByte(raw_value));
                    case 2:
                        return Binutils.S16FromU16(Convert.ToUInt16(raw_value));
                    case 4:
                        return Binutils.S32FromU32(Convert.ToUInt32(raw_value));
                    case 8:
                        return Binutils.S64FromU64(Convert.ToUInt64(raw_value));
                    default:
                        break;
                }
            }
            return raw_value;
        }

        /// <summary>
        /// Builds a mask of p one-bits, packed from the top bit for big-endian and from bit 0
        /// otherwise. For example, p 3 gives 0xE0000000 or 0x00000007, and a p of 32 or more gives
        /// all ones.
        /// </summary>
        private static uint GetMask(byte p, bool is_be)
        {
            uint ret;
            if (is_be)
            {
                ret = 0;
                for (int i = 0; i < p; i++)
                {
                    ret = (ret >> 1) | 0x80000000;
                }
                return ret;
            }

            ret = 0;
            for (int i = 0; i < p; i++)
            {
                ret = (ret << 1) | 0x00000001;
            }
            return ret;
        }
        /// <returns>0 if everything is right</returns>
        public int RawFromValue(long value, out uint raw)
        {
            // Returns -1 on an empty path and -2 for a non-value leaf, leaving raw at 0. The casts
            // keep only the low bits of the leaf's width, so 300 in a one-byte field becomes 44;
            // any size other than 1 or 2 is handled as 32 bits.
            raw = 0;
            if (Nodes.Count == 0)
                return -1;

            if (!Nodes[Nodes.Count - 1].TNode.IsValueType)
                return -2;

            uint size = GetByteSize();
            if(size == 1)
            {
                raw = Binutils.U8FromS8((sbyte)value);
            }else if(size == 2)
            {
                raw = Binutils.U16FromS16((short)value);
            }else
            {
                raw = Binutils.U32FromS32((int)value);
            }

            return 0;
        }
    }

    /// <summary>
    /// One step of a field path: the type node and the array element chosen in it. AddFirst always
    /// uses element 0.
    /// </summary>
    struct FieldNode
    {
        public TypeNode TNode;
        public uint ArrayElement;

        public FieldNode(TypeNode n, uint elem)
        {
            TNode = n;
            ArrayElement = elem;
        }
    }


    /// <summary>
    /// A named variable with its type tree, base address, bytes per allocation unit and optional
    /// raw contents.
    /// </summary>
    public class Symbol
    {
        string name = "";
        public string CompUnitName = "";
        TypeNode type;
        uint address;
        /// <summary>
        /// Bytes per allocation unit; Build narrows the given value to a byte.
        /// </summary>
        byte allocation_size;
        public bool IsBigEndian;
        /// <summary>
        /// Raw contents, one entry per allocation unit; PrintData requires this to be set.
        /// </summary>
        public uint[] Value;

        private void Build(string sym_name, TypeNode sym_type, uint sym_addr, uint alloc_size)
        {
            name = sym_name;
            type = sym_type;
            address = sym_addr;
            allocation_size = (byte)alloc_size;
        }

        public Symbol(string sym_name, TypeNode sym_type, uint sym_addr, uint alloc_size)
        {
            Build(sym_name, sym_type, sym_addr, alloc_size);
        }

        public string Name { get { return name; } }
        public TypeNode TypeNode { get { return type; } }
        public uint BaseAddress { get { return address; } }
        public byte AllocationSize { get { return allocation_size; } }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendFormat(Name + " @0x{0:x}", address);
            // Shows the total size in allocation units, Size × ArrayDim, with the unit's name; for
            // example Size 2, ArrayDim 4 and unit 2 give (8 word).
            sb.AppendFormat("({0} {1})", type.Size * type.ArrayDim, AllocName(allocation_size));
            if (!string.IsNullOrEmpty(CompUnitName))
            {
                sb.AppendFormat(" <{0}>", CompUnitName);
            }
            sb.AppendFormat(" {0}", type.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Same header as ToString, but with the type's full Dump in place of its short text.
        /// </summary>
        public string Dump()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendFormat(Name + " @0x{0:x}", address);
            sb.AppendFormat("({0} {1})", type.Size * type.ArrayDim, AllocName(allocation_size));
            if (!string.IsNullOrEmpty(CompUnitName))
            {
                sb.AppendFormat(" <{0}>", CompUnitName);
            }
            sb.AppendFormat(" {0}", type.Dump());

            return sb.ToString();
        }

        /// <summary>
        /// Any size other than 1 or 2 is named dword.
        /// </summary>
        private static string AllocName(uint alloc_size)
        {
            if (alloc_size == 1)
                return "byte";
            if (alloc_size == 2)
                return "word";
            return "dword";
        }

        public string TypeInfo()
        {
            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            ret.Append(Name + ":\r\n");
            ret.Append(type.Dump());

            return ret.ToString();
        }

        /// <summary>
        /// Prints each entry as hex padded to the unit width of 2, 4 or 8 digits, comma-separated
        /// inside braces; an empty Value prints {}.
        /// </summary>
        public string PrintData()
        {
            System.Text.StringBuilder ret = new System.Text.StringBuilder();

            uint len = (uint)Value.Length;
            ret.Append("{");
            if (AllocationSize == 1)
            {
                for (int i = 0; i < len; i++)
                {
                    ret.AppendFormat("{0:x2}", Value[i]);
                    if (i < len - 1)
                        ret.Append(",");
                }
            }
            else if (AllocationSize == 2)
            {
                for (int i = 0; i < len; i++)
                {
                    ret.AppendFormat("{0:x4}", Value[i]);
                    if (i < len - 1)
                        ret.Append(",");
                }
            }
            else
            {
                for (int i = 0; i < len; i++)
                {
                    ret.AppendFormat("{0:x8}", Value[i]);
                    if (i < len - 1)
                        ret.Append(",");
                }
            }

            ret.Append("}");
            return ret.ToString();
        }

        /// <summary>
        /// Returns a field already descended to the symbol's first scalar member.
        /// </summary>
        public Field GetFirstField()
        {
            Field sf = new Field(this);
            sf.AddFirst();
            return sf;
        }
    }

}
