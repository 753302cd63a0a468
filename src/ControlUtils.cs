using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// WinForms helpers shared by the main window, the viewers and the dialogs.
/// </summary>
public static class ControlUtils
{
    /// <summary>
    /// Runs the action on the thread that owns the control: through Invoke, which waits for it,
    /// when called from another thread, otherwise at once.
    /// </summary>
    public static void InvokeIfReq(Control c, MethodInvoker action)
    {
        if (c.InvokeRequired)
            c.Invoke(action);
        else
            action();
    }

    /// <summary>
    /// The icon of the program's windows and dialogs.
    /// </summary>
    public static Icon GuiIcon()
    {
        return Norlania.Properties.Resources.NorlaniaV3_Icon;
    }

    /// <summary>
    /// Loads a picture named by the project settings, decrypting it first when the settings say
    /// it is crypted (the same two decrypts that the icon and the settings file use). Null when the
    /// file can't be read or is not a picture, so the caller keeps its default image.
    /// </summary>
    public static Bitmap LoadProjectImage(string filename, bool crypted)
    {
        try
        {
            Stream stream;
            if (crypted)
            {
                stream = Norlania.CrUA.Decrypt(filename);
                if (stream == null)
                    stream = Norlania.CrUD.Decrypt(filename);
            }
            else
            {
                stream = File.OpenRead(filename);
            }
            using (stream)
            using (Image img = Image.FromStream(stream))
            {
                return new Bitmap(img);
            }
        }
        catch (Exception ex)
        {
            LOG.Error("Cannot load image '" + filename + "'", ex);
            return null;
        }
    }

    /// <summary>
    /// Mono sizes an auto-sized grid row to the bare text height, 4 px short of the box its cells
    /// draw text in, and then draws no text at all: each auto-sized row is given those 4 px.
    /// </summary>
    public static void FitRowsToText(DataGridView g)
    {
        g.RowHeightChanged += (o, e) =>
        {
            int h = e.Row.GetPreferredHeight(e.Row.Index, DataGridViewAutoSizeRowMode.AllCellsExceptHeader, true) + 4;
            if (e.Row.Height < h)
                e.Row.Height = h;
        };
    }

    /// <summary>
    /// Mono auto-sizes the first LED of a row to the whole row, which pushes the others out of
    /// sight: each LED keeps its own width, that of its name.
    /// </summary>
    public static void FitLedWidth(LedControl led, string name)
    {
        led.Width = TextRenderer.MeasureText(name, led.Font).Width + 12;
        led.AutoSize = false;
    }

    /// <summary>
    /// True when the container is big enough for both panels at their minimum size, so a
    /// splitter distance can be set.
    /// </summary>
    public static bool HasSplitterRoom(SplitContainer sc)
    {
        return SplitterLength(sc) >= sc.Panel1MinSize + sc.Panel2MinSize + sc.SplitterWidth;
    }

    /// <summary>
    /// Sets the splitter distance, kept within the panels' minimum sizes. Nothing is changed
    /// while the container has no room for both panels.
    /// </summary>
    public static void SetSplitterDistance(SplitContainer sc, int distance)
    {
        if (!HasSplitterRoom(sc))
            return;
        int max = SplitterLength(sc) - sc.Panel2MinSize - sc.SplitterWidth;
        sc.SplitterDistance = Math.Max(sc.Panel1MinSize, Math.Min(distance, max));
    }

    private static int SplitterLength(SplitContainer sc)
    {
        return (sc.Orientation == Orientation.Vertical) ? sc.Width : sc.Height;
    }

    /// <summary>
    /// Puts the text on the clipboard. False when there is no text or the clipboard refused it
    /// (for example while another program holds it).
    /// </summary>
    public static bool TrySetClipboardText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        try
        {
            Clipboard.SetText(text);
            return true;
        }
        catch (Exception ex)
        {
            LOG.Error("Clipboard not available", ex);
            return false;
        }
    }

    /// <summary>
    /// Saves what the control shows, its child controls included, as a PNG file.
    /// </summary>
    public static void SaveToPng(Control c, string filename)
    {
        using (Bitmap bmp = new Bitmap(c.Width, c.Height))
        {
            DrawWithChildren(c, bmp, Point.Empty);
            bmp.Save(filename, ImageFormat.Png);
        }
    }

    /// <summary>
    /// Mono's DrawToBitmap paints the control alone, so the visible children are painted over it,
    /// the bottom one of the z-order first.
    /// </summary>
    private static void DrawWithChildren(Control c, Bitmap bmp, Point at)
    {
        c.DrawToBitmap(bmp, new Rectangle(at, c.Size));
        for (int i = c.Controls.Count - 1; i >= 0; i--)
        {
            Control child = c.Controls[i];
            if (child.Visible)
                DrawWithChildren(child, bmp, new Point(at.X + child.Left, at.Y + child.Top));
        }
    }
}
