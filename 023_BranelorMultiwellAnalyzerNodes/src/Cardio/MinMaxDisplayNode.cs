/*
 * A Windows Forms display node for the min-max analysis of the current well. It shows each dose's
 * stored average as an overlay trace with draggable min and max markers, and writes user edits
 * back into the shared ResultsCompound. Events from the MinMaxEditDisplay (legend checkbox, marker
 * drag, drag end, stored-segment requests) drive the edits. Update redraws traces and markers for
 * the current well and skips while a marker edit is in progress. Every read and write of a dose's
 * average and min-max uses a segment address with index 0.
 */
using System;
// ReSharper disable RedundantUsingDirective
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Linq;

using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
	public class MinMaxDisplayNode : SegmentDisplayNodeSingleView
	{
		#region Private fields

		// Flag to regulate averages update in Update()
		volatile bool averagesHaveChanged = true;

		#endregion

		#region CTOR

		public MinMaxDisplayNode(ResultsCompound results, AnalyzerSettingsCollection settings)
			: base("Min-Max Analysis", results, settings)
		{
			// Created before Initialize, because Initialize subscribes to this display's events.
			this.segmentDisplay = new MinMaxEditDisplay(0, "MinMaxEditDisplay", false);

			Initialize();
		}
		#endregion

		/// <summary>
		/// Tunes the DisplayNode's segmentDisplay to show waveforms and min-max markers and events.
		/// Separated from other code for modularity.
		/// </summary>
		protected override void Initialize()
		{
			// The casts below assume segmentDisplay is the MinMaxEditDisplay created in the
			// constructor.
			this.segmentDisplay.EvtRequestStoredSegments += this.OnRequestStoredSegments;
			((MinMaxEditDisplay)this.segmentDisplay).EvtMinMaxLegendClicked += this.OnMinMaxLegendClicked;
			((MinMaxEditDisplay)this.segmentDisplay).EvtMinMaxMarkerDragged += this.OnMinMaxMarkerDrag;
			((MinMaxEditDisplay)this.segmentDisplay).EvtMinMaxMarkerDragFinished += this.OnMinMaxMarkerDragFinished;
			base.Initialize();
		}

		#region MinMax legend clicked

		private void OnMinMaxLegendClicked(object sender, MinMaxEditDisplay.MinMaxLegendClickedEventArgs e)
		{
			// Checking a dose that has an average but no min-max seeds one at the interval edges.
			// The min goes at PreInterval with the first mean sample and the max at PostInterval
			// with the last, both scaled by conversionFactor and marked ManuallyChanged; the
			// min-max is then included in the analysis. Without an average, nothing is stored.
			if (e.Checked)
			{
			    SegmentResultAddress address = new SegmentResultAddress(e.Dose, this.currentWell, 0);
                (MinMax minMax, Average avg) minMaxValues = this.results.GetMinMax(address);

			    if (minMaxValues.avg != null)
				{
				    if (minMaxValues.minMax == null)
				    {
					    MinMax initialMinMaxValues = new MinMax();

						initialMinMaxValues.ManuallyChanged = true;

						initialMinMaxValues.MinTimeStamp = this.segmentDisplay.Settings.PreInterval;
						initialMinMaxValues.Min = minMaxValues.avg.Mean[0] * this.conversionFactor;

						initialMinMaxValues.MaxTimeStamp = this.segmentDisplay.Settings.PostInterval;
						initialMinMaxValues.Max = minMaxValues.avg.Mean.Last() * this.conversionFactor;

						this.results.SetMinMax(address, initialMinMaxValues, minMaxValues.avg);
				    }

				    this.results.IncludeMinMaxInAnalysis(e.Dose, this.currentWell);
				}
			}
			else
			{
				this.results.ExcludeMinMaxFromAnalysis(e.Dose, this.currentWell);
			}

			// The markers follow the checkbox state whether or not the results were changed above.
			int doseIndex = this.dilutionSeries.IndexOf(e.Dose);

			((MinMaxEditDisplay)this.segmentDisplay).ActivateMinMaxMarkers(doseIndex, e.Checked);
		}
		#endregion

		#region MinMax marker dragged

		private void OnMinMaxMarkerDrag(object sender, MinMaxEditDisplay.MinMaxMarkerDraggedEventArgs e)
		{
			string doseLabel = this.dilutionSeries.DoseAtIndex(e.DoseIndex).Label;

			// During a drag, the moved marker is snapped onto the average trace. Both markers are
			// then repositioned and the dragged dose's trace is emphasised.
			MinMax newMinMax = MakeNewMinMax(doseLabel, e.TimeStamp, e.MarkerType);

			((MinMaxEditDisplay)this.segmentDisplay).SetMinMarkerPosition(e.DoseIndex, newMinMax.MinTimeStamp, newMinMax.Min);
			((MinMaxEditDisplay)this.segmentDisplay).SetMaxMarkerPosition(e.DoseIndex, newMinMax.MaxTimeStamp, newMinMax.Max);

			// The edited min-max is saved together with the average already stored for the dose,
			// so the average itself is left unchanged.
			SegmentResultAddress address = new SegmentResultAddress(doseLabel, this.currentWell, 0);
			this.results.SetMinMax(address, newMinMax, this.results.GetMinMax(address).Item2);

			HighlightTrace(this.dilutionSeries.DoseAtIndex(e.DoseIndex).Label);
		}

		/// <summary>
		/// Expects the dose to already have both a min-max and an average. It modifies and returns
		/// the MinMax obtained from GetMinMax, moving only the dragged end.
		/// </summary>
		private MinMax MakeNewMinMax(string dose, long timeStamp, MinMaxEditDisplay.enMinMaxType markerType)
		{
		    SegmentResultAddress adress = new SegmentResultAddress(dose, this.currentWell, 0);
            (MinMax minMax, Average avg) currentMinMaxAverage = this.results.GetMinMax(adress);
			MinMax newMinMax = currentMinMaxAverage.minMax;
			newMinMax.ManuallyChanged = true;

			if (markerType == MinMaxEditDisplay.enMinMaxType.Minimum)
			{
				// The timestamp is clamped to [PreInterval, PostInterval - tick] and turned into a
				// mean sample index, which is itself clamped to the array. For example, with
				// PreInterval -100 and tick 10, a drag to 35 gives index 135 / 10 = 13, so Min
				// becomes Mean[13] times conversionFactor.
				newMinMax.MinTimeStamp = Math.Min(currentMinMaxAverage.avg.PostInterval - this.tick,
					Math.Max(currentMinMaxAverage.avg.PreInterval, timeStamp));

			    long index = (newMinMax.MinTimeStamp - currentMinMaxAverage.avg.PreInterval) / this.tick;
				index = Math.Max(0, index);
				index = Math.Min(currentMinMaxAverage.avg.Mean.Length - 1, index);

				newMinMax.Min = currentMinMaxAverage.avg.Mean[index] * this.conversionFactor;
			}
			else
			{
				// The max marker uses the same clamping and snapping as the min marker.
				newMinMax.MaxTimeStamp = Math.Min(currentMinMaxAverage.avg.PostInterval - this.tick,
					Math.Max(currentMinMaxAverage.avg.PreInterval, timeStamp));

			    long index = (newMinMax.MaxTimeStamp - currentMinMaxAverage.avg.PreInterval) / this.tick;
				index = Math.Max(0, index);
				index = Math.Min(currentMinMaxAverage.avg.Mean.Length - 1, index);

				newMinMax.Max = currentMinMaxAverage.avg.Mean[index] * this.conversionFactor;
			}

			return newMinMax;
		}

		private void HighlightTrace(string highlightedDose)
		{
			// The dragged dose's trace is widened to 2, while every other dose's trace and markers
			// get transparency 70. ResetTraceHighlight sets these back to transparency 0 and width
			// 1.
			foreach (InfoDose dose in this.dilutionSeries)
			{
				if (dose.Label == highlightedDose)
					((MinMaxEditDisplay)this.segmentDisplay).SetTraceWidth(dose.Label, 2);
				else
				{
					((MinMaxEditDisplay)this.segmentDisplay).SetMarkerTransparency(this.dilutionSeries.IndexOf(dose), 70);
					((MinMaxEditDisplay)this.segmentDisplay).SetTraceTransparency(dose.Label, 70);
				}
			}
		}

		private void OnMinMaxMarkerDragFinished(object sender, MinMaxEditDisplay.MinMaxMarkerDragFinished e)
		{
			// Once dragging ends, this restores normal styling, calls ContinueUpdateLoop and
			// resets the chart cursor.
			ResetTraceHighlight();
			ContinueUpdateLoop();
			this.segmentDisplay.Display.SetTChartCursor(Cursors.Default);
		}

		private void ResetTraceHighlight()
		{
			foreach (InfoDose dose in this.dilutionSeries)
			{
				((MinMaxEditDisplay)this.segmentDisplay).SetMarkerTransparency(this.dilutionSeries.IndexOf(dose), 0);
				((MinMaxEditDisplay)this.segmentDisplay).SetTraceTransparency(dose.Label, 0);
				((MinMaxEditDisplay)this.segmentDisplay).SetTraceWidth(dose.Label, 1);
			}
		}
		#endregion

		private void OnRequestStoredSegments(object sender, SegmentDisplay.RequestEventArgs e)
		{
			// A request for stored segments is answered by redrawing the averages and markers from
			// the results.
			AddAverageOverlay();
			SetMinMaxMarkersInSegmentDisplay();
		}

		#region Change event and update

		protected override bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
		{
		    // Only MinMax changes for the current well count as relevant. Such a change also marks
		    // the averages for redrawing on the next update.
		    if (e.WellID == this.currentWell &&
		        e.Parameter == Results.Results.enResultsInput.MinMax)
				this.averagesHaveChanged = true;

		    return e.WellID == this.currentWell && 
		           e.Parameter == Results.Results.enResultsInput.MinMax;
		}

	    protected override void Update()
		{
			// Returns without a pause when there are no results or doses, or while a min-max edit
			// is in progress, so the markers are not redrawn during a drag.
			if (this.results == null || this.results.Doses.Count <= 0 || ((MinMaxEditDisplay)this.segmentDisplay).MinMaxEditInProgress)
                return;

		    lock (this.updateLock)
		    {
		        if (this.results.Contains(this.currentWell))
		        {
		            UpdateMinMax();
		        }
		    }

		    // The 100 ms pause follows every pass that got past the first checks, and it happens
		    // outside the lock.
		    Thread.Sleep(100);
		}
		private void UpdateMinMax()
		{
			// Interval changes are handled first, because they clear all traces and markers.
			UpdateForMinMaxLimitChange();

			// ToList takes a snapshot of the matching doses before the loop. Traces are removed
			// for any dose whose average is missing or has no samples.
			foreach (ResultsDose dose in this.results.Doses.Values.Where(d => d.Wells.ContainsKey(this.currentWell)).ToList())
			{
				// in case the Average for a dose was removed the corresponding trace needs to be reomved too
			    SegmentResultAddress adress = new SegmentResultAddress(dose.Dose, this.currentWell, 0);
                (MinMax minMax, Average avg) minMaxValues = this.results.GetMinMax(adress);

			    if (minMaxValues.avg == null || minMaxValues.avg.Samples == 0)
					((MinMaxEditDisplay)this.segmentDisplay).RemoveTraceFromOverlay(dose.Dose);
			}

			if (this.averagesHaveChanged)
			{
				// The flag is reset before redrawing, so a change reported during the redraw sets
				// it again for the next pass.
				this.averagesHaveChanged = false;

				AddAverageOverlay();
			}

			SetMinMaxMarkersInSegmentDisplay();
		}

		private void SetMinMaxMarkersInSegmentDisplay()
		{
			// Repainting is suspended while all markers are rebuilt, and both settings are
			// restored at the end.
			this.segmentDisplay.Display.Suspend(true);
			this.segmentDisplay.Display.SetAutoRepaintMode(false);

			this.segmentDisplay.ClearAllTimeStampMarkers();

			Dictionary<string, MinMaxEditDisplay.MinMaxVisibility> minMaxValues = new Dictionary<string, MinMaxEditDisplay.MinMaxVisibility>();

			foreach (InfoDose dose in this.dilutionSeries)
			{
			    SegmentResultAddress adress = new SegmentResultAddress(dose.Label, this.currentWell, 0);
                (MinMax minMax, Average avg) curMinMax = this.results.GetMinMax(adress);

				// Only doses with a non-empty average get markers. A stored min-max is shown with
				// the well's AnalyzeMinMax as its include state. Without a stored min-max, default
				// markers at the interval edges are built for display only, are not saved, and are
				// shown as not included.
				if (curMinMax.avg != null && curMinMax.avg.Samples > 0)
				{
					bool include = false;
					MinMax minMax = curMinMax.minMax;

					if (minMax != null)
					{
						include = ((ResultsWellCardio)this.results.Doses[dose.Label].Wells[this.currentWell]).AnalyzeMinMax;
					}
					else
					{
						minMax = new MinMax();

						minMax.ManuallyChanged = true;

						minMax.MinTimeStamp = this.segmentDisplay.Settings.PreInterval;
						minMax.Min = curMinMax.avg.Mean[0] * this.conversionFactor;

						minMax.MaxTimeStamp = this.segmentDisplay.Settings.PostInterval;
						minMax.Max = curMinMax.avg.Mean.Last() * this.conversionFactor;
					}

					minMaxValues.Add(dose.Label, new MinMaxEditDisplay.MinMaxVisibility(minMax, include));
				}
			}

			((MinMaxEditDisplay) this.segmentDisplay).SetMinMaxPoints(this.dilutionSeries, minMaxValues);

			this.segmentDisplay.Display.SetAutoRepaintMode(true);
			this.segmentDisplay.Display.Resume(true);
		}

		private void UpdateForMinMaxLimitChange()
		{
			// Nothing changes until settings exist for both the current experiment and the current
			// well.
			if (!this.settings.ContainsKey(this.currentExperimentIdentifier))
				return;

			AverageMinMaxSettings instrSettings = ((CardioSettings)this.settings[this.currentExperimentIdentifier].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;

			if (!instrSettings.Contains(this.currentWell))
				return;

			AverageMinMaxAlgorithmSettings settings = instrSettings.AlgorithmSettings[this.currentWell];

			long pre = settings.PreTriggerInterval;
			long post = settings.PostTriggerInterval;

			// When the configured pre/post trigger interval differs from the display's, all
			// markers and traces are cleared and the new interval is applied.
			if (pre != this.segmentDisplay.Settings.PreInterval ||
				post != this.segmentDisplay.Settings.PostInterval)
			{
				this.segmentDisplay.Display.ClearAllMarkers();
				this.segmentDisplay.Display.ClearAllTraces();

				this.segmentDisplay.SetPrePostInterval(pre, post);
			}
		}

		private void AddAverageOverlay()
		{
			if (!this.settings.ContainsKey(this.currentExperimentIdentifier))
				return;

			// Collects, for each dose of the dilution series, the averages that have at least one
			// sample, keyed by dose label, and passes the whole set to the display.
			Dictionary<string, Average> Averages = new Dictionary<string, Average>();

			foreach (InfoDose dose in this.dilutionSeries)
			{
			    SegmentResultAddress address = new SegmentResultAddress(dose.Label, this.currentWell, 0);
                Average avg = this.results.GetMinMax(address).Item2;

				if (avg != null && avg.Samples > 0)
				{
					Averages.Add(dose.Label, avg);
				}
			}

			((MinMaxEditDisplay)this.segmentDisplay).SetMinMaxTraces(Averages);
		}
		#endregion

		#region Display building
		protected override void BuildSegmentDisplay(ExperimentIdentifier compID, WellIdentifier well)
		{
			// The interval, Y adjustment, Resume and WellID are applied only when the algorithm
			// settings contain this well. Otherwise the display keeps its previous interval and
			// WellID.
			this.segmentDisplay.Settings.Plate = this.settings[compID].Plate;

			MakeDisplayLayout();

			AverageMinMaxSettings instrSettings = ((CardioSettings)this.settings[compID].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;

			if (instrSettings.Contains(well))
			{
				long PreInterval = instrSettings.AlgorithmSettings[well].PreTriggerInterval;
				long PostInterval = instrSettings.AlgorithmSettings[well].PostTriggerInterval;

				this.segmentDisplay.SetPrePostInterval(PreInterval, PostInterval);
				this.segmentDisplay.Display.TChartYAdjustSignal();

				this.segmentDisplay.Display.Resume(false);

				this.segmentDisplay.Settings.WellID = well.ID;
			}
		}

		protected override void BuildSegmentOverlay()
		{
			// Old overlay traces are removed before the averages and markers are redrawn.
			this.segmentDisplay.Display.RemoveOverlayTraces();

			AddAverageOverlay();
			SetMinMaxMarkersInSegmentDisplay();
		}

		protected override UserControl GetDisplay()
		{
			return this.segmentDisplay.Display;
		}
		#endregion
	}
}
