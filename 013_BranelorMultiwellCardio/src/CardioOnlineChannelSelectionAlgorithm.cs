using System;
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using Branelor.CardioTools;

namespace Branelor.Multiwell.Cardio
{
	/// <summary>
	/// implementation of the online channel selection based on the Na peaks
	/// </summary>
	public class CardioOnlineChannelSelectionAlgorithm
	{
		private readonly object accessLock = new object();


		/// <summary>
		/// class summarizing the statistical characteristics of one channel
		/// </summary>
		private class ChannelStatistic
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="CardioOnlineChannelSelectionAlgorithm.ChannelStatistic" /> class.
			/// </summary>
			public ChannelStatistic(enHBTimeStampType timeStampType)
			{
				// Fixed per channel so that every interval in this statistic is measured with the
				// same timestamp type.
				this.timeStampType = timeStampType;
				RRStatistic = new Statistic();
				AmplitudeStatistic = new Statistic();
			}

			private readonly enHBTimeStampType timeStampType;

			/// <summary>
			/// Gets or sets the statistical characteristics of the inter spike intervals
			/// </summary>
			public Statistic RRStatistic { get; set; }

			/// <summary>
			/// Gets or sets the statistical characteristics of the Na peak amplitudes
			/// </summary>
			public Statistic AmplitudeStatistic { get; set; }

			/// <summary>
			/// -1 marks that no peak has been seen yet. The first peak therefore adds an amplitude
			/// but no interval, and n peaks give n-1 intervals.
			/// </summary>
			private long lastTimeStamp = -1;

			/// <summary>
			/// Adds an Na peak to the Na statistic
			/// </summary>
			/// <param name="peak">the peak</param>
			public void AddNaPeak(NaPeak peak)
			{
				long timeStamp = peak.GetTimeStamp(timeStampType);
				if(lastTimeStamp != -1)
				{
					// Interval in timestamp units, e.g. peaks at 1000 and 1800 add 800. Peaks are
					// assumed to arrive in time order; otherwise the interval is negative.
					RRStatistic.Add(timeStamp - lastTimeStamp);
				}
				lastTimeStamp = timeStamp;
				// Peak-to-peak amplitude, e.g. max 120 and min -80 give 200.
				AmplitudeStatistic.Add(peak.MaximumAmplitude - peak.MinimumAmplitude);
			}
		}

		/// <summary>
		/// Gets the wellID
		/// </summary>
		public int WellID { get; }

		private Dictionary<int, ChannelStatistic> channelStatistics;
		
		/// <summary>
		/// the possible states of this algorithm
		/// </summary>
		public enum enState
		{
			/// <summary>
			/// the state of the algorithm after initialization or after a reset
			/// </summary>
			Prepared,

			/// <summary>
			/// if the algorithm has been started and is running.
			/// </summary>
			Running,

			/// <summary>
			/// if the data collection of the algorithm has finished.
			/// </summary>
			Finished
		}

