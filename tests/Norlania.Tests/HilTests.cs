/*
 * Runs the fieldbus-module jobs of the HIL viewer against the second simulated target: reading
 * firmware info, listing and deleting module files, downloading a protocol chosen in the
 * FbsChooser dialog, rebooting, and the hil_info and hil_update text commands. Setup copies the
 * sample files into a private folder, points the ini at the simulator's port, connects over
 * loopback UDP, and then hands the connected ComV3 to the shared Com3Obj before creating the gate.
 * HilEngine calls go through that gate, while the assertions look straight into the simulated
 * module's files, serial number and reset count.
 */
extern alias sim;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using HilViewer;
using Norlania.Com;
using Norlania.Server;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The fieldbus protocol jobs as HilViewer2 and the hil_* commands run them (HilEngine through a
    /// gate over ComV3) against the fieldbus module of the target stand-in.
    /// </summary>
    public class HilTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-hil-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly AppSettings Set;
        private readonly Target.Network Net;
        private readonly ComV3 Com;
        private readonly IHilComGate Gate;

        public HilTests()
        {
            // Goes five levels up from the test binaries' folder to reach the repository's sample
            // folder.
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            // The simulator must exist before this edit, since its port replaces the 25113 named
            // in the sample ini.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
            Net = new Target.Network("Test", Set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            Com = Net.CreateComV3(par, false);
            Assert.True(Net.Connect(Com).IsConnected());
            // the gate of HilViewer2: the shared channel under Com3Obj
            Com3Obj.Initialize(Com);
            Com3Obj.SetConnected();
            Gate = new HilComGateCom3();
        }

        public void Dispose()
        {
            // Disconnects the shared Com3Obj before the simulator stops and the folder is deleted.
            Com3Obj.Disconnect();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// The fieldbus module is the simulator's second target; tests read its state directly to
        /// check what the engine did.
        /// </summary>
        private sim::TargetSim.SimTarget Module { get { return Sim.Targets[1]; } }

        private HilEngine.HilState ReadState()
        {
            // Always reads through the first target, with a fresh progress state each time.
            return HilEngine.ReadState(Gate, Net, Set, 0, new HilProgressState());
        }

        [Fact]
        public void ModuleInfoShowsTheRunningFirmware()
        {
            HilEngine.HilState st = ReadState();
            Assert.True(st.Success);
            Assert.Equal("EtherCAT Slave", st.FwInfo.Name);
            Assert.Equal(new Version(4, 7, 0, 2), st.FwInfo.Ver);
            // The serial number reported through the gate must be the one the simulated module
            // holds.
            Assert.Equal(Module.HilSerial, st.HwIdent.ulSerialNumber);
            Assert.Equal(HilFieldbusType.Ethercat, HilEngine.GetRunningFieldbusType(st));
            Assert.False(st.Netx90);
        }

        [Fact]
        public void ListAndDeleteFiles()
        {
            // The module starts with a single file, ECS.nxf, listed at 0 kb.
            Assert.Equal("DirList:\r\n  ECS.nxf : 0kb", HilEngine.RunListFiles(Gate, false).Msg);
            HilEngine.HilCmdResult del = HilEngine.RunDeleteFiles(Gate);
            Assert.True(del.Success, del.Msg);
            // Deleting reports how many files went, then the listing shows none.
            Assert.Equal("Successfully deleted 1 file(s)", del.Msg);
            Assert.Equal("DirList: no file found", HilEngine.RunListFiles(Gate, false).Msg);
        }

        [Fact]
        public void FieldbusChosenFromTheListIsDownloadedAndRuns()
        {
            HilFieldbusInfo fb;
            using (FbsChooser dlg = new FbsChooser(Set, ReadState(), false))
            {
                // the user picks the one fieldbus offered
                DataGridView grid = (DataGridView)dlg.Controls.Find("FbsGrid", true)[0];
                Assert.Equal(1, grid.Rows.Count);
                grid.Rows[0].Selected = true;
                fb = dlg.GetSelectedFbsInfo();
            }
            Assert.Equal(new Version(4, 8, 0, 0), fb.Version);

            HilEngine.HilUpdateResult res;
            // The update file comes from the copied sample folder and is streamed to the module
            // under its NxFileName.
            using (FileStream fs = new FileStream(Path.Combine(Dir, fb.UpdateFile), FileMode.Open, FileAccess.Read))
                res = HilEngine.HilUpdate(Gate, Set, HilEngine.HilFieldbusTypeToString(fb.Type), fb.NxFileName, fs, false, new HilProgressState());
            Assert.True(res.Success, res.Msg);
            // The module must hold exactly the bytes of the sample file under that name, and the
            // listing then shows it at 2 kb.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Dir, fb.UpdateFile)), Module.HilFiles[fb.NxFileName]);
            Assert.Equal("DirList:\r\n  ecs_v4_8.nxf : 2kb", HilEngine.RunListFiles(Gate, false).Msg);

            HilEngine.HilState st = ReadState();
            Assert.Equal(new Version(4, 8, 0, 0), st.FwInfo.Ver);
            // After the update the running version matches the offer, so no further choice is
            // needed.
            Assert.True(HilEngine.GetUpdateChoices(Set, st, false).UpToDate);
        }

        [Fact]
        public void RebootRestartsTheModuleAndTheTarget()
        {
            Assert.True(HilEngine.RunReboot(Gate).Success);
            // The module counts its resets; one reboot through the gate means exactly one reset.
            Assert.Equal(1, Module.HilResets);
            // RebootRequest goes through Com and the network, and the target must be connected
            // again afterwards.
            Assert.True(HilEngine.RebootRequest(Com, Net, Set));
            Assert.True(Net.Targets[0].Connected);
        }

        [Fact]
        public void ModuleWithoutProtocolIsOfferedTheListOnlyFromTheUpdateUserLevel()
        {
            // After boot start the module runs no protocol, so the state still reads but has no
            // firmware info.
            Assert.True(HilEngine.RunBootStart(Gate).Success);
            HilEngine.HilState st = ReadState();
            Assert.True(st.Success);
            Assert.Null(st.FwInfo);
            // Changing the stack is refused at user level 2 and allowed at 3; the update list is
            // empty with the flag false and holds the one entry with it true.
            Assert.False(HilEngine.CanChangeStack(Set, st, 2u));
            Assert.Empty(HilEngine.GetUpdateChoices(Set, st, false).Entries);
            Assert.True(HilEngine.CanChangeStack(Set, st, 3u));
            Assert.Single(HilEngine.GetUpdateChoices(Set, st, true).Entries);
        }

        [Fact]
        public void TextServerHilInfoAndHilUpdate()
        {
            // The text server opens its own connection with the connect command, separate from the
            // test's Com.
            MainServer srv = new MainServer(Set, false);
            Assert.True(srv.ExecuteCmd("connect udp 127.0.0.1").Success);
            CmdResult r = srv.ExecuteCmd("hil_info");
            Assert.True(r.Success, r.Output);
            // hil_info prints name, version and release date on separate CRLF-ended lines.
            Assert.Equal("Fieldbus: EtherCAT Slave\r\nVersion: 4.7.0.2\r\nRelease: 2024/Mar/01\r\n", r.Output);

            // A file that does not exist fails with a message naming it, before anything is sent
            // to the module.
            r = srv.ExecuteCmd("hil_update missing.nxf");
            Assert.False(r.Success);
            Assert.Equal("hil_update: cannot find file 'missing.nxf'", r.Output);

            string nxf = Path.Combine(Dir, "ecs_v4_8.nxf");
            r = srv.ExecuteCmd("hil_update " + nxf);
            Assert.True(r.Success, r.Output);
            Assert.Equal("hil_update: update to '" + nxf + "' done", r.Output);
            // Only the start is checked, since the lines after the version differ for the new
            // firmware.
            Assert.StartsWith("Fieldbus: EtherCAT Slave\r\nVersion: 4.8.0.0", srv.ExecuteCmd("hil_info").Output);
        }
    }
}
