/*
 * Holds an experiment's results as a map from compound ID to ResultsCompound, and maps each
 * analysis parameter to the result input that produces it. Every compound added or read is
 * subscribed to, so its results-changed and selected-channel-changed events are raised again from
 * this object. Write and Read round-trip the tree as a Results element wrapping a Compounds
 * element whose Count attribute tells Read how many compounds follow. Read clears and detaches the
 * current compounds before loading, and Clear does the same teardown under the compoundAccess lock
 * that AddCompound also takes.
 */
namespace Branelor.Multiwell.Results
{
	using System;
	using System.Collections.Generic;
	using System.Xml;

	using Branelor.CardioTools;
	using Branelor.NeuroTools;
	using Branelor.Multiwell.Utilities;

	/// <summary>
	/// A top level class to hold results of an experiment, possibly with different compounds, wells, segments,
	/// and channel results.
	/// </summary>
	public class Results : BaseResults
	{
		/// <summary>
		/// Written as the Version attribute; Read parses that attribute but branches on nothing
		/// from it.
		/// </summary>
		const int writeVersion = 1;
		/// <summary>
		/// Root element name, checked by Read to find the start and the end of a Results element.
		/// </summary>
		const string name = "Results";

		/// <summary>
		/// Placeholder ID given to compounds created during Read, before their own Read sets the
		/// real CompoundID used as the dictionary key.
		/// </summary>
		public const int UnassignedCompoundID = -1;
		public Dictionary<int, ResultsCompound> Compounds { get; }

		/// <summary>
		/// Lock object shared by AddCompound and Clear, so adding and tearing down compounds do not
		/// interleave.
		/// </summary>
		object compoundAccess = new object();

		/// <summary>
		/// Values are numbered in declaration order from 0, so inserting a member shifts the
		/// numeric value of every member after it.
		/// </summary>
		public enum enParameter
		{
			NaPeakMaximumAmplitude = 0,
			NaPeakMinimumAmplitude,
			NaPeakSlope,
			NaPeakSlopeAtAmplitude,
			NaPeakToPeak,
			RRInterval,
			FPDuration,
			TAmplitude,
			PropagationPathLatency,
			ConductionVelocity,
			PropagationPathDistance,
			SpikeCount,
			BurstSpikeCount,
			BurstSpikeFrequency,
			BurstDuration,
			BurstSpikePercentage,
			BurstCount,
			InterBurstInterval,
			SpikeRate,
			ActiveChannels,
			MinMaxDifference,
			NetworkBurstCount,
			NetworkBurstDuration,
			NetworkBurstSpikeCount,
			NetworkBurstSpikeFrequency,
			NetworkBurstSpikePercentage,
			InterNetworkBurstInterval,
		}

		/// <summary>
		/// Non well based results and parameters are for Cardio:
		///	 NaPeakMaximumAmplitude
		///	 NaPeakMinimumAmplitude
		///	 NaPeakSlope
		///	 NaPeakSlopeAtAmplitude
		///	 NaPeakToPeak
		///	 RRInterval
		///	 FPDuration
		///	 TAmplitude
		///	 PropagationPathLatency
		///	 PropagationPathDistance
		///	For Neuro: 
		///	 SpikeCount 
		///	 BurstSpikeCount 
		///	 BurstSpikeFrequency
		///	 BurstDuration 
		///	 BurstSpikePercentage 
		///	 BurstCount 
		///	 InterBurstInterval 
		///	 SpikeRate
		///	 ActiveChannels
		/// 
		/// Well based results and parameters are:
		///	 ConductionVelocity
		///	For MinMax:
		///	 MinMaxDifference
		///	For NetworkBurst
		///	 NetworkBurstCount
		///	 NetworkBurstDuration
		///	 NetworkBurstSpikeCount
		///	 NetworkBurstSpikeFrequency
		///	 NetworkBurstSpikePercentage
		///	 InterNetworkBurstInterval
		/// </summary>
		public static bool IsWellBasedResult(enParameter param)
		{
			// Exactly eight parameters return true; any other value, including one outside the
			// enum, falls through to false.
			switch (param)
			{
				case enParameter.MinMaxDifference:
				case enParameter.NetworkBurstCount:
				case enParameter.NetworkBurstDuration:
				case enParameter.NetworkBurstSpikeCount:
				case enParameter.NetworkBurstSpikePercentage:
				case enParameter.NetworkBurstSpikeFrequency:
				case enParameter.InterNetworkBurstInterval:
				case enParameter.ConductionVelocity:
					return true;
				default:
					break;
			}
			return false;
		}

		public enum enResultsInput
		{
			NaPeak = 0,
			NaPeaks2D,
			RRInterval,
			QTInterval,
			SpikeCount,
			Average,
			SpikeCutouts,
			Burst,
			ActiveChannels,
			MinMax,
			NetworkBurst,
			PSTH,
		}

