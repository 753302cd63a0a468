// Stand-in for the target devices (there is no hardware here): a UDP server on 127.0.0.1 that
// answers the datagrams of ComV3 (function codes and layouts from ComV3.Func) for every target of
// a settings file, from the state it keeps per target.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Norlania.Com;

namespace TargetSim
{
    /// <summary> Receives datagrams, checks CRC and address, and sends the target's answer </summary>
    public class Simulator : IDisposable
    {
        private readonly UdpClient Udp;
        private readonly Thread Worker;
        private volatile bool Running = true;

        /// <summary> Targets by serial address </summary>
        public readonly Dictionary<byte, SimTarget> Targets = new Dictionary<byte, SimTarget>();
        private readonly byte First;

        /// <summary> The UDP port listened to </summary>
        public int Port { get { return ((IPEndPoint)Udp.Client.LocalEndPoint).Port; } }

        /// <summary> Loads the targets of the settings file and listens on port (Udp\Port of the file if null, 0 = any free port) </summary>
        public Simulator(string settings_file, int? port = null)
        {
            Dictionary<string, string> ini = ReadIni(settings_file);
            string dir = Path.GetDirectoryName(Path.GetFullPath(settings_file));
            int n = int.Parse(Get(ini, "Project\\TargetNumber", "1"));
            for (int i = 1; i <= n; i++)
            {
                SimTarget t = new SimTarget(ini, i, dir);
                Targets[t.Address] = t;
                if (i == 1) First = t.Address;
            }
            int p = port ?? int.Parse(Get(ini, "Udp\\Port", "25113"));
            Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, p));
            Worker = new Thread(Serve) { IsBackground = true, Name = "TargetSim" };
            Worker.Start();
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
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame;
                try
                {
                    frame = Udp.Receive(ref from);
                }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }

                byte[] reply = Answer(frame);
                if (reply != null)
                {
                    try { Udp.Send(reply, reply.Length, from); }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { return; }       // closed by Dispose while answering
                }
            }
        }

        /// <summary> The reply frame to a request frame, or null when no target answers </summary>
        public byte[] Answer(byte[] frame)
        {
            if (frame.Length < 4) return null;
            ushort crc = Crc16(frame, frame.Length - 2);
            if (frame[frame.Length - 2] != (byte)crc || frame[frame.Length - 1] != (byte)(crc >> 8)) return null;
            SimTarget t;
            // address 0 is the fieldbus (HIL) module of the first target; addr|0x80 an encrypted session
            if (!Targets.TryGetValue((frame[0] & 0x7F) != 0 ? (byte)(frame[0] & 0x7F) : First, out t)) return null;

            byte[] req = new byte[frame.Length - 4];
            Array.Copy(frame, 2, req, 0, req.Length);
            byte func = frame[1];
            bool crypted = (frame[0] & 0x80) != 0;      // an encrypted session (SimTarget.Crypto.cs)
            byte[] payload;
            lock (t) payload = crypted && !t.Decrypt(ref func, ref req) ? null : t.Handle(func, req);
            if (payload == null) return null;
            if (crypted) payload = t.Encrypt(func, payload);

            byte[] reply = new byte[payload.Length + 4];
            reply[0] = frame[0];
            reply[1] = frame[1];
            Array.Copy(payload, 0, reply, 2, payload.Length);
            crc = Crc16(reply, reply.Length - 2);
            reply[reply.Length - 2] = (byte)crc;
            reply[reply.Length - 1] = (byte)(crc >> 8);
            return reply;
        }

        /// <summary> CRC16 of the frames (polynomial 0xA001 reflected, start 0xFFFF) </summary>
        public static ushort Crc16(byte[] data, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        /// <summary> Reads a settings file ([Section] then Key=Value lines) into "Section\Key" entries </summary>
        public static Dictionary<string, string> ReadIni(string file)
        {
            Dictionary<string, string> ini = new Dictionary<string, string>();
            string head = null;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Length < 1 || line[0] == '#') continue;
                if (line[0] == '[')
                {
                    int close = line.IndexOf(']');
                    if (close > 1) head = line.Substring(1, close - 1);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (head != null && eq >= 0) ini[head + "\\" + line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return ini;
        }

        public static string Get(Dictionary<string, string> ini, string key, string def)
        {
            string v;
            return ini.TryGetValue(key, out v) ? v : def;
        }
    }
}
