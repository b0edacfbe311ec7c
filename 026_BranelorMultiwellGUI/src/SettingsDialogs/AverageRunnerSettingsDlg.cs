/*
 * Shows the averager's pre and post durations in milliseconds, while the view model holds the
 * values. When the view model raises EvtPopulate for the Averager instrument, the two boxes are
 * rewritten from it. Edits go back to the view model on a value change, on Enter or Tab, or
 * through ProcessPendingNumericUpDownChanges for text typed but not yet committed.
 */
using System;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class AverageRunnerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        #region Construction

        public AverageRunnerSettingsDlg()
            : base()
        {
            this.InitializeComponent();

            // View models
            this.ViewModel = new AveragerRunnerSettingsViewModel();

            // Event handling
            this.ViewModel.EvtPopulate += OnPopulate;
        }

        #endregion

        /// <summary>
        /// The view model is created in the constructor and is never replaced.
        /// </summary>
        public AveragerRunnerSettingsViewModel ViewModel { get; }

        #region Event handling

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Populate is shared by all runner dialogs, so only the Averager instrument refreshes
            // this view.
            if (e.Instrument == enAnalysisInstrument.Averager)
            {
                this.Populate();
            }
        }

        #endregion

        #region Private functionality

        private void Populate()
        {
            this.nudAveragerPre.WriteUnitValue(this.ViewModel.GetPreInterval(), "ms", -12);
            this.nudAveragerPost.WriteUnitValue(this.ViewModel.GetPostInterval(), "ms", -12);
        }

        #endregion

        #region Interface IRunnerSettingsDlg

        public Control Control => this;
        bool IRunnerSettingsDlg.Enabled
        {
            get => this.Enabled;
            set => this.Enabled = value;
        }

        #endregion

        #region Events

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            this.ProcessNumericUpDownResult(sender);
        }

        /// <summary>
        /// Enter and Tab push the value at once. Any other key only records the box, so its pending
        /// text can be pushed later.
        /// </summary>
        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r' || e.KeyChar == '\t')
            {
                this.ProcessNumericUpDownResult(sender);
            }
            else if (sender is NumericUpDown nud)
            {
                this.nudWithUnprocessedKeyPresses = nud;
            }
        }

        /// <summary>
        /// Holds at most one box, the last one typed into without Enter or Tab. It is cleared
        /// whenever that box is processed.
        /// </summary>
        private NumericUpDown nudWithUnprocessedKeyPresses = null;

        /// <summary>
        /// The pending mark is cleared before processing, so the same box is not pushed twice. Each
        /// box sends its value to its own view-model method, and other senders are ignored.
        /// </summary>
        private void ProcessNumericUpDownResult(object sender)
        {
            if (sender == this.nudWithUnprocessedKeyPresses)
            {
                this.nudWithUnprocessedKeyPresses = null;
            }

            if (sender is NumericUpDown nud)
            {
                nud.InitializeState();

                if (nud == this.nudAveragerPre)
                {
                    this.ViewModel.ProcessAveragerPreResult(this.nudAveragerPre.ReadValue("ms", -12));
                }
                else if (nud == this.nudAveragerPost)
                {
                    this.ViewModel.ProcessAveragerPostResult(this.nudAveragerPost.ReadValue("ms", -12));
                }
            }
        }

        /// <summary>
        /// Lets an owner push text still sitting uncommitted in a box. It does nothing when no key
        /// press is pending.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (this.nudWithUnprocessedKeyPresses != null)
            {
                this.ProcessNumericUpDownResult(this.nudWithUnprocessedKeyPresses);
            }
        }

        #endregion
    }
}
