/*
 * Runs a per-channel filter over each incoming raw data packet and republishes the result through
 * EvtDataPacket. Filters are kept per channel ID, while their parameters live in Settings per
 * channel group. Adding a channel creates its filter, registers its group's settings if they are
 * missing and copies the channel into the output stream. Settings events push either all values or
 * one named value onto a group's filters and rebuild them. Removing a channel drops its group's
 * settings only when no filtered channel of that group remains.
 */
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Branelor.Multiwell.RawData
{
	public class SpectralFilter : Instrument<int>
	{
		public class SpectralFilterEventArgs : EventArgs
		{
			public FinishableDataPacket<int> DataPacket { get; }

			public SpectralFilterEventArgs(RawDataPacket<int> dataPacket, bool last = false)
			{
				// Wraps the single outgoing packet under key 0.
				DataPacket = new FinishableDataPacket<int>();
				DataPacket.Add(0, dataPacket);
				DataPacket.Last = last;
			}
		}

		public SpectralFilterSettings Settings { get; }

		public event EventHandler<SpectralFilterEventArgs> EvtDataPacket;

		private Guid experimentGuid = Guid.Empty;
		private Dictionary<int, SpectralFilterAlgorithm> spectralFilters = new Dictionary<int, SpectralFilterAlgorithm>();

		public SpectralFilter(int id, string name, bool asynchron)
			: base(id, name, asynchron)
		{
			Settings = new SpectralFilterSettings();
			Settings.EvtReset += OnSettingsReset;
			Settings.EvtWellReset += OnDetectorSettingsChanged;
		}

		/// <summary>
		/// Only channels with a filter pass through. A packet with none of them emits no event,
		/// unless it is the last one, so that the end flag still reaches the detectors.
		/// </summary>
		public override void DoWork(Dictionary<int, RawDataPacket<int>> packet)
		{
			// Each entry of the incoming packet becomes its own event, and each event carries the
			// Last flag of the whole incoming packet.
			foreach (var pair in packet)
			{
				Dictionary<int, DataChunk<int>> outDict = new Dictionary<int, DataChunk<int>>();
				foreach (var key in pair.Value.Data.Keys)
				{
					if (spectralFilters.ContainsKey(key))
					{
						// FilterDataChunk returns the chunk it was given, so the outgoing packet
						// shares its samples with the incoming one.
						DataChunk<int> newTrace = spectralFilters[key].FilterDataChunk(pair.Value.Data[key]);
						outDict.Add(key, newTrace);
					}
				}

				if (outDict.Count > 0 || (packet as FinishableDataPacket<int>)?.Last == true)
				{
					var outPacket = new RawDataPacket<int>(pair.Value.From, pair.Value.To, outDict);

					bool last = false;
					FinishableDataPacket<int> finishablePacket = packet as FinishableDataPacket<int>;
					if (finishablePacket != null)
					{
						last = finishablePacket.Last;
					}

					EvtDataPacket?.Invoke(this, new SpectralFilterEventArgs(outPacket, last));
				}
			}
		}

		public override void Initialize()
		{
			foreach (var filter in spectralFilters.Values)
			{
				filter.Initialize();
			}
		}

		public void AddSpectralFilter(int chID)
		{
			// A channel unknown to the input stream is ignored, and adding the same channel twice
			// makes Dictionary.Add throw.
			InfoChannel channel = Settings.InputAnalogStream.Entities.GetItem(chID);
			if (channel != null)
			{
				SpectralFilterAlgorithm spectralFilter = new SpectralFilterAlgorithm(chID);
				spectralFilter.Tick = channel.Tick;
				spectralFilters.Add(chID, spectralFilter);

				// An existing group entry takes precedence over the defaults built here, so the
				// filter takes the group's stored values, including its tick. The update call
				// below then initializes the filter.
				var index = Settings.AddIfMissing(channel.GroupID, new SpectralFilterAlgorithmSettings(channel.GroupID, channel.Tick));
				UpdateDetectorSettings(chID, Settings.AlgorithmSettings[index]);

				if (!Settings.OutputAnalogStream.Entities.Contains(chID))
				{
					InfoChannel newChannel = new InfoChannel();
					newChannel.Copy(channel);
					Settings.OutputAnalogStream.Entities.Add(newChannel);
				}
			}
		}

		public void RemoveSpectralFilter(int chID)
		{
			if (spectralFilters.ContainsKey(chID))
			{
				spectralFilters.Remove(chID);

				// Group settings are removed only with the group's last filtered channel. With
				// channels 3 and 4 in one group, removing 3 keeps the settings, and removing 4
				// afterwards drops them.
				var groupID = Settings.InputAnalogStream.Entities.GetItem(chID).GroupID;

				bool removable = true;
				var dictionary = Settings.InputAnalogStream.Entities.GetItems();
				List<InfoChannel> entityList = new List<InfoChannel>(dictionary.Values);
				foreach (InfoChannel entity in entityList)
				{
					if (spectralFilters.ContainsKey(entity.ID))
					{
						if (entity.GroupID == groupID)
						{
							removable = false;
							break;
						}
					}
				}

				if (removable)
				{
					// The well key uses the stored experiment GUID, which stays empty until
					// SetExperimentGuid is called.
					WellIdentifier well = new WellIdentifier(experimentGuid, groupID);

					Settings.Remove(well);
				}

				if (Settings.OutputAnalogStream.Entities.Contains(chID))
				{
					Settings.OutputAnalogStream.Entities.Remove(Settings.OutputAnalogStream.Entities.GetItem(chID));
				}
			}
		}

		public void RemoveAllSpectralFilters()
		{
			spectralFilters.Clear();
			Settings.ClearSettings();
			Settings.OutputAnalogStream.Entities.Clear();
		}

		/// <summary>
		/// With "All", every value of the group's settings is copied. Otherwise only the property
		/// named by LastChanged is read from the settings and written by reflection to each
		/// filtered recording electrode of the well; "LowPassOrder", for example, copies just that
		/// value. The property name must exist on both classes, or the handler throws.
		/// </summary>
		private void OnDetectorSettingsChanged(object sender, SpectralFilterSettings.WellResetEventArgs e)
		{
			if (Settings.Contains(e.Well))
			{
				if (e.LastChanged == "All")
				{
					UpdateDetectorSettings(e.Settings);
				}
				else
				{
					var lastChanged = e.LastChanged;
					PropertyInfo prop = e.Settings.GetType().GetProperty(lastChanged);

					// The settings ID serves as the well index here and is compared with the
					// channel group ID elsewhere.
					foreach (InfoElectrode electrode in Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
					{
						int channelId = electrode.ChannelID;
						if (spectralFilters.ContainsKey(channelId))
						{
							PropertyInfo prop2 = (spectralFilters[channelId]).GetType().GetProperty(lastChanged);

							if (prop2 != null && prop != null)
							{
								prop2.SetValue(spectralFilters[channelId], prop.GetValue(e.Settings, null), null);
							}
							else
							{
								throw new ArgumentException("Property " + lastChanged + " does not exist for the SpectralFilter with ID " + channelId);
							}

							// Reinitializing rebuilds the filters so that the new value takes
							// effect.
							spectralFilters[channelId].Initialize();
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies one group's settings to every input channel with that group ID; the overload
		/// skips channels that have no filter.
		/// </summary>
		private void UpdateDetectorSettings(SpectralFilterAlgorithmSettings settings)
		{
			var dictionary = Settings.InputAnalogStream.Entities.GetItems();
			List<InfoChannel> entityList = new List<InfoChannel>(dictionary.Values);
			foreach (InfoChannel entity in entityList)
			{
				if (entity.GroupID == settings.ID)
				{
					UpdateDetectorSettings(entity.ID, settings);
				}
			}
		}

		private void UpdateDetectorSettings(int chID, SpectralFilterAlgorithmSettings settings)
		{
			if (spectralFilters.ContainsKey(chID))
			{
				spectralFilters[chID].Tick = settings.Tick;

				// High-pass
				spectralFilters[chID].HighPassActive = settings.HighPassActive;
				spectralFilters[chID].HighPassFamilyType = settings.HighPassFamilyType;
				spectralFilters[chID].HighPassOrder = settings.HighPassOrder;
				spectralFilters[chID].HighPassFrequency = settings.HighPassFrequency;
				spectralFilters[chID].HighPassRippleDb = settings.HighPassRippleDb;

				// Low-pass
				spectralFilters[chID].LowPassActive = settings.LowPassActive;
				spectralFilters[chID].LowPassFamilyType = settings.LowPassFamilyType;
				spectralFilters[chID].LowPassOrder = settings.LowPassOrder;
				spectralFilters[chID].LowPassFrequency = settings.LowPassFrequency;
				spectralFilters[chID].LowPassRippleDb = settings.LowPassRippleDb;

				// Notch
				spectralFilters[chID].NotchActive = settings.NotchActive;
				spectralFilters[chID].NotchFrequency = settings.NotchFrequency;

				// Filter objects are rebuilt only at this point, so the values copied above have
				// no effect until this call.
				spectralFilters[chID].Initialize();
			}
		}

		public List<int> GetDetectorIDs()
		{
			// Returns a copy, so callers cannot change the filter set through it.
			return spectralFilters.Keys.ToList();
		}

		private void OnSettingsReset(object sender, SpectralFilterSettings.ResetEventArgs e)
		{
			// After a reset, every group's settings are pushed onto its filters again.
			foreach (var pair in Settings.AlgorithmSettings.Get())
			{
				UpdateDetectorSettings(pair.Value);
			}
		}

		public void Reset()
		{
			// Clears only the filter state; parameters and filter objects stay as they are.
			foreach (var filter in spectralFilters.Values)
			{
				filter.Reset();
			}
		}

		public void SetExperimentGuid(Guid experimentGuid)
		{
			this.experimentGuid = experimentGuid;
			Settings.SetExperimentGuid(experimentGuid);
		}
	}
}
