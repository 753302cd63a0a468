using System;
using System.Drawing;
using System.Windows.Forms;
using CanOpenViewer;

namespace Norlania.CanOpenViewer
{
	/// <summary>
	/// The CANopen screen: the settings of CanOpenViewer.ini (beside the settings file), the frame
	/// logger on the chosen medium shown in the chosen display mode, the CiA 402 drive tester and
	/// the setpoint scheduler, whose setpoints are written to the drive's target of its mode.
	/// </summary>
	public class CanOpenViewer2 : Viewer2
	{
		CanOpenSettings Settings;
		readonly CanOpenTester Tester;
		readonly SetpointSchedulerParams Schedule = new SetpointSchedulerParams ();
		DateTime ScheduleStart;
		bool ScheduleRunning;
		int? LastSet;
		Font MsgFont = new Font (FontFamily.GenericMonospace, 9);
		CanOpen_Cia402Form Cia402Form;

		readonly ToolStrip Bar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
		readonly ToolStripButton StartButton = new ToolStripButton ("Start") { Name = "StartButton" };
		readonly ToolStripButton StopButton = new ToolStripButton ("Stop") { Name = "StopButton" };
		readonly ToolStripButton ClearButton = new ToolStripButton ("Clear") { Name = "ClearButton" };
		readonly ToolStripButton SettingsButton = new ToolStripButton ("Settings...") { Name = "SettingsButton" };
		readonly ToolStripButton Cia402Button = new ToolStripButton ("CiA402...") { Name = "Cia402Button" };
		readonly ToolStripButton SchedulerButton = new ToolStripButton ("Setpoint scheduler...") { Name = "SchedulerButton" };
		readonly ToolStripButton RunButton = new ToolStripButton ("Run schedule") { Name = "RunButton" };
		readonly ToolStripLabel StateLabel = new ToolStripLabel { Name = "StateLabel" };
		readonly SplitContainer Split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
		readonly ListView OverlayView = new ListView { Name = "OverlayView", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
		readonly TextBox LogBox = new TextBox { Name = "LogBox", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
		readonly Timer PollTimer = new Timer { Interval = 50 };

		public CanOpenViewer2 (MainForm2 root) : base (root)
		{
			Bar.Items.AddRange (new ToolStripItem[] { StartButton, StopButton, ClearButton, new ToolStripSeparator (), SettingsButton,
				Cia402Button, SchedulerButton, RunButton, new ToolStripSeparator (), StateLabel });
			foreach (string col in new[] { "Node", "Id", "Dir", "Data", "Meaning", "Count", "Time" }) OverlayView.Columns.Add (col, col == "Data" || col == "Meaning" ? 200 : 80);
			Split.Panel1.Controls.Add (OverlayView);
			Split.Panel2.Controls.Add (LogBox);
			Controls.Add (Split);
			Controls.Add (Bar);
			StartButton.Click += (s, e) => StartLogging ();
			StopButton.Click += (s, e) => StopLogging ();
			ClearButton.Click += (s, e) => { LogBox.Clear (); OverlayView.Items.Clear (); };
			SettingsButton.Click += SettingsButton_Click;
			Cia402Button.Click += Cia402Button_Click;
			SchedulerButton.Click += (s, e) => { using (SetpointScheduler f = new SetpointScheduler (Schedule)) f.ShowDialog (this); };
			RunButton.Click += RunButton_Click;
			PollTimer.Tick += PollTimer_Tick;

			try {
				Settings = new CanOpenSettings (AppSet.Filename);
			} catch (Exception ex) {
				LOG.Error ("CanOPEN settings", ex);
				AddLine (ex.Message);
			}
			Tester = new CanOpenTester (Settings);
			ApplySettings ();
		}

		/// <summary>
		/// Display mode, font and button states of the current settings and logger state.
		/// </summary>
		void ApplySettings ()
		{
			bool logging = Tester.LogEnabled;
			StartButton.Enabled = Settings != null && !logging;
			StopButton.Enabled = logging;
			SettingsButton.Enabled = Settings != null;
			Cia402Button.Enabled = Settings != null && Settings.CanOpenEnCia402;
			RunButton.Enabled = logging;
			if (Settings == null) return;
			LogBox.Font = MsgFont;
			OverlayView.Font = MsgFont;
			Split.Panel1Collapsed = Settings.CanOpenDisplayMode != DisplayMode.Overlay;
			string medium = Settings.CanOpenMedium == CanOpenLoggerMedium.Coa ? "CoA " + Settings.CoaComPort : String.Format ("CANBUS {0}kbit", Settings.CanbusBitrate);
			StateLabel.Text = String.Format ("{0} on {1}, node {2}", logging ? "Logging" : "Stopped", medium, Settings.CanbusNodeID);
		}

		void AddLine (string line)
		{
			LogBox.AppendText (line + "\r\n");
		}

		/// <summary>
		/// Opens the medium; one that can't be opened is reported and logging stays off.
		/// </summary>
		void StartLogging ()
		{
			try {
				Tester.Start ();
				PollTimer.Start ();
			} catch (Exception ex) {
				LOG.Error ("CanOPEN medium", ex);
				AddLine ("Cannot open the medium: " + ex.Message);
				MessageBox.Show (this, ex.Message, "Cannot open the medium", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			ApplySettings ();
		}

		void StopLogging ()
		{
			PollTimer.Stop ();
			ShowFrames ();
			Tester.Stop ();
			ScheduleRunning = false;
			ApplySettings ();
		}

		void PollTimer_Tick (object sender, EventArgs e)
		{
			if (ScheduleRunning) RunSchedule ();
			Tester.Poll ();
			ShowFrames ();
		}

		/// <summary>
		/// Log mode: every frame is a line of the log. Overlay mode: the node's row shows its
		/// latest frame; SDO and broadcast (NMT, SYNC, TIME) frames still go to the log.
		/// </summary>
		void ShowFrames ()
		{
			foreach (CanOpenTester.Frame f in Tester.TakeFrames ()) {
				if (Settings.CanOpenDisplayMode != DisplayMode.Overlay || f.IsSdo || f.Node == 0) {
					AddLine (f.ToString ());
					continue;
				}
				string key = f.Node.ToString ();
				ListViewItem it = OverlayView.Items[key];
				if (it == null) {
					it = OverlayView.Items.Add (key, key, -1);
					for (int i = 1; i < OverlayView.Columns.Count; i++) it.SubItems.Add ("");
					it.SubItems[5].Text = "0";
				}
				it.SubItems[1].Text = f.Id.ToString ("X3");
				it.SubItems[2].Text = f.Tx ? "TX" : "RX";
				it.SubItems[3].Text = BitConverter.ToString (f.Data).Replace ('-', ' ');
				it.SubItems[4].Text = f.Describe ();
				it.SubItems[5].Text = (int.Parse (it.SubItems[5].Text) + 1).ToString ();
				it.SubItems[6].Text = f.Time.ToString ("HH:mm:ss.fff");
			}
		}

		/// <summary>
		/// The settings form edits a copy; on OK it is saved to CanOpenViewer.ini and read back,
		/// and a running logger restarts on it.
		/// </summary>
		void SettingsButton_Click (object sender, EventArgs e)
		{
			using (CanOpenSettingsForm f = new CanOpenSettingsForm (Settings, MsgFont)) {
				if (f.ShowDialog (this) != DialogResult.OK) return;
				bool logging = Tester.LogEnabled;
				try {
					f.SelectedSet.Save ();
					Settings = new CanOpenSettings (AppSet.Filename);
				} catch (Exception ex) {
					MessageBox.Show (this, ex.Message, "Cannot save the settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				MsgFont = f.SelectedFont;
				Tester.Settings = Settings;
				if (logging) {
					StopLogging ();
					StartLogging ();
				}
				ApplySettings ();
			}
		}

		void Cia402Button_Click (object sender, EventArgs e)
		{
			if (Cia402Form == null || Cia402Form.IsDisposed)
				Cia402Form = new CanOpen_Cia402Form (Tester, Settings);
			Cia402Form.Show ();
			Cia402Form.Activate ();
		}

		void RunButton_Click (object sender, EventArgs e)
		{
			if (!Schedule.Enable) {
				MessageBox.Show (this, "Enable the setpoint scheduler first", "Setpoint scheduler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			ScheduleStart = DateTime.Now;
			LastSet = null;
			ScheduleRunning = true;
			AddLine ("Setpoint schedule started");
		}

		/// <summary>
		/// Writes the setpoint in force when it changes, to the target of the drive's mode
		/// (profile velocity 0x60FF, profile torque 0x6071, else target position 0x607A).
		/// </summary>
		void RunSchedule ()
		{
			int set;
			if (!Schedule.SetpointAt ((DateTime.Now - ScheduleStart).TotalSeconds, out set)) {
				ScheduleRunning = false;
				AddLine ("Setpoint schedule done");
				return;
			}
			if (set == LastSet) return;
			byte[] data = new byte[8];
			byte len;
			UInt32 res = Tester.UploadSDO (0x6061, 0, data, out len);
			if (res == 1) {
				sbyte mode = (sbyte)data[0];
				UInt16 index = mode == 3 ? (UInt16)0x60FF : mode == 4 ? (UInt16)0x6071 : (UInt16)0x607A;
				int n = mode == 4 ? 2 : 4;
				Binutils.SetU32 (data, 0, Binutils.U32FromS32 (set), false);
				res = Tester.DownloadSDO (index, 0, data, n);
				if (res == n) {
					LastSet = set;
					AddLine (String.Format ("Setpoint {0} to {1:X4}", set, index));
					return;
				}
			}
			ScheduleRunning = false;
			AddLine ("Setpoint schedule stopped: " + Tester.SdoResToString (res).Replace ("\r\n", " "));
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				PollTimer.Dispose ();
				Tester.Stop ();
			}
			base.Dispose (disposing);
		}
	}
}
