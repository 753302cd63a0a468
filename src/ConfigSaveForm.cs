/*
 * Reads one user level's parameters from the network's targets and writes them to an encrypted
 * configuration file along with a comment. The constructor keeps the shared descriptions, data
 * arrays and lock paths, and builds a small dialog. The Save button asks for a file name and calls
 * Save. Save reads the values under the communication lock, removes the numbers that must not be
 * saved, then writes the file. Any failure is thrown and then logged and reported by the click
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Norlania.Com;

/// <summary>
/// Creates a configuration file (.bcfg): the parameters of a user level, read from the targets
/// and saved encrypted with a comment. Groups still locked are left out.
/// </summary>
internal class ConfigSaveForm : Form
{
    AppSettings AppSet;
    Target.Network Net;
    int Language, TargetN;
    ParamGroupDict[] LockedPath;
    /// <summary>
    /// Indexed as [target, language]. Save uses the target count and the current Language to size
    /// and walk the per-table lists.
    /// </summary>
    ParamDescList[,] Desc;
    ComV3.ParamData[][][] Datas;
    ComboBox UlCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    TextBox CommentText = new TextBox { Multiline = true };

    /// <summary>
    /// target_n below 0 saves all targets
    /// </summary>
    public ConfigSaveForm(AppSettings set, Target.Network net, Icon icon, string[] ul_names, int language,
        ParamGroupDict[] locked_path, ParamDescList[,] desc, ComV3.ParamData[][][] datas, int target_n)
    {
        AppSet = set; Net = net; Language = language; LockedPath = locked_path; Desc = desc; Datas = datas; TargetN = target_n;
        Font = SystemFonts.MessageBoxFont;
        Icon = icon;
        Text = net.Name + " - Save configuration";
        ClientSize = new Size(400, 200);
        UlCombo.Items.AddRange(ul_names);
        // Preselects the last user-level name in the list.
        UlCombo.SelectedIndex = ul_names.Length - 1;
        UlCombo.SetBounds(110, 10, 280, 24);
        CommentText.SetBounds(10, 44, 380, 110);
        var save = new Button { Text = "&Save...", Bounds = new Rectangle(315, 164, 75, 28) };
        save.Click += SaveButton_Click;
        Controls.AddRange(new Control[] { new Label { Text = "User level", Bounds = new Rectangle(10, 12, 95, 24) }, UlCombo, CommentText, save });
    }

    private void SaveButton_Click(object sender, EventArgs e)
    {
        var sfd = new SaveFileDialog();
        sfd.Title = Text;
        sfd.Filter = "NorlaniaV3 target config file (*.bcfg)|*.bcfg";
        // Default name is the network name plus a yyMMdd-HHmmss timestamp, so repeated saves do
        // not collide.
        sfd.FileName = Net.Name + "_Config-" + DateTime.Now.ToString("yyMMdd-HHmmss") + ".bcfg";
        if (sfd.ShowDialog() != DialogResult.OK)
            return;
        try
        {
            int n = Save(sfd.FileName, (byte)UlCombo.SelectedIndex, CommentText.Text);
            MessageBox.Show(string.Format("{0} parameter(s) saved to\r\n{1}", n, sfd.FileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The form closes only after a successful save. On failure it stays open so the user
            // can retry.
            Close();
        }
        catch (Exception ex)
        {
            LOG.Error("Unable to save configuration '" + sfd.FileName + "'", ex);
            MessageBox.Show("Unable to save configuration\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Reads the parameters of user level ul from the connected targets and saves them; returns
    /// the number of parameters written to the file
    /// </summary>
    public int Save(string filename, byte ul, string comment)
    {
        // One list of parameter numbers per table, per target. These lists are filled during the
        // read and then pruned before writing.
        var lists = new List<ushort>[Net.Targets.Length][];
        for (int n = 0; n < Net.Targets.Length; n++)
            lists[n] = new List<ushort>[Desc[n, Language].GetTableN()];
        // The read runs inside Com3Obj.ExecUnderLock. A false result aborts the save with an
        // exception.
        if (!Com3Obj.ExecUnderLock(com => Param.ReadParamsFromTarget(AppSet, Net, Datas, Desc, com, Language, TargetN, ul, lists, null)))
            throw new Exception("Unable to read parameters from target");
        for (int n = 0; n < Net.Targets.Length; n++)
            foreach (ParamDesc d in Desc[n, Language])
            {
                ParamGroupData lock_data = LockedPath[Language].FindLockData(d);
                // With TargetN = 1 and three targets, every number of targets 0 and 2 is dropped
                // and target 1 keeps all but its locked groups. With TargetN = -1, only locked
                // groups are dropped.
                if ((TargetN >= 0 && n != TargetN) || (lock_data != null && lock_data.Locked))
                    lists[n][d.Table].RemoveAll(x => Array.IndexOf(d.GetNumbers(), x) >= 0);
            }
        // The returned count is what the click handler reports to the user.
        return Param.SaveParamXmlFile(Net, Datas, Desc, Language, filename, lists, Param.ParamFileEncryptMode.CFG_CRYPT, comment, AppSet.WorkingSaveParName);
    }
}
