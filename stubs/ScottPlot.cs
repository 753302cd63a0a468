// Stand-in for the ScottPlot 4 plotting library (ScottPlot, ScottPlot.Plottable, ScottPlot.Drawing): only what the project calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ScottPlot.Plottable;

namespace ScottPlot
{
    public enum MarkerShape { none, filledCircle }

    /// <summary>
    /// Axis limits of one plottable; NaN means "no opinion" and is left out of autoscaling.
    /// </summary>
    public struct AxisLimits
    {
        public readonly double XMin, XMax, YMin, YMax;
        public AxisLimits(double xMin, double xMax, double yMin, double yMax)
        {
            XMin = xMin; XMax = xMax; YMin = yMin; YMax = yMax;
        }
    }

    public class LegendItem
    {
        public string Label;
        public Color Color;
    }

    /// <summary>
    /// Figure size, data area (in pixels) and the axis limits shown in it.
    /// </summary>
    public class PlotDimensions
    {
        public readonly float Width, Height, DataOffsetX, DataOffsetY, DataWidth, DataHeight;
        public readonly double XMin, XMax, YMin, YMax;

        public PlotDimensions(SizeF figure, RectangleF data, double xMin, double xMax, double yMin, double yMax)
        {
            Width = figure.Width; Height = figure.Height;
            DataOffsetX = data.X; DataOffsetY = data.Y; DataWidth = data.Width; DataHeight = data.Height;
            XMin = xMin; XMax = xMax; YMin = yMin; YMax = yMax;
        }

        public float GetPixelX(double x) => DataOffsetX + (float)((x - XMin) / (XMax - XMin) * DataWidth);
        public float GetPixelY(double y) => DataOffsetY + DataHeight - (float)((y - YMin) / (YMax - YMin) * DataHeight);
        public double GetCoordinateX(float px) => XMin + (px - DataOffsetX) / DataWidth * (XMax - XMin);
        public double GetCoordinateY(float py) => YMin + (DataOffsetY + DataHeight - py) / DataHeight * (YMax - YMin);
    }

    public class AxisDimensions
    {
        public double Min = double.NaN, Max = double.NaN;
        public double Span => Max - Min;
        public bool HasBeenSet => !double.IsNaN(Min) && !double.IsNaN(Max);
        public void Pan(double units) { Min += units; Max += units; }
    }

    public class Axis
    {
        public readonly AxisDimensions Dims = new AxisDimensions();
    }

    /// <summary>
    /// Mouse behaviour switches; the stand-in has no built-in mouse handling, so they are only kept.
    /// </summary>
    public class Configuration
    {
        public bool LeftClickDragPan = true;
        public bool LockVerticalAxis = false;
        public bool ScrollWheelZoom = true;
    }

    /// <summary>
    /// Holds the plottables, the axis limits and the labels, and draws them on a Bitmap.
    /// </summary>
    public class Plot
    {
        public readonly Axis XAxis = new Axis();
        readonly Axis YAxis = new Axis();
        readonly List<IPlottable> Plottables = new List<IPlottable>();
        string TitleText = "", XLabelText = "", YLabelText = "";
        Styles.IStyle CurrentStyle = new Styles.Default();
        static readonly Color[] Palette = { Color.FromArgb(31, 119, 180), Color.FromArgb(255, 127, 14),
            Color.FromArgb(44, 160, 44), Color.FromArgb(214, 39, 40), Color.FromArgb(148, 103, 189),
            Color.FromArgb(140, 86, 75), Color.FromArgb(227, 119, 194), Color.FromArgb(127, 127, 127) };
        internal PlotDimensions LastDims;

        Color NextColor() => Palette[Plottables.Count % Palette.Length];

        /// <summary>
        /// Removes every plottable; the limits are set again from the data added next.
        /// </summary>
        public void Clear()
        {
            Plottables.Clear();
            XAxis.Dims.Min = XAxis.Dims.Max = double.NaN;
            YAxis.Dims.Min = YAxis.Dims.Max = double.NaN;
        }

