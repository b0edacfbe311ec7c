/*
 * Shows one settings panel per LED in a single-row table and a line-chart preview of the pulse
 * train below it. Initialize first adds panels for the sequence's elements in sequence order, then
 * disabled default panels for stimulator LEDs the sequence lacks. After that, panel events drive
 * everything: setting changes redraw the preview, enable changes are passed on to this control's
 * listeners, and move requests swap two neighbouring panels and reorder the sequence to match. The
 * preview reads ledSequence directly, so it stays empty until Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Tools;
using GalmeNex;

using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using TChartTools = Branelor.TChart.FastLine;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	public partial class LedStimulusSettingsDlg : UserControl
	{
		#region Private members
		/// <summary>
		/// Set by Initialize and used by the preview to look up each LED's info and colour.
		/// </summary>
		private InfoLedStimulator stimulator;
		/// <summary>
		/// Edited in place by the move handlers; the preview is redrawn from it.
		/// </summary>
		private LedStimulusLedSequence ledSequence;

		/// <summary>
		/// Created in code rather than by the designer, and placed in row 1 of the outer table.
		/// </summary>
		private TChartTools.TChartWithMutex tChartPreview;
		private Line previewLine;

		/// <summary>
		/// Kept in the same order as the table columns; the move handlers use list indices as
		/// column indices.
		/// </summary>
		private List<LedStimulusLedSettingsDlg> ledSettingsDialogs;
		#endregion

		/// <summary>
		/// Turns raw amplitude and current values into the values the panels and the chart's mA
		/// axis show. Set it before Initialize, because Populate receives the already-converted
		/// maximum current.
		/// </summary>
		public Func<double, double> AmplitudeConverter { get; set; }

		public event EventHandler<LedEnableChangedEventArgs> EvtEnableChanged;

		public LedStimulusSettingsDlg()
		{
			InitializeComponent();

			// With this default, 10000000 becomes 10.
			AmplitudeConverter = (x) => { return x / 1e6; };

			ledSettingsDialogs = new List<LedStimulusLedSettingsDlg>();

			InitializeTChart();
		}

		#region Initialization
		public void Initialize(LedStimulusLedSequence ledSequence, InfoLedStimulator stimulator)
		{
			this.ledSequence = ledSequence;
			this.stimulator = stimulator;

			// Removing and disposing the old panels lets Initialize be called again without
			// stacking panels.
			foreach (var dialog in ledSettingsDialogs)
			{
				tableLayoutPanelStimulus.Controls.Remove(dialog);
				dialog.Dispose();
			}
			ledSettingsDialogs.Clear();

			for (int i = 0; i < ledSequence.Count; i++)
			{
				InfoLed info = stimulator.GetLedInfo(ledSequence[i].Led);

				LedStimulusLedSettingsDlg dialog = new LedStimulusLedSettingsDlg();

				dialog.Populate(info, ledSequence[i], stimulator.MinimumInterPulseInterval, AmplitudeConverter(info.MaxCurrent));
				dialog.Dock = DockStyle.Fill;
				dialog.BorderStyle = BorderStyle.FixedSingle;
				dialog.EvtSettingChanged += new EventHandler<LedStimulusLedSettingsDlg.SettingChangedEventArgs>(OnStimulusSettingsChanged);
				dialog.EvtEnableChanged += new EventHandler<LedEnableChangedEventArgs>(OnStimulusEnableChanged);
				dialog.EvtMoveLeft += new EventHandler<LedStimulusLedSettingsDlg.PositionChangedEventArgs>(OnStimulusMoveLeft);
				dialog.EvtMoveRight += new EventHandler<LedStimulusLedSettingsDlg.PositionChangedEventArgs>(OnStimulusMoveRight);
				dialog.MoveLeftEnabled = i > 0;
				// Compared against the stimulator's LED count, which is the total number of panels
				// when every sequence LED belongs to the stimulator.
				dialog.MoveRightEnabled = i < stimulator.Leds.Count - 1;

				ledSettingsDialogs.Add(dialog);

				tableLayoutPanelStimulus.Controls.Add(dialog, i, 0);
			}

			// Add remaining LEDs of the stimulator
			for (int i = 0; i < stimulator.Leds.Count; i++)
			{
				int led = stimulator.Leds[i].ID;

				// Take a look if the led is already in the current ledsequence
				if (!ledSequence.Any(x => x.Led == led))
				{
					// Default element for an LED not in the sequence; it is disabled, so the
					// preview ignores it until it is enabled.
					LedStimulusLedSequenceElement element = new LedStimulusLedSequenceElement(led);
					element.Duration = Branelor.Tools.Convert.Time("10 ms");
					// Shown as 10 with the default AmplitudeConverter.
					element.Amplitude = 10000000;
					element.Pause = Branelor.Tools.Convert.Time("1 s");
					element.Enabled = false;

					LedStimulusLedSettingsDlg dialog = new LedStimulusLedSettingsDlg();
					dialog.Populate(stimulator.Leds[i], element, stimulator.MinimumInterPulseInterval, AmplitudeConverter(stimulator.Leds[i].MaxCurrent));
					dialog.Dock = DockStyle.Fill;
					dialog.BorderStyle = BorderStyle.FixedSingle;
					dialog.EvtSettingChanged += new EventHandler<LedStimulusLedSettingsDlg.SettingChangedEventArgs>(OnStimulusSettingsChanged);
					dialog.EvtEnableChanged += new EventHandler<LedEnableChangedEventArgs>(OnStimulusEnableChanged);
					dialog.EvtMoveLeft += new EventHandler<LedStimulusLedSettingsDlg.PositionChangedEventArgs>(OnStimulusMoveLeft);
					dialog.EvtMoveRight += new EventHandler<LedStimulusLedSettingsDlg.PositionChangedEventArgs>(OnStimulusMoveRight);
					dialog.MoveLeftEnabled = i > 0;
					dialog.MoveRightEnabled = i < stimulator.Leds.Count - 1;

					ledSettingsDialogs.Add(dialog);

					// Offsetting by the sequence count puts these extra panels to the right of the
					// sequence panels.
					tableLayoutPanelStimulus.Controls.Add(dialog, ledSequence.Count + i, 0);
				}
			}

			UpdateStimulusDisplay();
		}

		private void OnStimulusEnableChanged(object sender, LedEnableChangedEventArgs e)
		{
			EvtEnableChanged?.Invoke(this, e);
		}

		private void OnStimulusSettingsChanged(object sender, LedStimulusLedSettingsDlg.SettingChangedEventArgs e)
		{
			UpdateStimulusDisplay();
		}

		private void InitializeTChart()
		{
			tChartPreview = new TChartTools.TChartWithMutex();
			TeeChartStyler.ConvertToClassicStyle(tChartPreview);

			tChartPreview.Axes.Bottom.Automatic = false;
			tChartPreview.Axes.Left.Automatic = false;
			tChartPreview.Axes.Right.Automatic = false;
			tChartPreview.Axes.Right.FixedLabelSize = false;

			tChartPreview.Legend.Visible = false;
			tChartPreview.Panel.Color = Color.White;
			tChartPreview.Graphics3D.SmoothingMode = SmoothingMode.AntiAlias;

			tChartPreview.Axes.Bottom.Title.Text = "Time [ms]";
			tChartPreview.Axes.Left.Title.Text = "Intensity [mA]";
			tChartPreview.Header.Text = "Stimulus Preview";

			tChartPreview.Dock = DockStyle.Fill;

			previewLine = new Line();
			previewLine.LinePen.Width = 2;

			tChartPreview.Series.Add(previewLine);
			tableLayoutPanelOuter.Controls.Add(tChartPreview, 0, 1);

			UpdateStimulusDisplay();
		}

		private void UpdateStimulusDisplay()
		{
			if (ledSequence == null)
			{
				return;
			}

			// The span excludes the final inter-repeat interval and is scaled by 0.001 before
			// plotting.
			double totalDurationSeconds = (ledSequence.GetTotalDurationUntilFirstRepeat() - ledSequence.InterRepeatIntervalDuration) * 0.001;

			// Also true for an empty sequence. A flat grey line is drawn and the axes are left as
			// they are.
			if (ledSequence.All(x => x.Enabled == false))
			{
				previewLine.Clear();
				previewLine.Add(0, 0, Color.Gray);
				previewLine.Add(totalDurationSeconds, 0, Color.Gray);
				return;
			}

			// Cannot be empty here, because the check above guarantees at least one enabled
			// element.
			double maxAmplitude = AmplitudeConverter(ledSequence.Where(x => x.Enabled == true).Max(x => x.Amplitude));

			// Adds a 10% margin on each side; for example, a span of 2 gives a bottom axis from
			// -0.2 to 2.2.
			tChartPreview.Axes.Bottom.Minimum = -totalDurationSeconds / 10;
			tChartPreview.Axes.Bottom.Maximum = totalDurationSeconds + totalDurationSeconds / 10;
			tChartPreview.Axes.Left.Minimum = -(maxAmplitude / 10);
			tChartPreview.Axes.Left.Maximum = maxAmplitude + maxAmplitude / 10;

			// Plot the stimulus
			previewLine.Clear();

			double xPos = 0;
			// Disabled elements add no time, so later pulses move left to fill their place.
			foreach (var seq in ledSequence)
			{
				if (seq.Enabled == true)
				{
					Color ledColor = LedColorCreator.GetLedColor(stimulator.GetLedInfo(seq.Led));

					// Each pulse is drawn as a rectangle in the LED's colour, followed by a grey
					// baseline for its pause. Every point carries a colour, which gives each
					// segment its colour.
					previewLine.Add(xPos, 0, ledColor);
					previewLine.Add(xPos, AmplitudeConverter(seq.Amplitude), ledColor);
					xPos += seq.Duration * 0.001;
					previewLine.Add(xPos, AmplitudeConverter(seq.Amplitude), ledColor);
					previewLine.Add(xPos, 0, ledColor);

					previewLine.Add(xPos, 0, Color.Gray);
					xPos += seq.Pause * 0.001;
					previewLine.Add(xPos, 0, Color.Gray);
				}
			}
		}
		#endregion

		#region Events
		private void OnStimulusMoveLeft(object sender, LedStimulusLedSettingsDlg.PositionChangedEventArgs e)
		{
			// Here destIndex is the sender's position, and sourceIndex is its left neighbour.
			int destIndex = ledSettingsDialogs.IndexOf((LedStimulusLedSettingsDlg)sender);
			// For the leftmost panel the clamp makes both indices equal, so nothing happens.
			int sourceIndex = Math.Max(0, destIndex - 1);
			// A swap is made only when both panels are sequence panels or both are extra panels,
			// never across that boundary.
			if (destIndex != sourceIndex && (sourceIndex < ledSequence.Count) == (destIndex < ledSequence.Count))
			{
				tableLayoutPanelStimulus.SuspendLayout();

				tableLayoutPanelStimulus.Controls.Remove(ledSettingsDialogs[destIndex]);
				tableLayoutPanelStimulus.Controls.Remove(ledSettingsDialogs[sourceIndex]);
				tableLayoutPanelStimulus.Controls.Add(ledSettingsDialogs[destIndex], sourceIndex, 0);
				tableLayoutPanelStimulus.Controls.Add(ledSettingsDialogs[sourceIndex], destIndex, 0);

				tableLayoutPanelStimulus.ResumeLayout();

				// Removing the sender and inserting it one place left swaps the two adjacent list
				// entries.
				ledSettingsDialogs.Remove(ledSettingsDialogs[destIndex]);
				ledSettingsDialogs.Insert(sourceIndex, (LedStimulusLedSettingsDlg)sender);

				// Only the two swapped panels change position, so only their arrows need
				// refreshing.
				ledSettingsDialogs[destIndex].MoveLeftEnabled = destIndex > 0;
				ledSettingsDialogs[sourceIndex].MoveLeftEnabled = sourceIndex > 0;

				ledSettingsDialogs[destIndex].MoveRightEnabled = destIndex < ledSettingsDialogs.Count - 1;
				ledSettingsDialogs[sourceIndex].MoveRightEnabled = sourceIndex < ledSettingsDialogs.Count - 1;

				// Keeps the sequence order the same as the panel order.
				ledSequence.MoveElement(destIndex, sourceIndex);
				UpdateStimulusDisplay();
			}
		}

		private void OnStimulusMoveRight(object sender, LedStimulusLedSettingsDlg.PositionChangedEventArgs e)
		{
			int sourceIndex = ledSettingsDialogs.IndexOf((LedStimulusLedSettingsDlg)sender);
			// For the rightmost panel the clamp makes both indices equal, so nothing happens.
			int destIndex = Math.Min(ledSettingsDialogs.Count - 1, sourceIndex + 1);
			if (sourceIndex != destIndex && (sourceIndex < ledSequence.Count) == (destIndex < ledSequence.Count))
			{
				tableLayoutPanelStimulus.SuspendLayout();

				tableLayoutPanelStimulus.Controls.Remove(ledSettingsDialogs[sourceIndex]);
				tableLayoutPanelStimulus.Controls.Remove(ledSettingsDialogs[destIndex]);
				tableLayoutPanelStimulus.Controls.Add(ledSettingsDialogs[sourceIndex], destIndex, 0);
				tableLayoutPanelStimulus.Controls.Add(ledSettingsDialogs[destIndex], sourceIndex, 0);

				tableLayoutPanelStimulus.ResumeLayout();

				// Removing the sender and inserting it one place right swaps the two adjacent list
				// entries.
				ledSettingsDialogs.Remove(ledSettingsDialogs[sourceIndex]);
				ledSettingsDialogs.Insert(destIndex, (LedStimulusLedSettingsDlg)sender);

				ledSettingsDialogs[sourceIndex].MoveLeftEnabled = sourceIndex > 0;
				ledSettingsDialogs[destIndex].MoveLeftEnabled = destIndex > 0;

				ledSettingsDialogs[sourceIndex].MoveRightEnabled = sourceIndex < ledSettingsDialogs.Count - 1;
				ledSettingsDialogs[destIndex].MoveRightEnabled = destIndex < ledSettingsDialogs.Count - 1;

				ledSequence.MoveElement(sourceIndex, destIndex);
				UpdateStimulusDisplay();
			}
		}

		#endregion

		/// <summary>
		/// Passes the flag to every panel, including the extra panels that are not in the sequence.
		/// </summary>
		public void EnableControls(bool enable)
		{
			foreach (var dialog in ledSettingsDialogs)
			{
				dialog.EnableControls(enable);
			}
		}

		#region Dispose
		#region Overrides of Component
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();

				// The series and chart are created in code and never added to components, so they
				// are disposed here.
				previewLine?.Dispose();
				tChartPreview?.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#endregion
	}
}
