partial class ListViewer2
{
  /// <summary>
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.IContainer components = null;

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  #region Component Designer generated code

  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
    this.ViewerTS = new System.Windows.Forms.ToolStrip();
    this.EraseStripSep = new System.Windows.Forms.ToolStripSeparator();
    this.ClearButton = new System.Windows.Forms.ToolStripButton();
    this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
    this.SaveButton = new System.Windows.Forms.ToolStripButton();
    this.LoadButton = new System.Windows.Forms.ToolStripButton();
    this.SortModeCombo = new System.Windows.Forms.ToolStripComboBox();
    this.MainSplit = new System.Windows.Forms.SplitContainer();
    this.ListTable = new System.Windows.Forms.TableLayoutPanel();
    this.ListTitleLabel = new System.Windows.Forms.Label();
    this.RecordView = new System.Windows.Forms.DataGridView();
    this.ListInfoLabel = new System.Windows.Forms.Label();
    this.LeftSplit = new System.Windows.Forms.SplitContainer();
    this.RecordDesc = new System.Windows.Forms.TextBox();
    this.FieldsView = new System.Windows.Forms.DataGridView();
    this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
    this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
    this.ViewerTS.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.MainSplit)).BeginInit();
    this.MainSplit.Panel1.SuspendLayout();
    this.MainSplit.Panel2.SuspendLayout();
    this.MainSplit.SuspendLayout();
    this.ListTable.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.RecordView)).BeginInit();
    ((System.ComponentModel.ISupportInitialize)(this.LeftSplit)).BeginInit();
    this.LeftSplit.Panel1.SuspendLayout();
    this.LeftSplit.Panel2.SuspendLayout();
    this.LeftSplit.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.FieldsView)).BeginInit();
    this.SuspendLayout();
    // 
    // ViewerTS
    // 
    this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
    this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.EraseStripSep,
            this.ClearButton,
            this.toolStripSeparator2,
            this.SaveButton,
            this.LoadButton,
            this.SortModeCombo});
    this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
    this.ViewerTS.Location = new System.Drawing.Point(0, 0);
    this.ViewerTS.Name = "ViewerTS";
    this.ViewerTS.Size = new System.Drawing.Size(853, 33);
    this.ViewerTS.TabIndex = 1;
    this.ViewerTS.Text = "toolStrip1";
    // 
    // EraseStripSep
    // 
    this.EraseStripSep.Name = "EraseStripSep";
    this.EraseStripSep.Size = new System.Drawing.Size(6, 23);
    // 
    // ClearButton
    // 
    this.ClearButton.Image = global::Norlania.Properties.Resources.Clear;
    this.ClearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
    this.ClearButton.Name = "ClearButton";
    this.ClearButton.Size = new System.Drawing.Size(110, 29);
    this.ClearButton.Text = "&Erase list";
    this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
    // 
    // toolStripSeparator2
    // 
    this.toolStripSeparator2.Name = "toolStripSeparator2";
    this.toolStripSeparator2.Size = new System.Drawing.Size(6, 23);
    // 
    // SaveButton
    // 
    this.SaveButton.Image = global::Norlania.Properties.Resources.Save;
    this.SaveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
    this.SaveButton.Name = "SaveButton";
    this.SaveButton.Size = new System.Drawing.Size(87, 29);
    this.SaveButton.Text = "&Save...";
    this.SaveButton.Click += new System.EventHandler(this.SaveToFile_Click);
    // 
    // LoadButton
    // 
    this.LoadButton.Image = global::Norlania.Properties.Resources.Open;
    this.LoadButton.ImageTransparentColor = System.Drawing.Color.Magenta;
    this.LoadButton.Name = "LoadButton";
    this.LoadButton.Size = new System.Drawing.Size(89, 29);
    this.LoadButton.Text = "Load...";
    this.LoadButton.Click += new System.EventHandler(this.LoadButton_Click);
    // 
    // SortModeCombo
    // 
    this.SortModeCombo.AutoSize = false;
    this.SortModeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
    this.SortModeCombo.DropDownWidth = 120;
    this.SortModeCombo.Items.AddRange(new object[] {
            "Most recent on TOP",
            "Older on the TOP"});
    this.SortModeCombo.Name = "SortModeCombo";
    this.SortModeCombo.Size = new System.Drawing.Size(139, 33);
    this.SortModeCombo.SelectedIndexChanged += new System.EventHandler(this.SortModeCombo_SelectedIndexChanged);
    // 
    // MainSplit
    // 
    this.MainSplit.Dock = System.Windows.Forms.DockStyle.Fill;
    this.MainSplit.Location = new System.Drawing.Point(0, 33);
    this.MainSplit.Margin = new System.Windows.Forms.Padding(5);
    this.MainSplit.Name = "MainSplit";
    // 
    // MainSplit.Panel1
    // 
    this.MainSplit.Panel1.Controls.Add(this.ListTable);
    // 
    // MainSplit.Panel2
    // 
    this.MainSplit.Panel2.Controls.Add(this.LeftSplit);
    this.MainSplit.Panel2.Padding = new System.Windows.Forms.Padding(0, 5, 5, 5);
    this.MainSplit.Size = new System.Drawing.Size(853, 558);
    this.MainSplit.SplitterDistance = 470;
    this.MainSplit.SplitterWidth = 11;
    this.MainSplit.TabIndex = 2;
    // 
    // ListTable
    // 
    this.ListTable.ColumnCount = 1;
    this.ListTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
    this.ListTable.Controls.Add(this.ListTitleLabel, 0, 0);
    this.ListTable.Controls.Add(this.RecordView, 0, 2);
    this.ListTable.Controls.Add(this.ListInfoLabel, 0, 1);
    this.ListTable.Dock = System.Windows.Forms.DockStyle.Fill;
    this.ListTable.Location = new System.Drawing.Point(0, 0);
    this.ListTable.Margin = new System.Windows.Forms.Padding(5);
    this.ListTable.Name = "ListTable";
    this.ListTable.RowCount = 3;
    this.ListTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
    this.ListTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
    this.ListTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
    this.ListTable.Size = new System.Drawing.Size(470, 558);
    this.ListTable.TabIndex = 3;
    // 
    // ListTitleLabel
    // 
    this.ListTitleLabel.AutoSize = true;
    this.ListTitleLabel.BackColor = System.Drawing.SystemColors.Control;
    this.ListTitleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
    this.ListTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.ListTitleLabel.Location = new System.Drawing.Point(0, 5);
    this.ListTitleLabel.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
    this.ListTitleLabel.Name = "ListTitleLabel";
    this.ListTitleLabel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
    this.ListTitleLabel.Size = new System.Drawing.Size(470, 25);
    this.ListTitleLabel.TabIndex = 8;
    this.ListTitleLabel.Text = " <title>";
    // 
    // RecordView
    // 
    this.RecordView.AllowUserToAddRows = false;
    this.RecordView.AllowUserToDeleteRows = false;
    this.RecordView.AllowUserToResizeColumns = false;
    this.RecordView.AllowUserToResizeRows = false;
    dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.ButtonFace;
    this.RecordView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
    this.RecordView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
    this.RecordView.BackgroundColor = System.Drawing.SystemColors.Window;
    this.RecordView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
    this.RecordView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
    this.RecordView.Dock = System.Windows.Forms.DockStyle.Fill;
    this.RecordView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
    this.RecordView.Location = new System.Drawing.Point(0, 67);
    this.RecordView.Margin = new System.Windows.Forms.Padding(0);
    this.RecordView.MultiSelect = false;
    this.RecordView.Name = "RecordView";
    this.RecordView.ReadOnly = true;
    this.RecordView.RowHeadersVisible = false;
    this.RecordView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
    this.RecordView.ShowCellErrors = false;
    this.RecordView.ShowCellToolTips = false;
    this.RecordView.ShowEditingIcon = false;
    this.RecordView.ShowRowErrors = false;
    this.RecordView.Size = new System.Drawing.Size(470, 491);
    this.RecordView.StandardTab = true;
    this.RecordView.TabIndex = 0;
    this.RecordView.TabStop = false;
    this.RecordView.SelectionChanged += new System.EventHandler(this.RecordView_SelectionChanged);
    // 
    // ListInfoLabel
    // 
    this.ListInfoLabel.AutoSize = true;
    this.ListInfoLabel.BackColor = System.Drawing.SystemColors.Control;
    this.ListInfoLabel.Dock = System.Windows.Forms.DockStyle.Fill;
    this.ListInfoLabel.Location = new System.Drawing.Point(0, 40);
    this.ListInfoLabel.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
    this.ListInfoLabel.Name = "ListInfoLabel";
    this.ListInfoLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
    this.ListInfoLabel.Size = new System.Drawing.Size(470, 22);
    this.ListInfoLabel.TabIndex = 7;
    this.ListInfoLabel.Text = " <info>";
    // 
    // LeftSplit
    // 
    this.LeftSplit.Dock = System.Windows.Forms.DockStyle.Fill;
    this.LeftSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
    this.LeftSplit.Location = new System.Drawing.Point(0, 5);
    this.LeftSplit.Margin = new System.Windows.Forms.Padding(5);
    this.LeftSplit.Name = "LeftSplit";
    this.LeftSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
    // 
    // LeftSplit.Panel1
    // 
    this.LeftSplit.Panel1.Controls.Add(this.RecordDesc);
    this.LeftSplit.Panel1MinSize = 50;
    // 
    // LeftSplit.Panel2
    // 
    this.LeftSplit.Panel2.Controls.Add(this.FieldsView);
    this.LeftSplit.Panel2MinSize = 0;
    this.LeftSplit.Size = new System.Drawing.Size(367, 548);
    this.LeftSplit.SplitterDistance = 200;
    this.LeftSplit.SplitterWidth = 10;
    this.LeftSplit.TabIndex = 3;
    // 
    // RecordDesc
    // 
    this.RecordDesc.Dock = System.Windows.Forms.DockStyle.Fill;
    this.RecordDesc.Location = new System.Drawing.Point(0, 0);
    this.RecordDesc.Margin = new System.Windows.Forms.Padding(5);
    this.RecordDesc.Multiline = true;
    this.RecordDesc.Name = "RecordDesc";
    this.RecordDesc.ReadOnly = true;
    this.RecordDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
    this.RecordDesc.Size = new System.Drawing.Size(367, 200);
    this.RecordDesc.TabIndex = 9;
    // 
    // FieldsView
    // 
    this.FieldsView.AllowUserToAddRows = false;
    this.FieldsView.AllowUserToDeleteRows = false;
    this.FieldsView.AllowUserToResizeColumns = false;
    this.FieldsView.AllowUserToResizeRows = false;
    this.FieldsView.BackgroundColor = System.Drawing.SystemColors.Window;
    this.FieldsView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
    this.FieldsView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
    this.FieldsView.ColumnHeadersVisible = false;
    this.FieldsView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn2,
            this.Column5});
    this.FieldsView.Dock = System.Windows.Forms.DockStyle.Fill;
    this.FieldsView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
    this.FieldsView.Location = new System.Drawing.Point(0, 0);
    this.FieldsView.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
    this.FieldsView.MultiSelect = false;
    this.FieldsView.Name = "FieldsView";
    this.FieldsView.ReadOnly = true;
    this.FieldsView.RowHeadersVisible = false;
    this.FieldsView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
    this.FieldsView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
    this.FieldsView.ShowCellErrors = false;
    this.FieldsView.ShowCellToolTips = false;
    this.FieldsView.ShowEditingIcon = false;
    this.FieldsView.ShowRowErrors = false;
    this.FieldsView.Size = new System.Drawing.Size(367, 338);
    this.FieldsView.StandardTab = true;
    this.FieldsView.TabIndex = 2;
    this.FieldsView.TabStop = false;
    // 
    // dataGridViewTextBoxColumn2
    // 
    this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
    this.dataGridViewTextBoxColumn2.HeaderText = "Field";
    this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
    this.dataGridViewTextBoxColumn2.ReadOnly = true;
    this.dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
    this.dataGridViewTextBoxColumn2.Width = 5;
    // 
    // Column5
    // 
    this.Column5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
    this.Column5.HeaderText = "Value";
    this.Column5.Name = "Column5";
    this.Column5.ReadOnly = true;
    this.Column5.Resizable = System.Windows.Forms.DataGridViewTriState.False;
    // 
    // ListViewer
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.Controls.Add(this.MainSplit);
    this.Controls.Add(this.ViewerTS);
    this.Margin = new System.Windows.Forms.Padding(5);
    this.Name = "ListViewer2";
    this.Size = new System.Drawing.Size(853, 591);
    this.ViewerTS.ResumeLayout(false);
    this.ViewerTS.PerformLayout();
    this.MainSplit.Panel1.ResumeLayout(false);
    this.MainSplit.Panel2.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(this.MainSplit)).EndInit();
    this.MainSplit.ResumeLayout(false);
    this.ListTable.ResumeLayout(false);
    this.ListTable.PerformLayout();
    ((System.ComponentModel.ISupportInitialize)(this.RecordView)).EndInit();
    this.LeftSplit.Panel1.ResumeLayout(false);
    this.LeftSplit.Panel1.PerformLayout();
    this.LeftSplit.Panel2.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(this.LeftSplit)).EndInit();
    this.LeftSplit.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(this.FieldsView)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();

  }

  #endregion
  private System.Windows.Forms.ToolStrip ViewerTS;
  private System.Windows.Forms.ToolStripButton ClearButton;
  private System.Windows.Forms.ToolStripButton SaveButton;
  private System.Windows.Forms.SplitContainer MainSplit;
  private System.Windows.Forms.ToolStripButton LoadButton;
  private System.Windows.Forms.ToolStripSeparator EraseStripSep;
  private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
  private System.Windows.Forms.ToolStripComboBox SortModeCombo;
  private System.Windows.Forms.TableLayoutPanel ListTable;
  private System.Windows.Forms.DataGridView RecordView;
  private System.Windows.Forms.Label ListInfoLabel;
  private System.Windows.Forms.SplitContainer LeftSplit;
  private System.Windows.Forms.TextBox RecordDesc;
  private System.Windows.Forms.DataGridView FieldsView;
  private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
  private System.Windows.Forms.DataGridViewTextBoxColumn Column5;
  private System.Windows.Forms.Label ListTitleLabel;
}
