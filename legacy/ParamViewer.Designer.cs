partial class ParamViewer {
	private System.ComponentModel.IContainer components = null;

	protected override void Dispose(bool disposing) {
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		System.Windows.Forms.DataGridViewCellStyle nColStyle = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle xColStyle = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle yColStyle = new System.Windows.Forms.DataGridViewCellStyle();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParamViewer));
		this.TableLayout = new System.Windows.Forms.TableLayoutPanel();
		this.ValueLabel = new System.Windows.Forms.Label();
		this.NameLabel = new System.Windows.Forms.Label();
		this.RangeLabel = new System.Windows.Forms.Label();
		this.ModifyButton = new System.Windows.Forms.Button();
		this.SplitBox = new System.Windows.Forms.SplitContainer();
		this.GraphSplitBox = new System.Windows.Forms.SplitContainer();
		this.GraphBox = new ScottPlot.FormsPlot();
		this.DataTable = new System.Windows.Forms.DataGridView();
		this.NCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.XColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.YColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.DetailsTB = new System.Windows.Forms.TextBox();
		this.ViewerTS = new System.Windows.Forms.ToolStrip();
		this.SaveButton = new System.Windows.Forms.ToolStripButton();
		this.LoadButton = new System.Windows.Forms.ToolStripButton();
		this.NotDefButton = new System.Windows.Forms.ToolStripButton();
		this.CompareButton = new System.Windows.Forms.ToolStripButton();
		this.LedImageList = new System.Windows.Forms.ImageList(this.components);
		this.TableLayout.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.SplitBox)).BeginInit();
		this.SplitBox.Panel1.SuspendLayout();
		this.SplitBox.Panel2.SuspendLayout();
		this.SplitBox.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.GraphSplitBox)).BeginInit();
		this.GraphSplitBox.Panel1.SuspendLayout();
		this.GraphSplitBox.Panel2.SuspendLayout();
		this.GraphSplitBox.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.DataTable)).BeginInit();
		this.ViewerTS.SuspendLayout();
		this.SuspendLayout();
		// 
		// TableLayout
		// 
		this.TableLayout.ColumnCount = 2;
		this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 128F));
		this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.TableLayout.Controls.Add(this.ValueLabel, 0, 2);
		this.TableLayout.Controls.Add(this.NameLabel, 0, 0);
		this.TableLayout.Controls.Add(this.RangeLabel, 0, 1);
		this.TableLayout.Controls.Add(this.ModifyButton, 1, 2);
		this.TableLayout.Controls.Add(this.SplitBox, 0, 3);
		this.TableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
		this.TableLayout.Location = new System.Drawing.Point(0, 27);
		this.TableLayout.Margin = new System.Windows.Forms.Padding(4);
		this.TableLayout.Name = "TableLayout";
		this.TableLayout.RowCount = 4;
		this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.TableLayout.Size = new System.Drawing.Size(559, 507);
		this.TableLayout.TabIndex = 0;
		// 
		// ValueLabel
		// 
		this.ValueLabel.AutoSize = true;
		this.ValueLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.ValueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.ValueLabel.Location = new System.Drawing.Point(4, 51);
		this.ValueLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
		this.ValueLabel.MinimumSize = new System.Drawing.Size(32, 48);
		this.ValueLabel.Name = "ValueLabel";
		this.ValueLabel.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
		this.ValueLabel.Size = new System.Drawing.Size(423, 48);
		this.ValueLabel.TabIndex = 7;
		this.ValueLabel.Text = "<value/default>";
		this.ValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// NameLabel
		// 
		this.NameLabel.AutoSize = true;
		this.NameLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.TableLayout.SetColumnSpan(this.NameLabel, 2);
		this.NameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.NameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.NameLabel.Location = new System.Drawing.Point(4, 0);
		this.NameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
		this.NameLabel.Name = "NameLabel";
		this.NameLabel.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
		this.NameLabel.Size = new System.Drawing.Size(551, 34);
		this.NameLabel.TabIndex = 0;
		this.NameLabel.Text = "<param_name>";
		// 
		// RangeLabel
		// 
		this.RangeLabel.AutoSize = true;
		this.TableLayout.SetColumnSpan(this.RangeLabel, 2);
		this.RangeLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.RangeLabel.Location = new System.Drawing.Point(4, 34);
		this.RangeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
		this.RangeLabel.Name = "RangeLabel";
		this.RangeLabel.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
		this.RangeLabel.Size = new System.Drawing.Size(551, 17);
		this.RangeLabel.TabIndex = 1;
		this.RangeLabel.Text = "<range>";
		// 
		// ModifyButton
		// 
		this.ModifyButton.Dock = System.Windows.Forms.DockStyle.Fill;
		this.ModifyButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.ModifyButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
		this.ModifyButton.Location = new System.Drawing.Point(435, 55);
		this.ModifyButton.Margin = new System.Windows.Forms.Padding(4);
		this.ModifyButton.Name = "ModifyButton";
		this.ModifyButton.Size = new System.Drawing.Size(120, 40);
		this.ModifyButton.TabIndex = 0;
		this.ModifyButton.Text = "&Modify";
		this.ModifyButton.UseVisualStyleBackColor = true;
		this.ModifyButton.Click += new System.EventHandler(this.ModifyButton_Click);
		// 
		// SplitBox
		// 
		this.TableLayout.SetColumnSpan(this.SplitBox, 2);
		this.SplitBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.SplitBox.Location = new System.Drawing.Point(0, 99);
		this.SplitBox.Margin = new System.Windows.Forms.Padding(0);
		this.SplitBox.Name = "SplitBox";
		this.SplitBox.Orientation = System.Windows.Forms.Orientation.Horizontal;
		this.SplitBox.Panel1.Controls.Add(this.GraphSplitBox);
		this.SplitBox.Panel2.Controls.Add(this.DetailsTB);
		this.SplitBox.Size = new System.Drawing.Size(559, 408);
		this.SplitBox.SplitterDistance = 248;
		this.SplitBox.SplitterWidth = 5;
		this.SplitBox.TabIndex = 4;
		// 
		// GraphSplitBox
		// 
		this.GraphSplitBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.GraphSplitBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.GraphSplitBox.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
		this.GraphSplitBox.Location = new System.Drawing.Point(0, 0);
		this.GraphSplitBox.Margin = new System.Windows.Forms.Padding(4);
		this.GraphSplitBox.Name = "GraphSplitBox";
		this.GraphSplitBox.Panel1.Controls.Add(this.GraphBox);
		this.GraphSplitBox.Panel2.Controls.Add(this.DataTable);
		this.GraphSplitBox.Size = new System.Drawing.Size(559, 248);
		this.GraphSplitBox.SplitterDistance = 438;
		this.GraphSplitBox.SplitterWidth = 5;
		this.GraphSplitBox.TabIndex = 0;
		// 
		// GraphBox
		// 
		this.GraphBox.BackColor = System.Drawing.Color.Transparent;
		this.GraphBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.GraphBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.GraphBox.Location = new System.Drawing.Point(0, 0);
		this.GraphBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
		this.GraphBox.Name = "GraphBox";
		this.GraphBox.Size = new System.Drawing.Size(434, 244);
		this.GraphBox.TabIndex = 0;
		// 
		// DataTable
		// 
		this.DataTable.AllowUserToAddRows = false;
		this.DataTable.AllowUserToDeleteRows = false;
		this.DataTable.AllowUserToResizeRows = false;
		this.DataTable.BackgroundColor = System.Drawing.SystemColors.Window;
		this.DataTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.DataTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.DataTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.NCol,
			this.XColumn,
			this.YColumn});
		this.DataTable.Dock = System.Windows.Forms.DockStyle.Fill;
		this.DataTable.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
		this.DataTable.Location = new System.Drawing.Point(0, 0);
		this.DataTable.Margin = new System.Windows.Forms.Padding(4);
		this.DataTable.MultiSelect = false;
		this.DataTable.Name = "DataTable";
		this.DataTable.RowHeadersVisible = false;
		this.DataTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		this.DataTable.Size = new System.Drawing.Size(112, 244);
		this.DataTable.TabIndex = 0;
		this.DataTable.TabStop = false;
		this.DataTable.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataTable_CellDoubleClick);
		// 
		// NCol
		// 
		this.NCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
		nColStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
		this.NCol.DefaultCellStyle = nColStyle;
		this.NCol.HeaderText = "";
		this.NCol.MinimumWidth = 24;
		this.NCol.Name = "NCol";
		this.NCol.ReadOnly = true;
		this.NCol.Width = 24;
		// 
		// XColumn
		// 
		this.XColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
		xColStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
		this.XColumn.DefaultCellStyle = xColStyle;
		this.XColumn.HeaderText = "";
		this.XColumn.MinimumWidth = 48;
		this.XColumn.Name = "XColumn";
		this.XColumn.ReadOnly = true;
		this.XColumn.Width = 48;
		// 
		// YColumn
		// 
		this.YColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		yColStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
		this.YColumn.DefaultCellStyle = yColStyle;
		this.YColumn.HeaderText = "";
		this.YColumn.MinimumWidth = 24;
		this.YColumn.Name = "YColumn";
		this.YColumn.ReadOnly = true;
		// 
		// DetailsTB
		// 
		this.DetailsTB.BackColor = System.Drawing.SystemColors.Control;
		this.DetailsTB.Dock = System.Windows.Forms.DockStyle.Fill;
		this.DetailsTB.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.DetailsTB.Location = new System.Drawing.Point(0, 0);
		this.DetailsTB.MinimumSize = new System.Drawing.Size(20, 20);
		this.DetailsTB.Multiline = true;
		this.DetailsTB.Name = "DetailsTB";
		this.DetailsTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.DetailsTB.Size = new System.Drawing.Size(559, 155);
		this.DetailsTB.TabIndex = 2;
		this.DetailsTB.TabStop = false;
		// 
		// ViewerTS
		// 
		this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
		this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.SaveButton,
			this.LoadButton,
			this.NotDefButton,
			this.CompareButton});
		this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
		this.ViewerTS.Location = new System.Drawing.Point(0, 0);
		this.ViewerTS.Name = "ViewerTS";
		this.ViewerTS.Size = new System.Drawing.Size(559, 27);
		this.ViewerTS.TabIndex = 3;
		this.ViewerTS.Text = "toolStrip1";
		// 
		// SaveButton
		// 
		this.SaveButton.Image = global::Norlania.Properties.Resources.Save;
		this.SaveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.SaveButton.Name = "SaveButton";
		this.SaveButton.Size = new System.Drawing.Size(92, 24);
		this.SaveButton.Text = "&Save Param";
		this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
		// 
		// LoadButton
		// 
		this.LoadButton.AccessibleRole = System.Windows.Forms.AccessibleRole.HotkeyField;
		this.LoadButton.Image = global::Norlania.Properties.Resources.Open;
		this.LoadButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.LoadButton.Name = "LoadButton";
		this.LoadButton.Size = new System.Drawing.Size(94, 24);
		this.LoadButton.Text = "&Load Param";
		this.LoadButton.Click += new System.EventHandler(this.LoadButton_Click);
		// 
		// NotDefButton
		// 
		this.NotDefButton.Image = global::Norlania.Properties.Resources.NotDefault;
		this.NotDefButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.NotDefButton.Name = "NotDefButton";
		this.NotDefButton.Size = new System.Drawing.Size(101, 24);
		this.NotDefButton.Text = "Not Default...";
		this.NotDefButton.Click += new System.EventHandler(this.NotDefaultBtn_Click);
		// 
		// CompareButton
		// 
		this.CompareButton.Image = global::Norlania.Properties.Resources.Copy;
		this.CompareButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.CompareButton.Name = "CompareButton";
		this.CompareButton.Size = new System.Drawing.Size(89, 24);
		this.CompareButton.Text = "Compare...";
		this.CompareButton.Click += new System.EventHandler(this.CompareButton_Click);
		// 
		// LedImageList
		// 
		this.LedImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("LedImageList.ImageStream")));
		this.LedImageList.TransparentColor = System.Drawing.Color.Transparent;
		this.LedImageList.Images.SetKeyName(0, "Led_off.png");
		this.LedImageList.Images.SetKeyName(1, "Led_on.png");
		// 
		// ParamViewer
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.TableLayout);
		this.Controls.Add(this.ViewerTS);
		this.Margin = new System.Windows.Forms.Padding(0);
		this.Name = "ParamViewer";
		this.Size = new System.Drawing.Size(559, 534);
		this.TableLayout.ResumeLayout(false);
		this.TableLayout.PerformLayout();
		this.SplitBox.Panel1.ResumeLayout(false);
		this.SplitBox.Panel2.ResumeLayout(false);
		this.SplitBox.Panel2.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.SplitBox)).EndInit();
		this.SplitBox.ResumeLayout(false);
		this.GraphSplitBox.Panel1.ResumeLayout(false);
		this.GraphSplitBox.Panel2.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.GraphSplitBox)).EndInit();
		this.GraphSplitBox.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.DataTable)).EndInit();
		this.ViewerTS.ResumeLayout(false);
		this.ViewerTS.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	private System.Windows.Forms.TableLayoutPanel TableLayout;
	private System.Windows.Forms.Label NameLabel;
	private System.Windows.Forms.Label RangeLabel;
	private System.Windows.Forms.Button ModifyButton;
	private System.Windows.Forms.ToolStrip ViewerTS;
	private System.Windows.Forms.ToolStripButton SaveButton;
	private System.Windows.Forms.ToolStripButton LoadButton;
	private System.Windows.Forms.SplitContainer SplitBox;
	private System.Windows.Forms.SplitContainer GraphSplitBox;
	private ScottPlot.FormsPlot GraphBox;
	private System.Windows.Forms.DataGridView DataTable;
	private System.Windows.Forms.ToolStripButton NotDefButton;
	private System.Windows.Forms.ToolStripButton CompareButton;
	private System.Windows.Forms.ImageList LedImageList;
	private System.Windows.Forms.Label ValueLabel;
	private System.Windows.Forms.DataGridViewTextBoxColumn NCol;
	private System.Windows.Forms.DataGridViewTextBoxColumn XColumn;
	private System.Windows.Forms.DataGridViewTextBoxColumn YColumn;
	private System.Windows.Forms.TextBox DetailsTB;
}
