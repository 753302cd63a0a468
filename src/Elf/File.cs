/*
 * Loads an ELF image from a stream or a named file and builds its parts in a fixed order: the
 * header, the architecture layout derived from it, the section and program header tables, and the
 * section list. After parsing, each allocated section that fits inside a loadable segment gets a
 * load address computed from that segment. FetchSymbolValues later copies the initial contents of
 * data symbols from section bytes into a caller-supplied symbol table, using the header's byte
 * order.
 */
using System;
using System.IO;
using System.Text;

namespace Elf
{
    class File
    {
        Header head;
        SectionHeaderTable sectHeadTable;
        ProgramHeaderTable progHeadTable;
        SectionList sectList;
        IMachineArch arch;

        public Header Head { get { return head; } }
        public SectionHeaderTable SectHeaderTable { get { return sectHeadTable; } }
        public ProgramHeaderTable ProgHeaderTable { get { return progHeadTable; } }
        public SectionList SectList { get { return sectList; } }
        public IMachineArch Arch { get { return arch; } }

        /// <summary>
        /// The reader is not closed here, so the caller keeps ownership of the stream and its
        /// position.
        /// </summary>
        public File(Stream s)
        {
            BinaryReader r = new BinaryReader(s);
            ParseElf(r);
        }

        public File(string filename)
        {
            BinaryReader r = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read));
            ParseElf(r);
            r.Close();
        }

        /// <summary>
        /// The order matters: the arch needs the header, the section list needs the section header
        /// table and the arch, and load address detection needs both the program headers and the
        /// section list.
        /// </summary>
        void ParseElf(BinaryReader r)
        {
            head = new Header(r);
            arch = new ElfMachineArch(head);
            sectHeadTable = new SectionHeaderTable(r, this);
            progHeadTable = new ProgramHeaderTable(r, this);
            sectList = new SectionList(r, sectHeadTable, head, (ElfMachineArch)arch);
            DetectLoadAddresses();
        }


        /// <summary>
        /// Compares every PT_LOAD segment with every section, so the cost grows with segments times
        /// sections.
        /// </summary>
        void DetectLoadAddresses()
        {

            for (int i = 0; i < progHeadTable.Count; i++)
            {
                var p = progHeadTable[i];

                // We are interested only by program loadable segments
                if (p.PType != ProgramHeader.P_TYPE.PT_LOAD)
                    continue;

                for (int j = 0; j < sectList.Count; j++)
                {
                    var s = sectList[j].Header;

                    // If section is not located in program loadable segment, skip it
                    if ((s.ShFlags & SectionHeader.SH_FLAGS.SHF_ALLOC) == 0 || s.ShAddr < p.PVAddr || s.ShAddr + s.ShSize > p.PVAddr + p.PMemsz)
                        continue;

                    // Section in NOBITS, no need to do conversion
                    if (s.ShType == SectionHeader.SH_TYPE.SHT_NOBITS)
                        s.ShPAddr = s.ShAddr;

                    else
                        s.ShPAddr = s.ShAddr - p.PVAddr + p.PPAddr;

                }
            }
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append(head.ToString());
            s.Append("\r\n");
            s.Append(sectHeadTable.ToString());
            s.Append("\r\n");
            s.Append(progHeadTable.ToString());
            s.Append("\r\n");
            return s.ToString();
        }

        public void FetchSymbolValues(ISymbolTable syms)
        {
            // The byte order is recomputed from the header with the same rule the architecture
            // uses.
            bool bigendian = (Head.EiEncoding == Header.EI_ENCODING.ELFDATA2MSB) ? true : false;
            Section strSection;
            Section symSection;
            symSection = sectList.GetByName(".symtab");
            strSection = sectList.GetByName(".strtab");
            bool dsp56800 = false;

            if (symSection == null || strSection == null)
                throw new NullReferenceException("Section list doesn't contains '.symtab' or '.strtab' section");

            if (Head.EMachine == Header.EMACHINE.ELF_EM_56800 || Head.EMachine == Header.EMACHINE.ELF_EM_56800E)
            {
                dsp56800 = true;
            }

            // A zero entry size would keep the loop index from advancing, so it is rejected before
            // iterating.
            if (symSection.Header.ShEntsize == 0)
                throw new InvalidDataException("Section '.symtab' has a null entry size");

            SymbolSectionEntry ent = new SymbolSectionEntry();
            // Entries are read in ShEntsize steps, and the loop stops when the next entry would
            // run past either the declared section size or the data actually read.
            for (uint i = 0; i < symSection.Header.ShSize && (long)i + symSection.Header.ShEntsize <= symSection.Data.Length; i += symSection.Header.ShEntsize)
            {
                ent.Fill(symSection.Data, i, bigendian);
                if (ent.sTtype == SymbolSectionEntry.ST_TYPE.STT_OBJECT && ent.StSize > 0)
                {
                    // For both DSP56800 machines, the name is read one byte past StName in
                    // .strtab. An offset at or past the table's end skips the symbol.
                    long nameOffset = dsp56800 ? (long)ent.StName + 1 : (long)ent.StName;
                    if (nameOffset >= strSection.Data.Length)
                        continue;

                    string name = "";
                    if (dsp56800)
                        name = StrUtils.GetString(strSection.Data, ent.StName + 1);
                    else
                        name = StrUtils.GetString(strSection.Data, ent.StName);

                    // Only symbols the caller already lists are filled, and unknown object symbols
                    // are ignored.
                    if (syms.ContainsKey(name))
                    {
                        Symbol.Symbol s = syms[name];
                        // The array is sized from the symbol's type before the section index is
                        // checked, so an out-of-range index leaves it all zeros.
                        s.Value = new uint[s.TypeNode.Size * s.TypeNode.ArrayDim];
                        if (ent.StShndx >= sectList.Count)
                            continue;
                        Section sect = sectList[(int)ent.StShndx];
                        for (int j = 0; j < s.Value.Length; j++)
                        {
                            // The symbol's offset from the section start, plus the element index,
                            // is scaled by AllocationSize into a byte offset. For example, StValue
                            // 0x110, ShAddr 0x100, AllocationSize 2 and j 3 give byte 38.
                            uint addr = (uint)(ent.StValue + j - sect.Header.ShAddr) * s.AllocationSize;
                            // An element whose bytes would fall past the section data keeps its
                            // zero value.
                            if ((long)addr + s.AllocationSize - 1 < sect.Data.Length)
                            {
                                // An allocation size of 1 reads a byte and 2 reads a 16-bit word.
                                // Any other size reads 32 bits, always in the header's byte order.
                                if (s.AllocationSize == 1)
                                    s.Value[j] = sect.Data[addr];
                                else if (s.AllocationSize == 2)
                                    s.Value[j] = Binutils.GetU16(sect.Data, addr, bigendian);
                                else
                                    s.Value[j] = Binutils.GetU32(sect.Data, addr, bigendian);
                            }
                        }
                    }
                }
            }
        }
    }
}
