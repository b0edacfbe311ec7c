/*
 * Finds which digital-in event channel carries the sync output of each LED on an LED stimulator.
 * AutoDetectSyncOuts first builds and downloads a short sync-pulse stimulus for each LED, then
 * starts the data source and the stimulator. Each incoming digital data packet is passed to a
 * DigitalEventTool, and its detections are collected as timestamps grouped by event ID. Recording
 * ends when packet time passes the stimulus length plus a margin, or when MaxWaitTime runs out;
 * the handlers are then detached and the timestamps are checked. In one-sync-per-color mode the
 * LEDs pulse interleaved, so each LED is matched to the channel that recurs at its own position in
 * the time-ordered events.
 */
using Branelor.DataStream;
using Branelor.DigitalEventTool;
using Branelor.Multiwell.FileIO;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;
using static GalmeNex.StimulatorSettings;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Branelor.Multiwell.ScreenControls.Stimulation
{
    /// <summary>
    /// Enables sync output
    /// Connects to sync outputs and finds number of pulses - depend on leds position
    /// </summary>
    internal class LedSyncOutToDigInDetector : System.IDisposable
    {
        private DigitalEventTool.DigitalEventTool eventTool;
        /// <summary>
        /// LED IDs that are to be mapped to channels: all IDs in ascending order in OnePerColor
        /// mode, otherwise only the first LED's ID.
        /// </summary>
        private int[] ledSequence;
        /// <summary>
        /// Detected event timestamps keyed by event ID; one key is expected per sync channel,
        /// because the key count is compared with the length of ledSequence.
        /// </summary>
        private Dictionary<int, List<long>> timeStamps;
        private IDataSource dataSource;
        private ILedStimulator ledStimulator;
        /// <summary>
        /// Signaled by OnDigitalData once the stop time is reached, which releases the wait in
        /// AutoDetectSyncOuts.
        /// </summary>
        private ManualResetEvent waitForFinish;
        /// <summary>
        /// Set once the data source and the stimulator have started, and replaced with an
        /// unsignaled event at the end of each run so that it can be waited on again.
        /// </summary>
        internal ManualResetEvent ToolReady { get; private set; }

        public int TestPulses { get; set; }
        /// <summary>
        /// InitialPause and PulseWidth are added to the 200 ms margin and compared with packet
        /// timestamps in OnDigitalData, so both use the time base returned by Convert.Time.
        /// </summary>
        public long InitialPause { get; set; }

        public long PulseWidth { get; set; }
        /// <summary>
        /// Upper limit, in milliseconds, for the wait on waitForFinish.
        /// </summary>
        public int MaxWaitTime { get; set; }

        public LedSyncOutToDigInDetector()
        {
            ToolReady = new ManualResetEvent(false);
            this.TestPulses = 3;
            this.InitialPause = Convert.Time("200 ms");
            this.PulseWidth = Convert.Time("10 ms");
            this.MaxWaitTime = 2000;
        }

        /// <summary>
        /// Returns either a fail tuple with a null map, or an OK tuple with a map from LED ID to
        /// detected event ID minus one. Initialize attaches the handlers before the data source
        /// starts, so the first packet is already seen.
        /// </summary>
        public (ResultTuple, Dictionary<int,int>) AutoDetectSyncOuts(ILedStimulator stimulator, IDataSource ds)
        {
            dataSource = ds;
            ledStimulator = stimulator;
            Initialize();
            this.waitForFinish = new ManualResetEvent(false);

            ds.StartManual();
            ledStimulator.Start();
            this.ToolReady.Set();
            // Returns after MaxWaitTime milliseconds even if the stop condition never fires; the
            // data source and LED stimulator are then stopped here. Whatever was detected by then
            // is then evaluated.
            if (!waitForFinish.WaitOne(MaxWaitTime))
            {
                ds.Stop();
                ledStimulator.Stop();
            }

            // The handlers are detached and the tool is stopped before evaluation, so that late
            // packets or detections cannot change timeStamps while it is being read.
            ds.EvtDigitalData -= OnDigitalData;
            eventTool.EvtDetect -= OnDigitalInEventToolEvtDetect;
            eventTool.Settings.EvtSelectedChannels -= OnDigitalEventToolSettingsEvtSelectedChannels;
            eventTool.Break();

            this.ToolReady.Dispose();
            this.ToolReady = new ManualResetEvent(false);


            // A missing or extra channel, for example 2 keys for 3 LEDs, fails here before any
            // pulse counts are checked.
            if (this.timeStamps.Count != this.ledSequence.Length)
                return (ResultTuple.CreateFailTuple($"Detected number of channels with events did not match. Detected {this.timeStamps.Count}, expected {this.ledSequence.Length}."),null);
            
            else if(this.ledStimulator.StimulatorInfo.SyncChannels == InfoLedStimulator.enSyncChannels.OnePerColor)
                return EvaluateOnePerColor();
            
            return this.EvaluateSingleSync();
            
        }

        /// <summary>
        /// Single-sync mode: the one channel must hold exactly TestPulses events, and the first LED
        /// is mapped to that event ID minus one, so event ID 1 gives 0.
        /// </summary>
        private (ResultTuple, Dictionary<int, int>) EvaluateSingleSync()
        {

            if (this.timeStamps.Values.First().Count != this.TestPulses)
                return (ResultTuple.CreateFailTuple($"Detected number of sync pulses did not match. Detected {this.timeStamps.Values.First().Count}, expected {this.TestPulses}."),null);

            var res = new Dictionary<int, int>();

            res.Add(this.ledSequence[0], this.timeStamps.Keys.First() - 1);
            return (ResultTuple.CreateOkTuple(), res);

        }

        /// <summary>
        /// Every channel must hold TestPulses events; the failure text reports the smallest and
        /// largest counts found.
        /// </summary>
        private (ResultTuple, Dictionary<int, int>) EvaluateOnePerColor()
        {
            if (this.timeStamps.Values.Any(x => x.Count != this.TestPulses))
                return (ResultTuple.CreateFailTuple(
                    $"Detected number of sync pulses did not match. Detected {this.timeStamps.Values.Min(x => x.Count)} - {this.timeStamps.Values.Max(x => x.Count)}, expected {this.TestPulses}."),null);

            var timestamps = new List<(long,int)>();
            foreach (var channel in this.timeStamps.Keys)
            {
                foreach (var _timestamp in this.timeStamps[channel])
                    timestamps.Add((_timestamp,channel));
            }

            // Events from all channels are merged into time order and reduced to channel numbers
            // minus one. With 3 LEDs and 3 pulses an interleaved run gives a,b,c,a,b,c,a,b,c.
            var sorted = timestamps.OrderBy(x => x.Item1).Select(x => x.Item2 - 1).ToList();

            var singleChannelSequence = new Dictionary<int, int>();
            var patternMatches = new Dictionary<int, HashSet<int>>();

            foreach (var led in this.ledStimulator.StimulatorInfo.Leds)
                patternMatches.Add(led.ID, GetChannelsAtTestPulseInterval(sorted, led.ID));

            // If any LED finds more than one channel at its positions, the pulses did not arrive
            // in the configured interleaving, and the whole sorted list goes into the message.
            if (patternMatches.Values.All(x => x.Count == 1))
                foreach (var led in this.ledSequence)
                    singleChannelSequence[led] = patternMatches[led].First();
            else
                return (ResultTuple.CreateFailTuple($"Sequence order of sync pulses did not match. Needs to be interleaved, was "
                    + string.Join(",",sorted)),null);

            return (ResultTuple.CreateOkTuple(),singleChannelSequence);
        }

        /// <summary>
        /// offset is the LED ID, used as the start position, and positions step by the LED count.
        /// For 3 LEDs and 3 pulses, the LED with ID 1 reads indices 1, 4 and 7.
        /// </summary>
        private HashSet<int> GetChannelsAtTestPulseInterval(List<int>sorted, int offset)
        {
            var hs = new HashSet<int>();
            var nofLeds = this.ledStimulator.StimulatorInfo.Leds.Count;

            for (int i = 0; i < TestPulses; i++)            
                hs.Add(sorted[offset + nofLeds * i]);
            

            return hs;
        }

        private void Initialize()
        {
            // Decides how many sync channels are expected, because timeStamps must end up with one
            // key per entry.
            this.ledSequence = this.ledStimulator.StimulatorInfo.SyncChannels == InfoLedStimulator.enSyncChannels.OnePerColor ?
                this.ledStimulator.StimulatorInfo.Leds.OrderBy(x => x.ID).Select(x => x.ID).ToArray() : 
                new int[] { this.ledStimulator.StimulatorInfo.Leds[0].ID };

            this.timeStamps = new Dictionary<int, List<long>>();
            // Digital input is read as 16 bits.
            this.eventTool = new DigitalEventTool.DigitalEventTool(0, "Dig", true);
            this.eventTool.SetDigitalBits(16);
            this.eventTool.EvtDetect += OnDigitalInEventToolEvtDetect;
            this.eventTool.Settings.EvtSelectedChannels += OnDigitalEventToolSettingsEvtSelectedChannels;
            this.eventTool.Settings.SetInputStream(this.dataSource.Settings.OutputStreamDigitalData);
            // Channels are selected and the tool is started again only when the digital stream has
            // entities; otherwise it keeps the first input-stream setting unstarted.
            if (this.dataSource.Settings.OutputStreamDigitalData.Entities.Count > 0)
            {
                this.eventTool.Break();
                this.eventTool.Settings.SetInputStream(this.dataSource.Settings.OutputStreamDigitalData);
                this.eventTool.Settings.OutputStreamEvent.Label = "Digital Events";
                var streamEntities = new List<int>();
                // Entities 2 and 1 are selected, in that order, when present.
                if (this.dataSource.Settings.OutputStreamDigitalData.Entities.Contains(2))
                    streamEntities.Add(2);
                if(this.dataSource.Settings.OutputStreamDigitalData.Entities.Contains(1))
                    streamEntities.Add(1);


                this.eventTool.Settings.SelectedChannels = streamEntities;
                this.eventTool.Start();
            }
            // Subscribed only after the event tool is set up, because OnDigitalData passes every
            // packet on to it.
            this.dataSource.EvtDigitalData += OnDigitalData;

            this.ConfigureStimulator();
            
        }

        /// <summary>
        /// Copies each chunk's samples as uint and passes the packet to the event tool, stamped
        /// with the packet's end time.
        /// </summary>
        private void OnDigitalData(object sender, DataEventArgs e)
        {
            var chunks = new Dictionary<int, DataChunk<uint>>();
            foreach (var kv in e.DataPacket.Data)
                chunks.Add(kv.Key, new DataChunk<uint>(kv.Value.ID, kv.Value.TimeStamp, kv.Value.Last, kv.Value.Data.Select(x => (uint)x).ToArray()));

            var packet = new RawDataPacket<uint>(e.DataPacket.From, e.DataPacket.To, chunks);
            this.eventTool.SetTimeStamp(e.DataPacket.To);
            this.eventTool.Work(packet);
            // Stop time is InitialPause + LEDs * TestPulses * PulseWidth + 200 ms. With the
            // defaults and 3 LEDs that is 200 + 90 + 200 = 490 ms, past the 330 ms stimulus.
            if (packet.From >= this.InitialPause + this.ledStimulator.StimulatorInfo.Leds.Count * this.TestPulses * this.PulseWidth + Branelor.Tools.Convert.Time("200 ms"))
            {
                dataSource.Stop();
                ledStimulator.Stop();
                this.waitForFinish.Set();
            }
        }

        /// <summary>
        /// Rebuilds all event definitions from scratch whenever the selected channels change.
        /// </summary>
        private void OnDigitalEventToolSettingsEvtSelectedChannels(SettingsDigitalEventTool.ResetEventArgs obj)
        {
            eventTool.Settings.ClearEventDefinitions();
            foreach (EventDefinition eventDef in MakeDigitalEventDefinitions(obj))
            {
                eventTool.Settings.SetEventDefinition(eventDef);
            }
        }

        /// <summary>
        /// Groups detections by EventID; the first event of an ID creates its list.
        /// </summary>
        private void OnDigitalInEventToolEvtDetect(DigitalEventTool.DigitalEventTool.DetectEventArgs obj)
        {
            int contextID = obj.DataEvent.EventID;

            if(!timeStamps.ContainsKey(contextID))
                timeStamps.Add(contextID, new List<long>());

            this.timeStamps[contextID].Add(obj.DataEvent.TimeStamp);
        }

        /// <summary>
        /// Builds definitions only when the digital-in channel is selected. contextID starts at 0
        /// and is passed by reference so that the configurator can number them.
        /// </summary>
        private List<EventDefinition> MakeDigitalEventDefinitions(SettingsDigitalEventTool.ResetEventArgs obj)
        {
            int contextID = 0;
            var eventDefinition = new List<EventDefinition>();

            if (obj.Settings.SelectedChannels.Contains(DataSource.DigitalInChannelID))
                eventDefinition.AddRange(DigitalEventConfigurator.MakeDigitalInStartEventDefinitions(ref contextID, DataSource.DigitalInChannelID));

            return eventDefinition;
        }

        /// <summary>
        /// LED 0 always gets a pulse pattern. In OnePerColor mode every LED gets its own shifted
        /// pattern; otherwise the other LEDs get a stimulus without pulses of the same length, so
        /// all durations match. Downloading happens once, after all stimuli are set.
        /// </summary>
        private void ConfigureStimulator()
        {
            var defaultDuration = this.ConfigureStimulatorForLed(0);
            if (this.ledStimulator.StimulatorInfo.SyncChannels == InfoLedStimulator.enSyncChannels.OnePerColor)
                for (int i = 1; i < this.ledStimulator.StimulatorInfo.Leds.Count; i++)
                    ConfigureStimulatorForLed(i);
            else
                for (int i = 1; i < this.ledStimulator.StimulatorInfo.Leds.Count; i++)
                    ConfigureStimulationEmpty(i, defaultDuration);

            this.ledStimulator.DownloadStimuli();
        }

        /// <summary>
        /// Steps are a pause, a lead-in of (index+1) widths, then TestPulses pulses each followed
        /// by a gap of LEDs*PulseWidth, ending with a tail of (LEDs-index) widths instead of the
        /// last gap. The total does not depend on index: for 3 LEDs, 3 pulses, 200 ms and 10 ms,
        /// index 0 gives 200+10+2*(10+30)+10+30 = 330, and index 2 also gives 330.
        /// </summary>
        private long ConfigureStimulatorForLed(int index)
        {
            var cfg = new StimulusConfiguration();
            cfg.StartOffset = 0;
            cfg.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(false, false, this.InitialPause));
            cfg.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(false, false, this.PulseWidth * (index+1)));
            for (int i = 0; i < this.TestPulses - 1; i++)
            {
                cfg.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(true, false, this.PulseWidth));
                cfg.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(false, false, this.ledStimulator.StimulatorInfo.Leds.Count * this.PulseWidth));
            }
            cfg.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(true, false, this.PulseWidth));
            cfg.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(false, false,  this.PulseWidth * (this.ledStimulator.StimulatorInfo.Leds.Count - index)));


            var duration = cfg.SyncBlanking.Sum(x => x.Duration);
            cfg.Pattern.Add(new StimulatorSettings.StimulusStep(0, duration));
            cfg.Duration = duration;

            // Stores the ID of the LED whose ID equals index in slot index of ledSequence.
            this.ledSequence[index] = this.ledStimulator.StimulatorInfo.Leds.Find(x => x.ID == index).ID;

            this.ledStimulator.SetStimulus(index, cfg);
            return duration;
        }

        /// <summary>
        /// A single sync step, with its first flag false, covers the whole duration, so this LED
        /// emits no sync pulse.
        /// </summary>
        private void ConfigureStimulationEmpty(int index, long duration)
        {
            var cfg = new StimulusConfiguration();
            cfg.StartOffset = 0;
            cfg.Duration = duration;
            cfg.Pattern.Add(new StimulatorSettings.StimulusStep(0, duration));
            cfg.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(false, false, duration));

            this.ledStimulator.SetStimulus(index, cfg);
        }

        /// <summary>
        /// waitForFinish stays null until a detection run has begun, which is why both disposals
        /// are null-conditional.
        /// </summary>
        public void Dispose()
        {
            this.waitForFinish?.Dispose();
            this.ToolReady?.Dispose();
        }
    }
}
