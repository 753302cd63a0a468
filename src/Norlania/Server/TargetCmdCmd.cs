/*
 * Parses a target index and a command word, then either calls one of the target's challenge or
 * token methods directly and returns its reply, or maps the word to a TargetCmdType and sends it
 * through the common TargetCmd call. The common path shares three locals (alarm clear time,
 * watchdog time and a reboot flag) that only some cases set. After a successful plain reboot the
 * network's communication is set up again. The reply text reports the command name, plus the
 * returned data only for seed generation.
 */
using Norlania.Com;
using Target;
using System;

namespace Norlania.Server
{
    /// <summary>
    /// Sends one named command to a target; challenge and token are handled here too and return
    /// their own replies.
    /// </summary>
    public class TargetCmdCmd : AbstractCmd
    {
        public TargetCmdCmd(Target.Network net, AppSettings set) : base("target_cmd", net, set) { }

        /// <summary>
        /// tokens[0] is the command name, tokens[1] the zero-based target and tokens[2] the command
        /// word; tokens[3] is read only by commands that need an argument.
        /// </summary>
        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            if (tokens.Length < 3) return new CmdResult(false, "usage: target_cmd <target> <cmd>");

            ushort tgtN = 0;
            try
            {
                // A non-number, a negative value or a value above 65535 throws and is reported by
                // the catch as a parse error.
                tgtN = ushort.Parse(tokens[1]);
                if (tgtN >= Net.Targets.Length) return new CmdResult(false, String.Format("Max target number is {0}", Net.Targets.Length - 1));
            }
            catch { return new CmdResult(false, "target_cmd: unable to parse 'target'"); }

            Target.Target.TargetCmdType cmd;
            // These defaults are what TargetCmd receives for every command that does not set its
            // own value, so most commands send 0 for both times.
            uint alrTime = 0;
            bool reboot = false;
            ushort wdgTime = 0;

            // Lowercasing makes the command word case-insensitive, so "REBOOT" and "reboot" match
            // the same case.
            switch (tokens[2].ToLower())
            {
                case "user_alr": cmd = Target.Target.TargetCmdType.SET_USER_ALARM; break;
                case "user_evt": cmd = Target.Target.TargetCmdType.SET_USER_EVENT; break;
                // Only the alarm clear passes the configured clear time; every other command sends
                // 0.
                case "clear_alr": cmd = Target.Target.TargetCmdType.CLEAR_ALARMS; alrTime = AppSet.Targets[tgtN].ClrAlarmTime; break;
                case "clear_rtinfo": cmd = Target.Target.TargetCmdType.CLEAR_RT_INFO; break;
                // Only this case sets the reboot flag; reboot_stay sends its command but skips the
                // communication reinit below.
                case "reboot": cmd = Target.Target.TargetCmdType.REBOOT; reboot = true; break;
                case "reboot_stay": cmd = Target.Target.TargetCmdType.REBOOT_AND_STAY; break;
                case "gen_seed": cmd = Target.Target.TargetCmdType.GEN_SEED; break;
                case "set_ul_wdgtime":
                    cmd = Target.Target.TargetCmdType.SET_UL_WDGTIME;
                    if (tokens.Length < 4) return new CmdResult(false, "target_cmd: set_ul_wdgtime missing time argument");
                    // The watchdog time has to fit in a ushort (0 to 65535).
                    if (!ushort.TryParse(tokens[3], out wdgTime)) return new CmdResult(false, "target_cmd: cannot parse wdg time argument");
                break;

                case "get_ul_challenge":
                    {
                        if (tokens.Length < 4) return new CmdResult(false, "target_cmd: get_ul_challenge missing user level argument");
                        byte reqUl;
                        // The requested user level must fit in a byte, so 0 to 255 are accepted.
                        if (!byte.TryParse(tokens[3], out reqUl)) return new CmdResult(false, "target_cmd: cannot parse user level argument");
                        byte[] nonce, salt;
                        ReplyResult r = Net.Targets[tgtN].GetULChallenge(data.ModbusCom, reqUl, out nonce, out salt);
                        if (r != ReplyResult.OK) return new CmdResult(false, "target_cmd error: " + r);
                        // Nonce and salt are shown as hex, ready for the client to build its token
                        // from.
                        return new CmdResult(true, "TargetCmd=GET_UL_CHALLENGE OK Nonce=" + Norlania.Ul.UlCrypto.BytesToHex(nonce) + " Salt=" + Norlania.Ul.UlCrypto.BytesToHex(salt));
                    }

                case "set_ul_token":
                    {
                        if (tokens.Length < 4) return new CmdResult(false, "target_cmd: set_ul_token missing token argument");
                        byte[] token = Norlania.Ul.UlCrypto.TryHexToBytes(tokens[3]);
                        // The token must decode to exactly 32 bytes, which is 64 hex characters.
                        if (token == null || token.Length != 32) return new CmdResult(false, String.Format("target_cmd: token must be {0}-byte hex", 32));
                        byte newUl;
                        // The target's resulting user level comes back in newUl and is shown as
                        // UserLev in the reply.
                        ReplyResult r = Net.Targets[tgtN].SetULToken(data.ModbusCom, token, out newUl);
                        if (r != ReplyResult.OK) return new CmdResult(false, "target_cmd error: " + r);
                        return new CmdResult(true, String.Format("TargetCmd=SET_UL_TOKEN_256 OK UserLev={0}", newUl));
                    }

                default: return new CmdResult(false, "target_cmd: unable to parse command");
            }
            
