// Stand-in for one target device, status screen part: its non volatile (NV) area that it dumps,
// restores and erases (the erase takes a while and reports its progress), the run-time figures of
// its tasks, and its real time clock (read and set through the status data formats).
using System;
using System.Collections.Generic;
using Norlania.Com;

namespace TargetSim
{
    public partial class SimTarget
    {
        // NV area: addresses NvStart..NvStart+Nv.Length-1 (DataFlashStart..DataFlashEnd of the settings)
        public uint NvStart;
        public byte[] Nv = new byte[0];

        /// <summary> Duration of an erase of the whole area </summary>
        public int NvEraseMs = 1500;

        /// <summary> NvCmd status: 0 idle, 1 erase in progress, 2 erase done, 3 error </summary>
        private byte NvState;
        private DateTime NvEraseStart;

        // tasks: period in timer ticks, last and longest run time, stack use
        public uint[] TaskPeriod = new uint[0];
        public uint[] TaskMaxLen = new uint[0];
        public uint StackSize = 1024;

        /// <summary> Offset of the clock from the PC clock (moved by a preset of the clock) </summary>
        public TimeSpan RtcOffset;

        private void StatusInit(Dictionary<string, string> ini, string k)
        {
            NvStart = Hex(Simulator.Get(ini, k + "DataFlashStart", "0x0"));
            uint end = Hex(Simulator.Get(ini, k + "DataFlashEnd", "0x0"));
            if (end > NvStart) Nv = new byte[end - NvStart + 1];
            for (int i = 0; i < Nv.Length; i++) Nv[i] = 0xFF;

            double freq = double.Parse(Simulator.Get(ini, k + "TaskTimerFreq", "1000000"), System.Globalization.CultureInfo.InvariantCulture);
            string[] dl = Simulator.Get(ini, k + "TaskDeadlines", "0.0001").Split(',');
            TaskPeriod = new uint[dl.Length];
            TaskMaxLen = new uint[dl.Length];
            for (int i = 0; i < dl.Length; i++)
                TaskPeriod[i] = (uint)(Math.Abs(double.Parse(dl[i].Trim(), System.Globalization.CultureInfo.InvariantCulture)) * freq);
        }

        private static uint Hex(string s)
        {
            return Convert.ToUInt32(s.Substring(2), 16);
        }

        #region --- NV area ---

        /// <summary> Ends an erase whose time is over </summary>
        private void NvPoll()
        {
            if (NvState != 1 || (DateTime.Now - NvEraseStart).TotalMilliseconds < NvEraseMs) return;
            for (int i = 0; i < Nv.Length; i++) Nv[i] = 0xFF;
            NvState = 2;
        }

        /// <summary> [cmd] -> R [cmd][data1][data2]: FORMAT starts the erase, QUERY_STATUS gives state and percent, CLEAR_STATUS ends </summary>
        private byte[] NvCommand(byte cmd)
        {
            byte[] p = Result(ReplyResult.OK, 4);
            p[1] = cmd;
            NvPoll();
            if (Nv.Length == 0) p[0] = (byte)ReplyResult.ERROR_NV_DISABLED;
            else if (cmd == 0x01)
            {
                if (NvState == 1) p[0] = (byte)ReplyResult.ERROR_NV_BUSY;
                else
                {
                    NvState = 1;
                    NvEraseStart = DateTime.Now;
                }
            }
            else if (cmd == 0x02)
            {
                p[2] = NvState;
                p[3] = (byte)(NvState == 1 ? (DateTime.Now - NvEraseStart).TotalMilliseconds * 100 / NvEraseMs : NvState == 2 ? 100 : 0);
            }
            else if (cmd == 0x03)
            {
                if (NvState == 1) p[0] = (byte)ReplyResult.ERROR_NV_BUSY;
                else NvState = 0;
            }
            else p[0] = (byte)ReplyResult.ERROR_TARGET_UNKNOWN;
            return p;
        }

        /// <summary> The result of an access to nbyte bytes at addr </summary>
        private ReplyResult NvAccess(uint addr, int nbyte)
        {
            NvPoll();
            if (Nv.Length == 0) return ReplyResult.ERROR_NV_DISABLED;
            if (NvState == 1) return ReplyResult.ERROR_NV_BUSY;
            if (addr < NvStart || addr - NvStart + nbyte > Nv.Length) return ReplyResult.ERROR_NV_BADADDRESS;
            return ReplyResult.OK;
        }

        /// <summary> [addr:4][nbyte:2] -> R [data:nbyte] </summary>
        private byte[] NvDump(byte[] q)
        {
            uint addr = Get32(q, 0);
            int nbyte = Get16(q, 4);
            byte[] p = Result(NvAccess(addr, nbyte), 1 + nbyte);
            if (p[0] == 0) Array.Copy(Nv, addr - NvStart, p, 1, nbyte);
            return p;
        }

        /// <summary> [addr:4][nbyte:2][data:nbyte] -> R </summary>
        private byte[] NvRestore(byte[] q)
        {
            uint addr = Get32(q, 0);
            int nbyte = Get16(q, 4);
            byte[] p = Result(NvAccess(addr, nbyte), 1);
            if (p[0] == 0) Array.Copy(q, 6, Nv, addr - NvStart, nbyte);
            return p;
        }

