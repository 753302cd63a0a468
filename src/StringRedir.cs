/*
 * Mirrors written text into a RichTextBox in a chosen colour and also forwards it to the console
 * writer captured at construction. Each public write checks whether it is on the box's UI thread:
 * if so it appends at once, otherwise it queues the append with BeginInvoke and returns before the
 * text appears.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class StringRedir : StringWriter {
    private RichTextBox Box;
    private TextWriter ConOut;
    private Color TextColor = Color.White;

    public StringRedir(ref RichTextBox textBox) {
        this.Box = textBox;
        // Captured once, so a later Console.SetOut(this) still forwards to the previous writer
        // rather than back into this one.
        this.ConOut = Console.Out;
    }

    public override void WriteLine(string value) {
        if (Box.InvokeRequired) {
            _ = Box.BeginInvoke(new Action<string>(WriteLine_internal), new object[] { value });
        } else {
            WriteLine_internal(value);
        }
    }

    private void WriteLine_internal(string value) {
        // A null or empty line writes nothing at all, not even the line break or the console copy.
        if (!string.IsNullOrEmpty(value)) {
            // An empty selection at the end makes SelectionColor apply to the text appended next.
            Box.SelectionStart = Box.TextLength;
            Box.SelectionLength = 0;
            Box.SelectionColor = TextColor;
            Box.AppendText(value);
            Box.AppendText("\r\n");
            // Restores the default colour so later text is not left in TextColor.
            Box.SelectionColor = Box.ForeColor;
            Box.SelectionStart = Box.TextLength;
            //store text in raw vault too
            ConOut.WriteLine(value);
        }
    }

    public override void WriteLine() {
        if (Box.InvokeRequired) {
            _ = Box.BeginInvoke(new MethodInvoker(delegate () {
                WriteLine_internal();
            }));
        } else {
            WriteLine_internal();
        }
    }
    private void WriteLine_internal() {
        // The colour is not set here, so the break takes whatever selection colour is current.
        Box.AppendText("\r\n");
        Box.SelectionStart = Box.TextLength;
        //store text in raw vault too
        ConOut.WriteLine();
    }
    public override void Write(string value) {
        if (Box.InvokeRequired) {
            _ = Box.BeginInvoke(new Action<string>(Write_internal), new object[] { value });
        } else {
            Write_internal(value);
        }
    }
    private void Write_internal(string value) {
        Box.SelectionStart = Box.TextLength;
        Box.SelectionLength = 0;
        Box.SelectionColor = TextColor;
        Box.AppendText(value);
        Box.SelectionColor = Box.ForeColor;
        Box.SelectionStart = Box.TextLength;
        //store text in raw vault too
        ConOut.Write(value);
    }

    public void SetColor(Color text_color) {
        // Only affects writes that run after this call, including queued ones still waiting.
        TextColor = text_color;
    }
}
