using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branelor.CardioTools;
using Branelor.Multiwell.Utilities;

using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;

namespace Branelor.Multiwell.Cardio
{
	/// <summary>
	/// Class that encapsulates the multiple online channel selection modules
	/// </summary>
	public class CardioOnlineChannelSelection
	{
		/// <summary>
		/// Channelselection settings related to this Channelselection algorithm
		/// </summary>
		public ChannelSelectionSettings Settings { get; }

		/// <summary>
		/// the algorithms for each well
		/// </summary>
		Dictionary<WellIdentifier, CardioOnlineChannelSelectionAlgorithm> channelSelectors = new Dictionary<WellIdentifier, CardioOnlineChannelSelectionAlgorithm>();

		/// <summary>
		/// Initializes a new instance of the <see cref="CardioOnlineChannelSelection" /> class.
		/// </summary>
		public CardioOnlineChannelSelection()
		{
			// The second argument is false; what it controls inside the factory is not visible
			// here.
			ChannelSelectionAlgorithmSettingsFactory factory = new ChannelSelectionAlgorithmSettingsFactory(MultiwellSettings.enApplication.Cardio, false);
			Settings = new ChannelSelectionSettings(factory);
			// A global reset only pushes settings to wells whose selector already exists; settings
			// for wells without a selector are skipped by UpdateSelectorSettings.
			Settings.EvtReset += OnSettingsReset;
			// Per-well changes arrive here, with LastChanged naming either one property or "All".
			Settings.EvtWellReset += OnSelectorSettingsChanged;
		}

		/// <summary>
		/// Adds a selector algorithm for a well
		/// </summary>
		/// <param name="id">the id of the well</param>
		public void AddSelector(WellIdentifier id)
		{
			// The algorithm is keyed by the numeric well ID only. The WellIdentifier key keeps the
			// experiment part, and SetExperimentGuid rebuilds it. Adding the same well twice
			// throws from Dictionary.Add.
			var newSelector = new CardioOnlineChannelSelectionAlgorithm(id.ID);			
			channelSelectors.Add(id, newSelector);

			// Existing settings for the well are kept, so values restored before AddSelector take
			// precedence over the defaults created here.
			Settings.AddIfMissing(id, new CardioOnlineChannelSelectionAlgorithmSettings(id.ID));
			// Runs after the selector is in the dictionary, so UpdateSelectorSettings finds it and
			// applies SelectionDuration.
			UpdateSelectorSettings(id, Settings.AlgorithmSettings[id]);
		}

		/// <summary>
		/// Removes all selectors
		/// </summary>
		public void RemoveAllSelectors()
		{
			// Selectors and settings are cleared together, so no settings entry outlives its
			// selector.
			channelSelectors.Clear();
			Settings.ClearSettings();
		}

		/// <summary>
		/// resets the HB detector algorithms
		/// </summary>
		private void OnSettingsReset(object sender, ChannelSelectionSettings.ResetEventArgs e)
		{
			// Only SelectionDuration is reapplied per well; other algorithm properties such as
			// AllowedCVDeviation keep their current values.
			foreach(var pair in Settings.AlgorithmSettings.Get())
			{
				UpdateSelectorSettings(pair.Key, pair.Value);							
			}
		}

