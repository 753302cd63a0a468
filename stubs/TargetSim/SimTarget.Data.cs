// Part of the target stand-in: the target's memory (the allocated sections of its symbol file, at
// their addresses), the variables that its fast task changes, and the trace buffer that the task
// fills with the channels and trigger that TRACING_SETUP gives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Norlania.Com;

namespace TargetSim
{
    public partial class SimTarget
    {
        // memory: one byte array per allocated section, in the byte order of the symbol file
        private readonly List<KeyValuePair<uint, byte[]>> Memory = new List<KeyValuePair<uint, byte[]>>();
        private bool MemBigEndian;
        public readonly Dictionary<string, uint> SymbolAddr = new Dictionary<string, uint>();
        private readonly Dictionary<string, int> SymbolSize = new Dictionary<string, int>();

        // variables the fast task (period: the first of TaskDeadlines) changes every tick: address, size, step
        private readonly List<Tuple<uint, int, long>> Ramps = new List<Tuple<uint, int, long>>();
        private readonly Stopwatch Clock = Stopwatch.StartNew();
        private long Ticks;
        private double TickUs = 1000;
        private string[] TaskDeadlines = { "0.0001" };

        // trace: channels, trigger and the circular sample buffer
        private int TraceBufferSize;
        private uint[] TrAddr = new uint[0];
        private int[] TrSize = new int[0];
        private byte TrCond, TrCh, TrFlags, TrDecim = 1, TrDecimCnt;
        private ulong TrValue;
        private uint TrPretrig;
        private byte[] TrBuffer;
        private int TrSampleSize, TrNSamples, TrWrite, TrRemaining;
        private long TrCount;
        private double TrLast;
        // logger: channels, task (its period in fast ticks), decimation and the samples taken since it started
        private uint[] LgAddr = new uint[0];
        private long LgTaskTicks = 1;
        private int[] LgSize = new int[0];
        private byte LgDecim = 1, LgDecimCnt, LgStatus;
        private int LgSampleSize;
        private readonly List<byte[]> LgSamples = new List<byte[]>();
        public const int LOGGER_SAMPLES = 10000;
        public const byte TR_OFF = 1, TR_ARMED = 2, TR_WAIT = 3, TR_TRIGGERED = 4, TR_DONE = 5;

        /// <summary> Loads the memory image of the target's symbol file and the ramps "sym[+ofs][/size]:step" of Target n\SimRamps </summary>
        private void LoadMemory(Dictionary<string, string> ini, string k, string dir)
        {
            int.TryParse(Simulator.Get(ini, k + "TracingBufferSize", "4096"), out TraceBufferSize);
            TaskDeadlines = Simulator.Get(ini, k + "TaskDeadlines", "0.0001").Split(',');
            TickUs = double.Parse(TaskDeadlines[0], System.Globalization.CultureInfo.InvariantCulture) * 1e6;
            string bin = Simulator.Get(ini, k + "BinaryFileName", "");
            if (bin == "" || !File.Exists(Path.Combine(dir, bin))) return;
            byte[] f = File.ReadAllBytes(Path.Combine(dir, bin));
            bool is64 = f[4] == 2;
            MemBigEndian = f[5] == 2;
            Func<long, int, ulong> u = (o, n) => {
                ulong v = 0;
                for (int i = 0; i < n; i++) v = MemBigEndian ? (v << 8) | f[o + i] : v | ((ulong)f[o + i] << (8 * i));
                return v;
            };
            int w = is64 ? 8 : 4;
            long shoff = (long)u(is64 ? 0x28 : 0x20, w);
            int shentsize = (int)u(is64 ? 0x3A : 0x2E, 2), shnum = (int)u(is64 ? 0x3C : 0x30, 2);
            for (int s = 0; s < shnum; s++)
            {
                long sh = shoff + s * shentsize;
                uint type = (uint)u(sh + 4, 4);
                ulong flags = u(sh + 8, w);
                uint addr = (uint)u(sh + (is64 ? 16 : 12), w);
                long ofs = (long)u(sh + (is64 ? 24 : 16), w), size = (long)u(sh + (is64 ? 32 : 20), w);
                if ((flags & 2) != 0 && size > 0) // SHF_ALLOC: PROGBITS copied, NOBITS zero
                {
                    byte[] m = new byte[size];
                    if (type != 8) Array.Copy(f, ofs, m, 0, size);
                    Memory.Add(new KeyValuePair<uint, byte[]>(addr, m));
                }
                if (type == 2) // SHT_SYMTAB
                {
                    long strtab = (long)u(shoff + (long)u(sh + (is64 ? 40 : 24), 4) * shentsize + (is64 ? 24 : 16), w);
                    for (long e = ofs; e < ofs + size; e += is64 ? 24 : 16)
                    {
                        long n = strtab + (long)u(e, 4);
                        int len = 0;
                        while (f[n + len] != 0) len++;
                        string name = Encoding.ASCII.GetString(f, (int)n, len);
                        if (name == "") continue;
                        SymbolAddr[name] = (uint)(is64 ? u(e + 8, 8) : u(e + 4, 4));
                        SymbolSize[name] = (int)(is64 ? u(e + 16, 8) : u(e + 8, 4));
                    }
                }
            }
            foreach (string r in Simulator.Get(ini, k + "SimRamps", "").Split(','))
            {
                string[] p = r.Trim().Split(':');
                if (p.Length != 2) continue;
                string[] ss = p[0].Split('/');
                string[] so = ss[0].Split('+');
                uint a = SymbolAddr[so[0]] + (so.Length > 1 ? uint.Parse(so[1]) : 0);
                int size = ss.Length > 1 ? int.Parse(ss[1]) : Math.Min(8, SymbolSize[so[0]]);
                Ramps.Add(Tuple.Create(a, size, long.Parse(p[1])));
            }
        }

