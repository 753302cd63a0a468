using System;
using System.IO;
using System.Text;

namespace Elf
{
    /// <summary>
    /// One 32-bit section header (Elf32_Shdr), read from the reader's current position.
    /// </summary>
    class SectionHeader
    {
        public enum SH_TYPE : uint
        {
            SHT_NULL = 0,
            SHT_PROGBITS = 1,
            SHT_SYMTAB = 2,
            SHT_STRTAB = 3,
            SHT_RELA = 4,
            SHT_HASH = 5,
            SHT_DYNAMIC = 6,
            SHT_NOTE = 7,
            SHT_NOBITS = 8,
            SHT_REL = 9,
            SHT_SHLIB = 10,
            SHT_DYNSYM = 11,
            SHT_LOPROC = 0x70000000,
            SHT_HIPROC = 0x7fffffff,
            SHT_LOUSER = 0x80000000,
            SHT_HIUSER = 0xffffffff
        }

        [Flags]
        public enum SH_FLAGS : uint
        {
            SHF_WRITE = 0x1,
            SHF_ALLOC = 0x2,
            SHF_EXECINSTR = 0x4,
            SHF_MASKPROC = 0xf0000000
        }

        /// <summary>
        /// Offset of the name in the section name string table.
        /// </summary>
        public uint ShNameIdx;
        /// <summary>
        /// Null until the names are resolved.
        /// </summary>
        public string ShName;
        public SH_TYPE ShType;
        public SH_FLAGS ShFlags;
        public uint ShAddr;
        /// <summary>
        /// Load address; the run address unless a loadable segment places the section elsewhere.
        /// </summary>
        public uint ShPAddr;
        public uint ShOffset;
        public uint ShSize;
        public uint ShLink;
        public uint ShInfo;
        public uint ShAddralign;
        public uint ShEntsize;

        public SectionHeader(BinaryReader r, File f)
        {
            bool be = f.Arch.BigEndian;
            ShNameIdx = Binutils.ReadU32(be, r);
            ShType = (SH_TYPE)Binutils.ReadU32(be, r);
            ShFlags = (SH_FLAGS)Binutils.ReadU32(be, r);
            ShAddr = Binutils.ReadU32(be, r);
            ShOffset = Binutils.ReadU32(be, r);
            ShSize = Binutils.ReadU32(be, r);
            ShLink = Binutils.ReadU32(be, r);
            ShInfo = Binutils.ReadU32(be, r);
            ShAddralign = Binutils.ReadU32(be, r);
            ShEntsize = Binutils.ReadU32(be, r);
            ShPAddr = ShAddr;
            // Entries larger than the 40 bytes read here are skipped to stay on the table.
            if (f.Head.EShEntSize > 40)
                r.BaseStream.Seek(f.Head.EShEntSize - 40, SeekOrigin.Current);
        }

        public void ResolveName(Section strtable)
        {
            if (strtable.Data != null && ShNameIdx < strtable.Data.Length)
                ShName = StrUtils.GetString(strtable.Data, ShNameIdx);
        }

        public void Rename(string name)
        {
            ShName = name;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SectionHeader '{0}'", ShName);
            sb.AppendFormat("\r\n\t- shType: {0}", ShType);
            sb.AppendFormat("\r\n\t- shFlags: {0}", ShFlags);
            sb.AppendFormat("\r\n\t- shAddr: 0x{0:x8} (load 0x{1:x8})", ShAddr, ShPAddr);
            sb.AppendFormat("\r\n\t- shOffset: 0x{0:x8}", ShOffset);
            sb.AppendFormat("\r\n\t- shSize: 0x{0:x8}", ShSize);
            sb.AppendFormat("\r\n\t- shLink: {0}, shInfo: {1}", ShLink, ShInfo);
            sb.AppendFormat("\r\n\t- shAddralign: {0}, shEntsize: {1}", ShAddralign, ShEntsize);
            return sb.ToString();
        }
    }

    /// <summary>
    /// A section header with the section's bytes: read from the file, or zeros for a section
    /// that has no bytes in the file (SHT_NOBITS).
    /// </summary>
    class Section
    {
        public SectionHeader Header;
        public byte[] Data;

        public Section(BinaryReader r, SectionHeader h)
        {
            Header = h;
            if (h.ShType == SectionHeader.SH_TYPE.SHT_NULL)
            {
                Data = new byte[0];
            }
            else if (h.ShType == SectionHeader.SH_TYPE.SHT_NOBITS)
            {
                Data = new byte[h.ShSize];
            }
            else
            {
                r.BaseStream.Seek(h.ShOffset, SeekOrigin.Begin);
                Data = r.ReadBytes((int)h.ShSize);
            }
        }

        public override string ToString()
        {
            return Header.ToString();
        }
    }
}
