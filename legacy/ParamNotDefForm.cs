/*
 * Compares each parameter held by the unit with its default and lets the user restore selected
 * ones. StartRefresh runs DoDownloadAndCheck on a worker task. That method block-reads each table
 * into Root.ParamDatas, compares that table's descriptors, and appends one NotDefEntry to GuiData
 * for every changed parameter. Back on the UI thread the finished list is copied into ParamView,
 * and each row is tagged with its entry. WriteDefaultValueToTarget reads those tags, writes the
 * defaults through Param.WriteParList and removes the confirmed rows from both the grid and
 * GuiData, while SaveListButton_Click exports GuiData to a file. MCom, set by Connect, is shared
 * by the reads and the write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Dialog that reads every parameter table of the current target (or of all targets when
/// AppSet.ProjectFuseTargets is set) and lists each parameter whose value differs from its default.
/// The scan runs on a worker thread, and only the finished list is copied into the grid.
/// </summary>
internal class ParamNotDefForm : BaseDialog
{
    /// <summary>
    /// Entries are kept in the order they were found, which is also the grid's row order right
    /// after a scan. Removal during a restore keeps both in step.
    /// </summary>
    List<NotDefEntry> GuiData = new List<NotDefEntry>();
    /// <summary>
    /// The com object used both for the block reads and for writing defaults. It stays null until
    /// Connect receives a non-null object.
    /// </summary>
    Norlania.Com.ComV3 MCom = null;

    /// <summary>
    /// One grid row and the descriptor it came from. The same value is stored in the row's Tag, so
    /// restoring to default can find the descriptor again. Because this is a struct, GuiData.Remove
    /// matches entries by comparing the Cells and Desc references.
    /// </summary>
    private struct NotDefEntry
    {
        /// <summary>
        /// The cells are filled in the order path, default text, value text, which matches the
        /// Parameter, Default and Value columns.
        /// </summary>
        public object[] Cells;  // Name, Data, Dflt
        /// <summary>
        /// Gives the table and parameter numbers needed to write the default back, and is the key
        /// matched against the write result.
        /// </summary>
        public ParamDesc Desc;
        /// <summary>
        /// Stores the array reference and the descriptor as given. The array is shared with the
        /// grid row, not copied.
        /// </summary>
        public NotDefEntry(object[] o, ParamDesc d)
        {
            Cells = o;
            Desc = d;
        }
    }

    /// <summary>
    /// After this call SetDefButton_Click refuses to write and reports the target as disconnected.
    /// </summary>
    public override void Disconnect()
    {
        MCom = null;
    }

    /// <summary>
    /// A null com object is ignored, so an earlier connection stays in use. Only Disconnect clears
    /// it.
    /// </summary>
    public override void Connect(Norlania.Com.ComV3 mcom)
    {
        if (mcom != null)
        {
            MCom = mcom;
        }
    }

    /// <summary>
    /// Set when the form closes and polled by the worker after each read block, so the scan stops
    /// soon after the window goes away.
    /// </summary>
    bool download_abort_req = false;

    /// <summary>
    /// target_n is handed to the base dialog. The grid headers and the abort hook are set up before
    /// StartRefresh, so a close at any point after construction stops the scan.
    /// </summary>
    public ParamNotDefForm(MainForm root, int target_n) : base(root, target_n)
    {
        // The InitializeComponent() call is required for Windows Forms designer support.
        InitializeComponent();
        // Runs after InitializeComponent, so it replaces the icon that was loaded from resources
        // there.
        Icon = MainForm.GlobalIcon;

        // The handler ignores its arguments and only raises the flag. The worker notices it at its
        // next check.
        this.FormClosed += delegate
        {
            this.download_abort_req = true;
        };

        // The designer sets cell alignment per column but not header alignment, so the headers are
        // centred here.
        for (int j = 0; j < ParamView.Columns.Count; ++j)
            ParamView.Columns[j].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

        // The scan starts as soon as the form is built. The Abort button closes the form, which
        // raises the abort flag.
        StartRefresh();
    }
    /// <summary>
    /// Starts an asynchronous scan. The menu stays disabled until the worker reports back, so
    /// Refresh and Set-default cannot run while the parameter data is still being downloaded.
    /// </summary>
    private void StartRefresh()
    {

        // Resets the view on the UI thread before the task starts, so rows and GuiData entries
        // from an earlier scan are gone before new entries are appended.
        this.InfoLabel.Text = "";
        this.MenuButton.Enabled = false;
        this.OpProgress.Visible = true;
        this.ParamView.Rows.Clear();
        this.GuiData.Clear();

        // The work runs on a thread-pool thread. Every control update must go through
        // ControlUtils.InvokeIfReq, or WinForms would be touched from the wrong thread.
        System.Threading.Tasks.Task.Run(() =>
        {
            // Cleared here, inside the task, so a refresh after an earlier abort can run again.
            this.download_abort_req = false;
            // Catches every exception from the scan, including the one thrown for a failed block
            // read, so none is left inside the unawaited task.
            try
            {
                // success is false only when the abort flag was seen. The block below then leaves
                // the grid empty.
                bool success = this.DoDownloadAndCheck();
                // Runs only after DoDownloadAndCheck has returned, so GuiData is complete when it
                // is copied.
                ControlUtils.InvokeIfReq(this, () =>
                {
                    this.OpProgress.Visible = false;
                    this.ParamView.Rows.Clear();
                    if (success)
                    {
                        // Row j is added from GuiData[j].Cells right after the grid was cleared,
                        // so the row index and the list index match. The three cells land in
                        // Parameter, Default and Value.
                        for (int j = 0; j < GuiData.Count; ++j)
                        {
                            ParamView.Rows.Add(GuiData[j].Cells);
                            // The Tag is what WriteDefaultValueToTarget reads back. A row without
                            // a NotDefEntry tag is skipped there.
                            ParamView.Rows[j].Tag = GuiData[j];
                        }

                        // The label uses the user level of the dialog's own target, even when
                        // fused targets were scanned.
                        byte ul = (Net.Targets[TargetN]).StatusData.UserLevel;
                        // UserLevelNames is indexed by the raw level byte.
                        string ul_to_str = this.StatusViewer.Desc[TargetN, this.Root.Language].UserLevelNames[ul];
                        this.InfoLabel.Text = "Not default parameters list for user level '" + ul_to_str + "'";
                        LOG.Info("ParamNotDef: Download completed");
                    }
                    else
                    {
                        LOG.Info("ParamNotDef: Download aborted");
                    }

                    // The button that read Abort now reads Close. Its click handler is the same
                    // Close call either way, and the & gives it an Alt+C accelerator.
                    this.OkButton.Text = "&Close";
                    this.MenuButton.Enabled = true;
                });
            }
            catch (Exception ex)
            {
                // On a read error the menu is not re-enabled. The user can only close the form.
                ControlUtils.InvokeIfReq(this, () =>
                {
                    // The message goes both to the log and to the label. The grid stays empty from
                    // StartRefresh, and the progress bar is hidden.
                    LOG.Error("ParamNotDefForm: " + ex.Message, ex);
                    this.InfoLabel.Text = "Error:" + ex.Message;
                    this.OpProgress.Visible = false;
                    this.OkButton.Text = "Close";
                });
            }
        });
    }

    /// <summary>
    /// Returns false only when aborted. A failed read throws instead, and StartRefresh reports it.
    /// Results are appended to GuiData.
    /// </summary>
    private bool DoDownloadAndCheck()
    {
        // The last percentage shown. It starts at 0, so the first marshal happens only once the
        // rounded value reaches 1.
        int progress = 0;

        for (int n = 0; n < Net.Targets.Length; ++n)
        {
            // With fused targets, every target is scanned. Otherwise only the dialog's own target
            // is scanned.
            if (!AppSet.ProjectFuseTargets && n != TargetN)
                continue;

            // Used only for the connection check and the read call. Descriptors and data are
            // looked up by the index n.
            Target.Target t = Net.Targets[n];

            // Each target is filtered by its own user level.
            byte ul = (Net.Targets[n]).StatusData.UserLevel;
            // Tables are visited in number order. Each table is fully read before its descriptors
            // are compared.
            uint tables = Root.ParamDesc[n, Root.Language].GetTableN();
            for (byte tab = 0; tab < tables; ++tab)
            {
                // The list depends on the target, its user level and the table. It is sorted in
                // place.
                List<ushort> tableParams = Root.ParamDesc[n, Root.Language].GetParamIdxList(n, ul, tab);
                // Sorting lets neighbouring numbers be merged into one block read below.
                tableParams.Sort();

                // read tables:
                for (int par_idx = 0; par_idx < tableParams.Count;)
                {
                    // Starts as OK. When the target is not connected, no read is made and no error
                    // is raised, and the comparison below then uses whatever ParamDatas already
                    // holds.
                    Norlania.Com.ReplyResult r = Norlania.Com.ReplyResult.OK;
                    // check for params in sequence to read
                    ushort start_number = tableParams[par_idx];
                    // Grows the block while the numbers stay consecutive, up to
                    // AppSet.WorkingReadParN. For example, sorted [3,4,5,9] with a limit of 8
                    // gives a read of P003 with length 3, then a read of P009 with length 1.
                    byte seq_len = 1;
                    // Stops at the first gap or at the limit. If WorkingReadParN is 1 or less the
                    // body never runs, and every block has length 1.
                    for (; seq_len < AppSet.WorkingReadParN; ++seq_len)
                    {
                        // The first test guards the index. The second compares against
                        // start_number + seq_len computed as int.
                        if (par_idx + seq_len >= tableParams.Count || tableParams[par_idx + seq_len] != (start_number + seq_len))
                            break;
                    }
                    // read
                    if (t.Connected)
                        r = t.Param_ReadData(this.MCom, 31, start_number, seq_len, tab, this.Root.ParamDatas[n][tab]);

                    // next
                    par_idx += seq_len;

                    // errors
                    if (r != Norlania.Com.ReplyResult.OK)
                        throw new Exception(string.Format("Can't read P{0:d3} (r={1})", start_number, r));

                    // par_idx is a position within this table's list, so the percentage starts
                    // again for each table and target. Because only inequality is checked below,
                    // the bar follows it back down.
                    int n_params = Root.ParamDesc[n, Root.Language].Count;
                    // The denominator is the full descriptor count, not the size of this table's
                    // list. For example, 50 of 200 gives 25%. The value is clamped so it never
                    // goes past 100.
                    int new_progress = (int)Math.Round(100.0 * (par_idx) / n_params);
                    if (new_progress > 100) new_progress = 100;
                    // Marshals to the UI only when the whole percentage changes, which keeps
                    // Invoke calls down to about 100 per run.
                    if (progress != new_progress)
                    {
                        progress = new_progress;
                        ControlUtils.InvokeIfReq(this, () =>
                        {

                            // The value stays within the bar's default range of 0 to 100 because
                            // of the clamp above.
                            OpProgress.Value = progress;
                            // Unlike the user level byte, the name table comes from the dialog's
                            // own target.
                            string ul_to_str = this.StatusViewer.Desc[this.TargetN, this.Root.Language].UserLevelNames[ul];
                            // The first assignment replaces the text and the second appends the
                            // counts. For example, par_idx 50, n_params 200 and progress 25 give
                            // "50/200 parameters (25%)".
                            this.InfoLabel.Text = "Checking not default for user level '" + ul_to_str + "'\r\n";
                            this.InfoLabel.Text += string.Format("{0}/{1} parameters ({2}%)", par_idx, n_params, progress);
                        });
                    }

                    // Checked once per block, after the progress update, so the scan stops after
                    // the block that was being read when the form closed.
                    if (this.download_abort_req)
                    {
                        return false;
                    }
                }

                // read other:
                ParamDescList descList = Root.ParamDesc[n, Root.Language];
                // This runs after the block reads of this table, so ParamDatas now holds fresh
                // values. Only descriptors that belong to this table are compared.
                for (int j = 0; j < descList.Count; ++j)
                {
                    ParamDesc desc = descList[j];
                    // Descriptors of other tables are picked up when their own table's pass runs.
                    if (desc.Table != tab) // read only in current table
                        continue;

                    // Formatted once and used as the first cell for every kind.
                    string path = desc.FormatPathName();
                    ParamDesc.DisplayKind kind = desc.Kind;
                    // Kinds not listed in this switch produce no row.
                    switch (kind)
                    {
                        case ParamDesc.DisplayKind.Numeric:
                        case ParamDesc.DisplayKind.List:
                        case ParamDesc.DisplayKind.Bitfield:
                            {
                                // Indexed by target, then table, then parameter number. One word
                                // holds the whole value.
                                Norlania.Com.ComV3.ParamData dat = Root.ParamDatas[n][(int)tab][desc.NumberLo];
                                // A missing data slot counts as unchanged, and no row is produced.
                                if (dat == null || dat.Value == dat.Default)
                                    continue;
                                object[] text = new object[] { path, desc.FormatValue(dat.Default), desc.FormatValue(dat.Value) };
                                // The descriptor number is printed with three digits, such as
                                // P007, followed by the path, the default text and the value text.
                                LOG.Info(string.Format("P{0:d3}: {1} - {2} <> {3}", desc.NumberLo, text[0], text[1], text[2]));
                                GuiData.Add(new NotDefEntry(text, desc));
                            }
                            break;

                        case ParamDesc.DisplayKind.Numeric2:
                            {
                                // As the shift below shows, NumberLo holds the lower 16 bits and
                                // NumberHi the upper 16 bits.
                                Norlania.Com.ComV3.ParamData dat_lo = Root.ParamDatas[n][(int)tab][desc.NumberLo];
                                Norlania.Com.ComV3.ParamData dat_hi = Root.ParamDatas[n][(int)tab][desc.NumberHi];
                                // The pair counts as changed if either half differs.
                                if (dat_lo == null || dat_hi == null || (dat_lo.Default == dat_lo.Value && dat_hi.Default == dat_hi.Value))
                                    continue;

                                // Builds one 32-bit value from two 16-bit words. For example, lo
                                // 0x1234 and hi 0x0001 give 0x00011234.
                                uint dat_dfl = dat_lo.Default | (uint)(dat_hi.Default << 16);
                                uint dat_val = dat_lo.Value | (uint)(dat_hi.Value << 16);

                                // FormatValue receives the combined 32-bit numbers, not the
                                // separate halves.
                                object[] text = new object[] { path, desc.FormatValue(dat_dfl), desc.FormatValue(dat_val) };
                                LOG.Info(string.Format("P{0:d3}: {1} - {2} <> {3}", desc.NumberLo, text[0], text[1], text[2]));
                                GuiData.Add(new NotDefEntry(text, desc));
                            }
                            break;

                        case ParamDesc.DisplayKind.Graph:
                        case ParamDesc.DisplayKind.GraphXY:
                            {
                                // Stays true unless a non-null point differs.
                                bool equal = true;
                                // Any X or Y point that differs marks the whole curve as changed.
                                // Null points are ignored in this check.
                                for (int k = 0; k < desc.NPoints; ++k)
                                {
                                    // Only GraphXY curves store their X points in the unit,
                                    // reached through XNumbers.
                                    if (desc.Kind == ParamDesc.DisplayKind.GraphXY)
                                    {
                                        Norlania.Com.ComV3.ParamData xdata = Root.ParamDatas[n][(int)tab][desc.XNumbers[k]];
                                        if (xdata != null)
                                            if (xdata.Value != xdata.Default)
                                            {
                                                equal = false;
                                                break;
                                            }
                                    }
                                    // The break leaves the point loop at the first difference. For
                                    // GraphXY, the Y of point k is checked only if its X matched.
                                    Norlania.Com.ComV3.ParamData ydata = Root.ParamDatas[n][(int)tab][desc.YNumbers[k]];
                                    if (ydata != null)
                                        if (ydata.Value != ydata.Default)
                                        {
                                            equal = false;
                                            break;
                                        }
                                }
                                // A curve whose points are all null also counts as unchanged, and
                                // no row is produced.
                                if (equal)
                                    continue;

                                // create text
                                StringBuilder data_text = new StringBuilder();
                                // Each point becomes "[x, y]", with "-" standing in for null data,
                                // so the two texts always have the same number of points. Two
                                // points give "[x0, y0]\r\n[x1, y1]".
                                StringBuilder dflt_text = new StringBuilder();
                                for (int k = 0; k < desc.NPoints; ++k)
                                {
                                    if (desc.Kind == ParamDesc.DisplayKind.GraphXY)
                                    {
                                        Norlania.Com.ComV3.ParamData xdata = Root.ParamDatas[n][(int)tab][desc.XNumbers[k]];
                                        Norlania.Com.ComV3.ParamData ydata = Root.ParamDatas[n][(int)tab][desc.YNumbers[k]];
                                        data_text.Append("[" + (xdata != null ? desc.FormatXValue(xdata.Value) : "-") + ", " + (ydata != null ? desc.FormatYValue(ydata.Value) : "-") + "]");
                                        dflt_text.Append("[" + (xdata != null ? desc.FormatXValue(xdata.Default) : "-") + ", " + (ydata != null ? desc.FormatYValue(ydata.Default) : "-") + "]");
                                    }
                                    else
                                    {
                                        Norlania.Com.ComV3.ParamData ydata = Root.ParamDatas[n][(int)tab][desc.YNumbers[k]];
                                        // Plain Graph curves have fixed X positions from the
                                        // descriptor. Only Y is stored in the unit.
                                        data_text.Append("[" + desc.FormatXValue((uint)desc.XValues[k]) + ", " + (ydata != null ? desc.FormatYValue(ydata.Value) : "-") + "]");
                                        // The default text repeats the same fixed X, so only the Y
                                        // half can differ between the two columns.
                                        dflt_text.Append("[" + desc.FormatXValue((uint)desc.XValues[k]) + ", " + (ydata != null ? desc.FormatYValue(ydata.Default) : "-") + "]");
                                    }
                                    // Points are separated by line breaks with no trailing break.
                                    // The wrapping columns show one point per line.
                                    if (k < desc.NPoints - 1)
                                    {
                                        data_text.Append("\r\n");
                                        dflt_text.Append("\r\n");
                                    }
                                }

                                // add
                                object[] texts = new object[] { path, dflt_text.ToString(), data_text.ToString() };
                                LOG.Info(string.Format("P{0}: DATA={1}, DFL={2}", texts[0], texts[1], texts[2]));
                                GuiData.Add(new NotDefEntry(texts, desc));
                            }
                            break;
                        case ParamDesc.DisplayKind.String:
                            {
                                // get data
                                UInt16[] numbers = desc.GetNumbers();
                                // Slots with missing data stay 0 in both arrays. They never mark
                                // the string as changed, but they still reach FormatValueStr as
                                // zeros.
                                uint[] data = new uint[numbers.Length];
                                uint[] dflt = new uint[numbers.Length];
                                // The string is made of several parameter words. It counts as
                                // changed if any one word differs.
                                bool file_dflt = true;
                                for (int k = 0; k < numbers.Length; ++k)
                                {
                                    if (Root.ParamDatas[n][tab][numbers[k]] == null)
                                        continue;
                                    data[k] = Root.ParamDatas[n][tab][numbers[k]].Value;
                                    dflt[k] = Root.ParamDatas[n][tab][numbers[k]].Default;
                                    if (data[k] != dflt[k])
                                        file_dflt = false;
                                }

                                if (file_dflt)
                                    continue;

                                // FormatValueStr turns each word array into text, once for the
                                // default and once for the value.
                                object[] o = new object[] { path, desc.FormatValueStr(dflt), desc.FormatValueStr(data) };
                                LOG.Info(string.Format("{0}: {1} - {2} <> {3}", path, o[0], o[1], o[2]));
                                GuiData.Add(new NotDefEntry(o, desc));
                            }
                            break;
                    }
                }
            } // for (tab..)
        }

        // Reached only when every selected target and table was scanned without an abort.
        return true;
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // Closing raises FormClosed, which is what stops a running scan. The button also has
        // DialogResult OK, so a modal use of the form closes either way.
        Close();
    }

    private void SaveListButton_Click(object sender, EventArgs e)
    {
        SaveFileDialog dialog = new SaveFileDialog();
        // Suggests a fixed name in the current working directory. The All files filter lets the
        // user choose another extension.
        dialog.FileName = "NotDefaultParams.csv";
        dialog.Filter = "Comma separated value (*.csv)|*.csv|All files (*.*)|*.*";
        dialog.InitialDirectory = Environment.CurrentDirectory;
        // A cancel is logged only at the heavy-debug level, and nothing is written.
        if (dialog.ShowDialog() != DialogResult.OK)
        {
            LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, "Not default list export aborted");
            return;
        }

        // The header lists version data for every target, even when only one target was scanned.
        System.IO.TextWriter file = new System.IO.StreamWriter(dialog.FileName);
        // The file starts with an empty line, then a title line and two header lines prefixed with
        // #.
        file.WriteLine("");
        file.WriteLine("#### BSIv3 - Not default list");
        file.WriteLine("# InterfaceRelease: {0}", System.Windows.Forms.Application.ProductVersion.ToString());
        // DateTime.Now.ToString formats with the current culture.
        file.WriteLine("# List created on: {0}", System.DateTime.Now.ToString());
        file.WriteLine();
        for (int k = 0; k < Net.Targets.Length; ++k)
        {
            file.WriteLine("# {0}", Net.Targets[k].Name);
            file.WriteLine("# BtlVer = {0}", Net.Targets[k].ConfData.BtlRel.ToString());
            file.WriteLine("# AplVer = {0}", Net.Targets[k].ConfData.AplRel.ToString());
            file.WriteLine("# AplRepo = {0}", Net.Targets[k].ConfData.AplRepo.ToString());
            // The CRC is written as hex padded to at least four digits, so 0xAF becomes 0x00AF.
            file.WriteLine("# AplCrc = {0}", string.Format("0x{0:X4}", Net.Targets[k].ConfData.AplCrc));
            file.WriteLine();
        }
        file.WriteLine();
        // Fields are separated by semicolons. Each cell, the last one included, is followed by ";
        // ".
        file.WriteLine("Parameter; Default; Value");
        // Exports GuiData, not the grid, so rows removed by a restore are also missing from the
        // file.
        for (int j = 0; j < GuiData.Count; ++j)
        {
            for (int k = 0; k < GuiData[j].Cells.Length; ++k)
            {
                // Cell text is written unquoted, so multi-line curve cells span several lines in
                // the file.
                file.Write(GuiData[j].Cells[k]);
                file.Write("; ");
            }
            file.WriteLine();
        }
        file.Close();

        System.Windows.Forms.MessageBox.Show("The list has beed exported to file\r\n" + dialog.FileName, "Completed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }

    private void SetDefButton_Click(object sender, EventArgs e)
    {
        // The com object is set only through Connect, and is needed to write to the unit.
        if (this.MCom == null)
        {
            LOG.Error("Unable to set default: target is disconnected");
            MessageBox.Show("Unable to set default: target is disconnected", "Target error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        // With nothing selected, the loop below adds no rows.
        if (this.ParamView.SelectedRows == null)
            return;

        // The rows are copied into a list so they can later be removed from the grid without
        // changing the collection being walked.
        List<DataGridViewRow> selectedRows = new List<DataGridViewRow>();
        foreach (DataGridViewRow row in this.ParamView.SelectedRows)
            selectedRows.Add(row);

        this.WriteDefaultValueToTarget(selectedRows);
    }

    /// <summary>
    /// Builds one Param per selected row, with all of its words set to default, and writes them in
    /// one batch. Rows are dropped from the grid and from GuiData only when the write result
    /// confirms their descriptor.
    /// </summary>
    private void WriteDefaultValueToTarget(List<DataGridViewRow> rows)
    {
        List<Param> pars = new List<Param>();
        for (int j = 0; j < rows.Count; ++j)
        {
            // Rows without a NotDefEntry tag are left out of pars, so they cannot be confirmed
            // later.
            if (!(rows[j].Tag is NotDefEntry))
                continue;
            NotDefEntry nde = (NotDefEntry)rows[j].Tag;
            Param par = new Param();
            par.Desc = nde.Desc;
            // One Param carries every word the descriptor uses, so pairs, curves and strings are
            // restored as a whole.
            ushort[] numbers = par.Desc.GetNumbers();
            // The data is taken from ParamDatas of TargetN, in the table given by the descriptor.
            byte tab = par.Desc.Table;
            par.Data = new Norlania.Com.ComV3.ParamData[numbers.Length];
            for (int k = 0; k < numbers.Length; ++k)
            {
                par.Data[k] = this.Root.ParamDatas[TargetN][tab][numbers[k]];
                // This changes the shared ParamDatas entry in place before the write, so the
                // cached value already shows the default.
                par.Data[k].Value = par.Data[k].Default;
            }
            pars.Add(par);
        }

        // ParamDatas is passed along with the list. r reports a basic error flag and which user
        // parameters were confirmed.
        Param.WriteParListRes r = Param.WriteParList(this.AppSet, this.Net, this.MCom, pars, this.Root.ParamDatas);

        // A basic error means no row counts as written, and none is removed.
        if (!r.BasicError)
        {
            if (r.UserPars.Count != r.UserParsOk.Count)
            {
                // A partial write is reported, and only the confirmed rows are removed below.
                MessageBox.Show(string.Format("Written {0}/{1} params", r.UserParsOk.Count, r.UserPars.Count), "Cannot write parameter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            // Walks the same selected rows again. UserParsOkContains matches on the descriptor.
            for (int j = 0; j < rows.Count; ++j)
            {
                NotDefEntry nde = (NotDefEntry)rows[j].Tag;
                if (r.UserParsOkContains(nde.Desc))
                {
                    // Removes the first entry equal to the tag, then the row itself, so GuiData
                    // and the grid stay in step.
                    GuiData.Remove(nde);
                    ParamView.Rows.Remove(rows[j]);
                }
            }

        }
        else
        {
            // The rows stay in place, although their cached ParamDatas values were already set to
            // default above.
            MessageBox.Show("Cannot restore selected parameters", "Write error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // REFRESH
    private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Restarts the scan, which clears the grid first.
        this.StartRefresh();
    }

    // DISPOSE
    protected override void Dispose(bool disposing)
    {
        // Disposes the component container when one exists, then lets the base form dispose its
        // controls.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    // DESIGNER
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.TableLayoutPanel table;
    private System.Windows.Forms.Label InfoLabel;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripDropDownButton MenuButton;
    private System.Windows.Forms.ToolStripMenuItem exportToCSVToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem setParameterToDefaultToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    /// <summary>
    /// Read-only grid with full-row selection, so SelectedRows yields whole rows for restoring
    /// defaults.
    /// </summary>
    private System.Windows.Forms.DataGridView ParamView;
    private System.Windows.Forms.DataGridViewTextBoxColumn ParCol;
    private System.Windows.Forms.DataGridViewTextBoxColumn DefaultCol;
    private System.Windows.Forms.DataGridViewTextBoxColumn ValueCol;
    /// <summary>
    /// Visible only while a scan runs. The worker sets its value.
    /// </summary>
    private System.Windows.Forms.ToolStripProgressBar OpProgress;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.PictureBox LogoBox;
    private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;



    /// <summary>
    /// Builds a toolbar on top, with the menu button and the right-aligned progress bar, and a
    /// table below it holding the logo and info label, the grid, and OkButton. The menu offers Set
    /// selected to default (Ctrl+D), Refresh (Ctrl+R) and Export to CSV, wired to the handlers
    /// above. OkButton starts as Abort and is the form's AcceptButton, so Enter triggers it too.
    /// </summary>
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParamNotDefForm));
            this.OkButton = new System.Windows.Forms.Button();
            this.table = new System.Windows.Forms.TableLayoutPanel();
            this.ParamView = new System.Windows.Forms.DataGridView();
            this.ParCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DefaultCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ValueCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.LogoBox = new System.Windows.Forms.PictureBox();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.MenuButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.setParameterToDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToCSVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OpProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParamView)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.OkButton.AutoSize = true;
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OkButton.Location = new System.Drawing.Point(4, 368);
            this.OkButton.Margin = new System.Windows.Forms.Padding(4);
            this.OkButton.Name = "OkButton";
            this.OkButton.Padding = new System.Windows.Forms.Padding(5);
            this.OkButton.Size = new System.Drawing.Size(100, 45);
            this.OkButton.TabIndex = 0;
            this.OkButton.Text = "&Abort";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // table
            // 
            this.table.ColumnCount = 2;
            this.table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.table.Controls.Add(this.OkButton, 0, 2);
            this.table.Controls.Add(this.ParamView, 0, 1);
            this.table.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.table.Dock = System.Windows.Forms.DockStyle.Fill;
            this.table.Location = new System.Drawing.Point(0, 32);
            this.table.Margin = new System.Windows.Forms.Padding(4);
            this.table.Name = "table";
            this.table.RowCount = 3;
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.table.Size = new System.Drawing.Size(586, 417);
            this.table.TabIndex = 1;
            // 
            // ParamView
            // 
            this.ParamView.AllowUserToAddRows = false;
            this.ParamView.AllowUserToDeleteRows = false;
            this.ParamView.AllowUserToResizeRows = false;
            this.ParamView.AlternatingRowsDefaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle()
            {
                BackColor = System.Drawing.Color.LightGray
            }
            ;
            this.ParamView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.ParamView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.ParamView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ParamView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ParCol,
            this.DefaultCol,
            this.ValueCol});
            this.table.SetColumnSpan(this.ParamView, 2);
            this.ParamView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ParamView.Location = new System.Drawing.Point(4, 44);
            this.ParamView.Margin = new System.Windows.Forms.Padding(4);
            this.ParamView.Name = "ParamView";
            this.ParamView.ReadOnly = true;
            this.ParamView.RowHeadersVisible = false;
            this.ParamView.RowHeadersWidth = 51;
            this.ParamView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ParamView.Size = new System.Drawing.Size(578, 316);
            this.ParamView.TabIndex = 1;
            // 
            // ParCol
            // 
            this.ParCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ParCol.DefaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle()
            {
                Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft
            }
            ;
            this.ParCol.HeaderText = "Parameter";
            this.ParCol.MinimumWidth = 6;
            this.ParCol.Name = "ParCol";
            this.ParCol.ReadOnly = true;
            // 
            // DefaultCol
            // 
            this.DefaultCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.DefaultCol.DefaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle()
            {
                Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter, WrapMode = System.Windows.Forms.DataGridViewTriState.True
            }
            ;
            this.DefaultCol.HeaderText = "Default";
            this.DefaultCol.MinimumWidth = 6;
            this.DefaultCol.Name = "DefaultCol";
            this.DefaultCol.ReadOnly = true;
            this.DefaultCol.Width = 66;
            // 
            // ValueCol
            // 
            this.ValueCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.ValueCol.DefaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle()
            {
                Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter, WrapMode = System.Windows.Forms.DataGridViewTriState.True
            }
            ;
            this.ValueCol.HeaderText = "Value";
            this.ValueCol.MinimumWidth = 6;
            this.ValueCol.Name = "ValueCol";
            this.ValueCol.ReadOnly = true;
            this.ValueCol.Width = 59;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.table.SetColumnSpan(this.flowLayoutPanel1, 2);
            this.flowLayoutPanel1.Controls.Add(this.LogoBox);
            this.flowLayoutPanel1.Controls.Add(this.InfoLabel);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(586, 40);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // LogoBox
            // 
            this.LogoBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.LogoBox.Image = global::Norlania.Properties.Resources.Copy;
            this.LogoBox.Location = new System.Drawing.Point(4, 4);
            this.LogoBox.Margin = new System.Windows.Forms.Padding(4);
            this.LogoBox.Name = "LogoBox";
            this.LogoBox.Size = new System.Drawing.Size(32, 32);
            this.LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.LogoBox.TabIndex = 5;
            this.LogoBox.TabStop = false;
            // 
            // InfoLabel
            // 
            this.InfoLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.InfoLabel.AutoSize = true;
            this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InfoLabel.Location = new System.Drawing.Point(47, 12);
            this.InfoLabel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(21, 15);
            this.InfoLabel.TabIndex = 2;
            this.InfoLabel.Text = "<>";
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuButton,
            this.OpProgress});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(586, 32);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // MenuButton
            // 
            this.MenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.MenuButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setParameterToDefaultToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.toolStripSeparator3,
            this.exportToCSVToolStripMenuItem});
            this.MenuButton.Image = global::Norlania.Properties.Resources.List;
            this.MenuButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.MenuButton.Name = "MenuButton";
            this.MenuButton.Padding = new System.Windows.Forms.Padding(5);
            this.MenuButton.ShowDropDownArrow = false;
            this.MenuButton.Size = new System.Drawing.Size(34, 29);
            // 
            // setParameterToDefaultToolStripMenuItem
            // 
            this.setParameterToDefaultToolStripMenuItem.Image = global::Norlania.Properties.Resources.Write;
            this.setParameterToDefaultToolStripMenuItem.Name = "setParameterToDefaultToolStripMenuItem";
            this.setParameterToDefaultToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Control)));
            this.setParameterToDefaultToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.setParameterToDefaultToolStripMenuItem.Text = "Set selected to default";
            this.setParameterToDefaultToolStripMenuItem.Click += new System.EventHandler(this.SetDefButton_Click);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Image = global::Norlania.Properties.Resources.Refresh2;
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control)));
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.refreshToolStripMenuItem.Text = "Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(237, 6);
            // 
            // exportToCSVToolStripMenuItem
            // 
            this.exportToCSVToolStripMenuItem.Image = global::Norlania.Properties.Resources.Save;
            this.exportToCSVToolStripMenuItem.Name = "exportToCSVToolStripMenuItem";
            this.exportToCSVToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.exportToCSVToolStripMenuItem.Text = "Export to CSV";
            this.exportToCSVToolStripMenuItem.Click += new System.EventHandler(this.SaveListButton_Click);
            // 
            // OpProgress
            // 
            this.OpProgress.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.OpProgress.Name = "OpProgress";
            this.OpProgress.Size = new System.Drawing.Size(225, 29);
            this.OpProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // ParamNotDefForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(586, 449);
            this.Controls.Add(this.table);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(480, 320);
            this.Name = "ParamNotDefForm";
            this.Text = "VALUE vs DEFAULT parameter compare";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParamView)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

    }
}
