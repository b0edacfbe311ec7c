using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings.Displays;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Utility class used by NavigationPanel to create the bitmap data in a thread-safe way
    /// </summary>
    class NavBitmapCreator
    {
        /// <summary>
        /// Every dictionary is keyed by channel ID, and all of them are read and written only while
        /// accessLock is held, so updates and drawing can run on different threads.
        /// </summary>
        Dictionary<int, Binning> rawDataBinnings = new Dictionary<int, Binning>();
        Dictionary<int, Binning> eventBinnings = new Dictionary<int, Binning>();
        Dictionary<int, Binning> stimulationBinnings = new Dictionary<int, Binning>();
        /// <summary>
        /// Each channel maps LED index to that LED's drawing color and its binning, so several LEDs
        /// can be drawn on one row in their own colors.
        /// </summary>
        Dictionary<int, Dictionary<int, (Color, Binning)>> ledBinnings = new Dictionary<int, Dictionary<int, (Color, Binning)>>();
        Dictionary<int, Binning> durationBinnings = new Dictionary<int, Binning>();
        Dictionary<int, Binning> areaBinnings = new Dictionary<int, Binning>();

        /// <summary>
        /// int.MinValue means no scale has been found yet; AutoScale and Zoom overwrite it.
        /// </summary>
        int yMax = int.MinValue;
        object accessLock = new object();


        /// <summary>
        /// Sets the data binning used for the RawData mode
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="binning">Binning data</param>
        public void UpdateRawData(int channel, Binning binning)
        {
            // Replaces any earlier binning for the channel rather than merging with it.
            lock (this.accessLock)
            {
                this.rawDataBinnings[channel] = binning;
            }
        }

        /// <summary>
        /// Sets the binning for the timestamps (for both modes)
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="binning">Binning data</param>
        public void UpdateEvents(int channel, Binning binning)
        {
            lock (this.accessLock)
            {
                this.eventBinnings[channel] = binning;
            }
        }

        /// <summary>
        /// Sets the binning for the stimuli (for both modes)
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="binning">Binning data</param>
        public void UpdateStimuli(int channel, Binning binning)
        {
            lock (this.accessLock)
            {
                this.stimulationBinnings[channel] = binning;
            }
        }

        /// <summary>
        /// Sets the binning for the LED stimuli (for both modes)
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="binning">Binning data. The key is the LED index, the value is a tuple of its color and binning data</param>
        public void UpdateLedStimuli(int channel, Dictionary<int, (Color, Binning)> binning)
        {
            lock (this.accessLock)
            {
                this.ledBinnings[channel] = binning;
            }
        }

        /// <summary>
        /// Sets the data binning for the Bursts
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="binning">Binning data</param>
        public void UpdateDurations(int channel, Binning binning)
        {
            lock (this.accessLock)
            {
                this.durationBinnings[channel] = binning;
            }
        }

        /// <summary>
        /// Sets the data binning for the NetworkBursts
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="binning">Binning data</param>
        public void UpdateAreas(int channel, Binning binning)
        {
            lock (this.accessLock)
            {
                this.areaBinnings[channel] = binning;
            }
        }

        /// <summary>
        /// Removes all the stored data from memory
        /// </summary>
        public void Clear()
        {
            lock (this.accessLock)
            {
                this.rawDataBinnings.Clear();
                this.eventBinnings.Clear();
                this.stimulationBinnings.Clear();
                this.ledBinnings.Clear();
                this.durationBinnings.Clear();
                this.areaBinnings.Clear();
            }
        }

        /// <summary>
        /// Determines the optimal Y-axis scaling for all the given channels. Overwrites the previous value.
        /// </summary>
        /// <param name="channelIDs">List of the channels</param>
        /// <returns>The new Y-axis scaling</returns>
        public int AutoScale(IEnumerable<int> channelIDs)
        {
            lock(this.accessLock)
            {
                // The scale is rebuilt from scratch, so channels no longer in channelIDs cannot
                // keep an old large value alive.
                this.yMax = int.MinValue; // Removing the previous value

                foreach(int chan in channelIDs)
                {
                    if(this.rawDataBinnings.ContainsKey(chan))
                    {
                        foreach(var bin in this.rawDataBinnings[chan])
                        {
                            if(bin.HasData)
                            {
                                // The scale is symmetric: the larger of the highest max and the
                                // magnitude of the lowest min. For example, bins with max 300 and
                                // min -800 give 800.
                                this.yMax = Math.Max(this.yMax, bin.Max);
                                this.yMax = Math.Max(this.yMax, Math.Abs(bin.Min));
                                // Floor of 1 so the later division by yMax in MakeTracePoint never
                                // divides by zero. It is applied only once some bin has data; with
                                // no data the value stays int.MinValue.
                                this.yMax = Math.Max(1, this.yMax);
                            }
                        }
                    }
                }
            }

            return this.yMax;
        }


        /// <summary>
        /// Zooms the raw data visuals. Should be called separately for zoom-in and zoom-out
        /// </summary>
        /// <param name="factor">Zoom factor</param>
        /// <returns>The new Y-axis scaling</returns>
        public int Zoom(double factor)
        {
            lock(this.accessLock)
            {
                // Dividing shrinks the visible range. With yMax 1000, factor 2 gives 500 (zoom in)
                // and factor 0.5 gives 2000 (zoom out). The cast truncates toward zero.
                this.yMax = (int)(yMax / factor);
                // Truncation can reach 0 (for example, 1 / 2). That is clamped back to 1 so trace
                // scaling keeps a nonzero divisor.
                this.yMax = this.yMax == 0 ? 1 : yMax;
            }

            return yMax;
        }


        /// <summary>
        /// Generates a Bitmap for the RawData mode. Draws the averaged data of every channel into its own row
        /// </summary>
        /// <param name="height">Expected height of the bitmap</param>
        /// <param name="channelIDs">List of the channel IDs to display</param>
        /// <param name="fromStart">True if the visuals are from the start of the scenario/status bar chart</param>
        /// <returns>A bitmap of size 4000x'height'</returns>
        public Bitmap GenerateRawDataBitmap(int height, List<int> channelIDs, bool fromStart = true)
        {
            // The width is fixed at 4000 to match the 4000-column cap used by every Draw method,
            // so end-anchored padding lands on the last pixel column.
            Bitmap bmp = new Bitmap(4000, height);

            lock(this.accessLock)
            {
                // Only the first stored binning is checked for bins; if it is empty, nothing is
                // drawn for any channel.
                if (this.rawDataBinnings.Count > 0 && this.rawDataBinnings.Values.First().Count > 0)
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        int chIdx = 0;
                        // Guards the division for an empty list; with no channels the loop draws
                        // nothing anyway.
                        int rowHeight = (channelIDs.Count > 0 ? height / channelIDs.Count : 1);
                        // Integer division leaves leftover pixels, and half of them go above the
                        // first row. For example, height 101 with 3 channels gives rowHeight 33
                        // and offset 1.
                        int offset = (height - rowHeight * channelIDs.Count) / 2; // To vertically center the drawn lines
                        foreach(int chan in channelIDs)
                        {
                            if (this.rawDataBinnings.ContainsKey(chan))
                            {
                                // chIdx still advances for channels without data, so each channel
                                // keeps its fixed row even when some rows are blank.
                                this.DrawChannelTrace(g, chan, rowHeight, chIdx, offset, fromStart);
                            }
                            chIdx++;
                        }
                    }
                }
            }

            return bmp;
        }

        /// <summary>
        /// Generates a Bitmap for RawData mode, overlays the detection markers
        /// </summary>
        /// <param name="width">Width of the bitmap</param>
        /// <param name="height">Height of the bitmap</param>
        /// <param name="channelIDs">List of IDs of the currently displayed channels</param>
        /// <param name="set">Current settings</param>
        /// <param name="fromStart">True if the view is from the start. False if from the end</param>
        /// <returns>A bitmap of size 'width'x'height'</returns>
        public Bitmap GenerateRawDataDetectionOverlay(int width, int height, List<int> channelIDs, NavPanelSettings set, bool fromStart = true)
        {
            Bitmap bmp = new Bitmap(width, height);
            if(channelIDs.Count == 0)
            {
                return bmp;
            }

            lock(this.accessLock)
            {
                using(var g = Graphics.FromImage(bmp))
                {
                    int chIdx = 0;
                    // Safe from division by zero because an empty list has already returned.
                    int rowHeight = height / channelIDs.Count;
                    int offset = (height - rowHeight * channelIDs.Count) / 2; // To vertically center the visuals
                    foreach(int chan in channelIDs)
                    {
                        // Draw order sets layering: the translucent network-burst fill goes first,
                        // so events, stimuli and bursts are painted over it.
                        if (set.NetworkBurstsVisible && this.areaBinnings.ContainsKey(chan))
                            this.DrawNetworkBursts(g, chan, rowHeight, chIdx, offset, fromStart);

                        if (set.TimestampsVisible && this.eventBinnings.ContainsKey(chan))
                            this.DrawEventsRawDataMode(g, chan, rowHeight, chIdx, offset, fromStart);

                        if(set.StimulationVisible)
                        {
                            if (this.stimulationBinnings.ContainsKey(chan))
                                this.DrawStimuli(g, chan, rowHeight, chIdx, offset, fromStart);

                            if(this.ledBinnings.ContainsKey(chan))
                                this.DrawLedStimuli(g, chan, rowHeight, chIdx, offset, fromStart);
                        }

                        if (set.BurstsVisible && this.durationBinnings.ContainsKey(chan))
                            this.DrawDurationsRawDataMode(g, chan, rowHeight, chIdx, offset, fromStart);
                        
                        chIdx++;
                    }
                }
            }

            return bmp;
        }

        /// <summary>
        /// Generates a Bitmap of the given width and height for the detection view.
        /// </summary>
        /// <param name="width">Width of the resulting image</param>
        /// <param name="height">Height of the resulting image</param>
        /// <param name="channelIDs">List of IDs of the channels to be drawn</param>
        /// <param name="set">Current settings for the NavPanel</param>
        /// <param name="fromStart">true if the view is from the start; false if from the end</param>
        public Bitmap GenerateEventBitmap(int width, int height, List<int> channelIDs, NavPanelSettings set, bool fromStart = true)
        {
            // When the first event binning has more bins than the requested width, the bitmap
            // grows so that no bin column is cut off.
            Bitmap bmp;
            lock (this.accessLock)
            {
                bmp = new Bitmap(this.eventBinnings.Count > 0 ? Math.Max(width, this.eventBinnings.Values.First().Count) : width, height);
            }
            if(channelIDs.Count == 0)
                return bmp;

            lock (this.accessLock)
            {
                if (this.eventBinnings.Count > 0 && this.eventBinnings.Values.First().Count > 0)
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        int chIdx = 0;
                        int rowHeight = height / channelIDs.Count;
                        int offset = (height - rowHeight * channelIDs.Count) / 2;
                        foreach (int chan in channelIDs)
                        {

                            // Layering here is network-burst fill, then burst rectangles, then
                            // event lines on top, so events stay visible inside bursts.
                            if (set.NetworkBurstsVisible && this.areaBinnings.ContainsKey(chan))
                                this.DrawNetworkBursts(g, chan, rowHeight, chIdx, offset, fromStart);

                            if (set.BurstsVisible && this.durationBinnings.ContainsKey(chan))
                                this.DrawDurationsDetectionMode(g, chan, rowHeight, chIdx, offset, fromStart);

                            if (set.TimestampsVisible && this.eventBinnings.ContainsKey(chan))
                                this.DrawEventsDetectionMode(g, chan, rowHeight, chIdx, offset, fromStart);

                            if (set.StimulationVisible)
                            {
                                if (this.stimulationBinnings.ContainsKey(chan))
                                    this.DrawStimuli(g, chan, rowHeight, chIdx, offset, fromStart);
                                    
                                if(this.ledBinnings.ContainsKey(chan))
                                    this.DrawLedStimuli(g, chan, rowHeight, chIdx, offset, fromStart);
                            }

                            chIdx++;
                        }
                    }
                }
            }

            return bmp;
        }


        private void DrawEventsDetectionMode(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            // mid is the vertical center of the row. Row 2 with rowHeight 40 and offset 1 gives
            // 40*2 + 20 + 1 = 101.
            int mid = rowHeight * rowIndex + rowHeight / 2 + offset;

            using (Pen pen = new Pen(Color.Black))
            {
                // At most 4000 columns are drawn, one pixel per bin.
                int count = Math.Min(4000, this.eventBinnings[chan].Count);
                // When anchored to the end, the bins are shifted right. For example, 1500 bins
                // give padding 2500, so the last bin lands at x 3999.
                int padding = fromStart ? 0 : (4000 - count); // If we use the end of the bmp, we want the drawn points on the correct positions
                for (int x = 0; x < count; x++)
                {
                    if (this.eventBinnings[chan][x].HasData)
                    {
                        // A vertical line from the bin's Min to its Max, each scaled by
                        // rowHeight/5 around the row center.
                        var p1 = this.MakeEventPoint(x + padding, this.eventBinnings[chan][x].Min, mid, rowHeight);
                        var p2 = this.MakeEventPoint(x + padding, this.eventBinnings[chan][x].Max, mid, rowHeight);
                        g.DrawLine(pen, p1, p2);
                    }
                }
            }
        }

        private void DrawEventsRawDataMode(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            // mid here is the row's bottom edge rather than its center, so event ticks sit at the
            // bottom of the trace row.
            int mid = rowHeight * rowIndex + rowHeight + offset; // Length of the row should be marked as the max extent of the events drawn

            // At least 2 px so the ticks stay visible on short rows. For example, rowHeight 40
            // gives 4 px.
            int tickHeight = Math.Max(2, rowHeight / 10);

            using (Pen pen = new Pen(Color.Red))
            {
                int count = Math.Min(4000, this.eventBinnings[chan].Count);
                int padding = fromStart ? 0 : (4000 - count); // If we use the end of the bmp, we want the drawn points on the correct positions
                for (int x = 0; x < count; x++)
                {
                    if (this.eventBinnings[chan][x].HasData)
                    {
                        // Both ends use Min, so the tick is always tickHeight long and only its
                        // position is moved by Min*rowHeight/5.
                        var p1 = this.MakeEventPoint(x + padding, this.eventBinnings[chan][x].Min, mid + tickHeight, rowHeight);
                        var p2 = this.MakeEventPoint(x + padding, this.eventBinnings[chan][x].Min, mid, rowHeight);
                        g.DrawLine(pen, p1, p2);
                    }
                }
            }
        }

        private void DrawStimuli(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            int mid = rowHeight * rowIndex + rowHeight / 2 + offset;

            using (Pen pen = new Pen(Colors.ControlIconOrange))
            {
                int count = Math.Min(4000, this.stimulationBinnings[chan].Count);
                int padding = fromStart ? 0 : (4000 - count); // If we use the end of the bmp, we want the drawn points on the correct positions
                for (int x = 0; x < count; x++)
                {
                    if (this.stimulationBinnings[chan][x].HasData)
                    {
                        var p1 = this.MakeStimulationPoint(x + padding, this.stimulationBinnings[chan][x].Min, mid, rowHeight);
                        var p2 = this.MakeStimulationPoint(x + padding, this.stimulationBinnings[chan][x].Max, mid, rowHeight);
                        g.DrawLine(pen, p1, p2);
                    }
                }
            }
        }

        private void DrawLedStimuli(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            int mid = rowHeight * rowIndex + rowHeight / 2 + offset;
            // One pen per LED so each LED is drawn in its own color; later LEDs paint over earlier
            // ones in the same column.
            foreach(int ledIdx in this.ledBinnings[chan].Keys)
            {
                using(Pen pen = new Pen(this.ledBinnings[chan][ledIdx].Item1))
                {
                    int count = Math.Min(4000, this.ledBinnings[chan][ledIdx].Item2.Count);
                    int padding = fromStart ? 0 : (4000 - count);
                    for (int x = 0; x < count; x++)
                    {
                        if (this.ledBinnings[chan][ledIdx].Item2[x].HasData)
                        {
                            var p1 = this.MakeStimulationPoint(x + padding, this.ledBinnings[chan][ledIdx].Item2[x].Min, mid, rowHeight);
                            var p2 = this.MakeStimulationPoint(x + padding, this.ledBinnings[chan][ledIdx].Item2[x].Max, mid, rowHeight);
                            g.DrawLine(pen, p1, p2);
                        }
                    }
                }
            }
        }

        private void DrawDurationsRawDataMode(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            int mid = rowHeight * rowIndex + rowHeight + offset;

            // With rowHeight 40, tickHeight is 4 and realMid is 6 px above the row's bottom edge.
            int tickHeight = Math.Max(1, rowHeight / 10);
            int shift = 2;

            // The burst bar is lifted tickHeight + shift above the bottom edge so it does not sit
            // on the same pixels as the event ticks drawn from mid downward.
            int realMid = mid - tickHeight - shift;

            using (Pen pen = new Pen(Color.Red))
            {
                // A 2 px pen so the horizontal burst bar stands out from the 1 px event ticks.
                pen.Width = 2;
                int count = Math.Min(4000, this.durationBinnings[chan].Count);
                int padding = fromStart ? 0 : (4000 - count); // If we use the end of the bmp, we want the drawn points on the correct positions

                // Consecutive bins with data are merged into one run. A run starts at the first
                // bin with data and ends at the bin before the first empty one.
                bool inside = false;
                int startX = -1;
                for (int x = 0; x < count; x++)
                {
                    if(!inside)
                    {
                        if(this.durationBinnings[chan][x].HasData)
                        {
                            startX = x;
                            inside = true;
                        }
                    }
                    else
                    {
                        if (!this.durationBinnings[chan][x].HasData)
                        {
                            // Both ends use their own bin's Min, so the bar is horizontal only
                            // when those two Min values are equal.
                            var p1 = this.MakeEventPoint(startX + padding, this.durationBinnings[chan][startX].Min, realMid, rowHeight);
                            var p2 = this.MakeEventPoint(x - 1 + padding, this.durationBinnings[chan][x - 1].Min, realMid, rowHeight);
                            g.DrawLine(pen, p1, p2);
                            inside = false;
                        }
                    }
                }

                // If one burst ended right when the bmp ends...
                if (inside)
                {
                    var p1 = this.MakeEventPoint(startX + padding, this.durationBinnings[chan][startX].Min, realMid, rowHeight);
                    var p2 = this.MakeEventPoint(count - 1 + padding, this.durationBinnings[chan][count - 1].Min, realMid, rowHeight);
                    g.DrawLine(pen, p1, p2);
                }
            }
        }

        private void DrawDurationsDetectionMode(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            int mid = rowHeight * rowIndex + rowHeight / 2 + offset;

            // Detection mode draws a filled rectangle per run instead of a line.
            using (System.Drawing.Brush brush = new SolidBrush(Color.Red))
            {
                int count = Math.Min(4000, this.durationBinnings[chan].Count);
                int padding = fromStart ? 0 : (4000 - count); // If we use the end of the bmp, we want the drawn points on the correct positions

                bool inside = false;
                int startX = -1;
                for (int x = 0; x < count; x++)
                {
                    if (!inside)
                    {
                        if (this.durationBinnings[chan][x].HasData)
                        {
                            startX = x;
                            inside = true;
                        }
                    }
                    else
                    {
                        if (!this.durationBinnings[chan][x].HasData)
                        {
                            g.FillRectangle(brush, this.MakeDurationRect(startX + padding, x - 1 + padding, mid, rowHeight));

                            inside = false;
                        }
                    }
                }

                // If one burst ended right when the bmp ends...
                if (inside)
                {
                    g.FillRectangle(brush, this.MakeDurationRect(startX + padding, count - 1 + padding, mid, rowHeight));
                }
            }
        }

        private void DrawNetworkBursts(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            int mid = rowHeight * rowIndex + rowHeight / 2 + offset;

            // Alpha 100 makes the network-burst band translucent, so the marks drawn over it and
            // the row beneath stay visible.
            using (System.Drawing.Brush brush = new SolidBrush(Color.FromArgb(100, Colors.ControlIconBlue)))
            {
                int count = Math.Min(4000, this.areaBinnings[chan].Count);
                int padding = fromStart ? 0 : (4000 - count); // If we use the end of the bmp, we want the drawn points on the correct positions

                bool inside = false;
                int startX = -1;
                for (int x = 0; x < count; x++)
                {
                    if (!inside)
                    {
                        if (this.areaBinnings[chan][x].HasData)
                        {
                            startX = x;
                            inside = true;
                        }
                    }
                    else
                    {
                        if (!this.areaBinnings[chan][x].HasData)
                        {
                            g.FillRectangle(brush, this.MakeAreaRect(startX + padding, x - 1 + padding, mid, rowHeight));

                            inside = false;
                        }
                    }
                }

                // If one burst ended right when the bmp ends...
                if (inside)
                {
                    g.FillRectangle(brush, this.MakeAreaRect(startX + padding, count - 1 + padding, mid, rowHeight));
                }
            }
        }

        private void DrawChannelTrace(Graphics g, int chan, int rowHeight, int rowIndex, int offset, bool fromStart)
        {
            int mid = rowHeight * rowIndex + rowHeight / 2 + offset;
            bool previousExists = false;
            int previousYVal = 0;

            using (Pen pen = new Pen(Color.Black))
            {
                int count = Math.Min(4000, this.rawDataBinnings[chan].Count);
                int padding = fromStart ? 0 : (4000 - count); // If we use the end of the bmp, we want the drawn points on the correct positions
                for (int x = 0; x < count; x++)
                {
                    if (this.rawDataBinnings[chan][x].HasData)
                    {
                        if (previousExists)
                        {
                            // Joins the previous column's Max to this column's Min so neighboring
                            // min-max bars form one continuous line.
                            var p1 = this.MakeTracePoint(x - 1 + padding, previousYVal, mid, rowHeight);
                            var p2 = this.MakeTracePoint(x + padding, this.rawDataBinnings[chan][x].Min, mid, rowHeight);
                            g.DrawLine(pen, p1, p2); // Connecting consecutive traces
                        }

                        {
                            var p1 = this.MakeTracePoint(x + padding, this.rawDataBinnings[chan][x].Min, mid, rowHeight);
                            var p2 = this.MakeTracePoint(x + padding, this.rawDataBinnings[chan][x].Max, mid, rowHeight);
                            g.DrawLine(pen, p1, p2); // Min-max line
                        }

                        previousExists = true;
                        previousYVal = this.rawDataBinnings[chan][x].Max;
                    }
                    else
                    {
                        previousExists = false;
                    }
                }
            }
        }


        private Point MakeTracePoint(int x, int yVal, int mid, int rowHeight)
        {
            // Values are clamped to ±yMax so a trace never leaves its half-row band and spills
            // into neighboring rows.
            yVal = Math.Min(yVal, this.yMax);
            yVal = Math.Max(yVal, -this.yMax);
            // Negated because screen y grows downward. For example, yMax 1000, rowHeight 40 and
            // yVal 500 give -10, which is 10 px above mid; ±yMax reaches exactly half a row.
            int yOffset = (int)((double)(-yVal) / (double)this.yMax * (double)rowHeight / 2.0);
            return new Point(x, yOffset + mid);
        }

        private Point MakeEventPoint(int x, int yVal, int mid, int rowHeight)
        {
            // Integer math with no clamping. For example, value 1 with rowHeight 40 gives 8 px.
            int yOffset = yVal * rowHeight / 5;
            return new Point(x, yOffset + mid);
        }

        private Point MakeStimulationPoint(int x, int yVal, int mid, int rowHeight)
        {
            // A value of 1 moves half a row. For example, rowHeight 40 gives 20 px from mid.
            int yOffset = yVal * rowHeight / 2;
            return new Point(x, yOffset + mid);
        }

        private Rectangle MakeDurationRect(int xFrom, int xTo, int mid, int rowHeight)
        {
            // The rectangle is centered on mid and spans two thirds of the row. For example,
            // rowHeight 30 gives top mid-10 and height 20.
            return new Rectangle(xFrom, mid - rowHeight / 3, xTo - xFrom + 1, 2 * rowHeight / 3);
        }

        private Rectangle MakeAreaRect(int xFrom, int xTo, int mid, int rowHeight)
        {
            // Spans the whole row height, from mid - rowHeight/2.
            return new Rectangle(xFrom, mid - rowHeight / 2, xTo - xFrom + 1, rowHeight);
        }
    }
}