        private byte[] Mem(uint addr, int n, out int at)
        {
            foreach (var m in Memory)
                if (addr >= m.Key && (ulong)addr + (ulong)n <= m.Key + (ulong)m.Value.Length)
                {
                    at = (int)(addr - m.Key);
                    return m.Value;
                }
            at = 0;
            return null;
        }

        /// <summary> The n-byte value at addr, null when the address is not in memory </summary>
        public ulong? Peek(uint addr, int n)
        {
            int at;
            byte[] m = Mem(addr, n, out at);
            if (m == null) return null;
            ulong v = 0;
            for (int i = 0; i < n; i++) v = MemBigEndian ? (v << 8) | m[at + i] : v | ((ulong)m[at + i] << (8 * i));
            return v;
        }

        public bool Poke(uint addr, int n, ulong v)
        {
            int at;
            byte[] m = Mem(addr, n, out at);
            if (m == null) return false;
            for (int i = 0; i < n; i++) m[at + (MemBigEndian ? n - 1 - i : i)] = (byte)(v >> (8 * i));
            return true;
        }

        private static ulong GetBE(byte[] b, int o, int n)
        {
            ulong v = 0;
            for (int i = 0; i < n; i++) v = (v << 8) | b[o + i];
            return v;
        }

        private static void PutBE(byte[] b, int o, int n, ulong v)
        {
            for (int i = n - 1; i >= 0; i--, v >>= 8) b[o + i] = (byte)v;
        }

        /// <summary> Runs the fast task for the time passed since the last datagram, and the logger in the task its setup names </summary>
        private void Tick()
        {
            long now = (long)(Clock.Elapsed.TotalMilliseconds * 1000 / TickUs);
            if (now - Ticks > 100000) Ticks = now - 100000;
            for (; Ticks < now; Ticks++)
            {
                foreach (var r in Ramps) Poke(r.Item1, r.Item2, Peek(r.Item1, r.Item2).Value + (ulong)r.Item3);
                if (TracingStatus >= TR_ARMED && TracingStatus <= TR_TRIGGERED && ++TrDecimCnt >= TrDecim)
                {
                    TrDecimCnt = 0;
                    TraceSample();
                }
                if (LgStatus == 1 && Ticks % LgTaskTicks == 0 && ++LgDecimCnt >= LgDecim)
                {
                    LgDecimCnt = 0;
                    byte[] smp = new byte[LgSampleSize];
                    for (int c = 0, o = 0; c < LgAddr.Length; o += LgSize[c++]) PutBE(smp, o, LgSize[c], Peek(LgAddr[c], LgSize[c]).Value);
                    if (LgSamples.Count < LOGGER_SAMPLES) LgSamples.Add(smp);
                }
            }
        }

