/*
 * Shows dose-response results for one plot in a WinForms chart: per-dose means with optional
 * standard-deviation or SEM bars, box plots, jittered per-well scatter points,
 * coefficient-of-variation points and a fitted logistic curve. Callers push results through the
 * SetSingle and SetAll methods, which route each dose's values into long-lived chart series placed
 * at the dose's position. ConstructDisplay then decides which of those series are attached to the
 * chart for the current display style. Settings events trigger rebuilds, relabels and rescaling,
 * and a shared scale factor with an automatic factor-of-1000 rescale keeps the displayed y values
 * in range. One mutex is held across each paint and around series edits, and a cancellation source
 * lets a new batch of results drop a logistic fit that is still running.
 */
#region Usings

using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using Branelor.NrLib;
using Steema.TeeChart;
using Steema.TeeChart.Export;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Error = Steema.TeeChart.Styles.Error;
using FastLine = Branelor.TChart.FastLine.FastLine;
using Points = Steema.TeeChart.Styles.Points;

#endregion

namespace Branelor.Multiwell.GUI
{
    public class DoseResponsePlot : UserControl
    {
        #region Fields

        /// <summary>
        /// Half-width of the random horizontal spread of scatter points, in dose-index units. It is
        /// copied into Settings.ScatterPlotJitter, so each well lands within ±0.2 of its dose
        /// position.
        /// </summary>
        private const double DEFAULT_SCATTER_JITTER = 0.2;

        /// <summary>
        /// Base of the power applied in GetMeanData. With exponent e, exported values are
        /// multiplied by 10^e.
        /// </summary>
        private const double unitConversionBase = 10d;

        // Unit exponents of the displayed parameters, indexed by parameter
        private static readonly int[] PARAM_EXPONENTS =
        {
            -6, -12, 0, -6, 0, 0, 0, 0, -6, 0, -6, 0, 0, -12, 0, -6, 0, 0, 0, -6, 0
        };

        /// <summary>
        /// Holds one point per dose, with x the dose's index in Settings.Doses and y the mean times
        /// scaleFactor. The line pen is hidden, so only markers show.
        /// </summary>
        private Steema.TeeChart.Styles.Line meanLine;
        /// <summary>
        /// Holds the densely sampled logistic curve from the fit, in the same x units as the means.
        /// </summary>
        private Steema.TeeChart.Styles.Line fitLine;
        /// <summary>
        /// Error series whose value lists are x, mean and error. Edits always touch all three lists
        /// together.
        /// </summary>
        private Error stddevBars;
        private Error semBars;
        /// <summary>
        /// Holds one Box series per dose label, and only for doses that had more than one value.
        /// </summary>
        private Dictionary<string, Box> boxPlots;
        /// <summary>
        /// Holds one Points series per well, spanning all doses, for the mean scatter view.
        /// </summary>
        private Dictionary<WellIdentifier, Points> points;
        /// <summary>
        /// Holds the average CV per dose, stored unscaled.
        /// </summary>
        private Steema.TeeChart.Styles.Line cvLine;
        /// <summary>
        /// Holds per-well CV series, built the same way as points but stored without scaleFactor.
        /// </summary>
        private Dictionary<WellIdentifier, Points> cvPoints;
        /// <summary>
        /// Gives a fixed x jitter per well, shared by points and cvPoints. Lookups by exact x (dose
        /// index + offset) in updates and exports depend on it staying fixed, and ClearData does
        /// not reset it.
        /// </summary>
        private Dictionary<WellIdentifier, double> xOffsetsForScatter;
        /// <summary>
        /// Remembers that a well was selected, so the annotation can be reactivated when the
        /// display returns to a scatter style.
        /// </summary>
        private bool annotationWasActive;

        private Random rand = new Random();
        /// <summary>
        /// Multiplier applied to every stored y value except CVs. The normalization handlers set it
        /// to 100 or 1, and auto-scaling multiplies or divides it by 1000.
        /// </summary>
        private double scaleFactor = 1d;
        /// <summary>
        /// Text box naming the selected well. It is shown only in scatter styles, and only when a
        /// real label exists.
        /// </summary>
        private Steema.TeeChart.Tools.Annotation annotateWell = new Steema.TeeChart.Tools.Annotation();
        /// <summary>
        /// The selected well. An ID of -1 means nothing is selected.
        /// </summary>
        private WellIdentifier selectedSeries = new WellIdentifier(Guid.Empty, -1);
        /// <summary>
        /// Holds the last result per dose label. GetMeanData builds its rows from it.
        /// </summary>
        private Dictionary<string, DoseResponseResult> results = new Dictionary<string, DoseResponseResult>();
        /// <summary>
        /// Held from BeforeDraw to AfterDraw and around series edits, so data cannot change
        /// mid-paint. A Mutex is reentrant for its owning thread, so nested acquisitions such as
        /// ConstructDisplay calling ConstructMeanDisplay do not block.
        /// </summary>
        private Mutex paintRemoveMutex = new Mutex();
        /// <summary>
        /// Replaced on every SetAll call after the old one is cancelled. A fit already running sees
        /// the cancellation and its result is discarded.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        private System.ComponentModel.IContainer components = null;
        private Steema.TeeChart.TChart tChart;

        /// <summary>
        /// Display configuration. Its change events drive most of the rebuild, relabel and rescale
        /// behaviour below.
        /// </summary>
        public DoseResponsePlotSettings Settings { get; }

        #endregion

        #region Class constructors

        /// <summary>
        /// InitializeComponent must run first because every later step configures tChart. The
        /// series are created at the end but not attached: nothing shows until ConstructDisplay
        /// adds them for the chosen style.
        /// </summary>
        public DoseResponsePlot(int id)
        {
            InitializeComponent();

            Settings = new DoseResponsePlotSettings();
            Settings.EvtAxisLabelChanged += OnAxisLabelChanged;
            Settings.EvtDisplayStyleChanged += OnDisplayStyleChanged;
            Settings.EvtTitleChanged += OnTitleChanged;
            Settings.EvtDisplayedParameterChanged += OnDisplayedParameterChanged;
            Settings.EvtNormalizedChanged += OnNormalizedChanged;
            Settings.EvtDosesChanged += OnDosesChanged;
            Settings.EvtInvertedYAxisChanged += OnYAxisInvertedChanged;
            Settings.EvtPlateChanged += OnPlateChanged;
            Settings.EvtWellLabelsChanged += OnWellLabelsChanged;

            // Applied before the settings below, so these explicit settings override whatever the
            // styler sets.
            TeeChartStyler.ConvertToClassicStyle(tChart);

            tChart.Graphics3D.BufferStyle = Steema.TeeChart.Drawing.BufferStyle.DoubleBuffer;
            tChart.Graphics3D.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            tChart.Aspect.View3D = false;
            tChart.Aspect.ClipPoints = true;

            tChart.Walls.Visible = true;

            tChart.Header.Visible = false;

            tChart.Legend.ResizeChart = true;
            tChart.Legend.Alignment = LegendAlignments.Right;
            tChart.Legend.LegendStyle = LegendStyles.Auto;
            tChart.Legend.CheckBoxes = true;

            tChart.Panning.Allow = ScrollModes.Both;
            tChart.Panning.MouseButton = MouseButtons.Right;

            tChart.Axes.Left.Title.Visible = true;
            tChart.Axes.Left.Title.Text = Settings.YAxisLabel;
            tChart.Axes.Left.Automatic = true;
            // Both axes start hidden and are revealed by ShowAxes when the first result arrives.
            tChart.Axes.Left.Visible = false;
            tChart.Axes.Left.FixedLabelSize = false;

            tChart.Axes.Bottom.Title.Text = Settings.XAxisLabel;
            // The bottom axis range is set by hand in ConstructDisplay to span the dose indices,
            // so automatic scaling is turned off here.
            tChart.Axes.Bottom.Automatic = false;
            tChart.Axes.Bottom.MinorTickCount = 4;
            tChart.Axes.Bottom.IGapSize = 0;
            tChart.Axes.Bottom.Visible = false;
            tChart.Axes.Bottom.Labels.Angle = 45;
            tChart.Axes.Bottom.Title.Visible = false;

            tChart.Panel.Bevel.Inner = Steema.TeeChart.Drawing.BevelStyles.None;
            tChart.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;

            tChart.AutoRepaint = true;

            // These two handlers take and release paintRemoveMutex, making every paint exclusive
            // with series edits.
            tChart.BeforeDraw += BeforeDraw;
            tChart.AfterDraw += AfterDraw;

            // Kept inactive until a well is selected.
            annotateWell.Active = false;
            annotateWell.Shape.Shadow.Visible = false;

            tChart.Tools.Add(annotateWell);

            Settings.ID = id;

            Settings.ScatterPlotJitter = DEFAULT_SCATTER_JITTER;

            InitializeBoxPlot();
            InitializeErrors();
            InitializeMean();
            InitializeScatter();
            InitializeCV();
            InitializeFitLine();
        }
        #endregion

        #region Class methods

