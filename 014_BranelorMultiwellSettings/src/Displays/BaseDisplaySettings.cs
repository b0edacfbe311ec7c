/*
 * Holds the per-display state shared by the multiwell displays: the selected well, the plate, the
 * event and timestamp input streams, and a registry that gives each external event or timestamp ID
 * its own marker ID. The WellID and Plate setters raise their change events only while the
 * inherited Notify flag is set. Copy clears that flag, takes over the source's well, streams,
 * plate and chart settings, then raises a single EvtReset. The stream setters move this object's
 * subscription to the new stream and forward that stream's entity changes as EvtEventEntities or
 * EvtTimeStampEntities. Subclasses supply the XML persistence.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.Utilities;
using Branelor.TChart.FastLine;
using GalmeNex;

namespace Branelor.Multiwell.Settings.Displays
{
   public abstract class BaseDisplaySettings : Branelor.InstrumentBase.Settings
   {
      /// <summary>
      /// Only ColorInMeaTrace can change after construction. An omitted colour gives two different
      /// defaults: ColorInTChart stays null, while ColorInMeaTrace falls back to red.
      /// </summary>
      public class EventMarkerSettings
      {
         public int ID { get; private set; }
         public MarkerTool.enMarkerPos Position { get; private set; }
         public Color? ColorInTChart { get; private set; }
         public Color ColorInMeaTrace { get; set; }
         public MarkerTool.enPointerStyle Style { get; private set; }
         public Size Size { get; private set; }

         /// <summary>
         /// When pos is omitted it is the enum's zero value.
         /// </summary>
         public EventMarkerSettings(int id, MarkerTool.enPointerStyle style, Size size,
            MarkerTool.enMarkerPos pos = default(MarkerTool.enMarkerPos), Color? color = null)
         {
            ID = id;
            Position = pos;
            ColorInTChart = color;
            ColorInMeaTrace = color ?? Color.Red;
            Style = style;
            Size = size;
         }
      }

      public class ResetEventArgs : EventArgs
      {
         public ResetEventArgs(BaseDisplaySettings settings)
         {
            this.Settings = settings;
         }
         
         public BaseDisplaySettings Settings { get; }
      }

      public class StreamEventArgs : EventArgs
      {
         public StreamEventArgs(enStreamType type, Guid stream)
         {
            this.Type = type;
            this.Stream = stream;
         }

         public enStreamType Type { get; private set; }
         public Guid Stream { get; private set; }
      }

      private InfoPlate plate;
      /// <summary>
      /// Maps external event IDs to marker IDs. Marker IDs come from one pool shared with
      /// timeStampIDToMarkerID, so an event marker and a timestamp marker never get the same ID
      /// from NextMarkerID.
      /// </summary>
      private readonly Dictionary<int, int> eventIDToMarkerID;
      private readonly Dictionary<int, int> timeStampIDToMarkerID;

      private int wellID;

      public MeaTraceAndTChartSettings DisplaySettings;

      public event EventHandler<ResetEventArgs> EvtReset;
      public event EventHandler<ResetEventArgs> EvtWellIDChanged;
      public event EventHandler<ResetEventArgs> EvtPlate;
      public event EventHandler<StreamEventArgs> EvtEventEntities;
      public event EventHandler<StreamEventArgs> EvtTimeStampEntities;

      public abstract void Write(XmlWriter writer);

      public abstract void Read(XmlReader reader);

      public InfoStreamEvent InputEventStream { get; private set; }
      public InfoStreamTimeStamp InputTimeStampStream { get; private set; }

      public int WellID
      {
         get { return wellID; }
         set
         {
            wellID = value;
            if (Notify)
            {
               EvtWellIDChanged?.Invoke(this, new ResetEventArgs(this));
            }
         }
      }

      public InfoPlate Plate
      {
         get
         {
            return plate;
         }
         set
         {
            plate = value;
            if (Notify)
            {
               EvtPlate?.Invoke(this, new ResetEventArgs(this));
            }
         }
      }

      public bool EventStreamMarksDurations { get; set; }

      /// <summary>
      /// Each instance starts with its own event and timestamp stream descriptions, each under a
      /// fresh GUID and with Guid.Empty as its source stream. The Set methods or Copy can replace
      /// them later.
      /// </summary>
      protected BaseDisplaySettings()
      {
         InputEventStream = new InfoStreamEvent();
         InputEventStream.StreamType = enStreamType.BRANELOR_EVENT;
         InputEventStream.DataSubType = enEventSubType.BRANELOR_EVENT;
         InputEventStream.Label = "Events";
         InputEventStream.Stream = Guid.NewGuid();
         InputEventStream.SourceStream = Guid.Empty;

         InputTimeStampStream = new InfoStreamTimeStamp();
         InputTimeStampStream.StreamType = enStreamType.BRANELOR_TIMESTAMP;
         InputTimeStampStream.DataSubType = enTimeStampSubType.BRANELOR_TIMESTAMP;
         InputTimeStampStream.Label = "Timestamps";
         InputTimeStampStream.Stream = Guid.NewGuid();
         InputTimeStampStream.SourceStream = Guid.Empty;

         plate = new InfoPlate();

         eventIDToMarkerID = new Dictionary<int, int>();
         timeStampIDToMarkerID = new Dictionary<int, int>();
         wellID = 0;
      }

      /// <summary>
      /// Clearing Notify keeps the WellID and Plate setters silent, so listeners get one EvtReset
      /// at the end instead. The stream setters do not check Notify, so they still raise
      /// EvtEventEntities and EvtTimeStampEntities during the copy.
      /// </summary>
      public void Copy(BaseDisplaySettings source)
      {
         Notify = false;
         WellID = source.WellID;
         // The streams, plate and DisplaySettings are shared by reference with the source, not
         // cloned.
         // Takes the source's streams so their entity events are raised once and this instance
         // subscribes to them, once however often Copy is called.
         SetInputEventStream(source.InputEventStream);
         SetInputTimeStampStream(source.InputTimeStampStream);
         Plate = source.Plate;
         DisplaySettings = source.DisplaySettings;

         Notify = true;
         EvtReset?.Invoke(this, new ResetEventArgs(this));
      }

      public void SetInputEventStream(InfoStreamEvent stream)
      {
         // Detach from the old stream first; otherwise its entity changes would still be forwarded
         // after it has been replaced.
         InputEventStream.EvtEntities -= OnInputEventStreamEvtEntities;
         InputEventStream = stream;
         // Raise EvtEventEntities right away for the new stream, so listeners refresh without
         // waiting for the stream itself to change. The stream must not be null, because its
         // Stream property is read here.
         OnInputEventStreamEvtEntities(new InfoStreamBase.EntitiesEventArgs(enStreamType.BRANELOR_EVENT, stream.Stream));
         stream.EvtEntities += OnInputEventStreamEvtEntities;
      }

      private void OnInputEventStreamEvtEntities(InfoStreamBase.EntitiesEventArgs e)
      {
         EvtEventEntities?.Invoke(this, new StreamEventArgs(e.Type, e.Stream));
      }

      public void SetInputTimeStampStream(InfoStreamTimeStamp stream)
      {
         InputTimeStampStream.EvtEntities -= OnInputTimeStampStreamEvtEntities;
         InputTimeStampStream = stream;
         // As with the event stream: listeners are told about the new timestamp stream at once,
         // before the subscription is made.
         OnInputTimeStampStreamEvtEntities(new InfoStreamBase.EntitiesEventArgs(enStreamType.BRANELOR_TIMESTAMP, stream.Stream));
         stream.EvtEntities += OnInputTimeStampStreamEvtEntities;
      }

      private void OnInputTimeStampStreamEvtEntities(InfoStreamBase.EntitiesEventArgs e)
      {
         EvtTimeStampEntities?.Invoke(this, new StreamEventArgs(e.Type, e.Stream));
      }

      public void AddEventID(int id)
      {
         // Dictionary.Add throws ArgumentException if this event ID is already registered.
         eventIDToMarkerID.Add(id, NextMarkerID());
      }

      public int GetInternalEventID(int id)
      {
         // Throws KeyNotFoundException for an ID that was never added or has already been removed.
         return eventIDToMarkerID[id];
      }

      public void RemoveEventID(int id)
      {
         // Removing an unknown ID does nothing. If the freed marker ID was the largest,
         // NextMarkerID can hand it out again.
         eventIDToMarkerID.Remove(id);
      }

      public List<int> GetAllEventIDs()
      {
         // Returns a new list, so the caller can keep it while IDs are added or removed.
         return eventIDToMarkerID.Keys.ToList<int>();
      }

      public void AddTimeStampID(int id)
      {
         timeStampIDToMarkerID.Add(id, NextMarkerID());
      }

      public int GetInternalTimeStampID(int id)
      {
         return timeStampIDToMarkerID[id];
      }

      public void RemoveTimeStampID(int id)
      {
         timeStampIDToMarkerID.Remove(id);
      }

      public List<int> GetAllTimeStampIDs()
      {
         return timeStampIDToMarkerID.Keys.ToList<int>();
      }

      /// <summary>
      /// Returns one above the largest marker ID in either map: used {3, 7} gives 8, and empty maps
      /// give 1. If the largest is int.MaxValue, it returns one below the smallest instead: used
      /// {5, int.MaxValue} gives 5 - 2 + 1 = 4.
      /// </summary>
      private int NextMarkerID()
      {
         var usedIDs = new List<int>();
         usedIDs.AddRange(timeStampIDToMarkerID.Values);
         usedIDs.AddRange(eventIDToMarkerID.Values);

         int counter = (usedIDs.Count == 0) ? 0 : usedIDs.Max();
         if (counter == int.MaxValue)
         {
            counter = usedIDs.Min() - 2;
         }
         return counter + 1;
      }
   }
}
