/*
 * Holds network-burst detection settings in two types. The first is one algorithm entry with two
 * channel thresholds, a decision delay and a spike-count mode. The second is an instrument
 * container that stores those entries by ID. A static helper derives a decision delay from
 * burst-detector settings, and SetMaxNumberChannels clamps the channel thresholds to a channel
 * limit. Writing and reading use one versioned XML element, and Notify is turned off during both
 * Read and Copy.
 */
using System;
using System.Xml;
using System.Linq;
using Branelor.Tools;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Branelor.DataStream;
using Branelor.NeuroTools;


namespace Branelor.Multiwell.Settings.Neuro
{
	/// <summary>
	/// Parameters for one network-burst algorithm entry, each created and registered by
	/// InitializeParameters.
	/// </summary>
	public class NetworkBurstDetectorAlgorithmSettings : BaseAlgorithmSettings
	{
		AlgorithmParameter<int> paramMinChannelsActive = null;
		AlgorithmParameter<int> paramMinSimultaneousChannels = null;
		/// <summary>
		/// Its default is built with Tools.Convert.Time, but it is written and read through
		/// LongWriter and LongReader rather than through the time converter.
		/// </summary>
		AlgorithmParameter<long> paramMaxSpikeBurstDecisionDelay = null;
		/// <summary>
		/// The enum parameter is serialised through EnumWriter and EnumReader for this enum type.
		/// </summary>
		AlgorithmEnumParameter<NetworkBurstDetectorAlgorithm.enSpikeCountMode> paramSpikeCountMode = null;

		public int MinChannelsActive
		{
			get { return paramMinChannelsActive.Value; }
			set { ChangeParameter(paramMinChannelsActive, value); }
		}
		public int MinSimultaneousChannels
		{
			get { return paramMinSimultaneousChannels.Value; }
			set { ChangeParameter(paramMinSimultaneousChannels, value); }
		}
		public long MaxSpikeBurstDecisionDelay
		{
			get { return paramMaxSpikeBurstDecisionDelay.Value; }
			set { ChangeParameter(paramMaxSpikeBurstDecisionDelay, value); }
		}
		public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode
		{
			get { return paramSpikeCountMode.Value; }
			set { ChangeParameter(paramSpikeCountMode, value); }
		}

		public NetworkBurstDetectorAlgorithmSettings(int id)
			: base(id)
		{
			InitializeParameters();
		}

		#region Constructing
		/// <summary>
		/// Defaults are 6 active channels, 3 simultaneous channels, a 50 ms decision delay and the
		/// ActiveChannels spike-count mode.
		/// </summary>
		void InitializeParameters()
		{
			paramMinChannelsActive = new AlgorithmParameter<int>(@"MinChannelsActive", 6, new AlgorithmParameter<int>.DelegateWrite(IntWriter), new AlgorithmParameter<int>.DelegateRead(IntReader));
			AddParameter(paramMinChannelsActive);
			paramMinSimultaneousChannels = new AlgorithmParameter<int>(@"MinSimultaneousChannels", 3, new AlgorithmParameter<int>.DelegateWrite(IntWriter), new AlgorithmParameter<int>.DelegateRead(IntReader));
			AddParameter(paramMinSimultaneousChannels);
			paramMaxSpikeBurstDecisionDelay = new AlgorithmParameter<long>(@"MaxSpikeBurstDecisionDelay", Tools.Convert.Time(@"50 ms"), new AlgorithmParameter<long>.DelegateWrite(LongWriter), new AlgorithmParameter<long>.DelegateRead(LongReader));
			AddParameter(paramMaxSpikeBurstDecisionDelay);
			paramSpikeCountMode = new AlgorithmEnumParameter<NetworkBurstDetectorAlgorithm.enSpikeCountMode>(@"SpikeCountMode", NetworkBurstDetectorAlgorithm.enSpikeCountMode.ActiveChannels, EnumWriter, EnumReader<NetworkBurstDetectorAlgorithm.enSpikeCountMode>);
			AddParameter(paramSpikeCountMode);
		}
		#endregion

		#region Write / Read / Copy
		private const int writeVersion = 1;
		private const string name = @"NetworkBurstDetectorAlgorithmSettings";

