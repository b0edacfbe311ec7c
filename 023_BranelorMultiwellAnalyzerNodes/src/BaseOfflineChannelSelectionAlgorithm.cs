using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using static Branelor.Multiwell.Settings.BaseOfflineChannelSelectionAlgorithmSettings;

namespace Branelor.Multiwell.AnalyzerNodes
{
    ///<summary>
    /// Base class which runs the given channel selection algorithm (mostly offline) after the raw file has been processed. Computes 
    /// the active channels per well string and updates the resultsCompound.
    /// </summary>
    public abstract class BaseOfflineChannelSelectionAlgorithm
    {
        /// <summary>
        /// Implementations receive the threshold from GetCriterionValue and return one result per
        /// channel, with IsActive set from comparing against that threshold.
        /// </summary>
        protected delegate SelectionCriterionResult DelegateSelectionCriterion(ResultsWell wellResults, ResultsChannel channelResults, double value);

        /// <summary>
        /// Filled by SetSelectionCriteria before every run; the set of keys defines which criteria
        /// a channel must pass to count as active.
        /// </summary>
        protected Dictionary<enChannelSelectionCriterion, DelegateSelectionCriterion> SelectionCriteria { get; }
        private readonly ResultsCompound results;
        private readonly WellIdentifier well;
        private readonly DilutionSeries series;

        public int MinActiveChannelsPerWell { get; set; }
        public enChannelSelectionType ChannelSelectionType { get; set; }
        public long ConversionFactor { get; set; }
        public bool OnlyActiveWells { get; set; }
        public string SelectionForDose { get; set; }
        public bool IncludePreviousDoses { get; set; }

        ///<summary>
        /// Private class which accumulates the selection criteria results for one dose and one well. Maps the selection criterion from the enumeration
        /// to a list of channel results. Each channel result consists of the actual value
        /// coming from the raw data processor (or family node) and an isActive flag.
        /// </summary>
        private class SelectionCriteriaDict : Dictionary<enChannelSelectionCriterion, List<SelectionCriterionResult>>
        {}

        /// <summary>
        /// Public class to combine the selection criterion result for one channel of one well. The isActive flag is according to the threshold
        /// compare operation.
        /// </summary>
        public class SelectionCriterionResult
        {
            public enChannelSelectionCriterion Criterion { get; set; }
            public double RawResult { get; set; }
            public bool IsActive { get; set; }
            public bool Maximize { get; set; }
            public bool IsFlag { get; set; }
            public int ChannelID { get; set; }
            public int SegmentID { get; set; }
        }

        protected BaseOfflineChannelSelectionAlgorithm(ResultsCompound results, WellIdentifier well, DilutionSeries series)
        {
            this.results = results;
            this.series = series;
            this.well = well;
            // Defaults to 1 so that a factor which is never set leaves converted values unchanged.
            ConversionFactor = 1;
            SelectionCriteria = new Dictionary<enChannelSelectionCriterion, DelegateSelectionCriterion>();
        }

        /// <summary>
        /// Updates the active channels of the resultsCompound for the well which is referenced at construction. Only results from doses which have been already
        /// processed are taken into account for updating.
        /// </summary>
        public void UpdateActiveChannels()
        {
            // Criteria are rebuilt on each call so that changes to settings made since
            // construction take effect.
            SetSelectionCriteria();
            UpdateActiveChannelsInternal();
        }

        ///<summary>
        /// Updates the active channels of the resultsCompound for the well which is referenced at construction. Runs the channel selection algorithm
        /// and selects channels according to the algorithms settings. Also considers previous doses if the select in series option is given.
        ///</summary>
        public HashSet<int> SelectChannels()
        {
            SetSelectionCriteria();
            UpdateActiveChannelsInternal();
            // Must run after UpdateActiveChannelsInternal, because the multiple-channel path reads
            // the active channel IDs written there.
            return SelectChannelsFromActive();
        }

        private HashSet<int> SelectChannelsFromActive()
        {
            HashSet<int> selChannels = new HashSet<int>();

            // Any other selection type returns an empty set.
            if (ChannelSelectionType == enChannelSelectionType.Best) {
                int bestChannel = SelectBestChannel();

                if (bestChannel != -1) {
                    selChannels.Add(bestChannel);
                }
            }
            else if (ChannelSelectionType == enChannelSelectionType.AllActive) {
                selChannels = SelectMultipleChannels();
            }

            return selChannels;
        }

