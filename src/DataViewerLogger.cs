/*
 * Runs the target's sample logger from a panel. Setup lets the user pick up to 16 variables, a
 * task, a decimation and a CSV file into LoggerSet. Start sends the channel sizes and addresses to
 * the target and starts it, after which a 500 ms timer calls Download; Download pulls the new
 * samples and appends one CSV line per sample. Stop halts the target and flushes what is left.
 * SampleSize and AckSample, set by Start and advanced by Download, are the state these calls
 * share, and Running gates both the buttons and the downloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Norlania;
using Norlania.Com;

/// <summary>
/// The target's own logger, one per target: the target samples up to 16 variables in one of its
/// tasks (LoggerSetup), and this panel downloads the samples while the logger runs (LoggerCtr,
/// LoggerDownload) and appends them to the settings' CSV file.
/// </summary>
public class DataViewerLogger : UserControl {
    /// <summary>
    /// Holds the channels, task, decimation and CSV path. Setup edits it, Start and Download read
    /// it, and the XML methods persist it.
    /// </summary>
    public LoggerSettings LoggerSet = new LoggerSettings();
    /// <summary>
    /// Optional; it is only used, null-checked, to mark the workspace dirty after Setup changes the
    /// settings.
    /// </summary>
    public IDataViewer DataViewer;

    readonly AppSettings AppSet;
    readonly Target.Network Net;
    readonly int TargetN;
    /// <summary>
    /// Holds one variable list per target; only the list at TargetN is offered as channels.
    /// </summary>
    readonly List<DataSetting>[] Vars;
    readonly ToolStripButton SetupButton, StartButton, StopButton;
    readonly Label InfoLabel = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
    /// <summary>
    /// Calls Download on every tick, which does nothing unless the logger is running.
    /// </summary>
    readonly Timer DownloadTimer = new Timer { Interval = 500 };
    /// <summary>
    /// Running is true from a successful Start until Stop. Busy is set only while Download runs, so
    /// a tick that arrives meanwhile returns at once.
    /// </summary>
    bool Running, Busy;
    /// <summary>
    /// Bytes per sample as reported by LoggerSetup. It is zero until the first successful Start,
    /// which keeps Download idle.
    /// </summary>
    byte SampleSize;
    /// <summary>
    /// Index of the next sample to fetch, which is also the number of samples written to the file
    /// since Start.
    /// </summary>
    uint AckSample;
    string Status = "Logger OFF";

    public DataViewerLogger(AppSettings set, Target.Network net, int target_n, List<DataSetting>[] vars) {
        AppSet = set;
        Net = net;
        TargetN = target_n;
        Vars = vars;
        Dock = DockStyle.Fill;
        var ts = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        SetupButton = new ToolStripButton("Channels ...", null, (s, e) => Setup());
        StartButton = new ToolStripButton("Start", null, (s, e) => Start());
        StopButton = new ToolStripButton("Stop", null, (s, e) => Stop());
        ts.Items.AddRange(new ToolStripItem[] { SetupButton, StartButton, StopButton });
        Controls.Add(InfoLabel);
        Controls.Add(ts);
        // The handler is attached here, but the timer stays off until Start or ResumeCom enables
        // it.
        DownloadTimer.Tick += (s, e) => Download();
    }

    /// <summary>
    /// SuspendCom and ResumeCom only switch the timer and leave Running alone, so resuming a
    /// stopped logger only yields ticks that Download ignores.
    /// </summary>
    public void SuspendCom() {
        DownloadTimer.Enabled = false;
    }

    public void ResumeCom() {
        DownloadTimer.Enabled = true;
    }

    public void UpdateGui() {
        // The title carries the target's name only when the network has more than one target, e.g.
        // "Motor: Logger"; otherwise it is just "Logger".
        string name = Net.Targets.Length > 1 ? Net.Targets[TargetN].Name + ": " : "";
        // Assigns the title only when it differs, so repeated calls leave an unchanged title
        // alone.
        if (Parent != null && Parent.Text != name + "Logger")
            Parent.Text = name + "Logger";
        InfoLabel.Text = Status + (LoggerSet.Valid() ? " - " + LoggerSet.CsvFile : " - no channels");
        // Start needs the logger stopped, valid channel settings and a live connection, and
        // channels can only be edited while the logger is stopped.
        StartButton.Enabled = !Running && LoggerSet.Valid() && Com3Obj.IsConnected();
        StopButton.Enabled = Running;
        SetupButton.Enabled = !Running;
    }

    void Setup() {
        var dlg = new Form();
        var l = new DialogLayout(dlg, "Logger setup");
        // Builds sixteen combos, one per channel. Item 0 is "-" (no variable) and item k is
        // Vars[TargetN][k-1].
        var cb = new ComboBox[16];
        for (int i = 0; i < 16; i++) {
            cb[i] = l.Add("CH" + (i + 1), DialogLayout.Combo("-"));
            foreach (var v in Vars[TargetN]) cb[i].Items.Add(v.VarName(false));
            // A saved variable that is missing from the list gives IndexOf -1, so the combo falls
            // back to "-".
            cb[i].SelectedIndex = LoggerSet.ChVars[i] == null ? 0 : Vars[TargetN].IndexOf(LoggerSet.ChVars[i]) + 1;
        }
        var task = l.Add("Task", DialogLayout.Combo(AppSet.Targets[TargetN].TaskNames));
        // A stored task number above the last task name is clamped to the last task.
        task.SelectedIndex = (int)Math.Min(LoggerSet.Task, (uint)task.Items.Count - 1);
        var decim = l.Add("Decimation", DialogLayout.Number(1, 255, LoggerSet.Decimation));
        var file = l.Add("CSV file", new TextBox { Text = LoggerSet.CsvFile });
        if (dlg.ShowDialog() != DialogResult.OK) return;
        int n = 0;
        // Clears all channels, then packs the chosen ones to the front in combo order, so gaps
        // vanish: CH2 = A and CH5 = B give ChVars[0] = A, ChVars[1] = B and the rest null.
        for (int i = 0; i < 16; i++)
            LoggerSet.ChVars[i] = null;
        foreach (var c in cb)
            if (c.SelectedIndex > 0) LoggerSet.ChVars[n++] = Vars[TargetN][c.SelectedIndex - 1];
        LoggerSet.Task = (uint)task.SelectedIndex;
        LoggerSet.Decimation = (uint)decim.Value;
        LoggerSet.CsvFile = file.Text;
        DataViewer?.SetDirty(true);
        UpdateGui();
    }

    void Start() {
        var t = Net.Targets[TargetN];
        // Runs setup and start in one locked call: first the variable addresses, then LoggerSetup
        // with sizes and addresses trimmed to ChNumber channels, and the control call with 1 only
        // when setup returns OK.
        ReplyResult res = Com3Obj.ExecLockedEx(com => {
            uint[] addrs = LoggerSet.GetAddrs(com, t);
            // When GetAddrs returns null, nothing is sent to the target.
            if (addrs == null) return ReplyResult.ERROR_LOGGERSETUP_VALUES;
            var sizes = LoggerSet.GetMemSizes();
            int n = LoggerSet.ChNumber;
            uint n_samples;
            // LoggerSetup writes SampleSize straight into the field; n_samples is not used
            // afterwards.
            ReplyResult r = t.LoggerSetup(com, (byte)LoggerSet.Task, (byte)LoggerSet.Decimation, Take(sizes, n), Take(addrs, n), out SampleSize, out n_samples);
            byte st;
            return r == ReplyResult.OK ? t.LoggerCtr(com, 1, out st) : r;
        }, () => ReplyResult.ERROR_CHANNEL);
        // Any result other than OK, including the delegate's ERROR_CHANNEL, is logged and shown,
        // and both the logger state and the CSV file stay untouched.
        if (res != ReplyResult.OK) {
            LOG.Error($"Logger: start error ({res})");
            MessageBox.Show($"Unable to start the logger ({res})", "Logger error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        // Opens the file in append mode, so each Start adds a dated marker line and a header row
        // after any earlier run.
        using (var w = new StreamWriter(LoggerSet.CsvFile, true)) {
            var sb = new StringBuilder("Sample; ");
            for (int i = 0; i < LoggerSet.ChNumber; i++) sb.Append(LoggerSet.ChVars[i].VarName(false) + "; ");
            w.WriteLine("#### Logger started on {0}", DateTime.Now);
            w.WriteLine(sb.ToString());
        }
        // Downloads request from sample 0 again after every Start.
        AckSample = 0;
        Running = true;
        Status = "Logger ON";
        DownloadTimer.Enabled = true;
        UpdateGui();
    }

    /// <summary>
    /// Returns a new array holding the first n elements; Array.Copy throws if a holds fewer than n.
    /// </summary>
    static T[] Take<T>(T[] a, int n) {
        var r = new T[n];
        Array.Copy(a, r, n);
        return r;
    }

    void Stop() {
        // Ignores the stop result, and the fallback also returns OK, so the panel always ends in
        // the stopped state.
        Com3Obj.ExecLockedEx(com => { byte st; return Net.Targets[TargetN].LoggerCtr(com, 2, out st); }, () => ReplyResult.OK);
        // Download must run while Running is still true. If Running were cleared first, Download
        // would return at once and the samples taken since the last tick would never reach the
        // file.
        Download();
        Running = false;
        Status = "Logger OFF";
        UpdateGui();
    }

    /// <summary>
    /// Fetches the samples taken since the last acknowledged one, a buffer at a time until the target
    /// has none left, and appends them to the CSV file, one line a sample.
    /// </summary>
    void Download() {
        if (!Running || Busy || SampleSize == 0) return;
        Busy = true;
        try {
            // The buffer holds a whole number of samples, as many as fit in TracingNByte but at
            // least one: 1000 bytes with SampleSize 12 give 83 samples, 996 bytes.
            byte[] buf = new byte[Math.Max(1, Com3Obj.TracingNByte() / SampleSize) * SampleSize];
            ushort n_recv = 0;
            uint total = 0;
            // Each pass asks for the samples from AckSample on, and total receives the count the
            // target holds.
            do {
                ReplyResult res = Com3Obj.ExecLockedEx(com => Net.Targets[TargetN].LoggerDownload(com, SampleSize, AckSample, buf, out n_recv, out total), () => ReplyResult.ERROR_CHANNEL);
                // On error the status shows the result, but Running stays true and AckSample is
                // not advanced, so the next tick asks again from the same sample.
                if (res != ReplyResult.OK) {
                    Status = $"Logger download error ({res})";
                    return;
                }
                using (var w = new StreamWriter(LoggerSet.CsvFile, true)) {
                    // o walks the buffer: a sample's channels lie back to back in ChVars order,
                    // each taking its field's byte size, so the next sample starts where the last
                    // channel ended.
                    for (uint s = 0, o = 0; s < n_recv; s++) {
                        var sb = new StringBuilder((AckSample + s).ToString() + "; ");
                        for (int c = 0; c < LoggerSet.ChNumber; c++) {
                            DataSetting ds = LoggerSet.ChVars[c];
                            uint size = ds.Field.GetByteSize();
                            // Sizes 1, 2 and 4 are read as byte, UInt16 and UInt32; any other size
                            // is read as 8 bytes.
                            object v = size == 1 ? buf[o] : size == 2 ? Binutils.GetU16(buf, o, true) : size == 4 ? Binutils.GetU32(buf, o, true) : (object)Binutils.GetU64(buf, o, true);
                            sb.Append(ds.PrintValue(Convert(ds, v)) + "; ");
                            o += size;
                        }
                        w.WriteLine(sb.ToString());
                    }
                }
                AckSample += n_recv;
            } while (n_recv > 0 && AckSample < total);
            Status = $"Logger ON - {AckSample} samples ({total} in target)";
        } finally {
            // Clears Busy and refreshes the label even when an error returned early or an
            // exception is leaving.
            Busy = false;
            UpdateGui();
        }
    }

    /// <summary> The raw value as DataViewer2's watch shows it: floats, doubles and signed values cooked </summary>
    static object Convert(DataSetting ds, object raw) {
        // Float and double fields reinterpret the raw bits, so a float field must arrive as uint
        // and a double as ulong; the signed flag does not apply to them.
        if (ds.Field.GetCType() == Symbol.CTYPE.FT_FLOAT) return Binutils.U32ToFloat((uint)raw);
        if (ds.Field.GetCType() == Symbol.CTYPE.FT_DOUBLE) return Binutils.U64ToDouble((ulong)raw);
        if (!ds.DisplayModeSigned) return raw;
        // Signed display reinterprets the value by byte size, e.g. a 1-byte raw 0xFF becomes -1.
        // Sizes other than 1, 2 and 4 expect a ulong.
        switch (ds.Field.GetByteSize()) {
            case 1: return Binutils.S8FromU8((byte)raw);
            case 2: return Binutils.S16FromU16((ushort)raw);
            case 4: return Binutils.S32FromU32((uint)raw);
            default: return Binutils.S64FromU64((ulong)raw);
        }
    }

    public void SaveToXml(XmlWriter w) {
        LoggerSet.SaveXml(w);
    }

    public void LoadFromXml(XElement el) {
        // The settings element is named after LoggerSettings' full type name. When it is absent,
        // the current settings stay.
        var ls = el.Element(typeof(LoggerSettings).ToString());
        if (ls != null)
            LoggerSet.LoadXml(ls, Vars);
        UpdateGui();
    }
}
