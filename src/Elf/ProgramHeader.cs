/*
 * Reads the 32-bit ELF program header table into memory and derives the physical address range
 * covered by loadable segment contents. ProgramHeaderTable seeks the shared BinaryReader to the
 * table offset from the file header, then builds one ProgramHeader per entry. Each ProgramHeader
 * constructor consumes exactly 32 bytes from the reader's current position, so entries must be
 * read back to back after that single seek. Every word is decoded with the byte order taken from
 * the file's architecture, and CheckAddresses runs once after all entries are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Elf
{
    
    class ProgramHeader
    {
        /// <summary>
        /// The eight 32-bit words of one entry, stored in the order the constructor reads them.
        /// </summary>
        private P_TYPE pType;
        private UInt32 pOffset;
        private UInt32 pVAddr;
        private UInt32 pPAddr;
        private UInt32 pFilesz;
        private UInt32 pMemsz;
        private P_FLAGS pFlags;
        private UInt32 pAlign;

        /// <summary>
        /// Bits combine, so a value of 5 holds PF_X and PF_R and prints as "PF_X, PF_R"; bits
        /// outside these three are kept and show in the printed value.
        /// </summary>
        [Flags]
        public enum P_FLAGS : UInt32
        {
            PF_X	= 1,
            PF_W	= 2,
            PF_R	= 4
        }
        /// <summary>
        /// The underlying type is Int32, and PT_HIGHPROC is Int32.MaxValue; a type word without a
        /// listed name still casts and prints as its number.
        /// </summary>
        public enum P_TYPE : Int32
        {
            PT_NULL		        = 0,
            PT_LOAD		        = 1,
            PT_DYNAMIC	        = 2,
            PT_INTERP	        = 3,
            PT_NOTE		        = 4,
            PT_SHLIB	        = 5,
            PT_PHDR		        = 6,
            PT_LOPROC	        = 0x70000000,
            PT_HIGHPROC	        = 0x7fffffff
        }

        public P_TYPE PType
        {
            get
            {
                return pType;
            }
        }
        public UInt32 POffset
        {
            get
            {
                return pOffset;
            }
        }
        public UInt32 PVAddr
        {
            get
            {
                return pVAddr;
            }
        }
        public UInt32 PPAddr
        {
           get
            {
                return pPAddr;
            }
        }
        public UInt32 PFilesz
        {
            get
            {
                return pFilesz;
            }
        }
        public UInt32 PMemsz
        {
            get
            {
                return pMemsz;
            }
        }
        public P_FLAGS PFlags
        {
            get
            {
                return pFlags;
            }
        } 
        public UInt32 PAlign
        {
            get
            {
                return pAlign;
            }
        }

        /// <summary>
        /// Reads one entry from the reader's current position; the size check runs before any read,
        /// so a wrong entry size throws without advancing the reader.
        /// </summary>
        public ProgramHeader(BinaryReader r, File f)
        {
            // Exactly eight 4-byte words are read below, so any other entry size from the header
            // would misalign every later entry.
            if(f.Head.EPhEntSize != 32)
            {
                throw new Exception("ELF.ProgramHeader parser: segment header is not 32byte!");

            }
            // ReadU32 yields an unsigned word, and the enum is Int32-based, so words of 0x80000000
            // and above become negative values.
            this.pType = (P_TYPE)(Int32)Binutils.ReadU32(f.Arch.BigEndian, r);
            this.pOffset = Binutils.ReadU32(f.Arch.BigEndian, r);
            this.pVAddr = Binutils.ReadU32(f.Arch.BigEndian, r);
            this.pPAddr = Binutils.ReadU32(f.Arch.BigEndian, r);
            this.pFilesz = Binutils.ReadU32(f.Arch.BigEndian, r);
            this.pMemsz = Binutils.ReadU32(f.Arch.BigEndian, r);
            this.pFlags = (P_FLAGS)Binutils.ReadU32(f.Arch.BigEndian, r);
            this.pAlign = Binutils.ReadU32(f.Arch.BigEndian, r);
            
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(128);
            sb.Append("ProgramHeader ");
            sb.AppendFormat("\r\n\t- pType: {0}", this.pType);
            sb.AppendFormat("\r\n\t- pOffset: 0x{0:x8}", this.pOffset);
            sb.AppendFormat("\r\n\t- pVaddr: 0x{0:x8}", this.pVAddr);
            sb.AppendFormat("\r\n\t- pPaddr: 0x{0:x8}", this.pPAddr);
            sb.AppendFormat("\r\n\t- pFilesz: 0x{0:x8}", this.pFilesz);
            sb.AppendFormat("\r\n\t- pMemsz: 0x{0:x8}", this.pMemsz);
            sb.AppendFormat("\r\n\t- pFlags: {0}", this.pFlags);
            // Alignment is printed in decimal, unlike the hex address and size fields above.
            sb.AppendFormat("\r\n\t- pAlign: {0}", this.pAlign);
            return sb.ToString();
        }

    }

    /// <summary>
    /// Holds entries in table order, with StartAddr and EndAddr filled once by the constructor.
    /// </summary>
    class ProgramHeaderTable : List<ProgramHeader>
    {
        /// <summary>
        /// Inclusive bounds; if no PT_LOAD entry has file content, they stay at UInt32.MaxValue and
        /// 0.
        /// </summary>
        public UInt32 StartAddr;
        public UInt32 EndAddr;
        public ProgramHeaderTable(BinaryReader r, File f)
        {
            r.BaseStream.Seek(f.Head.EPhOff, SeekOrigin.Begin);

            // Reads EPhNum entries one after another, each constructor advancing the reader by 32
            // bytes.
            for(int i=0; i<f.Head.EPhNum; i++)
            {
                this.Add(new ProgramHeader(r, f));
            }
            CheckAddresses();
        }

        /// <summary>
        /// Takes the lowest physical address and the highest last byte over PT_LOAD entries with
        /// nonzero file size. Example: entries at 0x1000 with size 0x200 and at 0x800 with size
        /// 0x10 give StartAddr 0x800 and EndAddr 0x11FF.
        /// </summary>
        private void CheckAddresses()
        {
            StartAddr = UInt32.MaxValue;
            EndAddr = 0;

            for (int i = 0; i < this.Count; i++)
            {
                ProgramHeader ph = this[i];
                if (ph.PFilesz != 0)
                {                    
                    if (ph.PType == ProgramHeader.P_TYPE.PT_LOAD)
                    {
                        if (ph.PPAddr < StartAddr)
                        {
                            StartAddr = ph.PPAddr;
                        }
                        // Subtracting 1 gives the last byte of the file content, so EndAddr is
                        // inclusive.
                        UInt32 end = ph.PPAddr + ph.PFilesz - 1;
                        if(end > EndAddr)
                        {
                            EndAddr = end;
                        }
                    }
                }
            }

        }

        public override string ToString()
        {
            int count = 0;

            StringBuilder sb = new StringBuilder(1024);
            sb.Append(StrUtils.Separator(this.GetType().Name));
            for (count = 0; count < this.Count; count++)
            {
                sb.Append(this[count].ToString());
                sb.Append("\r\n");
            }
            
            // After the loop, count equals the number of entries printed.
            sb.AppendFormat("\r\nNumber of section header: {0:d}\r\n", count);

            return sb.ToString();
        }
    }
}