		/// <summary>
		/// Maps each parameter to the analysis input it is computed from, e.g. ConductionVelocity
		/// goes to NaPeaks2D and SpikeRate to SpikeCount; several enResultsInput members are never
		/// returned here.
		/// </summary>
		public static enResultsInput GetResultsInput(enParameter parameter)
		{
			switch (parameter)
			{
				case enParameter.NaPeakMaximumAmplitude:
				case enParameter.NaPeakMinimumAmplitude:
				case enParameter.NaPeakSlope:
				case enParameter.NaPeakSlopeAtAmplitude:
				case enParameter.NaPeakToPeak:
				case enParameter.RRInterval:
					return enResultsInput.NaPeak;
				case enParameter.FPDuration:
				case enParameter.TAmplitude:
					return enResultsInput.QTInterval;
				case enParameter.PropagationPathLatency:
				case enParameter.ConductionVelocity:
				case enParameter.PropagationPathDistance:
					return enResultsInput.NaPeaks2D;
				case enParameter.SpikeCount:
				case enParameter.SpikeRate:
					return enResultsInput.SpikeCount;
				case enParameter.BurstSpikeCount:
				case enParameter.BurstSpikeFrequency:
				case enParameter.BurstDuration:
				case enParameter.BurstSpikePercentage:
				case enParameter.BurstCount:
				case enParameter.InterBurstInterval:
					return enResultsInput.Burst;
				case enParameter.ActiveChannels:
					return enResultsInput.ActiveChannels;
				case enParameter.MinMaxDifference:
					return enResultsInput.MinMax;
				case enParameter.NetworkBurstCount:
				case enParameter.NetworkBurstDuration:
				case enParameter.NetworkBurstSpikeCount:
				case enParameter.NetworkBurstSpikeFrequency:
				case enParameter.NetworkBurstSpikePercentage:
				case enParameter.InterNetworkBurstInterval:
					return enResultsInput.NetworkBurst;
				default:
					// Reached only for a value not named in enParameter, such as a cast integer.
					throw new ArgumentOutOfRangeException("parameter", parameter, null);
			}
		}

		public Results()
		{
			Compounds = new Dictionary<int, ResultsCompound>();
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if a compound with this ID already exists,
		/// leaving the existing compound and its subscriptions unchanged.
		/// </summary>
		public void AddCompound(int id, int signalExponent)
		{
			Compounds.ContainsKey(id);

			lock (compoundAccess)
			{
				Compounds.Add(id, new ResultsCompound(id, signalExponent));
				// These subscriptions make compound-level events bubble up through this object;
				// Clear removes them again.
				Compounds[id].EvtResultsChanged += OnCompoundResultsChanged;
				Compounds[id].EvtSelectedChannelChanged += OnCompoundSelectedChannelChanged;
			}
		}

		public event EventHandler<ResultsCompound.SelectedChannelChangedEventArgs> EvtSelectedChannelChanged;

		void OnCompoundSelectedChannelChanged(object sender, ResultsCompound.SelectedChannelChangedEventArgs e)
		{
			EvtSelectedChannelChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Forwards the compound's arguments unchanged through the base class signalling.
		/// </summary>
		void OnCompoundResultsChanged(object sender, ResultsChangedEventArgs e)
		{
			SignalResultsChanged(e);
		}

		/// <summary>
		/// Each compound is cleared and unsubscribed before the dictionary is emptied, so discarded
		/// compounds no longer raise events through this object.
		/// </summary>
		public void Clear()
		{
			lock (compoundAccess)
			{
				foreach (var c in Compounds.Values)
				{
					c.Clear();
					c.EvtResultsChanged -= OnCompoundResultsChanged;
					c.EvtSelectedChannelChanged -= OnCompoundSelectedChannelChanged;
				}
				Compounds.Clear();
			}
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteStartElement("Compounds");
			// Read uses this count to decide how many compound elements to load, so it must match
			// the compounds written below.
			writer.WriteAttributeString("Count", Compounds.Count.ToString());
			foreach (var compound in Compounds.Values)
			{
				compound.Write(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			// The first node read must be the Results start element, otherwise
			// FieldAccessException is thrown before anything is cleared.
			reader.Read();
			reader.IsStartElement();
			if (name == reader.Name)
			{
				int.Parse(reader.GetAttribute("Version"));
			}
			else
			{
				throw new FieldAccessException("Cannot read Results from results file.");
			}
			// Existing compounds are cleared and detached only after the root element has been
			// validated.
			Clear();
			while (reader.Read())
			{
				// Stops at this Results end tag, so a reader positioned inside a larger document
				// is not run past it.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
				{
					break;
				}
				// A self-closing Compounds element is skipped, leaving the object with no
				// compounds.
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "Compounds" == reader.Name)
				{
					var count = int.Parse(reader.GetAttribute("Count"));
					for (var idx = 0; idx < count; idx++)
					{
						// Each iteration hands the shared reader to one new compound, and the
						// compound is keyed by the CompoundID its Read produces rather than by
						// this placeholder.
						var compound = new ResultsCompound(UnassignedCompoundID, -9);
						compound.Read(reader);
						compound.EvtResultsChanged += OnCompoundResultsChanged;
						compound.EvtSelectedChannelChanged += OnCompoundSelectedChannelChanged;
						Compounds.Add(compound.CompoundID, compound);
					}
				}
			}
		}

		#region Contains

		/// <summary>
		/// The overloads below check this first; the &amp;&amp; short-circuit keeps the dictionary
		/// indexer from throwing KeyNotFoundException for an unknown compound.
		/// </summary>
		public bool Contains(int compoundID)
		{
			return Compounds.ContainsKey(compoundID);
		}

		public bool Contains(int compoundID, string dose, WellIdentifier wellID, int segmentID, int chID)
		{
			return Contains(compoundID) && Compounds[compoundID].Contains(dose, wellID, segmentID, chID);
		}

		public bool Contains(int compoundID, string dose, WellIdentifier wellID)
		{
			return Contains(compoundID) && Compounds[compoundID].Contains(dose, wellID);
		}

		public bool Contains(int compoundID, string dose)
		{
			return Contains(compoundID) && Compounds[compoundID].Contains(dose);
		}

		public bool Contains(int compoundID, WellIdentifier wellID)
		{
			return Contains(compoundID) && Compounds[compoundID].Contains(wellID);
		}

		#endregion Contains
	}
}
