/*
 * Shows the parameters of one parameter-tree group in a three-column grid (name, current value,
 * default) and keeps the values current while the viewer is on screen. SetParamList picks the
 * matching descriptors with FindParamMatchingPath, and FillDgv then fills the grid and SelParams
 * and raises RequestSelParamsDownload. Each UpdateTimer tick calls UpdateViewer, which starts
 * DownloadSelParams on a worker task. That task reads the values into Root.ParManager.Datas and
 * raises NewValuesAvailForGui, which a later tick turns into UpdateParamValues. The toolbar adds
 * PDF/CSV export and saving, loading and comparing parameter or configuration files, with items
 * shown by user level. Long target reads and writes run on Task.Run, with Root disabled until they
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Norlania;
using Norlania.Com;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;

/// <summary>
/// Viewer for target parameters in page 2 of notebook
/// </summary>
public class ParListViewer2 : Viewer2 {

    /// <summary>
    /// Group last passed to SetParamList; it stays null until the first call. FindParamMatchingPath
    /// reads its Locked and Visible flags, and the export, unlock and config handlers read its
    /// TargetN and Desc.
    /// </summary>
    ParamGroupData CurrGroupData;
    /// <summary>
    /// Descriptors of the rows now in the grid. FillDgv rebuilds it under lock(SelParams), and
    /// DownloadSelParams reads it under the same lock to choose which parameter numbers to fetch.
    /// </summary>
    ParamDescList SelParams = new ParamDescList();
    /// <summary>
    /// Abort flag handed to Param.ReadParamList. ComChanged sets it when the link drops during a
    /// download, and UpdateViewer clears it just before starting a new download task.
    /// </summary>
    Param.ParamAbortObject DownloadAbort = new Param.ParamAbortObject();
    /// <summary>
    /// Descriptors of the current group allowed at the current user level, keyed by FormatPathName.
    /// FillDgv filters this map by the search text, so typing never repeats the path scan.
    /// </summary>
    Dictionary<string, ParamDesc> CurrGroupParams;

    /// <summary>
    /// UpdateViewer consumes this on the UI thread. Besides the download task, the modify, compare
    /// and load actions also set it so the grid is redrawn from ParManager data.
    /// </summary>
    bool NewValuesAvailForGui = false; // Set from download thread if new values are available for GUI
    /// <summary>
    /// Raised by FillDgv and by ComChanged on reconnect. UpdateViewer clears it when it launches a
    /// download, so a refill made while a download runs queues one more download.
    /// </summary>
    bool RequestSelParamsDownload = false; // Set by wach to trigger params download
    /// <summary>
    /// UpdateViewer sets it, DownloadSelParams clears it on every exit path, and ComChanged forces
    /// it false on reconnect.
    /// </summary>
    bool DownloadInProgress = false; // used to avoid multiple download and to fix workingthread refrence alive

    /// <summary>
    /// When true, SetParamList sorts rows by name. The search box sorts by name whatever this flag
    /// holds.
    /// </summary>
    bool Sort;

    /// <summary>
    /// Owns UpdateTimer and is disposed in Dispose.
    /// </summary>
    System.ComponentModel.IContainer components;
    System.Windows.Forms.TableLayoutPanel TableLayout;
    System.Windows.Forms.Label PathLabel;
    System.Windows.Forms.Label DescLabel;
    System.Windows.Forms.PictureBox KeyLogo;
    System.Windows.Forms.Button UnlockButton;
    System.Windows.Forms.PictureBox SearchIcon;
    System.Windows.Forms.ToolStrip ViewerTS;
    System.Windows.Forms.ToolStripButton CompareButton;
    System.Windows.Forms.ToolStripDropDownButton ExportButtonGroup;
    System.Windows.Forms.ToolStripMenuItem pdfButton;
    System.Windows.Forms.ToolStripMenuItem csvButton;
    System.Windows.Forms.ToolStripButton ModifyParButt;
    System.Windows.Forms.TableLayoutPanel SearchTable;
    System.Windows.Forms.TextBox SearchTB;
    System.Windows.Forms.SplitContainer ParamHintSplitter;
    System.Windows.Forms.DataGridView ParamDGV;
    System.Windows.Forms.TextBox HintBrowser;
    System.Windows.Forms.Timer UpdateTimer;
    System.Windows.Forms.DataGridViewTextBoxColumn NamCol;
    System.Windows.Forms.DataGridViewTextBoxColumn ValueCol;
    System.Windows.Forms.DataGridViewTextBoxColumn DefaultValueCol;
    System.Windows.Forms.ToolStripDropDownButton ConfigDropDown;
    System.Windows.Forms.ToolStripMenuItem saveConfigButton;
    System.Windows.Forms.ToolStripMenuItem loadConfigButton;
    System.Windows.Forms.ToolStripDropDownButton ParamDropDown;
    System.Windows.Forms.ToolStripMenuItem saveParamButton;
    System.Windows.Forms.ToolStripMenuItem loadParamButton;
    ToolStripSeparator toolStripSeparator1;

    /// <summary>
    /// The timer is created disabled and only VisibilityChanged turns it on, so a viewer that never
    /// becomes current never polls the target.
    /// </summary>
    public ParListViewer2(Norlania.MainForm2 root, bool sort) : base(root) {
        this.Font = System.Drawing.SystemFonts.MessageBoxFont;
        InitializeComponent();
        this.Dock = System.Windows.Forms.DockStyle.Fill;


        // The search icon and search box are shown together or hidden together, as the application
        // setting decides.
        bool sv = root.AppSet.WorkingUseSearchPar;
        SearchIcon.Visible = sv;
        SearchTB.Visible = sv;

        Sort = sort;

        CompareButton.Visible = AppSet.WorkingEnParCompare;

        // The configured poll period replaces the 250 ms interval set in InitializeComponent.
        UpdateTimer.Interval = AppSet.WorkingStatusPollTime;
        UpdateTimer.Enabled = false;
        UpdateTimer.Tick += (o, e) => { UpdateViewer(); };

        // Highlight modified values and events
        Font PF = new Font(this.Font.FontFamily, this.Font.Size * 1.25f, FontStyle.Bold);
        // Column 1 (value) uses a bold font at 1.25 times the control font size. Column 2
        // (default) uses the same size in regular style, red by default, although
        // UpdateParamValuesCore later sets each default cell's colour.
        ParamDGV.Columns[1].DefaultCellStyle.Font = PF;
        Font DF = new Font(this.Font.FontFamily, this.Font.Size * 1.25f, FontStyle.Regular);
        ParamDGV.Columns[2].DefaultCellStyle.Font = DF;
        ParamDGV.Columns[2].DefaultCellStyle.ForeColor = Color.Red;
        ControlUtils.FitRowsToText(ParamDGV);
        // The default column can be hidden entirely by setting; the grid still fills it.
        ParamDGV.Columns[2].Visible = AppSet.WorkingEnParNotDef;
    }

    /// <summary>
    /// Hands the viewer's own tool strip to the host so the host can place it.
    /// </summary>
    public override ToolStrip ViewerToolBar {
        get { return ViewerTS; }
    }

    // Param group to be displayed
    public void SetParamList(ParamGroupData d) {
        // If the box held text, clearing it fires SearchTB_TextChanged, which refills the grid
        // from the previous group's map before the new group is assigned below.
        SearchTB.Text = "";

        Stopwatch ST = System.Diagnostics.Stopwatch.StartNew();
        // Must be assigned before FindParamMatchingPath, which returns an empty map when this
        // group is Locked or not Visible.
        CurrGroupData = d;
        CurrGroupParams = FindParamMatchingPath(d.Desc.Path);
        long T1 = ST.ElapsedMilliseconds;
        // FillDgv hides the grid when no row passes, and the label text below depends on that.
        FillDgv("");
        LOG.Info(string.Format("SetParamList: find={0}ms fill={1}ms ({2} rows)", T1, (ST.ElapsedMilliseconds - T1), ParamDGV.Rows.Count));
        string currpath = d.Desc.FormatPath(false);
        // A hidden grid means no parameter matched, for example because the group is locked or the
        // user level is too low, so the path label shows a warning instead of the group path.
        if (ParamDGV.Visible) {
            if (string.IsNullOrEmpty(currpath)) {
                currpath = "Parameter list";
            } else {
                currpath = "Group: " + currpath;
            }
        } else {
            currpath = "Cannot display parameter in this user level";
        }
        PathLabel.Text = currpath;
        PathLabel.BackColor = SystemColors.Window;
        PathLabel.ForeColor = SystemColors.WindowText;

        DescLabel.Text = d.Desc.Desc;
        // The key logo, prompt and unlock button appear only for a locked group. Such a group also
        // yields no rows, so they take the place of the grid.
        KeyLogo.Visible = d.Locked;
        DescLabel.Visible = d.Locked;
        UnlockButton.Visible = d.Locked;

        if (Sort) {
            ParamDGV.Sort(ParamDGV.Columns[0], System.ComponentModel.ListSortDirection.Ascending);
        }

        // The hint pane opens only when the group names a hint file that can be read; a read error
        // just logs a warning and keeps the pane collapsed.
        if (string.IsNullOrEmpty(d.Desc.HintFile)) {
            ParamHintSplitter.Panel2Collapsed = true;
        } else {
            try {
                string hint = File.ReadAllText(d.Desc.HintFile);
                ParamHintSplitter.Panel2Collapsed = false;
                HintBrowser.Text = hint;
            } catch {
                ParamHintSplitter.Panel2Collapsed = true;
                LOG.Warning("Unable to open hint file " + d.Desc.HintFile);
            }
        }
    }

    // Communication status changed
    public override void ComChanged(bool connected) {
        // On reconnect, refreshes button visibility for target 0's user level and resets the flags
        // so the next tick starts a fresh download. DownloadInProgress is forced false even if an
        // earlier task is still running.
        if (connected) {
            byte UL = Net.Targets[0].StatusData.UserLevel;
            RefreshGui(UL);

            // Enable these actions after connection is up
            RequestSelParamsDownload = true;
            DownloadInProgress = false;
            NewValuesAvailForGui = false;
            // Redraws right away from whatever ParManager currently holds, before the new download
            // completes.
            UpdateParamValues();
        } else {
            // Current download aborted upon connection down
            if (DownloadInProgress) {
                // Only a running download is told to stop. ReadParamList sees the shared flag and
                // returns, and the task then logs an abort.
                DownloadAbort.Abort = true;
            }
        }
    }

    // Viewer visibility changed from current to non-current or viceversa
    public override void VisibilityChanged(bool visibility) {
        // Polling and downloads run only while this viewer is the current page.
        UpdateTimer.Enabled = visibility;
    }

    // Update current viewer
    public void UpdateViewer() {
        // Runs on the UI thread from the timer tick, so button visibility follows user-level
        // changes within one poll period.
        byte UL = Net.Targets[0].StatusData.UserLevel;
        RefreshGui(UL);

        // At most one download task exists at a time. The abort flag is cleared and the request
        // consumed before the task starts, so a later FillDgv can queue the next one.
        if (RequestSelParamsDownload && !DownloadInProgress) {
            DownloadAbort.Abort = false;
            DownloadInProgress = true;
            RequestSelParamsDownload = false;
            Task.Run(() => { DownloadSelParams(); }); // Start download in separate thread
        }
        // The flag is cleared before redrawing, so a value set by the download task during the
        // redraw is picked up on the next tick.
        if (NewValuesAvailForGui) {
            NewValuesAvailForGui = false;
            UpdateParamValues();
        }
    }

    // Download selected (i.e. displayed) parameters from network into ParManager datastructure
    private void DownloadSelParams() {
        // No communication now, exit
        if (!Com3Obj.IsConnected()) {
            // Even without a link the grid is redrawn, so it shows whatever values and validity
            // ParManager already holds.
            NewValuesAvailForGui = true; // Force update ui
            DownloadInProgress = false;
            return;
        }

        // Target 0's user level selects the indices for every target.
        byte UL = Net.Targets[0].StatusData.UserLevel;

        // Prepare "exaclty" the parameters needed (i.e. those previously displayed in the GUI)
        for (int target_n = 0; target_n < Net.Targets.Length; target_n++) {
            // One ReadParamList call is made per target and table, because each call writes into
            // that table's Datas array.
            byte Tables = (byte)Root.ParManager.Desc[target_n, Root.Language].GetTableN();
            for (byte table = 0; table < Tables; table++) {
                List<ushort> par_idx;
                // The lock covers only the index extraction, which keeps it consistent with a
                // concurrent FillDgv; the slow network read below runs without the lock.
                lock (SelParams) {
                    par_idx = SelParams.GetParamIdxList(target_n, UL, table);
                }
                // Tables with no displayed parameter are skipped without any communication.
                if (par_idx.Count >= 1) {
                    // Param list sorting to get maximum speed pars are sent seacthing nr
                    par_idx.Sort();

                    // Try download
                    bool download_ok = true;
                    try {
                        var StartTime = DateTime.Now;
                        // download_ok starts true and is ANDed with the result of the read, which
                        // runs inside the communication lock.
                        download_ok &= Com3Obj.ExecLockedEx(
                            (com) => { return Param.ReadParamList(AppSet, Net.Targets[target_n], com, par_idx, table, Root.ParManager.Datas[target_n][table], DownloadAbort); },
                            () => { return false; }
                        );
                        var TimeSpan = DateTime.Now - StartTime;
                        // A successful table raises NewValuesAvailForGui at once, so with several
                        // tables the grid can refresh before the whole download ends.
                        if (download_ok) {
                            int used_time = (int)TimeSpan.TotalMilliseconds;
                            LOG.Info(string.Format("Download {0} par in {1} ms", par_idx.Count, used_time));
                            NewValuesAvailForGui = true;
                        } else if (DownloadAbort.Abort) {
                            LOG.Info("ParamListViewer: Download aborted");
                        } else {
                            LOG.Error("ParamListViewer: Unable to download parameter list");
                        }
                    } catch (Exception ex) {
                        LOG.Error("ParamListViewer: Unable to download parameter list", ex);
                    }
                }
            }
        }
        // Cleared whatever the outcome, so UpdateViewer can start the next requested download.
        DownloadInProgress = false;
    }

    private void SaveButton_Click(object sender, EventArgs e) {
        SaveParamRequestHandler();
    }

    private void LoadButton_Click(object sender, EventArgs e) {
        LoadParamRequestHandler();
    }

    private void CompareButton_Click(object sender, EventArgs e) {
        CompareToFile();
    }

    private void UnlockButton_Click(object sender, EventArgs e) {
        // Asks for a string and compares it with the group's Password.
        PwdForm Pwdf = new PwdForm(AppSet, "Enter password", CurrGroupData.Desc.Prompt, PwdMode.ASK_STRING, "");
        if (Pwdf.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
            // A match only clears the group's Locked flag and asks Root to rebuild the tree. This
            // viewer refills when the group is set again, because FindParamMatchingPath dropped
            // every row while the group was locked.
            if (Pwdf.GetValueString() != CurrGroupData.Desc.Password) {
                MessageBox.Show("Unable to unlock parameter group.\r\nThe password is wrong.\r\nPlease try again.", "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } else {
                CurrGroupData.Locked = false;
                Root.RefreshParameterTree();
            }
        }
    }

    // Export to PDF
    private void pdfButton_Click(object sender, EventArgs e) {
        // Find the name of the net or target to fill filename
        string filename = Net.Name;
        // The file name base is the network name, or the current group's target name when targets
        // are not fused.
        if (!AppSet.ProjectFuseTargets) {
            filename = Net.Targets[CurrGroupData.TargetN].Name;
        }
        // Ask for destination file
        SaveFileDialog SFD = new SaveFileDialog();
        // The proposed name has the form name_Params-yyMMMdd-HHmmss.pdf, built from the current
        // time.
        SFD.FileName = filename + "_Params-" + System.DateTime.Now.ToString("yyMMMdd-HHmmss") + ".pdf";
        SFD.Title = filename + " - Export parameters to PDF...";
        SFD.Filter = "PDF (*.pdf)|*.pdf|All files (*.*)|*.*";
        SFD.InitialDirectory = System.Environment.CurrentDirectory;
        // Cancelling the dialog logs the fact and writes nothing.
        if (SFD.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            LOG.Info("Parameter export aborted");
            return;
        }
        // PDF export code begin
        try {
            Document DOC = new Document();
            // The document title uses ProjectNames[0], while the heading below uses the entry for
            // Root.Language.
            DOC.Info.Title = AppSet.ProjectNames[0] + ": " + CurrGroupData.Desc.FormatPath(true) + "'";
            DOC.Info.Subject = "Parameter list export";
            DOC.Info.Author = System.Windows.Forms.Application.ProductName;

            DOC.Styles["Normal"].Font.Name = "Times New Roman";
            // The header row uses this bold style, derived from Normal with Times New Roman.
            var tableStyle = DOC.Styles.AddStyle("TableHeader", "Normal");
            tableStyle.Font.Bold = true;

            Section SEC = DOC.AddSection();
            // The footer shows "Page n of m"; both fields are resolved when the document is
            // rendered.
            SEC.PageSetup.StartingNumber = 1;
            Paragraph PAR = new Paragraph();
            PAR.Format.Alignment = ParagraphAlignment.Center;
            PAR.AddText("Page ");
            PAR.AddPageField();
            PAR.AddText(" of ");
            PAR.AddNumPagesField();
            SEC.Footers.Primary.Add(PAR);

            // http://www.pdfsharp.net/wiki/MigraDoc_snippets.ashx?title=PageBreakBefore
            // http://www.pdfsharp.net/wiki/MigraDoc_FAQ.ashx?title=Tables

            SEC.PageSetup.PageFormat = PageFormat.A4;
            Unit wu, hu;
            // Gets the A4 page width so the table can span the printable area.
            PageSetup.GetPageSize(SEC.PageSetup.PageFormat, out wu, out hu);
            SEC.PageSetup.LeftMargin = Unit.FromMillimeter(15);
            SEC.PageSetup.RightMargin = Unit.FromMillimeter(15);
            SEC.PageSetup.TopMargin = Unit.FromMillimeter(20);
            SEC.PageSetup.BottomMargin = Unit.FromMillimeter(20);
            // Reduces the width to what lies between the margins. An A4 page is 210 mm wide, so
            // 210 − (15 + 15) gives 180 mm.
            wu = Unit.FromMillimeter(wu.Millimeter - (SEC.PageSetup.LeftMargin.Millimeter + SEC.PageSetup.RightMargin.Millimeter));

            PAR = SEC.AddParagraph(AppSet.ProjectNames[Root.Language]);
            PAR.Format.Font.Size = 16;
            PAR.Format.Font.Color = Colors.DarkBlue;
            // The user level shown in the heading is always target 0's.
            int Opt_Global_Par = 0;
            string currpath = CurrGroupData.Desc.FormatPath(true);
            // GetUlNames is indexed by the user level number, so the level must be below the
            // number of names.
            string UL_name = Root.GetUlNames()[Net.Targets[Opt_Global_Par].StatusData.UserLevel];
            string s;
            if (string.IsNullOrEmpty(currpath)) {
                s = "All parameters  -  Userlevel=" + UL_name;
            } else {
                s = CurrGroupData.Desc.FormatPath(true) + "  -   Userlevel=" + UL_name;
            }
            PAR = SEC.AddParagraph(s);
            PAR.Format.Font.Size = 14;
            PAR.Format.Font.Color = Colors.Black;
            // The date is a field that the renderer fills with the render date.
            PAR = SEC.AddParagraph("Date: ");
            PAR.AddDateField();
            PAR.AddLineBreak();
            PAR.AddLineBreak();

            Table PNTable = new Table();
            PNTable.Borders.Width = 0.75;

            Column col1 = PNTable.AddColumn();
            col1.Format.Alignment = ParagraphAlignment.Left;
            Column col2 = PNTable.AddColumn();
            col2.Format.Alignment = ParagraphAlignment.Left;
            Column col3 = PNTable.AddColumn();
            col3.Format.Alignment = ParagraphAlignment.Left;

            // Holds, for each grid column, the width in mm of the widest text met, which later
            // sizes the PDF columns.
            double[] Widths = new double[ParamDGV.ColumnCount];
            // Measures text in the Normal style font through a PdfSharpCore measuring context, so
            // widths match the rendered PDF.
            TextMeasurement TM = new TextMeasurement(PdfSharpCore.Drawing.XGraphics.CreateMeasureContext(new PdfSharpCore.Drawing.XSize(2000, 2000), PdfSharpCore.Drawing.XGraphicsUnit.Point, PdfSharpCore.Drawing.XPageDirection.Downwards), DOC.Styles["Normal"].Font);

            // Gray header row, followed by one PDF row per grid row in the grid's current order,
            // filtered and sorted as shown.
            Row row = PNTable.AddRow();
            row.Style = "TableHeader";
            row.Cells[0].AddParagraph("Parameter");
            row.Cells[1].AddParagraph("Value");
            row.Cells[2].AddParagraph("Default");
            row.Shading.Color = Colors.Gray;
            for (int row_n = 0; row_n < ParamDGV.Rows.Count; row_n++) {
                DataGridViewRow dgr = ParamDGV.Rows[row_n];
                row = PNTable.AddRow();
                for (int cell_n = 0; cell_n < dgr.Cells.Count; cell_n++) {
                    Cell cell = row.Cells[cell_n];
                    // Takes each cell's text exactly as shown in the grid, unit and check mark
                    // included.
                    s = dgr.Cells[cell_n].Value.ToString();
                    cell.AddParagraph(s);
                    double Width = MeasureText(TM, s);
                    if (Widths[cell_n] < Width) {
                        Widths[cell_n] = Width;
                    }
                }
            }
            // Draws a 1.5 pt box around all 3 columns and every row; the +1 counts the header row.
            PNTable.SetEdge(0, 0, 3, ParamDGV.Rows.Count + 1, Edge.Box, MigraDocCore.DocumentObjectModel.BorderStyle.Single, 1.5, Colors.Black);
            // Name and default columns take their widest text plus 5 mm, and the value column
            // takes the rest. With 180 mm printable, a 40 mm name and a 20 mm default give 45, 25
            // and 110 mm.
            col1.Width = Unit.FromMillimeter(Widths[0] + 5);
            col3.Width = Unit.FromMillimeter(Widths[2] + 5);
            col2.Width = Unit.FromMillimeter(wu.Millimeter - col1.Width.Millimeter - col3.Width.Millimeter);
            SEC.Add(PNTable);

            // Rendering runs only after the table is complete, and then the PDF is saved to the
            // chosen file.
            PdfDocumentRenderer DR = new PdfDocumentRenderer();
            DR.Document = DOC;
            DR.RenderDocument();
            DR.PdfDocument.Save(SFD.FileName);
            int rows = ParamDGV.Rows.Count;
            LOG.Info(string.Format("PDF export '{0}' done\r\n{1} parameter saved", SFD.FileName, rows));
            MessageBox.Show(string.Format("PDF export to {0} done\r\n{1} parameter saved", SFD.FileName, rows), "Save PDF done", MessageBoxButtons.OK, MessageBoxIcon.Information);
        } catch (Exception ex) {
            LOG.Error("PDF export: cannot save " + SFD.FileName, ex);
            MessageBox.Show("Unable to save PDF file " + SFD.FileName + "\r\n" + ex.Message, "Save PDF error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Returns the width in mm of the widest line. Graph values hold "\r\n" between points, so "[0,
    /// 5],\r\n[10, 25]" measures each line and keeps the larger; empty lines are dropped.
    /// </summary>
    double MeasureText(TextMeasurement measTextTable, string text) {
        double Width = 0;
        if (text.Contains("\r\n")) {
            string[] LL = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string S in LL) {
                double Width1 = measTextTable.MeasureString(S, UnitType.Millimeter).Width;
                if (Width1 > Width) {
                    Width = Width1;
                }
            }
        } else {
            Width = measTextTable.MeasureString(text, UnitType.Millimeter).Width;
        }
        return Width;
    }

    private void csvButton_Click(object sender, EventArgs e) {
        // Find the name of the net or target to fill filename
        string filename = Net.Name;
        if (!AppSet.ProjectFuseTargets) {
            // The name base follows the same rule as the PDF export.
            filename = Net.Targets[CurrGroupData.TargetN].Name;
        }
        // Ask for destination file
        SaveFileDialog SFD = new SaveFileDialog();
        SFD.FileName = filename + "_Params-" + System.DateTime.Now.ToString("yyMMMdd-HHmmss") + ".csv";
        SFD.Title = filename + " - Export parameters to CSV...";
        SFD.Filter = "Comma separated values (*.csv)|*.csv|All files (*.*)|*.*";
        SFD.InitialDirectory = System.Environment.CurrentDirectory;
        if (SFD.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            // A cancelled CSV export is logged only at heavy-debug level.
            LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, "Parameter export aborted");
            return;
        }
        // Export code begin
        try {
            // The writer opens in append mode, so choosing an existing file adds this export after
            // its contents. The leading empty line separates the two.
            StreamWriter SW = new StreamWriter(SFD.FileName, true);
            SW.WriteLine("");
            SW.WriteLine("# Parameter list export");
            // Header lines start with '#': product name and version, then group path and user
            // level.
            SW.WriteLine("# {0}: {1}", System.Windows.Forms.Application.ProductName, System.Windows.Forms.Application.ProductVersion);
            int Opt_Global_Par = 0;
            string currpath = CurrGroupData.Desc.FormatPath(true);
            string UL_name = Root.GetUlNames()[Net.Targets[Opt_Global_Par].StatusData.UserLevel];
            string s;
            if (string.IsNullOrEmpty(currpath)) {
                s = "# All parameters, Userlevel=" + UL_name;
            } else {
                s = "# " + CurrGroupData.Desc.FormatPath(true) + ", Userlevel=" + UL_name;
            }
            SW.WriteLine(s);
            // Each cell is followed by "; ", so a row reads like "Name; 100 rpm; ✓; " and ends
            // with the separator.
            for (int row_n = 0; row_n < ParamDGV.Rows.Count; row_n++) {
                DataGridViewRow dgr = ParamDGV.Rows[row_n];
                for (int cell_n = 0; cell_n < dgr.Cells.Count; cell_n++) {
                    s = dgr.Cells[cell_n].Value.ToString();
                    SW.Write(s);
                    SW.Write("; ");
                }
                SW.WriteLine();
            }
            // Closing flushes the written text to disk before the success message is shown.
            SW.Close();
            int rows = ParamDGV.Rows.Count;
            LOG.Info(string.Format("CSV export '{0}' done\r\n{1} parameter saved", SFD.FileName, rows));
            MessageBox.Show(string.Format("CSV export to {0} done\r\n{1} parameter saved", SFD.FileName, rows), "Save CSV done", MessageBoxButtons.OK, MessageBoxIcon.Information);
        } catch (Exception ex) {
            LOG.Error("CSV export: cannot save " + SFD.FileName, ex);
            MessageBox.Show("Unable to save CSV file " + SFD.FileName + "\r\n" + ex.Message, "Save CSV error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Each file action is shown only when the user level reaches its configured minimum. A
    /// drop-down is shown when at least one of its two items is.
    /// </summary>
    void RefreshGui(byte ul) {
        // File Buttons
        saveParamButton.Visible = (ul >= AppSet.WorkingParSaveMinUl);
        // Comparing shares the parameter-save threshold.
        CompareButton.Visible = (ul >= AppSet.WorkingParSaveMinUl);
        saveConfigButton.Visible = (ul >= AppSet.WorkingCfgSaveMinUl);
        loadConfigButton.Visible = (ul >= AppSet.WorkingCfgLoadMinUl);
        loadParamButton.Visible = (ul >= AppSet.WorkingParLoadMinUl);
        ConfigDropDown.Visible = ((ul >= AppSet.WorkingCfgLoadMinUl) || (ul >= AppSet.WorkingCfgSaveMinUl));
        ParamDropDown.Visible =  ((ul >= AppSet.WorkingParLoadMinUl) || (ul >= AppSet.WorkingParSaveMinUl));
    }

    // Called by GUI (or other) to set filter for param list visibility
    private void SearchTB_TextChanged(object sender, EventArgs e) {
        // Each keystroke refills the grid from CurrGroupParams and sorts by name, whatever Sort
        // holds.
        FillDgv(SearchTB.Text);
        ParamDGV.Sort(ParamDGV.Columns[0], System.ComponentModel.ListSortDirection.Ascending);
        // Box colour shows the result: window colour when empty, light green when rows match,
        // light coral when none do.
        if (string.IsNullOrEmpty(SearchTB.Text)) {
            SearchTB.BackColor = SystemColors.Window;
        } else {
            if (ParamDGV.Rows.Count > 0) {
                SearchTB.BackColor = Color.LightGreen;
            } else {
                SearchTB.BackColor = Color.LightCoral;
            }
        }
    }

    // Make param list for target specified by path and filter
    private Dictionary<string, ParamDesc> FindParamMatchingPath(string[] path) {
        // Scans every target's descriptors in the current language. A descriptor matches when its
        // Path begins with every element of the given path, so {"A"} matches {"A","B"} but not
        // {"B"}. A null path or an empty array matches everything.
        Dictionary<string, ParamDesc> Res = new Dictionary<string, ParamDesc>();
        for (int target_n = 0; target_n < Root.Net.Targets.Length; target_n++) {
            for (int i = 0; i < Root.ParManager.Desc[target_n, Root.Language].Count; i++) {
                bool match = true;
                ParamDesc PD = Root.ParManager.Desc[target_n, Root.Language][i];
                if (path != null) {
                    // Check path match
                    for (int j = 0; j < path.Length; j++) {
                        if ((j >= PD.Path.Length) || (path[j] != PD.Path[j])) {
                            match = false;
                            break;
                        }
                    }
                }
                // Check UL match
                if (!PD.IsUlValid(Net.Targets[target_n].StatusData.UserLevel)) {
                    match = false;
                }

                // A locked or hidden current group makes every descriptor fail, so the result is
                // empty.
                if (CurrGroupData != null) {
                    if ((CurrGroupData.Locked) || (!CurrGroupData.Visible)) {
                        match = false;
                    }
                }

                if (match) {
                    // Dictionary.Add throws if two matching descriptors give the same
                    // FormatPathName.
                    Res.Add(PD.FormatPathName(), PD);
                }
            }
        }
        return Res;
    }

    // Fill datagridview with all parameters matching rules
    private void FillDgv(string filter) {
        // The lock is held through the whole rebuild, so the download task never reads a
        // half-filled SelParams.
        lock (SelParams) {
            // Off resize lists and cols
            DataGridViewAutoSizeRowsMode OldDRMode = ParamDGV.AutoSizeRowsMode;
            DataGridViewAutoSizeColumnMode OldPNMode = NamCol.AutoSizeMode;
            DataGridViewAutoSizeColumnMode OldPVMode = ValueCol.AutoSizeMode;
            ParamDGV.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            NamCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ValueCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ParamDGV.SuspendLayout();
            int n = 0;
            // Refill table
            try {
                // The grid rows and SelParams are cleared and refilled together, so each row's Tag
                // is also in SelParams.
                ParamDGV.Rows.Clear();
                SelParams.Clear();
                string F = "";
                byte FilterTable = 0;
                if (!string.IsNullOrEmpty(filter)) {
                    // Lowercasing both the filter and the key makes this a case-insensitive
                    // substring match.
                    F = filter.ToLower();
                }
                foreach (KeyValuePair<string, ParamDesc> each in CurrGroupParams) {
                    bool Match = false;
                    // Name match
                    if (string.IsNullOrEmpty(F)) {
                        Match = true;
                    } else {
                        Match = each.Key.ToLower().Contains(F);
                    }
                    // UL match
                    if (!each.Value.IsUlValid(Net.Targets[CurrGroupData.TargetN].StatusData.UserLevel)) {
                        Match = false;
                    }
                    // Match!
                    if (Match) {
                        // ALL pars shown in th same datamgrid must be of the same table!
                        if (n == 0) {
                            // Get table of first selected parameter
                            FilterTable = each.Value.Table;
                        } else if (FilterTable != each.Value.Table) {
                            // Table mismatch, do not add
                            Match = false;
                        }
                        if (Match) {
                            // The value cell starts empty and UpdateParamValues fills it later.
                            // The descriptor kept in Tag is read back by the selection,
                            // double-click, modify and value-update code.
                            int j = ParamDGV.Rows.Add(new object[] { each.Key, "" });
                            ParamDGV.Rows[j].Tag = each.Value;
                            SelParams.Add(each.Value);
                            n++;
                        }
                    }
                }
            } finally {
                ParamDGV.AutoSizeRowsMode = OldDRMode;
                NamCol.AutoSizeMode = OldPNMode;
                ValueCol.AutoSizeMode = OldPVMode;
                ParamDGV.ResumeLayout();
            }
            // Visibility depending on filter
            if (n > 0) {
                this.ParamDGV.Visible = true;
                this.ModifyParButt.Visible = true;
                this.ExportButtonGroup.Visible = true;
            } else {
                this.ParamDGV.Visible = false;
                this.ModifyParButt.Visible = false;
                this.ExportButtonGroup.Visible = false;
            }

            // Values must be downloaded after a layout update
            RequestSelParamsDownload = true;
        }
    }

    // Handle Search Text box keyboard events
    private void SearchTB_KeyDown(object sender, KeyEventArgs e) {
        // Escape empties the box, which refills the unfiltered list through TextChanged. Up and
        // Down hand focus to the grid so the keys move the selection.
        if (e.KeyCode == Keys.Escape) {
            SearchTB.Text = "";
            e.Handled = true;
        }
        if ((e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down)) {
            ParamDGV.Focus();
            e.Handled = true;
        }
    }

    // Handle clicks on param datagridview
    private void ParamDGV_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
        int n = e.RowIndex;
        // Header clicks report row −1 and are ignored.
        if ((n < 0) || (n >= ParamDGV.Rows.Count)) {
            return;
        }
        ParamDesc PD = ParamDGV.Rows[n].Tag as ParamDesc;
        // A double-click on the name column selects the parameter in the tree; one on the value
        // column opens the shared parameter editor.
        if (e.ColumnIndex == 0) {
            // Double click on name column -> go to tree item
            Root.SelectParam(PD);
        } else if (e.ColumnIndex == 1) { 
            // Double click on value column -> change param
            Root.ParViewer.SetParam(PD);
            bool try_change = Root.ParViewer.ParamModify();
            // When ParamModify returns true the next tick redraws from ParManager.Datas. No new
            // download is requested here.
            NewValuesAvailForGui = try_change;
        }
    }

    public void CompareToFile() {
        // The compare action reads a .bp3 file and compares it with the target's values.
        OpenFileDialog OFD = new OpenFileDialog();
        OFD.Title = Net.Name + " - Compare parameters...";
        OFD.Filter = "NorlaniaV3 parameter file (*.bp3)|*.bp3|All files (*.*)|*.*";
        OFD.InitialDirectory = System.Environment.CurrentDirectory;
        if (OFD.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            return;
        }
        string filename = OFD.FileName;

        string comment;
        // Load file
        List<Param> par_list = Param.LoadParamXmlFile(AppSet, Net, Root.Language, -1, filename, Root.ParManager.Desc, Param.ParamFileEncryptMode.NO_ENCRYPT, out comment);
        byte cur_ul = Net.Targets[0].StatusData.UserLevel;

        string[] UlNames = Root.GetUlNames();
        // Present dialog for pars selection
        ParamGroupDict LockedPathDict = Root.ParManager.LockedPath[Root.Language];
        // The last argument is true here and false in the load handler.
        ParamSelForm ParSel = new ParamSelForm("Comparing parameters...", cur_ul, UlNames, par_list, LockedPathDict, true);
        if (ParSel.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            return;
        }
        List<Param> par_sel_list = ParSel.GetCheckedParams();

        // Compute max UL for selected params
        byte req_maxUL = 0;
        foreach (Param par in par_sel_list) {
            if (par.Data[0].Access > req_maxUL) {
                req_maxUL = par.Data[0].Access;
            }
        }
        // Raise UL if necessary
        if (cur_ul < req_maxUL) {
            // If the level cannot be raised, the comparison is dropped and only a log line records
            // it.
            if (!Root.Change_UserLevel(req_maxUL, false)) {
                LOG.Error("CompareToFile: Unable to change userlevel, '" + filename + "' load aborted");
                return;
            }
        }
        ParamCompareForm2 F = new ParamCompareForm2(par_sel_list, Root, -1);
        // The compare form is modeless; closing it asks for a grid redraw.
        F.FormClosed += (o, e) => { NewValuesAvailForGui = true; };
        F.Show();
    }

    public void SaveParamRequestHandler() {
        SaveFileDialog SFD = new SaveFileDialog();
        // The file name here always uses the network name, unlike the export handlers.
        string filename = Net.Name;
        string date = System.DateTime.Now.ToString("yyMMMdd-HHmmss");
        SFD.FileName = filename + "_Params-" + date + ".bp3";
        SFD.Title = filename + " - Save parameters...";
        SFD.Filter = "NorlaniaV3 parameter file (*.bp3)|*.bp3|All files (*.*)|*.*";
        SFD.InitialDirectory = System.Environment.CurrentDirectory;
        if (SFD.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            LOG.Info("Parameter save aborted");
            return;
        }

        // Must do this sync on main thread
        filename = SFD.FileName;

        // The read runs off the UI thread with Root disabled. The finally block re-enables Root on
        // every path, including early returns and exceptions.
        Task.Run(() => {
            try {
                ControlUtils.InvokeIfReq(this, () => {
                    Root.SetEnable(false);
                });
                // Highest user level index is the number of names minus one, floored at 0. Four
                // names give 3.
                int ul_max = Root.GetUlNames().Length - 1;
                if (ul_max < 0) {
                    ul_max = 0;
                }
                // Allocate data containers
                List<ushort>[][] ParamLists = new List<ushort>[Net.Targets.Length][];
                for (int target_n = 0; target_n < Root.Net.Targets.Length; target_n++) {
                    uint Tables = Root.ParManager.Desc[target_n, Root.Language].GetTableN();
                    ParamLists[target_n] = new List<ushort>[Tables];
                }
                // Get all parameters from targets
                bool ok = Com3Obj.ExecLockedEx(
                    (com) => { return Param.ReadParamsFromTarget(AppSet, Net, Root.ParManager.Datas, Root.ParManager.Desc, com, Root.Language, -1, (byte) ul_max, ParamLists, null); },
                    () => { return false; }
                );
                // A failed read shows the error and returns without writing any file.
                if (!ok) {
                    ControlUtils.InvokeIfReq(this, () => {
                        MessageBox.Show("Unable to read parameter from target\r\nPlease check connections.\r\n\r\nSave to file aborted", "Parameter SAVE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Root.SetEnable(true);
                    });
                    return;
                }
                // SaveParamXmlFile returns the saved count, which the success message reports.
                int saved_par_count = Param.SaveParamXmlFile(Net, Root.ParManager.Datas, Root.ParManager.Desc, Root.Language, filename, ParamLists, Param.ParamFileEncryptMode.NO_ENCRYPT, "", AppSet.WorkingSaveParName);
                // Successful save dialog
                ControlUtils.InvokeIfReq(this, () => {
                        MessageBox.Show(string.Format("{0} parameter saved correctly to file\r\n{1}", saved_par_count, filename), "Parameter SAVE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Root.SetEnable(true);
                });
            } catch (Exception ex) {
                LOG.Error("Parameter save failed", ex);
            } finally {
                ControlUtils.InvokeIfReq(this, () => {
                    Root.SetEnable(true);
                });
            }
        });
    }

    // Called when param dgw selecrion change
    private void ParamDGV_SelectionChanged(object sender, EventArgs e) {
        // The grid allows a single selection, so at most one row is read.
        if (ParamDGV.SelectedRows.Count < 1) {
            return;
        }
        DataGridViewRow Row = ParamDGV.SelectedRows[0];
        ParamDesc PR = (ParamDesc) Row.Tag;
        if (PR == null) {
            return;
        }
        PR.GetNumbers();
        // The modify button is shown only when the target's user level reaches the Access of the
        // parameter's low number.
        byte access = Root.ParManager.Datas[PR.TargetN][PR.Table][PR.NumberLo].Access;
        Target.Target T = Net.Targets[PR.TargetN];
        ModifyParButt.Visible = (T.StatusData.UserLevel >= access);
    }

    public void LoadParamRequestHandler() {
        OpenFileDialog OFD = new OpenFileDialog();
        string filename1 = Net.Name;
        OFD.Title = filename1 + " - Load parameters...";
        // Both .bp3 and .sdp files are accepted.
        OFD.Filter = "NorlaniaV3 parameter file (*.bp3)|*.bp3|NorlaniaV3 parameter file (*.sdp)|*.sdp|All files (*.*)|*.*";
        OFD.InitialDirectory = System.Environment.CurrentDirectory;
        if (OFD.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            return;
        }
        string filename = OFD.FileName;
        string comment = "";
        List<Param> par_list;
        // Load file
        try {
            // A file that cannot be parsed is logged and the handler stops without a dialog.
            par_list = Param.LoadParamXmlFile(AppSet, Net, Root.Language, -1, filename, Root.ParManager.Desc, Param.ParamFileEncryptMode.NO_ENCRYPT, out comment);
        } catch (Exception ex) {
            LOG.Error("Unable to load parameter file '" + filename + "'", ex);
            return;
        }
            byte cur_ul = Net.Targets[0].StatusData.UserLevel;
            string[] UlNames = Root.GetUlNames();
            // The user picks which loaded parameters to write; the last argument is false here,
            // while compare passes true.
            ParamSelForm ParSel = new ParamSelForm("Loading param...", cur_ul, UlNames, par_list, Root.ParManager.LockedPath[Root.Language], false);
            if (ParSel.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                return;
            }
            List<Param> par_sel_list = ParSel.GetCheckedParams();
            LOG.Info(string.Format("LoadParam: {0} parameters have been selected", par_sel_list.Count));

            // Compute max UL for selected params
            byte req_maxUL = 0;
            for (int i = 0; i < par_sel_list.Count; i++)
            {
                if (par_sel_list[i].Data[0].Access > req_maxUL)
                {
                    req_maxUL = par_sel_list[i].Data[0].Access;
                }
            }
            // Raise UL if necessary
            if (cur_ul < req_maxUL)
            {
                if (!Root.Change_UserLevel(req_maxUL, false))
                {
                    LOG.Error("LoadParam: unable to change userlevel");
                    return;
                }
            }
            // The write runs off the UI thread with Root disabled, and the finally block
            // re-enables it on every exit.
            Task.Run(() => {
                try {
                    ControlUtils.InvokeIfReq(this, () => {
                        Root.SetEnable(false);
                    });
                    DateTime ST = DateTime.Now;
                    Param.WriteParListRes wpl_res = null;
                    string msg = "";
                    try {
                        wpl_res = Com3Obj.ExecLockedEx(
                            (com) => { return Param.WriteParList(AppSet, Net, com, par_sel_list, Root.ParManager.Datas); },
                            () => { return null; }
                        );
                        // A BasicError result means the write as a whole failed, as opposed to
                        // some parameters being refused.
                        if (wpl_res.BasicError) {
                            msg = "Unable to write parameter to target\r\nPlease check connections.\r\n\r\nLoad from file aborted";
                        }
                    } catch (Exception ex) {
                        msg = "Unable to write parameter to target\r\n" + ex.Message + "\r\n\r\nLoad from file aborted";
                        LOG.Error("Unable to write parameter to target, Param.WriteParList exception", ex);
                    }
                    // A null result means WriteParList threw; it and BasicError both end with the
                    // error box.
                    if ((wpl_res == null) || wpl_res.BasicError) {
                        ControlUtils.InvokeIfReq(this, () => {
                            MessageBox.Show(msg, "Parameter LOAD", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Root.SetEnable(true);
                        });
                        return;
                    }

                    // Ok load done
                    TimeSpan CT = DateTime.Now - ST;
                    int UsrPAR_OK_N = wpl_res.UserParsOk.Count;
                    int UsrPAR_N = wpl_res.UserPars.Count;
                    int time_used = (int)CT.TotalMilliseconds;
                    LOG.Info(string.Format("LoadParams: {0}/{1} user param  - ({2}ms)", UsrPAR_OK_N, UsrPAR_N, time_used));


                    /* Create and write parameter loading info, maladaptation does not to brick 
                       anything just the load tracking */
                    if (AppSet.WorkingReadParInfoData) {
                        // Create disk data for log
                        ParInfoDataType PI = new ParInfoDataType(Net.Targets[0].Settings.ParInfoDataLength);
                        // The record holds the file name, machine and user name, target 0's
                        // application release and repository fields, and the number of parameters
                        // accepted.
                        PI.CreateForParamLoad(filename, System.Environment.MachineName, Environment.UserName, Net.Targets[0].ConfData.AplRel, Net.Targets[0].ConfData.AplRepo, (ushort) wpl_res.UserParsOk.Count);
                        byte[] Data = PI.ConvertToRawData();
                        // If serial com: we must change baudreate to fast the parameter transfer
                        if ((AppSet.SerialSpeed != AppSet.SerialHiSpeed) && Com3Obj.IsSerial()) {
                            if (Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
                                (com) => { return Net.ChangeBaudrate(com, AppSet.SerialHiSpeed); },
                                () => { return Norlania.Com.ReplyResult.OK; }
                            ) != ReplyResult.OK) {
                                LOG.Error("LoadParams: cannot raise baudrate");
                                // This return and the ones below skip the result dialog; the
                                // finally block still re-enables Root.
                                return;
                            }
                        }

                        // Write ParInfoData in the target
                        UInt16 Ofs = 0;
                        // Sends the record in chunks no larger than WorkingStatusDataNByte. 100
                        // bytes with a cap of 32 go as 32, 32, 32 and 4 at offsets 0, 32, 64 and
                        // 96.
                        while (Ofs < Data.Length) {
                            UInt16 N_BYTE = (UInt16)(Data.Length - Ofs);
                            if (N_BYTE > AppSet.WorkingStatusDataNByte) {
                                N_BYTE = (byte)AppSet.WorkingStatusDataNByte;
                            }
                            if (Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
                                    (com) => { return Net.Targets[0].TargetStatusPreset2(com, (byte)N_BYTE, Norlania.Com.StatusDataFormat.ParInfoData, Data, Ofs); },
                                    () => { return Norlania.Com.ReplyResult.OK; }
                                ) != ReplyResult.OK) {
                                LOG.Error("LoadParams: unable to complete configuration download (3)");
                                // After a failed chunk the serial speed is put back before giving
                                // up, and that result is not checked.
                                if ((AppSet.SerialSpeed != AppSet.SerialHiSpeed) && Com3Obj.IsSerial()) {
                                    Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
                                        (com) => { return Net.ChangeBaudrate(com, AppSet.SerialSpeed); },
                                        () => { return Norlania.Com.ReplyResult.OK; }
                                    );
                                }
                                return;
                            }
                            Ofs += N_BYTE;
                        }
                        LOG.Info("LoadParams: ParInfo updated");
                        // If serial com: we must now lower the baudrate
                        if ((AppSet.SerialSpeed != AppSet.SerialHiSpeed) && Com3Obj.IsSerial()) {
                            if (Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
                                    (com) => { return Net.ChangeBaudrate(com, AppSet.SerialSpeed); },
                                    () => { return Norlania.Com.ReplyResult.OK; }
                                ) != ReplyResult.OK) {
                                LOG.Error("LoadParams: cannot lower baudrate");
                                return;
                            }
                        }
                        // Update ParInfoData local copy
                        Net.Targets[0].ParInfoData.Data = Data;
                    }

                    ControlUtils.InvokeIfReq(this, () => {
                        // When all parameters are accepted a plain message box is shown; otherwise
                        // WriteParListResDialog lists the outcome. Both add the file's comment
                        // when there is one.
                        if (wpl_res.UserPars.Count == wpl_res.UserParsOk.Count) {
                            string MSG = string.Format("File {0}\r\nloaded correctly\r\n\r\n{1} parameter(s) written on target", filename, wpl_res.UserParsOk.Count);
                            if (!string.IsNullOrEmpty(comment)) {
                                MSG += "\r\n\r\n" + comment;
                            }
                            MessageBox.Show(MSG, "Parameter file loaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        } else {
                            UsrPAR_OK_N = wpl_res.UserParsOk.Count;
                            UsrPAR_N = wpl_res.UserPars.Count;
                            string labtext = string.Format("{0}/{1} parameter loaded", UsrPAR_OK_N, UsrPAR_N);
                            string t = "File: " + filename;
                            if (!string.IsNullOrEmpty(comment)) {
                                t += "\r\n\r\n" + comment;
                            }
                            WriteParListResDialog F = new WriteParListResDialog(wpl_res, "Parameter file partially loaded", labtext, t);
                            F.ShowDialog();
                        }
                        Root.SetEnable(true);
                    });
                    // Requests a redraw of the grid from ParManager.Datas, which WriteParList
                    // received.
                    NewValuesAvailForGui = true;
                } catch (Exception ex) {
                    LOG.Error("Parameter load failed", ex);
                } finally {
                    ControlUtils.InvokeIfReq(this, () => {
                        Root.SetEnable(true);
                    });
                }
            });
    }

    public void LoadConfigRequestHandler() {
        // Load config from disk file
        OpenFileDialog OFD = new OpenFileDialog();
        string filename1 = Net.Name;
        // The title uses the current target's name when ProjectFuseTargets is set.
        if (AppSet.ProjectFuseTargets) {
            filename1 = Net.Targets[CurrGroupData.TargetN].Name;
        }
        OFD.Title = filename1 + " - Load configuration...";
        OFD.Filter = "NorlaniaV3 target config file (*.bcfg)|*.bcfg";
        OFD.InitialDirectory = System.Environment.CurrentDirectory;
        if (OFD.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            return;
        }
        string filename = OFD.FileName;
        string comment = "";
        List<Param> par_list;
        // Load file
        try {
            // A value of −1 is passed when targets are fused; otherwise the current group's target
            // is passed.
            int target_n = -1;
            if (!AppSet.ProjectFuseTargets) {
                target_n = CurrGroupData.TargetN;
            }
            // Configuration files are read with CFG_CRYPT, whereas parameter files use NO_ENCRYPT.
            par_list = Param.LoadParamXmlFile(AppSet, Net, Root.Language, target_n, filename, Root.ParManager.Desc, Param.ParamFileEncryptMode.CFG_CRYPT, out comment);
        } catch (Exception ex) {
            LOG.Error("Unable to load configuration file '" + filename + "'", ex);
            return;
        }
        // The user must confirm, and the confirmation shows the file's comment.
        string msgtxt = "Are you sure to load the configuration file \r\n" + filename + "\r\n\r\n" + comment;
        if (MessageBox.Show(msgtxt, "Load configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes) {
            LOG.Info("Load config aborted by user");
            return;
        }
        // Prepare
        byte oldUl = Net.Targets[0].StatusData.UserLevel;
        UInt32 result_data = 0;
        // Sends SET_UL_WDGTIME with WorkingUlTimeout before raising the level; every exit after
        // this point sends it again with 0.
        if (Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
            (com) => { return Net.Targets[0].TargetCmd(com, Target.Target.TargetCmdType.SET_UL_WDGTIME, 0, (ushort)AppSet.WorkingUlTimeout, out result_data); },
            () => { return Norlania.Com.ReplyResult.OK; }
        ) != ReplyResult.OK) {
            LOG.Error("LoadConfig: unable to prepare configuration download (1)");
            return;
        }
        // The level is raised to the highest index in GetUlNames, floored at 0, before writing.
        int tmp_ul = (Root.GetUlNames().Length - 1);
        if (tmp_ul < 0) {
            tmp_ul = 0;
        }
        byte ul_max = (byte)tmp_ul;
        bool success = Root.Change_UserLevel(ul_max, true);
        if (!success) {
            LOG.Error("LoadConfig: unable to prepare configuration download (2)");
            return;
        }
        // The write runs off the UI thread; Root is disabled inside and re-enabled in finally.
        Task.Run(() => {
            try {
                ControlUtils.InvokeIfReq(this, () => {
                    Root.SetEnable(false);
                });
                DateTime ST = DateTime.Now;
                Param.WriteParListRes wpl_res = null;
                string msg = "";
                try {
                    // Here the fallback delegate returns an empty result object instead of null.
                    wpl_res = Com3Obj.ExecLockedEx(
                        (com) => { return Param.WriteParList(AppSet, Net, com, par_list, Root.ParManager.Datas); },
                        () => { return new Param.WriteParListRes(); }
                    );
                    if (wpl_res.BasicError) {
                        msg = "Unable to write config to target\r\nPlease check connections.\r\n\r\nLoad from file aborted";
                    }
                } catch (Exception ex) {
                    msg = "Unable to write config to target\r\n" + ex.Message + "\r\n\r\nLoad from file aborted";
                    LOG.Error("Unable to write config to target, Param.WriteParList exception", ex);
                }
                // On failure the old user level is restored and SET_UL_WDGTIME 0 is sent before
                // the error box. Neither result is checked.
                if ((wpl_res == null) || (wpl_res.BasicError)) {
                    Root.Change_UserLevel(oldUl, true);
                    Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
                        (com) => { return Net.Targets[0].TargetCmd(com, Target.Target.TargetCmdType.SET_UL_WDGTIME, 0, 0, out result_data); },
                        () => { return Norlania.Com.ReplyResult.OK; }
                    );
                    ControlUtils.InvokeIfReq(this, () => {
                        MessageBox.Show(msg, "Configuration LOAD", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Root.SetEnable(true);
                    });
                    return;
                }

                // Ok load done
                TimeSpan CT = DateTime.Now - ST;
                int usrPAR_OK_N = wpl_res.UserParsOk.Count;
                int time_used = (int)CT.TotalMilliseconds;
                LOG.Info(string.Format("WriteParams: {0} target param  - ({1}ms)", usrPAR_OK_N, time_used));

                // Reset UL
                success = Root.Change_UserLevel(oldUl, true);
                if (!success) {
                    LOG.Error("LoadConfig: unable to complete configuration download (1)");
                    ControlUtils.InvokeIfReq(this, () => {
                        Root.SetEnable(true);
                    });
                    return;
                }
                // Enable params access
                if (Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
                    (com) => { return Net.Targets[0].TargetCmd(com, Target.Target.TargetCmdType.SET_UL_WDGTIME, 0, 0, out result_data); },
                    () => { return Norlania.Com.ReplyResult.OK; }
                ) != ReplyResult.OK) {
                    LOG.Error("LoadConfig: unable to complete configuration download (2)");
                    ControlUtils.InvokeIfReq(this, () => {
                        Root.SetEnable(true);
                    });
                    return;
                }

                /* Create and write config loading info, maladaptation does not to brick 
                   anything just the load tracking */
                if (AppSet.WorkingReadParInfoData) {
                    // Create disk data for log
                    ParInfoDataType PI = new ParInfoDataType(Net.Targets[0].Settings.ParInfoDataLength);
                    // Unlike the parameter load, the record counts every parameter in the file,
                    // not the accepted ones.
                    PI.CreateForParamLoad(filename, System.Environment.MachineName, Environment.UserName, Net.Targets[0].ConfData.AplRel, Net.Targets[0].ConfData.AplRepo, (ushort) par_list.Count);
                    byte[] Data = PI.ConvertToRawData();
                    // Chunks are sent with the same size cap as in parameter loading, but only
                    // while target 0 is connected, and without any baud rate change. The local
                    // copy is updated either way.
                    if (Net.Targets[0].Connected) {
                        // Write ParInfoData in the target
                        UInt16 Ofs = 0;
                        while (Ofs < Data.Length) {
                            UInt16 N_BYTE = (UInt16)(Data.Length - Ofs);
                            if (N_BYTE > AppSet.WorkingStatusDataNByte) {
                                N_BYTE = (byte)AppSet.WorkingStatusDataNByte;
                            }
                            if (Com3Obj.ExecLockedEx<Norlania.Com.ReplyResult>(
                                    (com) => { return Net.Targets[0].TargetStatusPreset2(com, (byte)N_BYTE, Norlania.Com.StatusDataFormat.ParInfoData, Data, Ofs); },
                                    () => { return Norlania.Com.ReplyResult.OK; }
                                ) != ReplyResult.OK) {
                                LOG.Error("LoadParam: unable to complete configuration download (3)");
                                ControlUtils.InvokeIfReq(this, () => {
                                    Root.SetEnable(true);
                                });
                                return;
                            }
                            Ofs += N_BYTE;
                        }
                    }
                    // Update ParInfoData local copy
                    Net.Targets[0].ParInfoData.Data = Data;
                }

                ControlUtils.InvokeIfReq(this, () => {
                    // A full write gets an information box; a partial one gets a warning box with
                    // accepted and requested counts.
                    if (wpl_res.UserPars.Count == wpl_res.UserParsOk.Count) {
                        usrPAR_OK_N = wpl_res.UserParsOk.Count;
                        MessageBox.Show(string.Format("Configuration file\r\n{0}\r\nloaded correctly\r\n\r\n{1} parameter(s) written on target", filename, usrPAR_OK_N), "Configuration loaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    } else {
                        usrPAR_OK_N = wpl_res.UserParsOk.Count;
                        int usrPAR_N = wpl_res.UserPars.Count;
                        MessageBox.Show(string.Format("Configuration file\r\n {0}\r\nloaded partially\r\n\r\n{1}/{2} parameter(s) written on target", filename, usrPAR_OK_N, usrPAR_N),
                                                        "Configuration partially loaded", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    Root.SetEnable(true);
                });
            } catch (Exception ex) {
                LOG.Error("Configuration load failed", ex);
            } finally {
                ControlUtils.InvokeIfReq(this, () => {
                    Root.SetEnable(true);
                });
            }
        });
        NewValuesAvailForGui = true;
    }

    // Update param values in datagridview
    private void UpdateParamValues() {
        // Wraps the row update with auto-sizing off and layout suspended, restoring both in
        // finally even if the update throws.
        LOG.Info("Start UpdateParamValues()");
        // Off resize lists and cols
        DataGridViewAutoSizeRowsMode OldDRMode = ParamDGV.AutoSizeRowsMode;
        DataGridViewAutoSizeColumnMode OldPNMode = NamCol.AutoSizeMode;
        DataGridViewAutoSizeColumnMode OldPVMode = ValueCol.AutoSizeMode;
        ParamDGV.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
        NamCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        ValueCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        ParamDGV.SuspendLayout();

        try {
            UpdateParamValuesCore();
        } finally {
            ParamDGV.AutoSizeRowsMode = OldDRMode;
            NamCol.AutoSizeMode = OldPNMode;
            ValueCol.AutoSizeMode = OldPVMode;
            ParamDGV.ResumeLayout();
            LOG.Info("End UpdateParamValues()");
        }
    }
    private void UpdateParamValuesCore() {
        LOG.Info("UpdateParamValuesCore()");
        // Rebuilds the value and default text for each row from ParManager.Datas, using the
        // descriptor in the row's Tag. The "???" placeholders stay when data is missing.
        for (int row_n = 0; row_n < ParamDGV.Rows.Count; row_n++) {
            ParamDesc PD = (ParamDesc)ParamDGV.Rows[row_n].Tag;
            string yval_str = "???";
            string yval_def = "???";
            bool valid = false;
            byte table = PD.Table;
            switch (PD.Kind) {
                // These three kinds each read a single parameter at NumberLo, formatted by the
                // descriptor.
                case ParamDesc.DisplayKind.Numeric:
                    // fall through
                case ParamDesc.DisplayKind.List:
                    // fall through
                case ParamDesc.DisplayKind.Bitfield:
                    ComV3.ParamData p = Root.ParManager.Datas[PD.TargetN][table][PD.NumberLo];
                    if ((p != null) && (p.Valid)) {
                        valid = true;
                        yval_str = PD.FormatValue(p.Value);
                        yval_def = PD.FormatValue(p.Default);
                    } 
                    break;
                // A 32-bit value spread over two parameters, low word at NumberLo and high word at
                // NumberHi. Low 0x0010 and high 0x0002 give 0x00020010, which is 131088. Both must
                // be present and Valid.
                case ParamDesc.DisplayKind.Numeric2:
                    ComV3.ParamData pLo = Root.ParManager.Datas[PD.TargetN][table][PD.NumberLo];
                    ComV3.ParamData pHi = Root.ParManager.Datas[PD.TargetN][table][PD.NumberHi];
                    if ((pLo != null) && (pHi != null) && (pLo.Valid) && (pHi.Valid)) {
                        valid = true;
                        UInt32 v32 = pLo.Value | (pHi.Value << 16);
                        yval_str = PD.FormatValue(v32);
                        UInt32 d32 = pLo.Default | (pHi.Default << 16);
                        yval_def = PD.FormatValue(d32);
                    }
                    break;
                // X values are fixed in the descriptor and Y values come from the YNumbers
                // parameters. The output is "[x, y]" per point, joined by "," and a newline, for
                // example "[0, 5],\r\n[10, 7]". Any invalid Y shows "???" and greys the cell.
                case ParamDesc.DisplayKind.Graph: {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        System.Text.StringBuilder sd = new System.Text.StringBuilder();
                        valid = true;
                        for (int i = 0; i < PD.NPoints; i++) {
                            // Get point y value
                            ushort o_n = PD.YNumbers[i];
                            ComV3.ParamData pG = Root.ParManager.Datas[PD.TargetN][table][o_n];
                            bool d_valid = (pG != null) && pG.Valid;
                            UInt32 d_val = (pG != null) ? pG.Value : 0;
                            UInt32 d_def = (pG != null) ? pG.Default : 0;
                            // Format "[x, y]"
                            sb.Append("[");
                            sb.Append(PD.FormatXValue((UInt32)PD.XValues[i]));
                            sb.Append(", ");
                            if (d_valid) {
                                sb.Append(PD.FormatYValue(d_val));
                            } else {
                                sb.Append("???");
                            }
                            sb.Append("]");
                            sd.Append("[");
                            sd.Append(PD.FormatXValue((UInt32)PD.XValues[i]));
                            sd.Append(", ");
                            if (d_valid) {
                                sd.Append(PD.FormatYValue(d_def));
                            } else {
                                sd.Append("???");
                            }
                            sd.Append("]");
                            if (i < (PD.NPoints - 1)) {
                                sb.Append("," + Environment.NewLine);
                                sd.Append("," + Environment.NewLine);
                            }
                            if (!d_valid) {
                                valid = false;
                            }
                        }
                        yval_str = sb.ToString();
                        yval_def = sd.ToString();
                    break;
                    }
                // Both coordinates come from parameters (XNumbers and YNumbers). Either one
                // missing or invalid shows "???" in its place and greys the cell.
                case ParamDesc.DisplayKind.GraphXY: {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        System.Text.StringBuilder sd = new System.Text.StringBuilder();
                        valid = true;
                        for (int i = 0; i < PD.NPoints; i++) {
                            // Get point x value
                            ushort ox_n = PD.XNumbers[i];
                            bool dx_valid = false;
                            UInt32 dx_val = 0;
                            UInt32 dx_def = 0;
                            if (Root.ParManager.Datas[PD.TargetN][table][ox_n] != null) {
                                dx_valid = Root.ParManager.Datas[PD.TargetN][table][ox_n].Valid;
                                dx_val = Root.ParManager.Datas[PD.TargetN][table][ox_n].Value;
                                dx_def = Root.ParManager.Datas[PD.TargetN][table][ox_n].Default;
                            }
                            // Get point y value
                            ushort oy_n = PD.YNumbers[i];
                            bool dy_valid = false;
                            UInt32 dy_val = 0;
                            UInt32 dy_def = 0;
                            if (Root.ParManager.Datas[PD.TargetN][table][oy_n] != null) {
                                dy_valid = Root.ParManager.Datas[PD.TargetN][table][oy_n].Valid;
                                dy_val = Root.ParManager.Datas[PD.TargetN][table][oy_n].Value;
                                dy_def = Root.ParManager.Datas[PD.TargetN][table][oy_n].Default;
                            }
                            // Format "[x, y]"
                            sb.Append("[");
                            if (dx_valid) {
                                sb.Append(PD.FormatXValue(dx_val));
                            } else {
                                sb.Append("???");
                            }
                            sb.Append(", ");
                            if (dy_valid) {
                                sb.Append(PD.FormatYValue(dy_val));
                            } else {
                                sb.Append("???");
                            }
                            sb.Append("]");
                            sd.Append("[");
                            if (dx_valid) {
                                sd.Append(PD.FormatXValue(dx_def));
                            } else {
                                sd.Append("???");
                            }
                            sd.Append(", ");
                            if (dy_valid) {
                                sd.Append(PD.FormatYValue(dy_def));
                            } else {
                                sd.Append("???");
                            }
                            sd.Append("]");
                            if (i < (PD.NPoints - 1)) {
                                sb.Append("," + Environment.NewLine);
                                sd.Append("," + Environment.NewLine);
                            }
                            if ((!dx_valid) || (!dy_valid)) {
                                valid = false;
                            }
                        }
                        yval_str = sb.ToString();
                        yval_def = sd.ToString();
                        break;
                    }
                // A string spans the parameters from GetNumbers. Missing parameters count as 0,
                // and any missing or invalid one greys the cell.
                case ParamDesc.DisplayKind.String: {
                        ushort[] Ns = PD.GetNumbers();
                        UInt32[] nums = new UInt32[Ns.Length];
                        UInt32[] numd = new UInt32[Ns.Length];
                        valid = true;
                        for (int i = 0; i < Ns.Length; i++) {
                            ComV3.ParamData pD = Root.ParManager.Datas[PD.TargetN][table][Ns[i]];
                            nums[i] = (pD != null) ? pD.Value : 0;
                            numd[i] = (pD != null) ? pD.Default : 0;
                            if ((pD == null) || !pD.Valid) {
                                valid = false;
                            }
                        }
                        yval_str = PD.FormatValueStr(nums);
                        yval_def = PD.FormatValueStr(numd);
                        break;
                    }
            }

            DataGridViewCell cellV = ParamDGV.Rows[row_n].Cells[1];
            DataGridViewCell cellD = ParamDGV.Rows[row_n].Cells[2];
            // Values that are not valid are drawn grey; style values are written only when they
            // change.
            Color fc = (valid ? ParamDGV.DefaultCellStyle.ForeColor : Color.Gray);
            if (cellV.Style.ForeColor != fc) {
                cellV.Style.ForeColor = fc;
            }
            // The unit is appended to both texts, so the comparison below is not affected by it.
            if (!string.IsNullOrEmpty(PD.MeasureUnit)) {
                yval_str += " " + PD.MeasureUnit;
                yval_def += " " + PD.MeasureUnit;
            }
            // Assigning only on change keeps unchanged cells from being set again on every poll.
            if (!object.Equals(cellV.Value, yval_str)) {
                cellV.Value = yval_str;
            }
            // When the value differs from the default, the default is shown in red; when they
            // match, a green check mark is shown. A parameter never read shows "???" in both, so
            // it also gets the check mark.
            if (yval_str != yval_def) {
                if (!object.Equals(cellD.Value, yval_def)) {
                    cellD.Value = yval_def;
                }
                if (cellD.Style.ForeColor != System.Drawing.Color.Red) {
                    cellD.Style.ForeColor = System.Drawing.Color.Red;
                }
            } else {
                if (!object.Equals(cellD.Value, "✓")) {
                    cellD.Value = "✓";
                }
                if (cellD.Style.ForeColor != System.Drawing.Color.Green) {
                    cellD.Style.ForeColor = System.Drawing.Color.Green;
                } 
            }
        }
    }

    private void SearchIcon_MouseClick(object sender, MouseEventArgs e) {
        // A click on the search icon, or anywhere in the search row, puts the caret in the search
        // box.
        SearchTB.Focus();
    }

    private void SearchTable_MouseClick(object sender, MouseEventArgs e) {
        SearchTB.Focus();
    }

    private void ModifyParButt_Click(object sender, EventArgs e) {
        // Does the same as a double-click on the value column, for the selected row.
        if (ParamDGV.SelectedRows.Count < 1) {
            return;
        }
        DataGridViewRow Row = ParamDGV.SelectedRows[0];
        ParamDesc PR = Row.Tag as ParamDesc;

        Root.ParViewer.SetParam(PR);
        bool try_change = Root.ParViewer.ParamModify();
        NewValuesAvailForGui = try_change;
    }

    private void LoadConfigButton_Click(object sender, EventArgs e) {
        LoadConfigRequestHandler();
    }

    private void SaveConfButton_Click(object sender, EventArgs e) {
        // Opens the configuration save form without blocking; it receives the user level names and
        // all of ParManager's descriptors and data.
        string[] UlNames = Root.GetUlNames();

        ConfigSaveForm CF = new ConfigSaveForm(Root.AppSet, Root.Net, Root.Icon, UlNames, Root.Language,
            Root.ParManager.LockedPath, Root.ParManager.Desc, Root.ParManager.Datas, -1);
        CF.Show();
    }

    protected override void Dispose(bool disposing) {
        // components holds UpdateTimer, so disposing it stops the polling.
        if (disposing && (components != null))
            components.Dispose();
        base.Dispose(disposing);
    }

    #region Codice generato da Progettazione componenti

    /// <summary>
    /// Builds the layout: the tool strip on top, then a four-row table. The rows are the path label
    /// across all three columns; key logo, prompt and unlock button; the splitter with the grid and
    /// hint text taking the remaining height; and the search row. The grid columns are read-only
    /// and cannot be sorted by the user.
    /// </summary>
    void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParListViewer2));
        this.TableLayout = new System.Windows.Forms.TableLayoutPanel();
        this.DescLabel = new System.Windows.Forms.Label();
        this.PathLabel = new System.Windows.Forms.Label();
        this.KeyLogo = new System.Windows.Forms.PictureBox();
        this.UnlockButton = new System.Windows.Forms.Button();
        this.SearchTable = new System.Windows.Forms.TableLayoutPanel();
        this.SearchTB = new System.Windows.Forms.TextBox();
        this.SearchIcon = new System.Windows.Forms.PictureBox();
        this.ParamHintSplitter = new System.Windows.Forms.SplitContainer();
        this.ParamDGV = new System.Windows.Forms.DataGridView();
        this.NamCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ValueCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DefaultValueCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.HintBrowser = new System.Windows.Forms.TextBox();
        this.ViewerTS = new System.Windows.Forms.ToolStrip();
        this.ConfigDropDown = new System.Windows.Forms.ToolStripDropDownButton();
        this.saveConfigButton = new System.Windows.Forms.ToolStripMenuItem();
        this.loadConfigButton = new System.Windows.Forms.ToolStripMenuItem();
        this.ParamDropDown = new System.Windows.Forms.ToolStripDropDownButton();
        this.saveParamButton = new System.Windows.Forms.ToolStripMenuItem();
        this.loadParamButton = new System.Windows.Forms.ToolStripMenuItem();
        this.CompareButton = new System.Windows.Forms.ToolStripButton();
        this.ModifyParButt = new System.Windows.Forms.ToolStripButton();
        this.ExportButtonGroup = new System.Windows.Forms.ToolStripDropDownButton();
        this.pdfButton = new System.Windows.Forms.ToolStripMenuItem();
        this.csvButton = new System.Windows.Forms.ToolStripMenuItem();
        this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.TableLayout.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.KeyLogo)).BeginInit();
        this.SearchTable.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.SearchIcon)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.ParamHintSplitter)).BeginInit();
        this.ParamHintSplitter.Panel1.SuspendLayout();
        this.ParamHintSplitter.Panel2.SuspendLayout();
        this.ParamHintSplitter.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ParamDGV)).BeginInit();
        this.ViewerTS.SuspendLayout();
        this.SuspendLayout();
        // 
        // TableLayout
        // 
        this.TableLayout.BackColor = System.Drawing.SystemColors.Window;
        this.TableLayout.ColumnCount = 3;
        this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.TableLayout.Controls.Add(this.DescLabel, 1, 1);
        this.TableLayout.Controls.Add(this.PathLabel, 0, 0);
        this.TableLayout.Controls.Add(this.KeyLogo, 0, 1);
        this.TableLayout.Controls.Add(this.UnlockButton, 2, 1);
        this.TableLayout.Controls.Add(this.SearchTable, 0, 3);
        this.TableLayout.Controls.Add(this.ParamHintSplitter, 0, 2);
        this.TableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
        this.TableLayout.Location = new System.Drawing.Point(0, 27);
        this.TableLayout.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        this.TableLayout.Name = "TableLayout";
        this.TableLayout.RowCount = 4;
        this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.TableLayout.Size = new System.Drawing.Size(559, 507);
        this.TableLayout.TabIndex = 0;
        // 
        // DescLabel
        // 
        this.DescLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.DescLabel.AutoSize = true;
        this.DescLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.DescLabel.Location = new System.Drawing.Point(44, 45);
        this.DescLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.DescLabel.Name = "DescLabel";
        this.DescLabel.Size = new System.Drawing.Size(77, 20);
        this.DescLabel.TabIndex = 1;
        this.DescLabel.Text = "<prompt>";
        // 
        // PathLabel
        // 
        this.PathLabel.AutoSize = true;
        this.PathLabel.BackColor = System.Drawing.SystemColors.Control;
        this.TableLayout.SetColumnSpan(this.PathLabel, 3);
        this.PathLabel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.PathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.PathLabel.Location = new System.Drawing.Point(3, 0);
        this.PathLabel.Name = "PathLabel";
        this.PathLabel.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
        this.PathLabel.Size = new System.Drawing.Size(553, 32);
        this.PathLabel.TabIndex = 0;
        this.PathLabel.Text = "<param_list>";
        // 
        // KeyLogo
        // 
        this.KeyLogo.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.KeyLogo.ErrorImage = global::Norlania.Properties.Resources.Key;
        this.KeyLogo.Image = global::Norlania.Properties.Resources.Key;
        this.KeyLogo.Location = new System.Drawing.Point(4, 39);
        this.KeyLogo.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        this.KeyLogo.Name = "KeyLogo";
        this.KeyLogo.Size = new System.Drawing.Size(32, 32);
        this.KeyLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.KeyLogo.TabIndex = 2;
        this.KeyLogo.TabStop = false;
        // 
        // UnlockButton
        // 
        this.UnlockButton.Dock = System.Windows.Forms.DockStyle.Fill;
        this.UnlockButton.Location = new System.Drawing.Point(455, 36);
        this.UnlockButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        this.UnlockButton.Name = "UnlockButton";
        this.UnlockButton.Size = new System.Drawing.Size(100, 39);
        this.UnlockButton.TabIndex = 1;
        this.UnlockButton.Text = "&Unlock ...";
        this.UnlockButton.UseVisualStyleBackColor = true;
        this.UnlockButton.Click += new System.EventHandler(this.UnlockButton_Click);
        // 
        // SearchTable
        // 
        this.SearchTable.AutoSize = true;
        this.SearchTable.ColumnCount = 2;
        this.TableLayout.SetColumnSpan(this.SearchTable, 3);
        this.SearchTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.SearchTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.SearchTable.Controls.Add(this.SearchTB, 1, 0);
        this.SearchTable.Controls.Add(this.SearchIcon, 0, 0);
        this.SearchTable.Dock = System.Windows.Forms.DockStyle.Fill;
        this.SearchTable.Location = new System.Drawing.Point(0, 483);
        this.SearchTable.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
        this.SearchTable.Name = "SearchTable";
        this.SearchTable.RowCount = 1;
        this.SearchTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.SearchTable.Size = new System.Drawing.Size(559, 24);
        this.SearchTable.TabIndex = 5;
        this.SearchTable.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SearchTable_MouseClick);
        // 
        // SearchTB
        // 
        this.SearchTB.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.SearchTB.Dock = System.Windows.Forms.DockStyle.Fill;
        this.SearchTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.SearchTB.Location = new System.Drawing.Point(24, 0);
        this.SearchTB.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
        this.SearchTB.Name = "SearchTB";
        this.SearchTB.Size = new System.Drawing.Size(535, 21);
        this.SearchTB.TabIndex = 5;
        this.SearchTB.TextChanged += new System.EventHandler(this.SearchTB_TextChanged);
        this.SearchTB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SearchTB_KeyDown);
        // 
        // SearchIcon
        // 
        this.SearchIcon.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.SearchIcon.Image = global::Norlania.Properties.Resources.Search;
        this.SearchIcon.Location = new System.Drawing.Point(0, 0);
        this.SearchIcon.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
        this.SearchIcon.Name = "SearchIcon";
        this.SearchIcon.Size = new System.Drawing.Size(24, 24);
        this.SearchIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.SearchIcon.TabIndex = 4;
        this.SearchIcon.TabStop = false;
        this.SearchIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SearchIcon_MouseClick);
        // 
        // ParamHintSplitter
        // 
        this.TableLayout.SetColumnSpan(this.ParamHintSplitter, 3);
        this.ParamHintSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ParamHintSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        this.ParamHintSplitter.Location = new System.Drawing.Point(3, 82);
        this.ParamHintSplitter.Name = "ParamHintSplitter";
        // 
        // ParamHintSplitter.Panel1
        // 
        this.ParamHintSplitter.Panel1.Controls.Add(this.ParamDGV);
        this.ParamHintSplitter.Panel1MinSize = 200;
        // 
        // ParamHintSplitter.Panel2
        // 
        this.ParamHintSplitter.Panel2.Controls.Add(this.HintBrowser);
        this.ParamHintSplitter.Panel2MinSize = 0;
        this.ParamHintSplitter.Size = new System.Drawing.Size(553, 398);
        this.ParamHintSplitter.SplitterDistance = 373;
        this.ParamHintSplitter.TabIndex = 6;
        // 
        // ParamDGV
        // 
        this.ParamDGV.AllowUserToAddRows = false;
        this.ParamDGV.AllowUserToDeleteRows = false;
        this.ParamDGV.AllowUserToResizeColumns = false;
        this.ParamDGV.AllowUserToResizeRows = false;
        dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightGray;
        this.ParamDGV.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
        this.ParamDGV.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
        this.ParamDGV.BackgroundColor = System.Drawing.SystemColors.Control;
        this.ParamDGV.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
        this.ParamDGV.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
        dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
        dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
        dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Control;
        dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.WindowText;
        dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.ParamDGV.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
        this.ParamDGV.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.ParamDGV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NamCol,
            this.ValueCol,
            this.DefaultValueCol});
        dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
        dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
        dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
        this.ParamDGV.DefaultCellStyle = dataGridViewCellStyle3;
        this.ParamDGV.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ParamDGV.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
        this.ParamDGV.EnableHeadersVisualStyles = false;
        this.ParamDGV.Location = new System.Drawing.Point(0, 0);
        this.ParamDGV.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
        this.ParamDGV.MultiSelect = false;
        this.ParamDGV.Name = "ParamDGV";
        this.ParamDGV.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
        this.ParamDGV.RowHeadersVisible = false;
        this.ParamDGV.RowHeadersWidth = 62;
        this.ParamDGV.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
        this.ParamDGV.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.ParamDGV.Size = new System.Drawing.Size(373, 398);
        this.ParamDGV.TabIndex = 4;
        this.ParamDGV.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ParamDGV_CellDoubleClick);
        this.ParamDGV.SelectionChanged += new System.EventHandler(this.ParamDGV_SelectionChanged);
        // 
        // NamCol
        // 
        this.NamCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        this.NamCol.HeaderText = "Name";
        this.NamCol.MinimumWidth = 8;
        this.NamCol.Name = "NamCol";
        this.NamCol.ReadOnly = true;
        this.NamCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.NamCol.Width = 53;
        // 
        // ValueCol
        // 
        this.ValueCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.ValueCol.DefaultCellStyle = dataGridViewCellStyle4;
        this.ValueCol.HeaderText = "Value";
        this.ValueCol.MinimumWidth = 8;
        this.ValueCol.Name = "ValueCol";
        this.ValueCol.ReadOnly = true;
        this.ValueCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.ValueCol.Width = 49;
        // 
        // DefaultValueCol
        // 
        this.DefaultValueCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.DefaultValueCol.DefaultCellStyle = dataGridViewCellStyle5;
        this.DefaultValueCol.HeaderText = "Default";
        this.DefaultValueCol.Name = "DefaultValueCol";
        this.DefaultValueCol.ReadOnly = true;
        this.DefaultValueCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        // 
        // HintBrowser
        // 
        this.HintBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
        this.HintBrowser.Location = new System.Drawing.Point(0, 0);
        this.HintBrowser.MinimumSize = new System.Drawing.Size(20, 20);
        this.HintBrowser.Multiline = true;
        this.HintBrowser.Name = "HintBrowser";
        this.HintBrowser.Size = new System.Drawing.Size(176, 398);
        this.HintBrowser.TabIndex = 0;
        // 
        // ViewerTS
        // 
        this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
        this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.ConfigDropDown,
            this.ParamDropDown,
            this.CompareButton,
            this.ModifyParButt,
            this.ExportButtonGroup});
        this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
        this.ViewerTS.Location = new System.Drawing.Point(0, 0);
        this.ViewerTS.Name = "ViewerTS";
        this.ViewerTS.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
        this.ViewerTS.Size = new System.Drawing.Size(559, 27);
        this.ViewerTS.TabIndex = 4;
        this.ViewerTS.Text = "toolStrip1";
        // 
        // ConfigDropDown
        // 
        this.ConfigDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.ConfigDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveConfigButton,
            this.loadConfigButton});
        this.ConfigDropDown.Image = ((System.Drawing.Image)(resources.GetObject("ConfigDropDown.Image")));
        this.ConfigDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.ConfigDropDown.Name = "ConfigDropDown";
        this.ConfigDropDown.Size = new System.Drawing.Size(77, 19);
        this.ConfigDropDown.Text = "Config File";
        // 
        // saveConfigButton
        // 
        this.saveConfigButton.Image = global::Norlania.Properties.Resources.Add;
        this.saveConfigButton.Name = "saveConfigButton";
        this.saveConfigButton.Size = new System.Drawing.Size(189, 22);
        this.saveConfigButton.Text = "Create new config file";
        this.saveConfigButton.Click += new System.EventHandler(this.SaveConfButton_Click);
        // 
        // loadConfigButton
        // 
        this.loadConfigButton.Image = global::Norlania.Properties.Resources.Download;
        this.loadConfigButton.Name = "loadConfigButton";
        this.loadConfigButton.Size = new System.Drawing.Size(189, 22);
        this.loadConfigButton.Text = "Load config file";
        this.loadConfigButton.Click += new System.EventHandler(this.LoadConfigButton_Click);
        // 
        // ParamDropDown
        // 
        this.ParamDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.ParamDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveParamButton,
            this.loadParamButton});
        this.ParamDropDown.Image = global::Norlania.Properties.Resources.Copy;
        this.ParamDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.ParamDropDown.Name = "ParamDropDown";
        this.ParamDropDown.Size = new System.Drawing.Size(75, 19);
        this.ParamDropDown.Text = "Param File";
        // 
        // saveParamButton
        // 
        this.saveParamButton.Image = global::Norlania.Properties.Resources.Save;
        this.saveParamButton.Name = "saveParamButton";
        this.saveParamButton.Size = new System.Drawing.Size(176, 22);
        this.saveParamButton.Text = "Save parameter file";
        this.saveParamButton.Click += new System.EventHandler(this.SaveButton_Click);
        // 
        // loadParamButton
        // 
        this.loadParamButton.Image = global::Norlania.Properties.Resources.Open;
        this.loadParamButton.Name = "loadParamButton";
        this.loadParamButton.Size = new System.Drawing.Size(176, 22);
        this.loadParamButton.Text = "Load parameter file";
        this.loadParamButton.Click += new System.EventHandler(this.LoadButton_Click);
        // 
        // CompareButton
        // 
        this.CompareButton.Image = global::Norlania.Properties.Resources.Copy;
        this.CompareButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.CompareButton.Name = "CompareButton";
        this.CompareButton.Size = new System.Drawing.Size(89, 24);
        this.CompareButton.Text = "&Compare...";
        this.CompareButton.Click += new System.EventHandler(this.CompareButton_Click);
        // 
        // ModifyParButt
        // 
        this.ModifyParButt.Image = global::Norlania.Properties.Resources.Write;
        this.ModifyParButt.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.ModifyParButt.Name = "ModifyParButt";
        this.ModifyParButt.Size = new System.Drawing.Size(89, 24);
        this.ModifyParButt.Text = "&Modify par";
        this.ModifyParButt.Click += new System.EventHandler(this.ModifyParButt_Click);
        // 
        // ExportButtonGroup
        // 
        this.ExportButtonGroup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pdfButton,
            this.csvButton});
        this.ExportButtonGroup.Image = global::Norlania.Properties.Resources.Preferences;
        this.ExportButtonGroup.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.ExportButtonGroup.Name = "ExportButtonGroup";
        this.ExportButtonGroup.Size = new System.Drawing.Size(85, 24);
        this.ExportButtonGroup.Text = "Export ...";
        // 
        // pdfButton
        // 
        this.pdfButton.Image = global::Norlania.Properties.Resources.Pdf;
        this.pdfButton.Name = "pdfButton";
        this.pdfButton.Size = new System.Drawing.Size(95, 22);
        this.pdfButton.Text = "PDF";
        this.pdfButton.Click += new System.EventHandler(this.pdfButton_Click);
        // 
        // csvButton
        // 
        this.csvButton.Image = global::Norlania.Properties.Resources.CsvFile;
        this.csvButton.Name = "csvButton";
        this.csvButton.Size = new System.Drawing.Size(95, 22);
        this.csvButton.Text = "CSV";
        this.csvButton.Click += new System.EventHandler(this.csvButton_Click);
        // 
        // UpdateTimer
        // 
        this.UpdateTimer.Interval = 250;
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
        // 
        // ParListViewer2
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.TableLayout);
        this.Controls.Add(this.ViewerTS);
        this.DoubleBuffered = true;
        this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
        this.Name = "ParListViewer2";
        this.Size = new System.Drawing.Size(559, 534);
        this.TableLayout.ResumeLayout(false);
        this.TableLayout.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.KeyLogo)).EndInit();
        this.SearchTable.ResumeLayout(false);
        this.SearchTable.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.SearchIcon)).EndInit();
        this.ParamHintSplitter.Panel1.ResumeLayout(false);
        this.ParamHintSplitter.Panel2.ResumeLayout(false);
        this.ParamHintSplitter.Panel2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ParamHintSplitter)).EndInit();
        this.ParamHintSplitter.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.ParamDGV)).EndInit();
        this.ViewerTS.ResumeLayout(false);
        this.ViewerTS.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }


    #endregion
}
