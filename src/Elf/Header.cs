/*
 * Reads and checks the 32-bit ELF file header at the start of a stream and formats it as a text
 * report. The constructor verifies the magic bytes and the class, then reads the remaining fields
 * through Binutils, passing a flag that is set only for big-endian files. The enums give names to
 * the identification, type and machine codes, and ToString prints the stored fields.
 */
using System;
using System.IO;
using System.Text;

namespace Elf
{
    /// <summary>
    /// The 32-bit ELF file header (Elf32_Ehdr), read from the start of the stream.
    /// </summary>
    class Header
    {
        public enum EI_CLASS : byte
        {
            ELFCLASSNONE = 0,
            ELFCLASS32 = 1,
            ELFCLASS64 = 2
        }

        public enum EI_ENCODING : byte
        {
            ELFDATANONE = 0,
            ELFDATA2LSB = 1,
            ELFDATA2MSB = 2
        }

        public enum E_TYPE : ushort
        {
            ET_NONE = 0,
            ET_REL = 1,
            ET_EXEC = 2,
            ET_DYN = 3,
            ET_CORE = 4
        }

        public enum EMACHINE : ushort
        {
            ELF_EM_NONE = 0,
            ELF_EM_386 = 3,
            ELF_EM_486 = 6,
            ELF_EM_PPC = 20,
            ELF_EM_ARM = 40,
            ELF_EM_TRICORE = 44,
            ELF_EM_TI_C2000 = 141,
            /// <summary>
            /// EM_56800EX of the ELF machine list.
            /// </summary>
            ELF_EM_56800E = 200,
            /// <summary>
            /// Not in the ELF machine list: the value of the 56800 tools is unknown here.
            /// </summary>
            ELF_EM_56800 = 0xFFFF
        }

        public EI_CLASS EiClass;
        public EI_ENCODING EiEncoding;
        public byte EiVersion;
        public E_TYPE EType;
        public EMACHINE EMachine;
        public uint EVersion;
        public uint EEntry;
        public uint EPhOff;
        public uint EShOff;
        public uint EFlags;
        public ushort EEhSize;
        public ushort EPhEntSize;
        public ushort EPhNum;
        public ushort EShEntSize;
        public ushort EShNum;
        public ushort EShStrNdx;

        public Header(BinaryReader r)
        {
            // The header always starts at offset 0, so the reader's current position is ignored.
            // The stream must therefore be seekable.
            r.BaseStream.Seek(0, SeekOrigin.Begin);
            byte[] ident = r.ReadBytes(16);
            // ReadBytes returns fewer bytes near the end of the stream. The length test runs first
            // so that a short file throws this exception instead of an index error.
            if (ident.Length < 16 || ident[0] != 0x7F || ident[1] != 'E' || ident[2] != 'L' || ident[3] != 'F')
                throw new Exception("ELF: bad magic number, not an ELF file");
            // These casts do not validate the byte, so an unlisted value is kept and is printed as
            // a number by ToString.
            EiClass = (EI_CLASS)ident[4];
            EiEncoding = (EI_ENCODING)ident[5];
            EiVersion = ident[6];
            // A 64-bit header has wider entry and offset fields, so reading it with the uint
            // layout below would misalign every later field.
            if (EiClass != EI_CLASS.ELFCLASS32)
                throw new Exception(string.Format("ELF: unsupported class {0}", EiClass));
            // Any encoding other than ELFDATA2MSB, including ELFDATANONE, is read as
            // little-endian.
            bool be = EiEncoding == EI_ENCODING.ELFDATA2MSB;

            // The reads follow the Elf32_Ehdr field order from offset 16. Reordering them would
            // shift every later field.
            EType = (E_TYPE)Binutils.ReadU16(be, r);
            EMachine = (EMACHINE)Binutils.ReadU16(be, r);
            EVersion = Binutils.ReadU32(be, r);
            EEntry = Binutils.ReadU32(be, r);
            EPhOff = Binutils.ReadU32(be, r);
            EShOff = Binutils.ReadU32(be, r);
            EFlags = Binutils.ReadU32(be, r);
            EEhSize = Binutils.ReadU16(be, r);
            EPhEntSize = Binutils.ReadU16(be, r);
            EPhNum = Binutils.ReadU16(be, r);
            EShEntSize = Binutils.ReadU16(be, r);
            EShNum = Binutils.ReadU16(be, r);
            EShStrNdx = Binutils.ReadU16(be, r);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(StrUtils.Separator(GetType().Name));
            sb.AppendFormat("\t- class: {0}, encoding: {1}, type: {2}\r\n", EiClass, EiEncoding, EType);
            sb.AppendFormat("\t- machine: {0}, version: {1}, flags: 0x{2:x8}\r\n", EMachine, EVersion, EFlags);
            sb.AppendFormat("\t- entry: 0x{0:x8}\r\n", EEntry);
            sb.AppendFormat("\t- program headers: {0} x {1} bytes @0x{2:x}\r\n", EPhNum, EPhEntSize, EPhOff);
            sb.AppendFormat("\t- section headers: {0} x {1} bytes @0x{2:x}, names in {3}\r\n", EShNum, EShEntSize, EShOff, EShStrNdx);
            return sb.ToString();
        }
    }
}
