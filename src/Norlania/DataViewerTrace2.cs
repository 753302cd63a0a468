/*
 * A WinForms control that arms tracing on one target, waits for the target to report the trace as
 * finished, downloads the sample buffer in chunks, decodes it into per-channel values and shows
 * them in a TracingScope with a side table of channel values. UpdateTimer_Tick is the driver: it
 * polls the target's tracing status and, when it reads DONE and this instance owns the trace, runs
 * DoDownload and then ProcessData on a background task. After that it pushes the samples to the
 * scope on the UI thread and, in Run mode, rearms through RequestStartTracing. The static
 * TraceOwner table records which instance started the trace for each target index, so other
 * viewers of the same target stay passive. Every exchange with the target goes through Com3Obj's
 * locked calls. Settings and samples can be saved to or loaded from XML, and exported as CSV, a
 * MATLAB script or a PNG.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

using System.Globalization;
using System.Threading;
using System.IO;

using Norlania.Com;
using System.Drawing.Imaging;

namespace Norlania
{
	public class DataViewerTrace2 : UserControl
	{
		/// <summary>
		/// One slot per target index, holding the control whose start request fully succeeded. It
		/// is cleared on start, on stop, on disconnect and when a download ends. TargetN indexes it
		/// directly, so it must be below 8.
		/// </summary>
		private static DataViewerTrace2[] TraceOwner = new DataViewerTrace2[8];

		/// <summary>
		/// Progress counters written by the download task and read by the timer tick, which shows
		/// them in the parent's title while a download runs.
		/// </summary>
		private class DownloadData
		{
			public int Perc = 0;
			public int CurByte = 0;
			public int TotalByte = 0;
		}
		
		private AppSettings AppSets;
		private TracingScope Scope;
		public TracingSettings TraceSets;
		
		private Target.Network Net;
		private int TargetN;
		
		private DownloadData Download = new DataViewerTrace2.DownloadData();
		
		/// <summary>
		/// MinValue means no trace has been downloaded or loaded; UpdateGui prints the timestamp
		/// only when the value differs from it.
		/// </summary>
		private DateTime LastTracingEnd = DateTime.MinValue;
		
		// download data
		private byte[] DownloadBuffer = null;
		/// <summary>
		/// SampleRaw keeps decoded values in their own types, indexed [channel, sample], and
		/// SampleData keeps their double conversions. SetupDownload sizes both to channel count by
		/// buffer size over sample size. UpdateGui shows cursor values only when SampleRaw is not
		/// null.
		/// </summary>
		private object[,] SampleRaw = null;
		private double[,] SampleData = null;

		public uint DrawSampleCnt { get { return Scope.DrawSampleCnt; } }
		
		// var table
		private List<DataSetting>[] Variables;
		/// <summary>
		/// Row index of the channel whose context menu was opened last; the Auto range item acts on
		/// it.
		/// </summary>
		private int ContextChannel = 0;
		
		/// <summary>
		/// True while LoadSettings runs, so ChTable_SelectionChanged ignores selection events
		/// raised during the load.
		/// </summary>
		private bool LoadingXml = false;
		public DataViewer2 DataViewer = null;

		/// <summary>
		/// AbortDownloadReq is polled by DoDownload after each chunk. DownloadInProgress keeps the
		/// timer from launching a second download task while one is running; the timer then shows
		/// progress instead.
		/// </summary>
		private bool AbortDownloadReq;
		private bool DownloadInProgress;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip TraceToolStrip;
		private System.Windows.Forms.ToolStripButton RunButton;
		private System.Windows.Forms.ToolStripButton SingleButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton ChannelsButton;
		private System.Windows.Forms.TableLayoutPanel MainTable;
		private System.Windows.Forms.TableLayoutPanel InfoTable;
		private System.Windows.Forms.DataGridView ChTable;
		private System.Windows.Forms.Label InfoLabel;
		private System.Windows.Forms.DataGridViewTextBoxColumn ChColumn;
		private System.Windows.Forms.DataGridViewCheckBoxColumn ShowCol;
		private System.Windows.Forms.ToolStripButton StopTracing;
		private System.Windows.Forms.ContextMenuStrip ChContextMenu;
		private System.Windows.Forms.ToolStripMenuItem autosizeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ChHeaderMI;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripSplitButton CursorSplit;
		private System.Windows.Forms.ToolStripMenuItem CursSingleButton;
		private System.Windows.Forms.ToolStripMenuItem CursDouble1Button;
		private System.Windows.Forms.ToolStripMenuItem CursDouble2Button;
		private System.Windows.Forms.Timer UpdateTimer;

		public DataViewerTrace2(AppSettings settings, Target.Network net, int target_n, List<DataSetting>[] vars)
		{
			Font = SystemFonts.MessageBoxFont;
			
			// Controls must exist before InitGui adds the scope to InfoTable and builds ChTable
			// rows.
			InitializeComponent();
			
			Dock = DockStyle.Fill;
			
			AppSets = settings;
			Net = net;
			TargetN = target_n;
			Variables = vars;
			
			// TraceSets must exist before InitGui, which reads its sample time and channel count.
			TraceSets = new TracingSettings(AppSets.Targets[TargetN].TaskDeadlines[0]);
			
			DownloadInProgress = false;
			// A WinForms timer ticks through the UI message loop, so no tick runs before this
			// constructor and InitGui have finished.
			UpdateTimer.Enabled = true;

			InitGui();
		}
		
		/* start the tracing
		 * 
		 * This function triggers an asyncronous task setting up the Target for start tracing
		 * If an error occours in the async task, the function UpdateGui is called for updating the GUI
		 */
		private void RequestStartTracing()
		{
			// Ownership is dropped first and set again only at the end of a successful
			// setup-and-start, so any early return leaves this target without an owner.
			TraceOwner[TargetN] = null;
			if (!Com3Obj.IsConnected())
			{
				LOG.Error("StartTracing aborted, not connected");
				return;
			}
			if (TraceSets.ChNumber < 1)
			{
				LOG.Error("StartTracing aborted, NCh<1");
				return;
			}
			
			// check symbol addresses
			uint[] addrs = new uint[8];
			ComV3.MemoryAccessSize[] fmts = new ComV3.MemoryAccessSize[8];
			// Each configured channel gets its memory access size and resolved address. Empty
			// slots get uint.MaxValue as address. One unresolved symbol aborts before anything is
			// sent to the target.
			for (int i = 0; i < 8; i++)
			{
				if (TraceSets.ChVars[i] != null)
				{
					DataSetting ds = TraceSets.ChVars[i];
					fmts[i] = Target.Target.FieldMemorySize(ds.Field);
					if (Net.Targets[TargetN].ResolveAddress(null, ds.Field, out addrs[i])
						!= ReplyResult.OK)
					{
						LOG.Error("StartTracing aborted, unable to resolve symbol addresses");
						return;
					}
				}
				else
				{
					addrs[i] = uint.MaxValue;
				}
			}
			
			// Copies the on-screen pretrigger and trigger level into TraceSets, so the setup below
			// uses what the user sees in the scope.
			Scope.ActualizePretrigger();
			
			GetDataFromScope();
			int trig_ch = TraceSets.TrigCh;
			// The trigger channel's field decides whether the target compares the trigger level as
			// floating point (float or double) and whether it is signed.
			Symbol.Field trig_sym = TraceSets.ChVars[trig_ch].Field;
			byte trig_cond = (byte)TraceSets.TrigCondition;
			bool trig_fp = (
			    (trig_sym.GetCType() == Symbol.CTYPE.FT_DOUBLE) ||
			    (trig_sym.GetCType() == Symbol.CTYPE.FT_FLOAT));
			// Setup and start run off the UI thread. Dialogs are shown from the task, while button
			// and label changes are marshalled back with InvokeIfReq.
			Task.Run(delegate() {
				try
				{
					// The second delegate supplies ERROR_CHANNEL as the result in its case, which
					// is not OK, so that case takes the error path below like a target error.
					ReplyResult res = Com3Obj.ExecLockedEx(delegate(ComV3 com) {
						// The 32-bit variant takes the pretrigger as uint and the 16-bit one as
						// UInt16; GetDataFromScope truncates the value the same way when 32-bit
						// tracing is off.
						return AppSets.WorkingUse32bitTr
						    ? Net.Targets[TargetN].TracingSetup32(com,
					                                              trig_cond, (byte)trig_ch,
					                                              trig_fp, trig_sym.IsSigned(),
					                                              fmts,
					                                              (uint)TraceSets.Pretrigger,
					                                              TraceSets.Decimation, addrs, TraceSets.TrigValue)
						    : Net.Targets[TargetN].TracingSetup(com,
					                                            trig_cond, (byte)trig_ch,
					                                            trig_fp, trig_sym.IsSigned(),
					                                            fmts,
					                                            (UInt16)TraceSets.Pretrigger,
					                                            TraceSets.Decimation, addrs, TraceSets.TrigValue);
					}, () => { return ReplyResult.ERROR_CHANNEL; });
					if (res != ReplyResult.OK)
					{
						LOG.Error(String.Format("StartTracing: setup error ({0})", res));
						MessageBox.Show(String.Format("Unable to setup tracing, aborting ({0})", res), "Tracing error",
	             			    MessageBoxButtons.OK, MessageBoxIcon.Error);
						// Unchecking Run means a failed start does not keep rearming from the
						// post-download handler.
						ControlUtils.InvokeIfReq(this, delegate() {
							this.RunButton.Checked = false;
							this.UpdateGui();
						});
						return;
					}
					// Second step: TracingCtr with argument 1. Its failure is reported as a start
					// error.
					res = Com3Obj.ExecLockedEx(delegate(ComV3 com) {
						byte ref_rd_status;
						return Net.Targets[TargetN].TracingCtr(com, 1, out ref_rd_status);
					}, () => { return ReplyResult.ERROR_CHANNEL; });
					if (res != ReplyResult.OK)
					{
						LOG.Error(String.Format("Tracing: start error ({0})", res));
						MessageBox.Show(String.Format("Unable to start tracing, aborting ({0})", res), "Tracing error",
	             			    MessageBoxButtons.OK, MessageBoxIcon.Error);
						ControlUtils.InvokeIfReq(this, delegate() {
							this.RunButton.Checked = false;
							this.UpdateGui();
						});
						return;
					}
				}
				catch (Exception exc)
				{
					LOG.Error("StartTracing error", exc);
					MessageBox.Show("Unable to start tracing (" + exc.Message + ")", "Tracing error",
						            MessageBoxButtons.OK, MessageBoxIcon.Error);
					ControlUtils.InvokeIfReq(this, delegate() {
						this.RunButton.Checked = false;
						this.UpdateGui();
					});
					return;
				}
				
				// Only here does this control become owner; from now on the timer tick downloads
				// once the target reports DONE.
				TraceOwner[TargetN] = this;
				LOG.Info(String.Format("Tracing: started on {0}", DateTime.Now));
				ControlUtils.InvokeIfReq(this, delegate() {
					this.UpdateGui();
				});
			});
		}
		
		/*
		 * This function triggers an asyncronous operation to stop tracing
		 * An error dialog may be shown, signalling that the asyncronous operation has failed
		 */
		private void RequestStopTracing()
		{
			if (Com3Obj.IsConnected())
			{
				// The fallback here returns OK, so in that case the code below logs a normal stop
				// and clears ownership.
				Task.Run(delegate() {
					byte rd_status = 0;
					try
					{
						ReplyResult res = Com3Obj.ExecLockedEx(delegate(ComV3 com) {
							return Net.Targets[TargetN].TracingCtr(com, 2, out rd_status);
						}, () => { return ReplyResult.OK; });
						if (res != ReplyResult.OK)
						{
							LOG.Error(String.Format("Tracing: stop error ({0})", res));
							MessageBox.Show(String.Format("Unable to stop tracing ({0})", res), "Tracing error",
							                MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else
						{
							LOG.Info(String.Format("Tracing: stopped on {0} ({1})", DateTime.Now, rd_status));
							// A running download stops after its current chunk, once DoDownload
							// sees this flag.
							if (DownloadInProgress)
							{
								AbortDownloadReq = true;
							}
							TraceOwner[TargetN] = null;
						}
					}
					catch (Exception exc)
					{
						LOG.Error("Tracing: stop error", exc);
						MessageBox.Show("Unable to stop tracing", "Tracing error",
						                MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					// Run is unchecked after every outcome, so STOP also leaves Run mode.
					ControlUtils.InvokeIfReq(this, delegate() {
						RunButton.Checked = false;
						UpdateGui();
					});
				});
			}
			else
			{
				LOG.Warning("StopTracing aborted, offline");
			}
		}
		
		public void ComChanged(bool connected)
		{
		}

		
		// called periodically to update the GUI
		void UpdateTimer_Tick(object sender, EventArgs e)
		{
			// Offline: ownership and the download flag are dropped so a later reconnect starts
			// from a clean state.
			if (!Com3Obj.IsConnected())
			{
				DownloadInProgress = false;
				TraceOwner[TargetN] = null;
				UpdateGui();
				return;
			}

			DataViewerTrace2 owner = TraceOwner[TargetN];
			// Another instance started the trace on this target; this one only refreshes its
			// labels and never downloads.
			if ((owner != null) && (owner != this))
			{
				DownloadInProgress = false;
				UpdateGui();
				return;
			}

			// Any status other than DONE (OFF, ARMED, waiting, triggered) just refreshes the
			// title.
			if (Net.Targets[TargetN].StatusData.TracingStatus != TargetStatus2Data.TracingStatusType.DONE)
			{
				// not ended
				UpdateGui();
				return;
			}

			// DONE with no owner or no channels: the trace is stopped and the status re-read in
			// the background without downloading. Nothing waits for that task, so each tick that
			// still reads DONE launches another one.
			if ((TraceSets.ChNumber < 1) || (owner == null))
			{
				LOG.Warning(String.Format(
					"Tracing: pending-clear branch (ChNumber={0}, owner==null={1}, DownloadInProgress={2})",
					TraceSets.ChNumber, (owner == null), DownloadInProgress));
				// tracing is over, but no task to serve
				// because either tracing has been set up from other station
				// or tracing has been set up on start-up and not yet shown in this station
				// set to OFF the tracing status silently
				Task.Run(delegate() {
					Com3Obj.ExecLockedEx(delegate(ComV3 com) {
						byte dummy_status;
						Net.Targets[TargetN].TracingCtr(com, 2, out dummy_status);
						// update TargetStatus2
						Target.Settings ts = AppSets.Targets[TargetN];
						Target.Target t = Net.Targets[TargetN];
						t.StatusRefresh(
							com, 0, ts.StatusDataLength, StatusDataFormat.StatusData);
						LOG.Warning("TracingDone was pending, cleared");
						return true;
					}, () => false);
				});
				return;
			}

			// tracing is over and a task is found, download the samples and then process them
			if (!DownloadInProgress)
			{
				DownloadInProgress = true;
				LastTracingEnd = DateTime.Now;
				LOG.Info(String.Format("Tracing: ended on {0}", LastTracingEnd));

				// The task chain is DoDownload, clear ownership, ProcessData, then a UI-thread
				// block that refreshes the view, pushes samples and applies autoscale.
				Task.Run(delegate() {
					try
					{
						AbortDownloadReq = false;
						// start dal tracing download
						
						if (!DoDownload())
						{
							// On failure, ownership is cleared and a stop is requested; the flag
							// is reset here because this path returns before the reset at the end
							// of the task.
							LOG.Error("Tracing: DoDownload failed, stopping");
							TraceOwner[TargetN] = null;
							RequestStopTracing();
							DownloadInProgress = false;
							return;
						}
						LOG.Info("Tracing: DoDownload OK, entering ProcessData");
						// From here on UpdateGui reports Tracing OFF, because this instance is no
						// longer owner while the samples are decoded.
						TraceOwner[TargetN] = null;
						ProcessData();
						LOG.Info("Tracing: ProcessData done - " + DescribeSamples());
						ControlUtils.InvokeIfReq(this, delegate() {
							LOG.Info("Tracing: entering GUI update (post-download)");
							UpdateGui();
							LOG.Info("Tracing: UpdateGui done, pushing samples to scope");
							// Samples reach the scope only after decoding is finished, so the
							// scope never shows a half-filled buffer.
							Scope.PushSamples(SampleData);
							LOG.Info(String.Format(
								"Tracing: samples pushed (SamplesValid={0}, DrawSampleCnt={1})",
								Scope.SamplesValid, Scope.DrawSampleCnt));
							// trace is done - update range if autoscaling
							for (int i = 0; i < TraceSets.ChNumber; i++)
							{
								if (TraceSets.Autoscale[i])
								{
									Scope.Autoscale(i);
									TraceSets.ChMin[i] = Scope.GetYMin(i);
									TraceSets.ChMax[i] = Scope.GetYMax(i);
								}
								LOG.Info(String.Format(
									"Tracing: CH{0} Yrange=[{1:g6},{2:g6}] autoscale={3}",
									i, Scope.GetYMin(i), Scope.GetYMax(i), TraceSets.Autoscale[i]));
							}

							// restart scope after download if Run mode
							if (RunButton.Checked)
							{
								RequestStartTracing();
							}
						});

						// mark for saving if autosave on tracedone
						if (this.DataViewer != null)
						{
							// Marks the workspace dirty when trace data is part of it, and
							// autosaves when that option is on. A save error is only logged.
							ControlUtils.InvokeIfReq(this, delegate() {
								if (this.DataViewer.GetSaveTraceData())
								{
									this.DataViewer.SetDirty(true);
								}
								if (this.DataViewer.GetSaveOnTraceDone())
								{
									try
									{
										this.DataViewer.AutoSaveWorkspace();
									}
									catch (Exception ex)
									{
										LOG.Error("Error saving workspace on download end", ex);
									}
								}
							});
						}
					}
					catch (Exception ex_post)
					{
						// keep the GUI recoverable: log the failure, clear the
						// download-in-progress flag below and leave RUN mode
						LOG.Error(
							"Tracing: post-download handler failed (" + ex_post.GetType().Name
							+ ": " + ex_post.Message + ")", ex_post);
						// Unchecking Run stops the automatic rearm after a failed post-download
						// step.
						ControlUtils.InvokeIfReq(this, delegate() {
							RunButton.Checked = false;
						});
					}
					// Reached after success and after a caught exception; the DoDownload failure
					// path resets the flag itself and returns early.
					DownloadInProgress = false;
				});
			}
			else
			{
				// tracing is over but download in progress
				string dataviewer_name = "";
				// The target name is prefixed only when the network has more than one target, as
				// in UpdateGui.
				if (Net.Targets.Length > 1)
				{
					dataviewer_name = Net.Targets[TargetN].Name + ": ";
				}
				UpdateParent(dataviewer_name + String.Format(
					"Download {0}% ({1}/{2}byte)", Download.Perc, Download.CurByte, Download.TotalByte));
			}
		}

		// called before dowloading tracing data to make room for the data
		void SetupDownload(UInt32 nch, UInt32 samplesize)
		{
			UInt32 tr_bufsize = (UInt32)AppSets.Targets[TargetN].TracingBufferSize;
			// Sample count is buffer bytes over sample bytes, rounded down. For example, a
			// 4096-byte buffer with 6-byte samples gives 682 samples, and the last 4 bytes are
			// never decoded.
			UInt32 tr_nsamples = tr_bufsize / samplesize;
			// Arrays are reallocated only when their size changes, so repeated traces with the
			// same channel set reuse them.
			if ((DownloadBuffer == null) || (DownloadBuffer.Length != tr_bufsize))
			{
				// download buffer need to be changed
				DownloadBuffer = new byte[tr_bufsize];
			}
			if ((SampleData == null) || (SampleData.GetLength(0) != nch) || (SampleData.GetLength(1) != tr_nsamples))
			{
				// sample data need to be changed
				SampleRaw = new object[nch, tr_nsamples];
				SampleData = new double[nch, tr_nsamples];
			}
		}

		/*
		 * This method is used to make room for and start downloading the trace data
		 * It works without using tasks, because it should be called from within an asyncronous task
		 */
		bool DoDownload()
		{
			DateTime start = DateTime.Now;

			// Sample size depends on the configured channels; SetupDownload sizes the buffers
			// before any chunk arrives.
			UInt32 samplesize = TraceSets.GetSampleByteSize();
			SetupDownload(TraceSets.ChNumber, samplesize);

			// change communication rate if needed
			if ((AppSets.SerialSpeed != AppSets.SerialHiSpeed)
				&& Com3Obj.IsSerial())
			{
				ReplyResult reply = Com3Obj.ExecLockedEx(delegate(ComV3 com) {
				                                         return Net.ChangeBaudrate(
				                                         	com, AppSets.SerialHiSpeed);
				                                         }, () => { return ReplyResult.ERROR_CHANNEL; });
				if (reply != ReplyResult.OK)
				{
					LOG.Error(String.Format("Tracing download: cannot raise baudrate ({0})", reply));
					MessageBox.Show(String.Format("Cannot setup high speed baudrate (error {0})", reply), "Baudrate error");
					return false;
				}
			}

			bool download_complete = true;

			// do the download
			UInt32 tr_download_bufsize = (UInt32)AppSets.Targets[TargetN].TracingBufferSize;
			UInt32 tr_nsamples = tr_download_bufsize / samplesize;
			// Chunk length in samples is the transport's byte budget over sample size, cast to
			// ushort. For example, 240 bytes with 6-byte samples gives 40 samples per chunk.
			ushort download_nsamples = (ushort)(Com3Obj.TracingNByte() / samplesize);
			LOG.Info(String.Format(
				"Tracing download start: buffersize={0}, samplesize={1}, total_nsample={2}, chunk_nsamples={3}, use32bit={4}",
				tr_download_bufsize, samplesize, tr_nsamples, download_nsamples, AppSets.WorkingUse32bitTr));
			// The body runs once: a break inside the for loop leaves only that loop, and the
			// trailing break then ends the while.
			while (true)
			{
				for (UInt32 sample = 0; sample < tr_nsamples; sample += download_nsamples)
				{
					bool tr_clear = false;
					// The chunk that reaches the end is cut to the remaining samples and carries
					// the clear flag. With 682 samples and chunks of 40, the chunk at 640 ends at
					// 680, which is below 682, so it stays normal; the chunk at 680 becomes 2
					// samples with clear set.
					if ((sample + download_nsamples) >= tr_nsamples)
					{
						tr_clear = true;
						download_nsamples = (ushort)(tr_nsamples - sample);
						LOG.Info(String.Format(
							"Tracing download: last chunk at sample={0}, remaining_nsamples={1}",
							sample, download_nsamples));
					}
					
					// The 16-bit variant gets the start sample as UInt16, so its sample index is
					// cut to 16 bits.
					ReplyResult reply = Com3Obj.ExecLockedEx(delegate(ComV3 com) {
					                                         	return AppSets.WorkingUse32bitTr
					                                         	    ? Net.Targets[TargetN].TracingDownload32(
						                                         	com, sample, download_nsamples,
						                                         	samplesize, DownloadBuffer, tr_clear)
					                                         	    : Net.Targets[TargetN].TracingDownload(
						                                         	com, (UInt16)sample, download_nsamples,
						                                         	samplesize, DownloadBuffer, tr_clear);
					                                         }, () => { return ReplyResult.ERROR_CHANNEL; });
					if (reply != ReplyResult.OK)
					{
						LOG.Error(String.Format(
							"Tracing download: chunk error at sample={0}, nsamples={1}, clear={2} -> {3}",
							sample, download_nsamples, tr_clear, reply));
						MessageBox.Show(String.Format("Sample download error {0}, aborting", reply), "Sample download error");
						download_complete = false;
						break;
					}
					
					// Progress describes the start of the chunk just fetched, so it never reaches
					// 100: the chunk at 680 of 682 shows 99%.
					Download.Perc = (int)((sample * 100) / tr_nsamples);
					Download.CurByte = (int)(sample * samplesize);
					Download.TotalByte = (int)(tr_nsamples * samplesize);

					// An abort is honoured only between chunks; it also skips the status refresh
					// of a final chunk.
					if (AbortDownloadReq)
					{
						LOG.Info("Tracing download aborted");
						AbortDownloadReq = false;
						download_complete = false;
						break;
					}

					if (tr_clear)
					{
						// download clears the density of samples
						// Tracing Status must be refreshed to realize this
						// NOTE: TargetStatus2 is not refreshed, Status Data is properly refreshed
						byte nbyte = AppSets.Targets[TargetN].StatusDataLength;
						reply = Com3Obj.ExecLockedEx(delegate(ComV3 com) {
						                                         	return Net.Targets[TargetN].StatusRefresh(
						                                         		com, 0, nbyte,
						                                         		StatusDataFormat.StatusData);
						                                         }, () => { return ReplyResult.ERROR_CHANNEL; });
						// A failed refresh is only logged; the download still counts as complete.
						if (reply != ReplyResult.OK)
						{
							LOG.Warning(String.Format("Cannot refresh status ({0})", reply));
						}
					}
				}
				break;
			}

			// change comm back to normal speed
			if ((AppSets.SerialSpeed != AppSets.SerialHiSpeed)
			    && Com3Obj.IsSerial())
			{
				ReplyResult reply = Com3Obj.ExecLockedEx(delegate(ComV3 com) {
				                                         return Net.ChangeBaudrate(
				                                         	com, AppSets.SerialSpeed);
				                                         }, () => { return ReplyResult.ERROR_CHANNEL; });
				if (reply != ReplyResult.OK)
				{
					LOG.Warning(String.Format("Cannot switch back baudrate ({0})", reply));
				}
			}

			int elapsed = (int)((DateTime.Now - start).TotalMilliseconds);
			if (download_complete)
			{
				LOG.Info(String.Format("Tracing download completed ({0}ms)", elapsed));
			}
			else
			{
				LOG.Warning(String.Format("Tracing download NOT completed (aborted/error, {0}ms), lastPerc={1}%", elapsed, Download.Perc));
			}
			return download_complete;
		}

		
		private void ProcessData()
		{
			// Without settings or buffers there is nothing to decode, and the method returns
			// without touching the samples.
			if (TraceSets == null)
			{
				return;
			}
			if (DownloadBuffer == null)
			{
				return;
			}
			if (SampleData == null)
			{
				return;
			}
			if (SampleRaw == null)
			{
				return;
			}
			
			UInt32 nch = TraceSets.ChNumber;
			UInt32 size = (UInt32)AppSets.Targets[TargetN].TracingBufferSize;
			UInt32 samp_size = TraceSets.GetSampleByteSize();
			
			UInt32 buf_i = 0;
			UInt32 samp_i = 0;
			// Samples lie back to back in the buffer, each made of the channels' fields in channel
			// order. Decoding stops at the configured size or when less than a whole sample is
			// left; with 4096 bytes and 6-byte samples it stops after 682 samples, with buf_i at
			// 4092.
			while (buf_i < size)
			{
				if ((DownloadBuffer.Length - buf_i) < samp_size)
				{
					break;
				}
				for (UInt32 ch = 0; ch < nch; ch++)
				{
					DataSetting ds = TraceSets.ChVars[ch];
					if (ds != null)
					{
						UInt32 field_size = ds.Field.GetByteSize();
						object raw_value = null;
						// Field width chooses the reader. For 4 and 8 bytes the float or double
						// type is checked before signedness, so a float is never treated as a
						// signed integer. For 1 and 2 bytes DisplayModeSigned alone decides.
						switch (field_size)
						{
							case 1:
								byte v8 = DownloadBuffer[buf_i];
								if (ds.DisplayModeSigned)
								{
									raw_value = Binutils.S8FromU8(v8);
								}
								else
								{
									raw_value = v8;
								}
								break;
							case 2:
								UInt16 v16 = Binutils.GetU16(DownloadBuffer, buf_i, true);
								if (ds.DisplayModeSigned)
								{
									raw_value = Convert.ToInt16(Binutils.S16FromU16(v16));
								}
								else
								{
									raw_value = v16;
								}
								break;
							case 4:
								UInt32 v32 = Binutils.GetU32(DownloadBuffer, buf_i, true);
								if (ds.Field.GetCType() == Symbol.CTYPE.FT_FLOAT)
								{
									raw_value = Binutils.U32ToFloat(v32);
								}
								else if (ds.DisplayModeSigned)
								{
									raw_value = Convert.ToInt32(Binutils.S32FromU32(v32));
								}
								else
								{
									raw_value = v32;
								}
								break;
							case 8:
								UInt64 v64 = Binutils.GetU64(DownloadBuffer, buf_i, true);
								if (ds.Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
								{
									raw_value = Binutils.U64ToDouble(v64);
								}
								else if (ds.DisplayModeSigned)
								{
									raw_value = Convert.ToInt64(Binutils.S64FromU64(v64));
								}
								else
								{
									raw_value = v64;
								}
								break;
						}
						// Any width other than 1, 2, 4 or 8 throws; in the download task the
						// exception reaches the catch that unchecks Run.
						if (raw_value == null)
						{
							// unknown data
							throw new Exception(String.Format("unknown bytesize {0}", field_size));
						}

						// Values outside the array bounds are decoded but not stored.
						if (((UInt32)ch < SampleData.GetLength(0))
						    && ((UInt32)samp_i < SampleData.GetLength(1)))
						{
							SampleRaw[ch, samp_i] = raw_value;
							SampleData[ch, samp_i] = ds.ConvertToDouble(raw_value);
						}

						// The offset advances only for channels that have a variable, matching the
						// bytes each sample holds for them.
						buf_i += field_size;
					}
				}
				samp_i += 1;
			}
		}

		// diagnostic-only summary of what ended up in SampleData for each channel
		private string DescribeSamples()
		{
			if (SampleData == null)
			{
				return "SampleData=null";
			}
			int nch = SampleData.GetLength(0);
			int nsmp = SampleData.GetLength(1);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("SampleData[{0}ch x {1}smp]", nch, nsmp);
			for (int ch = 0; ch < nch; ch++)
			{
				// Diagnostic summary for the log; a channel with no samples reports MaxValue as
				// minimum and MinValue as maximum.
				double vmin = double.MaxValue;
				double vmax = double.MinValue;
				int nonzero = 0;
				for (int i = 0; i < nsmp; i++)
				{
					double v = SampleData[ch, i];
					if (v < vmin) vmin = v;
					if (v > vmax) vmax = v;
					if (v != 0.0) nonzero++;
				}
				sb.AppendFormat(" CH{0}[min={1:g6},max={2:g6},nz={3}/{4}]", ch, vmin, vmax, nonzero, nsmp);
			}
			return sb.ToString();
		}

		// -----------
		// GUI
		// -----------
		
		public bool TraceInProgress()
		{
			// True only from a successful start until a download ends, a stop succeeds, or the
			// link drops.
			return TraceOwner[TargetN] == this;
		}
		
		private void InitGui()
		{
			// The scope is created here and not in InitializeComponent; cursor moves in the scope
			// refresh the info label and channel values.
			Scope = new TracingScope();

			Scope.CursorChanged += delegate(Object o, EventArgs e) {
				UpdateGui();
			};
			
			Scope.SetTSample(TraceSets.TSampleBase, TraceSets.Decimation);
			Scope.RecomputeLayout(true);
			LastTracingEnd = DateTime.MinValue;

			Scope.TabIndex = 4;
			InfoTable.BackColor = Color.Black;
			// The scope fills column 0 across both rows, and InfoLabel and ChTable share column 1.
			InfoTable.Controls.Add(Scope, 0, 0);
			InfoTable.SetRowSpan(Scope, 2);
			InfoTable.SetColumnSpan(Scope, 1);
			InfoLabel.BackColor = Color.Black;
			InfoLabel.TextAlign = ContentAlignment.MiddleCenter;
			InfoLabel.Font = SystemFonts.StatusFont;
			ChTable.Font = SystemFonts.StatusFont;
			InitChTable();
			
			CursSingleButton.Checked = true;

			ChTable.LostFocus += delegate(object o, EventArgs e) {
				// deselect table, to prevent showing selection color
				ChTable.ClearSelection();
			};

			UpdateGui();
		}
		
		// re-create the cursor and min-max table
		private void InitChTable()
		{
			// Builds one row per configured channel: column 0 is read-only text and column 1 a
			// show checkbox that starts checked, both in the channel's scope colour.
			// SetDataToScope and UpdateGui index these rows by channel number, so the rows must
			// exist before they run.
			object[] table_row_entries = new object[] { "", true };
			
			ChTable.Rows.Clear();
			for (int i = 0; i < TraceSets.ChNumber; i++)
			{
				int ri = ChTable.Rows.Add(table_row_entries);
				Color ch_color = Scope.ChColor[i];
				ChTable.Rows[ri].Cells[0].Style.BackColor = Color.Black;
				ChTable.Rows[ri].Cells[1].Style.BackColor = Color.Black;
				ChTable.Rows[ri].Cells[0].Style.ForeColor = ch_color;
				ChTable.Rows[ri].Cells[1].Style.ForeColor = ch_color;
				ChTable.Rows[ri].Cells[0].Style.SelectionBackColor = ch_color;
				ChTable.Rows[ri].Cells[1].Style.SelectionBackColor = ch_color;
				ChTable.Rows[ri].Cells[0].Style.SelectionForeColor = Color.Black;
				ChTable.Rows[ri].Cells[1].Style.SelectionForeColor = Color.Black;

				ChTable.Rows[ri].Cells[0].ReadOnly = true;
				ChTable.Rows[ri].Cells[1].ReadOnly = false;
			}
		}
		
		void SingleButton_Click(object sender, EventArgs e)
		{
			// Single first leaves Run mode so the post-download handler does not rearm. While the
			// target still reports DONE, a start is refused because the previous samples have not
			// been downloaded.
			RunButton.Checked = false;
			if (Net.Targets[TargetN].StatusData.TracingStatus == TargetStatus2Data.TracingStatusType.DONE)
			{
				LOG.Warning("StartTracing ignored, download must complete first");
				return;
			}
			RequestStartTracing();
		}

		void StopTracing_Click(object sender, EventArgs e)
		{
			RequestStopTracing();
		}
		
		void RunButton_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking only restores the colour; a trace that is already armed runs to
			// completion but is not rearmed. The start path's failure handlers uncheck the button,
			// which comes back here with Checked false.
			if (RunButton.Checked)
			{
				RunButton.ForeColor = Color.Red;
				if (Net.Targets[TargetN].StatusData.TracingStatus == TargetStatus2Data.TracingStatusType.DONE)
				{
					LOG.Warning("RunTracing ignored, download must complete first");
					return;
				}
				RequestStartTracing();
			}
			else
			{
				RunButton.ForeColor = SystemColors.ControlText;
			}
		}

		void ChannelsButton_Click(object sender, EventArgs e)
		{
			// Any running download is asked to stop, and the scope's pretrigger and trigger level
			// are saved into TraceSets before the dialog edits them.
			AbortDownloadReq = true;
			GetDataFromScope();

			// called synchronously to allow GUI editing
			TracingSetupDialog dlg = Com3Obj.ExecUnderLock(delegate(ComV3 com) {
			                                   TracingSetupDialog setup_dlg = new TracingSetupDialog(
			                                   	AppSets, com, Net, TargetN,
			                                   	TraceSets, Variables);
			                                   if (setup_dlg.ShowDialog() == DialogResult.OK)
			                                   {
			                                   	return setup_dlg;
			                                   }
			                                   else
			                                   {
			                                   	return null;
			                                   }
			                                   });
			if (dlg == null)
			{
				// aborted
				return;
			}

			// GetSettings returns whether the signals changed; if so, the old samples and
			// timestamp are dropped so the table shows channel names only.
			bool signals_changed = dlg.GetSettings(TraceSets);
			if (signals_changed)
			{
				SampleRaw = null;
				SampleData = null;
				
				LastTracingEnd = DateTime.MinValue;
			}
			SetDataToScope(signals_changed);

			UpdateGui();

			if ((this.DataViewer != null) && (this.DataViewer.GetSaveTraceData()))
			{
				this.DataViewer.SetDirty(true);
			}
		}
		
		private void UpdateParent(String str)
		{
			// The title is written only when it differs; the 250 ms timer calls this on every
			// tick.
			if (Parent.Text != str)
			{
				Parent.SuspendLayout();
				Parent.Text = str;
				Parent.ResumeLayout();
			}
		}
		
		private void UpdateGui()
		{
			// avoid null parent
			if (Parent == null)
			{
				return;
			}

			// handle GUI
			string dataviewer_name = "";
			if (Net.Targets.Length > 1)
			{
				dataviewer_name = Net.Targets[TargetN].Name + ": ";
			}
			
			if (!Com3Obj.IsConnected())
			{
				dataviewer_name += "Tracing ** OFFLINE **";
			}
			else
			{
				TargetStatus2Data.TracingStatusType tracing_status = Net.Targets[TargetN].StatusData.TracingStatus;
				// A non-owner always shows Tracing OFF, whatever the target reports.
				if (TraceOwner[TargetN] != this)
				{
					dataviewer_name += "Tracing OFF";
				}
				else switch (tracing_status)
				{
					case TargetStatus2Data.TracingStatusType.OFF:
						dataviewer_name += "Tracing OFF";
						break;
					case TargetStatus2Data.TracingStatusType.ARMED:
						dataviewer_name += "Tracing ARMED";
						break;
					case TargetStatus2Data.TracingStatusType.WAIT_FOR_TRIGGER:
						dataviewer_name += "Tracing WAIT FOR TRIGGER";
						break;
					case TargetStatus2Data.TracingStatusType.TRIGGERED:
						dataviewer_name += "Tracing TRIGGERED";
						break;
					case TargetStatus2Data.TracingStatusType.DONE:
						dataviewer_name += "Tracing DOWNLOAD";
						break;
				}
			}
			UpdateParent(dataviewer_name);

			// deselect table on tab changes/loses focus
			if (!ChTable.Focused)
			{
				ChTable.ClearSelection();
			}
			
			// info
			InfoLabel.ForeColor = Scope.ChColor[TraceSets.TrigCh];

			int c1_i = Scope.GetCursor1Sample();
			int c2_i = Scope.GetCursor2Sample();
			// Cursor times are relative to the trigger. For example, base 0.001 s and decimation 4
			// give 0.004 s per sample, so a cursor at sample 110 with pretrigger 100 shows 0.04 s.
			double tsample = TraceSets.TSampleBase* TraceSets.Decimation;
			double c1 = (c1_i - TraceSets.Pretrigger) * tsample;
			double c2 = (c2_i - TraceSets.Pretrigger) * tsample;
			
			StringBuilder b = new StringBuilder();
			
			if (TraceSets.TrigCondition == TracingSettings.TriggerCondition.AUTO)
			{
				b.AppendFormat("Trigger AUTO");
			}
			else
			{
				b.AppendFormat("CH{0}:{1}",
				               TraceSets.TrigCh + 1, TraceSets.TrigCondition);
			}

			b.AppendFormat("\r\nx{0}:{1}/sample\r\n",
			               TraceSets.Decimation, StrUtils.D2TimeLowRes(tsample));

			switch (Scope.GetCursorMode())
			{
				case TracingScope.CursorMode.Single:
					b.AppendFormat("@{0}", StrUtils.D2Time(c1));
					break;
				case TracingScope.CursorMode.Two_Sel1:
				case TracingScope.CursorMode.Two_Sel2:
					// Frequency is 1 over the cursor distance: a Δ of 0.004 s shows 250.00 Hz, and
					// a Δ of 0 shows inf.
					double dif = Math.Abs(c2 - c1);
					b.AppendFormat("CUR1@{0}\r\nCUR2@{1}\r\nΔ={2}",
					               StrUtils.D2Time(c1), StrUtils.D2Time(c2), StrUtils.D2Time(dif));
					if (dif != 0)
					{
						b.AppendFormat(" (F={0:f2} Hz)", 1 / dif);
					}
					else
					{
						b.Append(" (F=inf)");
					}
					break;
			}
			
			if (LastTracingEnd != DateTime.MinValue)
			{
				b.AppendFormat("\r\n" + LastTracingEnd.ToString("yyyy/MMM/dd-HH:mm:ss"));
			}
			
			InfoLabel.Text = b.ToString();
			
			// channels
			c1_i = Scope.GetCursor1Sample();
			c2_i = Scope.GetCursor2Sample();
			// Values are read from SampleRaw at the cursor samples, so the cursors must lie inside
			// the array's sample range.
			for (int ch = 0; ch < TraceSets.ChNumber; ch++)
			{
				DataSetting ds = TraceSets.ChVars[ch];
				if (ds == null)
				{
					// no display
				}
				else if (SampleRaw != null)
				{
					// display raw data if available
					b.Length = 0;
					b.AppendFormat("{0}) {1}\r\n", ch + 1, ds.VarName(Net.Targets.Length > 1));
					
					object min_val = ds.ConvertFromDouble(Scope.GetYMin(ch));
					object max_val = ds.ConvertFromDouble(Scope.GetYMax(ch));
					String range1 = ds.PrintValue(min_val);
					String range2 = ds.PrintValue(max_val);
					// The range is split onto two lines when either bound is longer than 16
					// characters.
					bool break_range = ((range1.Length > 16) || (range2.Length > 16));
					
					switch (Scope.GetCursorMode())
					{
						case TracingScope.CursorMode.Single:
							b.AppendFormat("Val={0}\r\n", ds.PrintValue(SampleRaw[ch, c1_i]));
							if (break_range)
							{
								b.AppendFormat("Rng={0}\r\n  :{1}", range1, range2);
							}
							else
							{
								b.AppendFormat("Rng={0}:{1}", range1, range2);
							}
							break;
						case TracingScope.CursorMode.Two_Sel1:
						case TracingScope.CursorMode.Two_Sel2:
							b.AppendFormat("Val1={0}\r\nVal2={1}\r\n", ds.PrintValue(SampleRaw[ch, c1_i]), ds.PrintValue(SampleRaw[ch, c2_i]));
							if (break_range)
							{
								b.AppendFormat("Rng={0}\r\n :{1}", range1, range2);
							}
							else
							{
								b.AppendFormat("Rng={0}:{1}", range1, range2);
							}
							break;
					}
					
					ChTable.Rows[ch].Cells[0].Value = b.ToString();
				}
				else
				{
					// display only variables' name in case no cursor is available (i.e. no downloaded data)
					ChTable.Rows[ch].Cells[0].Value = String.Format("CH{0}\r\n{1}", ch + 1, ds.VarName(Net.Targets.Length > 1));
				}
			}
			
			if (ChTable.ColumnCount > 1)
			{
				// The info label is kept at least as wide as both table columns plus 10 pixels.
				int info_w = ChTable.Columns[0].Width + ChTable.Columns[1].Width + 10;
				InfoLabel.MinimumSize = new Size(info_w, 0);
				Scope.RecomputeLayout(false);
			}
		}

		void ChTable_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Committing the edit at once makes a checkbox click raise CellValueChanged
			// immediately, not when the cell loses focus.
			if (e.ColumnIndex == 1)
			{
				ChTable.EndEdit();
			}
		}

		void ChTable_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex != 1)
			{
				return;
			}
			if (e.RowIndex < 0)
			{
				return;
			}
			
			// The row index is the channel index, because InitChTable adds rows in channel order.
			uint ch = (uint)e.RowIndex;
			bool enable = (bool)ChTable.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
			if (enable)
			{
				LOG.Info(String.Format("Enabling CH{0}", ch));
			}
			else
			{
				LOG.Info(String.Format("Disabling CH{0}", ch));
			}
			Scope.SetChEnable(ch, enable);
			Scope.RecomputeLayout(false);
		}

		void ChTable_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex < 0)
			{
				return;
			}
			
			if (e.Button != MouseButtons.Right)
			{
				return;
			}
			
			// context menu on channel header
			if (e.ColumnIndex == 0)
			{
				ContextChannel = e.RowIndex;
				// The menu header shows the zero-based row index, so the first row reads Channel
				// 0.
				ChHeaderMI.Text = String.Format("Channel {0}", ContextChannel);
				
				Rectangle r = ChTable.GetCellDisplayRectangle(0, e.RowIndex, true);
				Point p = new Point(0, r.Bottom);
				ChContextMenu.Show(ChTable, p);
			}
			
			// view: select/deselect
			if (e.ColumnIndex == 1)
			{
				// A right click on the checkbox also toggles the channel.
				ToggleChEnable(e.RowIndex);
			}
		}

		void ChTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0)
			{
				return;
			}

			// view: select/deselect
			if (e.ColumnIndex == 0)
			{
				// Double-clicking the channel name toggles visibility like the checkbox.
				ToggleChEnable(e.RowIndex);
			}
		}
		
		void ToggleChEnable(int ch)
		{
			// DataGridView.CellClick is only trigger when clicking "show" checkbox
			// not when clicking on channel name cell
			DataGridViewCell c = ChTable.Rows[ch].Cells[1];
			// Setting the cell value raises CellValueChanged, whose handler applies the change to
			// the scope.
			bool shown = (bool)c.Value;
			c.Value = !shown;

			// close editing mode, to discern event from edit
			ChTable.EndEdit();
		}

		void autosizeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			int ch = ContextChannel;
			// Auto range applies to the channel recorded when the menu opened, and the new range
			// is stored in TraceSets.
			Scope.Autoscale(ch);
			TraceSets.ChMin[ch] = Scope.GetYMin(ch);
			TraceSets.ChMax[ch] = Scope.GetYMax(ch);
			if ((this.DataViewer != null) && (this.DataViewer.GetSaveTraceData()))
			{
				this.DataViewer.SetDirty(true);
			}
		}

		void CursSingleButton_Click(object sender, EventArgs e)
		{
			// The three cursor items are kept mutually exclusive by hand; CheckOnClick alone would
			// allow more than one to be checked.
			CursSingleButton.Checked = true;
			CursDouble1Button.Checked = false;
			CursDouble2Button.Checked = false;
			
			Scope.SetCursorMode(TracingScope.CursorMode.Single);
			UpdateGui();
		}

		void CursDouble1Button_Click(object sender, EventArgs e)
		{
			CursSingleButton.Checked = false;
			CursDouble1Button.Checked = true;
			CursDouble2Button.Checked = false;
			
			Scope.SetCursorMode(TracingScope.CursorMode.Two_Sel1);
			UpdateGui();
		}

		void CursDouble2Button_Click(object sender, EventArgs e)
		{
			CursSingleButton.Checked = false;
			CursDouble1Button.Checked = false;
			CursDouble2Button.Checked = true;
			
			Scope.SetCursorMode(TracingScope.CursorMode.Two_Sel2);
			UpdateGui();
		}

		void CursorSplit_ButtonClick(object sender, EventArgs e)
		{
			// Clicking the button part opens the same menu as the arrow.
			CursorSplit.ShowDropDown();
		}

		void ChTable_SelectionChanged(object sender, EventArgs e)
		{
			// discard LostFocus event caused by file open dialog
			// note: LostFocus, GotFocus and SelectionChanged are invoked in non
			//       deterministic order while opening an XML, so choosing wich of
			//       these fields should be used is not trivial.
			if (LoadingXml)
			{
				return;
			}

			DataGridViewSelectedCellCollection sel_cells = ChTable.SelectedCells;
			// The row of the first selected cell picks the highlighted channel; with nothing
			// selected, -1 clears it.
			if ((sel_cells != null) && (sel_cells.Count > 0))
			{
				LOG.Info(String.Format("Tracing channels: selected {0}", sel_cells[0].RowIndex));
				Scope.SetSelectedCh(sel_cells[0].RowIndex);
			}
			else
			{
				LOG.Info("Tracing channels: unselected");
				Scope.SetSelectedCh(-1);
			}
		}
		
		// -----------
		// LOAD/SAVE
		// -----------
		public void LoadSettings(TracingSettings ts)
		{
			LoadingXml = true;
			
			TraceSets = ts;
			
			// The rows are rebuilt and the scope reset to the new settings; then the cursor menu
			// follows the scope's current cursor mode.
			SetDataToScope(true);
			switch (Scope.GetCursorMode())
			{
				case TracingScope.CursorMode.Single:
					CursDouble1Button.Checked = false;
					CursDouble2Button.Checked = false;
					CursSingleButton.Checked = true;
					break;
				case TracingScope.CursorMode.Two_Sel1:
					CursSingleButton.Checked = false;
					CursDouble2Button.Checked = false;
					CursDouble1Button.Checked = true;
					break;
				case TracingScope.CursorMode.Two_Sel2:
					CursSingleButton.Checked = false;
					CursDouble1Button.Checked = false;
					CursDouble2Button.Checked = true;
					break;
			}
			UpdateGui();

			LoadingXml = false;
		}

		public void LoadData(TraceDataRaw td)
		{
			// SampleRaw refers to the same array as td.Data, so the zero-filling below also
			// changes td.Data.
			SampleRaw = td.Data;

			byte chs = (byte)td.Data.GetLength(0);
			uint samples = (uint)td.Data.GetLength(1);
			
			SampleData = new double[chs, samples];

			uint display_samples_left = td.FirstDisplaySample;
			uint display_samples_right = td.LastDisplaySample;
			uint cursor1 = td.C1Sample;
			uint cursor2 = td.C2Sample;

			TracingScope.CursorMode cmode = td.CMode;

			LastTracingEnd = td.Time;
			
			for (int ch = 0; ch < chs; ch++)
			{
				// Channels are looked up in TraceSets, so the matching settings must be loaded
				// before the data.
				DataSetting ds = TraceSets.ChVars[ch];
				if (ds == null)
				{
					LOG.Error(String.Format("Invalid data for CH{0}: variable missing", ch));
				}
				for (uint s = 0; s < samples; s++)
				{
					if (ds != null)
					{
						object raw_value = SampleRaw[ch, s];
						SampleData[ch,s] = ds.ConvertToDouble(raw_value);
					}
					else
					{
						// A channel without a variable gets 0.0 as raw value; its SampleData row
						// keeps the zeros of the new array.
						SampleRaw[ch, s] = 0.0;
					}
				}
			}

			// The order matters: layout for the new sample time, then samples, then per-channel
			// ranges, zoom, cursors and mode, and finally a layout pass without invalidating.
			Scope.SetTSample(TraceSets.TSampleBase, TraceSets.Decimation);
			Scope.RecomputeLayout(true);
			Scope.PushSamples(SampleData);
			for (int ch = 0; ch < TraceSets.ChNumber; ch++)
			{
				Scope.SetYRange(ch, TraceSets.ChMin[ch], TraceSets.ChMax[ch]);
			}
			Scope.SetHZoom(display_samples_left, display_samples_right);
			Scope.SetCursor1Sample(cursor1);
			Scope.SetCursor2Sample(cursor2);
			Scope.SetCursorMode(cmode);
			Scope.RecomputeLayout(false);
		}
		
		public void SaveToXml(XmlWriter w, bool save_data)
		{
			// The scope's current pretrigger and trigger level are copied into TraceSets before
			// they are written.
			GetDataFromScope();
			
			// Samples are written only when asked for and the scope holds valid samples; the
			// SampleData attribute records which.
			bool save_samples = (save_data && Scope.SamplesValid);
			
			w.WriteStartElement("Trace");
			w.WriteAttributeString("SampleData", save_samples.ToString());
			
			TraceSets.SaveXml(w);
			if (save_samples)
			{
				SaveDataToXmlNode(w);
			}

			w.WriteEndElement();
		}

		public bool DataValid
		{ get { return Scope.SamplesValid; } }
		
		public void SaveDataToXmlNode(XmlWriter w)
		{
			w.WriteStartElement("TraceData");
			w.WriteAttributeString("NChannels", TraceSets.ChNumber.ToString());
			w.WriteAttributeString("NSamples", Scope.GetNSamples().ToString());
			w.WriteAttributeString("TSampleBase", Scope.GetTSampleBase().ToString(StrUtils.UsNF));
			w.WriteAttributeString("Decimation", Scope.GetDecimation().ToString());
			w.WriteAttributeString("FirstDisplaySample", Scope.GetFirstDisplaySample().ToString());
			w.WriteAttributeString("LastDisplaySample", Scope.GetLastDisplaySample().ToString());
			w.WriteAttributeString("C1Sample", Scope.GetCursor1Sample().ToString());
			w.WriteAttributeString("C2Sample", Scope.GetCursor2Sample().ToString());
			w.WriteAttributeString("CMode", ((byte)Scope.GetCursorMode()).ToString());
			// The time uses a compact yyMMdd-HHmmss stamp.
			w.WriteAttributeString("Time", LastTracingEnd.ToString("yyMMdd-HHmmss"));

			for (int ch = 0; ch < Scope.GetNChannel(); ch++)
			{
				DataSetting ds = TraceSets.ChVars[ch];
				// Channels without a variable are skipped, so ChannelData elements can have gaps;
				// the Ch attribute keeps the real index.
				if (ds == null)
				{
					LOG.Warning(String.Format("Unable to find settings for channel {0}; check settings", ch + 1));
					continue;
				}

				w.WriteStartElement("ChannelData");
				w.WriteAttributeString("Ch", String.Format("{0}", ch));

				for (int i = 0; i < Scope.GetNSamples(); i++)
				{
					// Samples come from SampleRaw, printed by the channel's PrintValue with the
					// extra flag set.
					w.WriteElementString("sample", ds.PrintValue(SampleRaw[ch, i], true));
				}

				w.WriteEndElement();
			}

			w.WriteEndElement();
		}

		private void GetDataFromScope()
		{
			// The 16-bit setup carries the pretrigger as UInt16, so only there it is cut to 16 bits.
			TraceSets.Pretrigger = AppSets.WorkingUse32bitTr ? Scope.GetPretrigger() : (UInt16)Scope.GetPretrigger();
			// The trigger level is converted into the trigger variable's type; with no variable on
			// that channel, TrigValue is left unchanged.
			Int32 ch = TraceSets.TrigCh;
			DataSetting ds = TraceSets.ChVars[ch];
			if (ds != null)
			{
				TraceSets.TrigValue = ds.ConvertFromDouble(Scope.GetTriggerValue());
			}
		}

		private void SetDataToScope(bool invalidate_samples)
		{
			Scope.SetPretrigger(TraceSets.Pretrigger);
			Scope.SetTSample(TraceSets.TSampleBase, TraceSets.Decimation);
			if (TraceSets.ChNumber > 0)
			{
				// Same sample count formula as SetupDownload; the scope is resized only when
				// channel or sample count differ.
				UInt32 nsamples = (UInt32)AppSets.Targets[TargetN].TracingBufferSize
					/ TraceSets.GetSampleByteSize();
				if ((Scope.GetNChannel() != TraceSets.ChNumber)
				    || (Scope.GetNSamples() != nsamples))
				{
					Scope.SetNSamples(nsamples, TraceSets.ChNumber);
				}
				for (int i = 0; i < 8; i++)
				{
					Scope.SetYRange(i, TraceSets.ChMin[i], TraceSets.ChMax[i]);
				}
				DataSetting trig_ds = TraceSets.ChVars[TraceSets.TrigCh];
				
				// With no variable on the trigger channel the mode stays Unsigned, so the Fraction
				// case is reached only when trig_ds is set.
				TracingScope.ValueMode mode = TracingScope.ValueMode.Unsigned;
				if (trig_ds != null)
				{
					mode = TracingScope.TranslateValueMode(trig_ds.DisplayMode);
				}
				
				Scope.SetTriggerValueMode(mode);

				Scope.SetTrigChannel(TraceSets.TrigCh);
				
				switch (mode)
				{
					case TracingScope.ValueMode.Fraction:
						Scope.SetTriggerValue(trig_ds.ConvertToDouble(TraceSets.TrigValue));
						break;
					case TracingScope.ValueMode.Integral:
						Scope.SetTriggerValue(Convert.ToInt64(TraceSets.TrigValue));
						break;
					case TracingScope.ValueMode.Hex:
					case TracingScope.ValueMode.Unsigned:
						Scope.SetTriggerValue(Convert.ToUInt64(TraceSets.TrigValue));
						break;
				}
				
				// Rows are rebuilt only when samples are invalidated; otherwise each row's
				// checkbox state is applied to the scope again.
				if (invalidate_samples)
				{
					InitChTable();
				}
				for (int i=0; i<8; i++)
				{
					// Slots beyond the configured count are left enabled.
					if (i < TraceSets.ChNumber)
					{
						Scope.SetChEnable((UInt32)i, (bool)ChTable.Rows[i].Cells[1].Value);
					}
					else
					{
						Scope.SetChEnable((UInt32)i, true);
					}
				}
				Scope.RecomputeLayout(invalidate_samples);
			}
			else
			{
				// With no channels, the scope gets one placeholder channel whose sample count
				// equals the buffer size in bytes, a -1 to 1 range and a zero trigger.
				UInt32 nsamples = (UInt32)AppSets.Targets[TargetN].TracingBufferSize;
				Scope.SetNSamples(nsamples, 1);
				Scope.SetYRange(0, -1, 1);
				Scope.SetTriggerValue(0);
				Scope.SetTriggerValueMode(TracingScope.ValueMode.Fraction);
				Scope.SetTrigChannel(0);
				Scope.SetTriggerValue(0);
				InitChTable();
				for (uint i=0; i<8; i++)
				{
					Scope.SetChEnable(i, true);
				}
				Scope.RecomputeLayout(true);
			}
		}

		// -----------
		// EXPORTS
		// -----------
		
		public void SaveToCsv(String file)
		{
			TextWriter w = new StreamWriter(file, false);
			
			// The header holds the first project name and description, interface version, target
			// identity and creation time; a null description writes an empty line.
			w.WriteLine("Project: " + AppSets.ProjectNames[0]);
			w.WriteLine(AppSets.ProjectDescriptions[0] ?? "");
			w.WriteLine("----");
			w.WriteLine("INTERFACE: V" + Application.ProductVersion);
			Target.Target t = Net.Targets[TargetN];
			TargetConf2Data conf = t.ConfData;
			w.WriteLine("{0} - {1}.{2} (0x{3:x})", t.Name, conf.AplRel, conf.AplRepo, conf.AplCrc);
			w.WriteLine("Log created on {0}", DateTime.Now);
			w.WriteLine();

			SaveToCsv(w);
			
			w.Close();
		}
		
		public void SaveToCsv(TextWriter stream)
		{
			double[,] sd = Scope.GetSamples();
			// Exports what the scope holds now; with no scope channels or no configured channels
			// only a notice is written.
			if ((Scope.GetNChannel() == 0) || (TraceSets.ChNumber == 0))
			{
				stream.WriteLine("no trace data");
			}
			else
			{
				stream.Write("time offset;");
				for(int i=0; i<Scope.GetNChannel(); i++)
				{
					stream.Write("{0};", TraceSets.ChVars[i].Field.GetName());
				}
				stream.WriteLine();

				for (int s=0; s<Scope.GetNSamples(); s++)
				{
					// Time is relative to the trigger: with pretrigger 100 and 0.004 s per sample,
					// the first row is -0.4.
					double offs = (s - TraceSets.Pretrigger) * Scope.GetTSample();
					stream.Write("{0:g10};", offs);
					for (int ch=0; ch<Scope.GetNChannel(); ch++)
					{
						// Float and double channels are written as doubles with 10 significant
						// digits; the others are converted back to the variable's type and printed
						// as it displays them.
						if (TraceSets.ChVars[ch].Field.GetCType() == Symbol.CTYPE.FT_FLOAT || TraceSets.ChVars[ch].Field.GetCType() == Symbol.CTYPE.FT_DOUBLE)
						{
							stream.Write("{0:g10};", sd[ch,s]);
						}
						else
						{
							stream.Write("{0};", TraceSets.ChVars[ch].PrintValue(TraceSets.ChVars[ch].ConvertFromDouble(sd[ch,s])));
						}
					}
					stream.WriteLine();
				}
				stream.WriteLine();
			}
		}
			
		public void SaveToMFile(String fname)
		{
			// create a culture that emit decimal dot '.' instead of comma ','
			// to output data in a more matlab-compatible format
			System.Globalization.CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// The culture is switched to en-US so numbers get a decimal point, and it is restored
			// once the file is closed.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
	
			StreamWriter w = File.CreateText(fname);
			
			w.WriteLine("% " + "NORLANIA " + Application.ProductVersion + " - exported realtime trace");
			w.WriteLine("% " + Net.Targets[TargetN].Name);
			w.WriteLine("% " + Net.Targets[TargetN].ConfData.ToString());
			w.WriteLine("% " + DateTime.Now.ToLongDateString());
			w.WriteLine("% " + "Channels:");
			for (int i=0; i<8; i++)
			{
				if ((TraceSets.ChVars[i] != null) && (TraceSets.ChVars[i].Field != null))
				{
					w.WriteLine("% " + "Ch{0}:{1}", (i + 1), TraceSets.ChVars[i].Field.GetName());
				}
			}
			w.WriteLine("% " + "Sampling time, number of channels and number of samples for channel");
			// The sample time is written as a product for MATLAB to evaluate, not computed here.
			w.WriteLine("TSample={0}*{1};", TraceSets.TSampleBase, TraceSets.Decimation);
			uint nch = Scope.GetNChannel();
			int nsamples = (int)Scope.GetNSamples();
			w.WriteLine("NChannel={0};", nch);
			w.WriteLine("NSamples={0};", nsamples);
			w.WriteLine("NPretrigger={0};", TraceSets.Pretrigger);
			// The time vector starts at 0 and is then shifted so the trigger sample sits at 0.
			w.WriteLine("Time=(0.0:TSample:TSample*(NSamples-1))';");
			w.WriteLine("Time=Time-(NPretrigger*TSample)';");
			
			double[,] sd = Scope.GetSamples();
			// Exported values come from SampleData, the decoded download or loaded data, which
			// replaces the value taken from the scope.
			sd = this.SampleData;
			if (sd != null)
			{
				for (int i = 0; i < 8; i++)
				{
					if ((TraceSets.ChVars[i] != null) && (TraceSets.ChVars[i].Field != null))
					{
						w.Write("SamplesCh{0}=[", (i + 1));
						for (int samp = 0; samp < nsamples; samp++)
						{
							w.Write("{0:e16}", sd[i,samp]);
							if (samp != nsamples - 1)
							{
								w.Write(",");
							}
							// A MATLAB continuation is inserted after every 100 values to keep
							// lines short.
							if (samp%100 == 99)
							{
								w.WriteLine(" ...");
							}
						}
						w.WriteLine("]';");
					}
				}
			}
			
			// Figure 100 plots every defined channel against Time, with a legend pairing channel
			// numbers with field names in the same order.
			w.WriteLine("figure(100);clf;");
			w.Write("plot(Time,[");
			
			bool first = true;
			for (int i = 0; i < 8; i++)
			{
				if ((TraceSets.ChVars[i] != null) && (TraceSets.ChVars[i].Field != null))
				{
					if (first)
					{
						first = false;
					}
					else
					{
						w.Write(", ");
					}
					w.Write("SamplesCh{0}", i + 1);
				}
			}
			w.WriteLine("]);");

			w.WriteLine("grid on;");
			w.Write("legend(");
			first = true;
			for (int i = 0; i < 8; i++)
			{
				if ((TraceSets.ChVars[i] != null) && (TraceSets.ChVars[i].Field != null))
				{
					if (first)
					{
						first = false;
					}
					else
					{
						w.Write(", ");
					}
					w.Write("'CH{0}={1}'", (i + 1), TraceSets.ChVars[i].Field.GetName());
				}
			}
			w.WriteLine(");");
			w.Close();
			
			System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
		}

		public void SaveToPng(String fname)
		{
			// recompute layout now, before saving png
			Scope.RecomputeLayout(false);
			
			// Captures the whole control (scope, info label and channel table) into the image.
			ControlUtils.SaveToPng(this, fname);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Run has CheckOnClick, so each click toggles it and fires
		/// RunButton_CheckedChanged. The 250 ms UpdateTimer interval sets how often status is
		/// polled and the title refreshed.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.TraceToolStrip = new System.Windows.Forms.ToolStrip();
			this.RunButton = new System.Windows.Forms.ToolStripButton();
			this.SingleButton = new System.Windows.Forms.ToolStripButton();
			this.StopTracing = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.ChannelsButton = new System.Windows.Forms.ToolStripButton();
			this.CursorSplit = new System.Windows.Forms.ToolStripSplitButton();
			this.CursSingleButton = new System.Windows.Forms.ToolStripMenuItem();
			this.CursDouble1Button = new System.Windows.Forms.ToolStripMenuItem();
			this.CursDouble2Button = new System.Windows.Forms.ToolStripMenuItem();
			this.MainTable = new System.Windows.Forms.TableLayoutPanel();
			this.InfoTable = new System.Windows.Forms.TableLayoutPanel();
			this.ChTable = new System.Windows.Forms.DataGridView();
			this.ChColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ShowCol = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.ChContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ChHeaderMI = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.autosizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.TraceToolStrip.SuspendLayout();
			this.MainTable.SuspendLayout();
			this.InfoTable.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ChTable)).BeginInit();
			this.ChContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// TraceToolStrip
			// 
			this.TraceToolStrip.CanOverflow = false;
			this.TraceToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.TraceToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.TraceToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.RunButton,
			this.SingleButton,
			this.StopTracing,
			this.toolStripSeparator3,
			this.ChannelsButton,
			this.CursorSplit});
			this.TraceToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
			this.TraceToolStrip.Location = new System.Drawing.Point(0, 0);
			this.TraceToolStrip.Name = "TraceToolStrip";
			this.TraceToolStrip.Size = new System.Drawing.Size(332, 54);
			this.TraceToolStrip.TabIndex = 0;
			this.TraceToolStrip.TabStop = true;
			this.TraceToolStrip.Text = "toolStrip1";
			// 
			// RunButton
			// 
			this.RunButton.CheckOnClick = true;
			this.RunButton.Image = Norlania.Properties.Resources.Refresh2;
			this.RunButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.RunButton.Name = "RunButton";
			this.RunButton.Size = new System.Drawing.Size(55, 24);
			this.RunButton.Text = "&RUN";
			this.RunButton.CheckedChanged += new System.EventHandler(this.RunButton_CheckedChanged);
			// 
			// SingleButton
			// 
			this.SingleButton.Image = Norlania.Properties.Resources.Play;
			this.SingleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.SingleButton.Name = "SingleButton";
			this.SingleButton.Size = new System.Drawing.Size(63, 24);
			this.SingleButton.Text = "&Single";
			this.SingleButton.Click += new System.EventHandler(this.SingleButton_Click);
			// 
			// StopTracing
			// 
			this.StopTracing.Image = Norlania.Properties.Resources.Stop;
			this.StopTracing.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.StopTracing.Name = "StopTracing";
			this.StopTracing.Size = new System.Drawing.Size(58, 24);
			this.StopTracing.Text = "STOP";
			this.StopTracing.Click += new System.EventHandler(this.StopTracing_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 23);
			// 
			// ChannelsButton
			// 
			this.ChannelsButton.Image = Norlania.Properties.Resources.Settings;
			this.ChannelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ChannelsButton.Name = "ChannelsButton";
			this.ChannelsButton.Size = new System.Drawing.Size(73, 24);
			this.ChannelsButton.Text = "Se&ttings";
			this.ChannelsButton.Click += new System.EventHandler(this.ChannelsButton_Click);
			// 
			// CursorSplit
			// 
			this.CursorSplit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.CursSingleButton,
			this.CursDouble1Button,
			this.CursDouble2Button});
			this.CursorSplit.Image = Norlania.Properties.Resources.Cursor_small;
			this.CursorSplit.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.CursorSplit.Name = "CursorSplit";
			this.CursorSplit.Size = new System.Drawing.Size(78, 24);
			this.CursorSplit.Text = "C&ursor";
			this.CursorSplit.ButtonClick += new System.EventHandler(this.CursorSplit_ButtonClick);
			// 
			// CursSingleButton
			// 
			this.CursSingleButton.CheckOnClick = true;
			this.CursSingleButton.Name = "CursSingleButton";
			this.CursSingleButton.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
			this.CursSingleButton.Size = new System.Drawing.Size(230, 22);
			this.CursSingleButton.Text = "SINGLE";
			this.CursSingleButton.Click += new System.EventHandler(this.CursSingleButton_Click);
			// 
			// CursDouble1Button
			// 
			this.CursDouble1Button.CheckOnClick = true;
			this.CursDouble1Button.Name = "CursDouble1Button";
			this.CursDouble1Button.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
			this.CursDouble1Button.Size = new System.Drawing.Size(230, 22);
			this.CursDouble1Button.Text = "DOUBLE - 1 Selected";
			this.CursDouble1Button.Click += new System.EventHandler(this.CursDouble1Button_Click);
			// 
			// CursDouble2Button
			// 
			this.CursDouble2Button.CheckOnClick = true;
			this.CursDouble2Button.Name = "CursDouble2Button";
			this.CursDouble2Button.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
			this.CursDouble2Button.Size = new System.Drawing.Size(230, 22);
			this.CursDouble2Button.Text = "DOUBLE - 2 Selected";
			this.CursDouble2Button.Click += new System.EventHandler(this.CursDouble2Button_Click);
			// 
			// MainTable
			// 
			this.MainTable.ColumnCount = 1;
			this.MainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.MainTable.Controls.Add(this.InfoTable, 0, 2);
			this.MainTable.Controls.Add(this.TraceToolStrip, 0, 0);
			this.MainTable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainTable.Location = new System.Drawing.Point(0, 0);
			this.MainTable.Margin = new System.Windows.Forms.Padding(0);
			this.MainTable.Name = "MainTable";
			this.MainTable.RowCount = 3;
			this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.MainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.MainTable.Size = new System.Drawing.Size(332, 303);
			this.MainTable.TabIndex = 7;
			// 
			// InfoTable
			// 
			this.InfoTable.AutoSize = true;
			this.InfoTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.InfoTable.ColumnCount = 2;
			this.InfoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.InfoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.InfoTable.Controls.Add(this.ChTable, 1, 1);
			this.InfoTable.Controls.Add(this.InfoLabel, 1, 0);
			this.InfoTable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.InfoTable.Location = new System.Drawing.Point(0, 54);
			this.InfoTable.Margin = new System.Windows.Forms.Padding(0);
			this.InfoTable.Name = "InfoTable";
			this.InfoTable.RowCount = 2;
			this.InfoTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.InfoTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.InfoTable.Size = new System.Drawing.Size(332, 249);
			this.InfoTable.TabIndex = 1;
			this.InfoTable.TabStop = true;
			// 
			// ChTable
			// 
			this.ChTable.AllowUserToAddRows = false;
			this.ChTable.AllowUserToDeleteRows = false;
			this.ChTable.AllowUserToResizeColumns = false;
			this.ChTable.AllowUserToResizeRows = false;
			this.ChTable.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.ChTable.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.ChTable.BackgroundColor = System.Drawing.Color.Black;
			this.ChTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ChTable.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
			this.ChTable.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
			this.ChTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.ChTable.ColumnHeadersVisible = false;
			this.ChTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.ChColumn,
			this.ShowCol});
			this.ChTable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ChTable.Location = new System.Drawing.Point(272, 18);
			this.ChTable.Margin = new System.Windows.Forms.Padding(0);
			this.ChTable.MultiSelect = false;
			this.ChTable.Name = "ChTable";
			this.ChTable.RowHeadersVisible = false;
			this.ChTable.RowHeadersWidth = 4;
			this.ChTable.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.ChTable.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.ChTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.ChTable.ShowCellErrors = false;
			this.ChTable.ShowCellToolTips = false;
			this.ChTable.ShowEditingIcon = false;
			this.ChTable.ShowRowErrors = false;
			this.ChTable.Size = new System.Drawing.Size(60, 231);
			this.ChTable.TabIndex = 10;
			this.ChTable.TabStop = false;
			this.ChTable.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellContentClick);
			this.ChTable.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellDoubleClick);
			this.ChTable.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ChTable_CellMouseClick);
			this.ChTable.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ChTable_CellValueChanged);
			this.ChTable.SelectionChanged += new System.EventHandler(this.ChTable_SelectionChanged);
			// 
			// ChColumn
			// 
			this.ChColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.ChColumn.DefaultCellStyle = dataGridViewCellStyle1;
			this.ChColumn.HeaderText = "";
			this.ChColumn.MinimumWidth = 20;
			this.ChColumn.Name = "ChColumn";
			this.ChColumn.ReadOnly = true;
			this.ChColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.ChColumn.Width = 20;
			// 
			// ShowCol
			// 
			this.ShowCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			this.ShowCol.HeaderText = "";
			this.ShowCol.MinimumWidth = 16;
			this.ShowCol.Name = "ShowCol";
			this.ShowCol.Width = 16;
			// 
			// InfoLabel
			// 
			this.InfoLabel.AutoSize = true;
			this.InfoLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.InfoLabel.Location = new System.Drawing.Point(272, 0);
			this.InfoLabel.Margin = new System.Windows.Forms.Padding(0);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.InfoLabel.Size = new System.Drawing.Size(60, 18);
			this.InfoLabel.TabIndex = 1;
			this.InfoLabel.Text = "infos";
			// 
			// ChContextMenu
			// 
			this.ChContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.ChContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ChHeaderMI,
			this.toolStripSeparator2,
			this.autosizeToolStripMenuItem});
			this.ChContextMenu.Name = "ChContextMenu";
			this.ChContextMenu.Size = new System.Drawing.Size(134, 54);
			this.ChContextMenu.Text = "Channel";
			// 
			// ChHeaderMI
			// 
			this.ChHeaderMI.Enabled = false;
			this.ChHeaderMI.Name = "ChHeaderMI";
			this.ChHeaderMI.Size = new System.Drawing.Size(133, 22);
			this.ChHeaderMI.Text = "Channel X";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(130, 6);
			// 
			// autosizeToolStripMenuItem
			// 
			this.autosizeToolStripMenuItem.Name = "autosizeToolStripMenuItem";
			this.autosizeToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
			this.autosizeToolStripMenuItem.Text = "Auto range";
			this.autosizeToolStripMenuItem.Click += new System.EventHandler(this.autosizeToolStripMenuItem_Click);
			// 
			// UpdateTimer
			// 
			this.UpdateTimer.Interval = 250;
			this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
			// 
			// DataViewerTrace2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.MainTable);
			this.MaximumSize = new System.Drawing.Size(4096, 4096);
			this.MinimumSize = new System.Drawing.Size(310, 200);
			this.Name = "DataViewerTrace2";
			this.Size = new System.Drawing.Size(332, 303);
			this.TraceToolStrip.ResumeLayout(false);
			this.TraceToolStrip.PerformLayout();
			this.MainTable.ResumeLayout(false);
			this.MainTable.PerformLayout();
			this.InfoTable.ResumeLayout(false);
			this.InfoTable.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ChTable)).EndInit();
			this.ChContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
