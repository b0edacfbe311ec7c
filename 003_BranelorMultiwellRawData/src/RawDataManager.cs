using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Branelor.DataStream;
using WelviNia;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;


namespace Branelor.Multiwell.RawData
{
    /// <summary>
    /// This class is the data provider for analysis algorithms and visualization.
    /// It fetches raw data from file for a well,dose and channel. The data is send
    /// to the RawDataCache where a cache element (DataChunk structure) is generated.
    /// This class holds a RawDataCache and a CacheAccessRegistry object.
    /// 
    /// The memory limit can be defined with RawDataManager.MemoryLimit property. The memory limit 
    /// is given in GB. If the limit cannot hold all channels of a dose, a segment cache is used. The
    /// segment count is defined by the memory limit and stored in RawDataCache.MaxNumberSegments.
    /// 
    /// The binning data represents the spike count or spike amplitude development over the time for a well, dose and
    /// channel combination. Two different binning modes are available: one with a fixed number of bins for the entire
    /// measurement and one with a fixed amount of spikes collected per bin.
    /// </summary>
    public class RawDataManager
    {
        private readonly object filterLock = new object();
        private RawDataCache cache;                                         // Data cache (i.e. a 2D-dictionary holding several data objects)
        private ICacheAccessRegistry cacheAccessRegistry;                   // Cache removal logic object (monitors accesses to the cache object and removes unnecessary dose/channel combinations)
        private IRawDataProvider rawReader;                                 // Data file reading object
        private int memoryLimit = 1;                                        // Memory limit in GB
        private const long GBFactor = 1024 * 1024 * 1024;
        private int maxNumElementsInCache = 1;                              // Maximum number elements (i.e. channels) that are allowed to lie in the cache before the CacheAccessRegistry 
                                                                            // object is informed to remove some that aren't used
        private InfoDose currentDose = null;                                // Current dose under analysis
        private WellIdentifier currentWell;                                 // Current well under analysis
        private int numChannels = 12;                                       // Amount of channels with raw data
        private readonly object cacheLock = new object();

        private Dictionary<WellIdentifier, Dictionary<int, SpectralFilterAlgorithm>> spectralFilters = new Dictionary<WellIdentifier, Dictionary<int, SpectralFilterAlgorithm>>();        // Pool of filter settings (unique for each well & channel)
        private Dictionary<WellIdentifier, Dictionary<int, TimeSegmentFilterAlgorithm>> timeSegments = new Dictionary<WellIdentifier, Dictionary<int, TimeSegmentFilterAlgorithm>>();      // Pool of time segment settings (unique for each well & channel)
        private long tick;
        private AnalyzerSettings settings;
        public enum enAccessMode
        {
            Dose,
            Channel
        };
        public bool AsynchronousRequests { get; set; }
        public enAccessMode AccessMode { get; set; }

        /// <summary>
        /// Fires when a valid cache element (i.e. a complete trace) was removed from the cache.
        /// </summary>
        public event EventHandler<CacheUpdateEventArgs> EvtCacheRemoved;
        public class CacheUpdateEventArgs : EventArgs
        {
            public CacheUpdateEventArgs(WellIdentifier well, InfoDose dose, int channel)
            {
                Well = well;
                Dose = dose;
                Channel = channel;
                From = -1;
                To = -1;
            }

            public CacheUpdateEventArgs(WellIdentifier well, InfoDose dose, int channel, long from, long to)
            {
                Well = well;
                Dose = dose;
                Channel = channel;
                From = from;
                To = to;
            }

            public WellIdentifier Well { get; }
            public InfoDose Dose { get;}
            public long From { get;}
            public long To { get;}
            public int Channel { get;}
        }

        /// <summary>
        /// Fires when a cache element was received from the provider.
        /// </summary>
        public event EventHandler<CacheUpdateEventArgs> EvtCacheAdded;

        /// <summary>
        /// Fires when binning has finished for a full dose in the free full range mode
        /// </summary>
        public event EventHandler<RawDataChannelBinning.BinningFinishedEventArgs> EvtBinningFinished;
        
        public event EventHandler<BinningEventArgs> EvtBinningModified;
        public class BinningEventArgs : EventArgs
        {
            public BinningEventArgs(WellIdentifier well, string dose, int channel, Binning binning, bool relativeDuration)
            {
                Well = well;
                Dose = dose;
                Channel = channel;
                Binning = binning;
                RelativeDuration = relativeDuration;
            }
            
            public WellIdentifier Well { get;}
            public string Dose { get;}
            public int Channel { get; }
            public Binning Binning { get;}
            public bool RelativeDuration { get; }
        }

        private RawDataBinning binningFullRange;       // A full range analysis
        private RawDataBinning binningRelativeDuration;   // Analysis per relative duration

