using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania;

/// <summary>
/// Detached view of a DataViewer2 instance.
/// After detach, the control is moved into this Form; on close it is restored to the original
/// SplitterPanel if its node is still selected.
/// </summary>
class DetachedDataViewer2 : Form
{
    DataViewer2 DataViewer;
    SplitterPanel OriginalAttachPoint;

    public DetachedDataViewer2(DataViewer2 v)
    {
        DataViewer = v;
        this.ClientSize = v.Size;
        this.Text = v.FullFileName;
        Icon = MainForm2.GlobalIcon;

        // Detach mode: hide the Detach button on the viewer itself
        v.SetDetachButtonVisibility(false);
        v.IsDetached = true;

        // The cast assumes the viewer currently sits directly in a SplitterPanel; any other parent
        // throws InvalidCastException here.
        var sp = (SplitterPanel)v.Parent;
        // Revert any merged viewer toolbar items from the main toolstrip now
        var mainTs = ToolStripManager.FindToolStrip("MainToolStrip");
        // The viewer toolbar must be unmerged before it is added to this Form, otherwise its items
        // would stay in the main toolstrip.
        ToolStripManager.RevertMerge(mainTs);

        // Detach the control from the original SplitterPanel
        sp.Controls.Clear();
        OriginalAttachPoint = sp;

        // Attach control and its viewer toolbar into this Form
        this.Controls.Add(v);
        this.Controls.Add(v.ViewerToolBar);

        // On close: restore control to the SplitterPanel and re-attach
        FormClosing += (snd, evt) =>
        {
            DataViewer.IsDetached = false;
            // Controls are cleared first so the viewer can be re-parented; if its node is no
            // longer selected it is left without a parent.
            Controls.Clear();

            if (DataViewer.ViewerNode.IsSelected)
            {
                OriginalAttachPoint.Controls.Add(DataViewer);
                // Re-merge viewer toolbar into main toolstrip
                var mainTs2 = ToolStripManager.FindToolStrip("MainToolStrip");
                if (DataViewer.ViewerToolBar != null)
                    ToolStripManager.Merge(DataViewer.ViewerToolBar, mainTs2);
            }
            // Uses the captured constructor argument, which is the same instance as
            // DataViewer.
            v.SetDetachButtonVisibility(true);
        };
    }
}
