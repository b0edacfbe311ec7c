/*
 * Reads one dose's recorded electrode data from a raw data file and republishes it as an analog
 * electrode stream covering the wells it was given. The constructor builds the output channel
 * list, then picks the file for the dose, opens it with a Multiwell or Cardio2D reader, and turns
 * each well's analysis segments into regions of interest. Start hands these regions to the reader;
 * each data block it sends back is raised as EvtElectrodeData, and the reader's FinishRecording
 * state closes the file and raises EvtFinished. The reader, the electrode stream and the region
 * list are shared between set-up and the later Start, Stop and event calls.
 */
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.Tools;
using Ch = Branelor.DataStream.InfoChannel;
using InfoDose = Branelor.Multiwell.Utilities.InfoDose;
using InfoStreamAnalog = Branelor.DataStream.InfoStreamAnalog;
using InfoStreamSpike = Branelor.DataStream.InfoStreamSpike;

namespace Branelor.Multiwell.AnalyzerNodes
{
    internal class RawDataDoseReaderInstrument
    {
        private readonly Settings.AnalyzerSettings settings;
        private readonly int doseIndex;
        private readonly HashSet<WellIdentifier> wells;
        private readonly Settings.RawData.TimeSegmentAnalysisSettingsCollection roiSettings;
        private IAnalogReader reader;
        private InfoStreamAnalog electrodeStream;
        /// <summary>
        /// Regions of interest with the electrode channels to read in each; empty until a reader
        /// opens a file of version 5 or later.
        /// </summary>
        private List<RoiWithChannels> roiList;
        private CancellationToken cancellationToken;
        /// <summary>
        /// Holds the most recent packet so the finish handler can flag it as last and report how
        /// far reading got.
        /// </summary>
        private FinishableDataPacket<int> lastPacket;

        public InfoStreamAnalog OutputStreamElectrodeData { get; private set; }

        public RawDataDoseReaderInstrument(Settings.AnalyzerSettings settings, int doseIndex,
                                           HashSet<WellIdentifier> wells, Settings.RawData.TimeSegmentAnalysisSettingsCollection roiSettings)
        {
            this.settings = settings;
            this.doseIndex = doseIndex;
            this.wells = wells;
            this.roiSettings = roiSettings;
            this.roiList = new List<RoiWithChannels>();
            // The stream must exist before the reader is set up, because CopyFilterSettings writes
            // into its channels.
            InitializeStream();
            InitializeReader();
        }

        public void UpdateReader()
        {
            InitializeReader();
        }

        private void InitializeStream()
        {
            // Builds one output channel for each recording electrode of each selected well, with
            // scaling and units taken from the data source settings.
            OutputStreamElectrodeData = new InfoStreamAnalog();
            OutputStreamElectrodeData.StreamType = DataStream.enStreamType.Analog;
            OutputStreamElectrodeData.DataSubType = DataStream.enAnalogSubType.Electrode;
            OutputStreamElectrodeData.SourceStream = Guid.Empty;
            OutputStreamElectrodeData.Stream = Guid.NewGuid();
            OutputStreamElectrodeData.Label = "Electrode Data";

            foreach (var well in wells)
            {
                foreach (var electrode in settings.Plate.Wells[well.ID].RecordingElectrodes)
                {
                    Ch channel = new Ch();
                    channel.ID = electrode.ChannelID;
                    channel.Label = electrode.Label;
                    channel.GroupID = electrode.WellID;
                    // Filter fields stay at -1 and "undefined" unless CopyFilterSettings finds a
                    // matching channel in the file.
                    channel.HighPassFilterCutOffFrequency = -1;
                    channel.HighPassFilterOrder = -1;
                    channel.HighPassFilterType = "undefined";
                    channel.LowPassFilterCutOffFrequency = -1;
                    channel.LowPassFilterOrder = -1;
                    channel.LowPassFilterType = "undefined";
                    channel.ADZero = 0;
                    channel.ConversionFactor = settings.DataSourceSettings.ConversionFactor;
                    channel.Tick = settings.DataSourceSettings.Tick;
                    channel.RawDataType = DataStream.enRawDataType.Int32_t;
                    channel.ADCBits = settings.DataSourceSettings.ADCBits;
                    channel.Unit = new DataStream.Unit(DataStream.enUnit.Volt, settings.DataSourceSettings.SignalExponent);
                    OutputStreamElectrodeData.Entities.Add(channel);
                }
            }
        }

