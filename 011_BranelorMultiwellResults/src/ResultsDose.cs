/*
 * Holds one dose of a compound as a map of wells, each a cardio or neuro well chosen by the
 * application mode the dose was last given. A dose-level aggregator follows the wells: each well
 * aggregator's mean-changed event pushes that well's value into it, and the selected channel lists
 * decide which wells it counts. Well result and reset events are raised again from this object,
 * and baseline values, merges with another dose and per-well cardio or neuro results pass through
 * to the wells. Read and Write round-trip the dose as XML, with Read rebuilding the aggregator
 * from the stored Dose text before it registers wells.
 */
namespace Branelor.Multiwell.Results
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Xml;

	using Branelor.CardioTools;
	using Branelor.NeuroTools;
	using Branelor.Multiwell.Utilities;
	using GalmeNex;

	public class ResultsDose : BaseResults
	{
		const int writeVersion = 1;
		const string name =  "ResultsDose";

		/// <summary>
		/// Written by name into the Application attribute and parsed back by name in Read, so
		/// renaming a member breaks reading files already written.
		/// </summary>
		enum enApplication
		{
			 Cardio = 0,
			 Neuro = 1,
			 Unknown,
		}
		
		public string Dose { get; private set; }

		public int CompoundID { get; }
		public ResultsCompound ParentCompound { get; }
		public Dictionary<WellIdentifier, ResultsWell> Wells { get; }
		/// <summary>
		/// Set by the last AddCardioWell or AddNeuroWell call, or by Read; Merge uses it to pick
		/// the kind of well to create, with anything other than Cardio giving a neuro well.
		/// </summary>
		enApplication application = enApplication.Unknown;
		DoseResultAggregator aggregator;
		int signalExponent = -12;

		internal ResultsDose(int compoundID, string dose, int exponent, ResultsCompound parent)
		{
			Wells = new Dictionary<WellIdentifier, ResultsWell>();
			CompoundID = compoundID;
			Dose = dose;
			// The aggregator is addressed by the dose string; Read replaces it whenever it loads a
			// new Dose value.
			aggregator = new DoseResultAggregator(new DoseResultAddress(Dose));
			signalExponent = exponent;
			ParentCompound = parent;
		}

		public void AddCardioWell(Guid experiment, int id, InfoWell infoWell)
		{
			application = enApplication.Cardio;
			var wellID = new WellIdentifier(experiment, id);
			ContainsWell(experiment, id);
			var well = new ResultsWellCardio(wellID, signalExponent, this);
			well.WellInfo = infoWell;
			// Dictionary.Add throws ArgumentException if this experiment and well ID pair is
			// already present.
			Wells.Add(wellID, well);
			well.EvtResultsChanged += OnWellResultsChanged;
			well.EvtResultsReset += OnWellResultsReset;
			// Each well aggregator's mean changes are routed to OnAggregatorMeanChanged to update
			// the dose aggregator.
			well.Aggregator.EvtMeanChanged += OnAggregatorMeanChanged;
		}

		void OnWellResultsReset(object sender, EventArgs e)
		{
			SignalResultsReset();
		}

		void OnAggregatorMeanChanged(object sender, WellResultAggregator.MeanChangedEventArgs e)
		{
			// A well with no selected channels does not feed the dose aggregator; an unknown well
			// ID throws KeyNotFoundException from the indexer.
			if (Wells[e.ResultAddress.WellID].SelectedChannelsIndex.Count > 0)
			{
				aggregator.SetWellResult(e.Parameter, Wells[e.ResultAddress.WellID].Aggregator.Aggregated[e.Parameter], e.ForceClear);
			}
		}

		public void AddNeuroWell(Guid experiment, int id, InfoWell infoWell)
		{
			application = enApplication.Neuro;
			var wellID = new WellIdentifier(experiment, id);
			ContainsWell(experiment, id);
			var well = new ResultsWellNeuro(wellID, signalExponent, this);
			well.WellInfo = infoWell;
			well.EvtResultsChanged += OnWellResultsChanged;
			well.EvtResultsReset += OnWellResultsReset;
			well.Aggregator.EvtMeanChanged += OnAggregatorMeanChanged;
			Wells.Add(wellID, well);
		}

		void OnWellResultsChanged(object sender, ResultsChangedEventArgs e)
		{
			SignalResultsChanged(e);
		}

		bool ContainsWell(Guid experiment, int wellID)
		{
			return Wells.ContainsKey(new WellIdentifier(experiment, wellID));
		}

		internal void SetResultChannelsForWell(WellIdentifier wellID, List<int> chIDs)
		{
			// An empty list removes the well from the dose aggregator, and any non-empty list adds
			// it; the well's own selection is updated after the aggregator in both cases.
			if (chIDs.Count == 0)
			{
				aggregator.Remove(new WellResultAddress(Dose, wellID));
			}
			else
			{
				aggregator.Add(new WellResultAddress(Dose, wellID));
			}
			Wells[wellID].SetSelectedChannels(chIDs);
		}

		internal void SetBaseLineDose(ResultsDose dose)
		{
			// Keys are copied to a list, so the loop walks a fixed snapshot of the baseline dose's
			// wells.
			foreach (var wellID in dose.Wells.Keys.ToList())
			{
				SetBaseLineDose(dose, wellID);
			}
		}

		internal void SetBaseLineDose(ResultsDose dose, WellIdentifier wellID)
		{
			foreach (var p in dose.aggregator.Aggregated.Keys.ToList())
			{
				// Parameters that this dose does not aggregate are ignored; if the baseline raw
				// mean is, say, 2.0 it becomes this well's baseline, but a missing or 0.0 mean
				// removes the baseline instead.
				if (aggregator.Aggregated.ContainsKey(p) &&
					 dose.aggregator.Aggregated[p].RawMeans.ContainsKey(wellID) &&
					 dose.aggregator.Aggregated[p].RawMeans[wellID] != 0.0)
				{
					// assume, parameter value of dose already has been corrected with given base line.
					// so, base line value should be the uncorrected value of the dose result.
					double correctedBaseLineValue = dose.aggregator.Aggregated[p].RawMeans[wellID];
					aggregator.Aggregated[p].SetBaseLine(wellID, correctedBaseLineValue);
				}
				else if (aggregator.Aggregated.ContainsKey(p))
				{
					aggregator.Aggregated[p].RemoveBaseLine(wellID);
				}
			}
		}

		internal DoseResponseResult GetDoseResponse(Results.enParameter param)
		{
			// A copy, so readers on other threads (the dose-response display) can walk its
			// dictionaries while the analysis changes the dose's own result.
			var copy = new DoseResponseResult(aggregator.Address, param);
			// Throws KeyNotFoundException if the aggregator holds no result for this parameter.
			copy.Copy(aggregator.Aggregated[param]);
			return copy;
		}

		internal void Merge(ResultsDose dose)
		{
			foreach (var wellID in dose.Wells.Keys)
			{
				if (Wells.ContainsKey(wellID))
				{
					// As soon as one incoming well ID already exists here, the method returns:
					// later wells are not added, the aggregators are not merged and no reset is
					// signalled.
					return;
				}
				if (application == enApplication.Cardio)
				{
					AddCardioWell(wellID.ExperimentGuid, wellID.ID, dose.Wells[wellID].WellInfo);
				}
				else
				{
					AddNeuroWell(wellID.ExperimentGuid, wellID.ID, dose.Wells[wellID].WellInfo);
				}
				Wells[wellID].Copy(dose.Wells[wellID]);
				// The well is taken out of the source dose's aggregator before the aggregators are
				// merged below.
				dose.aggregator.Remove(new WellResultAddress(dose.Dose, wellID));
				// The copied channel selection is applied to the well directly, not through
				// SetResultChannelsForWell.
				Wells[wellID].SetSelectedChannels(dose.Wells[wellID].SelectedChannelsIndex.ToList());
				Wells[wellID].EvtResultsChanged -= dose.OnWellResultsChanged;
				Wells[wellID].EvtResultsReset -= dose.OnWellResultsReset;
				Wells[wellID].Aggregator.EvtMeanChanged -= dose.OnAggregatorMeanChanged;
			}
			// Runs only after every incoming well has been added.
			aggregator.Merge(dose.aggregator);
			SignalResultsReset();
		}

		internal void Clear()
		{
			foreach (var w in Wells.Values)
			{
				w.Clear();
				w.EvtResultsChanged -= OnWellResultsChanged;
				w.EvtResultsReset -= OnWellResultsReset;
				w.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged;
			}
			Wells.Clear();
			aggregator.Clear();
			// Reset is signalled even when there were no wells to clear.
			SignalResultsReset();
		}

		/// <summary>
		/// Does nothing for an unknown well; otherwise it does the same teardown as Clear for this
		/// one well and then signals a reset.
		/// </summary>
		internal void RemoveWell(WellIdentifier wellID) {
			if (Wells.ContainsKey(wellID))
			{
				var w = Wells[wellID];
				w.Clear();
				w.EvtResultsChanged -= OnWellResultsChanged;
				w.EvtResultsReset -= OnWellResultsReset;
				w.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged;
				aggregator.Remove(new WellResultAddress(Dose, wellID));
				Wells.Remove(wellID);
				SignalResultsReset();
			}
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteAttributeString("Application", application.ToString());
			// Dose is written before Wells, which Read depends on: reading Dose rebuilds the
			// aggregator, so wells registered before it would be lost.
			writer.WriteElementString("Dose", Dose);
			writer.WriteStartElement("Wells");
			writer.WriteAttributeString("Count", Wells.Count.ToString());
			foreach (var well in Wells)
			{
				well.Value.Write(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public void Write(XmlWriter writer, List<WellIdentifier> wellIDs)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteAttributeString("Application", application.ToString());
			writer.WriteElementString("Dose", Dose);
			writer.WriteStartElement("Wells");
			// Intersect drops requested IDs that are not in this dose and repeated IDs, e.g.
			// requesting A, B, A from wells A and C writes only A with Count 1.
			var subset = wellIDs.Intersect(Wells.Keys).ToList();
			writer.WriteAttributeString("Count", subset.Count.ToString());
			foreach (var wellID in subset)
			{
				Wells[wellID].Write(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public HashSet<Results.enResultsInput> Read(XmlReader reader)
		{
			var inputs = new HashSet<Results.enResultsInput>();
			reader.Read();
			reader.IsStartElement();
			if (name == reader.Name)
			{
				int.Parse(reader.GetAttribute("Version"));
				// Enum.Parse throws for a missing attribute or an unknown name, before the current
				// wells are cleared.
				application = (enApplication)Enum.Parse(typeof(enApplication), reader.GetAttribute("Application"));
			}
			else
			{
				throw new FieldAccessException("Cannot read Dose results from results file.");
			}
			Clear();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if ("Dose" == reader.Name)
					{
						Dose = reader.ReadString();
						// A fresh aggregator for the loaded dose string; any wells registered with
						// the previous one are not carried over.
						aggregator = new DoseResultAggregator(new DoseResultAddress(Dose));
					}
					else if ("Wells" == reader.Name)
					{
						var count = int.Parse(reader.GetAttribute("Count"));
						for (var idx = 0; idx < count; idx++)
						{
							// With application Unknown neither branch runs, so the Count elements
							// are not read as wells.
							if (application == enApplication.Cardio)
							{
								// The placeholder identifier is replaced by well.Read, and the
								// well is stored under the ID it reports after reading.
								var well = new ResultsWellCardio(new WellIdentifier(Guid.Empty, 0), signalExponent, this);
								well.EvtResultsChanged += OnWellResultsChanged;
								well.EvtResultsReset += OnWellResultsReset;
								var wellInputs = well.Read(reader);
								// Collects every input kind found in any well, so the caller
								// learns which analyses the file holds.
								inputs.UnionWith(wellInputs);
								Wells.Add(well.ID, well);
								well.Aggregator.EvtMeanChanged += OnAggregatorMeanChanged;
								// Registering the well in the dose aggregator comes after it is
								// stored and subscribed, since this call indexes Wells by the
								// well's ID.
								SetResultChannelsForWell(well.ID, well.SelectedChannelsIndex.ToList());
							}
							else if (application == enApplication.Neuro)
							{
								var well = new ResultsWellNeuro(new WellIdentifier(Guid.Empty, 0), signalExponent, this);
								well.EvtResultsChanged += OnWellResultsChanged;
								well.EvtResultsReset += OnWellResultsReset;
								var wellInputs = well.Read(reader);
								inputs.UnionWith(wellInputs);
								Wells.Add(well.ID, well);
								well.Aggregator.EvtMeanChanged += OnAggregatorMeanChanged;
								SetResultChannelsForWell(well.ID, well.SelectedChannelsIndex.ToList());
							}
						}
					}
				}
			}
			SignalResultsReset();
			return inputs;
		}

		internal void ResetQTInterval(WellIdentifier wellID)
		{
			// Only this reset checks that the well exists; the pass-through methods below throw
			// KeyNotFoundException for an unknown well.
			if (Wells.ContainsKey(wellID))
			{
				// The as cast makes cardio-only operations do nothing on a neuro well; the neuro
				// methods below likewise do nothing on a cardio well.
				var wellCardio = Wells[wellID] as ResultsWellCardio;
				wellCardio?.ResetQTInterval();
			}
		}

		internal void RemoveQTIntervalFromAnalysis(WellIdentifier wellID)
		{
			var wellCardio = Wells[wellID] as ResultsWellCardio;
			wellCardio?.RemoveQTIntervalFromAnalysis();
		}

		internal void ResetMinMax(WellIdentifier wellID)
		{
			var wellCardio = Wells[wellID] as ResultsWellCardio;
			wellCardio?.ResetMinMax();
		}

		internal void RemoveMinMaxFromAnalysis(WellIdentifier wellID)
		{
			var wellCardio = Wells[wellID] as ResultsWellCardio;
			wellCardio?.RemoveMinMaxFromAnalysis();
		}

		internal void SetNaPeaks(ChannelResultAddress address, List<NaPeak> peaks, enHBTimeStampType timeStampType)
		{
			var wellCardio = Wells[address.WellID] as ResultsWellCardio;
			wellCardio?.SetNaPeaks(address, peaks, timeStampType);
		}

		internal void SetBursts(ChannelResultAddress address, List<Burst> bursts)
		{
			var wellNeuro = Wells[address.WellID] as ResultsWellNeuro;
			wellNeuro?.SetBursts(address, bursts);
		}

		internal void SetSpikeTimeStamps(ChannelResultAddress address, List<long> timeStamps)
		{
			var wellNeuro = Wells[address.WellID] as ResultsWellNeuro;
			wellNeuro?.SetSpikeTimeStamps(address, timeStamps);
		}

		internal void SetNetworkBursts(SegmentResultAddress address, List<NetworkBurst> networkBursts)
		{
			var wellNeuro = Wells[address.WellID] as ResultsWellNeuro;
			wellNeuro?.SetNetworkBursts(address, networkBursts);
		}

		public void SetWellActive(WellIdentifier wellID, bool active)
		{
			// Throws KeyNotFoundException for a well not in this dose, as IsWellActive does.
			Wells[wellID].IsActive = active;
		}

		public bool IsWellActive(WellIdentifier wellID)
		{
			return Wells[wellID].IsActive;
		}

		/// <summary>
		/// Moves the reader forward to the first non-empty ResultsDose start element and returns
		/// the Count of the first non-empty Wells element inside it.
		/// </summary>
		public static int ReadWellCount(XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == name)
				{
					break;
				}
			}
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "Wells" == reader.Name)
				{
					return int.Parse(reader.GetAttribute("Count"));
				}
			}
			// Returned when no ResultsDose start element or no non-empty Wells element is found
			// before the dose's end tag; the reader is left where scanning stopped.
			return 0;
		}
	}
}
