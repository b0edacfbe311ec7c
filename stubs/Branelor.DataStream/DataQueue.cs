// Stand-in for Branelor.DataStream (the maker's library, not served): DataQueue<T>, hands added items one by one to EvtData on its own thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Branelor.DataStream
{
    public class DataQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private readonly object sync = new object();
        private Thread worker;
        private bool delivering;
        private bool finishing;

        public DataQueue(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>Raised on the queue's thread for each item, in the order added.</summary>
        public event EventHandler<T> EvtData;
        public event EventHandler<DataQueueState> EvtState;
        /// <summary>Raised at most once a second while items wait behind the one being delivered.</summary>
        public event EventHandler<DataQueueWatchdog> EvtWatchdog;

        public void Add(T item)
        {
            lock (sync)
            {
                queue.Enqueue(item);
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>Starts (or resumes after Break) the delivery of the queued items.</summary>
        public void Start()
        {
            lock (sync)
            {
                delivering = true;
                finishing = false;
                if (worker == null)
                {
                    worker = new Thread(Run) { IsBackground = true, Name = Name };
                    worker.Start();
                }
                Monitor.PulseAll(sync);
            }
            EvtState?.Invoke(this, new DataQueueState(DateTime.Now.Ticks, enDataQueueState.Started));
        }

        /// <summary>Halts the delivery; added items wait until the next Start.</summary>
        public void Break()
        {
            lock (sync)
                delivering = false;
        }

        /// <summary>Delivers what is still queued (unless broken) and ends the queue's thread.</summary>
        public void Finish()
        {
            lock (sync)
            {
                finishing = true;
                Monitor.PulseAll(sync);
            }
        }

        public void Clear()
        {
            lock (sync)
                queue.Clear();
        }

        private void Run()
        {
            var lastWatchdog = DateTime.MinValue;
            while (true)
            {
                T item;
                int waiting;
                lock (sync)
                {
                    while (!(delivering && queue.Count > 0) && !finishing)
                        Monitor.Wait(sync);
                    if (!(delivering && queue.Count > 0))
                    {
                        worker = null;
                        finishing = false;
                        break;
                    }
                    item = queue.Dequeue();
                    waiting = queue.Count;
                }

                if (waiting > 0 && DateTime.Now - lastWatchdog >= TimeSpan.FromSeconds(1))
                {
                    lastWatchdog = DateTime.Now;
                    EvtWatchdog?.Invoke(this, new DataQueueWatchdog(lastWatchdog.Ticks, waiting));
                }
                EvtData?.Invoke(this, item);
            }
            EvtState?.Invoke(this, new DataQueueState(DateTime.Now.Ticks, enDataQueueState.Finished));
        }
    }
}
