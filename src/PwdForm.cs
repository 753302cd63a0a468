/*
 * Shows a modal prompt that either collects a typed string or runs a challenge-response check. In
 * the challenge modes a random hex challenge is shown, and the typed hex reply is compared with
 * what a native library export computes for that challenge. The constructor first checks the
 * library file's CRC and probes every export, then applies the lockout check and lays out the
 * controls for the mode. Each edit re-runs the comparison, and the OK click updates static
 * per-mode failure counters that outlive the form, so later dialogs see the lockout. Callers read
 * the result through GetValueString after the dialog closes.
 */
using Norlania;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

internal class PwdForm : Form
{
    /// <summary>
    /// Name of the file whose CRC is checked in the constructor; the imports below name the same
    /// file.
    /// </summary>
    private const string DllName = "Eolib2.dll";
    /// <summary>
    /// Set once in the constructor; it selects the layout, the export used for checking, and the
    /// slot in the failure arrays.
    /// </summary>
    private PwdMode Mode;
    /// <summary>
    /// Handed back as the result in the challenge modes, but only while the typed reply matches.
    /// </summary>
    private string InputValue;
    /// <summary>
    /// Holds the typed text in ASK_STRING mode; in the challenge modes it is an empty string after
    /// any edit unless the reply matches.
    /// </summary>
    private string ReturnValue;

