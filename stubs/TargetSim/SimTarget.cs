// Stand-in for one target device: the state it keeps and its answers to the datagrams of
// ComV3.Func (payloads without address, function and CRC).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Norlania.Com;

namespace TargetSim
{
    public partial class SimTarget
    {
        public readonly byte Address;
        public readonly string Name;

        // configuration (TargetConf / TargetConf2)
        public ushort ProductID = 0x4E4C;
        public ushort BtlRel = 100;
        public uint BtlRepo = 1;
        public ushort AplRel = 1000;
        public uint AplRepo;
        public uint AplCrc;
        public string AplId = "";
        public bool BtlRunning;

        // status
        public byte UserLevel;
        public ushort AlarmCode;
        public ushort MachineStatus = 1;
        public byte TracingStatus = 1; // OFF
        public readonly byte[] StatusData, ProcId, OemData, ParInfoData;
        private readonly DateTime Boot = DateTime.Now;

        // user levels: password of each level ("" = free)
        public readonly string[] Passwords;
        public ushort Seed;
        private readonly Random Rnd = new Random();

        // modbus registers
        public readonly ushort RelRegister, PidRegister;
        public readonly Dictionary<ushort, ushort> Registers = new Dictionary<ushort, ushort>();

        /// <summary> Register that sends the target to its bootloader when 0xB007 is written </summary>
        public const ushort REG_GO_BTL = 45;

        /// <summary> Target number n (1..) of the settings; symbol values from its binary file when named </summary>
        public SimTarget(Dictionary<string, string> ini, int n, string dir)
        {
            string k = "Target" + n + "\\";
            Name = Simulator.Get(ini, k + "Name", "Target" + n);
            Address = byte.Parse(Simulator.Get(ini, k + "SerialAddress", n.ToString()));
            StatusData = new byte[int.Parse(Simulator.Get(ini, k + "StatusDataLength", "32"))];
            ProcId = new byte[int.Parse(Simulator.Get(ini, k + "ProcIdDataLength", "16"))];
            OemData = new byte[int.Parse(Simulator.Get(ini, k + "OemDataLength", "250"))];
            ParInfoData = new byte[int.Parse(Simulator.Get(ini, k + "ParInfoDataLength", "0"))];
            for (int i = 0; i < ProcId.Length; i++) ProcId[i] = (byte)(Address + i);
            RelRegister = ParseU16(Simulator.Get(ini, k + "RelMdbRegister", "475"));
            PidRegister = ParseU16(Simulator.Get(ini, k + "PidMdbRegister", "476"));
            Passwords = Simulator.Get(ini, k + "ULPasswords", ",,,").Split(',');
            for (int i = 0; i < Passwords.Length; i++) Passwords[i] = Passwords[i].Trim();
            StatusInit(ini, k);
            LoadLists(ini, k);
            UlInit(ini, k, dir);
            LoadMemory(ini, k, dir);

            string ver = Simulator.Get(ini, k + "SwVersionSym", "");
            string repo = Simulator.Get(ini, k + "SwRepoSym", "");
            string id = Simulator.Get(ini, k + "SwIdSym", "");
            if (ver != "" || repo != "" || id != "")
            {
                ElfSymbols elf = new ElfSymbols(Path.Combine(dir, Simulator.Get(ini, k + "BinaryFileName", "")));
                if (ver != "") AplRel = (ushort)elf.ReadUInt(ver, 2);
                if (repo != "") AplRepo = elf.ReadUInt(repo, 4);
                if (id != "") AplId = Encoding.ASCII.GetString(elf.Read(id)).TrimEnd('\0');
            }
            InitFlash(ini, k, dir);
            LoadParams(ini, n, dir);
        }

        private static ushort ParseU16(string s)
        {
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt16(s.Substring(2), 16) : ushort.Parse(s);
        }

        private static void Put16(byte[] b, int o, int v) { b[o] = (byte)(v >> 8); b[o + 1] = (byte)v; }
        private static void Put32(byte[] b, int o, uint v) { Put16(b, o, (int)(v >> 16)); Put16(b, o + 2, (int)(v & 0xffff)); }
        private static ushort Get16(byte[] b, int o) { return (ushort)((b[o] << 8) | b[o + 1]); }

