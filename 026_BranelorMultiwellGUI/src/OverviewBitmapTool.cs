using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.Mapping;
using Branelor.Multiwell.Settings;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Makes the small per-well bitmaps of the plate overview: the electrode grid of a well coloured
    /// by a value per channel (peak-to-peak amplitude of the averages, spike or burst counts,
    /// latencies through a map creator, active channels), or a text (channel labels, network burst
    /// count). Each bitmap has Settings.BitmapSize and is handed on at once (text ones on the UI
    /// thread) through EvtNewBitmap, for the current parameter only.
    /// </summary>
    public class OverviewBitmapTool : IDisposable
    {
        public enum enParameter
        {
            ActiveChannels,
            ActiveWell,
            Average,
            BurstCount,
            ChannelLabel,
            Latency,
            LatencyMap,
            MeanBurstFrequency,
            MeanSpikeFrequency,
            NetworkBurstCount,
            NetworkBurstEvents,
            Peak2PeakAmplitude,
            SelectedChannel,
            SpikeCount
        }

        public class BitmapEventArgs : EventArgs
        {
            public BitmapEventArgs(int wellID, enParameter parameter, Bitmap bitmap)
            {
                WellID = wellID;
                Parameter = parameter;
                Bitmap = bitmap;
            }

            public int WellID { get; }
            public enParameter Parameter { get; }
            public Bitmap Bitmap { get; }
        }

        private readonly object sync = new object();
        private readonly Dictionary<int, MapCreator> mapCreators = new Dictionary<int, MapCreator>();
        private readonly Dictionary<int, Dictionary<int, long>> peakToPeak = new Dictionary<int, Dictionary<int, long>>();
        private enParameter currentParameter;
        private readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        public OverviewBitmapTool(MultiwellSettings.enApplication application)
        {
            Settings = new OverviewBitmapToolSettings();
            Settings.MappingToolSettings = new MappingToolSettings(application == MultiwellSettings.enApplication.Cardio ? enMapParameter.CARDIO : enMapParameter.MEA);
            Settings.ActiveColor = Color.Green;
            Settings.InactiveColor = Color.Red;
        }

        public event EventHandler<BitmapEventArgs> EvtNewBitmap;

        public OverviewBitmapToolSettings Settings { get; }

        /// <summary>Only bitmaps of this parameter are handed on.</summary>
        public void SetCurrentParameter(enParameter parameter)
        {
            currentParameter = parameter;
        }

        /// <summary>A new run starts with no values kept.</summary>
        public void Start()
        {
            Clear();
        }

        /// <summary>Ends the map creators; the next run adds them again.</summary>
        public void Finish()
        {
            lock (sync)
            {
                foreach (MapCreator creator in mapCreators.Values)
                {
                    creator.EvtNewMap -= OnNewMap;
                    creator.Finish();
                }
                mapCreators.Clear();
            }
        }

        /// <summary>Forgets the values kept per well.</summary>
        public void Clear()
        {
            lock (sync)
            {
                peakToPeak.Clear();
            }
        }

        /// <summary>Adds the map creator that draws the latency maps of the well.</summary>
        public void AddMapCreator(int wellID)
        {
            lock (sync)
            {
                if (mapCreators.ContainsKey(wellID) || Settings.Plate == null || !Settings.Plate.Wells.ContainsKey(wellID))
                    return;
                InfoWell well = Settings.Plate.Wells[wellID];
                var channels = well.RecordingElectrodes.Select(e => new MapCreator.Channel { GridColumn = e.GridLocation.X, GridRow = e.GridLocation.Y, ID = e.ChannelID, Name = e.Label }).ToList();
                var creator = new MapCreator(Settings.MappingToolSettings.MapCreatorSettings, wellID);
                creator.SetChannelLayout(Columns(well), Rows(well), channels, false);
                creator.EvtNewMap += OnNewMap;
                mapCreators.Add(wellID, creator);
            }
        }

        /// <summary>Takes the map settings (value range, scale) of another map for the latency maps.</summary>
        public void CopyMappingToolSettings(MapCreatorProperty property, enParameter parameter)
        {
            Settings.MappingToolSettings.MapCreatorSettings.DeepCopy(property, true);
        }

        /// <summary>
        /// Averages keyed by channel, each with its mean trace in chunk 0: the well of the channels
        /// is drawn with the peak-to-peak amplitude of each channel's mean, from 0 to YAxisSpan.
        /// </summary>
        public void ExtractBitmap(enParameter parameter, Dictionary<int, RawDataPacket<int>> averages)
        {
            int wellID = -1;
            Dictionary<int, long> values;
            lock (sync)
            {
                foreach (var pair in averages)
                {
                    InfoWell well = Settings.Plate?.GetWell(pair.Key);
                    if (well == null || !pair.Value.Data.ContainsKey(0) || pair.Value.Data[0].Data.Length == 0)
                        continue;
                    wellID = well.ID;
                    int[] mean = pair.Value.Data[0].Data;
                    if (!peakToPeak.ContainsKey(wellID))
                        peakToPeak[wellID] = new Dictionary<int, long>();
                    peakToPeak[wellID][pair.Key] = (long)mean.Max() - mean.Min();
                }
                if (wellID < 0)
                    return;
                values = new Dictionary<int, long>(peakToPeak[wellID]);
            }
            Hand(parameter, wellID, DrawChannelValues(wellID, values, 0, Settings.YAxisSpan));
        }

        /// <summary>
        /// One value a channel in the first element of its chunk; packet 0 holds the measured
        /// channels, packet 1 (if any) the interpolated ones. Latencies go through the well's map
        /// creator; counts are drawn from 0 to the largest count of the well.
        /// </summary>
        public void ExtractBitmap(enParameter parameter, Dictionary<int, RawDataPacket<long>> packets)
        {
            if (!packets.ContainsKey(0))
                return;
            var measured = packets[0].Data.Where(x => x.Value.Data.Length > 0).ToDictionary(x => x.Key, x => x.Value.Data[0]);
            var interpolated = packets.ContainsKey(1)
                ? packets[1].Data.Where(x => x.Value.Data.Length > 0).ToDictionary(x => x.Key, x => x.Value.Data[0])
                : new Dictionary<int, long>();
            int channel = measured.Keys.Concat(interpolated.Keys).DefaultIfEmpty(-1).First();
            InfoWell well = channel < 0 ? null : Settings.Plate?.GetWell(channel);
            if (well == null)
                return;

            if (parameter == enParameter.Latency || parameter == enParameter.LatencyMap)
            {
                MapCreator creator;
                lock (sync)
                {
                    mapCreators.TryGetValue(well.ID, out creator);
                }
                if (creator != null && parameter == currentParameter)
                {
                    creator.Create(packets[0].From, measured.Keys.Concat(interpolated.Keys).ToList(), measured, interpolated);
                }
                return;
            }

            long max = Math.Max(1, measured.Values.DefaultIfEmpty(0).Max());
            Hand(parameter, well.ID, DrawChannelValues(well.ID, measured, 0, max));
        }

        /// <summary>Active channels in ActiveColor, inactive ones in InactiveColor; the selected ones framed.</summary>
        public void ExtractActiveChannelBitmap(int wellID, Dictionary<int, bool> channelsActive, List<int> selectedChannels)
        {
            Bitmap bitmap = DrawGrid(wellID, (electrode, g, rect) =>
            {
                if (!channelsActive.ContainsKey(electrode.ChannelID))
                    return;
                using (var brush = new SolidBrush(channelsActive[electrode.ChannelID] ? Settings.ActiveColor : Settings.InactiveColor))
                    g.FillRectangle(brush, rect);
                if (selectedChannels.Contains(electrode.ChannelID))
                    g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            });
            Hand(enParameter.ActiveChannels, wellID, bitmap);
        }

        /// <summary>The label text across the well.</summary>
        public void ExtractWellLabelBitmap(enParameter parameter, int wellID, string label)
        {
            HandText(parameter, wellID, label);
        }

        /// <summary>The well filled in ActiveColor while it has network bursts, else empty.</summary>
        public void ExtractNetworkBurstEventBitmap(int wellID, int networkBurstCount)
        {
            Bitmap bitmap = NewBitmap();
            if (networkBurstCount > 0)
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (var brush = new SolidBrush(Settings.ActiveColor))
                    g.FillEllipse(brush, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
            }
            Hand(enParameter.NetworkBurstEvents, wellID, bitmap);
        }

        /// <summary>The number of network bursts as text.</summary>
        public void ExtractNetworkBurstCountBitmap(int wellID, int networkBurstCount)
        {
            HandText(enParameter.NetworkBurstCount, wellID, networkBurstCount.ToString());
        }

        /// <summary>An empty (transparent) bitmap for the well.</summary>
        public void MakeEmptyBitmap(enParameter parameter, int wellID)
        {
            Hand(parameter, wellID, NewBitmap());
        }

        public void Dispose()
        {
            Finish();
        }

        private void OnNewMap(object sender, MapCreator.NewMapEventArgs e)
        {
            Bitmap bitmap = NewBitmap();
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(e.Map, 0, 0, bitmap.Width, bitmap.Height);
            }
            Hand(currentParameter, e.ID, bitmap);
        }

        private void Hand(enParameter parameter, int wellID, Bitmap bitmap)
        {
            if (parameter != currentParameter)
            {
                bitmap.Dispose();
                return;
            }
            EvtNewBitmap?.Invoke(this, new BitmapEventArgs(wellID, parameter, bitmap));
        }

        /// <summary>
        /// GDI+ under Mono draws text through pango, which is not safe beside the UI thread's painting:
        /// text bitmaps are drawn and handed on on the UI thread (the one that made this tool), if any.
        /// </summary>
        private void HandText(enParameter parameter, int wellID, string text)
        {
            if (uiContext == null)
                Hand(parameter, wellID, DrawText(text));
            else
                uiContext.Post(_ => Hand(parameter, wellID, DrawText(text)), null);
        }

        private Bitmap NewBitmap()
        {
            return new Bitmap(Math.Max(1, Settings.BitmapSize.Width), Math.Max(1, Settings.BitmapSize.Height));
        }

        /// <summary>Each channel coloured from blue at min to red at max.</summary>
        private Bitmap DrawChannelValues(int wellID, Dictionary<int, long> values, long min, long max)
        {
            return DrawGrid(wellID, (electrode, g, rect) =>
            {
                if (!values.ContainsKey(electrode.ChannelID))
                    return;
                double f = max > min ? (double)(values[electrode.ChannelID] - min) / (max - min) : 0;
                f = Math.Max(0, Math.Min(1, f));
                using (var brush = new SolidBrush(Color.FromArgb((int)(255 * f), 0, (int)(255 * (1 - f)))))
                    g.FillRectangle(brush, rect);
            });
        }

        private Bitmap DrawGrid(int wellID, Action<InfoElectrode, Graphics, Rectangle> drawElectrode)
        {
            Bitmap bitmap = NewBitmap();
            if (Settings.Plate == null || !Settings.Plate.Wells.ContainsKey(wellID))
                return bitmap;
            InfoWell well = Settings.Plate.Wells[wellID];
            int columns = Columns(well);
            int rows = Rows(well);
            int cell = Math.Max(1, Math.Min(bitmap.Width / columns, bitmap.Height / rows));
            int left = (bitmap.Width - cell * columns) / 2;
            int top = (bitmap.Height - cell * rows) / 2;
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                foreach (InfoElectrode electrode in well.RecordingElectrodes)
                {
                    var rect = new Rectangle(left + electrode.GridLocation.X * cell, top + electrode.GridLocation.Y * cell, cell, cell);
                    drawElectrode(electrode, g, rect);
                }
            }
            return bitmap;
        }

        private Bitmap DrawText(string text)
        {
            Bitmap bitmap = NewBitmap();
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(text ?? "", SystemFonts.DefaultFont, Brushes.Black, new RectangleF(0, 0, bitmap.Width, bitmap.Height), format);
            }
            return bitmap;
        }

        private static int Columns(InfoWell well)
        {
            return Math.Max(1, Math.Max(well.ElectrodeGridColumns, well.RecordingElectrodes.Select(e => e.GridLocation.X + 1).DefaultIfEmpty(1).Max()));
        }

        private static int Rows(InfoWell well)
        {
            return Math.Max(1, Math.Max(well.ElectrodeGridRows, well.RecordingElectrodes.Select(e => e.GridLocation.Y + 1).DefaultIfEmpty(1).Max()));
        }
    }
}
