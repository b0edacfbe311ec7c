/*
 * Averages one channel's raw samples over windows around heartbeat time stamps. Raw chunks go into
 * a ring buffer, and each heartbeat becomes a queued window from preHBInterval before it to
 * postHBInterval after it. Once a window lies wholly inside the buffered range, its samples,
 * scaled by ConversionFactor, are added to running per-sample sums that give the mean and standard
 * deviation. Start must be called first: it sizes the buffer and result arrays, and only then do
 * AddRawData and AddHBTimeStamp take effect. Results are raised through EvtAverageHB outside the
 * lock, once per averaged window and once more on Stop.
 */
namespace Branelor.CardioTools {
  using Branelor.DataStream;
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;

  /// <summary>
  /// Class to average and analyze heart beat trigger.
  /// </summary>
  public class HBAverager : CardioTool {
    /// <summary>
    /// Private structure, which contains timestamp from trigger and timestamps
    /// calculated by subtracting and adding by prehb and postHB Intervall
    /// </summary>
    private class TriggerInfo {
      public long Timestamp { get; }

      public long From { get; }

      public long To { get; }

      public TriggerInfo(long timestamp, long from, long to) {
        this.Timestamp = timestamp;
        this.From = from;
        this.To = to;
      }
    }

    public class AverageHBEventArgs : EventArgs {
      public int ChID { get; }

      public long From { get; }

      public long To { get; }

      public long[] MeanHB { get; }

      public long[] StdDev { get; }

      public int Samples { get; }

      public bool FirstAverage => Samples == 1;

      public AverageHBEventArgs(int chID, long from, long to, long[] mean, long[] stdDevs, int samples) {
        this.ChID = chID;
        this.From = from;
        this.To = to;
        this.MeanHB = mean;
        this.StdDev = stdDevs;
        this.Samples = samples;
      }
    }
    public delegate void AverageHBEventHandler(object sender, AverageHBEventArgs e);

    public event AverageHBEventHandler EvtAverageHB;

    public long Tick {
      get { return this.tick; }
      set { this.tick = value; }
    }

    /// <summary>
    /// The From and To bounds of this buffer decide whether a queued window can be read yet.
    /// </summary>
    private readonly RingBuffer<int> buffer = new RingBuffer<int>();
    private int bufferSize = 50;
    private long[] meanHB;
    private long[] stdDevs;
    private double[] sumsOfSquaredValues;
    private double[] sumsOfValues;
    private volatile bool running;
    private long tick = 100;

    /// <summary>
    /// Windows are handled in arrival order, so one that cannot be read yet holds back every later
    /// one.
    /// </summary>
    private readonly Queue<TriggerInfo> triggers = new Queue<TriggerInfo>();
    private long preHBInterval = -1;
    private long postHBInterval = -1;
    /// <summary>
    /// -1 means no chunk has arrived since the last ResetStartStopTimeStamps; Reset and Start leave
    /// these values unchanged.
    /// </summary>
    private long startTimeStamp = -1;
    private long stopTimeStamp = -1;
    /// <summary>
    /// Number of windows averaged since ResetResults; it is the divisor for the mean.
    /// </summary>
    private int samples;

    private readonly object syncLock = new object();
    public bool Running => this.running;
    public int BufferSize {
      get {
        return this.bufferSize;
      }
      set {
        this.bufferSize = value;
      }
    }

    /// <summary>
    /// Every new-data event from the buffer re-runs ProcessTriggers, so windows that were waiting
    /// for samples complete as data arrives.
    /// </summary>
    public HBAverager(int chID) {
      this.running = false;
      this.ChID = chID;
      buffer.EvtNewData += OnBufferEvtNewData;
    }

    private void OnBufferEvtNewData(object sender, RingBuffer<int>.NewDataEventArgs e) {
      ProcessTriggers();
    }

