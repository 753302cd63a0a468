extern alias sim;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Norlania;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// A data workspace node as MainForm2 opens it (DataViewerModel, then DataViewer2.CreateFromModel)
    /// connected to the target stand-in; the screen's calls go through Com3Obj as in the program.
    /// </summary>
    public class DataScreenTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-dscreen-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly AppSettings Set;
        private readonly Target.Network Net;
        private readonly MainForm2 Root;
        private readonly DataViewer2 V;
        private readonly Form Window = new Form();
        private readonly TreeView Tree = new TreeView();
        private readonly ComV3 Com;

        public DataScreenTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Path.Combine(Dir, "data"));
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            File.Copy(Path.Combine(sample, "data", "Sample.bw3"), Path.Combine(Dir, "data", "Sample.bw3"));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
            Net = new Target.Network("Test", Set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            Com = Net.CreateComV3(par, false);
            Assert.True(Net.Connect(Com).IsConnected());
            Com3Obj.Initialize(Com);
            Com3Obj.SetConnected();
            Poll();
            Root = new MainForm2(Set, false, false);
            Root.Net = Net;
            Root.StatusDesc = new StatusDescription[,] { { StatusDescription.LoadFromXml(Path.Combine(Dir, "StatusDescription.xml"), null, false) } };
            V = DataViewer2.CreateFromModel(Root, new DataViewerModel(Path.Combine(Dir, "data", "Sample.bw3"), Net));
            V.ViewerNode = Tree.Nodes.Add("Sample");
            // as MainForm2 shows a selected node: the viewer in the content panel, its toolbar merged
            SplitContainer content = new SplitContainer { Dock = DockStyle.Fill };
            Window.Controls.Add(content);
            Window.Controls.Add(Tree);
            content.Panel2.Controls.Add(V);
            ToolStripManager.Merge(V.ViewerToolBar, ToolStripManager.FindToolStrip("MainToolStrip"));
            Window.Show();
            Tree.SelectedNode = V.ViewerNode;
            V.VisibilityChanged(true);
        }

        public void Dispose()
        {
            Window.Dispose();
            Root.Dispose();
            Com3Obj.Disconnect();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        private void Poll()
        {
            Assert.Equal(ReplyResult.OK, Net.Targets[0].StatusRefresh(Com3Obj.ExecUnderLock(c => c), 0, Set.Targets[0].StatusDataLength, StatusDataFormat.StatusData));
        }

        private static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);
        }

        private static void WaitFor(Func<bool> done, int seconds = 5, Action each = null)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end) { each?.Invoke(); Application.DoEvents(); Thread.Sleep(50); }
            Assert.True(done());
        }

        /// <summary> Runs act, answering the dialog of type T that it opens; the dialog is disposed afterwards </summary>
        private static void Answer<T>(Action<T> fill, Action act) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) => {
                T f = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (f == null) return;
                timer.Dispose();
                fill(f);
                ((Button)f.AcceptButton).PerformClick();
            };
            timer.Start();
            act();
            foreach (T f in Application.OpenForms.OfType<T>().ToList()) f.Dispose();
        }

        /// <summary> Runs act; each modal window it opens is handed to answer (which closes it); their titles </summary>
        private static System.Collections.Generic.List<string> Modal(Action<Form> answer, Action act)
        {
            var titles = new System.Collections.Generic.List<string>();
            var before = Application.OpenForms.Cast<Form>().ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) => {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal && x.Visible && !before.Contains(x)).ToList()) {
                    titles.Add(f.Text);
                    answer(f);
                }
            };
            timer.Start();
            act();
            timer.Dispose();
            return titles;
        }

        private DataGridView Table { get { return Get<DataGridView>(V, "DataTable"); } }

        private string Value(string name)
        {
            return (string)Table.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == name).Cells[1].Value;
        }

        /// <summary> The watch poll with every row's update box ticked </summary>
        private void Watch()
        {
            foreach (DataGridViewRow r in Table.Rows) r.Cells[2].Value = true;
            string before = Value("counter");
            V.WatchUpdate();
            WaitFor(() => Value("counter") != before && !Get<bool>(V, "UpdateInProgress"));
        }

        [Fact]
        public void OpenedWorkspaceWatchesMovingVariables()
        {
            Assert.Equal(9, Table.Rows.Count);
            Assert.Equal("Speed 0", (string)Table.Rows[1].Cells[0].Value);
            Watch();
            string c1 = Value("counter");
            Thread.Sleep(20);
            Watch();
            Assert.True(long.Parse(Value("counter")) > long.Parse(c1));
            Assert.Equal("RUNNING", Value("state"));
        }

        [Fact]
        public void ValueWrittenFromTheTableReadsBack()
        {
            Answer<StringInputForm>(f => f.Controls.OfType<TextBox>().First().Text = "3.75", () => Call(V, "WriteTableValue", 3));
            Assert.Equal(3.75, BitConverter.Int64BitsToDouble((long)Sim.Targets[1].Peek(Sim.Targets[1].SymbolAddr["gain"], 8).Value));
            Watch();
            Assert.Equal("3.750", Value("gain"));
        }

        [Fact]
        public void VariableAddedFromTheSymbolTable()
        {
            Answer<DataSettingDialog>(f => f.Controls[0].Controls.OfType<TextBox>().First().Text = "table[2]", () => Call(V, "AddButton_Click", null, EventArgs.Empty));
            Assert.Equal("table[2]", (string)Table.Rows[9].Cells[0].Value);
            Assert.True(V.IsModified());
            Watch();
            Assert.Equal("30.00", Value("table[2]"));

            using (DataSettingDialog d = new DataSettingDialog(Set, Net, -1))
            {
                d.Controls[0].Controls.OfType<TextBox>().First().Text = "no_such_var";
                Assert.False(d.ResolveSymbol());
            }
        }

        /// <summary> Edits the row of name through the variable dialog, typing symbol and new name; the titles of the windows shown </summary>
        private System.Collections.Generic.List<string> Edit(string name, string symbol, string new_name)
        {
            Table.ClearSelection();
            Table.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == name).Selected = true;
            return Modal(f => {
                if (f is DataSettingDialog) {
                    Get<TextBox>(f, "SymbolTB").Text = symbol;
                    Get<TextBox>(f, "NameTB").Text = new_name;
                    ((Button)f.AcceptButton).PerformClick();
                } else f.DialogResult = DialogResult.OK;
            }, () => Call(V, "EditButton_Click", null, EventArgs.Empty));
        }

        [Fact]
        public void EditedVariableTakesANewSymbolUnderItsNameButNotAnotherVariablesSymbol()
        {
            DataSetting cur = (DataSetting)Table.Rows[4].Tag;
            Assert.Equal("Current 1", cur.VarName(false));
            // the symbol of offset, under a name of its own: refused, the variable stays as it was
            Assert.Contains("Duplicate variable", Edit("Current 1", "offset", "Offset 2"));
            Assert.Equal("motors[1].current", cur.Field.GetName());
            Assert.Equal("Current 1", cur.VarName(false));
            // another symbol under the same name: taken, with no message
            Assert.Equal(new[] { "Edit variable" }, Edit("Current 1", "motors[0].current", "Current 1"));
            Assert.Equal("motors[0].current", cur.Field.GetName());
            Assert.Equal("Current 1", cur.VarName(false));
        }

        [Fact]
        public void TraceSetUpInItsDialogRunsToItsTriggerAndShowsTheScope()
        {
            DataViewerTrace2 tr = Get<DataViewerTrace2[]>(V, "Traces")[0];
            // the channels dialog: Speed 1 alone, triggered when it falls through 1000
            Answer<TracingSetupDialog>(f => {
                ComboBox[] cb = f.Controls[0].Controls.OfType<ComboBox>().ToArray();
                for (int i = 0; i < 8; i++) cb[i].SelectedIndex = i == 0 ? 3 : 0;
                cb[9].SelectedItem = "DOWN";
                f.Controls[0].Controls.OfType<TextBox>().First().Text = "1000";
            }, () => Get<ToolStripButton>(tr, "ChannelsButton").PerformClick());
            Assert.Equal("Speed 1", tr.TraceSets.ChVars[0].Name);
            Assert.Equal(1, tr.TraceSets.ChNumber);
            Assert.Equal(TracingSettings.TriggerCondition.DOWN, tr.TraceSets.TrigCondition);
            Get<ToolStripButton>(tr, "SingleButton").PerformClick();
            WaitFor(() => tr.DataValid, 20, Poll);
            Assert.True(tr.DrawSampleCnt > 0);
            Assert.False(tr.TraceInProgress());
        }

        [Fact]
        public void DecimationTypedInTheTraceSetupIsKept()
        {
            DataViewerTrace2 tr = Get<DataViewerTrace2[]>(V, "Traces")[0];
            // the field opens at its minimum, 1; 5 is typed over it as a key into its text box
            Answer<TracingSetupDialog>(f => {
                TextBox box = Get<NumericUpDown>(f, "DecimationNUD").Controls.OfType<TextBox>().First();
                box.Focus();
                box.SelectAll();
                Call(box, "WndProc", Message.Create(box.Handle, 0x0102 /* WM_CHAR */, (IntPtr)'5', IntPtr.Zero));
            }, () => Get<ToolStripButton>(tr, "ChannelsButton").PerformClick());
            Assert.Equal(5, tr.TraceSets.Decimation);
        }

        [Fact]
        public void TraceCsvKeepsTheFractionOfADouble()
        {
            Sim.Targets[1].Poke(Sim.Targets[1].SymbolAddr["gain"], 8, (ulong)BitConverter.DoubleToInt64Bits(6.25));
            DataViewerTrace2 tr = Get<DataViewerTrace2[]>(V, "Traces")[0];
            // gain, a double, alone on the trace, taken at once
            Answer<TracingSetupDialog>(f => {
                ComboBox[] cb = f.Controls[0].Controls.OfType<ComboBox>().ToArray();
                for (int i = 0; i < 8; i++) cb[i].SelectedIndex = i == 0 ? 4 : 0;
                cb[9].SelectedItem = "AUTO";
            }, () => Get<ToolStripButton>(tr, "ChannelsButton").PerformClick());
            Get<ToolStripButton>(tr, "SingleButton").PerformClick();
            WaitFor(() => tr.DataValid, 20, Poll);
            StringWriter csv = new StringWriter();
            tr.SaveToCsv(csv);
            Assert.Contains(";6.25;", csv.ToString());
        }

        [Fact]
        public void TraceCsvShowsAScaledIntegerAsTheCursorDoes()
        {
            DataViewerTrace2 tr = Get<DataViewerTrace2[]>(V, "Traces")[0];
            // Speed 0 alone, shown as a Q15 fraction of full scale 1, taken at once
            Answer<TracingSetupDialog>(f => {
                ComboBox[] cb = f.Controls[0].Controls.OfType<ComboBox>().ToArray();
                for (int i = 0; i < 8; i++) cb[i].SelectedIndex = i == 0 ? 2 : 0;
                cb[9].SelectedItem = "AUTO";
            }, () => Get<ToolStripButton>(tr, "ChannelsButton").PerformClick());
            DataSetting ds = tr.TraceSets.ChVars[0];
            ds.DisplayMode = DataSetting.ValueDisplayMode.Fraction;
            ds.QFactor = 15;
            ds.Endscale = 1;
            Get<ToolStripButton>(tr, "SingleButton").PerformClick();
            WaitFor(() => tr.DataValid, 20, Poll);
            StringWriter csv = new StringWriter();
            tr.SaveToCsv(csv);
            Assert.Equal(ds.PrintValue(Get<object[,]>(tr, "SampleRaw")[0, 0]), csv.ToString().Split('\n')[1].Split(';')[1]);
        }

        [Fact]
        public void PlotTakesTheWatchedValues()
        {
            DataViewerPlot plot = Get<DataViewerPlot>(V, "Plot");
            Get<ToolStripButton>(plot, "RunButton").Checked = true;
            Watch();
            Watch();
            Assert.True(Get<uint>(plot, "NextSample") >= 2);
        }

        [Fact]
        public void CsvLogGetsAHeaderAndALineEachPoll()
        {
            string csv = Path.Combine(Dir, "log.csv");
            V.StartLogging(csv);
            Assert.True(V.IsLogging());
            Watch();
            Watch();
            V.StopLogToCsv();
            string[] lines = File.ReadAllLines(csv);
            Assert.Contains(lines, l => l.StartsWith("Date; Time; Sec; counter; Speed 0;"));
            Assert.True(lines.Count(l => l.Contains(" RUNNING; ")) >= 2);
            Assert.StartsWith("#### Log stopped", lines.Last(l => l.Length > 0));
        }

        [Fact]
        public void PngExportsShowThePlotAndTheTrace()
        {
            Get<DataViewerSaveOpt>(V, "SaveOpt").SavePng = true;
            V.SaveWorkspace(Path.Combine(Dir, "data", "Copy.bw3"));
            foreach (string png in new[] { "Copy_plot.png", "Copy_trace.png" })
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(Path.Combine(Dir, "data", png)))
                    // a control on a hidden tab is drawn as a blank page of one colour
                    Assert.Contains(Enumerable.Range(0, bmp.Width * bmp.Height), i => bmp.GetPixel(i % bmp.Width, i / bmp.Width) != bmp.GetPixel(0, 0));
        }

        [Fact]
        public void PlotCsvKeepsTheFractionOfADouble()
        {
            Sim.Targets[1].Poke(Sim.Targets[1].SymbolAddr["gain"], 8, (ulong)BitConverter.DoubleToInt64Bits(6.5));
            DataViewerPlot plot = Get<DataViewerPlot>(V, "Plot");
            Get<ToolStripButton>(plot, "RunButton").Checked = true;
            Watch();
            StringWriter csv = new StringWriter();
            plot.SaveToCsv(csv);
            Assert.Contains(";6.5;", csv.ToString());
        }

        [Fact]
        public void LoggerSettingsOpenAgainWithTheWorkspace()
        {
            LoggerSettings ls = Get<DataViewerLogger[]>(V, "Loggers")[0].LoggerSet;
            ls.ChVars[0] = Get<System.Collections.Generic.List<DataSetting>[]>(V, "Data")[0][1];
            ls.Task = 1;
            ls.CsvFile = Path.Combine(Dir, "logger.csv");
            string file = Path.Combine(Dir, "data", "Copy.bw3");
            V.SaveWorkspace(file);
            using (DataViewer2 nv = DataViewer2.CreateFromModel(Root, new DataViewerModel(file, Net)))
            {
                LoggerSettings back = Get<DataViewerLogger[]>(nv, "Loggers")[0].LoggerSet;
                Assert.Equal("Speed 0", back.ChVars[0].VarName(false));
                Assert.Equal(1u, back.Task);
                Assert.Equal(ls.CsvFile, back.CsvFile);
            }
        }

        [Fact]
        public void LoggerTabShowsItsTitleAndStatusFromTheStart()
        {
            DataViewerLogger lg = Get<DataViewerLogger[]>(V, "Loggers")[0];
            Assert.Equal("Logger", lg.Parent.Text);
            Assert.Equal("Logger OFF - no channels", Get<Label>(lg, "InfoLabel").Text);
        }

        /// <summary> Logs counter (one step each fast tick) from Start to Stop ms later; the CSV's sample lines </summary>
        private string[] LogCounter(uint task, uint decimation, int ms)
        {
            DataViewerLogger lg = Get<DataViewerLogger[]>(V, "Loggers")[0];
            lg.LoggerSet.ChVars[0] = Get<System.Collections.Generic.List<DataSetting>[]>(V, "Data")[0][0];
            lg.LoggerSet.Task = task;
            lg.LoggerSet.Decimation = decimation;
            lg.LoggerSet.CsvFile = Path.Combine(Dir, "logger.csv");
            lg.UpdateGui();
            Get<ToolStripButton>(lg, "StartButton").PerformClick();
            Thread.Sleep(ms);
            Get<ToolStripButton>(lg, "StopButton").PerformClick();
            return File.ReadAllLines(lg.LoggerSet.CsvFile).Where(l => l.Length > 0 && char.IsDigit(l[0])).ToArray();
        }

        [Fact]
        public void LoggerCsvHoldsEverySampleTheTargetTookAfterStop()
        {
            string[] samples = LogCounter(0, 10, 400);
            Assert.Equal(Get<System.Collections.Generic.List<byte[]>>(Sim.Targets[1], "LgSamples").Count, samples.Length);
            Assert.StartsWith((samples.Length - 1) + "; ", samples.Last());
        }

        [Fact]
        public void SavedWorkspaceOpensAgainAndNewOneStartsEmpty()
        {
            string file = Path.Combine(Dir, "data", "Copy.bw3");
            V.SaveWorkspace(file);
            Assert.False(V.IsModified());
            Assert.Equal("DataViewer", System.Xml.Linq.XDocument.Load(file).Root.Name.LocalName);
            DataViewerModel m = new DataViewerModel(file, Net);
            Assert.Equal(9, m.DataSets[0].Count);
            Assert.Equal(3, m.TraceSets[0].ChNumber);
            Assert.Equal(2, m.PlotSet.ChNumber);

            using (DataViewer2 nv = new DataViewer2(Root) { FullFileName = Path.Combine(Dir, "data", "New.bw3") })
            {
                nv.Save();
                Assert.Empty(new DataViewerModel(nv.FullFileName, Net).DataSets[0]);
            }
        }

        [Fact]
        public void WorkspacesOfAFolderOpenOnceEachUnderTheDataNode()
        {
            File.Copy(Path.Combine(Dir, "data", "Sample.bw3"), Path.Combine(Dir, "data", "Second.bw3"));
            var viewers = new System.Collections.Generic.List<DataViewer2>();
            DataListViewer2 list = new DataListViewer2(Root, viewers);
            list.ViewerNode = Tree.Nodes.Add("Data");
            // as the folder import: OpenWks for each .bw3 of the folder, then once more
            foreach (string f in Directory.GetFiles(Path.Combine(Dir, "data"), "*.bw3").Concat(new[] { Path.Combine(Dir, "data", "Second.bw3") }))
                list.OpenWks(f);

            Assert.Equal(2, viewers.Count);
            Assert.Equal(new[] { "Sample", "Second" }, list.ViewerNode.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            Assert.Same(viewers[1], list.ViewerNode.Nodes[1].Tag);
            list.Dispose();
            viewers.ForEach(v => v.Dispose());
        }

        [Fact]
        public void SaveAsToANewNameThatCannotBeWrittenSaysSo()
        {
            var viewers = new System.Collections.Generic.List<DataViewer2>();
            DataListViewer2 list = new DataListViewer2(Root, viewers);
            list.ViewerNode = Tree.Nodes.Add("Data");
            list.OpenWks(Path.Combine(Dir, "data", "Sample.bw3"));
            DataViewer2 v = viewers.Single();
            // the variables' CSV goes beside the new workspace, where a folder of its name stands
            Get<DataViewerSaveOpt>(v, "SaveOpt").SaveCsv = true;
            Directory.CreateDirectory(Path.Combine(Dir, "data", "New_var.csv"));
            var titles = Modal(f => {
                if (f.Text == "Save workspace ...") {
                    f.Controls.OfType<ComboBox>().First(c => c.Text == "Sample.bw3").Text = "New.bw3";
                    f.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
                } else f.DialogResult = DialogResult.OK;
            }, () => Call(v, "SaveWksAsButton_Click", null, EventArgs.Empty));
            Assert.Equal(new[] { "Save workspace ...", "Save problem" }, titles);
            Assert.Single(viewers);
            list.Dispose();
            v.Dispose();
        }

        [Fact]
        public void DroppedWorkspaceOpensUnderTheDataNode()
        {
            TreeNode data = new TreeNode("Data");
            Get<TreeView>(Root, "ObjectTV").Nodes.Add(data);
            Root.GetType().GetField("DataViewersRootNode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Root, data);
            var drop = new DataObject(DataFormats.FileDrop, new[] { Path.Combine(Dir, "data", "Sample.bw3"), Path.Combine(Dir, "Application.ini") });
            Call(Root, "MainForm2_DragDrop", Root, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));

            DataViewer2 v = (DataViewer2)data.Nodes.Cast<TreeNode>().Single().Tag;
            Assert.Equal(Path.Combine(Dir, "data", "Sample.bw3"), v.FullFileName);
            Assert.Equal(9, Get<DataGridView>(v, "DataTable").Rows.Count);
        }

        [Fact]
        public void DetachIsBackWhenTheDetachedWindowClosesWithAnotherNodeSelected()
        {
            MainForm2.GlobalIcon = System.Drawing.SystemIcons.Application;
            ToolStripButton detach = Get<ToolStripButton>(V, "DetachButton");
            detach.PerformClick();
            Tree.SelectedNode = Tree.Nodes.Add("Events");
            Application.OpenForms.OfType<DetachedDataViewer2>().Single().Close();
            Assert.True(detach.Available);
        }

        [Fact]
        public void DetachedViewerGoesBackWhenItsWindowCloses()
        {
            MainForm2.GlobalIcon = System.Drawing.SystemIcons.Application;
            Control parent = V.Parent;
            Get<ToolStripButton>(V, "DetachButton").PerformClick();
            Form detached = Application.OpenForms.OfType<DetachedDataViewer2>().Single();
            Assert.True(V.IsDetached);
            Assert.Same(detached, V.Parent);
            detached.Close();
            Assert.False(V.IsDetached);
            Assert.Same(parent, V.Parent);
        }
    }
}
