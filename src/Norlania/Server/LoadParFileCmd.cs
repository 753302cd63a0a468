/*
 * Runs the load_par_file command. For every target in turn it reads the same parameter file and
 * keeps only batch-load parameters unless select_all is given. It writes them over the shared
 * Modbus link and sums written parameters against attempted ones for the reply.
 */
using System.Collections.Generic;
using System.IO;

namespace Norlania.Server
{
	public class LoadParFileCmd : AbstractCmd
	{
		public LoadParFileCmd(Target.Network net, AppSettings set) : base("load_par_file", net, set)
		{
		}

		public override CmdResult Exec(string[] tokens, ServerData data)
		{
			if (tokens.Length < 2)
			{
				return new CmdResult(false, "usage: " + BriefHelp());
			}
			string fileName = tokens[1];
			if (!File.Exists(fileName))
			{
				return new CmdResult(false, "Cannot find file '" + fileName + "'");
			}
			bool selectAll = false;
			if (tokens.Length > 2 && tokens[2].ToLower() == "select_all")
			{
				selectAll = true;
			}
			int written = 0;
			int total = 0;
			// A basic write error on any target stops the loop at once, and targets handled before
			// it keep what was already written.
			for (int t = 0; t < Net.Targets.Length; t++)
			{
				string err = "";
				List<Param> pars = Param.LoadParamXmlFile(AppSet, Net, 0, t, fileName, data.ParamDesc, Param.ParamFileEncryptMode.NO_ENCRYPT, out err);
				if (!selectAll)
				{
					pars.RemoveAll(x => !x.Desc.BatchLoad);
				}
				Param.WriteParListRes res = Param.WriteParList(AppSet, Net, data.ModbusCom, pars, null);
				if (res.BasicError)
				{
					return new CmdResult(false, "Parameter list write error");
				}
				total += res.UserPars.Count;
				written += res.UserParsOk.Count;
			}
			// Counts add up over all targets: 10 of 10 on one and 6 of 8 on another give
			// 'Partially done (16/18 param written)'. With nothing to write, 0 equals 0 and the
			// reply is Done.
			if (written == total)
			{
				return new CmdResult(true, string.Format("Done ({0} param written)", written));
			}
			return new CmdResult(true, string.Format("Partially done ({0}/{1} param written)", written, total));
		}

		public override string BriefHelp()
		{
			return "load_par_file <file_name> [select_all]";
		}

		public override string FullHelp()
		{
			string s = "";
			s += "# " + BriefHelp() + "\r\n";
			s += "#  read a parameter file and load it to the target\r\n";
			s += "#  select_all: force all parameter will be loaded (included LoadBatch=false)\r\n";
			return s;
		}
	}
}
