using System.Collections.Generic;
using System.Text;

namespace Symbol
{
    /// <summary>
    /// C types a symbol table can give to a variable or a member.
    /// </summary>
    public enum CTYPE
    {
        FT_SCHAR,
        FT_UCHAR,
        FT_SSHORT,
        FT_USHORT,
        FT_SINT,
        FT_UINT,
        FT_SLONG,
        FT_ULONG,
        FT_FLOAT,
        FT_DOUBLE,
        FT_POINTER,
        FT_STRUCT,
        FT_UNION,
    }

    /// <summary>
    /// One node of a variable's type tree: a value type, or a struct/union whose members are
    /// its Childs. Sizes and offsets count allocation units; an array is the element node with
    /// ArrayDim elements.
    /// </summary>
    public class TypeNode
    {
        public TypeNode Parent;
        /// <summary>
        /// Where the node comes from in the debug information (e.g. the entry offset).
        /// </summary>
        public ulong Key;
        public CTYPE CType;
        public string Name = "";
        public uint Size;
        public uint Offset;
        public byte BitSize;
        public byte BitOffset;
        public List<TypeNode> Childs;
        public Dictionary<uint, string> EnumValues;

        ushort array_dim = 1;
        bool is_array;

        public TypeNode(TypeNode parent, ulong key)
        {
            Parent = parent;
            Key = key;
        }

        public TypeNode(TypeNode parent, CTYPE ctype, ulong key) : this(parent, key)
        {
            CType = ctype;
        }

        /// <summary>
        /// Number of elements; setting it makes the node an array.
        /// </summary>
        public ushort ArrayDim
        {
            get { return array_dim; }
            set { array_dim = value; is_array = true; }
        }

        public bool IsArray { get { return is_array; } }
        public bool IsEnum { get { return EnumValues != null; } }

        /// <summary>
        /// A value is read as a whole: anything but a struct, a union or a pointer expanded
        /// into the members it points to.
        /// </summary>
        public bool IsValueType
        {
            get
            {
                if (CType == CTYPE.FT_STRUCT || CType == CTYPE.FT_UNION)
                    return false;
                return Childs == null || Childs.Count == 0;
            }
        }

        public bool IsSigned
        {
            get
            {
                return CType == CTYPE.FT_SCHAR || CType == CTYPE.FT_SSHORT ||
                    CType == CTYPE.FT_SINT || CType == CTYPE.FT_SLONG;
            }
        }

        public void AppendChild(TypeNode child)
        {
            if (Childs == null)
                Childs = new List<TypeNode>();
            child.Parent = this;
            Childs.Add(child);
        }

        public string GetCType()
        {
            switch (CType)
            {
                case CTYPE.FT_SCHAR: return "char";
                case CTYPE.FT_UCHAR: return "unsigned char";
                case CTYPE.FT_SSHORT: return "short";
                case CTYPE.FT_USHORT: return "unsigned short";
                case CTYPE.FT_SINT: return "int";
                case CTYPE.FT_UINT: return "unsigned int";
                case CTYPE.FT_SLONG: return "long";
                case CTYPE.FT_ULONG: return "unsigned long";
                case CTYPE.FT_FLOAT: return "float";
                case CTYPE.FT_DOUBLE: return "double";
                case CTYPE.FT_POINTER: return "void*";
                case CTYPE.FT_STRUCT: return "struct";
                default: return "union";
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(GetCType());
            if (IsArray)
                sb.AppendFormat("[{0}]", ArrayDim);
            if (BitSize != 0)
                sb.AppendFormat(":{0}@{1}", BitSize, BitOffset);
            return sb.ToString();
        }

        /// <summary>
        /// The tree below this node, one member a line with its offset and size.
        /// </summary>
        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            Dump(sb, 0);
            return sb.ToString();
        }

        void Dump(StringBuilder sb, int level)
        {
            sb.Append(' ', level * 2);
            sb.AppendFormat("{0} {1} +0x{2:x} ({3})\r\n", ToString(), Name, Offset, Size);
            if (Childs != null)
            {
                foreach (TypeNode c in Childs)
                    c.Dump(sb, level + 1);
            }
        }
    }
}
