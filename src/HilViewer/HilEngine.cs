/*
 * This code drives the network interface behind an IHilComGate. ReadState gathers identity,
 * channel info, firmware info and, optionally, IP settings into a HilState. The Run methods each
 * wrap a single RcxCom call into a HilCmdResult with a log entry. HilUpdate runs the firmware
 * replacement sequence, whose steps differ between netx90 and other chips, and RebootRequest
 * reconnects a Target.Network afterwards. The fieldbus helpers turn a HilState and the configured
 * HilFbs list into the choices of the update window. HilCfgUtils reads EoE and socket IP settings
 * from target memory through symbol table fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Norlania;
using Norlania.Com;
using static Norlania.Com.HilPackets;
using Norlania.Util;
using Symbol;
using Target;

namespace HilViewer
{
	/// <summary>
	/// Command engine for the HIL viewer. Contains the high-level handling of the
	/// network interface state, the configuration logic used by the UI
	/// (HilCfgUtils) and the side-effect free commands used by the command
	/// script facility (RunXxx methods).
	/// </summary>
	public static class HilEngine
	{
		/// <summary>
		/// Value of HwIdent.ulChipType that selects the netx90 paths, both in ReadState and in the
		/// hil_update command.
		/// </summary>
		public const uint CHIP_TYPE_NETX90 = 9;

		/// <summary> Protocol classes of the communication channel that have a logo </summary>
		public enum HilProtocolClass : ushort
		{
			/// <summary>
			/// These codes are the same literals that the switches in ReadIpConfig and
			/// ProtocolClassToFieldbusType test directly. 0x04 has no fieldbus type there.
			/// </summary>
			HIL_PC_CANOPEN = 0x04,
			HIL_PC_ETHERCAT = 0x09,
			HIL_PC_ETHERNET_IP = 0x0A,
			HIL_PC_PROFIBUS = 0x13,
			HIL_PC_PROFINET_IRT = 0x15,
			HIL_PC_EPOWERLINK = 0x1A,
		}

		/// <summary>
		/// Filled by HilUpdate. Msg holds the text for the user on success as well as on failure.
		/// </summary>
		public class HilUpdateResult
		{
			public bool Success;
			public string Msg;
		}

		public class HilCmdResult
		{
			public bool Success;
			public string Msg;

			public HilCmdResult(bool success, string msg)
			{
				Success = success;
				Msg = msg;
			}
		}

		/// <summary>
		/// Snapshot built by ReadState. Success goes false at the first failing step, and the
		/// fields of later steps keep their defaults. A null FwInfo on its own does not clear
		/// Success.
		/// </summary>
		public class HilState
		{
			public bool Success;
			public bool Netx90 = false;
			public FwInfo FwInfo;
			public HwIdent HwIdent;
			public ushort UserLev_ParValue;
			public bool EoeValid;
			public IPAddress EoeAddr;
			public IPAddress EoeSubnet;
			public IPAddress EoeGw;
			public bool SockValid;
			public IPAddress SockAddr;
			public IPAddress SockSubnet;
			public IPAddress SockGw;
			/// <summary>
			/// One slot per channel 0..7, read in order by ReadState. Slots after a failed read
			/// stay null.
			/// </summary>
			public ChannelInfo[] ChInfo = new ChannelInfo[8];
			/// <summary>
			/// Protocol class taken from the target OEM data, independent of what channel 2
			/// reports. 0 means unknown.
			/// </summary>
			public ushort AssignedProtocolClass;
			/// <summary>
			/// Index into net.Targets that ReadIpConfig uses to find the target for its symbol
			/// reads.
			/// </summary>
			internal int TargetN;

			//! Protocol class of the communication channel
			public ushort ProtocolClass
			{
				// Reports channel 2's protocol class, or 0 when that channel was never read. So
				// ReadIpConfig and GetRunningFieldbusType see 0 after a ReadState that failed
				// early.
				get
				{
					if (ChInfo[2] == null)
						return 0;
					return ChInfo[2].usProtocolClass;
				}
			}
		}

		#region High-level operations

		/// <summary>
		/// Read the state of the network interface.
		/// </summary>
		public static HilState ReadState(IHilComGate gate, Target.Network net, AppSettings set, int target_n,
			HilProgressState progress)
		{
			// The steps run in order, and each later gate read is skipped once Success is false.
			// Progress goes to 0, then 10 after the identity read, plus 10 per channel read (90
			// after all eight channels), then 100 before the optional IP read.
			HilState st = new HilState();
			st.Success = true;
			st.TargetN = target_n;
			// The assigned protocol class is taken from the net.Targets OEM data rather than
			// through the gate, so it is filled even when the interface does not answer.
			progress.Percent = 0;

			//--- STEP: detect the protocol class actually assigned on the target
			st.AssignedProtocolClass = ReadAssignedProtocolClass(net, set, target_n);

			//--- STEP: Retrieve configured minimum user level
			if (set.HilConfigMode == HilConfigMode.Param2)
			{
				// Param2 mode only: reads parameter number HilConfigParUlN as the minimum user
				// level for stack changes, which CanChangeStack later checks.
				ushort ul_par_n = set.HilConfigParUlN;
				// The value is read back at index ul_par_n, so the buffer is indexed by parameter
				// number. Each slot is pre-filled with a new ParamData.
				ComV3.ParamData[] par_data = new ComV3.ParamData[512];
                for (int i = 0; i < par_data.Length; i++)
                {
                    par_data[i] = new ComV3.ParamData(false, false);
                }

				Target.Target t = net.Targets[target_n];
				// The second delegate supplies ERROR_CHANNEL as the alternative result. Any code
				// other than NO_ERROR clears Success.
				ReplyResult res = gate.ExecTarget<ReplyResult>(
					delegate(ComV3 com) { return t.Param_ReadData(com, 1, ul_par_n, 1, 0, par_data); },
					delegate() { return ReplyResult.ERROR_CHANNEL; });
				if (res != ReplyResult.NO_ERROR)
				{
					LOG.Error(string.Format("Unable to read param data ({0})", res));
					st.Success = false;
				}
				else
				{
					st.UserLev_ParValue = (ushort)par_data[ul_par_n].Value;
					LOG.Info(string.Format("HilViewer: minUL={0}", st.UserLev_ParValue));
				}
			}

			// Records that the identity read succeeded. A failed channel read clears it again, and
			// it gates the channel and firmware steps.
			bool do_read_hwident = false;

            if (st.Success)
            {
				//--- STEP: request ident
                st.HwIdent = RcxCom.ReadHwIdent(gate);
                if (st.HwIdent == null)
                {
                    LOG.Error("Unable to ReadHwIdent()");
                    st.Success = false;
                }
                else
                {
                    LOG.Info(string.Format("ReadHwIdent(): {0}", st.HwIdent));
                    // Netx90 is derived here. It later decides which IP query ReadIpConfig makes
                    // and which update choices apply.
                    st.Netx90 = (st.HwIdent.ulChipType == CHIP_TYPE_NETX90);
                    do_read_hwident = true;
                }
            }
            progress.Percent = 10;

            if (st.Success && do_read_hwident)
			{
				//--- STEP: read channel info
                for (uint ch = 0; ch < st.ChInfo.Length; ch++)
                {
                    // A null channel info stops the loop at once, so the channels after it are not
                    // queried and stay null.
                    st.ChInfo[ch] = RcxCom.ReadChInfo(gate, ch);
                    if (st.ChInfo[ch] == null)
					{
						LOG.Error("Unable to read channel info");
						st.Success = false;
						do_read_hwident = false;
						break;
                    }
                    else
                    {
                        LOG.Info(string.Format("ReadChInfo({0}): {1}", ch, st.ChInfo[ch]));
                        progress.Percent += 10;
                    }
                }
            }

			//--- STEP: request firmware name
			st.FwInfo = null;
			if (st.Success && do_read_hwident)
			{
                // Missing firmware info is only logged. Success stays true, but the IP step below
                // is skipped because it needs FwInfo.
                st.FwInfo = RcxCom.GetFwInfo(gate);
                if (st.FwInfo == null)
                {
                    LOG.Error("Unable to FwIndetify");
                }
                else
                {
                    LOG.Info(string.Format("FwIdentify(): {0}", st.FwInfo));
                }
            }
            progress.Percent = 100;

			//--- STEP (optional) read IP config
			if ((st.FwInfo != null) && set.HilShowIpAddr)
			{
				// IP settings are read only when HilShowIpAddr is set. A failed query clears
				// Success after the rest of the state has been filled.
				if (!ReadIpConfig(gate, net, st))
					st.Success = false;
            }
            return st;
        }

		/// <summary>
		/// Detect the protocol class the target is actually running.
		/// Read directly from the target OEM data at Hil/OemProtoClassOfs;
		/// returns 0 when unknown.
		/// </summary>
		private static ushort ReadAssignedProtocolClass(Target.Network net, AppSettings set, int target_n)
		{
			// A negative HilOemProtoClassOfs disables the lookup. An out-of-range target index,
			// missing OEM data, or an offset whose two bytes do not fit also give 0. Example: with
			// ofs 4 and 6 data bytes, bytes 4 and 5 are used; with 5 bytes, 4+2 > 5, so a warning
			// is logged.
			int ofs = set.HilOemProtoClassOfs;
			if (ofs < 0)
				return 0;
			if (target_n < 0 || target_n >= net.Targets.Length)
				return 0;
			TargetStatus2Data oem_data = net.Targets[target_n].OemData;
			if (oem_data == null || oem_data.Data == null)
				return 0;
			if ((ofs < 0) || ((ofs + 2) > oem_data.Data.Length))
			{
				LOG.Warning(string.Format("Hil\\OemProtoClassOfs={0} falls outside the {1} byte of OEM data",
					ofs, (oem_data != null ? oem_data.Data.Length : 0)));
				return 0;
			}
			// The two bytes are read high byte first: Data[ofs]=0x00 and Data[ofs+1]=0x15 give
			// 0x0015, the profinet class. 0xFFFF is treated as not set and becomes 0.
			ushort pc = (ushort)((oem_data.Data[ofs] << 8) | oem_data.Data[ofs + 1]);
			if (pc == 0xFFFF)
				pc = 0;
			return pc;
		}

		/// <summary>
		/// Read back the current IP configuration.
		/// Returns false if the query is unable to retrieve some parameters.
		/// </summary>
		private static bool ReadIpConfig(IHilComGate gate, Target.Network net, HilState st)
		{
			// The query kind follows the channel 2 protocol class, not AssignedProtocolClass.
			// EtherCAT reads the EoE block on non-netx90 chips and the socket values on netx90.
			// The Ethernet-based classes always read the socket values. Any other class reads
			// nothing and returns true.
			bool do_read_eoe = false;
			bool do_read_socket = false;
			bool res = true;

			//--- STEP: select the query relative to the NX90 or NX52 configuration
            switch (st.ProtocolClass)
            {
				case 0x09: // ethercat
					do_read_eoe = !st.Netx90;
					do_read_socket = st.Netx90;
					break;

				case 0x0A: // ethernet/ip
				case 0x15: // profinet
				case 0x1A: // powerlink
					do_read_socket = true;
					break;

				case 0x04:
				case 0x13: // profibus
					break;
            }

			//--- STEP: query EtherCAT net parameters
			if (do_read_eoe)
            {
                // The delegate copies the addresses into st only when the read succeeds. A false
                // from either delegate leaves EoeValid false and makes the method return false.
                // The MAC, DNS server and DNS name read alongside are discarded here.
                if (!gate.ExecTarget<bool>(delegate(ComV3 com) {
						byte[] mac_addr;
						IPAddress addr, mask, gw, dns;
						string dns_name;
						bool ok = HilCfgUtils.HilGetEoeParams(net.Targets[st.TargetN], com,
							out mac_addr, out addr, out mask, out gw, out dns, out dns_name);
						if (ok)
						{
							st.EoeAddr = addr;
							st.EoeSubnet = mask;
							st.EoeGw = gw;
						}
						return ok;}, delegate() {
					return false;}))
					res = false;
				else
					st.EoeValid = true;
            }

			//--- STEP: query some generic (non-fieldbus) parameters
			if (do_read_socket)
			{
				// Same pattern for the socket values: SockValid is set only when the read returns
				// true.
				if (!gate.ExecTarget<bool>(delegate(ComV3 com) {
					IPAddress addr, mask, gw;
					bool ok = HilCfgUtils.HilGetSockParams(net.Targets[st.TargetN], com, out addr, out mask, out gw);
					if (ok)
					{
						st.SockAddr = addr;
						st.SockSubnet = mask;
						st.SockGw = gw;
					}
					return ok;}, delegate() {
					return false;}))
					res = false;
				else
					st.SockValid = true;
            }
            return res;
        }
		#endregion

		#region Low-level operations

		/// <summary>
		/// Return the list of files on the target protocol storage.
		/// </summary>
		public static HilCmdResult RunListFiles(IHilComGate gate, bool netx90)
		{
			// Refused on netx90 without touching the gate. An empty list still counts as success;
			// only a null list fails. Sizes are whole kilobytes by integer division, so 1536 bytes
			// shows as 1kb.
			if (netx90)
			{
				LOG.Warning("DirList not supported on Netx90");
				return new HilCmdResult(false, "DirList not supported on Netx90");
			}
			List<RcxCom.FileInfo> fr = RcxCom.DirList(gate);
			StringBuilder sb = new StringBuilder();
			if (fr == null || fr.Count == 0) sb.Append("DirList: no file found");
			else
			{
				sb.Append("DirList:");
				foreach (RcxCom.FileInfo fini in fr)
					sb.AppendFormat("\r\n  {0} : {1}kb", fini.Name, (uint)(fini.Size / 1024));
			}
			LOG.Info(sb.ToString());
			return new HilCmdResult(fr != null, sb.ToString());
        }

		/// <summary>
		/// Delete all files in target protocol storage.
		/// </summary>
		public static HilCmdResult RunDeleteFiles(IHilComGate gate)
		{
			//--- STEP: list all files on target
			List<RcxCom.FileInfo> fr = RcxCom.DirList(gate);
			// A null listing means the storage could not be read, so nothing is deleted.
			if (fr == null)
			{
				LOG.Error("Unable to list files");
				return new HilCmdResult(false, "Unable to list files");
			}

			//--- STEP: delete the listed files
			if (fr.Count > 0)
            {
                // All listed files go in a single DeleteFirmware call. The count in the message is
                // the number of listed files.
                if (RcxCom.DeleteFirmware(gate, fr))
                {
                    LOG.Info(string.Format("Successfully deleted {0} file(s)", fr.Count));
					return new HilCmdResult(true, string.Format("Successfully deleted {0} file(s)", fr.Count));
                }
                LOG.Error(string.Format("Error deleting {0} file(s)", fr.Count));
				return new HilCmdResult(false, string.Format("Error deleting {0} file(s)", fr.Count));
            }
            // An empty storage counts as success without any delete request.
            LOG.Info("No file to be deleted");
			return new HilCmdResult(true, "No file to be deleted");
		}

		/// <summary>
		/// Issue a soft reset to the network interface.
		/// </summary>
		public static HilCmdResult RunReboot(IHilComGate gate)
		{
            // Each Run method below maps one RcxCom call to a HilCmdResult whose message repeats
            // the log line.
            if (RcxCom.Reboot(gate))
            {
                LOG.Info("Reboot() ok");
				return new HilCmdResult(true, "Reboot() ok");
            }
            LOG.Error("Reboot() failed");
			return new HilCmdResult(false, "Reboot() failed");
		}

		/// <summary>
		/// Issue a boot start to the network interface.
		/// </summary>
		public static HilCmdResult RunBootStart(IHilComGate gate)
		{
            if (RcxCom.BootStart(gate))
            {
                LOG.Info("BootStart() ok");
				return new HilCmdResult(true, "BootStart() ok");
            }
            LOG.Error("BootStart() failed");
			return new HilCmdResult(false, "BootStart() failed");
        }

        /// <summary>
		/// Issue FWRESETREQ to the netx90.
		/// </summary>
		public static HilCmdResult RunFwReset(IHilComGate gate)
		{
			// Sends the same two arguments that HilUpdate uses to start the netx90 update.
			if (RcxCom.FwResetReq(gate, 0x00000000, 0x00000003))
            {
                LOG.Info("FwResetReq() ok");
				return new HilCmdResult(true, "FwResetReq() ok");
            }
            LOG.Error("FwResetReq() failed");
			return new HilCmdResult(false, "FwResetReq() failed");
		}

		/// <summary>
		/// Read system info.
		/// </summary>
		public static HilCmdResult RunReadSysInfo(IHilComGate gate)
		{
			SystemInfo fr = RcxCom.ReadSysInfo(gate);
            if (fr != null)
            {
                LOG.Info(string.Format("ReadSysInfo(): {0}", fr));
				return new HilCmdResult(true, fr.ToString());
            }
            LOG.Error("ReadSysInfo() failed");
			return new HilCmdResult(false, "ReadSysInfo() failed");
		}

		/// <summary>
		/// Read the system status.
		/// </summary>
		public static HilCmdResult RunReadSysStatus(IHilComGate gate)
		{
			SystemStatus fr = RcxCom.ReadSysStatus(gate);
            if (fr != null)
            {
                LOG.Info(string.Format("ReadSysStatus(): {0}", fr));
				return new HilCmdResult(true, fr.ToString());
            }
            LOG.Error("ReadSysStatus() failed");
			return new HilCmdResult(false, "ReadSysStatus() failed");
		}

		/// <summary>
		/// Read the number of available system error log records.
		/// </summary>
		public static HilCmdResult RunSysErrLogRead(IHilComGate gate)
		{
			uint fr;
			// Only the record count is read; the records themselves are not fetched.
			bool b = RcxCom.SysErrLogReadCount(gate, out fr);
            if (b)
            {
                LOG.Info(string.Format("SystemErrorLogReadCount(): {0} records", fr));
				return new HilCmdResult(true, string.Format("{0} records", fr));
            }
            LOG.Error("SystemErrorLogReadCount() failed");
			return new HilCmdResult(false, "SystemErrorLogReadCount() failed");
		}

		#endregion

		#region Update

		/// <summary>
		/// Run the network interface update procedure on the target.
		/// </summary>
		public static HilUpdateResult HilUpdate(IHilComGate gate, AppSettings set, string protocol_name,
			string nx_filename, Stream stream, bool is_netx90, HilProgressState progress)
		{
			// On non-netx90 chips the sequence first clears the protocol storage and reboots.
			// Then, on all chips, it optionally disables netx/host communication, downloads, and
			// triggers the stack copy with a reboot (FwResetReq plus reboot on netx90). Finally it
			// verifies storage on non-netx90 and logs the running firmware. Any exception marks
			// the update failed with a generic message. Non-netx90 timing: 2.5 s after the first
			// reboot plus 15 s of stack copy wait.
			HilUpdateResult res = new HilUpdateResult();
			res.Success = true;

			try
			{
				//--- STEP: delete existing protocol firmware
				// NOTE: on Netx90 the storage is not listed; after the update a reboot
				//       follows (FwResetReq()/Reboot()).
				if (!is_netx90)
				{
					// DeleteFirmware is called even for an empty listing. The count is only logged
					// when files were present.
					List<RcxCom.FileInfo> fr = RcxCom.DirList(gate);
					if (fr == null)
					{
						res.Success = false;
						res.Msg = "Unable to read the target protocol storage";
						LOG.Error("Unable to list files; procedure halted");
						return res;
					}
					if (!RcxCom.DeleteFirmware(gate, fr))
					{
						res.Success = false;
						res.Msg = "Delete of target protocol storage has failed";
						LOG.Error("Unable to delete file; procedure halted");
						return res;
					}
					if (fr.Count > 0)
						LOG.Info(string.Format("Successfully deleted {0} file(s)", fr.Count));

	                //--- STEP: reboot the network interface before the download
	                if (!RcxCom.Reboot(gate))
						LOG.Warning("Reboot before download failed: the netx may not run the 2nd stage loader");
	                // A failure of the first reboot is only a warning. The fixed 2.5 s pause
	                // follows either way before the download.
	                Thread.Sleep(2500);
	            }

				//--- STEP: (optional) disable netx/host communication
				bool dis_comm = is_netx90;
				// Communication is always switched off on netx90, and on other chips only when
				// HilNetx52ReqDisable is set. A failure here stops the update before any download.
				if (set.HilNetx52ReqDisable)
					dis_comm = true;
				if (dis_comm)
				{
					if (!RcxCom.DisableNetxHostCom(gate))
					{
						res.Success = false;
						res.Msg = "Cannot switch off netx/host communication";
						LOG.Error("Cannot switch off netx/host communication; procedure halted");
						return res;
					}
					LOG.Info("Netx/host communication switched off");
				}

				//--- STEP: Download the firmware
				if (res.Success)
				{
					// DownloadFirmware reads the stream under the name nx_filename, which
					// VerifyStorage later looks for. Progress reports go to the caller's
					// HilProgressState.
					if (!RcxCom.DownloadFirmware(gate, stream, nx_filename, progress))
					{
						res.Success = false;
						res.Msg = "Update to '" + protocol_name + "' has been aborted due to an error.";
						LOG.Error("Download(" + protocol_name + ") failed; procedure halted");
						return res;
					}
					LOG.Info("Download(" + nx_filename + ") completed");
	            }

	            //--- STEP: trigger update on target
	            if (res.Success)
	            {
	                // Non-netx90: a reboot starts the stack copy, and WaitStackCopy then waits a
	                // fixed time for it.
	                if (!is_netx90)
	                {
	                    if (!RcxCom.Reboot(gate))
	                    {
	                        res.Success = false;
	                        res.Msg = "Unable to reboot for stack actualization";
	                        LOG.Error("Unable reboot; procedure halted");
							return res;
	                    }
	                    LOG.Info("Reboot sent to Netx52");
	                    WaitStackCopy(progress);
	                }
	                else
	                {
	                    // A failed FwResetReq is recorded in res, but the method still goes on
	                    // with the wait and the soft reboot. The later Success checks then skip
	                    // the firmware read-back and the final done message.
	                    if (!RcxCom.FwResetReq(gate, 0x00000000, 0x00000003))
	                    {
	                        res.Success = false;
	                        res.Msg = "Unable to reboot for stack actualization";
	                        LOG.Error("Unable reboot; procedure halted");
	                    }
	                    else
	                    {
	                        LOG.Info("FwResetReq(UPDATESTART) sent to Netx90");
	                    }
	                    WaitStackCopy(progress);

	                    //--- STEP: apply update using soft reboot
	                    if (!RcxCom.Reboot(gate))
	                    {
	                        res.Success = false;
	                        res.Msg = "Unable to reboot for stack actualization";
	                        LOG.Error("Unable reboot; procedure halted");
							return res;
	                    }
	                    LOG.Info("Reboot sent to Netx90");
	                }
	            }

	            //--- STEP: verify that only the new protocol is stored (Netx52 storage)
	            if (res.Success && !is_netx90)
	            {
	                // VerifyStorage reports through res. A listing failure inside it is only a
	                // warning and leaves Success true.
	                VerifyStorage(gate, nx_filename, res);
	                if (!res.Success)
	                    return res;
	            }

				//--- STEP: (optional) read back the running fieldbus
				if (res.Success)
				{
					// The running firmware read here is only logged and does not affect the
					// result.
					FwInfo fw = RcxCom.GetFwInfo(gate);
	                if (fw != null)
	                {
						LOG.Info(string.Format("Fieldbus running after the update: {0}", fw));
	                }
				}

				progress.Percent = 100;
				if (res.Success)
				{
					res.Msg = "Update to '" + protocol_name + "' done";
					LOG.Info("Update procedure success");
				}
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.Msg = "Update to '" + protocol_name + "' failure";
                LOG.Error("Update halted due to an exception", ex);
            }
            return res;
        }

        /// <summary>
        /// Passes only when the storage lists nx_filename (case-insensitive) and nothing else.
        /// Example: a listing of the new file plus one old file sets Success false and names the
        /// old file. An empty listing fails because the new file is missing. A null listing cannot
        /// be checked and changes nothing.
        /// </summary>
        private static void VerifyStorage(IHilComGate gate, string nx_filename, HilUpdateResult res)
        {
            //--- STEP: list all files
            List<RcxCom.FileInfo> fr = RcxCom.DirList(gate);
            if (fr == null)
            {
                LOG.Warning("Unable to verify the fieldbus storage after the update");
                return;
            }

            bool has_new = false;
            List<string> leftover = new List<string>();
            foreach (RcxCom.FileInfo fini in fr)
            {
                if (string.Equals(fini.Name, nx_filename, StringComparison.OrdinalIgnoreCase))
                    has_new = true;
				else
					leftover.Add(fini.Name);
			}

			if (!has_new)
            {
                res.Success = false;
                res.Msg = "'" + nx_filename + "' is not stored on the board after the update";
				LOG.Error("Verify failed: '" + nx_filename + "' not found on the board");
                return;
            }

            if (leftover.Count > 0)
            {
                res.Success = false;
                res.Msg = "The board still holds the previous protocol (" + string.Join(", ", leftover) + ")";
                LOG.Error("Verify failed: leftover file(s) " + string.Join(", ", leftover));
                return;
            }

            LOG.Info("Verify: '" + nx_filename + "' is the only file stored on the board");
        }

        /// <summary>
        /// A fixed 15 s wait in thirty 500 ms sleeps; the target is not polled. Progress after
        /// sleep i is round(i*100/30), so it runs 0, 3, 7, ... 97 and never reaches 100 here.
        /// </summary>
        private static void WaitStackCopy(HilProgressState progress)
        {
            const int steps = 30;
            for (int i = 0; i < steps; i++)
            {
                Thread.Sleep(500);
                progress.Set((int)Math.Round((i * 100.0) / steps), "Stack copy");
            }
        }

		#endregion

		#region Fieldbus type helpers

		/// <summary>
		/// Convert a fieldbus type to its name.
		/// </summary>
		public static string HilFieldbusTypeToString(HilFieldbusType t)
		{
			// These display names double as the firmware names that GetRunningFieldbusType
			// matches. Any type outside these five cases throws.
			switch (t)
			{
				case HilFieldbusType.Ethercat: return "EtherCAT Slave";
				case HilFieldbusType.EthernetIp: return "EtherNet/IP Adapter";
				case HilFieldbusType.Powerlink: return "Powerlink Controlled Node";
				case HilFieldbusType.Profibus: return "PROFIBUS DP Slave";
				case HilFieldbusType.Profinet: return "PROFINET IO Device";
			}
			throw new Exception("Unknown type");
		}

		/// <summary>
		/// Convert an assigned protocol class to the fieldbus type. Returns null
		/// when the protocol class is not a fieldbus stack.
		/// </summary>
		public static HilFieldbusType? ProtocolClassToFieldbusType(ushort protocol_class)
		{
			// Uses the same codes as HilProtocolClass. CANopen (0x04), 0 and any unlisted code
			// give null.
			switch (protocol_class)
			{
				case 0x09:
					return HilFieldbusType.Ethercat;
				case 0x0A:
					return HilFieldbusType.EthernetIp;
				case 0x13:
					return HilFieldbusType.Profibus;
				case 0x15:
					return HilFieldbusType.Profinet;
				case 0x1A:
					return HilFieldbusType.Powerlink;
			}
			return null;
		}

		/// <summary>
		/// Return the fieldbus type the target is currently running, or null if unknown
		/// The running type is read from the protocol class or the firmware name.
		/// </summary>
		public static HilFieldbusType? GetRunningFieldbusType(HilState st)
		{
			// Without firmware info the result is null even if the protocol class is known.
			// Otherwise the channel 2 class wins. Failing that, FwInfo.Name is compared
			// case-insensitively with each display name, so a name of 'ethercat slave' maps to
			// Ethercat.
			if (st == null || st.FwInfo == null)
				return null;
			HilFieldbusType? t = ProtocolClassToFieldbusType(st.ProtocolClass);
			if (t != null)
				return t;
			foreach (HilFieldbusType fb in Enum.GetValues(typeof(HilFieldbusType)))
			{
				if (string.Equals(st.FwInfo.Name, HilFieldbusTypeToString(fb), StringComparison.OrdinalIgnoreCase))
					return fb;
			}
			return null;
		}

		/// <summary>
		/// Check whether a NetX User Level is enough to change a stack.
		/// </summary>
		public static bool CanChangeStack(AppSettings set, HilState st, uint ul)
		{
			// In Param mode, ul is compared with HilUpdateMinUl. In Param2 mode it is compared
			// with the level read from the target, and a null state denies the change. None always
			// denies, and any other mode throws. Example: in Param2 with UserLev_ParValue 3,
			// levels 3 and higher are allowed.
			switch (set.HilConfigMode)
			{
				case HilConfigMode.None:
					return false;

				case HilConfigMode.Param:
					return (ul >= set.HilUpdateMinUl);

				case HilConfigMode.Param2:
					return ((st != null) && ul >= st.UserLev_ParValue);

				default:
					throw new Exception(string.Format("Unknown AppSettings.HilConfigMode={0}", set.HilConfigMode));
			}
		}

		/// <summary>
		/// Compute what the user can do with the stack update window.
		/// </summary>
		public class HilUpdateChoices
		{
			public bool StackChangeAllowed;
			public HilFieldbusType? CurrentType;
			/// <summary>
			/// The type assigned by the OEM protocol class, or the running type when none is
			/// assigned.
			/// </summary>
			public HilFieldbusType? AllowedType;
			/// <summary>
			/// Set only when the allowed and running types match and firmware info exists. Entries
			/// of exactly this version are then dropped.
			/// </summary>
			public Version InstalledVersion;
			public readonly List<HilFieldbusInfo> Entries = new List<HilFieldbusInfo>();
			/// <summary>
			/// True only when stack change is off, a type is known, and no entry is left to
			/// install.
			/// </summary>
			public bool UpToDate;
		}
		/// <summary>
		/// Entries must match the chip family of the state. With stack change allowed, every such
		/// entry is offered. Otherwise only entries of AllowedType are offered, minus the installed
		/// version. Example: assigned 0x0A with EtherCAT running gives AllowedType EthernetIp and
		/// no installed version, so all EtherNet/IP entries for the chip are listed. With
		/// EtherNet/IP 2.1 running and entries 2.1 and 2.2, only 2.2 remains.
		/// </summary>
		public static HilUpdateChoices GetUpdateChoices(AppSettings set, HilState st, bool allow_stack_change)
        {
			HilUpdateChoices res = new HilUpdateChoices();
			res.StackChangeAllowed = allow_stack_change;
			res.CurrentType = GetRunningFieldbusType(st);
			HilFieldbusType? allowed;
			if (st != null)
				allowed = ProtocolClassToFieldbusType(st.AssignedProtocolClass);
			else
				allowed = null;
			res.AllowedType = (allowed != null ? allowed : res.CurrentType);
			bool is_netx90 = (st != null) && st.Netx90;
            // Without a configured list, the result keeps its types but has no entries and a null
            // InstalledVersion.
            if (set.HilFbs == null)
                return res;

			// st is non-null whenever CurrentType is set, because GetRunningFieldbusType returns
			// null for a null state. So st.FwInfo is reachable here.
			Version installed = (res.AllowedType != null && res.CurrentType != null && (res.AllowedType.Value == res.CurrentType.Value) && st.FwInfo != null)
				? st.FwInfo.Ver : null;
			res.InstalledVersion = installed;
			//--- STEP: filter the choice list
            foreach (HilFieldbusInfo fb in set.HilFbs)
            {
                if (fb.Netx90 != is_netx90)
                    continue;
                if (allow_stack_change)
                {
					res.Entries.Add(fb);
					continue;
				}
				if (res.AllowedType == null)
					continue;
				if (fb.Type != res.AllowedType.Value)
					continue;
				if (installed != null && (fb.Version == installed))
					continue;
				res.Entries.Add(fb);
			}
			//--- STEP: update may be skipped if already installed
			if (!allow_stack_change && res.AllowedType != null && res.Entries.Count == 0)
                res.UpToDate = true;
			LOG.Info(string.Format("HilUpdateChoices: change={0}, current={1}, " +
				"allowed={2}, assigned_pc=0x{3:x4}, " +
				"n={4}, uptodate={5}", res.StackChangeAllowed, res.CurrentType, res.AllowedType, (st != null ? st.AssignedProtocolClass : 0),
				res.Entries.Count, res.UpToDate));
			return res;
        }

        /// <summary>
		/// Issue a reboot request and reconnect in the same context, updating the
		/// Target.Network device status. This is the sequence expected after a download.
        /// </summary>
        public static bool RebootRequest(ComV3 mcom, Target.Network net, AppSettings set, int additional_nretries = 0)
        {
            //--- STEP #1: set the CONNECTION_REBOOTED status
            if (net.Reboot(mcom, false, false, -1, true, 0) != ReplyResult.NO_ERROR)
                return false;

            //--- STEP #2: reinitialize the network after the reboot
			return net.ReinitAfterReboot(mcom, additional_nretries, true, null);
		}
		#endregion

		#region Utility functions for HIL configuration

		/// <summary>
		/// Reads IP settings from target memory by resolving symbol names in the target symbol
		/// table and reading all fields in one MemoryRead. Both readers return false when target or
		/// com is null or the read fails, and in those cases the addresses stay null.
		/// </summary>
		public class HilCfgUtils
		{
			public static bool HilGetEoeParams(Target.Target t, ComV3 com,
	            out byte[] mac, out IPAddress addr, out IPAddress mask, out IPAddress gw,
	            out IPAddress dns, out string dns_name)
			{
				mac = null; addr = null; mask = null; gw = null; dns = null; dns_name = null;
				if (t == null || com == null)
				{
					LOG.Error("HilGetEoeParams: Null target or com");
					return false;
				}

				// The list is built in a fixed order of 54 byte fields, so the data indexes are:
				// MAC 0-5, IP 6-9, mask 10-13, gateway 14-17, DNS server 18-21, DNS name 22-53.
				List<Symbol.Field> lst = new List<Symbol.Field>();
				GetSymbolFieldArray(lst, t, "eoe_config.MacAddr", 6);
				GetSymbolFieldArray(lst, t, "eoe_config.IpAddr", 4);
				GetSymbolFieldArray(lst, t, "eoe_config.SubnetMask", 4);
				GetSymbolFieldArray(lst, t, "eoe_config.DefaultGateway", 4);
				GetSymbolFieldArray(lst, t, "eoe_config.DnsServer", 4);
				GetSymbolFieldArray(lst, t, "eoe_config.DnsName", 32);
				Symbol.Field[] fields = lst.ToArray();
				object[] data = new object[lst.Count];
	            ReplyResult res = t.MemoryRead(com, fields, data, 0, (uint)lst.Count);
	            if (res != ReplyResult.NO_ERROR)
	            {
	                LOG.Error("HilGetEoeParams: cannot read eoe_config (res=" + res.ToString() + ")");
	                return false;
	            }

	            mac = new byte[6];
	            for (int i = 0; i < 6; i++) { mac[i] =((byte)data[i]); }
	            byte[] ip4 = new byte[4];
	            // The IP bytes come in symbol order, so data[6..9] holding 192, 168, 0, 10 give
	            // 192.168.0.10.
	            for (int i = 0; i < 4; i++) { ip4[i] = ((byte)data[i + 6]); }
	            addr = new IPAddress(ip4);
	            for (int i = 0; i < 4; i++) { ip4[i] = ((byte)data[i + 10]); }
	            mask = new IPAddress(ip4);
	            for (int i = 0; i < 4; i++) { ip4[i] = ((byte)data[i + 14]); }
	            gw = new IPAddress(ip4);
				for (int i = 0; i < 4; i++) { ip4[i] = ((byte)data[i + 18]); }
				dns = new IPAddress(ip4);
	            byte[] n32 = new byte[32];
	            for (int i = 0; i < 32; i++) { n32[i] = ((byte)data[i + 22]); }
	            // The DNS name keeps all 32 bytes as ASCII, including any trailing zero bytes.
	            dns_name = Encoding.ASCII.GetString(n32);

				LOG.Info(string.Format("HilViewer: Eoe config ip={0}, mask={1}, gateway={2}",
					addr, mask, gw));
				return true;
			}

			/// <summary>
			/// Adds one field per element, named eoe_config.IpAddr[0] up to index n_elems-1.
			/// </summary>
			private static void GetSymbolFieldArray(List<Symbol.Field> list, Target.Target t, string sym_name, uint n_elems)
			{
				for (int i = 0; i < n_elems; i++)
				{
					string path = sym_name + "[" + i + "]";
					list.Add(t.SymTable.GetSymbolField(path, false));
				}
			}

			public static bool HilGetSockParams(Target.Target t, ComV3 com,
	            out IPAddress addr, out IPAddress mask, out IPAddress gw)
			{
				addr = null; mask = null; gw = null;
				if (t == null || com == null)
				{
					LOG.Error("HilGetSockParams: Null target or com");
					return false;
				}

				// The three symbols are looked up before any read. An exception from the lookup is
				// taken to mean the firmware has no socket parameters.
				List<Symbol.Field> lst = new List<Symbol.Field>();
	            try
	            {
	                lst.Add(t.SymTable.GetSymbolField("hil_sock_ipaddr", false));
	                lst.Add(t.SymTable.GetSymbolField("hil_sock_mask", false));
	                lst.Add(t.SymTable.GetSymbolField("hil_sock_gwaddr", false));
	            }
	            catch
	            {
	                LOG.Error("Unable to read socket parameters, firmware do not support this feature");
	                return false;
	            }
	            Symbol.Field[] fields = lst.ToArray();
				object[] data = new object[lst.Count];
	            ReplyResult res = t.MemoryRead(com, fields, data, 0, (uint)lst.Count);
	            if (res != ReplyResult.NO_ERROR)
	            {
	                LOG.Error("HilGetSockParams: cannot read eoe_config (res=" + res.ToString() + ")");
	                return false;
	            }

	            // Each value is read as a uint, passed through Binutils.LEtoBE, and given to the
	            // IPAddress(long) constructor.
	            addr = new IPAddress((long)Binutils.LEtoBE((uint)data[0]));
	            mask = new IPAddress((long)Binutils.LEtoBE((uint)data[1]));
	            gw = new IPAddress((long)Binutils.LEtoBE((uint)data[2]));

	            LOG.Info(string.Format("HilViewer: Sock config ip={0}, mask={1}, gateway={2}",
					addr, mask, gw));
				return true;
			}
		}
		#endregion
    }
}
