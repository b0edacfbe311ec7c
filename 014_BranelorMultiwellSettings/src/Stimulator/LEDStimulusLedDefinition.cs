/*
 * Holds the pulse parameters of a single LED: on-time, amplitude, start offset, pause between
 * pulses, and an optional burst mode in which a group of pulses is followed by a longer interval.
 * Copy, Equals and GetHashCode all cover the same nine properties.
 * GetTotalDurationUntilFirstRepeat derives the length of one cycle from them. Write emits each
 * property as a child element, and Read takes them back by element name, so a property absent from
 * the XML keeps its previous value.
 */
using System;
using System.Xml;
using GalmeNex;

namespace Branelor.Multiwell.Settings.Stimulator
{
	public class LedStimulusLedDefinition : ISingleLedPulse, IBurstStimulusDefinition
	{
		// Version history:
		// 1: First and only version
		private const int writeVersion = 1;
		private const string name = "LedStimulusLedDefinition";

		public int Led { get; private set; }
		public long Duration { get; set; }
		public long Amplitude { get; set; }
		public long StartOffsetDuration { get; set; }
		public long Pause { get; set; }

		// Burst Settings
		// Bursts are not necessarily located at the beginning of a pulse. Also, the pulse duration of the LED
		// may not be the same as the burst duration.
		// E.g.: A burst of 10 pulses with an "InterBurstIntervalDuration" of 10sec results in a total duration
		// of 10*DurationOfAPulse + 9*(Pause) + InterBurstIntervalDuration
		// The first InterBurstIntervalDuration starts after PulseCount events (pulse+pause) have passed (starting from 
		// the beginning of the first pulse element).

		public bool BurstStimulationOn { get; set; }
		public int BurstPulseCount { get; set; }
		public long InterBurstIntervalDuration { get; set; }

		public bool Enabled { get; set; }

		/// <summary>
		/// Time defaults come from Branelor.Tools.Convert.Time. LedStimulusDefinition.Read builds
		/// each instance with LED -1 and relies on the Led element to overwrite it.
		/// </summary>
		public LedStimulusLedDefinition(int led)
		{
			Led = led;
			Duration = Branelor.Tools.Convert.Time("10 ms");
			Amplitude = 10000000;
			StartOffsetDuration = 0;
			Pause = Branelor.Tools.Convert.Time("1 s");
			BurstStimulationOn = false;
			BurstPulseCount = 10;
			InterBurstIntervalDuration = Branelor.Tools.Convert.Time("10 s");
			Enabled = true;
		}

		/// <summary>
		/// Copies every property including Led, so the target also takes the source's LED identity.
		/// </summary>
		public void Copy(LedStimulusLedDefinition source)
		{
			Led = source.Led;
			Duration = source.Duration;
			Amplitude = source.Amplitude;
			StartOffsetDuration = source.StartOffsetDuration;
			Pause = source.Pause;
			BurstStimulationOn = source.BurstStimulationOn;
			BurstPulseCount = source.BurstPulseCount;
			InterBurstIntervalDuration = source.InterBurstIntervalDuration;
			Enabled = source.Enabled;
		}

		public override bool Equals(object obj)
		{
			if (obj is LedStimulusLedDefinition other)
			{
				return Led == other.Led &&
					Duration == other.Duration &&
					Amplitude == other.Amplitude &&
					StartOffsetDuration == other.StartOffsetDuration &&
					Pause == other.Pause &&
					BurstStimulationOn == other.BurstStimulationOn &&
					BurstPulseCount == other.BurstPulseCount &&
					InterBurstIntervalDuration == other.InterBurstIntervalDuration &&
					Enabled == other.Enabled;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Mixes the same nine properties that Equals compares, so equal instances hash alike. The
		/// multiplications wrap instead of throwing under C#'s default unchecked arithmetic. Every
		/// property is mutable, so an instance changed after being placed in a hashed collection is
		/// no longer found there.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = -1166639230;
			hashCode = hashCode * -1521134295 + Duration.GetHashCode();
			hashCode = hashCode * -1521134295 + Amplitude.GetHashCode();
			hashCode = hashCode * -1521134295 + StartOffsetDuration.GetHashCode();
			hashCode = hashCode * -1521134295 + Pause.GetHashCode();
			hashCode = hashCode * -1521134295 + BurstStimulationOn.GetHashCode();
			hashCode = hashCode * -1521134295 + BurstPulseCount.GetHashCode();
			hashCode = hashCode * -1521134295 + InterBurstIntervalDuration.GetHashCode();
			hashCode = hashCode * -1521134295 + Enabled.GetHashCode();
			hashCode = hashCode * -1521134295 + Led.GetHashCode();
			return hashCode;
		}

		/// <summary>
		/// In burst mode, with BurstPulseCount 10, Duration 2, Pause 5, InterBurstIntervalDuration
		/// 100 and StartOffsetDuration 3, the result is 20 + 45 + 100 + 3 = 168. Without bursts it
		/// is one pulse plus one pause plus the offset: 2 + 5 + 3 = 10. Multiplying the int count
		/// by a long Duration is done in long arithmetic.
		/// </summary>
		public long GetTotalDurationUntilFirstRepeat()
		{
			if (BurstStimulationOn)
				return BurstPulseCount * Duration + (BurstPulseCount - 1) * Pause + InterBurstIntervalDuration + StartOffsetDuration;
			else
				return Duration + Pause + StartOffsetDuration;
		}

		/// <summary>
		/// Read matches elements by name, so their order here does not matter to it. The Version
		/// attribute is written but never checked by Read.
		/// </summary>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteElementString("Led", Led.ToString());
			writer.WriteElementString("Amplitude", Amplitude.ToString());
			writer.WriteElementString("Duration", Duration.ToString());
			writer.WriteElementString("Pause", Pause.ToString());
			writer.WriteElementString("StartOffsetDuration", StartOffsetDuration.ToString());
			writer.WriteElementString("Enabled", Enabled.ToString());
			writer.WriteElementString("BurstStimulationOn", BurstStimulationOn.ToString());
			writer.WriteElementString("BurstPulseCount", BurstPulseCount.ToString());
			writer.WriteElementString("InterBurstIntervalDuration", InterBurstIntervalDuration.ToString());
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			reader.IsStartElement();

			if (name != reader.Name)
				throw new FieldAccessException("Cannot read LedStimulusLedDefinition from settings file.");

			// The loop ends at this element's own end tag, and the reader is left there for the
			// caller.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
					break;

				// Empty elements are skipped and keep the current value, and unknown element names
				// are ignored.
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if (reader.Name == "Led")
						Led = InfoLed.IDFromString(reader.ReadString());
					else if (reader.Name == "Amplitude")
						Amplitude = Int64.Parse(reader.ReadString());
					else if (reader.Name == "Duration")
						Duration = Int64.Parse(reader.ReadString());
					else if (reader.Name == "Pause")
						Pause = Int64.Parse(reader.ReadString());
					else if (reader.Name == "StartOffsetDuration")
						StartOffsetDuration = Int64.Parse(reader.ReadString());
					else if (reader.Name == "Enabled")
						Enabled = Boolean.Parse(reader.ReadString());

					else if (reader.Name == "BurstStimulationOn")
						BurstStimulationOn = Boolean.Parse(reader.ReadString());
					else if (reader.Name == "BurstPulseCount")
						BurstPulseCount = Int32.Parse(reader.ReadString());
					else if (reader.Name == "InterBurstIntervalDuration")
						InterBurstIntervalDuration = Int64.Parse(reader.ReadString());
				}
			}
		}
	}
}