        /// <summary>
        /// Sets the left-axis range from the mean series and may trigger auto-scaling. Example: a
        /// single mean of 50 in Mean style gives 49.5 to 50.5, and a single mean of 0 gives -1 to
        /// 1. ScaleValuesUp and ScaleValuesDown end in RescaleAll, which calls this method again,
        /// so scaling repeats until the values fit or the exponent guards stop it.
        /// </summary>
        public void AdjustYAxis()
        {
            paintRemoveMutex.WaitOne();
            // No means means no labels. The mutex is released on this early exit, because the
            // method would otherwise return still holding it.
            if (meanLine.XValues.Count == 0)
            {
                tChart.Axes.Left.Labels.Visible = false;
                paintRemoveMutex.ReleaseMutex();
                return;
            }
            tChart.Axes.Left.Labels.Visible = true;

            // A single point would give the automatic axis a zero-height range, so a band of ±1%
            // of the value is set instead.
            if (meanLine.XValues.Count == 1 && Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.Mean)
            {
                double absDelta = (meanLine.YValues[0] == 0 ? 1.0 : meanLine.YValues[0] * 0.01);
                tChart.Axes.Left.SetMinMax(meanLine.YValues[0] - absDelta, meanLine.YValues[0] + absDelta);
            }
            else
            {
                tChart.Axes.Left.Automatic = true;
            }

            // Released before scaling because the rescale methods take the mutex themselves.
            paintRemoveMutex.ReleaseMutex();

            if (Settings.ScalingAllowed)
            {
                // Example: a maximum of 2500 triggers ScaleValuesDown. Values all within (-1, 1),
                // such as 0.004, trigger ScaleValuesUp, which turns them into 4 with exponent -3.
                // All-zero data keeps scaling up until the exponent guard stops it.
                if (Math.Abs(meanLine.YValues.Maximum) > 1000 || Math.Abs(meanLine.YValues.Minimum) > 1000)
                {
                    ScaleValuesDown();
                }
                else if (Math.Abs(meanLine.YValues.Maximum) < 1 && Math.Abs(meanLine.YValues.Minimum) < 1)
                {
                    ScaleValuesUp();
                }
            }
        }

        #region Mean line handling

        /// <summary>
        /// Serializes the two SetAll methods, so batch loads and their fit launches cannot
        /// interleave.
        /// </summary>
        private readonly object displayLock = new object();

