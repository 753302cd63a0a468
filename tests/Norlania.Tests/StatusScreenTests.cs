extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Norlania;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The status node as MainForm2 opens it (StatusViewer2 with the sample's status description)
    /// connected to the target stand-in; the screen's calls go through Com3Obj as in the program.
    /// </summary>
    public class StatusScreenTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-screen-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly sim::TargetSim.SimTarget T;
        private readonly Target.Network Net;
        private readonly ComV3 Com;
        private readonly StatusViewer2 V;

        public StatusScreenTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            T = Sim.Targets[1];
            T.UserLevel = 2;
            T.OemData[3] = 42;
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            AppSettings set = new AppSettings(ini);
            Net = new Target.Network("Test", set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            Com = Net.CreateComV3(par, false);
            Assert.True(Net.Connect(Com).IsConnected());
            Com3Obj.Initialize(Com);
            Com3Obj.SetConnected();
            StatusDescription[,] desc = { { StatusDescription.LoadFromXml(Path.Combine(Dir, "StatusDescription.xml"), null, false) } };
            MainForm2 root = new MainForm2(set, false, false);
            root.Net = Net;
            V = new StatusViewer2(root, desc, 0);
            V.ComChanged(true); // as MainForm2.Connect does, before its first poll
            Refresh();
        }

        public void Dispose()
        {
            Com3Obj.Disconnect();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        /// <summary> The main window's status and clock poll, then the screen's refresh </summary>
        private void Refresh()
        {
            Assert.Equal(ReplyResult.OK, Net.Targets[0].StatusRefresh(Com, 0, 32, StatusDataFormat.StatusData));
            Assert.Equal(ReplyResult.OK, Net.Targets[0].StatusRefresh(Com, 0, 16, StatusDataFormat.Bin_16byte));
            V.ComChanged(true);
        }

        private string[] Lines()
        {
            TreeView tv = (TreeView)V.Controls.Find("StatusTV", true)[0];
            return tv.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        private string Field(string name)
        {
            DataGridView g = (DataGridView)V.Controls.Find("StatusDataGrid", true)[0];
            return (string)g.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == name).Cells[1].Value;
        }

        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 40 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.True(done());
        }

        [Fact]
        public void OpenShowsTheTargetStatusAndTheMenusOfItsUserLevel()
        {
            string[] lines = Lines();
            Assert.Equal("Status = 1 - Ready", lines[0]);
            Assert.Equal("Alarm = 0 - No alarm", lines[1]);
            Assert.Equal("UserLevel = SERVICE", lines[2]);
            Assert.Contains(lines, l => l.StartsWith("Time: 20"));
            Assert.Contains("Oem: SN 42 - HW 0 - options 0x0000", lines);
            Assert.Equal("Stop", Field("Mode"));
            ToolStripSplitButton flash = (ToolStripSplitButton)V.ViewerToolBar.Items["DataFlashButton"];
            Assert.True(flash.DropDownItems["DumpButton"].Available);
            Assert.False(flash.DropDownItems["OemPresetToolBtn"].Available);
        }

        [Fact]
        public void PresetThroughTheDataFlashMenuComesBackInTheStatus()
        {
            // the preset window gets the new value and PRESET; the message boxes are answered, the
            // last one ("Preset done", shown by the preset's worker thread) before the test ends
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            bool done = false;
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => !before.Contains(x)).ToList())
                {
                    if (f is StatusPresetForm)
                    {
                        DataGridView g = (DataGridView)f.Controls.Find("StatusDataGrid", true)[0];
                        g.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == "Setpoint").Cells[1].Value = "12.5";
                        ((Button)f.AcceptButton).PerformClick();
                    }
                    else if (f.Modal)
                    {
                        done |= f.Text == "Preset done";
                        f.DialogResult = DialogResult.OK;
                    }
                }
            };
            answer.Start();
            ((ToolStripSplitButton)V.ViewerToolBar.Items["DataFlashButton"]).DropDownItems["StatusPresetToolBtn"].PerformClick();
            WaitFor(() => T.StatusData[5] == 125 && done && !Application.OpenForms.Cast<Form>().Any(f => f.Modal && !before.Contains(f)));
            answer.Dispose();
            Refresh();
            Assert.Equal("12.5", Field("Setpoint"));
        }

        [Fact]
        public void OemPresetShowsTheRowsOfTheLevelTheOemDataWasReadAt()
        {
            // connected at BASIC (the OEM data read then), the level is raised on the target: the
            // preset lists Serial number and Hardware, not Options (shown from SERVICE)
            T.UserLevel = 0;
            Assert.True(Net.Connect(Com).IsConnected());
            T.UserLevel = 3;
            Refresh();
            string[] rows = null;
            Assert.Equal(new[] { "Preset done" }, Preset(V, "OemPresetToolBtn", 1, g =>
            {
                rows = g.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                g.Rows[1].Cells[1].Value = "7";
            }));
            Assert.Equal(new[] { "Serial number", "Hardware" }, rows);
            Assert.Equal(7, T.OemData[5]);
        }

        [Fact]
        public void PresetOfFusedTargetsKeepsEachTargetsOwnData()
        {
            // a second target at address 2, fused with the first (the default); the sample's update
            // file holds one target, so the project names none
            string text = File.ReadAllText(Path.Combine(Dir, "Application.ini"));
            string t1 = text.Substring(text.IndexOf("[Target1]"), text.IndexOf("[Hil]") - text.IndexOf("[Target1]"));
            string ini = Path.Combine(Dir, "Fused.ini");
            File.WriteAllText(ini, text.Replace("TargetNumber=1", "TargetNumber=2").Replace("UpdateFile=sample.spkg", "")
                .Replace("[Hil]", t1.Replace("[Target1]", "[Target2]").Replace("Name=Sim1", "Name=Sim2").Replace("SerialAddress=1", "SerialAddress=2") + "[Hil]"));
            using (sim::TargetSim.Simulator sim2 = new sim::TargetSim.Simulator(ini, 0))
            {
                File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=" + Sim.Port, "Port=" + sim2.Port));
                sim::TargetSim.SimTarget a = sim2.Targets[1], b = sim2.Targets[2];
                a.UserLevel = b.UserLevel = 2;
                a.StatusData[5] = 100; // Setpoint 10.0
                b.StatusData[5] = 200; // Setpoint 20.0
                b.StatusData[6] = 1;   // Mode Run
                AppSettings set = new AppSettings(ini);
                Target.Network net = new Target.Network("Fused", set, false);
                ChannelSelector.Params par = new ChannelSelector.Params();
                par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
                par.UdpAddress = IPAddress.Loopback;
                ComV3 com = net.CreateComV3(par, false);
                Assert.True(net.Connect(com).IsConnected());
                Com3Obj.Initialize(com);
                StatusDescription d = StatusDescription.LoadFromXml(Path.Combine(Dir, "StatusDescription.xml"), null, false);
                MainForm2 root = new MainForm2(set, false, false);
                root.Net = net;
                StatusViewer2 v = new StatusViewer2(root, new StatusDescription[,] { { d }, { d } }, 0);
                foreach (Target.Target tg in net.Targets) Assert.Equal(ReplyResult.OK, tg.StatusRefresh(com, 0, 32, StatusDataFormat.StatusData));
                v.ComChanged(true);

                string[] shown = null;
                List<string> boxes = Preset(v, "StatusPresetToolBtn", 2, g =>
                {
                    List<DataGridViewRow> setpoints = g.Rows.Cast<DataGridViewRow>().Where(r => (string)r.Cells[0].Value == "Setpoint").ToList();
                    shown = setpoints.Select(r => (string)r.Cells[1].Value).ToArray();
                    setpoints[0].Cells[1].Value = "12.5";
                });
                Assert.Equal(new[] { "10.0", "20.0" }, shown);
                Assert.Equal(new[] { "Preset done", "Preset done" }, boxes);
                Assert.Equal(125, a.StatusData[5]);
                Assert.Equal(new byte[] { 200, 1 }, new[] { b.StatusData[5], b.StatusData[6] });
            }
        }

        // Opens the preset from its button, lets edit change the grid and accepts it; returns the titles
        // of the message boxes answered until count of them showed.
        List<string> Preset(StatusViewer2 v, string button, int count, Action<DataGridView> edit)
        {
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            List<string> boxes = new List<string>();
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => !before.Contains(x) && x.Visible).ToList())
                {
                    before.Add(f);
                    if (f is StatusPresetForm)
                    {
                        edit((DataGridView)f.Controls.Find("StatusDataGrid", true)[0]);
                        ((Button)f.AcceptButton).PerformClick();
                    }
                    else
                    {
                        boxes.Add(f.Text);
                        f.DialogResult = DialogResult.OK;
                    }
                }
            };
            answer.Start();
            ((ToolStripSplitButton)v.ViewerToolBar.Items["DataFlashButton"]).DropDownItems[button].PerformClick();
            WaitFor(() => boxes.Count == count);
            answer.Dispose();
            return boxes;
        }

        [Fact]
        public void ClearRtInfoThroughTheUtilityMenu()
        {
            // the task poll that the opening started ends first: a poll after the clear raises the maximum again
            DataGridView tasks = (DataGridView)V.Controls.Find("TaskView", true)[0];
            WaitFor(() => (string)tasks.Rows[0].Cells[3].Value != "");
            T.TaskMaxLen[0] = 90;
            ((ToolStripSplitButton)V.ViewerToolBar.Items["UtilButton"]).DropDownItems["ClearRtInfoButton"].PerformClick();
            WaitFor(() => T.TaskMaxLen[0] == 0);
        }

        [Fact]
        public void TaskFiguresStayWhenTheLinkGoesDown()
        {
            DataGridView tasks = (DataGridView)V.Controls.Find("TaskView", true)[0];
            WaitFor(() => ((string)tasks.Rows[0].Cells[4].Value ?? "").Contains("/ 1024"));
            Com3Obj.Disconnect();
            V.ComChanged(false);
            for (int i = 0; i < 10; i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.Contains("/ 1024", (string)tasks.Rows[0].Cells[4].Value);
        }
    }
}
