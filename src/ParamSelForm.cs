/*
 * Modal dialog that lets the user pick a subset of parameters from a checkbox tree, with
 * parameters grouped by their path. The constructor fills the user-level combo and then calls
 * SetupParams, which filters the parameter list by completeness, access level and lock state and
 * builds the tree; choosing another level rebuilds it. Checking a node cascades down through
 * CheckAllChildNodes and up through Manage_PreviousNode, which also shades partly selected groups
 * light gray. ParSelectionList holds only leaf nodes, so VerifyOkButton and GetCheckedParams look
 * at leaves alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;

class ParamSelForm : Form
{
    /// <summary>
    /// Leaf nodes only, in the order they were first inserted; each leaf's Tag holds its Param.
    /// </summary>
    List<TreeNode> ParSelectionList = new List<TreeNode>();
    /// <summary>
    /// Parallel to UlCombo.Items: combo index i maps to user level UlValues[i]. Empty names are
    /// skipped, so for names {"A","","C"} the items are A and C and UlValues is {0,2}.
    /// </summary>
    List<byte> UlValues = new List<byte>();

    //Userlevel vom Gerät
    byte ActualUL;
    /// <summary>
    /// Full unfiltered list, kept so that SetupParams can filter again whenever the level changes.
    /// </summary>
    List<Param> ParStartList;
    ParamGroupDict ParamLockedPath;

    /// <summary>
    /// curr_ul is clamped to the last index of ul_names; with restrict_ul the combo offers only
    /// levels up to that clamped value.
    /// </summary>
    public ParamSelForm(string title, byte curr_ul, string[] ul_names, List<Param> list, ParamGroupDict pld, bool restrict_ul)
    {
        Font = System.Drawing.SystemFonts.MessageBoxFont;
        InitializeComponent();
        Icon = Norlania.MainForm2.GlobalIcon;
        Text = title;
        ParStartList = list;
        ParamLockedPath = pld;
        ActualUL = curr_ul;
        if (ActualUL >= ul_names.Length)
        {
            ActualUL = (byte)(ul_names.Length - 1);
        }

        // Setting AllCheck here runs AllCheck_CheckedChanged on the still empty tree, which
        // disables the tree, so the next line enables it again.
        AllCheck.Checked = true;
        ParCheckBox.Enabled = true;
        ParCheckBox.Nodes.Clear();
        okButt.Enabled = false;
        // The combo is still empty here, so SetUserLevel only stores the level; the combo
        // selection is made once the items are added below.
        SetUserLevel(ActualUL);

        UlCombo.Items.Clear();
        UlValues.Clear();
        byte max_ul = (byte)(ul_names.Length - 1);

        if (restrict_ul)
        {
            max_ul = ActualUL;
        }

        for (int i = 0; i <= max_ul; i++)
        {
            if (!string.IsNullOrEmpty(ul_names[i]))
            {
                UlCombo.Items.Add(ul_names[i]);
                UlValues.Add((byte)i);
            }
        }

        // If the current level has an empty name it is not in UlValues, so IndexOf gives -1 and no
        // item is selected. ActualUL already equals the selected value, so the change event raised
        // here does not rebuild the tree.
        UlCombo.SelectedIndex = UlValues.IndexOf(ActualUL);
        UlCombo.SelectedIndexChanged += new EventHandler(UlCombo_SelectedIndexChanged);

        SetupParams();

        if (restrict_ul)
        {
            HintLabel.Text += "\r\n\r\nNOTE: in order to select parameters for deeper user levels, it must be elevated BEFORE opening this dialog";
        }
    }

    void UlCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The tree is rebuilt only when the mapped level differs from ActualUL.
        byte selul = UlValues[UlCombo.SelectedIndex];

        if (selul != ActualUL)
        {
            ActualUL = selul;
            SetupParams();
        }
    }

    void AllCheck_CheckedChanged(object sender, EventArgs e)
    {
        // With Select All on, the tree is locked, and every node, including leaves not marked
        // BatchLoad, takes the same check state while gray shading is cleared. Checked changes
        // made from code raise AfterCheck with action Unknown, which ParCheckBox_AfterCheck
        // ignores.
        ParCheckBox.Enabled = !AllCheck.Checked;
        bool all_checked = AllCheck.Checked;

        for (int i = 0; i < ParCheckBox.Nodes.Count; i++)
        {
            TreeNode node = ParCheckBox.Nodes[i];
            node.Checked = all_checked;
            CheckAllChildNodes(node, false);
            node.BackColor = Color.Empty;
            ResetColorInAllChildNodes(node);
        }

        VerifyOkButton();
    }

    /// <summary>
    /// Nodes are built under a detached root first and then added to the view, so the view's node
    /// list is replaced in one pass.
    /// </summary>
    void SetupParams()
    {
        uint pcount = 0;
        uint visible_count = 0;
        ParCheckBox.Nodes.Clear();
        ParSelectionList.Clear();
        TreeNode root = new TreeNode();

        for (int i = 0; i < ParStartList.Count; i++)
        {
            pcount++;
            // ignore_par stays true only when every Data entry is present; a single null entry
            // makes it false and the parameter is skipped with a warning.
            bool ignore_par = true;

            foreach (Norlania.Com.ComV3.ParamData pd in ParStartList[i].Data)
            {
                if (pd == null)
                {
                    ignore_par = false;
                    break;
                }
            }

            if (!ignore_par)
            {
                LOG.Warning(string.Format("{0} ignored (not all data present)", ParStartList[i].Desc.FormatPathName()));
                continue;
            }

            // Only Data[0].Access is compared: a parameter whose access is above the selected
            // level is hidden.
            if (ParStartList[i].Data[0].Access > ActualUL)
            {
                continue;
            }

            ParamGroupData pgd = ParamLockedPath.FindLockData(ParStartList[i].Desc);
            if (pgd != null && pgd.Locked)
            {
                continue;
            }

            // pcount counts every parameter and visible_count only the inserted ones, so the log
            // reports e.g. 40 / 52 when 12 are filtered out.
            visible_count++;

            TreeNode tn = ParamInsertByName(root, ParStartList[i].Desc);
            tn.Tag = ParStartList[i];
        }

        for (int i = 0; i < root.Nodes.Count; i++)
        {
            ParCheckBox.Nodes.Add(root.Nodes[i]);
            // Top-level nodes start checked; useBatchLoad true then leaves leaves not marked
            // BatchLoad unchecked and red, and grays their ancestors.
            root.Nodes[i].Checked = true;
            CheckAllChildNodes(root.Nodes[i], true);

        }

        VerifyOkButton();

        if (visible_count != pcount)
        {
            LOG.Info(string.Format("ParamSelection: {0} / {1} parameter displayed", visible_count, pcount));
        }
        else
        {
            LOG.Info(string.Format("ParamSelection: {0} parameter displayed", visible_count));
        }
    }

    /// <summary>
    /// Walks pd.Path one segment per level, reusing the child keyed by that segment or creating it,
    /// then adds the leaf keyed by pd.Name. TreeNodeCollection key lookups ignore case. For Path
    /// {"A","B"} and Name "X" the leaf ends up at A &gt; B &gt; X.
    /// </summary>
    private TreeNode ParamInsertByName(TreeNode root, ParamDesc pd)
    {
        TreeNode curr_node = root;
        TreeNode key_node;

        for (int i = 0; i < pd.Path.Length; i++)
        {
            if (curr_node.Nodes.ContainsKey(pd.Path[i]))
            {
                curr_node = curr_node.Nodes[pd.Path[i]];
            }
            else
            {
                curr_node = curr_node.Nodes.Add(pd.Path[i], pd.Path[i]);
            }
        }

        // An existing node with this name is returned as is and not listed again, so SetupParams
        // overwrites its Tag with the later Param.
        key_node = curr_node.Nodes[pd.Name];
        if (key_node != null)
        {
            return key_node;
        }

        TreeNode tn = curr_node.Nodes.Add(pd.Name);
        tn.Name = pd.Name;

        ParSelectionList.Add(tn);
        return tn;
    }

    /// <summary>
    /// OK is enabled only when at least one leaf is checked; checked group nodes alone do not
    /// count.
    /// </summary>
    private void VerifyOkButton()
    {
        okButt.Enabled = false;

        for (int i = 0; i < ParSelectionList.Count; i++)
        {
            if (ParSelectionList[i].Checked)
            {
                okButt.Enabled = true;
                break;
            }
        }
    }

    /// <summary>
    /// The result follows ParSelectionList order, the order in which leaves were first inserted
    /// from ParStartList.
    /// </summary>
    public List<Param> GetCheckedParams()
    {
        List<Param> retlist = new List<Param>();

        for (int i = 0; i < ParSelectionList.Count; i++)
        {
            if (ParSelectionList[i].Checked)
            {
                retlist.Add((Param)ParSelectionList[i].Tag);
            }
        }

        return retlist;
    }

    /// <summary>
    /// Runs after each mouse release in the tree to refresh OK and to make Select All show whether
    /// every leaf is checked. The handler is detached while AllCheck is set, or
    /// AllCheck_CheckedChanged would overwrite the user's choices with all checked or all
    /// unchecked.
    /// </summary>
    void ParCheckBox_MouseUp(object sender, MouseEventArgs e)
    {
        VerifyOkButton();
        bool all_checked = true;

        foreach (TreeNode node in ParSelectionList)
        {
            if (!node.Checked)
            {
                all_checked = false;
            }
        }

        AllCheck.CheckedChanged -= new EventHandler(AllCheck_CheckedChanged);
        if (all_checked)
        {
            AllCheck.CheckState = CheckState.Checked;
        }
        else
        {
            AllCheck.CheckState = CheckState.Unchecked;
        }
        AllCheck.CheckedChanged += new EventHandler(AllCheck_CheckedChanged);
    }

    /// <summary>
    /// Benutzer-Funktion zum Selektieren aller Eltern und Kinder einer Node
    /// </summary>
    /// <param name="treeNode">
    /// Aktuelle Node bzw. Knoten
    /// </param>
    private void CheckAllChildNodes(TreeNode treeNode, bool useBatchLoad)
    {
        // Any node with children is treated as a group and recursed into; the cast below relies on
        // every childless node being a leaf whose Tag holds a Param.
        foreach (TreeNode node in treeNode.Nodes)
        {
            if (node.Nodes.Count > 0)
            {
                // wenn Kind-Knoten
                node.Checked = treeNode.Checked;
                CheckAllChildNodes(node, useBatchLoad);
            }
            else if (((Param)node.Tag).Desc.BatchLoad || !useBatchLoad)
            {
                // kein Kind-Knoten
                node.Checked = treeNode.Checked;
            }
            else
            {
                // When useBatchLoad is set, leaves not marked BatchLoad get red text and stay
                // unchecked. If their parent is checked, every ancestor up to the top is shaded
                // gray to show a partial selection. Only BackColor is reset elsewhere, so the red
                // text stays.
                node.ForeColor = Color.Red;
                node.Checked = false;

                if (treeNode.Checked)
                {
                    for (TreeNode end = node.Parent; null != end; end = end.Parent)
                    {
                        end.BackColor = Color.LightGray;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Clears BackColor on all descendants recursively; ForeColor and check states are left
    /// unchanged.
    /// </summary>
    private void ResetColorInAllChildNodes(TreeNode treeNode)
    {
        foreach (TreeNode node in treeNode.Nodes)
        {
            node.BackColor = Color.Empty;
            if (node.Nodes.Count > 0)
            {
                ResetColorInAllChildNodes(node);
            }
        }
    }

    private void ParCheckBox_AfterCheck(object sender, TreeViewEventArgs e)
    {
        // Only user actions such as mouse or keyboard are handled; checks set by
        // CheckAllChildNodes or Manage_PreviousNode raise this event with Unknown and would
        // otherwise recurse.
        if (e.Action != TreeViewAction.Unknown)
        {
            //Child-Nodes Name auf Aktivierung einstellen
            //vorerst mal je nach Checked-Status der Parent-Node!
            //also selektieren -> alle parents selektieren...

            if (e.Node.Nodes.Count > 0)
            {
                /* Calls the CheckAllChildNodes method, passing in the current 
                Checked value of the TreeNode whose checked state changed. */
                CheckAllChildNodes(e.Node, false);
            }
            // After a group cascade, this node's shading and every ancestor's check state are
            // recomputed.
            Manage_PreviousNode(e.Node);
        }
    }

    /// <summary>
    /// Benutzerfunktion für die Parent-Node des aktuell selektierten Knoten
    /// </summary>
    /// <param name="node"></param>
    void Manage_PreviousNode(TreeNode node)
    {
        /*
         * Funktion entscheidet wann die Parent Node
         * auf LightGray (notChecked) gestellt wird
         * 
         * LightGray wenn childs unterschiedlich sind oder selbst LightGray
         * checked sonst
         */
        bool lg = false;

        //eigene Node des aktuellen Knoten
        TreeNode parentNode = node.Parent;

        //Child-Node des EIGENEN Knoten!
        TreeNodeCollection nodes = node.Nodes;
        // This node is gray when any child is gray or the children disagree; e.g. leaf A checked
        // and leaf B unchecked gray their group.
        if (nodes.Count > 0)
        {
            /*
             * auf ungleiche Ckecked-States catchen
             * bzw auf LightGray fuer "weitergereichte" Farbe
             */
            bool chk = node.Nodes[0].Checked;
            foreach (TreeNode tn in nodes)
            {
                Color col = tn.BackColor;

                //wenn Child-Node LıghtGray, dann auch Parent-Node lightGray.
                if (col.Equals(Color.LightGray))
                {
                    lg = true;
                    break;
                }

                //keine weitere farbliche Vererbung
                if (tn.Checked != chk)
                {
                    //wenn childnodes ungleichen Checkstatus aufweisen,
                    //dann Parent auf lightgray.
                    lg = true;
                    break;
                }
            }

            //einstellen der EIGENEN node, also die die vorhin noch Parent war...
            if (lg == true)
            {
                node.BackColor = Color.LightGray;
            }
            else
            {
                node.BackColor = Color.Empty;
            }

            //alle not check sind gleich - abfragen
            bool gc = true;
            foreach (TreeNode tn in nodes)
            {
                if (tn.Checked)
                {
                    gc = false;
                    break;
                }
            }

            // When no child is checked, shading on this node and its direct children is cleared.
            if (gc == true)
            {
                //alte farben loeschen in diesem Knoten
                node.BackColor = Color.Empty;
                foreach (TreeNode tn in nodes)
                {
                    tn.BackColor = Color.Empty;
                }
            }
        }
        //else :
        //Kommen wir in die Schleife ist unsere Knoten checked, egal ob true/false
        //wichtig ist nur: Parent-Node JEDER Node wo der Check geändert wird steht sicher auf checked

        //set the parent node's checked state too, as needed
        if (null != parentNode)
        {
            TreeNodeCollection nodes2 = parentNode.Nodes;
            int count = parentNode.GetNodeCount(false);

            // A checked node forces its parent checked; an unchecked node leaves the parent
            // checked only if some sibling still is. The same step then repeats one level up until
            // the top-level node.
            if (node.Checked)
            {
                node.Parent.Checked = true;
            }
            else
            {
                //gegebenenfalls
                bool hasChecked = false;
                for (int i = 0; i < count; ++i)
                {
                    //solange checked bis zumindest ein child checked ist
                    if (nodes2[i].Checked)
                    {
                        hasChecked = true;
                        break;
                    }
                }

                node.Parent.Checked = hasChecked;
            }

            //rekursive Selbstaufrufung
            Manage_PreviousNode(parentNode);
        }
    }

    /// <summary>
    /// Stores the level and selects it in the combo only when the level value is below the item
    /// count.
    /// </summary>
    void SetUserLevel(byte param_ul)
    {
        ActualUL = param_ul;
        if (param_ul < UlCombo.Items.Count)
        {
            UlCombo.SelectedIndex = UlValues.IndexOf(param_ul);
        }
    }

    ///////////////////////////////////////////////////////////////////////////////
    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer components;
    /// <summary>
    /// okButt carries DialogResult.OK and serves as AcceptButton, while cancelButt carries Cancel
    /// and serves as CancelButton.
    /// </summary>
    private System.Windows.Forms.Button okButt;
    private System.Windows.Forms.Button cancelButt;
    CheckBox AllCheck;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    /// <summary>
    /// Tree view with checkboxes; its AfterCheck and MouseUp events drive the cascade and the OK
    /// state.
    /// </summary>
    private System.Windows.Forms.TreeView ParCheckBox;
    private System.Windows.Forms.Label HintLabel;
    private System.Windows.Forms.ComboBox UlCombo;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.PictureBox pictureBox1;

    /// <summary>
    /// Disposes the designer component container when disposing, then the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParamSelForm));
        this.okButt = new System.Windows.Forms.Button();
        this.cancelButt = new System.Windows.Forms.Button();
        this.AllCheck = new System.Windows.Forms.CheckBox();
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.HintLabel = new System.Windows.Forms.Label();
        this.ParCheckBox = new System.Windows.Forms.TreeView();
        this.UlCombo = new System.Windows.Forms.ComboBox();
        this.label2 = new System.Windows.Forms.Label();
        this.pictureBox1 = new System.Windows.Forms.PictureBox();
        this.tableLayoutPanel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        this.SuspendLayout();
        this.okButt.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
        this.okButt.AutoSize = true;
        this.tableLayoutPanel1.SetColumnSpan(this.okButt, 2);
        this.okButt.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.okButt.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.okButt.Location = new System.Drawing.Point(9, 481);
        this.okButt.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);
        this.okButt.Name = "okButt";
        this.okButt.Padding = new System.Windows.Forms.Padding(5);
        this.okButt.Size = new System.Drawing.Size(133, 45);
        this.okButt.TabIndex = 0;
        this.okButt.Text = "&Ok";
        this.okButt.UseVisualStyleBackColor = true;
        this.cancelButt.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.cancelButt.AutoSize = true;
        this.cancelButt.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButt.Location = new System.Drawing.Point(489, 485);
        this.cancelButt.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);
        this.cancelButt.Name = "cancelButt";
        this.cancelButt.Padding = new System.Windows.Forms.Padding(5);
        this.cancelButt.Size = new System.Drawing.Size(133, 37);
        this.cancelButt.TabIndex = 0;
        this.cancelButt.Text = "&Cancel";
        this.cancelButt.UseVisualStyleBackColor = true;
        this.AllCheck.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.AllCheck.AutoSize = true;
        this.AllCheck.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.AllCheck.Location = new System.Drawing.Point(505, 125);
        this.AllCheck.Margin = new System.Windows.Forms.Padding(17, 15, 17, 15);
        this.AllCheck.Name = "AllCheck";
        this.tableLayoutPanel1.SetRowSpan(this.AllCheck, 2);
        this.AllCheck.Size = new System.Drawing.Size(102, 24);
        this.AllCheck.TabIndex = 6;
        this.AllCheck.Text = "&Select All";
        this.AllCheck.UseVisualStyleBackColor = true;
        this.AllCheck.CheckedChanged += new System.EventHandler(this.AllCheck_CheckedChanged);
        this.tableLayoutPanel1.ColumnCount = 3;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
        this.tableLayoutPanel1.Controls.Add(this.HintLabel, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.cancelButt, 2, 4);
        this.tableLayoutPanel1.Controls.Add(this.ParCheckBox, 0, 3);
        this.tableLayoutPanel1.Controls.Add(this.okButt, 0, 4);
        this.tableLayoutPanel1.Controls.Add(this.UlCombo, 1, 2);
        this.tableLayoutPanel1.Controls.Add(this.AllCheck, 2, 1);
        this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
        this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 2);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(5);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(9, 7, 9, 7);
        this.tableLayoutPanel1.RowCount = 5;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
        this.tableLayoutPanel1.Size = new System.Drawing.Size(633, 533);
        this.tableLayoutPanel1.TabIndex = 7;
        this.HintLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.HintLabel.AutoSize = true;
        this.tableLayoutPanel1.SetColumnSpan(this.HintLabel, 3);
        this.HintLabel.Location = new System.Drawing.Point(9, 22);
        this.HintLabel.Margin = new System.Windows.Forms.Padding(0, 15, 0, 15);
        this.HintLabel.Name = "HintLabel";
        this.HintLabel.Size = new System.Drawing.Size(526, 68);
        this.HintLabel.TabIndex = 9;
        this.HintLabel.Text = resources.GetString("HintLabel.Text");
        this.ParCheckBox.CheckBoxes = true;
        this.tableLayoutPanel1.SetColumnSpan(this.ParCheckBox, 3);
        this.ParCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ParCheckBox.Location = new System.Drawing.Point(9, 170);
        this.ParCheckBox.Margin = new System.Windows.Forms.Padding(0);
        this.ParCheckBox.Name = "ParCheckBox";
        this.ParCheckBox.Size = new System.Drawing.Size(615, 306);
        this.ParCheckBox.TabIndex = 7;
        this.ParCheckBox.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.ParCheckBox_AfterCheck);
        this.ParCheckBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ParCheckBox_MouseUp);
        this.UlCombo.Dock = System.Windows.Forms.DockStyle.Fill;
        this.UlCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.UlCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.UlCombo.FormattingEnabled = true;
        this.UlCombo.Location = new System.Drawing.Point(53, 134);
        this.UlCombo.Margin = new System.Windows.Forms.Padding(4);
        this.UlCombo.Name = "UlCombo";
        this.UlCombo.Size = new System.Drawing.Size(431, 33);
        this.UlCombo.TabIndex = 10;
        this.UlCombo.SelectedIndexChanged += new System.EventHandler(this.UlCombo_SelectedIndexChanged);
        this.label2.AutoSize = true;
        this.tableLayoutPanel1.SetColumnSpan(this.label2, 2);
        this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label2.Location = new System.Drawing.Point(13, 109);
        this.label2.Margin = new System.Windows.Forms.Padding(4);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(98, 17);
        this.label2.TabIndex = 11;
        this.label2.Text = "USERLEVEL";
        this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Right;
        this.pictureBox1.Image = global::Norlania.Properties.Resources.User;
        this.pictureBox1.Location = new System.Drawing.Point(13, 134);
        this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Size = new System.Drawing.Size(32, 32);
        this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.pictureBox1.TabIndex = 12;
        this.pictureBox1.TabStop = false;
        this.AcceptButton = this.okButt;
        this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.CancelButton = this.cancelButt;
        this.ClientSize = new System.Drawing.Size(633, 533);
        this.Controls.Add(this.tableLayoutPanel1);
        this.Margin = new System.Windows.Forms.Padding(5);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(640, 580);
        this.Name = "ParamSelForm";
        this.ShowIcon = false;
        this.Text = "<title>";
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        this.ResumeLayout(false);

    }

    #endregion
}
