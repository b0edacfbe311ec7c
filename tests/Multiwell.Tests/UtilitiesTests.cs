/*
 * Tests that DilutionSeries splits a comma-separated label list into ordered entries, converts
 * micromolar doses, notices a trailing wash-out, and throws when doses fall.
 */
using Branelor.Multiwell.Utilities;
using System;
using System.Linq;
using Xunit;

namespace Multiwell.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void DilutionSeriesParsesDosesBetweenControlAndWashOut()
        {
            var series = new DilutionSeries("Control, 1 µM, 10 µM, Wash Out");
            Assert.Equal(new[] { "Control", "1 µM", "10 µM", "Wash Out" }, series.Select(d => d.Label).ToArray());
            // Index 1 skips Control; the expected 1 µM maps to 1,000,000, a factor of a million.
            Assert.Equal(1000000, series.ElementAt(1).DoseInPicoMole);
            Assert.True(series.HasWashOutPhase);
        }

        [Fact]
        public void DilutionSeriesRejectsFallingDosesWhole()
        {
            // 10 µM followed by 1 µM is a falling step, so the constructor must throw.
            Assert.Throws<ArgumentException>(() => new DilutionSeries("Control, 10 µM, 1 µM"));
        }
    }
}
