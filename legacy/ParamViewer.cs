/*
 * Shows and edits one parameter of a target device, picked by SetParam. Button clicks only set
 * request flags. UpdateViewer, which is given the ComV3 link, consumes those flags and then
 * refreshes in the same pass. UpdateParamValueAndGui reads the parameter words from the target
 * into the Root.ParamDatas cache, checks that every word is valid, and hands off by DisplayKind to
 * a display routine that fills the labels, LEDs or graph and table and hides Modify when the user
 * level is too low. ParamModify reads the current value, raises the user level if needed, asks for
 * a new value in a dialog chosen by kind, packs it into raw words, writes them and can update the
 * target's ParInfo block. SetParam must run before ResumeCom or UpdateViewer, because every other
 * method reads CurrentParamDesc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Norlania.Com;
using ScottPlot;

internal partial class ParamViewer : Viewer {
	/// <summary>
	/// One buffer, static and so shared by all instances, that ParamModify and
	/// DisplayParamValue_AsString both use to build string values. Each of them clears it before
	/// use.
	/// </summary>
	private static StringBuilder FormatSb = new StringBuilder();
	/// <summary>
	/// Set only by SetParam and read by every other method without a null check, so SetParam must
	/// be called first.
	/// </summary>
	private ParamDesc CurrentParamDesc;
	/// <summary>
	/// These request flags are set by the UI handlers and reset by UpdateViewer when it acts on
	/// them. ResumeCom clears all of them, so clicks made before a resume are dropped.
	/// </summary>
	private bool ParamWriteRequest = false;
	private bool SaveParamsRequest = false;
	private bool LoadParamsRequest = false;
	private bool NotDefaultRequest = false;
	private bool CompareParamsRequest = false;
	/// <summary>
	/// Placeholder texts built by SetParam. They are shown in gray while the cached value is
	/// invalid, or for graphs while no table cell is selected.
	/// </summary>
	private string RangeDfl;
	private string ValueDfl;
	/// <summary>
	/// Counts update passes for Graph and GraphXY kinds. The table is read only when the count is
	/// 0, so once every four passes.
	/// </summary>
	private int UpdateGraphXYCounter;
	/// <summary>
	/// Re-entrancy guard. If UpdateViewer is called again while a pass is still running, for
	/// example while a modal dialog from ParamModify is open, that call returns at once.
	/// </summary>
	private bool UpdateMutex;
	/// <summary>
	/// One LED per bitfield item, in the same order as ListStrings and ListValues.
	/// DisplayParamValue_AsBitfield uses the item index to reach each LED.
	/// </summary>
	private List<LedControl> BitfieldLed = new List<LedControl>();
	/// <summary>
	/// Takes ValueLabel's place in table cell (0,2) while a bitfield parameter is shown.
	/// </summary>
	private FlowLayoutPanel ValueFlow = new FlowLayoutPanel();

	public ParamViewer(MainForm root)
		: base(root, -1) {
		// Set before InitializeComponent, so the designer's font-based auto scaling uses the
		// message-box font.
		Font = SystemFonts.MessageBoxFont;
		InitializeComponent();
		Dock = DockStyle.Fill;
		// These toolbar buttons exist only when the application settings turn the feature on.
		NotDefButton.Visible = AppSet.WorkingEnParNotDef;
		CompareButton.Visible = AppSet.WorkingEnParCompare;
	}

	/// <summary>
	/// The handlers do nothing but raise a flag. The real work happens in UpdateViewer, which has
	/// the ComV3 link.
	/// </summary>
	private void ModifyButton_Click(object sender, EventArgs e) {
		ParamWriteRequest = true;
	}

	private void SaveButton_Click(object sender, EventArgs e) {
		SaveParamsRequest = true;
	}

	private void LoadButton_Click(object sender, EventArgs e) {
		LoadParamsRequest = true;
	}

	private void NotDefaultBtn_Click(object sender, EventArgs e) {
		NotDefaultRequest = true;
	}

	/// <summary>
	/// Double-clicking a table cell acts like Modify. ParamModify then edits the word behind the
	/// selected cell.
	/// </summary>
	private void DataTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
		ParamWriteRequest = true;
	}

	private void CompareButton_Click(object sender, EventArgs e) {
		CompareParamsRequest = true;
	}

	/// <summary>
	/// Shows Save and Load only when the user level reaches the configured minimum. Called at the
	/// start of every UpdateParamValueAndGui.
	/// </summary>
	private void RefreshGui(byte ul) {
		SaveButton.Visible = ul >= AppSet.WorkingParSaveMinUl;
		LoadButton.Visible = ul >= AppSet.WorkingParLoadMinUl;
	}

	/// <summary>
	/// Hands the designer toolbar to the host so it can place it.
	/// </summary>
	public override ToolStrip ViewerToolBar {
		get { return ViewerTS; }
	}

	/* usato solo su ParamViewer
	 *
	 */

	public void SetParam(ParamDesc d) {
		// Stored before the name check, so a non-terminal node still becomes current.
		// UpdateParamValueAndGui then returns false for it, and the page is left as it was.
		CurrentParamDesc = d;
		if (String.IsNullOrEmpty(d.Name)) { // non nodo terminale -> NESSUNA pagina viene mostrata
			LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING, "ParamViewer.SetParam() called on non terminal node");
			return;
		}

		bool graph = (d.Kind == ParamDesc.DisplayKind.Graph);
		bool graphxy = (d.Kind == ParamDesc.DisplayKind.GraphXY);
		NameLabel.Text = d.FormatPath(true) + d.Name;
		NameLabel.BackColor = SystemColors.Window;
		NameLabel.ForeColor = SystemColors.WindowText;
		NameLabel.BorderStyle = BorderStyle.FixedSingle;
		// For bitfields the range and value labels are hidden, and the LEDs built below show the
		// state.
		bool isBitfield = (d.Kind == ParamDesc.DisplayKind.Bitfield);
		RangeLabel.Visible = !isBitfield;
		ValueLabel.Visible = !isBitfield;
		DetailsTB.Text = d.Description;

		// messaggio di default range/default
		if (d.Kind == ParamDesc.DisplayKind.Numeric2) {
			// Numeric2 has no range placeholder, which matches DisplayParamValue_AsNumericList:
			// for this kind it writes only the default.
			RangeDfl = "";
		} else if (d.Kind == ParamDesc.DisplayKind.String) {
			// For strings the count comes from the number of parameter words returned by
			// GetNumbers().
			RangeDfl = String.Format("{0} char", d.GetNumbers().Length);
		} else {
			RangeDfl = "range: ??? " + d.MeasureUnit + " ... ??? " + d.MeasureUnit;
		}

		ValueDfl = "value = ??? " + d.MeasureUnit;

		// pannello superiore (split) ammissibile solo per alcuni tipi di parametri
		if ((graph) || (graphxy)) {
			// The upper split, with the graph and table, is shown only for graph kinds. Other
			// kinds give the whole area to the description box.
			SplitBox.Panel1Collapsed = false;
		} else {
			SplitBox.Panel1Collapsed = true;
		}

		if ((graph) || (graphxy)) {
			DataTable.Columns[1].HeaderText = d.XLabel;
			DataTable.Columns[2].HeaderText = d.YLabel;
			GraphBox.Plot.Clear();
			GraphBox.Plot.Title(d.Name);
			// A two-point series with Y of zero, so the plot has something to draw before the
			// first real read.
			GraphBox.Plot.AddSignalXY(new double[] { 0, 1 }, new double[2]);
			DataTable.Rows.Clear();
			// One empty row per point. DisplayParamValue_AsGraphXY writes rows 0 to NPoints-1 by
			// index, so the row count must equal NPoints.
			for (int i = 0; i < d.NPoints; i++) {
				DataTable.Rows.Add();
			}
		}

		if (isBitfield) {
			// The swap happens only while the label is still in the layout, so calling SetParam
			// twice for bitfields does not add ValueFlow twice.
			if (TableLayout.Controls.Contains(ValueLabel)) {
				TableLayout.Controls.Remove(ValueLabel);
				TableLayout.Controls.Add(ValueFlow, 0, 2);
			}
			ValueFlow.Dock = DockStyle.Fill;
			// The LEDs are rebuilt for each parameter, and item i is labelled with ListStrings[i].
			// The panel's height follows the LED height.
			BitfieldLed.Clear();
			ValueFlow.Controls.Clear();
			for (int i = 0; i < d.NItems; i++) {
				LedControl l = new LedControl(d.ListStrings[i], false);
				ValueFlow.Controls.Add(l);
				BitfieldLed.Add(l);
				ValueFlow.Height = l.Height;
			}
		} else if (TableLayout.Controls.Contains(ValueFlow)) {
			// When a non-bitfield follows a bitfield, ValueLabel goes back into cell (0,2).
			TableLayout.Controls.Remove(ValueFlow);
			TableLayout.Controls.Add(ValueLabel, 0, 2);
		}
	}

	/* usato da ParamListViewer.DisplaySelectedNode()
	 * 
	 * l'uso della mutex non serve qui perché vengono letti
	 * dei parametri dal target (che ha dei dati statici)
	 * 
	 */

	public override void ResumeCom(ComV3 mcom) {
		// Resetting the counter makes the first pass read graph data at once. The guard and any
		// pending clicks are cleared, then a full refresh with resume true runs, which also sizes
		// the graph table splitter.
		UpdateGraphXYCounter = 0;
		UpdateMutex = false;
		ParamWriteRequest = false;
		SaveParamsRequest = false;
		LoadParamsRequest = false;
		NotDefaultRequest = false;
		CompareParamsRequest = false;
		UpdateParamValueAndGui(mcom, true);
	}

	/* usato da UpdateTimer_Tick()
	 * 
	 */

	public override void UpdateViewer(ComV3 mcom) {
		// Skips the whole pass while a previous one is still running.
		if (UpdateMutex)
			return;
		UpdateMutex = true;
		if (ParamWriteRequest) { // faccio anche qui la write, così ho solo un update
			ParamWriteRequest = false;
			// The result isn't used here. The refresh at the end of this pass shows whatever the
			// cache holds after the write.
			ParamModify(mcom);
		}
		if (SaveParamsRequest) {
			SaveParamsRequest = false;
			// Save, load, not-default and compare are delegated to ParamListViewer for the current
			// parameter's target.
			Root.ParListViewer.SaveParamRequestHandler(mcom, CurrentParamDesc.TargetN);
		}
		if (LoadParamsRequest) {
			LoadParamsRequest = false;
			Root.ParListViewer.LoadParamRequestHandler(mcom, CurrentParamDesc.TargetN);
		}
		if (NotDefaultRequest) {
			NotDefaultRequest = false;
			Root.ParListViewer.NotDefaultRequestHandler(mcom, CurrentParamDesc.TargetN);
		}
		if (CompareParamsRequest) {
			CompareParamsRequest = false;
			Root.ParListViewer.CompareToFile(mcom, CurrentParamDesc.TargetN);
		}
		// The periodic refresh uses resume false, so the graph splitter is not resized on every
		// pass.
		UpdateParamValueAndGui(mcom, false);

		UpdateMutex = false;
	}

	// restituisce true se l'update è ok, false altrimenti
	public bool ParamModify(ComV3 mcom) {
		// The modify runs in four steps: refresh, find the access level and old value, ask the
		// user, then pack and write.
		ParamDesc pd = CurrentParamDesc;
		// leggo il valore corrente del parametro nel target
		if (Root.Connected) { // solo se offline non leggo i parametri
							  // assieme al valore del parametro mi arriva anche la userlevel del parametro e il valore m/m/d
			if (!UpdateParamValueAndGui(mcom, true)) {
				// While connected, the refresh must succeed. It returns false when any word is
				// invalid, and then the dialog is never shown with stale data.
				String q = String.Format("Unable to query parameter {0} data", pd.Name);
				MessageBox.Show(q, "Target error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				LOG.Error("ParamModify: " + q);
				return false;
			}
		}

		// userlevel e valore del parametro
		byte ul = 3;
		// These defaults are overwritten by every case of the switch below. Any kind not listed
		// there throws.
		uint oldValueRaw = 0;
		string oldValueString = "";
		uint table = pd.Table;
		// Reads from the cache the access level needed and the current raw value for the kind.
		switch (pd.Kind) {
		case ParamDesc.DisplayKind.Numeric:
		case ParamDesc.DisplayKind.List:
		case ParamDesc.DisplayKind.Bitfield:
			// leggo il valore corrente
			ComV3.ParamData pdt = Root.ParamDatas[pd.TargetN][(int)table][(int)pd.NumberLo];
			ul = pdt.Access;
			oldValueRaw = pdt.Value;
			break;
		case ParamDesc.DisplayKind.Numeric2: // leggo il valore corrente dalla coppia di parametri
			ComV3.ParamData pdh = Root.ParamDatas[pd.TargetN][(int)table][(int)pd.NumberLo];
			ComV3.ParamData pdl = Root.ParamDatas[pd.TargetN][(int)table][(int)pd.NumberHi];
			// Writing the pair needs the higher of the two access levels.
			ul = Math.Max(pdh.Access, pdl.Access);
			// The NumberLo word fills the low 16 bits and the NumberHi word is shifted into the
			// high 16. For example, 0x1234 and 0x0001 give 0x00011234.
			oldValueRaw = (pdh.Value) | (pdl.Value << 16);
			break;
		case ParamDesc.DisplayKind.Graph:
		case ParamDesc.DisplayKind.GraphXY:
			// Exactly one cell must be selected. The table allows only single selection, but it
			// can have none.
			if (DataTable.SelectedCells.Count != 1) {
				LOG.Error("Please select the table cell to modify");
				return false;
			}
			DataGridViewCell sc = DataTable.SelectedCells[0];
			int row = sc.RowIndex;
			// Column 0 holds the 1-based row number, not a parameter, so there is nothing to
			// modify.
			if (sc.ColumnIndex == 0) {
				return false;
			} else if (sc.ColumnIndex == 1) { // gestione delle X
				// Without XNumbers, the graph uses fixed XValues, so the X column cannot be
				// written.
				if (pd.XNumbers == null)
					return false;
				pdt = Root.ParamDatas[pd.TargetN][(int)table][(int)pd.XNumbers[row]];
			} else { // gestione delle Y
				pdt = Root.ParamDatas[pd.TargetN][(int)table][(int)pd.YNumbers[row]];
			}
			ul = pdt.Access;
			oldValueRaw = pdt.Value;
			break;
		case ParamDesc.DisplayKind.String:
			// Starts at 255 and keeps the lowest access level among the string's words.
			ul = 255;
			FormatSb.Clear();
			foreach (int pn in pd.GetNumbers()) // lette in precedenza da Poll()
			{
				pdt = Root.ParamDatas[pd.TargetN][(int)table][pn];
				if (ul > pdt.Access) {
					ul = pdt.Access;
				}
				// Each word is unpacked low byte first: two chars, or four in 32-bit mode. For
				// example, the word 0x4241 gives "AB".
				FormatSb.Append((char)(pdt.Value & 0xFF));
				FormatSb.Append((char)((pdt.Value >> 8) & 0xFF));
				if (AppSet.WorkingUse32bitPar) {
					FormatSb.Append((char)((pdt.Value >> 16) & 0xFF));
					FormatSb.Append((char)((pdt.Value >> 24) & 0xFF));
				}
			}
			oldValueString = FormatSb.ToString();
			break;
		default:
			throw (new Exception("Unknown parameter type"));
		}

		// gestione userlevel
		if (Net.Targets[pd.TargetN].StatusData.UserLevel < ul) {
			if (!StatusViewer.Change_UserLevel(mcom, ul, false)) {
				string p = CurrentParamDesc.FormatPathName();
				LOG.Error(String.Format("Unable to change userlevel, parameter '{0}' modify aborted", p));
				return false;
			}
		}

		// la modifica avviene in due passi: PRIMA mostro una finestra di dialogo con il valore corrente (dal target)
		// e mi faccio dare dall'utente il nuovo valore, EVENTUALMENTE faccio la modifica su target e rilettura
		// del valore effettualmente assegnato, questo malgrado possa essere assegnato un valore diverso da quello
		// richiesto o addirittura non assegnato affatto
		uint newBitfieldValue = 0;
		string newValueString;
		StringInputForm f;
		BitfieldInputForm f2;
		ListInputForm f3;
		switch (pd.Kind) {
		case ParamDesc.DisplayKind.Numeric:
		case ParamDesc.DisplayKind.Numeric2:
			string name = String.Format("{0}", pd.Name);
			// Numeric and Numeric2 share this dialog because oldValueRaw already holds the
			// combined value. The box is prefilled with the formatted current value.
			f = new StringInputForm(name, pd.FormatValue(oldValueRaw));
			if (f.ShowDialog() != DialogResult.OK) {
				LOG.Info("ParamModify: aborted by user");
				return false;
			}
			newValueString = f.GetValueString();
			break;
		case ParamDesc.DisplayKind.String:
			name = String.Format("{0}", pd.Name);
			f = new StringInputForm(name, oldValueString);
			if (f.ShowDialog() != DialogResult.OK) {
				LOG.Info("ParamModify: aborted by user");
				return false;
			}
			newValueString = f.GetValueString();
			break;
		case ParamDesc.DisplayKind.Bitfield:
			name = String.Format("{0}", pd.Name);
			// The bitfield dialog returns the raw mask directly. newValueString is set to empty so
			// the parse-error message below always has a string.
			f2 = new BitfieldInputForm(name, pd.ListValues, pd.ListStrings, oldValueRaw);
			if (f2.ShowDialog() != DialogResult.OK) {
				LOG.Info("ParamModify: aborted by user");
				return false;
			}
			newValueString = "";
			newBitfieldValue = f2.GetValue();
			break;
		case ParamDesc.DisplayKind.List:
			name = String.Format("{0}", pd.Name);
			// The list dialog is given the formatted current value, presumably to preselect that
			// entry.
			f3 = new ListInputForm(name, pd.ListStrings, pd.FormatValue(oldValueRaw));
			if (f3.ShowDialog() != DialogResult.OK) {
				LOG.Info("ParamModify: aborted by user");
				return false;
			}
			newValueString = f3.GetValueString();
			break;
		case ParamDesc.DisplayKind.Graph:
		case ParamDesc.DisplayKind.GraphXY:
			DataGridViewCell sc = DataTable.SelectedCells[0];
			string tvs;
			if (sc.ColumnIndex == 1) {
				if (pd.XNumbers == null) {
					LOG.Error("ParamModify: XNumbers==null");
					return false;
				}
				// The element index shown is 1-based, like the table's first column.
				name = String.Format("{0} X[{1}]", pd.Name, sc.RowIndex + 1);
				tvs = pd.FormatXValue(oldValueRaw);
			} else {
				name = String.Format("{0} Y[{1}]", pd.Name, sc.RowIndex + 1);
				tvs = pd.FormatYValue(oldValueRaw);
			}
			f = new StringInputForm(name, tvs);
			if (f.ShowDialog() != DialogResult.OK) {
				LOG.Info("ParamModify: aborted by user");
				return false;
			}
			newValueString = f.GetValueString();
			break;
		default:
			LOG.Error(String.Format("Don't know how to modify parameter of kind {0}", pd.Kind));
			return false;
		}

		// preparazione dei dati da scrivere
		uint[] newValueRaw = null;
		// pns starts as all the parameter's numbers. The graph case replaces it with the single
		// number behind the selected cell. The write loop pairs pns[i] with newValueRaw[i].
		ushort[] pns = pd.GetNumbers();
		// Any exception while parsing is reported as an unparsable value. The method then returns
		// before anything is written.
		try {
			switch (pd.Kind) {
			case ParamDesc.DisplayKind.Numeric:
			case ParamDesc.DisplayKind.List:
				newValueRaw = new uint[] { pd.ParseValue(newValueString) };
				break;
			case ParamDesc.DisplayKind.Bitfield:
				newValueRaw = new uint[] { newBitfieldValue };
				break;
			case ParamDesc.DisplayKind.Numeric2:
				uint newValueRaw1 = pd.ParseValue(newValueString);
				if (AppSet.WorkingUse32bitPar) {
					newValueRaw = new uint[] { newValueRaw1 };
				} else {
					// In 16-bit mode the value is split into words. For example, 70000
					// (0x00011170) becomes low 0x1170 and high 0x0001.
					newValueRaw = new uint[] {
						(uint) ((newValueRaw1) & 0xFFFF), // low word
                        (uint) ((newValueRaw1) >> 16) // high word
                    };
				}
				break;
			case ParamDesc.DisplayKind.String:
				// Chars are packed into words low byte first, n per word. Words past the end of
				// the text stay 0, and chars beyond the last word are dropped. For example, "ABC"
				// into three 2-char words gives 0x4241, 0x0043, 0.
				int n = 2;
				if (AppSet.WorkingUse32bitPar) {
					n = 4;
				}
				newValueRaw = new uint[pns.Length];
				int ei = 0; // indice nella newValueString
				for (int i = 0; i < pns.Length; i++) {
					uint t = 0;
					for (int j = 0; j < n; j++) {
						if (newValueString.Length <= ei) {
							break; // esce dal for, i è l'indice ultimo usato
						}
						t |= ((uint)newValueString[ei]) << (8 * j);
						ei++;
					}
					newValueRaw[i] = t;
				}
				break;
			case ParamDesc.DisplayKind.Graph:
			case ParamDesc.DisplayKind.GraphXY:
				DataGridViewCell sc = DataTable.SelectedCells[0];
				if (sc.ColumnIndex == 1) { // caso X
					if (pd.XNumbers == null) {
						LOG.Error("ParamModify: XNumbers==null");
						return false;
					}
					newValueRaw = new uint[] { pd.ParseValueX(newValueString) };
					// Only the word behind the selected cell is written.
					pns = new ushort[] { pd.XNumbers[sc.RowIndex] };
				} else { // caso Y
					newValueRaw = new uint[] { pd.ParseValueY(newValueString) };
					pns = new ushort[] { pd.YNumbers[sc.RowIndex] };
				}
				break;
			default:
				throw (new Exception(String.Format("Unknown parameter kind '{0}'", pd.Kind)));
			}
		} catch {
			MessageBox.Show(String.Format("Error while writing parameter '{0}'\r\nUnable to parse '{1}'\r\n\r\n" +
				"Please check value", pd.Name, newValueString), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		// la scrittura del nuovo valore
		Param.WriteBasicParRes pec = null;
		// Writes one word at a time. The flush flag is true only for the last word.
		for (int i = 0; i < pns.Length; i++) {
			bool flush = i == (pns.Length - 1);
			pec = Param.WriteBasicPar(AppSet, Net, mcom, pd, pns[i], newValueRaw[i], flush);
			// An error with no dialog stops the loop. The cache is updated only after a write with
			// no error and no warning, so a rejected value never shows as current. Any dialog also
			// stops the remaining words.
			if (pec.Error && !pec.DialogShow) {
				break;
			}
			if (!pec.Error && !pec.Warning) {
				Root.ParamDatas[pd.TargetN][(int)table][pns[i]].Value = newValueRaw[i];
				Root.ParamDatas[pd.TargetN][(int)table][pns[i]].Valid = true;
			}
			if (pec.DialogShow) {
				MessageBox.Show(String.Format("Unable to write parameter {0}\r\n{1}", pd.Name, pec.DialogMsg), "Write problem",
					MessageBoxButtons.OK, (pec.Error ? MessageBoxIcon.Error : MessageBoxIcon.Warning));
				break;
			}
		}

		// Depends only on the last write result, because the loop breaks at the first problem.
		bool rc1 = !pec.Error && !pec.Warning;
		// aggiorno anche su target i dati di info sui parametri, necessari per la sessione di TELEMETRY
		if (rc1 && AppSet.WorkingReadParInfoData) {
			// visto che i dati potrebbero essere del firmware vecchio e quindi potrebbero non aver size STATUS_PARINFODATA_NBYTE
			// devo verificare quanto vale la size attuale e adeguarla (non sara' mai n<STATUS_PARINFODATA_NBYTE perche' ho AppSet taratto al minimo sull min fw)
			int TargetNum = pd.TargetN;
			// Parses the target's stored ParInfo data at the length set for that target, marks
			// each written number through UpdateForParamModify, and serialises it again.
			ParInfoDataType pidt = new ParInfoDataType(Net.Targets[TargetNum].Settings.ParInfoDataLength);
			// estraggo il vero contenuto dei dati
			pidt.ParseFromRawData(Net.Targets[TargetNum].ParInfoData.Data);
			// modifico il valore corrente
			foreach (ushort pn in pns) {
				pidt.UpdateForParamModify(pn);
			}
			// riconverto il contenuto dei dati
			byte[] newparinfodata = pidt.ConvertToRawData();
			// ora vado (se serve) in high speed e aggiorno ParInfo.Data
			if (Net.Targets[TargetNum].Connected) { // se offline solo locale non update
				// On a serial link whose normal speed differs from the high speed, it switches up
				// for the transfer and back down after. A failed switch returns false, even though
				// the parameter itself was already written.
				if ((AppSet.SerialSpeed != AppSet.SerialHiSpeed) && mcom.IsSerial()) {
					// changing boardrate...
					if (Net.ChangeBaudrate(mcom, AppSet.SerialHiSpeed) != ComV3.ComStatus.OK) {
						LOG.Error("ParamModify: cannot raise baudrate");
						return false;
					}
				}
				// write parInfoData su STATUS / PARINFODATA
				ushort i = 0;
				// Sends the data in chunks of at most WorkingStatusDataNByte bytes, each at offset
				// i. For example, 100 bytes with 32-byte chunks go as 32, 32, 32 and 4 bytes at
				// offsets 0, 32, 64 and 96. A failed chunk is logged and the loop goes on.
				while (i < newparinfodata.Length) { // effettua segmented write fino a che non exit
					int n2 = newparinfodata.Length - i;
					if (n2 > AppSet.WorkingStatusDataNByte) {
						n2 = AppSet.WorkingStatusDataNByte;
					}
					if (Net.Targets[TargetNum].TargetStatusPreset2(mcom, (byte)n2, StatusDataFormat.ParInfoData, newparinfodata, i) != ReplyResult.OK) {
						LOG.Error("ParamModify: unable to complete download");
					}
					i += (ushort)n2;
				}
				LOG.Info("ParamModify: ParInfo updated");
				// rimetto il boardrate  high->low se necessario
				if ((AppSet.SerialSpeed != AppSet.SerialHiSpeed) && mcom.IsSerial()) {
					if (Net.ChangeBaudrate(mcom, AppSet.SerialSpeed) != ComV3.ComStatus.OK) {
						LOG.Error("ParamModify: cannot lower baudrate");
						return false;
					}
				}
			}
			// nel caso in cui il parametro non fosse su target lascio in ogni caso il cambiamento in uso per la telemetry di analisi offline
			Net.Targets[TargetNum].ParInfoData.Data = newparinfodata;
		}

		// Same test as rc1. The ParInfo step can change the result only through its early returns.
		bool rc = !pec.Error && !pec.Warning;
		return rc;
	}

	// restituisce falso in caso di errore (allora i dati del parametro nel parameter server non sono validi)
	// se RESUME è true aggiorna anche la grafica
	private bool UpdateParamValueAndGui(ComV3 mcom, bool resume) {
		// aggiorno il livello utente
		byte ul = 0;
		// When TargetN is negative, the user level comes from target 0.
		if (TargetN >= 0) {
			ul = Net.Targets[TargetN].StatusData.UserLevel;
		} else {
			ul = Net.Targets[0].StatusData.UserLevel;
		}
		RefreshGui(ul);

		ParamDesc d = CurrentParamDesc;
		// A non-terminal node has no value to show.
		if (String.IsNullOrEmpty(d.Name))
			return false; // nodo non terminale

		// While offline, no reads happen, and the cached values and Valid flags are used as they
		// are.
		if (Net.Targets[d.TargetN].Connected) {
			// leggo il valore del/i parametro/i
			switch (d.Kind) {
			// tipi di parametri leggibili con la read multipla standard
			case ParamDesc.DisplayKind.Numeric:
			case ParamDesc.DisplayKind.List:
			case ParamDesc.DisplayKind.Numeric2:
			case ParamDesc.DisplayKind.Bitfield:
				// The read results are not checked here. The reads set the Valid flags, and the
				// validity loop below acts on them.
				ReadParamValue_AsNumericListBitfield(mcom);
				break;
			case ParamDesc.DisplayKind.String:
				ReadParamValue_AsString(mcom);
				break;

			case ParamDesc.DisplayKind.Graph:
			case ParamDesc.DisplayKind.GraphXY:
				// questo update della grafica non ha molto senso perché la velocità di scambio
				// dati/aggiornamento video di solito non è sufficiente ad apprezzare l'evoluzione
				// dei parametri, viceversa risulta un aggravio di traffico inutile che può danneggiare il comportamento
				// della comunicazione
				if (UpdateGraphXYCounter == 0) {
					// Reads only when the counter is 0. It then goes 1, 2, 3, and reaching 4
					// resets it to 0, so reads happen on one pass in four.
					ReadParamValue_AsGraphXY(mcom);
				}
				UpdateGraphXYCounter++;
				if (UpdateGraphXYCounter > 3) {
					UpdateGraphXYCounter = 0;
				}
				break;

			default:
				throw (new Exception("Unknown parameter kind"));
			}
		}

		// verifico la validità del valore
		bool valueValid = true;
		// Every word of the parameter must be valid. Any invalid word grays the placeholders and
		// returns false.
		foreach (ushort pn in d.GetNumbers()) {
			if (Root.ParamDatas[d.TargetN][(int)d.Table][(int)pn].Valid == false) {
				valueValid = false;
			}
		}
		if (valueValid == false) {
			RangeLabel.ForeColor = SystemColors.GrayText;
			ValueLabel.ForeColor = SystemColors.GrayText;
			RangeLabel.Text = RangeDfl;
			ValueLabel.Text = ValueDfl;
			return false;
		}

		// ora visualizzo il valore, ho verificato che ci sono tutti i valori che mi servono
		switch (d.Kind) {
		case ParamDesc.DisplayKind.Numeric:
		case ParamDesc.DisplayKind.List:
		case ParamDesc.DisplayKind.Numeric2:
			// Each display routine assumes all needed cache entries are valid, which the loop
			// above has just checked.
			DisplayParamValue_AsNumericList(resume);
			break;
		case ParamDesc.DisplayKind.String:
			DisplayParamValue_AsString(resume);
			break;
		case ParamDesc.DisplayKind.Bitfield:
			DisplayParamValue_AsBitfield(resume);
			break;
		case ParamDesc.DisplayKind.Graph:
		case ParamDesc.DisplayKind.GraphXY:
			DisplayParamValue_AsGraphXY(resume);
			break;
		default:
			throw (new Exception("Unknown parameter kind"));
		}

		return true; // valore valido, visualizzato
	}

	// Restituisce true se OK, false se errore di comunicazione
	private bool ReadParamValue_AsNumericListBitfield(ComV3 mcom) {
		// Returns true when the read succeeds or when the target is offline.
		ParamDesc pd = CurrentParamDesc;
		bool use32bit = AppSet.WorkingUse32bitPar;
		if (Net.Targets[pd.TargetN].Connected == false) {
			// se è offline (il target1 non è connesso) non leggo i dati
			return true;
		}
		ReplyResult r;
		ReplyResult r2 = ReplyResult.OK;
		if (use32bit) {
			// In 32-bit mode only NumberLo is read, because one word holds the whole value.
			r = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pd.NumberLo, 1, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
			Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.NumberLo].Valid = r == ReplyResult.OK;
			if (r == ReplyResult.OK) {
				return true; // OK
			}
		} else {
			r = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pd.NumberLo, 1, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
			Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.NumberLo].Valid = r == ReplyResult.OK;
			if (pd.Kind == ParamDesc.DisplayKind.Numeric2) {
				// In 16-bit mode, Numeric2 also reads NumberHi, and each word's Valid flag
				// reflects its own read.
				r2 = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pd.NumberHi, 1, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
				Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.NumberHi].Valid = r2 == ReplyResult.OK;
			}
			if ((r == ReplyResult.OK) && (r2 == ReplyResult.OK)) {
				return true;
			}
		}
		// A failed read is logged, and the Valid flags already set above stay false.
		LOG.Error(String.Format("{0} - Can't read parameter '{1}'", Net.Targets[pd.TargetN].Name, pd.FormatPathName()));
		return false;
	}

	// Restituisce true se OK, false se errore di comunicazione
	private bool ReadParamValue_AsGraphXY(ComV3 mcom) {
		ParamDesc pd = CurrentParamDesc;
		if (Net.Targets[pd.TargetN].Connected == false) {
			// se è offline (il target1 non è connesso) non leggo i dati
			return true;
		}
		// lettura dati X se richiesta
		if (pd.XNumbers != null) {
			// Contiguous numbers are read in one block of NPoints from the first number. Otherwise
			// each point is read on its own, and the first failure stops the read.
			if (CheckParContiguous(pd.XNumbers)) {
				ReplyResult r1 = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pd.XNumbers[0], pd.NPoints, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
				if (r1 != ReplyResult.OK) {
					LOG.Error(String.Format("{0} - Can't read GraphXY {1}.X (P{2})", Net.Targets[pd.TargetN].Name, pd.FormatPathName(), pd.NumberLo));
					return false;
				}
				// After a block read succeeds, every word in the block is marked valid. A failure
				// leaves the flags unchanged.
				for (int p = pd.XNumbers[0]; p < (pd.XNumbers[0] + pd.NPoints); p++) {
					Root.ParamDatas[pd.TargetN][(int)pd.Table][p].Valid = true;
				}
			} else {
				for (int n = 0; n < pd.NPoints; n++) {
					ReplyResult r1 = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pd.XNumbers[n], 1, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
					if (r1 != ReplyResult.OK) {
						LOG.Error(String.Format("{0} - Can't read GraphXY {1}.X{2} (P{3})", Net.Targets[pd.TargetN].Name, pd.FormatPathName(), n, pd.XNumbers[n]));
						return false;
					}
					Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.XNumbers[n]].Valid = true;
				}
			}
		}
		// lettura dati Y
		if (CheckParContiguous(pd.YNumbers)) {
			// Y values are always read from the target, with the same block-or-single logic as X.
			ReplyResult r1 = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pd.YNumbers[0], pd.NPoints, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
			if (r1 != ReplyResult.OK) {
				LOG.Error(String.Format("{0} - Can't read GraphXY {1}.Y (P{2})", Net.Targets[pd.TargetN].Name, pd.FormatPathName(), pd.NumberLo));
				return false;
			}
			for (int p = pd.YNumbers[0]; p < (pd.YNumbers[0] + pd.NPoints); p++) {
				Root.ParamDatas[pd.TargetN][(int)pd.Table][p].Valid = true;
			}
		} else {
			for (int n = 0; n < pd.NPoints; n++) {
				ReplyResult r1 = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pd.YNumbers[n], 1, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
				if (r1 != ReplyResult.OK) {
					LOG.Error(String.Format("{0} - Can't read GraphXY {1}.Y{2} (P{3})", Net.Targets[pd.TargetN].Name, pd.FormatPathName(), n, pd.YNumbers[n]));
					return false;
				}
				Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.YNumbers[n]].Valid = true;
			}
		}
		return true;
	}

	// Restituisce true se OK, false se errore di comunicazione
	private bool ReadParamValue_AsString(ComV3 mcom) {
		ParamDesc pd = CurrentParamDesc;
		if (Net.Targets[pd.TargetN].Connected == false) {
			// se è offline (il target1 non è connesso) non leggo i dati
			return true;
		}
		// Same pattern as the graph read, with the block length cast to a byte.
		ushort[] pns = pd.GetNumbers();
		if (pns != null) {
			if (CheckParContiguous(pns)) {
				ReplyResult r1 = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pns[0], (byte)pns.Length, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
				if (r1 != ReplyResult.OK) {
					LOG.Error(String.Format("{0} - Can't read String {1} (P{2})", Net.Targets[pd.TargetN].Name, pd.FormatPathName(), pns[0]));
					return false;
				}
				for (int p = pns[0]; p < (pns[0] + pns.Length); p++) {
					Root.ParamDatas[pd.TargetN][(int)pd.Table][p].Valid = true;
				}
			} else {
				for (int n = 0; n < pns.Length; n++) {
					ReplyResult r1 = Net.Targets[pd.TargetN].Param_ReadData(mcom, 31, pns[n], 1, pd.Table, Root.ParamDatas[pd.TargetN][(int)pd.Table]);
					if (r1 != ReplyResult.OK) {
						LOG.Error(String.Format("{0} - Can't read String {1} (P{2})", Net.Targets[pd.TargetN].Name, pd.FormatPathName(), pns[n]));
						return false;
					}
					Root.ParamDatas[pd.TargetN][(int)pd.Table][pns[n]].Valid = true;
				}
			}
		}
		return true;
	}

	// restituisce true se è un array di parametri successivi da 0 o più elementi, false altrimenti
	private bool CheckParContiguous(ushort[] p) {
		// For example, {10, 11, 12} gives true and {10, 12} gives false. Empty or single-element
		// arrays count as contiguous.
		if (p.Length < 2) {
			return true;
		}
		for (int n = 1; n < p.Length; n++) {
			if (p[n] != p[n - 1] + 1) {
				return false;
			}
		}
		return true;
	}

	private void DisplayParamValue_AsBitfield(bool resume) {
		ParamDesc pd = CurrentParamDesc;
		// ListValues[i] is the bit position for item i, and its LED lights when that bit is set.
		// For example, value 0x05 with positions 0, 1 and 2 gives on, off, on.
		ComV3.ParamData bpd = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.NumberLo];
		byte ul = bpd.Access;
		uint value = bpd.Value;
		for (int i = 0; i < pd.NItems; i++) {
			byte b = (byte)pd.ListValues[i];
			uint m = (1U << b);
			bool v = (value & m) != 0;
			BitfieldLed[i].SetState(v);
		}
		// When the user level is too low, Modify is hidden and column 1 collapses to zero width.
		// Otherwise the column sizes itself to the button.
		if (Net.Targets[CurrentParamDesc.TargetN].StatusData.UserLevel < ul) {
			ModifyButton.Visible = false; // se livello utente non sufficiente
			TableLayout.ColumnStyles[1].SizeType = SizeType.Absolute;
			TableLayout.ColumnStyles[1].Width = 0;
		} else {
			ModifyButton.Visible = true;
			TableLayout.ColumnStyles[1].SizeType = SizeType.AutoSize;
		}
	}

	private void DisplayParamValue_AsNumericList(bool resume) {
		ParamDesc pd = CurrentParamDesc;
		ParamDesc.DisplayKind kind = pd.Kind;
		// For Numeric2, min, max, default and value are each combined as NumberLo low plus
		// NumberHi shifted by 16, and the higher access level is used.
		ComV3.ParamData pdl = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.NumberLo];
		ComV3.ParamData pdh = null;
		uint min = pdl.Min;
		uint max = pdl.Max;
		uint def = pdl.Default;
		uint val = pdl.Value;
		byte ul = pdl.Access;
		if (kind == ParamDesc.DisplayKind.Numeric2) {
			pdh = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.NumberHi];
			min |= (pdh.Min << 16);
			max |= (pdh.Max << 16);
			def |= (pdh.Default << 16);
			val |= (pdh.Value << 16);
			if (pdh.Access > ul) {
				ul = pdh.Access; // uso l'access maggiore
			}
			// For Numeric2, only the default is shown. No min or max range is shown.
			RangeLabel.Text = String.Format(" (default: {0} {1})",
				pd.FormatValue(def), pd.MeasureUnit);
		} else {
			RangeLabel.Text = String.Format("range: {0} {1} ... {2} {3} (default: {4} {5})",
				pd.FormatValue(min), pd.MeasureUnit,
				pd.FormatValue(max), pd.MeasureUnit,
				pd.FormatValue(def), pd.MeasureUnit);
		}
		ValueLabel.Text = String.Format("value = {0} {1}", pd.FormatValue(val), pd.MeasureUnit);
		RangeLabel.ForeColor = SystemColors.WindowText;
		ValueLabel.ForeColor = SystemColors.WindowText;
		if (Net.Targets[CurrentParamDesc.TargetN].StatusData.UserLevel < ul) {
			ModifyButton.Visible = false; // se livello utente non sufficiente
			TableLayout.ColumnStyles[1].SizeType = SizeType.Absolute;
			TableLayout.ColumnStyles[1].Width = 0;
		} else {
			ModifyButton.Visible = true;
			TableLayout.ColumnStyles[1].SizeType = SizeType.AutoSize;
		}
	}


	/// <summary>
	/// Equal neighbours are allowed. For example, {1, 2, 2, 3} gives true, {1, 3, 2} gives false,
	/// and null gives false.
	/// </summary>
	private bool ArrayMonotone(double[] x) { // restituisce true se la successione di valori di X è tutta non decrescente
		if (x == null) {
			return false;
		}
		if (x.Length < 2) {
			return true;
		}
		double t0 = x[0];
		for (int i = 1; i < x.Length; i++) {
			if (x[i] < t0) {
				return false;
			}
			t0 = x[i];
		}
		return true;
	}

	private double ArrayMin(double[] x) {
		if (x == null) {
			return 0;
		}
		// A single-element array returns that element.
		if (x.Length < 2) {
			return x[0];
		}
		double t0 = x[0];
		for (int i = 1; i < x.Length; i++) {
			if (x[i] < t0) {
				t0 = x[i];
			}
		}
		return t0;
	}

	private double ArrayMax(double[] x) {
		if (x == null) {
			return 0;
		}
		if (x.Length < 2) {
			return x[0];
		}
		double t0 = x[0];
		for (int i = 1; i < x.Length; i++) {
			if (x[i] > t0) {
				t0 = x[i];
			}
		}
		return t0;
	}

	/// <summary>
	/// The arithmetic mean. It is used only as the Y position of the non-monotone warning.
	/// </summary>
	private double ArrayMed(double[] x) {
		if (x == null) {
			return 0;
		}
		double t0 = 0;
		for (int i = 0; i < x.Length; i++) {
			t0 += x[i];
		}
		return t0 / x.Length;
	}

	private void DisplayParamValue_AsGraphXY(bool resume) {
		ParamDesc pd = CurrentParamDesc;
		// X comes from parameter words when XNumbers is present. Otherwise the fixed XValues are
		// converted through RawToDoubleX.
		bool usex = (pd.XNumbers != null);
		double[] xd = new double[pd.NPoints];
		double[] yd = new double[pd.NPoints];
		for (int n = 0; n < pd.NPoints; n++) {
			if (usex) {
				ComV3.ParamData pdx = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.XNumbers[n]];
				xd[n] = pd.RawToDoubleX(pdx.Value);
			} else {
				xd[n] = pd.RawToDoubleX((uint)pd.XValues[n]);
			}
			ComV3.ParamData pdy = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.YNumbers[n]];
			yd[n] = pd.RawToDoubleY(pdy.Value);
		}

		GraphBox.Plot.Clear();
		GraphBox.Plot.Title(pd.Name);
		// ScottPlot's SignalXY expects ascending X. If X is not monotone, Y is drawn against a
		// constant X of xd[0], with a red warning at the minimum X and mean Y.
		if (ArrayMonotone(xd)) {
			GraphBox.Plot.AddSignalXY(xd, yd);
		} else {
			double[] dx = new double[pd.NPoints];
			for (int i = 0; i < dx.Length; i++) {
				dx[i] = xd[0];
			}
			GraphBox.Plot.AddText("X are not MONOTONE\nPlease check", ArrayMin(xd), ArrayMed(yd), 16, Color.Red);
			GraphBox.Plot.AddSignalXY(dx, yd);
		}
		GraphBox.Plot.XLabel(pd.XLabel);
		GraphBox.Plot.YLabel(pd.YLabel);
		for (int n = 0; n < pd.NPoints; n++) {
			// Rows are filled by index, with column 0 holding the 1-based point number.
			DataTable.Rows[n].Cells[0].Value = n + 1;
			DataTable.Rows[n].Cells[1].Value = xd[n];
			DataTable.Rows[n].Cells[2].Value = yd[n];
		}
		// With no cell selected, gray placeholders are shown and Modify is hidden.
		if (DataTable.SelectedCells.Count < 1) {
			RangeLabel.ForeColor = SystemColors.GrayText;
			ValueLabel.ForeColor = SystemColors.GrayText;
			RangeLabel.Text = RangeDfl;
			ValueLabel.Text = ValueDfl;
			ModifyButton.Visible = false;
		} else {
			RangeLabel.ForeColor = SystemColors.WindowText;
			ValueLabel.ForeColor = SystemColors.WindowText;
			int r = DataTable.SelectedCells[0].RowIndex;
			double x = xd[r];
			double y = yd[r];
			// Stays 0 unless the selected X or Y cell supplies its word's access level.
			byte ul = 0;
			if (DataTable.SelectedCells[0].ColumnIndex == 0) {
				RangeLabel.Text = String.Format("range: ?? ... ?? (default: ??)");
				ValueLabel.Text = String.Format("value = ??");
			}
			if (usex) {
				if (DataTable.SelectedCells[0].ColumnIndex == 1) {
					ComV3.ParamData pdx = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.XNumbers[r]];
					RangeLabel.Text = String.Format("range: {0} {1} ... {2} {3} (default: {4} {5})",
						pd.FormatXValue(pdx.Min), pd.MeasureUnitX,
						pd.FormatXValue(pdx.Max), pd.MeasureUnitX,
						pd.FormatXValue(pdx.Default), pd.MeasureUnitX);
					ValueLabel.Text = String.Format("value = {0} {1}",
						pd.FormatXValue(pdx.Value), pd.MeasureUnitX);
					ul = pdx.Access;
				}
			}
			if (DataTable.SelectedCells[0].ColumnIndex == 2) {
				ComV3.ParamData pdy = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pd.YNumbers[r]];
				RangeLabel.Text = String.Format("range: {0} {1} ... {2} {3} (default: {4} {5})",
					pd.FormatYValue(pdy.Min), pd.MeasureUnitY,
					pd.FormatYValue(pdy.Max), pd.MeasureUnitY,
					pd.FormatYValue(pdy.Default), pd.MeasureUnitY);
				ValueLabel.Text = String.Format("value = {0} {1}",
					pd.FormatYValue(pdy.Value), pd.MeasureUnitY);
				ul = pdy.Access;
			}
			// Marks the selected point with a red dot.
			GraphBox.Plot.AddPoint(x, y, markerSize: 10, markerShape: MarkerShape.filledCircle, color: Color.Red);
			// se il livello utente non è adeguato, non permetto la modifica
			if (Net.Targets[pd.TargetN].StatusData.UserLevel < ul) {
				ModifyButton.Visible = false;
			} else {
				ModifyButton.Visible = true;
			}
		}
		// On resume only, the splitter is moved so the table is as wide as the sum of its columns'
		// preferred widths. For example, a 559-wide box with columns totalling 150 puts the
		// splitter at 409.
		if (resume) {
			DataTable.Refresh();
			int tw = 0;
			for (int i = 0; i < DataTable.Columns.Count; i++) {
				tw += DataTable.Columns[i].GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, true);
			}
			ControlUtils.SetSplitterDistance(GraphSplitBox, GraphSplitBox.Width - tw);
		}
		GraphBox.Refresh(false, false);
	}

	private void DisplayParamValue_AsString(bool resume) {
		ParamDesc pd = CurrentParamDesc;
		ushort[] pns = pd.GetNumbers();
		// Uses the lowest access level among the words and the same low-byte-first unpacking as
		// ParamModify.
		byte ul = 255;
		FormatSb.Clear();
		foreach (ushort pn in pns) {
			ComV3.ParamData pdt = Root.ParamDatas[pd.TargetN][(int)pd.Table][(int)pn];
			if (ul > pdt.Access) {
				ul = pdt.Access;
			}
			FormatSb.Append((char)(pdt.Value & 0xFF));
			FormatSb.Append((char)((pdt.Value >> 8) & 0xFF));
			if (AppSet.WorkingUse32bitPar) {
				FormatSb.Append((char)((pdt.Value >> 16) & 0xFF));
				FormatSb.Append((char)((pdt.Value >> 24) & 0xFF));
			}
		}
		ValueLabel.Text = "value = " + FormatSb.ToString();
		RangeLabel.Text = RangeDfl;
		RangeLabel.ForeColor = SystemColors.WindowText;
		ValueLabel.ForeColor = SystemColors.WindowText;
		// When the user level is too low, Modify is hidden and column 1 collapses, as in the other
		// display routines.
		if (Net.Targets[CurrentParamDesc.TargetN].StatusData.UserLevel < ul) {
			ModifyButton.Visible = false; // se livello utente non sufficiente
			TableLayout.ColumnStyles[1].SizeType = SizeType.Absolute;
			TableLayout.ColumnStyles[1].Width = 0;
		} else {
			ModifyButton.Visible = true;
			TableLayout.ColumnStyles[1].SizeType = SizeType.AutoSize;
		}
	}
}
