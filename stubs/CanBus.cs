// Stand-in for a CAN bus cable: the loopback UDP bus that the Ixxat and PEAK adapter stand-ins send and receive frames on.
//
// The loopback scheme (no multicast, 127.0.0.1 only):
// - Each open CAN channel binds its own UDP socket on 127.0.0.1 (a free port) and sends every frame
//   it writes to 127.0.0.1:BusPort and 127.0.0.1:LinkPort. BusPort is CanBus.BusPort: the environment
//   variable NORLANIA_CAN_BUS_PORT, else 25120; LinkPort is CanBus.LinkPort, else BusPort + 1.
// - The other parties on the bus (a simulated CANopen node on BusPort, a simulated target's datagram
//   link on LinkPort) listen there and answer to the address each datagram came from. On opening, a channel sends one empty datagram so that party learns
//   its address before the first frame.
// - A channel keeps the datagrams that reach its socket as received frames; a controller does not
//   receive its own frames.
// - One datagram is one frame: bytes 0-3 the identifier (little endian), byte 4 flags (bit 0
//   29-bit identifier, bit 1 CAN-FD frame, bit 2 bit rate switch), byte 5 the data length in bytes
//   (0..64), then the data.
using System;
using System.Net;
using System.Net.Sockets;

namespace Stubs
{
    public class CanFrame
    {
        public uint Id;
        public bool Extended, Fd, Brs;
        public byte[] Data = new byte[0];
    }

    public sealed class CanBus : IDisposable
    {
        public static int BusPort = int.TryParse(Environment.GetEnvironmentVariable("NORLANIA_CAN_BUS_PORT"), out int p) ? p : 25120;
        public static int LinkPort = BusPort + 1;

        /// <summary>
        /// False when the adapters are unplugged (environment variable NORLANIA_CAN_ADAPTER=none): none is found.
        /// </summary>
        public static bool Plugged = Environment.GetEnvironmentVariable("NORLANIA_CAN_ADAPTER") != "none";

        readonly Socket Sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        readonly byte[] RxBuf = new byte[128];

        public CanBus()
        {
            Sock.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            SendRaw(new byte[0]);
        }

        public int LocalPort => ((IPEndPoint)Sock.LocalEndPoint).Port;

        public static byte[] Encode(CanFrame f)
        {
            var b = new byte[6 + f.Data.Length];
            BitConverter.GetBytes(f.Id).CopyTo(b, 0);
            b[4] = (byte)((f.Extended ? 1 : 0) | (f.Fd ? 2 : 0) | (f.Brs ? 4 : 0));
            b[5] = (byte)f.Data.Length;
            f.Data.CopyTo(b, 6);
            return b;
        }

        /// <summary>
        /// Null for the empty opening datagram and for anything that is not a frame.
        /// </summary>
        public static CanFrame Decode(byte[] b, int n)
        {
            if (n < 6 || b[5] > 64 || n != 6 + b[5]) return null;
            var f = new CanFrame { Id = BitConverter.ToUInt32(b, 0), Extended = (b[4] & 1) != 0, Fd = (b[4] & 2) != 0, Brs = (b[4] & 4) != 0, Data = new byte[b[5]] };
            Array.Copy(b, 6, f.Data, 0, f.Data.Length);
            return f;
        }

        public bool Send(CanFrame f) => SendRaw(Encode(f));

        bool SendRaw(byte[] b) => SendTo(b, BusPort) | SendTo(b, LinkPort);

        /// <summary>
        /// The refusal of an earlier frame by a port with no party on it may come back on this call: the frame is sent again.
        /// </summary>
        bool SendTo(byte[] b, int port)
        {
            for (int i = 0; i < 2; i++)
                try { return Sock.SendTo(b, new IPEndPoint(IPAddress.Loopback, port)) == b.Length; }
                catch (SocketException) { }
            return false;
        }

        /// <summary>
        /// Never blocks: null when no frame is waiting.
        /// </summary>
        public CanFrame TryReceive()
        {
            while (Sock.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = Sock.ReceiveFrom(RxBuf, ref from); }
                catch (SocketException) { continue; }        // the refusal of a frame sent earlier
                var f = Decode(RxBuf, n);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>
        /// Data length codes of CAN-FD: 0..8 are lengths, 9..15 stand for 12, 16, 20, 24, 32, 48, 64.
        /// </summary>
        static readonly byte[] DlcLen = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };
        public static int DlcToLen(byte dlc, bool fd) => fd ? DlcLen[dlc & 15] : Math.Min(8, dlc & 15);
        public static byte LenToDlc(int len)
        {
            byte dlc = 0;
            while (dlc < 15 && DlcLen[dlc] < len) dlc++;
            return dlc;
        }

        public void Dispose() => Sock.Close();
    }
}
