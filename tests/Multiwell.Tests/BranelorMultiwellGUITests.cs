using System.Windows.Forms;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellGUITests
    {
        private static T Find<T>(Form dlg, string name) where T : Control => (T)dlg.Controls.Find(name, true)[0];

        // The report sheet dialog opens showing the settings it is given and writes the user's
        // changes back into them on OK.
        [Fact]
        public void ReportSheetSettingsDialogShowsTheSettingsAndHandsBackTheChanges()
        {
            var settings = new ReportSheetSettings
            {
                Enabled = true,
                ShowResultTables = false,
                DoseResponsePlotStyle = DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation
            };
            using (var dlg = new ReportSheetSettingsDlg(settings, MultiwellSettings.enApplication.Neuro, false))
            {
                dlg.Show();
                var style = Find<ComboBox>(dlg, "comboBoxDoseResponsePlotStyle");
                var tables = Find<CheckBox>(dlg, "cbResultTables");
                Assert.Equal("CV", style.Text);
                Assert.False(tables.Checked);

                style.SelectedIndex = style.FindStringExact("BoxPlot");
                tables.Checked = true;
                Find<Button>(dlg, "buttonOK").PerformClick();
            }
            Assert.Equal(DoseResponsePlotSettings.enDisplayStyle.BoxPlot, settings.DoseResponsePlotStyle);
            Assert.True(settings.ShowResultTables);
            Assert.True(settings.Enabled);
        }
    }
}