        // [n:1][(size:1 addr:4) xn] -> R [values]
        private byte[] MemRead(byte[] q)
        {
            int n = q[0], len = 1;
            for (int i = 0; i < n; i++) len += 1 << q[1 + 5 * i];
            byte[] p = Result(ReplyResult.OK, len);
            for (int i = 0, o = 1; i < n; i++)
            {
                int size = 1 << q[1 + 5 * i];
                ulong? v = Peek((uint)GetBE(q, 2 + 5 * i, 4), size);
                if (v == null) return Result(ReplyResult.ERROR_MEMREAD_ARG, len);
                PutBE(p, o, size, v.Value);
                o += size;
            }
            return p;
        }

        // [size:1][addr:4][value:size] -> R [readback:size]
        private byte[] MemWrite(byte[] q)
        {
            int size = 1 << q[0];
            uint addr = (uint)GetBE(q, 1, 4);
            if (!Poke(addr, size, GetBE(q, 5, size))) return Result(ReplyResult.ERROR_MEMWRITE_ARG, 1 + size);
            byte[] p = Result(ReplyResult.OK, 1 + size);
            PutBE(p, 1, size, Peek(addr, size).Value);
            return p;
        }

        // [cond:1][ch:1][flags:1][pretrig:2|4][decim:1][size:1 x8][addr:4 x8][trigger:8] -> R
        private byte[] TraceSetup(byte[] q, int pretrig_len)
        {
            int p = 3 + pretrig_len;
            var addrs = new List<uint>();
            var sizes = new List<int>();
            for (int i = 0; i < ComV3.TRACE_CHANNELS; i++)
            {
                uint a = (uint)GetBE(q, p + 1 + ComV3.TRACE_CHANNELS + 4 * i, 4);
                if (a == 0xFFFFFFFF) continue;
                int size = 1 << q[p + 1 + i];
                if (Peek(a, size) == null) return Result(ReplyResult.ERROR_TRACINGSETUP_VALUES, 1);
                addrs.Add(a);
                sizes.Add(size);
            }
            int ss = 0;
            foreach (int s in sizes) ss += s;
            uint pretrig = (uint)GetBE(q, 3, pretrig_len);
            if (addrs.Count == 0 || q[1] >= addrs.Count || q[0] < 1 || q[0] > 5 || q[p] == 0 || pretrig >= TraceBufferSize / ss)
                return Result(ReplyResult.ERROR_TRACINGSETUP_VALUES, 1);
            TrCond = q[0];
            TrCh = q[1];
            TrFlags = q[2];
            TrPretrig = pretrig;
            TrDecim = q[p];
            TrValue = GetBE(q, p + 1 + 5 * ComV3.TRACE_CHANNELS, 8);
            TrAddr = addrs.ToArray();
            TrSize = sizes.ToArray();
            TrSampleSize = ss;
            TrNSamples = TraceBufferSize / ss;
            TrBuffer = new byte[TrNSamples * ss];
            TracingStatus = TR_OFF;
            return Result(ReplyResult.OK, 1);
        }

        // [ctrl:1 (1=start 2=stop, 0=query)] -> R [status:1]
        private byte[] TraceCtrl(byte ctrl)
        {
            byte[] p = Result(ReplyResult.OK, 2);
            if (ctrl == 1)
            {
                if (TrBuffer == null) p[0] = (byte)ReplyResult.ERROR_TRACINGSETUP_VALUES;
                else
                {
                    TrCount = 0;
                    TrWrite = 0;
                    TrDecimCnt = 0;
                    TracingStatus = TR_ARMED;
                }
            }
            else if (ctrl == 2) TracingStatus = TR_OFF;
            p[1] = TracingStatus;
            return p;
        }

        /// <summary> The channel's value as a number, compared as the setup's flags say (1 float, 2 signed) </summary>
        private double AsNumber(ulong raw, int size)
        {
            if ((TrFlags & 1) != 0)
                return size == 8 ? BitConverter.Int64BitsToDouble((long)raw) : BitConverter.ToSingle(BitConverter.GetBytes((uint)raw), 0);
            if ((TrFlags & 2) != 0)
                return size == 8 ? (long)raw : (long)(raw << (64 - 8 * size)) >> (64 - 8 * size);
            return size == 8 ? raw : raw & ((1UL << (8 * size)) - 1);
        }

