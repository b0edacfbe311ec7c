/*
 * Builds the "Cutouts" segment stream for neuro experiments and writes every detected spike into
 * it. MakeNewCutoutStream creates one SINGLE_SEGMENT per channel with segment ID equal to channel
 * ID. MakeCutoutStream copies the spike detector's pre- and post-trigger times into those
 * segments. WriteCutouts writes one record per spike, addressed by the channel ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.FileIO
{
    public class AnalyzerNeuroCutoutWriter : AnalyzerCutoutWriter
    {

        #region constructor
        public AnalyzerNeuroCutoutWriter(Results.ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings, "Cutouts")
        {
        }
        #endregion


        #region abstract method for stream initialization
        /// <summary>
        /// The segment ID and group are copied from the channel, so result channel IDs can be used
        /// as segment IDs when writing.
        /// </summary>
        protected override DataStream.InfoStreamSegment MakeNewCutoutStream(ExperimentIdentifier exp, RawDataFileIO.Reader reader)
        {
            DataStream.InfoStreamSegment stm = new DataStream.InfoStreamSegment();
            stm.StreamType = DataStream.enStreamType.SEGMENT_STREAM;
            stm.DataSubType = DataStream.enSegmentSubType.INSPECT_DATASUBTYPE_3DSPIKE;
            stm.Label = "Cutouts";
            stm.Stream = Guid.NewGuid();
            stm.SourceStream = Guid.Empty;

            // Reads channels from the first analog stream of the header stored under key 0; First
            // throws if there are none.
            foreach (DataStream.InfoChannel chan in reader.RecordingHdr[0].AnalogStreams.Values.First().Entities.GetItems().Values)
            {
                DataStream.InfoSegment seg = new DataStream.InfoSegment();
                seg.Label = "Cutout_" + chan.ID;
                seg.ID = chan.ID;
                seg.SourceChannels = new Dictionary<int, DataStream.InfoChannel>();
                seg.SourceChannels.Add(chan.ID, chan);
                seg.GroupID = chan.GroupID;
                seg.SegmentType = DataStream.enSegmentType.SINGLE_SEGMENT;
                stm.Entities.Add(seg);
            }
            return stm;
        }

        #endregion


        #region abstract method for stream completion
        /// <summary>
        /// Looks up detector settings by the segment's group ID; segments whose group has no entry
        /// keep their current intervals.
        /// </summary>
        protected override void MakeCutoutStream(ExperimentIdentifier exp, DataStream.InfoStreamSegment stream)
        {
            foreach (KeyValuePair<int, DataStream.InfoSegment> kvp in stream.Entities.GetItems())
            {
                // settings from settings object
                Dictionary<int, Branelor.Multiwell.Settings.Neuro.SpikeDetectorAlgorithmSettings> thresholdSettings = ((Branelor.Multiwell.Settings.Neuro.NeuroSettings)settings[exp].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings;
                if (thresholdSettings.ContainsKey(kvp.Value.GroupID))
                {
                    kvp.Value.PreInterval = thresholdSettings[kvp.Value.GroupID].PreTrigger;
                    kvp.Value.PostInterval = thresholdSettings[kvp.Value.GroupID].PostTrigger;
                }
            }
        }

        #endregion


        #region abstract method for writing cutouts
        /// <summary>
        /// Loops in order over dose, then the experiment's wells, then the result channels,
        /// skipping wells that have no results for the dose.
        /// </summary>
        protected override void WriteCutouts(ExperimentIdentifier exp, RawDataFileIO.Writer writer, Guid stream)
        {
            foreach (string doseUnit in results.Doses.Keys)
            {
                foreach (WellIdentifier well in settings[exp].Wells)
                {
                    if (results.Contains(doseUnit, well))
                    {
                        foreach (int chID in results.Doses[doseUnit].Wells[well].Channels.Keys)
                        {
                            foreach (NeuroTools.Spike spike in results.GetSpikeCutouts(doseUnit, well, chID))
                            {
                                // Each spike is written as its own record, with a fresh map
                                // holding only this channel's cutout samples.
                                Dictionary<int, int[]> cutouts = new Dictionary<int, int[]>();
                                cutouts.Add(chID, spike.Cutout);
                                // The spike timestamp is the segment time, and chID selects the
                                // segment created for that channel.
                                writer.WriteSegment(stream, chID, spike.Timestamp, cutouts, 4, -1);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
