/*
 * Collects one channel's cardiac results: sodium peaks, the RR intervals between consecutive
 * peaks, a heartbeat average, and QT interval candidates with one selected interval. Producers
 * call the internal Add/Set methods. Each update is stored under the shared base-class lock, then
 * announced through a typed event and SignalParameterChanged, or through SignalResultsReset after
 * Clear and Read. QT candidates are kept per detection target, and the selected interval follows
 * the current target unless it was set by hand. Write and Read turn the whole state into an XML
 * element and back, and Read also accepts older format versions.
 */
using Branelor.CardioTools;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.Multiwell.Results
{
    /// <summary>
    /// Implementation of channel result collector that collects heart beat signals and derived parameters.
    /// </summary>
    public class ResultsChannelCardio : ResultsChannel
    {
        /// <summary>Version of the channel result format.</summary>
        private const int writeVersion = 5;
        /// <summary>
        /// Used both as the XML element name in Write and as the name Read requires before it will
        /// parse anything.
        /// </summary>
        private const string name = "ResultsChannelCardio";

        /// <summary>
        /// Peaks in arrival order; each RR interval is measured between a peak and the one stored
        /// just before it.
        /// </summary>
        private List<NaPeak> naPeaks;
        /// <summary>
        /// One slot for every enTDetectionTarget value, with null meaning no candidate yet; the
        /// indexer reads elsewhere rely on every key being present.
        /// </summary>
        private Dictionary<enTDetectionTarget, QTIntervalAve> selectedQTIntervals;
        /// <summary>
        /// The interval currently reported for the channel; normally the candidate for
        /// detectionTarget, but it can also be set directly.
        /// </summary>
        private QTIntervalAve selectedQTInterval;
        private enTDetectionTarget detectionTarget;
        /// <summary>
        /// Only positive differences between consecutive peak timestamps are stored here, so its
        /// length can be shorter than naPeaks.Count - 1.
        /// </summary>
        private List<long> rrIntervals;
        private Average average;

        /// <summary>
        /// Enables or disables the QT analysis
        /// </summary>
        public Boolean AnalyzeQT { get; set; }

        /// <summary>
        /// Event that is fired when a new NaPeak arrives.
        /// </summary>
        public event EventHandler<NaPeakEventArgs> EvtNewNaPeak;

        /// <summary>
        /// Event that is fired when there is a new QTInterval.
        /// </summary>
        public event EventHandler<QTIntervalEventArgs> EvtNewQTInterval;

        /// <summary>
        /// Event that is fired when a new RRInterval arrives.
        /// </summary>
        public event EventHandler<RRIntervalEventArgs> EvtNewRRInterval;

        /// <summary>
        /// Event that is fired when a the current average of the hearbeat changes.
        /// </summary>
        public event EventHandler<AverageEventArgs> EvtNewAverage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsChannelCardio"/> class.
        /// </summary>
        /// <param name="parentSegment">The parent segment.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="exponent">The exponent.</param>
        internal ResultsChannelCardio(ResultsSegment parentSegment, int id, int exponent) :
            base(id, parentSegment)
        {
            naPeaks = new List<NaPeak>();
            rrIntervals = new List<long>();
            average = new Average();
            // Passed to every NaPeak and QTIntervalAve that Read creates, so objects restored from
            // XML use this channel's exponent.
            this.signalExponent = exponent;
            selectedQTInterval = null;
            InitializeSelectedQTIntervals();
            // Starts at the enum's zero value, so candidates for that target become the selection
            // until SetDetectionTarget changes it.
            detectionTarget = default(enTDetectionTarget);

            AnalyzeQT = true;
        }

        /// <summary>
        /// Replaces the dictionary with a new one instead of clearing it, so any reference handed
        /// out earlier by GetQTIntervalCandidates keeps the old contents.
        /// </summary>
        private void InitializeSelectedQTIntervals()
        {
            selectedQTIntervals = new Dictionary<enTDetectionTarget, QTIntervalAve>();
            // Adds one null entry per enum value, which is what lets indexer reads by target find
            // a key for every defined value.
            foreach (var target in Enum.GetValues(typeof(enTDetectionTarget)))
                selectedQTIntervals.Add((enTDetectionTarget)target, null);
        }

        /// <summary>
        /// Write a NaPeak into the channel result
        /// </summary>
        internal void AddNaPeak(NaPeak peak, enHBTimeStampType timeStampType, bool ignoreRRInterval)
        {
            // Stays 0 unless a positive interval is computed, and 0 suppresses the RR step below.
            long rrInterval = 0;
            lock (syncLock)
            {
                this.naPeaks.Add(peak);

                // The first peak has no predecessor. When ignoreRRInterval is true the peak is
                // still stored, so the next peak measures its interval from this one.
                if (naPeaks.Count > 1 && ignoreRRInterval == false)
                {
                    long timestamp = peak.GetTimeStamp(timeStampType);
                    long lasttimestamp = naPeaks[naPeaks.Count - 2].GetTimeStamp(timeStampType);
                    // Example: previous timestamp 1000 and new timestamp 1850 give 850. Equal or
                    // earlier timestamps give 0 or a negative value, which is not recorded.
                    rrInterval = timestamp - lasttimestamp;
                }
            }

            // Raised outside the lock, so handlers can call the getters without waiting on this
            // channel.
            EvtNewNaPeak?.Invoke(this, new NaPeakEventArgs(GetResultAddress(), peak));

            SignalParameterChanged(enResultsInput.NaPeak);

            if (rrInterval > 0)
            {
                // Takes the lock again because the first block has been released; the interval is
                // appended only after the peak event has been raised.
                lock (syncLock) rrIntervals.Add(rrInterval);
                EvtNewRRInterval?.Invoke(this, new RRIntervalEventArgs(GetResultAddress(), rrInterval));
                SignalParameterChanged(enResultsInput.RRInterval);
            }
        }

        /// <summary>
        /// Sets the na peaks.
        /// </summary>
        /// <param name="peaks">List of NaPeaks to set</param>
        /// <param name="timeStampType">Timestamp type used to compute the RR intervals</param>
        internal void SetNaPeaks(List<NaPeak> peaks, enHBTimeStampType timeStampType)
        {
            // Both lists are emptied before refilling, so the new peaks replace the old results
            // instead of being appended to them.
            lock (syncLock)
            {
                naPeaks.Clear();
                rrIntervals.Clear();
            }

            foreach (NaPeak p in peaks)
            {
                long rrInterval = 0;
                lock (syncLock)
                {
                    // Same interval rule as AddNaPeak, with no option to skip an interval: each
                    // peak after the first is compared with its predecessor in the given list.
                    naPeaks.Add(p);

                    if (naPeaks.Count > 1)
                    {
                        long timestamp = p.GetTimeStamp(timeStampType);
                        long lasttimestamp = naPeaks[naPeaks.Count - 2].GetTimeStamp(timeStampType);
                        rrInterval = timestamp - lasttimestamp;
                    }
                }

                // Events are raised once per peak, but the parameter-changed signals are sent only
                // once, after the loop.
                EvtNewNaPeak?.Invoke(this, new NaPeakEventArgs(GetResultAddress(), p));

                if (rrInterval > 0)
                {
                    lock (syncLock) rrIntervals.Add(rrInterval);
                    EvtNewRRInterval?.Invoke(this, new RRIntervalEventArgs(GetResultAddress(), rrInterval));
                }
            }

            // Both signals are sent even when peaks is empty or no positive interval was found.
            SignalParameterChanged(enResultsInput.NaPeak);
            SignalParameterChanged(enResultsInput.RRInterval);
        }

        /// <summary>
        /// Sets the QT interval for a chosen detection target.
        /// </summary>
        internal void SetQTIntervalCandidateForSelection(enTDetectionTarget target, QTIntervalAve qt,bool overwriteManual = true)
        {
            lock (syncLock)
            {
                // The candidate is always stored, even when it does not become the selection.
                selectedQTIntervals[target] = qt;
                // Replaces the selection only for the current target, and only if there is no
                // selection, the selection was not changed by hand, or overwriteManual is true.
                // Example: with overwriteManual false and a manually changed selection, the new
                // candidate is stored but not selected.
                if (target == this.detectionTarget && ((selectedQTInterval == null || !selectedQTInterval.ManuallyChanged) || overwriteManual))
                {
                    selectedQTInterval = qt;

                    EvtNewQTInterval?.Invoke(this, new QTIntervalEventArgs(GetResultAddress(), selectedQTInterval));
                    SignalParameterChanged(enResultsInput.QTInterval);
                }
            }
        }

        /// <summary>
        /// Sets the detection target and change selected QT interval accordingly.
        /// </summary>
        internal void SetDetectionTarget(enTDetectionTarget target)
        {
            lock (syncLock)
            {
                // Re-setting the same target does nothing. A new target takes its stored
                // candidate, which can be null, even over a manually changed selection.
                if (target != detectionTarget)
                {
                    selectedQTInterval = selectedQTIntervals[target];

                    EvtNewQTInterval?.Invoke(this, new QTIntervalEventArgs(GetResultAddress(), selectedQTInterval));
                    SignalParameterChanged(enResultsInput.QTInterval);
                }

                // Assigned after the comparison above, so the check sees the previous target.
                detectionTarget = target;
            }
        }

        /// <summary>
        /// Sets the current selected/manual selected Q-T interval
        /// </summary>
        internal void SetSelectedQTInterval(QTIntervalAve qt)
        {
            lock (syncLock)
            {
                // Sets the selection without storing it as a candidate, so a later
                // SetDetectionTarget switch replaces it with the stored candidate.
                selectedQTInterval = qt;
            }

            EvtNewQTInterval?.Invoke(this, new QTIntervalEventArgs(GetResultAddress(), selectedQTInterval));
            SignalParameterChanged(enResultsInput.QTInterval);
        }

        /// <summary>
        /// Sets the average
        /// </summary>
        internal void SetAverage(Average avg)
        {
            lock (syncLock)
            {
                // The old average is replaced as a whole rather than updated in place.
                average = avg;
            }

            EvtNewAverage?.Invoke(this, new AverageEventArgs(GetResultAddress(), avg));
            SignalParameterChanged(enResultsInput.Average);
        }

        /// <summary>
        /// Gets the list of Na peaks.
        /// </summary>
        public List<NaPeak> GetNaPeaks()
        {
            lock (syncLock)
            {
                // Returns the list the channel keeps changing; the lock covers only the read of
                // the reference, not the caller's later use of it.
                return naPeaks;
            }
        }

        /// <summary>
        /// Gets the average.
        /// </summary>
        public Average GetAverage()
        {
            lock (syncLock)
            {
                return average;
            }
        }

        /// <summary>
        /// Gets the selected qt interval.
        /// </summary>
        public QTIntervalAve GetSelectedQTInterval()
        {
            lock (syncLock)
            {
                return selectedQTInterval;
            }
        }

        /// <summary>
        /// Gets a QT-Interval candidate for certain detection target
        /// </summary>
        public QTIntervalAve GetQTIntervalCandidateForSelection(enTDetectionTarget target)
        {
            lock (syncLock)
            {
                // Null means no candidate has been set for that target since the last
                // initialization.
                return selectedQTIntervals[target];
            }
        }

        /// <summary>
        /// Returns the current dictionary object. ClearQTIntervals, Clear and Read swap in a new
        /// one, so a held reference does not see later changes.
        /// </summary>
        public Dictionary<enTDetectionTarget, QTIntervalAve> GetQTIntervalCandidates()
        {
            lock (syncLock)
            {
                return selectedQTIntervals;
            }
        }

        /// <summary>
        /// Gets the detection target.
        /// </summary>
        public enTDetectionTarget GetDetectionTarget()
        {
            lock (syncLock)
            {
                return detectionTarget;
            }
        }

        /// <summary>
        /// Clears the q-t intervals. (e.g. for first beat calculation)
        /// </summary>
        internal void ClearQTIntervals()
        {
            lock (syncLock)
            {
                // The candidates are reset but the detection target is kept, so the next candidate
                // for that target becomes the selection again.
                InitializeSelectedQTIntervals();
                selectedQTInterval = null;
            }
            // Only the parameter signal is sent; EvtNewQTInterval is not raised for the cleared
            // selection.
            SignalParameterChanged(enResultsInput.QTInterval);
        }

        public List<long> GetRRIntervals()
        {
            lock (syncLock)
            {
                return rrIntervals;
            }
        }

        /// <summary>
        /// Clears all results from channel.
        /// </summary>
        internal void Clear()
        {
            // Resets the result data; AnalyzeQT, the detection target, ID and IsActive stay
            // unchanged.
            lock (syncLock)
            {
                naPeaks.Clear();
                rrIntervals.Clear();
                average = new Average();

                InitializeSelectedQTIntervals();
                selectedQTInterval = null;
            }
            // Sent outside the lock, once, in place of the individual per-parameter signals.
            SignalResultsReset();
        }

        /// <summary>
        /// Inherited from <see cref="ResultsChannel"/>
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            lock (syncLock)
            {
                writer.WriteStartElement(name);

                // Read uses this number to choose between the RR interval layouts and to accept
                // the older QT elements.
                writer.WriteAttributeString("Version", writeVersion.ToString());

                writer.WriteElementString("ID", ID.ToString());

                writer.WriteElementString("Active", IsActive.ToString());

                // Write NaPeaks
                writer.WriteStartElement("NaPeaks");
                writer.WriteAttributeString("Count", naPeaks.Count.ToString());
                foreach (var d in naPeaks)
                {
                    d.Write(writer);
                }
                writer.WriteEndElement();

                // Write RR Intervals
                writer.WriteStartElement("RRIntervals");
                writer.WriteAttributeString("Count", rrIntervals.Count.ToString());
                // Intervals are stored as one space-separated attribute, e.g. 850 and 900 become
                // "850 900"; Read splits this string for version 5 and later.
                writer.WriteAttributeString("Intervals", String.Join(" ", rrIntervals));
                writer.WriteEndElement();

                // Write selected QT Interval candidates
                writer.WriteStartElement("QTIntervalCandidatesForDetection");
                // Always one child per enum value, because the dictionary holds every key; a Count
                // of 0 marks a target without a candidate.
                writer.WriteAttributeString("Count", selectedQTIntervals.Count.ToString());
                // The loop variable hides the field of the same name. Inside the loop it is the
                // key/value pair, and the field is used again after the loop.
                foreach (var selectedQTInterval in selectedQTIntervals)
                {
                    writer.WriteStartElement("SelectedQTInterval");

                    writer.WriteAttributeString("DetectionTarget", selectedQTInterval.Key.ToString());
                    writer.WriteAttributeString("Count", selectedQTInterval.Value == null ? "0" : "1");
                    if (selectedQTInterval.Value != null)
                        selectedQTInterval.Value.Write(writer);

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Write currently selected QT Interval
                writer.WriteStartElement("SelectedQTInterval");
                // The detection target itself is not written, so after Read the channel keeps
                // whatever target it already had.
                writer.WriteAttributeString("Count", selectedQTInterval == null ? "0" : "1");
                if (selectedQTInterval != null)
                    selectedQTInterval.Write(writer);
                writer.WriteEndElement();

                // flag for QT analysis
                writer.WriteElementString("AnalyzeQTIntervals", AnalyzeQT.ToString());

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Inherited from <see cref="ResultsChannel"/>
        /// </summary>
        protected override void CopyInternal(ResultsChannel source)
        {
            ResultsChannelCardio src = source as ResultsChannelCardio;
            // Copies nothing when the source is another kind of channel.
            if (src != null)
            {
                AnalyzeQT = src.AnalyzeQT;

                naPeaks.Clear();
                // The copy receives exactly the source's keys and values, so it matches the source
                // even if the source's dictionary was changed.
                selectedQTIntervals.Clear();
                rrIntervals.Clear();

                naPeaks.AddRange(src.naPeaks);
                foreach (var qt in src.selectedQTIntervals)
                    selectedQTIntervals.Add(qt.Key, qt.Value);
                selectedQTInterval = src.selectedQTInterval;
                detectionTarget = src.detectionTarget;
                rrIntervals.AddRange(src.rrIntervals);
                average = src.average;
            }
        }

        /// <summary>
        /// Inherited from <see cref="ResultsChannel"/>
        /// </summary>
        public override HashSet<enResultsInput> Read(XmlReader reader)
        {
            // Stays empty for version 4 and later; older files add ActiveChannels so the caller is
            // told that parameter came from an older format.
            HashSet<enResultsInput> readParams = new HashSet<enResultsInput>();

            lock (syncLock)
            {
                // Moves to the first node and then to its content, so reader.Name is checked
                // against the channel element name.
                reader.Read();
                reader.IsStartElement();

                int version = -1;
                if (name == reader.Name)
                {
                    version = int.Parse(reader.GetAttribute("Version"));
                    if (version < 4)
                    {
                        readParams.Add(enResultsInput.ActiveChannels);
                    }
                }
                else
                {
                    // Any other element aborts the read before any field has been changed.
                    throw new System.FieldAccessException("Cannot read Channel results from results file.");
                }

                // Reads child elements in any order until this channel's own end element; unknown
                // elements are skipped.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if ("ID" == reader.Name)
                        {
                            ID = int.Parse(reader.ReadString());
                        }
                        else if ("Active" == reader.Name)
                        {
                            IsActive = Boolean.Parse(reader.ReadString());
                        }
                        else if ("NaPeaks" == reader.Name)
                        {
                            // Each NaPeak reads its own XML from the current reader position;
                            // Count sets how many are expected.
                            naPeaks.Clear();
                            int countNaPeaks = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < countNaPeaks; ++i)
                            {
                                NaPeak p = new NaPeak(signalExponent);
                                p.Read(reader);
                                naPeaks.Add(p);
                            }
                        }
                        else if ("RRIntervals" == reader.Name)
                        {
                            rrIntervals.Clear();
                            int countRRIntervals = int.Parse(reader.GetAttribute("Count"));

                            // Before version 5 each interval was its own child element with an
                            // RRInterval attribute; a child without that attribute is skipped but
                            // still counts toward Count.
                            if (version < 5)
                            {
                                for (int i = 0; i < countRRIntervals; ++i)
                                {
                                    reader.Read();
                                    reader.IsStartElement();
                                    if (reader.GetAttribute("RRInterval") != null)
                                        rrIntervals.Add(long.Parse(reader.GetAttribute("RRInterval")));
                                }
                            }
                            else
                            {
                                var intervals = reader.GetAttribute("Intervals");
                                // An empty attribute means no intervals; splitting it would
                                // produce one empty token that long.Parse cannot read.
                                if (!String.IsNullOrEmpty(intervals))
                                {
                                    foreach (var inter in intervals.Split(' '))
                                    {
                                        rrIntervals.Add(long.Parse(inter));
                                    }
                                }
                            }
                        }
                        else if (("QTIntervals" == reader.Name) && (version < 3))
                        {
                            InitializeSelectedQTIntervals();
                            int countQTIntervals = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < countQTIntervals; ++i)
                            {
                                QTIntervalAve qt = new QTIntervalAve(signalExponent);
                                qt.Read(reader);
                                // last QT interval is selected
                                if (i == countQTIntervals - 1)
                                {
                                    selectedQTInterval = qt;
                                }
                            }
                        }
                        else if ("QTIntervalCandidatesForDetection" == reader.Name)
                        {
                            InitializeSelectedQTIntervals();

                            int countQTIntervals = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < countQTIntervals; ++i)
                            {
                                reader.Read();
                                // Skips whitespace and other non-element nodes until the next
                                // SelectedQTInterval child.
                                while (!reader.IsStartElement())
                                    reader.Read();
                                string detecTarget = reader.GetAttribute("DetectionTarget");
                                // Target names are parsed with Enum.Parse, so a name that is not a
                                // current enum member throws.
                                enTDetectionTarget target = (enTDetectionTarget)Enum.Parse(typeof(enTDetectionTarget), detecTarget);
                                if (int.Parse(reader.GetAttribute("Count")) == 1)
                                {
                                    QTIntervalAve qt = new QTIntervalAve(signalExponent);
                                    qt.Read(reader);
                                    // Entries with Count 0 leave the null placed there by
                                    // InitializeSelectedQTIntervals.
                                    selectedQTIntervals[target] = qt;
                                }
                            }
                        }
                        else if ("SelectedQTInterval" == reader.Name)
                        {
                            // The top-level selection is read separately from the candidates, so
                            // it can differ from the candidate for the current target, as with a
                            // manual selection.
                            int count = int.Parse(reader.GetAttribute("Count"));
                            if (count == 1)
                            {
                                selectedQTInterval = new QTIntervalAve(signalExponent);
                                selectedQTInterval.Read(reader);
                            }
                            else
                            {
                                selectedQTInterval = null;
                            }
                        }
                        else if ("AnalyzeQTIntervals" == reader.Name)
                        {
                            AnalyzeQT = Boolean.Parse(reader.ReadString());
                        }
                    }
                }
            }

            // Sent once after all elements have been read and the lock is released; no
            // per-parameter events are raised during Read.
            SignalResultsReset();

            return readParams;
        }


        /// <summary>
        /// Event arguments for NaPeak events.
        /// </summary>
        public class NaPeakEventArgs : BaseResults.NewResultEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="NaPeakEventArgs"/> class.
            /// </summary>
            /// <param name="address">The address.</param>
            /// <param name="naPeak">The na peak.</param>
            public NaPeakEventArgs(ChannelResultAddress address, NaPeak naPeak)
                : base(address)
            {
                this.NaPeak = naPeak;
            }

            /// <summary>Gets the na peak.</summary>
            public NaPeak NaPeak { get; }
        }

        /// <summary>
        /// Event arguments for QTInterval events.
        /// </summary>
        public class QTIntervalEventArgs : BaseResults.NewResultEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="QTIntervalEventArgs" /> class.
            /// </summary>
            /// <param name="address">The address.</param>
            /// <param name="qtInterval">The qt interval.</param>
            public QTIntervalEventArgs(ChannelResultAddress address, QTIntervalAve qtInterval)
                : base(address)
            {
                this.QTInterval = qtInterval;
            }

            /// <summary>Gets the qt interval.</summary>
            public QTIntervalAve QTInterval { get; }
        }

        /// <summary>
        /// Event arguments for RRInterval events.
        /// </summary>
        public class RRIntervalEventArgs : BaseResults.NewResultEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RRIntervalEventArgs"/> class.
            /// </summary>
            /// <param name="address">The channel result address.</param>
            /// <param name="rrInterval">The RR interval in microseconds.</param>
            public RRIntervalEventArgs(ChannelResultAddress address, long rrInterval)
                : base(address)
            {
                // AddNaPeak and SetNaPeaks raise this only for differences greater than zero, so
                // subscribers never receive zero or negative values from this class.
                this.RRInterval = rrInterval;
            }

            /// <summary>The RR interval in microseconds</summary>
            public long RRInterval { get;  }
        }

        /// <summary>
        /// Event arguments for Average events.
        /// </summary>
        public class AverageEventArgs : BaseResults.NewResultEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AverageEventArgs" /> class.
            /// </summary>
            /// <param name="address">The address.</param>
            /// <param name="average">The average.</param>
            public AverageEventArgs(ChannelResultAddress address, Average average)
                : base(address)
            {
                // Holds the same Average passed to SetAverage, the one GetAverage returns
                // afterwards.
                this.Average = average;
            }

            /// <summary>Gets the average.</summary>
            public Average Average {get;  }
        }

    }
}
