/*
 * Shows one list of fixed-size binary records read from a target device, decodes each record
 * through a ListDescription, and offers erase, export and reload of the raw data. A timer tick
 * calls UpdateViewer under the communication lock, with a fallback that passes a null channel.
 * UpdateViewer calls HandleListRefresh, which asks the target for the record count, fills
 * ListRawData through DownloadData and redraws through RefreshGui. RefreshGui tags each grid row
 * with a ListEntry that RecordView_SelectionChanged decodes into the detail panes. The save and
 * load paths read and replace the same ListRawData, and a set of flags coordinates the timer with
 * erase requests and with Application.DoEvents re-entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Collections.Generic;
using System.IO;
using System.Globalization;

using System.Xml;
using Norlania.Com;
using Target;

partial class ListViewer2 : Viewer2
{
  /// <summary>
  /// Record count at the last successful refresh. Because -1 never equals a ushort count, resetting
  /// it to -1 makes the next refresh redraw even if the count is unchanged.
  /// </summary>
  int LastPolledNRecords = -1;

  public int TargetN;
  public byte ListN;
  /// <summary>
  /// Indexed by [target, language]; the constructor passes the slice for this target and language
  /// to ListDescription.
  /// </summary>
  ParamDescList[,] ParamDescList;
  /// <summary>
  /// Stays null when no description file is configured for the language. The grid then gets no
  /// columns, and RefreshGui stops after clearing the views.
  /// </summary>
  ListDescription Desc;

  Timer UpdateTimer = new Timer(); // polls the list while the screen is shown
  /// <summary>
  /// Guards UpdateViewer against re-entry. DownloadData and HandleEraseRequest call
  /// Application.DoEvents, which can dispatch another timer tick while one is still running.
  /// </summary>
  bool UpdateInProgress;
  /// <summary>
  /// Set by VisibilityChanged and checked after each record in DownloadData, so leaving the screen
  /// stops a download between records.
  /// </summary>
  bool AbortUpdate;
  /// <summary>
  /// Once set, every UpdateViewer call only shows the error and clears the views. Only ComChanged
  /// resets it.
  /// </summary>
  bool DownloadError;
  /// <summary>
  /// Set by the Erase button; the erase itself runs inside the next UpdateViewer, after the
  /// refresh, on the same communication channel.
  /// </summary>
  bool ClearRequest;
  bool MostRecentFirst;
  /// <summary>
  /// True until a refresh with change tracking completes. It makes the first poll download even
  /// when the target reports no update.
  /// </summary>
  bool FirstUpdate;
  int Language;

  /// <summary>
  /// One byte array per record, kept in the order read from the target (index 0 = record 0). The
  /// display, all three exports and the file loader share this list.
  /// </summary>
  List<byte[]> ListRawData = new List<byte[]>();
  /// <summary>
  /// Time when the last download completed, or the Date attribute of a loaded file. Exports and the
  /// info label show it.
  /// </summary>
  DateTime ListRawData_TimeStamp;
  bool ListRawData_Valid;
  
  public ListViewer2(Norlania.MainForm2 root, int target_n, byte list_n) : base(root)
  {
    this.Font = System.Drawing.SystemFonts.MessageBoxFont;
    InitializeComponent();
    TargetN = target_n;
    // The target user level is read once here, so erase visibility does not follow later
    // user-level changes.
    ParamDescList[,] param_desc = Root.ParManager.Desc;
    int lang = Root.Language;
    byte ul = Net.Targets[target_n].StatusData.UserLevel;
    ListN = list_n;
    ParamDescList = param_desc;
    ListInfoLabel.Text = "";
    Language = lang;

    Desc = null;

    /// <summary>
    /// Check parameters
    /// </summary>
    if (list_n >= AppSet.Targets[target_n].ListSettings.Length)
    {
      // ListSettings is indexed by list_n, so an out-of-range list number is rejected before any
      // settings lookup.
      throw new Exception("ListViewer: Wrong ListSettings.Length");
    }

    ListTitleLabel.Text = AppSet.Targets[target_n].ListSettings[list_n].Title;
    // The description file and its encryption flag are chosen per language. An empty name leaves
    // Desc null.
    string desc_file = AppSet.Targets[target_n].ListSettings[ListN].EntryDescFile[Language];
    bool desc_file_crypted = AppSet.Targets[target_n].ListSettings[ListN].EntryFileCrypted[Language];
    if (!String.IsNullOrEmpty(desc_file))
    {
      desc_file = Path.Combine(AppSet.StartPath, desc_file);
      if (!File.Exists(desc_file))
      {
        MessageBox.Show(String.Format("Unable to find list description file '{0}'\r\nPlease check installation package",
                                      desc_file),
                        "Startup error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
        // On a missing or unreadable file the constructor returns early, so the columns, sort
        // combo, erase button and timer set up below are skipped.
        Application.Exit();
        return;
      }
      try
      {
        Desc = new ListDescription(desc_file, param_desc[target_n, Language], desc_file_crypted);
      }
      catch (Exception e)
      {
        string emsg = String.Format("Unable to open list description file '{0}'\r\n\r\n{1}\r\n\r\nPlease check installation package",
                                    desc_file, e.Message);
        LOG.Error(emsg);
        MessageBox.Show(emsg, "Startup error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        Application.Exit();
        return;
      }
    }

    this.Dock = DockStyle.Fill;

    RecordView.MultiSelect = false;
    RecordView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

    FieldsView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

    if (Desc != null)
    {
      // Each entry in ListInfos becomes one grid column with the same name. The first column is
      // centered, and the last one fills the leftover width while the others fit their content.
      for (int list_i = 0; list_i < Desc.ListInfos.Count; list_i++)
      {
        string list_info = Desc.ListInfos[list_i];
        DataGridViewColumn column = new DataGridViewTextBoxColumn();
        column.Name = list_info;
        column.HeaderText = list_info;
        column.MinimumWidth = 10;
        if (list_i == Desc.ListInfos.Count - 1)
          column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        else
          column.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        if (list_i == 0)
          column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        // Programmatic sort mode keeps header clicks from reordering rows. Order comes only from
        // MostRecentFirst in RefreshGui.
        column.SortMode = DataGridViewColumnSortMode.Programmatic;
        RecordView.Columns.Add(column);
      }
    }

    // Setting the index raises SelectedIndexChanged, which already sets MostRecentFirst and calls
    // RefreshGui on the still empty list.
    SortModeCombo.SelectedIndex = 0;
    MostRecentFirst = true;

    Graphics g = ViewerToolBar.CreateGraphics();
    Font font = SortModeCombo.Font;
    int combo_width = SortModeCombo.Width;
    // Widens the combo to fit its longest item plus a scrollbar width. For example, a 150-pixel
    // item with a 17-pixel scrollbar gives 167 when the combo is narrower.
    for (int i = 0; i < SortModeCombo.Items.Count; i++)
    {
      int item_w = (int)g.MeasureString((string)SortModeCombo.Items[i], font).Width
                   + SystemInformation.VerticalScrollBarWidth;
      if (combo_width < item_w)
        combo_width = item_w;
    }
    SortModeCombo.Width = combo_width;

    FirstUpdate = true;
    LastPolledNRecords = -1;

    // The Erase button and its separator are shown only when the user level is at least the list's
    // EraseMinUL.
    bool ListEraseUlOk = ul >= AppSet.Targets[target_n].ListSettings[list_n].EraseMinUL;
    ClearButton.Visible = ListEraseUlOk;
    EraseStripSep.Visible = ListEraseUlOk;

    // The timer is only configured here. VisibilityChanged enables it, so polling runs only while
    // the screen is visible.
    UpdateTimer.Interval = AppSet.WorkingStatusPollTime;
    UpdateTimer.Tick += (o, e) => Com3Obj.ExecLockedEx<bool>(com => { UpdateViewer(com); return true; },
                                                           () => { UpdateViewer(null); return true; });
  }

  /// <summary>
  /// Called when the connection state changes. It clears every flag so a stale error, erase request
  /// or busy state does not carry over.
  /// </summary>
  public override void ComChanged(bool connected)
  {
    UpdateInProgress = false;
    AbortUpdate = false;
    DownloadError = false;

    // With change tracking on and the target connected, the shown records are kept. Otherwise the
    // views are cleared and the next poll redraws as if it were the first.
    if (Net.Targets[TargetN].Connected == false || AppSet.WorkingUseListChange == false)
    {
      LastPolledNRecords = -1;
      FirstUpdate = true;
      RecordView.Rows.Clear();
      FieldsView.Rows.Clear();
      RecordDesc.Clear();
    }

    ClearRequest = false;

    // Loading from file is offered only while disconnected, because a connected target would
    // overwrite the data on the next poll.
    LoadButton.Visible = Net.Targets[TargetN].Connected ? false : true;
  }

  /// <summary>
  /// Entry point for each timer tick. mcom may be null when the lock fallback runs, and it is
  /// passed unchanged to the target commands.
  /// </summary>
  public void UpdateViewer(Norlania.Com.ComV3 mcom)
  {
    if (DownloadError)
    {
      ListInfoLabel.Text = "Can't download records";
      ListInfoLabel.ForeColor = Color.Red;
      RecordView.Rows.Clear();
      FieldsView.Rows.Clear();
      RecordDesc.Clear();
      return;
    }

    if (UpdateInProgress)
      return;

    UpdateInProgress = true;
    AbortUpdate = false;

    // The refresh runs before a pending erase, and UpdateInProgress stays true across both. A tick
    // dispatched by DoEvents inside either call therefore returns at once.
    HandleListRefresh(mcom);

    if (ClearRequest)
    {
      ClearRequest = false;
      HandleEraseRequest(mcom);
    }

    UpdateInProgress = false;
  }

  public override void VisibilityChanged(bool visible)
  {
    UpdateTimer.Enabled = visible;
    /// <summary>
    /// A download still running when the screen is left is aborted
    /// </summary>
    if (!visible && UpdateInProgress)
      AbortUpdate = true;
  }

  public override ToolStrip ViewerToolBar { get { return ViewerTS; } }

  /// <summary>
  /// Decides whether the list must be read again. With change tracking, the target's update status
  /// is checked first. The record count is then queried, or taken from ListRawData when offline.
  /// </summary>
  private void HandleListRefresh(Norlania.Com.ComV3 mcom)
  {
    Norlania.Com.ReplyResult result = Norlania.Com.ReplyResult.OK;

    bool is16 = AppSet.Targets[TargetN].ListSettings[ListN].Is16bit;

    if (AppSet.WorkingUseListChange)
    {
      // query target to check if list has been updated
      ushort list_update_status = 0;
      if (Net.Targets[TargetN].Connected)
      {
        result = Net.Targets[TargetN].ListCmd(mcom, ListN, Target.Target.ListCmdType.QUERY_UPDATE_STATUS, is16, out list_update_status);
        if (result != Norlania.Com.ReplyResult.OK)
        {
          DownloadError = true;
          LOG.Error(String.Format("List {0}\\{1}: unable to query update status (err={2})",
                                  Net.Targets[TargetN].Name, AppSet.Targets[TargetN].Name, result));
          return;
        }
      }
      // Offline, the status stays 0, so after the first update nothing is reloaded while change
      // tracking is on.
      if (list_update_status == 0 && FirstUpdate == false)
        return; // list not modified
    }

    // get number of records
    ushort list_nrecord = (ushort)ListRawData.Count; // just to be sure it's not set it to a random value
    if (Net.Targets[TargetN].Connected)
    {
      result = Net.Targets[TargetN].ListCmd(mcom, ListN, Target.Target.ListCmdType.QUERY_N, is16, out list_nrecord);
      if (result != Norlania.Com.ReplyResult.OK)
      {
        DownloadError = true;
        LOG.Error(String.Format("List {0}\\{1}: unable to query record number (err={2})",
                        Net.Targets[TargetN].Name, AppSet.Targets[TargetN].Name, result));
        return;
      }
    }

    /// <summary>
    /// If number of recors is different from previous pool
    /// </summary>
    if (list_nrecord != LastPolledNRecords || AppSet.WorkingUseListChange)
    {
      ListInfoLabel.Text = "Please wait, download in progress";
      if (DownloadData(mcom, list_nrecord, is16))
      {
        RefreshGui();
        LastPolledNRecords = list_nrecord;
        // The update status is cleared only after a successful download and redraw, so a failed
        // download leaves the target flagged for the next poll.
        if (AppSet.WorkingUseListChange)
        {
          // clear list update count for future queries
          ushort clear_update_value = 0;
          if (Net.Targets[TargetN].Connected)
          {
            result = Net.Targets[TargetN].ListCmd(mcom, ListN, Target.Target.ListCmdType.CLEAR_UPDATE_STATUS, is16, out clear_update_value);
            if (result != Norlania.Com.ReplyResult.OK)
            {
              DownloadError = true;
              LOG.Error(String.Format("List {0}\\{1}: unable to clear update flag (err={2})",
                              Net.Targets[TargetN].Name, AppSet.Targets[TargetN].Name, result));
              return;
            }
            else
            {
              LOG.Info(String.Format("List {0}\\{1} update completed",
                        Net.Targets[TargetN].Name, AppSet.Targets[TargetN].Name));

              FirstUpdate = false;
              return;
            }
          }
          else
          {
            LOG.Info(String.Format("List {0}\\{1} update completed",
                      Net.Targets[TargetN].Name, AppSet.Targets[TargetN].Name));

            FirstUpdate = false;
            return;
          }
        }
      }
      else if (!AbortUpdate)
      {
        DownloadError = true;
      }
    }
  }

  /// <summary>
  /// Reads nrecord records of RecordSize bytes into ListRawData one by one. It returns false on the
  /// first failed read or on an abort, leaving the records read so far in the list.
  /// </summary>
  private bool DownloadData(Norlania.Com.ComV3 mcom, ushort nrecord, bool list_is_16bit)
  {
    // Offline, the existing ListRawData (downloaded earlier or loaded from file) is kept and
    // reported as a success.
    if (Net.Targets[TargetN].Connected == false) // offline
      return true;                  // just return OK without download data

    ListRawData.Clear();

    System.DateTime ListRawData_TimeStamp_RefreshGui = DateTime.Now;

    // downlad records
    ListSettings list_settings = AppSet.Targets[TargetN].ListSettings[ListN];
    for (ushort record_n = 0; record_n < nrecord; record_n++)
    {
      Norlania.Com.ReplyResult result;

      byte[] raw_data = new byte[list_settings.RecordSize];

      result = Net.Targets[TargetN].ListReadData(mcom, ListN, record_n, list_settings.RecordSize, raw_data, list_is_16bit);
      if (result != Norlania.Com.ReplyResult.OK)
      {
        LOG.Error(String.Format("List {0}\\{1}: unable to download record {2} (err={3})",
                                Net.Targets[TargetN].Name, list_settings.Name, record_n, result));
        return false;
      }
      LOG.Info(String.Format("List {0}\\{1}: downloaded {2}/{3} records",
                             Net.Targets[TargetN].Name, list_settings.Name, record_n + 1, nrecord));
      ListRawData.Add(raw_data);

      DateTime ListRawData_TimeStamp_LocalNow = DateTime.Now;
      // DoEvents runs at most every 250 ms. This keeps the screen responsive during long downloads
      // and lets VisibilityChanged set AbortUpdate between records.
      if ((ListRawData_TimeStamp_LocalNow - ListRawData_TimeStamp_RefreshGui).TotalMilliseconds >= 250)
      {
        Application.DoEvents();
        ListRawData_TimeStamp_RefreshGui = ListRawData_TimeStamp_LocalNow;
      }
      if (AbortUpdate)
        return false;
    }
    // The timestamp and valid flag are set only after all records have arrived.
    ListRawData_TimeStamp = DateTime.Now;
    ListRawData_Valid = true;

    return true;
  }
  
  /// <summary>
  /// Rebuilds the info label and all grid rows from ListRawData without talking to the target, so
  /// it can be called again just to change the sort order.
  /// </summary>
  private void RefreshGui()
  {
    if (Net.Targets[TargetN].Connected == false) // offline
    {
      ListInfoLabel.ForeColor = SystemColors.GrayText;
      string down_status = "OFFLINE";
      if (ListRawData_Valid)
      {
        down_status += String.Format(" ({0} record{1})\r\nData recorded on {2}",
                        ListRawData.Count,
                        ListRawData.Count > 1 ? "s" : "", ListRawData_TimeStamp);
      }
      ListInfoLabel.Text = down_status;
    }
    else // online
    {
      ListInfoLabel.ForeColor = SystemColors.WindowText;
      ListInfoLabel.Text = String.Format("ONLINE ({0} record{1})\r\nUpdated on {2}",
                                         ListRawData.Count,
                                         ListRawData.Count > 1 ? "s" : "",
                                         ListRawData_TimeStamp);
    }

    RecordView.Rows.Clear();
    FieldsView.Rows.Clear();
    RecordDesc.Clear();

    if (Desc == null)
      return;

    object[] row_info_values = new object[Desc.ListInfos.Count];
    for (int i = 0; i < ListRawData.Count; i++)
    {
      byte[] rawdata;
      // With MostRecentFirst, records are shown in stored order. Otherwise the order is reversed:
      // for 3 records, row 0 shows ListRawData[2].
      if (MostRecentFirst)
        rawdata = ListRawData[i];
      else
        rawdata = ListRawData[ListRawData.Count - 1 - i];
      
      // KeyOffs is multiplied by 8 because ExtractValue takes a bit offset. A KeyOffs of 2 reads
      // the key starting at bit 16.
      uint key_offs = Desc.KeyOffs * 8;
      object key_value = Desc.KeyFormat.ExtractValue(rawdata, key_offs);

      ListEntry entry;
      if (Desc != null && (Desc.Entries.ContainsKey(key_value) == false)) // if record not in entry description
      {
        // A key missing from the description shows its formatted value in the first column and
        // "???" in the others. The entry gets an empty format list, so the detail pane shows a hex
        // dump.
        row_info_values[0] = Desc.KeyFormat.FormatValue(key_value);
        for (int k = 1; k < Desc.ListInfos.Count; k++)
          row_info_values[k] = "???";
        entry = new ListEntry();
        entry.Desc = "";
        entry.ShortDesc = "";
        entry.Value = key_value;
        entry.Data = rawdata;
        entry.FmtList = new List<BufferDataFormat>();
      }
      else
      {
        // CloneEntry pairs the described entry with this record's bytes. The clone becomes the row
        // Tag and is decoded again when the row is selected.
        entry = Desc.CloneEntry(key_value, rawdata);
        
        for (int j = 0; j < Desc.ListInfos.Count; j++)
        {
          string list_info = Desc.ListInfos[j];
          // The names "Desc" and "ShortDesc" take the entry's texts. Any other column name is read
          // from the record as a named field at its bit offset.
          if (list_info == "Desc")
          {
            row_info_values[j] = entry.Desc;
          }
          else if (list_info == "ShortDesc")
          {
            row_info_values[j] = entry.ShortDesc;
          }
          else
          { 
            uint list_info_offs = entry.FieldBitOffset(list_info);
            BufferDataFormat format = entry.FindFormatByName(list_info);
            object list_info_value = format.ExtractValue(rawdata, list_info_offs);
            row_info_values[j] = entry.FindFormatByName(Desc.ListInfos[j]).FormatValue(list_info_value);
          }
        }
      }
      // Rows.Add copies the values into new cells, so row_info_values can be reused for the next
      // record.
      int row_index = RecordView.Rows.Add(row_info_values);
      RecordView.Rows[row_index].Tag = entry;
    }
    if (RecordView.Rows.Count > 0)
    {
      RecordView.Rows[0].Selected = true;
      // Called directly so the detail panes are filled for the newly selected first row.
      RecordView_SelectionChanged(null, null);
    }
  }
  
  /// <summary>
  /// Fills the detail panes from the selected row's ListEntry. Described entries get one row per
  /// visible field; entries without formats get one row per raw byte.
  /// </summary>
  private void RecordView_SelectionChanged(object sender, EventArgs e)
  {
    byte ul = 0;
    // With fused targets, the user level of target 0 controls field visibility instead of this
    // screen's target.
    if (AppSet.ProjectFuseTargets)
      ul = Net.Targets[0].StatusData.UserLevel;
    else
      ul = Net.Targets[TargetN].StatusData.UserLevel;

    FieldsView.Rows.Clear();
    RecordDesc.Text = "";

    if (RecordView.SelectedRows == null || RecordView.SelectedRows.Count == 0) return;

    if (RecordView.SelectedRows[0].Tag == null) return;
    ListEntry entry = (ListEntry)RecordView.SelectedRows[0].Tag;
    
    if (entry.FmtList.Count > 0)
    {
      uint bit_offs = 0;
      string[] row = new string[2];
      for (int i = 0; i < entry.FmtList.Count; i++)
      {
        BufferDataFormat f = entry.FmtList[i];
        // Void fields and fields above the user level are hidden, but their bits are still added
        // to bit_offs below, so later fields keep their correct positions.
        if (f.IsVoid() == false && f.DisplayUL <= ul)
        {
          row[0] = f.Name;
          object v = f.ExtractValue(entry.Data, bit_offs);
          row[1] = f.FormatValue(v);
          FieldsView.Rows.Add(row);
        }
        bit_offs += f.BitSize();
        // Stops when the offset reaches the end of the data while formats remain. With 4 data
        // bytes and fields of 16, 16 and 8 bits, bit_offs is 32 after the second field, 32/8 = 4 ≥
        // 4, so the third field is skipped with a warning.
        if(bit_offs / 8 >= entry.Data.Length && i < entry.FmtList.Count - 1)
        {
          LOG.Warning(String.Format("Row {0}: premature end of data at offset {1}", i, bit_offs / 8));
          break;
        }
      }
      string list_info = "";
      if (Desc != null && Desc.ListInfos.Count > 0)
        list_info = Desc.ListInfos[0];
      // The first cell holds the formatted key or first list value. Together with the first column
      // name, it heads the description text.
      string list_num = (string)RecordView.SelectedRows[0].Cells[0].Value;
      RecordDesc.Text = String.Format("{0}{1} - {2}\r\n\r\n{3}",
                                      list_info, list_num, entry.ShortDesc , entry.Desc);
    }
    else
    {
      string[] row = new string[2];
      for (int i = 0; i < entry.Data.Length; i++)
      {
        row[0] = String.Format("Data[{0}]", i);
        row[1] = String.Format("0x{0:X2}", entry.Data[i]);
        FieldsView.Rows.Add(row);
      }
      RecordDesc.Text = "No additional info available for this record";
    }
  }
  
  private void ClearButton_Click(object sender, EventArgs e)
  {
    // Only records the request. UpdateViewer performs the erase on the next tick, inside the
    // communication lock, after the refresh.
    ClearRequest = true;
  }
  
  /// <summary>
  /// Sends FORMAT, polls the format status every 250 ms until it reads 1 or 4, then sends
  /// CLEAR_FORMAT_STATUS. Each failure logs, shows a message and returns.
  /// </summary>
  private void HandleEraseRequest(Norlania.Com.ComV3 mcom)
  {
    ListSettings list_settings = AppSet.Targets[TargetN].ListSettings[ListN];
    Target.Target target = Net.Targets[TargetN];

    if (target.Connected == false)
    {
      LOG.Error(String.Format("List {0}\\{1}: start erase OFFLINE",
                      target.Name, list_settings.Name));
      return;
    }

    if (MessageBox.Show("List will be erased\r\nAll messages will be lost",
                        "List erase", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
      return;
    
    // start list erase
    Norlania.Com.ReplyResult result;
    bool is16 = AppSet.Targets[TargetN].ListSettings[ListN].Is16bit;

    ushort format_status = 0;
    result = target.ListCmd(mcom, ListN, Target.Target.ListCmdType.FORMAT, is16, out format_status);
    if (result != Norlania.Com.ReplyResult.OK)
    {
      // ERROR_LIST_CMDERR is logged as information only, with no message box.
      if (result == Norlania.Com.ReplyResult.ERROR_LIST_CMDERR)
      {
        LOG.Info (String.Format("List {0}\\{1}: erased is not allowed", target.Name, list_settings.Name, result));
      }
      else
      {
        LOG.Error(String.Format("List {0}\\{1}: can't start erase (Err={2})", target.Name, list_settings.Name, result));

        MessageBox.Show(String.Format("Can't start list erase.\r\nErr={0}", result),
                      "Erase ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      return;
    }

    // query erase end
    int elapsed_ms = 0;
    ushort result2;
    do
    {
      /// <summary>
      /// Handle application events during polling loop
      /// otherwise other targets will hang waiting that command response is sent
      /// </summary>
      Application.DoEvents();

      // Polling stops once elapsed_ms exceeds FormatTimeoutMs. With 1000 ms, status is queried at
      // 250, 500, 750 and 1000 ms, and the timeout is reported at 1250 ms.
      System.Threading.Thread.Sleep(250);
      elapsed_ms += 250;
      if (elapsed_ms > list_settings.FormatTimeoutMs)
      {
        LOG.Error(String.Format("List {0}\\{1}: erase timeout", target.Name, list_settings.Name));
        MessageBox.Show("Can't erase list.\r\nTimeout expired",
                        "Erase ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      result = target.ListCmd(mcom, ListN, Target.Target.ListCmdType.QUERY_FORMAT_STATUS, is16, out result2);
      if (result != Norlania.Com.ReplyResult.OK) // query command not OK
      {
        LOG.Error(String.Format("List {0}\\{1}: can't poll status during erase (Err={2})", target.Name, list_settings.Name, result));
        MessageBox.Show(String.Format("Can't erase list.\r\nErr={0}", result),
                        "Erase ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
    } while (result2 != 1 &&
             result2 != 4);

    // erase completed, clear status
    result = target.ListCmd(mcom, ListN, Target.Target.ListCmdType.CLEAR_FORMAT_STATUS, is16, out result2);

    
    if (result != Norlania.Com.ReplyResult.OK)
    {
      LOG.Error(String.Format("List {0}\\{1}: can't finish erase (Err={2})", target.Name, list_settings.Name, result));
      MessageBox.Show(String.Format("Can't finish erase list.\r\nErr={0}", result),
                     "Erase ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
    else
    {
      LOG.Info(String.Format("List {0}\\{1}: erase done", target.Name, list_settings.Name));
      MessageBox.Show(String.Format("{0}\\{1} List erase done.", target.Name, list_settings.Name),
        "Erase COMPLETED", MessageBoxButtons.OK, MessageBoxIcon.Information);
      // Forces the next refresh to redraw, even if the count of the erased list happens to match
      // the last poll.
      LastPolledNRecords = -1;
    }
  }
  
  private void SortModeCombo_SelectedIndexChanged(object sender, EventArgs e)
  {
    // Index 0 ("Most recent on TOP") keeps stored order. Index 1 reverses it. The redraw uses the
    // data already downloaded.
    MostRecentFirst = SortModeCombo.SelectedIndex == 0;
    RefreshGui();  
  }

  private void SaveToFile_Click(object sender, EventArgs e)
  {
    SaveFileDialog SaveFileDlg = new SaveFileDialog();
    SaveFileDlg.Title = "Save LIST data";
    SaveFileDlg.Filter = "List data (*.bld)|*.bld" +
                         "|Comma separated values (*.csv)|*.csv" +
                         "|Text log file (*.log)|*.log";
    SaveFileDlg.InitialDirectory = System.Environment.CurrentDirectory;
    if (SaveFileDlg.ShowDialog() != DialogResult.OK) return;

    // FilterIndex is 1-based and follows the order of the Filter string: 1 is BLD, 2 is CSV and 3
    // is the text log.
    switch (SaveFileDlg.FilterIndex)
    {
      case 1:
        {
          LOG.Info(String.Format("Saving list '{0}' data to BLD file '{1}'",
                                  AppSet.Targets[TargetN].ListSettings[ListN].Name,
                                  SaveFileDlg.FileName));
          SaveDataToXml(SaveFileDlg.FileName);
        }
        break;
      case 2:
        {
          LOG.Info(String.Format("Saving list '{0}' data to CSV file '{1}'",
                                  AppSet.Targets[TargetN].ListSettings[ListN].Name,
                                  SaveFileDlg.FileName));
          SaveDataToCsv(SaveFileDlg.FileName);
        }
        break;
      case 3:
        {
          LOG.Info(String.Format("Saving list '{0}' data to TXT file '{1}'",
                                  AppSet.Targets[TargetN].ListSettings[ListN].Name,
                                  SaveFileDlg.FileName));
          SaveDataToTxt(SaveFileDlg.FileName);
        }
        break;
    }
  }

  /// <summary>
  /// Writes the raw records as XML that LoadDataFromXml reads back: ListData with release and ISO
  /// 8601 date, then Records with list name, firmware and count, and one Record per raw record.
  /// </summary>
  private void SaveDataToXml(string filename)
  {
    XmlWriterSettings xml_settings = new XmlWriterSettings();
    xml_settings.Indent = true;
    xml_settings.IndentChars = "\t";
    XmlWriter writer = XmlWriter.Create(filename, xml_settings);

    writer.WriteStartElement("ListData");
    writer.WriteAttributeString("InterfaceRelease", Application.ProductVersion);
    writer.WriteAttributeString("Date", ListRawData_TimeStamp.ToString("o"));
    writer.WriteStartElement("Records");
    writer.WriteAttributeString("ListName", AppSet.Targets[TargetN].ListSettings[ListN].Name);
    writer.WriteAttributeString("Firmware", Net.Targets[TargetN].ConfData.ToString());
    // UpdateInProgress is held true while records are written, so an UpdateViewer call in that
    // span returns without touching ListRawData.
    UpdateInProgress = true;
    writer.WriteAttributeString("Count", ListRawData.Count.ToString());
    System.Text.StringBuilder sb = new System.Text.StringBuilder();
    for (int record_i = 0; record_i < ListRawData.Count; record_i++)
    {
      sb.Length = 0;
      byte[] r = ListRawData[record_i];
      for (int offs_i = 0; offs_i < r.Length; offs_i++)
      {
        // Bytes are written as two hex digits separated by single spaces, for example {0x0A, 0xFF}
        // gives "0A FF". The loader splits on the same space.
        sb.AppendFormat("{0:X2}", r[offs_i]);
        if (offs_i < r.Length - 1)
          sb.AppendFormat(" ");
      }
      writer.WriteElementString("Record", sb.ToString());
    }
    UpdateInProgress = false;
    writer.WriteEndElement(); // !Records
    writer.WriteEndElement(); // !ListData
    writer.Close();
  }
  
  /// <summary>
  /// Writes a semicolon-separated file in UTF-16: three header lines, a blank line, a column row,
  /// then one row per record in stored order.
  /// </summary>
  private void SaveDataToCsv(string filename)
  {
    ListSettings list_settings = AppSet.Targets[TargetN].ListSettings[ListN];
    TextWriter writer = new StreamWriter(filename, false, System.Text.Encoding.Unicode);
    writer.WriteLine("{0}; {1}", AppSet.ProjectNames[Root.Language], list_settings.Title);
    writer.WriteLine("Export time; {0}", ListRawData_TimeStamp);
    writer.WriteLine("Firmware; {0}; {1}",
                     Net.Targets[TargetN].ConfData.AplRel.ToString() + "." + Net.Targets[TargetN].ConfData.AplRepo.ToString(),
                     Net.Targets[TargetN].ConfData.Apl_ID);
    writer.WriteLine();

    Dictionary<string, BufferDataFormat> fields = new Dictionary<string, BufferDataFormat>();
    List<string> columns = new List<string>();
    columns.Add("#");
    // The first pass collects the union of field names over all records, in first-seen order,
    // leaving out void fields and fields named "desc" in any case. Records with fields T,V and V,W
    // give columns #, T, V, W.
    for (int list_i = 0; list_i < ListRawData.Count; list_i++)
    {
      byte[] rawdata = ListRawData[list_i];
      // The CSV and text exports read the key at Desc.KeyOffs, as RefreshGui does.
      object key_value = Desc.KeyFormat.ExtractValue(rawdata, Desc.KeyOffs * 8);
      // Any record whose key is missing from the description stops the export with an error, after
      // the header lines have been written.
      if (Desc.Entries.ContainsKey(key_value) == false)
      {
        LOG.Error(String.Format("List: cannot save CSV, key '{0}' missing from list description", key_value));
        MessageBox.Show(String.Format("Cannot export list to CSV: list description doesn't contains key '{0}'", key_value), "CSV export error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
        writer.Close();
        return;
      }
      ListEntry entry = Desc.Entries[key_value];
      for (int field_i = 0; field_i < entry.FmtList.Count; field_i++)
      { 
        string fname = entry.FmtList[field_i].Name;
        if (fields.ContainsKey(fname) == false && fname.ToLower() != "desc")
        {
          BufferDataFormat f = entry.FmtList[field_i];
          if (f.IsVoid() == false)
          {
            columns.Add(fname);
            fields.Add(fname, entry.FmtList[field_i]);
          }
        }
      }
    }
    for (int col_i = 0; col_i < columns.Count; col_i++)
      writer.Write("{0}; ", columns[col_i]);
    writer.WriteLine();

    int record_num = 0;
    for (int list_i = 0; list_i < ListRawData.Count; list_i++)
    {
      byte[] rawdata = ListRawData[list_i];
      object key_value = Desc.KeyFormat.ExtractValue(rawdata, Desc.KeyOffs * 8);
      ListEntry entry = Desc.CloneEntry(key_value, rawdata);
      for (int col_i = 0; col_i < columns.Count; col_i++ )
      {
        string fname = columns[col_i];
        if (fname == "#")
        {
          writer.Write("{0}; ", record_num);
          continue;
        }
        // A field that this record's entry lacks is written as a bare ";", which keeps later
        // values under their columns.
        if (entry.ContainsFormatByName(fname) == false)
        {
          writer.Write(";");
          continue;
        }
        uint offs = entry.FieldBitOffset(fname);
        BufferDataFormat format = entry.FindFormatByName(fname);
        object value = format.ExtractValue(rawdata, offs);
        writer.Write("{0}; ", entry.FindFormatByName(fname).FormatValue(value));
      }
      writer.WriteLine();
      record_num++;
    }
    writer.Close();
  }

  /// <summary>
  /// Writes a readable log in stored order. Each described record gets a summary line with its list
  /// values and short description, then one indented line per field. An unknown key gets the key
  /// and a hex dump instead.
  /// </summary>
  private void SaveDataToTxt(string filename)
  {
    ListSettings list_settings = AppSet.Targets[TargetN].ListSettings[ListN];
    TextWriter writer = new StreamWriter(filename);
    writer.WriteLine("# {0} - {1}", list_settings.Name, list_settings.Title);
    writer.WriteLine("#   Download timestamp: {0}", ListRawData_TimeStamp.ToString("o"));
    writer.WriteLine("#   Firmware: {0}", Net.Targets[TargetN].ConfData.ToString());
    writer.WriteLine("#   Most recent records on the TOP");
    writer.WriteLine();
    for (int row_i = 0; row_i < ListRawData.Count; row_i++)
    {
      byte[] rawdata = ListRawData[row_i];
      object key_value = Desc.KeyFormat.ExtractValue(rawdata, Desc.KeyOffs * 8);
      if (Desc.Entries.ContainsKey(key_value) == false)
      {
        writer.Write("{0}={1}  - ", Desc.ListInfos[0], Desc.KeyFormat.FormatValue(key_value));
        for (int offs = 0; offs < rawdata.Length; offs++)
          writer.Write("{0:X2} ", rawdata[offs]);
        writer.WriteLine();
      }
      else
      {
        ListEntry entry = Desc.CloneEntry(key_value, rawdata);
        string shortdesc = null;
        for (int i = 0; i < Desc.ListInfos.Count; i++)
        {
          string list_info = Desc.ListInfos[i];
          // Here only ShortDesc is special. It is held back and appended after " - " once the
          // other list values are written.
          if (list_info == "ShortDesc")
          {
            shortdesc = entry.ShortDesc;
          }
          else
          {
            uint list_info_offs = entry.FieldBitOffset(list_info);
            BufferDataFormat format = entry.FindFormatByName(list_info);
            object list_info_value = format.ExtractValue(rawdata, list_info_offs);
            writer.Write("{0}={1} ", list_info, entry.FindFormatByName(Desc.ListInfos[i]).FormatValue(list_info_value));

          }

        }
        if (shortdesc != null)
          writer.Write(" - {0}", shortdesc);
        writer.WriteLine();
        for (int field_i = 0; field_i < entry.FmtList.Count; field_i++)
        {
          string fname = entry.FmtList[field_i].Name;
          uint fieldd_offs = entry.FieldBitOffset(fname);
          BufferDataFormat format = entry.FindFormatByName(fname);
          object value = format.ExtractValue(rawdata, fieldd_offs);
          writer.WriteLine("    {0}={1}", fname, format.FormatValue(value));
        }
        writer.WriteLine();
      }
    }
    writer.Close();
  }

  private void LoadButton_Click(object sender, EventArgs e)
  {
    OpenFileDialog OpenFileDlg = new OpenFileDialog();
    OpenFileDlg.Title = String.Format("Load LIST data", Net.Name);
    OpenFileDlg.Filter = "List data (*.bld)|*.bld" +
                         "|All files (*.*)|*.*";
    OpenFileDlg.InitialDirectory = System.Environment.CurrentDirectory;
    if (OpenFileDlg.ShowDialog() != DialogResult.OK) return;

    LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, String.Format("Loading list '{0}' data from file '{1}'",
      AppSet.Targets[TargetN].ListSettings[ListN].Name,
      OpenFileDlg.FileName));

    LoadDataFromXml(OpenFileDlg.FileName);
  }

  /// <summary>
  /// Replaces ListRawData with the records of a BLD file and flags the screen for a redraw. Parse
  /// errors and validation errors are both rethrown as XmlException with the file name.
  /// </summary>
  private void LoadDataFromXml(string file)
  {
    //
    // Open the file as XML.
    //
    System.Xml.Linq.XDocument newDoc;
    try
    {
      newDoc = System.Xml.Linq.XDocument.Load(file, System.Xml.Linq.LoadOptions.SetLineInfo);
    }
    catch (Exception ex)
    {
      throw new XmlException(String.Format("{0}: Malformed xml ({1})", file, ex.Message));
    }

    try
    {
      System.Xml.Linq.XElement listDataElement = newDoc.Root;
      if (listDataElement.Name.LocalName != "ListData")
        throw new XmlException("node is not a ListData",
                                    null,
                                    ((IXmlLineInfo)listDataElement).LineNumber,
                                    ((IXmlLineInfo)listDataElement).LinePosition);

      // A missing or unparsable Date attribute throws, and the outer catch turns that into a
      // malformed-XML error.
      DateTime timestamp = DateTime.Parse((string)listDataElement.Attribute("Date"));
      string current_listname = AppSet.Targets[TargetN].ListSettings[ListN].Name;
      LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.INFO, String.Format("List '{0}' data recorded on {1}",
        current_listname, timestamp));

      System.Xml.Linq.XElement recordsElement = listDataElement.Element("Records");
      if (recordsElement == null)
        throw new XmlException("Records element not found",
                                    null,
                                    ((IXmlLineInfo)listDataElement).LineNumber,
                                    ((IXmlLineInfo)listDataElement).LinePosition);

      string file_listname = (string)recordsElement.Attribute("ListName");
      // A file saved from another list can still be loaded after the user confirms the mismatch.
      // Answering No returns before ListRawData is changed.
      if (file_listname != current_listname)
      {
        LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING,
          String.Format("Trying to load data for list '{0}' on list '{1}'",
          file_listname, current_listname));
        if (MessageBox.Show(String.Format("Warning: list name mismatch:\r\nFile data:   \t{0}\r\nCurrent list:\t{1}",
              file_listname, current_listname),
          "List name mismatch",
          MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
          return;
        }
      }

      // UpdateInProgress is held true while ListRawData is rebuilt, so an UpdateViewer call in
      // that span returns without reading it.
      UpdateInProgress = true;
      ListRawData.Clear();
      bool valid = true;
      foreach (System.Xml.Linq.XElement node in recordsElement.Elements())
      {
        // Each child element's text is split on single spaces, and each token is parsed as a hex
        // byte, so "0A FF" gives a 2-byte record. The Count attribute is not used.
        string[] hex_data = node.Value.Split(' ');
        byte[] record = new byte[hex_data.Length];
        for (int i = 0; i < hex_data.Length; i++)
        {
          if (byte.TryParse(hex_data[i], NumberStyles.HexNumber, null, out record[i]) == false)
            valid = false;
        }
        if (valid)
          ListRawData.Add(record);
      }
      
      ListRawData_TimeStamp = timestamp;
      ListRawData_Valid = true;

      // No redraw happens here. The next poll sees LastPolledNRecords at -1, takes the offline
      // path and draws the loaded records.
      FirstUpdate = true;
      LastPolledNRecords = -1; // and a file with as many records as the screen shows is drawn too
      UpdateInProgress = false;
    }
    catch (Exception ex)
    {
      throw new XmlException(String.Format("{0}: Malformed xml ({1})", file, ex.Message));
    }
  }
}
