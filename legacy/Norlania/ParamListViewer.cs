/*
 * Shows one parameter group of a connected device in a grid and drives the file and device actions
 * on it. SetParamList picks the matching descriptors and FillDgv fills the grid and the shared
 * selection list SelParams. UpdateViewer is called each GUI cycle: it runs the actions that most
 * toolbar clicks only flag, starts a background download of the selected values into
 * Root.ParamDatas, and redraws values when a download or a write reports new data. SelParams is
 * shared with the download task under a lock, and DownloadAbort lets SuspendCom stop that task.
 * Parameter saves and parameter and config loads run their device traffic on a separate task while
 * the main window is disabled.
 */
using Norlania.Com;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Norlania
{
    // ================
    // PUBLIC INTERFACE
    // ================
    public partial class ParamListViewer: Viewer
    {
        /// <summary>
        /// Hands the host the designer-built toolbar, so the buttons whose visibility RefreshGui
        /// and FillDgv change are the ones the host shows.
        /// </summary>
        public override ToolStrip ViewerToolBar { get { return ViewerTS; } }
        /// <summary>
        /// sort asks SetParamList to order the grid by name after each fill. ntarg goes to the base
        /// Viewer and is read back as TargetN, where a negative value means all targets are handled
        /// together.
        /// </summary>
        public ParamListViewer(MainForm root, int ntarg, bool sort): base(root, ntarg)
        {
            //  ----------------------
            //  Prepare panel design Init this Viewer's attributes and
            //  set colors and image based on uservisible flags
            //  ----------------------
            this.Font = SystemFonts.MessageBoxFont;
            // Runs after the Font assignment above, so the controls it creates without an explicit
            // font take the system message-box font.
            this.InitializeComponent();
            this.Dock = DockStyle.Fill;
            // The search icon and text box are shown only when the working settings enable
            // parameter search; when hidden, the filter stays empty and the grid shows the whole
            // group.
            Boolean s = root.AppSet.WorkingUseSearchPar;
            this.SearchIcon.Visible = s;
            this.SearchTB.Visible = s;
            this.Sort = sort;
            // These two settings are only the starting state: RefreshGui, run from ResumeCom and
            // every UpdateViewer, sets both buttons again from the user level alone.
            this.NotDefButton.Visible = AppSet.WorkingEnParNotDef;
            this.CompareButton.Visible = AppSet.WorkingEnParCompare;
        }
        /// <summary>
        /// Binds the viewer to a group: it updates the header, the lock widgets and the hint pane,
        /// collects the group's descriptors into CurrGroupParams and fills the grid with no filter.
        /// Values are not read here; FillDgv sets RequestSelParamsDownload so the next UpdateViewer
        /// starts the download.
        /// </summary>
        public void SetParamList(ParamGroupData d)
        {
            // Stored first because FindParamMatchingPath and FillDgv read CurrGroupData for the
            // lock state and the target number.
            CurrGroupData = d;
            //  ----------------------
            //  Init UI controls ...
            //  ----------------------
            var path = d.Desc.FormatPath(false);
            // An empty formatted path is the root and is shown as the whole device list; a
            // non-empty path P is shown as 'Group: P'.
            if (String.IsNullOrEmpty(path))
                path = "Device parameter list";
            else
                path = "Group: " + path;
            this.PathLabel.Text = path;
            this.PathLabel.BackColor = SystemColors.Window;
            this.PathLabel.ForeColor = SystemColors.WindowText;
            this.DescLabel.Text = d.Desc.Desc;
            // The key picture, prompt text and Unlock button appear only while the group is
            // locked. FindParamMatchingPath returns no descriptors for a locked group, so FillDgv
            // hides the grid until the group is unlocked.
            this.KeyLogo.Visible = d.Locked;
            this.DescLabel.Visible = d.Locked;
            this.UnlockButton.Visible = d.Locked;
            // Clearing the search box before the fill below means the grid starts with the whole
            // group.
            this.SearchTB.Text = "";
            //  ----------------------
            //  Selected parameters
            //  ----------------------
            this.CurrGroupParams = this.FindParamMatchingPath(d.Desc.Path);
            //  -------------------
            //  Fill parameter's data grid.
            //  -------------------
            this.FillDgv("");
            //  -------------------
            //  If the grid need to be sorted do a a sorting by default on the Name column.
            //  (this should happen only for the 'parameter menu without tree group' case.)
            //  -------------------
            if (this.Sort)
                ParamDGV.Sort(this.ParamDGV.Columns[0], ListSortDirection.Ascending);
            //  ------------------------
            //  Load item hint if present and show it
            //  ------------------------
            if (String.IsNullOrEmpty(d.Desc.HintFile))
            {
                // No hint file collapses the right-hand panel so the grid takes the full width.
                this.ParamHintSplitter.Panel2Collapsed = true;
            }
            else
            {
                // Any read failure, such as a missing file, collapses the hint panel and logs a
                // warning instead of stopping the group from showing.
                try
                {
                    var hint = System.IO.File.ReadAllText(d.Desc.HintFile);
                    this.ParamHintSplitter.Panel2Collapsed = false;
                    this.HintBrowser.Text = hint;
                }
                catch
                {
                    this.ParamHintSplitter.Panel2Collapsed = true;
                    LOG.Warning(string.Format("Unable to open hint file {0}", d.Desc.HintFile));
                }
            }
        }
        /// <summary>
        /// Resets the viewer for a new run of UpdateViewer calls: it drops any request flags raised
        /// before, forces a fresh download of the rows shown and redraws the grid at once from the
        /// values already held in Root.ParamDatas.
        /// </summary>
        public override void ResumeCom(ComV3 mcom)
        {
            byte ul = 0;

            // A non-negative TargetN selects that target's user level; a negative one, meaning all
            // targets together, uses target 0.
            if (TargetN >= 0) ul = Net.Targets[TargetN].StatusData.UserLevel;
            else ul = Net.Targets[0].StatusData.UserLevel;

            // Button visibility is set before anything else so it matches the current user level.
            RefreshGui(ul);
            this.SaveParamsRequest = false;
            this.LoadParamsRequest = false;
            this.NotDefaultRequest = false;
            this.CompareParamsRequest = false;
            this.LoadConfigRequest = false;
            this.SaveConfigRequest = false;
            // Set so the first UpdateViewer call starts a background download of the rows now in
            // the grid.
            this.RequestSelParamsDownload = true;
            this.NewValuesAvailForGui = false;

            // Shows the cached values straight away, with '???' in gray for anything not yet read,
            // until the download reports new data.
            UpdateParamValues();
        }
        /// <summary>
        /// Called each GUI cycle. It refreshes button visibility, runs each flagged action once in
        /// a fixed order (save, load, load config, save config, not-default, compare), starts a
        /// download if one is requested and none is running, applies a pending single-parameter
        /// change and finally redraws values if new data has arrived.
        /// </summary>
        public override void UpdateViewer(ComV3 mcom)
        {
            byte ul = 0;

            if (TargetN >= 0) ul = Net.Targets[TargetN].StatusData.UserLevel;
            else ul = Net.Targets[0].StatusData.UserLevel;

            RefreshGui(ul);

            //  ================================================
            //  Handle parameters save/load action here.
            //  ================================================
            if (this.SaveParamsRequest == true)
            {
                // Each flag is cleared before its handler runs, so the action runs once per click
                // even though the handler shows dialogs.
                this.SaveParamsRequest = false;
                // Saving, loading, not-default and compare use the group's own target number
                // rather than TargetN, so a per-target view works on that group's device.
                this.SaveParamRequestHandler(mcom, this.CurrGroupData.TargetN);
            }
            if (this.LoadParamsRequest == true)
            {
                this.LoadParamsRequest = false;
                this.LoadParamRequestHandler(mcom, this.CurrGroupData.TargetN);
            }
            if (this.LoadConfigRequest == true)
            {
                this.LoadConfigRequest = false;
                this.LoadConfigRequestHandler(mcom);
            }
            if (this.SaveConfigRequest == true)
            {
                this.SaveConfigRequest = false;
                this.SaveConfigRequestHandler(mcom);
            }
            if (this.NotDefaultRequest == true)
            {
                this.NotDefaultRequest = false;
                this.NotDefaultRequestHandler(mcom, this.CurrGroupData.TargetN);
            }
            if (this.CompareParamsRequest == true)
            {
                this.CompareParamsRequest = false;
                this.CompareToFile(mcom, this.CurrGroupData.TargetN);
            }
            // If a download is already running the request flag stays set, so a new selection made
            // meanwhile, for example by a search, is fetched once the running task ends.
            if (this.RequestSelParamsDownload && !DownloadInProgress)
            {
                // The abort flag is cleared before the task starts, so a stale abort from an
                // earlier SuspendCom does not end this download at once.
                DownloadAbort.Abort = false;
                this.DownloadInProgress = true;
                this.RequestSelParamsDownload = false;
                // The task is not awaited; it reports back only through NewValuesAvailForGui and
                // DownloadInProgress, which later UpdateViewer calls read.
                _ = Task.Run(() => this.DownloadSelParams(mcom));
            }
            if (this.ModifyParReq)
            {
                this.ModifyParReq = false;

                // Root.ModifyParam runs here on the GUI cycle; its boolean result decides whether
                // the grid is redrawn below in this same call.
                var new_values = Root.ModifyParam(this.TargetN, this.ModifyParDesc, mcom);
                this.NewValuesAvailForGui = new_values;
            }
            if (this.NewValuesAvailForGui)
            {
                this.NewValuesAvailForGui = false;
                // The redraw happens on the GUI side; DownloadSelParams only sets the flag and
                // does not touch the grid.
                this.UpdateParamValues();
            }
        }
        /// <summary>
        /// Only asks the running download to stop; DownloadInProgress is cleared by
        /// DownloadSelParams itself once its loops end.
        /// </summary>
        public override void SuspendCom()
        {
            if (this.DownloadInProgress)
                this.DownloadAbort.Abort = true;
        }
        // ------------------------
        // Download of selected parameters from present target
        // ------------------------
        void DownloadSelParams(ComV3 com)
        {
            // With no connection nothing is read, but the redraw flag is still set so the grid
            // shows whatever values are already held.
            if (!Root.Connected)
            {
                this.NewValuesAvailForGui = true;
                this.DownloadInProgress = false;
                return;
            }

            List<UInt16> plist;
            byte ul = 0;

            // The user level is read once, before the loops, and decides which of the selected
            // descriptors SelParams returns for each table.
            if (this.TargetN >= 0) ul = Net.Targets[TargetN].StatusData.UserLevel;
            else ul = Net.Targets[0].StatusData.UserLevel;

            for (int ntarg = 0; ntarg < Net.Targets.Length; ++ntarg)
            {
                // With TargetN = -1 every target is read; otherwise only TargetN. For example
                // TargetN = 1 with three targets reads only index 1.
                if (this.TargetN >= 0 && ntarg != TargetN) continue;
                uint tableN = Root.ParamDesc[ntarg, Root.Language].GetTableN();
                for (byte ntable = 0; ntable < tableN; ++ntable)
                {
                    // The lock keeps FillDgv from clearing or refilling SelParams while the index
                    // list for this table is built.
                    lock (SelParams)
                    {
                        plist = SelParams.GetParamIdxList(ntarg, ul, ntable);
                    }
                    if (plist.Count >= 1)
                    {
                        //  Need for sort in case of LoadHwf
                        plist.Sort();
                        // res starts true, so the result of ReadParamList alone decides the
                        // outcome.
                        bool res = true;
                        try
                        {
                            var st = DateTime.Now;
                            // ReadParamList is given Root.ParamDatas[ntarg][ntable], the table
                            // UpdateParamValues reads, and DownloadAbort, the flag SuspendCom
                            // sets.
                            res = res && Param.ReadParamList(AppSet, Net.Targets[ntarg], com, plist, ntable, Root.ParamDatas[ntarg][ntable], DownloadAbort);
                            var dt = (DateTime.Now - st);
                            if (res)
                            {
                                LOG.Info(string.Format("Download {0} par in {1} ms", plist.Count, (int)(dt.TotalMilliseconds)));
                                // Set after each successful table, so with two tables an
                                // UpdateViewer call between them can already redraw the first
                                // table's values.
                                this.NewValuesAvailForGui = true;
                            }
                            else
                            {
                                // A false result is logged as an abort when the abort flag is set
                                // and as a read error otherwise; in both cases the loop goes on
                                // with the next table.
                                if (!DownloadAbort.Abort)
                                    LOG.Error("ParamListViewer: Unable to download parameter list");
                                else
                                    LOG.Info("ParamListViewer: Download aborted");
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception is logged for this table only, and the remaining tables
                            // and targets are still tried.
                            LOG.Error("ParamListViewer: Unable to download parameter list", ex);
                        }
                    }
                }
            }
            // Cleared at the end, which lets UpdateViewer start the next requested download.
            DownloadInProgress = false;
        }
        // ================
        // PRIVATE INTERFACE
        // ================
        ParamGroupData CurrGroupData;
        /// <summary>
        /// Descriptors of the current group that pass the user-level and lock checks, keyed by
        /// FormatPathName; FillDgv filters them by key.
        /// </summary>
        Dictionary<string, ParamDesc> CurrGroupParams;
        /// <summary>
        /// The descriptors shown in the grid, rebuilt by FillDgv on the GUI thread and read by
        /// DownloadSelParams on a task, so both accesses sit inside lock(SelParams).
        /// </summary>
        ParamDescList SelParams = new ParamDescList();
        /// <summary>
        /// Shared abort flag: cleared by UpdateViewer before a download, set by SuspendCom, passed
        /// to ReadParamList and checked when logging a failed table.
        /// </summary>
        Param.ParamAbortObject DownloadAbort = new Param.ParamAbortObject();
        //  ParLoad/SaveParam functions are triggered by a button that then
        //  trigger data handling in the next GUI cycle
        bool SaveParamsRequest;
        bool LoadParamsRequest;
        bool NotDefaultRequest;
        bool CompareParamsRequest;
        /// <summary>
        /// Set by the download task, by a finished parameter modification or by a load, and
        /// consumed by UpdateViewer to redraw values.
        /// </summary>
        bool NewValuesAvailForGui;
        /// <summary>
        /// Raised by FillDgv and ResumeCom; stays pending while a download is running.
        /// </summary>
        bool RequestSelParamsDownload;
        /// <summary>
        /// True from the start of a download task until it finishes; blocks a second concurrent
        /// download.
        /// </summary>
        bool DownloadInProgress;
        bool Sort;
        /// <summary>
        /// ModifyParReq and ModifyParDesc carry a value-edit request from a double-click or the
        /// Modify button to the next UpdateViewer call.
        /// </summary>
        bool ModifyParReq;
        ParamDesc ModifyParDesc;
        bool LoadConfigRequest;
        bool SaveConfigRequest;
        const UInt16 LoadCfgTimeoutMs = 500;
        /// <summary>
        /// The handlers need the ComV3 channel, which only UpdateViewer receives, so the click just
        /// raises the flag.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            this.SaveParamsRequest = true;
        }
        private void LoadButton_Click(object sender, EventArgs e)
        {
            this.LoadParamsRequest = true;
        }
        private void NotDefaultBtn_Click(object sender, EventArgs e)
        {
            this.NotDefaultRequest = true;
        }
        private void CompareButton_Click(object sender, EventArgs e)
        {
            this.CompareParamsRequest = true;
        }
        /// <summary>
        /// Opens the not-default form without blocking; registering it with Root and removing it on
        /// close keeps Root's list of open dialogs in step.
        /// </summary>
        public void NotDefaultRequestHandler(ComV3 mcom, int target_n)
        {
            ParamNotDefForm pn = new ParamNotDefForm(Root, target_n);
            Root.AddDialog(pn);
            pn.FormClosed += (sender, e) => { Root.RemoveDialog(pn); };
            pn.Show();
        }
        /// <summary>
        /// Compares the typed text with the group's password exactly, case included; on a match the
        /// group is marked unlocked and Root refreshes the parameter tree for that target.
        /// </summary>
        private void UnlockButton_Click(object sender, EventArgs e)
        {
            PwdForm f = new PwdForm(AppSet, "Enter password", CurrGroupData.Desc.Prompt,
                        PwdMode.ASK_STRING, "");

            // Cancelling or closing the password form does nothing and shows no message.
            var res = f.ShowDialog();
            if (res == DialogResult.OK)
            {
                if (f.GetValueString() == this.CurrGroupData.Desc.Password)
                {
                    this.CurrGroupData.Locked = false;
                    Root.RefreshParameterTree(CurrGroupData.TargetN);
                }
                else
                {
                    MessageBox.Show("Unable to unlock parameter group.\r\n" +
                        "The password is wrong.\r\n" +
                        "Please try again.",
                        "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Exports the rows currently in the grid, so a search filter limits what is written, with
        /// names and value text as displayed, units included.
        /// </summary>
        private void pdfButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog s = new SaveFileDialog();
            // With fused targets the file is named after the network, otherwise after the group's
            // target; the yyMMMdd-HHmmss stamp gives names that differ per second.
            var finalfname = Net.Name;
            if (!AppSet.ProjectFuseTargets) finalfname = Net.Targets[CurrGroupData.TargetN].Name;
            s.FileName = string.Format("{0}_Params-{1}.pdf", finalfname, DateTime.Now.ToString("yyMMMdd-HHmmss"));
            s.Title = string.Format("{0} - Export parameters to PDF...", finalfname);
            s.Filter = "PDF (*.pdf)|*.pdf|All files (*.*)|*.*";
            s.InitialDirectory = Environment.CurrentDirectory;
            // Cancelling the dialog only writes a debug log entry.
            if (s.ShowDialog() != DialogResult.OK)
            {
                LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, "Parameter export aborted");
                return ;
            }
            try
            {
                //  --------------------
                //  Prepare MigraDoc document 
                //  --------------------
                var doc = new Document();
                // The document title uses project name index 0 whatever the language, while the
                // heading paragraph below uses the current language's name.
                doc.Info.Title = $"{AppSet.ProjectNames[0]}: {CurrGroupData.Desc.FormatPath(true)}'";
                doc.Info.Subject = "Parameter list export";
                doc.Info.Author = System.Windows.Forms.Application.ProductName;
                doc.Styles["Normal"].Font.Name = "Times New Roman";
                var styleTable = doc.Styles.AddStyle("TableHeader", "Normal");
                styleTable.Font.Bold = true;

                //  Each MigraDoc document needs at least one section.
                var sec = doc.AddSection();
                
                // Start Page Numbering at 1 (this is default anyway)
                sec.PageSetup.StartingNumber = 1;

                // Create a paragraph with centered page number.
                var paraFooter = new Paragraph();
                paraFooter.Format.Alignment = ParagraphAlignment.Center;
                paraFooter.AddText("Page ");
                paraFooter.AddPageField();
                paraFooter.AddText(" of ");
                paraFooter.AddNumPagesField();

                // Add paragraph to footer for odd pages.
                sec.Footers.Primary.Add(paraFooter);
                sec.PageSetup.PageFormat = PageFormat.A4;
                Unit x; Unit y;
                // For A4, x comes back as 210 mm; after the two 15 mm margins set below, the table
                // width becomes 180 mm.
                PageSetup.GetPageSize(sec.PageSetup.PageFormat, out x, out y);
                sec.PageSetup.LeftMargin = Unit.FromMillimeter(15);
                sec.PageSetup.RightMargin = Unit.FromMillimeter(15);
                sec.PageSetup.TopMargin = Unit.FromMillimeter(20);
                sec.PageSetup.BottomMargin = Unit.FromMillimeter(20);

                // Calculate the table width
                x = Unit.FromMillimeter(x.Millimeter - sec.PageSetup.LeftMargin.Millimeter - sec.PageSetup.RightMargin.Millimeter);

                // paraFooter is reused as a plain variable for body paragraphs from here; the
                // footer paragraph has already been added to the section.
                paraFooter = sec.AddParagraph(AppSet.ProjectNames[Root.Language]);
                paraFooter.Format.Font.Size = 16;
                paraFooter.Format.Font.Color = Colors.DarkBlue;

                var ind = 0;
                var groupstring = CurrGroupData.Desc.FormatPath(true);
                // The user level name comes from target 0 because ind is fixed at 0, even when the
                // exported group belongs to another target.
                var ulstring = StatusViewer.Desc[0, Root.Language].UserLevelNames[Net.Targets[ind].StatusData.UserLevel];

                string groupNameUl;
                if (string.IsNullOrEmpty(groupstring))
                    groupNameUl = string.Format("All parameters  -  Userlevel={0}", ulstring);
                else
                    groupNameUl = string.Format("{0}  -   Userlevel={1}", CurrGroupData.Desc.FormatPath(true), ulstring);

                paraFooter = sec.AddParagraph(groupNameUl);
                paraFooter.Format.Font.Size = 14;
                paraFooter.Format.Font.Color = Colors.Black;
                paraFooter = sec.AddParagraph("Date: ");
                paraFooter.AddDateField();

                paraFooter.AddLineBreak();
                paraFooter.AddLineBreak();

                var table = new Table();
                table.Borders.Width = 0.75;
                var col_Name = table.AddColumn();
                col_Name.Format.Alignment = ParagraphAlignment.Left;
                var col_Value = table.AddColumn();
                col_Value.Format.Alignment = ParagraphAlignment.Left;
                // Widest measured text per column, in millimetres; used below to size the name column.
                var max_strlen_px = new double[ParamDGV.ColumnCount];

                // Measures with the Normal style font, set to Times New Roman above, so the widths
                // follow the font of the rendered table text.
                var tm = new TextMeasurement(doc.Styles["Normal"].Font);

                // - -------------------------------------

                var row = table.AddRow();
                // The header row uses the bold TableHeader style and is table row 0, so grid row n
                // becomes table row n + 1.
                row.Style = "TableHeader";
                row.Cells[0].AddParagraph("Parameter");
                row.Cells[1].AddParagraph("Value");

                for (var nrow = 0; nrow < ParamDGV.Rows.Count; nrow++)
                {
                    var grid_row = ParamDGV.Rows[nrow];
                    row = table.AddRow();

                    // Fill: riga per riga setta il valore nella tabella pdf, individua il massimo della stringa lungo ogni colonna
                    // di modo da settare la width del pdf
                    for (var ncol = 0; ncol < grid_row.Cells.Count; ncol++)
                    {
                        var pdf_cell = row.Cells[ncol];
                        // Cells are converted with ToString; name cells hold the FormatPathName
                        // key and value cells start as an empty string in FillDgv before
                        // UpdateParamValues fills them.
                        groupstring = grid_row.Cells[ncol].Value.ToString();
                        pdf_cell.AddParagraph(groupstring);
                        // measure string - display on x
                        double strlen_px = tm.MeasureString(groupstring, UnitType.Millimeter).Width;
                        // Keeps the widest text per grid column; only column 0 is used later, for
                        // the name column width.
                        if (max_strlen_px[ncol] < strlen_px) max_strlen_px[ncol] = strlen_px;
                    }
                }
                

                table.SetEdge(0, 0, 2, ParamDGV.Rows.Count, Edge.Box, BorderStyle.Single, 1.5, Colors.Black);
                // The name column is its widest text plus 5 mm; for example a 40 mm name gives a
                // 45 mm column. The value column takes the rest of the printable width, e.g.
                // 180 - 45 = 135 mm.
                col_Name.Width = Unit.FromMillimeter(max_strlen_px[0]+5);
                col_Value.Width = Unit.FromMillimeter(x.Millimeter - col_Name.Width.Millimeter);

                sec.Add(table);

                var PdfRenderer = new PdfDocumentRenderer();
                PdfRenderer.Document = doc;
                // Rendering lays out the document and resolves the page, page-count and date
                // fields before the PDF is saved to the chosen path.
                PdfRenderer.RenderDocument();
                PdfRenderer.PdfDocument.Save(s.FileName);

                LOG.Info(string.Format("PDF export '{0}' done\r\n{1} parameter saved",
                    s.FileName, ParamDGV.Rows.Count));
                MessageBox.Show(string.Format("PDF export to {0} done\r\n{1} parameter saved",
                    s.FileName, ParamDGV.Rows.Count),
                    "Save PDF done", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            catch (Exception ex)
            {
                // Any failure while building, rendering or saving is logged and shown with the
                // exception message; nothing is retried.
                LOG.Error(string.Format("PDF export: cannot save {0}", s.FileName), ex);
                MessageBox.Show("Unable to save PDF file " + s.FileName + "\r\n" + ex.Message,
                    "Save PDF error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes a commented header and then one line per grid row, each cell followed by '; ',
        /// e.g. 'Name; 12.5 V; '. The writer opens in append mode, so choosing an existing file
        /// adds this block, starting with an empty line, after its current contents.
        /// </summary>
        private void csvButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog s = new SaveFileDialog();
            var finalfname = Net.Name;
            if (!AppSet.ProjectFuseTargets) finalfname = Net.Targets[CurrGroupData.TargetN].Name;
            s.FileName = string.Format("{0}_Params-{1}.csv", finalfname, DateTime.Now.ToString("yyMMMdd-HHmmss"));
            s.Title = string.Format("{0} - Export parameters to CSV...", finalfname);
            s.Filter = "Comma separated values (*.csv)|*.csv|All files (*.*)|*.*";
            s.InitialDirectory = Environment.CurrentDirectory;
            if (s.ShowDialog() != DialogResult.OK) { LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, "Parameter export aborted");  return; }

            try
            {
                StreamWriter file = new StreamWriter(s.FileName, true);
                // Intestazione
                file.WriteLine("");
                // Header lines start with '#': the product name and version, then the group path
                // or 'All parameters' and the user level name of target 0.
                file.WriteLine("# Parameter list export");
                file.WriteLine("# {0}: {1}", System.Windows.Forms.Application.ProductName, System.Windows.Forms.Application.ProductVersion);
                var ind = 0;
                var groupstring = CurrGroupData.Desc.FormatPath(true);
                var ulstring = StatusViewer.Desc[0, Root.Language].UserLevelNames[Net.Targets[ind].StatusData.UserLevel];
                string groupNameUl;
                if (string.IsNullOrEmpty(groupstring))
                    groupNameUl = string.Format("# All parameters, Userlevel={0}", ulstring);
                else
                    groupNameUl = string.Format("# {0}, Userlevel={1}", CurrGroupData.Desc.FormatPath(true), ulstring);
                file.WriteLine(groupNameUl);

                // righe parametri
                for (var nrow = 0; nrow < ParamDGV.Rows.Count; nrow++)
                {
                    var grid_row = ParamDGV.Rows[nrow];
                    for (var ncol = 0; ncol < grid_row.Cells.Count; ncol++)
                    {
                        groupstring = grid_row.Cells[ncol].Value.ToString();
                        file.Write(groupstring);
                        file.Write("; ");
                    }
                    file.WriteLine("");
                }

                // Closing flushes the buffered text to the file; the log and message count the
                // grid rows.
                file.Close();
                LOG.Info(string.Format("CSV export '{0}' done\r\n{1} parameter saved",
                    s.FileName, ParamDGV.Rows.Count));
                MessageBox.Show(string.Format("CSV export to {0} done\r\n{1} parameter saved",
                    s.FileName, ParamDGV.Rows.Count),
                    "Save CSV done", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                LOG.Error(string.Format("CSV export: cannot save {0}", s.FileName), ex);
                MessageBox.Show("Unable to save CSV file " + s.FileName + "\r\n" + ex.Message,
                    "Save CSV error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        // Set visible buttons depending on user level 
        void RefreshGui(byte ul)
        {
            // Each button appears when the user level is at least its configured minimum; e.g.
            // with WorkingParSaveMinUl = 2, levels 0 and 1 hide Save, Compare and Not Default and
            // level 2 shows them.
            this.SaveButton.Visible = (ul >= AppSet.WorkingParSaveMinUl);
            this.CompareButton.Visible = (ul >= AppSet.WorkingParSaveMinUl);
            this.NotDefButton.Visible = (ul >= AppSet.WorkingParSaveMinUl);
            this.SaveConfButton.Visible = (ul >= AppSet.WorkingCfgSaveMinUl);
            this.LoadConfigButton.Visible = (ul >= AppSet.WorkingCfgLoadMinUl);
            this.LoadButton.Visible = (ul >= AppSet.WorkingParLoadMinUl);
            // The separator before the config buttons is shown when either config button is.
            this.ToolSep1.Visible = ((ul >= AppSet.WorkingCfgSaveMinUl) || (ul >= AppSet.WorkingCfgLoadMinUl));
        }
        /// <summary>
        /// Each keystroke rebuilds the grid through FillDgv, which also requests a download for the
        /// filtered rows, and sorts by name whatever the sort setting. The box turns green when
        /// something matches and LightCoral when nothing does.
        /// </summary>
        private void SearchTB_TextChanged(object sender, EventArgs e)
        {
            this.FillDgv(this.SearchTB.Text);
            ParamDGV.Sort(this.ParamDGV.Columns[0], ListSortDirection.Ascending);
            if (string.IsNullOrEmpty(this.SearchTB.Text)) this.SearchTB.BackColor = System.Drawing.SystemColors.Window;
            else if (this.ParamDGV.Rows.Count > 0) this.SearchTB.BackColor = Color.LightGreen;
            else this.SearchTB.BackColor = Color.LightCoral;
        }
        // Filter table of variables with given path and return dictionary of unique name<->param desc
        Dictionary<string, ParamDesc> FindParamMatchingPath(string[] path)
        {
            // Returns descriptors whose path starts with the given path: for path {A, B}, a
            // descriptor at {A, B, C} matches, {A} fails because it is shorter and {A, X} fails on
            // the second element. A null path matches every descriptor, which gives the whole
            // device list.
            var out_dic = new Dictionary<string, ParamDesc>();
            // for each target -- fundamental for fused version
            for (var ntarg = 0; ntarg < Root.Net.Targets.Length; ntarg++)
            {
                // TargetN = -1 scans all targets, so with fused targets one grid can hold
                // parameters of several devices.
                if (this.TargetN != -1 && ntarg != this.TargetN) continue; // No fused version and target number not matching
                // for each descriptor check for data needs
                for (int i = 0; i < Root.ParamDesc[ntarg, Root.Language].Count; i++)
                {
                    var ok = true; // Descriptor ok ?
                    var p = Root.ParamDesc[ntarg, Root.Language][i];
                    // check path match
                    if (path != null)
                        for (int nsub = 0; nsub < path.Length; nsub++)
                        {
                            if ((nsub >= p.Path.Length) || (path[nsub] != p.Path[nsub]))
                            {
                                ok = false;
                                break;
                            }
                        }

                    // check userlevel
                    if (!p.IsUlValid(Net.Targets[ntarg].StatusData.UserLevel))
                        ok = false;

                    //  Sometime ParamListViewer has CurrGroupData == null (while searching parameters, for instance) and
                    //  AppSet.ProjectFuseTargets == false, leading to a crash. Then a check is here with clear action of object.
                    if (CurrGroupData != null)
                    {
                        //  Check password lock
                        if (CurrGroupData.Locked || !CurrGroupData.Visible)
                            ok = false;
                    }

                    // FormatPathName must give a distinct key for each selected descriptor;
                    // Dictionary.Add throws ArgumentException on a repeated key.
                    if (ok)
                        out_dic.Add(p.FormatPathName(), p);
                }
            }
            return out_dic;
        }
        /// <summary>
        /// Rebuilds the grid rows and SelParams from CurrGroupParams under the SelParams lock. The
        /// filter is matched case-insensitively as a substring of the key, so 'volt' keeps a key
        /// containing 'Voltage'. Each row carries its descriptor in Tag, which the redraw, export,
        /// modify and selection handlers read.
        /// </summary>
        void FillDgv(string filter)
        {
            lock (SelParams)
            {
                // Rows and SelParams are cleared and filled together so the download list matches
                // the rows shown.
                ParamDGV.Rows.Clear();
                SelParams.Clear();

                string filter_mat = "";
                int avail_pars = 0;

                if (!String.IsNullOrEmpty(filter))
                    filter_mat = filter.ToLower();

                foreach (var p in this.CurrGroupParams)
                {
                    var ok = false;
                    if (String.IsNullOrEmpty(filter_mat)) ok = true;
                    else ok = (p.Key.ToLower().Contains(filter_mat));
                    // Check userlevel
                    if (!p.Value.IsUlValid(Net.Targets[CurrGroupData.TargetN].StatusData.UserLevel)) ok = false;

                    if (ok)
                    {
                        int row = ParamDGV.Rows.Add(new object[] { p.Key, "" });
                        ParamDGV.Rows[row].Tag = p.Value;
                        SelParams.Add(p.Value);
                        avail_pars++;
                    }
                }
                // With no rows the grid, the Modify button and the export menu are hidden, e.g.
                // for a locked group or a search with no match.
                if (avail_pars > 0)
                {
                    this.ParamDGV.Visible = true;
                    this.ModifyParButt.Visible = true;
                    this.ExportButtonGroup.Visible = true;
                }
                else
                {
                    this.ParamDGV.Visible = false;
                    this.ModifyParButt.Visible = false;
                    this.ExportButtonGroup.Visible = false;
                }
                // Asks the next UpdateViewer for a download of the new selection; new rows show an
                // empty value until the redraw that follows it.
                this.RequestSelParamsDownload = true;
            }
        }
        /// <summary>
        /// Escape empties the box, which raises TextChanged and restores the full group; Up or Down
        /// moves focus to the grid so the arrow keys browse the results.
        /// </summary>
        private void SearchTB_KeyDown(object sender, KeyEventArgs e)
        {
            // Esc = clear
            if (e.KeyCode == Keys.Escape)
            {
                this.SearchTB.Text = "";
                e.Handled = true;
            }
            // arrow = pass the focus to grid
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                this.ParamDGV.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Row index -1 is the header row and is ignored. Double-clicking a name asks Root to
        /// select the parameter; double-clicking a value queues an edit for the next UpdateViewer
        /// call, like the Modify button.
        /// </summary>
        private void ParamDGV_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var par_rows = this.ParamDGV.Rows;
            var rown = e.RowIndex;
            if (rown < 0 || rown >= par_rows.Count) return;
            var desc = par_rows[rown].Tag as ParamDesc;
            if (e.ColumnIndex == 0) // The param name has been cliccked.
            {
                Root.SelectParam(this.TargetN, desc);
            }
            else if (e.ColumnIndex == 1) // The param value has been clicked.
            {
                this.ModifyParDesc = desc;
                this.ModifyParReq = true;
            }
        }

        /// <summary>
        /// Compares the device with a parameter file. In fused mode target_n may be negative and
        /// the user level, level names and locked paths come from target 0; otherwise target_n must
        /// be a valid index, and the first check rejects negative values.
        /// </summary>
        public void CompareToFile(ComV3 mcom, int target_n)
        {
            if (target_n < 0 && AppSet.ProjectFuseTargets == false)
            {
                LOG.Error("CompareToFile: sanity check failed, targets not fused but target_n<0");
                return;
            }

            OpenFileDialog s = new OpenFileDialog();

            // Tile - Working folder
            if (AppSet.ProjectFuseTargets == true) s.Title = string.Format("{0} - Compare parameters...", Net.Name);
            else s.Title = string.Format("{0} - Compare parameters...", Net.Targets[target_n].Name);
            s.Filter = "NorlaniaV3 parameter file (*.bp3)|*.bp3|All files (*.*)|*.*";
            s.InitialDirectory = Environment.CurrentDirectory;
            if (s.ShowDialog() != DialogResult.OK)
                return;

            var filename = s.FileName;
            string comment = "";
            byte ul;
            string[] uldesc;
            ParamGroupDict lock_dict;

            // The file is read as an unencrypted parameter file for target_n.
            var par_list_file = Param.LoadParamXmlFile(
                AppSet, Net, Root.Language, target_n, filename, Root.ParamDesc,
                Param.ParamFileEncryptMode.NO_ENCRYPT, out comment);

            if (AppSet.ProjectFuseTargets == true)
            {
                ul = Net.Targets[0].StatusData.UserLevel;
                uldesc = StatusViewer.Desc[0, Root.Language].UserLevelNames;
                lock_dict = Root.ParamLockedPath[0, Root.Language];
            }
            else
            {
                ul = Net.Targets[target_n].StatusData.UserLevel;
                uldesc = StatusViewer.Desc[target_n, Root.Language].UserLevelNames;
                lock_dict = Root.ParamLockedPath[target_n, Root.Language];
            }

            //  Build list of loadable parameter that are the intersection of 
            //  file params and target params
            var psf = new ParamSelForm("Comparing parameters...", ul, uldesc, par_list_file, lock_dict, true);

            // Cancelling the selection ends the comparison with nothing changed on the device.
            if (psf.ShowDialog() != DialogResult.OK) return;

            //  Build list of parameter to load as the one checked in the list form
            var par_list = psf.GetCheckedParams();

            //  Find max UL level in loadable parameters
            byte max_load_ul = 0;
            // Finds the highest Access among the checked parameters' first data words; e.g.
            // accesses 1, 3 and 2 give 3, and the device is raised to level 3 only if it is now
            // below that.
            foreach (var p in par_list)
            {
                if (p.Data[0].Access > max_load_ul) max_load_ul = p.Data[0].Access;
            }

            //  Set UL level of target
            if (ul < max_load_ul)
            {
                // A refused level change ends the comparison with a log entry and no message box.
                var success = StatusViewer.Change_UserLevel(mcom, max_load_ul, false);
                if (!success)
                {
                    LOG.Error(string.Format("CompareToFile: Unable to change userlevel, '{0}' load aborted", filename));
                    return;
                }
            }

            // Instance the form
            var f = new ParamCompareForm(par_list, Root, mcom, target_n);
            // The compare form is non-modal and tracked by Root until it closes; a level raised
            // above is not restored here.
            Root.AddDialog(f);
            f.FormClosed += (sender, e) => { Root.RemoveDialog(f); };
            f.Show();
        }

        // Save Param button request handler
        public void SaveParamRequestHandler(ComV3 mcom, int target_n)
        {
            //  ===============
            //  Show file save dialog
            //  ================
            SaveFileDialog s = new SaveFileDialog();

            // Preset a nice filename
            var finalfname = Net.Name;
            // Fused targets name the file after the network, otherwise after target_n, as in the
            // PDF and CSV exports.
            if (!AppSet.ProjectFuseTargets) finalfname = Net.Targets[target_n].Name;
            s.FileName = string.Format("{0}_Params-{1}.bp3", finalfname, DateTime.Now.ToString("yyMMMdd-HHmmss"));
            // Tile - Working folder
            s.Title = string.Format("{0} - Save parameters...", finalfname);
            s.Filter = "NorlaniaV3 parameter file (*.bp3)|*.bp3|All files (*.*)|*.*";
            s.InitialDirectory = Environment.CurrentDirectory;
            if (s.ShowDialog() != DialogResult.OK)
            {
                LOG.Info("Parameter save aborted");
                return;
            }

            var filename = s.FileName;

            // All device traffic runs on a task; UI work goes through InvokeIfReq, and the main
            // window stays disabled until one of the two message boxes is closed.
            Task.Run(() => {
                ControlUtils.InvokeIfReq(this, () => { Root.SetEnable(false); });
                // GetMaxUl(target_n) gives the user level passed to the read, rather than the
                // target's current level.
                byte max_ul = Root.GetMaxUl(target_n);

                // param download
                List<UInt16>[][] param_lists = new List<UInt16>[Net.Targets.Length][];
                // One inner array per target, sized by that target's table count, e.g. two tables
                // give two null slots; the same array goes to the read and then to
                // SaveParamXmlFile.
                for (int i = 0; i < Net.Targets.Length; i++)
                {
                    uint tableN = Root.ParamDesc[i, Root.Language].GetTableN();
                    param_lists[i] = new List<UInt16>[tableN];
                }

                var res = Param.ReadParamsFromTarget(Root, mcom, target_n, max_ul, param_lists, null);
                // On a failed read no file is written; the window is re-enabled inside the same UI
                // callback that shows the error.
                if (res == false) // Exception occurred during parameters reading.
                {
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        MessageBox.Show("Unable to read parameter from target\r\n" +
                            "Please check connections.\r\n\r\n" +
                            "Save to file aborted",
                            "Parameter SAVE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Root.SetEnable(true);
                    });
                    return;
                }

                // param_subset save
                string dummy_comment = "";
                // The file is written unencrypted with an empty comment, and the count
                // SaveParamXmlFile returns is quoted in the confirmation.
                var saved_par_count = Param.SaveParamXmlFile(Root, target_n, filename, param_lists,
                    Param.ParamFileEncryptMode.NO_ENCRYPT, dummy_comment);

                ControlUtils.InvokeIfReq(this, () =>
                {
                    MessageBox.Show(string.Format("{0} parameter saved correctly to file\r\n{1}",
                        saved_par_count, filename),
                        "Parameter SAVE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Root.SetEnable(true);
                });
                return;
            });
        }
        // Enable or not modification button on param selected
        private void ParamDGV_SelectionChanged(object sender, EventArgs e)
        {
            // Shows Modify only when the target's current user level reaches the Access of the
            // parameter's low data word; with no selected row or no descriptor the button keeps
            // its state.
            if (ParamDGV.SelectedRows.Count < 1) return;
            var desc = (ParamDesc)(ParamDGV.SelectedRows[0].Tag);
            if (desc == null) return;
            desc.GetNumbers();
            byte req_ul = Root.ParamDatas[desc.TargetN][desc.Table][desc.NumberLo].Access;
            Target.Target dev = Net.Targets[desc.TargetN];
            this.ModifyParButt.Visible = dev.StatusData.UserLevel >= req_ul;
        }
        /// <summary>
        /// Writes parameters chosen from a .bp3 or .sdp file to target_n. In order: pick the file,
        /// parse it, let the user check parameters, raise the user level if needed, then write on a
        /// task, optionally store ParInfo, report and flag a redraw. A cancel or failure before the
        /// task leaves the device untouched.
        /// </summary>
        public void LoadParamRequestHandler(ComV3 com, int target_n)
        {
            //  =====================
            //  File open dialog
            //  =====================
            OpenFileDialog s = new OpenFileDialog();
            // Filename + Target
            var finalfname = Net.Name;
            if (AppSet.ProjectFuseTargets) finalfname = Net.Targets[target_n].Name;
            s.Title = finalfname + " - Load parameters...";
            s.Filter = "NorlaniaV3 parameter file (*.bp3)|*.bp3|NorlaniaV3 parameter file (*.sdp)|*.sdp|All files (*.*)|*.*";
            s.InitialDirectory = Environment.CurrentDirectory;
            if (s.ShowDialog() != DialogResult.OK)
                return;
            string filename = s.FileName;
            string comment = "";
            // ==============
            // Load params
            // ==============
            List<Param> par_list_file;
            try
            {
                // -1 is passed when targets are fused, matching the all-targets convention of
                // TargetN; otherwise only target_n applies.
                int a_target_n = -1;
                if (!AppSet.ProjectFuseTargets) a_target_n = target_n;
                par_list_file = Param.LoadParamXmlFile(AppSet, Net, Root.Language, a_target_n, filename, Root.ParamDesc,
                    Param.ParamFileEncryptMode.NO_ENCRYPT, out comment);
            }
            catch (Exception e)
            {
                // A file that cannot be parsed is only logged; no message box is shown.
                LOG.Error("Unable to load parameter file '" + filename + "'", e);
                return;
            }

            //================
            //  Select params that can be set given ul of file vs ul of system
            //================
            byte dev_ul = Net.Targets[target_n].StatusData.UserLevel;
            string[] dev_uldesc = StatusViewer.Desc[target_n, Root.Language].UserLevelNames;
            var psf = new ParamSelForm("Loading param...", dev_ul, dev_uldesc, par_list_file,
                this.Root.ParamLockedPath[target_n, Root.Language], false);
            var res1 = psf.ShowDialog();
            if (res1 != DialogResult.OK)
                return;

            List<Param> par_sel_list = psf.GetCheckedParams();
            LOG.Info(string.Format("LoadParam: {0} user params have been selected", par_sel_list.Count));

            // ==========================
            // find max ul Required parameters
            // ==========================
            byte max_load_ul = 0;
            // Same max-Access scan as in CompareToFile: the level is raised once, to the highest
            // Access among the checked parameters.
            for (int i = 0; i < par_sel_list.Count; i++)
            {
                if (par_sel_list[i].Data[0].Access > max_load_ul) max_load_ul = par_sel_list[i].Data[0].Access;
            }

            // ==========================
            //  Set UL level of target
            // ==========================
            if (dev_ul < max_load_ul)
            {
                var success = StatusViewer.Change_UserLevel(com, max_load_ul, false);
                if (!success)
                {
                    LOG.Error("LoadParam: unable to change userlevel");
                    return;
                }
            }

            // ==============
            // Load params
            // ==============
            //  Load parameters in a separate thread
            Task.Run(() =>
            {
                // The window is disabled first and re-enabled on each return below.
                ControlUtils.InvokeIfReq(this, () => { Root.SetEnable(false); });
                var dt = DateTime.Now;
                Param.WriteParListRes wpl_res = null;
                string msg = "";
                try
                {
                    // BasicError marks a write that failed as a whole; UserPars and UserParsOk
                    // give the requested and accepted parameters used in the messages below.
                    wpl_res = Param.WriteParList(AppSet, Net, com, par_sel_list, Root.ParamDatas);
                    if (wpl_res.BasicError)
                        msg = "Unable to write parameter to target\r\n" +
                              "Please check connections.\r\n\r\n" +
                              "Load from file aborted";
                }
                catch (Exception e)
                {
                    msg = "Unable to write parameter to target\r\n" +
                          e.Message + "\r\n\r\n" +
                          "Load from file aborted";
                    LOG.Error("Unable to write parameter to target, Param.WriteParList exception", e);
                }
                // wpl_res is null only when WriteParList threw; that case and BasicError share one
                // error path that shows msg.
                if (wpl_res == null || wpl_res.BasicError)
                {
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        MessageBox.Show(msg,
                            "Parameter LOAD", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Root.SetEnable(true);
                    });
                    return;
                }
                else
                {
                    TimeSpan dt_meas = DateTime.Now - dt;
                    LOG.Info(string.Format("LoadParams: {0}/{1} user param  - ({2}ms)", wpl_res.UserParsOk.Count, wpl_res.UserPars.Count, (int)dt_meas.TotalMilliseconds));
                }

                // ===============
                // ParInfo data update
                // ===============
                if (AppSet.WorkingReadParInfoData == true)
                {
                    // The ParInfo record gets the file name, machine name, user name, the target's
                    // AplRel and AplRepo and the count of accepted parameters, and is converted to
                    // a byte buffer of the target's configured length.
                    ParInfoDataType pi = new ParInfoDataType(Net.Targets[target_n].Settings.ParInfoDataLength);
                    pi.CreateForParamLoad(filename, System.Environment.MachineName, System.Environment.UserName,
                        Net.Targets[target_n].ConfData.AplRel, Net.Targets[target_n].ConfData.AplRepo,
                         (UInt16)wpl_res.UserParsOk.Count);
                    var buf = pi.ConvertToRawData();
                    // Without a connection the buffer is only stored locally below. On a serial
                    // link whose normal and high speeds differ, the baud rate is raised for the
                    // transfer and lowered after it.
                    if (Net.Targets[target_n].Connected)
                    {
                        // ParInfo is transfered using a lot standard busloads, it could be a long time, raise baudrate
                        if (AppSet.SerialSpeed != AppSet.SerialHiSpeed && com.IsSerial() && Net.ChangeBaudrate(com, AppSet.SerialHiSpeed) != Target.Error.NO_ERROR)
                        {
                            // Failing to raise the speed ends the task with the window re-enabled
                            // but no result message and no redraw flag.
                            LOG.Error("LoadParams: cannot raise baudrate");
                            ControlUtils.InvokeIfReq(this, () => { Root.SetEnable(true); });
                            return;
                        }
                        // Sends the buffer in chunks of at most WorkingStatusDataNByte bytes at
                        // offset nwrite; e.g. 100 bytes with a limit of 32 go as 32, 32, 32 and 4
                        // at offsets 0, 32, 64 and 96.
                        for (UInt16 nwrite = 0; nwrite < buf.Length; )
                        {
                            UInt16 n = (UInt16)(buf.Length - nwrite);
                            if (n > AppSet.WorkingStatusDataNByte) n = (byte)AppSet.WorkingStatusDataNByte;
                            if (Net.Targets[target_n].TargetStatusPreset2(com, (byte)n, StatusDataFormat.ParInfoData, buf, nwrite) != Target.Error.NO_ERROR)
                            {
                                LOG.Error("LoadParams: unable to complete configuration download (3)");
                                // A failed chunk restores the normal speed before leaving, so the
                                // link does not stay at high speed.
                                if (AppSet.SerialSpeed != AppSet.SerialHiSpeed && com.IsSerial()) Net.ChangeBaudrate(com, AppSet.SerialSpeed);
                                ControlUtils.InvokeIfReq(this, () => { Root.SetEnable(true); });
                                return;
                            }
                            nwrite += n;
                        }
                        LOG.Info("LoadParams: ParInfo updated");
                        if (AppSet.SerialSpeed != AppSet.SerialHiSpeed && com.IsSerial() && Net.ChangeBaudrate(com, AppSet.SerialSpeed) != Target.Error.NO_ERROR)
                        {
                            LOG.Error("LoadParams: cannot lower baudrate");
                            ControlUtils.InvokeIfReq(this, () => { Root.SetEnable(true); });
                            return;
                        }
                    }
                    // The local copy is updated even when the target is not connected.
                    Net.Targets[target_n].ParInfoData.Data = buf;
                }

                // ============
                // Done - show result
                // ============
                ControlUtils.InvokeIfReq(this, () =>
                {
                    // All accepted gives a plain message with the file's comment; a shortfall
                    // opens WriteParListResDialog with the accepted/requested counts.
                    if (wpl_res.UserPars.Count == wpl_res.UserParsOk.Count)
                    {
                        // File load ok
                        string msgok = string.Format("File {0}\r\nloaded correctly\r\n\r\n{1} parameter(s) written on target",
                            filename, wpl_res.UserParsOk.Count);
                        if (!String.IsNullOrEmpty(comment))
                            msgok += "\r\n\r\n" + comment;
                        MessageBox.Show(msgok, "Parameter file loaded",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // File load partial
                        string msgbase = String.Format("{0}/{1} parameter loaded", wpl_res.UserParsOk.Count, wpl_res.UserPars.Count);
                        string comm = String.Format("File: {0}", filename);
                        if (!String.IsNullOrEmpty(comment))
                            comm += "\r\n\r\n" + comment;
                        var f = new WriteParListResDialog(wpl_res, "Parameter file partially loaded",
                            msgbase, comm);
                        f.ShowDialog();
                    }
                    Root.SetEnable(true);
                });

                // Set at the end of the task so a later UpdateViewer redraws the grid values.
                NewValuesAvailForGui = true;
                return;
            });
        }
        /// <summary>
        /// Loads a .bcfg configuration onto target 0 after confirmation. It saves target 0's user
        /// level, optionally sets a user-level watchdog time, raises the level to GetMaxUl(0),
        /// writes on a task, then restores the saved level and clears the watchdog time after both
        /// a successful and a failed write.
        /// </summary>
        private void LoadConfigRequestHandler(ComV3 mcom)
        {
            //  ==================
            //  Show file load dialog
            //  ==================
            OpenFileDialog s = new OpenFileDialog();
            var finalfname = Net.Name;
            if (AppSet.ProjectFuseTargets) finalfname = Net.Targets[CurrGroupData.TargetN].Name;
            s.Title = string.Format("{0} - Load configuration...", finalfname);
            s.Filter = "NorlaniaV3 target config file (*.bcfg)|*.bcfg";
            s.InitialDirectory = Environment.CurrentDirectory;
            if (s.ShowDialog() != DialogResult.OK)
                return;
            string filename = s.FileName;
            string comment = "";

            //  ========================
            //  File loading!!
            //  ========================
            List<Param> par_list;
            try
            {
                int a_target_n = -1;
                // -1 when fused, else the group's target, as for parameter loading; the file is
                // read in CFG_CRYPT mode.
                if (!AppSet.ProjectFuseTargets) a_target_n = CurrGroupData.TargetN;
                par_list = Param.LoadParamXmlFile(AppSet, Net, Root.Language, a_target_n, filename, Root.ParamDesc,
                       Param.ParamFileEncryptMode.CFG_CRYPT, out comment);
            }
            catch (Exception e)
            {
                LOG.Error("Unable to load configuration file '" + filename + "'", e);
                return;
            }

            // The confirmation shows the file's comment; anything but Yes stops before the device
            // is touched.
            if (MessageBox.Show("Are you sure to load the configuration file \r\n " + filename + "\r\n\r\n" + comment,
                "Load configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                LOG.Info("Load config aborted by user");
                return;
            }

            //  -------------------
            //  Set high ul
            //  -------------------
            // Remember actual ul
            byte saved_user_level = Net.Targets[0].StatusData.UserLevel;
            uint cmd_res = 0;
            // Switch WDG timeout
            if (Net.Targets[0].Connected && AppSet.WorkingCfgUseUlWdg)
            {
                // With WorkingCfgUseUlWdg, the watchdog time is set to WorkingUlTimeout before the
                // level change and reset to 0 when the load ends; a failure here stops before the
                // level changes.
                if ( Net.Targets[0].TargetCmd(mcom, Target.Target.TargetCmdType.SET_UL_WDGTIME, 0, (UInt16)AppSet.WorkingUlTimeout, out cmd_res) != Target.Error.NO_ERROR)
                {
                    LOG.Error("LoadConfig: unable to prepare configuration download (1)");
                    return;
                }
            }
            // Maximum UL level allowed
            byte target_ul = Root.GetMaxUl(0);
            // A refused level change stops before any parameter is written.
            var success = StatusViewer.Change_UserLevel(mcom, target_ul, true);
            if (!success)
            {
                LOG.Error("LoadConfig: unable to prepare configuration download (2)");
                return;
            }

            //  ---------------------------
            //  Config Load!
            //  ---------------------------
            Task.Run(() =>
            {
                ControlUtils.InvokeIfReq(this, () => { Root.SetEnable(false); });
                var dt = DateTime.Now;
                Param.WriteParListRes wpl_res = null;
                string msg = "";
                try
                {
                    // Writes every entry of the file: unlike parameter loading there is no
                    // selection form.
                    wpl_res = Param.WriteParList(AppSet, Net, mcom, par_list, Root.ParamDatas);
                    if (wpl_res.BasicError)
                        msg = "Unable to write config to target\r\n" +
                              "Please check connections.\r\n\r\n" +
                              "Load from file aborted";
                }
                catch (Exception e)
                {
                    msg = "Unable to write configto target\r\n" +
                          e.Message + "\r\n\r\n" +
                          "Load from file aborted";
                    LOG.Error("Unable to write config to target, Param.WriteParList exception", e);
                }
                if (wpl_res == null || wpl_res.BasicError)
                {
                    // Return to original ul
                    StatusViewer.Change_UserLevel(mcom, saved_user_level, true);
                    // On write failure the level and the watchdog time are restored before the
                    // error is shown, and their results are ignored.
                    if (Net.Targets[0].Connected && AppSet.WorkingCfgUseUlWdg) Net.Targets[0].TargetCmd(mcom, Target.Target.TargetCmdType.SET_UL_WDGTIME, 0, 0, out cmd_res);
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        MessageBox.Show(msg,
                            "Configuration LOAD", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Root.SetEnable(true);
                    });
                    return;
                }
                else
                {
                    TimeSpan dt_meas = DateTime.Now - dt;
                    LOG.Info(string.Format("WriteParams: {0} target param  - ({1}ms)", wpl_res.UserParsOk.Count, (int)dt_meas.TotalMilliseconds));
                }

                //  Return to original ul
                success = StatusViewer.Change_UserLevel(mcom, saved_user_level, true);
                // The level restore is checked on the success path; if it fails, the watchdog
                // reset and the ParInfo update are skipped.
                if (!success)
                {
                    LOG.Error("LoadConfig: unable to complete configuration download (1)");
                    ControlUtils.InvokeIfReq(this, () => { MessageBox.Show("Unable to complete configuration load", "Configuration LOAD", MessageBoxButtons.OK, MessageBoxIcon.Error); Root.SetEnable(true); });
                    return;
                }
                // Reset WDG timeout
                if (Net.Targets[0].Connected && AppSet.WorkingCfgUseUlWdg)
                {
                    if (Net.Targets[0].TargetCmd(mcom, Target.Target.TargetCmdType.SET_UL_WDGTIME, 0, 0, out cmd_res) != Target.Error.NO_ERROR)
                    {
                        LOG.Error("LoadConfig: unable to complete configuration download (2)");
                        ControlUtils.InvokeIfReq(this, () => { MessageBox.Show("Unable to complete configuration load", "Configuration LOAD", MessageBoxButtons.OK, MessageBoxIcon.Error); Root.SetEnable(true); });
                        return;
                    }
                }

                // ===============
                // ParInfo data update
                // ===============
                if (AppSet.WorkingReadParInfoData == true)
                {
                    // Same ParInfo record as parameter loading, but for target 0, counting all
                    // file entries rather than accepted ones, and sent without a baud-rate change.
                    ParInfoDataType pi = new ParInfoDataType(Net.Targets[0].Settings.ParInfoDataLength);
                    pi.CreateForParamLoad(filename, System.Environment.MachineName, System.Environment.UserName,
                        Net.Targets[0].ConfData.AplRel, Net.Targets[0].ConfData.AplRepo,
                         (UInt16)par_list.Count);
                    var buf = pi.ConvertToRawData();
                    if (Net.Targets[0].Connected)
                    {
                        // Same chunking as in LoadParamRequestHandler, at most
                        // WorkingStatusDataNByte bytes per write.
                        for (UInt16 nwrite = 0; nwrite < buf.Length; )
                        {
                            UInt16 n = (UInt16)(buf.Length - nwrite);
                            if (n > AppSet.WorkingStatusDataNByte) n = (byte)AppSet.WorkingStatusDataNByte;
                            if (Net.Targets[0].TargetStatusPreset2(mcom, (byte)n, StatusDataFormat.ParInfoData, buf, nwrite) != Target.Error.NO_ERROR)
                            {
                                LOG.Error("LoadParam: unable to complete configuration download (3)");
                                ControlUtils.InvokeIfReq(this, () => { MessageBox.Show("Unable to complete configuration load", "Configuration LOAD", MessageBoxButtons.OK, MessageBoxIcon.Error); Root.SetEnable(true); });
                                return;
                            }
                            nwrite += n;
                        }
                    }
                    Net.Targets[0].ParInfoData.Data = buf;
                }

                // ============
                // Done - show result
                // ============
                ControlUtils.InvokeIfReq(this, () => 
                {
                    string msg1 = "Configuration file\r\n" + filename + "\r\n";
                    // Equal counts mean every requested parameter was accepted; otherwise a
                    // warning shows accepted/requested.
                    if (wpl_res.UserPars.Count == wpl_res.UserParsOk.Count)
                    {
                        msg1 += string.Format("loaded correctly\r\n\r\n{0} parameter(s) written on target", wpl_res.UserParsOk.Count);
                        MessageBox.Show(msg1, "Configuration loaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        msg1 += string.Format("loaded partially\r\n\r\n{0}/{1} parameter(s) written on target", wpl_res.UserParsOk.Count, wpl_res.UserPars.Count);
                        MessageBox.Show(msg1, "Configuration partially loaded", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    Root.SetEnable(true);
                });
                return;
            });
            NewValuesAvailForGui = true;
        }
        /// <summary>
        /// Opens the configuration save form without blocking and hands it this viewer's TargetN,
        /// which may be -1, and the channel.
        /// </summary>
        private void SaveConfigRequestHandler(ComV3 mcom)
        {
            //  ===============================
            //  Config save handled int special Form
            //  ===============================
            ConfigSaveForm c = new ConfigSaveForm(Root, TargetN, mcom);
            c.Show();
        }
        /// <summary>
        /// Redraws the value column from Root.ParamDatas using each row's descriptor in Tag. A
        /// missing or invalid value is written as '???' and the cell turns gray; a kind not listed
        /// keeps '???' in gray. A non-empty MeasureUnit is appended after a space, e.g. '230 V'.
        /// </summary>
        void UpdateParamValues()
        {
            for (int row = 0; row < ParamDGV.Rows.Count; row++)
            {
                ParamDesc p = (ParamDesc)ParamDGV.Rows[row].Tag;
                var strval = "???";
                var ok = false;

                uint tablen = p.Table;
                var kind = p.Kind;
                switch (kind)
                {
                    case ParamDesc.DisplayKind.Numeric:
                    case ParamDesc.DisplayKind.List:
                    case ParamDesc.DisplayKind.Bitfield:
                    {
                        // Numeric, List and Bitfield format the single data word at NumberLo
                        // through FormatValue.
                        var datalo = Root.ParamDatas[p.TargetN][tablen][p.NumberLo];
                        if (datalo != null && datalo.Valid)
                        {
                            ok = true;
                            strval = p.FormatValue(datalo.Value);
                        }
                        break;
                    }
                    case ParamDesc.DisplayKind.Numeric2:
                    {
                        var datalo = Root.ParamDatas[p.TargetN][tablen][p.NumberLo];
                        var datahi = Root.ParamDatas[p.TargetN][tablen][p.NumberHi];
                        if ((datalo != null) && (datahi != null) && datalo.Valid && datahi.Valid)
                        {
                            ok = true;
                            // The high word is shifted left 16 bits and ORed with the low word: lo
                            // 0x1234 and hi 0x0001 give 0x00011234. Both words must be present and
                            // valid.
                            UInt32 newval = (datalo.Value | (datahi.Value << 16));
                            strval = p.FormatValue(newval);
                        }
                        break;
                    }
                    case ParamDesc.DisplayKind.Graph:
                    {
                        // Graph points pair fixed X values from the descriptor with Y data words,
                        // giving '[x0, y0], [x1, ???]'; one invalid Y grays the whole cell while
                        // the other points are still shown.
                        StringBuilder sb = new StringBuilder();
                        ok = true;
                        for (int nstep = 0; nstep < p.NPoints; nstep++)
                        {
                            var ny = p.YNumbers[nstep];
                            var ydata = Root.ParamDatas[p.TargetN][tablen][ny];
                            var yvalid = ydata != null && ydata.Valid;
                            var yvalue = ydata != null ? ydata.Value : 0;
                            sb.Append("[");
                            sb.Append(p.FormatXValue((uint)p.XValues[nstep]));
                            sb.Append(", ");
                            if (yvalid) sb.Append(p.FormatYValue(yvalue));
                            else sb.Append("???");
                            sb.Append("]");
                            if (nstep < p.NPoints - 1) sb.Append(", ");

                            if (!yvalid) ok = false;
                        }
                        strval = sb.ToString();
                        break;
                    }
                    case ParamDesc.DisplayKind.GraphXY:
                    {
                        // GraphXY reads both X and Y from data words; each missing or invalid
                        // coordinate prints '???' on its own.
                        StringBuilder sb = new StringBuilder();
                        ok = true;
                        for (int nstep = 0; nstep < p.NPoints; nstep++)
                        {
                            var nx = p.XNumbers[nstep];
                            bool xvalid = false;
                            uint xvalue = 0;
                            if (Root.ParamDatas[p.TargetN][tablen][nx] != null) 
                            {
                                xvalid = Root.ParamDatas[p.TargetN][tablen][nx].Valid;
                                xvalue = Root.ParamDatas[p.TargetN][tablen][nx].Value;
                            }
                            var ny = p.YNumbers[nstep];
                            bool yvalid = false;
                            uint yvalue = 0;
                            if (Root.ParamDatas[p.TargetN][tablen][ny] != null)
                            {
                                yvalid = Root.ParamDatas[p.TargetN][tablen][ny].Valid;
                                yvalue = Root.ParamDatas[p.TargetN][tablen][ny].Value;
                            }

                            sb.Append("[");
                            if (xvalid) sb.Append(p.FormatXValue(xvalue));
                            else sb.Append("???");
                            sb.Append(", ");
                            if (yvalid) sb.Append(p.FormatYValue(yvalue));
                            else sb.Append("???");
                            sb.Append("]");

                            if (nstep < p.NPoints - 1) sb.Append(", ");
                            if (!xvalid || !yvalid) ok = false;
                        }
                        strval = sb.ToString();
                        break;
                    }
                    case ParamDesc.DisplayKind.String:
                    {
                        // String values span the data words GetNumbers lists; their raw values go
                        // to FormatValueStr in that order, with 0 for a null entry.
                        var par_list = p.GetNumbers();
                        var val_list = new uint[par_list.Length];
                        ok = true;
                        for (int i = 0; i < par_list.Length; i++)
                        {
                            var val = Root.ParamDatas[p.TargetN][tablen][par_list[i]];
                            // A null entry in the table is shown as invalid.
                            val_list[i] = val != null ? val.Value : 0;
                            if (val == null || !val.Valid) ok = false;
                        }
                        strval = p.FormatValueStr(val_list);
                        break;
                    }
                }
                // Invalid values are grayed; valid ones take the grid's default color, so a cell
                // grayed earlier turns back.
                if (!ok) ParamDGV.Rows[row].Cells[1].Style.ForeColor = Color.Gray;
                else ParamDGV.Rows[row].Cells[1].Style.ForeColor = this.ParamDGV.DefaultCellStyle.ForeColor;
                if (!string.IsNullOrEmpty(p.MeasureUnit))
                    strval += " " + p.MeasureUnit;
                ParamDGV.Rows[row].Cells[1].Value = strval;
            }
        }
        /// <summary>
        /// Clicking the icon or the empty part of the search row focuses the text box, so the whole
        /// row acts as one field.
        /// </summary>
        private void SearchIcon_MouseClick(object sender, MouseEventArgs e)
        {
            this.SearchTB.Focus();
        }
        private void SearchTable_MouseClick(object sender, MouseEventArgs e)
        {
            this.SearchTB.Focus();
        }
        /// <summary>
        /// Queues an edit of the selected row's parameter; UpdateViewer passes it to
        /// Root.ModifyParam on its next call.
        /// </summary>
        private void ModifyParButt_Click(object sender, EventArgs e)
        {
            if (ParamDGV.SelectedRows.Count < 1) return;
            var desc = ParamDGV.SelectedRows[0].Tag as ParamDesc;
            this.ModifyParDesc = desc;
            this.ModifyParReq = true;
        }

        /// <summary>
        /// Like the other toolbar buttons, this only flags the request for UpdateViewer.
        /// </summary>
        private void LoadConfigButton_Click(object sender, EventArgs e)
        {
            LoadConfigRequest = true;
        }

        private void SaveConfButton_Click(object sender, EventArgs e)
        {
            SaveConfigRequest = true;
        }
    }
}