    private void ProcessTriggers() {
      var completedAverages = new List<AverageHBEventArgs>();
      lock (syncLock) {
        if (running) {
          while (triggers.Count > 0) {
            int[] data = null;
            var currentTrigger = triggers.Peek();
            if (currentTrigger != null && currentTrigger.From < buffer.From) {
              // The window starts before the oldest buffered sample and can never be read.
              triggers.Dequeue();
              continue;
            }
            // If the window ends past buffer.To, or Read returns null, data stays null and the
            // loop stops with the trigger still queued for the next call.
            if (currentTrigger != null &&
                buffer.From <= currentTrigger.From && currentTrigger.To <= buffer.To) {
              data = buffer.Read(currentTrigger.From, currentTrigger.To);
              if (data != null) {
                if (Average(data, out AverageHBEventArgs args))
                  completedAverages.Add(args);
                triggers.Dequeue();
              }
            }
            if (data == null)
              break;
          }
        }
      }
      // Handlers are invoked after syncLock has been released.
      foreach (var averageHBEventArgs in completedAverages) {
        EvtAverageHB?.Invoke(this, averageHBEventArgs);
      }
    }

    /// <summary>
    /// Uses only the first meanHB.Length samples of data. For example, values 10 then 14 give sums
    /// 24 and 296 over 2 samples, so the mean is 12 and the deviation is sqrt((296-288)/1),
    /// truncated to 2.
    /// </summary>
    private bool Average(int[] data, out AverageHBEventArgs averageHbEventArgs) {
      var resultMean = new List<long>();
      var resultStdDev = new List<long>();
      var resultAverages = 0;

      // When the window is shorter than the result arrays, nothing is accumulated and false is
      // returned, but ProcessTriggers still dequeues the trigger.
      if (meanHB.Length <= data.Length) {
        ++this.samples;

        for (var i = 0; i < meanHB.Length; i++) {
          var resultValue = data[i] * ConversionFactor;

          this.sumsOfValues[i] += resultValue;
          this.meanHB[i] = (long)(this.sumsOfValues[i] / this.samples);

          this.sumsOfSquaredValues[i] += ((double)resultValue * (double)resultValue);
          this.stdDevs[i] = CalculateStdDev(this.sumsOfSquaredValues[i], this.meanHB[i], this.samples);
        }

        if (this.samples > 0) {
          resultMean.AddRange(meanHB);
          resultStdDev.AddRange(stdDevs);
          resultAverages = this.samples;
        }
      }

      if (resultAverages > 0) {
        // From and To report the span of raw data received, not the trigger window.
        averageHbEventArgs = new AverageHBEventArgs(this.ChID, this.startTimeStamp, this.stopTimeStamp,
            resultMean.ToArray(), resultStdDev.ToArray(), resultAverages);
        return true;
      }

      averageHbEventArgs = null;
      return false;
    }

    /// <summary>
    /// Sample standard deviation with an n-1 divisor, computed from the sum of squares and the
    /// truncated mean; a single sample gives 0, which also avoids dividing by zero.
    /// </summary>
    private long CalculateStdDev(double newSum, double newMean, int newSampleCount) {
      if (newSampleCount == 1)
        return 0;
      else {
        return (long)Math.Sqrt((newSum -
                (newSampleCount * newMean * newMean)) / (newSampleCount - 1));
      }
    }

    /// <summary>
    /// sets the size of the pre-HB- and post-HB-interval.
    /// </summary>
    /// <param name="preHBInterval">The size of the pre-HB-interval in µs.</param>
    /// <param name="postHBInterval">The size of the post-HB-interval in µs.</param>
    private void SetIntervalSize(long preHBInterval, long postHBInterval) {
      if (Tick == -1)
        throw new Exception("Tick must not be equal to zero.");

      this.preHBInterval = preHBInterval;
      this.postHBInterval = postHBInterval;

      // Has to follow the assignments, because ResetResults sizes the arrays from the new
      // intervals, and the queued windows were built with the old ones.
      ResetResults();

      this.triggers.Clear();
    }

