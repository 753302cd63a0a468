extern alias sim;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Norlania;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The data viewer's jobs through the calls it makes (DataViewerModel, Target memory and trace
    /// datagrams) against the target stand-in connected as in ConnectTests.
    /// </summary>
    public class DataTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-data-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly AppSettings Set;
        private readonly Target.Network Net;
        private readonly Target.Target Tg;
        private readonly ComV3 Com;
        private readonly string Wks;

        public DataTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Path.Combine(Dir, "data"));
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            Wks = Path.Combine(Dir, "data", "Sample.bw3");
            File.Copy(Path.Combine(sample, "data", "Sample.bw3"), Wks);
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
            Net = new Target.Network("Test", Set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            Com = Net.CreateComV3(par, false);
            Target.Network.ConnectResult res = Net.Connect(Com);
            Assert.True(res.IsConnected(), res.ErrDesc);
            Tg = Net.Targets[0];
        }

        public void Dispose()
        {
            Com.Dispose();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        private Symbol.Field Field(string name)
        {
            return Tg.SymTable.GetSymbolField(name, false);
        }

        private object[] Read(params Symbol.Field[] f)
        {
            object[] v = new object[f.Length];
            Assert.Equal(ReplyResult.OK, Tg.MemoryRead(Com, f, v, 0, (uint)f.Length));
            return v;
        }

        [Fact]
        public void WorkspaceOpensWithItsVariablesTraceAndPlot()
        {
            DataViewerModel m = new DataViewerModel(Wks, Net);

            Assert.Equal(9, m.DataSets[0].Count);
            DataSetting speed = m.DataSets[0]["motors[0].speed"];
            Assert.Equal("Speed 0", speed.Name);
            Assert.Equal(DataSetting.ValueDisplayMode.Unsigned, speed.DisplayMode);
            Assert.True(m.DataSets[0]["sw_version"].Readonly);
            Assert.Equal(3, m.TraceSets[0].ChNumber);
            Assert.Same(speed, m.TraceSets[0].ChVars[0]);
            Assert.Equal(TracingSettings.TriggerCondition.UP, m.TraceSets[0].TrigCondition);
            Assert.Equal(30000, Convert.ToInt32(m.TraceSets[0].TrigValue));
            Assert.Equal(2, m.PlotSet.ChNumber);
            Assert.True(m.SaveOpt.SaveTraceData);
        }

        [Fact]
        public void UnknownSymbolIsDroppedAndTraceChannelsCloseUp()
        {
            File.WriteAllText(Wks, File.ReadAllText(Wks)
                .Replace("Field=\"counter\"", "Field=\"no_such_var\"")
                .Replace("Var=\"counter\"", "Var=\"no_such_var\""));
            DataViewerModel m = new DataViewerModel(Wks, Net);

            Assert.Equal(8, m.DataSets[0].Count);
            Assert.False(m.DataSets[0].ContainsKey("no_such_var"));
            Assert.Equal(2, m.TraceSets[0].ChNumber);
        }

        [Fact]
        public void WatchedVariablesMove()
        {
            Symbol.Field counter = Field("counter"), speed = Field("motors[0].speed"), gain = Field("gain");
            object[] a = Read(counter, speed, gain);
            Thread.Sleep(50);
            object[] b = Read(counter, speed, gain);

            Assert.True((uint)b[0] > (uint)a[0]);
            Assert.NotEqual(a[1], b[1]);
            Assert.Equal(2.5, Binutils.U64ToDouble((ulong)b[2]));
        }

        [Fact]
        public void WrittenVariableReadsBack()
        {
            // as DataViewer2.WriteTableValue: doubles as their bits, signed values at the field's size
            Symbol.Field gain = Field("gain"), offset = Field("offset");
            Assert.Equal(ReplyResult.OK, Tg.MemoryWrite(Com, gain, Binutils.DoubleToU64(3.75)));
            Assert.Equal(ReplyResult.OK, Tg.MemoryWrite(Com, offset, Binutils.U8FromS8(-7)));

            object[] v = Read(gain, offset);
            Assert.Equal(3.75, Binutils.U64ToDouble((ulong)v[0]));
            Assert.Equal(-7, Binutils.S8FromU8((byte)v[1]));
        }

        [Fact]
        public void ConcurrentVarReadsEachSendTheirOwnIds()
        {
            // a peer that leaves the requests unanswered: the first read retries while a second one waits for the link
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (ComV3 com = new ComV3(new MsgUdpChannel(IPAddress.Loopback, (ushort)((IPEndPoint)peer.Client.LocalEndPoint).Port, 500), 2, 64, 64, false))
            {
                ComV3.MemoryAccessSize[] sizes = { ComV3.MemoryAccessSize.u16 };
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                peer.Client.ReceiveTimeout = 10000;
                Thread first = new Thread(() => Tg.VarRead(com, new ushort[] { 1 }, sizes, new object[1], 0, 1));
                first.Start();
                byte[] request = peer.Receive(ref from);
                Thread second = new Thread(() => Tg.VarRead(com, new ushort[] { 2 }, sizes, new object[1], 0, 1));
                second.Start();
                byte[] retry = peer.Receive(ref from);
                first.Join();
                second.Join();

                Assert.Equal(request, retry);
            }
        }

        private ReplyResult Setup(ushort pretrig, Symbol.Field[] ch, object trig_value)
        {
            ComV3.MemoryAccessSize[] sizes = new ComV3.MemoryAccessSize[8];
            uint[] addrs = new uint[8];
            for (int i = 0; i < 8; i++)
            {
                addrs[i] = uint.MaxValue;
                if (i < ch.Length)
                {
                    sizes[i] = Target.Target.FieldMemorySize(ch[i]);
                    Assert.Equal(ReplyResult.OK, Tg.ResolveAddress(Com, ch[i], out addrs[i]));
                }
            }
            return Tg.TracingSetup(Com, (byte)TracingSettings.TriggerCondition.UP, 0, false, false, sizes, pretrig, 1, addrs, trig_value);
        }

        [Fact]
        public void TraceTriggersOnTheRisingEdge()
        {
            Symbol.Field speed = Field("motors[0].speed"), counter = Field("counter");
            Assert.Equal(ReplyResult.OK, Setup(100, new[] { speed, counter }, (ushort)30000));
            byte st;
            Assert.Equal(ReplyResult.OK, Tg.TracingCtr(Com, 1, out st));
            DateTime end = DateTime.Now.AddSeconds(15);
            do
            {
                Thread.Sleep(100);
                Assert.Equal(ReplyResult.OK, Tg.StatusRefresh(Com, 0, Set.Targets[0].StatusDataLength, StatusDataFormat.StatusData));
            } while (Tg.StatusData.TracingStatus != TargetStatus2Data.TracingStatusType.DONE && DateTime.Now < end);
            Assert.Equal(TargetStatus2Data.TracingStatusType.DONE, Tg.StatusData.TracingStatus);

            // downloaded in chunks as DataViewerTrace2.DoDownload does, the last one clearing
            uint sample_size = 6, n = (uint)Set.Targets[0].TracingBufferSize / sample_size;
            byte[] buf = new byte[Set.Targets[0].TracingBufferSize];
            ushort chunk = (ushort)(Com.TracingNByte / sample_size);
            for (uint s = 0; s < n; s += chunk)
                Assert.Equal(ReplyResult.OK, Tg.TracingDownload(Com, (ushort)s, (ushort)Math.Min(chunk, n - s), sample_size, buf, s + chunk >= n));

            Assert.True(Binutils.GetU16(buf, 99 * sample_size, true) < 30000);
            Assert.True(Binutils.GetU16(buf, 100 * sample_size, true) >= 30000);
            Assert.True(Binutils.GetU32(buf, 101 * sample_size + 2, true) > Binutils.GetU32(buf, 100 * sample_size + 2, true));
        }

        [Fact]
        public void TargetLoggerSamplesWhileItRuns()
        {
            // as DataViewerLogger: channels of a LoggerSettings, then start and download
            LoggerSettings ls = new LoggerSettings();
            ls.ChVars[0] = new DataSetting { Field = Field("counter") };
            ls.ChVars[1] = new DataSetting { Field = Field("motors[0].speed") };
            byte sample_size, st;
            uint n_samples, total;
            Assert.Equal(ReplyResult.OK, Tg.LoggerSetup(Com, 0, 10, new[] { ls.GetMemSizes()[0], ls.GetMemSizes()[1] }, new[] { ls.GetAddrs(Com, Tg)[0], ls.GetAddrs(Com, Tg)[1] }, out sample_size, out n_samples));
            Assert.Equal(6, sample_size);
            Assert.Equal(ReplyResult.OK, Tg.LoggerCtr(Com, 1, out st));
            Thread.Sleep(50);
            byte[] buf = new byte[60];
            ushort n;
            Assert.Equal(ReplyResult.OK, Tg.LoggerDownload(Com, sample_size, 0, buf, out n, out total));

            Assert.Equal(10, n);
            Assert.Equal(Binutils.GetU32(buf, 0, true) + 10, Binutils.GetU32(buf, 6, true));
            Assert.Equal(ReplyResult.OK, Tg.LoggerCtr(Com, 2, out st));
        }

        [Fact]
        public void TraceSetupWithPretriggerBeyondTheBufferIsRefused()
        {
            Assert.Equal(ReplyResult.ERROR_TRACINGSETUP_VALUES, Setup(5000, new[] { Field("counter") }, (uint)0));
        }

        [Fact]
        public void SignedSixteenBitUserVariableShowsItsSign()
        {
            string file = Path.Combine(Dir, "UserVars.xml");
            File.WriteAllText(file, "<UserVarDescList><UserVar Name=\"torque\" Kind=\"Numeric\" Number=\"1\" NumericMode=\"Signed\" Size=\"2\"/></UserVarDescList>");
            UserVarDescList list = new UserVarDescList(file, 0, false);
            Assert.Equal("-2", list.FindByName("torque").FormatValue(0xFFFE));
        }
    }
}
