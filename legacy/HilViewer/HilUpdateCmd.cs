using System.IO;

using Norlania.Server;

namespace HilViewer
{
	/// <summary>
	/// Command to perform Network Module SW update.
	/// </summary>
	internal class HilUpdateCmd : AbstractCmd
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="net">Target Network interface</param>
		public HilUpdateCmd(Target.Network net, AppSettings set)
			: base("hil_update", net, set)
		{   
		}

		/// <summary>
		/// Execute command
		/// </summary>
		/// <param name="tokens">Command tokens</param>
		/// <param name="data">Server data</param>
		/// <returns>Command result</returns>
		public override CmdResult Exec(string[] tokens, ServerData data)
		{  
		   // tokens[0] is the command name, so the file path is tokens[1]; extra tokens are
		   // ignored.
		   if ( tokens.Length < 2 )
			  return new CmdResult(false, "usage: hil_update <update_file>");

		   string file = tokens[1];
		   if ( !File.Exists(file) )
			  return new CmdResult(false, "hil_update: cannot find file '" + file + "'");

		   // A null ModbusCom means no connection to the target.
		   if ( data.ModbusCom == null )
			return new CmdResult(false, "hil_update: target is disconnected");

		   try {
			// Reboot with argument 0 before uploading; any exception here aborts the command, so
			// no update is attempted on a target that did not accept the reboot.
			HilViewer.RebootRequest(data.ModbusCom, Net, AppSet, 0);
		   } catch {
			return new CmdResult(false, "hil_update: unable to reboot target");
		   }

		   // finally perform update
		   HilViewer.HilUpdateResult res = HilViewer.HilUpdate(data.ModbusCom, Net, AppSet, file);
		   if ( !res.Success )
			  return new CmdResult(false, "hil_update: " + res.Msg);

		   try {
			// Second reboot, with argument 10, runs only after a successful update. If it throws,
			// the update is reported as failed even though the upload already succeeded.
			HilViewer.RebootRequest(data.ModbusCom, Net, AppSet, 10);
		   } catch {
			return new CmdResult(false, "hil_update: Unable to reboot target");			
		   }


		   return new CmdResult(true, "hil_update: update to '" + file + "' done");
		}

		/// <summary>
		/// Brief help
		/// </summary>
		/// <returns>Help string</returns>
		public override string BriefHelp()
		{
			return "hil_update <file_name>";
		}

		/// <summary>
		/// Full help text
		/// </summary>
		/// <returns>Help string</returns>
		public override string FullHelp()
		{
			string r = "";
			r += "# hil_update <file_name>\r\n";
			r += "#  perform network interface update from specified filename";
			return r;
		}
	}
}
