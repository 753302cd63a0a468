namespace Norlania
{
    partial class PanelViewer2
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ViewerTS = new System.Windows.Forms.ToolStrip();
            this.ToolSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.PanelView = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.StatusLabel = new System.Windows.Forms.ToolStripLabel();
            this.ViewerTS.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelView)).BeginInit();
            this.SuspendLayout();
            // 
            // ViewerTS
            // 
            this.ViewerTS.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolSep1,
            this.StatusLabel});
            this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.ViewerTS.Location = new System.Drawing.Point(0, 0);
            this.ViewerTS.Name = "ViewerTS";
            this.ViewerTS.Size = new System.Drawing.Size(415, 23);
            this.ViewerTS.TabIndex = 0;
            this.ViewerTS.Text = "toolStrip1";
            // 
            // ToolSep1
            // 
            this.ToolSep1.Name = "ToolSep1";
            this.ToolSep1.Size = new System.Drawing.Size(6, 23);
            // 
            // PanelView
            // 
            this.PanelView.AllowExternalDrop = true;
            this.PanelView.CreationProperties = null;
            this.PanelView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.PanelView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelView.Location = new System.Drawing.Point(0, 23);
            this.PanelView.Name = "PanelView";
            this.PanelView.Size = new System.Drawing.Size(415, 293);
            this.PanelView.TabIndex = 1;
            this.PanelView.ZoomFactor = 1D;
            // 
            // StatusLabel
            // 
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(48, 15);
            this.StatusLabel.Text = "<html>";
            // 
            // PanelViewer2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PanelView);
            this.Controls.Add(this.ViewerTS);
            this.Name = "PanelViewer2";
            this.Size = new System.Drawing.Size(415, 316);
            this.ViewerTS.ResumeLayout(false);
            this.ViewerTS.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion  
        private System.Windows.Forms.ToolStrip ViewerTS;
        private System.Windows.Forms.ToolStripSeparator ToolSep1;
        private System.Windows.Forms.Timer UpdateTimer;
        private Microsoft.Web.WebView2.WinForms.WebView2 PanelView;
        private System.Windows.Forms.ToolStripLabel StatusLabel;
    }
}
