extern alias sim;
using System;
using System.IO;
using System.Linq;
using System.Net;
using Norlania;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The connect job as the program runs it (Network.CreateComV3 -> MsgUdpChannel -> ComV3 ->
    /// Network.Connect -> Target.Connect, then a status poll) against the target stand-in started
    /// in-process on a free loopback port.
    /// </summary>
    public class ConnectTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-connect-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly AppSettings Set;

        public ConnectTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
        }

        public void Dispose()
        {
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        private Target.Network Net;

        private ComV3 Connect(out Target.Network.ConnectResult res, bool com_debug = false)
        {
            Net = new Target.Network("Test", Set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            ComV3 com = Net.CreateComV3(par, com_debug);
            res = Net.Connect(com);
            return com;
        }

        [Fact]
        public void ConnectReadsTheTargetConfigurationAndPollsItsStatus()
        {
            Sim.Targets[1].AlarmCode = 0x0102;
            Target.Network.ConnectResult res;
            using (ComV3 com = Connect(out res))
            {
                // the stand-in reports the release, repo and id of the sample's symbol file
                Assert.True(res.IsConnected(), res.ErrDesc);
                Assert.Equal(0x0102, Net.Targets[0].ConfData.AplRel);
                Assert.Equal(0xdeadbeef, Net.Targets[0].ConfData.AplRepo);
                Assert.Equal("SAMPLE1", Net.Targets[0].ConfData.Apl_ID);

                Assert.Equal(ReplyResult.OK, Net.Targets[0].StatusRefresh(com, 0, (byte)Set.Targets[0].StatusDataLength, StatusDataFormat.StatusData));
                Assert.Equal(0x0102, Net.Targets[0].StatusData.AlarmCode);
                Assert.Equal(Sim.Targets[1].MachineStatus, Net.Targets[0].StatusData.MachineStatus);
            }
        }

        [Fact]
        public void TargetWithAnotherReleaseIsReportedAsWrongVersion()
        {
            Sim.Targets[1].AplRel = 0x0103;
            Target.Network.ConnectResult res;
            using (Connect(out res))
            {
                Assert.Equal(Target.Network.ConnectResultCode.WrongVer, res.Res);
                Assert.False(Net.Targets[0].Connected);
            }
        }

        [Fact]
        public void BinaryRebuiltWhileTheToolRunsIsCheckedAtTheNextConnect()
        {
            Target.Network.ConnectResult res;
            using (ComV3 com = Connect(out res))
            {
                Assert.True(res.IsConnected(), res.ErrDesc);

                // rebuilt with another id in its flash image, while the target still runs the old one
                string elf = Path.Combine(Dir, "sample.elf");
                byte[] b = File.ReadAllBytes(elf);
                int at = System.Text.Encoding.ASCII.GetString(b).IndexOf("SAMPLE1");
                b[at + 6] = (byte)'2';
                File.WriteAllBytes(elf, b);
                File.SetLastWriteTime(elf, DateTime.Now.AddMinutes(-1));

                Net.Targets[0].Disconnect();
                res = Net.Connect(com);
                Assert.Equal(Target.Network.ConnectResultCode.WrongCrc, res.Res);
                Assert.Equal("SAMPLE2", Net.Targets[0].LocalId);
            }
        }

        [Fact]
        public void WithComDebugTheNextConnectAfterADisconnectAppendsToTheDataDump()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Dir; // as Program.Main sets it to the settings' folder
            try
            {
                Target.Network.ConnectResult res;
                for (int i = 0; i < 2; i++)
                    using (Connect(out res, true)) Assert.True(res.IsConnected(), res.ErrDesc);
                Assert.Equal(2, File.ReadAllLines("UDP_data_dump.log").Count(l => l.Contains("LOG Started")));
            }
            finally { Environment.CurrentDirectory = cwd; }
        }
    }
}