		/// <summary>
		/// Gets the state of the algorithm
		/// </summary>
		public enState State { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether [overwrite current selection].
		/// If it is false, the channel selection
		/// has been disabled and the result is not
		/// expected to change.
		/// </summary>
		public bool OverwriteCurrentSelection { get; set; }

		/// <summary>
		/// Gets the start time.
		/// </summary>
		public long StartTime { get; private set; }

		/// <summary>
		/// Gets or sets the duration of the selection.
		/// </summary>
		public long SelectionDuration { get;  set; }

		/// <summary>
		/// Gets the selected channel.
		/// </summary>
		public int SelectedChannel { get; private set; }

        /// <summary>
        /// Gets the Allowed CV Deviation
        /// </summary>
        public double AllowedCVDeviation { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CardioOnlineChannelSelectionAlgorithm" /> class.
		/// </summary>
		public CardioOnlineChannelSelectionAlgorithm(int wellID)
		{
			WellID = wellID;
			SelectedChannel = -1;
			OverwriteCurrentSelection = false;
			channelStatistics = new Dictionary<int, ChannelStatistic>();
			// Default tolerance on the coefficient of variation: with the best CV at 0.02,
			// channels up to 0.07 qualify.
			AllowedCVDeviation = 0.05;
		}

		/// <summary>
		/// Adds an Na peak to the channel statistics of the algorithm
		/// </summary>
		/// <param name="channel">the channel</param>
		/// <param name="peak">the peak.</param>
		public void AddNaPeak(int channel, NaPeak peak)
		{
			// Peaks outside the Running state are dropped, including those arriving after
			// Finished.
			if(State == enState.Running)
			{
				lock(accessLock)
				{
					if(!channelStatistics.ContainsKey(channel))
					{
						// A channel is registered even when its peak falls outside the window, so
						// it may exist with empty statistics and is then skipped by the count
						// checks.
						channelStatistics.Add(channel, new ChannelStatistic(timeStampType));
					}

					long peakStamp = peak.GetTimeStamp(timeStampType);
					// The window is half-open, (StartTime, StartTime + SelectionDuration]; a peak
					// exactly at StartTime is excluded.
					if(peakStamp > StartTime && peakStamp <= StartTime + SelectionDuration)
					{
						channelStatistics[channel].AddNaPeak(peak);
					}
				}
			}
		}

		/// <summary>
		/// Resets the detector
		/// </summary>
		public void Reset()
		{
			lock(accessLock)
			{
				SelectedChannel = -1;

				State = enState.Prepared;
				
				channelStatistics.Clear();
			}
		}

		enHBTimeStampType timeStampType;
		
		/// <summary>
		/// Starts the channel selection.
		/// </summary>
		/// <param name="currentTime">the current time - set the time when data collection starts.</param>
		/// <param name="timeStampType">Type of the time stamp.</param>
		public void Start(long currentTime, enHBTimeStampType timeStampType)
		{
			// Channel statistics created after this point use this timestamp type. Start does not
			// clear earlier statistics; only Reset does.
			this.timeStampType = timeStampType;			

			State = enState.Running;
			StartTime = currentTime;
		}

		/// <summary>
		/// checks whether the gathering of data has finished in the detector
		/// </summary>
		/// <param name="currentTimestamp">the most recent sample.</param>
		/// <returns>True, if the algorithm has finished</returns>
		public bool IsDataCollectionFinished(long currentTimestamp)
		{
			if(State == enState.Running)
			{
				// The end check includes the boundary, matching the inclusive upper bound of the
				// peak window.
				if(currentTimestamp >= StartTime + SelectionDuration)
				{
					State = enState.Finished;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// performs the channel selection by choosing the channel which maximizes the amplitudes under the constraint of maximum consistency
		/// </summary>
		/// <param name="currentTimestamp">the current time</param>
		public void PerformChannelSelection(long currentTimestamp)
		{			
			// Selection runs only after IsDataCollectionFinished has switched the state; otherwise
			// the previous SelectedChannel stays.
			if(State != enState.Finished)
			{
				return;
			}
			lock(accessLock)
			{
				// Elapsed time since start, used to drop channels whose beats stopped early.
				long t = currentTimestamp - StartTime;

				Dictionary<int, double> inconsistentChannels = new Dictionary<int, double>();
				
				// first find the most consistent channel
				double minCV = double.MaxValue;
				int mostConsistentChannel = -1;
				foreach(var channel in channelStatistics.Keys)
				{
                    // A channel qualifies with at least two intervals and if the elapsed time is
                    // within (count + 3) mean intervals. For example, 10 intervals of mean 800
                    // allow t up to 10400; a channel that went silent longer ago is excluded.
                    Statistic statistic = channelStatistics[channel].RRStatistic;
					// this channels mesurement does not have to be expected to be stopped.
                    if(statistic.Count > 1 && t <= (statistic.Count + 3) * statistic.Mean)
					{
						// The absolute value is used, so a negative mean interval cannot produce a
						// spuriously low CV.
						double currentCV = Math.Abs(statistic.CV);
						if(minCV > currentCV)
						{
							minCV = currentCV;
							mostConsistentChannel = channel;
						}
						// Despite its name, this map holds every qualifying channel with its CV,
						// and these are the candidates for the amplitude step.
						inconsistentChannels[channel] = currentCV;
					}
				}

				// second, select the channel with the max amplitude among all (almost) equaly consistent channels
				int maxAmplitudeChannel = -1;
				if(mostConsistentChannel != -1)
				{
					double maxAmplitude = double.MinValue;
				    foreach(KeyValuePair<int, double> pair in inconsistentChannels)
				    {
				        // Tolerance is absolute, not relative: minCV 0.02 plus 0.05 admits 0.07.
				        if(pair.Value <= minCV + AllowedCVDeviation)
				        {
				            Statistic statistic = channelStatistics[pair.Key].AmplitudeStatistic;
							// Strict comparison, so on equal mean amplitude the candidate
							// enumerated first wins.
							if(statistic.Count > 0 && statistic.Mean > maxAmplitude)
							{
								maxAmplitude = statistic.Mean;
								maxAmplitudeChannel = pair.Key;
							}
				        }
				    }
				}

				// Always overwritten: -1 if no channel qualified, discarding any earlier
				// selection.
				SelectedChannel = maxAmplitudeChannel;
			}
		}
	}
}
