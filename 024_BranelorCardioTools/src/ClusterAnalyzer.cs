using Branelor.MathTools;
using System;
using System.Collections.Generic;

namespace Branelor.CardioTools {
  /// <summary>
  /// Class to analyze NA-Peaks of a cluster of HP channels. Sets of heartbeat 
  /// timestamps (NA-Peaks) belonging to a common heartbeat of the cardiac 
  /// muscle cell culture are detected. The NA-Peaks are added by the NewHB()
  /// function.
  /// </summary>
  public class ClusterAnalyzer {
    public class NaPeak2DEventArgs : EventArgs {
      public NaPeak2D NaPeak2D { get; }

      public NaPeak2DEventArgs(NaPeak2D naPeak2D) {
        this.NaPeak2D = naPeak2D;
      }
    }

    public event Action<TimeStampQueue.ErrorEventArgs> EvtError;
    public event Action<NaPeak2DEventArgs> EvtNaPeak2D;

    /// <summary>
    /// Value given to channels without a time stamp when a beat is assembled.
    /// </summary>
    private const int missingData = -1;

    private int clusterID = -1;

    // Queues for all MEA channels
    private readonly Dictionary<int, TimeStampQueue> channelQueues = new Dictionary<int, TimeStampQueue>();

    public long PropagationTime { get; set; }

    public int MinimumClusterChannels { get; set; }

    public long Tick { get; set; }

    /// <summary>
    /// The progress (i.e. the time up to which triggers are definitely known)
    /// calculated as the minimum progress of all channels.
    /// </summary>
    private long progress;

    /// <summary>
    /// Guards the progress value and the queue scan, because channel updates may come in from
    /// several threads.
    /// </summary>
    private readonly object analysisLock = new object();

    public ClusterAnalyzer(int clusterID) {
      this.clusterID = clusterID;
    }

    /// <summary>
    /// Add a channel to be analyzed for heart beats
    /// </summary>
    /// <param name="chID"></param>
    /// <param name="analyze">Indicates if the given channel should be considered in the cluster analysis.</param>
    public void AddChannel(int chID, int x, int y, bool analyze = true) {
      var timeStampQueue = new TimeStampQueue(chID, x, y, analyze);
      timeStampQueue.EvtError += OnChannelQueueEvtError;
      channelQueues.Add(chID, timeStampQueue);
    }

    private void OnChannelQueueEvtError(TimeStampQueue.ErrorEventArgs e) {
      EvtError?.Invoke(e);
    }

    /// <summary>
    /// Remove all channels to be analyzed
    /// </summary>
    public void RemoveChannels() {
      foreach (var channelQueue in channelQueues.Values) {
        channelQueue.EvtError -= OnChannelQueueEvtError;
      }
      channelQueues.Clear();
    }

    /// <summary>
    /// Set if given channel should be set active or not in the cluster
    /// analysis.
    /// </summary>
    /// <param name="channelID"></param>
    /// <param name="analyze"></param>
    public void SetChannelActive(int channelID, bool analyze) {
      if (channelQueues.ContainsKey(channelID))
        channelQueues[channelID].Analyze = analyze;
    }

    /// <summary>
    /// Notifies the cluster analyzer that a new heartbeat occurred for a channel.
    /// </summary>
    /// <param name="chID">The id of the channel.</param>
    /// <param name="timeStamp">The timeStamp of the heartbeat.</param>
    public void NewHB(int chID, long timeStamp) {
      if (!channelQueues.ContainsKey(chID))
        return;

      if (!channelQueues[chID].Analyze)
        return;

      channelQueues[chID].Enqueue(timeStamp);

      // Every enqueue runs a new analysis pass, so a single call may finish several beats.
      AnalyzeTimeStamps();
    }

    /// <summary>
    /// Notifies the cluster analyzer that a certain amount of new heartbeats occurred for 
    /// given channels.
    /// </summary>
    /// <param name="dictHB">A dictionary which contains all timestamps for every channel.</param>
    public void NewHBs(Dictionary<int, long> dictHB) {
      foreach (var element in dictHB)
        NewHB(element.Key, element.Value);
    }

