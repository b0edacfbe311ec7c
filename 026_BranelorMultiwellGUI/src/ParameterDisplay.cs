/*
 * Collects per-dose values of the selected channel for every registered parameter and draws the
 * displayed parameter as one chart line per dose label, with each value's position in its dose
 * list as x. The values live in a nested dictionary under valuesLock. RedrawLines rebuilds the
 * chart series from that dictionary, and the dose label → series map follows along with it.
 * Settings events reach ShowParameter or UpdateAxisTitle on the UI thread. ShowParameter draws the
 * stored values at once and then raises EvtRequestValues, so the owner can refill everything
 * through SetAllValues. AddValue adds live values one at a time. A parameter appears in the combo
 * box only after AddParameter has registered it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Displays;
using Line = Steema.TeeChart.Styles.Line;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// The values of one parameter (picked in the tool strip) of the selected channel, one line
    /// per dose in the order they came in, the current dose marked. The values are in the raw unit
    /// and exponent given to AddParameter. When the parameter changes, EvtRequestValues asks the
    /// owner for all values again, who answers with SetAllValues; AddValue appends single values.
    /// </summary>
    public class ParameterDisplay : UserControl
    {
        /// <summary>
        /// Registered parameters in combo box order; a parameter's index here is its item index in
        /// comboBoxParameter, which both UpdateControls and SelectedIndexChanged rely on.
        /// </summary>
        private readonly List<ParameterDisplaySettings.enParameter> parameters = new List<ParameterDisplaySettings.enParameter>();
        /// <summary>
        /// Parameter → dose label → values of the selected channel.
        /// </summary>
        private readonly Dictionary<ParameterDisplaySettings.enParameter, Dictionary<string, List<double>>> values =
            new Dictionary<ParameterDisplaySettings.enParameter, Dictionary<string, List<double>>>();
        /// <summary>
        /// Dose label → series now in tChart; it is cleared together with tChart.Series, so it only
        /// ever holds lines of the displayed parameter.
        /// </summary>
        private readonly Dictionary<string, Line> lines = new Dictionary<string, Line>();
        /// <summary>
        /// Guards values, lines and markedDose between the callers of AddValue, SetAllValues, Clear
        /// and MarkDose.
        /// </summary>
        private readonly object valuesLock = new object();
        private readonly ToolStripComboBox comboBoxParameter = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = 200 };
        private readonly Steema.TeeChart.TChart tChart = new Steema.TeeChart.TChart { Dock = DockStyle.Fill };
        /// <summary>
        /// Null until MarkDose is called; GetLine also reads it, so lines created later still get
        /// the orange marking.
        /// </summary>
        private string markedDose;
        /// <summary>
        /// Set while UpdateControls refills the combo box, so the SelectedIndexChanged events that
        /// the refill raises are not written back into Settings.DisplayedParameter.
        /// </summary>
        private bool updatingControls;

        public ParameterDisplaySettings Settings { get; } = new ParameterDisplaySettings();

        public event EventHandler EvtRequestValues;

        public ParameterDisplay()
        {
            Name = "ParameterDisplay";
            TeeChartStyler.ConvertToClassicStyle(tChart);
            tChart.Aspect.View3D = false;
            tChart.Header.Visible = false;
            tChart.Axes.Bottom.Title.Caption = "Event";
            // Maps the picked combo index back through parameters, whose order matches the combo
            // items.
            comboBoxParameter.SelectedIndexChanged += (s, e) =>
            {
                if (!updatingControls && comboBoxParameter.SelectedIndex >= 0)
                    Settings.DisplayedParameter = parameters[comboBoxParameter.SelectedIndex];
            };
            // Added after the Fill-docked chart, so the tool strip claims its edge first and the
            // chart fills the rest.
            var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.Add(comboBoxParameter);
            Controls.Add(tChart);
            Controls.Add(toolStrip);

            // Settings may raise these events off the UI thread; OnUI moves the chart and combo
            // updates onto it.
            Settings.EvtParameter += (s, e) => OnUI(ShowParameter);
            Settings.EvtReset += (s, e) => OnUI(ShowParameter);
            Settings.EvtAxisLabelChanged += (s, e) => OnUI(UpdateAxisTitle);
        }

        /// <summary>
        /// Registers a parameter the tool strip offers, with the label, unit and unit exponent of
        /// the values handed in. The first parameter is shown until another one is picked.
        /// </summary>
        public void AddParameter(ParameterDisplaySettings.enParameter parameter, string label, string unit, int exponent, bool scalingAllowed)
        {
            // Registering a parameter again only replaces its labelling; the Contains check keeps
            // the list free of duplicates.
            Settings.YAxisLabels[parameter] = new ParameterDisplaySettings.YAxisLabeling(label, unit, exponent, scalingAllowed);
            if (!parameters.Contains(parameter))
                parameters.Add(parameter);
            // On the first call the displayed parameter is not yet registered, so parameters[0] is
            // picked; UpdateControls then refills the combo in every case.
            OnUI(() =>
            {
                // Setting the parameter shows it with its (new) labelling.
                if (!parameters.Contains(Settings.DisplayedParameter))
                    Settings.DisplayedParameter = parameters[0];
                else if (Settings.DisplayedParameter == parameter)
                    Settings.DisplayedParameter = parameter;
                UpdateControls();
            });
        }

        public void RemoveParameter(ParameterDisplaySettings.enParameter parameter)
        {
            // DisplayedParameter is left as it is; if it was the removed one, IndexOf returns -1
            // in UpdateControls and the combo shows no selection.
            Settings.YAxisLabels.Remove(parameter);
            parameters.Remove(parameter);
            lock (valuesLock)
                values.Remove(parameter);
            OnUI(UpdateControls);
        }

        public void SetTitle(string title)
        {
            // A null or empty title hides the header.
            OnUI(() =>
            {
                tChart.Header.Text = title;
                tChart.Header.Visible = !string.IsNullOrEmpty(title);
                tChart.Invalidate();
            });
        }

        /// <summary>
        /// Removes all values.
        /// </summary>
        public void Clear()
        {
            // RedrawLines then finds no values and leaves the chart without series.
            lock (valuesLock)
            {
                values.Clear();
                RedrawLines();
            }
        }

        /// <summary>
        /// Marks the line of the dose now recorded.
        /// </summary>
        public void MarkDose(string dose)
        {
            // Recolors the existing lines only; lines made later take their color from markedDose
            // in GetLine.
            lock (valuesLock)
            {
                markedDose = dose;
                foreach (KeyValuePair<string, Line> line in lines)
                    line.Value.Color = line.Key == markedDose ? Colors.ControlIconOrange : Colors.ControlIconBlue;
            }
            tChart.Invalidate();
        }

        /// <summary>
        /// Appends one value of the selected channel to the line of its dose.
        /// </summary>
        public void AddValue(ParameterDisplaySettings.enParameter parameter, int channelID, string dose, double value)
        {
            // Values of other channels are dropped, so only the selected channel's values are ever
            // stored.
            if (channelID != Settings.SelectedChannel)
                return;
            lock (valuesLock)
            {
                // Stored for every parameter, not only the displayed one, so RedrawLines can show
                // it after a switch.
                List<double> list = GetValueList(parameter, dose);
                list.Add(value);
                // x is the value's index within its dose, e.g. the third value of a dose goes to x
                // = 2, matching RedrawLines.
                if (parameter == Settings.DisplayedParameter)
                    GetLine(dose).Add(list.Count - 1, value);
            }
            tChart.Invalidate();
        }

        /// <summary>
        /// Replaces all values with those of the given channel results, per dose label.
        /// </summary>
        public void SetAllValues(Dictionary<string, ResultsChannel> channels)
        {
            // Rebuilds from scratch for the registered parameters only; GetValueList creates each
            // dose list even when no values come, so every dose label still gets a (possibly
            // empty) line.
            lock (valuesLock)
            {
                values.Clear();
                foreach (ParameterDisplaySettings.enParameter parameter in parameters)
                {
                    foreach (KeyValuePair<string, ResultsChannel> channel in channels)
                        GetValueList(parameter, channel.Key).AddRange(GetValues(parameter, channel.Value));
                }
                RedrawLines();
            }
        }

        /// <summary>
        /// The casts pick the source: cardio parameters give nothing for a neuro channel, and the
        /// reverse also holds. Conduction velocity and the network-burst parameters come from the
        /// channel's parent segment, not from the channel itself.
        /// </summary>
        private static IEnumerable<double> GetValues(ParameterDisplaySettings.enParameter parameter, ResultsChannel channel)
        {
            var cardio = channel as ResultsChannelCardio;
            var neuro = channel as ResultsChannelNeuro;
            var cardioSegment = channel.ParentSegment as ResultsSegmentCardio;
            var neuroSegment = channel.ParentSegment as ResultsSegmentNeuro;
            IEnumerable<double> result = null;
            switch (parameter)
            {
                case ParameterDisplaySettings.enParameter.RRInterval:
                    result = cardio?.GetRRIntervals().Select(x => (double)x);
                    break;
                case ParameterDisplaySettings.enParameter.NaPeakToPeak:
                    // Peak-to-peak is maximum minus minimum amplitude, e.g. 120 and -80 give 200.
                    result = cardio?.GetNaPeaks().Select(x => (double)(x.MaximumAmplitude - x.MinimumAmplitude));
                    break;
                case ParameterDisplaySettings.enParameter.ConductionVelocity:
                    result = cardioSegment?.GetNaPeak2Ds().Select(x => x.ConductionVelocityInCmPerSec);
                    break;
                case ParameterDisplaySettings.enParameter.BurstDuration:
                    result = neuro?.GetBursts().Select(x => (double)x.Duration);
                    break;
                case ParameterDisplaySettings.enParameter.BurstSpikeRate:
                    result = neuro?.GetBursts().Select(x => x.SpikeFrequency);
                    break;
                case ParameterDisplaySettings.enParameter.InterburstInterval:
                    result = neuro?.GetInterBurstsIntervals().Select(x => (double)x);
                    break;
                case ParameterDisplaySettings.enParameter.NetworkBurstDuration:
                    result = neuroSegment?.GetNetworkBursts().Select(x => (double)x.Duration);
                    break;
                case ParameterDisplaySettings.enParameter.NetworkBurstSpikeRate:
                    result = neuroSegment?.GetNetworkBursts().Select(x => x.SpikeFrequency);
                    break;
                case ParameterDisplaySettings.enParameter.NetworkInterburstInterval:
                    result = neuroSegment?.GetInterNetworkBurstIntervals().Select(x => (double)x);
                    break;
            }
            // A mismatched channel type or an unlisted parameter leaves result null; that becomes
            // an empty sequence, so AddRange in SetAllValues still works.
            return result ?? Enumerable.Empty<double>();
        }

        /// <summary>
        /// Creates missing levels lazily; callers hold valuesLock.
        /// </summary>
        private List<double> GetValueList(ParameterDisplaySettings.enParameter parameter, string dose)
        {
            if (!values.TryGetValue(parameter, out Dictionary<string, List<double>> doses))
                values[parameter] = doses = new Dictionary<string, List<double>>();
            if (!doses.TryGetValue(dose, out List<double> list))
                doses[dose] = list = new List<double>();
            return list;
        }

        private Line GetLine(string dose)
        {
            if (!lines.TryGetValue(dose, out Line line))
            {
                // The dose label becomes the series title.
                line = new Line { Title = dose, Color = dose == markedDose ? Colors.ControlIconOrange : Colors.ControlIconBlue };
                lines[dose] = line;
                tChart.Series.Add(line);
            }
            return line;
        }

        /// <summary>
        /// Draws the displayed parameter's values again; the caller holds valuesLock.
        /// </summary>
        private void RedrawLines()
        {
            // Clearing the series and the map together keeps lines in step with what the chart
            // holds.
            tChart.Series.Clear();
            lines.Clear();
            // With no values for the displayed parameter the chart stays empty.
            if (values.TryGetValue(Settings.DisplayedParameter, out Dictionary<string, List<double>> doses))
            {
                foreach (KeyValuePair<string, List<double>> dose in doses)
                {
                    Line line = GetLine(dose.Key);
                    for (int i = 0; i < dose.Value.Count; i++)
                        line.Add(i, dose.Value[i]);
                }
            }
            tChart.Invalidate();
        }

        /// <summary>
        /// Switches to the displayed parameter's axis and values and asks the owner for them.
        /// </summary>
        private void ShowParameter()
        {
            // The combo is refreshed first so it shows the parameter now displayed.
            UpdateControls();
            // The Y unit and exponent go back to the raw ones given to AddParameter.
            if (Settings.YAxisLabels.TryGetValue(Settings.DisplayedParameter, out ParameterDisplaySettings.YAxisLabeling labeling))
            {
                Settings.YAxisUnit = labeling.RawUnitString;
                Settings.YAxisExponent = labeling.RawUnitExponent;
                UpdateAxisTitle();
            }
            // Draws the stored values at once; the owner's answer to EvtRequestValues replaces
            // them later.
            lock (valuesLock)
                RedrawLines();
            EvtRequestValues?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateAxisTitle()
        {
            // A label such as "RR" with unit label "ms" gives "RR [ms]"; with an empty unit label
            // only the label is shown, and a missing labelling gives an empty label.
            string label = Settings.YAxisLabels.TryGetValue(Settings.DisplayedParameter, out ParameterDisplaySettings.YAxisLabeling labeling)
                ? labeling.RawLabel : "";
            tChart.Axes.Left.Title.Caption = Settings.YAxisUnitLabel.Length == 0 ? label : label + " [" + Settings.YAxisUnitLabel + "]";
            tChart.Invalidate();
        }

        private void UpdateControls()
        {
            // Both Items.Clear and the SelectedIndex assignment below raise SelectedIndexChanged.
            updatingControls = true;
            comboBoxParameter.Items.Clear();
            foreach (ParameterDisplaySettings.enParameter parameter in parameters)
                comboBoxParameter.Items.Add(Settings.YAxisLabels[parameter].RawLabel);
            comboBoxParameter.SelectedIndex = parameters.IndexOf(Settings.DisplayedParameter);
            updatingControls = false;
        }

        /// <summary>
        /// Runs the action on the UI thread, waiting for it, once the control has a window.
        /// </summary>
        private void OnUI(Action action)
        {
            // Invoke blocks the caller until the action has run; while InvokeRequired is false,
            // the action runs directly on the calling thread.
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }
    }
}
