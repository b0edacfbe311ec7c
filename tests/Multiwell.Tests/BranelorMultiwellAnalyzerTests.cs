using Branelor.Multiwell.Settings;
using Branelor.MultiwellAnalyzer.Panels;
using GalmeNex;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellAnalyzerTests
    {
        // The neuro analysis is triggered by at most one source: the trigger strip selects the one
        // the loaded files name, drops the one selected before, and raises no change event for it.
        [Fact]
        public void TriggerStripSelectsOneSourceAtATimeWithoutNotifying()
        {
            using (var strip = new TriggeredAnalysisControl())
            {
                strip.AddElectricalTrigger();
                strip.AddLedTrigger(new InfoLed(1) { Wavelength = 470 });
                var changes = 0;
                strip.EvtSelectedTriggerChanged += (s, e) => changes++;

                strip.EnableTrigger(enAnalysisTriggerSource.ElectricalStimulation, true);
                Assert.Equal(TriggeredAnalysisControl.SelectedTrigger.enTriggerType.Electrical, strip.Selected.TriggerType);

                strip.EnableTrigger(enAnalysisTriggerSource.Led1, true);
                var led = Assert.IsType<TriggeredAnalysisControl.SelectedLEDTrigger>(strip.Selected);
                Assert.Equal(1, led.Led.ID);

                strip.DisableAllTriggers();
                Assert.Equal(TriggeredAnalysisControl.SelectedTrigger.enTriggerType.Disabled, strip.Selected.TriggerType);
                Assert.Equal(0, changes);
            }
        }
    }
}
