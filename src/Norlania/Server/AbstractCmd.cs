/*
 * Base for server commands: keeps the command name, target network and settings for subclasses,
 * and supplies default results and help texts that a subclass may override.
 */
namespace Norlania.Server
{
	public abstract class AbstractCmd : IServerCmd
	{
		protected string CmdName;
		protected Target.Network Net;
		protected AppSettings AppSet;

		public AbstractCmd(string cmd_name, Target.Network net, AppSettings set)
		{
			CmdName = cmd_name;
			Net = net;
			AppSet = set;
		}

		public virtual CmdResult Exec(string[] tokens, ServerData data)
		{
			// A command that does not override Exec always fails with this text.
			return new CmdResult(false, "AbstractExec");
		}

		public virtual string BriefHelp()
		{
			return "No info";
		}

		public virtual string FullHelp()
		{
			return "No information for this command";
		}

		public virtual string GetName()
		{
			return CmdName;
		}
	}
}
