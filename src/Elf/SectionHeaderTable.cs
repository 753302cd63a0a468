/*
 * Reads the header's EShNum section headers one after another starting at EShOff. It then records
 * the address span covered by non-empty, allocated PROGBITS sections in StartAddr and EndAddr.
 * ResolveNames lets each header look up its name in a given string table section.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Elf
{
    class SectionHeaderTable : List<SectionHeader>
    {
        /// <summary>
        /// Both bounds are inclusive. If no section qualifies, StartAddr stays uint.MaxValue and
        /// EndAddr stays 0.
        /// </summary>
        public uint StartAddr = 0;
        public uint EndAddr = 0;
        public SectionHeaderTable(BinaryReader r, File f)
        {

            r.BaseStream.Seek(f.Head.EShOff, SeekOrigin.Begin);

            for (int i = 0; i < f.Head.EShNum; i++)
            {
                Add(new SectionHeader(r, f));
            }
            CheckAddresses();
        }

        public override string ToString()
        {
            int i = 0;
            StringBuilder s = new StringBuilder(1024);
            s.Append(StrUtils.Separator(GetType().Name));

            for (i = 0; i < Count; i++)
            {
                s.Append(this[i].ToString());
                s.Append("\r\n");
            }
            // The reported count is the loop's final index, which equals the number of headers.
            s.AppendFormat("\r\nNumber of section header: {0:d}\r\n", i);
            return s.ToString();
        }

        public void ResolveNames(Section strtable)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].ResolveName(strtable);
            }
        }

        void CheckAddresses()
        {
            StartAddr = uint.MaxValue;
            EndAddr = 0;

            for (int i = 0; i < Count; i++)
            {
                SectionHeader s = this[i];
                if (s.ShSize != 0 && s.ShType == SectionHeader.SH_TYPE.SHT_PROGBITS && (s.ShFlags & SectionHeader.SH_FLAGS.SHF_ALLOC) != 0)
                {
                    if (s.ShAddr < StartAddr)
                        StartAddr = s.ShAddr;

                    // EndAddr holds the last byte rather than one past it. For example, sections
                    // at 0x1000 with size 0x200 and at 0x3000 with size 0x10 give a span of 0x1000
                    // to 0x300F.
                    if (s.ShAddr + s.ShSize - 1 > EndAddr)
                        EndAddr = s.ShAddr + s.ShSize - 1;
                }
            }
        }

    }
}
