/*
 * Routes spike time stamps from incoming packets to one SpikeAnalyzerAlgorithm per channel, held
 * in a dictionary keyed by channel ID. It re-raises each algorithm's histogram and
 * time-stamp-request events with this instrument as sender. A channel is ignored by DoWork,
 * AddPreTriggerTimeStamps and the mode calls until AddAnalyzer has run for it. Per-well settings
 * flow the other way: changes raised by Settings are copied onto the analyzers of that well's
 * channels, either all at once or one property at a time by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


using Branelor.InstrumentBase;
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;


namespace Branelor.Multiwell.Neuro
{
    public class SpikeAnalyzer : Instrument<long>
    {
        #region Events

        /// <summary>
        /// The args carry the channel ID, because the sender of the re-raised event is this
        /// instrument rather than the algorithm.
        /// </summary>
        public event EventHandler<SpikeAnalyzerAlgorithm.PSTHEventArgs> EvtPSTH;
        public event EventHandler<SpikeAnalyzerAlgorithm.ContinuousHistogramEventArgs> EvtContinuousHistogram;
        public event EventHandler<SpikeAnalyzerAlgorithm.RequestTimeStampsEventArgs> EvtRequestTimeStamps;

        #endregion // Events

        #region Properties

        public SpikeAnalyzerSettings Settings { get; }

        /// <summary>
        /// After DoWork this holds the To of the last packet enumerated; Initialize sets it back to
        /// 0.
        /// </summary>
        public long CurrentTimeStamp { get; private set; }

        #endregion // Properties

        #region Fields

        /// <summary>
        /// Every lookup below checks ContainsKey first, except GetAnalysisMode.
        /// </summary>
        private Dictionary<int, SpikeAnalyzerAlgorithm> spikeAnalyzers = new Dictionary<int, SpikeAnalyzerAlgorithm>();

        #endregion // Fields


        #region Public Functions

        public SpikeAnalyzer(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            Settings = new SpikeAnalyzerSettings();

            // A full settings reset pushes every well's settings onto the analyzers again, while a
            // single well change goes through OnDetectorSettingsChanged.
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtWellReset += OnDetectorSettingsChanged;
        }

        /// <summary>
        /// Each packet's Data is keyed by channel ID; the stamps are copied to a list and passed
        /// together with the packet's From..To range, which the algorithm uses to extend continuous
        /// bins or to place a first trigger.
        /// </summary>
        public override void DoWork(Dictionary<int, RawDataPacket<long>> packet)
        {
            foreach (KeyValuePair<int, RawDataPacket<long>> p in packet)
            {
                foreach (int i in p.Value.Data.Keys)
                {
                    if (spikeAnalyzers.ContainsKey(i))
                    {
                        spikeAnalyzers[i].AddNewTimeStamps(p.Value.From, p.Value.To, p.Value.Data[i].Data.ToList());
                    }
                }

                CurrentTimeStamp = p.Value.To;
            }
        }

        public override void Initialize()
        {
            CurrentTimeStamp = 0; 
        }

        /// <summary>
        /// Routes packets the same way as DoWork, but without the range and without moving
        /// CurrentTimeStamp; the algorithm only counts these stamps while it is in triggered mode.
        /// </summary>
        public void AddPreTriggerTimeStamps(Dictionary<int, RawDataPacket<long>> packet)
        {
            foreach (KeyValuePair<int, RawDataPacket<long>> p in packet)
            {
                foreach (int i in p.Value.Data.Keys)
                {
                    if (spikeAnalyzers.ContainsKey(i))
                    {
                        spikeAnalyzers[i].AddPreTriggerTimeStamps(p.Value.Data[i].Data.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the analyzer from the first source channel of the input entity, taking its Tick
        /// and its GroupID (the well). Dictionary.Add throws if chID already has an analyzer, and
        /// First throws if the entity has no source channels.
        /// </summary>
        public void AddAnalyzer(int chID)
        {
            Dictionary<int, InfoChannel> sourceChannels = Settings.InputTimeStampStream.Entities.GetItem(chID).SourceChannels;
            InfoChannel ch = sourceChannels.Values.First();
            SpikeAnalyzerAlgorithm sa = new SpikeAnalyzerAlgorithm(chID: chID) { Tick = ch.Tick };
            sa.EvtPSTH += OnPsth;
            sa.EvtContinuousHistogram += OnContinuous;
            sa.EvtRequestTimeStamps += OnRequestTimeStamps;
            spikeAnalyzers.Add(chID, sa);

            // Default settings are created only when the well has none, so a second channel of the
            // same well gets the settings already stored there.
            WellIdentifier id = Settings.AddIfMissing(ch.GroupID, new SpikeAnalyzerAlgorithmSettings(ch.GroupID, ch.Tick));
            UpdateDetectorSettings(chID, Settings.AlgorithmSettings[id]);           
            
            if (!Settings.OutputEventStream.Entities.Contains(chID)) // this might not exist if the instrument is loaded in the plugin window - no experiment involved
            {
                InfoEvent ie = new InfoEvent();
                ie.Label = "SpikeCount_" + chID;
                ie.ID = chID;
                ie.SourceChannels = sourceChannels;
                ie.GroupID = ch.GroupID;
                Settings.OutputEventStream.Entities.Add(ie);
            }
        }

        /// <summary>
        /// Detaching the handlers stops the dropped analyzers from raising events through this
        /// instrument; because the settings and output entities are cleared as well, every channel
        /// needs AddAnalyzer again.
        /// </summary>
        public void RemoveAllAnalyzers()
        {
            foreach (SpikeAnalyzerAlgorithm analyzer in spikeAnalyzers.Values)
            {
                analyzer.EvtPSTH -= OnPsth;
                analyzer.EvtContinuousHistogram -= OnContinuous;
                analyzer.EvtRequestTimeStamps -= OnRequestTimeStamps;
            }
            spikeAnalyzers.Clear();

            Settings.ClearSettings();
            Settings.OutputEventStream.Entities.Clear();
        }

        /// <summary>
        /// Puts every analyzer back into continuous mode with bins starting at timeStamp,
        /// discarding its triggers and counts.
        /// </summary>
        public void Reset(long timeStamp)
        {
            foreach (SpikeAnalyzerAlgorithm spikeAnalyzer in spikeAnalyzers.Values)
            {
                spikeAnalyzer.Reset(timeStamp);
            }
        }

        public List<int> GetAnalyzerIDs()
        {
            return spikeAnalyzers.Keys.ToList();
        }

        /// <summary>
        /// Returns null for an unknown channel and also for an analyzer in continuous mode, which
        /// holds no PSTH.
        /// </summary>
        public PSTH GetHistogram(int chID)
        {
            if (spikeAnalyzers.ContainsKey(chID))
            {
                return spikeAnalyzers[chID].GetPSTH();
            }

            return null;
        }

        public void StartNewRepeats(long timeStamp)
        {
            foreach (int chID in spikeAnalyzers.Keys)
            {
                StartNewRepeat(chID: chID, timeStamp: timeStamp);
            }
        }

        /// <summary>
        /// A trigger time already in the PSTH is not added twice.
        /// </summary>
        public void StartNewRepeat(int chID, long timeStamp)
        {
            if (spikeAnalyzers.ContainsKey(chID))
            {
                spikeAnalyzers[chID].StartNewTrigger(triggerTimeStamp: timeStamp);
            }
        }

        /// <summary>
        /// Continuous mode uses only timeStamps[0] as the bin origin, so an empty list throws here;
        /// triggered mode treats every entry as a trigger.
        /// </summary>
        public void SetAnalysisMode(int chID, List<long> timeStamps, SpikeAnalyzerAlgorithm.enAnalysisMode mode)
        {
            if (spikeAnalyzers.ContainsKey(chID))
            {
                if (mode == SpikeAnalyzerAlgorithm.enAnalysisMode.Continuous)
                {
                    spikeAnalyzers[chID].EnterContinuousMode(startTimeStamp: timeStamps[0]);
                }
                else
                {
                    spikeAnalyzers[chID].EnterTriggeredMode(triggerTimeStamps: timeStamps);
                }
            }
        }

        public void SetAnalysisModeAllChannels(List<long> timeStamps, SpikeAnalyzerAlgorithm.enAnalysisMode mode)
        {
            foreach (SpikeAnalyzerAlgorithm spikeAnalyzer in spikeAnalyzers.Values)
            {
                if (mode == SpikeAnalyzerAlgorithm.enAnalysisMode.Continuous)
                {
                    spikeAnalyzer.EnterContinuousMode(startTimeStamp: timeStamps[0]);
                }
                else
                {
                    spikeAnalyzer.EnterTriggeredMode(triggerTimeStamps: timeStamps);
                }
            }
        }

        /// <summary>
        /// Unlike the other lookups, an unknown chID throws KeyNotFoundException here.
        /// </summary>
        public SpikeAnalyzerAlgorithm.enAnalysisMode GetAnalysisMode(int chID)
        {
            return spikeAnalyzers[chID].AnalysisMode;
        }

        public List<long> GetTriggerTimeStamps(int chID)
        {
            var tts = new List<long>();

            if (spikeAnalyzers.ContainsKey(chID))
            {
                tts = spikeAnalyzers[chID].GetTriggerTimeStamps();
            }

            return tts;
        }

        #endregion  // Public Functions

        #region Private Functions

        private void OnSettingsReset(object sender, BaseInstrumentSettings<SpikeAnalyzerAlgorithmSettings>.ResetEventArgs e)
        {

            foreach (var p in Settings.AlgorithmSettings.Get())
            {
                UpdateDetectorSettings(p.Value);
            }
        }

        /// <summary>
        /// LastChanged chooses the update. "All" copies the four settings onto the well's channels.
        /// "TriggerSource" resets those channels to continuous mode from time 0. Any other value is
        /// treated as a property name, read from the settings object and written to each analyzer
        /// of the well's recording electrodes.
        /// </summary>
        private void OnDetectorSettingsChanged(object sender, BaseInstrumentSettings<SpikeAnalyzerAlgorithmSettings>.WellResetEventArgs e)
        {
            if (Settings.Contains(e.Well))
            {
                if (e.LastChanged == "All")
                {
                    UpdateDetectorSettings(e.Settings);
                    return;
                }

                if (e.LastChanged == "TriggerSource")
                {
                    foreach (var entity in Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        int chID = entity.ChannelID;
                        if (spikeAnalyzers.ContainsKey(chID))
                        {
                            spikeAnalyzers[chID].Reset(0);
                        }
                    }
                    return;
                }

                // get the new settings value
                string name = e.LastChanged;
                PropertyInfo pi = e.Settings.GetType().GetProperty(name);

                foreach (var entity in Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                {
                    int chID = entity.ChannelID;
                    if (spikeAnalyzers.ContainsKey(chID))
                    {
                        PropertyInfo pi2 = spikeAnalyzers[chID].GetType().GetProperty(name);
                        if (pi2 != null && pi != null)
                        {
                            pi2.SetValue(spikeAnalyzers[chID], pi.GetValue(e.Settings, null), null);
                        }
                        else
                        {
                            // Every analyzer is created as a SpikeAnalyzerAlgorithm, so a missing
                            // property fails at the first matching channel, before any value is
                            // written.
                            throw new ArgumentException(message: "Property " + name + " does not exist for the SpikeAnalyzer with ID " + chID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the input entities whose GroupID equals the well ID and applies the settings to
        /// the ID of each of their source channels.
        /// </summary>
        private void UpdateDetectorSettings(SpikeAnalyzerAlgorithmSettings settings)
        {
            foreach (InfoTimeStamp tss in Settings.InputTimeStampStream.Entities.GetItems().Values)
            {
                if (tss.GroupID == settings.ID)
                {
                    foreach (InfoChannel ch in tss.SourceChannels.Values)
                    {
                        // get channel id
                        UpdateDetectorSettings(chID: ch.ID, settings: settings);
                    }
                }
            }
        }

        /// <summary>
        /// The BinWidth, PreTriggerDuration and PostTriggerDuration setters each reset the counts
        /// and raise a histogram event, so one call causes three resets; Tick is only stored.
        /// </summary>
        private void UpdateDetectorSettings(int chID, SpikeAnalyzerAlgorithmSettings settings)
        {
            if (spikeAnalyzers.ContainsKey(chID))
            {
                spikeAnalyzers[chID].Tick = settings.Tick;
                spikeAnalyzers[chID].BinWidth = settings.BinWidth;
                spikeAnalyzers[chID].PreTriggerDuration = settings.PreTriggerDuration;
                spikeAnalyzers[chID].PostTriggerDuration = settings.PostTriggerDuration;
            }
        }

        private void OnPsth(object sender, SpikeAnalyzerAlgorithm.PSTHEventArgs e)
        {
            EvtPSTH?.Invoke(this, e);
        }

        private void OnContinuous(object sender, SpikeAnalyzerAlgorithm.ContinuousHistogramEventArgs e)
        {
            EvtContinuousHistogram?.Invoke(this, e);
        }

        private void OnRequestTimeStamps(object sender, SpikeAnalyzerAlgorithm.RequestTimeStampsEventArgs e)
        {
            EvtRequestTimeStamps?.Invoke(this, e);
        }

        public void SetExperimentGuid(Guid experimentGuid)
        {
            Settings.SetExperimentGuid(experimentGuid);
        }

        #endregion // Private Functions

    }
}
