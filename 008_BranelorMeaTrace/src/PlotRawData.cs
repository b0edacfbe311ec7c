/*
 * Puts a RawDataTraceCreator behind a Plot control. Its properties read and write the creator's
 * settings, data arrays and marker, duration and area ranges are passed straight on, and OnPaint
 * has the creator draw onto the control. Data and clear calls request a repaint at once. Marker,
 * duration and area additions and most setting changes appear only after the next Invalidate, for
 * instance from UpdateDisplay.
 */
using System;
using System.Drawing;

namespace Branelor.MeaTrace
{
    public class PlotRawData : Plot
    {
        /// <summary>
        /// Created in Initialize, which the constructor calls; every member forwards to it.
        /// </summary>
        private RawDataTraceCreator traceCreator;

        public long SignalTick
        {
            get { return traceCreator.Tick; }
            set { traceCreator.Tick = value; }
        }

        public long ConversionFactor
        {
            get { return traceCreator.ConversionFactor; }
            set { traceCreator.ConversionFactor = value; }
        }

        public long AxisXMin
        {
            get { return traceCreator.AxisXMin; }
            set { traceCreator.AxisXMin = value; }
        }

        public long AxisXSpan
        {
            get { return traceCreator.AxisXSpan; }
            set { traceCreator.AxisXSpan = value; }
        }

        public double AxisYMin
        {
            get { return traceCreator.AxisYMin; }
            set { traceCreator.AxisYMin = value; }
        }

        public double AxisYSpan
        {
            get { return traceCreator.AxisYSpan; }
            // As in the overlay plot, the Y span is the one setting whose setter repaints by
            // itself.
            set { traceCreator.AxisYSpan = value; Invalidate(); }
        }

        public long ConvertedYMax
        {
            get { return traceCreator.ConvertedYMax; }
        }

        public long ConvertedYMin
        {
            get { return traceCreator.ConvertedYMin; }
        }

        public int Offset
        {
            get { return traceCreator.Offset; }
            set { traceCreator.Offset = value; }
        }

        public bool UseAntiAliasing
        {
            get { return traceCreator.UseAntiAliasing; }
            set { traceCreator.UseAntiAliasing = value; }
        }

        public long CurrentTime
        {
            get { return traceCreator.CurrentTime; }
            // Setting the time here neither repaints nor marshals to the control's thread, unlike
            // PlotOverlay.SetCurrentTime.
            set { traceCreator.CurrentTime = value; }
        }

        public PlotRawData(int id) : base(id)
        {
            Initialize();
        }

        public void NewMarker(long timeStamp)
        {
            // No repaint is requested here or in NewDuration and NewArea; UpdateDisplay or a later
            // data call redraws.
            traceCreator.NewMarker(timeStamp);
        }

        public void NewDuration(long from, long to)
        {
            traceCreator.NewDuration(from, to);
        }

        public void NewArea(long from, long to)
        {
            traceCreator.NewArea(from, to);
        }

        public void UpdateDisplay()
        {
            traceCreator.UpdateDisplay();
            Invalidate();
        }

        private void Initialize()
        {
            traceCreator = new RawDataTraceCreator();
            traceCreator.SetSize(Width, Height);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            traceCreator.SetSize(Width, Height);

            base.OnSizeChanged(e);
        }

        public override string ToString()
        {
            return "Basic Data Entry Form";
        }

        public void SetTrace(Color color, int width)
        {
            traceCreator.SetTrace(color, width);
        }

        public void SetMarkerColor(Color color)
        {
            traceCreator.SetMarkerColor(color);
        }

        public void SetDurationColor(Color color)
        {
            traceCreator.SetDurationColor(color);
        }

        public void SetAreaColor(Color color)
        {
            traceCreator.SetAreaColor(color);
        }

        public void Clear()
        {
            traceCreator.Clear();
            Invalidate();
        }

        public void ClearMarker()
        {
            traceCreator.ClearMarker();
            Invalidate();
        }

        public void ExtractDisplayData<T>(T[] data, long timeStamp) where T : struct
        {
            // A disposed control ignores new data, so data arriving after disposal never reaches
            // the creator.
            if (IsDisposed)
                return;

            traceCreator.AddData(data, timeStamp);
            Invalidate();
        }

        /// <summary>
        /// Same path as ExtractDisplayData, but the array goes to AddConvertedData instead of
        /// AddData.
        /// </summary>
        public void ExtractConvertedDisplayData<T>(T[] data, long timeStamp) where T : struct
        {
            if (IsDisposed)
                return;

            traceCreator.AddConvertedData(data, timeStamp);
            Invalidate();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Base painting first, then the creator's traces on top.
            base.OnPaint(e);
            traceCreator.PaintToGraphics(e.Graphics);
        }
    }
}
