/*
 * Modal dialog that shows a title and one text box prefilled with a value. Enter closes it with OK
 * and Escape with Cancel through AcceptButton and CancelButton. The text is returned unchecked by
 * GetValueString, so the caller parses it after ShowDialog reports OK.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Edits a value as text: numeric, string and curve point parameters
/// </summary>
internal class StringInputForm : Form
{
    private TextBox ValueText = new TextBox();

    public StringInputForm(string title, string value)
    {
        Font = SystemFonts.MessageBoxFont;
        Icon = ControlUtils.GuiIcon();
        Text = title;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(360, 80);
        ValueText.SetBounds(10, 10, 340, 24);
        ValueText.Text = value;
        // The button's DialogResult closes the modal dialog by itself, so no click handler is
        // needed.
        var ok = new Button { Text = "&Update", DialogResult = DialogResult.OK, Bounds = new Rectangle(190, 44, 75, 28) };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(275, 44, 75, 28) };
        Controls.AddRange(new Control[] { ValueText, ok, cancel });
        AcceptButton = ok;
        CancelButton = cancel;
    }

    public string GetValueString()
    {
        return ValueText.Text;
    }
}
