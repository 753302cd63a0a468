partial class OperationInProgress {
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.ProgressBar OperationProgress;
	private System.Windows.Forms.Timer OperationUpdateTimer;
	private System.Windows.Forms.TableLayoutPanel table;
	private System.Windows.Forms.PictureBox LogoBox;
	public System.Windows.Forms.Label OperationText;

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
	
	private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		this.OperationText = new System.Windows.Forms.Label();
		this.OperationProgress = new System.Windows.Forms.ProgressBar();
		this.OperationUpdateTimer = new System.Windows.Forms.Timer(this.components);
		this.table = new System.Windows.Forms.TableLayoutPanel();
		this.LogoBox = new System.Windows.Forms.PictureBox();
		this.table.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
		this.SuspendLayout();
		// 
		// OperationText
		// 
		this.OperationText.AutoSize = true;
		this.OperationText.BackColor = System.Drawing.Color.White;
		this.OperationText.Dock = System.Windows.Forms.DockStyle.Fill;
		this.OperationText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.OperationText.Location = new System.Drawing.Point(5, 261);
		this.OperationText.Margin = new System.Windows.Forms.Padding(5);
		this.OperationText.MinimumSize = new System.Drawing.Size(0, 64);
		this.OperationText.Name = "OperationText";
		this.OperationText.Size = new System.Drawing.Size(480, 64);
		this.OperationText.TabIndex = 0;
		this.OperationText.Text = "<text>";
		this.OperationText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// OperationProgress
		// 
		this.OperationProgress.Anchor = System.Windows.Forms.AnchorStyles.None;
		this.OperationProgress.Location = new System.Drawing.Point(5, 244);
		this.OperationProgress.Margin = new System.Windows.Forms.Padding(0);
		this.OperationProgress.Name = "OperationProgress";
		this.OperationProgress.Size = new System.Drawing.Size(480, 8);
		this.OperationProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
		this.OperationProgress.TabIndex = 1;
		// 
		// OperationUpdateTimer
		// 
		this.OperationUpdateTimer.Interval = 250;
		this.OperationUpdateTimer.Tick += new System.EventHandler(this.OperationUpdateTimer_Tick);
		// 
		// table
		// 
		this.table.AutoSize = true;
		this.table.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.table.BackColor = System.Drawing.Color.White;
		this.table.ColumnCount = 1;
		this.table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.table.Controls.Add(this.OperationProgress, 0, 1);
		this.table.Controls.Add(this.OperationText, 0, 2);
		this.table.Controls.Add(this.LogoBox, 0, 0);
		this.table.Dock = System.Windows.Forms.DockStyle.Fill;
		this.table.Location = new System.Drawing.Point(5, 5);
		this.table.Margin = new System.Windows.Forms.Padding(0);
		this.table.Name = "table";
		this.table.RowCount = 3;
		this.table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
		this.table.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.table.Size = new System.Drawing.Size(490, 330);
		this.table.TabIndex = 2;
		// 
		// LogoBox
		// 
		this.LogoBox.BackColor = System.Drawing.Color.White;
		this.LogoBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.LogoBox.Image = global::Norlania.Properties.Resources.Norlania_160x160;
		this.LogoBox.Location = new System.Drawing.Point(0, 0);
		this.LogoBox.Margin = new System.Windows.Forms.Padding(0);
		this.LogoBox.Name = "LogoBox";
		this.LogoBox.Size = new System.Drawing.Size(490, 240);
		this.LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
		this.LogoBox.TabIndex = 2;
		this.LogoBox.TabStop = false;
		// 
		// OperationInProgress
		// 
		this.BackColor = System.Drawing.Color.White;
		this.ClientSize = new System.Drawing.Size(500, 340);
		this.Controls.Add(this.table);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "OperationInProgress";
		this.Padding = new System.Windows.Forms.Padding(5);
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.table.ResumeLayout(false);
		this.table.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
}
