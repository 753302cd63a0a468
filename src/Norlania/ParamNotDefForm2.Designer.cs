namespace Norlania {
    partial class ParamNotDefForm2 {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParamNotDefForm2));
            this.OkButton = new System.Windows.Forms.Button();
            this.table = new System.Windows.Forms.TableLayoutPanel();
            this.ParamView = new System.Windows.Forms.DataGridView();
            this.ParCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DefaultCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ValueCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.LogoBox = new System.Windows.Forms.PictureBox();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.MenuButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.setParameterToDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToCSVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OpProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParamView)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.OkButton.AutoSize = true;
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OkButton.Location = new System.Drawing.Point(4, 368);
            this.OkButton.Margin = new System.Windows.Forms.Padding(4);
            this.OkButton.Name = "OkButton";
            this.OkButton.Padding = new System.Windows.Forms.Padding(5);
            this.OkButton.Size = new System.Drawing.Size(100, 45);
            this.OkButton.TabIndex = 0;
            this.OkButton.Text = "&Abort";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // table
            // 
            this.table.ColumnCount = 2;
            this.table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.table.Controls.Add(this.OkButton, 0, 2);
            this.table.Controls.Add(this.ParamView, 0, 1);
            this.table.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.table.Dock = System.Windows.Forms.DockStyle.Fill;
            this.table.Location = new System.Drawing.Point(0, 32);
            this.table.Margin = new System.Windows.Forms.Padding(4);
            this.table.Name = "table";
            this.table.RowCount = 3;
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.table.Size = new System.Drawing.Size(586, 417);
            this.table.TabIndex = 1;
            // 
            // ParamView
            // 
            this.ParamView.AllowUserToAddRows = false;
            this.ParamView.AllowUserToDeleteRows = false;
            this.ParamView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightGray;
            this.ParamView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.ParamView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.ParamView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.ParamView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ParamView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ParCol,
            this.DefaultCol,
            this.ValueCol});
            this.table.SetColumnSpan(this.ParamView, 2);
            this.ParamView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ParamView.Location = new System.Drawing.Point(4, 44);
            this.ParamView.Margin = new System.Windows.Forms.Padding(4);
            this.ParamView.Name = "ParamView";
            this.ParamView.ReadOnly = true;
            this.ParamView.RowHeadersVisible = false;
            this.ParamView.RowHeadersWidth = 51;
            this.ParamView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ParamView.Size = new System.Drawing.Size(578, 316);
            this.ParamView.TabIndex = 1;
            // 
            // ParCol
            // 
            this.ParCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.ParCol.DefaultCellStyle = dataGridViewCellStyle2;
            this.ParCol.HeaderText = "Parameter";
            this.ParCol.MinimumWidth = 6;
            this.ParCol.Name = "ParCol";
            this.ParCol.ReadOnly = true;
            // 
            // DefaultCol
            // 
            this.DefaultCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.DefaultCol.DefaultCellStyle = dataGridViewCellStyle3;
            this.DefaultCol.HeaderText = "Default";
            this.DefaultCol.MinimumWidth = 6;
            this.DefaultCol.Name = "DefaultCol";
            this.DefaultCol.ReadOnly = true;
            this.DefaultCol.Width = 66;
            // 
            // ValueCol
            // 
            this.ValueCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ValueCol.DefaultCellStyle = dataGridViewCellStyle4;
            this.ValueCol.HeaderText = "Value";
            this.ValueCol.MinimumWidth = 6;
            this.ValueCol.Name = "ValueCol";
            this.ValueCol.ReadOnly = true;
            this.ValueCol.Width = 59;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.table.SetColumnSpan(this.flowLayoutPanel1, 2);
            this.flowLayoutPanel1.Controls.Add(this.LogoBox);
            this.flowLayoutPanel1.Controls.Add(this.InfoLabel);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(586, 40);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // LogoBox
            // 
            this.LogoBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.LogoBox.Image = global::Norlania.Properties.Resources.Copy;
            this.LogoBox.Location = new System.Drawing.Point(4, 4);
            this.LogoBox.Margin = new System.Windows.Forms.Padding(4);
            this.LogoBox.Name = "LogoBox";
            this.LogoBox.Size = new System.Drawing.Size(32, 32);
            this.LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.LogoBox.TabIndex = 5;
            this.LogoBox.TabStop = false;
            // 
            // InfoLabel
            // 
            this.InfoLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.InfoLabel.AutoSize = true;
            this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InfoLabel.Location = new System.Drawing.Point(47, 12);
            this.InfoLabel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(21, 15);
            this.InfoLabel.TabIndex = 2;
            this.InfoLabel.Text = "<>";
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuButton,
            this.OpProgress});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(586, 32);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // MenuButton
            // 
            this.MenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.MenuButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setParameterToDefaultToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.toolStripSeparator3,
            this.exportToCSVToolStripMenuItem});
            this.MenuButton.Image = global::Norlania.Properties.Resources.List;
            this.MenuButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.MenuButton.Name = "MenuButton";
            this.MenuButton.Padding = new System.Windows.Forms.Padding(5);
            this.MenuButton.ShowDropDownArrow = false;
            this.MenuButton.Size = new System.Drawing.Size(34, 29);
            // 
            // setParameterToDefaultToolStripMenuItem
            // 
            this.setParameterToDefaultToolStripMenuItem.Image = global::Norlania.Properties.Resources.Write;
            this.setParameterToDefaultToolStripMenuItem.Name = "setParameterToDefaultToolStripMenuItem";
            this.setParameterToDefaultToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.setParameterToDefaultToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.setParameterToDefaultToolStripMenuItem.Text = "Set selected to default";
            this.setParameterToDefaultToolStripMenuItem.Click += new System.EventHandler(this.SetDefButton_Click);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Image = global::Norlania.Properties.Resources.Refresh2;
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.refreshToolStripMenuItem.Text = "Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(237, 6);
            // 
            // exportToCSVToolStripMenuItem
            // 
            this.exportToCSVToolStripMenuItem.Image = global::Norlania.Properties.Resources.Save;
            this.exportToCSVToolStripMenuItem.Name = "exportToCSVToolStripMenuItem";
            this.exportToCSVToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.exportToCSVToolStripMenuItem.Text = "Export to CSV";
            this.exportToCSVToolStripMenuItem.Click += new System.EventHandler(this.SaveListButton_Click);
            // 
            // OpProgress
            // 
            this.OpProgress.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.OpProgress.Name = "OpProgress";
            this.OpProgress.Size = new System.Drawing.Size(225, 29);
            this.OpProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // ParamNotDefForm2
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(586, 449);
            this.Controls.Add(this.table);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(480, 320);
            this.Name = "ParamNotDefForm2";
            this.Text = "VALUE vs DEFAULT parameter compare";
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParamView)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.TableLayoutPanel table;
        private System.Windows.Forms.Label InfoLabel;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton MenuButton;
        private System.Windows.Forms.ToolStripMenuItem exportToCSVToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setParameterToDefaultToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.DataGridView ParamView;
        private System.Windows.Forms.DataGridViewTextBoxColumn ParCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn DefaultCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn ValueCol;
        private System.Windows.Forms.ToolStripProgressBar OpProgress;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.PictureBox LogoBox;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
    }
}
