namespace Norlania.Server
{
	/// <summary>
	/// Commands exported to client from server, returns server data from result.
	/// </summary>
	public interface IServerCmd
	{
		/// <summary>
		/// The command name the server matches the first token against.
		/// </summary>
		string GetName();
		CmdResult Exec(string[] tokens, ServerData data);
		string BriefHelp();
		string FullHelp();
	}
}
