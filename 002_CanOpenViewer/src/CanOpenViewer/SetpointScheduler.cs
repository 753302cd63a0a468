using System;
using System.Windows.Forms;

namespace CanOpenViewer
{
	public partial class SetpointScheduler : Form
	{
		public SetpointScheduler(SetpointSchedulerParams sp)
		{
			InitializeComponent();
			// Reads exactly NSet rows, so sp.Points needs NSet non-null entries; the params
			// constructor leaves every array slot null.
			for (int i = 0; i < SetpointSchedulerParams.NSet; ++i)
			{
				SetpointDGV.Rows.Add(new object[] { sp.Points[i].Time, sp.Points[i].Set });
			}
			SchedulerEnable.Checked = sp.Enable;
		}

		private void SchedulerEnable_CheckedChanged(object sender, EventArgs e)
		{
			// Disabling the grid keeps the rows visible but blocks editing while the scheduler is
			// off.
			SetpointDGV.Enabled = SchedulerEnable.Checked;
		}

		private void ValidateForm()
		{
		}
	}


	public class SetpointSchedulerParams
	{
		public const int NSet = 10;
		public SetpointSchedulerParams()
		{
			Enable = false;
			Points = new SetpointPoint[NSet];
		}
		public bool Enable;
		public SetpointPoint[] Points;
	}

	public class SetpointPoint
	{
		public SetpointPoint()
		{
			Set = 0;
			Time = 0;
		}
		public uint Time;
		public int Set;
	}
}
