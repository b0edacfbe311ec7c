/*
 * Base for a user-driven calibration step. Start, Finish and Cancel commands flip IsRunning and
 * signal two async reset events that other code awaits. Start marks the step running, clears any
 * earlier outcome and opens the start gate. Finish and Cancel end the run and set the completion
 * event, true for Finish and false for Cancel, so WaitForCompletion tells the two apart.
 * CanExecute lets Start run only while idle, and Finish and Cancel only while running.
 */
#region Using Directives

using System;
using WpfTools.MVVM;
using System.Threading.Tasks;
using Branelor.Multiwell.Utilities;
using System.Windows.Input;

#endregion Using Directives

namespace Branelor.Multiwell.Pipet.Calibration
{
    /// <summary>
    /// Base model for a user-interactive calibration step
    /// </summary>
    public class InteractiveCalibrationStep : ViewModelBase, IDisposable
    {
        #region Events
        public event EventHandler EvtStart;
        public event EventHandler EvtFinished;
        public event EventHandler EvtCancel;
        #endregion Events
        #region Declaration Section

        private bool isRunning;
        /// <summary>
        /// Carries the run outcome: Finish sets it with true and Cancel with false.
        /// </summary>
        private readonly AsyncManualResetEvent evtCompletion;
        /// <summary>
        /// Set on Start and never reset in this class, so WaitForStart returns at once after any
        /// earlier Start.
        /// </summary>
        private readonly AsyncManualResetEvent evtStart;

        #endregion Declaration Section

        #region Public Properties
        public bool IsRunning
        {
            get => isRunning;
            private set
            {
                isRunning = value;
                OnChanged(nameof(IsRunning));
            }
        }


		public ICommand CmdCancel { get; set; }
		public ICommand CmdFinish { get; set; }
		public ICommand CmdStart { get; set; }



		#endregion Public Properties
		#region Construction, Initialization, Dispose
		public InteractiveCalibrationStep()
        {
            this.CmdCancel = new ActionCommand(CmdCancelExecute, CmdCancelCanExecute);
            this.CmdFinish = new ActionCommand(CmdFinishExecute, CmdFinishCanExecute);
            this.CmdStart = new ActionCommand(CmdStartExecute, CmdStartCanExecute);
            this.evtStart = new AsyncManualResetEvent();
            // Both events start unsignaled, so waiters block until the first Start, Finish or
            // Cancel.
            this.evtStart.Reset();
            this.evtCompletion = new AsyncManualResetEvent();
            this.evtCompletion.Reset();
        }

        #endregion Construction, Initialization, Dispose
        #region Command Handlers
        private void CmdStartExecute(object obj)
        {
            Start();
        }

        private bool CmdStartCanExecute(object arg)
        {
            return this.IsRunning == false;
        }

        private void CmdFinishExecute(object obj)
        {
            ExecuteFinish();
        }
        /// <summary>
        /// IsRunning is cleared before signaling, so code resumed by WaitForCompletion sees the
        /// step as no longer running.
        /// </summary>
        protected virtual void ExecuteFinish()
        {
            this.IsRunning = false;
            this.evtCompletion?.Set(true);
            this.EvtFinished?.Invoke(this, EventArgs.Empty);
        }

        private bool CmdFinishCanExecute(object arg)
        {
            return this.IsRunning == true;
        }

        private void CmdCancelExecute(object obj)
        {
            ExecuteCancel();
        }

        protected virtual void ExecuteCancel()
        {
            this.IsRunning = false;
            this.evtCompletion?.Set(false);
            this.EvtCancel?.Invoke(this, EventArgs.Empty);
        }
        private bool CmdCancelCanExecute(object arg)
        {
            return this.IsRunning == true;
        }
        #endregion Command Handlers
        #region Public Methods

        public virtual void Start()
        {
            this.IsRunning = true;
            // Reset comes before the start signal, so an earlier run's outcome cannot satisfy a
            // new WaitForCompletion.
            this.evtCompletion.Reset();
            this.evtStart.Set(true);
            this.EvtStart?.Invoke(this, EventArgs.Empty);
        }



        /// <summary>
        /// Blocks until Finish or Cancel; the awaited value is the flag that they passed to Set.
        /// </summary>
        public async Task<bool> WaitForCompletion() 
        {
            return await evtCompletion.WaitAsync();
        }

        public async Task<bool> WaitForStart()
        {
            return await evtStart.WaitAsync();
        }

        #endregion Public Methods

        #region IDisposable Support
        /// <summary>
        /// Derived types override this to dispose their own events and call the base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.evtCompletion.Dispose();
                this.evtStart.Dispose();
            }
        }


		// This code added to correctly implement the disposable pattern.
		public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
