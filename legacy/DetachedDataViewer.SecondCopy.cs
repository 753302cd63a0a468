/*
 * Moves an existing DataViewer and its toolbar out of their SplitterPanel into a separate dialog
 * and unmerges the main tool strip. On closing, the viewer goes back to that panel only if its
 * tree node is still selected. Disconnect and Connect pass communication suspension and resumption
 * on to the viewer.
 */
using System.Drawing;
using System.Windows.Forms;
using Norlania.Com;

class DetachedDataViewer : BaseDialog {
    DataViewer DataView;
    SplitterPanel OriginalAttachPoint;
    public DetachedDataViewer(MainForm root, int target_n, DataViewer v) : base(root, target_n) {
        Icon = MainForm.GlobalIcon;
        
        DataView = v;
        ClientSize = v.Size;
        Text = v.FullFileName;
        v.IsDetached = true;

        // The viewer's parent must be a SplitterPanel, or the cast throws; the panel is kept so
        // that closing can reattach the viewer there.
        var sp = (SplitterPanel)v.Parent;
        ToolStripManager.RevertMerge(ToolStripManager.FindToolStrip("MainToolStrip"));
        sp.Controls.Clear();
        OriginalAttachPoint = sp;

        Controls.Add(v);
        Controls.Add(v.ViewerToolBar);

        Root.AddDialog(this);

        FormClosing += delegate(object snd, FormClosingEventArgs evt) {
            DataView.IsDetached = false;
            // Clearing releases the viewer and toolbar from the dialog; when the node is not
            // selected they stay without a parent.
            Controls.Clear();
            Root.RemoveDialog(this);
            if (DataView.ViewerNode.IsSelected) {
                OriginalAttachPoint.Controls.Add(DataView);
                ToolStrip mts = ToolStripManager.FindToolStrip("MainToolStrip");
                if (DataView.ViewerToolBar != null) {
                    ToolStripManager.Merge(DataView.ViewerToolBar, mts);
                }
            }
        };
    }
    public override void Disconnect() {
        DataView.SuspendCom();
    }
    public override void Connect(ComV3 com) {
        DataView.ResumeCom(com);
    }
}
