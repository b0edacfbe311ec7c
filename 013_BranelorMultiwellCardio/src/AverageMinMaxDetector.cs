/*
 * Routes raw per-channel signal data and trigger timestamps to one averaging min/max algorithm per
 * well, and re-raises each algorithm's result as its own event. DoWork maps each channel in a
 * packet to its well and passes only that well's configured source channel to its algorithm.
 * AddTimeStamps filters a batch of stamps by the trigger source each well is registered under,
 * then hands each well one stamp and queues the rest. Each min/max result then releases the next
 * queued stamp for that well. Settings events keep the detectors, the output segment entities and
 * the trigger-source lists in step, and SetExperimentGuid rebuilds every keyed collection under
 * new keys.
 */
namespace Branelor.Multiwell.Cardio
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Branelor.DataStream;
    using Branelor.InstrumentBase;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Settings.Cardio;
    using Branelor.Multiwell.Utilities;
    using GalmeNex;

    /// <summary>
    /// Holds the per-well algorithms and the bookkeeping around them; every per-well collection is
    /// keyed by a WellIdentifier built from the current experiment GUID and the well ID.
    /// </summary>
    public class AverageMinMaxDetector : Instrument<int>
    {
        /// <summary>
        /// Combined with a well ID to build the lookup keys in DoWork and OnMinMax, so those
        /// lookups only find entries keyed with the same GUID.
        /// </summary>
        private System.Guid experimentGuid;
        /// <summary>
        /// One algorithm per well. SetExperimentGuid replaces this dictionary with a new instance,
        /// so any reference taken earlier no longer sees later changes.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<WellIdentifier, AverageMinMaxAlgorithm> minMaxAlgos;
        /// <summary>
        /// For each trigger source value, the wells whose settings select it. UpdateTriggerSource
        /// keeps each well in at most one of these lists.
        /// </summary>
        private Dictionary<AverageMinMaxAlgorithmSettings.enTriggerSource, List<WellIdentifier>> wellsWithTriggerSource;
        /// <summary>
        /// Trigger stamps that are waiting per well, in arrival order. They are filled by
        /// ProcessTimestamps and drained one at a time by OnMinMax; these are plain collections,
        /// not concurrent ones.
        /// </summary>
        private readonly Dictionary<WellIdentifier, Queue<long>> notYetProcessedTimeStamps;
        /// <summary>
        /// The To value of the last packet handled in DoWork; OnMinMax measures queued stamps
        /// against it to decide which ones are still usable.
        /// </summary>
        public long CurrentTimeStamp { get; private set; }

        /// <summary>
        /// Settings of the min-max detectors
        /// </summary>
        public AverageMinMaxSettings Settings { get; }

        /// <summary>
        /// Raised from OnMinMax with the nested MinMaxEventArgs type; ChannelID carries the
        /// algorithm's raw-data source channel, not the well.
        /// </summary>
        public event EventHandler<MinMaxEventArgs> EvtMinMax;

        public AverageMinMaxDetector(int id, string name, bool asynchron)
          : base(id, name, asynchron)
        {
            this.experimentGuid = Guid.Empty;
            // MinMax Settings
            this.Settings = new AverageMinMaxSettings();
            this.Settings.EvtReset +=
              new EventHandler<BaseInstrumentSettings<AverageMinMaxAlgorithmSettings>.ResetEventArgs>(this.OnSettingsReset);
            this.Settings.EvtWellReset += this.OnDetectorSettingsChanged;

            minMaxAlgos = new System.Collections.Concurrent.ConcurrentDictionary<WellIdentifier, AverageMinMaxAlgorithm>();
            notYetProcessedTimeStamps = new Dictionary<WellIdentifier, Queue<long>>();

            wellsWithTriggerSource = new Dictionary<AverageMinMaxAlgorithmSettings.enTriggerSource, List<WellIdentifier>>();
            // A list is created for every enum value up front, so indexing wellsWithTriggerSource
            // by any trigger source never misses a key.
            foreach (var val in Enum.GetValues(typeof(AverageMinMaxAlgorithmSettings.enTriggerSource)))
            {
                wellsWithTriggerSource.Add((AverageMinMaxAlgorithmSettings.enTriggerSource)val, new List<WellIdentifier>());
            }
        }

        /// <summary>
        /// Initializes all min-max-detectors.
        /// </summary>
        public override void Initialize()
        {
            // A running detector is stopped and reset before its intervals are replaced, while an
            // idle one only gets the new intervals; every detector is started at the end. Each
            // detector key needs a settings entry, or the indexer lookup fails.
            foreach (var item in minMaxAlgos)
            {
                var detector = item.Value;
                if (detector.Running)
                {
                    detector.Stop();
                    detector.Reset();
                }
                detector.PreTriggerInterval = this.Settings.AlgorithmSettings[item.Key].PreTriggerInterval;
                detector.PostTriggerInterval = this.Settings.AlgorithmSettings[item.Key].PostTriggerInterval;
                detector.Start();
            }
        }

        /// <summary>
        /// Checks if measurement data is available, reads it and processes it.
        /// </summary>
        /// <param name="packets"></param>
        public override void DoWork(Dictionary<int, RawDataPacket<int>> packets)
        {
            try
            {
                foreach (var packet in packets.Values)
                {
                    // When several packets arrive, CurrentTimeStamp ends up as the To of the last
                    // packet enumerated.
                    this.CurrentTimeStamp = packet.To;
                    foreach (int id in packet.Data.Keys)
                    {
                        // The packet key is a channel ID; the plate maps it to its well, and the
                        // key is built with the current experiment GUID.
                        int wellId = this.Settings.Plate.GetWell(id).ID;
                        WellIdentifier wellIdentifier = new WellIdentifier(experimentGuid, wellId);
                        if (!this.Settings.AlgorithmSettings.IsWellEnabled(wellIdentifier))
                        {
                            continue;
                        }

                        AverageMinMaxAlgorithm algorithm;
                        if (minMaxAlgos.TryGetValue(wellIdentifier, out algorithm))
                        {
                            // Insert raw data in the right algorithm instance
                            int sourceElectrode = algorithm.RawDataSourceChannelID;
                            // A packet can carry several channels of the same well. Only the
                            // channel that equals RawDataSourceChannelID is fed to the algorithm;
                            // for example, with source channel 13, the data of channel 12 in the
                            // same well is skipped.
                            if (sourceElectrode == id)
                            {
                                algorithm.AddRawData(packet.Data[sourceElectrode]);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only wells registered under Heartbeat are handled. A well with exactly one selected
        /// channel gets it as its selected channel, a well with none or with no entry is left
        /// unchanged, and a well with several selected channels throws; wells processed before the
        /// throw keep their new selection.
        /// </summary>
        public void SetSelectedChannelsPerWell(Dictionary<WellIdentifier, List<int>> selectedChannels)
        {
            foreach (var wellID in wellsWithTriggerSource[AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat])
            {
                if (selectedChannels.ContainsKey(wellID))
                {
                    if (selectedChannels[wellID].Count == 1) // exactly one channel is selected
                    {
                        this.Settings.SetSelectedChannel(wellID, selectedChannels[wellID][0]);
                    }
                    else if (selectedChannels[wellID].Count > 1) // algorithm does not support more than one channel
                    {
                        throw new ArgumentException("MinMax Detection does not work for multiple selected channels per well!");
                    }
                }
            }
        }

        /// <summary>
        /// Creates default settings for the well if none exist, resolves the raw-data channel label
        /// to an electrode of the well, and copies that channel's tick, conversion factor and the
        /// signal exponent into the new algorithm. If no electrode matches the label, the algorithm
        /// keeps its own defaults and no output segment is created. Any existing detector for the
        /// well is then replaced, and the well is filed under its trigger source.
        /// </summary>
        public void AddDetector(WellIdentifier wellID)
        {
            AverageMinMaxAlgorithm detector = new AverageMinMaxAlgorithm();
            detector.EvtMinMax += this.OnMinMax;

            if (!this.Settings.Contains(wellID))
            {
                // Default settings take their tick and conversion factor from the first input
                // channel; First throws if the input stream has no entities.
                InfoChannel inputSettings = this.Settings.InputAnalogStream.Entities.First();
                this.Settings.Add(wellID,
                    new AverageMinMaxAlgorithmSettings(wellID.ID,
                        inputSettings.Tick,
                        inputSettings.ConversionFactor,
                        -12,
                        this.Settings.Plate));
            }

            string channelLabel = this.Settings.AlgorithmSettings[wellID].RawDataSourceChannelLabel;
            var electrode = this.Settings.Plate.Wells[wellID.ID].RecordingElectrodes.FirstOrDefault(x => x.Label == channelLabel);
            if (electrode != null)
            {
                var chid = electrode.ChannelID;
                InfoChannel inputSettings = this.Settings.InputAnalogStream.Entities.GetItem(chid);
                detector.RawDataSourceChannelID = chid;
                detector.Tick = inputSettings.Tick;
                detector.ConversionFactor = inputSettings.ConversionFactor;
                detector.SignalExponent = this.Settings.AlgorithmSettings[wellID].SignalExponent;
                // An output segment entity is keyed by the raw channel ID, so one is only added
                // when none exists for that channel.
                if (!this.Settings.OutputSegmentStream.Entities.Contains(chid))
                {
                    AddOutputSegmentEntity(chid, wellID, inputSettings);
                }
            }

            // TryAdd does not overwrite an existing key, so an old detector for the well is
            // removed first.
            if (this.minMaxAlgos.ContainsKey(wellID))
            {
                AverageMinMaxAlgorithm toRemove;
                this.minMaxAlgos.TryRemove(wellID, out toRemove);
            }
            this.minMaxAlgos.TryAdd(wellID, detector);

            // Must run after the settings exist; otherwise the well is removed from every
            // trigger-source list and not added to any.
            UpdateTriggerSource(wellID);
        }

        /// <summary>
        /// Handlers are detached before clearing, so the dropped algorithm instances no longer call
        /// OnMinMax.
        /// </summary>
        public void RemoveAllDetectors()
        {
            foreach (var item in this.minMaxAlgos)
            {
                if (item.Value != null)
                {
                    item.Value.EvtMinMax -= this.OnMinMax;
                }
            }
            minMaxAlgos.Clear();

            // Settings, output segments and trigger source lists are cleared together with the
            // detectors, keeping the four collections consistent.
            this.Settings.ClearSettings();
            this.Settings.OutputSegmentStream.Entities.Clear();
            foreach (var wells in wellsWithTriggerSource.Values) wells.Clear();
        }

        /// <summary>
        /// Builds an average segment entity for one raw channel: channel 7 yields the label
        /// "Minmax_average_7" and ID 7, grouped under the well ID, with that input channel as its
        /// only source and the pre/post intervals copied from the well's settings.
        /// </summary>
        private void AddOutputSegmentEntity(int chID, WellIdentifier wellID, InfoChannel inputChannel)
        {
            // new InfoSegment label = "Minmax_average_?"; id = chid; groupid = well; srcCh; PreInterval; PostInterval from settings
            InfoSegment newEntity = new InfoSegment();
            newEntity.Label = "Minmax_average_" + chID;
            newEntity.ID = chID;
            newEntity.GroupID = wellID.ID;
            newEntity.SourceChannels = new Dictionary<int, InfoChannel>();
            newEntity.SourceChannels.Add(chID, inputChannel);
            newEntity.SegmentType = enSegmentType.Average;
            newEntity.PreInterval = this.Settings.AlgorithmSettings[wellID].PreTriggerInterval;
            newEntity.PostInterval = this.Settings.AlgorithmSettings[wellID].PostTriggerInterval;

            this.Settings.OutputSegmentStream.Entities.Add(newEntity);
        }

        /// <summary>
        /// Selection picks, per well, the stamp set that matches the well's trigger configuration;
        /// processing then feeds those stamps to the algorithms or queues them.
        /// </summary>
        public void AddTimeStamps(AverageMinMaxAlgorithmSettings.enTriggerSource source, Dictionary<int, DataTimeStamp> timeStamps)
        {
            var preparedForAlgo = this.SelectTimestampsForSource(source, timeStamps);
            this.ProcessTimestamps(preparedForAlgo);
        }

        /// <summary>
        /// A heartbeat well takes the stamps of its trigger source channel only when that channel
        /// is one of the well's own recording electrodes and is present in this batch.
        /// </summary>
        private Dictionary<WellIdentifier, DataTimeStamp> SelectHeartbeats(Dictionary<int, DataTimeStamp> timeStamps)
        {
            Dictionary<WellIdentifier, DataTimeStamp> newSelection = new Dictionary<WellIdentifier, DataTimeStamp>();
            foreach (WellIdentifier wellId in wellsWithTriggerSource[AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat])
            {
                int sourceChannelID = this.Settings.AlgorithmSettings[wellId].TriggerSourceChannelID;
                if (this.Settings.Plate.Wells[wellId.ID].RecordingElectrodes.Any(x => x.ChannelID == sourceChannelID)
                    && timeStamps.ContainsKey(sourceChannelID))
                {
                    newSelection.Add(wellId, timeStamps[sourceChannelID]);
                }
            }
            return newSelection;
        }

        /// <summary>
        /// Every Stimulator well receives the same stamp set when the batch holds exactly one
        /// channel; a batch with zero or several channels yields nothing, and the channel key
        /// itself is not checked.
        /// </summary>
        private Dictionary<WellIdentifier, DataTimeStamp> SelectStimuli(Dictionary<int, DataTimeStamp> timeStamps)
        {
            Dictionary<WellIdentifier, DataTimeStamp> newSelection = new Dictionary<WellIdentifier, DataTimeStamp>();
            foreach (WellIdentifier wellId in wellsWithTriggerSource[AverageMinMaxAlgorithmSettings.enTriggerSource.Stimulator])
            {
                if (timeStamps.Count == 1) // treat multiple channels as error.
                {
                    newSelection.Add(wellId, timeStamps.Values.First());
                }
            }
            return newSelection;
        }

        /// <summary>
        /// Like SelectHeartbeats, but the trigger channel does not have to belong to the well's
        /// recording electrodes.
        /// </summary>
        private Dictionary<WellIdentifier, DataTimeStamp> SelectDigitalIn(Dictionary<int, DataTimeStamp> timeStamps)
        {
            Dictionary<WellIdentifier, DataTimeStamp> newSelection = new Dictionary<WellIdentifier, DataTimeStamp>();
            foreach (WellIdentifier wellId in wellsWithTriggerSource[AverageMinMaxAlgorithmSettings.enTriggerSource.DigitalIn])
            {
                int sourceChannelID = this.Settings.AlgorithmSettings[wellId].TriggerSourceChannelID;
                if (timeStamps.ContainsKey(sourceChannelID))
                {
                    newSelection.Add(wellId, timeStamps[sourceChannelID]);
                }
            }
            return newSelection;
        }

        internal Dictionary<WellIdentifier, DataTimeStamp> SelectTimestampsForSource(AverageMinMaxAlgorithmSettings.enTriggerSource source,
                                                                                     Dictionary<int, DataTimeStamp> timeStamps)
        {
            switch (source)
            {
                case AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat:
                    return SelectHeartbeats(timeStamps);
                case AverageMinMaxAlgorithmSettings.enTriggerSource.Stimulator:
                    return SelectStimuli(timeStamps);
                case AverageMinMaxAlgorithmSettings.enTriggerSource.DigitalIn:
                    return SelectDigitalIn(timeStamps);
                default:
                    // An enum value without a selector throws instead of silently returning no
                    // stamps.
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        /// <summary>
        /// For each well, the first stamp goes straight to the algorithm only if nothing is already
        /// queued; otherwise it joins the queue, and the remaining stamps are always appended. For
        /// example, with an empty queue, a batch of 100, 200, 300 sends 100 and queues 200 and 300;
        /// with 50 already queued, a batch of 100, 200 leaves the queue as 50, 100, 200.
        /// </summary>
        private void ProcessTimestamps(Dictionary<WellIdentifier, DataTimeStamp> timeStamps)
        {
            foreach (WellIdentifier id in timeStamps.Keys)
            {
                // Wells with no stamps in this batch, or without a detector, are skipped; their
                // pending queue is left unchanged.
                long[] triggerTimeStamps = timeStamps[id].GetTimeStampsForAllTags();

                AverageMinMaxAlgorithm algorithm;
                if (triggerTimeStamps.Length == 0 || !minMaxAlgos.TryGetValue(id, out algorithm))
                {
                    continue;
                }

                // Queuing the first stamp behind the waiting ones keeps the stamps in arrival
                // order.
                if ((notYetProcessedTimeStamps.ContainsKey(id)) && (notYetProcessedTimeStamps[id].Count > 0))
                {
                    notYetProcessedTimeStamps[id].Enqueue(triggerTimeStamps[0]);
                }
                else
                {
                    algorithm.AddTimeStamp(triggerTimeStamps[0]);
                }

                if (triggerTimeStamps.Length > 1)
                {
                    if (notYetProcessedTimeStamps.ContainsKey(id))
                    {
                        foreach (long ts in triggerTimeStamps.Skip(1))
                        {
                            notYetProcessedTimeStamps[id].Enqueue(ts);
                        }
                    }
                    else
                    {
                        // The queue is created lazily on the first batch that has more than one
                        // stamp for the well.
                        notYetProcessedTimeStamps.Add(id, new Queue<long>(triggerTimeStamps.Skip(1)));
                    }
                }
            }
        }

        /// <summary>
        /// Results from a channel that has no output segment entity are dropped without raising
        /// EvtMinMax. Otherwise the event is raised and the next usable queued stamp for the
        /// channel's well is passed to its algorithm.
        /// </summary>
        private void OnMinMax(object sender, AverageMinMaxAlgorithm.MinMaxEventArgs e)
        {
            if (!this.Settings.OutputSegmentStream.Entities.Contains(e.RawDataSourceChannelID))
            {
                return;
            }
            // The pre-interval is read from the segment entity, which UpdateTriggerInterval keeps
            // equal to the well's PreTriggerInterval setting.
            long preInterval = this.Settings.OutputSegmentStream.Entities.GetItem(e.RawDataSourceChannelID).PreInterval;
            EvtMinMax?.Invoke(this, new MinMaxEventArgs(e.RawDataSourceChannelID, e.MinMax, e.Average));
            int wellId = this.Settings.Plate.GetWell(e.RawDataSourceChannelID).ID;
            WellIdentifier wellIdentifier = new WellIdentifier(experimentGuid, wellId);

            if ((notYetProcessedTimeStamps.ContainsKey(wellIdentifier)) && (notYetProcessedTimeStamps[wellIdentifier].Count > 0))
            {
                AverageMinMaxAlgorithm algo;
                if (!minMaxAlgos.TryGetValue(wellIdentifier, out algo))
                {
                    return;
                }

                long nextTimeStamp = notYetProcessedTimeStamps[wellIdentifier].Dequeue();
                bool timeStampOldEnough = true;
                // Stamps whose pre-interval start lies before CurrentTimeStamp minus BufferSize
                // times 100000 are discarded. Example: CurrentTimeStamp 5,000,000, BufferSize 20
                // and preInterval 100,000 give a limit of 3,000,000; a stamp of 3,050,000 starts
                // at 2,950,000 and is dropped, while 3,200,000 starts at 3,100,000 and is added.
                while (nextTimeStamp - preInterval < (CurrentTimeStamp - algo.BufferSize * 100000))
                {
                    if (notYetProcessedTimeStamps[wellIdentifier].Count == 0)
                    {
                        // If the queue runs out while the last dequeued stamp is still below the
                        // limit, the flag is cleared and no stamp is added for this result.
                        timeStampOldEnough = false;
                        break;
                    }
                    nextTimeStamp = notYetProcessedTimeStamps[wellIdentifier].Dequeue();
                }
                if (timeStampOldEnough)
                {
                    algo.AddTimeStamp(nextTimeStamp);
                }
            }
        }

        /// <summary>
        /// Reapplies every well's settings to its detector; wells without a detector are skipped
        /// inside UpdateDetectorSettings.
        /// </summary>
        private void OnSettingsReset(object sender, BaseInstrumentSettings<AverageMinMaxAlgorithmSettings>.ResetEventArgs e)
        {
            foreach (var setting in this.Settings.AlgorithmSettings.Get())
            {
                UpdateDetectorSettings(setting.Key, setting.Value);
            }
        }

        /// <summary>
        /// The raw-data channel is updated before the intervals because UpdateTriggerInterval finds
        /// the segment entity through the algorithm's RawDataSourceChannelID.
        /// </summary>
        private void UpdateDetectorSettings(WellIdentifier wellID, AverageMinMaxAlgorithmSettings settings)
        {
            AverageMinMaxAlgorithm algorithm;
            if (this.minMaxAlgos.TryGetValue(wellID, out algorithm))
            {
                algorithm.Tick = settings.Tick;
                algorithm.ConversionFactor = settings.ConversionFactor;
                algorithm.SignalExponent = settings.SignalExponent;
                UpdateRawDataSourceChannel(wellID, algorithm);
                UpdateTriggerInterval(wellID, algorithm);
                UpdateTriggerSource(wellID);
            }
        }

        /// <summary>
        /// Dispatches on the name in LastChanged. "All" reapplies every setting; the listed
        /// properties get dedicated handling, and any other property is copied by reflection to the
        /// algorithm property with the same name.
        /// </summary>
        private void OnDetectorSettingsChanged(object sender,
            BaseInstrumentSettings<AverageMinMaxAlgorithmSettings>.WellResetEventArgs e)
        {
            int wellID = e.Settings.ID;

            // Changes for a well whose settings are no longer present are ignored.
            if (!this.Settings.Contains(e.Well))
            {
                return;
            }

            if (e.LastChanged == "All")
            {
                UpdateDetectorSettings(e.Well, e.Settings);
                return;
            }

            string prop = e.LastChanged;
            // settingsProp is only used in the reflection branch at the end.
            var settingsProp = e.Settings.GetType().GetProperty(prop);
            if (prop == nameof(AverageMinMaxAlgorithmSettings.RawDataSourceChannelLabel))
            {
                AverageMinMaxAlgorithm algorithm;
                if (this.minMaxAlgos.TryGetValue(e.Well, out algorithm))
                {
                    UpdateRawDataSourceChannel(e.Well, algorithm);
                }
                else
                {
                    // Even without a detector, the call still adds an output segment entity for
                    // the newly resolved channel.
                    UpdateRawDataSourceChannel(e.Well, null);
                }
            }
            else if (prop == nameof(AverageMinMaxAlgorithmSettings.PreTriggerInterval)
                     || prop == nameof(AverageMinMaxAlgorithmSettings.PostTriggerInterval))
            {
                AverageMinMaxAlgorithm algorithm;
                if (this.minMaxAlgos.TryGetValue(e.Well, out algorithm))
                {
                    UpdateTriggerInterval(e.Well, algorithm);
                }
                else
                {
                    // With a null algorithm, UpdateTriggerInterval returns at once, so nothing is
                    // changed.
                    UpdateTriggerInterval(e.Well, null);
                }
            }
            else if (prop == nameof(AverageMinMaxAlgorithmSettings.TriggerSourceType))
            {
                // Moving the well between trigger-source lists does not need a detector.
                UpdateTriggerSource(e.Well);
            }
            else if (prop == nameof(AverageMinMaxAlgorithmSettings.TriggerSourceChannelLabel)
                || prop == nameof(AverageMinMaxAlgorithmSettings.TriggerSourceChannelID)
                || prop == nameof(AverageMinMaxAlgorithmSettings.TriggerChannelAuto))
            {
                // Trigger source channel id are not important for the algorithm, therefore the algorithm gets return if the id changed
                return;
            }
            else
            {
                AverageMinMaxAlgorithm algorithm;
                if (this.minMaxAlgos.TryGetValue(e.Well, out algorithm))
                {
                    // The settings property and the algorithm property must share the same name
                    // and a compatible type; a missing property on either side throws
                    // ArgumentException, and an incompatible value makes SetValue throw.
                    PropertyInfo propertyInfo = algorithm.GetType().GetProperty(prop);
                    if (propertyInfo != null && settingsProp != null)
                    {
                        propertyInfo.SetValue(algorithm, settingsProp.GetValue(e.Settings));
                    }
                    else
                    {
                        throw new ArgumentException("Property " + prop + " does not exist for the MinMaxDetector with well ID " + wellID);
                    }
                }
                else
                {
                    // MinMaxDetector with id does not exist
                    throw new ArgumentException($"Well ID {wellID} does not exist. Setting: {prop} could not be applied");
                }
            }
        }

        /// <summary>
        /// Copies the well's intervals to both the output segment entity and the algorithm, but
        /// only when an entity exists for the algorithm's source channel; otherwise nothing
        /// changes. A running algorithm is stopped, reset and started again, in the same order
        /// Initialize uses.
        /// </summary>
        private void UpdateTriggerInterval(WellIdentifier wellID, AverageMinMaxAlgorithm wellAlgorithm)
        {
            if (wellAlgorithm == null)
            {
                return;
            }

            int sourceChannel = wellAlgorithm.RawDataSourceChannelID;
            if (this.Settings.OutputSegmentStream.Entities.Contains(sourceChannel))
            {
                this.Settings.OutputSegmentStream.Entities.GetItem(sourceChannel).PreInterval = this.Settings.AlgorithmSettings[wellID].PreTriggerInterval;
                this.Settings.OutputSegmentStream.Entities.GetItem(sourceChannel).PostInterval = this.Settings.AlgorithmSettings[wellID].PostTriggerInterval;

                wellAlgorithm.PreTriggerInterval = this.Settings.AlgorithmSettings[wellID].PreTriggerInterval;
                wellAlgorithm.PostTriggerInterval = this.Settings.AlgorithmSettings[wellID].PostTriggerInterval;

                if (wellAlgorithm.Running)
                {
                    wellAlgorithm.Stop();
                    wellAlgorithm.Reset();
                    wellAlgorithm.Start();
                }
            }
        }

        /// <summary>
        /// Resolves the label to one of the well's electrodes and returns without changes if none
        /// matches. An output segment entity for the new channel is added first; if the algorithm
        /// already uses that channel, it stays as it is. Otherwise the old channel's entity is
        /// removed and the algorithm switches to the new channel.
        /// </summary>
        private void UpdateRawDataSourceChannel(WellIdentifier wellID, AverageMinMaxAlgorithm wellAlgorithm)
        {
            string channelLabel = this.Settings.AlgorithmSettings[wellID].RawDataSourceChannelLabel;
            var electrode = this.Settings.Plate.Wells[wellID.ID].RecordingElectrodes.FirstOrDefault(x => x.Label == channelLabel);
            if (electrode == null)
            {
                return;
            }

            int newChannelID = electrode.ChannelID;
            InfoChannel newSettings = this.Settings.InputAnalogStream.Entities.GetItem(newChannelID);
            AddOutputSegmentEntity(newChannelID, wellID, newSettings);

            if (wellAlgorithm != null)
            {
                int channelID = wellAlgorithm.RawDataSourceChannelID;
                if (channelID == newChannelID)
                {
                    return;
                }
                if (this.Settings.OutputSegmentStream.Entities.Contains(channelID))
                {
                    this.Settings.OutputSegmentStream.Entities.Remove(channelID);
                }
                wellAlgorithm.RawDataSourceChannelID = newChannelID;
            }
        }

        /// <summary>
        /// The well is first removed from every list and then added to the one named by its
        /// settings, so it is never filed twice; without settings it ends up in no list.
        /// </summary>
        private void UpdateTriggerSource(WellIdentifier wellID)
        {
            foreach (var v in wellsWithTriggerSource)
            {
                if (v.Value.Contains(wellID))
                {
                    v.Value.Remove(wellID);
                }
            }

            if (this.Settings.Contains(wellID))
            {
                AverageMinMaxAlgorithmSettings.enTriggerSource triggerSource = this.Settings.AlgorithmSettings[wellID].TriggerSourceType;
                wellsWithTriggerSource[triggerSource].Add(wellID);
            }
        }

        /// <summary>
        /// Resets each algorithm without stopping or restarting it; queued trigger stamps are kept.
        /// </summary>
        public void Reset()
        {
            foreach (var algorithm in minMaxAlgos)
            {
                algorithm.Value.Reset();
            }
        }

        /// <summary>
        /// Pending stamps are discarded, and the trigger-source lists and the algorithm dictionary
        /// are rebuilt with keys under the new GUID while keeping the same algorithm instances. If
        /// two keys share a well ID, the ConcurrentDictionary constructor throws on the duplicate
        /// key.
        /// </summary>
        public void SetExperimentGuid(Guid experimentGuid)
        {
            this.experimentGuid = experimentGuid;
            this.Settings.SetExperimentGuid(experimentGuid);
            this.notYetProcessedTimeStamps.Clear();
            this.wellsWithTriggerSource = this.wellsWithTriggerSource.ToDictionary(
                x => x.Key,
                x => x.Value.Select(w => new WellIdentifier(experimentGuid, w.ID)).ToList()
            );
            this.minMaxAlgos = new ConcurrentDictionary<WellIdentifier, AverageMinMaxAlgorithm>(
                this.minMaxAlgos.Select(x => new KeyValuePair<WellIdentifier, AverageMinMaxAlgorithm>(new WellIdentifier(experimentGuid, x.Key.ID), x.Value))
            );
        }

        /// <summary>
        /// Carries the raw-data source channel, the min/max result and the average that OnMinMax
        /// copies from the algorithm's own event arguments.
        /// </summary>
        public class MinMaxEventArgs : EventArgs
        {
            public MinMaxEventArgs(int chID, MinMax minMax, DataAverage<long> average)
            {
                this.ChannelID = chID;
                this.MinMax = minMax;
                this.Average = average;
            }

            public int ChannelID { get; set; }

            public MinMax MinMax { get; set; }

            public DataAverage<long> Average { get; set; }
        }
    }
}
