/*
 * Answers the get_status command: it checks the target index, refreshes that target's status over
 * the shared Modbus link, and formats the status fields and raw data bytes into one reply line.
 */
namespace Norlania.Server
{
	public class GetStatusCmd : AbstractCmd
	{
		public GetStatusCmd(Target.Network net, AppSettings set) : base("get_status", net, set)
		{
		}

		public override CmdResult Exec(string[] tokens, ServerData data)
		{
			if (tokens.Length < 2)
			{
				return new CmdResult(false, "usage: get_status <target>");
			}
			ushort target = 0;
			try
			{
				// ushort.Parse throws on text, on negatives and on values above 65535, and the
				// catch turns that into the parse error; an index past the list, such as 5 with
				// three targets, reports 'Max target number is 2'.
				target = ushort.Parse(tokens[1]);
				if (target >= Net.Targets.Length)
				{
					return new CmdResult(false, string.Format("Max target number is {0}", Net.Targets.Length - 1));
				}
			}
			catch
			{
				return new CmdResult(false, "get_status: unable to parse 'target'");
			}
			Norlania.Com.StatusDataFormat format = Norlania.Com.StatusDataFormat.StatusData;
			// The format token is read only when exactly three tokens are given, and a non-numeric
			// one keeps StatusData.
			if (tokens.Length == 3)
			{
				int fmt = 0;
				if (int.TryParse(tokens[2], out fmt))
				{
					format = (Norlania.Com.StatusDataFormat)fmt;
				}
			}
			// The length comes from the settings entry with the same index, so AppSet.Targets must
			// line up with Net.Targets; any result other than zero aborts the command.
			Norlania.Com.ReplyResult res = Net.Targets[target].StatusRefresh(data.ModbusCom, 0, AppSet.Targets[target].StatusDataLength, format);
			if (res != 0)
			{
				return new CmdResult(false, "get_status error: " + res.ToString());
			}
			Norlania.Com.TargetStatus2Data status = Net.Targets[target].StatusData;
			string bytes = "";
			for (int i = 0; i < status.DataLen; i++)
			{
				bytes += string.Format("0x{0:x2}", status.Data[i]);
				if (i != status.DataLen - 1)
				{
					bytes += ", ";
				}
			}
			return new CmdResult(true, string.Format("Status={0:d5}, AlrCode={1:d5}, UserLev={2}, TrStatus={3}, Data=[{4}]", status.MachineStatus, status.AlarmCode, status.UserLevel, status.TracingStatus, bytes));
		}

		public override string BriefHelp()
		{
			return "get_status <target>";
		}

		public override string FullHelp()
		{
			string s = "";
			s += "# get_status <target>\r\n";
			s += "#  shows current status for target (target=0 is first one)\r\n";
			s += "#  including: userlevel, machinestate, alarmcode etc.";
			return s;
		}
	}
}