        /// <summary>
        /// Memory limit in GB. If the limit cannot hold all channels of the current dose, a segment cache is used
        /// whose segment count is derived from the limit.
        /// </summary>
        public int MemoryLimit
        {
            get { return memoryLimit; }
            set { UpdateMemoryLimit(value, true); }
        }
        public long Tick
        {
            get => tick;
            set
            {
                // Both binning objects must use the same tick as the cache. The recomputation
                // below changes the element budget, because bytes per channel depend on Tick.
                tick = value;
                binningFullRange.Tick = tick;
                binningRelativeDuration.Tick = tick;
                UpdateMemoryLimit(memoryLimit, false);
            }
        }
        public AnalyzerSettings Settings
        {
            get => settings;
            set
            {
                if (settings != null)
                {
                    settings.DataSourceSettings.EvtTick -= OnTickChanged;
                }

                // Shares filterLock with OnRawData, so incoming data never meets the filter pools
                // while the settings are being replaced.
                lock (filterLock)
                {
                    settings = value;
                    // The handler is moved from the old DataSourceSettings to the new one, so only
                    // one tick source triggers a reset.
                    settings.DataSourceSettings.EvtTick += OnTickChanged;
                    // Assumes every well has the same number of recording electrodes as the first
                    // well.
                    numChannels = settings.Plate.Wells.First().Value.RecordingElectrodes.Count;
                    UpdateMemoryLimit(memoryLimit, false);

                    // The pools are emptied so that filters are rebuilt from the new settings the
                    // next time data arrives.
                    spectralFilters.Clear();
                    timeSegments.Clear();
                }
            }
        }

        public RawDataManager(ICacheAccessRegistry registry, IRawDataProvider reader)
        {
            AsynchronousRequests = true;
            AccessMode = enAccessMode.Dose;
            cache = new RawDataCache();
            cacheAccessRegistry = registry;
            rawReader = reader;
            rawReader.SetCallback(IsRequestNecessary);
            rawReader.EvtRawData += OnRawData;
            rawReader.EvtRequestFinished += OnRequestFinished;

            binningFullRange = new RawDataBinning(true);
            binningFullRange.EvtBinningModified += OnBinningFullRangeChannelModified;
            binningFullRange.EvtBinningFinished += OnBinningFullRangeFinished;
            binningRelativeDuration = new RawDataBinning(false);
            binningRelativeDuration.EvtBinningModified += OnBinningRelativeDurationChannelModified;
        }

        /// <summary>
        /// This method removes event registration for raw data and request finish from the old object
        /// and subscribes the new raw data provider to these events.
        /// Additionally, IsRequestNecessary is registered as callback for the dispatcher.
        /// </summary>
        /// <param name="newReader"></param>
        public void SetRawDataProvider(IRawDataProvider newReader)
        {
            rawReader.EvtRawData -= OnRawData;
            rawReader.EvtRequestFinished -= OnRequestFinished;

            rawReader = newReader;
            rawReader.SetCallback(IsRequestNecessary);
            rawReader.EvtRawData += OnRawData;
            rawReader.EvtRequestFinished += OnRequestFinished;
        }
        
        /// <summary>
        /// updateCache is true only from the MemoryLimit setter. Internal recalculations never fill
        /// or evict. Nothing is computed until a dose is set.
        /// </summary>
        private void UpdateMemoryLimit(int newLimit, bool updateCache)
        {
            int oldLimit = memoryLimit;
            memoryLimit = newLimit;
            if (currentDose == null)
            {
                return;
            }
            
            // Bytes one channel of the current dose needs: 4 bytes per sample times the number of
            // samples (Duration / Tick). For example, Duration 600,000,000 and Tick 100 give
            // 6,000,000 samples, so 24,000,000 bytes. Math.Max keeps the result at least 1, so the
            // division below never divides by zero when Duration is shorter than one tick.
            long nBytesPerChannel = Math.Max(1, 4 * currentDose.Duration / Tick);
            // How many channel elements fit in the limit. With the example above, 1 GB
            // (1,073,741,824 bytes) / 24,000,000 gives 44 elements. The result is truncated and
            // cast to int.
            maxNumElementsInCache = (int)(memoryLimit * GBFactor / nBytesPerChannel);
            
            // If the limit cannot hold even one full dose of all channels, the cache switches to
            // time segments.
            if (maxNumElementsInCache < numChannels)
            {
                PrepareSegmentCache(4);
                return;
            }

            PrepareFullCache(updateCache, oldLimit);
        }

        private void PrepareSegmentCache(int bytesPerSample)
        {
            if (!cache.IsSegmentCache)
            {
                // Leaving full-cache mode empties the cache through the access registry, one
                // element at a time, so EvtCacheRemoved fires for each element that is removed.
                while (cache.NumElements > 0)
                {
                    RemoveCacheElement();
                }
            }
            cache.IsSegmentCache = true;
            // One segment holds 60,000,000 time units of every channel, so it needs bytesPerSample
            // * (60,000,000 / Tick) * numChannels bytes. With Tick 100 and 12 channels that is 4 *
            // 600,000 * 12 = 28,800,000 bytes, so 1 GB holds 37 segments. 60,000,000 / Tick is an
            // integer division and is truncated before the multiplication.
            cache.MaxNumberSegments = (int)(memoryLimit * GBFactor / (bytesPerSample * ChannelSegmentCache.SegmentLength / Tick * numChannels));
        }

