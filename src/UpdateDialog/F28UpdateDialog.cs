/*
 * Checks whether each configured board needs new firmware, asks for any configured password, then
 * programs target 0 through a Modbus flasher handshake on a background thread. The constructor
 * compares every target's local release and CRC with the board's configured data and writes a
 * message into the dialog. The OK handler checks the downgrade or update password and starts
 * DoUpdate. DoUpdate writes and polls holding register 1 to step the target through SYN, CRC/SIGN
 * readout, erase (SOH), chunked programming (STX), ETX, verification and EOT. All steps share one
 * UpdateData holding Net, Com, Set and the logging delegates; F28Update runs the same sequence
 * synchronously without the dialog.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Norlania.Com;
using Target;
using static Norlania.Com.ComDebug;


namespace UpdateDialog
{
    class F28UpdateDialog : BaseUpdateDialog
    {
        UpdateData Data;


        public F28UpdateDialog(Target.Network net, Target.Network.ConnectResult cr, Norlania.Com.ComV3 com, AppSettings set)
        {
            // Points the UpdateData logging delegates at this dialog's log methods, so text and
            // progress written by DoUpdate on the worker thread appear in this dialog.
            Data = new UpdateData(net, com, set);
            Data.LogText = LogText;
            Data.LogSetupGui = LogSetupGui;
            Data.LogRemoveLastLine = LogRemoveLastLine;

            OkButton.Click += OkButton_Click;

            StringBuilder txt = new StringBuilder();
            bool try_update = false;
            bool btl_active = false;
            bool crc_up = false;

            for (int i = 0; i < net.Targets.Length; i++)
            {
                // Releases are printed as value/1000 and value%1000, so every target must use
                // DEC1000; one target in another format exits the application.
                if(Data.Net.Targets[i].Settings.VersionFmt!=VersionFormat.DEC1000)
                { 
                    LOG.Error("Cannot check bootloader by modbus and VersionFmt!=DEC1000");
                    MessageBox.Show("Unable to check bootloader if VersionFmt!=DEC1000.\r\nCheck configuration.", "Config error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }

                // cr.BtlActive() does not depend on i, so when the board is in bootloader mode
                // every target gets a bootloader line and the header is added once, at target 0.
                if (cr.BtlActive())
                {
                    btl_active = true;
                    if (i == 0) txt.AppendFormat("TARGET IN BOOTLOAD MODE.\r\nProgram a new software?\r\n\r\n");
                    txt.AppendFormat(" - Board release:\tNONE (V{0:d3} bootloader)\r\n", net.Targets[i].ConfData.BtlRel);
                }
                else
                {
                    ushort local_rel = net.Targets[i].LocalVersion;
                    ushort conf_rel = net.Targets[i].ConfData.AplRel;
                    if (local_rel != conf_rel)
                    {
                        try_update = true;
                        // Clears any text gathered from earlier targets, and the break below stops
                        // at the first release mismatch, so the message describes only that
                        // target. The header is added only when that target is the first one.
                        // Example: conf_rel 2015 and local_rel 2016 print "V2.015 (remote)" and
                        // "V2.016 (local)".
                        txt.Length = 0;
                        if (i == 0) txt.AppendFormat("PLEASE NOTE: A software update is required\r\nto use this version of NORLANIA\r\n\r\n");
                        txt.AppendFormat(" - Board release:\tV{0}.{1:d3} (remote)\r\n", conf_rel / 1000, conf_rel % 1000);
                        txt.AppendFormat(" - New release:\t\tV{0}.{1:d3} (local)\r\n", local_rel / 1000, local_rel % 1000);

                        break;
                    }

                    uint crc_loc = net.Targets[i].LocalCrc;
                    uint crc_conf = net.Targets[i].ConfData.AplCrc;
                    if (crc_loc != crc_conf)
                    {
                        // Same release but a different application CRC; the header is written once
                        // at target 0, and every differing target then adds its own CRC line.
                        if (i == 0)
                        {
                            txt.Length = 0;
                            txt.AppendFormat("PLEASE NOTE: This version of NORLANIA \r\nrequire to update board.\r\n\r\n");
                            txt.AppendFormat("Updating release: V{0}.{1:d3}\r\n\r\n", conf_rel / 1000, conf_rel % 1000);
                            txt.AppendFormat("** DEVELOPMENT RELEASE ** (only crc change)\r\n");
                        }
                        txt.AppendFormat("  - {0}:  Rem_Crc={1:X4}  -  Loc_CRC={2:X4}\r\n",net.Targets[i].Name, crc_conf, crc_loc);
                        crc_up = true;
                    }
                }
            }

            // Any mismatch or bootloader state shows the collected message and skips the
            // up-to-date listing below.
            if(btl_active || try_update || crc_up)
            {
                LogText(txt.ToString());
                return;
            }

            // The up-to-date line shows the release of target 0 only, followed by the CRC of every
            // target.
            ushort remote_rel = net.Targets[0].ConfData.AplRel;
            LogText(string.Format("Target up to date:  V{0}.{1:d3}\r\n", remote_rel / 1000, remote_rel % 1000));
            for(int i=0; i<net.Targets.Length;i++)
            {
                LogText(string.Format("  - {0}:  Crc={1:X4}\r\n", net.Targets[i].Name, net.Targets[i].ConfData.AplCrc));
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            bool req_password = false;
            string desc = "";
            // A downgrade is any target whose local release is lower than the release on the
            // board. Each one adds "name: remote -> local" to the prompt text.
            for (int i = 0; i < Data.Net.Targets.Length; i++)
            {
                ushort loc = Data.Net.Targets[i].LocalVersion;
                ushort rem = Data.Net.Targets[i].ConfData.AplRel;

                if(loc<rem)
                {
                    req_password = true;
                    desc += string.Format("{0}:\t{1} -> {2}", Data.Net.Targets[i].Name, rem, loc);
                }
            }

            if (req_password)
            {
                // The downgrade password is asked only if one is configured. Otherwise
                // req_password is cleared, so the update password check below applies instead. A
                // confirmed downgrade skips the update password.
                if (!string.IsNullOrEmpty(Data.Set.ProjectDowngradePassword))
                {
                    PwdForm f = new PwdForm(Data.Set, "Downgrade password", "Please insert the password needed for the programmin an older release\r\n" + desc, PwdMode.ASK_STRING, "");
                    if (f.ShowDialog() != DialogResult.OK) return;
                    if (f.GetValueString() != Data.Set.ProjectDowngradePassword)
                    {
                        MessageBox.Show("Password is wrong, cannot program device\r\nPlease check password and try again.", "PASSWORD WRONG", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LOG.Error("Update password mismatch, stop");
                        return;
                    }
                }
                else req_password = false;
            }

            

            if(!req_password && !string.IsNullOrEmpty(Data.Set.ProjectUpdatePassword))
            {
                PwdForm f = new PwdForm(Data.Set, "Update password", "Please insert the password needed for the update procedure", PwdMode.ASK_STRING, "");
                if (f.ShowDialog() != DialogResult.OK) return;
                if (f.GetValueString() != Data.Set.ProjectUpdatePassword)
                {
                    MessageBox.Show("Password is wrong, cannot program device\r\nPlease check password and try again.", "PASSWORD WRONG", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    LOG.Error("Update password mismatch, stop");
                    return;
                }
            }

            // DoUpdate blocks on Modbus traffic and sleeps, so it runs off the UI thread.
            // IsBackground lets the process end without waiting for it.
            Thread th = new Thread(() => DoUpdate(Data));
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Words exchanged through holding register 1. For each phase, the high byte is the phase
        /// code. The low byte repeats it for a command, or is 0x06 for an acknowledge and 0x15 for
        /// a negative reply.
        /// </summary>
        enum F28Codes : int
        {
            CMD_SYN = 0x1616,
            SYN_ACK = 0x1606,
            SYN_NAK = 0x1615,
            NAK_NAK = 0x1515,

            CMD_SOH = 0x0101,
            SOH_ACK = 0x0106,
            SOH_NAK = 0x0115,

            CMD_STX = 0x0202,
            STX_ACK = 0x0206,
            STX_NAK = 0x0215,

            CMD_ETX = 0x0303,
            ETX_ACK = 0x0306,
            ETX_NAK = 0x0315,

            CMD_EOT = 0x0404,
            EOT_ACK = 0x0406,
            EOT_NAK = 0x0415,


            CMD_WAIT = 0xABCD,
            ERR_TOUT = 0xCDEF,
            COM_OK = 0xEF01,
        }


        /// <summary>
        /// Runs the full flasher sequence synchronously on the caller's thread, sends log text to
        /// LOG with line breaks removed, and returns the State left in the UpdateData.
        /// </summary>
        public static UpdateStatusEnum F28Update(Target.Network net, Norlania.Com.ComV3 com, AppSettings set)
        {
            UpdateData d = new UpdateData(net, com, set);
            d.LogText = (string s)=> LOG.Info(s.Replace("\r\n", ""));
            F28UpdateDialog.DoUpdate(d);
            return d.State;
        }
        
        
        /// <summary>
        /// Words per programming chunk, which is 496 bytes. The same figure converts the byte count
        /// into the block index that the target reports.
        /// </summary>
        const byte ChunkWordSize = 248;

        /// <summary>
        /// Any failing step sets Failed and returns at once, with no retry. All traffic after
        /// ReInit goes to Targets[0] only.
        /// </summary>
        static void DoUpdate(UpdateData d)
        {
            d.LogSetupGui(UpdateStatusEnum.InProgress, false, 0);
            d.LogText("\r\nENTER FLASHER:\r\n");

            string err;
            DateTime start = DateTime.Now;

            if (!d.Com.ReInit())
            {
                err = "Unable to init comunication";
                d.LogText(err);
                LOG.Error(err);
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            d.LogText(" - Entering flasher mode ... ");
            // Writing 0xCACA to register 0x19 asks the target to enter flasher mode. From then on
            // the target signals through register 1.
            ReplyResult rep = d.Net.Targets[0].Modbus_WriteReg6(d.Com, 0x19, 0xCACA, 0);
            if (rep != ReplyResult.OK)
            {
                err = string.Format("Cannot enter flasher mode ({0})", rep);
                d.LogText(err);
                LOG.Error(err);
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }
            d.LogText("OK\r\n");
            // Polls register 1 up to 20 times, 100 ms apart, until the target shows CMD_SYN.
            if (!FWU_WaitCommand(d, F28Codes.CMD_SYN, 20))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            // After SYN_ACK, register 1 is read as the board's CRC. It is acknowledged again, and
            // register 1 is then read as the signature.
            if (!FWU_SendCommand(d, F28Codes.SYN_ACK))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            ushort crc = 0;
            if (!FWU_GetCommand(d, out crc, "CRC"))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            if (!FWU_SendCommand(d, F28Codes.SYN_ACK))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            ushort sign = 0;
            if (!FWU_GetCommand(d, out sign, "SIGN"))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            // The board already holds an image with the file's header CRC and signature, so
            // erasing and programming are skipped. Unlike the end of programming, no EOT_ACK is
            // awaited here.
            if (crc == d.Net.F28UpdFile.Head.Crc && sign == d.Net.F28UpdFile.Head.Sign)
            {
                d.LogText(string.Format("NO UPDATE REQUIRED: CRC=0x{0:X4}, SIGN=0x{1:X4}\r\n", crc, sign));
                if (!FWU_SendCommand(d, F28Codes.CMD_EOT))
                {
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return;
                }
                d.LogSetupGui(UpdateStatusEnum.Success, false);
                return;
            }



            d.LogText("\r\nERASING:\r\n");
            if (!FWU_SendCommand(d, F28Codes.CMD_SOH))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }
            // Waits 500 ms after requesting the erase before polling up to 20 times for SOH_ACK.
            Thread.Sleep(500);

            if (!FWU_WaitCommand(d, F28Codes.SOH_ACK, 20))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }


            d.LogText("\r\nPROGRAMMING:\r\n");
            if (!FWU_SendCommand(d, F28Codes.CMD_STX))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            if (!FWU_WaitCommand(d, F28Codes.STX_ACK, 10))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }




            // ImageSize is the file length padded to a multiple of 256 bytes, so it is even and
            // count reaches it exactly.
            uint image_size = d.Net.F28UpdFile.ImageSize;
            uint count = 0;
            ushort[] W = new ushort[ChunkWordSize];
            int last_percent = -1;

            while (count < image_size)
            {
                // The target reports in register 1 the block it expects next, and any difference
                // aborts. Example: count 992 gives block 992/496 = 2.
                uint curr_block = count / (ChunkWordSize * 2);

                // Progress is in tenths of a percent and is redrawn only when that value changes.
                // Example: count 992 of 4096 gives 242, shown as 24.2%, with 24 passed to the
                // progress bar.
                int percent = (int)(((uint)count * 1000) / image_size);
                if(percent!=last_percent)
                {
                    last_percent = percent;
                    LOG.Info(string.Format("F28Program: Block {0}/{1} correctly sent",curr_block, image_size / (ChunkWordSize * 2)));

                    d.LogRemoveLastLine();
                    d.LogText(string.Format(" - Send data {0}% ", ((float)(last_percent)) / 10.0));
                    d.LogSetupGui(UpdateStatusEnum.InProgress, true, last_percent/10);
                }

                ushort reg_val = 0;
                rep = d.Net.Targets[0].Modbus_ReadHolding(d.Com, 1, out reg_val);
                if (rep != ReplyResult.OK)
                {
                    err = String.Format("\r\n ** Error reading target block");
                    LOG.Error(err);
                    d.LogText(err);
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return;
                }

                if (curr_block != reg_val)
                {
                    err = String.Format("\r\n ** Target block mismatch: {0} != {1}",curr_block,reg_val);
                    LOG.Error(err);
                    d.LogText(err);
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return;
                }

                // Copies up to 248 words from Image starting at byte offset count; n is the number
                // actually filled. Example: a 4096-byte image is sent as 8 full chunks (3968
                // bytes), then one chunk of 64 words. Words past n in W are left over from the
                // previous chunk and are not sent.
                byte n = 0;
                for (int i = 0; i < ChunkWordSize; i++)
                {
                    W[i] = Binutils.GetU16(d.Net.F28UpdFile.Image, count, true);
                    count += 2;
                    n++;
                    if (count >= image_size) break;
                }

                // Writes the n words to registers starting at 1 in one request without retry. A
                // failure aborts the update.
                rep = d.Net.Targets[0].Modbus_WriteRegs_NoRetry(d.Com, 0x01, n, W);

                if ((rep) != ReplyResult.OK)
                {
                    err = String.Format("\r\n ** Error writing block {0}", curr_block);
                    LOG.Error(err);
                    d.LogText(err);
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return;
                }
            }
            d.LogRemoveLastLine();
            d.LogText(" - Send data 100%\r\n");

            // Ends programming; the ETX write gets 100 ms of extra reply timeout.
            if (!FWU_SendCommand(d, F28Codes.CMD_ETX, 100))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            if (!FWU_WaitCommand(d, F28Codes.ETX_ACK, 10))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            // Repeats the CRC/ack/SIGN readout to verify the written image against the file
            // header.
            crc = 0;
            if (!FWU_GetCommand(d, out crc, "CRC"))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            if (!FWU_SendCommand(d, F28Codes.SYN_ACK))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            sign = 0;
            if (!FWU_GetCommand(d, out sign, "SIGN"))
            {
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            if (crc == d.Net.F28UpdFile.Head.Crc && sign == d.Net.F28UpdFile.Head.Sign)
            {
                if (!FWU_SendCommand(d, F28Codes.CMD_EOT))
                {
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return;
                }


                if (!FWU_WaitCommand(d, F28Codes.EOT_ACK, 10))
                {
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return;
                }
            } // if CRC and SIGN
            else
            {
                // On a verification mismatch the target gets EOT_NAK, and the update is reported
                // as failed.
                if (!FWU_SendCommand(d, F28Codes.EOT_NAK))
                {
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return;
                }

                d.LogText("\r\n\r\n------------\r\n");
                d.LogText("Wrong crc/sign; download failed");
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            } // ELSE: if CRC and SIGN


            ushort new_version = 0;
            // Holding register 30 is read back as the new release and printed in DEC1000 form.
            rep = d.Net.Targets[0].Modbus_ReadHolding(d.Com, 30, out new_version);
            if (rep != ReplyResult.OK)
            {
                d.LogText("Cannot read back version");
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return;
            }

            // Elapsed time covers the whole sequence from before ReInit.
            TimeSpan delta = DateTime.Now - start;

            d.LogText("\r\n\r\n------------\r\n");
            d.LogText(string.Format("UPDATED TO V{0}.{1:d3}   ({2:f2}sec)\r\n", new_version / 1000, new_version % 1000, delta.TotalSeconds));
            d.LogSetupGui(UpdateStatusEnum.Success, false);
        }

        /// <summary>
        /// Reads register 1 up to n_try times, sleeping 100 ms between reads, until it equals code.
        /// A read error fails at once. After the last try, the value last read is logged as an
        /// F28Codes name, or as its number if no member matches. It sets Failed itself before
        /// returning false.
        /// </summary>
        private static bool FWU_WaitCommand(UpdateData d, F28Codes code, int n_try)
        {
            ReplyResult rep = ReplyResult.ERROR_TIMEOUT;
            string err;

            ushort reg_val = 0;
            d.LogText(string.Format(" - Wait {0} .", code));

            for (int n = 0; n < n_try; n++)
            {
                rep = d.Net.Targets[0].Modbus_ReadHolding(d.Com, 1, out reg_val);
                if (rep != ReplyResult.OK)
                {
                    err = string.Format(" Error, cannot read cmd ({0})", rep);
                    d.LogText(err);
                    LOG.Error(err);
                    d.LogSetupGui(UpdateStatusEnum.Failed, false);
                    return false;
                }

                if (reg_val == (int)code)
                {
                    d.LogText(" OK\r\n");
                    return true;
                }

                Thread.Sleep(100);
                d.LogText(".");
            }


            err = string.Format(" Error, cmd={0}", (F28Codes)reg_val);
            d.LogText(err);
            LOG.Error(err);
            d.LogSetupGui(UpdateStatusEnum.Failed, false);
            return false;
        }

        /// <summary>
        /// Reads register 1 once as a data value, without waiting for any particular code. The
        /// caller's preceding SYN_ACK is what moves the target on to the next value.
        /// </summary>
        private static bool FWU_GetCommand(UpdateData d, out ushort value, string name)
        {
            ReplyResult rep = ReplyResult.ERROR_TIMEOUT;
            string err = "";


            value = 0;
            d.LogText(string.Format(" - Read {0} ... ",name));
            rep = d.Net.Targets[0].Modbus_ReadHolding(d.Com, 1, out value);
            if (rep != ReplyResult.OK)
            {
                err = string.Format("Cannot read {0} ({1})",name,  rep);
                d.LogText(err);
                LOG.Error(err);
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return false;
            }

            d.LogText(string.Format("OK [0x{0:X4}]\r\n",value));
            return true;
        }

        /// <summary>
        /// Writes the code word to register 1, passing add_timeout_ms through to the write as extra
        /// reply time. A failed write logs the ReplyResult and sets Failed.
        /// </summary>
        private static bool FWU_SendCommand(UpdateData d, F28Codes code, int add_timeout_ms)
        {
            ReplyResult rep = ReplyResult.ERROR_TIMEOUT;
            string err;

            d.LogText(string.Format(" - Send {0} ... ", code));
            rep = d.Net.Targets[0].Modbus_WriteReg6(d.Com, 1, (ushort)code, add_timeout_ms);
            if (rep != ReplyResult.OK)
            {
                err = string.Format("Cannot send cmd ({0})", rep);
                d.LogText(err);
                LOG.Error(err);
                d.LogSetupGui(UpdateStatusEnum.Failed, false);
                return false;
            }
            d.LogText("OK\r\n");
            return true;
        }

        private static bool FWU_SendCommand(UpdateData d, F28Codes code)
        {
            return FWU_SendCommand(d, code,0);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.ClientSize = new System.Drawing.Size(624, 441);
            this.Name = "F28UpdateDialog";
            this.ResumeLayout(false);
        }
    }
}
