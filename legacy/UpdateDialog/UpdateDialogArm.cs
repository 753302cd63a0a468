/*
 * Updates the firmware of one or more ARM targets on a network, and parses the S-record update
 * file that feeds it. ArmUpdateDialog's constructor compares each board's release and CRC with the
 * PC-side values and writes a summary. Its OK handler asks for a downgrade or update password and
 * then runs DoUpdate on a background thread. ArmUpdate runs the same DoUpdate with no dialog and
 * logs to LOG. DoUpdate puts the targets in bootloader, then erases, downloads and CRC-checks each
 * one, restarts them and reconnects, reporting only through the UpdateData callbacks.
 * ArmUpdateFile splits the file into per-target line lists and builds one flash-sized image per
 * target, pre-filled with 0xFF.
 */
namespace UpdateDialog
{
	using Norlania.Com;
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	
	/// <summary>
	/// Dialog for ARM targets. The constructor only reports state, and the update itself starts
	/// from the OK button.
	/// </summary>
	internal class ArmUpdateDialog : BaseUpdateDialog
	{
		/// <summary>
		/// Shared state and log callbacks handed to DoUpdate. It is built once in the constructor
		/// and reused by every OK click.
		/// </summary>
		private UpdateData Data;

		public ArmUpdateDialog (Target.Network net, Target.Network.ConnectResult cr, ComV3 com, AppSettings set, BootpServer bootp)
		{
			// The three callbacks route DoUpdate's output to this dialog. DoUpdate reaches the UI
			// only through them, which is what lets ArmUpdate reuse it with a log-only callback.
			Data = new UpdateData (net, com, set, bootp);
			Data.LogText = new LogTextFunc (LogText);
			Data.LogSetupGui = new LogSetupGuiFunc (LogSetupGui);
			Data.LogRemoveLastLine = new LogRemoveLastLineFunc (LogRemoveLastLine);

			OkButton.Click += new EventHandler (OkButton_Click);

			// Each flag marks one case: upd_btl when the connection reports the bootloader,
			// upd_apl on a release mismatch, upd_crc on a CRC mismatch at equal release. Any one
			// of them means the summary in sb is shown instead of the up-to-date text.
			bool upd_apl, upd_btl, upd_crc;
			upd_apl = upd_btl = upd_crc = false;

			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			for (int i=0; i<net.Targets.Length; ++i) {
				// Releases are split below as value/1000 and value%1000, so only the DEC1000
				// format is accepted; for example, 2015 shows as V2.015.
				if (Data.Net.Targets[i].Settings.VersionFmt != ModbusVersionFormat.DEC1000) {
					LOG.Error ("Cannot check bootloader by modbus and VersionFmt!=DEC1000");
					MessageBox.Show ("Unable to check bootloader if VersionFmt!=DEC1000.\r\nCheck configuration.",
						"Config error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					// Application.Exit returns to the caller, so the return is what stops the rest
					// of the constructor.
					Application.Exit ();
					return;
				}

				// Verifica che il prodotto sia compatibile

				if (i == 0)
					if (set.ProjectUpdateFileFormat == UpdateFileFormat.CMx_SPC58_PLATFORM)
						if (net.Targets[i].ConfData.ProductID != net.Cm4UpdFile.Infos[i].ProductID) {
							// Only the first target's product ID is compared, and only for the
							// CMx_SPC58_PLATFORM format. On a mismatch the dialog is set to Denied
							// and no other check runs.
							sb.AppendFormat ("{0} - {1}\r\n\r\n", set.ProjectNames[0], set.ProjectDescriptions[0]);
							sb.AppendFormat ("-----------------------------------------------\r\n");
							sb.AppendFormat ("THIS SOFTWARE IS NOT COMPATIBLE WITH THE DEVICE\r\n");
							sb.AppendFormat ("-----------------------------------------------\r\n");
							sb.AppendFormat ("Please check that installation file and\r\n");
							sb.AppendFormat ("the connected target are correct\r\n\r\n");
							sb.AppendFormat ("Software directory:\r\n{0}", set.StartPath);
							Data.LogText (sb.ToString ());
							LogSetupGui (UpdateStatusEnum.Denied, false, 0);
							return;
						}

				// LocalVersion is the PC-side release, shown as 'New release', and is compared
				// with the board's AplRel.
				ushort rem_rel = net.Targets[i].LocalVersion;

				// cr is one result for the whole network, so when the bootloader is active every
				// target takes this branch and adds a line to the summary.
				if (cr.BtlActive ()) {
					// BOOTLOAD ATTIVA

					upd_btl = true;
					if (i == 0)
						sb.AppendFormat ("TARGET IN BOOTLOAD MODE.\r\nProgram a new software?\r\n\r\n");
					
					sb.AppendFormat (" - Board release:    ??????  - BOOTLOADER v{0:d3}\r\n", net.Targets[i].ConfData.BtlRel);
					sb.AppendFormat (" - New release:      v{0}.{1:d3}  - FILE\r\n", rem_rel / 1000, rem_rel % 1000);
				} else {
					// TARGET PRONTO - NO BTL

					ushort loc_rel = net.Targets[i].ConfData.AplRel;
					// On the first release mismatch the summary is cleared so it shows only this
					// target, and the loop stops.
					if (rem_rel != loc_rel) {
						// SW DA AGGIORNARE (REL DIVERSA)
						upd_apl = true;
						sb.Length = 0;
						if (i == 0)
							sb.AppendFormat ("PLEASE NOTE: A software update is required\r\nto use this version of NORLANIA\r\n\r\n");
						sb.AppendFormat (" - Board release:\tV{0}.{1:d3} (remote)\r\n", loc_rel / 1000, loc_rel % 1000);
						sb.AppendFormat (" - New release:\t\tV{0}.{1:d3} (local)\r\n", rem_rel / 1000, rem_rel % 1000);
						break;
					} else {
						// SW UP-TO-DATE (REL UGUALE)
						UInt32 rem_crc = net.Targets[i].LocalCrc;
						UInt32 loc_crc = net.Targets[i].ConfData.AplCrc;

						// At equal releases with different CRCs, the heading is written once, for
						// target 0, and one line is added for each mismatching target.
						if (rem_crc != loc_crc) {
							// SW DA AGGIORNARE (DIVERSA CRC)
							if (i == 0) {
								sb.Length = 0;
								sb.AppendFormat ("PLEASE NOTE: This version of NORLANIA \r\nrequire to update board.\r\n\r\n");
								sb.AppendFormat ("Updating release: V{0}.{1:d3}\r\n\r\n", loc_rel / 1000, loc_rel % 1000);
								sb.AppendFormat ("** DEVELOPMENT RELEASE ** (only crc change)\r\n");
							}
							sb.AppendFormat ("  - {0}:  Rem_Crc={1:X4}  -  Loc_CRC={2:X4}\r\n", net.Targets[i].Name, loc_crc, rem_crc);
							upd_crc = true;
						}
					}
				}
			}	// fine for

			// sb holds a summary only when one of the flags is set. The return leaves the dialog
			// waiting for OK.
			if (upd_btl || upd_apl || upd_crc) {
				Data.LogText (sb.ToString ());
				return;
			}

			// All targets match, so the release of target 0 stands for all of them, followed by
			// each target's CRC.
			ushort rel = net.Targets[0].ConfData.AplRel;
			Data.LogText (string.Format ("Target up to date:  V{0}.{1:d3}\r\n", rel / 1000, rel % 1000));
			for (int i=0; i<net.Targets.Length; ++i)
				Data.LogText (string.Format ("  - {0}:  Crc={1:X4}\r\n", net.Targets[i].Name, net.Targets[i].ConfData.AplCrc));
		}

		/// <summary>
		/// Checks for a downgrade, asks for the matching password, then starts DoUpdate on a
		/// background thread so the UI stays live.
		/// </summary>
		private void OkButton_Click (object sender, EventArgs e)
		{
			// protezione in caso di down-grade
			bool downgrade = false;
			string str = "";
			for (int i=0; i<Data.Net.Targets.Length; ++i) {
				ushort rem_rel = Data.Net.Targets[i].LocalVersion;
				ushort loc_rel = Data.Net.Targets[i].ConfData.AplRel;

				// A downgrade is a PC-side release lower than the board's, and any single target
				// is enough to trigger it.
				if (rem_rel < loc_rel) {
					downgrade = true;
					str += string.Format ("{0}:\t{1} -> {2}",
						Data.Net.Targets[i].Name,
						loc_rel, rem_rel);
				}
			}

			if (downgrade) {
				// A correct downgrade password leaves downgrade true, which skips the update
				// password check below.
				if (!string.IsNullOrEmpty (Data.Set.ProjectDowngradePassword)) {
					PwdForm dlg_pwd = new PwdForm (
						"Downgrade password",
						"Please insert the password needed for the programmin an older release\r\n" + str,
						"");
					if (dlg_pwd.ShowDialog () != DialogResult.OK)
						return;
					if (dlg_pwd.GetValueString () != Data.Set.ProjectDowngradePassword) {
						MessageBox.Show (
							"Password is wrong, cannot program device\r\nPlease check password and try again.",
							"PASSWORD WRONG",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						LOG.Error ("Update password mismatch, stop");
						return;
					}
				} else {
					downgrade = false; // nessuna pwd di downgrade: si chiede quella di aggiornamento
				}
			}
			// fine protezione in caso di down-grad

			if (!downgrade && !string.IsNullOrEmpty (Data.Set.ProjectUpdatePassword)) {
				// The update password is asked only when no downgrade password was accepted and
				// one is configured; an empty setting means no prompt.
				PwdForm dlg_pwd = new PwdForm (
					"Update password",
					"Please insert the password needed for the update procedure",
					"");
				if (dlg_pwd.ShowDialog () != DialogResult.OK)
					return;

				if (dlg_pwd.GetValueString () != Data.Set.ProjectUpdatePassword) {
					MessageBox.Show ("Password is wrong, cannot program device\r\nPlease check password and try again.",
						"PASSWORD WRONG",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					LOG.Error ("Update password mismatch, stop");
					return;
				}
			}
			// The thread captures Data, so the update uses the dialog's callbacks. IsBackground
			// lets the process exit without waiting for it.
			System.Threading.Thread thdUp = new System.Threading.Thread (new System.Threading.ThreadStart (delegate () {
				ArmUpdateDialog.DoUpdate (Data);
			}));
			thdUp.IsBackground = true;
			thdUp.Start ();
		}

		/// <summary>
		/// Runs an update without a dialog: text goes to LOG.Info with CRLF pairs removed, and the
		/// caller gets the State of its own UpdateData after DoUpdate returns.
		/// </summary>
		static public UpdateStatusEnum ArmUpdate (Target.Network net, ComV3 com, AppSettings set, BootpServer bootp)
		{
			UpdateData data = new UpdateData (net, com, set, bootp);
			data.LogText = delegate (string s) {
				LOG.Info (s.Replace ("\r\n", ""));
			};

			DoUpdate (data);

			return data.State;
		}

		/// <summary>
		/// On any failure a step sets Failed and returns, leaving later steps undone. The order is:
		/// reinit the link, read releases, enter the bootloader if an application runs, raise the
		/// baudrate, run BOOTP, confirm bootloader and product ID, erase, download and CRC each
		/// target, lower the baudrate, end and restart, then reconnect.
		/// </summary>
		static private void DoUpdate (UpdateData d)
		{
			d.LogSetupGui (UpdateStatusEnum.InProgress, false, 0);

			d.LogText ("\r\nUPDATING:\r\n");

			if (false == d.Com.ReInit ()) {
				d.LogText ("Unable to init comunication");
				LOG.Error ("Unable to init comunication");
				d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
				return;
			}
			
			ReplyResult result;
			DateTime start_tm = DateTime.Now;

			// Setto il baudrate
			if (d.Com.IsSerial ()) {
				// The link starts at the standard serial speed, and the fast speed is used only
				// for the download.
				ComV3.BAUDRATE_CODE bc = ComV3.EncodeBaudrate (d.Set.SerialSpeed);
				d.Com.ChangeBaudrate (bc);
			}

			// LETTURA REL. CORRENTE
			ushort[] val = new ushort[d.Net.Targets.Length];
			TargetConf2Data[] cfg = new TargetConf2Data[d.Net.Targets.Length];
			bool app_run = false;

			// There are two ways to read the running release. TargetConf2 gives the release and
			// the bootloader flag directly; otherwise a Modbus register is read, and values of
			// 1000 or more count as an application release.
			if (d.Set.WorkingUseTCfg2) {
				for (int t = 0; t < val.Length; ++t) {
					result = d.Net.Targets[t].TargetConf2 (d.Com, out cfg[t]);
					if (result != ReplyResult.OK) {
						d.LogText (string.Format ("Unable to read TargetConf2 data ({0})", result));
						LOG.Error (string.Format ("{0}: TargetConf2 (a) error {1}", d.Net.Targets[t].Name, result));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
					val[t] = cfg[t].AplRel;
					// app_run is set if any target runs its application, and then service mode is
					// requested for all of them.
					if (!cfg[t].BtlRunning)
						app_run = true;
				}
			} else {
				bool err = false;
				for (int t = 0; t < val.Length; ++t) {
					result = d.Net.Targets[t].Modbus_ReadHolding (d.Com, d.Set.Targets[t].RelMdbRegister, out val[t]);
					if (result != ReplyResult.OK) {
						d.LogText (string.Format ("Unable to read version ({0})", result));
						LOG.Error (string.Format ("{0}: ReadRelease1 error {1}", d.Net.Targets[t].Name, result));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
					// err only flags that targets report different values; it changes the log
					// text, not the flow.
					if ((t > 0) && (val[t] != val[0]))
						err = true;
					if (val[t] >= 1000)
						app_run = true;
				}
				if (err) {
					d.LogText (" - Warning ");
					for (int t = 0; t < val.Length; ++t)
						d.LogText (string.Format ("{0}:V{1:d4}, ", d.Net.Targets[t].Name, val[t]));
					d.LogText ("\r\n");
				} else {
					// Below 1000 the value is a bootloader release, so 42 logs 'Bootloader V042';
					// otherwise 2015 logs 'V2.015'.
					if (val[0] < 1000)
						d.LogText (string.Format (" - Updating from Bootloader V{0:d3}\r\n", val[0]));
					else
						d.LogText (string.Format (" - Updating from V{0}.{1:d3}\r\n", val[0] / 1000, val[0] % 1000));
				}
			}

			if (app_run) {
				d.LogText (" - Entering service mode ... ");
				// Service mode is entered either by a REBOOT_AND_STAY command or by writing the
				// single word 0xB007 to Modbus register 45, one target at a time with 100 ms
				// between them.
				if (d.Set.WorkingUseTCfg2 && d.Set.WorkingUseGoBoot) {
					for (int t = 0; t < d.Net.Targets.Length; ++t) {
						result = d.Net.Targets[t].TargetCmd (d.Com, Target.Target.TargetCmdType.REBOOT_AND_STAY, 500);
						if (result != ReplyResult.OK) {
							d.LogText (string.Format ("Service refuse ({0}, {1})", d.Net.Targets[t].Name, result));
							LOG.Error (string.Format ("{0}: WriteReg error {1}", d.Net.Targets[t].Name, result));
							d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
							return;
						}
						System.Threading.Thread.Sleep (100);
					}
				}
				else {
					UInt16[] val_me = new UInt16[1];
					val_me[0] = 0xB007;
					for (int t = 0; t < val.Length; ++t) {
						result = d.Net.Targets[t].Modbus_WriteRegs (d.Com, 45, 1, val_me, 500);
						if( result != ReplyResult.OK ) {
							d.LogText (string.Format ("Service refuse ({0}, {1})", d.Net.Targets[t].Name, result));
							LOG.Error (string.Format ("{0}: WriteReg error {1}", d.Net.Targets[t].Name, result));
							d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
							return;
						}
						System.Threading.Thread.Sleep (100);
					}
				}
				d.LogText ("OK\r\n");

				//ATTENDO RESET
				int totm = 0;
				// Waits WorkingReinitMs in 250 ms steps while pumping messages; for example, 1100
				// ms gives five steps, 1250 ms in total.
				while (totm < d.Set.WorkingReinitMs) {
					Application.DoEvents ();
					System.Threading.Thread.Sleep (250);
					totm = totm + 250;
				}

				// Makes up to ten reinit attempts one second apart. try_num ends as the number of
				// the attempt that succeeded, for example 3 if the third worked.
				int max_try = 10;
				int try_num = 1;
				for (int i = 0; i < max_try; ++i) {
					System.Threading.Thread.Sleep (1000);
					bool reinit_ok = d.Com.ReInit ();
					if (reinit_ok)
						break;
					++try_num;

					if (i == max_try - 1) {
						d.LogText (string.Format ("Unable to reinit comunication"));
						LOG.Error (string.Format ("Unable to reinit comunicaton"));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
				}
				LOG.Info (string.Format ("Port reinit OK before update ({0})", try_num));
			}

			// Only serial links whose two speeds differ switch here, and the same test after the
			// download switches back.
			if ((d.Set.SerialSpeed != d.Set.SerialBtlHiSpeed) && d.Com.IsSerial ()) {
				d.LogText (" - Switching to fast baudrate ... ");
				ComV3.BAUDRATE_CODE bc = ComV3.EncodeBaudrate (d.Set.SerialBtlHiSpeed);
				result = d.Net.ChangeBaudrate (d.Com, bc);
				if (result != ReplyResult.OK) {
					d.LogText (string.Format ("Can't switch ({0})", result));
					d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
					return;
				}
				System.Threading.Thread.Sleep (100);
				d.LogText ("OK\r\n");
			}

			// With a BOOTP server, any nonzero result fails the update, including the INIT value
			// kept when Start throws.
			if (d.Bootp != null) {
				d.LogText (string.Format (" - BOOTP..."));
				BOOTP_ERR bperr = BOOTP_ERR.INIT;
				try {
					bperr = d.Bootp.Start ();
				} catch (Exception e) {
					LOG.Add (LOG.Level.D0_ALWAYS, LOG.Kind.WARNING, e.Message);
				}
				if (bperr != 0) {
					string str = bperr.ToString ();
					if (bperr == BOOTP_ERR.SEND_ERR)
						str = "BOOTP Error: Impossible to sent response message";
					else if (bperr == BOOTP_ERR.TIMEOUT_ERR)
						str = "BOOTP Error: no bootp request received";

					LOG.Error (str);
					d.LogText (string.Format ("Can't reassign IP address ({0})", str));
					d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
					return;
				} else {
					// verifica se gli ip sono stati assegnati correttamente
					for (int i = 0; i < val.Length; ++i) {
						// After BOOTP each target is reconnected. ERROR_BTL_RUNNING is expected
						// here and is only logged; no connect error stops the update, but any
						// error disposes the BOOTP server.
						result = d.Net.Targets[i].Connect (d.Com);
						if (result != ReplyResult.OK) {
							// se è già in bootloader l'errore è previsto
							if (result == ReplyResult.ERROR_BTL_RUNNING) {
								LOG.Add (LOG.Level.D0_ALWAYS, LOG.Kind.INFO, string.Format ("{0}: bootoader running, update required", d.Net.Targets[i].Name));
								d.LogText ("OK\r\n");
							} else {
								LOG.Error (string.Format ("Error contacting target {0}: {1}", d.Net.Targets[i].Name, result));
								LOG.Info (string.Format ("{0} Unable to connect to target", d.Net.Targets[i].Name));
							}
							d.Bootp.LogData = false;
							d.Bootp.Dispose ();
						}
					}
				}
			}

			// LEGGO LA VERSIONE
			ushort[] btl_rel = new ushort[d.Net.Targets.Length];
			ushort[] targ_pid = new ushort[d.Net.Targets.Length];
			// Second read, after the switch: every target must now be in its bootloader
			// (BtlRunning, or a register value below 1000), else the update stops. The product ID
			// is read here for the check below.
			if (d.Set.WorkingUseTCfg2) {
				for (int t = 0; t < val.Length; ++t) {
					result = d.Net.Targets[t].TargetConf2 (d.Com, out cfg[t]);
					if (result != ReplyResult.OK) {
						d.LogText (string.Format ("Unable to read TargetConf2 data ({0})", result));
						LOG.Error (string.Format ("{0}: TargetConf2 (b) error {1}", d.Net.Targets[t].Name, result));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
					if (!cfg[t].BtlRunning) {
						d.LogText (string.Format ("Can't switch ({0} refuse)", d.Set.Targets[t].Name));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
					btl_rel[t] = cfg[t].BtlRel;
					targ_pid[t] = cfg[t].ProductID;
				}
			} else {
				for (int t = 0; t < val.Length; ++t) {
					result = d.Net.Targets[t].Modbus_ReadHolding (d.Com, d.Set.Targets[t].RelMdbRegister, out btl_rel[t]);
					if (result != ReplyResult.OK) {
						d.LogText (string.Format ("Unable to read version ({0})", result));
						LOG.Add (LOG.Level.D1_LIGHTDBG, LOG.Kind.ERROR, string.Format ("{0}: ReadRelease2 error {1}", d.Net.Targets[t].Name, result));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
					result = d.Net.Targets[t].Modbus_ReadHolding (d.Com, d.Set.Targets[t].PidMdbRegister, out targ_pid[t]);
					if (result != ReplyResult.OK) {
						d.LogText (string.Format ("Unable to product-id ({0})", result));
						LOG.Add (LOG.Level.D1_LIGHTDBG, LOG.Kind.ERROR, string.Format ("{0}: ReadPid error {1}", d.Net.Targets[t].Name, result));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
					if (btl_rel[t] >= 1000) {
						d.LogText (string.Format ("Can't switch ({0} refuse)", d.Set.Targets[t].Name));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
				}
			}
			// CHECK PID
			if (d.Set.ProjectUpdateFileFormat == UpdateFileFormat.CMx_SPC58_PLATFORM) {
				// For CMx_SPC58_PLATFORM, each target's product ID must equal the file's. The two
				// bytes are shown as characters, high byte first, so 0x4142 shows as 'AB'.
				for (int t=0; t<d.Net.Targets.Length; ++t) {
					ushort file_pid = d.Net.Cm4UpdFile.Infos[t].ProductID;
					if (targ_pid[t] != file_pid) {
						LOG.Error (string.Format ("CMx: wrong product ID, local={0}{1} - remote={2}{3}", (char)(file_pid >> 8), (char)(file_pid & 0xFF), (char)(targ_pid[t] >> 8), (char)(targ_pid[t] & 0xFF)));
						d.LogText (string.Format ("WRONG PRODUCT-ID (allowed '{0}{1}')", (char)(file_pid >> 8), (char)(file_pid & 0xFF)));
						d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
						return;
					}
				}
			}

			// Targets are programmed one after another, each going through erase, download and
			// CRC.
			for (int t = 0; t < val.Length; ++t) {
				string name = d.Net.Targets[t].Name;
				Target.Settings set = d.Net.Targets[t].Settings;

				UInt32 img_len = d.Net.Cm4UpdFile.ImagesLength[t];
				// block_len is the bootloader packet size. Both it and the image length are halved
				// for BTL_StartDownload, so 256 becomes 128.
				UInt16 block_len = (UInt16)d.Com.BtlDownloadNByte;

				d.LogText (string.Format (" - Erasing target '{0}' ... ", name));
				result = d.Net.Targets[t].BTL_StartDownload (d.Com, (UInt16)(block_len / 2), img_len / 2, set.FlashEraseTimeoutMs);
				if (result != ReplyResult.OK) {
					d.LogText (string.Format ("Erase error ({0}, {1})", d.Net.Targets[t].Name, result));
					LOG.Add (LOG.Level.D1_LIGHTDBG, LOG.Kind.ERROR, string.Format ("{0}: Erase error {1}", d.Net.Targets[t].Name, result));
					d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
					return;
				}
				System.Threading.Thread.Sleep (100);
				d.LogText ("OK\r\n");

				d.LogText (string.Format (" - Downloading '{0}' ...", name));
				d.LogSetupGui (UpdateStatusEnum.InProgress, true, 0);

				int download_percent = 0, last_display = 0;

				byte [] img = d.Net.Cm4UpdFile.Images[t];
				uint offset = 0;
				// Walks the image in block_len steps. offset_fine is inclusive and clipped to the
				// last byte, so a 1000-byte image with 256-byte blocks gives 0-255, 256-511,
				// 512-767 and 768-999.
				while (offset < img.Length) {
					uint offset_fine = offset + block_len - 1;
					if (offset_fine >= img.Length)
						offset_fine = (UInt32)img.Length - 1;

					// VERIFICARE SE CI SONO DATI DA SCRIVERE
					// I DATI SONO SPARSI QUINDI SE SONO TUTTI A 0XFF NON LI DEVO SPEDIRE
					// IL PROGRAMMATORE INTERNO RISCRIVE COMUNQUE CON 0XFF TUTTA LA FLASH
					bool jump_flash_write = true;
					for( uint i=offset; i<=offset_fine; ++i) {
						if( img[i] != 0xFF ) {
							jump_flash_write = false;
							break;
						}
					}

					// Blocks made only of 0xFF are skipped, but offset still advances, so each
					// address stays FlashStart + offset.
					if( !jump_flash_write ) {
						ushort sent;
						UInt16 pkt_len = (UInt16)(offset_fine - offset + 1);
						result = d.Net.Targets[t].BTL_SendDownload (d.Com, set.FlashStart + offset, img, offset, pkt_len, out sent);
						if (result != ReplyResult.OK) {
							d.LogText (string.Format ("Program error ({0}, {1})", d.Net.Targets[t].Name, result));
							LOG.Error (string.Format ("{0}: Program error {1} (start=0x{2:x4} len={3})", d.Net.Targets[t].Name, result, offset, pkt_len));
							d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
							return;
						}
						// Progress counts bytes sent, including 0xFF inside sent blocks, against
						// ImagesLength, which counts only data lines with a non-0xFF byte. The
						// percentage is therefore capped at 100; for example, 40192 of 40000 gives
						// 100.
						download_percent = download_percent + pkt_len;
						int per = (int)(100 * download_percent / img_len);
						if (per > 100) per = 100;
						// The GUI and the last log line are redrawn only when the integer
						// percentage changes.
						if (per != last_display) {
							d.LogSetupGui (UpdateStatusEnum.InProgress, true, per);
							last_display = per;
							d.LogRemoveLastLine ();
							d.LogText (string.Format (" - Downloading '{0}' ... {1}%", name, last_display));
							Application.DoEvents ();
						}
					}

					offset += block_len;
					offset_fine = offset + block_len;
				}
				d.LogSetupGui (UpdateStatusEnum.InProgress, false, 100);

				UInt32 crc;
				// The target computes its CRC with a 750 ms timeout. The display width follows the
				// configured check type: four hex digits for 16-bit kinds, eight for 32-bit.
				result = d.Net.Targets[t].BTL_ComputeCrc (d.Com, 750, out crc);
				if (result != ReplyResult.OK) {
					d.LogText (string.Format ("CRC check error ({0}, {1})", d.Net.Targets[t].Name, result));
					LOG.Add (LOG.Level.D1_LIGHTDBG, LOG.Kind.ERROR, string.Format ("{0}: CRC check error {1}", d.Net.Targets[t].Name, result));
					d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
					return;
				}

				switch (d.Net.Targets[t].Settings.FlashChkType) {
					case FirmwareChkType.Chk16:
					case FirmwareChkType.Crc16:
						d.LogText (string.Format (" [CRC={0:X4}]  OK\r\n", crc));
						break;
					case FirmwareChkType.Chk32:
					case FirmwareChkType.Crc32:
					case FirmwareChkType.Chk32_Auto:
						d.LogText (string.Format (" [CRC={0:X8}]  OK\r\n", crc));
						break;
					default:
						d.LogText ("\r\n\r\n");
						break;
				}
			}

			// SE USO FAST BAUDRATE DEVO RITORNARE A BASSA VELOCITA
			if ((d.Set.SerialSpeed != d.Set.SerialBtlHiSpeed) && d.Com.IsSerial ()) {
				d.LogText (" - Switching to standard baudrate ... ");
				ComV3.BAUDRATE_CODE bc = ComV3.EncodeBaudrate (d.Set.SerialSpeed);
				result = d.Net.ChangeBaudrate (d.Com, bc);
				if (result != ReplyResult.OK) {
					d.LogText (string.Format ("Can't switch ({0})", result));
					d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
					return;
				}
				System.Threading.Thread.Sleep (100);
				d.LogText ("OK\r\n");
			}

			d.LogText (" - Restarting ... ");
			// Targets are ended in reverse order, last target first. end_operation is 0xFF when
			// the file header flags a CRC block for that target, otherwise 0.
			for (int i=d.Net.Targets.Length-1; i>=0; --i) {
				byte end_operation = 0;
				if( d.Net.Cm4UpdFile.Infos[i].CrcBlock )
					end_operation = 0xFF;

				result = d.Net.Targets[i].BTL_EndCmd (d.Com, 750, end_operation);
				if (result != ReplyResult.OK) {
					d.LogText (string.Format ("Unable to finalize update ({0}, {1})", d.Net.Targets[i].Name, result));
					LOG.Add (LOG.Level.D1_LIGHTDBG, LOG.Kind.ERROR, string.Format ("{0}: END update error {1}", d.Net.Targets[i].Name, result));
					d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
					return;
				}
			}
			d.LogText ("OK\r\n");

			//ATTENDO RESET
			int tmr = 0;
			// Same settle wait as before the download, then WorkingReinitNTry reinit attempts one
			// second apart. With a count of zero or less the loop does not run and the update is
			// reported as a success.
			while (tmr < d.Set.WorkingReinitMs) {
				Application.DoEvents ();
				System.Threading.Thread.Sleep (250);
				tmr = tmr + 250;
			}

			// RE-INIT COMUNICAZIONE
			int reinit_max_try = d.Set.WorkingReinitNTry;
			int reinit_try_num = 1;
			for (int tinit = 0; tinit < reinit_max_try; ++tinit) {
				Application.DoEvents ();
				System.Threading.Thread.Sleep (1000);
				bool reinit_ok = d.Com.ReInit ();
				if (reinit_ok)
					break;
				++reinit_try_num;

				if (tinit == reinit_max_try-1) {
					d.LogText (string.Format ("Unable to restart comunication"));
					LOG.Add (LOG.Level.D1_LIGHTDBG, LOG.Kind.ERROR, string.Format ("Unable to restart comunicaton"));
					d.LogSetupGui (UpdateStatusEnum.Failed, false, 0);
					return;
				}
			}
			LOG.Info (string.Format ("Port reinit OK after update ({0})", reinit_try_num));

			// MESSAGGIO FINALE
			TimeSpan tdup = DateTime.Now - start_tm;
			// The reported new release is that of the file's first target.
			ushort new_rel = d.Net.Cm4UpdFile.Infos[0].RelNumber;

			d.LogText ("\r\n\r\n------------\r\n");
			d.LogText (string.Format ("UPDATED TO V{0}.{1:d3}   ({2:f2}sec)\r\n", new_rel / 1000, new_rel % 1000, tdup.TotalSeconds));
			LOG.Info (string.Format ("Update ok (V{0}.{1:d3}, {2:f2}sec)\r\n", new_rel / 1000, new_rel % 1000, tdup.TotalSeconds));
			d.LogSetupGui (UpdateStatusEnum.Success, false, 0);
		}
	}

	/// <summary>
	/// Parses an S-record text file split into per-target sections and builds one flash image per
	/// target.
	/// </summary>
	public class ArmUpdateFile
	{
		/// <summary>
		/// One header per target, filled from MICRO lines and, when asked, from the data of the
		/// target's first S line.
		/// </summary>
		public HeadInfo[] Infos;
		
		// Array di lista di linee .S7
		List<SLine>[] SLines;
		
		// Array di immagini da scrivere (già allineate con dimensione effettiva)
		public byte[][] Images;
		/// <summary>
		/// For each target, the summed lengths of data lines holding any byte other than 0xFF; this
		/// is not the image buffer size.
		/// </summary>
		public UInt32[] ImagesLength;
		
		Target.Network Net;

		/// <summary>
		/// Lines are read until the end of the stream. A MICRO line selects the current 1-based
		/// target, and each line starting with S goes into that target's list, so S lines must
		/// follow a MICRO line.
		/// </summary>
		public ArmUpdateFile (System.IO.StreamReader sr, Target.Network net, bool parse_s0_dranotra_header)
		{
			Net = net;
			
			// Alloco spazio per le linee del file .S7
			SLines = new List<SLine>[net.Targets.Length];
			
			// Alloco spazio per le informazioni di header trovate nel file .S7
			Infos = new HeadInfo[net.Targets.Length];

			for( int i=0; i<net.Targets.Length; ++i) {
				SLines[i] = new List<SLine>();
				Infos[i] = new HeadInfo();
			}

			// VARIABILI PER INFO BASE
			int target_num = 0;
			
			while (true) {
				string str = sr.ReadLine ();
				if (str == null)
					break;

				if (str.StartsWith ("MICRO")) {
					// intestazione
					string [] parse = str.Split (new char[]{' '});
					// Split on spaces: field 1 is the target number, and field 2 minus its first
					// character is the release, so 'MICRO 2 V2015' gives target 2, release 2015.
					// Target 1's section must come first, since later releases are compared with
					// it.
					target_num = int.Parse (parse[1]);
					UInt16 fw_rel = ushort.Parse(parse[2].Substring(1));
					Infos[target_num-1].RelNumber = fw_rel;
					// verifica coerenza
					if( target_num > 1 )
						if( fw_rel != Infos[0].RelNumber )
							throw new Exception ("Mismatching software versions");
				} else if (str.StartsWith ("S")) {
					SLine sl = new SLine ();
					SLine.Parse (sl, str);
					SLines[target_num-1].Add (sl);
				}
			}

			// target_num is the last MICRO number read, so the final section must belong to the
			// highest target.
			if (target_num != net.Targets.Length)
				throw new Exception ("Wrong number of target");

			// Ricerca di stringa colma d'inforazioni in S0
			if (parse_s0_dranotra_header) {
				for (int i = 0; i < net.Targets.Length; ++i) {
					// Each target's first line is taken as the header. Its data must start with
					// the four bytes checked below, and fields are read at fixed offsets,
					// overwriting the MICRO release. Flag bit 0 sets RepoMod and bit 7 sets
					// CrcBlock.
					SLine header = SLines[i][0];
					// Verifica Identificativo "DRANOTRA" (Header)
					if (header.Data[0] != (byte)'A' ||
							header.Data[1] != (byte)'R' ||
							header.Data[2] != (byte)'C' ||
							header.Data[3] != (byte)'A')
						throw new Exception ("Wrong DRANOTRA header");

					Infos[i].ProductID = Binutils.GetU16 (header.Data, 5, true);
					Infos[i].RelNumber = Binutils.GetU16 (header.Data, 8, true);
					Infos[i].RelID = StrUtils.GetString (header.Data, 10, 16);
					Infos[i].Crc = Binutils.GetU32 (header.Data, 27, true);
					Infos[i].StartAddr = Binutils.GetU32 (header.Data, 32, true);
					Infos[i].EndAddr = Binutils.GetU32 (header.Data, 37, true);
					Infos[i].RepoId = Binutils.GetU32 (header.Data, 42, true);
					byte flags = header.Data[47];
					Infos[i].RepoMod = (flags & 0x01) != 0;
					Infos[i].CrcBlock = (flags & 0x80) != 0;
				}
			}

			// Costruzione delle immagini di download costruite in modo da inserire automaticamente eventuali 0xFF necessari a portare a termine operazioni di scrittura in blocchi
			BuildDownloadImages ();
		}
		
		// Restituite la dimensione reale (non estesa alle 0xFF aggiuntive dovute ai downloader) delle immagini scritte
		public UInt32 GetImageSize (UInt32 target) {
			// The index is the 0-based target, and the value is the counted data length, not
			// Images[target].Length.
			return ImagesLength[target];
		}
		
		/// <summary>
		/// Each image spans FlashStart to FlashEnd rounded up to the end of its 256-byte page. For
		/// example, 0x08004000 to 0x0803FFF0 gives 0x0803FFFF - 0x08004000 + 1 = 0x3C000 bytes,
		/// pre-filled with 0xFF so gaps stay 0xFF and are skipped during download.
		/// </summary>
		void BuildDownloadImages () {
			Images = new byte[Net.Targets.Length][];
			ImagesLength = new UInt32[Net.Targets.Length];

			for (int i = 0; i < Net.Targets.Length; ++i) {
				UInt32 len = 0;
				Target.Settings set = Net.Targets[i].Settings;
				UInt32 base_addr = set.FlashStart;
				UInt32 img_end = set.FlashEnd;
				img_end = (img_end | 0xFF) - base_addr + 1;

				// Alloco un buffer con le dimensioni desiderate
				Images[i] = new byte[img_end];

				// Inizializzo il buffer a 0xFF :)
				for (int j = 0; j < img_end; ++j)
					Images[i][j] = 0xFF;

				// Inserisco i dati delle righe .s
				for (int j = 0; j < SLines[i].Count; ++j) {
					SLine sl = SLines[i][j];
					// Header and terminator lines are left out. Each data line is copied at its
					// address minus FlashStart, and an address outside the range throws from the
					// array index.
					if (!sl.Header && !sl.Terminator) {
						
						// Simple data line

						bool data_ok = true;
						for (int k = 0; k < sl.Data.Length; ++k) {
							UInt32 pk = sl.Address - base_addr;
							Images[i][pk + k] = sl.Data[k];

							if (sl.Data[k] != 0xFF)
								data_ok = false;
						}
						
						// Se sono presenti dati validi assegno alla lunghezza le dimensioni correttive
						if (!data_ok)
							len += (uint) sl.Data.Length;
					}
				}

				// Salvo la dimensione "effettiva" dell'immagine
				ImagesLength[i] = len;
			}
		}
	}
}