        /// <summary>
        /// Places or updates the mean marker at the dose's index. NaN or infinity removes the
        /// marker for that dose instead of plotting it.
        /// </summary>
        private void SetSingleMean(string dose, double mean)
        {
            paintRemoveMutex.WaitOne();
            if (double.IsNaN(mean) || double.IsInfinity(mean))
            {
                int doseIndex = Settings.Doses.IndexOf(dose);
                // The Contains check on the raw value array is paired with a Count check and an
                // IndexOf result check before deleting.
                if (meanLine.XValues.Count > 0 && meanLine.XValues.Value.Contains(doseIndex))
                {
                    int indexForDose = meanLine.XValues.IndexOf(doseIndex);
                    if (indexForDose >= 0)
                    {
                        meanLine.Delete(indexForDose);
                    }
                }
                paintRemoveMutex.ReleaseMutex();
                return;
            }

            int doseIndex2 = Settings.Doses.IndexOf(dose);
            if (meanLine.XValues.Count > 0 && meanLine.XValues.Value.Contains(doseIndex2))
            {
                int indexForDose = meanLine.XValues.IndexOf(doseIndex2);
                if (indexForDose >= 0)
                {
                    // Replaces the value in place, so the point keeps its position in the series.
                    // Setting Modified makes the chart recompute ranges on the next draw.
                    meanLine.YValues.Value[indexForDose] = mean * scaleFactor;
                    meanLine.YValues.Modified = true;
                }
            }
            else
            {
                meanLine.Add(doseIndex2, mean * scaleFactor);
            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Multiplies every stored mean by the ratio of the new factor to the old one. Example: 1
        /// to 1000 turns 0.004 into 4, and 1000 to 1 reverses it.
        /// </summary>
        private void RescaleMeans(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            double factor = newScaleFactor / oldScaleFactor;
            for (int i = 0; i < meanLine.YValues.Count; i++)
            {
                meanLine.YValues.Value[i] *= factor;
            }
            meanLine.YValues.Modified = true;
            paintRemoveMutex.ReleaseMutex();
        }
        #endregion

        #region Error bars handling

        /// <summary>
        /// Removes any existing bar at this dose from all three value lists, then adds a new one
        /// only if both mean and deviation are finite. Invalid input therefore just removes the
        /// bar.
        /// </summary>
        private void SetSingleStdDev(string dose, double mean, double stdDev)
        {
            paintRemoveMutex.WaitOne();
            int doseIndex = Settings.Doses.IndexOf(dose);

            if (stddevBars.XValues.Count > 0 && stddevBars.XValues.Value.Contains(doseIndex))
            {
                int indexForDose = stddevBars.XValues.IndexOf(doseIndex);
                if (indexForDose >= 0)
                {
                    // All three lists must shrink together, or x, mean and error would fall out of
                    // step.
                    stddevBars.ValuesLists[0].RemoveAt(indexForDose);
                    stddevBars.ValuesLists[1].RemoveAt(indexForDose);
                    stddevBars.ValuesLists[2].RemoveAt(indexForDose);
                }
            }

            if (!double.IsNaN(stdDev) && !double.IsInfinity(stdDev) && !double.IsNaN(mean) && !double.IsInfinity(mean))
            {
                stddevBars.Add(doseIndex, mean * scaleFactor, stdDev * scaleFactor);
            }

            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Only the mean and error lists are scaled. The x list holds dose positions, which must
        /// not change.
        /// </summary>
        private void RescaleStdDevs(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            double factor = newScaleFactor / oldScaleFactor;
            for (int i = 0; i < stddevBars.ValuesLists[2].Count; i++)
            {
                stddevBars.ValuesLists[1].Value[i] *= factor;
                stddevBars.ValuesLists[2].Value[i] *= factor;
            }
            stddevBars.ValuesLists[1].Modified = true;
            stddevBars.ValuesLists[2].Modified = true;
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Same remove-then-add scheme as SetSingleStdDev, applied to the SEM series.
        /// </summary>
        private void SetSingleSEM(string dose, double mean, double sem)
        {
            paintRemoveMutex.WaitOne();
            int doseIndex = Settings.Doses.IndexOf(dose);

            if (semBars.XValues.Count > 0 && semBars.XValues.Value.Contains(doseIndex))
            {
                int indexForDose = semBars.XValues.IndexOf(doseIndex);
                if (indexForDose >= 0)
                {
                    semBars.ValuesLists[0].RemoveAt(indexForDose);
                    semBars.ValuesLists[1].RemoveAt(indexForDose);
                    semBars.ValuesLists[2].RemoveAt(indexForDose);
                }
            }

            if (!double.IsNaN(sem) && !double.IsInfinity(sem) && !double.IsNaN(mean) && !double.IsInfinity(mean))
            {
                semBars.Add(doseIndex, mean * scaleFactor, sem * scaleFactor);
            }

            paintRemoveMutex.ReleaseMutex();
        }

        private void RescaleSEMs(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            double factor = newScaleFactor / oldScaleFactor;
            for (int i = 0; i < semBars.ValuesLists[2].Count; i++)
            {
                semBars.ValuesLists[1].Value[i] *= factor;
                semBars.ValuesLists[2].Value[i] *= factor;
            }
            semBars.ValuesLists[1].Modified = true;
            semBars.ValuesLists[2].Modified = true;
            paintRemoveMutex.ReleaseMutex();
        }

        #endregion

        #region Scatter and Box plot handling

        /// <summary>
        /// Feeds the box plot a copied list of values, so the sort inside SetValuesInBoxPlot does
        /// not touch the caller's dictionary. The same values also go to the mean scatter series.
        /// </summary>
        private void SetSingleValues(string dose, Dictionary<WellIdentifier, double> values)
        {
            SetValuesInBoxPlot(dose, values.Values.ToList());
            SetValuesInScatterPlot(dose, values, points, DoseResponsePlotSettings.enDisplayStyle.MeanScatter);
        }

        /// <summary>
        /// Rebuilds the Box series for one dose from scratch. The old box is detached from the
        /// chart only when it is actually shown, which is in BoxPlot style.
        /// </summary>
        private void SetValuesInBoxPlot(string dose, List<double> values)
        {
            paintRemoveMutex.WaitOne();
            if (boxPlots.ContainsKey(dose))
            {
                if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.BoxPlot)
                {
                    tChart.Series.Remove(boxPlots[dose]);
                }
                boxPlots.Remove(dose);
            }
            // A single value cannot form a box, so the dose is left without one, and any earlier
            // box was already removed above.
            if (values.Count > 1)
            {
                // Sorted ascending so the Box series gets its samples in order. Each sample is
                // scaled by scaleFactor to match the other series.
                values.Sort();
                Box b = new Box();
                b.Add(Settings.Doses.IndexOf(dose), values.Select(x => x * scaleFactor).ToArray());
                b.Box.Pen.Width = 2;
                b.MedianPen.Width = 2;
                b.WhiskerPen.Width = 2;
                b.Box.HorizSize = 5;
                boxPlots.Add(dose, b);
                if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.BoxPlot)
                {
                    tChart.Series.Add(boxPlots[dose]);
                }
            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Scales every sample of every box by the ratio of the new factor to the old one.
        /// </summary>
        private void RescaleBoxPlots(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            double factor = newScaleFactor / oldScaleFactor;
            foreach (Box b in boxPlots.Values)
            {
                for (int i = 0; i < b.YValues.Count; i++)
                {
                    b.YValues.Value[i] *= factor;
                }
                b.YValues.Modified = true;
            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Updates one dose in a per-well Points collection: points for CV or mean scatter, chosen
        /// by style. Series are created lazily per well, and wells missing from values lose their
        /// point at this dose.
        /// </summary>
        private void SetValuesInScatterPlot(string dose, 
            Dictionary<WellIdentifier, double> values, 
            Dictionary<WellIdentifier, Points> pts,
            DoseResponsePlotSettings.enDisplayStyle style)
        {
            paintRemoveMutex.WaitOne();
            int doseIndex = Settings.Doses.IndexOf(dose);
            // Iterates over a copy of the keys while the loop body adds to other dictionaries.
            List<WellIdentifier> resultKeys = values.Keys.ToList();
            foreach (WellIdentifier well in resultKeys)
            {
                if (!double.IsNaN(values[well]) && !double.IsInfinity(values[well]))
                {
                    if (!pts.ContainsKey(well))
                    {
                        Points p = new Points();
                        p.Color = Colors.DisabledGray;
                        p.Pointer.Transparency = 70;
                        p.Pointer.Style = Steema.TeeChart.Styles.PointerStyles.Circle;
                        if (style == DoseResponsePlotSettings.enDisplayStyle.MeanScatter)
                        {
                            // The click handler chooses which dictionary HandlePointClick
                            // searches, matching the view the series belongs to.
                            p.Click += OnPointClicked;
                        }
                        else
                        {
                            p.Click += OnCVPointClicked;
                        }
                        pts.Add(well, p);
                        // A new series is attached to the chart right away only when its style is
                        // on screen. Otherwise ConstructDisplay attaches it later.
                        if (Settings.DisplayStyle == style)
                        {
                            tChart.Series.Add(pts[well]);
                        }

                        // Add offset for the identifier in order to have jitter on the x axis
                        if (!xOffsetsForScatter.ContainsKey(well))
                        {
                            // The offset is uniform in [-jitter, +jitter). With jitter 0.2 and
                            // NextDouble 0.75 it is 0.1, so at dose index 2 the well sits at x =
                            // 2.1.
                            xOffsetsForScatter.Add(well, (rand.NextDouble() * 2 - 1) * Settings.ScatterPlotJitter);
                        }
                    }

                    double x = doseIndex + xOffsetsForScatter[well];
                    // CVs are stored unscaled, so only mean scatter values take scaleFactor.
                    double valueFactor = style == DoseResponsePlotSettings.enDisplayStyle.MeanScatter ? scaleFactor : 1;
                    if (pts[well].XValues.Value.Contains(x) && pts[well].XValues.Count > 0)
                    {
                        try
                        {
                            // If the x lookup yields an index the value array cannot take, the
                            // catch below adds the point instead.
                            pts[well].YValues.Value[pts[well].XValues.IndexOf(x)] = values[well] * valueFactor;
                            pts[well].YValues.Modified = true;
                        }
                        catch (IndexOutOfRangeException)
                        {
                            pts[well].Add(x, values[well] * valueFactor);
                        }

                    }
                    else
                    {
                        pts[well].Add(x, values[well] * valueFactor);
                    }
                }
            }

            // Wells that have a series but no value in this batch lose their point at this dose.
            // Their series stays, because they may still have points at other doses.
            var invalidResults = pts.Keys.Where(x => !values.ContainsKey(x));
            foreach (WellIdentifier well in invalidResults)
            {
                double x = doseIndex + xOffsetsForScatter[well];
                if (pts[well].XValues.Value.Contains(x) && pts[well].XValues.Count > 0)
                {
                    try
                    {
                        int index = pts[well].XValues.IndexOf(x);
                        if (index >= 0)
                        {
                            pts[well].Delete(index);
                        }
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Console.WriteLine("sdf");
                    }
                }

            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Rescales only the mean scatter series. cvPoints is left out because CVs are unscaled.
        /// </summary>
        private void RescaleScatter(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            double factor = newScaleFactor / oldScaleFactor;
            foreach (Points p in points.Values)
            {
                for (int i = 0; i < p.YValues.Count; i++)
                {
                    p.YValues.Value[i] *= factor;
                }
                p.YValues.Modified = true;
            }
            paintRemoveMutex.ReleaseMutex();
        }
        #endregion

        #region CV handling
        /// <summary>
        /// Set the Average CV line for the specified dose.
        /// </summary>
        /// <param name="dose">The dose to be set.</param>
        /// <param name="cv">The CV to be set.</param>
        private void SetSingleCV(string dose, double cv)
        {
            paintRemoveMutex.WaitOne();
            int doseIndex = Settings.Doses.IndexOf(dose);

            // An invalid average, for example when ComputeAverageCV found no valid values, removes
            // the dose's CV marker.
            if (double.IsNaN(cv) || double.IsInfinity(cv))
            {
                if (cvLine.XValues.Count > 0 && cvLine.XValues.Value.Contains(doseIndex))
                {
                    int indexForDose = cvLine.XValues.IndexOf(doseIndex);
                    if (indexForDose >= 0)
                    {
                        cvLine.Delete(cvLine.XValues.IndexOf(doseIndex));
                    }
                }
                paintRemoveMutex.ReleaseMutex();
                return;
            }

            if (cvLine.XValues.Count > 0 && cvLine.XValues.Value.Contains(doseIndex))
            {
                int indexForDose = cvLine.XValues.IndexOf(doseIndex);
                if (indexForDose >= 0)
                {
                    // Stored as is, without scaleFactor, unlike the means.
                    cvLine.YValues.Value[indexForDose] = cv;
                    cvLine.YValues.Modified = true;
                }
            }
            else
            {
                cvLine.Add(doseIndex, cv);
            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Rescale the displayed CV line.
        /// </summary>
        /// <param name="oldScaleFactor">The old scale factor.</param>
        /// <param name="newScaleFactor">The new scale factor.</param>
        private void RescaleCVLine(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            // RescaleAll does not call this method, so in practice CV markers keep their unscaled
            // values.
            double factor = newScaleFactor / oldScaleFactor;
            for (int i = 0; i < cvLine.YValues.Count; i++)
            {
                cvLine.YValues.Value[i] *= factor;
            }
            cvLine.YValues.Modified = true;
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Set the CV values for a given dose.
        /// </summary>
        /// <param name="dose">Dose value.</param>
        /// <param name="values">CV values mapped to the respective well IDs.</param>
        private void SetSingleCVValues(string dose, Dictionary<WellIdentifier, double> values)
        {
            // CV values per well go into cvPoints with a value factor of 1, because the CV style
            // is passed.
            SetValuesInScatterPlot(dose, values, cvPoints, DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation);
        }

        private void RescaleCV(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            // Like RescaleCVLine, this is not called by RescaleAll.
            double factor = newScaleFactor / oldScaleFactor;
            foreach (Points p in cvPoints.Values)
            {
                for (int i = 0; i < p.YValues.Count; i++)
                {
                    p.YValues.Value[i] *= factor;
                }
                p.YValues.Modified = true;
            }
            paintRemoveMutex.ReleaseMutex();
        }
        #endregion

        #region Data interface

        /// <summary>
        /// Reveals the axes and updates a single dose from raw results, without touching the fit or
        /// the selection.
        /// </summary>
        public void SetSingleRawResult(DoseResponseResult result)
        {
            ShowAxes();
            SetRawResultInternal(result);
        }

        /// <summary>
        /// Same as SetSingleRawResult, but fed from the normalized numbers.
        /// </summary>
        public void SetSingleNormalizedResult(DoseResponseResult result)
        {
            ShowAxes();
            SetNormalizedResultInternal(result);
        }

        /// <summary>
        /// Replaces the whole display with a batch of raw results. Doses unknown to Settings or
        /// with no raw samples are skipped. Skipped doses are not cleared here, so callers wanting
        /// a clean slate should call ClearData first.
        /// </summary>
        public void SetAllRawResults(Dictionary<string, DoseResponseResult> doseResponseResults)
        {
            ShowAxes();

            lock (displayLock)
            {
                // Cancelling before creating the new source marks any fit still running as stale,
                // so its curve is not drawn.
                cts.Cancel();
                results.Clear();
                foreach (string dose in doseResponseResults.Keys)
                {
                    if (Settings.Doses.Contains(dose)
                        && doseResponseResults[dose].RawResult.Count > 0)
                    {
                        this.SetRawResultInternal(doseResponseResults[dose]);
                    }
                }
                cts = new CancellationTokenSource();

                // Starts the fit without waiting for it. The method is async void and returns at
                // its first await.
                UpdateLogisticFitAsync(doseResponseResults, false);

                // Restores the highlight of the selected well on the updated series without
                // raising EvtWellSelected again.
                if (IsScatterDisplay() && selectedSeries.ID != -1)
                {
                    SelectWellPoints(selectedSeries, false);
                }

                tChart.Invalidate();
            }
        }

        /// <summary>
        /// Normalized counterpart of SetAllRawResults. Here the selection is restored whenever a
        /// well is selected, whatever the display style.
        /// </summary>
        public void SetAllNormalizedResults(Dictionary<string, DoseResponseResult> doseResponseResults)
        {
            ShowAxes();

            lock (displayLock)
            {
                cts.Cancel();
                results.Clear();
                foreach (string dose in doseResponseResults.Keys)
                {
                    if (Settings.Doses.Contains(dose)
                        && doseResponseResults[dose].NormalizedResult.Count != 0)
                    {
                        this.SetNormalizedResultInternal(doseResponseResults[dose]);
                    }
                }
                cts = new CancellationTokenSource();

                UpdateLogisticFitAsync(doseResponseResults, true);

                if (selectedSeries.ID != -1)
                {
                    SelectWellPoints(selectedSeries, false);
                }

                tChart.Invalidate();
            }
        }

        /// <summary>
        /// Pushes one raw result into every series family, then records it in results for export.
        /// The CV path uses the same CVs whether raw or normalized.
        /// </summary>
        private void SetRawResultInternal(DoseResponseResult result)
        {
            this.SetSingleMean(result.Address.Dose, result.RawResult.Mean);
            this.SetSingleStdDev(result.Address.Dose, result.RawResult.Mean, result.RawResult.StdDev);
            this.SetSingleSEM(result.Address.Dose, result.RawResult.Mean, result.RawResult.SEM);
            this.SetSingleValues(result.Address.Dose, result.RawMeans);
            this.SetSingleCV(result.Address.Dose, ComputeAverageCV(result.CVs));
            this.SetSingleCVValues(result.Address.Dose, result.CVs);

            if (!results.ContainsKey(result.Address.Dose))
            {
                results.Add(result.Address.Dose, result);
            }
            else
            {
                results[result.Address.Dose] = result;
            }
        }

        private void SetNormalizedResultInternal(DoseResponseResult result)
        {
            this.SetSingleMean(result.Address.Dose, result.NormalizedResult.Mean);
            this.SetSingleStdDev(result.Address.Dose, result.NormalizedResult.Mean, result.NormalizedResult.StdDev);
            this.SetSingleSEM(result.Address.Dose, result.NormalizedResult.Mean, result.NormalizedResult.SEM);
            this.SetSingleValues(result.Address.Dose, result.NormalizedMeans);
            this.SetSingleCV(result.Address.Dose, ComputeAverageCV(result.CVs));
            this.SetSingleCVValues(result.Address.Dose, result.CVs);

            if (!results.ContainsKey(result.Address.Dose))
            {
                results.Add(result.Address.Dose, result);
            }
            else
            {
                results[result.Address.Dose] = result;
            }
        }

        /// <summary>
        /// Averages the CVs and skips NaN. Example: {10, NaN, 20} gives 15. An empty or all-NaN
        /// dictionary gives NaN, which SetSingleCV treats as "remove this dose".
        /// </summary>
        private double ComputeAverageCV(Dictionary<WellIdentifier, double> cvDict)
        {
            int numValid = 0;
            double sum = 0;
            foreach (double cv in cvDict.Values)
            {
                if (!double.IsNaN(cv))
                {
                    sum += cv;
                    numValid++;
                }
            }
            if (numValid == 0)
            {
                return double.NaN;
            }
            return sum / numValid;
        }

        /// <summary>
        /// Clears the display of all results.
        /// </summary>
        /// <param name="removeAnnotation">whether to remove the selection annotation.</param>
        public void ClearData(bool removeAnnotation)
        {
            // Per-well and per-dose series are emptied and then dropped from their dictionaries.
            // The emptied series stay in the chart's series list until ConstructDisplay clears it.
            // Scatter offsets are kept, so wells keep their jitter.
            paintRemoveMutex.WaitOne();
            meanLine?.Clear();
            stddevBars?.Clear();
            semBars?.Clear();
            if (points != null)
            {
                foreach (Points p in points.Values)
                {
                    p.Clear();
                }
                points.Clear();
            }
            if (boxPlots != null)
            {
                foreach (Box b in boxPlots.Values)
                {
                    b.Clear();
                }
                boxPlots.Clear();
            }

            cvLine?.Clear();
            if (cvPoints != null)
            {
                foreach (Points p in cvPoints.Values)
                {
                    p.Clear();
                }
                cvPoints.Clear();
            }

            fitLine?.Clear();
            results.Clear();

            // Clearing without removeAnnotation keeps the selected well, so it can be highlighted
            // again when data returns.
            if (removeAnnotation && selectedSeries.ID != -1)
            {
                this.DeselectWellPoints(selectedSeries);
            }
            paintRemoveMutex.ReleaseMutex();
        }
        #endregion

        #region Event managing

        /// <summary>
        /// Raised when the user clicks a well's point to select it. Programmatic selections pass
        /// notify false and do not raise it.
        /// </summary>
        public event EventHandler<WellSelectEventArgs> EvtWellSelected;

        /// <summary>
        /// The annotation is shown only in scatter styles. When switching into one, the previous
        /// selection is highlighted again, without notification, before the series are reattached.
        /// </summary>
        private void OnDisplayStyleChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            if (IsScatterDisplay())
            {
                if (annotationWasActive)
                {
                    this.SetAnnotationActiveInternal(true);
                }
                this.SelectWellPoints(selectedSeries, false);
            }
            else
            {
                annotateWell.Active = false;
            }
            this.ConstructDisplay();

            // CV values are not auto-scaled, because they are stored unscaled.
            if (Settings.DisplayStyle != DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation)
            {
                this.AdjustYAxis();
            }
        }

        /// <summary>
        /// True for both styles built from per-well Points series, which are the only ones whose
        /// points can be clicked.
        /// </summary>
        private bool IsScatterDisplay()
        {
            return Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanScatter
                || Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation;
        }

        private void OnAxisLabelChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            paintRemoveMutex.WaitOne();

            // The unit is appended in brackets only when set. Example: "Signal" with unit "mV"
            // becomes "Signal [mV]".
            if (Settings.YAxisUnitLabel.Length == 0)
            {
                tChart.Axes.Left.Title.Caption = Settings.YAxisLabel;
            }
            else
            {
                tChart.Axes.Left.Title.Caption = Settings.YAxisLabel + " [" + Settings.YAxisUnitLabel + "]";
            }
            tChart.Axes.Bottom.Title.Caption = Settings.XAxisLabel;
            paintRemoveMutex.ReleaseMutex();
            tChart.Invalidate();
        }

        private void OnDisplayedParameterChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            // Resets the factor to its base, 100 for normalized and 1 otherwise, dropping any
            // auto-scaling multiple. Series already on the chart are not rescaled here, so the new
            // factor applies to values set from now on.
            scaleFactor = Settings.Normalized ? 100 : 1;
        }

        private void OnCVPointClicked(object sender, MouseEventArgs e)
        {
            HandlePointClick(cvPoints, e);
        }

        private void OnPointClicked(object sender, MouseEventArgs e)
        {
            HandlePointClick(points, e);
        }

        /// <summary>
        /// Resets the highlight of every well listed in pts, then selects the clicked well.
        /// Clicking the already selected well deselects it instead. The loop stops at the first
        /// series hit.
        /// </summary>
        private void HandlePointClick(Dictionary<WellIdentifier, Points> pts, MouseEventArgs e)
        {
            paintRemoveMutex.WaitOne();

            // Restore color on previous selection
            foreach (KeyValuePair<WellIdentifier, Points> p in pts)
            {
                // Each well is reset in both dictionaries, so it also looks unselected in the
                // other scatter view.
                if (points.ContainsKey(p.Key))
                {
                    points[p.Key].Color = Colors.DisabledGray;
                    points[p.Key].Transparency = 70;
                }
                if (cvPoints.ContainsKey(p.Key))
                {
                    cvPoints[p.Key].Color = Colors.DisabledGray;
                    cvPoints[p.Key].Transparency = 70;
                }
            }

            // Select new series
            foreach (KeyValuePair<WellIdentifier, Points> s in pts)
            {
                // Clicked returns -1 when the mouse position hits none of the series' points.
                if (s.Value.Clicked(e.X, e.Y) != -1)
                {
                    if (selectedSeries.ExperimentGuid != s.Key.ExperimentGuid || selectedSeries.ID != s.Key.ID)
                    {
                        SelectWellPoints(s.Key);
                    }
                    else
                    {
                        DeselectWellPoints(s.Key);
                    }
                    break;
                }
            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Greys out the well in both scatter collections, hides the annotation and clears the
        /// selection, including the flag that would reactivate the annotation.
        /// </summary>
        private void DeselectWellPoints(WellIdentifier wellID)
        {
            if (points.ContainsKey(wellID))
            {
                points[wellID].Color = Colors.DisabledGray;
                points[wellID].Transparency = 70;
            }
            if (cvPoints.ContainsKey(wellID))
            {
                cvPoints[wellID].Color = Colors.DisabledGray;
                cvPoints[wellID].Transparency = 70;
            }
            this.annotateWell.Active = false;
            this.selectedSeries = new WellIdentifier(Guid.Empty, -1);
            this.annotationWasActive = false;
        }

        /// <summary>
        /// Highlights the well in orange at 40% transparency in both scatter collections, updates
        /// the annotation and records the selection. EvtWellSelected is raised only when notify is
        /// true, so programmatic reselection stays silent.
        /// </summary>
        private void SelectWellPoints(WellIdentifier wellID, bool notify = true)
        {
            if (points.ContainsKey(wellID))
            {
                points[wellID].Color = Colors.ControlIconOrange;
            }
            if (cvPoints.ContainsKey(wellID))
            {
                cvPoints[wellID].Color = Colors.ControlIconOrange;
            }
            this.UpdateAnnotationLabel(wellID);
            selectedSeries = wellID;
            if (points.ContainsKey(wellID))
            {
                points[wellID].Transparency = 40;
            }
            if (cvPoints.ContainsKey(wellID))
            {
                cvPoints[wellID].Transparency = 40;
            }
            this.annotationWasActive = true;
            if (EvtWellSelected != null && notify)
            {
                EvtWellSelected(this, new WellSelectEventArgs(selectedSeries));
            }
        }

        /// <summary>
        /// Picks the label in increasing priority: a fallback "ID n+1", then the plate's well
        /// label, then a custom entry in WellLabels. Example: well ID 3 with no labels gives "Well
        /// ID 4", which SetAnnotationActiveInternal refuses to show.
        /// </summary>
        private void UpdateAnnotationLabel(WellIdentifier wellID)
        {
            string wellText = "ID " + (wellID.ID + 1);
            if (Settings.Plate != null && Settings.Plate.Wells.ContainsKey(wellID.ID))
            {
                wellText = Settings.Plate.Wells[wellID.ID].Label;
            }
            if (Settings.WellLabels.ContainsKey(wellID))
            {
                wellText = Settings.WellLabels[wellID];
            }
            annotateWell.Text = "Well " + wellText;
            annotateWell.Position = AnnotationPositions.RightTop;
            this.SetAnnotationActiveInternal(true);
        }

        /// <summary>
        /// Selects a well from outside. Outside scatter styles it only records the well and
        /// refreshes the label, so the highlight is applied on a later switch. In scatter styles a
        /// well with no mean series clears the current selection.
        /// </summary>
        public void SelectWell(WellIdentifier well)
        {
            annotationWasActive = true;
            if (!IsScatterDisplay())
            {
                selectedSeries = well;
                UpdateAnnotationLabel(well);
                return;
            }

            if (points.ContainsKey(well))
            {
                if (selectedSeries != well)
                {
                    if (selectedSeries.ID != -1)
                    {
                        this.DeselectWellPoints(selectedSeries);
                    }
                    SelectWellPoints(well, false);
                }
            }
            else
            {
                if (selectedSeries.ID != -1)
                {
                    DeselectWellPoints(selectedSeries);
                }
            }
        }

        /// <summary>
        /// Plate and label changes only matter for the annotation text of the current selection.
        /// </summary>
        private void OnPlateChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            if (selectedSeries.ID != -1)
            {
                UpdateAnnotationLabel(selectedSeries);
            }
        }

        private void OnWellLabelsChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            if (selectedSeries.ID != -1)
            {
                UpdateAnnotationLabel(selectedSeries);
            }
        }

        private void OnTitleChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            paintRemoveMutex.WaitOne();
            // An empty or null title hides the header instead of drawing an empty strip.
            tChart.Header.Text = Settings.Title;
            tChart.Header.Visible = !string.IsNullOrEmpty(Settings.Title);
            paintRemoveMutex.ReleaseMutex();
        }

        private void OnNormalizedChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            // Normalized values are shown in percent. Existing series keep their values until new
            // results are set.
            scaleFactor = Settings.Normalized ? 100 : 1;
        }

        private void OnDosesChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            this.ConstructDisplay();
        }

        private void OnYAxisInvertedChanged(object sender, DoseResponsePlotSettings.ResetEventArgs e)
        {
            // Reads the flag from the event's settings object, not from this control's Settings.
            tChart.Axes.Left.Inverted = e.Settings.InvertedYAxis;
        }
        #endregion

        #region Display construction
        /// <summary>
        /// Construct the display according to the settings.
        /// </summary>
        public void ConstructDisplay()
        {
            // Detaches every series and reattaches only those the current style uses. The series
            // objects themselves keep their data, so switching styles loses nothing.
            paintRemoveMutex.WaitOne();

            tChart.Series.Clear();

            if (Settings.Doses.Count > 0)
            {
                // The range leaves room for the jitter. Example: 5 doses give -0.2 to 4.2, enough
                // for scatter points at ±0.2 around indices 0 and 4.
                tChart.Axes.Bottom.SetMinMax(-0.2, Settings.Doses.Count - 0.8);
            }

            switch (Settings.DisplayStyle)
            {
                case DoseResponsePlotSettings.enDisplayStyle.Mean:
                    ConstructMeanDisplay();
                    tChart.Axes.Left.Labels.ValueFormat = "#,##0.###";
                    tChart.Axes.Left.Labels.Exponent = false;
                    break;
                case DoseResponsePlotSettings.enDisplayStyle.MeanStdDev:
                    ConstructMeanStdDisplay();
                    tChart.Axes.Left.Labels.ValueFormat = "#,##0.###";
                    tChart.Axes.Left.Labels.Exponent = false;
                    break;
                case DoseResponsePlotSettings.enDisplayStyle.MeanSEM:
                    ConstructMeanSEMDisplay();
                    tChart.Axes.Left.Labels.ValueFormat = "#,##0.###";
                    tChart.Axes.Left.Labels.Exponent = false;
                    break;
                case DoseResponsePlotSettings.enDisplayStyle.BoxPlot:
                    ConstructBoxPlotDisplay();
                    tChart.Axes.Left.Labels.ValueFormat = "#,##0.###";
                    tChart.Axes.Left.Labels.Exponent = false;
                    break;
                case DoseResponsePlotSettings.enDisplayStyle.MeanScatter:
                    ConstructMeanScatterDisplay();
                    tChart.Axes.Left.Labels.ValueFormat = "#,##0.###";
                    tChart.Axes.Left.Labels.Exponent = false;
                    break;
                case DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation:
                    ConstructCVDisplay();
                    // CV values are labelled in scientific notation, since they are not
                    // auto-scaled into a readable range.
                    tChart.Axes.Left.Labels.ValueFormat = "#.00 \"x10\" E+0";
                    tChart.Axes.Left.Labels.Exponent = true;
                    // CV values are stored unscaled. The factor stays that of the means, which are
                    // still kept and shown again when the display switches back to another style.
                    break;
            }
            // Replaces numeric tick labels with dose labels, placed at each dose's index.
            tChart.Axes.Bottom.Labels.Items.Clear();
            foreach (InfoDose dose in Settings.Doses)
            {
                tChart.Axes.Bottom.Labels.Items.Add(Settings.Doses.IndexOf(dose), dose.Label);
            }
            paintRemoveMutex.ReleaseMutex();
            tChart.Invalidate();
        }

        /// <summary>
        /// The line pen is hidden, so the means show as unconnected rectangles, one per dose.
        /// </summary>
        private void InitializeMean()
        {
            meanLine = new Steema.TeeChart.Styles.Line();
            meanLine.Title = "mean";
            meanLine.Color = Color.Black;
            meanLine.LinePen.Visible = false;
            meanLine.Pointer.Style = PointerStyles.Rectangle;
            meanLine.Pointer.Visible = true;
            meanLine.VertAxis = VerticalAxis.Left;
            meanLine.HorizAxis = HorizontalAxis.Bottom;
        }

        private void InitializeErrors()
        {
            stddevBars = new Error();
            stddevBars.Title = "standard deviation";
            stddevBars.Color = Colors.ControlIconOrange;
            // Narrow bars, 10% of the available width, so neighbouring doses stay distinct.
            stddevBars.BarWidthPercent = 10;
            stddevBars.ErrorPen.Width = 2;

            semBars = new Error();
            semBars.Title = "standard error of the mean";
            semBars.Color = Colors.ControlIconOrange;
            semBars.BarWidthPercent = 10;
            semBars.ErrorPen.Width = 2;
        }

        private void InitializeBoxPlot()
        {
            boxPlots = new Dictionary<string, Box>();
        }

        /// <summary>
        /// Both scatter dictionaries start empty and fill lazily as wells appear in results.
        /// </summary>
        private void InitializeScatter()
        {
            points = new Dictionary<WellIdentifier, Points>();
            xOffsetsForScatter = new Dictionary<WellIdentifier, double>();
        }

        /// <summary>
        /// Drawn as a plain thick line with no markers, since it holds hundreds of sampled points.
        /// </summary>
        private void InitializeFitLine()
        {
            fitLine = new Steema.TeeChart.Styles.Line();
            fitLine.Title = "fit";
            fitLine.Color = Colors.ControlIconBlue;
            fitLine.LinePen.Width = 2;
            fitLine.Pointer.Visible = false;
            fitLine.VertAxis = VerticalAxis.Left;
            fitLine.HorizAxis = HorizontalAxis.Bottom;
        }

        private void InitializeCV()
        {
            cvLine = new Steema.TeeChart.Styles.Line();
            cvLine.Title = "CV";
            cvLine.Color = Color.Black;
            cvLine.LinePen.Width = 2;
            cvLine.LinePen.Visible = false;
            cvLine.Pointer.Style = PointerStyles.Rectangle;
            cvLine.Pointer.Visible = true;
            cvLine.VertAxis = VerticalAxis.Left;
            cvLine.HorizAxis = HorizontalAxis.Bottom;
            cvPoints = new Dictionary<WellIdentifier, Points>();
        }

        private void ConstructMeanDisplay()
        {
            paintRemoveMutex.WaitOne();
            tChart.Series.Add(meanLine);
            tChart.Series.Add(fitLine);
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Series are painted in list order, so the bars go first and the mean markers and fit are
        /// drawn on top.
        /// </summary>
        private void ConstructMeanStdDisplay()
        {
            paintRemoveMutex.WaitOne();
            tChart.Series.Add(stddevBars);
            tChart.Series.Add(meanLine);
            tChart.Series.Add(fitLine);
            paintRemoveMutex.ReleaseMutex();
        }

        private void ConstructMeanSEMDisplay()
        {
            paintRemoveMutex.WaitOne();
            tChart.Series.Add(semBars);
            tChart.Series.Add(meanLine);
            tChart.Series.Add(fitLine);
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Only doses with a box, meaning those with more than one value, appear.
        /// </summary>
        private void ConstructBoxPlotDisplay()
        {
            paintRemoveMutex.WaitOne();
            foreach (Box box in boxPlots.Values)
            {
                tChart.Series.Add(box);
            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Per-well points go in first, so the mean markers and fit line are painted over them.
        /// </summary>
        private void ConstructMeanScatterDisplay()
        {
            paintRemoveMutex.WaitOne();
            foreach (Points p in points.Values)
            {
                tChart.Series.Add(p);
            }
            tChart.Series.Add(meanLine);
            tChart.Series.Add(fitLine);
            paintRemoveMutex.ReleaseMutex();
        }

        private void ConstructCVDisplay()
        {
            paintRemoveMutex.WaitOne();
            foreach (Points p in cvPoints.Values)
            {
                tChart.Series.Add(p);
            }
            tChart.Series.Add(cvLine);
            paintRemoveMutex.ReleaseMutex();
        }
        #endregion

        #region Value Scaling

        /// <summary>
        /// Rescales every series that uses scaleFactor and leaves the CV series alone. It then
        /// re-runs AdjustYAxis, which can trigger another factor-of-1000 step if the values are
        /// still out of range.
        /// </summary>
        private void RescaleAll(double oldScaleFactor, double newScaleFactor)
        {
            this.RescaleMeans(oldScaleFactor, newScaleFactor);
            this.RescaleBoxPlots(oldScaleFactor, newScaleFactor);
            this.RescaleSEMs(oldScaleFactor, newScaleFactor);
            this.RescaleScatter(oldScaleFactor, newScaleFactor);
            this.RescaleStdDevs(oldScaleFactor, newScaleFactor);
            this.RescaleFitLine(oldScaleFactor, newScaleFactor);
            this.AdjustYAxis();

            tChart.Invalidate();
        }

        private void ScaleValuesUp()
        {
            // Stops scaling up once the exponent is below -12. From 0 that allows five steps: -3,
            // -6, -9, -12 and -15.
            if (Settings.YAxisExponent < -12)
            {
                return;
            }
            scaleFactor *= 1000;
            // The exponent falls by 3 for every factor of 1000 the values grow, so GetMeanData can
            // undo the scaling.
            Settings.YAxisExponent -= 3;
            // Old and new factors are passed so each series can be multiplied by their ratio. For
            // example, going from 1 to 1000 multiplies every stored y value but the CVs by 1000.
            this.RescaleAll(scaleFactor / 1000, scaleFactor);
        }

        private void ScaleValuesDown()
        {
            // Scaling down only undoes earlier scaling up, because an exponent of 0 marks unscaled
            // values.
            if (Settings.YAxisExponent == 0)
            {
                return;
            }
            scaleFactor /= 1000;
            Settings.YAxisExponent += 3;
            this.RescaleAll(scaleFactor * 1000, scaleFactor);
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Called before every result update, so the first data to arrive makes the hidden axes
        /// visible.
        /// </summary>
        private void ShowAxes()
        {
            paintRemoveMutex.WaitOne();
            if (!tChart.Axes.Bottom.Visible)
            {
                tChart.Axes.Bottom.Visible = true;
            }
            if (!tChart.Axes.Left.Visible)
            {
                tChart.Axes.Left.Visible = true;
            }
            paintRemoveMutex.ReleaseMutex();
        }

        /// <summary>
        /// Widens the left axis to at least [from, to] while still covering the data. Example: data
        /// 5..20 with from 0 and to 100 gives 0..100, and data -10..20 gives -10..100. The fixed
        /// range holds until AdjustYAxis switches the axis back to automatic.
        /// </summary>
        public void SetMinimumYAxisRange(double from, double to)
        {
            paintRemoveMutex.WaitOne();
            double minInData = 0;
            double maxInData = 0;
            tChart.Axes.Left.CalcMinMax(ref minInData, ref maxInData);
            tChart.Axes.Left.Automatic = false;
            tChart.Axes.Left.Minimum = Math.Min(from, minInData);
            tChart.Axes.Left.Maximum = Math.Max(to, maxInData);
            paintRemoveMutex.ReleaseMutex();
        }

        public void SetAnnotationVisible(bool visible)
        {
            // Showing is still refused when no real well label exists.
            SetAnnotationActiveInternal(visible);
        }

        private void SetAnnotationActiveInternal(bool active)
        {
            // "Well ID" marks the fallback label from UpdateAnnotationLabel, so a well without a
            // plate or custom label is never announced.
            if (active && !annotateWell.Text.StartsWith("Well ID"))
            {
                annotateWell.Active = true;
            }
            else
            {
                annotateWell.Active = false;
            }
        }

        /// <summary>
        /// Renders the chart into memory and decodes it. The stream is left open because an Image
        /// created by Image.FromStream needs its stream for its whole lifetime.
        /// </summary>
        public Image GetImage(FastLine.enImageFormat format)
        {
            MemoryStream stream = new MemoryStream();
            switch (format)
            {
                case FastLine.enImageFormat.Bitmap:
                    tChart.Export.Image.Bitmap.Save(stream);
                    break;
                case FastLine.enImageFormat.PNG:
                    tChart.Export.Image.PNG.Save(stream);
                    break;
                case FastLine.enImageFormat.JPEG:
                    tChart.Export.Image.JPEG.Save(stream);
                    break;
            }
            stream.Position = 0;
            return Image.FromStream(stream);
        }

        /// <summary>
        /// Builds comma-separated text for the current style. A normalized plot always gets the
        /// unit "[%]", and other units are wrapped in brackets when present. Any style not matched
        /// below yields an empty string.
        /// </summary>
        public string GetData()
        {
            string unit = Settings.YAxisUnitLabel;
            if (Settings.Normalized)
            {
                unit = " [%]";
            }
            else if (!string.IsNullOrEmpty(unit))
            {
                unit = " [" + unit + "]";
            }
            string values = "";
            if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.BoxPlot)
            {
                values = GetBoxplotData(unit);
            }
            else if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation)
            {
                values = GetCVData();
            }
            else if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.Mean
                || Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanSEM
                || Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanScatter
                || Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanStdDev)
            {
                values = GetMeanData(unit);
            }
            return values;
        }

        /// <summary>
        /// Writes a header, then one row per entry in results: the mean, plus SEM, StdDev or one
        /// column per scatter well, depending on style. Rows follow the order of results, not of
        /// Settings.Doses.
        /// </summary>
        private string GetMeanData(string unit)
        {
            string values = "Dose,Mean" + unit;
            if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanSEM)
            {
                values += ",SEM" + unit;
            }
            else if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanStdDev)
            {
                values += ",StdDev" + unit;
            }
            else if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanScatter)
            {
                foreach (WellIdentifier well in points.Keys)
                {
                    if (Settings.Plate != null && Settings.Plate.Wells.ContainsKey(well.ID))
                    {
                        values += ",Well " + Settings.Plate.Wells[well.ID].Label;
                    }
                    else if (Settings.WellLabels.ContainsKey(well))
                    {
                        values += ",Well " + Settings.WellLabels[well].Replace(",", " ");
                    }
                    else
                    {
                        // Only this fallback column name carries the unit suffix.
                        values += ",Well " + (well.ID + 1) + unit;
                    }
                }
            }
            foreach (KeyValuePair<string, DoseResponseResult> d in results)
            {
                double mean = this.Settings.Normalized ? d.Value.NormalizedResult.Mean : d.Value.RawResult.Mean;
                double sem = this.Settings.Normalized ? d.Value.NormalizedResult.SEM : d.Value.RawResult.SEM;
                double stddev = this.Settings.Normalized ? d.Value.NormalizedResult.StdDev : d.Value.RawResult.StdDev;

                // Raw values are converted by 10 to the power of (parameter exponent - axis
                // exponent). Example: a table entry of -6 with axis exponent -3 gives 10^-3, so a
                // mean of 2500 exports as 2.5. Normalized values always use 10^2.
                int exp = 0;
                if (!Settings.Normalized)
                {
                    int i = (int)Settings.DisplayedParameter;
                    // An index outside the table falls back to an exponent of 0, so no conversion
                    // is applied.
                    int paramExponent = (i >= 0 && i < PARAM_EXPONENTS.Length) ? PARAM_EXPONENTS[i] : 0;
                    exp = paramExponent - Settings.YAxisExponent;
                }
                else
                {
                    exp = 2; // Normalized values are displayed in %
                }

                values += "\n" + d.Key + ",";
                // A NaN statistic leaves its cell empty, but the separating comma is still written
                // so the columns stay aligned.
                if (!double.IsNaN(mean))
                {
                    values += ((Math.Pow(unitConversionBase, exp)) * mean).ToString(CultureInfo.InvariantCulture);
                }

                if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanSEM)
                {
                    values += ",";
                    if (!double.IsNaN(sem))
                    {
                        values += ((Math.Pow(unitConversionBase, exp)) * sem).ToString(CultureInfo.InvariantCulture);
                    }
                }
                else if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanStdDev)
                {
                    values += ",";
                    if (!double.IsNaN(stddev))
                    {
                        values += ((Math.Pow(unitConversionBase, exp)) * stddev).ToString(CultureInfo.InvariantCulture);
                    }
                }
                else if (Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.MeanScatter)
                {
                    // Scatter cells are read back from the plotted series at the well's jittered
                    // x. These values already carry scaleFactor, unlike the mean column, which is
                    // computed from results.
                    int doseIndex = this.Settings.Doses.IndexOf(d.Value.Address.Dose);
                    foreach (var p in points)
                    {
                        double x = doseIndex + xOffsetsForScatter[p.Key];
                        try
                        {
                            // A well with no point at this dose makes the lookup fail. The catch
                            // then writes an empty cell, keeping one column per well.
                            values += ("," + p.Value.YValues[p.Value.XValues.IndexOf(x)].ToString(CultureInfo.InvariantCulture));
                        }
                        catch (IndexOutOfRangeException)
                        {
                            values += ",";
                        }
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Exports the CV view: one row per dose in Settings order, the mean CV from cvLine, then
        /// one column per well from cvPoints. Values are written unscaled, as stored.
        /// </summary>
        private string GetCVData()
        {
            string values = "Dose,Mean CV";
            foreach (WellIdentifier well in cvPoints.Keys)
            {
                if (Settings.Plate != null && Settings.Plate.Wells.ContainsKey(well.ID))
                {
                    values += ",CV Well " + Settings.Plate.Wells[well.ID].Label;
                }
                else if (Settings.WellLabels.ContainsKey(well))
                {
                    values += ",CV Well " + Settings.WellLabels[well].Replace(",", " ");
                }
                else
                {
                    values += ",CV Well " + well.ID;
                }
            }
            for (int i = 0; i < Settings.Doses.Count; i++)
            {
                values += "\n" + Settings.Doses.DoseAtIndex(i).Label + ",";
                try
                {
                    // A dose without a mean CV leaves the cell empty through the catch below. The
                    // row still continues with the per-well columns.
                    double meanCV = cvLine.YValues[cvLine.XValues.IndexOf(i)];
                    values += meanCV.ToString(CultureInfo.InvariantCulture);
                }
                catch (IndexOutOfRangeException)
                {
                    // Do nothing
                }
                
                foreach (var cv in cvPoints)
                {
                    double x = i + xOffsetsForScatter[cv.Key];
                    try
                    {
                        values += ("," + cv.Value.YValues[cv.Value.XValues.IndexOf(x)].ToString(CultureInfo.InvariantCulture));
                    }
                    catch (IndexOutOfRangeException)
                    {
                        values += ",";
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Writes one row per box with the statistics the Box series computed from its samples. The
        /// values are in the scaled units shown on the chart.
        /// </summary>
        private string GetBoxplotData(string unit)
        {
            string values = "Dose,Lower Outer Fence" + unit + ",Lower Inner Fence" + unit +
                ",Lower Adjacent Point" + unit + ",1st Quartile" + unit +
                ",Median" + unit + ",3rd Quartile" + unit +
                ",Upper Adjacent Point" + unit + ",Upper Inner Fence" + unit + ",Upper Outer Fence" + unit + ",Interquartile Range Factor";
            foreach (var b in boxPlots)
            {
                values += "\n";
                values += b.Key + ",";
                values += b.Value.OuterFence1.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.InnerFence1.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.AdjacentPoint1.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.Quartile1.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.Median.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.Quartile3.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.AdjacentPoint3.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.InnerFence3.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.OuterFence3.ToString(CultureInfo.InvariantCulture) + ",";
                values += b.Value.WhiskerLength.ToString(CultureInfo.InvariantCulture);
            }
            return values;
        }

        /// <summary>
        /// Exports the chart at the requested pixel size in the named format. Each exporter gets
        /// the width and height set before saving, and an unrecognised format name throws
        /// ArgumentException.
        /// </summary>
        public void ExportToStream(Stream stream, string format, int width, int height)
        {
            switch (format)
            {
                case "bmp":
                    this.tChart.Export.Image.Bitmap.Width = width;
                    this.tChart.Export.Image.Bitmap.Height = height;
                    this.tChart.Export.Image.Bitmap.Save(stream);
                    break;
                case "eps":
                    this.tChart.Export.Image.EPS.Width = width;
                    this.tChart.Export.Image.EPS.Height = height;
                    this.tChart.Export.Image.EPS.Save(stream);
                    break;
                case "flex":
                    this.tChart.Export.Image.Flex.Width = width;
                    this.tChart.Export.Image.Flex.Height = height;
                    this.tChart.Export.Image.Flex.Save(stream);
                    break;
                case "gif":
                    this.tChart.Export.Image.GIF.Width = width;
                    this.tChart.Export.Image.GIF.Height = height;
                    this.tChart.Export.Image.GIF.Save(stream);
                    break;
                case "html5":
                    this.tChart.Export.Image.HTML5.Width = width;
                    this.tChart.Export.Image.HTML5.Height = height;
                    this.tChart.Export.Image.HTML5.Save(stream);
                    break;
                case "jpg":
                    this.tChart.Export.Image.JPEG.Width = width;
                    this.tChart.Export.Image.JPEG.Height = height;
                    this.tChart.Export.Image.JPEG.Save(stream);
                    break;
                case "jscript":
                    this.tChart.Export.Image.JScript.Width = width;
                    this.tChart.Export.Image.JScript.Height = height;
                    this.tChart.Export.Image.JScript.Save(stream);
                    break;
                case "metafile":
                    this.tChart.Export.Image.Metafile.Width = width;
                    this.tChart.Export.Image.Metafile.Height = height;
                    this.tChart.Export.Image.Metafile.Save(stream);
                    break;
                case "pdf":
                    this.tChart.Export.Image.PDF.Width = width;
                    this.tChart.Export.Image.PDF.Height = height;
                    this.tChart.Export.Image.PDF.Save(stream);
                    break;
                case "png":
                    this.tChart.Export.Image.PNG.Width = width;
                    this.tChart.Export.Image.PNG.Height = height;
                    this.tChart.Export.Image.PNG.Save(stream);
                    break;
                case "svg":
                    this.tChart.Export.Image.SVG.Width = width;
                    this.tChart.Export.Image.SVG.Height = height;
                    this.tChart.Export.Image.SVG.Save(stream);
                    break;
                case "tiff":
                    this.tChart.Export.Image.TIFF.Width = width;
                    this.tChart.Export.Image.TIFF.Height = height;
                    this.tChart.Export.Image.TIFF.Save(stream);
                    break;
                default:
                    throw new ArgumentException("Unknown format");
            }
        }
        #endregion

        #region Logistic Fit

        /// <summary>
        /// Collects one (x, mean) pair per dose, clears the old curve, and fits a logistic curve
        /// once more than four points exist. With asynchronous fitting the await returns to the
        /// caller's UI context, and the curve is added only if the fit converged and was not
        /// cancelled by a newer batch.
        /// </summary>
        private async void UpdateLogisticFitAsync(Dictionary<string, DoseResponseResult> doseResponseResults, bool normalized)
        {
            List<double> xvals = new List<double>();
            List<double> yvals = new List<double>();
            foreach (var kv in doseResponseResults)
            {
                // The wash-out dose takes no part in the fit.
                if (kv.Key != DilutionSeries.WashOutLabel)
                {
                    if (normalized)
                    {
                        if (kv.Value.NormalizedResult.Count > 0 && this.Settings.Doses.Contains(kv.Key))
                        {
                            // Points are placed at index + 1, so the first dose is at x = 1. The
                            // curve is shifted back by 1 before plotting to line up with the dose
                            // indices.
                            xvals.Add(this.Settings.Doses.IndexOf(kv.Key) + 1);
                            yvals.Add(kv.Value.NormalizedResult.Mean);
                        }
                    }
                    else
                    {
                        if (kv.Value.RawResult.Count > 0 && this.Settings.Doses.Contains(kv.Key))
                        {
                            xvals.Add(this.Settings.Doses.IndexOf(kv.Key) + 1);
                            yvals.Add(kv.Value.RawResult.Mean);
                        }
                    }
                }
            }
            // The old curve is removed at once, so a stale fit never lingers while the new one
            // runs or when too few points remain.
            paintRemoveMutex.WaitOne();
            fitLine.Clear();
            paintRemoveMutex.ReleaseMutex();

            if (xvals.Count > 4)
            {
                if (Settings.AsynchronousFit)
                {
                    FitResult result = await DoLogisticFitAsync(xvals.ToArray(), yvals.ToArray());
                    if (result.Converged && !result.Cancelled)
                    {
                        // The curve is sampled at steps of 0.01 starting at 1.00, with the count
                        // taken from the second-to-last collected x times 100. Example: x = 1..6
                        // gives 500 samples from 1.00 to 5.99, plotted at 0.00 to 4.99 after the
                        // shift.
                        double[] xVals = Enumerable.Range(100, (int)(xvals[xvals.Count - 2] * 100)).Select(v => v / 100.0d).ToArray();
                        double[] yVals = CNrFitNet.GetLogisticCurve(xVals, result.Coef);
                        paintRemoveMutex.WaitOne();
                        // y is multiplied by scaleFactor to match the means, and x is shifted back
                        // by 1 to the dose-index axis.
                        fitLine.Add(xVals.Select(v => v - 1).ToArray(), yVals.Select(v => v * scaleFactor).ToArray());
                        paintRemoveMutex.ReleaseMutex();
                    }
                }
                else
                {
                    // Runs the fit on the calling thread and blocks until it finishes.
                    DoLogisticFit(xvals.ToArray(), yvals.ToArray());
                }
            }
        }

        /// <summary>
        /// Fits on the calling thread. The curve is added only when the fit routine reports success
        /// through its return value, and the coefficients come back through the ref argument.
        /// </summary>
        private void DoLogisticFit(double[] x, double[] y)
        {
            CFitStartParametersNet FXstart = new CFitStartParametersNet();
            double[] Coef = new double[0];
            double redChiSquare = 0.0;
            if (CNrFitNet.FitIOCurve(x, y, EnFitFunctionNet.FF_LOGISTIC, FXstart, ref Coef, ref redChiSquare))
            {
                double[] xVals = Enumerable.Range(100, (int)(x[x.Length - 2] * 100)).Select(v => v / 100.0d).ToArray();
                double[] yVals = CNrFitNet.GetLogisticCurve(xVals, Coef);
                fitLine.Add(xVals.Select(v => v - 1).ToArray(), yVals.Select(v => v * scaleFactor).ToArray());
            }
        }

        /// <summary>
        /// Runs DoFitTask on a thread-pool task and, on success, builds the sampled curve into the
        /// result using the same sampling and shift as the caller.
        /// </summary>
        private async Task<FitResult> DoLogisticFitAsync(double[] x, double[] y)
        {
            // The lambda reads the cts field when the task runs, so it uses whichever source is
            // current at that moment.
            var t = new Task<FitResult>(() => DoFitTask(x, y, cts.Token));
            t.Start();

            FitResult result = await t;
            if (result.Converged && !result.Cancelled)
            {
                double[] xVals = Enumerable.Range(100, (int)(x[x.Length - 2] * 100)).Select(v => v / 100.0d).ToArray();
                double[] yVals = CNrFitNet.GetLogisticCurve(xVals, result.Coef);
                result.XFit = xVals.Select(v => v - 1).ToArray();
                result.YFit = yVals.Select(v => v * scaleFactor).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Runs on a worker thread. Cancellation is checked before and after the fit, because the
        /// fit call itself cannot be interrupted. A request that arrives during the fit still marks
        /// the result as cancelled.
        /// </summary>
        private FitResult DoFitTask(double[] x, double[] y, CancellationToken token)
        {
            FitResult result = new FitResult();
            if (token.IsCancellationRequested)
            {
                result.Cancelled = true;
                return result;
            }
            CFitStartParametersNet FXstart = new CFitStartParametersNet();
            double[] Coef = new double[0];
            double redChiSquare = 0.0;
            result.Converged = CNrFitNet.FitIOCurve(x, y, EnFitFunctionNet.FF_LOGISTIC, FXstart, ref Coef, ref redChiSquare);
            result.Coef = Coef;
            if (token.IsCancellationRequested)
            {
                result.Cancelled = true;
            }
            return result;
        }

        /// <summary>
        /// Scales the sampled curve by the same ratio as the data, so it stays over the rescaled
        /// means.
        /// </summary>
        private void RescaleFitLine(double oldScaleFactor, double newScaleFactor)
        {
            paintRemoveMutex.WaitOne();
            double factor = newScaleFactor / oldScaleFactor;
            for (int i = 0; i < fitLine.YValues.Count; i++)
            {
                fitLine.YValues.Value[i] *= factor;
            }
            fitLine.YValues.Modified = true;
            paintRemoveMutex.ReleaseMutex();
        }

        #endregion

        #region Mutex Handling

        /// <summary>
        /// Blocks until no series edit holds the mutex, then keeps it for the whole paint.
        /// AfterDraw releases it on the same thread.
        /// </summary>
        private void BeforeDraw(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            paintRemoveMutex.WaitOne();
        }

        private void AfterDraw(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            paintRemoveMutex.ReleaseMutex();
        }

        public void Redraw()
        {
            // Forces an immediate synchronous paint, which also goes through BeforeDraw and
            // AfterDraw.
            tChart.Draw();
        }
        #endregion

        #endregion

        #region Dispose handling

        /// <summary>
        /// Releases the mutex, the cancellation source, the annotation and the fixed series. It
        /// then lets the base class dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                paintRemoveMutex.Dispose();
                cts.Dispose();
                annotateWell?.Dispose();
                cvLine?.Dispose();
                semBars?.Dispose();
                stddevBars?.Dispose();
                fitLine?.Dispose();
                meanLine?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component initialization

        /// <summary>
        /// Creates the chart child control and sets its initial look. The constructor runs this
        /// first and then overrides several of these settings, such as the header visibility and
        /// the axis titles.
        /// </summary>
        private void InitializeComponent()
        {
            this.tChart = new Steema.TeeChart.TChart();
            this.SuspendLayout();
            // 
            // tChart
            // 
            this.tChart.Aspect.ColorPaletteIndex = 20;
            this.tChart.Aspect.View3D = false;
            this.tChart.Axes.Automatic = true;
            this.tChart.Axes.Bottom.Labels.Font.Brush.Color = Color.FromArgb(128, 128, 128);
            this.tChart.Axes.Bottom.Title.Caption = "Test";
            this.tChart.Axes.Bottom.Title.Font.Brush.Color = Color.FromArgb(64, 64, 64);
            this.tChart.Axes.Bottom.Title.Lines = new string[] { "Test" };
            this.tChart.Axes.Depth.Automatic = false;
            this.tChart.Axes.Depth.AutomaticMaximum = false;
            this.tChart.Axes.Depth.AutomaticMinimum = false;
            this.tChart.Axes.Depth.Maximum = -0.5;
            this.tChart.Axes.Depth.Minimum = -0.5;
            this.tChart.Axes.DepthTop.Automatic = false;
            this.tChart.Axes.DepthTop.AutomaticMaximum = false;
            this.tChart.Axes.DepthTop.AutomaticMinimum = false;
            this.tChart.Axes.DepthTop.Maximum = -0.5;
            this.tChart.Axes.DepthTop.Minimum = -0.5;
            this.tChart.Axes.DepthTop.Title.Visible = false;
            this.tChart.Axes.Left.Labels.Font.Brush.Color = Color.Gray;
            this.tChart.Axes.Left.Title.Caption = "Test";
            this.tChart.Axes.Left.Title.Font.Brush.Color = Color.FromArgb(64, 64, 64);
            this.tChart.Axes.Left.Title.Lines = new string[] { "Test" };
            this.tChart.Axes.Right.Automatic = false;
            this.tChart.Axes.Right.AutomaticMaximum = false;
            this.tChart.Axes.Right.AutomaticMinimum = false;
            this.tChart.Axes.Right.Labels.Font.Brush.Color = Color.FromArgb(64, 64, 64);
            this.tChart.Axes.Right.Maximum = 0d;
            this.tChart.Axes.Right.Minimum = 0d;
            this.tChart.Axes.Right.Visible = false;
            this.tChart.Axes.Top.Automatic = false;
            this.tChart.Axes.Top.AutomaticMaximum = false;
            this.tChart.Axes.Top.AutomaticMinimum = false;
            this.tChart.Axes.Top.Labels.Font.Brush.Color = Color.FromArgb(64, 64, 64);
            this.tChart.Axes.Top.Maximum = 0d;
            this.tChart.Axes.Top.Minimum = 0d;
            this.tChart.Axes.Top.Visible = false;
            this.tChart.CurrentTheme = Steema.TeeChart.ThemeType.Report;
            this.tChart.Cursor = Cursors.Default;
            this.tChart.Dock = DockStyle.Fill;
            this.tChart.Header.Font.Brush.Color = Color.Gray;
            this.tChart.Header.Lines = new string[] { "" };
            this.tChart.Legend.Font.Brush.Color = Color.FromArgb(64, 64, 64);
            this.tChart.Legend.Shadow.Visible = false;
            this.tChart.Legend.Transparent = true;
            this.tChart.Legend.Visible = false;
            this.tChart.Location = new System.Drawing.Point(0, 0);
            this.tChart.Name = "tChart";
            this.tChart.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChart.Panel.Brush.Color = Color.FromArgb(224, 224, 224);
            this.tChart.Panel.Brush.Gradient.Visible = false;
            this.tChart.Panel.Brush.Visible = false;
            this.tChart.Size = new System.Drawing.Size(384, 210);
            this.tChart.TabIndex = 0;
            this.tChart.Walls.Back.Brush.Color = Color.FromArgb(255, 255, 255);
            this.tChart.Walls.Back.Brush.Gradient.Visible = false;
            this.tChart.Walls.Back.Brush.Visible = false;
            this.tChart.Walls.Back.Transparent = true;
            this.tChart.Walls.Back.Visible = false;
            this.tChart.Walls.Bottom.Visible = false;
            this.tChart.Walls.Left.Visible = false;
            // 
            // DoseResponsePlot
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tChart);
            this.MinimumSize = new System.Drawing.Size(384, 210);
            this.Name = "DoseResponsePlot";
            this.Size = new System.Drawing.Size(384, 210);
            this.ResumeLayout(false);
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Carries the well the user picked by clicking a point.
        /// </summary>
        public class WellSelectEventArgs : EventArgs
        {
            public WellSelectEventArgs(WellIdentifier well)
            {
                Well = well;
            }

            public WellIdentifier Well { get; private set; }
        }

        /// <summary>
        /// Result of one background fit. Coef holds the logistic coefficients, and the curve arrays
        /// are filled only when the fit converged and was not cancelled.
        /// </summary>
        private class FitResult
        {
            public double[] XFit { get; set; }

            public double[] YFit { get; set; }

            public double[] Coef { get; set; }

            public bool Converged { get; set; }

            public bool Cancelled { get; set; }
        }

        #endregion
    }
}
