/*
 * Turns the section header table into a list of sections with their data, indexed by name, and
 * offers address-based reads of 16- and 32-bit values from that data. The constructor reads the
 * sections in header order, resolves names through the string table section chosen by the header's
 * EShStrNdx, renames duplicates so every name is unique, and then applies .cinit records to
 * allocated section data. GetU32 and GetU16 locate the first nonempty allocated PROGBITS section
 * that covers the requested bytes, by either virtual or load address. SymbolSectionEntry decodes
 * one 16-byte Elf32_Sym record from a byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Elf
{
    class SectionList : List<Section>
    {
        /// <summary>
        /// Only sections with a non-null name are added, each under a unique key after renaming.
        /// </summary>
        private Dictionary<string, Section> ListByName = new Dictionary<string, Section>();

        public SectionList(BinaryReader r, SectionHeaderTable sht, Header head, ElfMachineArch arch)
        {
            for (int i = 0; i < sht.Count; i++)
            {
                // Sections are added in header order, so list index i matches header index i,
                // which the string table lookup below depends on.
                Section s = new Section(r, sht[i]);
                this.Add(s);
            }
            
            // Names must be resolved before the loop below reads ShName; the section at index
            // EShStrNdx serves as the string table.
            sht.ResolveNames(this[(int)head.EShStrNdx]);

            //check section names
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Header.ShName != null)
                {
                    string name = this[i].Header.ShName;
                    // A repeated name gets its index appended, so a second ".text" at index 7
                    // becomes ".text_$7", while the first one keeps its name.
                    if (this.ListByName.ContainsKey(name))
                    {
                        //just rename
                        this[i].Header.Rename(String.Format("{0}_${1}", name, i));
                        LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING, String.Format("Elf.SectionList.ctor: duplicate section '{0}', renaming to '{1}'",
                            name, this[i].Header.ShName));
                    }

                    // Uses the possibly renamed name; Dictionary.Add throws if that key is already
                    // present.
                    this.ListByName.Add(this[i].Header.ShName, this[i]);
                }
            }


            // Runs last because it looks up ".cinit" and other sections through the name index
            // built above.
            ManageTexasCinit(head, arch);
        }

        /// <summary>
        /// Copies each .cinit record into the data of the first SHF_ALLOC section that fully
        /// contains it, or returns at once if there is no .cinit section. Addresses are compared in
        /// 16-bit word units: dest and ShAddr are word addresses, and byte lengths are halved.
        /// Example: a section at 0x100 with ShSize 0x40 spans words 0x100 to 0x120. A record for
        /// dest 0x108 with 8 bytes (4 words) ends at 0x10C, so it fits and is copied at byte offset
        /// (0x108-0x100)*2 = 16. A record that fits no section is skipped.
        /// </summary>
        private void ManageTexasCinit(Header head, ElfMachineArch arch)
        {
            //update ram content with .cinit content
            if (false == this.ListByName.ContainsKey(".cinit"))
                return;

            CInitData cid = new CInitData(this.ListByName, arch);

            foreach(var rec in cid)
            {
                foreach(var sec in this)
                {
                    if ((sec.Header.ShFlags & SectionHeader.SH_FLAGS.SHF_ALLOC) == SectionHeader.SH_FLAGS.SHF_ALLOC)
                    {
                        uint start0 = rec.dest;
                        uint sectionSizeWord = (uint)rec.data.Length / 2;//word
                        uint end0 = rec.dest + sectionSizeWord;

                        uint start1 = sec.Header.ShAddr;//byte
                        uint end1 = sec.Header.ShAddr + sec.Header.ShSize / 2;

                        // Both end values are exclusive, so a record may end exactly at the
                        // section end.
                        if (start0 >= start1 && end0 <= end1)
                        {
                            uint offset = (start0 - start1);
                            // offset is in words; doubling it gives the byte index into sec.Data.
                            Array.Copy(rec.data, 0, sec.Data, offset * 2, rec.data.Length);
                            // Stops at the first matching section, so a record is written only
                            // once even if sections overlap.
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns null when no section has that name; duplicates must be asked for by their
        /// renamed form.
        /// </summary>
        public Section GetByName(string name)
        {
            if (this.ListByName.ContainsKey(name))
            {
                return this.ListByName[name];
            }
            else
            {
                return null;
            }

        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(StrUtils.Separator(this.GetType().Name));
            for (int i = 0; i < this.Count; i++)
            {
                sb.Append(this[i].ToString());
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns 0xFFFFFFFF when no section covers all 4 bytes; otherwise it subtracts the
        /// section's load or virtual address to get the byte offset into its data.
        /// </summary>
        public UInt32 GetU32(UInt32 addr, bool is_bigendian, bool load_address = false)
        {
            Section s = FindSection(addr, 4, load_address);
            if (s == null)
                return 0xFFFFFFFF;

            //get data
            if (load_address)
                addr -= s.Header.ShPAddr;
            else
                addr -= s.Header.ShAddr;

            return Binutils.GetU32(s.Data, addr, is_bigendian);
        }

        /// <summary>
        /// Same lookup as GetU32 for 2 bytes, returning 0xFFFF when no section covers them;
        /// load_address has no default here.
        /// </summary>
        public UInt16 GetU16(UInt32 addr, bool is_bigendian, bool load_address)
        {
            Section s = FindSection(addr, 2, load_address);
            if (s == null)
                return 0xFFFF;

            //get data
            if (load_address)
                addr -= s.Header.ShPAddr;
            else
                addr -= s.Header.ShAddr;

            return Binutils.GetU16(s.Data, addr, is_bigendian);
        }

        /// <summary>
        /// Returns the first section in list order that is nonempty, SHT_PROGBITS and SHF_ALLOC,
        /// and whose range holds every byte from addr to addr+datasize-1. Example: start 0x2000
        /// with size 0x100 matches addr 0x20FC for 4 bytes, since the last byte 0x20FF is below
        /// 0x2100, but does not match addr 0x20FE.
        /// </summary>
        private Section FindSection(UInt32 addr, UInt32 datasize, bool load_address)
        {
            Section ret = null;
            //find the matching section
            for (int i = 0; i < this.Count; i++)
            {
                SectionHeader sh = this[i].Header;

                UInt32 start;
                if (load_address)
                {
                    start = sh.ShPAddr;
                }
                else
                {
                    start = sh.ShAddr;
                }

                if (sh.ShSize != 0 && sh.ShType == SectionHeader.SH_TYPE.SHT_PROGBITS && (sh.ShFlags & SectionHeader.SH_FLAGS.SHF_ALLOC) != 0)
                {
                    if (((addr + datasize - 1) < (start + sh.ShSize)) && addr >= start)
                    {
                        ret = this[i];
                        break;
                    }
                } 
            }
            return ret;
        }

    }

    /// <summary>
    /// One symbol table entry; Fill must be called before the properties hold data.
    /// </summary>
    class SymbolSectionEntry
    {
        //https://docs.oracle.com/cd/E19120-01/open.solaris/819-0690/chapter6-94076/index.html

        //typedef struct {
        //    Elf32_Word        st_name;
        //    Elf32_Addr        st_value;
        //    Elf32_Word        st_size;
        //    unsigned char     st_info;
        //    unsigned char     st_other;
        //    Elf32_Half        st_shndx;
        //} Elf32_Sym;

        private UInt32 stName;
        private UInt32 stValue;
        private UInt32 stSize;


        private byte stInfo;
        private byte stOther;
        private UInt16 stShndx;

        /// <summary>
        /// These are derived from stInfo by Fill and not read separately.
        /// </summary>
        private ST_BIND STbind;
        private ST_TYPE STtype;
        private UInt32 STinfo;

        public UInt32 StName
        {
            get
            {
                return stName;
            }
        }
        public UInt32 StValue
        {
            get
            {
                return stValue;
            }
        }
        public UInt32 StSize
        {
            get
            {
                return stSize;
            }
        }
        public byte StInfo
        {
            get
            {
                return stInfo;
            }
        }
        public byte StOther
        {
            get
            {
                return stOther;
            }
        }
        public UInt16 StShndx
        {
            get
            {
                return stShndx;
            }
        }
        public ST_BIND sTbind
        {
            get
            {
                return STbind;
            }
        }
        public ST_TYPE sTtype
        {
            get
            {
                return STtype;
            }
        }

        public SymbolSectionEntry()
        {

        }

        /// <summary>
        /// Reads 16 bytes starting at offset: three words at offsets 0, 4 and 8, two single bytes
        /// at 12 and 13, and a halfword at 14.
        /// </summary>
        public void Fill(byte[] data, UInt32 offset, bool is_be)
        {
            this.stName = Binutils.GetU32(data, offset, is_be);
            this.stValue = Binutils.GetU32(data, offset + 4, is_be);
            this.stSize = Binutils.GetU32(data, offset + 8, is_be);
            this.stInfo = data[offset + 12];
            this.stOther = data[offset + 13];
            this.stShndx = Binutils.GetU16(data, offset + 14, is_be);

            // The high nibble is the binding and the low nibble the type: stInfo 0x12 gives
            // STB_GLOBAL and STT_FUNC. Nibble values without a name, such as 3, keep their numeric
            // value.
            this.STbind = (ST_BIND)(UInt32)(this.stInfo >> 4);
            this.STtype = (ST_TYPE)(UInt32)(this.StInfo & 0xf);

            // Rebuilds the info byte from the two nibbles, so for 0x12 it holds 18, the same value
            // as stInfo.
            STinfo = ((UInt32)STbind << 4) + ((UInt32)STtype & 0xf);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\r\n\t- stName: {0}", this.stName);
            // The x4 format pads to at least four hex digits and prints longer values in full.
            sb.AppendFormat("\r\n\t- stValue: 0x{0:x4}", this.stValue);
            sb.AppendFormat("\r\n\t- stSize: {0}", this.stSize);
            sb.AppendFormat("\r\n\t\t- ST_BIND: {0}", this.STbind);
            sb.AppendFormat("\r\n\t\t- ST_TYPE: {0}", this.STtype);
            sb.AppendFormat("\r\n\t\t- ST_INFO: {0}", this.STinfo);
            sb.AppendFormat("\r\n\t- stOther: {0}", this.stOther);
            sb.AppendFormat("\r\n\t- stShndx: {0}", this.stShndx);

            return sb.ToString();
        }

        public enum ST_BIND : UInt32
        {
            STB_LOCAL = 0,
            STB_GLOBAL = 1,
            STB_WEAK = 2,

            STB_LOPROC = 13,
            STB_HIPROC = 15
        }

        public enum ST_TYPE : UInt32
        {
            STT_NOTYPE = 0,
            STT_OBJECT = 1,
            STT_FUNC = 2,
            STT_SECTION = 3,
            STT_FILE = 4,

            STT_LOPROC = 13,
            STT_HIPROC = 15
        }
    }
}
