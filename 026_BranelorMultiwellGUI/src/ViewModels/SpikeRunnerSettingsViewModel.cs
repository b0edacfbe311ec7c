/*
 * Holds the spike runner's settings and three child view models (slope detector, threshold
 * detector, spike analyzer), and forwards each child's typed setting-change events to the shared
 * SendSettingChange handlers of the base class. InitializeViewModels must run before Populate,
 * because Populate and the event wiring dereference the child properties, which stay null until
 * then. Populate loads one set of detector settings into both detector children and the analyzer
 * settings into the analyzer child, all sharing one tick and one hasValue map. The detection type
 * is read and written separately through GetDetectionType and ProcessSpikeDetectorDetectionType.
 */
using System;
using System.Collections.Generic;
using Branelor.Multiwell.GUI.Commands;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class SpikeRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        public SpikeDetectorSlopeSettingsViewModel SlopeViewModel {get; private set; }
        public SpikeDetectorThresholdSettingsViewModel ThresholdViewModel {get; private set; }
        public SpikeAnalyzerSettingsViewModel AnalyzerViewModel { get; private set; }
        public int SignalExponent { get; private set; }

        #region accessors

        public SpikeRunnerSettingsViewModel()
        {
            // Gives settings a non-null value of the concrete spike detector type, so
            // GetDetectionType's cast also works before Populate has run.
            settings = new Branelor.Multiwell.Settings.Neuro.SpikeDetectorAlgorithmSettings(0, 1, 0); // just in case
            SignalExponent = -12; // default to exponent of uV - main analog ports are at -12 (other analog units are done by supplying their own exponent)
        }

        /// <summary>
        /// The children are stored first because the subscriptions below go through the properties.
        /// Each child raises its own Int, Long, String, Decimal and Bool events, so fifteen
        /// handlers are needed to send every kind of change from all three children to the same
        /// base handler.
        /// </summary>
        public void InitializeViewModels(SpikeDetectorThresholdSettingsViewModel threshold, SpikeDetectorSlopeSettingsViewModel slope, SpikeAnalyzerSettingsViewModel analyzer)
        {
            ThresholdViewModel = threshold;
            SlopeViewModel = slope;
            AnalyzerViewModel = analyzer;

            //we need to subscribe howver much settings we need in all three seperate view models
            //order is Int,Long,String,Decimal,Bool
            SlopeViewModel.EvtIntSettingChanged += (s, e) => 
                this.SendSettingChangeInt(s,e);

            ThresholdViewModel.EvtIntSettingChanged += (s, e) =>
                this.SendSettingChangeInt(s,e);

            AnalyzerViewModel.EvtIntSettingChanged += (s, e) =>
                this.SendSettingChangeInt(s, e);

            SlopeViewModel.EvtLongSettingChanged += (s, e) =>
                this.SendSettingChangeLong(s, e);

            ThresholdViewModel.EvtLongSettingChanged += (s, e) =>
                this.SendSettingChangeLong(s,e);

            AnalyzerViewModel.EvtLongSettingChanged += (s, e) =>
                this.SendSettingChangeLong(s, e);

            SlopeViewModel.EvtStringSettingChanged += (s, e) =>
                this.SendSettingChangeString(s,e);
             
            ThresholdViewModel.EvtStringSettingChanged += (s, e) =>
                this.SendSettingChangeString(s, e);

            AnalyzerViewModel.EvtStringSettingChanged += (s, e) =>
                this.SendSettingChangeString(s, e);

            SlopeViewModel.EvtDecimalSettingChanged += (s, e) =>
                this.SendSettingChangeDecimal(s, e);

            ThresholdViewModel.EvtDecimalSettingChanged += (s, e) =>
                this.SendSettingChangeDecimal(s, e);

            AnalyzerViewModel.EvtDecimalSettingChanged += (s, e) =>
                this.SendSettingChangeDecimal(s, e);

            SlopeViewModel.EvtBoolSettingChanged += (s, e) =>
                this.SendSettingChangeBool(s, e);

            ThresholdViewModel.EvtBoolSettingChanged += (s, e) =>
                this.SendSettingChangeBool(s, e);

            AnalyzerViewModel.EvtBoolSettingChanged += (s, e) =>
                this.SendSettingChangeBool(s, e);
        }

        #endregion

        #region public interface
        public void Populate(Branelor.Multiwell.Settings.Neuro.SpikeDetectorAlgorithmSettings settings, Branelor.Multiwell.Settings.Neuro.SpikeAnalyzerAlgorithmSettings settingsAnalyzer, GalmeNex.DataSourceSettings dataSourceSettings, long tick, Dictionary<string, bool> hasValue)
        {
            // userAction stays false while the children load their values, and is only set back to
            // true once SignalPopulate has finished.
            userAction = false;
            this.settings = settings;
            this.hasValue = hasValue;
            this.tick = tick;

            SignalExponent = dataSourceSettings.SignalExponent;
            // Both detector children receive the same settings object, while the analyzer child
            // gets the separate analyzer settings.
            SlopeViewModel.Populate(settings, tick, hasValue);
            ThresholdViewModel.Populate(settings, tick, hasValue);
            AnalyzerViewModel.Populate(settingsAnalyzer, tick, hasValue);

            // Runs after all three children have been populated.
            SignalPopulate(Multiwell.Settings.enAnalysisInstrument.SpikeDetector);

            userAction = true;
        }

        #region special setters
        public void ProcessSpikeDetectorDetectionType(Branelor.NeuroTools.SpikeDetectorAlgorithm.enDetectionType? newValue)
        {            
            ProcessEnumResult(Branelor.Multiwell.Settings.enAnalysisInstrument.SpikeDetector,
                              newValue,
                              "DetectionType",
                              null);        
        }

        /// <summary>
        /// Returns null when the shared hasValue map marks DetectionType as having no value. A
        /// missing key makes the Dictionary indexer throw rather than return null.
        /// </summary>
        public Branelor.NeuroTools.SpikeDetectorAlgorithm.enDetectionType? GetDetectionType()
        {
            if (!hasValue["DetectionType"])
                return null;

            return ((Branelor.Multiwell.Settings.Neuro.SpikeDetectorAlgorithmSettings)settings).DetectionType;
        }
        #endregion

        #endregion
    }
}
