/*
 * Keeps one online channel selector per well, keyed by WellIdentifier, and keeps each selector's
 * mode and duration in step with a shared ChannelSelectionSettings object. Spike cutouts and
 * timestamps for a well go to that well's selector, and data for a well without a selector is
 * dropped. Settings events push either a whole settings object or one changed property into the
 * matching selector, so AddSelector must run before a well's settings can reach it. Start re-arms
 * the selectors for a run, and IsFinished and SelectedChannel are then polled per well to read the
 * result.
 */
namespace Branelor.Multiwell.Neuro
{
	using Branelor.DataStream;
	using Branelor.Multiwell.Settings;
	using Branelor.Multiwell.Settings.Neuro;
	using Branelor.Multiwell.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using static Branelor.Multiwell.Settings.Neuro.NeuroOnlineChannelSelectionAlgorithmSettings;

	public class NeuroOnlineChannelSelection
	{
		public ChannelSelectionSettings Settings { get; }

		public NeuroOnlineChannelSelection()
		{
			ChannelSelectionAlgorithmSettingsFactory clsFactory = new ChannelSelectionAlgorithmSettingsFactory
				(MultiwellSettings.enApplication.Neuro, false);

			this.Settings = new ChannelSelectionSettings(clsFactory);
			// These subscriptions mirror every full reset and every per-well change in Settings
			// into the selectors for as long as this object lives.
			this.Settings.EvtReset += OnSettingsReset;
			this.Settings.EvtWellReset += OnSelectorSettingsChanged;
		}

		private Dictionary<WellIdentifier, NeuroOnlineChannelSelectionAlgorithm> channelSelectors
			= new Dictionary<WellIdentifier, NeuroOnlineChannelSelectionAlgorithm>();

		public void AddSpikeCutouts(WellIdentifier wellID, Dictionary<int, RawDataPacket<int>> packet)
		{
			if (this.channelSelectors.ContainsKey(wellID))
				this.channelSelectors[wellID].AddSpikeCutouts(packet);
		}

		public void AddSpikeTimestamps(WellIdentifier wellID, Dictionary<int, RawDataPacket<long>> packet)
		{
			if (this.channelSelectors.ContainsKey(wellID))
				this.channelSelectors[wellID].AddSpikeTimestamps(packet);
		}

		public void AddSelector(WellIdentifier id)
		{
			NeuroOnlineChannelSelectionAlgorithm newSelector = new NeuroOnlineChannelSelectionAlgorithm(id.ID);
			// Dictionary.Add throws ArgumentException if the well already has a selector, while
			// the settings entry is only created when missing, so settings already stored for the
			// well are kept and copied into the new selector.
			this.channelSelectors.Add(id, newSelector);
			this.Settings.AddIfMissing(id, new NeuroOnlineChannelSelectionAlgorithmSettings(id.ID));
			this.UpdateSelectorSettings(id, Settings.AlgorithmSettings[id]);
		}

		public void RemoveAllSelectors()
		{
			this.channelSelectors.Clear();
			this.Settings.ClearSettings();
		}

		#region Event Handling

		private void OnSettingsReset(object sender, ChannelSelectionSettings.ResetEventArgs e)
		{
			// Re-applies every well's stored settings; wells that have settings but no selector
			// are skipped inside UpdateSelectorSettings.
			foreach (KeyValuePair<WellIdentifier, BaseChannelSelectionAlgorithmSettings> entry in this.Settings.AlgorithmSettings.Get())
				this.UpdateSelectorSettings(entry.Key, entry.Value);
		}  

