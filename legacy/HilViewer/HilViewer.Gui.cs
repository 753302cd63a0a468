/*
 * Renders the viewer's Status into the six grid lines, the progress bar, the protocol logo and the
 * toolbar visibility, once per GuiTimer tick. The same code holds the toolbar and menu handlers.
 * The two update handlers pick a firmware source, open its stream and set UPDATE_PENDING. The
 * other menu handlers only raise flags that UpdateViewer later runs against the connection.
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

        #region GUI
        //----------------------------------------------------------------------
        private void RefreshGui()
        {
            // State is read once, so a read task that finishes mid-render cannot mix fields from
            // two different states.
            HilEngine.HilState st = State;
            // The user level of the first target gates the command menu and the file update, which
            // need at least HilToolMinUl. The fieldbus chooser depends only on HilConfigMode being
            // nonzero. Outside IDLE, all three are hidden.
            uint wUserLevel = Net.Targets[0].StatusData.UserLevel;
            bool update_visible = false;
            bool cmd_visible = false;
            bool update2_visible = false;
            if (Status == ViewerStatus.IDLE)
            {
                cmd_visible = wUserLevel>= (AppSet.HilToolMinUl);
                update_visible = wUserLevel >= (AppSet.HilToolMinUl);
                update2_visible = AppSet.HilConfigMode!=0;
            }
            UpdateButton.Visible = update_visible;
            UpdateButton2.Visible = update2_visible;
            ToolSep1.Visible = cmd_visible;
            ToolSep2.Visible = cmd_visible;
            CmdDropDown.Visible = cmd_visible;
            switch (Status)
            {
                default:
                    break;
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
                    {
                        // The percent is read once, so the text and the bar show the same value.
                        int perc = Progress.Percent;
                        SetGuiLine(0, "", "Reading data from");
                        SetGuiLine(1, "", $"fieldbus board ({perc}%)");
                        SetGuiLine(2, "", "");
                        SetGuiLine(3, "", "");
                        SetGuiLine(4, "", "");
                        SetGuiLine(5, "", "");
                        SetGuiProps(true, perc, null);
                        break;
                    }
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
                    // Any IDLE state without firmware info, including no state at all, gets the
                    // n/a screen.
                    if (st != null && st.FwInfo != null)
                    {
                        Bitmap logo = GetLogo(st.ProtocolClass);
                        SetGuiLine(0, "Fieldbus", st.FwInfo.Name);
                        SetGuiLine(1, "Version", st.FwInfo.Ver.ToString());
                        SetGuiLine(2, "Release", st.FwInfo.RelTime.ToLongDateString());
                        // EoE addresses take precedence; socket addresses are shown only when EoE
                        // is not valid.
                        if (st.EoeValid)
                        {
                            SetGuiLine(3, "Ip", st.EoeAddr.ToString());
                            SetGuiLine(4, "Mask", st.EoeSubnet.ToString());
                            SetGuiLine(5, "Gateway", st.EoeGw.ToString());
                        }
                        else if(st.SockValid)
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
                case ViewerStatus.UPDATE_PENDING:
                case ViewerStatus.UPDATE_INPROGRESS:
                    SetGuiLine(0, "UPDATE", "");
                    SetGuiUpdateFrom(st);
                    // For a file update UpdateVersion is null and interpolates as empty, so the
                    // line reads as the file path followed by a bare "v".
                    SetGuiLine(2, "To:", $"{UpdateProtocol} v{UpdateVersion}");
                    SetGuiLine(3, "", "");
                    // With Desc D and 40%, the line shows "D  40%"; at 0% it shows only the
                    // description, or an empty line when Desc is null.
                    if (Progress.Percent > 0)
                        SetGuiLine(4, "", $"{Progress.Desc}  {Progress.Percent}%");
                    else SetGuiLine(4, "", $"{Progress.Desc ?? ""}");
                    SetGuiLine(5, "", "");
                    SetGuiProps(true, Progress.Percent, null);
                    break;
                case ViewerStatus.UPDATE_DONE:
                    SetGuiLine(0, "UPDATE", "");
                    SetGuiUpdateFrom(st);
                    SetGuiLine(2, "To:", $"{UpdateProtocol} v{UpdateVersion}");
                    SetGuiLine(3, "", "");
                    SetGuiLine(4, "", "Successfully done");
                    SetGuiLine(5, "", "");
                    SetGuiProps(false, 0, null);
                    // The result screen is drawn for one tick only: the status goes straight back
                    // to REFRESH_PENDING. About 500 ms later, RefreshReq makes the next
                    // UpdateViewer call run ResumeCom. The result text itself comes from the
                    // update task's message box.
                    Status = ViewerStatus.REFRESH_PENDING;
                    Progress.Set(0, "");
                    Task.Delay(500).ContinueWith(task => RefreshReq = true);
                    break;
                case ViewerStatus.UPDATE_ERROR:
                    SetGuiLine(0, "UPDATE", "");
                    SetGuiUpdateFrom(st);
                    SetGuiLine(2, "To:", $"{UpdateProtocol} v{UpdateVersion}");
                    SetGuiLine(3, "", "");
                    SetGuiLine(4, "", "PROCEDURE FAILED");
                    SetGuiLine(5, "", "");
                    SetGuiProps(false, 0, null);
                    Status = ViewerStatus.REFRESH_PENDING;
                    Progress.Set(0, "");
                    Task.Delay(500).ContinueWith(task => RefreshReq = true);
                    break;
            }
        }

        //aggiorna la seconda riga dell'elenco con le info della scheda a bordo
        private void SetGuiUpdateFrom(HilEngine.HilState st)
        {
            // A missing state or missing firmware info shows "n/a" instead of the current
            // firmware.
            if (st != null && st.FwInfo != null)
                SetGuiLine(1, "From:", $"{st.FwInfo.Name} v{st.FwInfo.Ver}");
            else SetGuiLine(1, "From:", "n/a");
        }

        /// <summary>
        /// Only the six listed protocol classes have a logo; any other class returns null, and
        /// SetGuiProps then hides the picture box.
        /// </summary>
        private Bitmap GetLogo(ushort usProtocolClass)
        {
            switch (usProtocolClass)
            {
                case 4: return Norlania.Properties.Resources.fbs_canopen;
                case 9: return Norlania.Properties.Resources.fbs_ethercat;
                case 10: return Norlania.Properties.Resources.fbs_ethernet_ip;
                case 19: return Norlania.Properties.Resources.fbs_profibus;
                case 21: return Norlania.Properties.Resources.fbs_profinet;
                case 26: return Norlania.Properties.Resources.fbs_powerlink;
                default: return null;
            }
        }
        private void SetGuiLine(int line, string cell1, string cell2)
        {
            // Indices past the six rows are ignored instead of throwing.
            if (line >= ObjGrid.Rows.Count) return;
            // Cells are written only when their text changes, so the 250 ms ticks do not rewrite
            // unchanged values; an empty cell value compares unequal to "" and is filled the first
            // time.
            if (string.Compare((string)ObjGrid.Rows[line].Cells[0].Value, cell1) != 0)
                ObjGrid.Rows[line].Cells[0].Value = cell1;
            if (string.Compare((string)ObjGrid.Rows[line].Cells[1].Value, cell2) != 0)
                ObjGrid.Rows[line].Cells[1].Value = cell2;

        }
        private void SetGuiProps(bool show_progress, int perc, Bitmap logo)
        {
            HilProgress.Value = perc;
            HilProgress.Visible = show_progress;
            FbsLogo.Image = logo;
            FbsLogo.Visible = logo != null;
            if (logo != null)
            {
                // The logo is shown at half its pixel size; for example, a 366×180 bitmap gives a
                // 183×90 box.
                FbsLogo.Width = logo.Width / 2;
                FbsLogo.Height = logo.Height / 2;
            }
        }
        #endregion

        #region GUI_Eventi
        //----------------------------------------------------------------------
        //PULSANTI E MENU
        private void UpdateButton_Click(object sender, EventArgs e)
        {
            // An update can start only from IDLE or after an earlier update has finished; clicks
            // during a refresh or a running update are ignored.
            if (Status != ViewerStatus.IDLE && Status != ViewerStatus.UPDATE_ERROR && Status != ViewerStatus.UPDATE_DONE)
                return;
            OpenFileDialog OFD = new OpenFileDialog();
            OFD.Title = "Open Protocol File";
            OFD.Filter = "Protocol (*.nxf)|*.nxf";
            OFD.InitialDirectory = Environment.CurrentDirectory;

            if (OFD.ShowDialog() != DialogResult.OK)
                return;
            LOG.Info($"Opening protocol file '{OFD.FileName}'");
            if (MessageBox.Show($"Fieldbus protocol is about to be replaced by '{OFD.SafeFileName}'\r\nDo you want to proceed?", "Overwrite confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                LOG.Info($"Fieldbus update aborted by user");
                return;
            }

            UpdateProtocol = OFD.FileName;
            UpdateVersion = null;
            // The NX name is the chosen file's name without its folder.
            UpdateNxFileName = Path.GetFileName(OFD.FileName);
            try
            {
                LOG.Info($"Opening fieldbus '{UpdateProtocol}' (NX:{UpdateNxFileName})");
                // The stream stays open after the handler returns, because the update task reads
                // it later.
                UpdateFwStream = new FileStream(OFD.FileName, FileMode.Open, FileAccess.Read);
                // Setting UPDATE_PENDING is the only trigger; UpdateViewer starts the update on
                // its next call.
                Status = ViewerStatus.UPDATE_PENDING;
            }
            catch
            {
                MessageBox.Show("Unable to open update file, please check path", "Cannot open file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // If the file cannot be opened, Status goes back to IDLE, so the user can try
                // again.
                Status = ViewerStatus.IDLE;
            }
        }

        //Update v4
        //----------------------------------------------------------------------------------------------
        private void UpdateButton2_Click(object sender, EventArgs e)
        {
            if (Status != ViewerStatus.IDLE && Status != ViewerStatus.UPDATE_ERROR && Status != ViewerStatus.UPDATE_DONE)
                return;
            HilEngine.HilState st = State;
            uint wUserLevel = Net.Targets[0].StatusData.UserLevel;
            // The chooser gets the current state and whether HilEngine allows a stack change at
            // this user level.
            FbsChooser fc = new FbsChooser(AppSet, st, HilEngine.CanChangeStack(AppSet, st, wUserLevel));
            if (fc.ShowDialog() != DialogResult.OK)
                return;
            HilFieldbusInfo selected_fbs = fc.GetSelectedFbsInfo();
            // Without a selection, nothing changes and the status stays as it was.
            if (selected_fbs == null) return;

            if (MessageBox.Show($"The protocol {selected_fbs.Type.ToString()} will be loaded.\r\nDo you want to proceed?", "Load confirm", MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question) != DialogResult.OK)
                return;

            UpdateProtocol = HilEngine.HilFieldbusTypeToString(selected_fbs.Type);
            UpdateVersion = selected_fbs.Version;
            UpdateNxFileName = selected_fbs.NxFileName;

            try
            {
                LOG.Info($"Opening fieldbus '{UpdateProtocol}' file: {selected_fbs.UpdateFile} (NX:{UpdateNxFileName})");
                // Encrypted packages are opened through Decrypt, which returns the stream to
                // flash; plain files are opened directly.
                if (selected_fbs.Crypted)
                    UpdateFwStream = Norlania.CrUD.Decrypt(selected_fbs.UpdateFile);
                else
                    UpdateFwStream = new FileStream(selected_fbs.UpdateFile, FileMode.Open, FileAccess.Read);
                Status = ViewerStatus.UPDATE_PENDING;
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unable to open update file, please check path\r\n{exc.Message}", "Cannot open file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Status = ViewerStatus.IDLE;
            }
        }

        //----------------------------------------------------------------------
        //Gestioni comandi dal menu dropdown dei comadi 
        private void deleteFilesToolStripMenuItem_Click(object sender, EventArgs e) => DeleteFileReq = true;

        /// <summary>
        /// Like the other menu handlers, this only raises a flag; the command runs in the next
        /// UpdateViewer call, against whatever connection is passed in then.
        /// </summary>
        private void rebootInterfaceToolStripMenuItem_Click(object sender, EventArgs e) => RebootReq = true;

        private void listFilesToolStripMenuItem_Click(object sender, EventArgs e) => ListFilesReq = true;

        private void bootStartToolStripMenuItem_Click(object sender, EventArgs e) => BootStartReq = true;

        private void FwResetReqItem_Click(object sender, EventArgs e) => FwResetReq = true;
        private void utilityToolStripMenuItem_Click(object sender, EventArgs e) => UtilDialogReq = true;

        //Famoso HIL_READ_SYS_INFO
        private void readSysInfoToolStripMenuItem_Click(object sender, EventArgs e) => ReadSysInfoReq = true;

        //HIL_READ_SYS_STATUS
        private void readSysStatusToolStripMenuItem_Click(object sender, EventArgs e) => ReadSysStatusReq = true;

        private void systemErrorLogReadToolStripMenuItem_Click(object sender, EventArgs e) => SysErrLogRead = true;
        #endregion
    }
}
