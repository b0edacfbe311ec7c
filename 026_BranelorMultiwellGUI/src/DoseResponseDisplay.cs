using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Dose-response plots, one per ID (the compound), laid out in a grid of at most
    /// Settings.MaxNumberOfColumns columns. A tool strip picks the displayed parameter, the display
    /// style and raw or normalized values for all plots. Whenever a plot needs data for the
    /// displayed parameter, EvtRequestResults asks the owner, who answers with SetAllResults.
    /// </summary>
    public class DoseResponseDisplay : UserControl
    {
        public class RequestEventArgs : EventArgs
        {
            public RequestEventArgs(int id, DoseResponsePlotSettings.enParameter parameter)
            {
                ID = id;
                Parameter = parameter;
            }

            public int ID { get; }
            public DoseResponsePlotSettings.enParameter Parameter { get; }
        }

        private static readonly string[] styleNames =
            { "Mean", "Mean ± SD", "Mean ± SEM", "Box Plot", "Mean and Wells", "Coefficient of Variation" };

        private readonly Dictionary<int, DoseResponsePlot> plots = new Dictionary<int, DoseResponsePlot>();
        private readonly Dictionary<int, DilutionSeries> dilutionSeries = new Dictionary<int, DilutionSeries>();
        private readonly List<DoseResponsePlotSettings.enParameter> parameters = new List<DoseResponsePlotSettings.enParameter>();
        private readonly ToolStripComboBox comboBoxParameter = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = 200 };
        private readonly ToolStripComboBox comboBoxStyle = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = 150 };
        private readonly ToolStripButton buttonNormalized = new ToolStripButton("Normalized") { CheckOnClick = true };
        private readonly TableLayoutPanel tablePlots = new TableLayoutPanel { Dock = DockStyle.Fill };
        /// <summary>
        /// Set while the tool strip is filled from the settings, so that its change handlers do not
        /// write the values back.
        /// </summary>
        private bool updatingControls;

        public DoseResponseDisplaySettings Settings { get; } = new DoseResponseDisplaySettings();

        public event EventHandler<RequestEventArgs> EvtRequestResults;
        public event EventHandler<DoseResponsePlot.WellSelectEventArgs> EvtWellSelected;

        public DoseResponseDisplay()
        {
            Name = "DoseResponseDisplay";
            comboBoxStyle.Items.AddRange(styleNames);
            comboBoxParameter.SelectedIndexChanged += (s, e) =>
            {
                if (!updatingControls && comboBoxParameter.SelectedIndex >= 0)
                    Settings.DisplayedParameter = parameters[comboBoxParameter.SelectedIndex];
            };
            comboBoxStyle.SelectedIndexChanged += (s, e) =>
            {
                if (!updatingControls && comboBoxStyle.SelectedIndex >= 0)
                    Settings.DisplayStyle = (DoseResponsePlotSettings.enDisplayStyle)comboBoxStyle.SelectedIndex;
            };
            buttonNormalized.CheckedChanged += (s, e) =>
            {
                if (!updatingControls)
                    Settings.Normalized = buttonNormalized.Checked;
            };
            var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { comboBoxParameter, comboBoxStyle, buttonNormalized });
            Controls.Add(tablePlots);
            Controls.Add(toolStrip);

            // Parameter and normalized flag change what each plot shows, so the plots are set up
            // again and ask for new data; the other settings only reach the plots.
            Settings.EvtReset += (s, e) => OnUI(() => { UpdateControls(); ConfigureAllPlots(true); });
            Settings.EvtParameter += (s, e) => OnUI(() => { UpdateControls(); ConfigureAllPlots(true); });
            Settings.EvtNormalized += (s, e) => OnUI(() => { UpdateControls(); ConfigureAllPlots(true); });
            Settings.EvtDisplayStyle += (s, e) => OnUI(() => { UpdateControls(); ConfigureAllPlots(false); });
            Settings.EvtPlate += (s, e) => OnUI(() => ConfigureAllPlots(false));
            Settings.EvtWellLabels += (s, e) => OnUI(() => ConfigureAllPlots(false));
            Settings.EvtMaxNumColumns += (s, e) => OnUI(LayoutPlots);
        }

        #region Parameters

        /// <summary>
        /// Registers a parameter the tool strip offers, with its axis labelling: the raw label,
        /// unit and unit exponent of the values the owner hands in, and the normalized label.
        /// </summary>
        public void AddParameter(DoseResponsePlotSettings.enParameter parameter, string rawLabel, string rawUnit, int rawExponent,
            string normalizedLabel, bool scalingAllowed)
        {
            Settings.YAxisLabels[parameter] = new DoseResponsePlotSettings.YAxisLabeling(rawLabel, rawUnit, rawExponent, normalizedLabel, scalingAllowed);
            if (!parameters.Contains(parameter))
                parameters.Add(parameter);
            OnUI(UpdateControls);
        }

        public void RemoveParameter(DoseResponsePlotSettings.enParameter parameter)
        {
            Settings.YAxisLabels.Remove(parameter);
            parameters.Remove(parameter);
            OnUI(UpdateControls);
        }

        public List<DoseResponsePlotSettings.enParameter> GetParameters()
        {
            return parameters.ToList();
        }

        /// <summary>
        /// The results parameter that holds the data of a display parameter.
        /// </summary>
        public static Results.Results.enParameter GetResultParameter(DoseResponsePlotSettings.enParameter parameter)
        {
            switch (parameter)
            {
                case DoseResponsePlotSettings.enParameter.FPDuration: return Results.Results.enParameter.FPDuration;
                case DoseResponsePlotSettings.enParameter.PeakToPeak: return Results.Results.enParameter.NaPeakToPeak;
                case DoseResponsePlotSettings.enParameter.HBSlope: return Results.Results.enParameter.NaPeakSlope;
                case DoseResponsePlotSettings.enParameter.RRInterval: return Results.Results.enParameter.RRInterval;
                case DoseResponsePlotSettings.enParameter.SpikeCount: return Results.Results.enParameter.SpikeCount;
                case DoseResponsePlotSettings.enParameter.SpikeRate: return Results.Results.enParameter.SpikeRate;
                case DoseResponsePlotSettings.enParameter.BurstCount: return Results.Results.enParameter.BurstCount;
                case DoseResponsePlotSettings.enParameter.BurstDuration: return Results.Results.enParameter.BurstDuration;
                case DoseResponsePlotSettings.enParameter.BurstSpikeCount: return Results.Results.enParameter.BurstSpikeCount;
                case DoseResponsePlotSettings.enParameter.BurstSpikeFrequency: return Results.Results.enParameter.BurstSpikeFrequency;
                case DoseResponsePlotSettings.enParameter.BurstSpikePercentage: return Results.Results.enParameter.BurstSpikePercentage;
                case DoseResponsePlotSettings.enParameter.InterBurstInterval: return Results.Results.enParameter.InterBurstInterval;
                case DoseResponsePlotSettings.enParameter.ActiveChannels: return Results.Results.enParameter.ActiveChannels;
                case DoseResponsePlotSettings.enParameter.MinMaxDifference: return Results.Results.enParameter.MinMaxDifference;
                case DoseResponsePlotSettings.enParameter.NetworkBurstCount: return Results.Results.enParameter.NetworkBurstCount;
                case DoseResponsePlotSettings.enParameter.NetworkBurstDuration: return Results.Results.enParameter.NetworkBurstDuration;
                case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount: return Results.Results.enParameter.NetworkBurstSpikeCount;
                case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency: return Results.Results.enParameter.NetworkBurstSpikeFrequency;
                case DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage: return Results.Results.enParameter.NetworkBurstSpikePercentage;
                case DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval: return Results.Results.enParameter.InterNetworkBurstInterval;
                case DoseResponsePlotSettings.enParameter.ConductionVelocity: return Results.Results.enParameter.ConductionVelocity;
                default: throw new ArgumentOutOfRangeException(nameof(parameter), parameter, null);
            }
        }

        #endregion

        #region Plots

        /// <summary>
        /// Adds a plot; it is shown by the next BuildDisplay. A dilution series set earlier for the
        /// ID becomes its doses.
        /// </summary>
        public void AddDoseResponsePlot(int id, string title)
        {
            OnUI(() =>
            {
                var plot = new DoseResponsePlot(id) { Dock = DockStyle.Fill };
                plot.Settings.Title = title;
                if (dilutionSeries.TryGetValue(id, out DilutionSeries series))
                    plot.Settings.Doses = series;
                plot.EvtWellSelected += (s, e) => EvtWellSelected?.Invoke(s, e);
                plots[id] = plot;
            });
        }

        public void RemoveAllDoseResponsePlots()
        {
            OnUI(() =>
            {
                tablePlots.Controls.Clear();
                foreach (DoseResponsePlot plot in plots.Values)
                    plot.Dispose();
                plots.Clear();
            });
        }

        /// <summary>
        /// Shows the plots added so far and asks for their data. A displayed parameter that was
        /// never added gives way to the first one that was.
        /// </summary>
        public void BuildDisplay()
        {
            OnUI(() =>
            {
                if (parameters.Count > 0 && !parameters.Contains(Settings.DisplayedParameter))
                {
                    // Set quietly: the plots are set up just below.
                    Settings.Notify = false;
                    Settings.DisplayedParameter = parameters[0];
                    Settings.Notify = true;
                }
                LayoutPlots();
                UpdateControls();
                ConfigureAllPlots(true);
            });
        }

        private void LayoutPlots()
        {
            tablePlots.SuspendLayout();
            tablePlots.Controls.Clear();
            tablePlots.ColumnStyles.Clear();
            tablePlots.RowStyles.Clear();
            int columns = Math.Max(1, Math.Min(Settings.MaxNumberOfColumns, plots.Count));
            int rows = Math.Max(1, (plots.Count + columns - 1) / columns);
            tablePlots.ColumnCount = columns;
            tablePlots.RowCount = rows;
            for (int i = 0; i < columns; i++)
                tablePlots.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / columns));
            for (int i = 0; i < rows; i++)
                tablePlots.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / rows));
            int index = 0;
            foreach (DoseResponsePlot plot in plots.Values)
            {
                tablePlots.Controls.Add(plot, index % columns, index / columns);
                index++;
            }
            tablePlots.ResumeLayout();
        }

        /// <summary>
        /// Hands the display settings to every plot. With newData the plots are cleared and the
        /// owner is asked for the data of the displayed parameter.
        /// </summary>
        private void ConfigureAllPlots(bool newData)
        {
            foreach (DoseResponsePlot plot in plots.Values.ToList())
            {
                DoseResponsePlotSettings set = plot.Settings;
                set.Plate = Settings.Plate;
                set.WellLabels = Settings.WellLabels;
                set.DisplayStyle = Settings.DisplayStyle;
                if (newData)
                {
                    // The axis units are set before the parameter, whose change resets the plot's
                    // value scaling to these units.
                    if (Settings.YAxisLabels.TryGetValue(Settings.DisplayedParameter, out DoseResponsePlotSettings.YAxisLabeling labeling))
                    {
                        set.YAxisLabel = Settings.Normalized ? labeling.NormalizedLabel : labeling.RawLabel;
                        set.YAxisUnit = Settings.Normalized ? "" : labeling.RawUnitString;
                        set.YAxisExponent = Settings.Normalized ? 0 : labeling.RawUnitExponent;
                        set.ScalingAllowed = !Settings.Normalized && labeling.ScalingAllowed;
                    }
                    set.Normalized = Settings.Normalized;
                    set.DisplayedParameter = Settings.DisplayedParameter;
                    plot.ClearData(false);
                    plot.ConstructDisplay();
                    EvtRequestResults?.Invoke(this, new RequestEventArgs(set.ID, Settings.DisplayedParameter));
                }
            }
        }

        /// <summary>
        /// Fills the tool strip from the registered parameters and the settings.
        /// </summary>
        private void UpdateControls()
        {
            updatingControls = true;
            comboBoxParameter.Items.Clear();
            foreach (DoseResponsePlotSettings.enParameter parameter in parameters)
                comboBoxParameter.Items.Add(Settings.YAxisLabels[parameter].RawLabel);
            comboBoxParameter.SelectedIndex = parameters.IndexOf(Settings.DisplayedParameter);
            comboBoxStyle.SelectedIndex = (int)Settings.DisplayStyle;
            buttonNormalized.Checked = Settings.Normalized;
            updatingControls = false;
        }

        #endregion

        #region Data

        public void SetDilutionSeries(int id, DilutionSeries series)
        {
            dilutionSeries[id] = series;
            if (plots.TryGetValue(id, out DoseResponsePlot plot))
            {
                plot.Settings.Doses = series;
                EvtRequestResults?.Invoke(this, new RequestEventArgs(id, Settings.DisplayedParameter));
            }
        }

        /// <summary>
        /// Gives every plot the same dilution series.
        /// </summary>
        public void SetDilutionSeries(DilutionSeries series)
        {
            foreach (int id in plots.Keys.ToList())
                SetDilutionSeries(id, series);
        }

        public DilutionSeries GetDilutionSeries(int id)
        {
            return dilutionSeries.TryGetValue(id, out DilutionSeries series) ? series : null;
        }

        public void SetTitle(int id, string title)
        {
            if (plots.TryGetValue(id, out DoseResponsePlot plot))
                plot.Settings.Title = title;
        }

        public void SelectWell(int id, WellIdentifier well)
        {
            if (plots.TryGetValue(id, out DoseResponsePlot plot))
                plot.SelectWell(well);
        }

        /// <summary>
        /// Shows the results of one plot, per dose label. Results of a parameter other than the
        /// displayed one are not shown.
        /// </summary>
        public void SetAllResults(int id, DoseResponsePlotSettings.enParameter parameter, Dictionary<string, DoseResponseResult> results)
        {
            if (parameter != Settings.DisplayedParameter || !plots.TryGetValue(id, out DoseResponsePlot plot))
                return;
            if (Settings.Normalized)
                plot.SetAllNormalizedResults(results);
            else
                plot.SetAllRawResults(results);
            plot.AdjustYAxis();
        }

        public void ClearAllData(bool removeAnnotation)
        {
            foreach (DoseResponsePlot plot in plots.Values.ToList())
                plot.ClearData(removeAnnotation);
        }

        #endregion

        /// <summary>
        /// Runs the action on the UI thread, waiting for it, once the control has a window.
        /// </summary>
        private void OnUI(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (DoseResponsePlot plot in plots.Values)
                    plot.Dispose();
                plots.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
