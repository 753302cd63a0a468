/*
 * Implements the disconnect console command. It calls Disconnect on each network target in array
 * order, then disposes the shared Modbus channel held in ServerData and clears it. Later commands
 * that check data.ModbusCom then see the network as disconnected.
 */
using System;

namespace Norlania.Server
{
    public class DisconnectCmd : AbstractCmd
    {
        public DisconnectCmd(Target.Network net, AppSettings set)
            : base("disconnect", net, set)
        {
        }
        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            try
            {
                for (int i = 0; i < Net.Targets.Length; i++)
                {
                    Net.Targets[i].Disconnect();
                }
                if (data.ModbusCom != null)
                {
                    data.ModbusCom.Dispose();
                }
                data.ModbusCom = null;
                return new CmdResult(true, "Network disconnected");
            }
            catch (Exception ex)
            {
                // The channel reference is dropped even when a disconnect or dispose throws, so
                // later commands report the target as disconnected instead of using a partly
                // released channel.
                data.ModbusCom = null;
                return new CmdResult(false, "Cannot disconnect (" + ex.Message + ")");
            }
        }

        public override string BriefHelp()
        {
            return "disconnect";
        }

        public override string FullHelp()
        {
            return ""
                + "# disconnect\r\n"
                + "#  release communication resources";
        }
    }
}
