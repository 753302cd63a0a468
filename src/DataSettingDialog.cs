using System;
using System.Windows.Forms;

/// <summary>
/// Settings of one watched variable: the target symbol (a C path such as "sym[2].field"), the name
/// shown, unit, display mode and decimals, scaling and read-only. OK is refused for a symbol that
/// the target's symbol table does not hold.
/// </summary>
public class DataSettingDialog : Form {
    readonly Target.Network Net;
    readonly ComboBox TargetCB;
    readonly TextBox SymbolTB, NameTB, UmTB;
    readonly ComboBox ModeCB;
    readonly NumericUpDown DecimalsNUD, QFactorNUD, EndscaleNUD;
    readonly CheckBox ReadonlyCB;
    Symbol.Field Field;

    public DataSettingDialog(AppSettings set, Target.Network net, int target_n) : this(set, net, null, true) {
        TargetCB.SelectedIndex = target_n < 0 ? 0 : target_n;
        TargetCB.Enabled = target_n < 0 && net.Targets.Length > 1;
    }

    public DataSettingDialog(AppSettings set, Target.Network net, DataSetting vs, bool file_name_editable) {
        Net = net;
        var l = new DialogLayout(this, vs == null ? "Add variable" : "Edit variable");
        TargetCB = l.Add("Target", DialogLayout.Combo());
        foreach (var t in net.Targets) TargetCB.Items.Add(t.Name);
        SymbolTB = l.Add("Symbol", new TextBox());
        NameTB = l.Add("Name", new TextBox());
        UmTB = l.Add("Unit", new TextBox());
        ModeCB = l.Add("Display", DialogLayout.Combo(Enum.GetNames(typeof(DataSetting.ValueDisplayMode))));
        DecimalsNUD = l.Add("Decimals", DialogLayout.Number(0, 15, 2));
        QFactorNUD = l.Add("Q factor", DialogLayout.Number(0, 63, 0));
        EndscaleNUD = l.Add("End scale (0: none)", DialogLayout.Number(-1e12m, 1e12m, 0, 6));
        ReadonlyCB = l.Add("Read only", new CheckBox());
        ModeCB.SelectedIndex = 0;
        if (vs != null) {
            TargetCB.SelectedIndex = vs.TargetN;
            TargetCB.Enabled = false;
            Field = vs.Field;
            SymbolTB.Text = vs.Field.GetName();
            SymbolTB.ReadOnly = !file_name_editable;
            NameTB.Text = vs.Name;
            UmTB.Text = vs.Um;
            ModeCB.SelectedIndex = (int)vs.DisplayMode;
            DecimalsNUD.Value = vs.NDecimal;
            QFactorNUD.Value = vs.QFactor;
            EndscaleNUD.Value = (decimal)vs.Endscale;
            ReadonlyCB.Checked = vs.Readonly;
        }
        l.OkButton.Click += (s, e) => {
            if (!ResolveSymbol()) {
                MessageBox.Show("Unknown symbol '" + SymbolTB.Text + "'", "Variable", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.None;
            }
        };
    }

    /// <summary>
    /// Looks the symbol up in the selected target's symbol table; false when it is not there.
    /// </summary>
    public bool ResolveSymbol() {
        Field = Net.Targets[TargetCB.SelectedIndex].SymTable.GetSymbolField(SymbolTB.Text.Trim(), false);
        return Field != null;
    }

    /// <summary>
    /// Copies the dialog's values into vs; true when any of them differs from what vs held.
    /// </summary>
    public bool GetSettings(DataSetting vs) {
        string before = vs.Field == null ? null : vs.Field.GetName() + vs.ToString();
        vs.TargetN = (byte)TargetCB.SelectedIndex;
        vs.Field = Field;
        vs.Name = NameTB.Text.Trim().Length > 0 ? NameTB.Text.Trim() : null;
        vs.Um = UmTB.Text;
        vs.DisplayMode = (DataSetting.ValueDisplayMode)ModeCB.SelectedIndex;
        vs.NDecimal = (byte)DecimalsNUD.Value;
        vs.QFactor = (byte)QFactorNUD.Value;
        vs.Endscale = (double)EndscaleNUD.Value;
        vs.Readonly = ReadonlyCB.Checked;
        return before != vs.Field.GetName() + vs.ToString();
    }
}