        private void PrepareFullCache(bool updateCache, int oldLimit)
        {
            if (cache.IsSegmentCache)
            {
                // receive all data remained into cache list
                cache.Clear();
                cacheAccessRegistry.Clear();
            }

            cache.IsSegmentCache = false;
            if (updateCache)
            {
                // more memory available: fill the cache with missing data
                if (oldLimit < memoryLimit)
                {
                    CheckForMissingData();
                    return;
                }

                // remove old elements if needed
                while (cache.NumElements > maxNumElementsInCache)
                {
                    RemoveCacheElement();
                }
            }
        }

        private void CheckForMissingData()
        {
            if (AccessMode == enAccessMode.Dose)
            {
                CheckForMissingDoses();
                return;
            }
            
            CheckForMissingChannels();
        }

        /// <summary>
        /// Checks the cache for whole doses missing and calls requests.
        /// </summary>
        private void CheckForMissingDoses()
        {
            foreach (InfoDose dose in GetDilutionSeriesForWell(currentWell))
            {
                // Fetches at most one request per call: either a whole dose that fits, or the
                // missing channels of the first dose that has any.
                if (FullDoseCanBeAddedToCache(dose))
                {
                    FetchDoseData(currentWell, dose.Label, dose.From, dose.To);
                    break;
                }

                if (RequestMissingChannels(currentWell, dose))
                {
                    break;
                }
            }
        }

        private void OnTickChanged(object sender, DataSourceSettings.ResetEventArgs e)
        {
            // Order matters here. Reads in flight use the old tick, so they are dropped and the
            // cache is emptied before the new tick is set and the memory budget is recomputed.
            rawReader.Reset();
            Clear();
            Tick = e.Settings.Tick;
            SetCurrentWell(currentWell);
            if (currentDose == null)
            {
                return;
            }
            SetCurrentDose(currentDose);
            UpdateMemoryLimit(memoryLimit, false);
            RequestDataFullDose(currentWell, currentDose);
        }

        private DilutionSeries GetDilutionSeriesForWell(WellIdentifier well)
        {
            return Settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);
        }

        private bool FullDoseCanBeAddedToCache(InfoDose dose)
        {
            return (!cache.Contains(currentWell, dose.Label) || cache[currentWell][dose.Label].Count == 0)
                   && CacheHasRoomForFullDose();
        }

        /// <summary>
        /// True when a complete dose (numChannels elements) can be added without exceeding
        /// maxNumElementsInCache.
        /// </summary>
        private bool CacheHasRoomForFullDose()
        {
            // At most max minus one dose of channels. For example, with a maximum of 44
            // and 12 channels this is true only while 32 or fewer elements are stored.
            return cache.NumElements <= maxNumElementsInCache - numChannels;
        }

        /// <summary>
        /// Check whether data is available in cache
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        public bool HasInCache(WellIdentifier well, InfoDose dose, int ch)
        {
            return cache.Contains(well, dose.Label, ch);
        }

        /// <summary>
        /// Check whether data is available in cache for given interval
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <param name="ch"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public bool HasInCache(WellIdentifier well, InfoDose dose, int ch, long from, long to)
        {
            return cache.Contains(well, dose.Label, ch, from, to);
        }

        /// <summary>
        /// Get the maximum time range available for well+dose from 
        /// cache (i.e. min. From and max To of all channels).
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <returns></returns>
        public TimeRange RangeInCache(WellIdentifier well, InfoDose dose)
        {
            lock (cacheLock)
            {
                if (!cache.Contains(well, dose.Label))
                {
                    return new TimeRange();
                }

                TimeRange range = new TimeRange(long.MaxValue, long.MinValue);
                foreach (int ch in cache[well][dose.Label].Keys)
                {
                    // The earliest From and the latest CompletedTo across the channels. An empty
                    // channel set returns the MaxValue/MinValue sentinels.
                    range = new TimeRange(Math.Min(range.From, cache[well][dose.Label][ch].From), Math.Max(range.To, cache[well][dose.Label][ch].CompletedTo));
                }

                return range;
            }
        }

        /// <summary>
        /// Get the requested interval from cache. The method does not verify whether 
        /// data is available in cache. Call one of the Contains methods to verify database
        /// avaiability first. The method trims the requested range (shorten if needed)
        /// so that the interval isn't longer than the data count the cache object returns.
        /// 
        /// Throws a FieldAccessException if the requested range is not available in cache.
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <param name="ch"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public DataChunk<int> GetFromCache(WellIdentifier well, InfoDose dose, int ch, long from, long to)
        {
            lock (cacheLock)
            {
                if (cache.Contains(well, dose.Label, ch))
                {
                    // The range is clamped to the stored channel, so a request outside it is
                    // shortened instead of failing.
                    long requestFrom = Math.Max(cache[well][dose.Label][ch].From, from);
                    long requestTo = Math.Min(cache[well][dose.Label][ch].To, to);
                    return new DataChunk<int>(ch, requestFrom, false, cache[well][dose.Label][ch].Get(requestFrom, requestTo).ToArray());
                }
            }

            throw new FieldAccessException("Requested range not in cache");
        }

