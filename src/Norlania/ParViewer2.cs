/*
 * A WinForms view that shows one device parameter, described by a ParamDesc, and lets the user
 * edit it. SetParam lays out the controls for the descriptor's kind: value and range labels, a row
 * of LEDs for bitfields, or a plot with a point table for curves. While the viewer is visible, a
 * timer calls UpdateParamValueAndGui. When the target is connected, that method reads the
 * parameter's words into the shared cache Root.ParManager.Datas, then checks their Valid flags and
 * draws only from that cache. ParamModify checks the access level and shows an input dialog for
 * the kind. It turns the answer into raw words, writes them one by one, updates the cache and can
 * refresh and upload the target's ParInfo record. CurrentParamDesc, the placeholder strings, the
 * static FormatSb and the curve read counter are state shared by these steps, and SetParam has to
 * run before the other steps have anything to show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using Norlania.Com;


namespace Norlania 
{
    //--------------------------------------------------------------------------------
    //
    public class ParViewer2: Viewer2 
    {
    //--------------------------------------------------------------------------------
    //  Ctor, init
    //
    public ParViewer2(MainForm2 root):
        base(root)
        {
        // The font is set before InitializeComponent, so child controls that have no font of their
        // own in the designer take this font as their ambient font.
        this.Font = SystemFonts.MessageBoxFont;
        this.InitializeComponent();
        this.Dock = DockStyle.Fill;

        int num_targets = Net.Targets.Length;

        // The Compare toolbar button is visible only when the parameter compare setting is on. Its
        // click handler passes the request on to the parameter list viewer.
        CompareButton.Visible = AppSet.WorkingEnParCompare;

        // The poll interval from settings replaces the designer value.
        UpdateTimer.Interval = AppSet.WorkingStatusPollTime;
        // The timer starts disabled. VisibilityChanged turns it on, so no polling happens before
        // the viewer is first shown.
        UpdateTimer.Enabled = false;
        // Each tick refreshes with resume false, so a curve table keeps its current width and
        // curve reads follow the one-in-four schedule.
        UpdateTimer.Tick += (o, e) => { UpdateViewer(); };
        }

    //--------------------------------------------------------------------------------
    //
    public override ToolStrip ViewerToolBar 
        {
        // The host shows this strip as the viewer's own toolbar, holding the Save, Load and
        // Compare buttons.
        get { return ViewerTS; }
        }

    //--------------------------------------------------------------------------------
    //
    private void ModifyButton_Click(object sender, EventArgs e)
        {
        // The Modify button and a double-click on a table cell both lead to ParamModify. Its true
        // or false result is not used by either handler.
        ParamModify();
        }

    //--------------------------------------------------------------------------------
    //
    private void SaveButton_Click(object sender, EventArgs e)
        {
        // Saving and loading parameters are done by the parameter list viewer, not by this
        // control.
        Root.ParListViewer.SaveParamRequestHandler();
        }

    //--------------------------------------------------------------------------------
    //
    private void LoadButton_Click(object sender, EventArgs e)
        {
        Root.ParListViewer.LoadParamRequestHandler();
        }

    //--------------------------------------------------------------------------------
    //
    private void DataTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
        ParamModify();
        }

    //--------------------------------------------------------------------------------
    //
    private void CompareButton_Click(object sender, EventArgs e)
    {
        Root.ParListViewer.CompareToFile();
    }

    //--------------------------------------------------------------------------------
    //
    List<LedControl> BitfieldLed = new List<LedControl>();
    /// <summary>
    /// ValueFlow takes ValueLabel's cell for bitfields and holds the LEDs. BitfieldLed keeps the
    /// same LEDs in list order, so DisplayParamValue_AsBitfield can index them the same way as
    /// ListValues.
    /// </summary>
    FlowLayoutPanel ValueFlow = new FlowLayoutPanel();


    //--------------------------------------------------------------------------------
    // Aggiorna i controlli della UI a seconda dell'userlevel
    void RefreshGui(byte ul)
        {
        // Save and Load appear only from their configured minimum user level upward.
        SaveButton.Visible = ul >= AppSet.WorkingParSaveMinUl;
        LoadButton.Visible = ul >= AppSet.WorkingParLoadMinUl;
        }


    //--------------------------------------------------------------------------------
    //
    private ParamDesc CurrentParamDesc = null;
    /// <summary>
    /// Placeholder texts that SetParam builds. They are shown whenever a cached word is invalid or,
    /// for curves, when no table cell is selected.
    /// </summary>
    private string RangeDfl;
    private string ValueDfl;
    /// <summary>
    /// Rebuilds the layout for a new descriptor and writes no device values. Real values appear on
    /// the next UpdateParamValueAndGui call, from the timer, from ComChanged or from ParamModify.
    /// </summary>
    public void SetParam(ParamDesc d)
        {
        // This is stored before the Name check, so a non-terminal node is still current.
        // UpdateParamValueAndGui then returns false for it.
        CurrentParamDesc = d;

        // Only terminal nodes carry a Name. The others have nothing to show.
        if(string.IsNullOrEmpty(d.Name))
            {
            LOG.Warning("ParamViewer.SetParam() called on non terminal node");
            return;
            }

        // Graph and GraphXY share the same plot and table layout, and the two flags are only ever
        // used together below.
        bool gui_graph = d.Kind == ParamDesc.DisplayKind.Graph;
        bool gui_graphxy = d.Kind == ParamDesc.DisplayKind.GraphXY;

        // The heading shows the descriptor's formatted path followed by the parameter name.
        NameLabel.Text = d.FormatPath(true) + d.Name;
        // Window colours and a single border are set in code each time, so every parameter shows
        // its name in the same style.
        NameLabel.BackColor = SystemColors.Window;
        NameLabel.ForeColor = SystemColors.WindowText;
        NameLabel.BorderStyle = BorderStyle.FixedSingle;
        // Mono sizes the label without its padding and border, and then draws no text in it.
        NameLabel.MinimumSize = new Size(0, NameLabel.Font.Height + NameLabel.Padding.Vertical + 4);
        
        // Bitfields show LEDs in place of range and value text, so both labels are hidden for them
        // and shown for every other kind.
        bool gui_bitfield = d.Kind == ParamDesc.DisplayKind.Bitfield;
        RangeLabel.Visible = !gui_bitfield;
        ValueLabel.Visible = !gui_bitfield;
        

        // Refresh repaints the description box right away instead of waiting for the next paint
        // cycle.
        DetailsTB.Text = d.Description;
        DetailsTB.Refresh();

        // Numeric2 gets an empty range placeholder. Its display shows only the default and never a
        // min to max range.
        if(d.Kind == ParamDesc.DisplayKind.Numeric2)
            {
            RangeDfl = "";
            }
            else if(d.Kind == ParamDesc.DisplayKind.String)
                {
                // The count shown is the number of parameter words from GetNumbers().
                RangeDfl = string.Format("{0} char", d.GetNumbers().Length);
                }
            else
                {
                // Until a valid read arrives, question marks are shown in place of the limits,
                // each followed by the unit.
                RangeDfl = "range: ??? "+ d.MeasureUnit +" ... ??? "+ d.MeasureUnit;
                }
        // The value placeholder has the same form for every kind and carries the parameter's unit.
        ValueDfl = "value = ??? " + d.MeasureUnit;

        // Panel1 of SplitBox holds the plot and the point table. It opens only for curves, so
        // other kinds show just the description below.
        if(gui_graph || gui_graphxy)
            {
            SplitBox.Panel1Collapsed = false;
            }
        else
            {
            SplitBox.Panel1Collapsed = true;
            }

        if(gui_graph || gui_graphxy)
            {
            // Column 0 is the point index. Columns 1 and 2 are X and Y and take their headers from
            // the descriptor's axis labels.
            DataTable.Columns[1].HeaderText = d.XLabel;
            DataTable.Columns[2].HeaderText = d.YLabel;

            // Clearing drops the previous parameter's series and any error note before the new
            // title is set.
            GraphBox.Plot.Clear();
            GraphBox.Plot.Title(d.Name, true);
            // A flat two-point series from 0 to 1 keeps the plot drawable until the first read
            // fills it.
            GraphBox.Plot.AddSignalXY(new double[]{0,1}, new double[2]);

            DataTable.Rows.Clear();
            // One row per point must exist before DisplayParamValue_AsGraphXY writes Rows[i] by
            // index.
            for(int i=0; i<d.NPoints; ++i)
                {
                DataTable.Rows.Add();
                }
            }

        if(gui_bitfield)
            {
            // ValueLabel and ValueFlow take turns in cell (0, 2). The Contains check stops
            // repeated SetParam calls from adding a control twice.
            if(TableLayout.Controls.Contains(ValueLabel))
                {
                TableLayout.Controls.Remove(ValueLabel);
                TableLayout.Controls.Add(ValueFlow, 0, 2);
                }

            ValueFlow.Dock = DockStyle.Fill;

            // Both lists are emptied first, so no LED from an earlier bitfield is kept. One fresh
            // LED is then built per item, labelled with its list string and widened to fit that
            // text.
            BitfieldLed.Clear();
            ValueFlow.Controls.Clear();
            for(int i=0; i<d.NItems; ++i)
                {
                // NItems decides how many LEDs are built, and ListStrings must have at least that
                // many entries.
                LedControl led = new LedControl(d.ListStrings[i], false);
                ControlUtils.FitLedWidth(led, d.ListStrings[i]);
                ValueFlow.Controls.Add(led);
                BitfieldLed.Add(led);
                // The flow height follows the last LED added.
                ValueFlow.Height = led.Height;
                }
            }
            else
            {
            // For every other kind, ValueLabel goes back into cell (0, 2) if an earlier bitfield
            // had taken it out.
            if(TableLayout.Controls.Contains(ValueFlow))
                {
                TableLayout.Controls.Remove(ValueFlow);
                TableLayout.Controls.Add(ValueLabel, 0, 2);
                }
            }
        }



    //--------------------------------------------------------------------------------
    //
    public override void ComChanged(bool connected)
        {
        // Only a connect causes work here. After a disconnect the last values drawn stay on screen
        // until the next refresh.
        if(connected)
            {
            // Reset so that the first refresh after connecting reads the curve immediately.
            UpdateGraphXYCounter = 0x0;
            // resume is true, so a curve table is resized to fit after this fresh read.
            UpdateParamValueAndGui(true);
            }
        }

    //--------------------------------------------------------------------------------
    //
    public override void VisibilityChanged(bool visibility)
        {
        // Polling runs only while the viewer is visible.
        UpdateTimer.Enabled = visibility;
        }


    //--------------------------------------------------------------------------------
    //
    static StringBuilder FormatSb = new StringBuilder();

    //--------------------------------------------------------------------------------
    //
    public void UpdateViewer()
        {
        // The timer path refreshes with resume false and ignores the result.
        UpdateParamValueAndGui(false);
        }
    

    //--------------------------------------------------------------------------------
    //
    public bool ParamModify()
        {
        // The edit runs in stages. It reads the access level and raw value from the cache, makes
        // sure the user level is high enough, asks for a new value in a dialog, converts it to raw
        // words and then writes them.
        var desc = CurrentParamDesc;

        if(Com3Obj.IsConnected())
            {
            // Re-read first so the edit dialog starts from the device value. When offline, the
            // cached values are used as they are.
            if(!UpdateParamValueAndGui(true))  //read data and refresh GUI
                {
                string err_s = "Unable to query parameter " + desc.Name + " data";
                MessageBox.Show(err_s, "Target error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LOG.Error("ParamModify: " + err_s);
                return false;
                }
            }

        // ul, value and value_s are filled by the switch below. The starting 3 is replaced in
        // every case that neither returns nor throws.
        byte ul = 3;
        uint value = 0;
        string value_s = "";

        byte table = desc.Table;

        //Leggo i parametri
        switch(desc.Kind)
            {
            case ParamDesc.DisplayKind.Numeric:
            case ParamDesc.DisplayKind.List:
            case ParamDesc.DisplayKind.Bitfield:
                {
                // Single-word kinds take both the access level and the raw value from the cached
                // word at NumberLo in the descriptor's table.
                var d = Root.ParManager.Datas[desc.TargetN][table][desc.NumberLo];
                ul = d.Access; //userlevel as datum
                value = d.Value;
                }
                break;

            case ParamDesc.DisplayKind.Numeric2:
                {
                var d0 = Root.ParManager.Datas[desc.TargetN][table][desc.NumberLo];
                var d1 = Root.ParManager.Datas[desc.TargetN][table][desc.NumberHi];
                // Editing a two-word value needs the higher of the two access levels.
                ul = Math.Max(d0.Access, d1.Access); //userlevel as datum
                // Numeric2 keeps the low 16 bits in NumberLo and the high 16 bits in NumberHi. For
                // example, d0 = 0x1234 and d1 = 0x0001 give 0x00011234 = 70196.
                value = d0.Value | ((uint)(d1.Value) << 16);
                }
                break;

            case ParamDesc.DisplayKind.Graph:
            case ParamDesc.DisplayKind.GraphXY:
                {
                // Curve edits act on exactly one selected table cell, which is the one the dialog
                // changes.
                if(DataTable.SelectedCells.Count != 1)
                    {
                    // A missing or multiple selection is only logged. No message box is shown.
                    LOG.Error("Please select the table cell to modify");
                    return false;
                    }

                // SetParam adds one row per point in order, so the row index r is also the index
                // into XNumbers and YNumbers.
                var cell = DataTable.SelectedCells[0];
                int r = cell.RowIndex;
                ComV3.ParamData data;

                // Column 0 holds the 1-based point index and maps to no parameter.
                if(cell.ColumnIndex == 0) return false; // abort on index cell
                if(cell.ColumnIndex == 1) //lock X cell if X is fixed
                    {
                    // X can be edited only when each point has its own X parameter.
                    if(desc.XNumbers == null) return false;
                    // The parameter number for the cell comes from the row's position in XNumbers,
                    // or in YNumbers for the Y column.
                    data = Root.ParManager.Datas[desc.TargetN][table][desc.XNumbers[r]];
                    }
                    else data = Root.ParManager.Datas[desc.TargetN][table][desc.YNumbers[r]];
                ul = data.Access; //userlevel as datum
                value = data.Value;
                break;
                }

            case ParamDesc.DisplayKind.String:
                // Starts at the highest byte value so that the loop keeps the minimum access over
                // all words. With no words it stays 0xFF.
                ul = 0xFF;
                FormatSb.Clear();
                foreach(var n in desc.GetNumbers())
                    {
                    var d = Root.ParManager.Datas[desc.TargetN][table][n];
                    if(ul > d.Access) ul = d.Access;
                    // Low byte first, so the word 0x4241 reads back as "AB".
                    FormatSb.Append((char)(d.Value & 0x00FF));
                    FormatSb.Append((char)((d.Value>>8) & 0x00FF));
                    // With 32-bit parameters each word carries four characters, and bytes 2 and 3
                    // follow bytes 0 and 1.
                    if(AppSet.WorkingUse32bitPar)
                        {
                        FormatSb.Append((char)((d.Value >> 16) & 0x00FF));
                        FormatSb.Append((char)((d.Value>>24) & 0x00FF));
                        }
                    }
                // value_s holds every byte of every word, zero bytes included, and fills the
                // string dialog with its starting text.
                value_s = FormatSb.ToString();
                break;

            default:
                throw new Exception("Unknown parameter type");
            }

        //Verifica userlevel corrente
        if(Net.Targets[desc.TargetN].StatusData.UserLevel < ul)
            if(!Root.Change_UserLevel(ul, false))
                {
                // Reached when the user level is below the data's access level and raising it was
                // refused or failed.
                string name = CurrentParamDesc.FormatPathName();
                LOG.Error("Unable to change userlevel, parameter '"+ name + "' modify aborted");
                return false;
                }


        // This second switch shows one modal dialog per kind, filled in with the current value.
        // Any result other than OK ends the edit before anything is converted or written.
        string title = "";
        uint bitfield_new_value = 0;
        switch(desc.Kind)
            {
            case ParamDesc.DisplayKind.Numeric:
            case ParamDesc.DisplayKind.Numeric2:
                title = desc.Name;
                // Numeric2 uses the same text dialog, showing the combined 32-bit value as the
                // descriptor formats it.
                var numeric_gui = new StringInputForm(title, desc.FormatValue(value));
                if(numeric_gui.ShowDialog() != DialogResult.OK)
                    {
                    LOG.Info("ParamModify: aborted by user");
                    return false;
                    }
                value_s = numeric_gui.GetValueString();
                break;

            case ParamDesc.DisplayKind.String:
                title = desc.Name;
                var string_gui = new StringInputForm(title, value_s);
                if(string_gui.ShowDialog() != DialogResult.OK)
                    {
                    LOG.Info("ParamModify: aborted by user");
                    return false;
                    }
                value_s = string_gui.GetValueString();
                break;

            case ParamDesc.DisplayKind.Bitfield:
                title = desc.Name;
                // The bitfield dialog gets the bit positions, their labels and the current raw
                // value and returns a new raw value, so no text parsing follows for this kind.
                var bitfield_gui = new BitfieldInputForm(title, desc.ListValues, desc.ListStrings, value);
                if(bitfield_gui.ShowDialog() != DialogResult.OK)
                    {
                    LOG.Info("ParamModify: aborted by user");
                    return false;
                    }
                value_s = ""; //unused
                bitfield_new_value = bitfield_gui.GetValue();
                break;

            case ParamDesc.DisplayKind.List:
                title = desc.Name;
                // The list dialog starts on the formatted current value. The text it returns is
                // turned back into a raw word by ParseValue below.
                var list_gui = new ListInputForm(title, desc.ListStrings, desc.FormatValue(value));
                if(list_gui.ShowDialog() != DialogResult.OK)
                    {
                    LOG.Info("ParamModify: aborted by user");
                    return false;
                    }
                value_s = list_gui.GetValueString();
                break;

            case ParamDesc.DisplayKind.Graph:
            case ParamDesc.DisplayKind.GraphXY:
                // The selection checked in the first switch is read again. Column 0 was rejected
                // there, so a cell outside column 1 is a Y cell.
                var cell = DataTable.SelectedCells[0];
                string old_str;
                if(cell.ColumnIndex == 1) //X cell
                    {
                    if(desc.XNumbers == null)
                        {
                        LOG.Error("ParamModify: XNumbers==null");
                        return false;
                        }
                    // Row numbers are shown 1-based to match the index column.
                    title = desc.Name + " " + "X[" + (cell.RowIndex + 1) + "]";
                    old_str = desc.FormatXValue(value);
                    }
                    else //Y cell
                    {
                    title = desc.Name + " " + "Y[" + (cell.RowIndex + 1) + "]";
                    old_str = desc.FormatYValue(value);
                    }
                var graph_gui = new StringInputForm(title, old_str);
                if(graph_gui.ShowDialog() != DialogResult.OK)
                    {
                    LOG.Info("ParamModify: aborted by user");
                    return false;
                    }
                value_s = graph_gui.GetValueString();
                break;

            default:
                LOG.Error(string.Format("Don't know how to modify parameter of kind {0}", desc.Kind));
                return false;
            }


        //Converte stringa input utente in valori parametro
        UInt32[] new_vals = null;
        // For curve cells this is replaced below by the single number of the edited cell.
        UInt16[] par_n = desc.GetNumbers();
        // Conversion fills new_vals so that it lines up with par_n by index: new_vals[i] is the
        // word written to parameter number par_n[i].
        try
            {
            switch(desc.Kind)
                {
                case ParamDesc.DisplayKind.Numeric:
                case ParamDesc.DisplayKind.List:
                    // ParseValue turns the dialog text into one raw word. If it throws, the catch
                    // below shows the text that could not be parsed.
                    new_vals = new UInt32[] { desc.ParseValue(value_s) };
                    break;

                case ParamDesc.DisplayKind.Bitfield:
                    new_vals = new UInt32[] { bitfield_new_value };
                    break;

                case ParamDesc.DisplayKind.Numeric2:
                    {
                    var x = desc.ParseValue(value_s);
                    if(AppSet.WorkingUse32bitPar)
                        {
                        new_vals = new UInt32[] { x };
                        }
                        else
                        {
                        // With 16-bit parameters the parsed value is split back into the low word
                        // and the high word, in the same order as GetNumbers(). For example, 70196
                        // becomes { 0x1234, 0x0001 }.
                        new_vals = new UInt32[] { x & 0x0000FFFF, (x >> 16) & 0x0000FFFF };
                        }
                    break;
                    }

                case ParamDesc.DisplayKind.String:
                {
                // Each parameter word holds 2 characters, or 4 with 32-bit parameters, and the
                // first character goes in the lowest byte. This must mirror the unpacking in
                // DisplayParamValue_AsString and in the read above.
                int num_chars_in_word = 2;
                if(AppSet.WorkingUse32bitPar)
                    {
                    num_chars_in_word = 4;
                    }
                // One raw word is built per parameter number, and the text is consumed left to
                // right across the words.
                new_vals = new UInt32[par_n.Length];
                int f = 0;
                for(int i=0; i<par_n.Length; ++i)
                    {
                    UInt32 v = 0;
                    for(int j=0; j<num_chars_in_word; ++j)
                        {
                        // Input shorter than the word capacity leaves the remaining bytes at zero.
                        // Input longer than the capacity is cut off. For example, "ABC" in two
                        // 16-bit words gives 'A' | 'B' << 8 and then 'C'.
                        if(value_s.Length <= f) break;
                        // The character is shifted by its position within the word, so j = 0 lands
                        // in the lowest byte and j = 1 in the next.
                        v |= (UInt32)(value_s[f] << (8*j));
                        ++f;
                        }
                    new_vals[i] = v;
                    }
                } break;

                case ParamDesc.DisplayKind.Graph:
                case ParamDesc.DisplayKind.GraphXY:
                    {
                    var cell = DataTable.SelectedCells[0];
                    if(cell.ColumnIndex == 1) //X cell
                        {
                        if(desc.XNumbers == null)
                            {
                            LOG.Error("ParamModify: XNumbers==null");
                            return false;
                            }
                        // The X or Y parser converts the text, and par_n shrinks to the edited
                        // cell's one number, so the loop below writes a single word.
                        new_vals = new UInt32[] { desc.ParseValueX(value_s) };
                        par_n = new UInt16[] { desc.XNumbers[cell.RowIndex]};
                        }
                        else //Y cell
                        {
                        new_vals = new UInt32[] { desc.ParseValueY(value_s) };
                        par_n = new UInt16[] { desc.YNumbers[cell.RowIndex] };
                        }
                    } break;

                default:
                    throw new Exception(string.Format("Unknown parameter kind '{0}'", desc.Kind));
                }
            }
            catch
                {
                // Any exception while converting, including an unknown kind, ends here. Nothing
                // has been written yet.
                MessageBox.Show("Error while writing parameter '"+ desc.Name +"'\r\nUnable to parse '"+ value_s +"'\r\n\r\nPlease check value", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
                }

        // Write
        Param.WriteBasicParRes wr_par_res = null;
            // Each word is written in its own ExecLockedEx call, in par_n order. wr_par_res keeps
            // the result of the last call made.
            for(int i = 0; i<par_n.Length; ++i)    //for each numeric param to write
                {
                // Tells the writer which word closes a multi-word write, so that it can act on the
                // last one.
                bool last = (i == (par_n.Length-1)); //im writing the last (eventually the only) numeric param
                // When the link is not available, the second lambda supplies an OK result with the
                // text "Offline". The cache below is then updated as if the write had succeeded.
                wr_par_res = Com3Obj.ExecLockedEx(com => Param.WriteBasicPar(AppSet, Net, com, desc, par_n[i], new_vals[i], last),
                    () => new Param.WriteBasicParRes(ReplyResult.OK, "Offline"));

                // An error stops the loop, so any later words of a multi-word value are not
                // written; one with a dialog stops it below, once the dialog is shown.
                if (wr_par_res.Error && !wr_par_res.DialogShow)
                {
                    break;
                }
                else if (!wr_par_res.Error && !wr_par_res.Warning)
                {
                    // The local copy changes only on a clean write. A warning leaves the cached
                    // value as it was.
                    Root.ParManager.Datas[desc.TargetN][desc.Table][par_n[i]].Value = new_vals[i];
                    // Marking the word valid lets the next refresh show the new value before it
                    // has been read back from the device.
                    Root.ParManager.Datas[desc.TargetN][desc.Table][par_n[i]].Valid = true;
                }
                // A dialog also ends the loop, even after a warning, so later words are not
                // written.
                if (wr_par_res.DialogShow)
                {
                    MessageBoxIcon icon = wr_par_res.Error ? MessageBoxIcon.Error : MessageBoxIcon.Warning;
                    MessageBox.Show("Unable to write parameter " + desc.Name + "\r\n" + wr_par_res.DialogMsg,
                                "Write problem", MessageBoxButtons.OK, icon);
                    break;
                }
            }


        // Only the result of the last attempted word decides success. Error or warning counts as
        // failure.
        bool par_res = !(wr_par_res.Error || wr_par_res.Warning);

        // After a successful write, and only when ParInfo reading is on, the target's ParInfo
        // record is decoded, updated for each written number and encoded again.
        if (par_res && AppSet.WorkingReadParInfoData)
            {
            int trg_n = desc.TargetN;
            // The record is sized from the target's settings and filled from the cached raw
            // ParInfo bytes of that target.
            ParInfoDataType parInfoData = new ParInfoDataType(Net.Targets[trg_n].Settings.ParInfoDataLength);
            parInfoData.ParseFromRawData(Net.Targets[trg_n].ParInfoData.Data);
            // For a curve cell par_n holds only the edited point's number, so only that point is
            // marked in the record.
            foreach (ushort pn in par_n) parInfoData.UpdateForParamModify(pn);
            byte[] data = parInfoData.ConvertToRawData();

            if (Com3Obj.IsConnected())
            {
                // trasferimento ParInfo
                bool changed_baudrate = false;
                try
                {
                    // The ParInfo transfer may go at the higher serial speed. The finally block
                    // restores the normal speed only if it was actually raised.
                    if (AppSet.SerialSpeed != AppSet.SerialHiSpeed && Com3Obj.IsSerial())
                    {
                        var err = Com3Obj.ExecLockedEx(com => Net.ChangeBaudrate(com, AppSet.SerialHiSpeed), () => ReplyResult.OK);
                        if (err != ReplyResult.OK)
                        {
                            LOG.Error($"ParamModify: cannot raise baudrate");
                            // The finally block still runs here, but changed_baudrate is false, so
                            // the speed is not touched.
                            return false;
                        }
                        changed_baudrate = true;
                    }
                    uint ofs = 0;
                    // The record is sent in chunks of at most WorkingStatusDataNByte bytes at
                    // increasing offsets. For example, 100 bytes with a limit of 40 go out as 40,
                    // 40 and 20 bytes at offsets 0, 40 and 80.
                    while (ofs < data.Length)
                    {
                        // nbyte starts as the bytes still to send and is capped at the status data
                        // limit from the settings.
                        ushort nbyte = (ushort)(data.Length - ofs);
                        if (nbyte > AppSet.WorkingStatusDataNByte)
                            nbyte = (byte)AppSet.WorkingStatusDataNByte;

                        var err = Com3Obj.ExecLockedEx(com => Net.Targets[trg_n].TargetStatusPreset2(
                                com, (byte)nbyte, StatusDataFormat.ParInfoData, data, (ushort)ofs), () => ReplyResult.OK);
                        if (err != ReplyResult.OK)
                        {
                            // A failed chunk is logged and the loop moves on to the next offset.
                            // The transfer is not aborted.
                            LOG.Error("ParamModify: unable to complete download");
                        }
                        // The offset moves on by the size of the chunk, whether or not that chunk
                        // was accepted.
                        ofs += nbyte;
                    }
                    LOG.Info("ParamModify: ParInfo updated");
                }
                finally
                {
                    // The speed is set back only when this call raised it. The repeated speed
                    // check is the same one used when raising it.
                    if (changed_baudrate && AppSet.SerialSpeed != AppSet.SerialHiSpeed)
                    {
                        var err = Com3Obj.ExecLockedEx(com => Net.ChangeBaudrate(com, AppSet.SerialSpeed), () => ReplyResult.OK);
                        if (err != ReplyResult.OK)
                        {
                            LOG.Error($"ParamModify: cannot lower baudrate");
                        }
                    }
                }
            }

            // The local ParInfo copy is replaced even when offline or when a chunk failed.
            Net.Targets[trg_n].ParInfoData.Data = data;
        }

        // When offline, every write reports OK with no warning, so a confirmed dialog returns true
        // and the cache holds the new value.
        return par_res;
    } //End ParamModify

    //--------------------------------------------------------------------------------
    //
    private int UpdateGraphXYCounter = 0x0;
    /// <summary>
    /// resume is passed to the display step. For curves it also resizes the table pane.
    /// </summary>
    private bool UpdateParamValueAndGui(bool resume)
        {
        // Toolbar visibility always follows the user level of target 0, whatever target the
        // parameter belongs to.
        byte force_ul_level = Net.Targets[0].StatusData.UserLevel;
        RefreshGui(force_ul_level);


        // With no descriptor, or a non-terminal one, nothing is read or drawn and false is
        // returned.
        ParamDesc d = CurrentParamDesc;
        if(d == null || string.IsNullOrEmpty(d.Name))
            {
            return false;
            }

        // Reads happen only while the parameter's target reports a connection. Otherwise the
        // cached words are checked and shown as they are.
        if(Net.Targets[d.TargetN].Connected)
            {
            switch(d.Kind)
                {
                case ParamDesc.DisplayKind.Numeric:
                case ParamDesc.DisplayKind.List:
                case ParamDesc.DisplayKind.Numeric2:
                case ParamDesc.DisplayKind.Bitfield:
                    // The read helpers update the cache and the Valid flags. Their return values
                    // are not used here, because validity is checked from the flags below.
                    ReadParamValue_AsNumericListBitfield();
                    break;

                case ParamDesc.DisplayKind.String:
                    ReadParamValue_AsString();
                    break;

                case ParamDesc.DisplayKind.Graph:
                case ParamDesc.DisplayKind.GraphXY:
                    // Curves are read from the device on one call out of four. The counter goes 0
                    // (read), 1, 2, 3 and then wraps to 0. The other calls only redraw from the
                    // cache.
                    if(UpdateGraphXYCounter == 0x0)
                        {
                        ReadParamValue_AsGraphXY();
                        }
                    ++UpdateGraphXYCounter;
                    if(UpdateGraphXYCounter > 3) UpdateGraphXYCounter = 0x0;
                    break;

                default:
                    throw new Exception("Unknown parameter kind");
                }
            }

        // If any word is invalid, the labels turn grey with placeholder text and the method
        // returns false. ParamModify then refuses to edit.
        bool valid = true;
        // Each number from GetNumbers() must be valid, so one stale word is enough to show
        // placeholders for the whole parameter.
        foreach(var n in d.GetNumbers())
            {
            if(!Root.ParManager.Datas[d.TargetN][d.Table][n].Valid)
                {
                valid = false;
                }
            }
        if(!valid)
            {
            RangeLabel.ForeColor = SystemColors.GrayText;
            ValueLabel.ForeColor = SystemColors.GrayText;
            RangeLabel.Text = RangeDfl;
            ValueLabel.Text = ValueDfl;
            return false;
            }


        // From here on each display routine draws only from the cache, with no traffic to the
        // device.
        switch(d.Kind)
            {
            case ParamDesc.DisplayKind.Numeric:
            case ParamDesc.DisplayKind.List:
            case ParamDesc.DisplayKind.Numeric2:
                DisplayParamValue_AsNumericList(resume);
                break;

            case ParamDesc.DisplayKind.String:
                DisplayParamValue_AsString(resume);
                break;

            case ParamDesc.DisplayKind.Bitfield:
                DisplayParamValue_AsBitfield(resume);
                break;

            case ParamDesc.DisplayKind.Graph:
            case ParamDesc.DisplayKind.GraphXY:
                DisplayParamValue_AsGraphXY(resume);
                break;

            default:
                throw new Exception("Unknown parameter kind");
            }

        return true;
        }


    //--------------------------------------------------------------------------------
    //
    private bool ReadParamValue_AsNumericListBitfield()
        {
        // Reads the word, or the two words of a Numeric2 value, into the cached table and sets
        // each word's Valid flag from its own reply. It returns true on success or when offline.
        var d = CurrentParamDesc;

        bool big_par = AppSet.WorkingUse32bitPar;

        // Offline, the validity flags are left unchanged and true is returned.
        if(!Com3Obj.IsConnected()) return true;

        // In 32-bit mode one word holds the whole value, so NumberHi is not read even for
        // Numeric2.
        if(big_par) // read 1 big parameter
            {
            // Each request asks for one word and stores it in the cached table for this target and
            // table. When the link is not available, the fallback returns OK.
            var err = Com3Obj.ExecLockedEx(com =>
                    Net.Targets[d.TargetN].Param_ReadData(com, 31, d.NumberLo, 1, d.Table, Root.ParManager.Datas[d.TargetN][(int)d.Table]), () => ReplyResult.OK);
            Root.ParManager.Datas[d.TargetN][d.Table][d.NumberLo].Valid = (err == ReplyResult.OK);
            if(err == ReplyResult.OK)
                {
                return true;
                }
            }
            else //read 2 small parameters
            {
            ReplyResult err1 = ReplyResult.OK;
            var err = Com3Obj.ExecLockedEx(com =>
                    Net.Targets[d.TargetN].Param_ReadData(com, 31, d.NumberLo, 1, d.Table, Root.ParManager.Datas[d.TargetN][(int)d.Table]), () => ReplyResult.OK);
            Root.ParManager.Datas[d.TargetN][d.Table][d.NumberLo].Valid = (err == ReplyResult.OK);
            // The high word is read only for Numeric2. For the other kinds, err1 stays OK.
            if(d.Kind == ParamDesc.DisplayKind.Numeric2)
                {
                err1 = Com3Obj.ExecLockedEx(com =>
                        Net.Targets[d.TargetN].Param_ReadData(com, 31, d.NumberHi, 1, d.Table, Root.ParManager.Datas[d.TargetN][(int)d.Table]), () => ReplyResult.OK);
                Root.ParManager.Datas[d.TargetN][d.Table][d.NumberHi].Valid = (err1 == ReplyResult.OK);
                }
            if((err == ReplyResult.OK) && (err1 == ReplyResult.OK))
                {
                return true;
                }
            }

        // Reached after any failed read. The Valid flags already show which word failed.
        LOG.Error( Net.Targets[d.TargetN].Name +" - Can't read parameter '"+ d.FormatPathName() + "'");
        return false;
        } //End ReadParamValue_AsNumeric


    //--------------------------------------------------------------------------------
    //
    private bool ReadParamValue_AsGraphXY()
        {
        // Reads the X words when the curve has its own X parameters, then the Y words, and stops
        // at the first failed request. A failure leaves the Valid flags as they were, so earlier
        // data stays on show.
        var d = CurrentParamDesc;

        bool big_par = AppSet.WorkingUse32bitPar;

        // The check uses the target's Connected flag, the same test UpdateParamValueAndGui makes
        // before calling this method.
        if(!Net.Targets[d.TargetN].Connected) return true;

        string trg_name = Net.Targets[d.TargetN].Name;
        if(d.XNumbers != null)
            {
            // Contiguous numbers are fetched in one request of NPoints words, and scattered ones
            // one at a time. For example, { 10, 11, 12 } is one request from 10 for 3 words, while
            // { 10, 12, 13 } is three requests.
            if(CheckParContiguous(d.XNumbers))
                {
                // One request fetches NPoints words starting at XNumbers[0], which covers all X
                // numbers because they were found to be contiguous.
                var err = Com3Obj.ExecLockedEx(com =>
                        Net.Targets[d.TargetN].Param_ReadData(com, 31, d.XNumbers[0], d.NPoints, d.Table, Root.ParManager.Datas[d.TargetN][(int)d.Table]), () => ReplyResult.OK);
                if(err != ReplyResult.OK)
                    {
                    LOG.Error($"{trg_name} - Can't read GraphXY {d.FormatPathName()}.X (P{d.NumberLo})");
                    return false;
                    }
                // Marking by the range starting at XNumbers[0] matches XNumbers only because they
                // were just checked to be contiguous.
                for(int i=d.XNumbers[0]; i<d.XNumbers[0]+d.NPoints; ++i) Root.ParManager.Datas[d.TargetN][d.Table][i].Valid = true;
                }
                else
                {
                for(int i=0; i<d.NPoints; ++i)
                    {
                    var err = Com3Obj.ExecLockedEx(com =>
                            Net.Targets[d.TargetN].Param_ReadData(com, 31, d.XNumbers[i], 1, d.Table, Root.ParManager.Datas[d.TargetN][(int)d.Table]), () => ReplyResult.OK);
                    if(err != ReplyResult.OK)
                        {
                        LOG.Error($"{trg_name} - Can't read GraphXY {d.FormatPathName()}.X{i} (P{d.XNumbers[i]})");
                        return false;
                        }
                    Root.ParManager.Datas[d.TargetN][d.Table][d.XNumbers[i]].Valid = true;
                    }
                }
            }   

        UInt32[] y_values = new UInt32[d.NPoints];
        // Y uses the same choice between one contiguous request and single-word requests as X.
        if(CheckParContiguous(d.YNumbers))
            {
            var err = Com3Obj.ExecLockedEx(com =>
                    Net.Targets[d.TargetN].Param_ReadData(com, 31, d.YNumbers[0], d.NPoints, d.Table, Root.ParManager.Datas[d.TargetN][(int)d.Table]), () => ReplyResult.OK);
            if(err != ReplyResult.OK)
                {
                LOG.Error($"{trg_name} - Can't read GraphXY {d.FormatPathName()}.Y (P{d.NumberLo})");
                return false;
                }
            for(int i=d.YNumbers[0]; i<d.YNumbers[0]+d.NPoints; ++i) Root.ParManager.Datas[d.TargetN][d.Table][i].Valid = true;
            }
            else
            {
            for(int i=0; i<d.NPoints; ++i)
                {
                var err = Com3Obj.ExecLockedEx(com =>
                        Net.Targets[d.TargetN].Param_ReadData(com, 31, d.YNumbers[i], 1, d.Table, Root.ParManager.Datas[d.TargetN][(int)d.Table]), () => ReplyResult.OK);
                if(err != ReplyResult.OK)
                    {
                    LOG.Error($"{trg_name} - Can't read GraphXY {d.FormatPathName()}.Y{i} (P{d.YNumbers[i]})");
                    return false;
                    }
                Root.ParManager.Datas[d.TargetN][d.Table][d.YNumbers[i]].Valid = true;
                }
            }

        return true;
        } //End ReadParamValue_AsGraphXY


    //--------------------------------------------------------------------------------
    //
    private bool ReadParamValue_AsString()
        {
        // Reads every word of the string into the cache, using the same choice between one
        // contiguous request and single-word requests as the curve reader.
        var desc = CurrentParamDesc;
        bool big_par = AppSet.WorkingUse32bitPar;

        if(!Net.Targets[desc.TargetN].Connected) return true;

        string trg_name = Net.Targets[desc.TargetN].Name;
        UInt16[] v = desc.GetNumbers();
        if(v != null)
            {
            if(CheckParContiguous(v))
                {
                var err = Com3Obj.ExecLockedEx(com =>
                        Net.Targets[desc.TargetN].Param_ReadData(com, 31, v[0], (byte)(v.Length), desc.Table, Root.ParManager.Datas[desc.TargetN][(int)desc.Table]), () => ReplyResult.OK);
                if(err != ReplyResult.OK)
                    {
                    LOG.Error($"{trg_name} - Can't read String {desc.FormatPathName()} (P{v[0]})");
                    return false;
                    }
                for(int i=v[0]; i<v[0]+v.Length; ++i) Root.ParManager.Datas[desc.TargetN][desc.Table][i].Valid = true;
                }
                else
                {
                for(int i=0; i<v.Length; ++i)
                    {
                    var err = Com3Obj.ExecLockedEx(com =>
                            Net.Targets[desc.TargetN].Param_ReadData(com, 31, v[i], 1, desc.Table, Root.ParManager.Datas[desc.TargetN][(int)desc.Table]), () => ReplyResult.OK);
                    if(err != ReplyResult.OK)
                        {
                        LOG.Error($"{trg_name} - Can't read String {desc.FormatPathName()} (P{v[i]})");
                        return false;
                        }
                    Root.ParManager.Datas[desc.TargetN][desc.Table][v[i]].Valid = true;
                    }
                }
            }

        return true;
        } //End ReadParamValue_AsString

    //--------------------------------------------------------------------------------
    //
    private bool CheckParContiguous(UInt16[] p)
        {
        // Arrays with fewer than two numbers, including empty ones, count as contiguous.
        if(p.Length < 2) return true;

        // Each number must be exactly one above the number before it. For example, { 5, 6, 7 }
        // passes, while { 5, 7 } and { 6, 5 } fail.
        for(int i=1; i<p.Length; ++i)
            {
            if((p[i]) != (p[i-1]+1)) return false;
            }

        return true;
        }


    //--------------------------------------------------------------------------------
    //
    private void DisplayParamValue_AsBitfield(bool resume)
    {
        // Lights each LED from the cached word at NumberLo. Modify is shown only when the target's
        // user level reaches that word's access level.
        ParamDesc d = CurrentParamDesc;

        var data = Root.ParManager.Datas[d.TargetN][d.Table][d.NumberLo];
        byte ul = data.Access;
        uint value = data.Value;

        // ListValues[i] is the bit position shown by LED i. For example, ListValues { 0, 3 } with
        // the value 0x09 lights both LEDs.
        for (int i=0; i < d.NItems; i++)
        {
            // The bit position for LED i is the low byte of ListValues[i].
            var n = (byte)d.ListValues[i];
            var mask = 1u << n;
            bool set = (value & mask) != 0;

            BitfieldLed[i].SetState(set);
        }

        if(Net.Targets[CurrentParamDesc.TargetN].StatusData.UserLevel < ul)
            {
            ModifyButton.Visible = false;
            // A hidden Modify button also collapses column 1 to zero width, so the value row spans
            // the whole width. AutoSize gives the column its width back.
            TableLayout.ColumnStyles[1].SizeType = SizeType.Absolute;
            TableLayout.ColumnStyles[1].Width = 0;
            }
            else
            {
            ModifyButton.Visible = true;
            TableLayout.ColumnStyles[1].SizeType = SizeType.AutoSize;
            }
        } //End DisplayParamValue_AsBitfield


    //--------------------------------------------------------------------------------
    //
    private void DisplayParamValue_AsNumericList(bool resume)
        {
        // Builds the range, default and value text from the cached words, and decides whether
        // Modify is shown from the access level.
        ParamDesc d = CurrentParamDesc;
        var data_0 = Root.ParManager.Datas[d.TargetN][d.Table][d.NumberLo];
        ComV3.ParamData data_1 = null;

        ParamDesc.DisplayKind kind = d.Kind;
        uint min = data_0.Min, max = data_0.Max, dflt = data_0.Default, value = data_0.Value;
        byte ul = data_0.Access;
        string ms = d.MeasureUnit;

        if(kind == ParamDesc.DisplayKind.Numeric2)
            {
            data_1 = Root.ParManager.Datas[d.TargetN][d.Table][d.NumberHi];
            // Min, max and default are joined like the value, with the high word shifted left by
            // 16 over the low word. For example, a low Max of 0xFFFF and a high Max of 0x0002 give
            // 0x0002FFFF.
            min |= (uint)(data_1.Min << 16);
            max |= (uint)(data_1.Max << 16);
            dflt |= (uint)(data_1.Default << 16);
            value |= (uint)(data_1.Value << 16);
            // Display hides Modify unless the user reaches the higher of the two access levels.
            if(data_1.Access > ul) ul = data_1.Access;

            RangeLabel.Text = " (default: " + d.FormatValue(dflt) + " " + ms + ")";
            }
            else
            {
            RangeLabel.Text = "range: "+ d.FormatValue(min) +" "+ ms +" ... "+ d.FormatValue(max) +" "+ ms + " (default: " + d.FormatValue(dflt) + " " + ms + ")";
            }

        ValueLabel.Text = "value = " + d.FormatValue(value) + " " + ms;

        RangeLabel.ForeColor = SystemColors.WindowText;
        ValueLabel.ForeColor = SystemColors.WindowText;

        // As for bitfields, hiding Modify also collapses column 1 to zero width.
        if(Net.Targets[CurrentParamDesc.TargetN].StatusData.UserLevel < ul)
            {
            ModifyButton.Visible = false;
            TableLayout.ColumnStyles[1].SizeType = SizeType.Absolute;
            TableLayout.ColumnStyles[1].Width = 0;
            }
            else
            {
            ModifyButton.Visible = true;
            TableLayout.ColumnStyles[1].SizeType = SizeType.AutoSize;
            }

        } //End DisplayParamValue_AsNumeric


    //--------------------------------------------------------------------------------
    //
    bool ArrayMonotone(double[] x)
        {
        // Equal neighbours are allowed. For example, { 1, 2, 2, 3 } passes and { 1, 3, 2 } fails.
        // A null array fails.
        if(x == null) return false;

        if(x.Length < 2) return true;

        var lx = x[0];
        for(int i=1; i<x.Length; ++i)
            {
            if(x[i] < lx) return false;
            lx = x[i];
            }
        return true;
        }

    //--------------------------------------------------------------------------------
    //
    double ArrayMin(double[] x)
        {
        // A null array gives 0, and a single element is returned as it is. Otherwise this is the
        // smallest element, so { 3, 1, 2 } gives 1.
        if(x == null) return 0;
        if(x.Length < 2) return x[0];
        double res = x[0];
        for(int i=1; i<x.Length; ++i)
            {
            if(x[i] < res) res = x[i];
            }
        return res;
        }

    //--------------------------------------------------------------------------------
    //
    double ArrayMax(double[] x)
        {
        // The mirror of ArrayMin with the comparison reversed, so { 3, 1, 2 } gives 3.
        if(x == null) return 0;
        if(x.Length < 2) return x[0];
        double res = x[0];
        for(int i=1; i<x.Length; ++i)
            {
            if(x[i] > res) res = x[i];
            }
        return res;
        }

    //--------------------------------------------------------------------------------
    //
    double ArrayMed(double[] x)
        {
        // A null array gives 0. Otherwise the elements are summed and divided by their count, so {
        // 1, 2, 6 } gives 3.
        if(x == null) return 0;
        double res = 0;
        for(int i=0; i<x.Length; ++i)
            {
            res += x[i];
            }
        // This is the arithmetic mean. An empty array gives 0.0 / 0, which is NaN.
        return res / x.Length;
        }

    //--------------------------------------------------------------------------------
    //
    private void DisplayParamValue_AsGraphXY(bool resume)
        {
        // Turns each cached X and Y word into a double with the descriptor's converters, redraws
        // the plot, fills the table and then updates the labels and Modify for the selected cell.
        ParamDesc d = CurrentParamDesc;
        bool has_xnumbers = (d.XNumbers != null);

        double[] x_value = new double[d.NPoints];
        double[] y_value = new double[d.NPoints];
        for(int i=0; i<d.NPoints; ++i)
            {
            if(has_xnumbers)
                {
                var data = Root.ParManager.Datas[d.TargetN][d.Table][d.XNumbers[i]];
                x_value[i] = d.RawToDoubleX(data.Value);
                }
                else
                {
                // Without XNumbers the X axis is fixed by the descriptor and is not read from the
                // device.
                x_value[i] = d.RawToDoubleX((uint)(d.XValues[i]));
                }
            var data1 = Root.ParManager.Datas[d.TargetN][d.Table][d.YNumbers[i]];
            y_value[i] = d.RawToDoubleY(data1.Value);
            }

        GraphBox.Plot.Clear();
        GraphBox.Plot.Title(d.Name, true);
        // X values that go backwards are not drawn as a curve. All points are stacked at
        // x_value[0], and a red note is placed at the minimum X and the mean Y.
        if(ArrayMonotone(x_value))
            {
            GraphBox.Plot.AddSignalXY(x_value, y_value, null, null);
            }
        else //error view
            {
            var x_medium = new Double[d.NPoints];
            for(int i=0; i<x_medium.Length; ++i) x_medium[i] = x_value[0];
            GraphBox.Plot.AddText("X are not MONOTONE\nPlease check", ArrayMin(x_value), ArrayMed(y_value), 16, Color.Red);
            GraphBox.Plot.AddSignalXY(x_medium, y_value, null, null);
            }

        GraphBox.Plot.XLabel(d.XLabel);
        GraphBox.Plot.YLabel(d.YLabel);

        for(int i=0; i<d.NPoints; ++i)
            {
            // The rows already exist from SetParam. Cell 0 shows the 1-based index, and cells 1
            // and 2 show the converted X and Y values.
            DataTable.Rows[i].Cells[0].Value = i+1;
            DataTable.Rows[i].Cells[1].Value = x_value[i];
            DataTable.Rows[i].Cells[2].Value = y_value[i];
            }



        // With no selected cell, the range and value lines fall back to placeholders and editing
        // is hidden.
        if(DataTable.SelectedCells.Count < 1)
            {
            RangeLabel.ForeColor = SystemColors.GrayText;
            ValueLabel.ForeColor = SystemColors.GrayText;
            RangeLabel.Text = RangeDfl;
            ValueLabel.Text = ValueDfl;
            ModifyButton.Visible = false;
            }
        else
            {
            RangeLabel.ForeColor = SystemColors.WindowText;
            ValueLabel.ForeColor = SystemColors.WindowText;
            // The selected row picks the point that is marked in red on the plot below.
            int r = DataTable.SelectedCells[0].RowIndex;
            Double x = x_value[r], y = y_value[r];

            // ul is the access level needed to edit the selected cell, and only an X or Y cell
            // changes it.
            byte ul = 0;

            // For the index column, ul stays 0, so Modify is shown, but ParamModify rejects column
            // 0.
            if(DataTable.SelectedCells[0].ColumnIndex == 0)
                {
                RangeLabel.Text = "range: ?? ... ?? (default: ??)";
                ValueLabel.Text = "value = ??";
                }

            // For a fixed X column the labels keep whatever text they had before.
            if(has_xnumbers && DataTable.SelectedCells[0].ColumnIndex == 1)
                {
                var data = Root.ParManager.Datas[d.TargetN][d.Table][d.XNumbers[r]];
                string ms_x = d.MeasureUnitX;
                RangeLabel.Text = "range: "+ d.FormatXValue(data.Min) +" "+ ms_x +" ... "+ d.FormatXValue(data.Max) +" "+ ms_x
                    +" (default: "+ d.FormatXValue(data.Default) +" "+ ms_x +")";
                ValueLabel.Text = "value = " + d.FormatXValue(data.Value) +" "+ ms_x;
                ul = data.Access;
                }
            if(DataTable.SelectedCells[0].ColumnIndex == 2)
                {
                var data = Root.ParManager.Datas[d.TargetN][d.Table][d.YNumbers[r]];
                string ms_y = d.MeasureUnitY;
                RangeLabel.Text = "range: "+ d.FormatYValue(data.Min) +" "+ ms_y +" ... "+ d.FormatYValue(data.Max) +" "+ ms_y
                    +" (default: "+ d.FormatYValue(data.Default) +" "+ ms_y +")";
                ValueLabel.Text = "value = " + d.FormatYValue(data.Value) +" "+ ms_y;
                ul = data.Access;
                }

            // The red dot marks the selected row's point whichever column is selected, the index
            // column included.
            GraphBox.Plot.AddPoint(x, y, Color.Red, 10, ScottPlot.MarkerShape.filledCircle);

            // Unlike the other displays, only the button is hidden here, and the layout's column
            // widths are left as they are.
            if(Net.Targets[d.TargetN].StatusData.UserLevel < ul)
                {
                ModifyButton.Visible = false;
                }
                else
                {
                ModifyButton.Visible = true;
                }
            }

        // Only on resume is the table pane sized to the preferred width of all its columns.
        // GraphSplitBox fixes Panel2, so the splitter sits at the total width minus the table
        // width.
        if(resume)
            {
            DataTable.Refresh();
            int tablew = 0;
            for(int i=0; i<DataTable.Columns.Count; ++i)
                tablew += DataTable.Columns[i].GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, true);
            // For example, a 559-pixel split box with columns preferring 24, 60 and 80 pixels puts
            // the splitter at 559 - 164 = 395.
            ControlUtils.SetSplitterDistance(GraphSplitBox, GraphSplitBox.Width - tablew);
            }

        GraphBox.Refresh(false, false);
        }

    //--------------------------------------------------------------------------------
    //
    private void DisplayParamValue_AsString(bool resume)
        {
        // Rebuilds the text from the cached words in the same byte order ParamModify uses. The
        // range line keeps the character count placeholder from SetParam.
        ParamDesc d = CurrentParamDesc;
        var v = d.GetNumbers();

        // As in ParamModify, the lowest access level among the words decides whether Modify is
        // shown.
        byte ul = 0xFF;
        // FormatSb is a static builder shared with ParamModify, so its contents last only until
        // its next use.
        FormatSb.Clear();
        foreach(var n in v)
            {
            var par = Root.ParManager.Datas[d.TargetN][d.Table][n];
            if(ul > par.Access) ul = par.Access;
            FormatSb.Append((char)(par.Value & 0x00FF));
            FormatSb.Append((char)((par.Value >> 8) & 0x00FF));
            if(AppSet.WorkingUse32bitPar)
                {
                FormatSb.Append((char)((par.Value >> 16) & 0x00FF));
                FormatSb.Append((char)((par.Value >> 24) & 0x00FF));
                }
            }

        ValueLabel.Text = string.Format("value = {0}", FormatSb);
        RangeLabel.Text = RangeDfl;

        RangeLabel.ForeColor = SystemColors.WindowText;
        ValueLabel.ForeColor = SystemColors.WindowText;

        if(Net.Targets[CurrentParamDesc.TargetN].StatusData.UserLevel < ul)
            {
            ModifyButton.Visible = false;
            TableLayout.ColumnStyles[1].SizeType = SizeType.Absolute;
            TableLayout.ColumnStyles[1].Width = 0;
            }
            else
            {
            ModifyButton.Visible = true;
            TableLayout.ColumnStyles[1].SizeType = SizeType.AutoSize;
            }
        } //End DisplayParamValue_AsString


    //-------------------------------------------------------------------------------- 
    //
    protected override void Dispose(bool disposing)
        {
        // components owns the image list and the update timer, so both are disposed together with
        // the viewer.
        if(disposing && components != null)
            {
            components.Dispose();
            }
        base.Dispose(disposing);
        }

    //-------------------------------------------------------------------------------- 
    // 
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// TableLayout places the name in row 0, the range in row 1, the value in row 2 with Modify in
    /// column 1, and the split box in row 3, which takes the remaining height.
    /// </summary>
    private System.Windows.Forms.TableLayoutPanel TableLayout;
    private System.Windows.Forms.Label NameLabel;
    private System.Windows.Forms.Label RangeLabel;
    private System.Windows.Forms.Button ModifyButton;
    private System.Windows.Forms.ToolStrip ViewerTS;
    private System.Windows.Forms.ToolStripButton SaveButton;
    private System.Windows.Forms.ToolStripButton LoadButton;
    /// <summary>
    /// SplitBox stacks the curve pane above the description box. Inside it, GraphSplitBox puts the
    /// plot beside the point table, and the table's panel keeps a fixed width.
    /// </summary>
    private System.Windows.Forms.SplitContainer SplitBox;
    private System.Windows.Forms.SplitContainer GraphSplitBox;
    private ScottPlot.FormsPlot GraphBox;
    /// <summary>
    /// The table takes no typing, since edits go only through ParamModify's dialog. It allows one
    /// selected cell at a time, and its three columns hold the index, X and Y.
    /// </summary>
    private System.Windows.Forms.DataGridView DataTable;
    private System.Windows.Forms.ToolStripButton CompareButton;
    private ImageList LedImageList;
    private Label ValueLabel;
    private DataGridViewTextBoxColumn NCol;
    private DataGridViewTextBoxColumn XColumn;
    private DataGridViewTextBoxColumn YColumn;
    private TextBox DetailsTB;
    private System.Windows.Forms.Timer UpdateTimer;



        #region Component Designer generated code

        //--------------------------------------------------------------------------------
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParViewer2));
            this.TableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.ValueLabel = new System.Windows.Forms.Label();
            this.NameLabel = new System.Windows.Forms.Label();
            this.RangeLabel = new System.Windows.Forms.Label();
            this.ModifyButton = new System.Windows.Forms.Button();
            this.SplitBox = new System.Windows.Forms.SplitContainer();
            this.GraphSplitBox = new System.Windows.Forms.SplitContainer();
            this.GraphBox = new ScottPlot.FormsPlot();
            this.DataTable = new System.Windows.Forms.DataGridView();
            this.NCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.XColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.YColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DetailsTB = new System.Windows.Forms.TextBox();
            this.ViewerTS = new System.Windows.Forms.ToolStrip();
            this.SaveButton = new System.Windows.Forms.ToolStripButton();
            this.LoadButton = new System.Windows.Forms.ToolStripButton();
            this.CompareButton = new System.Windows.Forms.ToolStripButton();
            this.LedImageList = new System.Windows.Forms.ImageList(this.components);
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.TableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitBox)).BeginInit();
            this.SplitBox.Panel1.SuspendLayout();
            this.SplitBox.Panel2.SuspendLayout();
            this.SplitBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GraphSplitBox)).BeginInit();
            this.GraphSplitBox.Panel1.SuspendLayout();
            this.GraphSplitBox.Panel2.SuspendLayout();
            this.GraphSplitBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataTable)).BeginInit();
            this.ViewerTS.SuspendLayout();
            this.SuspendLayout();
            // 
            // TableLayout
            // 
            this.TableLayout.ColumnCount = 2;
            this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 128F));
            this.TableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.TableLayout.Controls.Add(this.ValueLabel, 0, 2);
            this.TableLayout.Controls.Add(this.NameLabel, 0, 0);
            this.TableLayout.Controls.Add(this.RangeLabel, 0, 1);
            this.TableLayout.Controls.Add(this.ModifyButton, 1, 2);
            this.TableLayout.Controls.Add(this.SplitBox, 0, 3);
            this.TableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayout.Location = new System.Drawing.Point(0, 27);
            this.TableLayout.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TableLayout.Name = "TableLayout";
            this.TableLayout.RowCount = 4;
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.TableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayout.Size = new System.Drawing.Size(559, 507);
            this.TableLayout.TabIndex = 0;
            // 
            // ValueLabel
            // 
            this.ValueLabel.AutoSize = true;
            this.ValueLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ValueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ValueLabel.Location = new System.Drawing.Point(4, 51);
            this.ValueLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ValueLabel.MinimumSize = new System.Drawing.Size(32, 48);
            this.ValueLabel.Name = "ValueLabel";
            this.ValueLabel.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ValueLabel.Size = new System.Drawing.Size(423, 48);
            this.ValueLabel.TabIndex = 7;
            this.ValueLabel.Text = "<value/default>";
            this.ValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TableLayout.SetColumnSpan(this.NameLabel, 2);
            this.NameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NameLabel.Location = new System.Drawing.Point(4, 0);
            this.NameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.NameLabel.Size = new System.Drawing.Size(551, 34);
            this.NameLabel.TabIndex = 0;
            this.NameLabel.Text = "<param_name>";
            // 
            // RangeLabel
            // 
            this.RangeLabel.AutoSize = true;
            this.TableLayout.SetColumnSpan(this.RangeLabel, 2);
            this.RangeLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RangeLabel.Location = new System.Drawing.Point(4, 34);
            this.RangeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.RangeLabel.Name = "RangeLabel";
            this.RangeLabel.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.RangeLabel.Size = new System.Drawing.Size(551, 17);
            this.RangeLabel.TabIndex = 1;
            this.RangeLabel.Text = "<range>";
            // 
            // ModifyButton
            // 
            this.ModifyButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ModifyButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ModifyButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ModifyButton.Location = new System.Drawing.Point(435, 55);
            this.ModifyButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ModifyButton.Name = "ModifyButton";
            this.ModifyButton.Size = new System.Drawing.Size(120, 40);
            this.ModifyButton.TabIndex = 0;
            this.ModifyButton.Text = "&Modify";
            this.ModifyButton.UseVisualStyleBackColor = true;
            this.ModifyButton.Click += new System.EventHandler(this.ModifyButton_Click);
            // 
            // SplitBox
            // 
            this.TableLayout.SetColumnSpan(this.SplitBox, 2);
            this.SplitBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplitBox.Location = new System.Drawing.Point(0, 99);
            this.SplitBox.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.SplitBox.Name = "SplitBox";
            this.SplitBox.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // SplitBox.Panel1
            // 
            this.SplitBox.Panel1.Controls.Add(this.GraphSplitBox);
            // 
            // SplitBox.Panel2
            // 
            this.SplitBox.Panel2.Controls.Add(this.DetailsTB);
            this.SplitBox.Size = new System.Drawing.Size(559, 408);
            this.SplitBox.SplitterDistance = 248;
            this.SplitBox.SplitterWidth = 5;
            this.SplitBox.TabIndex = 4;
            // 
            // GraphSplitBox
            // 
            this.GraphSplitBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.GraphSplitBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GraphSplitBox.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.GraphSplitBox.Location = new System.Drawing.Point(0, 0);
            this.GraphSplitBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.GraphSplitBox.Name = "GraphSplitBox";
            // 
            // GraphSplitBox.Panel1
            // 
            this.GraphSplitBox.Panel1.Controls.Add(this.GraphBox);
            // 
            // GraphSplitBox.Panel2
            // 
            this.GraphSplitBox.Panel2.Controls.Add(this.DataTable);
            this.GraphSplitBox.Size = new System.Drawing.Size(559, 248);
            this.GraphSplitBox.SplitterDistance = 438;
            this.GraphSplitBox.SplitterWidth = 5;
            this.GraphSplitBox.TabIndex = 0;
            // 
            // GraphBox
            // 
            this.GraphBox.BackColor = System.Drawing.Color.Transparent;
            this.GraphBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GraphBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.GraphBox.Location = new System.Drawing.Point(0, 0);
            this.GraphBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.GraphBox.Name = "GraphBox";
            this.GraphBox.Size = new System.Drawing.Size(434, 244);
            this.GraphBox.TabIndex = 0;
            // 
            // DataTable
            // 
            this.DataTable.AllowUserToAddRows = false;
            this.DataTable.AllowUserToDeleteRows = false;
            this.DataTable.AllowUserToResizeRows = false;
            this.DataTable.BackgroundColor = System.Drawing.SystemColors.Window;
            this.DataTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DataTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NCol,
            this.XColumn,
            this.YColumn});
            this.DataTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataTable.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.DataTable.Location = new System.Drawing.Point(0, 0);
            this.DataTable.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.DataTable.MultiSelect = false;
            this.DataTable.Name = "DataTable";
            this.DataTable.RowHeadersVisible = false;
            this.DataTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.DataTable.Size = new System.Drawing.Size(112, 244);
            this.DataTable.TabIndex = 0;
            this.DataTable.TabStop = false;
            this.DataTable.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataTable_CellDoubleClick);
            // 
            // NCol
            // 
            this.NCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.NCol.DefaultCellStyle = dataGridViewCellStyle1;
            this.NCol.HeaderText = "";
            this.NCol.MinimumWidth = 24;
            this.NCol.Name = "NCol";
            this.NCol.ReadOnly = true;
            this.NCol.Width = 24;
            // 
            // XColumn
            // 
            this.XColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.XColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.XColumn.HeaderText = "";
            this.XColumn.MinimumWidth = 48;
            this.XColumn.Name = "XColumn";
            this.XColumn.ReadOnly = true;
            this.XColumn.Width = 48;
            // 
            // YColumn
            // 
            this.YColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.YColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.YColumn.HeaderText = "";
            this.YColumn.MinimumWidth = 24;
            this.YColumn.Name = "YColumn";
            this.YColumn.ReadOnly = true;
            // 
            // DetailsTB
            // 
            this.DetailsTB.BackColor = System.Drawing.SystemColors.Control;
            this.DetailsTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DetailsTB.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DetailsTB.Location = new System.Drawing.Point(0, 0);
            this.DetailsTB.MinimumSize = new System.Drawing.Size(20, 20);
            this.DetailsTB.Multiline = true;
            this.DetailsTB.Name = "DetailsTB";
            this.DetailsTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DetailsTB.Size = new System.Drawing.Size(559, 155);
            this.DetailsTB.TabIndex = 1;
            this.DetailsTB.TabStop = false;
            // 
            // ViewerTS
            // 
            this.ViewerTS.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ViewerTS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SaveButton,
            this.LoadButton,
            this.CompareButton});
            this.ViewerTS.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.ViewerTS.Location = new System.Drawing.Point(0, 0);
            this.ViewerTS.Name = "ViewerTS";
            this.ViewerTS.Size = new System.Drawing.Size(559, 27);
            this.ViewerTS.TabIndex = 3;
            this.ViewerTS.Text = "toolStrip1";
            // 
            // SaveButton
            // 
            this.SaveButton.Image = global::Norlania.Properties.Resources.Save;
            this.SaveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(92, 24);
            this.SaveButton.Text = "&Save Param";
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // LoadButton
            // 
            this.LoadButton.AccessibleRole = System.Windows.Forms.AccessibleRole.HotkeyField;
            this.LoadButton.Image = global::Norlania.Properties.Resources.Open;
            this.LoadButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.LoadButton.Name = "LoadButton";
            this.LoadButton.Size = new System.Drawing.Size(94, 24);
            this.LoadButton.Text = "&Load Param";
            this.LoadButton.Click += new System.EventHandler(this.LoadButton_Click);
            // 
            // CompareButton
            // 
            this.CompareButton.Image = global::Norlania.Properties.Resources.Copy;
            this.CompareButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.CompareButton.Name = "CompareButton";
            this.CompareButton.Size = new System.Drawing.Size(89, 24);
            this.CompareButton.Text = "Compare...";
            this.CompareButton.Click += new System.EventHandler(this.CompareButton_Click);
            // 
            // LedImageList
            // 
            this.LedImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("LedImageList.ImageStream")));
            this.LedImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.LedImageList.Images.SetKeyName(0, "Led_off.png");
            this.LedImageList.Images.SetKeyName(1, "Led_on.png");
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Interval = 250;
            // 
            // ParViewer2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TableLayout);
            this.Controls.Add(this.ViewerTS);
            this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.Name = "ParViewer2";
            this.Size = new System.Drawing.Size(559, 534);
            this.TableLayout.ResumeLayout(false);
            this.TableLayout.PerformLayout();
            this.SplitBox.Panel1.ResumeLayout(false);
            this.SplitBox.Panel2.ResumeLayout(false);
            this.SplitBox.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitBox)).EndInit();
            this.SplitBox.ResumeLayout(false);
            this.GraphSplitBox.Panel1.ResumeLayout(false);
            this.GraphSplitBox.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GraphSplitBox)).EndInit();
            this.GraphSplitBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataTable)).EndInit();
            this.ViewerTS.ResumeLayout(false);
            this.ViewerTS.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        }

    }