        ///<summary>
        /// Updates the active channels of the resultsCompound for the well which is referenced at construction. Only results from doses which have been already
        /// processed are taken into account for updating.
        ///</summary>
        private void UpdateActiveChannelsInternal()
        {
            // Every dose in the series is visited, and doses without results for this well are
            // skipped inside the callees, so only doses already processed are changed.
            foreach (InfoDose dose in series) {
                SelectionCriteriaDict selectionResults = GetSelectionResultsDictForDose(dose.Label);
                List<int> activeChannels = GetActiveChannelsFromResultsDict(selectionResults);
                UpdateIsActiveFlag(dose.Label, activeChannels);
            }
        }

        ///<summary>
        /// Selects the best channel of the well. If the select in series option is given, the select selection criteria result and the
        /// results of all previewoius doses are taken into account.
        /// From each selection criterion results, the channel of which is best is computed, then the sum of that each channel is computed and
        /// the one with the minimum criterion sum result is selected.       
        ///</summary>
        private int SelectBestChannel()
        {
            int selectedChannelId = -1;

            // With previous doses, a channel must be active from the control dose through
            // SelectionForDose; without them, only SelectionForDose is considered.
            if (IncludePreviousDoses) {
                Dictionary<string, SelectionCriteriaDict> fullSelectionResults = GetResultsForAllDoses();

                HashSet<int> activeChannelIDs = GetActiveChannelsFromFullResults(fullSelectionResults);

                if (OnlyActiveWells && !IsActiveWell(activeChannelIDs)) {
                    return selectedChannelId;
                }

                // Rankings are restricted to channels active across all included doses, so a
                // channel that dropped out at an earlier dose can never win.
                ReduceFullResultsToActiveChannels(fullSelectionResults, activeChannelIDs);

                //the key is a channel ID and the value is in such a way a list as there are selection criteria to be computed
                Dictionary<int, List<int>> channelRanksForFullResults = GetChannelRanksForFullResults(fullSelectionResults);
                // Ties keep the first channel met in dictionary order, because the comparison is
                // strict.
                selectedChannelId = GetChannelWithMinimumRank(channelRanksForFullResults);
            }
            else if(results.Contains(SelectionForDose, well)) {
                SelectionCriteriaDict selectionResultsForChannelSelection = GetSelectionResultsDictForDose(SelectionForDose);

                if(OnlyActiveWells) {
                    // Every criterion list holds the same active channels, so the first list gives
                    // the channel count.
                    if (selectionResultsForChannelSelection.Count == 0 || !IsActiveWell(selectionResultsForChannelSelection.Values.First().Select(x => x.ChannelID))) {
                        return -1;
                    }
                }

                Dictionary<int, List<int>> channelRanks = GetChannelRanksForDoseResult(selectionResultsForChannelSelection);

                selectedChannelId = GetChannelWithMinimumRank(channelRanks);
            }

            return selectedChannelId;
        }


        /// <summary>
        /// Each channel gets one rank per criterion. With two criteria, ranks 0 and 2 give a sum of
        /// 2.
        /// </summary>
        private Dictionary<int, List<int>> GetChannelRanksForDoseResult(SelectionCriteriaDict resultsDict)
        {
            Dictionary<int, List<int>> channelRanks = new Dictionary<int, List<int>>();

            foreach (enChannelSelectionCriterion criterion in resultsDict.Keys) {
                Dictionary<int, int> ranks = GetChannelRanks(resultsDict[criterion]);

                foreach (int ch in ranks.Keys) {
                    if (!channelRanks.ContainsKey(ch)) {
                        channelRanks.Add(ch, new List<int>());
                    }

                    channelRanks[ch].Add(ranks[ch]);
                }
            }

            return channelRanks;
        }

        private Dictionary<int, List<int>> GetChannelRanksForFullResults(Dictionary<string, SelectionCriteriaDict> fullResults)
        {
            Dictionary<int, List<int>> channelRanksForFullResults = new Dictionary<int, List<int>>();

            foreach (SelectionCriteriaDict doseResults in fullResults.Values) {
                Dictionary<int, List<int>> channelRanksForDoseResult = GetChannelRanksForDoseResult(doseResults);

                // The first dose seeds the keys. Later doses may only hold channels already
                // present, otherwise the indexer throws KeyNotFoundException, which is why results
                // are reduced to the common active set beforehand.
                if (channelRanksForFullResults.Count == 0) {
                    channelRanksForFullResults = channelRanksForDoseResult;
                }
                else {
                    foreach (KeyValuePair<int, List<int>> channelRank in channelRanksForDoseResult) {
                        channelRanksForFullResults[channelRank.Key].AddRange(channelRank.Value);
                    }
                }
            }

            return channelRanksForFullResults;
        }

