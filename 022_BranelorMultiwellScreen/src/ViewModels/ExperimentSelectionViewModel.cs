using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static Branelor.Multiwell.Settings.ExperimentDefinitionSettings;

namespace Branelor.MultiwellScreen.ViewModels
{
    /// <summary>
    /// Holds the fixed set of predefined experiment definitions, keyed by type, and the type the
    /// user has chosen.
    /// </summary>
    public class ExperimentSelectionViewModel : ViewModelBase
    {
        private enExperiment selectedExperiment;

        public Dictionary<enExperiment, ExperimentDefinitionSettings> PredefinedExperiments { get; }

        public enExperiment SelectedExperiment { get => selectedExperiment; set { if (value != selectedExperiment) { selectedExperiment = value; OnPropertyChanged(nameof(SelectedExperiment)); } } }

        public ExperimentSelectionViewModel()
        {
            // Set before the dictionary exists; the setter only raises PropertyChanged and does
            // not use the dictionary.
            SelectedExperiment = enExperiment.CardioReportingFreqCounter;
            PredefinedExperiments = new Dictionary<enExperiment, ExperimentDefinitionSettings>();
            CreatePredefinedExperiments();
        }

        private void CreatePredefinedExperiments()
        {
            ExperimentDefinitionSettings stimulationAndRecording = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.StimulationAndRecording,
                DosingProtocol = enDosingProtocol.NoDosingFunctions,
                Pipetting = enPipetting.None,
                Recording = enRecording.RecordingAll,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.StimulationAndRecording, stimulationAndRecording);

            ExperimentDefinitionSettings recordingStandAlone = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.RecordingStandAlone,
                DosingProtocol = enDosingProtocol.ExternalDosing,
                Pipetting = enPipetting.None,
                Recording = enRecording.RecordingAll,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.RecordingStandAlone, recordingStandAlone);


            ExperimentDefinitionSettings recordingAllNoStim = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.RecordingAllNoStim,
                DosingProtocol = enDosingProtocol.NoDosingFunctions,
                Pipetting = enPipetting.None,
                Recording = enRecording.RecordingAll,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.RecordingAllNoStim, recordingAllNoStim);

            ExperimentDefinitionSettings cardioSideDosing = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.CardioSideDosing,
                DosingProtocol = enDosingProtocol.NoDosingFunctions,
                Pipetting = enPipetting.None,
                Recording = enRecording.RecordingFreqCounter,
                Reporting = enReporting.None,
                Stimulation = enStimulation.None,
            };
            PredefinedExperiments.Add(enExperiment.CardioSideDosing, cardioSideDosing);

            ExperimentDefinitionSettings cardioReportingFreqCounter = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.CardioReportingFreqCounter,
                DosingProtocol = enDosingProtocol.DosingFunctions,
                Pipetting = enPipetting.None,
                Recording = enRecording.RecordingFreqCounter,
                Reporting = enReporting.FreqCounter,
                Stimulation = enStimulation.Electrical,
            };
            PredefinedExperiments.Add(enExperiment.CardioReportingFreqCounter, cardioReportingFreqCounter);

            // Pipetting, Reporting and the availability flags keep the
            // ExperimentDefinitionSettings defaults here and in the Pipetting entry.
            ExperimentDefinitionSettings cardioReportingAmpProps = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.CardioReportingAmpProps,
                DosingProtocol = enDosingProtocol.NoDosingFunctions,
                Recording = enRecording.RecordingAll,
                Stimulation = enStimulation.Led
            };

            PredefinedExperiments.Add(enExperiment.CardioReportingAmpProps, cardioReportingAmpProps);

            ExperimentDefinitionSettings pipetting = new ExperimentDefinitionSettings
            {
                Experiment = enExperiment.Pipetting,
                DosingProtocol = enDosingProtocol.DosingFunctions,
                Pipetting = enPipetting.Pipetting,
                Recording = enRecording.RecordingAll
            };

            PredefinedExperiments.Add(enExperiment.Pipetting, pipetting);
        }

        /// <summary>
        /// Changes the shared instances in place, so any view holding one of these definitions sees
        /// the new flags.
        /// </summary>
        public void UpdateAvailability(bool ledAvailable, bool liquidAvailable)
        {
            foreach (ExperimentDefinitionSettings predefined in PredefinedExperiments.Values)
            {
                predefined.LedStimulationAvailable = ledAvailable;
                predefined.LiquidHandlerAvailable = liquidAvailable;
            }
        }
    }
}
