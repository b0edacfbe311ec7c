// Stand-in for Branelor.DigitalEventTool (the maker's library, not served): SettingsDigitalEventTool, what the
// digital event tool works on: the digital input stream, the channels selected in it, the event definitions
// and the event stream it puts out (one event entity per definition).
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.DigitalEventTool
{
    public class SettingsDigitalEventTool
    {
        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs(SettingsDigitalEventTool settings)
            {
                Settings = settings;
            }

            public SettingsDigitalEventTool Settings { get; }
        }

        private readonly object sync = new object();
        private readonly List<EventDefinition> eventDefinitions = new List<EventDefinition>();
        private List<int> selectedChannels = new List<int>();

        /// <summary>Raised when another selection of channels is set: the definitions must follow it.</summary>
        public event Action<ResetEventArgs> EvtSelectedChannels;

        public InfoStreamAnalog InputStream { get; private set; }

        public InfoStreamEvent OutputStreamEvent { get; } = new InfoStreamEvent
        {
            StreamType = enStreamType.Event,
            DataSubType = enEventSubType.Digital,
            Stream = Guid.NewGuid(),
            Label = "Digital Events"
        };

        public List<int> SelectedChannels
        {
            get
            {
                lock (sync)
                    return selectedChannels.ToList();
            }
            set
            {
                lock (sync)
                    selectedChannels = value?.ToList() ?? new List<int>();
                EvtSelectedChannels?.Invoke(new ResetEventArgs(this));
            }
        }

        public void SetInputStream(InfoStreamAnalog stream)
        {
            InputStream = stream;
            OutputStreamEvent.SourceStream = stream?.Stream ?? Guid.Empty;
        }

        public void ClearEventDefinitions()
        {
            lock (sync)
                eventDefinitions.Clear();
            OutputStreamEvent.Entities.Clear();
        }

        /// <summary>Adds the definition, or replaces the one with the same event ID.</summary>
        public void SetEventDefinition(EventDefinition definition)
        {
            lock (sync)
            {
                eventDefinitions.RemoveAll(d => d.EventID == definition.EventID);
                eventDefinitions.Add(definition);
            }

            var source = InputStream?.Entities.GetItem(definition.DigitalChannelID);
            OutputStreamEvent.Entities.Add(new InfoEvent
            {
                ID = definition.EventID,
                Label = definition.Label,
                GroupID = source?.GroupID ?? 0,
                RawDataType = enRawDataType.Int32,
                SourceChannels = source == null ? new Dictionary<int, InfoChannel>() : new Dictionary<int, InfoChannel> { { source.ID, source } }
            });
        }

        public List<EventDefinition> GetEventDefinitions()
        {
            lock (sync)
                return eventDefinitions.ToList();
        }
    }
}
