namespace CanOpenViewer
{
    partial class SetpointScheduler 
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.SchedulerEnable = new System.Windows.Forms.CheckBox();
			this.SetpointDGV = new System.Windows.Forms.DataGridView();
			this.TimeCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ValueCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.OkButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.SetpointDGV)).BeginInit();
			this.SuspendLayout();
			// 
			// SchedulerEnable
			// 
			this.SchedulerEnable.AutoSize = true;
			this.SchedulerEnable.Location = new System.Drawing.Point(12, 12);
			this.SchedulerEnable.Name = "SchedulerEnable";
			this.SchedulerEnable.Size = new System.Drawing.Size(194, 21);
			this.SchedulerEnable.TabIndex = 0;
			this.SchedulerEnable.Text = "Enable setpoint &scheduler";
			this.SchedulerEnable.UseVisualStyleBackColor = true;
			this.SchedulerEnable.CheckedChanged += new System.EventHandler(this.SchedulerEnable_CheckedChanged);
			// 
			// SetpointDGV
			// 
			this.SetpointDGV.AllowUserToAddRows = false;
			this.SetpointDGV.AllowUserToDeleteRows = false;
			this.SetpointDGV.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.SetpointDGV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.TimeCol,
            this.ValueCol});
			this.SetpointDGV.Location = new System.Drawing.Point(12, 39);
			this.SetpointDGV.Name = "SetpointDGV";
			this.SetpointDGV.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.SetpointDGV.RowHeadersVisible = false;
			this.SetpointDGV.RowTemplate.Height = 24;
			this.SetpointDGV.Size = new System.Drawing.Size(546, 328);
			this.SetpointDGV.TabIndex = 1;
			// 
			// TimeCol
			// 
			this.TimeCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.TimeCol.HeaderText = "Time duration [sec]";
			this.TimeCol.Name = "TimeCol";
			this.TimeCol.Width = 145;
			// 
			// ValueCol
			// 
			this.ValueCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ValueCol.HeaderText = "Setpoint value";
			this.ValueCol.Name = "ValueCol";
			// 
			// OkButton
			// 
			this.OkButton.AutoSize = true;
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(210, 391);
			this.OkButton.Name = "OkButton";
			this.OkButton.Padding = new System.Windows.Forms.Padding(10);
			this.OkButton.Size = new System.Drawing.Size(124, 47);
			this.OkButton.TabIndex = 2;
			this.OkButton.Text = "&OK";
			this.OkButton.UseVisualStyleBackColor = true;
			// 
			// SetpointScheduler
			// 
			this.AcceptButton = this.OkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(571, 450);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.SetpointDGV);
			this.Controls.Add(this.SchedulerEnable);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SetpointScheduler";
			this.Text = "Setpoint scheduler";
			((System.ComponentModel.ISupportInitialize)(this.SetpointDGV)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

		private System.Windows.Forms.CheckBox SchedulerEnable;
		private System.Windows.Forms.DataGridView SetpointDGV;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.DataGridViewTextBoxColumn TimeCol;
		private System.Windows.Forms.DataGridViewTextBoxColumn ValueCol;
    }
}
