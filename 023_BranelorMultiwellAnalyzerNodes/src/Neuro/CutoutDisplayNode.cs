/*
 * Shows up to 500 spike cutouts for each recording electrode of the selected well, read for the
 * first dose of the dilution series. Update works under updateLock and runs only when the results
 * contain the current well. It first compares the well's spike detector pre/post trigger settings
 * with the display's interval, resetting the display on a mismatch, and then rebuilds the overlay.
 * The overlay maps the display's first selected channel to its well, clears each electrode's
 * stored segments, fetches its cutouts and passes them to the display as a packet keyed by
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using GalmeNex;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
	public class CutoutDisplayNode : SegmentDisplayNodeSingleView
	{
		/// <summary>
		/// Taken from the plate in BuildSegmentDisplay before MakeDisplayLayout runs.
		/// </summary>
		private InfoPlate.enPlateLayout currentPlateLayout;

		public CutoutDisplayNode(ResultsCompound results, AnalyzerSettingsCollection settings) : base("Spike Cutouts", results, settings)
		{
			// The next line casts Display to MeaTraceAndTChartCutouts; its 500 trace limit matches
			// the 500 cutout cap in AddCutoutOverlayForChannel.
			segmentDisplay = new SegmentDisplay(0, "CutoutDisplay", false, MultiwellSettings.enApplication.Neuro, default(MeaTraceAndTChartAverages.enOverlayMode));
            ((MeaTraceAndTChartCutouts) segmentDisplay.Display).NumberOfTracesDisplayed = 500;
			Initialize();
		}

		protected override bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
		{
			// Only spike cutout changes for the well on screen cause a redraw.
			return e.WellID == currentWell && e.Parameter == Results.Results.enResultsInput.SpikeCutouts;
		}

		protected override void Update()
		{
			if (results == null)
				return;

			if (results.Doses.Count <= 0)
				return;

            lock (updateLock)
            {
                if (results.Contains(currentWell))
                {
                    UpdateForCutoutLimitChange();
                    BuildSegmentOverlay();
                }
            }

            // Any update that gets past the checks lasts at least 500 ms, and the lock is already
            // released during this pause.
            System.Threading.Thread.Sleep(500);
		}

		void UpdateForCutoutLimitChange()
		{
			if (!settings.ContainsKey(currentExperimentIdentifier))
				return;

			long preInterval  = ((NeuroSettings) settings[currentExperimentIdentifier].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[currentWell].PreTrigger;
			long postInterval = ((NeuroSettings) settings[currentExperimentIdentifier].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[currentWell].PostTrigger;

			// Traces cut with the old window would not fit the new one, so markers and traces are
			// cleared before the interval changes and the channel is marked again.
			if(preInterval != segmentDisplay.Settings.PreInterval || postInterval != segmentDisplay.Settings.PostInterval)
			{
                segmentDisplay.Display.ClearAllMarkers();
                segmentDisplay.Display.ClearAllTraces();
                segmentDisplay.SetPrePostInterval(preInterval, postInterval);
                MarkSelectedChannel(currentWell);
			}
		}

		protected override void BuildSegmentDisplay(ExperimentIdentifier compID, WellIdentifier well)
		{
            segmentDisplay.Settings.Plate = settings[compID].Plate;
			currentPlateLayout = settings[compID].Plate.PlateLayout;
			MakeDisplayLayout();

			long preInterval  = ((NeuroSettings) settings[compID].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].PreTrigger;
			long postInterval = ((NeuroSettings) settings[compID].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].PostTrigger;
			segmentDisplay.SetPrePostInterval(preInterval, postInterval);

            segmentDisplay.Display.Resume(false);
            segmentDisplay.Settings.WellID = well.ID;      
        }

		protected override void BuildSegmentOverlay()
		{
			segmentDisplay.Display.RemoveOverlayTraces();
            // First() throws if no channel is selected.
            int chID = segmentDisplay.Display.SelectedChannelIDs.First();
            AddCutoutOverlayForChannel(chID);
		}


		void AddCutoutOverlayForChannel(int chID)
		{
			if (!settings.ContainsKey(currentExperimentIdentifier))
				return;

			if (settings[currentExperimentIdentifier].Plate.GetWell(chID) == null)
				return;

			int wellID = settings[currentExperimentIdentifier].Plate.GetWell(chID).ID;

            var well = new WellIdentifier(currentExperimentIdentifier.ExperimentGuid, wellID);

			// Only the first dose's label and time range are read; other doses are not shown.
			InfoDose dose = dilutionSeries.DoseAtIndex(0);

            foreach (int id in settings[currentExperimentIdentifier].Plate.Wells[wellID].RecordingElectrodes.Select(x => x.ChannelID))
			{
                ((MeaTraceAndTChartCutouts) segmentDisplay.Display).ClearStoredSegments(id);
				List<Spike> spikes = results.GetSpikeCutouts(dose.Label, well, id, dose.From, dose.To);

                // For example, 1200 spikes give the first 500, while 0 spikes send nothing and
                // leave that channel's stored segments cleared.
                int max = Math.Min(spikes.Count, 500);
                if ( max > 0 )
				    segmentDisplay.Work(WrapSpikesInRawDataPacket(id, spikes.GetRange(0, Math.Min(500, max))));
			}
		}

		Dictionary<int, RawDataPacket<int>> WrapSpikesInRawDataPacket(int chID, List<Spike> spikes)
		{
			Dictionary<int, RawDataPacket<int>> d = new Dictionary<int, RawDataPacket<int>>();

			bool last = false;

			Dictionary<int, DataChunk<int>> dict = new Dictionary<int, DataChunk<int>>();
			int i = 0;

			long eventPreInterval = 0;
			long eventPostInterval = 0;
			foreach (Spike spike in spikes)
			{
				// Every chunk gets last set to false and is keyed by its position in the list.
				DataChunk<int> dc = new DataChunk<int>(chID, spike.Timestamp, last, spike.Cutout.ToArray());
				dict.Add(i++, dc);

				// The packet's window comes from the last spike in the list, with the pre part
				// negated, so a PreInterval of 20 becomes -20; an empty list would leave both at
				// 0.
				eventPreInterval = -spike.PreInterval;
				eventPostInterval = spike.PostInterval;
			}

			RawDataPacket<int> rdp = new RawDataPacket<int>(eventPreInterval, eventPostInterval, dict);
			
			d.Add(chID, rdp);

			return d;
		}
	}
}
