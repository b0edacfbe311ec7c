namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    using Branelor.DataStream;
    using Branelor.Multiwell.GUI;
    using Branelor.Multiwell.RawData;
    using Branelor.Multiwell.Results;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Settings.Neuro;
    using Branelor.Multiwell.Utilities;
    using Branelor.NeuroTools;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.XPath;
    using Branelor.Tools;

    /// <summary>
    /// Class NeuroRawDataNode.
    /// Implements the <see cref="RawDataNode" />
    /// </summary>
    /// <seealso cref="RawDataNode" />
    public class NeuroRawDataNode : RawDataNode
    {
        /// <summary>
        /// An event when a new threshold is requested.
        /// </summary>
        public event EventHandler<ThresholdRequestEventArgs> EvtThresholdRequest;

        /// <summary>
        /// An event when the threshold is calculated.
        /// </summary>
        public event EventHandler<ThresholdChangedEventArgs> EvtThresholdChanged;

        /// <summary>
        /// ThresholdRequestEventArgs
        /// </summary>
        public class ThresholdRequestEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ThresholdRequestEventArgs" /> class.
            /// </summary>
            /// <param name="experiment">The experiment.</param>
            /// <param name="well">The well.</param>
            /// <param name="channel">The channel.</param>
            public ThresholdRequestEventArgs(ExperimentIdentifier experiment, WellIdentifier well, int channel)
            {
                this.Experiment = experiment;
                this.Well = well;
                this.Channel = channel;
            }

            /// <summary>
            /// Gets the experiment.
            /// </summary>
            /// <value>The experiment.</value>
            public ExperimentIdentifier Experiment { get; }

            /// <summary>
            /// Gets the well.
            /// </summary>
            /// <value>The well.</value>
            public WellIdentifier Well { get; }

            /// <summary>
            /// Gets the channel.
            /// </summary>
            /// <value>The channel.</value>
            public int Channel { get; }
        }

        /// <summary>
        /// ThresholdChangedEventArgs
        /// </summary>
        public class ThresholdChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ThresholdChangedEventArgs" /> class.
            /// </summary>
            /// <param name="experiment">The experiment.</param>
            /// <param name="well">The well.</param>
            /// <param name="channel">The channel.</param>
            /// <param name="risingThreshold">if set to <c>true</c> [rising threshold].</param>
            /// <param name="thresholdValue">The threshold value.</param>
            public ThresholdChangedEventArgs(ExperimentIdentifier experiment, WellIdentifier well, int channel, bool risingThreshold, long thresholdValue)
            {
                this.Experiment = experiment;
                this.Well = well;
                this.Channel = channel;
                this.RisingThreshold = risingThreshold;
                this.ThresholdValue = thresholdValue;
            }

            /// <summary>
            /// Gets the experiment.
            /// </summary>
            /// <value>The experiment.</value>
            public ExperimentIdentifier Experiment { get; }

            /// <summary>
            /// Gets the well.
            /// </summary>
            /// <value>The well.</value>
            public WellIdentifier Well { get; }

            /// <summary>
            /// Gets the channel.
            /// </summary>
            /// <value>The channel.</value>
            public int Channel { get; }

            /// <summary>
            /// Gets a value indicating whether [rising threshold].
            /// </summary>
            /// <value><c>true</c> if [rising threshold]; otherwise, <c>false</c>.</value>
            public bool RisingThreshold { get; }

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value.</value>
            public long ThresholdValue { get; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NeuroRawDataNode" /> class.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="settings">The settings.</param>
        public NeuroRawDataNode(ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings)
        {
            // Subscribes to static events on RawDataExplorer, so every instance of this node
            // receives threshold requests and line moves from the shared explorer, whichever well
            // it shows.
            RawDataExplorer.EvtThresholdChanged += this.OnExplorerThresholdChanged;
            RawDataExplorer.EvtThresholdRequest += this.OnExplorerThresholdRequest;

            // Neuro views can show several channels at once, so the base class must not restrict
            // selection to one channel.
            this.allowMultipleSelectedChannels = true;
        }

        /// <summary>
        /// Sets the threshold lines.
        /// </summary>
        /// <param name="channelID">The channel identifier.</param>
        /// <param name="rising">if set to <c>true</c> [rising].</param>
        /// <param name="risingValue">The rising value.</param>
        /// <param name="falling">if set to <c>true</c> [falling].</param>
        /// <param name="fallingValue">The falling value.</param>
        public void SetThresholdLines(int channelID, bool rising, long risingValue, bool falling, long fallingValue)
        {
            // Threshold lines are only drawn while the node is enabled and the settings are for
            // the Neuro application; otherwise the call does nothing.
            if (this.enabled && this.settings.Application == MultiwellSettings.enApplication.Neuro)
            {
                RawDataExplorer.SetThresholdLines(channelID, rising, risingValue, falling, fallingValue);
            }
        }

        /// <summary>
        /// Called when [explorer threshold request].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RawDataExplorerView.ThresholdRequestEventArgs"/> instance containing the event data.</param>
        private void OnExplorerThresholdRequest(object sender, RawDataExplorerView.ThresholdRequestEventArgs e)
        {
            // The explorer reports only well and channel, so the experiment comes from the node's
            // current state, not from the event.
            this.RequestThreshold(this.currentExperiment, e.Well, e.Channel);
        }

        /// <summary>
        /// Called when [explorer threshold changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RawDataExplorerView.ThresholdLineChangedEventArgs"/> instance containing the event data.</param>
        private void OnExplorerThresholdChanged(object sender, RawDataExplorerView.ThresholdLineChangedEventArgs e)
        {
            // The well is taken from the node's current well rather than the event, so a line
            // change is always attributed to the well now shown.
            this.EvtThresholdChanged?.Invoke(this, new ThresholdChangedEventArgs(this.currentExperiment, this.currentWell, e.Channel, e.RisingThreshold, e.ThresholdValue));
        }

        /// <summary>
        /// Requests the threshold.
        /// </summary>
        /// <param name="exp">The exp.</param>
        /// <param name="well">The well.</param>
        /// <param name="channel">The channel.</param>
        private void RequestThreshold(ExperimentIdentifier exp, WellIdentifier well, int channel)
        {
            this.EvtThresholdRequest?.Invoke(this, new ThresholdRequestEventArgs(exp, well, channel));
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="well">The well.</param>
        /// <param name="channels">The channels.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="justFromCache">if set to <c>true</c> [just from cache].</param>
        protected override void GetData(InfoDose dose, WellIdentifier well, List<int> channels, long from, long to, bool justFromCache = false)
        {
            // Stays true only if every requested channel is already cached; one miss makes the
            // file request below possible.
            bool found = true;
            // Network bursts belong to the whole well, not to one channel, so they are fetched
            // once and the same list is drawn on every channel.
            var areaDurations = this.GetAreaDurations(dose.Label, well, from, to);
            foreach (int channel in channels)
            {
                if (this.rawDataManager.HasInCache(well, dose, channel, from, to))
                {
                    // Markers are added before the raw chunk for each cached channel; uncached
                    // channels get neither, and they get them later once the data arrives.
                    var detectionTimestamps = this.GetDetectionTimestamps(dose.Label, well, channel, from, to);
                    RawDataExplorer.AddDetectionTimestamps(dose.Label, channel, detectionTimestamps);

                    var detectionDurations = this.GetDetectionDurations(dose.Label, well, channel, from, to);
                    RawDataExplorer.AddDurationMarkers(dose.Label, channel, detectionDurations);

                    RawDataExplorer.AddAreaMarkers(dose.Label, channel, areaDurations);

                    var chunk = this.rawDataManager.GetFromCache(well, dose, channel, from, to);
                    RawDataExplorer.AddRequestedData(dose.Label, channel, chunk);
                }
                else
                {
                    found = false;
                }
            }

            // With justFromCache set, the base decision can suppress the file read even when
            // channels are missing.
            if (this.IsFileRequestNecessary(found, justFromCache))
            {
                // Requests the whole time range for the well and dose, not just the missing
                // channels.
                this.rawDataManager.RequestData(well, dose, from, to);
            }
        }

        /// <summary>
        /// Sets the current well.
        /// </summary>
        /// <param name="compID">The comp identifier.</param>
        /// <param name="well">The well.</param>
        public override void SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well)
        {
            // The base call updates currentExperiment and currentWell, which the threshold request
            // below reads, so it must come first.
            base.SetCurrentWell(compID, well);

            this.RequestThreshold(this.currentExperiment, this.currentWell, this.CurrentChannel);
            // Threshold lines can be dragged only while no analysis runs, so a new threshold
            // cannot be set mid-analysis.
            RawDataExplorer.SetThresholdLinesMovable(!this.AnalysisIsRunning);
        }

        /// <summary>
        /// Initializes the explorer views.
        /// </summary>
        protected override void InitializeExplorerViews()
        {
            RawDataExplorer.BeginAddExplorerViews();
            // In DoseForAll mode there is one view per dose; otherwise there is one view per
            // channel with all doses inside it.
            if (this.rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
            {
                var dilutionSeries = this.GetDilutionSeriesForWell(this.currentWell);
                foreach (var dose in dilutionSeries)
                {
                    RawDataExplorer.AddExplorerView(dose, dilutionSeries);
                    foreach (int ch in this.GetChannelsForWell(this.currentWell))
                    {
                        // Each dose and channel pair fills its navigation raster on a thread-pool
                        // task, so views appear without waiting for result queries. The tasks run
                        // in no fixed order and may finish after EndAddExplorerViews.
                        Task.Factory.StartNew(() => { this.UpdateDetectionsInNavPanel(dose.Label, this.currentWell, ch); });
                    }
                }

                // In this mode only the current channel asks for a threshold, whereas the
                // per-channel branch asks once for each channel view.
                this.RequestThreshold(this.currentExperiment, this.currentWell, this.CurrentChannel);
            }
            else
            {
                var dilutionSeries = this.GetDilutionSeriesForWell(this.currentWell);
                foreach (int channel in this.GetChannelsForWell(this.currentWell))
                {
                    RawDataExplorer.AddExplorerView(channel, dilutionSeries);
                    foreach (var dose in dilutionSeries)
                    {
                        // The loop variables are declared inside foreach, so each lambda captures
                        // its own dose and channel.
                        Task.Factory.StartNew(() => { this.UpdateDetectionsInNavPanel(dose.Label, this.currentWell, channel); });
                    }

                    this.RequestThreshold(this.currentExperiment, this.currentWell, channel);
                }
            }

            RawDataExplorer.EndAddExplorerViews();
        }

        /// <summary>
        /// Updates the detections in nav panel.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="well">The well.</param>
        /// <param name="channel">The channel.</param>
        protected override void UpdateDetectionsInNavPanel(string dose, WellIdentifier well, int channel)
        {
            // Redraws every raster in the navigation panel for one dose and channel: spikes,
            // electrical and LED stimulation, bursts and network bursts.
            this.UpdateEventRaster(dose, well, channel);
            this.UpdateStimulationRaster(dose, well, channel);
            this.UpdateLedStimulationRaster(dose, well, channel);
            this.UpdateBurstsInNavPanel(dose, well, channel);
            this.UpdateNetworkBurstsInNavPanel(dose, well, channel);
        }

        /// <summary>
        /// Updates the bursts in nav panel.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="well">The well.</param>
        /// <param name="channel">The channel.</param>
        private void UpdateBurstsInNavPanel(string dose, WellIdentifier well, int channel)
        {
            DilutionSeries series = this.GetDilutionSeriesForWell(well);
            // A dose that is not in this well's dilution series has no range to query, so no
            // raster is drawn.
            if (!series.Contains(dose))
            {
                return;
            }

            InfoDose doseInfo = series[dose];
            if (doseInfo != null)
            {
                // The navigation raster covers the full dose interval, not just the time range on
                // display.
                var durations = this.GetDetectionDurations(dose, well, channel, doseInfo.From, doseInfo.To);
                RawDataExplorer.MakeDurationRaster(dose, channel, durations);
            }
        }

        /// <summary>
        /// Draws network bursts for the dose's full interval on the given channel; the ranges are
        /// the same for all channels of the well.
        /// </summary>
        private void UpdateNetworkBurstsInNavPanel(string dose, WellIdentifier well, int channel)
        {
            var series = this.GetDilutionSeriesForWell(well);
            if (!series.Contains(dose))
            {
                return;
            }

            InfoDose doseInfo = series[dose];
            if (doseInfo != null)
            {
                List<TimeRange> durations = this.GetAreaDurations(dose, well, doseInfo.From, doseInfo.To);
                RawDataExplorer.MakeAreaRaster(dose, channel, durations);
            }
        }

        /// <summary>
        /// Gets the detection timestamps.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="well">The well.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        protected override List<long> GetDetectionTimestamps(string dose, WellIdentifier well, int channel, long from, long to)
        {
            var timestamps = new List<long>();

            // Returns no spikes when there are no settings for the current experiment, even though
            // the well passed in may belong to another experiment.
            if (!this.settings.ContainsKey(this.currentExperiment))
            {
                return new List<long>();
            }
            else
            {
                var detections = this.results.GetSpikeTimeStamps(dose, well, channel, from, to, false);
                // Copies the spikes into a new list, so callers never hold the list returned by
                // results.
                if (detections.Count > 0)
                {
                    timestamps.AddRange(detections);
                }
            }

            return timestamps;
        }

        /// <summary>
        /// Updates the detection markers.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="channel">The channel.</param>
        protected override void UpdateDetectionMarkers(string dose, int channel)
        {
            try
            {
                // Skips dose and well pairs that have no results yet; that is not an error.
                if (!this.results.Contains(dose, this.currentWell))
                {
                    return;
                }

                this.UpdateDetectionsInNavPanel(dose, this.currentWell, channel);
                RawDataExplorer.UpdateNavDisplay(dose, channel);

                // Old spike marks are cleared before new ones are added, so marks from an earlier
                // threshold do not stay on screen.
                RawDataExplorer.ClearDetectionTimestamps(dose, channel);

                var timeRange = RawDataExplorer.GetDisplayedTimeRange(dose, channel);
                // A null range means this dose and channel has nothing displayed, so the
                // navigation panel is refreshed but no trace markers are added.
                if (timeRange != null)
                {
                    var detectionTimestamps = this.GetDetectionTimestamps(dose, this.currentWell, channel, timeRange.From, timeRange.To);
                    RawDataExplorer.AddDetectionTimestamps(dose, channel, detectionTimestamps);

                    List<TimeRange> durations = this.GetDetectionDurations(dose, this.currentWell, channel, timeRange.From, timeRange.To);
                    RawDataExplorer.AddDurationMarkers(dose, channel, durations);

                    List<TimeRange> areaDurations = this.GetAreaDurations(dose, this.currentWell, timeRange.From, timeRange.To);
                    RawDataExplorer.AddAreaMarkers(dose, channel, areaDurations);
                }
            }
            catch (Exception ex)
            {
                // Any failure only writes to the console, so a marker refresh can never throw into
                // the results-changed handler.
                Console.WriteLine("Exception while updating detection markers: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the detection durations.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="well">The well.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        private List<TimeRange> GetDetectionDurations(string dose, WellIdentifier well, int channel, long from, long to)
        {
            if (!this.settings.ContainsKey(this.currentExperiment))
            {
                return new List<TimeRange>();
            }

            var timeRanges = new List<TimeRange>();
            // Bursts are only looked up for the Neuro application; other applications get an empty
            // list.
            if (this.settings.Application == MultiwellSettings.enApplication.Neuro)
            {
                var bursts = this.results.GetSpikeBursts(dose, well, channel, from, to);
                foreach (Burst b in bursts)
                {
                    // Each burst becomes a [start, start + duration] range; for example, timestamp
                    // 1000 with duration 250 gives 1000 to 1250, in the timestamp units.
                    var range = new TimeRange(b.Timestamp, b.Timestamp + b.Duration);
                    timeRanges.Add(range);
                }
            }

            return timeRanges;
        }

        /// <summary>
        /// Gets the area durations.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="well">The well.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        private List<TimeRange> GetAreaDurations(string dose, WellIdentifier well, long from, long to)
        {
            if (!this.settings.ContainsKey(this.currentExperiment))
            {
                return new List<TimeRange>();
            }

            var timeRanges = new List<TimeRange>();
            if (this.settings.Application == MultiwellSettings.enApplication.Neuro)
            {
                var areaBursts = this.results.GetNetworkBursts(dose, well, from, to);
                foreach (NetworkBurst nb in areaBursts)
                {
                    // Turned into the same start-plus-duration range as single-channel bursts, so
                    // both draw the same way.
                    var range = new TimeRange(nb.Timestamp, nb.Timestamp + nb.Duration);
                    timeRanges.Add(range);
                }
            }

            return timeRanges;
        }

        /// <summary>
        /// Determines whether [is relevant result change] [the specified e].
        /// </summary>
        /// <param name="e">The <see cref="BaseResults.ResultsChangedEventArgs"/> instance containing the event data.</param>
        /// <returns><c>true</c> if [is relevant result change] [the specified e]; otherwise, <c>false</c>.</returns>
        protected override bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
        {
            // Only spike, burst and network-burst changes for the current well trigger a redraw;
            // changes to other wells or other parameters are ignored.
            return e.WellID == this.currentWell
                && (e.Parameter == Results.enResultsInput.SpikeCount
                 || e.Parameter == Results.enResultsInput.Burst
                 || e.Parameter == Results.enResultsInput.NetworkBurst);
        }
    }
}
