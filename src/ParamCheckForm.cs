/*
 * Compares the parameters loaded from a file with the values read live from one target, and shows
 * the result in a grid. The constructor starts a background task that reads the target's
 * parameters into the shared table Root.ParManager.Datas, then runs FillList on the UI thread.
 * FillList depends on that table being filled, so it runs only after a successful read. FillList
 * rebuilds the grid from scratch and runs again whenever the same-value checkbox changes. The Ok
 * button closes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Threading.Tasks;
using Norlania;
using Norlania.Com;
using Norlania.Log;

internal partial class ParamCheckForm : Form
{
    /// <summary>
    /// Parameters from the file. Each one's Desc locates its words in the target table, and Data[j]
    /// holds the file value for the j-th number that Desc lists.
    /// </summary>
    List<Param> FileParams;
    MainForm2 Root;


    public ParamCheckForm(List<Param> file_params, MainForm2 root, ComV3 mcom, int target_n)
    {
        this.Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
        this.Icon = Norlania.Properties.Resources.NorlaniaV3_Icon;

        FileParams = file_params;
        Root = root;

        // The grid stays hidden, and the label shows progress, until FillList has built the rows.
        ParamView.Visible = false;
        StatusLabel.Text = "Download in progress ...";
        Task.Factory.StartNew(() =>
        {
            byte user_level = Root.Net.Targets[target_n].StatusData.UserLevel;
            bool read_target = Param.ReadParamsFromTarget(Root.AppSet, Root.Net, Root.ParManager.Datas, Root.ParManager.Desc, mcom, Root.Language, target_n, user_level, null);
            if (!read_target)
            {
                MessageBox.Show(string.Format("Unable to read parameter from target\r\n" +
                    "Please check connections.\r\n\r\nCompare to file aborted"),
                    "Parameter COMPARE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The task runs off the UI thread, and both Close and FillList touch controls, so
                // they go through Invoke when the form requires it.
                if (this.InvokeRequired)
                    this.Invoke(new Action(Close));
                else
                    Close();
                return;
            }

            if (this.InvokeRequired)
                this.Invoke(new Action(FillList));
            else
                FillList();
        });
    }
    void FillList()
    {
        object[] values = new object[3];
        uint diff = 0;

        // Hiding the grid and suspending layout stops it redrawing for each row. Rows.Clear keeps
        // repeated calls from stacking up duplicate rows.
        ParamView.Visible = false;
        ParamView.SuspendLayout();
        ParamView.Rows.Clear();
        for (int i = 0; i < FileParams.Count; i++)
        {
            Param param = FileParams[i];
            ParamDesc desc = param.Desc;

            bool isvalid = true;
            bool equal = true;

            ushort[] file_numbers = desc.GetNumbers();
            // The loop stops at the first word that is unreadable on the target or that differs
            // from the file. So a parameter is treated as unreadable only when an invalid word
            // comes before any differing one.
            for (int j = 0; j < file_numbers.Length; j++)
            {
                ComV3.ParamData device_paramdata = Root.ParManager.Datas[desc.TargetN][desc.Table][file_numbers[j]];
                if (!device_paramdata.Valid)
                {
                    isvalid = false;
                    break;
                }

                if (device_paramdata.Value != param.Data[j].Value)
                {
                    equal = false;
                    break;
                }
            }

            // values holds the Param, File and Target cells for the next row to add.
            values[0] = desc.FormatPathName();
            switch (desc.Kind)
            {
                case ParamDesc.DisplayKind.Numeric:
                case ParamDesc.DisplayKind.List:
                case ParamDesc.DisplayKind.Numeric2:
                case ParamDesc.DisplayKind.Bitfield:
                    // A Numeric2 value spans two words, with the second shifted into the upper 16
                    // bits. For example, file words 0x1234 and 0x0001 combine to 0x00011234 before
                    // formatting.
                    bool hasdual = desc.Kind == ParamDesc.DisplayKind.Numeric2;
                    uint file_numval = param.Data[0].Value;
                    if (hasdual)
                        file_numval = file_numval | (param.Data[1].Value << 16);
                    values[1] = desc.FormatValue(file_numval);
                    if (isvalid)
                    {
                        // The target side pairs NumberLo and NumberHi the same way as the two file
                        // words.
                        uint target_numval = Root.ParManager.Datas[desc.TargetN][desc.Table][desc.NumberLo].Value;
                        if (hasdual)
                            target_numval = target_numval | (Root.ParManager.Datas[desc.TargetN][desc.Table][desc.NumberHi].Value << 16);

                        values[2] = desc.FormatValue(target_numval);
                        // A matching parameter appears only when the checkbox is ticked. A
                        // differing one always appears and adds to diff.
                        if (!equal || ShowSameValueCB.Checked)
                            ParamView.Rows.Add(values);
                        if (!equal)
                            diff++;
                    }
                    else
                    {
                        // An unreadable target value always gets a "???" row and counts as a
                        // difference, whatever the checkbox says.
                        values[2] = "???";
                        ParamView.Rows.Add(values);
                        diff++;
                    }
                    break;

                case ParamDesc.DisplayKind.Graph:
                case ParamDesc.DisplayKind.GraphXY:
                    // Graph and GraphXY parameters get no row and no count; only a warning is
                    // logged.
                    LOG.Warning(string.Format("Implement check for Graph/GraphXY parameter"));
                    break;

                case ParamDesc.DisplayKind.String:
                    uint[] file_numval_s = new uint[file_numbers.Length];
                    uint[] target_numval_s = new uint[file_numbers.Length];

                    // If the file holds a different number of words than the description lists,
                    // the parameter is logged and skipped, with no row and no count.
                    if (file_numval_s.Length != param.Data.Length)
                    {
                        LOG.Warning(string.Format("{0}, data length mismatch: skipping", desc.FormatPathName()));
                        continue;
                    }

                    for (int j = 0; j < file_numbers.Length; j++)
                    {
                        file_numval_s[j] = param.Data[j].Value;
                        // Target words are gathered even when some are invalid, but they are
                        // formatted only when isvalid is true.
                        target_numval_s[j] = Root.ParManager.Datas[desc.TargetN][desc.Table][file_numbers[j]].Value;
                    }

                    values[1] = desc.FormatValueStr(file_numval_s);
                    if (isvalid)
                    {
                        values[2] = desc.FormatValueStr(target_numval_s);
                        if (!equal || ShowSameValueCB.Checked)
                            ParamView.Rows.Add(values);
                        if (!equal)
                            diff++;
                    }
                    else
                    {
                        values[2] = "???";
                        ParamView.Rows.Add(values);
                        diff++;
                    }
                    break;
            }
        }
        // The first count covers every file parameter, including ones skipped or hidden by the
        // filter.
        StatusLabel.Text = string.Format("{0} file parameter(s)   -   {1} different(s)", FileParams.Count, diff);
        ParamView.ResumeLayout();
        ParamView.Visible = true;
    }
    private void OkButt_Click(object sender, EventArgs e)
    {
        Close();
    }
    private void ShowSameValueCB_CheckedChanged(object sender, EventArgs e)
    {
       // Rebuilds the grid from the target data already read, so toggling the filter needs no new
       // download.
       FillList();
    }
}
