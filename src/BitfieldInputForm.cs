/*
 * Shows one LED per listed bit position and turns the LED states back into a uint. The constructor
 * builds a LedControl for each entry of ListValues, lights it from the input value and stores it
 * in BitfieldLed at the same index, and GetValue and the key handler both rely on that pairing.
 * CurrLed is the cursor they share: Left and Right move it, and Space toggles the LED under it.
 * Update and Cancel carry DialogResult OK and Cancel, so a caller reads GetValue after an OK
 * result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

    /// <summary>
    /// Edits a uint as a row of LEDs. Each list_value entry is the bit position for the LED with
    /// the matching list_items label.
    /// </summary>
    internal class BitfieldInputForm : Form
    {
        /// <summary>
        /// The designer uses this constructor, and the main one chains to it. The font is set
        /// before InitializeComponent creates the controls, so they inherit it unless they set
        /// their own, as UpdateButton does.
        /// </summary>
        public BitfieldInputForm()
        {
            Font = SystemFonts.MessageBoxFont;
            InitializeComponent();
            Icon = ControlUtils.GuiIcon();
        }

        /// <summary>
        /// list_value and list_items are kept by reference, and later changes to either array show
        /// up in GetValue and key handling.
        /// </summary>
        public BitfieldInputForm(string title, uint[] list_value, string[] list_items, uint value) : this()
        {
            BitfieldLed.Clear();
            this.UpdateButton.Enabled = true;

            this.ListValues = list_value;
            this.ListItems = list_items;
            this.Flow.Controls.Clear();

            // list_items must have at least as many entries as list_value.
            for (int i = 0; i < this.ListValues.Length; i++)
            {
                LedControl l = new LedControl(this.ListItems[i], true);
                ControlUtils.FitLedWidth(l, this.ListItems[i]);
                // Each LED goes into Flow and into BitfieldLed in the same order, so index i
                // always means ListValues[i] and ListItems[i].
                this.Flow.Controls.Add(l);
                this.BitfieldLed.Add(l);
                // The flow height follows each LED in turn and ends at the height of the last one.
                this.Flow.Height = l.Height;
                // The position is truncated to a byte, and a uint shift uses only its low 5 bits,
                // so position 33 acts as 1. For example, position 3 gives 0x8, and value 0x0A
                // lights that LED.
                byte pos = (byte)this.ListValues[i];
                uint bit = 1u << pos;
                bool b = ((value & bit) != 0);
                this.BitfieldLed[i].SetState(b);
                // Every LED is unhighlighted inside the loop, and only index 0 gets the highlight
                // after it.
                this.BitfieldLed[i].SetHighlight(false);
            }

            // Throws if list_value is empty. The highlight starts on the first LED to match
            // CurrLed 0.
            BitfieldLed[0].SetHighlight(true);

            // The title replaces the placeholder text set by InitializeComponent.
            this.Text = title;
        }

        /// <summary>
        /// Bits not listed in list_value always come back as 0. With positions {0,3} and an input
        /// of 0xFF, an untouched form returns 0x09.
        /// </summary>
        public uint GetValue()
        {
            uint ret = 0;
            for (int i = 0; i < this.ListValues.Length; i++)
            {
                byte pos = (byte)this.ListValues[i];
                uint bit = 1u << pos;

                // Two entries with the same position OR into the same bit, so that bit is set if
                // either of their LEDs is on.
                if (BitfieldLed[i].GetState())
                {
                    ret |= bit;
                }
            }

            return ret;
        }

        /// <summary>
        /// Left and Right move the highlight, clamped to the ends. Space toggles the highlighted
        /// LED. Returning true consumes the key so focus does not move.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // keyData includes modifier flags, so Shift+Left matches none of these tests and goes
            // to the base handler.
            if (keyData == Keys.Left)
            {
                if (CurrLed > 0) CurrLed--;
                for (int i = 0; i < BitfieldLed.Count; i++)
                {
                    BitfieldLed[i].SetHighlight(i == CurrLed);
                }

                return true;
            }

            if (keyData == Keys.Right)
            {
                if (CurrLed < ListValues.Length - 1) CurrLed++;
                for (int i = 0; i < BitfieldLed.Count; i++)
                {
                    BitfieldLed[i].SetHighlight(i == CurrLed);
                }

                return true;
            }

            if (keyData == Keys.Space)
            {
                // CurrLed stays within 0..Length-1 because the arrow branches clamp it, and it
                // starts at 0.
                bool state = !BitfieldLed[CurrLed].GetState();
                BitfieldLed[CurrLed].SetState(state);

                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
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
        /// Builds a two-column table with Flow and Update in the top row and Cancel below.
        /// AcceptButton and CancelButton map Enter and Escape to the two buttons, and KeyPreview
        /// lets the form see keys before the focused control. Flow does not wrap, so the LEDs stay
        /// in one row and the auto-sizing form grows to fit them.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton = new System.Windows.Forms.Button();
            this.UpdateButton = new System.Windows.Forms.Button();
            this.Table = new System.Windows.Forms.TableLayoutPanel();
            this.Flow = new System.Windows.Forms.FlowLayoutPanel();
            this.Table.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cancelButton.AutoSize = true;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Image = Norlania.Properties.Resources.Clear;
            this.cancelButton.Location = new System.Drawing.Point(3, 65);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Padding = new System.Windows.Forms.Padding(5);
            this.cancelButton.Size = new System.Drawing.Size(103, 48);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // UpdateButton
            // 
            this.UpdateButton.AutoSize = true;
            this.UpdateButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.UpdateButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpdateButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UpdateButton.Image = Norlania.Properties.Resources.MultiWin;
            this.UpdateButton.Location = new System.Drawing.Point(397, 3);
            this.UpdateButton.Name = "UpdateButton";
            this.UpdateButton.Padding = new System.Windows.Forms.Padding(5);
            this.UpdateButton.Size = new System.Drawing.Size(114, 56);
            this.UpdateButton.TabIndex = 1;
            this.UpdateButton.Text = "&Update";
            this.UpdateButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.UpdateButton.UseVisualStyleBackColor = true;
            // 
            // Table
            // 
            this.Table.AutoSize = true;
            this.Table.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Table.ColumnCount = 2;
            this.Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.Table.Controls.Add(this.UpdateButton, 1, 0);
            this.Table.Controls.Add(this.cancelButton, 0, 1);
            this.Table.Controls.Add(this.Flow, 0, 0);
            this.Table.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Table.Location = new System.Drawing.Point(0, 0);
            this.Table.Name = "Table";
            this.Table.RowCount = 2;
            this.Table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.Table.Size = new System.Drawing.Size(514, 116);
            this.Table.TabIndex = 3;
            // 
            // Flow
            // 
            this.Flow.AutoSize = true;
            this.Flow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Flow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Flow.Location = new System.Drawing.Point(3, 3);
            this.Flow.Name = "Flow";
            this.Flow.Size = new System.Drawing.Size(388, 56);
            this.Flow.TabIndex = 3;
            this.Flow.WrapContents = false;
            // 
            // BitfieldInputForm
            // 
            this.AcceptButton = this.UpdateButton;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(514, 116);
            this.Controls.Add(this.Table);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(480, 160);
            this.Name = "BitfieldInputForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "<title>";
            this.Table.ResumeLayout(false);
            this.Table.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button UpdateButton;
        private System.Windows.Forms.TableLayoutPanel Table;
        private System.Windows.Forms.FlowLayoutPanel Flow;

        private List<LedControl> BitfieldLed = new List<LedControl>();
        private uint[] ListValues;
        private string[] ListItems;
        /// <summary>
        /// Index of the highlighted LED. It stays at 0 until an arrow key moves it.
        /// </summary>
        private int CurrLed = 0;
    }
