using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Results
{
    /// <summary>
    /// Represents a mean result with its raw and normalized values.
    /// </summary>
    /// <typeparam name="TID">Result identifier type.</typeparam>
    /// <typeparam name="TAdd">Address type.</typeparam>
    public class AggregatedResult<TID, TAdd> where TAdd: DoseResultAddress
    {
        /// <summary>
        /// Gets the raw result.
        /// </summary>
        public Utilities.Statistic RawResult { get; private set; }

        /// <summary>
        /// Gets the normalized result.
        /// </summary>
        public Utilities.Statistic NormalizedResult { get; private set; }

        /// <summary>
        /// Gets the raw means.
        /// </summary>
        public Dictionary<TID, double> RawMeans { get; }

        /// <summary>
        /// Gets the normalized means.
        /// </summary>
        public Dictionary<TID, double> NormalizedMeans { get; }

        /// <summary>
        /// Gets the raw results.
        /// </summary>
        /// <value>
        /// The raw results.
        /// </value>
        public Dictionary<TID, Utilities.Statistic> RawResults { get; }

        /// <summary>
        /// Gets the base line.
        /// </summary>
        /// <value>
        /// The base line.
        /// </value>
        public Dictionary<TID, double> BaseLine { get; }

        /// <summary>
        /// Gets the coefficient of variants for the mean entries. 
        /// An externally set value takes precedence over the computed one.
        /// </summary>
        /// <value>
        /// The cvs.
        /// </value>
        public Dictionary<TID, double> CVs
        {
            // Builds a new dictionary on every read, so callers get a snapshot and changes to it
            // do not reach the stored values.
            get
            {
                lock (accessLock)
                {
                    return RawResults.Keys.ToDictionary(x => x, x =>
                     {
                         // An externally set CV for an entry always wins over the CV computed from
                         // its raw values; entries that are only in externalCVs are not listed
                         // because the keys come from RawResults.
                         if (externalCVs.ContainsKey(x))
                             return externalCVs[x];
                         return RawResults[x].CV;
                     });
                }
            }
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public TAdd Address { get; }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        public enParameter Parameter { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregatedResult{A, T}"/> class.
        /// </summary>
        /// <param name="address">Address.</param>
        /// <param name="parameter">Parameter.</param>
        public AggregatedResult(TAdd address, enParameter parameter)
        {
            Address = address;
            Parameter = parameter;
            RawResult = new Utilities.Statistic();
            NormalizedResult = new Utilities.Statistic();
            RawMeans = new Dictionary<TID, double>();
            NormalizedMeans = new Dictionary<TID, double>();
            BaseLine = new Dictionary<TID, double>();
            RawResults = new Dictionary<TID, Utilities.Statistic>();
            externalCVs = new Dictionary<TID, double>();
        }

        /// <summary>
        /// Occurs when mean changed.
        /// </summary>
        public event EventHandler<MeanChangedEventArgs> EvtMeanChanged;

        /// <summary>
        /// Copy from the specified result.
        /// </summary>
        /// <param name="source">Source.</param>
        public void Copy(AggregatedResult<TID, TAdd> source)
        {
            // The source is read under its own lock, the one its writers take, so a copy can be
            // made while other threads change the source.
            lock (source.accessLock)
            lock (accessLock)
            {
                BaseLine.Clear();
                RawMeans.Clear();
                RawResults.Clear();
                externalCVs.Clear();
                // ToList takes the keys first, so the loop does not enumerate the source
                // dictionary directly.
                foreach (TID resultID in source.RawResults.Keys.ToList())
                {
                    Utilities.Statistic stat = source.RawResults[resultID];
                    RawMeans.Add(resultID, stat.Mean);
                    // Each statistic is rebuilt from mean, standard deviation and count, so the
                    // copy shares no Statistic instance with the source.
                    RawResults.Add(resultID, new Utilities.Statistic(stat.Mean, stat.StdDev, stat.Count));
                    if (source.BaseLine.ContainsKey(resultID))
                    {
                        BaseLine.Add(resultID, source.BaseLine[resultID]);
                    }
                    if (source.externalCVs.ContainsKey(resultID))
                    {
                        externalCVs.Add(resultID, source.externalCVs[resultID]);
                    }
                }
                // The aggregate statistics and normalized means are rebuilt from the copied
                // entries rather than copied over, so they always match the new per-entry values.
                Recompute();
            }
            // Raised after the lock is released, so handlers that call back into this instance do
            // not run while the lock is held.
            SignalResultChanged();
        }

        /// <summary>
        /// Recompute mean and resutlts.
        /// </summary>
        private void Recompute()
        {
            // Clear normalized means
            NormalizedMeans.Clear();
            // New Statistic instances replace the old ones instead of being cleared, so a
            // reference taken earlier keeps the old aggregate values.
            RawResult = new Utilities.Statistic();
            NormalizedResult = new Utilities.Statistic();

            // For each result entry
            foreach (TID resultID in RawMeans.Keys)
            {
                // First add raw value
                RawResult.Add(RawMeans[resultID]);

                // Add normalized if any
                if (HasBaseLine(resultID))
                {
                    // A baseline of zero gives an infinite or NaN normalized mean here; nothing in
                    // this class guards against it. For example, a mean of 12 over a baseline of 4
                    // gives 3.
                    NormalizedMeans.Add(resultID, RawResults[resultID].Mean / BaseLine[resultID]);
                    NormalizedResult.Add(NormalizedMeans[resultID]);
                }
            }
        }

        /// <summary>
        /// Add the results to the mean or creates one if it doesn't exist yet.
        /// </summary>
        /// <param name="id">Result identifier.</param>
        /// <param name="value">Value.</param>
        internal void Add(TID id, double value)
        {
            // Every change to an entry also updates RawResult and NormalizedResult, so both
            // aggregates keep exactly one value per entry, which is that entry's mean.
            lock (accessLock)
            {
                // New result
                if (!RawResults.ContainsKey(id))
                {
                    RawResults.Add(id, new Utilities.Statistic());
                    RawResults[id].Add(value);

                    // Update mean
                    RawMeans[id] = value;
                    // For a new entry the mean is the single value itself. It is added to the
                    // aggregate once, and later values only update it.
                    RawResult.Add(value);
                }
                else
                {
                    RawResults[id].Add(value);

                    // Update mean
                    RawResult.Update(RawMeans[id], RawResults[id].Mean);
                    RawMeans[id] = RawResults[id].Mean;
                }

                // Update Norm
                if (HasBaseLine(id))
                {
                    if (NormalizedMeans.ContainsKey(id))
                    {
                        double normValue = RawResults[id].Mean / BaseLine[id];
                        NormalizedResult.Update(NormalizedMeans[id], normValue);
                        NormalizedMeans[id] = normValue;
                    }
                    else
                    {
                        // For a first normalized value the raw value is divided by the baseline
                        // directly. That works only because the entry's mean equals this value
                        // when nothing was normalized before.
                        value /= BaseLine[id];
                        NormalizedResult.Add(value);
                        NormalizedMeans.Add(id, value);
                    }
                }
            }
            // Raised even when the event has no subscribers in this class, and outside the lock.
            SignalResultChanged();
        }

        /// <summary>
        /// Set/replaces the results for a result entry. Replaces the result if it already exists.
        /// </summary>
        /// <param name="id">Result identifier.</param>
        /// <param name="values">Values.</param>
        internal void Set(TID id, List<double> values)
        {
            lock (accessLock)
            {
                // Raw values must be updated before normalized ones, because SetNormalized reads
                // the new RawResults mean.
                SetRaw(id, values);

                // Update Norm
                if (HasBaseLine(id))
                {
                    SetNormalized(id, values);
                }
            }
            SignalResultChanged();
        }

        /// <summary>
        /// Set/replaces the results for a result entry. Replaces the result if it already exists.
        /// </summary>
        /// <param name="id">Result identifier.</param>
        /// <param name="value">Value.</param>
        internal void Set(TID id, double value)
        {
            Set(id, new List<double>() { value });
        }

        /// <summary>
        /// Remove the entry from the mean dictionary.
        /// </summary>
        /// <param name="id">Result identifier.</param>
        internal void Reset(TID id)
        {
            // An empty list makes SetRaw and SetNormalized drop the entry from the means and
            // aggregates, but the baseline and external CV stay in place.
            Set(id, new List<double>());
        }

        /// <summary>
        /// Overrides the coefficient of variation with an external entry.
        /// </summary>
        /// <param name="id">Result identifier.</param>
        /// <param name="cv">Cv.</param>
        internal void SetCV(TID id, double cv)
        {
            lock (accessLock)
            {
                // Does not raise EvtMeanChanged, so views learn about a new CV only with the next
                // change that does raise it.
                externalCVs[id] = cv;
            }
        }

        /// <summary>
        /// Must be called with accessLock held. An empty list removes the entry; an empty list for
        /// an unknown id does nothing.
        /// </summary>
        private void SetRaw(TID id, List<double> values)
        {
            if (RawResults.ContainsKey(id))
            {
                if (values.Count > 0)
                {
                    RawResults[id].Set(values);
                    // The whole raw aggregate is rebuilt from every entry's mean rather than
                    // updated for this one entry.
                    RawResult.Set(RawResults.Select(x => x.Value.Mean).ToList());
                    RawMeans[id] = RawResults[id].Mean;
                }
                else
                {
                    RawResults.Remove(id);
                    RawResult.Remove(RawMeans[id]);
                    RawMeans.Remove(id);
                }
            }
            else if (values.Count > 0)
            {
                RawResults.Add(id, new Utilities.Statistic());
                RawResults[id].Set(values);
                RawMeans[id] = RawResults[id].Mean;
                RawResult.Add(RawMeans[id]);
            }
        }

        /// <summary>
        /// Must be called with accessLock held and after SetRaw, because it reads the updated raw
        /// mean and needs a baseline for id.
        /// </summary>
        private void SetNormalized(TID id, List<double> values)
        {
            if (NormalizedMeans.ContainsKey(id))
            {
                if (values.Count > 0)
                {
                    double normValue = RawResults[id].Mean / BaseLine[id];
                    NormalizedResult.Update(NormalizedMeans[id], normValue);
                    NormalizedMeans[id] = normValue;
                }
                else
                {
                    NormalizedResult.Remove(NormalizedMeans[id]);
                    NormalizedMeans.Remove(id);
                }
            }
            else if (values.Count > 0)
            {
                double normValue = RawResults[id].Mean / BaseLine[id];
                NormalizedResult.Add(normValue);
                NormalizedMeans.Add(id, normValue);
            }
        }

        /// <summary>
        /// Sets the base line value of a result entry.
        /// </summary>
        /// <param name="id">Result identifier.</param>
        /// <param name="baseLineValue">Base line value.</param>
        internal void SetBaseLine(TID id, double baseLineValue)
        {
            lock (accessLock)
            {
                // A baseline may be set before any raw value exists; the normalized mean is then
                // created by the first Add or Set.
                BaseLine[id] = baseLineValue;

                // Update normalized mean
                if (RawMeans.ContainsKey(id))
                {
                    // Uses RawMeans here, while Add and Set use RawResults[id].Mean; the two stay
                    // equal as long as every change goes through this class.
                    double normValue = RawMeans[id] / baseLineValue;

                    if (NormalizedMeans.ContainsKey(id))
                    {
                        NormalizedResult.Update(NormalizedMeans[id], normValue);
                    }
                    else
                    {
                        NormalizedResult.Add(normValue);
                    }
                    NormalizedMeans[id] = normValue;
                }
            }
            SignalResultChanged();
        }

        /// <summary>
        /// Remove the result entry from the base line.
        /// </summary>
        /// <param name="id">Result identifier.</param>
        internal void RemoveBaseLine(TID id)
        {
            lock (accessLock)
            {
                // Without a baseline there can be no normalized entry, so the checks are nested
                // inside this one.
                if (HasBaseLine(id))
                {
                    if (NormalizedMeans.ContainsKey(id))
                    {
                        NormalizedResult.Remove(NormalizedMeans[id]);
                        NormalizedMeans.Remove(id);
                    }
                    BaseLine.Remove(id);
                }
            }
            SignalResultChanged();
        }

        /// <summary>
        /// Determines whether the result entry contains a base line.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance has base line; otherwise, <c>false</c>.
        /// </returns>
        /// <param name="id">Identifier.</param>
        internal bool HasBaseLine(TID id)
        {
            return BaseLine.ContainsKey(id);
        }

        /// <summary>
        /// Gets the base line value of the result entry.
        /// </summary>
        /// <returns>The base line.</returns>
        /// <param name="id">Identifier.</param>
        internal double GetBaseLine(TID id)
        {
            // NaN marks a missing baseline, so callers can tell it apart from a real baseline of
            // zero.
            if (HasBaseLine(id))
            {
                return BaseLine[id];
            }
            return double.NaN;
        }

        /// <summary>
        /// Remove the mean and results for the specifed result entry.
        /// </summary>
        /// <param name="id">Identifier.</param>
        internal void Remove(TID id)
        {
            lock (accessLock)
            {
                // Removing an unknown id is allowed: only its external CV, if any, is dropped, and
                // the event still fires.
                if (RawMeans.ContainsKey(id))
                {
                    if (HasBaseLine(id))
                    {
                        NormalizedResult.Remove(NormalizedMeans[id]);
                        NormalizedMeans.Remove(id);
                    }
                    RawResult.Remove(RawMeans[id]);
                    RawMeans.Remove(id);
                    RawResults.Remove(id);
                }

                if (externalCVs.ContainsKey(id))
                {
                    externalCVs.Remove(id);
                }
            }

            SignalResultChanged();
        }

        /// <summary>
        /// Signals the result changed.
        /// </summary>
        private void SignalResultChanged()
        {
            // Only the parameter is passed, so listeners cannot tell from the arguments which
            // entry changed.
            EvtMeanChanged?.Invoke(this, new MeanChangedEventArgs(Parameter));
        }

        /// <summary>
        /// Mean changed event arguments.
        /// </summary>
        public class MeanChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the parameter.
            /// </summary>
            public enParameter Parameter { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="AggregatedResult{A, T}.MeanChangedEventArgs"/> class.
            /// </summary>
            /// <param name="parameter">Parameter.</param>
            public MeanChangedEventArgs(enParameter parameter)
            {
                Parameter = parameter;
            }
        }

        /// <summary>
        /// Synchronization variable
        /// </summary>
        private readonly object accessLock = new object();

        /// <summary>
        /// Control externally the cv values.
        /// </summary>
        private readonly Dictionary<TID, double> externalCVs;
    }
}
