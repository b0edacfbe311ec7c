using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellAnalyzer;
using Branelor.MultiwellAnalyzer.Dialogs;
using Branelor.MultiwellAnalyzer.Panels;
using GalmeNex;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellAnalyzerTests
    {
        // A stored application that is neither Cardio nor Neuro (under Mono the first run reads it back
        // as "") makes the Analyzer ask for one; the choice is stored and taken.
        [Fact]
        public void StartAsksForTheApplicationUnlessCardioOrNeuroIsStored()
        {
            var settings = (ApplicationSettingsBase)typeof(MainForm).Assembly.GetType("Branelor.MultiwellAnalyzer.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["Application"] = "";
            EventHandler choose = (s, e) => Application.OpenForms.OfType<CardioNeuroSelectionDlg>().FirstOrDefault()?.Controls.OfType<Button>().Single(b => b.Text == "Neuro").PerformClick();
            Application.Idle += choose;
            // The constructor checks the licence first: only the step that asks for the application runs here.
            var form = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
            GC.SuppressFinalize(form);
            try
            {
                typeof(MainForm).GetMethod("GetApplication", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            }
            finally
            {
                Application.Idle -= choose;
            }

            Assert.Equal(MultiwellSettings.enApplication.Neuro, form.Application);
            Assert.Equal("Neuro", settings["Application"]);
        }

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