        private static uint Get32(byte[] b, int o) { return ((uint)Get16(b, o) << 16) | Get16(b, o + 2); }

        #endregion

        #region --- tasks ---

        /// <summary> Last run time of task i: a load of 10..40% of its period that moves with the clock </summary>
        private uint TaskLastLen(int i)
        {
            uint len = (uint)(TaskPeriod[i] * (10 + (DateTime.Now.Millisecond + 7 * i) % 31) / 100);
            if (len > TaskMaxLen[i]) TaskMaxLen[i] = len;
            return len;
        }

        private uint StackUsage(int i) { return (uint)(StackSize / 4 + 32 * i); }

        /// <summary> [start][n] -> R [start][n][figures xn], each figure of size 2 (RtInfo) or 4 (RtInfo2) </summary>
        private byte[] RtInfo(byte start, byte n, bool ext)
        {
            int size = ext ? 20 : 6;
            byte[] p = Result(ReplyResult.OK, 3 + size * n);
            p[1] = start;
            p[2] = n;
            if (start + n > TaskPeriod.Length)
            {
                p[0] = (byte)ReplyResult.ERROR_TARGET_TASK_NUMBER;
                return p;
            }
            for (int i = 0; i < n; i++)
            {
                int t = start + i;
                uint[] f = { TaskPeriod[t], TaskLastLen(t), TaskMaxLen[t], StackUsage(t), StackSize };
                for (int j = 0; j < size / (ext ? 4 : 2); j++)
                {
                    if (ext) Put32(p, 3 + size * i + 4 * j, f[j]);
                    else Put16(p, 3 + size * i + 2 * j, (int)Math.Min(f[j], 0xFFFF));
                }
            }
            return p;
        }

        private void ClearRtInfo()
        {
            for (int i = 0; i < TaskMaxLen.Length; i++) TaskMaxLen[i] = 0;
        }

        #endregion

        #region --- real time clock ---

        private static readonly DateTime T0 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static bool IsRtc(StatusDataFormat fmt)
        {
            return fmt == StatusDataFormat.Ns_32bit || fmt == StatusDataFormat.Bin_16byte || fmt == StatusDataFormat.Bcd_16byte;
        }

        private static byte Bcd(int v) { return (byte)((v / 10) * 16 + v % 10); }

        private static int Bin(byte b, bool bcd) { return bcd ? (b >> 4) * 10 + (b & 0xF) : b; }

        /// <summary> The clock in a format: Ns_32bit nanoseconds since 2000-01-01 UTC (u64 little-endian);
        /// Bin/Bcd_16byte local time: hour, minute, second at 0..2, weekday (1..7) at 8, month, day, year-2000 at 9..11 </summary>
        private byte[] Rtc(StatusDataFormat fmt)
        {
            byte[] b = new byte[16];
            if (fmt == StatusDataFormat.Ns_32bit)
            {
                ulong ns = (ulong)(DateTime.UtcNow + RtcOffset - T0).Ticks * 100;
                for (int i = 0; i < 8; i++) b[i] = (byte)(ns >> (8 * i));
                return b;
            }
            DateTime t = DateTime.Now + RtcOffset;
            bool bcd = fmt == StatusDataFormat.Bcd_16byte;
            int[] f = { t.Hour, t.Minute, t.Second };
            for (int i = 0; i < 3; i++) b[i] = bcd ? Bcd(f[i]) : (byte)f[i];
            b[8] = (byte)(t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek);
            f = new[] { t.Month, t.Day, t.Year - 2000 };
            for (int i = 0; i < 3; i++) b[9 + i] = bcd ? Bcd(f[i]) : (byte)f[i];
            return b;
        }

        /// <summary> Sets the clock from nbyte bytes at q[at] in a clock format </summary>
        private ReplyResult PresetRtc(StatusDataFormat fmt, byte nbyte, byte[] q, int at)
        {
            if (nbyte != 16) return ReplyResult.ERROR_TARGET_PRESET_WRONGLEN;
            try
            {
                if (fmt == StatusDataFormat.Ns_32bit)
                {
                    ulong ns = 0;
                    for (int i = 7; i >= 0; i--) ns = (ns << 8) | q[at + i];
                    RtcOffset = T0.AddTicks((long)(ns / 100)) - DateTime.UtcNow;
                    return ReplyResult.OK;
                }
                bool bcd = fmt == StatusDataFormat.Bcd_16byte;
                DateTime t = new DateTime(2000 + Bin(q[at + 11], bcd), Bin(q[at + 9], bcd), Bin(q[at + 10], bcd),
                    Bin(q[at], bcd), Bin(q[at + 1], bcd), Bin(q[at + 2], bcd));
                RtcOffset = t - DateTime.Now;
                return ReplyResult.OK;
            }
            catch (ArgumentOutOfRangeException)
            {
                return ReplyResult.ERROR_TARGET_PRESET_UNKNOWN;
            }
        }

        #endregion
    }
}
