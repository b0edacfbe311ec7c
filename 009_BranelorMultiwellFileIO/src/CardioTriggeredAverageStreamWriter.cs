/*
 * Describes, reads back and writes the triggered-average stream for cardio experiments, one
 * waveform segment per enabled well. The multiwell path makes a segment for every raw channel
 * group whose well is enabled in the min/max detector settings. The 2D path handles only the
 * experiment's first configured well. UpdateStreamInfo then copies pre- and post-trigger intervals
 * into the segments. WriteCutouts writes each well's averages for every dose from the shared
 * results and settings, using the base class's Stream.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System.Linq;

namespace Branelor.Multiwell.FileIO
{
    public class CardioTriggeredAverageStreamWriter : CardioBaseAverageStreamWriter
    {
        /// <summary>
        /// The same label is stamped on new streams and matched exactly when a stream is read back
        /// from a cutout file. Changing it between writing and reading makes the lookup return
        /// null.
        /// </summary>
        public static string StreamLabel = "TriggeredAverages";

        public CardioTriggeredAverageStreamWriter(ResultsCompound results, AnalyzerSettingsCollection settings) : base(results, settings)
        {
        }

        protected override InfoStreamSegment MakeNewCutoutStreamMultiwell(ExperimentIdentifier exp, IAnalogReader reader)
        {
            InfoStreamSegment stream = new InfoStreamSegment()
            {
                StreamType = enStreamType.Neural,
                DataSubType = enSegmentSubType.WaveformAvgMinMax,
                Stream = System.Guid.NewGuid(),
                SourceStream = System.Guid.Empty,
                Label = StreamLabel
            };

            // The cast throws if the experiment's application settings are not CardioSettings.
            AverageMinMaxSettings detectorSettings = ((CardioSettings)settings[exp].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;

            // First throws if the reader exposes no WaveformData analog stream. The new stream
            // records that raw stream's Guid as its source.
            InfoStreamAnalog rawStream = reader.GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.WaveformData);
            stream.SourceStream = rawStream.Stream;
            // Raw channel group IDs are treated as well IDs. For example, channels in group 3 give
            // the well (experiment Guid, 3).
            foreach (int wellID in rawStream.Entities.GetGroupIDs())
            {
                WellIdentifier wellIdentifier = new WellIdentifier(exp.ExperimentGuid, wellID);
                // A well gets a segment only if the detector settings contain it and its algorithm
                // is enabled.
                if (detectorSettings.Contains(wellIdentifier) && detectorSettings.AlgorithmSettings[wellIdentifier].Enabled)
                {
                    int sourceChannel = detectorSettings.AlgorithmSettings[wellIdentifier].RawDataSourceChannelID;
                    
                    // As in the 2D path, a well whose source channel is missing gets no segment.
                    InfoChannel channel = rawStream.Entities.GetItems().Values.FirstOrDefault(x => x.ID == sourceChannel);
                    if (channel == null)
                    {
                        continue;
                    }
                    // Both ID and GroupID are set to the well ID. UpdateStreamInfo rebuilds the
                    // well from GroupID, and WriteCutouts writes averages under wellIdentifier.ID,
                    // so the three must agree.
                    InfoSegment segment = new InfoSegment()
                    {
                        Label = "Triggered_Avg_Well_" + wellIdentifier.ToString(),
                        ID = wellID,
                        GroupID = wellID,
                        SourceChannels = new System.Collections.Generic.Dictionary<System.Int32, InfoChannel>()
                    };
                    segment.SourceChannels.Add(channel.ID, channel);
                    segment.SegmentType = enSegmentType.Waveform;
                    stream.Entities.Add(segment);
                }
            }

            return stream;

        }

        protected override InfoStreamSegment MakeNewCutoutStreamCardio2D(ExperimentIdentifier exp, IAnalogReader reader)
        {
            InfoStreamSegment stream = new InfoStreamSegment()
            {
                StreamType = enStreamType.Neural,
                DataSubType = enSegmentSubType.WaveformAvgMinMax,
                Stream = System.Guid.NewGuid(),
                SourceStream = System.Guid.Empty,
                Label = StreamLabel
            };

            AverageMinMaxSettings detectorSettings = ((CardioSettings)settings[exp].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;
            InfoStreamAnalog rawStream = reader.GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.WaveformData);
            stream.SourceStream = rawStream.Stream;

            // Only the first configured well is considered. An unknown or disabled well, or a
            // missing source channel, yields a stream with no segments.
            int wellID = settings[exp].Wells[0].ID;
            WellIdentifier wellIdentifier = new WellIdentifier(exp.ExperimentGuid, wellID);
            if(!(detectorSettings.Contains(wellIdentifier) && detectorSettings.AlgorithmSettings[wellIdentifier].Enabled))
            {
                return stream;
            }
            int sourceChannel = detectorSettings.AlgorithmSettings[wellIdentifier].RawDataSourceChannelID;
            InfoChannel channel = rawStream.Entities.GetItems().Values.FirstOrDefault(x => x.ID == sourceChannel);
            if (channel == null)
            {
                return stream;
            }
            InfoSegment segment = new InfoSegment();
            int id = channel.ID;
            segment.ID = wellID;
            segment.GroupID = wellID;
            segment.SourceChannels = new System.Collections.Generic.Dictionary<System.Int32, InfoChannel>();
            segment.SourceChannels.Add(id, channel);
            // This modifies the InfoChannel instance taken from the raw stream's entities, which
            // is the same object now held in the segment. Its GroupID becomes the well ID.
            channel.ID = id;
            channel.GroupID = wellID;
            segment.SegmentType = enSegmentType.Waveform;
            stream.Entities.Add(segment);
            return stream;
        }

        /// <summary>
        /// For 2D cutout files this returns null, so no stored stream is found.
        /// </summary>
        protected override InfoStreamSegment GetStreamFromCardio2DCutoutFile<T>(ExperimentIdentifier exp, ISegmentReader<T> reader)
        {
            return null;
        }

        protected override InfoStreamSegment GetStreamFromMultiwellCutoutFile<T>(ExperimentIdentifier exp, ISegmentReader<T> reader)
        {
            // RecordingID must be set before GetSegmentStreams so the reader looks at the cutout
            // recording. FirstOrDefault returns null when no stream has both the subtype and the
            // exact label.
            reader.RecordingID = settings[exp].CutoutRecordingID;
            return reader.GetSegmentStreams().Values.FirstOrDefault(x => x.DataSubType == enSegmentSubType.WaveformAvgMinMax && x.Label == StreamLabel);
        }

        public override void UpdateStreamInfo(ExperimentIdentifier exp, InfoStreamSegment stream)
        {
            foreach (var infoSegment in stream.Entities.GetItems())
            {
                var detectorSettings = ((CardioSettings)settings[exp].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;
                // Each segment's GroupID is read as its well ID. Segments whose well is absent
                // from the detector settings keep their current intervals.
                WellIdentifier wellIdentifier = new WellIdentifier(exp.ExperimentGuid, infoSegment.Value.GroupID);
                if (detectorSettings.Contains(wellIdentifier))
                {
                    infoSegment.Value.PreInterval = detectorSettings.AlgorithmSettings[wellIdentifier].PreTriggerInterval;
                    infoSegment.Value.PostInterval = detectorSettings.AlgorithmSettings[wellIdentifier].PostTriggerInterval;
                }
            }
        }

        public override void WriteCutouts(ExperimentIdentifier exp, IExperimentWriter writer)
        {
            foreach (string dose in results.Doses.Keys)
            {
                foreach (WellIdentifier wellIdentifier in settings[exp].Wells)
                {
                    if (results.Contains(dose, wellIdentifier))
                    {
                        foreach (var segment in results.Doses[dose].Wells[wellIdentifier].Segments.Values)
                        {
                            (MinMax min, Average average) = results.GetMinMax(segment.GetResultAddress());
                            // A result with no average, or with zero samples, is skipped. Each
                            // written average goes under the well ID, matching the segment ID
                            // chosen at stream creation.
                            if (average != null && average.Samples > 0)
                            {
                                writer.WriteAverage(Stream.Stream, wellIdentifier.ID, average);
                            }
                        }
                    }
                }
            }
        }
    }
}
