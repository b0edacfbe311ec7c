/*
 * Calibration step that jogs a pipette along X, Y or Z against labware while the step is running.
 * Initialize supplies the pipette, and every jog command uses it. Each jog takes a bool parameter
 * for direction and uses the magnitude of Step as the distance. Step moves among 0.1, 1 and 10.
 * Unlike the deck jog, this class keeps the base Start, so CmdStart works here.
 */
#region Using Directives

using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;
using System;
using System.Windows.Input;
using static Branelor.Multiwell.Pipet.Calibration.Labware.LabwareJogCommand;
using WpfTools.MVVM;

#endregion Using Directives

namespace Branelor.Multiwell.Pipet.Calibration
{
    /// <summary>
    /// A calibration step that allows to jog the motors on the touchscreen
    /// </summary>
    public class InteractiveLabwareJog : InteractiveCalibrationStep
    {
        #region Declaration Section
        private readonly IRestCommunicator communicator;
        private double step;
        /// <summary>
        /// Null until Initialize, and jogs sent before then carry a null pipette.
        /// </summary>
        private InfoPipette pipette;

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
        public InteractiveLabwareJog(IRestCommunicator communicator)
        {
            this.communicator = communicator;
            CmdJogX = new ActionCommand(CmdJogXExecute, CmdJogXCanExecute);
            CmdJogY = new ActionCommand(CmdJogYExecute, CmdJogYCanExecute);
            CmdJogZ = new ActionCommand(CmdJogZExecute, CmdJogZCanExecute);
            // Jogs start at a step of 1.
            this.Step = 1.0;
        }
        /// <summary>
        /// Not tied to IsRunning, so the pipette can be swapped between or during runs.
        /// </summary>
        public void Initialize(InfoPipette pipette)
        {
            this.pipette = pipette;
        }

        #endregion Construction, Initialization, Dispose
        #region Command Handlers
        private void CmdJogXExecute(object obj)
        {
            bool direction;
            // The parameter must be a boxed bool, with true meaning positive; anything else,
            // including null, throws. The Y and Z handlers follow the same rule.
            if (obj is bool positive)
                direction = positive;
            else
            {
                throw new ArgumentException("Direction not set!");
            }
            // Math.Abs makes only the parameter choose the direction.
            var command = new LabwareJogCommand(this.pipette, enJogAxis.X, direction, Math.Abs(step));
            // Not awaited, so the handler returns at once and the result is not checked here; the
            // same holds for Y and Z.
            command.PostAsync(this.communicator);
        }
        private bool CmdJogXCanExecute(object arg)
        {
            // Jogging is allowed only between Start and Finish or Cancel.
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
            var command = new LabwareJogCommand(this.pipette, enJogAxis.Y, direction, Math.Abs(step));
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
            var command = new LabwareJogCommand(this.pipette, enJogAxis.Z, direction, Math.Abs(step));
            command.PostAsync(this.communicator);
        }
        private bool CmdJogZCanExecute(object arg)
        {
            return this.IsRunning;
        }

        #endregion Command Handlers
        #region Public Methods

        internal void IncreaseStep()
        {
            // Up to 0.1 becomes 1, and anything larger becomes 10. For example, 1 becomes 10.
            this.Step = this.Step <= 0.1 ? 1 : 10;
        }

        internal void DecreaseStep()
        {
            // 10 or more becomes 1, and anything smaller becomes 0.1. For example, 1 becomes 0.1.
            this.Step = this.Step >= 10.0 ? 1 : 0.1;
        }

        #endregion Public Methods

    }
}
