/*
 * Holds burst-detection settings in two types. The first is one algorithm entry with five tunable
 * parameters registered with the base class. The second is an instrument container that keeps
 * those entries by ID and owns an input spike timestamp stream and an output burst event stream.
 * The output stream's SourceStream is kept equal to the input stream's Stream GUID: the
 * constructor sets it, and both stream setters restore it when either stream is replaced. Both
 * types write an XML element with a Version attribute, and the container reads its element back by
 * building entries with ID -1, calling Read on each, and adding each under its resulting ID.
 */
using System;
using System.Xml;
using Branelor.Tools;
using Branelor.Multiwell.Settings;
using GalmeNex;
using Branelor.DataStream;


namespace Branelor.Multiwell.Settings.Neuro
{
	/// <summary>
	/// Burst-detection parameters for one algorithm entry; every field is created and registered in
	/// InitializeParameters, so the properties depend on the constructor having run.
	/// </summary>
	public class BurstDetectorAlgorithmSettings : BaseAlgorithmSettings
	{
		/// <summary>
		/// Time parameters are held as long values; their defaults come from Tools.Convert.Time on
		/// text such as "50 ms", and the same converter is passed as both the write and the read
		/// delegate.
		/// </summary>
		AlgorithmParameter<long> paramMaxIntervalStart = null;
		AlgorithmParameter<long> paramMaxIntervalEnd = null;
		AlgorithmParameter<long> paramMinIntervalBetween = null;
		AlgorithmParameter<long> paramMinDuration = null;
		/// <summary>
		/// A plain integer parameter that uses the base IntWriter and IntReader pair instead of the
		/// time converter.
		/// </summary>
		AlgorithmParameter<int> paramMinSpikeCount = null;

		public long MaxIntervalStart
		{
			get { return paramMaxIntervalStart.Value; }
			set { ChangeParameter(paramMaxIntervalStart, value); }
		}
		public long MaxIntervalEnd
		{
			get { return paramMaxIntervalEnd.Value; }
			set { ChangeParameter(paramMaxIntervalEnd, value); }
		}
		public long MinIntervalBetween
		{
			get { return paramMinIntervalBetween.Value; }
			set { ChangeParameter(paramMinIntervalBetween, value); }
		}
		public long MinDuration
		{
			get { return paramMinDuration.Value; }
			set { ChangeParameter(paramMinDuration, value); }
		}
		public int MinSpikeCount
		{
			get { return paramMinSpikeCount.Value; }
			set { ChangeParameter(paramMinSpikeCount, value); }
		}

		/// <summary>
		/// The id goes to the base constructor first; the parameter fields stay null until
		/// InitializeParameters runs, so any getter used before that would dereference null.
		/// </summary>
		public BurstDetectorAlgorithmSettings(int id)
			: base(id)
		{
			InitializeParameters();
		}

		#region Constructing
		/// <summary>
		/// Defaults are 50 ms for MaxIntervalStart, MaxIntervalEnd and MinDuration, 100 ms for
		/// MinIntervalBetween, and 4 for MinSpikeCount.
		/// </summary>
		void InitializeParameters()
		{
			paramMaxIntervalStart = new AlgorithmParameter<long>(@"MaxIntervalStart", Tools.Convert.Time(@"50 ms"),
				new AlgorithmParameter<long>.DelegateWrite(Tools.Convert.Time), new AlgorithmParameter<long>.DelegateRead(Tools.Convert.Time));
			AddParameter(paramMaxIntervalStart);
			paramMaxIntervalEnd = new AlgorithmParameter<long>(@"MaxIntervalEnd", Tools.Convert.Time(@"50 ms"),
				new AlgorithmParameter<long>.DelegateWrite(Tools.Convert.Time), new AlgorithmParameter<long>.DelegateRead(Tools.Convert.Time));
			AddParameter(paramMaxIntervalEnd);
			paramMinIntervalBetween = new AlgorithmParameter<long>(@"MinIntervalBetween", Tools.Convert.Time(@"100 ms"),
				new AlgorithmParameter<long>.DelegateWrite(Tools.Convert.Time), new AlgorithmParameter<long>.DelegateRead(Tools.Convert.Time));
			AddParameter(paramMinIntervalBetween);
			paramMinDuration = new AlgorithmParameter<long>(@"MinDuration", Tools.Convert.Time(@"50 ms"),
				new AlgorithmParameter<long>.DelegateWrite(Tools.Convert.Time), new AlgorithmParameter<long>.DelegateRead(Tools.Convert.Time));
			AddParameter(paramMinDuration);
			paramMinSpikeCount = new AlgorithmParameter<int>(@"MinSpikeCount", 4, new AlgorithmParameter<int>.DelegateWrite(IntWriter), new AlgorithmParameter<int>.DelegateRead(IntReader));
			AddParameter(paramMinSpikeCount);
		}
		#endregion

		#region Write / Read / Copy
		/// <summary>
		/// Emitted as the Version attribute of this class's element.
		/// </summary>
		private const int writeVersion = 1;
		private const string name = @"BurstDetectorAlgorithmSettings";

		/// <summary>
		/// The inherited ID parameter is written first, then the five burst parameters in
		/// declaration order, all inside one BurstDetectorAlgorithmSettings element.
		/// </summary>
		public override void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);

			writer.WriteAttributeString(@"Version", writeVersion.ToString());

