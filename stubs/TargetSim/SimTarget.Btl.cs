// Part of the target stand-in: the bootloader. The target keeps its firmware in a flash image
// (FlashStart..FlashEnd of the settings, loaded from its binary file), reports the release, repo,
// id and check of what the flash holds, and rewrites it through the BTL_* datagrams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Norlania.Com;

namespace TargetSim
{
    public partial class SimTarget
    {
        /// <summary> Flash content, byte-addressed from FlashStart (ELF targets: one byte per address) </summary>
        public byte[] Flash = new byte[0];
        private uint FlashStart, FlashBytes;
        private string ChkType = "NONE";
        private bool BtlCmdExt, BigEndian;
        private long VerAt = -1, RepoAt = -1, IdAt = -1;
        private int IdLen;

        /// <summary> Loads the flash window of target setting prefix k from its binary file </summary>
        private void InitFlash(Dictionary<string, string> ini, string k, string dir)
        {
            BtlCmdExt = Simulator.Get(ini, "Working\\BtlCmdExt", "0") != "0";
            ChkType = Simulator.Get(ini, k + "FlashChkType", "NONE").ToUpper();
            if (ChkType == "NONE") return;
            FlashStart = Convert.ToUInt32(Simulator.Get(ini, k + "FlashStart", "0").Substring(2), 16);
            uint end = Convert.ToUInt32(Simulator.Get(ini, k + "FlashEnd", "0").Substring(2), 16);
            FlashBytes = end - FlashStart + 1;
            ElfSymbols elf = new ElfSymbols(Path.Combine(dir, Simulator.Get(ini, k + "BinaryFileName", "")));
            BigEndian = elf.IsBigEndian;
            Flash = elf.Image(FlashStart, (end | 255) - FlashStart + 1);
            VerAt = Offset(elf, Simulator.Get(ini, k + "SwVersionSym", ""));
            RepoAt = Offset(elf, Simulator.Get(ini, k + "SwRepoSym", ""));
            IdAt = Offset(elf, Simulator.Get(ini, k + "SwIdSym", ""));
            if (IdAt >= 0) IdLen = elf.Read(Simulator.Get(ini, k + "SwIdSym", "")).Length;
            Start();
        }

        /// <summary> Offset in the flash of a symbol, -1 when not named or outside </summary>
        private long Offset(ElfSymbols elf, string sym)
        {
            if (sym == "") return -1;
            long o = (long)elf.Address(sym) - FlashStart;
            return o >= 0 && o < FlashBytes ? o : -1;
        }

        private uint FlashValue(long at, int n)
        {
            uint v = 0;
            for (int i = 0; i < n; i++) v = BigEndian ? (v << 8) | Flash[at + i] : v | ((uint)Flash[at + i] << (8 * i));
            return v;
        }

        /// <summary> Starts the firmware in flash: release, repo, id and check come from what it holds </summary>
        private void Start()
        {
            if (VerAt >= 0) AplRel = (ushort)FlashValue(VerAt, 2);
            if (RepoAt >= 0) AplRepo = FlashValue(RepoAt, 4);
            if (IdAt >= 0) AplId = Encoding.ASCII.GetString(Flash, (int)IdAt, IdLen).Split('\0')[0];
            AplCrc = Check();
        }

        /// <summary> An older firmware: the flash with another release written in it (TargetSim --release) </summary>
        public void SetRelease(ushort rel)
        {
            if (VerAt < 0) throw new Exception(Name + ": the release symbol is not in the flash window");
            for (int i = 0; i < 2; i++) Flash[VerAt + i] = (byte)(rel >> (8 * (BigEndian ? 1 - i : i)));
            Start();
        }