    /// <summary>
    /// Stops averaging and clears results, buffer and triggers, but keeps the intervals and the
    /// start and stop time stamps.
    /// </summary>
    public override void Reset() {
      lock (this.syncLock) {
        this.running = false;

        ResetResults();

        buffer.Reset(BufferSize, Tick);

        this.triggers.Clear();
      }
    }

    private void ResetResults() {
      long length = 0;
      // For example, a pre interval of 200, a post interval of 800 and a Tick of 100 give 10
      // samples. Before the first Start, both intervals are -1, so -2/100 truncates to 0.
      if (Tick > 0)
        length = (this.preHBInterval + this.postHBInterval) / Tick;

      this.meanHB = new long[length];
      this.stdDevs = new long[length];

      this.sumsOfSquaredValues = new double[length];

      this.sumsOfValues = new double[length];

      this.samples = 0;
    }

    public void ResetBuffer() {
      lock (this.syncLock) {
        this.triggers.Clear();
        buffer.Reset(BufferSize, Tick);
      }
    }

    public void ResetStartStopTimeStamps() {
      lock (this.syncLock) {
        startTimeStamp = -1;
        stopTimeStamp = -1;
      }
    }

    public void Start(long preHBInterval, long postHBInterval) {
      lock (this.syncLock) {
        // Only after the buffer, results and triggers are reset does running become true.
        buffer.Reset(BufferSize, Tick);
        SetIntervalSize(preHBInterval, postHBInterval);
        this.running = true;
      }
    }

    /// <summary>
    /// Has no effect unless the averager is running.
    /// </summary>
    public void AdjustIntervalSize(long preHBInterval, long postHBInterval) {
      lock (syncLock) {
        if (running) {
          SetIntervalSize(preHBInterval, postHBInterval);
        }
      }
    }

    /// <summary>
    /// Copies the results under the lock and raises one final event outside it, but only if at
    /// least one window was averaged. Queued triggers stay until the next Start clears them.
    /// </summary>
    public void Stop() {
      long resultStartTimeStamp = -1;
      long resultStopTimeStamp = -1;
      var resultMean = new List<long>();
      var resultStdDev = new List<long>();
      var resultAverages = 0;

      lock (this.syncLock) {
        resultStartTimeStamp = this.startTimeStamp;
        resultStopTimeStamp = this.stopTimeStamp;

        if (this.samples > 0) {
          resultMean.AddRange(meanHB);
          resultStdDev.AddRange(stdDevs);
          resultAverages = this.samples;
        }
        this.running = false;
        buffer.Reset();
      }

      if (resultAverages > 0) {
        EvtAverageHB?.Invoke(this, new AverageHBEventArgs(this.ChID, resultStartTimeStamp,
            resultStopTimeStamp, resultMean.ToArray(), resultStdDev.ToArray(), resultAverages));
      }
    }

    public void AddRawData(DataChunk<int> chunk) {
      lock (this.syncLock) {
        if (!running)
          return;
        if (startTimeStamp == -1)
          startTimeStamp = chunk.TimeStamp;
        // Marks the end of this chunk: for example, a chunk stamped 1000 with 5 samples and a Tick
        // of 100 gives 1500.
        stopTimeStamp = chunk.TimeStamp + chunk.Data.Length * Tick;
      }
      // Written after releasing syncLock; ProcessTriggers, run from the buffer's new-data event,
      // takes the lock on its own.
      buffer.Write(chunk);
    }

    public void AddHBTimeStamp(long timeStamp) {
      lock (this.syncLock) {
        if (running) {
          // For example, a time stamp of 5000 with a pre interval of 200 and a post interval of
          // 800 gives the window 4800 to 5800.
          var trigger = new TriggerInfo(timeStamp, timeStamp - preHBInterval, timeStamp + postHBInterval);
          triggers.Enqueue(trigger);
        }
      }
      // Runs straight away, in case the samples for this window are already buffered.
      ProcessTriggers();
    }
  }
}
