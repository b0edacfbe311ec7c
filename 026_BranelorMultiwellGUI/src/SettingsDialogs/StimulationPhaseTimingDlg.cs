/*
 * A user control that edits one stimulator phase's timing object in place. The constructor raises
 * initInProgress, builds the controls, fills the combo boxes and copies the config into them, then
 * lowers the flag. After that, every change to the mode, value or unit writes straight back into
 * config. Times are kept in config as microseconds. They are shown in the largest of ms, s or min
 * that divides the stored value evenly, and are converted back by multiplying by that unit's
 * factor.
 */
namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	using System;
	using System.Windows.Forms;

	using Branelor.Multiwell.GUI.Utils;
	using Branelor.Multiwell.Settings.Stimulator;

	public class StimulationPhaseTimingDlg : UserControl
	{
		/// <summary>
		/// The handlers assign this object's Enabled, Timing, Duration and StartOffset directly, so
		/// edits take effect without any separate apply step.
		/// </summary>
		private readonly StimulatorPhaseTiming config;
		/// <summary>
		/// When false, Off is not added to the mode list.
		/// </summary>
		private readonly bool showOffPhase;
		/// <summary>
		/// Used by EnableControls to re-enter itself on the UI thread.
		/// </summary>
		private delegate void DelegateEnable(bool enable);

		public StimulationPhaseTimingDlg(StimulatorPhaseTiming config, bool showOffPhase)
		{
			// Raised before InitializeComponent, because setting SelectedItem in SetValues fires
			// the change handlers, which must not write control values back into config yet.
			initInProgress = true;

			this.config = config;
			this.showOffPhase = showOffPhase;

			InitializeComponent();

			groupBoxPhaseName.Text = @"Stimulation in " + config.ExperimentPhaseName + @" phase";

			PopulateStimulationMode();
			PopulateUnits();

			SetValues();

			initInProgress = false;
		}

		private enum enStimulationMode
		{
			Off,
			Continuous,
			Timer,
			Once
		}

		/// <summary>
		/// Off is listed first only when allowed, so item indexes vary with showOffPhase; items are
		/// matched by enum value, not by index.
		/// </summary>
		private void PopulateStimulationMode()
		{
			comboBoxStimulationMode.Items.Clear();

			if (showOffPhase)
			{
				comboBoxStimulationMode.Items.Add(enStimulationMode.Off);
			}

			comboBoxStimulationMode.Items.Add(enStimulationMode.Continuous);
			comboBoxStimulationMode.Items.Add(enStimulationMode.Timer);
			comboBoxStimulationMode.Items.Add(enStimulationMode.Once);
		}

		private enum enTimeUnits
		{
			ms,
			s,
			min
		}

		private void PopulateUnits()
		{
			comboBoxDurationUnit.Items.Clear();
			comboBoxDurationUnit.Items.AddRange(new object[] { enTimeUnits.ms, enTimeUnits.s, enTimeUnits.min });

			comboBoxStartOffsetUnit.Items.Clear();
			comboBoxStartOffsetUnit.Items.AddRange(new object[] { enTimeUnits.ms, enTimeUnits.s, enTimeUnits.min });
		}

		/// <summary>
		/// enable/disable controls during stimulation
		/// </summary>	
		public void EnableControls(bool enable)
		{
			if (InvokeRequired)
			{
				// Invoke blocks until the UI thread has applied the change.
				Invoke(new DelegateEnable(EnableControls), enable);
			}
			else
			{
				comboBoxDurationUnit.Enabled = enable;
				comboBoxStartOffsetUnit.Enabled = enable;
				comboBoxStimulationMode.Enabled = enable;

				// The numeric boxes go through SetReadOnly from the Utils helpers rather than
				// being disabled like the combo boxes.
				numericUpDownDuration.SetReadOnly(!enable);
				numericUpDownStartOffset.SetReadOnly(!enable);
			}
		}

		private void SetValues()
		{
			if (!config.Enabled)
			{
				// The mode is selected before the unit combos are filled. A Timer selection here
				// reaches the handler while the duration unit is still unset, which is why that
				// handler checks initInProgress.
				comboBoxStimulationMode.SelectedItem = enStimulationMode.Off;
			}
			else if (config.Timing == StimulatorTiming.enStimulatorTiming.Continuous)
			{
				comboBoxStimulationMode.SelectedItem = enStimulationMode.Continuous;
			}
			else if (config.Timing == StimulatorTiming.enStimulatorTiming.Timer)
			{
				comboBoxStimulationMode.SelectedItem = enStimulationMode.Timer;
			}
			else
			{
				comboBoxStimulationMode.SelectedItem = enStimulationMode.Once;
			}

			var (duration, unit) = GetDurationAndUnit(config.Duration);
			comboBoxDurationUnit.SelectedItem = unit;
			numericUpDownDuration.SafeSetValue(duration);

			var (startOffset, startOffsetUnit) = GetDurationAndUnit(config.StartOffset);
			comboBoxStartOffsetUnit.SelectedItem = startOffsetUnit;
			numericUpDownStartOffset.SafeSetValue(startOffset);
		}

		/// <summary>
		/// returns the duration and the unit combo-box needs to display
		/// </summary>
		private (long, enTimeUnits) GetDurationAndUnit(long durationInMicroseconds)
		{
			// Integer division drops any sub-millisecond part. Example: 90,000,000 µs gives 90,000
			// ms, which becomes 90 s; 90 is not divisible by 60, so the result is (90, s).
			// 120,000,000 µs ends as (2, min), and 1,500,000 µs stays (1500, ms).
			var durationInMilliseconds = durationInMicroseconds / 1000L;
			enTimeUnits dropdownValue = enTimeUnits.ms;

			// for milliseconds greater or equal to 1000 and divisible by 1000 (seconds)
			if (durationInMilliseconds >= 1000 && durationInMilliseconds % 1000L == 0)
			{
				durationInMilliseconds = durationInMilliseconds / 1000L;
				dropdownValue = enTimeUnits.s;

				// for seconds divisible by 60 ( minutes)
				if (durationInMilliseconds % 60L == 0)
				{
					durationInMilliseconds = durationInMilliseconds / 60L;
					dropdownValue = enTimeUnits.min;
				}
			}

			return (durationInMilliseconds, dropdownValue);
		}

		private void OnComboBoxStimulationModeSelectedIndexChanged(object sender, EventArgs e)
		{
			// Casting SelectedItem unboxes the enum, so this relies on the combo holding only
			// enStimulationMode items.
			switch ((enStimulationMode)comboBoxStimulationMode.SelectedItem)
			{
				case enStimulationMode.Off:
					ShowTimingControls(false, false);
					config.Enabled = false;
					break;
				case enStimulationMode.Continuous:
					ShowTimingControls(false, false);
					config.Enabled = true;
					config.Timing = StimulatorTiming.enStimulatorTiming.Continuous;
					break;
				case enStimulationMode.Timer:
					ShowTimingControls(true, true);
					config.Enabled = true;
					config.Timing = StimulatorTiming.enStimulatorTiming.Timer;
					// After init, switching to Timer stores the duration currently shown,
					// replacing the -1 that Once may have written.
					if (!initInProgress)
					{
						ReadOutDuration();
					}
					break;
				case enStimulationMode.Once:
					ShowTimingControls(false, true);
					config.Enabled = true;
					config.Timing = StimulatorTiming.enStimulatorTiming.Once;
					// Once has no duration; its control is hidden and -1 is stored instead.
					config.Duration = -1;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Off and Continuous hide both rows, Timer shows both, and Once shows only the start
		/// offset.
		/// </summary>
		private void ShowTimingControls(bool durationVisible, bool startVisible)
		{
			labelDuration.Visible = durationVisible;
			numericUpDownDuration.Visible = durationVisible;
			comboBoxDurationUnit.Visible = durationVisible;

			labelStartOffset.Visible = startVisible;
			numericUpDownStartOffset.Visible = startVisible;
			comboBoxStartOffsetUnit.Visible = startVisible;
		}

		private void OnComboBoxStartOffsetUnitSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!initInProgress)
			{
				ReadOutOffset();
			}
		}

		private void OnComboBoxDurationUnitSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!initInProgress)
			{
				ReadOutDuration();
			}
		}

		private void OnNumericUpDownStartOffsetValueChanged(object sender, EventArgs e)
		{
			if (!initInProgress)
			{
				ReadOutOffset();
			}
		}

		private void OnNumericUpDownDurationValueChanged(object sender, EventArgs e)
		{
			if (!initInProgress)
			{
				ReadOutDuration();
			}
		}

		private void ReadOutDuration()
		{
			decimal d = numericUpDownDuration.Value;
			var timeFactor = GetTimeFactor(comboBoxDurationUnit);
			// Example: 5 with unit s gives 5 × 1,000,000 = 5,000,000 µs; the cast truncates any
			// fraction.
			config.Duration = (long)(d * timeFactor);
		}

		private long GetTimeFactor(ComboBox comboBoxUnit)
		{
			var selection = (enTimeUnits)comboBoxUnit.SelectedItem;

			return GetTimeFactor(selection);
		}

		/// <summary>
		/// Returns microseconds per unit, matching the scale that GetDurationAndUnit divides by.
		/// </summary>
		private long GetTimeFactor(enTimeUnits selection)
		{
			switch (selection)
			{
				case enTimeUnits.ms:
					return 1000L;
				case enTimeUnits.s:
					return 1000L * 1000L;
				case enTimeUnits.min:
					return 60L * 1000L * 1000L;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void ReadOutOffset()
		{
			decimal d = numericUpDownStartOffset.Value;
			var timeFactor = GetTimeFactor(comboBoxStartOffsetUnit);
			config.StartOffset = (long)(d * timeFactor);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.groupBoxPhaseName = new System.Windows.Forms.GroupBox();
			this.comboBoxDurationUnit = new System.Windows.Forms.ComboBox();
			this.numericUpDownDuration = new System.Windows.Forms.NumericUpDown();
			this.labelDuration = new System.Windows.Forms.Label();
			this.comboBoxStartOffsetUnit = new System.Windows.Forms.ComboBox();
			this.numericUpDownStartOffset = new System.Windows.Forms.NumericUpDown();
			this.labelStartOffset = new System.Windows.Forms.Label();
			this.comboBoxStimulationMode = new System.Windows.Forms.ComboBox();
			this.labelStimulationMode = new System.Windows.Forms.Label();
			this.groupBoxPhaseName.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDuration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartOffset)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBoxPhaseName
			// 
			this.groupBoxPhaseName.Controls.Add(this.comboBoxDurationUnit);
			this.groupBoxPhaseName.Controls.Add(this.numericUpDownDuration);
			this.groupBoxPhaseName.Controls.Add(this.labelDuration);
			this.groupBoxPhaseName.Controls.Add(this.comboBoxStartOffsetUnit);
			this.groupBoxPhaseName.Controls.Add(this.numericUpDownStartOffset);
			this.groupBoxPhaseName.Controls.Add(this.labelStartOffset);
			this.groupBoxPhaseName.Controls.Add(this.comboBoxStimulationMode);
			this.groupBoxPhaseName.Controls.Add(this.labelStimulationMode);
			this.groupBoxPhaseName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxPhaseName.Location = new System.Drawing.Point(0, 0);
			this.groupBoxPhaseName.Name = "groupBoxPhaseName";
			this.groupBoxPhaseName.Size = new System.Drawing.Size(613, 91);
			this.groupBoxPhaseName.TabIndex = 0;
			this.groupBoxPhaseName.TabStop = false;
			this.groupBoxPhaseName.Text = "Phase name goes here";
			// 
			// comboBoxDurationUnit
			// 
			this.comboBoxDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDurationUnit.FormattingEnabled = true;
			this.comboBoxDurationUnit.Location = new System.Drawing.Point(550, 56);
			this.comboBoxDurationUnit.Name = "comboBoxDurationUnit";
			this.comboBoxDurationUnit.Size = new System.Drawing.Size(49, 21);
			this.comboBoxDurationUnit.TabIndex = 18;
			this.comboBoxDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxDurationUnitSelectedIndexChanged);
			// 
			// numericUpDownDuration
			// 
			this.numericUpDownDuration.Location = new System.Drawing.Point(479, 57);
			this.numericUpDownDuration.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.numericUpDownDuration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownDuration.Name = "numericUpDownDuration";
			this.numericUpDownDuration.Size = new System.Drawing.Size(65, 20);
			this.numericUpDownDuration.TabIndex = 17;
			this.numericUpDownDuration.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownDurationValueChanged);
			// 
			// labelDuration
			// 
			this.labelDuration.AutoSize = true;
			this.labelDuration.Location = new System.Drawing.Point(335, 59);
			this.labelDuration.Name = "labelDuration";
			this.labelDuration.Size = new System.Drawing.Size(104, 13);
			this.labelDuration.TabIndex = 16;
			this.labelDuration.Text = "Stimulation Duration:";
			// 
			// comboBoxStartOffsetUnit
			// 
			this.comboBoxStartOffsetUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxStartOffsetUnit.FormattingEnabled = true;
			this.comboBoxStartOffsetUnit.Location = new System.Drawing.Point(550, 29);
			this.comboBoxStartOffsetUnit.Name = "comboBoxStartOffsetUnit";
			this.comboBoxStartOffsetUnit.Size = new System.Drawing.Size(49, 21);
			this.comboBoxStartOffsetUnit.TabIndex = 15;
			this.comboBoxStartOffsetUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxStartOffsetUnitSelectedIndexChanged);
			// 
			// numericUpDownStartOffset
			// 
			this.numericUpDownStartOffset.Location = new System.Drawing.Point(479, 30);
			this.numericUpDownStartOffset.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.numericUpDownStartOffset.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownStartOffset.Name = "numericUpDownStartOffset";
			this.numericUpDownStartOffset.Size = new System.Drawing.Size(65, 20);
			this.numericUpDownStartOffset.TabIndex = 14;
			this.numericUpDownStartOffset.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownStartOffset.ValueChanged += new System.EventHandler(this.OnNumericUpDownStartOffsetValueChanged);
			// 
			// labelStartOffset
			// 
			this.labelStartOffset.AutoSize = true;
			this.labelStartOffset.Location = new System.Drawing.Point(335, 32);
			this.labelStartOffset.Name = "labelStartOffset";
			this.labelStartOffset.Size = new System.Drawing.Size(117, 13);
			this.labelStartOffset.TabIndex = 2;
			this.labelStartOffset.Text = "Stimulation Start Offset:";
			// 
			// comboBoxStimulationMode
			// 
			this.comboBoxStimulationMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxStimulationMode.FormattingEnabled = true;
			this.comboBoxStimulationMode.Location = new System.Drawing.Point(169, 29);
			this.comboBoxStimulationMode.Name = "comboBoxStimulationMode";
			this.comboBoxStimulationMode.Size = new System.Drawing.Size(121, 21);
			this.comboBoxStimulationMode.TabIndex = 1;
			this.comboBoxStimulationMode.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxStimulationModeSelectedIndexChanged);
			// 
			// labelStimulationMode
			// 
			this.labelStimulationMode.AutoSize = true;
			this.labelStimulationMode.Location = new System.Drawing.Point(26, 32);
			this.labelStimulationMode.Name = "labelStimulationMode";
			this.labelStimulationMode.Size = new System.Drawing.Size(91, 13);
			this.labelStimulationMode.TabIndex = 0;
			this.labelStimulationMode.Text = "Stimulation Mode:";
			// 
			// StimulationPhaseTimingDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxPhaseName);
			this.Name = "StimulationPhaseTimingDlg";
			this.Size = new System.Drawing.Size(613, 91);
			this.groupBoxPhaseName.ResumeLayout(false);
			this.groupBoxPhaseName.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDuration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartOffset)).EndInit();
			this.ResumeLayout(false);

		}

		#region Other Fields Definitions

		/// <summary>
		/// True only inside the constructor. It keeps the value and unit handlers from writing back
		/// into config while SetValues is still filling the controls.
		/// </summary>
		private bool initInProgress;

		#endregion

		#region Control Definitions

		private System.ComponentModel.IContainer components;
		private GroupBox groupBoxPhaseName;
		private ComboBox comboBoxStimulationMode;
		private Label labelStimulationMode;
		private Label labelStartOffset;
		private ComboBox comboBoxDurationUnit;
		private NumericUpDown numericUpDownDuration;
		private Label labelDuration;
		private ComboBox comboBoxStartOffsetUnit;
		private NumericUpDown numericUpDownStartOffset;

		#endregion
	}
}
