using System;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Norlania.Com;

// Norlania.Util: imported by HilEngine, which takes nothing from it
namespace Norlania.Util
{
}

namespace Norlania.EpromParam
{
	/// <summary>
	/// Fieldbus module utility: shows the identity and state of the module read through the gate.
	/// </summary>
	public class UtilDialog : Form
	{
		private readonly IHilComGate Gate;
		private readonly TextBox InfoBox = new TextBox();
		private readonly Button ReadButton = new Button();

		public UtilDialog(IHilComGate gate)
		{
			Gate = gate;
			Text = "Fieldbus utility";
			ClientSize = new Size(640, 300);
			InfoBox.Multiline = true;
			InfoBox.ReadOnly = true;
			InfoBox.ScrollBars = ScrollBars.Both;
			InfoBox.WordWrap = false;
			InfoBox.Dock = DockStyle.Fill;
			ReadButton.Text = "Read";
			ReadButton.Dock = DockStyle.Bottom;
			ReadButton.Click += (s, e) => ReadInfo();
			Controls.Add(InfoBox);
			Controls.Add(ReadButton);
			Shown += (s, e) => ReadInfo();
		}

		/// <summary> The module's hardware identity, system info and system status </summary>
		public static string ModuleInfo(IHilComGate gate)
		{
			StringBuilder sb = new StringBuilder();
			object[] parts = { RcxCom.ReadHwIdent(gate), RcxCom.ReadSysInfo(gate), RcxCom.ReadSysStatus(gate) };
			string[] names = { "HwIdent", "SysInfo", "SysStatus" };
			for (int i = 0; i < parts.Length; i++)
				sb.AppendFormat("{0}: {1}\r\n", names[i], parts[i] != null ? parts[i].ToString() : "not available");
			return sb.ToString();
		}

		private void ReadInfo()
		{
			ReadButton.Enabled = false;
			InfoBox.Text = "Reading ...";
			Task.Run(() => ModuleInfo(Gate)).ContinueWith(t => ControlUtils.InvokeIfReq(this, () =>
			{
				InfoBox.Text = t.IsFaulted ? t.Exception.InnerException.Message : t.Result;
				ReadButton.Enabled = true;
			}));
		}
	}
}
