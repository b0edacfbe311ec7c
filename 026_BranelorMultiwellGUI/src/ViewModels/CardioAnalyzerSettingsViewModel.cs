/*
 * Gathers a processing child view model and a detector child view model behind one runner-settings
 * view model. InitializeViewModels has to run first: it stores both children and relays every
 * typed setting-change event they raise (int, long, string, decimal, bool) through this object's
 * SendSettingChange methods, so a listener subscribes in one place. Populate then fills the
 * processing child from the averager, 2D and QT settings and the detector child from the detector
 * settings, and finally signals the averager instrument.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class CardioAnalyzerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        public HBProcessingSettingsViewModel ProcessingViewModel { get; private set; }
        public HBRunnerSettingsViewModel DetectorViewModel { get; private set; }

        #region public members
        public void Populate(HBDetectorAlgorithmSettings settingsDetector, HBAveragerAlgorithmSettings settingsAvg, HB2DAlgorithmSettings settings2D, QTDetectorAlgorithmSettings settingsQT, CardioOnlineChannelSelectionAlgorithmSettings settingsSelection, int maxChannel, Dictionary<string, bool> hasValue)
        {
            // Cleared while the children are refilled and set back to true at the end; an
            // exception from either child leaves it false.
            userAction = false;

            // Well ID and tick come from the averager settings; the detector child receives its
            // own tick below.
            wellID = settingsAvg.ID;
            tick = settingsAvg.Tick;

            ProcessingViewModel.Populate(settingsAvg, settings2D, settingsQT, maxChannel, hasValue);
            DetectorViewModel.Populate(settingsDetector, settingsDetector.Tick, hasValue);

            SignalPopulate(enAnalysisInstrument.Averager);
            
            userAction = true;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Populate dereferences both children, so it fails with a NullReferenceException until
        /// this has run. Each call adds another set of relays, so calling it twice forwards every
        /// change twice.
        /// </summary>
        public void InitializeViewModels(HBRunnerSettingsViewModel detectorVm, HBProcessingSettingsViewModel processingVm)
        {
            ProcessingViewModel = processingVm;
            DetectorViewModel = detectorVm;

            ProcessingViewModel.EvtIntSettingChanged += (s, e) => SendSettingChangeInt(s, e);
            DetectorViewModel.EvtIntSettingChanged += (s, e) => SendSettingChangeInt(s, e);
            
            ProcessingViewModel.EvtLongSettingChanged += (s, e) => SendSettingChangeLong(s, e);
            DetectorViewModel.EvtLongSettingChanged += (s, e) => SendSettingChangeLong(s, e);
            
            ProcessingViewModel.EvtStringSettingChanged += (s, e) => SendSettingChangeString(s, e);
            DetectorViewModel.EvtStringSettingChanged += (s, e) => SendSettingChangeString(s, e);
            
            ProcessingViewModel.EvtDecimalSettingChanged += (s, e) => SendSettingChangeDecimal(s, e);
            DetectorViewModel.EvtDecimalSettingChanged += (s, e) => SendSettingChangeDecimal(s, e);
            
            ProcessingViewModel.EvtBoolSettingChanged += (s, e) => SendSettingChangeBool(s, e);
            DetectorViewModel.EvtBoolSettingChanged += (s, e) => SendSettingChangeBool(s, e);
        }

        #endregion // Constructors
    }
}
