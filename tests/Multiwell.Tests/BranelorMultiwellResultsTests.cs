/*
 * Checks how ResultsCompound turns per-channel data into dose responses and how it keeps its
 * doses. Each result test builds a compound, adds a dose, puts a cardio or neuro well into it,
 * gives the well a default segment and channels, and selects its result channels. It then feeds
 * peaks or spike data in through a ChannelResultAddress of dose, well, segment 0 and channel, and
 * reads the outcome back through GetDoseResponse. The removal test needs only the doses and a
 * well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CardioTools;
using Branelor.NeuroTools;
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
            // The well is added by experiment GUID and ID, then looked up under a WellIdentifier
            // built from the same two values.
            compound.Doses[dose].AddCardioWell(well.ExperimentGuid, well.ID, null);
            ResultsWell resultsWell = compound.Doses[dose].Wells[well];
            resultsWell.AddDefaultSegment();
            foreach (int ch in new[] { 10, 11, 12 }) resultsWell.AddChannel(ch);
            // Channel 12 gets a channel but stays out of the selection, so its peaks must not
            // reach the well result.
            compound.SetResultChannelsForWell(well, new[] { 10, 11 });

            // Adds one peak per time to segment 0 of the channel, stamped by its maximum; the gaps
            // between consecutive times are the RR intervals counted below.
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
            // Six digits of precision separate 1000 from the pooled 966.666…, so a pooled mean
            // fails here.
            Assert.Equal(1000.0, rr.RawResults[well].Mean, 6);
        }

        [Fact]
        public void RemovingAWellKeepsTheDosesThatNeverHeldIt()
        {
            var well = new WellIdentifier(Guid.NewGuid(), 3);
            var compound = new ResultsCompound(1, -9);
            compound.AddDose("1 µM");
            compound.AddDose("3 µM");
            // Only 1 µM holds the well; 3 µM is empty from the start, so this checks that an empty
            // dose is not dropped on that ground alone.
            compound.Doses["1 µM"].AddCardioWell(well.ExperimentGuid, well.ID, null);

            compound.RemoveWell(well);

            // Only the dose that the removal left empty goes.
            Assert.Equal(new[] { "3 µM" }, compound.Doses.Keys);
        }

        [Fact]
        public void BurstSpikePercentageIsDroppedWhenTheSpikesOfAChannelAreRemoved()
        {
            string dose = DilutionSeries.ControlLabel;
            var well = new WellIdentifier(Guid.NewGuid(), 3);
            var address = new ChannelResultAddress(dose, well, 0, 5);
            var compound = new ResultsCompound(1, -9);
            compound.AddDose(dose);
            compound.Doses[dose].AddNeuroWell(well.ExperimentGuid, well.ID, null);
            compound.Doses[dose].Wells[well].AddDefaultSegment();
            compound.Doses[dose].Wells[well].AddChannel(5);
            compound.SetResultChannelsForWell(well, new[] { 5 });
            compound.AddSpikeTimeStamps(address, new List<long> { 100, 200, 300, 400 });
            // Three of the four spike timestamps fall in the burst: 3 / 4 = 75 percent, the value
            // asserted next.
            compound.AddSpikeBurst(address, new Burst { Timestamp = 100, Duration = 200, SpikeCount = 3 });
            Assert.Equal(75.0, compound.GetDoseResponse(Results.enParameter.BurstSpikePercentage)[dose].RawMeans[well], 6);

            // Only the spike list is replaced with an empty one; the test does not remove the
            // burst.
            compound.SetSpikeTimeStamps(address, new List<long>());

            // No spikes left: no percentage, rather than 3 of 0 spikes.
            Assert.False(compound.GetDoseResponse(Results.enParameter.BurstSpikePercentage)[dose].RawMeans.ContainsKey(well));
        }
    }
}
