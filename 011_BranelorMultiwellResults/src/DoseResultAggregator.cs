using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Results
{
    /// <summary>
    /// Holds one DoseResponseResult per enParameter value for a single dose, keyed by well.
    /// </summary>
    public class DoseResultAggregator
    {
        /// <summary>
        /// Gets the aggregated parameters.
        /// </summary>
        /// <value>
        /// The aggregated.
        /// </value>
        internal Dictionary<enParameter, DoseResponseResult> Aggregated { get; }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public DoseResultAddress Address { get; }

        /// <summary>
        /// Occurs when some mean changed for a parameter.
        /// </summary>
        public event EventHandler<MeanChangedEventArgs> EvtMeanChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoseResultAggregator"/> class.
        /// </summary>
        /// <param name="address">Address.</param>
        public DoseResultAggregator(DoseResultAddress address)
        {
            Address = address;
            Aggregated = new Dictionary<enParameter, DoseResponseResult>();
            // One result is created for every enParameter value, so Aggregated[parameter] never
            // throws for a defined parameter until Clear has run.
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                var res = new DoseResponseResult(address, parameter);
                res.EvtMeanChanged += OnAggregateChanged;
                Aggregated.Add(parameter, res);
            }
        }

        /// <summary>
        /// Raises the aggregate changed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void OnAggregateChanged(object sender, AggregatedResult<Utilities.WellIdentifier, DoseResultAddress>.MeanChangedEventArgs e)
        {
            EvtMeanChanged?.Invoke(this, new MeanChangedEventArgs(Address, e.Parameter));
        }

        /// <summary>
        /// Merges the specified aggregator result.
        /// </summary>
        /// <param name="agg">Aggregatore.</param>
        internal void Merge(DoseResultAggregator agg)
        {
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                // Raw means go through Set so the target's aggregate statistics include merged
                // wells; the remaining values are written straight into the target's dictionaries.
                foreach (var resultID in agg.Aggregated[parameter].RawMeans)
                {
                    if (agg.Aggregated[parameter].HasBaseLine(resultID.Key))
                    {
                        // Setting the baseline first lets SetBaseLine raise its own change event,
                        // in addition to the one raised for each parameter below.
                        Aggregated[parameter].SetBaseLine(resultID.Key, 
                            agg.Aggregated[parameter].GetBaseLine(resultID.Key));
                    }
                    Aggregated[parameter].Set(resultID.Key,
                        agg.Aggregated[parameter].RawMeans[resultID.Key]);
                    // The same Statistic instance is shared with the source aggregator and not
                    // copied.
                    Aggregated[parameter].RawResults[resultID.Key] =
                        agg.Aggregated[parameter].RawResults[resultID.Key];
                    if (agg.Aggregated[parameter].NormalizedMeans.ContainsKey(resultID.Key))
                    {
                        Aggregated[parameter].NormalizedMeans[resultID.Key] =
                            agg.Aggregated[parameter].NormalizedMeans[resultID.Key];
                    }
                }
                EvtMeanChanged?.Invoke(this, new MeanChangedEventArgs(Address, parameter));
            }
        }

        /// <summary>
        /// Removes the well related results from the aggregator.
        /// </summary>
        internal void Clear()
        {
            foreach (var aggregated in Aggregated.Values)
            {
                // Handlers are detached before the results are replaced, so results that were
                // dropped no longer forward changes to this aggregator.
                aggregated.EvtMeanChanged -= OnAggregateChanged;
            }
            Aggregated.Clear();
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                // Rebuilt with the same address and parameters, so Aggregated always holds every
                // parameter after Clear.
                var res = new DoseResponseResult(Address, parameter);
                res.EvtMeanChanged += OnAggregateChanged;
                Aggregated.Add(parameter, res);
            }
        }

        internal void Remove(WellResultAddress address)
        {
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                if (Aggregated[parameter].RawMeans.ContainsKey(address.WellID))
                {
                    Aggregated[parameter].Remove(address.WellID);
                }
            }
        }

        internal void Add(WellResultAddress address)
        {
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                // Only count parameters get a zero entry for a new well, so a well with no events
                // still counts toward the dose mean.
                if (!Aggregated[parameter].RawMeans.ContainsKey(address.WellID) && IsCountParameter(parameter))
                {
                    Aggregated[parameter].Set(address.WellID, 0d);
                }
            }
        }

        internal void SetWellResult(enParameter parameter, AggregatedResult<int, WellResultAddress> result,
                                    bool forceClear)
        {
            // For non-count parameters a well without raw values is removed rather than counted as
            // zero; count parameters keep their zero.
            if (forceClear || (result.RawResult.Count == 0 && !IsCountParameter(parameter)))
            {
                Aggregated[parameter].Remove(result.Address.WellID);
            }
            else
            {
                // With a single entry its own CV is used; with several, the CV of the spread of
                // their means is used.
                if (result.CVs.Count == 1)
                {
                    Aggregated[parameter].SetCV(result.Address.WellID, result.CVs.Values.First());
                }
                else
                {
                    Aggregated[parameter].SetCV(result.Address.WellID, result.RawResult.CV);
                }
                // Set is called after SetCV, so the change event fired by Set already reflects the
                // new CV.
                Aggregated[parameter].Set(result.Address.WellID, result.RawResult.Mean);
            }
        }

        /// <summary>
        /// Determines whether the parameter is a count parameter.
        /// </summary>
        /// <returns><c>true</c> if this instance is count parameter the specified parameter; otherwise, <c>false</c>.</returns>
        /// <param name="parameter">Parameter.</param>
        private bool IsCountParameter(enParameter parameter)
        {
            return parameter == enParameter.NetworkBurstCount
                        || parameter == enParameter.SpikeCount
                        || parameter == enParameter.BurstCount;
        }

        /// <summary>
        /// Encapsulates the signatures in case of mean changed event.
        /// </summary>
        public class MeanChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the result address.
            /// </summary>
            /// <value>
            /// The result address.
            /// </value>
            public DoseResultAddress ResultAddress { get; }

            /// <summary>
            /// Gets the parameter.
            /// </summary>
            /// <value>
            /// The parameter.
            /// </value>
            public enParameter Parameter { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="MeanChangedEventArgs"/> class.
            /// </summary>
            /// <param name="address">Address.</param>
            /// <param name="parameter">Parameter.</param>
            public MeanChangedEventArgs(DoseResultAddress address, enParameter parameter)
            {
                ResultAddress = address;
                Parameter = parameter;
            }
        }

    }

    /// <summary>
    /// Represents a mean result from a dose.
    /// </summary>
    public class DoseResponseResult: AggregatedResult<Utilities.WellIdentifier, DoseResultAddress>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoseResponseResult"/> class.
        /// </summary>
        /// <param name="address">Address.</param>
        /// <param name="parameter">Parameter.</param>
        public DoseResponseResult(DoseResultAddress address, enParameter parameter) : base(address, parameter)
        {
        }
    }

}
