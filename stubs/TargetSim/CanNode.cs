// Stand-in for a CANopen drive (CiA 402) on the loopback CAN bus of stubs/CanBus.cs: it listens on
// the bus port, sends its heartbeat to every channel that has opened on the bus, and answers
// expedited SDO requests on a few objects; controlword writes drive the CiA 402 state machine.
// ServeSerial puts the drive also on a serial line, the far end of the CoA radio link (packets as
// src/CanOpenViewer/CoaMedium.cs lays them out, on its radio channel and address).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Stubs;

namespace TargetSim
{
    public class CanNode : IDisposable
    {
        public enum State { SwitchOnDisabled, ReadyToSwitchOn, SwitchedOn, OperationEnabled, QuickStopActive, Fault }
        /// <summary> Statusword bits of each state (with voltage enabled where the drive is powered) </summary>
        static readonly ushort[] StateBits = { 0x0040, 0x0031, 0x0033, 0x0037, 0x0017, 0x0008 };

        /// <summary> Object sizes in bytes (all sub-index 0) </summary>
        static readonly Dictionary<ushort, int> Sizes = new Dictionary<ushort, int> {
            { 0x1000, 4 }, { 0x1017, 2 }, { 0x6040, 2 }, { 0x6041, 2 }, { 0x6060, 1 }, { 0x6061, 1 }, { 0x6064, 4 },
            { 0x606C, 4 }, { 0x6071, 2 }, { 0x6077, 2 }, { 0x607A, 4 }, { 0x6098, 1 }, { 0x60FF, 4 } };
        static readonly HashSet<ushort> ReadOnly = new HashSet<ushort> { 0x1000, 0x6041, 0x6061, 0x6064, 0x606C, 0x6077 };

        public readonly byte NodeId;
        public ushort HeartbeatMs = 1000;
        public State Cia402 = State.SwitchOnDisabled;
        public ushort Controlword;
        public sbyte Mode, HomingMethod;
        public int TargetPos, TargetVel, VelActual;
        public short TargetTrq, TrqActual;
        public double Position;
        bool Homed;
        DateTime LastMotion = DateTime.Now;

        readonly UdpClient Udp;
        readonly Thread Worker;
        Thread SerialWorker;
        volatile bool Running = true;
        /// <summary> The channels that have opened on the bus (latest 16) </summary>
        readonly List<IPEndPoint> Peers = new List<IPEndPoint>();

        public int Port { get { return ((IPEndPoint)Udp.Client.LocalEndPoint).Port; } }

