/*
 * Holds one compound's analysis results as a tree of doses, wells, segments and channels, and
 * routes cardio and neuro result reads and writes to the right node by dose label, well, segment
 * and channel IDs. Most public accessors take one lock and check the address level by level with
 * the ContainsInternal chain. They then do nothing, or return an empty list or null, when any
 * level is absent. After a write to the baseline dose, that dose is handed again to every dose for
 * the affected well. Dose events are forwarded with this compound's ID, and the whole tree is
 * written to and read back from XML, with the dilution series kept next to the dose dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.Results
{
    /// <summary>
    /// Doses are matched to DilutionSeries entries by their label string, so a dose label and its
    /// series label must be spelled the same for add, remove and dose-response lookups to find each
    /// other.
    /// </summary>
    public class ResultsCompound : BaseResults
    {
        /// <summary>
        /// SelectedChannelIDs holds the very list stored in SelectedChannels for that well, not a
        /// copy, so a handler that edits it edits the compound's selection.
        /// </summary>
        public class SelectedChannelChangedEventArgs : EventArgs
        {
            public List<int> SelectedChannelIDs { get; }
            public WellIdentifier WellID { get; }
            public int CompoundID { get; }

            public SelectedChannelChangedEventArgs(List<int> selectedChannelIDs, WellIdentifier wellID,
                                                   int compoundID)
            {
                SelectedChannelIDs = selectedChannelIDs;
                WellID = wellID;
                CompoundID = compoundID;
            }
        }

        /// <summary>
        /// Series is the compound's own DilutionSeries object passed by reference, so handlers see
        /// its current content rather than a snapshot taken when the event fired.
        /// </summary>
        public class DilutionSeriesChangedEventArgs : EventArgs
        {
            public int CompoundID { get; }
            public DilutionSeries Series { get; }

            public DilutionSeriesChangedEventArgs(int compoundID, DilutionSeries series)
            {
                CompoundID = compoundID;
                Series = series;
            }
        }

        /// <summary>
        /// Goes into the Version attribute. Read treats version 1 as needing a starting exponent of
        /// -9, and any version below 3 as needing its dilution series rebuilt from the dose keys.
        /// </summary>
        private const int writeVersion = 3;
        private const string name = "ResultsCompound";
        /// <summary>
        /// Keyed by dose label. AddDose and Read insert with Dictionary.Add, so a label that is
        /// already present throws ArgumentException.
        /// </summary>
        public Dictionary<string, ResultsDose> Doses { get; }

        public event EventHandler<SelectedChannelChangedEventArgs> EvtSelectedChannelChanged;
        public event EventHandler<DilutionSeriesChangedEventArgs>  EvtDilutionSeriesChanged;

        public  int                    CompoundID { get; private set; }
        /// <summary>
        /// Empty until SetBaseLineDose accepts a label that exists in Doses; while it names no
        /// dose, UpdateBaseLine does nothing.
        /// </summary>
        public  string                 BaseLineDose     { get; private set; }
        public  int                    SignalExponent   { get; private set; }
        public  DilutionSeries         DilutionSeries   { get; private set; }
        /// <summary>
        /// Guards Doses and SelectedChannels in the public accessors. The ContainsInternal
        /// overloads, GetChannel and GetSegment take no lock and expect the caller to hold it.
        /// Monitor locks are re-entrant, so a locked method may call another locked public method
        /// on the same thread.
        /// </summary>
        private object resultLock = new object();

        /// <summary>
        /// When false, dose result changes still trigger the baseline refresh in
        /// OnDoseResultsChanged, but are not forwarded as ResultsChanged events.
        /// </summary>
        public bool NotifyResultChanged { get; set; }

        /// <summary>
        /// Per-well list of channel IDs chosen as result channels. Whether a well has an entry at
        /// all decides whether the MinMax include and exclude methods touch the dose-level values.
        /// </summary>
        public Dictionary<WellIdentifier, List<int>> SelectedChannels { get; }

        /// <summary>
        /// Starts with no doses, no baseline and an empty series of type None. The exponent is
        /// passed on to each ResultsDose created later by AddDose.
        /// </summary>
        public ResultsCompound(int compoundID, int exponent)
        {
            SelectedChannels = new Dictionary<WellIdentifier, List<int>>();
            Doses            = new Dictionary<string, ResultsDose>();

            CompoundID       = compoundID;
            BaseLineDose     = "";
            SignalExponent   = exponent;
            DilutionSeries   = new DilutionSeries(DilutionSeries.enSeriesType.None);
            NotifyResultChanged = true;
        }

        /// <summary>
        /// Creates the dose, subscribes to its change and reset events, and appends the label to
        /// DilutionSeries only if it is not already there, signalling the series change only in
        /// that case. A duplicate label throws from Doses.Add before any handler is attached.
        /// </summary>
        public void AddDose(string dose)
        {
            Doses.ContainsKey(dose);
            Doses.Add(dose, new ResultsDose(CompoundID, dose, SignalExponent, this));
            Doses[dose].EvtResultsChanged += OnDoseResultsChanged;
            Doses[dose].EvtResultsReset   += OnDoseResultsReset;
            if (!DilutionSeries.Contains(dose))
            {
                DilutionSeries.Add(dose);
                SignalDilutionSeriesChanged();
            }
        }

        /// <summary>
        /// A reset inside any one dose is passed on as a reset of the whole compound.
        /// </summary>
        private void OnDoseResultsReset(object sender, EventArgs e)
        {
            SignalResultsReset();
        }

        /// <summary>
        /// Makes the dose set match newSeries. Doses whose label is absent lose all their wells and
        /// are dropped, labels without a dose get a new empty one, and then the series content is
        /// copied in. Example: doses {A, B} with a new series {B, C}: A's wells are removed, A is
        /// dropped, C is added, and the series becomes {B, C}.
        /// </summary>
        public void SetDilutionSeries(DilutionSeries newSeries)
        {
            bool removedDoses = false;
            // Notify gates SignalDilutionSeriesChanged, so the per-dose signals raised by
            // RemoveWell and AddDose below are held back. One signal follows the copy at the end
            // instead.
            Notify = false;
            // The keys are copied with ToList because the loop removes entries from Doses.
            foreach (string dose in Doses.Keys.ToList())
            {
                if (!newSeries.Contains(dose))
                {
                    // RemoveWell already drops the dose once its last well goes, so the Remove
                    // after this loop may find the key gone; Dictionary.Remove then just returns
                    // false.
                    foreach (var wellID in Doses[dose].Wells.Keys.ToList())
                    {
                        RemoveWell(wellID, dose);
                    }

                    Doses.Remove(dose);
                    removedDoses = true;
                }
            }

            foreach (var infodose in newSeries)
            {
                if (!Doses.ContainsKey(infodose.Label))
                {
                    AddDose(infodose.Label);
                }
            }

            // Re-enabled before Copy so that the single signal after it is delivered.
            Notify = true;
            DilutionSeries.Copy(newSeries);
            SignalDilutionSeriesChanged();
            // A reset is raised only when doses were removed; doses added above start without
            // results.
            if (removedDoses)
            {
                SignalResultsReset();
            }
        }

        /// <summary>
        /// Accepts newSeries only when its labels and the dose keys form the same set, checked in
        /// both directions, and never adds or removes doses. Example: doses {A, B} against a series
        /// {A, B, C} fail the second loop on C and throw ArgumentException. On success only the
        /// series content is copied and the change signalled.
        /// </summary>
        public void SetDilutionSeriesStrict(DilutionSeries newSeries)
        {
            bool equal = true;
            foreach (string dose in Doses.Keys)
            {
                if (!newSeries.Contains(dose))
                {
                    equal = false;
                    break;
                }
            }

            foreach (var infodose in newSeries)
            {
                if (!Doses.ContainsKey(infodose.Label))
                {
                    equal = false;
                    break;
                }
            }

            if (!equal)
            {
                throw new ArgumentException("DilutionSeries does not match Doses!");
            }

            DilutionSeries.Copy(newSeries);
            SignalDilutionSeriesChanged();
        }

        /// <summary>
        /// A change of active channels in the baseline dose alters what the other doses compare
        /// against, so every dose gets the baseline again for that well before the event is passed
        /// on. The args are stamped with this compound's CompoundID before forwarding.
        /// </summary>
        private void OnDoseResultsChanged(object sender, ResultsChangedEventArgs e)
        {
            if (e.Parameter == enResultsInput.ActiveChannels && e.Dose == BaseLineDose)
            {
                UpdateBaseLine(e.WellID);
            }

            e.CompoundID = CompoundID;
            if (NotifyResultChanged) SignalResultsChanged(e);
        }

        /// <summary>
        /// Each public Contains overload takes the lock and delegates to the matching
        /// ContainsInternal.
        /// </summary>
        public bool Contains(string dose, WellIdentifier wellID, int segmentID, int chID)
        {
            lock (resultLock)
                return ContainsInternal(dose, wellID, segmentID, chID);
        }

        /// <summary>
        /// The chain checks dose, then well, then segment, then channel, and each level is checked
        /// only after the one above exists, so the dictionary indexers used on the way never throw
        /// KeyNotFoundException.
        /// </summary>
        bool ContainsInternal(string dose, WellIdentifier wellID, int segmentID, int chID)
        {
            return ContainsInternal(dose, wellID, segmentID) &&
                   Doses[dose].Wells[wellID].Segments[segmentID].Channels.ContainsKey(chID);
        }

        /// <summary>
        /// True only when the well has a selection entry and it lists this channel ID; the dose and
        /// segment in the address play no part.
        /// </summary>
        bool IsSelectedChannel(ChannelResultAddress address)
        {
            return SelectedChannels.ContainsKey(address.WellID) &&
                   SelectedChannels[address.WellID].Contains(address.ChannelID);
        }

        /// <summary>
        /// Indexes straight through four dictionaries; callers check ContainsInternal first,
        /// because any absent key here throws.
        /// </summary>
        ResultsChannel GetChannel(ChannelResultAddress address)
        {
            return Doses[address.Dose].Wells[address.WellID].Segments[address.SegmentID].Channels[address.ChannelID];
        }

        ResultsSegment GetSegment(SegmentResultAddress address)
        {
            return Doses[address.Dose].Wells[address.WellID].Segments[address.SegmentID];
        }

        public bool Contains(string dose, WellIdentifier wellID)
        {
            lock (resultLock)
                return ContainsInternal(dose, wellID);
        }

        public bool Contains(ChannelResultAddress address)
        {
            lock (resultLock)
                return ContainsInternal(address);
        }

        bool ContainsInternal(string dose, WellIdentifier wellID, int segmentID)
        {
            return ContainsInternal(dose, wellID) && Doses[dose].Wells[wellID].Segments.ContainsKey(segmentID);
        }

        bool ContainsInternal(ChannelResultAddress address)
        {
            return ContainsInternal(address.Dose, address.WellID, address.SegmentID, address.ChannelID);
        }

        bool ContainsInternal(SegmentResultAddress address)
        {
            return ContainsInternal(address.Dose, address.WellID, address.SegmentID);
        }

        bool ContainsInternal(string dose, WellIdentifier wellID)
        {
            return ContainsInternal(dose) && Doses[dose].Wells.ContainsKey(wellID);
        }

        public bool Contains(string dose)
        {
            lock (resultLock)
                return ContainsInternal(dose);
        }

        bool ContainsInternal(string dose)
        {
            return Doses.ContainsKey(dose);
        }

        public bool Contains(WellIdentifier wellID)
        {
            lock (resultLock)
                return ContainsInternal(wellID);
        }

        /// <summary>
        /// True when any dose holds the well. ToList snapshots the dose values before the scan.
        /// </summary>
        bool ContainsInternal(WellIdentifier wellID)
        {
            return Doses.Values.ToList().Any(x => x.Wells.ContainsKey(wellID));
        }
       
        /// <summary>
        /// Adds a peak to a cardio channel; a channel of another type makes the cast throw
        /// InvalidCastException, and an unknown address is ignored. A write to the baseline dose is
        /// followed by UpdateBaseLine so every dose receives the updated baseline dose for this
        /// well.
        /// </summary>
        public void AddNaPeak(ChannelResultAddress address, NaPeak peak, enHBTimeStampType timeStampType, bool ignoreRRInterval = false)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelCardio) GetChannel(address)).AddNaPeak(peak, timeStampType, ignoreRRInterval);
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the chosen QT interval on the channel. If the channel is one of the well's result
        /// channels, the dose's ResetQTInterval runs for the well, and the baseline refresh comes
        /// after that reset.
        /// </summary>
        public void SetSelectedQTInterval(ChannelResultAddress address, QTIntervalAve qt)
        {
            lock (resultLock)
            {
                if(ContainsInternal(address))
                {
                   ((ResultsChannelCardio)GetChannel(address)).SetSelectedQTInterval(qt);
                    if (IsSelectedChannel(address))
                    {
                        Doses[address.Dose].ResetQTInterval(address.WellID);
                    }
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// Only records a candidate for the given detection target; unlike the other QT setters it
        /// neither resets the dose nor refreshes the baseline.
        /// </summary>
        public void SetQTIntervalCandidateForSelection(ChannelResultAddress address, enTDetectionTarget target, QTIntervalAve qt)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelCardio)GetChannel(address)).SetQTIntervalCandidateForSelection(target, qt, true);
                }
            }
        }

        /// <summary>
        /// Same order as SetSelectedQTInterval: clear on the channel, dose reset for a selected
        /// channel, then the baseline refresh.
        /// </summary>
        public void ClearQTIntervals(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelCardio) GetChannel(address)).ClearQTIntervals();
                    if (IsSelectedChannel(address))
                    {
                        Doses[address.Dose].ResetQTInterval(address.WellID);
                    }
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// The channel is flagged for QT analysis before ResetQTInterval runs, so the dose reset
        /// already sees the flag set.
        /// </summary>
        public void IncludeQTIntervalInAnalysis(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelCardio) GetChannel(address)).AnalyzeQT = true;
                    if (IsSelectedChannel(address))
                    {
                        Doses[address.Dose].ResetQTInterval(address.WellID);
                    }
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// The order is the reverse of inclusion: the dose removes the well's QT interval from its
        /// analysis while the channel flag is still unchanged, and only then is AnalyzeQT cleared.
        /// </summary>
        public void ExcludeQTIntervalFromAnalysis(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    if (IsSelectedChannel(address))
                    {
                        Doses[address.Dose].RemoveQTIntervalFromAnalysis(address.WellID);
                    }
                    ((ResultsChannelCardio) GetChannel(address)).AnalyzeQT = false;
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the average on the cardio channel only; no dose reset or baseline refresh
        /// follows.
        /// </summary>
        public void SetAverage(ChannelResultAddress address, Average avg)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelCardio)GetChannel(address)).SetAverage(avg);
                }
            }
        }

        /// <summary>
        /// Segment-level peak; the segment must be a cardio segment for the cast to succeed.
        /// </summary>
        public void AddNaPeak2D(SegmentResultAddress address, NaPeak2DWithVelocity peak)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsSegmentCardio)GetSegment(address)).AddNaPeak2D(peak);
                }
            }
        }

        /// <summary>
        /// An unknown address yields a new empty list rather than null.
        /// </summary>
        public List<NaPeak2DWithVelocity> GetNaPeaks2D(SegmentResultAddress address)
        {
            lock (resultLock)
                if (!ContainsInternal(address))
                {
                    return new List<NaPeak2DWithVelocity>();
                }
                else
                {
                    return ((ResultsSegmentCardio) GetSegment(address)).GetNaPeak2Ds();
                }
        }

        /// <summary>
        /// Replaces the segment's 2D peaks directly; unlike SetNaPeaks this does not go through the
        /// dose and does not refresh the baseline.
        /// </summary>
        public void SetNaPeaks2D(SegmentResultAddress address, List<NaPeak2DWithVelocity> peaks)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsSegmentCardio) GetSegment(address)).SetNaPeaks2D(peaks);
                }
            }
        }

       
        /// <summary>
        /// Appends to a neuro channel, refreshing the baseline when the address is in the baseline
        /// dose.
        /// </summary>
        public void AddSpikeTimeStamps(ChannelResultAddress address, List<long> timeStamps)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelNeuro) GetChannel(address)).AddSpikeTimeStamps(timeStamps);
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the time stamps over the segments that carry the channel, each taking those in
        /// its half-open range [From, To). Example: segments 0–1000 and 1000–2000 with stamps 999,
        /// 1000 and 2500 give 999 to the first, 1000 to the second, and 2500 to neither.
        /// </summary>
        public void AddSpikeTimeStampsToSegments(string dose, WellIdentifier wellID, int hwChID, List<long> timeStamps)
        {
            List<ResultsSegment> segments = GetSegmentsForChannel(dose, wellID, hwChID);
            // A well holding only its default segment takes every stamp unfiltered through
            // AddSpikeTimeStamps, which also does the baseline refresh.
            if (segments.Count == 1 && segments[0].ParentWell.HasDefaultSegment)
            {
                AddSpikeTimeStamps(segments[0].Channels[hwChID].GetResultAddress(), timeStamps);
                return;
            }

            lock (resultLock)
            {
                foreach (var segment in segments)
                {
                    List<long> tsInSegment = timeStamps.Where(x => x >= segment.TimeRange.From && x < segment.TimeRange.To).ToList();
                    // Segments with no stamp in range are skipped, so their channels are not
                    // touched.
                    if (tsInSegment.Count > 0)
                    {
                        ((ResultsChannelNeuro)segment.Channels[hwChID]).AddSpikeTimeStamps(tsInSegment);
                    }
                }

                // Refreshed once after all segments, and only if the channel was found in at least
                // one segment.
                if (segments.Count > 0 && dose == BaseLineDose)
                {
                    UpdateBaseLine(wellID);
                }
            }
        }

        /// <summary>
        /// The range query is delegated to the neuro well with toInclusive passed through; an
        /// unknown dose or well gives an empty list.
        /// </summary>
        public List<long> GetSpikeTimeStamps(string dose, WellIdentifier wellID, int hwChID, long from, long to, bool toInclusive)
        {
            var ret = new List<long>();
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    ret = ((ResultsWellNeuro) Doses[dose].Wells[wellID]).GetSpikeTimeStamps(hwChID, from, to, toInclusive);
                }

                return ret;
            }
        }

        public List<long> GetSpikeTimeStamps(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address))
                {
                    return new List<long>();
                }
                else
                {
                    return ((ResultsChannelNeuro)GetChannel(address)).GetSpikeTimeStamps();
                }
            }
        }

        /// <summary>
        /// Replacement goes through the dose, unlike AddSpikeTimeStamps, which writes to the
        /// channel directly.
        /// </summary>
        public void SetSpikeTimeStamps(ChannelResultAddress address, List<long> timeStamps)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    Doses[address.Dose].SetSpikeTimeStamps(address, timeStamps);
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// Cutouts lead to no baseline refresh, unlike the time stamp setters.
        /// </summary>
        public void AddSpikeCutouts(ChannelResultAddress address, List<Spike> cutouts)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelNeuro)GetChannel(address)).AddSpikeCutouts(cutouts);
                }
            }
        }

        public void SetSpikeCutouts(ChannelResultAddress address, List<Spike> cutouts)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelNeuro) GetChannel(address)).SetSpikeCutouts(cutouts);
                }
            }
        }

        /// <summary>
        /// Returns the channel's result, or a new empty list when the address is unknown.
        /// </summary>
        public List<Spike> GetSpikeCutouts(ChannelResultAddress address)
        {
            List<Spike> ret = new List<Spike>();
            lock (resultLock)
                if (ContainsInternal(address))
                {
                    ret = ((ResultsChannelNeuro) GetChannel(address)).GetSpikeCutouts();
                }

            return ret;
        }

        public List<Spike> GetSpikeCutouts(string dose, WellIdentifier wellID, int hwChID, long from, long to)
        {
            List<Spike> ret = new List<Spike>();
            lock (resultLock)
                if (ContainsInternal(dose, wellID))
                {
                    ret = ((ResultsWellNeuro) Doses[dose].Wells[wellID]).GetSpikeCutouts(hwChID, from, to);
                }

            return ret;
        }

        /// <summary>
        /// ignoreInterBurstInterval is passed to the channel unchanged; no baseline refresh
        /// follows.
        /// </summary>
        public void AddSpikeBurst(ChannelResultAddress address, Burst burst, bool ignoreInterBurstInterval = false)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsChannelNeuro)GetChannel(address)).AddBurst(burst, ignoreInterBurstInterval);
                }
            }
        }

        public List<Burst> GetSpikeBursts(ChannelResultAddress address)
        {
            List<Burst> ret = new List<Burst>();
            lock (resultLock)
                if (ContainsInternal(address))
                {
                    ret = ((ResultsChannelNeuro) GetChannel(address)).GetBursts();
                }

            return ret;
        }

        public List<Burst> GetSpikeBursts(string dose, WellIdentifier wellID, int hwChID, long from, long to)
        {
            List<Burst> ret = new List<Burst>();
            lock (resultLock)
                if (ContainsInternal(dose, wellID))
                {
                    ret = ((ResultsWellNeuro)Doses[dose].Wells[wellID]).GetSpikeBursts(hwChID, from, to);
                }

            return ret;
        }

        /// <summary>
        /// Replacement goes through the dose and is followed by a baseline refresh for the baseline
        /// dose.
        /// </summary>
        public void SetSpikeBursts(ChannelResultAddress address, List<Burst> bursts)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    Doses[address.Dose].SetBursts(address, bursts);
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// Segment-level MinMax on a cardio segment, followed by a baseline refresh for the
        /// baseline dose.
        /// </summary>
        public void SetMinMax(SegmentResultAddress address, MinMax minMax, Average minMaxAverage)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsSegmentCardio)GetSegment(address)).SetMinMax(minMax, minMaxAverage);
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// An unknown address gives (null, null), so callers must check both items.
        /// </summary>
        public (MinMax, Average) GetMinMax(SegmentResultAddress address)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address))
                {
                    return (null, null);
                }

                return ((ResultsSegmentCardio) GetSegment(address)).GetMinMax();
            }
        }

        /// <summary>
        /// Sets a well-level flag. The dose reset runs when the well has any entry in
        /// SelectedChannels, even the empty list left by ClearResultChannelForWell.
        /// </summary>
        public void IncludeMinMaxInAnalysis(string dose, WellIdentifier wellID)
        {
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    ((ResultsWellCardio) Doses[dose].Wells[wellID]).AnalyzeMinMax = true;
                    if (SelectedChannels.ContainsKey(wellID))
                    {
                        Doses[dose].ResetMinMax(wellID);
                    }

                    if (dose == BaseLineDose)
                    {
                        UpdateBaseLine(wellID);
                    }
                }
            }
        }

        /// <summary>
        /// Here the flag is cleared before the dose removes the well's MinMax from its analysis,
        /// which is the opposite order from ExcludeQTIntervalFromAnalysis.
        /// </summary>
        public void ExcludeMinMaxFromAnalysis(string dose, WellIdentifier wellID)
        {
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    ((ResultsWellCardio) Doses[dose].Wells[wellID]).AnalyzeMinMax = false;
                    if (SelectedChannels.ContainsKey(wellID))
                    {
                        Doses[dose].RemoveMinMaxFromAnalysis(wellID);
                    }

                    if (dose == BaseLineDose)
                    {
                        UpdateBaseLine(wellID);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a network burst to a neuro segment; ignoreInterBurstInterval is passed through.
        /// </summary>
        public void AddNetworkBurst(SegmentResultAddress address, NetworkBurst burst, bool ignoreInterBurstInterval = false)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    ((ResultsSegmentNeuro) GetSegment(address)).AddNetworkBurst(burst, ignoreInterBurstInterval);
                }
            }
        }

        /// <summary>
        /// Replacement goes through the dose and refreshes the baseline for the baseline dose.
        /// </summary>
        public void SetNetworkBursts(SegmentResultAddress address, List<NetworkBurst> bursts)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    Doses[address.Dose].SetNetworkBursts(address, bursts);
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        public List<NetworkBurst> GetNetworkBursts(SegmentResultAddress address)
        {
            var ret = new List<NetworkBurst>();
            lock (resultLock)
                if (ContainsInternal(address))
                {
                    ret = ((ResultsSegmentNeuro) GetSegment(address)).GetNetworkBursts();
                }

            return ret;
        }

        /// <summary>
        /// The time range is passed to the neuro well; an unknown dose or well gives an empty list.
        /// </summary>
        public List<NetworkBurst> GetNetworkBursts(string dose, WellIdentifier wellID, long from, long to)
        {
            var ret = new List<NetworkBurst>();
            lock (resultLock)
                if (ContainsInternal(dose, wellID))
                {
                    ret = ((ResultsWellNeuro)Doses[dose].Wells[wellID]).GetNetworkBursts(from, to);
                }

            return ret;
        }

        /// <summary>
        /// Returns null, not an empty object, for an unknown dose or well.
        /// </summary>
        public PSTH GetPSTH(string dose, WellIdentifier wellID, int chID)
        {
            lock (resultLock)
                if (ContainsInternal(dose, wellID))
                {
                    return ((ResultsWellNeuro) Doses[dose].Wells[wellID]).GetPSTH(chID);
                }

            return null;
        }

        /// <summary>
        /// Silently ignored for an unknown dose or well.
        /// </summary>
        public void SetPSTH(string dose, WellIdentifier wellID, int chID, PSTH psth)
        {
            lock (resultLock)
                if (ContainsInternal(dose, wellID))
                {
                    ((ResultsWellNeuro) Doses[dose].Wells[wellID]).SetPSTH(chID, psth);
                }
        }
        
        /// <summary>
        /// Replaces the well's selection with exactly one channel and hands the same list to each
        /// dose that has the well. It refreshes the baseline if a baseline label is set, then
        /// raises EvtSelectedChannelChanged. Only the map assignment runs under the lock.
        /// </summary>
        public void SetResultChannelForWell(WellIdentifier wellID, int chID)
        {
            lock (resultLock)
            {
                SelectedChannels[wellID] = new List<int>() {chID};
            }

            foreach (var dose in Doses.Keys)
            {
                if (Doses[dose].Wells.ContainsKey(wellID))
                {
                    Doses[dose].SetResultChannelsForWell(wellID, SelectedChannels[wellID]);
                }
            }

            if (!string.IsNullOrEmpty(BaseLineDose))
            {
                UpdateBaseLine(wellID);
            }

            EvtSelectedChannelChanged?.Invoke(this, new SelectedChannelChangedEventArgs(SelectedChannels[wellID], wellID, CompoundID));
        }

        /// <summary>
        /// chIDs is copied into a new list, so later edits to the caller's collection do not reach
        /// the selection. Example: chIDs {3, 7} makes SelectedChannels[well] = [3, 7], and each
        /// dose holding the well gets that list.
        /// </summary>
        public void SetResultChannelsForWell(WellIdentifier wellID, IEnumerable<int> chIDs)
        {
            lock (resultLock)
            {
                SelectedChannels[wellID] = new List<int>(chIDs);
            }

            foreach (var dose in Doses.Keys)
            {
                if (Doses[dose].Wells.ContainsKey(wellID))
                {
                    Doses[dose].SetResultChannelsForWell(wellID, SelectedChannels[wellID]);
                }
            }

            // Runs whenever a baseline label is set; UpdateBaseLine does nothing if that label has
            // no dose.
            if (!string.IsNullOrEmpty(BaseLineDose))
            {
                UpdateBaseLine(wellID);
            }

            EvtSelectedChannelChanged?.Invoke(this, new SelectedChannelChangedEventArgs(SelectedChannels[wellID], wellID, CompoundID));
        }

        /// <summary>
        /// Hands the baseline dose object to every dose, including the baseline dose itself, for
        /// one well. No lock is taken here; the caller's locking applies.
        /// </summary>
        private void UpdateBaseLine(WellIdentifier wellID)
        {
            if (Doses.ContainsKey(BaseLineDose))
            {
                foreach (var dose in Doses.Keys)
                {
                    Doses[dose].SetBaseLineDose(Doses[BaseLineDose], wellID);
                }
            }
        }

        /// <summary>
        /// Leaves an empty list for the well rather than removing its entry, so
        /// SelectedChannels.ContainsKey stays true for it.
        /// </summary>
        public void ClearResultChannelForWell(WellIdentifier wellID)
        {
            SetResultChannelsForWell(wellID, new List<int>());
        }

        /// <summary>
        /// An unknown label is ignored and the previous baseline stays. A known one becomes the
        /// baseline of every dose through the one-argument SetBaseLineDose, which covers all wells,
        /// not one.
        /// </summary>
        public void SetBaseLineDose(string dose)
        {
            if (Doses.ContainsKey(dose))
            {
                BaseLineDose = dose;
                foreach (var d in Doses.Keys)
                {
                    Doses[d].SetBaseLineDose(Doses[dose]);
                }
            }
        }

        /// <summary>
        /// Entries are added in dilution series order. A series label without a dose is skipped, so
        /// the result may hold fewer entries than the series.
        /// </summary>
        public Dictionary<string, DoseResponseResult> GetDoseResponse(enParameter param)
        {
            var result = new Dictionary<string, DoseResponseResult>();
            lock (resultLock)
            {
                foreach (var infDose in DilutionSeries)
                {
                    if (Doses.ContainsKey(infDose.Label)) result.Add(infDose.Label, Doses[infDose.Label].GetDoseResponse(param));
                }
            }

            return result;
        }

        /// <summary>
        /// Doses in both compounds are merged dose by dose. Doses only in comp are adopted as the
        /// same objects, not copies, and subscribed for change events. Wells that already have a
        /// selection keep it, and wells selected only in comp take comp's list. One reset is
        /// signalled at the end, outside the lock.
        /// </summary>
        public void Merge(ResultsCompound comp)
        {
            lock (resultLock)
            {
                foreach (string dose in comp.Doses.Keys)
                {
                    if (Doses.ContainsKey(dose))
                    {
                        Doses[dose].Merge(comp.Doses[dose]);
                    }
                    else
                    {
                        Doses.Add(dose, comp.Doses[dose]);
                        // DilutionSeriesChanged fires once per newly added label, while the lock
                        // is still held.
                        if (!DilutionSeries.Contains(dose))
                        {
                            DilutionSeries.Add(dose);
                            SignalDilutionSeriesChanged();
                        }
                        Doses[dose].EvtResultsChanged += OnDoseResultsChanged;
                    }
                }

                foreach (var pair in comp.SelectedChannels.Where(x => !SelectedChannels.ContainsKey(x.Key)))
                {
                    SelectedChannels.Add(pair.Key, pair.Value);
                }
            }

            SignalResultsReset();
        }

        /// <summary>
        /// Clears each dose and unsubscribes its change handler before the map is emptied, then
        /// empties selections and the series. DilutionSeriesChanged fires inside the lock; the
        /// reset fires after it is released.
        /// </summary>
        public void Clear()
        {
            lock (resultLock)
            {
                foreach (var d in Doses.Values)
                {
                    d.Clear();
                    d.EvtResultsChanged -= OnDoseResultsChanged;
                }

                Doses.Clear();
                SelectedChannels.Clear();
                DilutionSeries.Clear();
                SignalDilutionSeriesChanged();
            }

            SignalResultsReset();
        }

        /// <summary>
        /// Removes the well from every dose. A dose is dropped, with its series label, only if it
        /// held this well and has no wells left; a dose that was empty already is kept. Example:
        /// doses A{w1}, B{w1, w2} and C{}: removing w1 drops A, keeps B with w2, and keeps C.
        /// </summary>
        public void RemoveWell(WellIdentifier wellID)
        {
            lock (resultLock)
            {
                // A copy is iterated because doses may be removed from the map inside the loop.
                foreach (var d in Doses.Values.ToList())
                {
                    bool hadWell = d.Wells.ContainsKey(wellID);
                    d.RemoveWell(wellID);
                    if (hadWell && d.Wells.Count == 0)
                    {
                        Doses.Remove(d.Dose);
                        DilutionSeries.Remove(d.Dose);
                        SignalDilutionSeriesChanged();
                    }
                }

                if (SelectedChannels.ContainsKey(wellID))
                {
                    SelectedChannels.Remove(wellID);
                }
            }

            SignalResultsReset();
        }

        /// <summary>
        /// Unlike the one-argument form, the dose key must exist, since the indexer throws
        /// otherwise. The dose is dropped whenever it is left with no wells, and a reset is
        /// signalled after the lock is released.
        /// </summary>
        public void RemoveWell(WellIdentifier wellID, string dose)
        {
            lock (resultLock)
            {
                Doses[dose].RemoveWell(wellID);
                if (Doses[dose].Wells.Count == 0)
                {
                    Doses.Remove(dose);
                    DilutionSeries.Remove(dose);
                    SignalDilutionSeriesChanged();
                }
            }

            SignalResultsReset();
        }

        /// <summary>
        /// Adds the channel to the well only when the dose and well exist; otherwise nothing
        /// happens.
        /// </summary>
        public void AddChannel(string dose, WellIdentifier well, int chID)
        {
            lock (resultLock)
            {
                if (ContainsInternal(dose, well))
                {
                    Doses[dose].Wells[well].AddChannel(chID);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown address, otherwise the channel's selected interval.
        /// </summary>
        public QTIntervalAve GetSelectedQTInterval(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address))
                {
                    return null;
                }

                return ((ResultsChannelCardio) GetChannel(address)).GetSelectedQTInterval();
            }
        }

        /// <summary>
        /// Returns null for an unknown address, otherwise the candidate stored for that detection
        /// target.
        /// </summary>
        public QTIntervalAve GetQTIntervalCandidateForSelection(ChannelResultAddress address, enTDetectionTarget target)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address))
                {
                    return null;
                }

                return ((ResultsChannelCardio) GetChannel(address)).GetQTIntervalCandidateForSelection(target);
            }
        }

        /// <summary>
        /// Returns null rather than an empty dictionary for an unknown address.
        /// </summary>
        public Dictionary<enTDetectionTarget, QTIntervalAve> GetQTIntervalCandidates(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address))
                {
                    return null;
                }

                return ((ResultsChannelCardio)GetChannel(address)).GetQTIntervalCandidates();
            }
        }

        /// <summary>
        /// Returns a new empty list for an unknown address.
        /// </summary>
        public List<NaPeak> GetNaPeaks(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address))
                {
                    return new List<NaPeak>();
                }

                return ((ResultsChannelCardio)GetChannel(address)).GetNaPeaks();
            }
        }

        /// <summary>
        /// Channel ID, range and time stamp type are passed to the cardio well; an unknown dose or
        /// well gives an empty list.
        /// </summary>
        public List<NaPeak> GetNaPeaks(string dose, WellIdentifier wellID, int chID, long from, long to, enHBTimeStampType timeStampType)
        {
            var ret = new List<NaPeak>();
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    ret = ((ResultsWellCardio) Doses[dose].Wells[wellID]).GetNaPeaks(chID, from, to, timeStampType);
                }

                return ret;
            }
        }

        /// <summary>
        /// Replacement goes through the dose and is followed by a baseline refresh for the baseline
        /// dose.
        /// </summary>
        public void SetNaPeaks(ChannelResultAddress address, List<NaPeak> peaks, enHBTimeStampType timeStampType)
        {
            lock (resultLock)
            {
                if (ContainsInternal(address))
                {
                    Doses[address.Dose].SetNaPeaks(address, peaks, timeStampType);
                    if (address.Dose == BaseLineDose)
                    {
                        UpdateBaseLine(address.WellID);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown address.
        /// </summary>
        public Average GetAverage(ChannelResultAddress address)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address))
                {
                    return null;
                }

                return ((ResultsChannelCardio)GetChannel(address)).GetAverage();
            }
        }

        /// <summary>
        /// Changing an active channel in the baseline dose changes the baseline, hence the refresh.
        /// </summary>
        public void SetChannelActive(string dose, WellIdentifier wellID, int hwChID, bool active)
        {
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    Doses[dose].Wells[wellID].SetChannelActive(hwChID, active);
                    if (dose == BaseLineDose)
                    {
                        UpdateBaseLine(wellID);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for an unknown dose or well as well as for an inactive channel.
        /// </summary>
        public bool IsChannelActive(string dose, WellIdentifier wellID, int hwChID)
        {
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    return Doses[dose].Wells[wellID].IsChannelActive(hwChID);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the well's own result for a known well, or a new empty list otherwise.
        /// </summary>
        public List<int> GetActiveChannelIDs(string dose, WellIdentifier wellID)
        {
            var ret = new List<int>();
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    return Doses[dose].Wells[wellID].GetActiveChannelIDs();
                }
            }

            return ret;
        }

        /// <summary>
        /// Delegated to the dose; no baseline refresh follows.
        /// </summary>
        public void SetWellActive(string dose, WellIdentifier wellID, bool active)
        {
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    Doses[dose].SetWellActive(wellID, active);
                }
            }
        }

        public bool IsWellActive(string dose, WellIdentifier wellID)
        {
            lock (resultLock)
            {
                if (ContainsInternal(dose, wellID))
                {
                    return Doses[dose].IsWellActive(wellID);
                }
            }

            return false;
        }

        /// <summary>
        /// Lets outside code raise the compound-wide reset without changing any data.
        /// </summary>
        public void TriggerReset()
        {
            SignalResultsReset();
        }

        /// <summary>
        /// Suppressed while Notify is false, which SetDilutionSeries uses to batch its changes into
        /// one signal.
        /// </summary>
        private void SignalDilutionSeriesChanged()
        {
            if (Notify)
            {
                EvtDilutionSeriesChanged?.Invoke(this, new DilutionSeriesChangedEventArgs(CompoundID, DilutionSeries));
            }
        }

        /// <summary>
        /// Writes the header, then a Doses element whose Count equals the number of doses, then
        /// each dose. The final WriteEndElement closes the compound element opened by
        /// WriteBaseHeaderInformation.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            WriteBaseHeaderInformation(writer);
            
            writer.WriteStartElement("Doses");
            writer.WriteAttributeString("Count", Doses.Count.ToString());
            foreach (var d in Doses)
            {
                d.Value.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Same layout; the well filter goes to every dose, and Count still counts all doses.
        /// </summary>
        public void Write(XmlWriter writer, List<WellIdentifier> wellIDs)
        {
            WriteBaseHeaderInformation(writer);

            writer.WriteStartElement("Doses");
            writer.WriteAttributeString("Count", Doses.Count.ToString());
            foreach (var d in Doses)
            {
                d.Value.Write(writer, wellIDs);
            }
            writer.WriteEndElement();
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Opens the compound element and leaves it open for the caller. ID, SignalExponent,
        /// BaseLineDose and DilutionSeries come before Doses, which matters to Read, because each
        /// ResultsDose is created there with the CompoundID and SignalExponent read so far.
        /// </summary>
        private void WriteBaseHeaderInformation(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", CompoundID.ToString());
            writer.WriteElementString("SignalExponent", SignalExponent.ToString());
            writer.WriteElementString("BaseLineDose", BaseLineDose);
            writer.WriteStartElement("DilutionSeries");
            writer.WriteAttributeString("Type", DilutionSeries.SeriesType.ToString());
            writer.WriteAttributeString("Count", DilutionSeries.Count.ToString());
            foreach (var infodose in DilutionSeries)
            {
                writer.WriteElementString("Dilution", infodose.Label);
            }
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Only doses named both in doses and in Doses are written, in Doses order, and Count
        /// equals that intersection. Example: Doses {A, B, C} with doses {B, D} writes B alone,
        /// with Count 1.
        /// </summary>
        public void Write(XmlWriter writer, List<WellIdentifier> wellIDs, IEnumerable<string> doses)
        {
            WriteBaseHeaderInformation(writer);

            HashSet<string> dosesToWrite = new HashSet<string>(doses.Intersect(Doses.Keys));

            writer.WriteStartElement("Doses");
            writer.WriteAttributeString("Count", dosesToWrite.Count.ToString());
            foreach (var d in Doses)
            {
                if (!dosesToWrite.Contains(d.Key)) continue;
                d.Value.Write(writer, wellIDs);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader just before the compound element; any other element name throws
        /// FieldAccessException. The compound is cleared first. Child elements are then handled as
        /// they appear until the compound's end element, and the result kinds reported by each dose
        /// are collected and returned.
        /// </summary>
        public HashSet<enResultsInput> Read(XmlReader reader)
        {
            var found = new HashSet<enResultsInput>();
            reader.Read();
            // IsStartElement moves the reader onto the content node, so Name below is the
            // element's name.
            reader.IsStartElement();
            int version = 0;

            if (name == reader.Name)
            {
                version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read Compound results from results file.");
            }

            Clear();
            // Version 1 starts with an exponent of -9; a SignalExponent element, if present, still
            // overrides it.
            if (version == 1)
            {
                SignalExponent = -9;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                    {
                        CompoundID = int.Parse(reader.ReadString());
                    }
                    else if ("SignalExponent" == reader.Name)
                    {
                        SignalExponent = int.Parse(reader.ReadString());
                    }
                    else if ("BaseLineDose" == reader.Name)
                    {
                        BaseLineDose = reader.ReadString();
                    }
                    else if ("Doses" == reader.Name)
                    {
                        // Count decides how many doses are read, and each ResultsDose.Read
                        // consumes its own element. Handlers are attached before reading, and a
                        // repeated label makes Doses.Add throw ArgumentException.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; ++i)
                        {
                            var dose = new ResultsDose(CompoundID, "", SignalExponent, this);
                            dose.EvtResultsChanged += OnDoseResultsChanged;
                            dose.EvtResultsReset   += OnDoseResultsReset;
                            HashSet<enResultsInput> doseResultsFound = dose.Read(reader);
                            found.UnionWith(doseResultsFound);
                            Doses.Add(dose.Dose, dose);
                            foreach (var well in dose.Wells.Values)
                            {
                                // The first dose that holds a well decides its selection; later
                                // doses do not override it.
                                if (!SelectedChannels.ContainsKey(well.ID))
                                {
                                    SelectedChannels.Add(well.ID, well.SelectedChannelsIndex.ToList());
                                }
                            }
                        }
                    }
                    else if ("DilutionSeries" == reader.Name)
                    {
                        DilutionSeries.Clear();
                        // A missing Type attribute leaves the type None; an unrecognised name
                        // makes Enum.Parse throw ArgumentException.
                        DilutionSeries.enSeriesType seriesType = DilutionSeries.enSeriesType.None;
                        string type = reader.GetAttribute("Type");
                        if (type != null)
                        {
                            seriesType = (DilutionSeries.enSeriesType) Enum.Parse(typeof(DilutionSeries.enSeriesType), type);
                        }

                        DilutionSeries.SeriesType = seriesType;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DilutionSeries")
                            {
                                break;
                            }
                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "Dilution")
                            {
                                string label = reader.ReadString();
                                // Control and wash-out labels go through their own calls rather
                                // than being added as plain labels.
                                if (label == DilutionSeries.ControlLabel)
                                {
                                    DilutionSeries.AddControl();
                                }
                                else if (label == DilutionSeries.WashOutLabel)
                                {
                                    DilutionSeries.AddWashOut();
                                }
                                else
                                {
                                    DilutionSeries.Add(label);
                                }
                            }
                        }
                    }
                }
            }

            // With no stored baseline the control label is tried; SetBaseLineDose ignores it if no
            // dose carries that label.
            if (string.IsNullOrEmpty(BaseLineDose))
            {
                //Use control as baseline, if no baseline dose gave been read
                SetBaseLineDose(Branelor.Multiwell.Utilities.DilutionSeries.ControlLabel);
            }
            else
            {
                SetBaseLineDose(BaseLineDose);
            }

            // Below version 3 the series read above is replaced by one built from the dose keys,
            // with type None.
            if (version < 3)
            {
                DilutionSeries = new DilutionSeries(Doses.Keys, DilutionSeries.enSeriesType.None);
            }
            // Both signals fire once, after the whole read.
            SignalDilutionSeriesChanged();
            SignalResultsReset();
            return found;
        }

        /// <summary>
        /// Scans forward to the compound element, then returns the first ID inside it. It returns
        /// -1 if the compound ends or the input runs out first, and the reader is left wherever the
        /// scan stopped.
        /// </summary>
        public static int ReadInternalCompoundID(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == name)
                {
                    break;
                }
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                    {
                        return int.Parse(reader.ReadString());
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Expects the reader inside the compound element and reads forward to Doses for its Count.
        /// If the compound ends first, the count stays 0 and the list is empty.
        /// </summary>
        public static List<string> ReadAvailableDoses(XmlReader reader)
        {
            int count = 0;
            var ret = new List<string>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("Doses" == reader.Name)
                    {
                        count = int.Parse(reader.GetAttribute("Count"));
                        break;
                    }
                }
            }

            // For each announced dose, jumps to the next Dose element, takes its text with
            // ReadString and skips the rest; stops early once no further Dose element exists.
            for (int i = 0; i < count; ++i)
            {
                if (!reader.ReadToFollowing("Dose"))
                {
                    break;
                }
                ret.Add(reader.ReadString());
                reader.Skip();
            }
            return ret;
        }

        /// <summary>
        /// A well with a default segment returns it for any time stamp. Otherwise the first segment
        /// whose half-open range [From, To) holds the stamp is returned, and null when none does or
        /// the well is unknown. Example: ranges 0–500 and 500–900 put 500 in the second segment and
        /// 900 in neither.
        /// </summary>
        public ResultsSegment GetWellSegmentForTimestamp(WellResultAddress address, long timeStamp)
        {
            lock (resultLock)
            {
                if (!ContainsInternal(address.Dose, address.WellID))
                {
                    return null;
                }
                ResultsWell well = Doses[address.Dose].Wells[address.WellID];
                if (well.HasDefaultSegment)
                {
                    return well.DefaultSegment;
                }

                foreach (var segment in well.Segments.Values)
                {
                    if (segment.TimeRange.From <= timeStamp && segment.TimeRange.To > timeStamp)
                    {
                        return segment;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the segments that carry the channel, sorted by segment ID, or an empty list for
        /// an unknown dose or well. Contains re-enters the lock already held here, which Monitor
        /// allows.
        /// </summary>
        public List<ResultsSegment> GetSegmentsForChannel(string dose, WellIdentifier wellID, int channelID)
        {
            lock (resultLock)
            {
                if (!Contains(dose, wellID))
                {
                    return new List<ResultsSegment>();
                }

                return Doses[dose].Wells[wellID].Segments.Values
                    .Where(x => x.Channels.ContainsKey(channelID)).OrderBy(x => x.ID).ToList();
            }
        }
    }
}