        /// <summary>
        /// bold is ignored, and Render always draws the title bold, unlike ScottPlot, where false
        /// gives a regular title.
        /// </summary>
        public void Title(string label, bool bold = true) => TitleText = label ?? "";
        public void XLabel(string label) => XLabelText = label ?? "";
        public void YLabel(string label) => YLabelText = label ?? "";
        public void Style(Styles.IStyle style) => CurrentStyle = style;

        public void Add(IPlottable plottable) => Plottables.Add(plottable);

        public SignalPlot AddSignalConst(double[] ys, double sampleRate = 1, Color? color = null, string label = null)
        {
            var p = new SignalPlot { Ys = ys, SampleRate = sampleRate, Color = color ?? NextColor(), Label = label };
            Add(p);
            return p;
        }

        public SignalPlotXY AddSignalXY(double[] xs, double[] ys, Color? color = null, string label = null)
        {
            if (xs.Length != ys.Length) throw new ArgumentException("xs and ys must have the same length");
            var p = new SignalPlotXY { Xs = xs, Ys = ys, Color = color ?? NextColor(), Label = label };
            Add(p);
            return p;
        }

        public Text AddText(string label, double x, double y, float size = 12, Color? color = null)
        {
            var p = new Text { Label = label, X = x, Y = y, FontSize = size, Color = color ?? Color.Black };
            Add(p);
            return p;
        }

        public MarkerPlot AddPoint(double x, double y, Color? color = null, float markerSize = 5,
                                   MarkerShape markerShape = MarkerShape.filledCircle, string label = null)
        {
            var p = new MarkerPlot { X = x, Y = y, Color = color ?? NextColor(), MarkerSize = markerSize, MarkerShape = markerShape, Label = label };
            Add(p);
            return p;
        }

        public VLine AddVerticalLine(double x, Color? color = null, float width = 1)
        {
            var p = new VLine { X = x, Color = color ?? NextColor(), LineWidth = width };
            Add(p);
            return p;
        }

        /// <summary>
        /// Fits both axes to the data; a margin is the fraction of the span left free in total.
        /// </summary>
        public void AxisAuto(double horizontalMargin = .05, double verticalMargin = .1)
        {
            AutoAxis(XAxis.Dims, true, horizontalMargin);
            AutoAxis(YAxis.Dims, false, verticalMargin);
        }

        public void AxisAutoX(double marginX = .05) => AutoAxis(XAxis.Dims, true, marginX);

        /// <summary>
        /// A factor above 1 zooms in; the center keeps its place on screen.
        /// </summary>
        public void AxisZoom(double factorX = 1, double factorY = 1, double? centerX = null, double? centerY = null)
        {
            EnsureLimits();
            Zoom(XAxis.Dims, factorX, centerX);
            Zoom(YAxis.Dims, factorY, centerY);
        }

        static void Zoom(AxisDimensions d, double factor, double? center)
        {
            double c = center ?? (d.Min + d.Max) / 2;
            d.Min = c - (c - d.Min) / factor;
            d.Max = c + (d.Max - c) / factor;
        }

        void AutoAxis(AxisDimensions d, bool x, double margin)
        {
            double min = double.NaN, max = double.NaN;
            foreach (var p in Plottables)
            {
                if (!p.IsVisible) continue;
                var l = p.GetAxisLimits();
                double lo = x ? l.XMin : l.YMin, hi = x ? l.XMax : l.YMax;
                if (!double.IsNaN(lo) && !(lo >= min)) min = lo;
                if (!double.IsNaN(hi) && !(hi <= max)) max = hi;
            }
            if (double.IsNaN(min) || double.IsNaN(max)) { min = -10; max = 10; }
            if (min == max) { double h = min == 0 ? 1 : Math.Abs(min) / 2; min -= h; max += h; }
            double pad = (max - min) * margin / 2;
            d.Min = min - pad;
            d.Max = max + pad;
        }

        void EnsureLimits()
        {
            if (!XAxis.Dims.HasBeenSet) AutoAxis(XAxis.Dims, true, .05);
            if (!YAxis.Dims.HasBeenSet) AutoAxis(YAxis.Dims, false, .1);
        }

