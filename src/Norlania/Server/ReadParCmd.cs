/*
 * Implements read_par: it parses a target index and a parameter number from the tokens, asks the
 * selected target to read that parameter over the shared Modbus channel into the ServerData
 * parameter cache, and prints the cached entry in hex. The optional full token adds the entry's
 * limits and attributes to the output.
 */
using System;
using System.Linq;
using Norlania.Com;

namespace Norlania.Server
{
    public class ReadParCmd : AbstractCmd
    {
        public ReadParCmd(Target.Network net, AppSettings set) : base("read_par", net, set)
        {
        }
        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            if (tokens.Length < 2)
            {
                return new CmdResult(false, "usage: read_par <target> <par_n> [full]");
            }

            ushort target = 0;
            try
            {
                target = ushort.Parse(tokens[1]);
                // Target indexes are zero-based, so with three targets the largest accepted value
                // is 2 and the message reports Max target number is 2.
                if (target >= Net.Targets.Length)
                {
                    return new CmdResult(false, string.Format("Max target number is {0}", Net.Targets.Length - 1));
                }
            }
            catch
            {
                return new CmdResult(false, "read_par: unable to parse 'target'");
            }

            ushort par_n = 0;
            try
            {
                // Any exception while reading or parsing the third token, including when it is
                // absent, becomes the par_n parse error.
                par_n = ushort.Parse(tokens[2]);
            }
            catch
            {
                return new CmdResult(false, "read_par: unable to parse 'par_n'");
            }

            bool output_full = false;
            // Tokens after par_n are compared case-insensitively; any one equal to full switches
            // on the long output and the others are ignored.
            for (int i = 3; i < tokens.Length; i++)
            {
                if (tokens[i].ToLower() == "full")
                {
                    output_full = true;
                }
            }

            byte pl = 0;
            if (data.ModbusCom == null)
            {
                return new CmdResult(false, "read_par: target is disconnected");
            }

            ReplyResult rd_res;
            // The last argument is the cache row data.ParamDatas[target][pl]; after an OK reply,
            // the output below reads the entry at par_n from that same row.
            rd_res = Net.Targets[target].Param_ReadData(data.ModbusCom,
                31, par_n, 1, pl, 
                data.ParamDatas[target][pl]);
            if(rd_res != ReplyResult.OK)
            {
                return new CmdResult(false, "read_par: " + rd_res.ToString());
            }
            
            Norlania.Com.ComV3.ParamData pd = data.ParamDatas[target][pl][par_n];
            if (output_full)
            {
                // X4 pads to at least four hex digits, so par_n 5 with value 300 prints P5=0x012C.
                return new CmdResult(true, string.Format("P{0}=0x{1:X4} Min=0x{2:X4} Max=0x{3:X4} Attr=0x{4:X4}",
                    par_n, pd.Value, pd.Min, pd.Max, pd.Attribs));
            }
            else
            {
                return new CmdResult(true, string.Format("P{0}=0x{1:X4}",
                    par_n, pd.Value));
            }
        }

        public override string BriefHelp()
        {
            return "read_par <target> <par_n> [full]";
        }

        public override string FullHelp()
        {
            return ""
                + "# read_par <target> <par_n> [full]\r\n"
                + "#  read a parameter from target (target=0 is first one)\r\n"
                + "#  par_n=0 is the first parameter\r\n"
                + "#  if full is not specified, parameter value will be read\r\n"
                + "#  if full is specified also parameter attribute will be shown";
        }
    }
}
