/*
 * Holds min/max binnings for raw channel data in nested dictionaries keyed by well, dose label and
 * channel. AddData creates the nested entries and the channel binning lazily on the first chunk,
 * forwards the chunk, and raises EvtBinningModified. Finish events from each channel binning are
 * re-raised as EvtBinningFinished from this object. The bin count is fixed, or scaled by dose
 * length within the well's dilution series.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Branelor.Multiwell.RawData
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RawDataBinning : Dictionary<WellIdentifier, Dictionary<string, Dictionary<int, RawDataChannelBinning>>>
    {
        /// <summary>
        /// When true, every channel gets BinCount bins; otherwise the count scales with dose
        /// duration.
        /// </summary>
        private readonly bool fixedBinCount;
        private Dictionary<WellIdentifier, DilutionSeries> seriesDict;

        public RawDataBinning(bool fixedBinCount = true)
        {
            this.fixedBinCount = fixedBinCount;
            seriesDict = new Dictionary<WellIdentifier, DilutionSeries>();
        }

        /// <summary>
        /// Each channel binning reads this once when it is created, so changing it later does not
        /// affect existing binnings.
        /// </summary>
        public long Tick { get; set; }

        public const int BinCount = 4000;


        /// <summary>
        /// Replaces the series lookup; only channel binnings created afterwards use it for their
        /// bin count.
        /// </summary>
        public void SetDilutionSeries(Dictionary<WellIdentifier, DilutionSeries> seriesDict)
        {
            this.seriesDict = seriesDict;
        }

        public bool Contains(WellIdentifier well)
        {
            return ContainsKey(well);
        }

        public bool Contains(WellIdentifier well, string dose)
        {
            return Contains(well) && this[well].ContainsKey(dose);
        }

        public bool Contains(WellIdentifier well, string dose, int channel)
        {
            return Contains(well, dose) && this[well][dose].ContainsKey(channel);
        }

        /// <summary>
        /// True when the stored binning's range covers the whole requested from..to.
        /// </summary>
        public bool Contains(WellIdentifier well, string dose, int channel, long from, long to)
        {
            return Contains(well, dose, channel) && this[well][dose][channel].From <= from && this[well][dose][channel].To >= to;
        }

        public void AddData(DataChunk<int> data, WellIdentifier wellID, InfoDose dose, int ch)
        {
            if (!Contains(wellID))
            {
                Add(wellID, new Dictionary<string, Dictionary<int, RawDataChannelBinning>>());
            }

            if (!Contains(wellID, dose.Label))
            {
                this[wellID].Add(dose.Label, new Dictionary<int, RawDataChannelBinning>());
            }

            // A channel binning is created on the first chunk with its bin count and Tick fixed,
            // and the finished handler is attached only here.
            if (!Contains(wellID, dose.Label, ch))
            {
                this[wellID][dose.Label][ch] = new RawDataChannelBinning(wellID, ch, GetBinCount(dose.Label, wellID), Tick, dose);
                this[wellID][dose.Label][ch].EvtBinningFinished += OnBinningFinished;
            }

            this[wellID][dose.Label][ch].Add(data);

            // Raised after every chunk, whether or not the chunk fell inside the binning.
            EvtBinningModified?.Invoke(this, new BinningModifiedEventArgs(wellID, dose.Label, ch));
        }

        private void OnBinningFinished(object sender, RawDataChannelBinning.BinningFinishedEventArgs e)
        {
            EvtBinningFinished?.Invoke(this, e);
        }

        public Binning Get(WellIdentifier wellID, string dose, int ch)
        {
            // Unlike GetAll, this does not check presence; a missing key throws
            // KeyNotFoundException.
            return this[wellID][dose][ch].Get();
        }

        public Binning GetAll(WellIdentifier wellID, string dose, int ch)
        {
            if (!Contains(wellID, dose, ch))
            {
                // An empty binning with range -1..-1 marks a missing entry.
                return new Binning(-1, -1);
            }

            return this[wellID][dose][ch].GetAll();
        }

        public event EventHandler<BinningModifiedEventArgs> EvtBinningModified;
        public event EventHandler<RawDataChannelBinning.BinningFinishedEventArgs> EvtBinningFinished;

        private int GetBinCount(string dose, WellIdentifier well)
        {
            if (fixedBinCount || !seriesDict.ContainsKey(well))
            {
                return BinCount;
            }

            var series = seriesDict[well];
            // Example: dose durations of 200 and 50 in the series give 4000 * 50 / 200 = 1000 bins
            // for the shorter dose; the well's series must contain this dose label.
            var maxDoseDuration = series.Select(x => x.To - x.From).Max();
            var currentDoseDuration = series[dose].To - series[dose].From;
            return (int)((double)BinCount * currentDoseDuration / maxDoseDuration);
        }

        public void Clear()
        {
            // Handlers are detached first, so cleared binnings no longer forward finish events to
            // this object.
            foreach (var well in Keys)
            {
                foreach (var dose in this[well].Keys)
                {
                    foreach (var ch in this[well][dose].Keys)
                    {
                        this[well][dose][ch].EvtBinningFinished -= OnBinningFinished;
                    }
                }
            }
            base.Clear();
        }

        public class BinningModifiedEventArgs : EventArgs
        {
            public BinningModifiedEventArgs(WellIdentifier well, string dose, int channel)
            {
                Channel = channel;
                Dose = dose;
                Well = well;
            }

            public int Channel { get; }

            public string Dose { get; }

            public WellIdentifier Well { get; }
        }
    }
}