		private void OnSelectorSettingsChanged(object sender, ChannelSelectionSettings.WellResetEventArgs e)
		{
			if (this.Settings.Contains(e.Well))
			{
				// "All" means the whole settings object changed; any other value is taken as the
				// name of one property on both the settings and the selector, e.g.
				// "SelectionDuration", whose value is copied across by reflection.
				if (e.LastChanged == "All")
				{
					this.UpdateSelectorSettings(e.Well, (NeuroOnlineChannelSelectionAlgorithmSettings)e.Settings);
				}
				else
				{
					string name = e.LastChanged;

					PropertyInfo propInfoSettings = e.Settings.GetType().GetProperty(name);
					if (this.channelSelectors.ContainsKey(e.Well))
					{
						PropertyInfo propInfoCS = this.channelSelectors[e.Well].GetType().GetProperty(name);

						// A property name found on only one of the two types throws, but only when
						// the well has a selector; without one the change is ignored.
						if (propInfoCS != null && propInfoSettings != null)
						{
							propInfoCS.SetValue(this.channelSelectors[e.Well], propInfoSettings.GetValue(e.Settings, null), null);
						}
						else
						{
							throw new ArgumentException("Property " + name + " does not exist for the ChannelSelector with ID " + e.Settings.ID.ToString());
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Copies only the mode and the duration; the cast expects the well's settings to be the
		/// Neuro online type and throws InvalidCastException otherwise.
		/// </summary>
		private void UpdateSelectorSettings(WellIdentifier wellID, BaseChannelSelectionAlgorithmSettings set)
		{
			if (this.channelSelectors.ContainsKey(wellID))
			{
				NeuroOnlineChannelSelectionAlgorithmSettings s = (NeuroOnlineChannelSelectionAlgorithmSettings)set;

				this.channelSelectors[wellID].SelectionDuration = s.SelectionDuration;
				this.channelSelectors[wellID].SelectionMode = s.SelectionMode;
			}
		}

		public void Start(long timeStamp, List<WellIdentifier> currentWells, SpikeDetectorSettings spikeDetectorSettings, bool resetOnlyUnfinishedChannels = false)
		{
			// With resetOnlyUnfinishedChannels set, selectors already in Finished keep their
			// chosen channel; all others get fresh mode and duration from Settings and have
			// OverwriteCurrentSelection turned on.
			foreach (KeyValuePair<WellIdentifier, NeuroOnlineChannelSelectionAlgorithm> pair in this.channelSelectors)
			{
				if (!resetOnlyUnfinishedChannels || pair.Value.State != NeuroOnlineChannelSelectionAlgorithm.enState.Finished)
				{
					this.channelSelectors[pair.Key].SelectionMode = ((NeuroOnlineChannelSelectionAlgorithmSettings)this.Settings.AlgorithmSettings[pair.Key]).SelectionMode;
					this.channelSelectors[pair.Key].SelectionDuration = ((NeuroOnlineChannelSelectionAlgorithmSettings)this.Settings.AlgorithmSettings[pair.Key]).SelectionDuration;
					
					this.channelSelectors[pair.Key].OverwriteCurrentSelection = true;

					if (currentWells.Contains(pair.Key))
					{
						// For independent-channel detection the window opens after the detector's
						// measuring time, e.g. timeStamp 1000 and MeasureTime 500 start selection
						// at 1500; otherwise it opens at timeStamp.
						if (spikeDetectorSettings.AlgorithmSettings[pair.Key].DetectionType == NeuroTools.SpikeDetectorAlgorithm.enDetectionType.IndependentChannels)
						{
							this.channelSelectors[pair.Key].Start(timeStamp + spikeDetectorSettings.AlgorithmSettings[pair.Key].MeasureTime);
						}
						else
						{
							this.channelSelectors[pair.Key].Start(timeStamp);
						}
					}
					else
					{
						// Selectors for wells outside this run go back to Prepared with no channel
						// chosen, so they ignore incoming spikes.
						this.channelSelectors[pair.Key].Reset();
					}
				}
			}
		}

		public bool IsFinished(WellIdentifier wellID, long timeStamp)
		{
			// Besides answering, this call moves a running selector to Finished once its window
			// has passed, so it returns true only once per run.
			return this.channelSelectors.ContainsKey(wellID) && this.channelSelectors[wellID].IsDataCollectionFinished(timeStamp);
		}


		public int SelectedChannel(WellIdentifier wellID)
		{
            // -1 means either no selector for the well or no channel chosen yet.
            int selectedChannel = -1;
            if (this.channelSelectors.ContainsKey(wellID))
            {
                selectedChannel = this.channelSelectors[wellID].SelectedChannel;
            }
			return selectedChannel;
		}

		public bool OverwriteSelectionEnabled(WellIdentifier wellID)
		{
			// Unlike the other lookups this indexes directly, so an unknown well throws
			// KeyNotFoundException.
			return this.channelSelectors[wellID].OverwriteCurrentSelection;
		}

		public void SetExperimentGuid(Guid experimentGuid)
		{
			this.Settings.SetExperimentGuid(experimentGuid);

			// Each key is rebuilt with the new experiment Guid and the same well ID, so selectors
			// stay with their wells; ToDictionary throws if two keys share an ID.
			Dictionary<WellIdentifier, NeuroOnlineChannelSelectionAlgorithm> newAlgorithmsDict =
				this.channelSelectors.ToDictionary(x => new WellIdentifier(experimentGuid, x.Key.ID), 
                                                      x => x.Value);
			this.channelSelectors = newAlgorithmsDict;
		}
	}
}
