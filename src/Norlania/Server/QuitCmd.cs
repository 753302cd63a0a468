/*
 * Implements the quit command, which only clears data.Running and returns a farewell result;
 * stopping the server loop and releasing communication are left to whatever code watches that
 * flag.
 */
using System.Linq;

namespace Norlania.Server
{
    public class QuitCmd : AbstractCmd
    {
        public QuitCmd(Target.Network net, AppSettings set) : base("quit", net, set)
        {
        }
        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            data.Running = false;
            return new CmdResult(true, "Stop, goodbye.");
        }

        public override string BriefHelp()
        {
            return "quit";
        }

        public override string FullHelp()
        {
            return ""
                + "# quit\r\n"
                + "#  exit from Norlania releasing comunication";
        }
    }
}
