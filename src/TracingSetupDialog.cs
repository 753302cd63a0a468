/*
 * Dialog that edits one target's tracing settings. The constructor fills eight channel combos from
 * that target's variables, with index 0 meaning no variable and index i + 1 meaning Vars[i].
 * Selected compacts the chosen channels, dropping empty slots and repeats, and both Check and
 * GetSettings work on that compacted list, so the trigger channel indexes it and not the combo
 * row. The OK handler runs Check and keeps the dialog open on error; the caller then calls
 * GetSettings to copy the values back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania;

/// <summary>
/// Trace setup of one target: up to eight channels from the workspace's variables of that target,
/// trigger channel, condition and value, pretrigger samples and decimation. Channels are kept in
/// order without gaps, as the trace download expects.
/// </summary>
public class TracingSetupDialog : Form {
    readonly ComboBox[] ChCB = new ComboBox[8];
    readonly ComboBox TrigChCB, TrigCondCB;
    readonly TextBox TrigValueTB;
    readonly NumericUpDown PretriggerNUD, DecimationNUD;
    /// <summary>
    /// The variables of the chosen target only, taken from the per-target array by target_n.
    /// </summary>
    readonly List<DataSetting> Vars;

    public TracingSetupDialog(AppSettings set, Norlania.Com.ComV3 com, Target.Network net, int target_n, TracingSettings ts, List<DataSetting>[] vars) {
        Vars = vars[target_n];
        var l = new DialogLayout(this, "Tracing setup - " + net.Targets[target_n].Name);
        for (int i = 0; i < 8; i++) {
            ChCB[i] = l.Add("CH" + (i + 1), DialogLayout.Combo("-"));
            foreach (var v in Vars) ChCB[i].Items.Add(v.VarName(false));
            // A stored variable missing from the list gives IndexOf -1, which maps to 0 and shows
            // as "-".
            ChCB[i].SelectedIndex = ts.ChVars[i] == null ? 0 : Vars.IndexOf(ts.ChVars[i]) + 1;
        }
        TrigChCB = l.Add("Trigger channel", DialogLayout.Combo("CH1", "CH2", "CH3", "CH4", "CH5", "CH6", "CH7", "CH8"));
        TrigChCB.SelectedIndex = ts.TrigCh;
        TrigCondCB = l.Add("Trigger condition", DialogLayout.Combo(Enum.GetNames(typeof(TracingSettings.TriggerCondition))));
        // An unset condition with value 0 is shown as AUTO.
        TrigCondCB.SelectedItem = (ts.TrigCondition == 0 ? TracingSettings.TriggerCondition.AUTO : ts.TrigCondition).ToString();
        TrigValueTB = l.Add("Trigger value", new TextBox());
        // The text comes from the trigger channel's variable, so it shows only when that channel
        // holds a variable and a value was stored.
        if (ts.ChVars[ts.TrigCh] != null && ts.TrigValue != null)
            TrigValueTB.Text = ts.ChVars[ts.TrigCh].PrintValue(ts.TrigValue);
        PretriggerNUD = l.Add("Pretrigger (samples)", DialogLayout.Number(0, uint.MaxValue, ts.Pretrigger));
        DecimationNUD = l.Add("Decimation", DialogLayout.Number(1, 255, ts.Decimation));
        l.Add("Sample time (s)", new Label { Text = ts.TSampleBase.ToString() });
        l.OkButton.Click += (s, e) => {
            string err = Check();
            if (err != null) {
                MessageBox.Show(err, "Tracing setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Resetting the result to None stops the OK button from closing the dialog.
                DialogResult = DialogResult.None;
            }
        };
    }

    /// <summary>
    /// Keeps first-seen order: CH1 = A, CH2 = "-", CH3 = B, CH4 = A gives [A, B], so a trigger on
    /// CH2 then refers to B.
    /// </summary>
    List<DataSetting> Selected() {
        var sel = new List<DataSetting>();
        foreach (var cb in ChCB)
            if (cb.SelectedIndex > 0 && !sel.Contains(Vars[cb.SelectedIndex - 1]))
                sel.Add(Vars[cb.SelectedIndex - 1]);
        return sel;
    }

    string Check() {
        var sel = Selected();
        // With no channel selected there is nothing to trigger on, so any input is accepted.
        if (sel.Count == 0) return null;
        if (TrigChCB.SelectedIndex >= sel.Count) return "The trigger channel has no variable";
        try {
            // An empty trigger value is parsed as "0", the same default GetSettings uses.
            sel[TrigChCB.SelectedIndex].ParseValue(TrigValueTB.Text.Length > 0 ? TrigValueTB.Text : "0", true);
        } catch {
            return "Unable to parse the trigger value '" + TrigValueTB.Text + "'";
        }
        return null;
    }

    /// <summary>
    /// Copies the dialog's values into ts; true when the channels changed, so that samples taken
    /// before no longer fit.
    /// </summary>
    public bool GetSettings(TracingSettings ts) {
        var sel = Selected();
        bool changed = false;
        for (int i = 0; i < 8; i++) {
            var v = i < sel.Count ? sel[i] : null;
            // Compares slot by slot after compaction, so moving a variable to another row with the
            // same result does not count as a change.
            changed |= ts.ChVars[i] != v;
            ts.ChVars[i] = v;
        }
        ts.TrigCh = sel.Count == 0 ? 0 : TrigChCB.SelectedIndex;
        ts.TrigCondition = (TracingSettings.TriggerCondition)Enum.Parse(typeof(TracingSettings.TriggerCondition), (string)TrigCondCB.SelectedItem);
        // With no channels the trigger channel is 0 and the value a boxed 0.
        ts.TrigValue = sel.Count == 0 ? (object)0 : sel[ts.TrigCh].ParseValue(TrigValueTB.Text.Length > 0 ? TrigValueTB.Text : "0", true);
        ts.Pretrigger = (int)PretriggerNUD.Value;
        // The cast fits because the control limits decimation to 1 to 255.
        ts.Decimation = (byte)DecimationNUD.Value;
        return changed;
    }
}
