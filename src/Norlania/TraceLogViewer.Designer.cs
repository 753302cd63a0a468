using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlania
{
    public class TraceLogViewer : System.Windows.Forms.Form
    {
        public TraceLogViewer(TraceLog data)
        {
            InitializeComponent();
            
            // 1. set data samples
            Data = data;
            
            // 2. mouse process
            DataPlot.Configuration.LeftClickDragPan = false; // prevent dragging from panning the view
            DataPlot.Configuration.LockVerticalAxis = true;
            
            // left-click to move the samplings cursor along the x-axis
            DataPlot.MouseDown += (sender, arg) =>
            {
                if ((arg.Button & System.Windows.Forms.MouseButtons.Left) != 0)
                {
                    (double mouseCoordinateX, double _) = DataPlot.GetMouseCoordinates();
                    CursorSample = (int)Math.Round(mouseCoordinateX / Data.Ts);

                    if (CursorSample >= Data.Time.Count)
                    {
                        CursorSample = Data.Time.Count - 1;
                    }

                    if (CursorSample < 0)
                    {
                        CursorSample = 0;
                    }
                    
                    // move samplings cursor to the x-axis point of the data sample
                    VCursor.X = CursorSample * Data.Ts;
                    UpdateLegend();
                    
                    DataPlot.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
                }
            };
            
            // arrow key to move the sample cursor
            DataPlot.PreviewKeyDown += (sender, arg) =>
            {
                if (arg.KeyCode == System.Windows.Forms.Keys.Right)
                {
                    double windowTimeSpan = DataPlot.Plot.XAxis.Dims.Span;
                    double pointsInWindow = Math.Round(windowTimeSpan / Data.Ts);
                    
                    if (arg.Control)
                    {
                        CursorSample += (int)Math.Round(pointsInWindow / 10);
                    }
                    else
                    {
                        CursorSample++;
                    }

                    if (CursorSample >= Data.Time.Count)
                    {
                        CursorSample = Data.Time.Count - 1;
                    }
                    
                    VCursor.X = CursorSample * Data.Ts;
                    
                    while (VCursor.X > DataPlot.Plot.XAxis.Dims.Max)
                    {
                        DataPlot.Plot.XAxis.Dims.Pan(windowTimeSpan);
                    }

                    PanToAvoidBlank();
                    UpdateLegend();
                    
                    DataPlot.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
                }
                
                if (arg.KeyCode == System.Windows.Forms.Keys.Left)
                {
                    double windowTimeSpan = DataPlot.Plot.XAxis.Dims.Span;
                    double pointsInWindow = Math.Round(windowTimeSpan / Data.Ts);
                    
                    if (arg.Control)
                    {
                        CursorSample -= (int)Math.Round(pointsInWindow / 10);
                    }
                    else
                    {
                        CursorSample--;
                    }

                    if (CursorSample < 0)
                    {
                        CursorSample = 0;
                    }
                    
                    VCursor.X = CursorSample * Data.Ts;
                    
                    while (VCursor.X < DataPlot.Plot.XAxis.Dims.Min)
                    {
                        DataPlot.Plot.XAxis.Dims.Pan(-windowTimeSpan);
                    }

                    PanToAvoidBlank();
                    UpdateLegend();
                    
                    DataPlot.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
                }
                
                if (arg.KeyCode == System.Windows.Forms.Keys.Up && arg.Control == true)
                {
                    ZoomIn();
                }
                
                if (arg.KeyCode == System.Windows.Forms.Keys.Down && arg.Control == true)
                {
                    ZoomOut();
                }
            };
            
            for (int chIdx = 0; chIdx < data.Channels.Count; chIdx++)
            {
                string chName = data.Channels[chIdx].Name;
                double[] chData = data.Channels[chIdx].Values.ToArray();
                
                var plot = DataPlot.Plot.AddSignalConst(chData, 1.0 / data.Ts, label: chName);
                
                this.Plots.Add(plot);
            }
            
            // format the plot area
            DataPlot.Plot.Style(new ScottPlot.Styles.Black());
            
            // plot auto position
            DataPlot.Plot.AxisAuto(horizontalMargin: 0, verticalMargin: 0.05);

            // cursor
            VCursor = DataPlot.Plot.AddVerticalLine(0, System.Drawing.Color.White, 2);
            
            // legends
            Legend = new ValueLegend(0, -1, Data.Ts, Plots, true);
            DataPlot.Plot.Add(Legend);
            
            DataPlot.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
            DataPlot.Configuration.ScrollWheelZoom = false; // *important* this library has built-in mouse scroll to zoom event, we should disable default
            
            DataPlot.MouseWheel += (sender, arg) =>
            {
                if (arg.Delta > 0)
                {
                    ZoomIn();
                }
                if (arg.Delta < 0)
                {
                    ZoomOut();
                }
            };
            
            Text = $"{data.Filename} - Trace n.{data.Id + 1}"; 
        }
        
        private Norlania.ValueLegend Legend;
        private ScottPlot.Plottable.VLine VCursor;
        private int CursorSample;
        
        private TraceLog Data;
        private List<ScottPlot.Plottable.SignalPlotBase<double>> Plots = new List<ScottPlot.Plottable.SignalPlotBase<double>>();
        
        private const int NSampleMin = 25;
        
        private void ZoomIn()
        {
            if (DataPlot.Plot.XAxis.Dims.Span >= NSampleMin * Data.Ts)
            {
                DataPlot.Plot.AxisZoom(factorX: 1.5, factorY: 1, centerX: VCursor.X);
                DataPlot.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
            }
        }

        private void ZoomOut()
        {
            if (DataPlot.Plot.XAxis.Dims.Span < Data.Time.Last())
            {
                DataPlot.Plot.AxisZoom(0.75, 1, VCursor.X);
            }
                    
            if (DataPlot.Plot.XAxis.Dims.Span > Data.Time.Last())
            {
                DataPlot.Plot.AxisAutoX(marginX: 0);
            }
            
            PanToAvoidBlank();
            DataPlot.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
        }

        private void PanToAvoidBlank()
        {
            double pxMin = DataPlot.Plot.XAxis.Dims.Min;
            double pxMax = DataPlot.Plot.XAxis.Dims.Max;
                                
            if (pxMin < 0)
            {
                DataPlot.Plot.XAxis.Dims.Pan(-pxMin);
            }
                        
            if (pxMax > Data.Time.Last())
            {
                DataPlot.Plot.XAxis.Dims.Pan(Data.Time.Last() - pxMax);
            }
        }
        
        private void UpdateLegend()
        {
            var values = Data.Channels.Select(x => x.Values[CursorSample]).ToList();
            Legend.UpdateData(CursorSample, values);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support -- do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            DataPlot = new ScottPlot.FormsPlot();
            SuspendLayout();
            // 
            // DataPlot
            // 
            DataPlot.BackColor = System.Drawing.Color.Transparent;
            DataPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            DataPlot.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            DataPlot.Location = new System.Drawing.Point(0, 0);
            DataPlot.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            DataPlot.Name = "DataPlot";
            DataPlot.Size = new System.Drawing.Size(800, 450);
            DataPlot.TabIndex = 0;
            // 
            // TraceLogViewer
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(DataPlot);
            Name = "TraceLogViewer";
            ShowIcon = false;
            Text = "TraceLogViewer";
            ResumeLayout(false);
        }

        #endregion

        private ScottPlot.FormsPlot DataPlot;
    }
}
