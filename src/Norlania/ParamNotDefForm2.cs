/*
 * Lists the parameters whose current value differs from their default, for one target or, when
 * ProjectFuseTargets is set, for every target. StartRefresh runs DoDownloadAndCheck on a worker
 * task: it reads the values in batches through Com3Obj and fills GuiData with NotDefEntry rows,
 * and the UI thread then copies those rows into ParamView. Each grid row keeps its NotDefEntry in
 * Tag, so "Set selected to default" can find the descriptor, write defaults and drop the rows that
 * were confirmed. The export handler writes GuiData to a file, and closing the form sets
 * download_abort_req, which stops the worker after its current batch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Norlania.Com;
using static Norlania.Com.ComV3;
using Norlania.Com.FrameTransport;

namespace Norlania {
    internal partial class ParamNotDefForm2 : Form {

        /// <summary>
        /// One result row: Cells holds the name, default text and value text in grid column order,
        /// and Desc is the descriptor used later to write the default back. As a struct it is
        /// compared field by field, so List.Remove matches the entry holding the same Cells array
        /// reference and the same Desc.
        /// </summary>
        struct NotDefEntry
        {
            public object[] Cells;
            public ParamDesc Desc;
            public NotDefEntry(object[] o, ParamDesc d)
            {
                Cells = o;
                Desc = d;
            }

        }

        /// <summary>
        /// Filled by the worker task inside DoDownloadAndCheck and read on the UI thread only after
        /// that task finishes, or by the menu handlers. StartRefresh clears it before a new
        /// download starts.
        /// </summary>
        List<NotDefEntry> GuiData = new List<NotDefEntry>();

        MainForm2 Root;
        int TargetN;
        /// <summary>
        /// Volatile because FormClosed sets it on the UI thread while the worker loop polls it
        /// between read batches.
        /// </summary>
        volatile bool download_abort_req;

        public ParamNotDefForm2(MainForm2 root, int target_n)
        {
            InitializeComponent();
            Icon = MainForm2.GlobalIcon;
            Root = root;
            TargetN = target_n;

            // The title reflects the connection state only when the form is constructed; a later
            // refresh does not update it.
            if (Com3Obj.IsConnected()) {
                Text = "ONLINE VALUE <-> DEFAULT parameter compare";
            } else {
                Text = "OFFLINE VALUE <-> DEFAULT parameter compare";
            }

            // Any download still running stops at its next abort check instead of going on to
            // touch a closed form.
            FormClosed += (object sender, FormClosedEventArgs args)=>{
                download_abort_req = true;
            };


            for (int i = 0; i < ParamView.Columns.Count; ++i) {
                ParamView.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            // The form starts downloading as soon as it is created, so the caller does not need to
            // trigger the first load.
            StartRefresh();
        }

        void StartRefresh()
        {
            InfoLabel.Text = "";

            // The menu stays disabled while the worker runs, so Refresh, export and write-back
            // cannot run at the same time as GuiData is being filled.
            MenuButton.Enabled = false;

            OpProgress.Visible = true;

            ParamView.Rows.Clear();
            GuiData.Clear();

            System.Threading.Tasks.Task.Run(() => {


                // Cleared at the start of every run, so an abort flag left over from an earlier
                // run does not end this one at once.
                download_abort_req = false;
                try {
                    bool success = DoDownloadAndCheck();
                    ControlUtils.InvokeIfReq(this, () => {
                        OpProgress.Visible = false;
                        // Cleared again here because the grid may have been changed between the
                        // start of the refresh and its completion.
                        ParamView.Rows.Clear();
                        if (success) {
                            for (int i = 0; i < GuiData.Count; ++i) {
                                int r = ParamView.Rows.Add(GuiData[i].Cells);
                                // The entry stored in Tag is what SetDefButton_Click and
                                // WriteDefaultValueToTarget read back from the selected rows.
                                ParamView.Rows[r].Tag = GuiData[i];
                            }

                            // The label names the user level of TargetN only, even when all
                            // targets were scanned.
                            byte userlevel = Root.Net.Targets[TargetN].StatusData.UserLevel;
                            string ul_name = Root.GetUlNames()[userlevel];
                            InfoLabel.Text = "Not default parameters list for user level '" + ul_name + "'";

                            LOG.Info("ParamNotDef: Download completed");
                        } else {
                            LOG.Info("ParamNotDef: Download aborted");
                        }

                        OkButton.Text = "&Close";
                        MenuButton.Enabled = true;

                    });
                } catch (Exception ex) {
          
                    // Read errors thrown by DoDownloadAndCheck arrive here and are shown in
                    // InfoLabel. Any exception raised while updating the controls in this handler
                    // is ignored.
                    ControlUtils.InvokeIfReq(this, () => {
                        LOG.Error("ParamNotDefForm2: " + ex.Message, ex);
                        try
                        {
                            InfoLabel.Text = "Error:" + ex.Message;
                            OpProgress.Visible = false;
                            OkButton.Text = "&Close";
                            MenuButton.Enabled = true;
                        }
                        catch
                        {

                        }
                    });
                }
            });
        }


        /// <summary>
        /// Returns true once every selected target and table has been read and compared, and false
        /// as soon as an abort is seen. It throws on the first failed read, and GuiData then holds
        /// only the entries found up to that point.
        /// </summary>
        bool DoDownloadAndCheck()
        {
            ParamDescList[,] par_descs = Root.ParManager.Desc;
            ParamData[][][] par_datas = Root.ParManager.Datas;

            int progress = 0;

            for (int t = 0; t < Root.Net.Targets.Length; ++t) {

                // With ProjectFuseTargets set, every target is scanned; otherwise only the target
                // this form was opened for.
                if (Root.AppSet.ProjectFuseTargets || t == TargetN) {

                    Target.Target target = Root.Net.Targets[t];

                    byte userlevel = target.StatusData.UserLevel;
                    string ul_name = Root.GetUlNames()[userlevel];
                    uint par_tables = par_descs[t, Root.Language].GetTableN();
                    for (byte table = 0;table < par_tables; ++table) {

                        // Sorting makes runs of consecutive indices adjacent, so the batching loop
                        // below can read each run with one request.
                        List<UInt16> par_list = par_descs[t, Root.Language].GetParamIdxList(t, userlevel, table);
                        par_list.Sort();

                        // Groups consecutive indices into batches of at most WorkingReadParN.
                        // Example: the list [5,6,7,9] with a limit of 3 gives a read of 3 starting
                        // at 5, then a read of 1 starting at 9. If the limit is 1 or less, npar
                        // stays 1.
                        for (int i = 0; i < par_list.Count;) {
                            UInt16 start = par_list[i];
                            byte npar = 1;
                            for (; npar < Root.AppSet.WorkingReadParN; ++npar) {
                                if (i + npar >= par_list.Count || par_list[i + npar] != start + npar) break;
                            }

                            // Each batch's values go into par_datas[t][table], which the compare
                            // pass below reads. The second delegate returns OK unconditionally.
                            ReplyResult r = Com3Obj.ExecLockedEx(
                                delegate (ComV3 com) { return target.Param_ReadData(com, 31, start, npar, table, par_datas[t][table]); },
                                delegate () { return ReplyResult.OK; }
                                );
                            if (r != ReplyResult.OK) {
                                throw new Exception(string.Format("Can't read P{0:d3} (r={1})", start, r));
                            }

                            i += npar;

                            int par_n = par_list.Count;
                            // Progress is measured within the current table's list. For example,
                            // 50 of 200 gives 25%. The form's shared counter is not reset per
                            // table, so the bar drops back when the next table starts.
                            int p = (int)Math.Round(((100.0 * i) / par_n));
                            if (p > 100) p = 100;
                            if (progress != p) {
                                progress = p;
                                // A copy of i is taken so the UI lambda shows this batch's count
                                // even though i keeps changing.
                                int par_i = i;
                                ControlUtils.InvokeIfReq(this, () => {
                                    OpProgress.Value = progress;
                                    InfoLabel.Text = string.Format("Checking not default for user level '{0}'\r\n{1}/{2} parameters ({3}%)", ul_name, par_i, par_n, progress);
                                });
                            }

                            if (download_abort_req) return false;

                        }


                        // Runs after all reads for this table are done and compares every
                        // descriptor that belongs to the table.
                        ParamDescList pr = par_descs[t, Root.Language];
                        for (int i = 0; i < pr.Count; ++i) {
                            ParamDesc pd = pr[i];
                            if (pd.Table == table) {
                                string name = pd.FormatPathName();
                                ParamData[] pp = par_datas[t][table];

                                switch (pd.Kind) {
                                    default:
                                        break;

                                    case ParamDesc.DisplayKind.Numeric:
                                    case ParamDesc.DisplayKind.List:
                                    case ParamDesc.DisplayKind.Bitfield: {

                                            ParamData p = pp[pd.NumberLo];
                                        // A missing entry means no data is held for that index, so
                                        // the parameter is skipped rather than reported.
                                        if (p == null) break;
                                        if (p.Value == p.Default) break;
                                        object[] o = new object[3] { name, pd.FormatValue(p.Default), pd.FormatValue(p.Value) };
                                        LOG.Info(string.Format("{0}: DFL={1} VALUE={2}", o[0], o[1], o[2]));
                                        GuiData.Add(new NotDefEntry(o, pd));
                                        break;
                                    }

                                    // A two-word parameter spread over NumberLo and NumberHi is
                                    // reported if either word differs from its default.
                                    case ParamDesc.DisplayKind.Numeric2: {
                                        ParamData pl = pp[pd.NumberLo];
                                        ParamData ph = pp[pd.NumberHi];
                                        if (pl == null || ph == null) break;
                                        if (pl.Value == pl.Default && ph.Value == ph.Default) break;
                                        object[] o = new object[3] { name, pd.FormatValue2(pl.Default, ph.Default), pd.FormatValue2(pl.Value, ph.Value) };
                                        LOG.Info(string.Format("{0}: DFL={1} VALUE={2}", o[0], o[1], o[2]));
                                        GuiData.Add(new NotDefEntry(o, pd));
                                        break;
                                    }

                                    // GraphXY compares both the X and the Y parameter of each
                                    // point. Graph compares only Y, because its X positions come
                                    // from the fixed pd.XValues.
                                    case ParamDesc.DisplayKind.Graph:
                                    case ParamDesc.DisplayKind.GraphXY: {
                                    bool alleq = true;
                                        for (int n = 0; n < pd.NPoints; ++n) {
                                            if (pd.Kind == ParamDesc.DisplayKind.GraphXY) {
                                                ParamData px = pp[pd.XNumbers[n]];
                                                if (px != null && px.Value != px.Default) {
                                                    alleq = false;
                                                    break;
                                                }
                                                
                                        }
                                            ParamData py = pp[pd.YNumbers[n]];
                                            if (py != null && py.Value != py.Default) {
                                                alleq = false;
                                                break;
                                            }
                                    }
                                        if (alleq) break;

                                    // Builds one "[x, y]" line per point, joined by CRLF, with "-"
                                    // for a point whose data is missing. For example, two points
                                    // give "[0, 10]\r\n[5, 20]", which the wrapping columns set in
                                    // the designer show on two lines.
                                    StringBuilder gve = new StringBuilder();
                                    StringBuilder gde = new StringBuilder();
                                    for (int n = 0; n < pd.NPoints; ++n) {
                                        if (pd.Kind == ParamDesc.DisplayKind.GraphXY) {
                                            ParamData px = pp[pd.XNumbers[n]];
                                            ParamData py = pp[pd.YNumbers[n]];
                                            gve.Append("[" + (px != null ? pd.FormatXValue(px.Value) : "-") + ", " + (py != null ? pd.FormatYValue(py.Value) : "-") + "]");
                                            gde.Append("[" + (px != null ? pd.FormatXValue(px.Default) : "-") + ", " + (py != null ? pd.FormatYValue(py.Default) : "-") + "]");
                                        } else {
                                            ParamData py = pp[pd.YNumbers[n]];
                                            gve.Append("[" + pd.FormatXValue((uint)pd.XValues[n]) + ", " + (py != null ? pd.FormatYValue(py.Value) : "-") + "]");
                                            gde.Append("[" + pd.FormatXValue((uint)pd.XValues[n]) + ", " + (py != null ? pd.FormatYValue(py.Default) : "-") + "]");
                                        }

                                        if(n<pd.NPoints-1)
                                        {
                                            gve.Append("\r\n");
                                            gde.Append("\r\n");
                                        }
                                    }

                                    object[] o = new object[3] { name, gde.ToString(), gve.ToString() };
                                    LOG.Info(string.Format("{0}: DFL={1}, VALUE={2}", o[0], o[1], o[2]));
                                    GuiData.Add(new NotDefEntry(o, pd));
                                    break;
                                    }

                                    // A text parameter spans several indices. Missing entries
                                    // leave 0 in both arrays, so they count as equal.
                                    case ParamDesc.DisplayKind.String: {
                                    ushort[] n = pd.GetNumbers();
                                    uint[] val = new uint[n.Length];
                                    uint[] dlf = new uint[n.Length];
                                    bool alleq = true;
                                    for (int c = 0; c < n.Length; ++c) {
                                        ParamData p = pp[n[c]];
                                        if (p == null) continue;
                                        val[c] = p.Value;
                                        dlf[c] = p.Default;
                                        if (val[c] != dlf[c]) alleq = false;
                                    }
                                    if ( ! alleq) {
                                        object[] o = new object[3] { name, pd.FormatValueStr(dlf), pd.FormatValueStr(val) };
                                        LOG.Info(string.Format("{0}: DFL={1} VALUE={2}", o[0], o[1], o[2]));
                                        GuiData.Add(new NotDefEntry(o, pd));
                                    }

                                    break;
                                    }
                                }

                            }
                        }

                    }
                }
            }
            return true;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Closing the form also raises FormClosed, which stops any download still running.
            Close();
        }

        /// <summary>
        /// Writes the header and then GuiData, not the grid, so rows already restored to default
        /// are left out. Cells are separated by "; " and each line ends with that separator.
        /// </summary>
        private void SaveListButton_Click(object sender, EventArgs e)
        {


            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "NotDefaultParams.csv";
            sfd.Filter = ("Comma separated value (*.csv)|*.csv|All files (*.*)|*.*");
            sfd.InitialDirectory = Environment.CurrentDirectory;
            if (sfd.ShowDialog() != DialogResult.OK) {
                LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, "Not default list export aborted");
                return;
            }

            try {
                using (TextWriter txt = new StreamWriter(sfd.FileName)) {
                    txt.WriteLine("");
                    txt.WriteLine("#### BSIv3 - Not default list");
                    txt.WriteLine("# InterfaceRelease: {0}", Application.ProductVersion.ToString());
                    txt.WriteLine("# List created on: {0}", DateTime.Now.ToString());
                    txt.WriteLine();

                    // Target info is written for every target, whether or not it was scanned.
                    for (int t = 0; t < Root.Net.Targets.Length; ++t) {
                        Target.Target target = Root.Net.Targets[t];
                        txt.WriteLine("# {0}", target.Name);
                        txt.WriteLine("# BtlVer = {0}", target.ConfData.BtlRel.ToString());
                        txt.WriteLine("# AplVer = {0}", target.ConfData.AplRel.ToString());
                        txt.WriteLine("# AplRepo = {0}", target.ConfData.AplRepo.ToString());
                        txt.WriteLine("# AplCrc = {0}", string.Format("0x{0:X4}", target.ConfData.AplCrc));
                        txt.WriteLine();
                    }

                    txt.WriteLine();
                    txt.WriteLine("Parameter; Default; Value");

                    for (int i = 0; i < GuiData.Count; i++) {
                        for (int j = 0; j < GuiData[i].Cells.Length; ++j) {
                            txt.Write(GuiData[i].Cells[j]);
                            txt.Write("; ");
                        }
                        txt.WriteLine();
                    }

                }
            } catch (Exception ex) {
                LOG.Error("Not default list export: cannot save " + sfd.FileName, ex);
                MessageBox.Show("Unable to save file " + sfd.FileName + "\r\n" + ex.Message, "Export error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            MessageBox.Show("The list has been exported to file\r\n" + sfd.FileName, "Completed", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void SetDefButton_Click(object sender, EventArgs e)
        {
            List<DataGridViewRow> v = new List<DataGridViewRow>();
            foreach (DataGridViewRow r in ParamView.SelectedRows) {
                v.Add(r);
            }

            // With no rows selected, nothing is written.
            if (v.Count == 0) return;

            WriteDefaultValueToTarget(v);

        }

        /// <summary>
        /// Builds one Param per selected row, writes them in a single WriteParList call and removes
        /// only the rows whose parameters are reported as written.
        /// </summary>
        void WriteDefaultValueToTarget(List<DataGridViewRow> rows)
        {
            ParamData[][][] par_datas = Root.ParManager.Datas;

            List<Param> par_list = new List<Param>();

            for (int i = 0; i < rows.Count; ++i) {
                if (rows[i].Tag is NotDefEntry) {
                    NotDefEntry nde = (NotDefEntry)rows[i].Tag;
                    Param pm = new Param();
                    pm.Desc = nde.Desc;
                    UInt16[] numbers = pm.Desc.GetNumbers();
                    byte table = pm.Desc.Table;
                    pm.Data = new ParamData[numbers.Length];
                    for (int j = 0; j < numbers.Length; j++) {
                        // The entries taken from par_datas are the shared ParManager objects, so
                        // setting Value to Default changes that shared data in place, before and
                        // regardless of the write result.
                        pm.Data[j] = par_datas[pm.Desc.TargetN][table][numbers[j]];
                        if (pm.Data[j] != null)
                            pm.Data[j].Value = pm.Data[j].Default;
                    }
                    par_list.Add(pm);
                }
            }

            // The second delegate returns a result that lists every parameter as written and does
            // not set BasicError.
            Param.WriteParListRes res = Com3Obj.ExecLockedEx(
                delegate (ComV3 com) { return Param.WriteParList(Root.AppSet, Root.Net, com, par_list, par_datas); },
                delegate () { return new Param.WriteParListRes() { UserPars = par_list, UserParsOk = new List<Param>(par_list) }; }
            );

            if (!res.BasicError) {

                // Shows a partial write, for example "Written 2/3 params" when one parameter
                // failed.
                if (res.UserPars.Count != res.UserParsOk.Count) {
                    MessageBox.Show(string.Format("Written {0}/{1} params", res.UserParsOk.Count, res.UserPars.Count),
                        "Cannot write parameter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                for (int i = 0; i < rows.Count; ++i) {
                    if (rows[i].Tag is NotDefEntry) {
                        NotDefEntry nde = (NotDefEntry)rows[i].Tag;
                        // Rows whose parameter is not in UserParsOk stay in the grid and in
                        // GuiData, so they can be retried.
                        if (res.UserParsOkContains(nde.Desc)) {
                            // The same NotDefEntry value from the Tag matches the GuiData item by
                            // field equality.
                            GuiData.Remove(nde);
                            ParamView.Rows.Remove(rows[i]);
                        }
                    }
                }

            } else {
                MessageBox.Show("Cannot restore selected parameters", "Write error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clears the grid and downloads again using the same target and user level lookup.
            StartRefresh();
        }
    }
}
