/*
 * Drives one servo drive over SDO from a 250 ms UI timer, which turns checkbox states and button
 * clicks into control words. RefreshTimer_Tick checks the tester, calls Cia402_Process, and sends
 * any exception to DisableGui, which hides the controls until a later good tick counts as entry.
 * Cia402_Process reads the status word and actual values first, decodes the state, writes queued
 * setpoints, then builds the control word and refreshes the labels. Button handlers only raise
 * flags that the next tick consumes, and TextChanged handlers parse the target boxes into fields.
 * Every Read and Write helper shares one 8-byte buffer and throws when the returned byte count is
 * wrong.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CanOpenViewer
{
    /// <summary>
    /// Operator form that drives one drive through the standard state machine. Every refresh tick
    /// polls the status and actual values and writes exactly one control word over SDO.
    /// </summary>
    class CanOpen_Cia402Form : Form
    {  
        /// <summary>
        /// Every read and write goes through this object. It also supplies LogEnabled and the texts
        /// for SDO results.
        /// </summary>
        CanOpenTester Tester;
        /// <summary>
        /// Becomes true after a tick that processes without error. While it is false, the next good
        /// tick runs as entry.
        /// </summary>
        private bool old_enable_tester;
        /// <summary>
        /// The Enable checkbox as it stood at the end of the previous tick. It is compared with the
        /// current state to find the rising edge.
        /// </summary>
        private bool old_enable_op;
        private CanOpenSettings Settings;

        /// <summary>
        /// Declaration order matters: the enable warning tests "state &lt; SWITCHED_ON", which
        /// relies on the first three states sorting below SWITCHED_ON.
        /// </summary>
        private enum Cia402State
        {
            // Cia402 states
            NOT_READY_TO_SWITCH_ON,
            SWITCHED_ON_DISABLED,
            READY_TO_SWITCH_ON,
            SWITCHED_ON,
            OPERATION_ENABLED,
            QUICK_STOP,
            FAULT_REACTION,
            FAULT
        }
        
        /// <summary>
        /// Decoded from the status word at the start of each Cia402_Process call, so it shows the
        /// drive before this tick's control word goes out.
        /// </summary>
        private Cia402State cia402_state;
        /// <summary>
        /// Kept parallel to the ModeCombo items, so entry i holds the mode number for item i. Add
        /// to both together.
        /// </summary>
        private List<sbyte> ModeComboMO = new List<sbyte>();

        // Buffer used for SDO write/read
        private byte[] cia402_data = new byte[8];

        // Profile position parameters
        private Boolean PP_NewSetFlag = false;

        // Profile velocity parameters
        private Boolean PV_SendFlag = false;
        
        // Profile Torque parameters
        private Boolean PT_SendFlag = false;

        // Common parameters
        Int32 PP_TargetPos = 0;
        /// <summary>
        /// The last velocity parsed from TargetVelTB. It keeps the previous valid value while the
        /// box holds text that does not parse.
        /// </summary>
        Int32 PV_TargetVel = 0;
        /// <summary>
        /// Int16 to match the two-byte download done by WriteTT.
        /// </summary>
        Int16 PT_TargetTrq = 0;
        
        /// <summary>
        /// Set by the button and consumed by the next tick, which turns it into a one-tick control
        /// word.
        /// </summary>
        Boolean FaultReset = false;
        /// <summary>
        /// Stops counting at EnWarnTime, so the warning appears on the third qualifying tick and
        /// clears on the first tick that does not qualify.
        /// </summary>
        Int32 EnWarnCounter = 0;
        /// <summary>
        /// Counted in refresh ticks. At the 250 ms timer interval, 3 ticks is about 0.75 s of
        /// enable being requested while the drive stays below SWITCHED_ON.
        /// </summary>
        const Int32 EnWarnTime = 3;
            
        // homing control
        bool HO_oldstart = false;

        /// <summary>
        /// RefreshTimer is created with this container, so disposing the container also disposes
        /// the timer.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button FaultResetButton;
        private System.Windows.Forms.Label Cia402StateLabel;
        private System.Windows.Forms.Label CwSwLabel;
        private System.Windows.Forms.Label MeasLabel;
        private System.Windows.Forms.CheckBox QuickStopCB;
        private System.Windows.Forms.CheckBox EnableCB;
        /// <summary>
        /// Created enabled in InitializeComponent, so ticks begin without any Start call.
        /// </summary>
        private System.Windows.Forms.Timer RefreshTimer;
        private System.Windows.Forms.ComboBox ModeCombo;
        private System.Windows.Forms.TableLayoutPanel MainTable;
        private System.Windows.Forms.Panel MainPanel;
        private System.Windows.Forms.Panel InfoPanel;
        private System.Windows.Forms.FlowLayoutPanel ProfilePanel;
        private System.Windows.Forms.GroupBox ProfilePosGroup;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button NewSetButton;
        private System.Windows.Forms.ComboBox PosModeCombo;
        private System.Windows.Forms.TextBox TargetPosTB;
        private System.Windows.Forms.Label PAVLabel;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox RelCb;
        private System.Windows.Forms.CheckBox PP_HaltCB;
        private System.Windows.Forms.GroupBox HomingGroup;
        private System.Windows.Forms.CheckBox HO_HaltCB;
        private System.Windows.Forms.Label HomingStateLabel;
        private System.Windows.Forms.ComboBox HomingCombo;
        private System.Windows.Forms.CheckBox HomingStartCb;
        private System.Windows.Forms.TextBox PavTB;
        private System.Windows.Forms.GroupBox ProfileVelGroup;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox VavTB;
        private System.Windows.Forms.TextBox TargetVelTB;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox PV_HaltCB;
        private System.Windows.Forms.Button TVelButton;
        private System.Windows.Forms.GroupBox ProfileTrqGroup;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button TTrqButton;
        private System.Windows.Forms.TextBox TavTB;
        private System.Windows.Forms.TextBox TargetTrqTB;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox PT_HaltCB;

        /// <summary>
        /// Controls stay disabled until the first tick in which the tester is running, which treats
        /// that tick as entry.
        /// </summary>
        public CanOpen_Cia402Form(CanOpenTester tester, CanOpenSettings set)
        { 
            // Both combos get index 0 so that the pos-mode switch and GetSelectedHM see a listed
            // item from the first tick.
            InitializeComponent();
            Tester = tester;
            PosModeCombo.SelectedIndex = 0;
            HomingCombo.SelectedIndex  = 0;
            Settings = set;
            
            EnableCB.Enabled = false;
            QuickStopCB.Enabled = false;
            FaultResetButton.Enabled = false;
            ProfilePosGroup.Visible = false;
            ProfileVelGroup.Visible = false;
            ProfileTrqGroup.Visible = false;
            HomingGroup.Visible = false;
            // Drops the items added by the designer so the list shows only the modes enabled in
            // the settings.
            ModeCombo.Items.Clear();
            // Each added item is paired with its mode number in the same order. With only velocity
            // and homing enabled, index 0 maps to 3 and index 1 maps to 6.
            if (set.Cia402EnProfilePosition) 
            { 
                ModeCombo.Items.Add("1 - PROFILE POS");
                ModeComboMO.Add(1); 
            }
            if (set.Cia402EnProfileVelocity) 
            { 
                ModeCombo.Items.Add("3 - PROFILE VEL");
                ModeComboMO.Add(3);
            }
            if (set.Cia402EnProfileTorque) 
            { 
                ModeCombo.Items.Add("4 - PROFILE TRQ");
                ModeComboMO.Add(4);
            }
            if (set.Cia402EnHoming) 
            { 
                ModeCombo.Items.Add("6 - HOMING");
                ModeComboMO.Add(6);
            }
            // With no mode enabled the combo stays empty, SelectedIndex stays -1, and
            // GetSelectedMode returns 0.
            if (ModeCombo.Items.Count > 0)
                ModeCombo.SelectedIndex = 0;
            // Starts the form at its minimum size instead of the larger ClientSize set by the
            // designer.
            Size = MinimumSize;
        }

        /// <summary>
        /// Runs on the UI thread, so the flags set by button handlers need no locking. Any SDO
        /// exception lands in DisableGui.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Check if CanOpen traffic is enabled
            if (!Tester.LogEnabled) 
            {
                DisableGui("CanOPEN disabled", "Please enable CanOPEN tester", "");
                // Clearing this makes the next tick with the tester running count as entry again,
                // which re-enables the controls and re-seeds the targets.
                old_enable_tester = false;
                // This return skips the old_enable_op update. Enable is already unchecked and
                // disabled, so the first processed tick cannot see a rising edge.
                return;
            }

            // enter is true on the first tick after start-up, because the field defaults to false,
            // and again after a disabled tester or an error.
            Boolean enter = !old_enable_tester;

            try
            {
                // If this throws partway through, any writes already made in the tick have reached
                // the drive. Only the rest of the tick is lost.
                Cia402_Process(enter);
                // Update control data
                old_enable_tester = true;
            }
            catch (Exception ex)
            {
                // Show error
                DisableGui("SDO error", "", ex.Message);
                // The next tick that processes without error counts as entry and re-enables
                // the controls.
                old_enable_tester = false;
            }
            // Captured after processing, so the next tick can see the rising edge of the Enable
            // checkbox. After an error DisableGui has already unchecked it, so this reads false.
            old_enable_op = EnableCB.Checked;
        }

        /// <summary>
        /// Unchecks Enable as well as hiding controls, so re-enabling later is a fresh rising edge
        /// and rewrites the mode.
        /// </summary>
        void DisableGui(string title, string desc1, string desc2)
        {
            EnableCB.Checked = false;
            EnableCB.Enabled = false;
            // Re-enabled either in the entry branch or on any later tick where the drive is not in
            // OPERATION_ENABLED.
            ModeCombo.Enabled = false;
            QuickStopCB.Enabled = false;
            FaultResetButton.Enabled = false;
            ProfilePosGroup.Visible = false;
            ProfileVelGroup.Visible = false;
            ProfileTrqGroup.Visible = false;
            HomingGroup.Visible = false;
            Cia402StateLabel.Text = title;
            MeasLabel.Text = desc1;
            CwSwLabel.Text = desc2;
            PavTB.Text = "???";
            VavTB.Text = "???";
            TavTB.Text = "???";

        }

        /// <summary>
        /// Called once per tick, with enter true on the first good tick. It reads, decodes the
        /// state, sends any mode change and queued setpoint, writes one final control word, then
        /// updates the labels and the homing text. The display is refreshed only when every SDO
        /// call before it succeeds.
        /// </summary>
        void Cia402_Process(bool enter)
        {
            UInt16 sw = 0;
            UInt16 cw = 0;
            Int32 pav = 0;
            Int32 vav = 0;
            Int16 tav = 0;
            // mo is the mode picked in the combo, or 0 when none is picked. Every mode-specific
            // branch below compares against it.
            sbyte mo = GetSelectedMode();
            
            // Read all main variables
            sw = ReadSW();
            // A failed read throws before any control word is written, so a tick with a bad read
            // sends nothing to the drive.
            pav = ReadPAV();
            vav = ReadVAV();
            tav = ReadTAV();

            #region FSM

            // Detect FSM state
            if ((sw & 0x004F) == 0x0000)
            {
                // Order matters. The 0x004F tests ignore bit 5, and the 0x006F tests need it. For
                // example, SW=0x0237 gives 0x0027 under 0x006F, which is OPERATION_ENABLED, while
                // 0x0007 (bit 5 clear) is QUICK_STOP.
                cia402_state = Cia402State.NOT_READY_TO_SWITCH_ON;
            }
            else if ((sw & 0x004F) == 0x0040)
            {
                // For example, SW=0x0250 masks to 0x0040 under 0x004F.
                cia402_state = Cia402State.SWITCHED_ON_DISABLED;
            }
            else if ((sw & 0x006F) == 0x0021)
            {
                // For example, SW=0x0231 masks to 0x0021 under 0x006F.
                cia402_state = Cia402State.READY_TO_SWITCH_ON;
            }
            else if ((sw & 0x006F) == 0x0023)
            {
                cia402_state = Cia402State.SWITCHED_ON;
            }
            else if ((sw & 0x006F) == 0x0027)
            {
                cia402_state = Cia402State.OPERATION_ENABLED;
            }
            else if ((sw & 0x006F) == 0x0007)
            {
                cia402_state = Cia402State.QUICK_STOP;
            }
            else if ((sw & 0x004F) == 0x000F)
            {
                // For example, SW=0x021F gives 0x000F under both masks and matches none of the
                // earlier patterns, so it lands here.
                cia402_state = Cia402State.FAULT_REACTION;
            }
            else if ((sw & 0x004F) == 0x0008)
            {
                // For example, SW=0x0218 masks to 0x0008 under 0x004F.
                cia402_state = Cia402State.FAULT;
            }
            else
            {
                // Any pattern not listed is shown as NOT_READY_TO_SWITCH_ON rather than rejected.
                cia402_state = Cia402State.NOT_READY_TO_SWITCH_ON;
            }


            #endregion

            if (enter)
            {
                EnableCB.Enabled = true;
                QuickStopCB.Enabled = true;
                FaultResetButton.Enabled = true;
                ModeCombo.Enabled = true;
                // Seeds the targets with the actual values. The signed text parses back through
                // the TextChanged handlers, so an unedited NEW SET or SEND repeats the current
                // value.
                TargetPosTB.Text = String.Format("{0:+00000000;-00000000;+00000000}", pav);
                TargetVelTB.Text = String.Format("{0:+00000000;-00000000;+00000000}", vav);
                TargetTrqTB.Text = String.Format("{0:+0000;-0000;+0000}", tav);
            }

            if (EnableCB.Checked && !old_enable_op)
            {
                // On the Enable rising edge, 0x0006 and the mode are sent before this tick's
                // 0x000F, so the mode is in place before operation is enabled.
                WriteCW(0x0006);
                WriteMO(mo);
            }
            // Generate CW with new common bits, operation enabled and quick stop conditions
            cw = 0;

            // operation enable
            if (EnableCB.Checked) cw |= 0x0000F; else cw |= 0x0006;

            // Halt command
            if (mo == 1 && PP_HaltCB.Checked) cw |= 0x0100;
            // The halt bit comes only from the Halt checkbox of the selected mode's group. The
            // other groups' checkboxes are ignored.
            if (mo == 3 && PV_HaltCB.Checked) cw |= 0x0100;
            if (mo == 4 && PT_HaltCB.Checked) cw |= 0x0100;
            if (mo == 6 && HO_HaltCB.Checked) cw |= 0x0100;
            // Bit 6 is set only in profile position, taken from the Relative checkbox.
            if (mo == 1 && RelCb.Checked)     cw |= 0x0040;
            
            // one-shot:  set new setpoint
            if (PP_NewSetFlag) {
                // Cleared even when the send conditions fail, so a click made outside the right
                // mode or state is dropped rather than queued.
                PP_NewSetFlag = false;
                // The flag has already been cleared, so each click writes the target at most once.
                if (mo==1 && cia402_state==Cia402State.OPERATION_ENABLED) {
                    WriteTP(PP_TargetPos);
                    // The target is written before bit 4 goes out in this word. Because cw is
                    // rebuilt from zero each tick, bit 4 drops on the next tick, which gives the
                    // edge needed for the next set.
                    cw |= 0x0010;
                }
            }
            
            // one-shot:  set new setpoint
            if (PV_SendFlag) {
                PV_SendFlag = false;
                // Velocity and torque setpoints are sent as a plain target write and add no
                // control-word bit.
                if (mo==3 && cia402_state==Cia402State.OPERATION_ENABLED) {
                    WriteTV(PV_TargetVel);
                }
            }

            // one-shot:  set new setpoint
            if (PT_SendFlag) {
                PT_SendFlag = false;
                if (mo==4 && cia402_state==Cia402State.OPERATION_ENABLED) {
                    WriteTT(PT_TargetTrq);
                }
            }

            // homing
            if (mo == 6 && cia402_state==Cia402State.OPERATION_ENABLED && HomingStartCb.Checked)
            {
                // rising edge: write homing method
                if (!HO_oldstart)
                    WriteHM(GetSelectedHM());
                // Bit 4 stays high for as long as Start homing is checked. The method is written
                // only on the tick the checkbox first reads checked.
                cw |= 0x0010;
            }
            // Tracks the checkbox every tick, whatever the mode or state.
            HO_oldstart = HomingStartCb.Checked;

            // update mode
            if (cia402_state==Cia402State.OPERATION_ENABLED)
            {
                // While operation is enabled the mode cannot be changed, because the mode is
                // written only on the Enable rising edge.
                ModeCombo.Enabled = false;
                // Only the group that matches mo is shown, and only while operation is enabled.
                // Mode 0 shows no group.
                ProfilePosGroup.Visible = (mo == 1);
                ProfileVelGroup.Visible = (mo == 3);
                ProfileTrqGroup.Visible = (mo == 4);
                HomingGroup.Visible = (mo == 6);
            }
            else
            {
                // Outside OPERATION_ENABLED the mode can be picked again, and the new mode reaches
                // the drive on the next Enable rising edge.
                ModeCombo.Enabled = true;
                ProfilePosGroup.Visible = false;
                ProfileVelGroup.Visible = false;
                ProfileTrqGroup.Visible = false;
                HomingGroup.Visible = false;
            }


            // update pos mode
            switch (PosModeCombo.SelectedIndex)
            {
                // Index 0 adds no bit, index 1 sets bit 5 and index 2 sets bit 9. The indices
                // follow the PosModeCombo item order.
                case 0:
                    break;
                case 1:
                    // The switch runs for every mode, so a non-default pos mode adds its bit even
                    // in velocity, torque or homing.
                    cw |= 0x0020;
                    break;
                case 2:
                    cw |= 0x0200;
                    break;
                default:
                    break;
            }

            // Replaces the whole word, so enable, halt and setpoint bits are dropped. A target
            // written earlier in this tick has still been sent.
            if (QuickStopCB.Checked) cw = 0x0002;


            if (FaultReset)
            {
                QuickStopCB.Checked = false;
                EnableCB.Checked = false;
                FaultReset = false;
                // Applied last, so it overrides quick stop. Only bit 7 is sent for one tick, and
                // the next tick's word clears it. The drive then sees 0x0006, because Enable was
                // unchecked here.
                cw = 0x0080;
            }

            // The last control-word write of the tick. The only other is the 0x0006 on an Enable
            // rising edge. If this write throws, nothing below runs.
            WriteCW(cw);

            // Update display
            Cia402StateLabel.Text = String.Format("CiA402 STATUS: {0}", cia402_state);
            // The three sections cover positive, negative and zero values. For example, -1234
            // shows as "-00001234" and 0 shows as "+00000000".
            PavTB.Text = String.Format("{0:+00000000;-00000000;+00000000}", pav);
            VavTB.Text = String.Format("{0:+00000000;-00000000;+00000000}", vav);
            TavTB.Text = String.Format("{0:+0000;-0000;+0000}", tav);
            // For example, cw 0x000F and sw 0x0237 show as "CW=000F" and "SW=0237".
            CwSwLabel.Text = String.Format("CW={0:X4}         SW={1:X4}", cw, sw);
            CwSwLabel.ForeColor = System.Drawing.SystemColors.WindowText;

            // update warning
            if ((cw&0x0F)>0x0006 && cia402_state < Cia402State.SWITCHED_ON)
            {
                // The low nibble exceeds 6 only when enable (0x0F) is requested. Quick stop
                // (0x02), fault reset (0x00) and disabled (0x06) reset the counter.
                if (EnWarnCounter < EnWarnTime)
                    EnWarnCounter++;
            }
            else
            {
                // Resetting on any tick outside the condition means the ticks counted must come
                // one after another.
                EnWarnCounter = 0;
            }
            // For example, pav 1234, vav -5 and tav 0 give "PAV+00001234", "VAV-00000005" and
            // "TAV+0000".
            string desc = String.Format("PAV{0:+00000000;-00000000;+00000000}    VAV{1:+00000000;-00000000;+00000000}    TAV{2:+0000;-0000;+0000}", pav, vav, tav);
            // Once the counter reaches 3, the warning replaces the readings until a tick no longer
            // meets the condition.
            if (EnWarnCounter >= EnWarnTime) desc = "Cannot SWITCH_ON; check NMT=OP and Power supply";
            MeasLabel.Text = desc;


            // update homing
            if (mo != 6)
            {
                // The homing text is updated every tick, even while HomingGroup is hidden.
                HomingStateLabel.Text = "Homing not selected";
                return;
            }
            if (cia402_state != Cia402State.OPERATION_ENABLED)
            {
                HomingStateLabel.Text = "Homing disabled";
                return;
            }
            // Uses the word actually sent this tick, so quick stop or fault reset also reads as
            // "Homing off".
            if ((cw & 0x10) == 0)
            {
                HomingStateLabel.Text = "Homing off";
                return;
            }
            // The error bit (0x2000) is checked before the done or aborted bits, with bit 10
            // (0x0400) telling the two error texts apart.
            if ((sw & 0x2400) == 0x2000)
            {
                HomingStateLabel.Text = "Homing ERROR (w>0)";
                return;
            }
            if ((sw & 0x2400) == 0x2400)
            {
                HomingStateLabel.Text = "Homing ERROR";
                return;

            }
            // Done needs both 0x1000 and 0x0400. Either one alone reads as aborted, and neither
            // reads as in progress.
            if ((sw & 0x1400) == 0x1400)
            {
                HomingStateLabel.Text = "Homing DONE";
                return;
            }
            if ((sw & 0x1400) != 0x0000)
            {
                HomingStateLabel.Text = "Homing ABORTED";
                return;
            }
            // Reached only when bits 10, 12 and 13 are all clear.
            HomingStateLabel.Text = "Homing IN PROGRESS";
        }

        /// <summary>
        /// Reads index 0x6041, subindex 0, into the shared buffer. The value is decoded right away,
        /// before any other transfer can overwrite the buffer.
        /// </summary>
        private UInt16 ReadSW()
        {
            byte data_len = 0;
            UInt32 res = 0;
            res = Tester.UploadSDO(0x6041, 0x00, cia402_data, out data_len);
            // Success means the result equals the expected byte count and the returned length
            // matches. Anything else throws.
            if (res == 2 && data_len == 2)
            {
                // Success
                return Binutils.GetU16(cia402_data, 0, false);
            }
            else
            {
                // Line breaks are flattened because the message ends up in a single-line label.
                throw new Exception(String.Format("Cannot read SW ({0})", Tester.SdoResToString(res).Replace("\r\n", " ")));
            }
        }

        /// <summary>
        /// Reads one byte from 0x6061 and casts it to signed, so a raw 0xFF becomes -1.
        /// </summary>
        private SByte ReadMOD()
        {
            byte data_len = 0;
            UInt32 res = 0;
            res = Tester.UploadSDO(0x6061, 0x00, cia402_data, out data_len);
            if (res == 1 && data_len == 1)
            {
                // Success
                return (SByte)cia402_data[0];
            }
            else
            {
                throw new Exception(String.Format("Cannot read MOD ({0})", Tester.SdoResToString(res).Replace("\r\n", " ")));
            }
        }

        /// <summary>
        /// Reads four bytes from 0x6064 and turns them into a signed value through S32FromU32, with
        /// the same count checks as ReadSW.
        /// </summary>
        private Int32 ReadPAV()
        {
            byte data_len = 0;
            UInt32 res = 0;
            res = Tester.UploadSDO(0x6064, 0x00, cia402_data, out data_len);
            if (res == 4 && data_len == 4)
            {
                // Success
                return Binutils.S32FromU32(Binutils.GetU32(cia402_data, 0, false));
            }
            else
            {
                throw new Exception(String.Format("Cannot read PAV ({0})", Tester.SdoResToString(res).Replace("\r\n", " ")));
            }
        }

        private Int32 ReadVAV()
        {
            byte data_len = 0;
            UInt32 res = 0;
            res = Tester.UploadSDO(0x606C, 0x00, cia402_data, out data_len);
            if (res == 4 && data_len == 4)
            {
                // Success
                return Binutils.S32FromU32(Binutils.GetU32(cia402_data, 0, false));
            }
            else
            {
                throw new Exception(String.Format("Cannot read VAV ({0})", Tester.SdoResToString(res).Replace("\r\n", " ")));
            }
        }

        /// <summary>
        /// Reads two bytes from 0x6077 and turns them into a signed value through S16FromU16.
        /// </summary>
        private Int16 ReadTAV()
        {
            byte data_len = 0;
            UInt32 res = 0;
            res = Tester.UploadSDO(0x6077, 0x00, cia402_data, out data_len);
            if (res == 2 && data_len == 2)
            {
                // Success
                return Binutils.S16FromU16(Binutils.GetU16(cia402_data, 0, false));
            }
            else
            {
                throw new Exception(String.Format("Cannot read TAV ({0})", Tester.SdoResToString(res).Replace("\r\n", " ")));
            }
        }


        /// <summary>
        /// Every write fills the shared buffer immediately before its download. The result must
        /// equal the byte count sent.
        /// </summary>
        private void WriteMO(SByte mo)
        {
            cia402_data[0] = (byte)mo;
            UInt32 res = Tester.DownloadSDO(0x6060, 0x00, cia402_data, 1);
            if (res != 1)
            {
                throw new Exception(String.Format("Unable to write mode of op ({0})", Tester.SdoResToString(res)));
            }
        }

        /// <summary>
        /// Called at most twice per tick. A failed write throws and ends the rest of
        /// Cia402_Process.
        /// </summary>
        private void WriteCW(UInt16 cw)
        {
            Binutils.SetU16(cia402_data, 0, cw, false);
            UInt32 res = Tester.DownloadSDO(0x6040, 0x00, cia402_data, 2);
            if (res != 2)
            {
                throw new Exception(String.Format("Unable to write control word ({0})", Tester.SdoResToString(res)));
            }
        }


        /// <summary>
        /// Writes 0x607A on the same tick as the control word that carries bit 4, and always before
        /// it.
        /// </summary>
        private void WriteTP(Int32 tp)
        {
            Binutils.SetU32(cia402_data, 0, Binutils.U32FromS32(tp), false);
            UInt32 res = Tester.DownloadSDO(0x607A, 0x00, cia402_data, 4);
            if (res != 4)
            {
                throw new Exception(String.Format("Unable to write target position ({0})", Tester.SdoResToString(res)));
            }
        }

        private void WriteTV(Int32 tv)
        {
            Binutils.SetU32(cia402_data, 0, Binutils.U32FromS32(tv), false);
            UInt32 res = Tester.DownloadSDO(0x60FF, 0x00, cia402_data, 4);
            if (res != 4)
            {
                throw new Exception(String.Format("Unable to write target vel ({0})", Tester.SdoResToString(res)));
            }
        }

        private void WriteTT(Int16 tt)
        {
            Binutils.SetU16(cia402_data, 0, Binutils.U16FromS16(tt), false);
            UInt32 res = Tester.DownloadSDO(0x6071, 0x00, cia402_data, 2);
            if (res != 2)
            {
                throw new Exception(String.Format("Unable to write target trq ({0})", Tester.SdoResToString(res)));
            }
        }

        /// <summary>
        /// Writes 0x6098 only on the tick where Start homing first reads checked, before bit 4 is
        /// raised.
        /// </summary>
        private void WriteHM(SByte hm)
        {
            cia402_data[0] = (byte)hm;
            UInt32 res = Tester.DownloadSDO(0x6098, 0x00, cia402_data, 1);
            if (res != 1)
            {
                throw new Exception(String.Format("Unable to write homing method ({0})", Tester.SdoResToString(res)));
            }
        }

        /// <summary>
        /// Only queues the request. Nothing is sent until the next tick, which can be up to one
        /// timer interval later.
        /// </summary>
        private void NewSetButton_Click(object sender, EventArgs e)
        {
            PP_NewSetFlag = true;
        }

        private void SendTvButton_Click(object sender, EventArgs e)
        {
            PV_SendFlag = true;
        }
        private void SendTtButton_Click(object sender, EventArgs e)
        {
            PT_SendFlag = true;
        }

        private void TargetPosTB_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // An empty, non-numeric or out-of-range value turns the box red and disables the
                // button. The last valid target stays in use. A leading "+" is accepted.
                int val = int.Parse(TargetPosTB.Text);
                PP_TargetPos = val;
                TargetPosTB.BackColor = System.Drawing.SystemColors.Window;
                NewSetButton.Enabled = true;
            }
            catch
            {
                TargetPosTB.BackColor = System.Drawing.Color.Red;
                NewSetButton.Enabled = false;
            }
        }

        private void TargetVelTB_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Int32.Parse accepts a leading sign and surrounding spaces, so the seeded text
                // "+00001234" parses to 1234.
                Int32 val = Int32.Parse(TargetVelTB.Text);
                PV_TargetVel = val;
                TargetVelTB.BackColor = System.Drawing.SystemColors.Window;
                TVelButton.Enabled = true;
            }
            catch
            {
                TargetVelTB.BackColor = System.Drawing.Color.Red;
                TVelButton.Enabled = false;
            }
        }

        private void TargetTrqTB_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Values outside -32768..32767 fail here, just like non-numeric text.
                Int16 val = Int16.Parse(TargetTrqTB.Text);
                PT_TargetTrq = val;
                TargetTrqTB.BackColor = System.Drawing.SystemColors.Window;
                TTrqButton.Enabled = true;
            }
            catch
            {
                TargetTrqTB.BackColor = System.Drawing.Color.Red;
                TTrqButton.Enabled = false;
            }
        }




        /// <summary>
        /// Sets a flag only. The next tick turns it into the 0x0080 word.
        /// </summary>
        private void FaultResetButton_Click(object sender, EventArgs e)
        {
            FaultReset = true;
        }

        private sbyte GetSelectedMode()
        {
            int i = ModeCombo.SelectedIndex;
            // Returns 0 when nothing is selected or the index is beyond the list. No setpoint,
            // homing or panel branch matches mode 0.
            if (i<0 || i>=ModeComboMO.Count)
                return 0;
            // For example, with all four modes enabled, index 2 returns 4.
            return ModeComboMO[i];
        }

        /// <summary>
        /// Index 14 maps to 33, so the numbering runs 1 to 14 and then jumps to 33, 34 and 37.
        /// </summary>
        private sbyte GetSelectedHM()
        {
            // Indices follow the HomingCombo item order in InitializeComponent. An index outside
            // 0..16 falls back to method 1.
            switch (HomingCombo.SelectedIndex)
            {
                case 0: return 1;
                case 1: return 2;
                case 2: return 3;
                case 3: return 4;
                case 4: return 5;
                case 5: return 6;
                case 6: return 7;
                case 7: return 8;
                case 8: return 9;
                case 9: return 10;
                case 10: return 11;
                case 11: return 12;
                case 12: return 13;
                case 13: return 14;
                case 14: return 33;
                case 15: return 34;
                case 16: return 37;
                default: return 1;
            }
        }

        /// <summary>
        /// Disposing components also disposes RefreshTimer, which stops any further ticks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays the form out as a three-row table. The state label, Enable, the mode combo, Quick
        /// stop and Fault reset sit on top. The four mode groups share a flow panel in the middle,
        /// and the readings sit at the bottom. The constructor clears the ModeCombo items added
        /// here, and RefreshTimer is created enabled with a 250 ms interval.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CanOpen_Cia402Form));
            this.FaultResetButton = new System.Windows.Forms.Button();
            this.Cia402StateLabel = new System.Windows.Forms.Label();
            this.CwSwLabel = new System.Windows.Forms.Label();
            this.MeasLabel = new System.Windows.Forms.Label();
            this.QuickStopCB = new System.Windows.Forms.CheckBox();
            this.EnableCB = new System.Windows.Forms.CheckBox();
            this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.ModeCombo = new System.Windows.Forms.ComboBox();
            this.MainTable = new System.Windows.Forms.TableLayoutPanel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.InfoPanel = new System.Windows.Forms.Panel();
            this.ProfilePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.ProfilePosGroup = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.NewSetButton = new System.Windows.Forms.Button();
            this.PosModeCombo = new System.Windows.Forms.ComboBox();
            this.PavTB = new System.Windows.Forms.TextBox();
            this.TargetPosTB = new System.Windows.Forms.TextBox();
            this.PAVLabel = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.RelCb = new System.Windows.Forms.CheckBox();
            this.PP_HaltCB = new System.Windows.Forms.CheckBox();
            this.HomingGroup = new System.Windows.Forms.GroupBox();
            this.HO_HaltCB = new System.Windows.Forms.CheckBox();
            this.HomingStateLabel = new System.Windows.Forms.Label();
            this.HomingCombo = new System.Windows.Forms.ComboBox();
            this.HomingStartCb = new System.Windows.Forms.CheckBox();
            this.ProfileVelGroup = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.TVelButton = new System.Windows.Forms.Button();
            this.VavTB = new System.Windows.Forms.TextBox();
            this.TargetVelTB = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.PV_HaltCB = new System.Windows.Forms.CheckBox();
            this.ProfileTrqGroup = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.TTrqButton = new System.Windows.Forms.Button();
            this.TavTB = new System.Windows.Forms.TextBox();
            this.TargetTrqTB = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.PT_HaltCB = new System.Windows.Forms.CheckBox();
            this.MainTable.SuspendLayout();
            this.MainPanel.SuspendLayout();
            this.InfoPanel.SuspendLayout();
            this.ProfilePanel.SuspendLayout();
            this.ProfilePosGroup.SuspendLayout();
            this.HomingGroup.SuspendLayout();
            this.ProfileVelGroup.SuspendLayout();
            this.ProfileTrqGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // FaultResetButton
            // 
            this.FaultResetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.FaultResetButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FaultResetButton.Location = new System.Drawing.Point(909, 73);
            this.FaultResetButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.FaultResetButton.Name = "FaultResetButton";
            this.FaultResetButton.Size = new System.Drawing.Size(144, 39);
            this.FaultResetButton.TabIndex = 9;
            this.FaultResetButton.Text = "FAULT &RESET";
            this.FaultResetButton.UseVisualStyleBackColor = true;
            this.FaultResetButton.Click += new System.EventHandler(this.FaultResetButton_Click);
            // 
            // Cia402StateLabel
            // 
            this.Cia402StateLabel.AutoSize = true;
            this.Cia402StateLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Cia402StateLabel.Location = new System.Drawing.Point(4, 5);
            this.Cia402StateLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Cia402StateLabel.Name = "Cia402StateLabel";
            this.Cia402StateLabel.Size = new System.Drawing.Size(131, 25);
            this.Cia402StateLabel.TabIndex = 11;
            this.Cia402StateLabel.Text = "<mas state>";
            // 
            // CwSwLabel
            // 
            this.CwSwLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CwSwLabel.AutoSize = true;
            this.CwSwLabel.Font = new System.Drawing.Font("Consolas", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CwSwLabel.Location = new System.Drawing.Point(4, 31);
            this.CwSwLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.CwSwLabel.Name = "CwSwLabel";
            this.CwSwLabel.Size = new System.Drawing.Size(240, 22);
            this.CwSwLabel.TabIndex = 7;
            this.CwSwLabel.Text = "CW=0000         SW=0000";
            this.CwSwLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // MeasLabel
            // 
            this.MeasLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.MeasLabel.AutoSize = true;
            this.MeasLabel.Font = new System.Drawing.Font("Consolas", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MeasLabel.Location = new System.Drawing.Point(5, 4);
            this.MeasLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.MeasLabel.Name = "MeasLabel";
            this.MeasLabel.Size = new System.Drawing.Size(400, 22);
            this.MeasLabel.TabIndex = 8;
            this.MeasLabel.Text = "PAV+00000000    VAV+00000000   TAV+0000";
            // 
            // QuickStopCB
            // 
            this.QuickStopCB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.QuickStopCB.AutoSize = true;
            this.QuickStopCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.QuickStopCB.Location = new System.Drawing.Point(919, 38);
            this.QuickStopCB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.QuickStopCB.Name = "QuickStopCB";
            this.QuickStopCB.Size = new System.Drawing.Size(124, 28);
            this.QuickStopCB.TabIndex = 10;
            this.QuickStopCB.Text = "&Quick Stop";
            this.QuickStopCB.UseVisualStyleBackColor = true;
            // 
            // EnableCB
            // 
            this.EnableCB.AutoSize = true;
            this.EnableCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EnableCB.Location = new System.Drawing.Point(9, 38);
            this.EnableCB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.EnableCB.Name = "EnableCB";
            this.EnableCB.Size = new System.Drawing.Size(197, 29);
            this.EnableCB.TabIndex = 6;
            this.EnableCB.Text = "Enable operation";
            this.EnableCB.UseVisualStyleBackColor = true;
            // 
            // RefreshTimer
            // 
            this.RefreshTimer.Enabled = true;
            this.RefreshTimer.Interval = 250;
            this.RefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // ModeCombo
            // 
            this.ModeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ModeCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ModeCombo.FormattingEnabled = true;
            this.ModeCombo.Items.AddRange(new object[] {
            "1 - PROFILE POS",
            "3 - PROFILE VEL",
            "4 - PROFILE TRQ",
            "6 - HOMING"});
            this.ModeCombo.Location = new System.Drawing.Point(9, 75);
            this.ModeCombo.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ModeCombo.Name = "ModeCombo";
            this.ModeCombo.Size = new System.Drawing.Size(277, 33);
            this.ModeCombo.TabIndex = 13;
            // 
            // MainTable
            // 
            this.MainTable.ColumnCount = 1;
            this.MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.MainTable.Controls.Add(this.MainPanel, 0, 0);
            this.MainTable.Controls.Add(this.InfoPanel, 0, 2);
            this.MainTable.Controls.Add(this.ProfilePanel, 0, 1);
            this.MainTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainTable.Location = new System.Drawing.Point(0, 0);
            this.MainTable.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MainTable.Name = "MainTable";
            this.MainTable.RowCount = 3;
            this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 119F));
            this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 57F));
            this.MainTable.Size = new System.Drawing.Size(1069, 510);
            this.MainTable.TabIndex = 15;
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.QuickStopCB);
            this.MainPanel.Controls.Add(this.FaultResetButton);
            this.MainPanel.Controls.Add(this.ModeCombo);
            this.MainPanel.Controls.Add(this.Cia402StateLabel);
            this.MainPanel.Controls.Add(this.EnableCB);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Margin = new System.Windows.Forms.Padding(0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(1069, 119);
            this.MainPanel.TabIndex = 0;
            // 
            // InfoPanel
            // 
            this.InfoPanel.Controls.Add(this.MeasLabel);
            this.InfoPanel.Controls.Add(this.CwSwLabel);
            this.InfoPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InfoPanel.Location = new System.Drawing.Point(0, 453);
            this.InfoPanel.Margin = new System.Windows.Forms.Padding(0);
            this.InfoPanel.Name = "InfoPanel";
            this.InfoPanel.Size = new System.Drawing.Size(1069, 57);
            this.InfoPanel.TabIndex = 1;
            // 
            // ProfilePanel
            // 
            this.ProfilePanel.Controls.Add(this.ProfilePosGroup);
            this.ProfilePanel.Controls.Add(this.HomingGroup);
            this.ProfilePanel.Controls.Add(this.ProfileVelGroup);
            this.ProfilePanel.Controls.Add(this.ProfileTrqGroup);
            this.ProfilePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProfilePanel.Location = new System.Drawing.Point(4, 123);
            this.ProfilePanel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProfilePanel.Name = "ProfilePanel";
            this.ProfilePanel.Size = new System.Drawing.Size(1061, 326);
            this.ProfilePanel.TabIndex = 2;
            // 
            // ProfilePosGroup
            // 
            this.ProfilePosGroup.Controls.Add(this.label9);
            this.ProfilePosGroup.Controls.Add(this.NewSetButton);
            this.ProfilePosGroup.Controls.Add(this.PosModeCombo);
            this.ProfilePosGroup.Controls.Add(this.PavTB);
            this.ProfilePosGroup.Controls.Add(this.TargetPosTB);
            this.ProfilePosGroup.Controls.Add(this.PAVLabel);
            this.ProfilePosGroup.Controls.Add(this.label10);
            this.ProfilePosGroup.Controls.Add(this.RelCb);
            this.ProfilePosGroup.Controls.Add(this.PP_HaltCB);
            this.ProfilePosGroup.Location = new System.Drawing.Point(4, 4);
            this.ProfilePosGroup.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProfilePosGroup.Name = "ProfilePosGroup";
            this.ProfilePosGroup.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProfilePosGroup.Size = new System.Drawing.Size(521, 155);
            this.ProfilePosGroup.TabIndex = 13;
            this.ProfilePosGroup.TabStop = false;
            this.ProfilePosGroup.Text = "PROFILE POSITION";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.label9.Location = new System.Drawing.Point(8, 27);
            this.label9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(90, 28);
            this.label9.TabIndex = 2;
            this.label9.Text = "Target";
            // 
            // NewSetButton
            // 
            this.NewSetButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NewSetButton.Location = new System.Drawing.Point(369, 23);
            this.NewSetButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.NewSetButton.Name = "NewSetButton";
            this.NewSetButton.Size = new System.Drawing.Size(144, 37);
            this.NewSetButton.TabIndex = 2;
            this.NewSetButton.Text = "&NEW SET";
            this.NewSetButton.UseVisualStyleBackColor = true;
            this.NewSetButton.Click += new System.EventHandler(this.NewSetButton_Click);
            // 
            // PosModeCombo
            // 
            this.PosModeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PosModeCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PosModeCombo.FormattingEnabled = true;
            this.PosModeCombo.Items.AddRange(new object[] {
            "STANDARD",
            "Change IMMEDIATELY",
            "Change ON SETPOINT"});
            this.PosModeCombo.Location = new System.Drawing.Point(105, 112);
            this.PosModeCombo.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.PosModeCombo.Name = "PosModeCombo";
            this.PosModeCombo.Size = new System.Drawing.Size(407, 26);
            this.PosModeCombo.TabIndex = 4;
            // 
            // PavTB
            // 
            this.PavTB.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.PavTB.Location = new System.Drawing.Point(127, 65);
            this.PavTB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.PavTB.Name = "PavTB";
            this.PavTB.ReadOnly = true;
            this.PavTB.Size = new System.Drawing.Size(205, 35);
            this.PavTB.TabIndex = 1;
            this.PavTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.PavTB.TextChanged += new System.EventHandler(this.TargetPosTB_TextChanged);
            // 
            // TargetPosTB
            // 
            this.TargetPosTB.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.TargetPosTB.Location = new System.Drawing.Point(127, 23);
            this.TargetPosTB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TargetPosTB.Name = "TargetPosTB";
            this.TargetPosTB.Size = new System.Drawing.Size(205, 35);
            this.TargetPosTB.TabIndex = 1;
            this.TargetPosTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TargetPosTB.TextChanged += new System.EventHandler(this.TargetPosTB_TextChanged);
            // 
            // PAVLabel
            // 
            this.PAVLabel.AutoSize = true;
            this.PAVLabel.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PAVLabel.Location = new System.Drawing.Point(8, 69);
            this.PAVLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PAVLabel.Name = "PAVLabel";
            this.PAVLabel.Size = new System.Drawing.Size(116, 28);
            this.PAVLabel.TabIndex = 2;
            this.PAVLabel.Text = "Position";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(9, 116);
            this.label10.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(81, 18);
            this.label10.TabIndex = 2;
            this.label10.Text = "Pos. mode";
            // 
            // RelCb
            // 
            this.RelCb.AutoSize = true;
            this.RelCb.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RelCb.Location = new System.Drawing.Point(352, 73);
            this.RelCb.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.RelCb.Name = "RelCb";
            this.RelCb.Size = new System.Drawing.Size(82, 22);
            this.RelCb.TabIndex = 3;
            this.RelCb.Text = "Relative";
            this.RelCb.UseVisualStyleBackColor = true;
            // 
            // PP_HaltCB
            // 
            this.PP_HaltCB.AutoSize = true;
            this.PP_HaltCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PP_HaltCB.Location = new System.Drawing.Point(449, 73);
            this.PP_HaltCB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.PP_HaltCB.Name = "PP_HaltCB";
            this.PP_HaltCB.Size = new System.Drawing.Size(56, 22);
            this.PP_HaltCB.TabIndex = 3;
            this.PP_HaltCB.Text = "Halt";
            this.PP_HaltCB.UseVisualStyleBackColor = true;
            // 
            // HomingGroup
            // 
            this.HomingGroup.Controls.Add(this.HO_HaltCB);
            this.HomingGroup.Controls.Add(this.HomingStateLabel);
            this.HomingGroup.Controls.Add(this.HomingCombo);
            this.HomingGroup.Controls.Add(this.HomingStartCb);
            this.HomingGroup.Location = new System.Drawing.Point(533, 4);
            this.HomingGroup.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.HomingGroup.Name = "HomingGroup";
            this.HomingGroup.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.HomingGroup.Size = new System.Drawing.Size(521, 132);
            this.HomingGroup.TabIndex = 15;
            this.HomingGroup.TabStop = false;
            this.HomingGroup.Text = "HOMING";
            // 
            // HO_HaltCB
            // 
            this.HO_HaltCB.AutoSize = true;
            this.HO_HaltCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HO_HaltCB.Location = new System.Drawing.Point(417, 27);
            this.HO_HaltCB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.HO_HaltCB.Name = "HO_HaltCB";
            this.HO_HaltCB.Size = new System.Drawing.Size(56, 22);
            this.HO_HaltCB.TabIndex = 16;
            this.HO_HaltCB.Text = "Halt";
            this.HO_HaltCB.UseVisualStyleBackColor = true;
            // 
            // HomingStateLabel
            // 
            this.HomingStateLabel.AutoSize = true;
            this.HomingStateLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.HomingStateLabel.Location = new System.Drawing.Point(8, 98);
            this.HomingStateLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.HomingStateLabel.Name = "HomingStateLabel";
            this.HomingStateLabel.Size = new System.Drawing.Size(161, 25);
            this.HomingStateLabel.TabIndex = 15;
            this.HomingStateLabel.Text = "<homing state>";
            // 
            // HomingCombo
            // 
            this.HomingCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HomingCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HomingCombo.FormattingEnabled = true;
            this.HomingCombo.Items.AddRange(new object[] {
            "1_CCW_LIM+IDX",
            "2_CW_LIM+IDX",
            "3_HOME_CW_POS+IDX_CCW",
            "4_HOME_CW_POS+IDX_CW",
            "5_HOME_CCW_POS+IDX_CW",
            "6_HOME_CCW_POS+IDX_CCW",
            "7_CW_LIM_PART_HOME_CW_POS+IDX_CCW",
            "8_CW_LIM_PART_HOME_CW_POS+IDX_CW",
            "9_CW_LIM_PART_HOME_CCW_POS+IDX_CCW",
            "10_CW_LIM_PART_HOME_CCW_POS+IDX_CW",
            "11_CCW_LIM_PART_HOME_CW_POS+IDX_CCW",
            "12_CCW_LIM_PART_HOME_CW_POS+IDX_CW",
            "13_CCW_LIM_PART_HOME_CCW_POS+IDX_CCW",
            "14_CCW_LIM_PART_HOME_CCW_POS+IDX_CW",
            "33_IDX_NEG",
            "34_IDX_POS",
            "37_SETQUOTA"});
            this.HomingCombo.Location = new System.Drawing.Point(13, 60);
            this.HomingCombo.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.HomingCombo.Name = "HomingCombo";
            this.HomingCombo.Size = new System.Drawing.Size(259, 33);
            this.HomingCombo.TabIndex = 14;
            // 
            // HomingStartCb
            // 
            this.HomingStartCb.AutoSize = true;
            this.HomingStartCb.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HomingStartCb.Location = new System.Drawing.Point(8, 23);
            this.HomingStartCb.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.HomingStartCb.Name = "HomingStartCb";
            this.HomingStartCb.Size = new System.Drawing.Size(156, 29);
            this.HomingStartCb.TabIndex = 7;
            this.HomingStartCb.Text = "Start homing";
            this.HomingStartCb.UseVisualStyleBackColor = true;
            // 
            // ProfileVelGroup
            // 
            this.ProfileVelGroup.Controls.Add(this.label1);
            this.ProfileVelGroup.Controls.Add(this.TVelButton);
            this.ProfileVelGroup.Controls.Add(this.VavTB);
            this.ProfileVelGroup.Controls.Add(this.TargetVelTB);
            this.ProfileVelGroup.Controls.Add(this.label2);
            this.ProfileVelGroup.Controls.Add(this.PV_HaltCB);
            this.ProfileVelGroup.Location = new System.Drawing.Point(4, 167);
            this.ProfileVelGroup.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProfileVelGroup.Name = "ProfileVelGroup";
            this.ProfileVelGroup.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProfileVelGroup.Size = new System.Drawing.Size(521, 132);
            this.ProfileVelGroup.TabIndex = 16;
            this.ProfileVelGroup.TabStop = false;
            this.ProfileVelGroup.Text = "PROFILE VELOCITY";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(8, 27);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 28);
            this.label1.TabIndex = 20;
            this.label1.Text = "Target";
            // 
            // TVelButton
            // 
            this.TVelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TVelButton.Location = new System.Drawing.Point(369, 23);
            this.TVelButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TVelButton.Name = "TVelButton";
            this.TVelButton.Size = new System.Drawing.Size(144, 37);
            this.TVelButton.TabIndex = 2;
            this.TVelButton.Text = "&SEND";
            this.TVelButton.UseVisualStyleBackColor = true;
            this.TVelButton.Click += new System.EventHandler(this.SendTvButton_Click);
            // 
            // VavTB
            // 
            this.VavTB.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.VavTB.Location = new System.Drawing.Point(127, 65);
            this.VavTB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.VavTB.Name = "VavTB";
            this.VavTB.ReadOnly = true;
            this.VavTB.Size = new System.Drawing.Size(205, 35);
            this.VavTB.TabIndex = 18;
            this.VavTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // TargetVelTB
            // 
            this.TargetVelTB.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.TargetVelTB.Location = new System.Drawing.Point(127, 23);
            this.TargetVelTB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TargetVelTB.Name = "TargetVelTB";
            this.TargetVelTB.Size = new System.Drawing.Size(205, 35);
            this.TargetVelTB.TabIndex = 17;
            this.TargetVelTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TargetVelTB.TextChanged += new System.EventHandler(this.TargetVelTB_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 69);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 28);
            this.label2.TabIndex = 19;
            this.label2.Text = "Speed";
            // 
            // PV_HaltCB
            // 
            this.PV_HaltCB.AutoSize = true;
            this.PV_HaltCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PV_HaltCB.Location = new System.Drawing.Point(449, 73);
            this.PV_HaltCB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.PV_HaltCB.Name = "PV_HaltCB";
            this.PV_HaltCB.Size = new System.Drawing.Size(56, 22);
            this.PV_HaltCB.TabIndex = 16;
            this.PV_HaltCB.Text = "Halt";
            this.PV_HaltCB.UseVisualStyleBackColor = true;
            // 
            // ProfileTrqGroup
            // 
            this.ProfileTrqGroup.Controls.Add(this.label3);
            this.ProfileTrqGroup.Controls.Add(this.TTrqButton);
            this.ProfileTrqGroup.Controls.Add(this.TavTB);
            this.ProfileTrqGroup.Controls.Add(this.TargetTrqTB);
            this.ProfileTrqGroup.Controls.Add(this.label4);
            this.ProfileTrqGroup.Controls.Add(this.PT_HaltCB);
            this.ProfileTrqGroup.Location = new System.Drawing.Point(533, 167);
            this.ProfileTrqGroup.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProfileTrqGroup.Name = "ProfileTrqGroup";
            this.ProfileTrqGroup.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProfileTrqGroup.Size = new System.Drawing.Size(521, 132);
            this.ProfileTrqGroup.TabIndex = 21;
            this.ProfileTrqGroup.TabStop = false;
            this.ProfileTrqGroup.Text = "PROFILE TORQUE";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(8, 27);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(90, 28);
            this.label3.TabIndex = 20;
            this.label3.Text = "Target";
            // 
            // TTrqButton
            // 
            this.TTrqButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TTrqButton.Location = new System.Drawing.Point(369, 23);
            this.TTrqButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TTrqButton.Name = "TTrqButton";
            this.TTrqButton.Size = new System.Drawing.Size(144, 37);
            this.TTrqButton.TabIndex = 2;
            this.TTrqButton.Text = "&SEND";
            this.TTrqButton.UseVisualStyleBackColor = true;
            this.TTrqButton.Click += new System.EventHandler(this.SendTtButton_Click);
            // 
            // TavTB
            // 
            this.TavTB.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.TavTB.Location = new System.Drawing.Point(127, 65);
            this.TavTB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TavTB.Name = "TavTB";
            this.TavTB.ReadOnly = true;
            this.TavTB.Size = new System.Drawing.Size(205, 35);
            this.TavTB.TabIndex = 18;
            this.TavTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // TargetTrqTB
            // 
            this.TargetTrqTB.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
            this.TargetTrqTB.Location = new System.Drawing.Point(127, 23);
            this.TargetTrqTB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TargetTrqTB.Name = "TargetTrqTB";
            this.TargetTrqTB.Size = new System.Drawing.Size(205, 35);
            this.TargetTrqTB.TabIndex = 17;
            this.TargetTrqTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TargetTrqTB.TextChanged += new System.EventHandler(this.TargetTrqTB_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(8, 69);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(90, 28);
            this.label4.TabIndex = 19;
            this.label4.Text = "Torque";
            // 
            // PT_HaltCB
            // 
            this.PT_HaltCB.AutoSize = true;
            this.PT_HaltCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PT_HaltCB.Location = new System.Drawing.Point(449, 73);
            this.PT_HaltCB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.PT_HaltCB.Name = "PT_HaltCB";
            this.PT_HaltCB.Size = new System.Drawing.Size(56, 22);
            this.PT_HaltCB.TabIndex = 16;
            this.PT_HaltCB.Text = "Halt";
            this.PT_HaltCB.UseVisualStyleBackColor = true;
            // 
            // CanOpen_Cia402Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1069, 510);
            this.Controls.Add(this.MainTable);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(594, 383);
            this.Name = "CanOpen_Cia402Form";
            this.Text = "CiA402 Tester";
            this.MainTable.ResumeLayout(false);
            this.MainPanel.ResumeLayout(false);
            this.MainPanel.PerformLayout();
            this.InfoPanel.ResumeLayout(false);
            this.InfoPanel.PerformLayout();
            this.ProfilePanel.ResumeLayout(false);
            this.ProfilePosGroup.ResumeLayout(false);
            this.ProfilePosGroup.PerformLayout();
            this.HomingGroup.ResumeLayout(false);
            this.HomingGroup.PerformLayout();
            this.ProfileVelGroup.ResumeLayout(false);
            this.ProfileVelGroup.PerformLayout();
            this.ProfileTrqGroup.ResumeLayout(false);
            this.ProfileTrqGroup.PerformLayout();
            this.ResumeLayout(false);

        }
        
    }

}
