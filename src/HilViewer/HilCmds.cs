/*
 * Two server commands talk to the network interface through a HilComGateTarget built on the
 * connected ModbusCom. hil_info prints the running fieldbus name, version and release date.
 * hil_update downloads a firmware file with HilEngine.HilUpdate, then reboots and reconnects the
 * target with HilEngine.RebootRequest. Both commands refuse to run while ModbusCom is null, and
 * both first read the hardware identity, treating a null answer as an interface that does not
 * respond. Each result goes back as a CmdResult holding a success flag and text.
 */
using System;
using System.IO;
using System.Threading;
using Norlania;
using Norlania.Com;
using static Norlania.Com.HilPackets;
using Norlania.Server;

namespace HilViewer
{
	/// <summary>
	/// Server command that just queries and display the fieldbus info
	/// of the currently connected network interface.
	/// </summary>
	internal class HilInfoCmd : AbstractCmd
	{
		public HilInfoCmd(Target.Network net, AppSettings set)
			: base("hil_info", net, set)
		{}

		/// <summary>
		/// The hardware identity is read before the firmware info, so a silent interface gets its
		/// own message. The three CRLF-separated lines are built only when both reads succeed.
		/// </summary>
		public override CmdResult Exec(string[] tokens, ServerData data)
		{
			if (data.ModbusCom == null)
				return new CmdResult(false, "hil_info: target is disconnected");
			HilComGateTarget gate = new HilComGateTarget(data.ModbusCom);
			HwIdent hwident = RcxCom.ReadHwIdent(gate);
			if (hwident == null)
				return new CmdResult(false, "hil_info: the network interface does not answer");
			FwInfo info = RcxCom.GetFwInfo(gate);
            if (info == null)
                return new CmdResult(false, "hil_info: unable to read info");
			string res = "Fieldbus: " + info.Name + "\r\n";
			res += "Version: " + info.Ver.ToString() + "\r\n";
			// The release time is shown as year, abbreviated month name and day, and the month
			// name comes from the current culture.
			res += "Release: " + info.RelTime.ToString("yyyy/MMM/dd") + "\r\n";
			return new CmdResult(true, res);
		}

		public override string BriefHelp()
		{
			return "hil_info";
		}

		public override string FullHelp()
		{
			string res = "";
			res += "# hil_info\r\n";
			res += "#  get information from the network interface";
			return res;
		}
    }

    /// <summary>
    /// Server updater command that delegates real firmware update procedure
    /// to the HilEngine.
    /// </summary>
    internal class HilUpdateCmd : AbstractCmd
	{
		public HilUpdateCmd(Target.Network net, AppSettings set)
			: base("hil_update", net, set)
		{}

		/// <summary>
		/// tokens[0] is the command name itself, so the file path is tokens[1] and the optional
		/// chip override is tokens[2].
		/// </summary>
		public override CmdResult Exec(string[] tokens, ServerData data)
		{
			//--- STEP #1: arg #2 is the  firmware file to be updated
			if (tokens.Length < 2)
			{
				return new CmdResult(false, "usage: hil_update <update_file> [netx90]");
			}
			string nx_filename = tokens[1];
			if (!File.Exists(nx_filename))
				return new CmdResult(false, "hil_update: cannot find file '" + nx_filename + "'");
          
			//--- STEP: file name without path
			string nx_protname = Path.GetFileName(nx_filename);

            if (data.ModbusCom == null)
				return new CmdResult(false, "hil_update: target is disconnected");

			//--- STEP: read hwident and decide procedure (optional SCRIPT token override)
			HilComGateTarget com = new HilComGateTarget(data.ModbusCom);
			HwIdent hwident = RcxCom.ReadHwIdent(com);
			if (hwident == null)
				return new CmdResult(false, "hil_update: the network interface does not answer");
			LOG.Info(string.Format("ReadHwIdent(): {0}", hwident));
            // Chip detection can only be widened. The 'netx90' token, matched case-insensitively,
            // forces the netx90 procedure, but nothing forces the other procedure.
            bool is_netx90 = (hwident.ulChipType == HilEngine.CHIP_TYPE_NETX90);
			if (tokens.Length >= 3 && tokens[2].ToLower() == "netx90")
				is_netx90 = true;
            LOG.Info(string.Format("hil_update: netx90={0}", is_netx90));
            
            //--- STEP: run the HilEngine update procedure
            FileStream stream = new FileStream(nx_filename, FileMode.Open, FileAccess.Read);
			// The stream is opened read-only just before this call and closed after it returns.
			// HilUpdate wraps its steps in its own catch-all and reports failures through
			// res.Success.
			HilEngine.HilUpdateResult res = HilEngine.HilUpdate(com, AppSet,
				nx_filename, nx_protname, stream, is_netx90, RcxCom.DefaultProgress);
			stream.Close();

            if (!res.Success)
                return new CmdResult(false, "hil_update: " + res.Msg);
            
            //--- STEP: wait few sec waiting for machine identification
            for (int ix = 0; ix < 10; ix++)
                Thread.Sleep(500);

            //--- STEP: reboot target net interface
            try
			{
				// This runs only after a successful download and a fixed 5 s pause of ten 500 ms
				// sleeps. The reboot asks for 10 extra reconnection retries, and any exception is
				// reported as a failed reboot.
				HilEngine.RebootRequest(data.ModbusCom, Net, AppSet, 10);
            }
            catch
            {
                return new CmdResult(false, "hil_update: Unable to reboot target");
            }
			return new CmdResult(true, "hil_update: update to '" + nx_filename + "' done");
		}

		public override string BriefHelp()
		{
			// The brief help omits the optional netx90 token that FullHelp documents.
			return "hil_update <file_name>";
		}

		public override string FullHelp()
		{
			string res = "";
			res += "# hil_update <file_name> [netx90]\r\n";
			res += "#  perform network interface update from specified filename\r\n";
			res += "#  the chip type is detected on the target, the optional 'netx90' token\r\n";
			res += "#  only forces the netx90 procedure";
			return res;
		}
	}
}
