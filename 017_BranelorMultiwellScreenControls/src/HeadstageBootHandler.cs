/*
 * Tracks a headstage through power-up, filter settling and shutdown with a small state machine.
 * BootHeadstageUntilLinkedAsync commands the boot, polls the data source until it is powered and
 * linked, applies filters and arms the filter wait. EvaluateBootProgress, called with each packet
 * range, then advances the state by packet timestamps rather than wall-clock time and reports a
 * percentage. PowerDownHeadstage moves to PoweringDown, and the first evaluation after power is
 * gone returns to Off. Only the boot start and the power-down raise EvtCurrentBootState;
 * transitions made inside EvaluateBootProgress do not.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelvaVia;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    class HeadstageBootHandler : FilterWaitHandler
    {
        private readonly IMultiwellDataSource dataSource;

        public enum enBootState
        {
            Off,
            Booting,
            WaitingForFilter,
            FilterWaitJustFinished,
            Running,
            PoweringDown
        }
        public enBootState CurrentBootState { get; private set; }
        /// <summary>
        /// True for Booting, WaitingForFilter, FilterWaitJustFinished and PoweringDown, so a
        /// headstage that is shutting down also counts as booting.
        /// </summary>
        public bool IsBooting => (CurrentBootState != enBootState.Off && CurrentBootState != enBootState.Running);

        public event EventHandler<enBootState> EvtCurrentBootState;

        public HeadstageBootHandler(decimal highPassCutoff, IMultiwellDataSource dataSource) : base(highPassCutoff)
        {
            this.dataSource = dataSource;
            this.dataSource.EvtHeadstagePower += this.OnEvtHeadstagePower;
            // A headstage that is already powered and linked starts as Running and skips the boot
            // and filter wait.
            if (dataSource.IsPowered && dataSource.IsLinked)
            {
                this.CurrentBootState = enBootState.Running;
            }
            else
            {
                this.CurrentBootState = enBootState.Off;
            }
        }

        private void OnEvtHeadstagePower(object sender, MultiwellDataSource.PowerEventArgs e)
        {
            if (this.CurrentBootState == enBootState.PoweringDown && this.dataSource.IsPowered == false)
            {
                return;
            }

            if (this.CurrentBootState != enBootState.Running)
            {
                if (this.dataSource.IsLinked && e.IsPowered)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Calling this when already Off does nothing and raises no event.
        /// </summary>
        public void PowerDownHeadstage()
        {
            if (this.CurrentBootState != enBootState.Off)
            {
                this.CurrentBootState = enBootState.PoweringDown;
                this.EvtCurrentBootState?.Invoke(this, this.CurrentBootState);
                this.dataSource.PowerDownHeadstage();
            }
        }

        /// <summary>
        /// Call once per incoming packet range; the filter wait is measured in the same units as
        /// currentPacketFrom and currentPacketTo.
        /// </summary>
        public HeadstageBootProgress EvaluateBootProgress(long currentPacketFrom, long currentPacketTo)
        {
            var progress = new HeadstageBootProgress();
            switch (this.CurrentBootState)
            {
                case enBootState.Off:
                case enBootState.Running:
                    progress.BootState = this.CurrentBootState;
                    return progress;

                case enBootState.PoweringDown:
                    // While power is still reported the state stays PoweringDown with a percentage
                    // of 0.
                    if (this.dataSource.IsPowered)
                    {
                        break;
                    }
                    //Otherwise, boot sequence can be interrupted since the headstage is powered down!
                    this.CurrentBootState = enBootState.Off;
                    break;

                case enBootState.WaitingForFilter:
                case enBootState.FilterWaitJustFinished:
                    if (this.filterWaitInProgress == true)
                    {
                        // The first evaluation after StartWaitingForFilter anchors the wait window
                        // to that packet, e.g. from 1000 with a wait time of 500 gives an end of
                        // 1500.
                        if (this.waitStarted == true)
                        {
                            this.startFilterWaitTimestamp = currentPacketFrom;
                            this.endFilterWaitTimestamp = this.startFilterWaitTimestamp + GetWaitTime();
                            this.waitStarted = false;
                            progress.FirstPacketInBoot = true;
                        }

                        if (currentPacketTo < this.endFilterWaitTimestamp)
                        {
                            this.CurrentBootState = enBootState.WaitingForFilter;
                            // Linear progress across the window: with start 1000, end 1500 and
                            // currentPacketTo 1250, the result is (250 * 100) / 500 = 50.
                            progress.BootPercentage = (int)(((currentPacketTo - this.startFilterWaitTimestamp) * 100) / (this.endFilterWaitTimestamp - this.startFilterWaitTimestamp));
                            break;
                        }

                        // FilterWaitJustFinished lasts one evaluation, reporting 100, because
                        // clearing filterWaitInProgress sends the next call into the Running
                        // branch.
                        this.CurrentBootState = enBootState.FilterWaitJustFinished;
                        progress.BootPercentage = 100;
                        this.filterWaitInProgress = false;
                        break;
                    }
                    else
                    {
                        this.CurrentBootState = enBootState.Running;
                        progress.BootPercentage = 0;
                        // FirstPacketAfterBoot is set only on this single transition into Running.
                        progress.FirstPacketAfterBoot = true;
                        break;
                    }
                // While Booting, the state changes only after the boot task starts the filter
                // wait, so progress reports Booting with a percentage of 0.
                case enBootState.Booting:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            progress.BootState = this.CurrentBootState;
            return progress;
        }

        public async Task BootHeadstageUntilLinkedAsync(FilterSummary highPass, FilterSummary lowPass, CancellationToken token)
        {
            // Running returns at once, but any other state, including an unfinished boot, restarts
            // the boot command.
            if (this.CurrentBootState == enBootState.Running)
            {
                return;
            }

            this.CurrentBootState = enBootState.Booting;
            this.EvtCurrentBootState?.Invoke(this, this.CurrentBootState);
            this.dataSource.BootHeadstage();

            // Polls every 50 ms with no upper limit; Task.Delay throws when the token is cancelled
            // during the wait, and either way the state stays Booting.
            while (this.dataSource.IsPowered == false || this.dataSource.IsLinked == false)
            {
                await Task.Delay(50, token);
                if (token.IsCancellationRequested == true) return;
            }

            // The filter is sent only when both summaries are given; otherwise the headstage keeps
            // its current filter, but the wait is still armed.
            if (highPass != null && lowPass != null)
            {
                this.dataSource.SetFilter(highPass, lowPass);
            }
            this.StartWaitingForFilter();
        }

        private void StartWaitingForFilter()
        {
            this.CurrentBootState = enBootState.WaitingForFilter;
            this.filterWaitInProgress = true;
            this.waitStarted = true;
        }

        public class HeadstageBootProgress
        {
            public enBootState BootState { get; set; }
            public int BootPercentage { get; set; }
            public bool FirstPacketInBoot { get; set; }
            public bool FirstPacketAfterBoot { get; set; }
        }
    }
}
