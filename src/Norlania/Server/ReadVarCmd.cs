/*
 * Handles read_var: it resolves a symbol path on one target, reads that single field from target
 * memory over the Modbus link, and replies with the raw value in hex or the value converted by the
 * field.
 */
using Norlania.Com;
using System;

namespace Norlania.Server
{
    public class ReadVarCmd : AbstractCmd
    {
        public ReadVarCmd(Target.Network net, AppSettings set) : base("read_var", net, set) { }

        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            if (tokens.Length < 3) return new CmdResult(false, "usage: read_var <target> <var_name> [raw]");

            ushort tgtN = 0;
            try
            {
                tgtN = ushort.Parse(tokens[1]);
                if (tgtN >= Net.Targets.Length) return new CmdResult(false, String.Format("read_var: max target number is {0}", Net.Targets.Length - 1));
            }
            catch { return new CmdResult(false, "read_var: unable to parse 'target'"); }

            // The name may be a dotted or indexed path such as var2.field; a null result means the
            // symbol table has no such field.
            Symbol.Field s = Net.Targets[tgtN].SymTable.GetSymbolField(tokens[2], AppSet.WorkingExpandPtrs);
            if (s == null) return new CmdResult(false, String.Format("read_var: unknown identifier {0}", tokens[2]));

            bool rawVal = false;
            if ((tokens.Length >= 4) && (tokens[3].ToLower() == "raw")) rawVal = true;

            Symbol.Field[] fevect = new Symbol.Field[] { s };
            object[] rOut = new object[1];
            object[] rOutC = new object[1];

            // One field is read through one-element arrays, and its raw value lands in rOut[0].
            Norlania.Com.ReplyResult error = Net.Targets[tgtN].MemoryRead(data.ModbusCom, fevect, rOut, 0, 1);
            if (error != ReplyResult.OK) return new CmdResult(false, String.Format("read_var: error reading {0} ({1})", tokens[2], error));

            if (rOut[0] == null) return new CmdResult(false, String.Format("read_var: error reading {0} (null)", tokens[2]));

            string r;
            // Raw output is uppercase hex of the raw object, so a raw 31 is answered as "x =
            // 0x1F".
            if (rawVal) r = String.Format("{0} = 0x{1:X}", tokens[2], rOut[0]);
            else
            {
                // The converted value is formatted with StrUtils.UsNF rather than the current
                // culture.
                rOutC[0] = s.RawToValue(rOut[0]);
                r = String.Format(StrUtils.UsNF, "{0} = {1}", tokens[2], rOutC[0]);
            }
            return new CmdResult(true, r);
        }

        public override string BriefHelp()
        {
            return "read_var <target> <var_name> [raw]";
        }

        public override string FullHelp()
        {
            return
            "# read_var <target> <var_name> [raw]\r\n" +
            "#  read a variable from target (target=0 is first one)\r\n" +
            "#  var name should be a valid C identifier\r\n" +
            "#  e.g. var1, var2.field, var4.array_field[1] etc.\r\n" +
            "#  if raw is specified, hexadecimal low level value will be shown";
        }
    }
}
