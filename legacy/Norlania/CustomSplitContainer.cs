/*
 * Paints the splitter bar of a SplitContainer with a hatch pattern. OnPaint lets the base class
 * draw first, then fills the splitter rectangle with the hatch and outlines it in the background
 * color.
 */
namespace Norlania
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class CustomSplitContainer : SplitContainer
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Brush brush = new HatchBrush(this.PatternStyle, this.PatternColor, this.PatternBackgroundColor))
            {
                e.Graphics.FillRectangle(brush, base.SplitterRectangle.X, base.SplitterRectangle.Y, base.SplitterRectangle.Width, base.SplitterRectangle.Height);
            }
            using (Pen pen = new Pen(this.PatternBackgroundColor))
            {
                e.Graphics.DrawRectangle(pen, base.SplitterRectangle.X, base.SplitterRectangle.Y, base.SplitterRectangle.Width, base.SplitterRectangle.Height);
            }
        }

        /// <summary>
        /// All three pattern properties are hidden from designer serialization, so they are never
        /// written into form designer code. They keep these defaults, a gray Percent50 hatch on
        /// white, unless set in code. Setters don't repaint, so a change shows at the next paint.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color PatternBackgroundColor { get; set; } = Color.White;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color PatternColor { get; set; } = Color.Gray;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public HatchStyle PatternStyle { get; set; } = HatchStyle.Percent50;
    }
}
