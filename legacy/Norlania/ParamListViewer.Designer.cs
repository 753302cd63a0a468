using System.ComponentModel;
using System.Windows.Forms;

namespace Norlania
{
    partial class ParamListViewer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.TableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.DescLabel = new System.Windows.Forms.Label();
            this.PathLabel = new System.Windows.Forms.Label();
            this.KeyLogo = new System.Windows.Forms.PictureBox();
            this.UnlockButton = new System.Windows.Forms.Button();
            this.SearchTable = new System.Windows.Forms.TableLayoutPanel();
            this.SearchTB = new System.Windows.Forms.TextBox();
            this.SearchIcon = new System.Windows.Forms.PictureBox();
            this.ParamHintSplitter = new System.Windows.Forms.SplitContainer();
            this.ParamDGV = new System.Windows.Forms.DataGridView();
            this.NamCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ValueCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.HintBrowser = new System.Windows.Forms.TextBox();
            this.ViewerTS = new System.Windows.Forms.ToolStrip();
            this.ToolSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.SaveConfButton = new System.Windows.Forms.ToolStripButton();
            this.LoadConfigButton = new System.Windows.Forms.ToolStripButton();
            this.ToolSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.SaveButton = new System.Windows.Forms.ToolStripButton();
            this.LoadButton = new System.Windows.Forms.ToolStripButton();
            this.NotDefButton = new System.Windows.Forms.ToolStripButton();
            this.CompareButton = new System.Windows.Forms.ToolStripButton();
            this.ModifyParButt = new System.Windows.Forms.ToolStripButton();
            this.ExportButtonGroup = new System.Windows.Forms.ToolStripDropDownButton();
            this.pdfButton = new System.Windows.Forms.ToolStripMenuItem();
            this.csvButton = new System.Windows.Forms.ToolStripMenuItem();
            this.TableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.KeyLogo)).BeginInit();
            this.SearchTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SearchIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ParamHintSplitter)).BeginInit();
            this.ParamHintSplitter.Panel1.SuspendLayout();
            this.ParamHintSplitter.Panel2.SuspendLayout();
            this.ParamHintSplitter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParamDGV)).BeginInit();
            this.ViewerTS.SuspendLayout();
            this.SuspendLayout();
            // 
            // TableLayout
            // 
            this.TableLayout.BackColor = System.Drawing.SystemColors.Window;
            this.TableLayout.ColumnCount = 3;
            this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayout.Controls.Add(this.DescLabel, 1, 1);
            this.TableLayout.Controls.Add(this.PathLabel, 0, 0);
            this.TableLayout.Controls.Add(this.KeyLogo, 0, 1);
            this.TableLayout.Controls.Add(this.UnlockButton, 2, 1);
            this.TableLayout.Controls.Add(this.SearchTable, 0, 3);
            this.TableLayout.Controls.Add(this.ParamHintSplitter, 0, 2);
            this.TableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayout.Location = new System.Drawing.Point(0, 54);
            this.TableLayout.Margin = new System.Windows.Forms.Padding(4);
            this.TableLayout.Name = "TableLayout";
            this.TableLayout.RowCount = 4;
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.TableLayout.Size = new System.Drawing.Size(559, 480);
            this.TableLayout.TabIndex = 0;
            // 
            // DescLabel
            // 
            this.DescLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.DescLabel.AutoSize = true;
            this.DescLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DescLabel.Location = new System.Drawing.Point(44, 47);
            this.DescLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.DescLabel.Name = "DescLabel";
            this.DescLabel.Size = new System.Drawing.Size(77, 20);
            this.DescLabel.TabIndex = 1;
            this.DescLabel.Text = "<prompt>";
            // 
            // PathLabel
            // 
            this.PathLabel.AutoSize = true;
            this.PathLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TableLayout.SetColumnSpan(this.PathLabel, 3);
            this.PathLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PathLabel.Location = new System.Drawing.Point(0, 0);
            this.PathLabel.Margin = new System.Windows.Forms.Padding(0);
            this.PathLabel.Name = "PathLabel";
            this.PathLabel.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.PathLabel.Size = new System.Drawing.Size(559, 34);
            this.PathLabel.TabIndex = 0;
            this.PathLabel.Text = "<param_list>";
            // 
            // KeyLogo
            // 
            this.KeyLogo.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.KeyLogo.ErrorImage = global::Norlania.Properties.Resources.Key;
            this.KeyLogo.Image = global::Norlania.Properties.Resources.Key;
            this.KeyLogo.Location = new System.Drawing.Point(4, 41);
            this.KeyLogo.Margin = new System.Windows.Forms.Padding(4);
            this.KeyLogo.Name = "KeyLogo";
            this.KeyLogo.Size = new System.Drawing.Size(32, 32);
            this.KeyLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.KeyLogo.TabIndex = 2;
            this.KeyLogo.TabStop = false;
            // 
            // UnlockButton
            // 
            this.UnlockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UnlockButton.Location = new System.Drawing.Point(455, 38);
            this.UnlockButton.Margin = new System.Windows.Forms.Padding(4);
            this.UnlockButton.Name = "UnlockButton";
            this.UnlockButton.Size = new System.Drawing.Size(100, 39);
            this.UnlockButton.TabIndex = 1;
            this.UnlockButton.Text = "&Unlock ...";
            this.UnlockButton.UseVisualStyleBackColor = true;
            this.UnlockButton.Click += new System.EventHandler(this.UnlockButton_Click);
            // 
            // SearchTable
            // 
            this.SearchTable.AutoSize = true;
            this.SearchTable.ColumnCount = 2;
            this.TableLayout.SetColumnSpan(this.SearchTable, 3);
            this.SearchTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.SearchTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.SearchTable.Controls.Add(this.SearchTB, 1, 0);
            this.SearchTable.Controls.Add(this.SearchIcon, 0, 0);
            this.SearchTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SearchTable.Location = new System.Drawing.Point(0, 456);
            this.SearchTable.Margin = new System.Windows.Forms.Padding(0);
            this.SearchTable.Name = "SearchTable";
            this.SearchTable.RowCount = 1;
            this.SearchTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.SearchTable.Size = new System.Drawing.Size(559, 24);
            this.SearchTable.TabIndex = 5;
            this.SearchTable.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SearchTable_MouseClick);
            // 
            // SearchTB
            // 
            this.SearchTB.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SearchTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SearchTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SearchTB.Location = new System.Drawing.Point(24, 0);
            this.SearchTB.Margin = new System.Windows.Forms.Padding(0);
            this.SearchTB.Name = "SearchTB";
            this.SearchTB.Size = new System.Drawing.Size(535, 21);
            this.SearchTB.TabIndex = 5;
            this.SearchTB.TextChanged += new System.EventHandler(this.SearchTB_TextChanged);
            this.SearchTB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SearchTB_KeyDown);
            // 
            // SearchIcon
            // 
            this.SearchIcon.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.SearchIcon.Image = global::Norlania.Properties.Resources.Search;
            this.SearchIcon.Location = new System.Drawing.Point(0, 0);
            this.SearchIcon.Margin = new System.Windows.Forms.Padding(0);
            this.SearchIcon.Name = "SearchIcon";
            this.SearchIcon.Size = new System.Drawing.Size(24, 24);
            this.SearchIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.SearchIcon.TabIndex = 4;
            this.SearchIcon.TabStop = false;
            this.SearchIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SearchIcon_MouseClick);
            // 
            // ParamHintSplitter
            // 
            this.TableLayout.SetColumnSpan(this.ParamHintSplitter, 3);
            this.ParamHintSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ParamHintSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.ParamHintSplitter.Location = new System.Drawing.Point(3, 84);
            this.ParamHintSplitter.Name = "ParamHintSplitter";
            // 
            // ParamHintSplitter.Panel1
            // 
            this.ParamHintSplitter.Panel1.Controls.Add(this.ParamDGV);
            this.ParamHintSplitter.Panel1MinSize = 200;
            // 
            // ParamHintSplitter.Panel2
            // 
            this.ParamHintSplitter.Panel2.Controls.Add(this.HintBrowser);
            this.ParamHintSplitter.Panel2MinSize = 0;
            this.ParamHintSplitter.Size = new System.Drawing.Size(553, 369);
            this.ParamHintSplitter.SplitterDistance = 320;
            this.ParamHintSplitter.TabIndex = 6;
            // 
            // ParamDGV
            // 
            this.ParamDGV.AllowUserToAddRows = false;
            this.ParamDGV.AllowUserToDeleteRows = false;
            this.ParamDGV.AllowUserToResizeColumns = false;
            this.ParamDGV.AllowUserToResizeRows = false;
            dataGridViewCellStyle6.BackColor = System.Drawing.Color.LightGray;
            this.ParamDGV.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle6;
            this.ParamDGV.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            this.ParamDGV.BackgroundColor = System.Drawing.SystemColors.Control;
            this.ParamDGV.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ParamDGV.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ParamDGV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NamCol,
            this.ValueCol});
            this.ParamDGV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ParamDGV.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.ParamDGV.Location = new System.Drawing.Point(0, 0);
            this.ParamDGV.Margin = new System.Windows.Forms.Padding(0);
            this.ParamDGV.MultiSelect = false;
            this.ParamDGV.Name = "ParamDGV";
            this.ParamDGV.RowHeadersVisible = false;
            this.ParamDGV.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.ParamDGV.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ParamDGV.Size = new System.Drawing.Size(320, 369);
            this.ParamDGV.TabIndex = 4;
            this.ParamDGV.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ParamDGV_CellDoubleClick);
            this.ParamDGV.SelectionChanged += new System.EventHandler(this.ParamDGV_SelectionChanged);
            // 
            // NamCol
            // 
            this.NamCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.NamCol.HeaderText = "Name";
            this.NamCol.Name = "NamCol";
            this.NamCol.ReadOnly = true;
            this.NamCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.NamCol.Width = 41;
            // 
            // ValueCol
            // 
            this.ValueCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ValueCol.HeaderText = "Value";
            this.ValueCol.Name = "ValueCol";
            this.ValueCol.ReadOnly = true;
            // 
            // HintBrowser
            // 
            this.HintBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HintBrowser.Location = new System.Drawing.Point(0, 0);
            this.HintBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.HintBrowser.Multiline = true;
            this.HintBrowser.Name = "HintBrowser";
            this.HintBrowser.Size = new System.Drawing.Size(229, 369);
            this.HintBrowser.TabIndex = 1;
            // 
            // ViewerTS
            // 
            this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolSep1,
            this.SaveConfButton,
            this.LoadConfigButton,
            this.ToolSep2,
            this.SaveButton,
            this.LoadButton,
            this.NotDefButton,
            this.CompareButton,
            this.ModifyParButt,
            this.ExportButtonGroup});
            this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.ViewerTS.Location = new System.Drawing.Point(0, 0);
            this.ViewerTS.Name = "ViewerTS";
            this.ViewerTS.Size = new System.Drawing.Size(559, 54);
            this.ViewerTS.TabIndex = 4;
            this.ViewerTS.Text = "toolStrip1";
            // 
            // ToolSep1
            // 
            this.ToolSep1.Name = "ToolSep1";
            this.ToolSep1.Size = new System.Drawing.Size(6, 23);
            // 
            // SaveConfButton
            // 
            this.SaveConfButton.Image = global::Norlania.Properties.Resources.Save;
            this.SaveConfButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SaveConfButton.Name = "SaveConfButton";
            this.SaveConfButton.Size = new System.Drawing.Size(94, 24);
            this.SaveConfButton.Text = "Save Config";
            this.SaveConfButton.Click += new System.EventHandler(this.SaveConfButton_Click);
            // 
            // LoadConfigButton
            // 
            this.LoadConfigButton.Image = global::Norlania.Properties.Resources.Download;
            this.LoadConfigButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.LoadConfigButton.Name = "LoadConfigButton";
            this.LoadConfigButton.Size = new System.Drawing.Size(96, 24);
            this.LoadConfigButton.Text = "Load Config";
            this.LoadConfigButton.Click += new System.EventHandler(this.LoadConfigButton_Click);
            // 
            // ToolSep2
            // 
            this.ToolSep2.Name = "ToolSep2";
            this.ToolSep2.Size = new System.Drawing.Size(6, 23);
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
            this.NotDefButton.Text = "Not &Default...";
            this.NotDefButton.Click += new System.EventHandler(this.NotDefaultBtn_Click);
            // 
            // CompareButton
            // 
            this.CompareButton.Image = global::Norlania.Properties.Resources.Copy;
            this.CompareButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.CompareButton.Name = "CompareButton";
            this.CompareButton.Size = new System.Drawing.Size(89, 24);
            this.CompareButton.Text = "&Compare...";
            this.CompareButton.Click += new System.EventHandler(this.CompareButton_Click);
            // 
            // ModifyParButt
            // 
            this.ModifyParButt.Image = global::Norlania.Properties.Resources.Write;
            this.ModifyParButt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ModifyParButt.Name = "ModifyParButt";
            this.ModifyParButt.Size = new System.Drawing.Size(89, 24);
            this.ModifyParButt.Text = "&Modify par";
            this.ModifyParButt.Click += new System.EventHandler(this.ModifyParButt_Click);
            // 
            // ExportButtonGroup
            // 
            this.ExportButtonGroup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pdfButton,
            this.csvButton});
            this.ExportButtonGroup.Image = global::Norlania.Properties.Resources.Preferences;
            this.ExportButtonGroup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ExportButtonGroup.Name = "ExportButtonGroup";
            this.ExportButtonGroup.Size = new System.Drawing.Size(85, 24);
            this.ExportButtonGroup.Text = "Export ...";
            // 
            // pdfButton
            // 
            this.pdfButton.Image = global::Norlania.Properties.Resources.Pdf;
            this.pdfButton.Name = "pdfButton";
            this.pdfButton.Size = new System.Drawing.Size(95, 22);
            this.pdfButton.Text = "PDF";
            this.pdfButton.Click += new System.EventHandler(this.pdfButton_Click);
            // 
            // csvButton
            // 
            this.csvButton.Image = global::Norlania.Properties.Resources.CsvFile;
            this.csvButton.Name = "csvButton";
            this.csvButton.Size = new System.Drawing.Size(95, 22);
            this.csvButton.Text = "CSV";
            this.csvButton.Click += new System.EventHandler(this.csvButton_Click);
            // 
            // ParamListViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TableLayout);
            this.Controls.Add(this.ViewerTS);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ParamListViewer";
            this.Size = new System.Drawing.Size(559, 534);
            this.TableLayout.ResumeLayout(false);
            this.TableLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.KeyLogo)).EndInit();
            this.SearchTable.ResumeLayout(false);
            this.SearchTable.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SearchIcon)).EndInit();
            this.ParamHintSplitter.Panel1.ResumeLayout(false);
            this.ParamHintSplitter.Panel2.ResumeLayout(false);
            this.ParamHintSplitter.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParamHintSplitter)).EndInit();
            this.ParamHintSplitter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ParamDGV)).EndInit();
            this.ViewerTS.ResumeLayout(false);
            this.ViewerTS.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TableLayoutPanel TableLayout;
        private Label PathLabel;
        private Label DescLabel;
        private PictureBox KeyLogo;
        private Button UnlockButton;
        private PictureBox SearchIcon;
        private ToolStrip ViewerTS;
        private ToolStripButton SaveButton;
        private ToolStripButton LoadButton;
        private ToolStripButton NotDefButton;
        private ToolStripButton CompareButton;
        private TableLayoutPanel SearchTable;
        private TextBox SearchTB;
        private SplitContainer ParamHintSplitter;
        private DataGridView ParamDGV;
        private DataGridViewTextBoxColumn NamCol;
        private DataGridViewTextBoxColumn ValueCol;
        private TextBox HintBrowser;

        private ToolStripDropDownButton ExportButtonGroup;
        private ToolStripMenuItem pdfButton;
        private ToolStripMenuItem csvButton;
        private ToolStripButton ModifyParButt;
        private ToolStripSeparator ToolSep1;
        private ToolStripButton LoadConfigButton;
        private ToolStripButton SaveConfButton;
        private ToolStripSeparator ToolSep2;
    }
}
