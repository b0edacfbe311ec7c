using System;
using System.Linq;
using System.Collections.Generic;

using GalmeNex;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Keeps local per-instrument analysis settings beside the global analyzer settings and reports
    /// where they differ, per experiment and well.
    /// </summary>
    public abstract class BaseAnalysisSettingsHandler
    {
        // State of online analysis
        public enum enAnalysisState
        {
            Start,
            Cancel,
            Finish,
        }

        // Instrument status for local settings
        public enum enInstrumentState
        {
            /// <summary>
            /// Idle also means local settings match the global ones.
            /// </summary>
            Idle, // configured and active 
            Active, // Analysis active
            Modified, // local parameter have changed
            Disabled // paramaters were deactivated for one ore more experiments/wells, disabling instument afterwards 
        }

        /**
         * Contains all analyzer setting for each experiment and well of the plate
         * File is only editable while not analysing. 
         */
        protected AnalyzerSettingsCollection globalSettings;

        /**
         * Contains all analysis settings for each instrument type
         * Local settings are only used while analysing.
         */
        protected LocalAnalysisSettingsCollection settingsCollections = new LocalAnalysisSettingsCollection();
        
        public RawData.TimeSegmentAnalysisSettingsCollection TimeSegmentSettings { get; }

        public RawData.SpectralFilterAnalysisSettingsCollection SpectralFilterSettings { get; }

        public abstract void ResetConfig(enAnalysisInstrument instrument);

        public abstract void ResetConfig(enAnalysisInstrument instrument, ExperimentWellSet missingWells);

        public abstract ExperimentWellSet GetModifiedWells();

        public abstract LocalAnalysisSettingsCollection GetSettingsCollection();

        public abstract ExperimentWellSet GetModifiedWellsThatNeedRawData();

        public abstract ExperimentWellSet GetModifiedWellsThatNeedRawData(ExperimentWellSet wellSubset);

        public abstract void Configure(enAnalysisInstrument instrument, BaseRunnerConfigList configs);

        protected abstract bool DifferLocalAndGlobalSettings(enAnalysisInstrument instrument);

        protected BaseAnalysisSettingsHandler(AnalyzerSettingsCollection settings)
        {
            this.globalSettings = settings;

            // init Analysis settings collection for each instrument
            this.TimeSegmentSettings = new RawData.TimeSegmentAnalysisSettingsCollection();
            // Local settings start as copies so they can be edited without changing the global
            // ones until applied.
            this.TimeSegmentSettings.CloneFrom(settings);
            this.settingsCollections.Add(enAnalysisInstrument.TimeSegment, this.TimeSegmentSettings);

            this.SpectralFilterSettings = new RawData.SpectralFilterAnalysisSettingsCollection();
            this.SpectralFilterSettings.CloneFrom(settings);
            this.settingsCollections.Add(enAnalysisInstrument.SpectralFilter, this.SpectralFilterSettings);
        }

        /// <summary>
        /// Get the interface status given the instrument type
        /// </summary>
        /// <param name="instrument"></param>
        /// <returns></returns>
        public enInstrumentState GetInstrumentState(enAnalysisInstrument instrument)
        {
            // Disabling and Active state are set from outside
	        if (this.DifferLocalAndGlobalSettings(instrument))
            {
                return enInstrumentState.Modified;
            }
            
            return enInstrumentState.Idle;
        }

        /// <summary>
        /// Reset the temporary settings of the settings controller
        /// </summary>
        public void Clear()
        {
            foreach (IAnalysisSettingsCollection sc in settingsCollections.Values)
            {
                // Clears local collections only; the global settings stay untouched.
                sc.Clear();
            }
        }

        /// <summary>
        /// Overwrites the internal analyzer settings.
        /// Usually called when starting analysis.
        /// </summary>
        /// <param name="settings">Analyzer settings</param>
        /// <param name="experiment">Active experiment</param>
        public virtual void UpdateLocalSettings(AnalyzerSettingsCollection settings, ExperimentIdentifier experiment)
        {
            this.globalSettings = settings;

            foreach (IAnalysisSettingsCollection sc in settingsCollections.Values)
            {
                // remove non-default wells
                foreach (ExperimentIdentifier exp in sc.Experiments().ToList())
                {
                    if (!settings.ContainsKey(exp))
                    {
                        sc.Remove(exp);                        
                    }
                }

                if (!sc.ContainsKey(experiment))
                {
                    // Throws if the active experiment is missing from the given settings.
                    sc.AddExperiment(experiment, settings[experiment]);
                }
            }
        }

        /// <summary>
        /// Stops at the first differing well; an empty collection counts as unchanged.
        /// </summary>
        protected bool DifferSettings(IAnalysisSettingsCollection set, DelegateCheckSettingsDifference fun)
        {
		    foreach (var exp in set.Experiments())
		    {
			    foreach (var well in set.Wells(exp))
			    {
				    if (fun(exp, well))
                    {
					    return true;
				    }
                }
            }
            return false;
        }

        protected delegate bool DelegateCheckSettingsDifference(ExperimentIdentifier exp, WellIdentifier well);

        /// <summary>
        /// Only experiments with at least one differing well get an entry, so an unmodified set is
        /// empty.
        /// </summary>
        protected ExperimentWellSet GetModifiedWells(IAnalysisSettingsCollection set, DelegateCheckSettingsDifference fun)
        {
            ExperimentWellSet wellset = new ExperimentWellSet();
            foreach (ExperimentIdentifier exp in set.Experiments())
            {
                foreach (WellIdentifier well in set.Wells(exp))
                {
                    if (fun(exp, well))
                    {
                        if (!wellset.ContainsKey(exp))
                        {
                            wellset.Add(exp, new HashSet<WellIdentifier>());
                        }
                        wellset[exp].Add(well);
                    }
                }
            }
            return wellset;
        }

        #region Time Segment Analysis specific methods

        /// <summary>
        /// Copies the analysis settings of the given runner configs into the local time segment settings
        /// </summary>
        /// <param name="config">Current Runner Config. It already contains all required settings</param>
        protected void ConfigureTimeSegmentFilter(BaseRunnerConfigList config)
        {
            foreach (BaseRunnerConfig rconfig in config)
            {
                var exp = rconfig.ExperimentID;
                var well = rconfig.WellID;
                this.TimeSegmentSettings[exp][well].Copy(((TimeSegmentRunnerConfig)rconfig).AnalysisSettings);
            }
        }


        /// <summary>
        /// Check if local time-segment settings are different from global settings
        /// </summary>
        /// <returns></returns>
        protected bool DifferTimeSegmentSettings()
        {
            return DifferSettings(TimeSegmentSettings, CheckTimeSegmentDifference);
        }

		private bool CheckTimeSegmentDifference (ExperimentIdentifier exp, WellIdentifier well)
        {
            TimeSegmentAnalysisSettings local = TimeSegmentSettings[exp][well];
            // Throws if the well exists locally but not in the global settings of that experiment.
            TimeSegmentFilterAlgorithmSettings global = this.globalSettings[exp].RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well];
            
            return !local.Equals(global);
        }
        /// <summary>
        /// Get the wells where time-segment settings differ
        /// </summary>
        /// <returns></returns>
        protected ExperimentWellSet ModifiedTimeSegmentWells()
        {
            return GetModifiedWells(this.TimeSegmentSettings, CheckTimeSegmentDifference);
        }
        #endregion

        #region Spectral Filter Analysis specific methods
        /// <summary>
        /// Copies the analysis settings of the given runner configs into the local spectral filter settings
        /// </summary>
        /// <param name="config">Current Runner Config. It already contains all required settings</param>
        protected void ConfigureSpectralFilter(BaseRunnerConfigList config)
        {
            foreach(BaseRunnerConfig rconfig in config)
            {
                var exp = rconfig.ExperimentID;
                var well = rconfig.WellID;
                this.SpectralFilterSettings[exp][well].Copy(((SpectralFilterRunnerConfig)rconfig).AnalysisSettings);
            }
        }

        /// <summary>
        /// Check if local Spectral Filter settings are different from global settings
        /// </summary>
        /// <returns></returns>
        protected bool DifferSpectralFilterSettings()
        {
            return DifferSettings(SpectralFilterSettings, CheckSpectralFilterDifference);
        }

		private bool CheckSpectralFilterDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
			// find settings in modified settings file
			// compare with global settings
			SpectralFilterAnalysisSettings local = SpectralFilterSettings[exp][well];
			SpectralFilterAlgorithmSettings global = this.globalSettings[exp].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well];

			return !local.Equals(global);
        }

        /// <summary>
        /// Get the wells where spectral filter settings differ
        /// </summary>
        /// <returns></returns>
        protected ExperimentWellSet ModifiedSpectralFilterWells()
        {
            return GetModifiedWells(this.SpectralFilterSettings, CheckSpectralFilterDifference);
        }
        #endregion

        /// <summary>Gets all wells of all experiments.</summary>
        /// <returns>The wells.</returns>
        public ExperimentWellSet GetAllWells()
        {
            return GetAllWells(this.globalSettings.Keys.ToList());
        }

        /// <summary>Gets all wells of the given experiments.</summary>
        /// <param name="experiments">The experiments.</param>
        /// <returns>The wells.</returns>
        public ExperimentWellSet GetAllWells(List<ExperimentIdentifier> experiments)
        {
            ExperimentWellSet wells = new ExperimentWellSet();
            foreach (ExperimentIdentifier experiment in experiments)
            {
                if (this.globalSettings.ContainsKey(experiment))
                {
                    wells.Add(experiment, new HashSet<WellIdentifier>(this.globalSettings[experiment].Wells));
                }
            }

            return wells;
        }
    }
}
