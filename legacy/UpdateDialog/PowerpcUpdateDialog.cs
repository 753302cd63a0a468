/*
 * Reflashes a single target board from a local update file, either from a dialog or through a
 * static entry that only logs. The constructor builds a status text from the target's connect
 * result and configuration data, and the OK handler checks the downgrade or update password before
 * running DoUpdate on a background thread. DoUpdate drives the board into its bootloader and
 * changes the channel baudrate in step with the board at each stage. It erases flash, streams each
 * file line as bytes with a one-byte reply per line, then restarts the application and restores
 * the normal channel settings. Every step reports through the delegates held in UpdateData, so the
 * same sequence can drive the dialog or just the log.
 */
using Norlania.Com;
using Norlania.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;
using Target;
using static Norlania.Com.ComV3;

namespace UpdateDialog
{
    internal class PowerpcUpdateDialog : BaseUpdateDialog
    {
        /// <summary>
        /// Shared by the constructor, the button handlers and the update thread; the constructor
        /// wires its log delegates to this dialog's methods.
        /// </summary>
        private UpdateData Data;
        private System.Windows.Forms.ToolStrip Toolbar;
        private System.Windows.Forms.ToolStripButton NexusButton;

        /// <summary>
        /// Limit on consecutive rejections of the same line; the counter resets whenever a line is
        /// accepted, so rejections spread over different lines never add up.
        /// </summary>
        private const int MaxLineRetry = 20;

        /// <summary>
        /// Sets up the UpdateData, refuses any configuration other than one target with HEX8BIT
        /// versions, and fills the log with a summary chosen by the target's ConnectResult.
        /// </summary>
        public PowerpcUpdateDialog(Network net, Network.ConnectResult cr, ComV3 com, AppSettings set)
        {
            InitializeComponent();

            Data = new UpdateData(net, com, set, null);
            Data.LogText = new LogTextFunc(LogText);
            Data.LogSetupGui = new LogSetupGuiFunc(LogSetupGui);
            Data.LogRemoveLastLine = new LogRemoveLastLineFunc(LogRemoveLastLine);

            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);