        private string GetRawDataFileName()
        {
            // In a cumulative series the file is chosen by the dose label from the first selected
            // well's series of the first compound.
            if (settings.ExperimentSettings.CumulativeDilutionSeries)
            {
                var dose = settings.ExperimentSettings.Compounds[0].WellSeries(wells.First().ID).DoseAtIndex(doseIndex).Label;
                return settings.FileNameInfos.GetRawDataFileName(dose);
            }

            // Any index above 1 maps to the last file-name dose: with three doses, index 4 gives
            // entry 2, while index 1 gives entry 1 and index 0 gives entry 0.
            int doseNo = doseIndex > 1 ? settings.FileNameInfos.Doses.Count - 1 : doseIndex;

            string doseStr = settings.FileNameInfos.Doses[doseNo];
            return settings.FileNameInfos.GetRawDataFileName(doseStr);
        }

        private void InitializeReader()
        {
            // When no raw data file exists for the dose, no reader is created or subscribed, so
            // Start has nothing to read from.
            if (File.Exists(GetRawDataFileName())) {
                if (settings.RawDataSource == Settings.AnalyzerSettings.enDataSource.Multiwell) {
                    InitializeMultiwellReader();
                } else if (settings.RawDataSource == Settings.AnalyzerSettings.enDataSource.Cardio2D) {
                    InitializeCardio2DReader();
                }
                reader.EvtRawData += OnRawData;
                reader.EvtReaderState += OnReaderState;
            }
        }

        private void InitializeCardio2DReader()
        {
            // The Cardio2D reader is built from the first well in the settings and the first
            // compound's dilution series, and the recording for this dose is selected by its
            // RecordingID.
            reader = new AnalogFileReaderCardio2D(settings.Plate.Wells[settings.Wells[0].ID],
                                                  settings.ExperimentSettings.Compounds[0].DilutionSeries);
            InfoDose doseInfo = settings.ExperimentSettings.Compounds[0].DilutionSeries.DoseAtIndex(doseIndex);
            reader.RecordingID = doseInfo.RecordingID;

            // Only files of version 5 or later are opened and given regions; older files leave
            // electrodeStream and roiList unset.
            if (reader.GetFileInfo(GetRawDataFileName()).Version >= 5)
            {
                reader.FileOpen(GetRawDataFileName());

                var analogStreams = reader.GetAnalogStreams();
                electrodeStream = analogStreams.Values.First(x => x.DataSubType == DataStream.enAnalogSubType.Electrode);
                CopyFilterSettings();

                var timeRanges = new Dictionary<int, SegmentedTimeRange>();
                foreach (var wellID in wells)
                {
                    var dilutionSeries = settings.ExperimentSettings.Compounds[0].WellSeries(wellID.ID);
                    var wellSegmentedRange = roiSettings[settings.ExperimentID][wellID].SegmentedTimeRange;
                    var wellDoseInfo = dilutionSeries.DoseAtIndex(doseIndex);
                    // Keeps only the well's analysis segments that fall inside this dose's time
                    // span.
                    var intersection = wellSegmentedRange.GetTimeRangeWithin(wellDoseInfo).GetSegments();
                    SegmentedTimeRange doseTimeRange = new SegmentedTimeRange(0, 0);

                    foreach (var range in intersection)
                    {
                        // Cardio2D times are shifted to start at the dose: with a dose starting at
                        // 1000, a segment from 1200 to 1500 becomes 200 to 500.
                        doseTimeRange.Include(new TimeRange(range.From - wellDoseInfo.From, range.To - wellDoseInfo.From));
                    }


                    timeRanges.Add(wellID.ID, doseTimeRange);
                }

                // The partition is keyed by well ID, so each region first lists wells; the loop
                // below replaces them with the electrode IDs of those wells that appear in the
                // output electrode data.
                roiList = SegmentedTimeRangeUtils.GetRoiFullPartition(timeRanges);
                foreach (var roi in roiList)
                {
                    var channelIds = roi.Channels.ToList();
                    roi.Channels.Clear();

                    foreach (var channelID in channelIds)
                    {
                        var electrodes =
                            from electrode in settings.Plate.Wells[channelID].RecordingElectrodes
                            where settings.DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(electrode.ID)
                            select electrode.ID;

                        roi.Channels.AddRange(electrodes);
                    }
                }
            }
        }

