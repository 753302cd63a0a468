/*
 * Shows the fieldbus protocols offered by HilEngine.GetUpdateChoices for the given settings, state
 * and stack-change flag, one grid row per entry, each row keeping its HilFieldbusInfo in Tag. The
 * status label describes the installed protocol and, when stack changes are not allowed, why the
 * list looks the way it does. OK is enabled only while a row carrying a HilFieldbusInfo is
 * selected, and GetSelectedFbsInfo returns that entry.
 */
using System;
using System.Drawing;
using Norlania.Com;
using static Norlania.Com.HilPackets;
using System.Windows.Forms;

namespace HilViewer {
  public partial class FbsChooser : Form {
    private HilEngine.HilState State;
    HilEngine.HilUpdateChoices Choices;

    public FbsChooser(AppSettings set, HilEngine.HilState st, bool allow_stack_change) {
      InitializeComponent();
      State = st;
      Choices = HilEngine.GetUpdateChoices(set, st, allow_stack_change);
      // Set before FillList, because rows added afterwards take their height from the row
      // template.
      FbsGrid.RowTemplate.MinimumHeight = 80;
      this.FillList();
      this.FillStatus();
    }

    /** Fills the fieldbus list */
    private void FillList() {
      // Clearing first keeps a repeated call from duplicating rows.
      FbsGrid.Rows.Clear();
      foreach (var ent in Choices.Entries) {
        int row = this.FbsGrid.Rows.Add(new object[] {
          FbsChooser.GetTypeImage(ent.Type),
          FbsChooser.GetTypeName(ent.Type) + " - v" + ent.Version.ToString(),
        });
        // GetSelectedFbsInfo reads this Tag back, so only rows built from Entries can enable OK.
        FbsGrid.Rows[row].Tag = ent;
      }

      // The informational row appears only when there are no entries, the install is up to date
      // and the current type is known. It has no Tag, so selecting it still leaves OK disabled.
      if (FbsGrid.Rows.Count == 0 && Choices.UpToDate && Choices.CurrentType.HasValue) {
        HilFieldbusType tt = Choices.CurrentType.Value;
        string ver = (State != null && State.FwInfo != null)
          ? string.Format(" - v{0}", State.FwInfo.Ver) : "";
        int row = this.FbsGrid.Rows.Add(new object[] {
          FbsChooser.GetTypeImage(tt),
          FbsChooser.GetTypeName(tt) + ver + "\r\nUP-TO-DATE",
        });
        // prevent a highlight - we are not selectable
        var rstyle = FbsGrid.Rows[row].DefaultCellStyle;
        rstyle.WrapMode = DataGridViewTriState.True;
        // Selection colours match the normal colours, so the informational row shows no highlight
        // when selected.
        rstyle.SelectionBackColor = FbsGrid.DefaultCellStyle.BackColor;
        rstyle.SelectionForeColor = FbsGrid.DefaultCellStyle.ForeColor;
      }
      // Uses whatever selection the grid holds after filling, rather than waiting for a
      // SelectionChanged event.
      this.OkButt.Enabled = this.GetSelectedFbsInfo() != null;
    }

    /** Sets the status label */
    void FillStatus() {
      FwInfo info = State != null ? State.FwInfo : null;
      string msg = info != null
        ? string.Format("Current protocol:\r\n{0} - v{1}", info.Name, info.Ver)
        : "No protocol installed";
      // Status hints are added only when stack changes are not allowed.
      if (!Choices.StackChangeAllowed) {
        if (Choices.UpToDate) {
          msg += "\r\nThe installed protocol is UP-TO-DATE: no update available.";
        } else if (Choices.Entries.Count > 0) {
          msg += "\r\n" + OfferHint();
        } else {
          msg += "\r\nA higher user level is required to load a protocol.";
        }
      }
      this.StatusLabel.Text = msg;
    }

    /** Explains what the displayed entries mean (non-empty Entries) */
    private string OfferHint() {
      Version v = Choices.InstalledVersion;
      // Example: with installed 2.0 and entries 2.1 and 1.9, both flags are set and the mixed
      // message is returned. Entries equal to 2.0 set neither flag, so a list of only 2.0 entries
      // also ends on the last message.
      if (v == null) return "The assigned protocol can be programmed.";
      bool upg = false; bool dwg = false;
      foreach (var ent in Choices.Entries) {
        if (ent.Version > v) upg = true;
        else if (ent.Version < v) dwg = true;
      }
      if (upg && !dwg) return "An updated protocol is available.";
      if (dwg && !upg) return "An older compatible version is available.";
      return "Different versions of the installed protocol are available.";
    }

    /** Returns an icon for the fieldbus type */
    private static Bitmap GetTypeImage(HilFieldbusType t) {
      switch (t) {
        case HilFieldbusType.Ethercat: return Norlania.Properties.Resources.fbs_ethercat;
        case HilFieldbusType.EthernetIp: return Norlania.Properties.Resources.fbs_ethernet_ip;
        case HilFieldbusType.Powerlink: return Norlania.Properties.Resources.fbs_powerlink;
        case HilFieldbusType.Profibus: return Norlania.Properties.Resources.fbs_profibus;
        case HilFieldbusType.Profinet: return Norlania.Properties.Resources.fbs_profinet;
        // Any type outside these five throws, so FillList fails for it. GetTypeName follows the
        // same rule.
        default: throw new Exception("unknown bus");
      }
    }

    /** The fieldbus type's name */
    private static string GetTypeName(HilFieldbusType t) {
      switch (t) {
        case HilFieldbusType.Ethercat: return "EtherCAT";
        case HilFieldbusType.EthernetIp: return "Ethernet/IP";
        case HilFieldbusType.Powerlink: return "Powerlink";
        case HilFieldbusType.Profibus: return "Profibus";
        case HilFieldbusType.Profinet: return "Profinet";
        default: throw new Exception("unknown bus");
      }
    }

    /** Returns the HilFieldbusInfo structure associated with the selected row */
    public HilFieldbusInfo GetSelectedFbsInfo() {
      var sel = FbsGrid.SelectedRows;
      if (sel == null || sel.Count == 0) return null;
      // A row without a HilFieldbusInfo Tag, such as the up-to-date row, gives null.
      return sel[0].Tag as HilFieldbusInfo;
    }

    private void FbsGrid_SelectionChanged(object sender, EventArgs e) {
      OkButt.Enabled = GetSelectedFbsInfo() != null;
    }

    private void FbsGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
      // The double-clicked row is selected first, so the dialog closes with OK only for a row
      // carrying an entry.
      this.FbsGrid.Rows[e.RowIndex].Selected = true;
      var info = this.GetSelectedFbsInfo();
      if (info == null) return; // can't press OK
      DialogResult = DialogResult.OK;
      Close();
    }
  }
}
