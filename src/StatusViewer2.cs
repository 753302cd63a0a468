/*
 * Shows the live status of each target on the network in three views: a tree of status lines, a
 * field and value grid, and a table of per-task timing. It also offers data flash, reboot, clock,
 * preset and status-file actions from a toolbar and two context menus. A timer runs only while the
 * viewer is visible and calls UpdateViewer, which runs RefreshGui. RefreshGui clones each target's
 * status data, rebuilds the tree lines, gates every menu item by target 0's user level, starts a
 * background task-timing poll, refits the splitters and rewrites the grid. Dump, restore, erase,
 * reboot and RT-info clearing collect any user input on the UI thread first, then talk to the
 * devices on Task.Run. Erase and reboot also hold Com3Obj's exclusive lock until their task ends.
 * All three views rely on fixed orderings: tree roots by target index, grid rows by visible field,
 * and task rows by target and then task.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Norlania;
using Norlania.Com;
using Norlania.Properties;

public class StatusViewer2 : Viewer2 {
		/// <summary>
		/// Indexed [target, language]. Every lookup uses Language as the second index, and the
		/// first dimension must cover every index in Net.Targets.
		/// </summary>
		public StatusDescription[,] Desc;
		/// <summary>
		/// Column of Desc chosen once at construction. Every description lookup in the refresh and
		/// preset paths uses it.
		/// </summary>
		private int Language;
		private BufferedTreeView StatusTV;
		private DateTime FormatStartTime;
		private SplitContainer VertSplit;
		private DataGridViewTextBoxColumn TaskColumn;
		private DataGridViewTextBoxColumn DeadlineColumn;
		private DataGridViewTextBoxColumn TRunColumn;
		private DataGridViewTextBoxColumn TRunMaxColumn;
		private DataGridViewTextBoxColumn StackColumn;
		private DataGridView TaskView;
		private SplitContainer HorizSplit;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private ContextMenuStrip StatusMenuStrip;
		private System.ComponentModel.IContainer components;
		private ToolStripMenuItem StatusPresetButton;
		private ContextMenuStrip RtInfoMenuStrip;
		private ToolStripMenuItem ClearRtInfoBtn;
		private DataGridView StatusDataGrid;
		private ToolStripMenuItem StatusDataMenuHead;
		private ToolStripSeparator StatusDataMenuSep;
		private ToolStripMenuItem RtinfoHead;
		private ToolStripSeparator RtinfoSep;
		/// <summary>
		/// Raised around each RefreshGui call made by ComChanged and by the timer path, so a timer
		/// tick that arrives during a refresh returns at once.
		/// </summary>
		private bool UpdateInProgress;
		/// <summary>
		/// Number of splitter-fitting passes still owed. It is set to 3 by a connection change, by
		/// showing or hiding the task panel, and by a change in the first target's node count. It
		/// drops by one only on a pass that actually ran.
		/// </summary>
		private int SetupSplitters;
		private ToolStripMenuItem saveToFileToolStripMenuItem;
		private ToolStripMenuItem loadFromFileToolStripMenuItem;
		private System.Windows.Forms.Timer UpdateTimer;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSplitButton DataFlashButton;
		private ToolStripMenuItem StatusPresetToolBtn;
		private ToolStripMenuItem OemPresetToolBtn;
		private ToolStripMenuItem DumpButton;
		private ToolStripMenuItem RestoreButton;
		private ToolStripSeparator DataFlashSeparator;
		private ToolStripMenuItem FormatButton;
		private ToolStripSplitButton UtilButton;
		private ToolStripMenuItem SetRtcMenuItem;
		private ToolStripMenuItem ClearRtInfoButton;
		private ToolStripSeparator UtilSeparator;
		private ToolStripMenuItem RebootButton;
		private ToolStripMenuItem GoBtlButton;
		private ToolStrip ViewerTS;
		/// <summary>
		/// Shows the brief "COPIED to clipboard" note after a tree line is copied.
		/// </summary>
		private ToolTip StatusTV_Tooltip = new ToolTip();
        /// <summary>
        /// Builds the image list in a fixed order, and the tree code elsewhere uses these positions
        /// as numbers: 0 OK, 1 KO, 2 System, 3 Parameters, 5 FaultList, 7 User, 8 Rtc. Adding or
        /// reordering images shifts every such index. The timer is left disabled here and starts
        /// only through VisibilityChanged.
        /// </summary>
        public StatusViewer2(Norlania.MainForm2 root, StatusDescription[,] desc, int lang): base(root)
		{
			this.InitializeComponent();
			this.Dock = DockStyle.Fill;
			this.Desc = desc;
			this.Language = lang;
			Size size = new Size(16, 16);
			this.StatusTV.ImageList = new ImageList();
			this.StatusTV.ImageList.ColorDepth = ColorDepth.Depth16Bit;
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.SmallOk, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.SmallKo, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.System, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.Parameters, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.DataView, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.FaultList, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.EventList, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.User, size));
			this.StatusTV.ImageList.Images.Add(GraphUtils.ResizeImage(Resources.Rtc, size));
			this.StatusTV.ImageList.TransparentColor = SystemColors.Control;
			// Collapsing is blocked, so every node stays expanded.
			this.StatusTV.BeforeCollapse += delegate(object sender, TreeViewCancelEventArgs e)
			{
				e.Cancel = true;
			};
            this.StatusTV.ShowPlusMinus = false;
			this.StatusTV.Font = SystemFonts.MessageBoxFont;
			// The taller rows also set the tree's height, because StatusTreeHeight multiplies
			// ItemHeight by the node count.
			this.StatusTV.ItemHeight = (int)(this.StatusTV.ItemHeight * 1.5);
			// Hidden at start. RefreshGui shows it only when an RTC format is configured and
			// target 0's user level reaches WorkingRtcSetMinUl.
			this.SetRtcMenuItem.Visible = false;
			// One root node per target, in Net.Targets order. RefreshGui passes StatusTV.Nodes[j]
			// together with target j, so this order must not change.
			for (int i = 0; i < Net.Targets.Length; i++)
			{
				TreeNode treeNode = new TreeNode(Net.Targets[i].Name);
				treeNode.Tag = Net.Targets[i];
				// Image index 2 comes from the list built above: OK, KO, System, Parameters, and
				// so on.
				treeNode.ImageIndex = (treeNode.SelectedImageIndex = 2);
				this.StatusTV.Nodes.Add(treeNode);
			}
			this.TaskView.Rows.Clear();
			this.TaskView.Font = SystemFonts.MessageBoxFont;
			// Rows are built from AppSet.Targets, while RefreshTaskInfo counts tasks by
			// Net.Targets.Length. Both arrays are expected to line up by index. Two targets with 3
			// and 2 tasks give five rows, keyed 0_0, 0_1, 0_2, 1_0 and 1_1.
			for (int j = 0; j < AppSet.Targets.Length; j++)
			{
				Target.Settings settings = AppSet.Targets[j];
				for (int k = 0; k < settings.TaskNames.Length; k++)
				{
					object[] values = new object[]
					{
						"",
						"",
						"",
						"",
						""
					};
					// Task rows are keyed "target_task:name". RefreshTaskInfo writes the cells by
					// this same row order.
					values[0] = (j.ToString() + "_" + k.ToString()) + ":" + settings.TaskNames[k];
					// Only the deadline cell is filled here. A zero or negative configured
					// deadline shows "N/A", and the timing and stack cells stay empty until the
					// first successful poll.
					values[1] = this.FormatTaskPeriod(settings.TaskDeadlines[k]);
					this.TaskView.Rows.Add(values);
				}
			}
			// Sorting is disabled so the visible row order keeps matching the positional writes
			// made by RefreshTaskInfo.
			for (int l = 0; l < this.TaskView.Columns.Count; l++)
			{
				this.TaskView.Columns[l].SortMode = DataGridViewColumnSortMode.NotSortable;
			}
			this.StatusDataGrid.Font = SystemFonts.MessageBoxFont;
			// The configured poll interval replaces the 250 ms set in InitializeComponent.
			this.UpdateTimer.Interval = AppSet.WorkingStatusPollTime;
			this.UpdateTimer.Enabled = false;
			// A Windows Forms timer raises Tick on the UI thread, so the refresh can touch the
			// controls directly.
			this.UpdateTimer.Tick += delegate(object o, EventArgs e)
			{
				this.UpdateViewer();
			};
		}
		/// <summary>
		/// Runs a full refresh whatever the current flag value. It is routed through
		/// ControlUtils.InvokeIfReq and sets UpdateInProgress for its duration, so timer ticks that
		/// arrive meanwhile are skipped.
		/// </summary>
		public override void ComChanged(bool connected)
		{
            // A connection change forces the splitters to be refitted.
            SetupSplitters = 3;
			ControlUtils.InvokeIfReq(this, delegate
			{
				this.UpdateInProgress = true;
				this.RefreshGui();
				this.UpdateInProgress = false;
			});
		}
		public override void VisibilityChanged(bool visibility)
		{
			// Polling runs only while the viewer is shown. Hiding it stops both the refresh and
			// the RT info exchanges.
			this.UpdateTimer.Enabled = visibility;
		}
		/// <summary>
		/// Timer tick handler. The flag skips a tick while a refresh is still running.
		/// </summary>
		public void UpdateViewer()
		{
			if (this.UpdateInProgress)
			{
				return;
			}
			this.UpdateInProgress = true;
			this.RefreshGui();
			this.UpdateInProgress = false;
		}
		public override ToolStrip ViewerToolBar
		{
			get
			{
				return this.ViewerTS;
			}
		}
		/// <summary>
		/// Layout: VertSplit's top panel holds HorizSplit, with the tree above the status grid, and
		/// its bottom panel holds the task table. Both splitters fix Panel1, so resizing the
		/// control changes only the lower panels. The status grid uses StatusMenuStrip and the task
		/// table uses RtInfoMenuStrip.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			DataGridViewCellStyle fieldCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle valueCellStyle = new DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusViewer2));
			this.StatusTV = new BufferedTreeView();
			this.VertSplit = new SplitContainer();
			this.HorizSplit = new SplitContainer();
			this.StatusDataGrid = new DataGridView();
			this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
			this.StatusMenuStrip = new ContextMenuStrip(this.components);
			this.StatusDataMenuHead = new ToolStripMenuItem();
			this.StatusDataMenuSep = new ToolStripSeparator();
			this.StatusPresetButton = new ToolStripMenuItem();
			this.saveToFileToolStripMenuItem = new ToolStripMenuItem();
			this.loadFromFileToolStripMenuItem = new ToolStripMenuItem();
			this.TaskView = new DataGridView();
			this.TaskColumn = new DataGridViewTextBoxColumn();
			this.DeadlineColumn = new DataGridViewTextBoxColumn();
			this.TRunColumn = new DataGridViewTextBoxColumn();
			this.TRunMaxColumn = new DataGridViewTextBoxColumn();
			this.StackColumn = new DataGridViewTextBoxColumn();
			this.RtInfoMenuStrip = new ContextMenuStrip(this.components);
			this.RtinfoHead = new ToolStripMenuItem();
			this.RtinfoSep = new ToolStripSeparator();
			this.ClearRtInfoBtn = new ToolStripMenuItem();
			this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.DataFlashButton = new ToolStripSplitButton();
			this.StatusPresetToolBtn = new ToolStripMenuItem();
			this.OemPresetToolBtn = new ToolStripMenuItem();
			this.DumpButton = new ToolStripMenuItem();
			this.RestoreButton = new ToolStripMenuItem();
			this.DataFlashSeparator = new ToolStripSeparator();
			this.FormatButton = new ToolStripMenuItem();
			this.UtilButton = new ToolStripSplitButton();
			this.SetRtcMenuItem = new ToolStripMenuItem();
			this.ClearRtInfoButton = new ToolStripMenuItem();
			this.UtilSeparator = new ToolStripSeparator();
			this.RebootButton = new ToolStripMenuItem();
			this.GoBtlButton = new ToolStripMenuItem();
			this.ViewerTS = new ToolStrip();
			((System.ComponentModel.ISupportInitialize)this.VertSplit).BeginInit();
			this.VertSplit.Panel1.SuspendLayout();
			this.VertSplit.Panel2.SuspendLayout();
			this.VertSplit.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.HorizSplit).BeginInit();
			this.HorizSplit.Panel1.SuspendLayout();
			this.HorizSplit.Panel2.SuspendLayout();
			this.HorizSplit.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.StatusDataGrid).BeginInit();
			this.StatusMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.TaskView).BeginInit();
			this.RtInfoMenuStrip.SuspendLayout();
			this.ViewerTS.SuspendLayout();
			this.SuspendLayout();
			// StatusTV
			this.StatusTV.BackColor = SystemColors.Control;
			this.StatusTV.BorderStyle = BorderStyle.None;
			this.StatusTV.Dock = DockStyle.Fill;
			this.StatusTV.Location = new Point(0, 0);
			this.StatusTV.Name = "StatusTV";
			this.StatusTV.ShowRootLines = false;
			this.StatusTV.Size = new Size(366, 75);
			this.StatusTV.TabIndex = 0;
			this.StatusTV.BeforeSelect += new TreeViewCancelEventHandler(this.StatusTV_BeforeSelect);
			this.StatusTV.AfterSelect += new TreeViewEventHandler(this.StatusTV_AfterSelect);
			// VertSplit
			this.VertSplit.Dock = DockStyle.Fill;
			this.VertSplit.FixedPanel = FixedPanel.Panel1;
			this.VertSplit.Location = new Point(0, 27);
			this.VertSplit.Name = "VertSplit";
			this.VertSplit.Orientation = Orientation.Horizontal;
			this.VertSplit.Panel1.Controls.Add(this.HorizSplit);
			this.VertSplit.Panel2.Controls.Add(this.TaskView);
			this.VertSplit.Size = new Size(366, 253);
			this.VertSplit.SplitterDistance = 150;
			this.VertSplit.TabIndex = 3;
			// HorizSplit
			this.HorizSplit.Dock = DockStyle.Fill;
			this.HorizSplit.FixedPanel = FixedPanel.Panel1;
			this.HorizSplit.Location = new Point(0, 0);
			this.HorizSplit.Name = "HorizSplit";
			this.HorizSplit.Orientation = Orientation.Horizontal;
			this.HorizSplit.Panel1.Controls.Add(this.StatusTV);
			this.HorizSplit.Panel2.Controls.Add(this.StatusDataGrid);
			this.HorizSplit.Size = new Size(366, 150);
			this.HorizSplit.SplitterDistance = 75;
			this.HorizSplit.TabIndex = 1;
			// StatusDataGrid
			this.StatusDataGrid.AllowUserToAddRows = false;
			this.StatusDataGrid.AllowUserToDeleteRows = false;
			this.StatusDataGrid.AllowUserToResizeColumns = false;
			this.StatusDataGrid.AllowUserToResizeRows = false;
			this.StatusDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.StatusDataGrid.BackgroundColor = SystemColors.Window;
			this.StatusDataGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			this.StatusDataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.StatusDataGrid.Columns.AddRange(new DataGridViewColumn[]
			{
				this.dataGridViewTextBoxColumn1,
				this.dataGridViewTextBoxColumn2
			});
			this.StatusDataGrid.ContextMenuStrip = this.StatusMenuStrip;
			this.StatusDataGrid.Dock = DockStyle.Fill;
			this.StatusDataGrid.EditMode = DataGridViewEditMode.EditProgrammatically;
			this.StatusDataGrid.GridColor = SystemColors.Control;
			this.StatusDataGrid.Location = new Point(0, 0);
			this.StatusDataGrid.Name = "StatusDataGrid";
			this.StatusDataGrid.ReadOnly = true;
			this.StatusDataGrid.RowHeadersVisible = false;
			this.StatusDataGrid.RowHeadersWidth = 51;
			this.StatusDataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.StatusDataGrid.ShowCellErrors = false;
			this.StatusDataGrid.ShowCellToolTips = false;
			this.StatusDataGrid.ShowEditingIcon = false;
			this.StatusDataGrid.ShowRowErrors = false;
			this.StatusDataGrid.Size = new Size(366, 71);
			this.StatusDataGrid.TabIndex = 2;
			// dataGridViewTextBoxColumn1
			this.dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			fieldCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			this.dataGridViewTextBoxColumn1.DefaultCellStyle = fieldCellStyle;
			this.dataGridViewTextBoxColumn1.HeaderText = "Field";
			this.dataGridViewTextBoxColumn1.MinimumWidth = 6;
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.dataGridViewTextBoxColumn1.Width = 35;
			// dataGridViewTextBoxColumn2
			this.dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			valueCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			this.dataGridViewTextBoxColumn2.DefaultCellStyle = valueCellStyle;
			this.dataGridViewTextBoxColumn2.HeaderText = "Value";
			this.dataGridViewTextBoxColumn2.MinimumWidth = 6;
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			this.dataGridViewTextBoxColumn2.SortMode = DataGridViewColumnSortMode.NotSortable;
			// StatusMenuStrip
			this.StatusMenuStrip.ImageScalingSize = new Size(20, 20);
			this.StatusMenuStrip.Items.AddRange(new ToolStripItem[]
			{
				this.StatusDataMenuHead,
				this.StatusDataMenuSep,
				this.saveToFileToolStripMenuItem,
				this.StatusPresetButton,
				this.loadFromFileToolStripMenuItem
			});
			this.StatusMenuStrip.Name = "StatusMenuStrip";
			this.StatusMenuStrip.Size = new Size(153, 114);
			// StatusDataMenuHead
			this.StatusDataMenuHead.Enabled = false;
			this.StatusDataMenuHead.Name = "StatusDataMenuHead";
			this.StatusDataMenuHead.Size = new Size(152, 26);
			this.StatusDataMenuHead.Text = "Status Data";
			// StatusDataMenuSep
			this.StatusDataMenuSep.Name = "StatusDataMenuSep";
			this.StatusDataMenuSep.Size = new Size(149, 6);
			// StatusPresetButton
			this.StatusPresetButton.Image = Resources.Sort;
			this.StatusPresetButton.Name = "StatusPresetButton";
			this.StatusPresetButton.Size = new Size(152, 26);
			this.StatusPresetButton.Text = "Preset values";
			this.StatusPresetButton.Click += new EventHandler(this.StatusPresetButton_Click);
			// saveToFileToolStripMenuItem
			this.saveToFileToolStripMenuItem.Name = "saveToFileToolStripMenuItem";
			this.saveToFileToolStripMenuItem.Size = new Size(152, 26);
			this.saveToFileToolStripMenuItem.Text = "Save to file";
			this.saveToFileToolStripMenuItem.Click += new EventHandler(this.StatusSaveToFile_Click);
			// loadFromFileToolStripMenuItem
			this.loadFromFileToolStripMenuItem.Name = "loadFromFileToolStripMenuItem";
			this.loadFromFileToolStripMenuItem.Size = new Size(152, 26);
			this.loadFromFileToolStripMenuItem.Text = "Load from file";
			this.loadFromFileToolStripMenuItem.Click += new EventHandler(this.StatusLoadFromFile_Click);
			// TaskView
			this.TaskView.AllowUserToAddRows = false;
			this.TaskView.AllowUserToDeleteRows = false;
			this.TaskView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.TaskView.BackgroundColor = SystemColors.Window;
			this.TaskView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			this.TaskView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.TaskView.Columns.AddRange(new DataGridViewColumn[]
			{
				this.TaskColumn,
				this.DeadlineColumn,
				this.TRunColumn,
				this.TRunMaxColumn,
				this.StackColumn
			});
			this.TaskView.ContextMenuStrip = this.RtInfoMenuStrip;
			this.TaskView.Dock = DockStyle.Fill;
			this.TaskView.EditMode = DataGridViewEditMode.EditProgrammatically;
			this.TaskView.GridColor = SystemColors.Control;
			this.TaskView.Location = new Point(0, 0);
			this.TaskView.Name = "TaskView";
			this.TaskView.ReadOnly = true;
			this.TaskView.RowHeadersVisible = false;
			this.TaskView.RowHeadersWidth = 51;
			this.TaskView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.TaskView.ShowCellErrors = false;
			this.TaskView.ShowCellToolTips = false;
			this.TaskView.ShowEditingIcon = false;
			this.TaskView.ShowRowErrors = false;
			this.TaskView.Size = new Size(366, 99);
			this.TaskView.TabIndex = 1;
			// TaskColumn
			this.TaskColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			this.TaskColumn.HeaderText = "Task#";
			this.TaskColumn.MinimumWidth = 6;
			this.TaskColumn.Name = "TaskColumn";
			this.TaskColumn.ReadOnly = true;
			this.TaskColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.TaskColumn.Width = 44;
			// DeadlineColumn
			this.DeadlineColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			this.DeadlineColumn.HeaderText = "Deadline";
			this.DeadlineColumn.MinimumWidth = 6;
			this.DeadlineColumn.Name = "DeadlineColumn";
			this.DeadlineColumn.ReadOnly = true;
			this.DeadlineColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.DeadlineColumn.Width = 55;
			// TRunColumn
			this.TRunColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			this.TRunColumn.HeaderText = "TRun";
			this.TRunColumn.MinimumWidth = 6;
			this.TRunColumn.Name = "TRunColumn";
			this.TRunColumn.ReadOnly = true;
			this.TRunColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.TRunColumn.Width = 40;
			// TRunMaxColumn
			this.TRunMaxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			this.TRunMaxColumn.HeaderText = "TRunMax";
			this.TRunMaxColumn.MinimumWidth = 6;
			this.TRunMaxColumn.Name = "TRunMaxColumn";
			this.TRunMaxColumn.ReadOnly = true;
			this.TRunMaxColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.TRunMaxColumn.Width = 60;
			// StackColumn
			this.StackColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.StackColumn.HeaderText = "Free stack space";
			this.StackColumn.MinimumWidth = 6;
			this.StackColumn.Name = "StackColumn";
			this.StackColumn.ReadOnly = true;
			this.StackColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			// RtInfoMenuStrip
			this.RtInfoMenuStrip.ImageScalingSize = new Size(20, 20);
			this.RtInfoMenuStrip.Items.AddRange(new ToolStripItem[]
			{
				this.RtinfoHead,
				this.RtinfoSep,
				this.ClearRtInfoBtn
			});
			this.RtInfoMenuStrip.Name = "StatusMenuStrip";
			this.RtInfoMenuStrip.Size = new Size(145, 62);
			// RtinfoHead
			this.RtinfoHead.Enabled = false;
			this.RtinfoHead.Name = "RtinfoHead";
			this.RtinfoHead.Size = new Size(144, 26);
			this.RtinfoHead.Text = "RT Info data";
			// RtinfoSep
			this.RtinfoSep.Name = "RtinfoSep";
			this.RtinfoSep.Size = new Size(141, 6);
			// ClearRtInfoBtn
			this.ClearRtInfoBtn.Image = Resources.Clear;
			this.ClearRtInfoBtn.Name = "ClearRtInfoBtn";
			this.ClearRtInfoBtn.Size = new Size(144, 26);
			this.ClearRtInfoBtn.Text = "Clear RT Info";
			this.ClearRtInfoBtn.Click += new EventHandler(this.ClearRtInfoBtn_Click);
			// UpdateTimer
			this.UpdateTimer.Interval = 250;
			// toolStripSeparator1
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(6, 23);
			// DataFlashButton
			this.DataFlashButton.BackgroundImageLayout = ImageLayout.None;
			this.DataFlashButton.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.StatusPresetToolBtn,
				this.OemPresetToolBtn,
				this.DumpButton,
				this.RestoreButton,
				this.DataFlashSeparator,
				this.FormatButton
			});
			this.DataFlashButton.Image = Resources.Service;
			this.DataFlashButton.ImageTransparentColor = Color.Magenta;
			this.DataFlashButton.Name = "DataFlashButton";
			this.DataFlashButton.Size = new Size(97, 24);
			this.DataFlashButton.Text = "Data &Flash";
			this.DataFlashButton.ButtonClick += new EventHandler(this.DataFlashButton_ButtonClick);
			// StatusPresetToolBtn
			this.StatusPresetToolBtn.Image = Resources.Sort;
			this.StatusPresetToolBtn.Name = "StatusPresetToolBtn";
			this.StatusPresetToolBtn.Size = new Size(153, 22);
			this.StatusPresetToolBtn.Text = "Preset Status ...";
			this.StatusPresetToolBtn.Click += new EventHandler(this.StatusPresetToolBtn_Click);
			// OemPresetToolBtn
			this.OemPresetToolBtn.Image = Resources.Chip;
			this.OemPresetToolBtn.Name = "OemPresetToolBtn";
			this.OemPresetToolBtn.Size = new Size(153, 22);
			this.OemPresetToolBtn.Text = "Preset OEM ...";
			this.OemPresetToolBtn.Click += new EventHandler(this.OemPresetToolBtn_Click);
			// DumpButton
			this.DumpButton.Image = Resources.Save;
			this.DumpButton.Name = "DumpButton";
			this.DumpButton.Size = new Size(153, 22);
			this.DumpButton.Text = "&Dump";
			this.DumpButton.Click += new EventHandler(this.DumpButton_Click);
			// RestoreButton
			this.RestoreButton.Image = Resources.Service;
			this.RestoreButton.Name = "RestoreButton";
			this.RestoreButton.Size = new Size(153, 22);
			this.RestoreButton.Text = "&Restore";
			this.RestoreButton.Click += new EventHandler(this.RestoreButton_Click);
			// DataFlashSeparator
			this.DataFlashSeparator.Name = "DataFlashSeparator";
			this.DataFlashSeparator.Size = new Size(150, 6);
			// FormatButton
			this.FormatButton.Image = Resources.Clear;
			this.FormatButton.Name = "FormatButton";
			this.FormatButton.Size = new Size(153, 22);
			this.FormatButton.Text = "&Erase all";
			this.FormatButton.Click += new EventHandler(this.FormatButton_Click);
			// UtilButton
			this.UtilButton.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.SetRtcMenuItem,
				this.ClearRtInfoButton,
				this.UtilSeparator,
				this.RebootButton,
				this.GoBtlButton
			});
			this.UtilButton.Image = Resources.Service;
			this.UtilButton.ImageTransparentColor = Color.Magenta;
			this.UtilButton.Name = "UtilButton";
			this.UtilButton.Size = new Size(74, 24);
			this.UtilButton.Text = "Utility";
			this.UtilButton.Click += new EventHandler(this.UtilButton_Click);
			// SetRtcMenuItem
			this.SetRtcMenuItem.Image = (Image)resources.GetObject("SetRtcMenuItem.Image");
			this.SetRtcMenuItem.Name = "SetRtcMenuItem";
			this.SetRtcMenuItem.Size = new Size(150, 22);
			this.SetRtcMenuItem.Text = "Set RTC";
			this.SetRtcMenuItem.Click += new EventHandler(this.SetRtcMenuItem_Click);
			// ClearRtInfoButton
			this.ClearRtInfoButton.Image = Resources.Clear;
			this.ClearRtInfoButton.Name = "ClearRtInfoButton";
			this.ClearRtInfoButton.Size = new Size(150, 22);
			this.ClearRtInfoButton.Text = "Clear RT Info";
			this.ClearRtInfoButton.Click += new EventHandler(this.ClearRtInfoButton_Click);
			// UtilSeparator
			this.UtilSeparator.Name = "UtilSeparator";
			this.UtilSeparator.Size = new Size(147, 6);
			// RebootButton
			this.RebootButton.Image = Resources.Refresh2;
			this.RebootButton.Name = "RebootButton";
			this.RebootButton.Size = new Size(150, 22);
			this.RebootButton.Text = "Re&boot";
			this.RebootButton.Click += new EventHandler(this.RebootButton_Click);
			// GoBtlButton
			this.GoBtlButton.Image = Resources.Stop;
			this.GoBtlButton.Name = "GoBtlButton";
			this.GoBtlButton.Size = new Size(150, 22);
			this.GoBtlButton.Text = "Go bootloader";
			this.GoBtlButton.Click += new EventHandler(this.GoBtlButton_Click);
			// ViewerTS
			this.ViewerTS.ImageScalingSize = new Size(20, 20);
			this.ViewerTS.Items.AddRange(new ToolStripItem[]
			{
				this.toolStripSeparator1,
				this.DataFlashButton,
				this.UtilButton
			});
			this.ViewerTS.LayoutStyle = ToolStripLayoutStyle.Flow;
			this.ViewerTS.Location = new Point(0, 0);
			this.ViewerTS.Name = "ViewerTS";
			this.ViewerTS.Size = new Size(366, 27);
			this.ViewerTS.TabIndex = 2;
			this.ViewerTS.Text = "toolStrip1";
			// StatusViewer2
			this.Controls.Add(this.VertSplit);
			this.Controls.Add(this.ViewerTS);
			this.Name = "StatusViewer2";
			this.Size = new Size(366, 280);
			this.VertSplit.Panel1.ResumeLayout(false);
			this.VertSplit.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.VertSplit).EndInit();
			this.VertSplit.ResumeLayout(false);
			this.HorizSplit.Panel1.ResumeLayout(false);
			this.HorizSplit.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.HorizSplit).EndInit();
			this.HorizSplit.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.StatusDataGrid).EndInit();
			this.StatusMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.TaskView).EndInit();
			this.RtInfoMenuStrip.ResumeLayout(false);
			this.ViewerTS.ResumeLayout(false);
			this.ViewerTS.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		/// <summary>
		/// Refreshes the whole view from a snapshot of each target's status data taken first, so
		/// the tree and the grid show the same values. The menus are gated by the user level of
		/// target 0 only.
		/// </summary>
		private void RefreshGui()
		{
			// Each target's status is cloned before anything is drawn, so the tree and the grid
			// are both built from the same copy even if the live data changes during the refresh.
			TargetStatus2Data[] snap = new TargetStatus2Data[Net.Targets.Length];
			for (int i = 0; i < snap.Length; i++)
			{
				snap[i] = Net.Targets[i].StatusData.Clone();
			}
			for (int j = 0; j < Net.Targets.Length; j++)
			{
				this.RefreshTargetStatusGui(this.StatusTV.Nodes[j], j, snap[j]);
			}
			// Nodes[0] here and snap[0] below both assume at least one target. Selecting a root
			// node goes through StatusTV_BeforeSelect, which cancels selection of parentless
			// nodes.
			if (this.StatusTV.SelectedNode == null)
			{
				this.StatusTV.SelectedNode = this.StatusTV.Nodes[0];
			}
            TargetStatus2Data st = snap[0];
            // flash_visible and context_visible collect whether any item of the Data Flash
            // drop-down, or of the grid's context menu, is currently shown.
            bool flash_visible = false;
            bool context_visible = false;
            // Each group button is shown only if at least one of its items is visible.
            if (st.UserLevel >= AppSet.WorkingStatusPresetMinUl)
            {
                this.StatusPresetButton.Visible = true;
                this.StatusPresetToolBtn.Visible = true;
                this.loadFromFileToolStripMenuItem.Visible = true;
                context_visible = true;
                flash_visible = true;
            }
            else
            {
                this.StatusPresetButton.Visible = false;
                this.StatusPresetToolBtn.Visible = false;
                this.loadFromFileToolStripMenuItem.Visible = false;
            }
            // Saving needs only the save level, so the context menu can show "Save to file" while
            // the preset and load items are hidden.
            if (st.UserLevel >= AppSet.WorkingStatusSaveMinUl)
            {
                this.saveToFileToolStripMenuItem.Visible = true;
                context_visible = true;
            }
            else
            {
                this.saveToFileToolStripMenuItem.Visible = false;
            }
            // OEM preset also requires target 0's description to define OEM fields.
            if (st.UserLevel >= AppSet.WorkingOemPresetMinUl && Desc[0, Language].OemDataDesc.Count > 0)
            {
                this.OemPresetToolBtn.Visible = true;
                flash_visible = true;
            }
            else
            {
                this.OemPresetToolBtn.Visible = false;
            }
            if (st.UserLevel >= AppSet.WorkingStatusDumpMinUl)
            {
                this.DumpButton.Visible = true;
                flash_visible = true;
            }
            else
            {
                this.DumpButton.Visible = false;
            }
            if (st.UserLevel >= AppSet.WorkingStatusRestoreMinUl)
            {
                this.RestoreButton.Visible = true;
                flash_visible = true;
            }
            else
            {
                this.RestoreButton.Visible = false;
            }
            if (st.UserLevel >= AppSet.WorkingStatusFormatMinUl)
            {
                this.DataFlashSeparator.Visible = true;
                this.FormatButton.Visible = true;
                flash_visible = true;
            }
            else
            {
                this.DataFlashSeparator.Visible = false;
                this.FormatButton.Visible = false;
            }
            this.DataFlashButton.Visible = flash_visible;
            // With neither preset nor save allowed, the grid gets no context menu at all, rather
            // than one that holds only its disabled header and separator.
            if (context_visible)
            {
                this.StatusDataGrid.ContextMenuStrip = this.StatusMenuStrip;
            }
            else
            {
                this.StatusDataGrid.ContextMenuStrip = null;
            }
            bool util_visible = false;
            // The Set RTC item needs both a configured RTC format and the RTC-set user level.
            if (AppSet.WorkingRtcFormat != StatusDataRtcFormat.None)
            {
                if (st.UserLevel >= AppSet.WorkingRtcSetMinUl)
                {
                    this.SetRtcMenuItem.Visible = true;
                    util_visible = true;
                }
            }
            else
            {
                this.SetRtcMenuItem.Visible = false;
            }
            if (st.UserLevel >= AppSet.WorkingStatusClrInfoMinUl)
            {
                this.ClearRtInfoButton.Visible = true;
                util_visible = true;
            }
            else
            {
                this.ClearRtInfoButton.Visible = false;
            }
            // The utility separator is shown and hidden together with the reboot item that follows
            // it.
            if (st.UserLevel >= AppSet.WorkingStatusRebootMinUl)
            {
                this.RebootButton.Visible = true;
                this.UtilSeparator.Visible = true;
                util_visible = true;
            }
            else
            {
                this.UtilSeparator.Visible = false;
                this.RebootButton.Visible = false;
            }
            if (st.UserLevel >= AppSet.WorkingStatusGoBtlMinUl)
            {
                this.GoBtlButton.Visible = true;
                util_visible = true;
            }
            else
            {
                this.GoBtlButton.Visible = false;
            }
            // The Utility button appears when at least one of Set RTC, Clear RT Info, Reboot or Go
            // bootloader is visible.
            this.UtilButton.Visible = util_visible;
			// Hiding or showing the task panel changes the available height, so the splitters are
			// refitted.
			if (st.UserLevel < AppSet.WorkingRtInfoMinUl)
			{
                if (!this.VertSplit.Panel2Collapsed) {
                    this.SetupSplitters = 3;
                }
				this.VertSplit.Panel2Collapsed = true;
            }
			else
			{
                if (this.VertSplit.Panel2Collapsed) {
                    this.SetupSplitters = 3;
                }
                this.VertSplit.Panel2Collapsed = false;
				// This only starts the background poll. The task cells change later, when the
				// worker finishes and posts its results back.
				this.RefreshTaskInfo();
			}
			// Counts the nodes under the first target only. A change in that count triggers a
			// refit.
			int nodecnt = this.NodeCount(this.StatusTV.Nodes[0]);
			if (nodecnt != this.FittedNodeCount) {
                this.SetupSplitters = 3;
            }
			// SetupSplitters allows up to three fitting passes, run only when the splitter has
			// room, presumably while the layout settles after a change.
			if (this.SetupSplitters > 0 && ControlUtils.HasSplitterRoom(this.VertSplit))
			{
				if (!this.VertSplit.Panel2Collapsed) {
                    // Example: with VertSplit 253 px tall and a task table that prefers 99 px, the
                    // splitter goes to 154, leaving the table exactly its preferred height.
                    int tasktbl_h = this.TaskView.PreferredSize.Height;
                    // The task panel is sized to its preferred height, and the status area gets
                    // the rest.
                    ControlUtils.SetSplitterDistance(this.VertSplit, this.VertSplit.Height - tasktbl_h);
                }
                // The tree is sized from the node count, and StatusTreeHeight caps it while the
                // grid is visible.
                ControlUtils.SetSplitterDistance(this.HorizSplit, this.StatusTreeHeight(nodecnt));
				// The fitted count is remembered, so the next refresh triggers another refit only
				// when the first target's tree grows or shrinks.
				this.FittedNodeCount = nodecnt;
                this.SetupSplitters--;
            }
			// The grid is rewritten last, from the same snapshot. It sets
			// HorizSplit.Panel2Collapsed, which StatusTreeHeight reads on the next fitting pass.
			this.RefreshStatusDataTreeView(snap);
		}
		/// <summary>
		/// Tree height is one item per node plus one. With ItemHeight 20 and 5 nodes that gives
		/// 120, capped at two thirds of HorizSplit when the data grid is visible.
		/// </summary>
		private int StatusTreeHeight(int node_count)
		{
			int h = this.StatusTV.ItemHeight * (node_count + 1);
			if (!this.HorizSplit.Panel2Collapsed)
			{
				// Example of the cap: HorizSplit 150 px tall gives a limit of 100 px. When the
				// grid pane is collapsed, the tree may take its full computed height.
				int max_h = this.HorizSplit.Height * 2 / 3;
				if (h > max_h) {
					h = max_h;
				}
			}
			return h;
		}
		/// <summary>
		/// Counts n and all of its descendants, so a leaf returns 1.
		/// </summary>
		private int NodeCount(TreeNode n)
		{
			int count = 1;
			for (int i = 0; i < n.Nodes.Count; i++) {
				count += this.NodeCount(n.Nodes[i]);
			}
			return count;
		}
		/// <summary>
		/// Rows are rebuilt only when the number of visible fields changes. Otherwise only the
		/// value cells are rewritten in the same order.
		/// </summary>
		private void RefreshStatusDataTreeView(TargetStatus2Data[] snap)
		{
			TargetStatus2Data st = snap[0];
			int row_cnt = 0;
			// Counting pass: it walks every target's fields in order and applies the same
			// visibility test as the fill passes below. The totals must agree, or the rewrite
			// branch would address the wrong rows.
			for (int i = 0; i < Net.Targets.Length; i++)
			{
				for (int j = 0; j < this.Desc[i, this.Language].StatusDataDesc.Count; j++)
				{
					BufferDataFormat fmt = this.Desc[i, this.Language].StatusDataDesc[j];
					// Visibility follows target 0's user level for every target's fields.
					if (!fmt.IsVoid() && st.UserLevel >= fmt.DisplayUL) {
                        row_cnt++;
                    }
				}
			}
			// Example: a higher user level that reveals two more fields changes the count, so all
			// rows are cleared and re-added with names and values. Otherwise the existing rows are
			// kept, which preserves the grid's scroll position and selection.
			if (this.StatusDataGrid.Rows.Count != row_cnt)
			{
				this.StatusDataGrid.Rows.Clear();
				for (int k = 0; k < Net.Targets.Length; k++)
				{
					// The bit offset restarts at zero for each target, because each target's Data
					// buffer is decoded on its own from its first bit.
					uint bit_ptr = 0u;
					for (int l = 0; l < this.Desc[k, this.Language].StatusDataDesc.Count; l++)
					{
						BufferDataFormat fmt = this.Desc[k, this.Language].StatusDataDesc[l];
						if (!fmt.IsVoid() && st.UserLevel >= fmt.DisplayUL)
						{
							// The value is read from the snapshot copy at the running bit offset
							// and turned into text by the same field's formatter.
							object value = fmt.ExtractValue(snap[k].Data, bit_ptr);
							this.StatusDataGrid.Rows.Add(new object[]
							{
								fmt.Name,
								fmt.FormatValue(value)
							});
						}
						// The bit offset advances for every field, including void and hidden ones,
						// so later fields still line up with the raw data.
						bit_ptr += fmt.BitSize();
					}
				}
			}
			else
			{
				// row_ptr walks the rows in the order they were added, targets first and then
				// fields, so each value lands on its own field's row.
				int row_ptr = 0;
				for (int m = 0; m < Net.Targets.Length; m++)
				{
					uint bit_ptr = 0u;
					for (int n = 0; n < this.Desc[m, this.Language].StatusDataDesc.Count; n++)
					{
						BufferDataFormat fmt = this.Desc[m, this.Language].StatusDataDesc[n];
						if (!fmt.IsVoid() && st.UserLevel >= fmt.DisplayUL)
						{
							object value = fmt.ExtractValue(snap[m].Data, bit_ptr);
							// Only the value column is rewritten. The name column keeps what the
							// last rebuild wrote.
							this.StatusDataGrid.Rows[row_ptr].Cells[1].Value = fmt.FormatValue(value);
							row_ptr++;
						}
						bit_ptr += fmt.BitSize();
					}
				}
			}
            // The grid pane is collapsed when no field is visible at the current user level.
            this.HorizSplit.Panel2Collapsed = (row_cnt == 0);
		}
		/// <summary>
		/// Polls per-task timing on a worker task and writes the cells back on the UI thread. The
		/// poll is skipped when the link is down or busy. On any failure the previous cell values
		/// are kept.
		/// </summary>
		private void RefreshTaskInfo()
		{
			// Counts every task of every target. The total sizes the combined result array, so
			// that array's positions match the table rows built by the constructor.
			int task_cnt = 0;
			for (int i = 0; i < Net.Targets.Length; i++) {
                task_cnt += AppSet.Targets[i].TaskNames.Length;
            }
			// Rows follow the constructor's order: targets in sequence, then tasks within each
			// target. all_idx is the running row offset.
			ComV3.TaskRtInfo[] all_rt = new ComV3.TaskRtInfo[task_cnt];
			for (int j = 0; j < all_rt.Length; j++) {
                all_rt[j] = new ComV3.TaskRtInfo();
            }
			uint all_idx = 0u;
			// The device exchanges run off the UI thread. The worker fills all_rt and only then
			// hands it to the UI thread. UpdateInProgress is cleared as soon as this call returns,
			// not when the worker ends.
			Task.Run(delegate
			{
				bool poll_ok = true;
				try
				{
					// When the link is down or busy, nothing is sent, poll_ok turns false and the
					// table keeps its last values.
					if (Com3Obj.IsConnected() && !Com3Obj.IsBusy())
					{
						uint n = 0u;
						while (n < Net.Targets.Length)
						{
							// The task count is sent as a byte, and target_rt is sized to hold one
							// entry per task.
							uint cnt = (uint)AppSet.Targets[(int)n].TaskNames.Length;
							ComV3.TaskRtInfo[] target_rt = new ComV3.TaskRtInfo[(int)cnt];
							for (int k = 0; k < target_rt.Length; k++)
								target_rt[k] = new ComV3.TaskRtInfo();
							Target.Target target = Net.Targets[(int)n];
							// WorkingUseRtInfo2 selects between TargetRtInfo2 and TargetRtInfo.
							// Both are asked for cnt tasks starting at task 0 and fill target_rt.
							// The second delegate yields OK.
							ReplyResult replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => (!AppSet.WorkingUseRtInfo2) ? target.TargetRtInfo(com, 0, (byte)cnt, target_rt) : target.TargetRtInfo2(com, 0, (byte)cnt, target_rt), () => { return ReplyResult.OK; });
							if (replyResult != ReplyResult.OK)
							{
								LOG.Error(string.Format("Error while polling RTInfo for {0} ({1})", target.Name, replyResult));
								poll_ok = false;
								break;
							}
							// Example: the first target's 3 results fill positions 0 to 2, and
							// all_idx becomes 3, so the next target's results start at position 3.
							Array.Copy(target_rt, 0L, all_rt, all_idx, cnt);
							all_idx += cnt;
							n += 1u;
						}
					}
					else
						poll_ok = false;
				}
				catch (Exception exception)
				{
					LOG.Error("RTInfo polling failed", exception);
					poll_ok = false;
				}
				if (!poll_ok)
				{
					return;
				}
				// The cells are written on the UI thread, by position, in the same
				// target-then-task order used to fill all_rt.
				ControlUtils.InvokeIfReq(this, delegate
				{
					int row_ptr = 0;
					for (int l = 0; l < AppSet.Targets.Length; l++)
					{
						Target.Settings settings = AppSet.Targets[l];
						int cnt = settings.TaskNames.Length;
						for (int m = 0; m < cnt; m++)
						{
							DataGridViewCellCollection cells = this.TaskView.Rows[row_ptr].Cells;
							double perc;
							// The sign of the configured deadline is dropped here. A negative
							// deadline therefore yields ratios, while its deadline cell, formatted
							// from the signed value, still reads "N/A".
							double period = Math.Abs(settings.TaskDeadlines[m]);
							if (AppSet.WorkingUseRtInfo2)
							{
								// With RtInfo2 the period comes from the target in timer ticks and
								// replaces the configured deadline. Ticks divided by TaskTimerFreq
								// give seconds.
								period = all_rt[row_ptr].TaskPeriod / settings.TaskTimerFreq;
								cells[1].Value = this.FormatTaskPeriod(period);
							}
							// A zero period shows raw times without a percentage, which avoids
							// division by zero.
							bool skipRatio = period < double.Epsilon;
							double len = all_rt[row_ptr].TaskLastLen / settings.TaskTimerFreq;
							if (skipRatio)
							{
								cells[2].Value = StrUtils.D2TimeLowRes(len);
							}
							else
							{
								// Load as a percent of the period: a 2 ms run in a 10 ms period
								// shows 20%.
								perc = 100.0 * len / period;
								// The (int) cast truncates, so a load of 19.9% shows as 19%.
								cells[2].Value = string.Format("{0}  ({1}%)", StrUtils.D2TimeLowRes(len), (int)perc);
							}
							len = all_rt[row_ptr].TaskMaxLen / settings.TaskTimerFreq;
							if (skipRatio)
							{
								cells[3].Value = StrUtils.D2TimeLowRes(len);
							}
							else
							{
								perc = 100.0 * len / period;
								cells[3].Value = string.Format("{0}  ({1}%)", StrUtils.D2TimeLowRes(len), (int)perc);
							}
							// Example: 256 used out of 1024 shows "256 / 1024 (25%)". The
							// percentage is of StackUsage against StackSize and is truncated like
							// the time ratios.
							perc = 100.0 * all_rt[row_ptr].StackUsage / all_rt[row_ptr].StackSize;
							cells[4].Value = string.Format("{0} / {1} ({2}%)", all_rt[row_ptr].StackUsage, all_rt[row_ptr].StackSize, (int)perc);
							row_ptr++;
						}
					}
				});
			});
		}
		/// <summary>
		/// Fills the child nodes of one target. The node count is computed first and must match the
		/// order in which nodes are filled below. Offline targets show only status, user level and,
		/// if known, the local release.
		/// </summary>
		private void RefreshTargetStatusGui(TreeNode parent, int trg_n, TargetStatus2Data sd)
		{
			Target.Target target = Net.Targets[trg_n];
			StringBuilder sb = new StringBuilder();
			uint node_count;
			// Offline branch. It writes either two or three fixed lines and returns before the
			// online layout is computed.
			if (!target.Connected)
			{
				bool localVersionValid = target.LocalVersionValid;
				// Status and user level, plus one node for the release when the local version is
				// valid.
				node_count = (uint)(2 + (localVersionValid ? 1 : 0));
				// The child nodes are recreated only when their count differs, so an unchanged
				// offline layout keeps its nodes.
				if (parent.Nodes.Count != (int)node_count)
				{
					parent.Nodes.Clear();
					for (int i = 0; i < node_count; i++) {
                        parent.Nodes.Add("");
                    }
				}
				TreeNode offline_node = parent.Nodes[0];
				offline_node.Text = "TARGET OFFLINE";
				offline_node.ImageIndex = (offline_node.SelectedImageIndex = 1);
				TreeNode ul_node = parent.Nodes[1];
				// UserLevelNames is indexed directly by the level, so the level must fall inside
				// that table.
				string ul = this.Desc[trg_n, this.Language].UserLevelNames[sd.UserLevel];
				ul_node.Text = "UserLevel = " + ul;
				ul_node.ImageIndex = (ul_node.SelectedImageIndex = 7);
				sb.Length = 0;
				if (localVersionValid)
				{
					ushort localVersion = Net.Targets[trg_n].LocalVersion;
					uint localRepo = Net.Targets[trg_n].LocalRepo;
					uint localCrc = Net.Targets[trg_n].LocalCrc;
					string localId = Net.Targets[trg_n].LocalId;
					switch (Net.Targets[trg_n].Settings.VersionFmt)
					{
					case Target.VersionFormat.DEC1000:
						// DEC1000 splits the value by thousands: 1234 shows as V1.234. HEX8BIT
						// splits it by bytes: 0x0102 shows as V1.002.
						sb.AppendFormat("Release: V{0}.{1:d3}", localVersion / 1000, localVersion % 1000);
						break;
					case Target.VersionFormat.HEX8BIT:
						sb.AppendFormat("Release: V{0}.{1:d3}", localVersion >> 8 & 255, localVersion & 255);
						break;
					}
					switch (Net.Targets[trg_n].Settings.RepoFmt)
					{
					// SVN: the repository number (when valid) and the CRC appear only at the
					// RT-info level, while the ID is added at any level when it is valid and not
					// empty.
					case Target.RepoFormat.SVN:
						if (sd.UserLevel >= AppSet.WorkingRtInfoMinUl)
						{
							if (Net.Targets[trg_n].LocalRepoValid) {
                                sb.AppendFormat(".{0}", localRepo);
                            }
							sb.AppendFormat(" - 0x{0:X4}", localCrc);
						}
						if (Net.Targets[trg_n].LocalIdValid && !string.IsNullOrEmpty(localId)) {
                            sb.AppendFormat(" - {0}", localId);
                        }
						break;
					// GIT: the CRC, branch and SHA all appear only at the RT-info user level.
					// Below that level, the line shows just the release.
					case Target.RepoFormat.GIT:
						if (sd.UserLevel >= AppSet.WorkingRtInfoMinUl)
						{
							sb.AppendFormat(" - 0x{0:X4}", localCrc);
							if (Net.Targets[trg_n].LocalIdValid && !string.IsNullOrEmpty(localId)) {
                                sb.AppendFormat(" - Branch: {0}", localId);
                            }
							if (Net.Targets[trg_n].LocalRepoValid) {
                                // The SHA is printed as eight uppercase hex digits: 0x1A2B3C4D
                                // prints as "1A2B3C4D".
                                sb.AppendFormat(" Sha: {0:X8} ", localRepo);
                            }
						}
						break;
					}
					parent.Nodes[2].Text = sb.ToString();
					parent.Nodes[2].ImageIndex = (parent.Nodes[2].SelectedImageIndex = 0);
				}
				// Collapsing is blocked, but newly added nodes start collapsed, so the tree is
				// expanded after every fill.
				this.StatusTV.ExpandAll();
				return;
			}
            // Online branch. Each increment below must match one block further down that writes
            // parent.Nodes[node_ptr] and advances node_ptr, with the same conditions and in the
            // same order. A new kind of line needs both edits.
            node_count = 0u;
			// The description decides whether a user-level line exists for this target.
			bool user_level_used = this.Desc[trg_n, this.Language].ShowUserLevel();
			if (this.Desc[trg_n, this.Language].MachineCodes.Count > 0) {
                node_count += 1u;
            }
			if (this.Desc[trg_n, this.Language].AlarmCodes.Count > 0) {
                node_count += 1u;
            }
			if (user_level_used) {
                node_count += 1u;
            }
			// The release node is always present.
			node_count += 1u;
			if (sd.UserLevel >= AppSet.WorkingRtInfoMinUl) {
                node_count += 1u;
            }
			if (AppSet.WorkingRtcFormat != StatusDataRtcFormat.None) {
                node_count += 1u;
            }
			if (AppSet.WorkingReadOemData && this.Desc[trg_n, this.Language].OemDataDesc.Count > 0) {
                node_count += 1u;
            }
			if (AppSet.WorkingReadParInfoData && sd.UserLevel >= AppSet.WorkingParInfoDisplayMinUl) {
                node_count += 1u;
            }
			// Nodes are recreated only when their count changes, so selection and expansion
			// survive the periodic refresh.
			if (parent.Nodes.Count != (int)node_count)
			{
				parent.Nodes.Clear();
				for (int j = 0; j < node_count; j++) {
                    parent.Nodes.Add("");
                }
			}
			int node_ptr = 0;
			if (this.Desc[trg_n, this.Language].MachineCodes.Count > 0)
			{
				sb.Length = 0;
				// The status number is always printed, and the description's text is added only
				// for known codes: status 3 with an entry shows "Status = 3 - " followed by that
				// text.
				sb.AppendFormat("Status = {0}", sd.MachineStatus);
				if (this.Desc[trg_n, this.Language].MachineCodes.ContainsKey(sd.MachineStatus)) {
                    sb.Append(" - " + this.Desc[trg_n, this.Language].MachineCodes[sd.MachineStatus]);
                }
				parent.Nodes[node_ptr].Text = sb.ToString();
				parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 0);
				node_ptr++;
			}
			if (this.Desc[trg_n, this.Language].AlarmCodes.Count > 0)
			{
				sb.Length = 0;
				bool as_hex = false;
				// The hex flag is looked up per alarm code and defaults to decimal. Code 255 with
				// the flag set shows "Alarm = FFh", otherwise "Alarm = 255".
				if (this.Desc[trg_n, this.Language].AlarmCodesHex.ContainsKey(sd.AlarmCode)) {
                    as_hex = this.Desc[trg_n, this.Language].AlarmCodesHex[sd.AlarmCode];
                }
				if (as_hex) {
                    sb.AppendFormat("Alarm = {0:X}h", sd.AlarmCode);
                } else {
                    sb.AppendFormat("Alarm = {0}", sd.AlarmCode);
                }
				if (this.Desc[trg_n, this.Language].AlarmCodes.ContainsKey(sd.AlarmCode)) {
                    sb.Append(" - " + this.Desc[trg_n, this.Language].AlarmCodes[sd.AlarmCode]);
                }
				parent.Nodes[node_ptr].Text = sb.ToString();
				parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 5);
				node_ptr++;
			}
			if (user_level_used)
			{
				sb.Length = 0;
				string ul = this.Desc[trg_n, this.Language].UserLevelNames[sd.UserLevel];
				// An empty name falls back to the number: level 2 shows "No name (UL2)".
				if (string.IsNullOrEmpty(ul)) {
                    ul = string.Format("No name (UL{0})", sd.UserLevel);
                }
				sb.AppendFormat("UserLevel = {0}", ul);
				parent.Nodes[node_ptr].Text = sb.ToString();
				parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 7);
				node_ptr++;
			}
			sb.Length = 0;
			// Online, the release line comes from the ConfData read from the device, while the
			// offline branch uses the Local values.
			ushort aplRel = Net.Targets[trg_n].ConfData.AplRel;
			uint aplRepo = Net.Targets[trg_n].ConfData.AplRepo;
			uint aplCrc = Net.Targets[trg_n].ConfData.AplCrc;
			string apl_ID = Net.Targets[trg_n].ConfData.Apl_ID;
			switch (Net.Targets[trg_n].Settings.VersionFmt)
			{
			case Target.VersionFormat.DEC1000:
				sb.AppendFormat("Release: V{0}.{1:d3}", aplRel / 1000, aplRel % 1000);
				break;
			case Target.VersionFormat.HEX8BIT:
				sb.AppendFormat("Release: V{0}.{1:d3}", aplRel >> 8 & 255, aplRel & 255);
				break;
			}
			switch (Net.Targets[trg_n].Settings.RepoFmt)
			{
			case Target.RepoFormat.SVN:
				if (sd.UserLevel >= AppSet.WorkingRtInfoMinUl)
				{
					sb.AppendFormat(".{0}", aplRepo);
					sb.AppendFormat(" - 0x{0:X4}", aplCrc);
				}
				if (Net.Targets[trg_n].LocalIdValid && !string.IsNullOrEmpty(apl_ID)) {
                    sb.AppendFormat(" - {0}", apl_ID);
                }
				break;
			case Target.RepoFormat.GIT:
				if (sd.UserLevel >= AppSet.WorkingRtInfoMinUl)
				{
					sb.AppendFormat(" - 0x{0:X4}", aplCrc);
					if (!string.IsNullOrEmpty(apl_ID)) {
                        sb.AppendFormat(" - Branch: {0}", apl_ID);
                    }
					sb.AppendFormat(" Sha: {0:X8} ", aplRepo);
				}
				break;
			}
			parent.Nodes[node_ptr].Text = sb.ToString();
			parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 0);
			node_ptr++;
			if (sd.UserLevel >= AppSet.WorkingRtInfoMinUl)
			{
				sb.Length = 0;
				// TracingStatusNames is indexed by the raw tracing status, so every status value
				// the device reports needs a name entry.
				sb.AppendFormat("Tr={0}-'{1}'", sd.TracingStatus, this.Desc[trg_n, this.Language].TracingStatusNames[(int)sd.TracingStatus]);
				parent.Nodes[node_ptr].Text = sb.ToString();
				parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 0);
				node_ptr++;
			}
			if (AppSet.WorkingRtcFormat != StatusDataRtcFormat.None)
			{
				sb.Length = 0;
				sb.Append("Time: ");
				switch (AppSet.WorkingRtcFormat)
				{
				// Ns_32bit reads a 64-bit value from the start of RtcData and formats it with
				// Format_T64. The two 16-byte formats pass the whole buffer to their printers.
				case StatusDataRtcFormat.Ns_32bit:
					sb.Append(StrUtils.Format_T64(Binutils.GetU64(target.RtcData.Data, 0u, false)));
					break;
				case StatusDataRtcFormat.Bin_16byte:
					sb.Append(StrUtils.RtcPrint_Bin16byte(target.RtcData.Data));
					break;
				case StatusDataRtcFormat.Bcd_16byte:
					sb.Append(StrUtils.RtcPrint_Bcd16byte(target.RtcData.Data));
					break;
				// An unknown format still fills the node with "Time: ", so the node order set up
				// above stays aligned.
				default:
					LOG.Warning(string.Format("Unable to read RTC format {0}", AppSet.WorkingRtcFormat));
					break;
				}
				parent.Nodes[node_ptr].Text = sb.ToString();
				parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 8);
				node_ptr++;
			}
			if (AppSet.WorkingReadOemData && this.Desc[trg_n, this.Language].OemDataDesc.Count > 0)
			{
				// The same static formatter is used here, with this viewer's network,
				// descriptions, language and the snapshot's user level.
				string oem_text = StatusViewer2.FormatOem(Net, trg_n, this.Desc, this.Language, sd.UserLevel);
				parent.Nodes[node_ptr].Text = oem_text;
				parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 2);
				node_ptr++;
			}
			if (AppSet.WorkingReadParInfoData && sd.UserLevel >= AppSet.WorkingParInfoDisplayMinUl)
			{
				int subnodes_cnt = 0;
				List<string> parinfo_strings = null;
				// The parser is sized by the configured ParInfo length. If parsing fails,
				// parinfo_strings stays null, the node gets no children and the text reads "no
				// additional info".
				ParInfoDataType parInfoDataType = new ParInfoDataType(Net.Targets[trg_n].Settings.ParInfoDataLength);
				if (parInfoDataType.ParseFromRawData(Net.Targets[trg_n].ParInfoData.Data))
				{
					parinfo_strings = parInfoDataType.ConvertToStringList(AppSet.Targets[trg_n].VersionFmt);
					subnodes_cnt = parinfo_strings.Count;
				}
				// Child nodes are recreated only when the number of parameter lines changes. Zero
				// lines leaves no children.
				if (parent.Nodes[node_ptr].Nodes.Count != subnodes_cnt)
				{
					parent.Nodes[node_ptr].Nodes.Clear();
					if (subnodes_cnt > 0)
					{
						for (int k = 0; k < subnodes_cnt; k++)
						{
							parent.Nodes[node_ptr].Nodes.Add("");
						}
					}
				}
				sb.Length = 0;
				if (parInfoDataType == null || parinfo_strings == null)
				{
					sb.Append("Parameters: no additional info");
				}
				else
				{
					sb.Append("Parameters ");
					// Each parameter line becomes one child node, written by position, with no
					// image.
					for (int l = 0; l < parinfo_strings.Count; l++)
					{
						parent.Nodes[node_ptr].Nodes[l].Text = parinfo_strings[l];
						parent.Nodes[node_ptr].Nodes[l].ImageIndex = -1;
					}
				}
				parent.Nodes[node_ptr].Text = sb.ToString();
				parent.Nodes[node_ptr].ImageIndex = (parent.Nodes[node_ptr].SelectedImageIndex = 3);
                node_ptr++;
            }
			// Invalidate followed by Update repaints the tree at once, instead of waiting for the
			// next paint message.
			this.StatusTV.ExpandAll();
			this.StatusTV.Invalidate();
			this.StatusTV.Update();
        }
		private string FormatTaskPeriod(double period)
		{
			// Zero or negative periods show "N/A". Any positive period is formatted by
			// StrUtils.D2TimeLowRes.
			if (period < double.Epsilon) {
                return "N/A";
            }
			return StrUtils.D2TimeLowRes(period);
		}
		/// <summary>
		/// Returns "Oem: " followed by the visible fields. When the data is missing or every byte
		/// is 0xFF, the text is "&lt;Data Not Set&gt;".
		/// </summary>
		public static string FormatOem(Target.Network Net, int trg_n, StatusDescription[,] Desc, int Language, int UserLevel)
		{
			// Static and parameterised, so it formats OEM text for any network, description table,
			// language and user level passed in, not just this viewer's.
			StringBuilder sb = new StringBuilder("Oem: ");
			bool notset = true;
			// A missing OemData object counts as not set, and so does an empty Data array, because
			// the scan finds no byte other than 0xFF.
			if (Net.Targets[trg_n].OemData != null)
			{
				for (int i = 0; i < Net.Targets[trg_n].OemData.Data.Length; i++)
				{
					if (Net.Targets[trg_n].OemData.Data[i] != 255)
					{
						notset = false;
						break;
					}
				}
			}
			if (notset)
			{
				sb.Append("<Data Not Set>");
			}
			else
			{
				// As in the status grid, fields are decoded at a running bit offset from the first
				// bit of the OEM buffer.
				uint bit_ptr = 0u;
				List<BufferDataFormat> oemDataDesc = Desc[trg_n, Language].OemDataDesc;
				for (int j = 0; j < oemDataDesc.Count; j++)
				{
					BufferDataFormat fmt = oemDataDesc[j];
					if (!fmt.IsVoid() && UserLevel >= fmt.DisplayUL)
					{
						// Each visible field contributes its Header followed by its formatted
						// value. No separator is added, so any spacing must come from the headers.
						sb.Append(fmt.Header);
						object value = fmt.ExtractValue(Net.Targets[trg_n].OemData.Data, bit_ptr);
						sb.Append(fmt.FormatValue(value));
					}
					// The bit offset advances even for hidden or void fields, keeping the
					// following fields aligned.
					bit_ptr += fmt.BitSize();
				}
			}
			return sb.ToString();
		}
		private void DumpButton_Click(object sender, EventArgs e)
		{
			this.HandleDumpNv();
		}
		private void FormatButton_Click(object sender, EventArgs e)
		{
			this.HandleStartFormatRequest();
		}
		private void RestoreButton_Click(object sender, EventArgs e)
		{
			this.HandleRestoreNv();
		}
		/// <summary>
		/// Clicking the face of the split button opens its drop-down instead of running a default
		/// action. The Utility button below does the same.
		/// </summary>
		private void DataFlashButton_ButtonClick(object sender, EventArgs e)
		{
			this.DataFlashButton.ShowDropDown();
		}
		private void ClearRtInfoButton_Click(object sender, EventArgs e)
		{
			this.HandleClearRtInfoRequest();
		}
		/// <summary>
		/// The task table's context-menu entry and the Utility entry share one clear request.
		/// </summary>
		private void ClearRtInfoBtn_Click(object sender, EventArgs e)
		{
			this.HandleClearRtInfoRequest();
		}
		/// <summary>
		/// false asks for a plain restart with reconnection, and true (the Go bootloader entry
		/// below) asks to stay in the bootloader.
		/// </summary>
		private void RebootButton_Click(object sender, EventArgs e)
		{
			this.HandleRebootRequest(false);
		}
		private void GoBtlButton_Click(object sender, EventArgs e)
		{
			this.HandleRebootRequest(true);
		}
		private void UtilButton_Click(object sender, EventArgs e)
		{
			this.UtilButton.ShowDropDown();
		}
		/// <summary>
		/// The context-menu entry and the toolbar entry open the same status preset form. The OEM
		/// entry below passes OemData instead.
		/// </summary>
		private void StatusPresetButton_Click(object sender, EventArgs e)
		{
			this.HandlePresetRequest(StatusDataFormat.StatusData);
		}
		private void StatusSaveToFile_Click(object sender, EventArgs e)
		{
			this.HandleStatusDataSaveRequest();
		}
		private void StatusLoadFromFile_Click(object sender, EventArgs e)
		{
			HandleStatusDataLoadRequest();
		}
		private void StatusPresetToolBtn_Click(object sender, EventArgs e)
		{
			this.HandlePresetRequest(StatusDataFormat.StatusData);
		}
		private void SetRtcMenuItem_Click(object sender, EventArgs e)
		{
			this.HandleSetRtcRequest();
		}
		private void OemPresetToolBtn_Click(object sender, EventArgs e)
		{
			this.HandlePresetRequest(StatusDataFormat.OemData);
		}
        private void StatusTV_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Root (target) nodes cannot be selected. Only detail lines can be selected and
            // copied.
            if (e.Node.Parent == null)
            {
                e.Cancel = true;
            }
        }
		private void StatusTV_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Copying is allowed only when TrySetClipboardText reports success. The note then
			// shows for 500 ms over the tree.
			TreeNode selectedNode = this.StatusTV.SelectedNode;
			// A user's selection copies the node's text to the clipboard; the tree's own (a rebuild's Clear) does not.
			if (e.Action != TreeViewAction.Unknown && selectedNode != null && ControlUtils.TrySetClipboardText(selectedNode.Text))
			{
				this.StatusTV_Tooltip.Show("COPIED to clipboard", this.StatusTV, 500);
			}
		}
		/// <summary>
		/// All file names are asked for first on the UI thread, then all targets are read on one
		/// worker task. Targets with an empty NV range are skipped. The first error stops the
		/// remaining targets.
		/// </summary>
		private void HandleDumpNv()
		{
			List<int> dump_trgs = new List<int>();
			List<string> dump_files = new List<string>();
			for (int i = 0; i < Net.Targets.Length; i++)
			{
				Target.Target target = Net.Targets[i];
				Target.Settings settings = AppSet.Targets[i];
				// A target whose start and end addresses are equal has no range and gets no save
				// dialog.
				if (settings.DataFlashEnd - settings.DataFlashStart < 1u)
				{
					LOG.Info(target.Name + " - Nv Size is 0, skipping");
				}
				else
				{
					SaveFileDialog saveFileDialog = new SaveFileDialog();
					saveFileDialog.FileName = "FlashDump.txt";
					saveFileDialog.Filter = "Text file (*.txt)|*.txt|All files (*.*)|*.*";
					saveFileDialog.Title = target.Name + " - Dump NV to file...";
					saveFileDialog.InitialDirectory = Environment.CurrentDirectory;
					// Cancelling one save dialog skips only that target. The next target is still
					// asked, unlike restore, which stops asking.
					if (saveFileDialog.ShowDialog() == DialogResult.OK)
					{
						dump_trgs.Add(i);
						dump_files.Add(saveFileDialog.FileName);
					}
				}
			}
			// When no file was chosen, no wait dialog is shown and no task starts.
			if (dump_trgs.Count < 1) {
                return;
            }
			// Each result helper checks for a null wait dialog and falls back to a message box on
			// the UI thread.
			OperationWaitDialog wait = this.ShowWaitDialog("NV memory dump", "Non volatile memory dump in progress...", "Please wait...");
			Task.Run(delegate
			{
				StringBuilder summary = new StringBuilder();
				for (int k = 0; k < dump_trgs.Count; k++)
				{
					Target.Target target = Net.Targets[dump_trgs[k]];
					Target.Settings settings = AppSet.Targets[dump_trgs[k]];
					string fn = dump_files[k];
					uint dataFlashStart = settings.DataFlashStart;
					uint dataFlashEnd = settings.DataFlashEnd;
					// The writer is closed on the success path, on a read error and in the
					// exception handler, so the file is not left open when a later target starts.
					StreamWriter streamWriter = null;
					try
					{
						DateTime now = DateTime.Now;
						streamWriter = new StreamWriter(fn);
						streamWriter.WriteLine("# NV Memory dump 0x{0:X8}-0x{1:X8}", dataFlashStart, dataFlashEnd);
						streamWriter.WriteLine("# NorlaniaVersion {0}", Application.ProductVersion);
						streamWriter.WriteLine("# Download on date {0}", DateTime.Now);
						// The header records the range, the tool version, the time and the device
						// release. ReadDumpFile skips these '#' lines when reading the file back.
						streamWriter.WriteLine("# {0} V{1} rev.{2}", target.Name, target.ConfData.AplRel, target.ConfData.AplRepo);
						if (!Com3Obj.IsConnected())
						{
							streamWriter.WriteLine("# WARNING, dump made offline!!");
						}
						streamWriter.WriteLine("");
						// The buffer is filled with 0xFF once. When the target is not connected,
						// no read is made and that fill is written for every block; the offline
						// header warning depends on Com3Obj.IsConnected, not on the target.
						ushort packet_size = (ushort)settings.DataFlashN;
						byte[] data = new byte[packet_size];
						for (int l = 0; l < packet_size; l++) {
                            data[l] = 255;
                        }
						int last_perc = -1;
						// Example: start 0x0000, end 0x1010 and DataFlashN 256. The block at
						// 0x1000 is cut to 17 bytes, the loop then stops at 0x1011, and 0x1010 is
						// included.
						for (uint addr = dataFlashStart; addr < dataFlashEnd; addr += packet_size)
						{
							ReplyResult replyResult = ReplyResult.OK;
							// Shortens the last block so the read stops at DataFlashEnd.
							if (addr + packet_size - 1u > dataFlashEnd) {
                                packet_size = (ushort)(dataFlashEnd - addr + 1u);
                            }
							if (target.Connected)
							{
								replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => target.NvDump(com, addr, packet_size, data), () => { return ReplyResult.OK; });
							}
							if (replyResult != ReplyResult.OK)
							{
								LOG.Error(string.Format("{0} - Error while dumping Nv memory ({1})", target.Name, replyResult));
								streamWriter.Close();
								this.ReportOperationError(wait, string.Format("{0}: cannot download data @ 0x{1:x8}", target.Name, addr), target.Name + " flash data download error", string.Format("Cannot downloading data @ 0x{0:x8}", addr));
								return;
							}
							// Bytes are written as uppercase hex pairs. The address is prefixed at
							// every 16th byte of the block, counted from the block start.
							for (int m = 0; m < packet_size; m++)
							{
								// Each output line holds 16 bytes: an eight-digit hex address,
								// then four groups of four bytes. ReadDumpFile expects exactly
								// this layout.
								if (m % 16 == 0) {
                                    streamWriter.Write("{0:x8} -", addr + (uint)m);
                                }
								if (m % 4 == 0) {
                                    streamWriter.Write(" ");
                                }
								streamWriter.Write("{0:X2}", data[m]);
								if (m % 16 == 15) {
                                    streamWriter.WriteLine();
                                }
							}
							// Percent is the offset into the range. Halfway through 0x0000-0x1000
							// gives 50. The wait dialog is only updated when the value changes.
							int perc = (int)((double)(addr - dataFlashStart) / (double)(dataFlashEnd - dataFlashStart) * 100.0);
							if (perc != last_perc)
							{
								LOG.Info(string.Format("{0} - Dump nv data {1}%", target.Name, perc));
								this.UpdateWaitProgress(wait, k, dump_trgs.Count, perc, string.Format("{0} - {1}%", target.Name, perc));
							}
							last_perc = perc;
						}
						streamWriter.Close();
						TimeSpan timeSpan = DateTime.Now - now;
						LOG.Info(string.Format("{0} NvDump (0x{1:X}-0x{2:X}) -> {3} ({4}ms)", new object[]
						{
							target.Name,
							dataFlashStart,
							dataFlashEnd,
							fn,
							(int)timeSpan.TotalMilliseconds
						}));
						summary.AppendLine(string.Format("{0} 0x{1:X}..0x{2:X} -> {3}", new object[]
						{
							target.Name,
							dataFlashStart,
							dataFlashEnd,
							fn
						}));
					}
					catch (Exception exception)
					{
						LOG.Error(target.Name + " - Nv dump failed", exception);
						try
						{
							if (streamWriter != null) {
                                streamWriter.Close();
                            }
						}
						catch
						{
						}
						this.ReportOperationError(wait, target.Name + ": dump failed (" + exception.Message + ")", target.Name + " flash data download error", "Nv dump failed\r\n" + exception.Message);
						return;
					}
				}
				// The summary holds one line per dumped target: its name, its range and the file
				// it was written to.
				this.ReportOperationDone(wait, "Operation completed", "Download OK", string.Format("Download from data flash completed\r\n{0}", summary));
			});
		}
		private void HandleStartFormatRequest()
		{
			if (MessageBox.Show("Are you sure to full erase target data flash?", "Data flash ERASE confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
                return;
            }
			this.FormatStartTime = DateTime.Now;
			// The exclusive lock is taken only after the confirmation, so cancelling never holds
			// it.
			if (!Com3Obj.TryBeginExclusive())
			{
				MessageBox.Show("Another operation is already in progress, please wait.", "Operation in progress", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			OperationWaitDialog wait = this.ShowWaitDialog("Data flash ERASE", "Data flash erase in progress...", "Please wait...");
			Task.Run(delegate
			{
				try
				{
					// Phase 1 starts FORMAT on every target that has a data flash range. The first
					// refusal reports the error and returns, and the finally block still releases
					// the exclusive lock.
					for (int i = 0; i < Net.Targets.Length; i++)
					{
						Target.Settings settings = AppSet.Targets[i];
						if (settings.DataFlashStart != settings.DataFlashEnd)
						{
							byte stat;
							byte prog;
							ReplyResult replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => Net.Targets[i].NvCmd(com, Target.Target.NvCmdType.FORMAT, out stat, out prog), () => { return ReplyResult.OK; });
							if (replyResult != ReplyResult.OK)
							{
								LOG.Error(string.Format("{0} - Unable to start format ({1}), aborting", Net.Targets[i].Name, replyResult));
								this.ReportOperationError(wait, string.Format("{0}: unable to start format ({1})", Net.Targets[i].Name, replyResult), "Data flash ERASE", string.Format("Unable to start format ({0})", replyResult));
								return;
							}
							LOG.Info(Net.Targets[i].Name + " - Data flash ERASE START");
						}
					}
					uint time = 0u;
					// The timeout is configured in seconds and counted in ms: 30 gives 30000 ms,
					// or at most 120 polls of 250 ms.
					uint timeout = AppSet.WorkingDataFlashEraseTimeout * 1000u;
					bool error = false;
					bool timed_out = false;
					// Phase 2 polls every 250 ms until no target reports status 1 (in progress), a
					// query fails, or the WorkingDataFlashEraseTimeout in seconds runs out. Status
					// 3 marks an error. The progress shown is the lowest percentage across
					// targets.
					while (true)
					{
						bool done = true;
						// min_prog starts at 100, so once every target has finished the bar shows
						// 100. Otherwise it shows the slowest target's progress.
						int min_prog = 100;
						StringBuilder status_text = new StringBuilder();
						for (int j = 0; j < Net.Targets.Length; j++)
						{
							Target.Settings settings = AppSet.Targets[j];
							if (settings.DataFlashStart != settings.DataFlashEnd)
							{
								byte stat = 0;
								byte prog = 0;
								ReplyResult replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => Net.Targets[j].NvCmd(com, Target.Target.NvCmdType.QUERY_STATUS, out stat, out prog), () => { return ReplyResult.OK; });
								if (replyResult != ReplyResult.OK)
								{
									LOG.Error(string.Format("{0} - Unable to query format status ({1}), aborting", Net.Targets[j].Name, replyResult));
									error = true;
									// A failed query sets done as well, so the loop ends at once
									// without sleeping and moves to the status-clear phase.
									done = true;
									break;
								}
								if (stat == 1)
								{
									done = false;
									LOG.Info(string.Format("{0} - Data flash ERASE progress {1}%", Net.Targets[j].Name, prog));
									if (prog < min_prog) {
                                        min_prog = prog;
                                    }
									status_text.Append(string.Format("{0} {1}%   ", Net.Targets[j].Name, prog));
								}
								else {
                                    status_text.Append(Net.Targets[j].Name + " " + ((stat == 3) ? "error" : "done") + "   ");
                                }
								if (stat == 3) {
                                    error = true;
                                }
							}
						}
						if (wait != null) {
                            // TrimEnd with an empty character array trims trailing white space,
                            // dropping the spacing after the last target's text.
                            wait.SetProgress(min_prog, status_text.ToString().TrimEnd(new char[0]));
                        }
						if (done)
						{
							break;
						}
						Thread.Sleep(250);
						time += 250u;
						if (time >= timeout)
						{
							LOG.Warning("Data flash format timeout, try to clear FORMAT status");
							timed_out = true;
                            break;
                        }
					}
					// Phase 3 sends CLEAR_STATUS to every target, even after an error or a
					// timeout.
					bool all_status_cleared = true;
					for (int k = 0; k < Net.Targets.Length; k++)
					{
						Target.Settings settings = AppSet.Targets[k];
						if (settings.DataFlashStart != settings.DataFlashEnd)
						{
							byte stat = 0;
							byte prog = 0;
							ReplyResult replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => Net.Targets[k].NvCmd(com, Target.Target.NvCmdType.CLEAR_STATUS, out stat, out prog), () => { return ReplyResult.OK; });
							if (replyResult != ReplyResult.OK)
							{
								LOG.Error(string.Format("{0} - Data flash ERASE: unable to clear status (Err={1})", Net.Targets[k].Name, replyResult));
								all_status_cleared = false;
							}
							else {
                                LOG.Info(string.Format("{0} - Data flash ERASE completed ({1}s)", Net.Targets[k].Name, time / 1000u));
                            }
						}
					}
					// An error outranks a timeout in the reported outcome. Success also requires
					// that every target's status was cleared.
					string outcome = error ? "error" : (timed_out ? "timeout" : "completed");
					bool ok = all_status_cleared && !error && !timed_out;
					if (wait != null)
					{
						wait.SetResult(string.Format("Data flash format {0} ({1}s){2}", outcome, time / 1000u, all_status_cleared ? "" : " - status not cleared"), ok);
						return;
					}
					// With no wait dialog, the result is shown in a message box on the UI thread:
					// an information icon on success, an error icon on a device error, a warning
					// icon otherwise.
					ControlUtils.InvokeIfReq(this, delegate
					{
						string msg = string.Format("Data flash format {0} ({1}s)\r\n{2}", outcome, time / 1000u, all_status_cleared ? "" : "Status not cleared (see log for details)");
						MessageBoxIcon icon;
						if (ok) {
							icon = MessageBoxIcon.Asterisk;
                        } else if (error) {
							icon = MessageBoxIcon.Hand;
                        } else {
                            icon = MessageBoxIcon.Exclamation;
                        }
						MessageBox.Show(msg, "Data flash ERASE", MessageBoxButtons.OK, icon);
					});
				}
				catch (Exception exception)
				{
					LOG.Error("Data flash format failed", exception);
					this.ReportOperationError(wait, "Data flash format failed (" + exception.Message + ")", "Data flash ERASE", "Data flash format failed\r\n" + exception.Message);
				}
				finally
				{
					// Releases the exclusive lock taken before the task started, on every exit
					// path.
					Com3Obj.EndExclusive();
				}
			});
		}
		/// <summary>
		/// Files are chosen and parsed first. Cancelling a dialog stops asking for the remaining
		/// targets but keeps the targets already chosen.
		/// </summary>
		private void HandleRestoreNv()
		{
			List<int> rst_trgs = new List<int>();
			List<string> rst_files = new List<string>();
			List<byte[]> rst_data = new List<byte[]>();
			List<uint> rst_start = new List<uint>();
			List<uint> rst_end = new List<uint>();
			for (int i = 0; i < Net.Targets.Length; i++)
			{
				Target.Target target = Net.Targets[i];
				Target.Settings settings = AppSet.Targets[i];
				if (settings.DataFlashEnd - settings.DataFlashStart < 1u)
				{
					LOG.Info(target.Name + " - Nv Size is 0, skipping");
				}
				else
				{
					OpenFileDialog openFileDialog = new OpenFileDialog();
					openFileDialog.Title = "Dump Restore ...";
					openFileDialog.Filter = "Non-volatile dump (*.txt)|*.txt|Tutti i file (*.*)|*.*";
					openFileDialog.InitialDirectory = Environment.CurrentDirectory;
					if (openFileDialog.ShowDialog() != DialogResult.OK) {
                        break;
                    }
					LOG.Info(target.Name + " - Opening NV file '" + openFileDialog.FileName + "'");
					uint startAdd;
					uint endAdd;
					// ReadDumpFile returns null after logging or showing the reason. That target
					// is then left out, and the loop goes on to ask for the next target's file.
					byte[] memory = this.ReadDumpFile(openFileDialog.FileName, target.Name, out startAdd, out endAdd);
					if (memory != null)
					{
						LOG.Info(target.Name + " - Nv file '" + openFileDialog.FileName + "' loaded");
						rst_trgs.Add(i);
						rst_files.Add(openFileDialog.FileName);
						rst_data.Add(memory);
						rst_start.Add(startAdd);
						rst_end.Add(endAdd);
					}
				}
			}
			if (rst_trgs.Count < 1) {
                return;
            }
			OperationWaitDialog wait = this.ShowWaitDialog("NV memory restore", "Non volatile memory restore in progress...", "Please wait...");
			Task.Run(delegate
			{
				for (int k = 0; k < rst_trgs.Count; k++)
				{
					int index = rst_trgs[k];
					Target.Target target = Net.Targets[index];
					Target.Settings settings = AppSet.Targets[index];
					byte[] memory = rst_data[k];
					uint startAdd = rst_start[k];
					uint endAdd = rst_end[k];
					try
					{
						// DataFlashN sets the block size, as in the dump. packet_size shrinks only
						// for the final block, so the shortening lasts only to the end of this
						// target.
						ushort packet_size = (ushort)settings.DataFlashN;
						byte[] temp_buffer = new byte[packet_size];
						int last_perc = -1;
						// Addresses run from zero, not from startAdd, because the image from
						// ReadDumpFile is indexed by absolute address. Example: a file starting at
						// 0x8000 yields all-0xFF blocks below it, which the empty check then
						// skips.
						for (uint currentAdd = 0u; currentAdd < memory.Length; currentAdd += packet_size)
						{
							// Shortens the final block so the write stops at the inclusive end
							// address read from the file.
							if (currentAdd + packet_size - 1u > endAdd) {
                                packet_size = (ushort)(endAdd - currentAdd + 1u);
                            }
							Array.Copy(memory, currentAdd, temp_buffer, 0L, packet_size);
							// Blocks that are entirely 0xFF are not sent. They are taken as
							// already erased, because gaps in the file image were also filled with
							// 0xFF.
							bool empty = true;
							for (int l = 0; l < packet_size; l++)
							{
								if (temp_buffer[l] != 255)
								{
									empty = false;
									break;
								}
							}
							if (!empty)
							{
								// The block is written at the same absolute address, so every byte
								// returns to the address it was dumped from.
								ReplyResult replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => target.NvRestore(com, currentAdd, packet_size, temp_buffer), () => { return ReplyResult.OK; });
								if (replyResult != ReplyResult.OK)
								{
									LOG.Error(string.Format("{0} - Error restoring Nv flash @0x{1:X} ({2})", target.Name, currentAdd, replyResult));
									this.ReportOperationError(wait, string.Format("{0}: restore error @0x{1:X} ({2})", target.Name, currentAdd, replyResult), target.Name + " restore error", string.Format("Error restoring Nv flash @0x{0:X} ({1})", currentAdd, replyResult));
									return;
								}
								// Progress is measured from the file's first address to its last,
								// so the skipped low blocks do not count toward it.
								int perc = (int)((double)(currentAdd - startAdd) / (double)(endAdd - startAdd) * 100.0);
								if (perc != last_perc)
								{
									LOG.Info(string.Format("{0} - Restore Nv data {1}%", target.Name, perc));
									this.UpdateWaitProgress(wait, k, rst_trgs.Count, perc, string.Format("{0} - {1}%", target.Name, perc));
								}
								last_perc = perc;
							}
						}
						LOG.Info(target.Name + " - Nv restore from '" + rst_files[k] + "' done");
					}
					catch (Exception exception)
					{
						LOG.Error(target.Name + " - Nv restore failed", exception);
						this.ReportOperationError(wait, target.Name + ": restore failed (" + exception.Message + ")", target.Name + " restore error", "Nv restore failed\r\n" + exception.Message);
						return;
					}
				}
				this.ReportOperationDone(wait, "Operation completed", "Restore OK", "Nv restore completed");
			});
		}
		private void UpdateWaitProgress(OperationWaitDialog wait, int trg_i, int trg_n, int percent, string status)
		{
			if (wait == null) {
                return;
            }
			// Overall progress treats every target as an equal share. Target 1 of 2 at 50% shows
			// 75.
			wait.SetProgress((int)(((double)trg_i + (double)percent / 100.0) / (double)trg_n * 100.0), status);
        }
		/// <summary>
		/// With a wait dialog, the short status text is shown there. Without one, the longer
		/// message appears in an error box on the UI thread.
		/// </summary>
		private void ReportOperationError(OperationWaitDialog wait, string status, string caption, string message)
		{
			if (wait != null)
			{
				wait.SetResult(status, false);
				return;
			}
			ControlUtils.InvokeIfReq(this, delegate
			{
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			});
		}
		/// <summary>
		/// Mirrors ReportOperationError, but marks the wait dialog as successful or shows an
		/// information box.
		/// </summary>
		private void ReportOperationDone(OperationWaitDialog wait, string status, string caption, string message)
		{
			if (wait != null)
			{
				wait.SetResult(status, true);
				return;
			}
			ControlUtils.InvokeIfReq(this, delegate
			{
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			});
		}
		/// <summary>
		/// Parses a dump written by HandleDumpNv back into one byte image indexed by absolute
		/// address. Returns null and logs or shows the reason on any open, parse or empty-file
		/// failure. Start and end come from the first and last data lines, so lines are expected in
		/// ascending address order.
		/// </summary>
		private byte[] ReadDumpFile(string filename, string t_name, out uint start_address, out uint end_address)
		{
			start_address = 0u;
			end_address = 0u;
			StreamReader streamReader;
			try
			{
				// The file is read as UTF-8. An open failure shows a message box, while parse
				// failures further down are only logged.
				streamReader = new StreamReader(filename, Encoding.UTF8);
			}
			catch
			{
				MessageBox.Show("Unable to open file " + filename, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return null;
			}
			uint line_no = 0u;
			List<StatusViewer2.NvDataChunk> chunks = new List<StatusViewer2.NvDataChunk>();
			for (;;)
			{
				string line = streamReader.ReadLine();
				if (line == null) {
                    break;
                }
				line_no += 1u;
				// Lines starting with '#' are header comments, and lines shorter than an
				// eight-digit address are skipped.
				if (line.Length >= 8 && line[0] != '#')
				{
					// A line such as "0000ff00 - 11223344 55667788" splits on ' ' and '-' into the
					// address, two empty fields and then the data words. That is why three fields
					// are dropped from the count and each remaining field holds four bytes.
					string[] fields = line.Split(new char[]
					{
						' ',
						'-'
					});
					// Each data field gives four bytes. A standard dump line has 16 bytes in four
					// words, so seven fields in all. A trailing space would leave an empty last
					// field, which fails to parse and rejects the whole file.
					StatusViewer2.NvDataChunk chunk = new StatusViewer2.NvDataChunk((uint)((fields.Length - 3) * 4));
					if (!uint.TryParse(fields[0], NumberStyles.HexNumber, null, out chunk.Address))
					{
						LOG.Error(string.Format("{0} - Error in '{1}' @line {2}: unable to parse address", t_name, filename, line_no));
						return null;
					}
					for (int i = 0; i < fields.Length - 3; i++)
					{
						uint word;
						if (!uint.TryParse(fields[i + 3], NumberStyles.HexNumber, null, out word))
						{
							LOG.Error(string.Format("{0} - Error in '{1}' @line {2}: unable to parse data field n.{3}", new object[]
							{
								t_name,
								filename,
								line_no,
								i + 1
							}));
							return null;
						}
						// Each hex word is unpacked big-endian, so "11223344" becomes 11 22 33 44,
						// the same order in which the dump printed the bytes.
						chunk.Data[i * 4] = (byte)(word >> 24 & 255u);
						chunk.Data[i * 4 + 1] = (byte)(word >> 16 & 255u);
						chunk.Data[i * 4 + 2] = (byte)(word >> 8 & 255u);
						chunk.Data[i * 4 + 3] = (byte)(word & 255u);
					}
					chunks.Add(chunk);
				}
			}
			streamReader.Close();
			if (chunks.Count == 0)
			{
				LOG.Error(string.Format("{0} - No data found in '{1}'", t_name, filename));
				return null;
			}
			// The start address comes from the first data line, not from the smallest address in
			// the file.
			start_address = chunks[0].Address;
			StatusViewer2.NvDataChunk last = chunks[chunks.Count - 1];
			// The end address is inclusive. A last chunk at 0x100 with 16 bytes gives an end of
			// 0x10F.
			end_address = (uint)(last.Address + last.Data.Length - 1);
			// The image starts at address zero rather than at start_address, so its length is
			// end_address + 1. Gaps between chunks stay 0xFF.
			byte[] flashdump = new byte[(int)end_address + 1];
			for (int j = 0; j < flashdump.Length; j++) {
                flashdump[j] = 255;
            }
			for (int k = 0; k < chunks.Count; k++)
			{
				StatusViewer2.NvDataChunk chunk = chunks[k];
				for (int l = 0; l < chunk.Data.Length; l++) {
                    // Each chunk is copied to its own address. If two lines cover the same
                    // address, the later line's bytes win.
                    flashdump[(int)(chunk.Address + l)] = chunk.Data[l];
                }
			}
			return flashdump;
		}
		private void HandleClearRtInfoRequest()
		{
			// The clear runs on a worker with no dialog. The first refusal stops the remaining
			// targets, and all results go only to the log.
			Task.Run(delegate
			{
				try
				{
					for (int i = 0; i < Net.Targets.Length; i++)
					{
						Target.Target target = Net.Targets[i];
						ReplyResult replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => target.TargetCmd(com, Target.Target.TargetCmdType.CLEAR_RT_INFO), () => { return ReplyResult.OK; });
						if (replyResult != ReplyResult.OK)
						{
							LOG.Error(string.Format("{0} - Rt Info clear problem (Err={1})", target.Name, replyResult));
							break;
						}
						LOG.Info(target.Name + " - Rt Info cleared");
					}
				}
				catch (Exception exception)
				{
					LOG.Error("Clear Rt Info failed", exception);
				}
			});
		}
		private void HandleRebootRequest(bool stay)
		{
			// The setting is read once on the UI thread, so the confirmation text and the command
			// both use the same value.
			bool use_gobtl = AppSet.WorkingUseGoBoot;
			// The warning text depends on WorkingUseGoBoot: without it, going to the bootloader is
			// presented as invalidating the current firmware.
			if (stay)
			{
				if (!use_gobtl)
				{
					if (MessageBox.Show("Go bootloader function will invalidate current firmware.\r\nA new software download will be required in order to get device operational again.\r\n\r\nARE YOU SURE TO CONTINUE ?", "Device software will be lost", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes) {
                        return;
                    }
				}
				else if (MessageBox.Show("Go bootloader function will stop communication with target.\r\nDevice will require to be switched OFF and ON in order to get operational again.\r\n\r\nCONTINUE ?", "Switch to bootloader state?", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes) {
                    return;
                }
			}
			else if (MessageBox.Show("Device is about to be restarted, continue?", "Reboot device?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
                return;
            }
			// Reboot and go-bootloader hold the exclusive lock from here until the task ends.
			if (!Com3Obj.TryBeginExclusive())
			{
				MessageBox.Show("Another operation is already in progress, please wait.", "Operation in progress", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			Task.Run(delegate
			{
				try
				{
					// Net.Reboot gets the stay and go-bootloader flags. When the exchange is not
					// run, the fallback logs an offline request and yields ERROR_CHANNEL.
					ReplyResult replyResult = Com3Obj.ExecLockedEx<ReplyResult>((ComV3 com) => Net.Reboot(com, stay, use_gobtl, -1, false, 0), () =>
					{
						LOG.Error(Net.Name + " - reboot requested while offline");
						return ReplyResult.ERROR_CHANNEL;
					});
					// A refused reboot returns quietly. The finally block still releases the
					// exclusive lock, and nothing is disconnected.
					if (replyResult != ReplyResult.OK) {
                            return;
                        }
					// The link is dropped before the target goes away. For a plain reboot, the
					// root is disabled while the code waits for the restart and retries the
					// connection WorkingReinitNTry times at a 1000 ms interval.
					this.Root.Disconnect();
					if (stay)
					{
						LOG.Info(Net.Name + " - Go BTL OK, communication will timeout");
					}
					else
					{
						this.Root.SetEnable(false);
						Net.WaitForRestart(null);
						this.Root.ConnectRetry(AppSet.WorkingReinitNTry, 1000);
						this.Root.SetEnable(true);
					}
				}
				catch (Exception ex)
				{
					LOG.Error(Net.Name + " - Reboot failed", ex);
					ControlUtils.InvokeIfReq(this, delegate
					{
						MessageBox.Show("Reboot command failed\r\n" + ex.Message, "Reboot error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					});
				}
				finally
				{
					Com3Obj.EndExclusive();
				}
			});
		}
		private void HandlePresetRequest(StatusDataFormat fmt)
		{
			try
			{
				// The preset form is opened modally inside the locked call and gets the same ComV3
				// instance for its whole lifetime. When the exchange is not run, the fallback just
				// returns true without opening the form.
				Com3Obj.ExecLockedEx<bool>((ComV3 com) =>
				{
					StatusPresetForm statusPresetForm = new StatusPresetForm(AppSet, Net, -1, com, Desc, Language, fmt);
					statusPresetForm.ShowDialog();
					return true;
				}, () => { return true; });
			}
			catch (Exception exception)
			{
				LOG.Error("Opening PresetDataForm failed", exception); MessageBox.Show("Unable to open preset window\r\n" + exception.Message, "Cannot preset", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		private void HandleSetRtcRequest()
		{
			// The RTC form is shown in the same way as the preset form, inside the locked call,
			// with the form opened modally.
			Com3Obj.ExecLockedEx<bool>((ComV3 com) =>
			{
				RtcPresetForm rtcPresetForm = new RtcPresetForm(AppSet, Net, -1, com);
				rtcPresetForm.ShowDialog();
				return true;
			}, () => { return true; });
		}
		private void HandleStatusDataSaveRequest()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			// The default name carries a timestamp in yyMMdd_HHmmss form, so repeated saves do not
			// overwrite each other by default.
			saveFileDialog.FileName = "StatusData-" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".sd3";
			saveFileDialog.Filter = "StatusData (*.sd3)|*.sd3|All files (*.*)|*.*";
			saveFileDialog.Title = "Save status data to file";
			saveFileDialog.InitialDirectory = Environment.CurrentDirectory;
			if (saveFileDialog.ShowDialog() != DialogResult.OK) {
                return;
            }
			string filename = saveFileDialog.FileName;
			try
			{
				// The network's current status is captured with NetStatusData.CreateFromNetwork
				// and written as indented XML. Both using blocks close the file even when
				// serialisation throws.
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(NetStatusData));
				using (StreamWriter streamWriter = new StreamWriter(filename))
				{
					XmlWriterSettings settings = new XmlWriterSettings
					{
						Indent = true
					};
					using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, settings))
					{
						NetStatusData o = NetStatusData.CreateFromNetwork(Net);
						xmlSerializer.Serialize(xmlWriter, o);
					}
				}
				LOG.Info("Status data saved to " + filename);
			}
			catch (Exception exception)
			{
				LOG.Error("Cannot save status data to " + filename + ": " + exception.Message);
				MessageBox.Show("Unable to save data to " + filename + "\r\n" + exception.Message, "Cannot save data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		private void HandleStatusDataLoadRequest()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "StatusData (*.sd3)|*.sd3|All files (*.*)|*.*";
			openFileDialog.Title = "Load status data from file";
			openFileDialog.InitialDirectory = Environment.CurrentDirectory;
			if (openFileDialog.ShowDialog() != DialogResult.OK) {
                return;
            }
			string filename = openFileDialog.FileName;
			NetStatusData nsd = null;
			try
			{
				// The file is fully deserialised before any form opens. A read or format error
				// shows a message and returns, so the preset form never sees partial data.
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(NetStatusData));
				using (StreamReader streamReader = new StreamReader(filename))
				{
					using (XmlReader xmlReader = XmlReader.Create(streamReader))
					{
						nsd = (NetStatusData)xmlSerializer.Deserialize(xmlReader);
					}
				}
				LOG.Info("Status data loaded from " + filename);
			}
			catch (Exception exception)
			{
				LOG.Error("Cannot read status data from " + filename + ": " + exception.Message);
				MessageBox.Show("Unable to load data from " + filename + "\r\n" + exception.Message, "Cannot load data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			try
			{
				// Here the form runs under ExecUnderLock, which has no offline fallback, unlike
				// the preset entry points.
				Com3Obj.ExecUnderLock<bool>((ComV3 com) =>
				{
					StatusPresetForm statusPresetForm = new StatusPresetForm(AppSet, Net, -1, com, Desc, Language, StatusDataFormat.StatusData, nsd);
					statusPresetForm.ShowDialog();
					return true;
				});
			}
			catch (Exception exception)
			{
				LOG.Error("Cannot open preset status data: " + exception.Message); MessageBox.Show("Unable to open preset form\r\n" + exception.Message, "Cannot load data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// One parsed dump line: its start address and the bytes it carries. The data length is
		/// fixed when the chunk is created, from the number of fields.
		/// </summary>
		private class NvDataChunk
		{
			public NvDataChunk(uint len)
			{
				this.Data = new byte[(int)len];
			}
			public uint Address;
			public byte[] Data;
		}
		/// <summary>
		/// Starts at -1, below any real count, because NodeCount returns at least 1. The first
		/// refresh therefore always requests a splitter fit.
		/// </summary>
		private int FittedNodeCount = -1;
    }
