/*
 * Holds an LED stimulation setup as two dictionaries keyed by LED ID: one pulse definition per
 * LED, and one set of well IDs per LED that says which wells that LED drives. Initialize and Copy
 * give both dictionaries the same LED keys. Read fills them separately from the Stimuli and
 * ActiveWells sections, so after reading a file the two key sets match only if the file's do.
 * Write and Read pass each LED's pulse parameters on to LedStimulusLedDefinition's own Write and
 * Read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GalmeNex;

namespace Branelor.Multiwell.Settings.Stimulator
{
	public class LedStimulusDefinition : ILedStimulusDefinition
	{
		// Version history:
		// 1: First and only version
		private const int writeVersion = 1;
		private const string name="LedStimulusDefinition";

		/// <summary>
		/// Internal representation of the LED definitions.
		/// Managed by Intialize(), AssignWells() and Clear()
		/// Now read only, but kept as public for compatibility with some existing code
		/// </summary>
		public Dictionary<int, LedStimulusLedDefinition> Stimuli { get; }

		/// <summary>
		/// Defines which wells are active for each led.
		/// Is managed by Initialize(), AssignWells() and Clear()
		/// Now read only, but kept as public for compatibility with some existing code
		/// </summary>
		public Dictionary<int, HashSet<int>> ActiveWells { get; }

		public LedStimulusDefinition()
		{
			Stimuli = new Dictionary<int, LedStimulusLedDefinition>();
			ActiveWells = new Dictionary<int, HashSet<int>>();
		}

		/// <summary>
		/// Starts from empty, so LEDs from an earlier setup do not survive. A LED listed twice
		/// makes Dictionary.Add throw ArgumentException, and the LEDs before it stay added.
		/// </summary>
		public void Initialize(List<int> leds)
		{
			Clear();
			foreach (int led in leds)
			{
				Stimuli.Add(led, new LedStimulusLedDefinition(led));
				ActiveWells.Add(led, new HashSet<int>());
			}
		}

		public bool IsLedActiveForWell(int wellID, int led)
		{
			if (!ActiveWells.ContainsKey(led))
				return false;

			return ActiveWells[led].Contains(wellID);
		}

		/// <summary>
		/// Deferred query: it reads Stimuli when enumerated, not when called, so it sees later
		/// changes, and changing Stimuli during the enumeration throws.
		/// </summary>
		public IEnumerable<int> GetEnabledLeds()
		{
			return from x in Stimuli where x.Value.Enabled select x.Key;
		}

		public IEnumerable<int> GetDisabledLeds()
		{
			return from x in Stimuli where !x.Value.Enabled select x.Key;
		}

		public ISingleLedPulse GetLedPulseDefinition(int led)
		{
			if (Stimuli.ContainsKey(led))
				return Stimuli[led];

			return null;
		}

		/// <summary>
		/// True if any LED's well set contains the well, and false when no LEDs are set up.
		/// </summary>
		public bool IsWellActive(int wellID)
		{
			return ActiveWells.Values.Any(x => x.Contains(wellID));
		}

		public void Clear()
		{
			Stimuli.Clear();
			ActiveWells.Clear();
		}

		public void Copy(LedStimulusDefinition source)
		{
			// Initialize gives every source key an empty well set. Each pulse definition is then
			// replaced by a fresh copy, so later edits to one object do not reach the other.
			Initialize(source.Stimuli.Keys.ToList());
			foreach (int led in source.Stimuli.Keys)
			{
				var newObj = new LedStimulusLedDefinition(led);
				newObj.Copy(source.Stimuli[led]);
				Stimuli[led] = newObj;
			}

			foreach (int led in source.ActiveWells.Keys)
			{
				//Get rid of the reference to the original HashSet...
				ActiveWells[led] = new HashSet<int>(source.ActiveWells[led]);
			}

		}
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());

			writer.WriteStartElement("Stimuli");
			// A section with no children is closed by WriteEndElement as an empty element. Read
			// skips it through its IsEmptyElement check, so zero LEDs read back as empty
			// dictionaries.
			writer.WriteAttributeString("Count", Stimuli.Count.ToString());
			foreach (LedStimulusLedDefinition stim in Stimuli.Values)
			{
				stim.Write(writer);
			}
			writer.WriteEndElement();
			
			writer.WriteStartElement("ActiveWells");
			writer.WriteAttributeString("Count", ActiveWells.Count.ToString());

			foreach (int led in ActiveWells.Keys)
			{
				writer.WriteStartElement("ActiveWellsPerLed");
				writer.WriteAttributeString("Led", led.ToString());
				writer.WriteAttributeString("Count", ActiveWells[led].Count.ToString());

				// Wells are written in ascending order, so the output does not depend on HashSet
				// iteration order.
				foreach (int well in ActiveWells[led].OrderBy(x => x))
				{
					writer.WriteElementString("WellID",well.ToString());
				}
				
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			Clear();
			reader.IsStartElement();

			if (name != reader.Name)
				throw new FieldAccessException("Cannot read LedStimulusDefinition from settings file.");

			while (reader.Read())
			{
				// Exit, if end of node
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
					break;

				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if (reader.Name == "ActiveWells")
					{
						int leds = Int32.Parse(reader.GetAttribute("Count"));

						// Each pass consumes one ActiveWellsPerLed element. It stops at that
						// element's end tag or, for an element with no wells, at the element
						// itself.
						for (int i = 0; i < leds; i++)
						{
							// ActiveWellsPerLed
							reader.IsStartElement();

							int currentLed = -1;
							while (reader.Read())
							{
								if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ActiveWellsPerLed")
									break;

								if (reader.NodeType == XmlNodeType.Element && reader.Name == "ActiveWellsPerLed")
								{
									// A LED that appears twice makes Add throw. An empty
									// ActiveWellsPerLed element ends the pass with that LED
									// holding no wells.
									currentLed = InfoLed.IDFromString(reader.GetAttribute("Led"));
									ActiveWells.Add(currentLed, new HashSet<int>());
									if (reader.IsEmptyElement)
										break;
								}

								if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "WellID")
								{
									int wellID = Int32.Parse(reader.ReadString());
									ActiveWells[currentLed].Add(wellID);
								}
							}
						}
					}// ActiveWells

					else if (reader.Name == "Stimuli")
					{
						int stimuli = Int32.Parse(reader.GetAttribute("Count"));
						reader.Read();

						for (int i = 0; i < stimuli; i++)
						{
							// Created with -1 as the LED ID, which Read replaces from the Led
							// element. Add throws if two definitions carry the same LED.
							LedStimulusLedDefinition stimulus = new LedStimulusLedDefinition(-1);
							stimulus.Read(reader);
							Stimuli.Add(stimulus.Led, stimulus);
						}
					}
				}
			}
		}
	}
}
