/*
 * Abstract instrument base that binds a MeaTraceAndTChart chart to a BaseDisplaySettings object.
 * It keeps the chart's channel labels, grid layout and marker entities in line with the plate
 * description and with the input event and time-stamp streams held in those settings. Display and
 * Settings go through virtual getters and setters, so a subclass can keep its own typed fields and
 * every method here still reaches them. The stream setters register each stream entity in Settings
 * and create one chart marker entity under the internal ID that Settings returns. The Register
 * methods then style those entities, the AddEvent methods plot single markers into them, and the
 * Modified handlers reconcile registered IDs after a stream changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.Settings.Displays;
using GalmeNex;
using static Branelor.Multiwell.Settings.MultiwellSettings;
using Branelor.InstrumentBase;
using Branelor.DataStream;

namespace Branelor.Multiwell.GUI
{
    public abstract class BaseDisplay<T> : Instrument<T> where T : struct
    {
    #region Protected Members

        /// <summary>
        /// Not taken by any method here; SegmentDisplay locks on it around chart work, layout
        /// rebuilds and interval changes, so those never run at the same time.
        /// </summary>
        protected object settingsLock = new object();
        /// <summary>
        /// Backing field for the default GetDisplay/SetDisplay only; a subclass that overrides both
        /// keeps its own field and leaves this one null.
        /// </summary>
        private MeaTraceAndTChart.MeaTraceAndTChart display = null;
        private BaseDisplaySettings settings = null;

    #endregion Protected Members
        #region Displays

        /// <summary>
        /// Every base method reaches the chart through this property, so it sees whatever chart an
        /// overridden GetDisplay returns, even when a subclass hides the property with a more
        /// specific type.
        /// </summary>
        public MeaTraceAndTChart.MeaTraceAndTChart Display
        {
            get
            {
                return GetDisplay();
            }

            protected set
            {
                SetDisplay(value);
            }
        }

        protected virtual MeaTraceAndTChart.MeaTraceAndTChart GetDisplay()
        {
            return display;
        }

        protected virtual void SetDisplay(MeaTraceAndTChart.MeaTraceAndTChart d)
        {
            display = d;
        }

        /// <summary>
        /// Same indirection as Display: base methods read the settings through the virtual
        /// GetSettings.
        /// </summary>
        public BaseDisplaySettings Settings
        {
            get
            {
                return GetSettings();
            }

            protected set
            {
                SetSettings(value);
            }
        }

        protected virtual BaseDisplaySettings GetSettings()
        {
            return settings;
        }

        protected virtual void SetSettings(BaseDisplaySettings s)
        {
            settings = s;
        }

        #endregion Displays

        #region Public Methods
            
        protected BaseDisplay(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
        }   

        public override void Initialize()
        {
        }

        /// <summary>
        /// Searches every well of the plate and labels the channel with the label of the first
        /// recording electrode whose ChannelID matches, then stops. If no electrode matches, the
        /// label is left unchanged.
        /// </summary>
        public void SetChannelLabelAsMEAChannelName(int chID)
        {

            foreach (InfoWell well in Settings.Plate.Wells.Values)
            {
                foreach (InfoElectrode electrode in well.RecordingElectrodes)
                {
                    if (electrode.ChannelID == chID)
                    {
                        Display.SetChannelLabel(chID, electrode.Label);
                        return;
                    }
                }
            }
        }

        public void SetChannelLabelAsString(int chID, string label)
        {
            Display.SetChannelLabel(chID, label);
        }

        /// <summary>
        /// Combines the electrode label and the given text, so electrode label "A1" with "stim"
        /// gives "A1: stim". An empty text falls back to the plain electrode label. A null text
        /// throws at Length.
        /// </summary>
        public void SetChannelLabelAsMEAChannelNameAndString(int chID, string label)
        {
            if (label.Length == 0)
            {
                SetChannelLabelAsMEAChannelName(chID);
                return;
            }

            foreach (InfoWell well in Settings.Plate.Wells.Values)
            {
                foreach (InfoElectrode electrode in well.RecordingElectrodes)
                {
                    if (electrode.ChannelID == chID)
                    {
                        string channelLabel = electrode.Label;
                        Display.SetChannelLabel(chID, channelLabel + ": " + label);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the stream and, when it is not null, drops every marker entity and registered
        /// event ID before creating a fresh one for each entity of the new stream. With a null
        /// stream, the existing markers stay as they are.
        /// </summary>
        public void SetInputEventStream(InfoStreamEvent stream)
        {
            Settings.SetInputEventStream(stream);

            if (Settings.InputEventStream != null)
            {
                foreach (int eventID in Settings.GetAllEventIDs())
                {
                    Display.RemoveMarkerEntity(Settings.GetInternalEventID(eventID));
                    Settings.RemoveEventID(eventID);
                }

                // Styling applied earlier through RegisterEventEntities is not reapplied here,
                // because each entity is created anew.
                foreach (int newEventID in Settings.InputEventStream.Entities.GetIDs())
                {
                    InfoEvent evt = Settings.InputEventStream.Entities.GetItem(newEventID);
                    AddMarkerForEventEntity(newEventID, evt);
                }
            }
        }
        
        /// <summary>
        /// Reconciles rather than rebuilds: entities still in the stream keep their marker entity
        /// and settings, vanished ones are removed, and only IDs not yet registered get a new
        /// marker entity.
        /// </summary>
        protected void OnEventStreamModified(object sender, BaseDisplaySettings.StreamEventArgs e) 
        {
            if (Settings.InputEventStream != null)
            {
                //Until it turns out that EventStream.InfoStream can be modified by using the settings dialog of this display
                //it is assumed that settings of the display were modified using the stream modifier in the recording software,
                //everytime an event entity will be deleted in the modifier, it will no longer exist in Settings.InputEventStream.Entities
                foreach (int eventID in Settings.GetAllEventIDs())
                {
                    if (!Settings.InputEventStream.Entities.Contains(eventID))
                    {
                        Display.RemoveMarkerEntity(Settings.GetInternalEventID(eventID));
                        Settings.RemoveEventID(eventID);
                    }
                }

                List<int> streamEventIDs = Settings.InputEventStream.Entities.GetIDs();
                // Read after the removals above, so it holds only the IDs that survived.
                List<int> newEventIDs = Settings.GetAllEventIDs();
                foreach (int newEventID in streamEventIDs)
                {
                    if (!newEventIDs.Contains(newEventID))
                    {
                        InfoEvent evt = Settings.InputEventStream.Entities.GetItem(newEventID);
                        AddMarkerForEventEntity(newEventID, evt);
                    }
                }
            }
        }

        /// <summary>
        /// The ID is registered in Settings before its internal ID is requested, and the chart
        /// entity is created before its settings are indexed by that internal ID; both orders are
        /// needed for the last two lines to reach an existing entry.
        /// </summary>
        private void AddMarkerForEventEntity (int id, InfoEvent evt)
        {
            Settings.AddEventID(id);

            int internalID = Settings.GetInternalEventID(id);
            // Event entities become duration markers or time-stamp markers depending on this flag,
            // whereas time-stamp stream entities always become time-stamp markers.
            if (Settings.EventStreamMarksDurations)
            {
                Display.AddDurationMarkerEntity(internalID);
            }
            else
            {
                Display.AddTimeStampMarkerEntity(internalID);
            }

            Display.Settings.MarkerEntitySettings[internalID].SourceChannels = new List<int>(evt.SourceChannels.Keys);
            Display.Settings.MarkerEntitySettings[internalID].Title = evt.Label;
        }

        /// <summary>
        /// The dictionary keys are only used to walk the entries; each entry's own ID chooses the
        /// marker entity. That entity must already have been created by SetInputEventStream or
        /// OnEventStreamModified.
        /// </summary>
        public void RegisterEventEntities(Dictionary<int, BaseDisplaySettings.EventMarkerSettings> settingsDict)
        {
            foreach (int id in settingsDict.Keys)
            {
                Settings.InputEventStream.Entities.Contains(settingsDict[id].ID);
                int internalID = Settings.GetInternalEventID(settingsDict[id].ID);

                Display.Settings.MarkerEntitySettings[internalID].Position  = settingsDict[id].Position;
                Display.Settings.MarkerEntitySettings[internalID].ColorInTChart = settingsDict[id].ColorInTChart;
                Display.Settings.MarkerEntitySettings[internalID].ColorInMeaTrace = settingsDict[id].ColorInMeaTrace;
                Display.Settings.MarkerEntitySettings[internalID].PointerStyle = settingsDict[id].Style;
                Display.Settings.MarkerEntitySettings[internalID].PointerSize = settingsDict[id].Size;
            }
        }

        /// <summary>
        /// Plots a marker at the given time in the entity mapped from eventID, with no check that
        /// the ID belongs to the stream.
        /// </summary>
        public void AddEventMarker(int eventID, long timestamp)
        {
            Settings.InputEventStream.Entities.Contains(eventID); 

            Display.AddMarker(Settings.GetInternalEventID(eventID), timestamp);
        }

        /// <summary>
        /// Returns silently when the stream has no entity with this ID; otherwise it plots the
        /// marker at the given y value, with converted passed through to the chart.
        /// </summary>
        public void AddEventMarker(int eventID, long timestamp, long y, bool converted = false)
        {
            if(!Settings.InputEventStream.Entities.Contains(eventID))
            {
                return;
            }

            Display.AddMarker(Settings.GetInternalEventID(eventID), timestamp, y, converted);
        }

        /// <summary>
        /// Plots one marker per time stamp of every tag into the time-stamp marker entity mapped
        /// from timeStampID.
        /// </summary>
        public void AddEventsForTimeStamps(int timeStampID, DataTimeStamp data)
        {
            Settings.InputTimeStampStream.Entities.Contains(timeStampID);
            enUnit type = Settings.InputTimeStampStream.Entities.GetItem(timeStampID).Unit.Type;

            // Scales time stamps to microseconds. With an exponent of -9 the factor is 10^-3, so
            // 2500 ns becomes 2 µs after the cast truncates. With -6 the factor is 1.
            double unitFactor = Math.Pow(10, (Settings.InputTimeStampStream.Entities.GetItem(timeStampID).Unit.Exponent + 6));

            foreach (long timeStamp in data.GetTimeStampsForAllTags())
            {
                Display.AddMarker(Settings.GetInternalTimeStampID(timeStampID), (long)(timeStamp * unitFactor));
            }
        }

        /// <summary>
        /// Walks data.TimeStamps and pairs entry i with y[i], so y must hold at least as many
        /// values as there are time stamps or the indexing throws. Returns silently for an ID the
        /// stream does not contain.
        /// </summary>
        public void AddEventsForTimeStamps(int timeStampID, DataTimeStamp data, List<long> y, bool converted = false)
        {
            if (!Settings.InputTimeStampStream.Entities.Contains(timeStampID))
            {
                return;
            }

            enUnit type = Settings.InputTimeStampStream.Entities.GetItem(timeStampID).Unit.Type;

            int countYs = y.Count;
            int countTimeStamps = data.TimeStamps.Length;

            // Same microsecond scaling as the other overload: an exponent of -6 gives factor 1 and
            // leaves the values unchanged.
            double unitFactor = Math.Pow(10, (Settings.InputTimeStampStream.Entities.GetItem(timeStampID).Unit.Exponent + 6));

            for (int i=0; i<countTimeStamps; i++)
            {
                long timeStamp = data.TimeStamps[i].Timestamp;
                Display.AddMarker(Settings.GetInternalTimeStampID(timeStampID), (long)(timeStamp * unitFactor), y[i], converted);
            }
        }

        /// <summary>
        /// Only IDs registered in Settings are cleared; unknown IDs are ignored. The marker entity
        /// itself stays, only its markers go.
        /// </summary>
        public void ClearEventMarker(int eventID)
        {
            if(Settings.GetAllEventIDs().Contains(eventID))
            {
                Display.ClearMarker(Settings.GetInternalEventID(eventID));
            }
        }

        public void ClearAllEventMarkers()
        {
            foreach (int eventID in Settings.GetAllEventIDs())
            {
                ClearEventMarker(eventID);
            }
        }

        /// <summary>
        /// Unlike ClearEventMarker, this also hides the entity from the chart legend.
        /// </summary>
        public void ClearTimeStampMarker(int timeStampID)
        {
            if (Settings.GetAllTimeStampIDs().Contains(timeStampID))
            {
                Display.ClearMarker(Settings.GetInternalTimeStampID(timeStampID));
                Display.Settings.MarkerEntitySettings[Settings.GetInternalTimeStampID(timeStampID)].VisibilityInLegend = false;
            }
        }

        public void ClearAllTimeStampMarkers()
        {
            foreach (int timeStampID in Settings.GetAllTimeStampIDs())
            {
                ClearTimeStampMarker(timeStampID);
            }
        }

        /// <summary>
        /// Mirrors SetInputEventStream for time-stamp streams: a non-null stream replaces all
        /// registered time-stamp entities, and a null stream leaves them untouched.
        /// </summary>
        public void SetInputTimeStampStream(InfoStreamTimeStamp stream)
        {
            Settings.SetInputTimeStampStream(stream);

            if (Settings.InputTimeStampStream != null)
            {
                foreach (int timeStampID in Settings.GetAllTimeStampIDs())
                {
                    Display.RemoveMarkerEntity(Settings.GetInternalTimeStampID(timeStampID));
                    Settings.RemoveTimeStampID(timeStampID);
                }
             
                foreach (int newTimeStampID in Settings.InputTimeStampStream.Entities.GetIDs())
                {
                    InfoTimeStamp timeStamp = Settings.InputTimeStampStream.Entities.GetItem(newTimeStampID);
                    AddMarkerForTimeStampEntity(newTimeStampID, timeStamp);
                }
            }
        }

        private void AddMarkerForTimeStampEntity(int id, InfoTimeStamp ts)
        {
            Settings.AddTimeStampID(id);

            int internalID = Settings.GetInternalTimeStampID(id);
            Display.AddTimeStampMarkerEntity(internalID);

            Display.Settings.MarkerEntitySettings[internalID].SourceChannels = new List<int>(ts.SourceChannels.Keys);
            Display.Settings.MarkerEntitySettings[internalID].Title = ts.Label;
        }

        /// <summary>
        /// Same reconciliation as OnEventStreamModified, applied to registered time-stamp IDs and
        /// the time-stamp stream.
        /// </summary>
        protected void OnTimeStampStreamModified(object sender, BaseDisplaySettings.StreamEventArgs e) 
        {
            if (Settings.InputTimeStampStream != null)
            {
                //Until it turns out that EventStream.InfoStream can be modified by using the settings dialog of this display
                //it is assumed that settings of the display were modified using the stream modifier in the recording software,
                //everytime an event entity will be deleted in the modifier, it will no longer exist in Settings.InputEventStream.Entities
                foreach (int eventID in Settings.GetAllTimeStampIDs())
                {
                    if (!Settings.InputTimeStampStream.Entities.Contains(eventID))
                    {
                        Display.RemoveMarkerEntity(Settings.GetInternalTimeStampID(eventID));
                        Settings.RemoveTimeStampID(eventID);
                    }
                }

                List<int> streamEventIDs = Settings.InputTimeStampStream.Entities.GetIDs();
                List<int> newEventIDs = Settings.GetAllTimeStampIDs();

                foreach (int newEventID in streamEventIDs)
                {
                    if (!newEventIDs.Contains(newEventID))
                    {
                        InfoTimeStamp evt = Settings.InputTimeStampStream.Entities.GetItem(newEventID);
                        AddMarkerForTimeStampEntity(newEventID, evt);
                    }
                }
            }
        }

        /// <summary>
        /// Applies stored position, colours, pointer style and size to time-stamp marker entities.
        /// As in RegisterEventEntities, each entry's ID picks the entity, which must already exist.
        /// </summary>
        public void RegisterTimeStampEntities(Dictionary<int, BaseDisplaySettings.EventMarkerSettings> settingsDict)
        {
            foreach (int id in settingsDict.Keys)
            {
                Settings.InputTimeStampStream.Entities.Contains(settingsDict[id].ID);
                int internalID = Settings.GetInternalTimeStampID(settingsDict[id].ID);
                
                Display.Settings.MarkerEntitySettings[internalID].Position  = settingsDict[id].Position;
                Display.Settings.MarkerEntitySettings[internalID].ColorInTChart = settingsDict[id].ColorInTChart;
                Display.Settings.MarkerEntitySettings[internalID].ColorInMeaTrace = settingsDict[id].ColorInMeaTrace;
                Display.Settings.MarkerEntitySettings[internalID].PointerStyle = settingsDict[id].Style;
                Display.Settings.MarkerEntitySettings[internalID].PointerSize = settingsDict[id].Size;
            }
        }

        public void SetXAxisMinimum(long timeStamp)
        {
            Display.SetXAxisMinimum(timeStamp);
        }

        /// <summary>
        /// Builds one ChannelSettings per recording electrode of the well, keyed by electrode ID,
        /// so a duplicate electrode ID throws at Add. Grid cells come from GridLocation and names
        /// from the electrode labels.
        /// </summary>
        public void MakeDisplayLayout(InfoWell well)
        {
            Dictionary<int, ChannelSettings> layout = new Dictionary<int, ChannelSettings>();
            // Grid width and height are the largest electrode X and Y found. For electrodes at X
            // 100 and 300 the width is 300; an empty well, or only negative coordinates, leaves
            // both at 0.
            int maxX = 0;
            int maxY = 0;

            foreach (InfoElectrode e in well.RecordingElectrodes)
            {
                ChannelSettings cs = new ChannelSettings();

                cs.DisplayGridColumn = e.GridLocation.X;
                cs.DisplayGridRow = e.GridLocation.Y;

                cs.ElectrodeX = e.Location.X;
                cs.ElectrodeY = e.Location.Y;
                cs.ElectrodeZ = 0;

                cs.ID = e.ID;
                cs.Name = e.Label;                

                layout.Add(e.ID, cs);

                if (e.Location.X > maxX)
                    maxX = e.Location.X;
                if (e.Location.Y > maxY)
                    maxY = e.Location.Y;
            }

            // Notify is held false across all five assignments and switched back on only
            // afterwards, so whatever it governs is not triggered for each partial state of the
            // layout.
            Display.Settings.Notify = false;
            Display.Settings.LayoutSettings = layout;
            Display.Settings.GridColumns = well.ElectrodeGridColumns;
            Display.Settings.GridRows = well.ElectrodeGridRows;
            Display.Settings.GridWidth = maxX;
            Display.Settings.GridHeight = maxY;
            Display.Settings.Notify = true;
        }
        
        #endregion Public Methods
    }
}
