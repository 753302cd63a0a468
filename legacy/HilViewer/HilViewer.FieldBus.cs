/*
 * Runs the fieldbus viewer as a small state machine shared between the UI thread and background
 * tasks. ResumeCom starts a background read of the board state, and the read task publishes its
 * result through State and Status. Button and menu handlers only set request flags or prepare an
 * update stream. UpdateViewer, called with the current connection, consumes those flags and starts
 * the update task. GuiTimer renders whatever Status and Progress hold on each tick.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace HilViewer
{
    public partial class HilViewer : Norlania.Viewer
    {
        /// <summary>
        /// OFFLINE and REFRESH_PENDING are set by ResumeCom, IDLE and REFRESH_ERROR by the read
        /// task, UPDATE_PENDING by the click handlers, UPDATE_INPROGRESS by UpdateViewer, and
        /// UPDATE_DONE and UPDATE_ERROR by the update task.
        /// </summary>
        enum ViewerStatus { OFFLINE, REFRESH_PENDING, REFRESH_ERROR, IDLE, UPDATE_PENDING, UPDATE_INPROGRESS, UPDATE_DONE, UPDATE_ERROR };
        ViewerStatus Status;
        /// <summary>
        /// Passed to the HilEngine read and update calls so they can report their progress;
        /// RefreshGui reads Percent and Desc on every tick.
        /// </summary>
        readonly Norlania.Com.HilProgressState Progress = new Norlania.Com.HilProgressState();

        /// <summary>
        /// False until a state has been read, because the pattern match fails when State is null.
        /// </summary>
        bool Netx90 => State is HilEngine.HilState st && st.Netx90;

        //----------------------------------------------------------------------
        public HilViewer(MainForm root, int target_n) : base(root, target_n)
        {
            InitializeComponent();
            this.Dock = DockStyle.Fill; //altrimenti la griglia comincia a sx e continua fuori dal viewer

            // Selection colours are set equal to the normal colours, so the selected row looks
            // like every other row.
            ObjGrid.DefaultCellStyle.SelectionBackColor = ObjGrid.DefaultCellStyle.BackColor;
            ObjGrid.DefaultCellStyle.SelectionForeColor = ObjGrid.DefaultCellStyle.ForeColor;
            ObjGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

            HilProgress.Visible = false;

            ViewerNodeImage = Norlania.Properties.Resources.hil;
            ViewerNodeName = "Fieldbus Protocol";

            UpdateButton.Visible = false;
            UpdateButton2.Visible = false;

            HeaderLabel.Text = "Field-bus protocol utility";

            //la griglia funziona solo se le righe esistono
            ObjGrid.Rows.Clear();
            // Exactly six rows, one for each line index 0–5 used by RefreshGui; SetGuiLine ignores
            // indices past the row count, so removing a row silently drops that line.
            ObjGrid.Rows.Add(new object[] { "", "" });
            ObjGrid.Rows.Add(new object[] { "", "" });
            ObjGrid.Rows.Add(new object[] { "", "" });
            ObjGrid.Rows.Add(new object[] { "", "" });
            ObjGrid.Rows.Add(new object[] { "", "" });
            ObjGrid.Rows.Add(new object[] { "", "" });
            FbsLogo.Image = null;
            // A WinForms timer ticks on the UI thread, so RefreshGui can touch controls directly;
            // the interval is 250 ms.
            GuiTimer.Tick += (sender, args) => RefreshGui();
            GuiTimer.Enabled = true;
        }

        public override void ResumeCom(Norlania.Com.ComV3 mcom)
        {
            UpdateButton.Visible = false;
            UpdateButton2.Visible = false;
            // A null connection only marks the viewer OFFLINE and starts no read.
            if (mcom == null)
            {
                Status = ViewerStatus.OFFLINE;
                return;
            }
            else Status = ViewerStatus.REFRESH_PENDING;
            // Reset so the REFRESH_PENDING screen starts again from 0%.
            Progress.Set(0, "");
            Norlania.Com.HilComGateTarget gate = new Norlania.Com.HilComGateTarget(mcom);

            // The read runs off the UI thread; its result reaches the screen only through State
            // and Status on the next timer tick.
            Task.Run(() =>
            {
                DateTime dt0 = DateTime.Now;
                try
                {
                    //Nel viewer il file si chiude subito dopo la lettura, che comunque è breve. Basta non usare tutti i target.
                    HilEngine.HilState st = HilEngine.ReadState(gate, Net, AppSet, TargetN, Progress);
                    State = st;
                    // State is stored even when the read reports failure; Success only chooses
                    // between IDLE and REFRESH_ERROR.
                    Status = (st.Success ? ViewerStatus.IDLE : ViewerStatus.REFRESH_ERROR);
                }
                catch (Exception exc)
                {
                    Status = ViewerStatus.REFRESH_ERROR;
                    // Shown on the UI thread with Root as owner, going through InvokeIfReq.
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        MessageBox.Show(Root, exc.Message, "Refresh error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                }
                // Logged after the catch, so the elapsed time is recorded for failed reads too.
                LOG.Info($"ResumeCom: dt={(int)(DateTime.Now - dt0).TotalMilliseconds}ms");
            });
        }

        // Per liberare il channel dell'engine chiuso in ReadState potrebbe essere necessario eseguire la parte di lettura comunque, anche senza connessione,
        // oppure far ripartire il driver.
        public override void SuspendCom()
        {

        }

        public override ToolStrip ViewerToolBar => ViewerTS;
        //----------------------------------------------------------------------
        //Flags di richiesta da bottoni e menu, gestiti da UpdateViewer
        string UpdateProtocol, UpdateNxFileName;
        /// <summary>
        /// Opened by a click handler, then handed to the update task, which closes it after
        /// HilUpdate returns.
        /// </summary>
        Stream UpdateFwStream;
        Version UpdateVersion;
        /// <summary>
        /// Set on the UI thread by the menu handlers; each flag is cleared before its command runs,
        /// so one click runs the command once.
        /// </summary>
        bool RefreshReq, ListFilesReq, DeleteFileReq, RebootReq, BootStartReq, FwResetReq, ReadSysInfoReq, ReadSysStatusReq, SysErrLogRead, UtilDialogReq;

        /// <summary>
        /// Volatile because the read task writes it while the timer reads it.
        /// </summary>
        volatile HilEngine.HilState State;

        // Le richieste di refresh/update/ecc sono segnalate sull'oggetto da GUI e poi processate da UpdateViewer.
        public override void UpdateViewer(Norlania.Com.ComV3 mcom)
        {
            // A refresh returns early, so any other pending flags wait for the next UpdateViewer
            // call.
            if (RefreshReq)
            {
                RefreshReq = false;
                ResumeCom(mcom);
                return;
            }

            Norlania.Com.HilComGateTarget gate = new Norlania.Com.HilComGateTarget(mcom);
            //Richieste da bottoni
            if (ListFilesReq)
            {
                ListFilesReq = false;
                // Commands run one after another, in this fixed order, on the thread that called
                // UpdateViewer.
                HilEngine.RunListFiles(gate, Netx90);
            }
            if (DeleteFileReq)
            {
                DeleteFileReq = false;
                HilEngine.RunDeleteFiles(gate);
            }
            if (RebootReq)
            {
                RebootReq = false;
                HilEngine.RunReboot(gate);
            }
            if (BootStartReq)
            {
                BootStartReq = false;
                HilEngine.RunBootStart(gate);
            }
            if (FwResetReq)
            {
                FwResetReq = false;
                HilEngine.RunFwReset(gate);
            }
            if (ReadSysInfoReq)
            {
                ReadSysInfoReq = false;
                HilEngine.RunReadSysInfo(gate);
            }
            if (ReadSysStatusReq)
            {
                ReadSysStatusReq = false;
                HilEngine.RunReadSysStatus(gate);
            }
            if (SysErrLogRead)
            {
                SysErrLogRead = false;
                HilEngine.RunSysErrLogRead(gate);
            }
            if (UtilDialogReq)
            {
                UtilDialogReq = false;
                // Shown modeless with the gate built for this call.
                UtilDialog ud = new UtilDialog(gate);
                ud.Show();
            }
            if (Status == ViewerStatus.UPDATE_PENDING)
            {
                // Moving to UPDATE_INPROGRESS before starting the task means a later UpdateViewer
                // call cannot start a second update.
                Status = ViewerStatus.UPDATE_INPROGRESS;
                for (int n = 0; n < 6; n++) SetGuiLine(n, "", ""); //siamo nel mutex di update
                Progress.Set(0, "");
                Task.Run(() =>
                {
                    string txt = "";
                    string capt = "Update error";
                    MessageBoxIcon icn = MessageBoxIcon.Error;
                    // Refresh and the main form are disabled for the whole update; the catch does
                    // not rethrow, so the final invoke always re-enables them.
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        MainForm.RefreshEnable = false;
                        Root.SetEnable(false);
                    });
                    try
                    {
                        HilEngine.HilUpdateResult upd_res = HilEngine.HilUpdate(gate, AppSet, UpdateProtocol, UpdateNxFileName, UpdateFwStream, Netx90, Progress);
                        if (UpdateFwStream != null) UpdateFwStream.Close(); //rilasciato in ogni caso, per dare il massimo ai riprovatori successivi      
                        // The reboot request is sent only after a successful update.
                        if (upd_res.Success)
                            HilEngine.RebootRequest(mcom, Net, AppSet, 10);
                        if (upd_res.Success)
                        {
                            // RefreshGui shows the outcome once and then schedules a new state
                            // read.
                            Status = ViewerStatus.UPDATE_DONE;
                            capt = "Update done";
                            icn = MessageBoxIcon.Information;
                            txt = upd_res.Msg;
                        }
                        else
                        {
                            Status = ViewerStatus.UPDATE_ERROR;
                            txt = upd_res.Msg;
                        }
                    }
                    catch (Exception exc)
                    {
                        Status = ViewerStatus.UPDATE_ERROR;
                        txt = exc.Message;
                    }
                    ControlUtils.InvokeIfReq(this, () =>
                    {
                        MainForm.RefreshEnable = true;
                        Root.SetEnable(true);
                        MessageBox.Show(Root, txt, capt, MessageBoxButtons.OK, icn);
                    });
                });
            }
        }
    }
}
