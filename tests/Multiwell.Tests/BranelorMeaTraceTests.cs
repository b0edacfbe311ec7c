using System.Linq;
using Branelor.MeaTrace;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMeaTraceTests
    {
        // The Y axis adjusts to the min/max of the data shown by all plots, padded by 5% of the
        // range (Minimum) or by 10% of the larger magnitude, centred on zero (Symmetric).
        [Fact]
        public void YAdjustAxesFitsTheRangeToTheDataOfAllPlots()
        {
            using (var traces = new MeaTraces())
            {
                traces.SetTick(100);
                traces.AddChannel(1, "A1");
                traces.AddChannel(2, "A2");
                traces.AddConvertedContinuousData(1, Enumerable.Range(0, 2000).Select(i => i % 2 == 0 ? -200 : 100).ToArray(), 0);
                traces.AddConvertedContinuousData(2, Enumerable.Repeat(600, 2000).ToArray(), 0);

                traces.Settings.YAdjustStyle = MeaTraceSettings.enYAdjustStyle.Minimum;
                traces.YAdjustAxes();
                Assert.Equal(new long[] { -240, 640 }, new[] { traces.YRange.Min, traces.YRange.Max });

                traces.Settings.YAdjustStyle = MeaTraceSettings.enYAdjustStyle.Symmetric;
                traces.YAdjustAxes();
                Assert.Equal(new long[] { -660, 660 }, new[] { traces.YRange.Min, traces.YRange.Max });
            }
        }
    }
}