        /// <summary>
        /// Request data from the data file for the given interval. With a segment cache, the interval
        /// is limited to the dose range and to the number of segments the cache can hold.
        /// 
        /// The raw data provider wrapper object for handling asychronous requests. The provider invokes
        /// the provided callback (IsRequestNecessary) in the RawDataManager for all registered clients. 
        /// The callback decides when to update and forward the data to
        /// this layer for the respective client.
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void RequestData(WellIdentifier well, InfoDose dose, long from, long to)
        {
            if (cache.IsSegmentCache)
            {
                // Pending reads are discarded before the window is replaced, because the segment
                // cache holds only one window.
                rawReader.Reset();
                // With a segment cache, the request window is capped at MaxNumberSegments segments
                // of 60,000,000 time units each.
                long requestRange = cache.MaxNumberSegments * 60000000L;

                from = Math.Max(dose.From, from);
                // The end is measured from the already clamped start, so the window begins no
                // earlier than the dose start and ends no later than the dose end.
                to =  Math.Min(dose.To, from + requestRange);
            }

            FetchDoseData(well, dose.Label, from, to);
        }

        private void OnRawData(object sender, RawDataEventArgs e)
        {
            lock (filterLock)
            {
                foreach (int chIndex in e.Data.Data.Keys)
                {
                    InfoWell tmpElWell = Settings.Plate.GetWell(chIndex);
                    WellIdentifier well = new WellIdentifier(Settings.ExperimentID.ExperimentGuid, tmpElWell.ID);
                    InfoDose foundDose = GetSurroundingDose(well, e.Data.From, e.Data.To);
                    // Only chunks that lie entirely inside one dose and whose well, dose and
                    // channel were registered through Fetch are stored. Everything else is
                    // dropped.
                    if (foundDose != null && cacheAccessRegistry.Contains(well, foundDose.Label, chIndex))
                    {
                        // FilterData may change e.Data.Data[chIndex] in place, so binning below
                        // receives the same filtered array.
                        DataChunk<int> overlapData = FilterData(well, chIndex, e.Data.Data[chIndex]);
                        lock (cacheLock)
                        {
                            cache.Add(overlapData, well, foundDose, chIndex, Tick);
                        }
                        EvtCacheAdded?.Invoke(this, new CacheUpdateEventArgs(well, foundDose, chIndex, e.Data.From, e.Data.To));
                        binningFullRange.AddData(e.Data.Data[chIndex], well, foundDose, chIndex);
                        binningRelativeDuration.AddData(e.Data.Data[chIndex], well, foundDose, chIndex);
                    }
                }
            }
        }

