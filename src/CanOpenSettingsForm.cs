/*
 * Presents a modal settings dialog for a CANopen logger. The constructor copies the caller's
 * settings into SelectedSet and pushes each value into a control through the Set* helpers. Combo
 * boxes write their choice back into SelectedSet from their SelectedIndexChanged handlers. Every
 * text box change goes through ValidateForm, which parses all the fields, stores the valid ones,
 * paints the invalid ones red and enables or disables the OK button. The font is held apart in
 * SelectedFont and changes only through the font dialog. OK and Cancel close the form through
 * their DialogResult values, and AcceptButton and CancelButton map Enter and Escape to them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Dialog that edits a copy of the passed settings. The caller reads SelectedSet and SelectedFont
/// after OK; the passed object is never written.
/// </summary>
public class CanOpenSettingsForm : System.Windows.Forms.Form
{
    /// <summary>
    /// Working copy that the handlers and ValidateForm write into while the user edits, so after
    /// Cancel it can still hold edited values.
    /// </summary>
    public CanOpenSettings SelectedSet;
    /// <summary>
    /// Starts as the font passed to the constructor and is replaced only when the font dialog
    /// returns OK.
    /// </summary>
    public System.Drawing.Font SelectedFont;

    /// <summary>
    /// Released by Dispose only when it is not null.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.Label NodeLabel;
    private System.Windows.Forms.ComboBox CanbusBaudCombo;
    private System.Windows.Forms.Label BitLabel;
    private System.Windows.Forms.ComboBox DisplayCombo;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label FontLabel;
    private System.Windows.Forms.Button FontButton;
    private System.Windows.Forms.GroupBox CanbusGB;
    private System.Windows.Forms.GroupBox LoggerGB;
    private System.Windows.Forms.GroupBox CoaGB;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ComboBox CoaBaudCombo;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox CoaChannelTb;
    private System.Windows.Forms.TextBox CoaNetAddrTb;
    private System.Windows.Forms.TextBox CoaComPort;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.ComboBox MediumCombo;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button CancelButt;
    private System.Windows.Forms.TextBox NodeTb;

    public CanOpenSettingsForm(CanOpenSettings set, Font msg_font)
    {
        // Creates the controls and attaches their handlers first, so the value setters below
        // already trigger those handlers.
        InitializeComponent();

        // Set values to the controls
        SelectedSet = new CanOpenSettings(set);
        // Setting a combo index fires its SelectedIndexChanged handler, which writes back into
        // SelectedSet, so the copy above must exist before these calls.
        SetMedium(set.CanOpenMedium);
        SetBitrate(set.CanbusBitrate);
        // Only the low 7 bits are shown, so 0x85 appears as 5. ValidateForm then parses the text
        // back into CanbusNodeID.
        NodeTb.Text = (set.CanbusNodeID & 0x7F).ToString( );

        // Selecting the index runs DisplayCombo_SelectedIndexChanged, which stores the same mode
        // back into SelectedSet.
        SetMode(set.CanOpenDisplayMode);

        // Each text setter fires TextChanged and so ValidateForm. Fields not yet filled fail and
        // show red until a later setter runs it again.
        SetCoaNetAddr(set.CoaNetAddress);
        SetCoaChannel(set.CoaChannel);
        SetCoaComport(set.CoaComPort);
        // An unlisted CoA rate leaves the combo with no selection, so no handler runs and the
        // copied rate stays in SelectedSet.
        SetCoaBaudrate(set.CoaBaudrate);

        // Runs last; it sets only the label and SelectedFont and never touches SelectedSet.
        SetMsgFont(msg_font);
    }

    private void SetMsgFont( Font msg_font )
    {
        // For example, a 10-point bold font shows its name followed by Size:10 Style:Bold.
        FontLabel.Text = String.Format("Font:{0}  Size:{1}  Style:{2}", msg_font.Name, msg_font.Size, msg_font.Style);
        SelectedFont = msg_font;
    }

    private void SetMedium(CanOpenLoggerMedium medium)
    {
        switch (medium)
        {
            // Any unknown medium falls back to the CAN-bus entry.
            default:
            case CanOpenLoggerMedium.Canbus: MediumCombo.SelectedIndex = 0; break;
            case CanOpenLoggerMedium.Coa:    MediumCombo.SelectedIndex = 1; break;
        }
    }

    private void SetMode(DisplayMode mode)
    {
        switch( mode )
        {
            default:
            case DisplayMode.Log:     DisplayCombo.SelectedIndex = 0; break;
            case DisplayMode.Overlay: DisplayCombo.SelectedIndex = 1; break;
        }
    }

    /// <summary>
    /// Values are kbit/s. An unlisted rate leaves the combo as it was, so no handler runs and
    /// SelectedSet keeps the copied rate.
    /// </summary>
    private void SetBitrate(uint baudrate)
    {
        switch (baudrate)
        {
            case 10:   CanbusBaudCombo.SelectedIndex = 0; break;
            case 20:   CanbusBaudCombo.SelectedIndex = 1; break;
            case 50:   CanbusBaudCombo.SelectedIndex = 2; break;
            case 125:  CanbusBaudCombo.SelectedIndex = 3; break;
            case 250:  CanbusBaudCombo.SelectedIndex = 4; break;
            case 500:  CanbusBaudCombo.SelectedIndex = 5; break;
            case 1000: CanbusBaudCombo.SelectedIndex = 6; break;
        }
    }

    private void SetCoaComport(string comport)
    {
        // The text is shown exactly as given; the resulting TextChanged runs ValidateForm, which
        // checks it and stores it.
        CoaComPort.Text = comport;
    }

    private void SetCoaNetAddr(UInt16 netaddr)
    {
        // Written as 0x plus four hex digits, e.g. 0x00AB, a form ValidateForm accepts back.
        CoaNetAddrTb.Text = String.Format("0x{0:X4}", netaddr);
    }

    private void SetCoaChannel(byte ch)
    {
        // Two hex digits cover the whole byte, so channel 5 shows as 0x05.
        CoaChannelTb.Text = String.Format("0x{0:X2}", ch);
    }

    private void SetCoaBaudrate(UInt32 baudrate)
    {
        // Values are in bit/s and must equal an item's text exactly, because the combo handler
        // parses that text back into the number.
        switch (baudrate)
        {
            case 9600:   CoaBaudCombo.SelectedIndex = 0; break;
            case 115200: CoaBaudCombo.SelectedIndex = 1; break;
            case 230400: CoaBaudCombo.SelectedIndex = 2; break;
        }
    }

    // -= Events procedures =-
    private void NodeTB_TextChanged(object sender, EventArgs e)
    {
        ValidateForm();
    }

    private void CoaNetAddrTb_TextChanged(object sender, EventArgs e)
    {
        // Each text box handler revalidates the whole form, so editing one field also stores again
        // every other field that parses.
        ValidateForm();
    }

    private void CoaChannelTb_TextChanged(object sender, EventArgs e)
    {
        ValidateForm();
    }

    private void CoaComPort_TextChanged(object sender, EventArgs e)
    {
        ValidateForm();
    }


    private void CanBaudCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Indexes must match SetBitrate and the item order in InitializeComponent.
        switch (CanbusBaudCombo.SelectedIndex)
        {
            case 0:  SelectedSet.CanbusBitrate = 10; break;
            case 1:  SelectedSet.CanbusBitrate = 20; break;
            case 2:  SelectedSet.CanbusBitrate = 50; break;
            case 3:  SelectedSet.CanbusBitrate = 125; break;
            case 4:  SelectedSet.CanbusBitrate = 250; break;
            case 5:  SelectedSet.CanbusBitrate = 500; break;
            case 6:  SelectedSet.CanbusBitrate = 1000; break;
            // Any index outside 0..6, including -1 for no selection, stores 1000.
            default: SelectedSet.CanbusBitrate = 1000; break;
        }
    }

    private void CoaBaudCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Indexes follow SetCoaBaudrate and the item order in InitializeComponent.
        SelectedSet.CoaBaudrate = UInt32.Parse((string)CoaBaudCombo.SelectedItem);
    }

    private void DisplayCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        switch( DisplayCombo.SelectedIndex )
        {
            case 0: SelectedSet.CanOpenDisplayMode = DisplayMode.Log; break;
            case 1: SelectedSet.CanOpenDisplayMode = DisplayMode.Overlay; break;
            // Any other index is stored as Overlay, while SetMode maps unknown modes to Log.
            default: SelectedSet.CanOpenDisplayMode = DisplayMode.Overlay; break;
        }
    }

    private void FontButton_Click(object sender, EventArgs e)
    {
        FontDialog fdlg = new FontDialog();
        // Opens on the current font. Cancelling keeps the previous one.
        fdlg.Font = SelectedFont;
        if (fdlg.ShowDialog() == DialogResult.OK)
        {
            // Updates SelectedFont and the label together.
            SetMsgFont(fdlg.Font);
        }
    }

    private void MediumCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Index 0 is CAN-bus and any other index is CoA. Only the matching group box is enabled.
        if (MediumCombo.SelectedIndex == 0)
        {
            // CAN-BUS
            SelectedSet.CanOpenMedium = CanOpenLoggerMedium.Canbus;
            // Disabling a group box greys out its child controls, but the values they hold stay in
            // SelectedSet unchanged.
            CanbusGB.Enabled = true;
            CoaGB.Enabled = false;
        }
        else
        {
            // CoA COMM
            SelectedSet.CanOpenMedium = CanOpenLoggerMedium.Coa;
            CanbusGB.Enabled = false;
            CoaGB.Enabled = true;
        }
    }

    /// <summary>
    /// Checks all four fields whichever medium is chosen. A valid field is stored in SelectedSet at
    /// once; an invalid one keeps its previous value and turns red. OK is enabled only when every
    /// field parses.
    /// </summary>
    private void ValidateForm()
    {
        // Starts true, and any field that fails clears it; nothing later in the call sets it back
        // to true.
        bool sussessful = true;

        // -= Node ID =-
        try
        {
            // Accepts decimal 0..255. Empty or out-of-range text throws.
            SelectedSet.CanbusNodeID = byte.Parse(NodeTb.Text);
            // Resets the background in case an earlier pass painted it red.
            NodeTb.BackColor = SystemColors.Window;
        }
        catch
        {
            sussessful = false;
            NodeTb.BackColor = System.Drawing.Color.Red;
        }

        // -= Net address =-
        try
        {
            // Lowercasing lets "0X" count as a prefix. "0x1A2B" parses as hex to 6699 and "6699"
            // as decimal to the same value. A bare "0x" throws.
            string str = CoaNetAddrTb.Text.ToLower();
            if (str.StartsWith("0x"))
            {
                SelectedSet.CoaNetAddress = UInt16.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // Without the prefix only decimal text up to 65535 parses, so "1A2B" throws here.
                SelectedSet.CoaNetAddress = UInt16.Parse(str);
            }
            CoaNetAddrTb.BackColor = SystemColors.Window;
        }
        catch
        {
            sussessful = false;
            CoaNetAddrTb.BackColor = System.Drawing.Color.Red;
        }

        // -= Channel =-
        try
        {
            string str = CoaChannelTb.Text.ToLower();
            if (str.StartsWith("0x"))
            {
                // "0x1F" gives 31. Values above 255 in either form throw.
                SelectedSet.CoaChannel = byte.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // Decimal path: "31" gives 31, while "abc" or "256" throws.
                SelectedSet.CoaChannel = byte.Parse(str);
            }
            CoaChannelTb.BackColor = SystemColors.Window;
        }
        catch
        {
            sussessful = false;
            CoaChannelTb.BackColor = System.Drawing.Color.Red;
        }

        // -= COM PORT =-
        byte c = 0;
        // "com3" is stored as "COM3". The number must fit a byte, so a bare "COM" fails.
        string cs = CoaComPort.Text.ToUpper( );
        // A port the system lists (/dev/ttyUSB0 under Mono, as in the channel dialog) is kept as written.
        bool listed = Array.IndexOf(System.IO.Ports.SerialPort.GetPortNames(), CoaComPort.Text) >= 0;
        // An unlisted port must be COM followed by a number that fits a byte, so "COM12" passes
        // and "COM256" fails.
        if (listed || (cs.StartsWith("COM") && byte.TryParse(cs.Substring(3), out c)))
        {
            // A listed name keeps its original case; any other accepted name is stored in upper
            // case.
            SelectedSet.CoaComPort = listed ? CoaComPort.Text : cs;
            CoaComPort.BackColor = SystemColors.Window;
        }
        else
        {
            sussessful = false;
            CoaComPort.BackColor = System.Drawing.Color.Red;
        }

        // Runs after every text change, so the button state follows the latest edit in any field.
        OkButton.Enabled = sussessful;
    }

    protected override void Dispose(bool disposing)
    {
        // Guards the case where no component container was created.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out every control and attaches the handlers. The item order in each combo
    /// must match the index mappings in the Set* methods and the SelectedIndexChanged handlers. The
    /// constructor must call this before it sets values, or the setters would find no controls and
    /// no handlers to fire.
    /// </summary>
    private void InitializeComponent()
    {
        this.OkButton = new System.Windows.Forms.Button();
        this.NodeLabel = new System.Windows.Forms.Label();
        this.CanbusBaudCombo = new System.Windows.Forms.ComboBox();
        this.BitLabel = new System.Windows.Forms.Label();
        this.DisplayCombo = new System.Windows.Forms.ComboBox();
        this.label1 = new System.Windows.Forms.Label();
        this.FontLabel = new System.Windows.Forms.Label();
        this.FontButton = new System.Windows.Forms.Button();
        this.CanbusGB = new System.Windows.Forms.GroupBox();
        this.LoggerGB = new System.Windows.Forms.GroupBox();
        this.CoaGB = new System.Windows.Forms.GroupBox();
        this.CoaComPort = new System.Windows.Forms.TextBox();
        this.CoaChannelTb = new System.Windows.Forms.TextBox();
        this.CoaNetAddrTb = new System.Windows.Forms.TextBox();
        this.label5 = new System.Windows.Forms.Label();
        this.label4 = new System.Windows.Forms.Label();
        this.CoaBaudCombo = new System.Windows.Forms.ComboBox();
        this.label6 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.MediumCombo = new System.Windows.Forms.ComboBox();
        this.label2 = new System.Windows.Forms.Label();
        this.CancelButt = new System.Windows.Forms.Button();
        this.NodeTb = new System.Windows.Forms.TextBox();
        this.CanbusGB.SuspendLayout();
        this.LoggerGB.SuspendLayout();
        this.CoaGB.SuspendLayout();
        this.SuspendLayout();
        // 
        // OkButton
        // 
        this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.OkButton.Location = new System.Drawing.Point(283, 419);
        this.OkButton.Margin = new System.Windows.Forms.Padding(4);
        this.OkButton.Name = "OkButton";
        this.OkButton.Size = new System.Drawing.Size(132, 42);
        this.OkButton.TabIndex = 5;
        this.OkButton.Text = "&Ok";
        this.OkButton.UseVisualStyleBackColor = true;
        // 
        // NodeLabel
        // 
        this.NodeLabel.AutoSize = true;
        this.NodeLabel.Location = new System.Drawing.Point(7, 88);
        this.NodeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.NodeLabel.Name = "NodeLabel";
        this.NodeLabel.Size = new System.Drawing.Size(55, 17);
        this.NodeLabel.TabIndex = 1;
        this.NodeLabel.Text = "NodeID";
        // 
        // CanbusBaudCombo
        // 
        this.CanbusBaudCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.CanbusBaudCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.CanbusBaudCombo.FormattingEnabled = true;
        this.CanbusBaudCombo.Items.AddRange(new object[] {
            "10kbit",
            "20kbit",
            "50kbit",
            "125kbit",
            "250kbit",
            "500kbit",
            "1000kbit"});
        this.CanbusBaudCombo.Location = new System.Drawing.Point(7, 46);
        this.CanbusBaudCombo.Margin = new System.Windows.Forms.Padding(4);
        this.CanbusBaudCombo.Name = "CanbusBaudCombo";
        this.CanbusBaudCombo.Size = new System.Drawing.Size(112, 28);
        this.CanbusBaudCombo.TabIndex = 1;
        this.CanbusBaudCombo.SelectedIndexChanged += new System.EventHandler(this.CanBaudCombo_SelectedIndexChanged);
        // 
        // BitLabel
        // 
        this.BitLabel.AutoSize = true;
        this.BitLabel.Location = new System.Drawing.Point(7, 25);
        this.BitLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.BitLabel.Name = "BitLabel";
        this.BitLabel.Size = new System.Drawing.Size(66, 17);
        this.BitLabel.TabIndex = 1;
        this.BitLabel.Text = "Baudrate";
        // 
        // DisplayCombo
        // 
        this.DisplayCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.DisplayCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.DisplayCombo.FormattingEnabled = true;
        this.DisplayCombo.Items.AddRange(new object[] {
            "LOG ALL",
            "OVERLAY"});
        this.DisplayCombo.Location = new System.Drawing.Point(7, 46);
        this.DisplayCombo.Margin = new System.Windows.Forms.Padding(4);
        this.DisplayCombo.Name = "DisplayCombo";
        this.DisplayCombo.Size = new System.Drawing.Size(153, 28);
        this.DisplayCombo.TabIndex = 7;
        this.DisplayCombo.SelectedIndexChanged += new System.EventHandler(this.DisplayCombo_SelectedIndexChanged);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(3, 26);
        this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(93, 17);
        this.label1.TabIndex = 6;
        this.label1.Text = "Display mode";
        // 
        // FontLabel
        // 
        this.FontLabel.AutoSize = true;
        this.FontLabel.Location = new System.Drawing.Point(7, 90);
        this.FontLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.FontLabel.Name = "FontLabel";
        this.FontLabel.Size = new System.Drawing.Size(36, 17);
        this.FontLabel.TabIndex = 6;
        this.FontLabel.Text = "<...>";
        // 
        // FontButton
        // 
        this.FontButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.FontButton.Location = new System.Drawing.Point(7, 111);
        this.FontButton.Margin = new System.Windows.Forms.Padding(4);
        this.FontButton.Name = "FontButton";
        this.FontButton.Size = new System.Drawing.Size(75, 30);
        this.FontButton.TabIndex = 5;
        this.FontButton.Text = "&Change";
        this.FontButton.UseVisualStyleBackColor = true;
        this.FontButton.Click += new System.EventHandler(this.FontButton_Click);
        // 
        // CanbusGB
        // 
        this.CanbusGB.Controls.Add(this.NodeTb);
        this.CanbusGB.Controls.Add(this.CanbusBaudCombo);
        this.CanbusGB.Controls.Add(this.BitLabel);
        this.CanbusGB.Controls.Add(this.NodeLabel);
        this.CanbusGB.Location = new System.Drawing.Point(12, 231);
        this.CanbusGB.Name = "CanbusGB";
        this.CanbusGB.Size = new System.Drawing.Size(160, 164);
        this.CanbusGB.TabIndex = 8;
        this.CanbusGB.TabStop = false;
        this.CanbusGB.Text = "Can-bus";
        // 
        // LoggerGB
        // 
        this.LoggerGB.Controls.Add(this.DisplayCombo);
        this.LoggerGB.Controls.Add(this.label1);
        this.LoggerGB.Controls.Add(this.FontLabel);
        this.LoggerGB.Controls.Add(this.FontButton);
        this.LoggerGB.Location = new System.Drawing.Point(12, 67);
        this.LoggerGB.Name = "LoggerGB";
        this.LoggerGB.Size = new System.Drawing.Size(408, 158);
        this.LoggerGB.TabIndex = 9;
        this.LoggerGB.TabStop = false;
        this.LoggerGB.Text = "Message logger";
        // 
        // CoaGB
        // 
        this.CoaGB.Controls.Add(this.CoaComPort);
        this.CoaGB.Controls.Add(this.CoaChannelTb);
        this.CoaGB.Controls.Add(this.CoaNetAddrTb);
        this.CoaGB.Controls.Add(this.label5);
        this.CoaGB.Controls.Add(this.label4);
        this.CoaGB.Controls.Add(this.CoaBaudCombo);
        this.CoaGB.Controls.Add(this.label6);
        this.CoaGB.Controls.Add(this.label3);
        this.CoaGB.Location = new System.Drawing.Point(178, 231);
        this.CoaGB.Name = "CoaGB";
        this.CoaGB.Size = new System.Drawing.Size(242, 164);
        this.CoaGB.TabIndex = 10;
        this.CoaGB.TabStop = false;
        this.CoaGB.Text = "Can over AIR";
        // 
        // CoaComPort
        // 
        this.CoaComPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.CoaComPort.Location = new System.Drawing.Point(10, 108);
        this.CoaComPort.Name = "CoaComPort";
        this.CoaComPort.Size = new System.Drawing.Size(86, 27);
        this.CoaComPort.TabIndex = 6;
        this.CoaComPort.TextChanged += new System.EventHandler(this.CoaComPort_TextChanged);
        // 
        // CoaChannelTb
        // 
        this.CoaChannelTb.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.CoaChannelTb.Location = new System.Drawing.Point(125, 49);
        this.CoaChannelTb.Name = "CoaChannelTb";
        this.CoaChannelTb.Size = new System.Drawing.Size(86, 27);
        this.CoaChannelTb.TabIndex = 5;
        this.CoaChannelTb.TextChanged += new System.EventHandler(this.CoaChannelTb_TextChanged);
        // 
        // CoaNetAddrTb
        // 
        this.CoaNetAddrTb.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.CoaNetAddrTb.Location = new System.Drawing.Point(10, 49);
        this.CoaNetAddrTb.Name = "CoaNetAddrTb";
        this.CoaNetAddrTb.Size = new System.Drawing.Size(86, 27);
        this.CoaNetAddrTb.TabIndex = 5;
        this.CoaNetAddrTb.TextChanged += new System.EventHandler(this.CoaNetAddrTb_TextChanged);
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new System.Drawing.Point(122, 25);
        this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(60, 17);
        this.label5.TabIndex = 4;
        this.label5.Text = "Channel";
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(7, 26);
        this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(86, 17);
        this.label4.TabIndex = 4;
        this.label4.Text = "Net Address";
        // 
        // CoaBaudCombo
        // 
        this.CoaBaudCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.CoaBaudCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.CoaBaudCombo.FormattingEnabled = true;
        this.CoaBaudCombo.Items.AddRange(new object[] {
            "9600",
            "115200",
            "230400"});
        this.CoaBaudCombo.Location = new System.Drawing.Point(125, 109);
        this.CoaBaudCombo.Margin = new System.Windows.Forms.Padding(4);
        this.CoaBaudCombo.Name = "CoaBaudCombo";
        this.CoaBaudCombo.Size = new System.Drawing.Size(86, 28);
        this.CoaBaudCombo.TabIndex = 2;
        this.CoaBaudCombo.SelectedIndexChanged += new System.EventHandler(this.CoaBaudCombo_SelectedIndexChanged);
        // 
        // label6
        // 
        this.label6.AutoSize = true;
        this.label6.Location = new System.Drawing.Point(7, 88);
        this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(34, 17);
        this.label6.TabIndex = 3;
        this.label6.Text = "Port";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(122, 88);
        this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(66, 17);
        this.label3.TabIndex = 3;
        this.label3.Text = "Baudrate";
        // 
        // MediumCombo
        // 
        this.MediumCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.MediumCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.MediumCombo.FormattingEnabled = true;
        this.MediumCombo.Items.AddRange(new object[] {
            "CANBUS (IXXAT)",
            "CoA (EMBIT)"});
        this.MediumCombo.Location = new System.Drawing.Point(155, 19);
        this.MediumCombo.Margin = new System.Windows.Forms.Padding(4);
        this.MediumCombo.Name = "MediumCombo";
        this.MediumCombo.Size = new System.Drawing.Size(260, 28);
        this.MediumCombo.TabIndex = 7;
        this.MediumCombo.SelectedIndexChanged += new System.EventHandler(this.MediumCombo_SelectedIndexChanged);
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label2.Location = new System.Drawing.Point(18, 22);
        this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(121, 20);
        this.label2.TabIndex = 6;
        this.label2.Text = "COM MEDIUM";
        // 
        // CancelButt
        // 
        this.CancelButt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.CancelButt.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.CancelButt.Location = new System.Drawing.Point(13, 421);
        this.CancelButt.Margin = new System.Windows.Forms.Padding(4);
        this.CancelButt.Name = "CancelButt";
        this.CancelButt.Size = new System.Drawing.Size(132, 42);
        this.CancelButt.TabIndex = 5;
        this.CancelButt.Text = "&Cancel";
        this.CancelButt.UseVisualStyleBackColor = true;
        // 
        // NodeTb
        // 
        this.NodeTb.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.NodeTb.Location = new System.Drawing.Point(10, 108);
        this.NodeTb.Name = "NodeTb";
        this.NodeTb.Size = new System.Drawing.Size(109, 27);
        this.NodeTb.TabIndex = 6;
        this.NodeTb.TextChanged += new System.EventHandler(this.CoaComPort_TextChanged);
        // 
        // CanOpenSettingsForm
        // 
        this.AcceptButton = this.OkButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.CancelButt;
        this.ClientSize = new System.Drawing.Size(431, 476);
        this.Controls.Add(this.MediumCombo);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.CoaGB);
        this.Controls.Add(this.LoggerGB);
        this.Controls.Add(this.CanbusGB);
        this.Controls.Add(this.CancelButt);
        this.Controls.Add(this.OkButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.KeyPreview = true;
        this.Margin = new System.Windows.Forms.Padding(4);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "CanOpenSettingsForm";
        this.Text = "Settings...";
        this.CanbusGB.ResumeLayout(false);
        this.CanbusGB.PerformLayout();
        this.LoggerGB.ResumeLayout(false);
        this.LoggerGB.PerformLayout();
        this.CoaGB.ResumeLayout(false);
        this.CoaGB.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
