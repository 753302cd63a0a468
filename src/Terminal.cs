/*
 * Provides a console-style control: a read-only RichTextBox shows output, a TextBox docked below
 * it takes input, and a tool strip on top holds a Record toggle. Pressing Enter moves the typed
 * line into a history list, echoes it if echo is on and raises StringInsertedEvent with the text;
 * Up and Down recall earlier lines. WriteLine appends coloured lines through
 * ControlUtils.InvokeIfReq and does nothing while Record is unchecked. Unmodified letter and digit
 * keys pressed while the screen has focus are forwarded to the input box.
 */
using Norlania.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public class Terminal : UserControl
{
    protected TextBox entry;
    protected RichTextBox screen;
    protected string last_string;
    protected bool terminal_echo = true;
    Color TextColor = Color.White;
    bool log_enable = true;

    /// <summary>
    /// Submitted lines, oldest first; old_entry_counter is the index that the next Up or Down
    /// shows.
    /// </summary>
    private List<string> old_entries = new List<string>();
    private int old_entry_counter;

    public event StringInsertedEventHandler StringInsertedEvent;

    public Terminal()
    {
        Dock = DockStyle.Fill;
        DoubleBuffered = false;

        // common font
        Font f = new Font("Consolas", SystemFonts.StatusFont.Size, FontStyle.Bold);

        // screen
        screen = new SafeRichTextBox();
        screen.BackColor = SystemColors.WindowText;
        screen.ForeColor = SystemColors.Window;
        screen.Dock = DockStyle.Fill;
        screen.Font = f;
        screen.Multiline = true;
        screen.BorderStyle = BorderStyle.None;
        screen.ReadOnly = true;
        screen.WordWrap = true;
        Controls.Add(screen);
        screen.TabStop = false;
        screen.HideSelection = false;

        // entry
        entry = new TextBox();
        entry.BackColor = SystemColors.WindowText;
        entry.ForeColor = SystemColors.Window;
        entry.Dock = DockStyle.Bottom;
        entry.Font = f;
        entry.KeyDown += EntryKeyDown;
        // this catches events that arrive with the screen focused and redirects them to entry
        screen.KeyDown += delegate (object sender, KeyEventArgs args)
        {
            // if ctrl, alt or shift are used, don't redirect.
            if (args.Shift || args.Control || args.Alt) return;
            Keys k = args.KeyCode;
            // Only letters and digits are forwarded; KeyValue for Keys.A to Keys.Z is the
            // uppercase character code, so letters arrive in uppercase, and Handled keeps the
            // screen from also processing the key.
            if (((k >= Keys.A) && (k <= Keys.Z)) || ((k >= Keys.D0) && (k <= Keys.D9)))
            {
                entry.Text += ((char)args.KeyValue).ToString();
                entry.SelectionStart = entry.Text.Length;
                entry.Focus();
                args.Handled = true;
            }
        };

        Controls.Add(entry);

        // option tool strip
        ToolStrip ts = new ToolStrip();
        ts.Dock = DockStyle.Top;
        ToolStripButton record_button = new ToolStripButton("Record", Resources.Play);
        record_button.CheckOnClick = true;
        record_button.Checked = true;
        // Unchecking Record clears log_enable, so WriteLine drops all text until the button is
        // checked again.
        record_button.CheckedChanged += delegate (object sender, EventArgs args)
        {
            ToolStripButton tsb = (ToolStripButton)sender;
            log_enable = tsb.Checked;
        };
        ts.Items.Add(record_button);

        // WinForms docks from the end of the Controls collection first, so the tool strip and the
        // input box claim the top and bottom edges before the screen fills what is left.
        Controls.Add(ts);
    }

    public void SetEcho(bool echo)
    {
        terminal_echo = echo;
    }

    public void SetEnable(bool enable)
    {
        entry.Enabled = enable;
    }

    protected void SelectEntry(object sender, EventArgs e)
    {
        entry.Focus();
    }

    protected void EntryKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Return)
        {
            // Empty input is ignored: there is no echo, no history entry and no event.
            if (string.IsNullOrEmpty(entry.Text)) return;
            last_string = entry.Text;
            entry.Text = "";
            if (terminal_echo) screen.AppendText(last_string + "\r\n");
            old_entries.Add(last_string);
            // After each submit the counter points at the newest entry, so the first Up recalls
            // the line just sent.
            old_entry_counter = old_entries.Count - 1;
            if (StringInsertedEvent != null)
                StringInsertedEvent(sender, last_string);
            e.Handled = true;
        }
        if (e.KeyCode == Keys.Escape)
        {
            // Escape clears the input and resets the history position to the newest entry, or to 0
            // when the history is empty.
            entry.Text = "";
            if (old_entries.Count > 0)
                old_entry_counter = old_entries.Count - 1;
            else
                old_entry_counter = 0;
            e.Handled = true;
        }
        if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
        {
            if (old_entries.Count > 0)
            {
                // Up and Down both show the entry at the counter and then step one entry older,
                // stopping at index 0, so repeated presses walk back to the first line and stay
                // there.
                entry.Text = old_entries[old_entry_counter];
                if (old_entry_counter > 0)
                    old_entry_counter -= 1;
                entry.SelectionStart = entry.Text.Length;
                entry.SelectionLength = 0;
            }
            e.Handled = true;
        }
    }

    public void Clr()
    {
        screen.Text = "";
    }

    public virtual void SetColor(Color text_color)
    {
        TextColor = text_color;
    }

    public string GetText()
    {
        return screen.Text;
    }

    public void WriteLine(string value)
    {
        // The log check runs on the caller's thread; a null or empty value writes nothing, not
        // even a line break.
        if (!log_enable) return;
        ControlUtils.InvokeIfReq(screen, delegate
        {
            if (string.IsNullOrEmpty(value)) return;
            // With the caret at the end and zero selection length, SelectionColor applies to the
            // appended text; the colour is then reset so that text echoed later uses the default.
            screen.SelectionStart = screen.TextLength;
            screen.SelectionLength = 0;
            screen.SelectionColor = TextColor;
            screen.AppendText(value);
            screen.AppendText("\r\n");
            screen.SelectionColor = screen.ForeColor;
            screen.SelectionStart = screen.TextLength;
        });
    }
}

/// <summary>
/// Safeguard against disposed objects which are technically present, but cannot be made valid again.
/// </summary>
class SafeRichTextBox : RichTextBox
{
    protected override void CreateHandle()
    {
        // Once the control is disposed, it returns without creating a window handle instead of
        // calling the base.
        if (this.IsDisposed)
            return;
        base.CreateHandle();
    }
}
