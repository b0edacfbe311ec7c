/*
 * Writes a cutout file (".mwc") holding one recording per experiment in the settings collection.
 * Write opens a Writer and writes a file header. For each experiment it then builds the stream
 * descriptions with MakeStreams, reading either an existing cutout file or the raw data file. Next
 * it writes a recording header listing the cutout segment stream and the phase and dose event
 * streams, followed by the events, the cutouts and the recording duration. Subclasses supply the
 * cutout stream and data through the three abstract methods, and the per-experiment state they
 * share lives in experimentStreams, readerFileName and doseEventIDs.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using static Branelor.Multiwell.FileIO.EventStreamCreator;

namespace Branelor.Multiwell.FileIO
{
     /// <summary>
     /// Base for writers that copy or derive analyzer cutouts; a subclass decides how cutout
     /// segments are built and written.
     /// </summary>
     public abstract class AnalyzerCutoutWriter
      {
        /// <summary>
        /// Only stores the arguments; no file is touched until Write is called.
        /// </summary>
        public AnalyzerCutoutWriter(ResultsCompound results, AnalyzerSettingsCollection settings, string recordingType)
        {
          this.results = results;
          this.settings = settings;
          this.recordingType = recordingType;
        }

        /// <summary>
        /// The settings must hold at least one experiment: with none, MakeMeaName treats the empty
        /// set as a single plate and First() throws. Every settings value must also be a
        /// MultiwellSettings, or the casts in MakeMeaName throw.
        /// </summary>
        public void Write(string mwaFileName)
        {
          // A fresh Writer is created on each call, so a writer instance can be reused for several
          // Write calls.
          this.experimentWriter = new AnalyzerCutoutWriter.ExperimentWriter();
          this.experimentWriter.Path = MakeFileName(mwaFileName);
          this.experimentWriter.Writer.Open(this.experimentWriter.Path);
          FileHeader header = MakeFileHeader();
          this.experimentWriter.Writer.WriteFileHdr(header);

          // Recording IDs run 0, 1, 2, … in the enumeration order of settings.Keys, one per
          // experiment.
          int recordingID = 0;
          foreach (ExperimentIdentifier e in this.settings.Keys)
          {
            // Must run before the recording header is built, because the header lists the streams
            // created here. It also sets readerFileName, which the event transfer and duration
            // steps below depend on.
            MakeStreams(e);
            this.experimentWriter.RecordingID = recordingID;
            RecordingHeader rHeader = MakeRecordingHeader(e, recordingID);
            this.experimentWriter.Writer.WriteRecordingHdr(rHeader);

            // Binary sources copy their phase and dose events from the source file, while MPA
            // sources get events synthesized from the dilution series. Any other source writes no
            // events.
            if (this.settings[e].RawDataSource == AnalyzerSettings.enDataSource.Binary)
            {
              TransferEventInformation(e, this.experimentStreams[e].PhaseEventStream, this.readerFileName);
              TransferEventInformation(e, this.experimentStreams[e].DoseEventStream, this.readerFileName);
            }
            else if (this.settings[e].RawDataSource == AnalyzerSettings.enDataSource.MPA)
            {
              CreateDoseEvents(e);
            }

            WriteCutouts(e, this.experimentWriter.Writer, this.experimentStreams[e].CutoutStream.Stream);
            // Read from the file MakeStreams opened for this experiment, using that file's
            // recording ID.
            long duration = GetRecordingDuration(e, this.readerFileName);
            this.experimentWriter.Writer.FinishRecording(duration);

            // Updated only after every read for this experiment, since MakeStreams,
            // TransferEventInformation and GetRecordingDuration all index the source file with the
            // old CutoutRecordingID.
            this.settings[e].CutoutRecordingID = recordingID;
            // When an older cutout file exists, settings point to its name, because the numbered
            // file is renamed to it below.
            this.settings[e].CutoutFileName = this.fileExists ? this.intendedFileName : this.experimentWriter.Path;

            recordingID++;
          }

          // The writer is closed before any rename, so the file is complete when it is moved.
          this.experimentWriter.Writer.Close();

          try
          {
            // Replacement happens only if the name existed when MakeFileName ran and still exists
            // now; otherwise the numbered file keeps its own name.
            if (this.fileExists && File.Exists(this.intendedFileName))
            {
              Thread.Sleep(1000);
              File.Delete(this.intendedFileName);
              File.Move(this.experimentWriter.Path, this.intendedFileName);
              File.Delete(this.experimentWriter.Path);
            }
          }
          catch (IOException exception)
          {
            // If deleting or moving fails, the message is printed and every experiment is pointed
            // at the numbered file that was actually written.
            Console.WriteLine(exception.Message);
            foreach (ExperimentIdentifier experiment in settings.Keys)
            {
              settings[experiment].CutoutFileName = experimentWriter.Path;
            }
          }
        }

        private readonly string recordingType;
        protected readonly ResultsCompound results;
        protected readonly AnalyzerSettingsCollection settings;
        /// <summary>
        /// Maps a dose key (the control label or "Dose n") to its start and stop event IDs.
        /// CreateDoseEvents needs an entry for every dose or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, System.ValueTuple<int, int>> doseEventIDs = new Dictionary<string, ValueTuple<int, int>>();

        /// <summary>
        /// Both are set by MakeFileName: fileExists tells whether the plain ".mwc" name was taken,
        /// and intendedFileName holds that name.
        /// </summary>
        private bool fileExists;
        private string intendedFileName;
        /// <summary>
        /// Source file last opened by MakeStreamsMultiwell; it is used for event transfer and
        /// duration of the current experiment.
        /// </summary>
        protected string readerFileName;


        /// <summary>
        /// Stream descriptions for one experiment, taken from the source file or built by a
        /// subclass.
        /// </summary>
        protected class ExperimentStreams
        {
          public InfoStreamEvent PhaseEventStream { get; set; }
          public InfoStreamEvent DoseEventStream { get; set; }
          public InfoStreamSegment CutoutStream { get; set; }
        }

        /// <summary>
        /// Bundles the output Writer with the path it writes to.
        /// </summary>
        private class ExperimentWriter
        {
          public ExperimentWriter()
          {
            this.Writer = new Writer();
            this.Writer.Magic = "Multiwell";
          }

          public int RecordingID { get; set; }

          public string Path { get; set; }

          public Writer Writer { get; set; }
        }

        /// <summary>
        /// Rebuilt entry per experiment on each Write through MakeStreams.
        /// </summary>
        protected Dictionary<ExperimentIdentifier, ExperimentStreams> experimentStreams = new Dictionary<ExperimentIdentifier, ExperimentStreams>();
        private ExperimentWriter experimentWriter;

        /// <summary>
        /// Called only when no cutout file exists and the raw data file does; it receives the
        /// opened raw data reader.
        /// </summary>
        protected abstract 
            InfoStreamSegment MakeNewCutoutStream(ExperimentIdentifier exp, Reader reader);

        /// <summary>
        /// Called for both sources after the event streams are located and before the source reader
        /// is closed.
        /// </summary>
        protected abstract void MakeCutoutStream(ExperimentIdentifier exp, InfoStreamSegment stream);

        /// <summary>
        /// Receives the Guid of the cutout stream so written segments match the stream declared in
        /// the recording header.
        /// </summary>
        protected abstract  void WriteCutouts(ExperimentIdentifier exp, Writer writer, Guid stream);

        /// <summary>
        /// Maps "x.mwa" to "x.mwc". If that exists, picks the first free "x_1.mwc", "x_2.mwc", …
        /// and remembers the original as the name to replace. Only the extension is changed,
        /// whatever its case.
        /// </summary>
        private string MakeFileName(string mwaFileName)
        {
          string fileName = System.IO.Path.ChangeExtension(mwaFileName, ".mwc");
          if (File.Exists(fileName))
          {
            this.fileExists = true;
            this.intendedFileName = fileName;

            string newName = fileName.Remove(fileName.Length - 4);
            newName += "_";
            int number = 1;
            while (File.Exists(newName + number + ".mwc"))
            {
              number++;
            }

            fileName = newName + number + ".mwc";
          }
          else
          {
            // Reset explicitly so a previous Write on the same instance cannot leave a stale
            // rename pending.
            this.fileExists = false;
          }

          return fileName;
        }

        private FileHeader MakeFileHeader()
        {
          FileHeader header = new FileHeader();
          header.Date = DateTime.Now;
          // Ticks are stored alongside the date so the header keeps full timestamp precision.
          header.DateTicks = header.Date.Ticks;
          header.Magic = "Multiwell";
          header.Guid = Guid.NewGuid();
          MakeMeaName(header);
          // GetEntryAssembly returns null when there is no managed entry point; the program name
          // and version then stay unset.
          Assembly entryAssembly = Assembly.GetEntryAssembly();

          if (entryAssembly != null)
          {
            header.ProgramName = entryAssembly.GetName().Name;
            header.ProgramVersion = entryAssembly.GetName().Version.ToString();
          }

          return header;
        }

        private void MakeMeaName(FileHeader fHeader)
        {
          List<InfoPlate.enPlateLayout> plateLayouts = this.settings.Values.Select(x => ((MultiwellSettings)x).Plate.PlateLayout).ToList();
          // One plate layout counts as a single plate. For example, two experiments that are both
          // on the same layout take their names from the first experiment's plate, while mixed
          // layouts are written as "multiple".
          bool singlePlateExperiment = (this.settings.Count == 1) || plateLayouts.All(x => x == plateLayouts[0]);
          if (singlePlateExperiment)
          {
            InfoPlate plate = ((MultiwellSettings)this.settings.First().Value).Plate;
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

        private RecordingHeader MakeRecordingHeader(ExperimentIdentifier exp, int recordingID)
        {
          RecordingHeader rHeader = new RecordingHeader();
          rHeader.Label = this.settings[exp].ExperimentName;
          rHeader.Comment = "";
          rHeader.RecordingType = recordingType;
          rHeader.RecordingID = recordingID;
          // Left at zero here; the real duration is passed to FinishRecording after the cutouts
          // are written.
          rHeader.TimeStamp = 0;
          rHeader.Duration = 0;

          AddSegmentStreamsToHeader(rHeader, exp);
          AddEventStreamsToHeader(rHeader, exp);

          return rHeader;
        }

        private void AddSegmentStreamsToHeader(RecordingHeader rHeader, ExperimentIdentifier exp)
        {
          InfoStreamSegment stream = this.experimentStreams[exp].CutoutStream;
          rHeader.AddSegmentStream(stream.Stream, stream.SourceStream, stream.DataSubType, stream.Label);

          // Only segments of wells listed for this experiment are declared, grouped well by well
          // in the order of Wells.
          foreach (WellIdentifier well in this.settings[exp].Wells)
          {
            foreach (InfoSegment segment in stream.Entities.GetItems(well.ID))
            {
              rHeader.AddSegmentStreamEntity(stream.Stream, segment);
            }
          }
        }

        private void AddEventStreamsToHeader(RecordingHeader rHeader, ExperimentIdentifier exp)
        {
          // The phase stream is declared before the dose stream. Both must have been found by
          // MakeStreamsMultiwell; a missing one is null and fails here.
          foreach (InfoStreamEvent stream in new InfoStreamEvent[] { this.experimentStreams[exp].PhaseEventStream, this.experimentStreams[exp].DoseEventStream })
          {
            rHeader.AddEventStream(stream.Stream, stream.SourceStream, stream.DataSubType, stream.Label);
            foreach (InfoEvent info in stream.Entities.GetItems().Values)
            {
              rHeader.AddEventStreamEntity(stream.Stream, info);
            }
          }
        }

        /// <summary>
        /// The base always replaces this experiment's entry with an empty one before filling it, so
        /// nothing from an earlier Write remains.
        /// </summary>
        protected virtual void MakeStreams(ExperimentIdentifier exp)
        {
            this.experimentStreams[exp] = new ExperimentStreams();
            MakeStreamsMultiwell(exp);
        }

        protected void MakeStreamsMultiwell(ExperimentIdentifier exp)
        {
          Reader reader = new Reader();
          reader.Magic = "Multiwell";
          // An existing cutout file takes precedence over the raw data file; with neither present
          // the method throws.
          if (File.Exists(this.settings[exp].CutoutFileName))
          {
            this.readerFileName = this.settings[exp].CutoutFileName;
            reader.FileOpen(this.settings[exp].CutoutFileName);
            // Takes the first segment stream of the recording numbered CutoutRecordingID.
            this.experimentStreams[exp].CutoutStream = reader.RecordingHdr[this.settings[exp].CutoutRecordingID].SegmentStreams.Values.First();
          }
          else if (File.Exists(this.settings[exp].RawDataFileName))
          {
            this.readerFileName = this.settings[exp].RawDataFileName; ;
            reader.FileOpen(this.settings[exp].RawDataFileName);

            this.experimentStreams[exp].CutoutStream = MakeNewCutoutStream(exp, reader);
          }
          else
          {
            throw new FileNotFoundException("Neither the cutout nor the raw data file could be found!");
          }

          // Event streams come from the recording numbered CutoutRecordingID in either source.
          // They are matched by label prefix, and if several match, the last one enumerated wins.
          foreach (KeyValuePair<Guid, InfoStreamEvent> pair in reader.RecordingHdr[this.settings[exp].CutoutRecordingID].EventStreams)
          {
            if (pair.Value.Label.StartsWith("Experiment State Changes"))
            {
              this.experimentStreams[exp].PhaseEventStream = pair.Value;
            }
            else if (pair.Value.Label.StartsWith("Applied Dilution Series"))
            {
              this.experimentStreams[exp].DoseEventStream = pair.Value;
            }
          }

          MakeCutoutStream(exp, this.experimentStreams[exp].CutoutStream);
          // The reader is closed only after the subclass hook, so streams returned from the header
          // are all gathered first.
          reader.FileClose();
        }

        private void TransferEventInformation(ExperimentIdentifier exp, InfoStreamEvent stream, string fileName)
        {
          // A missing source file is skipped silently, and the stream then gets no events.
          if (File.Exists(fileName))
          {
            Reader reader = new Reader();
            reader.Magic = "Multiwell";
            reader.FileOpen(fileName);
            foreach (var info in stream.Entities.GetItems())
            {
              // Each entity's events are copied unchanged, with ID, timestamp, duration and info,
              // into the same stream Guid of the new file.
              foreach (var e in reader.GetEvents<long>(this.settings[exp].CutoutRecordingID, stream.Stream, info.Value.ID))
              {
                this.experimentWriter.Writer.WriteEvent<long>(stream.Stream, e.EventID, e.TimeStamp, e.Duration, e.Info, 8);
              }
            }

            reader.FileClose();
          }
        }

        private void CreateDoseEvents(ExperimentIdentifier exp)
        {
            // Only the first compound's dilution series is used to build events.
            DilutionSeries doses = ((MultiwellSettings)settings[exp]).ExperimentSettings.Compounds[0].DilutionSeries;
            foreach (InfoDose dose in doses)
            {
                // The key uses the dose's position in the whole series. With the control first,
                // the next two doses become "Dose 1" and "Dose 2".
                string doseIDString = (dose.Label == DilutionSeries.ControlLabel) ? DilutionSeries.ControlLabel : "Dose " + doses.IndexOf(dose);

                // Write dose start event
                this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].DoseEventStream.Stream,
                  this.doseEventIDs[doseIDString].Item1, dose.From, 0, new long[0], 8);

                // Write dose stop event
                this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].DoseEventStream.Stream,
                  this.doseEventIDs[doseIDString].Item2, dose.To, 0, new long[0], 8);

                // Each dose gets six phase events: the control uses ControlStart and ControlStop,
                // and other doses use TestStart and TestStop. Recording and analysis start and
                // stop events are nested inside, with the start events at dose.From and the stop
                // events at dose.To.
                if (dose.Label == DilutionSeries.ControlLabel)
                {
                    // GetExperimentStateID comes from EventStreamCreator through the static
                    // import.
                    int stateID = GetExperimentStateID(enExperimentStateChange.ControlStart);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.From, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingStart);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.From, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStart);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.From, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStop);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.To, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingStop);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.To, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.ControlStop);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.To, 0, new long[0], 8);
                }
                else
                {
                    int stateID = GetExperimentStateID(enExperimentStateChange.TestStart);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.From, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingStart);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.From, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStart);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.From, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStop);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.To, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.RecordingStop);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.To, 0, new long[0], 8);

                    stateID = GetExperimentStateID(enExperimentStateChange.TestStop);
                    this.experimentWriter.Writer.WriteEvent<long>(this.experimentStreams[exp].PhaseEventStream.Stream,
                      stateID, dose.To, 0, new long[0], 8);
                }
            }
        }

        /// <summary>
        /// Reopens the source file and reads the duration of the recording it was copied from.
        /// Subclasses may override this.
        /// </summary>
        protected virtual long GetRecordingDuration(ExperimentIdentifier exp, string fileName)
        {
          Reader reader = new Reader();
          reader.Magic = "Multiwell";
          reader.FileOpen(fileName);
          long duration = reader.RecordingHdr[this.settings[exp].CutoutRecordingID].Duration;
          reader.FileClose();
          return duration;
        }
      }
    }
