using System;
using System.Windows.Forms;
using Norlania.Com;

namespace UpdateDialog
{
    /// <summary>
    /// Base of the firmware update dialogs: a log text, a progress bar and the OK button that a
    /// dialog hooks to start its update. UpdateData carries what the update sequence works on and
    /// where it reports; without a dialog it only keeps the state.
    /// </summary>
    public class BaseUpdateDialog : Form
    {
        public enum UpdateStatusEnum { Idle, Denied, InProgress, Success, Failed }

        public delegate void LogTextFunc(string s);
        public delegate void LogSetupGuiFunc(UpdateStatusEnum state, bool show_progress, int perc);
        public delegate void LogRemoveLastLineFunc();

        public class UpdateData
        {
            public Target.Network Net;
            public ComV3 Com;
            public AppSettings Set;
            public UpdateStatusEnum State = UpdateStatusEnum.Idle;
            public LogTextFunc LogText = delegate { };
            public LogSetupGuiFunc LogSetupGui;
            public LogRemoveLastLineFunc LogRemoveLastLine = delegate { };

            public UpdateData(Target.Network net, ComV3 com, AppSettings set)
            {
                Net = net;
                Com = com;
                Set = set;
                LogSetupGui = delegate (UpdateStatusEnum state, bool show_progress, int perc) { State = state; };
            }
        }

        protected Button OkButton = new Button { Text = "OK", Dock = DockStyle.Bottom };
        private Button CloseButton = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
        private ProgressBar Progress = new ProgressBar { Dock = DockStyle.Bottom, Visible = false };
        private TextBox Log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private UpdateStatusEnum State = UpdateStatusEnum.Idle;

        public BaseUpdateDialog()
        {
            Text = "Update";
            Width = 640;
            Height = 480;
            Controls.Add(Log);
            Controls.Add(Progress);
            Controls.Add(OkButton);
            Controls.Add(CloseButton);
            CancelButton = CloseButton;
            FormClosing += (s, e) => e.Cancel = (State == UpdateStatusEnum.InProgress);
        }

        protected void LogText(string s)
        {
            ControlUtils.InvokeIfReq(this, () => Log.AppendText(s.Replace("\r\n", "\n").Replace("\n", "\r\n")));
        }

        protected void LogRemoveLastLine()
        {
            ControlUtils.InvokeIfReq(this, () =>
            {
                string t = Log.Text.TrimEnd('\r', '\n');
                int n = t.LastIndexOf('\n');
                Log.Text = n < 0 ? "" : t.Substring(0, n + 1);
            });
        }

        /// <summary>
        /// OK starts the update only before it ran; after a success Close ends the dialog with OK.
        /// </summary>
        protected void LogSetupGui(UpdateStatusEnum state, bool show_progress, int perc)
        {
            ControlUtils.InvokeIfReq(this, () =>
            {
                State = state;
                Progress.Visible = show_progress;
                Progress.Value = Math.Max(0, Math.Min(100, perc));
                OkButton.Enabled = (state == UpdateStatusEnum.Idle);
                CloseButton.Enabled = (state != UpdateStatusEnum.InProgress);
                if (state == UpdateStatusEnum.Success) CloseButton.DialogResult = DialogResult.OK;
            });
        }
    }
}
