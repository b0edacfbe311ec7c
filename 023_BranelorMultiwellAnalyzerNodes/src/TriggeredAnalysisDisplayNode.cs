/*
 * Base for display nodes that follow one selected well. It caches the well, its experiment and its
 * dilution series, and leaves clearing, selection and the display control to subclasses.
 */
using System.Windows.Forms;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public abstract class TriggeredAnalysisDisplayNode : BaseAnalysisNode
    {
        /// <summary>
        /// Shared by subclasses to guard their updates.
        /// </summary>
        protected readonly object updateLock = new object();
        protected WellIdentifier currentWell;
        protected ExperimentIdentifier currentExperimentIdentifier;
        protected DilutionSeries dilutionSeries;

        protected TriggeredAnalysisDisplayNode(string name, ResultsCompound results, AnalyzerSettingsCollection settings) : base(name, results, settings)
        {
        }

        /// <summary>
        /// Calls GetDisplay on every access.
        /// </summary>
        public UserControl TriggeredAnalysisDisplay => GetDisplay();

        protected void UpdateLocalSettings(ExperimentIdentifier compID, WellIdentifier well)
        {
            currentWell = well;
            currentExperimentIdentifier = compID;
            // If the experiment is not in the settings, the well and experiment fields change but
            // the dilution series from the previous selection is kept. The series is always taken
            // from the experiment's first compound.
            if (settings.ContainsKey(currentExperimentIdentifier))
                dilutionSeries = settings[currentExperimentIdentifier].ExperimentSettings.Compounds[0].WellSeries(well.ID);
        }

        public abstract void Clear();
        public abstract void SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well);
        public abstract void SetCurrentChannel(int channelID);
        protected abstract UserControl GetDisplay();
    }
}
