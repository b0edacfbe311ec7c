/*
 * Calibration step that jogs the deck motors along X, Y or Z while the step is running, tagging
 * each jog with the session token given at Start. The jog commands take a bool parameter for
 * direction and use the magnitude of Step as the distance. Step moves among 0.1, 1 and 10 through
 * IncreaseStep and DecreaseStep.
 */
#region Using Directives

using Branelor.Multiwell.Pipet.Calibration.Deck;
using Branelor.Multiwell.Remote;
using System;
using System.Windows.Input;
using WpfTools.MVVM;

#endregion Using Directives

namespace Branelor.Multiwell.Pipet.Calibration
{
    /// <summary>
    /// A calibration step that allows to jog the motors on the touchscreen
    /// </summary>
    public class InteractiveDeckJog : InteractiveCalibrationStep
    {
        #region Declaration Section
        private readonly IRestCommunicator communicator;
        /// <summary>
        /// Set only by Start(string). That is the only way this class can make IsRunning true, so
        /// jogs allowed by CanExecute carry a token.
        /// </summary>
        private string token;
        private double step;

        #endregion Declaration Section
        #region Public Properties
        public double Step
        {
            get => step;
            set
            {
                step = value;
                OnChanged(nameof(Step));
            }
        }

        public ICommand CmdJogX { get; set; }
        public ICommand CmdJogY { get; set; }
        public ICommand CmdJogZ { get; set; }

        #endregion Public Properties
        #region Construction, Initialization, Dispose
        public InteractiveDeckJog(IRestCommunicator communicator)
        {
            this.communicator = communicator;
            CmdJogX = new ActionCommand(CmdJogXExecute, CmdJogXCanExecute);
            CmdJogY = new ActionCommand(CmdJogYExecute, CmdJogYCanExecute);
            CmdJogZ = new ActionCommand(CmdJogZExecute, CmdJogZCanExecute);
            // Jogs start at a step of 1.
            this.Step = 1.0;
        }


        #endregion Construction, Initialization, Dispose
        #region Command Handlers
		private void CmdJogXExecute(object obj)
        {
            bool direction;
            // The command parameter must be a boxed bool, with true meaning the positive
            // direction. Null or a XAML string such as "True" throws.
            if (obj is bool positive)
                direction = positive;
            else
            {
                throw new ArgumentException("Direction not set!");
            }
            // Math.Abs makes the direction come only from the parameter, so a negative Step still
            // jogs by its magnitude.
            var command = new JogCommand(this.token, JogCommand.enJogAxis.X, direction, Math.Abs(step));
            // The task is not awaited: the handler returns at once, and the result is not checked
            // here.
            command.PostAsync(this.communicator);
        }
        private bool CmdJogXCanExecute(object arg)
        {
            return this.IsRunning;
        }

		private void CmdJogYExecute(object obj)
		{
			bool direction;
			if (obj is bool positive)
				direction = positive;
			else
			{
				throw new ArgumentException("Direction not set!");
			}
			var command = new JogCommand(this.token, JogCommand.enJogAxis.Y, direction, Math.Abs(step));
			command.PostAsync(this.communicator);
		}
		private bool CmdJogYCanExecute(object arg)
        {
            return this.IsRunning;
        }
		private void CmdJogZExecute(object obj)
		{
			bool direction;
			if (obj is bool positive)
				direction = positive;
			else
			{
				throw new ArgumentException("Direction not set!");
			}
			var command = new JogCommand(this.token, JogCommand.enJogAxis.Z, direction, Math.Abs(step));
			command.PostAsync(this.communicator);
		}
		private bool CmdJogZCanExecute(object arg)
        {
            return this.IsRunning;
        }

        #endregion Command Handlers
        #region Public Methods

        /// <summary>
        /// Because the base CmdStart calls this overload, CmdStart always throws too; use
        /// Start(string).
        /// </summary>
        public override void Start()
        {
            throw new Exception("Session Token needs to be set!");
        }

        public void Start(string sessionToken)
        {
            this.token = sessionToken;
            base.Start();
        }

        #endregion Public Methods

        internal void IncreaseStep()
        {
            // Any step up to 0.1 becomes 1, and anything larger becomes 10. For example, 0.1
            // becomes 1, 1 becomes 10, and 10 stays 10.
            this.Step = this.Step <= 0.1 ? 1 : 10;
        }

        internal void DecreaseStep()
        {
            // A step of 10 or more becomes 1, and anything smaller becomes 0.1. For example, 10
            // becomes 1, 1 becomes 0.1, and 0.1 stays 0.1.
            this.Step = this.Step >= 10.0 ? 1 : 0.1;
        }
    }
}
