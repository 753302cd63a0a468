// Part of the target stand-in: reads the initial values of named symbols from an ELF file (the
// firmware the target runs), for the release, repo and id the target reports.
using System;
using System.IO;
using System.Text;

namespace TargetSim
{
    public partial class ElfSymbols
    {
        private readonly byte[] F;
        private readonly bool Is64, BigEndian;

        public ElfSymbols(string file)
        {
            F = File.ReadAllBytes(file);
            if (F.Length < 52 || F[0] != 0x7F || F[1] != 'E' || F[2] != 'L' || F[3] != 'F') throw new Exception(file + " is no ELF file");
            Is64 = F[4] == 2;
            BigEndian = F[5] == 2;
        }

        private ulong U(long o, int n)
        {
            ulong v = 0;
            for (int i = 0; i < n; i++) v = BigEndian ? (v << 8) | F[o + i] : v | ((ulong)F[o + i] << (8 * i));
            return v;
        }

        private ulong Word(long o) { return U(o, Is64 ? 8 : 4); }

        // section header fields: name 0, type 4, addr 12/16, offset 16/24, size 20/32, link 24/40
        private long Section(int i)
        {
            long shoff = (long)U(Is64 ? 0x28 : 0x20, Is64 ? 8 : 4);
            int shentsize = (int)U(Is64 ? 0x3A : 0x2E, 2);
            return shoff + (long)i * shentsize;
        }

        private long SecOffset(long sh) { return (long)Word(sh + (Is64 ? 24 : 16)); }
        private ulong SecAddr(long sh) { return Word(sh + (Is64 ? 16 : 12)); }
        private long SecSize(long sh) { return (long)Word(sh + (Is64 ? 32 : 20)); }

        /// <summary> The bytes of the symbol's initial value </summary>
        public byte[] Read(string name)
        {
            int shnum = (int)U(Is64 ? 0x3C : 0x30, 2);
            for (int s = 0; s < shnum; s++)
            {
                long sh = Section(s);
                if (U(sh + 4, 4) != 2) continue; // SHT_SYMTAB
                long strtab = SecOffset(Section((int)U(sh + (Is64 ? 40 : 24), 4)));
                int entsize = Is64 ? 24 : 16;
                for (long e = SecOffset(sh); e < SecOffset(sh) + SecSize(sh); e += entsize)
                {
                    long n = strtab + (long)U(e, 4);
                    int len = 0;
                    while (F[n + len] != 0) len++;
                    if (Encoding.ASCII.GetString(F, (int)n, len) != name) continue;
                    ulong value = Is64 ? U(e + 8, 8) : U(e + 4, 4);
                    long size = (long)(Is64 ? U(e + 16, 8) : U(e + 8, 4));
                    long data = Section((int)U(e + (Is64 ? 6 : 14), 2));
                    byte[] b = new byte[size];
                    Array.Copy(F, SecOffset(data) + (long)(value - SecAddr(data)), b, 0, size);
                    return b;
                }
            }
            throw new Exception("Symbol " + name + " not found");
        }

        /// <summary> The symbol's first n bytes as a number, in the file's byte order </summary>
        public uint ReadUInt(string name, int n)
        {
            byte[] b = Read(name);
            uint v = 0;
            for (int i = 0; i < n && i < b.Length; i++) v = BigEndian ? (v << 8) | b[i] : v | ((uint)b[i] << (8 * i));
            return v;
        }
    }
}
