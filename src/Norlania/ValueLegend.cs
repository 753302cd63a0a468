/*
 * A ScottPlot plottable that draws a one-line readout box inside the data area: a time string,
 * then one "label=value" entry per signal plot, each in that plot's color. UpdateData rebuilds the
 * strings from a sample index and channel values, and Render measures them, sizes and places a
 * filled box, then draws the entries left to right. The constructor seeds every value with zero,
 * so the box can render before the first update.
 */
using System;
using System.Collections.Generic;
using ScottPlot;
using ScottPlot.Drawing;
using ScottPlot.Plottable;

namespace Norlania;

class ValueLegend : IPlottable {
    public double X, Y;
    public int SampleN;
    public double Ts;
    public List<string> ChValuesStr;
    /// <summary>
    /// Widths and heights measured in Render, one slot per plot, reused for both sizing the box and
    /// advancing the pen.
    /// </summary>
    private List<System.Drawing.SizeF> ChValueStrSize;
    public float BorderWidth;
    private List<SignalPlotBase<double>> Plots;
    public bool IsVisible { get; set; } = true;

    public ValueLegend (double x, double y, double ts,
                        List<SignalPlotBase<double>> plots,
                        bool showTime = true)
    {
        X = x;
        Y = y;
        Ts = ts;
        SampleN = 0;
        Plots = plots;
        ShowTime = showTime;

        // Both lists start with one slot per plot, so UpdateData and Render can assign by index
        // without adding.
        ChValuesStr    = new List<string>(new string[plots.Count]);
        ChValueStrSize = new List<System.Drawing.SizeF> (new System.Drawing.SizeF [plots.Count]);

        // Fills the strings before any render; ShowTime is already set here, so the time string is
        // built too.
        UpdateData (0, new List<double>(new double[plots.Count]));
    }

    public void UpdateData (int sample_n, List<double> ch_values) {
        SampleN = sample_n;
        // -- Time
        if (ShowTime) {
            // The text is the sample count and the sample period, e.g. SampleN 120 gives "T=120x"
            // followed by the formatted Ts.
            TimeStr = "T=" + SampleN + "x" + StrUtils.D2TimeLowRes (Ts);
        }
        // -- Ch values
        for (int i = 0; i < ChValuesStr.Count; i++) {
            // ch_values needs at least one entry per plot; f2 rounds to two decimals, so 3.14159
            // becomes "ch1=3.14".
            ChValuesStr[i] = $"{Plots[i].Label}={ch_values[i]:f2}";
        }
    }

    public void Render (PlotDimensions dims, System.Drawing.Bitmap bmp, bool lowQuality = false) {
        if (!IsVisible) return;

        using (var gfx = GDI.Graphics (bmp, dims, lowQuality, false)) {
            using (var fnt       = GDI.Font (Font))                    // Font object
            using (var brsTime   = new System.Drawing.SolidBrush (TimeColor))   // Font color: time
            using (var brsBack   = new System.Drawing.SolidBrush (BackgroundColor))   // Background color
            using (var pen       = new System.Drawing.Pen (BorderColor, BorderWidth)) {  // Rectangle border
                // The box is as wide as all the strings together and as tall as the tallest one.
                var time_size = GDI.MeasureString (gfx, TimeStr, fnt);
                float out_width  = time_size.Width;
                float out_height = time_size.Height;

                for (int i = 0; i < Plots.Count; i++) {
                    ChValueStrSize[i] = GDI.MeasureString (gfx, ChValuesStr[i], fnt);
                    out_width += ChValueStrSize[i].Width;
                    if (ChValueStrSize[i].Height > out_height)
                        out_height = ChValueStrSize[i].Height;
                }

                // A negative X or Y anchors the box by its right or bottom edge: X = -10 puts the
                // box's right edge 10 pixels inside the data area's right edge.
                var x  = X >= 0 ? X : dims.DataWidth + X - out_width;
                var y  = Y >= 0 ? Y : dims.DataHeight + Y - out_height;
                // X and Y are relative to the data area, so its pixel offset is added here.
                var xy = new System.Drawing.PointF ((float)x + dims.DataOffsetX,
                                                    (float)y + dims.DataOffsetY);

                gfx.FillRectangle (brsBack, xy.X, xy.Y, out_width, out_height);
                if (BorderWidth > 0)
                    gfx.DrawRectangle (pen, xy.X, xy.Y, out_width, out_height);

                gfx.DrawString (TimeStr, fnt, brsTime, xy.X, xy.Y);
                xy.X += time_size.Width + 5;

                for (int i = 0; i < Plots.Count; i++) {
                    // Once an entry would pass DataWidth, it and every later entry are skipped.
                    if (xy.X + ChValueStrSize[i].Width > dims.DataWidth)
                        return;
                    using (var brsCh = new System.Drawing.SolidBrush (Plots[i].Color))
                        gfx.DrawString (ChValuesStr[i], fnt, brsCh, xy.X, xy.Y);
                    xy.X += ChValueStrSize[i].Width + 5;
                }
            }
        }
    }

    public LegendItem[] GetLegendItems () => null;
    /// <summary>
    /// NaN limits report no data extent of its own.
    /// </summary>
    public AxisLimits GetAxisLimits () => new AxisLimits (double.NaN, double.NaN, double.NaN, double.NaN);
    /// <summary>
    /// Only X and Y are checked; a NaN or infinite value throws.
    /// </summary>
    public void ValidateData (bool deep = false) {
        if (double.IsNaN (X) || double.IsInfinity (X))
            throw new InvalidOperationException ("xPixel must be a valid number");
        if (double.IsNaN (Y) || double.IsInfinity (Y))
            throw new InvalidOperationException ("xPixel must be a valid number");
    }
    public int XAxisIndex { get; set; }
    public int YAxisIndex { get; set; }
    public string TimeStr = "";
    public readonly Font Font = new Font();
    public System.Drawing.Color TimeColor = System.Drawing.Color.LightGray;
    public System.Drawing.Color BackgroundColor = System.Drawing.Color.Black;
    public System.Drawing.Color BorderColor = System.Drawing.Color.White;
    /// <summary>
    /// Set only by the constructor; when false, TimeStr keeps its empty default.
    /// </summary>
    bool ShowTime = true;
}