    /// <summary>
    /// Each export takes a challenge and returns the reply the user must type;
    /// ValueText_TextChanged compares that return value with the parsed hex reply.
    /// </summary>
    [DllImport("Eolib2.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint ComputeOem_u16b(uint u);

    [DllImport("Eolib2.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint ComputeService_u12b(uint u);

    [DllImport("Eolib2.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint ComputeProduction_u16b(uint u);

    [DllImport("Eolib2.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint ComputeAdvanced_u16b(uint u);

    [DllImport("Eolib2.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint ComputeArcaRes_u16b(uint u);


    /// <summary>
    /// Five failed OK clicks in one mode lock that mode for 30 seconds, counted from the latest
    /// failure.
    /// </summary>
    private const uint FailedMaxAttempts = 5;
    private const double FailedNSec = 30;
    /// <summary>
    /// Indexed by GetOtpIndex from 1 to 5. Slot 0 stays unused because non-challenge modes return 0
    /// and are skipped. The arrays are static, so counts survive across dialogs for the life of the
    /// process.
    /// </summary>
    private static uint[] FailedAttempts = new uint[6];
    private static DateTime[] FailedDateTime = new DateTime[6] {
        new DateTime(0),
        new DateTime(0),
        new DateTime(0),
        new DateTime(0),
        new DateTime(0),
        new DateTime(0) };
    /// <summary>
    /// True only while the current reply matches; cleared at the start of every text change.
    /// </summary>
    private bool ValueCheck;

    public PwdForm()
    {
        Font = System.Drawing.SystemFonts.MessageBoxFont;
        InitializeComponent();
        Icon = ControlUtils.GuiIcon();
    }
    public PwdForm(AppSettings set, string caption, string desc, PwdMode mode = PwdMode.ASK_STRING, string in_value = "")
        : this()
    {
        ValueText.Text = "";
        Text = caption;
        Mode = mode;
        InputValue = in_value;
        DescLabel.Text = desc;

        if(Mode == PwdMode.OTP_OEM_16B || 
        Mode == PwdMode.OTP_SRV_12B || 
        Mode == PwdMode.OTP_PROD_16B || 
        Mode == PwdMode.OTP_ADV_16B || 
        Mode == PwdMode.OTP_DRANOTRA_16B)
        {
            // The file is read by a relative name, so it resolves against the current working
            // directory. When the stored setting is zero, the computed CRC is written to the log.
            byte[] Buffer = File.ReadAllBytes(DllName);
            uint crcUl = Norlania.Com.MsgBaseChannel.CalculateCrc32(Buffer, (uint)Buffer.Length);
            if (set.WorkingUlLibCrc == 0) LOG.Info($"0x{crcUl:X8}");
            if (set.WorkingUlLibCrc != crcUl)
            {
                LOG.Error($"Cannot proceed with user level validation: wrong DLL");
                MessageBox.Show("Cannot proceed with validation (1), STOP.\r\n" +
                    "Check distribution package or contact supplier.\r\n",
                    "Package error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A form cannot be closed before it is shown, so the close is deferred to
                // activation; construction still continues past this point.
                Activated += delegate (object o, EventArgs e) { Close(); };
            }

            try
            {
                // Calling every export once with a sample value makes a missing library or entry
                // point throw here instead of during typing; the results are discarded.
                ComputeService_u12b(0x123);
                ComputeOem_u16b(0x1234);
                ComputeProduction_u16b(0x1234);
                ComputeAdvanced_u16b(0x1234);
                ComputeArcaRes_u16b(0x1234);
            }
            catch (Exception ex)
            {
                LOG.Error($"Cannot proceed with user level validation: {ex.Message}");
                MessageBox.Show("Cannot proceed with validation (2), STOP.\r\n" +
                    "Check distribution package or contact supplier.\r\n",
                    "Package error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning here skips the lockout check and SetupGui, so the dialog appears only
                // long enough to close.
                Activated += delegate (object o, EventArgs e) { Close(); }; return;
            }
        }

        DoFailCheck();
        SetupGui();
    }

    private int GetOtpIndex()
    {
        switch(Mode)
        {
            case PwdMode.OTP_SRV_12B: return 1;
            case PwdMode.OTP_OEM_16B: return 2;
            case PwdMode.OTP_PROD_16B: return 3;
            case PwdMode.OTP_ADV_16B: return 4;
            case PwdMode.OTP_DRANOTRA_16B: return 5;
        }
        return 0;
    }

    private void DoFailCheck()
    {
        int OtpIndex = GetOtpIndex();
        if (OtpIndex > 0)
        {
            LOG.Info($"FailedAttempts={FailedAttempts[OtpIndex]}");
            // Example: the fifth failure is stamped at time T and the dialog is opened at T+12 s.
            // Delta is 12, so the message says to retry in 18sec and the form closes. From T+30
            // the dialog opens again, but the count stays at 5 until a success, so the next
            // failure makes it 6 and restamps the time.
            if (FailedAttempts[OtpIndex] >= FailedMaxAttempts)
            {
                var Delta = DateTime.Now - FailedDateTime[OtpIndex];
                if (Delta.TotalSeconds < FailedNSec)
                {
                    LOG.Error("Switch inhibited due to maximum attempts");
                    MessageBox.Show($"Enable to perform selected operation, due to maximum number of attempts.\r\n" +
                        $"Please, retry in {(int)(FailedNSec - Delta.TotalSeconds)}sec",
                        "Password request too frequent", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Activated += delegate (object o, EventArgs e) { Close(); }; return;
                }
            }
        }
    }
    private void SetupGui()
    {
        uint rndUint = 0;
        using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
        {
            byte[] rndNoBytes = new byte[sizeof(uint)];
            rngCsp.GetBytes(rndNoBytes);
            // Only the first two of the four random bytes are used, giving 0 to 65535. The 12-bit
            // mode then masks this to 0 to 4095 and prints three hex digits, for example 0xABCD
            // becomes BCD.
            rndUint = BitConverter.ToUInt16(rndNoBytes, 0);
        }
        switch (Mode)
        {
            case PwdMode.NO_PASSWORD:
                // No input is needed, so the dialog closes as soon as it is shown.
                Activated += delegate (object o, EventArgs e) { Close(); };
                break;
            case PwdMode.ASK_STRING:
                OtpTable.Visible = false;
                // With the challenge row hidden, the typed-string row takes all spare height; the
                // challenge modes swap these two styles.
                MainTable.RowStyles[1] = new RowStyle(SizeType.Percent, 100);
                MainTable.RowStyles[2] = new RowStyle(SizeType.AutoSize);
                Activated += delegate (object o, EventArgs e) { ValueText.Focus(); };
                break;
            case PwdMode.OTP_SRV_12B:
                ValueText.Visible = false;
                MainTable.RowStyles[1] = new RowStyle(SizeType.AutoSize);
                MainTable.RowStyles[2] = new RowStyle(SizeType.Percent, 100);
                OtpValue1Box.Text = $"{rndUint & 0xFFF:X3}";
                // MaxLength matches the number of challenge digits, which also keeps the parsed
                // reply within 12 bits.
                OtpValue2Box.MaxLength = 3;
                Activated += delegate (object o, EventArgs e) { OtpValue2Box.Focus(); };
                break;
            case PwdMode.OTP_OEM_16B:
            case PwdMode.OTP_PROD_16B:
            case PwdMode.OTP_ADV_16B:
            case PwdMode.OTP_DRANOTRA_16B:
                ValueText.Visible = false;
                MainTable.RowStyles[1] = new RowStyle(SizeType.AutoSize);
                MainTable.RowStyles[2] = new RowStyle(SizeType.Percent, 100);
                OtpValue1Box.Text = $"{rndUint & 0xFFFF:X4}";
                OtpValue2Box.MaxLength = 4;
                Activated += delegate (object o, EventArgs e) { OtpValue2Box.Focus(); };
                break;
            default:
                throw new NotImplementedException($"Unknown password mode '{Mode}'");
        }
        // Stays off until the text handler sees non-empty text or a full-length reply.
        okButton.Enabled = false;
    }

    /// <summary>
    /// Handles TextChanged for both ValueText and OtpValue2Box. The challenge and reply are both
    /// parsed as hex, so letter case does not matter. The OK button depends only on reply length,
    /// so a wrong full-length reply can still be submitted and is then counted as a failure.
    /// Example: challenge 0A3 parses to 163, and the reply matches when it parses to
    /// ComputeService_u12b(163).
    /// </summary>
    private void ValueText_TextChanged(object sender, System.EventArgs e)
    {
        ValueCheck = false;
        switch (Mode)
        {
            case PwdMode.ASK_STRING:
                ReturnValue = ValueText.Text;
                okButton.Enabled = !string.IsNullOrEmpty(ValueText.Text);
                break;
            case PwdMode.OTP_SRV_12B:
                // Cleared first so that a reply which stops matching after an edit no longer
                // passes InputValue through.
                ReturnValue = "";
                uint num1;
                uint num2;
                if (uint.TryParse(OtpValue1Box.Text, NumberStyles.HexNumber, null, out num1) &&
                    uint.TryParse(OtpValue2Box.Text, NumberStyles.HexNumber, null, out num2) &&
                    ComputeService_u12b(num1) == num2)
                {
                    ValueCheck = true;
                    ReturnValue = InputValue;
                }
                okButton.Enabled = OtpValue2Box.Text.Length == 3;
                break;
            case PwdMode.OTP_OEM_16B:
                ReturnValue = "";
                uint num1_otp;
                uint num2_otp;
                if (uint.TryParse(OtpValue1Box.Text, NumberStyles.HexNumber, null, out num1_otp) &&
                    uint.TryParse(OtpValue2Box.Text, NumberStyles.HexNumber, null, out num2_otp) &&
                    ComputeOem_u16b(num1_otp) == num2_otp)
                {
                    ValueCheck = true;
                    ReturnValue = InputValue;
                }
                okButton.Enabled = OtpValue2Box.Text.Length == 4;
                break;
            case PwdMode.OTP_PROD_16B:
                ReturnValue = "";
                uint num1_otpp;
                uint num2_otpp;
                if (uint.TryParse(OtpValue1Box.Text, NumberStyles.HexNumber, null, out num1_otpp) &&
                    uint.TryParse(OtpValue2Box.Text, NumberStyles.HexNumber, null, out num2_otpp) &&
                    ComputeProduction_u16b(num1_otpp) == num2_otpp)
                {
                    ValueCheck = true;
                    ReturnValue = InputValue;
                }
                okButton.Enabled = OtpValue2Box.Text.Length == 4;
                break;
            case PwdMode.OTP_ADV_16B:
                ReturnValue = "";
                uint num1_otpa;
                uint num2_otpa;
                if (uint.TryParse(OtpValue1Box.Text, NumberStyles.HexNumber, null, out num1_otpa) &&
                    uint.TryParse(OtpValue2Box.Text, NumberStyles.HexNumber, null, out num2_otpa) &&
                    ComputeAdvanced_u16b(num1_otpa) == num2_otpa)
                {
                    ValueCheck = true;
                    ReturnValue = InputValue;
                }
                okButton.Enabled = OtpValue2Box.Text.Length == 4;
                break;
            case PwdMode.OTP_DRANOTRA_16B:
                ReturnValue = "";
                uint num1_otparesp;
                uint num2_otparesp;
                if (uint.TryParse(OtpValue1Box.Text, NumberStyles.HexNumber, null, out num1_otparesp) &&
                    uint.TryParse(OtpValue2Box.Text, NumberStyles.HexNumber, null, out num2_otparesp) &&
                    ComputeArcaRes_u16b(num1_otparesp) == num2_otparesp)
                {
                    ValueCheck = true;
                    ReturnValue = InputValue;
                }
                okButton.Enabled = OtpValue2Box.Text.Length == 4;
                break;
        }
    }

    /// <summary>
    /// Returns the typed text in ASK_STRING mode. In the challenge modes it returns the
    /// constructor's in_value only if the last edit matched, and an empty string otherwise.
    /// </summary>
    public string GetValueString() { return ReturnValue; }

    /// <summary>
    /// The button's DialogResult closes the dialog whether or not the reply matched; this handler
    /// only updates the static counters. A success resets the mode's count to zero. Each failure
    /// increments it, and every failure from the fifth onward restamps the lockout time.
    /// </summary>
    private void okButton_Click(object sender, EventArgs e)
    {
        int OtpListIndex = GetOtpIndex();
        if (OtpListIndex > 0)
        {
            if (ValueCheck)
            {
                FailedAttempts[OtpListIndex] = 0;
            }
            else
            {
                FailedAttempts[OtpListIndex]++;
                if (FailedAttempts[OtpListIndex] >= FailedMaxAttempts)
                {
                    FailedDateTime[OtpListIndex] = DateTime.Now;
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a four-row table: the icon and description, the masked text box, the challenge row,
    /// then Cancel and OK. OtpValue1Box is read-only and shows the challenge, while OtpValue2Box
    /// takes the reply. AcceptButton and CancelButton map Enter and Escape to OK and Cancel.
    /// </summary>
    private void InitializeComponent()
    {
        cancelButton = new System.Windows.Forms.Button();
        ValueText = new System.Windows.Forms.TextBox();
        okButton = new System.Windows.Forms.Button();
        DescLabel = new System.Windows.Forms.Label();
        MainTable = new TableLayoutPanel();
        pictureBox1 = new PictureBox();
        OtpTable = new System.Windows.Forms.TableLayoutPanel();
        OtpValue2Box = new System.Windows.Forms.TextBox();
        OtpValue1Box = new System.Windows.Forms.TextBox();
        MainTable.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        OtpTable.SuspendLayout();
        this.SuspendLayout();
        // 
        // cancelButton
        // 
        this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        MainTable.SetColumnSpan(cancelButton, 2);
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new System.Drawing.Point(10, 131);
        cancelButton.Margin = new System.Windows.Forms.Padding(10);
        cancelButton.Name = "cancelButton";
        cancelButton.Padding = new System.Windows.Forms.Padding(5);
        cancelButton.Size = new System.Drawing.Size(100, 40);
        cancelButton.TabIndex = 4;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // ValueText
        // 
        ValueText.Anchor = System.Windows.Forms.AnchorStyles.None;
        ValueText.BorderStyle = BorderStyle.FixedSingle;
        MainTable.SetColumnSpan(ValueText, 3);
        ValueText.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        ValueText.Location = new System.Drawing.Point(10, 62);
        ValueText.Margin = new System.Windows.Forms.Padding(10);
        ValueText.Name = "ValueText";
        ValueText.PasswordChar = '*';
        ValueText.Size = new System.Drawing.Size(282, 29);
        ValueText.TabIndex = 0;
        ValueText.TextAlign = HorizontalAlignment.Center;
        ValueText.TextChanged += new System.EventHandler(ValueText_TextChanged);
        // 
        // okButton
        // 
        this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        okButton.DialogResult = DialogResult.OK;
        okButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        okButton.Location = new System.Drawing.Point(192, 131);
        okButton.Margin = new System.Windows.Forms.Padding(10);
        okButton.Name = "okButton";
        okButton.Padding = new System.Windows.Forms.Padding(5);
        okButton.Size = new System.Drawing.Size(100, 40);
        okButton.TabIndex = 3;
        okButton.Text = "&Ok";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += new System.EventHandler(okButton_Click);
        // 
        // DescLabel
        // 
        DescLabel.AutoSize = true;
        MainTable.SetColumnSpan(DescLabel, 2);
        DescLabel.Dock = DockStyle.Fill;
        DescLabel.Location = new System.Drawing.Point(62, 10);
        DescLabel.Margin = new System.Windows.Forms.Padding(10);
        DescLabel.Name = "DescLabel";
        DescLabel.Size = new System.Drawing.Size(230, 32);
        DescLabel.TabIndex = 3;
        DescLabel.Text = "<desc>";
        DescLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // MainTable
        // 
        MainTable.AutoSize = true;
        MainTable.ColumnCount = 3;
        MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Percent, 50F));
        MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Percent, 50F));
        MainTable.Controls.Add(DescLabel, 1, 0);
        MainTable.Controls.Add(okButton, 2, 3);
        MainTable.Controls.Add(ValueText, 0, 1);
        MainTable.Controls.Add(cancelButton, 0, 3);
        MainTable.Controls.Add(pictureBox1, 0, 0);
        MainTable.Controls.Add(OtpTable, 0, 2);
        MainTable.Dock = DockStyle.Fill;
        MainTable.Location = new System.Drawing.Point(0, 0);
        MainTable.Name = "MainTable";
        MainTable.RowCount = 4;
        MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
        MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Percent, 50F));
        MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Percent, 50F));
        MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
        MainTable.Size = new System.Drawing.Size(302, 181);
        MainTable.TabIndex = 4;
        // 
        // pictureBox1
        // 
        this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
        this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
        this.pictureBox1.ErrorImage = global::Norlania.Properties.Resources.Key;
        this.pictureBox1.Image = global::Norlania.Properties.Resources.Key;
        this.pictureBox1.Location = new System.Drawing.Point(10, 10);
        this.pictureBox1.Margin = new System.Windows.Forms.Padding(10);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Padding = new System.Windows.Forms.Padding(10);
        this.pictureBox1.Size = new System.Drawing.Size(32, 32);
        this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.pictureBox1.TabIndex = 4;
        this.pictureBox1.TabStop = false;
        // 
        // OtpTable
        // 
        OtpTable.AutoSize = true;
        OtpTable.ColumnCount = 2;
        MainTable.SetColumnSpan(OtpTable, 3);
        OtpTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        OtpTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        OtpTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
        OtpTable.Controls.Add(this.OtpValue2Box, 0, 0);
        OtpTable.Controls.Add(this.OtpValue1Box, 0, 0);
        OtpTable.Dock = DockStyle.Fill;
        OtpTable.Location = new System.Drawing.Point(0, 86);
        OtpTable.Margin = new System.Windows.Forms.Padding(0);
        OtpTable.Name = "OtpTable";
        OtpTable.RowCount = 1;
        OtpTable.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Percent, 50F));
        OtpTable.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Percent, 50F));
        OtpTable.Size = new System.Drawing.Size(302, 34);
        OtpTable.TabIndex = 5;
        // 
        // OtpValue2Box
        // 
        this.OtpValue2Box.BorderStyle = BorderStyle.FixedSingle;
        this.OtpValue2Box.Dock = DockStyle.Fill;
        this.OtpValue2Box.Font = new System.Drawing.Font("Courier New", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.OtpValue2Box.Location = new System.Drawing.Point(161, 10);
        this.OtpValue2Box.Margin = new System.Windows.Forms.Padding(10);
        this.OtpValue2Box.Name = "OtpValue2Box";
        this.OtpValue2Box.Size = new System.Drawing.Size(131, 44);
        this.OtpValue2Box.TabIndex = 0;
        this.OtpValue2Box.TextAlign = HorizontalAlignment.Center;
        this.OtpValue2Box.TextChanged += new System.EventHandler(ValueText_TextChanged);
        // 
        // OtpValue1Box
        // 
        this.OtpValue1Box.BorderStyle = BorderStyle.FixedSingle;
        this.OtpValue1Box.Dock = DockStyle.Fill;
        this.OtpValue1Box.Font = new System.Drawing.Font("Courier New", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.OtpValue1Box.ForeColor = System.Drawing.SystemColors.Window;
        this.OtpValue1Box.Location = new System.Drawing.Point(10, 10);
        this.OtpValue1Box.Margin = new System.Windows.Forms.Padding(10);
        this.OtpValue1Box.Name = "OtpValue1Box";
        this.OtpValue1Box.ReadOnly = true;
        this.OtpValue1Box.Size = new System.Drawing.Size(131, 44);
        this.OtpValue1Box.TabIndex = 10;
        this.OtpValue1Box.TextAlign = HorizontalAlignment.Center;
        // 
        // PwdForm
        // 
        this.AcceptButton = this.okButton;
        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.CancelButton = cancelButton;
        this.ClientSize = new System.Drawing.Size(302, 181);
        this.Controls.Add(this.MainTable);
        this.Cursor = System.Windows.Forms.Cursors.Default;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.KeyPreview = true;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "PwdForm";
        this.ShowIcon = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "<title>";
        MainTable.ResumeLayout(false);
        MainTable.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        OtpTable.ResumeLayout(false);
        OtpTable.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.TextBox ValueText;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Label DescLabel;
    private System.Windows.Forms.TableLayoutPanel MainTable;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.TableLayoutPanel OtpTable;
    private System.Windows.Forms.TextBox OtpValue2Box;
    private System.Windows.Forms.TextBox OtpValue1Box;

    /// <summary>
    /// Checked for null in Dispose; InitializeComponent does not assign it.
    /// </summary>
    private System.ComponentModel.IContainer components;
}
