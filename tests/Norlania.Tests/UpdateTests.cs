/*
 * Each test works on a copied sample folder whose simulated target is set to release 257, so
 * connecting reports a wrong version against the local package. The test then drives the real
 * update dialog on the test thread. Connect builds fresh settings, a Network and a UDP channel,
 * and leaves the Network in Net, which RunDialog and the assertions use afterwards, so Connect
 * must come first. RunDialog answers every prompt from a timer, and Boxes collects the titles of
 * the message boxes it closed.
 */
extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Norlania.Com;
using UpdateDialog;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The firmware update job as MainForm2 runs it (Connect -> CMxUpdateDialog.ShowDialog -> Connect
    /// again) against the target stand-in holding an older firmware. The dialogs are shown, so the
    /// tests need a display (xvfb-run).
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-update-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly string Ini;
        /// <summary>
        /// Filled by RunDialog's timer; xUnit makes a new instance per test, so it starts empty in
        /// each test.
        /// </summary>
        private readonly List<string> Boxes = new List<string>();

        public UpdateTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            Ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(Ini, 0);
            File.WriteAllText(Ini, File.ReadAllText(Ini).Replace("Port=25113", "Port=" + Sim.Port));
            Sim.Targets[1].SetRelease(257);
        }

        public void Dispose()
        {
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        private Target.Network Net;

        private ComV3 Connect(out Target.Network.ConnectResult res)
        {
            // A new AppSettings reads the ini after the port rewrite, and the dialog later gets
            // its own AppSettings from the same file.
            AppSettings set = new AppSettings(Ini);
            Net = new Target.Network("Test", set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            ComV3 com = Net.CreateComV3(par, false);
            res = Net.Connect(com);
            return com;
        }

        /// <summary>
        /// Shows the update dialog, presses Update, answers the password prompt with pwd and the
        /// message boxes (of this thread: other tests run beside) with OK, and closes the dialog once nothing more can be pressed but Close
        /// or a message box was answered. Returns the dialog's result and its log.
        /// </summary>
        private DialogResult RunDialog(Target.Network.ConnectResult res, ComV3 com, string pwd, out string log)
        {
            CMxUpdateDialog dlg = new CMxUpdateDialog(Net, res, com, new AppSettings(Ini));
            Button ok = (Button)dlg.Controls.Find("OkButton", true)[0];
            Button close = (Button)dlg.Controls.Find("CloseButton", true)[0];
            // A Windows Forms Timer ticks on this thread's message loop, which keeps running
            // inside ShowDialog and inside every modal prompt the dialog opens, so one timer can
            // answer them all.
            Timer driver = new Timer { Interval = 50 };
            bool pressed = false;
            driver.Tick += delegate
            {
                // Answers only modal forms of this thread other than the dialog. The list is taken
                // first because setting DialogResult closes these forms while the loop is still
                // running.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != dlg && !f.InvokeRequired).ToList())
                {
                    // The password prompt gets pwd in its ValueText box; any other form counts as
                    // a message box, and its title is recorded.
                    if (f is PwdForm) f.Controls.Find("ValueText", true)[0].Text = pwd;
                    else Boxes.Add(f.Text);
                    f.DialogResult = DialogResult.OK;
                }
                if (!pressed && dlg.Visible)
                {
                    pressed = true;
                    dlg.BeginInvoke((MethodInvoker)ok.PerformClick); // out of the tick: the prompts it opens need the timer
                }
                else if (pressed && close.Enabled && (!ok.Enabled || Boxes.Count > 0)) close.PerformClick();
            };
            driver.Start();
            DialogResult r = dlg.ShowDialog();
            driver.Dispose();
            log = dlg.Controls.Find("LogBox", true)[0].Text;
            return r;
        }

        [Fact]
        public void OldFirmwareIsUpdatedAndTheTargetReconnectsWithTheNewRelease()
        {
            Target.Network.ConnectResult res;
            using (ComV3 com = Connect(out res))
            {
                Assert.Equal(Target.Network.ConnectResultCode.WrongVer, res.Res);
                Assert.Contains("LOCAL = 0.258", res.ErrDesc);
                Assert.Contains("REMOTE = 0.257", res.ErrDesc);
                Assert.True(Net.UpdEnable);

                string log;
                Assert.Equal(DialogResult.OK, RunDialog(res, com, "update", out log));
                Assert.Contains("Current v0.257  ->  New version v0.258", log);
                Assert.Contains(" - Downloading 'Sim1' ... 100%", log);
                Assert.Contains("UPDATED TO V0.258", log);

                // Reconnecting the first target on the same channel reads its configuration again,
                // which now shows release 258 and a CRC equal to LocalCrc.
                Net.Targets[0].Disconnect();
                Assert.Equal(ReplyResult.OK, Net.Targets[0].Connect(com));
                Assert.Equal(258, Net.Targets[0].ConfData.AplRel);
                Assert.Equal(Net.Targets[0].LocalCrc, Net.Targets[0].ConfData.AplCrc);
            }
        }

        [Fact]
        public void WrongUpdatePasswordIsRefused()
        {
            Target.Network.ConnectResult res;
            using (ComV3 com = Connect(out res))
            {
                string log;
                // A wrong password makes the dialog end with Cancel after exactly one message box,
                // titled PASSWORD WRONG.
                Assert.Equal(DialogResult.Cancel, RunDialog(res, com, "guess", out log));
                Assert.Equal(new[] { "PASSWORD WRONG" }, Boxes);
                Assert.DoesNotContain("UPDATING", log);
                // BtlRunning stays false and the release is still 257, so the update never began
                // on the target.
                Assert.False(Sim.Targets[1].BtlRunning);
                Assert.Equal(257, Sim.Targets[1].AplRel);
            }
        }

        [Fact]
        public void PackageOfAnotherProductIsDenied()
        {
            // The product ID is changed before connecting, so the target reports a product the
            // package does not match.
            Sim.Targets[1].ProductID = 0x4142;
            Target.Network.ConnectResult res;
            using (ComV3 com = Connect(out res))
            {
                // The check runs in the constructor: the dialog is never shown, yet its log
                // already holds the refusal and OK is disabled.
                CMxUpdateDialog dlg = new CMxUpdateDialog(Net, res, com, new AppSettings(Ini));
                Assert.Contains("THIS SOFTWARE IS NOT COMPATIBLE WITH THE DEVICE", dlg.Controls.Find("LogBox", true)[0].Text);
                Assert.False(dlg.Controls.Find("OkButton", true)[0].Enabled);
            }
        }

        [Fact]
        public void CorruptedUpdateFileIsRefusedWithItsMessage()
        {
            string pkg = Path.Combine(Dir, "sample.spkg");
            // Changes one hex digit of a record, so that record's checksum no longer matches.
            File.WriteAllText(pkg, File.ReadAllText(pkg).Replace("S31508049010FD", "S31508049010FE"));
            Target.Network.ConnectResult res;
            // The package is read during Connect, so the checksum error is thrown there, before
            // any dialog exists.
            Exception e = Assert.ThrowsAny<Exception>(() => Connect(out res));
            Assert.Equal(pkg + ": Line:5  Error:ChecksumError  Data:S31508049010FE00000040E201000000000000000440DA", e.Message);
        }
    }
}
