/*
 * Handles set_userlev, which asks one target to change its user level. If the target has
 * credentials enabled, the change goes through the challenge-response calls, using the cached
 * variant when no password is given. Otherwise a seed is fetched first when seed use is
 * configured, and the plain password and seed go to SetUserLevel.
 */
using Norlania.Com;
using System;

namespace Norlania.Server
{
    public class SetUlCmd : AbstractCmd
    {
        public SetUlCmd(Target.Network net, AppSettings set) : base("set_userlev", net, set) { }

        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            if (tokens.Length < 3) return new CmdResult(false, "usage: set_userlev <target> <new_ul> [<password>]");

            ushort tgtN = 0;
            try
            {
                tgtN = ushort.Parse(tokens[1]);
                if (tgtN >= Net.Targets.Length) return new CmdResult(false, String.Format("Max target number is {0}", Net.Targets.Length - 1));
            }
            catch { return new CmdResult(false, "set_userlev: unable to parse 'target'"); }

            byte userLev = 0;
            try
            {
                // The level must fit a byte, so negative values or values above 255 fail here.
                userLev = byte.Parse(tokens[2]);
            }
            catch { return new CmdResult(false, "set_userlev: unable to parse 'new_ul'"); }

            string password = "";
            // The line is split on spaces, so the password is a single word and any later tokens
            // are ignored.
            if (tokens.Length > 3) password = tokens[3];

            if (Net.Targets[tgtN].UlCredEnabled)
            {
                ReplyResult err;
                // An empty password selects the cached call, which relies on a password already
                // proved in this server session.
                if (String.IsNullOrEmpty(password))
                    err = Net.Targets[tgtN].SetUserLevelCraCached(data.ModbusCom, userLev);
                else
                    err = Net.Targets[tgtN].SetUserLevelCra(data.ModbusCom, userLev, password);
                if (err != ReplyResult.OK) return new CmdResult(false, "set_userlev error: " + err);
                return new CmdResult(true, String.Format("UserLev={0}", userLev));
            }

            uint seed = 0;
            ReplyResult error;
            // Without seed use, seed stays 0 and that zero is what SetUserLevel receives.
            if (AppSet.WorkingUseSeed)
            {
                error = Net.Targets[tgtN].TargetCmd(data.ModbusCom, Target.Target.TargetCmdType.GEN_SEED, 0, 0, out seed);
                if (error != ReplyResult.OK) return new CmdResult(false, "get_seed error: " + error);
            }

            // The cast to ushort keeps only the low 16 bits of the seed, so 0x12345 is sent as
            // 0x2345.
            error = Net.Targets[tgtN].SetUserLevel(data.ModbusCom, userLev, password, (ushort)seed);
            if (error != ReplyResult.OK) return new CmdResult(false, "set_userlev error: " + error);
            return new CmdResult(true, String.Format("UserLev={0}", userLev));
        }

        public override string BriefHelp()
        {
            return "set_userlev <target> <new_ul> [<password>]";
        }

        public override string FullHelp()
        {
            return
            "# set_userlev <target> <new_ul> [<password>]\r\n" +
            "#  request user level change to target (target=0 is first one)\r\n" +
            "#  password can be omitted if the user level do not\r\n" +
            "#  request it otherwise a wrong password error is fired\r\n" +
            "#  with Targetx\\ULCred configured the change runs the challenge-response:\r\n" +
            "#  the password is never sent to the target, only the HMAC token, and an\r\n" +
            "#  omitted password reuses the one already proved in this server session\r\n";
        }
    }
}