            // Application.Exit only queues the shutdown, so the return is what stops the rest of
            // the constructor from running against an unsupported configuration.
            if (Data.Net.Targets.Length != 1 || Data.Net.Targets[0].Settings.VersionFmt != VersionFormat.HEX8BIT)
            {
                LOG.Error("Cannot check bootloader by modbus and VersionFmt!=DEC1000");
                MessageBox.Show("Unable to check bootloader if VersionFmt!=DEC1000.\r\nCheck configuration.", "Config error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Application.Exit();
                return;
            }

            // ConfData holds what the board reported (bootloader and application release, repo,
            // CRC, flash state), while LocalVersion, LocalRepo and LocalCrc describe the file on
            // this side.
            TargetConf2Data d = net.Targets[0].ConfData;
            ReplyResult cr1 = net.Targets[0].ConnectResult;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (cr1 == ReplyResult.ERROR_BTL_RUNNING)
            {
                ushort loc_vers = net.Targets[0].LocalVersion;
                uint loc_repo = net.Targets[0].LocalRepo;

                // Releases are packed as major in the high byte and minor in the low byte, so a
                // BtlRel of 0x0203 with repo 41 prints as "v2.3.41".
                sb.AppendFormat("TARGET IN BOOTLOADING MODE (v{0}.{1}.{2}", d.BtlRel >> 8, d.BtlRel & 0xFF, d.BtlRepo);
                // The j0/j1 and bk tags are added only when the board reports them, after the
                // version and before the closing parenthesis.
                if (d.JtagSwSupported) { sb.AppendFormat(" - j{0}", (d.JtagEnabled ? 1 : 0)); }
                if (d.FlashBlank) { sb.AppendFormat(" - bk"); }
                sb.AppendFormat(")\r\nProgram a new software?\r\n\r\n");

                // A blank flash or an invalid application has nothing to report, so NONE is shown
                // instead of AplRel, whose value would not mean anything then.
                if (d.FlashBlank || !d.AplValid) { sb.AppendFormat(" - Board release:    NONE\r\n"); }
                else { sb.AppendFormat(" - Board release:    V{0}.{1}.{2} (remote)\r\n", d.AplRel >> 8, d.AplRel & 0xFF, d.AplRepo); }
                sb.AppendFormat(" - New release:      V{0}.{1}.{2} (local)\r\n", loc_vers >> 8, loc_vers & 0xFF, loc_repo);
            }
            else if (cr1 == ReplyResult.ERROR_APL_VER)
            {
                ushort loc_vers = net.Targets[0].LocalVersion;
                sb.AppendFormat("PLEASE NOTE: A software update is required\r\nto use this version of NORLANIA\r\n\r\n");

                // The version mismatch case prints only major.minor on both sides, with no repo
                // number.
                sb.AppendFormat(" - Board release:    V{0}.{1} (remote)\r\n", d.AplRel >> 8, d.AplRel & 0xFF);
                sb.AppendFormat(" - New release:      V{0}.{1} (local)\r\n", loc_vers >> 8, loc_vers & 0xFF);
            }
            else if (cr1 == ReplyResult.ERROR_APL_REPO)
            {
                ushort loc_vers = net.Targets[0].LocalVersion;
                uint loc_repo = net.Targets[0].LocalRepo;
                sb.AppendFormat("PLEASE NOTE: A software update is required\r\nto use this version of NORLANIA\r\n\r\n");

                sb.AppendFormat(" - Board release:    V{0}.{1}.{2} (remote)\r\n", d.AplRel >> 8, d.AplRel & 0xFF, d.AplRepo);
                sb.AppendFormat(" - New release:      V{0}.{1}.{2} (local)\r\n", loc_vers >> 8, loc_vers & 0xFF, loc_repo);
            }
            else if (cr1 == ReplyResult.ERROR_APL_CRC)
            {
                ushort loc_vers = net.Targets[0].LocalVersion;
                uint loc_repo = net.Targets[0].LocalRepo;
                uint loc_crc = net.Targets[0].LocalCrc;
                sb.AppendFormat("PLEASE NOTE: This version of NORLANIA \r\nrequire to update board.\r\n\r\n");
                sb.AppendFormat("Updating release: V{0}.{1}.{2}\r\n\r\n", d.AplRel >> 8, d.AplRel & 0xFF, d.AplRepo);
                sb.AppendFormat("** DEVELOPMENT RELEASE ** (only crc change)\r\n");
                // Both CRCs are printed as at least four hex digits, so a CRC of 0x1F shows as
                // 001F.
                sb.AppendFormat(" - Rem_Crc={0:X4}  -  Loc_CRC={1:X4}\r\n", d.AplCrc, loc_crc);
            }
            else if (cr1 == ReplyResult.OK)
            {
                sb.AppendFormat("TARGET IS UP TO DATE\r\n");
                sb.AppendFormat(" - Release:     V{0}.{1}.{2} - '{3}'\r\n", d.AplRel >> 8, d.AplRel & 0xFF, d.AplRepo, d.Apl_ID);
                sb.AppendFormat(" - Crc:         0x{0:X4}\r\n", d.AplCrc);
            }
            else
            {
                // Any other result ends the constructor early: the dialog is marked Failed, no
                // summary is logged, the toolbar keeps its default placement and NodeId is not
                // read.
                LOG.Error(this.Name + ": cannot open dialog with ConnectResult=" + cr1.ToString());
                LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }

            // The Nexus toolbar is shown only when the board reports support and JSetEn is set;
            // otherwise it is hidden, and when shown it is moved to child index 1.
            if (!d.JtagSwSupported || !Data.Net.Targets[0].Settings.JSetEn)
            {
                Toolbar.Visible = false;
            }
            else
            {
                this.Controls.SetChildIndex(this.Toolbar, 1);
            }

            LogText(sb.ToString());
            // The CAN node id is captured here so DoUpdate can give it back to the channel when it
            // returns to normal speed after the reboot and after the update.
            MsgBaseChannel bChan = Data.Com.GetChannel();
            if (bChan is MsgCanChannel_4A)
            {
                MsgCanChannel_4A chan4A = (bChan as MsgCanChannel_4A);
                Data.NodeId = chan4A.NodeID;
            }
        }

        /// <summary>
        /// Collects every target whose local release is older than the board's, asks for the
        /// password that applies, and then runs DoUpdate on a background thread.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            bool asked = false;
            string sdet = "";
            for (int i = 0; i < Data.Net.Targets.Length; i++)
            {
                ushort loc_vers = Data.Net.Targets[i].LocalVersion;
                ushort apl_vers = Data.Net.Targets[i].ConfData.AplRel;
                // A smaller local value means a downgrade; for example a local 0x0102 against a
                // board 0x0105 adds "name:\t1.5 -> 1.2" to sdet.
                if (loc_vers < apl_vers)
                {
                    asked = true;
                    sdet += String.Format("{0}:\t{1}.{2} -> {3}.{4}", Data.Net.Targets[i].Name, apl_vers >> 8, apl_vers & 0xFF, loc_vers >> 8, loc_vers & 0xFF);
                }
            }

