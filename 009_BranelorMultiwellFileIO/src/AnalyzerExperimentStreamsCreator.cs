/*
 * Builds a RecordingInfo for one experiment by finding a source file on disk and deriving its
 * streams from it. MakeRecordingInfo prefers the first existing raw data file and falls back to
 * the first existing cutout file. Each choice then branches to a Multiwell or a Cardio 2D reader,
 * which builds or reloads the cutout and triggered-cutout segment streams through the supplied
 * writers and sets the duration. Event streams come either from the Multiwell file's own labelled
 * streams or, for Cardio 2D, from pseudo streams built from the dilution series. Multiwell readers
 * are left open and handed over as info.EventReader, while Cardio 2D readers are closed before
 * their method returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;

namespace Branelor.Multiwell.FileIO
{
    internal class AnalyzerExperimentStreamsCreator
    {
        /// <summary>
        /// Indexed by ExperimentIdentifier to reach the experiment's file names, data source,
        /// cutout recording ID, plate, wells and compounds.
        /// </summary>
        private readonly AnalyzerSettingsCollection settings;

        public AnalyzerExperimentStreamsCreator(AnalyzerSettingsCollection settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Retrieves available data and event streams and informations
        /// </summary>
        /// <param name="exp">Required experiment </param>
        public RecordingInfo MakeRecordingInfo(ExperimentIdentifier exp, AnalyzerCutoutFileWriter.CutoutFileStreamWriters writers)
        {
            // Any data source other than Multiwell takes the Cardio 2D path when a raw data file is
            // found.
            bool fromRawFile = settings[exp].RawDataSource == AnalyzerSettings.enDataSource.Multiwell;
            // Decided from the first listed cutout name only, before any existence check: a name
            // ending in .mwc means Multiwell. With no cutout names at all, the null result falls
            // back to true.
            bool fromMultiwellCutoutFile = settings[exp].FileNameInfos.GetCutoutFileNames().FirstOrDefault()?.EndsWith(".mwc") ?? true;

            RecordingInfo info = new RecordingInfo();
            Dictionary<Guid, InfoStreamEvent> evtStreams;

            // Make info from raw data file
            foreach (string fileName in settings[exp].FileNameInfos.GetRawDataFileNames())
            {
                if (!File.Exists(fileName))
                    continue;

                // Must be set before the Make calls, because each of them opens
                // info.SourceFileName rather than taking the name as an argument.
                info.SourceFileName = fileName;

                if (fromRawFile)
                {
                    evtStreams = MakeInfoFromMultiwellRawDataFile(exp, writers, info);
                    MakeEventStreamsFromMultiwellFile(evtStreams, info);
                }
                else
                {
                    // Only the first compound's dilution series is used; it feeds both the Cardio
                    // 2D reader and the pseudo dose and phase streams.
                    DilutionSeries series = settings[exp].ExperimentSettings.Compounds[0].DilutionSeries;
                    MakeInfoFromCardio2DRawDataFile(exp, writers, series, info);
                    MakeEventStreamsFromCardio2DFile(writers, info, series);
                }

                break;
            }

            // Make info from cutout file
            if (string.IsNullOrEmpty(info.SourceFileName))
            {
                foreach (string fileName in settings[exp].FileNameInfos.GetCutoutFileNames())
                {
                    if (!File.Exists(fileName))
                        continue;

                    info.SourceFileName = fileName;

                    if (fromMultiwellCutoutFile)
                    {
                        evtStreams = MakeInfoFromMultiwellCutoutFile(exp, writers, info);
                        MakeEventStreamsFromMultiwellFile(evtStreams, info);
                    }
                    else
                    {
                        DilutionSeries series = settings[exp].ExperimentSettings.Compounds[0].DilutionSeries;
                        MakeInfoFromCardio2DCutoutFile(exp, writers, info);
                        MakeEventStreamsFromCardio2DFile(writers, info, series);
                    }

                    break;
                }
            }

            // SourceFileName is still empty here only when no raw data or cutout file listed for
            // the experiment exists on disk.
            if (String.IsNullOrEmpty(info.SourceFileName))
            {
                throw new FileNotFoundException("Neither a cutout file nor a raw data file could be found!");
            }

            return info;
        }

        /// <summary>
        /// Picks the phase and dose streams by label prefix and ignores all others. If several
        /// streams share a prefix, the last one enumerated wins; if none match, the property keeps
        /// its previous value.
        /// </summary>
        private static void MakeEventStreamsFromMultiwellFile(Dictionary<Guid, InfoStreamEvent> evtStreams, RecordingInfo info)
        {
            foreach (var kvp in evtStreams)
            {
                if (kvp.Value.Label.StartsWith("Experiment State Changes"))
                {
                    info.PhaseEventStream = kvp.Value;
                }
                else if (kvp.Value.Label.StartsWith("Applied Dilution Series"))
                {
                    info.DoseEventStream = kvp.Value;
                }
            }
        }

        private Dictionary<Guid, InfoStreamEvent> MakeInfoFromMultiwellCutoutFile(ExperimentIdentifier exp, AnalyzerCutoutFileWriter.CutoutFileStreamWriters writers, RecordingInfo info)
        {
            SegmentFileReader reader = new SegmentFileReader();
            reader.FileOpen(info.SourceFileName);

            // Multiwell cutout files are read with int as the type argument, while the Cardio 2D
            // cutout path uses long.
            InfoStreamSegment stream = writers.CutoutStreamWriter.GetStreamFromCutoutFile<int>(exp, reader);
            if (stream != null)
            {
                info.CutoutStream = stream;
            }
            // Called even when no stream came back, in which case the CutoutStream already on info
            // (null on a fresh RecordingInfo) is passed.
            writers.CutoutStreamWriter.UpdateStreamInfo(exp, info.CutoutStream);

            // cutout file from cardio 2D does not have a second data stream and does not store triggered cutouts
            stream = writers.TriggeredCutoutStreamWriter
                                ?.GetStreamFromCutoutFile<int>(exp, reader);
            // The triggered stream is kept only when a triggered writer exists and its stream has
            // at least one entity; otherwise TriggeredCutoutStream stays unset.
            if (stream is { Entities.Count: > 0 })
            {
                info.TriggeredCutoutStream = stream;
                writers.TriggeredCutoutStreamWriter
                       ?.UpdateStreamInfo(exp, info.TriggeredCutoutStream);
            }

            // The reader is not closed here; it stays open and is handed to the caller through
            // info.
            info.EventReader = reader;

            Dictionary<Guid, InfoStreamEvent> evtStreams =
                reader.RecordingHdr[settings[exp].CutoutRecordingID].EventStreams;
            info.Duration = reader.RecordingHdr[settings[exp].CutoutRecordingID].Duration;


            return evtStreams;
        }

        private Dictionary<Guid, InfoStreamEvent> MakeInfoFromMultiwellRawDataFile(
            ExperimentIdentifier exp,
            AnalyzerCutoutFileWriter.CutoutFileStreamWriters writers,
            RecordingInfo info)
        {
            AnalogFileReader reader = new AnalogFileReader();
            reader.FileOpen(info.SourceFileName);

            InfoStreamSegment stream = writers.CutoutStreamWriter.MakeNewStreamFromRawDataFile(exp, reader);
            if (stream != null)
            {
                info.CutoutStream = stream;
            }
            writers.CutoutStreamWriter.UpdateStreamInfo(exp, info.CutoutStream);

            // Cardio 2D does not store triggered cutouts
            stream = writers.TriggeredCutoutStreamWriter
                                ?.MakeNewStreamFromRawDataFile(exp, reader);
            if (stream is { Entities.Count: > 0 })
            {
                info.TriggeredCutoutStream = stream;
                writers.TriggeredCutoutStreamWriter
                       ?.UpdateStreamInfo(exp, info.TriggeredCutoutStream);
            }

            info.EventReader = reader;

            Dictionary<Guid, InfoStreamEvent> evtStreams = reader.GetEventStreams();
            // Duration is taken from the first recording header only, unlike the Cardio 2D paths,
            // which sum all recordings.
            info.Duration = reader.RecordingHeader[0].Duration;

            return evtStreams;
        }

        private static void MakeEventStreamsFromCardio2DFile(AnalyzerCutoutFileWriter.CutoutFileStreamWriters writers, RecordingInfo info, DilutionSeries series)
        {
            // create pseudo dose stream for cardio2d
            if (writers.DoseEventStreamWriter is DoseEventStreamWriter doseEventStreamWriter)
            {
                // Only a writer of the concrete DoseEventStreamWriter type produces the dose
                // stream and its start/stop IDs; with any other writer or none, both stay unset.
                info.DoseEventStream = doseEventStreamWriter.MakeNewStream(series);
                info.DoseStartStopEvents = doseEventStreamWriter.DoseStartStopIDs;
            }

            // create pseudo phase stream for cardio2d
            if (writers.PhaseEventStreamWriter != null)
            {
                // Skipped when no phase writer is configured, leaving PhaseEventStream unset.
                info.PhaseEventStream = writers.PhaseEventStreamWriter.MakeNewStream(series);
            }
        }

        private void MakeInfoFromCardio2DCutoutFile(
            ExperimentIdentifier exp,
            AnalyzerCutoutFileWriter.CutoutFileStreamWriters writers,
            RecordingInfo info)
        {
            SegmentFileReaderCardio2D reader = new SegmentFileReaderCardio2D();
            AverageReaderCardio2D averageReader = new AverageReaderCardio2D(reader);
            // The file is opened through the averaging wrapper, and the recording ID is set on the
            // inner reader after opening but before any stream is read.
            averageReader.FileOpen(info.SourceFileName);
            reader.RecordingID = settings[exp].CutoutRecordingID;

            InfoStreamSegment stream = writers.CutoutStreamWriter.GetStreamFromCutoutFile<long>(exp, reader);
            if (stream != null)
            {
                info.CutoutStream = stream;
            }
            writers.CutoutStreamWriter.UpdateStreamInfo(exp, info.CutoutStream);

            // cutout file from cardio 2D does not have a second data stream and does not store triggered cutouts
            stream = writers.TriggeredCutoutStreamWriter
                                ?.GetStreamFromCutoutFile<long>(exp, reader);
            if (stream is { Entities.Count: > 0 })
            {
                info.TriggeredCutoutStream = stream;
                writers.TriggeredCutoutStreamWriter
                       ?.UpdateStreamInfo(exp, info.TriggeredCutoutStream);
            }

            // Duration sums every recording in the file: for example, recordings of 10 and 15 give
            // 25.
            info.Duration = reader.RecordingHdr.Values.Sum(x => x.Duration);

            // No EventReader is set on this path, so info.EventReader remains whatever it was
            // (null on a fresh RecordingInfo).
            averageReader.FileClose();
        }

        private void MakeInfoFromCardio2DRawDataFile(
            ExperimentIdentifier exp,
            AnalyzerCutoutFileWriter.CutoutFileStreamWriters writers,
            DilutionSeries series,
            RecordingInfo info)
        {
            // The reader is bound to the plate well whose ID matches the experiment's first
            // selected well, together with the dilution series.
            AnalogFileReaderCardio2D reader = new AnalogFileReaderCardio2D(settings[exp].Plate.Wells[settings[exp].Wells[0].ID], series);
            reader.FileOpen(info.SourceFileName);

            InfoStreamSegment stream = writers.CutoutStreamWriter.MakeNewStreamFromRawDataFile(exp, reader);
            if (stream != null)
            {
                info.CutoutStream = stream;
            }
            writers.CutoutStreamWriter.UpdateStreamInfo(exp, info.CutoutStream);

            // Cardio 2D does not store triggered cutouts
            stream = writers.TriggeredCutoutStreamWriter
                                ?.MakeNewStreamFromRawDataFile(exp, reader);
            if (stream is { Entities.Count: > 0 })
            {
                info.TriggeredCutoutStream = stream;
                writers.TriggeredCutoutStreamWriter
                       ?.UpdateStreamInfo(exp, info.TriggeredCutoutStream);
            }

            // As with the Cardio 2D cutout file, durations of all recordings are summed rather
            // than taken from one header.
            info.Duration = reader.RecordingHeader.Values.Sum(x => x.Duration);

            reader.FileClose();
        }
    }
}
