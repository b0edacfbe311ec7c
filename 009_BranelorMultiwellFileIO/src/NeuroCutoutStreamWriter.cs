/*
 * Describes, reads back and writes the neuro spike cutout stream, with one spike segment per raw
 * waveform channel. UpdateStreamInfo fills each segment's pre- and post-trigger intervals from the
 * spike detector settings for its well. WriteCutouts walks the shared results by dose, configured
 * well, segment and channel, and writes each spike cutout under the base class's Stream.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using System;
using System.Linq;

namespace Branelor.Multiwell.FileIO
{
    public class NeuroCutoutStreamWriter : AnalyzerCutoutStreamWriter
    {
        public static string StreamLabel = "Cutouts";

        public NeuroCutoutStreamWriter(ResultsCompound results, AnalyzerSettingsCollection settings) : base(results, settings)
        {
        }

        public override InfoStreamSegment MakeNewStreamFromRawDataFile(ExperimentIdentifier exp, IAnalogReader reader)
        {
            InfoStreamSegment stream = new InfoStreamSegment()
            {
                StreamType = enStreamType.Neural,
                DataSubType = enSegmentSubType.Spike,
                Label = StreamLabel,
                Stream = System.Guid.NewGuid(),
                SourceStream = System.Guid.Empty
            };
            // First throws if there is no WaveformData analog stream. Unlike the cardio writer,
            // segment IDs here are channel IDs, while GroupID keeps the channel's group, which is
            // read as the well.
            foreach (var channel in reader.GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.WaveformData).Entities.GetItems().Values)
            {
                InfoSegment segment = new InfoSegment
                {
                    Label = "Cutout_" + channel.ID.ToString(),
                    ID = channel.ID,
                    SourceChannels = new System.Collections.Generic.Dictionary<System.Int32, InfoChannel>()
                };
                segment.SourceChannels.Add(channel.ID, channel);
                segment.GroupID = channel.GroupID;
                segment.SegmentType = enSegmentType.Spike;
                stream.Entities.Add(segment);
            }
            return stream;
        }

        public override InfoStreamSegment GetStreamFromCutoutFile<T>(ExperimentIdentifier exp, ISegmentReader<T> reader)
        {
            // RecordingID selects the cutout recording before streams are listed.
            reader.RecordingID = settings[exp].CutoutRecordingID;
            // The label is matched as a prefix, so a label such as "Cutouts_1" also matches. The
            // first matching Spike stream is returned, or null if none matches.
            return reader.GetSegmentStreams().Values.FirstOrDefault(x => x.DataSubType == enSegmentSubType.Spike && x.Label.StartsWith(StreamLabel));
        }

        public override void UpdateStreamInfo(ExperimentIdentifier exp, InfoStreamSegment stream)
        {
            foreach (var infoSegment in stream.Entities.GetItems())
            {
                var detectorSettings = ((NeuroSettings)settings[exp].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings;
                // The segment's GroupID is taken as the well ID. Wells absent from the detector
                // settings keep their current intervals.
                WellIdentifier wellIdentifier = new WellIdentifier(exp.ExperimentGuid, infoSegment.Value.GroupID);
                if (detectorSettings.Contains(wellIdentifier))
                {
                    infoSegment.Value.PreInterval = detectorSettings.AlgorithmSettings[wellIdentifier].PreTrigger;
                    infoSegment.Value.PostInterval = detectorSettings.AlgorithmSettings[wellIdentifier].PostTrigger;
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
                            foreach (var channel in segment.Channels.Values)
                            {
                                // Each spike becomes its own segment write, stamped with the
                                // spike's timestamp. The write carries a single-entry map from the
                                // channel ID to the cutout samples.
                                foreach (Spike spike in results.GetSpikeCutouts(channel.GetResultAddress()))
                                {
                                    var cutoutsMap = new System.Collections.Generic.Dictionary<System.Int32, System.Int32[]>();
                                    cutoutsMap.Add(channel.ID, spike.Cutout);
                                    writer.WriteSegment(Stream.Stream, channel.ID, spike.Timestamp, cutoutsMap);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
