using System.Windows.Forms;

/// <summary>
/// The workspace's save options: trace and plot samples in the workspace, PNG/CSV/M exports beside
/// it, automatic saves when a trace is done or the plot stops, the CSV log factor and the user level
/// that may see the workspace.
/// </summary>
public class DataViewerSaveDataItems : Form {
    readonly DataViewerSaveOpt Opt;
    readonly CheckBox TraceDataCB, PngCB, CsvCB, MCB, TraceDoneCB, PlotStopCB;
    readonly NumericUpDown LogFactorNUD;
    readonly ComboBox MinUlCB;

    public DataViewerSaveDataItems(AppSettings set, Target.Network net, string[] ul_names, DataViewerSaveOpt opt, bool can_edit, string file_name) {
        Opt = opt.Clone();
        var l = new DialogLayout(this, "Workspace options - " + System.IO.Path.GetFileName(file_name));
        TraceDataCB = l.Add("Save trace/plot samples", new CheckBox { Checked = opt.SaveTraceData });
        PngCB = l.Add("Save PNG images", new CheckBox { Checked = opt.SavePng });
        CsvCB = l.Add("Save CSV files", new CheckBox { Checked = opt.SaveCsv });
        MCB = l.Add("Save M files", new CheckBox { Checked = opt.SaveM });
        TraceDoneCB = l.Add("Save when a trace is done", new CheckBox { Checked = opt.SaveOnTraceDone });
        PlotStopCB = l.Add("Save when the plot stops", new CheckBox { Checked = opt.SaveOnPlotStop });
        LogFactorNUD = l.Add("CSV log every N polls", DialogLayout.Number(1, 100000, opt.LogFactor));
        MinUlCB = l.Add("Minimum user level", DialogLayout.Combo(ul_names));
        MinUlCB.SelectedIndex = opt.MinUserLevel < ul_names.Length ? opt.MinUserLevel : -1;
        MinUlCB.Enabled = can_edit;
    }

    public DataViewerSaveOpt GetOptions() {
        Opt.SaveTraceData = TraceDataCB.Checked;
        Opt.SavePng = PngCB.Checked;
        Opt.SaveCsv = CsvCB.Checked;
        Opt.SaveM = MCB.Checked;
        Opt.SaveOnTraceDone = TraceDoneCB.Checked;
        Opt.SaveOnPlotStop = PlotStopCB.Checked;
        Opt.LogFactor = (uint)LogFactorNUD.Value;
        if (MinUlCB.SelectedIndex >= 0) Opt.MinUserLevel = (byte)MinUlCB.SelectedIndex;
        return Opt;
    }
}
