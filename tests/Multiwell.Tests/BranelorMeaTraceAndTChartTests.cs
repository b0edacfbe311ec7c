using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaTraceAndTChart;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMeaTraceAndTChartTests
    {
        private class Cutouts : MeaTraceAndTChartCutouts
        {
            public Branelor.TChart.FastLine.FastLine Chart => tChart;
        }

        // The chart of a selected channel shows only its newest NumberOfTracesDisplayed cutouts; the
        // older ones stay stored and are drawn again when more are to be shown.
        [Fact]
        public void SelectedChannelShowsOnlyItsNewestCutouts()
        {
            using (var view = new Cutouts())
            {
                view.Settings.LayoutSettings = new Dictionary<int, ChannelSettings>
                {
                    { 1, new ChannelSettings { ID = 1, Name = "A1", ElectrodeX = 0, ElectrodeY = 0 } },
                    { 2, new ChannelSettings { ID = 2, Name = "A2", ElectrodeX = 1, ElectrodeY = 0 } },
                };
                view.SelectChannel(1, true);
                view.NumberOfTracesDisplayed = 3;
                var cutouts = Enumerable.Range(0, 5).ToDictionary(i => i, i => new[] { i, -i });
                view.Work(new Dictionary<int, DataSegment<int>> { { 1, new DataSegment<int>(1, 0, false, cutouts) } });

                // Cutout k of channel 1 is trace 1 + k * 288 (288 = NumberOfChannels).
                int[] traces = Enumerable.Range(0, 5).Select(k => 1 + k * 288).ToArray();
                Assert.Equal(new[] { 577, 865, 1153 }, traces.Where(view.Chart.Traces.ContainsTrace));

                view.NumberOfTracesDisplayed = 4;
                Assert.Equal(new[] { 289, 577, 865, 1153 }, traces.Where(view.Chart.Traces.ContainsTrace));
            }
        }
    }
}