        /// <summary> The check of FlashStart..FlashEnd as Target computes it for FlashChkType </summary>
        private uint Check()
        {
            uint sum = 0, crc;
            switch (ChkType)
            {
                case "CHK16":
                    for (long i = 0; i + 1 < FlashBytes; i += 2) sum += FlashValue(i, 2);
                    return sum & 0xffff;
                case "CHK32":
                    for (long i = 0; i + 3 < FlashBytes; i += 4) sum += FlashValue(i, 4);
                    return sum;
                case "CRC16":
                    return Simulator.Crc16(Flash, (int)FlashBytes);
                case "CRC32":
                    crc = 0xFFFFFFFF;
                    for (long i = 0; i < FlashBytes; i++)
                    {
                        crc ^= Flash[i];
                        for (int b = 0; b < 8; b++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                    }
                    return ~crc;
                default:
                    return 0;
            }
        }

        /// <summary> Replies of the bootloader datagrams; the application knows none of them </summary>
        private byte[] Btl(byte func, byte[] q)
        {
            if (!BtlRunning) return Result(ReplyResult.ERROR_TARGET_UNKNOWN, func == ComV3.Func.BTL_SEND_DATA ? 3 : func == ComV3.Func.BTL_COMPUTE_CRC ? 5 : 1);
            switch (func)
            {
                case ComV3.Func.BTL_START_DOWNLOAD:
                    for (int i = 0; i < Flash.Length; i++) Flash[i] = 0xFF;
                    return Result(ReplyResult.OK, 1);
                case ComV3.Func.BTL_SEND_DATA:
                    int alen = BtlCmdExt ? 4 : 2;
                    uint addr = alen == 4 ? ((uint)Get16(q, 0) << 16) | Get16(q, 2) : Get16(q, 0);
                    ushort len = Get16(q, alen);
                    byte[] p = Result(ReplyResult.OK, 3);
                    long at = (long)addr - FlashStart;
                    if (at < 0 || at + len > Flash.Length || q.Length != alen + 2 + len) p[0] = (byte)ReplyResult.ERROR_NV_BADADDRESS;
                    else
                    {
                        Array.Copy(q, alen + 2, Flash, at, len);
                        Put16(p, 1, len);
                    }
                    return p;
                case ComV3.Func.BTL_COMPUTE_CRC:
                    byte[] c = Result(ReplyResult.OK, 5);
                    Put32(c, 1, Check());
                    return c;
                case ComV3.Func.BTL_END_CMD:
                    Reboot(false);
                    Start();
                    return Result(ReplyResult.OK, 1);
                default: // BTL_CHANGE_BAUDS: the loopback link has no baud rate
                    return Result(ReplyResult.OK, 1);
            }
        }
    }

    public partial class ElfSymbols
    {
        public bool IsBigEndian { get { return BigEndian; } }

        /// <summary> The address of a symbol </summary>
        public ulong Address(string name)
        {
            int shnum = (int)U(Is64 ? 0x3C : 0x30, 2);
            for (int s = 0; s < shnum; s++)
            {
                long sh = Section(s);
                if (U(sh + 4, 4) != 2) continue; // SHT_SYMTAB
                long strtab = SecOffset(Section((int)U(sh + (Is64 ? 40 : 24), 4)));
                for (long e = SecOffset(sh); e < SecOffset(sh) + SecSize(sh); e += Is64 ? 24 : 16)
                {
                    long n = strtab + (long)U(e, 4);
                    int len = 0;
                    while (F[n + len] != 0) len++;
                    if (Encoding.ASCII.GetString(F, (int)n, len) == name) return Is64 ? U(e + 8, 8) : U(e + 4, 4);
                }
            }
            throw new Exception("Symbol " + name + " not found");
        }

        /// <summary> The loadable sections' bytes from start on, size bytes (0xFF where none lies) </summary>
        public byte[] Image(uint start, uint size)
        {
            byte[] img = new byte[size];
            for (int i = 0; i < img.Length; i++) img[i] = 0xFF;
            int shnum = (int)U(Is64 ? 0x3C : 0x30, 2);
            for (int s = 0; s < shnum; s++)
            {
                long sh = Section(s);
                ulong flags = Word(sh + 8);
                // SHF_ALLOC sections with file contents (SHT_NOBITS, 8, has none)
                if ((flags & 2) == 0 || U(sh + 4, 4) == 8 || U(sh + 4, 4) == 0) continue;
                for (long i = 0; i < SecSize(sh); i++)
                {
                    long at = (long)SecAddr(sh) + i - start;
                    if (at >= 0 && at < size) img[at] = F[SecOffset(sh) + i];
                }
            }
            return img;
        }
    }
}