        internal PlotDimensions GetDimensions(Size figure)
        {
            EnsureLimits();
            float top = TitleText.Length > 0 ? 30 : 10;
            float bottom = XLabelText.Length > 0 ? 40 : 25;
            float left = YLabelText.Length > 0 ? 75 : 60;
            var data = new RectangleF(left, top, Math.Max(1, figure.Width - left - 25), Math.Max(1, figure.Height - top - bottom));
            return new PlotDimensions(figure, data, XAxis.Dims.Min, XAxis.Dims.Max, YAxis.Dims.Min, YAxis.Dims.Max);
        }

        /// <summary>
        /// Draws the whole figure: backgrounds, frame, tick labels, labels and every plottable.
        /// </summary>
        public void Render(Bitmap bmp, bool lowQuality = false)
        {
            var dims = LastDims = GetDimensions(bmp.Size);
            using (var gfx = System.Drawing.Graphics.FromImage(bmp))
            using (var fnt = new System.Drawing.Font(FontFamily.GenericSansSerif, 9))
            using (var bold = new System.Drawing.Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold))
            using (var txt = new SolidBrush(CurrentStyle.TickLabelColor))
            using (var frame = new Pen(CurrentStyle.FrameColor))
            using (var grid = new Pen(CurrentStyle.GridLineColor))
            {
                gfx.Clear(CurrentStyle.FigureBackgroundColor);
                var area = new RectangleF(dims.DataOffsetX, dims.DataOffsetY, dims.DataWidth, dims.DataHeight);
                using (var back = new SolidBrush(CurrentStyle.DataBackgroundColor))
                    gfx.FillRectangle(back, area);
                for (int i = 0; i <= 4; i++)
                {
                    double xv = dims.XMin + (dims.XMax - dims.XMin) * i / 4, yv = dims.YMin + (dims.YMax - dims.YMin) * i / 4;
                    float px = dims.GetPixelX(xv), py = dims.GetPixelY(yv);
                    gfx.DrawLine(grid, px, area.Top, px, area.Bottom);
                    gfx.DrawLine(grid, area.Left, py, area.Right, py);
                    string xs = xv.ToString("G4"), ys = yv.ToString("G4");
                    gfx.DrawString(xs, fnt, txt, px - gfx.MeasureString(xs, fnt).Width / 2, area.Bottom + 2);
                    gfx.DrawString(ys, fnt, txt, area.Left - gfx.MeasureString(ys, fnt).Width - 2, py - 7);
                }
                gfx.DrawRectangle(frame, area.X, area.Y, area.Width, area.Height);
                gfx.DrawString(TitleText, bold, txt, area.Left + (area.Width - gfx.MeasureString(TitleText, bold).Width) / 2, 6);
                gfx.DrawString(XLabelText, fnt, txt, area.Left + (area.Width - gfx.MeasureString(XLabelText, fnt).Width) / 2, area.Bottom + 18);
                gfx.DrawString(YLabelText, fnt, txt, 2, area.Top + area.Height / 2);
            }
            foreach (var p in Plottables)
                if (p.IsVisible) p.Render(dims, bmp, lowQuality);
        }
    }

    /// <summary>
    /// WinForms control that shows a Plot; Refresh draws it again.
    /// </summary>
    public class FormsPlot : UserControl
    {
        public readonly Plot Plot = new Plot();
        public readonly Configuration Configuration = new Configuration();
        Bitmap Image;
        Point MousePixel;

        public FormsPlot()
        {
            DoubleBuffered = true;
        }

        public (double x, double y) GetMouseCoordinates()
        {
            var dims = Plot.LastDims ?? Plot.GetDimensions(new Size(Math.Max(1, Width), Math.Max(1, Height)));
            return (dims.GetCoordinateX(MousePixel.X), dims.GetCoordinateY(MousePixel.Y));
        }

        public override void Refresh() => Refresh(false, false);

        /// <summary>
        /// skipIfCurrentlyRendering is ignored, so every call renders at once on the calling
        /// thread. ScottPlot skips the render when one is already running.
        /// </summary>
        public void Refresh(bool lowQuality = false, bool skipIfCurrentlyRendering = false)
        {
            Render(lowQuality);
            base.Refresh();
        }

        void Render(bool lowQuality)
        {
            if (Width < 1 || Height < 1) return;
            var bmp = new Bitmap(Width, Height);
            Plot.Render(bmp, lowQuality);
            Image?.Dispose();
            Image = bmp;
        }

        protected override void OnMouseMove(MouseEventArgs e) { MousePixel = e.Location; base.OnMouseMove(e); }
        protected override void OnMouseDown(MouseEventArgs e) { MousePixel = e.Location; base.OnMouseDown(e); }
        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); Render(false); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Image == null || Image.Size != Size) Render(false);
            if (Image != null) e.Graphics.DrawImage(Image, 0, 0);
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Image?.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace ScottPlot.Styles
{
    public interface IStyle
    {
        Color FigureBackgroundColor { get; }
        Color DataBackgroundColor { get; }
        Color FrameColor { get; }
        Color GridLineColor { get; }
        Color TickLabelColor { get; }
    }

    public class Default : IStyle
    {
        public virtual Color FigureBackgroundColor => Color.White;
        public virtual Color DataBackgroundColor => Color.White;
        public virtual Color FrameColor => Color.Black;
        public virtual Color GridLineColor => Color.FromArgb(230, 230, 230);
        public virtual Color TickLabelColor => Color.Black;
    }

    public class Black : Default
    {
        public override Color FigureBackgroundColor => Color.Black;
        public override Color DataBackgroundColor => Color.Black;
        public override Color FrameColor => Color.White;
        public override Color GridLineColor => Color.FromArgb(50, 50, 50);
        public override Color TickLabelColor => Color.White;
    }
}