		/// <summary>
		/// Modifies the settings of a selector
		/// </summary>
		/// <param name="sender">sender.</param>
		/// <param name="e">EventArgs containing the relevant selector settings</param>
		private void OnSelectorSettingsChanged(object sender, ChannelSelectionSettings.WellResetEventArgs e)
		{
			if(Settings.Contains(e.Well))
			{
				if(e.LastChanged == "All")
				{
					// The cast assumes every well in this container holds Cardio online settings;
					// any other settings type throws InvalidCastException.
					UpdateSelectorSettings(e.Well, (CardioOnlineChannelSelectionAlgorithmSettings)e.Settings);
				}
				else
				{
					string propName = e.LastChanged;
					// Single-property updates copy by name through reflection. A setting is
					// forwarded only if the algorithm exposes a public property with exactly the
					// same name.
					PropertyInfo propSetting = e.Settings.GetType().GetProperty(propName);

					if(channelSelectors.ContainsKey(e.Well))
					{
						// Settings for a well that has no selector are ignored without error; a
						// missing property on either side throws below.
						PropertyInfo propAlgorithm = channelSelectors[e.Well].GetType().GetProperty(propName);

						if(propAlgorithm != null && propSetting != null)
						{
							propAlgorithm.SetValue(channelSelectors[e.Well], propSetting.GetValue(e.Settings, null), null);
						}
						else
						{
							// The exception reaches whoever raised EvtWellReset, so adding a
							// setting without a same-named algorithm property breaks updates for
							// that setting.
							throw new ArgumentException("Property " + propName + " does not exist for the ChannelSelector with ID " + e.Settings.ID.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates a selector with new settings
		/// </summary>
		/// <param name="wellID">the id of the well</param>
		/// <param name="set">the new settings</param>
		private void UpdateSelectorSettings(WellIdentifier wellID, BaseChannelSelectionAlgorithmSettings set)
		{
			if(channelSelectors.ContainsKey(wellID))
			{
				CardioOnlineChannelSelectionAlgorithmSettings settings = (CardioOnlineChannelSelectionAlgorithmSettings)set;
				// A duration changed mid-run moves the end of collection immediately, because both
				// the peak window and IsDataCollectionFinished read this value live.
				channelSelectors[wellID].SelectionDuration = settings.SelectionDuration;
			}
		}

		/// <summary>
		/// Starts the channelselection
		/// </summary>
		/// <param name="timeStamp">the current timestamp</param>
		/// <param name="currentWells">the currently selected wells</param>
		/// <param name="hbDetectorSettings">settings of the HB detector</param>
		/// <param name="resetOnlyUnfinishedChannels">if the hb detection is only to be re-started for unfinished channels</param>
		public void Start(long timeStamp, List<WellIdentifier> currentWells, HBDetectorSettings hbDetectorSettings, bool resetOnlyUnfinishedChannels = false)
		{				
			foreach(KeyValuePair<WellIdentifier, CardioOnlineChannelSelectionAlgorithm> pair in channelSelectors)
			{
				// With resetOnlyUnfinishedChannels, wells in the Finished state keep their
				// statistics and selected channel untouched.
				if(!(resetOnlyUnfinishedChannels) || (pair.Value.State != CardioOnlineChannelSelectionAlgorithm.enState.Finished))
				{
					// The duration is re-read from settings on every start, so a selector is never
					// left with a stale value.
					pair.Value.SelectionDuration = ((CardioOnlineChannelSelectionAlgorithmSettings)Settings.AlgorithmSettings[pair.Key]).SelectionDuration;
					// Set for every restarted well, including wells that are reset rather than
					// started.
					pair.Value.OverwriteCurrentSelection = true;


					// Wells not in currentWells are put back to Prepared with no selection. In
					// that state AddNaPeak ignores their peaks.
					if(currentWells.Contains(pair.Key))
					{
						// hbDetectorSettings must contain an entry for every well in currentWells,
						// otherwise the indexer throws.
						pair.Value.Start(timeStamp, hbDetectorSettings.AlgorithmSettings[pair.Key].HBTimeStampType);
					}
					else
					{
						pair.Value.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Checks if the algorithm for a well has finished
		/// </summary>
		/// <param name="wellID">the id of the well</param>
		/// <param name="timeStamp">the current timestamp</param>
		/// <returns>true if it has finished</returns>
		public bool IsFinished(WellIdentifier wellID, long timeStamp)
		{
			// Calling this has a side effect: the first call after the window ends switches the
			// algorithm to Finished.
			return channelSelectors.ContainsKey(wellID) && channelSelectors[wellID].IsDataCollectionFinished(timeStamp);
		}

		/// <summary>
		/// Gets the selected channel for a well
		/// </summary>
		/// <param name="wellID">the id of the well</param>
		/// <returns>the selected channel's index</returns>
		public int SelectedChannel(WellIdentifier wellID)
		{
			// -1 means no selector exists for the well or no channel qualified.
			int selChannel = -1;
			if(channelSelectors.ContainsKey(wellID))
			{
				selChannel = channelSelectors[wellID].SelectedChannel;
			}

			return selChannel;
		}

		/// <summary>
		/// Is the overwriting of channel selection enabled?
		/// </summary>
		/// <param name="wellID">the id of the well</param>
		/// <returns>true, if the result of the channel selection may be overwritten</returns>
		public bool OverwriteSelectionEnabled(WellIdentifier wellID)
		{
			return channelSelectors[wellID].OverwriteCurrentSelection;
		}

		/// <summary>
		/// Executes the channel selection for a well
		/// </summary>
		/// <param name="wellID">the id of the well</param>
		/// <param name="currentTimeStamp">the current timestamp</param>
		public void PerformChannelSelection(WellIdentifier wellID, long currentTimeStamp)
		{
			if(channelSelectors.ContainsKey(wellID))
			{
				channelSelectors[wellID].PerformChannelSelection(currentTimeStamp);
			}		
		}

		/// <summary>
		/// Adds an Na peak to the channel statistics of a well
		/// </summary>
		/// <param name="wellID">the id of the well</param>
		/// <param name="channel">the channel</param>
		/// <param name="peak">the newly detected Na peak</param>
		public void AddNaPeak(WellIdentifier wellID, int channel, NaPeak peak)
		{
			if(channelSelectors.ContainsKey(wellID))
			{
				channelSelectors[wellID].AddNaPeak(channel, peak);
			}
		}

        public void SetExperimentGuid(Guid experimentGuid)
        {
            Settings.SetExperimentGuid(experimentGuid);

            // Keys are rebuilt with the new experiment Guid but the same numeric ID, so later
            // lookups must use identifiers from the new experiment.
            var settingsDict = channelSelectors.ToDictionary(x => new WellIdentifier(experimentGuid, x.Key.ID),
                x => x.Value);

            channelSelectors = settingsDict;
        }
	}
}