        private static byte[] Result(ReplyResult r, int len)
        {
            byte[] p = new byte[len];
            p[0] = (byte)r;
            return p;
        }

        /// <summary> Reply payload to a request payload (R first), null when the function is unknown or the request malformed </summary>
        public byte[] Handle(byte func, byte[] q)
        {
            try
            {
                Tick();
                switch (func)
                {
                    case ComV3.Func.TARGET_CONF2: return Conf2();
                    case ComV3.Func.TARGET_CONF: return Conf();
                    case ComV3.Func.TARGET_STATUS: return Status(q[0], (StatusDataFormat)q[1], 0, 7, null);
                    case ComV3.Func.TARGET_STATUS2: return Status(q[2], (StatusDataFormat)q[3], Get16(q, 0), 10, q);
                    case ComV3.Func.TARGET_STATUS_PRESET2: return Preset((StatusDataFormat)q[0], Get16(q, 1), q[3], q, 4);
                    case ComV3.Func.TARGET_STATUS_PRESET: return Preset(StatusDataFormat.StatusData, 0, q[0], q, 1);
                    case ComV3.Func.SET_USER_LEVEL: return SetUserLevel(q);
                    case ComV3.Func.TARGET_CMD: return Command(q);
                    case ComV3.Func.GET_UL_CHALLENGE: return UlChallenge(q);
                    case ComV3.Func.SET_UL_TOKEN: return UlToken(q);
                    case ComV3.Func.READ_HOLDING: return ReadHolding(Get16(q, 0), q[2]);
                    case ComV3.Func.PRESET_SINGLE_REG: return WriteRegs(Get16(q, 0), 1, q, 2, ComV3.Func.PRESET_SINGLE_REG);
                    case ComV3.Func.WRITE_REGS: return WriteRegs(Get16(q, 0), q[2], q, 3, ComV3.Func.WRITE_REGS);
                    case ComV3.Func.BTL_CHANGE_BAUDS:
                    case ComV3.Func.BTL_START_DOWNLOAD:
                    case ComV3.Func.BTL_SEND_DATA:
                    case ComV3.Func.BTL_COMPUTE_CRC:
                    case ComV3.Func.BTL_END_CMD: return Btl(func, q);
                    case ComV3.Func.HIL_REQ_CNF: return HilReqCnf(q);
                    case ComV3.Func.HIL_GET_DATA: return HilGetData(q);
                    case ComV3.Func.PARAM16_READ_DATA: return ParamRead(q, 2);
                    case ComV3.Func.PARAM32_READ_DATA: return ParamRead(q, 4);
                    case ComV3.Func.PARAM16_WRITE_VALUE: return ParamWrite(q, 2);
                    case ComV3.Func.PARAM32_WRITE_VALUE: return ParamWrite(q, 4);
                    case ComV3.Func.NV_CMD: return NvCommand(q[0]);
                    case ComV3.Func.NV_DUMP: return NvDump(q);
                    case ComV3.Func.NV_RESTORE: return NvRestore(q);
                    case ComV3.Func.TARGET_RT_INFO: return RtInfo(q[0], q[1], false);
                    case ComV3.Func.TARGET_RT_INFO2: return RtInfo(q[0], q[1], true);
                    case ComV3.Func.LIST_CMD: return ListCmd(q);
                    case ComV3.Func.LIST16_READ_DATA: return ListRead(q, 2);
                    case ComV3.Func.LIST8_READ_DATA: return ListRead(q, 1);
                    case ComV3.Func.MEMORY_READ: return MemRead(q);
                    case ComV3.Func.MEMORY_WRITE: return MemWrite(q);
                    case ComV3.Func.TRACING_SETUP: return TraceSetup(q, 2);
                    case ComV3.Func.TRACING_SETUP32: return TraceSetup(q, 4);
                    case ComV3.Func.TRACING_CTRL: return TraceCtrl(q[0]);
                    case ComV3.Func.TRACING_DOWNLOAD: return TraceDownload(Get16(q, 0), Get16(q, 2), q[4] != 0);
                    case ComV3.Func.TRACING_DOWNLOAD32: return TraceDownload((uint)GetBE(q, 0, 4), (uint)GetBE(q, 4, 4), q[8] != 0);
                    case ComV3.Func.LOGGER_SETUP: return LoggerSetup(q);
                    case ComV3.Func.LOGGER_CTRL: return LoggerCtrl(q[0]);
                    case ComV3.Func.LOGGER_DOWNLOAD: return LoggerDownload((uint)GetBE(q, 0, 4), (uint)GetBE(q, 4, 4));
                    default: return null;
                }
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        private byte Flags()
        {
            return (byte)((BtlRunning ? ComV3.CONF_BTL_RUNNING : 0) | ComV3.CONF_APL_VALID);
        }

        private byte[] Conf2()
        {
            byte[] p = Result(ReplyResult.OK, ComV3.TARGET_CONF2_LEN);
            Put16(p, 1, ProductID);
            Put16(p, 3, BtlRel);
            Put32(p, 5, BtlRepo);
            Put16(p, 9, AplRel);
            Put32(p, 11, AplRepo);
            Put32(p, 15, AplCrc);
            p[19] = Flags();
            byte[] id = Encoding.ASCII.GetBytes(AplId);
            Array.Copy(id, 0, p, 20, Math.Min(id.Length, 16));
            return p;
        }

        private byte[] Conf()
        {
            byte[] p = Result(ReplyResult.OK, ComV3.TARGET_CONF_LEN);
            Put16(p, 1, AplRel);
            Put32(p, 3, AplRepo);
            Put32(p, 7, AplCrc);
            p[11] = Flags();
            return p;
        }

        /// <summary> The bytes of a status data format (the clock formats are made now) </summary>
        private byte[] Source(StatusDataFormat fmt)
        {
            switch (fmt)
            {
                case StatusDataFormat.StatusData:
                case StatusDataFormat.Status1Data: return StatusData;
                case StatusDataFormat.ProcId: return ProcId;
                case StatusDataFormat.OemData: return OemData;
                case StatusDataFormat.ParInfoData: return ParInfoData;
                case StatusDataFormat.Ns_32bit:
                case StatusDataFormat.Bin_16byte:
                case StatusDataFormat.Bcd_16byte: return Rtc(fmt);
                default: return null;
            }
        }

        private byte[] Status(byte nbyte, StatusDataFormat fmt, int ofs, int head, byte[] q2)
        {
            byte[] p = new byte[head + nbyte];
            byte[] src = Source(fmt);
            if (src == null || ofs + nbyte > src.Length)
            {
                p[0] = (byte)ReplyResult.ERROR_TARGET_UNKNOWN;
                return p;
            }
            // uptime in seconds in the first 4 status bytes
            if (fmt == StatusDataFormat.StatusData && src.Length >= 4) Put32(src, 0, (uint)(DateTime.Now - Boot).TotalSeconds);
            int h = 1;
            if (q2 != null)
            {
                Put16(p, 1, ofs);
                p[3] = (byte)fmt;
                h = 4;
            }
            p[h] = UserLevel;
            Put16(p, h + 1, AlarmCode);
            Put16(p, h + 3, MachineStatus);
            p[h + 5] = TracingStatus;
            Array.Copy(src, ofs, p, h + 6, nbyte);
            return p;
        }

        private byte[] Preset(StatusDataFormat fmt, int ofs, byte nbyte, byte[] q, int at)
        {
            byte[] p = Result(ReplyResult.OK, 2);
            p[1] = nbyte;
            byte[] dst = fmt == StatusDataFormat.StatusData || fmt == StatusDataFormat.OemData ? Source(fmt) : null;
            if (IsRtc(fmt) && at + nbyte <= q.Length) p[0] = (byte)PresetRtc(fmt, nbyte, q, at);
            else if (dst == null) p[0] = (byte)ReplyResult.ERROR_TARGET_PRESET_WRONGFRMT;
            else if (ofs + nbyte > dst.Length || at + nbyte > q.Length) p[0] = (byte)ReplyResult.ERROR_TARGET_PRESET_WRONGLEN;
            else Array.Copy(q, at, dst, ofs, nbyte);
            return p;
        }

        private byte[] SetUserLevel(byte[] q)
        {
            byte ul = q[0];
            ushort seed = Get16(q, 1);
            string pwd = Encoding.ASCII.GetString(q, 3, ComV3.UL_PWD_LEN).TrimEnd('\0');
            if (ul >= Passwords.Length) return Result(ReplyResult.ERROR_WRONG_UL_VALUE, 1);
            if (Passwords[ul] != "" && (pwd != Passwords[ul] || seed != Seed)) return Result(ReplyResult.ERROR_WRONG_UL_PASSWORD, 1);
            UserLevel = ul;
            Seed = 0;
            return Result(ReplyResult.OK, 1);
        }

        /// <summary> TargetCmd sub-codes (Target.TargetCmdType) </summary>
        private const byte SET_USER_ALARM = 0x01, SET_USER_EVENT = 0x02, CLEAR_ALARMS = 0x03, CLEAR_RT_INFO = 0x0B,
            REBOOT = 0x15, REBOOT_AND_STAY = 0x16, GEN_SEED = 0x1f, SET_UL_WDGTIME = 0x20;

        /// <summary> Alarm code set by SET_USER_ALARM (the value sent when not 0) and by SET_USER_EVENT </summary>
        public const ushort USER_ALARM = 0x0100, USER_EVENT = 0x0200;

        private byte[] Command(byte[] q)
        {
            byte cmd = q[0];
            byte len = q[1];
            byte[] p = Result(ReplyResult.OK, 2 + len);
            p[1] = cmd;
            uint arg = 0;
            for (int i = 0; i < len; i++) arg = (arg << 8) | q[2 + i];
            switch (cmd)
            {
                case SET_USER_ALARM: AlarmCode = arg != 0 ? (ushort)arg : USER_ALARM; break;
                case SET_USER_EVENT: if (AlarmCode == 0) AlarmCode = USER_EVENT; break;
                case CLEAR_ALARMS: AlarmCode = 0; break;
                case CLEAR_RT_INFO: ClearRtInfo(); break;
                case REBOOT: Reboot(false); break;
                case REBOOT_AND_STAY: Reboot(true); break;
                case GEN_SEED:
                    Seed = (ushort)Rnd.Next(1, 0x10000);
                    if (len >= 2) Put16(p, 2, Seed);
                    break;
                case SET_UL_WDGTIME: break;
                case EXCHANGE_KEYS_32: case EXCHANGE_KEYS_512: KeyExchange(cmd, q, p); break;
                default: p[0] = (byte)ReplyResult.ERROR_TARGET_UNKNOWN; break;
            }
            ListEvent(cmd);
            return p;
        }

        private void Reboot(bool stay_in_btl)
        {
            BtlRunning = stay_in_btl;
            UserLevel = 0;
            AlarmCode = 0;
            Seed = 0;
        }

        private ushort Register(ushort reg)
        {
            if (reg == RelRegister) return BtlRunning ? BtlRel : AplRel;
            if (reg == PidRegister) return ProductID;
            ushort v;
            return Registers.TryGetValue(reg, out v) ? v : (ushort)0;
        }

        private byte[] ReadHolding(ushort reg, byte n)
        {
            byte[] p = Result(ReplyResult.OK, 4 + 2 * n);
            Put16(p, 1, reg);
            p[3] = n;
            for (int i = 0; i < n; i++) Put16(p, 4 + 2 * i, Register((ushort)(reg + i)));
            return p;
        }

        private byte[] WriteRegs(ushort reg, int n, byte[] q, int at, byte func)
        {
            for (int i = 0; i < n; i++)
            {
                ushort v = Get16(q, at + 2 * i);
                if (reg + i == REG_GO_BTL && v == 0xB007) Reboot(true);
                else Registers[(ushort)(reg + i)] = v;
            }
            if (func == ComV3.Func.PRESET_SINGLE_REG)
            {
                byte[] e = Result(ReplyResult.OK, 5);
                Array.Copy(q, 0, e, 1, 4);
                return e;
            }
            byte[] p = Result(ReplyResult.OK, 4);
            Put16(p, 1, reg);
            p[3] = (byte)n;
            return p;
        }
    }
}
