/*
 * Gives a toolbar panel that creates, opens or bulk-imports workspace files and registers each one
 * as a DataViewer. Each viewer goes into the caller's list of lists and gets a child tree node
 * under this viewer's node. Slot 0 of that list is used when AppSet.ProjectFuseTargets is set;
 * otherwise the slot at TargetN is used. Creating and opening both follow the same order: look for
 * an already loaded file with the same name, add the viewer, build the node, then select it.
 * Target updates only decide, by user level, whether the New button shows.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Ionic.Utils;

/// <summary>
/// Class representing an viewer for communication frame data
/// </summary>
class DataListViewer : Viewer
{
    #region members

    /// <summary>
    /// Holds the reference passed to the constructor, so workspaces added here are seen by whoever
    /// owns the list. The outer index is the target slot; the inner list holds that slot's open
    /// workspaces.
    /// </summary>
    List<List<DataViewer>> DataViewers;
    
    // Counter for workspaces
    private int NewWksCounter;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStrip ViewerTS;
    private System.Windows.Forms.ToolStripButton NewButt;
    private System.Windows.Forms.ToolStripSeparator ToolSep1;
    private System.Windows.Forms.ToolStripButton OpenWksButton;
    private System.Windows.Forms.ToolStripSeparator ToolSep2;
    private System.Windows.Forms.ToolStripButton ImportDirButton;

    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="root">Link to root form</param>
    public DataListViewer(MainForm root, int target_n, List<List<DataViewer>> dataviewers)
        : base(root, target_n)
    {
        // Must run before anything else, because RefreshGui and ViewerToolBar use the toolbar
        // items it creates.
        InitializeComponent();
        this.Dock = DockStyle.Fill;

        DataViewers = dataviewers;
    }

    /// <summary>
    /// Viewer bar form parent
    /// </summary>
    public override ToolStrip ViewerToolBar
    {
        get
        {
            return this.ViewerTS;
        }
    }

    /// <summary>
    /// Called on target connection of monitor === V3/ZERO TARGET ===
    /// </summary>
    /// <param name="mcom">The COM frame received</param>
    public override void ResumeCom( Norlania.Com.ComV3 mcom )
    {
        byte tul = 0;
        // A negative TargetN falls back to the user level of target 0.
        if( TargetN >= 0 )
            tul = Net.Targets[TargetN].StatusData.UserLevel;
        else
            tul = Net.Targets[0].StatusData.UserLevel;

        // Only the New button and its separator depend on the level; Open and Import always stay
        // visible.
        RefreshGui(tul);

        return;

    }

    /// <summary>
    /// Called on target com update  === V3/ZERO TARGET ===
    /// </summary>
    /// <param name="com">The COM frame received</param>
    public override void UpdateViewer( Norlania.Com.ComV3 com )
    {
        byte tul = 0;
        
        // Same user-level lookup and refresh as ResumeCom.
        if( TargetN >= 0 )
            tul = Net.Targets[TargetN].StatusData.UserLevel;
        else
            tul = Net.Targets[0].StatusData.UserLevel;

        RefreshGui(tul);

        return;
    }

    // Create new workspace on click
    private void NewButt_Click( object sender, EventArgs e )
    {
        string filename = "NewWorkspace_" + NewWksCounter.ToString() + ".bw3";

        // An open dialog with CheckFileExists off serves as the chooser, so the user can type a
        // name that does not exist yet.
        OpenFileDialog OD = new OpenFileDialog();
        OD.Title = "New workspace ...";
        OD.Filter = "BSIv3 workspace (*.bw3)|*.bw3|Tutti i file (*.*)|*.*";
        OD.Multiselect = false;
        string d = AppSet.WorkingDataViewersDir;
        // Without fused targets, browsing starts in a subfolder named after the target, which
        // needs a valid TargetN here.
        if( !AppSet.ProjectFuseTargets )
            d = Path.Combine(AppSet.WorkingDataViewersDir, Net.Targets[TargetN].Name);
        OD.InitialDirectory = d;
        OD.CheckFileExists = false;

        if( OD.ShowDialog() != DialogResult.OK )
            return;

        filename = OD.FileName;

        // If the user confirms but the file is already loaded, its node is just selected and the
        // file is not overwritten.
        if( File.Exists(filename) )
        {
            if( MessageBox.Show("Workspace file already exists; do you want to overwrite it with an empty one?", "Workspace exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No )
                return;

            // if file is already loaded, activate
            for( int i = 0; i < DataViewers.Count; i++ )
            {
                for( int j = 0; j < DataViewers[i].Count; j++ )
                {
                    DataViewer p = DataViewers[i][j];
                    // object.Equals is an exact, case-sensitive string match that also tolerates a
                    // null FullFileName.
                    if( object.Equals(p.FullFileName, filename) )
                    {
                        TreeNode nn = p.ViewerNode;
                        nn.TreeView.SelectedNode = nn;

                        return;
                    }
                }
            }
        }

        DataViewer DV = new DataViewer(Root, TargetN);

        // Slot choice matches OpenWks, so duplicate checks over all slots find workspaces from
        // either path.
        if( AppSet.ProjectFuseTargets )
            DataViewers[0].Add(DV);
        else
            DataViewers[TargetN].Add(DV);

        DV.FullFileName = Path.GetFullPath(filename);
        // Writes the empty workspace to disk straight away, replacing any existing file once the
        // user has confirmed.
        DV.Save();

        // Image index 4 serves as both the normal and the selected icon.
        TreeNode node = new TreeNode(Path.GetFileNameWithoutExtension(DV.FullFileName), 4, 4);
        node.ToolTipText = DV.FullFileName;
        DV.ViewerNode = node;
        // Node and viewer point at each other through Tag and ViewerNode, so either can be reached
        // from the other.
        node.Tag = DV;
        ViewerNode.Nodes.Add( node );
        ViewerNode.ExpandAll();

        NewWksCounter++;

        ViewerNode.TreeView.SelectedNode = node;

        return;
    }

    // Open workspace on click
    private void OpenWksButton_Click( object sender, EventArgs e )
    {
        OpenFileDialog OD = new OpenFileDialog();
        OD.Title = "Open workspace ...";
        OD.Filter = "BSIv3 workspace (*.bw3)|*.bw3|Tutti i file (*.*)|*.*";
        OD.Multiselect = false;
        string d = AppSet.WorkingDataViewersDir;
        if( !AppSet.ProjectFuseTargets )
            d = Path.Combine(AppSet.WorkingDataViewersDir, Net.Targets[TargetN].Name);
        OD.InitialDirectory = d;

        if( OD.ShowDialog() != DialogResult.OK )
            return;

        OpenWks(OD.FileName);

        return;
    }

    /// <summary>
    /// Open Workspace from filename
    /// </summary>
    /// <param name="filename">Wks full name to open</param>
    public void OpenWks(string filename)
    {
        // First check if not already there
        for( int i = 0; i < DataViewers.Count; i++ )
        {
            for( int j = 0; j < DataViewers[i].Count; j++ )
            {
                DataViewer p = DataViewers[i][j];
                // Compares against the filename exactly as given, before any GetFullPath.
                if( object.Equals(p.FullFileName, filename) )
                {
                    // if file is already loaded, activate
                    TreeNode nn = p.ViewerNode;
                    nn.TreeView.SelectedNode = nn;
                    
                    return;
                }
            }
        }

        DataViewer DV = new DataViewer(Root,TargetN);

        // try open selected file if possible
        if( Path.GetExtension(filename).ToLower() == ".bw3" )
        {
            DV.FullFileName = Path.GetFullPath( filename );
            // On failure a message is shown and the method returns before the viewer is added to
            // any list or tree.
            if( DV.LoadWorkspace(DV.FullFileName) )
            {
                LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, string.Format("OpenWKS: '{0}' loaded", DV.FullFileName ));
            }
            else
            {
                MessageBox.Show( string.Format("Error opening file '{0}'",DV.FullFileName), "Open error", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }
        }

        if( AppSet.ProjectFuseTargets )
            DataViewers[0].Add(DV);
        else
            DataViewers[TargetN].Add(DV);

        TreeNode node = new TreeNode(Path.GetFileNameWithoutExtension(DV.FullFileName),4,4);
        node.ToolTipText = DV.FullFileName;
        DV.ViewerNode = node;
        node.Tag = DV;
        ViewerNode.Nodes.Add( node );
        ViewerNode.ExpandAll();

        // node.TreeView is only set once the node has been added, so selection must come after
        // Nodes.Add.
        node.TreeView.SelectedNode = node;

        return;
    }

    /// <summary>
    /// Refresh visual state
    /// </summary>
    /// <param name="ul"></param>
    private void RefreshGui( byte ul )
    {
        // E.g. with a minimum of 2, levels 0 and 1 hide New, and level 2 or higher shows it.
        bool can_new = ul >= AppSet.WorkingEditDataViewersMinUl;

        NewButt.Enabled = can_new;
        NewButt.Visible= can_new;

        // ToolSep1 is the first toolbar item, so it is hidden along with New.
        ToolSep1.Visible = can_new;

    }

    protected override void Dispose( bool disposing )
    {
        if( disposing && ( components != null ) )
            components.Dispose();
        base.Dispose( disposing );
    }

    /// <summary>
    /// Items are laid out left to right in Flow style: separator, New, separator, Open, Import.
    /// </summary>
    private void InitializeComponent()
    {
        this.ViewerTS = new System.Windows.Forms.ToolStrip();
        this.ToolSep1 = new System.Windows.Forms.ToolStripSeparator();
        this.NewButt = new System.Windows.Forms.ToolStripButton();
        this.ToolSep2 = new System.Windows.Forms.ToolStripSeparator();
        this.OpenWksButton = new System.Windows.Forms.ToolStripButton();
        this.ImportDirButton = new System.Windows.Forms.ToolStripButton();
        this.ViewerTS.SuspendLayout();
        this.SuspendLayout();
        this.ViewerTS.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.ToolSep1,
                this.NewButt,
                this.ToolSep2,
                this.OpenWksButton,
                this.ImportDirButton});
        this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
        this.ViewerTS.Location = new System.Drawing.Point(0, 0);
        this.ViewerTS.Name = "ViewerTS";
        this.ViewerTS.Size = new System.Drawing.Size(415, 23);
        this.ViewerTS.TabIndex = 0;
        this.ViewerTS.Text = "toolStrip1";
        this.ToolSep1.Name = "ToolSep1";
        this.ToolSep1.Size = new System.Drawing.Size(6, 23);
        this.NewButt.Image = global::Norlania.Properties.Resources.Add;
        this.NewButt.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.NewButt.Name = "NewButt";
        this.NewButt.Size = new System.Drawing.Size(74, 20);
        this.NewButt.Text = "New wks";
        this.NewButt.Click += new System.EventHandler(this.NewButt_Click);
        this.ToolSep2.Name = "ToolSep2";
        this.ToolSep2.Size = new System.Drawing.Size(6, 23);
        this.OpenWksButton.Image = global::Norlania.Properties.Resources.Open;
        this.OpenWksButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.OpenWksButton.Name = "OpenWksButton";
        this.OpenWksButton.Size = new System.Drawing.Size(68, 20);
        this.OpenWksButton.Text = "Open ...";
        this.OpenWksButton.Click += new System.EventHandler(this.OpenWksButton_Click);
        this.ImportDirButton.Image = global::Norlania.Properties.Resources.Open;
        this.ImportDirButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.ImportDirButton.Name = "ImportDirButton";
        this.ImportDirButton.Size = new System.Drawing.Size(90, 20);
        this.ImportDirButton.Text = "Import Dir...";
        this.ImportDirButton.Click += new System.EventHandler(this.ImportDirButton_Click);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.ViewerTS);
        this.Name = "DataListViewer";
        this.Size = new System.Drawing.Size(415, 316);
        this.ViewerTS.ResumeLayout(false);
        this.ViewerTS.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void ImportDirButton_Click(object sender, EventArgs e)
    {
        FolderBrowserDialogEx oOpenFileDialog = new FolderBrowserDialogEx();
        oOpenFileDialog.ShowNewFolderButton = false;
        // Browsing starts at the process's current directory.
        oOpenFileDialog.SelectedPath = System.Environment.CurrentDirectory;
        oOpenFileDialog.Description = "Select folder where to search for '.BW3' workspaces";
        if( oOpenFileDialog.ShowDialog() != DialogResult.OK )
            return;

        DirectoryInfo di = new DirectoryInfo(oOpenFileDialog.SelectedPath);
        // GetFiles searches only the chosen folder, not its subfolders.
        FileInfo[] bw3Files = di.GetFiles("*.bw3");
        foreach( FileInfo bw3 in bw3Files )
        {
            LOG.Info(string.Format("Adding '{0}'",bw3.FullName));
            // Each file gets its own try, so an exception is logged as a warning and the remaining
            // files are still imported. A LoadWorkspace failure shows a message box instead.
            try
            {
                OpenWks(bw3.FullName); 
            }
            catch (Exception exc) { LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING, "Unable to load workspace", exc); }
          
        }

    }
}
