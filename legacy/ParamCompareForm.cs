/*
 * Compares parameter values saved in a file against values read from a target device and lists
 * only the parameters whose values differ. The constructor indexes the file parameters by
 * formatted path name and starts a refresh. StartRefresh runs DoDownloadAndCheck on a worker task,
 * which reads parameters in runs of consecutive indices into Root.ParamDatas and fills GuiData
 * with differing entries. The form thread then copies GuiData into the grid, tagging each row with
 * its entry, so GuiData and the rows stay paired. Writing selected rows sends the file values and
 * removes the written rows from both lists, and closing the form sets download_abort_req so the
 * worker stops between reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Norlania.Com;
using Norlania.Properties;

internal class ParamCompareForm : BaseDialog
{
	/// <summary>
	/// One grid row: Cells holds path name, file value and target value in column order, and Desc
	/// maps the row back to its FileParams key. As a struct, GuiData.Remove matches an entry by
	/// field values, so the copy stored in a row's Tag finds its list element through the same
	/// Cells array and Desc reference.
	/// </summary>
	private struct ParCompEntry
	{
		public object[] Cells;

		public ParamDesc Desc;

		public ParCompEntry(object[] o, ParamDesc d)
		{
			this.Cells = o;
			this.Desc = d;
		}
	}

	/// <summary>
	/// Set to null by Disconnect, and SetValButton_Click then refuses to write.
	/// </summary>
	private ComV3 MCom;

	private List<ParCompEntry> GuiData = new List<ParCompEntry>();

	/// <summary>
	/// Keyed by ParamDesc.FormatPathName(), the same key DoDownloadAndCheck and WriteValueToTarget
	/// use to find a file parameter.
	/// </summary>
	private Dictionary<string, Param> FileParams = new Dictionary<string, Param>();

	/// <summary>
	/// Polled by the worker after each block read; set when the form closes and reset at the start
	/// of each run.
	/// </summary>
	private bool download_abort_req;

	private IContainer components;

	private TableLayoutPanel tableLayoutPanel1;

	private Button OkButton;

	private FlowLayoutPanel flowLayoutPanel1;

	private PictureBox LogoBox;

	private Label InfoLabel;

	private ToolStrip toolStrip1;

	private ToolStripDropDownButton MenuButton;

	private ToolStripMenuItem setParameterToDefaultToolStripMenuItem;

	private ToolStripSeparator toolStripSeparator3;

	private ToolStripMenuItem exportToCSVToolStripMenuItem;

	private ToolStripProgressBar OpProgress;

	private DataGridView ParamView;

	private DataGridViewTextBoxColumn ParamColumn;

	private DataGridViewTextBoxColumn FileColumn;

	private DataGridViewTextBoxColumn TargetColumn;

	private ToolStripMenuItem refreshToolStripMenuItem;

	public ParamCompareForm(List<Param> file_params, MainForm root, ComV3 mcom, int target_n)
		: base(root, target_n)
	{
		InitializeComponent();
		MCom = mcom;
		base.Icon = MainForm.GlobalIcon;
		if (root.Connected)
		{
			base.Text = "ONLINE <-> FILE parameter compare";
		}
		else
		{
			base.Text = "OFFLINE <-> FILE parameter compare";
		}
		foreach (Param file_param in file_params)
		{
			// Dictionary.Add throws on a repeated key, so two file parameters with the same path
			// name make construction fail.
			FileParams.Add(file_param.Desc.FormatPathName(), file_param);
		}
		// Closing only raises the flag; the worker returns false after its current block read.
		base.FormClosed += delegate
		{
			download_abort_req = true;
		};
		for (int i = 0; i < ParamView.Columns.Count; i++)
		{
			ParamView.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
		}
		StartRefresh();
	}

	private void StartRefresh()
	{
		InfoLabel.Text = "";
		MenuButton.Enabled = false;
		OpProgress.Visible = true;
		ParamView.Rows.Clear();
		GuiData.Clear();
		Task.Run(delegate
		{
			// Reset inside the task, so a refresh starts with the flag cleared.
			download_abort_req = false;
			try
			{
				bool flag = DoDownloadAndCheck();
				// Control updates are marshalled to the form thread; GuiData is copied into the
				// grid only after the worker has finished filling it.
				ControlUtils.InvokeIfReq(this, delegate
				{
					OpProgress.Visible = false;
					ParamView.Rows.Clear();
					if (flag)
					{
						for (int i = 0; i < GuiData.Count; i++)
						{
							ParamView.Rows.Add(GuiData[i].Cells);
							ParamView.Rows[i].Tag = GuiData[i];
						}
						string levelName;
						// With fused targets the level name comes from target 0, otherwise from
						// the target this dialog was opened for.
						if (AppSet.ProjectFuseTargets)
						{
							int num = Net.Targets[0].StatusData.UserLevel;
							levelName = base.StatusViewer.Desc[0, base.Root.Language].UserLevelNames[num];
						}
						else
						{
							int num = Net.Targets[TargetN].StatusData.UserLevel;
							levelName = base.StatusViewer.Desc[TargetN, base.Root.Language].UserLevelNames[num];
						}
						InfoLabel.Text = $"Parameters list for user level '{levelName}'";
						LOG.Info("Download completed");
					}
					else
					{
						LOG.Info("Download aborted");
					}
					OkButton.Text = "&Close";
					MenuButton.Enabled = true;
				});
			}
			catch (Exception ex)
			{
				ControlUtils.InvokeIfReq(this, delegate
				{
					LOG.Error("ParamCompareForm: " + ex.Message, ex);
					// Any exception raised while updating the controls here is ignored.
					try
					{
						InfoLabel.Text = "Error:" + ex.Message;
						OpProgress.Visible = false;
						OkButton.Text = "Close";
					}
					catch
					{
					}
				});
			}
		});
	}

	/// <summary>
	/// Returns true once every table of the handled targets has been read and compared, or false
	/// when aborted; throws if a read reply is not OK. All targets are handled when
	/// ProjectFuseTargets is set, otherwise only TargetN.
	/// </summary>
	private bool DoDownloadAndCheck()
	{
		int progress = 0;
		for (int i = 0; i < Net.Targets.Length; i++)
		{
			if (!AppSet.ProjectFuseTargets && i != TargetN)
			{
				continue;
			}
			Target.Target target = Net.Targets[i];
			byte userLevel = target.StatusData.UserLevel;
			string ulName = base.StatusViewer.Desc[i, base.Root.Language].UserLevelNames[userLevel];
			uint tableN = base.Root.ParamDesc[i, base.Root.Language].GetTableN();
			for (byte b2 = 0; b2 < tableN; b2++)
			{
				List<ushort> paramIdxList = base.Root.ParamDesc[i, base.Root.Language].GetParamIdxList(i, userLevel, b2);
				// Sorting makes consecutive indices adjacent, so they can be read as one block.
				paramIdxList.Sort();
				int num2 = 0;
				while (num2 < paramIdxList.Count)
				{
					ReplyResult replyResult = ReplyResult.OK;
					ushort startacq = paramIdxList[num2];
					// Grows the run while the next index is exactly startacq + num3 and the run is
					// shorter than WorkingReadParN. Example: indices 4,5,6,9 with WorkingReadParN
					// 8 read P4..P6 as one request and then P9 alone; with WorkingReadParN 2 they
					// read P4..P5, then P6, then P9.
					ushort num3 = 1;
					while (true)
					{
						if (num3 < AppSet.WorkingReadParN)
						{
							if (num2 + num3 >= paramIdxList.Count || paramIdxList[num2 + num3] != (int)startacq + num3)
							{
								break;
							}
							num3++;
							continue;
						}
						break;
					}
					// When the target is offline no read is made, replyResult stays OK, and the
					// comparison uses the values already held in ParamDatas.
					if (target.Connected)
					{
						replyResult = target.Param_ReadData(MCom, 31, startacq, num3, b2, base.Root.ParamDatas[i][b2]);
					}
					if (replyResult != 0)
					{
						throw new Exception($"Can't read P{paramIdxList[num2]:d3} (r={replyResult})");
					}
					num2 += num3;
					// Percent of the target's whole descriptor list, e.g. 30 read of 120 gives 25;
					// clamped to 100, and the UI is updated only when the value changes.
					int num4 = (int)Math.Round(100.0 * (double)num2 / (double)base.Root.ParamDesc[i, base.Root.Language].Count);
					if (num4 > 100)
					{
						num4 = 100;
					}
					if (progress != num4)
					{
						progress = num4;
						ControlUtils.InvokeIfReq(this, delegate
						{
							OpProgress.Value = progress;
							int count = base.Root.ParamDesc[i, base.Root.Language].Count;
							InfoLabel.Text = $"Checking values for user level '{ulName}'\r\n {num2}/{count} parameters ({progress}%)";
						});
					}
					if (download_abort_req)
					{
						return false;
					}
				}
				// After the table's reads, each descriptor of this table is compared; descriptors
				// missing from the file are logged and skipped.
				ParamDescList paramDescList = base.Root.ParamDesc[i, base.Root.Language];
				for (int j = 0; j < paramDescList.Count; j++)
				{
					ParamDesc paramDesc = paramDescList[j];
					string text = paramDesc.FormatPathName();
					if (paramDesc.Table != b2)
					{
						continue;
					}
					Param param = null;
					if (FileParams.ContainsKey(text))
					{
						param = FileParams[text];
					}
					else
					{
						LOG.Warning($"{text}: file do not contain parameters, skipping");
						continue;
					}
					switch (paramDesc.Kind)
					{
					case ParamDesc.DisplayKind.Numeric:
					case ParamDesc.DisplayKind.List:
					case ParamDesc.DisplayKind.Bitfield:
					{
						ComV3.ParamData data3 = base.Root.ParamDatas[i][b2][paramDesc.NumberLo];
						// A null entry means no target value is held, so the parameter is not
						// listed.
						if (data3 != null && data3.Value != param.Data[0].Value)
						{
							object[] array5 = new object[3]
							{
								text,
								paramDesc.FormatValue(param.Data[0].Value),
								paramDesc.FormatValue(data3.Value)
							};
							LOG.Info($"{array5[0]}: FILE={array5[1]} TARGET={array5[2]}");
							GuiData.Add(new ParCompEntry(array5, paramDesc));
						}
						break;
					}
					case ParamDesc.DisplayKind.Numeric2:
					{
						ComV3.ParamData data = base.Root.ParamDatas[i][b2][paramDesc.NumberLo];
						ComV3.ParamData data2 = base.Root.ParamDatas[i][b2][paramDesc.NumberHi];
						if (data != null && data2 != null && param.Data.Length >= 2 && (param.Data[0].Value != data.Value || param.Data[1].Value != data2.Value))
						{
							// Two 16-bit words are joined with the low word first, e.g. Lo 0x0010
							// and Hi 0x0002 give 0x00020010, so FormatValue sees the full value.
							uint value = param.Data[0].Value | (uint)((int)param.Data[1].Value << 16);
							uint value2 = data.Value | (uint)((int)data2.Value << 16);
							object[] array3 = new object[3]
							{
								text,
								paramDesc.FormatValue(value),
								paramDesc.FormatValue(value2)
							};
							LOG.Info($"{array3[0]}: FILE={array3[1]} TARGET={array3[2]}");
							GuiData.Add(new ParCompEntry(array3, paramDesc));
						}
						break;
					}
					case ParamDesc.DisplayKind.Graph:
					case ParamDesc.DisplayKind.GraphXY:
					{
						// Stays true while every point with a target value matches and is cleared
						// at the first difference. For GraphXY, file data holds X values in
						// Data[0..NPoints-1] and Y values in Data[NPoints..2*NPoints-1], e.g.
						// NPoints 3 puts X in Data[0..2] and Y in Data[3..5]; Graph compares only
						// Y, with X taken from the descriptor's XValues.
						bool flag = true;
						for (int k = 0; k < paramDesc.NPoints; k++)
						{
							if (paramDesc.Kind == ParamDesc.DisplayKind.GraphXY)
							{
								ComV3.ParamData data4 = base.Root.ParamDatas[i][b2][paramDesc.XNumbers[k]];
								if (data4 != null && data4.Value != param.Data[k].Value)
								{
									flag = false;
									break;
								}
								data4 = base.Root.ParamDatas[i][b2][paramDesc.YNumbers[k]];
								if (data4 != null && data4.Value != param.Data[paramDesc.NPoints + k].Value)
								{
									flag = false;
									break;
								}
							}
							else
							{
								ComV3.ParamData data5 = base.Root.ParamDatas[i][b2][paramDesc.YNumbers[k]];
								if (data5 != null && data5.Value != param.Data[k].Value)
								{
									flag = false;
									break;
								}
							}
						}
						if (!flag)
						{
							// Builds one "[x, y]" line per point, with stringBuilder for the
							// target and stringBuilder2 for the file; unread target values show as
							// "?".
							System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
							System.Text.StringBuilder stringBuilder2 = new System.Text.StringBuilder();
							for (int l = 0; l < paramDesc.NPoints; l++)
							{
								if (paramDesc.Kind == ParamDesc.DisplayKind.GraphXY)
								{
									ComV3.ParamData data6 = base.Root.ParamDatas[i][b2][paramDesc.XNumbers[l]];
									ComV3.ParamData data7 = base.Root.ParamDatas[i][b2][paramDesc.YNumbers[l]];
									stringBuilder.Append("[" + (data6 != null ? paramDesc.FormatXValue(data6.Value) : "?") + ", " + (data7 != null ? paramDesc.FormatYValue(data7.Value) : "?") + "]");
									stringBuilder2.Append("[" + paramDesc.FormatXValue(param.Data[l].Value) + ", " + paramDesc.FormatYValue(param.Data[paramDesc.NPoints + l].Value) + "]");
								}
								else
								{
									ComV3.ParamData data8 = base.Root.ParamDatas[i][b2][paramDesc.YNumbers[l]];
									stringBuilder.Append("[" + paramDesc.FormatXValue((uint)paramDesc.XValues[l]) + ", " + (data8 != null ? paramDesc.FormatYValue(data8.Value) : "?") + "]");
									stringBuilder2.Append("[" + paramDesc.FormatXValue((uint)paramDesc.XValues[l]) + ", " + paramDesc.FormatYValue(param.Data[l].Value) + "]");
								}
								if (l < paramDesc.NPoints - 1)
								{
									stringBuilder.Append("\r\n");
									stringBuilder2.Append("\r\n");
								}
							}
							object[] array4 = new object[3]
							{
								text,
								stringBuilder2.ToString(),
								stringBuilder.ToString()
							};
							LOG.Info($"P{array4[0]}: FILE={array4[1]}, TARGET={array4[2]}");
							GuiData.Add(new ParCompEntry(array4, paramDesc));
						}
						break;
					}
					case ParamDesc.DisplayKind.String:
					{
						// One word per descriptor number: array2 holds the file words and array
						// holds the target words, compared position by position.
						ushort[] numbers = paramDesc.GetNumbers();
						uint[] array = new uint[numbers.Length];
						uint[] array2 = new uint[numbers.Length];
						bool flag2 = true;
						for (int m = 0; m < numbers.Length; m++)
						{
							ComV3.ParamData data9 = base.Root.ParamDatas[i][b2][numbers[m]];
							array2[m] = param.Data[m].Value;
							// A target word with no data counts as equal.
							array[m] = data9 != null ? data9.Value : array2[m];
							if (array[m] != array2[m])
							{
								flag2 = false;
							}
						}
						if (!flag2)
						{
							string[] obj = new string[3]
							{
								text,
								paramDesc.FormatValueStr(array2),
								paramDesc.FormatValueStr(array)
							};
							LOG.Info($"{obj[0]}: FILE={obj[1]} TARGET={obj[2]}");
							GuiData.Add(new ParCompEntry(obj, paramDesc));
						}
						break;
					}
					default:
						break;
					}
				}
			}
		}
		return true;
	}

	private void OkButton_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Writes a header with each target's release data, then one line per GuiData entry with every
	/// cell followed by "; ".
	/// </summary>
	private void SaveListButton_Click(object sender, EventArgs e)
	{
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		saveFileDialog.FileName = "CompareParams.csv";
		saveFileDialog.Filter = "Comma separated value (*.csv)|*.csv|All files (*.*)|*.*";
		saveFileDialog.InitialDirectory = Environment.CurrentDirectory;
		if (saveFileDialog.ShowDialog() != DialogResult.OK)
		{
			LOG.Add(LOG.Level.D3_HEAVYDBG, LOG.Kind.INFO, "Not default list export aborted");
			return;
		}
		System.IO.TextWriter textWriter = new System.IO.StreamWriter(saveFileDialog.FileName);
		textWriter.WriteLine("");
		textWriter.WriteLine("#### BSIv3 - Compare parameter list");
		textWriter.WriteLine("# InterfaceRelease: {0}", Application.ProductVersion.ToString());
		textWriter.WriteLine("# List created on: {0}", DateTime.Now.ToString());
		textWriter.WriteLine();
		for (int i = 0; i < Net.Targets.Length; i++)
		{
			textWriter.WriteLine("# {0}", Net.Targets[i].Name);
			textWriter.WriteLine("# BtlVer = {0}", Net.Targets[i].ConfData.BtlRel.ToString());
			textWriter.WriteLine("# AplVer = {0}", Net.Targets[i].ConfData.AplRel.ToString());
			textWriter.WriteLine("# AplRepo = {0}", Net.Targets[i].ConfData.AplRepo.ToString());
			textWriter.WriteLine("# AplCrc = {0}", $"0x{Net.Targets[i].ConfData.AplCrc:X4}");
			textWriter.WriteLine();
		}
		textWriter.WriteLine();
		textWriter.WriteLine("Parameter; Default; Value");
		for (int j = 0; j < GuiData.Count; j++)
		{
			for (int k = 0; k < GuiData[j].Cells.Length; k++)
			{
				textWriter.Write(GuiData[j].Cells[k]);
				textWriter.Write("; ");
			}
			textWriter.WriteLine();
		}
		textWriter.Close();
		MessageBox.Show($"The list has beed exported to file\r\n{saveFileDialog.FileName}", "Completed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}

	/// <summary>
	/// Needs a connection; passes the selected rows on for writing.
	/// </summary>
	private void SetValButton_Click(object sender, EventArgs e)
	{
		if (MCom == null)
		{
			LOG.Error("Unable to set value: target is disconnected");
			MessageBox.Show("Unable to set value: target is disconnected", "Target error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
		else
		{
			if (ParamView.SelectedRows == null)
			{
				return;
			}
			List<DataGridViewRow> list = new List<DataGridViewRow>();
			foreach (DataGridViewRow selectedRow in ParamView.SelectedRows)
			{
				list.Add(selectedRow);
			}
			WriteValueToTarget(list);
		}
	}

	/// <summary>
	/// Writes the file's values for the selected rows to the target, then removes each row reported
	/// written from both GuiData and the grid. On BasicError nothing is removed; on a partial write
	/// the written/total counts are shown.
	/// </summary>
	private void WriteValueToTarget(List<DataGridViewRow> rows)
	{
		List<Param> list = new List<Param>();
		for (int i = 0; i < rows.Count; i++)
		{
			if (rows[i].Tag is ParCompEntry)
			{
				string key = ((ParCompEntry)rows[i].Tag).Desc.FormatPathName();
				if (FileParams.ContainsKey(key))
				{
					list.Add(FileParams[key]);
				}
			}
		}
		Param.WriteParListRes writeParListRes = Param.WriteParList(AppSet, Net, MCom, list, base.Root.ParamDatas);
		if (!writeParListRes.BasicError)
		{
			if (writeParListRes.UserPars.Count != writeParListRes.UserParsOk.Count)
			{
				MessageBox.Show($"Written {writeParListRes.UserParsOk.Count}/{writeParListRes.UserPars.Count} params", "Cannot write parameter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			for (int j = 0; j < rows.Count; j++)
			{
				// Every row's Tag was set to a ParCompEntry when the grid was filled, so the cast
				// holds.
				ParCompEntry parCompEntry = (ParCompEntry)rows[j].Tag;
				if (writeParListRes.UserParsOkContains(parCompEntry.Desc))
				{
					GuiData.Remove(parCompEntry);
					ParamView.Rows.Remove(rows[j]);
				}
			}
		}
		else
		{
			MessageBox.Show("Cannot write selected parameters", "Write error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// A null argument keeps the current connection.
	/// </summary>
	public override void Connect(ComV3 mcom)
	{
		if (mcom != null)
		{
			MCom = mcom;
		}
	}

	public override void Disconnect()
	{
		MCom = null;
	}

	private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
	{
		StartRefresh();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Lays out a toolbar with the menu and the progress bar above a table holding the info row,
	/// the grid and the close button; the grid is read-only with full-row selection, which
	/// SetValButton_Click relies on.
	/// </summary>
	private void InitializeComponent()
	{
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
		tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		OkButton = new System.Windows.Forms.Button();
		ParamView = new System.Windows.Forms.DataGridView();
		ParamColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		FileColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		TargetColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
		LogoBox = new System.Windows.Forms.PictureBox();
		InfoLabel = new System.Windows.Forms.Label();
		toolStrip1 = new System.Windows.Forms.ToolStrip();
		MenuButton = new System.Windows.Forms.ToolStripDropDownButton();
		setParameterToDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
		exportToCSVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		OpProgress = new System.Windows.Forms.ToolStripProgressBar();
		tableLayoutPanel1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)ParamView).BeginInit();
		flowLayoutPanel1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)LogoBox).BeginInit();
		toolStrip1.SuspendLayout();
		base.SuspendLayout();
		tableLayoutPanel1.ColumnCount = 2;
		tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		tableLayoutPanel1.Controls.Add(OkButton, 0, 2);
		tableLayoutPanel1.Controls.Add(ParamView, 0, 1);
		tableLayoutPanel1.Controls.Add(flowLayoutPanel1, 0, 0);
		tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
		tableLayoutPanel1.Location = new System.Drawing.Point(0, 32);
		tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
		tableLayoutPanel1.Name = "tableLayoutPanel1";
		tableLayoutPanel1.RowCount = 3;
		tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
		tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
		tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
		tableLayoutPanel1.Size = new System.Drawing.Size(586, 417);
		tableLayoutPanel1.TabIndex = 0;
		OkButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		OkButton.AutoSize = true;
		OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
		OkButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		OkButton.Location = new System.Drawing.Point(4, 373);
		OkButton.Margin = new System.Windows.Forms.Padding(4);
		OkButton.Name = "OkButton";
		OkButton.Padding = new System.Windows.Forms.Padding(5);
		OkButton.Size = new System.Drawing.Size(100, 40);
		OkButton.TabIndex = 0;
		OkButton.Text = "&Ok";
		OkButton.UseVisualStyleBackColor = true;
		OkButton.Click += new System.EventHandler(OkButton_Click);
		ParamView.AllowUserToAddRows = false;
		ParamView.AllowUserToDeleteRows = false;
		ParamView.AllowUserToResizeRows = false;
		dataGridViewCellStyle.BackColor = System.Drawing.Color.LightGray;
		ParamView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle;
		ParamView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
		ParamView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		ParamView.Columns.AddRange(ParamColumn, FileColumn, TargetColumn);
		tableLayoutPanel1.SetColumnSpan(ParamView, 2);
		ParamView.Dock = System.Windows.Forms.DockStyle.Fill;
		ParamView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
		ParamView.Location = new System.Drawing.Point(4, 44);
		ParamView.Margin = new System.Windows.Forms.Padding(4);
		ParamView.Name = "ParamView";
		ParamView.ReadOnly = true;
		ParamView.RowHeadersVisible = false;
		ParamView.RowHeadersWidth = 51;
		ParamView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		ParamView.Size = new System.Drawing.Size(578, 321);
		ParamView.TabIndex = 1;
		ParamColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		ParamColumn.HeaderText = "Param";
		ParamColumn.MinimumWidth = 6;
		ParamColumn.Name = "ParamColumn";
		ParamColumn.ReadOnly = true;
		FileColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
		dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
		FileColumn.DefaultCellStyle = dataGridViewCellStyle2;
		FileColumn.HeaderText = "File";
		FileColumn.MinimumWidth = 6;
		FileColumn.Name = "FileColumn";
		FileColumn.ReadOnly = true;
		FileColumn.Width = 48;
		TargetColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
		dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
		TargetColumn.DefaultCellStyle = dataGridViewCellStyle3;
		TargetColumn.HeaderText = "Target";
		TargetColumn.MinimumWidth = 6;
		TargetColumn.Name = "TargetColumn";
		TargetColumn.ReadOnly = true;
		TargetColumn.Width = 63;
		tableLayoutPanel1.SetColumnSpan(flowLayoutPanel1, 2);
		flowLayoutPanel1.Controls.Add(LogoBox);
		flowLayoutPanel1.Controls.Add(InfoLabel);
		flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
		flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
		flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
		flowLayoutPanel1.Name = "flowLayoutPanel1";
		flowLayoutPanel1.Size = new System.Drawing.Size(586, 40);
		flowLayoutPanel1.TabIndex = 4;
		LogoBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
		LogoBox.Image = Resources.Copy;
		LogoBox.Location = new System.Drawing.Point(4, 4);
		LogoBox.Margin = new System.Windows.Forms.Padding(4);
		LogoBox.Name = "LogoBox";
		LogoBox.Size = new System.Drawing.Size(32, 32);
		LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		LogoBox.TabIndex = 4;
		LogoBox.TabStop = false;
		InfoLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
		InfoLabel.AutoSize = true;
		InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		InfoLabel.Location = new System.Drawing.Point(44, 12);
		InfoLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
		InfoLabel.Name = "InfoLabel";
		InfoLabel.Size = new System.Drawing.Size(24, 15);
		InfoLabel.TabIndex = 3;
		InfoLabel.Text = " <>";
		toolStrip1.AutoSize = false;
		toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
		toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { MenuButton, OpProgress });
		toolStrip1.Location = new System.Drawing.Point(0, 0);
		toolStrip1.Name = "toolStrip1";
		toolStrip1.Size = new System.Drawing.Size(586, 32);
		toolStrip1.TabIndex = 3;
		toolStrip1.Text = "toolStrip1";
		MenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		MenuButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { setParameterToDefaultToolStripMenuItem, refreshToolStripMenuItem, toolStripSeparator3, exportToCSVToolStripMenuItem });
		MenuButton.Image = Resources.List;
		MenuButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		MenuButton.Name = "MenuButton";
		MenuButton.Padding = new System.Windows.Forms.Padding(5);
		MenuButton.ShowDropDownArrow = false;
		MenuButton.Size = new System.Drawing.Size(34, 29);
		setParameterToDefaultToolStripMenuItem.Image = Resources.Write;
		setParameterToDefaultToolStripMenuItem.Name = "setParameterToDefaultToolStripMenuItem";
		setParameterToDefaultToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Control;
		setParameterToDefaultToolStripMenuItem.Size = new System.Drawing.Size(249, 22);
		setParameterToDefaultToolStripMenuItem.Text = "Write selected to target";
		setParameterToDefaultToolStripMenuItem.Click += new System.EventHandler(SetValButton_Click);
		refreshToolStripMenuItem.Image = Resources.Refresh2;
		refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
		refreshToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control;
		refreshToolStripMenuItem.Size = new System.Drawing.Size(249, 22);
		refreshToolStripMenuItem.Text = "Refresh";
		refreshToolStripMenuItem.Click += new System.EventHandler(refreshToolStripMenuItem_Click);
		toolStripSeparator3.Name = "toolStripSeparator3";
		toolStripSeparator3.Size = new System.Drawing.Size(246, 6);
		exportToCSVToolStripMenuItem.Image = Resources.Save;
		exportToCSVToolStripMenuItem.Name = "exportToCSVToolStripMenuItem";
		exportToCSVToolStripMenuItem.Size = new System.Drawing.Size(249, 22);
		exportToCSVToolStripMenuItem.Text = "Export to CSV";
		exportToCSVToolStripMenuItem.Click += new System.EventHandler(SaveListButton_Click);
		OpProgress.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
		OpProgress.Name = "OpProgress";
		OpProgress.Size = new System.Drawing.Size(225, 29);
		OpProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		base.AcceptButton = OkButton;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(586, 449);
		base.Controls.Add(tableLayoutPanel1);
		base.Controls.Add(toolStrip1);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
		base.Margin = new System.Windows.Forms.Padding(4);
		base.MinimumSize = new System.Drawing.Size(480, 320);
		base.Name = "ParamCompareForm";
		tableLayoutPanel1.ResumeLayout(false);
		tableLayoutPanel1.PerformLayout();
		((System.ComponentModel.ISupportInitialize)ParamView).EndInit();
		flowLayoutPanel1.ResumeLayout(false);
		flowLayoutPanel1.PerformLayout();
		((System.ComponentModel.ISupportInitialize)LogoBox).EndInit();
		toolStrip1.ResumeLayout(false);
		toolStrip1.PerformLayout();
		base.ResumeLayout(false);
	}
}
