/*
 * Shows a grid of variables read from target memory, polls their values on a timer, and hosts one
 * trace tab per target plus optional plot and logger tabs. Each grid row's Tag holds a
 * DataSetting, and the same object sits in Data[TargetN], which the traces, plot and loggers
 * share. On each poll, WatchUpdate first compacts the enabled rows into the data_* arrays on the
 * calling thread. It then reads, converts and optionally appends a CSV log line on a worker task,
 * and hands control back to the UI thread to write the cells, refit the splitter and feed the
 * plot. Workspaces round-trip through XML (SaveWorkspaceToXml / LoadWorkspaceFromXml) with
 * optional PNG, CSV and .m side files, and RefreshByUl gates editing and visibility by the user
 * level of target 0.
 */
using Com = Norlania.Com;
using Norlania;
using Norlania.Com;
using Symbol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

public partial class DataViewer2 : Viewer2, IDataViewer {
    // Defined at DataViewer level

    // if user data table
    private List<DataSetting>[] Data;                   // Table index <-> WatchVarSettings

    // Widgetq
    private DataViewerTrace2[] Traces;                    // One per Target
    /// <summary>
    /// Null when WorkingEnLogger is off, which is why every access checks that setting first; when
    /// enabled, one logger is built per target because TargetN is -1.
    /// </summary>
    private DataViewerLogger[] Loggers;                 // One per target, if optioned
    /// <summary>
    /// Stays null unless WorkingEnPlot is set; every use in this class tests for null or checks
    /// WorkingEnPlot first.
    /// </summary>
    private DataViewerPlot Plot;                        // If optioned

    // operative variables
    private bool CanEdit;                               // Set if user can edit window widgets
    /// <summary>
    /// Recomputed by RefreshByUl: a user level below SaveOpt.MinUserLevel hides MainContainer and
    /// the Data, Save and Options buttons, and shows the key logo and lock labels instead.
    /// </summary>
    private bool Locked;                                // Set if user level is too low to see this window
    /// <summary>
    /// Set on the calling thread by WatchUpdate and cleared at the end of its worker task, so a
    /// timer tick that arrives while a slow read is still running is skipped and logged instead of
    /// starting a second read. SuspendCom and ResumeCom also clear it.
    /// </summary>
    private bool UpdateInProgress;                      // When set, a MDI Window Update is in progress, still busy
    private DateTime UpdateStart;                       // When "UpdateInProgress" is set: Window update start time tspan
    /// <summary>
    /// Compact list of the variables polled this cycle, indexed [target, slot]. Slots
    /// 0..data_vars_count[t]-1 are valid. Each target has WorkingWatchNMax slots, and InsertVar
    /// limits the grid to that many rows in total, so one target can never need more.
    /// </summary>
    private DataSetting[,] data_vars;                   // Reading/Plotting data: starting var (one per target)
    /// <summary>
    /// Valid slot count per target; it shares its slot index with data_vars, data_fields, data_row,
    /// data_raw_values and data_values.
    /// </summary>
    private int[] data_vars_count;                      // Reading/Plotting data: number of data_vars/data_field/data_row (one per target)
    /// <summary>
    /// Kept as one Field[] per target because MemoryRead takes the whole array plus a start index
    /// and count, with slot i matching data_vars[t, i].
    /// </summary>
    private Field[][] data_fields;                      // Reading/Plotting data: only fields (one per target)
    /// <summary>
    /// Grid row of each slot at the time VarListRebuild ran; VarListUpdateRows uses it to write
    /// each value back into its row.
    /// </summary>
    private int[,] data_row;                           // Reading/Plotting data: grid row number (one per target)
    /// <summary>
    /// MemoryRead fills this per target. When offline, VarListReadFromTarget stores zeros of the
    /// field's width instead (byte, ushort, uint or ulong).
    /// </summary>
    private object[][] data_raw_values;                 // Per var, untyped raw values read from target, one per target
    /// <summary>
    /// Values after VarListConvertData: float and double values are rebuilt from their raw unsigned
    /// form, signed display modes are reinterpreted, and all others are copied as read.
    /// </summary>
    private object[,] data_values;                      // Per var, typed (cooked) values real string representationm one per target
    /// <summary>
    /// VarListConvertData skips a target whose read failed, so its data_values keep the previous
    /// cycle's numbers and the grid shows the last good values.
    /// </summary>
    private bool[] data_read_success;                   // Per target, set if com read before was successful
    /// <summary>
    /// Never assigned in this class, so every `TargetN == -1 || t == TargetN` test is true for all
    /// targets and each target gets its own trace and logger.
    /// </summary>
    private int TargetN = -1;                           // The viewer shows every target
    /// <summary>
    /// Used as the Save target, for the tree-node caption in SetDirty, as the default log file name
    /// and as the base name for AutoSaveWorkspace.
    /// </summary>
    public string FullFileName;                      // Current file name
    /// <summary>
    /// Changed only through SetDirty, so the tree node's colour and caption always follow it.
    /// </summary>
    private bool Dirty;                                 // true when data viewer is dirty and requires to be saved
    private bool Detached;                              // true when data viewer is detached
    /// <summary>
    /// Replaced wholesale by the options dialog, by LoadWorkspaceFromXml or by CreateFromModel. It
    /// supplies LogFactor, MinUserLevel and the PNG/CSV/M/trace-data save flags.
    /// </summary>
    private DataViewerSaveOpt SaveOpt;                  // options to be applied when saving/closing

    /// <summary>
    /// Requests a splitter refit after the next poll's UI step. That step runs after the value
    /// cells have new text, and the desired width depends on that text.
    /// </summary>
    private bool adjustSplitterPending = false;

    // logging
    private string logFileName;
    /// <summary>
    /// Non-null exactly while a CSV log is open. The worker task of WatchUpdate writes to it, and
    /// StartLogging / StopLogging open and close it.
    /// </summary>
    private System.IO.TextWriter logFileWriter;
    /// <summary>
    /// Decimation counter against SaveOpt.LogFactor. With LogFactor 3, StartLogging sets it to 3,
    /// so the first poll writes a line and resets it to 1; the next two polls raise it to 2 and 3,
    /// and the fourth poll writes again. The result is one line every 3 polls.
    /// </summary>
    private uint logCounter;                            // Counter used for log a line each log_factor
    /// <summary>
    /// Origin of the "Sec" column that RebuildLogVarListValues writes.
    /// </summary>
    private DateTime logStartTime;
    /// <summary>
    /// When set, the next logged line is preceded by a header of variable names. StartLogging sets
    /// it, and so does toggling an update checkbox while logging, because that changes which
    /// columns follow.
    /// </summary>
    private bool logWriteVars;

    /// <summary>
    /// Static, so it serialises the MemoryRead calls of every DataViewer2 instance, not just this
    /// one, on top of the locking inside Com3Obj.ExecLockedEx.
    /// </summary>
    private static object var_read_lock_obj = new object();

    /// <summary>
    /// TargetN stays -1: the viewer shows every target and creates the widgets of each one.
    /// </summary>
    public DataViewer2(MainForm2 root) : base(root) {
        // Must run first, since every statement below uses designer-created controls.
        InitializeComponent();
        this.Dock = DockStyle.Fill;
        DataTable.ShowEditingIcon = false;
        // A setting decides the initial visibility; SetDetachButtonVisibility can change it later.
        DetachButton.Visible = AppSet.WorkingDetachWks;

        // One list per target, all created empty, so indexing Data[vs.TargetN] never meets a null
        // list.
        Data = new List<DataSetting>[Net.Targets.Length];
        for (int i = 0; i < Data.Length; i++) {
            Data[i] = new List<DataSetting>();
        }

        // Reading/Plotting arrays
        int n_max = AppSet.WorkingWatchNMax;
        // Every poll array holds WorkingWatchNMax entries per target and is reused on every cycle
        // rather than reallocated.
        data_vars = new DataSetting[Net.Targets.Length, n_max];
        data_vars_count = new int[Net.Targets.Length];
        data_fields = new Field[Net.Targets.Length][];
        data_read_success = new bool[Net.Targets.Length];
        for (int t = 0; t < Net.Targets.Length; t++) {
            data_fields[t] = new Field[n_max];
        }
        data_row = new int[Net.Targets.Length, n_max];
        data_raw_values = new object[Net.Targets.Length][];
        for (int t = 0; t < Net.Targets.Length; t++) {
            data_raw_values[t] = new object[n_max];
        }
        data_values = new object[Net.Targets.Length, n_max];

        // The timer only gets its interval here; ResumeCom enables it when the viewer becomes
        // visible.
        WatchUpdateTimer.Interval = AppSet.WorkingWatchPollTime;
        // Default grid font; a workspace font from XML or the model replaces it.
        DataTable.Font = new Font("Consolas", SystemFonts.StatusFont.Size, FontStyle.Bold);

        // Traces, one tab per target
        TraceTabControl.TabPages.Clear();
        // Trace tabs are added first, in target order, so tab index t shows Traces[t].
        // SaveWorkspace relies on this when it selects tabs before rendering PNGs.
        Traces = new DataViewerTrace2[Net.Targets.Length];
        for (int t = 0; t < Net.Targets.Length; t++) {
            if (TargetN == -1 || t == TargetN) {
                TabPage tp = new TabPage();
                TraceTabControl.TabPages.Add(tp);
                // Every trace receives the shared Data array, so later variable additions and
                // edits are visible to it.
                Traces[t] = new DataViewerTrace2(AppSet, Net, t, Data);
                Traces[t].DataViewer = this;
                tp.Controls.Add(Traces[t]);
            }
        }

        // Plot
        if (AppSet.WorkingEnPlot) {
            // Added right after the trace tabs, so its tab index equals Traces.Length;
            // SaveWorkspace selects that index to bring the plot on screen.
            TabPage tp = new TabPage("Variable plotting");
            TraceTabControl.TabPages.Add(tp);
            Plot = new DataViewerPlot(AppSet, Net, Data);
            Plot.DataViewer = this;
            tp.Controls.Add(Plot);
        }

        // Loggers, one tab per target
        if (AppSet.WorkingEnLogger) {
            Loggers = new DataViewerLogger[Net.Targets.Length];
            for (int t = 0; t < Net.Targets.Length; t++) {
                if (TargetN == -1 || t == TargetN) {
                    TabPage tp = new TabPage();
                    TraceTabControl.TabPages.Add(tp);
                    // Loggers also share Data; their tabs follow the plot tab, or the trace tabs
                    // when plotting is off.
                    Loggers[t] = new DataViewerLogger(AppSet, Net, t, Data);
                    Loggers[t].DataViewer = this;
                    tp.Controls.Add(Loggers[t]);
                    Loggers[t].UpdateGui();
                }
            }
        }

        // With no log open, only the start button is offered.
        startLogItem.Visible = true;
        stopLogItem.Visible = false;

        // Without realtime tracing the trace/log panel is collapsed
        if (!AppSet.WorkingUseRtTracing) {
            // Collapsing Panel2 also makes AdjustSplitterWithVarTable return early. The Hide Table
            // item is hidden because the table would be the only panel left.
            MainContainer.Panel2Collapsed = true;
            HideVarButton.Checked = false;
            HideVarButton.Visible = false;
        }

        SearchTB.Font = SystemFonts.MenuFont;
        // The search row starts hidden; the Search menu item's check state brings it back.
        DisplaySearch(false);

        int bodies_num = 1;
        if (TargetN < 0) bodies_num = Net.Targets.Length;
        // bodies_num is the target count here because TargetN is -1. LoadWorkspaceFromXml computes
        // it the same way when it rebuilds SaveOpt.
        SaveOpt = new DataViewerSaveOpt(bodies_num);
    }

