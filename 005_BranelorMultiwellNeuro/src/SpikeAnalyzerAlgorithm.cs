/*
 * Counts one channel's spike time stamps into fixed-width bins, either as a running continuous
 * histogram or as a PSTH around trigger times. Continuous mode keeps a growing list of bins plus
 * copies of the bins changed since the last report; triggered mode passes the stamps to a PSTH
 * object. settingsLock guards the bins and the PSTH, while modeSwitchMutex keeps mode switches
 * from interleaving with incoming data. Each data call and each change of bin width or trigger
 * window ends in SendSpikeCount, which reports either the PSTH or the changed bins. Entering
 * triggered mode or adding a trigger raises a request for older stamps so that spikes before the
 * trigger can be replayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Branelor.InstrumentBase;
using Branelor.Tools;
using Branelor.NeuroTools;


namespace Branelor.Multiwell.Neuro
{
    public class SpikeAnalyzerAlgorithm : IDisposable
    {
        #region Events

        public event EventHandler<PSTHEventArgs> EvtPSTH;
        public event EventHandler<ContinuousHistogramEventArgs> EvtContinuousHistogram;
        public event EventHandler<RequestTimeStampsEventArgs> EvtRequestTimeStamps;

        #endregion // Events


        #region Enumerator

        public enum enAnalysisMode { Continuous, Triggered }

        #endregion


        #region Properties

        public int ID { get; }

        /// <summary>
        /// Only stored; unlike the three setters below, it does not reset the counts.
        /// </summary>
        public long Tick
        {
            get => tick;

            set
            {
                lock (settingsLock)
                {
                    tick = value;
                }
            }
        }

        /// <summary>
        /// Setting this, PreTriggerDuration or PostTriggerDuration rounds the window to the bin
        /// width, rebuilds the bins and raises a spike-count event while settingsLock is held, so
        /// event handlers run under the lock.
        /// </summary>
        public long BinWidth
        {
            get => binWidth;

            set
            {
                lock (settingsLock)
                {
                    binWidth = value;
                    KeepRepeatsAndReset();
                }
            }
        }

        public long PreTriggerDuration
        {
            get => preTrigger;

            set
            {
                lock (settingsLock)
                {
                    preTrigger = value;
                    KeepRepeatsAndReset();
                }
            }
        }

        public long PostTriggerDuration
        {
            get => postTrigger;

            set
            {
                lock (settingsLock)
                {
                    postTrigger = value;
                    KeepRepeatsAndReset();
                }
            }
        }

        public enAnalysisMode AnalysisMode { get; private set; }

        #endregion // Properties


        #region Fields
        private readonly object settingsLock = new object();

        /// <summary>
        /// A Mutex is owned by the thread that waits on it, so each ReleaseMutex below has to run
        /// on the same thread as its WaitOne.
        /// </summary>
        private Mutex modeSwitchMutex = new Mutex();

        private long tick = 1;
        /// <summary>
        /// The default post-trigger window holds 500 / 50 = 10 bins and the pre-trigger window
        /// holds 4.
        /// </summary>
        private long binWidth = Branelor.Tools.Convert.Time("50 ms");
        private long preTrigger = Branelor.Tools.Convert.Time("200 ms");
        private long postTrigger = Branelor.Tools.Convert.Time("500 ms");

        // Continues Mode
        private List<PSTHBin> continuousBins = new List<PSTHBin>();
        /// <summary>
        /// Keyed by BinIndex rather than by list position, so trimming the front of continuousBins
        /// does not shift the keys.
        /// </summary>
        private Dictionary<int, PSTHBin> modifiedContinuousBins = new Dictionary<int, PSTHBin>();

        /// <summary>
        /// Null in continuous mode; it is created when triggered mode is entered or by
        /// StartNewTrigger.
        /// </summary>
        private PSTH psth;

        #endregion // Fields


        #region Constructors

        /// <summary>
        /// With a null list, the continuous bins start at time 0.
        /// </summary>
        public SpikeAnalyzerAlgorithm(int chID)
        {
            ID = chID;
            AnalysisMode = enAnalysisMode.Continuous;
            CheckPreAndPostTrigger();
            psth = null;
            ResetSpikeCounts(null);
        }

        #endregion // Constructors


        #region Methods

        public void Reset(long timeStamp)
        {
            CheckPreAndPostTrigger();
            psth = null;
            AnalysisMode = enAnalysisMode.Continuous;
            ResetSpikeCounts(new List<long> { timeStamp });
        }

        /// <summary>
        /// Rounds both durations up to a multiple of binWidth. For example, with binWidth 50 and
        /// preTrigger 120, ceil(2.4) = 3, so preTrigger becomes 150. A binWidth of 0 makes the
        /// modulo throw DivideByZeroException.
        /// </summary>
        private void CheckPreAndPostTrigger()
        {
            if (preTrigger % binWidth != 0) // make pre and post time a multiple of the bin width
            {
                preTrigger = (long)Math.Ceiling(a: (double)preTrigger / binWidth) * binWidth;
            }

            if (postTrigger % binWidth != 0)
            {
                postTrigger = (long)Math.Ceiling(a: (double)postTrigger / binWidth) * binWidth;
            }
        }

        /// <summary>
        /// Clears all bins and pending changes. Triggered mode then builds a fresh PSTH with the
        /// given triggers, skipping duplicates, and needs a non-null list. Continuous mode instead
        /// lays out PostTriggerDuration / BinWidth bins from the first stamp, or from 0 if there is
        /// none. With start 1000 and width 50, bin 2 spans 1100 to 1150.
        /// </summary>
        private void ResetSpikeCounts(IEnumerable<long> triggerTimeStamps)
        {
            lock (settingsLock)
            {
                continuousBins.Clear();
                modifiedContinuousBins.Clear();

                if (AnalysisMode == enAnalysisMode.Triggered)
                {
                    CreatePSTH();
                    foreach (long triggerTimeStamp in triggerTimeStamps)
                    {
                        if (!psth.TriggerTimeStamps.ContainsKey(triggerTimeStamp))
                        {
                            psth.AddTrigger(absoluteTimeStamp: triggerTimeStamp);
                        }
                    }
                }
                else
                {
                    long startTime = triggerTimeStamps?.FirstOrDefault() ?? 0;
                    for (int index = 0; index < PostTriggerDuration / BinWidth; index++)
                    {
                        // create new bin
                        var bin = new PSTHBin(binIndex: index,
                                              rep: 1,
                                              lowerBound: index * BinWidth + startTime,
                                              upperBound: (index + 1) * BinWidth + startTime);

                        // add new bin to continues bins list
                        continuousBins.Add(item: bin);
                        modifiedContinuousBins[key: index] = bin.CreateCopy();
                    }

                    psth = null;
                }
            }
        }

        private void CreatePSTH()
        {
            PSTH p = PSTH.CreateByBinWidth(binWidth: BinWidth,
                                           preTrigger: PreTriggerDuration,
                                           postTrigger: PostTriggerDuration);
            p.OverlapHandling = PSTH.enOverlapHandling.Between;
            psth = p;
        }

        /// <summary>
        /// Triggered mode survives only if the current PSTH already has triggers; those triggers go
        /// into the new PSTH, but their counts restart at zero. In continuous mode the bins are
        /// rebuilt from the first bin's lower bound, so the origin is kept but the counts are lost.
        /// </summary>
        private void KeepRepeatsAndReset()
        {
            CheckPreAndPostTrigger();

            List<long> triggerTimeStamps = psth?.GetTriggers() ?? new List<long>();
            if (AnalysisMode == enAnalysisMode.Triggered && psth != null && psth.TriggerCount > 0)
            {
                AnalysisMode = enAnalysisMode.Triggered;
            }
            else
            {
                AnalysisMode = enAnalysisMode.Continuous;
            }

            if (AnalysisMode == enAnalysisMode.Continuous && continuousBins.Count > 0)
            {
                triggerTimeStamps = new List<long> { continuousBins[0].LowerBound };
            }

            ResetSpikeCounts(triggerTimeStamps: triggerTimeStamps);
            SendSpikeCount();
        }

        public PSTH GetPSTH()
        {
            lock (settingsLock)
            {
                return psth;
            }
        }

        /// <summary>
        /// Once the mutex is released, this asks for stamps starting at the earliest trigger minus
        /// PreTriggerDuration. For example, triggers at 1000 and 3000 with a pre-trigger of 200
        /// request from 800. An empty list sends no request.
        /// </summary>
        public void EnterTriggeredMode(List<long> triggerTimeStamps)
        {
            // line up
            modeSwitchMutex.WaitOne();

            AnalysisMode = enAnalysisMode.Triggered;

            ResetSpikeCounts(triggerTimeStamps: triggerTimeStamps);

            modeSwitchMutex.ReleaseMutex();

            if (triggerTimeStamps.Count > 0)
            {
                RequestTimeStamps(from: triggerTimeStamps.Min() - PreTriggerDuration);
            }
        }

        /// <summary>
        /// ResetSpikeCounts first lays out the usual set of bins, which are replaced right after by
        /// the single bin [start, start + BinWidth]; ExtendContinuousToTimeStamp adds later bins as
        /// data arrives.
        /// </summary>
        public void EnterContinuousMode(long startTimeStamp)
        {
            // line up
            modeSwitchMutex.WaitOne();

            AnalysisMode = enAnalysisMode.Continuous;

            ResetSpikeCounts(new List<long> { startTimeStamp });

            // empty old data
            lock (settingsLock)
            {
                continuousBins.Clear();
                modifiedContinuousBins.Clear();

                // add bin for starttime
                var bin = new PSTHBin(binIndex: 0,
                                      rep: 1,
                                      lowerBound: startTimeStamp,
                                      upperBound: startTimeStamp + BinWidth);

                // add each new bin to continues bins list
                continuousBins.Add(bin);
                modifiedContinuousBins[key: 0] = bin.CreateCopy();
            }

            modeSwitchMutex.ReleaseMutex();
        }

        /// <summary>
        /// from..to is the span covered by this batch; the event is raised only after the mutex is
        /// released.
        /// </summary>
        public void AddNewTimeStamps(long from, long to, List<long> timeStamps)
        {
            // line up
            modeSwitchMutex.WaitOne();

            if ((AnalysisMode == enAnalysisMode.Triggered) && (psth != null) && (psth.TriggerCount == 0)) // Let cut off range for PSTH start at earliest time stamp
            {
                // no trigger yet: start one at the earliest time stamp of the given range
                StartNewTrigger(triggerTimeStamp: from);
            }

            if (AnalysisMode == enAnalysisMode.Continuous)
            {
                // make sure the bins cover the range of the incoming time stamps
                ExtendContinuousToTimeStamp(timeStamp: to);

                // add the given time stamps to the continuous bins
                AddContinuousTimeStamps(timeStamps);

                lock (settingsLock)
                {
                    // At most one bin is removed per call, so a batch that adds several bins can
                    // leave the list above 2000.
                    if (continuousBins.Count > 2000)
                    {
                        continuousBins.RemoveAt(0);
                    }
                }
            }
            else
            {
                lock (settingsLock)
                {
                    // If psth is null, these stamps are dropped.
                    psth?.AddAbsoluteTimeStamps(absoluteTimeStamps: timeStamps);
                }
            }

            modeSwitchMutex.ReleaseMutex();
            
            SendSpikeCount();
        }

        /// <summary>
        /// Sorts the stamps and walks forward from the last matching bin, counting each stamp into
        /// the bin where LowerBound &lt; stamp &lt;= UpperBound. A stamp that fits no bin, such as
        /// one equal to or before the first bin's lower bound, is dropped. At least one bin must
        /// exist; ExtendContinuousToTimeStamp ensures this before the call.
        /// </summary>
        private void AddContinuousTimeStamps(List<long> timeStamps)
        {
            lock (settingsLock)
            {
                int index = 0;
                foreach (long timeStamp in timeStamps.OrderBy(x => x))
                {
                    // check bin at the index of the last iteration first
                    if (continuousBins[index].LowerBound < timeStamp && continuousBins[index].UpperBound >= timeStamp)
                    {
                        continuousBins[index].Count += 1;
                        modifiedContinuousBins[key: continuousBins[index].BinIndex] = continuousBins[index].CreateCopy();
                    }
                    else
                    {
                        // iterate over rest of bins to find matching bin
                        // NOTE we have to adapt the bin index!
                        for (int i = index + 1; i < continuousBins.Count; i++)
                        {
                            if (continuousBins[i].LowerBound < timeStamp && continuousBins[i].UpperBound >= timeStamp)
                            {
                                continuousBins[i].Count += 1;
                                index = i;
                                modifiedContinuousBins[key: continuousBins[index].BinIndex] = continuousBins[index].CreateCopy();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In continuous mode the stamps are ignored, but a spike-count event is still raised.
        /// </summary>
        public void AddPreTriggerTimeStamps(List<long> timeStamps)
        {
            // line up
            modeSwitchMutex.WaitOne();

            if (AnalysisMode == enAnalysisMode.Triggered)
            {
                lock (settingsLock)
                {
                    psth?.AddAbsoluteTimeStamps(absoluteTimeStamps: timeStamps);
                }
            }

            modeSwitchMutex.ReleaseMutex();

            SendSpikeCount();
        }

        /// <summary>
        /// Creates the PSTH on demand even in continuous mode, where it is not reported. The
        /// request for earlier stamps is sent only in triggered mode; when called from
        /// AddNewTimeStamps, it is raised while modeSwitchMutex is still held.
        /// </summary>
        public void StartNewTrigger(long triggerTimeStamp)
        {
            lock (settingsLock)
            {
                if (psth == null)
                {
                    CreatePSTH();
                }

                // prevent overfilling of the PSTH
                if (!psth.TriggerTimeStamps.ContainsKey(triggerTimeStamp))
                {
                    psth.AddTrigger(triggerTimeStamp);
                }
            }

            if (AnalysisMode == enAnalysisMode.Triggered)
            {
                RequestTimeStamps(from: triggerTimeStamp - PreTriggerDuration);
            }
        }

        /// <summary>
        /// Reads psth without taking settingsLock.
        /// </summary>
        public List<long> GetTriggerTimeStamps()
        {
            return psth?.GetTriggers() ?? new List<long>();
        }

        /// <summary>
        /// Appends contiguous bins until the last UpperBound reaches timeStamp, starting at 0 when
        /// the list is empty. For example, with a last bin of [1000, 1050], width 50 and timeStamp
        /// 1120, it adds [1050, 1100] and [1100, 1150].
        /// </summary>
        private void ExtendContinuousToTimeStamp(long timeStamp)
        {
            // create new bins until we touch / reach the given time stamp
            lock (settingsLock)
            {
                while (continuousBins.Count == 0 || continuousBins.Last().UpperBound < timeStamp)
                {
                    // create a new bin starting when the last bin ends
                    // bins are always business as usual - repeat count is usually 1
                    int index = continuousBins.Count > 0 ? continuousBins.Last().BinIndex + 1 : 0;
                    long from = continuousBins.Count > 0 ? continuousBins.Last().UpperBound : 0;
                    long to = continuousBins.Count > 0 ? continuousBins.Last().UpperBound + BinWidth : BinWidth;

                    var bin = new PSTHBin(binIndex: index, rep: 1, lowerBound: from, upperBound: to);
                    continuousBins.Add(item: bin);
                    modifiedContinuousBins[key: index] = bin.CreateCopy();
                }
            }
        }

        /// <summary>
        /// Triggered mode with at least one trigger reports the PSTH object itself. Otherwise the
        /// changed bins are sent in BinIndex order and the pending set is cleared, so each change
        /// is reported once. Triggered mode without triggers also takes this second branch,
        /// normally with an empty list.
        /// </summary>
        private void SendSpikeCount()
        {
            if (AnalysisMode == enAnalysisMode.Triggered && psth != null && psth.TriggerCount > 0)
            {
                PSTHEventArgs args;
                lock (settingsLock)
                {
                    args = new PSTHEventArgs(id: ID, psth: psth);
                }

                EvtPSTH?.Invoke(this, args);
            }
            else
            {
                ContinuousHistogramEventArgs args;
                lock (settingsLock)
                {
                    if (modifiedContinuousBins.Count == 0)
                    {
                        args = new ContinuousHistogramEventArgs(
                            id: ID,
                            continuousBins: new List<PSTHBin>());
                    }
                    else
                    {
                         args = new ContinuousHistogramEventArgs(
                            id: ID,
                            continuousBins: modifiedContinuousBins.Values
                                                                  .OrderBy(keySelector: x => x.BinIndex)
                                                                  .ToList());
                    }

                    modifiedContinuousBins.Clear();
                }
                EvtContinuousHistogram?.Invoke(this, args);
            }
        }

        /// <summary>
        /// From is the earliest stamp needed to fill the pre-trigger window of the new triggers.
        /// </summary>
        private void RequestTimeStamps(long from)
        {
            EvtRequestTimeStamps?.Invoke(this, new RequestTimeStampsEventArgs(id: ID, from: from));
        }
        #endregion // Methods


        #region EventArgs

        public class PSTHEventArgs : EventArgs
        {
            public int ID { get; }
            public PSTH PSTH { get; }

            public PSTHEventArgs(int id, PSTH psth)
            {
                ID = id;
                PSTH = psth;
            }
        }

        public class ContinuousHistogramEventArgs : EventArgs
        {
            public int ID { get; }
            public List<PSTHBin> ContinuousBins { get; }

            public ContinuousHistogramEventArgs(int id, List<PSTHBin> continuousBins)
            {
                ID = id;
                ContinuousBins = continuousBins;
            }
        }

        public class RequestTimeStampsEventArgs : EventArgs
        {
            public RequestTimeStampsEventArgs(int id, long from)
            {
                ID = id;
                From = from;
            }

            public int ID { get; }
            public long From { get; }
        }


        #endregion // EventArgs

        #region Dispose

        private bool disposed;

        /// <summary>
        /// The mutex is the only resource released; the disposed flag turns repeated calls into
        /// no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    modeSwitchMutex.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
             Dispose(true);
             GC.SuppressFinalize(this);
        }

        #endregion  
    }
}
