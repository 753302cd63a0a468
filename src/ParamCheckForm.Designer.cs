using System;
using System.Drawing;
using System.Windows.Forms;

internal partial class ParamCheckForm
{
    private System.ComponentModel.IContainer components = null;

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
        System.Windows.Forms.DataGridViewCellStyle alternatingStyle = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle fileStyle = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle targetStyle = new System.Windows.Forms.DataGridViewCellStyle();
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.OkButt = new System.Windows.Forms.Button();
        this.ParamView = new System.Windows.Forms.DataGridView();
        this.ParamColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.FileColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.TargetColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ShowSameValueCB = new System.Windows.Forms.CheckBox();
        this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
        this.LogoBox = new System.Windows.Forms.PictureBox();
        this.StatusLabel = new System.Windows.Forms.Label();
        this.tableLayoutPanel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ParamView)).BeginInit();
        this.flowLayoutPanel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
        this.SuspendLayout();
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 2;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.Controls.Add(this.OkButt, 0, 2);
        this.tableLayoutPanel1.Controls.Add(this.ParamView, 0, 1);
        this.tableLayoutPanel1.Controls.Add(this.ShowSameValueCB, 1, 2);
        this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 3;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanel1.Size = new System.Drawing.Size(782, 433);
        this.tableLayoutPanel1.TabIndex = 0;
        // 
        // OkButt
        // 
        this.OkButt.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
        this.OkButt.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.OkButt.Location = new System.Drawing.Point(4, 401);
        this.OkButt.Margin = new System.Windows.Forms.Padding(4);
        this.OkButt.Name = "OkButt";
        this.OkButt.Size = new System.Drawing.Size(100, 28);
        this.OkButt.TabIndex = 0;
        this.OkButt.Text = "&Ok";
        this.OkButt.UseVisualStyleBackColor = true;
        this.OkButt.Click += new System.EventHandler(this.OkButt_Click);
        // 
        // ParamView
        // 
        this.ParamView.AllowUserToAddRows = false;
        this.ParamView.AllowUserToDeleteRows = false;
        this.ParamView.AllowUserToResizeColumns = false;
        this.ParamView.AllowUserToResizeRows = false;
        alternatingStyle.BackColor = System.Drawing.SystemColors.Control;
        this.ParamView.AlternatingRowsDefaultCellStyle = alternatingStyle;
        this.ParamView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
        this.ParamView.BackgroundColor = System.Drawing.SystemColors.Window;
        this.ParamView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.ParamView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ParamColumn,
            this.FileColumn,
            this.TargetColumn});
        this.tableLayoutPanel1.SetColumnSpan(this.ParamView, 2);
        this.ParamView.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ParamView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
        this.ParamView.Location = new System.Drawing.Point(4, 29);
        this.ParamView.Margin = new System.Windows.Forms.Padding(4);
        this.ParamView.Name = "ParamView";
        this.ParamView.ReadOnly = true;
        this.ParamView.RowHeadersVisible = false;
        this.ParamView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.ParamView.Size = new System.Drawing.Size(774, 364);
        this.ParamView.TabIndex = 1;
        // 
        // ParamColumn
        // 
        this.ParamColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ParamColumn.HeaderText = "Param";
        this.ParamColumn.Name = "ParamColumn";
        this.ParamColumn.ReadOnly = true;
        // 
        // FileColumn
        // 
        this.FileColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        fileStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.FileColumn.DefaultCellStyle = fileStyle;
        this.FileColumn.HeaderText = "File";
        this.FileColumn.Name = "FileColumn";
        this.FileColumn.ReadOnly = true;
        this.FileColumn.Width = 59;
        // 
        // TargetColumn
        // 
        this.TargetColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        targetStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.TargetColumn.DefaultCellStyle = targetStyle;
        this.TargetColumn.HeaderText = "Target";
        this.TargetColumn.Name = "TargetColumn";
        this.TargetColumn.ReadOnly = true;
        this.TargetColumn.Width = 79;
        // 
        // ShowSameValueCB
        // 
        this.ShowSameValueCB.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.ShowSameValueCB.AutoSize = true;
        this.ShowSameValueCB.Location = new System.Drawing.Point(326, 404);
        this.ShowSameValueCB.Margin = new System.Windows.Forms.Padding(4);
        this.ShowSameValueCB.Name = "ShowSameValueCB";
        this.ShowSameValueCB.Size = new System.Drawing.Size(237, 21);
        this.ShowSameValueCB.TabIndex = 3;
        this.ShowSameValueCB.Text = "Show parameter with same value\r\n";
        this.ShowSameValueCB.UseVisualStyleBackColor = true;
        this.ShowSameValueCB.CheckedChanged += new System.EventHandler(this.ShowSameValueCB_CheckedChanged);
        // 
        // flowLayoutPanel1
        // 
        this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 2);
        this.flowLayoutPanel1.Controls.Add(this.LogoBox);
        this.flowLayoutPanel1.Controls.Add(this.StatusLabel);
        this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
        this.flowLayoutPanel1.Name = "flowLayoutPanel1";
        this.flowLayoutPanel1.Size = new System.Drawing.Size(782, 25);
        this.flowLayoutPanel1.TabIndex = 4;
        // 
        // LogoBox
        // 
        this.LogoBox.Image = Norlania.Properties.Resources.Copy;
        this.LogoBox.Location = new System.Drawing.Point(4, 4);
        this.LogoBox.Margin = new System.Windows.Forms.Padding(4);
        this.LogoBox.Name = "LogoBox";
        this.LogoBox.Size = new System.Drawing.Size(16, 16);
        this.LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.LogoBox.TabIndex = 4;
        this.LogoBox.TabStop = false;
        // 
        // StatusLabel
        // 
        this.StatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.StatusLabel.AutoSize = true;
        this.StatusLabel.Location = new System.Drawing.Point(28, 3);
        this.StatusLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.StatusLabel.Name = "StatusLabel";
        this.StatusLabel.Size = new System.Drawing.Size(12, 17);
        this.StatusLabel.TabIndex = 3;
        this.StatusLabel.Text = " ";
        // 
        // ParamCheckForm
        // 
        this.AcceptButton = this.OkButt;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(782, 433);
        this.Controls.Add(this.tableLayoutPanel1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
        this.Margin = new System.Windows.Forms.Padding(4);
        this.MinimumSize = new System.Drawing.Size(394, 235);
        this.Name = "CheckParamsForm";
        this.Text = "Parameter check";
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ParamView)).EndInit();
        this.flowLayoutPanel1.ResumeLayout(false);
        this.flowLayoutPanel1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
        this.ResumeLayout(false);
    }

    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Button OkButt;
    private System.Windows.Forms.DataGridView ParamView;
    private System.Windows.Forms.CheckBox ShowSameValueCB;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.PictureBox LogoBox;
    private System.Windows.Forms.Label StatusLabel;
    private System.Windows.Forms.DataGridViewTextBoxColumn ParamColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn FileColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn TargetColumn;
}
