/*
 * Presents a dialog in which the user edits one or more targets' status or OEM data buffers and
 * then writes them to the devices. The constructor clones each handled target's buffer, decodes
 * its visible fields into grid rows and keeps the field descriptions beside the clones. Each cell
 * edit runs ValidateForm, which parses every visible cell back into the clones and enables PRESET
 * only when all cells parse. OkButt_Click then sends the clones over ComV3 on a worker task, in
 * one frame or in several.
 */
namespace Norlania {
  using Com;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Text;
  using System.Threading.Tasks;
  using System.Windows.Forms;

  public class StatusPresetForm : Form {
    private Target.Network Net;
    private AppSettings AppSet;
    /// <summary>
    /// Field descriptions per target index, in buffer order; only the entries for handled targets
    /// are filled.
    /// </summary>
    private List<BufferDataFormat>[] DataDesc;
    private int TargetN;
    private ComV3 Com;
    /// <summary>
    /// Edited copies of the targets' buffers; the device buffers are never touched until PRESET
    /// sends these.
    /// </summary>
    private TargetStatus2Data[] TS2Data;
    private StatusDataFormat DataFormat;

    private IContainer components = null;
    private TableLayoutPanel tableLayoutPanel1;
    private DataGridView StatusDataGrid;
    private Button OkButt;
    private Button CancelButt;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;

    public StatusPresetForm() {
      InitializeComponent();
      this.Icon = ControlUtils.GuiIcon();
    }

    // Dialog box for presetting status data



    public StatusPresetForm(AppSettings set, Target.Network net, int target_n, ComV3 com,
      StatusDescription[,] desc, int lang, StatusDataFormat st_fmt, NetStatusData nsd) : this() {

      this.Net = net;
      this.Com = com;
      this.AppSet = set;

      // A negative index falls back to target 0, so the array accesses below stay in range.
      if (target_n >= 0) this.TargetN = target_n; else this.TargetN = 0;


      this.DataFormat = st_fmt;

      this.StatusDataGrid.Font = SystemFonts.MessageBoxFont;

      // Sized for every target, but slots for targets that are not handled stay null; every loop
      // below skips them with the same condition.
      this.TS2Data = new TargetStatus2Data[this.Net.Targets.Length];
      this.DataDesc = new List<BufferDataFormat>[this.Net.Targets.Length];

      for (int tn = 0; tn < this.Net.Targets.Length; tn++)
      {
        if (this.AppSet.ProjectFuseTargets || tn == this.TargetN) {
          if (st_fmt == StatusDataFormat.StatusData) {
            // status data

            Text = "Preset status data ...";

            // Every target starts from a clone of its own buffer.
            this.TS2Data[tn] = this.Net.Targets[tn].StatusData.Clone();
            this.DataDesc[tn] = desc[tn, lang].StatusDataDesc;
            // nsd overwrites only the first RawStatusData.Length bytes of the clone; the bytes
            // after that keep the target's own values.
            if (nsd != null) {
              // rewrite status with user modified data
              Array.Copy(nsd.Targets[tn].RawStatusData, this.TS2Data[tn].Data, nsd.Targets[tn].RawStatusData.Length);
            }
          } else if (st_fmt == StatusDataFormat.OemData) {
            // oem data

            Text = "Preset oem data ...";

            this.TS2Data[tn] = this.Net.Targets[tn].OemData.Clone();
            this.DataDesc[tn] = desc[tn, lang].OemDataDesc;
          } else {
            throw (new Exception(String.Format("Cannot preset StatusDataFormat '{0}'", st_fmt)));
          }

          // Offsets count every field, void or hidden ones too, so later fields stay aligned: with
          // fields of 8, 4 (void) and 4 bits, the third field starts at bit 12.
          uint bit_pos = 0;
          for (int n = 0; n < this.DataDesc[tn].Count; n++) {
            BufferDataFormat fmt = this.DataDesc[tn][n];

            if (!(fmt.IsVoid()) && this.TS2Data[tn].UserLevel >= fmt.DisplayUL) {
              object v = fmt.ExtractValue(this.TS2Data[tn].Data, bit_pos);
              // add a row for each displayed value
              int row = this.StatusDataGrid.Rows.Add(fmt.Name, fmt.FormatValue(v));
              // The Tag lets ValidateForm name the field whose cell failed to parse.
              this.StatusDataGrid.Rows[row].Tag = fmt;
            }
            bit_pos += fmt.BitSize();
          }
        }
      }

      // Hooked up after the grid is filled, and ValidateForm is then called once directly so the
      // PRESET state matches the starting values.
      this.StatusDataGrid.CellValueChanged += this.StatusDataGrid_CellValueChanged;


      this.ValidateForm();
    }

