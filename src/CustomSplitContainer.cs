using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

/// <summary>
/// Represents a SplitContainer that provides control over the appearance of the sashbar (splitter)
/// via the PatternStyle, PatternColor and PatternBackgroundColor properties.
/// </summary>
public class CustomSplitContainer : SplitContainer {
    /// <summary>
    /// The base paint runs first so the hatch and border are drawn over it, limited to the splitter
    /// bar.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);

        // Paint background
        using (Brush brush = new HatchBrush(this.PatternStyle, this.PatternColor, this.PatternBackgroundColor)) {
            // Only the splitter bar is filled; the two panels keep their own painting.
            e.Graphics.FillRectangle(brush, this.SplitterRectangle.X, this.SplitterRectangle.Y, this.SplitterRectangle.Width, this.SplitterRectangle.Height);
        }

        // Paint border
        using (Pen pen = new Pen(this.PatternBackgroundColor)) {
            // DrawRectangle covers Width+1 by Height+1 pixels, so the border's right and bottom
            // edges sit one pixel past the fill.
            e.Graphics.DrawRectangle(pen, this.SplitterRectangle.X, this.SplitterRectangle.Y, this.SplitterRectangle.Width, this.SplitterRectangle.Height);
        }
    }

    /// <summary>
    /// Gets or sets the background color of the splitter bar.
    /// 
    /// This is similar to BackColor which is not used.
    /// Cannot use BackColor because designer wants to serialze 
    /// that.
    /// </summary>
    [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public Color PatternBackgroundColor { get; set; } = Color.White;

    /// <summary>
    /// Gets or sets the foreground color of the hatch pattern.
    /// 
    /// This is similar to ForeColor which is not used. 
    /// Cannot use ForeColor because designer wants to serialize 
    /// that.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color PatternColor { get; set; } = Color.Gray;

    /// <summary>
    /// Gets or sets the pattern to fill the background.
    /// </summary>
    [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public HatchStyle PatternStyle { get; set; } = HatchStyle.Percent50;
}
