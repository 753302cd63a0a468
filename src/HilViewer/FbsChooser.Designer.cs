namespace HilViewer {
  partial class FbsChooser {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TableLayoutPanel MainTable;
    private System.Windows.Forms.Button OkButt;
    private System.Windows.Forms.Button CancelButt;
    private System.Windows.Forms.DataGridView FbsGrid;
    private System.Windows.Forms.DataGridViewImageColumn FbsIcon;
    private System.Windows.Forms.DataGridViewTextBoxColumn VersionCol;
    private System.Windows.Forms.Label StatusLabel;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      this.MainTable = new System.Windows.Forms.TableLayoutPanel();
      this.OkButt = new System.Windows.Forms.Button();
      this.CancelButt = new System.Windows.Forms.Button();
      this.FbsGrid = new System.Windows.Forms.DataGridView();
      this.FbsIcon = new System.Windows.Forms.DataGridViewImageColumn();
      this.VersionCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.StatusLabel = new System.Windows.Forms.Label();
      this.MainTable.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.FbsGrid)).BeginInit();
      this.SuspendLayout();
      // 
      // MainTable
      // 
      this.MainTable.ColumnCount = 2;
      this.MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.MainTable.Controls.Add(this.OkButt, 0, 2);
      this.MainTable.Controls.Add(this.CancelButt, 1, 2);
      this.MainTable.Controls.Add(this.FbsGrid, 0, 1);
      this.MainTable.Controls.Add(this.StatusLabel, 0, 0);
      this.MainTable.Dock = System.Windows.Forms.DockStyle.Fill;
      this.MainTable.Location = new System.Drawing.Point(0, 0);
      this.MainTable.Name = "MainTable";
      this.MainTable.RowCount = 3;
      this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.MainTable.Size = new System.Drawing.Size(694, 543);
      this.MainTable.TabIndex = 0;
      // 
      // OkButt
      // 
      this.OkButt.AutoSize = true;
      this.OkButt.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.OkButt.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.OkButt.Image = global::Norlania.Properties.Resources.Write;
      this.OkButt.Location = new System.Drawing.Point(10, 467);
      this.OkButt.Margin = new System.Windows.Forms.Padding(10);
      this.OkButt.Name = "OkButt";
      this.OkButt.Padding = new System.Windows.Forms.Padding(10);
      this.OkButt.Size = new System.Drawing.Size(168, 66);
      this.OkButt.TabIndex = 1;
      this.OkButt.Text = "Program protocol";
      this.OkButt.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.OkButt.UseVisualStyleBackColor = true;
      // 
      // CancelButt
      // 
      this.CancelButt.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.CancelButt.AutoSize = true;
      this.CancelButt.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.CancelButt.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.CancelButt.Location = new System.Drawing.Point(593, 475);
      this.CancelButt.Margin = new System.Windows.Forms.Padding(10);
      this.CancelButt.Name = "CancelButt";
      this.CancelButt.Padding = new System.Windows.Forms.Padding(10);
      this.CancelButt.Size = new System.Drawing.Size(91, 50);
      this.CancelButt.TabIndex = 2;
      this.CancelButt.Text = "Cancel";
      this.CancelButt.UseVisualStyleBackColor = true;
      // 
      // FbsGrid
      // 
      this.FbsGrid.AllowUserToAddRows = false;
      this.FbsGrid.AllowUserToDeleteRows = false;
      this.FbsGrid.AllowUserToResizeColumns = false;
      this.FbsGrid.AllowUserToResizeRows = false;
      this.FbsGrid.BackgroundColor = System.Drawing.SystemColors.Control;
      this.FbsGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.FbsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.FbsGrid.ColumnHeadersVisible = false;
      this.FbsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.FbsIcon,
            this.VersionCol});
      this.MainTable.SetColumnSpan(this.FbsGrid, 2);
      this.FbsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.FbsGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
      this.FbsGrid.Location = new System.Drawing.Point(3, 43);
      this.FbsGrid.Name = "FbsGrid";
      this.FbsGrid.ReadOnly = true;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.FbsGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.FbsGrid.RowHeadersVisible = false;
      this.FbsGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
      this.FbsGrid.RowTemplate.Height = 24;
      this.FbsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.FbsGrid.Size = new System.Drawing.Size(688, 411);
      this.FbsGrid.TabIndex = 0;
      this.FbsGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.FbsGrid_CellDoubleClick);
      this.FbsGrid.SelectionChanged += new System.EventHandler(this.FbsGrid_SelectionChanged);
      // 
      // FbsIcon
      // 
      this.FbsIcon.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.FbsIcon.HeaderText = "Fieldbus";
      this.FbsIcon.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
      this.FbsIcon.MinimumWidth = 200;
      this.FbsIcon.Name = "FbsIcon";
      this.FbsIcon.ReadOnly = true;
      this.FbsIcon.Width = 200;
      // 
      // VersionCol
      // 
      this.VersionCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.VersionCol.DefaultCellStyle = dataGridViewCellStyle2;
      this.VersionCol.HeaderText = "Version";
      this.VersionCol.Name = "VersionCol";
      this.VersionCol.ReadOnly = true;
      // 
      // StatusLabel
      // 
      this.StatusLabel.AutoSize = true;
      this.MainTable.SetColumnSpan(this.StatusLabel, 2);
      this.StatusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.StatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.StatusLabel.Location = new System.Drawing.Point(10, 10);
      this.StatusLabel.Margin = new System.Windows.Forms.Padding(10);
      this.StatusLabel.Name = "StatusLabel";
      this.StatusLabel.Size = new System.Drawing.Size(674, 20);
      this.StatusLabel.TabIndex = 3;
      this.StatusLabel.Text = "<>";
      // 
      // FbsChooser
      // 
      this.AcceptButton = this.OkButt;
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.CancelButt;
      this.ClientSize = new System.Drawing.Size(694, 543);
      this.Controls.Add(this.MainTable);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FbsChooser";
      this.ShowIcon = false;
      this.Text = "Fieldbus selection";
      this.MainTable.ResumeLayout(false);
      this.MainTable.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.FbsGrid)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
