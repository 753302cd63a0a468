/*
 * Provides a base panel for the program's viewers. The two-argument constructor stores the main
 * form, its AppSet and Net and the target index, and docks the control to fill its parent. Until a
 * subclass overrides them, SuspendCom, ResumeCom and UpdateViewer do nothing and ViewerToolBar
 * returns null.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Norlania
{
    public class Viewer : UserControl, IViewer
    {
        protected MainForm Root;
        protected AppSettings AppSet;
        protected Target.Network Net;
        protected int TargetN;

        private TreeNode viewerNode;

        protected Bitmap NodeImage;
        protected string NodeName;

        public Viewer()
        {

        }

        /// <summary>
        /// Only this constructor sets Root, which StatusViewer dereferences on every read.
        /// </summary>
        public Viewer(MainForm root, int target_n)
        {
            this.Root = root;
            this.AppSet = Root.AppSet;
            this.Net = Root.Net;
            this.TargetN = target_n;

            this.Dock = DockStyle.Fill;
        }

        public virtual void SuspendCom()
        {

        }

        public virtual void ResumeCom(Com.ComV3 mcom)
        {

        }

        public virtual void UpdateViewer(Com.ComV3 mcom)
        {

        }

        public virtual ToolStrip ViewerToolBar
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Hidden stops the Windows Forms designer from writing this property, and the image and
        /// name properties below, into generated code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        virtual public TreeNode ViewerNode
        {
            get
            {
                return viewerNode;
            }
            set
            {
                this.viewerNode = value;
            }
        }

        virtual public StatusViewer StatusViewer
        {
            get
            {
                // Asks the main form on each read rather than caching, looked up by this viewer's
                // TargetN.
                return Root.GetStatusViewer(TargetN);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        virtual public Bitmap ViewerNodeImage
        {
            get
            {
                return NodeImage;

            }

            set
            {
                NodeImage = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ViewerNodeName
        {
            get
            {
                return NodeName;

            }

            set
            {
                NodeName = value;
            }
        }
    }

}
