using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Settings;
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

        private static string Xml(ExperimentSettings settings)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                settings.Write(writer);
            return text.ToString();
        }
    }
}
