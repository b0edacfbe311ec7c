/*
 * Keeps one MapCreator per well, feeds it latency values that arrive as raw packets, latency
 * dictionaries or NaPeak2D events, and republishes every finished bitmap through EvtNewMap. The
 * last inputs of each well are kept in lastMaps so RecreateMaps can redraw every map from them.
 * Events on Settings drive the rest of the state: a plate change rebuilds channel layouts and the
 * channel-to-well table, a synchron change reaches every creator, and a scale-factor change is
 * capped to MaxSize. Wells give maps only after AddMapCreator, and DoWork can route packets only
 * after a plate change has filled channelMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using GalmeNex;
using Branelor.InstrumentBase;

using Branelor.Mapping;
using Branelor.CardioTools;
using Branelor.Multiwell.Settings;

using System.Drawing;


namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// An Instrument over long samples whose DoWork takes two packets: measured latencies under key
    /// 0 and interpolated latencies under key 1.
    /// </summary>
    public class MappingTool : Instrument<long>
    {
        public MappingToolSettings Settings { get; private set; }

        /// <summary>
        /// Raised once per map a registered MapCreator produces, carrying the well ID and either
        /// the creator's bitmap or a resized copy.
        /// </summary>
        public event EventHandler<MapEventArgs> EvtNewMap;
        #region Member
        /// <summary>
        /// Keyed by well ID; filled by AddMapCreator, emptied by RemoveMapCreator,
        /// RemoveAllMapCreators and OnLayoutChanged for wells that left the plate.
        /// </summary>
        private Dictionary<int, MapCreator> mapCreators = new Dictionary<int, MapCreator>();
        /// <summary>
        /// Channel ID to well ID; rebuilt only in OnLayoutChanged and read by DoWork to route a
        /// packet.
        /// </summary>
        private Dictionary<int, int> channelMap = new Dictionary<int, int>();
        /// <summary>
        /// Grid columns (Width) and rows (Height) per well, written by SetChannelLayout and used to
        /// size resized bitmaps and to cap the scale factor.
        /// </summary>
        private Dictionary<int, Size> rowColCount = new Dictionary<int, Size>();

        /// <summary>
        /// The last Create inputs per well, replayed by RecreateMaps.
        /// </summary>
        private Dictionary<int, MapValues> lastMaps = new Dictionary<int, MapValues>();

        /// <summary>
        /// Set by Rescale when no creator exists yet; the next AddMapCreator applies targetSize and
        /// clears the flag.
        /// </summary>
        private bool shouldRescale = false;
        private Size targetSize;
        #endregion

        #region Constructor
        public MappingTool(int id, string name, bool asynchron, MultiwellSettings.enApplication application) : base(id, name, asynchron)
        {
            if (application == MultiwellSettings.enApplication.Cardio)
            {
                this.Settings = new MappingToolSettings(Mapping.enMapParameter.CARDIO);
            }
            else
            {
                this.Settings = new MappingToolSettings(Mapping.enMapParameter.MEA);
            }

            this.Settings.EvtPlate += OnLayoutChanged;
            // The handlers are attached before Notify is set to true.
            this.Settings.MapCreatorSettings.EvtScaleFactor+= OnScaleFactorChanged;
            this.Settings.EvtSynchron += OnSychronChanged;
            this.Settings.MapCreatorSettings.Notify = true;
        }
        #endregion
 
        #region public
        public override void Initialize()
        { }

        public void Finish()
        {
            // Every creator is finished before the base instrument.
            foreach (MapCreator creator in mapCreators.Values)
            {
                creator.Finish();
            }
            base.Finish();
        }

        public override void DoWork(Dictionary<int, RawDataPacket<long>> packets)
        {
            // Any other packet set is rejected, so a packet with only one of the keys fails here
            // and not later.
            if(packets.Count!=2 || !packets.ContainsKey(0) || ! packets.ContainsKey(1))
            {
                throw new ArgumentException("Entry 0 should be the latencies and entry 1 the interpolated latencies of the cluster");
            }

            RawDataPacket<long> measPacket = packets[0];
            RawDataPacket<long> intpPacket = packets[1];

            List<int> chIDs = new List<int>(measPacket.Data.Keys);
            // Measured IDs come first, so chIDs[0] and thus the well come from the measured packet
            // unless it is empty; all channels are taken to belong to that well.
            chIDs.AddRange(intpPacket.Data.Keys);

            // Throws if the first channel is not in channelMap, or if both packets hold no
            // channels.
            int wellID = channelMap[chIDs[0]];

            if (mapCreators.ContainsKey(wellID))
            {
                Dictionary<int, long> chValues = new Dictionary<int, long>();
                Dictionary<int, long> intplch0Values = new Dictionary<int, long>();

                foreach (int id in measPacket.Data.Keys)
                {
                    // Only the first sample of each channel is used as its latency.
                    chValues.Add(id, measPacket.Data[id].Data[0]);
                }

                foreach (int id in intpPacket.Data.Keys)
                {
                    intplch0Values.Add(id, intpPacket.Data[id].Data[0]);
                }
                mapCreators[wellID].Create(measPacket.From, chIDs, chValues, intplch0Values);

                // The indexer adds or replaces, so only the newest inputs are kept.
                lastMaps[wellID] = new MapValues(wellID, measPacket.From, chIDs, chValues, intplch0Values);
            }
        }
        
        public void AddMapCreator(int wellID)
        {
            // A duplicate well ID is ignored, keeping the existing creator and its subscription.
            if (mapCreators.ContainsKey(wellID))
            {
                return;
            }
            mapCreators.Add(wellID, new MapCreator(Settings.MapCreatorSettings, wellID));
            // The layout is read from the current plate, so the well must be on Settings.Plate.
            SetChannelLayout(wellID);

            // Later changes reach the creator through OnSychronChanged.
            this.mapCreators[wellID].Synchron = Settings.MappingIsSynchron;

            this.mapCreators[wellID].EvtNewMap += OnEvtNewMap;
            if (shouldRescale)
            {
                // A deferred Rescale is applied with the first creator's answer; the factor is
                // written to the shared settings and not to this creator alone.
                int scaleFactor = this.mapCreators.First().Value.GetOptimalScaleSize(targetSize.Width, targetSize.Height);

                Settings.MapCreatorSettings.ScaleFactor = scaleFactor;
                shouldRescale = false;
            }
        }

        public void RemoveMapCreator(int wellID)
        {
            if (mapCreators.ContainsKey(wellID))
            {
                // The handler is detached before Finish, and unknown IDs are skipped without
                // error.
                mapCreators[wellID].EvtNewMap -= OnEvtNewMap;
                mapCreators[wellID].Finish();
                mapCreators.Remove(wellID);
            }

            // Dropping the stored inputs keeps RecreateMaps from replaying a removed well.
            if (lastMaps.ContainsKey(wellID))
            {
                lastMaps.Remove(wellID);
            }
        }

        public void RemoveAllMapCreators()
        {
            // The loop only calls into creators and does not change the dictionary, so Clear is
            // done after it; channelMap and rowColCount are kept.
            foreach (int wellID in mapCreators.Keys)
            {
                mapCreators[wellID].EvtNewMap -= OnEvtNewMap;
                mapCreators[wellID].Finish();
            }
            mapCreators.Clear();
            lastMaps.Clear();
        }

        public void AddLatencies(int wellID,Dictionary<int, DataTimeStamp> latencies, Dictionary<int, DataTimeStamp> interpolatedLatencies)
        {
            // Data for a well without a creator is dropped.
            if (mapCreators.ContainsKey(wellID))
            {
                List<int> interpolatedChIDs = new List<int>(interpolatedLatencies.Keys);
                Dictionary<int, long> intpl0Measurements = new Dictionary<int, long>();

                if (interpolatedLatencies.Count > 0)
                {
                    foreach (KeyValuePair<int, DataTimeStamp> kV in interpolatedLatencies)
                    {
                        // Only the first timestamp of each channel is used.
                        intpl0Measurements.Add(kV.Key, kV.Value.TimeStamps[0].Timestamp);
                    }
                }
                List<int> chIDs = new List<int>(latencies.Keys);
                Dictionary<int, long> ch0Measurements = new Dictionary<int, long>();

                if (chIDs.Count > 0)
                {
                    foreach (KeyValuePair<int, DataTimeStamp> kV in latencies)
                    {
                        ch0Measurements.Add(kV.Key, kV.Value.TimeStamps[0].Timestamp);
                    }
                }

                // latencies must have at least one entry, because its first channel's From is the
                // map timestamp.
                long ts = latencies[chIDs[0]].From;
                // Interpolated IDs are appended only after chIDs[0] was read, so the timestamp
                // always comes from a measured channel.
                chIDs.AddRange(interpolatedChIDs);

                mapCreators[wellID].Create(ts, chIDs, ch0Measurements, intpl0Measurements);

                if (lastMaps.ContainsKey(wellID))
                {
                    lastMaps[wellID] = new MapValues(wellID, ts, chIDs, ch0Measurements, intpl0Measurements);
                }
                else
                {
                    lastMaps.Add(wellID, new MapValues(wellID, ts, chIDs, ch0Measurements, intpl0Measurements));
                }
            }
        }

        /// <summary>
        /// The cluster ID serves as the well ID; the event's two latency dictionaries go to Create
        /// and into lastMaps as they are.
        /// </summary>
        public void AddNaPeak2D(ClusterAnalyzer.NaPeak2DEventArgs e)
        {
            if (mapCreators.ContainsKey(e.NaPeak2D.ClusterID))
            {
                List<int> chIDs = e.NaPeak2D.Latencies.Keys.ToList();
                chIDs.AddRange(e.NaPeak2D.InterpolatedLatencies.Keys.ToList());

                mapCreators[e.NaPeak2D.ClusterID].Create(e.NaPeak2D.TimeStamp, chIDs, e.NaPeak2D.Latencies, 
                    e.NaPeak2D.InterpolatedLatencies);

                if (lastMaps.ContainsKey(e.NaPeak2D.ClusterID))
                {
                    lastMaps[e.NaPeak2D.ClusterID] = new MapValues(e.NaPeak2D.ClusterID, e.NaPeak2D.TimeStamp, 
                        chIDs, e.NaPeak2D.Latencies, e.NaPeak2D.InterpolatedLatencies);
                }
                else
                {
                    lastMaps.Add(e.NaPeak2D.ClusterID, new MapValues(e.NaPeak2D.ClusterID, e.NaPeak2D.TimeStamp, 
                        chIDs, e.NaPeak2D.Latencies, e.NaPeak2D.InterpolatedLatencies));
                }
            }
        }

        /// <summary>
        /// Only wells that still have a creator are replayed; each Create is handled like new data.
        /// </summary>
        public void RecreateMaps()
        {
            foreach(int id in lastMaps.Keys)
            {
                if (mapCreators.ContainsKey(id))
                {
                    mapCreators[id].Create(lastMaps[id].TimeStamp, lastMaps[id].ChIDs, lastMaps[id].Measured, lastMaps[id].Interpolated);
                }
            }
        }
        #endregion

        #region EventHandler
        private void OnEvtNewMap(object sender, MapCreator.NewMapEventArgs e)
        {
            int wellID = e.ID;

            Bitmap map;

            // A resize is needed only when a cap is set (MaxSize > -1), a target was recorded, and
            // OnScaleFactorChanged capped the real factor below it. Example: MaxSize 500, a 12x12
            // grid and a requested factor 50 give an effective factor 41, so the map is redrawn at
            // 600x600.
            if (this.Settings.MaxSize > -1 && this.Settings.TargetScaleFactor != 0 && this.Settings.TargetScaleFactor != this.Settings.MapCreatorSettings.ScaleFactor)
            {
                int width = this.Settings.TargetScaleFactor * this.rowColCount[wellID].Width;
                int height = this.Settings.TargetScaleFactor * this.rowColCount[wellID].Height;
                map = new Bitmap(width, height);

                using (Graphics gr = Graphics.FromImage(map))
                {
                    // The Half offset makes the bilinear stretch sample pixel centres, which
                    // avoids a half-pixel shift at the edges.
                    gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                    gr.DrawImage(e.Map, 0, 0, width, height);
                }
            }
            else
            {
                // Without resizing, subscribers get the creator's own bitmap object.
                map = e.Map;
            }
            EvtNewMap?.Invoke(this, new MapEventArgs(wellID, map));
        }

        private void OnLayoutChanged(object sender, MappingToolSettings.ResetEventArgs e)
        {
            // The keys are copied because wells that left the plate are removed inside the loop.
            foreach (int wellID in new List<int>(mapCreators.Keys))
            {
                if (Settings.Plate.Wells.ContainsKey(wellID))
                {
                    this.SetChannelLayout(wellID);
                }
                else
                {
                    mapCreators[wellID].EvtNewMap -= OnEvtNewMap;
                    mapCreators[wellID].Finish();
                    mapCreators.Remove(wellID);
                }
            }

            // The table is cleared and rebuilt under a lock on the dictionary itself.
            lock (channelMap)
            {
                channelMap.Clear();

                foreach (int wellID in Settings.Plate.Wells.Keys)
                {
                    foreach (InfoElectrode info in Settings.Plate.Wells[wellID].RecordingElectrodes)
                    {
                        // If a channel appears in two wells, the well visited last wins.
                        channelMap[info.ChannelID] = info.WellID;
                    }
                }
            }
        }

        private void OnSychronChanged(object sender, MappingToolSettings.ResetEventArgs e)
        {
            foreach (int wellID in mapCreators.Keys)
            {
                mapCreators[wellID].Synchron = Settings.MappingIsSynchron;
            }
        }

        /// <summary>
        /// Builds the creator's channel list from the well's recording electrodes and derives the
        /// grid size from the largest zero-based coordinates. Example: columns 0 to 3 and rows 0 to
        /// 2 give a 4x3 grid.
        /// </summary>
        private void SetChannelLayout(int wellID)
        {
            List<MapCreator.Channel> channels = new List<MapCreator.Channel>();

            int maxRow = 0;
            int maxCol = 0;

            foreach (InfoElectrode info in Settings.Plate.Wells[wellID].RecordingElectrodes)
            {
                MapCreator.Channel ch = new MapCreator.Channel();

                ch.GridColumn = info.GridLocation.X;

                if (ch.GridColumn > maxCol)
                {
                    maxCol = ch.GridColumn;
                }

                ch.GridRow = info.GridLocation.Y;

                if (ch.GridRow > maxRow)
                {
                    maxRow = ch.GridRow;
                }

                ch.ID = info.ChannelID;
                ch.Name = info.Label;
                channels.Add(ch);
            }

            maxCol++;
            maxRow++;

            mapCreators[wellID].SetChannelLayout(maxCol, maxRow, channels, false);
            // Stored as Size(columns, rows), which OnEvtNewMap multiplies by TargetScaleFactor.
            rowColCount[wellID] = new Size(maxCol, maxRow);
        }

        private void OnScaleFactorChanged(MapCreatorProperty.ResetEventArgs e)
        {
            // Without any layout there is no grid size to cap against.
            if(rowColCount.Count==0)
            {
                return;
            }
            // The largest side of any well, so the cap fits the biggest grid.
            int maxValue = rowColCount.Values.Select(x => Math.Max(x.Height,x.Width)).Max();

            int width = e.Property.ScaleFactor * maxValue;

            // The requested factor is always recorded, even when it is then capped.
            Settings.TargetScaleFactor = e.Property.ScaleFactor;

            // The maxValue check guards the integer division below.
            if (Settings.MaxSize > -1 && width > Settings.MaxSize && maxValue != 0)
            {
                Settings.MapCreatorSettings.Notify = false;
                // Written with Notify off, so TargetScaleFactor keeps the requested value, which
                // OnEvtNewMap uses to resize. Integer division rounds down: 500/12 gives 41.
                Settings.MapCreatorSettings.ScaleFactor = Settings.MaxSize/maxValue;
                Settings.MapCreatorSettings.Notify = true;
            }
        }
        #endregion

        /// <summary>
        /// Sets the shared scale factor so a map fits width x height, asking the first creator;
        /// with no creators the request is stored for AddMapCreator.
        /// </summary>
        public void Rescale(int width, int height)
        {
            if (this.mapCreators.Count > 0)
            {
                int scaleFactor = this.mapCreators.First().Value.GetOptimalScaleSize(width, height);
                this.Settings.MapCreatorSettings.ScaleFactor = scaleFactor;
            } else
            {
                shouldRescale = true;
                targetSize = new Size(width, height);
            }
            
        }

        #region Helper
        public class MapEventArgs : EventArgs
        {
            #region Properties
            public int WellID { get; private set; }
            public Bitmap NewMap { get; private set; }
            #endregion

            #region Constructor
            public MapEventArgs(int wellID, Bitmap newMap)
            {
                this.WellID = wellID;
                this.NewMap = newMap;
            }
            #endregion
        }

        /// <summary>
        /// A snapshot of one Create call; it holds references to the given list and dictionaries
        /// and does not copy them.
        /// </summary>
        private class MapValues
        {
            #region Properties
            public int WellID { get; private set; }
            public long TimeStamp {get; }
            public List<int> ChIDs {get; }
            public Dictionary<int, long> Measured {get; }
            public Dictionary<int, long> Interpolated {get; }
            #endregion

            #region Constructor
            public MapValues(int id, long ts, List<int> chIDs, Dictionary<int, long> measured, Dictionary<int, long> interpolated)
            {
                WellID = id;
                TimeStamp = ts;
                ChIDs = chIDs;
                Measured = measured;
                Interpolated = interpolated;
            }
            #endregion
        }
        #endregion
    }
}
