using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The plain form of the data viewer's setting dialogs: one labelled control a row, then OK and
/// Cancel.
/// </summary>
internal class DialogLayout {
    public readonly Form Form;
    readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(6) };
    public readonly Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

    public DialogLayout(Form form, string title) {
        Form = form;
        form.Text = title;
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.StartPosition = FormStartPosition.CenterParent;
        form.MinimizeBox = form.MaximizeBox = false;
        form.AutoSize = true;
        form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        form.Font = SystemFonts.MessageBoxFont;
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
        buttons.Controls.Add(cancel);
        buttons.Controls.Add(OkButton);
        form.Controls.Add(table);
        form.Controls.Add(buttons);
        form.AcceptButton = OkButton;
        form.CancelButton = cancel;
    }

    public T Add<T>(string label, T ctl) where T : Control {
        ctl.Width = 220;
        table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
        table.Controls.Add(ctl);
        return ctl;
    }

    public static ComboBox Combo(params object[] items) {
        var cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        cb.Items.AddRange(items);
        return cb;
    }

    public static NumericUpDown Number(decimal min, decimal max, decimal value, int decimals = 0) {
        // Under Mono a write that leaves the text as it was waits for a TextChanged and takes the
        // user's first keystroke for it; the last write here changes the text (one decimal more,
        // then back), so the value typed first is kept.
        var n = new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals + 1, Value = value < min ? min : value > max ? max : value };
        n.DecimalPlaces = decimals;
        return n;
    }
}
