partial class OperationWaitDialog {
	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.Label MessageLabel;
	private System.Windows.Forms.ProgressBar Progress;
	private System.Windows.Forms.Label StatusLabel;
	private System.Windows.Forms.Button CloseBtn;

	protected override void Dispose(bool disposing) {
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent() {
		MessageLabel = new System.Windows.Forms.Label();
		Progress = new System.Windows.Forms.ProgressBar();
		StatusLabel = new System.Windows.Forms.Label();
		CloseBtn = new System.Windows.Forms.Button();
		SuspendLayout();
		// MessageLabel
		MessageLabel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		MessageLabel.Location = new System.Drawing.Point(12, 12);
		MessageLabel.Name = "MessageLabel";
		MessageLabel.Size = new System.Drawing.Size(356, 36);
		MessageLabel.TabIndex = 0;
		MessageLabel.Text = "<message>";
		MessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// Progress
		Progress.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		Progress.Location = new System.Drawing.Point(12, 52);
		Progress.Name = "Progress";
		Progress.Size = new System.Drawing.Size(356, 14);
		Progress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		Progress.TabIndex = 1;
		// StatusLabel
		StatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		StatusLabel.Location = new System.Drawing.Point(12, 70);
		StatusLabel.Name = "StatusLabel";
		StatusLabel.Size = new System.Drawing.Size(356, 28);
		StatusLabel.TabIndex = 2;
		StatusLabel.Text = "<status>";
		StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// CloseBtn
		CloseBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		CloseBtn.Enabled = false;
		CloseBtn.Location = new System.Drawing.Point(290, 104);
		CloseBtn.Name = "CloseBtn";
		CloseBtn.Size = new System.Drawing.Size(78, 26);
		CloseBtn.TabIndex = 3;
		CloseBtn.Text = "Close";
		CloseBtn.Click += CloseBtn_Click;
		AcceptButton = CloseBtn;
		// OperationWaitDialog
		ClientSize = new System.Drawing.Size(380, 140);
		Controls.Add(MessageLabel);
		Controls.Add(Progress);
		Controls.Add(StatusLabel);
		Controls.Add(CloseBtn);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "OperationWaitDialog";
		ShowInTaskbar = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = "<caption>";
		ResumeLayout(false);
	}
}
