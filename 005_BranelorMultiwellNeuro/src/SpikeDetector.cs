/*
 * Routes raw multichannel data packets to one spike detection algorithm object per channel and
 * keeps those objects in step with a settings object that groups values per well. AddDetector
 * builds a detector for an input analog channel, seeds the well's algorithm settings and ±50 µV
 * thresholds, and registers matching timestamp and cutout output entities; RemoveDetector undoes
 * this. DoWork hands each channel's samples to its detector, either serially or in parallel, and
 * raises EvtFinished when a finishable packet marked as last has been processed. Detector events
 * are re-raised from this instance, and estimated thresholds are written back into the well
 * settings. Settings change events push values into running detectors, by name through reflection
 * for properties without special handling.
 */
using System;
using System.Collections.Generic;
using Branelor.InstrumentBase;
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.Tools;
using GalmeNex;
using System.Reflection;
using System.Threading.Tasks;
using Branelor.Multiwell.Utilities;
using System.Linq;
using Branelor.Multiwell.Settings.Neuro;

namespace Branelor.Multiwell.Neuro
{
    public class SpikeDetector : Instrument<int>
    {
        public Multiwell.Settings.Neuro.SpikeDetectorSettings Settings { get; }
        public event EventHandler<SpikeDetectorAlgorithm.SpikeEventArgs> EvtSpikeCutout;
        public event EventHandler<SpikeDetectorAlgorithm.SpikeThresholdsEventArgs> EvtSpikeThresholds;
        public event EventHandler<SpikeDetectorAlgorithm.SpikeTimeStampsEventArgs> EvtSpikeTimeStamps;

        public event EventHandler EvtFinished;

        /// <summary>
        /// False while DoWork is feeding data and true once every entry of the packet has been
        /// handed to the detectors.
        /// </summary>
        public bool PacketIsFinished { get; private set; }
        /// <summary>
        /// Holds the To value of the last packet entry processed; Initialize and Reset set it back
        /// to 0.
        /// </summary>
        public long CurrentTimeStamp { get; private set; }

        /// <summary>
        /// Combined with a channel's group ID to form the WellIdentifier key for the settings. The
        /// value in effect when a detector is added decides which settings entry it is filed under.
        /// </summary>
        private Guid experimentGuid = Guid.Empty;
        /// <summary>
        /// One detector per channel ID. Channels in a packet without an entry here are ignored by
        /// DoWork.
        /// </summary>
        private Dictionary<int, SpikeDetectorAlgorithm> spikeDetectors = new Dictionary<int, SpikeDetectorAlgorithm>();            

        public SpikeDetector(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            Settings = new Multiwell.Settings.Neuro.SpikeDetectorSettings();
            // Subscribed before any detector exists, so every later settings reset or per-well
            // change reaches the detectors added after this point.
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtWellReset += OnDetectorSettingsChanged;           
        }

