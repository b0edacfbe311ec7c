/*
 * A Windows Forms control that draws one small trace plot per recording electrode, grouped by the
 * wells of a plate layout, over a cached background of well and plot borders with labels.
 * SetPlotPositions computes each channel's rectangle and creates one RawDataTraceCreator per
 * channel. DrawLayout renders the background into layoutBitmap. DrawTraces (fed packet by packet,
 * possibly off the UI thread) and Redraw build each frame by copying that background into a new
 * bitmap, painting every creator onto it and handing it to the picture box through SwapBitmap on
 * the UI thread. The AutoResetEvent waitForDraw lets only one of Initialize, DrawTraces and Redraw
 * work at a time. Settings events and toolbar buttons push axis values into the creators and
 * trigger redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GalmeNex;
using Branelor.DataStream;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Tools;
using Branelor.MeaTrace;

namespace Branelor.Multiwell.GUI
{
    public partial class RawDataOverviewDisplayControl : UserControl
    {
        /// <summary>
        /// One trace creator per channel ID. Entries are added by SetPlotPositions and removed only
        /// by Initialize, so a resize keeps the existing creators and just moves and resizes them.
        /// </summary>
        private Dictionary<int, RawDataTraceCreator> traceCreators = new Dictionary<int, RawDataTraceCreator>();
        
        /// <summary>
        /// Pixel rectangle of each channel's plot inside the picture box. SetPlotPositions replaces
        /// the whole dictionary instead of editing it in place, and readers copy it under lock.
        /// </summary>
        private Dictionary<int, Rectangle> plotPositions = new Dictionary<int, Rectangle>();
        /// <summary>
        /// Label, border style and selection state per channel. Unlike the positions, this survives
        /// a resize (SetPlotPositions(false)), so custom borders and the selection persist.
        /// </summary>
        private Dictionary<int, PlotInfo> plotInfos = new Dictionary<int, PlotInfo>();

        /// <summary>
        /// Rectangle of each well, keyed by well ID. It is used to draw well borders and as the
        /// first stage of click hit-testing.
        /// </summary>
        private Dictionary<int, Rectangle> wellPositions = new Dictionary<int, Rectangle>();

        /// <summary>
        /// Starts signalled, so the first waiter passes at once. Each WaitOne(1000) is followed by
        /// a Set, and because of the timeout a waiter goes on anyway after one second.
        /// </summary>
        private AutoResetEvent waitForDraw = new AutoResetEvent(true);

        /// <summary>
        /// Gets a default layout in the constructor and is reloaded by Initialize.
        /// </summary>
        private InfoPlate plate = new InfoPlate();

        /// <summary>
        /// End timestamp of the latest packet. DrawTraces uses it to scroll xMin.
        /// </summary>
        private long currentTimestamp = 0;

        private long tick;
        private long conversionFactor;
        /// <summary>
        /// Power of ten of one raw signal unit. With the default of -12, LabelYAxisString computes
        /// a factor of 10^0 = 1, so raw values are labelled in pV.
        /// </summary>
        private int signalExponent = -12;

        /// <summary>
        /// Left edge of the time axis. DrawTraces only ever moves it forward; SetXAxisMin can set
        /// it to any value.
        /// </summary>
        private long xMin = 0;

        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        private int selectedChannel = -1;

        /// <summary>
        /// Background holding borders and labels, built by DrawLayout and copied into every frame
        /// by AddLayout. Both access it under layoutLock, because the UI thread replaces it while
        /// drawing threads read it.
        /// </summary>
        private Bitmap layoutBitmap = null;
        private object layoutLock = new object();

        /// <summary>
        /// Bold copy of the system default font, used only for well labels; it is disposed in
        /// Dispose.
        /// </summary>
        private Font wellLabelFont;

        private volatile bool channelBorderChanged = false;

        /// <summary>
        /// Created in the constructor. Its events are how outside code changes the plate, the axes
        /// and the enable state of this control.
        /// </summary>
        public RawDataOverviewDisplaySettings Settings { get; }

        /// <summary>
        /// Setting the value pushes it to every existing creator and then redraws synchronously on
        /// the caller's thread. Creators made later take the value in SetPlotPositions.
        /// </summary>
        public long Tick
        {
            get { return tick; }
            set
            {
                tick = value;
                SetTick();
            }
        }

        /// <summary>
        /// Works like Tick: the value goes to every existing creator, then Redraw runs
        /// synchronously. New creators take it when they are created.
        /// </summary>
        public long ConversionFactor
        {
            get { return conversionFactor; }
            set
            {
                conversionFactor = value;
                SetConversionFactor();
            }
        }

        /// <summary>
        /// Plain field. A change shows up in the axis label only when the label is next rebuilt, on
        /// a Y range change or a settings reset.
        /// </summary>
        public int SignalExponent
        {
            get { return signalExponent; }
            set { signalExponent = value; }
        }

        /// <summary>
        /// User clicked a channel.
        /// </summary>
        public event EventHandler<ChannelClickedEventArgs> EvtChannelClick;

        /// <summary>
        /// Loads a default plate layout so that a plate exists before Initialize is first called.
        /// The settings events are wired before InitializeComponent creates the toolbar controls.
        /// </summary>
        public RawDataOverviewDisplayControl()
        {
            Settings = new RawDataOverviewDisplaySettings();
            Settings.EvtPlateChanged += OnPlateChanged;
            Settings.EvtXSpanChanged += OnXSpanChanged;
            Settings.EvtYRangeChanged += OnYRangeChanged;
            Settings.EvtEnableChanged += OnEnableChanged;
            Settings.EvtReset += OnSettingsReset;
            plate.Initialize(InfoPlate.enPlateLayout.Plate_96W700_100GMA);

            wellLabelFont = new Font(SystemFonts.DefaultFont.FontFamily, SystemFonts.DefaultFont.Size, FontStyle.Bold);

            InitializeComponent();
        }

        /// <summary>
        /// Marshals itself to the UI thread without waiting. It reloads the plate, drops every
        /// creator and position, and recomputes positions with plotInfos cleared, so borders and
        /// the selection reset. After that it rebuilds the layout. The final display is a clone of
        /// layoutBitmap, because SwapBitmap disposes whatever image it later replaces, and the
        /// original must stay alive for AddLayout.
        /// </summary>
        public void Initialize(InfoPlate.enPlateLayout layout)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateInitialize(Initialize), layout);
                return;
            }

            // The plate and per-channel maps are rebuilt while no draw or redraw is running.
            waitForDraw.WaitOne(1000);

            plate.Initialize(layout);
            traceCreators.Clear();
            plotPositions.Clear();
            SetPlotPositions(true);
            DrawLayout();

            waitForDraw.Set();

            lock(layoutLock)
            {
                if (layoutBitmap != null)
                    SwapBitmap((Bitmap)layoutBitmap.Clone());
            }
        }

        private void OnEnableChanged(object sender, EventArgs e)
        {
            UpdateForChangedEnableState();
        }

        private void OnYRangeChanged(object sender, EventArgs e)
        {
            UpdateYRange();
        }

        /// <summary>
        /// The settings span is applied to the creators, then the numeric box is brought in line
        /// with it.
        /// </summary>
        private void OnXSpanChanged(object sender, EventArgs e)
        {
            UpdateXRange();
            UpdateXSpanNud();
        }

        /// <summary>
        /// A plate change goes through the full Initialize, so creators and plot infos are rebuilt
        /// for the new layout.
        /// </summary>
        private void OnPlateChanged(object sender, EventArgs e)
        {
            Initialize(Settings.Plate.PlateLayout);
        }

        /// <summary>
        /// Splits the picture box into one cell per well: 90% of the cell for plots, 10% as a gap.
        /// Example: width 791 with 12 columns gives a cell 65.9 px wide, a plot area of 59.3 px and
        /// a gap of 6.6 px. If the first well has 4 electrode columns, each plot is (int)(59.3/4) =
        /// 14 px wide.
        /// </summary>
        private void SetPlotPositions(bool clearPlotInfos)
        {
            // The new maps are filled here and swapped in at the end, so a reader under lock never
            // sees a half-filled map.
            Dictionary<int, Rectangle> plotPositionsTmp = new Dictionary<int, Rectangle>();
            Dictionary<int, Rectangle> wellPositionsTmp = new Dictionary<int, Rectangle>();

            if(clearPlotInfos)
                plotInfos.Clear();            

            float pb_w_well = (float)pictureBoxTraces.Width / plate.Columns * 0.9f;
            float pb_h_well = (float)pictureBoxTraces.Height / plate.Rows * 0.9f;
            float pb_h_well_spacing = (float)pictureBoxTraces.Width / plate.Columns * 0.1f;
            float pb_v_well_spacing = (float)pictureBoxTraces.Height / plate.Rows * 0.1f;
            int w_width = -1;
            int w_height = -1;

            foreach(var well in plate.Wells.Values)
            {
                // Plot size comes from the first well only, with w_height < 0 meaning "not set
                // yet". Every well therefore shares that well's electrode grid size. Truncation to
                // int can give 0 on a very small box.
                if(w_height<0)
                {
                    w_width = (int)(pb_w_well / well.ElectrodeGridColumns);
                    w_height = (int)(pb_h_well / well.ElectrodeGridRows);
                }
                
                // Example: a well in grid column 2 of the plate above starts at (int)(2 × 65.9) =
                // 131 px.
                int well_x = (int)(well.GridLocation.X * (pb_w_well + pb_h_well_spacing));
                int well_y = (int)(well.GridLocation.Y * (pb_h_well + pb_v_well_spacing));

                foreach (var el in well.RecordingElectrodes)
                {
                    int pos_x = well_x + el.GridLocation.X * w_width;
                    int pos_y = well_y + el.GridLocation.Y * w_height;

                    // Example continued: electrode column 1 in that well lies at x = 131 + 1 × 14
                    // = 145, with width 14.
                    plotPositionsTmp[el.ChannelID] = new Rectangle(pos_x, pos_y, w_width, w_height);

                    // Existing entries are kept, so border and selection survive when plotInfos
                    // was not cleared. New entries take the electrode's label.
                    if (!plotInfos.ContainsKey(el.ChannelID))
                    {
                        plotInfos.Add(el.ChannelID, new PlotInfo());
                        plotInfos[el.ChannelID].Label = el.Label;
                    }                        

                    // A new creator starts with the current tick, conversion factor and axis
                    // ranges. Existing creators keep their settings and only get a new size and
                    // location below.
                    if(!traceCreators.ContainsKey(el.ChannelID))
                    {
                        var tr = new RawDataTraceCreator();
                        tr.Tick = tick;
                        tr.ConversionFactor = conversionFactor;
                        tr.AxisYMin = Settings.YRange.Min;
                        tr.AxisYSpan = Settings.YRange.Span;
                        tr.AxisXMin = xMin;
                        tr.AxisXSpan = Settings.XSpan;
                        tr.ClipToRectangle = true;

                        traceCreators.Add(el.ChannelID, tr);
                    }
                    traceCreators[el.ChannelID].SetSize(w_width, w_height);
                    traceCreators[el.ChannelID].SetLocation(pos_x, pos_y);
                }
                // The well rectangle leaves out the gap, so a click in the space between wells
                // hits no well.
                wellPositionsTmp[well.ID] = new Rectangle(well_x, well_y, (int)pb_w_well, (int)pb_h_well);
            }

            // The reference is replaced while the old dictionary is locked. DrawPlotBorders and
            // DrawWellBorders copy under lock before they iterate.
            lock(plotPositions)
                plotPositions = plotPositionsTmp;

            lock(wellPositions)
                wellPositions = wellPositionsTmp;
        }

        /// <summary>
        /// Called once per data packet, possibly off the UI thread. Each packet channel that has a
        /// creator gets its data added, is highlighted if selected, and is painted onto a fresh
        /// bitmap over the layout. If the token is cancelled during the loop, the partial bitmap is
        /// discarded, but channels already handled keep the data they were given.
        /// </summary>
        public void DrawTraces(RawDataPacket<int> packet, CancellationToken token)
        {
            currentTimestamp = packet.To;

            // A Bitmap cannot have zero size (for example, when the control is minimized). The
            // packet is dropped before the wait, so no Set is needed.
            if (pictureBoxTraces.Width == 0 || pictureBoxTraces.Height == 0)
                return;            

            waitForDraw.WaitOne(1000);
                      
            // While the display is disabled, packets are dropped without being added to any
            // creator.
            if(!Settings.Enable)
            {
                waitForDraw.Set();
                return;
            }    
            
            // SetChannelBorder only sets this flag; the layout (with its labels) is rebuilt here,
            // on the UI thread (see DrawLayout). The flag is volatile because it is written from a
            // different thread than the one that reads it.
            if(channelBorderChanged)
            {
                DrawLayout();
                channelBorderChanged = false;
            }

            // A new bitmap every frame. SwapBitmap hands it to the picture box, which takes it
            // over, and disposes the previous frame.
            var bm = new Bitmap(pictureBoxTraces.Width, pictureBoxTraces.Height);

            // AddLayout copies the background only if its size matches. Right after a resize, and
            // before the layout is rebuilt, frames have no borders.
            AddLayout(bm);

            bool interrupted = false;            

            // Keeps the newest XSpan in view. Example: XSpan 5,000,000 and packet.To 12,000,000
            // give xMin 7,000,000. A smaller result leaves xMin unchanged.
            if (currentTimestamp - Settings.XSpan > xMin)
                xMin = currentTimestamp - Settings.XSpan;

            using (Graphics gr = Graphics.FromImage(bm))
            {
                foreach (int id in packet.Data.Keys)
                {
                    if (token.IsCancellationRequested)
                    {
                        interrupted = true;
                        break;
                    }

                    if (traceCreators.ContainsKey(id))
                    {
                        // The packet's start timestamp is passed with each channel's samples.
                        traceCreators[id].AddData(packet.Data[id].Data, packet.From);

                        // The translucent green highlight (alpha 50) is filled before the trace is
                        // painted, so the trace stays on top.
                        if (plotInfos[id].Selected)
                        {
                            using (Brush brush = new SolidBrush(Color.FromArgb(50, Color.Green)))
                            {
                                gr.FillRectangle(brush, plotPositions[id]);
                            }
                        }

                        traceCreators[id].PaintToGraphics(gr, token);
                    }
                }
            }

            if (interrupted)
            {
                bm.Dispose();
            }
            else
            {
                SwapBitmap(bm);
            }

            waitForDraw.Set();
        }

        /// <summary>
        /// Fills the whole bitmap with the control colour, then draws well borders and labels, and
        /// then plot borders and labels. Because plot rectangles are filled white after the wells,
        /// they cover anything drawn beneath them.
        /// </summary>
        private void DrawLayout()
        {
            // The layout draws text, which GDI+ under Mono (pango) may only draw on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new DelegateUpdate(DrawLayout));
                return;
            }

            if (pictureBoxTraces.Width == 0 || pictureBoxTraces.Height == 0)
                return;

            var bm = new Bitmap(pictureBoxTraces.Width, pictureBoxTraces.Height);
            using (Graphics gr = Graphics.FromImage(bm))
            {
                using (SolidBrush brush = new SolidBrush(SystemColors.Control))
                {
                    gr.FillRectangle(brush, 0, 0, bm.Width, bm.Height);
                }
            }                

            DrawWellBorders(bm);
            DrawPlotBorders(bm);

            // AddLayout copies under this same lock, so the old bitmap cannot be disposed while it
            // is being copied.
            lock (layoutLock)
            {
                if(layoutBitmap != null)
                    layoutBitmap.Dispose();

                layoutBitmap = bm;
            }            
        }

        private delegate void DelegateShowWarning(bool show);

        /// <summary>
        /// Can be called from any thread; the call is posted to the UI thread. It only shows or
        /// hides the label and does not change Settings.Enable.
        /// </summary>
        public void ShowPerformanceWarning(bool show)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowWarning(ShowPerformanceWarning), show);
                return;
            }

            toolStripLabelWarning.Visible = show;
        }

        /// <summary>
        /// The positions are copied under lock so that drawing does not hold it. Each plot is
        /// filled white, framed with its PlotInfo colour and width, and labelled 1 px inside its
        /// top-left corner.
        /// </summary>
        private void DrawPlotBorders(Bitmap bm)
        {
            Dictionary<int, Rectangle> positions;
            lock (plotPositions)
            {
                positions = plotPositions.ToDictionary(x => x.Key, x => x.Value);
            }

            using (Graphics gr = Graphics.FromImage(bm))
            {
                foreach (var id in positions.Keys)
                {
                    if (plotInfos.ContainsKey(id))
                    {
                        gr.FillRectangle(Brushes.White, positions[id]);
                        using (Pen pen = new Pen(plotInfos[id].BorderColor, plotInfos[id].BorderWidth))
                        {
                            gr.DrawRectangle(pen, positions[id]);
                        }

                        gr.DrawString(plotInfos[id].Label, SystemFonts.DefaultFont, Brushes.Black, positions[id].Left + 1, positions[id].Top + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Each well is framed in black and labelled in bold; the label text is looked up in
        /// plate.Wells by the position's key.
        /// </summary>
        private void DrawWellBorders(Bitmap bm)
        {
            Dictionary<int, Rectangle> positions;
            lock (wellPositions)
            {
                positions = wellPositions.ToDictionary(x => x.Key, x => x.Value);
            }

            using (Graphics gr = Graphics.FromImage(bm))
            {
                foreach (var id in positions.Keys)
                {
                    gr.DrawRectangle(Pens.Black, positions[id]);

                    string name = plate.Wells[id].Label;

                    gr.DrawString(name, wellLabelFont, Brushes.Black, positions[id].Left + 1, positions[id].Top + 1);
                }
            }
        }

        private delegate void DelegateSwap(Bitmap bm);
        
        /// <summary>
        /// Posts itself to the UI thread. The previous image is disposed and the new bitmap becomes
        /// the picture box's property. The export handler saves the image under the same lock.
        /// </summary>
        private void SwapBitmap(Bitmap bm)
        {
            if(InvokeRequired)
            {
                BeginInvoke(new DelegateSwap(SwapBitmap), bm);
                return;
            }

            lock (pictureBoxTraces)
            {
                if (pictureBoxTraces.Image != null)
                    pictureBoxTraces.Image.Dispose();

                pictureBoxTraces.Image = bm;
            }
        }

        /// <summary>
        /// Copies the cached layout as the frame background. If no layout exists or its size
        /// differs, the frame stays blank beneath the traces.
        /// </summary>
        private void AddLayout(Bitmap bm)
        {
            lock (layoutLock)
            {
                if (layoutBitmap != null && layoutBitmap.Width == bm.Width && layoutBitmap.Height == bm.Height)
                {
                    using (Graphics gr = Graphics.FromImage(bm))
                    {
                        gr.DrawImage(layoutBitmap, new Point(0, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Redraws on the caller's thread. When Enable is false, only the layout is shown.
        /// </summary>
        private void SetTick()
        {
            foreach(var creator in traceCreators.Values)
            {
                creator.Tick = tick;                
            }

            Redraw(false, Settings.Enable);
        }

        private void SetConversionFactor()
        {
            foreach (var creator in traceCreators.Values)
            {
                creator.ConversionFactor = conversionFactor;                
            }

            Redraw(false, Settings.Enable);
        }

        /// <summary>
        /// The label update is posted to the UI thread. The redraw runs on a pool thread, so the
        /// settings event returns without waiting for drawing.
        /// </summary>
        private void UpdateYRange()
        {
            UpdateToolStripLabelYAxisText();
            foreach (var creator in traceCreators.Values)
            {
                creator.AxisYMin = Settings.YRange.Min;
                creator.AxisYSpan = Settings.YRange.Span;
            }

            Task.Run(() => Redraw(false, Settings.Enable));            
        }

        private delegate void DelegateUpdate();
        private void UpdateToolStripLabelYAxisText()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdate(UpdateToolStripLabelYAxisText));
                return;
            }

            toolStripLabelYAxis.Text = LabelYAxisString();
        }

        /// <summary>
        /// The box shows XSpan divided by 1,000,000 (5,000,000 shows as 5). It is assigned only
        /// when the scaled values differ, so setting it to the same value does not re-trigger its
        /// ValueChanged handler.
        /// </summary>
        private void UpdateXSpanNud()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdate(UpdateXSpanNud));
                return;
            }

            if ((long)(toolStripNumericUpDownXRange.Value * 1000000) != Settings.XSpan)
            {
                toolStripNumericUpDownXRange.Value = (decimal)(Settings.XSpan * 1E-6);
            }
        }

        /// <summary>
        /// Picks one prefix for both bounds from the larger magnitude. Example with SignalExponent
        /// -12, Min -100000, Max 100000: log10(100000)/3 = 1.67, floored to 1, which gives "nV".
        /// Both bounds are divided by 1000, giving "100.00 nV" over "-100.00 nV". The index is
        /// clamped to 0..4. At index 0 the raw values are printed without scaling or formatting.
        /// </summary>
        private string LabelYAxisString()
        {
            string[] prefixes = { "p", "n", "µ", "m", "" };

            double exponent = Math.Pow(10, 12 + SignalExponent);

            int minIndex = Math.Max(0, (int)Math.Floor(Math.Log10(Math.Abs(Settings.YRange.Min * exponent)) / 3));
            if (minIndex > 4)
                minIndex = 4;
            int maxIndex = Math.Max(0, (int)Math.Floor(Math.Log10(Math.Abs(Settings.YRange.Max * exponent)) / 3));
            if (maxIndex > 4)
                maxIndex = 4;

            int index = Math.Max(minIndex, maxIndex);

            string unit = prefixes[index] + "V";
            if (index > 0)
            {
                double minumum = Settings.YRange.Min * exponent / (Math.Pow(10, 3 * index));
                double maximum = Settings.YRange.Max * exponent / (Math.Pow(10, 3 * index));
                return string.Format("{0:F} {1}\r\n{2:F} {3}", maximum, unit, minumum, unit);
            }

            return string.Format("{0} {1}\r\n{2} {3}", Settings.YRange.Max, unit, Settings.YRange.Min, unit);
        }

        /// <summary>
        /// Rebuilds a frame from the data the creators already hold, optionally rebuilding the
        /// layout first. It does not draw the selection highlight. Usually it runs on a pool
        /// thread, so DrawLayout's Invoke blocks here until the UI thread has drawn.
        /// </summary>
        private void Redraw(bool redrawLayout, bool drawTraces)
        {
            if (pictureBoxTraces.Width == 0 || pictureBoxTraces.Height == 0)
                return;

            waitForDraw.WaitOne(1000);

            // Checked after the wait, since the control may have been disposed while this call was
            // waiting.
            if (pictureBoxTraces.IsDisposed)
                return;

            if (redrawLayout)
                DrawLayout();

            var bm = new Bitmap(pictureBoxTraces.Width, pictureBoxTraces.Height);

            AddLayout(bm);                      

            if (drawTraces)
            {
                using (Graphics gr = Graphics.FromImage(bm))
                {
                    foreach (var id in traceCreators.Keys)
                    {
                        traceCreators[id].UpdateDisplay();
                        traceCreators[id].PaintToGraphics(gr, CancellationToken.None);
                    }
                }
            }
            
            SwapBitmap(bm);
            
            // Dispose disposes waitForDraw, so Set is skipped once the control is disposed.
            if(!IsDisposed)
                waitForDraw.Set();
        }        

        /// <summary>
        /// Positions are recomputed while keeping plotInfos. The layout is then rebuilt at the new
        /// size on a pool thread.
        /// </summary>
        private void OnPictureBoxTracesSizeChanged(object sender, EventArgs e)
        {
            SetPlotPositions(false);
            Task.Run(()=>Redraw(true, Settings.Enable));
        }

        #region Manipulators

        /// <summary>
        /// Sets a range symmetric around zero with a 10% margin. Example: min -800, max 1200 give a
        /// = 1200 and border = 2400/20 = 120, so the range is -1320..1320. With no creators, the
        /// min/max sentinels fail the check and nothing changes.
        /// </summary>
        private void YAdjustAxes()
        {
            long min = GetGlobalMin();
            long max = GetGlobalMax();

            if (min < long.MaxValue && max > long.MinValue)
            {
                long a = Math.Max(Math.Abs(min), Math.Abs(max));
                long border = Math.Abs(2 * a)/20;

                Settings.YRange = new MeaTraceSettings.AxisRange(-a-border, a+border);
            }
        }

        /// <summary>
        /// Halves the span around its centre: -1000..1000 becomes -500..500. With -1..1, integer
        /// division gives 0..0, so the else branch widens it to -1..1 and the range never collapses
        /// to one value.
        /// </summary>
        private void YZoomIn()
        {
            long zeroline = (Settings.YRange.Max + Settings.YRange.Min) / 2;
            long newmin = zeroline + (Settings.YRange.Min - zeroline) / 2;
            long newmax = zeroline + (Settings.YRange.Max - zeroline) / 2;

            if (newmin < newmax)
            {
                Settings.YRange = new MeaTraceSettings.AxisRange(newmin, newmax);
            }
            else
            {
                Settings.YRange = new MeaTraceSettings.AxisRange(newmin-1, newmax + 1);
            }
            
        }

        /// <summary>
        /// Doubles the span around its centre, for example -500..500 becomes -1000..1000. It does
        /// nothing once either bound reaches ±50000 V in signal units.
        /// </summary>
        private void YZoomOut()
        {
            if (Settings.YRange.Max < Branelor.Tools.Convert.Voltage("50000 V", signalExponent) &&
                    Settings.YRange.Min > Branelor.Tools.Convert.Voltage("-50000 V", signalExponent))
            {
                long zeroline = (Settings.YRange.Max + Settings.YRange.Min) / 2;
                long newmin = zeroline + (Settings.YRange.Min - zeroline) * 2;
                long newmax = zeroline + (Settings.YRange.Max - zeroline) * 2;

                Settings.YRange = new MeaTraceSettings.AxisRange(newmin, newmax);
            }
            
        }

        /// <summary>
        /// Ignores unknown channels. It only marks the layout as stale, so the new border appears
        /// with the next enabled DrawTraces, not with Redraw.
        /// </summary>
        public void SetChannelBorder(int chID, Color borderColor, int borderWidth)
        {
            if(plotInfos.ContainsKey(chID))
            {
                plotInfos[chID].BorderColor = borderColor;
                plotInfos[chID].BorderWidth = borderWidth;
                channelBorderChanged = true;
            }
        }

        /// <summary>
        /// Pushes the current xMin and XSpan to every creator; it does not redraw.
        /// </summary>
        private void UpdateXRange()
        {
            foreach (var creator in traceCreators.Values)
            {
                creator.AxisXMin = xMin;
                creator.AxisXSpan = Settings.XSpan;
            }
        }

        #endregion Manipulators

        
        private void OnToolStripButtonAdjustClick(object sender, EventArgs e)
        {
            YAdjustAxes();
        }
        private void OnToolStripButtonZoomInClick(object sender, EventArgs e)
        {
            YZoomIn();
        }
        private void OnToolStripButtonZoomOutClick(object sender, EventArgs e)
        {
            YZoomOut();
        }

        /// <summary>
        /// The box has no decimals and shows the span in the unit of the strip's "s" label. Its
        /// value is multiplied by 1,000,000 for Settings, so 5 becomes 5,000,000.
        /// </summary>
        private void OnToolStripNumericUpDownXRangeValueChanged(object sender, EventArgs e)
        {
            Settings.XSpan = (long)toolStripNumericUpDownXRange.Value * 1000000;
            UpdateXRange();

            Task.Run(() => Redraw(false, Settings.Enable));
        }

        /// <summary>
        /// Clears the old selection and marks the new one. The highlight appears with the next
        /// DrawTraces. An ID without a PlotInfo is still stored, but nothing is highlighted.
        /// </summary>
        public void SelectChannel(int channel)
        {
            if(plotInfos.ContainsKey(selectedChannel))
                plotInfos[selectedChannel].Selected = false;

            if(plotInfos.ContainsKey(channel))
                plotInfos[channel].Selected = true;

            selectedChannel = channel;
        }

        /// <summary>
        /// Two-stage hit test: first the well that contains the point, then that well's electrode
        /// plots. A click inside a well but between its plots returns without raising the event.
        /// </summary>
        private void OnPictureBoxTracesMouseClick(object sender, MouseEventArgs e)
        {
            foreach(var id in wellPositions.Keys)
            {
                if(wellPositions[id].Contains(e.Location))
                {
                    foreach (var el in plate.Wells[id].RecordingElectrodes)
                    {
                        if (plotPositions.ContainsKey(el.ChannelID))
                        {
                            if (plotPositions[el.ChannelID].Contains(e.Location))
                            {
                                SelectChannel(el.ChannelID);                                
                                EvtChannelClick?.Invoke(this, new ChannelClickedEventArgs(el.ChannelID));

                                return;
                            }
                        }
                    }
                    return;                    
                }
            }
        }

        private void OnToolStripCheckBoxEnableCheckedChanged(object sender, EventArgs e)
        {
            // Only the setting is written here. The toolbar and display follow through
            // OnEnableChanged when Settings raises EvtEnableChanged.
            Settings.Enable = toolStripCheckBoxEnable.Checked;
        }

        /// <summary>
        /// On both enable and disable, the frame is redrawn with the layout only, clearing the
        /// traces until new packets arrive.
        /// </summary>
        private void UpdateForChangedEnableState()
        {
            if(InvokeRequired)
            {
                BeginInvoke(new DelegateUpdate(UpdateForChangedEnableState));
                return;
            }

            toolStripCheckBoxEnable.Checked = Settings.Enable;
            UpdateXRange();
            Task.Run(() => Redraw(true, false));
        }

        /// <summary>
        /// Unlike the scrolling in DrawTraces, this can move the axis backwards. It does not
        /// redraw.
        /// </summary>
        public void SetXAxisMin(long min)
        {
            xMin = min;
            UpdateXRange();
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. The creators keep their data; only the shown
        /// frame loses the traces.
        /// </summary>
        public void Clear(bool drawLayout=true)
        {
            Redraw(drawLayout, false);
        }

        #region Minmax

        /// <summary>
        /// Returns long.MaxValue when there are no creators; YAdjustAxes treats that as "no data".
        /// </summary>
        private long GetGlobalMin()
        {
            if (traceCreators.Count == 0)
                return long.MaxValue;

            return traceCreators.Values.Min(x => x.ConvertedYMin);
        }

        /// <summary>
        /// Returns long.MinValue when there are no creators; YAdjustAxes treats that as "no data".
        /// </summary>
        private long GetGlobalMax()
        {
            if (traceCreators.Count == 0)
                return long.MinValue;

            return traceCreators.Values.Max(x => x.ConvertedYMax);
        }

        #endregion minmax

        #region class PlotInfo

        /// <summary>
        /// Display state for one channel plot. Defaults are an empty label, a black 1 px border and
        /// not selected.
        /// </summary>
        private class PlotInfo
        {
            public string Label { get; set; }
            public Color BorderColor { get; set; }
            public int BorderWidth { get; set; }
            public bool Selected { get; set; }

            public PlotInfo()
            {
                Label = "";
                BorderColor = Color.Black;
                BorderWidth = 1;
                Selected = false;
            }            
        }

        #endregion class PlotInfo

        #region class ChannelClickedEventArgs
        /// <summary>
        /// Carries the channel ID of a clicked plot to EvtChannelClick subscribers.
        /// </summary>
        public class ChannelClickedEventArgs : EventArgs
        {
            public ChannelClickedEventArgs(int channelID)
            {
                ChannelID = channelID;
            }

            public int ChannelID { get; set; }
        }
        #endregion class ChannelClickedEventArgs

        private delegate void DelegateInitialize(InfoPlate.enPlateLayout layout);

        /// <summary>
        /// Rebuilds the plate, then brings the X span box, the Y label and the enable state in line
        /// with the reset settings.
        /// </summary>
        private void OnSettingsReset(object sender, EventArgs e)
        {
            Initialize(Settings.Plate.PlateLayout);
            UpdateXSpanNud();
            UpdateToolStripLabelYAxisText();
            UpdateForChangedEnableState();
        }

        /// <summary>
        /// FilterIndex is 1-based and follows the order of the filter entries: PNG, JPEG, BMP. The
        /// saved image is the frame currently shown, with layout and traces. Save errors are shown
        /// in a message box instead of being thrown.
        /// </summary>
        private void OnToolStripButtonExportClick(object sender, EventArgs e)
        {
            using (SaveFileDialog dia = new SaveFileDialog())
            {
                dia.Title = "Select location for image";
                dia.Filter = "Image (*.png)|*.png";
                dia.Filter += "|Image (*.jpg)|*.jpg";
                dia.Filter += "|Image (*.bmp)|*.bmp";

                if (dia.ShowDialog() == DialogResult.OK)
                {
                    if (!String.IsNullOrEmpty(dia.FileName))
                    {
                        try
                        {
                            lock (pictureBoxTraces)
                            {
                                switch (dia.FilterIndex)
                                {
                                    case 1:
                                        pictureBoxTraces.Image.Save(dia.FileName, System.Drawing.Imaging.ImageFormat.Png);
                                        break;
                                    case 2:
                                        pictureBoxTraces.Image.Save(dia.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        break;
                                    case 3:
                                        pictureBoxTraces.Image.Save(dia.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error saving to image: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Besides the designer components, this releases the bold label font, the cached layout
        /// bitmap and the draw event.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if (components != null)
                    components.Dispose();

                if (wellLabelFont != null)
                    wellLabelFont.Dispose();
            
                if(layoutBitmap != null)
                {
                    layoutBitmap.Dispose();
                }

                if(waitForDraw != null)
                {
                    waitForDraw.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