        private DataChunk<int> FilterData(WellIdentifier well, int channel, DataChunk<int> data)
        {
            if (!timeSegments.ContainsKey(well))
            {
                timeSegments.Add(well, new Dictionary<int, TimeSegmentFilterAlgorithm>());
            }
            if (!timeSegments[well].ContainsKey(channel))
            {
                timeSegments[well].Add(channel, new TimeSegmentFilterAlgorithm(channel));
                TransferTimeSegmentSettings(timeSegments[well][channel], settings.RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well]);
            }
            // Spectral Filter
            if (!spectralFilters.ContainsKey(well))
            {
                spectralFilters.Add(well, new Dictionary<int, SpectralFilterAlgorithm>());
            }
            if (!spectralFilters[well].ContainsKey(channel))
            {
                spectralFilters[well].Add(channel, new SpectralFilterAlgorithm(channel));
                TransferFilterSettings(spectralFilters[well][channel], settings.RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well]);
                // Initialize runs after the settings have been copied, so the filter is built from
                // the current parameters.
                spectralFilters[well][channel].Initialize();
            }

            // Covers the time from the first sample up to the time after the last sample: Length *
            // tick time units from TimeStamp.
            TimeRange dataIntervalTimeStamps = new TimeRange(data.TimeStamp, data.TimeStamp + data.Data.Length * tick);
            // Without overlap with a selected time segment, the data passes through unfiltered.
            if (!timeSegments[well][channel].SegmentedTimeRange.ContainsPartial(dataIntervalTimeStamps))
            {
                return data;
            }

            // Only the parts of the chunk that lie inside the selected time segments are filtered.
            // The filtered samples are written back into the original array at the same offset.
            foreach (TimeRange timeRange in timeSegments[well][channel].SegmentedTimeRange.GetTimeRangeWithin(dataIntervalTimeStamps).GetSegments())
            {
                int[] dataToFilter = new int[timeRange.Duration / tick];
                // Sample offset of the segment within the chunk. For example, with TimeStamp 1000,
                // From 1500 and tick 100, the offset is 5.
                Array.Copy(data.Data, (timeRange.From - data.TimeStamp) / tick, dataToFilter, 0, timeRange.Duration / tick);

                DataChunk<int> tmpData = new DataChunk<int>(data.ID, timeRange.From, false, dataToFilter);
                tmpData = spectralFilters[well][channel].FilterDataChunk(tmpData);
                Array.Copy(tmpData.Data, 0, data.Data, (timeRange.From - data.TimeStamp)/tick, tmpData.Data.Length);
            }
            return data;
        }

        /// <summary>
        /// Refresh the filter setting for the given well handle. The filter settings are 
        /// copied to all channels of the particular well.
        /// </summary>
        /// <param name="well"></param>
        public void RefreshFilterSettings(WellIdentifier well)
        {
            if (!settings.Wells.Contains(well))
            {
                return;
            }
            if (!spectralFilters.ContainsKey(well))
            {
                spectralFilters.Add(well, new Dictionary<int, SpectralFilterAlgorithm>());
            }
            foreach (int channel in settings.Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID))
            {
                if (!spectralFilters[well].ContainsKey(channel))
                {
                    spectralFilters[well].Add(channel, new SpectralFilterAlgorithm(channel));
                }
                TransferFilterSettings(spectralFilters[well][channel], settings.RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well]);
                spectralFilters[well][channel].Initialize();
            }
        }

        private void TransferFilterSettings(SpectralFilterAlgorithm filter, SpectralFilterAlgorithmSettings set)
        {
            filter.Tick = set.Tick;
            filter.HighPassActive = set.HighPassActive;
            filter.HighPassFamilyType = set.HighPassFamilyType;
            filter.HighPassOrder = set.HighPassOrder;
            filter.HighPassFrequency = set.HighPassFrequency;
            filter.HighPassRippleDb = set.HighPassRippleDb;
            filter.LowPassActive = set.LowPassActive;
            filter.LowPassFamilyType = set.LowPassFamilyType;
            filter.LowPassOrder = set.LowPassOrder;
            filter.LowPassFrequency = set.LowPassFrequency;
            filter.LowPassRippleDb = set.LowPassRippleDb;
            filter.NotchActive = set.NotchActive;
            filter.NotchFrequency = set.NotchFrequency;
        }

        /// <summary>
        /// Refresh the time segment setting for the given well handle. The time segment settings are 
        /// copied to all channels of the particular well.
        /// </summary>
        /// <param name="well"></param>
        public void RefreshTimeSegmentSettings(WellIdentifier well)
        {
            if (!settings.Wells.Contains(well))
            {
                return;
            }
            if (!timeSegments.ContainsKey(well))
            {
                timeSegments.Add(well, new Dictionary<int, TimeSegmentFilterAlgorithm>());
            }
            foreach (int channel in settings.Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID))
            {
                if (!timeSegments[well].ContainsKey(channel))
                {
                    timeSegments[well].Add(channel, new TimeSegmentFilterAlgorithm(channel));
                }
                TransferTimeSegmentSettings(timeSegments[well][channel], settings.RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well]);
            }
        }

        private void TransferTimeSegmentSettings(TimeSegmentFilterAlgorithm filter, TimeSegmentFilterAlgorithmSettings set)
        {
            filter.Tick = set.Tick;
            filter.SegmentedTimeRange = set.SegmentedTimeRange;
        }

        /// <summary>
        /// Receives messages from the raw data provider when a request has finished. Unless a segment cache is used,
        /// free data slots in the cache are checked and filled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRequestFinished(object sender, EventArgs e)
        {
            if (!cache.IsSegmentCache)
            {
                CheckForMissingData();
            }
        }

        /// <summary>
        /// Empties the cache and cacheAccessRegistry objects
        /// </summary>
        public void Clear()
        {
            lock (cacheLock)
            {
                cache.Clear();
                cacheAccessRegistry.Clear();
                binningFullRange.Clear();
                binningRelativeDuration.Clear();
            }
        }

        /// <summary>
        /// Call the raw data provider to stop a request
        /// </summary>
        public void Finish()
        {
            rawReader.CancelRequests();
            rawReader.Reset();
        }
        
        /// <summary>
        /// If the dose is available in the cache, check for missing channels -> fetch channels if necessary.
        /// If no channel is missing, check the other doses of the series. If the dose is not in the cache,
        /// make room for it and request the whole dose.
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        public void RequestDataFullDose(WellIdentifier well, InfoDose dose)
        {
            if (cache.IsSegmentCache)
            {
                lock (cacheLock)
                {
                    cache.Clear();
                    cacheAccessRegistry.Clear();
                }
                rawReader.Reset();

                // Segment mode loads only the first MaxNumberSegments segments from the dose
                // start.
                long to = Math.Min(dose.To, dose.From + cache.MaxNumberSegments * 60000000L);

                FetchDoseData(well, dose.Label, dose.From, to);
            }
            else
            {
                if (!cache.Contains(well, dose.Label))
                {
                    // Evicts until a whole dose fits, then requests all channels of the dose.
                    while (!CacheHasRoomForFullDose())
                    {
                        RemoveCacheElement();
                    }
                    FetchDoseData(well, dose.Label, dose.From, dose.To);
                }
                else
                {
                    // With the dose present, its incomplete channels come first. Only when none
                    // remain are the other doses of the series checked.
                    if (!RequestMissingChannels(well, dose))
                    {
                        CheckForMissingDoses();
                    }
                }
            }
        }

        /// <summary>
        /// Check missing channels in the cache for the given dose. The request begins at the
        /// lowest stored timestamp and goes up to DoseTo.
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <returns></returns>
        private bool RequestMissingChannels(WellIdentifier well, InfoDose dose)
        {
            bool requestSend = false;
            List<int> missingChannels = GetMissingChannels(dose);
            // If a channel is absent, the request starts at the dose start. Otherwise it starts at
            // dose.To, so that Min below picks the earliest incomplete CompletedTo among the
            // stored channels.
            long missingFrom = missingChannels.Count > 0 ? dose.From : dose.To;
            lock (cacheLock)
            {
                if (cache.Contains(well, dose.Label))
                {
                    foreach (KeyValuePair<int, IChannelCache> channel in cache[well][dose.Label])
                    {
                        // Channels that are stored but incomplete are re-requested from their
                        // completed end. A channel listed as absent is never also found here.
                        if (channel.Value.CompletedTo < dose.To)
                        {
                            missingChannels.Add(channel.Key);
                            missingFrom = Math.Min(missingFrom, channel.Value.CompletedTo);
                        }
                    }
                }
            }

            // Returns true only when a request was sent. Callers use false to move on to the next
            // dose.
            if (missingChannels.Count > 0)
            {
                FetchChannelData(well, missingChannels, dose.Label, missingFrom, dose.To);
                requestSend = true;
            }

            return requestSend;
        }

        private List<int> GetMissingChannels(InfoDose dose)
        {
            lock (cacheLock)
            {
                return cache.Contains(currentWell, dose.Label) ? 
                    Settings.GetChannelsForWell(currentWell).Except(cache[currentWell][dose.Label].Keys).ToList() : 
                    Settings.GetChannelsForWell(currentWell);
            }
        }

        private void FetchDoseData(WellIdentifier well, string dose, long from, long to)
        {
            List<int> channels = Settings.GetChannelsForWell(well);
            cacheAccessRegistry.Fetch(well, dose, channels);
            DoseRequest doseRequest = new DoseRequest(dose, from, to);
            if (AsynchronousRequests)
            {
                rawReader.RequestRawDataAsync(well, doseRequest);
            }
            else
            {
                rawReader.RequestRawData(well, doseRequest);
            }
        }

        public void RequestDataFullChannel(WellIdentifier well, int channel)
        {
            if (cache.IsSegmentCache)
            {
                lock (cacheLock)
                {
                    cache.Clear();
                    cacheAccessRegistry.Clear();
                }
                rawReader.Reset();
            }

            List<DoseRequest> doseRequests = new List<DoseRequest>();
            foreach (InfoDose dose in Settings.ExperimentSettings.Compounds[0].WellSeries(well.ID))
            {
                if (cache.IsSegmentCache)
                {
                    long to = Math.Min(dose.To, dose.From + cache.MaxNumberSegments * 60000000L);
                    doseRequests.Add(new DoseRequest(dose.Label, dose.From, to));
                }
                else
                {
                    if (!cache.Contains(well, dose.Label, channel))
                    {
                        // Evicts until one slot is free for the channel of this dose.
                        while(cache.NumElements > maxNumElementsInCache - 1)
                        {
                            RemoveCacheElement();
                        }

                        doseRequests.Add(new DoseRequest(dose.Label, dose.From, dose.To));
                    }
                    else
                    {
                        lock (cacheLock)
                        {
                            // Stored channels get up to two requests: one for the tail after
                            // CompletedTo and one for the head before From.
                            IChannelCache channelCache = cache[well][dose.Label][channel];
                            if (channelCache.CompletedTo < dose.To)
                            {
                                doseRequests.Add(new DoseRequest(dose.Label, channelCache.CompletedTo, dose.To));
                            }

                            if (channelCache.From > dose.From)
                            {
                                doseRequests.Add(new DoseRequest(dose.Label, dose.From, channelCache.From));
                            }
                        }
                    }
                }
            }
            // When nothing is missing for the channel, another missing channel is filled instead.
            if (doseRequests.Count > 0)
            {
                FetchChannelData(well, new List<int>{channel}, doseRequests);
            }
            else
            {
                CheckForMissingChannels();
            }
        }
        
        /// <summary>
        /// Method is called after a request was finished. It then checks for the dilutions/drugs in the series
        /// for missing channels in the cache.
        ///
        /// When the cache isn't entirely occupied, channels not yet stored in the cache are fetched. Otherwise, incomplete
        /// channels already stored in the cache are completed. At most one request is sent per call.
        /// </summary>
        private void CheckForMissingChannels()
        {
            foreach (InfoDose dose in GetDilutionSeriesForWell(currentWell))
            {
                List<int> allChannels = Settings.GetChannelsForWell(currentWell);
                // New channels are added only while free slots remain. Otherwise only gaps in
                // channels that are already stored are filled.
                if (maxNumElementsInCache > cache.NumElements)
                {
                    IEnumerable<int> newChannels = allChannels.Where(channel => !cache.Contains(currentWell, dose.Label, channel));
                    if (newChannels.Any())
                    {
                        int channel = newChannels.First();
                        FetchChannelData(currentWell, new List<int>{channel}, dose.Label, dose.From, dose.To);
                        // Returns after one request. OnRequestFinished calls back in for the next
                        // one, so requests are chained one at a time.
                        return;
                    }
                }
                
                foreach (int ch in allChannels)
                {
                    if (cache.Contains(currentWell, dose.Label, ch))
                    {
                        IChannelCache channelCache = cache[currentWell][dose.Label][ch];
                        if (channelCache.CompletedTo < dose.To)
                        {
                            FetchChannelData(currentWell, new List<int>{ch}, dose.Label, channelCache.CompletedTo, dose.To);
                            return;
                        }
                        if (channelCache.From > dose.From)
                        {
                            FetchChannelData(currentWell, new List<int>{ch}, dose.Label, dose.From, channelCache.From);
                            return;
                        }
                    }
                }
            }
        }

        private void FetchChannelData(WellIdentifier well, List<int> channels, string dose, long from, long to)
        {
            // Requests for channels that do not belong to the well are dropped without notice.
            if (!CheckChannels(well, channels))
            {
                return;
            }
            
            cacheAccessRegistry.Fetch(well, dose, channels);
            DoseRequest doseRequest = new DoseRequest(dose, from, to);
            if (AsynchronousRequests)
            {
                rawReader.RequestRawDataAsync(well, channels, doseRequest);
            }
            else
            {
                rawReader.RequestRawData(well, channels, doseRequest);
            }
        }
        
        private void FetchChannelData(WellIdentifier well, List<int> channels, List<DoseRequest> doseRequests)
        {
            if (!CheckChannels(well, channels))
            {
                return;
            }
            
            // Every dose is registered before the single request is sent, so OnRawData accepts the
            // data as soon as it arrives.
            foreach (DoseRequest doseRequest in doseRequests)
            {
                cacheAccessRegistry.Fetch(well, doseRequest.Dose, channels);
            }
            if (AsynchronousRequests)
            {
                rawReader.RequestRawDataAsync(well, channels, doseRequests);
            }
            else
            {
                rawReader.RequestRawData(well, channels, doseRequests);
            }
        }

        private bool CheckChannels(WellIdentifier well, List<int> channels)
        {
            List<int> wellChannels = Settings.GetChannelsForWell(well);
            return channels.All(wellChannels.Contains);
        }

        public void SetCurrentWell(WellIdentifier well)
        {
            CancelReader();
            currentWell = well;

            List<int> channels = Settings.GetChannelsForWell(currentWell);
            // Without a current dose, the access is recorded under the "Control" label.
            cacheAccessRegistry.Access(currentWell, currentDose != null ? currentDose.Label : "Control", channels);

            // The segment cache holds data for one well only, so it is emptied on a well change.
            if (cache.IsSegmentCache)
            {
                lock (cacheLock)
                {
                    cache.Clear();
                    cacheAccessRegistry.Clear();
                }
            }
            else if (currentDose != null)
            {
                // In full-cache mode, the access registry decides how many elements of other wells
                // and doses to evict.
                int numElementsToRemove = cacheAccessRegistry.GetNumCacheElementsForRemoval();
                for (int i = 0; i < numElementsToRemove; i++)
                {
                    RemoveCacheElement();
                }
            }
        }

        public void SetCurrentDose(InfoDose dose)
        {
            currentDose = dose;

            List<int> channels = Settings.GetChannelsForWell(currentWell);
            cacheAccessRegistry.Access(currentWell, currentDose.Label, channels);
        }

        /// <summary>
        /// The CacheAccessRegistry uses the current dose and channel to remove elements not in use from the cache, if 
        /// the memory limit is reached. The currently visible channel is saved in the access registry with this function.
        /// </summary>
        /// <param name="channel"></param>
        public void SetCurrentChannel(int channel)
        {
            // Ignores wells from another experiment than the one in the current settings.
            if (Settings.ExperimentID.ExperimentGuid != currentWell.ExperimentGuid)
            {
                return;
            }

            DilutionSeries wellSeries = Settings.ExperimentSettings.Compounds[0].WellSeries(currentWell.ID);
            if (wellSeries == null)
            {
                return;
            }
            
            // Marks this channel as accessed for every dose of the series.
            cacheAccessRegistry.Access(currentWell, wellSeries.GetLabels().ToList(), channel);
        }

        /// <summary>
        /// Removes the next element in the queue of the cacheAccessRegistry from the cache.
        /// If an event handler is registered, and the removed element belongs to the dilution series of its well,
        /// then the cache update event is fired.
        /// </summary>
        private void RemoveCacheElement()
        {
            // Removes the whole well/dose entry from the cache, not only the channel named in the
            // element.
            CacheElement element = cacheAccessRegistry.RemoveNext();
            cache.RemoveWellDose(element.Well, element.Dose);
            
            EventHandler<CacheUpdateEventArgs> handler = EvtCacheRemoved;
            if (handler != null)
            {
                DilutionSeries wellSeries = GetDilutionSeriesForWell(element.Well);
                // Fires the event only if the dose still belongs to the series of the well.
                if (wellSeries != null && wellSeries.Contains(element.Dose))
                {
                    handler(this, new CacheUpdateEventArgs(element.Well, wellSeries[element.Dose], element.Channel));
                }
            }
        }

        /// <summary>
        /// This is the callback used in Dispatcher to decide whether a request can be executed.
        /// Every request is accepted.
        /// </summary>
        /// <param name="roi"></param>
        /// <returns></returns>
        private bool IsRequestNecessary(DispatcherBase.RegionOfInterest roi)
        {
            // Every request is accepted, so the dispatcher never skips a request from this side.
            return true;
        }

        /// <summary>
        /// Reads a new dilution series from the data file. After the series is read, the binning modes with the new settings
        /// are created.
        /// </summary>
        /// <param name="readFromFile">Sets whether the method should read the doses from file or use the doses already present in the settings</param>
        public void ReadDilutionSeries(bool readFromFile = true)
        {
            if (readFromFile)
            {
                rawReader.ReadDilutionSeries(Settings);
            }

            Dictionary<WellIdentifier, DilutionSeries> doses = new Dictionary<WellIdentifier, DilutionSeries>();
            
            // Only the first compound's well series are used for binning.
            foreach (int id in Settings.ExperimentSettings.Compounds[0].WellIDs)
            {
                DilutionSeries series = Settings.ExperimentSettings.Compounds[0].WellSeries(id);
                doses.Add(new WellIdentifier(Settings.ExperimentID.ExperimentGuid, id), series);
            }
            
            binningFullRange.SetDilutionSeries(doses);
            binningRelativeDuration.SetDilutionSeries(doses);
        }
        
        /// <summary>
        /// Reads the stimulation timestamps for the current data. Calls both electrode & LED stimulation functions in raw data provider.
        /// </summary>
        public void ReadStimulationTimestamps()
        {
            rawReader.ReadStimulationTimestamps(Settings);
            rawReader.ReadLedStimulationTimestamps(Settings);
        }
        public List<long> StimulationTimestamps
        {
            get { return rawReader.StimulationTimestamps; }
        }

        public Dictionary<int, List<(long start, long end)>> LedStimulationTimestamps
        {
            get { return rawReader.LedStimulationTimestamps; }
        }

        private InfoDose GetSurroundingDose(WellIdentifier well, long from, long to)
        {
            DilutionSeries wellSeries = GetDilutionSeriesForWell(well);
            if (wellSeries == null)
            {
                return null;
            }
            
            // First dose that fully contains the range. A chunk that spans a dose border returns
            // null.
            return wellSeries.FirstOrDefault(dose => dose.From <= from && dose.To >= to);
        }
        
        public bool HasSegmentCache { get => cache.IsSegmentCache; }

        private void OnBinningFullRangeChannelModified(object sender, RawDataBinning.BinningModifiedEventArgs e)
        {
            Binning overlap = binningFullRange.GetAll(e.Well, e.Dose, e.Channel);
            // The full accumulated binning is forwarded, not only the change.
            EvtBinningModified?.Invoke(this, new BinningEventArgs(e.Well, e.Dose, e.Channel, overlap, false));
        }
        
        private void OnBinningFullRangeFinished(object sender, RawDataChannelBinning.BinningFinishedEventArgs e)
        {
            EvtBinningFinished?.Invoke(this, e);
        }
        
        private void OnBinningRelativeDurationChannelModified(object sender, RawDataBinning.BinningModifiedEventArgs e)
        {
            Binning overlap = binningRelativeDuration.GetAll(e.Well, e.Dose, e.Channel);
            EvtBinningModified?.Invoke(this, new BinningEventArgs(e.Well, e.Dose, e.Channel, overlap, true));
        }

        public Binning GetFullRangeBinning(WellIdentifier well, string dose, int ch)
        {
            // Without binning data, an empty Binning spanning the dose is returned. The dose label
            // must exist in the series of the well.
            return binningFullRange.Contains(well, dose, ch) ? 
                binningFullRange.GetAll(well, dose, ch) :
                new Binning(GetDilutionSeriesForWell(well)[dose].From, GetDilutionSeriesForWell(well)[dose].To);
        }

        public Binning GetRelativeDurationBinning(WellIdentifier well, string dose, int ch)
        {
            return binningRelativeDuration.Contains(well, dose, ch) ? 
                binningRelativeDuration.GetAll(well, dose, ch) : 
                new Binning(GetDilutionSeriesForWell(well)[dose].From, GetDilutionSeriesForWell(well)[dose].To);
        }

        public void CancelReader()
        {
            rawReader.CancelRequests();
        }
    }
}
