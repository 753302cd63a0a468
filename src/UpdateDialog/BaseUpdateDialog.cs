using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.Com;

namespace UpdateDialog
{
    /// <summary>
    /// Window of the firmware update dialogs: the log of the update, a progress bar, the OK button
    /// that each dialog binds to its update and a close button. The update runs on a worker thread
    /// and reports through UpdateData's delegates; the window closes with OK once it succeeded.
    /// </summary>
    public class BaseUpdateDialog : Form
    {
        public enum UpdateStatusEnum
        {
            InProgress,
            Success,
            Failed,
            Denied,
        }

        public delegate void LogTextFunc(string s);
        public delegate void LogSetupGuiFunc(UpdateStatusEnum state, bool show_progress, int perc = 0);
        public delegate void LogRemoveLastLineFunc();

        /// <summary>
        /// What an update sequence works on, and where it reports. State follows every
        /// LogSetupGui call, also when no window is bound (the runs without dialog).
        /// </summary>
        public class UpdateData
        {
            public readonly Target.Network Net;
            public readonly ComV3 Com;
            public readonly AppSettings Set;
            public UpdateStatusEnum State;
            public LogTextFunc LogText = delegate { };
            public LogRemoveLastLineFunc LogRemoveLastLine = delegate { };
            private LogSetupGuiFunc Gui;

            public UpdateData(Target.Network net, ComV3 com, AppSettings set)
            {
                Net = net;
                Com = com;
                Set = set;
            }

            public LogSetupGuiFunc LogSetupGui
            {
                get { return (st, show, perc) => { State = st; if (Gui != null) Gui(st, show, perc); }; }
                set { Gui = value; }
            }
        }

        protected Button OkButton;
        private Button CloseButton;
        private TextBox LogBox;
        private ProgressBar Progress;

        public BaseUpdateDialog()
        {
            Font = SystemFonts.MessageBoxFont;
            Text = "Firmware update";
            Icon = ControlUtils.GuiIcon();
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(600, 430);
            MinimizeBox = false;

            LogBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9F), BackColor = SystemColors.Window, Name = "LogBox" };
            Progress = new ProgressBar { Dock = DockStyle.Bottom, Height = 20, Visible = false, Name = "Progress" };
            OkButton = new Button { Text = "Update", Size = new Size(90, 27), Anchor = AnchorStyles.Top | AnchorStyles.Right, Name = "OkButton" };
            CloseButton = new Button { Text = "Cancel", Size = new Size(90, 27), Anchor = AnchorStyles.Top | AnchorStyles.Right,
                DialogResult = DialogResult.Cancel, Name = "CloseButton" };
            Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            OkButton.Location = new Point(bar.Width - 200, 7);
            CloseButton.Location = new Point(bar.Width - 100, 7);
            bar.Controls.Add(OkButton);
            bar.Controls.Add(CloseButton);
            Controls.Add(LogBox);
            Controls.Add(Progress);
            Controls.Add(bar);
            CancelButton = CloseButton;
        }

        /// <summary> Appends text to the log (from any thread) </summary>
        public void LogText(string s)
        {
            ControlUtils.InvokeIfReq(this, delegate { LogBox.AppendText(s); });
        }

        /// <summary> Removes the text after the last line break, to rewrite a progress line in place </summary>
        public void LogRemoveLastLine()
        {
            ControlUtils.InvokeIfReq(this, delegate
            {
                string t = LogBox.Text;
                LogBox.Text = t.Substring(0, t.LastIndexOf('\n') + 1);
                LogBox.SelectionStart = LogBox.TextLength;
                LogBox.ScrollToCaret();
            });
        }

        /// <summary>
        /// Sets the buttons and the progress bar for the state: nothing can be pressed while an
        /// update runs; after it, only closing is left, with OK when it succeeded.
        /// </summary>
        public void LogSetupGui(UpdateStatusEnum state, bool show_progress, int perc = 0)
        {
            ControlUtils.InvokeIfReq(this, delegate
            {
                Progress.Visible = show_progress;
                Progress.Value = Math.Max(0, Math.Min(100, perc));
                OkButton.Enabled = false;
                CloseButton.Enabled = state != UpdateStatusEnum.InProgress;
                CloseButton.Text = state == UpdateStatusEnum.Denied ? "Cancel" : "Close";
                if (state == UpdateStatusEnum.Success)
                {
                    CloseButton.DialogResult = DialogResult.OK;
                    AcceptButton = CloseButton;
                }
            });
        }
    }
}