    public StatusPresetForm(AppSettings set, Target.Network net, int target_n, ComV3 com,
          StatusDescription[,] desc, int lang, StatusDataFormat st_fmt) : this(set, net, target_n, com, desc, lang, st_fmt, null) {

    }


    private void StatusDataGrid_CellValueChanged(Object sender, DataGridViewCellEventArgs e) {
      this.ValidateForm();
    }



    private void OkButt_Click(object sender, EventArgs e) {
      // The writes run off the UI thread so the dialog stays responsive; one message box is shown
      // per target handled, on the UI thread (through ui, made on it): a box of the worker would be a second UI thread.
      Control ui = new Control();
      // Reading Handle creates the control's window on the UI thread; without a handle, Invoke
      // from the worker would throw.
      _ = ui.Handle;
      Task.Run(() => {
        for (int n = 0; n < Net.Targets.Length; n++) {
          if (AppSet.ProjectFuseTargets || n == TargetN) {
            // if target is connected ...
            ReplyResult res = ReplyResult.OK;

            if (Net.Targets[n].Connected) {
              ushort sz = TS2Data[n].DataLen;
              if (this.AppSet.WorkingUseStatusPreset2) {
                // Using TargetStatusPreset2 with split frames

                // change baudrate ?
                if (this.AppSet.SerialSpeed != this.AppSet.SerialHiSpeed && this.Com.IsSerial()) {
                  // The rate is raised before any frame and restored after the last one; a failed
                  // change returns from the task, so later targets are not handled.
                  if (Net.ChangeBaudrate(Com, AppSet.SerialHiSpeed) != ReplyResult.OK) {
                    LOG.Error("PresetStatus: cannot raise baudrate");
                    ui.Invoke((MethodInvoker)(() => MessageBox.Show("Cannot raise baudrate", "Preset error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    return;
                  }
                }

                // write data buffer in artificially split frames
                ushort i = 0;
                // Example with sz = 100 and WorkingStatusDataNByte = 32: frames of 32, 32, 32 and
                // 4 bytes are sent at offsets 0, 32, 64 and 96.
                while (i < sz) {
                  ushort nw = (ushort)(sz - i);
                  if (nw > AppSet.WorkingStatusDataNByte) {
                    nw = (byte)AppSet.WorkingStatusDataNByte;
                  }
                  res = Net.Targets[n].TargetStatusPreset2(Com, (byte)nw, this.DataFormat, this.TS2Data[n].Data, i);
                  // fail to preset a part, abort here
                  if (res != ReplyResult.OK) break;
                  i += nw;
                }

                // change baudrate ?
                if (this.AppSet.SerialSpeed != this.AppSet.SerialHiSpeed && this.Com.IsSerial()) {
                  if (Net.ChangeBaudrate(Com, this.AppSet.SerialSpeed) != ReplyResult.OK) {
                    LOG.Error("PresetStatus: cannot lower baudrate");
                    ui.Invoke((MethodInvoker)(() => MessageBox.Show("Cannot lower baudrate", "Preset error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    return;
                  }
                }

              } else {
                // Using TargetStatusPreset
                if (sz > 255) {
                  LOG.Error("StatusPreset: Unsupported length > 255, check configuration");
                  ui.Invoke((MethodInvoker)(() => MessageBox.Show("Cannot Preset more than 255byte, preset aborted", "Preset error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                  return;
                }
                res = Net.Targets[n].TargetStatusPreset(Com, (byte)sz, this.TS2Data[n].Data);
              }
            }

            // log result
            var s = new StringBuilder();
            // Builds a comma-separated hex dump, for example bytes 0x01 and 0xAB give "01,AB".
            for (int i = 0; i < this.TS2Data[n].DataLen; i++) {
              s.AppendFormat("{0:X2}", this.TS2Data[n].Data[i]);
              if (i != this.TS2Data[n].DataLen - 1) { s.Append(","); }
            }

            if (res == ReplyResult.OK) {
              LOG.Info(String.Format("StatusPreset: {0} [OK]", s));
              ui.Invoke((MethodInvoker)(() => MessageBox.Show("Data written successfully", "Preset done", MessageBoxButtons.OK, MessageBoxIcon.Information)));
            } else {
              LOG.Error(String.Format("StatusPreset: {0} [ERR={1}]", s, res));
              ui.Invoke((MethodInvoker)(() => MessageBox.Show(String.Format("Preset error (res={0}", res), "Preset error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
            }
          }
        }
      });
    }



    // Forms
    private void ValidateForm() {
      bool enable = true;

      // The row counter runs on across targets, so when targets are fused, the first visible field
      // of target 1 sits after all of target 0's rows.
      int row = 0;
      try {
        TargetStatus2Data ts2dat;
        if (this.TargetN >= 0) {
          ts2dat = this.Net.Targets[this.TargetN].StatusData;
        } else {
          ts2dat = this.Net.Targets[0].StatusData;
        }


        // read the grid (only visible parameters) and overwrite the status data
        for (int tn = 0; tn < this.Net.Targets.Length; tn++) {

          if (this.AppSet.ProjectFuseTargets || tn == this.TargetN) {
            // Make a copy of status in case of error during overwriting
            byte[] rd = new byte[this.TS2Data[tn].Data.Length];
            Array.Copy(this.TS2Data[tn].Data, rd, rd.Length);

            uint bit_pos = 0;
            for (int n = 0; n < this.DataDesc[tn].Count; n++) {
              BufferDataFormat fmt = this.DataDesc[tn][n];
              // Visibility here uses each clone's own user level, as the constructor does.
              if (!(fmt.IsVoid()) && this.TS2Data[tn].UserLevel >= fmt.DisplayUL) {
                // Grid rows were added in this same loop order, so row n matches the nth visible
                // field.
                String txt = (String)this.StatusDataGrid.Rows[row].Cells[1].Value;
                fmt.ParseToArray(txt, rd, bit_pos, fmt.IsBigEndian);
                row++;
              }
              bit_pos += fmt.BitSize();
            }
            // rd replaces the buffer only after every field of this target parsed; targets handled
            // earlier keep their updated buffers even if a later one fails.
            this.TS2Data[tn].Data = rd;

          }

        }
      } catch (Exception e) {
        // row has not been advanced when the parse throws, so it still points at the failing cell.
        BufferDataFormat fmt = (BufferDataFormat)this.StatusDataGrid.Rows[row].Tag;
        LOG.Error(String.Format("StatusPreset: '{0}':{1}, {2}", fmt.Name, fmt.Format, e.Message));
        enable = false;
      }

      // PRESET stays disabled until every visible cell parses.
      this.OkButt.Enabled = enable;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The grid spans both columns of the top row and the buttons share the bottom row; OK and
    /// Cancel carry dialog results, so either one closes a modal dialog while the write task keeps
    /// running.
    /// </summary>
    private void InitializeComponent() {
      DataGridViewCellStyle fieldStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle valueStyle = new DataGridViewCellStyle();
      this.tableLayoutPanel1 = new TableLayoutPanel();
      this.StatusDataGrid = new DataGridView();
      this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
      this.OkButt = new Button();
      this.CancelButt = new Button();
      this.tableLayoutPanel1.SuspendLayout();
      ((ISupportInitialize)(this.StatusDataGrid)).BeginInit();
      this.SuspendLayout();

      // tableLayoutPanel1
      this.tableLayoutPanel1.ColumnCount = 2;
      this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
      this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
      this.tableLayoutPanel1.Controls.Add(this.StatusDataGrid, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.OkButt, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.CancelButt, 1, 1);
      this.tableLayoutPanel1.Dock = DockStyle.Fill;
      this.tableLayoutPanel1.Location = new Point(0, 0);
      this.tableLayoutPanel1.Margin = new Padding(4);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 2;
      this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
      this.tableLayoutPanel1.Size = new Size(379, 321);
      this.tableLayoutPanel1.TabIndex = 0;

      // StatusDataGrid
      this.StatusDataGrid.AllowUserToAddRows = false;
      this.StatusDataGrid.AllowUserToDeleteRows = false;
      this.StatusDataGrid.AllowUserToResizeColumns = false;
      this.StatusDataGrid.AllowUserToResizeRows = false;
      this.StatusDataGrid.BackgroundColor = SystemColors.Window;
      this.StatusDataGrid.BorderStyle = BorderStyle.Fixed3D;
      this.StatusDataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.StatusDataGrid.Columns.AddRange(new DataGridViewColumn[] {
        this.dataGridViewTextBoxColumn1,
        this.dataGridViewTextBoxColumn2});
      this.tableLayoutPanel1.SetColumnSpan(this.StatusDataGrid, 2);
      this.StatusDataGrid.Dock = DockStyle.Fill;
      this.StatusDataGrid.EditMode = DataGridViewEditMode.EditOnEnter;
      this.StatusDataGrid.GridColor = SystemColors.Control;
      this.StatusDataGrid.Location = new Point(4, 4);
      this.StatusDataGrid.Margin = new Padding(4);
      this.StatusDataGrid.MultiSelect = false;
      this.StatusDataGrid.Name = "StatusDataGrid";
      this.StatusDataGrid.RowHeadersVisible = false;
      this.StatusDataGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
      this.StatusDataGrid.ShowCellErrors = false;
      this.StatusDataGrid.ShowCellToolTips = false;
      this.StatusDataGrid.ShowEditingIcon = false;
      this.StatusDataGrid.ShowRowErrors = false;
      this.StatusDataGrid.Size = new Size(371, 259);
      this.StatusDataGrid.TabIndex = 3;

      // dataGridViewTextBoxColumn1
      this.dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
      fieldStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
      this.dataGridViewTextBoxColumn1.DefaultCellStyle = fieldStyle;
      this.dataGridViewTextBoxColumn1.HeaderText = "Field";
      this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
      this.dataGridViewTextBoxColumn1.ReadOnly = true;
      this.dataGridViewTextBoxColumn1.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.dataGridViewTextBoxColumn1.Width = 35;

      // dataGridViewTextBoxColumn2
      this.dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      valueStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
      this.dataGridViewTextBoxColumn2.DefaultCellStyle = valueStyle;
      this.dataGridViewTextBoxColumn2.HeaderText = "Value";
      this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
      this.dataGridViewTextBoxColumn2.SortMode = DataGridViewColumnSortMode.NotSortable;

      // OkButt
      this.OkButt.Anchor = AnchorStyles.Left;
      this.OkButt.AutoSize = true;
      this.OkButt.DialogResult = DialogResult.OK;
      this.OkButt.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.OkButt.Location = new Point(8, 275);
      this.OkButt.Margin = new Padding(8);
      this.OkButt.Name = "OkButt";
      this.OkButt.Padding = new Padding(4);
      this.OkButt.Size = new Size(100, 38);
      this.OkButt.TabIndex = 4;
      this.OkButt.Text = "PRESET";
      this.OkButt.UseVisualStyleBackColor = true;
      this.OkButt.Click += new EventHandler(this.OkButt_Click);

      // CancelButt
      this.CancelButt.Anchor = AnchorStyles.Right;
      this.CancelButt.AutoSize = true;
      this.CancelButt.DialogResult = DialogResult.Cancel;
      this.CancelButt.Location = new Point(271, 278);
      this.CancelButt.Margin = new Padding(8);
      this.CancelButt.Name = "CancelButt";
      this.CancelButt.Padding = new Padding(4);
      this.CancelButt.Size = new Size(100, 31);
      this.CancelButt.TabIndex = 5;
      this.CancelButt.Text = "Cancel";
      this.CancelButt.UseVisualStyleBackColor = true;

      // StatusPresetForm
      this.AcceptButton = this.OkButt;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.CancelButt;
      this.ClientSize = new Size(379, 321);
      this.Controls.Add(this.tableLayoutPanel1);
      this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
      this.Margin = new Padding(4);
      this.MinimumSize = new Size(260, 233);
      this.Name = "StatusPresetForm";
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      ((ISupportInitialize)(this.StatusDataGrid)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
