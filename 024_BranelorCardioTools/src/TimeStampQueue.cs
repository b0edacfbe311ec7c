/*
 * Holds one channel's timestamps and hands them out smallest first. It also tracks how far the
 * channel has progressed, from the largest stamp enqueued or from SetProgress, whichever is
 * higher. Out-of-order or duplicate stamps and non-increasing progress are reported through
 * EvtError, raised after the lock is released so a handler can call back in. With Analyze false,
 * Enqueue and SetProgress do nothing and GetProgress returns Int64.MaxValue.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Branelor.CardioTools
{
    public class TimeStampQueue
    {
        public enum enError { TimeStampOrder, DoubleEntry }

        public event Action<ErrorEventArgs> EvtError;

        public int ID { get; }
        public int X { get; }
        public int Y { get; }
        public bool Analyze { get; set; }

        private long progressFromEnqueue;
        private long progressFromSetProgress;

        private readonly object queueLock = new object();
        private readonly List<long> timeStamps = new List<long>();

        public TimeStampQueue(int id, int x, int y, bool analyze = true)
        {
            this.ID = id;
            this.X = x;
            this.Y = y;
            this.Analyze = analyze;
        }

        /// <summary>
        /// Clears stamps and both progress values but leaves Analyze as it is.
        /// </summary>
        public void Reset()
        {
            lock (queueLock)
            {
                progressFromEnqueue = 0;
                progressFromSetProgress = 0;
                this.timeStamps.Clear();
            }
        }

        public void Enqueue(long timeStamp)
        {
            if (!this.Analyze)
            {
                return;
            }

            bool errorDouble = false;
            bool errorOrder = false;

            lock (queueLock)
            {
                // An out-of-order stamp is still stored; a duplicate is not, and it raises both
                // errors because it is also not above the maximum. With 10 and 20 stored, 15 is
                // added with an order error, while 20 gives a double-entry error and then an order
                // error.
                if ((this.timeStamps.Count > 0) && (this.timeStamps.Max() >= timeStamp))
                {
                    errorOrder = true;
                }

                if (!this.timeStamps.Contains(timeStamp))
                {
                    this.timeStamps.Add(timeStamp);
                }
                else
                {
                    errorDouble = true;
                }

                if (timeStamp > this.progressFromEnqueue)
                {
                    this.progressFromEnqueue = timeStamp;
                }
            }

            if (errorDouble)
            {
                this.EvtError?.Invoke(new ErrorEventArgs(this.ID, enError.DoubleEntry, "Timestamp " + timeStamp + " already exists in queue for channel " + this.ID + "."));
            }

            if (errorOrder)
            {
                this.EvtError?.Invoke(new ErrorEventArgs(this.ID, enError.TimeStampOrder, "Timestamp order should be ascending only."));
            }
        }

        public long? Peek()
        {
            long? result = null;

            lock (this.queueLock)
            {
                if (this.timeStamps.Count > 0)
                {
                    // Min scans the whole list because stamps may be stored out of order; the
                    // result is null when the queue is empty.
                    result = this.timeStamps.Min();

                }
            }

            return result;
        }

        public long? Dequeue()
        {
            long? result = null;

            lock (this.queueLock)
            {
                if (this.timeStamps.Count > 0)
                {
                    result = this.timeStamps.Min();
                    this.timeStamps.Remove(result.Value);
                }
            }

            return result;
        }

        public void SetProgress(long progress)
        {
            if (!this.Analyze)
            {
                return;
            }

            bool errorOrder = false;

            lock (queueLock)
            {
                // Progress must rise strictly; an equal or lower value is not stored and is
                // reported. Progress starts at 0 after construction or Reset, so a first call with
                // 0 or less fails.
                if (progress > this.progressFromSetProgress)
                {
                    this.progressFromSetProgress = progress;
                }
                else
                {
                    errorOrder = true;
                }
            }

            if (errorOrder)
            {
                this.EvtError?.Invoke(new ErrorEventArgs(this.ID, enError.TimeStampOrder, "New progress value should be greater than previous progress value."));
            }

        }

        public long GetProgress()
        {
            lock (this.queueLock)
            {
                // Larger of the two sources: enqueuing 500 after SetProgress(300) gives 500.
                return this.Analyze ? Math.Max(this.progressFromSetProgress, this.progressFromEnqueue) : Int64.MaxValue;
            }
        }

        public class ErrorEventArgs : EventArgs
        {
            public int ID { get; }
            public enError Error { get; }
            public string Message { get; }

            public ErrorEventArgs(int id, enError error, string message)
            {
                this.ID = id;
                this.Error = error;
                this.Message = message;
            }
        }
    }
}
