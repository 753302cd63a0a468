using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Plot setup: up to eight channels from the workspace's variables of any target, each with its
/// Y range, the number of samples kept and the decimation of the watch polls. Channels are kept in
/// order without gaps, as the plot expects.
/// </summary>
public class PlotSettingDialog : Form {
    readonly ComboBox[] ChCB = new ComboBox[8];
    readonly NumericUpDown[] MinNUD = new NumericUpDown[8], MaxNUD = new NumericUpDown[8];
    readonly NumericUpDown NSamplesNUD, DecimationNUD;
    readonly List<DataSetting> Vars = new List<DataSetting>();

    public PlotSettingDialog(AppSettings set, Target.Network net, PlotSettings ps, List<DataSetting>[] vars) {
        var l = new DialogLayout(this, "Plot setup");
        foreach (var list in vars) Vars.AddRange(list);
        for (int i = 0; i < 8; i++) {
            ChCB[i] = l.Add("CH" + (i + 1), DialogLayout.Combo("-"));
            foreach (var v in Vars) ChCB[i].Items.Add(v.VarName(net.Targets.Length > 1));
            ChCB[i].SelectedIndex = ps.ChVars[i] == null ? 0 : Vars.IndexOf(ps.ChVars[i]) + 1;
            MinNUD[i] = l.Add("CH" + (i + 1) + " min", DialogLayout.Number(-1e12m, 1e12m, (decimal)ps.ChMin[i], 3));
            MaxNUD[i] = l.Add("CH" + (i + 1) + " max", DialogLayout.Number(-1e12m, 1e12m, (decimal)ps.ChMax[i], 3));
        }
        NSamplesNUD = l.Add("Samples", DialogLayout.Number(2, 1000000, ps.NSamples));
        DecimationNUD = l.Add("Decimation", DialogLayout.Number(1, 1000, ps.Decimation));
    }

    /// <summary>
    /// Copies the dialog's values into ps; true when the channels or the sample count changed, so
    /// that the samples taken before no longer fit.
    /// </summary>
    public bool GetSettings(PlotSettings ps) {
        bool changed = ps.NSamples != (uint)NSamplesNUD.Value;
        int n = 0;
        for (int i = 0; i < 8; i++) {
            if (ChCB[i].SelectedIndex <= 0) continue;
            var v = Vars[ChCB[i].SelectedIndex - 1];
            changed |= ps.ChVars[n] != v;
            ps.ChVars[n] = v;
            ps.ChMin[n] = (double)MinNUD[i].Value;
            ps.ChMax[n] = (double)MaxNUD[i].Value;
            n++;
        }
        for (; n < 8; n++) {
            changed |= ps.ChVars[n] != null;
            ps.ChVars[n] = null;
        }
        ps.NSamples = (uint)NSamplesNUD.Value;
        ps.Decimation = (uint)DecimationNUD.Value;
        return changed;
    }
}
