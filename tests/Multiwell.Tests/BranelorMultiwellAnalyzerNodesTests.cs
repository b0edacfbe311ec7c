using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Branelor.DataStream;
using Branelor.Multiwell.AnalyzerNodes;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;
using GalmeNex;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellAnalyzerNodesTests
    {
        /// <summary>
        /// Writes a Screen results file (.mwr) of a plate of two wells, and beside it its recording (.mwd), which
        /// holds the electrodes of well 0 only; returns the results file's name.
        /// </summary>
        private static string WriteScreenFiles(ExperimentIdentifier exp)
        {
            // Two wells of two electrodes each: channels 1 and 2 lie in well 0, channels 0 and 3 in well 1.
            InfoPlate plate = TestPlates.TwoWells();

            string mwr = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mwr");
            var screen = new MultiwellSettings(MultiwellSettings.enApplication.Neuro, false) { Plate = plate };
            var compound = new Compound(0) { CompoundID = "C-1" };
            compound.AddWells(new[] { 0, 1 }, new DilutionSeries(new List<long>(), true, false));
            screen.ExperimentSettings.Compounds.Add(compound);
            var wells = new List<WellIdentifier> { new WellIdentifier(exp.ExperimentGuid, 0), new WellIdentifier(exp.ExperimentGuid, 1) };
            screen.ApplicationSettings.SetExperimentGuid(exp.ExperimentGuid);
            var neuro = ((NeuroSettings)screen.ApplicationSettings).AnalyzerSettings;
            foreach (var well in wells)
            {
                neuro.SpikeDetectorSettings.Add(well, new SpikeDetectorAlgorithmSettings(well.ID, 100, 59605));
                neuro.SpikeAnalyzerSettings.Add(well, new SpikeAnalyzerAlgorithmSettings(well.ID, 100));
                neuro.BurstDetectorSettings.Add(well, new BurstDetectorAlgorithmSettings(well.ID));
                neuro.ChannelSelectionSettings.Add(well, new NeuroOnlineChannelSelectionAlgorithmSettings(well.ID));
            }
            var results = new ResultsCompound(0, -12);
            results.AddDose(DilutionSeries.ControlLabel);
            foreach (var well in wells)
                results.Doses[DilutionSeries.ControlLabel].AddNeuroWell(exp.ExperimentGuid, well.ID, screen.Plate.Wells[well.ID]);
            using (var w = XmlWriter.Create(mwr, new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartElement("MultiwellResults");
                MwrFileInfoIO.Write(w, new MwrFileInfoIO.FileInfo(exp, false, new List<string> { DilutionSeries.ControlLabel }, new List<int> { 0, 1 }));
                w.WriteStartElement("Settings");
                screen.Write(w, true, 0, true);
                w.WriteEndElement();
                w.WriteStartElement("Results");
                results.Write(w, wells, new List<string> { DilutionSeries.ControlLabel });
                w.WriteEndElement();
                w.WriteEndElement();
            }

            // The recording: electrodes of well 0 only, 100 µs apart, one control dose of 10 ms.
            var electrodes = new InfoStreamAnalog { Stream = Guid.NewGuid(), StreamType = enStreamType.Analog, DataSubType = enAnalogSubType.Electrode, Label = "Electrode Data" };
            foreach (int id in new[] { 1, 2 })
                electrodes.Entities.Add(new InfoChannel { ID = id, GroupID = 0, Label = "E" + id, Tick = 100, ConversionFactor = 59605, RawDataType = enRawDataType.Int32_t, Unit = new Unit(enUnit.Volt, -12) });
            var doses = EventStreamCreator.CreateDoseEventStream(compound.DilutionSeries);
            var phases = EventStreamCreator.CreatePhaseEventStream();
            var header = new RecordingHeader();
            header.AnalogStreams.Add(electrodes.Stream, electrodes);
            header.EventStreams.Add(doses.eventStream.Stream, doses.eventStream);
            header.EventStreams.Add(phases.Stream, phases);
            var writer = new Writer { Magic = "Multiwell" };
            writer.Open(Path.ChangeExtension(mwr, ".mwd"));
            writer.WriteFileHdr(new FileHeader());
            writer.WriteRecordingHdr(header);
            foreach (int id in new[] { 1, 2 })
                writer.WriteAnalog(electrodes.Stream, id, 0, Enumerable.Range(0, 100).ToArray(), 4);
            var (start, stop) = doses.doseIds[DilutionSeries.ControlLabel];
            writer.WriteEvent(doses.eventStream.Stream, start, 0, 0, new long[0], 8);
            writer.WriteEvent(doses.eventStream.Stream, stop, 10000, 0, new long[0], 8);
            writer.WriteEvent(phases.Stream, EventStreamCreator.GetExperimentStateID(EventStreamCreator.enExperimentStateChange.RecordingStart), 0, 0, new long[0], 8);
            writer.WriteEvent(phases.Stream, EventStreamCreator.GetExperimentStateID(EventStreamCreator.enExperimentStateChange.RecordingStop), 10000, 0, new long[0], 8);
            writer.FinishRecording(10000);
            writer.Close();
            return mwr;
        }

        /// <summary>
        /// A Screen results file whose recording holds the electrodes of only one of the plate's two
        /// wells: the import node takes tick, conversion factor, exponent and channels of the
        /// experiment from the recording, keeps only the recorded well, and reports the experiment; the raw
        /// data node then takes its first well.
        /// </summary>
        [Fact]
        public void ImportTakesTheDataSourceAndWellsOfTheExperimentFromItsRecording()
        {
            var exp = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            string mwr = WriteScreenFiles(exp);

            var imported = new AnalyzerSettingsCollection();
            var analysis = new ResultsCompound(0, -12);
            var node = new NeuroImportNode(analysis, imported, new CutoutReader(new SegmentFileReader()));
            var reported = new List<ExperimentIdentifier>();
            node.EvtFileImported += (s, e) => reported.Add(e.ExperimentID);
            node.ImportFilesAsync(new[] { mwr }).Wait();
            // As the Analyzer does when the import finishes: the raw data node, with no well before, takes the first one.
            new NeuroRawDataNode(analysis, imported).SetCurrentWell(exp, imported[exp].Wells[0]);
            foreach (var file in new[] { mwr, Path.ChangeExtension(mwr, ".mwd") })
                File.Delete(file);

            Assert.Equal(new[] { exp }, reported);
            Assert.Equal(new[] { 0 }, imported[exp].Wells.Select(x => x.ID));
            Assert.Equal(100, imported[exp].DataSourceSettings.Tick);
            Assert.Equal(59605, imported[exp].DataSourceSettings.ConversionFactor);
            Assert.Equal(-12, imported[exp].DataSourceSettings.SignalExponent);
            Assert.Equal(new[] { 1, 2 }, imported[exp].DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs().OrderBy(x => x));
            // The results of this first import, read straight into the shared compound, are linked to the plate's wells.
            Assert.All(analysis.Doses.Values.SelectMany(d => d.Wells.Values), w => Assert.Equal(w.ID.ID, w.WellInfo?.ID));
        }

        /// <summary>
        /// The LED triggers of a recording are read once for each recording of a multi-recording import: each LED pulse stands once in its LED's list and once in the combined list.
        /// </summary>
        [Fact]
        public void LedTriggersOfARecordingReadTwiceStandOnce()
        {
            string mwr = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mwr");
            var set = new AnalyzerSettings(MultiwellSettings.enApplication.Neuro) { Plate = TestPlates.TwoWells() };
            set.Wells.Add(new WellIdentifier(Guid.NewGuid(), 0));
            set.FileNameInfos.Initialize(mwr, new[] { DilutionSeries.ControlLabel });
            var stimulator = new InfoLedStimulator();
            stimulator.Leds.Add(new InfoLed(0));
            var led = set.ApplicationSettings.LedStimulatorSettings;
            led.Initialize(stimulator);
            led.UseIndependentStimulus = true;
            led.StimulusDefinitionIndependent.Stimuli[0].Enabled = true;
            led.StimulusDefinitionIndependent.ActiveWells[0].Add(0);

            var electrodes = new InfoStreamAnalog { Stream = Guid.NewGuid(), StreamType = enStreamType.Analog, DataSubType = enAnalogSubType.Electrode, Label = "Electrode Data" };
            electrodes.Entities.Add(new InfoChannel { ID = 1, GroupID = 0, Label = "E1", Tick = 100, ConversionFactor = 59605, RawDataType = enRawDataType.Int32_t, Unit = new Unit(enUnit.Volt, -12) });
            var pulses = new InfoStreamEvent { Stream = Guid.NewGuid(), StreamType = enStreamType.Event, DataSubType = enEventSubType.Trigger, Label = "LED Stimulation Events" };
            var header = new RecordingHeader();
            header.AnalogStreams.Add(electrodes.Stream, electrodes);
            header.EventStreams.Add(pulses.Stream, pulses);
            var writer = new Writer { Magic = "Multiwell" };
            writer.Open(Path.ChangeExtension(mwr, ".mwd"));
            writer.WriteFileHdr(new FileHeader());
            writer.WriteRecordingHdr(header);
            writer.WriteAnalog(electrodes.Stream, 1, 0, Enumerable.Range(0, 100).ToArray(), 4);
            foreach (long t in new long[] { 1000, 5000 })
                writer.WriteEvent(pulses.Stream, 0, t, 500, new long[0], 8);
            writer.FinishRecording(10000);
            writer.Close();

            var node = new NeuroImportNode(new ResultsCompound(0, -12), new AnalyzerSettingsCollection(), new CutoutReader(new SegmentFileReader()));
            MethodInfo read = typeof(BaseMultiwellImportNode).GetMethod("ReadStimulationTimestampsFromRawDataFile", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int recording = 0; recording < 2; recording++)
                read.Invoke(node, new object[] { Path.ChangeExtension(mwr, ".mwd"), set });
            File.Delete(Path.ChangeExtension(mwr, ".mwd"));

            Assert.Equal(new long[] { 1000, 5000 }, set.TriggerTimeStamps[enAnalysisTriggerSource.Led0]);
            Assert.Equal(new long[] { 1000, 5000 }, set.TriggerTimeStamps[enAnalysisTriggerSource.LedStimulation]);
        }

        /// <summary>
        /// The averager reports the end of a dose on the packet marked last, and the reader reports
        /// it after that packet, where the averager stands: the dose's post-dose analysis runs once
        /// and the Cardio dose runner reports the dose finished once.
        /// </summary>
        [Fact]
        public void CardioDoseIsFinishedOnceWhenAveragerAndReaderBothReportItsEnd()
        {
            var exp = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            var settings = new AnalyzerSettings(MultiwellSettings.enApplication.Cardio);
            settings.ExperimentSettings.CumulativeDilutionSeries = false;
            settings.FileNameInfos.AddDose(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mwr"), DilutionSeries.ControlLabel);
            var analysisSettings = new Dictionary<enAnalysisInstrument, IAnalysisSettingsCollection> { { enAnalysisInstrument.TimeSegment, new TimeSegmentAnalysisSettingsCollection() } };
            Type type = typeof(AnalysisInstrumentNode).Assembly.GetType("Branelor.Multiwell.AnalyzerNodes.Cardio.CardioDoseRunner");
            // An analysis tree without a QT node: the post-dose analysis finishes the dose at once.
            object runner = Activator.CreateInstance(type, new ResultsCompound(0, -12), settings, analysisSettings, exp,
                new ExperimentWellSet { { exp, new HashSet<WellIdentifier>() } }, 0, new AnalysisInstrumentNode(0, enAnalysisInstrument.HBDetector));
            int finished = 0;
            type.GetEvent("EvtFinished").AddEventHandler(runner, new EventHandler((s, e) => finished++));

            type.GetMethod("OnHbAveragerFinished", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, new object[] { null, EventArgs.Empty });
            object readerEnd = Activator.CreateInstance(type.Assembly.GetType("Branelor.Multiwell.AnalyzerNodes.RawDataDoseReaderInstrument+ReaderFinishedEventArgs"), 0L);
            type.GetMethod("OnReaderFinished", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, new object[] { null, readerEnd });

            Assert.Equal(1, finished);
        }

        /// <summary>
        /// An analysis of the results in memory signals its end when it has no well to run, and when it is
        /// cancelled before its wells' tasks begin: each well then reports back as cancelled.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ResultsStructRunnerFinishesWithoutWellsAndWhenCancelledAtOnce(bool cancelWithWell)
        {
            var exp = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            var settings = new AnalyzerSettingsCollection { { exp, new AnalyzerSettings(MultiwellSettings.enApplication.Neuro) { Plate = TestPlates.TwoWells() } } };
            var wells = new ExperimentWellSet { { exp, new HashSet<WellIdentifier>() } };
            if (cancelWithWell)
                wells[exp].Add(new WellIdentifier(exp.ExperimentGuid, 0));
            var local = new LocalAnalysisSettingsCollection();
            Type type = typeof(AnalysisInstrumentNode).Assembly.GetType("Branelor.Multiwell.AnalyzerNodes.ResultsStructAnalysisRunner");
            var runner = (BaseAnalysisRunner)Activator.CreateInstance(type, settings, local, new AnalysisInstrumentNode(0, enAnalysisInstrument.HBDetector), wells,
                new NeuroAnalysisResultsSettingsTransfer(new ResultsCompound(0, -12), settings, local));
            var finished = new System.Threading.ManualResetEventSlim();
            runner.EvtFinished += (s, e) => finished.Set();
            runner.Initialize();
            if (cancelWithWell)
                runner.Cancel();
            runner.Start();

            Assert.True(finished.Wait(5000));
        }

        /// <summary>
        /// An import of file names that is cancelled while the files are still scanned imports none of them.
        /// </summary>
        [Fact]
        public void ImportOfFileNamesCancelledWhileScanningImportsNothing()
        {
            string mwr = WriteScreenFiles(new ExperimentIdentifier(Guid.NewGuid(), 0, 0));
            var imported = new AnalyzerSettingsCollection();
            var node = new NeuroImportNode(new ResultsCompound(0, -12), imported, new CutoutReader(new SegmentFileReader()));

            var import = node.ImportFilesAsync(new[] { mwr });
            node.Cancel();
            import.Wait();
            foreach (var file in new[] { mwr, Path.ChangeExtension(mwr, ".mwd") })
                File.Delete(file);

            Assert.Empty(imported);
        }

        /// <summary>
        /// Once an experiment whose raw data file is missing was selected, the raw data node takes the next
        /// experiment selected and asks for the thresholds of its well.
        /// </summary>
        [Fact]
        public void RawDataNodeTakesTheExperimentSelectedAfterOneWithoutRawData()
        {
            var experiments = new[] { new ExperimentIdentifier(Guid.NewGuid(), 0, 0), new ExperimentIdentifier(Guid.NewGuid(), 0, 0) };
            var mwrs = experiments.Select(WriteScreenFiles).ToList();
            var imported = new AnalyzerSettingsCollection();
            var analysis = new ResultsCompound(0, -12);
            new NeuroImportNode(analysis, imported, new CutoutReader(new SegmentFileReader())).ImportFilesAsync(mwrs).Wait();
            File.Delete(Path.ChangeExtension(mwrs[0], ".mwd"));
            var node = new NeuroRawDataNode(analysis, imported);
            var requested = new List<ExperimentIdentifier>();
            node.EvtThresholdRequest += (s, e) => requested.Add(e.Experiment);

            foreach (var exp in experiments)
                node.SetCurrentWell(exp, imported[exp].Wells[0]);
            foreach (var mwr in mwrs)
            {
                File.Delete(mwr);
                File.Delete(Path.ChangeExtension(mwr, ".mwd"));
            }

            Assert.Contains(experiments[1], requested);
        }
    }
}
