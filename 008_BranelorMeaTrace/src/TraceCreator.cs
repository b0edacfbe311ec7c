/*
 * Holds the axis, size and sampling settings shared by trace builders and derives two ratios from
 * them. samplesPerPixel comes from the X span, Tick and the plot width minus Offset; scaleFactorY
 * comes from height and the Y span. Subclasses implement ClearContent and ScaleY. The X setters
 * clear content, AxisYSpan rescales, and size or location changes take effect at the next ScaleY.
 */
using System;
using System.Drawing;


namespace Branelor.MeaTrace
{
    public abstract class TraceCreator
    {
        //Converted values are signed 64 bit values.
        protected long currentYMax = long.MinValue;
        protected long currentYMin = long.MaxValue;

        /// <summary>
        /// Extremes of the buckets last drawn, filled by the subclass's ScaleY.
        /// </summary>
        protected long convertedYMax = long.MinValue;
        protected long convertedYMin = long.MaxValue;


        protected Color penColor = Color.Black;
        protected int penWidth = 1;
        protected object traceLock = new object();

        private long axisXMin;
        private long axisXSpan;
        private double axisYMin;
        private double axisYSpan;
        private double axisYMax;
        protected int width = 1;
        protected int height = 1;
        private double scaleFactorY;
        private long signalTick;
        protected long currentTime;
        protected long samplesPerPixel;
        protected long sampleCounter;
        protected int left = 0;
        protected int top = 0;
        private int offset;
        /// <summary>
        /// Bounds the double in PointToPixel so it stays inside int range before the cast.
        /// </summary>
        private const int absoluteLimitForYPosition = 100000000;

        protected abstract void ClearContent();
        protected abstract void ScaleY();

        /// <summary>
        /// Changing the sample interval recomputes samplesPerPixel but keeps collected buckets.
        /// </summary>
        public long Tick
        {
            get
            {
                return signalTick;
            }
            set
            {
                signalTick = value;
                UpdateSamplesPerPixel();
            }
        }

        public long ConversionFactor { get; set; }

        public long CurrentTime
        {
            get
            {
                return currentTime;
            }
            set
            {
                currentTime = value;
            }
        }

        /// <summary>
        /// Pixels reserved at the left: the plot width is width minus Offset, and the trace starts
        /// at this x.
        /// </summary>
        public int Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
                UpdateSamplesPerPixel();
            }
        }

        public long ConvertedYMax
        {
            get
            {
                return convertedYMax;
            }
        }

        public long ConvertedYMin
        {
            get
            {
                return convertedYMin;
            }
        }

        public long AxisXMin
        {
            get
            {
                return axisXMin;
            }
            set
            {
                axisXMin = value;
                ClearContent();
            }
        }

        public long AxisXSpan
        {
            get
            {
                return axisXSpan;
            }
            set
            {
                // The ratio is updated before ClearContent, since buckets built at the old ratio
                // no longer fit.
                axisXSpan = value;
                UpdateSamplesPerPixel();
                ClearContent();
            }
        }

        public bool UseAntiAliasing { get; set; }

        public double AxisYMin
        {
            get
            {
                return axisYMin;
            }
            set
            {
                // Moves the axis without rescaling the trace; AxisYSpan below rescales at once.
                axisYMin = value;
                axisYMax = axisYMin + axisYSpan;
            }
        }

        public double AxisYSpan
        {
            get
            {
                return axisYSpan;
            }
            set
            {
                axisYSpan = value;
                axisYMax = axisYMin + axisYSpan;
                // A non-positive span keeps the previous scale factor.
                if (axisYSpan > 0)
                {
                    scaleFactorY = height / axisYSpan;
                }
                ScaleY();
            }
        }

        public bool ClipToRectangle { get; set; }

        /// <summary>
        /// Rounds up: span 10000 over Tick 10 gives 1000 samples, and across 300 pixels that is
        /// 3.33, so 4. The value is unchanged when the plot width is not positive or Tick is zero.
        /// </summary>
        private void UpdateSamplesPerPixel()
        {
            if (width - Offset > 0 && signalTick != 0)
            {
                //As the refresh rate of the control is not high enough at high speed measurement,
                //it can happen that a requested value at the right border is omitted. To prevent
                //this omission, we round up to the next integer value instead of rounding to the
                //nearest integer (as normally recommended).
                samplesPerPixel = (long)Math.Ceiling(axisXSpan / (double)signalTick / (width - Offset));
            }
        }

        /// <summary>
        /// Returns 1 when buckets merge several samples; otherwise the width per sample, rounded
        /// down, e.g. 100 samples over 300 pixels give 3; returns 0 when Tick is zero.
        /// </summary>
        protected int GetPixelsPerSample()
        {
            if (samplesPerPixel > 1)
            {
                return 1;
            }
            if (signalTick != 0)
            {
                return (int)Math.Floor((width - Offset) / (axisXSpan / (double)signalTick));
            }
            return 0;
        }

        public void SetTrace(Color color, int penWidth)
        {
            lock (traceLock)
            {
                penColor = color;
                this.penWidth = penWidth;
            }
        }

        /// <summary>
        /// Pixel lists keep their old positions until UpdateDisplay or new data runs ScaleY.
        /// </summary>
        public void SetSize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            UpdateSamplesPerPixel();
            if (axisYSpan > 0)
            {
                scaleFactorY = height / axisYSpan;
            }
        }

        /// <summary>
        /// Trace points take left and top at ScaleY time, but overlays add them while painting.
        /// </summary>
        public void SetLocation(int newLeft, int newTop)
        {
            left = newLeft;
            top = newTop;
        }

        /// <summary>
        /// axisYMax maps to 0 and axisYMin to height; e.g. a Y axis from -10 to 10 with height 200
        /// puts 0 at 100.
        /// </summary>
        protected int PointToPixel(double point)
        {
            double pixel = (axisYMax - point) * scaleFactorY;
            return (int)Math.Min(absoluteLimitForYPosition, Math.Max(-absoluteLimitForYPosition, pixel));
        }

        public void UpdateDisplay()
        {
            ScaleY();
        }
    }
}
