partial class DataViewerPlot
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
        this.components = new System.ComponentModel.Container();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        this.PlotToolStrip = new System.Windows.Forms.ToolStrip();
        this.RunButton = new System.Windows.Forms.ToolStripButton();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.SettingsButton = new System.Windows.Forms.ToolStripButton();
        this.CursorSplit = new System.Windows.Forms.ToolStripSplitButton();
        this.CursSingleButton = new System.Windows.Forms.ToolStripMenuItem();
        this.CursDouble1Button = new System.Windows.Forms.ToolStripMenuItem();
        this.CursDouble2Button = new System.Windows.Forms.ToolStripMenuItem();
        this.InfoTable = new System.Windows.Forms.TableLayoutPanel();
        this.ChTable = new System.Windows.Forms.DataGridView();
        this.ChColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ShowCol = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.InfoLabel = new System.Windows.Forms.Label();
        this.ChContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.ChHeaderMI = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.autosizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.ClearButton = new System.Windows.Forms.ToolStripButton();
        this.PlotToolStrip.SuspendLayout();
        this.InfoTable.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ChTable)).BeginInit();
        this.ChContextMenu.SuspendLayout();
        this.SuspendLayout();
        // 
        // PlotToolStrip
        // 
        this.PlotToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
        this.PlotToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.RunButton,
        this.toolStripSeparator1,
        this.SettingsButton,
        this.CursorSplit,
        this.ClearButton});
        this.PlotToolStrip.Location = new System.Drawing.Point(0, 0);
        this.PlotToolStrip.Name = "PlotToolStrip";
        this.PlotToolStrip.Size = new System.Drawing.Size(509, 32);
        this.PlotToolStrip.TabIndex = 1;
        this.PlotToolStrip.Text = "toolStrip1";
        // 
        // RunButton
        // 
        this.RunButton.CheckOnClick = true;
        this.RunButton.Image = global::Norlania.Properties.Resources.Refresh2;
        this.RunButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.RunButton.Name = "RunButton";
        this.RunButton.Size = new System.Drawing.Size(69, 29);
        this.RunButton.Text = "Run";
        this.RunButton.CheckedChanged += new System.EventHandler(this.RunButton_CheckedChanged);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(6, 32);
        // 
        // SettingsButton
        // 
        this.SettingsButton.Image = global::Norlania.Properties.Resources.Settings;
        this.SettingsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.SettingsButton.Name = "SettingsButton";
        this.SettingsButton.Size = new System.Drawing.Size(120, 29);
        this.SettingsButton.Text = "Settings ...";
        this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
        // 
        // CursorSplit
        // 
        this.CursorSplit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.CursSingleButton,
        this.CursDouble1Button,
        this.CursDouble2Button});
        this.CursorSplit.Image = global::Norlania.Properties.Resources.Cursor_small;
        this.CursorSplit.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.CursorSplit.Name = "CursorSplit";
        this.CursorSplit.Size = new System.Drawing.Size(107, 29);
        this.CursorSplit.Text = "C&ursor";
        this.CursorSplit.ButtonClick += new System.EventHandler(this.CursorSplit_ButtonClick);
        // 
        // CursSingleButton
        // 
        this.CursSingleButton.CheckOnClick = true;
        this.CursSingleButton.Name = "CursSingleButton";
        this.CursSingleButton.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0)));
        this.CursSingleButton.Size = new System.Drawing.Size(341, 30);
        this.CursSingleButton.Text = "SINGLE";
        this.CursSingleButton.Click += new System.EventHandler(this.CursSingleButton_Click);
        // 
        // CursDouble1Button
        // 
        this.CursDouble1Button.CheckOnClick = true;
        this.CursDouble1Button.Name = "CursDouble1Button";
        this.CursDouble1Button.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1)));
        this.CursDouble1Button.Size = new System.Drawing.Size(341, 30);
        this.CursDouble1Button.Text = "DOUBLE - 1 Selected";
        this.CursDouble1Button.Click += new System.EventHandler(this.CursDouble1Button_Click);
        // 
        // CursDouble2Button
        // 
        this.CursDouble2Button.CheckOnClick = true;
        this.CursDouble2Button.Name = "CursDouble2Button";
        this.CursDouble2Button.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2)));
        this.CursDouble2Button.Size = new System.Drawing.Size(341, 30);
        this.CursDouble2Button.Text = "DOUBLE - 2 Selected";
        this.CursDouble2Button.Click += new System.EventHandler(this.CursDouble2Button_Click);
        // 
        // InfoTable
        // 
        this.InfoTable.AutoSize = true;
        this.InfoTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.InfoTable.ColumnCount = 2;
        this.InfoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.InfoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.InfoTable.Controls.Add(this.ChTable, 1, 1);
        this.InfoTable.Controls.Add(this.InfoLabel, 1, 0);
        this.InfoTable.Dock = System.Windows.Forms.DockStyle.Fill;
        this.InfoTable.Location = new System.Drawing.Point(0, 32);
        this.InfoTable.Margin = new System.Windows.Forms.Padding(0);
        this.InfoTable.Name = "InfoTable";
        this.InfoTable.RowCount = 2;
        this.InfoTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.InfoTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.InfoTable.Size = new System.Drawing.Size(509, 428);
        this.InfoTable.TabIndex = 2;
        this.InfoTable.TabStop = true;
        // 
        // ChTable
        // 
        this.ChTable.AllowUserToAddRows = false;
        this.ChTable.AllowUserToDeleteRows = false;
        this.ChTable.AllowUserToResizeColumns = false;
        this.ChTable.AllowUserToResizeRows = false;
        this.ChTable.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
        this.ChTable.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
        this.ChTable.BackgroundColor = System.Drawing.Color.Black;
        this.ChTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.ChTable.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
        this.ChTable.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
        this.ChTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.ChTable.ColumnHeadersVisible = false;
        this.ChTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.ChColumn,
        this.ShowCol});
        this.ChTable.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ChTable.Location = new System.Drawing.Point(429, 23);
        this.ChTable.Margin = new System.Windows.Forms.Padding(0);
        this.ChTable.MultiSelect = false;
        this.ChTable.Name = "ChTable";
        this.ChTable.RowHeadersVisible = false;
        this.ChTable.RowHeadersWidth = 4;
        this.ChTable.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
        this.ChTable.ScrollBars = System.Windows.Forms.ScrollBars.None;
        this.ChTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.ChTable.ShowCellErrors = false;
        this.ChTable.ShowCellToolTips = false;
        this.ChTable.ShowEditingIcon = false;
        this.ChTable.ShowRowErrors = false;
        this.ChTable.Size = new System.Drawing.Size(80, 405);
        this.ChTable.TabIndex = 10;
        this.ChTable.TabStop = false;
        this.ChTable.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellContentClick);
        this.ChTable.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellDoubleClick);
        this.ChTable.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ChTable_CellMouseClick);
        this.ChTable.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellValueChanged);
        this.ChTable.SelectionChanged += new System.EventHandler(this.ChTable_SelectionChanged);
        // 
        // ChColumn
        // 
        this.ChColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
        dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.ChColumn.DefaultCellStyle = dataGridViewCellStyle1;
        this.ChColumn.HeaderText = "";
        this.ChColumn.MinimumWidth = 20;
        this.ChColumn.Name = "ChColumn";
        this.ChColumn.ReadOnly = true;
        this.ChColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ChColumn.Width = 20;
        // 
        // ShowCol
        // 
        this.ShowCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
        this.ShowCol.HeaderText = "";
        this.ShowCol.MinimumWidth = 16;
        this.ShowCol.Name = "ShowCol";
        this.ShowCol.Width = 16;
        // 
        // InfoLabel
        // 
        this.InfoLabel.AutoSize = true;
        this.InfoLabel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.InfoLabel.Location = new System.Drawing.Point(429, 0);
        this.InfoLabel.Margin = new System.Windows.Forms.Padding(0);
        this.InfoLabel.Name = "InfoLabel";
        this.InfoLabel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
        this.InfoLabel.Size = new System.Drawing.Size(80, 23);
        this.InfoLabel.TabIndex = 1;
        this.InfoLabel.Text = "infos";
        // 
        // ChContextMenu
        // 
        this.ChContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
        this.ChContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.ChHeaderMI,
        this.toolStripSeparator2,
        this.autosizeToolStripMenuItem});
        this.ChContextMenu.Name = "ChContextMenu";
        this.ChContextMenu.Size = new System.Drawing.Size(179, 70);
        this.ChContextMenu.Text = "Channel";
        // 
        // ChHeaderMI
        // 
        this.ChHeaderMI.Enabled = false;
        this.ChHeaderMI.Name = "ChHeaderMI";
        this.ChHeaderMI.Size = new System.Drawing.Size(178, 30);
        this.ChHeaderMI.Text = "Channel X";
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(175, 6);
        // 
        // autosizeToolStripMenuItem
        // 
        this.autosizeToolStripMenuItem.Name = "autosizeToolStripMenuItem";
        this.autosizeToolStripMenuItem.Size = new System.Drawing.Size(178, 30);
        this.autosizeToolStripMenuItem.Text = "Auto range";
        this.autosizeToolStripMenuItem.Click += new System.EventHandler(this.autosizeToolStripMenuItem_Click);
        // 
        // ClearButton
        // 
        this.ClearButton.Image = global::Norlania.Properties.Resources.Clear;
        this.ClearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.ClearButton.Name = "ClearButton";
        this.ClearButton.Size = new System.Drawing.Size(122, 29);
        this.ClearButton.Text = "Clear data";
        this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
        // 
        // DataViewerPlot
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.InfoTable);
        this.Controls.Add(this.PlotToolStrip);
        this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
        this.Name = "DataViewerPlot";
        this.Size = new System.Drawing.Size(509, 460);
        this.PlotToolStrip.ResumeLayout(false);
        this.PlotToolStrip.PerformLayout();
        this.InfoTable.ResumeLayout(false);
        this.InfoTable.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ChTable)).EndInit();
        this.ChContextMenu.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private System.Windows.Forms.ToolStrip PlotToolStrip;
    private System.Windows.Forms.ToolStripButton SettingsButton;
    private System.Windows.Forms.ToolStripButton RunButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.TableLayoutPanel InfoTable;
    private System.Windows.Forms.DataGridView ChTable;
    private System.Windows.Forms.DataGridViewTextBoxColumn ChColumn;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ShowCol;
    private System.Windows.Forms.Label InfoLabel;
    private System.Windows.Forms.ToolStripSplitButton CursorSplit;
    private System.Windows.Forms.ToolStripMenuItem CursSingleButton;
    private System.Windows.Forms.ToolStripMenuItem CursDouble1Button;
    private System.Windows.Forms.ToolStripMenuItem CursDouble2Button;
    private System.Windows.Forms.ContextMenuStrip ChContextMenu;
    private System.Windows.Forms.ToolStripMenuItem ChHeaderMI;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripMenuItem autosizeToolStripMenuItem;
    private System.Windows.Forms.ToolStripButton ClearButton;
}
