extern alias sim;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The connect job through the other media and the encrypted channels (Network.CreateComV3 with
    /// the channel dialog's choice -> Network.Connect, then a status poll) against the target
    /// stand-in: serial on a socat pseudo-terminal pair, USB and FD-CAN on the loopback stand-ins.
    /// </summary>
    public class MediaTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-media-" + Guid.NewGuid().ToString("N"));
        private readonly string Ini;
        private readonly sim::TargetSim.Simulator Sim;
        private Target.Network Net;
        private Process Socat;

        public MediaTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            Ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(Ini, 0);
            Set("Udp", "Port=" + Sim.Port);
        }

        public void Dispose()
        {
            Sim.Dispose();
            if (Socat != null) { Socat.Kill(); Socat.WaitForExit(); }
            Directory.Delete(Dir, true);
        }

        /// <summary> Sets Key=Value in a section of the settings file </summary>
        private void Set(string section, string line)
        {
            string s = File.ReadAllText(Ini);
            string key = line.Substring(0, line.IndexOf('=') + 1);
            int at = s.IndexOf("[" + section + "]");
            if (at < 0) s += "\n[" + section + "]\n" + line + "\n";
            else
            {
                int old = s.IndexOf("\n" + key, at);
                int next = s.IndexOf("\n[", at + 1);
                if (old >= 0 && (next < 0 || old < next)) s = s.Remove(old + 1, s.IndexOf('\n', old + 1) - old - 1).Insert(old + 1, line);
                else s = s.Insert(s.IndexOf('\n', at) + 1, line + "\n");
            }
            File.WriteAllText(Ini, s);
        }

        private Target.Network.ConnectResult Connect(ChannelSelector.Params par, out ComV3 com)
        {
            Net = new Target.Network("Test", new AppSettings(Ini), false);
            com = Net.CreateComV3(par, false);
            return Net.Connect(com);
        }

        private void AssertOnline(ChannelSelector.Params par)
        {
            ComV3 com;
            Target.Network.ConnectResult res = Connect(par, out com);
            using (com)
            {
                Assert.True(res.IsConnected(), res.ErrDesc);
                Assert.Equal(ReplyResult.OK, Net.Targets[0].StatusRefresh(com, 0, 16, StatusDataFormat.StatusData));
            }
        }

        /// <summary> A socat pseudo-terminal pair in dir: the program's end, TargetSim's end </summary>
        internal static string[] PtyPair(string dir, out Process socat)
        {
            string[] ends = { Path.Combine(dir, "tty0"), Path.Combine(dir, "tty1") };
            socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,link={0},raw,echo=0 pty,link={1},raw,echo=0", ends[0], ends[1])) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(ends[0]) && File.Exists(ends[1])); i++) Thread.Sleep(20);
            return ends;
        }

        private ChannelSelector.Params Serial(string port)
        {
            return new ChannelSelector.Params { SelectedMedium = ChannelSelector.Params.Medium.Serial, ComPort = port };
        }

        [Fact]
        public void SerialReachesTheTargetOnAPseudoTerminal()
        {
            string[] tty = PtyPair(Dir, out Socat);
            using (new sim::TargetSim.SerialLink(Sim, tty[1], tty[0], sim::TargetSim.Simulator.ReadIni(Ini)))
                AssertOnline(Serial(tty[0]));
        }

        [Fact]
        public void SerialWithAnotherBaudRateThanTheTargetTimesOut()
        {
            string[] tty = PtyPair(Dir, out Socat);
            using (new sim::TargetSim.SerialLink(Sim, tty[1], tty[0], sim::TargetSim.Simulator.ReadIni(Ini)))
            {
                Set("Serial", "Speed=57600");
                ComV3 com;
                Target.Network.ConnectResult res = Connect(Serial(tty[0]), out com);
                using (com)
                {
                    Assert.True(res.Error());
                    Assert.Equal(ReplyResult.ERROR_TIMEOUT, Net.Targets[0].Connect(com));
                }
            }
        }

        [Fact]
        public void UsbReachesTheTargetThroughTheDevice()
        {
            LibUsbDotNet.UsbDevice.LoopbackPort = Sim.Port;
            Set("Usb", "Enable=1");
            AppSettings s = new AppSettings(Ini);
            LibUsbDotNet.Main.UsbRegistry dev = MsgUsbChannel.ActiveDevices(s.UsbVid, s.UsbPid)[0];
            AssertOnline(new ChannelSelector.Params { SelectedMedium = ChannelSelector.Params.Medium.Usb, UsbReg = dev, UsbLocation = MsgUsbChannel.DeviceLocation(dev) });
        }

        [Theory]
        [InlineData("AES128_DH")]
        [InlineData("AES128_EC")]
        public void EncryptedSessionsExchangeKeysAndReachTheTarget(string mode)
        {
            Set("Working", "ComCryptoMode=" + mode);
            AssertOnline(new ChannelSelector.Params { SelectedMedium = ChannelSelector.Params.Medium.Udp, UdpAddress = IPAddress.Loopback });
            Assert.NotNull(Sim.Targets[1].SessionKey);
        }

        [Fact]
        public void FailedKeyExchangeLeavesTheTargetOffline()
        {
            // a target that leaves the key exchange unanswered: a peer before the stand-in drops it
            Set("Working", "ComCryptoMode=AES128_DH");
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Set("Udp", "Port=" + ((IPEndPoint)peer.Client.LocalEndPoint).Port);
                new Thread(() =>
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        for (;;)
                        {
                            byte[] q = peer.Receive(ref from), p = Sim.Answer(q);
                            bool exchange = q[1] == ComV3.Func.TARGET_CMD && q[2] == (byte)Target.Target.TargetCmdType.EXCHANGE_KEYS_32;
                            if (p != null && !exchange) peer.Send(p, p.Length, from);
                        }
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();
                ComV3 com;
                Target.Network.ConnectResult res = Connect(new ChannelSelector.Params { SelectedMedium = ChannelSelector.Params.Medium.Udp, UdpAddress = IPAddress.Loopback }, out com);
                using (com)
                {
                    Assert.True(res.Error());
                    Assert.False(Net.Targets[0].Connected);
                }
            }
        }
    }

    /// <summary> FD-CAN through each adapter stand-in on the loopback CAN bus (the bus ports are static: one class at a time) </summary>
    [Collection("CanBus")]
    public class CanMediaTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-can-" + Guid.NewGuid().ToString("N"));
        private readonly string Ini;
        private readonly sim::TargetSim.Simulator Sim;
        private readonly sim::TargetSim.CanLink Link;
        private readonly int OldLinkPort = Stubs.CanBus.LinkPort;

        public CanMediaTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            Ini = Path.Combine(Dir, "Application.ini");
            File.AppendAllText(Ini, "\n[FdCan]\nEnable=1\nBaudrate=CAN_1m_FD_2m\n");
            Sim = new sim::TargetSim.Simulator(Ini, 0);
            Link = new sim::TargetSim.CanLink(Sim, sim::TargetSim.Simulator.ReadIni(Ini), 1, 0);
            Stubs.CanBus.LinkPort = Link.Port;
        }

        public void Dispose()
        {
            Stubs.CanBus.LinkPort = OldLinkPort;
            Link.Dispose();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        [Theory]
        [InlineData("IXXAT")]
        [InlineData("PEAK")]
        public void FdCanReachesTheTargetThroughTheAdapter(string adapter)
        {
            File.AppendAllText(Ini, "Adapter=" + adapter + "\n");
            Target.Network net = new Target.Network("Test", new AppSettings(Ini), false);
            using (ComV3 com = net.CreateComV3(new ChannelSelector.Params { SelectedMedium = ChannelSelector.Params.Medium.FdCan, NodeID = 1 }, false))
            {
                Target.Network.ConnectResult res = net.Connect(com);
                Assert.True(res.IsConnected(), res.ErrDesc);
                Assert.Equal(ReplyResult.OK, net.Targets[0].StatusRefresh(com, 0, 32, StatusDataFormat.StatusData));
            }
        }
    }
}
