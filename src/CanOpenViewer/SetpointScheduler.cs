using System;
using System.Windows.Forms;

namespace CanOpenViewer
{
	public partial class SetpointScheduler : Form
	{
		private readonly SetpointSchedulerParams Params;
		private readonly SetpointPoint[] Edited = new SetpointPoint[SetpointSchedulerParams.NSet];

		/// <summary>
		/// Edits sp: its points and enable are replaced by the form's on OK.
		/// </summary>
		public SetpointScheduler(SetpointSchedulerParams sp)
		{
			InitializeComponent();
			Params = sp;
			for (int i = 0; i < SetpointSchedulerParams.NSet; ++i)
			{
				SetpointDGV.Rows.Add(new object[] { sp.Points[i].Time, sp.Points[i].Set });
			}
			SchedulerEnable.Checked = sp.Enable;
			SetpointDGV.Enabled = sp.Enable;
			SetpointDGV.CellValueChanged += (s, e) => ValidateForm();
			OkButton.Click += (s, e) => {
				Params.Enable = SchedulerEnable.Checked;
				Array.Copy(Edited, Params.Points, Edited.Length);
			};
			ValidateForm();
		}

		private void SchedulerEnable_CheckedChanged(object sender, EventArgs e)
		{
			// Disabling the grid keeps the rows visible but blocks editing while the scheduler is
			// off.
			SetpointDGV.Enabled = SchedulerEnable.Checked;
		}

		/// <summary>
		/// A cell that doesn't parse (time: seconds 0..; setpoint: 32-bit signed) turns red and
		/// disables OK.
		/// </summary>
		private void ValidateForm()
		{
			bool ok = true;
			for (int i = 0; i < Edited.Length; ++i)
			{
				DataGridViewCellCollection cells = SetpointDGV.Rows[i].Cells;
				uint time;
				int set;
				bool tok = uint.TryParse(Convert.ToString(cells[0].Value), out time);
				bool sok = int.TryParse(Convert.ToString(cells[1].Value), out set);
				cells[0].Style.BackColor = tok ? System.Drawing.SystemColors.Window : System.Drawing.Color.Red;
				cells[1].Style.BackColor = sok ? System.Drawing.SystemColors.Window : System.Drawing.Color.Red;
				Edited[i] = new SetpointPoint { Time = time, Set = set };
				ok &= tok && sok;
			}
			OkButton.Enabled = ok;
		}
	}


	public class SetpointSchedulerParams
	{
		public const int NSet = 10;
		public SetpointSchedulerParams()
		{
			Enable = false;
			Points = new SetpointPoint[NSet];
			for (int i = 0; i < NSet; ++i) Points[i] = new SetpointPoint();
		}

		/// <summary>
		/// The setpoint in force at the given time from the schedule start: the points run in
		/// order, each for its Time seconds. False when the scheduler is disabled or the schedule
		/// is over.
		/// </summary>
		public bool SetpointAt(double seconds, out int set)
		{
			set = 0;
			double end = 0;
			for (int i = 0; Enable && i < NSet; ++i)
			{
				end += Points[i].Time;
				if (seconds < end)
				{
					set = Points[i].Set;
					return true;
				}
			}
			return false;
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