namespace ScottPlot.Drawing
{
    /// <summary>
    /// Font description of a plottable.
    /// </summary>
    public class Font
    {
        public string Name = FontFamily.GenericSansSerif.Name;
        public float Size = 12;
        public bool Bold = false;
        public Color Color = Color.Black;
    }

    public static class GDI
    {
        public static System.Drawing.Graphics Graphics(Bitmap bmp, PlotDimensions dims, bool lowQuality = false, bool clipToDataArea = true)
        {
            var gfx = System.Drawing.Graphics.FromImage(bmp);
            gfx.SmoothingMode = lowQuality ? SmoothingMode.HighSpeed : SmoothingMode.AntiAlias;
            if (clipToDataArea)
                gfx.Clip = new Region(new RectangleF(dims.DataOffsetX, dims.DataOffsetY, dims.DataWidth, dims.DataHeight));
            return gfx;
        }

        public static System.Drawing.Font Font(Font font) =>
            new System.Drawing.Font(font.Name, font.Size, font.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);

        public static SizeF MeasureString(System.Drawing.Graphics gfx, string text, System.Drawing.Font font) =>
            gfx.MeasureString(text ?? "", font);
    }
}

namespace ScottPlot.Plottable
{
    public interface IPlottable
    {
        bool IsVisible { get; set; }
        int XAxisIndex { get; set; }
        int YAxisIndex { get; set; }
        void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false);
        LegendItem[] GetLegendItems();
        AxisLimits GetAxisLimits();
        void ValidateData(bool deep = false);
    }

    /// <summary>
    /// Base of the plottables below: visibility, axes, label and color.
    /// </summary>
    public abstract class PlottableBase : IPlottable
    {
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Both indexes are only stored. Every plottable is drawn and autoscaled on the one X and Y
        /// axis pair, whereas ScottPlot places it on the axis with that index.
        /// </summary>
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }
        public string Label;
        public Color Color;
        public abstract void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false);
        public abstract AxisLimits GetAxisLimits();
        public virtual LegendItem[] GetLegendItems() => new[] { new LegendItem { Label = Label, Color = Color } };
        public virtual void ValidateData(bool deep = false) { }
    }

    /// <summary>
    /// A line through evenly spaced samples (X = OffsetX + index / SampleRate), or through Xs when
    /// a derived class gives them.
    /// </summary>
    public abstract class SignalPlotBase<T> : PlottableBase where T : struct, IConvertible
    {
        public T[] Ys;
        public double SampleRate = 1;
        public double OffsetX = 0;
        public float LineWidth = 1;

        protected virtual double X(int i) => OffsetX + i / SampleRate;

        public override AxisLimits GetAxisLimits()
        {
            if (Ys == null || Ys.Length == 0) return new AxisLimits(double.NaN, double.NaN, double.NaN, double.NaN);
            double xmin = double.MaxValue, xmax = double.MinValue, ymin = double.MaxValue, ymax = double.MinValue;
            for (int i = 0; i < Ys.Length; i++)
            {
                double x = X(i), y = Ys[i].ToDouble(null);
                if (x < xmin) xmin = x;
                if (x > xmax) xmax = x;
                if (y < ymin) ymin = y;
                if (y > ymax) ymax = y;
            }
            return new AxisLimits(xmin, xmax, ymin, ymax);
        }

        public override void ValidateData(bool deep = false)
        {
            if (Ys == null) throw new InvalidOperationException("ys cannot be null");
        }

        /// <summary>
        /// Draws at most about two points per pixel column of the data area.
        /// </summary>
        public override void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false)
        {
            if (!IsVisible || Ys == null || Ys.Length == 0) return;
            // Only every step-th sample is drawn, for example step 10 for 10000 samples in a
            // 500-pixel-wide data area. A short peak between two drawn samples is therefore lost,
            // whereas ScottPlot draws each pixel column's min-to-max range.
            int step = Math.Max(1, (int)(Ys.Length / Math.Max(1f, dims.DataWidth * 2)));
            var pts = new List<PointF>();
            for (int i = 0; i < Ys.Length; i += step)
                pts.Add(new PointF(dims.GetPixelX(X(i)), dims.GetPixelY(Ys[i].ToDouble(null))));
            using (var gfx = Drawing.GDI.Graphics(bmp, dims, lowQuality))
            using (var pen = new Pen(Color, LineWidth))
            {
                if (pts.Count > 1) gfx.DrawLines(pen, pts.ToArray());
                else gfx.FillEllipse(new SolidBrush(Color), pts[0].X - 2, pts[0].Y - 2, 4, 4);
            }
        }
    }

    public class SignalPlot : SignalPlotBase<double> { }

    public class SignalPlotXY : SignalPlotBase<double>
    {
        /// <summary>
        /// Xs is read without any check here; ScottPlot's SignalPlotXY validation also rejects Xs
        /// that are not in ascending order.
        /// </summary>
        public double[] Xs;
        protected override double X(int i) => Xs[i];
    }

    public class VLine : PlottableBase
    {
        public double X;
        public float LineWidth = 1;

        public override AxisLimits GetAxisLimits() => new AxisLimits(double.NaN, double.NaN, double.NaN, double.NaN);

        public override void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false)
        {
            if (!IsVisible) return;
            using (var gfx = Drawing.GDI.Graphics(bmp, dims, lowQuality))
            using (var pen = new Pen(Color, LineWidth))
            {
                float px = dims.GetPixelX(X);
                gfx.DrawLine(pen, px, dims.DataOffsetY, px, dims.DataOffsetY + dims.DataHeight);
            }
        }
    }

    public class Text : PlottableBase
    {
        public double X, Y;
        public float FontSize = 12;

        public override AxisLimits GetAxisLimits() => new AxisLimits(X, X, Y, Y);

        public override void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false)
        {
            if (!IsVisible) return;
            using (var gfx = Drawing.GDI.Graphics(bmp, dims, lowQuality))
            using (var fnt = new System.Drawing.Font(FontFamily.GenericSansSerif, FontSize, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color))
                gfx.DrawString(Label, fnt, brush, dims.GetPixelX(X), dims.GetPixelY(Y));
        }
    }

    public class MarkerPlot : PlottableBase
    {
        public double X, Y;
        public float MarkerSize = 5;
        public MarkerShape MarkerShape = MarkerShape.filledCircle;

        public override AxisLimits GetAxisLimits() => new AxisLimits(X, X, Y, Y);

        public override void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false)
        {
            if (!IsVisible || MarkerShape == MarkerShape.none) return;
            using (var gfx = Drawing.GDI.Graphics(bmp, dims, lowQuality))
            using (var brush = new SolidBrush(Color))
                gfx.FillEllipse(brush, dims.GetPixelX(X) - MarkerSize / 2, dims.GetPixelY(Y) - MarkerSize / 2, MarkerSize, MarkerSize);
        }
    }
}
