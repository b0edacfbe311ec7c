using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings.Stimulator
{
	/// <summary>
	/// Stimulus and sync patterns taken from an imported file. Each pattern is a list of
	/// (amplitude, duration) pairs as written to XML.
	/// </summary>
	public class ImportedStimulusDefinition
	{
		// Version history:
		// 1: First and only version
		private const int writeVersion = 1;
		private const string name = "ImportedStimulusDefinition";

		/// <summary>
		/// The name of the imported file
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Is set if an Imported Stimulus file was correctly imported
		/// </summary>
		public bool IsValid { get; set; }

		/// <summary>
		/// Is used to define whether a distinct preperiod and repeatperiod are in use.
		/// Is also used to determine whether summary in the stimulus gui is updated
		/// </summary>
		public StimulatorSettings.enStimulationMode StimulationMode { get; set; }

		/// <summary>
		/// Stores the staring time of the present stimulation in the first tuple,
		/// Stores the duration of the current stimulation parameters in the second tuple,
		/// </summary>
		public List<(long, long)> Stimulus { get; set; }

		/// <summary>
		/// Stores the duration between stimulus repetition (temporary)
		/// </summary>
		public long RepeatPause { get; set; }

		/// <summary>
		/// Null means absent; an empty list still counts as present.
		/// </summary>
		public bool HasStimulusData { get => Stimulus != null; }
		public bool HasSync{ get=> Sync != null; }

		/// <summary>
		/// Stores the staring time of the present synchronization in the first tuple,
		/// Stores the duration of the current synchronization parameters in the second tuple,
		/// </summary>
		public List<(long, long)> Sync { get; set; }

		/// <summary>
		/// Flag whether any of the stimulation curves exceeds or falls behind the hardware amplitude limiting,
		/// thus is clipped down to the safe HW limit
		/// </summary>
		public bool HasClippedAmplitudes { get; set; }

		public ImportedStimulusDefinition()
		{
			IsValid = false;
		}

		/// <summary>
		/// Gets the number of channels within this stimulus
		/// </summary>
		/// <returns></returns>
		public int GetNumberOfChannels()
		{
			int numChannels = 0;
			if (HasStimulusData)
				numChannels++;
			if (HasSync)
				numChannels++;
			return numChannels;
		}

		public void Copy(ImportedStimulusDefinition source)
		{
			FileName = source.FileName;
			IsValid = source.IsValid;
			StimulationMode = source.StimulationMode;
			// Builds new lists so the copy does not share them with the source. A null source
			// pattern stays null.
			Stimulus = source.Stimulus?.Select(x => (x.Item1, x.Item2)).ToList();
			Sync = source.Sync?.Select(x => (x.Item1, x.Item2)).ToList();
			RepeatPause = source.RepeatPause;
			HasClippedAmplitudes = source.HasClippedAmplitudes;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());

			// Written as attributes so Read can decide whether to skip the body. Nothing but these
			// is written when IsValid is false.
			writer.WriteAttributeString("IsValid", IsValid.ToString());
			writer.WriteAttributeString("HasClippedAmplitudes", HasClippedAmplitudes.ToString());
			if (IsValid)
			{
				writer.WriteElementString("FileName", FileName);
				writer.WriteElementString("StimulationMode", StimulationMode.ToString());
				writer.WriteElementString("RepeatPause", RepeatPause.ToString());
				WritePattern(writer, "StimulusDefinition", Stimulus);
				WritePattern(writer, "SyncDefinition", Sync);
			}
			writer.WriteEndElement();
		}

		private void WritePattern(XmlWriter writer, string patternName, List<(long, long)> pattern)
		{
			// Sync is optional
			if (pattern != null)
			{
				writer.WriteStartElement(patternName);
				writer.WriteAttributeString("Count", pattern.Count.ToString());
				// Amplitudes and durations are stored as two parallel space-separated lists. Their
				// order must match, because ReadPattern pairs them by position.
				var data_0 = String.Join(" ", pattern.Select(x => x.Item1.ToString()));
				var data_1 = String.Join(" ", pattern.Select(x => x.Item2.ToString()));
				writer.WriteElementString("Amplitudes", data_0);
				writer.WriteElementString("Durations", data_1);
				writer.WriteEndElement();
			}
		}

		public void Read(XmlReader reader)
		{
			reader.IsStartElement();

			if (name != reader.Name)
				throw new FieldAccessException("Cannot read imported stimulus definition from settings file.");

			// Reset first so fields missing from the file do not keep values from an earlier load.
			Stimulus = null;
			Sync = null;
			FileName = "";
			IsValid = Boolean.Parse(reader.GetAttribute("IsValid"));
			HasClippedAmplitudes = Boolean.Parse(reader.GetAttribute("HasClippedAmplitudes"));
			// An invalid entry written as an empty element has no body or end tag to read.
			if (!IsValid && reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
					break;

				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if (reader.Name == "FileName")
						FileName = reader.ReadElementString();
					else if (reader.Name == "StimulationMode")
						StimulationMode = (StimulatorSettings.enStimulationMode)Enum.Parse(typeof(StimulatorSettings.enStimulationMode), reader.ReadElementString());
					else if (reader.Name == "RepeatPause")
						RepeatPause = Int64.Parse(reader.ReadElementString());
					else if (reader.Name == "StimulusDefinition")
						Stimulus = ReadPattern(reader);
					else if (reader.Name == "SyncDefinition")
						Sync = ReadPattern(reader);
				}
			}
		}

		/// <summary>
		/// Expects the reader on a pattern element with Amplitudes and Durations children, in that
		/// order.
		/// </summary>
		private List<(long, long)> ReadPattern(XmlReader reader)
		{
			int count = Int32.Parse(reader.GetAttribute("Count"));
			reader.Read();
			var amps = reader.ReadElementString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			reader.Read();
			// Enter data
			var durs = reader.ReadElementString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			// Both lists must hold exactly Count entries. An empty string gives no items,
			// so a pattern with Count 0 reads back as an empty list.
			if ((amps.Length != count) || (durs.Length != count))
				throw new FormatException("Amplitudes and Durations need to match the Count Attribute!");
			// Zip pairs the lists by position; a non-numeric item makes Int64.Parse throw.
			return amps.Zip(durs, (a, d) => (Int64.Parse(a), Int64.Parse(d))).ToList();
		}
	}
}
