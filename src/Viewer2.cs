/*
 * Base user control for viewers hosted by a MainForm2. The root constructor copies the root's
 * settings and network references and fills the parent, while subclasses override the connection,
 * visibility and toolbar hooks. Node image, name and tree node are plain stored properties hidden
 * from designer serialization. ShowWaitDialog builds a wait dialog on the UI thread, queues its
 * modal display and hands it back to the caller.
 */
using System;
using System.Windows.Forms;
using Norlania;
using Norlania.Pdf;
using Target;
using System.ComponentModel;
using System.Drawing;
using BurnSysTools;
using static BurnSysTools.SysColors;
using static BurnSysTools.LogContext2;

public class Viewer2 : UserControl, IViewer2 {
    protected AppSettings AppSet;
    protected MainForm2 Root;
    protected Target.Network Net;

    public Viewer2 () {
    }
    /// <summary>
    /// Root must be non-null, because AppSet and Net are read from it here.
    /// </summary>
    public Viewer2 (MainForm2 root) {
        this.Root = root;
        this.AppSet = Root.AppSet;
        this.Net = Root.Net;
        this.Dock = DockStyle.Fill;
    }
    public virtual void ComChanged (bool connected) {
    }
    public virtual void VisibilityChanged (bool visible) {
        
    }
    /// <summary>
    /// Null means the viewer offers no toolbar unless a subclass overrides this.
    /// </summary>
    public virtual ToolStrip ViewerToolBar {
        get { return null;  }
    }
    protected Bitmap _NodeImage;
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual Bitmap ViewerNodeImage {
        get { return _NodeImage;  }
        set { _NodeImage = value;  }
    }
    protected string _NodeName;
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ViewerNodeName {
        get { return _NodeName;  }
        set { _NodeName = value;  }
    }
    TreeNode viewerNode;
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual TreeNode ViewerNode {
        get { return viewerNode;  }
        set { 
            viewerNode = value;
        }
    }

    internal OperationWaitDialog ShowWaitDialog (string caption, string message, string status) {
        OperationWaitDialog dlg = null;
        try {
            Form owner = null;
            ControlUtils.InvokeIfReq(this, () => {
                owner = this.FindForm();
                dlg = new OperationWaitDialog(caption, message, status);
                // Reading Handle creates the dialog's window on the UI thread before the dialog is
                // returned.
                var dummy = dlg.Handle;
            });
            // BeginInvoke queues ShowDialog so this method returns without waiting for the modal
            // loop, and the using block disposes the dialog once it closes.
            BeginInvoke(new MethodInvoker(() => {
                using (dlg) {
                    if (owner != null) dlg.ShowDialog(owner);
                    else dlg.ShowDialog();
                }
            }));
        } catch (Exception exception) {
            // On failure the dialog is disposed and null is returned, so callers must handle null.
            LOG.Warning("Can't show wait dialog '" + caption + "'", exception);
            if (dlg != null) ControlUtils.InvokeIfReq(this, () => dlg.Dispose());
            return null;
        }
        return dlg;
    }

    #region Component Designer generated code

    private void InitializeComponent() {
        this.SuspendLayout();
        // 
        // Viewer2
        // 
        this.Name = "Viewer2";
        this.ResumeLayout(false);
    }

    #endregion
}