        private void InitializeMultiwellReader()
        {
            reader = new AnalogFileReader();

            if (reader.GetFileInfo(GetRawDataFileName()).Version >= 5) {
                reader.FileOpen(GetRawDataFileName());

                var analogStreams = reader.GetAnalogStreams();
                electrodeStream = analogStreams.Values.First(x => x.DataSubType == DataStream.enAnalogSubType.Electrode);
                CopyFilterSettings();

                var timeRanges = new Dictionary<int, SegmentedTimeRange>();
                foreach (var wellID in wells) {
                    var dilutionSeries = settings.ExperimentSettings.Compounds[0].WellSeries(wellID.ID);
                    var wellSegmentedRange = roiSettings[settings.ExperimentID][wellID].SegmentedTimeRange;
                    // Multiwell regions keep absolute times, without the shift applied to
                    // Cardio2D.
                    var doseSegmentedRange = wellSegmentedRange.GetTimeRangeWithin(dilutionSeries.DoseAtIndex(doseIndex));
                    timeRanges.Add(wellID.ID, doseSegmentedRange);
                }

                roiList = SegmentedTimeRangeUtils.GetRoiFullPartition(timeRanges);
                foreach (var roi in roiList) {
                    var channelIds = roi.Channels.ToList();
                    roi.Channels.Clear();

                    // Each ID in a region is a well ID at this point and is swapped for that
                    // well's recording electrode channel IDs that are present in the output
                    // electrode data.
                    foreach (var channelID in channelIds) {
                        var electrodes =
                            from electrode in settings.Plate.Wells[channelID].RecordingElectrodes
                            where settings.DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(electrode.ChannelID)
                            select electrode.ChannelID;

                        roi.Channels.AddRange(electrodes);
                    }
                }
            }
        }

        private void CopyFilterSettings()
        {
            // Copies high-pass and low-pass filter details from the file's electrode stream onto
            // output channels with the same key; channels the file lacks keep their unset values.
            foreach (var kvp in OutputStreamElectrodeData.Entities.GetItems())
            {
                if (electrodeStream.Entities.Contains(kvp.Key))
                {
                    Ch electrode = OutputStreamElectrodeData.Entities.GetItem(kvp.Key);
                    Ch source = electrodeStream.Entities.GetItem(kvp.Key);
                    electrode.HighPassFilterCutOffFrequency = source.HighPassFilterCutOffFrequency;
                    electrode.HighPassFilterOrder = source.HighPassFilterOrder;
                    electrode.HighPassFilterType = source.HighPassFilterType;
                    electrode.LowPassFilterCutOffFrequency = source.LowPassFilterCutOffFrequency;
                    electrode.LowPassFilterOrder = source.LowPassFilterOrder;
                    electrode.LowPassFilterType = source.LowPassFilterType;
                }
            }
        }

        private void OnRawData(object sender, RawDataEventArgs e)
        {
            // Each data block gets a new packet, stored under key 1, and the packet is sent to
            // listeners along with the source stream's ID.
            lastPacket = new FinishableDataPacket<int>();
            lastPacket.Add(1, e.Data);

            EvtElectrodeData?.Invoke(this, new DataEventArgs(e.Stream, lastPacket));
            // Cancellation is checked after delivery, so the block that was just read still
            // reaches listeners before the reader is stopped and the file is closed.
            if (cancellationToken.IsCancellationRequested)
            {
                reader.Stop();
                reader.FileClose();
            }
        }

        private void OnReaderState(object sender, WelviNia.DispatcherBase.StateEventArgs e)
        {
            if (e.State == WelviNia.DispatcherBase.enState.FinishRecording)
            {
                // FinishRecording marks the end of reading, whether the data ran out or Stop was called.
                reader.FileClose();
                if (lastPacket != null)
                {
                    // This flags the same packet object that was already handed out through
                    // EvtElectrodeData.
                    lastPacket.Last = true;
                }

                if (EvtFinished != null)
                {
                    // Reports the largest To among the last packet's values, or 0 when no data
                    // arrived before finishing.
                    var finishedEventArgs = new ReaderFinishedEventArgs(lastPacket?.Values.Max(x => x.To) ?? 0);
                    EvtFinished(this, finishedEventArgs);
                }
            }
        }

        public class DataEventArgs : EventArgs
        {
            public DataEventArgs(Guid stream, FinishableDataPacket<int> dataPacket)
            {
                Stream = stream;
                DataPacket = dataPacket;
            }

            public FinishableDataPacket<int> DataPacket { get; private set; }
            public Guid Stream { get; private set; }
        }

        public class ReaderFinishedEventArgs : EventArgs
        {
            public ReaderFinishedEventArgs(long lastPacketTo)
            {
                LastPacketTo = lastPacketTo;
            }

            public long LastPacketTo { get; set; }
        }

        public event EventHandler<DataEventArgs> EvtElectrodeData;
        public event EventHandler<ReaderFinishedEventArgs> EvtFinished;

        /// <summary>
        /// Returns 0 without starting when the token is already cancelled; otherwise it reads every
        /// precomputed region and returns how many there are. It relies on InitializeReader having
        /// opened the file.
        /// </summary>
        public int Start(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return 0;
            }

            cancellationToken = token;
            // Each region is passed as a pair of its time range and its channel list.
            reader.Start(electrodeStream.Stream, roiList.Select(x => (x.Roi, x.Channels)).ToList());

