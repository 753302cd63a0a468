namespace HilViewer
{
    partial class HilViewer
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.ViewerTS = new System.Windows.Forms.ToolStrip();
            this.ToolSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.UpdateButton = new System.Windows.Forms.ToolStripButton();
            this.UpdateButton2 = new System.Windows.Forms.ToolStripButton();
            this.ToolSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.CmdDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.listFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rebootInterfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bootStartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FwResetReqItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readSysInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readSysStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.systemErrorLogReadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.utilityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ObjGrid = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.HeaderLabel = new System.Windows.Forms.Label();
            this.HilProgress = new System.Windows.Forms.ProgressBar();
            this.FbsLogo = new System.Windows.Forms.PictureBox();
            this.GuiTimer = new System.Windows.Forms.Timer(this.components);
            this.ViewerTS.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ObjGrid)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FbsLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // ViewerTS
            // 
            this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolSep1,
            this.UpdateButton,
            this.UpdateButton2,
            this.ToolSep2,
            this.CmdDropDown});
            this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.ViewerTS.Location = new System.Drawing.Point(0, 0);
            this.ViewerTS.Name = "ViewerTS";
            this.ViewerTS.Padding = new System.Windows.Forms.Padding(5);
            this.ViewerTS.Size = new System.Drawing.Size(656, 37);
            this.ViewerTS.TabIndex = 2;
            this.ViewerTS.Text = "toolStrip1";
            // 
            // ToolSep1
            // 
            this.ToolSep1.Name = "ToolSep1";
            this.ToolSep1.Size = new System.Drawing.Size(6, 23);
            // 
            // UpdateButton
            // 
            this.UpdateButton.Image = Norlania.Properties.Resources.Write;
            this.UpdateButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.UpdateButton.Name = "UpdateButton";
            this.UpdateButton.Size = new System.Drawing.Size(126, 24);
            this.UpdateButton.Text = "Update from file ...";
            this.UpdateButton.Click += new System.EventHandler(this.UpdateButton_Click);
            // 
            // UpdateButton2
            // 
            this.UpdateButton2.Image = Norlania.Properties.Resources.Write;
            this.UpdateButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.UpdateButton2.Name = "UpdateButton2";
            this.UpdateButton2.Size = new System.Drawing.Size(126, 24);
            this.UpdateButton2.Text = "Update fieldbus ...";
            this.UpdateButton2.Click += new System.EventHandler(this.UpdateButton2_Click);
            // 
            // ToolSep2
            // 
            this.ToolSep2.Name = "ToolSep2";
            this.ToolSep2.Size = new System.Drawing.Size(6, 23);
            // 
            // CmdDropDown
            // 
            this.CmdDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.CmdDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.listFilesToolStripMenuItem,
            this.deleteFilesToolStripMenuItem,
            this.rebootInterfaceToolStripMenuItem,
            this.bootStartToolStripMenuItem,
            this.FwResetReqItem,
            this.readSysInfoToolStripMenuItem,
            this.readSysStatusToolStripMenuItem,
            this.systemErrorLogReadToolStripMenuItem,
            this.toolStripSeparator1,
            this.utilityToolStripMenuItem});
            this.CmdDropDown.Image = Norlania.Properties.Resources.List;
            this.CmdDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.CmdDropDown.Name = "CmdDropDown";
            this.CmdDropDown.Size = new System.Drawing.Size(33, 24);
            this.CmdDropDown.Text = "toolStripDropDownButton1";
            // 
            // listFilesToolStripMenuItem
            // 
            this.listFilesToolStripMenuItem.Name = "listFilesToolStripMenuItem";
            this.listFilesToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.listFilesToolStripMenuItem.Text = "&List files (HIL_DIR_LIST_REQ)";
            this.listFilesToolStripMenuItem.Click += new System.EventHandler(this.listFilesToolStripMenuItem_Click);
            // 
            // deleteFilesToolStripMenuItem
            // 
            this.deleteFilesToolStripMenuItem.Name = "deleteFilesToolStripMenuItem";
            this.deleteFilesToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.deleteFilesToolStripMenuItem.Text = "&Delete files (HIL_FILE_DELETE_REQ)";
            this.deleteFilesToolStripMenuItem.Click += new System.EventHandler(this.deleteFilesToolStripMenuItem_Click);
            // 
            // rebootInterfaceToolStripMenuItem
            // 
            this.rebootInterfaceToolStripMenuItem.Name = "rebootInterfaceToolStripMenuItem";
            this.rebootInterfaceToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.rebootInterfaceToolStripMenuItem.Text = "&Reboot interface (xSysdeviceResetEx(SYSTEMSTART))";
            this.rebootInterfaceToolStripMenuItem.Click += new System.EventHandler(this.rebootInterfaceToolStripMenuItem_Click);
            // 
            // bootStartToolStripMenuItem
            // 
            this.bootStartToolStripMenuItem.Name = "bootStartToolStripMenuItem";
            this.bootStartToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.bootStartToolStripMenuItem.Text = "&Boot Start (xSysdeviceResetEx(BOOTSTART))";
            this.bootStartToolStripMenuItem.Click += new System.EventHandler(this.bootStartToolStripMenuItem_Click);
            // 
            // FwResetReqItem
            // 
            this.FwResetReqItem.Name = "FwResetReqItem";
            this.FwResetReqItem.Size = new System.Drawing.Size(381, 22);
            this.FwResetReqItem.Text = "FwResetReq (HIL_FIRMWARE_RESET_REQ - UPDATESTART)";
            this.FwResetReqItem.Click += new System.EventHandler(this.FwResetReqItem_Click);
            // 
            // readSysInfoToolStripMenuItem
            // 
            this.readSysInfoToolStripMenuItem.Name = "readSysInfoToolStripMenuItem";
            this.readSysInfoToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.readSysInfoToolStripMenuItem.Text = "ReadSysInfo";
            this.readSysInfoToolStripMenuItem.Click += new System.EventHandler(this.readSysInfoToolStripMenuItem_Click);
            // 
            // readSysStatusToolStripMenuItem
            // 
            this.readSysStatusToolStripMenuItem.Name = "readSysStatusToolStripMenuItem";
            this.readSysStatusToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.readSysStatusToolStripMenuItem.Text = "ReadSysStatus";
            this.readSysStatusToolStripMenuItem.Click += new System.EventHandler(this.readSysStatusToolStripMenuItem_Click);
            // 
            // systemErrorLogReadToolStripMenuItem
            // 
            this.systemErrorLogReadToolStripMenuItem.Name = "systemErrorLogReadToolStripMenuItem";
            this.systemErrorLogReadToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.systemErrorLogReadToolStripMenuItem.Text = "SystemErrorLogRead";
            this.systemErrorLogReadToolStripMenuItem.Click += new System.EventHandler(this.systemErrorLogReadToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(378, 6);
            // 
            // utilityToolStripMenuItem
            // 
            this.utilityToolStripMenuItem.Name = "utilityToolStripMenuItem";
            this.utilityToolStripMenuItem.Size = new System.Drawing.Size(381, 22);
            this.utilityToolStripMenuItem.Text = "Utility";
            this.utilityToolStripMenuItem.Click += new System.EventHandler(this.utilityToolStripMenuItem_Click);
            // 
            // ObjGrid
            // 
            this.ObjGrid.AllowUserToAddRows = false;
            this.ObjGrid.AllowUserToDeleteRows = false;
            this.ObjGrid.AllowUserToResizeColumns = false;
            this.ObjGrid.AllowUserToResizeRows = false;
            this.ObjGrid.BackgroundColor = System.Drawing.SystemColors.Control;
            this.ObjGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ObjGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ObjGrid.ColumnHeadersVisible = false;
            this.ObjGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            this.tableLayoutPanel1.SetColumnSpan(this.ObjGrid, 2);
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ObjGrid.DefaultCellStyle = dataGridViewCellStyle1;
            this.ObjGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ObjGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.ObjGrid.GridColor = System.Drawing.SystemColors.Control;
            this.ObjGrid.Location = new System.Drawing.Point(20, 199);
            this.ObjGrid.Margin = new System.Windows.Forms.Padding(10);
            this.ObjGrid.MultiSelect = false;
            this.ObjGrid.Name = "ObjGrid";
            this.ObjGrid.ReadOnly = true;
            this.ObjGrid.RowHeadersVisible = false;
            this.ObjGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ObjGrid.ShowCellErrors = false;
            this.ObjGrid.ShowCellToolTips = false;
            this.ObjGrid.ShowEditingIcon = false;
            this.ObjGrid.ShowRowErrors = false;
            this.ObjGrid.Size = new System.Drawing.Size(616, 178);
            this.ObjGrid.TabIndex = 3;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewTextBoxColumn1.HeaderText = "Field";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn1.Width = 5;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewTextBoxColumn2.HeaderText = "Data";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.ObjGrid, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.HeaderLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.HilProgress, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.FbsLogo, 0, 4);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 37);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(10);
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(656, 397);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // HeaderLabel
            // 
            this.HeaderLabel.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.HeaderLabel, 2);
            this.HeaderLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HeaderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.HeaderLabel.Location = new System.Drawing.Point(14, 10);
            this.HeaderLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.HeaderLabel.Name = "HeaderLabel";
            this.HeaderLabel.Size = new System.Drawing.Size(628, 20);
            this.HeaderLabel.TabIndex = 5;
            this.HeaderLabel.Text = "...";
            // 
            // HilProgress
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.HilProgress, 2);
            this.HilProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HilProgress.Location = new System.Drawing.Point(13, 53);
            this.HilProgress.Name = "HilProgress";
            this.HilProgress.Size = new System.Drawing.Size(630, 23);
            this.HilProgress.TabIndex = 7;
            // 
            // FbsLogo
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.FbsLogo, 2);
            this.FbsLogo.Location = new System.Drawing.Point(10, 99);
            this.FbsLogo.Margin = new System.Windows.Forms.Padding(0);
            this.FbsLogo.Name = "FbsLogo";
            this.FbsLogo.Size = new System.Drawing.Size(183, 90);
            this.FbsLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.FbsLogo.TabIndex = 8;
            this.FbsLogo.TabStop = false;
            // 
            // GuiTimer
            // 
            this.GuiTimer.Interval = 250;
            // 
            // HilViewer
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.ViewerTS);
            this.Name = "HilViewer";
            this.Size = new System.Drawing.Size(656, 434);
            this.ViewerTS.ResumeLayout(false);
            this.ViewerTS.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ObjGrid)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FbsLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip ViewerTS;
        private System.Windows.Forms.ToolStripButton UpdateButton;
        private System.Windows.Forms.DataGridView ObjGrid;
        private System.Windows.Forms.ToolStripSeparator ToolSep1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ToolStripSeparator ToolSep2;
        private System.Windows.Forms.ToolStripDropDownButton CmdDropDown;
        private System.Windows.Forms.ToolStripMenuItem deleteFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rebootInterfaceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem listFilesToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.Label HeaderLabel;
        private System.Windows.Forms.ToolStripMenuItem bootStartToolStripMenuItem;
        private System.Windows.Forms.ProgressBar HilProgress;
        private System.Windows.Forms.ToolStripButton UpdateButton2;
        private System.Windows.Forms.PictureBox FbsLogo;
        private System.Windows.Forms.Timer GuiTimer;
        private System.Windows.Forms.ToolStripMenuItem FwResetReqItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem utilityToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readSysInfoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readSysStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem systemErrorLogReadToolStripMenuItem;
    }
}
