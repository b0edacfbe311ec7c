/*
 * Holds a fixed table of experiment definitions keyed by experiment type, built once in the
 * constructor. It also holds the key of the chosen type, which starts as ONCHIP_DRUG_APPLICATION.
 * Each definition's Experiment value matches its key. UpdateAvailability writes the LED
 * stimulation and liquid handler availability flags onto every stored definition in place.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;

namespace Branelor.MultiwellScreen.ViewModels
{
    public class ExperimentSelectionViewModel : ViewModelBase
    {
        #region Instance variables
        /// <summary>
        /// Holds only the enum key; the matching definition is the entry in PredefinedExperiments
        /// under this key.
        /// </summary>
        private ExperimentDefinitionSettings.enExperiment selectedExperiment;
        #endregion

        #region Properties
        /// <summary>
        /// The property is get-only, but the dictionary itself can change;
        /// CreatePredefinedExperiments adds the entries once.
        /// </summary>
        public Dictionary<ExperimentDefinitionSettings.enExperiment, ExperimentDefinitionSettings> PredefinedExperiments { get; }

        public ExperimentDefinitionSettings.enExperiment SelectedExperiment
        {
            get { return selectedExperiment; }
            set
            {
                if (value != selectedExperiment)
                {
                    selectedExperiment = value;
                    OnPropertyChanged(nameof(SelectedExperiment));
                }
            }
        }
        #endregion

        #region Constructors
        public ExperimentSelectionViewModel()
        : base()
        {
            // Setting the selection before the dictionary exists works because the setter touches
            // only the enum field. The default key is one of the keys added below, so it has a
            // definition.
            SelectedExperiment = ExperimentDefinitionSettings.enExperiment.ONCHIP_DRUG_APPLICATION;
            PredefinedExperiments = new Dictionary<ExperimentDefinitionSettings.enExperiment, ExperimentDefinitionSettings>();
            CreatePredefinedExperiments();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each definition is added under its own Experiment value. Dictionary.Add throws on a
        /// repeated key, so each enum value may appear here only once. Properties left out of an
        /// initializer keep the ExperimentDefinitionSettings defaults.
        /// </summary>
        void CreatePredefinedExperiments()
        {
            ExperimentDefinitionSettings exp = new ExperimentDefinitionSettings()
            {
                Experiment = ExperimentDefinitionSettings.enExperiment.APPLICATION_ONCHIP,
                DosingProtocol = ExperimentDefinitionSettings.enDosingProtocol.BOTH,
                Pipetting = ExperimentDefinitionSettings.enPipetting.NONE,
                Recording = ExperimentDefinitionSettings.enRecording.NONE,
                Reporting = ExperimentDefinitionSettings.enReporting.NONE,
                Stimulation = ExperimentDefinitionSettings.enStimulation.NONE
            };
            PredefinedExperiments.Add(ExperimentDefinitionSettings.enExperiment.APPLICATION_ONCHIP, exp);

            exp = new ExperimentDefinitionSettings()
            {
                Experiment = ExperimentDefinitionSettings.enExperiment.ACQUISITION,
                DosingProtocol = ExperimentDefinitionSettings.enDosingProtocol.INCUBATOR_MEDIUM,
                Pipetting = ExperimentDefinitionSettings.enPipetting.NONE,
                Recording = ExperimentDefinitionSettings.enRecording.NONE,
                Reporting = ExperimentDefinitionSettings.enReporting.NONE,
                Stimulation = ExperimentDefinitionSettings.enStimulation.NONE
            };
            PredefinedExperiments.Add(ExperimentDefinitionSettings.enExperiment.ACQUISITION, exp);

            exp = new ExperimentDefinitionSettings()
            {
                Experiment = ExperimentDefinitionSettings.enExperiment.APPLICATION_OFFCHIP,
                DosingProtocol = ExperimentDefinitionSettings.enDosingProtocol.BOTH,
                Pipetting = ExperimentDefinitionSettings.enPipetting.NONE,
                Recording = ExperimentDefinitionSettings.enRecording.NONE,
                Reporting = ExperimentDefinitionSettings.enReporting.NONE,
                Stimulation = ExperimentDefinitionSettings.enStimulation.NONE
            };
            PredefinedExperiments.Add(ExperimentDefinitionSettings.enExperiment.APPLICATION_OFFCHIP, exp);

            // The two drug-application variants differ. Off-chip uses both dosing protocols and
            // records over the network. On-chip uses fresh medium, records over the network, and
            // reports and stimulates through a headstage connected directly over USB3.
            exp = new ExperimentDefinitionSettings()
            {
                Experiment = ExperimentDefinitionSettings.enExperiment.OFFCHIP_DRUG_APPLICATION,
                DosingProtocol = ExperimentDefinitionSettings.enDosingProtocol.BOTH,
                Pipetting = ExperimentDefinitionSettings.enPipetting.NONE,
                Recording = ExperimentDefinitionSettings.enRecording.HEADSTAGE_CONNECTED_TO_NETWORK,
                Reporting = ExperimentDefinitionSettings.enReporting.NONE,
                Stimulation = ExperimentDefinitionSettings.enStimulation.NONE
            };
            PredefinedExperiments.Add(ExperimentDefinitionSettings.enExperiment.OFFCHIP_DRUG_APPLICATION, exp);

            exp = new ExperimentDefinitionSettings()
            {
                Experiment = ExperimentDefinitionSettings.enExperiment.ONCHIP_DRUG_APPLICATION,
                DosingProtocol = ExperimentDefinitionSettings.enDosingProtocol.FRESH_MEDIUM,
                Pipetting = ExperimentDefinitionSettings.enPipetting.NONE,
                Recording = ExperimentDefinitionSettings.enRecording.HEADSTAGE_CONNECTED_TO_NETWORK,
                Reporting = ExperimentDefinitionSettings.enReporting.HEADSTAGE_DIRECTLY_CONNECTED_TO_USB3,
                Stimulation = ExperimentDefinitionSettings.enStimulation.HEADSTAGE_DIRECTLY_CONNECTED_TO_USB3,
            };
            PredefinedExperiments.Add(ExperimentDefinitionSettings.enExperiment.ONCHIP_DRUG_APPLICATION, exp);

            // Pipetting and Reporting are not set for this type, so they keep their default
            // values.
            exp = new ExperimentDefinitionSettings()
            {
                Experiment = ExperimentDefinitionSettings.enExperiment.LONGTERM_DRUG_PARAMETER_SWEEP,
                DosingProtocol = ExperimentDefinitionSettings.enDosingProtocol.BOTH,
                Recording = ExperimentDefinitionSettings.enRecording.NONE,
                Stimulation = ExperimentDefinitionSettings.enStimulation.INCUBATOR_STIMULATION
            };
            PredefinedExperiments.Add(ExperimentDefinitionSettings.enExperiment.LONGTERM_DRUG_PARAMETER_SWEEP, exp);

            // PIPETTING_BEFORE_ACQ is the value for which the device selection rejects sysavik
            // headstages.
            exp = new ExperimentDefinitionSettings()
            {
                Experiment = ExperimentDefinitionSettings.enExperiment.PIPETTING,
                DosingProtocol = ExperimentDefinitionSettings.enDosingProtocol.FRESH_MEDIUM,
                Pipetting = ExperimentDefinitionSettings.enPipetting.PIPETTING_BEFORE_ACQ,
                Recording = ExperimentDefinitionSettings.enRecording.NONE
            };
            PredefinedExperiments.Add(ExperimentDefinitionSettings.enExperiment.PIPETTING, exp);
        }

        /// <summary>
        /// Writes to the stored definition objects themselves, so every holder of a reference to
        /// one sees the new flags. This method raises no change notification of its own.
        /// </summary>
        public void UpdateAvailability(bool ledAvailable, bool liquidAvailable)
        {
            foreach (var setting in PredefinedExperiments.Values)
            {
                setting.LedStimulationAvailable = ledAvailable;
                setting.LiquidHandlerAvailable = liquidAvailable;
            }
        }
        #endregion
    }
}