            if (asked)
            {
                // The downgrade prompt appears only when a downgrade password is configured;
                // otherwise asked is cleared so the update password check below applies instead.
                if (!String.IsNullOrEmpty(Data.Set.ProjectDowngradePassword))
                {
                    PwdForm pf = new PwdForm("Downgrade password", "Please insert the password needed for the programming an older release\r\n" + sdet, "");
                    // Cancelling or closing the password form aborts silently, with no message and
                    // no log entry.
                    if (pf.ShowDialog() != DialogResult.OK) { return; }
                    else
                    {
                        if (pf.GetValueString() != Data.Set.ProjectDowngradePassword)
                        {
                            MessageBox.Show("Password is wrong, cannot program device\r\nPlease check password and try again.", "PASSWORD WRONG", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            LOG.Error("Update password mismatch, stop");
                            return;
                        }
                    }
                }
                else { asked = false; }
            }

            // After a correct downgrade password asked is still true, so the update password is
            // not asked a second time.
            if (!asked && !String.IsNullOrEmpty(Data.Set.ProjectUpdatePassword))
            {
                PwdForm pf = new PwdForm("Update password", "Please insert the password needed for the update procedure", "");
                if (pf.ShowDialog() != DialogResult.OK) { return; }
                else
                {
                    if (pf.GetValueString() != Data.Set.ProjectUpdatePassword)
                    {
                        MessageBox.Show("Password is wrong, cannot program device\r\nPlease check password and try again.", "PASSWORD WRONG", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        LOG.Error("Update password mismatch, stop");
                        return;
                    }
                }
            }

            // Running the update on its own thread keeps the dialog responsive during the long
            // sleeps and polling loops, and IsBackground lets the process exit without waiting for
            // it.
            System.Threading.Thread thr = new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
                DoUpdate(Data);
            }));
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Runs the same sequence synchronously on the caller's thread with no dialog, and returns
        /// the State the UpdateData holds when DoUpdate finishes.
        /// </summary>
        public static BaseUpdateDialog.UpdateStatusEnum PowerpcUpdate(Network net, ComV3 com, AppSettings set)
        {
            BaseUpdateDialog.UpdateData Data;
            Data = new BaseUpdateDialog.UpdateData(net, com, set, null);
            Data.LogText = delegate (string s)
            {
                // CRLF pairs are removed so each message fits on one log line; the dialog's
                // progress and last-line delegates are not set here.
                LOG.Info(s.Replace("\r\n", ""));
            };

            DoUpdate(Data);

            return Data.State;
        }

