/*
 * Drives the list screen against an in-process simulated target: alarms and events raised on the
 * target, refreshes of the record grid, erase with its confirmations, and saving and loading
 * records as XML, CSV and text. The constructor copies the sample files, sets the simulated list's
 * erase time and points the ini at the simulator's port, and each test builds a fresh viewer
 * online or offline through Open. Update runs one polling cycle while a timer answers every modal
 * box it opens with Yes and records that box's caption. Private save and load methods of the
 * viewer are called through reflection.
 */
extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Norlania;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The list screen as MainForm2 builds it (ListViewer2 of Target1\List1 "Events" of sample/)
    /// against the target stand-in started in-process; message boxes are answered Yes/OK.
    /// </summary>
    public class ListTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-lists-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly sim::TargetSim.SimTarget.SimList SimList;
        /// <summary>
        /// Not readonly because one test rebuilds Set from an edited ini, and Open replaces Net and
        /// Com on each call.
        /// </summary>
        private AppSettings Set;
        private Target.Network Net;
        private ComV3 Com;
        /// <summary> Captions of the message boxes the screen showed </summary>
        private readonly List<string> Boxes = new List<string>();

        public ListTests()
        {
            // Goes five levels up from the test binaries' folder to reach the repository's sample
            // folder.
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            // The first list of the simulator's second target; tests change its erase behaviour
            // and read its status directly.
            SimList = Sim.Targets[1].Lists[0];
            // Erase takes 600 ms on the simulated target, so the erase test can check that the
            // screen waited.
            SimList.EraseMs = 600;
            // The sample ini names port 25113; the simulator's own port replaces it before
            // AppSettings reads the file.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
        }

        public void Dispose()
        {
            // Null-conditional because offline tests never create a channel.
            Com?.Dispose();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Builds a new Network on every call; only online opens a UDP loopback channel and
        /// connects. The main form gets Net and ParManager before the viewer is created from it,
        /// and ComChanged tells the viewer whether it is online.
        /// </summary>
        private ListViewer2 Open(bool online)
        {
            Net = new Target.Network("Test", Set, false);
            if (online)
            {
                ChannelSelector.Params par = new ChannelSelector.Params();
                par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
                par.UdpAddress = IPAddress.Loopback;
                Com = Net.CreateComV3(par, false);
                Assert.True(Net.Connect(Com).IsConnected());
            }
            MainForm2 root = new MainForm2(Set, false, false);
            root.Net = Net;
            root.ParManager = new MainFormParamManager(Set, Net);
            ListViewer2 v = new ListViewer2(root, 0, 0);
            v.ComChanged(online);
            return v;
        }

        private void Raise(Target.Target.TargetCmdType cmd)
        {
            // Sends the command to the first target over Com, so it needs an earlier online Open.
            Assert.Equal(ReplyResult.OK, Net.Targets[0].TargetCmd(Com, cmd));
        }

        private static string[] ShortDescs(ListViewer2 v)
        {
            DataGridView g = (DataGridView)v.Controls.Find("RecordView", true)[0];
            // The rows are read in grid order, which the tests expect to be newest first.
            return g.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["ShortDesc"].Value).ToArray();
        }

        /// <summary> One polling cycle of the screen; the message boxes it opens are answered </summary>
        private void Update(ListViewer2 v, ComV3 com)
        {
            // Forms already open are remembered, so only boxes opened during this cycle are
            // answered.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            // A Windows Forms timer ticks on the UI thread, which a modal box's message loop keeps
            // running; every 50 ms it marks each new modal form Yes, which closes it.
            Timer answer = new Timer { Interval = 50 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !before.Contains(f)).ToList())
                {
                    Boxes.Add(f.Text);
                    f.DialogResult = DialogResult.Yes;
                }
            };
            answer.Start();
            v.UpdateViewer(com);
            // The timer lives only for this one cycle.
            answer.Dispose();
        }

        private static void Call(ListViewer2 v, string method, string file)
        {
            // The viewer's save and load methods are private, so they are looked up as non-public
            // instance methods and given the file path as their one argument.
            typeof(ListViewer2).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, new object[] { file });
        }

        [Fact]
        public void RaisedAlarmIsAddedOnRefresh()
        {
            ListViewer2 v = Open(true);
            Raise(Target.Target.TargetCmdType.SET_USER_EVENT);
            Update(v, Com);
            // An event raised on the target shows up after one refresh.
            Assert.Equal(new[] { "User event" }, ShortDescs(v));

            Raise(Target.Target.TargetCmdType.SET_USER_ALARM);
            Update(v, Com);
            // The newer alarm is listed above the earlier event.
            Assert.Equal(new[] { "User alarm", "User event" }, ShortDescs(v));
        }

        [Fact]
        public void ListWithoutDescriptionRefreshesItsCount()
        {
            string ini = Path.Combine(Dir, "Application.ini");
            // Clearing EntryDescFile leaves the list without an entry description; Set is rebuilt
            // so the viewer sees the edited ini.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("List1\\EntryDescFile=Events.xml", "List1\\EntryDescFile="));
            Set = new AppSettings(ini);
            ListViewer2 v = Open(true);
            Raise(Target.Target.TargetCmdType.SET_USER_ALARM);
            Update(v, Com);
            // The label still counts the one record.
            Assert.StartsWith("ONLINE (1 record)", v.Controls.Find("ListInfoLabel", true)[0].Text);
        }

        [Fact]
        public void EraseWaitsForTheTargetToFinish()
        {
            ListViewer2 v = Open(true);
            Raise(Target.Target.TargetCmdType.SET_USER_ALARM);
            Update(v, Com);
            // The click only asks for the erase; the next polling cycle carries it out.
            v.ViewerToolBar.Items["ClearButton"].PerformClick();
            DateTime t0 = DateTime.Now;
            Update(v, Com);
            // That cycle must have waited at least the simulated erase time, answering the
            // confirmation and then the completion box.
            Assert.True((DateTime.Now - t0).TotalMilliseconds >= SimList.EraseMs);
            Assert.Equal(new[] { "List erase", "Erase COMPLETED" }, Boxes);
            // The simulated list reports its erase as finished.
            Assert.Equal(0, SimList.FormatStatus);
            // Only a further refresh shows the now empty list.
            Update(v, Com);
            Assert.Empty(ShortDescs(v));
        }

        [Fact]
        public void EraseRefusedByTheTargetShowsItsMessage()
        {
            ListViewer2 v = Open(true);
            Raise(Target.Target.TargetCmdType.SET_USER_ALARM);
            SimList.EraseLocked = true;
            // Empties the log first, so only messages from this erase are checked below.
            while (LOG.Dequeue() != null) { }
            v.ViewerToolBar.Items["ClearButton"].PerformClick();
            Update(v, Com);
            // Only the confirmation box appears; no completion box follows the refusal.
            Assert.Equal(new[] { "List erase" }, Boxes);
            List<string> log = new List<string>();
            for (LOG.LogEntry e = LOG.Dequeue(); e != null; e = LOG.Dequeue()) log.Add(e.Message);
            Assert.Contains(log, m => m.EndsWith("erased is not allowed"));
            Update(v, Com);
            // The refused erase leaves the record in place.
            Assert.Equal(new[] { "User alarm" }, ShortDescs(v));
        }

        [Fact]
        public void SaveWritesXmlCsvAndTxt()
        {
            ListViewer2 v = Open(true);
            Raise(Target.Target.TargetCmdType.SET_USER_ALARM);
            Raise(Target.Target.TargetCmdType.SET_USER_EVENT);
            Update(v, Com);
            Call(v, "SaveDataToXml", Path.Combine(Dir, "l.bld"));
            Call(v, "SaveDataToCsv", Path.Combine(Dir, "l.csv"));
            Call(v, "SaveDataToTxt", Path.Combine(Dir, "l.log"));

            string[] records = System.Xml.Linq.XDocument.Load(Path.Combine(Dir, "l.bld")).Root.Element("Records").Elements("Record").Select(r => r.Value).ToArray();
            // Saved records are newest first: the event's code bytes 02 00, then the alarm's 01
            // 00.
            Assert.Equal(new[] { "02 00", "01 00" }, records.Select(r => r.Substring(0, 5)));
            string[] csv = File.ReadAllLines(Path.Combine(Dir, "l.csv"));
            Assert.Equal("#; Code; Time; UserLevel; ", csv[4]);
            Assert.StartsWith("1; 0x0100; ", csv[6]);
            string txt = File.ReadAllText(Path.Combine(Dir, "l.log"));
            Assert.Contains("Code=0x0100 ", txt);
            Assert.Contains(" - User alarm", txt);
        }

        [Fact]
        public void TextExportReadsTheKeyAtItsOffset()
        {
            string desc = Path.Combine(Dir, "Events.xml"), code = "<DataType Name=\"Code\" Format=\"X16\" IsBigEndian=\"true\" />";
            // Moves the Code type from its place to just before UserLevel, so the key is no longer
            // first in the record.
            File.WriteAllText(desc, File.ReadAllText(desc).Replace(code, "").Replace("<DataType Name=\"UserLevel\"", code + "<DataType Name=\"UserLevel\""));
            ListViewer2 v = Open(false); // records of Time, Code, UserLevel
            string records = Path.Combine(Dir, "l.bld"), txt = Path.Combine(Dir, "l.log");
            // One record whose two bytes after the first four are 01 00, which a big-endian X16
            // Code reads as 0x0100.
            File.WriteAllText(records, "<ListData Date=\"2024-01-01T00:00:00\"><Records ListName=\"Events\"><Record>00 00 00 05 01 00 03 00</Record></Records></ListData>");
            Call(v, "LoadDataFromXml", records);
            Call(v, "SaveDataToTxt", txt);
            // The text export must show the code from its moved position.
            Assert.Contains("Code=0x0100 ", File.ReadAllText(txt));
        }

        [Fact]
        public void SavedListLoadsOffline()
        {
            ListViewer2 v = Open(true);
            Raise(Target.Target.TargetCmdType.SET_USER_ALARM);
            Update(v, Com);
            string alarm = Path.Combine(Dir, "alarm.bld"), ev = Path.Combine(Dir, "event.bld");
            Call(v, "SaveDataToXml", alarm);
            // A copy whose record starts with the event's code bytes 02 00 instead of the alarm's
            // 01 00.
            File.WriteAllText(ev, File.ReadAllText(alarm).Replace("<Record>01 00", "<Record>02 00"));

            // The second Open replaces Net but leaves Com from the first one, which Dispose still
            // closes.
            ListViewer2 offline = Open(false);
            Call(offline, "LoadDataFromXml", alarm);
            // Offline the polling cycle gets no channel and shows the loaded file.
            Update(offline, null);
            Assert.Equal(new[] { "User alarm" }, ShortDescs(offline));
            // Loading a second file replaces the records instead of adding to them, as the single
            // record in the label shows.
            Call(offline, "LoadDataFromXml", ev);
            Update(offline, null);
            Assert.Equal(new[] { "User event" }, ShortDescs(offline));
            Assert.StartsWith("OFFLINE (1 record)", offline.Controls.Find("ListInfoLabel", true)[0].Text);
        }
    }
}
