/*
 * Handles write_var: it resolves a symbol on one target, turns the text value into the unsigned
 * raw form that the field's size and type call for, writes it with MemoryWrite and echoes the
 * result. Raw mode takes a 0x-prefixed hex number sized by the field. Normal mode parses floats,
 * signed or unsigned integers and converts them. A value that cannot be produced ends in an error
 * reply before anything is written.
 */
using Norlania.Com;
using System;

namespace Norlania.Server
{
    public class WriteVarCmd : AbstractCmd
    {
        public WriteVarCmd(Target.Network net, AppSettings set) : base("write_var", net, set) { }

        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            if (tokens.Length < 4) return new CmdResult(false, "usage: write_var <target> <var_name> <value> [raw]");

            ushort tgtN = 0;
            try
            {
                tgtN = ushort.Parse(tokens[1]);
                if (tgtN >= Net.Targets.Length) return new CmdResult(false, String.Format("Max target number is {0}", Net.Targets.Length - 1));
            }
            catch { return new CmdResult(false, "write_var: unable to parse 'target'");  }


            Symbol.Field s = Net.Targets[tgtN].SymTable.GetSymbolField(tokens[2], AppSet.WorkingExpandPtrs);
            if (s == null) return new CmdResult(false, String.Format("write_var: unknown identifier {0}", tokens[2]));

            bool rawVal = false;
            // "raw" is the fifth token, after the value, and is matched regardless of case.
            if ((tokens.Length >= 5) && (tokens[4].ToLower() == "raw")) rawVal = true;

            object final_val = null;
            try
            {
                if (rawVal)
                {
                    //0x required
                    if (!tokens[3].ToLower().StartsWith("0x")) return new CmdResult(false, String.Format("write_var: raw value should start with 0x"));
                    // The prefix test is case-insensitive, so "0X1f" is accepted; the digits after
                    // it are parsed as unsigned hex.
                    string sval = tokens[3].Substring(2);
                    // The hex value must fit the field size: "0x1FF" overflows byte.Parse for a
                    // one-byte field, and the catch below reports it as a parse error.
                    switch (s.GetByteSize())
                    {
                        case 1: final_val = byte.Parse(sval, System.Globalization.NumberStyles.HexNumber); break;
                        case 2: final_val = ushort.Parse(sval, System.Globalization.NumberStyles.HexNumber); break;
                        case 3: break; //not supported
                        case 4: final_val = uint.Parse(sval, System.Globalization.NumberStyles.HexNumber); break;
                        case 8: final_val = ulong.Parse(sval, System.Globalization.NumberStyles.HexNumber); break;
                    }
                }
                else
                {
                    //high level value, expand to raw units
                    Symbol.CTYPE t = s.GetCType();
                    if ((t == Symbol.CTYPE.FT_FLOAT) || (t == Symbol.CTYPE.FT_DOUBLE))
                    {
                        //floating point types
                        tokens[3] = tokens[3].Replace(',', '.');//accept comma as decimal separator
                        // Because tokens[3] itself is rewritten, the reply shows the dot form, so
                        // "3,5" is answered as "name = 3.5"; floats are stored as their 4-byte or
                        // 8-byte bit pattern.
                        if (t == Symbol.CTYPE.FT_FLOAT) final_val = Binutils.FloatToU32(float.Parse(tokens[3], StrUtils.UsNF));
                        else if (t == Symbol.CTYPE.FT_DOUBLE) final_val = Binutils.DoubleToU64(double.Parse(tokens[3], StrUtils.UsNF));
                    }
                    else
                    {
                        //we have to cast from signed to unsigned
                        if (s.IsSigned())
                        {
                            // Integer text is parsed with the current culture and must fit the
                            // field's signed range, so "-129" fails for a one-byte field.
                            switch (s.GetByteSize())
                            {
                                case 1: final_val = Binutils.U8FromS8(sbyte.Parse(tokens[3])); break;
                                case 2: final_val = Binutils.U16FromS16(short.Parse(tokens[3])); break;
                                case 3: break; //not supported
                                case 4: final_val = Binutils.U32FromS32(int.Parse(tokens[3])); break;
                                case 8: final_val = Binutils.U64FromS64(long.Parse(tokens[3])); break;
                            }
                        }
                        else
                        {
                            // An unsigned field rejects negative text, for example "-1" throws and
                            // is reported as a parse error.
                            switch (s.GetByteSize())
                            {
                                case 1: final_val = byte.Parse(tokens[3]); break;
                                case 2: final_val = ushort.Parse(tokens[3]); break;
                                case 3: break; //not supported
                                case 4: final_val = uint.Parse(tokens[3]); break;
                                case 8: final_val = ulong.Parse(tokens[3]); break;
                            }
                            
                        }
                    }
                    
                }
                
                // A size with no matching case, such as 3, leaves final_val null and is reported
                // here.
                if (final_val == null) return new CmdResult(false, String.Format("write_var: type conversion error"));
            }
            catch { return new CmdResult(false, String.Format("write_var: unable to parse value")); }

            Norlania.Com.ReplyResult error;
            // Only a value that converted without error reaches the target; a failed write returns
            // the error code.
            error = Net.Targets[tgtN].MemoryWrite(data.ModbusCom, s, final_val);
            if (error != ReplyResult.OK) return new CmdResult(false, String.Format("write_var: error writing {0} ({1})", tokens[2], error));

            string r;
            // The non-raw reply echoes the input text, not a value read back from the target.
            if (rawVal) r = String.Format("{0} = 0x{1:X}", tokens[2], final_val);
            else r = String.Format("{0} = {1}", tokens[2], tokens[3]);
            return new CmdResult(true, r);
        }

        public override string BriefHelp()
        {
            return "write_var <target> <var_name> <value> [raw]";
        }

        public override string FullHelp()
        {
            return
            "# write_var <target> <var_name> <value> [raw]\r\n" +
            "#  write a variable to target (target=0 is first one)\r\n" +
            "#  var name should be a valid C identifier\r\n" +
            "#  e.g. var1, var2.field, var4.array_field[1] etc.\r\n" +
            "#  value is specified as high level (e.g. signed, floating point)\r\n" +
            "#  depending on variable type); if raw is specified\r\n" +
            "#  an hexadecimal value starting with '0x' is expected";
        }
    }
}
