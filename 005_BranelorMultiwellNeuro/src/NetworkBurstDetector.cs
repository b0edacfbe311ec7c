/*
 * Routes bursts, grouped by well and channel, to one NetworkBurstDetectorAlgorithm per well, and
 * passes the algorithms' detection and spike-count-request events on as its own. In asynchronous
 * mode, packets first go through a DataQueue and are processed on its EvtData callback; otherwise
 * they are processed at once. Settings events copy thresholds to the matching algorithm, either
 * all three together or one named property by reflection. Bursts can also be cached per channel
 * and handed over as one timestamp-ordered batch. Detector keys combine the experiment Guid with
 * the well ID, so SetExperimentGuid rekeys them and clears the pending bursts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using GalmeNex;

namespace Branelor.Multiwell.Neuro
{
  public class NetworkBurstDetector
  {
    #region * event handler implementations

    /// <summary>
    /// Raised when the queue starts or finishes and when the watchdog clears an oversized queue.
    /// </summary>
    public event EventHandler<StateEventArgs> EvtState;
    public class StateEventArgs : EventArgs
    {
      #region - properties & ctor

      public long TimeStamp { get; }
      public int ID { get; }
      public string Name { get; }
      public NetworkBurstDetector.enState State { get; }

      public StateEventArgs(long timeStamp, int id, string name, NetworkBurstDetector.enState state)
      {
        this.TimeStamp = timeStamp;
        this.ID = id;
        this.Name = name;
        this.State = state;
      }

      #endregion
    }

    public enum enState
    {
      DataQueueStarted,
      DataQueueFinished,
      DataQueueCleared,
      UpdateSettings,
      UpdateSettingsFinished,
    }
    /// <summary>
    /// Forwarded on every queue watchdog report, before the size limit is checked, so listeners
    /// also see sizes that trigger a clear.
    /// </summary>
    public event EventHandler<Branelor.InstrumentBase.WatchdogEventArgs> EvtWatchdog;
    /// <summary>
    /// Raised only by Start in asynchronous mode, and reports the limit values set at that moment.
    /// </summary>
    public event EventHandler<QueueLimitEventArgs> EvtQueueLimit;
    public class QueueLimitEventArgs : EventArgs
    {
      #region - properties & ctor

      public int ID { get; }
      public string Name { get; }
      public bool DataQueueLimited { get; }
      public long DataQueueMaxSize { get; }

      public QueueLimitEventArgs(int id, string name, bool dataQueueLimited, long dataQueueMaxSize)
      {
        this.ID = id;
        this.Name = name;
        this.DataQueueLimited = dataQueueLimited;
        this.DataQueueMaxSize = dataQueueMaxSize;
      }

      #endregion
    }

    public event EventHandler<Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.NetworkBurstEventArgs> EvtNetworkBurstDetected;

    public event EventHandler<Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.SpikeCountRequestEventArgs> EvtRequestSpikeCount;

    #endregion # event handler implementations


    #region * private fields
    /// <summary>
    /// Created only when Asynchron is true and null otherwise, so each use is guarded by Asynchron
    /// or a null-conditional call.
    /// </summary>
    private DataQueue<Dictionary<WellIdentifier, Dictionary<int, List<Burst>>>> burstQueue;
    /// <summary>
    /// The limit is checked only in the watchdog handler, not when Work adds packets, so the queue
    /// can exceed it between watchdog reports.
    /// </summary>
    private bool burstQueueLimit;
    private long maxBurstQueueSize;
    /// <summary>
    /// Guards burstCache between CollectBurst and AnalyzeCollectedBursts.
    /// </summary>
    private object syncLock = new object();
    #endregion


    #region * fields & properties

    public NetworkBurstDetectorSettings Settings { get; }

    private Dictionary<WellIdentifier, NetworkBurstDetectorAlgorithm> nbDetectors = new Dictionary<WellIdentifier, NetworkBurstDetectorAlgorithm>();
    /// <summary>
    /// Nested as well, then channel, then burst timestamp; a second burst with the same timestamp
    /// on the same channel replaces the first.
    /// </summary>
    private Dictionary<WellIdentifier, Dictionary<int, Dictionary<long, Burst>>> burstCache = new Dictionary<WellIdentifier, Dictionary<int, Dictionary<long, Burst>>>();
    public bool Asynchron { get; }
    public int ID { get; }
    public string Name { get; }

    private Guid experimentGuid = Guid.Empty;

    #endregion

    public NetworkBurstDetector(int id, string name, bool asynchron)
    {
      this.ID = id;
      this.Name = name;
      this.Asynchron = asynchron;

      if (this.Asynchron)
      {
        // create the burst queue and associated events
        this.burstQueue = new DataQueue<Dictionary<WellIdentifier, Dictionary<int, List<Burst>>>>("Branelor.DataQueue");
        this.burstQueue.Name = name;
        this.burstQueue.EvtData += this.OnBurstQueueEvtData;
        this.burstQueue.EvtState += this.OnBurstQueueEvtState;
        this.burstQueue.EvtWatchdog += this.OnBurstQueueEvtWatchdog;
      }

      this.Settings = new NetworkBurstDetectorSettings();
      // A per-well change applies to one detector; a full reset reapplies every well's settings.
      Settings.EvtWellReset += OnDetectorSettingsChanged;
      Settings.EvtReset += OnSettingsReset;
    }

    private void OnSettingsReset(object sender, BaseInstrumentSettings<NetworkBurstDetectorAlgorithmSettings>.ResetEventArgs e)
    {
      foreach (var setting in Settings.AlgorithmSettings.Get())
      {
        UpdateDetectorSettings(setting.Value);
      }
    }

    private void OnBurstQueueEvtData(object sender, Dictionary<WellIdentifier, Dictionary<int, List<Burst>>> burstPacket)
    {
      this.DoWork(burstPacket);
    }

    private void OnBurstQueueEvtState(object sender, Branelor.DataStream.DataQueueState e)
    {
      enState dataQueueState;
      // Any queue state other than Started or Finished throws inside the queue's event callback.
      switch (e.State)
      {
        case Branelor.DataStream.enDataQueueState.Started:
          dataQueueState = NetworkBurstDetector.enState.DataQueueStarted;
          break;
        case Branelor.DataStream.enDataQueueState.Finished:
          dataQueueState = NetworkBurstDetector.enState.DataQueueFinished;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      EvtState?.Invoke(this, new StateEventArgs(e.TimeStamp, this.ID, this.Name, dataQueueState));
    }

    private void OnBurstQueueEvtWatchdog(object sender, Branelor.DataStream.DataQueueWatchdog e)
    {
      EvtWatchdog?.Invoke(this, new Branelor.InstrumentBase.WatchdogEventArgs(e.TimeStamp, this.ID, this.Name, e.DataQueueSize));
      // The queue is cleared only when the limit is enabled and the size is strictly above the
      // maximum: with a maximum of 100, a size of 100 is kept and 101 clears every queued packet,
      // not just the excess.
      if (!this.burstQueueLimit || e.DataQueueSize <= this.maxBurstQueueSize)
        return;
      this.burstQueue.Clear();
      EvtState?.Invoke(this, new StateEventArgs(e.TimeStamp, this.ID, this.Name, NetworkBurstDetector.enState.DataQueueCleared));
    }

    /// <summary>
    /// Call this before Start so that the EvtQueueLimit report matches the limit the watchdog will
    /// use.
    /// </summary>
    public void SetBurstQueueLimit(bool enable, long maxItems)
    {
      this.burstQueueLimit = enable;
      this.maxBurstQueueSize = maxItems;
    }

    public void Work(Dictionary<WellIdentifier, Dictionary<int, List<Burst>>> burstPacket)
    {
      // In asynchronous mode this returns after enqueueing, and DoWork runs later through
      // OnBurstQueueEvtData.
      if (Asynchron)
        this.burstQueue.Add(burstPacket);
      else
        this.DoWork(burstPacket);
    }

    private void DoWork(Dictionary<WellIdentifier, Dictionary<int, List<Burst>>> burstPacket)
    {
      // Wells run in parallel; each task reads the shared dictionaries and feeds only its own
      // well's algorithm. Wells without a detector are silently skipped.
      Parallel.ForEach(burstPacket.Keys, (wellID) =>
      {
        if (!this.nbDetectors.ContainsKey(wellID))
          return;
        this.nbDetectors[wellID].AddBursts(burstPacket[wellID]);
      });
    }


    private void Initialize()
    {
    }

    public void AddDetector(WellIdentifier wellID)
    {
      NetworkBurstDetectorAlgorithm nbDetector = new NetworkBurstDetectorAlgorithm(wellID.ID);

      nbDetector.EvtNetworkBurstDetected += this.OnNetworkBurstDetected;
      nbDetector.EvtRequestSpikeCount += this.OnRequestSpikeCount;
      // Dictionary.Add throws if this well already has a detector.
      this.nbDetectors.Add(wellID, nbDetector);
      if (!Settings.Contains(wellID))
      {
        // The channel count comes from the plate's recording electrodes for this well, or 12 if
        // the plate does not list the well.
        int maxNumberChannels = Settings.Plate.Wells.ContainsKey(wellID.ID) ? Settings.Plate.Wells[wellID.ID].RecordingElectrodes.Count : 12;
        Settings.Add(wellID, new NetworkBurstDetectorAlgorithmSettings(wellID.ID));
        Settings.AlgorithmSettings[wellID].SetMaxNumberChannels(maxNumberChannels);
      }

      // Thresholds are pushed whether the settings were just created or already existed.
      UpdateDetectorSettings(Settings.AlgorithmSettings[wellID]);
    }

    public void RemoveAllDetectors()
    {
      foreach (var key in nbDetectors.Keys)
      {
        // Unsubscribing first means the discarded algorithms no longer call back into this
        // instance.
        nbDetectors[key].EvtNetworkBurstDetected -= this.OnNetworkBurstDetected;
        nbDetectors[key].EvtRequestSpikeCount -= this.OnRequestSpikeCount;
      }

      nbDetectors.Clear();
      // Settings are cleared too, so the next AddDetector creates fresh settings for each well.
      Settings.ClearSettings();
    }

    private void OnDetectorSettingsChanged(object sender, BaseInstrumentSettings<NetworkBurstDetectorAlgorithmSettings>.WellResetEventArgs e)
    {
      if (Settings.Contains(e.Well))
      {
        // "All" means the whole settings object changed; otherwise LastChanged names a single
        // property.
        if (e.LastChanged == "All")
        {
          UpdateDetectorSettings(e.Settings);
        }
        else
        {
          string propertyName = e.LastChanged;
          // The named property is copied by reflection to the algorithm property of the same name.
          // Both objects must have it, or an ArgumentException is thrown. Wells without a detector
          // are ignored.
          PropertyInfo settingsProperty = e.Settings.GetType().GetProperty(propertyName);

          if (nbDetectors.ContainsKey(e.Well))
          {
            PropertyInfo neuronProperty = nbDetectors[e.Well].GetType().GetProperty(propertyName);
            if (neuronProperty != null && settingsProperty != null)
            {
              neuronProperty.SetValue(
              nbDetectors[e.Well], settingsProperty.GetValue(e.Settings, null), null);
            }
            else
            {
              throw new ArgumentException("Property " + propertyName + " does not exist for the NetworkBurstDetector with ID " + e.Settings.ID.ToString());
            }
          }
        }
      }
    }
    private void OnNetworkBurstDetected(object sender, Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.NetworkBurstEventArgs e)
    {
      EvtNetworkBurstDetected?.Invoke(this, e);
    }

    private void OnRequestSpikeCount(object sender, Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.SpikeCountRequestEventArgs e)
    {
      EvtRequestSpikeCount?.Invoke(this, e);
    }

    public void Start()
    {
      this.Initialize();
      if (!this.Asynchron)
        return;
      // The limit is reported before the queue starts.
      EvtQueueLimit?.Invoke(this, new QueueLimitEventArgs(ID, Name, this.burstQueueLimit, this.maxBurstQueueSize));
      this.burstQueue.Start();
    }

    public void Finish()
    {
      if (!this.Asynchron)
        return;
      this.burstQueue.Finish();
    }

    public void Break()
    {
      if (!this.Asynchron)
        return;
      this.burstQueue.Break();
    }
    #region * methods

    public void Reset()
    {
      // Reset and Flush only delegate to each well's algorithm, in dictionary order.
      foreach (var key in nbDetectors.Keys)
      {
        nbDetectors[key].Reset();
      }
    }

    public void Flush()
    {
      foreach (var key in nbDetectors.Keys)
      {
        nbDetectors[key].Flush();
      }
    }

    #endregion #methods

    #region C O L L E C T   B U R S T S   A T   O N E   T I M E   A N D   A N A L Y Z E   A L L   T O G E T H E R

    private void UpdateDetectorSettings(NetworkBurstDetectorAlgorithmSettings settings)
    {
      // The key is rebuilt from the current experimentGuid, so settings reach a detector only if
      // its key carries that same Guid.
      WellIdentifier wID = new WellIdentifier(experimentGuid, settings.ID);
      if (nbDetectors.ContainsKey(wID))
      {
        nbDetectors[wID].MinChannelsActive = settings.MinChannelsActive;
        nbDetectors[wID].MinSimultaneousChannels = settings.MinSimultaneousChannels;
        nbDetectors[wID].MaxSpikeBurstDecisionDelay = settings.MaxSpikeBurstDecisionDelay;
      }
    }

    /// <summary>Stores all bursts until they are analyzed at once.</summary>
    public void CollectBurst(int channelID, Burst burst)
    {

      lock (syncLock)
      {
        // The channel is mapped to its well through the plate layout; bursts on channels that
        // belong to no well are dropped.
        InfoWell well = Settings.Plate.GetWell(channelID);

        if (well == null)
        {
          return;
        }
        WellIdentifier wellID = new WellIdentifier(experimentGuid, well.ID);

        // Well and channel entries are created the first time they are needed.
        if (!this.burstCache.ContainsKey(wellID))
          this.burstCache.Add(wellID, new Dictionary<int, Dictionary<long, Burst>>());
        if (!this.burstCache[wellID].ContainsKey(channelID))
          this.burstCache[wellID].Add(channelID, new Dictionary<long, Burst>());
        this.burstCache[wellID][channelID][burst.Timestamp] = burst;
      }
    }

    /// <summary>Analyzes all collected bursts at once. Afterwards, the cache is cleared.</summary>
    public void AnalyzeCollectedBursts()
    {
      lock (syncLock)
      {
        // An empty cache returns early, so the algorithms get no empty call.
        if (this.burstCache.Count <= 0)
          return;
        // The cache is reshaped into the packet format Work takes, with each channel's bursts
        // sorted by timestamp. For example, bursts collected at 300, 100 and 200 arrive as 100,
        // 200, 300. DoWork runs synchronously here even in asynchronous mode, bypassing the queue.
        this.DoWork(this.burstCache.ToDictionary(x => x.Key, x => x.Value.ToDictionary(y => y.Key, y => y.Value.Values.OrderBy(z => z.Timestamp).ToList<Burst>())));
        // The cache is cleared while still locked, so bursts collected at the same time wait for
        // the lock and go into the next batch.
        this.burstCache.Clear();
      }
    }

    /// <summary>Sets the timestamp for all network burst detectors.</summary>
    public void SetCurrentTimestamp(long timeStamp)
    {
      // Each algorithm receives the same timestamp.
      foreach (var detector in nbDetectors.Values)
      {
        detector.SetCurrentTimestamp(timeStamp);
      }
    }

    public void SetExperimentGuid(Guid experimentGuid)
    {
      this.experimentGuid = experimentGuid;
      Settings.SetExperimentGuid(experimentGuid);
      // Cached bursts are keyed with the old Guid and would match no detector after rekeying, so
      // DoWork would skip them.
      this.burstQueue?.Clear();
      this.burstCache?.Clear();
      // Only the keys change; the algorithm instances and their event subscriptions are kept.
      // ToDictionary throws if two detectors share a well ID.
      var newDetectors = nbDetectors.ToDictionary(x => new WellIdentifier(experimentGuid, x.Key.ID), x => x.Value);
      this.nbDetectors = newDetectors; // Assign the new dictionary with the updated keys
    }

    #endregion C O L L E C T   B U R S T S   A T   O N E   T I M E   A N D   A N A L Y Z E   A L L   T O G E T H E R

  }
}
