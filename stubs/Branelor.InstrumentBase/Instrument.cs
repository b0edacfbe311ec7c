// Stand-in for Branelor.InstrumentBase (the maker's library, not served): Instrument<T>, the base of an analysis step of the data flow: its ID, its name and whether it runs asynchronously; a derived class prepares itself in Initialize and works the packets handed to DoWork.
// Work hands packets on: at once, or (asynchron) through a queue that a worker thread empties; the watchdog reports a queue that has grown to DataQueueLimit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Branelor.DataStream;

namespace Branelor.InstrumentBase
{
    public abstract class Instrument<T> where T : struct
    {
        public int ID { get; }
        public string Name { get; }
        public bool Asynchron { get; }

        protected Instrument(int id, string name, bool asynchron)
        {
            ID = id;
            Name = name;
            Asynchron = asynchron;
        }

        private BlockingCollection<Dictionary<int, RawDataPacket<T>>> queue;
        private Thread worker;

        /// <summary>Raised with the queue's size when it holds DataQueueLimit packets or more.</summary>
        public event Action<WatchdogEventArgs> EvtWatchdog;

        public int DataQueueLimit { get; set; } = 100;

        public abstract void Initialize();

        /// <summary>Starts a run: the instrument prepares itself (Initialize); packets worked after a Finish start a new worker.</summary>
        public void Start()
        {
            Initialize();
        }

        public void Work(Dictionary<int, RawDataPacket<T>> packets)
        {
            if (!Asynchron)
            {
                DoWork(packets);
                return;
            }
            lock (this)
            {
                if (queue == null || queue.IsAddingCompleted)
                {
                    var newQueue = new BlockingCollection<Dictionary<int, RawDataPacket<T>>>();
                    queue = newQueue;
                    worker = new Thread(() => { foreach (var item in newQueue.GetConsumingEnumerable()) DoWork(item); }) { IsBackground = true, Name = Name };
                    worker.Start();
                }
                queue.Add(packets);
                if (queue.Count >= DataQueueLimit)
                {
                    long timeStamp = 0;
                    foreach (var packet in packets.Values) { timeStamp = packet.From; break; }
                    EvtWatchdog?.Invoke(new WatchdogEventArgs(timeStamp, ID, Name, queue.Count));
                }
            }
        }

        /// <summary>Works what is queued, then stops the worker.</summary>
        public void Finish()
        {
            Thread w;
            lock (this)
            {
                queue?.CompleteAdding();
                w = worker;
                worker = null;
            }
            if (w != null && w != Thread.CurrentThread)
                w.Join();
        }

        /// <summary>Works one set of packets, keyed by stream ID.</summary>
        public abstract void DoWork(Dictionary<int, RawDataPacket<T>> packets);
    }
}
