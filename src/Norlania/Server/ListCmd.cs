/*
 * Handles the list_cmd server command, which acts on one configured list of one target over the
 * server's Modbus link. Exec checks the target and list indexes and passes the lowercased
 * sub-command to Format or Dump. Format starts a format and then polls its status until the list
 * reports it finished or the list's timeout runs out. Dump asks how many records the list holds,
 * downloads each one in index order, and returns them as hex text.
 */
using Norlania.Com;
using Target;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Norlania.Server
{
    public class ListCmd : AbstractCmd
    {
        public ListCmd(Target.Network net, AppSettings set) : base("list_cmd", net, set) { }

        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            // Four tokens are needed because tokens[0] is the command name, so "list_cmd 0 1 dump"
            // is the shortest valid line.
            if (tokens.Length < 4) return new CmdResult(false, "usage: list_cmd <target> <list> <cmd>");

            ushort tgtN = 0;
            try
            {
                // ushort.Parse throws on negative, non-numeric or over-65535 text, and the catch
                // below turns that into a parse error reply.
                tgtN = ushort.Parse(tokens[1]);
                if (tgtN >= Net.Targets.Length) return new CmdResult(false, String.Format("Max target number is {0}", Net.Targets.Length - 1));
            }
            catch { return new CmdResult(false, "target_cmd: unable to parse 'target'"); }

            byte listN = 0;
            try
            {
                // The list index must fit a byte, so "256" or "-1" fails here; it is also bounded
                // by the chosen target's list settings.
                listN = byte.Parse(tokens[2]);
                if (listN >= AppSet.Targets[tgtN].ListSettings.Length) return new CmdResult(false, String.Format("Max list number is {0}", AppSet.Targets[tgtN].ListSettings.Length - 1));
            }
            catch { return new CmdResult(false, "list_cmd: unable to parse 'list'"); }

            // The sub-command is lowercased, so "FORMAT" and "Dump" are accepted too.
            switch(tokens[3].ToLower())
            {
                case "format": return Format(data, tgtN, listN);
                case "dump": return Dump(data, tgtN, listN);

                default: return new CmdResult(false, "list_cmd: unable to parse command");
            }
        }

        private CmdResult Format(ServerData data, ushort target, byte list)
        {
            if (target >= AppSet.Targets.Length) return new CmdResult(false, "list_cmd=format: target out of range");
            if (list >= AppSet.Targets[target].ListSettings.Length) return new CmdResult(false, "list_cmd=format: list out of range");

            Norlania.Com.ReplyResult err;
            Target.Target t = Net.Targets[target];
            ushort reply;
            bool is16bit = AppSet.Targets[target].ListSettings[list].Is16bit;
            // This call only starts the format; completion is learned solely by the status polling
            // below.
            err = t.ListCmd(data.ModbusCom, list, Target.Target.ListCmdType.FORMAT, is16bit, out reply);
            if (err != ReplyResult.OK) return new CmdResult(false, "list_cmd=format: error: " + err);
            //wait for completion
            ListSettings ls = AppSet.Targets[target].ListSettings[list];

            int waitMs = 250;
            bool OK = false;
            // Each pass sleeps before it polls and adds 250 ms, so FormatTimeoutMs = 1000 gives
            // polls at about 250, 500, 750 and 1000 ms; a timeout of 0 or less runs no poll and
            // yields Timeout.
            for (int i = 0; i < ls.FormatTimeoutMs; i += waitMs)
            {
                System.Threading.Thread.Sleep(waitMs);
                err = t.ListCmd(data.ModbusCom, list, Target.Target.ListCmdType.QUERY_FORMAT_STATUS, is16bit, out reply);
                if (err != ReplyResult.OK)
                {
                    return new CmdResult(false, String.Format("list_cmd=format: cannot poll status (Err={2})", t.Name, ls.Name, err));
                }

                // Only status values 1 and 4 end the wait; any other value keeps the loop polling.
                if ((reply == 1) || (reply == 4))
                {
                    OK = true;
                    break;
                }
            }

            if (OK) return new CmdResult(true, "list_cmd=format - OK");
            else return new CmdResult(false, "list_cmd=format - Timeout");
        }

        private CmdResult Dump(ServerData data, ushort target, byte list)
        {
            if (target >= AppSet.Targets.Length) return new CmdResult(false, "list_cmd=format: target out of range");
            if (list >= AppSet.Targets[target].ListSettings.Length) return new CmdResult(false, "list_cmd=format: list out of range");

            Target.Target t = Net.Targets[target];
            ListSettings ls = AppSet.Targets[target].ListSettings[list];

            //get current items number
            List<byte[]> records = new List<byte[]>();

            bool is16bit = AppSet.Targets[target].ListSettings[list].Is16bit;
            ushort reply;
            // For QUERY_N the reply holds the number of records now in the list, which bounds the
            // download loop.
            Norlania.Com.ReplyResult err = t.ListCmd(data.ModbusCom, list, Target.Target.ListCmdType.QUERY_N, is16bit, out reply);
            if (err != ReplyResult.OK) return new CmdResult(false, "list_cmd=dump: error: " + err);

            //for each record
            for (int i = 0; i < reply; i++)
            {
                // A fresh buffer is needed for each record because every array is kept in records;
                // one shared buffer would make all entries equal the last read.
                byte[] dump = new byte[ls.RecordSize];
                err = t.ListReadData(data.ModbusCom, list, (ushort)i, ls.RecordSize, dump, is16bit);

                // Any failed record read aborts the whole dump, and records already read are
                // dropped.
                if (err != ReplyResult.OK) return new CmdResult(false, String.Format("list_cmd=dump: unable to download record {2} (err={3})", t.Name, ls.Name, i, err));
                records.Add(dump);
                LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, String.Format("List {0}\\{1}: downloaded {2}/{3} records", t.Name, ls.Name, i + 1, reply));
            }

            //result
            StringBuilder r = new StringBuilder();
            r.AppendFormat("list_cmd=dump\r\n");
            for (int i = 0; i < records.Count; i++)
            {
                // Each record becomes one line such as "  name\list\3=[0a,ff,00]", with two
                // lowercase hex digits per byte and no trailing comma.
                r.AppendFormat("  {0}\\{1}\\{2}=[", t.Name, ls.Name, i);
                byte[] rec = records[i];
                for (int j = 0; j < rec.Length;j++)
                {
                    r.AppendFormat("{0:x2}",rec[j]);
                    if (j < rec.Length - 1) r.Append(",");
                }
                r.Append("]\r\n");
            }

            return new CmdResult(true, r.ToString());
        }

        public override string BriefHelp()
        {
            return "list_cmd <target> <list> <cmd>";
        }

        public override string FullHelp()
        {
            return
            "# list_cmd <target> <list> <cmd>\r\n" +
            "#  list command to target (target=0 is first one) and on a list (list=0 is first one)\r\n" +
            "#  available cmd:\r\n" +
            "#   - format: reset list and wait for completion\r\n";
        }
    }
}
