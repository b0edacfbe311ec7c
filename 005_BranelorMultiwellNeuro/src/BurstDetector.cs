/*
 * Routes per-channel spike timestamps to one burst-detection algorithm per channel and re-raises
 * that algorithm's burst start, update and end events as its own. AddDetector creates a detector,
 * applies its well's settings and registers an output event entry for the channel. Well settings
 * changes reach the detectors either as a whole or as one property copied by reflection. DoWork
 * hands each packet's timestamps to the matching detectors, either one by one or in parallel, then
 * moves CurrentTimeStamp to the packet's end; channels without a detector are skipped, so
 * detectors must be added before data arrives.
 */
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Neuro
{
    public class BurstDetector : Instrument<long>
    {

        #region Properties
        /// <summary>
        /// Settings for the Burst Detector
        /// </summary>
        public BurstDetectorSettings Settings { get; }

        /// <summary>
        /// Indicates the current timestamp (t_clock), used for asynch inout
        /// </summary>
        public long CurrentTimeStamp { get; private set; }
        #endregion

        /// <summary>
        /// Keyed by channel ID; filled only by AddDetector and emptied by RemoveAllDetectors, while
        /// DoWork and the settings handlers only read it.
        /// </summary>
        private Dictionary<int, BurstDetectorAlgorithm> burstDetectors = new Dictionary<int, BurstDetectorAlgorithm>();

        #region Ctor
        public BurstDetector(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            // Subscribing here means every later settings change or reset is pushed to the
            // detectors without any extra call.
            Settings = new BurstDetectorSettings();
            //If settings is changed, apply the changes to the detectors
            Settings.EvtWellReset += OnDetectorSettingsChanged;
            Settings.EvtReset += OnSettingsReset;
        }
        #endregion

        #region Events
        public event EventHandler<BurstDetectorAlgorithm.BurstEventArgs> EvtBurstStart;
        public event EventHandler<BurstDetectorAlgorithm.BurstEventArgs> EvtBurstUpdate;
        public event EventHandler<BurstDetectorAlgorithm.BurstEventArgs> EvtBurstEnd;
        #endregion


        /// <summary>
        /// Implements the Work, which is done for each recieved packet.
        /// 
        /// t_clock = CurrentTimestamp
        /// 
        /// p = Recieved Packet
        /// 
        /// RawDataPacket p increment:
        ///  p.DataTimestamps contains timestamps in the one second interval [t_clock, t_clock +  second interval)
        ///  
        /// </summary>
        /// <param name="packet"></param> data of one RawDataPacket (one second of data)
        public override void DoWork(Dictionary<int, RawDataPacket<long>> packet)
        {
            // Each entry carries a Data map keyed by channel ID; those keys are looked up in
            // burstDetectors.
            foreach (KeyValuePair<int, RawDataPacket<long>> p in packet)
            {
                if (!Settings.DistributedAnalysis)
                {
                    foreach (int id in p.Value.Data.Keys)
                    {
                        if (burstDetectors.ContainsKey(id))
                        {
                            // The packet start (From) is given to the detector before its
                            // timestamps, in both the sequential and the parallel branch.
                            burstDetectors[id].SetCurrentTimestamp(p.Value.From);
                            burstDetectors[id].AddTimestamps(p.Value.Data[id].Data.ToList());
                        }
                    }
                }
                else
                {
                    // Each parallel iteration touches a different detector and only reads the
                    // dictionary; Parallel.ForEach returns only after every channel is done, so
                    // the clock update below follows all of them.
                    Parallel.ForEach(p.Value.Data.Keys, (chID) =>
                    {
                        if (burstDetectors.ContainsKey(chID))
                        {
                            burstDetectors[chID].SetCurrentTimestamp(p.Value.From);
                            burstDetectors[chID].AddTimestamps(p.Value.Data[chID].Data.ToList());
                        }
                    }
                    );
                }

                // With several packets in one call, the clock ends at the To of the last one
                // enumerated.
                CurrentTimeStamp = p.Value.To;
            }
        }

        /// <summary>
        /// Only the clock is reset; detector state is cleared by Reset, and detectors themselves by
        /// RemoveAllDetectors.
        /// </summary>
        public override void Initialize()
        {
           CurrentTimeStamp = 0;
        }

        public void AddDetector(int chID)
        {
            //search for channelID
            InfoTimeStamp inInfo = Settings.InputTimeStampStream.Entities.GetItem(chID);

            // Channels absent from the input timestamp stream get no detector and no output entry.
            if (inInfo != null)
            {
                BurstDetectorAlgorithm burstDetector = new BurstDetectorAlgorithm(chID);
                burstDetector.EvtBurstStart += OnBurstStart;
                burstDetector.EvtBurstUpdate += OnBurstUpdate;
                burstDetector.EvtBurstEnd += OnBurstEnd;
                // Dictionary.Add throws ArgumentException if this channel already has a detector.
                burstDetectors.Add(chID,burstDetector);

                // Ensures the channel's well has algorithm settings, so a new detector starts with
                // that well's existing values rather than defaults.
                WellIdentifier well = Settings.AddIfMissing(inInfo.GroupID, new BurstDetectorAlgorithmSettings(inInfo.GroupID));
                UpdateDetectorSettings(chID, Settings.AlgorithmSettings[well]);

                // The output entry is created once per channel ID, labelled "Burst_" plus the ID
                // and linked to the same source channel and group as the input.
                if (!Settings.OutputEventStream.Entities.Contains(chID))
                {
                    InfoEvent info = new InfoEvent();
                    info.Label = "Burst_" + chID;
                    info.ID = chID;
                    info.SourceChannels = new Dictionary<int, InfoChannel>();
                    info.SourceChannels.Add(chID, inInfo.SourceChannels[chID]);
                    info.GroupID = inInfo.GroupID;
                    Settings.OutputEventStream.Entities.Add(info);

                }
            }
        }

        /// <summary>
        /// Handlers are detached before clearing so dropped detectors no longer raise events here;
        /// settings and output entries are also cleared, so AddDetector must run again before new
        /// data.
        /// </summary>
        public void RemoveAllDetectors()
        {
            foreach (int id in burstDetectors.Keys)
            {
                burstDetectors[id].EvtBurstStart -= OnBurstStart;
                burstDetectors[id].EvtBurstUpdate -= OnBurstUpdate;
                burstDetectors[id].EvtBurstEnd -= OnBurstEnd;
            }
            burstDetectors.Clear();
            Settings.ClearSettings();
            Settings.OutputEventStream.Entities.Clear();
        }
        /// <summary>
        /// Keeps detectors, settings and output entries; only each detector's own state is reset.
        /// </summary>
        public void Reset()
        {
            foreach (int id in burstDetectors.Keys)
            {
                burstDetectors[id].Reset();
            }
        }
        /// <summary>
        /// Delegates to each detector's Flush.
        /// </summary>
        public void Flush()
        {
            foreach (int id in burstDetectors.Keys)
            {
                burstDetectors[id].Flush();
            }
        }
        #region Settings Changed
        private void OnBurstStart(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            // The arguments pass through unchanged, only the sender becomes this instrument.
            EvtBurstStart?.Invoke(this, e);
        }
        private void OnBurstUpdate(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            EvtBurstUpdate?.Invoke(this, e);
        }
        private void OnBurstEnd(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            EvtBurstEnd?.Invoke(this, e);
        }
        private void OnSettingsReset(object sender, BurstDetectorSettings.ResetEventArgs e)
        {
            // Reapplies every well's settings to all detectors of that well.
            foreach (KeyValuePair<WellIdentifier, BurstDetectorAlgorithmSettings> item in Settings.AlgorithmSettings.Get())
            {
                UpdateDetectorSettings(item.Value);
            }
        }
        private void OnDetectorSettingsChanged(object sender, BurstDetectorSettings.WellResetEventArgs e)
        {
            // Events for wells not held in Settings are ignored.
            if (Settings.Contains(e.Well))
            {
                // "All" copies the full parameter set; any other value names one property.
                if (e.LastChanged == "All")
                {
                    UpdateDetectorSettings(e.Settings);
                }
                else
                {
                    //Cascade the changes  of the property to all children
                    string prop = e.LastChanged;
                    // For example, LastChanged "MinSpikeCount" reads settings.MinSpikeCount and
                    // writes it to each detector's MinSpikeCount; an ArgumentException is thrown
                    // if either type lacks that property.
                    PropertyInfo changedProp = e.Settings.GetType().GetProperty(prop);
                    // Only recording electrodes of the well whose channel has a detector are
                    // updated.
                    foreach (InfoElectrode el in Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        int channeID = el.ChannelID;
                        if (burstDetectors.ContainsKey(channeID))
                        {
                            PropertyInfo desProp = burstDetectors[channeID].GetType().GetProperty(prop);
                            if (desProp != null && changedProp != null)
                                desProp.SetValue(burstDetectors[channeID], changedProp.GetValue(e.Settings, null), null);
                            else
                                throw new ArgumentException("Property " + prop + " does not exist for the BurstDetector with ID " + channeID);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Update the settings of detectors belonging to the well with the settings
        /// </summary>
        /// <param name="settings"></param>
        private void UpdateDetectorSettings(BurstDetectorAlgorithmSettings settings)
        {
            foreach (InfoTimeStamp info in Settings.InputTimeStampStream.Entities.GetItems().Values)
            {
                // Input entities are matched to the well through their GroupID, which equals the
                // settings ID.
                if (info.GroupID == settings.ID)
                {
                    UpdateDetectorSettings(info.ID, settings);
                }
            }
        }
        /// <summary>
        /// Update the settings of detector with the chID
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="settings"></param>
        private void UpdateDetectorSettings(int chID, BurstDetectorAlgorithmSettings settings)
        {
            // Channels with no detector are silently ignored; the five burst parameters are copied
            // one by one.
            if (burstDetectors.ContainsKey(chID))
            {
                burstDetectors[chID].MaxIntervalEnd = settings.MaxIntervalEnd;
                burstDetectors[chID].MaxIntervalStart = settings.MaxIntervalStart;
                burstDetectors[chID].MinDuration = settings.MinDuration;
                burstDetectors[chID].MinIntervalBetween = settings.MinIntervalBetween;
                burstDetectors[chID].MinSpikeCount = settings.MinSpikeCount;
            }
        }

        #endregion

        public void SetExperimentGuid(Guid experimentGuid)
        {
            // Forwards to the settings object.
            Settings.SetExperimentGuid(experimentGuid);
        }
    }
}
