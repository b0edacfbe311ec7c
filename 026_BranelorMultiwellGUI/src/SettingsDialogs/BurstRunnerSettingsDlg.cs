/*
 * Keeps the burst detector settings and five spinner controls in step with a view model. When the
 * view model raises a populate event for the burst detector instrument, the spinners are filled
 * from its getters. Going the other way, a value change, or an Enter or Tab key press, reads the
 * spinner and hands the value to the view model's matching result method. Other key presses only
 * mark the spinner as pending, so that ProcessPendingNumericUpDownChanges can later push a typed
 * but unconfirmed value.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using System;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	public partial class BurstRunnerSettingsDlg : UserControl, IRunnerSettingsDlg, IDisposable
	{
		/// <summary>
		/// Holds one spinner at a time: a key press in a second spinner replaces the first, so only
		/// the most recent one can be flushed.
		/// </summary>
		private NumericUpDown nudWithUnprocessedKeyPresses;

		internal BurstRunnerSettingsViewModel ViewModel { get; }

		public Control Control
		{
			get { return this;  }
		}

		public BurstRunnerSettingsDlg()
		{
			InitializeComponent();

			ViewModel = new BurstRunnerSettingsViewModel();
			ViewModel.EvtPopulate += OnPopulate;
		}

		private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
		{
			// Populate requests for any other instrument are ignored.
			if (e.Instrument == Multiwell.Settings.enAnalysisInstrument.BurstDetector)
			{
				Populate();
			}
		}

		public void Populate()
		{
			nudMaxIntervalEnd.WriteUnitValue(ViewModel.GetMaxIntervalEnd(), "ms");
			nudMaxIntervalStart.WriteUnitValue(ViewModel.GetMaxIntervalStart(), "ms");
			nudMinDuration.WriteUnitValue(ViewModel.GetMinDuration(), "ms");
			nudMinIntervalBetween.WriteUnitValue(ViewModel.GetMinIntervalBetween(), "ms");
			// Spike count is a plain count, so it is written with an empty unit.
			nudMinSpikeCount.WriteUnitValue((long?)ViewModel.GetMinSpikeCount(), string.Empty);
		}

		private void OnNumericUpDownValueChanged(object sender, EventArgs e)
		{
			ProcessNumericUpDownResult(sender);
		}

		private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r' || e.KeyChar == '\t')
			{
				// Key press terminating new value. Process.
				ProcessNumericUpDownResult(sender);
			}
			else
			{
				// Keep track of NumericUpDown controls with pending unprocessed key press changes.
				if (sender is NumericUpDown nudControl)
				{
					nudWithUnprocessedKeyPresses = nudControl;
				}
			}
		}

		private void ProcessNumericUpDownResult(object sender)
		{
			// The pending mark is cleared before processing, so a later flush will not send the
			// same value a second time.
			if (sender == nudWithUnprocessedKeyPresses)
			{
				nudWithUnprocessedKeyPresses = null;
			}

			if (sender is NumericUpDown nudControl)
			{
				nudControl.InitializeState();

				if (nudControl == nudMaxIntervalEnd)
				{
					ViewModel.ProcessMaxIntervalEndResult(nudMaxIntervalEnd.ReadValue("ms"));
				}
				else if (nudControl == nudMaxIntervalStart)
				{
					ViewModel.ProcessMaxIntervalStartResult(nudMaxIntervalStart.ReadValue("ms"));
				}
				else if (nudControl == nudMinDuration)
				{
					ViewModel.ProcessMinDurationResult(nudMinDuration.ReadValue("ms"));
				}
				else if (nudControl == nudMinIntervalBetween)
				{
					ViewModel.ProcessMinIntervalBetweenResult(nudMinIntervalBetween.ReadValue("ms"));
				}
				else if (nudControl == nudMinSpikeCount)
				{
					// The count is cast to int for the view model, unlike the interval and
					// duration values.
					ViewModel.ProcessMinSpikeCountResult((int)nudMinSpikeCount.ReadValue(string.Empty).Value);
				}
			}
		}

		public void ProcessPendingNumericUpDownChanges()
		{
			if (nudWithUnprocessedKeyPresses != null)
			{
				ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
			}
		}
	}
}
