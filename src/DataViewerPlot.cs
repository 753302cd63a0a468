/*
 * Records polled target variables into a rolling multi-channel sample buffer and shows them on a
 * TracingScope, with a side table listing the channels. PushData is called once per poll. It skips
 * calls according to the decimation setting, turns each raw value into a typed object and a
 * double, and writes both at NextSample in SampleRaw and SampleData. It then advances with
 * wrap-around, pushes the buffer and a sample window to the scope, and refreshes the readouts in
 * UpdateGui. The settings dialog, Clear, XML loading and LoadSettings reallocate both arrays to
 * ChNumber × NSamples and reconfigure the scope through SetDataToScope; until then SampleRaw is
 * null and PushData stores nothing. The export paths write a PNG, a semicolon CSV, an .m script,
 * or an XML PlotData node that LoadDataFromXmlNode reads back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

using Symbol;

public partial class DataViewerPlot : UserControl
{
    /// <summary>
    /// Supplies the poll time used for the base sample period and the project name and description
    /// written in the CSV header.
    /// </summary>
    private AppSettings AppSet; //backlink

    /// <summary>
    /// Follows the Run button's checked state; while false, PushData stores no samples and only
    /// refreshes the GUI.
    /// </summary>
    private bool PlotRunning;

    /// <summary>
    /// Created in InitGui, so any method that uses it must run after the constructor has finished.
    /// </summary>
    private TracingScope Scope;

    /// <summary>
    /// Only Targets[0] is read for connection state and header text; a Targets length above 1 makes
    /// VarName include the target in channel labels.
    /// </summary>
    private Target.Network Net;
    /// <summary>
    /// Per-target variable lists, passed unchanged to the settings dialog and to PlotSet.LoadXml to
    /// resolve channel variables.
    /// </summary>
    private List<DataSetting>[] Vars;

    /// <summary>
    /// Holds channel count, sample count, base period, decimation, per-channel variables and Y
    /// ranges; LoadSettings replaces the whole object.
    /// </summary>
    public PlotSettings PlotSet;

    // campioni raw {channel_n,indice_campione} per ogni canale
    private object[,] SampleRaw;
    // campioni converted-in-double relativi ad ogni canale
    private double[,] SampleData;
    /// <summary>
    /// Write position in the sample arrays, kept in 0..NSamples-1; after a sample is stored, the
    /// newest one sits at NextSample-1.
    /// </summary>
    private uint NextSample;
    /// <summary>
    /// Becomes true the first time the buffer fills, meaning every index holds data;
    /// PushDataToScope and the XML node use it.
    /// </summary>
    private bool RollWrap;

    /// <summary>
    /// Optional owner; when it is set and trace-data saving is on, every data or range change marks
    /// it dirty.
    /// </summary>
    public IDataViewer DataViewer;

    /// <summary>
    /// MinValue means no sample has been stored since the last reset. The first stored sample sets
    /// it, and every wrap resets it.
    /// </summary>
    private DateTime LastPlotStart = DateTime.MinValue;
    /// <summary>
    /// Set while LoadFromXml or LoadSettings rebuild the channel table, so ChTable_SelectionChanged
    /// does not push row selections to the scope.
    /// </summary>
    private bool LoadingXml = false;

    public DataViewerPlot(AppSettings settings, Target.Network net, List<DataSetting>[] vars)
    {
        // Set before InitializeComponent so the designer-created controls start from the
        // message-box font.
        this.Font = SystemFonts.MessageBoxFont;

        InitializeComponent();

        Dock = DockStyle.Fill;

        AppSet = settings;
        Net = net;
        Vars = vars;
        // The poll time is scaled by 0.001, so a poll time of 100 gives a base sample period of
        // 0.1.
        PlotSet = new PlotSettings(AppSet.WorkingWatchPollTime * 0.001);
        // InitGui reads PlotSet, so PlotSet must be built first.
        InitGui();
    }

    /// <summary>
    /// Row index of the last right-click on the label column; the Auto range menu item reads it.
    /// </summary>
    private int ContextChannel;

    /// <summary>
    /// Rebuilds one table row per channel, colored like its trace. Scope.ChColor is read, so the
    /// scope must exist already.
    /// </summary>
    private void InitChTable()
    {
        // Every rebuilt row starts with an empty label and a checked show box, so a rebuild makes
        // every channel visible again.
        object[] val = { "", true };
        ChTable.Rows.Clear();
        for (int i = 0; i < PlotSet.ChNumber; i++)
        {
            int row = ChTable.Rows.Add(val);
            System.Drawing.Color chCol = Scope.ChColor[i];
            ChTable.Rows[row].Cells[0].Style.BackColor = Color.Black;
            ChTable.Rows[row].Cells[1].Style.BackColor = Color.Black;
            ChTable.Rows[row].Cells[0].Style.ForeColor = chCol;
            ChTable.Rows[row].Cells[1].Style.ForeColor = chCol;
            // A selected row inverts its colors: black text on the channel's color.
            ChTable.Rows[row].Cells[0].Style.SelectionBackColor = chCol;
            ChTable.Rows[row].Cells[1].Style.SelectionBackColor = chCol;
            ChTable.Rows[row].Cells[0].Style.SelectionForeColor = Color.Black;
            ChTable.Rows[row].Cells[1].Style.SelectionForeColor = Color.Black;
            // Only the checkbox column can be edited; the label column is filled by UpdateGui.
            ChTable.Rows[row].Cells[0].ReadOnly = true;
            ChTable.Rows[row].Cells[1].ReadOnly = false;
        }
    }
    public bool Running()
    {
        return PlotRunning;
    }

    public void SaveToPng(string fname)
    {
        // Refresh and DoEvents let pending paints finish, so the captured image matches what is on
        // screen.
        Refresh();
        Application.DoEvents();
        ControlUtils.SaveToPng(this, fname);
    }

    public void SaveToCsv(string file)
    {
        // Overwrites any existing file (append is false).
        TextWriter tw = new StreamWriter(file, false);
        tw.WriteLine("Project: " + AppSet.ProjectNames[0]);
        tw.WriteLine(AppSet.ProjectDescriptions[0] ?? "");
        tw.WriteLine("----");
        tw.WriteLine("INTERFACE: V" + Application.ProductVersion);
        Target.Target tgt = Net.Targets[0];
        Norlania.Com.TargetConf2Data tdata = tgt.ConfData;
        // The header line carries the first target's name, release, repository and CRC; the CRC is
        // in lowercase hex.
        tw.WriteLine("{0} - {1}.{2} (0x{3:x})", tgt.Name, tdata.AplRel, tdata.AplRepo, tdata.AplCrc);
        tw.WriteLine("Log created on {0}", DateTime.Now);
        tw.WriteLine();
        // The stream overload writes the table. If its guards return early, the file keeps only
        // this header.
        SaveToCsv(tw);
        tw.Close();
    }

    public void SaveToCsv(TextWriter stream)
    {
        // Each guard returns without writing anything, not even the column header row. A channel
        // count that differs from PlotSet.ChNumber would index ChVars out of step.
        if (Scope == null)
        {
            return;
        }
        var settings = Scope.GetSamples();
        if (settings == null)
        {
            return;
        }
        if (PlotSet == null)
        {
            return;
        }
        if (Scope.GetNChannel() < 1)
        {
            return;
        }
        if (Scope.GetNChannel() != PlotSet.ChNumber)
        {
            return;
        }

        // Semicolon-separated: a time column, then one column per channel named after its
        // variable.
        stream.Write("time offset;");
        for (int ch = 0; ch < Scope.GetNChannel(); ch++)
        {
            stream.Write("{0};", PlotSet.ChVars[ch].Field.GetName());
        }
        stream.WriteLine();

        for (int s = 0; s < Scope.GetNSamples(); s++)
        {
            // The offset comes from the buffer index only; for example, with a period of 0.2, row
            // 25 is written as 5.
            double tsoff = s * Scope.GetTSample();
            stream.Write("{0:g10};", tsoff);

            for (int ch = 0; ch < Scope.GetNChannel(); ch++)
            {
                if (PlotSet.ChVars[ch].Field.GetCType() == Symbol.CTYPE.FT_FLOAT || PlotSet.ChVars[ch].Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
                {
                    // Float and double channels use up to 10 significant digits.
                    stream.Write("{0:g10};", settings[ch, s]);
                }
                else
                {
                    // Values that are not float or double are written cut to int, so wide unsigned
                    // or 64-bit values can lose digits.
                    stream.Write("{0};", (int)settings[ch, s]);
                }
            }
            stream.WriteLine();
        }
        stream.WriteLine();
    }

    public void SaveToMFile(string fname)
    {
        // Switches the thread to en-US so numbers use dot decimals in the script. The saved
        // culture is restored after the file is closed.
        CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

        StreamWriter file = System.IO.File.CreateText(fname);
        file.WriteLine("% NORLANIA {0} - exported plot", Application.ProductVersion);
        file.WriteLine("% {0}", Net.Targets[0].Name);
        file.WriteLine("% {0}", Net.Targets[0].ConfData.ToString());
        file.WriteLine("% {0}", DateTime.Now.ToLongDateString());
        file.WriteLine("% Channels:");
        // Scans eight channel slots and lists only those with a variable and field.
        for (int ch = 0; ch < 8; ch++)
        {
            if (PlotSet.ChVars[ch] == null)
            {
                continue;
            }
            if (PlotSet.ChVars[ch].Field == null)
            {
                continue;
            }
            file.WriteLine("% Ch{0}:{1}", ch + 1, PlotSet.ChVars[ch].Field.GetName());
        }
        file.WriteLine("% Sampling time, number of channels and number of samples for channel");
        // Written as an expression, for example "TSample=0.1*2;", so the script computes the
        // decimated period itself.
        file.WriteLine("TSample={0}*{1};", PlotSet.TSampleBase, PlotSet.Decimation);
        uint nch = Scope.GetNChannel();
        int nsamp = (int)Scope.GetNSamples();
        file.WriteLine("NChannel={0};", nch);
        file.WriteLine("NSamples={0};", nsamp);
        // The pretrigger is always written as 0, matching the scope setup in InitGui and
        // SetDataToScope.
        file.WriteLine("NPretrigger={0};", 0);
        // Builds a column vector of sample times from 0 to TSample*(NSamples-1).
        file.WriteLine("Time=(0.0:TSample:TSample*(NSamples-1))';");
        file.WriteLine("Time=Time-(NPretrigger*TSample)';");
        // Uses the converted doubles, not the raw objects; the sample count comes from the scope.
        var data = SampleData;
        if (data != null)
        {
            for (int ch = 0; ch < 8; ch++)
            {
                if (PlotSet.ChVars[ch] == null)
                {
                    continue;
                }
                if (PlotSet.ChVars[ch].Field == null)
                {
                    continue;
                }
                file.Write("SamplesCh{0}=[", ch + 1);
                for (int samp = 0; samp < nsamp; samp++)
                {
                    // Exponential format with 16 decimals keeps full double precision in the text.
                    file.Write("{0:e16}", data[ch, samp]);
                    if (samp != nsamp - 1)
                    {
                        file.Write(",");
                    }
                    // Breaks the line with a continuation marker after every 100 values, that is
                    // after indices 99, 199 and so on.
                    if ((samp % 100) == 99)
                    {
                        file.WriteLine(" ...");
                    }
                }
                file.WriteLine("]';");
            }
        }
        // Opens a figure and plots every written channel against Time, then adds a legend in the
        // same channel order.
        file.WriteLine("figure(100);clf;");
        file.Write("plot(Time,[");
        bool First = true;
        for (int ch = 0; ch < 8; ch++)
        {
            if (PlotSet.ChVars[ch] == null)
            {
                continue;
            }
            if (PlotSet.ChVars[ch].Field == null)
            {
                continue;
            }
            if (First)
            {
                First = false;
            }
            else
            {
                file.Write(", ");
            }

            file.Write("SamplesCh{0}", ch + 1);
        }
        file.WriteLine("]);");
        file.WriteLine("grid on;");
        file.Write("legend(");
        First = true;
        for (int ch = 0; ch < 8; ch++)
        {
            if (PlotSet.ChVars[ch] == null)
            {
                continue;
            }

            if (PlotSet.ChVars[ch].Field == null)
            {
                continue;
            }

            if (First)
            {
                First = false;
            }
            else
            {
                file.Write(", ");
            }

            // Legend entries read like 'CH1=name', with 1-based channel numbers.
            file.Write("'CH{0}={1}'", ch + 1, PlotSet.ChVars[ch].Field.GetName());
        }
        file.WriteLine(");");
        file.Close();
        // The culture saved at entry is put back.
        System.Threading.Thread.CurrentThread.CurrentCulture = ci;
    }

    /// <summary>
    /// Counts polls since the last stored sample; Run presets it to Decimation so the first poll
    /// after starting stores at once.
    /// </summary>
    private int decimation_counter;
    //compute values every Decimation
    public void PushData(DateTime t, int[] nvars, DataSetting[,] vars, object[][] raw_values)
    {
        // Every call ends in UpdateGui, so readouts and the caption refresh on each poll even when
        // no sample is stored.
        if (!PlotRunning)
        {
            UpdateGui();
            return;
        }
        if (SampleRaw == null)
        {
            UpdateGui();
            return;
        }

        // With Decimation 3, a sample is stored on every third call. Right after Run, the counter
        // goes from 3 to 4, which stores immediately.
        decimation_counter++;
        if (decimation_counter < PlotSet.Decimation)
        {
            UpdateGui();
            return;
        }
        decimation_counter = 0;

        DateTime now = DateTime.Now;
        PushDataTime = now;
        
        // For each channel, searches the target's received list for the variable with the same
        // name. nvars[tgt] bounds the search.
        for (int ch = 0; ch < PlotSet.ChVars.Length; ch++)
        {
            DataSetting setting = PlotSet.ChVars[ch];
            if (setting == null) //the scope has less channels than the Settings
            {
                // A null slot ends the scan, so channels after the first empty slot are not
                // written.
                break;
            }
            int tgt = setting.TargetN;
            for (int n = 0; n < nvars[tgt]; n++)
            {
                // Byte size selects the unsigned width that the raw value is unboxed as.
                uint bytesize = setting.Field.GetByteSize();
                if (vars[tgt, n] == null) //skip holes
                {
                    // A null entry ends that target's list.
                    break;
                }
                // A channel whose variable is not in this poll keeps whatever value was already at
                // this index.
                if (setting.Field.GetName() != vars[tgt, n].Field.GetName()) //skip the unreceived variables
                {
                    continue;
                }
                //re-align sign! it is already in the right sign in most cases
                object u = raw_values[tgt][n];
                object val = null;
                // Sizes other than 1, 2, 4 and 8 leave val null, and null is then stored.
                switch (bytesize)
                {
                    case 1:
                        {
                            // The unboxing cast succeeds only if the raw object is boxed exactly
                            // as this width's unsigned type; otherwise it throws
                            // InvalidCastException.
                            byte vu8 = (byte)u;
                            if (setting.DisplayModeSigned)
                            {
                                val = Binutils.S8FromU8(vu8);
                            }
                            else
                            {
                                val = vu8;
                            }
                        }
                        break;
                    case 2:
                        {
                            ushort vu16 = (ushort)u;
                            if (setting.DisplayModeSigned)
                            {
                                val = Convert.ToInt16(Binutils.S16FromU16(vu16));
                            }
                            else
                            {
                                val = vu16;
                            }
                        }
                        break;
                    case 4:
                        {
                            uint vu32 = (uint)u;
                            // A 4-byte float field is rebuilt from its bit pattern; other 4-byte
                            // fields follow the signed display mode.
                            if (setting.Field.GetCType() == Symbol.CTYPE.FT_FLOAT)
                            {
                                val = Binutils.U32ToFloat(vu32);
                            }
                            else
                            {
                                if (setting.DisplayModeSigned)
                                {
                                    val = Convert.ToInt32(Binutils.S32FromU32(vu32));
                                }
                                else
                                {
                                    val = vu32;
                                }
                            }
                        }
                        break;
                    case 8:
                        {
                            ulong vu64 = (ulong)u;
                            // An 8-byte double field is rebuilt from its bits; other 8-byte fields
                            // follow the signed display mode.
                            if (setting.Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
                            {
                                val = Binutils.U64ToDouble(vu64);
                            }
                            else
                            {
                                if (setting.DisplayModeSigned)
                                {
                                    val = Convert.ToInt64(Binutils.S64FromU64(vu64));
                                }
                                else
                                {
                                    val = vu64;
                                }
                            }
                        }
                        break;
                }

                if (u == null)
                {
                    throw new Exception(string.Format("unknown bytesize {0}", bytesize));
                }

                // Both arrays share the index. The raw object feeds table text and the XML export,
                // and the double feeds the scope and the .m export.
                SampleRaw[ch, NextSample] = val;
                double dval = setting.ConvertToDouble(val);
                SampleData[ch, NextSample] = dval;
            }
        }

        // The first stored sample after a reset stamps the plot start time.
        if (LastPlotStart == DateTime.MinValue)
        {
            LastPlotStart = now;
        }
        // With NSamples 1000, storing at 999 makes NextSample 1000. It then wraps to 0, RollWrap
        // turns on and the start time is reset.
        NextSample++;
        if (NextSample >= PlotSet.NSamples)
        {
            RollWrap = true;
            NextSample = 0;
            LastPlotStart = now;
            LOG.Info("Plot: time wrap");
        }

        // Runs after the advance, so NextSample-1 is the sample just written.
        PushDataToScope();
        if ((DataViewer != null) && (DataViewer.GetSaveTraceData()))
        {
            DataViewer.SetDirty(true);
        }

        UpdateGui();
    }

    private DateTime PushDataTime;

    /// <summary>
    /// Chooses the sample window passed to the scope. Before any wrap, NextSample 10 gives
    /// 9..NSamples-1, and 0 gives 0..NSamples-1. After a wrap, NextSample 10 gives 9..9, and 0
    /// gives 0..0.
    /// </summary>
    private void PushDataToScope()
    {
        if (!RollWrap)
        {
            if (NextSample == 0)
            {
                Scope.SetSampleMaskWin(0, PlotSet.NSamples - 1);
            }
            else
            {
                Scope.SetSampleMaskWin(NextSample - 1, PlotSet.NSamples - 1);
            }
        }
        else //skip the right part of the screen
        {
            if (NextSample == 0) //rightmost is the only one valid
            {
                Scope.SetSampleMaskWin(0, 0);
            }
            else //only the rightmost fresh sample is valid
            {
                Scope.SetSampleMaskWin(NextSample - 1, NextSample - 1);
            }
        }
        // The whole SampleData array is passed each time, not only the new column.
        Scope.PushSamples(SampleData);
    }

    private void InitGui()
    {
        // The scope starts with the pretrigger off and the trigger hidden. The period and size
        // come from PlotSet.
        Scope = new TracingScope();
        Scope.CursorChanged += delegate (object o, EventArgs e)
        {
            UpdateGui();
        };
        Scope.SetPretriggerSensitive(false);
        Scope.SetTriggerVisible(false);
        Scope.SetPretrigger(0);
        Scope.SetTSample(PlotSet.TSampleBase, PlotSet.Decimation);
        Scope.SetNSamples(PlotSet.NSamples, PlotSet.ChNumber);
        Scope.RecomputeLayout(true);
        LastPlotStart = DateTime.MinValue;
        Scope.TabIndex = 4;

        InfoTable.BackColor = Color.Black;
        // The scope takes column 0 across both rows; the info label and channel table stay in
        // column 1.
        InfoTable.Controls.Add(Scope, 0, 0);
        InfoTable.SetRowSpan(Scope, 2);
        InfoTable.SetColumnSpan(Scope, 1);

        InfoLabel.BackColor = Color.Black;
        InfoLabel.TextAlign = ContentAlignment.MiddleCenter;
        InfoLabel.Font = SystemFonts.StatusFont;
        ChTable.Font = SystemFonts.StatusFont;

        InitChTable();

        // Puts the cursor menu in the single-cursor state at startup.
        CursSingleButton.Checked = true;

        // Clearing the selection on focus loss also raises SelectionChanged, which deselects the
        // channel in the scope.
        ChTable.LostFocus += delegate (object o, EventArgs e)
        {
            ChTable.ClearSelection();
        };

        UpdateGui();
    }

    private void SettingsButton_Click(object sender, EventArgs e)
    {
        // Reads values from the scope before the dialog opens.
        GetDataFromScope();
        PlotSettingDialog psd = new PlotSettingDialog(AppSet, Net, PlotSet, Vars);
        DialogResult res = psd.ShowDialog();

        if (res == DialogResult.OK)
        {
            // GetSettings writes into PlotSet and returns whether the existing samples no longer
            // fit and must be dropped.
            bool invalidate = psd.GetSettings(PlotSet);
            if (invalidate) //channel number changed, have to invalidate data!!
            {
                // Fresh, empty arrays in the new shape, with the write position, wrap flag and
                // start time reset together.
                SampleRaw = new object[PlotSet.ChNumber, PlotSet.NSamples];
                SampleData = new double[PlotSet.ChNumber, PlotSet.NSamples];
                LastPlotStart = DateTime.MinValue;
                NextSample = 0;
                RollWrap = false;
            }
            // A true argument also rebuilds the channel table, so every channel becomes visible
            // again.
            SetDataToScope(invalidate);
            UpdateGui();
            if ((DataViewer != null) && (DataViewer.GetSaveTraceData()))
            {
                DataViewer.SetDirty(true);
            }
        }
    }

    private void RunButton_CheckedChanged(object sender, EventArgs e)
    {
        PlotRunning = RunButton.Checked;
        if (PlotRunning)
        {
            // Presetting the counter to Decimation makes the first poll after Run store a sample
            // at once.
            decimation_counter = (int)PlotSet.Decimation;
            LOG.Info(string.Format("Plot: started on {0}", DateTime.Now.ToString()));
        }
        else
        {
            LOG.Info(string.Format("Plot: stopped on {0}", DateTime.Now.ToString()));
            // Auto-save runs only when the owner asks for it on stop. A failure is logged so the
            // toggle still completes.
            if ((DataViewer != null) && DataViewer.GetSaveOnPlotStop())
            {
                try
                {
                    DataViewer.AutoSaveWorkspace();
                }
                catch (Exception ex)
                {
                    LOG.Error("Error saving workspace on plot stop", ex);
                }
            }
        }
    }

    private void UpdateGui()
    {
        // Returns before the control has a parent, since the caption is written to Parent.Text.
        if (Parent == null)
        {
            return;
        }
        string caption = "";
        // An offline first target takes priority over the running state in the caption.
        if (!Net.Targets[0].Connected)
        {
            caption = "Plot ** OFFLINE **";
        }
        else
        {
            if (!PlotRunning)
            {
                caption = "Plot STOPPED";
            }
            else
            {
                caption = "PLOT RUNNING";
            }
        }
        if (Parent.Text != caption)
        {
            Parent.Text = caption;
        }
        // A row selection is kept only while the table has focus.
        if (!ChTable.Focused)
        {
            ChTable.ClearSelection();
        }

        InfoLabel.ForeColor = Color.White;

        int c1samp = Scope.GetCursor1Sample();
        int c2samp = Scope.GetCursor2Sample();

        // Decimated period: base 0.1 with decimation 2 gives 0.2. With 500 samples, the first line
        // shows a span of 100.
        double tsd = PlotSet.TSampleBase * PlotSet.Decimation;
        double off1 = c1samp * tsd;
        double off2 = c2samp * tsd;

        StringBuilder text = new StringBuilder();
        text.AppendFormat("{0} ({1}/sample)\r\n", StrUtils.D2TimeLowRes(tsd * PlotSet.NSamples), StrUtils.D2TimeLowRes(tsd));
        if (LastPlotStart != DateTime.MinValue)
        {
            // The start time is shown only once a sample has been stored since the last reset.
            text.AppendFormat((LastPlotStart.ToString("yyyy/MMM/dd-HH:mm:ss") + "\r\n"));
        }

        switch (Scope.GetCursorMode())
        {
            case TracingScope.CursorMode.Single:
                text.AppendFormat("@{0}", StrUtils.D2Time(off1));
                break;
            case TracingScope.CursorMode.Two_Sel1:
            case TracingScope.CursorMode.Two_Sel2:
                {
                    // The absolute value keeps the delta independent of cursor order. With cursors
                    // at samples 30 and 10 and a period of 0.2, the delta is 4.
                    double delta = Math.Abs(off2 - off1);
                    text.AppendFormat("CUR1@{0}\r\nCUR2@{1}\r\nΔ={2}", StrUtils.D2Time(off1), StrUtils.D2Time(off2), StrUtils.D2Time(delta));
                }
                break;
        }

        InfoLabel.Text = text.ToString();


        int c1 = Scope.GetCursor1Sample();
        int c2 = Scope.GetCursor2Sample();
        // One table row per channel must exist, which InitChTable keeps in step with ChNumber.
        for (int i = 0; i < PlotSet.ChNumber; i++)
        {
            DataSetting setting = PlotSet.ChVars[i];
            if (setting != null)
            {
                if (SampleRaw != null)
                {
                    text.Length = 0;
                    // The label includes the target only when more than one target exists.
                    text.AppendFormat("{0}) {1}\r\n", i + 1, setting.VarName(1 < Net.Targets.Length));
                    // Y limits are converted back to the variable's type so they print like its
                    // values.
                    object yMin = setting.ConvertFromDouble(Scope.GetYMin(i));
                    object yMax = setting.ConvertFromDouble(Scope.GetYMax(i));

                    switch (Scope.GetCursorMode())
                    {
                        case TracingScope.CursorMode.Single:
                            // Shows the stored raw value at the cursor sample, not the double
                            // drawn by the scope.
                            text.AppendFormat(" Value={0}\r\n Range={1}:{2}", setting.PrintValue(SampleRaw[i, c1]), setting.PrintValue(yMin), setting.PrintValue(yMax));
                            break;
                        case TracingScope.CursorMode.Two_Sel1:
                        case TracingScope.CursorMode.Two_Sel2:
                            text.AppendFormat(" Value1={0}\r\n Value2={1}\r\n Range={2}:{3}",
                                setting.PrintValue(SampleRaw[i, c1]), setting.PrintValue(SampleRaw[i, c2]),
                                setting.PrintValue(yMin), setting.PrintValue(yMax));
                            break;
                    }
                    ChTable.Rows[i].Cells[0].Value = text.ToString();
                }
                else
                {
                    // Before buffers exist, the row shows only its 1-based number and variable
                    // name.
                    ChTable.Rows[i].Cells[0].Value = string.Format("CH{0}\r\n{1}", i + 1, setting.VarName(1 < Net.Targets.Length));
                }
            }
        }
        if (Visible)
        {
            // Processes pending messages so the table repaints, which lets other event handlers
            // run inside this call.
            Application.DoEvents();
        }

        if (ChTable.ColumnCount > 1)
        {
            // The label's minimum width follows both table columns plus 10; for example 60+16+10
            // gives 86.
            int chw = ChTable.Columns[0].Width + ChTable.Columns[1].Width + 10;
            InfoLabel.MinimumSize = new Size(chw, 0);
            Scope.RecomputeLayout(false);
        }
    }

    private void ChTable_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.ColumnIndex == 1) //when clicked must commit edit immediately
        {
            // Ending the edit commits the checkbox at once, so CellValueChanged fires on the click
            // rather than when the cell is left.
            ChTable.EndEdit();
        }
    }

    private void ChTable_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        int c = e.ColumnIndex;
        if (c != 1)
        {
            return;
        }
        // Negative row indexes are ignored.
        int r = e.RowIndex;
        if (r < 0)
        {
            return;
        }
        // The row index is the zero-based channel number, and it is logged as such.
        uint ch = (uint)r;
        bool state = (bool)ChTable.Rows[r].Cells[c].Value;
        if (state)
        {
            LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, string.Format("Enabling CH{0}", ch));
        }
        else
        {
            LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, string.Format("Disabling CH{0}", ch));
        }
        // Relays the checkbox state to the scope, then refreshes the layout without resetting it.
        Scope.SetChEnable(ch, state);
        Scope.RecomputeLayout(false);
    }

    private void ChTable_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        if (e.RowIndex < 0)
        {
            return;
        }
        // A right-click on the label opens the channel menu just below the cell; a right-click on
        // the checkbox toggles it.
        if ((e.Button == MouseButtons.Right))
        {
            if (e.ColumnIndex == 0)
            {
                ContextChannel = e.RowIndex;
                // The menu header shows the zero-based row index.
                ChHeaderMI.Text = string.Format("Channel {0}", ContextChannel);
                System.Drawing.Rectangle rect = ChTable.GetCellDisplayRectangle(0, e.RowIndex, true);
                Point p = new Point(0, rect.Bottom);
                ChContextMenu.Show(ChTable, p);
            }
            if (e.ColumnIndex == 1)
            {
                ToggleChEnable(e.RowIndex);
            }
        }
    }
    private void ChTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        // Negative row indexes are ignored, and only a double-click on the label column toggles
        // the channel.
        if (e.RowIndex < 0)
        {
            return;
        }
        if ((e.ColumnIndex == 0))
        {
            ToggleChEnable(e.RowIndex);
        }
    }
    private void ToggleChEnable(int ch)
    {
        var cell = ChTable.Rows[ch].Cells[1];
        bool state = (bool)cell.Value;
        // Setting the value in code raises CellValueChanged, which updates the scope; EndEdit
        // closes any edit left open.
        cell.Value = !state;
        ChTable.EndEdit();
    }

    private void autosizeToolStripMenuItem_Click(object sender, EventArgs e)
    {
        int ch = ContextChannel;
        // The scope computes the new range. It is copied into PlotSet, so it is saved and
        // reapplied by SetDataToScope.
        Scope.Autoscale(ch);
        PlotSet.ChMin[ch] = Scope.GetYMin(ch);
        PlotSet.ChMax[ch] = Scope.GetYMax(ch);
        if ((DataViewer != null) && (DataViewer.GetSaveTraceData()))
        {
            DataViewer.SetDirty(true);
        }
    }
    private void CursSingleButton_Click(object sender, EventArgs e)
    {
        // Each cursor handler sets all three check marks, because CheckOnClick alone could leave
        // several items checked.
        CursSingleButton.Checked = true;
        CursDouble1Button.Checked = false;
        CursDouble2Button.Checked = false;
        Scope.SetCursorMode(TracingScope.CursorMode.Single);
        UpdateGui();
    }

    private void CursDouble1Button_Click(object sender, EventArgs e)
    {
        CursSingleButton.Checked = false;
        CursDouble1Button.Checked = true;
        CursDouble2Button.Checked = false;
        Scope.SetCursorMode(TracingScope.CursorMode.Two_Sel1);
        UpdateGui();
    }

    private void CursDouble2Button_Click(object sender, EventArgs e)
    {
        CursSingleButton.Checked = false;
        CursDouble1Button.Checked = false;
        CursDouble2Button.Checked = true;
        Scope.SetCursorMode(TracingScope.CursorMode.Two_Sel2);
        UpdateGui();
    }

    private void CursorSplit_ButtonClick(object sender, EventArgs e)
    {
        // A click on the main part of the split button also opens the mode list.
        CursorSplit.ShowDropDown();
    }

    private void ChTable_SelectionChanged(object sender, EventArgs e)
    {
        if (LoadingXml)
        {
            return;
        }
        DataGridViewSelectedCellCollection sel = ChTable.SelectedCells;
        if ((sel != null) && (sel.Count > 0))
        {
            // Only the first selected cell counts; with full-row selection and no multiselect,
            // that cell is the selected row.
            LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, String.Format("Tracing channels: selected {0}", sel[0].RowIndex));
            Scope.SetSelectedCh(sel[0].RowIndex);
        }
        else
        {
            LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, String.Format("Tracing channels: unselected"));
            // -1 tells the scope that no channel is selected.
            Scope.SetSelectedCh(-1);
        }
    }

    private void ClearButton_Click(object sender, EventArgs e)
    {
        // Taken before the reset, so the owner is marked dirty only if there was data. NextSample
        // 0 with no wrap means nothing was stored.
        bool invalidate = ((NextSample > 0) || RollWrap);

        SampleRaw = new object[PlotSet.ChNumber, PlotSet.NSamples];
        SampleData = new double[PlotSet.ChNumber, PlotSet.NSamples];
        LastPlotStart = DateTime.MinValue;
        NextSample = 0;
        RollWrap = false;
        // A true argument also rebuilds the table, so every channel becomes visible again.
        SetDataToScope(true);
        UpdateGui();
        if ((DataViewer != null) && (DataViewer.GetSaveTraceData()) && invalidate)
        {
            DataViewer.SetDirty(true);
        }
    }

    private void GetDataFromScope()
    {
        int pretrigger = Scope.GetPretrigger();
        double trigval = Scope.GetTriggerValue();
    }

    /// <summary>
    /// Pushes PlotSet's timing, size, Y ranges and channel visibility into the scope. A true
    /// argument rebuilds the channel table and resets the layout.
    /// </summary>
    private void SetDataToScope(bool invalidate_samples)
    {
        Scope.SetPretrigger(0);
        Scope.SetTSample(PlotSet.TSampleBase, PlotSet.Decimation);
        if (PlotSet.ChNumber > 0)
        {
            uint nsamples = PlotSet.NSamples;
            // The scope is resized only when the channel or sample count differs from PlotSet.
            if (Scope.GetNChannel() != PlotSet.ChNumber || Scope.GetNSamples() != nsamples)
            {
                Scope.SetNSamples(nsamples, PlotSet.ChNumber);
            }
            // Eight Y ranges are always set, so ChMin and ChMax must hold at least eight entries.
            for (int ch = 0; ch < 8; ch++)
            {
                Scope.SetYRange(ch, PlotSet.ChMin[ch], PlotSet.ChMax[ch]);
            }

            // The trigger is fixed to channel 0 at a fraction value of 0, because trigger controls
            // are hidden here.
            Scope.SetTriggerValueMode(TracingScope.ValueMode.Fraction);
            Scope.SetTrigChannel(0);
            double ftv = 0;
            Scope.SetTriggerValue(ftv);
            if (invalidate_samples)
            {
                InitChTable();
            }

            for (int ch = 0; ch < 8; ch++)
            {
                if (ch < PlotSet.ChNumber)
                {
                    // Visibility is read from the table after any rebuild; slots beyond ChNumber
                    // are enabled.
                    Scope.SetChEnable((uint)ch, (bool)ChTable.Rows[ch].Cells[1].Value);
                }
                else
                {
                    Scope.SetChEnable((uint)ch, true);
                }
            }
            Scope.RecomputeLayout(invalidate_samples);
        }
        else //no channels, just to debug stuff!
        {
            // With no channels, the scope still gets a single channel with a range of -1 to 1, and
            // every slot enabled.
            uint nsamples = PlotSet.NSamples;
            Scope.SetNSamples(nsamples, 1);
            Scope.SetYRange(0, -1, 1);
            Scope.SetTriggerValue(0);
            Scope.SetTriggerValueMode(TracingScope.ValueMode.Fraction);
            Scope.SetTrigChannel(0);
            Scope.SetTriggerValue(0);
            InitChTable();
            for (uint ch = 0; ch < 8; ch++)
            {
                Scope.SetChEnable(ch, true);
            }
            Scope.RecomputeLayout(true);
        }
    }

    public void LoadFromXml(XElement plotsEl)
    {
        // Suppresses selection handling while the table is rebuilt; it is cleared at the end.
        LoadingXml = true;

        bool includesSaveData;
        XElement plotSettingsElParent;
        XElement plotEl = plotsEl.Element("Plot");
        // Without a Plot child, PlotSettings and PlotData are read directly from the given
        // element, and data is assumed present.
        if (plotEl == null)
        {
            //v2.0.0 xml format, "Plot" node was created in v2.0.1 only
            includesSaveData = true;
            plotSettingsElParent = plotsEl;
        }
        else
        {
            string att = (string)plotEl.Attribute("SampleData");
            // A missing SampleData attribute counts as true; bool.Parse accepts the "True" or
            // "False" written by SaveToXml.
            includesSaveData = att == null ? true : bool.Parse(att);
            plotSettingsElParent = plotEl;
        }

        XElement plotSettingsEl = plotSettingsElParent.Element("PlotSettings");
        if (plotSettingsEl == null)
        {
            // No settings node is a hard error, raised before anything is changed.
            throw new XmlException("PlotSettings node not found");
        }
        PlotSet.LoadXml(plotSettingsEl, Vars);

        // The scope and table are set up from the loaded settings before the empty arrays are
        // allocated, so the data loader fills the new arrays.
        SetDataToScope(true);
        SampleRaw = new object[PlotSet.ChNumber, PlotSet.NSamples];
        SampleData = new double[PlotSet.ChNumber, PlotSet.NSamples];
        try
        {
            if (includesSaveData)
            {
                XElement plotDataEl = plotSettingsElParent.Element("PlotData");
                if (plotDataEl != null)
                {
                    LoadDataFromXmlNode(plotDataEl);
                }
            }
        }
        catch (Exception e)
        {
            // Any data error is only logged, so the loaded settings stay in effect with empty or
            // partly filled buffers.
            LOG.Warning("Unable to read data, skipping", e);
        }
        // The cursor menu is synced to the mode the scope now has, which LoadDataFromXmlNode may
        // have set.
        var mode = Scope.GetCursorMode();
        switch (mode)
        {
            case TracingScope.CursorMode.Single:
                CursDouble1Button.Checked = false;
                CursDouble2Button.Checked = false;
                CursSingleButton.Checked = true;
                break;
            case TracingScope.CursorMode.Two_Sel1:
                CursSingleButton.Checked = false;
                CursDouble2Button.Checked = false;
                CursDouble1Button.Checked = true;
                break;
            case TracingScope.CursorMode.Two_Sel2:
                CursSingleButton.Checked = false;
                CursDouble1Button.Checked = false;
                CursDouble2Button.Checked = true;
                break;
        }
        UpdateGui();

        LoadingXml = false;
    }


    public void LoadDataFromXmlNode(XElement plotDataEl)
    {
        // The element name must be exactly PlotData.
        if (plotDataEl.Name != "PlotData")
        {
            throw new XmlException("Malformed xml, node is not PlotData");
        }
        // The buffer shape comes from the file's counts, not from PlotSet; NChannels must fit in a
        // byte.
        byte nch = byte.Parse((string)plotDataEl.Attribute("NChannels"));
        uint nsa = uint.Parse((string)plotDataEl.Attribute("NSamples"));
        NextSample = uint.Parse((string)plotDataEl.Attribute("NextSample"));
        string atRollWrap = (string)plotDataEl.Attribute("RollWrap");
        // RollWrap is stored as "1" or "0"; a missing attribute means no wrap.
        RollWrap = atRollWrap == null ? false : (uint.Parse(atRollWrap) != 0);
        SampleRaw = new object[nch, nsa];
        SampleData = new double[nch, nsa];
        string tsb = (string)plotDataEl.Attribute("TSampleBase");
        // When TSampleBase is present, it and Decimation overwrite PlotSet's timing; Decimation
        // must then be present too.
        if (tsb != null)
        {
            PlotSet.TSampleBase = StrUtils.ParseDouble(tsb);
            PlotSet.Decimation = byte.Parse((string)plotDataEl.Attribute("Decimation"));
        }

        // Defaults show the whole buffer with both cursors at sample 0 in single mode.
        uint hzfirst = 0, hzlast = nsa;
        uint c1sample = 0, c2sample = 0;
        TracingScope.CursorMode cmode = TracingScope.CursorMode.Single;
        string atFirstSample = (string)plotDataEl.Attribute("FirstDisplaySample");
        if (atFirstSample != null)
        {
            hzfirst = uint.Parse(atFirstSample);
            hzlast = uint.Parse((string)plotDataEl.Attribute("LastDisplaySample"));
            string atOvertrackSample = (string)plotDataEl.Attribute("OvertrackSample");
            // An OvertrackSample attribute is read as the first cursor; otherwise both cursors and
            // the mode must all be present.
            if (atOvertrackSample != null)
            {
                c1sample = uint.Parse(atOvertrackSample);
            }
            else
            {
                c1sample = uint.Parse((string)plotDataEl.Attribute("C1Sample"));
                c2sample = uint.Parse((string)plotDataEl.Attribute("C2Sample"));
                cmode = (TracingScope.CursorMode)(byte.Parse((string)plotDataEl.Attribute("CMode")));
            }
        }

        string atTime = (string)plotDataEl.Attribute("Time");
        if (atTime != null)
        {
            //yyMMdd-HHmmss
            if (!DateTime.TryParseExact(atTime, "yyMMdd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out LastPlotStart))
            {
                // A time that cannot be parsed leaves no start time shown.
                LastPlotStart = DateTime.MinValue;
            }
        }

        // Channel elements are matched by position. A Ch attribute that disagrees with the
        // position stops reading that channel and all later ones.
        List<XElement> chdataels = plotDataEl.Elements("ChannelData").ToList();
        //channels in xml are consistent
        for (int ch = 0; ch < nch; ch++)
        {
            DataSetting setting = PlotSet.ChVars[ch];

            // A channel with no variable is only logged; its raw samples become 0 and its doubles
            // stay 0.
            if (setting == null)
            {
                LOG.Error(string.Format("Invalid data for CH{0}: variable missing", ch));
            }

            if (ch >= chdataels.Count)
            {
                break;
            }
            XElement chdataEl = chdataels[ch];
            //channels array and channel node are consistent
            string atCh = (string)chdataEl.Attribute("Ch");
            if (atCh != null)
            {
                int chatt = int.Parse(atCh);
                if (ch != chatt)
                {
                    LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING, string.Format("Channel data read out of sync, cannot read data"));
                    break;
                }
            }

            // Samples beyond NSamples are dropped; if fewer are present, later entries keep their
            // defaults.
            uint samp = 0;
            //samples are looped directly
            foreach (XElement sampleEl in chdataEl.Elements())
            {
                string valstr = sampleEl.Value;
                if (setting != null && !string.IsNullOrEmpty(valstr))
                {
                    object val = setting.ParseValue(valstr, true);
                    SampleRaw[ch, samp] = val;
                    SampleData[ch, samp] = setting.ConvertToDouble(val);
                }
                else
                {
                    SampleRaw[ch, samp] = 0d; //null causes conversion errors in gui
                }
                samp++;
                if (samp == nsa)
                {
                    break;
                }
            }
        }

        // The scope gets the possibly overridden timing, then the Y ranges, zoom window, cursors
        // and mode; a final push applies the NextSample and RollWrap window.
        Scope.SetTSample(PlotSet.TSampleBase, PlotSet.Decimation);
        Scope.RecomputeLayout(true);
        for (int ch = 0; ch < PlotSet.ChNumber; ch++)
        {
            Scope.SetYRange(ch, PlotSet.ChMin[ch], PlotSet.ChMax[ch]);
        }
        Scope.SetHZoom(hzfirst, hzlast);
        Scope.SetCursor1Sample(c1sample);
        Scope.SetCursor2Sample(c2sample);
        Scope.SetCursorMode(cmode);

        Scope.RecomputeLayout(false);
        PushDataToScope();
    }

    public void SaveToXml(XmlWriter w, bool save_data)
    {
        GetDataFromScope();

        // Data is written only when asked for and the scope reports valid samples. The SampleData
        // attribute tells the loader which case applies.
        bool sd = (save_data && Scope.SamplesValid);

        w.WriteStartElement("Plot");
        w.WriteAttributeString("SampleData", sd.ToString());
        PlotSet.SaveXml(w);
        if (sd)
        {
            SaveDataToXmlNode(w);
        }
        w.WriteEndElement();
    }
    public void SaveDataToXmlNode(XmlWriter w)
    {
        // Attribute names match those LoadDataFromXmlNode reads.
        w.WriteStartElement("PlotData");

        w.WriteAttributeString("NChannels", PlotSet.ChNumber.ToString());
        w.WriteAttributeString("NSamples", Scope.GetNSamples().ToString());
        w.WriteAttributeString("NextSample", NextSample.ToString());
        w.WriteAttributeString("RollWrap", RollWrap ? "1" : "0");
        // The period is formatted with the US number format, so it parses the same in any culture.
        w.WriteAttributeString("TSampleBase", Scope.GetTSampleBase().ToString(StrUtils.UsNF));
        w.WriteAttributeString("Decimation", Scope.GetDecimation().ToString());
        w.WriteAttributeString("FirstDisplaySample", Scope.GetFirstDisplaySample().ToString());
        w.WriteAttributeString("LastDisplaySample", Scope.GetLastDisplaySample().ToString());

        //v3.0
        w.WriteAttributeString("C1Sample", Scope.GetCursor1Sample().ToString());
        w.WriteAttributeString("C2Sample", Scope.GetCursor2Sample().ToString());
        w.WriteAttributeString("CMode", ((byte)Scope.GetCursorMode()).ToString());

        // Written in the same yyMMdd-HHmmss form that the loader parses.
        w.WriteAttributeString("Time", LastPlotStart.ToString("yyMMdd-HHmmss"));
        for (int ch = 0; ch < Scope.GetNChannel(); ch++)
        {
            DataSetting setting = PlotSet.ChVars[ch];
            // A channel without settings is skipped, but the Ch attribute on later channels lets
            // the loader notice the shifted positions.
            if (setting == null)
            {
                LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING, string.Format("Unable to find settings for channel {0}; check settings", ch + 1));
                continue;
            }
            w.WriteStartElement("ChannelData");
            w.WriteAttributeString("Ch", string.Format("{0}", ch));
            for (int sa = 0; sa < Scope.GetNSamples(); sa++)
            {
                // The raw value is printed with the flag that the loader's ParseValue call also
                // passes, so the text round-trips.
                w.WriteElementString("sample", setting.PrintValue(SampleRaw[ch, sa], true));
            }
            w.WriteEndElement();
        }
        w.WriteEndElement();
    }

    public void LoadSettings(PlotSettings ps)
    {
        LoadingXml = true;
        // The passed object replaces PlotSet by reference, so later changes here also show in the
        // caller's object.
        PlotSet = ps;
        SetDataToScope(true);
        // Fresh, empty arrays in the new shape; the write position and wrap flag are left as they
        // were.
        SampleRaw = new object[PlotSet.ChNumber, PlotSet.NSamples];
        SampleData = new double[PlotSet.ChNumber, PlotSet.NSamples];
        var mode = Scope.GetCursorMode();
        switch (mode)
        {
            case TracingScope.CursorMode.Single:
                CursDouble1Button.Checked = false;
                CursDouble2Button.Checked = false;
                CursSingleButton.Checked = true;
                break;
            case TracingScope.CursorMode.Two_Sel1:
                CursSingleButton.Checked = false;
                CursDouble2Button.Checked = false;
                CursDouble1Button.Checked = true;
                break;
            case TracingScope.CursorMode.Two_Sel2:
                CursSingleButton.Checked = false;
                CursDouble1Button.Checked = false;
                CursDouble2Button.Checked = true;
                break;
        }
        UpdateGui();

        LoadingXml = false;
    }

    public void LoadData(PlotDataRaw pd)
    {
        // The buffer shape comes from pd.Data; the array itself becomes SampleRaw.
        byte nch = (byte)pd.Data.GetLength(0);
        uint nsa = (uint)pd.Data.GetLength(1);
        NextSample = pd.NextSample;
        RollWrap = pd.RollWrap;
        SampleRaw = pd.Data;
        SampleData = new double[nch, nsa];
        LastPlotStart = pd.Time;
        for (int ch = 0; ch < nch; ch++)
        {
            // Every channel in the data needs a variable in PlotSet to convert its values to
            // doubles.
            DataSetting setting = PlotSet.ChVars[ch];

            for (uint samp = 0; samp < nsa; samp++)
            {
                object val = SampleRaw[ch, samp];
                SampleData[ch, samp] = setting.ConvertToDouble(val);
            }
        }

        // The scope gets the current timing, then the Y ranges, zoom window, cursors and mode from
        // the data; the final push applies the saved write position and wrap state.
        Scope.SetTSample(PlotSet.TSampleBase, PlotSet.Decimation);
        Scope.RecomputeLayout(true);
        for (int ch = 0; ch < PlotSet.ChNumber; ch++)
        {
            Scope.SetYRange(ch, PlotSet.ChMin[ch], PlotSet.ChMax[ch]);
        }
        Scope.SetHZoom(pd.FirstDisplaySample, pd.LastDisplaySample);
        Scope.SetCursor1Sample(pd.C1Sample);
        Scope.SetCursor2Sample(pd.C2Sample);
        Scope.SetCursorMode(pd.CMode);
        Scope.RecomputeLayout(false);
        PushDataToScope();
    }
}
