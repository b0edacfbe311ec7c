/*
 * Describes, reloads and writes "Averages" segment streams, with one segment per channel of the
 * first ADC analog stream. For Multiwell raw data, segments keep each channel's ID and group. For
 * Cardio2D, electrode IDs are remapped to the channel IDs of the experiment's first well, and
 * channels without a matching electrode are dropped. Reading a Cardio2D cutout file also adds
 * placeholder segments for electrodes that have none. UpdateStreamInfo fills pre- and
 * post-intervals from the heartbeat averager settings, and WriteCutouts writes each channel's
 * average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.FileIO
{
    public class CardioAverageStreamWriter : CardioBaseAverageStreamWriter
    {
        /// <summary>
        /// Used both as the stream label and as the prefix that identifies an averages stream when
        /// reading a Multiwell cutout file.
        /// </summary>
        public static string StreamLabel = "Averages";

        public CardioAverageStreamWriter(ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings) { }

        protected override InfoStreamSegment MakeNewCutoutStreamMultiwell(ExperimentIdentifier exp, IAnalogReader reader)
        {
            InfoStreamSegment stream = new InfoStreamSegment();
            stream.StreamType = enStreamType.SegmentStream;
            stream.DataSubType = enSegmentSubType.Averages;
            stream.Stream = Guid.NewGuid();
            stream.SourceStream = Guid.Empty;
            stream.Label = StreamLabel;

            // Only the first analog stream with ADC subtype is used; First throws if there is
            // none.
            foreach (InfoChannel chan in reader.GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.ADC).Entities.GetItems().Values)
            {
                InfoSegment infoSegment = new InfoSegment();
                // Channel 12, for example, becomes segment "Avg_12", with ID and group copied
                // unchanged.
                infoSegment.Label = "Avg_" + chan.ID;
                infoSegment.ID = chan.ID;
                infoSegment.GroupID = chan.GroupID;
                infoSegment.SourceChannels = new Dictionary<int, InfoChannel>();
                infoSegment.SourceChannels.Add(chan.ID, chan);
                infoSegment.SegmentType = enSegmentType.Cutout;

                stream.Entities.Add(infoSegment);
            }

            return stream;
        }

        protected override InfoStreamSegment MakeNewCutoutStreamCardio2D(ExperimentIdentifier exp, IAnalogReader reader)
        {
            InfoStreamSegment stream = new InfoStreamSegment();
            stream.StreamType = enStreamType.SegmentStream;
            stream.DataSubType = enSegmentSubType.Averages;
            stream.Stream = Guid.NewGuid();
            stream.SourceStream = Guid.Empty;
            stream.Label = StreamLabel;

            foreach (InfoChannel chan in reader.GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.ADC).Entities.GetItems().Values)
            {
                InfoSegment infoSegment = new InfoSegment();
                // Every channel of a Cardio2D experiment is assigned to the experiment's first
                // well.
                int wellID = settings[exp].Wells[0].ID;

                // Channels are matched by electrode ID; a channel with no matching recording
                // electrode gets no segment.
                InfoElectrode elec = ((Settings.MultiwellSettings)settings[exp]).Plate.Wells[wellID].RecordingElectrodes.FirstOrDefault(x => x.ID == chan.ID);
                if (elec != null)
                {
                    int cID = elec.ChannelID;
                    infoSegment.ID = cID;
                    infoSegment.GroupID = wellID;
                    infoSegment.SourceChannels = new Dictionary<int, InfoChannel>();
                    infoSegment.SourceChannels.Add(cID, chan);

                    // The channel object itself is also rewritten, so it carries the same ID and
                    // group as its segment.
                    chan.ID = cID;
                    chan.GroupID = wellID;

                    infoSegment.SegmentType = enSegmentType.Cutout;

                    stream.Entities.Add(infoSegment);
                }
            }

            return stream;
        }

        protected override InfoStreamSegment GetStreamFromMultiwellCutoutFile<T>(ExperimentIdentifier exp,
            ISegmentReader<T> reader)
        {
            // Selects the recording written for this experiment, whose ID Write stored in
            // CutoutRecordingID. The result is null when no stream has the Averages subtype and a
            // label starting with StreamLabel.
            reader.RecordingID = settings[exp].CutoutRecordingID;
            return reader.GetSegmentStreams().Values.FirstOrDefault(
                x => x.DataSubType == enSegmentSubType.Averages && x.Label.StartsWith(StreamLabel));
        }

        protected override InfoStreamSegment GetStreamFromCardio2DCutoutFile<T>(ExperimentIdentifier exp,
            ISegmentReader<T> reader)
        {
            // Takes the first segment stream, whatever its subtype or label.
            InfoStreamSegment stream = reader.GetSegmentStreams().Values.First();
            int wellID = settings[exp].Wells[0].ID;
            var entities = stream.Entities.GetItems();
            foreach (var entity in entities)
            {
                entity.Value.GroupID = wellID;
                // Only when the first cutout file name ends in "c2a" are entity and channel IDs
                // remapped from electrode ID to channel ID; otherwise entities only get their
                // group set.
                if (settings[exp].FileNameInfos.GetCutoutFileNames().First().EndsWith("c2a"))
                {
                    var chan = entity.Value.SourceChannels.Values.First();
                    int id = ((Settings.MultiwellSettings)settings[exp]).Plate.Wells[wellID].RecordingElectrodes.Find(x => x.ID == chan.ID).ChannelID;
                    entity.Value.ID = id;
                    entity.Value.SourceChannels = new Dictionary<int, InfoChannel>();
                    entity.Value.SourceChannels.Add(id, chan);

                    chan.ID = id;
                    chan.GroupID = wellID;
                }
            }

            // Pads the well: each recording electrode whose channel ID has no entity gets a Cutout
            // segment whose source channel is a copy of the first entity's, relabelled. For
            // example, a missing channel 7 gets segment 7 labelled "7". At least one entity must
            // already exist.
            foreach (InfoElectrode infoElectrode in ((Settings.MultiwellSettings)settings[exp]).Plate.Wells[wellID].RecordingElectrodes)
            {
                if (!entities.Values.Select(x => x.ID).Contains(infoElectrode.ChannelID))
                {
                    InfoSegment seg = new InfoSegment();
                    seg.SegmentType = enSegmentType.Cutout;
                    seg.GroupID = wellID;
                    seg.ID = infoElectrode.ChannelID;
                    seg.SourceChannels = new Dictionary<int, InfoChannel>();
                    InfoChannel sourceChan = entities.Values.First().SourceChannels.Values.First().Copy();
                    sourceChan.ID = infoElectrode.ChannelID;
                    sourceChan.Label = infoElectrode.ChannelID.ToString();
                    seg.SourceChannels.Add(infoElectrode.ChannelID, sourceChan);
                    // Added to the same dictionary that GetItems returned for the stream.
                    entities.Add(infoElectrode.ChannelID, seg);
                }
            }

            return stream;
        }

        /// <summary>
        /// A null stream is ignored. Segments whose well has no heartbeat averager settings keep
        /// their current intervals.
        /// </summary>
        public override void UpdateStreamInfo(ExperimentIdentifier exp, InfoStreamSegment stream)
        {
            if (stream == null)
            {
                return;
            }
            foreach (KeyValuePair<int, InfoSegment> segment in stream.Entities.GetItems())
            {
                var settings = ((CardioSettings)((Settings.MultiwellSettings)this.settings[exp]).ApplicationSettings).AnalyzerSettings.HBAveragerSettings;
                // The well is keyed by experiment Guid and segment GroupID, which is why Cardio2D
                // segments resolve to the first well.
                WellIdentifier wellIdentifier = new WellIdentifier(exp.ExperimentGuid, segment.Value.GroupID);

                if (settings.Contains(wellIdentifier))
                {
                    segment.Value.PreInterval = settings.AlgorithmSettings[wellIdentifier].PreInterval;
                    segment.Value.PostInterval = settings.AlgorithmSettings[wellIdentifier].PostInterval;
                }
            }
        }

        public override void WriteCutouts(ExperimentIdentifier exp, IExperimentWriter writer)
        {
            // Visits every dose crossed with every well of the experiment, skipping pairs that
            // have no results and averages with zero samples. Data goes to Stream.Stream, so
            // Stream must have been assigned first.
            foreach (string dose in results.Doses.Keys)
            foreach (WellIdentifier well in settings[exp].Wells)
            {
                if (results.Contains(dose, well))
                {
                    foreach (ResultsSegment segment in results.Doses[dose].Wells[well].Segments.Values)
                    {
                        foreach (ResultsChannel channel in segment.Channels.Values)
                        {
                            Average avg = results.GetAverage(channel.GetResultAddress());
                            if (avg.Samples > 0)
                            {
                                writer.WriteAverage(Stream.Stream, channel.ID, avg);
                            }
                        }
                    }
                }
            }
        }
    }
}
