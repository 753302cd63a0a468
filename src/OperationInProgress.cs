using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Modal dialog used while a potentially long task is being performed.
/// Provides a busy/progress bar and a status text area for the currently
/// running action.
/// </summary>
internal partial class OperationInProgress : Form {
	BackgroundWorker Worker;
	string DialogText;

	/// <summary>
	/// Wait dialog without a worker.
	/// </summary>
	public OperationInProgress() {
		Font = SystemFonts.MessageBoxFont;
		InitializeComponent();
		Icon = ControlUtils.GuiIcon();
	}

	/// <summary>
	/// Wait dialog with specified progress text that uses a worker thread for long-running
	/// tasks that don't lend naturally to the progress report mechanism.
	/// </summary>
	/// <param name="caption">the dialog caption</param>
	/// <param name="text">the text to display above the progress bar</param>
	/// <param name="work">handler to start the work</param>
	/// <param name="done">handler to process the work results</param>
	/// <param name="Report">if true, the current work status is displayed as progress meter</param>
	public OperationInProgress(string caption, string text, WorkHandler work, DoneHandler done, bool Report) : this() {
		Text = caption;
		DialogText = text;
		OperationText.Text = text;
		OperationText.Font = SystemFonts.MessageBoxFont;
		Worker = new BackgroundWorker();
		// Both handlers get the same Data list; the work handler runs on the worker thread.
		Worker.DoWork += delegate(object sender, DoWorkEventArgs e ) { work((BackgroundWorker)sender, e, Data); };
		Worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e) {
			OperationUpdateTimer.Enabled = false;
			if (Report) {
				OperationProgress.Value = 100;
				OperationProgress.Style = ProgressBarStyle.Blocks;
			}
			done((BackgroundWorker)sender, e, Data);
			// Close runs after done, so the done handler still sees the dialog open.
			Close();
		};
		if (!Report) {
			// no progress - start the time timer (values 0 .. 100 from the timer will
			// be ignored as we aren't really making any progress)
			OperationUpdateTimer.Enabled = true;
			OperationProgress.Style = ProgressBarStyle.Marquee;
		}
		// Always enabled, so the work can report progress even when Report is false; a value
		// outside 0..100 switches back to busy mode.
		Worker.WorkerReportsProgress = true;
		Worker.ProgressChanged += delegate (object sender, ProgressChangedEventArgs e) {
			if (e.ProgressPercentage < 0 || e.ProgressPercentage > 100) {
				// out-of-range progress - run as busy indicator
				OperationProgress.Style = ProgressBarStyle.Marquee;
				OperationUpdateTimer.Enabled = true;
			} else {
				// report actual progress
				OperationProgress.Style = ProgressBarStyle.Blocks;
				OperationUpdateTimer.Enabled = false;
				OperationProgress.Value = e.ProgressPercentage;
			}
			// Each report replaces the previous status line; the original text always stays as the
			// first line.
			if (e.UserState is string) OperationText.Text = text + "\r\n" + (string)e.UserState;
		};
		SwitchProgressMode(Report);
		this.MinimumSize = this.Size;
		// The work starts from the constructor, before the dialog is shown.
		Worker.RunWorkerAsync();
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Image Logo {
		get { return LogoBox.Image; }
		set {
			LogoBox.Image = value;
			// An image larger than the box in either dimension is scaled down; otherwise it is
			// shown centered at natural size.
			if (value.Width > LogoBox.Width || value.Height > LogoBox.Height) LogoBox.SizeMode = PictureBoxSizeMode.Zoom;
			else LogoBox.SizeMode = PictureBoxSizeMode.CenterImage;
		}
	}

	/// <summary>
	/// This timer is stopped when a worker thread reports progress in the range 0 .. 100.
	/// While it runs, the handler fills the progress bar up, keeping the animation visible.
	/// </summary>
	void OperationUpdateTimer_Tick(object sender, EventArgs e) {
		// One step of 10 per tick: 0, 10, ..., 100, then back to 10. At the designer's 250 ms
		// interval a full sweep takes 2.5 s.
		int NextVal = OperationProgress.Value + 10;
		if (NextVal > 100) NextVal = 10;
		OperationProgress.Value = NextVal;
	}

	public void SwitchProgressMode(bool use_reported_progress) {
		if (use_reported_progress) {
			// caller reports progress himself
			OperationProgress.Style = ProgressBarStyle.Blocks;
			OperationUpdateTimer.Enabled = false;
		} else {
			// no reported progress - run the progress bar as a busy indicator
			OperationProgress.Style = ProgressBarStyle.Marquee;
			OperationProgress.MarqueeAnimationSpeed = 25;
			OperationUpdateTimer.Enabled = true;
		}
		OperationProgress.Value = 0;
	}

	public ArrayList Data = new ArrayList();	

	public delegate void DoneHandler(BackgroundWorker b, RunWorkerCompletedEventArgs e, ArrayList data);
	public delegate void WorkHandler(BackgroundWorker b, DoWorkEventArgs e, ArrayList data);
}
