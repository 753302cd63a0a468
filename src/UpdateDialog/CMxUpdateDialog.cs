/*
 * Checks and reprograms the firmware of every target on a network over a ComV3 link, either from
 * this dialog or headless through ArmUpdate. The constructor compares each device's running
 * version and CRC with the local package and writes a summary to the log, or refuses when the
 * product ID does not match. Clicking OK asks for a downgrade or update password when one is
 * configured, then runs DoUpdate on a background thread. DoUpdate takes every target into its
 * bootloader, optionally raises the serial speed and exchanges keys, checks the product IDs, then
 * erases, downloads and checks each image in turn before restoring the speed and restarting the
 * targets. All steps share one UpdateData that carries the network, the link, the settings, the
 * log and status callbacks, and the final State.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Norlania.Com;
using Target;

namespace UpdateDialog
{
    /// <summary>
    /// Update dialog for the CMx target family, built on BaseUpdateDialog and driven by the shared
    /// static DoUpdate routine.
    /// </summary>
    class CMxUpdateDialog : BaseUpdateDialog
    {
        /// <summary>
        /// Network, link, settings and log callbacks for this dialog, built once in the constructor
        /// and handed to DoUpdate when OK is pressed.
        /// </summary>
        UpdateData Data;

        /// <summary>
        /// Bytes added to each PKG2 frame payload when checking that the frame fits in one
        /// bootloader transfer of BtlDownloadNByte bytes.
        /// </summary>
        const uint BTL_FRAME_ADDR_LEN = 4;

        /// <summary>
        /// Validates the configuration, then fills the log with either a per-target change summary
        /// or an "up to date" list; it never starts the update itself, that waits for the OK
        /// button.
        /// </summary>
        public CMxUpdateDialog(Target.Network net, Target.Network.ConnectResult cr, Norlania.Com.ComV3 com, AppSettings set)
        {            
            // Holds the text of the summary or denial message; it is sent to the log only once it
            // is complete.
            var sb = new System.Text.StringBuilder();

            Data = new UpdateData(net, com, set);
            // Routes the shared log and status callbacks to this dialog's own methods, so DoUpdate
            // can drive the GUI without knowing about the form.
            Data.LogText = new LogTextFunc(LogText);
            Data.LogSetupGui = new LogSetupGuiFunc(LogSetupGui);
            Data.LogRemoveLastLine = new LogRemoveLastLineFunc(LogRemoveLastLine);

            // The handler is wired before the checks below, so it is attached even when a check
            // later returns early.
            OkButton.Click += OkButton_Click;

            // Versions are shown as value/1000 and value%1000 (2015 prints as v2.015), which is
            // only meaningful for DEC1000; any other format shows an error box, asks the
            // application to exit and leaves the constructor.
            for (int i = 0; i < net.Targets.Length; i++)
            {
                if (Data.Net.Targets[i].Settings.VersionFmt != VersionFormat.DEC1000)
                {
                    LOG.Error("Cannot check bootloader by modbus and VersionFmt!=DEC1000");
                    MessageBox.Show("Unable to check bootloader if VersionFmt!=DEC1000.\r\nCheck configuration.", "Config error",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Application.Exit();
                    return;
                }
            }

            for (int i = 0; i < net.Targets.Length; i++)
            {
                // Because of the i==0 test, only the first target's product ID is compared with
                // the package, and only for formats that carry the header; on a mismatch the
                // dialog shows a "not compatible" text and the Denied status and stops.
                if(i==0 && HasDranotraHeader(set.ProjectUpdateFileFormat) && net.Targets[i].ConfData.ProductID != net.Cm4UpdFile.Infos[i].ProductID)
                {
                    sb.AppendFormat("{0} - {1}\r\n\r\n", set.ProjectNames[0], set.ProjectDescriptions[0]);
                    sb.AppendFormat("-----------------------------------------------\r\n");
                    sb.AppendFormat("THIS SOFTWARE IS NOT COMPATIBLE WITH THE DEVICE\r\n");
                    sb.AppendFormat("-----------------------------------------------\r\n");
                    sb.AppendFormat("Product ID is not matching.\r\n");
                    sb.AppendFormat("Please check that installation file and\r\n");
                    sb.AppendFormat("the connected target are correct\r\n\r\n");
                    sb.AppendFormat("Software directory:\r\n{0}", set.StartPath);
                    Data.LogText(sb.ToString());
                    LogSetupGui(UpdateStatusEnum.Denied, false, 0);
                    return;
                }
            }

            bool upgrade = false, reinstall = false;

            // btl is used again further down to decide whether the bootloader message must be
            // logged.
            bool btl = cr.BtlActive();

            // In bootloader mode no application version can be compared, so each target's
            // bootloader release is listed next to the new application version.
            if (cr.BtlActive())
            {
                sb.AppendFormat("TARGET IN BOOTLOAD MODE.\r\n" + 
                                "Program a new software?\r\n\r\n");
                for (int i = 0; i < net.Targets.Length; i++)
                {
                    var newVer = net.Targets[i].LocalVersion;
                    sb.AppendFormat("  {0,-6}    BTL v{1:d3}    New APP v{2}.{3:d3}\r\n",
                        net.Targets[i].Name,
                        net.Targets[i].ConfData.BtlRel, newVer/1000, newVer%1000);
                }
            }
            else
            {
                sb.Length = 0;
                for (int i = 0; i < net.Targets.Length; i++)
                {
                    ushort newVer = net.Targets[i].LocalVersion;
                    ushort oldVer = net.Targets[i].ConfData.AplRel;

                    uint newCrc = net.Targets[i].LocalCrc;
                    uint oldCrc = net.Targets[i].ConfData.AplCrc;

                    // The "update is required" heading is written once, before the first target's
                    // row.
                    if (i == 0)
                        sb.AppendFormat("PLEASE NOTE: A software update is required\r\n" +
                        "to use this version of NORLANIA\r\n");
                    // Versions are compared first: a different version sets upgrade, an equal
                    // version with a different CRC sets reinstall, and a target with both equal is
                    // listed as [OK]. For example, 2010 against 2015 is an upgrade, while 2015
                    // against 2015 with CRC 1A2B against 3C4D is a reinstall.
                    if (newVer != oldVer)
                    {
                        upgrade = true;
                        sb.AppendFormat("  {0,-6}    Current v{1}.{2:d3}  ->  New version v{3}.{4:d3}\r\n",
                            net.Targets[i].Name,
                            oldVer / 1000, oldVer % 1000,
                            newVer / 1000, newVer % 1000);
                    }
                    else if (newCrc != oldCrc)
                    {
                        reinstall = true;
                        sb.AppendFormat("  {0,-6}    v{1}.{2:d3}:  Current crc={3:X4} -> New crc={4:X4}\r\n",
                            net.Targets[i].Name,
                            oldVer / 1000, oldVer % 1000,
                            oldCrc, newCrc);
                    }
                    else
                    {
                        sb.AppendFormat("  {0,-6}    V{1}.{2:d3}:  Crc={3:X4} [OK]\r\n",
                            net.Targets[i].Name,
                            oldVer / 1000, oldVer % 1000,
                            net.Targets[i].ConfData.AplCrc);
                    }
                }
            }

            // The summary is logged when at least one target is in bootloader mode or differs;
            // otherwise a short list of the current versions and CRCs is written instead.
            if (btl || upgrade || reinstall)
            {
                Data.LogText(sb.ToString());
            }
            else
            {
                Data.LogText(String.Format("Targets are updated:\r\n"));
                for (int i = 0; i < net.Targets.Length; i++)
                {
                    ushort rel = net.Targets[i].ConfData.AplRel;
                    Data.LogText(String.Format("  {0,-6}    V{1}.{2:d3}:  Crc={3:X4}\r\n",
                        net.Targets[i].Name,
                        rel / 1000, rel % 1000,
                        net.Targets[i].ConfData.AplCrc));
                }
            }
        }

        /// <summary>
        /// True for the package formats whose header carries a product ID per target; both the
        /// constructor and DoUpdate call it before comparing product IDs.
        /// </summary>
        static bool HasDranotraHeader(UpdateFileFormat fmt)
        {
            return (fmt == UpdateFileFormat.SPKG || fmt == UpdateFileFormat.PKG2);
        }

        /// <summary>
        /// Decides which password, if any, must be entered, then starts the update. Cancelling a
        /// password dialog or typing a wrong password returns without touching the targets.
        /// </summary>
        void OkButton_Click(object sender, EventArgs e)
        {
            bool reqDownPwd=false;
            var sb = "";
            // A target whose package version is lower than its running version counts as a
            // downgrade, for example 2015 -> 2010; its raw numbers are added to the text shown in
            // the password prompt.
            for (int i = 0; i < Data.Net.Targets.Length; i++)
            {
                var nv = Data.Net.Targets[i].LocalVersion;
                var ov = Data.Net.Targets[i].ConfData.AplRel;
                if (nv < ov)
                {
                    reqDownPwd = true;
                    sb += String.Format("{0}:\t{1} -> {2}", Data.Net.Targets[i].Name, ov, nv);
                }
            }

            if (reqDownPwd)
            {
                // The downgrade password is asked only when one is configured. Without one,
                // reqDownPwd is cleared, so a downgrade falls through to the ordinary update
                // password check below.
                if (!String.IsNullOrEmpty(Data.Set.ProjectDowngradePassword))
                {
                    var pwdForm = new PwdForm(Data.Set, "Downgrade password", 
                        "Please insert the password needed for the programmin an older release\r\n" + sb, PwdMode.ASK_STRING, "");
                    if (pwdForm.ShowDialog() != DialogResult.OK)
                        return;
                    if (pwdForm.GetValueString() != Data.Set.ProjectDowngradePassword)
                    {
                        MessageBox.Show("Password is wrong, cannot program device\r\nPlease check password and try again.",
                            "PASSWORD WRONG", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LOG.Error("Update password mismatch, stop");
                        return;
                    }
                }
                else
                {
                    reqDownPwd = false;
                }
            }
            // The update password is skipped after a correct downgrade password, so at most one
            // password is asked per click.
            if(!reqDownPwd && !String.IsNullOrEmpty(Data.Set.ProjectUpdatePassword))
            {
                var pwdForm = new PwdForm(Data.Set, "Update password",
                        "Please insert the password needed for the update procedure", PwdMode.ASK_STRING, "");

                if (pwdForm.ShowDialog() != DialogResult.OK)
                    return;

                if (pwdForm.GetValueString() != Data.Set.ProjectUpdatePassword)
                {
                    MessageBox.Show("Password is wrong, cannot program device\r\nPlease check password and try again.",
                        "PASSWORD WRONG", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    LOG.Error("Update password mismatch, stop");
                    return;
                }
            }
            // The update runs on a background thread so the dialog stays responsive, and
            // IsBackground keeps that thread from holding the process open when the application
            // exits.
            var th = new Thread(() => DoUpdate(Data));
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Runs the same update with no dialog: log text goes to LOG.Info with line breaks removed,
        /// the call blocks until DoUpdate returns, and the State stored in the UpdateData is
        /// returned.
        /// </summary>
        public static UpdateStatusEnum ArmUpdate(Target.Network net, ComV3 com, AppSettings set)
        {
            var data = new UpdateData(net, com, set);
            data.LogText = delegate (string s) { LOG.Info(s.Replace("\r\n", "")); };
            DoUpdate(data);
            return data.State;
        }

        /// <summary>
        /// Performs the whole update as a series of steps in a fixed order. Every failure logs a
        /// message, reports Failed and returns at once, leaving the targets in whatever mode they
        /// had reached, including the bootloader.
        /// </summary>
        static void DoUpdate(UpdateData d)
        {

            d.LogSetupGui(UpdateStatusEnum.InProgress, false, 0);
            d.LogText("\r\nUPDATING:\r\n");

            // The link is reinitialised first; if that fails, nothing has been sent to any target.
            if (!d.Com.ReInit())
            {
                d.LogText("Unable to init comunication");
                LOG.Error("Unable to init comunication");
                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }

            ReplyResult r;

            // The start time is used to report the total duration on success.
            var t0 = DateTime.Now;

            // On a serial link the local port is first set to the normal operating speed, which is
            // the speed the targets are expected to answer at before any switch.
            if (d.Com.IsSerial())
            {
                var baud = Norlania.Com.ComV3.EncodeBaudrate(d.Set.SerialSpeed);
                d.Com.ChangeBaudrate(baud);
            }

            #region Check before upgrade

            // verOld holds each target's release before the update, and tcOld its TargetConf2
            // data; both are indexed like Net.Targets.
            var verOld = new ushort[d.Net.Targets.Length];
            var tcOld = new TargetConf2Data[d.Net.Targets.Length];

            bool isApp = false;
            // With TargetConf2, the device reports directly whether its bootloader is running.
            // isApp becomes true if at least one target is still running its application.
            if (d.Set.WorkingUseTCfg2)
            {
                for (int i = 0; i < verOld.Length; i++)
                {
                    r = d.Net.Targets[i].TargetConf2(d.Com, out tcOld[i]);
                    if (r != ReplyResult.OK)
                    {
                        d.LogText(String.Format("Unable to read TargetConf2 data ({0})", r));
                        LOG.Error(String.Format("{0}: TargetConf2 (a) error {1}", d.Net.Targets[i].Name, r));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }
                    verOld[i] = tcOld[i].AplRel;

                    if (!tcOld[i].BtlRunning)
                        isApp = true;
                }
            }
            else
            {
                // Update from BTL or from AplV1000
                bool mixedVer = false;
                // Without TargetConf2, the release register tells the mode: values below 1000 are
                // bootloader releases and 1000 or more are application versions. mixedVer is set
                // when any target's value differs from the first one.
                for (int i = 0; i < verOld.Length; i++)
                {
                    r = d.Net.Targets[i].Modbus_ReadHolding(d.Com,
                        d.Set.Targets[i].RelMdbRegister, out verOld[i]);
                    if (r != ReplyResult.OK)
                    {
                        d.LogText(String.Format("Unable to read version ({0})", r));
                        LOG.Error(String.Format("{0}: ReadRelease1 error {1}", d.Net.Targets[i].Name, r));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }
                    if (i > 0 && verOld[i] != verOld[0])
                        mixedVer = true;
                    if (verOld[i] >= 1000)
                        isApp = true;
                }
                // With mixed versions every value is logged; otherwise the first target's value is
                // logged as a bootloader release (e.g. V005) or as an application version (e.g.
                // V2.015).
                if (mixedVer)
                {
                    d.LogText(" - Warning ");
                    for (int i = 0; i < verOld.Length; i++)
                    {
                        d.LogText(String.Format("{0}:V{1:d4}, ", d.Net.Targets[i].Name, verOld[i]));
                    }
                    d.LogText("\r\n");
                }
                else if (verOld[0] < 1000)
                    d.LogText(String.Format(" - Updating from Bootloader V{0:d3}\r\n", verOld[0]));
                else
                    d.LogText(String.Format(" - Updating from V{0}.{1:d3}\r\n", verOld[0] / 1000, verOld[0] % 1000));
            }

            #endregion

            #region Enter in bootloader if needed

            // The reboot into service mode covers the whole network, so it is done once even when
            // only one target runs its application. Communication is then reinitialised with
            // Application.DoEvents as the callback.
            if (isApp)
            {
                d.LogText(" - Entering service mode ... ");

                // The extra reboot flag is set only when both TargetConf2 and GoBoot are enabled
                // in the settings.
                var ss = d.Set.WorkingUseTCfg2 && d.Set.WorkingUseGoBoot;
                string token;
                r = d.Net.Reboot(d.Com, true, ss, out token);
                if (r != ReplyResult.OK)
                {
                    d.LogText(String.Format("Service refuse ({0}, {1})", token, r));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }

                d.LogText("OK\r\n");

                if (!d.Net.ReinitAfterReboot(d.Com, 0, false, Application.DoEvents))
                {
                    d.LogText("Unable to reinit comunication");
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
            }

            // Baudrate for update
            if (d.Set.SerialSpeed != d.Set.SerialBtlHiSpeed && d.Com.IsSerial())
            {
                d.LogText(" - Switching to fast baudrate ... ");
                var baud = Norlania.Com.ComV3.EncodeBaudrate(d.Set.SerialBtlHiSpeed);
                r = d.Net.ChangeBaudrate(d.Com, baud);
                if (r != ReplyResult.OK)
                {
                    d.LogText(String.Format("Can't switch ({0})", r));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
                Thread.Sleep(100);
                d.LogText("OK\r\n");
            }

            #endregion

            #region Key exchange and resume data

            // verSel receives the release read in bootloader mode and pid the product ID; both are
            // filled again here, after the reboot.
            var verSel = new ushort[d.Net.Targets.Length];
            var pid = new ushort[d.Net.Targets.Length];

            // TargetConf2 is read a second time so the code can confirm that every target is now
            // in its bootloader. A target still running its application stops the update.
            if (d.Set.WorkingUseTCfg2)
            {
                for (int i = 0; i < verOld.Length; i++)
                {
                    r = d.Net.Targets[i].TargetConf2(d.Com, out tcOld[i]);
                    if (r != ReplyResult.OK)
                    {
                        d.LogText(String.Format("Unable to read TargetConf2 data ({0})", r));
                        LOG.Error(String.Format("{0}: TargetConf2 (b) error {1}", d.Net.Targets[i].Name, r));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }

                    if (!tcOld[i].BtlRunning)
                    {
                        d.LogText("Application still running after REBOOT_AND_STAY (" + d.Set.Targets[i].Name + ")");
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }

                    verSel[i] = tcOld[i].BtlRel;
                    pid[i] = tcOld[i].ProductID;

                    // Key exchange
                    switch (d.Set.WorkingComCryptoMode)
                    {
                        case ComV3.CryptoMode.NONE:
                            break;
                        case ComV3.CryptoMode.AES128_DH:
                            {
                                var localDhKey = d.Com.GenerateLocalKeyPair((uint)i);
                                var keyCmd = Target.Target.TargetCmdType.EXCHANGE_KEYS_32;
                                byte[] targetKey;
                                r = d.Net.Targets[i].TargetCmd(d.Com, keyCmd, 0, localDhKey, out targetKey);
                                if (r != ReplyResult.OK)
                                {
                                    d.LogText("Can't exchange keys (" + d.Set.Targets[i].Name + " refuse)");
                                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                                    LOG.Error(String.Format("Unable to exchange keys, stop ({0})", r));
                                    return;
                                }
                                d.Com.ComputeSharedKey((uint)i, targetKey);
                            }
                            break;
                        case ComV3.CryptoMode.AES128_EC:
                            {
                                var localDhKey = d.Com.GenerateLocalKeyPair((uint)i);
                                var keyCmd = Target.Target.TargetCmdType.EXCHANGE_KEYS_512;
                                byte[] targetKey;
                                r = d.Net.Targets[i].TargetCmd(d.Com, keyCmd, 0, localDhKey, out targetKey);
                                if (r != ReplyResult.OK)
                                {
                                    d.LogText("Can't exchange keys (" + d.Set.Targets[i].Name + " refuse)");
                                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                                    LOG.Error(String.Format("Unable to exchange keys, stop ({0})", r));
                                    return;
                                }
                                d.Com.ComputeSharedKey((uint)i, targetKey);
                            }
                            break;
                    }
                }
            }
            else
            {
                // The register path reads the release and product ID registers. A release of 1000
                // or more means the target is still running its application, so the update stops.
                for (int i = 0; i < verOld.Length; i++)
                {
                    r = d.Net.Targets[i].Modbus_ReadHolding(d.Com,
                        d.Set.Targets[i].RelMdbRegister, out verSel[i]);
                    if (r != ReplyResult.OK)
                    {
                        d.LogText(String.Format("Unable to read version ({0})", r));
                        LOG.Error(String.Format("{0}: ReadRelease2 error {1}", d.Net.Targets[i].Name, r));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }
                    r = d.Net.Targets[i].Modbus_ReadHolding(d.Com,
                        d.Set.Targets[i].PidMdbRegister, out pid[i]);
                    if (r != ReplyResult.OK)
                    {
                        d.LogText(String.Format("Unable to product-id ({0})", r));
                        LOG.Error(String.Format("{0}: ReadPid error {1}", d.Net.Targets[i].Name, r));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }
                    if (verSel[i] >= 1000)
                    {
                        d.LogText(String.Format("Can't switch ({0} refuse)", d.Set.Targets[i].Name));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }
                }

            }


            // Check product id
            if (HasDranotraHeader(d.Set.ProjectUpdateFileFormat))
            {
                for (int i = 0; i < d.Net.Targets.Length; i++)
                {
                    var pidFile = d.Net.Cm4UpdFile.Infos[i].ProductID;
                    if (pid[i] != pidFile)
                    {
                        LOG.Error(String.Format("CMx: wrong product ID, local={0}{1} - remote={2}{3}",
                            (char)(pidFile >> 8), (char)(pidFile & 0xff),
                            (char)(pid[i] >> 8), (char)(pid[i] & 0xff)));
                        d.LogText(String.Format("WRONG PRODUCT-ID (allowed '{0}{1}')",
                            (char)(pidFile >> 8), (char)(pidFile & 0xff)));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }
                }
            }

            #endregion

            // Validate frame size for frame-oriented targets (PKG2)
            if (d.Net.Cm4UpdFile.FrameOriented)
            {
                ushort maxBytes = (ushort)d.Com.BtlDownloadNByte;
                for (int i = 0; i < verOld.Length; i++)
                {
                    uint needed = d.Net.Cm4UpdFile.MaxPayloadLen[i] + BTL_FRAME_ADDR_LEN;
                    if (needed > maxBytes)
                    {
                        d.LogText(String.Format("Package frame too long for this channel ({0}+{1} > {2}, {3})",
                            d.Net.Cm4UpdFile.MaxPayloadLen[i], BTL_FRAME_ADDR_LEN, maxBytes, d.Net.Targets[i].Name));
                        LOG.Error(String.Format("{0}: PKG2 frame {1}+{2} exceeds BtlDownloadNByte {3}",
                            d.Net.Targets[i].Name, d.Net.Cm4UpdFile.MaxPayloadLen[i], BTL_FRAME_ADDR_LEN, maxBytes));
                        d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                        return;
                    }
                }
            }

            #region Flash cycle

            // Targets are erased, programmed and checked one at a time, so a failure partway
            // leaves the earlier targets already programmed.
            for (int i = 0; i < verOld.Length; i++)
            {
                string targetName = d.Net.Targets[i].Name;
                var settings = d.Net.Targets[i].Settings;
                uint imageSize = d.Net.Cm4UpdFile.ImagesLength[i];
                // The chunk size is the channel maximum, or the largest payload for PKG2, so that
                // each PKG2 block goes out in one send.
                ushort chunkBytes = (ushort)(d.Com.BtlDownloadNByte);
                if (d.Net.Cm4UpdFile.FrameOriented)
                {
                    chunkBytes = (ushort)(d.Net.Cm4UpdFile.MaxPayloadLen[i]);
                }

                // Clear flash
                d.LogText(String.Format(" - Erasing target '{0}' ... ", targetName));
                // The chunk size and image length are passed halved with integer division: a
                // 256-byte chunk becomes 128, and an image of 65537 bytes becomes 32768. The
                // target's own erase timeout comes from its settings.
                r = d.Net.Targets[i].BTL_StartDownload(d.Com,
                    (ushort)(chunkBytes / 2), imageSize / 2, settings.FlashEraseTimeoutMs);
                if (r != ReplyResult.OK)
                {
                    d.LogText(String.Format("Error '{0}'", r));
                    LOG.Error(String.Format("{0}: Erase error {1}", targetName, r));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }

                Thread.Sleep(100);
                d.LogText("OK\r\n");

                // Write flash
                d.LogText(String.Format(" - Downloading '{0}' ... ", targetName));
                d.LogSetupGui(UpdateStatusEnum.InProgress, true, 0);

                // downAllByte counts the bytes written so far; lastDownPerc keeps the percentage
                // last shown, so the GUI and the log update only when that number changes.
                int downAllByte = 0;
                int lastDownPerc = 0;
                uint check32;

                if (d.Net.Cm4UpdFile.FrameOriented)
                {
                    // PKG2 frame-oriented download
                    var blocks = d.Net.Cm4UpdFile.Blocks[i];
                    // Each PKG2 block is sent in order to its own address. Progress counts
                    // FlashByteLen, not the payload length.
                    for (int b = 0; b < blocks.Count; b++)
                    {
                        var block = blocks[b];

                        ushort nConf;
                        r = d.Net.Targets[i].BTL_SendDownload(d.Com,
                            block.Address, block.Payload, 0, (ushort)block.Payload.Length, out nConf);
                        if (r != ReplyResult.OK)
                        {
                            d.LogText(String.Format("Error '{0}'", r));
                            LOG.Error(String.Format("{0}: Program error {1} (addr=0x{2:x8} len={3})",
                                targetName, r, block.Address, block.Payload.Length));
                            d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                            return;
                        }

                        downAllByte += (int)block.FlashByteLen;
                        // The product is computed in int, and the percentage is capped at 100. For
                        // example, 3000 bytes written of a 12000-byte image gives 25.
                        int perc = (int)((100 * downAllByte) / imageSize);
                        if (perc > 100) perc = 100;
                        if (perc != lastDownPerc)
                        {
                            d.LogSetupGui(UpdateStatusEnum.InProgress, true, perc);
                            lastDownPerc = perc;
                            // The last log line is removed and written again, so the percentage
                            // updates in place instead of adding a line for each step.
                            d.LogRemoveLastLine();
                            d.LogText(String.Format(" - Downloading '{0}' ... {1}%", targetName, lastDownPerc));
                            Application.DoEvents();
                        }
                    }
                }
                else
                {
                    // Raw binary download with hole skipping
                    byte[] image = d.Net.Cm4UpdFile.Images[i];
                    uint allocUnit = (uint)d.Net.Targets[i].MachineArch.AllocationUnit;

                    uint s = 0;
                    while (s < image.Length)
                    {
                        // The last chunk is clipped to the image. With a 256-byte chunk and a
                        // 600-byte image, the third chunk runs from 512 to 599, so nSend is 88.
                        uint end = s + (chunkBytes - 1u);
                        if (end >= image.Length) end = (uint)(image.Length - 1);
                        bool empty = true;
                        for (uint k = s; k <= end; k++)
                        {
                            if (image[k] != 0xFF)
                            {
                                empty = false;
                                break;
                            }
                        }
                        if (!empty)
                        {
                            ushort nConf;
                            ushort nSend = (ushort)(end - s + 1);
                            // The flash address is FlashStart plus the byte offset divided by the
                            // allocation unit. With a unit of 2, offset 512 goes to
                            // FlashStart+256.
                            uint itemCount = s / allocUnit;
                            r = d.Net.Targets[i].BTL_SendDownload(d.Com, settings.FlashStart + itemCount, image, s, nSend, out nConf);
                            if (r != ReplyResult.OK)
                            {
                                d.LogText(String.Format("Error '{0}'", r));
                                LOG.Error(String.Format("{0}: Program error {1} (start=0x{2:x4} len={3})", targetName, r, s, nSend));
                                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                                return;
                            }
                            downAllByte += nSend;
                            int perc = (int)((100 * downAllByte) / imageSize);
                            if (perc > 100) perc = 100;
                            if (perc != lastDownPerc)
                            {
                                d.LogSetupGui(UpdateStatusEnum.InProgress, true, perc);
                                lastDownPerc = perc;
                                d.LogRemoveLastLine();
                                d.LogText(String.Format(" - Downloading '{0}' ... {1}%", targetName, lastDownPerc));
                                Application.DoEvents();
                            }
                        }
                        s += chunkBytes;
                    }
                }

                // The progress bar is turned off and set to 100 whether or not the last chunk
                // reached 100.
                d.LogSetupGui(UpdateStatusEnum.InProgress, false, 100);

                // Check validity
                r = d.Net.Targets[i].BTL_ComputeCrc(d.Com, 750, out check32);
                if (r != ReplyResult.OK)
                {
                    d.LogText(String.Format(" CRC error '{0}'", r));
                    LOG.Error(String.Format("{0}: CRC check error {1}", targetName, r));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }

                switch (d.Net.Targets[i].Settings.FlashChkType)
                {
                    case FirmwareChkType.Chk16:
                    case FirmwareChkType.Crc16:
                        d.LogText(String.Format(" [CRC={0:X4}]  OK\r\n", check32));
                        break;
                    case FirmwareChkType.Chk32:
                    case FirmwareChkType.Crc32:
                    case FirmwareChkType.Chk32_Auto:
                        d.LogText(String.Format(" [CRC={0:X8}]  OK\r\n", check32));
                        break;
                    default:
                        d.LogText("\r\n\r\n");
                        break;
                }
            }

            #endregion

            #region Restore baudrate

            // Set baudrate for normal operation
            if (d.Set.SerialSpeed != d.Set.SerialBtlHiSpeed && d.Com.IsSerial())
            {
                d.LogText(" - Switching to standard baudrate ... ");
                var baud = Norlania.Com.ComV3.EncodeBaudrate(d.Set.SerialSpeed);
                r = d.Net.ChangeBaudrate(d.Com, baud);
                if (r != ReplyResult.OK)
                {
                    d.LogText(String.Format("Can't switch ({0})", r));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
                Thread.Sleep(100);
                d.LogText("OK\r\n");
            }

            #endregion
         
            #region Reboot

            d.LogText(" - Restarting ... ");

            // Targets are finalised from the last to the first. A target whose package entry has
            // CrcBlock set gets 0xff as its block CRC byte, and any other target gets 0.
            for (int i = verOld.Length - 1; i >= 0; i--)
            {
                byte blockCrc = 0;
                if (d.Net.Cm4UpdFile.Infos[i].CrcBlock)
                    blockCrc = 0xff;
                r = d.Net.Targets[i].BTL_EndCmd(d.Com, 750, blockCrc);
                if (r != ReplyResult.OK)
                {
                    d.LogText(String.Format("Unable to finalize update ({0}, {1})", d.Net.Targets[i].Name, r));
                    LOG.Error(String.Format("{0}: END update error {1}", d.Net.Targets[i].Name, r));
                    d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                    return;
                }
            }

            d.LogText("OK\r\n");

            // After the final restart, communication must be re-established, or the update is
            // reported as failed even though every image is already written.
            if (!d.Net.ReinitAfterReboot(d.Com, 0, false, Application.DoEvents))
            {
                d.LogText(String.Format("Unable to restart comunication"));
                d.LogSetupGui(UpdateStatusEnum.Failed, false, 0);
                return;
            }

            #endregion

            // The version shown in the final message comes from the first package entry only,
            // formatted as rel/1000 and rel%1000, for example V2.015.
            var tEnd = DateTime.Now - t0;

            var rel = d.Net.Cm4UpdFile.Infos[0].RelNumber;

            d.LogText("\r\n\r\n------------\r\n");
            d.LogText(String.Format("UPDATED TO V{0}.{1:d3}   ({2:f2}sec)\r\n", rel / 1000, rel % 1000, tEnd.TotalSeconds));
            LOG.Info(String.Format("Update ok (V{0}.{1:d3}, {2:f2}sec)\r\n", rel / 1000, rel % 1000, tEnd.TotalSeconds));
            d.LogSetupGui(UpdateStatusEnum.Success, false, 0);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CMxUpdateDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.ClientSize = new System.Drawing.Size(624, 441);
            this.Name = "CMxUpdateDialog";
            this.ResumeLayout(false);

        }
    }
}
