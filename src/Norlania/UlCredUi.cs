using Norlania.Com;
using System.Windows.Forms;

namespace Norlania
{
    /// <summary>
    /// The user level change for targets that declare credentials (TargetN\ULCred). The password
    /// is asked as for the other targets (PwdForm with the level's ULAlgos mode), or the
    /// configured one is taken when use_offline_password is set; a password typed once is reused
    /// for the later targets through known_password and password. Online the target checks it by
    /// challenge-response, offline it is checked against the credentials file.
    /// </summary>
    internal static class UlCredUi
    {
        public static ReplyResult ChangeOnline(Target.Target t, ComV3 com, byte new_ul, string ul_name,
            bool use_offline_password, AppSettings set, ref bool known_password, ref string password, out bool cancel)
        {
            cancel = false;
            // A key cached by an earlier check needs no password; without one the answer is a
            // wrong password and the password is asked.
            ReplyResult r = t.SetUserLevelCraCached(com, new_ul);
            if (r != ReplyResult.ERROR_WRONG_UL_PASSWORD)
                return r;
            if (!GetPassword(t, new_ul, ul_name, use_offline_password, set, ref known_password, ref password))
            {
                cancel = true;
                return r;
            }
            return t.SetUserLevelCra(com, new_ul, password);
        }

        public static ReplyResult VerifyOffline(Target.Target t, byte new_ul, string ul_name,
            bool use_offline_password, AppSettings set, ref bool known_password, ref string password, out bool cancel)
        {
            cancel = false;
            // A level without password, or not in the file, is answered without asking.
            Norlania.Ul.UlLevel lev = t.GetUlLevel(new_ul);
            if (lev == null || lev.NoPassword)
                return t.VerifyUserLevelOffline(new_ul, "");
            if (!GetPassword(t, new_ul, ul_name, use_offline_password, set, ref known_password, ref password))
            {
                cancel = true;
                return ReplyResult.ERROR_WRONG_UL_PASSWORD;
            }
            return t.VerifyUserLevelOffline(new_ul, password);
        }

        public static void ReportError(string target_name, string ul_name, ReplyResult r)
        {
            string errstr;
            if (r == ReplyResult.ERROR_WRONG_UL_PASSWORD)
                errstr = "Wrong password for user level '" + ul_name + "', aborting";
            else
                errstr = target_name + " - Unable to change userlevel '" + ul_name + "' (" + r + "), aborting";
            LOG.Error(errstr);
            MessageBox.Show(errstr, "User level change error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// False when the user cancels the password dialog.
        /// </summary>
        private static bool GetPassword(Target.Target t, byte new_ul, string ul_name, bool use_offline_password,
            AppSettings set, ref bool known_password, ref string password)
        {
            if (use_offline_password)
            {
                password = t.Settings.ULPasswords[new_ul];
                return true;
            }
            if (known_password)
                return true;
            LOG.Info(string.Format("{0} - UL={1} '{2}' requires password", t.Name, new_ul, ul_name));
            PwdForm pf = new PwdForm(set, "Password required", "Insert password for\r\nuser level '" + ul_name + "'",
                t.Settings.ULAlgos[new_ul], t.Settings.ULPasswords[new_ul]);
            if (pf.ShowDialog() != DialogResult.OK)
            {
                LOG.Info(t.Name + " - Userlevel change aborted");
                return false;
            }
            password = pf.GetValueString();
            known_password = true;
            return true;
        }
    }
}
