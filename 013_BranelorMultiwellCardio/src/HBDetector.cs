using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Cardio
{
    /// <summary>
    /// Class wraps the <see cref="CardioTools.HBDetector"/> to run heart beat detection in a multiwell environment.
    /// As only the <see cref="HBDetector"/> operates on <see cref="DataStream.RawDataPacket{T}"/> at an operating thread,
    /// all other algorithms needs to await the completion of this <see cref="HBDetector"/> before they can perform operations
    /// on allready received packets. To inform about completion of the packet, this class trigger the <see cref="EvtHBDetect"/> event handler
    /// with a <see cref="HBDetectEventArgs"/> instance containing a <see cref="DataStream.DataTimeStamp"/> with the <see cref="DataStream.RawDataPacket{T}.From"/>
    /// and the <see cref="DataStream.RawDataPacket{T}.To"/> timestamps of the packet. In cases of noisy signals which are a signal to noise ratio (SNR) lower than 6 dB,
    /// it could happen that the <see cref="HBDetector"/> did not detect any heart beats. In such situations the algorithm will wait <see cref="HBDetectorSettings.PacketsToWait"/>
    /// packets until rousing the <see cref="EvtHBDetect"/> event with an empty <see cref="DataStream.DataTimeStamp"/>.
    /// </summary>
    public class HBDetector : Instrument<int>
    {
        /// <summary>
        /// Per channel, the end timestamp of the last window handed on by SendPacket; the next
        /// DataTimeStamp for that channel starts here.
        /// </summary>
        private readonly ConcurrentDictionary<int, long> lastTimeStampTo;

        /// <summary>
        /// dict to with annotions (key: chID) to hold potentially async detections and not miss important values
        /// </summary>
        private readonly Dictionary<int, List<long>> detectedHBs;

        /// <summary>
        /// Container of a <see cref="CardioTools.HBDetector"/> for each channel
        /// </summary>
        private readonly Dictionary<int, CardioTools.HBDetector> hbDetectors;

        /// <summary>
        /// Property for the <see cref="HBDetectorSettings"/>
        /// </summary>
        public HBDetectorSettings Settings { get; }

        /// <summary>
        /// Event triggered when annotations have been determined
        /// </summary>
        public event EventHandler<HBDetectEventArgs> EvtHBDetect;

        /// <summary>
        /// EventHandler for the <see cref="CardioTools.HBDetector.EvtHBTimeStamp"/>
        /// </summary>
        public event EventHandler<CardioTools.HBDetector.HBTimeStampEventArgs> EvtHBParameters;

        /// <summary>
        /// EventHandler for the <see cref="CardioTools.HBDetector.EvtNaPeak"/>
        /// </summary>
        public event EventHandler<HBNaPeakEventArgs> EvtNaPeak;

        /// <summary>
        /// EventHandler as ProgressEventHandler to notify the player about drops within its stream
        /// </summary>
        public event EventHandler<HBProgressEventArgs> EvtProgress;

        /// <summary>
        /// Property for the current timestamp
        /// </summary>
        public long CurrentTimeStamp { get; private set; } = 0;

        /// <summary>
        /// Flag to indicate that the packet is finished when all HBDetectors have finished.
        /// </summary>
        public bool PacketIsFinished { get; private set; } = true;

        private Guid experimentGuid = Guid.Empty;
        private readonly object hbDetectionsLock = new object();

        /// <summary>
        /// Per well, how many more packets may pass while some of its channels still have no beats;
        /// counts down only after at least one channel has beats, and is refilled to PacketsToWait
        /// on every send.
        /// </summary>
        private Dictionary<WellIdentifier, int> packetWaitCounter = new Dictionary<WellIdentifier, int>();

        /// <summary>
        /// Default Ctor
        /// </summary>
        /// <param name="id">ID to identify the <see cref="Instrument.ID"/></param>
        /// <param name="name">Instrument name <see cref="Instrument.Name"/></param>
        /// <param name="asynchron">Operational mode as <see cref="InstrumentOperationMode.Asynchron"/> or <see cref="InstrumentOperationMode.Synchron"/> </param>
        public HBDetector(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            Settings = new HBDetectorSettings();
            // Reset pushes every well's settings to the detectors; a per-well change goes through
            // OnDetectorSettingsChanged.
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtWellReset += OnDetectorSettingsChanged;

            hbDetectors = new Dictionary<int, CardioTools.HBDetector>();
            lastTimeStampTo = new ConcurrentDictionary<int, long>();
            detectedHBs = new Dictionary<int, List<long>>();
            PacketIsFinished = true;
        }

        /// <summary>
        /// Reset the <see cref="CurrentTimeStamp"/> to zero
        /// </summary>
        public override void Initialize()
        {
            CurrentTimeStamp = 0;
        }

        /// <summary>
        /// Gets the signal from the beat detector as annotations from this beat detector.
        /// This method is triggered by the trigger interface. The await of the task makes this method
        /// operates asynchronously to notify about new annotations. Algorithms, e.g. the
        /// <see cref="DisplayInstrument"/> can use these annotations and continue with operating on
        /// the allready raised packets.
        /// </summary>
        /// <param name="packets">Dictionary with the data packets (chID, <see cref="int.MinValue"/> data packet).</param>
        public override void DoWork(Dictionary<int, RawDataPacket<int>> packets)
        {
            // Cleared for the whole call so observers can tell that packets are still being fed to
            // the channel detectors.
            PacketIsFinished = false;

            foreach (KeyValuePair<int, RawDataPacket<int>> packet in packets)
            {
                // The serial path feeds a channel only if it is also in the input stream, while
                // the parallel path checks only for a detector. Both read hbDetectors
                // concurrently, so detectors must not be added or removed during DoWork.
                if (!Settings.DistributedAnalysis)
                {
                    foreach (int chID in packet.Value.Data.Keys)
                    {
                        if (hbDetectors.ContainsKey(chID) && Settings.InputAnalogStream.Entities.Contains(chID))
                        {
                            hbDetectors[chID].AddRawData(packet.Value.Data[chID]);
                        }
                    }
                }
                else
                {
                    Parallel.ForEach(packet.Value.Data.Keys, chID =>
                     {
                         if (hbDetectors.ContainsKey(chID))
                         {
                             hbDetectors[chID].AddRawData(packet.Value.Data[chID]);
                         }
                     });
                }
                // Runs after every channel of the packet has been fed, so beats raised while
                // feeding are counted before the well is checked.
                CheckForHBs(packet.Value.To);

                //set current ts
                CurrentTimeStamp = packet.Value.To;
            }
            PacketIsFinished = true;
        }

        /// <summary>
        /// Adds a new <see cref="CardioTools.HBDetector"/> for the setted channel.
        /// </summary>
        /// <param name="chID">The channel ID.</param>
        public void AddDetector(int chID)
        {
            InfoChannel channel = Settings.InputAnalogStream.Entities.GetItem(chID);
            // The -9 is passed as it stands; Tick and ConversionFactor are then copied from the
            // channel's stream info.
            CardioTools.HBDetector det = new CardioTools.HBDetector(chID, -9)
            {
                Tick = channel.Tick,
                ConversionFactor = channel.ConversionFactor
            };
            det.EvtHBTimeStamp += OnHBTimeStampEvent;
            det.EvtNaPeak += OnNaPeakEvent;
            det.EvtProgress += OnProgress;
            hbDetectors.Add(chID, det);

            //initialize dict for peaks
            detectedHBs.Add(chID, new List<long>());
            // TryAdd keeps any existing end timestamp, so a channel added again does not lose its
            // window start.
            lastTimeStampTo.TryAdd(chID, 0);

            //the first one creates the settings for the well
            WellIdentifier well = Settings.AddIfMissing(channel.GroupID, new HBDetectorAlgorithmSettings(channel.GroupID, channel.Tick, channel.ConversionFactor));
            // Only the first channel of a well creates its counter; later channels of the same
            // well keep the current count.
            if (!packetWaitCounter.ContainsKey(well))
            {
                packetWaitCounter.Add(well, Settings.PacketsToWait);
            }

            //update the setting: necessary as we create the settings with default params but the consumer could have adjusted the settings after de default ctor call
            UpdateDetectorSettings(Settings.AlgorithmSettings[well]);

            // A channel that already has an output entry keeps it, so adding a detector twice does
            // not duplicate the HB stream.
            if (!Settings.OutputTimeStampStream.Entities.Contains(chID))
            {

                InfoTimeStamp hbStreamInfo = new InfoTimeStamp
                {
                    Label = "HB_" + chID,
                    ID = chID,
                    SourceChannels = new Dictionary<int, InfoChannel>() {
                            { chID, channel }
                        },
                    Unit = new Unit(enUnit.Second, -6),
                    GroupID = channel.GroupID
                };
                Settings.OutputTimeStampStream.Entities.Add(hbStreamInfo);
            }
        }

        /// <summary>
        /// Removes the detector for the setted channel
        /// </summary>
        /// <param name="chID">The channel ID.</param>
        public void RemoveDetector(int chID)
        {
            if (hbDetectors.ContainsKey(chID))
            {
                hbDetectors[chID].EvtHBTimeStamp -= OnHBTimeStampEvent;
                hbDetectors[chID].EvtNaPeak -= OnNaPeakEvent;
                hbDetectors[chID].EvtProgress -= OnProgress;
                hbDetectors.Remove(chID);

                // Beat lists and window ends are also touched from OnHBTimeStampEvent and
                // SendPacket under this lock.
                lock (hbDetectionsLock)
                {
                    detectedHBs.Remove(chID);
                    lastTimeStampTo.TryRemove(chID, out long _);
                }


                // The channel must still be in the input stream here, or the well lookup fails
                // after the detector is already gone.
                int wellId = Settings.InputAnalogStream.Entities.GetItem(chID).GroupID;
                bool found = false;
                foreach (InfoChannel i in Settings.InputAnalogStream.Entities.GetItems().Values)
                {
                    if (hbDetectors.ContainsKey(i.ID) && i.GroupID == wellId)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    //remove well and packet wait counter if there is no channel left from this group
                    WellIdentifier well = new WellIdentifier(experimentGuid, wellId);
                    Settings.Remove(well);
                    packetWaitCounter.Remove(well);
                }

                //remove hbtimestampts
                if (Settings.OutputTimeStampStream.Entities.Contains(chID))
                {
                    Settings.OutputTimeStampStream.Entities.Remove(Settings.OutputTimeStampStream.Entities.GetItem(chID));
                }
            }
        }

        private void OnProgress(CardioTools.HBDetector.ProgressEventArgs e)
        {
            EvtProgress?.Invoke(this, new HBProgressEventArgs(e.ChID, e.TimeStampTo));
        }

        /// <summary>
        /// Removes all detectors for each channel
        /// </summary>
        public void RemoveAllDetectors()
        {
            // Handlers are detached before the lists are cleared, so no late beat lands in a
            // cleared list.
            foreach (int id in hbDetectors.Keys)
            {
                hbDetectors[id].EvtHBTimeStamp -= OnHBTimeStampEvent;
                hbDetectors[id].EvtNaPeak -= OnNaPeakEvent;
                hbDetectors[id].EvtProgress -= OnProgress;
            }

            lock (hbDetectionsLock)
            {
                lastTimeStampTo.Clear();
                detectedHBs.Clear();
            }
            hbDetectors.Clear();

            Settings.ClearSettings();
            packetWaitCounter.Clear();
            //remove hbtimestamps
            Settings.OutputTimeStampStream.Entities.Clear();
        }

        /// <summary>
        /// Reset the <see cref="CardioTools.HBDetector"/> for all channels
        /// </summary>
        public void Reset()
        {
            foreach (int chID in hbDetectors.Keys.ToList())
            {
                hbDetectors[chID].ResetBuffer();
                hbDetectors[chID].Reset();
                // Only the pending beats are cleared; lastTimeStampTo keeps its values, so the
                // next window still starts at the old end.
                detectedHBs[chID].Clear();
            }

            //also clear the timestamp
            CurrentTimeStamp = 0;
        }

        /// <summary>
        /// Resets the buffer (but keeps thresholds) and the detection time.
        /// </summary>
        public void ResetBuffer()
        {
            foreach (int chID in hbDetectors.Keys.ToList())
            {
                hbDetectors[chID].ResetBuffer();
                hbDetectors[chID].ResetDetectionTime();
                detectedHBs[chID].Clear();
            }
        }

        private void OnHBTimeStampEvent(CardioTools.HBDetector.HBTimeStampEventArgs e)
        {
            lock (hbDetectionsLock)
            {
                // The check drops beats from a channel removed while its detector was still
                // raising events.
                if (detectedHBs.ContainsKey(e.ChID))
                {
                    detectedHBs[e.ChID].Add(e.HBTimeStamp);
                }
            }
            EvtHBParameters?.Invoke(this, e);
        }

        private void OnNaPeakEvent(CardioTools.HBDetector.NaPeakEventArgs e)
        {
            InfoChannel ic = Settings.InputAnalogStream.Entities.GetItem(e.ChID);
            WellIdentifier well = new WellIdentifier(experimentGuid, ic.GroupID);
            // The peak's timestamp follows the timestamp type set for the well; the well must have
            // settings, or the indexer throws.
            long timeStamp = e.HBNaPeak.GetTimeStamp(Settings.AlgorithmSettings[well].HBTimeStampType);
            EvtNaPeak?.Invoke(this, new HBNaPeakEventArgs(e.ChID, timeStamp, e.HBNaPeak));
        }

        private void OnDetectorSettingsChanged(object sender, HBDetectorSettings.WellResetEventArgs e)
        {
            if (Settings.Contains(e.Well))
            {
                // "All" reapplies every setting; any other value is taken as a property name
                // copied by reflection to each detector in the well.
                if (e.LastChanged == "All")
                {
                    UpdateDetectorSettings(e.Settings);
                }
                else //property with name e.LastChanged changed
                {
                    string propName = e.LastChanged;
                    // The name must exist on both the settings and the detector type, or an
                    // ArgumentException stops the update partway through the well.
                    PropertyInfo propInfoSettings = e.Settings.GetType().GetProperty(propName);

                    // A well unknown to the plate layout is ignored, not treated as an error.
                    if (!Settings.Plate.Wells.ContainsKey(e.Settings.ID))
                    {
                        return;
                    }

                    foreach (InfoElectrode electrode in Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        int id = electrode.ChannelID;
                        if (hbDetectors.ContainsKey(id))
                        {
                            PropertyInfo propHBDetector = hbDetectors[id].GetType().GetProperty(propName);
                            if (propHBDetector != null && propInfoSettings != null)
                            {
                                propHBDetector.SetValue(hbDetectors[id], propInfoSettings.GetValue(e.Settings, null), null);
                            }
                            else
                            {
                                // Electrodes without a detector are skipped, so this throws only
                                // when a detector exists but the property is missing.
                                throw new ArgumentException("Property " + propName + " does not exist for the HBDetector with ID " + id);
                            }
                        }
                    }
                }
            }
        }

        private void UpdateDetectorSettings(HBDetectorAlgorithmSettings settings)
        {
            // Only channels whose GroupID matches the well are updated; the list gives every
            // channel of the well, including those without a detector.
            foreach (InfoChannel ic in Settings.InputAnalogStream.Entities.GetItems(settings.ID))
            {
                if (hbDetectors.ContainsKey(ic.ID))
                {
                    hbDetectors[ic.ID].Tick = settings.Tick;
                    hbDetectors[ic.ID].ConversionFactor = settings.ConversionFactor;
                    hbDetectors[ic.ID].SignalExponent = settings.SignalExponent;
                    hbDetectors[ic.ID].DeadTime = settings.DeadTime;
                    hbDetectors[ic.ID].DetectSearchInterval = settings.DetectSearchInterval;
                    hbDetectors[ic.ID].HBDetectMode = settings.HBDetectMode;
                    hbDetectors[ic.ID].HBMinMaxMode = settings.HBMinMaxMode;
                    hbDetectors[ic.ID].HBTimeStampType = settings.HBTimeStampType;
                    hbDetectors[ic.ID].MaxRiseTime = settings.MaxRiseTime;
                    hbDetectors[ic.ID].MinRiseTime = settings.MinRiseTime;
                    hbDetectors[ic.ID].SignalDefinedThreshold = settings.SignalDefinedThreshold;
                    hbDetectors[ic.ID].SignalDefinedThresholdDuration = settings.SignalDefinedThresholdDuration;
                    hbDetectors[ic.ID].UserDefinedThreshold = settings.UserDefinedThreshold;
                }
            }
        }

        /// <summary>
        /// Gets a list of all <see cref="CardioTools.HBDetector"/> IDs.
        /// </summary>
        /// <returns><see cref="List{T}"/> with IDs.</returns>
        public List<int> GetDetectorIDs()
        {
            return hbDetectors.Keys.ToList();
        }

        private void CheckForHBs(long currentTimeStamp)
        {
            // ToList copies the well keys, so settings changed during the loop do not break it.
            foreach (WellIdentifier well in Settings.AlgorithmSettings.Get().Keys.ToList())
            {
                bool oneHasHBs = false;
                bool allHaveHBs = true;

                // Example with PacketsToWait = 3: once one channel has beats and another has none,
                // the counter drops 3, 2, 1, 0 over four packets, and the next packet sends the
                // well with empty arrays for the silent channels. A well where no channel has
                // beats never counts down or sends.
                foreach (InfoElectrode ie in Settings.Plate.Wells[well.ID].RecordingElectrodes)
                {
                    int chID = ie.ChannelID;
                    if (detectedHBs.ContainsKey(chID))
                    {
                        // Any channel without beats, before or after the first channel with
                        // beats, makes the well wait.
                        if (!oneHasHBs)
                        {
                            if (detectedHBs[chID].Count > 0)
                            {
                                oneHasHBs = true;
                            }
                            else
                            {
                                allHaveHBs = false;
                            }
                        }
                        else //one hat detected at least one HB
                        {
                            if (detectedHBs[chID].Count == 0)
                            {
                                allHaveHBs = false;
                                break;
                            }
                        }
                    }
                }

                if (oneHasHBs && (allHaveHBs || packetWaitCounter[well] == 0))
                {
                    SendPacket(well, currentTimeStamp);
                }
                else if (oneHasHBs)
                {
                    // The counter is only decremented once a beat exists; it is refilled in
                    // SendPacket, so it never goes below zero.
                    packetWaitCounter[well]--;
                }
            }
        }

        private void SendPacket(WellIdentifier wellID, long currentTimeStamp)
        {
            Dictionary<int, DataTimeStamp> timeStamps = new Dictionary<int, DataTimeStamp>();
            foreach (InfoElectrode ie in Settings.Plate.Wells[wellID.ID].RecordingElectrodes)
            {
                int chID = ie.ChannelID;
                if (detectedHBs.ContainsKey(chID))
                {
                    lock (hbDetectionsLock)
                    {
                        long[] timeStampsHB;
                        if (detectedHBs[chID].Count > 0)
                        {
                            timeStampsHB = detectedHBs[chID].ToArray();
                        }
                        else
                        {
                            timeStampsHB = Array.Empty<long>();
                        }
                        // The window runs from the channel's last sent end to the current packet
                        // end, so consecutive windows join without gaps.
                        DataTimeStamp dataTimeStamp = new DataTimeStamp(chID, lastTimeStampTo[chID], currentTimeStamp, false, timeStampsHB);

                        // The next window of this channel starts at this end.
                        lastTimeStampTo.AddOrUpdate(chID, currentTimeStamp, (c, t) => currentTimeStamp);

                        //add to res list
                        timeStamps.Add(chID, dataTimeStamp);
                        detectedHBs[chID].Clear();
                    }
                }
            }
            // The counter is refilled even when the send was forced by timeout.
            packetWaitCounter[wellID] = Settings.PacketsToWait;
            EvtHBDetect?.Invoke(this, new HBDetectEventArgs(wellID, timeStamps));
        }

        public void Flush()
        {
            foreach (WellIdentifier well in Settings.AlgorithmSettings.Get().Keys)
            {
                // Every well is sent with an end 200 * 1000 after the latest window end of any
                // channel; Max throws when no channel is registered.
                SendPacket(well, lastTimeStampTo.Max(x => x.Value) + 200 * 1000);
            }
        }

        private void OnSettingsReset(object sender, HBDetectorSettings.ResetEventArgs e)
        {
            //update detectors
            foreach (KeyValuePair<WellIdentifier, HBDetectorAlgorithmSettings> kp in Settings.AlgorithmSettings.Get())
            {
                UpdateDetectorSettings(kp.Value);
            }
        }

        /// <summary>
        /// Sets the user defined threshold for the corresponding channel.
        /// </summary>
        /// <param name="channel">ID of the channel.</param>
        /// <param name="threshold">New threshold.</param>
        public void SetUserDefinedThreshold(int channel, long threshold)
        {
            if (hbDetectors.ContainsKey(channel))
            {
                hbDetectors[channel].UserDefinedThreshold = threshold;
            }
        }

        public void SetExperimentGuid(Guid experimentGuid)
        {
            this.experimentGuid = experimentGuid;
            Settings.SetExperimentGuid(experimentGuid);

            // The wait counters are rekeyed to the new experiment so they still match the
            // WellIdentifiers the settings now use; counts carry over.
            Dictionary<WellIdentifier, int> packetWaitCounterWTiD = packetWaitCounter
                .ToDictionary(
                    x => new WellIdentifier(experimentGuid, x.Key.ID),
                    x => x.Value
                );

            packetWaitCounter = packetWaitCounterWTiD;
        }

        /// <summary>
        /// Reset a single <see cref="CardioTools.HBDetector"/> for a channel.
        /// </summary>
        /// <param name="chID">ID of the channel.</param>
        public void Reset(int chID)
        {
            if (hbDetectors.ContainsKey(chID))
            {
                hbDetectors[chID].ResetBuffer();
                hbDetectors[chID].ResetDetectionTime();
                // Unlike Reset(), only the buffer and detection time are reset, so thresholds
                // stay.
                detectedHBs[chID].Clear();
            }
        }

        public class HBDetectEventArgs : EventArgs
        {
            public HBDetectEventArgs(WellIdentifier wellID, Dictionary<int, DataTimeStamp> timestamps)
            {
                TimeStamps = timestamps;
                WellID = wellID;
            }

            public Dictionary<int, DataTimeStamp> TimeStamps { get; }

            public WellIdentifier WellID { get; }
        }

        public class HBNaPeakEventArgs : EventArgs
        {
            public HBNaPeakEventArgs(int chID, long timeStamp, NaPeak peak)
            {
                ChID = chID;
                TimeStamp = timeStamp;
                NaPeak = peak;
            }

            public int ChID { get; }

            public long TimeStamp { get; }

            public NaPeak NaPeak { get; }
        }

        public class HBProgressEventArgs : EventArgs
        {
            public int ChID { get; set; }
            public long TimeStampTo { get; set; }

            public HBProgressEventArgs(int chID, long timeStampTo)
            {
                ChID = chID;
                TimeStampTo = timeStampTo;
            }
        }
    }
}
