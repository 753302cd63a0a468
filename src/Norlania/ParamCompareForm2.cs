/*
 * Compares parameter values read from a target device with those loaded from a parameter file, and
 * lists only the parameters that differ in a grid. The constructor indexes the file parameters by
 * path name and calls StartRefresh, which runs DoDownloadAndCheck on a worker task. That method
 * reads the target in batches of contiguous ids into the shared ParManager data arrays, then adds
 * one GuiData entry per mismatch. When the task ends, GuiData is copied into ParamView on the UI
 * thread, and each row is tagged with its entry. The menu can then write the file values of the
 * selected rows to the target, which removes the written rows, or export the list to CSV.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Norlania.Com;

namespace Norlania
{
    /// <summary>
    /// Finestra di comparazione tra i valori sul target e quelli del file .param caricato sulla GUI
    /// </summary>
    partial class ParamCompareForm2 : Form
    {
        /// <summary>
        /// Mismatch entries filled by the worker task and later copied into the grid. Each Cells
        /// array holds the key, the file value and the target value, in the column order Param,
        /// File, Target. MenuButton stays disabled while the task fills the list, so export and
        /// write only ever see a finished list.
        /// </summary>
        List<ParCompEntry> GuiData = new List<ParCompEntry>();
        /// <summary>
        /// File parameters keyed by ParamDesc.FormatPathName. DoDownloadAndCheck and
        /// WriteValueToTarget build the same key from a descriptor to find the matching file value.
        /// </summary>
        Dictionary<string, Param> FileParams = new Dictionary<string, Param>();
        MainForm2 Root;
        /// <summary>
        /// Index of the single target to compare. It is ignored in favour of all targets when
        /// AppSet.ProjectFuseTargets is set.
        /// </summary>
        int TargetN;
        /// <summary>
        /// Set when the form closes and cleared at the start of each run. DoDownloadAndCheck checks
        /// it after every batch read and returns false when it is set.
        /// </summary>
        bool download_abort_req;

        /// <summary>
        /// One grid row: the display cells plus the descriptor. WriteValueToTarget uses the
        /// descriptor to rebuild the FileParams key and to match it against the written parameters.
        /// </summary>
        struct ParCompEntry
        {
            public object[] Cells;
            public ParamDesc Desc;
            public ParCompEntry(object[] o, ParamDesc d)
            {
                Cells = o;
                Desc = d;
            }
        }

        /// <summary>
        /// Inizializzazione della finestra. Oltre all'inizializzazione, lancia l'operazione.
        /// </summary>
        /// <param name="file_params">Lista dei parametri caricati dal file</param>
        public ParamCompareForm2(List<Param> file_params, MainForm2 root, int target_n)
        {
            InitializeComponent();

            Icon = MainForm2.GlobalIcon;
            Root = root;
            TargetN = target_n;

            // The title reflects the connection state only at construction time; a later refresh
            // does not update it.
            if (Com3Obj.IsConnected())
            {
                Text = "ONLINE <-> FILE parameter compare";
            }
            else
            {
                Text = "OFFLINE <-> FILE parameter compare";
            }

            foreach (Param p in file_params)
            {
                // Dictionary.Add throws on a duplicate key, so two file parameters with the same
                // path name make construction fail.
                FileParams.Add(p.Desc.FormatPathName(), p);
            }

            // Closing the form, including through OkButton, raises the abort flag, so a running
            // download stops after its current batch.
            this.FormClosed += (object sender, FormClosedEventArgs args) => { download_abort_req = true; };

            for (int i = 0; i < ParamView.Columns.Count; i++)
            {
                ParamView.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            // The first comparison starts at once, so the form opens with an empty grid and a
            // visible progress bar.
            StartRefresh();
        }

        /// <summary>
        /// Resets the view and starts the read-and-compare on a thread-pool task. The grid and
        /// GuiData are cleared on the calling thread before the task starts. Every control update
        /// made from the task goes through ControlUtils.InvokeIfReq.
        /// </summary>
        private void StartRefresh()
        {
            InfoLabel.Text = "";
            MenuButton.Enabled = false;
            OpProgress.Visible = true;
            ParamView.Rows.Clear();
            GuiData.Clear();

            System.Threading.Tasks.Task.Run(() =>
            {
                download_abort_req = false;

                try
                {
                    // Runs entirely on the worker thread. A read failure throws and lands in the
                    // catch below, while a false result means the form was closed during the run.
                    bool success = DoDownloadAndCheck();
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        OpProgress.Visible = false;
                        ParamView.Rows.Clear();
                        if (success)
                        {
                            for (int i = 0; i < GuiData.Count; i++)
                            {
                                // Rows.Add(object[]) fills cells in column order. Index i matches
                                // the new row because the grid was just emptied and rows are
                                // appended in order, so each Tag stores the same entry that
                                // GuiData holds.
                                ParamView.Rows.Add(GuiData[i].Cells);
                                ParamView.Rows[i].Tag = GuiData[i];
                            }
                            //Visualizzo quale UL ho appena controllato
                            int n_target = TargetN; // decide da menù
                            // With fused targets every target was compared, and the label reports
                            // the user level of target 0.
                            if (Root.AppSet.ProjectFuseTargets)
                            {
                                n_target = 0;
                            }
                            byte ul = Root.Net.Targets[n_target].StatusData.UserLevel;
                            // GetUlNames is indexed with the raw user-level byte read from the
                            // target status.
                            string ul_name = Root.GetUlNames()[ul];
                            InfoLabel.Text = "Parameters list for user level '" + ul_name + "'";
                            LOG.Info("Download completed");
                        }
                        else
                        {
                            LOG.Info("Download aborted");
                        }
                        OkButton.Text = "&Close";
                        MenuButton.Enabled = true;
                    });
                }
                catch (Exception e)
                {
                    // Error path: the exception message is shown in InfoLabel. MenuButton is not
                    // re-enabled here, so Refresh, write and export remain unavailable.
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        LOG.Error("ParamCompareForm: " + e.Message, e);
                        // Any exception raised while updating the controls here is swallowed.
                        try
                        {
                            InfoLabel.Text = "Error:" + e.Message;
                            OpProgress.Visible = false;
                            OkButton.Text = "Close";
                        }
                        catch { }
                    }); /* END ControlUtils.InvokeIfReq ON ERROR */
                }
            });

        }



        /// <summary>
        /// Reads every parameter visible at the target's current user level, table by table, then
        /// compares each descriptor of that table with its file value and appends mismatches to
        /// GuiData. Returns true when all selected targets are finished and false on abort; read
        /// errors throw.
        /// </summary>
        private bool DoDownloadAndCheck()
        {
            ParamDescList[,] par_descs = Root.ParManager.Desc;
            ComV3.ParamData[][][] par_datas = Root.ParManager.Datas;
            int progress = 0;

            for (int i = 0; i < Root.Net.Targets.Length; i++)
            {
                // Without target fusion only TargetN is processed. Otherwise every target is read
                // and compared in turn.
                if (Root.AppSet.ProjectFuseTargets == false && i != TargetN)
                {
                    continue;
                }
                Target.Target t = Root.Net.Targets[i];
                byte ul = t.StatusData.UserLevel;
                string ul_name = Root.GetUlNames()[ul];
                //Inserisco ALL parametri nella variabile GuiData (verranno tutti confrontati con quelli da file)
                //Scarico per OGNI user level i parametri dal target. Per ogni tabella (0,1,2)
                uint n_table = par_descs[i, Root.Language].GetTableN();
                for (byte table = 0; table < n_table; table++)
                {
                    // Only ids returned for the target's current user level are read. Sorting
                    // places contiguous ids next to each other so they can be batched.
                    List<ushort> param_ids = par_descs[i, Root.Language].GetParamIdxList(i, ul, table);
                    param_ids.Sort();

                    int par_idx = 0;
                    while (par_idx < param_ids.Count)
                    {
                        ReplyResult r = ReplyResult.OK;
                        //Cerco parametri contigui da leggere assieme
                        UInt16 start_par = param_ids[par_idx];
                        byte npar;
                        // Extends the batch while the next id is exactly one above the previous
                        // one, up to AppSet.WorkingReadParN ids. Example with ids 5, 6, 7, 10 and
                        // a limit of 8: the first batch is start 5 with npar 3, because 10 is not
                        // 8; the next batch is start 10 with npar 1. Since npar is at least 1,
                        // par_idx always advances.
                        for (npar = 1; npar < Root.AppSet.WorkingReadParN; npar++)
                        {
                            if (par_idx + npar >= param_ids.Count)
                            {
                                break; //Non ci sono più parametri nelle ulteriori entry
                            }
                            if (param_ids[par_idx + npar] != start_par + npar)
                            {
                                break; //Quello nella posizione successiva non è un parametro contiguo
                            }
                        }

                        //Locked com
                        r = Com3Obj.ExecLockedEx(com => { return t.Param_ReadData(com, 0x1F, start_par, npar, table, par_datas[i][table]); },  //31
                                                 () => { return ReplyResult.OK; });
                        // The read runs under Com3Obj.ExecLockedEx and receives
                        // par_datas[i][table], which the comparison below then reads. The second
                        // delegate yields OK. Any other reply ends the whole run through the
                        // exception below.
                        if (r != ReplyResult.OK)
                        {
                            // The message names the first id of the failed batch, padded to three
                            // digits, for example P007.
                            throw new Exception(String.Format("Can't read P{0:d3} (r={1})", param_ids[par_idx], r));
                        }

                        par_idx += npar;

                        // Percentage of ids read so far in this table, measured against the
                        // target's descriptor count and capped at 100. Example: par_idx 30 with
                        // 120 descriptors gives 25. The UI is updated only when the rounded value
                        // changes, which limits cross-thread invokes.
                        int p = (int)Math.Round(100.0 * par_idx / par_descs[i, Root.Language].Count);
                        if (p > 100)
                        {
                            p = 100;
                        }
                        if (progress != p)
                        {
                            progress = p;
                            ControlUtils.InvokeIfReq(this, () =>
                            {
                                OpProgress.Value = progress;
                                int n_pars = par_descs[i, Root.Language].Count;
                                InfoLabel.Text = String.Format("Checking values for user level '{0}'\r\n {1}/{2} parameters ({3}%)",
                                                                ul_name, par_idx, n_pars, progress);
                            });
                        }

                        // Checked once per batch, so an abort takes effect only after the read in
                        // progress finishes.
                        if (download_abort_req == true)
                        {
                            return false;
                        }
                    } //End foreach cursor

                    //Qui ho scaricato i parametri del target, per OGNI UL. Confronto i parametri con quelli del file selezionato.

                    ParamDescList pd = par_descs[i, Root.Language];
                    // Every descriptor of the target is scanned, but only those whose Table
                    // matches the table just read are compared.
                    for (int p_n = 0; p_n < pd.Count; p_n++)
                    {
                        ParamDesc d = pd[p_n];
                        string key = d.FormatPathName();
                        //Dalla variabile sono ora in grado di verificare se la tabella è quella corretta verificando il p_n
                        if (d.Table == table)
                        {
                            //Arrivo alla variabile desc e verifico se i parametri coincidono, e aggiungo eventualmente per la successiva visualizzazione nella tabella
                            Param file_param = null;
                            if (FileParams.ContainsKey(key)) //Verifico se il parametro da file sul target esiste
                            {
                                file_param = FileParams[key];
                            }
                            else
                            {
                                // A parameter missing from the file is logged and skipped, so it
                                // never appears as a difference.
                                LOG.Warning(String.Format("{0}: file do not contain parameters, skipping", key));
                                continue;
                            }
                            switch (d.Kind)
                            {
                                case ParamDesc.DisplayKind.Numeric:
                                case ParamDesc.DisplayKind.List:
                                case ParamDesc.DisplayKind.Bitfield:
                                    {
                                        //Parametri "normali"
                                        ComV3.ParamData h = par_datas[i][table][d.NumberLo];
                                        // A number with no read data counts as equal, and equal
                                        // values are skipped. Only the first file data word is
                                        // compared.
                                        if (h == null || h.Value == file_param.Data[0].Value)
                                        {
                                            continue; //Solo parametri differenti vengono aggiunti
                                        }

                                        uint tar_val = h.Value;   //Valore sul target
                                        uint file_val = file_param.Data[0].Value; //Valore da file

                                        object[] s = { key, d.FormatValue(file_val), d.FormatValue(tar_val) };
                                        LOG.Info(String.Format("{0}: FILE={1} TARGET={2}", s[0], s[1], s[2]));
                                        GuiData.Add(new ParCompEntry(s, d)); //Visualizza nella view
                                    } break;
                                case ParamDesc.DisplayKind.Numeric2:
                                    {
                                        //Deco in unico parametro a 32 bit
                                        ComV3.ParamData md = par_datas[i][table][d.NumberLo];
                                        ComV3.ParamData max = par_datas[i][table][d.NumberHi];

                                        // Pairs with missing target data, or with fewer than two
                                        // file words, are skipped.
                                        if (md == null || max == null || file_param.Data.Length < 2)
                                            break;

                                        if (file_param.Data[0].Value == md.Value && file_param.Data[1].Value == max.Value)
                                            break; //Uguagliati entrambi

                                        // The low word comes from Data[0] or NumberLo, and the
                                        // high word from Data[1] or NumberHi, shifted left by 16.
                                        // Example: low 0x1234 and high 0x0001 give 0x00011234,
                                        // which FormatValue then displays.
                                        uint file_val = file_param.Data[0].Value | (file_param.Data[1].Value << 16); //Valore file
                                        uint tar_val = md.Value | (max.Value << 16); //Valore sul target

                                        object[] s = { key, d.FormatValue(file_val), d.FormatValue(tar_val) };
                                        LOG.Info(String.Format("{0}: FILE={1} TARGET={2}", s[0], s[1], s[2]));
                                        GuiData.Add(new ParCompEntry(s, d)); //Visualizza nella view
                                    } break;
                                case ParamDesc.DisplayKind.Graph:
                                case ParamDesc.DisplayKind.GraphXY:
                                    {
                                        bool uguali = true;
                                        // A point whose target data is missing is treated as
                                        // equal. The first differing coordinate ends the scan.
                                        for (int x = 0; x < d.NPoints; x++)
                                        {
                                            if (d.Kind == ParamDesc.DisplayKind.GraphXY)
                                            {
                                                ComV3.ParamData xd = par_datas[i][table][d.XNumbers[x]];
                                                // For GraphXY, the file data holds all NPoints X
                                                // values first and then the Y values. With NPoints
                                                // 3, X is in Data[0..2] and Y is in Data[3..5].
                                                if (xd != null && xd.Value != file_param.Data[x].Value)
                                                {
                                                    uguali = false;
                                                    break;
                                                }
                                                ComV3.ParamData yd = par_datas[i][table][d.YNumbers[x]];
                                                if (yd != null && yd.Value != file_param.Data[d.NPoints + x].Value)
                                                {
                                                    uguali = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // A plain Graph compares only Y values; file Data[x]
                                                // is the Y value of point x.
                                                ComV3.ParamData yd = par_datas[i][table][d.YNumbers[x]];
                                                if (yd != null && yd.Value != file_param.Data[x].Value)
                                                {
                                                    uguali = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (uguali)
                                            break;

                                        //Anche in caso di grafico imparo i parametri se almeno 1 non è uguale
                                        StringBuilder target = new StringBuilder();
                                        StringBuilder file = new StringBuilder();
                                        // Builds one "[x, y]" line per point for each side, joined
                                        // by CRLF with none after the last point. A missing target
                                        // value prints as ?.
                                        for (int x = 0; x < d.NPoints; x++)
                                        {
                                            if (d.Kind == ParamDesc.DisplayKind.GraphXY)
                                            {
                                                ComV3.ParamData xp = par_datas[i][table][d.XNumbers[x]];
                                                ComV3.ParamData yp = par_datas[i][table][d.YNumbers[x]];

                                                target.Append("[" + (xp != null ? d.FormatXValue(xp.Value) : "?") + ", " + (yp != null ? d.FormatYValue(yp.Value) : "?") + "]");
                                                file.Append("[" + d.FormatXValue(file_param.Data[x].Value) + ", " + d.FormatYValue(file_param.Data[d.NPoints + x].Value) + "]");
                                            }
                                            else
                                            {
                                                ComV3.ParamData yp = par_datas[i][table][d.YNumbers[x]];
                                                // For a plain Graph, X comes from the descriptor's
                                                // XValues, so both sides show the same X.
                                                target.Append("[" + d.FormatXValue((uint)d.XValues[x]) + ", " + (yp != null ? d.FormatYValue(yp.Value) : "?") + "]");
                                                file.Append("[" + d.FormatXValue((uint)d.XValues[x]) + ", " + d.FormatYValue(file_param.Data[x].Value) + "]");
                                            }
                                            if (x < d.NPoints - 1)
                                            {
                                                target.Append("\r\n");
                                                file.Append("\r\n");
                                            }
                                        }

                                        object[] s = { key, file.ToString(), target.ToString() };
                                        LOG.Info(String.Format("P{0}: FILE={1}, TARGET={2}", s[0], s[1], s[2]));
                                        GuiData.Add(new ParCompEntry(s, d)); //Visualizza nella view
                                    } break;
                                case ParamDesc.DisplayKind.String:
                                    {
                                        //Stringa di parametri singolo o multiplo
                                        UInt16[] num_list = d.GetNumbers();
                                        // One target word per number of the string descriptor,
                                        // compared with the file data words in the same order.
                                        UInt32[] string_vet_tar = new UInt32[num_list.Length];
                                        UInt32[] string_vet_file = new UInt32[num_list.Length];
                                        bool uguali = true;
                                        for (int ix = 0; ix < num_list.Length; ix++)
                                        {
                                            ComV3.ParamData sd = par_datas[i][table][num_list[ix]];
                                            string_vet_file[ix] = file_param.Data[ix].Value;
                                            // A target word with no data counts as equal.
                                            string_vet_tar[ix] = sd != null ? sd.Value : string_vet_file[ix];
                                            if (string_vet_tar[ix] != string_vet_file[ix])
                                            {
                                                uguali = false;
                                            }
                                        }
                                        if (!uguali)
                                        {
                                            // The whole string is listed when any word differs,
                                            // and FormatValueStr formats both word arrays.
                                            object[] s = { key, d.FormatValueStr(string_vet_file), d.FormatValueStr(string_vet_tar) };
                                            LOG.Info(String.Format("{0}: FILE={1} TARGET={2}", s[0], s[1], s[2]));
                                            GuiData.Add(new ParCompEntry(s, d)); //Visualizza nella view
                                        }
                                    } break;
                            } /* END switch */
                        }
                    } //Fine foreach parametro

                } //Fine for each tabella
            }

            // Reached only when every selected target and table has been read without an abort.
            return true;
        }

        /// <summary>
        /// Button di conferma della finestra (OK)
        /// </summary>
        private void OkButton_Click(System.Object sender, System.EventArgs e)
        {
            // Closing raises FormClosed, which also stops a running download.
            Close();
        }

        /// <summary>
        /// Esportazione della lista confronta parametri su CSV (in [\"Parametro\"; \"Default\"; \"Value\"] compatibili con lo standard)
        /// </summary>
        private void SaveListButton_Click(object sender, EventArgs e)
        {
            // Writes a header with the interface version, the current time and the release data of
            // each target in Root.Net, followed by one line per GuiData entry.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "CompareParams.csv";
            sfd.Filter = "Comma separated value (*.csv)|*.csv|All files (*.*)|*.*";
            sfd.InitialDirectory = Environment.CurrentDirectory;
            if (sfd.ShowDialog() != DialogResult.OK)
            {
                LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, "Not default list export aborted");
                return;
            }
            // The CSV header names the columns Default and Value, but the cells are written in
            // grid order: key, file value, target value.
            TextWriter output = new StreamWriter(sfd.FileName);
            output.WriteLine(""); //Aggiungiamo riga in testa
            output.WriteLine("#### BSIv3 - Compare parameter list");
            output.WriteLine("# InterfaceRelease: {0}", Application.ProductVersion.ToString());
            output.WriteLine("# List created on: {0}", DateTime.Now.ToString());
            output.WriteLine();
            // All targets in Root.Net are listed, not only TargetN.
            for (int i = 0; i < Root.Net.Targets.Length; i++) //Info su target connessi di release BTL e Applicativo
            {
                output.WriteLine("# {0}", Root.Net.Targets[i].Name);
                output.WriteLine("# BtlVer = {0}", Root.Net.Targets[i].ConfData.BtlRel.ToString());
                output.WriteLine("# AplVer = {0}", Root.Net.Targets[i].ConfData.AplRel.ToString());
                output.WriteLine("# AplRepo = {0}", Root.Net.Targets[i].ConfData.AplRepo.ToString());
                output.WriteLine("# AplCrc = {0}", String.Format("0x{0:X4}", Root.Net.Targets[i].ConfData.AplCrc));
                output.WriteLine();
            }
            output.WriteLine();
            output.WriteLine("Parameter; Default; Value");
            for (int i = 0; i < GuiData.Count; i++)
            {
                // Each cell is written with its ToString output, unquoted, and followed by "; ",
                // including the last cell. Graph cells contain CRLF, so they span several lines.
                for (int j = 0; j < GuiData[i].Cells.Length; j++)
                {
                    output.Write(GuiData[i].Cells[j]);
                    output.Write("; ");
                }
                output.WriteLine();
            }
            output.Close();
            MessageBox.Show("The list has beed exported to file\r\n" + sfd.FileName, "Completed", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Imposta le righe selezionate
        /// </summary>
        private void SetValButton_Click(object sender, EventArgs e)
        {
            // The selected rows are copied into a list first because WriteValueToTarget removes
            // written rows from the grid, which would change SelectedRows while it is being
            // enumerated.
            if (ParamView.SelectedRows == null)
                return;

            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            foreach (DataGridViewRow r in ParamView.SelectedRows)
            {
                rows.Add(r);
            }
            WriteValueToTarget(rows);
        }


        /// <summary>
        /// Looks up the file Param of each tagged row by descriptor key and writes them all in one
        /// Param.WriteParList call under the com lock. When the second delegate is used instead,
        /// every parameter is reported as written. On success, rows whose descriptor is in
        /// UserParsOk leave both GuiData and the grid; on BasicError nothing is removed.
        /// </summary>
        private void WriteValueToTarget(List<DataGridViewRow> rows)
        {
            List<Param> par_list = new List<Param>();
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].Tag is ParCompEntry)
                {
                    ParCompEntry e = (ParCompEntry)rows[i].Tag;
                    string key = e.Desc.FormatPathName();
                    if (FileParams.ContainsKey(key))
                    {
                        par_list.Add(FileParams[key]);
                    }
                }
            }

            ComV3.ParamData[][][] par_datas = Root.ParManager.Datas;

            Param.WriteParListRes res = Com3Obj.ExecLockedEx(com => { return Param.WriteParList(Root.AppSet,
                                                                                                Root.Net,
                                                                                                com,
                                                                                                par_list,
                                                                                                par_datas); },
                                                             () => { return new Param.WriteParListRes() { UserPars = par_list,
                                                                                                           UserParsOk = new List<Param>(par_list) }; });
            if (res.BasicError == false)
            {
                // On partial success the written and requested counts are shown, but the rows that
                // were written are still removed.
                if (res.UserPars.Count != res.UserParsOk.Count)
                {
                    MessageBox.Show(String.Format("Written {0}/{1} params", res.UserParsOk.Count, res.UserPars.Count),
                                    "Cannot write parameter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                //Se qualche parametro è andato a buon fine, lo porto come correttamente scritto
                for (int i = rows.Count - 1; i >= 0; i--)
                {
                    // StartRefresh tagged every grid row with a ParCompEntry, so this cast holds
                    // for any row that was selected.
                    ParCompEntry e = (ParCompEntry)rows[i].Tag;
                    if (res.UserParsOkContains(e.Desc))
                    {
                        // List.Remove on this struct uses field-by-field equality. The Cells array
                        // is the same reference in GuiData and in the row Tag, so the matching
                        // entry is found.
                        GuiData.Remove(e);
                        ParamView.Rows.Remove(rows[i]);
                    }
                }
            }
            else
            {
                MessageBox.Show("Cannot write selected parameters", "Write error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reruns the full download and comparison, clearing the current results first.
            StartRefresh();
        }
    }
}