        /// <summary> Node node_id on the bus port (CanBus.BusPort if null, 0 = any free port) </summary>
        public CanNode(byte node_id, int? port = null)
        {
            NodeId = node_id;
            Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port ?? CanBus.BusPort));
            Worker = new Thread(Serve) { IsBackground = true, Name = "CanNode" };
            Worker.Start();
        }

        public void Dispose()
        {
            Running = false;
            Udp.Close();
            Worker.Join(1000);
            SerialWorker?.Join(1000);
        }

        public ushort Statusword
        {
            get
            {
                int sw = StateBits[(int)Cia402] | 0x0200;              // remote
                if (Mode != 6 || Homed) sw |= 0x0400;                  // target reached
                if (Mode == 6 && Homed) sw |= 0x1000;                  // homing attained
                return (ushort)sw;
            }
        }

        private void Serve()
        {
            DateTime last_hb = DateTime.MinValue;
            while (Running)
            {
                try
                {
                    if ((DateTime.Now - last_hb).TotalMilliseconds >= HeartbeatMs)     // a period set after the start counts at once
                    {
                        last_hb = DateTime.Now;
                        byte[] hb = CanBus.Encode(new CanFrame { Id = 0x700u + NodeId, Data = new byte[] { 0x05 } });
                        lock (Peers) foreach (IPEndPoint p in Peers) Udp.Send(hb, hb.Length, p);
                    }
                    if (!Udp.Client.Poll(20000, SelectMode.SelectRead)) continue;
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] b = Udp.Receive(ref from);
                    lock (Peers)
                        if (!Peers.Contains(from))
                        {
                            Peers.Add(from);
                            if (Peers.Count > 16) Peers.RemoveAt(0);
                        }
                    CanFrame f = CanBus.Decode(b, b.Length);
                    if (f == null || f.Extended || f.Id != 0x600u + NodeId || f.Data.Length != 8) continue;
                    byte[] a = CanBus.Encode(new CanFrame { Id = 0x580u + NodeId, Data = AnswerSdo(f.Data) });
                    Udp.Send(a, a.Length, from);
                }
                catch (SocketException) { }          // a closed channel's port (ICMP unreachable)
                catch (ObjectDisposedException) { return; }
            }
        }

        /// <summary> Also serves the CoA packets of radio channel and net address on device (a pseudo-terminal) at speed and config (e.g. "8-N-1") </summary>
        public void ServeSerial(string device, int speed, string config, byte channel, ushort netaddr)
        {
            int fd = SerialLink.OpenLine(device, SerialLink.O_NONBLOCK, speed, config);
            SerialWorker = new Thread(() => ServeSerial(fd, channel, netaddr)) { IsBackground = true, Name = "CanNodeSerial" };
            SerialWorker.Start();
        }

        private void ServeSerial(int fd, byte channel, ushort netaddr)
        {
            DateTime last_hb = DateTime.MinValue;
            List<byte> rx = new List<byte>();
            byte[] buf = new byte[256];
            while (Running)
            {
                if ((DateTime.Now - last_hb).TotalMilliseconds >= HeartbeatMs)
                {
                    last_hb = DateTime.Now;
                    WritePacket(fd, channel, netaddr, 0x700u + NodeId, new byte[] { 0x05 });     // with none listening, lost (non-blocking)
                }
                SerialLink.PollFd p = new SerialLink.PollFd { fd = fd, events = 1 };
                if (SerialLink.poll(ref p, 1, 20) <= 0 || (p.revents & 1) == 0) continue;
                int n = (int)SerialLink.read(fd, buf, (IntPtr)buf.Length);
                for (int i = 0; i < n; i++) rx.Add(buf[i]);
                // [0xAA][channel][netaddr:2][id:2][dlc][data][xor]: a bad packet loses its first byte
                while (rx.Count >= 7)
                {
                    int len = 8 + rx[6];
                    if (rx[0] != 0xAA || rx[6] > 8) { rx.RemoveAt(0); continue; }
                    if (rx.Count < len) break;
                    byte x = 0;
                    for (int i = 1; i < len - 1; i++) x ^= rx[i];
                    if (x != rx[len - 1]) { rx.RemoveAt(0); continue; }
                    bool sdo = rx[1] == channel && (rx[2] | rx[3] << 8) == netaddr && (rx[4] | rx[5] << 8) == 0x600 + NodeId && rx[6] == 8;
                    if (sdo) WritePacket(fd, channel, netaddr, 0x580u + NodeId, AnswerSdo(rx.GetRange(7, 8).ToArray()));
                    rx.RemoveRange(0, len);
                }
            }
            SerialLink.close(fd);
        }

        private static void WritePacket(int fd, byte channel, ushort netaddr, uint id, byte[] data)
        {
            byte[] p = new byte[8 + data.Length];
            p[0] = 0xAA; p[1] = channel; p[2] = (byte)netaddr; p[3] = (byte)(netaddr >> 8);
            p[4] = (byte)id; p[5] = (byte)(id >> 8); p[6] = (byte)data.Length;
            data.CopyTo(p, 7);
            for (int i = 1; i < p.Length - 1; i++) p[p.Length - 1] ^= p[i];
            SerialLink.write(fd, p, (IntPtr)p.Length);
        }

        /// <summary> The answer to an SDO request: expedited upload / download, or an abort </summary>
        public byte[] AnswerSdo(byte[] d)
        {
            ushort index = (ushort)(d[1] | d[2] << 8);
            byte[] a = new byte[8];
            a[1] = d[1]; a[2] = d[2]; a[3] = d[3];
            int ccs = d[0] >> 5, size;
            uint abort = 0;
            if (ccs != 1 && ccs != 2) abort = 0x05040001;
            else if (!Sizes.TryGetValue(index, out size)) abort = 0x06020000;
            else if (d[3] != 0) abort = 0x06090011;
            else if (ccs == 2)
            {
                Move();
                int v = Get(index);
                a[0] = (byte)(0x43 | (4 - size) << 2);
                for (int i = 0; i < size; i++) a[4 + i] = (byte)(v >> (8 * i));
            }
            else if (ReadOnly.Contains(index)) abort = 0x06010002;
            else if ((d[0] & 0x02) == 0) abort = 0x05040001;                                   // segmented: not served
            else if ((d[0] & 0x01) != 0 && 4 - ((d[0] >> 2) & 3) != size) abort = 0x06070010;
            else
            {
                Move();
                int v = BitConverter.ToInt32(d, 4);
                Set(index, size == 1 ? (sbyte)v : size == 2 ? (short)v : v);
                a[0] = 0x60;
            }
            if (abort != 0)
            {
                a[0] = 0x80;
                BitConverter.GetBytes(abort).CopyTo(a, 4);
            }
            return a;
        }

        private int Get(ushort index)
        {
            switch (index)
            {
                case 0x1000: return 0x00020192;         // CiA 402 drive
                case 0x1017: return HeartbeatMs;
                case 0x6040: return Controlword;
                case 0x6041: return Statusword;
                case 0x6060: case 0x6061: return Mode;
                case 0x6064: return (int)Position;
                case 0x606C: return VelActual;
                case 0x6071: return TargetTrq;
                case 0x6077: return TrqActual;
                case 0x607A: return TargetPos;
                case 0x6098: return HomingMethod;
                default: return TargetVel;              // 0x60FF
            }
        }

        private void Set(ushort index, int v)
        {
            switch (index)
            {
                case 0x1017: HeartbeatMs = (ushort)Math.Max(100, v & 0xFFFF); break;
                case 0x6040: WriteControlword((ushort)v); break;
                case 0x6060: Mode = (sbyte)v; break;
                case 0x6071: TargetTrq = (short)v; break;
                case 0x607A: TargetPos = v; break;
                case 0x6098: HomingMethod = (sbyte)v; break;
                default: TargetVel = v; break;          // 0x60FF
            }
        }

        /// <summary> Device control commands (CiA 402) and the new-setpoint / homing-start bit 4 </summary>
        public void WriteControlword(ushort cw)
        {
            ushort old = Controlword;
            Controlword = cw;
            if (Cia402 == State.Fault)
            {
                if ((cw & 0x80) != 0 && (old & 0x80) == 0) Cia402 = State.SwitchOnDisabled;   // fault reset
            }
            else if ((cw & 0x02) == 0) Cia402 = State.SwitchOnDisabled;                          // disable voltage
            else if ((cw & 0x04) == 0)                                                            // quick stop
                Cia402 = Cia402 == State.OperationEnabled || Cia402 == State.QuickStopActive ? State.QuickStopActive : State.SwitchOnDisabled;
            else if (Cia402 == State.QuickStopActive)                                             // stopped: enable again or done
                Cia402 = (cw & 0x8F) == 0x0F ? State.OperationEnabled : State.SwitchOnDisabled;
            else if ((cw & 0x87) == 0x06) Cia402 = State.ReadyToSwitchOn;                         // shutdown
            else if ((cw & 0x8F) == 0x07 && Cia402 != State.SwitchOnDisabled) Cia402 = State.SwitchedOn;   // switch on / disable operation
            else if ((cw & 0x8F) == 0x0F)                                                         // enable operation
            {
                if (Cia402 == State.ReadyToSwitchOn) Cia402 = State.SwitchedOn;
                else if (Cia402 == State.SwitchedOn) Cia402 = State.OperationEnabled;
            }

            bool start = (cw & 0x10) != 0 && (old & 0x10) == 0;
            if ((cw & 0x10) == 0 || Cia402 != State.OperationEnabled) Homed = false;
            if (start && Cia402 == State.OperationEnabled && Mode == 1)
                Position = (cw & 0x40) != 0 ? Position + TargetPos : TargetPos;
            if (start && Cia402 == State.OperationEnabled && Mode == 6)
            {
                Position = 0;
                Homed = true;
            }
        }

        /// <summary> Velocity and torque follow their targets while operation is enabled (and not halted); position integrates velocity </summary>
        private void Move()
        {
            DateTime now = DateTime.Now;
            bool run = Cia402 == State.OperationEnabled && (Controlword & 0x100) == 0;
            Position += VelActual * (now - LastMotion).TotalSeconds;
            LastMotion = now;
            VelActual = run && Mode == 3 ? TargetVel : 0;
            TrqActual = run && Mode == 4 ? TargetTrq : (short)0;
        }
    }
}
