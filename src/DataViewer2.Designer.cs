partial class DataViewer2 {
    // Defined at DataViewer.Designer level
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.SplitContainer MainContainer;

    private System.Windows.Forms.DataGridView DataTable;
    private System.Windows.Forms.ToolStrip ViewerTS;
    private System.Windows.Forms.Timer WatchUpdateTimer;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;

    private System.Windows.Forms.TabControl TraceTabControl;
    private System.Windows.Forms.ToolStripSplitButton SaveButton;
    private System.Windows.Forms.ToolStripMenuItem SaveWksButton;
    private System.Windows.Forms.ToolStripMenuItem SaveWksAsButton;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColName;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColValue;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColUpdate;
    private System.Windows.Forms.ToolStripSplitButton DataSplitButton;
    private System.Windows.Forms.ToolStripMenuItem AddButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
    private System.Windows.Forms.ToolStripMenuItem EditButton;
    private System.Windows.Forms.ToolStripMenuItem DelButton;
    private System.Windows.Forms.ToolStripMenuItem WriteButton;
    private System.Windows.Forms.ToolStripMenuItem MoveUpButton;
    private System.Windows.Forms.ToolStripMenuItem MoveDownButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
    private System.Windows.Forms.ToolStripMenuItem HideVarButton;
    private System.Windows.Forms.ToolStripMenuItem changeFontToolStripMenuItem;
    private System.Windows.Forms.ToolStripButton OptionsButt;
    private System.Windows.Forms.TableLayoutPanel Panel1Table;
    private System.Windows.Forms.PictureBox SearchImage;
    private System.Windows.Forms.TextBox SearchTB;
    private System.Windows.Forms.Button SearchButton;
    private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
    private System.Windows.Forms.ToolStripButton startLogItem;
    private System.Windows.Forms.ToolStripButton stopLogItem;
    private System.Windows.Forms.ToolStripButton DetachButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

#region Component Designer generated code

/// <summary> 
/// Required method for Designer support - do not modify 
/// the contents of this method with the code editor.
/// </summary>
private void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
        this.MainContainer = new System.Windows.Forms.SplitContainer();
        this.Panel1Table = new System.Windows.Forms.TableLayoutPanel();
        this.DataTable = new System.Windows.Forms.DataGridView();
        this.ColName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColUpdate = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.SearchImage = new System.Windows.Forms.PictureBox();
        this.SearchTB = new System.Windows.Forms.TextBox();
        this.SearchButton = new System.Windows.Forms.Button();
        this.ViewerTS = new System.Windows.Forms.ToolStrip();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.DataSplitButton = new System.Windows.Forms.ToolStripSplitButton();
        this.AddButton = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
        this.EditButton = new System.Windows.Forms.ToolStripMenuItem();
        this.DelButton = new System.Windows.Forms.ToolStripMenuItem();
        this.WriteButton = new System.Windows.Forms.ToolStripMenuItem();
        this.MoveUpButton = new System.Windows.Forms.ToolStripMenuItem();
        this.MoveDownButton = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
        this.HideVarButton = new System.Windows.Forms.ToolStripMenuItem();
        this.changeFontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.SaveButton = new System.Windows.Forms.ToolStripSplitButton();
        this.SaveWksButton = new System.Windows.Forms.ToolStripMenuItem();
        this.SaveWksAsButton = new System.Windows.Forms.ToolStripMenuItem();
        this.DetachButton = new System.Windows.Forms.ToolStripButton();
        this.stopLogItem = new System.Windows.Forms.ToolStripButton();
        this.startLogItem = new System.Windows.Forms.ToolStripButton();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.OptionsButt = new System.Windows.Forms.ToolStripButton();
        this.TraceTabControl = new System.Windows.Forms.TabControl();
        this.WatchUpdateTimer = new System.Windows.Forms.Timer(this.components);
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.LockLogo = new System.Windows.Forms.PictureBox();
        this.LockLabel1 = new System.Windows.Forms.Label();
        this.LockLabel2 = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.MainContainer)).BeginInit();
        this.MainContainer.Panel1.SuspendLayout();
        this.MainContainer.Panel2.SuspendLayout();
        this.MainContainer.SuspendLayout();
        this.Panel1Table.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.DataTable)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.SearchImage)).BeginInit();
        this.ViewerTS.SuspendLayout();
        this.tableLayoutPanel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.LockLogo)).BeginInit();
        this.SuspendLayout();
        // 
        // MainContainer
        // 
        this.tableLayoutPanel1.SetColumnSpan(this.MainContainer, 2);
        this.MainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
        this.MainContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        this.MainContainer.Location = new System.Drawing.Point(0, 33);
        this.MainContainer.Margin = new System.Windows.Forms.Padding(0);
        this.MainContainer.Name = "MainContainer";
        // 
        // MainContainer.Panel1
        // 
        this.MainContainer.Panel1.Controls.Add(this.Panel1Table);
        this.MainContainer.Panel1.Controls.Add(this.ViewerTS);
        this.MainContainer.Panel1MinSize = 80;
        // 
        // MainContainer.Panel2
        // 
        this.MainContainer.Panel2.Controls.Add(this.TraceTabControl);
        this.MainContainer.Panel2MinSize = 80;
        this.MainContainer.Size = new System.Drawing.Size(593, 367);
        this.MainContainer.SplitterDistance = 256;
        this.MainContainer.SplitterWidth = 5;
        this.MainContainer.TabIndex = 0;
        // 
        // Panel1Table
        // 
        this.Panel1Table.AutoSize = true;
        this.Panel1Table.BackColor = System.Drawing.SystemColors.Window;
        this.Panel1Table.ColumnCount = 3;
        this.Panel1Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.Panel1Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.Panel1Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.Panel1Table.Controls.Add(this.DataTable, 0, 0);
        this.Panel1Table.Controls.Add(this.SearchImage, 0, 1);
        this.Panel1Table.Controls.Add(this.SearchTB, 1, 1);
        this.Panel1Table.Controls.Add(this.SearchButton, 2, 1);
        this.Panel1Table.Dock = System.Windows.Forms.DockStyle.Fill;
        this.Panel1Table.Location = new System.Drawing.Point(0, 54);
        this.Panel1Table.Margin = new System.Windows.Forms.Padding(0);
        this.Panel1Table.Name = "Panel1Table";
        this.Panel1Table.RowCount = 2;
        this.Panel1Table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.Panel1Table.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.Panel1Table.Size = new System.Drawing.Size(256, 313);
        this.Panel1Table.TabIndex = 2;
        // 
        // DataTable
        // 
        this.DataTable.AllowUserToAddRows = false;
        this.DataTable.AllowUserToResizeRows = false;
        dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
        this.DataTable.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle3;
        this.DataTable.BackgroundColor = System.Drawing.SystemColors.Control;
        this.DataTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.DataTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.DataTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColName,
            this.ColValue,
            this.ColUpdate});
        this.Panel1Table.SetColumnSpan(this.DataTable, 3);
        this.DataTable.Dock = System.Windows.Forms.DockStyle.Fill;
        this.DataTable.Location = new System.Drawing.Point(0, 0);
        this.DataTable.Margin = new System.Windows.Forms.Padding(0);
        this.DataTable.MultiSelect = false;
        this.DataTable.Name = "DataTable";
        this.DataTable.RowHeadersVisible = false;
        this.DataTable.RowHeadersWidth = 51;
        this.DataTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.DataTable.ShowCellErrors = false;
        this.DataTable.ShowEditingIcon = false;
        this.DataTable.ShowRowErrors = false;
        this.DataTable.Size = new System.Drawing.Size(256, 278);
        this.DataTable.TabIndex = 1;
        this.DataTable.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.VarTable_CellContentClick);
        this.DataTable.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.VarTable_UserDeletingRow);
        this.DataTable.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VarTable_KeyDown);
        this.DataTable.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.DataTable_MouseDoubleClick);
        // 
        // ColName
        // 
        this.ColName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ColName.HeaderText = "Name";
        this.ColName.MinimumWidth = 32;
        this.ColName.Name = "ColName";
        this.ColName.ReadOnly = true;
        this.ColName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.ColName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.ColName.ToolTipText = "Variable name";
        // 
        // ColValue
        // 
        this.ColValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.ColValue.DefaultCellStyle = dataGridViewCellStyle4;
        this.ColValue.HeaderText = "Value";
        this.ColValue.MinimumWidth = 50;
        this.ColValue.Name = "ColValue";
        this.ColValue.ReadOnly = true;
        this.ColValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.ColValue.ToolTipText = "Last polled value";
        this.ColValue.Width = 50;
        // 
        // ColUpdate
        // 
        this.ColUpdate.HeaderText = "Upd";
        this.ColUpdate.MinimumWidth = 6;
        this.ColUpdate.Name = "ColUpdate";
        this.ColUpdate.ToolTipText = "When checked, data will be updated";
        this.ColUpdate.Width = 32;
        // 
        // SearchImage
        // 
        this.SearchImage.Dock = System.Windows.Forms.DockStyle.Fill;
        this.SearchImage.Image = global::Norlania.Properties.Resources.Search;
        this.SearchImage.Location = new System.Drawing.Point(0, 278);
        this.SearchImage.Margin = new System.Windows.Forms.Padding(0);
        this.SearchImage.Name = "SearchImage";
        this.SearchImage.Size = new System.Drawing.Size(24, 35);
        this.SearchImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.SearchImage.TabIndex = 2;
        this.SearchImage.TabStop = false;
        this.SearchImage.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SearchImage_MouseClick);
        // 
        // SearchTB
        // 
        this.SearchTB.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.SearchTB.Dock = System.Windows.Forms.DockStyle.Fill;
        this.SearchTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.SearchTB.Location = new System.Drawing.Point(29, 283);
        this.SearchTB.Margin = new System.Windows.Forms.Padding(5, 5, 5, 3);
        this.SearchTB.Name = "SearchTB";
        this.SearchTB.Size = new System.Drawing.Size(190, 22);
        this.SearchTB.TabIndex = 3;
        this.SearchTB.TextChanged += new System.EventHandler(this.SearchTB_TextChanged);
        this.SearchTB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SearchTB_KeyDown);
        // 
        // SearchButton
        // 
        this.SearchButton.Image = global::Norlania.Properties.Resources.Clear;
        this.SearchButton.Location = new System.Drawing.Point(224, 278);
        this.SearchButton.Margin = new System.Windows.Forms.Padding(0);
        this.SearchButton.Name = "SearchButton";
        this.SearchButton.Size = new System.Drawing.Size(32, 32);
        this.SearchButton.TabIndex = 4;
        this.SearchButton.UseVisualStyleBackColor = true;
        this.SearchButton.Click += new System.EventHandler(this.SearchButton_Click);
        // 
        // ViewerTS
        // 
        this.ViewerTS.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
        this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator2,
            this.DataSplitButton,
            this.SaveButton,
            this.DetachButton,
            this.stopLogItem,
            this.startLogItem,
            this.toolStripSeparator1,
            this.OptionsButt});
        this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
        this.ViewerTS.Location = new System.Drawing.Point(0, 0);
        this.ViewerTS.Name = "ViewerTS";
        this.ViewerTS.Size = new System.Drawing.Size(256, 54);
        this.ViewerTS.TabIndex = 0;
        this.ViewerTS.Text = "toolStrip1";
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(6, 23);
        // 
        // DataSplitButton
        // 
        this.DataSplitButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddButton,
            this.toolStripSeparator5,
            this.EditButton,
            this.DelButton,
            this.WriteButton,
            this.MoveUpButton,
            this.MoveDownButton,
            this.toolStripSeparator6,
            this.HideVarButton,
            this.changeFontToolStripMenuItem,
            this.searchToolStripMenuItem});
        this.DataSplitButton.Image = global::Norlania.Properties.Resources.NotDefault;
        this.DataSplitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.DataSplitButton.Name = "DataSplitButton";
        this.DataSplitButton.Size = new System.Drawing.Size(67, 24);
        this.DataSplitButton.Text = "&Data";
        this.DataSplitButton.ButtonClick += new System.EventHandler(this.VariableSplitButton_ButtonClick);
        // 
        // AddButton
        // 
        this.AddButton.Image = global::Norlania.Properties.Resources.Add;
        this.AddButton.Name = "AddButton";
        this.AddButton.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
        this.AddButton.Size = new System.Drawing.Size(278, 22);
        this.AddButton.Text = "Add new symbol ...";
        this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
        // 
        // toolStripSeparator5
        // 
        this.toolStripSeparator5.Name = "toolStripSeparator5";
        this.toolStripSeparator5.Size = new System.Drawing.Size(275, 6);
        // 
        // EditButton
        // 
        this.EditButton.Image = global::Norlania.Properties.Resources.Parameters;
        this.EditButton.Name = "EditButton";
        this.EditButton.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
        this.EditButton.Size = new System.Drawing.Size(278, 22);
        this.EditButton.Text = "Edit ...";
        this.EditButton.Click += new System.EventHandler(this.EditButton_Click);
        // 
        // DelButton
        // 
        this.DelButton.Image = global::Norlania.Properties.Resources.Clear;
        this.DelButton.Name = "DelButton";
        this.DelButton.Size = new System.Drawing.Size(278, 22);
        this.DelButton.Text = "Delete";
        this.DelButton.Click += new System.EventHandler(this.DeleteButt_Click);
        // 
        // WriteButton
        // 
        this.WriteButton.Image = global::Norlania.Properties.Resources.Write;
        this.WriteButton.Name = "WriteButton";
        this.WriteButton.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
        this.WriteButton.Size = new System.Drawing.Size(278, 22);
        this.WriteButton.Text = "Write Value";
        this.WriteButton.Click += new System.EventHandler(this.WriteButton_Click);
        // 
        // MoveUpButton
        // 
        this.MoveUpButton.Image = global::Norlania.Properties.Resources.GoUp;
        this.MoveUpButton.Name = "MoveUpButton";
        this.MoveUpButton.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
        this.MoveUpButton.Size = new System.Drawing.Size(278, 22);
        this.MoveUpButton.Text = "Move Up";
        this.MoveUpButton.Click += new System.EventHandler(this.VarUpButton_Click);
        // 
        // MoveDownButton
        // 
        this.MoveDownButton.Image = global::Norlania.Properties.Resources.GoDown;
        this.MoveDownButton.Name = "MoveDownButton";
        this.MoveDownButton.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
        this.MoveDownButton.Size = new System.Drawing.Size(278, 22);
        this.MoveDownButton.Text = "Move Down";
        this.MoveDownButton.Click += new System.EventHandler(this.VarDownButton_Click);
        // 
        // toolStripSeparator6
        // 
        this.toolStripSeparator6.Name = "toolStripSeparator6";
        this.toolStripSeparator6.Size = new System.Drawing.Size(275, 6);
        // 
        // HideVarButton
        // 
        this.HideVarButton.CheckOnClick = true;
        this.HideVarButton.Image = global::Norlania.Properties.Resources.List;
        this.HideVarButton.Name = "HideVarButton";
        this.HideVarButton.Size = new System.Drawing.Size(278, 22);
        this.HideVarButton.Text = "Hide Table";
        this.HideVarButton.CheckedChanged += new System.EventHandler(this.HideVarsCB_CheckedChanged);
        // 
        // changeFontToolStripMenuItem
        // 
        this.changeFontToolStripMenuItem.Name = "changeFontToolStripMenuItem";
        this.changeFontToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
        this.changeFontToolStripMenuItem.Text = "Change font";
        this.changeFontToolStripMenuItem.Click += new System.EventHandler(this.changeFontToolStripMenuItem_Click);
        // 
        // searchToolStripMenuItem
        // 
        this.searchToolStripMenuItem.CheckOnClick = true;
        this.searchToolStripMenuItem.Image = global::Norlania.Properties.Resources.Search;
        this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
        this.searchToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
        this.searchToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
        this.searchToolStripMenuItem.Text = "Search";
        this.searchToolStripMenuItem.CheckedChanged += new System.EventHandler(this.SearchTS_CheckChanged);
        // 
        // SaveButton
        // 
        this.SaveButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SaveWksButton,
            this.SaveWksAsButton});
        this.SaveButton.Image = global::Norlania.Properties.Resources.Save;
        this.SaveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.SaveButton.Name = "SaveButton";
        this.SaveButton.Size = new System.Drawing.Size(67, 24);
        this.SaveButton.Text = "&Save";
        this.SaveButton.ButtonClick += new System.EventHandler(this.SaveButton_ButtonClick);
        // 
        // SaveWksButton
        // 
        this.SaveWksButton.Name = "SaveWksButton";
        this.SaveWksButton.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
        this.SaveWksButton.Size = new System.Drawing.Size(172, 22);
        this.SaveWksButton.Text = "Save Wks";
        this.SaveWksButton.Click += new System.EventHandler(this.SaveWksButton_Click);
        // 
        // SaveWksAsButton
        // 
        this.SaveWksAsButton.Name = "SaveWksAsButton";
        this.SaveWksAsButton.Size = new System.Drawing.Size(172, 22);
        this.SaveWksAsButton.Text = "Save Wks As...";
        this.SaveWksAsButton.Click += new System.EventHandler(this.SaveWksAsButton_Click);
        // 
        // DetachButton
        // 
        this.DetachButton.Image = global::Norlania.Properties.Resources.MultiWin;
        this.DetachButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.DetachButton.Name = "DetachButton";
        this.DetachButton.Size = new System.Drawing.Size(68, 24);
        this.DetachButton.Text = "&Detach";
        this.DetachButton.Click += new System.EventHandler(this.DetachButton_Click);
        // 
        // stopLogItem
        // 
        this.stopLogItem.Image = global::Norlania.Properties.Resources.Stop;
        this.stopLogItem.Name = "stopLogItem";
        this.stopLogItem.Size = new System.Drawing.Size(81, 24);
        this.stopLogItem.Text = "Stop LOG";
        this.stopLogItem.Click += new System.EventHandler(this.stopLoggingToolStripMenuItem_Click);
        // 
        // startLogItem
        // 
        this.startLogItem.Image = global::Norlania.Properties.Resources.CsvFile;
        this.startLogItem.Name = "startLogItem";
        this.startLogItem.Size = new System.Drawing.Size(81, 24);
        this.startLogItem.Text = "Start LOG";
        this.startLogItem.Click += new System.EventHandler(this.startLoggingToolStripMenuItem_Click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
        // 
        // OptionsButt
        // 
        this.OptionsButt.Image = global::Norlania.Properties.Resources.Settings;
        this.OptionsButt.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.OptionsButt.Name = "OptionsButt";
        this.OptionsButt.Size = new System.Drawing.Size(73, 24);
        this.OptionsButt.Text = "&Options";
        this.OptionsButt.Click += new System.EventHandler(this.OptionsMenuItem_Click);
        // 
        // TraceTabControl
        // 
        this.TraceTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
        this.TraceTabControl.Location = new System.Drawing.Point(0, 0);
        this.TraceTabControl.Margin = new System.Windows.Forms.Padding(0);
        this.TraceTabControl.Name = "TraceTabControl";
        this.TraceTabControl.SelectedIndex = 0;
        this.TraceTabControl.Size = new System.Drawing.Size(332, 367);
        this.TraceTabControl.TabIndex = 0;
        // 
        // WatchUpdateTimer
        // 
        this.WatchUpdateTimer.Tick += new System.EventHandler(this.WatchUpdateTimer_Tick);
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 2;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.Controls.Add(this.MainContainer, 0, 2);
        this.tableLayoutPanel1.Controls.Add(this.LockLabel1, 1, 0);
        this.tableLayoutPanel1.Controls.Add(this.LockLabel2, 1, 1);
        this.tableLayoutPanel1.Controls.Add(this.LockLogo, 0, 0);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 3;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.Size = new System.Drawing.Size(593, 400);
        this.tableLayoutPanel1.TabIndex = 1;
        // 
        // LockLabel1
        // 
        this.LockLabel1.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.LockLabel1.AutoSize = true;
        this.LockLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.LockLabel1.Location = new System.Drawing.Point(25, 0);
        this.LockLabel1.Name = "LockLabel1";
        this.LockLabel1.Size = new System.Drawing.Size(173, 20);
        this.LockLabel1.TabIndex = 1;
        this.LockLabel1.Text = "Workspace is locked";
        // 
        // LockLabel2
        // 
        this.LockLabel2.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.LockLabel2.AutoSize = true;
        this.LockLabel2.Location = new System.Drawing.Point(25, 20);
        this.LockLabel2.Name = "LockLabel2";
        this.LockLabel2.Size = new System.Drawing.Size(55, 13);
        this.LockLabel2.TabIndex = 2;
        this.LockLabel2.Text = "user_level";
        // 
        // LockLogo
        // 
        this.LockLogo.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.LockLogo.ErrorImage = global::Norlania.Properties.Resources.Key;
        this.LockLogo.Image = global::Norlania.Properties.Resources.Key;
        this.LockLogo.Location = new System.Drawing.Point(3, 8);
        this.LockLogo.Name = "LockLogo";
        this.tableLayoutPanel1.SetRowSpan(this.LockLogo, 2);
        this.LockLogo.Size = new System.Drawing.Size(16, 16);
        this.LockLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.LockLogo.TabIndex = 0;
        this.LockLogo.TabStop = false;
        // 
        // DataViewer
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanel1);
        this.Margin = new System.Windows.Forms.Padding(4);
        this.Name = "DataViewer";
        this.Size = new System.Drawing.Size(593, 400);
        this.MainContainer.Panel1.ResumeLayout(false);
        this.MainContainer.Panel1.PerformLayout();
        this.MainContainer.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.MainContainer)).EndInit();
        this.MainContainer.ResumeLayout(false);
        this.Panel1Table.ResumeLayout(false);
        this.Panel1Table.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.DataTable)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.SearchImage)).EndInit();
        this.ViewerTS.ResumeLayout(false);
        this.ViewerTS.PerformLayout();
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.LockLogo)).EndInit();
        this.ResumeLayout(false);

}

private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
private System.Windows.Forms.PictureBox LockLogo;
private System.Windows.Forms.Label LockLabel1;
private System.Windows.Forms.Label LockLabel2;
#endregion
}
