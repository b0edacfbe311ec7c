/*
 * Wraps an OverlayTraceCreator in a Plot control. Each public property reads and writes the
 * creator directly. The control forwards data, time and size to the creator, keeps the "n=" label
 * add-on in step with the creator's trace count, and has the creator paint onto the control's
 * Graphics in OnPaint. Incoming cutouts go to the creator, then the label is refreshed and a
 * repaint is requested. The current time may be set from any thread, because it is marshalled onto
 * the control's thread first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.MeaTrace
{
    public class PlotOverlay : Plot
    {
        private delegate void DelegateAddDisplayDataList<T>(IEnumerable<T[]> data, long timeStamp, Color color, bool convertData) where T : struct;
        private delegate void DelegateSetCurrentTime(long currentTime);
        private delegate void DelegateUpdateLabel();

        /// <summary>
        /// Holds every setting and trace behind this control. It is created in the constructor
        /// before any property is touched, since every property dereferences it.
        /// </summary>
        private OverlayTraceCreator traceCreator;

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
            // Only the Y span setter repaints at once; other axis changes show on the next
            // Invalidate, such as from UpdateDisplay or new data.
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

        public long CurrentTime
        {
            get { return traceCreator.CurrentTime; }
        }

        public int Offset
        {
            get { return traceCreator.Offset; }
            set { traceCreator.Offset = value; }
        }

        public long OverlayBufferTime
        {
            get { return traceCreator.OverlayBufferTime; }
            set { traceCreator.OverlayBufferTime = value; }
        }

        public bool DisplaySampleCount
        {
            get { return traceCreator.DisplaySampleCount; }
            set { traceCreator.DisplaySampleCount = value; }
        }

        public bool UseAntiAliasing
        {
            get { return traceCreator.UseAntiAliasing; }
            set { traceCreator.UseAntiAliasing = value; }
        }

        public PlotOverlay(int id)
            : base(id)
        {
            // The creator is sized from the control's current size here and again in
            // OnSizeChanged, so it draws to the control's dimensions.
            traceCreator = new OverlayTraceCreator();
            traceCreator.SetSize(Width, Height);

            Initialize();
        }

        public void UpdateDisplay()
        {
            traceCreator.UpdateDisplay();
            Invalidate();
        }

        private void Initialize()
        {
            // These go through the properties, so the starting offset and buffer time land in the
            // creator itself.
            Offset = 0;
            OverlayBufferTime = 1000000;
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

        public void Clear()
        {
            traceCreator.Clear();
            UpdateLabelAddOn();
            Invalidate();
        }

        public void AddDisplayDataList<T>(IEnumerable<T[]> data, long timeStamp, Color color, bool convertData) where T : struct
        {
            // With no room left after the offset, the cutouts are dropped, not kept for later: for
            // Width 40 and Offset 40, 40 - 40 = 0 and the call returns.
            if (Width - Offset <= 0)
                return;

            traceCreator.AddCutoutList(data, timeStamp, color, convertData);
            UpdateLabelAddOn();
            Invalidate();
        }

        public void AddDisplayData<T>(T[] data, long timeStamp, Color? color, bool convertData) where T : struct
        {
            if (Width - Offset <= 0)
                return;

            traceCreator.AddCutout(data, timeStamp, color, convertData);
            UpdateLabelAddOn();
            Invalidate();
        }

        public void AddDisplayData<T>(T[] data, long timeStamp, bool convertData) where T : struct
        {
            if (IsDisposed)
                return;

            // Passes null as the color, leaving the choice of colour to AddCutout.
            AddDisplayData<T>(data, timeStamp, null, convertData);
        }

        public void SetCurrentTime(long currentTime)
        {
            if (IsDisposed)
                return;

            // Calls from a worker thread are re-run on the control's thread with Invoke, which
            // blocks the caller until the update is done.
            if (InvokeRequired)
            {
                Invoke(new DelegateSetCurrentTime(SetCurrentTime), new object[]{currentTime});
                return;
            }

            // When the time is unchanged, the label update and the repaint are skipped.
            if (traceCreator.CurrentTime != currentTime)
            {
                traceCreator.SetCurrentTime(currentTime);
                UpdateLabelAddOn();
                Invalidate();
            }
        }

        private void UpdateLabelAddOn()
        {
            // Unlike SetCurrentTime, this queues itself with BeginInvoke and returns at once, so
            // the label may change after the caller has moved on.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdateLabel(UpdateLabelAddOn));
                return;
            }

            // With DisplaySampleCount on and three traces, LabelAddOn becomes "n=3"; with the flag
            // off or no traces it is emptied.
            if (DisplaySampleCount && (traceCreator.NumTraces > 0))
                LabelAddOn = "n=" + traceCreator.NumTraces.ToString();
            else
                LabelAddOn = "";
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Base painting runs first, so the traces are drawn over whatever Plot draws.
            base.OnPaint(e);
            traceCreator.PaintToGraphics(e.Graphics);
        }
    }
}
