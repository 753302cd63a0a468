/*
 * Shows a fixed list in a drop-down combo box and lets the user pick one entry. The caller gives
 * the constructor a title, the items and an initial value, shows the dialog, then reads the choice
 * with GetValueString. When the list opens, it widens to fit its longest item.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// List input form
/// </summary>
internal partial class ListInputForm : Form
{
    public ListInputForm()
    {
        Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
        Icon = ControlUtils.GuiIcon();
    }

    public ListInputForm(string title, string[] list_items, string selected_value)
            : this()
    {
        // Populate combo box with list of items
        ValueCombo.Items.Clear();
        for (int i = 0; i < list_items.Length; i++)
        {
            ValueCombo.Items.Add(list_items[i]);
        }
        ValueCombo.Text = selected_value;
        Text = title;
    }

    /// <summary>
    /// Value text changed
    /// </summary>
    private void ValueText_TextChanged(object sender, System.EventArgs e)
    {
        UpdateButton.Enabled = true;
    }

    public string GetValueString()
    {
        return ValueCombo.Text;
    }

    private void ValueCombo_DropDown(object sender, System.EventArgs e)
    {
        ComboBox senderComboBox = (ComboBox)sender;
        int width = senderComboBox.DropDownWidth;
        System.Drawing.Graphics g = senderComboBox.CreateGraphics();
        System.Drawing.Font font = senderComboBox.Font;
        // Room for a scroll bar is added only when the items exceed MaxDropDownItems, because only
        // then does the list scroll.
        int vertScrollBarWidth =
            (senderComboBox.Items.Count > senderComboBox.MaxDropDownItems)
            ? System.Windows.Forms.SystemInformation.VerticalScrollBarWidth : 0;
        int newWidth;
        foreach (string s in ((ComboBox)sender).Items)
        {
            newWidth = (int)g.MeasureString(s, font).Width
                + vertScrollBarWidth;
            // The width only grows from the current DropDownWidth. For example, items measuring
            // 250 and 340 with a 17-wide scroll bar give 357.
            if (width < newWidth)
            {
                width = newWidth;
            }
        }
        senderComboBox.DropDownWidth = width;
    }
}
