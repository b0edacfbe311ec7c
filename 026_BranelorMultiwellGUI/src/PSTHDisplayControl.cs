/*
 * Bridges an `Instrument<long>` data pipeline to a `PSTHDisplay`. `DoWork` forwards each channel's
 * incoming timestamps to the display, and the other public methods adjust display settings and
 * start new traces as analyzer settings, wells, histograms and triggers change. In continuous mode
 * the x-axis window follows the latest timestamp. The first stimulation trigger switches the
 * display to triggered mode, and later triggers only start new traces.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings.Displays;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.GUI
{
  public class PSTHDisplayControl : Instrument<long>
  {
    #region delegates, ...
    // --------------------------------------------------------------------------
    //
    // delegates, events, and properties ...
    //
    // --------------------------------------------------------------------------
    #endregion

    #region public properties

    public PSTHDisplay Display { get; }

    #endregion

    // --------------------------------------------------------------------------
    //
    // constructor & finalizer ...
    //
    // --------------------------------------------------------------------------
    #region constructor & finalizer

    public PSTHDisplayControl(int id, string name, bool asynchron) : base(id, name, asynchron)
    { Display = new PSTHDisplay(); }
    #endregion

    // --------------------------------------------------------------------------
    //
    // public methods ...
    //
    // --------------------------------------------------------------------------
    #region public methods

    public override void DoWork(Dictionary<int, DataStream.RawDataPacket<long>> packet)
    {
      // The same channel id indexes both the packet dictionary and that packet's `Data` member, so
      // each channel reads its own data block.
      foreach (int channelId in packet.Keys)
        Display.AddTimeStamps(channelId, packet[channelId].Data[channelId].Data.ToList());
    }

    public override void Initialize() { Display.Initialize(); }

    public void SetContinuousDisplayMaximum(long timeStamp)
    {
      // Moves the window only forward and only in continuous mode. Example: with Duration 1000,
      // XAxisMaximum 5000 and timeStamp 5200, the limits become 4200 to 5200; a timeStamp of 4800
      // changes nothing.
      if (timeStamp > Display.XAxisMaximum && Display.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Continuous)
        SetXAxisLimits(timeStamp - Display.Settings.Duration, timeStamp);
    }

    public void SetXAxisLimits(long min, long max)
    {
      Display.Settings.XAxisMinimum = min;
      Display.Settings.XAxisMaximum = max;
    }

    public void ResetToContinuousDisplay(long timeStamp)
    {
      // Drops all display state, starts a fresh trace at timeStamp, then shows one Duration-wide
      // window starting at 0.
      Display.Reset();
      Display.StartNewTrace(timeStamp);
      SetXAxisLimits(0, Display.Settings.Duration);
    }

    public void ResetForNewAnalyzerSettings(long binWidth, long preTrigger, long postTrigger)
    {
      Display.ClearAllData();
      // The bin width is stored before `StartNewTrace(0)` runs, so the new trace is started after
      // it is set; the trigger window is written afterwards.
      Display.Settings.HistogramBinWidth = binWidth;
      Display.StartNewTrace(0);
      Display.Settings.PreTrigger = preTrigger;
      Display.Settings.PostTrigger = postTrigger;
    }

    /// <summary>
    /// Reached only from `SetStimulationTrigger` when the display is not yet triggered. It clears
    /// data, switches the mode and sets the axis before starting the first triggered trace.
    /// </summary>
    void StartTriggeredMode(long timeStamp, long preTrigger, long postTrigger)
    {
      Display.ClearAllData();
      Display.Settings.DisplayMode = PSTHPlotSettings.enDisplayMode.Triggered;
      SetXAxisLimits(preTrigger, postTrigger);
      Display.StartNewTrace(timeStamp);
    }

    public void SetStimulationTrigger(long timeStamp, long preTrigger, long postTrigger)
    {
      // The first trigger performs the full mode switch; once in triggered mode, each further
      // trigger only adds a trace at its timestamp.
      if (Display.Settings.DisplayMode != PSTHPlotSettings.enDisplayMode.Triggered)
        StartTriggeredMode(timeStamp, preTrigger, postTrigger);
      else
        Display.StartNewTrace(timeStamp);
    }

    public void SetHistograms(Dictionary<int, PSTH> histograms)
    {
      foreach (int channelId in histograms.Keys)
        Display.SetHistogram(channelId, histograms[channelId]);
    }

    public void SetTriggerTimeStamps(Dictionary<int, List<long>> triggerTimeStamps)
    {
      // Each trigger timestamp starts its own trace on that channel, so a channel with three
      // triggers gets three traces.
      foreach (int channelId in triggerTimeStamps.Keys)
        foreach (long triggerTimeStamp in triggerTimeStamps[channelId])
          Display.StartNewTrace(channelId, triggerTimeStamp);
    }

    public void SetWell(int wellID, List<int> channelIDs)
    {
      // Stores the well id, then adds one PSTH plot per channel id passed in.
      Display.Settings.WellID = wellID;
      foreach (int channelID in channelIDs)
        Display.AddPSTHPlot(channelID);
    }

    public void Clear() { Display.ClearAllData(); }
    #endregion
  }
}
