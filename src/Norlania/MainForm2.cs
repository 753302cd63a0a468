/*
 * Runs the main window of a tool that monitors and configures one or more connected targets. It
 * shows a tree of viewers on the left and puts the selected viewer in the right pane. Startup runs
 * on two threads: InitForm starts a background task that builds Net, ParManager, StatusDesc and
 * the workspace models, while EarlyGuiSetup prepares the window on the UI thread.
 * ChooseChannelAndConnect then shows a splash that waits for BgInitDone, runs LateGuiSetup once,
 * and calls Connect, which runs ConnectAttempt on a worker and then rebuilds the tree in
 * RefreshConnectionGui. After that, UpdateTimer polls target status with at most one read in
 * flight, drains the log queue, and filters tree branches by user level. All channel traffic goes
 * through Com3Obj's locked execution helpers.
 */
using Norlania.CanOpenViewer;
using Norlania.Com;
using Norlania.DataViewer;
using HilViewer;
using Norlania.ParamEditor;
using Norlania.PasswordDialog;
using Norlania.PropertyList;
using Target;
using UpdateDialog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Norlania
{
    /// <summary>
    /// Owns every viewer and the tree node each one hangs on, and is the only place that attaches a
    /// viewer to the right pane or merges its toolbar. Viewers get this form in their constructor
    /// and can call back into its public members, such as Connect, ConnectRetry, Disconnect,
    /// SetEnable, SelectParam and Change_UserLevel.
    /// </summary>
    public class MainForm2 : Form
    {
        /// <summary>
        /// Settings read at startup, passed in by the caller and shared with the debug terminal,
        /// the channel selector and most viewers.
        /// </summary>
        public AppSettings AppSet;
        /// <summary>
        /// Indexed [target, language]. The background init fills one entry per target per language,
        /// so with 2 targets and 3 languages it holds 6 descriptions. Index [0, Language] supplies
        /// the user level names used by the menu and the parameter tree.
        /// </summary>
        public StatusDescription[,] StatusDesc;
        /// <summary>
        /// Holds the parameter descriptions as Desc[target, language] and the locked groups as
        /// LockedPath[language]. DescValid decides whether the Parameter branch exists at all.
        /// </summary>
        public MainFormParamManager ParManager;

        /// <summary>
        /// Set from the constructor arguments. ComDebug is cleared in InitForm unless the settings
        /// allow communication debug, and either flag makes panel viewers open parameters on click.
        /// </summary>
        bool SymDebug;
        bool ComDebug;
        /// <summary>
        /// A 0/1 flag changed only through Interlocked in UpdateTimer_Tick, so that at most one
        /// periodic read task runs at a time.
        /// </summary>
        int PeriodicReadRunning;
        ChannelSelector ChSelector;
        /// <summary>
        /// Starts as a default object and is replaced by whatever the channel selector returns each
        /// time the dialog closes. Its Language, medium and text form are read by Connect,
        /// ConnectAttempt and the window title.
        /// </summary>
        ChannelSelector.Params ChannelParams = new ChannelSelector.Params();
        /// <summary>
        /// Decides what Cancel in the channel dialog means: before any connection or Ignore it
        /// exits the program, after one it just goes offline.
        /// </summary>
        private bool FirstConnectionDone;

        /// <summary>
        /// Language index used for StatusDesc, ParManager, help entries and panel sources. Connect
        /// copies it from ChannelParams, so the background init runs with whatever value it holds
        /// at that moment, which is 0 unless something set it earlier.
        /// </summary>
        public int Language;

        /// <summary>
        /// Built by the background init task. No UI-thread code that reads it runs before the
        /// splash has waited for BgInitDone.
        /// </summary>
        public Network Net;

        /// <summary>
        /// Lists the open workspaces and sits on the Data root node. It exists only when data
        /// viewers are enabled.
        /// </summary>
        private DataListViewer2 DataListViewer;
        /// <summary>
        /// Parent of the workspace nodes. It is null when data viewers are disabled.
        /// </summary>
        private TreeNode DataViewersRootNode;
        /// <summary>
        /// Shared viewers: every parameter group node shows ParListViewer and every parameter leaf
        /// shows ParViewer. ObjectTV_AfterSelect loads the selected item into the viewer before
        /// showing it.
        /// </summary>
        public ParListViewer2 ParListViewer;
        public ParViewer2 ParViewer;
        /// <summary>
        /// Root of the parameter subtree. It is null when ParManager.DescValid is false, which
        /// turns RefreshParameterTree and SelectParam into no-ops.
        /// </summary>
        private TreeNode ParListViewerNode;
        /// <summary>
        /// Null when no target has list settings. RefreshConnectionGui tests it before adding the
        /// List branch.
        /// </summary>
        private TreeNode ListsRootNode;
        private TreeNode PanelRootNode;
        /// <summary>
        /// Null when the feature is disabled. RefreshConnectionGui tests both nodes before adding
        /// them under the root.
        /// </summary>
        private TreeNode HilViewerNode;
        private TreeNode CanOpenViewerNode;


        /// <summary>
        /// Logo for the startup splash: the built-in image, or the project's about logo if one
        /// loads.
        /// </summary>
        Bitmap InitLogo;
        /// <summary>
        /// Startup splash. While it is non-null, UpdateTimer_Tick copies each INFO log message into
        /// its text.
        /// </summary>
        OperationInProgress BgSplash;
        /// <summary>
        /// Written by the background init task and polled every 100 ms by the splash worker.
        /// FgInitDone makes sure LateGuiSetup runs only once.
        /// </summary>
        bool BgInitDone;
        bool FgInitDone;
        /// <summary>
        /// Rebuilt by each RefreshConnectionGui. The array index equals the user level that an item
        /// requests.
        /// </summary>
        ToolStripMenuItem[] UlDropButtons;
        /// <summary>
        /// Project icon chosen in EarlyGuiSetup, either the built-in one or the project's own file.
        /// It is static so other forms can use it.
        /// </summary>
        public static Icon GlobalIcon;
        /// <summary>
        /// When true, ConnectAttempt goes through the update dialog even when every target
        /// connected normally.
        /// </summary>
        public static bool ForceUpdate; // toggled by the console command force_update
        /// <summary>
        /// Node and viewer currently shown in the right pane. ObjectTV_AfterSelect is the only code
        /// that swaps them.
        /// </summary>
        private TreeNode CurrentSelectedNode;
        private Viewer2 CurrentSelectedViewer;
        /// <summary>
        /// User level the parameter tree was last built for. RefreshPeriodicGui rebuilds the tree
        /// whenever target 0's level no longer matches it.
        /// </summary>
        private Byte ParamTreeUL;
        /// <summary>
        /// Window holding DebugTerm. It is hidden rather than closed, so one terminal keeps its
        /// text for the whole session.
        /// </summary>
        Form DebugTermForm;
        public DebugTerminal DebugTerm;

        private IContainer components;
        private ToolStrip MainToolStrip;
        private ToolStripButton ConnectButt;
        private ToolStripButton DisconnectButt;
        private ToolStripSplitButton UlChangeButt;
        private ToolStripDropDownButton helpToolStripMenuItem;
        private ToolStripSeparator HelpAuxSep;
        private ToolStripMenuItem AboutTs;
        private System.Windows.Forms.Timer UpdateTimer;
        private TableLayoutPanel ContentTable;
        private CustomSplitContainer ContentContainer;
        private BufferedTreeView ObjectTV;
        private ToolStripSplitButton AlarmButton;
        private ToolStripMenuItem UserAlrButton;
        private ToolStripMenuItem UserEvtButton;
        private ToolStripSeparator AlarmSeparator;
        private ToolStripMenuItem ClrAlrButton;
        private StatusStrip MainStatus;
        private ToolStripLabel LogLogo;
        private ToolStripStatusLabel StatusText;
        private ToolStripMenuItem ConsoleTs;

        /// <summary>
        /// Workspace files parsed at startup. Each one becomes a DataViewer2 only the first time
        /// its node is selected.
        /// </summary>
        private List<DataViewerModel> DataViewerModels = new List<DataViewerModel>();
        /// <summary>
        /// Every live viewer, which gets ComChanged on each connection change. ReleaseViewer
        /// removes and disposes entries when list and panel viewers are rebuilt.
        /// </summary>
        private List<Viewer2> Viewers = new List<Viewer2>();
        /// <summary>
        /// Workspace viewers created so far, from the tree or from drag and drop. The close
        /// handler, the tracing icon refresh and the Data list viewer read it.
        /// </summary>
        private List<DataViewer2> DataViewers = new List<DataViewer2>();
        /// <summary>
        /// Recreated by CreateListViewers and CreatePanelViewers on every RefreshConnectionGui. The
        /// order follows the settings, so panel index i matches ProjectPanelEntries[i].
        /// </summary>
        private List<ListViewer2> ListViewers = new List<ListViewer2>();
        private List<PanelViewer2> PanelViewers = new List<PanelViewer2>();


        /// <summary>
        /// Builds the controls and the hidden debug console, and leaves the real startup to the
        /// Load event, so InitForm runs once the form exists and can own dialogs.
        /// </summary>
        public MainForm2(AppSettings app_set, bool com_debug, bool sym_debug)
        {
            // Default icon. EarlyGuiSetup may replace it with the project icon.
            this.Icon = Properties.Resources.NorlaniaV3_Icon;
            InitializeComponent();
            ComDebug = com_debug;
            SymDebug = sym_debug;
            AppSet = app_set;
            // Time prefix used by both the console lines and the log entries printed in
            // UpdateTimer_Tick.
            LOG.TimeFormat = "HH:mm:ss.fff-";
            DebugTerm = new DebugTerminal();
            // Tool window that hosts the debug terminal. ConsoleTs_Click shows it on demand.
            DebugTermForm = new Form()
            {
                Size = new Size(800, 400),
                Text = "Debug console",
                Icon = this.Icon,
                FormBorderStyle = FormBorderStyle.SizableToolWindow
            };
            DebugTermForm.Controls.Add(DebugTerm);
            // Closing the console only hides it, so DebugTerm and its content survive for the next
            // ConsoleTs_Click.
            DebugTermForm.FormClosing += delegate (object sender, FormClosingEventArgs e)
            {
                e.Cancel = true;
                DebugTermForm.Hide();
            };
            DebugTermForm.Hide();

            // Blocks input until ChooseChannelAndConnect has finished the channel dialog and the
            // splash.
            this.Enabled = false;
            this.Load += delegate (object sender, EventArgs e)
            {
                InitForm();
            };
        }

        private void InitForm()
        {
            // Runs from Load: it starts the background configuration load and, at the same time,
            // runs the UI-thread setup and the channel dialog. The splash inside
            // ChooseChannelAndConnect is what joins the two.
            LOG.Info("BaseDir=" + AppSet.StartPath);

            DebugTerm.AppSet = AppSet;

            this.Text = AppSet.ProjectWinTitle;

            // The debug flag from the command line counts only if the settings also allow it.
            ComDebug &= AppSet.WorkingAllowComDebug;

            BgInitDone = false;
            // Everything that needs file access and may take time: network model, parameter
            // manager, status descriptions, workspaces. Each fatal step calls
            // DieAfterStartupError, which ends the process, so BgInitDone is set only after a
            // complete run.
            Task.Run(delegate ()
            {
                DateTime t0 = DateTime.Now;

                try
                {
                    // Network model for the project name in the current language.
                    Net = new Network(AppSet.ProjectNames[Language], AppSet, SymDebug);

                    try
                    {
                        // Parameter descriptions must exist before the status descriptions, which
                        // are loaded against ParManager.Desc of the same target and language.
                        ParManager = new MainFormParamManager(AppSet, Net);
                    }
                    catch (Exception err)
                    {
                        DieAfterStartupError(err.Message);
                        return;
                    }


                    // One description per target and language. A missing file name gives an empty
                    // description; a named file that is missing or unreadable is fatal.
                    StatusDesc = new StatusDescription[Net.Targets.Length, AppSet.ProjectLanguages.Length];
                    for (int i = 0; i < Net.Targets.Length; i++)
                    {
                        string[] sdfna = AppSet.Targets[i].StatusFileName;
                        bool[] sdfc = AppSet.Targets[i].StatusFileCrypted;
                        for (int j = 0; j < AppSet.ProjectLanguages.Length; j++)
                        {
                            // Either no array at all for the target or an empty entry for this
                            // language; in both cases an empty description is used.
                            if (sdfna == null || string.IsNullOrEmpty(sdfna[j]))
                            {
                                LOG.Info("No status description for target '" + Net.Targets[i].Name + "'");
                                StatusDesc[i, j] = new StatusDescription();
                            }
                            else
                            {
                                string status_desc_fn = Path.Combine(AppSet.StartPath, sdfna[j]);
                                // A configured but absent file means a broken installation, so
                                // startup stops instead of going on without alarm texts.
                                if (!File.Exists(status_desc_fn))
                                {
                                    DieAfterStartupError("Unable to find status description\r\n'" + status_desc_fn + "'\r\nPlease check installation package");
                                    return;
                                }
                                try
                                {
                                    // sdfc[j] is the crypted flag set for the same language entry
                                    // in the settings.
                                    StatusDesc[i, j] = StatusDescription.LoadFromXml(status_desc_fn, ParManager.Desc[i, j], sdfc[j]);
                                }
                                catch (Exception err)
                                {
                                    DieAfterStartupError("Unable to open status description file\r\n\r\n" + err.Message + "\r\n\r\nPlease check installation package", err);
                                    return;
                                }
                                LOG.Info("StatusDesc '" + status_desc_fn + "' loaded");
                            }
                        }
                    }

                    // Loads every *.bw3 file in the workspace directory. An unreadable directory
                    // leaves the list empty, and a file that fails to parse is logged and skipped
                    // without stopping the others.
                    if (AppSet.WorkingUseDataViewers)
                    {
                        string data_viewers_dir = Path.Combine(AppSet.StartPath, AppSet.WorkingDataViewersDir);
                        string[] wks_list = new string[] { };
                        try
                        {
                            wks_list = Directory.GetFiles(data_viewers_dir, "*.bw3");
                        }
                        catch (Exception err)
                        {
                            LOG.Warning("ERROR: can't read directory '" + data_viewers_dir + "': no workspace loaded", err);
                        }
                        for (int i = 0; i < wks_list.Length; i++)
                        {
                            try
                            {
                                DataViewerModels.Add(new DataViewerModel(wks_list[i], Net));
                                // Counts from 1, so the third of five files logs as WKS3/5.
                                LOG.Info(string.Format("WKS{0}/{1} '{2}' loaded", i + 1, wks_list.Length, wks_list[i]));
                            }
                            catch (Exception err)
                            {
                                LOG.Warning("WKS '" + wks_list[i] + "' skipped", err);
                            }
                        }
                    }

                    // The console gets the network only after everything above succeeded.
                    DebugTerm.Net = Net;
                }
                catch (Exception err)
                {
                    // Any other exception during configuration is fatal; the stack trace is part
                    // of the message box text.
                    DieAfterStartupError("Error during target configuration:\r\n" + err.Message + "\r\n\r\n" + err.StackTrace +
                        "\r\n\r\nCheck distribution package", err);
                }

                // Startup time in milliseconds for the log. The splash worker then sees BgInitDone
                // and LateGuiSetup runs.
                TimeSpan initTime = DateTime.Now - t0;
                LOG.Info(string.Format("Bg init completed ({0}ms)", (int)initTime.TotalMilliseconds));
                BgInitDone = true;
            });

            // Runs while the background task is still loading, so it touches only AppSet and
            // controls, not Net, ParManager or StatusDesc.
            EarlyGuiSetup();
            // Offline is the fallback medium if the dialog is cancelled or ignored.
            ChannelParams.SelectedMedium = ChannelSelector.Params.Medium.Offline;
            ChSelector = new ChannelSelector(AppSet);
            ChooseChannelAndConnect();
        }

        private void MainForm2_Close(object sender, FormClosingEventArgs e)
        {
            // The timer stops first, so no periodic read or GUI refresh runs while the dialogs
            // below are open.
            UpdateTimer.Enabled = false;

            bool is_logging = false;
            string is_logging_str = "";
            bool is_modified = false;
            string is_modified_str = "";
            // Gathers, in one pass over the workspace viewers, a bullet list of file names for
            // each of the two prompts.
            foreach (DataViewer2 v in DataViewers)
            {
                if (v.IsLogging())
                {
                    is_logging_str += "- " + Path.GetFileName(v.FullFileName) + "\r\n";
                    is_logging = true;
                }
                if (v.IsModified())
                {
                    is_modified_str += "- " + Path.GetFileName(v.FullFileName) + "\r\n";
                    is_modified = true;
                }
            }

            // Answering No cancels the close. Answering Yes stops CSV logging on every workspace
            // that is still logging.
            if (is_logging)
            {
                if (MessageBox.Show("Logging is in progress on workspace:\r\n" + is_logging_str + "\r\nAre you sure to exit?",
                    "Logging active", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }

                foreach (DataViewer2 v in DataViewers)
                {
                    if (v.IsLogging())
                        v.StopLogToCsv();
                }
            }

            // Yes saves every modified workspace, No exits without saving, Cancel keeps the window
            // open.
            if (is_modified)
            {
                DialogResult ret = MessageBox.Show("Following workspace are not saved:\r\n" + is_modified_str + "\r\nSave it before exit?",
                    "Workspace modified", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (ret == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                else if (ret == DialogResult.Yes)
                {
                    foreach (DataViewer2 v in DataViewers)
                    {
                        if (v.IsModified())
                            v.Save();
                    }
                }
            }

            // Only an open channel is closed; offline sessions close without further work.
            if (Com3Obj.IsConnected())
                Disconnect();
        }

        private void AboutTs_Click(object sender, EventArgs e)
        {
            // Modal About window.
            AboutWebView2Form awf = new AboutWebView2Form(AppSet, true);
            awf.ShowDialog();
        }

        private void ConsoleTs_Click(object sender, EventArgs e)
        {
            DebugTermForm.Show();
            DebugTermForm.Focus();
        }

        private void ConnectButt_Click(object sender, EventArgs e)
        {
            ChooseChannelAndConnect();
        }

        private void DisconnectButt_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        private void UlChangeButt_ButtonClick(object sender, EventArgs e)
        {
            // Clicking the main part of the split button opens the same drop-down as the arrow.
            UlChangeButt.ShowDropDown();
        }

        private void UlChangeButt_DropDownOpened(object sender, EventArgs e)
        {
            // The checked item follows target 0's reported level. If that level is past the last
            // item, no item is checked.
            int N = 0;

            Byte current_ul = Net.Targets[N].StatusData.UserLevel;
            for (int i = 0; i < UlDropButtons.Length; i++)
            {
                if (i == current_ul)
                    UlDropButtons[i].Checked = true;
                else
                    UlDropButtons[i].Checked = false;
            }
        }

        private void UlDropdown_Click(object sender, EventArgs e)
        {
            // Acts like a radio group: every other item is unchecked. Clicking the item that is
            // already checked does nothing, and any other item is checked and requested with the
            // interactive password flow. The check mark is set before the outcome is known; the
            // next DropDownOpened recomputes it from the target status.
            for (int i = 0; i < UlDropButtons.Length; i++)
            {
                if (UlDropButtons[i] != sender)
                    UlDropButtons[i].Checked = false;
                else
                {
                    if (!UlDropButtons[i].Checked)
                    {
                        UlDropButtons[i].Checked = true;
                        Change_UserLevel((byte)i, false);
                    }
                }
            }
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // The flag goes from 0 to 1 only if no read is running. A tick that finds it at 1
            // skips the read but still drains the log, so with a 250 ms interval a 600 ms read
            // causes two ticks to skip.
            if (Interlocked.CompareExchange(ref PeriodicReadRunning, 1, 0) == 0)
            {
                Task.Run(delegate ()
                {
                    try
                    {
                        // Reads only when a channel is connected and idle, but the GUI refresh
                        // below runs on every pass, offline included.
                        if (Com3Obj.IsConnected() && !Com3Obj.IsBusy())
                            PeriodicTargetRead();

                        // Gui refresh
                        ControlUtils.InvokeIfReq(this, delegate () 
                        {
                            // Marshalled to the UI thread because the task runs on the thread
                            // pool.
                            RefreshPeriodicGui();
                        });
                    }
                    catch (Exception ex)
                    {
                        LOG.Error("Periodic read failed", ex);
                    }
                    finally
                    {
                        // The reset is in finally, so an exception from the read or the refresh
                        // cannot block polling for good.
                        Interlocked.Exchange(ref PeriodicReadRunning, 0);
                    }
                });
            }

            // Drains every queued entry on each tick. The status bar ends up showing the last one,
            // and each entry is also printed to the console.
            for (; ; )
            {
                LOG.LogEntry le = LOG.Dequeue();
                if (le == null)
                    break;

                // Manage LOG in status bar
                string dbg_msg = le.Message;
                // Line breaks and tabs are removed so the message fits the single-line status
                // label.
                dbg_msg = dbg_msg.Replace("\r", "");
                dbg_msg = dbg_msg.Replace("\n", "");
                dbg_msg = dbg_msg.Replace('\t', ' ');
                // Messages over 100 characters keep their first and last 50 characters around "
                // ... ". A 180-character message shows characters 0 to 49 and 130 to 179, which
                // gives 105 characters.
                if (dbg_msg.Length > 100)
                {
                    int org_len = dbg_msg.Length;
                    dbg_msg = dbg_msg.Substring(0, 50) + " ... " + dbg_msg.Substring(org_len - 50);
                }
                StatusText.Text = dbg_msg;

                // Set color
                switch (le.Kind)
                {
                    case LOG.Kind.INFO:
                        // Console colour by severity. Kinds not listed here keep the current
                        // colour.
                        DebugTerm.SetColor(Color.LightGreen);
                        break;

                    case LOG.Kind.WARNING:
                        DebugTerm.SetColor(Color.Yellow);
                        break;

                    case LOG.Kind.ERROR:
                        DebugTerm.SetColor(Color.Red);
                        break;
                }

                // Write in console tab
                DebugTerm.WriteLine(le.Print(LOG.TimeFormat));
                // Goes back to the default colour so later console output is not tinted.
                DebugTerm.SetColor(Color.LightGreen);

                // Manage LOG in splash
                if (BgSplash != null)
                {
                    // The splash shows only INFO messages, so warnings and errors do not replace
                    // the progress text.
                    if (le.Kind == LOG.Kind.INFO)
                        BgSplash.OperationText.Text = le.Message;
                }
            }
        }

        private void ObjectTV_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Eliminazione viewer precedente
            bool CurrentSelectedViewerDetached = false;
            // First takes the previous viewer out of the right pane. A detached workspace viewer
            // lives in its own window, so it is left alone and keeps its visibility.
            if (CurrentSelectedNode != null)
            {
                Viewer2 v = CurrentSelectedViewer;
                if (v != null && v is DataViewer2 && (v as DataViewer2).IsDetached)
                {
                    CurrentSelectedViewerDetached = true;
                }

                // Tells the viewer it is hidden, empties the pane, and undoes the toolbar merge
                // done when it was shown.
                if (v != null && !CurrentSelectedViewerDetached)
                {
                    v.VisibilityChanged(false);
                    ContentContainer.Panel2.Controls.Clear();
                    if (v.ViewerToolBar != null)
                        ToolStripManager.RevertMerge(MainToolStrip);
                }
            }
            // The selection is cleared even when e is null. Callers pass null to drop the current
            // viewer without choosing a new one.
            CurrentSelectedViewer = null;

            // Selezione nuova vista
            CurrentSelectedViewerDetached = false;
            // Null is used by RefreshParameterTree and ReleaseViewer. CurrentSelectedNode keeps
            // pointing at the old node in that case.
            if (e == null)
                return;
            CurrentSelectedNode = e.Node;
            object node_tag = CurrentSelectedNode.Tag;
            // The tag decides what is shown. A Viewer2 is used as is; a workspace model gets a
            // viewer built now; a ParamDesc or ParamGroupData is loaded into the shared parameter
            // viewers.
            if (node_tag != null && node_tag is Viewer2)
            {
                CurrentSelectedViewer = (Viewer2)node_tag;
                if (CurrentSelectedViewer is DataViewer2 && (CurrentSelectedViewer as DataViewer2).IsDetached)
                {
                    CurrentSelectedViewerDetached = true;
                }
            }
            // Lazy creation: the new viewer replaces the model in the tag, so later selections of
            // this node reuse it through the Viewer2 branch.
            if (node_tag != null && node_tag is DataViewerModel)
            {
                DataViewerModel m = (DataViewerModel)node_tag;
                DataViewer2 v = DataViewer2.CreateFromModel(this, m);
                v.ViewerNode = e.Node;
                DataViewers.Add(v);
                Viewers.Add(v);
                CurrentSelectedViewer = v;
                CurrentSelectedNode.Tag = v;
            }
            if (node_tag != null && node_tag is ParamDesc)
            {
                ParamDesc pd = (ParamDesc)node_tag;
                LOG.Info("Parameter '" + pd.FormatPathName() + "' selected");
                // All parameter leaves share one ParViewer, so the chosen parameter is loaded into
                // it here.
                CurrentSelectedViewer = ParViewer;
                ParViewer.SetParam(pd);
            }
            // Group folders, the Parameter root and locked groups all show in the shared list
            // viewer.
            if (node_tag != null && node_tag is ParamGroupData)
            {
                ParamGroupData plg = (ParamGroupData)node_tag;
                CurrentSelectedViewer = ParListViewer;
                ParListViewer.SetParamList(plg);
            }
            // Attaches the new viewer unless it is a detached workspace, which stays in its own
            // window.
            if (CurrentSelectedViewer != null && !CurrentSelectedViewerDetached)
            {
                CurrentSelectedViewer.VisibilityChanged(true);
                ContentContainer.Panel2.Controls.Add(CurrentSelectedViewer);

                if (CurrentSelectedViewer.ViewerToolBar != null)
                {
                    // The viewer's toolbar items go onto the main strip until the next selection
                    // undoes the merge. Removing the Layout handler before adding it keeps exactly
                    // one subscription, however often the viewer is selected again.
                    ToolStripManager.Merge(CurrentSelectedViewer.ViewerToolBar, MainToolStrip);
                    // Mono leaves a merged item owned by the viewer's toolbar, so an item the
                    // screen shows or hides later lays out only that toolbar: the main one follows
                    CurrentSelectedViewer.ViewerToolBar.Layout -= ViewerToolBar_Layout;
                    CurrentSelectedViewer.ViewerToolBar.Layout += ViewerToolBar_Layout;
                }
            }
        }

        private void ViewerToolBar_Layout(object sender, LayoutEventArgs e)
        {
            // Lays out the main strip again whenever the merged viewer toolbar does.
            MainToolStrip.PerformLayout();
        }

        private void MainForm2_DragEnter(object sender, DragEventArgs e)
        {
            // Files are accepted only when targets are fused or there is a single target.
            // Otherwise Effect stays None and no drop event follows.
            if (AppSet.ProjectFuseTargets || AppSet.Targets.Length == 1)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    LOG.Info("DragEnter " + e.Data.ToString());
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        private void MainForm2_DragDrop(object sender, DragEventArgs e)
        {
            // Same condition as DragEnter, checked again here.
            if (!AppSet.ProjectFuseTargets && AppSet.Targets.Length > 1)
                return;

            // Gestione a seconda del tipo di risorsa rilasciata
            string[] droppedPaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Only the first workspace loaded from this drop gets selected; the others are only
            // added to the tree.
            bool first_element = false;
            foreach (string d in droppedPaths)
            {
                // Only .bw3 workspaces are handled, case-insensitively. Any other path is logged
                // and skipped.
                if (Path.GetExtension(d).ToLower() == ".bw3")
                {
                    LOG.Info(string.Format("Loading wks '{0}'", d));
                    try
                    {
                        // Unlike the startup workspaces, a dropped file gets its viewer at once,
                        // and the node tag is the viewer instead of the model.
                        DataViewerModel m = new DataViewerModel(d, Net);
                        DataViewer2 v = DataViewer2.CreateFromModel(this, m);
                        v.FullFileName = Path.GetFullPath(d);
                        DataViewers.Add(v);
                        Viewers.Add(v);

                        // Image 4 is the workspace icon; the node text is the file name without
                        // extension.
                        TreeNode n = CreateNode(Path.GetFileNameWithoutExtension(v.FullFileName), 4, v);
                        n.ToolTipText = v.FullFileName;
                        v.ViewerNode = n;                        

                        DataViewersRootNode.Nodes.Add(n);
                        // Selecting the node raises AfterSelect, which shows the new workspace in
                        // the right pane.
                        if (!first_element)
                        {
                            first_element = true;
                            ObjectTV.SelectedNode = n;
                        }
                    }
                    catch (Exception err)
                    {
                        LOG.Warning("ERROR: cannot read '" + d + "', skipping", err);
                    }
                }
                else
                {
                    LOG.Warning("Don't know how to open '" + d + "'");
                    continue;
                }
            }
        }

        private void AlarmButton_ButtonClick(object sender, EventArgs e)
        {
            AlarmButton.ShowDropDown();
        }

        private void UserAlrButton_Click(object sender, EventArgs e)
        {
            // Asks for confirmation on the UI thread, then sends the command from a worker task.
            if (MessageBox.Show("Send USER alarm to " + Net.Name + "?", "USER Alarm",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            // Sends SET_USER_ALARM to each target in turn. The second delegate makes the offline
            // branch count as success, and the first failing target stops the loop, so later
            // targets get nothing.
            Task.Run(delegate ()
            {
                try
                {
                    ReplyResult r = ReplyResult.OK;

                    for (int i = 0; i < Net.Targets.Length; i++)
                    {
                        Target.Target T = Net.Targets[i];
                        r = Com3Obj.ExecLockedEx(
                            delegate (ComV3 com)
                            {
                                return T.TargetCmd(com, Target.Target.TargetCmdType.SET_USER_ALARM);
                            },
                            delegate ()
                            {
                                return ReplyResult.OK;
                            }
                        );
                        if (r == ReplyResult.OK)
                        {
                            LOG.Info(T.Name + " - Set UserAlarm done");
                        }
                        else
                        {
                            LOG.Error(string.Format("{0} - Set UserAlarm error (Err={1})", T.Name, r));
                            MessageBox.Show(string.Format("Cannot send a request UserAlarm\r\n(Err={0})", r),
                                "UserAlarm error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error("Set UserAlarm failed", ex);
                }
            });
        }

        private void UserEvtButton_Click(object sender, EventArgs e)
        {
            // Same flow as the user alarm, with the SET_USER_EVENT command.
            if (MessageBox.Show("Send USER event to " + Net.Name + "?", "USER Event",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            Task.Run(delegate ()
            {
                try
                {
                    ReplyResult r = ReplyResult.OK;

                    for (int i = 0; i < Net.Targets.Length; i++)
                    {
                        Target.Target T = Net.Targets[i];
                        r = Com3Obj.ExecLockedEx(
                            delegate (ComV3 com)
                            {
                                return T.TargetCmd(com, Target.Target.TargetCmdType.SET_USER_EVENT);
                            },
                            delegate ()
                            {
                                return ReplyResult.OK;
                            }
                        );
                        if (r == ReplyResult.OK)
                        {
                            LOG.Info(T.Name + " - Set UserEvent done");
                        }
                        else
                        {
                            LOG.Error(string.Format("{0} - Set UserEvent error (Err={1})", T.Name, r));
                            MessageBox.Show(string.Format("Cannot send a request UserEvent\r\n(Err={0})", r),
                                "UserEvent error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error("Set UserEvent failed", ex);
                }
            });
        }

        private void ClrAlrButton_Click(object sender, EventArgs e)
        {
            // Asks for no confirmation. Each target is sent CLEAR_ALARMS with its own ClrAlarmTime
            // from the settings, and the first failure stops the loop.
            Task.Run(delegate ()
            {
                try
                {
                    // Only the last error is kept, because the loop stops at the first failure;
                    // one message box reports it after the loop.
                    bool ok = true;
                    string errmsg = "";
                    for (int i = 0; i < Net.Targets.Length; i++)
                    {
                        Target.Target T = Net.Targets[i];
                        ReplyResult r = Com3Obj.ExecLockedEx(
                            delegate (ComV3 com)
                            {
                                return T.TargetCmd(com, Target.Target.TargetCmdType.CLEAR_ALARMS,
                                    AppSet.Targets[i].ClrAlarmTime);
                            },
                            delegate ()
                            {
                                return ReplyResult.OK;
                            }
                        );
                        switch (r)
                        {
                            case ReplyResult.OK:
                                // Offline counts as OK through the second delegate; the log then
                                // marks the target (OFFLINE).
                                LOG.Info(T.Name + " - Alarm cleared " + (T.Connected ? "" : "(OFFLINE)"));
                                break;

                            // The target refused because an alarm is still active, so the message
                            // names it.
                            case ReplyResult.ERROR_TARGET_CANNOT_CLRALR:
                                LOG.Error(T.Name + " - unable to clear alarms, alarm still pending");
                                ushort alarm_code = T.StatusData.AlarmCode;
                                string alarm_str;
                                // Alarm text from the target's status description for the current
                                // language, or the raw number when unknown. Code 42 with no entry
                                // gives "Alarm '42' is still pending".
                                if (StatusDesc[i, Language].AlarmCodes.ContainsKey(alarm_code))
                                    alarm_str = StatusDesc[i, Language].AlarmCodes[alarm_code];
                                else
                                    alarm_str = alarm_code.ToString();
                                errmsg = "Unable to clear alarms.\r\nAlarm '" + alarm_str + "' is still pending";
                                ok = false;
                                break;

                            default:
                                LOG.Error(string.Format("{0} - unable to clear alarms (Err={1})", T.Name, r));
                                errmsg = string.Format("Unable to clear alarms.\r\n(Err={0})", r);
                                ok = false;
                                break;
                        }
                        if (!ok)
                            break;
                    }
                    if (!ok)
                        MessageBox.Show(errmsg, "Clear alarms not completed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    LOG.Error("Clear alarms failed", ex);
                }
            });
        }

        private void EarlyGuiSetup()
        {
            // With crypted settings the console item is hidden and loses its handler, so the
            // Ctrl+D shortcut does nothing either.
            bool enable_console = !AppSet.IsCrypted;
            ConsoleTs.Visible = enable_console;
            if (!enable_console)
                ConsoleTs.Click -= ConsoleTs_Click;

            // Setup dropdown menu
            if (AppSet.ProjectHelpNEntries > 0)
            {
                // Walks the help entries backwards and inserts each at position 0, so entries A,
                // B, C end up in that order ahead of the Console item.
                for (int h = (int)AppSet.ProjectHelpNEntries - 1; h >= 0; h--)
                {
                    ProjectHelpEntry phe = AppSet.ProjectHelpEntries[h];
                    ToolStripMenuItem tsi = new ToolStripMenuItem(phe.EText[Language]);
                    helpToolStripMenuItem.DropDownItems.Insert(0, tsi);
                    // phe is declared inside the loop, so each menu item opens its own entry. The
                    // value for the current Language is read at click time.
                    tsi.Click += delegate (object sender, EventArgs args)
                    {
                        try 
                        {
                            // Opens the entry with the shell. Any failure only shows an error box.
                            Process.Start(phe.EValue[Language]);
                        }
                        catch 
                        {
                            MessageBox.Show("Cannot open file " + phe.EValue[Language], "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    };
                }
            }
            else
                HelpAuxSep.Visible = false;

            // Setup immagini treeview
            Size small_icon_size = new Size(16, 16);
            // The order of images fixes the indices used across this file: 0/1 root
            // online/offline, 3 parameter, 4 workspace, 6 list, 7 group folder, 8 workspace
            // tracing, 11 locked group, 12 blank root, 13 panel, 14 fieldbus, 15 CANopen.
            ObjectTV.ImageList = new ImageList();
            ObjectTV.ImageList.ColorDepth = ColorDepth.Depth16Bit;
            ObjectTV.ImageList.Images.Clear();
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.SmallOk, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.SmallKo, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.Settings, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.Parameters, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.DataView, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.FaultList, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.EventList, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.Sort, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.DataView2, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.Preferences, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.Warning, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.Lock, small_icon_size));
            // Blank image at index 12, used by the root node until RefreshConnectionGui gives it
            // the online or offline icon.
            ObjectTV.ImageList.Images.Add(new Bitmap(small_icon_size.Width, small_icon_size.Height));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.ProcDataMap, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.hil, small_icon_size));
            ObjectTV.ImageList.Images.Add(GraphUtils.ResizeImage(Properties.Resources.Logger1, small_icon_size));

            // Override di OnBeforeCollapse del ParamaterTV per impedire collasso root
            ObjectTV.BeforeCollapse += delegate (object sender, TreeViewCancelEventArgs e)
            {
                // Only the global node is added at top level, so this keeps it expanded at all
                // times.
                if (e.Node.Parent == null)
                {
                    e.Cancel = true;
                    return;
                }
            };

            // Scalatura su dimensione font attiuale
            ObjectTV.Font = SystemFonts.StatusFont;
            // Item height scaled by 1.5 after the font change; for example 16 pixels become 24.
            ObjectTV.ItemHeight = (int)(ObjectTV.ItemHeight * 1.5);

            // Binding del gestore di selezione
            ObjectTV.AfterSelect += new TreeViewEventHandler(ObjectTV_AfterSelect);

            // Binding del gestore di disegno
            ObjectTV.DrawMode = TreeViewDrawMode.OwnerDrawText;
            // Owner-drawn text so that a red node keeps a red background when selected or
            // hot-tracked. The root turns red while a target reports an alarm.
            ObjectTV.DrawNode += delegate (object sender, DrawTreeNodeEventArgs e)
            {
                if (e.Node == null)
                    return;

                Font fnt = e.Node.NodeFont;
                if (fnt == null)
                    fnt = e.Node.TreeView.Font;
                Color fg = e.Node.ForeColor;
                // Selected nodes use the system highlight, hot nodes light blue, and all others
                // the control background; red nodes override the first two.
                if ((e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected)
                {
                    Brush brush = SystemBrushes.Highlight;
                    if (e.Node.ForeColor == Color.Red)
                        brush = Brushes.Red;
                    e.Graphics.FillRectangle(brush, e.Bounds);
                    fg = SystemColors.HighlightText;
                }
                else if ((e.State & TreeNodeStates.Hot) == TreeNodeStates.Hot)
                {
                    Brush brush = Brushes.LightBlue;
                    if (e.Node.ForeColor == Color.Red)
                        brush = Brushes.Red;
                    e.Graphics.FillRectangle(brush, e.Bounds);
                    fg = SystemColors.WindowText;
                }
                else
                {
                    Brush brush = SystemBrushes.Control;
                    e.Graphics.FillRectangle(brush, e.Bounds);
                    fg = e.Node.ForeColor;
                }
                TextRenderer.DrawText(e.Graphics, e.Node.Text, fnt, e.Bounds, fg);
            };

            // Nodo globale
            ObjectTV.Nodes.Add(new TreeNode("", 12, 12));

            // Icona
            GlobalIcon = Properties.Resources.NorlaniaV3_Icon;
            // A project icon file replaces the built-in icon. A crypted file goes through the two
            // decrypt helpers in turn; a plain file that does not load as an icon leaves the
            // built-in one.
            if (!string.IsNullOrEmpty(AppSet.ProjectIcoFile))
            {
                string ico_filename = Path.Combine(AppSet.StartPath, AppSet.ProjectIcoFile);
                if (AppSet.ProjectIcoFileCrypted)
                {
                    Stream encrypted_stream = CrUA.Decrypt(ico_filename);
                    if (encrypted_stream == null)
                        encrypted_stream = CrUD.Decrypt(ico_filename);
                    Bitmap b = new Bitmap(Image.FromStream(encrypted_stream));
                    GlobalIcon = Icon.FromHandle(b.GetHicon());
                    encrypted_stream.Close();
                }
                else
                {
                    try
                    {
                        GlobalIcon = new Icon(ico_filename);
                    }
                    catch
                    {
                        //Forse la risorsa è in formato PNG. Niente icona ma non blocco l'esecuzione.
                    }
                }
            }
            this.Icon = GlobalIcon;

            // Logo splash
            InitLogo = Properties.Resources.Norlania_160x160;
            // The custom about logo is used for the splash only if it loads; a null result keeps
            // the built-in logo.
            if (!string.IsNullOrEmpty(AppSet.ProjectAboutLogoFile))
            {
                Bitmap customlogo = ControlUtils.LoadProjectImage(Path.Combine(AppSet.StartPath, AppSet.ProjectAboutLogoFile), AppSet.ProjectAboutLogoFileCrypted);
                if (customlogo != null)
                {
                    InitLogo = customlogo;
                }
            }

            // Gestioni del drag&drop
            this.AllowDrop = true;
            // Drag and drop of workspace files onto the main window.
            this.DragEnter += new DragEventHandler(MainForm2_DragEnter);
            this.DragDrop += new DragEventHandler(MainForm2_DragDrop);

            // Other early init
            if (AppSet.ProjectTargetNumber < 1)
            {
                // Fatal before the close handler and the poll interval are set up.
                DieAfterStartupError("Setting file error: Project\\TargetNumber < 1, stop");
                return;
            }
            FormClosing += new FormClosingEventHandler(MainForm2_Close);
            // The poll period comes from the settings, replacing the designer value. The timer
            // itself is enabled only at the end of LateGuiSetup.
            UpdateTimer.Interval = AppSet.WorkingStatusPollTime;
            LOG.Info("EarlyGuiSetup done");
        }

        private void LateGuiSetup()
        {
            // Runs once, from the splash completion, after the background init, so StatusDesc,
            // ParManager and the workspace models are ready. Most branch nodes are only created
            // here; RefreshConnectionGui attaches them under the root.
            TreeNode n = ObjectTV.Nodes[0];

            // Creazione StatusViewer
            StatusViewer2 sw = new StatusViewer2(this, StatusDesc, Language);
            // The root node shows the status viewer.
            sw.ViewerNode = n;
            n.Tag = sw;
            Viewers.Add(sw);
            LOG.Info("Added Status viewer");

            // Creazione ParamViewer
            if (ParManager.DescValid)
            {
                // The Parameter node and both shared parameter viewers exist only when the
                // descriptions are valid.
                ParListViewerNode = CreateNode("Parameter", 7, null);
                ParViewer = new ParViewer2(this);
                Viewers.Add(ParViewer);
                ParListViewer = new ParListViewer2(this, false);
                Viewers.Add(ParListViewer);
                LOG.Info("Added Parameter viewer");
            }

            // Creazione DataViewer se previsti
            if (AppSet.WorkingUseDataViewers)
            {
                // Workspace nodes are tagged with their models. ObjectTV_AfterSelect turns each
                // into a viewer on first selection.
                DataListViewer = new DataListViewer2(this, DataViewers);
                DataViewersRootNode = CreateNode("Data", 4, DataListViewer);
                DataListViewer.ViewerNode = DataViewersRootNode;
                for (int i = 0; i < DataViewerModels.Count; i++)
                {
                    string wks_fn = DataViewerModels[i].FullFileName;
                    LOG.Info(wks_fn + " ready");

                    TreeNode ndv = CreateNode(Path.GetFileNameWithoutExtension(wks_fn), 4, null);
                    ndv.ToolTipText = wks_fn;
                    ndv.Tag = DataViewerModels[i];

                    DataViewersRootNode.Nodes.Add(ndv);
                }
            }

            // Creazione ListViewer se previsti
            int numlists = 0;
            // Total lists across all targets. For example 3 lists on target 0 and none on target 1
            // give 3, so the List branch is created.
            for (int i = 0; i < Net.Targets.Length; i++)
            {
                numlists += AppSet.Targets[i].ListSettings.Length;
            }
            if (numlists > 0)
            {
                ListsRootNode = CreateNode("List", 6, null);
                n.Nodes.Add(ListsRootNode);
                CreateListViewers();
                RefreshListVisibility();
            }
            else
                ListsRootNode = null;

            // Creazione PanelViewer se previsti
            if (AppSet.ProjectPanelNEntries > 0)
            {
                // Panels are project-wide, not per target, and use image 13.
                PanelRootNode = CreateNode("Panel", 13, null);
                n.Nodes.Add(PanelRootNode);
                CreatePanelViewers();
                RefreshPanelVisibility();
            }

            // Creazione viewers opzionali
            if (AppSet.HilConfigMode != HilConfigMode.None)
            {
                // Optional fieldbus viewer. A name chosen by the viewer wins; otherwise the
                // default is written back to it.
                HilViewer2 hv = new HilViewer2(this);
                string node_name = "Fieldbus";
                if (!string.IsNullOrEmpty(hv.ViewerNodeName))
                    node_name = hv.ViewerNodeName;
                else
                    hv.ViewerNodeName = node_name;

                HilViewerNode = CreateNode(node_name, 14, hv);
                hv.ViewerNode = HilViewerNode;
                n.Nodes.Add(HilViewerNode);
                Viewers.Add(hv);
                LOG.Info("Added Fieldbus viewer");
            }
            else
                HilViewerNode = null;

            if (AppSet.WorkingUseCanopenViewer)
            {
                // Same naming rule for the optional CANopen viewer.
                CanOpenViewer2 cov = new CanOpenViewer2(this);
                string node_name = "CanOPEN";
                if (!string.IsNullOrEmpty(cov.ViewerNodeName))
                    node_name = cov.ViewerNodeName;
                else
                    cov.ViewerNodeName = node_name;

                CanOpenViewerNode = CreateNode(node_name, 15, cov);
                cov.ViewerNode = CanOpenViewerNode;
                n.Nodes.Add(CanOpenViewerNode);
                Viewers.Add(cov);
                LOG.Info("Added CanOPEN viewer");
            }
            else
                CanOpenViewerNode = null;

            // Startup completed
            UpdateTimer.Enabled = true;
            // Periodic polling starts only now, when every viewer and node it touches exists.
            WindowState = FormWindowState.Maximized;
            LOG.Info("LateGuiSetup done");
        }

        private void ChooseChannelAndConnect()
        {
            // Rescans the ports before showing the dialog, so newly attached ports are listed.
            ChSelector.RefreshPorts();
            DialogResult ch_res = ChSelector.ShowDialog(this);
            ChannelParams = ChSelector.GetParams();
            // Cancel before any connection ends the program. After one, it just means offline.
            if (ch_res == DialogResult.Cancel)
            {
                if (FirstConnectionDone)
                {
                    ChannelParams.SelectedMedium = ChannelSelector.Params.Medium.Offline;
                }
                else
                {
                    DieForAbort("Channel selection aborted, exiting");
                    return;
                }
            }
            else if (ch_res == DialogResult.Ignore)
            {
                // Ignore means a deliberate offline start and counts as the first connection, so a
                // later Cancel no longer exits.
                ChannelParams.SelectedMedium = ChannelSelector.Params.Medium.Offline;
                FirstConnectionDone = true;
            }

            // Only the first call shows the splash. Its worker sleeps until the background init is
            // done, and its completion runs LateGuiSetup once.
            if (!FgInitDone)
            {
                BgSplash = new OperationInProgress(AppSet.ProjectWinTitle + " - v" + Application.ProductVersion,
                    "Reading configuration",
                    delegate (
                        BackgroundWorker bi,
                        DoWorkEventArgs e1,
                        ArrayList data1
                    )
                    {
                        // Polls the flag set at the end of the background init task every 100 ms.
                        while (!BgInitDone)
                            Thread.Sleep(100);
                    },
                    delegate (
                        BackgroundWorker b2,
                        RunWorkerCompletedEventArgs e2,
                        ArrayList data2
                    )
                    {
                        if (!FgInitDone)
                        {
                            LateGuiSetup();
                            FgInitDone = true;
                        }
                    },
                    false
                );
                BgSplash.Icon = this.Icon;
                BgSplash.Logo = InitLogo;
                BgSplash.ShowDialog(this);
            }

            // The window becomes usable only after the splash, and the connection attempt then
            // runs in the background.
            this.Enabled = true;
            Connect();
        }

        public void Connect()
        {
            // Language follows the channel dialog choice and affects which StatusDesc and
            // description set later code uses.
            Language = ChannelParams.Language;

            // Runs the attempt with error dialogs enabled on a worker, then refreshes the GUI on
            // the UI thread. The retry hint is not used here.
            Task.Run(delegate ()
            {
                bool retry;
                ConnectAttempt(false, out retry);
                ControlUtils.InvokeIfReq(this, delegate ()
                {
                    RefreshConnectionGui();
                });
            });
        }

        public bool ConnectRetry(int ntry, int delay_ms)
        {
            // Blocking reconnect loop for a caller that lost the channel. It sleeps before each
            // attempt, the first one included, and stops on success or when ConnectAttempt says
            // retrying is useless. With 3 tries of 500 ms the sleeps add up to at most 1.5 s.
            // Attempts are silent and a single message reports the final failure.
            Language = ChannelParams.Language;
            bool connected = false;
            bool retry = true;
            int i = 0;
            while (i < ntry && retry)
            {
                Thread.Sleep(delay_ms);
                i++;
                connected = ConnectAttempt(true, out retry);
                if (connected)
                    break;
                else if(retry)
                    LOG.Warning(string.Format("Channel not ready, reinit attempt {0}/{1} failed", i, ntry));
            }
            ControlUtils.InvokeIfReq(this, delegate ()
            {
                RefreshConnectionGui();
            });
            if (connected)
            {
                LOG.Info(string.Format("Channel reinit OK ({0} attempt(s))", i));
            }
            else
            {
                // With ntry at 0 or below no attempt is made and this reports 0 attempts.
                LOG.Error(string.Format("Unable to reinit channel after {0} attempt(s)", i));
                ControlUtils.InvokeIfReq(this, delegate ()
                {
                    MessageBox.Show(
                        string.Format("Unable to reconnect the target on {0}.\r\nPlease check connections and connect again.", ChannelParams),
                        "Unable to reconnect", MessageBoxButtons.OK, MessageBoxIcon.Error
                    );
                });
            }
            return connected;
        }

        private bool ConnectAttempt(bool silent, out bool retryable)
        {
            bool retry = true;
            // The whole sequence runs inside one ExecUnderLock call, so no other channel user can
            // interleave. retryable becomes false only in the update cases, where the operator or
            // the configuration blocks the connection.
            bool ok = Com3Obj.ExecUnderLock(delegate (ComV3 com) // Connection
            {
                // Preliminary cleanup
                UnsafeDisconnect();

                // Start communications and network connection
                try
                {
                    // The new channel replaces the delegate's own parameter and is handed to
                    // Com3Obj.Initialize below.
                    com = Net.CreateComV3(ChannelParams, ComDebug);
                }
                catch (Exception ex)
                {
                    com = null;
                    LOG.Error("Cannot create channel, check connections", ex);
                    // Silent attempts, from ConnectRetry, only log; otherwise the error is shown
                    // on the UI thread.
                    if (!silent)
                    {
                        ControlUtils.InvokeIfReq(this, delegate ()
                        {
                            MessageBox.Show(ex.Message, "Unable to connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                    }
                }
                if (com != null)
                {
                    // The selector remembers settings that produced a channel, and the first
                    // connection counts as done, so a later Cancel no longer exits.
                    ChSelector.RegisterLastSettings(ChannelParams);
                    FirstConnectionDone = true;
                    // NOTA: l'oggetto connessione è adesso disponibile per altre connessioni
                    Com3Obj.Initialize(com);
                }
                else
                {
                    // Failed settings are recorded separately before going back to offline.
                    ChSelector.RegisterLastSettings_NoConn(ChannelParams);
                    // Esco con errore
                    UnsafeDisconnect();
                    return false; // ==> Esce da exec_under lock
                }

                Network.ConnectResult cr;
                try
                {
                    // The network connect result distinguishes errors, a normal session, and
                    // targets that answered but need an update.
                    cr = Net.Connect(com);
                }
                catch (Exception ex)
                {
                    UnsafeDisconnect();
                    LOG.Error("Unable to connect", ex);
                    if (!silent)
                    {
                        ControlUtils.InvokeIfReq(this, delegate ()
                        {
                            MessageBox.Show(ex.Message, "Unable to connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                    }
                    return false; // ==> Esce da exec_under lock
                }

                // Update check (if required)
                bool connectionok = !cr.Error();
                // No error but not connected means the targets answered but need a firmware update
                // before a session can be opened. ForceUpdate takes this path on a good connection too.
                if (connectionok && (!cr.IsConnected() || ForceUpdate))
                {
                    // A needed update with no update configured ends in a STOP message and no
                    // retry.
                    if (Net.UpdEnable)
                    {
                        // The chosen channel type may forbid updating. The attempt then fails
                        // without retry and the operator is told to update the target another way.
                        if (!ChannelParams.UpdateAllowed(AppSet))
                        {
                            LOG.Error("Update required but channel doesn't allow update: STOP");
                            connectionok = false;
                            retry = false;
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat("BSIv3 cannot perform update on this channel.\r\n{0}\r\n", cr.ErrDesc);
                            sb.Append("------------------------------------\r\nPLEASE UPDATE REMOTE TARGET");
                            MessageBox.Show(sb.ToString(), "UPDATE NOT POSSIBLE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            DialogResult res = DialogResult.No;
                            // Only the three DUF formats have an update dialog; any other format
                            // throws from inside the locked delegate.
                            switch (AppSet.ProjectUpdateFileFormat)
                            {
                                case UpdateFileFormat.DUF_ORG:
                                case UpdateFileFormat.DUF_ENH:
                                case UpdateFileFormat.DUF3:
                                    LOG.Info("CMx Target update required");
                                    // The update dialog runs on the UI thread and reuses the
                                    // channel just opened; res is read after the invoke.
                                    ControlUtils.InvokeIfReq(this, delegate ()
                                    {
                                        CMxUpdateDialog cud = new CMxUpdateDialog(Net, cr, com, AppSet);
                                        res = cud.ShowDialog();
                                    });
                                    break;

                                default:
                                    throw new Exception("Unknown update file format, aborting update");
                            }
                            
                            // After a good update every target is disconnected and then
                            // reconnected on the same channel. Any nonzero reply marks the attempt
                            // failed but keeps retry true.
                            if (res == DialogResult.OK)
                            {
                                LOG.Info("Update completed successfully");
                                for (int i = 0; i < Net.Targets.Length; i++)
                                    Net.Targets[i].Disconnect();
                                for (int i = 0; i < Net.Targets.Length; i++)
                                {
                                    ReplyResult r = Net.Targets[i].Connect(com);
                                    if (r != 0)
                                        connectionok = false;
                                }
                            }
                            else
                            {
                                // A cancelled or failed update dialog stops the connection without
                                // retry.
                                connectionok = false;
                                retry = false; // Operatore ha bloccato update: inutile riprovare
                            }
                        }
                    }
                    else // Update non previsto ==> Stop
                    {
                        LOG.Error("Update required but no update configured: STOP");
                        connectionok = false;
                        retry = false;
                        StringBuilder sb2 = new StringBuilder();
                        sb2.AppendFormat("BSIv3 is unable to connect.\r\n{0}\r\n", cr.ErrDesc);
                        sb2.Append("\r\n------------------------------------\r\nPLEASE UPDATE REMOTE TARGET");
                        ControlUtils.InvokeIfReq(this, delegate ()
                        {
                            MessageBox.Show(sb2.ToString(), "CONNECTION NOT POSSIBLE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                    }
                }
                // Every failure after the channel was created ends here: targets and channel are
                // closed and the GUI ends up offline.
                if (!connectionok)
                {
                    // Disconnessione dal target e switch automatico su offline
                    UnsafeDisconnect();
                    LOG.Warning("Switching back to OFFLINE mode");
                    return false; // ==> Esce da exec_under lock
                }

                // Connessione completata con successo
                Com3Obj.SetConnected();
                // The channel is marked connected only after every check passed.
                return true;

            });
            // Copied out after the locked call, since an out parameter cannot be assigned inside
            // the delegate.
            retryable = retry; 

            return ok;
        }

        private void RefreshConnectionGui()
        {
            // Visibilità pulsanti
            TreeNode n = ObjectTV.Nodes[0];
            // Must run on the UI thread. It sets buttons, title and root node for the connection
            // state, rebuilds the user level menu, then clears and refills the root's children in
            // a fixed order: Parameter, Data, List, Panel, fieldbus, CANopen.
            if (Com3Obj.IsConnected())
            {
                LOG.Info("******** READY ********");
                DisconnectButt.Visible = true;
                ConnectButt.Visible = false;
                this.Text = string.Format("{0} (ONLINE - {1})", AppSet.ProjectWinTitle, ChannelParams);
                n.ImageIndex = 0;
                n.SelectedImageIndex = 0;
                n.Text = Net.Name + " (ONLINE)";
            }
            else
            {
                LOG.Info("******** OFFLINE ********");
                DisconnectButt.Visible = false;
                ConnectButt.Visible = true;
                n.ImageIndex = 1;
                n.SelectedImageIndex = 1;
                n.Text = Net.Name + " (offline)";
            }

            // Refresh drop down UL
            int N = 0;
            // One item per user level name of target 0. Empty names become hidden items that still
            // take their index, so names {"Op", "", "Service"} give three items and "Service"
            // requests level 2.
            if (StatusDesc[N, Language].ShowUserLevel())
            {
                UlDropButtons = new ToolStripMenuItem[StatusDesc[N, Language].UserLevelNames.Length];
                for (int i = 0; i < UlDropButtons.Length; i++)
                {
                    UlDropButtons[i] = new ToolStripMenuItem();
                    UlDropButtons[i].Name = "UL" + i.ToString() + "Butt";
                    UlDropButtons[i].Size = new System.Drawing.Size(180, 22);
                    if (string.IsNullOrEmpty(StatusDesc[N, Language].UserLevelNames[i]))
                        UlDropButtons[i].Visible = false;
                    else
                    {
                        UlDropButtons[i].Visible = true;
                        UlDropButtons[i].Text = StatusDesc[N, Language].UserLevelNames[i];
                    }
                    UlDropButtons[i].Click += this.UlDropdown_Click;
                }
                // The old items are replaced each time, since the array is rebuilt on every
                // refresh.
                UlChangeButt.DropDownItems.Clear();
                UlChangeButt.DropDownItems.AddRange(UlDropButtons);
            }
            else
                UlChangeButt.Visible = false;

            // Popolazione dei nodi
            n.Nodes.Clear();
            // The parameter tree is rebuilt for the current user level before its node is shown
            // expanded.
            if (ParManager.DescValid)
            {
                n.Nodes.Add(ParListViewerNode);
                RefreshParameterTree();
                ParListViewerNode.Expand();
            }
            if (AppSet.WorkingUseDataViewers)
            {
                n.Nodes.Add(DataViewersRootNode);
                DataViewersRootNode.Expand();
            }
            if (ListsRootNode != null)
            {
                // Creazione dei viewer qui volutamente per fixare problema con
                // variazione utente che non aggiorna le subscribe
                n.Nodes.Add(ListsRootNode);
                // Clearing after recreating leaves every new list node outside the tree, so
                // RefreshListVisibility sees a change and adds the visible ones.
                CreateListViewers();
                ListsRootNode.Nodes.Clear();
                RefreshListVisibility();
                ListsRootNode.Expand();
            }
            if (PanelRootNode != null)
            {
                // Creazione dei viewer qui volutamente per fixare problema con
                // variazione utente che non aggiorna le subscribe
                n.Nodes.Add(PanelRootNode);
                // Same rebuild as for lists: new panel viewers, empty branch, then the visibility
                // pass adds the allowed ones.
                CreatePanelViewers();
                PanelRootNode.Nodes.Clear();
                RefreshPanelVisibility();
                PanelRootNode.Expand();
            }
            if (HilViewerNode != null)
            {
                n.Nodes.Add(HilViewerNode);
            }
            if (CanOpenViewerNode != null)
            {
                n.Nodes.Add(CanOpenViewerNode);
            }
            n.Expand();
            ObjectTV.SelectedNode = n;
            // Setting SelectedNode raises AfterSelect only if the selection changed. When
            // CurrentSelectedNode still differs, the handler is called directly so the status
            // viewer fills the pane.
            if(n != CurrentSelectedNode) // Chiama aggiornamento disegno vista
                ObjectTV_AfterSelect(ObjectTV, new TreeViewEventArgs(n));

            // Calls ConnectionChanged on all viewers
            foreach (Viewer2 v in Viewers)
            {
                // Each viewer learns the new state. Workspaces that are logging also resume
                // logging on a new connection.
                if (Com3Obj.IsConnected())
                {
                    v.ComChanged(true);
                    if (v is DataViewer2) 
                    {
                        DataViewer2 dv2 = v as DataViewer2;
                        if (dv2.IsLogging())   
                            dv2.LogConnect();
                    }
                }
                else
                {
                    v.ComChanged(false);
                }
            }
        }

        public void Disconnect()
        {
            // Closes targets and channel under the lock, then updates viewers and GUI on the UI
            // thread. It can be called from the polling worker.
            Com3Obj.ExecUnderLock(// Disconnect
                delegate (ComV3 com)
                {
                    UnsafeDisconnect();
                    return true;
                }
            );

            ControlUtils.InvokeIfReq(this, delegate ()
            {
                // Calls ConnectionChanged on all viewers
                foreach (Viewer2 v in Viewers)
                {
                    // Workspaces that are logging are told about the disconnection before the
                    // general state change.
                    if (v is DataViewer2)
                    {
                        DataViewer2 dv2 = v as DataViewer2;
                        if (dv2.IsLogging())
                            dv2.LogDisconnect();
                    }
                    v.ComChanged(false);
                }

                // Visibilità pulsanti
                RefreshConnectionGui();
            });
        }

        private void PeriodicTargetRead()
        {
            // For each target it reads the status block from offset 0 with the configured length
            // and, if an RTC format is set, 16 bytes in that format. The first nonzero reply
            // disconnects and ends the pass, so later targets are not polled on that tick.
            for (int i = 0; i < Net.Targets.Length; i++)
            {
                // Polling on StatusData
                Target.Settings ts = AppSet.Targets[i];
                ReplyResult r = Com3Obj.ExecLockedEx(
                    delegate (ComV3 com)
                    {
                        return Net.Targets[i].StatusRefresh(com, 0, ts.StatusDataLength, StatusDataFormat.StatusData);
                    },
                    delegate () // Unused since polling only runs when connected
                    {
                        return ReplyResult.ERROR_CHANNEL;
                    }
                );
                if (r != 0)
                {
                    LOG.Error(string.Format("StatusData polling error, target disconnected ({0})", r));
                    Disconnect();
                    return;
                }

                // Polling on RTCData
                if (AppSet.WorkingRtcFormat != StatusDataRtcFormat.None)
                {
                    // Turns the configured RTC format into the data format that StatusRefresh
                    // expects.
                    StatusDataFormat rtc_fmt = TargetStatus2Data.RtcFmtToStatusDataFmt(AppSet.WorkingRtcFormat);
                    r = Com3Obj.ExecLockedEx(
                        delegate (ComV3 com)
                        {
                            return Net.Targets[i].StatusRefresh(com, 0, 16, rtc_fmt);
                        },
                        delegate () // Unused since polling only runs when connected
                        {
                            return ReplyResult.ERROR_CHANNEL;
                        }
                    );
                    if (r != 0)
                    {
                        LOG.Error(string.Format("RTC Data polling error, target disconnected ({0})", r));
                        Disconnect();
                        return;
                    }
                }
            }
        }

        private void RefreshPeriodicGui()
        {
            // Tracing indicator on data viewer
            for (int i = 0; i < DataViewers.Count; i++)
            {
                // Image 8 marks a workspace that is tracing and image 4 one that is idle; both are
                // set on every tick.
                DataViewer2 dv = DataViewers[i];
                if (dv.TraceInProgress())
                {
                    dv.ViewerNode.ImageIndex = 8;
                    dv.ViewerNode.SelectedImageIndex = 8;
                }
                else
                {
                    dv.ViewerNode.ImageIndex = 4;
                    dv.ViewerNode.SelectedImageIndex = 4;
                }
            }

            // Detect user level change and act consequently
            if (ParamTreeUL != Net.Targets[0].StatusData.UserLevel)
                RefreshParameterTree();

            // Alarm port visibility
            TargetStatus2Data td = Net.Targets[0].StatusData;
            // Each menu item shows only from its minimum level. With a minimum of 2 and current
            // level 1 USER Alarm is hidden, and the separator hides only when both items are
            // hidden.
            bool usralr_enabled = (td.UserLevel >= AppSet.WorkingStatusUsrAlrMinUl);
            bool usrevt_enabled = (td.UserLevel >= AppSet.WorkingStatusUsrEvtMinUl);
            UserAlrButton.Visible = usralr_enabled;
            UserEvtButton.Visible = usrevt_enabled;
            AlarmSeparator.Visible = usralr_enabled | usrevt_enabled;

            // Periodic refresh of connection parameters
            string title;
            // Title and root colour: red ALARM when any target reports a nonzero alarm code,
            // ONLINE otherwise, OFFLINE without a channel.
            Color root_color;
            string root_text;
            if (Com3Obj.IsConnected())
            {
                bool active_fault = false;
                for (int i = 0; i < Net.Targets.Length; i++) // Find first target that is reporting an alarmcode
                {
                    if (Net.Targets[i].StatusData.AlarmCode != 0)
                    {
                        active_fault = true;
                        break;
                    }
                }
                if (active_fault)
                {
                    title = string.Format("{0} (ALARM - {1})", AppSet.ProjectWinTitle, ChannelParams);
                    root_color = Color.Red;
                    root_text = Net.Name + " (ALARM)";
                }
                else
                {
                    title = string.Format("{0} (ONLINE - {1})", AppSet.ProjectWinTitle, ChannelParams);
                    root_color = SystemColors.ControlText;
                    root_text = Net.Name + " (ONLINE)";
                }
            }
            else
            {
                title = AppSet.ProjectWinTitle + " (OFFLINE)";
                root_color = SystemColors.ControlText;
                root_text = Net.Name + " (offline)";
            }
            if (this.Text != title)
                this.Text = title;
            // Title and root are written only when they differ, so unchanged values are not
            // reassigned on every tick.
            TreeNode root = this.ObjectTV.Nodes[0];
            if (root.ForeColor != root_color)
                root.ForeColor = root_color;
            if (root.Text != root_text)
                root.Text = root_text;

            // List visibility
            RefreshListVisibility();

            // Panel visibility
            RefreshPanelVisibility();
        }

        public void RefreshParameterTree()
        {
            // Takes target 0's level as the one the tree is built for. It then rebuilds the whole
            // parameter subtree inside BeginUpdate and EndUpdate, so the tree redraws once.
            ParamTreeUL = Net.Targets[0].StatusData.UserLevel;
            string ultext = GetUlNames()[ParamTreeUL];
            LOG.Info("Rebuilding parameter tree for user level '" + ultext + "'");

            TreeNode plv_node = this.ParListViewerNode;
            if (plv_node != null)
            {
                var timer = Stopwatch.StartNew();
                ObjectTV.BeginUpdate();
                try
                {
                    // The Parameter root gets a fresh group with a null path and target 0, so
                    // selecting it opens the shared list viewer.
                    plv_node.Tag = new ParamGroupData(null, 0);
                    plv_node.Nodes.Clear();
                    // Every locked group starts hidden; the loop below marks it visible again from
                    // its parameters.
                    foreach (var pl in ParManager.LockedPath[Language])
                        pl.Value.Visible = false;
                    // Walks every parameter of every target in the current language. A visible,
                    // unlocked parameter gets its own leaf; a visible parameter in a locked group
                    // adds only the group's lock node.
                    for (int T = 0; T < Net.Targets.Length; T++)
                    {
                        for (int i = 0; i < ParManager.Desc[T, Language].Count; i++)
                        {
                            ParamDesc pd = ParManager.Desc[T, Language][i];
                            bool visible = pd.IsUlValid(ParamTreeUL);

                            // Finds the locked group this parameter belongs to, if any, and
                            // records on it whether the parameter is visible at this level.
                            ParamGroupData lock_data = ParManager.LockedPath[Language].FindLockData(pd);
                            bool locked = lock_data != null && lock_data.Locked;
                            if (lock_data != null)
                                lock_data.Visible = visible;

                            if (visible)
                            {
                                // Calling the group insertion once per parameter of the group is
                                // harmless, because existing folder keys are found and nothing new
                                // is added.
                                if (!locked)
                                    ParamInsertByName(plv_node, pd);
                                else
                                    ParamGroupInsertByPath(plv_node, lock_data);

                            }
                        }
                    }
                    
                    // Tracciatura descrizioni gruppi parametri
                    foreach (var pl in ParManager.LockedPath[Language])
                    {
                        // Copies each locked group's description onto the node found at its path;
                        // a group with no node in the tree is skipped.
                        TreeNode n = ParamNodeSearchByPath(plv_node, pl.Value.Desc.Path);
                        if (n != null)
                        {
                            (n.Tag as ParamGroupData).Desc = pl.Value.Desc;
                        }
                    }
                }
                finally
                {
                    ObjectTV.EndUpdate();
                }
                LOG.Info(string.Format("Parameter tree rebuilt in {0} ms", timer.ElapsedMilliseconds));

                // Force notification di cambio selezione per gestione viste parametri
                if (CurrentSelectedViewer is ParViewer2 || CurrentSelectedViewer is ParListViewer2)
                {
                    // Drops a parameter viewer that may be showing a parameter or group that no
                    // longer has a node.
                    ObjectTV.SelectedNode = null;
                    ObjectTV_AfterSelect(null, null);
                }
            }
        }

        private void ParamInsertByName(TreeNode root, ParamDesc pd)
        {
            TreeNode curr_node = root;

            // Insert or find the sub tree folders
            if (pd.Path != null)
            {
                // Finds or creates one folder node per path element, keyed by its text, so
                // parameters of different targets with equal paths share folders. A new folder
                // gets a group with the path prefix and the creating parameter's target. For path
                // {"Motor", "Limits"} the folders get {"Motor"} and {"Motor", "Limits"}.
                for (int j = 0; j < pd.Path.Length; j++)
                {
                    if (curr_node.Nodes.ContainsKey(pd.Path[j]))
                    {
                        curr_node = curr_node.Nodes[pd.Path[j]];
                    }
                    else
                    {
                        curr_node = curr_node.Nodes.Add(pd.Path[j], pd.Path[j]);
                        string[] path = new string[(j + 1)];
                        for (int k = 0; k < (j + 1); k++)
                            path[k] = pd.Path[k];
                        curr_node.Tag = new ParamGroupData(path, pd.TargetN); // Se si mette un tag visualizzazione lista, altrimenti parametro non accede a modifica e salva
                        curr_node.ImageIndex = 7;
                        curr_node.SelectedImageIndex = 7;
                    }
                }
            }

            // Insert the node for the parameter
            TreeNode pn = curr_node.Nodes.Add(pd.Name);
            // The key is set after Add, which sets only the text; a second parameter with the same
            // name in a folder adds another leaf.
            pn.Name = pd.Name;
            pn.Tag = pd;
            pn.ImageIndex = 3;
            pn.SelectedImageIndex = 3;
        }

        private void ParamGroupInsertByPath(TreeNode root, ParamGroupData pld)
        {
            TreeNode curr_node = root;

            // Insert or find the sub tree folders
            ParamGroupDesc pl = pld.Desc;
            // Builds the folders of a locked group's path. Existing nodes are reused unchanged,
            // middle folders get a ParamDesc holding the path prefix, and the last element becomes
            // the lock node carrying the group data.
            if (pl.Path != null)
            {

                for (int j = 0; j < pl.Path.Length; j++)
                {
                    if (curr_node.Nodes.ContainsKey(pl.Path[j]))
                    {
                        curr_node = curr_node.Nodes[pl.Path[j]];
                    }
                    else
                    {
                        curr_node = curr_node.Nodes.Add(pl.Path[j], pl.Path[j]);
                        string[] path = new string[(j + 1)];
                        for (int k = 0; k < (j + 1); k++)
                            path[k] = pl.Path[k];

                        // For a 3-element path, elements 0 and 1 are ordinary folders with icon 7
                        // and element 2 is the lock node with icon 11.
                        if (j < pl.Path.Length - 1)
                        {
                            curr_node.ImageIndex = 7;
                            curr_node.SelectedImageIndex = 7;
                            ParamDesc pd = new ParamDesc(path);
                            pd.TargetN = pld.TargetN;
                            curr_node.Tag = pd;
                        }
                        else
                        {
                            curr_node.ImageIndex = 11;
                            curr_node.SelectedImageIndex = 11;
                            curr_node.Tag = pld;
                        }
                    }
                }
            }
        }

        public void SelectParam(ParamDesc pd)
        {
            TreeNode curr_node = this.ParListViewerNode;
            if (curr_node == null)
                return;

            // Walks the tree by exact text, one path element at a time, then looks for the leaf by
            // name. It returns silently at the first miss, for example when the parameter is
            // hidden by the user level or sits inside a locked group.
            for (int j = 0; pd.Path != null && j < pd.Path.Length; j++)
            {
                bool found = false;
                for (int i = 0; i < curr_node.Nodes.Count; i++)
                {
                    if (string.Compare(pd.Path[j], curr_node.Nodes[i].Text) == 0)
                    {
                        curr_node = curr_node.Nodes[i];
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return;
            }
            {
                bool found = false;
                for (int i = 0; i < curr_node.Nodes.Count; i++)
                {
                    if (string.Compare(pd.Name, curr_node.Nodes[i].Text) == 0)
                    {
                        curr_node = curr_node.Nodes[i];
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return;
            }
            // Selecting raises AfterSelect, which loads the parameter into the shared viewer.
            this.ObjectTV.SelectedNode = curr_node;
        }

        private TreeNode ParamNodeSearchByPath(TreeNode node, string[] path)
        {
            // Matches one child per path element by text and returns null at the first miss; an
            // empty path returns the starting node.
            for (int j = 0; j < path.Length; j++)
            {
                bool found = false;
                foreach (TreeNode t in node.Nodes)
                {
                    if (path[j] == t.Text)
                    {
                        node = t;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return null;
            }
            return node;
        }

        private void CreateListViewers()
        {
            // Old list viewers are released first, which also clears the pane if one was showing.
            // New nodes are not attached here; RefreshListVisibility adds them.
            foreach (ListViewer2 old in ListViewers)
                ReleaseViewer(old);
            ListViewers.Clear();
            for (int N = 0; N < Net.Targets.Length; N++)
            {
                // One viewer per list of each target; the list index is a byte and doubles as
                // ListN for the settings lookup.
                for (byte i = 0, num_lists = (byte)AppSet.Targets[N].ListSettings.Length; i < num_lists; i++)
                {
                    ListSettings ls = AppSet.Targets[N].ListSettings[i];
                    ListViewer2 v = new ListViewer2(this, N, i);
                    Viewers.Add(v);
                    ListViewers.Add(v);
                    TreeNode n = CreateNode(ls.Name, 6, v);
                    n.ToolTipText = ls.Title;
                    v.ViewerNode = n;

                }
            }
        }

        private void CreatePanelViewers()
        {
            // Same rebuild as for lists, with one viewer per project panel using its source for
            // the current language.
            foreach (PanelViewer2 old in PanelViewers)
                ReleaseViewer(old);
            PanelViewers.Clear();
            for (int i = 0; i < AppSet.ProjectPanelNEntries; i++)
            {
                PanelSettings ls = AppSet.ProjectPanelEntries[i];
                bool par_on_click = ComDebug || SymDebug;
                PanelViewer2 v = new PanelViewer2(this, ls.Source[Language], par_on_click);
                Viewers.Add(v);
                PanelViewers.Add(v);
                TreeNode n = CreateNode(ls.Name, 13, v);
                v.ViewerNode = n;
            }
        }

        private void ReleaseViewer(Viewer2 v)
        {
            // Clears the pane first if this viewer is showing, then drops it from the notification
            // list and disposes it.
            if (v == CurrentSelectedViewer)
                ObjectTV_AfterSelect(null, null);
            Viewers.Remove(v);
            v.Dispose();
        }

        private void RefreshListVisibility()
        {
            // Determino se cambiare la visibilità
            bool need_change = false;
            // Two passes: first the wanted visibility of each list is compared with its presence
            // in the tree, then the branch is rebuilt in viewer order only if anything differs.
            // With minimum levels {0, 2} at level 1 only the first list is shown; going to level 2
            // adds the second. With no lists ListViewers is empty, so the null ListsRootNode is
            // never touched.
            bool[] new_visibility = new bool[ListViewers.Count];
            for (int i = 0; i < ListViewers.Count; i++)
            {
                ListViewer2 v = ListViewers[i];
                int N = v.TargetN;
                byte lst_min_ul = AppSet.Targets[N].ListSettings[v.ListN].DisplayMinUL;
                Byte curr_ul = Net.Targets[N].StatusData.UserLevel;
                TreeNode node = v.ViewerNode;
                if (curr_ul >= lst_min_ul)
                {
                    new_visibility[i] = true;
                    if (!ListsRootNode.Nodes.Contains(node))
                        need_change = true;
                }
                else
                {
                    new_visibility[i] = false;
                    if (ListsRootNode.Nodes.Contains(node))
                        need_change = true;
                }
            }

            // Applico la nuova visibilità
            if (need_change)
            {
                // Rebuilding the whole branch keeps the settings order, which adding single nodes
                // would not.
                LOG.Info("Rebuilding list tree due to UL change");
                ListsRootNode.Nodes.Clear();
                for (int i = 0; i < ListViewers.Count; i++)
                {
                    if (new_visibility[i])
                        ListsRootNode.Nodes.Add(ListViewers[i].ViewerNode);
                }
                ListsRootNode.Expand();
            }
        }

        private void RefreshPanelVisibility()
        {
            // Determino se cambiare la visibilità
            bool need_change = false;
            // Same two-pass check as for lists. Index i reads ProjectPanelEntries[i], which
            // matches because CreatePanelViewers builds panels in that order.
            bool[] new_visibility = new bool[PanelViewers.Count];
            for (int i = 0; i < PanelViewers.Count; i++)
            {
                PanelViewer2 v = PanelViewers[i];
                byte panel_min_ul = AppSet.ProjectPanelEntries[i].DisplayMinUL;
                Byte curr_ul = Net.Targets[0].StatusData.UserLevel; // pannelli fused sono sempre globali
                TreeNode node = v.ViewerNode;
                if (curr_ul >= panel_min_ul)
                {
                    new_visibility[i] = true;
                    if (!PanelRootNode.Nodes.Contains(node))
                        need_change = true;
                }
                else
                {
                    new_visibility[i] = false;
                    if (PanelRootNode.Nodes.Contains(node))
                        need_change = true;
                }
            }

            // Applico la nuova visibilità
            if (need_change)
            {
                LOG.Info("Rebuilding panel due to UL change");
                PanelRootNode.Nodes.Clear();
                for (int i = 0; i < PanelViewers.Count; i++)
                {
                    if (new_visibility[i])
                        PanelRootNode.Nodes.Add(PanelViewers[i].ViewerNode);
                }
                PanelRootNode.Expand();
            }
        }

        public void SetEnable(bool enable)
        {
            // Marshalled to the UI thread. Disabling also shows the wait cursor and disables the
            // console.
            ControlUtils.InvokeIfReq(this, delegate ()
            {
                MainToolStrip.Enabled = enable;
                ContentContainer.Enabled = enable;
                this.UseWaitCursor = !enable;
                DebugTerm.SetEnable(enable);
            });
        }

        private void DieAfterStartupError(string msg)
        {
            DieAfterStartupError(msg, null);
        }
        private void DieAfterStartupError(string msg, Exception e)
        {
            // Logs, shows the error on the UI thread, then exits the process with code -1.
            LOG.Error(msg, e);
            string title = "NORLANIA Startup error";
            ControlUtils.InvokeIfReq(this, delegate ()
            {
                MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            });
            Environment.Exit(-1);
        }

        private void DieForAbort(string msg)
        {
            // Same exit path as a startup error, but logged as info and without a message box.
            LOG.Info(msg);
            ControlUtils.InvokeIfReq(this, delegate ()
            {
                Application.Exit();
            });
            Environment.Exit(-1);
        }

        public bool Change_UserLevel(Byte new_user_level, bool use_offline_password)
        {
            LOG.Info(string.Format("Request to change user level to {0}", new_user_level));
            
            // Online, each target is changed in order and the first failure or cancel stops the
            // rest, leaving earlier targets already changed. Offline, the change is only checked
            // locally by Change_UserLevel_Offline. A password typed once is reused for later
            // targets through kp and known_password.
            return Com3Obj.ExecLockedEx(// Change user level sul target remoto
                delegate (ComV3 com) // Online
                {
                    bool known_password = false;
                    string kp = "";

                    for (int i = 0; i < Net.Targets.Length; i++)
                    {
                        string tname = Net.Targets[i].Name;
                        // new_user_level indexes the names, password modes and passwords of every
                        // target, so it must be within all of them.
                        string qual_name = StatusDesc[i, Language].UserLevelNames[new_user_level];
                        PwdMode pwd_mode = AppSet.Targets[i].ULAlgos[new_user_level];
                        string password = AppSet.Targets[i].ULPasswords[new_user_level];

                        // Targets with credential support use the shared credential dialog, which
                        // also carries the known password between targets.
                        if (Net.Targets[i].UlCredEnabled)
                        {
                            bool cancel;
                            ReplyResult rr = UlCredUi.ChangeOnline(Net.Targets[i], com, new_user_level, qual_name,
                                use_offline_password, AppSet, ref known_password, ref kp, out cancel);
                            if (cancel)
                                return false;
                            if (rr != ReplyResult.OK)
                            {
                                UlCredUi.ReportError(tname, qual_name, rr);
                                return false;
                            }
                            LOG.Info(tname + " - Userlevel changed to " + qual_name);
                        }
                        else
                        {
                            // Change sul target
                            ReplyResult r = Net.Targets[i].SetUserLevel(com, new_user_level, kp, 0);

                            // PWD check
                            if (r == ReplyResult.ERROR_WRONG_UL_PASSWORD)
                            {
                                // The first try sends the known password, empty at the start, with
                                // seed 0. On a wrong-password reply the configured password is
                                // used with the offline-password flag, the same password is tried
                                // again if one was already typed, and otherwise the user is asked
                                // once.
                                if (use_offline_password)
                                {
                                    kp = password;
                                }
                                else if (known_password) // Wrong known password
                                {
                                    // Non fare nulla, va al messaggio di errore finale
                                }
                                else // Wrong password
                                {
                                    LOG.Info(string.Format("{0} - UL={1} '{2}' requires password", tname, new_user_level, qual_name));
                                    PwdForm pf = new PwdForm(AppSet, "Password required", "Insert password for\r\nuser level '" + qual_name + "'",
                                        pwd_mode, password);
                                    if (pf.ShowDialog() != DialogResult.OK)
                                    {
                                        LOG.Info(tname + " - Userlevel change aborted");
                                        return false;
                                    }
                                    kp = pf.GetValueString();
                                    known_password = true;
                                }

                                // Seed request (if required)
                                uint seed = 0;
                                // When seeds are on, the target issues a seed before the second
                                // try; only its low 16 bits are sent, so 0x12345678 becomes
                                // 0x5678.
                                if (AppSet.WorkingUseSeed)
                                {
                                    r = Net.Targets[i].TargetCmd(com, Target.Target.TargetCmdType.GEN_SEED, 0u, 0u, out seed);
                                    if (r != ReplyResult.OK)
                                    {
                                        LOG.Info(tname + " - Unable to get seed");
                                        return false;
                                    }
                                }

                                // Change sul target
                                r = Net.Targets[i].SetUserLevel(com, new_user_level, kp, (ushort)seed);
                            }

                            // A second wrong-password reply gets its own message; any other
                            // failure names the target.
                            if (r == ReplyResult.OK)
                            {
                                LOG.Info(tname + " - Userlevel changed to " + qual_name);
                            }
                            else
                            {
                                string errstr;
                                if (r == ReplyResult.ERROR_WRONG_UL_PASSWORD)
                                {
                                    errstr = "Wrong password for user level '" + qual_name + "', aborting";
                                }
                                else
                                {
                                    errstr = tname + " - Unable to change userlevel '" + qual_name + "', aborting";
                                }
                                LOG.Error(errstr);
                                MessageBox.Show(errstr, "User level change error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }

                    return true;
                },
                delegate () // Offline
                {
                    return Change_UserLevel_Offline(new_user_level, use_offline_password);
                }
            );
        }

        private bool Change_UserLevel_Offline(Byte new_user_level, bool use_offline_password)
        {
            bool known_password = false;
            string kp = "";

            // Changes only the locally held level and verifies passwords against the settings.
            // Targets already at the level are skipped, and a level past the names table makes the
            // whole change fail.
            for (int i = 0; i < Net.Targets.Length; i++)
            {
                // Check
                if (new_user_level >= StatusDesc[i, Language].UserLevelNames.Length)
                    return false;

                if (Net.Targets[i].StatusData.UserLevel != new_user_level)
                {
                    string qual_name = StatusDesc[i, Language].UserLevelNames[new_user_level];
                    string tname = Net.Targets[i].Name;
                    PwdMode pwd_mode = AppSet.Targets[i].ULAlgos[new_user_level];
                    string password = AppSet.Targets[i].ULPasswords[new_user_level];

                    // Targets with credential support verify offline through the credential UI
                    // before the local level is changed.
                    if (Net.Targets[i].UlCredEnabled)
                    {
                        bool cancel;
                        ReplyResult rr = UlCredUi.VerifyOffline(Net.Targets[i], new_user_level, qual_name, use_offline_password,
                            AppSet, ref known_password, ref kp, out cancel);
                        if (cancel)
                            return false;
                        if (rr != ReplyResult.OK)
                        {
                            UlCredUi.ReportError(tname, qual_name, rr);
                            return false;
                        }
                        Net.Targets[i].StatusData.UserLevel = new_user_level;
                        LOG.Info(tname + " - OFFLINE: userlevel changed to " + qual_name);
                    }
                    else
                    {
                        // PWD check
                        if (!string.IsNullOrEmpty(password) && !use_offline_password)
                        {
                            // An empty configured password, or the offline-password flag, skips
                            // the prompt. A password typed for an earlier target is reused when it
                            // equals this target's configured one, so two targets sharing a
                            // password prompt once.
                            if (known_password && password == kp)
                            {
                                // Go on
                            }
                            else
                            {
                                LOG.Info(string.Format("{0} - UL={1} '{2}' requires password", tname, new_user_level, qual_name));
                                PwdForm pf = new PwdForm(AppSet, "Password required", "Insert password for\r\nuser level '" + qual_name + "'",
                                    pwd_mode, password);
                                if (pf.ShowDialog() != DialogResult.OK)
                                {
                                    LOG.Info(tname + " - Userlevel change aborted");
                                    return false;
                                }
                                known_password = true;
                                kp = pf.GetValueString();

                                // The typed text is compared with the configured password, and the
                                // first mismatch aborts the remaining targets.
                                if (password != kp)
                                {
                                    string errstr = "Wrong password for user level '" + qual_name + "', aborting";
                                    LOG.Error(errstr);
                                    MessageBox.Show(errstr, "User level change error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return false;
                                }
                            }
                        }
                        // Only the local copy of the status data changes; nothing is sent to the
                        // target.
                        Net.Targets[i].StatusData.UserLevel = new_user_level;
                        LOG.Info(tname + " - OFFLINE: userlevel changed to " + qual_name);
                    }
                }
            }
            return true;
        }

        private void UnsafeDisconnect()
        {
            // Called only from inside ExecUnderLock delegates in this file. The null checks cover
            // a call before the network model exists.
            if (Net != null && Net.Targets != null)
            {
                for (int i = 0; i < Net.Targets.Length; i++)
                {
                    Net.Targets[i].Disconnect();
                }
            }
            Com3Obj.Disconnect();
        }

        public string[] GetUlNames()
        {
            // User level names of target 0 in the current language, indexed by level.
            return this.StatusDesc[0, Language].UserLevelNames;
        }

        static TreeNode CreateNode(string name, int image_index, object tag)
        {
            // Same image for the normal and selected states.
            return new TreeNode(name, image_index, image_index)
            {
                Tag = tag
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout: toolbar, tree on the fixed left panel of the split container, the right
        /// panel that receives viewers, and the status strip. The timer's 250 ms default is
        /// replaced in EarlyGuiSetup.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MainToolStrip = new ToolStrip();
            this.ConnectButt = new ToolStripButton();
            this.DisconnectButt = new ToolStripButton();
            this.UlChangeButt = new ToolStripSplitButton();
            this.helpToolStripMenuItem = new ToolStripDropDownButton();
            this.ConsoleTs = new ToolStripMenuItem();
            this.HelpAuxSep = new ToolStripSeparator();
            this.AboutTs = new ToolStripMenuItem();
            this.AlarmButton = new ToolStripSplitButton();
            this.UserAlrButton = new ToolStripMenuItem();
            this.UserEvtButton = new ToolStripMenuItem();
            this.AlarmSeparator = new ToolStripSeparator();
            this.ClrAlrButton = new ToolStripMenuItem();
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.ContentTable = new TableLayoutPanel();
            this.ContentContainer = new CustomSplitContainer();
            this.ObjectTV = new BufferedTreeView();
            this.MainStatus = new StatusStrip();
            this.LogLogo = new ToolStripLabel();
            this.StatusText = new ToolStripStatusLabel();
            this.MainToolStrip.SuspendLayout();
            this.ContentTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ContentContainer)).BeginInit();
            this.ContentContainer.Panel1.SuspendLayout();
            this.ContentContainer.SuspendLayout();
            this.MainStatus.SuspendLayout();
            this.SuspendLayout();

            // MainToolStrip
            // 
            this.MainToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.MainToolStrip.ImageScalingSize = new Size(24, 24);
            this.MainToolStrip.Items.AddRange(new ToolStripItem[] {
            this.ConnectButt,
            this.DisconnectButt,
            this.UlChangeButt,
            this.helpToolStripMenuItem,
            this.AlarmButton});
            this.MainToolStrip.Location = new System.Drawing.Point(0, 0);
            this.MainToolStrip.Name = "MainToolStrip";
            this.MainToolStrip.Padding = new Padding(0, 0, 2, 0);
            this.MainToolStrip.Size = new System.Drawing.Size(784, 31);
            this.MainToolStrip.TabIndex = 0;
            this.MainToolStrip.Text = "toolStrip1";
            // 
            // ConnectButt
            // 
            this.ConnectButt.Image = ((System.Drawing.Image)(Properties.Resources.Play));
            this.ConnectButt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ConnectButt.Name = "ConnectButt";
            this.ConnectButt.Size = new System.Drawing.Size(80, 28);
            this.ConnectButt.Text = "&Connect";
            this.ConnectButt.ToolTipText = "Connect to target";
            this.ConnectButt.Click += new System.EventHandler(this.ConnectButt_Click);
            // 
            // DisconnectButt
            // 
            this.DisconnectButt.Image = ((System.Drawing.Image)(Properties.Resources.Stop));
            this.DisconnectButt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.DisconnectButt.Name = "DisconnectButt";
            this.DisconnectButt.Size = new System.Drawing.Size(94, 28);
            this.DisconnectButt.Text = "&Disconnect";
            this.DisconnectButt.Click += new System.EventHandler(this.DisconnectButt_Click);
            this.DisconnectButt.Visible = false;
            // 
            // UlChangeButt
            // 
            this.UlChangeButt.Image = ((System.Drawing.Image)(Properties.Resources.User));
            this.UlChangeButt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.UlChangeButt.Name = "UlChangeButt";
            this.UlChangeButt.Size = new System.Drawing.Size(70, 28);
            this.UlChangeButt.Text = "&User";
            this.UlChangeButt.ButtonClick += new System.EventHandler(this.UlChangeButt_ButtonClick);
            this.UlChangeButt.DropDownOpened += new EventHandler(this.UlChangeButt_DropDownOpened);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Alignment = ToolStripItemAlignment.Right;
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.ConsoleTs,
            this.HelpAuxSep,
            this.AboutTs});
            this.helpToolStripMenuItem.Image = ((System.Drawing.Image)(Properties.Resources.Settings));
            this.helpToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(69, 28);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // ConsoleTs
            // 
            this.ConsoleTs.Image = ((System.Drawing.Image)(Properties.Resources.Console));
            this.ConsoleTs.Name = "ConsoleTs";
            this.ConsoleTs.Size = new System.Drawing.Size(168, 22);
            this.ConsoleTs.Text = "Console";
            this.ConsoleTs.ShortcutKeys = Keys.Control | Keys.D;
            this.ConsoleTs.Click += new System.EventHandler(this.ConsoleTs_Click);
            // 
            // HelpAuxSep
            // 
            this.HelpAuxSep.Name = "HelpAuxSep";
            this.HelpAuxSep.Size = new System.Drawing.Size(165, 6);
            // 
            // AboutTs
            // 
            this.AboutTs.Image = ((System.Drawing.Image)(Properties.Resources.Info));
            this.AboutTs.Name = "AboutTs";
            this.AboutTs.Size = new System.Drawing.Size(168, 22);
            this.AboutTs.Text = "About";
            this.AboutTs.Click += new System.EventHandler(this.AboutTs_Click);
            // 
            // AlarmButton
            // 
            this.AlarmButton.AccessibleRole = AccessibleRole.Clock;
            this.AlarmButton.DropDownItems.AddRange(new ToolStripItem[] {
            this.UserAlrButton,
            this.UserEvtButton,
            this.AlarmSeparator,
            this.ClrAlrButton});
            this.AlarmButton.Image = ((System.Drawing.Image)(Properties.Resources.GenList));
            this.AlarmButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AlarmButton.Name = "AlarmButton";
            this.AlarmButton.Size = new System.Drawing.Size(84, 28);
            this.AlarmButton.Text = "&Alarms";
            this.AlarmButton.ButtonClick += new System.EventHandler(this.AlarmButton_ButtonClick);
            // 
            // UserAlrButton
            // 
            this.UserAlrButton.Image = ((System.Drawing.Image)(Properties.Resources.FaultList));
            this.UserAlrButton.Name = "UserAlrButton";
            this.UserAlrButton.Size = new System.Drawing.Size(139, 22);
            this.UserAlrButton.Text = "USER &Alarm";
            this.UserAlrButton.Click += new System.EventHandler(this.UserAlrButton_Click);
            // 
            // UserEvtButton
            // 
            this.UserEvtButton.Image = ((System.Drawing.Image)(Properties.Resources.EventList));
            this.UserEvtButton.Name = "UserEvtButton";
            this.UserEvtButton.Size = new System.Drawing.Size(139, 22);
            this.UserEvtButton.Text = "USER &Event";
            this.UserEvtButton.Click += new System.EventHandler(this.UserEvtButton_Click);
            // 
            // AlarmSeparator
            // 
            this.AlarmSeparator.Name = "AlarmSeparator";
            this.AlarmSeparator.Size = new System.Drawing.Size(136, 6);
            // 
            // ClrAlrButton
            // 
            this.ClrAlrButton.Image = ((System.Drawing.Image)(Properties.Resources.Clear));
            this.ClrAlrButton.Name = "ClrAlrButton";
            this.ClrAlrButton.Size = new System.Drawing.Size(139, 22);
            this.ClrAlrButton.Text = "&Clear alarms";
            this.ClrAlrButton.Click += new System.EventHandler(this.ClrAlrButton_Click);
            // 
            // UpdateTimer
            //
            this.UpdateTimer.Interval = 250;
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // ContentTable
            // 
            this.ContentTable.ColumnCount = 3;
            this.ContentTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.ContentTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.ContentTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.ContentTable.Controls.Add(this.ContentContainer, 0, 0);
            this.ContentTable.Dock = DockStyle.Fill;
            this.ContentTable.Location = new System.Drawing.Point(0, 31);
            this.ContentTable.Margin = new System.Windows.Forms.Padding(0);
            this.ContentTable.Name = "ContentTable";
            this.ContentTable.RowCount = 1;
            this.ContentTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.ContentTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 510F));
            this.ContentTable.Size = new System.Drawing.Size(784, 510);
            this.ContentTable.TabIndex = 2;

            // 
            // ContentContainer
            // 
            this.ContentTable.SetColumnSpan(this.ContentContainer, 3);
            this.ContentContainer.Dock = DockStyle.Fill;
            this.ContentContainer.FixedPanel = FixedPanel.Panel1;
            this.ContentContainer.Location = new System.Drawing.Point(0, 0);
            this.ContentContainer.Margin = new System.Windows.Forms.Padding(0);
            this.ContentContainer.Name = "ContentContainer";
            this.ContentContainer.Panel1.Controls.Add(this.ObjectTV);
            this.ContentContainer.PatternBackgroundColor = System.Drawing.Color.White;
            this.ContentContainer.PatternColor = System.Drawing.Color.Silver;
            this.ContentContainer.PatternStyle = System.Drawing.Drawing2D.HatchStyle.Percent50;
            this.ContentContainer.Size = new System.Drawing.Size(800, 399);
            this.ContentContainer.SplitterDistance = 280;
            this.ContentContainer.SplitterWidth = 3;
            this.ContentContainer.TabIndex = 0;


            // 
            // ObjectTV
            // 
            this.ObjectTV.BackColor = SystemColors.Control;
            this.ObjectTV.BorderStyle = BorderStyle.None;
            this.ObjectTV.Dock = DockStyle.Fill;
            this.ObjectTV.HideSelection = false;
            this.ObjectTV.HotTracking = true;
            this.ObjectTV.Location = new Point(0, 0);
            this.ObjectTV.Margin = new Padding(4);
            this.ObjectTV.Name = "ObjectTV";
            this.ObjectTV.ShowNodeToolTips = true;
            this.ObjectTV.ShowRootLines = false;
            this.ObjectTV.Size = new System.Drawing.Size(280, 510);
            this.ObjectTV.TabIndex = 0;

            // 
            // MainStatus
            // 
            this.MainStatus.ImageScalingSize = new Size(20, 20);
            this.MainStatus.Items.AddRange(new ToolStripItem[] {
            this.LogLogo,
            this.StatusText});
            this.MainStatus.LayoutStyle = ToolStripLayoutStyle.Flow;
            this.MainStatus.Location = new Point(0, 541);
            this.MainStatus.Name = "MainStatus";
            this.MainStatus.Padding = new Padding(1, 0, 19, 0);
            this.MainStatus.Size = new Size(784, 20);
            this.MainStatus.TabIndex = 3;
            this.MainStatus.Text = "statusStrip1";
            // 
            // LogLogo
            // 
            this.LogLogo.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LogLogo.ForeColor = SystemColors.ActiveCaptionText;
            this.LogLogo.Name = "LogLogo";
            this.LogLogo.Size = new Size(97, 20);
            this.LogLogo.Text = "CSV Logging";
            this.LogLogo.Visible = false;
            // 
            // StatusText
            // 
            this.StatusText.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.StatusText.Name = "StatusText";
            this.StatusText.Overflow = ToolStripItemOverflow.Never;
            this.StatusText.Size = new Size(37, 15);
            this.StatusText.Text = @"          ";
            // 
            // MainForm2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.ContentTable);
            this.Controls.Add(this.MainToolStrip);
            this.Controls.Add(this.MainStatus);
            this.Name = "MainForm2";
            this.Text = "MainForm2";
            this.MainToolStrip.ResumeLayout(false);
            this.MainToolStrip.PerformLayout();
            this.ContentTable.ResumeLayout(false);
            this.ContentContainer.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ContentContainer)).EndInit();
            this.ContentContainer.ResumeLayout(false);
            this.MainStatus.ResumeLayout(false);
            this.MainStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