    /// <summary>
    /// Adds a variable chosen in the dialog, with its update box checked (watch_active true). Dirty
    /// state and splitter only change when InsertVar accepts it, that is, when no duplicate exists
    /// and the row limit allows it.
    /// </summary>
    private void AddButton_Click(object sender, EventArgs e) {
        if (!CanEdit) return;

        // TargetN is -1, so the dialog is not tied to one target; the chosen target arrives in the
        // DataSetting.
        DataSettingDialog vsd = new DataSettingDialog(AppSet, Net, TargetN);
        if (vsd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
            DataSetting vs = new DataSetting();
            vsd.GetSettings(vs);

            if (InsertVar(vs, true, true)) {
                SetDirty(true);
                AdjustSplitterWithVarTable();
            }
        }
    }

    /// <summary>
    /// Edits the selected row's DataSetting in place once the dialog's result passes the duplicate
    /// checks, then forces a poll so the new name and display settings appear at once.
    /// </summary>
    private void EditButton_Click(object sender, EventArgs e) {
        if (!CanEdit) return;

        if (DataTable.SelectedRows.Count < 1) return;

        DataGridViewRow row = DataTable.SelectedRows[0];
        DataSetting vs = (DataSetting)row.Tag;
        // Traces, loggers and the plot find their channels by Field.GetName(), so a variable in
        // use must keep its symbol; the dialog receives this as a flag.
        bool file_name_editable = true;

        // Some constraints
        if (VarUsedInTraces(vs) || VarUsedInLogger(vs) || VarUsedInPlot(vs))
            file_name_editable = false;

        // All OK, show dialog
        DataSettingDialog vsd = new DataSettingDialog(AppSet, Net, vs, file_name_editable);
        if (vsd.ShowDialog() == DialogResult.OK) {
            // The dialog result goes into a scratch object first, so the duplicate check can run
            // before vs itself is touched.
            DataSetting vs2 = new DataSetting();
            vsd.GetSettings(vs2);

            // Check if there's already a variable with that symbol or name
            for (int i = 0; i < Data[vs.TargetN].Count; i++) {
                // Reference comparison skips the variable being edited; only the other variables
                // of the same target are checked.
                if (Data[vs.TargetN][i] == vs)
                    continue; // It's myself

                // A symbol already used by another variable of this target aborts the edit, and vs
                // stays unchanged.
                if (vs2.Field.GetName() == Data[vs.TargetN][i].Field.GetName()) {
                    MessageBox.Show("Another variable exists for symbol '" + vs2.Field.GetName() + "'. \r\n" +
                        "Symbol change IGNORED", "Duplicate variable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    LOG.Warning("Dataview " + FullFileName + ": warning, duplicate field '" + vs2.Field.GetName() + "' - edit stop");
                    return;
                }

                // Same rule for display names, compared without the target prefix.
                if (vs2.VarName(false) == Data[vs.TargetN][i].VarName(false)) {
                    MessageBox.Show("Another variable has name '" + vs2.VarName(false) + "'. \r\n" +
                        "Name change IGNORED", "Duplicate variable name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    LOG.Warning("Dataview " + FullFileName + ": warning, duplicate variable name '" + vs.VarName(false) + "' - edit stop");
                    return;
                }
            }

            // Ok, can change setting
            if (vsd.GetSettings(vs))
                SetDirty(true);

            // The name cell is rewritten from the updated setting; the target prefix is added only
            // when there is more than one target.
            row.Cells[0].Value = vs.VarName(TargetN < 0 && Net.Targets.Length > 1);

            // Rebuild arrays with variable order
            adjustSplitterPending = true;
            // Calling the tick directly rebuilds the poll arrays and re-renders the values with
            // the new settings; adjustSplitterPending then refits the width in the UI step.
            WatchUpdateTimer_Tick(null, null);
        }
    }

    /// <summary>
    /// Raised when the user deletes a row with the keyboard, which RefreshByUl allows only for
    /// editable, unlocked viewers. Cancelling keeps the grid row when DeleteRow refuses.
    /// </summary>
    private void VarTable_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e) {
        if (!DeleteRow(e.Row)) {
            e.Cancel = true;
        } else {
            AdjustSplitterWithVarTable();
        }
    }

    /// <summary>
    /// Menu delete: DeleteRow only updates Data, so the grid row is removed here, and only when
    /// DeleteRow agrees.
    /// </summary>
    private void DeleteButt_Click(object sender, EventArgs e) {
        if (DataTable.RowCount == 0) return;
        DataGridViewRow row = DataTable.SelectedRows[0];
        if (DeleteRow(row))
            DataTable.Rows.Remove(row);
    }

    /// <summary>
    /// Refuses when editing is off or when a trace, logger or plot still uses the variable, logging
    /// why. Otherwise it removes the variable from its target's list, marks the viewer dirty and
    /// leaves the grid row to the caller.
    /// </summary>
    private bool DeleteRow(DataGridViewRow row) {
        if (!CanEdit) return false;

        DataSetting vs = ((DataSetting)row.Tag);

        // Some constraints
        if (VarUsedInTraces(vs)) {
            LOG.Warning("Can't delete '" + vs.VarName(true) + "', is used in trace");
            return false;
        }
        if (VarUsedInLogger(vs)) {
            LOG.Warning("Can't delete '" + vs.VarName(true) + "', is used in logger");
            return false;
        }
        if (VarUsedInPlot(vs)) {
            LOG.Warning("Can't delete '" + vs.VarName(true) + "', is used in plot");
            return false;
        }

        // Remove the reference
        Data[vs.TargetN].Remove(vs);
        SetDirty(true);
        return true;
    }

    // Returns true if the variable is already in a trace
    private bool VarUsedInTraces(DataSetting vs) {
        // Entries of Traces can be null, hence the skip. The test compares only field names, so a
        // channel on any target with the same symbol name counts as a use.
        for (int i = 0; i < Traces.Length; i++) {
            if (Traces[i] == null) continue;
            TracingSettings ts = Traces[i].TraceSets;
            for (int j = 0; j < ts.ChVars.Length; j++) {
                if (ts.ChVars[j] != null && ts.ChVars[j].Field.GetName() == vs.Field.GetName())
                    return true;
            }
        }
        return false;
    }

    // Returns true if the variable is already in a logger
    private bool VarUsedInLogger(DataSetting vs) {
        // Loggers is null when logging is disabled, so the loop must not run in that case.
        if (!AppSet.WorkingEnLogger) return false;

        for (int i = 0; i < Loggers.Length; i++) {
            if (Loggers[i] == null) continue;
            LoggerSettings ls = Loggers[i].LoggerSet;
            for (int j = 0; j < ls.ChVars.Length; j++) {
                if (ls.ChVars[j] != null && ls.ChVars[j].Field.GetName() == vs.Field.GetName())
                    return true;
            }
        }
        return false;
    }

    // Returns true if the variable is already in plot
    private bool VarUsedInPlot(DataSetting vs) {
        // Without a plot nothing can reference the variable.
        if (Plot == null) return false;

        PlotSettings ls = Plot.PlotSet;
        for (int j = 0; j < ls.ChVars.Length; j++) {
            if (ls.ChVars[j] != null && ls.ChVars[j].Field.GetName() == vs.Field.GetName())
                return true;
        }

        return false;
    }

    private void DataTable_MouseDoubleClick(object sender, MouseEventArgs e) {
        // HitTest gives RowIndex -1 for the header and for the empty area below the last row.
        DataGridView.HitTestInfo hti = DataTable.HitTest(e.X, e.Y);

        if (e.Button == MouseButtons.Left) {
            // Double-clicking outside any row opens the Add dialog.
            if (hti.RowIndex < 0) {
                AddButton_Click(null, null);
            } else {
                // On the Name column it edits, but only when editing is allowed; on the Value
                // column it writes a value to the target.
                if (hti.ColumnIndex == ColName.Index && CanEdit) {
                    LOG.Info("Edit row " + hti.RowIndex);
                    EditButton_Click(null, null);
                }
                if (hti.ColumnIndex == ColValue.Index) {
                    WriteTableValue(hti.RowIndex);
                }
            }
        }
    }

    /// <summary>
    /// Asks for a new value, turns it into the unsigned form the target memory uses and writes it
    /// through Com3Obj. Read-only variables and negative row numbers return without a prompt.
    /// </summary>
    private void WriteTableValue(int row_number) {
        if (row_number < 0)
            return;

        DataSetting vs = (DataSetting)DataTable.Rows[row_number].Tag;

        if (vs.Readonly)
            return;

        // The input box starts with the value currently shown in the cell.
        StringInputForm iff = new StringInputForm("Write value to '" + vs.VarName(Net.Targets.Length > 1) + "'", (string)DataTable.Rows[row_number].Cells[ColValue.Index].Value);
        if (iff.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
            object datain;

            try {
                // Any exception from ParseValue ends the write with an error box.
                datain = vs.ParseValue(iff.GetValueString(), true);
            } catch {
                MessageBox.Show("Error while writing to '" + vs.Field.GetName() + "'\r\n" +
                    "Unable to parse '" + iff.GetValueString() + "'\r\n\r\n" +
                    "Please check value", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Mirrors the read path in VarListConvertData: float and double values pass through
            // Binutils' FloatToU32 / DoubleToU64, and signed display modes go through the U*FromS*
            // helpers of the field's width.
            try {
                var ctype = vs.Field.GetCType();
                if (ctype == CTYPE.FT_FLOAT) {
                    datain = Binutils.FloatToU32((float)datain);
                } else if (ctype == CTYPE.FT_DOUBLE) {
                    datain = Binutils.DoubleToU64((double)datain);
                } else if (vs.DisplayModeSigned) {
                    // Field sizes other than 1, 2, 4 or 8 keep the parsed value as it is.
                    // Convert.ToSByte and the like throw OverflowException when the value does not
                    // fit, for example 200 for a 1-byte signed field, and the catch reports that.
                    switch (vs.Field.GetByteSize()) {
                        case 1:
                            datain = Binutils.U8FromS8(Convert.ToSByte(datain));
                            break;
                        case 2:
                            datain = Binutils.U16FromS16(Convert.ToInt16(datain));
                            break;
                        case 4:
                            datain = Binutils.U32FromS32(Convert.ToInt32(datain));
                            break;
                        case 8:
                            datain = Binutils.U64FromS64(Convert.ToInt64(datain));
                            break;
                    }
                }
            } catch {
                MessageBox.Show($"Error in converting type '{datain.GetType()}' to '{vs.Field.GetCType()}'\r\n" +
                            "Please check value", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // An unconnected target only logs the attempt; nothing is sent.
            var res = Com.ReplyResult.OK;
            if (!Net.Targets[vs.TargetN].Connected) {
                LOG.Info($"Write of '{iff.GetValueString()}' to '{vs.VarName(TargetN < 0)}': OFFLINE");
                return;
            }
            // MemoryWrite runs inside Com3Obj's locked execution, with ERROR_CHANNEL given as the
            // fallback result.
            res = Com3Obj.ExecLockedEx(com => Net.Targets[vs.TargetN].MemoryWrite(com, vs.Field, datain), () => Com.ReplyResult.ERROR_CHANNEL);
            // Any result other than zero is logged as a failed write.
            if (res != 0) {
                LOG.Error($"Unable to write '{iff.GetValueString()}' in '{vs.VarName(TargetN < 0)}' ({res})");
                return;
            }

            LOG.Info($"Written '{iff.GetValueString()}' to '{vs.VarName(TargetN < 0)}' correctly");
        }
    }

    /// <summary>
    /// Handles the update-checkbox column only. EndEdit commits the checkbox so its Value already
    /// holds the new state when read below, and DoEvents lets the grid finish processing the click.
    /// </summary>
    private void VarTable_CellContentClick(object sender, DataGridViewCellEventArgs e) {
        // User operations on "enable" column
        if (e.ColumnIndex == ColUpdate.Index) {
            DataTable.EndEdit();
            System.Windows.Forms.Application.DoEvents();
            // Changing which variables are polled changes the CSV columns, so a new header line is
            // requested.
            if (logFileWriter != null)
                logWriteVars = true;

            // The header toggles every row: one unchecked box turns all on, otherwise all go off.
            // For example, [on, off, on] becomes all on, and all on becomes all off.
            if (e.RowIndex < 0) {
                // Header pressed, switch all
                // If there's at least one unchecked box, select all. Only one checked reset all
                bool turn_on = false;
                for (int i = 0; i < DataTable.Rows.Count; i++) {
                    if (!(bool)DataTable.Rows[i].Cells[ColUpdate.Index].Value) {
                        turn_on = true;
                        break;
                    }
                }
                for (int i = 0; i < DataTable.Rows.Count; i++) {
                    DataTable.Rows[i].Cells[ColUpdate.Index].Value = turn_on;
                    SetRowValueEn(DataTable.Rows[i]);
                }

                System.Windows.Forms.Application.DoEvents();

                // Rebuild arrays with variable update
                if (turn_on) {
                    adjustSplitterPending = true;
                    WatchUpdateTimer_Tick(null, null);
                }
            } else {
                // Single row box
                bool enabled = (bool)DataTable.Rows[e.RowIndex].Cells[ColUpdate.Index].Value;
                SetRowValueEn(DataTable.Rows[e.RowIndex]);

                bool log = logFileWriter != null;
                // Polls at once when the row was switched on, or when logging is active so the log
                // catches the change.
                if (enabled || log)
                    WatchUpdateTimer_Tick(null, null);
            }
        }
    }

    private void VariableSplitButton_ButtonClick(object sender, EventArgs e) {
        // The main part of the split button just opens its own drop-down.
        DataSplitButton.ShowDropDown();
    }

    private void SaveWksButton_Click(object sender, EventArgs e) {
        try {
            // Exceptions from SaveWorkspace become a message box instead of propagating.
            SaveWorkspace(FullFileName);
        } catch (Exception ex) {
            MessageBox.Show("Unable to save workspace " + FullFileName + "\r\n" + ex.Message, "Save problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Save As refuses to overwrite a different existing workspace and reopens the dialog. Choosing
    /// the current file behaves like a plain save. A new name is saved and then opened by the
    /// parent list viewer, while this viewer keeps its FullFileName.
    /// </summary>
    private void SaveWksAsButton_Click(object sender, EventArgs e) {
        var sfd = new SaveFileDialog();
        sfd.Title = "Save workspace ...";
        sfd.Filter = "BSIv3 workspace (*.bw3)|*.bw3|Tutti i file (*.*)|*.*";
        sfd.InitialDirectory = Path.GetDirectoryName(FullFileName);
        sfd.FileName = Path.GetFileName(FullFileName);

        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
            string fname = sfd.FileName;

            // The chosen path is made absolute before the comparison with FullFileName.
            if (File.Exists(fname) && Path.GetFullPath(fname) != FullFileName) {
                MessageBox.Show("Unable to overwrite existing workspace\r\nPlease choose a different name or try modifing existing workspace", "Saving error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Each refusal opens the dialog again, until the user cancels or picks an
                // acceptable name.
                SaveWksAsButton_Click(null, null);
            } else if (Path.GetFullPath(fname) == FullFileName) {
                SaveWksButton_Click(null, null);
            } else {
                // The parent tree node's Tag holds the list viewer that owns this workspace.
                DataListViewer2 dlw = (DataListViewer2)ViewerNode.Parent.Tag;
                try {
                    SaveWorkspace(fname);
                    dlw.OpenWks(fname);
                } catch (Exception ex) {
                    MessageBox.Show("Unable to save workspace " + fname + "\r\n" + ex.Message, "Save problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }

    private void SaveButton_ButtonClick(object sender, EventArgs e) {
        SaveButton.ShowDropDown();
    }

    private void OptionsMenuItem_Click(object sender, EventArgs e) {
        // The dialog receives the project's user-level names, the current options and the edit
        // permission.
        DataViewerSaveDataItems dv = new DataViewerSaveDataItems(AppSet, Net, Root.GetUlNames(), SaveOpt, CanEdit, FullFileName);
        if (dv.ShowDialog() == DialogResult.OK) {
            var new_opt = dv.GetOptions();
            // Dirty only when the options really differ; SaveOpt is replaced in either case.
            if (!new_opt.Equals(SaveOpt))
                SetDirty(true);
            SaveOpt = new_opt;
        }
    }

    private void HideVarsCB_CheckedChanged(object sender, EventArgs e) {
        bool hide = HideVarButton.Checked;

        // Hiding collapses the table panel and disables the table commands; the red item text
        // signals that the table is hidden.
        MainContainer.Panel1Collapsed = hide;
        AddButton.Enabled = !hide;
        EditButton.Enabled = !hide;
        DelButton.Enabled = !hide;
        WriteButton.Enabled = !hide;
        MoveDownButton.Enabled = !hide;
        MoveUpButton.Enabled = !hide;

        if (hide)
            HideVarButton.ForeColor = Color.Red;
        else
            HideVarButton.ForeColor = SystemColors.ControlText;
    }

    private void WriteButton_Click(object sender, EventArgs e) {
        if (DataTable.SelectedRows.Count < 1) return;
        // Writes to the selected row; nothing happens when no row is selected.
        int index = DataTable.SelectedRows[0].Index;
        WriteTableValue(index);
    }

    /// <summary>
    /// Moves only the grid row; Data order is unchanged. SaveWorkspaceToXml stores the grid
    /// position in RowIdx, and the next VarListRebuild picks up the new row index.
    /// </summary>
    private void VarUpButton_Click(object sender, EventArgs e) {
        // Get index of current selection.
        if (DataTable.SelectedRows.Count < 1) return;
        DataGridViewRow row = DataTable.SelectedRows[0];
        int pos = row.Index;

        // Make sure we are not moving the top row up anymore.
        if (pos <= 0) return;

        // Remove current row and deselect.
        DataTable.Rows.Remove(row);
        // Selection is cleared before reinsertion so the moved row ends up as the only selected
        // one.
        DataTable.ClearSelection();

        // Add the row at one position up.
        pos--;
        // After the decrement pos is the slot above; for example, a row at index 3 is reinserted
        // at index 2.
        DataTable.Rows.Insert(pos, row);

        // Select current row  and set it as current cell.
        row.Selected = true;
        // Making a cell of the row current keeps keyboard focus on the moved row, so repeated
        // Ctrl+Up keeps moving it.
        DataTable.CurrentCell = row.Cells[0];
    }

    /// <summary>
    /// Mirror of VarUpButton_Click; the last row cannot move down.
    /// </summary>
    private void VarDownButton_Click(object sender, EventArgs e) {
        // Get index of current selection.
        if (DataTable.SelectedRows.Count < 1) return;
        DataGridViewRow row = DataTable.SelectedRows[0];
        int pos = row.Index;

        // Make sure we are not moving the bottom row down anymore.
        if (pos >= DataTable.Rows.Count - 1) return;

        // Remove current row and deselect.
        DataTable.Rows.Remove(row);
        DataTable.ClearSelection();

        // Add the row at one position down.
        pos++;
        // For example, a row at index 1 goes back in at index 2 once removed.
        DataTable.Rows.Insert(pos, row);

        // Select current row  and set it as current cell.
        row.Selected = true;
        DataTable.CurrentCell = row.Cells[0];
    }

    /// <summary>
    /// Ctrl+Up/Down reorder rows. Plain X, S, U, F, Y and C change the selected variable's display
    /// mode and repaint at once.
    /// </summary>
    private void VarTable_KeyDown(object sender, KeyEventArgs e) {
        // Ctrl + up  = move up
        if (e.Control && e.KeyCode == Keys.Up) {
            e.Handled = true;
            VarUpButton_Click(null, null);
        }

        // Ctrl + down  = move down
        if (e.Control && e.KeyCode == Keys.Down) {
            e.Handled = true;
            VarDownButton_Click(null, null);
        }

        // Letter key = show as...
        if (!e.Control && (e.KeyCode == Keys.X || e.KeyCode == Keys.S || e.KeyCode == Keys.U
            || e.KeyCode == Keys.F || e.KeyCode == Keys.Y || e.KeyCode == Keys.C)) {
            // The key is marked handled even when editing is not allowed, so the grid does not act
            // on it either.
            e.Handled = true;
            if (!CanEdit) return;
            if (DataTable.SelectedRows.Count < 1) return;
            DataSetting vs = (DataSetting)DataTable.SelectedRows[0].Tag;

            // X hexadecimal, S integral, U unsigned, F fraction, Y symbolic, C char; any other key
            // leaves the mode unchanged.
            if (e.KeyCode == Keys.X) vs.DisplayMode = DataSetting.ValueDisplayMode.Hexadecim;
            if (e.KeyCode == Keys.S) vs.DisplayMode = DataSetting.ValueDisplayMode.Integral;
            if (e.KeyCode == Keys.U) vs.DisplayMode = DataSetting.ValueDisplayMode.Unsigned;
            if (e.KeyCode == Keys.F) vs.DisplayMode = DataSetting.ValueDisplayMode.Fraction;
            if (e.KeyCode == Keys.Y) vs.DisplayMode = DataSetting.ValueDisplayMode.Symbolic;
            if (e.KeyCode == Keys.C) vs.DisplayMode = DataSetting.ValueDisplayMode.Char;
            // The mode change alters the value text, hence the splitter refit after the forced
            // poll.
            adjustSplitterPending = true;
            WatchUpdateTimer_Tick(null, null);
        }
    }

    /// <summary>
    /// Linear scan by reference; returns the grid index of the row whose Tag is vs, or -1 when no
    /// row holds it.
    /// </summary>
    private int FindRow(DataSetting vs) {
        for (int i = 0; i < DataTable.Rows.Count; i++) {
            if ((DataSetting)DataTable.Rows[i].Tag == vs) {
                return i;
            }
        }
        return -1;
    }

    private void changeFontToolStripMenuItem_Click(object sender, EventArgs e) {
        FontDialog fd = new FontDialog();
        // The dialog opens with the current font; a confirmed choice is stored in the workspace
        // XML and marks the viewer dirty.
        fd.Font = DataTable.Font;
        if (fd.ShowDialog() == DialogResult.OK) {
            DataTable.Font = fd.Font;
            SetDirty(true);
        }
    }

    // ------------
    // Detached
    // ------------

    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public bool IsDetached {
        // While true, DetachButton_Click does nothing and every finished poll also calls
        // UpdateViewer.
        get { return Detached; }
        set { Detached = value; }
    }

    /// <summary>
    /// Opens a detached window that is given this viewer; a second detach is ignored.
    /// </summary>
    private void DetachButton_Click(object sender, EventArgs e) {
        if (Detached) return;

        DetachedDataViewer2 dw = new DetachedDataViewer2(this);
        dw.Show();
    }

    // ------------
    // Search
    // ------------

    private void SearchButton_Click(object sender, EventArgs e) {
        // Unchecking the menu item runs SearchTS_CheckChanged, which hides the search row and
        // clears the highlighting.
        searchToolStripMenuItem.Checked = false;
    }

    private void SearchTB_TextChanged(object sender, EventArgs e) {
        // The highlight follows every keystroke.
        RefreshFilter(SearchTB.Text);
    }

    private void SearchTB_KeyDown(object sender, KeyEventArgs e) {
        // Escape closes the search the same way the clear button does.
        if (e.KeyCode == Keys.Escape) {
            e.Handled = true;
            searchToolStripMenuItem.Checked = false;
        }
    }

    private void SearchTS_CheckChanged(object sender, EventArgs e) {
        bool search = searchToolStripMenuItem.Checked;

        // Shows or hides the search row, then applies the current text or restores the default row
        // colours.
        DisplaySearch(search);

        if (search)
            RefreshFilter(SearchTB.Text);
        else
            RefreshFilter("");
    }

    private void SearchImage_MouseClick(object sender, MouseEventArgs e) {
        // The magnifier icon just moves focus to the text box.
        SearchTB.Focus();
    }

    // Both search and viewer enter/exit operation:
    // display rows matching the 'text' and hide all other
    private void RefreshFilter(string text) {
        // saving color names is necessarily, normal ones are changed by focus/selection
        Color colorN = DataTable.DefaultCellStyle.BackColor;
        // A match gets a yellow background (gold on alternate rows). A non-match keeps its normal
        // background with light-grey text (grey on alternate rows). An empty text restores the
        // saved default colours on every row.
        Color colorA = DataTable.AlternatingRowsDefaultCellStyle.BackColor;
        Color fColorN = DataTable.DefaultCellStyle.ForeColor;
        Color fColorA = DataTable.AlternatingRowsDefaultCellStyle.ForeColor;
        Color coloryellow = Color.Yellow;
        Color coloryellowAlt = Color.Gold;
        Color colorwhite = Color.LightGray;
        Color colorwhiteAlt = Color.Gray;

        for (int i = 0; i < DataTable.Rows.Count; i++) {
            // Parity follows the row index, the same alternation the grid uses, so each row takes
            // its matching colour pair.
            bool alt = (i % 2) != 0;
            // Matching looks only at the Name cell text that InsertVar and EditButton_Click write.
            string rname = (string)DataTable.Rows[i].Cells[0].Value;
            // Normal - Alt rows
            if (!string.IsNullOrEmpty(text)) {
                // String.Contains is an ordinal, case-sensitive test: "temp" matches "motor_temp"
                // but not "Temp".
                if (rname.Contains(text)) {
                    if (alt) {
                        DataTable.Rows[i].DefaultCellStyle.BackColor = coloryellowAlt;
                        DataTable.Rows[i].DefaultCellStyle.ForeColor = fColorA;
                    } else {
                        DataTable.Rows[i].DefaultCellStyle.BackColor = coloryellow;
                        DataTable.Rows[i].DefaultCellStyle.ForeColor = fColorN;
                    }
                } else {
                    if (alt) {
                        DataTable.Rows[i].DefaultCellStyle.BackColor = colorA;
                        DataTable.Rows[i].DefaultCellStyle.ForeColor = colorwhiteAlt;
                    } else {
                        DataTable.Rows[i].DefaultCellStyle.BackColor = colorN;
                        DataTable.Rows[i].DefaultCellStyle.ForeColor = colorwhite;
                    }
                }
            } else {
                if (alt) {
                    DataTable.Rows[i].DefaultCellStyle.ForeColor = fColorA;
                    DataTable.Rows[i].DefaultCellStyle.BackColor = colorA;
                } else {
                    DataTable.Rows[i].DefaultCellStyle.ForeColor = fColorN;
                    DataTable.Rows[i].DefaultCellStyle.BackColor = colorN;
                }
            }
        }
    }

    // Display or hide the search panel
    private void DisplaySearch(bool show) {
        SearchImage.Visible = show;
        SearchTB.Visible = show;
        SearchButton.Visible = show;

        // Focus goes to the text box when searching, otherwise back to the grid, so key shortcuts
        // keep working.
        if (show)
            SearchTB.Focus();
        else
            DataTable.Focus();
    }


    // -----------------
    // Update functions
    // -----------------
    public override void VisibilityChanged(bool visible) {
        // Polling and the loggers run only while the viewer is visible.
        if (visible) ResumeCom(); else SuspendCom();
    }

    public override void ComChanged(bool connected) {
        // Connection changes may be reported off the UI thread, so the refresh is marshalled
        // through InvokeIfReq.
        ControlUtils.InvokeIfReq(this, () => UpdateViewer());
    }

    private void SuspendCom() {
        // Stopping the timer and clearing UpdateInProgress means a poll interrupted by the suspend
        // cannot block later ticks after a resume.
        WatchUpdateTimer.Enabled = false;
        UpdateInProgress = false;

        if (AppSet.WorkingEnLogger) {
            foreach (var l in Loggers)
                if (l != null)
                    l.SuspendCom();
        }
    }

    private void ResumeCom() {
        // Permissions are refreshed before polling restarts, so a changed user level applies
        // immediately.
        RefreshByUl();

        UpdateInProgress = false;
        WatchUpdateTimer.Enabled = true;

        if (AppSet.WorkingEnLogger) {
            foreach (var l in Loggers)
                if (l != null)
                    l.ResumeCom();
        }
    }

    /// <summary>
    /// True when any target's trace reports a trace in progress.
    /// </summary>
    public bool TraceInProgress() {
        bool inp = false;
        for (int i = 0; i < Traces.Length; i++) {
            if (Traces[i] != null && Traces[i].TraceInProgress())
                inp = true;
        }
        return inp;
    }
    public uint GetDrawSampleCnt(int i) {
        // Indexes beyond the last target give 0 samples.
        if(i>=Traces.Length) return 0;
        return Traces[i].DrawSampleCnt;
    }
    /// <summary>
    /// Reapplies permissions and the grey/black value colours, refreshes each logger's GUI and
    /// syncs the log buttons with the writer state.
    /// </summary>
    public void UpdateViewer() {
        RefreshByUl();

        // Update row color (useful when detaching
        for (int i = 0; i < DataTable.Rows.Count; i++) {
            DataGridViewRow row = DataTable.Rows[i];
            SetRowValueEn(row);
        }

        // Update traces
        for (int i = 0; i < Traces.Length; i++) {
            // The loop runs over Traces.Length, but only loggers are refreshed, and only when they
            // exist.
            if (AppSet.WorkingEnLogger) {
                if (Loggers[i] != null) {
                    Loggers[i].UpdateGui();
                }
            }
        }

        // The start and stop buttons mirror whether a log file is open.
        startLogItem.Visible = logFileWriter == null;
        stopLogItem.Visible = logFileWriter != null;
    }

    private void WatchUpdateTimer_Tick(object sender, EventArgs e) {
        // Also called directly by UI actions that want an immediate poll.
        WatchUpdate();
    }

    // NOTE: no UI access from this function, since is not on the main thread
    public void WatchUpdate() {
        // A poll still running from an earlier tick causes a skip; the warning gives the
        // milliseconds since it started.
        if (UpdateInProgress) {
            LOG.Warning($"WatchUpdate skipped (dt={(int)((DateTime.Now - UpdateStart).TotalMilliseconds)}ms)");
            return;
        }
        UpdateInProgress = true;
        UpdateStart = DateTime.Now;

        // Runs before Task.Run, on the calling thread, so the worker task works only on the
        // prepared arrays.
        VarListRebuild();

        Task.Run(() => {
            try {
                LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, $"Polling start (thread={System.Threading.Thread.CurrentThread.ManagedThreadId})");
                // Read first, then convert; conversion skips targets whose read failed.
                VarListReadFromTarget();
                VarListConvertData();

                // Save on log
                if (logFileWriter != null) {
                    // Decimation: see logCounter. A line is written only when the counter has
                    // reached LogFactor.
                    if (logCounter < SaveOpt.LogFactor) {
                        logCounter++;
                    } else {
                        if (logWriteVars) {
                            // The header lists Date, Time and Sec, then the variables in the same
                            // order RebuildLogVarListValues uses.
                            string var_names = RebuildLogVarListName();
                            if (var_names.Length > 0) {
                                logFileWriter.WriteLine(var_names);
                                logWriteVars = false;
                            }
                        }
                        logFileWriter.WriteLine(RebuildLogVarListValues(UpdateStart));
                        LOG.Info("CSV logging in progress - " + logFileName);
                        // Flushed on every line, so the file is current even if the program stops
                        // abruptly.
                        logFileWriter.Flush();
                        logCounter = 1;
                    }
                }

                // Grid, splitter and plot updates go back through InvokeIfReq because they touch
                // controls.
                ControlUtils.InvokeIfReq(this, () => {
                    // UI thread
                    // Rebuild data
                    VarListUpdateRows();

                    //Update splitter if required
                    if (adjustSplitterPending) {
                        adjustSplitterPending = false;
                        AdjustSplitterWithVarTable();
                    }

                    // The plot gets the raw, unconverted values together with the slot layout of
                    // this cycle.
                    if (Plot != null)
                        Plot.PushData(UpdateStart, data_vars_count, data_vars, data_raw_values);

                    // A detached viewer refreshes its whole state on every poll.
                    if (IsDetached)
                        UpdateViewer();
                } );
            } catch (Exception exc) {
                // Any exception abandons this cycle only; execution continues below, so
                // UpdateInProgress is still cleared.
                LOG.Error($"Exception in WatchUpdate, aborting reading", exc);
            }

            LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, $"Polling completed (thread={System.Threading.Thread.CurrentThread.ManagedThreadId}, dt={(int)((DateTime.Now - UpdateStart).TotalMilliseconds)}ms)");
            // Cleared last, after the UI step has been requested, which re-enables the next tick.
            UpdateInProgress = false;
        } );
    }

    // Rebuild enabled variable arrays (var:fiedl, and grid raw)
    private void VarListRebuild() {
        // (re)Build index
        for (int t = 0; t < Net.Targets.Length; t++) {
            // Every target's slot list is rebuilt from scratch from the grid in display order.
            data_vars_count[t] = 0;

            for (int i = 0; i < DataTable.Rows.Count; i++) {
                DataGridViewRow row = DataTable.Rows[i];

                DataSetting vs = (DataSetting)row.Tag;

                // Not my target, skip
                if (vs.TargetN != t)
                    continue;

                // A row is polled when its update box is checked, or when a running plot uses it
                // even with the box off.
                bool update_table_en = (bool)row.Cells[ColUpdate.Index].Value;
                bool update_plot_en = Plot != null && VarUsedInPlot(vs) && Plot.Running();

                // Example: rows [A(t0, on), B(t1, on), C(t0, off, not plotted)] give target 0 one
                // slot (A, row 0) and target 1 one slot (B, row 1).
                if (update_table_en || update_plot_en) { // I'm enabled
                    data_vars[t, data_vars_count[t]] = vs;
                    data_fields[t][data_vars_count[t]] = vs.Field;
                    data_row[t, data_vars_count[t]] = i;
                    data_vars_count[t]++;
                }
            }
        }
    }

    /// <summary>
    /// Columns go target by target, then in slot order, matching RebuildLogVarListValues so names
    /// and values line up. Names carry the target prefix when there is more than one target.
    /// </summary>
    private string RebuildLogVarListName() {
        StringBuilder sb = new StringBuilder();

        sb.AppendFormat($"Date; Time; Sec; ");
        for (int t = 0; t < Net.Targets.Length; t++) {
            for (int i = 0; i < data_vars_count[t]; i++) {
                bool force_target = Net.Targets.Length > 1;
                string fname = data_vars[t, i].VarName(force_target);
                sb.AppendFormat(fname + "; ");
            }
        }

        return sb.ToString();
    }

    // If an error occurs, skip reading for that target
    private void VarListReadFromTarget() {
        // Each target is read in chunks. An error stops that target only and marks it failed; the
        // other targets are still read.
        for (int t = 0; t < Net.Targets.Length; t++) {
            bool reading_ok = true;

            if (data_vars_count[t] > 0) {
                // Read sigle variables in large arrays (ushort max)
                uint count;
                // The chunk size is decided inside the loop and i advances by it. With 25
                // variables and WorkingWatchPollN 10, the chunks start at 0, 10 and 20 with counts
                // 10, 10 and 5.
                for (uint i = 0; i < data_vars_count[t]; i += count) {
                    count = (uint)data_vars_count[t] - i;

                    // max number of items

                    if (count > AppSet.WorkingWatchPollN) {
                        // Caps the chunk at the configured number of items per read.
                        count = (ushort)AppSet.WorkingWatchPollN;
                    }

                    // The connection test is Com3Obj's, not the individual target's.
                    if (Com3Obj.IsConnected()) {
                        Com.ReplyResult err = Com.ReplyResult.OK;
                        // The static lock keeps reads from several viewers from running at the
                        // same time.
                        lock (var_read_lock_obj) {
                            err = Com3Obj.ExecLockedEx(com => Net.Targets[t].MemoryRead(com, data_fields[t], data_raw_values[t], i, count), () => Com.ReplyResult.ERROR_CHANNEL);
                        }
                        // The break skips the remaining chunks of this target and reading_ok
                        // records the failure.
                        if (err != Com.ReplyResult.OK) {
                            LOG.Error($"Watch update error ({err}); aborting");
                            reading_ok = false;
                            break;
                        }
                    } else {
                        // Offline, reset data
                        for (uint j = i; j < i + count; j++) {
                            // Offline, each value is zeroed with the field's own width, so the
                            // conversions below get the type they expect. Other sizes keep their
                            // old value.
                            switch (data_fields[t][j].GetByteSize()) {
                                case 1:
                                    data_raw_values[t][j] = (byte)0;
                                    break;
                                case 2:
                                    data_raw_values[t][j] = (ushort)0;
                                    break;
                                case 4:
                                    data_raw_values[t][j] = (uint)0;
                                    break;
                                case 8:
                                    data_raw_values[t][j] = (ulong)0;
                                    break;
                            }
                        }
                    }
                }
            }

            // An offline target still counts as successful, so its zeros are converted and shown.
            data_read_success[t] = reading_ok;
        }
    }

    // Only convert values in data_value, other arrays are ready yet
    private void VarListConvertData() {
        // Targets whose read failed keep last cycle's converted values.
        for (int t = 0; t < Net.Targets.Length; t++) {
            if (data_read_success[t] == false) {
                continue;
            }

            for (int i = 0; i < data_vars_count[t]; i++) {
                DataSetting vs = data_vars[t, i];
                // Float and double fields come back as 32- and 64-bit unsigned values and are
                // turned back into numbers with Binutils.
                if (vs.Field.GetCType() == CTYPE.FT_FLOAT) {
                    data_values[t, i] = Binutils.U32ToFloat(Convert.ToUInt32(data_raw_values[t][i]));
                } else if (vs.Field.GetCType() == CTYPE.FT_DOUBLE) {
                    data_values[t, i] = Binutils.U64ToDouble(Convert.ToUInt64(data_raw_values[t][i]));
                } else if (vs.DisplayModeSigned) {
                    switch (vs.Field.GetByteSize()) {
                        case 1:
                            data_values[t, i] = Binutils.S8FromU8(Convert.ToByte(data_raw_values[t][i]));
                            break;
                        case 2:
                            data_values[t, i] = Binutils.S16FromU16(Convert.ToUInt16(data_raw_values[t][i]));
                            break;
                        case 4:
                            data_values[t, i] = Binutils.S32FromU32(Convert.ToUInt32(data_raw_values[t][i]));
                            break;
                        case 8:
                            data_values[t, i] = Binutils.S64FromU64(Convert.ToUInt64(data_raw_values[t][i]));
                            break;
                    }
                } else {
                    // All other types are used as read.
                    data_values[t, i] = data_raw_values[t][i];
                }
            }
        }
    }

    private void VarListUpdateRows() {
        for (int t = 0; t < Net.Targets.Length; t++) {
            for (int i = 0; i < data_vars_count[t]; i++) {
                // data_row holds the grid position from VarListRebuild, so slot i lands on the row
                // it was built from.
                DataGridViewRow row = DataTable.Rows[data_row[t, i]];

                // Build text representation
                string displayvalue = ((DataSetting)row.Tag).PrintValue(data_values[t, i]);

                // Write it in the window
                row.Cells[1].Value = displayvalue;
            }
        }
        // Mono doesn't refit an AllCells column when its values change.
        DataTable.AutoResizeColumn(ColValue.Index, DataGridViewAutoSizeColumnMode.AllCells);
    }

    /// <summary>
    /// Builds one CSV line: date, time with milliseconds and seconds since logStartTime, then each
    /// polled value as formatted for display.
    /// </summary>
    private string RebuildLogVarListValues(DateTime sample_time) {
        StringBuilder sb = new StringBuilder();
        TimeSpan dt = sample_time - logStartTime;

        // Sec uses invariant culture with three decimals. For a log started at 10:00:00.000 and
        // sampled at 10:00:02.500 it reads "2.500". The date comes from ToShortDateString, which
        // formats with the current culture before AppendFormat sees it.
        sb.AppendFormat(CultureInfo.InvariantCulture,
            "{0}; {1}; {2:f3}; ", sample_time.ToShortDateString(), sample_time.ToString("HH:mm:ss.fff"), dt.TotalSeconds);

        for (int t = 0; t < Net.Targets.Length; t++) {
            for (int i = 0; i < data_vars_count[t]; i++) {
                string displayvalue = data_vars[t, i].PrintValue(data_values[t, i]);

                sb.Append(displayvalue + "; ");
            }
        }

        return sb.ToString();
    }

    private void SetRowValueEn(DataGridViewRow row) {
        // Black marks values that are being updated, grey marks values left as last seen.
        if ((bool)row.Cells[ColUpdate.Index].Value)
            row.Cells[ColValue.Index].Style.ForeColor = Color.Black; // ok
        else
            row.Cells[ColValue.Index].Style.ForeColor = Color.Gray; // not updated
    }

    // Inserts variable in row dialog
    // Use tag to retreive WatchVarSetting
    private bool InsertVar(DataSetting vs, bool watch_active, bool show_err_dialog) {
        // Check dups
        for (int i = 0; i < Data[vs.TargetN].Count; i++) {
            // Duplicate symbols are refused within the same target only; other targets may use the
            // same symbol.
            if (vs.Field.GetName() == Data[vs.TargetN][i].Field.GetName()) {
                if (show_err_dialog) {
                    MessageBox.Show("Another variable exists for symbol '" + vs.Field.GetName() + "'. \r\n" +
                        "Variable IGNORED", "Duplicate variable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                LOG.Warning("Dataview " + FullFileName + ": warning, duplicate field '" + vs.Field.GetName() + "'  - insert stop");
                return false;
            }

            // Display names must also be unique within the target, compared without the target
            // prefix.
            if (vs.VarName(false) == Data[vs.TargetN][i].VarName(false)) {
                if (show_err_dialog) {
                    MessageBox.Show("Another variable exists for name '" + vs.VarName(false) + "'. \r\n" +
                        "Variable IGNORED", "Duplicate variable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                LOG.Warning("Dataview " + FullFileName + ": warning, duplicate variable name '" + vs.VarName(false) + "' - insert stop");
                return false;
            }
        }

        // The limit counts grid rows of all targets together, which keeps every target within its
        // WorkingWatchNMax slots in the poll arrays. This message box appears even when
        // show_err_dialog is false.
        if (DataTable.Rows.Count >= AppSet.WorkingWatchNMax) {
            MessageBox.Show("Maximum variable number reached", "Error, max var number", MessageBoxButtons.OK, MessageBoxIcon.Error);
            LOG.Error("Dataview " + FullFileName + ": Maximum number of field per dataview reached");
            return false;
        }

        // DefaultValue becomes the initial Value text. SaveWorkspaceToXml copies the displayed
        // value back into it, so a reloaded workspace shows the last values seen.
        string def_value = "";
        if (vs.DefaultValue != null) {
            def_value = vs.DefaultValue;
        }

        // Cell order matches the columns: name, value, update checkbox.
        object[] row = { vs.VarName(TargetN < 0 && Net.Targets.Length > 1), def_value, watch_active };

        Data[vs.TargetN].Add(vs);

        // RowIdx -1 appends. A saved RowIdx is inserted before the first row with a larger one,
        // which restores the saved order when targets load one after another. Example: target 0
        // brings A(0) and C(2), target 1 brings B(1); B goes before C, giving A, B, C.
        if (vs.RowIdx == -1) {
            int row_n = DataTable.Rows.Add(row);
            DataTable.Rows[row_n].Tag = vs;
        } else {
            bool inserted = false;
            for (int i = 0; i < DataTable.Rows.Count; i++) {
                if (((DataSetting)DataTable.Rows[i].Tag).RowIdx > vs.RowIdx) {
                    DataTable.Rows.Insert(i, row);
                    DataTable.Rows[i].Tag = vs;
                    inserted = true;
                    break;
                }
            }
            if (!inserted) {
                int row_n = DataTable.Rows.Add(row);
                DataTable.Rows[row_n].Tag = vs;
            }
        }

        return true;
    }

    // Overrides
    public override ToolStrip ViewerToolBar {
        get {
            // The host shows this tool strip for the viewer.
            return ViewerTS;
        }
    }

    // Collapse/Expanse splitter according with table col width
    private void AdjustSplitterWithVarTable() {
        // Sizing only makes sense when both panels are visible.
        if (MainContainer.Panel1Collapsed || MainContainer.Panel2Collapsed)
            return;

        // Compute desired width
        int w = 0;
        for (int i = 0; i < DataTable.ColumnCount; i++) {
            // Sums each column's preferred width over all its cells.
            int cw = DataTable.Columns[i].GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, true);
            // Mono answers a column's minimum width here: the widest cell is measured too.
            foreach (DataGridViewRow r in DataTable.Rows)
                cw = Math.Max(cw, r.Cells[i].PreferredSize.Width);
            w += cw;
        }
        // Adds room for the vertical scroll bar and a small margin.
        w += SystemInformation.VerticalScrollBarWidth + 6;

        // Compute min/max width
        int max = MainContainer.Width - MainContainer.SplitterWidth - MainContainer.Panel2MinSize;
        int min = MainContainer.Panel1MinSize;

        // Invalid width, not enough space to draw
        if (max < min)
            return;

        // The desired width is clamped to [min, max]. Continuing the example, column widths 212
        // plus a 17-pixel scroll bar and 6 give 235, which lies inside [80, 508].
        int desired = Math.Max(min, Math.Min(w, max));

        // Assigned only when the width changes, to avoid needless relayouts.
        if (desired != MainContainer.SplitterDistance) {
            MainContainer.SplitterDistance = desired;
        }
    }

    private void RefreshByUl() {
        byte user_level;
        if (TargetN >= 0) {
            // Since TargetN is -1, the user level of target 0 drives permissions for the whole
            // viewer.
            user_level = Net.Targets[TargetN].StatusData.UserLevel;
        } else {
            user_level = Net.Targets[0].StatusData.UserLevel;
        }

        // CanEdit is recomputed here, replacing any value set by LoadWorkspaceFromXml or
        // CreateFromModel.
        CanEdit = (user_level >= AppSet.WorkingEditDataViewersMinUl);
        // Example: with MinUserLevel 3, a user at level 2 is locked and sees only the lock
        // message.
        Locked = (user_level < SaveOpt.MinUserLevel);

        AddButton.Enabled = CanEdit && !Locked;
        DelButton.Enabled = CanEdit && !Locked;
        EditButton.Enabled = CanEdit && !Locked;
        DataTable.AllowUserToDeleteRows = CanEdit && !Locked;

        MainContainer.Visible = !Locked;
        LockLogo.Visible = Locked;
        LockLabel1.Visible = Locked;
        LockLabel2.Visible = Locked;

        DataSplitButton.Visible = !Locked;
        // Saving also needs the configured save level.
        SaveButton.Visible = (!Locked) && (user_level >= AppSet.WorkingDataViewerSaveMinUl);
        // Options need editing rights and the configured options level as well.
        OptionsButt.Visible = CanEdit && (!Locked) && (user_level >= AppSet.WorkingDataViewerOptionMinUl);

        if (Locked)
            UpdateLockLabel();

        startLogItem.Enabled = !Locked;
        stopLogItem.Enabled = !Locked;
    }

    private void UpdateLockLabel() {
        int trg_n = TargetN;
        if (trg_n < 0)
            trg_n = 0;

        // The level names come from the status description of the chosen target in the current
        // language.
        string[] uln = Root.StatusDesc[trg_n, Root.Language].UserLevelNames;
        // A required level past the end of the names list leaves the previous text in place.
        if (SaveOpt.MinUserLevel < uln.Length)
            LockLabel2.Text = $"User level {uln[SaveOpt.MinUserLevel]} is required";
    }

    // ------------
    // Parsing Operations
    // ------------
    public void SaveWorkspaceToXml(XmlWriter w)
    {
        // Workspace setting
        w.WriteStartElement("DataViewer");

        // The element name is "DataViewer": LoadWorkspaceFromXml compares against it.
        w.WriteAttributeString("CanEdit", CanEdit.ToString());
        // Stored so LoadWorkspaceFromXml can reapply it when RT tracing is enabled.
        w.WriteAttributeString("HideVars", HideVarButton.Checked.ToString());
        // Invariant conversion so the string round-trips through ConvertFromInvariantString on
        // load whatever the culture.
        TypeConverter mconv = TypeDescriptor.GetConverter(typeof(Font));
        w.WriteAttributeString("Font", mconv.ConvertToInvariantString(DataTable.Font));

        // Save sections
        SaveOpt.WriteToXml(w);

        w.WriteStartElement("Variables");
        // With ProjectFuseTargets the section holds one Target element per target, which the
        // loader checks against the target count.
        if (AppSet.ProjectFuseTargets)
            w.WriteAttributeString("Count", Net.Targets.Length.ToString());
        else
            w.WriteAttributeString("Count", "1");

        for (int t = 0; t < Net.Targets.Length; t++) {
            if (AppSet.ProjectFuseTargets || t == TargetN) {
                w.WriteStartElement("Target" + t);

                w.WriteAttributeString("Count", Data[t].Count.ToString());
                for (int i = 0; i < Data[t].Count; i++) {
                    DataSetting vs = Data[t][i];
                    // Refreshes RowIdx from the current grid position so reordered rows keep their
                    // order on reload through InsertVar.
                    vs.RowIdx = FindRow(vs);

                    // Stores the displayed value as the default shown after reload.
                    vs.DefaultValue = (string)DataTable.Rows[vs.RowIdx].Cells[ColValue.Index].Value;

                    vs.SaveToXml(w);
                }

                w.WriteEndElement();
            }
        }

        w.WriteEndElement();

        w.WriteStartElement("Traces");
        if (AppSet.ProjectFuseTargets)
            w.WriteAttributeString("Count", Net.Targets.Length.ToString());
        else
            w.WriteAttributeString("Count", "1");

        bool save_trdata = SaveOpt.SaveTraceData;
        for (int t = 0; t < Net.Targets.Length; t++) {
            if (AppSet.ProjectFuseTargets || t == TargetN) {
                w.WriteStartElement("Target" + t);
                // Each trace target is tagged with that target's release, repository and CRC
                // details.
                w.WriteAttributeString("BtlVer", Net.Targets[t].ConfData.BtlRel.ToString());
                w.WriteAttributeString("AplVer", Net.Targets[t].ConfData.AplRel.ToString());
                w.WriteAttributeString("AplRepo", Net.Targets[t].ConfData.AplRepo.ToString());
                // X4 pads to at least four uppercase hex digits, so 0x1A becomes "0x001A".
                w.WriteAttributeString("AplCrc", $"0x{Net.Targets[t].ConfData.AplCrc:X4}");
                // Whether trace samples go into the XML follows SaveTraceData.
                Traces[t].SaveToXml(w, save_trdata);
                w.WriteEndElement();
            }
        }

        w.WriteEndElement();

        // Plot and logger sections are written only when those widgets exist.
        if (Plot != null) {
            w.WriteStartElement("Plots");
            Plot.SaveToXml(w, save_trdata);
            w.WriteEndElement();
        }

        if (Loggers != null) {
            w.WriteStartElement("Loggers");
            if (AppSet.ProjectFuseTargets)
                w.WriteAttributeString("Count", Net.Targets.Length.ToString());
            else
                w.WriteAttributeString("Count", "1");

            for (int t = 0; t < Net.Targets.Length; t++) {
                if (AppSet.ProjectFuseTargets || t == TargetN) {
                    w.WriteStartElement("Target" + t);
                    w.WriteAttributeString("BtlVer", Net.Targets[t].ConfData.BtlRel.ToString());
                    w.WriteAttributeString("AplVer", Net.Targets[t].ConfData.AplRel.ToString());
                    w.WriteAttributeString("AplRepo", Net.Targets[t].ConfData.AplRepo.ToString());
                    w.WriteAttributeString("AplCrc", $"0x{Net.Targets[t].ConfData.AplCrc:X4}");
                    // Loggers[t] is set for every target when loggers exist, since TargetN is -1.
                    Loggers[t].SaveToXml(w);
                    w.WriteEndElement();
                }
            }

            w.WriteEndElement();
        }

        // Closes the root element opened at the start.
        w.WriteEndElement(); //DataViewer
    }

    public void LoadWorkspaceFromXml(XElement el) {
        // Order matters: options, then variables, then traces, because TracingSettings.LoadXml
        // resolves channels against Data. Structural problems throw XmlException, which
        // LoadWorkspace reports.
        if (el.Name != "DataViewer")
            throw new XmlException("Node is not a DataViewer");

        int bodies_num = 1;
        if (TargetN < 0) bodies_num = Net.Targets.Length;

        // Options are read from attributes and children of this element.
        SaveOpt = DataViewerSaveOpt.ReadFromXml(bodies_num, el);


        bool hide_after_load = false;
        // The attribute is optional; bool.Parse throws for any text other than "True" or "False"
        // (case ignored).
        string att_hide = (string)el.Attribute("HideVars");
        if (att_hide != null) {
            hide_after_load = bool.Parse(att_hide);
        }

        // Editable
        string att_canedit = (string)el.Attribute("CanEdit");
        if (att_canedit != null) {
            // CanEdit set here lasts only until the next RefreshByUl.
            CanEdit = bool.Parse(att_canedit);
        }

        // Font
        string att_theight = (string)el.Attribute("Font");
        TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
        // A missing or malformed font attribute makes the conversion fail; the catch keeps the
        // current font.
        try {
            Font sft = (Font)converter.ConvertFromInvariantString(att_theight);
            DataTable.Font = sft;
        }
        catch { }

        // Variables
        var variables = el.Element("Variables");
        if (variables == null)
            throw new XmlException("Node is not Variables");

        var vartargets = variables.Elements().ToList();
        // Under ProjectFuseTargets the number of Target elements must equal the number of targets.
        if (AppSet.ProjectFuseTargets && vartargets.Count != Net.Targets.Length) // wrong number of targets
            throw new XmlException($"Error: variable list has to contains {Net.Targets.Length} targets");

        for (int t = 0; t < vartargets.Count; t++) {
            var vt = vartargets[t];
            if (!vt.Name.LocalName.StartsWith("Target"))
                throw new XmlException("Error: node is not a Target");

            // The target number is the text after the 6-letter "Target" prefix. For example,
            // "Target2" gives 2. The symbol table is that target's.
            int target_n = Int32.Parse(vt.Name.LocalName.Substring(6));

            // Only VarSettings children are read. Variables are inserted unpolled and without
            // dialogs; a symbol missing from that target's symbol table is logged and skipped.
            foreach (var xe in vt.Elements("VarSettings")) {
                if (AppSet.ProjectFuseTargets || target_n == TargetN) {
                    var vs = DataSetting.LoadFromXml(xe, Net.Targets[target_n].SymTable);
                    if (vs.Field != null)
                        InsertVar(vs, false, false);
                    else
                        LOG.Warning($"Unable to load symbol {target_n}:{vs.Name}");
                }
            }
        }

        var traces = el.Element("Traces");
        if (traces == null)
            throw new XmlException("Node is not Traces");

        var xtarget = traces.Elements().ToList();
        if (AppSet.ProjectFuseTargets && xtarget.Count != Net.Targets.Length) // wrong number of targets
            throw new XmlException($"Error: trace list has to contains {Net.Targets.Length} targets");
        for (int t = 0; t < xtarget.Count; t++) {
            var vt = xtarget[t];
            if (!vt.Name.LocalName.StartsWith("Target"))
                throw new XmlException("Error: node is not a Target");

            using (var xr = vt.CreateReader()) {
                xr.Read(); // Jumps to 'Target#'
                xr.Read(); xr.Read(); // then to 'Trace' and its settings
                // Reader positioning and LoadXml's use of Data mean the Variables section must
                // already be loaded.
                var ts = new TracingSettings(0);
                ts.LoadXml(xr, Data);
                // The trace index comes from the element name, not from its position in the list.
                Traces[Int32.Parse(vt.Name.LocalName.Substring(6))].LoadSettings(ts);
            }
        }

        var xplot = el.Element("Plots");
        // Plot settings in the file are ignored when plotting is disabled.
        if (xplot != null && AppSet.WorkingEnPlot && Plot != null) {
            Plot.LoadFromXml(xplot);
        }

        var loggers = el.Element("Loggers");
        if (loggers != null && AppSet.WorkingEnLogger && Loggers != null) {
            var xloggers = loggers.Elements().ToList();
            // Bounded by both the target count and the number of logger elements; each logger's
            // index also comes from its element name.
            for (int t = 0; t < Net.Targets.Length && t < xloggers.Count; t++) {
                Loggers[Int32.Parse(xloggers[t].Name.LocalName.Substring(6))].LoadFromXml(xloggers[t]);
            }
        }


        // Fianlize
        if (AppSet.WorkingUseRtTracing) {
            // Hidden state is restored only with RT tracing, since otherwise Panel2 is collapsed
            // and the Hide Table item is hidden.
            HideVarButton.Checked = hide_after_load;
        }
        // Refits once all variables are present.
        AdjustSplitterWithVarTable();
    }

    public bool LoadWorkspace(string file_name) {
        bool ok = true;

        try {
            // Line info is kept in the loaded tree.
            XDocument doc = XDocument.Load(file_name, LoadOptions.SetLineInfo);
            LoadWorkspaceFromXml(doc.Root);
        }
        catch (Exception e) {
            // Every failure, XML or otherwise, becomes a warning and a false result.
            LOG.Warning("Unable to load workspace '" + file_name + "' (" + e.Message + ")");
            ok = false;
        }

        return ok;
    }

    /// <summary>
    /// Turns a path into an .m-file name: a leading digit gets an "m" prefix, and '.', space, '+'
    /// and '-' become '_'. Example: "run-2 v1.5_plot.m" becomes "run_2_v1_5_plot.m", and
    /// "2nd_plot.m" becomes "m2nd_plot.m".
    /// </summary>
    private static string SanitizeMFileName(string path_name) {
        string dir = Path.GetDirectoryName(path_name);
        string name = Path.GetFileNameWithoutExtension(path_name);
        // Cannot begin with number
        if (char.IsNumber(name[0])) {
            name = "m" + name;
        }
        // Remove '.' from filename
        name = name.Replace('.', '_');
        // Remove space
        name = name.Replace(' ', '_');
        // Remove '+'
        name = name.Replace('+', '_');
        // Remove '-'
        name = name.Replace('-', '_');
        return Path.Combine(dir, name + ".m");
    }

    // Main save functions: saves all depending on the selected options
    public void SaveWorkspace(string filename) {
        int i, idx;
        XmlWriterSettings sett = new XmlWriterSettings();
        sett.Indent = true;
        sett.IndentChars = "\t";

        // XmlWriter.Create overwrites an existing file; Close flushes it before the side files are
        // written.
        XmlWriter xw = XmlWriter.Create(filename, sett);
        SaveWorkspaceToXml(xw);
        xw.Close();
        LOG.Info("Bw3+Data -> '" + filename + "'");

        string base_path = Path.GetDirectoryName(filename);
        string base_name = Path.GetFileNameWithoutExtension(filename);
        // The side files share the workspace base name: "D:\w\test.bw3" gives "D:\w\test", then
        // "test_var.png", "test_var.csv" and so on.
        string base_full = Path.Combine(base_path, base_name);

        // Save standard data
        if (SaveOpt.SavePng) {
            ControlUtils.SaveToPng(DataTable, base_full + "_var.png");
        }

        // Save data
        if (SaveOpt.SaveCsv) {
            SaveVarsToCsv(base_full + "_var.csv");
        }

        // Plot is non-null whenever WorkingEnPlot is set, since the constructor builds it under
        // that setting.
        if (AppSet.WorkingEnPlot) {
            // Save plot data
            if (SaveOpt.SavePng) {
                idx = TraceTabControl.SelectedIndex; // Workaround for Winforms Chart Bug - needs to be visible to save
                // The plot tab index is Traces.Length, because the trace tabs come first.
                TraceTabControl.SelectedIndex = Traces.Length;
                Plot.SaveToPng(base_full + "_plot.png");
                TraceTabControl.SelectedIndex = idx;
            }
            if (SaveOpt.SaveM) {
                Plot.SaveToMFile(SanitizeMFileName(base_full + "_plot.m"));
            }
            if (SaveOpt.SaveCsv) {
                Plot.SaveToCsv(base_full + "_plot.csv");
            }
        }

        // Save trace data
        idx = TraceTabControl.SelectedIndex; // Workaround for Winforms Chart Bug - needs to be visible to save

        for (i = 0; i < Traces.Length; i++) {
            if (TargetN == -1 || i == TargetN) {
                if (SaveOpt.SaveTraceData) {
                    string full_name;
                    // A single target gets "_trace"; several targets get "_trace0", "_trace1" and
                    // so on.
                    if (Net.Targets.Length < 2)
                        full_name = base_full + "_trace";
                    else
                        full_name = base_full + "_trace" + i;

                    if (SaveOpt.SavePng) {
                        int k = i;
                        // Trace tab t shows Traces[t], so selecting index t brings the right chart
                        // on screen before SaveToPng.
                        TraceTabControl.SelectedIndex = k;
                        Traces[i].SaveToPng(full_name + ".png");
                    }
                    if (SaveOpt.SaveM) {
                        Traces[i].SaveToMFile(SanitizeMFileName(full_name + ".m"));
                    }
                    if (SaveOpt.SaveCsv) {
                        Traces[i].SaveToCsv(full_name + ".csv");
                    }
                }
            }
        }
        // The tab selected before saving is restored.
        if (TraceTabControl.SelectedIndex != idx)
            TraceTabControl.SelectedIndex = idx;

        // Reached only when nothing above threw; exceptions leave the dirty flag as it was for the
        // caller to report.
        SetDirty(false);
    }

    // Save data (only data locked)
    private void SaveVarsToCsv(string fname) {
        // The file is overwritten (append false). It gets a project and version header, then one
        // line per target with release details, a timestamp, a blank line and the rows.
        System.IO.TextWriter fr = new System.IO.StreamWriter(fname, false);
        //Interface version
        fr.WriteLine("Project: " + AppSet.ProjectNames[0]);
        fr.WriteLine(AppSet.ProjectDescriptions[0] ?? "");
        fr.WriteLine("----");
        fr.WriteLine($"INTERFACE: V{Application.ProductVersion}");
        //Descrizione Bodies
        for (int b = 0; b < Net.Targets.Length; b++) {
            if (TargetN == b || TargetN < 0) {
                Target.Target t = Net.Targets[b];
                var cd = t.ConfData;
                // Lowercase hex without padding, so a CRC of 0x1A2B prints as "0x1a2b".
                fr.WriteLine($"{t.Name} - {cd.AplRel}.{cd.AplRepo} (0x{cd.AplCrc:x})");
            }
        }
        //Date
        fr.WriteLine($"Log created on {DateTime.Now}");
        fr.WriteLine();
        // The rows come from the overload that takes a TextWriter.
        SaveVarsToCsv(fr);
        fr.Close();
    }

    private void SaveVarsToCsv(System.IO.TextWriter stream) {
        for (int i = 0; i < DataTable.Rows.Count; i++) {
            // Writes the Name and Value cells as they are displayed, separated by "; ".
            stream.WriteLine("{0}; {1}", DataTable.Rows[i].Cells[0].Value, DataTable.Rows[i].Cells[1].Value);
        }
    }

    /// <summary>
    /// A viewer for a workspace that DataViewerModel has read: variables, traces (settings and
    /// saved samples), plot, loggers and save options.
    /// </summary>
    public static DataViewer2 CreateFromModel(MainForm2 root, DataViewerModel m) {
        // The constructor builds all widgets first, so the model's settings have traces, plot and
        // loggers to go into.
        DataViewer2 v = new DataViewer2(root);
        v.FullFileName = m.FullFileName;
        v.SaveOpt = m.SaveOpt;
        v.CanEdit = m.CanEdit;
        v.DataTable.Font = m.TableFont;
        // Bounded by both the model's target count and this viewer's; InsertVar restores row order
        // from each RowIdx.
        for (int t = 0; t < m.DataSets.Length && t < v.Data.Length; t++) {
            foreach (DataSetting vs in m.DataSets[t].Values)
                v.InsertVar(vs, false, false);
            // Traces without a widget are skipped; the model's saved samples are loaded only when
            // present.
            if (v.Traces[t] == null) continue;
            v.Traces[t].LoadSettings(m.TraceSets[t]);
            if (m.TraceData[t] != null)
                v.Traces[t].LoadData(m.TraceData[t]);
        }
        if (v.Plot != null && m.PlotSet != null) {
            v.Plot.LoadSettings(m.PlotSet);
            if (m.PlotData != null)
                v.Plot.LoadData(m.PlotData);
        }
        if (v.Loggers != null && m.Loggers != null) {
            var xloggers = m.Loggers.Elements().ToList();
            for (int t = 0; t < v.Loggers.Length && t < xloggers.Count; t++)
                v.Loggers[Int32.Parse(xloggers[t].Name.LocalName.Substring(6))]?.LoadFromXml(xloggers[t]);
        }
        // As in LoadWorkspaceFromXml, the hidden state applies only with RT tracing.
        if (v.AppSet.WorkingUseRtTracing)
            v.HideVarButton.Checked = m.HideVars;
        v.AdjustSplitterWithVarTable();
        return v;
    }

    public void SetDetachButtonVisibility(bool visible) {
        // Lets the host override the setting-driven visibility chosen in the constructor.
        DetachButton.Visible = visible;
    }

    public void StopLogToCsv() {
        // Public name for StopLogging.
        StopLogging();
    }

    public void Save() //simil ctrl-s ... save filename (current workspace file)
    {
        // Failures are logged with the exception and then shown to the user.
        try {
            SaveWorkspace(FullFileName);
        }
        catch (Exception e) {
            LOG.Error("Unable to save workspace " + FullFileName, e);
            MessageBox.Show("Unable to save workspace " + FullFileName + "\r\nCheck workspace and trace settings", "Save error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }


    // --------------------
    // logging
    // --------------------

    private void startLoggingToolStripMenuItem_Click(object sender, EventArgs e) {
        SaveFileDialog sfd = new SaveFileDialog();

        sfd.Title = "Save log file...";
        sfd.Filter = "Comma separated values (*.csv)|*.csv|Tutti i file (*.*)|*.*";
        // The dialog starts in the process's current directory, named after the workspace.
        sfd.InitialDirectory = Environment.CurrentDirectory;
        sfd.FileName = Path.GetFileNameWithoutExtension(FullFileName) + ".csv";

        // No overwrite prompt, since StartLogging appends to an existing file.
        sfd.OverwritePrompt = false;

        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
            string fname = sfd.FileName;

            StartLogging(fname);
        } else {
            LOG.Info("DataViewer logger on file aborted");
            // A cancelled dialog leaves only the start button visible.
            startLogItem.Visible = true;
            stopLogItem.Visible = false;
        }
    }

    /// <summary>
    /// Opens the file for appending and writes a blank line, a start marker and one status line per
    /// target. Setting logWriteVars and logCounter to LogFactor makes the first poll write the
    /// header and a data line. On any failure the writer is closed and cleared so logging stays
    /// off.
    /// </summary>
    public void StartLogging(string filename) {
        bool ok = true;
        try {
            // Append mode: repeated sessions stack in the same file, each opened by a "Log
            // started" marker.
            logFileWriter = new System.IO.StreamWriter(filename, true);
            logFileName = filename;

            //Save on_tspan new log
            logFileWriter.WriteLine("");
            logStartTime = DateTime.Now;
            logFileWriter.WriteLine("#### BSIv3 - Log started on {0}", logStartTime.ToString());

            for (int t = 0; t < Net.Targets.Length; t++) {
                if (TargetN == -1 || t == TargetN) {
                    Target.Target tgt = Net.Targets[t];
                    // The status text for each target is built by StatusViewer2 from that target's
                    // current user level.
                    string targstatus = StatusViewer2.FormatOem(Net, t, Root.StatusDesc, Root.Language, tgt.StatusData.UserLevel);
                    logFileWriter.WriteLine($"# {tgt.Name} - {targstatus}");
                }
            }

            logFileWriter.Flush();

            // Initial write
            logWriteVars = true;
            logCounter = SaveOpt.LogFactor;
            // Logger started
            LOG.Info("CSV Logging on file '" + logFileName + "' started");
        }
        catch (Exception e) {
            // Leaves logFileWriter null, so polling does not try to write.
            ok = false;
            if (logFileWriter != null)
                logFileWriter.Close();
            logFileWriter = null;
            LOG.Error("Unable to start CSV logging on file '" + filename + "', aborting", e);
        }

        if (ok) {
            startLogItem.Visible = false;
            stopLogItem.Visible = true;
        } else {
            startLogItem.Visible = true;
            stopLogItem.Visible = false;
        }
    }

    private void stopLoggingToolStripMenuItem_Click(object sender, EventArgs e) {
        // Stopping a running log requires confirmation.
        if (MessageBox.Show("Log in progress on file" + logFileName + "\r\nSTOP NOW?", "Stop logging?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes) {
            StopLogging();
        }
    }

    /// <summary>
    /// Writes the end marker, closes the file and clears the writer. Failures while closing are
    /// only logged. With no log open it just resets the buttons.
    /// </summary>
    public void StopLogging() {
        if (logFileWriter != null) {
            try {
                LOG.Info("DataViewer logger on file '" + logFileName + "' stopped");
                logFileWriter.WriteLine("#### Log stopped on {0}", DateTime.Now.ToString());
                logFileWriter.WriteLine("");
                logFileWriter.Close();
            }
            catch {
                LOG.Warning("Cannot stop DataViewer logger on file '" + logFileName + "'");
            }
        }

        logFileWriter = null;
        logFileName = null;

        startLogItem.Visible = true;
        stopLogItem.Visible = false;
    }

    protected override void Dispose(bool disposing) {
        // Closes any open log as part of disposal.
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);

        StopLogging();
    }

    // Return true when logging in progress
    public bool IsLogging() {
        // The open writer is the only logging flag.
        return logFileWriter != null;
    }
    public bool PlotRunning() {
        // False when plotting is disabled.
        return Plot != null && Plot.Running();
    }

    /// <summary>
    /// Marks the disconnection in the file but keeps the writer open, so logging continues into the
    /// same file.
    /// </summary>
    public void LogDisconnect() {
        if (logFileWriter != null) {
            try {
                LOG.Info("DataViewer logger on file '" + logFileName + "' stopped (disconnected)");
                logFileWriter.WriteLine("#### Log stopped on {0}", DateTime.Now.ToString());
                logFileWriter.WriteLine("");
            }
            catch (Exception ee) {
                LOG.Error("Unable to disconnect log '" + logFileName + "'", ee);
            }
        }
    }

    /// <summary>
    /// Writes a restart marker when the connection returns; the same open writer keeps receiving
    /// lines.
    /// </summary>
    public void LogConnect() {
        if (logFileWriter != null) {
            try {
                LOG.Info("DataViewer logger on file '" + logFileName + "' restarted");
                logFileWriter.WriteLine("");
                logFileWriter.WriteLine("#### Log started on {0}", DateTime.Now.ToString());
            }
            catch (Exception ee) {
                LOG.Error("Unable to connect log '" + logFileName + "'", ee);
            }
        }
    }

    public bool IsModified() {
        return Dirty;
    }

    public void SetDirty(bool new_dirty) {
        // The tree node changes only on a real transition: dirty shows red "< test >", clean shows
        // "test".
        if (Dirty != new_dirty) {
            string filename = Path.GetFileNameWithoutExtension(FullFileName);
            if (new_dirty) {
                ViewerNode.ForeColor = System.Drawing.Color.Red;
                ViewerNode.Text = "< " + filename + " >";
            } else {
                ViewerNode.ForeColor = SystemColors.WindowText;
                ViewerNode.Text = filename;
            }
        }
        Dirty = new_dirty;
    }

    public bool GetSaveOnTraceDone() {
        return SaveOpt.SaveOnTraceDone;
    }
    public bool GetSaveOnPlotStop() {
        return SaveOpt.SaveOnPlotStop;
    }

    public void AutoSaveWorkspace() {
        // Automatic saves go into a "Save" folder under WorkingDataViewersDir, created on first
        // use.
        string save_dir = Path.Combine(AppSet.WorkingDataViewersDir, "Save");
        if (!System.IO.Directory.Exists(save_dir))
            System.IO.Directory.CreateDirectory(save_dir);

        string save_file = Path.Combine(save_dir, Path.GetFileNameWithoutExtension(FullFileName));
        // The name is the workspace name, then "_" with the date and time as yyyyMMdd_HHmmss, then
        // the original extension. FullFileName is unchanged, but SaveWorkspace still clears the
        // dirty flag.
        save_file += DateTime.Now.ToString("_yyyyMMdd_HHmmss");
        save_file += Path.GetExtension(FullFileName);

        SaveWorkspace(save_file);
    }

    public bool GetSaveTraceData() {
        // Exposes whether saving includes trace samples, as used by SaveWorkspaceToXml and
        // SaveWorkspace.
        return SaveOpt.SaveTraceData;
    }
}
