/*
 * Abstract base for a multiwell screen control: it holds the analysis results, plate layout,
 * compound definitions and the displays, and leaves the instruments, display setup, settings, data
 * processing and result I/O to derived classes. Derived code calls Initialize once after
 * construction; the base then runs the derived instrument, display and settings initializers in
 * that order. Well numbers are turned into WellIdentifier keys with the current ExperimentGuid,
 * and those keys address wells in the shared results tree of compound, dose label and well.
 * Changes to selected channels flow from the results into per-well channel-label bitmaps on the
 * overview tool, and derived code reports progress to listeners through the protected Signal
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Branelor.DataStream;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    public abstract class CardioNeuroBase
    {
        public DataSourceSettings DataSourceSettings { get; set; }

        /// <summary>
        /// Results tree addressed as compound ID, then dose label, then WellIdentifier; it is
        /// created in the constructor and its selected-channel event is wired there.
        /// </summary>
        protected Results.Results results;

        protected InfoPlate plateInfo;

        /// <summary>
        /// Dose index that UpdateDoseStopTimeStampForCurrentPacket resolves per well to a dose
        /// label.
        /// </summary>
        protected int currentDoseIndex;

        protected WellIdentifier currentWellID = new WellIdentifier(Guid.Empty, 0);

        protected int currentChannelID = -1;

        protected bool exploreRunning;

        protected bool experimentRunning;

        /// <summary>
        /// The automatic channel selection tasks take it one at a time: the wells of a compound share
        /// its SelectedChannels and dose aggregates, which they read and update outside resultLock.
        /// </summary>
        protected readonly object channelSelectionLock = new object();

        protected readonly bool isReplayer;

        private CompoundCollection compounds = new CompoundCollection();

        protected long conversionFactor;

        /// <summary>
        /// Null means no region is active, and GetCurrentRegionWellIDs then returns the wells of
        /// all compounds.
        /// </summary>
        protected PlateRegion plateRegion = null;

        protected long lastPlateRegionSwitchTimestamp = 0;

        private Guid experimentGuid;

        /// <summary>
        /// Assigning a collection also rebuilds the dose-response plots, but only once
        /// DoseResponseDisplay exists.
        /// </summary>
        public CompoundCollection Compounds
        {
            get => compounds;
            set
            {
                compounds = value;
                UpdateCompounds();
            }
        }

        public ApplicationSettings ApplicationSettings { get; protected set; }

        /// <summary>
        /// Every WellIdentifier built by GetWellID carries this value, so changing it changes the
        /// keys used to look up wells in the results; the setter also runs the derived
        /// SetExperimentGuid.
        /// </summary>
        public Guid ExperimentGuid
        {
            get => experimentGuid;
            set
            {
                experimentGuid = value;
                SetExperimentGuid(experimentGuid);
            }
        }

        public bool AnalyzeData { get; set; }

        public bool DisplayData { get; set; }

        public InfoStreamSegment CutoutStream { get; protected set; }

        public OverviewBitmapTool OverviewBitmapTool { get; protected set; }

        public SegmentDisplay SegmentDisplay { get; protected set; }

        public RawDataDisplay RawDataDisplay { get; protected set; }

        public DoseResponseDisplay DoseResponseDisplay { get; protected set; }

        public ParameterDisplay ParameterDisplay { get; protected set; }

        public MapDisplay MapDisplay { get; protected set; }

        public RawDataOverviewDisplay OverviewDisplay { get; protected set; }

        public event EventHandler<EventArgs> EvtAnalysisFinished;

        protected void SignalAnalysisFinished()
        {
            EvtAnalysisFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The constructor is protected, so only the average and spike subclasses below are
        /// created.
        /// </summary>
        public class CutoutEventArgs : EventArgs
        {
            public Guid Stream { get; }

            public enSegmentSubType DataSubType { get; }

            public int ChID { get; }

            protected CutoutEventArgs(Guid stream, enSegmentSubType dataSubType, int chID)
            {
                DataSubType = dataSubType;
                ChID = chID;
                Stream = stream;
            }
        }

        public class AverageCutoutEventArgs : CutoutEventArgs
        {
            public AverageCutoutEventArgs(Guid stream, enSegmentSubType dataSubType, int chID, Average average) : base(stream, dataSubType, chID)
            {
                Average = average;
            }

            public Average Average { get; }
        }

        public class SpikeCutoutEventArgs : CutoutEventArgs
        {
            public SpikeCutoutEventArgs(Guid stream, enSegmentSubType dataSubType, int chID, List<Spike> spikes) : base(stream,
                dataSubType, chID)
            {
                Spikes = spikes;
            }

            public List<Spike> Spikes { get; }
        }

        public class DataSpikeCutoutEventArgs : CutoutEventArgs
        {
            public DataSpikeCutoutEventArgs(Guid stream, enSegmentSubType dataSubType, int chID, List<DataSpike> spikes) : base(stream,
                                dataSubType, chID)
            {
                Spikes = spikes;
            }

            public List<DataSpike> Spikes { get; }
        }

        public enum enExportFormat
        {
            CSV,
            XLSX
        }

        public event EventHandler<CutoutEventArgs> EvtCutout;

        /// <summary>
        /// Raises EvtCutout only for the Average subtype; a call with any other subtype does
        /// nothing.
        /// </summary>
        protected void SignalNewAverage(Guid stream, enSegmentSubType subType, int chID, Average avg)
        {
            if (subType == enSegmentSubType.Average)
            {
                EvtCutout?.Invoke(this, new AverageCutoutEventArgs(stream, subType, chID, avg));
            }
        }

        /// <summary>
        /// Raises EvtCutout only for the Spike subtype; a call with any other subtype does nothing.
        /// </summary>
        protected void SignalNewSpikes(Guid stream, enSegmentSubType subType, int chID, List<Spike> spikes)
        {
            if (subType == enSegmentSubType.Spike)
            {
                EvtCutout?.Invoke(this, new SpikeCutoutEventArgs(stream, subType, chID, spikes));
            }
        }
        public event EventHandler<EventArgs> EvtSettingModified;

		protected void SignalSettingModified()
		{
			EvtSettingModified?.Invoke(this, EventArgs.Empty);
		}

        public class SelectWellEventArgs : EventArgs
        {
            public WellIdentifier WellID { get; }

            public SelectWellEventArgs(WellIdentifier wellID)
            {
                WellID = wellID;
            }
        }

        public event EventHandler<SelectWellEventArgs> EvtSelectWell;

        protected void SignalSelectWell(WellIdentifier wellID)
        {
            EvtSelectWell?.Invoke(this, new SelectWellEventArgs(wellID));
        }

        public enum enStart
        {
            Explore,
            Experiment
        }

        /// <summary>
        /// The results handler is wired first, and it draws through OverviewBitmapTool, which this
        /// class never assigns. Setting ExperimentGuid and Compounds here runs their setters, so
        /// SetExperimentGuid in the derived class runs before the derived constructor body, and
        /// UpdateCompounds does nothing because DoseResponseDisplay is still null.
        /// </summary>
        protected CardioNeuroBase(DataSourceSettings dataSourceSettings, InfoPlate plate,
            bool isReplayer)
        {
            results = new Results.Results();
            results.EvtSelectedChannelChanged += OnSelectedChannelChanged;

            DataSourceSettings = dataSourceSettings;
            this.isReplayer = isReplayer;
            plateInfo = plate;
            ExperimentGuid = Guid.Empty;

            Compounds = new CompoundCollection();

            DisplayData = true;
            AnalyzeData = false;
        }

        /// <summary>
        /// Call once after construction; OverviewBitmapTool, DoseResponseDisplay and the other
        /// displays are only as available as the derived initializers make them.
        /// </summary>
        public void Initialize()
        {
            InitializeInstruments();
            InitializeDisplays();
            InitializeSettings();
        }

        protected abstract void InitializeDisplays();

        protected abstract void InitializeInstruments();

        protected abstract void InitializeSettings();

        public abstract void Start(enStart startProcess);

        public abstract void Work(Dictionary<int, RawDataPacket<int>> packet);

        public abstract void Stop();

        public abstract void Finish();

        public abstract void PerformPostDoseAnalysis(List<int> wellsForAnalysis, bool signalFinished = true);

        public abstract void RestartDisplays(long timeStamp);

        public abstract void ReconnectStreams();
        public abstract Task<ResultTuple> GenerateReportAsync(string fileName, MultiwellSettings settings);

        public abstract void CheckAutomaticChannelSelection(long currentTime);

        public abstract void DisplayAnalyzerSettingsDlg(ExperimentDefinitionSettings settings);

        /// <summary>
        /// Builds a map from compound ID to its wells and their selected channel IDs. Wells come
        /// from the compound's first dose only, so a well that appears only in later doses is left
        /// out. A compound with no doses maps to an empty dictionary, and a well with no selection
        /// maps to an empty list.
        /// </summary>
        public Dictionary<int, Dictionary<WellIdentifier, List<int>>> GetResultCompoundsAndWells()
        {
            var resultCompoundIDs = new List<int>();
            if (results != null && results.Compounds.Count > 0)
            {
                resultCompoundIDs = results.Compounds.Keys.ToList();
            }
            var wellsAndChannels = new Dictionary<int, Dictionary<WellIdentifier, List<int>>>();
            foreach (var compound in resultCompoundIDs)
            {
                wellsAndChannels.Add(compound, new Dictionary<WellIdentifier, List<int>>());
                if (results != null && results.Compounds[compound].Doses.Count > 0)
                {
                    var wells = results.Compounds[compound].Doses.First().Value.Wells.Keys;
                    foreach (var well in wells)
                    {
                        // A well is kept only if its ID is a group in the electrode output stream,
                        // or the plate uses the single Optostim 96-well layout. On that layout
                        // every well of the first dose passes.
                        if (DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs().Contains(well.ID) || plateInfo.PlateLayout == InfoPlate.enPlateLayout.Plate_96W_Optostim_Single)
                        {
                            if (results.Compounds[compound].SelectedChannels.ContainsKey(well))
                            {
                                wellsAndChannels[compound].Add(well, results.Compounds[compound].SelectedChannels[well]);
                            }
                            else
                            {
                                wellsAndChannels[compound].Add(well, new List<int>());
                            }
                        }
                    }
                }
            }
            return wellsAndChannels;
        }

        /// <summary>
        /// Wraps the number with the current ExperimentGuid before delegating to the derived
        /// overload.
        /// </summary>
        public void SetCurrentWell(int wellID)
        {
            SetCurrentWell(GetWellID(wellID));
        }

        public abstract void BeginReadSettings(LoadConfiguration config);

        public abstract void EndReadSettings(LoadConfiguration config);

        public abstract void WriteResults(XmlWriter writer, int internalCompoundID, List<int> wellIDs,
            List<string> doses);

        public abstract void ReadResults(XmlReader reader);

        public abstract void ExportResults(System.IO.Stream stream, ExportConfiguration config, enExportFormat format);

        public abstract void ResetResultsStructure(bool reuseSelectedChannels = false);

        public abstract void ResetInstrumentsForRecordingPhaseStart(long timestamp);

        public abstract void ResetDisplays();

        public abstract void ResetPlateInfo(InfoPlate infoPlate);

        public abstract void RescaleMultiwellMapCreator(int newSize);

        /// <summary>
        /// Clears all plots and re-adds one per compound with its dilution series, then rebuilds
        /// the display once at the end.
        /// </summary>
        private void UpdateCompounds()
        {
            if (DoseResponseDisplay != null)
            {
                DoseResponseDisplay.RemoveAllDoseResponsePlots();
                foreach (var compound in Compounds)
                {
                    DoseResponseDisplay.AddDoseResponsePlot(compound.InternalCompoundID, compound.CompoundID);

                    DoseResponseDisplay.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
                }
                DoseResponseDisplay.BuildDisplay();
            }
        }

        /// <summary>
        /// Choosing the channel-label parameter also redraws the label of every well at once, so
        /// the overview shows current selections.
        /// </summary>
        public void SetCurrentOverviewDisplayParameter(OverviewBitmapTool.enParameter parameter)
        {
            OverviewBitmapTool.SetCurrentParameter(parameter);
            if (parameter == OverviewBitmapTool.enParameter.ChannelLabel)
            {
                SetAllChannelLabelBitmaps();
            }
        }

        public abstract void SetCurrentChannel(int channelID);

        public abstract void SetCurrentWell(WellIdentifier wellID);

        public abstract void SetDilutionSeries(int compoundID, DilutionSeries newDilutionSeries);

        public abstract void SetCurrentDoseIndex(int doseIndex);

        public abstract void SetDoseStartTimeStamp(int doseIndex, long timeStamp, PlateRegion region);

        public abstract void SetDoseStopTimeStamp(int doseIndex, long timeStamp, PlateRegion region);

        public abstract void SetTick(long tick);

        public abstract void SetConversionFactor(long conversionFactor);

        public abstract void SetSignalExponent(int signalExponent);

        public abstract void SignalStimulationTime(long timeStamp);

        public abstract void SignalLedStimulationTime(int led, long timeStamp, long duration);

        /// <summary>
        /// Stores the region and its switch time before UpdatePlateRegion runs, so the derived code
        /// sees the new values.
        /// </summary>
        public void SetCurrentPlateRegion(PlateRegion region, long timeStamp)
        {
            plateRegion = region;
            lastPlateRegionSwitchTimestamp = timeStamp;
            UpdatePlateRegion(timeStamp);
        }

        /// <summary>
        /// Returns the wells of all compounds, narrowed to the active region if one is set.
        /// Intersect keeps the region's order and drops duplicates; for region wells {1,2,3} and
        /// compound wells {2,3,5}, the result is wells 2 and 3 under the current ExperimentGuid.
        /// </summary>
        protected List<WellIdentifier> GetCurrentRegionWellIDs()
        {
            var wellIDs = compounds.GetWellIDs();
            if (plateRegion != null)
            {
                return plateRegion.Wells.Intersect(wellIDs).Select(GetWellID).ToList();
            }
            else
            {
                return wellIDs.Select(GetWellID).ToList();
            }
        }

        protected void SetAllChannelLabelBitmaps()
        {
            var selectedLabels = GetSelectedChannelLabels();
            foreach (var label in selectedLabels)
            {
                OverviewBitmapTool.ExtractWellLabelBitmap(OverviewBitmapTool.enParameter.ChannelLabel, label.Key, label.Value);
            }
        }

        /// <summary>
        /// Gives one label per well of each result compound that matches a defined compound through
        /// InternalCompoundID equal to the result's CompoundID. A well without a selection gets an
        /// empty string. A well ID that appears under two compounds makes Add throw.
        /// </summary>
        private Dictionary<int, string> GetSelectedChannelLabels()
        {
            if (results.Compounds.Count == 0)
            {
                return new Dictionary<int, string>();
            }

            Dictionary<int, string> selectedChannelLabels = new Dictionary<int, string>();
            foreach (Results.ResultsCompound comp in results.Compounds.Values)
            {
                Compound compound = compounds.Find(c => c.InternalCompoundID == comp.CompoundID);
                if (compound != null)
                {
                    foreach(int wellID in compound.WellIDs){
                        string channelString = "";
                        WellIdentifier well = new WellIdentifier(ExperimentGuid, wellID);
                        if (comp.SelectedChannels.ContainsKey(well) && comp.SelectedChannels[well].Count > 0)
                        {
                            channelString = MakeChannelLabelString(comp.SelectedChannels[well]);
                        }
                        selectedChannelLabels.Add(wellID, channelString);
                    }
                }
            }
            return selectedChannelLabels;
        }

        /// <summary>
        /// Redraws the label bitmap of the single well whose selection changed.
        /// </summary>
        private void OnSelectedChannelChanged(object sender, Results.ResultsCompound.SelectedChannelChangedEventArgs e)
        {
            string channelString = MakeChannelLabelString(e.SelectedChannelIDs);
            OverviewBitmapTool.ExtractWellLabelBitmap(OverviewBitmapTool.enParameter.ChannelLabel, e.WellID.ID, channelString);
        }

        /// <summary>
        /// Joins the electrode labels in list order with commas and no trailing comma; channels
        /// whose electrodes are labelled A1 and B2 give "A1,B2", and an empty list gives "".
        /// </summary>
        private string MakeChannelLabelString(List<int> channels)
        {
            string channelString = "";
            for(int i = 0; i < channels.Count; i++)
            {
                channelString += plateInfo.GetElectrode(channels[i]).Label;
                if(i < channels.Count - 1)
                {
                    channelString += ",";
                }
            }
            return channelString;
        }

        public abstract long GetLastAnalyzedTimestamp();

        private Compound GetCompoundForWell(WellIdentifier wellID)
        {
            return GetCompoundForWell(wellID.ID);
        }

        /// <summary>
        /// Returns the first compound whose wells include the ID, or null if none does.
        /// </summary>
        protected Compound GetCompoundForWell(int wellID)
        {
            Compound fittingCompound = null;
            foreach (var cmp in compounds)
            {
                if (cmp.WellIDs.Contains(wellID))
                {
                    fittingCompound = cmp;
                    break;
                }
            }
            return fittingCompound;
        }

        protected ResultsAccessInfo GetResultsAccessInfo(int wellID, int doseIndex)
        {
            return GetResultsAccessInfo(GetWellID(wellID), doseIndex);
        }

        /// <summary>
        /// Returns null if the well has no compound or its dose series has no entry at the index;
        /// with three doses, index 3 gives null. Dose holds the dose's label, which is the key used
        /// in results.Doses.
        /// </summary>
        protected ResultsAccessInfo GetResultsAccessInfo(WellIdentifier wellID, int doseIndex)
        {
            var info = new ResultsAccessInfo();
            info.Well = wellID;
            var cmp = GetCompoundForWell(wellID);
            if (cmp == null)
            {
                return null;
            }

            info.CompoundID = cmp.InternalCompoundID;
            var doseSeries = cmp.WellSeries(wellID.ID);
            if ((doseSeries == null) || doseSeries.Count <= doseIndex)
            {
                return null;
            }

            info.Dose = doseSeries.DoseAtIndex(doseIndex).Label;
            return info;
        }

        protected WellIdentifier GetWellID(int wellID)
        {
            return new WellIdentifier(ExperimentGuid, wellID);
        }

        /// <summary>
        /// Finds the well that owns the channel on the plate and keys it with the current
        /// ExperimentGuid.
        /// </summary>
        protected WellIdentifier GetWellIDFromChannel(int channelID)
        {
            return GetWellID(plateInfo.GetWell(channelID).ID);
        }

        /// <summary>
        /// True as soon as any well of any compound has a non-empty channel list; wells whose list
        /// is empty do not count.
        /// </summary>
        public bool IsAtLeastOneChannelSelected()
        {
            foreach (var comp in results.Compounds.Values)
            {
                if (comp.SelectedChannels.Count > 0)
                {
                    if (comp.SelectedChannels.Values.Any(x => x.Count > 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For each well inside the region that already has results at the current dose, keeps the
        /// range start and sets its end to the timestamp. A new TimeRange is assigned rather than
        /// editing the old one, and region must not be null because it is dereferenced for every
        /// well that has results.
        /// </summary>
        protected void UpdateDoseStopTimeStampForCurrentPacket(long timeStamp, PlateRegion region)
        {
            foreach (Compound cmp in compounds)
            {
                foreach (int wellID in cmp.WellIDs)
                {
                    ResultsAccessInfo info = GetResultsAccessInfo(wellID, currentDoseIndex);
                    if (info != null && results.Contains(info.CompoundID, info.Dose, info.Well) && region.Wells.Contains(wellID))
                    {
                        var start = results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DoseTimeRange.From;
                        results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DoseTimeRange = new TimeRange(start, timeStamp);
                    }
                }
            }
        }

        protected abstract void UpdatePlateRegion(long timeStamp);

        protected abstract void SetExperimentGuid(Guid experiment);
    }
}