            ReplyResult error;
            uint resData_out;
            // Reached only by the cases that set cmd and break; the other cases have already
            // returned.
            error = Net.Targets[tgtN].TargetCmd(data.ModbusCom, cmd, alrTime, wdgTime, out resData_out);
            // When the target reports an error, the reply gives that error and no reboot reinit is
            // attempted.
            if (error != ReplyResult.OK) return new CmdResult(false, "target_cmd error: " + error);


            if (reboot)
            {
                LOG.Info(String.Format("Reboot ok"));
                // After a reboot the communication has to be set up again before the target can
                // answer.
                if (!Net.ReinitAfterReboot(data.ModbusCom, 0, true, null)) return new CmdResult(false, "Unable to reinit comunicaton");
                return new CmdResult(true, "Port reinit OK after reboot");
            }

            string result_str = "";
            // The enum name is printed as the command, and the seed is shown as lowercase hex with
            // no prefix. For example, 255 gives "TargetCmd=GEN_SEED OK ResData=ff", while other
            // commands print only "TargetCmd=REBOOT_AND_STAY OK".
            if (cmd == Target.Target.TargetCmdType.GEN_SEED) result_str = String.Format(" ResData={0:x}", resData_out);
            return new CmdResult(true, String.Format("TargetCmd={0} OK{1}", cmd, result_str));
        }

        public override string BriefHelp()
        {
            return "target_cmd <target> <cmd>";
        }

        /// <summary>
        /// The listed commands mirror the switch cases in Exec, so a new case needs a matching help
        /// line here.
        /// </summary>
        public override string FullHelp()
        {
            return
            "# target_cmd <target> <cmd>\r\n" +
            "#  request a target command to target (target=0 is first one)\r\n" +
            "#  available cmd:\r\n" +
            "#   - user_alr: request a user alarm on the target\r\n" +
            "#   - user_evt: request a user event on the target\r\n" +
            "#   - clear_alr: request an alarm clear on the target\r\n" +
            "#   - clear_rtinfo: request a rtinfo clear on the target\r\n" +
            "#   - reboot: request a reboot on the target\r\n" +
            "#   - reboot_stay: request a reboot on the target and stay in bootloader (if supported)\r\n" +
            "#   - gen_seed: generate seed for user level modification\r\n" +
            "#   - set_ul_wdgtime: set userlevel watchdog time\r\n" +
            "#   - get_ul_challenge <user_level>: get nonce and salt for the token computation\r\n" +
            "#   - set_ul_token <hex32>: send the 32-byte HMAC token of the pending challenge\r\n";
        }
    }
}
