/*
 * A status panel for one target or for all targets of a network, built from three WinForms views:
 * a tree of per-target status lines, a grid of decoded status-data fields, and a table of task
 * run-time figures. Toolbar and context-menu clicks only raise request flags. UpdateViewer, called
 * with the ComV3 connection, runs the handler for each raised flag in a fixed order and then calls
 * RefreshGui. RefreshGui rebuilds the tree, grid and task table from Net.Targets and from the
 * descriptions in Desc, which is indexed by target and language. It also shows or hides each
 * action according to the user level the target reports. A negative TargetN selects the
 * all-targets layout, and several loops also test AppSet.ProjectFuseTargets. The constructor
 * creates the tree roots and task rows once, and later refreshes fill them in place by position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.IO;
using Norlania.Com;
using Communication;
using Target;
using Norlania.Properties;
using System.Xml.Serialization;
using System.Xml;
using System.Drawing;

namespace Norlania {
	/// <summary>
	/// The request flags are written by click handlers and read by UpdateViewer. SetupSplitters and
	/// FittedNodeCount keep the splitter layout in step with the size of the status tree. Several
	/// loops rely on Net.Targets, AppSet.Targets and the first dimension of Desc being indexed by
	/// the same target number.
	/// </summary>
	public class StatusViewer : Viewer {
		/// <summary>
		/// desc is indexed [target, language] and lang selects the second index for every lookup in
		/// this class. The root nodes and task rows made here must exist before RefreshGui runs,
		/// because RefreshGui reads StatusTV.Nodes[0] and TaskView rows by index.
		/// </summary>
		public StatusViewer(MainForm root, StatusDescription[,] desc, int target_n, int lang) : base(root, target_n) {
			this.InitializeComponent();
			this.Dock = DockStyle.Fill;
			this.Desc = desc;
			this.Language = lang;
			// The image order is fixed because RefreshTargetStatus uses these positions as
			// ImageIndex values: 0 ok, 1 offline, 2 settings (root and OEM lines), 3 parameters, 5
			// alarm, 7 user level, 8 RTC.
			this.StatusTV.ImageList = new ImageList();
			this.StatusTV.ImageList.ColorDepth = ColorDepth.Depth16Bit;
			this.StatusTV.ImageList.Images.Add(Resources.SmallOk);
			this.StatusTV.ImageList.Images.Add(Resources.SmallKo);
			this.StatusTV.ImageList.Images.Add(Resources.Settings);
			this.StatusTV.ImageList.Images.Add(Resources.Parameters);
			this.StatusTV.ImageList.Images.Add(Resources.DataView);
			this.StatusTV.ImageList.Images.Add(Resources.FaultList);
			this.StatusTV.ImageList.Images.Add(Resources.EventList);
			this.StatusTV.ImageList.Images.Add(Resources.User);
			this.StatusTV.ImageList.Images.Add(Resources.Rtc);
			// hide collapsing frame on left of node
			this.StatusTV.BeforeCollapse += delegate(object sender, TreeViewCancelEventArgs e) {
				e.Cancel = true;
			};

			this.StatusTV.ShowPlusMinus = false;
			this.StatusTV.Font = SystemFonts.MessageBoxFont;
			// Item height is raised by half, e.g. 16 px becomes 24 px. StatusTreeHeight uses this
			// value to size the top splitter.
			this.StatusTV.ItemHeight = (int)((this.StatusTV.ItemHeight) * 1.5);

			// The RTC item stays hidden until RefreshGui has checked both the RTC format setting
			// and the user level.
			this.SetRtcMenuItem.Visible = false;
			for (int n = 0; n < Net.Targets.Length; n++) {
				// A negative TargetN means the viewer shows every target, one root node each;
				// otherwise only the chosen target is shown, as the single root node.
				if ((this.TargetN < 0) || (n == this.TargetN)) {
					// The Tag holds the target object. The user alarm and user event handlers
					// climb from the selected line to its root and read this Tag to choose a
					// target.
					System.Windows.Forms.TreeNode tn = new System.Windows.Forms.TreeNode(Net.Targets[n].Name);
					tn.Tag = Net.Targets[n];
					// Roots use image 2. Detail lines get their own images later, from
					// RefreshTargetStatus.
					tn.ImageIndex = tn.SelectedImageIndex = 2;
					this.StatusTV.Nodes.Add(tn);
				}
			}

			// Rows are cleared so that TaskView holds only the rows built below. RefreshTaskInfo
			// then indexes those rows from 0 by position.
			this.TaskView.Rows.Clear();
			this.TaskView.Font = SystemFonts.MessageBoxFont;
			for (int n = 0; n < AppSet.Targets.Length; n++) {
				// Task rows are created once, in target order, and RefreshTaskInfo later fills
				// them by position. Both loops must use the same filter and order.
				if (AppSet.ProjectFuseTargets || (this.TargetN == n)) {
					// The settings give the task names and the configured deadlines. The deadline
					// feeds the Deadline column until a read of version 2 run-time info replaces
					// it.
					Target.Settings settings = AppSet.Targets[n];
					for (int tn = 0; tn < settings.TaskNames.Length; tn++) {
						// Each row has five cells, one for each designer column: task, deadline,
						// last run, max run, and stack.
						var row = new object[] { "", "", "", "", "" };
						// Row label is "<target>_<task>:<name>", e.g. "0_2:Control" for the third
						// task of target 0.
						row[0] = n.ToString() + "_" + tn.ToString() + ":" + settings.TaskNames[tn];
						// A deadline at or below zero shows "N/A" through FormatTaskPeriod.
						row[1] = this.FormatTaskPeriod(settings.TaskDeadlines[tn]);
						this.TaskView.Rows.Add(row);
					}
				}
			}
			// Sorting is disabled so that the on-screen row order cannot drift away from the row
			// positions RefreshTaskInfo writes to.
			for (int col = 0; col < this.TaskView.Columns.Count; col++) {
				this.TaskView.Columns[col].SortMode = DataGridViewColumnSortMode.NotSortable;
			}

			this.StatusDataGrid.Font = SystemFonts.MessageBoxFont;
		}

		//
		// GUI Refresh
		//

		public override void ResumeCom(ComV3 mcom) {
			// RestoreNvRequest, RebootReq, GoBtlReq, the preset flags and the save/load flags are
			// not reset here, so requests made before suspension still run on the next update.
			this.DumpNvRequest = false;
			// Clearing UpdateInProgress reopens UpdateViewer, which returns at once while this
			// flag is true.
			this.FormatNvRequest = false;
			this.UpdateInProgress = false;
			this.SetAlarmRequest = false;
			this.ClrAlarmRequest = false;
			this.SetEventRequest = false;
			this.ClrRtInfo = false;
			// Forces the splitter layout to be recomputed over the next three refreshes after
			// communication resumes.
			this.SetupSplitters = 3;
			// This first refresh runs without handling any requests, so that the panel shows
			// current data as soon as communication resumes.
			this.RefreshGui(mcom);
		}

		/// <summary>
		/// Nothing is torn down on suspension. Request flags and layout state stay as they are
		/// until ResumeCom.
		/// </summary>
		public override void SuspendCom() {
		}

		public override void UpdateViewer(ComV3 mcom) {
			//control to avoid async updateViewer calls
			if (this.UpdateInProgress) return;
			// The handlers below pump messages through Application.DoEvents and modal dialogs, so
			// a nested UpdateViewer call can arrive during a pass. While this flag is set, such a
			// call returns without doing anything.
			this.UpdateInProgress = true;

			// Each request flag is cleared before its handler runs, so a click that arrives during
			// the handler queues one more run instead of being lost. Handlers run in this fixed
			// order within one pass.
			if (this.FormatNvRequest) { this.FormatNvRequest = false; this.HandleStartFormatRequest(mcom); }
			if (this.DumpNvRequest) { this.DumpNvRequest = false; this.HandleDumpNv(mcom); }
			if (this.RestoreNvRequest) { this.RestoreNvRequest = false; this.HandleRestoreNv(mcom); }
			if (this.ClrAlarmRequest) { this.ClrAlarmRequest = false; this.HandleClrAlarmsRequest(mcom); }
			if (this.SetAlarmRequest) { this.SetAlarmRequest = false; this.HandleSetAlarmRequest(mcom); }
			if (this.SetEventRequest) { this.SetEventRequest = false; this.HandleSetEventRequest(mcom); }
			if (this.ClrRtInfo) { this.ClrRtInfo = false; this.HandleClearRtInfoRequest(mcom); }
			// Reboot and go-bootloader share one handler. The second argument selects staying in
			// the bootloader.
			if (this.RebootReq) { this.RebootReq = false; this.HandleRebootRequest(mcom, false); }
			if (this.GoBtlReq) { this.GoBtlReq = false; this.HandleRebootRequest(mcom, true); }
			// Status and OEM presets open the same preset form and differ only in the data format
			// passed.
			if (this.PresetStatusReq) { this.PresetStatusReq = false; this.HandlePresetRequest(mcom, StatusDataFormat.StatusData); }
			if (this.PresetOemReq) { this.PresetOemReq = false; this.HandlePresetRequest(mcom, StatusDataFormat.OemData); }
			if (this.PresetRtcReq) { this.PresetRtcReq = false; this.HandleSetRtcRequest(mcom); }
			if (this.StatusDataSaveReq) { this.StatusDataSaveReq = false; this.HandleStatusDataSaveRequest(mcom); }
			if (this.StatusDataLoadReq) { this.StatusDataLoadReq = false; this.HandleStatusDataLoadRequest(mcom); }

			// The refresh runs after the handlers, so the results of a reboot, clear or preset can
			// show in the same pass.
			this.RefreshGui(mcom);

			this.UpdateInProgress = false;
		}

		/// <summary>
		/// Returns the toolbar built in InitializeComponent. The visibility changes RefreshGui
		/// makes on its items therefore show wherever this toolbar is placed.
		/// </summary>
		public override ToolStrip ViewerToolBar {
			get {
				return this.ViewerTS;
			}
		}

		#region Designer Controls

		private Norlania.BufferedTreeView StatusTV;
		private ToolStrip ViewerTS;
		private ToolStripSeparator toolStripSeparator1;
		/// <summary>
		/// The request flags from here to StatusDataLoadReq are set to true by click handlers and
		/// set back to false by UpdateViewer just before their handler runs.
		/// </summary>
		private bool DumpNvRequest = false;
		private bool FormatNvRequest = false;
		private bool RestoreNvRequest = false;
		private bool RebootReq = false;
		private bool GoBtlReq = false;
		private bool PresetStatusReq = false;
		private bool PresetRtcReq = false;
		private bool PresetOemReq = false;
		private bool StatusDataSaveReq = false;
		private bool StatusDataLoadReq = false;
		private DateTime FormatStartTime;
		private ToolStripSplitButton DataFlashButton;
		private ToolStripMenuItem DumpButton;
		private ToolStripMenuItem RestoreButton;
		private ToolStripSeparator DataFlashSeparator;
		private ToolStripMenuItem FormatButton;
		private ToolStripSplitButton AlarmButton;
		private ToolStripMenuItem UserAlrButton;
		private ToolStripMenuItem UserEvtButton;
		private ToolStripSeparator AlarmSeparator;
		private ToolStripMenuItem ClrAlrButton;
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
		private ToolStripSplitButton UtilButton;
		private ToolStripMenuItem RebootButton;
		private ToolStripMenuItem GoBtlButton;
		private ToolStripMenuItem ClearRtInfoButton;
		private ToolStripSeparator UtilSeparator;
		#endregion

		#region Form Code
		/// <summary>
		/// Creates and wires the controls. The toolbar sits on top. VertSplit holds HorizSplit
		/// (tree above the status grid) in its first panel and the task table in its second. The
		/// status grid and the task table each carry their own context menu. Both split containers
		/// fix Panel1, so Panel1 keeps its size when the control is resized and Panel2 takes up the
		/// change. RefreshGui later sets both splitter distances from content size.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusViewer));
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			this.StatusTV = new Norlania.BufferedTreeView();
			this.ViewerTS = new System.Windows.Forms.ToolStrip();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.AlarmButton = new System.Windows.Forms.ToolStripSplitButton();
			this.UserAlrButton = new System.Windows.Forms.ToolStripMenuItem();
			this.UserEvtButton = new System.Windows.Forms.ToolStripMenuItem();
			this.AlarmSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.ClrAlrButton = new System.Windows.Forms.ToolStripMenuItem();
			this.DataFlashButton = new System.Windows.Forms.ToolStripSplitButton();
			this.StatusPresetToolBtn = new System.Windows.Forms.ToolStripMenuItem();
			this.OemPresetToolBtn = new System.Windows.Forms.ToolStripMenuItem();
			this.DumpButton = new System.Windows.Forms.ToolStripMenuItem();
			this.RestoreButton = new System.Windows.Forms.ToolStripMenuItem();
			this.DataFlashSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.FormatButton = new System.Windows.Forms.ToolStripMenuItem();
			this.UtilButton = new System.Windows.Forms.ToolStripSplitButton();
			this.SetRtcMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ClearRtInfoButton = new System.Windows.Forms.ToolStripMenuItem();
			this.UtilSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.RebootButton = new System.Windows.Forms.ToolStripMenuItem();
			this.GoBtlButton = new System.Windows.Forms.ToolStripMenuItem();
			this.VertSplit = new System.Windows.Forms.SplitContainer();
			this.HorizSplit = new System.Windows.Forms.SplitContainer();
			this.StatusDataGrid = new System.Windows.Forms.DataGridView();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StatusMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.StatusDataMenuHead = new System.Windows.Forms.ToolStripMenuItem();
			this.StatusDataMenuSep = new System.Windows.Forms.ToolStripSeparator();
			this.StatusPresetButton = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loadFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TaskView = new System.Windows.Forms.DataGridView();
			this.TaskColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.DeadlineColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.TRunColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.TRunMaxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StackColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.RtInfoMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.RtinfoHead = new System.Windows.Forms.ToolStripMenuItem();
			this.RtinfoSep = new System.Windows.Forms.ToolStripSeparator();
			this.ClearRtInfoBtn = new System.Windows.Forms.ToolStripMenuItem();
			this.ViewerTS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.VertSplit)).BeginInit();
			this.VertSplit.Panel1.SuspendLayout();
			this.VertSplit.Panel2.SuspendLayout();
			this.VertSplit.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.HorizSplit)).BeginInit();
			this.HorizSplit.Panel1.SuspendLayout();
			this.HorizSplit.Panel2.SuspendLayout();
			this.HorizSplit.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.StatusDataGrid)).BeginInit();
			this.StatusMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.TaskView)).BeginInit();
			this.RtInfoMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// StatusTV
			// 
			this.StatusTV.BackColor = System.Drawing.SystemColors.Control;
			this.StatusTV.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.StatusTV.Dock = System.Windows.Forms.DockStyle.Fill;
			this.StatusTV.Location = new System.Drawing.Point(0, 0);
			this.StatusTV.Name = "StatusTV";
			this.StatusTV.ShowRootLines = false;
			this.StatusTV.Size = new System.Drawing.Size(366, 75);
			this.StatusTV.TabIndex = 0;
			this.StatusTV.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.StatusTV_BeforeSelect);
			this.StatusTV.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.StatusTV_AfterSelect);
			// 
			// ViewerTS
			// 
			this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.AlarmButton,
            this.DataFlashButton,
            this.UtilButton});
			this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
			this.ViewerTS.Location = new System.Drawing.Point(0, 0);
			this.ViewerTS.Name = "ViewerTS";
			this.ViewerTS.Size = new System.Drawing.Size(366, 27);
			this.ViewerTS.TabIndex = 2;
			this.ViewerTS.Text = "toolStrip1";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
			// 
			// AlarmButton
			// 
			this.AlarmButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.UserAlrButton,
            this.UserEvtButton,
            this.AlarmSeparator,
            this.ClrAlrButton});
			this.AlarmButton.Image = global::Norlania.Properties.Resources.Parameters;
			this.AlarmButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.AlarmButton.Name = "AlarmButton";
			this.AlarmButton.Size = new System.Drawing.Size(80, 24);
			this.AlarmButton.Text = "&Alarms";
			this.AlarmButton.ButtonClick += new System.EventHandler(this.AlarmButton_ButtonClick);
			// 
			// UserAlrButton
			// 
			this.UserAlrButton.Image = global::Norlania.Properties.Resources.FaultList;
			this.UserAlrButton.Name = "UserAlrButton";
			this.UserAlrButton.Size = new System.Drawing.Size(139, 22);
			this.UserAlrButton.Text = "USER &Alarm";
			this.UserAlrButton.Click += new System.EventHandler(this.UserAlrButton_Click);
			// 
			// UserEvtButton
			// 
			this.UserEvtButton.Image = global::Norlania.Properties.Resources.EventList;
			this.UserEvtButton.Name = "UserEvtButton";
			this.UserEvtButton.Size = new System.Drawing.Size(139, 22);
			this.UserEvtButton.Text = "USER &Event";
			this.UserEvtButton.Click += new System.EventHandler(this.UserEvtButton_Click);
			// 
			// AlarmSeparator
			// 
			this.AlarmSeparator.Name = "AlarmSeparator";
			this.AlarmSeparator.Size = new System.Drawing.Size(136, 6);
			// 
			// ClrAlrButton
			// 
			this.ClrAlrButton.Image = global::Norlania.Properties.Resources.Clear;
			this.ClrAlrButton.Name = "ClrAlrButton";
			this.ClrAlrButton.Size = new System.Drawing.Size(139, 22);
			this.ClrAlrButton.Text = "&Clear alarms";
			this.ClrAlrButton.Click += new System.EventHandler(this.ClrAlrButton_Click);
			// 
			// DataFlashButton
			// 
			this.DataFlashButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.DataFlashButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusPresetToolBtn,
            this.OemPresetToolBtn,
            this.DumpButton,
            this.RestoreButton,
            this.DataFlashSeparator,
            this.FormatButton});
			this.DataFlashButton.Image = global::Norlania.Properties.Resources.Service;
			this.DataFlashButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.DataFlashButton.Name = "DataFlashButton";
			this.DataFlashButton.Size = new System.Drawing.Size(97, 24);
			this.DataFlashButton.Text = "Data &Flash";
			this.DataFlashButton.ButtonClick += new System.EventHandler(this.DataFlashButton_ButtonClick);
			// 
			// StatusPresetToolBtn
			// 
			this.StatusPresetToolBtn.Image = global::Norlania.Properties.Resources.Sort;
			this.StatusPresetToolBtn.Name = "StatusPresetToolBtn";
			this.StatusPresetToolBtn.Size = new System.Drawing.Size(153, 22);
			this.StatusPresetToolBtn.Text = "Preset Status ...";
			this.StatusPresetToolBtn.Click += new System.EventHandler(this.StatusPresetToolBtn_Click);
			// 
			// OemPresetToolBtn
			// 
			this.OemPresetToolBtn.Image = global::Norlania.Properties.Resources.Chip;
			this.OemPresetToolBtn.Name = "OemPresetToolBtn";
			this.OemPresetToolBtn.Size = new System.Drawing.Size(153, 22);
			this.OemPresetToolBtn.Text = "Preset OEM ...";
			this.OemPresetToolBtn.Click += new System.EventHandler(this.OemPresetToolBtn_Click);
			// 
			// DumpButton
			// 
			this.DumpButton.Image = global::Norlania.Properties.Resources.Save;
			this.DumpButton.Name = "DumpButton";
			this.DumpButton.Size = new System.Drawing.Size(153, 22);
			this.DumpButton.Text = "&Dump";
			this.DumpButton.Click += new System.EventHandler(this.DumpButton_Click);
			// 
			// RestoreButton
			// 
			this.RestoreButton.Image = global::Norlania.Properties.Resources.Service;
			this.RestoreButton.Name = "RestoreButton";
			this.RestoreButton.Size = new System.Drawing.Size(153, 22);
			this.RestoreButton.Text = "&Restore";
			this.RestoreButton.Click += new System.EventHandler(this.RestoreButton_Click);
			// 
			// DataFlashSeparator
			// 
			this.DataFlashSeparator.Name = "DataFlashSeparator";
			this.DataFlashSeparator.Size = new System.Drawing.Size(150, 6);
			// 
			// FormatButton
			// 
			this.FormatButton.Image = global::Norlania.Properties.Resources.Clear;
			this.FormatButton.Name = "FormatButton";
			this.FormatButton.Size = new System.Drawing.Size(153, 22);
			this.FormatButton.Text = "&Erase all";
			this.FormatButton.Click += new System.EventHandler(this.FormatButton_Click);
			// 
			// UtilButton
			// 
			this.UtilButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SetRtcMenuItem,
            this.ClearRtInfoButton,
            this.UtilSeparator,
            this.RebootButton,
            this.GoBtlButton});
			this.UtilButton.Image = global::Norlania.Properties.Resources.Service;
			this.UtilButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.UtilButton.Name = "UtilButton";
			this.UtilButton.Size = new System.Drawing.Size(74, 24);
			this.UtilButton.Text = "Utility";
			this.UtilButton.Click += new System.EventHandler(this.UtilButton_Click);
			// 
			// SetRtcMenuItem
			// 
			this.SetRtcMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("SetRtcMenuItem.Image")));
			this.SetRtcMenuItem.Name = "SetRtcMenuItem";
			this.SetRtcMenuItem.Size = new System.Drawing.Size(150, 22);
			this.SetRtcMenuItem.Text = "Set RTC";
			this.SetRtcMenuItem.Click += new System.EventHandler(this.SetRtcMenuItem_Click);
			// 
			// ClearRtInfoButton
			// 
			this.ClearRtInfoButton.Image = global::Norlania.Properties.Resources.Clear;
			this.ClearRtInfoButton.Name = "ClearRtInfoButton";
			this.ClearRtInfoButton.Size = new System.Drawing.Size(150, 22);
			this.ClearRtInfoButton.Text = "Clear RT Info";
			this.ClearRtInfoButton.Click += new System.EventHandler(this.ClearRtInfoButton_Click);
			// 
			// UtilSeparator
			// 
			this.UtilSeparator.Name = "UtilSeparator";
			this.UtilSeparator.Size = new System.Drawing.Size(147, 6);
			// 
			// RebootButton
			// 
			this.RebootButton.Image = global::Norlania.Properties.Resources.Refresh2;
			this.RebootButton.Name = "RebootButton";
			this.RebootButton.Size = new System.Drawing.Size(150, 22);
			this.RebootButton.Text = "Re&boot";
			this.RebootButton.Click += new System.EventHandler(this.RebootButton_Click);
			// 
			// GoBtlButton
			// 
			this.GoBtlButton.Image = global::Norlania.Properties.Resources.Stop;
			this.GoBtlButton.Name = "GoBtlButton";
			this.GoBtlButton.Size = new System.Drawing.Size(150, 22);
			this.GoBtlButton.Text = "Go bootloader";
			this.GoBtlButton.Click += new System.EventHandler(this.GoBtlButton_Click);
			// 
			// VertSplit
			// 
			this.VertSplit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.VertSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.VertSplit.Location = new System.Drawing.Point(0, 27);
			this.VertSplit.Name = "VertSplit";
			this.VertSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// VertSplit.Panel1
			// 
			this.VertSplit.Panel1.Controls.Add(this.HorizSplit);
			// 
			// VertSplit.Panel2
			// 
			this.VertSplit.Panel2.Controls.Add(this.TaskView);
			this.VertSplit.Size = new System.Drawing.Size(366, 253);
			this.VertSplit.SplitterDistance = 150;
			this.VertSplit.TabIndex = 3;
			// 
			// HorizSplit
			// 
			this.HorizSplit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.HorizSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.HorizSplit.Location = new System.Drawing.Point(0, 0);
			this.HorizSplit.Name = "HorizSplit";
			this.HorizSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// HorizSplit.Panel1
			// 
			this.HorizSplit.Panel1.Controls.Add(this.StatusTV);
			// 
			// HorizSplit.Panel2
			// 
			this.HorizSplit.Panel2.Controls.Add(this.StatusDataGrid);
			this.HorizSplit.Size = new System.Drawing.Size(366, 150);
			this.HorizSplit.SplitterDistance = 75;
			this.HorizSplit.TabIndex = 1;
			// 
			// StatusDataGrid
			// 
			this.StatusDataGrid.AllowUserToAddRows = false;
			this.StatusDataGrid.AllowUserToDeleteRows = false;
			this.StatusDataGrid.AllowUserToResizeColumns = false;
			this.StatusDataGrid.AllowUserToResizeRows = false;
			this.StatusDataGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.StatusDataGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.StatusDataGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.StatusDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.StatusDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
			this.StatusDataGrid.ContextMenuStrip = this.StatusMenuStrip;
			this.StatusDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.StatusDataGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.StatusDataGrid.GridColor = System.Drawing.SystemColors.Control;
			this.StatusDataGrid.Location = new System.Drawing.Point(0, 0);
			this.StatusDataGrid.Name = "StatusDataGrid";
			this.StatusDataGrid.ReadOnly = true;
			this.StatusDataGrid.RowHeadersVisible = false;
			this.StatusDataGrid.RowHeadersWidth = 51;
			this.StatusDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.StatusDataGrid.ShowCellErrors = false;
			this.StatusDataGrid.ShowCellToolTips = false;
			this.StatusDataGrid.ShowEditingIcon = false;
			this.StatusDataGrid.ShowRowErrors = false;
			this.StatusDataGrid.Size = new System.Drawing.Size(366, 71);
			this.StatusDataGrid.TabIndex = 2;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle1;
			this.dataGridViewTextBoxColumn1.HeaderText = "Field";
			this.dataGridViewTextBoxColumn1.MinimumWidth = 6;
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.dataGridViewTextBoxColumn1.Width = 35;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle2;
			this.dataGridViewTextBoxColumn2.HeaderText = "Value";
			this.dataGridViewTextBoxColumn2.MinimumWidth = 6;
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// StatusMenuStrip
			// 
			this.StatusMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.StatusMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusDataMenuHead,
            this.StatusDataMenuSep,
            this.saveToFileToolStripMenuItem,
            this.StatusPresetButton,
            this.loadFromFileToolStripMenuItem});
			this.StatusMenuStrip.Name = "StatusMenuStrip";
			this.StatusMenuStrip.Size = new System.Drawing.Size(185, 136);
			// 
			// StatusDataMenuHead
			// 
			this.StatusDataMenuHead.Enabled = false;
			this.StatusDataMenuHead.Name = "StatusDataMenuHead";
			this.StatusDataMenuHead.Size = new System.Drawing.Size(184, 26);
			this.StatusDataMenuHead.Text = "Status Data";
			// 
			// StatusDataMenuSep
			// 
			this.StatusDataMenuSep.Name = "StatusDataMenuSep";
			this.StatusDataMenuSep.Size = new System.Drawing.Size(181, 6);
			// 
			// StatusPresetButton
			// 
			this.StatusPresetButton.Image = global::Norlania.Properties.Resources.Sort;
			this.StatusPresetButton.Name = "StatusPresetButton";
			this.StatusPresetButton.Size = new System.Drawing.Size(184, 26);
			this.StatusPresetButton.Text = "Preset values";
			this.StatusPresetButton.Click += new System.EventHandler(this.StatusPresetButton_Click);
			// 
			// saveToFileToolStripMenuItem
			// 
			this.saveToFileToolStripMenuItem.Name = "saveToFileToolStripMenuItem";
			this.saveToFileToolStripMenuItem.Size = new System.Drawing.Size(184, 26);
			this.saveToFileToolStripMenuItem.Text = "Save to file";
			this.saveToFileToolStripMenuItem.Click += new System.EventHandler(this.StatusSaveToFile_Click);
			// 
			// loadFromFileToolStripMenuItem
			// 
			this.loadFromFileToolStripMenuItem.Name = "loadFromFileToolStripMenuItem";
			this.loadFromFileToolStripMenuItem.Size = new System.Drawing.Size(184, 26);
			this.loadFromFileToolStripMenuItem.Text = "Load from file";
			this.loadFromFileToolStripMenuItem.Click += new System.EventHandler(this.StatusLoadFromFile_Click);
			// 
			// TaskView
			// 
			this.TaskView.AllowUserToAddRows = false;
			this.TaskView.AllowUserToDeleteRows = false;
			this.TaskView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.TaskView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.TaskView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.TaskView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.TaskView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.TaskColumn,
            this.DeadlineColumn,
            this.TRunColumn,
            this.TRunMaxColumn,
            this.StackColumn});
			this.TaskView.ContextMenuStrip = this.RtInfoMenuStrip;
			this.TaskView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TaskView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.TaskView.GridColor = System.Drawing.SystemColors.Control;
			this.TaskView.Location = new System.Drawing.Point(0, 0);
			this.TaskView.Name = "TaskView";
			this.TaskView.ReadOnly = true;
			this.TaskView.RowHeadersVisible = false;
			this.TaskView.RowHeadersWidth = 51;
			this.TaskView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.TaskView.ShowCellErrors = false;
			this.TaskView.ShowCellToolTips = false;
			this.TaskView.ShowEditingIcon = false;
			this.TaskView.ShowRowErrors = false;
			this.TaskView.Size = new System.Drawing.Size(366, 99);
			this.TaskView.TabIndex = 1;
			// 
			// TaskColumn
			// 
			this.TaskColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.TaskColumn.HeaderText = "Task#";
			this.TaskColumn.MinimumWidth = 6;
			this.TaskColumn.Name = "TaskColumn";
			this.TaskColumn.ReadOnly = true;
			this.TaskColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.TaskColumn.Width = 44;
			// 
			// DeadlineColumn
			// 
			this.DeadlineColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.DeadlineColumn.HeaderText = "Deadline";
			this.DeadlineColumn.MinimumWidth = 6;
			this.DeadlineColumn.Name = "DeadlineColumn";
			this.DeadlineColumn.ReadOnly = true;
			this.DeadlineColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.DeadlineColumn.Width = 55;
			// 
			// TRunColumn
			// 
			this.TRunColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.TRunColumn.HeaderText = "TRun";
			this.TRunColumn.MinimumWidth = 6;
			this.TRunColumn.Name = "TRunColumn";
			this.TRunColumn.ReadOnly = true;
			this.TRunColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.TRunColumn.Width = 40;
			// 
			// TRunMaxColumn
			// 
			this.TRunMaxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.TRunMaxColumn.HeaderText = "TRunMax";
			this.TRunMaxColumn.MinimumWidth = 6;
			this.TRunMaxColumn.Name = "TRunMaxColumn";
			this.TRunMaxColumn.ReadOnly = true;
			this.TRunMaxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.TRunMaxColumn.Width = 60;
			// 
			// StackColumn
			// 
			this.StackColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.StackColumn.HeaderText = "Free stack space";
			this.StackColumn.MinimumWidth = 6;
			this.StackColumn.Name = "StackColumn";
			this.StackColumn.ReadOnly = true;
			this.StackColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// RtInfoMenuStrip
			// 
			this.RtInfoMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.RtInfoMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RtinfoHead,
            this.RtinfoSep,
            this.ClearRtInfoBtn});
			this.RtInfoMenuStrip.Name = "StatusMenuStrip";
			this.RtInfoMenuStrip.Size = new System.Drawing.Size(145, 62);
			// 
			// RtinfoHead
			// 
			this.RtinfoHead.Enabled = false;
			this.RtinfoHead.Name = "RtinfoHead";
			this.RtinfoHead.Size = new System.Drawing.Size(144, 26);
			this.RtinfoHead.Text = "RT Info data";
			// 
			// RtinfoSep
			// 
			this.RtinfoSep.Name = "RtinfoSep";
			this.RtinfoSep.Size = new System.Drawing.Size(141, 6);
			// 
			// ClearRtInfoBtn
			// 
			this.ClearRtInfoBtn.Image = global::Norlania.Properties.Resources.Clear;
			this.ClearRtInfoBtn.Name = "ClearRtInfoBtn";
			this.ClearRtInfoBtn.Size = new System.Drawing.Size(144, 26);
			this.ClearRtInfoBtn.Text = "Clear RT Info";
			this.ClearRtInfoBtn.Click += new System.EventHandler(this.ClearRtInfoBtn_Click);
			// 
			// StatusViewer
			// 
			this.Controls.Add(this.VertSplit);
			this.Controls.Add(this.ViewerTS);
			this.Name = "StatusViewer";
			this.Size = new System.Drawing.Size(366, 280);
			this.ViewerTS.ResumeLayout(false);
			this.ViewerTS.PerformLayout();
			this.VertSplit.Panel1.ResumeLayout(false);
			this.VertSplit.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.VertSplit)).EndInit();
			this.VertSplit.ResumeLayout(false);
			this.HorizSplit.Panel1.ResumeLayout(false);
			this.HorizSplit.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.HorizSplit)).EndInit();
			this.HorizSplit.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.StatusDataGrid)).EndInit();
			this.StatusMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.TaskView)).EndInit();
			this.RtInfoMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region RefreshGui methods

		/// <summary>
		/// Refreshes each shown target's tree lines, then picks one user level and uses it to set
		/// the visibility of every action. It then shows or hides the task panel, refits the
		/// splitters when needed, and finally refreshes the status-data grid.
		/// </summary>
		private void RefreshGui(ComV3 mcom) {
			//Target
			for (int n = 0; n < Net.Targets.Length; n++) {

				// Selects the root node for target n. In the single-target view every other target
				// is skipped.
				System.Windows.Forms.TreeNode ProjTreeNode;
				// Node index tracks target index only in the all-targets view. With a single
				// target its node is always Nodes[0].
				if (this.TargetN < 0) {
					ProjTreeNode = this.StatusTV.Nodes[n];
				} else if (n != this.TargetN) {
					continue;
				}	else {
					ProjTreeNode = this.StatusTV.Nodes[0];
				}

				// Fills or rebuilds the detail lines under this root from the target's current
				// status data.
				this.RefreshTargetStatus(ProjTreeNode, n);
			}
			if (this.StatusTV.SelectedNode == null) this.StatusTV.SelectedNode = this.StatusTV.Nodes[0];

			//buttons and submenus

			TargetStatus2Data st = Net.Targets[0].StatusData;
			// In the all-targets view the first target's user level controls every action below.
			// With one target, that target's own level does.
			if (this.TargetN >= 0) {
				st = Net.Targets[this.TargetN].StatusData;
			}

			// vis_in_toolbar decides whether the Data Flash split button appears at all.
			// vis_in_context decides whether the status grid gets a context menu.
			bool vis_in_toolbar = false;
			bool vis_in_context = false;

			//WorkingStatusPresetMinUl --> preset
			if (st.UserLevel >= AppSet.WorkingStatusPresetMinUl) {
				// Load-from-file uses the preset threshold rather than the save threshold, because
				// loading ends in the same preset form as a manual preset.
				this.StatusPresetButton.Visible = true;
				this.StatusPresetToolBtn.Visible = true;
				this.loadFromFileToolStripMenuItem.Visible = true;
				vis_in_context = true;
				vis_in_toolbar = true;
			} else {
				this.StatusPresetButton.Visible = false;
				this.StatusPresetToolBtn.Visible = false;
				this.loadFromFileToolStripMenuItem.Visible = false;
			}
			// Save only reads data, so it has its own threshold and appears only in the grid's
			// context menu.
			if (st.UserLevel >= AppSet.WorkingStatusSaveMinUl) {
				this.saveToFileToolStripMenuItem.Visible = true;
				vis_in_context = true;
			} else {
				this.saveToFileToolStripMenuItem.Visible = false;
			}
			// trg_n is 0 in the all-targets view, so the OEM preset item there depends on the
			// first target's description having OEM fields.
			int trg_n = (this.TargetN >= 0) ? this.TargetN : 0;
			if (st.UserLevel >= AppSet.WorkingOemPresetMinUl && Desc[trg_n, this.Language].OemDataDesc.Count > 0) {
				this.OemPresetToolBtn.Visible = true;
				vis_in_toolbar = true;
			} else { this.OemPresetToolBtn.Visible = false; }
			// Each Data Flash item is tested separately, and any one visible item is enough to
			// show the Data Flash button.
			if (st.UserLevel >= AppSet.WorkingStatusDumpMinUl) {
				this.DumpButton.Visible = true;
				vis_in_toolbar = true;
			} else { this.DumpButton.Visible = false; }
			if (st.UserLevel >= AppSet.WorkingStatusRestoreMinUl) {
				this.RestoreButton.Visible = true;
				vis_in_toolbar = true;
			} else { RestoreButton.Visible = false; }
			// The separator goes with the erase item, so it disappears together with it.
			if (st.UserLevel >= AppSet.WorkingStatusFormatMinUl) {
				this.DataFlashSeparator.Visible = true;
				this.FormatButton.Visible = true;
				vis_in_toolbar = true;
			} else { this.DataFlashSeparator.Visible = false; this.FormatButton.Visible = false; }
			// The split button is hidden when none of its drop-down items would be visible.
			this.DataFlashButton.Visible = vis_in_toolbar;
			// A null context menu makes a right click on the grid show nothing.
			if (vis_in_context) {
				this.StatusDataGrid.ContextMenuStrip = this.StatusMenuStrip;
			} else {
				this.StatusDataGrid.ContextMenuStrip = null;
			}

			bool alr = st.UserLevel >= AppSet.WorkingStatusUsrAlrMinUl;
			// User events share the alarm minimum user level, so both items always show or hide
			// together.
			bool evt = st.UserLevel >= AppSet.WorkingStatusUsrAlrMinUl;
			this.UserAlrButton.Visible = alr;
			this.UserEvtButton.Visible = evt;
			// The separator shows when either of the user items is visible. The clear-alarms item
			// and the Alarms button itself are not changed here, so they keep their designer
			// visibility.
			this.AlarmSeparator.Visible = alr | evt;

			//utility buttons
			bool util = false;
			// The RTC item needs both an RTC format other than None and enough user level.
			if (AppSet.WorkingRtcFormat != StatusDataRtcFormat.None) {
				if (st.UserLevel >= AppSet.WorkingRtcSetMinUl) {
					SetRtcMenuItem.Visible = true;
					util = true;
				} else {
					SetRtcMenuItem.Visible = false;
				}
			} else {
				SetRtcMenuItem.Visible = false;
			}
			if (st.UserLevel >= AppSet.WorkingStatusClrInfoMinUl) {
				ClearRtInfoButton.Visible = true;
				util = true;
			} else {
				ClearRtInfoButton.Visible = false;
			}
			// The separator belongs to the reboot item, so go-bootloader can appear without it.
			if (st.UserLevel >= AppSet.WorkingStatusRebootMinUl) {
				RebootButton.Visible = true;
				UtilSeparator.Visible = true;
				util = true;
			} else {
				UtilSeparator.Visible = false;
				RebootButton.Visible = false;
			}
			if (st.UserLevel >= AppSet.WorkingStatusGoBtlMinUl) {
				GoBtlButton.Visible = true;
				util = true;
			} else {
				GoBtlButton.Visible = false;
			}
			// The Utility button is shown only when at least one of its items is visible.
			UtilButton.Visible = util;

			//visibility
			if (st.UserLevel < AppSet.WorkingRtInfoMinUl) {
				// Changing the task panel's collapsed state triggers a new splitter fit, since the
				// free height changes.
				if (!this.VertSplit.Panel2Collapsed) this.SetupSplitters = 3;
				// Below the RT info level the task table is hidden and no run-time info is read
				// from the targets.
				this.VertSplit.Panel2Collapsed = true;
			} else {
				if (this.VertSplit.Panel2Collapsed) this.SetupSplitters = 3;
				this.VertSplit.Panel2Collapsed = false;
				// Run-time info is read only while the task panel is visible.
				this.RefreshTaskInfo(mcom);
			}
			// Only the first root and its descendants are counted, so in the all-targets view the
			// tree height follows the first target's lines.
			int nodecnt = this.NodeCount(this.StatusTV.Nodes[0]);
			// Any change in the number of tree lines forces a new splitter fit.
			if (nodecnt != this.FittedNodeCount) this.SetupSplitters = 3;
			// SetupSplitters is only used up once the container has room, so a layout attempted
			// before the control has height is retried later.
			if ((this.SetupSplitters > 0) && ControlUtils.HasSplitterRoom(this.VertSplit)) {
				// The task panel's height is set only while that panel is shown. A collapsed panel
				// has no splitter to place.
				if (!this.VertSplit.Panel2Collapsed) {
					int tasktbl_h = this.TaskView.PreferredSize.Height;
					// The task table gets its preferred height at the bottom and the rest goes to
					// the status tree and grid.
					ControlUtils.SetSplitterDistance(this.VertSplit, this.VertSplit.Height - tasktbl_h);
				}
				// The tree gets room for its lines, and the status grid takes whatever is left in
				// HorizSplit.
				ControlUtils.SetSplitterDistance(this.HorizSplit, this.StatusTreeHeight(nodecnt));
				// Recording the fitted count stops refits until the number of tree lines changes
				// again.
				this.FittedNodeCount = nodecnt;
				// Each completed fit uses up one of the three passes, so the same fit repeats on
				// the next two refreshes that have room.
				this.SetupSplitters--;
			}

			// The grid refresh runs last and may collapse HorizSplit.Panel2. StatusTreeHeight
			// therefore sees the collapsed state left by the previous refresh.
			this.RefreshStatusDataTreeView(st);
		}

		/// <summary>
		/// Starts at -1, which no node count can equal, so the first refresh always asks for a fit.
		/// </summary>
		private int FittedNodeCount = -1;

		private int StatusTreeHeight(int node_count) {
			// One extra item height is kept beyond the visible lines. With 6 nodes at 24 px this
			// gives 168 px, capped at two thirds of the split height while the data grid is
			// visible.
			int h = this.StatusTV.ItemHeight * (node_count + 1);
			// When the grid pane is collapsed there is no cap, and the tree can take the full
			// height it asks for.
			if (!this.HorizSplit.Panel2Collapsed) {
				// Integer arithmetic. For example, a split height of 301 px gives 602 / 3 = 200
				// px.
				int max_h = (this.HorizSplit.Height * 2) / 3;
				if (h > max_h) h = max_h;
			}
			return h;
		}

		/// <summary>
		/// Counts the node itself plus all descendants, so a root with 4 children, one of them
		/// holding 3 subnodes, gives 8.
		/// </summary>
		private int NodeCount(System.Windows.Forms.TreeNode n) {
			// The recursion goes as deep as the tree, which here is a root, its detail lines, and
			// the parameter sublines under one of them.
			int count = 1;
			for (int i = 0; i < n.Nodes.Count; i++) {
				count += this.NodeCount(n.Nodes[i]);
			}
			return count;
		}

		/// <summary>
		/// Cells are updated in place while the set of visible fields is unchanged. The grid is
		/// rebuilt only when the row count differs, which keeps scroll position and selection
		/// between refreshes.
		/// </summary>
		private void RefreshStatusDataTreeView(TargetStatus2Data st) {

			//count the buffer formats to display
			int row_cnt = 0;
			// This pass uses the same target filter and the same field test as the fill passes
			// below. Otherwise row_cnt would not match the rows that get written.
			for (int n = 0; n < Net.Targets.Length; n++) {
				if (AppSet.ProjectFuseTargets || n == TargetN) {
					for (int i = 0; i < Desc[n, Language].StatusDataDesc.Count; i++) {
						BufferDataFormat foo = Desc[n, Language].StatusDataDesc[i];
						// Void fields and fields above the user level get no row. The single user
						// level st from RefreshGui applies to every target's fields.
						if (!foo.IsVoid() && st.UserLevel >= foo.DisplayUL) row_cnt++;
					}
				}
			}

			//if the requested number of rows is different from the currently displayed rows
			//clear the table and recreate from scratch
			if (this.StatusDataGrid.Rows.Count != row_cnt) {
				// A rebuild writes both the name and the value cells. In-place updates below write
				// only the value cell.
				this.StatusDataGrid.Rows.Clear();
				for (int n = 0; n < Net.Targets.Length; n++) {
					// The bit offset restarts at 0 for each target, since every target's status
					// buffer is laid out on its own.
					uint bit_ptr = 0;
					if (AppSet.ProjectFuseTargets || n == TargetN) {
						for (int i = 0; i < Desc[n, Language].StatusDataDesc.Count; i++) {
							BufferDataFormat foo = Desc[n, Language].StatusDataDesc[i];
							if (!foo.IsVoid() && st.UserLevel >= foo.DisplayUL) {
								// The field's value is taken from that target's own status buffer
								// at the current bit offset, and then formatted as text.
								Object val = foo.ExtractValue(Net.Targets[n].StatusData.Data, bit_ptr);
								this.StatusDataGrid.Rows.Add(new Object[] { foo.Name, foo.FormatValue(val) });
							}
							// The bit offset advances for every field, including void and hidden
							// ones, so later fields keep their position in the buffer.
							bit_ptr += foo.BitSize();
						}
					}
				}
			} else {
				// row_ptr walks the rows in the same order the rebuild created them.
				int row_ptr = 0;
				for (int n = 0; n < Net.Targets.Length; n++) {
					uint bit_ptr = 0;
					if (AppSet.ProjectFuseTargets || n == TargetN) {
						for (int i = 0; i < Desc[n, Language].StatusDataDesc.Count; i++) {
							BufferDataFormat foo = Desc[n, Language].StatusDataDesc[i];
							if (!foo.IsVoid() && st.UserLevel >= foo.DisplayUL) {
								Object val = foo.ExtractValue(Net.Targets[n].StatusData.Data, bit_ptr);
								// The name cell is left as written by the last rebuild. This
								// relies on the same fields being visible as when the rows were
								// built.
								this.StatusDataGrid.Rows[row_ptr].Cells[1].Value = foo.FormatValue(val);
								row_ptr++;
							}
							bit_ptr += foo.BitSize();
						}
					}
				}
			}

			// The data grid pane is hidden when no field is visible at the current user level.
			this.HorizSplit.Panel2Collapsed = (row_cnt == 0);
		}

		/// <summary>
		/// For each shown target, reads run-time info for all of its tasks and writes the deadline,
		/// last and maximum run time, and stack use into the rows built by the constructor, matched
		/// by position.
		/// </summary>
		private void RefreshTaskInfo(ComV3 mcom) {
			// The setting chooses which read call is used and whether the task period comes from
			// the target or from the configured deadline.
			bool use_rt2 = AppSet.WorkingUseRtInfo2;

			int row_ptr = 0;
			for (int n = 0; n < AppSet.Targets.Length; n++) {
				if (AppSet.ProjectFuseTargets || this.TargetN == n) {
					Target.Settings settings = AppSet.Targets[n];
					int cnt = settings.TaskNames.Length;
					// Every entry is constructed before the read. A disconnected target skips the
					// read, and its rows are filled from these fresh entries.
					ComV3.TaskRtInfo[] info = new ComV3.TaskRtInfo[cnt];
					for (int i = 0; i < info.Length; i++) info[i] = new ComV3.TaskRtInfo();
					Target.Target trg = Net.Targets[n];
					ReplyResult r = ReplyResult.OK;
					// A disconnected target leaves r at OK, so its rows are still written.
					if (trg.Connected) {
						// Reads cnt entries starting at task 0, one for each configured task name.
						if (use_rt2) r = trg.TargetRtInfo2(mcom, 0, (byte)cnt, info);
						else r = trg.TargetRtInfo(mcom, 0, (byte)cnt, info);
					}
					if (r != ReplyResult.OK) {
						LOG.Error(string.Format("{0} - unable to read task_infos (Err={1})", trg.Name, r));
						// A failed read stops the refresh for all later targets, so their rows
						// keep the values from the last good read.
						return;
					}
					for (int tn = 0; tn < cnt; tn++) {
						var cells = this.TaskView.Rows[row_ptr].Cells;
						// Without version 2 info the period is the magnitude of the configured
						// deadline, so a negative deadline counts like a positive one.
						double period = System.Math.Abs(settings.TaskDeadlines[tn]);
						if (use_rt2) {
							// With RT info v2 the period is read from the target in timer ticks
							// and converted to seconds. For example, 1000 ticks at 1 MHz gives 1
							// ms.
							period = info[tn].TaskPeriod / settings.TaskTimerFreq;
							// Only version 2 info rewrites the Deadline cell. Otherwise it keeps
							// the text set in the constructor.
							cells[1].Value = this.FormatTaskPeriod(period);
						}
						// A zero period (no deadline) means no load percentage can be computed, so
						// only the run time is shown.
						bool skipRatio = (period < double.Epsilon);
						// The last run length arrives in timer ticks and is turned into seconds
						// with the task timer frequency.
						double len = info[tn].TaskLastLen / settings.TaskTimerFreq;
						if (skipRatio) {
							cells[2].Value = StrUtils.D2TimeLowRes(len) ?? "";
						} else {
							// Load percentage is run time over period. For example, 0.2 ms of a 1
							// ms period gives 20%.
							double r1 = (100.0 * len) / period;
							cells[2].Value = string.Format("{0}  ({1}%)", StrUtils.D2TimeLowRes(len), (int)r1);
						}

						// The same conversion and load percentage are applied to the longest run
						// length.
						len = info[tn].TaskMaxLen / settings.TaskTimerFreq;
						if (skipRatio) {
							cells[3].Value = StrUtils.D2TimeLowRes(len) ?? "";
						} else {
							double r2 = (100.0 * len) / period;
							cells[3].Value = string.Format("{0}  ({1}%)", StrUtils.D2TimeLowRes(len), (int)r2);
						}

						// Stack use over stack size, e.g. 300 of 1024 gives 29%. A zero StackSize
						// gives a non-finite double, which the int cast does not turn into a
						// meaningful percentage.
						double r3 = (100.0 * info[tn].StackUsage) / info[tn].StackSize;
						// Prints usage, size and percentage, for example "300 / 1024 (29%)".
						cells[4].Value = string.Format("{0} / {1} ({2}%)", info[tn].StackUsage, info[tn].StackSize, (int)r3);

						// row_ptr keeps counting across targets, in step with the constructor's
						// row order.
						row_ptr++;
					}
				}
			}
		}

		private string FormatTaskPeriod(double period) {
			// Periods at or below zero (double.Epsilon is the smallest positive double) print as
			// "N/A".
			return period < double.Epsilon ? "N/A" : StrUtils.D2TimeLowRes(period);
		}


		//Full Target Status: main and detailed
		private void RefreshTargetStatus(System.Windows.Forms.TreeNode parent, int trg_n) {
			// Fills the detail lines under one root. An offline target gets a short fixed set. An
			// online target's lines are counted first and then filled in the same order.
			Target.Target trg = Net.Targets[trg_n];
			TargetStatus2Data st = trg.StatusData;
			StringBuilder sb = new StringBuilder();

			if (!trg.Connected) {
				// Offline, the tree shows an offline line and the user level, plus a third line
				// with the local version when one is known.
				uint node_count = 2;
				// The third line holds the version stored locally, and appears only when that
				// version is marked valid.
				if (Net.Targets[trg_n].LocalVersionValid) node_count++;
				// Lines are rebuilt only when their count changes, so the selected line usually
				// survives a refresh.
				if (parent.Nodes.Count != node_count) {
					parent.Nodes.Clear();
					for (int i = 0; i < node_count; i++) {
						parent.Nodes.Add("");
					}
				}
				// The first line uses image 1, marking the target as offline.
				System.Windows.Forms.TreeNode tn = parent.Nodes[0];
				tn.Text = "TARGET OFFLINE"; tn.ImageIndex = 1; tn.SelectedImageIndex = 1;

				tn = parent.Nodes[1];
				// The user level is used directly as an index into the name table, for the offline
				// line and again in the online path.
				string ul = this.Desc[trg_n, this.Language].UserLevelNames[st.UserLevel];
				tn.Text = string.Format("UserLevel = {0}", ul);
				tn.ImageIndex = 7; tn.SelectedImageIndex = 7;

				sb.Length = 0;
				if (Net.Targets[trg_n].LocalVersionValid) {
					ushort lcl_apl_rel = Net.Targets[trg_n].LocalVersion;
					uint lcl_apl_repo = Net.Targets[trg_n].LocalRepo;
					uint lcl_apl_crc = Net.Targets[trg_n].LocalCrc;
					string lcl_apl_id = Net.Targets[trg_n].LocalId;
					// Version formats other than DEC1000 and HEX8BIT add no release text, and the
					// line starts with the repository part.
					switch (Net.Targets[trg_n].Settings.VersionFmt) {
						case VersionFormat.DEC1000:
							// DEC1000 splits the release as thousands: 12034 prints as "V12.034".
							// HEX8BIT uses the high and low byte: 0x0C22 prints as "V12.034".
							sb.AppendFormat("Release: V{0}.{1:d3}", lcl_apl_rel / 1000, lcl_apl_rel % 1000);
							break;
						case VersionFormat.HEX8BIT:
							sb.AppendFormat("Release: V{0}.{1:d3}", lcl_apl_rel >> 8, lcl_apl_rel & 0xFF);
							break;
					}
					// SVN shows the revision and CRC only at or above the RT info level, while the
					// identifier is shown at any level. GIT gates all of its parts behind that
					// level.
					switch (Net.Targets[trg_n].Settings.RepoFmt) {
						case RepoFormat.SVN:
							if (st.UserLevel >= AppSet.WorkingRtInfoMinUl) {
								if (Net.Targets[trg_n].LocalRepoValid) {
									sb.AppendFormat(".{0}", lcl_apl_repo);
								}
								sb.AppendFormat(" - 0x{0:X4}", lcl_apl_crc);
							}
							if (Net.Targets[trg_n].LocalIdValid && !string.IsNullOrEmpty(lcl_apl_id))
								sb.AppendFormat(" - {0}", lcl_apl_id);
							break;
						case RepoFormat.GIT:
							if (st.UserLevel >= AppSet.WorkingRtInfoMinUl) {
								sb.AppendFormat(" - 0x{0:X4}", lcl_apl_crc);
								if (Net.Targets[trg_n].LocalIdValid && !string.IsNullOrEmpty(lcl_apl_id))
									sb.AppendFormat(" - Branch: {0}", lcl_apl_id);
								if (Net.Targets[trg_n].LocalRepoValid)
									sb.AppendFormat(" Sha: {0:X8} ", lcl_apl_repo);
							}
							break;
					}
					
					// Index 2 exists here because node_count counted this line when the local
					// version was valid.
					parent.Nodes[2].Text = sb.ToString();
					parent.Nodes[2].ImageIndex = 0; parent.Nodes[2].SelectedImageIndex = 0;
				}
				// Expanding after every rebuild keeps new lines visible, since collapsing is
				// blocked anyway.
				this.StatusTV.ExpandAll();

				return;
			}

			// num_of_nodes must follow the same conditions, in the same order, as the node filling
			// below. node_ptr assumes one node per condition that holds.
			uint num_of_nodes = 0;

			// Whether the user-level line is shown is decided by the description, not by a
			// setting.
			bool user_level_used = Desc[trg_n, this.Language].ShowUserLevel();

			// Each increment below matches one fill block further down, in the same order.
			if (Desc[trg_n, this.Language].MachineCodes.Count > 0) num_of_nodes++;
			if (Desc[trg_n, this.Language].AlarmCodes.Count > 0) num_of_nodes++;
			if (user_level_used) num_of_nodes++;
			// The version line is counted unconditionally, so an online target has at least one
			// detail line.
			num_of_nodes++; // APL version
			// The tracing line depends on the same RT info threshold as the task panel.
			if (st.UserLevel >= AppSet.WorkingRtInfoMinUl) num_of_nodes++; // Tracing Status
			if (AppSet.WorkingRtcFormat != StatusDataRtcFormat.None) num_of_nodes++;
			if (AppSet.WorkingReadOemData && Desc[trg_n, this.Language].OemDataDesc.Count > 0) num_of_nodes++;
			// The parameter line needs both the parameter-info read setting and its own display
			// threshold.
			if (AppSet.WorkingReadParInfoData && st.UserLevel >= AppSet.WorkingParInfoDisplayMinUl) num_of_nodes++;

			// Nodes are rebuilt only when their count changes and are relabelled in place
			// otherwise, so the selection survives a refresh.
			if (parent.Nodes.Count != num_of_nodes) {
				parent.Nodes.Clear();
				for (int i = 0; i < num_of_nodes; i++) {
					parent.Nodes.Add("");
				}
			}

			//dump node values
				int node_ptr = 0;
				// With a description, status 3 prints as "Status = 3 - " followed by that
				// description. A code with no entry prints only the number.
				if (Desc[trg_n, this.Language].MachineCodes.Count > 0) {
					sb.Length = 0;
					sb.AppendFormat("Status = {0}", st.MachineStatus);
					if (Desc[trg_n, Language].MachineCodes.ContainsKey(st.MachineStatus))
						sb.Append(" - " + Desc[trg_n, this.Language].MachineCodes[st.MachineStatus]);

					parent.Nodes[node_ptr].Text = sb.ToString();
					parent.Nodes[node_ptr].ImageIndex = 0;
					parent.Nodes[node_ptr].SelectedImageIndex = 0;
					node_ptr++;
				}
				if (Desc[trg_n, this.Language].AlarmCodes.Count > 0) {
					sb.Length = 0;
					// Each alarm code can choose hex output. Codes missing from the hex map print
					// in decimal.
					bool as_hex = false;
					if (Desc[trg_n, this.Language].AlarmCodesHex.ContainsKey(st.AlarmCode)) {
						as_hex = Desc[trg_n, this.Language].AlarmCodesHex[st.AlarmCode];
					}
					if (as_hex) {
						// For example, alarm 26 marked as hex prints "Alarm = 1Ah", and otherwise
						// prints "Alarm = 26".
						sb.AppendFormat("Alarm = {0:X}h", st.AlarmCode);
					} else {
						sb.AppendFormat("Alarm = {0}", st.AlarmCode);
					}
					if (Desc[trg_n, this.Language].AlarmCodes.ContainsKey(st.AlarmCode))
						sb.Append(" - " + Desc[trg_n, this.Language].AlarmCodes[st.AlarmCode]);

					parent.Nodes[node_ptr].Text = sb.ToString();
					parent.Nodes[node_ptr].ImageIndex = 5;
					parent.Nodes[node_ptr].SelectedImageIndex = 5;
					node_ptr++;
				}
				if (user_level_used) {
					sb.Length = 0;
					string ul = this.Desc[trg_n, this.Language].UserLevelNames[st.UserLevel];
					// An empty name prints as, for example, "No name (UL2)".
					if (string.IsNullOrEmpty(ul)) ul = string.Format("No name (UL{0})", st.UserLevel);
					sb.AppendFormat("UserLevel = {0}", ul);

					parent.Nodes[node_ptr].Text = sb.ToString();
					parent.Nodes[node_ptr].ImageIndex = 7;
					parent.Nodes[node_ptr].SelectedImageIndex = 7;
					node_ptr++;
				}

				sb.Length = 0;
				// Online, the version values come from the configuration data read from the target
				// rather than the stored local values.
				ushort apl_rel = Net.Targets[trg_n].ConfData.AplRel;
				uint apl_repo = Net.Targets[trg_n].ConfData.AplRepo;
				uint apl_crc = Net.Targets[trg_n].ConfData.AplCrc;
				string apl_id = Net.Targets[trg_n].ConfData.Apl_ID;
				switch (Net.Targets[trg_n].Settings.VersionFmt) {
					case VersionFormat.DEC1000:
						sb.AppendFormat("Release: V{0}.{1:d3}", apl_rel / 1000, apl_rel % 1000);
						break;
					case VersionFormat.HEX8BIT:
						sb.AppendFormat("Release: V{0}.{1:d3}", apl_rel >> 8, apl_rel & 0xFF);
						break;
				}
				switch (Net.Targets[trg_n].Settings.RepoFmt) {
					case RepoFormat.SVN:
						// Online SVN appends the revision and CRC together at the RT info level,
						// without the validity check the offline path makes on the revision.
						if (st.UserLevel >= AppSet.WorkingRtInfoMinUl) {
							sb.AppendFormat(".{0}", apl_repo);
							sb.AppendFormat(" - 0x{0:X4}", apl_crc);
						}
						if (Net.Targets[trg_n].LocalIdValid && !string.IsNullOrEmpty(apl_id))
							sb.AppendFormat(" - {0}", apl_id);
						break;
					// Online GIT always adds the Sha at that level, and adds the branch only when
					// the identifier is non-empty.
					case RepoFormat.GIT:
						if (st.UserLevel >= AppSet.WorkingRtInfoMinUl) {
							sb.AppendFormat(" - 0x{0:X4}", apl_crc);
							if (!string.IsNullOrEmpty(apl_id))
								sb.AppendFormat(" - Branch: {0}", apl_id);
							sb.AppendFormat(" Sha: {0:X8} ", apl_repo);
						}
						break;
				}

				// The version line is filled unconditionally, matching the unconditional count
				// above.
				parent.Nodes[node_ptr].Text = sb.ToString();
				parent.Nodes[node_ptr].ImageIndex = 0;
				parent.Nodes[node_ptr].SelectedImageIndex = 0;
				node_ptr++;

				if (st.UserLevel >= AppSet.WorkingRtInfoMinUl) {
					sb.Length = 0;
					// Prints the numeric tracing state and its name, indexed by that state, for
					// example "Tr=2-'name'".
					sb.AppendFormat("Tr={0}-'{1}'", st.TracingStatus, this.Desc[trg_n, this.Language].TracingStatusNames[st.TracingStatus]);

					parent.Nodes[node_ptr].Text = sb.ToString();
					parent.Nodes[node_ptr].ImageIndex = 0;
					parent.Nodes[node_ptr].SelectedImageIndex = 0;
					node_ptr++;
				}

				//RTC
				if (AppSet.WorkingRtcFormat != StatusDataRtcFormat.None) {
					sb.Length = 0;
					sb.Append("Time: ");
					switch (AppSet.WorkingRtcFormat) {
						case StatusDataRtcFormat.Ns_32bit:
							// Reads the first 8 bytes of the RTC buffer as a 64-bit value, with
							// the byte-order flag passed as false.
							sb.Append(StrUtils.Format_T64(Binutils.GetU64(trg.RtcData.Data, 0, false)));
							break;
						case StatusDataRtcFormat.Bin_16byte:
							sb.Append(StrUtils.RtcPrint_Bin16byte(trg.RtcData.Data));
							break;
						case StatusDataRtcFormat.Bcd_16byte:
							sb.Append(StrUtils.RtcPrint_Bcd16byte(trg.RtcData.Data));
							break;
						// An unknown format logs a warning on every refresh and leaves the line as
						// "Time: ".
						default:
							LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING,
								string.Format("Unable to read RTC format {0}", AppSet.WorkingRtcFormat));
							break;
					}

					parent.Nodes[node_ptr].Text = sb.ToString();
					parent.Nodes[node_ptr].ImageIndex = 8;
					parent.Nodes[node_ptr].SelectedImageIndex = 8;
					node_ptr++;
				}

				//OEM
				if (AppSet.WorkingReadOemData && Desc[trg_n, this.Language].OemDataDesc.Count > 0) {
					// The static FormatOem builds the whole OEM line, so the same text can be
					// produced without a viewer instance.
					string str = FormatOem(this.Net, trg_n, this.Desc, this.Language, st.UserLevel);
					parent.Nodes[node_ptr].Text = str;
					parent.Nodes[node_ptr].ImageIndex = 2;
					parent.Nodes[node_ptr].SelectedImageIndex = 2;
					node_ptr++;
				}

				//Parameters info
				if (AppSet.WorkingReadParInfoData && st.UserLevel >= AppSet.WorkingParInfoDisplayMinUl) {
					// The parameter line can carry child lines, one for each string parsed from
					// the target's parameter-info buffer.
					int subnodes_cnt = 0;
					List<string> parinfo_strings = null;
					// The parser is sized by the configured parameter-info length before it parses
					// the raw bytes.
					ParInfoDataType tempPid = new ParInfoDataType(Net.Targets[trg_n].Settings.ParInfoDataLength);
					if (tempPid.ParseFromRawData(Net.Targets[trg_n].ParInfoData.Data)) {
						parinfo_strings = tempPid.ConvertToStringList(AppSet.Targets[trg_n].VersionFmt);
						subnodes_cnt = parinfo_strings.Count;
					}
					// Parameter subnodes are rebuilt only when their count changes. When the parse
					// fails the count is 0 and the node shows the "no additional info" text.
					if (parent.Nodes[node_ptr].Nodes.Count != subnodes_cnt) {
						// Child lines are replaced only when their count differs, which keeps the
						// selection on a child line across refreshes.
						parent.Nodes[node_ptr].Nodes.Clear();
						if (subnodes_cnt > 0) {
							for (int i = 0; i < subnodes_cnt; i++) parent.Nodes[node_ptr].Nodes.Add("");
						}
					}

					sb.Length = 0;
					// The heading depends on whether parsing produced a list of strings.
					if (tempPid == null || parinfo_strings == null) {
						sb.Append("Parameters: no additional info");
					} else {
						sb.Append("Parameters ");

						// Each parsed string goes into the child line at the same index.
						for (int i = 0; i < parinfo_strings.Count; i++) {
							parent.Nodes[node_ptr].Nodes[i].Text = parinfo_strings[i];
							parent.Nodes[node_ptr].Nodes[i].ImageIndex = -1;
						}
					}

					// The heading and image are written after the children, so the line is
					// complete when the tree repaints.
					parent.Nodes[node_ptr].Text = sb.ToString();
					parent.Nodes[node_ptr].ImageIndex = 3;
					parent.Nodes[node_ptr].SelectedImageIndex = 3;
					node_ptr++;
				}

				// Invalidate followed by Update forces an immediate repaint instead of waiting for
				// the message queue.
				this.StatusTV.ExpandAll();
				this.StatusTV.Invalidate();
				this.StatusTV.Update();
		}

		//returns whole OEM data flash formatted as text
		public static string FormatOem(Target.Network Net, int trg_n, StatusDescription[,] Desc, int Language, int UserLevel) {
			// Every OEM line starts with "Oem: ", followed by either the not-set marker or the
			// visible fields.
			StringBuilder sb = new StringBuilder("Oem: ");
			bool notset = true;
			if (Net.Targets[trg_n].OemData != null) {
				// Data made only of 0xFF bytes, the erased flash value, is shown as not set. A
				// null OemData is shown as not set too.
				for (int n = 0; n < Net.Targets[trg_n].OemData.Data.Length; n++) {
					if (Net.Targets[trg_n].OemData.Data[n] != 0xFF) {
						notset = false;
						break;
					}
				}
			}
			if (notset) {
				sb.Append("<Data Not Set>");
			} else {
				// The bit offset walks the OEM buffer from 0, in description order.
				uint bit_ptr = 0;
				List<BufferDataFormat> lst = Desc[trg_n, Language].OemDataDesc;
				for (int i = 0; i < lst.Count; i++) {
					BufferDataFormat foo = lst[i];
					if (!foo.IsVoid() && UserLevel >= foo.DisplayUL) {
						// Each visible field is written as its Header directly followed by its
						// formatted value, with no other separator added.
						sb.Append(foo.Header);
						object val = foo.ExtractValue(Net.Targets[trg_n].OemData.Data, bit_ptr);
						sb.Append(foo.FormatValue(val));
					}
					// The offset advances past hidden fields too, so the fields after them keep
					// their bit position.
					bit_ptr += foo.BitSize();
				}
			}
			return sb.ToString();
		}
		#endregion //RefreshGui methods

		#region Event Handlers

		/// <summary>
		/// Each click handler here only raises a flag. The work runs on the next UpdateViewer call,
		/// which supplies the connection.
		/// </summary>
		private void DumpButton_Click(object sender, EventArgs e) {
			this.DumpNvRequest = true;
		}

		private void FormatButton_Click(object sender, EventArgs e) {
			this.FormatNvRequest = true;
		}

		private void RestoreButton_Click(object sender, EventArgs e) {
			this.RestoreNvRequest = true;
		}

		/// <summary>
		/// Clicking the main part of a split button opens its drop-down instead of running an
		/// action. The Alarms and Utility buttons do the same.
		/// </summary>
		private void DataFlashButton_ButtonClick(object sender, EventArgs e) {
			this.DataFlashButton.ShowDropDown();
		}


		private void AlarmButton_ButtonClick(object sender, EventArgs e) {
			this.AlarmButton.ShowDropDown();
		}
		private void UserAlrButton_Click(object sender, EventArgs e) {
			this.SetAlarmRequest = true;
		}
		private void UserEvtButton_Click(object sender, EventArgs e) {
			this.SetEventRequest = true;
		}
		private void ClrAlrButton_Click(object sender, EventArgs e) {
			this.ClrAlarmRequest = true;
		}

		private void ClearRtInfoButton_Click(object sender, EventArgs e) {
			this.ClrRtInfo = true;
		}

		/// <summary>
		/// The task table's context item and the Utility menu item raise the same flag.
		/// </summary>
		private void ClearRtInfoBtn_Click(object sender, EventArgs e) {
			this.ClrRtInfo = true;
		}

		private void RebootButton_Click(object sender, EventArgs e) {
			this.RebootReq = true;
		}

		private void GoBtlButton_Click(object sender, EventArgs e) {
			this.GoBtlReq = true;
		}

		private void UtilButton_Click(object sender, EventArgs e) {
			UtilButton.ShowDropDown();
		}

		private void StatusPresetButton_Click(object sender, EventArgs e) {
			this.PresetStatusReq = true;
		}

		private void StatusSaveToFile_Click(object sender, EventArgs e) {
			this.StatusDataSaveReq = true;
		}

		private void StatusLoadFromFile_Click(object sender, EventArgs e) {
			this.StatusDataLoadReq = true;
		}

		/// <summary>
		/// The toolbar preset item and the grid's context preset item raise the same flag.
		/// </summary>
		private void StatusPresetToolBtn_Click(object sender, EventArgs e) {
			this.PresetStatusReq = true;
		}

		private void SetRtcMenuItem_Click(object sender, EventArgs e) {
			this.PresetRtcReq = true;
		}

		private void OemPresetToolBtn_Click(object sender, EventArgs e) {
			this.PresetOemReq = true;
		}

		/// <summary>
		/// These four flags work like the request flags declared with the designer fields: set by
		/// clicks and cleared by UpdateViewer.
		/// </summary>
		private bool SetAlarmRequest = false;
		private bool SetEventRequest = false;
		private bool ClrAlarmRequest = false;
		private bool ClrRtInfo = false;

		/// <summary>
		/// Only detail lines can be selected. Selecting one copies its text to the clipboard.
		/// </summary>
		private void StatusTV_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
			//root nodes are not selectable
			if (e.Node.Parent == null) e.Cancel = true;
		}

		//copy to clipboard on select
		private ToolTip StatusTV_Tooltip = new ToolTip();
		/// <summary>
		/// Copies the selected line's text and shows a half-second tooltip, but only when the
		/// clipboard accepts the text.
		/// </summary>
		private void StatusTV_AfterSelect(object sender, TreeViewEventArgs e) {
			var node = this.StatusTV.SelectedNode;
			if (node != null) {
				if (ControlUtils.TrySetClipboardText(node.Text)) {
					this.StatusTV_Tooltip.Show("COPIED to clipboard", this.StatusTV, 500);
				}
			}
		}

		#endregion
		
		#region Handle Requests

		/// <summary>
		/// A null mcom switches to the offline path, which only checks a locally stored password
		/// and changes the user level in this tool.
		/// </summary>
		public bool Change_UserLevel(ComV3 mcom, byte new_user_level, bool use_offline_password) {
			// Online, each shown target is switched in turn, and the first failure or cancelled
			// prompt returns false, leaving earlier targets already switched.
			if (mcom == null) {
				return this.Change_UserLevel_Offline(new_user_level, use_offline_password);
			}
			// asked and pwd persist across targets, so the password entered once is reused for the
			// next target.
			bool asked = false;
			string pwd = "";
			for (int n = 0; n < Net.Targets.Length; n++) {
				// In the single-target view only TargetN is switched.
				if ((TargetN >= 0) && (TargetN != n)) continue;

				string name = Net.Targets[n].Name;
				// Names, algorithms and stored passwords are all indexed by the requested level.
				string ul_name = Desc[n, Language].UserLevelNames[new_user_level];
				PwdMode algo = AppSet.Targets[n].ULAlgos[new_user_level];
				string offline_pwd = AppSet.Targets[n].ULPasswords[new_user_level];

				// Targets with credential support go through UlCredUi, which shares the asked and
				// pwd state with the other targets. continue then skips the password exchange
				// below.
				if (Net.Targets[n].UlCredEnabled) {
					bool abort;
					var result = UlCredUi.ChangeOnline(
						Net.Targets[n], mcom, new_user_level, ul_name, 
						use_offline_password, AppSet, ref asked, ref pwd, out abort);
					// abort stops the whole change, including the targets that have not been
					// handled yet.
					if (abort) return false;

					if (result != ReplyResult.OK) {
						UlCredUi.ReportError(name, ul_name, result);
						return false;
					} else {
						LOG.Info(name + " - Userlevel changed to " + ul_name);
					}

					continue;
				}

				// The first try uses the password already held, which is empty at first. Only when
				// the target rejects it is a password fetched and the request repeated.
				ReplyResult r = Net.Targets[n].SetUserLevel(mcom, new_user_level, pwd, 0);
				// Only a wrong-password reply leads to a second try. Other errors fall through to
				// the failure report below.
				if (r == ReplyResult.ERROR_WRONG_UL_PASSWORD) {
					// With use_offline_password the stored password is sent without any prompt.
					if (use_offline_password) {
						pwd = AppSet.Targets[n].ULPasswords[new_user_level];
					} else if (!asked) {
						// The dialog appears at most once per call. Later targets that reject the
						// empty password reuse the text typed here.
						LOG.Info(string.Format("{0} - UL={1} '{2}' requires password", name, new_user_level, ul_name));
						PwdForm f = new PwdForm(AppSet, "Password required",
							"Insert password for\r\nuser level '" + ul_name + "'",
							algo, offline_pwd);
						if (f.ShowDialog() != DialogResult.OK) {
							LOG.Info(name + " - Userlevel change aborted");
							return false;
						}
						asked = true;
						pwd = f.GetValueString();
					}

					uint seed = 0;
					// When a seed is used, its low 16 bits go with the password; without one the
					// seed stays 0.
					if (this.AppSet.WorkingUseSeed) {
						// The seed request counts as a failure of the whole change when it does
						// not succeed.
						r = Net.Targets[n].TargetCmd(mcom, Target.Target.TargetCmdType.GEN_SEED, 0, 0, out seed);
						if (r != ReplyResult.OK) {
							LOG.Info(name + " - Unable to get seed");
							return false;
						}
					}

					r = Net.Targets[n].SetUserLevel(mcom, new_user_level, pwd, (ushort)seed);
				}
				// A single failing target ends the loop with a message box, and the remaining
				// targets are not tried.
				if (r == ReplyResult.OK) {
					LOG.Info(name + " - Userlevel changed to " + ul_name);
				} else {
					string msg;
					if (r == ReplyResult.ERROR_WRONG_UL_PASSWORD) {
						msg = "Wrong password for user level '" + ul_name + "', aborting";
					} else {
						msg = name + " - Unable to change userlevel '" + ul_name + "', aborting";
					}
					LOG.Error(msg);
					System.Windows.Forms.MessageBox.Show(msg, "User level change error",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
			// Returns true when every shown target accepted the level, or when no target was in
			// range.
			return true;
		}

		/// <summary>
		/// Offline, no command is sent. The new level is checked against stored passwords and
		/// written into each target's local status data.
		/// </summary>
		private bool Change_UserLevel_Offline(byte new_user_level, bool use_offline_password) {
			bool asked = false;
			string pwd = "";
			for (int n = 0; n < Net.Targets.Length; n++) {
				if ((TargetN >= 0) && (n != TargetN)) continue;

				// A user level beyond the named levels is rejected before any table is indexed
				// with it.
				if (new_user_level >= Desc[n, Language].UserLevelNames.Length) return false;
				// A target already at the requested level is skipped, with no password check.
				if (Net.Targets[n].StatusData.UserLevel == new_user_level) continue; //already set

				string name = Net.Targets[n].Name;
				string ul_name = Desc[n, Language].UserLevelNames[new_user_level];
				PwdMode algo = AppSet.Targets[n].ULAlgos[new_user_level];
				string onl_pwd = AppSet.Targets[n].ULPasswords[new_user_level];
				string offline_pwd = AppSet.Targets[n].ULPasswords[new_user_level];

				// Credential-enabled targets are checked locally by UlCredUi, and on success only
				// the local level is changed.
				if (Net.Targets[n].UlCredEnabled) {
					bool abort;
					var result = UlCredUi.VerifyOffline(
						Net.Targets[n], new_user_level, ul_name, 
						use_offline_password, AppSet, ref asked, ref pwd, out abort);
					if (abort) return false;

					if (result != ReplyResult.OK) {
						UlCredUi.ReportError(name, ul_name, result);
						return false;
					} else {
						Net.Targets[n].StatusData.UserLevel = new_user_level;
						LOG.Info(name + " - OFFLINE: userlevel changed to " + ul_name);
					}

					continue;
				}

				// A target with no stored password, or a call that uses stored passwords, changes
				// level with no prompt at all.
				if (!string.IsNullOrEmpty(offline_pwd) && !use_offline_password) {
					// The prompt appears again when a password from an earlier target does not
					// match this target's password.
					if (!asked || (offline_pwd != pwd)) {
						LOG.Info(string.Format("{0} - UL={1} '{2}' requires password", name, new_user_level, ul_name));
						PwdForm f = new PwdForm(AppSet, "Password required",
							"Insert password for\r\nuser level '" + ul_name + "'",
							algo, onl_pwd);
						if (f.ShowDialog() != DialogResult.OK) {
							LOG.Info(name + " - Userlevel change aborted");
							return false;
						}
						asked = true;
						pwd = f.GetValueString();
						// The typed text must equal the stored password exactly. A mismatch ends
						// the change with an error box.
						if (offline_pwd != pwd) {
							string msg = "Wrong password for user level '" + ul_name + "', aborting";
							LOG.Error(msg);
							System.Windows.Forms.MessageBox.Show(msg, "User level change error",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
					}

				}
				
				// Writing the local level is the whole offline change. The next refresh then shows
				// or hides items by this level.
				Net.Targets[n].StatusData.UserLevel = new_user_level;
				LOG.Info(name + " - OFFLINE: userlevel changed to " + ul_name);
			}
			return true;
		}

		//internal flash operations

		private void HandleDumpNv(ComV3 mcom) {
			// For each shown target with a non-empty data flash range, asks for a file and writes
			// the range as hex text, one packet at a time.
			for (int n = 0; n < Net.Targets.Length; n++) {
				if ((TargetN >= 0) && (n != TargetN)) continue;
				Target.Target trg = Net.Targets[n];
				Target.Settings tset = AppSet.Targets[n];

				// A range of under one byte is skipped with a log line and no dialog.
				if ((tset.DataFlashEnd - tset.DataFlashStart) < 1) {
					LOG.Info(trg.Name + " - Nv Size is 0, skipping");
					continue;
				}
				
				SaveFileDialog openFileDialog = new SaveFileDialog();
				openFileDialog.FileName = "FlashDump.txt";
				openFileDialog.Filter = "Text file (*.txt)|*.txt|All files (*.*)|*.*";
				openFileDialog.Title = string.Format("{0} - Dump NV to file...", trg.Name);
				openFileDialog.InitialDirectory = System.Environment.CurrentDirectory;
				// Cancelling the dialog returns from the whole method, so no later target in the
				// loop is dumped either.
				if (openFileDialog.ShowDialog() != DialogResult.OK) return;

				string fn = openFileDialog.FileName;
				uint range_start = tset.DataFlashStart;
				uint range_end = tset.DataFlashEnd;

				StreamWriter sw = new StreamWriter(fn);
				// Header lines start with '#', which ReadDumpFile skips when it reads the file
				// back.
				sw.WriteLine("# NV Memory dump 0x{0:X8}-0x{1:X8}", range_start, range_end);
				sw.WriteLine("# NorlaniaVersion {0}", Application.ProductVersion);
				sw.WriteLine("# Download on date {0}", System.DateTime.Now);
				sw.WriteLine("# {0} V{1} rev.{2}", trg.Name, trg.ConfData.AplRel, trg.ConfData.AplRepo);
				if (!trg.Connected) sw.WriteLine("# WARNING, dump made offline!!");
				sw.WriteLine("");
				// The packet size comes from the target settings, and the final packet is
				// shortened to end on range_end.
				ushort packet_size = (ushort)AppSet.Targets[n].DataFlashN;
				// The buffer is prefilled with 0xFF, so when the target is offline the dump is
				// written as erased flash instead of reading from the target.
				byte[] p = new byte[packet_size];
				// The buffer is filled before the first packet.
				for (int i = 0; i < packet_size; i++) p[i] = 0xFF;
				DateTime start_t = DateTime.Now;
				int done = -1;
				for (uint addr = range_start; addr < range_end; addr += packet_size) {
					ReplyResult r = ReplyResult.OK;
					// Pumps the UI message queue between packets, so the window stays responsive
					// during a long dump.
					Application.DoEvents();
					// Trims the final packet so it stops at range_end. With start 0x1000, end
					// 0x10FF and packet size 64, the packet at 0x10C0 is 0x10FF - 0x10C0 + 1 = 64
					// bytes.
					if ((addr + packet_size - 1) > range_end) {
						// packet_size stays shortened only for this last packet, since the loop
						// ends right after it.
						packet_size = (ushort)(range_end - addr + 1);
					}
					if (trg.Connected) r = trg.NvDump(mcom, addr, packet_size, p);
					if (r != ReplyResult.OK) {
						LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.ERROR,
							string.Format("{0} - Error while dumping Nv memory ({1})", trg.Name, r));
						MessageBox.Show(string.Format("Error downloading data @ 0x{0:x8}", addr), "ERROR",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						// On a read error the file is closed with the lines written so far, and
						// the remaining targets are not dumped.
						sw.Close();
						return;
					}
					// Each dump line holds 16 bytes: an 8-digit hex address, " -", then four
					// space-separated groups of 4 bytes, e.g. "00001000 - 01020304 05060708
					// 090A0B0C 0D0E0F10". ReadDumpFile parses exactly this layout back.
					for (int n2 = 0; n2 < packet_size; n2++) {
						// The address is written in lowercase hex. ReadDumpFile parses it as hex,
						// so case does not matter there.
						if ((n2 % 16) == 0) sw.Write("{0:x8} -", addr + n2);
						if ((n2 % 4) == 0) sw.Write(" ");
						sw.Write("{0:X2}", p[n2]);
						if ((n2 % 16) == 15) sw.WriteLine();
					}

					// Progress is logged only when the integer percent changes, so a dump of many
					// packets gives at most about 101 log lines.
					int perc = (int)(((double)(addr - range_start) / (double)(range_end - range_start)) * 100.0);
					// done starts at -1, so the 0% line is always logged for the first packet.
					if (perc != done) LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO,
						string.Format("{0} - Dump nv data {1}%", trg.Name, perc));
					done = perc;
				}
				sw.Close();
				TimeSpan dt = (DateTime.Now - start_t);
				LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO,
					string.Format("{0} NvDump (0x{1:X}-0x{2:X}) -> {3} ({4}ms)",
						trg.Name, range_start, range_end, openFileDialog.FileName, (int)dt.TotalMilliseconds));
				MessageBox.Show(string.Format(
					"Download from data flash 0x{0:X}..0x{1:X}\r\nto {2} completed\r\n",
					range_start, range_end, openFileDialog.FileName, (int)dt.TotalMilliseconds), "Download OK",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Erasing happens in three phases across the shown targets with a data flash range: start
		/// FORMAT on each one, poll QUERY_STATUS until none is busy, then send CLEAR_STATUS to each
		/// one.
		/// </summary>
		private void HandleStartFormatRequest(ComV3 mcom) {
			if (MessageBox.Show("Are you sure to full erase target data flash?", "Data flash ERASE confirm",
			  MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

			// The start time is recorded before any target is commanded.
			this.FormatStartTime = DateTime.Now;
			for (int n = 0; n < Net.Targets.Length; n++) {
				if ((this.TargetN >= 0) && (n != this.TargetN)) continue;
				Target.Settings tset = AppSet.Targets[n];
				// Targets with an empty data flash range are skipped in all three phases of the
				// erase.
				if (tset.DataFlashStart == tset.DataFlashEnd) continue;
				// Only the reply code is checked here. stat and prog from the start command are
				// not used.
				ReplyResult r = Net.Targets[n].NvCmd(mcom, Target.Target.NvCmdType.FORMAT, out byte stat, out byte prog);
				if (r != ReplyResult.OK) {
					LOG.Error(string.Format("{0} - Unable to start format ({1}), aborting", Net.Targets[n].Name, r));
					// A failed start returns before polling and before the clear-status phase, so
					// targets that already started get no CLEAR_STATUS from this call.
					return;
				}
				LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, string.Format("{0} - Data flash ERASE START", Net.Targets[n].Name));
			}

			uint time = 0;
			// The setting is in seconds and time is counted in milliseconds, so both are compared
			// in milliseconds.
			uint timeout = this.AppSet.WorkingDataFlashEraseTimeout * 1000;
			bool error = false;
			bool done = false;
			// Polls every 250 ms until no target reports stat 1 or the timeout expires. A timeout
			// setting of 30 gives 30 * 1000 = 30000 ms, about 120 polls. stat 3 is treated as an
			// error.
			do {
				done = true;
				for (int n = 0; n < Net.Targets.Length; n++) {
					if ((this.TargetN >= 0) && (n != this.TargetN)) continue;
					Target.Settings tset = AppSet.Targets[n];
					if (tset.DataFlashStart == tset.DataFlashEnd) continue;
					ReplyResult r = Net.Targets[n].NvCmd(mcom, Target.Target.NvCmdType.QUERY_STATUS, out byte stat, out byte prog);
					if (r != ReplyResult.OK) {
						LOG.Error(string.Format("{0} - Unable to query format status ({1}), aborting", Net.Targets[n].Name, r));
						error = true;
						done = true;
						// A failed query ends the poll loop: done is forced true so the timeout
						// warning is not logged, and the clear-status step still runs.
						break;
					}
					// stat 1 means a target is still busy and keeps the poll going. Its progress
					// percent is logged on each poll.
					if (stat == 1) {
						done = false;
						LOG.Info(string.Format("{0} - Data flash ERASE progress {1}%", Net.Targets[n].Name, prog));
					}
					// stat 3 marks the result as an error but does not stop the poll, which still
					// waits for any target at stat 1.
					if (stat == 3) error = true;
				}
				// The loop ends as soon as a whole round finds no busy target, without sleeping
				// again.
				if (done) break;
				Application.DoEvents();
				System.Threading.Thread.Sleep(250);
				time += 250;
			} while (time < timeout);
			// done is false only when the timeout ran out while a target still reported stat 1.
			if (!done) LOG.Warning("Data flash format timeout, try to clear FORMAT status");

			// CLEAR_STATUS is sent to every target even after an error or a timeout, so the
			// target's format state is reset.
			bool all_status_cleared = true;
			// Every target that took part is cleared, even after an error or a timeout.
			for (int n = 0; n < Net.Targets.Length; n++) {
				if ((TargetN >= 0) && (TargetN != n)) continue;
				Target.Settings tset = AppSet.Targets[n];
				if (tset.DataFlashStart == tset.DataFlashEnd) continue;
				ReplyResult r = Net.Targets[n].NvCmd(mcom, Target.Target.NvCmdType.CLEAR_STATUS, out byte stat, out byte prog);
				if (r != ReplyResult.OK) {
					LOG.Error(string.Format("{0} - Data flash ERASE: unable to clear status (Err={1})", Net.Targets[n].Name, r));
					all_status_cleared = false;
				} else {
					// time / 1000 is integer division, so 4750 ms reports as 4 s.
					LOG.Info(string.Format("{0} - Data flash ERASE completed ({1}s)", Net.Targets[n].Name, time / 1000));
				}
			}

			// For example, a clean run of 12 s shows "Data flash format completed (12s)" with an
			// empty third line.
			string s = string.Format("Data flash format {0} ({1}s)\r\n{2}", (error ? "error" : "completed"), (time / 1000),
				(all_status_cleared ? "" : "Status not cleared (see log for details)"));
			MessageBoxIcon mbi;
			// An error takes the Error icon. A failed clear with no error takes Warning.
			if (all_status_cleared && !error) mbi = MessageBoxIcon.Information;
			else if (error) mbi = MessageBoxIcon.Error;
			else mbi = MessageBoxIcon.Warning;
			MessageBox.Show(s, "Data flash ERASE", MessageBoxButtons.OK, mbi);
		}

		/// <summary>
		/// For each shown target, asks for a dump file, parses it into an image indexed by flash
		/// address, and sends each block that is not entirely 0xFF.
		/// </summary>
		private void HandleRestoreNv(ComV3 mcom) {
			for (int n = 0; n < Net.Targets.Length; n++) {
				if ((TargetN >= 0) && (n != TargetN)) continue;
				Target.Target trg = Net.Targets[n];
				Target.Settings tset = AppSet.Targets[n];

				if ((tset.DataFlashEnd - tset.DataFlashStart) < 1) {
					LOG.Info(trg.Name + " - Nv Size is 0, skipping");
					continue;
				}

				OpenFileDialog of = new OpenFileDialog();
				of.Title = "Dump Restore ...";
				of.Filter = "Non-volatile dump (*.txt)|*.txt|Tutti i file (*.*)|*.*";
				of.InitialDirectory = System.Environment.CurrentDirectory;
				// Cancelling returns from the method, so the remaining targets are not restored.
				if (of.ShowDialog() != DialogResult.OK) return;

				LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO,
					string.Format("{0} - Opening NV file '{1}'", trg.Name, of.FileName));
				uint startAdd;
				uint endAdd;
				// A null result means the file could not be read. ReadDumpFile has already
				// reported why, and the target is skipped.
				byte[] memory = this.ReadDumpFile(of.FileName, trg.Name, out startAdd, out endAdd);
				if (memory != null) {
					LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO,
						string.Format("{0} - Nv file '{1}' loaded", trg.Name, of.FileName));
					// Blocks have the configured packet size, except the last one, which stops at
					// endAdd.
					ushort length = (ushort)AppSet.Targets[n].DataFlashN;
					byte[] data = new byte[length];
					int done = -1;
					// The loop walks the buffer from address 0, so currentAdd is an absolute flash
					// address; blocks left at 0xFF (below start_address or never in the file) are
					// skipped by the empty test below.
					for (uint currentAdd = 0; currentAdd < memory.Length; currentAdd += length) {
						// Shortens the last block so it ends on endAdd. With packet size 64 and
						// endAdd 0x1FFF, a block at 0x1FE0 becomes 0x1FFF - 0x1FE0 + 1 = 32 bytes.
						if ((currentAdd + length - 1) > endAdd) {
							length = (ushort)(endAdd - currentAdd + 1);
						}
						// The block is copied out because NvRestore receives data starting from
						// index 0 of its buffer.
						Array.Copy(memory, currentAdd, data, 0, (int)length);
						bool empty = true;
						// A block made only of 0xFF counts as erased and is not sent.
						for (int i = 0; i < length; i++) if (data[i] != 0xFF) { empty = false; break; }
						// Only blocks that were sent, or counted as sent while offline, update the
						// progress log.
						if (!empty) {
							ReplyResult r = ReplyResult.OK;
							Application.DoEvents();
							// When the target is offline, r stays OK and the block is counted as
							// restored without anything being sent.
							if (trg.Connected) r = Net.Targets[n].NvRestore(mcom, currentAdd, length, data);
							if (r != ReplyResult.OK) {
								LOG.Error(string.Format("{0} - Error restoring Nv flash @0x{1:X} ({2})", trg.Name, currentAdd, r));
								break;
							}
							// Percent is measured against the file's own start/end range; blocks
							// below startAdd are skipped as empty and never reach this line.
							int perc = (int)(((double)(currentAdd - startAdd) / (double)(endAdd - startAdd)) * 100.0);
							// done starts at -1, so the first block that is sent logs its
							// percentage.
							if (perc != done)
								LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, string.Format("{0} - Restore Nv data {1}%", trg.Name, perc));
							done = perc;
						}
					}
					LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.INFO, string.Format("{0} - Nv restore from '{1}' done", trg.Name, of.FileName));
				}
			}
		}

		/// <summary>
		/// Parses a dump written by HandleDumpNv into a byte image starting at address 0.
		/// start_address and end_address are the first line's address and the last line's final
		/// byte. Errors are logged or shown, and the result is null.
		/// </summary>
		private byte[] ReadDumpFile(string filename, string targetname, out uint start_address, out uint end_address) {
			start_address = 0; end_address = 0;
			StreamReader sr;
			// Any failure to open the file shows an error box and returns null.
			try { sr = new StreamReader(filename, Encoding.UTF8); } catch {
				MessageBox.Show("Unable to open file " + filename, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			uint line = 0;
			List<NvDataChunk> chunk = new List<NvDataChunk>();
			while (true) {
				string s = sr.ReadLine();
				if (s == null) break;
				line++;
				// Lines under 8 characters, which includes blank lines, are skipped without an
				// error.
				if (s.Length < 8) continue;
				// Header lines from the dump writer start with '#' and are skipped.
				if (s[0] == '#') continue;
				// Splitting on ' ' and '-' turns "addr - w0 w1 w2 w3" into [addr, "", "", w0, w1,
				// w2, w3], so data words start at index 3 and a full line yields (7 - 3) * 4 = 16
				// bytes.
				string[] bl = s.Split(new char[] { ' ', '-' });
				// The chunk size follows the token count, so a line with 2 data words gives an
				// 8-byte chunk.
				NvDataChunk curr = new NvDataChunk((uint)(bl.Length - 3) * 4);

				// The address token is parsed as hex. A bad address rejects the whole file.
				if (!uint.TryParse(bl[0], System.Globalization.NumberStyles.HexNumber, null, out curr.Address)) {
					LOG.Error(string.Format("{0} - Error in '{1}' @line {2}: unable to parse address", targetname, filename, line));
					return null;
				}

				for (int i = 0; i < (bl.Length - 3); i++) {
					uint w;
					// Each data token is parsed as a 32-bit hex number, so a short token such as
					// "FF" becomes bytes 00 00 00 FF.
					if (!uint.TryParse(bl[i + 3], System.Globalization.NumberStyles.HexNumber, null, out w)) {
						LOG.Error(string.Format("{0} - Error in '{1}' @line {2}: unable to parse data field n.{3}",
							targetname, filename, line, i + 1));
						return null;
					}
					// Each 8-digit hex word is unpacked most significant byte first, matching the
					// "{0:X2}" byte order the dump writer used, so 0x01020304 restores as bytes 01
					// 02 03 04.
					curr.Data[(i * 4) + 0] = (byte)((w >> 24) & 0xFF);
					curr.Data[(i * 4) + 1] = (byte)((w >> 16) & 0xFF);
					curr.Data[(i * 4) + 2] = (byte)((w >> 8) & 0xFF);
					curr.Data[(i * 4) + 3] = (byte)((w >> 0) & 0xFF);
				}
				chunk.Add(curr);
			}
			sr.Close();
			// A file holding only comments or short lines is rejected.
			if (chunk.Count == 0) {
				LOG.Error(string.Format("{0} - Error in '{1}': no data lines found", targetname, filename));
				return null;
			}

			// The image spans from address 0 to the last chunk's end, not from start_address, so
			// buffer indexes equal flash addresses; bytes not covered by any line stay 0xFF.
			start_address = chunk[0].Address;
			// end_address comes from the last line in the file. A file whose lines are not in
			// ascending address order can therefore give a buffer too short for an earlier line.
			NvDataChunk last = chunk[chunk.Count - 1];
			// With a last line at 0x1FF0 holding 16 bytes, end_address is 0x1FF0 + 16 - 1 = 0x1FFF
			// and the buffer is 0x2000 bytes long.
			end_address = (uint)(last.Address + last.Data.Length - 1);
			// The buffer has end_address + 1 bytes, so indexes run from 0 to end_address
			// inclusive.
			byte[] flashdump = new byte[end_address + 1];
			// Every byte starts as 0xFF, so gaps between lines are treated as erased by the
			// restore loop.
			for (int i = 0; i < flashdump.Length; i++) flashdump[i] = 0xFF;

			for (int n = 0; n < chunk.Count; n++) {
				NvDataChunk curr = chunk[n];
				for (int i = 0; i < curr.Data.Length; i++) {
					// Lines are copied in file order, so a later line for the same address
					// overwrites an earlier one.
					flashdump[curr.Address + i] = curr.Data[i];
				}
			}

			return flashdump;
		}

		//clear cmd
		private void HandleClrAlarmsRequest(ComV3 mcom) {
			// Sends the clear-alarms command to each shown target and reports the first failure in
			// one message box.
			bool r_done = true;
			string r_str = "";
			for (int n = 0; n < Net.Targets.Length; n++) {
				// Stops at the first target that fails, and reports only that one. Offline targets
				// count as cleared.
				if (this.AppSet.ProjectFuseTargets || n == this.TargetN) {
					ReplyResult r = ReplyResult.OK;
					Target.Target trg = Net.Targets[n];
					// The per-target ClrAlarmTime setting is passed as the command argument.
					if (trg.Connected) r = trg.TargetCmd(mcom, Target.Target.TargetCmdType.CLEAR_ALARMS,
						AppSet.Targets[n].ClrAlarmTime);
					switch (r) {
						case ReplyResult.OK:
							LOG.Info(string.Format("{0} - Alarm cleared {1}", trg.Name, trg.Connected ? "" : "(OFFLINE)"));
							break;
						case ReplyResult.ERROR_TARGET_CANNOT_CLRALR:
							LOG.Error(string.Format("{0} - unable to clear alarms, alarm still pending", trg.Name, r));
							ushort alr = trg.StatusData.AlarmCode;
							string alr_s;
							// Shows the alarm's description when one exists, and otherwise its
							// number.
							if (this.Desc[n, this.Language].AlarmCodes.ContainsKey(alr)) {
								alr_s = this.Desc[n, this.Language].AlarmCodes[alr];
							} else alr_s = alr.ToString();
							r_str = string.Format("Unable to clear alarms.\r\nAlarm '{0}' is still pending", alr_s);
							r_done = false;
							break;
						default:
							LOG.Error(string.Format("{0} - unable to clear alarms (Err={1})", trg.Name, r));
							r_str = string.Format("Unable to clear alarms.\r\n(Err={0})", r);
							r_done = false;
							break;
					}
					// The first failure ends the loop, so later targets are not cleared.
					if (!r_done) break;
				}
			}
			if (!r_done) {
				MessageBox.Show(r_str, "Clear alarms not completed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		//set user event
		private void HandleSetEventRequest(ComV3 mcom) {
			// Chooses one target. In the fused view that is the only target or the root of the
			// selected tree line. Otherwise it is TargetN, which must be a valid index there.
			Target.Target trg;
			if (this.AppSet.ProjectFuseTargets) {
				if (Net.Targets.Length == 1) {
					trg = Net.Targets[0];
				} else {
					var tn = StatusTV.SelectedNode;
					if (tn == null) {
						LOG.Error("Cannot Set UserEvent, no target selected");
						MessageBox.Show("Please select what target to set UserEvent\r\nin the target tree of the status viewer",
							"Target for Set Event?", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					while (tn.Parent != null) tn = tn.Parent;
					// The root's Tag is the target object stored by the constructor.
					trg = (Target.Target)tn.Tag;
				}
			} else {
				trg = Net.Targets[this.TargetN];
			}
			// The event is sent only after OK is confirmed. Cancel ends the request with nothing
			// sent.
			if (MessageBox.Show(string.Format("Send USER event to {0}?", trg.Name), "USER Event",
			  MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
			ReplyResult r = ReplyResult.OK;
			// The command is sent without checking whether the target is connected, and the reply
			// code decides what is reported.
			r = trg.TargetCmd(mcom, Target.Target.TargetCmdType.SET_USER_EVENT);
			if (r != ReplyResult.OK) {
				LOG.Error(string.Format("{0} - Set UserEvent error (Err={1})", trg.Name, r));
				MessageBox.Show(string.Format("Cannot send a request UserEvent\r\n(Err={0})", r), "UserEvent error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else LOG.Info(string.Format("{0} - Set UserEvent done", trg.Name));
		}

		//set user alarm
		private void HandleSetAlarmRequest(ComV3 mcom) {
			// Chooses the target the same way as HandleSetEventRequest, then asks for confirmation
			// and sends the user alarm command.
			Target.Target trg;
			if (this.AppSet.ProjectFuseTargets) {
				if (Net.Targets.Length == 1) {
					trg = Net.Targets[0];
				} else {
					var tn = StatusTV.SelectedNode;
					if (tn == null) {
						LOG.Error("Cannot Set UserAlarm, no target selected");
						MessageBox.Show("Please select what target to set UserAlarm\r\nin the target tree of the status viewer",
							"Target for Set Alarm?", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					while (tn.Parent != null) tn = tn.Parent;
					trg = (Target.Target)tn.Tag;
				}
			} else {
				trg = Net.Targets[this.TargetN];
			}
			if (MessageBox.Show(string.Format("Send USER alarm to {0}?", trg.Name), "USER Alarm",
			  MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
			ReplyResult r = ReplyResult.OK;
			// As with the event, a failed reply is logged and shown in a message box.
			r = trg.TargetCmd(mcom, Target.Target.TargetCmdType.SET_USER_ALARM);
			if (r != ReplyResult.OK) {
				LOG.Error(string.Format("{0} - Set UserAlarm error (Err={1})", trg.Name, r));
				MessageBox.Show(string.Format("Cannot send a request UserAlarm\r\n(Err={0})", r), "UserAlarm error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else LOG.Info(string.Format("{0} - Set UserAlarm done", trg.Name));
		}

		//Clear Runtime information in Target
		private void HandleClearRtInfoRequest(ComV3 mcom) {
			// r is shared across the loop and changes only for connected targets.
			ReplyResult r = ReplyResult.OK;
			for (int n = 0; n < Net.Targets.Length; n++) {
				if (this.AppSet.ProjectFuseTargets || this.TargetN == n) {
					Target.Target trg = Net.Targets[n];
					if (trg.Connected) {
						r = trg.TargetCmd(mcom, Target.Target.TargetCmdType.CLEAR_RT_INFO);
					}
					// An offline target leaves r as it was, so it reports the previous target's
					// result.
					if (r == ReplyResult.OK) {
						LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, string.Format("{0} - Rt Info cleared", trg.Name));
					} else {
						// The first failure stops the loop, and the remaining targets are not
						// cleared.
						LOG.Error(string.Format("{0} - Rt Info clear problem (Err={1})", trg.Name, r)); return;
					}
				}
			}
		}

		//reboot in app or stay in bootloader
		private void HandleRebootRequest(ComV3 mcom, bool stay) {
			// The go-boot setting changes both the confirmation text and how Net.Reboot carries
			// out the switch to the bootloader.
			bool use_gobtl = this.AppSet.WorkingUseGoBoot;
			// Each path asks for confirmation first, and any answer other than Yes ends the
			// request with nothing sent.
			if (stay) {
				if (!use_gobtl) {
					if (MessageBox.Show("Go bootloader function will invalidate current firmware.\r\n" +
						"A new software download will be required in order to get device operational again.\r\n" +
						"\r\nARE YOU SURE TO CONTINUE ?", "Device software will be lost",
						MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
				} else {
					if (MessageBox.Show("Go bootloader function will stop communication with target.\r\n" +
						"Device will require to be switched OFF and ON in order to get operational again.\r\n" +
						"\r\nCONTINUE ?", "Switch to bootloader state?",
						MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
				}
			} else {
				if (MessageBox.Show("Device is about to be restarted, continue?", "Reboot device?",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			}
			// -1 asks the network to reboot every target when targets are shown together.
			int trg_n = (this.AppSet.ProjectFuseTargets) ? -1 : this.TargetN;
			// The two trailing arguments are passed as true and 0, unchanged for every path.
			ReplyResult r = this.Net.Reboot(mcom, stay, use_gobtl, trg_n, true, 0);

			// A failed reboot returns here without any message from this method.
			if (r != ReplyResult.OK) return;

			//GO BTL is just a communication timeout (no comunication check?)
			if (stay) {
				LOG.Info(string.Format("{0} - Go BTL OK, communication will timeout", this.Net.Name));
			} else {
				// Screen refresh is paused during reinitialisation. If reinitialisation fails, it
				// is left off.
				MainForm.RefreshEnable = false;
				// Application.DoEvents is passed in so that the window keeps processing messages
				// during reinitialisation.
				if (!Net.ReinitAfterReboot(mcom, 0, true, Application.DoEvents)) return;
				MainForm.RefreshEnable = true;
			}
		}

		/// <summary>
		/// Opens the modal preset form for the chosen data format. Exceptions from building or
		/// showing it are logged and shown to the user.
		/// </summary>
		private void HandlePresetRequest(ComV3 mcom, StatusDataFormat fmt) {
			try {
				StatusPresetForm psform = new StatusPresetForm(this.AppSet, this.Net, this.TargetN,
					mcom, this.Desc, this.Language, fmt);

				psform.ShowDialog(); 
			} catch (Exception e) {
				LOG.Error("Opening PresetDataForm failed", e);
				MessageBox.Show("Unable to open preset window\r\n" + e.Message,
					"Cannot preset", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Opens the modal RTC preset form for the shown target or targets.
		/// </summary>
		private void HandleSetRtcRequest(ComV3 mcom) {
			RtcPresetForm frm = new RtcPresetForm(this.AppSet, this.Net, this.TargetN, mcom);
			frm.ShowDialog();
		}

		private void HandleStatusDataSaveRequest(ComV3 mcom) {
			SaveFileDialog of = new SaveFileDialog();
			// The default name carries a two-digit year, month, day and a time, from the format
			// pattern, so saves rarely collide.
			of.FileName = "StatusData-" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".sd3";
			of.Filter = "StatusData (*.sd3)|*.sd3|All files (*.*)|*.*";
			of.Title = "Save status data to file";
			of.InitialDirectory = System.Environment.CurrentDirectory;
			if (of.ShowDialog() != DialogResult.OK) return;

			string filename = of.FileName;

			try {
				// The whole network's status is serialised as one NetStatusData object into
				// indented XML.
				XmlSerializer serializer = new XmlSerializer(typeof(NetStatusData));
				using (StreamWriter wr = new StreamWriter(filename)) {
					var xml_settings = new XmlWriterSettings {
						Indent = true
					};
					using (XmlWriter xt = XmlWriter.Create(wr, xml_settings)) {
						// The snapshot is taken from Net as a whole, without the TargetN filter
						// used elsewhere.
						NetStatusData nsd = NetStatusData.CreateFromNetwork(this.Net);
						serializer.Serialize(xt, nsd);
					}
				}
				LOG.Info("Status data saved to " + filename);
			} catch (Exception e) {
				LOG.Error("Cannot save status data to " + filename + ": " + e.Message);
				MessageBox.Show("Unable to save data to " + filename + "\r\n" + e.Message,
					"Cannot save data", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Reads a saved .sd3 file and passes its data to the preset form. Nothing is written to a
		/// target from this method.
		/// </summary>
		private void HandleStatusDataLoadRequest(ComV3 mcom) {
			OpenFileDialog of = new OpenFileDialog();
			of.Filter = "StatusData (*.sd3)|*.sd3|All files (*.*)|*.*";
			of.Title = "Load status data from file";
			of.InitialDirectory = System.Environment.CurrentDirectory;
			if (of.ShowDialog() != DialogResult.OK) return;

			string filename = of.FileName;

			NetStatusData nsd = null;
			try {
				XmlSerializer deserializer = new XmlSerializer(typeof(NetStatusData));
				using (StreamReader rd = new StreamReader(filename)) {
					using (XmlReader xr = XmlReader.Create(rd)) {
						// A file that cannot be read or deserialised shows an error and stops
						// before the preset form opens.
						nsd = (NetStatusData)deserializer.Deserialize(xr);
					}
				}
				LOG.Info("Status data loaded from " + filename);
			} catch (Exception e) {
				LOG.Error("Cannot read status data from " + filename + ": " + e.Message);
				MessageBox.Show("Unable to load data from " + filename + "\r\n" + e.Message,
					"Cannot load data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			try {
				// The loaded data is passed as the last argument, which the preset form receives
				// alongside the usual arguments.
				StatusPresetForm psform = new StatusPresetForm(this.AppSet, this.Net, this.TargetN,
					mcom, this.Desc, this.Language, StatusDataFormat.StatusData, nsd);
			  psform.ShowDialog(); 
			} catch (Exception e) {
			  LOG.Error("Cannot open preset status data: " + e.Message);
			  MessageBox.Show("Unable to open preset form\r\n" + e.Message,					
			  "Cannot load data", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion

		#region Viewer Data

		/// <summary>
		/// Descriptions indexed [target, language]. They supply field layouts, code names and
		/// user-level names for every refresh.
		/// </summary>
		public StatusDescription[,] Desc;
		/// <summary>
		/// The language index is fixed at construction.
		/// </summary>
		private int Language;
		/// <summary>
		/// Set for the duration of each UpdateViewer pass, and also cleared by ResumeCom.
		/// </summary>
		private bool UpdateInProgress = false;
		/// <summary>
		/// A countdown of splitter fits still to run. Layout changes set it to 3, and each fit done
		/// with room available takes one off.
		/// </summary>
		private int SetupSplitters = 0;
		private System.Windows.Forms.ContextMenuStrip StatusMenuStrip;
		private System.ComponentModel.IContainer components;
		private ToolStripMenuItem StatusPresetButton;
		private ToolStripMenuItem StatusPresetToolBtn;
		private System.Windows.Forms.ContextMenuStrip RtInfoMenuStrip;
		private ToolStripMenuItem ClearRtInfoBtn;
		private DataGridView StatusDataGrid;
		private ToolStripMenuItem StatusDataMenuHead;
		private ToolStripSeparator StatusDataMenuSep;
		private ToolStripMenuItem RtinfoHead;
		private ToolStripMenuItem SetRtcMenuItem;
		private ToolStripSeparator RtinfoSep;
		#endregion
		private ToolStripMenuItem saveToFileToolStripMenuItem;
		private ToolStripMenuItem loadFromFileToolStripMenuItem;
		private ToolStripMenuItem OemPresetToolBtn;


		/// <summary>
		/// One parsed dump line: its start address and its bytes, in line order.
		/// </summary>
		private class NvDataChunk {
			public uint Address;
			public byte[] Data;

			/// <summary>
			/// len is four bytes for each data word found on the line.
			/// </summary>
			public NvDataChunk(uint len) {
				this.Data = new byte[len];
			}
		}
	}
}
