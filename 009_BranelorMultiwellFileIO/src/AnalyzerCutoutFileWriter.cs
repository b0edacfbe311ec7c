/*
 * Writes one analyzer output file that holds one recording per experiment in the settings
 * collection. Write first writes a file header. For each experiment it then gets a RecordingInfo
 * from the streams creator, points the shared stream writers at that recording's streams, and
 * writes the recording header, then the events, then the cutouts. Events are copied from the raw
 * file for Multiwell sources or generated from a dilution series for Cardio2D. It then finishes
 * the recording and stores the recording ID and the file name back into the settings. The same
 * four stream writers serve every recording, so their streams must be reassigned before each one
 * is written. After closing, if the writer reports that the target file already exists, the new
 * file replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.IO;
using Branelor.DataStream;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;

namespace Branelor.Multiwell.FileIO
{
    public class AnalyzerCutoutFileWriter
    {
        private readonly AnalyzerSettingsCollection settings;
        private readonly CutoutFileStreamWriters streamWriters;

        /// <summary>
        /// Bundle of writers, any of which may be null; every use in this class checks for null
        /// first, so a missing writer simply contributes no stream, events or cutouts.
        /// </summary>
        public class CutoutFileStreamWriters
        {
            public ICutoutStreamWriter CutoutStreamWriter { get; set; }
            public ICutoutStreamWriter TriggeredCutoutStreamWriter { get; set; }
            public IEventStreamWriter DoseEventStreamWriter { get; set; }
            public IEventStreamWriter PhaseEventStreamWriter { get; set; }
        }

        private readonly string recordingType;
        /// <summary>
        /// Built from the same settings; it produces the RecordingInfo for each experiment, given
        /// the stream writers.
        /// </summary>
        private AnalyzerExperimentStreamsCreator streamsCreator;

        public AnalyzerCutoutFileWriter(AnalyzerSettingsCollection settings, CutoutFileStreamWriters streamWriters)
        {
            this.settings = settings;
            this.streamWriters = streamWriters;

            // The recording type is fixed per writer from the application setting: Cardio gives
            // "Averages", anything else gives "Cutouts".
            recordingType = settings.Application == MultiwellSettings.enApplication.Cardio ? "Averages" : "Cutouts";
            streamsCreator = new AnalyzerExperimentStreamsCreator(settings);
        }

        public void Write(IExperimentWriter experimentWriter)
        {
            // The file header is written once, before any recording header.
            FileHeader fHeader = MakeFileHeader();

            experimentWriter.WriteFileHeader(fHeader);

            // Recording IDs count from 0 in the order of settings.Keys; for example, the third
            // experiment gets 2. The same value goes to the writer, the recording header and
            // CutoutRecordingID, so the recording can be located again when the file is read back.
            int id = 0;
            foreach (ExperimentIdentifier exp in settings.Keys)
            {
                RecordingInfo streams = streamsCreator.MakeRecordingInfo(exp, streamWriters);
                // Must come before the header and any writing; otherwise the writers' Stream
                // properties would still hold the previous experiment's streams.
                SetStreamsToWriters(streams);

                experimentWriter.RecordingID = id;

                RecordingHeader rHeader = MakeRecordingHeader(exp, id, streams);
                experimentWriter.WriteRecordingHeader(rHeader);

                // Multiwell sources copy phase events and then dose events from the raw file, then
                // close the event reader. Cardio2D sources generate events instead. Any other
                // source writes no events.
                if (settings[exp].RawDataSource == Settings.AnalyzerSettings.enDataSource.Multiwell)
                {
                    streamWriters.PhaseEventStreamWriter?.TransferEventsFromFile(streams, experimentWriter);
                    streamWriters.DoseEventStreamWriter?.TransferEventsFromFile(streams, experimentWriter);
                    streams.EventReader.FileClose();
                }
                else if (settings[exp].RawDataSource == Settings.AnalyzerSettings.enDataSource.Cardio2D)
                {
                    CreateDoseEvents(exp, streams, experimentWriter);
                }

                WriteCutouts(exp, experimentWriter);

                // The real duration comes from the RecordingInfo; the recording header was written
                // with Duration 0.
                long duration = streams.Duration;
                experimentWriter.FinishRecording(duration);

                settings[exp].CutoutRecordingID = id;
                // When the target already existed, the data sits at Path but is moved to
                // IntendedFileName below, so the final name is recorded here in advance.
                settings[exp].FileNameInfos.SetCutoutFileNames(experimentWriter.FileExists ? experimentWriter.IntendedFileName : experimentWriter.Path);

                id++;
            }

            // Closed before the rename so the written file is no longer held open.
            experimentWriter.Close();
            try
            {
                // Both checks are needed: the writer must have flagged an existing target, and
                // that target must still be on disk.
                if (experimentWriter.FileExists && File.Exists(experimentWriter.IntendedFileName))
                {
                    // NOTE/IMPORTANT: Using these File methods to rename the existing test result due to the issue
                    //     that the FileSystem.MoveFile method does not copy owner information which leads to file
                    //     permission issues for the certain group! Sometimes a retry after sleep is needed!
                    Thread.Sleep(1000);     // Wait a little to be sure that the file handle is closed.
                    // The old file is removed first because the two-argument File.Move throws when
                    // the destination exists.
                    File.Delete(experimentWriter.IntendedFileName);
                    File.Move(experimentWriter.Path, experimentWriter.IntendedFileName);
                    File.Delete(experimentWriter.Path);
                }
            }
            catch (IOException e)
            {
                // If any step of the rename fails, every experiment's cutout file name is reset to
                // Path, where the data was written.
                Console.WriteLine(e.Message);
                foreach (ExperimentIdentifier exp in settings.Keys)
                {
                    settings[exp].FileNameInfos.SetCutoutFileNames(experimentWriter.Path);
                }
            }
        }

        /// <summary>
        /// Assigns this recording's streams to each non-null writer; a stream taken from the
        /// RecordingInfo may itself be null.
        /// </summary>
        private void SetStreamsToWriters(RecordingInfo info)
        {
            if (streamWriters.DoseEventStreamWriter != null) { streamWriters.DoseEventStreamWriter.Stream = info.DoseEventStream; }
            if (streamWriters.PhaseEventStreamWriter != null) { streamWriters.PhaseEventStreamWriter.Stream = info.PhaseEventStream; }
            if (streamWriters.CutoutStreamWriter != null) { streamWriters.CutoutStreamWriter.Stream = info.CutoutStream; }
            if (streamWriters.TriggeredCutoutStreamWriter != null) { streamWriters.TriggeredCutoutStreamWriter.Stream = info.TriggeredCutoutStream; }
        }

        /// <summary>
        /// Each call stamps the local time, its ticks and a fresh Guid. Program name and version
        /// come from the entry assembly and stay unset when GetEntryAssembly returns null.
        /// </summary>
        private FileHeader MakeFileHeader()
        {
            FileHeader fHeader = new FileHeader();

            fHeader.Date = DateTime.Now;
            fHeader.DateTicks = fHeader.Date.Ticks;
            fHeader.Magic = "Multiwell";
            fHeader.Guid = Guid.NewGuid();

            MakeMeaName(fHeader);

            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                fHeader.ProgramName = assembly.GetName().Name;
                fHeader.ProgramVersion = assembly.GetName().Version.ToString();
            }

            return fHeader;
        }

        /// <summary>
        /// If all experiments share one plate layout, the MEA layout and name come from the first
        /// experiment's plate and the serial number is "undefined". Otherwise all three fields are
        /// "multiple"; for example, mixing two layouts gives "multiple" everywhere.
        /// </summary>
        private void MakeMeaName(FileHeader fHeader)
        {
            List<GalmeNex.InfoPlate.enPlateLayout> plateLayouts =
                (from x in settings.Values select x.Plate.PlateLayout).ToList();

            if ((settings.Count == 1) || (plateLayouts.All(x => x == plateLayouts[0])))
            {
                GalmeNex.InfoPlate plate = settings.First().Value.Plate;

                fHeader.MeaLayout = plate.PlateLayout.ToString();
                fHeader.MeaSN = "undefined";
                fHeader.MeaName = plate.GetMeaName();
            }
            else
            {
                fHeader.MeaLayout = "multiple";
                fHeader.MeaName = "multiple";
                fHeader.MeaSN = "multiple";
            }
        }

        private RecordingHeader MakeRecordingHeader(ExperimentIdentifier exp, int recordingID, RecordingInfo streams)
        {
            // TimeStamp and Duration start at 0 here; the duration is supplied later through
            // FinishRecording.
            RecordingHeader rHeader = new RecordingHeader();

            rHeader.Label = settings[exp].FileNameInfos.ExperimentName;
            rHeader.Comment = "";
            rHeader.RecordingType = recordingType;
            rHeader.RecordingID = recordingID;
            rHeader.TimeStamp = 0;
            rHeader.Duration = 0;

            AddSegmentStreamsToHeader(rHeader, exp, streams);
            AddEventStreamsToHeader(rHeader, streams);

            return rHeader;
        }

        private void AddSegmentStreamsToHeader(RecordingHeader rHeader, ExperimentIdentifier exp, RecordingInfo expStreams)
        {
            // The cutout stream comes before the triggered cutout stream; null streams are left
            // out of the header.
            foreach (InfoStreamSegment stream in new[] {expStreams.CutoutStream, expStreams.TriggeredCutoutStream})
            {
                if (stream != null)
                {
                    AddSegmentStreamToHeader(rHeader, exp, stream);
                }
            }
        }

        private void AddSegmentStreamToHeader(RecordingHeader rHeader, ExperimentIdentifier exp, InfoStreamSegment stream)
        {
            rHeader.AddSegmentStream(stream.Stream, stream.SourceStream, stream.DataSubType, stream.Label);

            // Entities are listed well by well in the order of the experiment's Wells, so only
            // segments returned for those wells' IDs appear in the header.
            foreach (WellIdentifier well in settings[exp].Wells)
            {
                foreach (InfoSegment segment in stream.Entities.GetItems(well.ID))
                {
                    rHeader.AddSegmentStreamEntity(stream.Stream, segment);
                }
            }
        }

        private void AddEventStreamsToHeader(RecordingHeader rHeader, RecordingInfo streams)
        {
            // The phase event stream comes before the dose event stream; null streams are skipped.
            foreach (InfoStreamEvent stream in new[] {streams.PhaseEventStream, streams.DoseEventStream})
            {
                if (stream != null)
                {
                    AddEventStreamToHeader(rHeader, stream);
                }
            }
        }

        private static void AddEventStreamToHeader(RecordingHeader rHeader, InfoStreamEvent stream)
        {
            rHeader.AddEventStream(stream.Stream, stream.SourceStream, stream.DataSubType, stream.Label);

            // Unlike segment streams, every event entity is listed, without filtering by well.
            foreach (InfoEvent entity in stream.Entities.GetItems().Values)
            {
                rHeader.AddEventStreamEntity(stream.Stream, entity);
            }
        }

        /// <summary>
        /// The events come from the first compound's dilution series, so at least one compound must
        /// exist. Each present writer creates its own events, which are written to that writer's
        /// stream ID.
        /// </summary>
        private void CreateDoseEvents(ExperimentIdentifier exp, RecordingInfo info, IExperimentWriter writer)
        {
            DilutionSeries dilutionSeries = settings[exp].ExperimentSettings.Compounds[0].DilutionSeries;

            if (streamWriters.DoseEventStreamWriter != null)
            {
                EventStreamDoseEvents evts = streamWriters.DoseEventStreamWriter.CreateDoseEvents(dilutionSeries, info);
                WriteDoseEvents(evts, writer, info.DoseEventStream.Stream);
            }
            if (streamWriters.PhaseEventStreamWriter != null)
            {
                EventStreamDoseEvents evts = streamWriters.PhaseEventStreamWriter.CreateDoseEvents(dilutionSeries, info);
                WriteDoseEvents(evts, writer, info.PhaseEventStream.Stream);
            }
        }

        private void WriteDoseEvents(EventStreamDoseEvents evts, IExperimentWriter writer, Guid stream)
        {
            // Each (channel, frame) pair becomes one event on the given stream, grouped by dose
            // key in the dictionary's order.
            foreach (string dose in evts.Keys)
            {
                foreach ((int channel, long frame) in evts[dose])
                {
                    writer.WriteEvent(stream, channel, frame);
                }
            }
        }

        private void WriteCutouts(ExperimentIdentifier exp, IExperimentWriter writer)
        {
            // Cutouts are written before triggered cutouts, each through its writer's currently
            // assigned stream.
            streamWriters.CutoutStreamWriter?.WriteCutouts(exp, writer);
            streamWriters.TriggeredCutoutStreamWriter?.WriteCutouts(exp, writer);
        }
    }
}