    /// <summary>
    /// Notifies the cluster analyzer that a cluster channel is evaluated to a certain time stamp.
    /// This is used to indicate that no trigger happened at this channel.
    /// </summary>
    /// <param name="chID">The ID of the cluster channel.</param>
    /// <param name="timeStamp">The evaluation time stamp of the channel.</param>
    public void SetProgress(int chID, long timeStamp) {
      if (!channelQueues.ContainsKey(chID))
        return;

      if (!channelQueues[chID].Analyze)
        return;

      channelQueues[chID].SetProgress(timeStamp);

      // Moving a channel's progress forward can finish a beat even without a new time stamp,
      // because the minimum progress across channels may rise.
      AnalyzeTimeStamps();
    }

    /// <summary>
    /// Notifies the cluster analyzer that a cluster channels are evaluated to certain time stamps.
    /// This is used to indicate that no triggers happened at that channels.
    /// </summary>
    /// <param name="dictTS">A dictionary which contains the individual channel progresses.</param>
    public void SetProgress(Dictionary<int, long> dictTS) {
      foreach (var element in dictTS)
        SetProgress(element.Key, element.Value);
    }

    /// <summary>
    /// Notifies the cluster analyzer that the cluster channels are evaluated
    /// up to given time stamp.
    /// This is used to flush remaining time stamps used during cluster aanalysis
    /// and to deliver all possible NA Peaks within the cluster.
    /// </summary>
    /// <param name="timeStampTo">The evaluation time stamp of the channel.</param>
    public void Flush(long timeStampTo) {
      foreach (var channelQueue in channelQueues.Values) {
        // Only analyzed channels are moved forward here. The analysis then runs once inside this
        // method.
        if (channelQueue.Analyze)
          channelQueue.SetProgress(timeStampTo);
      }
      AnalyzeTimeStamps();
    }

    /// <summary>
    /// Checks if new heartbeat or NA-peak events shall be raised.
    /// </summary>
    private void AnalyzeTimeStamps() {
      var naPeak2Dnew = new List<NaPeak2D>();

      // Peaks are only collected while the lock is held. They are raised after it is released, so
      // a subscriber that calls back into this analyzer cannot deadlock.
      lock (analysisLock) {
        // get the current progress as the minimum progress of all analyzed channels
        var currentProgress = long.MaxValue;
        // Channels with Analyze off do not hold back progress. If none are active, currentProgress
        // stays at long.MaxValue.
        foreach (var channelQueue in channelQueues.Values)
          if (channelQueue.Analyze) {
            var progressTimeStamp = channelQueue.GetProgress();
            // Progress is the slowest channel's progress, because no earlier time stamp can still
            // arrive after that point.
            if (progressTimeStamp < currentProgress)
              currentProgress = progressTimeStamp;
          }

        // check if we can shortcut
        if (currentProgress <= progress)
          return;
        // set the new progress
        progress = currentProgress;

        // loop until we have accounted for all channel time stamp queues
        for (; ; ) {
          // create a list which contains time stamps of one heartbeat
          var listOfHbTimeStamps = new Dictionary<int, long>();

          // search the list of time stamps to find out the earliest one
          // and fetch the next heartbeat high speed timestamps from all active channels
          var earliestTimeStamp = long.MaxValue;
          // Every channel is peeked here, including inactive ones. Those usually return nothing
          // because NewHB does not enqueue for them.
          foreach (var channelQueue in channelQueues.Values) {
            var timeStamp = channelQueue.Peek();
            if (timeStamp != null) {
              var tsValue = timeStamp.GetValueOrDefault();
              listOfHbTimeStamps.Add(channelQueue.ID, tsValue);
              if (tsValue < earliestTimeStamp)
                earliestTimeStamp = tsValue;
            }
          }

          // get out of while loop if no time stamps available anymore
          if ((currentProgress - earliestTimeStamp >= PropagationTime ||
            listOfHbTimeStamps.Count == channelQueues.Count) &&
            listOfHbTimeStamps.Count != 0) {
            // new NA peak candidate or incomplete line
            var data = new List<DataXY>();
            var interpolate = new List<DataXY>();
            // Every channel ends up in exactly one list. A stamp more than PropagationTime after
            // the earliest one belongs to a later beat and is interpolated here instead.
            foreach (var chID in channelQueues.Keys) {
              // add channels to data if the time stamp is within the specified propagation time relative to the minimum value.
              var dataXy = new DataXY() { ChID = chID, X = channelQueues[chID].X, Y = channelQueues[chID].Y, Value = missingData };
              // check if the channel has a timestamp
              if (listOfHbTimeStamps.ContainsKey(chID)) {
                // The real stamp is kept even for late channels, although Interpolate receives it
                // in the interpolate list.
                dataXy.Value = listOfHbTimeStamps[chID];
                // take time stamps only if they are not too late for current NaPeak2D
                if (listOfHbTimeStamps[chID] - earliestTimeStamp <= PropagationTime)
                  data.Add(dataXy);
                else
                  interpolate.Add(dataXy);
              } else
                interpolate.Add(dataXy);
            }

            // do some interpolation if there are enough channels
            NaPeak2D naPeak2D;
            // When too few channels fall inside the window, naPeak2D stays null and no peak is
            // created.
            if (CreateNaPeak2D(data, interpolate, out naPeak2D))
              naPeak2Dnew.Add(naPeak2D);

            // remove the time stamp from the appropriate queue if it is not overdue.
            foreach (var dataXy in data) {
              // When no peak was made, stamps at or beyond progress + PropagationTime are left in
              // the queue.
              if (naPeak2D != null || dataXy.Value < currentProgress + PropagationTime) {
                channelQueues[dataXy.ChID].Dequeue();
              }
            }

          } else {
            // we found out that we have no time stamps to evaluate
            break;
          }
        }
      }

      // notify subscribers when detached from lock to avoid deadlocks
      foreach (var naPeak2D in naPeak2Dnew)
        EvtNaPeak2D?.Invoke(new NaPeak2DEventArgs(naPeak2D));
    }

