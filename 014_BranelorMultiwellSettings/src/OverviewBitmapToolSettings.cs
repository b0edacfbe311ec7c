/*
 * Keeps display settings for an overview bitmap and relays changes as events. Setting BitmapSize
 * or Plate raises EvtNewSize or EvtPlate only while the inherited Notify flag is true. Entity
 * changes of the input streams are forwarded as EvtTimeStampEntities and EvtSegmentEntities
 * whenever they occur.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Branelor.InstrumentBase;
using Branelor.DataStream;
using GalmeNex;


namespace Branelor.Multiwell.Settings {
	public class OverviewBitmapToolSettings : Branelor.InstrumentBase.Settings {
		public MappingToolSettings MappingToolSettings;
		public class ResetEventArgs : EventArgs {
			public ResetEventArgs(OverviewBitmapToolSettings settings) { Settings = settings; }
			public OverviewBitmapToolSettings Settings { get; }
		}
		public class StreamEventArgs : EventArgs {
			public StreamEventArgs(enStreamType type, Guid stream) { Type = type; Stream = stream; }
			public enStreamType Type { get; private set; }
			public Guid Stream { get; private set; }
		}
		public InfoStreamTimeStamp InputTimeStampStream { get; private set; }
		public InfoStreamSegment InputSegmentStream { get; private set; }
		public event EventHandler<ResetEventArgs> EvtPlate;
		public event EventHandler<ResetEventArgs> EvtNewSize;
		public event EventHandler<StreamEventArgs> EvtTimeStampEntities;
		public event EventHandler<StreamEventArgs> EvtSegmentEntities;

		private Size bitmapSize = new Size(50, 50);
		public Size BitmapSize {
			get { return bitmapSize; }
			set {
				bitmapSize = value;
				if (Notify == true) EvtNewSize?.Invoke(this, new ResetEventArgs(this));
			}
		}

		private InfoPlate plate;
		public InfoPlate Plate {
			get { return plate; }
			set {
				plate = value;
				if (Notify == true) EvtPlate?.Invoke(this, new ResetEventArgs(this));
			}
		}
		public Int64 YAxisMin { get; set; }
		public Int64 YAxisSpan { get; set; }
		public Color ActiveColor { get; set; }
		public Color InactiveColor { get; set; }
		/// <summary>
		/// The stream must not be null. Listeners get one event for the new stream right away,
		/// typed Event, before the subscription is made, so they need not wait for the stream's own
		/// first change.
		/// </summary>
		public void SetInputTimeStampStream(InfoStreamTimeStamp stream) {
			// The subscription on an earlier stream is removed, so only the current one raises the event.
			if (InputTimeStampStream != null) InputTimeStampStream.EvtEntities -= OnInputTimeStampStreamEvtEntities;
			InputTimeStampStream = stream;
			OnInputTimeStampStreamEvtEntities(new InfoStreamBase.EntitiesEventArgs(enStreamType.Event, stream.Stream));
			stream.EvtEntities += OnInputTimeStampStreamEvtEntities;
		}
		private void OnInputTimeStampStreamEvtEntities(InfoStreamBase.EntitiesEventArgs e) {
			EvtTimeStampEntities?.Invoke(this, new StreamEventArgs(e.Type, e.Stream));
		}
		/// <summary>
		/// Same pattern as SetInputTimeStampStream, with the immediate event typed Analog and
		/// forwarded through EvtSegmentEntities.
		/// </summary>
		public void SetInputSegmentStream(InfoStreamSegment stream) {
			if (InputSegmentStream != null) InputSegmentStream.EvtEntities -= OnInputSegmentStreamEvtEntities;
			InputSegmentStream = stream;
			OnInputSegmentStreamEvtEntities(new InfoStreamBase.EntitiesEventArgs(enStreamType.Analog, stream.Stream));
			stream.EvtEntities += OnInputSegmentStreamEvtEntities;
		}
		private void OnInputSegmentStreamEvtEntities(InfoStreamBase.EntitiesEventArgs e) {
			EvtSegmentEntities?.Invoke(this, new StreamEventArgs(e.Type, e.Stream));
		}
	}
}
