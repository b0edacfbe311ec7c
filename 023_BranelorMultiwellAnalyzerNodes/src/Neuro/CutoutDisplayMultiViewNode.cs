/*
 * Wraps a CutoutDisplayControl as the "Spike Cutouts" node. It passes the control's dose and
 * channel choices on through SignalDoseChanged and SignalChannelChanged. It toggles representative
 * channels in ResultsCompound and shows ResultsCompound's selected channels as blue borders.
 * SetCurrentWell rebuilds the control for a well, with one tab per dose. Update, under updateLock,
 * applies cutout window and trigger changes and then repopulates all doses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using InfoDose = Branelor.Multiwell.Utilities.InfoDose;
using InfoWell = GalmeNex.InfoWell;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro;

public class CutoutDisplayMultiViewNode : SegmentDisplayNode
{
    private readonly CutoutDisplayControl displayControl;

    public CutoutDisplayMultiViewNode(ResultsCompound results, AnalyzerSettingsCollection settings)
        : base("Spike Cutouts", results, settings)
    {
        results.EvtSelectedChannelChanged += OnResultsSelectedChannelChanged;
        displayControl = new CutoutDisplayControl(results);
        displayControl.EvtChannelSelected += OnChannelSelection;
        displayControl.EvtDoseSelected += OnDoseSelection;
        displayControl.EvtChannelSelectButton += OnChannelSelectButtonClick;
    }

    private void OnResultsSelectedChannelChanged(object sender, ResultsCompound.SelectedChannelChangedEventArgs e)
    {
        // Changes for other wells are ignored, as are changes before the control has a window
        // handle.
        if (e.WellID != currentWell || !displayControl.IsHandleCreated)
        {
            return;
        }

        // Every recording electrode of the well is unmarked, not just the previous selection; the
        // new selection is then marked without scrolling to it.
        var oldList = GetCurrentChannels();
        foreach (int channel in oldList)
        {
            displayControl.UnmarkChannel(channel);
        }

        var newList = e.SelectedChannelIDs;
        foreach (int channel in newList)
        {
            displayControl.MarkChannel(channel, false);
        }
    }

    private List<int> GetCurrentChannels()
    {
        return settings[currentExperimentIdentifier].Plate.Wells[currentWell.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
    }

    private void OnDoseSelection(object sender, CutoutDisplayControl.DoseSelectEventArgs e)
    {
        SignalDoseChanged(e.Dose);
    }

    private void OnChannelSelection(object sender, CutoutDisplayControl.ChannelSelectEventArgs e)
    {
        SignalChannelChanged(e.Channel);
    }

    /// <summary>
    /// Toggles the first clicked ID in the well's selected list: it is removed if present and added
    /// otherwise. An emptied list clears the well's result channels instead of setting an empty
    /// list.
    /// </summary>
    private void OnChannelSelectButtonClick(object sender, CutoutDisplayControl.RepresentativeChannelSelectEventArgs e)
    {
        List<int> currentIDs = results.SelectedChannels[currentWell];
        int channel = e.SelectedIDs[0];

        if (currentIDs.Contains(channel))
        {
            currentIDs.Remove(channel);
        }
        else
        {
            currentIDs.Add(channel);
        }

        if (currentIDs.Count > 0)
        {
            results.SetResultChannelsForWell(currentWell, currentIDs);
        }
        else
        {
            results.ClearResultChannelForWell(currentWell);
        }
    }

    protected override bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
    {
        // Only spike cutout changes for the displayed well trigger an update.
        return e.WellID == currentWell && e.Parameter == Results.Results.enResultsInput.SpikeCutouts;
    }

    protected override void Update()
    {
        // With no doses in the results there is nothing to draw.
        if (results == null || results.Doses.Count <= 0)
        {
            return;
        }

        lock (updateLock)
        {
            if (results.Contains(currentWell))
            {
                // The cutout window is checked first because it may clear traces;
                // BuildSegmentOverlay then refills them.
                UpdateForCutoutLimitChange();
                displayControl.UpdateTriggeredAnalysis();
                BuildSegmentOverlay();
            }
        }

        // The sleep is outside the lock and spaces consecutive updates by at least 500 ms.
        Thread.Sleep(500);
    }

    public override void Finish()
    {
        base.Finish();
        displayControl.Finish();
    }

    private void UpdateForCutoutLimitChange()
    {
        if (!settings.ContainsKey(currentExperimentIdentifier))
        {
            return;
        }

        displayControl.UpdateCutoutLimit(currentWell);
    }

    public override void Clear()
    {
        displayControl.Clear();
    }

    public override void SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well)
    {
        // An unknown experiment or a well that is not in its settings leaves the display
        // unchanged.
        if (!settings.ContainsKey(compID) || !settings[compID].Wells.Contains(well))
        {
            return;
        }

        lock (updateLock)
        {
            // Clear must come first, because AddDisplay skips doses that already have a display.
            Clear();
            UpdateLocalSettings(compID, well);
            BuildSegmentDisplay(compID, well);
            BuildSegmentOverlay();
            MarkSelectedChannel(well);
            ContinueUpdateLoop();
        }
    }

    private void MarkSelectedChannel(WellIdentifier well)
    {
        foreach (int id in results.SelectedChannels[well])
        {
            displayControl.MarkChannel(id, true);
        }
    }

    /// <summary>
    /// SetCurrentWell runs before the tabs are built because AddDisplay reads trigger state for the
    /// control's current well. Dose labels come from the first compound's series for this well.
    /// </summary>
    private void BuildSegmentDisplay(ExperimentIdentifier compID, WellIdentifier well)
    {
        displayControl.SetCurrentWell(well, settings[compID]);

        displayControl.BeginAddDisplays();
        List<InfoDose> trajectory = settings[compID].ExperimentSettings.Compounds[0].WellSeries(well.ID).ToList();
        foreach (var dose in trajectory)
        {
            displayControl.AddDisplay(dose.Label, well, settings[compID]);
        }

        displayControl.EndAddDisplays();
    }

    private void BuildSegmentOverlay()
    {
        displayControl.BuildSegmentOverlays(currentWell);
    }

    public override void SetCurrentChannel(int channelID)
    {
        displayControl.SetCurrentChannel(channelID);
    }

    public void SetCurrentDose(string dose)
    {
        displayControl.SetCurrentDose(dose);
    }

    protected override UserControl GetDisplay()
    {
        return displayControl;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            displayControl?.Dispose();
        }

        base.Dispose(disposing);
    }
}
