extern alias sim;
using System;
using System.IO;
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

        [Fact]
        public void ConnectReadsTheTargetConfigurationAndPollsItsStatus()
        {
            var target = Sim.Targets[1];
            target.AplRepo = 4711;
            target.AlarmCode = 0x0102;

            Target.Network net = new Target.Network("Test", Set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            using (ComV3 com = net.CreateComV3(par, false))
            {
                Target.Network.ConnectResult res = net.Connect(com);
                Assert.True(res.IsConnected(), res.ErrDesc);
                Assert.Equal(target.AplRel, net.Targets[0].ConfData.AplRel);
                Assert.Equal(4711u, net.Targets[0].ConfData.AplRepo);
                Assert.Equal(target.ProductID, net.Targets[0].ConfData.ProductID);

                Assert.Equal(ReplyResult.OK, net.Targets[0].StatusRefresh(com, 0, (byte)Set.Targets[0].StatusDataLength, StatusDataFormat.StatusData));
                Assert.Equal(0x0102, net.Targets[0].StatusData.AlarmCode);
                Assert.Equal(target.MachineStatus, net.Targets[0].StatusData.MachineStatus);
            }
        }
    }
}
