/*
 * Moves a DataViewer out of its splitter panel into a separate dialog, and on closing puts it back
 * if its node is still selected. The constructor unmerges the main tool strip, empties the panel
 * and keeps it as the return point. The closing handler clears the detached flag and, when the
 * node is selected, re-adds the viewer and re-merges its toolbar. Connect and Disconnect pass the
 * link on to the viewer.
 */
using System.Windows.Forms;
using System.Drawing;

    internal class DetachedDataViewer : BaseDialog
    {
        private DataViewer DataView;
        private SplitterPanel OriginalAttachPoint;

        public DetachedDataViewer(MainForm root, int target_n, DataViewer v) : base(root, target_n)
        {
            Icon = MainForm.GlobalIcon;

            DataView = v;
            this.ClientSize = v.Size;
            Text = v.FullFileName;
            v.IsDetached = true;

            // A viewer whose parent isn't a SplitterPanel fails this cast; a viewer with no parent
            // gives null here and fails at the Clear below.
            SplitterPanel p = (SplitterPanel)v.Parent;
            ToolStripManager.RevertMerge(ToolStripManager.FindToolStrip("MainToolStrip"));
            p.Controls.Clear();
            OriginalAttachPoint = p;

            Controls.Add(v);
            Controls.Add(v.ViewerToolBar);
            Root.AddDialog(this);

            FormClosing += (object snd, FormClosingEventArgs evt) =>
            {
                DataView.IsDetached = false;
                this.Controls.Clear();

                Root.RemoveDialog(this);
                // Otherwise the viewer stays unattached, since its panel was emptied when it was
                // detached.
                if (DataView.ViewerNode.IsSelected)
                {
                    OriginalAttachPoint.Controls.Add(DataView);
                    ToolStrip toolbar = ToolStripManager.FindToolStrip("MainToolStrip");
                    if (DataView.ViewerToolBar != null)
                        ToolStripManager.Merge(DataView.ViewerToolBar, toolbar);
                }
            };
        }

        public override void Connect(Norlania.Com.ComV3 com)
        {
            DataView.ResumeCom(com);
        }

        public override void Disconnect()
        {
            DataView.SuspendCom();
        }
    }