        private static void ReduceFullResultsToActiveChannels(Dictionary<string, SelectionCriteriaDict> fullResults, HashSet<int> active)
        {
            foreach (SelectionCriteriaDict doseResults in fullResults.Values) {
                // ToList copies the keys because the dictionary values are replaced during the
                // loop.
                foreach (enChannelSelectionCriterion criterion in doseResults.Keys.ToList()) {
                    doseResults[criterion] = doseResults[criterion].Where(x => active.Contains(x.ChannelID)).ToList();
                }
            }
        }

        private HashSet<int> GetActiveChannelsFromFullResults(Dictionary<string, SelectionCriteriaDict> fullResults)
        {
            HashSet<int> overallActive = new HashSet<int>();

            foreach (string dose in fullResults.Keys) {
                if (results.Contains(dose, well)) {
                    List<int> active = results.GetActiveChannelIDs(dose, well);

                    // The control dose resets the set. An intersection done before the control is
                    // seen starts from an empty set and stays empty, so the control is expected to
                    // come first in the series.
                    if (dose.Equals(DilutionSeries.ControlLabel)) {
                        overallActive = new HashSet<int>(active);
                    }
                    else {
                        overallActive.IntersectWith(active);
                    }
                }
            }

            return overallActive;
        }

        private Dictionary<string, SelectionCriteriaDict> GetResultsForAllDoses()
        {
            Dictionary<string, SelectionCriteriaDict> fullResults = new Dictionary<string, SelectionCriteriaDict>();

            foreach (InfoDose dose in series) {
                fullResults[dose.Label] = GetSelectionResultsDictForDose(dose.Label);

                // The loop stops after including SelectionForDose, so later doses never affect the
                // selection. If the label is absent, every dose is included.
                if (dose.Label.Equals(SelectionForDose)) {
                    break;
                }
            }

            return fullResults;
        }

        private int GetChannelWithMinimumRank(Dictionary<int, List<int>> channelRanks)
        {
            // Stays -1 when there are no channels, which callers treat as no selection.
            int minimumRank = int.MaxValue;
            int channelWithMinimumRank = -1;

            foreach (KeyValuePair<int, List<int>> channelResult in channelRanks) {
                int channelRank = channelResult.Value.Sum();

                if (channelRank < minimumRank) {
                    minimumRank = channelRank;
                    channelWithMinimumRank = channelResult.Key;
                }
            }

            return channelWithMinimumRank;
        }

        private Dictionary<int, int> GetChannelRanks(List<SelectionCriterionResult> selectionResultsActiveChannels)
        {
            Dictionary<int, int> channelRanks = new Dictionary<int, int>();

            if (selectionResultsActiveChannels.Count > 0) {
                SelectionCriterionResult first = selectionResultsActiveChannels[0];

                // Flag criteria only pass or fail, so every active channel gets rank 0 and the
                // criterion does not affect the ordering.
                if (first.IsFlag) {
                    foreach (SelectionCriterionResult sel in selectionResultsActiveChannels) {
                        channelRanks[sel.ChannelID] = 0;
                    }
                }
                else {
                    IOrderedEnumerable<SelectionCriterionResult> sorted;
                    if (first.Maximize) {
                        // Rank 0 is the best value. Three channels with values 5, 9 and 7 under
                        // Maximize get ranks 2, 0 and 1.
                        sorted = selectionResultsActiveChannels.OrderByDescending(x => x.RawResult);
                    }
                    else {
                        sorted = selectionResultsActiveChannels.OrderBy(x => x.RawResult);
                    }

                    int rank = 0;
                    foreach (SelectionCriterionResult ch in sorted) {
                        channelRanks[ch.ChannelID] = rank++;
                    }
                }
            }

            return channelRanks;
        }

