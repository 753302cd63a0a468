/*
 * Lists workspace files (.bw3) as child nodes under this viewer's own tree node, and keeps their
 * viewers in a list shared with the code that created this panel. Three toolbar buttons create an
 * empty workspace, open one chosen file, or open every .bw3 file in a chosen folder. Opening one
 * file and opening a folder both go through OpenWks, which selects the existing node when a path
 * is already listed. A timer polls the first network target's user level and shows or hides the
 * New button accordingly.
 */
using Norlania;
using Ionic.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal class DataListViewer2 : Viewer2
{
    /// <summary>
    /// Holds the list reference passed to the constructor, so viewers added here also appear in the
    /// caller's list.
    /// </summary>
    private List<DataViewer2> DataViewers;
    /// <summary>
    /// Advances only after a new workspace has been saved and added to the tree.
    /// </summary>
    private int NewWksCounter;
    private IContainer components;
    private ToolStrip ViewerTS;
    private ToolStripButton NewButt;
    private ToolStripSeparator ToolSep1;
    private ToolStripButton OpenWksButton;
    private ToolStripSeparator ToolSep2;
    private ToolStripButton ImportDirButton;
    private System.Windows.Forms.Timer UpdateTimer;

    public DataListViewer2(MainForm2 root, List<DataViewer2> dataviewers) : base(root)
    {
        this.InitializeComponent();
        this.Dock = (DockStyle.Fill);
        this.DataViewers = dataviewers;
        this.UpdateTimer.Interval = AppSet.WorkingStatusPollTime;
        this.UpdateTimer.Enabled = true;
        this.UpdateTimer.Tick += delegate(object sender, EventArgs args)
        {
            // Reads Targets[0] on every tick, so the network needs at least one target while this
            // panel exists.
            byte userLevel = this.Net.Targets[0].StatusData.UserLevel;
            this.RefreshGui(userLevel);
        };
    }

    public override ToolStrip ViewerToolBar => this.ViewerTS;

    private void NewButt_Click(object sender, EventArgs e)
    {
        string fileName = "NewWorkspace_" + this.NewWksCounter.ToString() + ".bw3";
        OpenFileDialog dialog = new OpenFileDialog {
            Title = "New workspace ...",
            Filter = "BSIv3 workspace (*.bw3)|*.bw3|Tutti i file (*.*)|*.*",
            Multiselect = false
        };
        string workingDataViewersDir = AppSet.WorkingDataViewersDir;
        dialog.InitialDirectory = workingDataViewersDir;
        // Turning off the existence check lets this open dialog accept a name that does not exist
        // yet, so it works as a "new file" picker.
        dialog.CheckFileExists = false;
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            fileName = dialog.FileName;
            if (File.Exists(fileName))
            {
                if (MessageBox.Show("Workspace file already exists; do you want to overwrite it with an empty one?", "Workspace exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }
                // When the user agreed to overwrite but the file is already open, its node is
                // selected and nothing is written.
                for (int i = 0; i < this.DataViewers.Count; i++)
                {
                    DataViewer2 viewer1 = this.DataViewers[i];
                    if (object.Equals(viewer1.FullFileName, fileName))
                    {
                        TreeNode viewerNode = viewer1.ViewerNode;
                        viewerNode.TreeView.SelectedNode = viewerNode;
                        return;
                    }
                }
            }
            DataViewer2 viewer = new DataViewer2(this.Root);
            this.DataViewers.Add(viewer);
            viewer.FullFileName = Path.GetFullPath(fileName);
            // Writes the empty workspace to disk at once, which replaces the contents of an
            // existing file after the user confirms.
            viewer.Save();
            // Image index 4 is used for both the normal and the selected state, as in OpenWks.
            TreeNode node = new TreeNode(Path.GetFileNameWithoutExtension(viewer.FullFileName), 4, 4) {
                ToolTipText = viewer.FullFileName
            };
            viewer.ViewerNode = node;
            node.Tag = (viewer);
            this.ViewerNode.Nodes.Add(node);
            this.ViewerNode.ExpandAll();
            this.NewWksCounter++;
            this.ViewerNode.TreeView.SelectedNode = (node);
        }
    }

    private void OpenWksButton_Click(object sender, EventArgs e)
    {
        OpenFileDialog dialog = new OpenFileDialog {
            Title = "Open workspace ...",
            Filter = "BSIv3 workspace (*.bw3)|*.bw3|Tutti i file (*.*)|*.*",
            Multiselect = false
        };
        string workingDataViewersDir = AppSet.WorkingDataViewersDir;
        dialog.InitialDirectory = workingDataViewersDir;
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            this.OpenWks(dialog.FileName);
        }
    }

    public void OpenWks(string filename)
    {
        // Matches by exact string equality against each viewer's stored full path.
        for (int i = 0; i < this.DataViewers.Count; i++)
        {
            DataViewer2 viewer1 = this.DataViewers[i];
            if (object.Equals(viewer1.FullFileName, filename))
            {
                TreeNode viewerNode = viewer1.ViewerNode;
                viewerNode.TreeView.SelectedNode = viewerNode;
                return;
            }
        }
        DataViewer2 viewer = null;
        // Accepts the .bw3 extension in any letter case. Any other file is only logged, with no
        // message box, and no node is added.
        if (Path.GetExtension(filename).ToLower() == ".bw3")
        {
            try
            {
                viewer = DataViewer2.CreateFromModel(this.Root, new DataViewerModel(filename, this.Net));
                viewer.FullFileName = Path.GetFullPath(filename);
                LOG.Info("OpenWKS '" + viewer.FullFileName + "': loaded");
                this.DataViewers.Add(viewer);
            }
            catch (Exception exception)
            {
                LOG.Error("OpenWKS '" + filename + "': error", exception);
                MessageBox.Show("Error opening file '" + filename + "'", "Open error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
        }
        else
        {
            LOG.Error("OpenWKS '" + filename + "': unknown file type");
            return;
        }
        TreeNode node = new TreeNode(Path.GetFileNameWithoutExtension(viewer.FullFileName), 4, 4) {
            ToolTipText = viewer.FullFileName
        };
        viewer.ViewerNode = node;
        node.Tag = (viewer);
        this.ViewerNode.Nodes.Add(node);
        this.ViewerNode.ExpandAll();
        node.TreeView.SelectedNode = (node);
    }

    private void ImportDirButton_Click(object sender, EventArgs e)
    {
        FolderBrowserDialogEx dialog = new FolderBrowserDialogEx {
            ShowNewFolderButton = false,
            SelectedPath = Environment.CurrentDirectory,
            Description = "Select folder where to search for '.BW3' workspaces"
        };
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            // Searches only the chosen folder itself, not its subfolders.
            FileInfo[] files = new DirectoryInfo(dialog.SelectedPath).GetFiles("*.bw3");
            for (int i = 0; i < files.Length; i++)
            {
                LOG.Info(string.Format("Adding '{0}'", files[i].FullName));
                try
                {
                    // Each file is opened on its own, so a failure is logged as a warning and the
                    // loop goes on to the next file.
                    this.OpenWks(files[i].FullName);
                }
                catch (Exception exception)
                {
                    LOG.Warning("Cannot load workspace", exception);
                }
            }
        }
    }

    private void RefreshGui(byte ul)
    {
        // The minimum is inclusive. For example, with a minimum of 2, level 1 hides the button and
        // level 2 shows it. The separator is hidden with it so no stray divider remains.
        bool flag = ul >= AppSet.WorkingEditDataViewersMinUl;
        this.NewButt.Enabled = flag;
        this.NewButt.Visible = flag;
        this.ToolSep1.Visible = flag;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            // The container owns UpdateTimer, so disposing it also disposes the timer.
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The toolbar order is separator, New, separator, Open, Import Dir.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        this.ViewerTS = new ToolStrip();
        this.ToolSep1 = new ToolStripSeparator();
        this.NewButt = new ToolStripButton();
        this.ToolSep2 = new ToolStripSeparator();
        this.OpenWksButton = new ToolStripButton();
        this.ImportDirButton = new ToolStripButton();
        this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
        this.ViewerTS.SuspendLayout();
        base.SuspendLayout();
        this.ViewerTS.GripStyle = ToolStripGripStyle.Hidden;
        ToolStripItem[] toolStripItems = new ToolStripItem[] { this.ToolSep1, this.NewButt, this.ToolSep2, this.OpenWksButton, this.ImportDirButton };
        this.ViewerTS.Items.AddRange(toolStripItems);
        this.ViewerTS.LayoutStyle = ToolStripLayoutStyle.Flow;
        this.ViewerTS.Location = new Point(0, 0);
        this.ViewerTS.Name = "ViewerTS";
        this.ViewerTS.Size = new Size(0x19f, 0x17);
        this.ViewerTS.TabIndex = 0;
        this.ViewerTS.Text = "toolStrip1";
        this.ToolSep1.Name = "ToolSep1";
        this.ToolSep1.Size = new Size(6, 0x17);
        this.NewButt.Image = Norlania.Properties.Resources.Add;
        this.NewButt.ImageTransparentColor = Color.Magenta;
        this.NewButt.Name = "NewButt";
        this.NewButt.Size = new Size(0x4a, 0x14);
        this.NewButt.Text = "New wks";
        this.NewButt.Click += new EventHandler(this.NewButt_Click);
        this.ToolSep2.Name = "ToolSep2";
        this.ToolSep2.Size = new Size(6, 0x17);
        this.OpenWksButton.Image = Norlania.Properties.Resources.Open;
        this.OpenWksButton.ImageTransparentColor = Color.Magenta;
        this.OpenWksButton.Name = "OpenWksButton";
        this.OpenWksButton.Size = new Size(0x44, 0x14);
        this.OpenWksButton.Text = "Open ...";
        this.OpenWksButton.Click += new EventHandler(this.OpenWksButton_Click);
        this.ImportDirButton.Image = Norlania.Properties.Resources.Open;
        this.ImportDirButton.ImageTransparentColor = Color.Magenta;
        this.ImportDirButton.Name = "ImportDirButton";
        this.ImportDirButton.Size = new Size(90, 0x14);
        this.ImportDirButton.Text = "Import Dir...";
        this.ImportDirButton.Click += new EventHandler(this.ImportDirButton_Click);
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.ViewerTS);
        base.Name = "DataListViewer2";
        base.Size = new Size(0x19f, 0x13c);
        this.ViewerTS.ResumeLayout(false);
        this.ViewerTS.PerformLayout();
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
