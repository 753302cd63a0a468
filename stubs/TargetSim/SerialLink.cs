// Stand-in for the target's serial line: TargetSim reads the RTU frames of MsgRs232Channel
// ([length:2 if Serial\PreLen][addr][func][payload][CRC16]; a frame ends with a silence) on its end
// of a pseudo-terminal pair made by socat, and answers on it. The line is set as the target's
// firmware sets it (Serial\Speed, Serial\Config of the settings). A pseudo-terminal passes every
// byte whatever its speed, so when the program's end is named too, a frame sent there with other
// line settings (speed, bits, parity, stop bits) counts as garbled and gets no answer, as on a wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TargetSim
{
    public class SerialLink : IDisposable
    {
        private readonly Simulator Sim;
        private readonly int Fd;
        private readonly string Peer;
        private readonly bool PreLen;
        private readonly uint Line;
        private readonly Thread Worker;
        private volatile bool Running = true;

        /// <summary> Serves the targets of sim on device; peer (optional) is the program's end of the pair </summary>
        public SerialLink(Simulator sim, string device, string peer, Dictionary<string, string> ini)
        {
            Sim = sim;
            Peer = peer;
            PreLen = Simulator.Get(ini, "Serial\\PreLen", "0") != "0";
            Fd = OpenLine(device, 0, int.Parse(Simulator.Get(ini, "Serial\\Speed", "115200")), Simulator.Get(ini, "Serial\\Config", "8-N-2"));
            Line = LineOf(device);
            Worker = new Thread(Serve) { IsBackground = true, Name = "SerialLink" };
            Worker.Start();
        }

        /// <summary> Opens device (with flags besides read-write) and sets its line: speed and "8-N-1" (bits, parity, stop bits) </summary>
        internal static int OpenLine(string device, int flags, int speed, string config)
        {
            int fd = open(device, O_RDWR | O_NOCTTY | flags);
            if (fd < 0) throw new IOException("Cannot open " + device);
            string[] cfg = config.Split('-');
            int parity = "NOE".IndexOf(cfg[1]);
            if (!set_attributes(fd, speed, parity, int.Parse(cfg[0]), int.Parse(cfg[2]), 0))
                throw new IOException("Cannot set the line of " + device);
            return fd;
        }

        public void Dispose()
        {
            Running = false;
            Worker.Join(1000);
            close(Fd);
        }

        private void Serve()
        {
            byte[] buf = new byte[4096];
            while (Running)
            {
                if (!Wait(100)) continue;
                int n = 0;
                // the frame goes on until the line is silent for 3 ms
                do
                {
                    int r = Read(buf, n);
                    if (r <= 0) break;
                    n += r;
                } while (n < buf.Length && Wait(3));
                if (n == 0 || (Peer != null && LineOf(Peer) != Line)) continue;

                int ofs = PreLen ? 2 : 0;
                byte[] frame = new byte[Math.Max(0, n - ofs)];
                Array.Copy(buf, ofs, frame, 0, frame.Length);
                byte[] reply = Sim.Answer(frame);
                if (reply == null) continue;
                byte[] o = new byte[reply.Length + ofs];
                if (PreLen) { o[0] = (byte)(reply.Length >> 8); o[1] = (byte)reply.Length; }
                reply.CopyTo(o, ofs);
                write(Fd, o, (IntPtr)o.Length);
            }
        }

        private bool Wait(int ms)
        {
            PollFd p = new PollFd { fd = Fd, events = 1 };
            return poll(ref p, 1, ms) > 0 && (p.revents & 1) != 0;
        }

        /// <summary> Speed, character size, stop bits and parity of a terminal (c_cflag bits CBAUD|CBAUDEX|CSIZE|CSTOPB|PARENB|PARODD) </summary>
        private static uint LineOf(string device)
        {
            int fd = open(device, O_RDONLY | O_NOCTTY | O_NONBLOCK);
            if (fd < 0) return 0;
            byte[] termios = new byte[64];
            int r = tcgetattr(fd, termios);
            close(fd);
            return r == 0 ? BitConverter.ToUInt32(termios, 8) & 0x137F : 0;
        }

        internal const int O_RDONLY = 0, O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;

        [StructLayout(LayoutKind.Sequential)]
        internal struct PollFd { public int fd; public short events, revents; }

        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] internal static extern int close(int fd);
        [DllImport("libc")] internal static extern int poll(ref PollFd fds, uint n, int timeout_ms);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] internal static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc")] internal static extern IntPtr read(int fd, byte[] buf, IntPtr n);

        /// <summary> Reads what has arrived into buf at offset at </summary>
        private int Read(byte[] buf, int at)
        {
            byte[] tmp = new byte[buf.Length - at];
            int r = (int)read(Fd, tmp, (IntPtr)tmp.Length);
            if (r > 0) Array.Copy(tmp, 0, buf, at, r);
            return r;
        }

        /// <summary> The terminal set-up of Mono's serial ports (parity 0 none, 1 odd, 2 even; stop bits 1, 2; handshake 0 none) </summary>
        [DllImport("MonoPosixHelper")]
        private static extern bool set_attributes(int fd, int baud, int parity, int data_bits, int stop_bits, int handshake);
    }
}
