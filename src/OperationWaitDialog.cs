using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

/// <summary>
/// Progress/result dialog for work running on a background thread. Updates are marshalled
/// to the UI thread; the user can only close the dialog once a result has been set.
/// </summary>
internal partial class OperationWaitDialog : Form {
	/// <summary>
	/// Set once by SetResult or CloseDialog and never cleared. After that, progress updates are
	/// ignored and the user may close the dialog.
	/// </summary>
	bool Terminated = false;



	public OperationWaitDialog() {
		Font = SystemFonts.MessageBoxFont;
		InitializeComponent();
		Icon = ControlUtils.GuiIcon();
	}

	public OperationWaitDialog(string caption, string message, string status) : this() {
		Text = caption;
		MessageLabel.Text = message;
		StatusLabel.Text = status ?? "";
	}

	public void SetProgress(int percent, string status) {
		Run(() => {
			if (Terminated) return;
			// With the default 0..100 range, 150 shows as 100 and -5 as 0.
			if (percent < Progress.Minimum) percent = Progress.Minimum;
			if (percent > Progress.Maximum) percent = Progress.Maximum;
			Progress.Value = percent;
			StatusLabel.Text = status;
		});
	}

	public void SetResult(string status, bool ok) {
		Run(() => {
			Terminated = true;
			StatusLabel.Text = status;
			StatusLabel.ForeColor = ok ? Color.DarkGreen : Color.Firebrick;
			StatusLabel.Font = new Font(Font, FontStyle.Bold);
			Progress.Value = Progress.Maximum;
			CloseBtn.Enabled = true;
			CloseBtn.Focus();
		});
	}

	public void CloseDialog() {
		Run(() => {
			Terminated = true;
			Close();
		});
	}

	protected override void OnFormClosing(FormClosingEventArgs e) {
		// Only user-initiated closes are refused while running; closes from code or a system
		// shutdown still go through.
		if (!Terminated && e.CloseReason == CloseReason.UserClosing) {
			e.Cancel = true;
			return;
		}
		base.OnFormClosing(e);
	}

	void CloseBtn_Click(object sender, EventArgs e) {
		Close();
	}

	void Run(Action action) {
		try {
			// Updates sent before the handle exists are dropped, not queued.
			if (IsDisposed || !IsHandleCreated) return;
			if (InvokeRequired) Invoke(action);
			else action();
		} catch (ObjectDisposedException) {
			// A racing close already destroyed the handle; dropping the UI update is safe, this must not throw.
		} catch (InvalidOperationException) {
			// Same handle-already-gone race; drop it rather than crash the worker.
		}
	}
}
