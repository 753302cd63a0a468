/*
 * Implements write_par: it validates the target, parameter number and value tokens, then writes
 * the value to the selected target over the shared Modbus channel. AppSet.WorkingUse32bitPar
 * chooses between the 32-bit and the 16-bit write. On success the written value is stored in the
 * ServerData parameter cache. The optional save flag is passed through to the write call, and the
 * reply echoes the value with a [WR] or [WR+SAVE] tag.
 */
using System;
using Norlania.Com;

namespace Norlania.Server
{
    public class WriteParCmd : AbstractCmd
    {
        public WriteParCmd(Target.Network net, AppSettings set)
            : base("write_par", net, set)
        {
        }
        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            if (tokens.Length < 4)
            {
                return new CmdResult(false, BriefHelp());
            }
            
            ushort target = 0;
            try
            {
                target = ushort.Parse(tokens[1]);
                if (target >= Net.Targets.Length)
                {
                    return new CmdResult(false, string.Format("Max target number is {0}", Net.Targets.Length - 1));
                }
            }
            catch
            {
                return new CmdResult(false, "write_par: unable to parse 'target'");
            }

            ushort par_n = 0;
            try
            {
                par_n = ushort.Parse(tokens[2]);
            }
            catch
            {
                return new CmdResult(false, "write_par: unable to parse 'par_n'");
            }
            
            uint par_value = 0;
            try
            {
                // Decimal input is parsed as int and reinterpreted as uint, so -1 becomes
                // 0xFFFFFFFF; decimal text above int.MaxValue fails here and, lacking a 0x prefix,
                // is rejected below.
                par_value = (uint)int.Parse(tokens[3]);
            }
            catch
            {
                // A hex value such as 0x1F fails the decimal parse and reaches this branch, where
                // the digits after the prefix give 31.
                if (tokens[3].ToLower().StartsWith("0x"))
                {
                    try
                    {
                        par_value = uint.Parse(tokens[3].Substring(2),
                            System.Globalization.NumberStyles.HexNumber);
                    }
                    catch
                    {
                        return new CmdResult(false, string.Format("write_par: unable to parse hex '{0}'", tokens[3]));
                    }
                }
                else
                {
                    return new CmdResult(false, string.Format("write_par: unable to parse '{0}'", tokens[3]));
                }
            }

            bool save = false;
            // As with full in read_par, any later token equal to save, in any letter case, turns
            // on saving.
            for (int i = 4; i < tokens.Length; i++ )
            {
                if (tokens[i].ToLower() == "save")
                {
                    save = true;
                }
            }

            // The parameter count comes from the length of the cached row
            // data.ParamDatas[target][pl], which also keeps the cache update at the end inside
            // that row.
            byte pl = 0;
            if (data.ModbusCom == null)
            {
                return new CmdResult(false, "write_par: target is disconnected");
            }
            
            // Check if this par is used
            if (par_n >= data.ParamDatas[target][pl].Length)
            {
                return new CmdResult(false, string.Format("write_par: P{0:d3} is not used", par_n));
            }

            // Write to device

            ReplyResult wr_res;
            if (AppSet.WorkingUse32bitPar)
            {
                wr_res = Net.Targets[target].Param32_WriteValue(data.ModbusCom,
                    par_n, par_value, save, pl);
            }
            else
            {
                // In 16-bit mode the value is truncated before both the write and the cache
                // update, so 0x12345 is sent, stored and printed as 0x2345.
                par_value = (ushort)par_value;
                wr_res = Net.Targets[target].Param16_WriteValue(data.ModbusCom,
                    par_n, (ushort)par_value, save, pl);
            }
            // The cache is changed only after an OK reply, so a failed write leaves the stored
            // value as it was.
            if (wr_res != ReplyResult.OK)
            {
                return new CmdResult(false, "write_par error: " + wr_res.ToString());
            }

            // Update repository
            data.ParamDatas[target][pl][par_n].Value = par_value;

            // Return
            return new CmdResult(true, string.Format("P{0}=0x{1:X4} {2}", par_n, par_value,
                save ? "[WR+SAVE]" : "[WR]"));
        }

        public override string BriefHelp()
        {
            return "write_par <target> <par_n> <par_value> [save]";
        }

        public override string FullHelp()
        {
            return ""
                + "# write_par <target> <par_n> <par_value> [save]\r\n"
                + "#  write a parameter to target (target=0 is first one)\r\n"
                + "#  par_n=0 is the first parameter\r\n"
                + "#  value can be specified as decimal or hex (using leading 0x)\r\n"
                + "#  if save is specified the parameter will be written\r\n"
                + "#  to nv-storage";
        }
    }
}
