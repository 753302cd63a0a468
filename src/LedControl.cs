/*
 * Shows one named bit as an LED picture with a label above it. SetState stores the flag and swaps
 * the image, index 0 for off and 1 for on. A click toggles the state only when the control was
 * built as editable. SetHighlight switches the label between bold dark text and regular gray text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class LedControl : UserControl
{
    private bool State;
    private bool CanEdit;

    public LedControl(string name, bool can_edit)
    {
        // Must run first: it creates the label, picture box and image list that the lines below
        // use.
        InitializeComponent();

        BitName.Text = name;
        CanEdit = can_edit;

        SetState(false);

        // Taken after InitializeComponent, so it is the label's designer font; the bold copy is
        // built from it once.
        StdFont = BitName.Font;
        HighlightFont = new Font(StdFont, FontStyle.Bold);
    }

    public void SetState(bool state)
    {
        State = state;
        if (state)
            BitStateBox.Image = LedImageList.Images[1];
        else
            BitStateBox.Image = LedImageList.Images[0];
    }

    public bool GetState()
    {
        return State;
    }

    private void BitStateBox_Click(object sender, EventArgs e)
    {
        if (CanEdit)
        {
            bool lastState = State;
            SetState(!lastState);
        }
    }

    public void SetHighlight(bool state)
    {
        if (state)
        {
            BitName.Font = HighlightFont;
            BitName.ForeColor = SystemColors.ControlText;
        }
        else
        {
            BitName.Font = StdFont;
            BitName.ForeColor = SystemColors.GrayText;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LedControl));
        this.LedImageList = new System.Windows.Forms.ImageList(this.components);
        this.Table = new System.Windows.Forms.TableLayoutPanel();
        this.BitName = new System.Windows.Forms.Label();
        this.BitStateBox = new System.Windows.Forms.PictureBox();
        this.Table.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.BitStateBox)).BeginInit();
        this.SuspendLayout();
        // 
        // LedImageList
        // 
        this.LedImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("LedImageList.ImageStream")));
        this.LedImageList.TransparentColor = System.Drawing.Color.Transparent;
        this.LedImageList.Images.SetKeyName(0, "Led_off.png");
        this.LedImageList.Images.SetKeyName(1, "Led_on.png");
        // 
        // Table
        // 
        this.Table.AutoSize = true;
        this.Table.ColumnCount = 1;
        this.Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.Table.Controls.Add(this.BitName, 0, 0);
        this.Table.Controls.Add(this.BitStateBox, 0, 1);
        this.Table.Dock = System.Windows.Forms.DockStyle.Fill;
        this.Table.Location = new System.Drawing.Point(0, 0);
        this.Table.Name = "Table";
        this.Table.RowCount = 2;
        this.Table.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.Table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.Table.Size = new System.Drawing.Size(55, 70);
        this.Table.TabIndex = 0;
        this.Table.TabStop = true;
        // 
        // BitName
        // 
        this.BitName.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.BitName.AutoSize = true;
        this.BitName.Location = new System.Drawing.Point(6, 0);
        this.BitName.Name = "BitName";
        this.BitName.Size = new System.Drawing.Size(43, 17);
        this.BitName.TabIndex = 0;
        this.BitName.Text = "Label";
        this.BitName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // BitStateBox
        // 
        this.BitStateBox.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.BitStateBox.Location = new System.Drawing.Point(11, 27);
        this.BitStateBox.Margin = new System.Windows.Forms.Padding(0);
        this.BitStateBox.Name = "BitStateBox";
        this.BitStateBox.Size = new System.Drawing.Size(32, 32);
        this.BitStateBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.BitStateBox.TabIndex = 1;
        this.BitStateBox.TabStop = false;
        this.BitStateBox.Click += new System.EventHandler(this.BitStateBox_Click);
        // 
        // LedControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.Controls.Add(this.Table);
        this.Name = "LedControl";
        this.Size = new System.Drawing.Size(55, 70);
        this.Table.ResumeLayout(false);
        this.Table.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.BitStateBox)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ImageList LedImageList;
    private System.Windows.Forms.TableLayoutPanel Table;
    private System.Windows.Forms.Label BitName;
    private System.Windows.Forms.PictureBox BitStateBox;

    private Font StdFont;
    private Font HighlightFont;
}
