/*
 * Drives the CANopen viewer window end to end against a simulated CAN node. Each test copies the
 * sample settings into a fresh temporary folder, points the stubbed CAN bus at the node's port,
 * builds CanOpenViewer2 on a MainForm2, then presses toolbar buttons and checks the log box, the
 * overlay list and the node's state. Any modal form a click raises is answered by a timer that
 * runs inside that form's own message loop. Logger polling is driven by calling the private tick
 * handler directly rather than waiting for the viewer's timer. Dispose puts the bus port back and
 * deletes the folder.
 */
extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CanOpenViewer;
using Norlania.CanOpenViewer;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The CANopen screen as MainForm2 builds it (Working\UseCanOpenViewer of sample/) against the
    /// drive of TargetSim on the loopback CAN bus; modal forms are handled by an answer callback.
    /// </summary>
    public class CanOpenViewerTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-coviewer-" + Guid.NewGuid().ToString("N"));
        private readonly string CoIni;
        private readonly AppSettings Set;
        private readonly sim::TargetSim.CanNode Node;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the port as it was
        /// before the constructor points the bus at the node. Dispose writes it back so later tests
        /// that use Stubs.CanBus see the original port.
        /// </summary>
        private readonly int OldBusPort = Stubs.CanBus.BusPort;
        /// <summary>
        /// Titles of every modal form that Click closed, in the order they appeared. Tests check it
        /// to prove that no dialog appeared, or that exactly one did.
        /// </summary>
        private readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// Set only by Open, so that Dispose can release the viewer. It stays null when a test
        /// never opens one, hence the null-conditional call in Dispose.
        /// </summary>
        private CanOpenViewer2 Viewer;

        public CanOpenViewerTests()
        {
            // Five levels up from the test binary's folder is where sample/ is expected. With a
            // different output layout GetFiles throws and every test fails in setup.
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            // Only top-level files are copied. Tests edit these copies, never the sample itself.
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            CoIni = Path.Combine(Dir, "CanOpenViewer.ini");
            Set = new AppSettings(Path.Combine(Dir, "Application.ini"));
            // The tests depend on the sample enabling Working\UseCanOpenViewer, so a changed
            // sample fails here rather than in a later test.
            Assert.True(Set.WorkingUseCanopenViewer);
            // A 100 ms heartbeat means a one-second run sees about ten heartbeat frames, enough
            // for the overlay count check of at least 2.
            Node = new sim::TargetSim.CanNode(1, 0) { HeartbeatMs = 100 };
            Stubs.CanBus.BusPort = Node.Port;
        }

        public void Dispose()
        {
            Viewer?.Dispose();
            Node.Dispose();
            Stubs.CanBus.BusPort = OldBusPort;
            Directory.Delete(Dir, true);
        }

        private CanOpenViewer2 Open()
        {
            // A new MainForm2 is created as the owner on each call. The viewer is also stored so
            // that Dispose releases it.
            Viewer = new CanOpenViewer2(new MainForm2(Set, false, false));
            return Viewer;
        }

        private static T Find<T>(Control c, string name) where T : Control
        {
            // Searches every descendant. If no control has the name, indexing [0] throws and fails
            // the test.
            return (T)c.Controls.Find(name, true)[0];
        }

        private static ToolStripItem Button(CanOpenViewer2 v, string name)
        {
            // Only the first ToolStrip among the viewer's direct children is searched. The indexer
            // returns null for an unknown name.
            return v.Controls.OfType<ToolStrip>().First().Items[name];
        }

        /// <summary> Clicks a button; each modal form it opens is handed to answer, then closed with its result </summary>
        private void Click(CanOpenViewer2 v, string name, Func<Form, DialogResult> answer = null)
        {
            // Snapshot of the forms already open, so that only forms created by this click get
            // answered.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            // A WinForms timer's Tick is dispatched by whatever message loop is running. It
            // therefore still fires while PerformClick is blocked inside a dialog's ShowDialog.
            Timer t = new Timer { Interval = 50 };
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !before.Contains(f)).ToList())
                {
                    Boxes.Add(f.Text);
                    // Setting DialogResult on a modal form closes it and makes ShowDialog return
                    // that value. With no callback, every dialog is accepted with OK.
                    f.DialogResult = answer != null ? answer(f) : DialogResult.OK;
                }
            };
            t.Start();
            Button(v, name).PerformClick();
            // Reached only after the click handler, and any dialog it opened, has returned.
            t.Dispose();
        }

        /// <summary> Logger ticks for about ms milliseconds </summary>
        private static void Run(CanOpenViewer2 v, int ms)
        {
            // Found by reflection because the handler is private. If it is renamed, the lookup
            // returns null and Invoke throws NullReferenceException.
            MethodInfo tick = typeof(CanOpenViewer2).GetMethod("PollTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
            // One tick every 20 ms plus the tick's own time, so 1000 ms gives roughly 50 polls.
            // The loop ends at the deadline, not after a fixed number of ticks.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; System.Threading.Thread.Sleep(20))
                tick.Invoke(v, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void LoggingOnIxxatShowsTheNodesFrames()
        {
            CanOpenViewer2 v = Open();
            Click(v, "StartButton");
            // An error box would have been auto-accepted but still recorded, so an empty list
            // proves that Start raised no dialog.
            Assert.Empty(Boxes);
            Assert.False(Button(v, "StartButton").Enabled);
            Run(v, 1000);
            // In CANopen, a node's heartbeat uses COB-ID 0x700 plus the node id, and one data byte
            // of 05 is the operational state. The next line checks the decoded form of the same
            // frame.
            Assert.Contains("RX 701 [1] 05", Find<TextBox>(v, "LogBox").Text);
            Assert.Contains("HEARTBEAT node 1 OPERATIONAL", Find<TextBox>(v, "LogBox").Text);

            Click(v, "Cia402Button");
            // The CiA 402 form is found after Click has returned, so it is shown modeless and must
            // be closed here.
            Form cia = Application.OpenForms.OfType<CanOpen_Cia402Form>().Single();
            cia.Close();
        }

        [Fact]
        public void MediumThatCannotBeOpenedIsReported()
        {
            // Changes the sample's bitrate from 500 to 100, which the medium rejects. If the
            // sample text ever differs, Replace changes nothing and the box assertion fails.
            File.WriteAllText(CoIni, File.ReadAllText(CoIni).Replace("Bitrate=500", "Bitrate=100"));
            CanOpenViewer2 v = Open();
            Click(v, "StartButton");
            Assert.Equal(new[] { "Cannot open the medium" }, Boxes);
            Assert.Contains("Wrong baudrate selected", Find<TextBox>(v, "LogBox").Text);
            // A failed start must leave the toolbar idle: Start enabled and Stop disabled.
            Assert.True(Button(v, "StartButton").Enabled);
            Assert.False(Button(v, "StopButton").Enabled);
        }

        [Fact]
        public void SettingsAreSavedAndTheOverlayShowsOneRowPerNode()
        {
            CanOpenViewer2 v = Open();
            Click(v, "SettingsButton", f =>
            {
                // Index 1 of DisplayCombo is the overlay mode, as the ini check after the dialog
                // shows.
                Find<ComboBox>(f, "DisplayCombo").SelectedIndex = 1;
                return DialogResult.OK;
            });
            // Accepting the settings dialog writes CanOpenViewer.ini at once, before any start.
            Assert.Contains("DisplayMode=overlay", File.ReadAllText(CoIni));
            Click(v, "StartButton");
            Run(v, 1000);
            // Overlay rows are keyed by node number. Column 1 holds the COB-ID, and column 5 must
            // reach at least 2 after a second of 100 ms heartbeats.
            ListViewItem row = Find<ListView>(v, "OverlayView").Items["1"];
            Assert.Equal("701", row.SubItems[1].Text);
            Assert.True(int.Parse(row.SubItems[5].Text) >= 2);
            // In overlay mode the heartbeat frames go to the list and not to the log.
            Assert.DoesNotContain("701", Find<TextBox>(v, "LogBox").Text);
        }

        [Fact]
        public void SetpointScheduleIsWrittenToTheDrive()
        {
            // Mode 3 is profile velocity in CiA 402, whose target velocity is object 60FF, the
            // object the log lines below name.
            Node.Mode = 3;
            CanOpenViewer2 v = Open();
            Click(v, "SchedulerButton", f =>
            {
                Find<CheckBox>(f, "SchedulerEnable").Checked = true;
                DataGridView g = Find<DataGridView>(f, "SetpointDGV");
                // Both rows have 1 in column 0. Column 1 holds the setpoints, 100 and then -200.
                g.Rows[0].Cells[0].Value = "1";
                g.Rows[0].Cells[1].Value = "100";
                g.Rows[1].Cells[0].Value = "1";
                g.Rows[1].Cells[1].Value = "-200";
                ((Button)f.Controls.Find("OkButton", true)[0]).PerformClick();
                return DialogResult.OK;
            });
            Click(v, "StartButton");
            // Run is pressed after logging has started, because the schedule's writes are reported
            // in the log.
            Click(v, "RunButton");
            Run(v, 2500);
            string log = Find<TextBox>(v, "LogBox").Text;
            Assert.Contains("Setpoint 100 to 60FF", log);
            Assert.Contains("Setpoint -200 to 60FF", log);
            Assert.Contains("Setpoint schedule done", log);
            // The drive keeps the last setpoint of the schedule.
            Assert.Equal(-200, Node.TargetVel);
        }
    }
}
