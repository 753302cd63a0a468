using System;
using System.Text;

namespace Coff
{
    /// <summary>
    /// Store informations about a Symbol in COFF
    /// </summary>
    class CoffSymbol
    {
        public enum CoffBasicType
        {
            T_VOID = 0x00,
            T_SCHAR1 = 0x01,
            T_CHAR = 0x02,
            T_SHORT = 0x03,
            T_INT = 0x04,
            T_LONG = 0x05,
            T_FLOAT = 0x06,
            T_DOUBLE = 0x07,
            T_STRUCT = 0x08,
            T_UNION = 0x09,
            T_ENUM = 0x0a,
            T_LDOUBLE = 0x0b,
            T_UCHAR = 0x0c,
            T_USHORT = 0x0d,
            T_UINT = 0x0e,
            T_ULONG = 0x0f,
        };
        /// <summary>
        /// Derived Types (applies to, i.e: CoffBasicType.T_INT
        /// </summary>
        public enum CoffDerivedType
        {
            DT_NON = 0x00,
            DT_PTR = 0x01,
            DT_FCN = 0x02,
            DT_ARY = 0x03,
        };
        /// <summary>
        /// Used to parse string representations
        /// </summary>
        static private char[] name_buffer = new char[8];
        /// <summary>
        /// See Intel's doc at 7-8 page
        /// </summary>
        public enum CoffStorageClass
        {
            C_NULL = 0x00,
            C_AUTO = 0x01,
            C_EXT = 0x02,
            C_STAT = 0x03,
            C_REG = 0x04,
            C_EXTREF = 0x05,
            C_LABEL = 0x06,
            C_ULABEL = 0x07,
            C_MOS = 0x08,
            C_ARG = 0x09,
            C_STRTAG = 0x0A,
            C_MOU = 0x0B,
            C_UNTAG = 0x0C,
            C_TPDEF = 0x0D,
            C_USTATIC = 0x0E,
            C_ENTAG = 0x0F,
            C_MOE = 0x10,
            C_REGPARM = 0x11,
            C_FIELD = 0x12,
            C_UEXT = 0x13,
            C_STATLAB = 0x14,
            C_EXTLAB = 0x15,
            C_BLOCK = 0x64,
            C_FCN = 0x65,
            C_EOS = 0x66,
            C_FILE = 0x67,
            C_LINE = 0x68,
        };
        /// <summary>
        /// Symbol name
        /// </summary>
        public string Name;
        /// <summary>
        /// The symbol address, avaliable only from ELF -move to specific class
        /// </summary>
        public UInt32 Address;
        /// <summary>
        /// The Symbol section
        /// </summary>
        public UInt16 Section;        
        /// <summary>
        /// Basic type
        /// </summary>
        public CoffBasicType BasicType;
        /// <summary>
        /// Derived Type
        /// </summary>
        public CoffDerivedType DerivedType;
        /// <summary>
        /// Storqge qualifier: static, auto and so on...
        /// </summary>
        public CoffStorageClass StorageClass;
        /// <summary>
        /// Size in bytes
        /// </summary>
        public uint Size;
        /// <summary>
        /// Offset in the structure (non used...move to class and make a better parser)
        /// </summary>
        public uint Offset;
        public uint ArrayDim;
        /// <summary>
        /// The Name of the TAG entry (related to Union/Struct but with C_TPDEF 
        /// is usefull to track down user types (look CoffParser)
        /// </summary>
        public uint TagIndex;
        /// <summary>
        /// Bit length of the value (non used -not well supported by Coff's debug)
        /// </summary>
        public byte BitSize;
        /// <summary>
        /// Debug offset of the Symbol (non used -not well supported by Coff's debug)
        /// </summary>
        public byte BitOffset;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} 0x{1:x8} - ", Name, Address);
            sb.Append(this.TypeToString());
            return sb.ToString();
        }
        /// <summary>
        /// Convert from C_types to a string (no POD)
        /// </summary>
        public string TypeToString()
        {
            StringBuilder sb = new StringBuilder();
            if (this.BasicType == CoffBasicType.T_STRUCT)
            {
                sb.AppendFormat("struct[{0}]", Size);
            }
            else if (this.BasicType == CoffBasicType.T_UNION)
            {
                sb.AppendFormat("union[{0}]", Size);
            }
            else if (this.BasicType == CoffBasicType.T_ENUM)
            {
                sb.AppendFormat("enum[{0}]", Size);
            }
            else if (!this.IsValueType())
            {
                sb.Append(this.BasicType.ToString());
            }
            else if (this.IsSigned())
            {
                if (Size == 1) { sb.AppendFormat("int"); }
                else { sb.AppendFormat("long"); }
            }
            else
            {
                if (Size == 1) { sb.AppendFormat("unsigned int"); }
                else { sb.AppendFormat("unsigned long"); }
            }
            if (this.DerivedType == CoffDerivedType.DT_ARY)
            { sb.AppendFormat("[{0}]", ArrayDim); }
            return sb.ToString();
        }

        static public bool IsEf(byte[] buffer)
        {
            // Matches a name beginning with ".ef".
            if (buffer[0] != 0x2e) { return false; }
            if (buffer[1] != 0x65) { return false; }
            if (buffer[2] != 0x66) { return false; }

            return true;
        }

        static public bool IsEos(byte[] buffer)
        {
            // Matches a name beginning with ".eos".
            if (buffer[0] != 0x2e) { return false; }
            if (buffer[1] != 0x65) { return false; }
            if (buffer[2] != 0x6f) { return false; }
            if (buffer[3] != 0x73) { return false; }
            return true;
        }
        /// <summary>
        /// Initialize self name extracting it from buffer
        /// </summary>
        public void ReadName(StringTable StringTable, byte[] buffer, bool strip_name)
        {
            int i;
            // A nonzero first byte means the name is stored inline in up to 8 bytes; zero means
            // bytes 4 to 7 give a string-table offset.
            if (buffer[0] != 0)
            { /* name contained as string */
                // With strip_name set, copying and Name start at index 1, so the first character of
                // an inline name is dropped as for string-table names.
                int start = strip_name ? 1 : 0;
                for (i = start; i < 8; i++)
                {
                    if (buffer[i] == 0)
                        break;
                    name_buffer[i] = (char)buffer[i];
                }
                Name = new string(name_buffer, start, i - start);
            }
            else
            { /* get name from string table */
                // The offset is read little-endian whatever the target's endianness.
                string tmp = StringTable.GetStringAt(Binutils.GetU32(buffer, 4, false));
                // strip_name drops the first character, so an empty string from the table throws
                // here.
                if (strip_name) { Name = tmp.Substring(1); }
                else { Name = tmp; }
            }
        }
        /// <summary>
        /// Read storae, base type, derived type from buffer into self
        /// </summary>
        public void SetupSymInfo(byte[] buffer)
        {
            StorageClass = (CoffStorageClass)buffer[16];
            // The low 4 bits of the type field give the basic type and bits 4 to 5 the first
            // derived type.
            BasicType = (CoffBasicType)(buffer[14] & 0x0f);
            DerivedType = (CoffDerivedType)((buffer[14] & 0x30) >> 4);
            // Section numbers are stored 1-based; a stored 0 wraps to 0xFFFF.
            Section = (ushort)(Binutils.GetU16(buffer, 12, false) - 1);
        }
        /// <summary>
        /// Type introspectors
        /// </summary>
        public bool IsArray()
        {
            if (DerivedType == CoffDerivedType.DT_ARY)
            { return true; }
            return false;
        }
        public bool IsStructType()
        {
            if (BasicType == CoffBasicType.T_STRUCT && DerivedType != CoffDerivedType.DT_PTR)
            { return true; }
            return false;
        }
        public bool IsUnionType()
        {
            if (BasicType == CoffBasicType.T_UNION && DerivedType != CoffDerivedType.DT_PTR)
            { return true; }
            return false;
        }
        public bool IsComposedType()
        {
            return this.IsStructType() || this.IsUnionType();
        }
        public bool IsValueType()
        {
            // A type counts as a value type only when IsSigned can classify it without throwing.
            try { this.IsSigned(); }
            catch { return false; }
            return true;
        }
        /// <summary>
        /// Verify if is unsigned
        /// </summary>
        public bool IsSigned()
        {
            switch (BasicType)
            {
                case CoffBasicType.T_SCHAR1:
                case CoffBasicType.T_CHAR:
                case CoffBasicType.T_SHORT:
                case CoffBasicType.T_INT:
                case CoffBasicType.T_LONG:
                    return true;

                case CoffBasicType.T_UCHAR:
                case CoffBasicType.T_USHORT:
                case CoffBasicType.T_UINT:
                case CoffBasicType.T_ULONG:
                    return false;

                case CoffBasicType.T_VOID:
                    if (this.DerivedType == CoffDerivedType.DT_PTR)
                    { return false; /* typeof void* is not void!! */ }
                    throw new Exception("CoffSymbol: void not supported");

                case CoffBasicType.T_FLOAT:
                case CoffBasicType.T_DOUBLE:
                    // Floating types are reported as signed.
                    return true;
                case CoffBasicType.T_LDOUBLE:
                    throw new Exception("CoffSymbol: long double not supported!!");
                case CoffBasicType.T_STRUCT:
                case CoffBasicType.T_UNION:
                case CoffBasicType.T_ENUM:
                    if (this.DerivedType == CoffDerivedType.DT_PTR)
                    { return false; /* typeof void* is not void!! */ }
                    throw new Exception("CoffSymbol: can't query union/struct/enum sign");
                default:
                    throw new Exception("CoffSymbol: unknown type");
            }
        }
    }
}