        /// <summary>
        /// Full reflash sequence. Every failure logs, sets Failed through LogSetupGui and returns,
        /// leaving the channel at whatever speed the last step set.
        /// </summary>
        private static void DoUpdate(UpdateData d)
        {
            // Start time for the duration printed in the final summary.
            DateTime T0i = DateTime.Now;

            d.LogSetupGui(UpdateStatusEnum.InProgress, false, 0);
            d.LogText("\r\nUPDATING:\r\n");

            // Every wait loop in this method sleeps in 250 ms steps.
            int loop_ms = 0;
            int loop_step = 250;

            // The channel object is fetched once, and its type chooses the serial or CAN branch at
            // every speed change below.
            MsgBaseChannel bChan = d.Com.GetChannel();

            //REINIT
            if (!d.Com.ReInit())
            {
                d.LogText("Unable to init comunication");
                LOG.Error("Unable to init comunication");
                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }

            Target.Target t = d.Net.Targets[0];

            // A board that is already in bootloader mode skips the reboot and the wait for it.
            if (t.ConnectResult != ReplyResult.ERROR_BTL_RUNNING)
            {
                //RESTART IN SERVICE MODE
                d.LogText(" - Entering service mode ... ");

                // The normal application speed, and for CAN the saved NodeId, are set first so the
                // reboot command goes out as the running application expects.
                if (bChan is MsgRs232Channel_4A)
                {
                    MsgRs232Channel_4A chan4A = (bChan as MsgRs232Channel_4A);
                    BAUDRATE_CODE bs = ComV3.EncodeBaudrate(d.Set.SerialSpeed);
                    chan4A.ChangeBaudrate(bs, d.Set.SerialConfig.Parity);
                }
                else if (bChan is MsgCanChannel_4A)
                {
                    MsgCanChannel_4A chan4A = (bChan as MsgCanChannel_4A);
                    BAUDRATE_CODE bs = ComV3.EncodeBaudrate((int)d.Set.CanBaudrate);
                    chan4A.ChangeBaudrate(bs, d.NodeId);
                }
                else { d.LogText(String.Format(" - Bootloader: TODO {0}",bChan.GetType().ToString())); }

                ReplyResult cmd1 = t.TargetCmd(d.Com, Target.Target.TargetCmdType.REBOOT_AND_STAY);
                if (cmd1 != ReplyResult.OK)
                {
                    LOG.Error(String.Format("Unable switch in bootloading mode {0}", cmd1));
                    d.LogText(String.Format("Unable to switch to bootloader, stop"));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
                d.LogText("OK"+"\r\n");

                // Waits WorkingReinitMs in whole 250 ms steps, so 1000 gives 4 sleeps and 1100
                // gives 5 sleeps, 1250 ms in total.
                loop_ms = 0;
                while (loop_ms < d.Set.WorkingReinitMs)
                {
                    Application.DoEvents(); System.Threading.Thread.Sleep(loop_step);
                    loop_ms += loop_step;
                }
            }

            //REINIT
            int wr_num = 1;
            // Up to ten ReInit attempts, each one after a 1 s sleep; wr_num ends as the number of
            // the attempt that worked, for example 3 when the third one succeeds.
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(1000);
                if (d.Com.ReInit()) { break; }
                wr_num++;
                if (i == 9)
                {
                    d.LogText(String.Format("Unable to reinit comunication"));
                    LOG.Error(String.Format("Unable to reinit comunicaton"));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
            }
            LOG.Info(String.Format("Port reinit OK before update ({0})", wr_num));
            //ROUGH speed setting
            
            if (bChan is MsgRs232Channel_4A)
            {
                MsgRs232Channel_4A chan4A = (bChan as MsgRs232Channel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate(d.Set.SerialBtlSpeed);
                chan4A.ChangeBaudrate(bs, d.Set.SerialBtlConfig.Parity);
            }
            else if (bChan is MsgCanChannel_4A)
            {
                MsgCanChannel_4A chan4A = (bChan as MsgCanChannel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate((int)d.Set.CanBtlBaudrate);
                chan4A.ChangeBaudrate(bs, 0x7F);
            }
            else { d.LogText(String.Format(" - Bootloader: TODO {0}", bChan.GetType().ToString())); }
            
            // In the dialog, a board that was already in the bootloader had its version shown by
            // the constructor, so it is logged here only after a reboot.
            if (t.ConnectResult != ReplyResult.ERROR_BTL_RUNNING)
            {
                d.LogText(String.Format(" - Bootloader v{0}.{1}.{2}\r\n", t.ConfData.BtlRel >> 8, t.ConfData.BtlRel & 0xFF, t.ConfData.BtlRepo));
            }

            // Erasing is skipped when the board reports its flash as blank.
            if (!t.ConfData.FlashBlank)
            {
                d.LogText(" - Erasing flash ");

                ReplyResult cmd1 = t.PPC_EraseStart(d.Com, true);
                if (cmd1 != ReplyResult.OK)
                {
                    d.LogText(String.Format("Unable to start erase"));
                    LOG.Error(String.Format("Unable to start erase"));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
                byte state, err;
                // Polls the bootloader status every 250 ms and prints a dot for each poll that
                // does not yet report state 1; a failed status request aborts the update.
                while (true)
                {
                    Application.DoEvents(); System.Threading.Thread.Sleep(loop_step);
                    ReplyResult cmd2 = t.PPC_BootloaderStatus(d.Com, out state, out err);	
                    if (cmd2 != ReplyResult.OK)
                    {
                        d.LogText(String.Format("Unable to check erase progress"));
                        LOG.Error(String.Format("Unable to check erase progress"));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }

                    if (state == 1) { break; }
                    else { d.LogText("."); }
                } //loop infinito per start erase

                // Once state reaches 1, only an err of 2 counts as a completed erase; any other
                // value stops the update.
                if (err != 2)
                {
                    d.LogText(" [Err]" + "\r\n");
                    LOG.Error(String.Format("Unable to erase, stop"));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
                else
                {
                    d.LogText(" [OK]" + "\r\n");
                }
            } 

            //Change baudrate to higher
            d.LogText(" - Starting download ... ");

            // The high download speed comes from the serial or CAN settings; for any other channel
            // type it stays 0 and only an error is logged.
            int hi_baudrate = 0;
            if (bChan is MsgRs232Channel_4A)
            {
                hi_baudrate = d.Set.SerialBtlHiSpeed;
            }
            else if(bChan is MsgCanChannel_4A)
            {
                hi_baudrate = d.Set.CanBtlHiBaudrate;
            }
            else { LOG.Error(String.Format("TODO: switch speed for download for {0}", bChan.ToString())); }

            // The board is told the new speed while both sides still talk at the base speed; the
            // host channel switches only after the board accepts, or the two would stop
            // understanding each other.
            ReplyResult cm1 = t.PPC_SetDownloadBauds(d.Com, hi_baudrate);
            if (cm1 != ReplyResult.OK)
            {
                // ERROR_PPC_WRONGBAUD means the board refused the configured value, which is
                // reported apart from other failures.
                if (cm1 == ReplyResult.ERROR_PPC_WRONGBAUD)
                {
                    d.LogText(String.Format("Wrong baudrate {0}", hi_baudrate));
                    LOG.Error(String.Format("Wrong baudrate selected in Application.ini"));
                }
                else
                {
                    d.LogText(String.Format("Unable to switch speed for download"));
                    LOG.Error(String.Format("Unable to switch speed for download"));
                }
                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }

            //Rough change for BL comm
            if (bChan is MsgRs232Channel_4A)
            {
                MsgRs232Channel_4A chan4A = (bChan as MsgRs232Channel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate(d.Set.SerialBtlHiSpeed);
                chan4A.ChangeBaudrate(bs, d.Set.SerialBtlConfig.Parity);
            }
            else if (bChan is MsgCanChannel_4A)
            {
                MsgCanChannel_4A chan4A = (bChan as MsgCanChannel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate((int)d.Set.CanBtlHiBaudrate);
                chan4A.ChangeBaudrate(bs, 0x7F);
            }
            else { d.LogText(String.Format(" - Bootloader: TODO {0}", bChan.GetType().ToString())); }

            //Command GoDownload
            ReplyResult cm = t.PPC_GoDownload(d.Com);
            if (cm != ReplyResult.OK)
            {
                d.LogText(String.Format("Cannot start download"));
                LOG.Error(String.Format("Cannot start download"));
                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }
            // A short pause after GoDownload before the first line is streamed.
            System.Threading.Thread.Sleep(100);

            // The unit label depends only on the channel type: bps for serial, kbaud for anything
            // else.
            d.LogText(String.Format("@{0}{1} [OK]"+"\r\n",hi_baudrate, (bChan is MsgRs232Channel_4A) ? "bps" : "kbaud"));

            //START DOWNLOADING
            SFile src = d.Net.PpcUpdFile.SFile;
            // One line at a time: two leading characters, the packed hex bytes, then a newline
            // byte; the buffer is reused for every line.
            byte[] buffer = new byte[256];
            int num_retry_linea = 0;
            int num_retry_pagin = 0;
            int curr_line = 0;
            bool eof = false;

            // Line streaming uses the serial port or the CAN virtual serial directly, so any other
            // channel stops here.
            if (!(bChan is MsgRs232Channel_4A) && !(bChan is MsgCanChannel_4A))
            {
                d.LogText(String.Format("Download is supported only for 4A channels, stop"));
                LOG.Error(String.Format("Wrong channel for download."));
                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }

            // RetryLines keeps every rejected line with its reply code for this run only.
            d.RetryLines.Clear();
            d.LogText(String.Format(" - Downloading ... 0% "));
            d.LogSetupGui(UpdateStatusEnum.InProgress, true, 0);

            while ((curr_line < src.Lines.Count) && !eof)
            {
                // The first two characters are copied as-is and each following hex pair becomes
                // one byte. For example "S30500001000EA" gives 'S', '3', 05 00 00 10 00 EA, then
                // 0x0A, with k ending at 9.
                string s = SLine.Dump(src.Lines[curr_line], SLine.AddressType._32bit);

                buffer[0] = (byte)s[0];
                buffer[1] = (byte)s[1];
                int j = 2;
                int k = 2;
                while (j < s.Length)
                {
                    buffer[k] = (byte)(HexValue(s[j]) << 4 | HexValue(s[j + 1]));
                    j += 2;
                    k++;
                }
                buffer[k++] = (byte)10;

                //Send line
                DateTime tSend = DateTime.Now;
                int ret = 0;
                bool small_bitrate = true;
                // Serial path: write the line, wait up to 5 s for any reply byte, then read one;
                // speeds of 57600 and below count as slow.
                if (bChan is MsgRs232Channel_4A)
                {
                    MsgRs232Channel_4A chan_4A = (bChan as MsgRs232Channel_4A);
                    SafeSerialPort sp = chan_4A.Port;
                    sp.Write(buffer, 0, k);
                    // This wait spins without sleeping until a byte arrives or 5 s pass.
                    while (sp.BytesToRead <= 0)
                    {
                        if ((DateTime.Now - tSend).TotalSeconds > 5)
                        {
                            d.LogText(String.Format("Error on line {0} - Timeout", curr_line));
                            LOG.Error(String.Format("Unable to send line {0}, timeout", curr_line));
                            d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                            return;
                        }
                    }
                    ret = sp.ReadChar();
                    small_bitrate = (sp.BaudRate <= 57600);
                }
                else if (bChan is MsgCanChannel_4A)
                {
                    // CAN path: the same bytes go through the channel's virtual serial, and the
                    // one-byte reply comes back in buffer[0]; nominal rates of 250 and below count
                    // as slow.
                    MsgCanChannel_4A chan_4A = (bChan as MsgCanChannel_4A);
                    chan_4A.VSerialWrite(buffer, (uint)k);
                    MsgCanChannel_4A mcCan = (MsgCanChannel_4A)bChan;
                    // Clearing buffer[0] first means that if the read does not fill it, the reply
                    // is 0 and the line takes the retry branch.
                    buffer[0] = 0x00;
                    mcCan.VSerialRead(buffer, 1);
                    ret = buffer[0];
                    small_bitrate = (DecodeNomBaudrate(mcCan.Baudcode) <= 250);
                }

                // 0x01 accepts the line, 0x02 ends the download, and any other code is a
                // rejection, after which the same line is sent again on the next pass.
                switch (ret)
                {
                    case 0x01:
                        num_retry_linea = 0;
                        curr_line++;

                        if ((curr_line % 10 == 0) | small_bitrate)
                        {
                            //Update Progress Bar
                            int perc = (100 * curr_line / src.Lines.Count);
                            d.LogSetupGui(UpdateStatusEnum.InProgress, true, perc);
                            // The previous progress line is removed before the new one is written,
                            // so the log keeps a single progress line.
                            d.LogRemoveLastLine();
                            d.LogText(String.Format(" - Download ... {0}% ",perc));
                        }
                        break;

                    // End of file from the board stops streaming even if the file has more lines.
                    case 0x02:
                        d.LogSetupGui(UpdateStatusEnum.InProgress, false, 100);
                        d.LogRemoveLastLine();
                        d.LogText(String.Format(" - Download ... 100% \r\n"));
                        eof = true;
                        break;

                    default:
                        // Rejections are recorded with their code; curr_line is not advanced, so
                        // the next pass resends the same line.
                        d.RetryLines.Add(new UpdateData.RetryCouple(src.Lines[curr_line], ret));
                        num_retry_linea++;
                        // Only consecutive rejections of one line count here; reaching 20 aborts
                        // with the last code translated.
                        if (num_retry_linea >= MaxLineRetry)
                        {
                            d.LogText(String.Format("Error @ line {0} - {1}", curr_line, TranslatePrsCode(ret)));
                            LOG.Error(String.Format("Unable to send line {0}, error code {1}-{2}", curr_line, ret, TranslatePrsCode(ret)));
                            d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                            return;
                        }
                        num_retry_pagin++;
                        break;
                }
            }

            // The loop can also end with every line accepted by 0x01 and no 0x02 received; the
            // restart steps run in both cases.
            d.LogText(String.Format(" - Restarting ... "));

            //ROUGH: set Serial Baudrate
            if (bChan is MsgRs232Channel_4A)
            {
                MsgRs232Channel_4A chan4A = (bChan as MsgRs232Channel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate(d.Set.SerialBtlSpeed);
                chan4A.ChangeBaudrate(bs, d.Set.SerialBtlConfig.Parity);
            }
            else if (bChan is MsgCanChannel_4A)
            {
                MsgCanChannel_4A chan4A = (bChan as MsgCanChannel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate((int)d.Set.CanBtlBaudrate);
                chan4A.ChangeBaudrate(bs, 0x7F);
            }
            else { d.LogText(String.Format(" - Bootloader: TODO {0}", bChan.GetType().ToString())); }

            System.Threading.Thread.Sleep(100);

            // Asks the bootloader to start the new application; any reply other than OK stops the
            // update.
            ReplyResult cr1 = t.PPC_JumpToApl(d.Com, 100);
            if (cr1 != ReplyResult.OK)
            {
                d.LogText(String.Format("Err ({0})", cr1));
                LOG.Error(String.Format("Error in restarting target ({0})", cr1));
                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }
            else
            {
                d.LogText("[OK]" + "\r\n");
            }

            // Gives the restarted application WorkingReinitMs to come up before the channel is
            // reopened, using the same 250 ms steps as before.
            loop_ms = 0;
            while (loop_ms < d.Set.WorkingReinitMs)
            {
                Application.DoEvents(); System.Threading.Thread.Sleep(loop_step);
                loop_ms += loop_step;
            }
            // Restores the application speed and, for CAN, the NodeId saved by the constructor.
            if (bChan is MsgRs232Channel_4A)
            {
                MsgRs232Channel_4A chan4A = (bChan as MsgRs232Channel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate(d.Set.SerialSpeed);
                chan4A.ChangeBaudrate(bs, d.Set.SerialConfig.Parity);
            }
            else if (bChan is MsgCanChannel_4A)
            {
                MsgCanChannel_4A chan4A = (bChan as MsgCanChannel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate((int)d.Set.CanBaudrate);
                chan4A.ChangeBaudrate(bs, d.NodeId);
            }
            else { d.LogText(String.Format(" - Bootloader: TODO {0}", bChan.GetType().ToString())); }

            // Tries ReInit up to WorkingReinitNTry times, one second apart; a value of 0 or less
            // skips the loop and goes straight on to report success.
            wr_num = d.Set.WorkingReinitNTry;
            int wr_try = 1;
            for (int i = 0; i < wr_num; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1000);
                if (d.Com.ReInit()) { break; }
                wr_try++;
                if (i == (wr_num - 1))
                {
                    d.LogText("Unable to restart comunication");
                    LOG.Error("Unable to restart comunicaton");
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
            }

            LOG.Info(String.Format("Port reinit OK after update ({0})", wr_try));

            TimeSpan ts = DateTime.Now - T0i;

            // The printed release is read from the update file, not from the board.
            ushort ra = d.Net.PpcUpdFile.SwRel;
            uint ri = d.Net.PpcUpdFile.RepoRev;
            d.LogText("\r\n\r\n------------\r\n");
            d.LogText(String.Format("UPDATED TO V{0}.{1}.{2}   ({3:f2}sec)\r\n", ra >> 8, ra & 0xFF, ri, ts.TotalSeconds));

            d.LogSetupGui(UpdateStatusEnum.Success, false, 0);
        }

        /// <summary>
        /// Converts one hex digit in either case; any other character gives 0.
        /// </summary>
        private static byte HexValue(char c)
        {
            switch (c)
            {
                case '0': return 0x0;
                case '1': return 0x1;
                case '2': return 0x2;
                case '3': return 0x3;
                case '4': return 0x4;
                case '5': return 0x5;
                case '6': return 0x6;
                case '7': return 0x7;
                case '8': return 0x8;
                case '9': return 0x9;
                case 'A':
                case 'a': return 0xA;
                case 'B':
                case 'b': return 0xB;
                case 'C':
                case 'c': return 0xC;
                case 'D':
                case 'd': return 0xD;
                case 'E':
                case 'e': return 0xE;
                case 'F':
                case 'f': return 0xF;
                default: return 0x0;
            }
        }

        /// <summary>
        /// Turns a line reply code into text for the log. 0x01 to 0x03 are success codes, and an
        /// unlisted code is shown as "Unknown value" with its decimal value.
        /// </summary>
        private static string TranslatePrsCode(int code)
        {
            switch (code)
            {
                case 0x0C: return "Flash write error";
                case 0x0D: return "Flash verify error";
                case 0x0F: return "Address too high";
                case 0x10: return "Address too low";
                case 0x1E: return "Wrong S-Header";
                case 0x1F: return "Wrong S-Type";
                case 0x20: return "Product id doesn't match";
                case 0x21: return "End of file error";
                case 0x22: return "Wrong checksum";
                case 0x23: return "End of line missing";
                case 0x24: return "S-Record malformed";
                case 0x25: return "Line length error";
                case 0x28: return "Timeout target";

                case 0x01: return "Line ok";
                case 0x02: return "End of file OK";
                case 0x03: return "Char ok";
                default: return String.Format("Unknown value {0}", code);
            }
        }

        /// <summary>
        /// Builds the Nexus toolbar and adds it at child index 0; the constructor then either moves
        /// it to index 1 or hides it.
        /// </summary>
        private void InitializeComponent()
        {
            this.Toolbar = new System.Windows.Forms.ToolStrip();
            this.NexusButton = new System.Windows.Forms.ToolStripButton();
            this.Toolbar.SuspendLayout();
            this.SuspendLayout();

            this.Toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.Toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.NexusButton} );
            this.Toolbar.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.Toolbar.Location = new System.Drawing.Point(0, 0);
            this.Toolbar.Name = "Toolbar";
            this.Toolbar.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.Toolbar.Size = new System.Drawing.Size(597, 23);
            this.Toolbar.TabIndex = 5;
            this.Toolbar.Text = "toolStrip1";

            this.NexusButton.Image = ((System.Drawing.Image)(Resources.Settings));
            this.NexusButton.ImageTransparentColor = Color.Magenta;
            this.NexusButton.Name = "NexusButton";
            this.NexusButton.Size = new System.Drawing.Size(59, 20);
            this.NexusButton.Text = "Nexus";
            this.NexusButton.Click += new EventHandler(NexusButton_Click);

            this.AutoScaleDimensions = new SizeF(6F,13F);
            this.ClientSize = new Size(597, 432);
            this.Controls.Add(this.Toolbar);
            this.Name = "PowerpcUpdateDialog";
            
            this.Controls.SetChildIndex(this.Toolbar, 0);
            this.Toolbar.ResumeLayout(false);
            this.Toolbar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Yes sends the JEData settings and No sends the JDData settings to the board at the
        /// bootloader base speed. Cancel or closing the box does nothing, and every result goes
        /// only to the log.
        /// </summary>
        private void NexusButton_Click(object sender, EventArgs e)
        {
            DialogResult sel = MessageBox.Show("Nexus enable?", "Nexus", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            // Closing the box returns Cancel, so only an explicit Yes or No goes on to change the
            // channel speed and send a command.
            if (sel != DialogResult.Yes && sel != DialogResult.No) { return; }

            Target.Target t = Data.Net.Targets[0];
            MsgBaseChannel bChan = Data.Com.GetChannel();
            // The channel is switched to the bootloader base speed before the command and is left
            // at that speed afterwards.
            if (bChan is MsgRs232Channel_4A)
            {
                MsgRs232Channel_4A chan4A = (bChan as MsgRs232Channel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate(Data.Set.SerialBtlSpeed);
                chan4A.ChangeBaudrate(bs, Data.Set.SerialBtlConfig.Parity);
            }
            else if (bChan is MsgCanChannel_4A)
            {
                MsgCanChannel_4A chan4A = (bChan as MsgCanChannel_4A);
                BAUDRATE_CODE bs = ComV3.EncodeBaudrate((int)Data.Set.CanBtlBaudrate);
                chan4A.ChangeBaudrate(bs, 0x7F);
            }
            else { LogText(String.Format(" - Bootloader: TODO {0}", bChan.GetType().ToString())); }

            ReplyResult cmd = ReplyResult.OK;
            if (sel == DialogResult.Yes)
            {
                cmd = t.PPC_NexusCtl(Data.Com, t.Settings.JEData);
                if (cmd == ReplyResult.OK) { LOG.Info("Nexus enable: Done"); }
                else if (cmd == ReplyResult.ERROR_PPC_NEXUSUNSUPPORTED) { LOG.Info("Nexus: unsupported"); }
                else if (cmd == ReplyResult.ERROR_PPC_NEXUSERROR) { LOG.Info("Nexus enable: error"); }
                else LOG.Info(String.Format("Nexus enable: error ({0})", cmd));
            }
            else if(sel == DialogResult.No)
            {
                cmd = t.PPC_NexusCtl(Data.Com, t.Settings.JDData);
                if (cmd == ReplyResult.OK) { LOG.Info("Nexus disable: Done"); }
                else if (cmd == ReplyResult.ERROR_PPC_NEXUSUNSUPPORTED) { LOG.Info("Nexus: unsupported"); }
                else if (cmd == ReplyResult.ERROR_PPC_NEXUSERROR) { LOG.Info("Nexus disable: error"); }
                else LOG.Info(String.Format("Nexus disable: error ({0})", cmd));
            }
        }
    }
}
