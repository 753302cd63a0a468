using System.Windows.Forms;

partial class ListInputForm
{
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.ComboBox ValueCombo;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button UpdateButton;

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
        ValueCombo = new ComboBox();
        tableLayoutPanel1 = new TableLayoutPanel();
        UpdateButton = new Button();
        cancelButton = new Button();
        tableLayoutPanel1.SuspendLayout();
        SuspendLayout();
        //
        // ValueCombo
        //
        ValueCombo.Anchor = AnchorStyles.None;
        ValueCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        ValueCombo.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Bold);
        ValueCombo.FormattingEnabled = true;
        ValueCombo.Location = new System.Drawing.Point(3, 12);
        ValueCombo.Name = "ValueCombo";
        ValueCombo.Size = new System.Drawing.Size(316, 35);
        ValueCombo.TabIndex = 0;
        ValueCombo.DropDown += ValueCombo_DropDown;
        //
        // tableLayoutPanel1
        //
        tableLayoutPanel1.ColumnCount = 2;
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tableLayoutPanel1.Controls.Add(ValueCombo, 0, 0);
        tableLayoutPanel1.Controls.Add(cancelButton, 0, 1);
        tableLayoutPanel1.Controls.Add(UpdateButton, 1, 0);
        tableLayoutPanel1.Dock = DockStyle.Fill;
        tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        tableLayoutPanel1.Name = "tableLayoutPanel1";
        tableLayoutPanel1.RowCount = 2;
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle());
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        tableLayoutPanel1.Size = new System.Drawing.Size(462, 113);
        tableLayoutPanel1.TabIndex = 3;
        //
        // UpdateButton
        //
        UpdateButton.AutoSize = true;
        UpdateButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        UpdateButton.DialogResult = DialogResult.OK;
        UpdateButton.Dock = DockStyle.Fill;
        UpdateButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        UpdateButton.Image = Norlania.Properties.Resources.MultiWin;
        UpdateButton.Location = new System.Drawing.Point(325, 3);
        UpdateButton.Name = "UpdateButton";
        UpdateButton.Padding = new Padding(5);
        UpdateButton.Size = new System.Drawing.Size(134, 53);
        UpdateButton.TabIndex = 1;
        UpdateButton.Text = "&Update";
        UpdateButton.TextImageRelation = TextImageRelation.ImageBeforeText;
        UpdateButton.UseVisualStyleBackColor = true;
        //
        // cancelButton
        //
        cancelButton.AutoSize = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Image = Norlania.Properties.Resources.Clear;
        cancelButton.Location = new System.Drawing.Point(3, 62);
        cancelButton.Name = "cancelButton";
        cancelButton.Padding = new Padding(5);
        cancelButton.Size = new System.Drawing.Size(103, 48);
        cancelButton.TabIndex = 2;
        cancelButton.Text = "Cancel";
        cancelButton.TextImageRelation = TextImageRelation.ImageBeforeText;
        cancelButton.UseVisualStyleBackColor = true;
        //
        // ListInputForm
        //
        AcceptButton = UpdateButton;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        CancelButton = cancelButton;
        ClientSize = new System.Drawing.Size(462, 113);
        Controls.Add(tableLayoutPanel1);
        Cursor = Cursors.Default;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        KeyPreview = true;
        Name = "ListInputForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "<title>";
        tableLayoutPanel1.ResumeLayout(false);
        tableLayoutPanel1.PerformLayout();
        ResumeLayout(false);
    }
}
