using System.Windows.Forms;

/// <summary>
/// A TreeView painted through a back buffer, so the trees that are refreshed on every poll (the
/// main window's object tree, the status tree) don't flicker.
/// </summary>
public class BufferedTreeView : TreeView
{
    public BufferedTreeView()
    {
        DoubleBuffered = true;
    }
}
