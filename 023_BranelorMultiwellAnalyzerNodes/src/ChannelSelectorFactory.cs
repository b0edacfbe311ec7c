/*
 * Builds a single offline channel selector for one experiment, using the cardio type when the
 * application is Cardio and the neuro type otherwise. Each well of that experiment is registered
 * with its own offline selection settings. For each well it also decides whether selection runs
 * offline, by comparing those settings with the algorithm settings that the application's analyzer
 * uses for the same well.
 */
using System.Collections.Generic;
using Branelor.Multiwell.AnalyzerNodes.Cardio;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    internal static class ChannelSelectorFactory
    {
        public static IOfflineChannelSelector MakeChannelSelector(ResultsCompound results, AnalyzerSettings globalSettings, Dictionary<enAnalysisInstrument, IAnalysisSettingsCollection> settings, ExperimentIdentifier exp, ExperimentWellSet wells, Compound compound)
        {
            // Any application other than Cardio falls through to the neuro branch below, so there
            // is no error path for other values.
            if (globalSettings.Application == MultiwellSettings.enApplication.Cardio) {
                CardioOfflineChannelSelector cardioSelector = new CardioOfflineChannelSelector(results, exp, compound, true);

                foreach (WellIdentifier well in wells[exp]) {
                    // The cast expects the ChannelSelector collection to return cardio settings
                    // under this application; any other settings type throws an
                    // InvalidCastException here.
                    CardioOfflineChannelSelectionAnalysisSettings offlineSelectionSettings = (CardioOfflineChannelSelectionAnalysisSettings)settings[enAnalysisInstrument.ChannelSelector].Get(exp, well);
                    cardioSelector.Settings.Add(well, offlineSelectionSettings);

                    BaseChannelSelectionAlgorithmSettings method = ((CardioSettings)globalSettings.ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well];
                    // Offline selection is on when auto-update is requested or when the offline
                    // settings differ from the analyzer's algorithm. For example, auto-update
                    // false with equal settings gives false, and flipping either one gives true.
                    bool isOfflineSelection = offlineSelectionSettings.AutoUpdateSelection || !method.Equals(offlineSelectionSettings);

                    cardioSelector.AddSelector(well, isOfflineSelection);
                }

                return cardioSelector;
            }

            // Same steps as the cardio branch, but with the neuro selector and settings types.
            NeuroOfflineChannelSelector neuroSelector =new NeuroOfflineChannelSelector(results, exp, compound, true);

            foreach (WellIdentifier well in wells[exp]) {
                NeuroOfflineChannelSelectionAnalysisSettings offlineSelectionSettings = (NeuroOfflineChannelSelectionAnalysisSettings)settings[enAnalysisInstrument.ChannelSelector].Get(exp, well);
                neuroSelector.Settings.Add(well, offlineSelectionSettings);

                BaseChannelSelectionAlgorithmSettings method = ((NeuroSettings)globalSettings.ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well];
                bool isOfflineSelection = offlineSelectionSettings.AutoUpdateSelection || !method.Equals(offlineSelectionSettings);

                neuroSelector.AddSelector(well, isOfflineSelection);
            }

            return neuroSelector;
        }
    }
}
