/*
 * Draws multichannel sample records as a stepped oscilloscope view, with a time grid measured from
 * the trigger point, draggable trigger-level and pretrigger markers, and one or two read cursors.
 * Output is kept in three bitmaps: the background (frame, grid, time labels, view slider), the
 * traces and the tools overlay. Painting stacks them with white treated as transparent, so the two
 * upper layers are cleared to white before each redraw. InvalidateWithBg rebuilds all three
 * layers, while cursor moves and drags redraw only the tools layer. Callers load data with
 * PushSamples, set ranges and timing with the setters, and then call RecomputeLayout, since most
 * setters only store values. Sample indices map to pixels through DXData and values through the
 * per-channel DYData, which SetHZoom, SetYRange and SetNSamples keep in step with the view.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

/// <summary>
/// Questo controllo effettua il disegno dela grafico degli ADC, posizione del trigger
/// del memory PRE e del cursore di lettura dei dati.
/// </summary>
public class TracingScope : UserControl {
    /// <summary>
    /// Shared by every instance; DrawBackBitmap sets its dash style to solid each time before
    /// drawing the plot frame with it.
    /// </summary>
    private static Pen LinePen = new Pen(SystemPens.Control.Color);
    /// <summary>
    /// Font for tick labels, zero markers and cursor badges; its height also sets the band left
    /// under the plot for time labels in ComputeLayoutValues.
    /// </summary>
    private static Font InfoFont = new Font("Tahoma", 8);

    /// <summary>
    /// Single uses cursor 1 only. In the two-cursor modes the suffix names the cursor that the left
    /// button and the arrow keys move, while the right button moves the other one.
    /// </summary>
    public enum CursorMode { Single = 0, Two_Sel1 = 1, Two_Sel2 = 2 };
    /// <summary>
    /// Selects how DrawTriggerValueExtended prints the trigger level: G6 decimal, floored signed
    /// integer, floored unsigned integer or floored hexadecimal.
    /// </summary>
    public enum ValueMode { Fraction = 0, Integral = 1, Unsigned = 2, Hex = 3 };

    /// <summary>
    /// Raised after a mouse click or key press moves a cursor; SetCursor1Sample and
    /// SetCursor2Sample do not raise it.
    /// </summary>
    public event EventHandler CursorChanged;
    private void OnCursorChanged() {
        CursorChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Margin in pixels between the control edge and BoundRect on the left, right and top sides.
    /// </summary>
    private const int SCOPE_SPACING = 8;
    private const int TRIG_POINTER_SIZE = 10;	// trigger value pointer size

    private const int INFO_CROSS_SIZE = 4;
    private const int GRID_Y_DIVISION = 10;
    /// <summary>
    /// Pixels of plot width per requested time division: BoundRect.Width / 100 is the division
    /// count given to GraphUtils.GridDivision, the lower limit on the zoomed-in width, and the
    /// spacing of the zero rulers.
    /// </summary>
    private const int GRID_X_MIN_PIXEL = 100;
    private const int INFO_BAND_SPACING = 2;
    /// <summary>
    /// Each major time division is split into this many minor ticks in DrawBackBitmap, but only
    /// when one such step is longer than two sample periods.
    /// </summary>
    private const int GRID_TIME_MAJOR_DIV = 5;	//grid time subdivisions
    private const int GRID_TIME_MINOR_DIV = 2;	//grid time subdivisions
    private const int GRID_MINOR_MAJOR_RATIO = 5;	//ratio among major and minor grid time subdivisions

    private const float TRACE_WIDTH_NORMAL = 1.0f;		//trace width
    private const float TRACE_WIDTH_SELECTED = 3.0f;	// selected trace width

    /// <summary>
    /// Sets the length of the per-channel arrays YMin, YMax, DYData and ChEnable.
    /// </summary>
    private const int MAX_CHANNELS = 8; //ADC channels

    //trace colors and brushes
    public Color[] ChColor = { Color.Yellow, Color.Aqua, Color.Violet, Color.Green,
		Color.CornflowerBlue, Color.Orange, Color.Beige, Color.Red};
    /// <summary>
    /// Built by RefreshColors with one entry per color and indexed by channel number; ChPensSel
    /// holds the thicker pens used for the selected channel.
    /// </summary>
    public Pen[] ChPens;
    public Pen[] ChPensSel;
    public Brush[] ChBrushes;

    /// <summary>
    /// Color key that turns pure white pixels transparent when the trace and tool layers are drawn
    /// over the background in RtScope_Paint.
    /// </summary>
    ImageAttributes ImageAttr;


    //service graphic buffers
    Bitmap BackBitmap;
    /// <summary>
    /// Trace layer. Only the BoundRect area is cleared to white before each DrawSamples pass.
    /// </summary>
    Bitmap PointBitmap;
    /// <summary>
    /// Overlay for the markers, zero rulers and cursors. DrawTools clears the whole bitmap to white
    /// each time it runs.
    /// </summary>
    Bitmap ToolBitmap;
    /// <summary>
    /// Each Graphics is bound to the bitmap of the same name and is replaced along with it in
    /// ComputeLayoutValues.
    /// </summary>
    Graphics BackBitmapGraphics;
    Graphics PointBitmapGraphics;
    Graphics ToolBitmapGraphics;

    //layout resolution
    Rectangle BoundRect;
    /// <summary>
    /// Pixels per value unit for each channel, BoundRect.Height / (YMax - YMin); for example a
    /// height of 400 with range -1..+1 gives 200.
    /// </summary>
    double[] DYData = new double[MAX_CHANNELS];		//interband DY step
    /// <summary>
    /// Pixels per sample, BoundRect.Width / (LastDisplaySample - FirstDisplaySample - 1), so sample
    /// LastDisplaySample - 1 lands on the right edge; a width of 1000 with view 0..1001 gives 1.0.
    /// </summary>
    double DXData;					//interline DX step

    //trigger setting
    int TriggerChannel;
    /// <summary>
    /// Trigger level in the units of channel TriggerChannel, set by dragging the trigger pointer or
    /// by SetTriggerValue.
    /// </summary>
    double TriggerValue;
    /// <summary>
    /// Set in MouseDown when the press falls inside TriggerValueBox and cleared in MouseUp; while
    /// it is set, MouseMove tracks the level.
    /// </summary>
    bool TriggerValueDrag;
    /// <summary>
    /// Set in MouseDown when the press falls inside PretriggerBox and the pointer is visible; while
    /// it is set, MouseMove moves the pending pretrigger position.
    /// </summary>
    bool PretriggerDrag;

    //sample selecting
    int CursorSample1;
    int CursorSample2;

    //sample count
    uint NSamples;
    /// <summary>
    /// The visible window runs from FirstDisplaySample up to LastDisplaySample, which is exclusive;
    /// SetHZoom checks both against NSamples.
    /// </summary>
    uint FirstDisplaySample;
    uint LastDisplaySample;

    //trace
    double TSample;		//time span between two conscutive samples
    uint NChannel;
    /// <summary>
    /// Allocated by SetNSamples as NChannel by NSamples and copied into by PushSamples.
    /// </summary>
    double[,] Samples;			//first dimension is the channel
    uint[] SamplesTime;
    /// <summary>
    /// Cleared by RecomputeLayout(true) and set by PushSamples. While it is clear, no traces or
    /// cursors are drawn and Autoscale returns at once.
    /// </summary>
    bool samplesValid;
    double[] YMin = new double[MAX_CHANNELS];		//YMin value foreach channel
    double[] YMax = new double[MAX_CHANNELS];		//YMax value foreach channel
    /// <summary>
    /// Per-channel visibility of traces, zero rulers and cursor ticks; the constructor and
    /// RecomputeLayout(true) set every entry back to true.
    /// </summary>
    bool[] ChEnable = new bool[MAX_CHANNELS];		//show more than one channel data
    /// <summary>
    /// -1 means no selection. The selected channel is drawn in a second pass with the thicker pen,
    /// so it lies over the other traces.
    /// </summary>
    int SelectedChannel = -1;

    //drawing var helpers
    int PretriggerSamples;
    int NewPretriggerSamples;
    /// <summary>
    /// Time between major grid lines, as set by the last DrawBackBitmap call.
    /// </summary>
    double ComputedTimeDiv;
    /// <summary>
    /// Vertex arrays reused by DrawNewDataPointer for its top and bottom triangles.
    /// </summary>
    Point[] NewDataVertUpper = new Point[3];
    Point[] NewDataVertLower = new Point[3];
    /// <summary>
    /// Mouse cursor built from a resource bitmap; restored when a drag ends.
    /// </summary>
    Cursor Pointer;
    /// <summary>
    /// Incremented at the end of each DrawSamples pass that found valid samples, including a pass
    /// that logged an exception.
    /// </summary>
    uint _drawSampleCnt;

    public uint DrawSampleCnt {
        get {
            return _drawSampleCnt;
        }
    }

    //stored values
    uint Decimation;
    double TSampleBase;
    ValueMode TriggerValueMode;
    CursorMode CursMode;

    //display flags
    bool PretriggerVisible = true;
    bool TriggerVisible = true;
    /// <summary>
    /// When PretriggerVisible is false, trace steps that start at indices from SampleMaskStart
    /// through SampleMaskEnd are left undrawn, and a marker is drawn at SampleMaskStart.
    /// </summary>
    uint SampleMaskStart;	//informative start mask (end of write data)
    uint SampleMaskEnd;	//informative end mask (end of write data)
    /// <summary>
    /// Hit rectangles for MouseDown, refreshed each time the matching pointer is drawn; while the
    /// level is dragged, the trigger box grows to cover the full line and its label.
    /// </summary>
    Rectangle TriggerValueBox;
    Rectangle PretriggerBox;

    public bool SamplesValid {
        get { return samplesValid; }
    }

    public TracingScope() {
        // control setting
        this.Font = SystemFonts.MessageBoxFont;
        this.InitializeComponent();/* required for Windows Form Designer support */
        this.BackColor = SystemColors.ControlText;
        this.ForeColor = SystemColors.Control;

        this.DoubleBuffered = true;

        this.Dock = DockStyle.Fill;
        this.TabStop = true;
        this.Enabled = true;
        this.Visible = true;

        ImageAttr = new ImageAttributes();
        // White becomes transparent when the overlay layers are painted, so clearing a layer to
        // white erases it.
        ImageAttr.SetColorKey(Color.White, Color.White);
        RefreshColors(this.ChColor);
        // Sets BoundRect and, when the control already has a size, creates the bitmaps. The
        // presets below depend on both, because PushSamples draws into the trace layer.
        ComputeLayoutValues();

        Bitmap b = global::Norlania.Properties.Resources.Cross3;
        this.Pointer = new Cursor(b.GetHicon());
        this.Cursor = this.Pointer;

        #region preset values
        // PushSamples must come first: SetNSamples inside it sets NChannel, which SetYRange and
        // SetTrigChannel check against, and it resets every channel range to -1..+1. The defaults
        // are one channel of 2560 zero samples with time zero at sample 1280; at 1E-4 per sample
        // the axis spans -0.128 to +0.128.
        PushSamples(new double[1, 2560]);
        SetTSample(1E-4, 1);
        SetYRange(0, -1.0, +1.0);
        SetPretrigger(1280);
        SetTrigChannel(0);
        // The loop has an empty body; the increment step enables each of the MAX_CHANNELS entries
        // in turn.
        for(int i = 0; i < MAX_CHANNELS; this.ChEnable[i++] = true) ;
        #endregion
    }

    /// <summary>
    /// Rebuilds three drawing objects per color: a pen of width 1, a pen of width 3 for the
    /// selected channel, and a solid brush. The entries are indexed by channel.
    /// </summary>
    private void RefreshColors(Color[] ch_colors) {
        this.ChPens = new Pen[ch_colors.Length];
        this.ChPensSel = new Pen[ch_colors.Length];
        this.ChBrushes = new Brush[ch_colors.Length];
        for(int i = 0; i < ch_colors.Length; i++) {
            this.ChPens[i] = new Pen(this.ChColor[i], TRACE_WIDTH_NORMAL);
            this.ChPensSel[i] = new Pen(this.ChColor[i], TRACE_WIDTH_SELECTED);
            this.ChBrushes[i] = new SolidBrush(this.ChColor[i]);
        }
    }

    /// <summary>
    /// A resize rebuilds every layer; ComputeLayoutValues reallocates the bitmaps when their size
    /// no longer matches the control.
    /// </summary>
    private void RtScope_Resize(object sender, EventArgs e) {
        InvalidateWithBg();
    }

    /// <summary>
    /// Layers are not redrawn while the control is hidden (InvalidateWithBg checks Visible), so
    /// they are rebuilt when it becomes visible again.
    /// </summary>
    private void RtScope_VisibleChanged(object sender, EventArgs e) {
        if(Visible) InvalidateWithBg();
    }

    /// <summary>
    /// Copies only the clip rectangle of each layer, in order background, traces, tools; the last
    /// two go through ImageAttr so their white areas let the lower layers show through.
    /// </summary>
    private void RtScope_Paint(object sender, PaintEventArgs e) {
        #region graphics
        Rectangle cr = e.ClipRectangle;
        e.Graphics.DrawImage(this.BackBitmap, cr, cr, GraphicsUnit.Pixel);
        e.Graphics.DrawImage(this.PointBitmap, cr, cr.X, cr.Y, cr.Width, cr.Height, GraphicsUnit.Pixel, this.ImageAttr);
        e.Graphics.DrawImage(this.ToolBitmap, cr, cr.X, cr.Y, cr.Width, cr.Height, GraphicsUnit.Pixel, this.ImageAttr);
        e.Dispose();
        #endregion
    }

    /// <summary>
    /// A left press first hit-tests the trigger pointer, then the pretrigger pointer. Only when it
    /// hits neither does it move the active cursor to the clicked sample.
    /// </summary>
    private void RtScope_MouseDown(object sender, MouseEventArgs e) {
        if(e.Button == MouseButtons.Left) {
            if(this.TriggerValueBox.Contains(e.X, e.Y)) {
                this.TriggerValueDrag = true;
                return;
            }
            else if(this.PretriggerBox.Contains(e.X, e.Y) && this.PretriggerVisible) {
                this.PretriggerDrag = true;
                return;
            }
            this.UpdateCurs(e.X);
            this.DrawTools();
            this.Invalidate();
        }
        // The right button moves the non-active cursor in two-cursor modes and cursor 1 in Single
        // mode.
        if(e.Button == MouseButtons.Right) {
            this.UpdateOtherCurs(e.X);
            this.DrawTools();
            this.Invalidate();
        }
    }

    /// <summary>
    /// Ends either drag. The pretrigger value itself is not committed here; it stays pending in
    /// NewPretriggerSamples.
    /// </summary>
    private void RtScope_MouseUp(object sender, MouseEventArgs e) {
        if(this.TriggerValueDrag || this.PretriggerDrag) {
            if(this.PretriggerDrag) {
                // Redraws the background so that the solid pending-pretrigger line follows the
                // released position.
                this.DrawBackBitmap();
            }
            this.TriggerValueDrag = false;
            this.PretriggerDrag = false;
            this.Cursor = this.Pointer;
            InvalidateWithBg();
        }
    }

    /// <summary>
    /// Only acts during a drag. The pointer position is clamped to BoundRect before it is
    /// converted, so the trigger level stays inside the channel range and the pretrigger stays
    /// inside the visible samples.
    /// </summary>
    private void RtScope_MouseMove(object sender, MouseEventArgs e) {
        int tempX = e.X;
        int tempY = e.Y;

        if(this.TriggerValueDrag == true) {
            if(tempY < this.BoundRect.Y) {
                tempY = this.BoundRect.Y;
            }
            else if(tempY > this.BoundRect.Y + this.BoundRect.Height) {
                tempY = this.BoundRect.Y + this.BoundRect.Height;
            }
            // Converts the clamped y back to a value of the trigger channel; at the top edge this
            // gives YMax, at the bottom edge YMin.
            this.TriggerValue = this.PixelToOrdN(this.TriggerChannel, tempY);
            this.DrawTools();
            // Adds the full-width level line and its V= label, which DrawTools on its own does not
            // draw.
            this.DrawTriggerValueExtended(false);
            this.Invalidate();
            this.Cursor = Cursors.SizeNS;
        }
        else if(this.PretriggerDrag == true) {
            if(tempX < this.BoundRect.X) {
                tempX = this.BoundRect.X;
            }
            else if(tempX > this.BoundRect.X + this.BoundRect.Width) {
                tempX = this.BoundRect.X + this.BoundRect.Width;
            }
            // Only the pending value changes; PretriggerSamples and the time grid stay as they are
            // until ActualizePretrigger runs.
            this.NewPretriggerSamples = this.PixelToNData(tempX);
            this.DrawTools();
            this.Invalidate();
            this.Cursor = Cursors.SizeWE;
        }
    }

    /// <summary>
    /// Zooms only while Ctrl alone is held. A notch whose delta magnitude reaches the system
    /// scroll-lines setting zooms in or out, depending on its sign.
    /// </summary>
    private void RtScope_MouseWheel(object sender, MouseEventArgs e) {
        if(ModifierKeys == Keys.Control) {
            if(e.Delta >= SystemInformation.MouseWheelScrollLines) {
                this.ZoomIn();
            }
            if(e.Delta <= -SystemInformation.MouseWheelScrollLines) {
                this.ZoomOut();
            }
        }
    }

    /// <summary>
    /// Maps the x pixel to a sample and clamps it to 0..NSamples-2; with 2560 samples, a click past
    /// the right edge puts the cursor at 2558. It sets the cursor that CursMode marks as active.
    /// </summary>
    private void UpdateCurs(int x) {
        int cur;
        cur = PixelToNData(x);
        if(cur < 0) cur = 0;
        if(cur >= NSamples - 1) cur = (int)NSamples - 2;

        switch(CursMode) {
            case CursorMode.Single:
            case CursorMode.Two_Sel1:
                CursorSample1 = cur;
                break;
            case CursorMode.Two_Sel2:
                CursorSample2 = cur;
                break;
        }

        OnCursorChanged();
    }

    /// <summary>
    /// Same clamping as UpdateCurs, but it targets cursor 2 in Two_Sel1 mode and cursor 1 in both
    /// Single and Two_Sel2 modes.
    /// </summary>
    private void UpdateOtherCurs(int x) {
        int cur;
        cur = PixelToNData(x);
        if(cur < 0) cur = 0;
        if(cur >= NSamples - 1) cur = (int)NSamples - 2;

        switch(CursMode) {
            case CursorMode.Single:
                CursorSample1 = cur;
                break;
            case CursorMode.Two_Sel1:
                CursorSample2 = cur;
                break;
            case CursorMode.Two_Sel2:
                CursorSample1 = cur;
                break;
        }
        OnCursorChanged();
    }

    /// <summary>
    /// Arrow keys move the active cursor by one sample, or by a tenth of the view with Ctrl, and
    /// scroll the view when the cursor leaves it. Ctrl+Up and Ctrl+Down zoom; Ctrl+Home and
    /// Ctrl+End jump to either end of the record.
    /// </summary>
    private void RtScope_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
        // impedisco handle di questi tasti VEDI MICROSOFT HELP
        if(e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) {
            // Marking the arrows as input keys lets them reach this handler instead of being used
            // to move focus.
            e.IsInputKey = true;
        }
        bool move_cursor = false;
        bool move_view = false;
        bool cursor_changed = false;

        // Ctrl step is a tenth of the visible width, with a minimum of 10: a view of 0..2560 gives
        // 256, while a view of 0..50 gives 5, which is raised to 10.
        int base_offs = (int)Math.Round((LastDisplaySample - FirstDisplaySample) / 10.0);
        if(base_offs < 10) {
            base_offs = 10;
        }
        if(e.KeyCode == Keys.Left) {
            int tmp;

            if(CursMode == CursorMode.Two_Sel2) {
                tmp = CursorSample2;
            }
            else {
                tmp = CursorSample1;
            }

            // Modifiers must match exactly, so Shift or Alt with an arrow leaves tmp unchanged.
            if(e.Modifiers == 0) tmp--;
            if(e.Modifiers == Keys.Control) tmp -= base_offs;
            if(tmp < 0) tmp = 0;
            // When the cursor passes the left edge, the view shifts left by half its width; for
            // view 1000..2000 the new view is 500..1500.
            if(tmp < FirstDisplaySample) {
                int offs = (int)(LastDisplaySample - FirstDisplaySample) / 2;
                // Subtracting an int from a uint is done in long arithmetic, so this test can see
                // a negative result. It caps the shift so the view stops at sample 0.
                if(FirstDisplaySample - offs < 0) offs = (int)FirstDisplaySample;
                SetHZoom(FirstDisplaySample - (uint)offs, LastDisplaySample - (uint)offs);
                move_view = true;
            }
            else {
                move_cursor = true;
            }

            if(CursMode == CursorMode.Two_Sel2) {
                CursorSample2 = tmp;
            }
            else {
                CursorSample1 = tmp;
            }

            cursor_changed = true;
        }
        if(e.KeyCode == Keys.Right) {
            int tmp;

            if(CursMode == CursorMode.Two_Sel2) {
                tmp = CursorSample2;
            }
            else {
                tmp = CursorSample1;
            }

            if(e.Modifiers == 0) tmp++;
            if(e.Modifiers == Keys.Control) tmp += base_offs;
            if(tmp >= NSamples) tmp = (int)NSamples - 1;
            // When the cursor reaches the exclusive end, the view shifts right by half its width;
            // for NSamples 2560, view 0..1000 and cursor 999, a Right press gives 1000 and the
            // view becomes 500..1500.
            if(tmp >= LastDisplaySample) {
                int offs = (int)(LastDisplaySample - FirstDisplaySample) / 2;
                // Caps the shift so that LastDisplaySample does not exceed NSamples.
                if((LastDisplaySample + offs >= (NSamples)))
                    offs = (int)(NSamples - LastDisplaySample);
                SetHZoom(FirstDisplaySample + (uint)offs, LastDisplaySample + (uint)offs);
                move_view = true;
            }
            else {
                move_cursor = true;
            }

            if(CursMode == CursorMode.Two_Sel2) {
                CursorSample2 = tmp;
            }
            else {
                CursorSample1 = tmp;
            }

            cursor_changed = true;
        }
        if(e.KeyCode == Keys.Down && e.Modifiers == Keys.Control) {
            ZoomOut();
        }
        if(e.KeyCode == Keys.Up && e.Modifiers == Keys.Control) {
            ZoomIn();
        }
        if(e.KeyCode == Keys.Home && e.Modifiers == Keys.Control) {
            // d is the current width, passed as the exclusive end, so the view keeps its width and
            // starts at sample 0.
            uint f = 0, d = this.LastDisplaySample - this.FirstDisplaySample;
            if(CursMode == CursorMode.Two_Sel2) {
                CursorSample2 = 0;
            }
            else {
                CursorSample1 = 0;
            }
            SetHZoom(f, d);
            move_view = true;
            cursor_changed = true;
        }
        if(e.KeyCode == Keys.End && e.Modifiers == Keys.Control) {
            // The view keeps its width and ends at NSamples, while the active cursor moves to the
            // last sample.
            uint d = this.NSamples;
            uint f = this.NSamples - (this.LastDisplaySample - this.FirstDisplaySample);
            if(CursMode == CursorMode.Two_Sel2) {
                CursorSample2 = (int)this.NSamples - 1;
            }
            else {
                CursorSample1 = (int)this.NSamples - 1;
            }
            SetHZoom(f, d);
            move_view = true;
            cursor_changed = true;
        }
        // A cursor move inside the view redraws only the tools layer; a view change rebuilds all
        // layers, because the grid and traces shift too.
        if(move_cursor == true) {
            DrawTools(); this.Invalidate();
        }
        if(move_view == true) {
            this.InvalidateWithBg();
        }

        if(cursor_changed) OnCursorChanged();
    }

    /// <summary>
    /// Wires the mouse, key, paint, resize and visibility handlers to this control; the Cursor set
    /// here is later replaced by the constructor.
    /// </summary>
    private void InitializeComponent() {
        this.SuspendLayout();
        this.Cursor = Cursors.Default;
        this.Margin = new System.Windows.Forms.Padding(0);
        this.Name = "RtScope";
        this.Paint += new System.Windows.Forms.PaintEventHandler(this.RtScope_Paint);
        this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.RtScope_PreviewKeyDown);
        this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RtScope_MouseMove);
        this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RtScope_MouseDown);
        this.MouseWheel += new MouseEventHandler(RtScope_MouseWheel);

        this.Resize += new System.EventHandler(this.RtScope_Resize);
        this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RtScope_MouseUp);
        this.VisibleChanged += new EventHandler(RtScope_VisibleChanged);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Returns without changes while the control has zero size. Otherwise it sets BoundRect and
    /// recreates the three layers when their size differs from the control.
    /// </summary>
    private void ComputeLayoutValues() {
        #region internal values and buffers
        if(this.Height == 0 || this.Width == 0) {
            return;
        }

        int clientW;
        int clientH;

        clientW = this.ClientSize.Width;
        clientH = this.ClientSize.Height;

        this.MinimumSize = new Size(16, 16);
        if(clientW < 8) clientW = 8;
        // For a 1016-pixel client width, BoundRect spans x 8..1008 (width 1000); below it the
        // height leaves SCOPE_SPACING plus one InfoFont line for the time labels.
        BoundRect.X = SCOPE_SPACING;
        BoundRect.Y = SCOPE_SPACING;
        BoundRect.Width = clientW - BoundRect.X * 2;
        BoundRect.Height = clientH - BoundRect.Y - (SCOPE_SPACING + InfoFont.Height);

        // Bitmaps and their Graphics are disposed and rebuilt only on a size change, so ordinary
        // redraws reuse them.
        if(this.BackBitmap == null || this.BackBitmap.Width != this.Width || this.BackBitmap.Height != this.Height) {
            if(this.BackBitmap != null) this.BackBitmap.Dispose();
            if(this.BackBitmapGraphics != null) BackBitmapGraphics.Dispose();
            BackBitmap = new Bitmap(this.Width, this.Height);
            BackBitmapGraphics = Graphics.FromImage(BackBitmap);
            BackBitmapGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            BackBitmapGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            if(this.PointBitmap != null) this.PointBitmap.Dispose();
            if(this.PointBitmapGraphics != null) PointBitmapGraphics.Dispose();
            PointBitmap = new Bitmap(this.Width, this.Height);
            PointBitmapGraphics = Graphics.FromImage(PointBitmap);
            PointBitmapGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            PointBitmapGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            if(this.ToolBitmap != null) ToolBitmap.Dispose();
            if(this.ToolBitmapGraphics != null) ToolBitmapGraphics.Dispose();
            ToolBitmap = new Bitmap(this.Width, this.Height);
            ToolBitmapGraphics = Graphics.FromImage(ToolBitmap);
            ToolBitmapGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            ToolBitmapGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        }
        #endregion
    }

    /// <summary>
    /// Rebuilds the background layer: the scales, black fill, frame, pretrigger lines, view slider,
    /// time grid with labels, and horizontal grid lines.
    /// </summary>
    private void DrawBackBitmap() {
        Pen grid_pen = SystemPens.Control;
        // Cloned because the pens from SystemPens cannot be changed; the clone takes the dash
        // style and is disposed at the end.
        Pen setting_pen = (Pen)SystemPens.ControlDarkDark.Clone();
        setting_pen.DashStyle = DashStyle.Dash;

        double timeSpan = LastDisplaySample - FirstDisplaySample;
        // DXData and DYData are recomputed here on every full redraw, so trace and tool drawing
        // that follows uses the current zoom, ranges and BoundRect.
        DXData = BoundRect.Width / (double)(LastDisplaySample - FirstDisplaySample - 1);
        for(int i = 0; i < NChannel; i++) {
            DYData[i] = BoundRect.Height / (YMax[i] - YMin[i]);
        }

        BackBitmapGraphics.FillRectangle(Brushes.Black, 0, 0, BackBitmap.Width, BackBitmap.Height);

        LinePen.DashStyle = DashStyle.Solid;
        BackBitmapGraphics.DrawRectangle(LinePen, BoundRect);

        int xp;

        // get x pixel value for pretrigger
        xp = NDataToPixel(PretriggerSamples);
        // The committed pretrigger is drawn dashed and the pending one solid; the two lines
        // coincide unless a drag has moved the pending one.
        if(xp >= BoundRect.X && xp <= BoundRect.X + BoundRect.Width)
            BackBitmapGraphics.DrawLine(setting_pen, xp, BoundRect.Y, xp, BoundRect.Y + BoundRect.Height);
        xp = NDataToPixel(NewPretriggerSamples);
        if(xp >= BoundRect.X && xp <= BoundRect.X + BoundRect.Width)
            BackBitmapGraphics.DrawLine(SystemPens.Control, xp, BoundRect.Y, xp, BoundRect.Y + BoundRect.Height);

        // view slider
        int vsy, vsh, vsx, vsw;
        // The slider shows which part of the record is in view and is drawn only when zoomed; for
        // 2560 samples, view 640..1920 and width 1000, the bar starts at x 258 and is 500 pixels
        // wide.
        if(FirstDisplaySample > 0 || LastDisplaySample < NSamples) {
            vsy = BoundRect.Y;
            vsh = 3;
            BackBitmapGraphics.DrawRectangle(SystemPens.ControlDark, BoundRect.X, vsy, BoundRect.Width, vsh);
            vsx = (int)(BoundRect.X + Math.Round((double)FirstDisplaySample) / NSamples * BoundRect.Width);
            vsw = (int)Math.Round(((double)(LastDisplaySample - FirstDisplaySample) / (double)NSamples) * (double)BoundRect.Width);
            BackBitmapGraphics.DrawRectangle(SystemPens.ControlDark, vsx, vsy, vsw, vsh);
            BackBitmapGraphics.FillRectangle(SystemBrushes.ControlDark, vsx, vsy, vsw, vsh);
        }

        //compute grid time division
        double sc_asc_width, lapse;
        int n;

        // Visible time span in seconds; for example 2560 samples at 1E-4 give 0.256.
        sc_asc_width = timeSpan * TSample - 0;
        // GraphUtils.GridDivision receives the span, the number of divisions (one per 100 pixels
        // of width) and the sample period, and returns the major step.
        ComputedTimeDiv = GraphUtils.GridDivision(sc_asc_width, this.BoundRect.Width / GRID_X_MIN_PIXEL, TSample);

        #region Rework

        // Time of the first visible sample relative to the trigger; with first 0, pretrigger 1280
        // and TSample 1E-4 this is -0.128, and ex below is then +0.128.
        lapse = ((long)FirstDisplaySample - PretriggerSamples) * TSample;

        double ex = timeSpan * TSample + lapse;
        // sub-zero timescale
        n = 0;
        // Walks from 0 toward negative times. With lapse -0.128 and a step of 0.05, the floor is
        // -3, so n takes 0, -1, -2 and lines fall at -0.05 and -0.1. If the view starts after the
        // trigger, the loop does not run.
        while(n > Math.Floor(lapse / ComputedTimeDiv)) {
            double t = n * ComputedTimeDiv;
            xp = AscToPixel(t);
            if(xp >= BoundRect.X && xp <= BoundRect.X + BoundRect.Width) {
                // The label "0" is printed at time zero, but no line is drawn there.
                if(t != 0.0) {
                    // line
                    BackBitmapGraphics.DrawLine(setting_pen, xp, BoundRect.Y, xp, BoundRect.Y + BoundRect.Height - 5);
                    BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y, xp, BoundRect.Y + 5);
                    BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y + BoundRect.Height, xp, BoundRect.Y + BoundRect.Height - 5);
                }
                // text centered
                string tick_text = string.Format("{0:g}", t);
                int textLen = (int)(BackBitmapGraphics.MeasureString(tick_text, InfoFont).Width);
                BackBitmapGraphics.DrawString(tick_text, InfoFont, SystemBrushes.Control,
                    xp - textLen / 2, BoundRect.Y + BoundRect.Height);
            }

            // Minor ticks are drawn only when each fifth of a division spans more than two
            // samples; a step of 0.05 gives 0.01, which is more than 2E-4.
            if(ComputedTimeDiv / GRID_TIME_MAJOR_DIV > 2 * TSample) {
                for(double x = 0; x > -ComputedTimeDiv; x -= ComputedTimeDiv / GRID_TIME_MAJOR_DIV) {
                    // Stops minor ticks before the start of the visible time.
                    if(t + x <= lapse) break;
                    xp = AscToPixel(t + x);
                    if(xp >= BoundRect.X && xp <= BoundRect.X + BoundRect.Width) {
                        BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y, xp, BoundRect.Y + 2);
                        BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y + BoundRect.Height, xp, BoundRect.Y + BoundRect.Height - 2);
                    }
                }
            }
            n--;
        }

        // grid over zero
        n = 0;
        // Walks forward from 0 up to the ceiling of ex / step. Since only t > 0 is drawn, the zero
        // label printed by the first loop is not printed twice.
        while(n < Math.Ceiling(ex / ComputedTimeDiv)) {
            double t = n * ComputedTimeDiv;
            xp = AscToPixel(t);
            if(xp >= BoundRect.X && xp <= BoundRect.X + BoundRect.Width &&
                t > 0.0) {
                if(t != 0.0) {
                    // line
                    BackBitmapGraphics.DrawLine(setting_pen, xp, BoundRect.Y, xp, BoundRect.Y + BoundRect.Height - 5);
                    BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y, xp, BoundRect.Y + 5);
                    BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y + BoundRect.Height, xp, BoundRect.Y + BoundRect.Height - 5);
                }
                //cursor grid text
                string tick_text = string.Format("{0:g}", t);
                int textLen = (int)(BackBitmapGraphics.MeasureString(tick_text, InfoFont).Width);
                BackBitmapGraphics.DrawString(tick_text, InfoFont, SystemBrushes.Control,
                    xp - textLen / 2, BoundRect.Y + BoundRect.Height);
            }

            if(ComputedTimeDiv / GRID_TIME_MAJOR_DIV > 2 * TSample) {
                for(double x = 0; x < ComputedTimeDiv; x += ComputedTimeDiv / GRID_TIME_MAJOR_DIV) {
                    // Stops minor ticks at the end of the visible time.
                    if(t + x >= ex) break;
                    xp = AscToPixel(t + x);
                    if(xp >= BoundRect.X && xp <= BoundRect.X + BoundRect.Width) {
                        BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y, xp, BoundRect.Y + 2);
                        BackBitmapGraphics.DrawLine(grid_pen, xp, BoundRect.Y + BoundRect.Height, xp, BoundRect.Y + BoundRect.Height - 2);
                    }
                }
            }
            n++;
        }
        #endregion
        // vertical grid
        float hdiv = BoundRect.Height / (float)GRID_Y_DIVISION;

        for(int i = 1; i < GRID_Y_DIVISION; i++) {
            BackBitmapGraphics.DrawLine(setting_pen,
                BoundRect.X, BoundRect.Y + i * hdiv,
                BoundRect.X + BoundRect.Width, BoundRect.Y + i * hdiv);
        }
        setting_pen.Dispose();
    }

    /// <summary>
    /// Clamps value into min..max; for example SatInt(1200, 8, 1008) returns 1008.
    /// </summary>
    private int SatInt(int value, int min, int max) {
        if(value < min) return min; else if(value > max) return max;
        return value;
    }

    // calcolo singoli punti, ottimizzando tramite una storia di punti
    private void DrawSamples() {
        // The white fill makes the plot area transparent, so with invalid samples the layer shows
        // nothing.
        PointBitmapGraphics.FillRectangle(Brushes.White, BoundRect);
        if(!samplesValid) return;

        int xmin = BoundRect.X;
        int xmax = (BoundRect.X + BoundRect.Width);
        int ymin = BoundRect.Y;
        int ymax = (BoundRect.Y + BoundRect.Height);

        try {
            int xOld, yOld, xCurr, yCurr, yOldT, yCurrT, k, j;
            int first = (int)FirstDisplaySample;
            int last = (int)LastDisplaySample;

            // draw pretrigger data masking
            if(!PretriggerVisible && SampleMaskStart >= FirstDisplaySample && SampleMaskStart <= LastDisplaySample) {
                this.DrawNewDataPointer();
            }

            // variabili per storia
            int[] yOldij = new int[NChannel];

            // preleva i primi punti e carica in storie
            for(j = 0; j < NChannel; j++) {
                if(this.ChEnable[j]) {
                    if(this.SelectedChannel == -1 || this.SelectedChannel != j) {
                        yOldij[j] = SatInt(OrdNToPixel(j, Samples[j, first]), ymin, ymax);
                    }
                }
            }
            // Pixel positions are clamped to BoundRect, so samples outside the plot are drawn
            // along its edges.
            xOld = NDataToPixel(first);
            xOld = SatInt(xOld, xmin, xmax);

            #region First Part
            // k runs from first to last-2 and each step ends at sample k+1, so sample last-1 is
            // the last one drawn; with view 0..1001 and DXData 1.0, step k=5 ends at x 14.
            for(k = first; k < last - 1; k++) {
                xCurr = NDataToPixel(k + 1);
                xCurr = SatInt(xCurr, xmin, xmax);
                for(j = 0; j < NChannel; j++) {
                    if(this.ChEnable[j]) {
                        if(this.SelectedChannel == -1 || this.SelectedChannel != j) {
                            yOldT = yOldij[j];
                            yCurrT = SatInt(OrdNToPixel(j, Samples[j, k + 1]), ymin, ymax); //MIN e MAX contrllano l'uscita dei punti oltre i marginin eventualmente presenti
                            yOldij[j] = yCurrT;
                            // The masking window is skipped only when the pretrigger is hidden;
                            // samples before SampleMaskStart and after SampleMaskEnd are always
                            // drawn.
                            if(PretriggerVisible || (k < SampleMaskStart || k > SampleMaskEnd)) {
                                PointBitmapGraphics.DrawLine(ChPens[j], xOld, yOldT, xCurr, yOldT);
                                PointBitmapGraphics.DrawLine(ChPens[j], xCurr, yOldT, xCurr, yCurrT);
                            }
                        }
                    }
                }
                xOld = xCurr;
            }
            #endregion
            #region Second part (selected channel)
            // Second pass for the selected channel only, with its own history value and the
            // thicker pen; an out-of-range or disabled selection draws nothing here.
            j = this.SelectedChannel;
            if(j >= 0 && j < MAX_CHANNELS && this.ChEnable[j]) {
                yOldij[j] = SatInt(OrdNToPixel(j, Samples[j, first]), ymin, ymax);
                xOld = NDataToPixel(first);
                xOld = SatInt(xOld, xmin, xmax);

                for(k = first; k < last - 1; k++) {
                    xCurr = SatInt(NDataToPixel(k + 1), xmin, xmax);
                    yOldT = yOldij[j];
                    yCurrT = SatInt(OrdNToPixel(j, Samples[j, k + 1]), ymin, ymax); //MIN e MAX controllano l'uscita dei punti oltre i margini eventualmente presenti
                    yOldij[j] = yCurrT;
                    PointBitmapGraphics.DrawLine(this.ChPensSel[j], xOld, yOldT, xCurr, yOldT);
                    PointBitmapGraphics.DrawLine(this.ChPensSel[j], xCurr, yOldT, xCurr, yCurrT);
                    xOld = xCurr;
                }
            }
            #endregion
        }
        catch(Exception ex) {
            LOG.Error("Error repainting canvas ({0}, {1})", ex);
        }

        _drawSampleCnt++;
    }

    /// <summary>
    /// Rebuilds the tools layer: the black top band, the trigger and pretrigger pointers when
    /// visible, a zero ruler per enabled channel, and the cursor lines with a tick at each enabled
    /// channel's value.
    /// </summary>
    private void DrawTools() {
        ToolBitmapGraphics.FillRectangle(Brushes.White, 0, 0, ToolBitmap.Width, ToolBitmap.Height);

        // ORDN VALUE for 0
        ToolBitmapGraphics.DrawRectangle(Pens.Black, 0, 0, ToolBitmap.Width, BoundRect.Y - 1);
        ToolBitmapGraphics.FillRectangle(Brushes.Black, 0, 0, ToolBitmap.Width, BoundRect.Y - 1);

        // trigger pointer
        if(this.TriggerVisible) this.DrawTriggerValuePointer(false);
        // pretrigger pointer
        if(this.PretriggerVisible) this.DrawPretriggerPointer(false);

        // value rulers
        int X;
        SizeF tmp = ToolBitmapGraphics.MeasureString("0", InfoFont);
        Size textSize = new Size((int)Math.Ceiling(tmp.Width), (int)Math.Ceiling(tmp.Height));	// size of "0" string

        // horizontal space between ruler
        int inner_space = BoundRect.Width / GRID_X_MIN_PIXEL;
        if(inner_space < tmp.Width) inner_space = (int)tmp.Width;

        for(int i = 0; i < NChannel; i++) {
            if(this.ChEnable[i]) {
                int Y = OrdNToPixel(i, 0.0);
                // A ruler is drawn only when the channel's zero lies inside its range; OrdNToPixel
                // clamps, so a zero outside the range would otherwise appear on an edge.
                if(Y >= BoundRect.Y && Y <= BoundRect.Y + BoundRect.Height) {
                    X = BoundRect.X + i * inner_space * 2;
                    Rectangle textBox = new Rectangle(X + inner_space,
                        (int)Math.Floor(Y - tmp.Height / 2.0),
                        textSize.Width,
                        textSize.Height);

                    ToolBitmapGraphics.DrawRectangle(Pens.Black, textBox);
                    ToolBitmapGraphics.FillRectangle(Brushes.Black, textBox);
                    ToolBitmapGraphics.DrawString("0", InfoFont, ChBrushes[i], textBox.X, textBox.Y);
                    ToolBitmapGraphics.DrawLine(ChPens[i], X, Y, X + inner_space - 1, Y);
                    ToolBitmapGraphics.DrawLine(ChPens[i], X + inner_space / 2, Y - 1, X + inner_space - 1, Y - 1);
                    ToolBitmapGraphics.DrawLine(ChPens[i], X + inner_space / 2, Y + 1, X + inner_space - 1, Y + 1);
                }
            }
        }

        // cursor 1
        int x;
        Pen pen1N, pen1S;
        Pen red = (Pen)Pens.Red.Clone();
        red.DashStyle = DashStyle.DashDotDot;
        // The active cursor gets the solid red pen and the other one the dash-dot pen; in Single
        // mode both are solid.
        switch(this.CursMode) {
            case CursorMode.Single: pen1N = Pens.Red; pen1S = Pens.Red; break;
            case CursorMode.Two_Sel1: pen1N = Pens.Red; pen1S = red; break;
            case CursorMode.Two_Sel2: pen1N = red; pen1S = Pens.Red; break;
            default: throw new Exception("Unknown cursor type");
        }

        if(samplesValid) {
            x = NDataToPixel(CursorSample1);
            if(x >= BoundRect.X && x <= BoundRect.X + BoundRect.Width) {
                ToolBitmapGraphics.DrawLine(pen1N, x, BoundRect.Y, x, BoundRect.Height + BoundRect.Y);
                for(int y = 0; y < NChannel; y++) {
                    if(this.ChEnable[y]) {
                        // A short horizontal tick marks where each enabled trace crosses the
                        // cursor line.
                        int val = OrdNToPixel(y, this.Samples[y, CursorSample1]);
                        if(val >= BoundRect.Y && val <= BoundRect.Y + BoundRect.Height)
                            ToolBitmapGraphics.DrawLine(pen1N, x - 2, val, x + 2, val);
                    }
                }
                if(CursMode != CursorMode.Single) {
                    SizeF size = ToolBitmapGraphics.MeasureString("1", InfoFont);
                    float textLen = size.Width;

                    // In two-cursor modes, a red ellipse labeled "1" sits 5 pixels below the top
                    // of the plot, centered on the line.
                    int textHeightAbs = BoundRect.Y + 5;
                    Rectangle textBox = new Rectangle(
                        (int)Math.Floor(x - textLen / 2),
                        textHeightAbs,
                        (int)Math.Ceiling(size.Width),
                        (int)Math.Ceiling(size.Height));

                    ToolBitmapGraphics.DrawRectangle(Pens.Black, textBox);

                    // fill the textarea before the drawing on cavas
                    ToolBitmapGraphics.FillRectangle(Brushes.Black, textBox);

                    ToolBitmapGraphics.FillEllipse(Brushes.Red, textBox);
                    // draw string on the filled area
                    ToolBitmapGraphics.DrawString("1", InfoFont, Brushes.Black, textBox.X, textBox.Y);
                }
            }
        }

        // cursor 2
        if(samplesValid && CursMode != CursorMode.Single) {
            // Cursor 2 is drawn only in two-cursor modes, with the same line, ticks and badge as
            // cursor 1 but labeled "2".
            x = NDataToPixel(CursorSample2);
            if(x >= BoundRect.X && x <= BoundRect.X + BoundRect.Width) {
                ToolBitmapGraphics.DrawLine(pen1S, x, BoundRect.Y, x, BoundRect.Height + BoundRect.Y);
                for(int y = 0; y < NChannel; y++) {
                    if(this.ChEnable[y]) {
                        int val = OrdNToPixel(y, Samples[y, CursorSample2]);
                        if(val >= BoundRect.Y && val <= BoundRect.Y + BoundRect.Height)
                            ToolBitmapGraphics.DrawLine(pen1S, x - 2, val, x + 2, val);
                    }
                }
                if(CursMode != CursorMode.Single) {
                    SizeF size = ToolBitmapGraphics.MeasureString("2", InfoFont);
                    float textLen = size.Width;

                    int textHeightAbs = BoundRect.Y + 5;
                    Rectangle textBox = new Rectangle(
                        (int)Math.Floor(x - textLen / 2),
                        textHeightAbs,
                        (int)Math.Ceiling(size.Width),
                        (int)Math.Ceiling(size.Height));

                    ToolBitmapGraphics.DrawRectangle(Pens.Black, textBox);

                    // fill the textarea before the drawing on cavas
                    ToolBitmapGraphics.FillRectangle(Brushes.Black, textBox);

                    ToolBitmapGraphics.FillEllipse(Brushes.Red, textBox);
                    // draw string on the filled area
                    ToolBitmapGraphics.DrawString("2", InfoFont, Brushes.Black, textBox.X, textBox.Y);
                }
            }
        }

        red.Dispose();
    }

    /// <summary>
    /// Draws a right-pointing triangle at the left margin, at the trigger level's height on the
    /// trigger channel. When clear is true it is painted white, which is transparent.
    /// </summary>
    private void DrawTriggerValuePointer(bool clear) {
        int x = 4;
        int y = OrdNToPixel(TriggerChannel, this.TriggerValue);

        Point[] points = { new Point(x, y - 5), new Point(x, y + 5), new Point(x + 10, y) };

        Pen pen = this.ChPens[TriggerChannel];
        Brush brush = this.ChBrushes[TriggerChannel];

        if(clear) {
            pen = Pens.White;
            brush = Brushes.White;
        }

        this.ToolBitmapGraphics.FillPolygon(brush, points);

        // Hit box used by MouseDown, 14 by 10 pixels around the triangle.
        this.TriggerValueBox = new Rectangle(x, y - 5, 10 + 4, 10);
    }

    /// <summary>
    /// Draws the full-width level line and a V= label while the level is dragged; the label is
    /// placed above the line in the lower half of the plot and below it in the upper half, so it
    /// stays inside.
    /// </summary>
    private void DrawTriggerValueExtended(bool clear) {
        int v = this.OrdNToPixel(this.TriggerChannel, this.TriggerValue);
        Pen pen = this.ChPens[this.TriggerChannel];
        Brush brush = this.ChBrushes[this.TriggerChannel];
        if(clear) {
            pen = Pens.White;
            brush = Brushes.White;
        }
        string textItem = "";
        // Integer modes floor the level first; for example 255.7 prints as V=255 in Integral mode
        // and V=0xFF in Hex mode, and 0.123456789 prints as V=0.123457 in Fraction mode.
        switch(this.TriggerValueMode) {
            case ValueMode.Fraction:
                textItem = "V=" + string.Format("{0:G6}", this.TriggerValue);
                break;
            case ValueMode.Integral:
                textItem = "V=" + string.Format("{0}", (int)Math.Floor(this.TriggerValue));
                break;
            case ValueMode.Unsigned:
                textItem = "V=" + string.Format("{0}", (uint)Math.Floor(this.TriggerValue));
                break;
            case ValueMode.Hex:
                textItem = "V=" + string.Format("0x{0:X}", (uint)Math.Floor(this.TriggerValue));
                break;
        }
        SizeF size = ToolBitmapGraphics.MeasureString(textItem, InfoFont);
        Rectangle textBox;
        StringFormat textFormat = new StringFormat();
        textFormat.Alignment = StringAlignment.Near;
        if(v > BoundRect.Y + BoundRect.Height / 2) {
            textFormat.LineAlignment = StringAlignment.Far;
            textBox = new Rectangle(18, (int)(v - size.Height), (int)size.Width, (int)size.Height);
        }
        else {
            textFormat.LineAlignment = StringAlignment.Near;
            textBox = new Rectangle(18, v, (int)size.Width, (int)size.Height);
        }

        if(!clear) {
            ToolBitmapGraphics.FillRectangle(Brushes.Black, textBox);
            ToolBitmapGraphics.DrawString(textItem, InfoFont, brush, 18, v, textFormat);
        }
        else {
            ToolBitmapGraphics.FillRectangle(Brushes.White, textBox);
        }

        ToolBitmapGraphics.DrawLine(pen, BoundRect.X, v, BoundRect.X + BoundRect.Width, v);

        // Widens the hit box to cover the line and the label, so a press anywhere on them starts a
        // new drag.
        this.TriggerValueBox.Width = BoundRect.Width;
        this.TriggerValueBox = Rectangle.Union(this.TriggerValueBox, textBox);
    }

    /// <summary>
    /// Draws a downward triangle just above the plot at the pending pretrigger sample, in the
    /// trigger channel's color, and sets the 10 by 10 hit box used by MouseDown.
    /// </summary>
    private void DrawPretriggerPointer(bool clear) {
        int x = NDataToPixel(this.NewPretriggerSamples);
        int y = this.BoundRect.Y - 4;
        Point[] points = {	new Point(x - 5, y),
							  new Point(x + 5, y),
							  new Point(x, y + 10) };

        Brush brush = ChBrushes[TriggerChannel];
        if(clear) {
            brush = Brushes.White;
        }
        this.ToolBitmapGraphics.FillPolygon(brush, points);

        this.PretriggerBox = new Rectangle(x - 5, y, 10, 10);
    }

    /// <summary>
    /// Marks SampleMaskStart on the trace layer with a vertical line and triangles at the top and
    /// bottom edges; it does nothing when that sample is outside the visible window.
    /// </summary>
    private void DrawNewDataPointer() {
        if(SampleMaskStart < FirstDisplaySample || SampleMaskStart > LastDisplaySample) {
            return;
        }

        int x = NDataToPixel((int)SampleMaskStart);
        int y_t = BoundRect.Y;
        int y_b = BoundRect.Y + BoundRect.Height;

        Brush brush = SystemBrushes.Control;

        PointBitmapGraphics.DrawLine(SystemPens.Control, x, y_t, x, y_b);
        this.NewDataVertUpper[0].X = x - 5;
        this.NewDataVertUpper[0].Y = y_t;
        this.NewDataVertUpper[1].X = x + 5;
        this.NewDataVertUpper[1].Y = y_t;
        this.NewDataVertUpper[2].X = x;
        this.NewDataVertUpper[2].Y = y_t + 10;
        this.PointBitmapGraphics.FillPolygon(brush, this.NewDataVertUpper);

        this.NewDataVertLower[0].X = x - 5;
        this.NewDataVertLower[0].Y = y_b;
        this.NewDataVertLower[1].X = x + 5;
        this.NewDataVertLower[1].Y = y_b;
        this.NewDataVertLower[2].X = x;
        this.NewDataVertLower[2].Y = y_b - 10;
        this.PointBitmapGraphics.FillPolygon(brush, this.NewDataVertLower);
    }

    /// <summary>
    /// The order matters: layout sets BoundRect and the bitmaps, and the background pass recomputes
    /// DXData and DYData, which the trace and tool passes then use.
    /// </summary>
    void InvalidateWithBg() {
        if(this.Visible) {
            ComputeLayoutValues();
            DrawBackBitmap();
            DrawSamples();
            DrawTools();
            Invalidate();
        }
    }

    /// <summary>
    /// Min
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    static int Min(int a, int b) {
        if(a < b) return a;
        return b;
    }

    /// <summary>
    /// Max
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    static int Max(int a, int b) {
        if(a > b) return a;
        return b;
    }

    /// <summary>
    /// Fits channel ch's range to its data: it finds the extremes, makes them symmetric when the
    /// signal crosses zero, adds 10%, grows the span to a round step from GraphUtils.IncreaseDiv,
    /// and centers it on a multiple of one grid band.
    /// </summary>
    public void Autoscale(int ch) {
        int exp;
        double n;

        if(!this.samplesValid) return;
        if(ch >= NChannel) return;

        double val_min = double.MaxValue;
        double val_max = double.MinValue;
        for(int i = 0; i < NSamples; i++) {
            if(Samples[ch, i] > val_max) val_max = Samples[ch, i];
            if(Samples[ch, i] < val_min) val_min = Samples[ch, i];
        }

        // A signal crossing zero gets a range symmetric about zero; -0.3..0.8 becomes -0.8..0.8.
        if(val_max > 0 && val_min < 0) {
            if(Math.Abs(val_min) > val_max) val_max = -val_min;
            else val_min = -val_max;
        }

        double xmed;
        int d;
        double vp;
        double vpp;

        double ampiez = val_max - val_min;
        ampiez *= 1.1;

        // The floor of 1E-9 keeps Log10 finite for a flat channel.
        if(ampiez < 1E-9) ampiez = 1E-9;
        exp = (int)Math.Floor(Math.Log10(ampiez));

        d = 1;
        // d steps through GraphUtils.IncreaseDiv until d * 10^exp covers the span; reaching 10
        // moves to the next power of ten. For a span of 1.76, exp is 0, and if d reaches 2 the
        // full range is 2.
        while(Math.Pow(10, exp) * d < ampiez) {
            d = GraphUtils.IncreaseDiv(d);
            if(d == 10) {
                exp++;
                d = 1;
            }
        }
        n = d * Math.Pow(10, exp);

        xmed = (val_max + val_min) / 2.0;

        vp = n / GRID_Y_DIVISION;
        // The center is rounded to a multiple of one tenth of the range, so the zero line falls on
        // a grid line; center 0 with range 2 gives -1..+1.
        vpp = Math.Round(xmed / vp) * vp;


        SetYRange(ch, vpp - n / 2, vpp + n / 2);

        this.RecomputeLayout(false);
    }

    /// <summary>
    /// Commits the dragged pretrigger position, which moves time zero of the grid, and rebuilds
    /// every layer.
    /// </summary>
    public void ActualizePretrigger() {
        this.PretriggerSamples = this.NewPretriggerSamples;
        this.RecomputeLayout(false);
    }

    /// <summary>
    /// convert a read value in pixel
    /// </summary>
    /// <param name="nch"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    private int OrdNToPixel(int nch, double v) {
        // Clamps v to the channel range, then measures down from YMax; with YMax 1, DYData 200 and
        // BoundRect.Y 8, v 0.5 maps to y 108.
        if(v > YMax[nch]) v = YMax[nch];
        else if(v < YMin[nch]) v = YMin[nch];
        return (int)Math.Round((YMax[nch] - v) * DYData[nch]) + BoundRect.Y;
    }

    /// <summary>
    /// convert into pixel a sample 
    /// </summary>
    /// <param name="sample"></param>
    /// <returns></returns>
    private int NDataToPixel(int sample) {
        // With FirstDisplaySample 0, DXData 1.0 and BoundRect.X 8, sample 250 maps to x 258;
        // samples before the view give pixels left of the plot.
        return (int)Math.Round((sample - (int)FirstDisplaySample) * DXData) + BoundRect.X;
    }

    /// <summary>
    /// Converts a time from the trigger into a sample offset from the pretrigger, then into a
    /// pixel; t = 0 maps to PretriggerSamples, and with TSample 1E-4, t = 0.05 maps to 500 samples
    /// after it.
    /// </summary>
    private int AscToPixel(double t) {
        return (int)Math.Round(((int)Math.Round(t / TSample) + PretriggerSamples - FirstDisplaySample) * DXData) + BoundRect.X;
    }

    /// <summary>
    /// Inverse of OrdNToPixel without clamping or rounding; y = BoundRect.Y gives YMax.
    /// </summary>
    private double PixelToOrdN(int nch, int i) {
        int j = (i - BoundRect.Y);
        return (YMax[nch] - j / DYData[nch]);
    }

    /// <summary>
    /// Inverse of NDataToPixel: pixels left of the plot give FirstDisplaySample, and the result is
    /// rounded to the nearest sample.
    /// </summary>
    private int PixelToNData(int i) {
        int j = (i - BoundRect.X);
        if(j < 0) j = 0;
        double k = j / DXData;
        return (int)Math.Round(FirstDisplaySample + k);
    }


    /// <summary>
    /// SetNSamples
    /// </summary>
    /// <param name="nsamples"></param>
    /// <param name="nch"></param>
    public void SetNSamples(uint nsamples, byte nch) {
        // Does nothing when both the length and the channel count are unchanged; PushSamples then
        // reuses the array and keeps the ranges, view and selection.
        if(nsamples == this.NSamples && nch == this.NChannel) return;

        double p = (double)this.PretriggerSamples / (double)nsamples;
        this.PretriggerSamples = (int)(nsamples * p);

        this.NSamples = nsamples;
        // A new shape resets the view to the whole record, clears the channel selection, and
        // clamps the cursors to the last sample.
        this.FirstDisplaySample = 0;
        this.LastDisplaySample = nsamples;
        this.NChannel = nch;
        this.SelectedChannel = -1;

        if(this.CursorSample1 >= NSamples) this.CursorSample1 = (int)this.NSamples - 1;
        if(this.CursorSample2 >= NSamples) this.CursorSample2 = (int)this.NSamples - 1;

        // The new array starts zeroed; PushSamples fills it right after.
        this.Samples = new double[nch, nsamples];
        if(SamplesTime == null || SamplesTime.Length != nsamples) {
            SamplesTime = new uint[nsamples];
        }

        this.DXData = BoundRect.Width / (double)(LastDisplaySample - FirstDisplaySample - 1);
        // Every channel range goes back to -1..+1 here, so SetYRange must be called after any call
        // that changes the shape.
        for(byte i = 0; i < nch; i++) {
            this.YMax[i] = 1.0;
            this.YMin[i] = -1.0;
            this.DYData[i] = BoundRect.Height / (YMax[i] - YMin[i]);
        }
    }

    /// <summary>
    /// SetHZoom
    /// </summary>
    /// <param name="first"></param>
    /// <param name="last"></param>
    /// <returns></returns>
    public bool SetHZoom(uint first, uint last) {
        // last is exclusive, so SetHZoom(0, NSamples) shows everything. Only DXData is updated;
        // callers redraw.
        if(first > last) return false;
        if(first >= NSamples) return false;
        if(last > NSamples) return false;
        FirstDisplaySample = first;
        LastDisplaySample = last;
        DXData = this.BoundRect.Width / (double)(LastDisplaySample - FirstDisplaySample - 1);
        return true;
    }

    /// <summary>
    /// GetCursor1Sample
    /// </summary>
    /// <returns></returns>
    public int GetCursor1Sample() {
        return this.CursorSample1;
    }

    /// <summary>
    /// SetCursor1Sample
    /// </summary>
    /// <param name="ns"></param>
    public void SetCursor1Sample(uint ns) {
        // Indices at or past the end are clamped to NSamples - 1; no event is raised and nothing
        // is redrawn.
        if(ns < 0) ns = 0; if(ns >= this.NSamples) ns = this.NSamples - 1;
        this.CursorSample1 = (int)ns;
    }

    /// <summary>
    /// GetCursor2Sample
    /// </summary>
    /// <returns></returns>
    public int GetCursor2Sample() {
        return this.CursorSample2;
    }

    /// <summary>
    /// SetCursor2Sample
    /// </summary>
    /// <param name="ns"></param>
    public void SetCursor2Sample(uint ns) {
        // Same clamping as SetCursor1Sample, applied to cursor 2.
        if(ns < 0) ns = 0; if(ns >= this.NSamples) ns = this.NSamples - 1;
        this.CursorSample2 = (int)ns;
    }

    /// <summary>
    /// SetTSample
    /// </summary>
    /// <param name="ts_base"></param>
    /// <param name="decimation"></param>
    public void SetTSample(double ts_base, uint decimation) {
        if(decimation < 0) decimation = 1;
        this.TSampleBase = ts_base;
        this.Decimation = decimation;
        // The effective period is the base period times the decimation; 1E-4 with a decimation of
        // 4 gives 4E-4 per sample.
        this.TSample = ts_base * decimation;
    }

    /// <summary>
    /// GetFirstDisplaySample
    /// </summary>
    /// <returns></returns>
    public uint GetFirstDisplaySample() {
        return this.FirstDisplaySample;
    }

    /// <summary>
    /// GetLastDisplaySample
    /// </summary>
    /// <returns></returns>
    public uint GetLastDisplaySample() {
        return this.LastDisplaySample;
    }

    /// <summary>
    /// GetNSamples
    /// </summary>
    /// <returns></returns>
    public uint GetNSamples() {
        return this.NSamples;
    }

    /// <summary>
    /// GetNChannel
    /// </summary>
    /// <returns></returns>
    public uint GetNChannel() {
        return this.NChannel;
    }

    /// <summary>
    /// GetTSample
    /// </summary>
    /// <returns></returns>
    public double GetTSample() {
        return this.TSample;
    }

    /// <summary>
    /// GetTSampleBase
    /// </summary>
    /// <returns></returns>
    public double GetTSampleBase() {
        return this.TSampleBase;
    }

    /// <summary>
    /// GetDecimation
    /// </summary>
    /// <returns></returns>
    public uint GetDecimation() {
        return this.Decimation;
    }

    /// <summary>
    /// SetYRange
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="ymin"></param>
    /// <param name="ymax"></param>
    public void SetYRange(int ch, double ymin, double ymax) {
        // Calls for channels at or above NChannel are ignored. A zero span is widened by the power
        // of ten nearest |ymax|: 5..5 becomes -5..15, because log10 5 rounds to 1.
        if(ch >= NChannel) return;

        if(ymax - ymin == 0) {
            double step = Math.Pow(10, Math.Round(Math.Log10(Math.Abs(ymax))));
            ymax += step;
            ymin -= step;
        }

        this.YMin[ch] = ymin;
        this.YMax[ch] = ymax;
        this.DYData[ch] = BoundRect.Height / (YMax[ch] - YMin[ch]);
    }

    /// <summary>
    /// GetYMin
    /// </summary>
    /// <param name="ch"></param>
    /// <returns></returns>
    public double GetYMin(int ch) {
        return this.YMin[ch];
    }

    /// <summary>
    /// GetYMax
    /// </summary>
    /// <param name="ch"></param>
    /// <returns></returns>
    public double GetYMax(int ch) {
        return this.YMax[ch];
    }

    /// <summary>
    /// SetTrigChannel
    /// </summary>
    /// <param name="ch"></param>
    public void SetTrigChannel(int ch) {
        // Channels at or above NChannel are ignored; the new channel takes effect at the next
        // redraw.
        if(ch >= NChannel) return;
        if(ch == this.TriggerChannel) return;
        this.TriggerChannel = ch;
    }

    /// <summary>
    /// Passing true hides traces and cursors until the next PushSamples and enables every channel
    /// again; both forms rebuild all layers.
    /// </summary>
    public void RecomputeLayout(bool invalid_samples) {

        if(invalid_samples) {
            this.samplesValid = false;
            for(int i = 0; i < MAX_CHANNELS; this.ChEnable[i++] = true) ;
        }

        InvalidateWithBg();
    }

    /// <summary>
    /// The channel count is taken from the first array dimension and the sample count from the
    /// second; a new shape resets ranges and view through SetNSamples.
    /// </summary>
    public void PushSamples(double[,] samples) {
        uint num_s = (uint)samples.GetLength(1);
        // The cast to byte keeps only the low 8 bits of the channel count.
        byte num_c = (byte)(samples.GetLength(0));
        SetNSamples(num_s, num_c);
        for(uint i = 0; i < num_c; i++) {
            for(uint j = 0; j < num_s; j++) {
                this.Samples[i, j] = samples[i, j];
            }
        }
        this.samplesValid = true;
        // Only the trace layer is redrawn here; the grid and the cursors are updated by the next
        // InvalidateWithBg, for example from RecomputeLayout.
        DrawSamples();
        Invalidate();
    }

    public double[,] GetSamples() {
        // Returns the control's own array, so writes through it change what the next redraw shows.
        return this.Samples;
    }

    public double GetTriggerValue() {
        return this.TriggerValue;
    }

    public void SetTriggerValue(double tv) {
        this.TriggerValue = tv;
    }

    public ValueMode GetTriggerValueMode() {
        return this.TriggerValueMode;
    }

    public void SetTriggerValueMode(ValueMode v) {
        this.TriggerValueMode = v;
    }

    public int GetPretrigger() {
        return (int)this.PretriggerSamples;
    }

    /// <summary>
    /// Sets both the committed and the pending position, so the two pretrigger lines coincide.
    /// </summary>
    public void SetPretrigger(int n) {
        this.PretriggerSamples = n;
        this.NewPretriggerSamples = n;
    }

    public void ZoomIn() {
        // Halves the view width, unless the half would drop below one sample per 100 pixels; the
        // new start lies halfway between the old start and the active cursor.
        uint width = (uint)Math.Round((LastDisplaySample - (double)FirstDisplaySample) / 2.0);
        if(width < this.BoundRect.Width / GRID_X_MIN_PIXEL) {
            return;
        }

        uint start;
        uint end;

        int currentCursor;
        if(CursMode == CursorMode.Two_Sel2) currentCursor = CursorSample2; else currentCursor = CursorSample1;
        // With view 0..2560 and the cursor at 1000, the new view is 500..1780.
        start = (uint)Math.Round((currentCursor - FirstDisplaySample) / 2.0 + FirstDisplaySample);
        end = start + width;

        // If start + width passes NSamples, SetHZoom rejects the pair and the view stays as it
        // was, though it is still redrawn.
        this.SetHZoom(start, end);
        this.InvalidateWithBg();
    }

    public void ZoomOut() {
        // Doubles the width; once the doubled width reaches 75% of the record, the whole record is
        // shown.
        int width = (int)(LastDisplaySample - FirstDisplaySample) * 2;

        int currentCursor;
        if(CursMode == CursorMode.Two_Sel2) currentCursor = CursorSample2; else currentCursor = CursorSample1;

        int start, end;
        if(width >= NSamples * 0.75) {
            start = 0;
            end = (int)NSamples;
        }
        else {
            // The start moves back by the cursor's distance from the old start; view 500..1000
            // with the cursor at 700 and 2560 samples becomes 300..1300. The window is then
            // shifted to stay inside 0..NSamples.
            start = (int)(FirstDisplaySample - (currentCursor - FirstDisplaySample));
            end = start + width;

            if(start < 0) {
                //adjust
                int dt = -start;

                start = 0;
                end += dt;
            }

            if(end > NSamples) {
                //adjust
                int dt = (int)(end - NSamples);

                end = (int)NSamples;
                start -= dt;
            }
        }
        SetHZoom((uint)start, (uint)end);
        this.InvalidateWithBg();
    }

    /// <summary>
    /// SetSampleEnable
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="enable"></param>
    public void SetChEnable(uint ch, bool enable) {
        // Channels at or above NChannel are ignored, and nothing is redrawn until the next full
        // refresh.
        if(ch >= this.NChannel) return;
        this.ChEnable[ch] = enable;
    }

    /// <summary>
    /// GetCursorMode
    /// </summary>
    /// <returns></returns>
    public CursorMode GetCursorMode() {
        return this.CursMode;
    }

    /// <summary>
    /// SetCursorMode
    /// </summary>
    /// <param name="curs_mode"></param>
    public void SetCursorMode(CursorMode curs_mode) {
        // Rebuilds every layer, because the cursor pens and badges depend on the mode.
        this.CursMode = curs_mode;
        InvalidateWithBg();
    }

    /// <summary>
    /// Values at or above MAX_CHANNELS clear the selection; the traces are redrawn at once.
    /// </summary>
    public void SetSelectedCh(int ch) {
        if(ch >= MAX_CHANNELS) ch = -1;
        this.SelectedChannel = ch;
        this.InvalidateWithBg();
    }

    /// <summary>
    /// False hides the pretrigger pointer, makes it ignore clicks, and turns on the sample masking
    /// in DrawSamples; no redraw is done here.
    /// </summary>
    public void SetPretriggerSensitive(bool sens) {
        this.PretriggerVisible = sens;
    }

    public void SetTriggerVisible(bool visible) {
        this.TriggerVisible = visible;
    }

    /// <summary>
    /// Only stored; it takes effect in DrawSamples while the pretrigger is hidden.
    /// </summary>
    public void SetSampleMaskWin(uint start_sample, uint end_sample) {
        this.SampleMaskStart = start_sample;
        this.SampleMaskEnd = end_sample;
    }

    #region UTILS

    /// <summary>
    /// Maps the display setting onto the four trigger label formats; Char and Symbolic print as
    /// unsigned, and any other value throws.
    /// </summary>
    public static ValueMode TranslateValueMode(DataSetting.ValueDisplayMode displayMode) {
        switch(displayMode) {
            case DataSetting.ValueDisplayMode.Fraction:
                return ValueMode.Fraction;
            case DataSetting.ValueDisplayMode.Integral:
                return ValueMode.Integral;
            case DataSetting.ValueDisplayMode.Unsigned:
                return ValueMode.Unsigned;
            case DataSetting.ValueDisplayMode.Hexadecim:
                return ValueMode.Hex;
            case DataSetting.ValueDisplayMode.Char:
                return ValueMode.Unsigned;
            case DataSetting.ValueDisplayMode.Symbolic:
                return ValueMode.Unsigned;
            default:
                throw new Exception(string.Format("Unable to convert {0} into a TracingScope.ValueMode", displayMode));
        }
    }
    #endregion
}
