/*
 * Shows the state of a fieldbus board on target 0 in a six-row grid, and runs state reads, service
 * commands and protocol updates over a shared HIL gate. Connection and visibility events start a
 * background state read. Reads and updates write the volatile Status and State fields and the
 * Progress object, and a 250 ms UI timer turns them into grid text, a progress bar, a logo and
 * toolbar visibility. An update opens a firmware stream on the UI thread; a background task then
 * writes it under Com3Obj's exclusive lock, reboots and reconnects the target, and closes the
 * stream. After an update ends, the timer hands the status back to a new state read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Norlania;
using Norlania.Com;
using Norlania.EpromParam;
using Norlania.Properties;

namespace HilViewer
{
  public class HilViewer2 : Viewer2
  {
    // shared gate to the target's HIL channel
    private static readonly IHilComGate Gate = new HilComGateCom3();
    /// <summary>
    /// Written by background tasks and read by the timer on the UI thread; volatile so each tick
    /// sees the latest value without locking.
    /// </summary>
    private volatile ViewerStatus Status;
    /// <summary>
    /// Last completed read result, replaced as a whole; readers copy it to a local once and use
    /// that snapshot for every field.
    /// </summary>
    private volatile HilEngine.HilState State;
    /// <summary>
    /// Passed to ReadState and HilUpdate and polled by RefreshGui for Percent and Desc; it is reset
    /// to 0 before each read and each update.
    /// </summary>
    private readonly HilProgressState Progress = new HilProgressState();
    /// <summary>
    /// 0 when idle and 1 while a state read runs; it is changed only through Interlocked, so at
    /// most one read task exists at a time.
    /// </summary>
    private int RefreshRunning;
    private volatile bool ViewerVisible;
    /// <summary>
    /// Set on connect and cleared when a read starts or the link drops, so a connect while hidden
    /// defers the read until the viewer is shown.
    /// </summary>
    private volatile bool StateReadPending;
    /// <summary>
    /// Index of the only target handled; used to index Net.Targets and passed to ReadState.
    /// </summary>
    private const int TargetN = 0;

    /// <summary>
    /// The two update button handlers fill these before StartUpdate; the viewer owns UpdateFwStream
    /// until CloseUpdateStream releases it.
    /// </summary>
    private string UpdateNxFileName;
    private Stream UpdateFwStream;
    private string UpdateProtocol;
    private Version UpdateVersion;

    private IContainer components;
    private ToolStrip ViewerTS;
    private ToolStripButton UpdateButton;
    private ToolStripButton UpdateButton2;
    private ToolStripSeparator ToolSep1;
    private ToolStripSeparator ToolSep2;
    private ToolStripDropDownButton CmdDropDown;
    private ToolStripMenuItem listFilesToolStripMenuItem;
    private ToolStripMenuItem deleteFilesToolStripMenuItem;
    private ToolStripMenuItem rebootInterfaceToolStripMenuItem;
    private ToolStripMenuItem bootStartToolStripMenuItem;
    private ToolStripMenuItem FwResetReqItem;
    private ToolStripMenuItem readSysInfoToolStripMenuItem;
    private ToolStripMenuItem readSysStatusToolStripMenuItem;
    private ToolStripMenuItem systemErrorLogReadToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem utilityToolStripMenuItem;
    private DataGridView ObjGrid;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private TableLayoutPanel tableLayoutPanel1;
    private Label HeaderLabel;
    private ProgressBar HilProgressBar;
    private PictureBox FbsLogo;
    private System.Windows.Forms.Timer GuiTimer;

    public HilViewer2(MainForm2 root) : base(root)
    {
      InitializeComponent();
      Dock = DockStyle.Fill;

      // Selection colours equal the normal colours, so the read-only grid never shows a
      // highlighted row.
      ObjGrid.DefaultCellStyle.SelectionBackColor = ObjGrid.DefaultCellStyle.BackColor;
      ObjGrid.DefaultCellStyle.SelectionForeColor = ObjGrid.DefaultCellStyle.ForeColor;
      ObjGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
      // Mono auto-sizes neither rows nor columns when a value changes: the rows start tall enough
      // for the 12 pt cells, and the field column is refitted to each new label.
      ControlUtils.FitRowsToText(ObjGrid);
      // Row height follows the bold 12 pt data font plus 5 px; for example, a font height of 19 px
      // gives 24 px rows.
      ObjGrid.RowTemplate.Height = dataGridViewTextBoxColumn2.InheritedStyle.Font.Height + 5;
      // The RowIndex guard skips header events, and only label changes in column 0 trigger a
      // refit; SetGuiLine writes only changed values, so refits stay rare.
      ObjGrid.CellValueChanged += (o, e) => { if (e.RowIndex >= 0 && e.ColumnIndex == 0) ObjGrid.AutoResizeColumn(0, DataGridViewAutoSizeColumnMode.AllCells); };

      HilProgressBar.Visible = false;

      ViewerNodeImage = Resources.hil;
      ViewerNodeName = "Fieldbus Protocol";

      // the update buttons are user-level gated and hidden by default;
      // RefreshGui re-evaluates them on each timer tick
      UpdateButton.Visible = false;
      UpdateButton2.Visible = false;

      HeaderLabel.Text = "Field-bus protocol utility";

      // prepare empty rows
      ObjGrid.Rows.Clear();
      // Exactly six rows, matching the line indices 0 to 5 that RefreshGui writes; SetGuiLine
      // ignores any higher index.
      for (int i = 0; i < 6; i++)
      {
        ObjGrid.Rows.Add(new[] { "", "" });
      }
      FbsLogo.Image = null;

      // Each tick runs RefreshGui on the UI thread, where the Status set by background tasks is
      // turned into grid text, so those tasks never write to the grid.
      GuiTimer.Tick += (sender, args) => RefreshGui();
      GuiTimer.Enabled = true;
    }

    public override ToolStrip ViewerToolBar => this.ViewerTS;

    public override void ComChanged(bool connected)
    {
      // Buttons are hidden at once; the next tick sets them again from the user level and Status.
      UpdateButton.Visible = false;
      UpdateButton2.Visible = false;
      if (!connected)
      {
        // A lost link cancels any deferred read; a read task that is already running still
        // finishes and sets its own status afterwards.
        StateReadPending = false;
        Status = ViewerStatus.OFFLINE;
        return;
      }

      // reload the HIL state on connect, but only while the viewer is visible
      StateReadPending = true;
      // A hidden viewer leaves StateReadPending set, so VisibilityChanged starts the read later.
      if (ViewerVisible)
      {
        StartStateRead();
      }
    }

    // a pending state read is started once the viewer becomes visible
    public override void VisibilityChanged(bool visible)
    {
      // Stored for ComChanged, which starts a read only while this is true.
      ViewerVisible = visible;
      if (visible && StateReadPending)
      {
        StartStateRead();
      }
    }

    private void StartStateRead()
    {
      // Checked before the flag is taken, so an offline call only marks the viewer OFFLINE and
      // leaves StateReadPending as it is.
      if (!Com3Obj.IsConnected())
      {
        Status = ViewerStatus.OFFLINE;
        return;
      }

      // Atomically claims RefreshRunning (0 to 1); a concurrent caller sees 1, logs, and returns
      // with StateReadPending untouched.
      if (Interlocked.CompareExchange(ref RefreshRunning, 1, 0) != 0)
      {
        LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, "HilViewer2: state read already running");
        return;
      }

      StateReadPending = false;
      // Status switches to REFRESH_PENDING before the task starts, so the next tick shows the
      // reading text and a 0% bar.
      Status = ViewerStatus.REFRESH_PENDING;
      Progress.Set(0, "");

      Task.Run(() =>
      {
        DateTime sw = DateTime.Now;
        try
        {
          HilEngine.HilState st = HilEngine.ReadState(
            Gate,
            Net,
            AppSet,
            TargetN,
            Progress);

          // A result with Success false still replaces State, but the status becomes
          // REFRESH_ERROR, and the screen for that status does not read State.
          State = st;
          Status = st.Success ? ViewerStatus.IDLE : ViewerStatus.REFRESH_ERROR;
        }
        catch (Exception e)
        {
          Status = ViewerStatus.REFRESH_ERROR;
          LOG.Error("HilViewer2: refresh failed", e);
          // The error box is marshalled to the UI thread and owned by Root.
          ControlUtils.InvokeIfReq(this, () => System.Windows.Forms.MessageBox.Show(
            Root,
            e.Message,
            "Refresh error",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error));
        }
        finally
        {
          // Released in finally, so a read that throws never blocks later reads.
          Interlocked.Exchange(ref RefreshRunning, 0);
        }
        // Elapsed time is logged after the flag is released, for both success and failure.
        LOG.Info(string.Format(
          "HilViewer2.StateRead: dt={0}ms",
          (int)(DateTime.Now - sw).TotalMilliseconds));
      });
    }

    private void RefreshGui()
    {
      // One snapshot of State for the whole tick, since a background read may replace it in the
      // meantime.
      HilEngine.HilState st = State;

      uint ul = Net.Targets[TargetN].StatusData.UserLevel;
      // The tools and the file update need the target's user level to reach AppSet.HilToolMinUl,
      // while the list update needs a nonzero HilConfigMode instead; all of them are shown only in
      // IDLE.
      bool toolAllowed = (ul >= AppSet.HilToolMinUl) && (Status == ViewerStatus.IDLE);
      bool updateAllowed = (ul >= AppSet.HilToolMinUl) && (Status == ViewerStatus.IDLE);
      bool updateAllowed2 = (AppSet.HilConfigMode != 0) && (Status == ViewerStatus.IDLE);

      UpdateButton.Visible = updateAllowed;
      UpdateButton2.Visible = updateAllowed2;
      ToolSep1.Visible = toolAllowed;
      ToolSep2.Visible = toolAllowed;
      CmdDropDown.Visible = toolAllowed;

      switch (Status)
      {
        case ViewerStatus.OFFLINE:
          SetGuiLine(0, "", "");
          SetGuiLine(1, "", "DEVICE IS DISCONNECTED");
          SetGuiLine(2, "", "Please connect a network device and configure it");
          SetGuiLine(3, "", "");
          SetGuiLine(4, "", "");
          SetGuiLine(5, "", "");
          SetGuiProps(false, 0, null);
          break;

        case ViewerStatus.REFRESH_PENDING:
          // Percent is read once, so the text and the bar show the same value.
          int perc = Progress.Percent;
          SetGuiLine(0, "", "Reading data from");
          SetGuiLine(1, "", "fieldbus board (" + perc + "%)");
          SetGuiLine(2, "", "");
          SetGuiLine(3, "", "");
          SetGuiLine(4, "", "");
          SetGuiLine(5, "", "");
          SetGuiProps(true, perc, null);
          break;

        case ViewerStatus.REFRESH_ERROR:
          SetGuiLine(0, "", "");
          SetGuiLine(1, "", "FIELDBUS BOARD IS NOT");
          SetGuiLine(2, "", "PRESENT OR ENABLED");
          SetGuiLine(3, "", "");
          SetGuiLine(4, "", "");
          SetGuiLine(5, "", "");
          SetGuiProps(false, 0, null);
          break;

        case ViewerStatus.IDLE:
          // IDLE without firmware info means the read succeeded but found no protocol.
          if (st != null && st.FwInfo != null)
          {
            Bitmap logo = GetLogo(st.ProtocolClass);
            SetGuiLine(0, "Fieldbus", st.FwInfo.Name);
            SetGuiLine(1, "Version", st.FwInfo.Ver.ToString());
            SetGuiLine(2, "Release", st.FwInfo.RelTime.ToLongDateString());
            // EoE addresses take priority; socket addresses are shown only when EoE is not valid.
            if (st.EoeValid)
            {
              SetGuiLine(3, "Ip", st.EoeAddr.ToString());
              SetGuiLine(4, "Mask", st.EoeSubnet.ToString());
              SetGuiLine(5, "Gateway", st.EoeGw.ToString());
            }
            else if (st.SockValid)
            {
              SetGuiLine(3, "Ip", st.SockAddr.ToString());
              SetGuiLine(4, "Mask", st.SockSubnet.ToString());
              SetGuiLine(5, "Gateway", st.SockGw.ToString());
            }
            else
            {
              SetGuiLine(3, "", "");
              SetGuiLine(4, "", "");
              SetGuiLine(5, "", "");
            }
            SetGuiProps(false, 0, logo);
          }
          else
          {
            SetGuiLine(0, "Fieldbus", "n/a");
            SetGuiLine(1, "Version", "n/a");
            SetGuiLine(2, "Release", "n/a");
            SetGuiLine(3, "", "");
            SetGuiLine(4, "", "No protocol detected");
            SetGuiLine(5, "", "Please load a protocol");
            SetGuiProps(false, 0, null);
          }
          break;

        case ViewerStatus.UPDATE_INPROGRESS:
          SetGuiLine(0, "UPDATE", "");
          SetGuiUpdateFrom(st);
          SetGuiLine(2, "To:", UpdateProtocol + " v" + UpdateVersion);
          SetGuiLine(3, "", "");
          // The percentage is appended only once it is above zero; a null Desc shows as empty
          // text.
          if (Progress.Percent > 0)
            SetGuiLine(4, "", Progress.Desc + "  " + Progress.Percent + "%");
          else
            SetGuiLine(4, "", Progress.Desc ?? "");
          SetGuiLine(5, "", "");
          SetGuiProps(true, Progress.Percent, null);
          break;

        case ViewerStatus.UPDATE_DONE:
          SetGuiLine(0, "UPDATE", "");
          SetGuiUpdateFrom(st);
          SetGuiLine(2, "To:", UpdateProtocol + " v" + UpdateVersion);
          SetGuiLine(3, "", "");
          SetGuiLine(4, "", "Successfully done");
          SetGuiLine(5, "", "");
          SetGuiProps(false, 0, null);
          // give the target a moment to start the new protocol, then fold
          // into the normal refresh cycle so the fieldbus info repopulates
          Status = ViewerStatus.REFRESH_PENDING;
          Progress.Set(0, "");
          // The timer keeps ticking during the delay, and the lines written above stay only until
          // the next tick draws the pending screen. StartStateRead then runs on a thread-pool
          // thread and sets OFFLINE if the target is not connected by then.
          Task.Delay(500).ContinueWith(_ => StartStateRead());
          break;

        case ViewerStatus.UPDATE_ERROR:
          SetGuiLine(0, "UPDATE", "");
          SetGuiUpdateFrom(st);
          SetGuiLine(2, "To:", UpdateProtocol + " v" + UpdateVersion);
          SetGuiLine(3, "", "");
          SetGuiLine(4, "", "PROCEDURE FAILED");
          SetGuiLine(5, "", "");
          SetGuiProps(false, 0, null);
          // Same hand-off as UPDATE_DONE, so a failed update also ends in a fresh state read.
          Status = ViewerStatus.REFRESH_PENDING;
          Progress.Set(0, "");
          Task.Delay(500).ContinueWith(_ => StartStateRead());
          break;
      }
    }

    private void SetGuiUpdateFrom(HilEngine.HilState st)
    {
      // Without a read result, the source protocol is shown as n/a.
      if (st != null && st.FwInfo != null)
        SetGuiLine(1, "From:", st.FwInfo.Name + " v" + st.FwInfo.Ver);
      else
        SetGuiLine(1, "From:", "n/a");
    }

    private Bitmap GetLogo(ushort usProtocolClass)
    {
      // The raw class value is cast to the enum; any class not listed gets a null logo, which
      // SetGuiProps hides.
      switch ((HilEngine.HilProtocolClass)usProtocolClass)
      {
        case HilEngine.HilProtocolClass.HIL_PC_CANOPEN:
          return Resources.fbs_canopen;

        case HilEngine.HilProtocolClass.HIL_PC_ETHERCAT:
          return Resources.fbs_ethercat;

        case HilEngine.HilProtocolClass.HIL_PC_ETHERNET_IP:
          return Resources.fbs_ethernet_ip;

        case HilEngine.HilProtocolClass.HIL_PC_PROFIBUS:
          return Resources.fbs_profibus;

        case HilEngine.HilProtocolClass.HIL_PC_PROFINET_IRT:
          return Resources.fbs_profinet;

        case HilEngine.HilProtocolClass.HIL_PC_EPOWERLINK:
          return Resources.fbs_powerlink;

        default:
          return null;
      }
    }

    private void SetGuiLine(int line, string cell1, string cell2)
    {
      // Rows past the six created ones are ignored without error.
      if (line >= ObjGrid.Rows.Count)
      {
        return;
      }

      // Writes only on change, which avoids redraws and CellValueChanged refits every 250 ms;
      // string.Compare treats a null cell value as different from any non-null text, including an
      // empty string.
      if (string.Compare((string)ObjGrid.Rows[line].Cells[0].Value, cell1) != 0)
      {
        ObjGrid.Rows[line].Cells[0].Value = cell1;
      }
      if (string.Compare((string)ObjGrid.Rows[line].Cells[1].Value, cell2) != 0)
      {
        ObjGrid.Rows[line].Cells[1].Value = cell2;
      }
    }

    private void SetGuiProps(bool show_progress, int perc, Bitmap logo)
    {
      // ProgressBar rejects values outside its range, 0 to 100 by default here, so perc must stay
      // in that range.
      HilProgressBar.Value = perc;
      HilProgressBar.Visible = show_progress;
      FbsLogo.Image = logo;
      FbsLogo.Visible = logo != null;
      if (logo != null)
      {
        // The logo is shown at half its pixel size, with Zoom fitting the image into the box; for
        // example, 366x180 becomes 183x90.
        FbsLogo.Width = logo.Width / 2;
        FbsLogo.Height = logo.Height / 2;
      }
    }

    // ------------------------------------------------------------------ #
    // Service commands (the CmdDropDown menu) and the protocol-update entry
    // points
    // ------------------------------------------------------------------ #

    // One-shot service command run off the UI thread, guarded by
    // Com3Obj.TryBeginExclusive() so it cannot overlap another exclusive
    // operation on the shared target.
    private void RunServiceCmd(string name, Func<IHilComGate, HilEngine.HilCmdResult> cmd)
    {
      // An offline command is only logged; no dialog is shown.
      if (!Com3Obj.IsConnected())
      {
        LOG.Warning(name + ": target is disconnected");
        return;
      }

      // The lock is taken on the UI thread and released only in the task's finally, so it spans
      // the whole command.
      if (!Com3Obj.TryBeginExclusive())
      {
        MessageBox.Show(
          "Another operation is already in progress, please wait.",
          "Operation in progress",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
        return;
      }

      Task.Run(() =>
      {
        try
        {
          cmd(Gate);
        }
        catch (Exception e)
        {
          // Exceptions are logged with the command name; nothing is shown to the user.
          LOG.Error(name + " failed", e);
        }
        finally
        {
          Com3Obj.EndExclusive();
        }
      });
    }

    private void listFilesToolStripMenuItem_Click(object sender, EventArgs e)
    {
      HilEngine.HilState st = State;
      // The flag comes from the last read and is false when no read has finished yet.
      bool netx90 = (st != null) && st.Netx90;
      // The flag is captured in the lambda at click time, before the task runs.
      RunServiceCmd("DirList", (g) => HilEngine.RunListFiles(g, netx90));
    }

    private void deleteFilesToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunServiceCmd("DeleteFiles", HilEngine.RunDeleteFiles);
    }

    private void rebootInterfaceToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunServiceCmd("Reboot", HilEngine.RunReboot);
    }

    private void bootStartToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunServiceCmd("BootStart", HilEngine.RunBootStart);
    }

    private void FwResetReqItem_Click(object sender, EventArgs e)
    {
      // HIL_FIRMWARE_RESET_REQ (UPDATESTART)
      RunServiceCmd("FwResetReq", HilEngine.RunFwReset);
    }

    private void readSysInfoToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunServiceCmd("ReadSysInfo", HilEngine.RunReadSysInfo);
    }

    private void readSysStatusToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunServiceCmd("ReadSysStatus", HilEngine.RunReadSysStatus);
    }

    private void systemErrorLogReadToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunServiceCmd("SystemErrorLogRead", HilEngine.RunSysErrLogRead);
    }

    private void utilityToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // show the utility dialog modeless
      UtilDialog dlg = new UtilDialog(Gate);
      // Modeless and outside TryBeginExclusive; the dialog gets the same static Gate that reads
      // and updates use.
      dlg.Show();
    }

    private void UpdateButton_Click(object sender, EventArgs e)
    {
      // update from a file chosen by the user
      if (!CanStartUpdate())
      {
        return;
      }

      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Title = "Open Protocol File";
      dlg.Filter = "Protocol (*.nxf)|*.nxf";
      dlg.InitialDirectory = Environment.CurrentDirectory;
      if (dlg.ShowDialog() != DialogResult.OK)
      {
        return;
      }

      LOG.Info("Opening protocol file '" + dlg.FileName + "'");
      if (MessageBox.Show(
        "Fieldbus protocol is about to be replaced by '" + dlg.SafeFileName + "'\r\nDo you want to proceed?",
        "Overwrite confirm",
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question) != DialogResult.Yes)
      {
        LOG.Info("Fieldbus update aborted by user");
        return;
      }

      // For a file update, UpdateProtocol holds the full path and UpdateVersion is null, so the
      // To: line shows the path followed by v and an empty version.
      UpdateProtocol = dlg.FileName;
      UpdateVersion = null;
      UpdateNxFileName = Path.GetFileName(dlg.FileName);
      try
      {
        LOG.Info("Opening fieldbus '" + UpdateProtocol + "'");
        // The stream opened here is handed to StartUpdate, which closes it on every path.
        UpdateFwStream = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read);
      }
      catch
      {
        MessageBox.Show(
          "Unable to open update file, please check path",
          "Cannot open file",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
        // A failed open returns the viewer to IDLE, even when it started from UPDATE_DONE or
        // UPDATE_ERROR.
        Status = ViewerStatus.IDLE;
        return;
      }

      StartUpdate();
    }

    private void UpdateButton2_Click(object sender, EventArgs e)
    {
      // select a protocol from the list (the fieldbus chooser dialog)
      if (!CanStartUpdate())
      {
        return;
      }

      HilEngine.HilState st = State;
      uint ul = Net.Targets[TargetN].StatusData.UserLevel;
      FbsChooser dlg = new FbsChooser(
        AppSet,
        st,
        HilEngine.CanChangeStack(AppSet, st, ul));
      if (dlg.ShowDialog() != DialogResult.OK)
      {
        return;
      }

      HilFieldbusInfo sel = dlg.GetSelectedFbsInfo();
      // A dialog confirmed without a selection is treated as a cancel.
      if (sel == null)
      {
        return;
      }

      if (MessageBox.Show(
        "The protocol " + sel.Type + " will be loaded.\r\nDo you want to proceed?",
        "Load confirm",
        MessageBoxButtons.OKCancel,
        MessageBoxIcon.Question) != DialogResult.OK)
      {
        return;
      }

      UpdateProtocol = HilEngine.HilFieldbusTypeToString(sel.Type);
      UpdateVersion = sel.Version;
      UpdateNxFileName = sel.NxFileName;
      try
      {
        LOG.Info("Opening fieldbus '" + UpdateProtocol + "' file: " + sel.UpdateFile + " (NX:" + UpdateNxFileName + ")");
        // Encrypted entries use the stream returned by CrUD.Decrypt; plain entries are read
        // straight from disk.
        if (sel.Crypted)
        {
          UpdateFwStream = CrUD.Decrypt(sel.UpdateFile);
        }
        else
        {
          UpdateFwStream = new FileStream(sel.UpdateFile, FileMode.Open, FileAccess.Read);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(
          "Unable to open update file, please check path\r\n" + ex.Message,
          "Cannot open file",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
        Status = ViewerStatus.IDLE;
        return;
      }

      StartUpdate();
    }

    private bool CanStartUpdate()
    {
      // An update may start from IDLE or from a finished update; OFFLINE, REFRESH_PENDING,
      // REFRESH_ERROR and UPDATE_INPROGRESS return false without a message.
      bool bOperationAllowed = ((Status == ViewerStatus.IDLE)
        || (Status == ViewerStatus.UPDATE_ERROR)
        || (Status == ViewerStatus.UPDATE_DONE));
      if (!bOperationAllowed)
      {
        return false;
      }
      if (!Com3Obj.IsConnected())
      {
        MessageBox.Show(
          "Target is disconnected",
          "Cannot update",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
        return false;
      }
      return true;
    }

    private void StartUpdate()
    {
      HilEngine.HilState st = State;
      bool netx90 = (st != null) && st.Netx90;

      // If the lock is busy, the caller's stream is closed here, since no task will take ownership
      // of it.
      if (!Com3Obj.TryBeginExclusive())
      {
        MessageBox.Show(
          "Another operation is already in progress, please wait.",
          "Operation in progress",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
        CloseUpdateStream();
        return;
      }

      // set state=inprogress
      Status = ViewerStatus.UPDATE_INPROGRESS;
      // Status is set before the lines are cleared on the UI thread, so the next tick draws the
      // update screen rather than the old fields.
      for (int i = 0; i < 6; i++) { SetGuiLine(i, "", ""); }
      Progress.Set(0, "");
      Task.Run(() =>
      {
        string txt = "";
        string capt = "Update error";
        MessageBoxIcon icn = MessageBoxIcon.Error;
        // Root is disabled for the whole update and enabled again in the final UI callback, on
        // success or failure.
        ControlUtils.InvokeIfReq(this, () => { Root.SetEnable(false); });
        try
        {
          HilEngine.HilUpdateResult up = HilEngine.HilUpdate(
            Gate,
            AppSet,
            UpdateProtocol,
            UpdateNxFileName,
            UpdateFwStream,
            netx90,
            Progress);

          // Closed as soon as the write returns; the call in finally then does nothing, because
          // the field is already null.
          CloseUpdateStream();

          if (up.Success)
          {
            // restart the target after the update, then reconnect
            switch (RebootAndReconnect())
            {
              case RestartResult.Ok:
                break;
              case RestartResult.RebootFailed:
                up.Success = false;
                up.Msg = "Unable to restart the target after the update";
                break;
              default:
                LOG.Warning("HilViewer2: update done but communication not restored");
                break;
            }
          }
          if (up.Success)
          {
            Status = ViewerStatus.UPDATE_DONE;
            capt = "Update done";
            icn = MessageBoxIcon.Information;
            txt = up.Msg;
          }
          else
          {
            Status = ViewerStatus.UPDATE_ERROR;
            txt = up.Msg;
          }
        }
        catch (Exception e)
        {
          // Exceptions from the update or the reboot end in UPDATE_ERROR, with the exception text
          // in the final box.
          Status = ViewerStatus.UPDATE_ERROR;
          txt = e.Message;
          LOG.Error("HilViewer2: update failed", e);
        }
        finally
        {
          CloseUpdateStream();
          // The exclusive lock covers the write, the reboot and the reconnect, and is released
          // before the result box is shown.
          Com3Obj.EndExclusive();
        }

        ControlUtils.InvokeIfReq(this, () =>
        {
          Root.SetEnable(true);
          System.Windows.Forms.MessageBox.Show(Root, txt, capt, MessageBoxButtons.OK, icn);
        });
      });
    }

    private void CloseUpdateStream()
    {
      // The field is set to null first, so repeated calls close the stream at most once.
      Stream fs = UpdateFwStream;
      UpdateFwStream = null;
      if (fs != null)
      {
        try
        {
          fs.Close();
        }
        catch (Exception e)
        {
          LOG.Warning("HilViewer2: cannot close update stream", e);
        }
      }
    }

    // Reboot the target, then wait for it to come back and reconnect.
    private RestartResult RebootAndReconnect()
    {
      // The second lambda logs a reboot requested while offline and returns ERROR_CHANNEL, which
      // counts as a failed reboot below.
      var rep = Gate.ExecTarget<ReplyResult>(
        (com) => Net.Reboot(com, false, false, -1, true, 0),
        () =>
        {
          LOG.Error(Net.Name + " - reboot requested while offline");
          return ReplyResult.ERROR_CHANNEL;
        });

      // Any nonzero reply is treated as a failed reboot.
      if (rep != 0)
      {
        return RestartResult.RebootFailed;
      }

      // stop the main handler and wait for the target to come up
      Root.Disconnect();
      // The main connection is dropped before waiting; a false return from ConnectRetry, which
      // gets AppSet.WorkingReinitNTry attempts, means the target was rebooted but not reconnected.
      Net.WaitForRestart(null);

      if (!Root.ConnectRetry(AppSet.WorkingReinitNTry, 1000))
      {
        return RestartResult.ReconnectFailed;
      }

      return RestartResult.Ok;
    }

    /// <summary>
    /// Outcome of RebootAndReconnect; StartUpdate treats only RebootFailed as an update error.
    /// </summary>
    private enum RestartResult
    {
      Ok,
      RebootFailed,
      ReconnectFailed,
    }
    /// <summary>
    /// UPDATE_DONE and UPDATE_ERROR last only until the next tick, when RefreshGui moves to
    /// REFRESH_PENDING and schedules a new read.
    /// </summary>
    private enum ViewerStatus
    {
      OFFLINE,
      REFRESH_PENDING,
      REFRESH_ERROR,
      IDLE,
      UPDATE_INPROGRESS,
      UPDATE_DONE,
      UPDATE_ERROR
    }

    // IDisposable //////////////////////////////////////////////////
    protected override void Dispose(bool disposing)
    {
      // components holds GuiTimer, which InitializeComponent creates with it, so disposing
      // components also disposes the timer.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    // Designer //////////////////////////////////////////////////////
    private void InitializeComponent()
    {
      components = new Container();
      DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
      DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
      DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
      ViewerTS = new ToolStrip();
      ToolSep1 = new ToolStripSeparator();
      UpdateButton = new ToolStripButton();
      UpdateButton2 = new ToolStripButton();
      ToolSep2 = new ToolStripSeparator();
      CmdDropDown = new ToolStripDropDownButton();
      listFilesToolStripMenuItem = new ToolStripMenuItem();
      deleteFilesToolStripMenuItem = new ToolStripMenuItem();
      rebootInterfaceToolStripMenuItem = new ToolStripMenuItem();
      bootStartToolStripMenuItem = new ToolStripMenuItem();
      FwResetReqItem = new ToolStripMenuItem();
      readSysInfoToolStripMenuItem = new ToolStripMenuItem();
      readSysStatusToolStripMenuItem = new ToolStripMenuItem();
      systemErrorLogReadToolStripMenuItem = new ToolStripMenuItem();
      toolStripSeparator1 = new ToolStripSeparator();
      utilityToolStripMenuItem = new ToolStripMenuItem();
      ObjGrid = new DataGridView();
      dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
      dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
      tableLayoutPanel1 = new TableLayoutPanel();
      HeaderLabel = new Label();
      HilProgressBar = new ProgressBar();
      FbsLogo = new PictureBox();
      GuiTimer = new System.Windows.Forms.Timer(components);
      ViewerTS.SuspendLayout();
      ((ISupportInitialize)ObjGrid).BeginInit();
      tableLayoutPanel1.SuspendLayout();
      ((ISupportInitialize)FbsLogo).BeginInit();
      SuspendLayout();

      // ViewerTS
      ViewerTS.ImageScalingSize = new Size(20, 20);
      ViewerTS.Items.AddRange(new ToolStripItem[] { ToolSep1, UpdateButton, UpdateButton2, ToolSep2, CmdDropDown });
      ViewerTS.LayoutStyle = ToolStripLayoutStyle.Flow;
      ViewerTS.Location = new Point(0, 0);
      ViewerTS.Name = "ViewerTS";
      ViewerTS.Padding = new Padding(5);
      ViewerTS.Size = new Size(656, 37);
      ViewerTS.TabIndex = 2;
      ViewerTS.Text = "toolStrip1";

      // ToolSep1
      ToolSep1.Name = "ToolSep1";
      ToolSep1.Size = new Size(6, 23);

      // UpdateButton
      UpdateButton.Image = Resources.Write;
      UpdateButton.ImageTransparentColor = Color.Magenta;
      UpdateButton.Name = "UpdateButton";
      UpdateButton.Size = new Size(126, 24);
      UpdateButton.Text = "Update from file ...";
      UpdateButton.Click += UpdateButton_Click;

      // UpdateButton2
      UpdateButton2.Image = Resources.Write;
      UpdateButton2.ImageTransparentColor = Color.Magenta;
      UpdateButton2.Name = "UpdateButton2";
      UpdateButton2.Size = new Size(126, 24);
      UpdateButton2.Text = "Update fieldbus ...";
      UpdateButton2.Click += UpdateButton2_Click;

      // ToolSep2
      ToolSep2.Name = "ToolSep2";
      ToolSep2.Size = new Size(6, 23);

      // CmdDropDown
      CmdDropDown.DisplayStyle = ToolStripItemDisplayStyle.Image;
      CmdDropDown.DropDownItems.AddRange(new ToolStripItem[] {
        listFilesToolStripMenuItem,
        deleteFilesToolStripMenuItem,
        rebootInterfaceToolStripMenuItem,
        bootStartToolStripMenuItem,
        FwResetReqItem,
        readSysInfoToolStripMenuItem,
        readSysStatusToolStripMenuItem,
        systemErrorLogReadToolStripMenuItem,
        toolStripSeparator1,
        utilityToolStripMenuItem });
      CmdDropDown.Image = Resources.List;
      CmdDropDown.ImageTransparentColor = Color.Magenta;
      CmdDropDown.Name = "CmdDropDown";
      CmdDropDown.Size = new Size(33, 24);
      CmdDropDown.Text = "toolStripDropDownButton1";

      // listFilesToolStripMenuItem
      listFilesToolStripMenuItem.Name = "listFilesToolStripMenuItem";
      listFilesToolStripMenuItem.Size = new Size(381, 22);
      listFilesToolStripMenuItem.Text = "&List files (HIL_DIR_LIST_REQ)";
      listFilesToolStripMenuItem.Click += listFilesToolStripMenuItem_Click;

      // deleteFilesToolStripMenuItem
      deleteFilesToolStripMenuItem.Name = "deleteFilesToolStripMenuItem";
      deleteFilesToolStripMenuItem.Size = new Size(381, 22);
      deleteFilesToolStripMenuItem.Text = "&Delete files (HIL_FILE_DELETE_REQ)";
      deleteFilesToolStripMenuItem.Click += deleteFilesToolStripMenuItem_Click;

      // rebootInterfaceToolStripMenuItem
      rebootInterfaceToolStripMenuItem.Name = "rebootInterfaceToolStripMenuItem";
      rebootInterfaceToolStripMenuItem.Size = new Size(381, 22);
      rebootInterfaceToolStripMenuItem.Text = "&Reboot interface (xSysdeviceResetEx(SYSTEMSTART))";
      rebootInterfaceToolStripMenuItem.Click += rebootInterfaceToolStripMenuItem_Click;

      // bootStartToolStripMenuItem
      bootStartToolStripMenuItem.Name = "bootStartToolStripMenuItem";
      bootStartToolStripMenuItem.Size = new Size(381, 22);
      bootStartToolStripMenuItem.Text = "&Boot Start (xSysdeviceResetEx(BOOTSTART))";
      bootStartToolStripMenuItem.Click += bootStartToolStripMenuItem_Click;

      // FwResetReqItem
      FwResetReqItem.Name = "FwResetReqItem";
      FwResetReqItem.Size = new Size(381, 22);
      FwResetReqItem.Text = "FwResetReq (HIL_FIRMWARE_RESET_REQ - UPDATESTART)";
      FwResetReqItem.Click += FwResetReqItem_Click;

      // readSysInfoToolStripMenuItem
      readSysInfoToolStripMenuItem.Name = "readSysInfoToolStripMenuItem";
      readSysInfoToolStripMenuItem.Size = new Size(381, 22);
      readSysInfoToolStripMenuItem.Text = "ReadSysInfo";
      readSysInfoToolStripMenuItem.Click += readSysInfoToolStripMenuItem_Click;

      // readSysStatusToolStripMenuItem
      readSysStatusToolStripMenuItem.Name = "readSysStatusToolStripMenuItem";
      readSysStatusToolStripMenuItem.Size = new Size(381, 22);
      readSysStatusToolStripMenuItem.Text = "ReadSysStatus";
      readSysStatusToolStripMenuItem.Click += readSysStatusToolStripMenuItem_Click;

      // systemErrorLogReadToolStripMenuItem
      systemErrorLogReadToolStripMenuItem.Name = "systemErrorLogReadToolStripMenuItem";
      systemErrorLogReadToolStripMenuItem.Size = new Size(381, 22);
      systemErrorLogReadToolStripMenuItem.Text = "SystemErrorLogRead";
      systemErrorLogReadToolStripMenuItem.Click += systemErrorLogReadToolStripMenuItem_Click;

      // toolStripSeparator1
      toolStripSeparator1.Name = "toolStripSeparator1";
      toolStripSeparator1.Size = new Size(378, 6);

      // utilityToolStripMenuItem
      utilityToolStripMenuItem.Name = "utilityToolStripMenuItem";
      utilityToolStripMenuItem.Size = new Size(381, 22);
      utilityToolStripMenuItem.Text = "Utility";
      utilityToolStripMenuItem.Click += utilityToolStripMenuItem_Click;

      // ObjGrid
      ObjGrid.AllowUserToAddRows = false;
      ObjGrid.AllowUserToDeleteRows = false;
      ObjGrid.AllowUserToResizeColumns = false;
      ObjGrid.AllowUserToResizeRows = false;
      ObjGrid.BackgroundColor = SystemColors.Control;
      ObjGrid.BorderStyle = BorderStyle.None;
      ObjGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      ObjGrid.ColumnHeadersVisible = false;
      ObjGrid.Columns.AddRange(new DataGridViewColumn[] { dataGridViewTextBoxColumn1, dataGridViewTextBoxColumn2 });
      tableLayoutPanel1.SetColumnSpan(ObjGrid, 2);
      dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = SystemColors.Control;
      dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
      dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
      dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
      ObjGrid.DefaultCellStyle = dataGridViewCellStyle1;
      ObjGrid.Dock = DockStyle.Fill;
      ObjGrid.EditMode = DataGridViewEditMode.EditProgrammatically;
      ObjGrid.GridColor = SystemColors.Control;
      ObjGrid.Location = new Point(20, 199);
      ObjGrid.Margin = new Padding(10);
      ObjGrid.MultiSelect = false;
      ObjGrid.Name = "ObjGrid";
      ObjGrid.ReadOnly = true;
      ObjGrid.RowHeadersVisible = false;
      ObjGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      ObjGrid.ShowCellErrors = false;
      ObjGrid.ShowCellToolTips = false;
      ObjGrid.ShowEditingIcon = false;
      ObjGrid.ShowRowErrors = false;
      ObjGrid.Size = new Size(616, 178);
      ObjGrid.TabIndex = 3;

      // dataGridViewTextBoxColumn1
      dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
      dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
      dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle2;
      dataGridViewTextBoxColumn1.HeaderText = "Field";
      dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
      dataGridViewTextBoxColumn1.ReadOnly = true;
      dataGridViewTextBoxColumn1.SortMode = DataGridViewColumnSortMode.NotSortable;
      dataGridViewTextBoxColumn1.Width = 5;

      // dataGridViewTextBoxColumn2
      dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle3.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
      dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle3;
      dataGridViewTextBoxColumn2.HeaderText = "Data";
      dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
      dataGridViewTextBoxColumn2.ReadOnly = true;
      dataGridViewTextBoxColumn2.SortMode = DataGridViewColumnSortMode.NotSortable;

      // tableLayoutPanel1
      tableLayoutPanel1.ColumnCount = 2;
      tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
      tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      tableLayoutPanel1.Controls.Add(ObjGrid, 0, 5);
      tableLayoutPanel1.Controls.Add(HeaderLabel, 0, 0);
      tableLayoutPanel1.Controls.Add(HilProgressBar, 0, 2);
      tableLayoutPanel1.Controls.Add(FbsLogo, 0, 4);
      tableLayoutPanel1.Dock = DockStyle.Fill;
      tableLayoutPanel1.Location = new Point(0, 37);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      tableLayoutPanel1.Padding = new Padding(10);
      tableLayoutPanel1.RowCount = 7;
      tableLayoutPanel1.RowStyles.Add(new RowStyle());
      tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      tableLayoutPanel1.RowStyles.Add(new RowStyle());
      tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      tableLayoutPanel1.RowStyles.Add(new RowStyle());
      tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      tableLayoutPanel1.RowStyles.Add(new RowStyle());
      tableLayoutPanel1.Size = new Size(656, 397);
      tableLayoutPanel1.TabIndex = 4;

      // HeaderLabel
      HeaderLabel.AutoSize = true;
      tableLayoutPanel1.SetColumnSpan(HeaderLabel, 2);
      HeaderLabel.Dock = DockStyle.Fill;
      HeaderLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
      HeaderLabel.Location = new Point(14, 10);
      HeaderLabel.Margin = new Padding(4, 0, 4, 0);
      HeaderLabel.Name = "HeaderLabel";
      HeaderLabel.Size = new Size(628, 20);
      HeaderLabel.TabIndex = 5;
      HeaderLabel.Text = "...";

      // HilProgressBar
      tableLayoutPanel1.SetColumnSpan(HilProgressBar, 2);
      HilProgressBar.Dock = DockStyle.Fill;
      HilProgressBar.Location = new Point(13, 53);
      HilProgressBar.Name = "HilProgressBar";
      HilProgressBar.Size = new Size(630, 23);
      HilProgressBar.TabIndex = 7;

      // FbsLogo
      tableLayoutPanel1.SetColumnSpan(FbsLogo, 2);
      FbsLogo.Location = new Point(10, 99);
      FbsLogo.Margin = new Padding(0);
      FbsLogo.Name = "FbsLogo";
      FbsLogo.Size = new Size(183, 90);
      FbsLogo.SizeMode = PictureBoxSizeMode.Zoom;
      FbsLogo.TabIndex = 8;
      FbsLogo.TabStop = false;

      // GuiTimer
      GuiTimer.Interval = 250;

      // HilViewer2
      Controls.Add(tableLayoutPanel1);
      Controls.Add(ViewerTS);
      Name = "HilViewer2";
      Size = new Size(656, 434);
      ViewerTS.ResumeLayout(false);
      ViewerTS.PerformLayout();
      ((ISupportInitialize)ObjGrid).EndInit();
      tableLayoutPanel1.ResumeLayout(false);
      tableLayoutPanel1.PerformLayout();
      ((ISupportInitialize)FbsLogo).EndInit();
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