    /// <summary>
    /// Returns a modified NaPeak2D object. The modification means that the channel with
    /// the given channelID gets the given new time stamp. The NaPeak2D given as a basis will not be modified. 
    /// Instead a new NaPeak2D is created and returned. The input parameter naPeak2D can be null.
    /// </summary>
    /// <param name="naPeak2D">The NaPeak2D object containing the original data.</param>
    /// <param name="channelID">The ID of the channel to be modified.</param>
    /// <param name="newTimeStamp">The new time stamp of the channel.</param>
    /// <returns></returns>
    public NaPeak2D GetModifiedNaPeak2D(NaPeak2D naPeak2D, int channelID, long newTimeStamp) {
      // Returns null when the source is null, the channel is not part of the peak, or any channel
      // in the peak has no queue.
      var modifiedNaPeak2D = default(NaPeak2D);

      // do original napeak data exist?
      if (naPeak2D == null)
        return null;

      // does this napeak not contain an interpolated latenices dataset of the specified channel?
      if (!naPeak2D.Latencies.ContainsKey(channelID) && !naPeak2D.InterpolatedLatencies.ContainsKey(channelID))
        return null;

      // do we have a channel queue for this channel?
      if (!channelQueues.ContainsKey(channelID))
        return null;

      // yes, so use the old latencies except for the replaced one
      var data = new List<DataXY>();
      var interpolatedData = new List<DataXY>();

      // add to data
      foreach (var nl in naPeak2D.Latencies) {
        if (!channelQueues.ContainsKey(nl.Key))
          return null;

        // The replaced channel is skipped here and added again below with its new stamp.
        if (nl.Key != channelID) {
          var dataXy = new DataXY();
          dataXy.ChID = nl.Key;
          dataXy.X = channelQueues[dataXy.ChID].X;
          dataXy.Y = channelQueues[dataXy.ChID].Y;
          // Latencies are stored relative to the peak time stamp, so absolute times are rebuilt by
          // adding it back.
          dataXy.Value = naPeak2D.TimeStamp + nl.Value;
          data.Add(dataXy);
        }
      }
      // add to interpolated data
      foreach (var nl in naPeak2D.InterpolatedLatencies) {
        if (!channelQueues.ContainsKey(nl.Key))
          return null;

        if (nl.Key != channelID) {
          var dataXy = new DataXY();
          dataXy.ChID = nl.Key;
          dataXy.X = channelQueues[dataXy.ChID].X;
          dataXy.Y = channelQueues[dataXy.ChID].Y;
          // Value is left at its default because these channels are computed again by
          // interpolation.
          interpolatedData.Add(dataXy);
        }
      }

      // add our replaced data value
      var dataXynew = new DataXY();
      dataXynew.ChID = channelID;
      dataXynew.X = channelQueues[dataXynew.ChID].X;
      dataXynew.Y = channelQueues[dataXynew.ChID].Y;
      dataXynew.Value = newTimeStamp;

      // find out where to insert the channel
      var idx = data.Count;
      // Inserts before the first larger ChID, which keeps data sorted by channel as long as it was
      // sorted already.
      for (var k = 0; k < data.Count; k++)
        if (data[k].ChID > channelID) {
          idx = k; break;
        }

      // insert it (inside the list means a sorted list for building latencies correctly)
      data.Insert(idx, dataXynew);

      // do some interpolation and create the napeak2d instance
      if (!CreateNaPeak2D(data, interpolatedData, out modifiedNaPeak2D, true))
        return null;

      // mark it as manually modified
      modifiedNaPeak2D.ModifiedByUser = true;

      // return it
      return modifiedNaPeak2D;
    }

