/*
 * Builds the Spike Detector configuration window on top of BaseRunnerConfigDlg. It hosts a
 * SpikeRunnerSettingsDlg, and the dialog's view model wraps that control's own view model. The
 * settings tree shows detector and triggered-analysis labels as two branches under one root.
 */
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using System.Windows.Forms;

#pragma warning disable SA1516

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class SpikeRunnerConfigDlg : BaseRunnerConfigDlg
    {
        public SpikeRunnerConfigDlg(
            AnalyzerSettingsCollection settings,
            NeuroAnalysisSettingsHandler settingsHandler,
            ExperimentIdentifier selectedExperiment,
            WellIdentifier selectedWell,
            bool isRunning,
            bool enableTriggered)
            : base(enAnalysisInstrument.SpikeDetector, settings, selectedExperiment, selectedWell, isRunning)
        {
            var control = new SpikeRunnerSettingsDlg();
            var viewModel = new SpikeRunnerConfigViewModel(
                settings, settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
            // The view model has to exist before Initialize is called, because Initialize receives
            // both the control and its view model.
            Initialize(control, viewModel, "Spike Detector");

            Text = "Spike Detector Configuration";
            // Adds 120 pixels, the same height as the fixed third row the settings control
            // reserves for the triggered-analysis panel.
            Height += 120;

            // Applied after Initialize, so the analyzer controls start either editable or
            // read-only depending on the caller's flag.
            control.EnableTriggeredAnalysis(enableTriggered);
        }

        protected override void FillTree(TreeView tree)
        {
            var detParameters = new TreeNode("All settings");
            // The cast relies on this dialog having passed a SpikeRunnerConfigViewModel to
            // Initialize in its constructor.
            var nodes = GenerateTreeNodeList(tree, ((SpikeRunnerConfigViewModel)viewModel).MakeCheckedDetectorLabels());
            nodes.Text = "Spike Detector";
            detParameters.Nodes.Add(nodes);
            nodes = GenerateTreeNodeList(tree, ((SpikeRunnerConfigViewModel)viewModel).MakeCheckedAnalyzerLabels());
            nodes.Text = "Triggered Spike Analysis";
            detParameters.Nodes.Add(nodes);

            tree.Nodes.Add(detParameters);
        }
    }
}
