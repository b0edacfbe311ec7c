/*
 * Builds the "Averages" segment stream for cardio experiments and writes the averaged beats into
 * it. MakeStreams chooses a path from the experiment's raw data source. Multiwell data goes to the
 * inherited MakeStreamsMultiwell. Cardio2D data is opened with a "Cardio2D" reader, and its
 * segments are either built from the raw file or copied from a cutout file; dose and phase event
 * streams are then added and averager intervals applied. WriteCutouts later writes one record per
 * non-empty average, using the inherited settings, results, experimentStreams, readerFileName and
 * doseEventIDs fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.DataStream;
using Branelor.RawDataFileIO;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Relies on segment ID being equal to channel ID, so the channel IDs in the results can
    /// address segments directly.
    /// </summary>
    public class AnalyzerCardioAverageWriter : AnalyzerCutoutWriter
    {
        //! constructor
        public AnalyzerCardioAverageWriter(Results.ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings, "Averages")
        {
        }


        #region abstract method for stream initialization
        /// <summary>
        /// Creates one AVERAGE_SEGMENT per channel, copying the channel's ID and group into the
        /// segment and storing the header's channel object under the same ID.
        /// </summary>
        protected override InfoStreamSegment MakeNewCutoutStream(ExperimentIdentifier exp, Reader reader)
        {
            InfoStreamSegment stm = new InfoStreamSegment();
            stm.StreamType = DataStream.enStreamType.SEGMENT_STREAM;
            stm.DataSubType = enSegmentSubType.INSPECT_DATASUBTYPE_1DSTATEVECTOR;
            stm.Stream = Guid.NewGuid();
            stm.SourceStream = Guid.Empty;
            stm.Label = "Averages";

            #region we assume that the averages are defined on the basis of the channel ID! => segment ID == channel ID!!!
            // Uses only the first analog stream of the header stored under key 0; First throws if
            // that header has no analog streams.
            foreach (InfoChannel chan in reader.RecordingHdr[0].AnalogStreams.Values.First().Entities.GetItems().Values)
            {
                InfoSegment seg = new InfoSegment();
                seg.Label = "Avg_" + chan.ID;
                seg.ID = chan.ID;
                seg.GroupID = chan.GroupID;
                seg.SourceChannels = new Dictionary<int, InfoChannel>();
                seg.SourceChannels.Add(chan.ID, chan);
                seg.SegmentType = enSegmentType.AVERAGE_SEGMENT;
                stm.Entities.Add(seg);
            }
            #endregion

            return stm;
        }

        /// <summary>
        /// Cardio2D variant: renumbers each raw channel into plate numbering through the first
        /// well's recording electrodes and puts every segment into that well's group.
        /// </summary>
        private InfoStreamSegment MakeNewCutoutStreamCardio2D(ExperimentIdentifier exp, Reader reader)
        {
            InfoStreamSegment stm = new InfoStreamSegment();
            stm.StreamType = DataStream.enStreamType.SEGMENT_STREAM;
            stm.DataSubType = enSegmentSubType.INSPECT_DATASUBTYPE_1DSTATEVECTOR;
            stm.Stream = Guid.NewGuid();
            stm.SourceStream = Guid.Empty;
            stm.Label = "Averages";

            #region we assume that the averages are defined on the basis of the channel ID! => segment ID == channel ID!!!
            foreach (InfoChannel chan in reader.RecordingHdr.Values.First().AnalogStreams.Values.First().Entities.GetItems().Values)
            {
                InfoSegment seg = new InfoSegment();
                // Only the experiment's first well is used, so every segment belongs to one well.
                int wellID = settings[exp].Wells[0].ID;
                // Find returns null when no electrode ID matches the raw channel ID, and reading
                // ChannelID then throws. For example, raw channel 12 with electrode ChannelID 3
                // gives segment ID 3.
                int id = settings[exp].Plate.Wells[wellID].RecordingElectrodes.Find(x => x.ID == chan.ID).ChannelID;
                seg.ID = id;
                seg.GroupID = wellID;
                seg.SourceChannels = new Dictionary<int, InfoChannel>();
                seg.SourceChannels.Add(id, chan);
                // The header's channel object itself is renumbered, so the source channel and the
                // segment share ID and well.
                chan.ID = id;
                chan.GroupID = wellID;
                seg.SegmentType = enSegmentType.AVERAGE_SEGMENT;
                stm.Entities.Add(seg);
            }
            #endregion

            return stm;
        }
        #endregion


        /// <summary>
        /// Creates the cutout stream entities for averages by evaluating the settings for the averager for each channel individually and copying the values to the segment.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="stream"></param>
        protected override void MakeCutoutStream(ExperimentIdentifier exp, InfoStreamSegment stream)
        {
            // Segments whose group (well) ID has no averager entry keep their intervals unchanged.
            foreach (KeyValuePair<int, InfoSegment> kvp in stream.Entities.GetItems())
            {
                // settings from averager
                Dictionary<int, HBAveragerAlgorithmSettings> settingsHBAlgo = ((CardioSettings)settings[exp].ApplicationSettings).AnalyzerSettings.HBAveragerSettings.AlgorithmSettings;
                if (settingsHBAlgo.ContainsKey(kvp.Value.GroupID))
                {
                    kvp.Value.PreInterval = settingsHBAlgo[kvp.Value.GroupID].PreInterval;
                    kvp.Value.PostInterval = settingsHBAlgo[kvp.Value.GroupID].PostInterval;
                }
            }
        }


        #region abstract method for writing cutouts
        /// <summary>
        /// Writes the averages to the output file using the information computed by the averager earlier during the azalysis
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="writer"></param>
        /// <param name="stream"></param>
        protected override void WriteCutouts(ExperimentIdentifier exp, Writer writer, Guid stream)
        {
            // Loops in order over dose, then the experiment's wells, then the result channels,
            // skipping wells without results for that dose. Each chID is written as the segment
            // ID.
            foreach (string doseUnit in results.Doses.Keys)
            {
                foreach (WellIdentifier well in settings[exp].Wells)
                {
                    if (results.Contains(doseUnit, well))
                    {
                        foreach (int chID in results.Doses[doseUnit].Wells[well].Channels.Keys)
                        {
                            Average avg = results.GetAverage(doseUnit, well, chID);
                            WriteAverage(writer, stream, chID, avg);
                        }
                    }
                }
            }
        }

        private void WriteAverage(RawDataFileIO.Writer writer, Guid stream, int chID, Average avg)
        {
            // Averages with zero samples produce no record.
            if (avg.Samples > 0)
            {
                writer.WriteAverage<int>(stream, chID, avg.From, avg.To, avg.Mean, avg.StdDev, avg.Samples, 4);
            }
        }
        #endregion

        /// <summary>
        /// Replaces any earlier streams for this experiment; a source other than the two listed
        /// leaves the new set empty.
        /// </summary>
        protected override void MakeStreams(ExperimentIdentifier exp)
        {
            experimentStreams[exp] = new ExperimentStreams();
            if (settings[exp].RawDataSource == AnalyzerSettings.enDataSource.MULTIWELLRAWDATA)
            {
                MakeStreamsMultiwell(exp);
            }
            else if (settings[exp].RawDataSource == AnalyzerSettings.enDataSource.CARDIO2DRAWDATA)
            {
                MakeStreamsCardio2D(exp);
            }
        }

        private void MakeStreamsCardio2D(ExperimentIdentifier exp)
        {
            #region make cutout stream and copy info from raw data file
            // Magic must be set before FileOpen so the reader accepts the Cardio2D format.
            Reader reader = new Reader();
            reader.Magic = "Cardio2D";

            // if there are channels in the raw data the analysis info stream will load them through the analyzer settings instance 
            // so the stream build up to this point can be empty...
            if (System.IO.File.Exists(settings[exp].RawDataFileName))
            {
                // The raw data file takes precedence over the cutout file; readerFileName records
                // which one was opened.
                readerFileName = settings[exp].RawDataFileName;
                reader.FileOpen(settings[exp].RawDataFileName);
                experimentStreams[exp].CutoutStream =
                    MakeNewCutoutStreamCardio2D(exp, reader);
            }
            else if (System.IO.File.Exists(settings[exp].CutoutFileName))
            {
                readerFileName = settings[exp].CutoutFileName;
                reader.FileOpen(settings[exp].CutoutFileName);
                experimentStreams[exp].CutoutStream =
                   CopyCutoutStreamFromCutoutFile(exp, reader);
            }
            else
            {
                // Thrown before any event stream is made, leaving the experiment with an empty
                // stream set.
                throw new System.IO.FileNotFoundException("Neither the cutout nor the raw data file could be found!");
            }
            #endregion

            #region create dose event stream
            // Dose events come only from the first compound's dilution series.
            DilutionSeries dilutionSeries = settings[exp].ExperimentSettings.Compounds[0].DilutionSeries;

            (InfoStreamEvent, Dictionary<string, (int, int)>) doseEvents = EventStreamCreator.CreateDoseEventStream(dilutionSeries);
            experimentStreams[exp].DoseEventStream = doseEvents.Item1;
            // Keeps the map returned with the dose stream in the shared doseEventIDs field.
            doseEventIDs = doseEvents.Item2;
            #endregion

            #region create phase event stream
            experimentStreams[exp].PhaseEventStream = EventStreamCreator.CreatePhaseEventStream();
            #endregion

            // Intervals are applied only after the segments exist, and the reader is closed last.
            MakeCutoutStream(exp, experimentStreams[exp].CutoutStream);
            reader.FileClose();
        }

        /// <summary>
        /// Reads the first segment stream of the first recording header, moves every segment into
        /// the first well, and remaps .c2a segments to plate channel IDs as the raw path does. It
        /// then fills in a segment for every recording electrode that is still missing.
        /// </summary>
        private InfoStreamSegment CopyCutoutStreamFromCutoutFile(ExperimentIdentifier exp, Reader reader)
        {
            InfoStreamSegment analysisInfoStream = reader.RecordingHdr.Values.First().SegmentStreams.Values.First();
            int wellID = settings[exp].Wells[0].ID;
            Dictionary<int, InfoSegment> segments = analysisInfoStream.Entities.GetItems();
            foreach (KeyValuePair<int, InfoSegment> segment in segments)
            {
                segment.Value.GroupID = wellID;
                if (settings[exp].CutoutFileName.EndsWith("c2a"))
                {
                    InfoChannel chan = segment.Value.SourceChannels.Values.First();
                    int id = settings[exp].Plate.Wells[wellID].RecordingElectrodes.Find(x => x.ID == chan.ID).ChannelID;
                    segment.Value.ID = id;
                    segment.Value.SourceChannels = new Dictionary<int, InfoChannel>();
                    segment.Value.SourceChannels.Add(id, chan);
                    chan.ID = id;
                    chan.GroupID = wellID;
                }
            }

            // ensure we have all channels needed
            foreach (Xpress.Settings.InfoElectrode el in settings[exp].Plate.Wells[wellID].RecordingElectrodes)
            {
                // Compares segment IDs, not dictionary keys; remapped segments keep their original
                // keys.
                if (!(segments.Values.Select(x => x.ID).Contains(el.ChannelID)))
                {
                    InfoSegment s = new InfoSegment();
                    s.SegmentType = enSegmentType.AVERAGE_SEGMENT;
                    s.GroupID = wellID;
                    s.ID = el.ChannelID;
                    s.SourceChannels = new Dictionary<int, InfoChannel>();
                    // The first segment's source channel serves as the template, so a file without
                    // segments throws here. For example, with electrode channels 1–4 and segments
                    // 1 and 2, segments 3 and 4 are added with channels labelled "3" and "4".
                    InfoChannel chan = segments.Values.First().SourceChannels.Values.First().Copy();
                    chan.ID = el.ChannelID;
                    chan.Label = el.ChannelID.ToString();
                    s.SourceChannels.Add(el.ChannelID, chan);
                    segments.Add(el.ChannelID, s);
                }
            }
            return analysisInfoStream;
        }

        protected override long GetRecordingDuration(ExperimentIdentifier exp, string fileName)
        {
            // For .c2a files, sums Duration over every recording header: headers of 1000 and 500
            // give 1500. Other files fall back to the base calculation.
            if (fileName.EndsWith("c2a"))
            {
                RawDataFileIO.Reader c2aReader = new RawDataFileIO.Reader();
                c2aReader.Magic = "Cardio2D";
                c2aReader.FileOpen(fileName);
                Int64 duration = 0;
                foreach (RawDataFileIO.RecordingHeader h in c2aReader.RecordingHdr.Values)
                {
                    duration += h.Duration;
                }
                c2aReader.FileClose();

                return duration;
            }
            return base.GetRecordingDuration(exp, fileName);
        }
    }
}
