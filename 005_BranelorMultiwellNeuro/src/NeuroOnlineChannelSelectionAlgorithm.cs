/*
 * Picks one channel of a well during a timed window: either the channel with the single largest
 * peak-to-peak spike or the channel with the most spikes. Start moves the object from Prepared to
 * Running, and IsDataCollectionFinished moves it from Running to Finished once the window has
 * ended. Spike data is only counted while Running and only by the method matching SelectionMode,
 * so Start must be called before data arrives. SelectedChannel stays -1 until some channel
 * qualifies.
 */
namespace Branelor.Multiwell.Neuro
{
	using Branelor.DataStream;
	using Branelor.Multiwell.Settings.Neuro;
	using Branelor.Multiwell.Utilities;
	using System.Collections.Generic;
	using System.Linq;
	using static Branelor.Multiwell.Settings.Neuro.NeuroOnlineChannelSelectionAlgorithmSettings;

	public class NeuroOnlineChannelSelectionAlgorithm
	{
		#region Enums

		public enum enState
		{
			Prepared,
			Running,
			Finished
		}

		#endregion

		#region Initialization

		public int WellID { get; }

		private readonly object accessLock = new object();

		public NeuroOnlineChannelSelectionAlgorithm(int wellID)
		{
			this.WellID = wellID;
			this.SelectedChannel = -1;
			this.OverwriteCurrentSelection = false;

			this.spikeCount = new Dictionary<int, int>();
			this.maxSpikeCount = 0;
		}

		#endregion

		#region State Handling

		public enState State { get; private set; }

		public bool OverwriteCurrentSelection { get; set; }

		public long StartTime { get; private set; }

		public int SelectedChannel { get; private set; }

		public enSelectionMode SelectionMode { get; set; }

		public long SelectionDuration { get; set; }

		public void Reset()
		{
			lock (this.accessLock)
			{
				this.SelectedChannel = -1;

				this.State = enState.Prepared;

				// Starting from int.MinValue lets the first spike in the window win, even one with
				// zero amplitude.
				this.maxAmplitude = int.MinValue;

				this.spikeCount = new Dictionary<int, int>();
				this.maxSpikeCount = 0;
			}
		}

		public void Start(long currentTime)
		{
			// Reset clears the previous run's choice and counts before the new window opens.
			this.Reset();

			this.State = enState.Running;
			this.StartTime = currentTime;
		}

		public bool IsDataCollectionFinished(long currentTimestamp)
		{
			// The window ends at StartTime + SelectionDuration; e.g. start 1000 and duration 500
			// finish at any timestamp from 1500 on.
			if (this.State == enState.Running && currentTimestamp >= this.StartTime + this.SelectionDuration)
			{
				this.State = enState.Finished;
				return true;
			}

			return false;
		}

		#endregion

		#region Amplitude

		private int maxAmplitude = int.MinValue;

		public void AddSpikeCutouts(Dictionary<int, RawDataPacket<int>> packet)
		{
			if (this.State == enState.Running && this.SelectionMode == enSelectionMode.Amplitude)
			{
				// Only the packet's first stream is read, and a spike counts only if its time lies
				// in (StartTime, StartTime + SelectionDuration]. Amplitude is max minus min of the
				// cutout, e.g. samples -40, 10, 25 give 65; only a strictly larger value moves the
				// selection, so ties keep the earlier channel.
				int streamID = packet.Keys.First();
				IEnumerable<DataChunk<int>> chunks = packet.Values.First().Data.Values;

				foreach (DataChunk<int> spike in chunks)
				{
					if (spike.TimeStamp > this.StartTime && spike.TimeStamp <= this.StartTime + this.SelectionDuration)
					{
						int amp = spike.Data.Max() - spike.Data.Min();

						if (amp > this.maxAmplitude)
						{
							this.maxAmplitude = amp;

							this.SelectedChannel = streamID;
						}
					}
				}
			}
		}

		#endregion

		#region Amount of spikes

		private Dictionary<int, int> spikeCount;
		private int maxSpikeCount;

		public void AddSpikeTimestamps(Dictionary<int, RawDataPacket<long>> packet)
		{
			if (this.State == enState.Running && this.SelectionMode == enSelectionMode.Rate)
			{
				lock (this.accessLock)
				{
					int streamID = packet.Keys.First();
					// Timestamps come from the chunk keyed by the same stream ID as the packet.
					long[] spikeList = packet[streamID].Data[streamID].Data;

					// Counts add up per stream across packets, and the choice changes only when a
					// stream's running total strictly exceeds the best so far, e.g. two streams
					// both at 3 keep the first.
					if (!this.spikeCount.ContainsKey(streamID))
						this.spikeCount[streamID] = 0;

					if (spikeList.Length > 0)
						this.spikeCount[streamID] += spikeList.Count(x => x > this.StartTime && x <= (this.StartTime + this.SelectionDuration));

					if (this.spikeCount[streamID] > this.maxSpikeCount)
					{
						this.maxSpikeCount = this.spikeCount[streamID];

						this.SelectedChannel = streamID;
					}
				}
			}
		}

		#endregion
	}
}
