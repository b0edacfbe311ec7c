/*
 * Describes the stimulator settings for one experiment phase: whether it is enabled, its timing
 * mode, and a start offset and duration. The phase and its display name are set at construction.
 * Copy transfers only the four editable settings, while Read, Equals and GetHashCode also cover
 * phase and name. Write and Read store all six values in XML, with enums saved by member name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings.Stimulator
{
	public class StimulatorPhaseTiming
	{
		// Version history:
		// 1: First and only version
		private const string name = "StimulatorPhaseTiming";
		private const int writeVersion = 1;

		public StimulatorTiming.enStimulatorExperimentPhase ExperimentPhase { get; private set; }
		public string ExperimentPhaseName { get; private set; }

		public bool Enabled { get; set; }
		public StimulatorTiming.enStimulatorTiming Timing { get; set; }

		public long StartOffset { get; set; }
		public long Duration { get; set; }

		/// <summary>
		/// Enabled, Timing, StartOffset and Duration keep their type defaults (false, enum value 0,
		/// 0, 0) until they are set or read.
		/// </summary>
		public StimulatorPhaseTiming(StimulatorTiming.enStimulatorExperimentPhase phase, string phaseName)
		{
			ExperimentPhase = phase;
			ExperimentPhaseName = phaseName;
		}

		/// <summary>
		/// Phase and name stay those of the target, so a copy between objects of different phases
		/// is still unequal under Equals.
		/// </summary>
		public void Copy(StimulatorPhaseTiming source)
		{
			Enabled = source.Enabled;
			Timing = source.Timing;
			Duration = source.Duration;
			StartOffset = source.StartOffset;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteElementString("ExperimentPhase", ExperimentPhase.ToString());
			writer.WriteElementString("ExperimentPhaseName", ExperimentPhaseName);
			writer.WriteElementString("Enabled", Enabled.ToString());
			writer.WriteElementString("Timing", Timing.ToString());
			writer.WriteElementString("Duration", Duration.ToString());
			writer.WriteElementString("StartOffset", StartOffset.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Unlike Copy, this overwrites phase and name when the XML holds them. Enum.Parse here is
		/// case-sensitive and throws ArgumentException on an unknown name. Missing or empty
		/// elements leave values unchanged.
		/// </summary>
		public void Read(XmlReader reader)
		{
			reader.IsStartElement();

			if (name != reader.Name)
				throw new FieldAccessException("Cannot read stimulator phase timing from settings file.");

			while (reader.Read())
			{
				// Exit, if end of node
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
					break;

				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if (reader.Name == "ExperimentPhase")
						ExperimentPhase = (StimulatorTiming.enStimulatorExperimentPhase)Enum.Parse(typeof(StimulatorTiming.enStimulatorExperimentPhase), reader.ReadString());
					else if (reader.Name == "ExperimentPhaseName")
						ExperimentPhaseName = reader.ReadString();
					else if (reader.Name == "Enabled")
						Enabled = Boolean.Parse(reader.ReadString());
					else if (reader.Name == "Timing")
						Timing = (StimulatorTiming.enStimulatorTiming)Enum.Parse(typeof(StimulatorTiming.enStimulatorTiming), reader.ReadString());
					else if (reader.Name == "Duration")
						Duration = Int64.Parse(reader.ReadString());
					else if (reader.Name == "StartOffset")
						StartOffset = Int64.Parse(reader.ReadString());
				}
			}
		}

		/// <summary>
		/// Compares all six properties. A null argument or one of another type gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			StimulatorPhaseTiming other = obj as StimulatorPhaseTiming;

			if (other != null)
			{
				return other.ExperimentPhase == ExperimentPhase &&
					other.ExperimentPhaseName == ExperimentPhaseName &&
					other.Enabled == Enabled &&
					other.Timing == Timing &&
					other.StartOffset == StartOffset &&
					other.Duration == Duration;
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			int hashCode = -892039879;
			hashCode = hashCode * -1521134295 + ExperimentPhase.GetHashCode();
			// EqualityComparer accepts a null name, which calling GetHashCode on the string itself
			// would not.
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ExperimentPhaseName);
			hashCode = hashCode * -1521134295 + Enabled.GetHashCode();
			hashCode = hashCode * -1521134295 + Timing.GetHashCode();
			hashCode = hashCode * -1521134295 + StartOffset.GetHashCode();
			hashCode = hashCode * -1521134295 + Duration.GetHashCode();
			return hashCode;
		}
	}
}
