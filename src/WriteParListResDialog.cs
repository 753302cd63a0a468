/*
 * Builds a read-only report of a parameter list write, with one line per user parameter that is
 * not in UserParsOk, giving its path name and a reason. The reason starts as "data missing" when
 * the parameter is in DataMissUserPars, and "not written" otherwise. Any of the parameter's basic
 * numbers whose reply is not OK replaces that reason with the reply's text. When several numbers
 * failed, the last one checked gives the text.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Shows the result of a parameter list write: the parameters that were not written and why
/// </summary>
internal class WriteParListResDialog : Form
{
    public WriteParListResDialog(Param.WriteParListRes res, string title, string label, string text)
    {
        Font = SystemFonts.MessageBoxFont;
        Icon = ControlUtils.GuiIcon();
        Text = title;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(560, 400);
        var lab = new Label { Text = label, Dock = DockStyle.Top, Height = 24 };
        var box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        string s = text + "\r\n";
        foreach (var par in res.UserPars)
        {
            if (res.UserParsOk.Contains(par))
                continue;
            string why = res.DataMissUserPars.Contains(par) ? "data missing" : "not written";
            foreach (ushort n in par.Desc.GetNumbers())
                if (res.BasicParsRes.ContainsKey(n) && res.BasicParsRes[n].Res != Norlania.Com.ReplyResult.OK)
                    why = res.BasicParsRes[n].ToString();
            s += "\r\n" + par.Desc.FormatPathName() + ": " + why;
        }
        box.Text = s;
        // The Fill box is added first because WinForms lays out docked controls from the last
        // added to the first. The label and the button take their edges first, and the box fills
        // what is left.
        Controls.AddRange(new Control[] { box, lab, ok });
        AcceptButton = ok;
    }
}
