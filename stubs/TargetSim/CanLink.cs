// Stand-in for the target's CAN / CAN-FD port: TargetSim on the loopback CAN bus of stubs/CanBus.cs
// (it listens on CanBus.LinkPort) reassembles the datagrams that MsgFdCanChannel cuts in frames on
// the TX identifier (FdCan\MsgBaseTx | node): [length:2 big-endian][addr][func][payload][CRC16],
// the length counting from addr to CRC. It answers the same way on FdCan\MsgBaseRx | node, in frames
// of the request's kind (CAN-FD: up to 64 bytes, padded to a DLC length; CAN: 8 bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Stubs;

namespace TargetSim
{
    public class CanLink : IDisposable
    {
        private readonly Simulator Sim;
        private readonly uint TxId, RxId;
        private readonly bool Ext;
        private readonly UdpClient Udp;
        private readonly Thread Worker;
        private volatile bool Running = true;
        /// <summary> The datagram being received from each channel on the bus </summary>
        private readonly Dictionary<IPEndPoint, MemoryStream> Rx = new Dictionary<IPEndPoint, MemoryStream>();

        public int Port { get { return ((IPEndPoint)Udp.Client.LocalEndPoint).Port; } }

        /// <summary> The targets of sim at CAN node id node, on the bus port (CanBus.LinkPort if null, 0 = any free port) </summary>
        public CanLink(Simulator sim, Dictionary<string, string> ini, byte node, int? port = null)
        {
            Sim = sim;
            string both = Simulator.Get(ini, "FdCan\\MsgBase", null);
            TxId = Hex(both ?? Simulator.Get(ini, "FdCan\\MsgBaseTx", "780")) | node;
            RxId = Hex(both ?? Simulator.Get(ini, "FdCan\\MsgBaseRx", "780")) | node;
            Ext = Simulator.Get(ini, "FdCan\\MsgBaseExt", "0") != "0";
            Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port ?? CanBus.LinkPort));
            Worker = new Thread(Serve) { IsBackground = true, Name = "CanLink" };
            Worker.Start();
        }

        private static uint Hex(string s)
        {
            return Convert.ToUInt32(s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : s, 16);
        }

        public void Dispose()
        {
            Running = false;
            Udp.Close();
            Worker.Join(1000);
        }

        private void Serve()
        {
            while (Running)
            {
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] b = Udp.Receive(ref from);
                    CanFrame f = CanBus.Decode(b, b.Length);
                    if (f == null || f.Id != TxId || f.Extended != Ext) continue;
                    MemoryStream s;
                    if (!Rx.TryGetValue(from, out s)) Rx[from] = s = new MemoryStream();
                    s.Write(f.Data, 0, f.Data.Length);
                    byte[] d = s.ToArray();
                    // a first frame starts a datagram; frames may be padded past its end
                    if (d.Length < 2 || d.Length < ((d[0] << 8) | d[1]) + 2) continue;
                    Rx.Remove(from);
                    byte[] frame = new byte[(d[0] << 8) | d[1]];
                    Array.Copy(d, 2, frame, 0, frame.Length);
                    byte[] reply = Sim.Answer(frame);
                    if (reply != null) Send(reply, f.Fd, f.Brs, from);
                }
                catch (SocketException) { }          // a closed channel's port (ICMP unreachable)
                catch (ObjectDisposedException) { return; }
            }
        }

        private void Send(byte[] reply, bool fd, bool brs, IPEndPoint to)
        {
            byte[] s = new byte[reply.Length + 2];
            s[0] = (byte)(reply.Length >> 8);
            s[1] = (byte)reply.Length;
            reply.CopyTo(s, 2);
            int size = fd ? 64 : 8;
            for (int ofs = 0; ofs < s.Length; ofs += size)
            {
                int n = Math.Min(size, s.Length - ofs);
                byte[] data = new byte[fd ? CanBus.DlcToLen(CanBus.LenToDlc(n), true) : n];
                Array.Copy(s, ofs, data, 0, n);
                byte[] b = CanBus.Encode(new CanFrame { Id = RxId, Extended = Ext, Fd = fd, Brs = brs, Data = data });
                Udp.Send(b, b.Length, to);
            }
        }
    }
}
