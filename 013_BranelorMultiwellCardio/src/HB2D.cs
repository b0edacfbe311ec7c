/*
 * Groups the per-channel heartbeat timestamps of each well into 2D clusters and reports each
 * cluster as latency timestamps and as a peak with its propagation velocity. Add2DDetector
 * registers a well: it creates settings if they are absent, a ClusterAnalyzer and a PathAnalyzer,
 * and an output timestamp entity. Both analyzer dictionaries share the same WellIdentifier keys.
 * DoWork or AddTimeStamps feed timestamps into a well's ClusterAnalyzer, whose EvtNaPeak2D
 * callback raises EvtLatency first and then EvtNaPeak2D. Settings events copy changed values back
 * into the analyzers, and SetExperimentGuid rekeys both dictionaries to the guid that DoWork and
 * OnNaPeak2D use for lookups.
 */
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Branelor.Multiwell.Cardio
{
	/// <summary>
	/// The cardio 2D instrument class.
	/// </summary>
	public class HB2D : Instrument<long>
	{
		/// <summary>
		/// Guid part of every lookup key built in DoWork and OnNaPeak2D; stays Guid.Empty until
		/// SetExperimentGuid is called.
		/// </summary>
		private Guid experimentGuid = Guid.Empty;
		/// <summary>
		/// A key in this dictionary is what counts as a registered well: DoWork, AddTimeStamps and
		/// SetProgress ignore wells without one.
		/// </summary>
		private Dictionary<WellIdentifier, ClusterAnalyzer> clusterAnalyzers;
		private Dictionary<WellIdentifier, PathAnalyzer> pathAnalyzers;

		public HB2DSettings Settings { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="HB2D" /> class.
		/// </summary>
		/// <param name="id">The identifier of the instrument.</param>
		/// <param name="name">The name of the instrument.</param>
		/// <param name="asynchron">if set to <c>true</c> [asynchron].</param>
		public HB2D(int id, string name, bool asynchron) : base(id, name, asynchron)
		{
			Settings = new HB2DSettings();
			// Both subscriptions keep the live analyzers in step with later settings changes.
			Settings.EvtReset += OnSettingsReset;
			Settings.EvtWellReset += OnDetectorSettingsChanged;
			clusterAnalyzers = new Dictionary<WellIdentifier, ClusterAnalyzer>();
			pathAnalyzers = new Dictionary<WellIdentifier, PathAnalyzer>();
		}

		/// <summary>
		/// Override of the <see cref="IInstrument.Initialize()" /> method
		/// </summary>
		public override void Initialize()
		{
		}

		/// <summary>
		/// Perform the current proceccing
		/// </summary>
		/// <param name="packet">packet of data, contains spikes only</param>
		public override void DoWork(Dictionary<int, RawDataPacket<long>> packet)
		{
			foreach (int wellId in packet.Keys)
			{
				// Built from the current experimentGuid, so a well registered under another guid
				// does not match and its packet is skipped.
				WellIdentifier instKey = new WellIdentifier(experimentGuid, wellId);

				if (clusterAnalyzers.ContainsKey(instKey))
				{
					var hbs = packet[wellId];
					var ticksPerChannel = new Dictionary<int, long>();
					// Hands the analyzer one timestamp per channel per round, by index. Example:
					// channel 1 has 3 ticks and channel 2 has 1, so round 0 sends {1,2}, rounds 1
					// and 2 send only {1}, and round 3 finds nothing and ends the loop.
					int i = 0;
					while (true)
					{
						ticksPerChannel.Clear();
						foreach (int channelId in hbs.Data.Keys)
						{
							if (hbs.Data[channelId].Data.Length > i)
							{
								ticksPerChannel.Add(channelId, hbs.Data[channelId].Data[i]);
							}
						}

						if (ticksPerChannel.Count <= 0)
						{
							break;
						}

						clusterAnalyzers[instKey].NewHBs(ticksPerChannel);
						i++;
					}
				}
			}
		}

		/// <summary>
		/// Add 2D spike detector for the given well and all corresponding channels
		/// </summary>
		/// <param name="wellID">The instrument key.</param>
		public void Add2DDetector(WellIdentifier wellID)
		{
			if (!clusterAnalyzers.ContainsKey(wellID))
			{
				// Settings that already exist for the well are kept, so values set before
				// registration survive.
				if (!Settings.Contains(wellID))
				{
					// Electrode 0 of the well supplies the tick, taken from the first source
					// channel of its input entity; the tick stays 0 when that channel is not in
					// the input stream or has no sources.
					InfoElectrode wellElectrode = Settings.Plate.GetElectrode(wellID.ID, 0);
					long tick = 0;
					if (Settings.InputTimeStampStream.Entities.Contains(wellElectrode.ChannelID))
					{
						Dictionary<int, InfoChannel> sourceChannels = Settings.InputTimeStampStream.Entities.GetItem(wellElectrode.ChannelID).SourceChannels;
						if (sourceChannels.Count > 0)
						{
							tick = sourceChannels[sourceChannels.Keys.First()].Tick;
						}
					}

					this.Settings.Add(wellID, new HB2DAlgorithmSettings(wellID.ID, tick));
				}

				// Starts with the well's stored algorithm settings; later changes arrive through
				// UpdateDetectorSettings or reflection.
				var clusterAnalyzer = new ClusterAnalyzer(wellID.ID)
				{
					Tick = this.Settings.AlgorithmSettings[wellID].Tick,
					PropagationTime = this.Settings.AlgorithmSettings[wellID].PropagationTime,
					MinimumClusterChannels = this.Settings.AlgorithmSettings[wellID].MinimumClusterChannels
				};
				clusterAnalyzer.EvtNaPeak2D += OnNaPeak2D;

				var pathAnalyzer = new PathAnalyzer
				{
					PropagationPath = enPropagationPath.MinMax,
					MultipleHitHandling = enPropagationMultipleHitHandling.DetermineAverage
				};

				// Every recording electrode is added to both analyzers, but only those present in
				// the input timestamp stream are active in the cluster analyzer.
				foreach (InfoElectrode electrode in this.Settings.Plate.Wells[wellID.ID].RecordingElectrodes)
				{
					clusterAnalyzer.AddChannel(electrode.ChannelID, electrode.Location.X, electrode.Location.Y, true);
					pathAnalyzer.AddChannel(electrode.ChannelID, electrode.Location.X, electrode.Location.Y);
					clusterAnalyzer.SetChannelActive(electrode.ChannelID, this.Settings.InputTimeStampStream.Entities.Contains(electrode.ChannelID));
				}

				this.clusterAnalyzers.Add(wellID, clusterAnalyzer);
				this.pathAnalyzers.Add(wellID, pathAnalyzer);

				// One output entity per well, keyed by the well number, is created only once, so
				// re-registering after RemoveAll2DDetectors reuses nothing stale.
				if (!Settings.OutputTimeStampStream.Entities.Contains(wellID.ID))
				{
					var InfoTimeStamp = new InfoTimeStamp();
					InfoTimeStamp.Label = "Latencies_" + wellID.ToString();
					InfoTimeStamp.ID = wellID.ID;
					InfoTimeStamp.SourceChannels = new Dictionary<int, InfoChannel>();
					foreach (InfoElectrode electrode in Settings.Plate.Wells[wellID.ID].RecordingElectrodes)
					{
						if (Settings.InputTimeStampStream.Entities.Contains(electrode.ChannelID))
						{
							// Requires the input entity's SourceChannels to contain its own
							// channel ID as key; otherwise the indexer throws.
							InfoTimeStamp.SourceChannels.Add(electrode.ChannelID, this.Settings.InputTimeStampStream.Entities.GetItem(electrode.ChannelID).SourceChannels[electrode.ChannelID]);
						}
					}
					// Latency values are reported in microseconds, 10^-6 s.
					InfoTimeStamp.Unit = new Unit(enUnit.Second, -6);
					InfoTimeStamp.GroupID = wellID.ID;
					this.Settings.OutputTimeStampStream.Entities.Add(InfoTimeStamp);
				}
			}
		}

		/// <summary>
		/// Remove all 2D spike detectors of all wells
		/// </summary>
		public void RemoveAll2DDetectors()
		{
			// Unsubscribing before the dictionaries are cleared keeps discarded analyzers from
			// raising peaks into this instrument.
			foreach (var wellId in clusterAnalyzers.Keys)
			{
				clusterAnalyzers[wellId].EvtNaPeak2D -= OnNaPeak2D;
			}

			this.clusterAnalyzers.Clear();
			this.pathAnalyzers.Clear();

			// Settings and output entities are cleared too, so a later Add2DDetector builds
			// everything afresh.
			this.Settings.ClearSettings();
			this.Settings.OutputTimeStampStream.Entities.Clear();
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void Reset()
		{
			// Clears analyzer state but keeps every registered well and its channels.
			foreach (var wellId in clusterAnalyzers.Keys)
			{
				clusterAnalyzers[wellId].Reset();
			}

			foreach (var wellId in pathAnalyzers.Keys)
			{
				pathAnalyzers[wellId].Reset();
			}
		}

		/// <summary>
		/// Same round-by-index feeding as in DoWork, but for a single well given by the caller's
		/// key and with timestamps taken from DataTimeStamp entries.
		/// </summary>
		public void AddTimeStamps(WellIdentifier wellID, Dictionary<int, DataTimeStamp> timeStamps)
		{
			if (clusterAnalyzers.ContainsKey(wellID))
			{
				var ticksPerChannel = new Dictionary<int, long>();
				int i = 0;
				while (true)
				{
					ticksPerChannel.Clear();
					foreach (int channel in timeStamps.Keys)
					{
						if (timeStamps[channel].TimeStamps.Length > i)
						{
							ticksPerChannel.Add(channel, timeStamps[channel].TimeStamps[i].Timestamp);
						}
					}

					if (ticksPerChannel.Count <= 0)
					{
						break;
					}

					clusterAnalyzers[wellID].NewHBs(ticksPerChannel);
					i++;
				}
			}
		}

		/// <summary>
		/// Passes the time stamp on to every registered cluster analyzer.
		/// </summary>
		public void Flush(long timeStamp)
		{
			foreach (var wellId in clusterAnalyzers.Keys)
			{
				clusterAnalyzers[wellId].Flush(timeStamp);
			}
		}

		/// <summary>
		/// Forwards the channel's processed-up-to time to that well's analyzer; unknown wells are
		/// ignored.
		/// </summary>
		public void SetProgress(WellIdentifier wellID, int chID, long timeStampTo)
		{
			if (clusterAnalyzers.ContainsKey(wellID))
			{
				clusterAnalyzers[wellID].SetProgress(chID, timeStampTo);
			}
		}

		public event EventHandler<NaPeak2DDetectedEventArgs> EvtNaPeak2D;

		private void OnNaPeak2D(ClusterAnalyzer.NaPeak2DEventArgs e)
		{
			// Each channel latency becomes a DataTimeStamp spanning from the peak time to the peak
			// time plus the largest latency, holding that channel's latency as its only value.
			// Example: TimeStamp 1000 and latencies {5:0, 6:40} give two entries spanning
			// 1000–1040 with values [0] and [40].
			var latencyTimeStamps = new Dictionary<int, DataTimeStamp>();
			foreach (var latency in e.NaPeak2D.Latencies)
			{
				latencyTimeStamps.Add(latency.Key, new DataTimeStamp(latency.Key, e.NaPeak2D.TimeStamp,
					e.NaPeak2D.TimeStamp + e.NaPeak2D.Latencies.Values.Max(), false, new long[] { e.NaPeak2D.Latencies[latency.Key] }));
			}

			var interpolatedLatencyTimeStamps = new Dictionary<int, DataTimeStamp>();
			foreach (var latency in e.NaPeak2D.InterpolatedLatencies)
			{
				interpolatedLatencyTimeStamps.Add(latency.Key, new DataTimeStamp(latency.Key, e.NaPeak2D.TimeStamp,
					e.NaPeak2D.TimeStamp + e.NaPeak2D.InterpolatedLatencies.Values.Max(), false, new long[] { e.NaPeak2D.InterpolatedLatencies[latency.Key] }));
			}

			// Latency subscribers are notified before the peak event is raised.
			EvtLatency?.Invoke(this, new LatencyEventArgs(e.NaPeak2D.ClusterID, latencyTimeStamps, interpolatedLatencyTimeStamps));

			PropagationPath velocity = null;
			// ClusterID is the well number, because each ClusterAnalyzer is constructed with
			// wellID.ID.
			var wellID = new WellIdentifier(experimentGuid, e.NaPeak2D.ClusterID);
			if (pathAnalyzers.ContainsKey(wellID))
			{
				// Resetting first makes the velocity depend on this peak alone; velocity stays
				// null when the well has no path analyzer.
				pathAnalyzers[wellID].Reset();
				velocity = pathAnalyzers[wellID].Data(e.NaPeak2D);
			}
			
			EvtNaPeak2D?.Invoke(this, new NaPeak2DDetectedEventArgs(new NaPeak2DWithVelocity(e.NaPeak2D, velocity)));
		}

		public event EventHandler<LatencyEventArgs> EvtLatency;

		/// <summary>
		/// Payload of EvtNaPeak2D: the detected peak together with its velocity, which may be null.
		/// </summary>
		public class NaPeak2DDetectedEventArgs
		{
			public NaPeak2DWithVelocity Peak { get; set; }

			public NaPeak2DDetectedEventArgs(NaPeak2DWithVelocity peak)
			{
				this.Peak = peak;
			}
		}

		/// <summary>
		/// Payload of EvtLatency: the measured and interpolated latency timestamps of one well,
		/// keyed by channel.
		/// </summary>
		public class LatencyEventArgs : EventArgs
		{
			public Dictionary<int, DataTimeStamp> Latencies { get; private set; }

			public Dictionary<int, DataTimeStamp> InterpolatedLatencies { get; private set; }

			public int WellID { get; private set; }

			public LatencyEventArgs(int wellID, Dictionary<int, DataTimeStamp> latencies, Dictionary<int, DataTimeStamp> interpolatedLatencies)
			{
				this.WellID = wellID;
				this.Latencies = latencies;
				this.InterpolatedLatencies = interpolatedLatencies;
			}
		}

		private void OnDetectorSettingsChanged(object sender, BaseInstrumentSettings<HB2DAlgorithmSettings>.WellResetEventArgs e)
		{
			if (Settings.Contains(e.Well))
			{
				// "All" means the whole settings record changed, so all three analyzer values are
				// copied.
				if (e.LastChanged == "All")
				{
					UpdateDetectorSettings(e.Well, e.Settings);
				}
				else
				{
					var changed = e.LastChanged;
					// Any other value is taken as a single property name and is copied by
					// reflection to the property of the same name.
					var info = e.Settings.GetType().GetProperty(changed);

					// The changed value is copied to the cluster analyzer of this well. The property must
					// exist under the same name on both the settings and the analyzer, otherwise
					// this throws.
					foreach (var instKey in clusterAnalyzers.Keys.Where(k => k.Equals(e.Well)))
					{
						var property = clusterAnalyzers[instKey].GetType().GetProperty(changed);
						if (property != null && info != null)
						{
							property.SetValue(clusterAnalyzers[instKey], info.GetValue(e.Settings, null), null);
						}
						else
						{
							throw new ArgumentException("Property " + changed + " does not exist for the ClusterAnalyzer with ID " + instKey.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Reapplies every stored well configuration to its analyzer.
		/// </summary>
		private void OnSettingsReset(object sender, BaseInstrumentSettings<HB2DAlgorithmSettings>.ResetEventArgs e)
		{
			foreach (var cfg in this.Settings.AlgorithmSettings.Get())
			{
				UpdateDetectorSettings(cfg.Key, cfg.Value);
			}
		}

		/// <summary>
		/// Only Tick, PropagationTime and MinimumClusterChannels reach the analyzer; wells without
		/// an analyzer are skipped.
		/// </summary>
		private void UpdateDetectorSettings(WellIdentifier wellID, HB2DAlgorithmSettings settings)
		{
			if (clusterAnalyzers.ContainsKey(wellID))
			{
				clusterAnalyzers[wellID].Tick = settings.Tick;
				clusterAnalyzers[wellID].PropagationTime = settings.PropagationTime;
				clusterAnalyzers[wellID].MinimumClusterChannels = settings.MinimumClusterChannels;
			}
		}

		public void SetExperimentGuid(Guid experimentGuid)
		{
			this.experimentGuid = experimentGuid;
			this.Settings.SetExperimentGuid(experimentGuid);

			// Rekeys the analyzers to the new guid while keeping the well numbers; ToDictionary
			// throws if two existing keys share a well number.
			var clusterDict = this.clusterAnalyzers.ToDictionary(x => new WellIdentifier(experimentGuid, x.Key.ID), x => x.Value);
			this.clusterAnalyzers = clusterDict;

			var pathDict = this.pathAnalyzers.ToDictionary(x => new WellIdentifier(experimentGuid, x.Key.ID), x => x.Value);
			this.pathAnalyzers = pathDict;
		}
	}
}
