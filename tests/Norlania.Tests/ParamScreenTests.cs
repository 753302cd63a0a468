/*
 * Drives the parameter screens of MainForm2 against an in-process simulator, with a WinForms timer
 * that answers every modal dialog the screens open. The constructor copies the sample files into a
 * fresh temp folder and points the ini at the simulator's port. It connects over UDP loopback,
 * hands the connection to Com3Obj, and builds MainForm2 with its parameter manager and both
 * viewers. A test sets Typed before an action that opens a dialog. On its next tick the timer
 * writes that text into the dialog's editable fields, clicks its accept button and records the
 * caption in Boxes for later asserts. Pump keeps the message loop running so the timer and the
 * screens' background replies can proceed.
 */
extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The parameter screens as MainForm2 builds them (ParListViewer2, ParViewer2, ParamSelForm,
    /// ParamCompareForm2) against the target stand-in; the dialogs they open are answered with the
    /// text given and their Save/OK/Update button.
    /// </summary>
    public class ParamScreenTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so the csv, pdf and p.bp3 files of one run never
        /// meet another's; Dispose deletes it recursively.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-parscreen-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept because the constructor makes Dir the working directory, so that relative names
        /// such as p.bp3 and the exports land there; Dispose puts it back.
        /// </summary>
        private readonly string OldDir = Environment.CurrentDirectory;
        private readonly sim::TargetSim.Simulator Sim;
        private readonly ComV3 Com;
        private readonly MainForm2 Root;
        /// <summary> Captions of the dialogs the screens opened </summary>
        private readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// Text the timer types into every editable TextBox and every ComboBox of a new modal
        /// dialog; while it is null the fields are left untouched and only the button is clicked.
        /// </summary>
        private string Typed;
        /// <summary>
        /// A Forms timer ticks on the UI thread's message loop, so it fires while a ShowDialog call
        /// is blocking that same thread; this is how the tests answer dialogs without a second
        /// thread.
        /// </summary>
        private readonly Timer Answer = new Timer { Interval = 100 };

        public ParamScreenTests()
        {
            // Five levels up from the test output folder reaches the folder that holds sample, so
            // this depends on the build output layout.
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            // The simulator is built from the copied ini before the rewrite because its Port is
            // needed for it; the Replace only has an effect when the sample holds exactly
            // Port=25113.
            Sim = new sim::TargetSim.Simulator(ini, 0);
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            // Set before AppSettings and the screens exist, so every relative path they use
            // resolves inside Dir.
            Environment.CurrentDirectory = Dir;
            AppSettings set = new AppSettings(ini);
            Target.Network net = new Target.Network("Test", set, false);
            Com = net.CreateComV3(new ChannelSelector.Params { SelectedMedium = ChannelSelector.Params.Medium.Udp, UdpAddress = IPAddress.Loopback }, false);
            // A simulator that does not answer fails the constructor, and so every test in the
            // class.
            Assert.True(net.Connect(Com).IsConnected());
            // The screens reach the target through Com3Obj, so it gets this connection and is
            // marked connected before MainForm2 and the viewers are created.
            Com3Obj.Initialize(Com);
            Com3Obj.SetConnected();
            Root = new MainForm2(set, false, false) { Net = net };
            Root.ParManager = new MainFormParamManager(set, net);
            // A one-by-one table holding an empty description, the [0,0] shape the status
            // descriptions have elsewhere in these tests.
            Root.StatusDesc = new StatusDescription[,] { { new StatusDescription() } };
            Root.ParViewer = new ParViewer2(Root);
            Root.ParListViewer = new ParListViewer2(Root, false);

            // Only forms opened after this snapshot count as dialogs to answer, so windows already
            // open are never clicked.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            Answer.Tick += delegate
            {
                // ToList copies the matches first because clicking a button closes its form, which
                // changes Application.OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal && !before.Contains(x)).ToList())
                {
                    Boxes.Add(f.Text);
                    // Typed is tested inside the filter, so a null Typed selects no control;
                    // read-only text boxes are skipped.
                    foreach (Control t in All<Control>(f).Where(x => Typed != null && (x is TextBox && !((TextBox)x).ReadOnly || x is ComboBox))) t.Text = Typed;
                    // Buttons must match one of these texts exactly, ampersand included; the first
                    // match in depth-first order is clicked.
                    Button b = All<Button>(f).FirstOrDefault(x => new[] { "&Save", "Save", "OK", "&OK", "&Update", "Open" }.Contains(x.Text));
                    // With none of the listed buttons, setting DialogResult to OK closes the modal
                    // dialog as accepted.
                    if (b != null) b.PerformClick(); else f.DialogResult = DialogResult.OK;
                }
            };
            Answer.Start();
        }

        public void Dispose()
        {
            Answer.Dispose();
            Com3Obj.Disconnect();
            Sim.Dispose();
            Environment.CurrentDirectory = OldDir;
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Recursive depth-first walk that yields every descendant of type T, each parent before
        /// its children; the control passed in is not yielded itself.
        /// </summary>
        private static IEnumerable<T> All<T>(Control c) where T : Control
        {
            foreach (Control x in c.Controls)
            {
                if (x is T) yield return (T)x;
                foreach (T y in All<T>(x)) yield return y;
            }
        }

        /// <summary>
        /// Runs the message loop for about ms milliseconds in 20 ms sleeps, so timers and queued UI
        /// work finish before the asserts.
        /// </summary>
        private static void Pump(int ms)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; System.Threading.Thread.Sleep(20))
                Application.DoEvents();
        }

        /// <summary>
        /// Invokes a private handler the way a click would, with a null sender and EventArgs.Empty;
        /// a wrong name makes GetMethod return null and the Invoke throws.
        /// </summary>
        private static void Call(object o, string method)
        {
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Finds a description by its Folder\Name path in the [0,0] description list.
        /// </summary>
        private ParamDesc D(string name) { return Root.ParManager.Desc[0, 0].FindByName(name); }

        [Fact]
        public void GroupShowsTheTargetValuesAndExportsThemToCsvAndPdf()
        {
            ParListViewer2 v = Root.ParListViewer;
            v.SetParamList(new ParamGroupData(new[] { "Motor" }, 0));
            // Makes the list viewer behave as if it had been shown, so it reads the group; Pump
            // then gives the values a second to arrive before the exports.
            v.VisibilityChanged(true);
            Pump(1000);
            Call(v, "csvButton_Click");
            Call(v, "pdfButton_Click");

            // Single also asserts that the export wrote exactly one csv file into the fresh
            // folder.
            string csv = File.ReadAllText(Directory.GetFiles(Dir, "*.csv").Single());
            // Rows are path, value with unit, and a trailing semicolon; a bitfield lists its set
            // bit names and marks clear bits with __.
            Assert.Contains("Motor\\Speed; 1500 rpm;", csv);
            Assert.Contains("Motor\\Options; __, Fan, __, __;", csv);
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(Dir, "*.pdf").Single()));
        }

        [Fact]
        public void ModifiedValueIsWrittenAndAnOutOfRangeOneIsRefused()
        {
            Root.ParViewer.SetParam(D("Motor\\Speed"));
            Pump(300);
            Typed = "2500";
            // ParamModify opens the edit dialog, which the timer fills with 2500 and saves;
            // Params[(0, 1)] is Motor\Speed in table 0 of simulator target 1.
            Assert.True(Root.ParViewer.ParamModify());
            Assert.Equal(2500u, Sim.Targets[1].Params[(0, 1)].Value);

            Typed = "5000";
            // 5000 is above the target's range, so the write is refused, a "Write problem" dialog
            // appears, and the stored value stays 2500.
            Assert.False(Root.ParViewer.ParamModify());
            Assert.Contains("Write problem", Boxes);
            Assert.Equal(2500u, Sim.Targets[1].Params[(0, 1)].Value);
        }

        [Fact]
        public void WriteTimeoutIsShownInTheWriteProblemDialog()
        {
            Root.ParViewer.SetParam(D("Motor\\Speed"));
            Pump(300);
            Typed = "2500";
            // The target stops answering once the Speed dialog is answered, before the write.
            Answer.Tick += delegate { if (Boxes.Contains("Speed")) Sim.Targets.Remove(1); };
            Assert.False(Root.ParViewer.ParamModify());
            Assert.Contains("Write problem", Boxes);
        }

        [Fact]
        public void CompareWithFileShowsTheDifferingParameter()
        {
            // One target with a single list slot, filled by the read below.
            var lists = new[] { new List<ushort>[1] };
            // Reads every parameter at user level 3 into the manager's data, so that the file
            // saved next holds the target's values.
            Assert.True(Param.ReadParamsFromTarget(Root.AppSet, Root.Net, Root.ParManager.Datas, Root.ParManager.Desc, Com, 0, -1, 3, lists, null));
            Param.SaveParamXmlFile(Root.Net, Root.ParManager.Datas, Root.ParManager.Desc, 0, "p.bp3", lists, Param.ParamFileEncryptMode.NO_ENCRYPT, "", false);
            // Changed only after saving, so Speed is the one parameter where the file (1500) and
            // the target (77) differ.
            Sim.Targets[1].Params[(0, 1)].Value = 77;

            string comment;
            List<Param> file = Param.LoadParamXmlFile(Root.AppSet, Root.Net, 0, -1, "p.bp3", Root.ParManager.Desc, Param.ParamFileEncryptMode.NO_ENCRYPT, out comment);
            var sel = new ParamSelForm("Comparing parameters...", 0, Root.GetUlNames(), file, Root.ParManager.LockedPath[0], true);
            var form = new ParamCompareForm2(sel.GetCheckedParams(), Root, -1);
            Pump(1000);
            DataGridView rows = All<DataGridView>(form).Single();
            // Each grid row is joined with '|' as path, file value, target value; exactly one row
            // proves that only Speed differs.
            Assert.Equal(new[] { "Motor\\Speed|1500|77" }, rows.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray());
        }

        [Fact]
        public void ListShowsTheValuesTheCompareDialogWrote()
        {
            var lists = new[] { new List<ushort>[1] };
            Assert.True(Param.ReadParamsFromTarget(Root.AppSet, Root.Net, Root.ParManager.Datas, Root.ParManager.Desc, Com, 0, -1, 3, lists, null));
            Param.SaveParamXmlFile(Root.Net, Root.ParManager.Datas, Root.ParManager.Desc, 0, "p.bp3", lists, Param.ParamFileEncryptMode.NO_ENCRYPT, "", false);
            // After saving, the target and the file disagree: the list reads 2222 while p.bp3
            // holds 1500.
            Sim.Targets[1].Params[(0, 1)].Value = 2222;
            ParListViewer2 v = Root.ParListViewer;
            v.SetParamList(new ParamGroupData(new[] { "Motor" }, 0));
            v.VisibilityChanged(true);
            Pump(1000);
            DataGridView list = All<DataGridView>(v).First();
            Assert.Equal("2222 rpm", list.Rows[0].Cells[1].Value);

            // This becomes the full path typed into the file dialog that CompareToFile opens.
            Typed = Path.Combine(Dir, "p.bp3");
            v.CompareToFile();
            // The compare form is not modal, so the timer leaves it alone and it is found through
            // Application.OpenForms.
            Form form = Application.OpenForms.OfType<ParamCompareForm2>().Single();
            Pump(1000);
            All<DataGridView>(form).Single().SelectAll();
            // With every row selected, the Set Values button writes the file's values to the
            // target.
            Call(form, "SetValButton_Click");
            form.Close();
            Pump(500);
            Assert.Equal(1500u, Sim.Targets[1].Params[(0, 1)].Value);
            // After the compare form closes, the list shows the written value again without a new
            // VisibilityChanged.
            Assert.Equal("1500 rpm", list.Rows[0].Cells[1].Value);
        }

        [Fact]
        public void LockedGroupOpensWithItsPassword()
        {
            // LockedPath[0] maps group names to the locked groups of target 0.
            ParamGroupData service = Root.ParManager.LockedPath[0]["Service"];
            Root.ParListViewer.SetParamList(service);
            // A wrong password first: the group stays locked and a "Wrong password" box is
            // recorded.
            Typed = "4321";
            Call(Root.ParListViewer, "UnlockButton_Click");
            Assert.True(service.Locked);
            Assert.Contains("Wrong password", Boxes);

            Typed = "1234";
            Call(Root.ParListViewer, "UnlockButton_Click");
            Assert.False(service.Locked);
        }
    }
}