        private void TraceSample()
        {
            int o = TrWrite * TrSampleSize;
            double trig = 0;
            for (int c = 0; c < TrAddr.Length; c++)
            {
                ulong v = Peek(TrAddr[c], TrSize[c]).Value;
                PutBE(TrBuffer, o, TrSize[c], v);
                o += TrSize[c];
                if (c == TrCh) trig = AsNumber(v, TrSize[c]);
            }
            TrWrite = (TrWrite + 1) % TrNSamples;
            TrCount++;
            double tv = AsNumber(TrValue, TrSize[TrCh]);
            bool first = TracingStatus == TR_ARMED;
            if (TracingStatus == TR_ARMED && TrCount > TrPretrig) TracingStatus = TR_WAIT;
            if (TracingStatus == TR_WAIT && (TrCond == 1 || TrCond == 4 && trig == tv || TrCond == 5 && trig != tv
                || !first && TrCond == 2 && TrLast < tv && trig >= tv || !first && TrCond == 3 && TrLast > tv && trig <= tv))
            {
                TracingStatus = TR_TRIGGERED;
                TrRemaining = TrNSamples - (int)TrPretrig;
            }
            TrLast = trig;
            if (TracingStatus == TR_TRIGGERED && --TrRemaining <= 0)
            {
                // oldest sample first: the trigger sample is at index TrPretrig
                byte[] lin = new byte[TrBuffer.Length];
                int split = TrWrite * TrSampleSize;
                Array.Copy(TrBuffer, split, lin, 0, TrBuffer.Length - split);
                Array.Copy(TrBuffer, 0, lin, TrBuffer.Length - split, split);
                TrBuffer = lin;
                TracingStatus = TR_DONE;
            }
        }

        // [start:2|4][n:2|4][clear:1] -> R [n samples]
        private byte[] TraceDownload(uint start, uint n, bool clear)
        {
            int len = 1 + (int)n * TrSampleSize;
            if (TracingStatus != TR_DONE || start + n > TrNSamples) return Result(ReplyResult.ERROR_TRACINGDOWNLOAD_SIZE, len);
            byte[] p = Result(ReplyResult.OK, len);
            Array.Copy(TrBuffer, start * TrSampleSize, p, 1, n * TrSampleSize);
            if (clear) TracingStatus = TR_OFF;
            return p;
        }

        // [task:1][decim:1][n:1][size:1 xn][addr:4 xn] -> R [sample_size:1][n_samples:4]
        private byte[] LoggerSetup(byte[] q)
        {
            int n = q[2];
            var addrs = new uint[n];
            var sizes = new int[n];
            int ss = 0;
            for (int i = 0; i < n; i++)
            {
                sizes[i] = 1 << q[3 + i];
                addrs[i] = (uint)GetBE(q, 3 + n + 4 * i, 4);
                if (Peek(addrs[i], sizes[i]) == null) return Result(ReplyResult.ERROR_LOGGERSETUP_VALUES, 6);
                ss += sizes[i];
            }
            if (n == 0 || q[0] >= TaskDeadlines.Length || q[1] == 0 || ss > 255) return Result(ReplyResult.ERROR_LOGGERSETUP_VALUES, 6);
            LgAddr = addrs;
            LgSize = sizes;
            LgTaskTicks = Math.Max(1, (long)Math.Round(double.Parse(TaskDeadlines[q[0]], System.Globalization.CultureInfo.InvariantCulture) * 1e6 / TickUs));
            LgDecim = q[1];
            LgSampleSize = ss;
            LgStatus = 0;
            byte[] p = Result(ReplyResult.OK, 6);
            p[1] = (byte)ss;
            PutBE(p, 2, 4, LOGGER_SAMPLES);
            return p;
        }

        // [ctrl:1 (1=start 2=stop)] -> R [status:1]
        private byte[] LoggerCtrl(byte ctrl)
        {
            if (ctrl == 1 && LgSampleSize > 0)
            {
                LgSamples.Clear();
                LgDecimCnt = 0;
                LgStatus = 1;
            }
            else if (ctrl == 2) LgStatus = 0;
            byte[] p = Result(ReplyResult.OK, 2);
            p[1] = LgStatus;
            return p;
        }

        // [ack_sample:4][n_samples:4] -> R [nbyte_sent:2][total_samples:4][data: nbyte asked]
        private byte[] LoggerDownload(uint ack, uint n)
        {
            byte[] p = Result(ReplyResult.OK, 7 + (int)n * LgSampleSize);
            int sent = 0;
            for (long s = ack; s < LgSamples.Count && s < ack + n; s++, sent++)
                Array.Copy(LgSamples[(int)s], 0, p, 7 + sent * LgSampleSize, LgSampleSize);
            PutBE(p, 1, 2, (ulong)(sent * LgSampleSize));
            PutBE(p, 3, 4, (ulong)LgSamples.Count);
            return p;
        }
    }
}
