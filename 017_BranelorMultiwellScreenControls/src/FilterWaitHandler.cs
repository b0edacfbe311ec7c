/*
 * Computes the length of a settling wait after a high-pass filter change and holds that wait's
 * start, end and state for derived classes. The wait is FixedWaitTime plus either DCWaitTime, when
 * the cutoff is zero, or WaitPeriods periods of the cutoff. SetHighPassFilter and ResetToTimestamp
 * only move a wait that is already running, and Reset clears all of it.
 */
using System;
using Branelor.Tools;

namespace Branelor.Multiwell.ScreenControls
{
    public abstract class FilterWaitHandler
    {
        #region Variables
        private decimal highPassCutoff;
        protected long startFilterWaitTimestamp;
        protected long endFilterWaitTimestamp;
        /// <summary>
        /// filterWaitInProgress marks an active wait; waitStarted marks a wait that has been
        /// requested but not yet given a start timestamp.
        /// </summary>
        protected bool filterWaitInProgress;
        protected bool waitStarted;

        #endregion

        #region properties
        public int WaitPeriods
        {
            get;
            set;
        }
        public long DCWaitTime
        {
            get;
            set;
        }
        public long FixedWaitTime
        {
            get;
            set;
        }
        public bool FilterWaitInProgress
        {
            get { return filterWaitInProgress; }
        }
        #endregion

        #region Constructor
        protected FilterWaitHandler(decimal highPassCutoff)
        {
            // default 2 WaitPeriods property for HW experience
            WaitPeriods = 2;
            FixedWaitTime = Branelor.Tools.Convert.Time("1 s");
            DCWaitTime = Branelor.Tools.Convert.Time("3 s");
            this.highPassCutoff = highPassCutoff;

        }
        #endregion

        #region Methods
        /// <summary>
        /// this function is called after the filter has been adjusted.
        /// </summary>
        public void SetHighPassFilter(decimal cutoff, long currentTimeStamp)
        {
            highPassCutoff = cutoff;
            if (filterWaitInProgress)
            {
                // Only the end moves, counted from the given timestamp with the new cutoff; the
                // start stays, so later percentages use a longer span.
                this.endFilterWaitTimestamp = currentTimeStamp + GetWaitTime();
            }
        }
        public long GetWaitTime()
        {
            if (this.highPassCutoff == 0)
            {
                return this.FixedWaitTime + this.DCWaitTime;
            }
            else
            {
                // Example: cutoff 10 with two periods adds 2 * (1e6 / 10) = 200000 to
                // FixedWaitTime; the cast truncates one period before it is multiplied.
                return this.FixedWaitTime + this.WaitPeriods * (long)(1e6 / (double)this.highPassCutoff);
            }
        }
        public void Reset()
        {
            this.waitStarted = false;
            this.filterWaitInProgress = false;
            this.startFilterWaitTimestamp = 0;
            this.endFilterWaitTimestamp = 0;
        }
        public void ResetToTimestamp(long timestamp)
        {
            if (this.filterWaitInProgress)
            {
                // Restarts the running wait at timestamp; with no wait running, all state is
                // cleared instead.
                this.endFilterWaitTimestamp = timestamp + this.GetWaitTime();
                this.startFilterWaitTimestamp = timestamp;
            }
            else
            {
                Reset();
            }
        }
        #endregion
    }
}
