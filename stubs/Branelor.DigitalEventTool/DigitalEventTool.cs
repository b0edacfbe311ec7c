// Stand-in for Branelor.DigitalEventTool (the maker's library, not served): DigitalEventTool, finds events in
// the digital words of the selected channels: an event definition fires at the sample where the word starts to
// match its bit states (it did not match the sample before). Only the lowest SetDigitalBits bits count.
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.DigitalEventTool
{
    public class DigitalEventTool
    {
        public class DetectEventArgs : EventArgs
        {
            public DetectEventArgs(Guid stream, DataEvent<uint> dataEvent)
            {
                Stream = stream;
                DataEvent = dataEvent;
            }

            /// <summary>The output event stream the event belongs to.</summary>
            public Guid Stream { get; }

            /// <summary>The event; its info holds the digital word that made it fire.</summary>
            public DataEvent<uint> DataEvent { get; }
        }

        private readonly object sync = new object();
        private readonly Dictionary<int, uint> lastWords = new Dictionary<int, uint>();
        private uint mask = uint.MaxValue;
        private bool running;

        public int ID { get; }
        public string Name { get; }
        public bool Asynchron { get; }

        /// <summary>The time up to which data has arrived.</summary>
        public long TimeStamp { get; private set; }

        public SettingsDigitalEventTool Settings { get; } = new SettingsDigitalEventTool();

        public event Action<DetectEventArgs> EvtDetect;

        public DigitalEventTool(int id, string name, bool asynchron)
        {
            ID = id;
            Name = name;
            Asynchron = asynchron;
        }

        public void SetDigitalBits(int bits)
        {
            mask = bits >= 32 ? uint.MaxValue : (1u << bits) - 1;
        }

        public void SetTimeStamp(long timeStamp)
        {
            TimeStamp = timeStamp;
        }

        /// <summary>Starts detection; the first sample of each channel after it only sets the starting word.</summary>
        public void Start()
        {
            lock (sync)
            {
                lastWords.Clear();
                running = true;
            }
        }

        public void Break()
        {
            lock (sync)
                running = false;
        }

        public void Work(RawDataPacket<uint> packet)
        {
            var detected = new List<DataEvent<uint>>();
            lock (sync)
            {
                if (!running)
                    return;

                var channels = Settings.SelectedChannels;
                var definitions = Settings.GetEventDefinitions();
                foreach (var pair in packet.Data)
                {
                    if (!channels.Contains(pair.Key) || pair.Value.Data.Length == 0)
                        continue;

                    var channelDefinitions = definitions.Where(d => d.DigitalChannelID == pair.Key).ToList();
                    var tick = GetTick(pair.Key, packet, pair.Value.Data.Length);
                    bool hasLast = lastWords.TryGetValue(pair.Key, out uint last);
                    for (int i = 0; i < pair.Value.Data.Length; i++)
                    {
                        uint word = pair.Value.Data[i] & mask;
                        if (hasLast && word != last)
                        {
                            foreach (var definition in channelDefinitions)
                            {
                                if (Matches(definition, word) && !Matches(definition, last))
                                    detected.Add(new DataEvent<uint>(definition.EventID, pair.Value.TimeStamp + i * tick, 0, new[] { word }));
                            }
                        }
                        last = word;
                        hasLast = true;
                    }
                    lastWords[pair.Key] = last;
                }
            }

            foreach (var dataEvent in detected.OrderBy(e => e.TimeStamp))
                EvtDetect?.Invoke(new DetectEventArgs(Settings.OutputStreamEvent.Stream, dataEvent));
        }

        private long GetTick(int channelID, RawDataPacket<uint> packet, int samples)
        {
            var tick = Settings.InputStream?.Entities.GetItem(channelID)?.Tick ?? 0;
            return tick > 0 ? tick : (packet.To - packet.From) / samples;
        }

        private static bool Matches(EventDefinition definition, uint word)
        {
            for (int bit = 0; bit < definition.BitStates.Count && bit < 32; bit++)
            {
                bool set = (word & (1u << bit)) != 0;
                if (definition.BitStates[bit] == enBitState.bsBitSet && !set)
                    return false;
                if (definition.BitStates[bit] == enBitState.bsBitNotSet && set)
                    return false;
            }
            return true;
        }
    }
}