    /// <summary>
    /// Creates a NaPeak2D object containing channel latency data relative to a common heart beat.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="interpolate"></param>
    /// <param name="naPeak2D"></param>
    /// <param name="allowAndTrimOverrunningInterpolatedLatencies"></param>
    /// <returns></returns>
    private bool CreateNaPeak2D(List<DataXY> data, List<DataXY> interpolate, out NaPeak2D naPeak2D, bool allowAndTrimOverrunningInterpolatedLatencies = false) {
      // do some interpolation if there are enough channels
      if (data.Count >= MinimumClusterChannels) {
        var earliestTimeStamp = long.MaxValue;
        foreach (var dataXy in data)
          if (dataXy.Value < earliestTimeStamp) earliestTimeStamp = dataXy.Value;

        var newNaPeak2D = new NaPeak2D();
        newNaPeak2D.ClusterID = clusterID;
        newNaPeak2D.PaceMakerID = 0;
        newNaPeak2D.TimeStamp = earliestTimeStamp;

        // Starts at PropagationTime, so an overrunning interpolated latency is trimmed to at least
        // the propagation window.
        var highestLatency = PropagationTime;
        foreach (var dataXy in data) {
          // The earliest channel gets latency 0 and all others are non-negative offsets from it.
          var lat = dataXy.Value - earliestTimeStamp;
          newNaPeak2D.Latencies.Add(dataXy.ChID, lat);
          if (lat > highestLatency) highestLatency = lat;
        }

        // get the interpolated values
        foreach (var interpolatedXy in Interpolate.InterpolateMissingData(data, interpolate)) {
          // retrieve the (from sampling rate) cleaned version of the latency
          var latency = ((interpolatedXy.Value / Tick) * Tick) - earliestTimeStamp;
          // skip if too late
          if (latency <= PropagationTime)
            newNaPeak2D.InterpolatedLatencies.Add(interpolatedXy.ChID, latency);
          else if (allowAndTrimOverrunningInterpolatedLatencies)
            newNaPeak2D.InterpolatedLatencies.Add(interpolatedXy.ChID, highestLatency);
        }

        naPeak2D = newNaPeak2D;
        return true;
      }

      naPeak2D = null;
      return false;
    }

    /// <summary>
    /// Reset the cluster analysis.
    /// </summary>
    public void Reset() {
      foreach (var channelQueue in channelQueues.Values) {
        channelQueue.Reset();
      }
      // Setting progress to zero lets the next analysis pass run again after the queues are
      // cleared.
      this.progress = 0;
    }
  }
}
