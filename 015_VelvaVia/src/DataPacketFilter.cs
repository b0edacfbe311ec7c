using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvaVia
{
    /// <summary>
    /// Splits a stream of data packets at start and stop edges on one bit of a digital channel. Its
    /// state persists across calls, so packets must arrive in time order and through one instance.
    /// </summary>
    internal class DataPacketFilter
    {
        // Specifies whether the note off detection is by changing a gate or by a pulse.
        public enum DetectionMode
        {
            Gate,
            Pulse
        }

        // The type of event that is to be searched.
        private enum enEdgeType
        {
            None,           // no type because nothing was found
            StartDetected,  // the experiment started message
            StopDetected    // the experiment stop message
        }

        // packet filter functional states
        private enum enFilterState
        {
            Inactive,                 // Measurement has not been started, no data is to be sent.
            PassThrough,              // Data is passed through unfiltered, because no digital
                                      // trigger input is used.
            WaitingForStartTrigger,   // Data is browsed until a start trigger pulse has occured.
            WaitingForStopTrigger     // Data is browsed until a stop trigger pulse has occured.
        }


        #region EdgeSearchResult class

        /// <summary>
        /// Helper class for including the result of <see cref="FindFirstEdge"/> in one object.
        /// </summary>
        private class EdgeSearchResult
        {
            #region Properties

            public bool Success { get; }
            public enEdgeType Type { get; }
            public int Index { get; }

            #endregion


            #region Constructors

            public EdgeSearchResult(bool success, enEdgeType type, int index)
            {
                Success = success;
                Type = type;
                Index = index;
            }

            #endregion
        }

        #endregion


        #region Fields

        // The digital channel used for detecting a trigger.
        private int digitalChannel;

        // current data packet filter state
        private enFilterState state;

        // last value of the start bit
        private int lastStartBitValue;

        // last value of the stop bit
        private int lastStopBitValue;

        // number of the first bit to check for the start marker
        private int startBit;

        // number of the second bit to check for the stop marker
        private int stopBit;

        // whether to switch to pass-through mode after a start trigger has occured
        private bool switchToPassThroughAfterStart;

        // whether to switch to pass-through mode after a stop trigger has occured
        private bool switchToPassThroughAfterStop;

        // Specifies whether to search for a note off by searching for a changing gate
        // or for a pulse.
        private DetectionMode detectionMode;

        #endregion


        #region Constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPacketFilter"/> class.
        /// </summary>
        public DataPacketFilter()
        {
            state = enFilterState.Inactive;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Starts the filter with the given settings.
        /// </summary>
        /// <param name="filterData">Whether the data stream is to be filtered whatsoever.</param>
        /// <param name="hasDigitalTrigger">Whether the data stream has a digital channel marking
        /// the experiment. If not no filtering will be possible.</param>
        /// <param name="digitalChannel">The digital channel to use for filtering.</param>
        /// <param name="startBit">The digital bit marking an experiment start.</param>
        /// <param name="stopBit">The digital bit marking an experiment stop.</param>
        /// <param name="initiallyWaitForStartTrigger">Whether data are passed through initially.</param>
        /// <param name="switchToPassThroughAfterStart">Whether to switch to pass-through mode
        /// after the first start trigger has occurred.</param>
        /// <param name="switchToPassThroughAfterStop">Whether to switch to pass-through mode
        /// after the first stop trigger has occurred.</param>
        /// <param name="detectionMode">Specifies how to determine a note off.</param>
        public void Start(bool filterData, bool hasDigitalTrigger,
                          int digitalChannel,
                          int startBit, int stopBit,
                          bool initiallyWaitForStartTrigger,
                          bool switchToPassThroughAfterStart,
                          bool switchToPassThroughAfterStop,
                          DetectionMode detectionMode)
        {
            this.digitalChannel = digitalChannel;
            this.startBit = startBit;
            this.stopBit = stopBit;
            this.switchToPassThroughAfterStart = switchToPassThroughAfterStart;
            this.switchToPassThroughAfterStop = switchToPassThroughAfterStop;
            this.detectionMode = detectionMode;
            // As on a resume, the next buffer seeds the previous levels from its first sample, so
            // a level already high at the start is not taken as an edge.
            lastStartBitValue = -1;
            lastStopBitValue = -1;

            // With filtering off, the trigger settings are stored but never used, because every
            // packet passes through unchanged.
            if (!filterData)
            {
                state = enFilterState.PassThrough;
                return;
            }

            if (hasDigitalTrigger)
            {
                state = initiallyWaitForStartTrigger
                    ? enFilterState.WaitingForStartTrigger
                    : enFilterState.WaitingForStopTrigger;
            }
            else
            {
                state = enFilterState.PassThrough;
            }
        }


        /// <summary>
        /// Do the filtering according to the settings made via <see cref="Start"/>. This
        /// method filters data for an explicit experiment start/stop trigger recording.
        /// </summary>
        /// <param name="data">The data to be filterd.</param>
        /// <returns>The filtered data packet, or null if nothing is to be sent.</returns>
        public DataSource.Data FilterForExperimentStartStop(DataSource.Data data)
        {
            if (state == enFilterState.Inactive)
                return null;

            if (state == enFilterState.PassThrough)
                return data;

            // A packet that lacks the trigger channel is dropped while waiting for a trigger,
            // because null is returned below.
            if (data.Digital.TryGetValue(digitalChannel, out int[] digitalData))
            {
                // Search for the first edge.
                EdgeSearchResult searchResult = FindFirstEdge(digitalData, detectionMode);

                // An edge of the wrong kind for the current state falls through to null and drops
                // the packet, even while waiting for a stop.
                if (searchResult.Success)
                {
                    if ((state == enFilterState.WaitingForStartTrigger) &&
                        (searchResult.Type == enEdgeType.StartDetected))
                    {
                        state = enFilterState.WaitingForStopTrigger;

                        // The packet is cut so that it begins at the start edge. Samples before
                        // the edge are discarded.
                        DataSource.Data newData = TakeFromIndex(data, searchResult.Index);
                        newData.HasExperimentStartTrigger = true;

                        if (switchToPassThroughAfterStart)
                        {
                            state = enFilterState.PassThrough;
                            return newData;
                        }
                        else
                        {
                            // The remainder is filtered again, so a stop edge in the same packet
                            // also ends the experiment. The leading start sample now sits at index
                            // 0 and is used only to seed the stop search.
                            return FilterForExperimentStartStop(newData);
                        }
                    }
                    else if ((state == enFilterState.WaitingForStopTrigger) &&
                             (searchResult.Type == enEdgeType.StopDetected))
                    {
                        // After a stop, the filter goes inactive and stays so until Start, or
                        // until ResumeWaitingForStartTrigger is called.
                        state = enFilterState.Inactive;

                        // The cut excludes the stop sample itself.
                        DataSource.Data newData = TakeUntilIndex(data, searchResult.Index);
                        // TakeUntilIndex builds a fresh packet, so the start flag set by the
                        // recursive call must be copied over; otherwise it is lost when start and
                        // stop occur in one packet.
                        newData.HasExperimentStartTrigger = data.HasExperimentStartTrigger;
                        newData.HasExperimentStopTrigger = true;
                        return newData;
                    }
                }
                else
                {
                    // No edge was found while inside an experiment, so the whole packet belongs to
                    // it.
                    if (state == enFilterState.WaitingForStopTrigger)
                    {
                        return data;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Do the filtering according to the settings made via <see cref="Start"/>. This
        /// method filters data for an implicit experiment start/stop trigger recording,
        /// i.e. the start and stop of experiments correspond to the start and stop of
        /// measurements. Therefore multiple outputs are generated per data source device
        /// (i.e. per head stage).
        /// </summary>
        /// <param name="data">The data to be filterd.</param>
        /// <returns>The filtered data packet.</returns>
        public List<DataSource.Data> FilterForMeasurementStartStop(DataSource.Data data)
        {
            if (state == enFilterState.Inactive)
                return null;

            if (state == enFilterState.PassThrough)
                return new List<DataSource.Data> { data };

            if (data.Digital.TryGetValue(digitalChannel, out int[] digitalData))
            {
                // Search for the first edge.
                EdgeSearchResult searchResult = FindFirstEdge(digitalData, detectionMode);

                if (searchResult.Success)
                {
                    if ((state == enFilterState.WaitingForStartTrigger) &&
                        (searchResult.Type == enEdgeType.StartDetected))
                    {
                        state = enFilterState.WaitingForStopTrigger;

                        List<DataSource.Data> newData = new List<DataSource.Data>();

                        // The samples before the start edge are still emitted as their own packet,
                        // because in measurement mode no data is dropped. An edge at index 0
                        // yields no empty packet.
                        if (searchResult.Index > 0)
                            newData.Add(TakeUntilIndex(data, searchResult.Index));

                        // The recursion always returns a non-empty list for a non-empty remainder
                        // that still contains the trigger channel, so writing to element [0] marks
                        // the segment that begins with the edge.
                        List<DataSource.Data> continuedData = FilterForMeasurementStartStop(TakeFromIndex(data, searchResult.Index));

                        // The flag is set after the recursion returns, so it also lands on a
                        // segment already flagged as a stop when the next edge sits at index 0.
                        continuedData[0].HasStartTrigger = true;
                        newData.AddRange(continuedData);

                        return newData;
                    }
                    else if ((state == enFilterState.WaitingForStopTrigger) &&
                             (searchResult.Type == enEdgeType.StopDetected))
                    {
                        // The data is split into the part before the stop edge and the part from
                        // the edge on. In pass-through mode the rest is not searched again.
                        if (switchToPassThroughAfterStop)
                        {
                            state = enFilterState.PassThrough;
                            List<DataSource.Data> newDataList = new List<DataSource.Data>();

                            if (searchResult.Index > 0)
                            {
                                DataSource.Data newData = TakeUntilIndex(data, searchResult.Index);
                                newDataList.Add(newData);
                            }

                            DataSource.Data restData = TakeFromIndex(data, searchResult.Index);
                            restData.HasStopTrigger = true;
                            newDataList.Add(restData);

                            return newDataList;
                        }
                        else
                        {
                            // The filter flips back to waiting for a start, so packets are split
                            // at every start and stop edge in turn.
                            state = enFilterState.WaitingForStartTrigger;

                            List<DataSource.Data> newData = new List<DataSource.Data>();

                            if (searchResult.Index > 0)
                                newData.Add(TakeUntilIndex(data, searchResult.Index));

                            List<DataSource.Data> continuedData = FilterForMeasurementStartStop(TakeFromIndex(data, searchResult.Index));

                            continuedData[0].HasStopTrigger = true;
                            newData.AddRange(continuedData);

                            return newData;
                        }
                    }
                }

                // Data without a relevant edge is passed through.
                return new List<DataSource.Data> { data };
            }

            return null;
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Searches for the first "start" or "stop" gate on the digital channel. Also
        /// considers a start/stop gate starting between in the data buffer.
        /// </summary>
        /// <param name="data">The data to be searched.</param>
        /// <returns>The <see cref="EdgeSearchResult"/> object indicating whether a start or
        /// stop gate has been found.</returns>
        private EdgeSearchResult FindFirstEdge(int[] data, DetectionMode detectionMode)
        {
            // Bits are tested by shifting a one into position, so startBit and stopBit must lie in
            // 0..30 for the mask to stay a positive int; bit 2 gives mask 4, and a sample value of
            // 6 then yields (6 & 4) >> 2 = 1.
            int startBitMask = 1 << startBit;
            int stopBitMask = 1 << stopBit;

            // Determine the bit values in the previous last captured digital buffer.
            if (lastStartBitValue == -1)
                lastStartBitValue = (data[0] & startBitMask) >> startBit;
            // A value of -1 means no earlier buffer has been seen, so the first sample seeds the
            // previous level and an edge can only be found from index 1 on. The seeding reads
            // data[0], so an empty digital array throws here.
            if (lastStopBitValue == -1)
                lastStopBitValue = (data[0] & stopBitMask) >> stopBit;

            // While waiting for a start, the stop bit is still tracked, so its previous level
            // stays current when the state later switches to waiting for a stop.
            if (state == enFilterState.WaitingForStartTrigger)
            {
                // Search for an edge on the start bit.
                for (int i = 0; i < data.Length; i++)
                {
                    int startBitValue = (data[i] & startBitMask) >> startBit;
                    lastStopBitValue = (data[i] & stopBitMask) >> stopBit;

                    // A start is a rising edge: the start bit was 0 in the previous sample and is
                    // 1 now. The returned index is the first sample where the bit is high.
                    if ((startBitValue == 1) && (lastStartBitValue == 0))
                    {
                        // Edge detected.
                        lastStartBitValue = startBitValue;
                        return new EdgeSearchResult(true, enEdgeType.StartDetected, i);
                    }

                    lastStartBitValue = startBitValue;
                }
            }

            if (state == enFilterState.WaitingForStopTrigger)
            {
                if (detectionMode == DetectionMode.Gate)
                {
                    // Search for an edge on the stop bit.
                    for (int i = 0; i < data.Length; i++)
                    {
                        // While waiting for a stop, the start bit is tracked so that a later wait
                        // for a start compares against the true previous level rather than a stale
                        // one.
                        lastStartBitValue = (data[i] & startBitMask) >> startBit;
                        int stopBitValue = (data[i] & stopBitMask) >> stopBit;

                        // In gate mode the stop is a falling edge: the gate drops from 1 to 0, and
                        // the index is the first low sample.
                        if ((stopBitValue == 0) && (lastStopBitValue == 1))
                        {
                            // Edge detected.
                            lastStopBitValue = stopBitValue;
                            return new EdgeSearchResult(true, enEdgeType.StopDetected, i);
                        }

                        lastStopBitValue = stopBitValue;
                    }
                }
                else if (detectionMode == DetectionMode.Pulse)
                {
                    // Search for a pulse on the stop bit.
                    for (int i = 0; i < data.Length; i++)
                    {
                        lastStartBitValue = (data[i] & startBitMask) >> startBit;
                        int stopBitValue = (data[i] & stopBitMask) >> stopBit;

                        // In pulse mode the stop is a rising edge of the stop bit, the same test
                        // as for the start bit but on the other bit.
                        if ((stopBitValue == 1) && (lastStopBitValue == 0))
                        {
                            // Edge detected.
                            lastStopBitValue = stopBitValue;
                            return new EdgeSearchResult(true, enEdgeType.StopDetected, i);
                        }

                        lastStopBitValue = stopBitValue;
                    }
                }
            }

            // Nothing found.
            return new EdgeSearchResult(false, enEdgeType.None, -1);
        }


        /// <summary>
        /// Returns a packet containing all values until the given index (excluding the
        /// index itself).
        /// </summary>
        /// <param name="data">The full data packet.</param>
        /// <param name="index">The index at which to chop off the data.</param>
        /// <returns>The sub-packet.</returns>
        private DataSource.Data TakeUntilIndex(DataSource.Data data, int index)
        {
            // An index beyond the last sample, or a negative one, returns the original
            // packet as is, not a copy. Sideband and other fields are not copied to the new
            // packet.
            if ((index < 0) || (index >= data.NumSamples))
                return data;

            DataSource.Data newData = new DataSource.Data();

            foreach (var kvp in data.Auxiliary)
                newData.Auxiliary.Add(kvp.Key, kvp.Value.Take(index).ToArray());

            foreach (var kvp in data.Digital)
                newData.Digital.Add(kvp.Key, kvp.Value.Take(index).ToArray());

            foreach (var kvp in data.Electrode)
                newData.Electrode.Add(kvp.Key, kvp.Value.Take(index).ToArray());

            return newData;
        }


        /// <summary>
        /// Returns a packet containing all values starting at the given index.
        /// </summary>
        /// <param name="data">The full data packet.</param>
        /// <param name="index">The index from which the data are used.</param>
        /// <returns>The sub-packet.</returns>
        private DataSource.Data TakeFromIndex(DataSource.Data data, int index)
        {
            // Indices from 0 to NumSamples - 1 are valid, so the result always holds at least one
            // sample.
            if ((index < 0) || (index > data.NumSamples - 1))
                throw new ArgumentException();

            DataSource.Data newData = new DataSource.Data();

            foreach (var kvp in data.Auxiliary)
                newData.Auxiliary.Add(kvp.Key, kvp.Value.Skip(index).ToArray());

            foreach (var kvp in data.Digital)
                newData.Digital.Add(kvp.Key, kvp.Value.Skip(index).ToArray());

            foreach (var kvp in data.Electrode)
                newData.Electrode.Add(kvp.Key, kvp.Value.Skip(index).ToArray());

            return newData;
        }

        #endregion


        #region Stop

        /// <summary>
        /// Resets the filter. Data packets will not be sent anymore.
        /// </summary>
        public void Stop()
        {
            state = enFilterState.Inactive;
        }

        #endregion


        #region SwitchFromPassThroughToWaitingForStartTrigger

        /// <summary>
        /// Switches the filter from pass-through to waiting for start mode.
        /// Only has effect if the filter mode is actually "pass-through".
        /// </summary>
        public void SwitchFromPassThroughToWaitingForStartTrigger()
        {
            if (state == enFilterState.PassThrough)
            {
                // Resetting the previous levels to -1 makes the next buffer seed them from its
                // first sample, so a level that was already high before the switch is not taken as
                // an edge.
                lastStartBitValue = -1;
                lastStopBitValue = -1;
                state = enFilterState.WaitingForStartTrigger;
            }
        }

        #endregion


        #region ResumeWaitingForStartTrigger

        /// <summary>
        /// Resumes the filter from waiting for stop mode to waiting for start mode.
        /// </summary>
        public void ResumeWaitingForStartTrigger()
        {
            lastStartBitValue = -1;
            lastStopBitValue = -1;
            state = enFilterState.WaitingForStartTrigger;
        }

        #endregion
    }
}
