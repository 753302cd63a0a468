/*
 * Implements the hil_info console command. When the target has a Modbus connection, it asks RcxCom
 * for the firmware identity and formats the name, version and release date into a multi-line
 * reply. Otherwise, or when no info comes back, it returns a failed CmdResult with a message.
 */
using System;

using Norlania.Server;
using Norlania.Com;

using HT = HilViewer.Target;

namespace HilViewer
{
	class HilInfoCmd : AbstractCmd
	{
		public HilInfoCmd(HT.Network net, AppSettings set) : base("hil_info", net, set) { }

		public override CmdResult Exec(string[] tokens, ServerData data)
		{
			//
			// check connection
			if (data.ModbusCom == null) {
				return new CmdResult(false, "hil_info: target is disconnected");
			}

			//
			// Get Data
			//
			HilPackets.FwInfo info = RcxCom.GetFwInfo(data.ModbusCom);
			if (info==null) {
				return new CmdResult(false, "hil_info: unable to read info");
			}

			//
			// Process FwInfo packet
			//
			string rep = "Fieldbus: " + info.Name + "\r\n";
			rep += "Version: " + info.Ver.ToString() + "\r\n";
			// "MMM" is formatted with the current culture, so the month abbreviation in the reply
			// differs between locales.
			rep += "Release: " + info.RelTime.ToString("yyyy/MMM/dd") + "\r\n";

			return new CmdResult(true, rep);
		}

		public override string BriefHelp()
		{
			return "hil_info";
		}

		public override string FullHelp()
		{
			string rep = "";
			rep += "# hil_info\r\n";
			rep += "#  get information from the network interface";
			return rep;
		}


	}
}