		/// <summary>
		/// The inherited ID is written first, then the four parameters, inside a
		/// NetworkBurstDetectorAlgorithmSettings element.
		/// </summary>
		public override void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);

			writer.WriteAttributeString(@"Version", writeVersion.ToString());

			WriteParameter(paramID, writer);
			WriteParameter(paramMinChannelsActive, writer);
			WriteParameter(paramMinSimultaneousChannels, writer);
			WriteParameter(paramMaxSpikeBurstDecisionDelay, writer);
			WriteParameter(paramSpikeCountMode, writer);

			writer.WriteEndElement();
		}
		#endregion

		protected override string GetName()
			{ return name; }

		/// <summary>
		/// The result is the start interval plus one end interval for each spike beyond the second,
		/// or MinDuration when that is larger. Spike counts of 0, 1 or 2 all add no end intervals.
		/// For example, with MinSpikeCount 4 and 50 ms for MaxIntervalStart, MaxIntervalEnd and
		/// MinDuration, the sum is 50 + 2·50 = 150 ms, which beats 50 ms.
		/// </summary>
		public static long GetMaxSpikeBurstDecisionDelay(BurstDetectorAlgorithmSettings burstSet)
		{
			int minSpikeCountBurstWise = burstSet.MinSpikeCount > 1 ? burstSet.MinSpikeCount - 2 : 0;
			return Math.Max(burstSet.MinDuration, burstSet.MaxIntervalStart + minSpikeCountBurstWise * burstSet.MaxIntervalEnd);
		}

		/// <summary>
		/// Only lowers thresholds and never raises them; with a limit of 4, the defaults 6 and 3
		/// become 4 and 3.
		/// </summary>
		public void SetMaxNumberChannels(int maxNumChannels)
		{
			if (MinChannelsActive > maxNumChannels)
				MinChannelsActive = maxNumChannels;
			if (MinSimultaneousChannels > maxNumChannels)
				MinSimultaneousChannels = maxNumChannels;
		}
	}

	/// <summary>
	/// Container of NetworkBurstDetectorAlgorithmSettings entries for the NetworkBurstDetector
	/// instrument.
	/// </summary>
	public class NetworkBurstDetectorSettings : BaseInstrumentSettings<NetworkBurstDetectorAlgorithmSettings>
	{
		public NetworkBurstDetectorSettings()
			: base(enAnalysisInstrument.NetworkBurstDetector)
		{
		}

		#region Copy
		/// <summary>
		/// Notify stays false through base.Copy, and SignalReset follows once Notify is restored.
		/// </summary>
		public void Copy(NetworkBurstDetectorSettings source)
		{
			Notify = false;
			base.Copy(source);
			Notify = true;
			SignalReset();
		}
		#endregion

		#region Write / Read / Copy
		private const int writeVersion = 1;
		private const string name = @"NetworkBurstDetectorSettings";
		public override void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);

			writer.WriteAttributeString(@"Version", writeVersion.ToString());

			WriteSettings(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Requires the NetworkBurstDetectorSettings start tag next and throws FieldAccessException
		/// otherwise. It then scans up to the matching end tag, rebuilding entries only from a
		/// non-empty AlgorithmSettings element.
		/// </summary>
		public override void Read(XmlReader reader)
		{
			Notify = false;

			reader.Read();
			// Called only so the reader moves to content; the boolean result is ignored.
			reader.IsStartElement();
			if (name == reader.Name)
			{
				Version = int.Parse(reader.GetAttribute(@"Version"));
			}
			else
				throw (new FieldAccessException(@"Cannot read NetworkBurstDetector settings from settings file."));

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
						// Clears the entries only when this element exists, then reads Count
						// entries, each built with ID -1 and added under its ID after Read.
						ClearSettings();
						int count = int.Parse(reader.GetAttribute(@"Count"));

						for (int i = 0; i < count; i++)
						{
							NetworkBurstDetectorAlgorithmSettings settings = new NetworkBurstDetectorAlgorithmSettings(-1);
							settings.Read(reader);
							Add(settings.ID, settings);
						}
					}
				}

				hasMore = reader.Read();
			}

			// SignalReset runs while Notify is still false, then notification is turned back on.
			SignalReset();
			Notify = true;
		}
		#endregion
	}
}
