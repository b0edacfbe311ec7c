/*
 * Configures the time segments used for analysis, in a dialog built on the shared runner-config
 * base. The constructor creates the settings form and a view model over the settings, the handler,
 * the selection and the form's own view model. It then passes both to the base together with a
 * caption. After copying, DisplayMessagesAfterCopy warns about custom segments that could not be
 * copied.
 */
using scg = System.Collections.Generic;
using System;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class TimeSegmentRunnerConfigDlg : BaseRunnerConfigDlg
    {
        public TimeSegmentRunnerConfigDlg(AnalyzerSettingsCollection settings, BaseAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, bool isRunning)
            : base(enAnalysisInstrument.TimeSegment, settings, selectedExperiment, selectedWell, isRunning)
        {
            TimeSegmentRunnerSettingsDlg form = new TimeSegmentRunnerSettingsDlg();

            // The new view model takes the form's ViewModel, so the form must be created first.
            TimeSegmentRunnerConfigViewModel viewModel = new TimeSegmentRunnerConfigViewModel(settings, settingsHandler, selectedExperiment, selectedWell, form.ViewModel);

            base.Initialize(form, viewModel, "Analysis Segments");
            this.Text = "Time Segments for Analysis Configuration";
        }
        protected override void DisplayMessagesAfterCopy()
        {
            // The cast yields null when the base holds another view model type, and then nothing
            // is shown.
            TimeSegmentRunnerConfigViewModel viewModel = base.viewModel as TimeSegmentRunnerConfigViewModel;
            if (viewModel != null)
            {
                scg.Dictionary<string, scg.List<string>> failedCustomCopies = viewModel.GetFailedCustomCopies();
                if (failedCustomCopies.Count > 0)
                {
                    string msg = "Copying the custom segment failed for the following experiments:" + Environment.NewLine + Environment.NewLine;
                    // Each experiment is listed with its comma-joined segments; for example, Exp1
                    // with A and B gives "Exp1: A,B".
                    foreach (string exp in failedCustomCopies.Keys)
                    {
                        msg += exp + ": " + string.Join(",", failedCustomCopies[exp]);
                    }
                    msg += Environment.NewLine + Environment.NewLine;
                    msg += "Copying custom segments is only possible if the series have the same length";
                    msg += " and all custom segments fit for the respective doses.";


                    MessageBox.Show(msg, "Copy Custom Segment Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The returned dictionary is emptied once the warning has been shown.
                    failedCustomCopies.Clear();
                }
            }
        }
    }
}
