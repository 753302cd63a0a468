/*
 * Each test gets its own copy of the sample folder in a temporary directory, and a target
 * simulator that works on that copy. The client connects to the simulator over UDP on loopback. T
 * is the simulator's side, used to set or inspect the target's state directly, while Tg, Net and
 * Com are the client side under test. Most tests change something through a command on one side
 * and then read it back on the other, usually with a fresh status poll.
 */
extern alias sim;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using Norlania;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The status screen's jobs through the calls it makes (Target, Network, StatusDescription,
    /// NetStatusData, RtcPresetForm) against the target stand-in connected as in ConnectTests.
    /// </summary>
    public class StatusTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance, and xUnit builds one instance per test, so every test has its
        /// own folder, which Dispose deletes whole.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-status-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly sim::TargetSim.SimTarget T;
        private readonly AppSettings Set;
        private readonly Target.Network Net;
        private readonly Target.Target Tg;
        private readonly ComV3 Com;

        public StatusTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            // The simulator is built from the copied ini before the port is rewritten. The Replace
            // below swaps the default Port=25113 for the port the simulator reports. AppSettings
            // must read the file only after that, or the client would use the default port.
            Sim = new sim::TargetSim.Simulator(ini, 0);
            T = Sim.Targets[1];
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
            // The channel is disposed before the simulator it talks to, and the directory is
            // deleted after both.
            Com.Dispose();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        private ReplyResult Poll()
        {
            // Reads the whole status block from offset 0, with its length taken from the first
            // configured target, and the result lands in Tg.StatusData.
            return Tg.StatusRefresh(Com, 0, Set.Targets[0].StatusDataLength, StatusDataFormat.StatusData);
        }

        [Fact]
        public void PresetValueComesBackInTheStatusData()
        {
            StatusDescription desc = StatusDescription.LoadFromXml(Path.Combine(Dir, "StatusDescription.xml"), null, false);
            Assert.Equal(ReplyResult.OK, Poll());
            // as the preset form: the edited field parsed into a copy of the status data, written in frames
            byte[] data = Tg.StatusData.Clone().Data;
            // bit adds up each field's BitSize in description order, so setpoint_bit ends as the
            // sum of the sizes of the fields before Setpoint. With fields of 32 and 16 bits ahead
            // of it, for example, Setpoint starts at bit 48.
            uint bit = 0;
            BufferDataFormat setpoint = default(BufferDataFormat);
            uint setpoint_bit = 0;
            foreach (BufferDataFormat f in desc.StatusDataDesc)
            {
                if (f.Name == "Setpoint") { setpoint = f; setpoint_bit = bit; }
                bit += f.BitSize();
            }
            setpoint.ParseToArray("12.5", data, setpoint_bit, setpoint.IsBigEndian);
            // Sends the block in frames of at most WorkingStatusDataNByte bytes, each with its own
            // offset. With 40 bytes and 16 per frame, the frames are 16, 16 and 8 bytes long, at
            // offsets 0, 16 and 32.
            for (ushort ofs = 0; ofs < data.Length; ofs += (ushort)Set.WorkingStatusDataNByte)
                Assert.Equal(ReplyResult.OK, Tg.TargetStatusPreset2(Com, (byte)Math.Min(Set.WorkingStatusDataNByte, data.Length - ofs), StatusDataFormat.StatusData, data, ofs));

            byte[] sent = (byte[])data.Clone();
            Assert.Equal(ReplyResult.OK, Poll());
            // all but the uptime (bytes 0..3) as written
            Assert.Equal(new ArraySegment<byte>(sent, 4, sent.Length - 4), new ArraySegment<byte>(Tg.StatusData.Data, 4, sent.Length - 4));
            Assert.Equal("12.5", setpoint.FormatValue(setpoint.ExtractValue(Tg.StatusData.Data, setpoint_bit)));
        }

        private static BufferDataFormat Field(string xml)
        {
            // Builds one field description from a single XML element; MoveToContent puts the
            // reader on that element before CreateFromXml reads it.
            System.Xml.XmlReader r = System.Xml.XmlReader.Create(new StringReader(xml));
            r.MoveToContent();
            return BufferDataFormat.CreateFromXml(r, null);
        }

        [Fact]
        public void PresetTakesANegativeValueAndAPackedEnum()
        {
            // as the preset form parses edited rows: a signed field, then a 2-bit enum by its name
            byte[] data = new byte[3];
            // -1.5 with one decimal is stored as -15, which as a big-endian 16-bit value gives
            // bytes 0xFF and 0xF1.
            Field("<DataType Name='Trim' Format='S16' IsBigEndian='true' NDecimal='1' />").ParseToArray("-1.5", data, 0, true);
            // Service is the third list string, so the value 2 goes into the 2 bits starting at
            // bit 16, which leaves byte 2 as 0x02.
            Field("<DataType Name='Mode' Format='E2' ListValues='0;1;2' ListStrings='Stop;Run;Service' />").ParseToArray("Service", data, 16, false);
            Assert.Equal(new byte[] { 0xFF, 0xF1, 0x02 }, data);
        }

        [Fact]
        public void PresetOfWrongLengthIsRefused()
        {
            Assert.Equal(ReplyResult.ERROR_TARGET_PRESET_WRONGLEN, Tg.TargetStatusPreset(Com, 40, new byte[40]));
        }

        [Fact]
        public void SetRtcIsReadBack()
        {
            Assert.Equal(ReplyResult.OK, RtcPresetForm.Preset(Set, Net, -1, Com, new DateTime(2031, 5, 6, 7, 8, 0)));
            // A 16-byte read in Bin_16byte format fills Tg.RtcData rather than StatusData.
            Assert.Equal(ReplyResult.OK, Tg.StatusRefresh(Com, 0, 16, StatusDataFormat.Bin_16byte));
            // The expected text stops at the tens digit of the seconds, so any second from 0 to 9
            // still passes.
            Assert.StartsWith("2031/05/6 - 07:08:0", StrUtils.RtcPrint_Bin16byte(Tg.RtcData.Data));
        }

        [Fact]
        public void NvDumpReadsWhatRestoreWrote()
        {
            // Each byte is i*3 truncated to a byte, so neighbouring bytes always differ and the
            // pattern wraps at i = 86, which gives 2.
            int n = (int)Set.Targets[0].DataFlashN;
            byte[] block = new byte[n], back = new byte[n];
            for (int i = 0; i < n; i++) block[i] = (byte)(i * 3);
            Assert.Equal(ReplyResult.OK, Tg.NvRestore(Com, 0x100, (ushort)n, block));
            Assert.Equal(ReplyResult.OK, Tg.NvDump(Com, 0x100, (ushort)n, back));
            Assert.Equal(block, back);
            Assert.Equal(ReplyResult.ERROR_NV_BADADDRESS, Tg.NvDump(Com, Set.Targets[0].DataFlashEnd, (ushort)n, back));
        }

        [Fact]
        public void EraseReportsProgressThenLeavesTheAreaBlank()
        {
            // A 600 ms erase polled every 100 ms gives several busy answers, and the 0x12 in the
            // first byte later shows that the erase reached it.
            T.NvEraseMs = 600;
            T.Nv[0] = 0x12;
            byte d1, d2;
            Assert.Equal(ReplyResult.OK, Tg.NvCmd(Com, Target.Target.NvCmdType.FORMAT, out d1, out d2));
            Assert.Equal(ReplyResult.ERROR_NV_BUSY, Tg.NvDump(Com, 0, 16, new byte[16]));
            int progress = -1;
            do
            {
                Thread.Sleep(100);
                Assert.Equal(ReplyResult.OK, Tg.NvCmd(Com, Target.Target.NvCmdType.QUERY_STATUS, out d1, out d2));
                // The loop treats a d1 of 1 as busy, with d2 as a progress value that must not go
                // down. Any other d1 ends the loop and must be 2.
                if (d1 == 1) { Assert.True(d2 >= progress); progress = d2; }
            } while (d1 == 1);
            Assert.Equal(2, d1);
            Assert.InRange(progress, 1, 99);
            Assert.Equal(ReplyResult.OK, Tg.NvCmd(Com, Target.Target.NvCmdType.CLEAR_STATUS, out d1, out d2));
            byte[] back = new byte[16];
            Assert.Equal(ReplyResult.OK, Tg.NvDump(Com, 0, 16, back));
            Assert.Equal(0xFF, back[0]);
        }

        [Fact]
        public void ClearRtInfoResetsTheLongestRunTime()
        {
            ComV3.TaskRtInfo[] rt = new ComV3.TaskRtInfo[2];
            // Task 0's longest run is set to 90 directly on the simulator, so the first read shows
            // it and the clear has something to reset.
            T.TaskMaxLen[0] = 90;
            Assert.Equal(ReplyResult.OK, Tg.TargetRtInfo2(Com, 0, 2, rt));
            Assert.Equal(100u, rt[0].TaskPeriod);
            Assert.Equal(90u, rt[0].TaskMaxLen);
            Assert.Equal(ReplyResult.OK, Tg.TargetCmd(Com, Target.Target.TargetCmdType.CLEAR_RT_INFO));
            Assert.Equal(ReplyResult.OK, Tg.TargetRtInfo2(Com, 0, 2, rt));
            // After CLEAR_RT_INFO, the longest run starts again from the last run, so the two are
            // equal.
            Assert.Equal(rt[0].TaskLastLen, rt[0].TaskMaxLen);
            Assert.Equal(ReplyResult.ERROR_TARGET_TASK_NUMBER, Tg.TargetRtInfo(Com, 0, 3, new ComV3.TaskRtInfo[3]));
        }

        [Fact]
        public void RebootThenReconnect()
        {
            T.UserLevel = 2;
            Assert.Equal(ReplyResult.OK, Net.Reboot(Com, false, Set.WorkingUseGoBoot));
            Assert.Equal(0, T.UserLevel);
            Assert.True(Net.ReinitAfterReboot(Com));
            Assert.True(Tg.Connected);
        }

        [Fact]
        public void StatusDataSavedToSd3LoadsBack()
        {
            // 0x7D in byte 5 is a marker that the poll brings into Tg.StatusData, so the saved
            // file is compared against data actually read.
            T.StatusData[5] = 0x7D;
            Assert.Equal(ReplyResult.OK, Poll());
            string file = Path.Combine(Dir, "status.sd3");
            XmlSerializer xs = new XmlSerializer(typeof(NetStatusData));
            // The .sd3 file is the XmlSerializer form of a NetStatusData built from the whole
            // Network, and reading it back must give the same name and raw bytes.
            using (StreamWriter w = new StreamWriter(file)) xs.Serialize(w, NetStatusData.CreateFromNetwork(Net));
            NetStatusData nsd;
            using (StreamReader r = new StreamReader(file)) nsd = (NetStatusData)xs.Deserialize(r);
            Assert.Equal("Sim1", nsd.Targets[0].Name);
            Assert.Equal(Tg.StatusData.Data, nsd.Targets[0].RawStatusData);
        }
    }
}
