using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Branelor.DataStream;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellSettingsTests
    {
        /// <summary>
        /// The experiment settings saved to a settings file come back equal: compounds with their
        /// wells and series, the default series, and the per-dose phase timings.
        /// </summary>
        [Fact]
        public void SavedExperimentSettingsLoadBackEqual()
        {
            var saved = new ExperimentSettings { CumulativeDilutionSeries = false, WashOutPhase = true, HasCommonPhaseTiming = false };
            saved.SetDefaultDilutionSeries(ExperimentSettings.GetDilutionSeriesDefault1To3(true));
            var compound = new Compound(0) { CompoundID = "C-7", CompoundName = "Nifedipine", StockConcentration = 5000, IsControl = true };
            compound.AddWells(new[] { 3, 4 }, new DilutionSeries(new List<long> { 1000, 10000 }, true, true));
            compound.AddWell(9, new DilutionSeries(new List<long> { 30000 }, true, false));
            saved.Compounds.Add(compound);
            saved.PhaseTimings.AddRange(PhaseTimingSettingsFactory.CreateConsistentTiming(saved).phaseTimings);
            saved.PhaseTimings[1].PauseDuration = 90000000;
            saved.CommonPhaseTiming.WashInTimer = ExperimentSettings.enPhaseTimer.DigitalIn;

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mws");
            using (XmlWriter writer = XmlWriter.Create(file))
                saved.Write(writer);
            var loaded = new ExperimentSettings();
            using (XmlReader reader = XmlReader.Create(file))
                loaded.Read(reader);
            File.Delete(file);

            Assert.Equal(Xml(saved), Xml(loaded));
            Assert.Equal(new[] { 3, 4, 9 }, loaded.Compounds.Single().WellIDs.OrderBy(x => x));
            Assert.Equal(new[] { "Control", "30nM" }, loaded.Compounds[0].WellSeries(9).GetLabels().Select(x => x.Replace(" ", "")));
            Assert.True(loaded.Compounds[0].IsControl && !loaded.CumulativeDilutionSeries && loaded.DefaultDilutionSeries.HasWashOutPhase);
            Assert.Equal(90000000, loaded.GetPhaseTimingForDoseIndex(1).PauseDuration);
        }

        /// <summary>
        /// A Cardio analysis saved with a multi-file experiment of two doses opens again: the
        /// file reads as a Cardio file and each dose keeps its own result file.
        /// </summary>
        [Fact]
        public void SavedCardioMultiFileAnalysisLoadsBack()
        {
            var exp = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            var saved = new AnalyzerSettings(MultiwellSettings.enApplication.Cardio) { ExperimentID = exp };
            saved.ExperimentDefinition.Recording = ExperimentDefinitionSettings.enRecording.MultiFile;
            saved.FileNameInfos.AddDose("Run7_Control.mwr", "Control");
            saved.FileNameInfos.AddDose("Run7_10uM.mwr", "10uM");
            var compound = new Compound(0) { CompoundID = "C-7" };
            compound.AddWells(new[] { 0, 1 }, new DilutionSeries(new List<long> { 10000 }, true, false));
            saved.ExperimentSettings.Compounds.Add(compound);
            var collection = new AnalyzerSettingsCollection { { exp, saved } };

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mwa");
            // As the Analyzer's results export writes it.
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
                collection.Write(writer, false);
            var application = AnalyzerSettingsCollection.ReadApplicationFromFile(file);
            var loaded = new AnalyzerSettingsCollection();
            using (XmlReader reader = XmlReader.Create(file))
                loaded.Read(reader, application);
            File.Delete(file);

            Assert.Equal(MultiwellSettings.enApplication.Cardio, application);
            Assert.Equal(new[] { "Run7_Control.mwr", "Run7_10uM.mwr" }, loaded[exp].FileNameInfos.GetResultFileNames());
        }

        /// <summary>
        /// Two experiment definitions that differ only in their hardware availability flags are
        /// equal and find each other as set keys.
        /// </summary>
        [Fact]
        public void ExperimentDefinitionsDifferingOnlyInHardwareFlagsAreOneKey()
        {
            var withHardware = new ExperimentDefinitionSettings { LedStimulationAvailable = true, LiquidHandlerAvailable = true };
            var withoutHardware = new ExperimentDefinitionSettings();

            Assert.Equal(withHardware, withoutHardware);
            Assert.Contains(withoutHardware, new HashSet<ExperimentDefinitionSettings> { withHardware });
        }

        /// <summary>
        /// An experiment log saved under a German culture loads under a US culture with the same
        /// entry times.
        /// </summary>
        [Fact]
        public void ExperimentLogSavedUnderOneCultureLoadsUnderAnother()
        {
            var saved = new ExperimentLog();
            saved.AddEntry(new DateTime(2024, 2, 3, 13, 5, 9), "Experiment started");
            var loaded = new ExperimentLog();
            var culture = Thread.CurrentThread.CurrentCulture;
            var text = new StringWriter();
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                using (XmlWriter writer = XmlWriter.Create(text))
                    saved.Write(writer);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                    loaded.Read(reader);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(new DateTime(2024, 2, 3, 13, 5, 9), loaded.LogFileEntries.Single().Time);
        }

        /// <summary>
        /// A phase timing saved with wash-in keeps it when read into a timing made without a pipet
        /// phase, as the first phase is made.
        /// </summary>
        [Fact]
        public void PhaseTimingReadIntoATimingWithoutPipetPhaseKeepsTheSavedWashIn()
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                new PhaseTimingSettings(1).Write(writer);
            var loaded = new PhaseTimingSettings(0, canHavePipet: false);
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                loaded.Read(reader);

            Assert.True(loaded.CanHavePipetPhase && loaded.HasWashInPhase);
        }

        /// <summary>
        /// Pipetting settings copied with their pipettor take the deck labware from that pipettor.
        /// </summary>
        [Fact]
        public void PipetSettingsCopiedWithPipettorUseItsLabware()
        {
            var source = new PipetAutomationSettings();
            var copy = new PipetAutomationSettings();

            copy.Copy(source, true);

            Assert.Same(source.Pipettor, copy.Pipettor);
            Assert.Same(source.CompoundHolder, copy.CompoundHolder);
            Assert.Same(source.TipRack, copy.TipRack);
        }

        /// <summary>
        /// A copy of the Cardio analyzer settings whose instruments are given other input streams
        /// leaves each source output linked to the source's input.
        /// </summary>
        [Fact]
        public void CardioAnalyzerSettingsCopyGivenOtherInputsLeavesTheSourceOutputLinks()
        {
            var source = new CardioAnalyzerSettings(true);
            var copy = new CardioAnalyzerSettings(true);
            copy.Copy(source);
            Func<Guid[]> sourceLinks = () => new[]
            {
                source.HBDetectorSettings.OutputTimeStampStream.SourceStream, source.HBAveragerSettings.OutputSegmentStream.SourceStream,
                source.HB2DSettings.OutputTimeStampStream.SourceStream, source.QTDetectorSettings.OutputTimeStampStream.SourceStream
            };
            Guid[] before = sourceLinks();

            copy.HBDetectorSettings.SetInputAnalogStream(new InfoStreamAnalog { Stream = Guid.NewGuid() });
            copy.HBAveragerSettings.SetInputAnalogStream(new InfoStreamAnalog { Stream = Guid.NewGuid() });
            copy.HB2DSettings.SetInputTimeStampStream(new InfoStreamTimeStamp { Stream = Guid.NewGuid() });
            copy.QTDetectorSettings.SetInputSegmentStream(new InfoStreamSegment { Stream = Guid.NewGuid() });

            Assert.Equal(before, sourceLinks());
        }

        private static string Xml(ExperimentSettings settings)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                settings.Write(writer);
            return text.ToString();
        }
    }
}