            return roiList.Count;
        }

        /// <summary>
        /// Reads only the final offsetFromDoseEnd span of the dose for the given channels, or for
        /// all channels in the precomputed regions when channels is null, and returns the number of
        /// regions started.
        /// </summary>
        public int Start(long offsetFromDoseEnd, List<int> channels, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return 0;
            }

            cancellationToken = token;
            // These regions are built for this call only and do not replace the stored roiList
            // used by the other Start.
            var roiList = MakeRoisForEndOffset(offsetFromDoseEnd, channels);
            reader.Start(electrodeStream.Stream, roiList.Select(x => (x.Roi, x.Channels)).ToList());

            return roiList.Count;
        }

        private List<RoiWithChannels> MakeRoisForEndOffset(long offsetFromDoseEnd, List<int> channels)
        {
            // With no channel list given, every distinct channel from the stored regions is used,
            // in first-seen order.
            if (channels == null)
            {
                channels = new List<int>();
                foreach (var roi in roiList)
                {
                    foreach (var channel in roi.Channels)
                    {
                        if (!channels.Contains(channel))
                        {
                            channels.Add(channel);
                        }
                    }
                }
            }

            var timeRanges = new Dictionary<int, SegmentedTimeRange>();
            // Here the keys are channel IDs rather than well IDs, so each resulting region lists
            // channels directly.
            foreach (int chan in channels) {
                if (settings.RawDataSource == Settings.AnalyzerSettings.enDataSource.Multiwell) {
                    AddEndOffsetTimeRangeMultiwell(offsetFromDoseEnd, chan, timeRanges);
                } else {
                    AddEndOffsetTimeRangeCardio2D(offsetFromDoseEnd, timeRanges, chan);
                }
            }
            return SegmentedTimeRangeUtils.GetRoiFullPartition(timeRanges); ;
        }

        private void AddEndOffsetTimeRangeCardio2D(long offsetFromDoseEnd, Dictionary<int, SegmentedTimeRange> timeRanges, int chan) {
            // Every channel is timed from the first well in the settings, whatever well the
            // channel belongs to.
            int wellID = settings.Wells[0].ID;
            var dilutionSeries = settings.ExperimentSettings.Compounds[0].WellSeries(wellID);
            var wellSegmentedRange = roiSettings[settings.ExperimentID][new WellIdentifier(settings.ExperimentID.ExperimentGuid, wellID)].SegmentedTimeRange;
            var doseInfo = dilutionSeries.DoseAtIndex(doseIndex);
            var segmentedTimeRange = wellSegmentedRange.GetTimeRangeWithin(doseInfo);
            // Keeps the part of the dose's segments in the window ending at their end: with an end
            // at 60000 and an offset of 10000, that is 50000 to 60000.
            var fullDoseOffsetRange = segmentedTimeRange.GetTimeRangeWithin(new TimeRange(segmentedTimeRange.To - offsetFromDoseEnd, segmentedTimeRange.To));

            SegmentedTimeRange doseTimeRange = new SegmentedTimeRange(0, 0);
            foreach (var range in fullDoseOffsetRange.GetSegments())
            {
                // As in the Cardio2D set-up, times are made relative to the start of the dose.
                doseTimeRange.Include(new TimeRange(range.From - doseInfo.From, range.To - doseInfo.From));
            }
            timeRanges.Add(chan, doseTimeRange);
        }

        private void AddEndOffsetTimeRangeMultiwell(long offsetFromDoseEnd, int chan, Dictionary<int, SegmentedTimeRange> timeRanges)
        {
            // The well is looked up from the channel, so each channel gets the end window of its
            // own well's dose segments, in absolute time.
            int wellID = settings.Plate.GetWell(chan).ID;
            var dilutionSeries = settings.ExperimentSettings.Compounds[0].WellSeries(wellID);
            var wellSegmentedRange = roiSettings[settings.ExperimentID][new WellIdentifier(settings.ExperimentID.ExperimentGuid, wellID)].SegmentedTimeRange;
            var doseInfo = dilutionSeries.DoseAtIndex(doseIndex);
            var doseSegmentedRanges = wellSegmentedRange.GetTimeRangeWithin(doseInfo);
            var doseOffsetRange = doseSegmentedRanges.GetTimeRangeWithin(new TimeRange(doseSegmentedRanges.To - offsetFromDoseEnd, doseSegmentedRanges.To));
            timeRanges.Add(chan, doseOffsetRange);
        }

        /// <summary>
        /// Only asks the reader to stop; closing the file and raising EvtFinished happen when the
        /// reader reports FinishRecording.
        /// </summary>
        public void Stop()
        {
            reader.Stop();
        }
    }
}