        private HashSet<int> SelectMultipleChannels()
        {
            HashSet<int> selectedChannels = new HashSet<int>();

            if(IncludePreviousDoses) {
                foreach (InfoDose dose in series) {
                    List<int> doseActiveChannels = results.GetActiveChannelIDs(dose.Label, well);

                    // Same control-first intersection as in GetActiveChannelsFromFullResults, but
                    // it reads the active flags already stored in the results compound.
                    if (dose.Label.Equals(DilutionSeries.ControlLabel)) {
                        selectedChannels = new HashSet<int>(doseActiveChannels);
                    }
                    else {
                        selectedChannels.IntersectWith(doseActiveChannels);
                    }

                    if (dose.Label.Equals(SelectionForDose)) {
                        break;
                    }
                }
            }
            else {
                selectedChannels = new HashSet<int>(results.GetActiveChannelIDs(SelectionForDose, well));
            }

            // A well with fewer than MinActiveChannelsPerWell selected channels yields no channels
            // at all.
            if (OnlyActiveWells && !IsActiveWell(selectedChannels)) {
                return new HashSet<int>();
            }

            return selectedChannels;
        }

        private void UpdateIsActiveFlag(string dose, List<int> activeChannels)
        {
            if(!results.Contains(dose, well)) {
                return;
            }

            ResultsWell wellResults = results.Doses[dose].Wells[well];
            wellResults.SetActiveChannelIDs(new HashSet<int>(activeChannels));
            // Sets the well's IsActive flag for this dose, independent of OnlyActiveWells.
            wellResults.IsActive = IsActiveWell(activeChannels);
        }

        private SelectionCriteriaDict GetSelectionResultsDictForDose(string dose)
        {
            SelectionCriteriaDict ret = new SelectionCriteriaDict();

            if (results.Contains(dose, well)) {
                ResultsWell resultsWell = results.Doses[dose].Wells[well];

                foreach (ResultsSegment segResult in resultsWell.Segments.Values) {
                    foreach (KeyValuePair<int, ResultsChannel> channelResults in segResult.Channels) {
                        Dictionary<enChannelSelectionCriterion, SelectionCriterionResult> dictSelectionResultsForChannel = GetSelectionCriteriaResults(resultsWell, channelResults.Value);
                        // A channel is active only if it passes every criterion. When there are no
                        // criteria, All returns true, so every channel passes.
                        bool channelIsActive = IsActiveChannel(dictSelectionResultsForChannel.Values);

                        // Inactive channels are left out of every list, so all lists hold the same
                        // channels in the same order.
                        if (channelIsActive) {
                            foreach (enChannelSelectionCriterion criterion in dictSelectionResultsForChannel.Keys) {
                                if (!ret.ContainsKey(criterion)) {
                                    ret.Add(criterion, new List<SelectionCriterionResult>());
                                }

                                ret[criterion].Add(dictSelectionResultsForChannel[criterion]);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        private List<int> GetActiveChannelsFromResultsDict(SelectionCriteriaDict selectionResults)
        {
            // An empty dictionary means no active channels, or no results for this dose.
            if (selectionResults.Count == 0) {
                return new List<int>();
            }

            return selectionResults.Values.First().Select(x => x.ChannelID).ToList();
        }

        private Dictionary<enChannelSelectionCriterion, SelectionCriterionResult> GetSelectionCriteriaResults(ResultsWell resultsWell, ResultsChannel resultsChannel)
        {
            Dictionary<enChannelSelectionCriterion, SelectionCriterionResult> ret = new Dictionary<enChannelSelectionCriterion, SelectionCriterionResult>();

            foreach (KeyValuePair<enChannelSelectionCriterion, DelegateSelectionCriterion> algorithm in SelectionCriteria) {
                double threshold = GetCriterionValue(algorithm.Key);

                SelectionCriterionResult thisResult = algorithm.Value(resultsWell, resultsChannel, threshold);

                ret.Add(algorithm.Key, thisResult);
            }

            return ret;
        }

        private bool IsActiveChannel(IEnumerable<SelectionCriterionResult> selectionResults)
        {
            return selectionResults.All(x => x.IsActive);
        }

        private bool IsActiveWell(IEnumerable<int> activeChannels)
        {
            // With MinActiveChannelsPerWell at 0, every well counts as active, including one with
            // no channels.
            return activeChannels.Count() >= MinActiveChannelsPerWell;
        }

        protected abstract void SetSelectionCriteria();
        protected abstract double GetCriterionValue(enChannelSelectionCriterion criterion);
    }
}
