/*
 * Runs one target's trace scope. It sends the channel and trigger setup to the target over a ComV3
 * link, starts and stops capture, downloads the captured byte buffer block by block, decodes it
 * into per-channel samples and pushes them to a TracingScope for plotting. Toolbar handlers only
 * set request flags; PollStatus, which takes the current link as an argument, acts on those flags
 * and on the target's reported tracing status, and the exchanges with the target run from there. A
 * static owner table indexed by target lets only one control at a time run and download a trace on
 * a target. The same sample arrays feed the channel table, XML workspace load and save, and the
 * CSV, script and PNG exports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Norlania.Com;
using Norlania.Properties;
using ScottPlot;

public class TracingControl : UserControl
{
    /// <summary>
    /// TraceSets is built from the first task deadline of this target's settings before InitGui
    /// runs, because InitGui reads the sample time, channel count and trigger channel from it.
    /// target_n also indexes the static owner table, which has eight slots.
    /// </summary>
    public TracingControl(AppSettings settings, Target.Network net, int target_n, List<DataSetting>[] vars)
    {
        // Child controls that set no font of their own inherit this one.
        this.Font = SystemFonts.MessageBoxFont;

        InitializeComponent();
        Dock = DockStyle.Fill;

        this.AppSets = settings;
        this.Net = net;
        this.TargetN = target_n;
        this.Variables = vars;

        TraceSets = new TracingSettings(AppSets.Targets[TargetN].TaskDeadlines[0]);

        InitGui();
    }

    /// <summary>
    /// True while this control holds its target's owner slot. The slot is set when a start
    /// succeeds, and PollStatus also sets it just before a start attempt. PollStatus clears it when
    /// tracing stops, ends, fails or settings change, or when there is no link.
    /// </summary>
    public bool TraceInProgress()
    {
        return TraceOwner[TargetN] == this;
    }

    #region tracing
    ReplyResult SetupTracing(ComV3 com)
    {
        // With no channels there is nothing to capture, so the target is not contacted.
        if (TraceSets.ChNumber == 0)
        {
            return ReplyResult.ERROR_TRACINGSETUP_VALUES;
        }

        ReplyResult outcome;
        // Eight slots are sent whatever ChNumber is, and sizes and addresses are filled slot by
        // slot.
        uint[] addresses = new uint[8];
        ComV3.MemoryAccessSize[] sizes = new ComV3.MemoryAccessSize[8];

        for (int i=0; i<8; i++)
        {
            if (TraceSets.ChVars[i] != null)
            {
                DataSetting ds = TraceSets.ChVars[i];
                sizes[i] = Norlania.Target.Target.FieldMemorySize(ds.Field);
                // The first address that cannot be resolved ends setup and its result is returned.
                // Slots after it are not resolved.
                outcome = Net.Targets[TargetN].ResolveAddress(com, ds.Field, out addresses[i]);
                if (outcome != ReplyResult.OK)
                {
                    return outcome;
                }
            }
            else
            {
                // Empty slots get the all-ones address and keep the default size instead of a
                // resolved field.
                addresses[i] = 0xffffffff;
            }
        }

        // The user may have moved the pretrigger and trigger level on the scope, so they are
        // copied back into TraceSets before being sent.
        Scope.ActualizePretrigger();
        GetDataFromScope();

        int trigch = TraceSets.TrigCh;
        Symbol.Field fr = TraceSets.ChVars[trigch].Field;

        byte trigcond = (byte)TraceSets.TrigCondition;
        // The trigger comparison type comes from the trigger channel's field. Double or float
        // fields set the float flag, and signedness comes from the field itself rather than from
        // the channel's display mode.
        bool isfloat = (fr.GetCType() == Symbol.CTYPE.FT_DOUBLE) || (fr.GetCType() == Symbol.CTYPE.FT_FLOAT);
        // In 16-bit mode GetDataFromScope has already limited the pretrigger to ushort range, so
        // the ushort cast in the other branch keeps its value.
        if (AppSets.WorkingUse32bitTr)
        {
            outcome = Net.Targets[TargetN].TracingSetup32(com, trigcond, (byte)trigch, isfloat, fr.IsSigned(), sizes, TraceSets.Pretrigger, TraceSets.Decimation, addresses, TraceSets.TrigValue);
        }
        else
        {
            outcome = Net.Targets[TargetN].TracingSetup(com, trigcond, (byte)trigch, isfloat, fr.IsSigned(), sizes, (ushort)TraceSets.Pretrigger, TraceSets.Decimation, addresses, TraceSets.TrigValue);
        }

        return outcome;
    }

    /// <summary>
    /// Sends the setup and then the start command. Any failure is logged, shown in a message box
    /// and returns false without recording ownership. Setup and start sit in separate try blocks so
    /// the message names the step that failed.
    /// </summary>
    bool RequestStartTracing(ComV3 com)
    {
        // No link or no channels returns false without a message.
        if (com == null)
        {
            return false;
        }

        if (TraceSets.ChNumber < 1)
        {
            return false;
        }

        try
        {
            ReplyResult sot = SetupTracing(com);
            if (sot != ReplyResult.OK)
            {
                LOG.Error(string.Format("Tracing: setup error ({0})", sot));
                MessageBox.Show("Unable to setup tracing, aborting (" + sot.ToString() + ")", "Tracing error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            // Unchecking RUN raises RunButton_CheckedChanged, which clears the continuous request
            // and queues a stop for the next poll.
            RunButton.Checked = false;
            LOG.Error("Tracing: setup error", ex);
            MessageBox.Show("Unable to setup tracing, aborting (" + ex.Message + ")", "Tracing error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            UpdateGui();
            return false;
        }

        try
        {
            byte status = 0;
            ReplyResult soa = Net.Targets[TargetN].TracingCtr(com, 1, out status);
            if (soa != ReplyResult.OK)
            {
                LOG.Error(string.Format("Tracing: start error ({0})", soa));
                MessageBox.Show("Unable to start tracing, aborting (" + soa.ToString() + ")", "Tracing error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            LOG.Error("Tracing: start error", ex);
            RunButton.Checked = false;
            MessageBox.Show("Unable to start tracing, aborting", "Tracing error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            UpdateGui();
            return false;
        }

        // Ownership is recorded only after both setup and start succeed.
        TraceOwner[TargetN] = this;
        LOG.Info(string.Format("Tracing: started on {0}", System.DateTime.Now.ToString()));

        return true;
    }


    /// <summary>
    /// Opens the setup dialog on the current settings, and the dialog writes into TraceSets on OK.
    /// When GetSettings returns true, the old samples and end time are discarded and the scope is
    /// rebuilt with invalidation. Returns false only when the dialog is cancelled.
    /// </summary>
    bool RequestSetupTracing(ComV3 com)
    {
        // The pretrigger and trigger level are pulled from the scope first, so the dialog opens
        // with the values last shown.
        GetDataFromScope();
        var dlg = new TracingSetupDialog(AppSets, com, Net, TargetN, TraceSets, Variables);
        if (dlg.ShowDialog() == DialogResult.OK)
        {
            bool oth = dlg.GetSettings(TraceSets);
            if (oth)
            {
                this.SampleRaw = null;
                this.SampleData = null;
                this.LastTracingEnd = DateTime.MinValue;
            }
            SetDataToScope(oth);

            UpdateGui();

            // A viewer that saves trace data is marked dirty because the settings it would save
            // have changed.
            if ((DataViewer != null) && DataViewer.GetSaveTraceData())
            {
                DataViewer.SetDirty(true);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends the stop command only to a connected target. A disconnected target counts as stopped,
    /// and the method logs and returns true. A null link returns false before anything is logged.
    /// </summary>
    bool RequestStopTracing(ComV3 com)
    {
        Target.Target t = Net.Targets[TargetN];

        byte status = 0;
        ReplyResult s;

        if (com == null)
        {
            return false;
        }

        if (t.Connected)
        {
            try
            {
                s = t.TracingCtr(com, 2, out status);
                if (s != ReplyResult.OK)
                {
                    LOG.Error(string.Format("Tracing: stop error ({0})", s));
                    MessageBox.Show("Unable to stop tracing (" + s.ToString() + ")", "Tracing error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LOG.Error("Tracing: stop error", ex);
                MessageBox.Show("Unable to stop tracing", "Tracing error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateGui();
                return false;
            }
        }

        LOG.Info(string.Format("Tracing: stopped on {0}", System.DateTime.Now.ToString()));

        return true;
    }
    #endregion

    /// <summary>
    /// Drives the trace cycle from the flags set by the toolbar and from the tracing status in the
    /// target's StatusData. Requests are handled in a fixed order: setup, missing link, stop, then
    /// the status switch. Each of the first three ends the call, and a setup request is served even
    /// when com is null.
    /// </summary>
    public void PollStatus(ComV3 com)
    {
        if (TracingSetupReq)
        {
            TracingSetupReq = false;
            // A running trace is stopped and ownership released before the dialog opens.
            RequestStopTracing(com);
            TraceOwner[TargetN] = null;
            // RUN is unchecked during the dialog and restored afterwards. If it was on, unchecking
            // queues a stop and checking it again replaces the stop with a continuous request, so
            // capture restarts on a later poll with the new settings.
            bool b = RunButton.Checked;
            RunButton.Checked = false;
            RequestSetupTracing(com);
            RunButton.Checked = b;
            return;
        }

        // Without a link, the title is refreshed and ownership is dropped.
        if (com == null)
        {
            UpdateGui();
            TraceOwner[TargetN] = null;
            return;
        }

        if (TracingStopReq)
        {
            TracingStopReq = false;
            RequestStopTracing(com);
            TraceOwner[TargetN] = null;
            return;
        }

        // Application.DoEvents is called further down and can run pending events. A call that
        // arrives during them returns here instead of nesting.
        if (PollingInProgress == true)
        {
            return;
        }

        PollingInProgress = true;

        TargetStatus2Data.TracingStatusType tst = Net.Targets[TargetN].StatusData.TracingStatus;

        switch (tst)
        {
            // In every state except DONE, a pending single or continuous request starts a new
            // trace. With neither pending, only the title is refreshed.
            case TargetStatus2Data.TracingStatusType.OFF:
            case TargetStatus2Data.TracingStatusType.ARMED:
            case TargetStatus2Data.TracingStatusType.WAIT_FOR_TRIGGER:
            case TargetStatus2Data.TracingStatusType.TRIGGERED:
                //if we already asked for tracing do not request again
                if (TracingSingleReq)
                {
                    TracingSingleReq = false;
                    // Ownership is claimed before the attempt and released if the attempt fails.
                    TraceOwner[TargetN] = this;
                    if (RequestStartTracing(com) == false)
                    {
                        TraceOwner[TargetN] = null;
                        break;
                    }

                    Application.DoEvents();
                }
                if (TracingContReq)
                {
                    TracingContReq = false;
                    TraceOwner[TargetN] = this;
                    if (RequestStartTracing(com) == false)
                    {
                        TraceOwner[TargetN] = null;
                        // A failed continuous start also turns RUN off, which queues a stop
                        // through RunButton_CheckedChanged.
                        RunButton.Checked = false;
                        break;
                    }
                    Application.DoEvents();
                }
                UpdateGui();
                break;

            // A finished capture is downloaded only by its owner, or when no control owns the
            // target. A capture owned by another control is left for that control.
            case TargetStatus2Data.TracingStatusType.DONE:
                Application.DoEvents();
                UpdateGui();

                TracingControl owner = TraceOwner[TargetN];
                if (owner == null || owner == this)
                {
                    if (TraceSets.ChNumber < 1)
                    {
                        // With no channels, a single request for one sample of one byte, marked as
                        // last, is made and its data is not decoded.
                        Net.Targets[TargetN].TracingDownload(com, 0, 1, 1, DownloadBuffer, true);
                    }
                    else
                    {
                        // Any abort left from before is cleared, so only a new abort during this
                        // download cancels it.
                        this.AbortDownloadReq = false;
                        this.LastTracingEnd = DateTime.Now;
                        LOG.Info(string.Format("Tracing: ended on {0}", this.LastTracingEnd));
                        // A failed or cancelled download releases ownership and sends a stop, and
                        // the scope keeps its previous samples.
                        if (DoDownload(com) == false)
                        {
                            TraceOwner[TargetN] = null;
                            RequestStopTracing(com);
                        }
                        else
                        {
                            TraceOwner[TargetN] = null;
                            Application.DoEvents();
                            // Decoding happens after ownership is released. The scope then
                            // receives the doubles, and autoscaled channels store their new limits
                            // in TraceSets so they are saved and reapplied with the settings.
                            ProcessData();
                            Scope.PushSamples(SampleData);

                            for (int i = 0; i < TraceSets.ChNumber; i++)
                            {
                                if (TraceSets.Autoscale[i])
                                {
                                    Scope.Autoscale(i);
                                    TraceSets.ChMin[i] = Scope.GetYMin(i);
                                    TraceSets.ChMax[i] = Scope.GetYMax(i);
                                }
                            }

                            if (DataViewer != null)
                            {
                                if (DataViewer.GetSaveTraceData())
                                {
                                    DataViewer.SetDirty(true);
                                }

                                // Autosave failures are ignored so the trace cycle continues.
                                if (DataViewer.GetSaveOnTraceDone())
                                {
                                    try
                                    {
                                        DataViewer.AutoSaveWorkspace();
                                    }
                                    catch
                                    {
                                        //if we cannot autosave we give up
                                    }
                                }
                            }

                            // In continuous mode the next capture starts right away from this
                            // poll.
                            if (RunButton.Checked)
                            {
                                RequestStartTracing(com);
                            }
                        }
                    }
                }
                break;
        }

        //re-enabled request forward
        PollingInProgress = false;
    }

    /// <summary>
    /// Sizes the byte buffer to the target's tracing buffer and the sample arrays to the number of
    /// whole samples it holds, reallocating only when a size changed. For example, a 4096-byte
    /// buffer with 6-byte samples gives nsmp = 682 and leaves 4 bytes unused. Reallocation discards
    /// earlier samples; otherwise the old arrays are reused and overwritten.
    /// </summary>
    private void SetupDownload(uint nch, uint samplesize)
    {
        uint bufsz = (uint)AppSets.Targets[TargetN].TracingBufferSize;
        uint nsmp = bufsz / samplesize;

        if ((DownloadBuffer == null) || (DownloadBuffer.Length != bufsz))
        {
            DownloadBuffer = new byte[bufsz];
        }

        // SampleRaw is reallocated together with SampleData, since only SampleData's shape is
        // checked.
        if ((SampleData == null) || (SampleData.GetLength(0) != nch) || (SampleData.GetLength(1) != nsmp))
        {
            SampleRaw = new object[nch, nsmp];
            SampleData = new double[nch, nsmp];
        }
    }

    /// <summary>
    /// Reads the whole trace buffer in blocks sized to one ComV3 transfer and shows progress in the
    /// parent's title. Returns true only when every block arrived. An error, a stop request or an
    /// abort ends it early with false.
    /// </summary>
    bool DoDownload(ComV3 com)
    {
        DateTime dstart = DateTime.Now;

        ReplyResult outcome;
        int total_bufsz = AppSets.Targets[TargetN].TracingBufferSize;
        uint ss = TraceSets.GetSampleByteSize();
        uint tot_samples = (uint)total_bufsz / ss;
        // block_size counts whole samples per transfer. With TracingNByte = 240 and 6-byte samples
        // it is 40.
        ushort block_size = (ushort)(com.TracingNByte / ss);

        string eprefix = "";

        if (Net.Targets.Length > 1)
        {
            eprefix = string.Format("{0}: ", Net.Targets[TargetN].Name);
        }

        SetupDownload(TraceSets.ChNumber, ss);


        // Serial links switch to the high speed for the transfer when the two speeds differ. The
        // normal speed is restored after the loop whatever the outcome, but a failed switch
        // returns before any download.
        if ((AppSets.SerialSpeed != AppSets.SerialHiSpeed) && com.IsSerial())
        {
            outcome = Net.ChangeBaudrate(com, AppSets.SerialHiSpeed);
            if (outcome != ReplyResult.OK)
            {
                MessageBox.Show(string.Format("Cannot setup high speed baudrate (error {0})", outcome), "Baudrate error");
                Parent.Text = eprefix + "Tracing ABORTED";
                return false;
            }
        }

        bool download_ok = true;
        DateTime last_upd = DateTime.Now;
        int last_p = -1;

        for (uint sm = 0; sm < tot_samples; )
        {
            bool is_last = false;
            // The final block is shrunk to what remains and flagged as last. With 682 samples and
            // blocks of 40, the request at sm = 680 asks for 2.
            if (sm + block_size >= tot_samples)
            {
                is_last = true;
                block_size = (ushort)(tot_samples - sm);
            }
            if (AppSets.WorkingUse32bitTr)
            {
                outcome = Net.Targets[TargetN].TracingDownload32(com, sm, block_size, ss, DownloadBuffer, is_last);
            }
            else
            {
                // The 16-bit variant takes the start index as ushort.
                outcome = Net.Targets[TargetN].TracingDownload(com, (ushort)sm, block_size, ss, DownloadBuffer, is_last);
            }

            if (outcome != ReplyResult.OK)
            {
                MessageBox.Show(string.Format("Sample download error {0}, aborting", outcome), "Sample download error");
                Parent.Text = eprefix + "Tracing ABORTED";
                download_ok = false;
                break;
            }

            // Progress is the share of samples before this block, so it stays below 100; at sm =
            // 680 of 682 it shows 99%. The title is rewritten only when the integer percentage
            // changes.
            int percentage = (int)((sm * 100) / tot_samples);
            if (percentage != last_p)
            {
                Parent.Text = eprefix + string.Format("Download {0}% ({1}/{2}byte)", percentage, sm * ss, tot_samples * ss);
            }
            last_p = percentage;

            // Pending events run at most every 250 ms. That is when STOP or Settings clicks can
            // set the flags checked just below.
            if ((DateTime.Now - last_upd).TotalMilliseconds >= 250)
            {
                Application.DoEvents();
                last_upd = DateTime.Now;
            }

            if (TracingStopReq || AbortDownloadReq)
            {
                AbortDownloadReq = false;
                download_ok = false;
                break;
            }

            sm += block_size;
        }

        // The normal serial speed is restored whether or not the download succeeded.
        if ((AppSets.SerialSpeed != AppSets.SerialHiSpeed) && com.IsSerial())
        {
            Net.ChangeBaudrate(com, AppSets.SerialSpeed);
        }

        if (download_ok)
        {
            var dend = DateTime.Now;
            var dt = dend - dstart;
            LOG.Info(string.Format("Tracing download completed ({0}ms)", (int)dt.TotalMilliseconds));
            return true;
        }
        return false;
    }

    /// <summary>
    /// converts bytestream into samples
    /// </summary>
    void ProcessData()
    {
        // Missing settings, buffer or arrays make decoding a no-op rather than an error.
        if (TraceSets == null)
        {
            return;
        }

        if (DownloadBuffer == null)
        {
            return;
        }

        if (SampleData == null)
        {
            return;
        }

        if (SampleRaw == null)
        {
            return;
        }

        // Samples are packed back to back, each holding the channels in slot order, with each
        // channel taking its field's byte size. i walks the bytes and nsmp counts samples. With a
        // 2-byte then a 4-byte channel, sample n's values start at i and i+2, and the next sample
        // starts at i+6.
        uint nch = TraceSets.ChNumber;
        int total_bufsz = AppSets.Targets[TargetN].TracingBufferSize;
        uint ss = TraceSets.GetSampleByteSize();

        uint i = 0;
        uint nsmp = 0;
        while (i < total_bufsz)
        {
            // A tail shorter than one sample ends decoding. For example, 4096 bytes of 6-byte
            // samples give 682 samples and leave 4 bytes unread.
            if (DownloadBuffer.Length - i < ss)
            {
                break;
            }

            for (uint ch = 0; ch < (int)nch; ch++)
            {
                DataSetting ds = TraceSets.ChVars[ch];
                if (ds != null)
                {
                    uint bytesize = ds.Field.GetByteSize();

                    object raw = null;

                    // Only 1, 2, 4 and 8-byte fields are decoded; any other size leaves raw null
                    // and throws below. For 4 and 8 bytes, a float or double field is converted as
                    // such before the signed display mode is looked at.
                    switch (bytesize)
                    {
                        case 1:
                            {
                                byte x = DownloadBuffer[i];

                                if (ds.DisplayModeSigned)
                                {
                                    raw = Binutils.S8FromU8(x);
                                }
                                else
                                {
                                    raw = x;
                                }
                                break;
                            }

                        case 2:
                            {
                                ushort x = Binutils.GetU16(DownloadBuffer, i, true);
                                if (ds.DisplayModeSigned)
                                {
                                    raw = Convert.ToInt16(Binutils.S16FromU16(x));
                                }
                                else
                                {
                                    raw = x;
                                }
                                break;
                            }

                        case 4:
                            {
                                uint x = Binutils.GetU32(DownloadBuffer, i, true);
                                if (ds.Field.GetCType() == Symbol.CTYPE.FT_FLOAT)
                                {
                                    raw = Binutils.U32ToFloat(x);
                                }
                                else if (ds.DisplayModeSigned)
                                {
                                    raw = Convert.ToInt32(Binutils.S32FromU32(x));
                                }
                                else
                                {
                                    raw = x;
                                }
                                break;
                            }

                        case 8:
                            {
                                ulong x = Binutils.GetU64(DownloadBuffer, i, true);
                                if (ds.Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
                                {
                                    raw = Binutils.U64ToDouble(x);
                                }
                                else if (ds.DisplayModeSigned)
                                {
                                    raw = Convert.ToInt64(Binutils.S64FromU64(x));
                                }
                                else
                                {
                                    raw = x;
                                }
                                break;
                            }
                    }

                    if (raw == null)
                    {
                        throw new Exception(string.Format("unknown bytesize {0}", bytesize));
                    }

                    // Values beyond the arrays' shape are decoded but not stored, so a buffer
                    // holding more samples than the arrays cannot overrun them.
                    if ((ch < SampleData.GetLength(0)) && (nsmp < SampleData.GetLength(1)))
                    {
                        SampleRaw[ch, nsmp] = raw;
                        SampleData[ch, nsmp] = ds.ConvertToDouble(raw);
                    }
                    i += bytesize;
                }
            }
            nsmp++;
        }
    }

    /// <summary>
    /// Creates the scope, places it left of the info label and channel table, and fills the table.
    /// It must run after TraceSets is set because it reads the sample time and channel count from
    /// it.
    /// </summary>
    void InitGui()
    {
        this.Scope = new TracingScope();
        // Moving a cursor refreshes the info label and the channel values.
        Scope.CursorChanged += (object o, EventArgs e) =>
        {
            UpdateGui();
        };
        Scope.SetTSample(TraceSets.TSampleBase, TraceSets.Decimation);
        Scope.RecomputeLayout(true);
        this.LastTracingEnd = DateTime.MinValue;
        Scope.TabIndex = 4;

        InfoTable.BackColor = Color.Black;
        InfoTable.Controls.Add(Scope, 0, 0);
        InfoTable.SetRowSpan(Scope, 2);
        InfoTable.SetColumnSpan(Scope, 1);

        InfoLabel.BackColor = Color.Black;
        InfoLabel.TextAlign = ContentAlignment.MiddleCenter;
        InfoLabel.Font = SystemFonts.StatusFont;

        ChTable.Font = SystemFonts.StatusFont;
        InitChTable();
        CursSingleButton.Checked = true;
        // Leaving the table clears its selection, which deselects the channel in the scope through
        // ChTable_SelectionChanged.
        ChTable.LostFocus += (object o, EventArgs e) =>
        {
            ChTable.ClearSelection();
        };
        UpdateGui();
    }

    /// <summary>
    /// Builds one row per configured channel, so the row index equals the channel index everywhere
    /// else in this class. The text cell starts empty and the checkbox starts on. Cells take the
    /// channel's scope color on black, inverted when selected, and only the checkbox is editable.
    /// </summary>
    void InitChTable()
    {
        object[] vals = new object[] { "", true };

        ChTable.Rows.Clear();
        for (int i = 0; i < TraceSets.ChNumber; i++)
        {

            int rowid = ChTable.Rows.Add(vals);
            Color c = Scope.ChColor[i];

            ChTable.Rows[rowid].Cells[0].Style.BackColor = Color.Black;
            ChTable.Rows[rowid].Cells[1].Style.BackColor = Color.Black;
            ChTable.Rows[rowid].Cells[0].Style.ForeColor = c;
            ChTable.Rows[rowid].Cells[1].Style.ForeColor = c;
            ChTable.Rows[rowid].Cells[0].Style.SelectionBackColor = c;
            ChTable.Rows[rowid].Cells[1].Style.SelectionBackColor = c;
            ChTable.Rows[rowid].Cells[0].Style.SelectionForeColor = Color.Black;
            ChTable.Rows[rowid].Cells[1].Style.SelectionForeColor = Color.Black;
            ChTable.Rows[rowid].Cells[0].ReadOnly = true;
            ChTable.Rows[rowid].Cells[1].ReadOnly = false;
        }
    }

    /// <summary>
    /// Unchecking RUN first may raise RunButton_CheckedChanged, which queues a stop. The flags set
    /// afterwards replace that with a single-shot request for the next poll.
    /// </summary>
    private void SingleButton_Click(object sender, EventArgs e)
    {
        RunButton.Checked = false;
        Application.DoEvents();
        TracingSingleReq = true;
        TracingStopReq = false;
        TracingContReq = false;
    }

    /// <summary>
    /// Clears RUN and queues a stop, which PollStatus sends before releasing ownership.
    /// </summary>
    private void StopTracing_Click(object sender, EventArgs e)
    {
        RunButton.Checked = false;
        Application.DoEvents();
        TracingSingleReq = false;
        TracingStopReq = true;
        TracingContReq = false;
    }

    /// <summary>
    /// Also fires when code changes Checked, as PollStatus and the error paths do. Checking queues
    /// continuous tracing; unchecking queues a stop, so turning RUN off stops the target on the
    /// next poll.
    /// </summary>
    private void RunButton_CheckedChanged(object sender, EventArgs e)
    {
        if (RunButton.Checked)
        {
            RunButton.ForeColor = Color.Red;
            TracingSingleReq = false;
            TracingContReq = true;
            TracingStopReq = false;
        }
        else
        {
            RunButton.ForeColor = SystemColors.ControlText;
            TracingSingleReq = false;
            TracingContReq = false;
            TracingStopReq = true;
        }
    }

    /// <summary>
    /// Opening the settings dialog is left to PollStatus. The abort flag also cancels a download
    /// running in DoDownload, which checks it after each block.
    /// </summary>
    private void ChannelsButton_Click(object sender, EventArgs e)
    {
        TracingSetupReq = true;
        AbortDownloadReq = true;
    }

    /// <summary>
    /// Refreshes the parent's title, the info label and the channel rows from current state. It
    /// does nothing until the control has a parent, since the title is the parent's Text.
    /// </summary>
    private void UpdateGui()
    {
        if (this.Parent == null)
        {
            return;
        }

        string prfx = "";

        // The target name prefixes the title only when the network has several targets.
        if (Net.Targets.Length > 1)
        {
            prfx = string.Format("{0}: ", Net.Targets[TargetN].Name);
        }

        if (!Net.Targets[TargetN].Connected)
        {
            prfx += "Tracing ** OFFLINE **";
        }
        else
        {
            var tst = Net.Targets[TargetN].StatusData.TracingStatus;
            // Live status is shown only to the owner. Other controls on the same target show
            // Tracing OFF even while a trace runs.
            if (TraceOwner[TargetN] != this)
            {
                prfx += "Tracing OFF";
            }
            else
            {
                switch (tst)
                {
                    case TargetStatus2Data.TracingStatusType.OFF:
                        prfx += "Tracing OFF";
                        break;

                    case TargetStatus2Data.TracingStatusType.ARMED:
                        prfx += "Tracing ARMED";
                        break;

                    case TargetStatus2Data.TracingStatusType.WAIT_FOR_TRIGGER:
                        prfx += "Tracing WAIT FOR TRIGGER";
                        break;

                    case TargetStatus2Data.TracingStatusType.TRIGGERED:
                        prfx += "Tracing TRIGGERED";
                        break;

                    case TargetStatus2Data.TracingStatusType.DONE:
                        prfx += "Tracing DOWNLOAD";
                        break;
                }
            }
        }


        if (Parent.Text != prfx)
        {
            Parent.Text = prfx;
        }

        if (!ChTable.Focused)
        {
            ChTable.ClearSelection();
        }

        InfoLabel.ForeColor = Scope.ChColor[TraceSets.TrigCh];


        int c1 = Scope.GetCursor1Sample();
        int c2 = Scope.GetCursor2Sample();

        // Cursor times are relative to the trigger, and int minus uint promotes to long so early
        // samples go negative. For example, TSampleBase 0.0001 s and decimation 4 give 0.0004 s
        // per sample; with pretrigger 100, a cursor at sample 150 reads 0.02 s and one at 50 reads
        // -0.02 s.
        double tsample = TraceSets.TSampleBase * TraceSets.Decimation;
        double ct1 = ((double)(c1 - TraceSets.Pretrigger)) * tsample;
        double ct2 = ((double)(c2 - TraceSets.Pretrigger)) * tsample;

        System.Text.StringBuilder bld = new System.Text.StringBuilder();

        //trigger value
        if (TraceSets.TrigCondition == TracingSettings.TriggerCondition.AUTO)
        {
            bld.AppendFormat("Trigger AUTO");
        }
        else
        {
            bld.AppendFormat("CH{0}:{1}", TraceSets.TrigCh + 1, TraceSets.TrigCondition);
        }

        bld.AppendFormat("\r\nx{0}:{1}/sample\r\n", TraceSets.Decimation, StrUtils.D2TimeLowRes(tsample));

        //single / double
        switch (Scope.GetCursorMode())
        {
            case TracingScope.CursorMode.Single:
                bld.AppendFormat("@{0}", StrUtils.D2Time(ct1));
                break;

            case TracingScope.CursorMode.Two_Sel1:
            case TracingScope.CursorMode.Two_Sel2:
                // With cursors at 150 and 400 in that example, Δ = 0.1 s and F = 10.00 Hz. Equal
                // cursors show F=inf instead of dividing by zero.
                double cd = Math.Abs(ct2 - ct1);
                bld.AppendFormat("CUR1@{0}\r\nCUR2@{1}\r\nΔ={2}", StrUtils.D2Time(ct1), StrUtils.D2Time(ct2), StrUtils.D2Time(cd));
                if (cd != 0)
                {
                    bld.AppendFormat(" (F={0:f2} Hz)", 1.0 / cd);
                }
                else
                {
                    bld.AppendFormat(" (F=inf)");
                }
                break;
        }

        // MinValue means no trace end is known, so no timestamp is shown.
        if (this.LastTracingEnd != DateTime.MinValue)
        {
            bld.AppendFormat("\r\n" + this.LastTracingEnd.ToString("yyyy/MMM/dd-HH:mm:ss"));
        }
        InfoLabel.Text = bld.ToString();


        for (int i = 0; i < TraceSets.ChNumber; i++)
        {
            DataSetting ds = TraceSets.ChVars[i];
            if (ds == null)
            {
                continue;
            }

            // Before any samples exist, rows show only the channel number and name. Afterwards
            // each row shows the raw values at the cursors and the scope's Y range converted back
            // into the channel's type.
            if (SampleRaw != null)
            {
                bld.Length = 0;
                bld.AppendFormat("{0}) {1}\r\n", i + 1, ds.VarName(Net.Targets.Length > 1));

                object vmin = ds.ConvertFromDouble(Scope.GetYMin(i));
                object vmax = ds.ConvertFromDouble(Scope.GetYMax(i));

                switch (Scope.GetCursorMode())
                {
                    case TracingScope.CursorMode.Single:
                        bld.AppendFormat(" Value={0}\r\n Range={1}:{2}",
                            ds.PrintValue(SampleRaw[i, c1]),
                            ds.PrintValue(vmin),
                            ds.PrintValue(vmax));
                        break;

                    case TracingScope.CursorMode.Two_Sel1:
                    case TracingScope.CursorMode.Two_Sel2:
                        bld.AppendFormat(" Value1={0}\r\n Value2={1}\r\n Range={2}:{3}",
                            ds.PrintValue(SampleRaw[i, c1]),
                            ds.PrintValue(SampleRaw[i, c2]),
                            ds.PrintValue(vmin),
                            ds.PrintValue(vmax));
                        break;
                }

                ChTable.Rows[i].Cells[0].Value = bld.ToString();
            }
            else
            {
                ChTable.Rows[i].Cells[0].Value = string.Format("CH{0}\r\n{1}", i + 1, ds.VarName(Net.Targets.Length > 1));
            }

        }

        if (this.Visible)
        {
            Application.DoEvents();
        }

        if (ChTable.ColumnCount > 1)
        {
            // Keeps the label at least as wide as the table's two columns plus 10 pixels, then
            // recomputes the scope layout for the new width.
            int off = ChTable.Columns[0].Width + ChTable.Columns[1].Width + 10;

            InfoLabel.MinimumSize = new Size(off, 0);
            Scope.RecomputeLayout(false);
        }
    }

    /// <summary>
    /// Commits a checkbox click at once so CellValueChanged fires without waiting for the cell to
    /// lose focus.
    /// </summary>
    private void ChTable_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.ColumnIndex == 1)
        {
            ChTable.EndEdit();
        }
    }

    /// <summary>
    /// Applies a checkbox change to the scope. The row index is the channel index because
    /// InitChTable adds rows in channel order.
    /// </summary>
    private void ChTable_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        if (e.ColumnIndex != 1)
        {
            return;
        }

        if (e.RowIndex < 0)
        {
            return;
        }

        uint ch = (uint)e.RowIndex;

        bool on = (bool)ChTable.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
        if (on)
        {
            LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, string.Format("Enabling CH{0}", ch));
        }
        else
        {
            LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, string.Format("Disabling CH{0}", ch));
        }
        Scope.SetChEnable(ch, on);
        Scope.RecomputeLayout(false);
    }

    /// <summary>
    /// Handles right clicks only. On the text column it opens the channel menu under the cell,
    /// titled with the zero-based row, and remembers that row for Auto range. On the checkbox
    /// column it toggles the channel.
    /// </summary>
    private void ChTable_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        if (e.RowIndex < 0)
        {
            return;
        }

        if (e.Button != MouseButtons.Right)
        {
            return;
        }

        if (e.ColumnIndex == 0)
        {
            this.ContextChannel = e.RowIndex;
            ChHeaderMI.Text = string.Format("Channel {0}", this.ContextChannel);
            Rectangle rect = ChTable.GetCellDisplayRectangle(0, e.RowIndex, true);
            Point pnt = new Point(0, rect.Bottom);
            ChContextMenu.Show(ChTable, pnt);
        }

        if (e.ColumnIndex == 1)
        {
            ToggleChEnable(e.RowIndex);
        }
    }

    /// <summary>
    /// Double-clicking a channel's text toggles its visibility as the checkbox does.
    /// </summary>
    private void ChTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0)
        {
            return;
        }

        if (e.ColumnIndex == 0)
        {
            ToggleChEnable(e.RowIndex);
        }
    }

    /// <summary>
    /// Flips the checkbox and commits it, which raises CellValueChanged and so updates the scope.
    /// </summary>
    private void ToggleChEnable(int ch)
    {
        DataGridViewCell cell = ChTable.Rows[ch].Cells[1];
        bool en = (bool)cell.Value;
        cell.Value = !en;
        ChTable.EndEdit();
    }

    /// <summary>
    /// Autoscales the channel picked in the context menu and stores the new limits in TraceSets, so
    /// they are saved with the settings and reapplied by SetDataToScope.
    /// </summary>
    private void autosizeToolStripMenuItem_Click(object sender, EventArgs e)
    {
        int ch = this.ContextChannel;

        Scope.Autoscale(ch);
        TraceSets.ChMin[ch] = Scope.GetYMin(ch);
        TraceSets.ChMax[ch] = Scope.GetYMax(ch);

        if ((DataViewer != null) && DataViewer.GetSaveTraceData())
        {
            DataViewer.SetDirty(true);
        }
    }

    /// <summary>
    /// The three cursor items act as a radio group: each click checks one item and unchecks the
    /// other two before changing the scope's mode.
    /// </summary>
    private void CursSingleButton_Click(object sender, EventArgs e)
    {
        CursSingleButton.Checked = true;
        CursDouble1Button.Checked = false;
        CursDouble2Button.Checked = false;
        Scope.SetCursorMode(TracingScope.CursorMode.Single);
        UpdateGui();
    }

    private void CursDouble1Button_Click(object sender, EventArgs e)
    {
        CursSingleButton.Checked = false;
        CursDouble1Button.Checked = true;
        CursDouble2Button.Checked = false;
        Scope.SetCursorMode(TracingScope.CursorMode.Two_Sel1);
        UpdateGui();
    }

    private void CursDouble2Button_Click(object sender, EventArgs e)
    {
        CursSingleButton.Checked = false;
        CursDouble1Button.Checked = false;
        CursDouble2Button.Checked = true;
        Scope.SetCursorMode(TracingScope.CursorMode.Two_Sel2);
        UpdateGui();
    }

    /// <summary>
    /// Clicking the split button's main part opens its menu instead of running an action.
    /// </summary>
    private void CursorSplit_ButtonClick(object sender, EventArgs e)
    {
        CursorSplit.ShowDropDown();
    }

    /// <summary>
    /// Maps the selected row to the scope's selected channel, or to -1 when nothing is selected. It
    /// is ignored while a workspace loads, because InitChTable rebuilds the rows then.
    /// </summary>
    private void ChTable_SelectionChanged(object sender, EventArgs e)
    {
        if (LoadingXml)
        {
            return;
        }

        var sel = ChTable.SelectedCells;
        if (sel != null && sel.Count > 0)
        {
            LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, string.Format("Tracing channels: selected {0}", sel[0].RowIndex));
            Scope.SetSelectedCh(sel[0].RowIndex);
        }
        else
        {
            LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, string.Format("Tracing channels: unselected"));
            Scope.SetSelectedCh(-1);
        }
    }

    /// <summary>
    /// Reads a trace written by SaveToXml, or an older layout with no Trace wrapper in which sample
    /// data is assumed present. Settings are loaded and applied to the scope before the data,
    /// because LoadDataFromXmlNode looks channels up in TraceSets. A data read error is logged and
    /// skipped so the settings stay loaded. The cursor menu is then synced to the mode the scope
    /// ended with.
    /// </summary>
    public void LoadFromXml(XmlReader r)
    {
        LoadingXml = true;

        bool new_format = false;
        bool hasdata = false;
        // The reader is stepped once to reach the first element.
        r.Read();
        if (r.Name == "Trace")
        {
            hasdata = bool.Parse(r.GetAttribute("SampleData"));
            new_format = true;
            r.Read();
        }
        else
        {
            hasdata = true;
        }

        this.TraceSets.LoadXml(r, this.Variables);

        this.SetDataToScope(true);

        try
        {
            if (hasdata)
            {
                LoadDataFromXmlNode(r);
            }

            if (new_format)
            {
                r.Read();   //</trace>
            }
        }
        catch (Exception e)
        {
            LOG.Warning("Unable to read data, skipping", e);
        }

        //make sure that cursor mode correct
        switch (Scope.GetCursorMode())
        {
            case TracingScope.CursorMode.Single:
                CursDouble1Button.Checked = false;
                CursDouble2Button.Checked = false;
                CursSingleButton.Checked = true;
                break;

            case TracingScope.CursorMode.Two_Sel1:
                CursSingleButton.Checked = false;
                CursDouble2Button.Checked = false;
                CursDouble1Button.Checked = true;
                break;

            case TracingScope.CursorMode.Two_Sel2:
                CursSingleButton.Checked = false;
                CursDouble1Button.Checked = false;
                CursDouble2Button.Checked = true;
                break;
        }

        UpdateGui();

        LoadingXml = false;
    }

    /// <summary>
    /// Writes a Trace element whose SampleData attribute tells LoadFromXml whether a TraceData
    /// child follows. Data is written only when requested and when the scope holds valid samples.
    /// Scope values are pulled into TraceSets first so the saved settings match the display.
    /// </summary>
    public void SaveToXml(XmlWriter w, bool save_data)
    {
        GetDataFromScope();
        bool sd = save_data && Scope.SamplesValid;

        w.WriteStartElement("Trace");
        w.WriteAttributeString("SampleData", sd.ToString());

        TraceSets.SaveXml(w);
        if (sd)
        {
            SaveDataToXmlNode(w);
        }
        w.WriteEndElement();
    }


    /// <summary>
    /// Mirrors the scope's sample validity, the same test SaveToXml uses.
    /// </summary>
    public bool DataValid
    {
        get
        {
            return Scope.SamplesValid;
        }
    }

    /// <summary>
    /// Reads a TraceData element as written by SaveDataToXmlNode and replaces the sample arrays
    /// with its declared shape. It then restores sample time, zoom, cursors and ranges on the
    /// scope. Attributes missing from older files fall back to full zoom, cursors at 0 and single
    /// cursor mode.
    /// </summary>
    public void LoadDataFromXmlNode(XmlReader r)
    {
        r.Read();

        if (r.Name != "TraceData")
        {
            throw new XmlException("Malformed xml, node is not Trace");
        }

        byte nch = byte.Parse(r.GetAttribute("NChannels"));
        uint nsmp = uint.Parse(r.GetAttribute("NSamples"));
        SampleRaw = new object[nch, nsmp];
        SampleData = new double[nch, nsmp];
        // Older files give one TSample, loaded as the base with decimation 1. When TSampleBase and
        // Decimation are present, they override it.
        if (r.GetAttribute("TSample") != null)
        {
            double tsample = StrUtils.ParseDouble(r.GetAttribute("TSample"));
            TraceSets.TSampleBase = tsample;  //just try to load it with some valid value
            TraceSets.Decimation = 1;
        }

        if (r.GetAttribute("TSampleBase") != null)
        {
            TraceSets.TSampleBase = StrUtils.ParseDouble(r.GetAttribute("TSampleBase"));
            TraceSets.Decimation = byte.Parse(r.GetAttribute("Decimation"));
        }

        uint fst = 0;
        uint lst = nsmp;

        uint cst1 = 0;
        uint cst2 = 0;
        TracingScope.CursorMode cur_mode = TracingScope.CursorMode.Single;

        if (r.GetAttribute("FirstDisplaySample") != null)
        {
            fst = uint.Parse(r.GetAttribute("FirstDisplaySample"));
            lst = uint.Parse(r.GetAttribute("LastDisplaySample"));

            // OvertrackSample marks the single-cursor layout; otherwise both cursors and the
            // cursor mode are read.
            if (r.GetAttribute("OvertrackSample") != null)
            {
                cst1 = uint.Parse(r.GetAttribute("OvertrackSample"));
            }
            else
            {
                cst1 = uint.Parse(r.GetAttribute("C1Sample"));
                cst2 = uint.Parse(r.GetAttribute("C2Sample"));
                cur_mode = (TracingScope.CursorMode)byte.Parse(r.GetAttribute("CMode"));
            }
        }

        if (r.GetAttribute("Time") != null)
        {
            // Time uses the same yyMMdd-HHmmss pattern that SaveDataToXmlNode writes. An
            // unparsable value leaves no end time.
            if (!DateTime.TryParseExact(r.GetAttribute("Time"), "yyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out this.LastTracingEnd))
            {
                this.LastTracingEnd = DateTime.MinValue;
            }
        }

        r.Read();

        for (int ch = 0; ch < nch; ch++)
        {
            DataSetting ds = TraceSets.ChVars[ch];
            if (ds == null)
            {
                LOG.Error(string.Format("Invalid data for CH{0}: variable missing", ch));
            }

            // When ChannelData carries a Ch attribute, it must equal the loop index. A mismatch
            // stops reading further channels and leaves their samples at the array defaults.
            if (r.AttributeCount > 0)
            {
                //xml version 3.5
                int readch = ch;
                string v = r.GetAttribute("Ch");
                if (v != null)
                {
                    readch = int.Parse(v);
                }
                if (ch != readch)
                {
                    LOG.Warning(string.Format("Channel data read out of sync, cannot read data"));
                    //go forward to avoid corrupting configuration settings
                    break;
                }
            }

            r.Read();
            uint sm = 0;
            // Exactly nsmp sample elements are read per channel. Empty text or a missing variable
            // stores 0.0 as the raw value and leaves the plotted value at 0.
            do
            {
                string txt = r.ReadElementContentAsString();
                if (ds != null && !string.IsNullOrEmpty(txt))
                {
                    object raw = ds.ParseValue(txt, true);
                    SampleRaw[ch, sm] = raw;
                    SampleData[ch, sm] = ds.ConvertToDouble(raw);
                }
                else
                {
                    SampleRaw[ch, sm] = (double)0.0;
                }
                sm++;
            } while (sm != nsmp);

            r.Read();   //</ChannelData>
        }
        // The scope is reconfigured after the samples are in place, and the Y ranges come from the
        // loaded settings.
        Scope.SetTSample(TraceSets.TSampleBase, TraceSets.Decimation);
        Scope.RecomputeLayout(true);
        Scope.PushSamples(SampleData);
        for (int ch = 0; ch < TraceSets.ChNumber; ch++)
        {
            Scope.SetYRange(ch, TraceSets.ChMin[ch], TraceSets.ChMax[ch]);
        }
        Scope.SetHZoom(fst, lst);
        Scope.SetCursor1Sample(cst1);
        Scope.SetCursor2Sample(cst2);
        Scope.SetCursorMode(cur_mode);
        Scope.RecomputeLayout(false);
    }

    /// <summary>
    /// Writes the scope's shape, sample time, zoom, cursors and end time as attributes. It then
    /// writes one ChannelData per scope channel, with each raw value printed by its DataSetting in
    /// the form LoadDataFromXmlNode parses back with ParseValue. A channel with no setting is
    /// skipped with a warning, and its Ch index is then absent from the sequence.
    /// </summary>
    public void SaveDataToXmlNode(XmlWriter w)
    {
        w.WriteStartElement("TraceData");
        //prepare scope settings for saving
        w.WriteAttributeString("NChannels", TraceSets.ChNumber.ToString());
        w.WriteAttributeString("NSamples", Scope.GetNSamples().ToString());
        // Sample time is formatted with StrUtils.UsNF rather than the current culture's number
        // format.
        w.WriteAttributeString("TSampleBase", Scope.GetTSampleBase().ToString(StrUtils.UsNF));
        w.WriteAttributeString("Decimation", Scope.GetDecimation().ToString());
        w.WriteAttributeString("FirstDisplaySample", Scope.GetFirstDisplaySample().ToString());
        w.WriteAttributeString("LastDisplaySample", Scope.GetLastDisplaySample().ToString());
        w.WriteAttributeString("C1Sample", Scope.GetCursor1Sample().ToString());
        w.WriteAttributeString("C2Sample", Scope.GetCursor2Sample().ToString());
        w.WriteAttributeString("CMode", ((byte)Scope.GetCursorMode()).ToString());
        // MinValue is written too when no trace has ended.
        w.WriteAttributeString("Time", this.LastTracingEnd.ToString("yyMMdd-HHmmss"));

        for (int ch = 0; ch < Scope.GetNChannel(); ch++)
        {
            DataSetting ds = TraceSets.ChVars[ch];
            if (ds == null)
            {
                //should never happen
                LOG.Warning(string.Format("Unable to find settings for channel {0}; check settings", ch + 1));
                continue;
            }

            w.WriteStartElement("ChannelData");
            w.WriteAttributeString("Ch", string.Format("{0}", ch));

            for (int i = 0; i < Scope.GetNSamples(); i++)
            {
                w.WriteElementString("sample", ds.PrintValue(SampleRaw[ch, i], true));
            }
            w.WriteEndElement();
        }
        w.WriteEndElement();
    }

    /// <summary>
    /// Copies what the user can change on the scope back into TraceSets. The pretrigger is limited
    /// to ushort range in 16-bit mode, so 70000 becomes 4464. The trigger level is converted into
    /// the trigger channel's type, and with no variable on that channel the previous trigger value
    /// is kept.
    /// </summary>
    void GetDataFromScope()
    {
        TraceSets.Pretrigger = AppSets.WorkingUse32bitTr ? (uint)Scope.GetPretrigger() : (ushort)Scope.GetPretrigger();

        int cch = TraceSets.TrigCh;
        DataSetting ds = TraceSets.ChVars[cch];
        if (ds != null)
        {
            TraceSets.TrigValue = ds.ConvertFromDouble(Scope.GetTriggerValue());
        }
    }

    /// <summary>
    /// Pushes TraceSets into the scope. With channels, the scope is resized to the buffer's whole
    /// samples only when the count or shape differ, and the trigger value is shown in the trigger
    /// channel's value mode. True also rebuilds the channel table and is passed on to
    /// RecomputeLayout. With no channels it shows one placeholder channel with range -1 to 1 and a
    /// zero trigger.
    /// </summary>
    void SetDataToScope(bool invalidate_samples)
    {
        Scope.SetPretrigger(TraceSets.Pretrigger);
        Scope.SetTSample(TraceSets.TSampleBase, TraceSets.Decimation);

        if (TraceSets.ChNumber > 0)
        {
            uint nsmp = (uint)(AppSets.Targets[TargetN].TracingBufferSize / TraceSets.GetSampleByteSize());

            if (Scope.GetNChannel() != TraceSets.ChNumber || Scope.GetNSamples() != nsmp)
            {
                Scope.SetNSamples(nsmp, TraceSets.ChNumber);
            }

            for (int i = 0; i < 8; i++)
            {
                Scope.SetYRange(i, TraceSets.ChMin[i], TraceSets.ChMax[i]);
            }

            // With no trigger variable the mode stays Unsigned, so the Fraction case below always
            // has a non-null ds.
            DataSetting ds = TraceSets.ChVars[TraceSets.TrigCh];
            TracingScope.ValueMode vmode = TracingScope.ValueMode.Unsigned;
            if (ds != null)
            {
                vmode = TracingScope.TranslateValueMode(ds.DisplayMode);
            }

            // Converting to double and back snaps a stored trigger to a value the channel's type
            // can hold.
            if ((ds != null) && (vmode != TracingScope.ValueMode.Fraction))
            {
                if (TraceSets.TrigValue != null)
                {
                    //align to bytsize
                    TraceSets.TrigValue = ds.ConvertFromDouble(ds.ConvertToDouble(TraceSets.TrigValue));
                }
            }

            Scope.SetTriggerValueMode(vmode);
            Scope.SetTrigChannel(TraceSets.TrigCh);
            // Integral truncates toward zero, so 2.9 becomes 2. Unsigned and Hex clamp NaN and
            // negatives to 0, so -3 becomes 0.
            switch (vmode)
            {
                case TracingScope.ValueMode.Fraction:
                    Scope.SetTriggerValue(ds.ConvertToDouble(TraceSets.TrigValue));
                    break;

                case TracingScope.ValueMode.Integral:
                    Scope.SetTriggerValue((long)(Convert.ToDouble(TraceSets.TrigValue)));
                    break;

                case TracingScope.ValueMode.Unsigned:
                case TracingScope.ValueMode.Hex:
                    double tri = Convert.ToDouble(TraceSets.TrigValue);
                    if (Double.IsNaN(tri) || tri < 0) tri = 0;
                    Scope.SetTriggerValue((ulong)(tri));
                    break;
            }

            if (invalidate_samples)
            {
                InitChTable();
            }

            // The first ChNumber channels follow their checkboxes, which exist only after
            // InitChTable has built that many rows. Unused slots are left enabled.
            for (int i = 0; i < 8; i++)
            {
                if (i < TraceSets.ChNumber)
                {
                    Scope.SetChEnable((uint)i, (bool)ChTable.Rows[i].Cells[1].Value);
                }
                else
                {
                    Scope.SetChEnable((uint)i, true);
                }
            }

            Scope.RecomputeLayout(invalidate_samples);
        }
        else
        {
            //inactive tracing
            uint nsmp = (uint)AppSets.Targets[TargetN].TracingBufferSize;

            // With no channels, the scope shows one channel with one sample per buffer byte.
            Scope.SetNSamples(nsmp, 1);

            Scope.SetYRange(0, -1.0, 1.0);

            Scope.SetTriggerValue(0.0);
            Scope.SetTriggerValueMode(TracingScope.ValueMode.Fraction);
            Scope.SetTrigChannel(0);

            Scope.SetTriggerValue(0.0);

            InitChTable();
            for (uint i = 0; i < 8; i++)
            {
                Scope.SetChEnable(i, true);
            }

            Scope.RecomputeLayout(true);
        }
    }

    /// <summary>
    /// Writes a header with the project, application version, the target name with its application
    /// release and CRC, and the export time. It then writes the sample table from
    /// SaveToCsv(TextWriter).
    /// </summary>
    public void SaveToCsv(string file)
    {
        TextWriter sw = new StreamWriter(file, false);
        sw.WriteLine("Project: " + AppSets.ProjectNames[0]);
        sw.WriteLine(AppSets.ProjectDescriptions[0] ?? "");
        sw.WriteLine("----");
        sw.WriteLine("INTERFACE: V" + Application.ProductVersion);
        Target.Target t = Net.Targets[TargetN];
        TargetConf2Data tconf = t.ConfData;
        sw.WriteLine("{0} - {1}.{2} (0x{3:x})", t.Name,
            tconf.AplRel, tconf.AplRepo, tconf.AplCrc);
        sw.WriteLine("Log created on {0}", DateTime.Now);
        sw.WriteLine();

        SaveToCsv(sw);
        sw.Close();
    }

    /// <summary>
    /// Semicolon separated; the first column is time from the trigger, then one column per channel.
    /// Values that are neither float nor double are printed as their channel shows them.
    /// </summary>
    public void SaveToCsv(TextWriter stream)
    {
        // Values come from the scope's doubles, not from SampleRaw.
        double[,] val = Scope.GetSamples();
        if (Scope.GetNChannel() == 0 || TraceSets.ChNumber == 0)
        {
            stream.WriteLine("no trace data");
            return;
        }

        stream.Write("time offset;");
        for (int ch = 0; ch < Scope.GetNChannel(); ch++)
        {
            stream.Write("{0};", TraceSets.ChVars[ch].Field.GetName());
        }
        stream.WriteLine();

        for (int i = 0; i < Scope.GetNSamples(); i++)
        {
            // Time is relative to the trigger, and int minus uint promotes to long so samples
            // before the trigger get negative times. For example, sample 0 with pretrigger 100 and
            // 1 ms per sample gives -0.1.
            double time = (i - TraceSets.Pretrigger) * Scope.GetTSample();
            stream.Write("{0:g10};", time);
            for (int ch = 0; ch < Scope.GetNChannel(); ch++)
            {
                if ((TraceSets.ChVars[ch].Field.GetCType() == Symbol.CTYPE.FT_FLOAT) || (TraceSets.ChVars[ch].Field.GetCType() == Symbol.CTYPE.FT_DOUBLE))
                {
                    stream.Write("{0:g10};", val[ch, i]);
                }
                else
                {
                    stream.Write("{0};", TraceSets.ChVars[ch].PrintValue(TraceSets.ChVars[ch].ConvertFromDouble(val[ch, i])));
                }
            }
            stream.WriteLine();
        }
        stream.WriteLine();
    }

    /// <summary>
    /// Wraps SaveToXml, with sample data, in a tab-indented TraceData root that carries the
    /// application version.
    /// </summary>
    private void SaveDataToXml(string fname)
    {
        var set = new XmlWriterSettings();
        set.Indent = true;
        set.IndentChars = "\t";
        XmlWriter w = XmlWriter.Create(fname, set);
        w.WriteStartElement("TraceData");
        w.WriteAttributeString("NorlaniaVersion", Application.ProductVersion.ToString());
        SaveToXml(w, true);
        w.WriteEndElement();
        w.Close();
    }

    /// <summary>
    /// Exports the trace as a MATLAB-style script. It writes comments with the target and channel
    /// names, scalars for sample time, counts and pretrigger, and a Time column shifted so the
    /// trigger is at zero. It then writes one column vector per configured channel and a plot with
    /// grid and legend. The thread culture is set to en-US while writing so numbers use a decimal
    /// point, and it is restored at the end.
    /// </summary>
    public void SaveToMFile(string fname)
    {
        System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture; // to restore later
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

        StreamWriter sw = File.CreateText(fname);

        sw.WriteLine("% NORLANIA {0} - exported realtime trace", Application.ProductVersion);
        sw.WriteLine("% {0}", Net.Targets[TargetN].Name);
        sw.WriteLine("% {0}", Net.Targets[TargetN].ConfData.ToString());
        sw.WriteLine("% {0}", DateTime.Now.ToLongDateString());

        sw.WriteLine("% Channels:");
        for (int i = 0; i < 8; i ++)
        {
            if (TraceSets.ChVars[i] != null)
            {
                if (TraceSets.ChVars[i].Field != null)
                {
                    sw.WriteLine("% Ch{0}:{1}", i + 1, TraceSets.ChVars[i].Field.GetName());
                }
            }
        }

        sw.WriteLine("% Sampling time, number of channels and number of samples for channel");
        // TSample is written as the product base*decimation for the script to evaluate.
        sw.WriteLine("TSample={0}*{1};", TraceSets.TSampleBase, TraceSets.Decimation);
        uint nchs = Scope.GetNChannel();
        int nsmps = (int)Scope.GetNSamples();
        sw.WriteLine("NChannel={0};", nchs);
        sw.WriteLine("NSamples={0};", nsmps);
        sw.WriteLine("NPretrigger={0};", TraceSets.Pretrigger);
        sw.WriteLine("Time=(0.0:TSample:TSample*(NSamples-1))';");
        sw.WriteLine("Time=Time-(NPretrigger*TSample)';");

        double[,] vals = Scope.GetSamples();

        vals = SampleData;

        // Vectors are filled from SampleData, the decoded or loaded doubles.
        if (vals != null)
        {
            // Only slots with a variable and a field get a vector, named by their one-based slot.
            // The plot and legend loops use the same test, so the names match.
            for (int ch = 0; ch < 8; ch++)
            {
                if ((TraceSets.ChVars[ch] != null) && (TraceSets.ChVars[ch].Field != null))
                {
                    sw.Write("SamplesCh{0}=[", ch + 1);

                    for (int i = 0; i < nsmps; i++)
                    {
                        sw.Write("{0:e16}", vals[ch, i]);
                        if (i != nsmps - 1)
                        {
                            sw.Write(",");
                        }
                        // A ... continuation follows every 100th value to keep script lines short.
                        if (i % 100 == 99)
                        {
                            sw.WriteLine(" ...");
                        }
                    }
                    sw.WriteLine("]';");
                }
            }
        }

        sw.WriteLine("figure(100);clf;");
        sw.Write("plot(Time,[");

        bool first = true;
        for (int ch = 0; ch < 8; ch++)
        {
            if ((TraceSets.ChVars[ch] != null) && (TraceSets.ChVars[ch].Field != null))
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sw.Write(", ");
                }

                sw.Write("SamplesCh{0}", ch + 1);
            }
        }
        sw.WriteLine("]);");
        sw.WriteLine("grid on;");
        sw.Write("legend(");

        first = true;
        for (int ch = 0; ch < 8; ch++)
        {
            if ((TraceSets.ChVars[ch] != null) && (TraceSets.ChVars[ch].Field != null))
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sw.Write(", ");
                }

                sw.Write("'CH{0}={1}'", ch + 1, TraceSets.ChVars[ch].Field.GetName());
            }
        }
        sw.WriteLine(");");

        sw.Close();
        System.Threading.Thread.CurrentThread.CurrentCulture = culture;
    }

    public void SaveToPng(string fname)
    {
        // The layout is recomputed before the control is captured to PNG.
        Scope.RecomputeLayout(false);
        ControlUtils.SaveToPng(this, fname);
    }

    /// <summary>
    /// Releases the designer components on an explicit dispose.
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

    private AppSettings AppSets;

    /// <summary>
    /// The setup dialog writes into this object. It holds the channel slots, trigger and timing
    /// used to configure the target and to decode and export samples.
    /// </summary>
    public TracingSettings TraceSets;
    private Target.Network Net;
    int TargetN;
    /// <summary>
    /// Request flags are set by UI handlers and consumed by PollStatus, which clears each one as it
    /// acts on it.
    /// </summary>
    private bool TracingStopReq;
    private bool TracingSingleReq;
    private bool TracingContReq;
    private bool TracingSetupReq;
    /// <summary>
    /// Holds the raw trace bytes, sized to the target's buffer by SetupDownload.
    /// </summary>
    private byte[] DownloadBuffer;
    /// <summary>
    /// Both arrays are indexed by channel and sample and share one shape. SampleRaw keeps typed
    /// values for display and XML; SampleData holds the doubles given to the scope.
    /// </summary>
    private object[,] SampleRaw;
    private double[,] SampleData;
    private TracingScope Scope;
    private List<DataSetting>[] Variables;

    /// <summary>
    /// Set while PollStatus is past its early returns, so nested calls return at once.
    /// </summary>
    private bool PollingInProgress;
    /// <summary>
    /// The row last right-clicked, used by the Auto range menu item.
    /// </summary>
    int ContextChannel = 0;

    /// <summary>
    /// Owner of each target's trace, indexed by TargetN and shared by all instances, so TargetN
    /// must be below 8. Null means no control owns that target.
    /// </summary>
    private static TracingControl[] TraceOwner = new TracingControl[8];

    /// <summary>
    /// Set during LoadFromXml to mute selection handling.
    /// </summary>
    private bool LoadingXml = false;


    /// <summary>
    /// Optional. When set, it is marked dirty on changes and can autosave after a trace.
    /// </summary>
    public DataViewer DataViewer;
    /// <summary>
    /// Set by the Settings button to cancel a download, and cleared when a download starts or is
    /// cancelled.
    /// </summary>
    private bool AbortDownloadReq;
    /// <summary>
    /// MinValue means no capture end is known.
    /// </summary>
    private DateTime LastTracingEnd = DateTime.MinValue;
    public uint DrawSampleCnt
    {
        get
        {
            return Scope.DrawSampleCnt;
        }
    }

    #region Windows_generated_code
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStrip TraceToolStrip;
    private ToolStripButton RunButton;
    private ToolStripButton SingleButton;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripButton ChannelsButton;
    private TableLayoutPanel MainTable;
    private TableLayoutPanel InfoTable;
    private DataGridView ChTable;
    private Label InfoLabel;
    private DataGridViewTextBoxColumn ChColumn;
    private DataGridViewCheckBoxColumn ShowCol;
    private ToolStripButton StopTracing;
    private ContextMenuStrip ChContextMenu;
    private ToolStripMenuItem autosizeToolStripMenuItem;
    private ToolStripMenuItem ChHeaderMI;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripSplitButton CursorSplit;
    private ToolStripMenuItem CursSingleButton;
    private ToolStripMenuItem CursDouble1Button;
    private ToolStripMenuItem CursDouble2Button;

    /// <summary>
    /// Builds the toolbar, channel table, info label and context menu, and wires their events to
    /// the handlers above. The RUN, Single, STOP and Settings items only set request flags.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        this.TraceToolStrip = new System.Windows.Forms.ToolStrip();
        this.RunButton = new System.Windows.Forms.ToolStripButton();
        this.SingleButton = new System.Windows.Forms.ToolStripButton();
        this.StopTracing = new System.Windows.Forms.ToolStripButton();
        this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        this.ChannelsButton = new System.Windows.Forms.ToolStripButton();
        this.CursorSplit = new System.Windows.Forms.ToolStripSplitButton();
        this.CursSingleButton = new System.Windows.Forms.ToolStripMenuItem();
        this.CursDouble1Button = new System.Windows.Forms.ToolStripMenuItem();
        this.CursDouble2Button = new System.Windows.Forms.ToolStripMenuItem();
        this.MainTable = new System.Windows.Forms.TableLayoutPanel();
        this.InfoTable = new System.Windows.Forms.TableLayoutPanel();
        this.ChTable = new System.Windows.Forms.DataGridView();
        this.ChColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ShowCol = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.InfoLabel = new System.Windows.Forms.Label();
        this.ChContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.ChHeaderMI = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.autosizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.TraceToolStrip.SuspendLayout();
        this.MainTable.SuspendLayout();
        this.InfoTable.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ChTable)).BeginInit();
        this.ChContextMenu.SuspendLayout();
        this.SuspendLayout();
        // 
        // TraceToolStrip
        // 
        this.TraceToolStrip.CanOverflow = false;
        this.TraceToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.TraceToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
        this.TraceToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RunButton,
            this.SingleButton,
            this.StopTracing,
            this.toolStripSeparator3,
            this.ChannelsButton,
            this.CursorSplit});
        this.TraceToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
        this.TraceToolStrip.Location = new System.Drawing.Point(0, 0);
        this.TraceToolStrip.Name = "TraceToolStrip";
        this.TraceToolStrip.Size = new System.Drawing.Size(443, 64);
        this.TraceToolStrip.TabIndex = 0;
        this.TraceToolStrip.TabStop = true;
        this.TraceToolStrip.Text = "toolStrip1";
        // 
        // RunButton
        // 
        this.RunButton.CheckOnClick = true;
        this.RunButton.Image = global::Norlania.Properties.Resources.Refresh2;
        this.RunButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.RunButton.Name = "RunButton";
        this.RunButton.Size = new System.Drawing.Size(74, 29);
        this.RunButton.Text = "&RUN";
        this.RunButton.CheckedChanged += new System.EventHandler(this.RunButton_CheckedChanged);
        // 
        // SingleButton
        // 
        this.SingleButton.Image = global::Norlania.Properties.Resources.Play;
        this.SingleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.SingleButton.Name = "SingleButton";
        this.SingleButton.Size = new System.Drawing.Size(88, 29);
        this.SingleButton.Text = "&Single";
        this.SingleButton.Click += new System.EventHandler(this.SingleButton_Click);
        // 
        // StopTracing
        // 
        this.StopTracing.Image = global::Norlania.Properties.Resources.Stop;
        this.StopTracing.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.StopTracing.Name = "StopTracing";
        this.StopTracing.Size = new System.Drawing.Size(80, 29);
        this.StopTracing.Text = "STOP";
        this.StopTracing.Click += new System.EventHandler(this.StopTracing_Click);
        // 
        // toolStripSeparator3
        // 
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new System.Drawing.Size(6, 23);
        // 
        // ChannelsButton
        // 
        this.ChannelsButton.Image = global::Norlania.Properties.Resources.Settings;
        this.ChannelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.ChannelsButton.Name = "ChannelsButton";
        this.ChannelsButton.Size = new System.Drawing.Size(103, 29);
        this.ChannelsButton.Text = "Se&ttings";
        this.ChannelsButton.Click += new System.EventHandler(this.ChannelsButton_Click);
        // 
        // CursorSplit
        // 
        this.CursorSplit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CursSingleButton,
            this.CursDouble1Button,
            this.CursDouble2Button});
        this.CursorSplit.Image = global::Norlania.Properties.Resources.Cursor_small;
        this.CursorSplit.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.CursorSplit.Name = "CursorSplit";
        this.CursorSplit.Size = new System.Drawing.Size(107, 29);
        this.CursorSplit.Text = "C&ursor";
        this.CursorSplit.ButtonClick += new System.EventHandler(this.CursorSplit_ButtonClick);
        // 
        // CursSingleButton
        // 
        this.CursSingleButton.CheckOnClick = true;
        this.CursSingleButton.Name = "CursSingleButton";
        this.CursSingleButton.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.ShiftKey | System.Windows.Forms.Keys.Space)
                    | System.Windows.Forms.Keys.Control)));
        this.CursSingleButton.Size = new System.Drawing.Size(341, 30);
        this.CursSingleButton.Text = "SINGLE";
        this.CursSingleButton.Click += new System.EventHandler(this.CursSingleButton_Click);
        // 
        // CursDouble1Button
        // 
        this.CursDouble1Button.CheckOnClick = true;
        this.CursDouble1Button.Name = "CursDouble1Button";
        this.CursDouble1Button.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.ShiftKey)
                    | System.Windows.Forms.Keys.Space)
                    | System.Windows.Forms.Keys.Control)));
        this.CursDouble1Button.Size = new System.Drawing.Size(341, 30);
        this.CursDouble1Button.Text = "DOUBLE - 1 Selected";
        this.CursDouble1Button.Click += new System.EventHandler(this.CursDouble1Button_Click);
        // 
        // CursDouble2Button
        // 
        this.CursDouble2Button.CheckOnClick = true;
        this.CursDouble2Button.Name = "CursDouble2Button";
        this.CursDouble2Button.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.ShiftKey)
                    | System.Windows.Forms.Keys.Space)
                    | System.Windows.Forms.Keys.Control)));
        this.CursDouble2Button.Size = new System.Drawing.Size(341, 30);
        this.CursDouble2Button.Text = "DOUBLE - 2 Selected";
        this.CursDouble2Button.Click += new System.EventHandler(this.CursDouble2Button_Click);
        // 
        // MainTable
        // 
        this.MainTable.ColumnCount = 1;
        this.MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.MainTable.Controls.Add(this.InfoTable, 0, 2);
        this.MainTable.Controls.Add(this.TraceToolStrip, 0, 0);
        this.MainTable.Dock = System.Windows.Forms.DockStyle.Fill;
        this.MainTable.Location = new System.Drawing.Point(0, 0);
        this.MainTable.Margin = new System.Windows.Forms.Padding(0);
        this.MainTable.Name = "MainTable";
        this.MainTable.RowCount = 3;
        this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
        this.MainTable.Size = new System.Drawing.Size(443, 373);
        this.MainTable.TabIndex = 7;
        // 
        // InfoTable
        // 
        this.InfoTable.AutoSize = true;
        this.InfoTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.InfoTable.ColumnCount = 2;
        this.InfoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.InfoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.InfoTable.Controls.Add(this.ChTable, 1, 1);
        this.InfoTable.Controls.Add(this.InfoLabel, 1, 0);
        this.InfoTable.Dock = System.Windows.Forms.DockStyle.Fill;
        this.InfoTable.Location = new System.Drawing.Point(0, 64);
        this.InfoTable.Margin = new System.Windows.Forms.Padding(0);
        this.InfoTable.Name = "InfoTable";
        this.InfoTable.RowCount = 2;
        this.InfoTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.InfoTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.InfoTable.Size = new System.Drawing.Size(443, 309);
        this.InfoTable.TabIndex = 1;
        this.InfoTable.TabStop = true;
        // 
        // ChTable
        // 
        this.ChTable.AllowUserToAddRows = false;
        this.ChTable.AllowUserToDeleteRows = false;
        this.ChTable.AllowUserToResizeColumns = false;
        this.ChTable.AllowUserToResizeRows = false;
        this.ChTable.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
        this.ChTable.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
        this.ChTable.BackgroundColor = System.Drawing.Color.Black;
        this.ChTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.ChTable.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
        this.ChTable.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
        this.ChTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.ChTable.ColumnHeadersVisible = false;
        this.ChTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ChColumn,
            this.ShowCol});
        this.ChTable.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ChTable.Location = new System.Drawing.Point(363, 23);
        this.ChTable.Margin = new System.Windows.Forms.Padding(0);
        this.ChTable.MultiSelect = false;
        this.ChTable.Name = "ChTable";
        this.ChTable.RowHeadersVisible = false;
        this.ChTable.RowHeadersWidth = 4;
        this.ChTable.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
        this.ChTable.ScrollBars = System.Windows.Forms.ScrollBars.None;
        this.ChTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.ChTable.ShowCellErrors = false;
        this.ChTable.ShowCellToolTips = false;
        this.ChTable.ShowEditingIcon = false;
        this.ChTable.ShowRowErrors = false;
        this.ChTable.Size = new System.Drawing.Size(80, 286);
        this.ChTable.TabIndex = 10;
        this.ChTable.TabStop = false;
        this.ChTable.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellContentClick);
        this.ChTable.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellDoubleClick);
        this.ChTable.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ChTable_CellMouseClick);
        this.ChTable.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellValueChanged);
        this.ChTable.SelectionChanged += new System.EventHandler(this.ChTable_SelectionChanged);
        // 
        // ChColumn
        // 
        this.ChColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
        dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.ChColumn.DefaultCellStyle = dataGridViewCellStyle2;
        this.ChColumn.HeaderText = "";
        this.ChColumn.MinimumWidth = 20;
        this.ChColumn.Name = "ChColumn";
        this.ChColumn.ReadOnly = true;
        this.ChColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ChColumn.Width = 20;
        // 
        // ShowCol
        // 
        this.ShowCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
        this.ShowCol.HeaderText = "";
        this.ShowCol.MinimumWidth = 16;
        this.ShowCol.Name = "ShowCol";
        this.ShowCol.Width = 16;
        // 
        // InfoLabel
        // 
        this.InfoLabel.AutoSize = true;
        this.InfoLabel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.InfoLabel.Location = new System.Drawing.Point(363, 0);
        this.InfoLabel.Margin = new System.Windows.Forms.Padding(0);
        this.InfoLabel.Name = "InfoLabel";
        this.InfoLabel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
        this.InfoLabel.Size = new System.Drawing.Size(80, 23);
        this.InfoLabel.TabIndex = 1;
        this.InfoLabel.Text = "infos";
        // 
        // ChContextMenu
        // 
        this.ChContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
        this.ChContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ChHeaderMI,
            this.toolStripSeparator2,
            this.autosizeToolStripMenuItem});
        this.ChContextMenu.Name = "ChContextMenu";
        this.ChContextMenu.Size = new System.Drawing.Size(179, 70);
        this.ChContextMenu.Text = "Channel";
        // 
        // ChHeaderMI
        // 
        this.ChHeaderMI.Enabled = false;
        this.ChHeaderMI.Name = "ChHeaderMI";
        this.ChHeaderMI.Size = new System.Drawing.Size(178, 30);
        this.ChHeaderMI.Text = "Channel X";
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(175, 6);
        // 
        // autosizeToolStripMenuItem
        // 
        this.autosizeToolStripMenuItem.Name = "autosizeToolStripMenuItem";
        this.autosizeToolStripMenuItem.Size = new System.Drawing.Size(178, 30);
        this.autosizeToolStripMenuItem.Text = "Auto range";
        this.autosizeToolStripMenuItem.Click += new System.EventHandler(this.autosizeToolStripMenuItem_Click);
        // 
        // TracingControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.MainTable);
        this.Margin = new System.Windows.Forms.Padding(4);
        this.MaximumSize = new System.Drawing.Size(5461, 5041);
        this.MinimumSize = new System.Drawing.Size(413, 246);
        this.Name = "TracingControl";
        this.Size = new System.Drawing.Size(443, 373);
        this.TraceToolStrip.ResumeLayout(false);
        this.TraceToolStrip.PerformLayout();
        this.MainTable.ResumeLayout(false);
        this.MainTable.PerformLayout();
        this.InfoTable.ResumeLayout(false);
        this.InfoTable.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ChTable)).EndInit();
        this.ChContextMenu.ResumeLayout(false);
        this.ResumeLayout(false);

    }
    #endregion
}
