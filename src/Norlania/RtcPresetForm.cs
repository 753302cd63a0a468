namespace Norlania {
  using Com;
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Sets the real time clock of one target, or of every target when targets are fused, to a date and
  /// time picked by the user (the PC time to start with), in the RTC format of the settings.
  /// </summary>
  public class RtcPresetForm : Form {
    private AppSettings AppSet;
    private Target.Network Net;
    private int TargetN;
    private ComV3 Com;

    private DateTimePicker TimePicker;
    private Button OkButt;
    private Button CancelButt;

    public RtcPresetForm(AppSettings set, Target.Network net, int target_n, ComV3 com) {
      this.AppSet = set;
      this.Net = net;
      // A negative target index falls back to the first target.
      this.TargetN = target_n >= 0 ? target_n : 0;
      this.Com = com;

      this.Text = "Set RTC ...";
      this.Icon = ControlUtils.GuiIcon();
      this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
      this.ClientSize = new Size(260, 80);
      this.TimePicker = new DateTimePicker();
      this.TimePicker.Format = DateTimePickerFormat.Custom;
      this.TimePicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
      this.TimePicker.Value = DateTime.Now;
      this.TimePicker.SetBounds(8, 8, 244, 24);
      this.OkButt = new Button();
      this.OkButt.Text = "SET";
      this.OkButt.SetBounds(8, 44, 100, 28);
      this.OkButt.Click += new EventHandler(this.OkButt_Click);
      this.CancelButt = new Button();
      this.CancelButt.Text = "Cancel";
      this.CancelButt.DialogResult = DialogResult.Cancel;
      this.CancelButt.SetBounds(152, 44, 100, 28);
      this.Controls.AddRange(new Control[] { this.TimePicker, this.OkButt, this.CancelButt });
      this.AcceptButton = this.OkButt;
      this.CancelButton = this.CancelButt;
    }

    private void OkButt_Click(object sender, EventArgs e) {
      ReplyResult res = Preset(AppSet, Net, TargetN, Com, this.TimePicker.Value);
      if (res == ReplyResult.OK) {
        MessageBox.Show("RTC set", "Preset done", MessageBoxButtons.OK, MessageBoxIcon.Information);
        this.DialogResult = DialogResult.OK;
      } else {
        MessageBox.Show(String.Format("Preset error (res={0})", res), "Preset error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Writes the time to target target_n, or to every connected target when targets are fused;
    /// the first error stops.
    /// </summary>
    public static ReplyResult Preset(AppSettings set, Target.Network net, int target_n, ComV3 com, DateTime time) {
      StatusDataFormat fmt = TargetStatus2Data.RtcFmtToStatusDataFmt(set.WorkingRtcFormat);
      byte[] data = RtcData(set.WorkingRtcFormat, time);
      for (int n = 0; n < net.Targets.Length; n++) {
        if ((set.ProjectFuseTargets || n == target_n) && net.Targets[n].Connected) {
          ReplyResult res = net.Targets[n].TargetStatusPreset2(com, (byte)data.Length, fmt, data, 0);
          if (res != ReplyResult.OK) {
            LOG.Error(String.Format("{0} - RTC preset {1} [ERR={2}]", net.Targets[n].Name, time, res));
            return res;
          }
          LOG.Info(String.Format("{0} - RTC preset {1} [OK]", net.Targets[n].Name, time));
        }
      }
      return ReplyResult.OK;
    }

    /// <summary>
    /// The 16 bytes of a time in an RTC format: Ns_32bit is the T64 count (ns since 2000 UTC) in
    /// little-endian order, as the status screen reads it; the others are TB128 and TD128.
    /// </summary>
    private static byte[] RtcData(StatusDataRtcFormat fmt, DateTime time) {
      switch (fmt) {
        case StatusDataRtcFormat.Bin_16byte: return StrUtils.DateTime_TB128(time);
        case StatusDataRtcFormat.Bcd_16byte: return StrUtils.DateTime_TD128(time);
        default:
          byte[] data = new byte[16];
          Binutils.SetU64(data, 0, StrUtils.DateTime_T64(time.ToUniversalTime()), false);
          return data;
      }
    }
  }
}