			WriteParameter(paramID, writer);
			WriteParameter(paramMaxIntervalStart, writer);
			WriteParameter(paramMaxIntervalEnd, writer);
			WriteParameter(paramMinIntervalBetween, writer);
			WriteParameter(paramMinDuration, writer);
			WriteParameter(paramMinSpikeCount, writer);

			writer.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// Returns the same element name that Write uses.
		/// </summary>
		protected override string GetName()
			{ return name; }
	}

	/// <summary>
	/// Container of BurstDetectorAlgorithmSettings entries for the BurstDetector instrument, plus
	/// the input and output stream descriptors.
	/// </summary>
	public class BurstDetectorSettings : BaseInstrumentSettings<BurstDetectorAlgorithmSettings>
	{
		public InfoStreamTimeStamp InputTimeStampStream { get; private set; } // Spike time stream
		public InfoStreamEvent OutputEventStream { get; private set; } // Burst times
		public bool DistributedAnalysis { get; set; } // Turns on/off distributed analysis across all cores

		public BurstDetectorSettings()
			: base(enAnalysisInstrument.BurstDetector)
		{
			// The input gets a fresh GUID and Guid.Empty as its source; the output then gets its
			// own GUID and records the input's GUID as its SourceStream.
			InputTimeStampStream = new InfoStreamTimeStamp() { StreamType = enStreamType.TimeStamp, DataSubType = enTimeStampSubType.Ticks, Label = "Spike timestamps" };
			InputTimeStampStream.Stream = Guid.NewGuid();
			InputTimeStampStream.SourceStream = Guid.Empty;

			OutputEventStream = new InfoStreamEvent() { StreamType = enStreamType.Event, DataSubType = enEventSubType.Position, Label = "Neural bursts" };
			OutputEventStream.Stream = Guid.NewGuid();
			OutputEventStream.SourceStream = InputTimeStampStream.Stream;
		}


		#region Copy
		/// <summary>
		/// Takes the source's stream objects as they are, so both settings objects share the same
		/// instances afterwards, then copies the base part.
		/// </summary>
		public void Copy(BurstDetectorSettings source)
		{
			// Notify stays false for the whole copy and is restored before a single SignalReset at
			// the end.
			Notify = false;

			InputTimeStampStream = source.InputTimeStampStream;
			// The input is set before the output, so that SetOutputEventStream links the output to
			// the already-replaced input GUID.
			SetInputTimeStampStream(InputTimeStampStream);

			OutputEventStream = source.OutputEventStream;
			SetOutputEventStream(OutputEventStream);

			base.Copy(source);

			Notify = true;
			SignalReset();
		}
		#endregion

		#region Write / Read / Copy
		private const int writeVersion = 1;
		private const string name = @"BurstDetectorSettings";
		/// <summary>
		/// Wraps the base WriteSettings output in a BurstDetectorSettings element carrying a
		/// Version attribute; Read expects this element name.
		/// </summary>
		public override void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);

			writer.WriteAttributeString(@"Version", writeVersion.ToString());

			WriteSettings(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader to sit just before the BurstDetectorSettings start tag, and raises
		/// FieldAccessException if another name is found there. It then scans nodes until the
		/// matching end tag or the end of input, acting only on a non-empty AlgorithmSettings
		/// element.
		/// </summary>
		public override void Read(XmlReader reader)
		{
			Notify = false;

			reader.Read();
			// The result is discarded; the call is there because IsStartElement first moves the
			// reader to content, skipping whitespace and comments.
			reader.IsStartElement();
			if (name == reader.Name)
			{
				// Version is stored but nothing below branches on it; a missing attribute makes
				// int.Parse throw.
				Version = int.Parse(reader.GetAttribute(@"Version"));
			}
			else
				throw (new FieldAccessException(@"Cannot read BurstDetector settings from settings file."));

			bool hasMore = reader.Read();

			while (hasMore)
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
				{
					if (@"AlgorithmSettings" == reader.Name)
					{
						// Existing entries are cleared only when an AlgorithmSettings element is
						// present, so input without one leaves the current entries in place.
						ClearSettings();
						// Count fixes how many entries are read; each starts with ID -1 and is
						// added under the ID it holds after its own Read.
						int count = int.Parse(reader.GetAttribute(@"Count"));

						for (int i = 0; i < count; i++)
						{
							BurstDetectorAlgorithmSettings settings = new BurstDetectorAlgorithmSettings(-1);
							settings.Read(reader);
							Add(settings.ID, settings);
						}
					}
				}

				hasMore = reader.Read();
			}

			// Here SignalReset runs before Notify is re-enabled, the reverse of the order used in
			// Copy.
			SignalReset();
			Notify = true;
		}

		/// <summary>
		/// Replacing the output stamps it with the current input GUID, so the link survives.
		/// </summary>
		public void SetOutputEventStream(InfoStreamEvent stream)
		{
			OutputEventStream = stream;
			OutputEventStream.SourceStream = InputTimeStampStream.Stream;
		}

		/// <summary>
		/// Replacing the input rewrites the existing output's SourceStream, so an output stream
		/// must already be set; the constructor guarantees this.
		/// </summary>
		public void SetInputTimeStampStream(InfoStreamTimeStamp stream)
		{
			InputTimeStampStream = stream;
			OutputEventStream.SourceStream = stream.Stream;
		}
		#endregion
	}
}