        public override void DoWork(Dictionary<int, Branelor.DataStream.RawDataPacket<int>> packet)
        {
            PacketIsFinished = false;

            foreach (var p in packet)
            {
                // In the parallel branch each channel ID is a distinct key, so every concurrent
                // AddRawData call goes to a different detector. The dictionary is only read inside
                // the loop.
                if (Settings.DistributedAnalysis)
                {
                    Parallel.ForEach(p.Value.Data.Keys, (int chID) =>
                    {
                        if (spikeDetectors.ContainsKey(chID))
                        {
                            spikeDetectors[chID].AddRawData(p.Value.Data[chID]);
                        }
                    });
                }
                else
                {
                    foreach (int chID in p.Value.Data.Keys)
                    {
                        if (spikeDetectors.ContainsKey(chID))
                        {
                            spikeDetectors[chID].AddRawData(p.Value.Data[chID]);
                        }
                    }
                }
                // Overwritten for each entry, so after the loop it holds the To of whichever entry
                // the dictionary enumerated last.
                CurrentTimeStamp = p.Value.To;
            }

            PacketIsFinished = true;

            // The as cast yields null for an ordinary packet dictionary. EvtFinished is therefore
            // raised only for a FinishableDataPacket whose Last flag is set, and only after
            // PacketIsFinished is already true.
            FinishableDataPacket<int> finPacket = packet as FinishableDataPacket<int>;

            if (finPacket != null && finPacket.Last)
            {
                EvtFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void Initialize()
        {
            CurrentTimeStamp = 0;
        }

        public void AddDetector(int chID)
        {
            // If the lookup yields null for the channel, the method returns before any detector or
            // setting is created.
            InfoChannel streamInfo = Settings.InputAnalogStream.Entities.GetItem(chID);

            if (streamInfo == null)
                return;

            SpikeDetectorAlgorithm detector = new SpikeDetectorAlgorithm(chID);
            detector.Tick = streamInfo.Tick;
            detector.ConversionFactor = streamInfo.ConversionFactor;
            detector.EvtSpikes += OnSpikes;
            detector.EvtSpikeTimeStamps += OnSpikeTimeStamps;
            detector.EvtThresholdsEstimated += OnSpikeThresholds;

            // Dictionary.Add throws for a channel that already has a detector. Because this
            // happens before any settings are touched, a second AddDetector for the same channel
            // leaves the settings unchanged.
            spikeDetectors.Add(chID, detector);

            WellIdentifier wellId = new WellIdentifier(experimentGuid, streamInfo.GroupID);
            // Only the first channel added for a well creates its settings, taking that channel's
            // Tick and ConversionFactor. Later channels of the same well reuse that entry.
            Settings.AddIfMissing(wellId, new SpikeDetectorAlgorithmSettings(wellId.ID, streamInfo.Tick, streamInfo.ConversionFactor));
            // Each time a detector is added, its channel's stored thresholds are overwritten with
            // +50 µV and −50 µV, converted to the channel unit's exponent. Any value previously
            // kept for that channel is replaced.
            Settings.AlgorithmSettings[wellId].RisingThresholdValues[chID] = Branelor.Tools.Convert.Voltage("50 µV", streamInfo.Unit.Exponent);
            Settings.AlgorithmSettings[wellId].FallingThresholdValues[chID] = Branelor.Tools.Convert.Voltage("-50 µV", streamInfo.Unit.Exponent);

            // Pushes the whole well settings into the new detector, including the thresholds just
            // written, so it starts with the same parameters as its well.
            UpdateDetectorSettings(chID, Settings.AlgorithmSettings[wellId]);

            // Output entities are created only when missing, so re-adding a channel keeps its
            // existing timestamp and segment descriptions.
            if (!Settings.OutputTimeStampStream.Entities.Contains(chID))
            {
                InfoTimeStamp tsInfo = new InfoTimeStamp();
                tsInfo.Label = "Spike_" + chID;
                tsInfo.ID = chID;
                tsInfo.SourceChannels = new Dictionary<int, InfoChannel>();
                tsInfo.SourceChannels.Add(chID, streamInfo);
                // Second with exponent −6, so spike timestamps are described in microseconds.
                tsInfo.Unit = new Unit(enUnit.Second, -6);
                tsInfo.GroupID = streamInfo.GroupID;
                Settings.OutputTimeStampStream.Entities.Add(tsInfo);
            }

            if (!Settings.OutputSegmentStream.Entities.Contains(chID))
            {
                InfoSegment segment = new InfoSegment();
                segment.Label = "Cutout_" + chID;
                segment.ID = chID;
                segment.SourceChannels = new Dictionary<int, InfoChannel>();
                segment.SourceChannels.Add(chID, streamInfo);
                segment.GroupID = streamInfo.GroupID;
                // Read from the detector after UpdateDetectorSettings, so the segment carries the
                // well's PreTrigger and PostTrigger as of this call. Later trigger changes do not
                // update this entity.
                segment.PreInterval = spikeDetectors[chID].PreTrigger;
                segment.PostInterval = spikeDetectors[chID].PostTrigger;
                segment.SegmentType = enSegmentType.Spike;

                Settings.OutputSegmentStream.Entities.Add(segment);
            }
        }

        public void RemoveDetector(int chID)
        {
            if (spikeDetectors.ContainsKey(chID))
            {
                spikeDetectors[chID].EvtSpikes -= OnSpikes;
                spikeDetectors[chID].EvtSpikeTimeStamps -= OnSpikeTimeStamps;
                spikeDetectors[chID].EvtThresholdsEstimated -= OnSpikeThresholds;

                spikeDetectors.Remove(chID);

                // The detector is already gone, but the channel is looked up in the input stream
                // without a null check, so the channel must still be listed there.
                int wellID = Settings.InputAnalogStream.Entities.GetItem(chID).GroupID;

                // Check if there are more detector in that well
                bool found = false;

                // Because chID was removed above, the removed channel cannot count itself. Only
                // another channel of the same well that still has a detector sets found.
                foreach (var p in Settings.InputAnalogStream.Entities.GetItems().Values)
                {
                    if (spikeDetectors.ContainsKey(p.ID) && p.GroupID == wellID)
                    {
                        found = true;
                        break;
                    }
                }

                WellIdentifier wellId = new WellIdentifier(experimentGuid, wellID);

                if (!found)
                {
                    // Removing the last detector of a well drops that well's entire algorithm
                    // settings entry.
                    Settings.Remove(wellId);
                }
                else
                {
                    // Remove the tresholds info for that electrode only
                    Settings.AlgorithmSettings[wellId].RisingThresholdValues.Remove(chID);
                    // Other channels still use the well settings, so only this channel's
                    // per-channel threshold entries are dropped.
                    Settings.AlgorithmSettings[wellId].FallingThresholdValues.Remove(chID);
                }

                if (Settings.OutputTimeStampStream.Entities.Contains(chID))
                {
                    Settings.OutputTimeStampStream.Entities.Remove(Settings.OutputTimeStampStream.Entities.GetItem(chID));
                }

                if (Settings.OutputSegmentStream.Entities.Contains(chID))
                {
                    Settings.OutputSegmentStream.Entities.Remove(Settings.OutputSegmentStream.Entities.GetItem(chID));
                }
            }
        }

        public void RemoveAllDetectors()
        {
            // The loop only detaches handlers and does not change the dictionary; Clear runs
            // afterwards, so enumerating Keys here is valid.
            foreach (int chID in spikeDetectors.Keys)
            {
                spikeDetectors[chID].EvtSpikes -= OnSpikes;
                spikeDetectors[chID].EvtSpikeTimeStamps -= OnSpikeTimeStamps;
                spikeDetectors[chID].EvtThresholdsEstimated -= OnSpikeThresholds;               
            }

            spikeDetectors.Clear();

            // Clears the per-well settings and both output entity lists, leaving no trace of any
            // channel.
            Settings.ClearSettings();
            Settings.OutputTimeStampStream.Entities.Clear();
            Settings.OutputSegmentStream.Entities.Clear();
        }

        public void Reset()
        {
            // Reset the spike detectors and the current timestamp
            foreach (int chID in spikeDetectors.Keys)
            {
                // Unlike RemoveAllDetectors, every detector and its settings stay in place; only
                // each detector's state and this instance's timestamp are reset.
                spikeDetectors[chID].Reset();
            }

            CurrentTimeStamp = 0;
        }

        public void ResetFirstPacket()
        {
            foreach (int chID in spikeDetectors.Keys)
            {
                // Passes the call to every detector without touching CurrentTimeStamp.
                spikeDetectors[chID].ResetFirstPacket();
            }
        }

        public void ResetBuffer()
        {
            foreach (int chID in spikeDetectors.Keys)
            {
                // Passes the call to every detector; no state held by this class changes.
                spikeDetectors[chID].ResetBuffer();
            }
        }

        private void OnSpikeTimeStamps(object sender, SpikeDetectorAlgorithm.SpikeTimeStampsEventArgs e)
        {
            // Re-raised with this instance as sender, so subscribers see the SpikeDetector rather
            // than the individual algorithm object.
            EvtSpikeTimeStamps?.Invoke(this, e);
        }

        private void OnSpikes(object sender, SpikeDetectorAlgorithm.SpikeEventArgs e)
        {
            EvtSpikeCutout?.Invoke(this, e);
        }

        private void OnSpikeThresholds(object sender, SpikeDetectorAlgorithm.SpikeThresholdsEventArgs e)
        {
            // Estimates for a channel no longer in the input stream are neither stored nor
            // re-raised.
            if (Settings.InputAnalogStream.Entities.Contains(e.ID))
            {
                int wellID = Settings.InputAnalogStream.Entities.GetItem(e.ID).GroupID;
                WellIdentifier wellId = new WellIdentifier(experimentGuid, wellID);

                // Indexes the well settings directly, so the well must still have an entry when a
                // detector reports thresholds.
                Settings.AlgorithmSettings[wellId].RisingThresholdValues[e.ID] = e.RisingThreshold;
                Settings.AlgorithmSettings[wellId].FallingThresholdValues[e.ID] = e.FallingThreshold;

                EvtSpikeThresholds?.Invoke(this, e);
            }
        }

        private void OnDetectorSettingsChanged(object sender, Multiwell.Settings.BaseInstrumentSettings<SpikeDetectorAlgorithmSettings>.WellResetEventArgs e)
        {
            // Check which one of the properties has changed and set the value

            if (Settings.Contains(e.Well))
            {
                // "All" means the whole settings object changed, so every channel of the well
                // receives a full update and no single property is resolved.
                if (e.LastChanged == "All")
                {
                    UpdateDetectorSettings(e.Settings);
                    return;
                }

                // Looked up before the switch but only used in the default branch. It is null when
                // the settings type has no property of that name.
                var property = e.Settings.GetType().GetProperty(e.LastChanged);

                // Now set the correspond property in all the running detectors
                switch (e.LastChanged)
                {
                    case "FallingThresholdValues":
                        // e.Settings.ID is the well ID that AddDetector passed to the settings
                        // constructor, so this walks the recording electrodes of that well.
                        foreach (InfoElectrode electrodeInfo in this.Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                        {
                            int chID = electrodeInfo.ChannelID;

                            if (spikeDetectors.ContainsKey(chID))
                            {
                                // Threshold values are kept per channel, so only channels that
                                // have an entry in the settings dictionary are changed; the others
                                // keep their current value.
                                if (e.Settings.FallingThresholdValues.ContainsKey(chID))
                                {
                                    spikeDetectors[chID].FallingThresholdValue = e.Settings.FallingThresholdValues[chID];
                                }
                            }
                        }
                        break;

                    case "RisingThresholdValues":
                        foreach (InfoElectrode electroInfo in this.Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                        {
                            int chID = electroInfo.ChannelID;

                            if (spikeDetectors.ContainsKey(chID))
                            {
                                // Same rule as the falling branch: channels without a stored
                                // rising value are left as they are.
                                if (e.Settings.RisingThresholdValues.ContainsKey(chID))
                                {
                                    spikeDetectors[chID].RisingThresholdValue = e.Settings.RisingThresholdValues[chID];
                                }
                            }
                        }
                        break;

                    default:
                        foreach (InfoElectrode electroInfo in this.Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                        {
                            int chID = electroInfo.ChannelID;

                            if (spikeDetectors.ContainsKey(chID))
                            {
                                // Copies the value from the settings property to the detector
                                // property of the same name, for example a change to DeadTime sets
                                // DeadTime on each detector of the well.
                                var dProperty = spikeDetectors[chID].GetType().GetProperty(e.LastChanged);

                                if (dProperty != null && property != null)
                                {
                                    dProperty.SetValue(spikeDetectors[chID], property.GetValue(e.Settings));
                                }
                                else
                                {
                                    // Thrown only when at least one detector of the well exists; a
                                    // well with no running detectors accepts any property name
                                    // without error.
                                    throw new ArgumentException("Property " + e.LastChanged + " does not exist for the SpikeDetector with ID " + chID);
                                }
                            }
                        }
                        break;
                }
            }
        }

        private void UpdateDetectorSettings(SpikeDetectorAlgorithmSettings settings)
        {
            // Update the all the spike detection properties

            foreach (var channelInfo in Settings.InputAnalogStream.Entities.GetItems().Values)
            {
                // GroupID is compared with the settings ID, which is the well ID, so only channels
                // of this well are updated.
                if (channelInfo.GroupID == settings.ID)
                {
                    UpdateDetectorSettings(channelInfo.ID, settings);
                }
            }
        }

        private void UpdateDetectorSettings(int chID, SpikeDetectorAlgorithmSettings settings)
        {
            // A channel without a detector is skipped, which lets the well-wide overload call this
            // for every input channel.
            if (spikeDetectors.ContainsKey(chID))
            {
                spikeDetectors[chID].Tick = settings.Tick;
                spikeDetectors[chID].ConversionFactor = settings.ConversionFactor;

                spikeDetectors[chID].RisingThreshold = settings.RisingThreshold;
                spikeDetectors[chID].FallingThreshold = settings.FallingThreshold;
                spikeDetectors[chID].RisingStdDevFactor = settings.RisingStdDevFactor;
                spikeDetectors[chID].FallingStdDevFactor = settings.FallingStdDevFactor;
                spikeDetectors[chID].DeadTime = settings.DeadTime;

                // A detector whose channel has no stored per-channel value keeps its previous
                // threshold value.
                if (settings.RisingThresholdValues.ContainsKey(chID))
                {
                    spikeDetectors[chID].RisingThresholdValue = settings.RisingThresholdValues[chID];
                }

                if (settings.FallingThresholdValues.ContainsKey(chID))
                {
                    spikeDetectors[chID].FallingThresholdValue = settings.FallingThresholdValues[chID];
                }

                spikeDetectors[chID].PreTrigger = settings.PreTrigger;
                spikeDetectors[chID].PostTrigger = settings.PostTrigger;

                spikeDetectors[chID].MinSlopeRiseTime = settings.MinSlopeRiseTime;
                spikeDetectors[chID].MaxSlopeRiseTime = settings.MaxSlopeRiseTime;
                spikeDetectors[chID].SlopeDetection = settings.SlopeDetection;
                spikeDetectors[chID].DetectionType = settings.DetectionType;
                spikeDetectors[chID].MinSlopeAmplitude = settings.MinSlopeAmplitude;
                spikeDetectors[chID].MinSlopeStdDev = settings.MinSlopeStdDev;

                spikeDetectors[chID].MeasureTime = settings.MeasureTime;
                spikeDetectors[chID].BaselineRepetitions = settings.BaselineRepetitions;
            }
        }

        public List<int> GetDetectorIDs()
        {
            // Returns a copy of the keys, so the caller can change the list without affecting the
            // detectors.
            return spikeDetectors.Keys.ToList<int>();
        }

        private void OnSettingsReset(object sender, Multiwell.Settings.BaseInstrumentSettings<SpikeDetectorAlgorithmSettings>.ResetEventArgs e)
        {
            // After a settings reset every well's settings are pushed again, reaching each channel
            // with a detector.
            foreach (var p in Settings.AlgorithmSettings.Get())
            {
                UpdateDetectorSettings(p.Value);
            }
        }

        public void SetRisingThreshold(int chID, long threshold)
        {
            // The detector is updated even when the well has no settings entry. The stored value
            // changes only if the channel is known and its well has settings.
            if (spikeDetectors.ContainsKey(chID))
            {
                spikeDetectors[chID].RisingThresholdValue = threshold;
            }

            InfoChannel channelInfo = Settings.InputAnalogStream.Entities.GetItem(chID);

            if (channelInfo == null)
                return;

            WellIdentifier wellId = new WellIdentifier(experimentGuid, channelInfo.GroupID);

            if (Settings.Contains(wellId))
            {
                Settings.AlgorithmSettings[wellId].RisingThresholdValues[chID] = threshold;
            }
        }

        public void SetFallingThreshold(int chID, long threshold)
        {
            // Mirrors SetRisingThreshold: the detector is updated first, and the stored setting
            // only if the channel's well exists.
            if (spikeDetectors.ContainsKey(chID))
            {
                spikeDetectors[chID].FallingThresholdValue = threshold;
            }

            InfoChannel channelInfo = Settings.InputAnalogStream.Entities.GetItem(chID);

            if (channelInfo == null)
                return;

            WellIdentifier wellId = new WellIdentifier(experimentGuid, channelInfo.GroupID);

            if (Settings.Contains(wellId))
            {
                Settings.AlgorithmSettings[wellId].FallingThresholdValues[chID] = threshold;
            }
        }

        public void EstimateAbsoluteThresholdsFromStatistics()
        {
            foreach (SpikeDetectorAlgorithm spikeDetector in spikeDetectors.Values)
            {
                // Starts estimation on every detector. Results come back through
                // OnSpikeThresholds, which stores them per well and re-raises them.
                spikeDetector.StartEstimatingThresholds();
            }
        }

        public void EstimateAbsoluteThresholdsFromStatistics(int wellID)
        {
            // GetIDs gives the channels of the well; those without a detector are skipped.
            foreach (int chID in Settings.InputAnalogStream.Entities.GetIDs(wellID))
            {
                if (spikeDetectors.ContainsKey(chID))
                {
                    spikeDetectors[chID].StartEstimatingThresholds();
                }
            }
        }

        public void EstimateAbsoluteThresholdsFromStatistics(IEnumerable<int> wellIDs)
        {
            foreach (int wellID in wellIDs)
            {
                // Wells without a settings entry under the current experiment guid are skipped.
                if (Settings.Contains(new WellIdentifier(experimentGuid, wellID)))
                {
                    EstimateAbsoluteThresholdsFromStatistics(wellID);
                }
            }
        }

        public void SetThresholdEstimationEnabled(bool enabled)
        {
            foreach (SpikeDetectorAlgorithm spikeDetector in spikeDetectors.Values)
            {
                // Applied to each detector currently held; detectors added later are not affected
                // by this call.
                spikeDetector.SetThresholdEstimationEnabled(enabled);
            }
        }

        public void SetExperimentGuid(Guid experimentGuid)
        {
            this.experimentGuid = experimentGuid;
            // Both are updated so that keys built here and inside Settings use the same guid for
            // later lookups.
            Settings.SetExperimentGuid(experimentGuid);
        }
    }
}
