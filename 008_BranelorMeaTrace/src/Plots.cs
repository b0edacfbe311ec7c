/*
 * Pairs a continuous PlotRawData and a PlotOverlay built with the same id and keeps them in step.
 * Nearly every setter stores the value in a field and copies it to one or both plots, and the
 * getters return the stored field. DisplayMode and Visible together decide which plot is shown, so
 * at most one is visible at a time. Mouse clicks from either plot are raised again from this
 * object. ConvertedYMin, ConvertedYMax and Selected read from the plot matching the current mode.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    public class Plots
    {
        /// <summary>
        /// These fields are what the getters return. They change only through this class's setters,
        /// so changing a setting directly on ContinuousPlot or OverlayPlot leaves them stale.
        /// </summary>
        private long axisXContinuousMin = 0;
        private long axisXContinuousSpan;
        private long axisYMin;
        private long axisYSpan;

        private long conversionFactor;
        private long signalTick;

        private bool excluded;
        private enDisplayMode displayMode;

        private double relativeWidth;
        private double relativeHeight;
        private double relativeLeft = 0.0;
        private double relativeTop = 0.0;

        private string label;
        private Color backColor;
        private Color defaultColor;
        private Color selectColor;
        private Color excludeColor;

        private Padding paddingControls;

        private int offset = 0;
        private bool visible;
        private bool enabled;

        /// <summary>
        /// Length of the overlay X range, measured from zero.
        /// </summary>
        private long axisXOverlayInterval;

        public int ID { get; private set; }
        public PlotRawData ContinuousPlot { get; private set; }
        public PlotOverlay OverlayPlot { get; private set; }

        public enDisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                displayMode = value;
                // Only the plot matching the mode is shown, and only while Visible is true; a mode
                // that is neither Continuous nor Overlay hides both.
                ContinuousPlot.Visible = Visible && (displayMode == enDisplayMode.Continuous);
                OverlayPlot.Visible = Visible && (displayMode == enDisplayMode.Overlay);
            }
        }

        public long AxisXContinuousMin
        {
            get { return axisXContinuousMin; }
            set { axisXContinuousMin = value; ContinuousPlot.AxisXMin = value; }
        }

        public long AxisXContinuousSpan
        {
            get { return axisXContinuousSpan; }
            set { axisXContinuousSpan = value; ContinuousPlot.AxisXSpan = value; }
        }

        public long AxisXOverlayInterval
        {
            get { return axisXOverlayInterval; }
            set
            {
                // The overlay X axis always starts at zero: an interval of 500 gives the range 0
                // to 500, independent of the continuous axis.
                axisXOverlayInterval = value;
                OverlayPlot.AxisXMin = 0;
                OverlayPlot.AxisXSpan = axisXOverlayInterval;
            }
        }

        public long AxisYMin
        {
            get { return axisYMin; }
            // The long value widens to the plots' double AxisYMin and AxisYSpan, and both plots
            // share one Y range whichever mode is shown.
            set { axisYMin = value; ContinuousPlot.AxisYMin = value; OverlayPlot.AxisYMin = value; }
        }

        public long AxisYSpan
        {
            get { return axisYSpan; }
            set { axisYSpan = value; ContinuousPlot.AxisYSpan = value; OverlayPlot.AxisYSpan = value; }
        }

        public long ConvertedYMin
        {
            // Any mode other than Continuous reads the overlay plot's value.
            get { return (DisplayMode == enDisplayMode.Continuous) ? ContinuousPlot.ConvertedYMin : OverlayPlot.ConvertedYMin; }
        }

        public long ConvertedYMax
        {
            get { return (DisplayMode == enDisplayMode.Continuous) ? ContinuousPlot.ConvertedYMax : OverlayPlot.ConvertedYMax; }
        }

        public bool Selected
        {
            get { return (DisplayMode == enDisplayMode.Continuous) ? ContinuousPlot.Selected : OverlayPlot.Selected; }
            // Selection is written to both plots, so it holds across a mode switch, but it is read
            // from the plot for the current mode.
            set { ContinuousPlot.Selected = value; OverlayPlot.Selected = value; }
        }

        public long ConversionFactor
        {
            get { return conversionFactor; }
            set
            {
                conversionFactor = value;
                ContinuousPlot.ConversionFactor = value;
                OverlayPlot.ConversionFactor = value;
            }
        }

        public long SignalTick
        {
            get { return signalTick; }
            set
            {
                signalTick = value;
                ContinuousPlot.SignalTick = value;
                OverlayPlot.SignalTick = value;
            }
        }

        public bool Excluded
        {
            get { return excluded; }
            set { excluded = value; ContinuousPlot.Excluded = value; OverlayPlot.Excluded = value; }
        }

        public double RelativeWidth
        {
            get { return relativeWidth; }
            set { relativeWidth = value; ContinuousPlot.RelativeWidth = value; OverlayPlot.RelativeWidth = value; }
        }
        public double RelativeHeight
        {
            get { return relativeHeight; }
            set { relativeHeight = value; ContinuousPlot.RelativeHeight = value; OverlayPlot.RelativeHeight = value; }
        }
        public double RelativeLeft
        {
            get { return relativeLeft; }
            set { relativeLeft = value; ContinuousPlot.RelativeLeft = value; OverlayPlot.RelativeLeft = value; }
        }
        public double RelativeTop
        {
            get { return relativeTop; }
            set { relativeTop = value; ContinuousPlot.RelativeTop = value; OverlayPlot.RelativeTop = value; }
        }

        public string Label
        {
            get { return label; }
            set { label = value; ContinuousPlot.Label = value; OverlayPlot.Label = value; }
        }

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; ContinuousPlot.BackColor = value; OverlayPlot.BackColor = value; }
        }

        public Color DefaultColor
        {
            get { return defaultColor; }
            set { defaultColor = value; ContinuousPlot.DefaultColor = value; OverlayPlot.DefaultColor = value; }
        }

        public Color SelectColor
        {
            get { return selectColor; }
            set { selectColor = value; ContinuousPlot.SelectColor = value; OverlayPlot.SelectColor = value; }
        }

        public Color ExcludeColor
        {
            get { return excludeColor; }
            set { excludeColor = value; ContinuousPlot.ExcludColor = value; OverlayPlot.ExcludColor = value; }
        }

        public Padding PaddingControls
        {
            get { return paddingControls; }
            set { paddingControls = value; ContinuousPlot.PaddingControls = value; OverlayPlot.PaddingControls = value; }
        }

        public int Offset
        {
            get { return offset; }
            set { offset = value; ContinuousPlot.Offset = value; OverlayPlot.Offset = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                // Reads the field just assigned through the getter, so mode and visibility combine
                // the same way as in DisplayMode.
                ContinuousPlot.Visible = Visible && (displayMode == enDisplayMode.Continuous);
                OverlayPlot.Visible = Visible && (displayMode == enDisplayMode.Overlay);
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; ContinuousPlot.Enabled = value; OverlayPlot.Enabled = value; }
        }

        public event Plot.MouseClickEventHandler EvtMouseClick;


        public Plots(int id)
        {
            ID = id;

            ContinuousPlot = new PlotRawData(id);
            // Both plots share one handler, so listeners get the same event whichever plot was
            // clicked.
            ContinuousPlot.EvtMouseClick += OnPlotEvtMouseClick;

            OverlayPlot = new PlotOverlay(id);           
            OverlayPlot.EvtMouseClick += OnPlotEvtMouseClick;

            // Both plots must exist before this, since the DisplayMode setter uses them. The
            // visible field is still false here, so both stay hidden until Visible = true shows
            // the continuous plot.
            DisplayMode = enDisplayMode.Continuous;
            Visible = true;
        }

        private void OnPlotEvtMouseClick(object sender, Plot.MouseClickEventArgs e)
        {
            // Re-raises the event with this Plots as sender and the plot's own event args; with no
            // subscribers, nothing happens.
            EvtMouseClick?.Invoke(this, e);
        }

        public void UpdateDisplay()
        {
            // Both plots are refreshed, including the one currently hidden.
            ContinuousPlot.UpdateDisplay();
            OverlayPlot.UpdateDisplay();
        }

        public void Clear()
        {
            ContinuousPlot.Clear();
            OverlayPlot.Clear();
        }

        public void SetBorderLine(bool visible, Color color, int width)
        {
            ContinuousPlot.SetBorderLine(visible, color, width);
            OverlayPlot.SetBorderLine(visible, color, width);
        }

        public void SetTrace(Color color, int width)
        {
            ContinuousPlot.SetTrace(color, width);
            OverlayPlot.SetTrace(color, width);
        }

        /// <summary>
        /// Only the continuous plot has markers, durations and areas, so this colour and the next
        /// two go to it alone.
        /// </summary>
        public void SetMarkerColor(Color color)
        {
            ContinuousPlot.SetMarkerColor(color);
        }

        public void SetDurationColor(Color color)
        {
            ContinuousPlot.SetDurationColor(color);
        }

        public void SetAreaColor(Color color)
        {
            ContinuousPlot.SetAreaColor(color);
        }

        public void SetPosition(Rectangle rectangle)
        {
            // Both plots get the same rectangle, so they occupy the same spot and a mode switch
            // swaps them in place.
            ContinuousPlot.SetPosition(rectangle);
            OverlayPlot.SetPosition(rectangle);
        }
    }
}
