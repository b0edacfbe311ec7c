using System;
using Branelor.CardioTools;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Utilities;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellResultsTests
    {
        [Fact]
        public void WellResultIsTheMeanOfItsSelectedChannelsMeans()
        {
            string dose = DilutionSeries.ControlLabel;
            var well = new WellIdentifier(Guid.NewGuid(), 3);
            var compound = new ResultsCompound(1, -9);
            compound.AddDose(dose);
            compound.Doses[dose].AddCardioWell(well.ExperimentGuid, well.ID, null);
            ResultsWell resultsWell = compound.Doses[dose].Wells[well];
            resultsWell.AddDefaultSegment();
            foreach (int ch in new[] { 10, 11, 12 }) resultsWell.AddChannel(ch);
            compound.SetResultChannelsForWell(well, new[] { 10, 11 });

            void Peaks(int ch, params long[] times)
            {
                foreach (long t in times)
                    compound.AddNaPeak(new ChannelResultAddress(dose, well, 0, ch), new NaPeak { MaximumTimeStamp = t }, enHBTimeStampType.Maximum);
            }
            Peaks(10, 0, 800, 1800);  // RR 800, 1000: mean 900
            Peaks(11, 0, 1100);       // RR 1100
            Peaks(12, 0, 5000);       // not selected

            // Each selected channel counts once: (900 + 1100) / 2, not the pooled (800 + 1000 + 1100) / 3.
            var rr = compound.GetDoseResponse(Results.enParameter.RRInterval)[dose];
            Assert.Equal(1000.0, rr.RawResults[well].Mean, 6);
        }
    }
}
