/*
 * Holds a fixed set of seven predefined experiment definitions, one for each experiment kind, and
 * the kind the user has picked, which starts as CompoundTesting. The constructor fills the
 * dictionary once. After that, UpdateAvailability writes the LED and liquid handler availability
 * onto every stored definition in place, so anything holding one of these instances sees the
 * change.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.GUI.ViewModels;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static Branelor.Multiwell.Settings.ExperimentDefinitionSettings;

namespace Branelor.MultiwellScreen.ViewModels
{
    public class ExperimentSelectionViewModel : ViewModelBase
    {
        private enExperiment selectedExperiment;

        /// <summary>
        /// Each key equals the Experiment value of its definition, and Dictionary.Add would throw
        /// if a kind were added twice.
        /// </summary>
        public Dictionary<enExperiment, ExperimentDefinitionSettings> PredefinedExperiments { get; }

        public enExperiment SelectedExperiment { get => selectedExperiment; set { if (value != selectedExperiment) { selectedExperiment = value; OnPropertyChanged(nameof(SelectedExperiment)); } } }

        public ExperimentSelectionViewModel()
        {
            // Set before the dictionary exists. The setter only stores the value and raises
            // PropertyChanged, so it depends on nothing else.
            SelectedExperiment = enExperiment.CompoundTesting;
            PredefinedExperiments = new Dictionary<enExperiment, ExperimentDefinitionSettings>();
            CreatePredefinedExperiments();
        }

        private void CreatePredefinedExperiments()
        {
            // The Custom preset starts with no dosing, stimulation or reporting, manual pipetting
            // and a single recording file.
            ExperimentDefinitionSettings stimulationAndRecording = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.Custom,
                DosingProtocol = enDosingProtocol.None,
                Pipetting = enPipetting.Manual,
                Recording = enRecording.SingleFile,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.Custom, stimulationAndRecording);

            // SimpleRecording is the only preset with non-cumulative dosing; otherwise it matches
            // TimeEffectTesting.
            ExperimentDefinitionSettings recordingStandAlone = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.SimpleRecording,
                DosingProtocol = enDosingProtocol.NonCumulative,
                Pipetting = enPipetting.Manual,
                Recording = enRecording.SingleFile,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.SimpleRecording, recordingStandAlone);


            ExperimentDefinitionSettings recordingAllNoStim = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.TimeEffectTesting,
                DosingProtocol = enDosingProtocol.None,
                Pipetting = enPipetting.Manual,
                Recording = enRecording.SingleFile,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.TimeEffectTesting, recordingAllNoStim);

            // CellTesting differs from TimeEffectTesting only in recording to multiple files.
            ExperimentDefinitionSettings cardioSideDosing = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.CellTesting,
                DosingProtocol = enDosingProtocol.None,
                Pipetting = enPipetting.Manual,
                Recording = enRecording.MultiFile,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.CellTesting, cardioSideDosing);

            // CompoundTesting, the default selection, is the only preset with PDF reporting and
            // electrical stimulation.
            ExperimentDefinitionSettings cardioReportingFreqCounter = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.CompoundTesting,
                DosingProtocol = enDosingProtocol.Cumulative,
                Pipetting = enPipetting.Manual,
                Recording = enRecording.MultiFile,
                Reporting = enReporting.Pdf,
                Stimulation = enStimulation.Electrical,
            };
            PredefinedExperiments.Add(enExperiment.CompoundTesting, cardioReportingFreqCounter);

            // Pipetting and Reporting are not set here, so this preset keeps whatever defaults
            // ExperimentDefinitionSettings gives them.
            ExperimentDefinitionSettings cardioReportingAmpProps = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.LedOnly,
                DosingProtocol = enDosingProtocol.None,
                Recording = enRecording.SingleFile,
                Stimulation = enStimulation.LED
            };

            PredefinedExperiments.Add(enExperiment.LedOnly, cardioReportingAmpProps);

            // The only preset with robot pipetting, which makes the device selection's CheckValid
            // reject a sysavik headstage while this experiment is active. Reporting and
            // Stimulation keep their defaults.
            ExperimentDefinitionSettings pipetting = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.PipetOnly,
                DosingProtocol = enDosingProtocol.Cumulative,
                Pipetting = enPipetting.Robot,
                Recording = enRecording.SingleFile
            };

            PredefinedExperiments.Add(enExperiment.PipetOnly, pipetting);
        }

        public void UpdateAvailability(bool ledAvailable, bool liquidAvailable)
        {
            // Changes the stored instances instead of replacing them, so both flags hold the same
            // values across all presets after the call.
            foreach (ExperimentDefinitionSettings predefined in PredefinedExperiments.Values)
            {
                predefined.LedStimulationAvailable = ledAvailable;
                predefined.LiquidHandlerAvailable = liquidAvailable;
            }
        }
    }
}
