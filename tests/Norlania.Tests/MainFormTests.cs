/*
 * Drives the program's main window end to end in one process. Each test copies the whole sample
 * project into a fresh temporary folder, starts the simulated target and points the copied
 * settings file at the target's port. It then opens MainForm2 and works the window's toolbar,
 * menus and trees. Dialogs that a step opens are answered by Step, whose WinForms timer fires on
 * the UI thread while the step is blocked in its own modal loop. WaitFor pumps messages until a
 * condition holds. Dispose stops the shown screen's refresh timer and closes the window, then
 * tears down the simulator, the folder and the cached level keys.
 */
extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Norlania;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The main window's jobs as the program runs them: MainForm2 shown with sample/ (its Load opens
    /// the channel dialog and the start splash), then its own buttons and menus, against the target
    /// stand-in started in-process. A timer answers only the dialogs that the step opens.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own copy of the sample; Dispose deletes the folder
        /// recursively.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-main-" + Guid.NewGuid().ToString("N"));
        private readonly string Ini;
        private readonly sim::TargetSim.Simulator Sim;
        private readonly sim::TargetSim.SimTarget T;
        /// <summary>
        /// Set only by Open; tests that never open the window leave it null, and Dispose checks for
        /// that.
        /// </summary>
        private MainForm2 F;

        public MainFormTests()
        {
            // Five directory levels above the test assembly's base directory, where the sample
            // folder is kept.
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Each file's path relative to sample (the +1 drops the separator) is rebuilt
                // under Dir, so subfolders keep their layout.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, f.Substring(sample.Length + 1))));
                File.Copy(f, Path.Combine(Dir, f.Substring(sample.Length + 1)));
            }
            Ini = Path.Combine(Dir, "Application.ini");
            // The simulator is built from the copied settings, and its Port is then written in
            // place of the sample's fixed UDP port, so the window connects to this instance.
            Sim = new sim::TargetSim.Simulator(Ini, 0);
            // Target 1 of the simulator is the one whose state the tests set and check: user
            // level, alarm code, OEM data and lists.
            T = Sim.Targets[1];
            File.WriteAllText(Ini, File.ReadAllText(Ini).Replace("Port=25113", "Port=" + Sim.Port));
        }

        public void Dispose()
        {
            if (F != null && !F.IsDisposed)
            {
                // the screen on show stops its refresh timer, as when the window leaves it
                foreach (Viewer2 v in C<SplitContainer>(F, "ContentContainer").Panel2.Controls.OfType<Viewer2>().ToList()) v.VisibilityChanged(false);
                // Close may open a dialog; Step answers any such dialog with No, so Close returns
                // and the window really closes.
                Step(F.Close, f => f.DialogResult = DialogResult.No);
            }
            Sim.Dispose();
            Directory.Delete(Dir, true);
            Ul.UlSession.ClearAll(); // a level's key cached by one test is not the next one's
        }

        /// <summary> Runs a step while a timer hands each dialog it opens, once, to answer </summary>
        private static void Step(Action step, Action<Form> answer, Func<bool> until = null)
        {
            // Forms that are already open before the step, the main window among them, are marked
            // seen, so the timer never answers them.
            List<Form> seen = Application.OpenForms.Cast<Form>().ToList();
            Exception err = null;
            // A WinForms timer ticks on the UI thread, so it still fires while step() sits in a
            // modal ShowDialog loop; this is how dialogs opened synchronously by the step get
            // answered.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !seen.Contains(f)).ToList())
                {
                    if (f is MainForm2 || f is OperationInProgress) continue; // the start splash closes by itself
                    // The form is added before it is answered, so a dialog that stays visible
                    // across later ticks is answered only once.
                    seen.Add(f);
                    // A failing answer keeps only the first exception and aborts the dialog, so
                    // the blocked step can return; the failure is rethrown after the timer is
                    // gone.
                    try { answer(f); }
                    catch (Exception ex) { err = err ?? ex; f.DialogResult = DialogResult.Abort; }
                }
            };
            t.Start();
            try
            {
                step();
                // The wait also ends when an answer fails, since the condition may then never
                // become true.
                if (until != null && err == null) WaitFor(() => until() || err != null);
            }
            finally { t.Dispose(); }
            // The answer's exception is wrapped, so the test reports what went wrong inside the
            // dialog.
            if (err != null) throw new Exception("answer failed", err);
            // The condition is checked once more after the timer stops; with until null, the step
            // finishing is all that is checked.
            if (until != null) Assert.True(until());
        }

        private static void WaitFor(Func<bool> done)
        {
            // Up to 250 rounds of 20 ms, about five seconds plus message handling, pumping the UI
            // queue each round so the form's timers and posted work run on this thread.
            for (int i = 0; i < 250 && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
            // Fails the test if the condition still does not hold after the last round.
            Assert.True(done());
        }

        private static T C<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants; the [0] throws if no control has that name, and the cast
            // throws if the control is of another type.
            return (T)parent.Controls.Find(name, true)[0];
        }

        private ToolStripItem Item(string name)
        {
            IEnumerable<ToolStripItem> all = C<ToolStrip>(F, "MainToolStrip").Items.Cast<ToolStripItem>();
            // Two rounds of flattening reach items nested up to two drop-down levels below the
            // toolbar; each round keeps the items it already had, so an item can appear twice, and
            // First takes the earliest.
            for (int i = 0; i < 2; i++) all = all.Concat(all.OfType<ToolStripDropDownItem>().SelectMany(d => d.DropDownItems.Cast<ToolStripItem>()));
            // Throws if no item of that name exists within these levels.
            return all.First(t => t.Name == name);
        }

        /// <summary>
        /// The object tree's root text carries the connection state in parentheses, such as "Sample
        /// (ONLINE)"; the tests use it as their readiness signal.
        /// </summary>
        private string Root() { return C<TreeView>(F, "ObjectTV").Nodes[0].Text; }

        /// <summary> Opens the window and answers its channel dialog with UDP 127.0.0.1 or Start Offline </summary>
        private void Open(bool udp)
        {
            // Show runs Load, which opens the channel dialog; Step answers that dialog and waits
            // until the root text shows the chosen state.
            F = new MainForm2(new AppSettings(Ini), false, false);
            Step(F.Show, f =>
            {
                // Start Offline instead of OK brings the window up without a connection.
                if (!udp) C<Button>(f, "OfflineButt").PerformClick();
                else
                {
                    C<RadioButton>(f, "UdpRadio").Checked = true;
                    C<TextBox>(f, "UdpAddressBox").Text = "127.0.0.1";
                    C<Button>(f, "OkButton").PerformClick();
                }
            }, () => Root() == (udp ? "Sample (ONLINE)" : "Sample (offline)"));
        }

        [Fact]
        public void ConnectShowsTheNetworkOnlineAndPollsItsStatus()
        {
            Open(true);
            TreeView status = C<TreeView>(F, "StatusTV");
            // Waits for the first status poll to fill in the status tree.
            WaitFor(() => status.Nodes[0].Nodes[0].Text == "Status = 1 - Ready");
            // Only the simulator changes here: the window's periodic poll picks up the alarm code
            // and turns the root to ALARM.
            T.AlarmCode = 0x0102;
            WaitFor(() => Root() == "Sample (ALARM)");
        }

        [Fact]
        public void DisconnectGoesOffline()
        {
            Open(true);
            Item("DisconnectButt").PerformClick();
            WaitFor(() => Root() == "Sample (offline)");
            // Com3Obj holds the shared connection state, and the disconnect has to clear it.
            Assert.False(Com.Com3Obj.IsConnected());
            // After the disconnect, the toolbar offers Connect again.
            Assert.True(Item("ConnectButt").Visible);
        }

        [Fact]
        public void DisconnectAfterASelectedStatusLineGoesOffline()
        {
            Open(true);
            TreeView status = C<TreeView>(F, "StatusTV"), objects = C<TreeView>(F, "ObjectTV");
            WaitFor(() => status.Nodes[0].Nodes.Count > 0);
            // A selected status line is the node that the disconnect's rebuild has to drop.
            status.SelectedNode = status.Nodes[0].Nodes[0];
            objects.SelectedNode = objects.Nodes[0].Nodes[0].Nodes[0]; // Parameter > Motor: the status tree is hidden
            Item("DisconnectButt").PerformClick(); // its rebuild drops the selected line
            // Checked without waiting, so the disconnect must be finished when the click returns.
            Assert.Equal("Sample (offline)", Root());
            Assert.True(Item("ConnectButt").Visible);
        }

        [Fact]
        public void DisconnectReleasesTheListScreenOnShow()
        {
            Open(true);
            TreeView tree = C<TreeView>(F, "ObjectTV");
            // Single throws unless exactly one top-level child is named List.
            TreeNode lists = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "List");
            // The list screen is the node's Tag; it is kept here to check that the disconnect
            // disposes it.
            Control events = (Control)lists.Nodes[0].Tag;
            // Selecting the node puts its screen on show, so the disconnect has to release a
            // visible screen.
            tree.SelectedNode = lists.Nodes[0];
            Item("DisconnectButt").PerformClick(); // the list screens are made anew
            WaitFor(() => Root() == "Sample (offline)");
            Assert.True(events.IsDisposed);
            // Reconnects through the channel dialog, answered the same way as Open's UDP choice.
            Step(Item("ConnectButt").PerformClick, f =>
            {
                C<RadioButton>(f, "UdpRadio").Checked = true;
                C<TextBox>(f, "UdpAddressBox").Text = "127.0.0.1";
                C<Button>(f, "OkButton").PerformClick();
            }, () => Root() == "Sample (ONLINE)");
            tree.SelectedNode = lists.Nodes[0];
            // The control now shown in the content panel is the node's new Tag, the list screen
            // made after the reconnect.
            Assert.Same(lists.Nodes[0].Tag, C<SplitContainer>(F, "ContentContainer").Panel2.Controls[0]);
            tree.SelectedNode = tree.Nodes[0]; // back to the status screen, which Dispose stops
        }

        [Fact]
        public void StartOfflineThenCancelledConnectStaysOffline()
        {
            Open(false);
            Assert.False(Com.Com3Obj.IsConnected());
            // after Start Offline, Cancel of the channel dialog no longer ends the program: the
            // window refreshes offline (its list screens are made anew)
            TreeNode lists = C<TreeView>(F, "ObjectTV").Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "List");
            object events = lists.Nodes[0].Tag;
            // The wait checks that the List node was rebuilt: it has one child, whose Tag is a
            // different object from before.
            Step(Item("ConnectButt").PerformClick, f => f.DialogResult = DialogResult.Cancel, () => lists.Nodes.Count == 1 && lists.Nodes[0].Tag != events);
            Assert.Equal("Sample (offline)", Root());
        }

        [Fact]
        public void ChannelDialogFirstStartChoosesTheActiveUsbOverCan()
        {
            // UDP is turned off by replacing its Enable line, and appended sections enable USB and
            // FD-CAN and disable serial.
            File.WriteAllText(Ini, File.ReadAllText(Ini).Replace("[Udp]\nEnable=1", "[Udp]\nEnable=0")
                + "\n[Serial]\nEnable=0\n[Usb]\nEnable=1\n[FdCan]\nEnable=1\n");
            // The dialog is built directly, without the main window, and disposed at the end of
            // the block.
            using (ChannelSelector cs = new ChannelSelector(new AppSettings(Ini)))
            {
                cs.RefreshPorts(); // no medium saved for this project, UDP off: the fallback picks the USB device
                Assert.True(C<RadioButton>(cs, "UsbRadio").Checked);
                Assert.False(C<RadioButton>(cs, "CanRadio").Checked);
            }
        }

        [Fact]
        public void UserLevelNeedsItsPassword()
        {
            Open(true);
            ToolStripSplitButton ul = (ToolStripSplitButton)Item("UlChangeButt");
            List<string> boxes = new List<string>();
            // The wrong password goes first and the right one second, each through a fresh click
            // on the drop-down item.
            foreach (string pwd in new[] { "wrong", "factory" })
            {
                ul.ShowDropDown(); // the marks follow the target's level
                Step(() => ul.DropDownItems["UL3Butt"].PerformClick(), f =>
                {
                    // Any dialog that is not the password form is a message box; its caption is
                    // recorded and it is closed with OK.
                    if (!(f is PwdForm)) { boxes.Add(f.Text); f.DialogResult = DialogResult.OK; return; }
                    C<TextBox>(f, "ValueText").Text = pwd;
                    C<Button>(f, "okButton").PerformClick();
                });
                // A wrong password must leave the simulated target at level 0.
                if (pwd == "wrong") Assert.Equal(0, T.UserLevel);
            }
            // Exactly one error box, from the wrong password; the right one opens none.
            Assert.Equal(new[] { "User level change error" }, boxes);
            Assert.Equal(3, T.UserLevel);
        }

        [Fact]
        public void PresetOemAfterRaisingTheUserLevel()
        {
            Open(true); // the target starts at BASIC
            // Raises the level to 3 with the factory password; the OEM preset item only becomes
            // available after that, hence the wait below.
            Step(() => ((ToolStripSplitButton)Item("UlChangeButt")).DropDownItems["UL3Butt"].PerformClick(), f =>
            {
                C<TextBox>(f, "ValueText").Text = "factory";
                C<Button>(f, "okButton").PerformClick();
            });
            ToolStripItem oem = Item("OemPresetToolBtn");
            WaitFor(() => oem.Available);
            List<string> boxes = new List<string>();
            // The preset form's grid takes the new value and is accepted; the message box that
            // follows is recorded, and it ends the wait.
            Step(oem.PerformClick, f =>
            {
                if (!(f is StatusPresetForm)) { boxes.Add(f.Text); f.DialogResult = DialogResult.OK; return; }
                C<DataGridView>(f, "StatusDataGrid").Rows[2].Cells[1].Value = "0x00A5"; // Options, shown from SERVICE
                ((Button)f.AcceptButton).PerformClick();
            }, () => boxes.Count > 0);
            Assert.Equal(new[] { "Preset done" }, boxes);
            // The value entered in the grid's Options row is checked in the simulator's OEM data
            // at index 7.
            Assert.Equal(0xA5, T.OemData[7]);
        }

        [Fact]
        public void UserAlarmEventAndClearReachTheTarget()
        {
            // Inserted right after the section header, this setting lowers the minimum user level
            // of the USER event item to 1.
            File.WriteAllText(Ini, File.ReadAllText(Ini).Replace("[Working]", "[Working]\nStatusUsrEvtMinUl=1"));
            Open(true);
            ToolStripItem alarm = Item("UserAlrButton"), ev = Item("UserEvtButton");
            T.UserLevel = 1; // the USER event item shows from its own minimum level, the alarm from FACTORY
            WaitFor(() => ev.Available && !alarm.Available);
            // At level 3 both items show.
            T.UserLevel = 3;
            WaitFor(() => alarm.Available && ev.Available);
            // The alarm's confirmation is answered with OK; the window's poll then shows ALARM.
            Step(alarm.PerformClick, f => f.DialogResult = DialogResult.OK, () => Root() == "Sample (ALARM)");
            Assert.Equal(sim::TargetSim.SimTarget.USER_ALARM, T.AlarmCode);
            // Clearing opens no dialog, so the answer does nothing; the wait ends when the root is
            // back ONLINE.
            Step(Item("ClrAlrButton").PerformClick, f => { }, () => Root() == "Sample (ONLINE)");
            Step(ev.PerformClick, f => f.DialogResult = DialogResult.OK, () => T.AlarmCode == sim::TargetSim.SimTarget.USER_EVENT);
            // At the end, the target's first list holds three records.
            Assert.Equal(3, T.Lists[0].Records.Count);
        }

        [Fact]
        public void FieldbusUpdateButtonShowsAtTheFirstSelection()
        {
            Open(true);
            TreeView tree = C<TreeView>(F, "ObjectTV");
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Fieldbus Protocol");
            ToolStripItem update = Item("UpdateButton2"); // shown by the screen's timer once the module is read
            // Placement Main means the item sits on the toolbar itself, not in the overflow and
            // not hidden.
            WaitFor(() => update.Placement == ToolStripItemPlacement.Main);
            tree.SelectedNode = tree.Nodes[0]; // back to the status screen, which Dispose stops (the close shows it again)
        }

        [Fact]
        public void CtrlDOpensTheConsoleThatTheLogReaches()
        {
            Open(false);
            // A key-down message for D is handed straight to ProcessCmdKey with Control held;
            // calling Form's method through reflection still runs MainForm2's override, because
            // the method is virtual.
            Message m = Message.Create(F.Handle, 0x100, (IntPtr)Keys.D, IntPtr.Zero); // WM_KEYDOWN
            typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(F, new object[] { m, Keys.Control | Keys.D });
            // DebugTerm sits inside the console form, and FindForm reaches that form.
            Form console = F.DebugTerm.FindForm();
            Assert.True(console.Visible);
            // the window's timer hands each log line to the console
            LOG.Info("line for the console");
            RichTextBox screen = F.DebugTerm.Controls.OfType<RichTextBox>().Single();
            WaitFor(() => screen.Text.Contains("line for the console"));
            console.Close(); // closing only hides the console
            Assert.False(console.IsDisposed);
        }

        [Fact]
        public void HelpEntryStartsItsFile()
        {
            // the entry's file is a script here, so that its start shows without a viewer
            string help = Path.Combine(Dir, "help.sh");
            // The script touches a marker file named after its own path plus .opened, and the test
            // waits for that file.
            File.WriteAllText(help, "#!/bin/sh\ntouch \"$0.opened\"\n");
            // The execute bit lets the script be started as a program; this needs chmod on the
            // path.
            System.Diagnostics.Process.Start("chmod", "+x " + help).WaitForExit();
            // The doubled backslash in the C# string is a single backslash in the settings file;
            // the first help entry's value is pointed at the script.
            File.WriteAllText(Ini, File.ReadAllText(Ini).Replace("HelpEntry1\\Value=Help.html", "HelpEntry1\\Value=" + help));
            Open(false);
            ToolStripDropDownItem menu = (ToolStripDropDownItem)Item("helpToolStripMenuItem");
            // The project's help entry comes first in the Help menu, then Console.
            Assert.Equal(new[] { "Sample help", "Console" }, menu.DropDownItems.Cast<ToolStripItem>().Take(2).Select(i => i.Text));
            menu.DropDownItems[0].PerformClick();
            WaitFor(() => File.Exists(help + ".opened"));
        }

        [Fact]
        public void AboutShowsTheProjectSupport()
        {
            Open(false);
            string[] texts = null;
            Step(Item("AboutTs").PerformClick, f =>
            {
                // The texts of the controls inside the About dialog's first control are collected
                // before the dialog is closed.
                texts = f.Controls[0].Controls.Cast<Control>().Select(c => c.Text).ToArray();
                f.DialogResult = DialogResult.OK;
            });
            // The sample project's support lines must be among those texts.
            Assert.Contains("Support: www.support.example", texts);
            Assert.Contains("Mail: info@support.example", texts);
        }

        [Fact]
        public void MalformedSettingEndsTheStartWithAMessage()
        {
            // A value that is not a number for TargetNumber makes the settings fail at start.
            File.WriteAllText(Ini, File.ReadAllText(Ini).Replace("TargetNumber=1", "TargetNumber=x"));
            // Program.Main is not public, so it is found and called through reflection, with the
            // settings file as its argument.
            MethodInfo main = typeof(MainForm2).Assembly.GetType("Norlania.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            string caption = null;
            try
            {
                // The start shows a message box whose caption is the settings file path; the
                // answer records the caption and closes the box.
                Step(() => main.Invoke(null, new object[] { new[] { Ini } }), f => { caption = f.Text; f.DialogResult = DialogResult.OK; });
                Assert.Equal(Ini, caption);
                // Main reports the failure through the exit code, which the finally block resets
                // to 0 for later tests and the test host.
                Assert.Equal(1, Environment.ExitCode);
            }
            finally { Environment.ExitCode = 0; }
        }
    }
}
