/*
 * Turns one peak's per-channel latencies into a propagation path. Channel positions are registered
 * with AddChannel, the strategy is set through PropagationPath, PathChIDs, MultipleHitHandling and
 * IncludeInterpolatedLatenciesInManualPath, and then Data is called once per NaPeak2D. Data hands
 * the peak either to the min/max extractor, which links the earliest and latest channels, or to
 * the manual extractor, which chains the listed channels that have a latency. It raises EvtPath
 * with each non-null result. Both extractors look up positions in the shared channel table, so
 * every channel ID they meet must have been added first.
 */
using Branelor.MathTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.CardioTools
{
    public class PathAnalyzer
    {
        /// <summary>
        /// Error kinds that can be reported through EvtError; each kind has its own on/off flag in
        /// sendError.
        /// </summary>
        public enum enError
        {
            TimeStampOrder,
        }
        
        #region inner classes
        /// <summary>
        /// Payload for EvtError whose setters are private, so the kind, the fatal flag and the text
        /// are fixed once the constructor has run.
        /// </summary>
        public class ErrorEventArgs : System.EventArgs
        {
            public enError Error { get; private set; }
            public string Message { get; private set; }
            public bool Fatal { get; private set; }

            public ErrorEventArgs(enError error, bool fatal, string message)
            {
                this.Error = error;
                this.Fatal = fatal;
                this.Message = message;
            }
        }

        /// <summary>
        /// Wraps the path given to EvtPath. It keeps the reference that Data is about to return, so
        /// a handler that changes the path also changes the caller's result.
        /// </summary>
        public class PathEventArgs : System.EventArgs
        {
            private PropagationPath path;
            public PropagationPath Path  { get { return path; } }

            public PathEventArgs(PropagationPath path)
            {
                this.path = path;
            }
        }
        #endregion

        #region Delegates, Events
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        public event ErrorEventHandler EvtError;

        public delegate void PathEventHandler(object sender, PathEventArgs e);
        public event PathEventHandler EvtPath;
        #endregion

        /// <summary>
        /// Channel table keyed by channel ID. X and Y give each channel's position for distance
        /// calculations, and Value is set to -1 by both AddChannel and Reset.
        /// </summary>
        private Dictionary<int, DataXY> chData = new Dictionary<int, DataXY>();
        /// <summary>
        /// One flag per enError value, filled in the constructor with every enum member set to
        /// true.
        /// </summary>
        private Dictionary<enError, bool> sendError = new Dictionary<enError, bool>();

        public PathAnalyzer()
        {
            foreach (enError error in (enError[])Enum.GetValues(typeof(enError)))
            {
                this.sendError.Add(error, true);
            }
            // PathChIDs starts empty, so ManualPath mode returns null until at least two IDs are
            // set.
            this.PathChIDs = new List<int>();
            this.Reset();
        }

        /// <summary>
        /// Clears per-peak state but keeps channel registrations: every channel's Value goes back
        /// to the -1 marker and every error flag goes back to true.
        /// </summary>
        public void Reset()
        {
            foreach (KeyValuePair<int, DataXY> kvData in this.chData)
            {
                kvData.Value.Value = -1;
            }
            foreach (enError error in (enError[])Enum.GetValues(typeof(enError)))
            {
                this.sendError[error] = true;
            }
        }

        /// <summary>
        /// Switches reporting of one error kind on or off; the setting lasts until the next Reset
        /// turns it back on.
        /// </summary>
        public void SendEvtError(enError error, bool send)
        {
            this.sendError[error] = send;
        }

        /// <summary>
        /// Removes every channel registration. AddChannel must be called again before Data, because
        /// both extractors index chData by channel ID.
        /// </summary>
        public void ClearChannels()
        {
            this.chData.Clear();
        }

        /// <summary>
        /// Registers one channel's position. A chID that is already present makes Dictionary.Add
        /// throw ArgumentException, so call ClearChannels before loading a new layout.
        /// </summary>
        public void AddChannel(int chID, int x, int y)
        {
            DataXY data = new DataXY();
            data.ChID = chID;
            data.X = x;
            data.Y = y;
            data.Value = -1;
            this.chData.Add(chID, data);
        }

        public enPropagationPath PropagationPath { get; set; }
        /// <summary>
        /// Ordered channel IDs for ManualPath; the list order sets the from/to direction of each
        /// section.
        /// </summary>
        public List<int> PathChIDs { get; set; }
        public enPropagationMultipleHitHandling MultipleHitHandling { get; set; }
        public bool IncludeInterpolatedLatenciesInManualPath { get; set; }
        
        /// <summary>
        /// Entry point per peak. Fewer than two latencies return null at once and raise nothing.
        /// MinMax and ManualPath each pick an extractor; for any other PropagationPath value the
        /// freshly built empty path is kept and returned. EvtPath fires synchronously, and only for
        /// a non-null result, before that same object is returned.
        /// </summary>
        public PropagationPath Data(NaPeak2D naPeak2D)
        {
            PropagationPath data = new PropagationPath();
            if (naPeak2D.Latencies.Count < 2)
            {
                return null; // error no data available
            }
            if (this.PropagationPath == enPropagationPath.MinMax)
            {
                data = this.ExtractMinMaxPath(naPeak2D);
            }
            else if (this.PropagationPath == enPropagationPath.ManualPath)
            {
                data = this.ExtractManualPath(naPeak2D);
            }

            if (data != null)
            {
                if (this.EvtPath != null)
                {
                    this.EvtPath(this, new PathEventArgs(data));
                }
            }
            return data;
        }

        /// <summary>
        /// Finds the earliest and latest latency in one pass, then collects every channel tied at
        /// each extreme and resolves the ties according to MultipleHitHandling. The result fills
        /// only Complete and leaves Sections empty.
        /// </summary>
        private PropagationPath ExtractMinMaxPath(NaPeak2D naPeak2D)
        {
            PropagationPath data = new PropagationPath();
            long minLatency = long.MaxValue;
            long maxLatency = long.MinValue;

            foreach (KeyValuePair<int, long> latency in naPeak2D.Latencies)
            {
                if (latency.Value < minLatency)
                {
                    minLatency = latency.Value;
                }
                if (latency.Value > maxLatency)
                {
                    maxLatency = latency.Value;
                }
            }
            // When all channels share one latency there is no direction to measure, so null is
            // returned. Passing this check guarantees that both lists below get at least one
            // entry, which the [0] accesses rely on.
            if (minLatency == maxLatency)
            {
                return null; // error no data available
            }

            List<DataXY> minLatencies = new List<DataXY>();
            List<DataXY> maxLatencies = new List<DataXY>();

            // chData[chID] throws KeyNotFoundException for a channel that has a latency but was
            // never added.
            foreach (KeyValuePair<int, long> latency in naPeak2D.Latencies)
            {
                if (minLatency == latency.Value)
                {
                    DataXY entry = new DataXY();
                    int chID = latency.Key;
                    entry.ChID = chID;
                    entry.X = this.chData[chID].X;
                    entry.Y = this.chData[chID].Y;
                    entry.Value = latency.Value;
                    minLatencies.Add(entry);
                }
                if (maxLatency == latency.Value)
                {
                    DataXY entry = new DataXY();
                    int chID = latency.Key;
                    entry.ChID = chID;
                    entry.X = this.chData[chID].X;
                    entry.Y = this.chData[chID].Y;
                    entry.Value = latency.Value;
                    maxLatencies.Add(entry);
                }
            }

            // These defaults survive only if MultipleHitHandling holds a value that none of the
            // cases handle.
            int fromChID = -1;
            int toChID = -1;
            double distance = 0;

            switch (this.MultipleHitHandling)
            {
                case enPropagationMultipleHitHandling.LowermostChannelID:
                    // Takes the first entry of each list, which is the first tied channel in the
                    // latency dictionary's enumeration order.
                    fromChID = minLatencies[0].ChID;
                    toChID = maxLatencies[0].ChID;
                    distance = TBUtil.Distance(minLatencies[0].X, minLatencies[0].Y, maxLatencies[0].X, maxLatencies[0].Y);
                    break;
                case enPropagationMultipleHitHandling.ShortestDistance:
                    this.ExtractMinDistance(minLatencies, maxLatencies, out distance, out fromChID, out toChID);
                    break;
                case enPropagationMultipleHitHandling.LongestDistance:
                    this.ExtractMaxDistance(minLatencies, maxLatencies, out distance, out fromChID, out toChID);
                    break;
                // The distance is the mean over every pair of an earliest and a latest channel.
                case enPropagationMultipleHitHandling.DetermineAverage:
                    // The channel IDs still come from the first entries; only the distance is
                    // averaged. Example: earliest channels at distances 3 and 5 from a single
                    // latest channel give a distance of 4.
                    fromChID = minLatencies[0].ChID;
                    toChID = maxLatencies[0].ChID;
                    distance = minLatencies.SelectMany(min => maxLatencies, (min, max) => TBUtil.Distance(min.X, min.Y, max.X, max.Y)).Average();
                    break;
            }
            data.ClusterID = naPeak2D.ClusterID;
            data.PaceMakerID = naPeak2D.PaceMakerID;
            data.TimeStamp = naPeak2D.TimeStamp;
            data.Complete.FromChID = fromChID;
            data.Complete.ToChID = toChID;
            // Every entry in a list has the same latency, so index 0 is enough. Example: a minimum
            // of 1200 and a maximum of 4700 give a latency of 3500.
            data.Complete.Latency = maxLatencies[0].Value - minLatencies[0].Value;
            // The cast truncates toward zero, so a distance of 37.9 is stored as 37.
            data.Complete.Distance = (int)distance;

            return data;
        }

        /// <summary>
        /// Walks PathChIDs in order and links each channel that has a latency to the next listed
        /// channel that also has one, skipping channels without data. Example: with PathChIDs 3, 5,
        /// 7 and latencies only for 3 and 7, the result is one section 3→7. Channel 5 has no
        /// latency to start from, and 7 is last in the list, so neither starts a section.
        /// </summary>
        private PropagationPath ExtractManualPath(NaPeak2D naPeak2D)
        {
            PropagationPath data = new PropagationPath();
            if (this.PathChIDs.Count < 2)
            {
                return null;
            }
            data.ClusterID = naPeak2D.ClusterID;
            data.PaceMakerID = naPeak2D.PaceMakerID;
            data.TimeStamp = naPeak2D.TimeStamp;
            for (int iFrom = 0; iFrom < this.PathChIDs.Count - 1; iFrom++)
            {
                // The non-short-circuit | evaluates both sides, but the right side is guarded by
                // &&, so InterpolatedLatencies is only looked up when the flag is set.
                bool foundFrom =
                    naPeak2D.Latencies.ContainsKey(this.PathChIDs[iFrom])
                    | (this.IncludeInterpolatedLatenciesInManualPath && naPeak2D.InterpolatedLatencies.ContainsKey(this.PathChIDs[iFrom]));
                if (foundFrom)
                {
                    for (int iTo = (iFrom + 1); iTo < this.PathChIDs.Count; iTo++)
                    {
                        bool foundTo =
                            (naPeak2D.Latencies.ContainsKey(this.PathChIDs[iTo]))
                            | (this.IncludeInterpolatedLatenciesInManualPath && naPeak2D.InterpolatedLatencies.ContainsKey(this.PathChIDs[iTo]));
                        if (foundTo)
                        {
                            PropagationPath.Section section = new PropagationPath.Section();
                            section.FromChID = this.PathChIDs[iFrom];
                            section.ToChID = this.PathChIDs[iTo];
                            section.Distance =
                                (int)TBUtil.Distance(this.chData[section.ToChID].X, this.chData[section.ToChID].Y,
                                    this.chData[section.FromChID].X, this.chData[section.FromChID].Y);
                            long latencyFrom = 0;
                            long latencyTo = 0;
                            // A measured latency takes priority over an interpolated one for the
                            // same channel. The else branch matters only when the flag let an
                            // interpolated-only channel through.
                            if (naPeak2D.Latencies.ContainsKey(this.PathChIDs[iFrom]))
                            {
                                latencyFrom = naPeak2D.Latencies[this.PathChIDs[iFrom]];
                            }
                            else if (naPeak2D.InterpolatedLatencies.ContainsKey(this.PathChIDs[iFrom]))
                            {
                                latencyFrom = naPeak2D.InterpolatedLatencies[this.PathChIDs[iFrom]];
                            }
                            if (naPeak2D.Latencies.ContainsKey(this.PathChIDs[iTo]))
                            {
                                latencyTo = naPeak2D.Latencies[this.PathChIDs[iTo]];
                            }
                            else if (naPeak2D.InterpolatedLatencies.ContainsKey(this.PathChIDs[iTo]))
                            {
                                latencyTo = naPeak2D.InterpolatedLatencies[this.PathChIDs[iTo]];
                            }
                            // The absolute value keeps section latency non-negative even when the
                            // later listed channel fired first, so direction comes only from the
                            // list order.
                            section.Latency = Math.Abs(latencyTo - latencyFrom);
                            data.Sections.Add(section);
                            // The first section overwrites Complete's -1 defaults and later
                            // sections add to it, so Complete ends up holding the summed latency
                            // and distance of the whole chain.
                            if (data.Sections.Count > 1)
                            {
                                data.Complete.Latency += section.Latency;
                                data.Complete.Distance += section.Distance;
                            }
                            else
                            {
                                data.Complete.Latency = section.Latency;
                                data.Complete.Distance = section.Distance;
                            }
                            // Stops at the first successor that has data, so each from-channel
                            // produces at most one section.
                            break;
                        }
                    }
                }
            }

            // No listed pair had data on both ends, so there is no path to return.
            if (data.Sections.Count == 0)
            {
                return null;
            }
            data.Complete.FromChID = data.Sections[0].FromChID;
            data.Complete.ToChID = data.Sections[data.Sections.Count - 1].ToChID;
            return data;
        }

        /// <summary>
        /// Tries every earliest/latest pair and keeps the closest one; the strict &lt; keeps the
        /// first pair found when distances tie. Both lists are non-empty when called from
        /// ExtractMinMaxPath, so the IDs are always set.
        /// </summary>
        private void ExtractMinDistance(List<DataXY> minLatencies, List<DataXY> maxLatencies,
            out double distance, out int fromChID, out int toChID)
        {
            double min = double.MaxValue;
            int retFromChID = -1;
            int retToChID = -1;
            foreach (DataXY from in minLatencies)
            {
                foreach (DataXY to in maxLatencies)
                {
                    double actDist = TBUtil.Distance(from.X, from.Y, to.X, to.Y);
                    if (actDist < min)
                    {
                        min = actDist;
                        retFromChID = from.ChID;
                        retToChID = to.ChID;
                    }
                }
            }
            distance = min;
            fromChID = retFromChID;
            toChID = retToChID;
        }

        /// <summary>
        /// Mirror of ExtractMinDistance that keeps the farthest pair, again holding on to the first
        /// pair found when distances tie.
        /// </summary>
        private void ExtractMaxDistance(List<DataXY> minLatencies, List<DataXY> maxLatencies,
            out double distance, out int fromChID, out int toChID)
        {
            double max = double.MinValue;
            int retFromChID = -1;
            int retToChID = -1;
            foreach (DataXY from in minLatencies)
            {
                foreach (DataXY to in maxLatencies)
                {
                    double actDist = TBUtil.Distance(from.X, from.Y, to.X, to.Y);
                    if (actDist > max)
                    {
                        max = actDist;
                        retFromChID = from.ChID;
                        retToChID = to.ChID;
                    }
                }
            }
            distance = max;
            fromChID = retFromChID;
            toChID = retToChID;
        }
    }
}
