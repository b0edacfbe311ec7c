/*
 * Holds the settings that drive automatic analysis of one recording: HB detection, propagation,
 * averaging and T-detector values, plus a list of time cutouts. Each public setter stores its
 * value, records which value changed in LastChangedValue and then calls NotifyParameterChange. The
 * string "AS" properties convert text through Tools.Convert or Enum.Parse and then pass the result
 * to those same setters. The constructor calls Reset to fill in defaults, and the two DeepCopy
 * methods copy values with Notify switched off. Write and Read save part of the settings as an
 * AnalyzeRecording XML element. GetROIToAnalyze sorts and merges the cutouts into the time spans
 * to analyze, and inverts them when the cutout type is Exclude.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

// The behavior for summing up multiple queried timespans (ROI) is:
// Timespans in queried areas migth be fuzzy and overlap each other from time to time (e.g. automatic ROI detection and appending of further timespans by the user)
// To get defined spans connectet seamless together all timespans within a short tick environment are merged.
// If only one timespan was detected in total the timespans is connected with start at zero and stop at recordingduratoin 


namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Parameter einer HBTatze für die automatische Auswertung.
    /// Es wird die derzeitige Parameterisierung der durch den Benutzer
    /// interatkiv abgearbeiteten Recordings als Ausgangsbasis benutzt.
    ///
    /// Zeitangaben in µs
    /// </summary>
    public class PropertyAnalyzeRecording : Property<PropertyAnalyzeRecording>
    {// 1 = 2010.09.03 --> Initial Version
        // 2 = 2016 -->     Additions: TDetectorMinPeakDuration, TDetectorDetectionMode
        private const int writeVersion = 2;

        #region writing strings... no not in any other language :)
        /// <summary>
        /// Write uses this as the root element name. Read checks it twice: at the start to validate
        /// the reader's position, and as the end tag that stops its loop. Changing it makes files
        /// written under the old name unreadable.
        /// </summary>
        private const string name = "AnalyzeRecording";
        #endregion writing strings... no not in any other language :)

        private int recordingID;
        private bool analyzeThisRecording;
        /// <summary>
        /// The constructor calls Reset, which replaces every -1 initializer in this block.
        /// tDetectorSearchStop is the exception in form only: it gets its value indirectly, through
        /// the AveragePostHBInterval setter.
        /// </summary>
        private long detectMinRiseTime = -1L;
        private long detectMaxRiseTime = -1L;
        private long detectFixedThreshold = -1L;
        private long detectStdDevFactor = -1L;
        private long detectDeadTime = -1L;
        private long detectSearchInterval = -1L;
        private bool hbDetectOn;
        private CardioTools.enHBDetectMode hbDetectMode;
        private CardioTools.enHBTimeStampType hbTimeStampType;
        private CardioTools.enHBMinMaxMode hbMinMaxMode;
        private bool propagationOn;
        private CardioTools.enPropagationPath propagationPath;
        private CardioTools.enPropagationUnit propagationUnit;
        private long propagationTimeMax = -1L;
        /// <summary>
        /// Starts at 1, but Reset sets it to 9, so a constructed instance holds 9.
        /// </summary>
        private int minimumClusterChannels = 1;
        /// <summary>
        /// Read and DeepCopy(property, notify) refill this list in place with Clear and Add. The
        /// property setter and DeepCopy() instead replace the list reference.
        /// </summary>
        private List<int> propagationPathElectrodeIDs = new List<int>();
        private long averagerPreInterval = -1L;
        private long averagerPostInterval = -1L;
        private int tDetectorDiffNeighbours = -1;
        private int tDetectorPeakFactor = -1;
        private long tDetectorNoiseTime = -1L;
        private long tDetectorMinPeakDuration = -1L;
        private CardioTools.enTDetectionTarget tDetectorDetectionMode;
        private long tDetectorSearchStart = -1L;
        private long tDetectorSearchStop = -1L;

        /// <summary>
        /// Identifies the value the latest setter touched. Each setter stores its member in
        /// LastChangedValue. All is used only by DeepCopy(property, notify), to mark a bulk update.
        /// </summary>
        public enum enValue
        {
            All,
            RecordingID,
            AnalyzeThisRecording,
            RawDataCutOuts,
            RawDataCutOutsType,
            HBDetectionOn,
            DetectMinRiseTime,
            DetectMaxRiseTime,
            DetectStdDevFactor,
            DetectFixedThreshold,
            DetectDeadTime,
            DetectSearchInterval,
            HBDetectMode,
            HBMinMaxMode,
            HBTimeStampType,
            PropagationOn,
            MinimumClusterChannels,
            PropagationTimeMax,
            PropagationUnit,
            PropagationPath,
            PropagationPathElectrodeIDs,
            AveragePreHBInterval,
            AveragePostHBInterval,
            TDetectorDiffNeighbours,
            TDetectorPeakFactor,
            TDetectorNoiseTime,
            TDetectorMinPeakDuration,
            TDetectorDetectionMode,
            TDetectorSearchStart,
            TDetectorSearchStop
        }

        /// <summary>
        /// Selects how GetROIToAnalyze treats the cutouts. Exclude returns the gaps between the
        /// merged cutouts; Include returns the merged cutouts themselves. Reset chooses Exclude.
        /// </summary>
        public enum enCutOutType
        {
            Exclude,

            Include
        }

        /// <summary>
        /// Every setter assigns this before calling NotifyParameterChange, so during that call it
        /// names the value just changed. When one setter triggers another, as AveragePostHBInterval
        /// does, the outer setter's member is what remains here at the end.
        /// </summary>
        public enValue LastChangedValue { get; private set; }

        public PropertyAnalyzeRecording()
        {
            // Reset goes through the setters for most values, so NotifyParameterChange is already
            // called during construction.
            Reset();
        }

        public int RecordingID
        {
            get { return recordingID; }
            // All setters follow the same order: store the value, set LastChangedValue, then
            // notify. No setter compares against the old value, so assigning an equal value still
            // notifies.
            set { recordingID = value; LastChangedValue = enValue.RecordingID; NotifyParameterChange(); }
        }

        public bool AnalyzeThisRecording
        {
            get { return analyzeThisRecording; }
            set { analyzeThisRecording = value; LastChangedValue = enValue.AnalyzeThisRecording; NotifyParameterChange(); }
        }



        public List<CutOut> RawDataCutOuts
        {
            get { return rawDataCutOuts; }
            // The caller's list is stored by reference. GetROIToAnalyze sorts a copy of it, so the
            // stored order is kept.
            set { rawDataCutOuts = value; LastChangedValue = enValue.RawDataCutOuts; NotifyParameterChange(); }
        }
        public enCutOutType RawDataCutOutsType
        {
            get { return rawDataCutOutsType; }
            set { rawDataCutOutsType = value; LastChangedValue = enValue.RawDataCutOutsType; NotifyParameterChange(); }
        }

        public bool HBDetectOn
        {
            get { return hbDetectOn; }
            set { hbDetectOn = value; LastChangedValue = enValue.HBDetectionOn; NotifyParameterChange(); }
        }

        public string DetectMinRiseTimeAS
        {
            get
            {
                // Text view of DetectMinRiseTime through Tools.Convert.Time. The setter writes
                // through the numeric property, so parsing text also updates LastChangedValue and
                // notifies. Reset and Read use these text forms.
                return Tools.Convert.Time(DetectMinRiseTime);
            }
            set
            {
                DetectMinRiseTime = Tools.Convert.Time(value);
            }
        }
        public long DetectMinRiseTime
        {
            get { return detectMinRiseTime; }
            set { detectMinRiseTime = value; LastChangedValue = enValue.DetectMinRiseTime; NotifyParameterChange(); }
        }

        public string DetectMaxRiseTimeAS
        {
            get
            {
                return Tools.Convert.Time(DetectMaxRiseTime);
            }
            set
            {
                DetectMaxRiseTime = Tools.Convert.Time(value);
            }
        }
        public long DetectMaxRiseTime
        {
            get { return detectMaxRiseTime; }
            set { detectMaxRiseTime = value; LastChangedValue = enValue.DetectMaxRiseTime; NotifyParameterChange(); }
        }

        public string DetectStdDevFactorAS
        {
            get
            {
                // Written and read as a plain integer. Int64.Parse throws on text such as "1.5",
                // so only whole factors can be set this way. Reset passes "-10".
                return (DetectStdDevFactor).ToString();
            }
            set
            {
                DetectStdDevFactor = Int64.Parse(value);
            }
        }
        public long DetectStdDevFactor
        {
            get { return detectStdDevFactor; }
            set { detectStdDevFactor = value; LastChangedValue = enValue.DetectStdDevFactor; NotifyParameterChange(); }
        }

        public string DetectFixedThresholdAS
        {
            get
            {
                // Getter and setter both pass -9 to Tools.Convert.Voltage. The two must be changed
                // together.
                return Tools.Convert.Voltage(detectFixedThreshold, -9);
            }
            set
            {
                DetectFixedThreshold = Branelor.Tools.Convert.Voltage(value, -9);
            }
        }

        public long DetectFixedThreshold
        {
            get { return detectFixedThreshold; }
            set { detectFixedThreshold = value; LastChangedValue = enValue.DetectFixedThreshold; NotifyParameterChange(); }
        }

        public string DetectDeadTimeAS
        {
            get
            {
                return Tools.Convert.Time(detectDeadTime);
            }
            set
            {
                DetectDeadTime = Branelor.Tools.Convert.Time(value);
            }
        }
        public long DetectDeadTime
        {
            get { return detectDeadTime; }
            set { detectDeadTime = value; LastChangedValue = enValue.DetectDeadTime; NotifyParameterChange(); }
        }

        public string DetectSearchIntervalAS
        {
            get
            {
                // Shows half the stored interval after "± ". For example, a stored 20000 is shown
                // as "± " followed by Tools.Convert.Time(10000). The setter hands the whole text,
                // prefix included, to Tools.Convert.Time and stores that result unchanged.
                return "± " + Tools.Convert.Time(detectSearchInterval / 2L);
            }
            set
            {
                DetectSearchInterval = Tools.Convert.Time(value);
            }
        }
        public long DetectSearchInterval
        {
            get { return detectSearchInterval; }
            set { detectSearchInterval = value; LastChangedValue = enValue.DetectSearchInterval; NotifyParameterChange(); }
        }

        public string HBDetectModeAS
        {
            get { return (HBDetectMode).ToString(); }
            // Enum.Parse matches member names case-sensitively and throws ArgumentException for
            // unknown text. A bad name in a settings file therefore aborts Read. The other enum
            // text properties behave the same way.
            set { HBDetectMode = (CardioTools.enHBDetectMode)Enum.Parse(typeof(CardioTools.enHBDetectMode), value); }
        }
        public CardioTools.enHBDetectMode HBDetectMode
        {
            get { return hbDetectMode; }
            set { hbDetectMode = value; LastChangedValue = enValue.HBDetectMode; NotifyParameterChange(); }
        }

        public string HBMinMaxTypeAS
        {
            get { return (HBMinMaxMode).ToString(); }
            set { HBMinMaxMode = (CardioTools.enHBMinMaxMode)Enum.Parse(typeof(CardioTools.enHBMinMaxMode), value); }
        }
        public CardioTools.enHBMinMaxMode HBMinMaxMode
        {
            get { return hbMinMaxMode; }
            set { hbMinMaxMode = value; LastChangedValue = enValue.HBMinMaxMode; NotifyParameterChange(); }
        }

        public string HBTimeStampTypeAS
        {
            get { return (hbTimeStampType).ToString(); }
            set { HBTimeStampType = (CardioTools.enHBTimeStampType)Enum.Parse(typeof(CardioTools.enHBTimeStampType), value); }
        }
        public CardioTools.enHBTimeStampType HBTimeStampType
        {
            get { return hbTimeStampType; }
            set { hbTimeStampType = value; LastChangedValue = enValue.HBTimeStampType; NotifyParameterChange(); }
        }



        public bool PropagationOn
        {
            get { return propagationOn; }
            set { propagationOn = value; LastChangedValue = enValue.PropagationOn; NotifyParameterChange(); }
        }

        public int MinimumClusterChannels
        {
            get { return minimumClusterChannels; }
            // No range check is made. Any int, including zero or a negative value, is stored and
            // notified.
            set { minimumClusterChannels = value; LastChangedValue = enValue.MinimumClusterChannels; NotifyParameterChange(); }
        }


        public long PropagationTimeMax
        {
            get { return propagationTimeMax; }
            set { propagationTimeMax = value; LastChangedValue = enValue.PropagationTimeMax; NotifyParameterChange(); }
        }

        public string PropagationTimeMaxAS
        {
            get
            {
                return Tools.Convert.Time(PropagationTimeMax);
            }
            set
            {
                PropagationTimeMax = Branelor.Tools.Convert.Time(value);
            }
        }

        public CardioTools.enPropagationUnit PropagationUnit
        {
            get { return propagationUnit; }
            set { propagationUnit = value; LastChangedValue = enValue.PropagationUnit; NotifyParameterChange(); }
        }

        public string PropagationUnitAS
        {
            get { return (PropagationUnit).ToString(); }
            set { PropagationUnit = (CardioTools.enPropagationUnit)Enum.Parse(typeof(CardioTools.enPropagationUnit), value); }
        }


        public CardioTools.enPropagationPath PropagationPath
        {
            get { return propagationPath; }
            set { propagationPath = value; LastChangedValue = enValue.PropagationPath; NotifyParameterChange(); }
        }

        public List<int> PropagationPathElectrodeIDs
        {
            get { return propagationPathElectrodeIDs; }
            set { propagationPathElectrodeIDs = value; LastChangedValue = enValue.PropagationPathElectrodeIDs; NotifyParameterChange(); }
        }

        public long AveragePreHBInterval
        {
            get { return averagerPreInterval; }
            set { averagerPreInterval = value; LastChangedValue = enValue.AveragePreHBInterval; NotifyParameterChange(); }
        }


        public long AveragePostHBInterval
        {
            get { return averagerPostInterval; }
            // Also copies the new value into TDetectorSearchStop through that property's setter.
            // That setter notifies first, with LastChangedValue = TDetectorSearchStop; this setter
            // then overwrites LastChangedValue and notifies again. A later assignment to
            // TDetectorSearchStop replaces the coupled value, which is why copies set
            // TDetectorSearchStop after this property.
            set { averagerPostInterval = value; TDetectorSearchStop = averagerPostInterval; LastChangedValue = enValue.AveragePostHBInterval; NotifyParameterChange(); }
        }


        public int TDetectorDiffNeighbours
        {
            get { return tDetectorDiffNeighbours; }
            set { tDetectorDiffNeighbours = value; LastChangedValue = enValue.TDetectorDiffNeighbours; NotifyParameterChange(); }
        }

        public int TDetectorPeakFactor
        {
            get { return tDetectorPeakFactor; }
            set { tDetectorPeakFactor = value; LastChangedValue = enValue.TDetectorPeakFactor; NotifyParameterChange(); }
        }

        public long TDetectorNoiseTime
        {
            get { return tDetectorNoiseTime; }
            set { tDetectorNoiseTime = value; LastChangedValue = enValue.TDetectorNoiseTime; NotifyParameterChange(); }
        }

        public long TDetectorMinPeakDuration
        {
            get { return tDetectorMinPeakDuration; }
            set { tDetectorMinPeakDuration = value; LastChangedValue = enValue.TDetectorMinPeakDuration; NotifyParameterChange(); }
        }
        public CardioTools.enTDetectionTarget TDetectorDetectionMode
        {
            get { return tDetectorDetectionMode; }
            set { tDetectorDetectionMode = value; LastChangedValue = enValue.TDetectorDetectionMode; NotifyParameterChange(); }
        }

        public long TDetectorSearchStart
        {
            get { return tDetectorSearchStart; }
            set { tDetectorSearchStart = value; LastChangedValue = enValue.TDetectorSearchStart; NotifyParameterChange(); }
        }

        public long TDetectorSearchStop
        {
            get { return tDetectorSearchStop; }
            set { tDetectorSearchStop = value; LastChangedValue = enValue.TDetectorSearchStop; NotifyParameterChange(); }
        }

        private List<CutOut> rawDataCutOuts = new List<CutOut>();
        private enCutOutType rawDataCutOutsType;

        public override void Reset()
        {
            // Restores defaults through the setters, except for hbDetectMode, hbTimeStampType and
            // hbMinMaxMode, which are written to their fields without notification. RecordingID,
            // HBDetectOn, PropagationOn, PropagationUnit and the electrode ID list are not
            // touched, so a reused instance keeps those values.
            AnalyzeThisRecording = true;
            hbDetectMode = CardioTools.enHBDetectMode.AutoPosthresholdMinMaxSearch;
            hbTimeStampType = CardioTools.enHBTimeStampType.TimeSpanPeakToPeak;
            hbMinMaxMode = CardioTools.enHBMinMaxMode.PosThenNeg;
            DetectMinRiseTimeAS = "100 µs";
            DetectMaxRiseTimeAS = "1 ms";
            DetectStdDevFactorAS = "-10";
            DetectFixedThresholdAS = "-50 µV";
            DetectDeadTimeAS = "200 ms";
            // The DetectSearchIntervalAS setter parses this text, including its "±" prefix.
            DetectSearchIntervalAS = "± 10 ms";
            PropagationPath = CardioTools.enPropagationPath.AutoDetect;
            PropagationTimeMaxAS = "50 ms";
            MinimumClusterChannels = 9;
            // Replaces the list object instead of clearing it, so a list reference obtained
            // earlier from RawDataCutOuts no longer belongs to this instance.
            RawDataCutOuts = new List<CutOut>();
            RawDataCutOutsType = enCutOutType.Exclude;
            // 50 * 1E3 is the double 50000.0, cast to 50000. The post interval becomes 500000 in
            // the same way, and its setter also sets TDetectorSearchStop to 500000.
            AveragePreHBInterval = (long)(50 * 1E3);
            AveragePostHBInterval = (long)(500 * 1E3);
            TDetectorSearchStart = (long)(50 * 1E3);
            TDetectorDiffNeighbours = 100;
            TDetectorPeakFactor = 2000;
            TDetectorNoiseTime = (long)(20 * 1E3);
            TDetectorMinPeakDuration = (long)(2 * 1E3);
            TDetectorDetectionMode = CardioTools.enTDetectionTarget.PeakToBaseline;
        }

        public override void DeepCopy(PropertyAnalyzeRecording property, bool notify)
        {
            // Notify is switched off while the individual setters run. It is set to the notify
            // argument only around the final NotifyParameterChange call, and then restored to the
            // value saved here.
            bool notifyOri = Notify;
            Notify = false;

            // AveragePostHBInterval is copied before TDetectorSearchStop because its setter
            // overwrites TDetectorSearchStop. The later line restores the source's own stop value.
            AveragePostHBInterval = property.AveragePostHBInterval;
            AveragePreHBInterval = property.AveragePreHBInterval;
            DetectDeadTime = property.DetectDeadTime;
            DetectFixedThreshold = property.DetectFixedThreshold;
            DetectMaxRiseTime = property.DetectMaxRiseTime;
            DetectMinRiseTime = property.DetectMinRiseTime;
            DetectSearchInterval = property.DetectSearchInterval;
            DetectStdDevFactor = property.DetectStdDevFactor;
            HBDetectMode = property.HBDetectMode;
            HBDetectOn = property.HBDetectOn;
            HBMinMaxMode = property.HBMinMaxMode;
            HBTimeStampType = property.HBTimeStampType;
            MinimumClusterChannels = property.MinimumClusterChannels;
            PropagationOn = property.PropagationOn;
            PropagationPath = property.PropagationPath;

            // Refilled in place, so code holding this instance's list sees the new IDs, and the
            // source's list object is never shared.
            PropagationPathElectrodeIDs.Clear();

            foreach (int it in property.PropagationPathElectrodeIDs)
            {
                PropagationPathElectrodeIDs.Add(it);
            }
            PropagationTimeMax = property.PropagationTimeMax;
            PropagationUnit = property.PropagationUnit;

            // Each cutout is cloned, so later edits to the source's CutOut objects do not reach
            // this instance.
            RawDataCutOuts.Clear();
            foreach (CutOut it in property.RawDataCutOuts)
            {
                CutOut ct = new CutOut();
                ct.DeepCopy(it);
                rawDataCutOuts.Add(ct);
            }
            RawDataCutOutsType = property.RawDataCutOutsType;
            RecordingID = property.RecordingID;

            TDetectorDetectionMode = property.TDetectorDetectionMode;
            TDetectorDiffNeighbours = property.TDetectorDiffNeighbours;
            TDetectorMinPeakDuration = property.TDetectorMinPeakDuration;
            TDetectorNoiseTime = property.TDetectorNoiseTime;
            TDetectorPeakFactor = property.TDetectorPeakFactor;
            TDetectorSearchStart = property.TDetectorSearchStart;
            TDetectorSearchStop = property.TDetectorSearchStop;

            // Version is copied here, but the parameterless DeepCopy below does not copy it.
            Version = property.Version;

            // Marks the change as a bulk update, so the single notification below does not name
            // any one value.
            LastChangedValue = enValue.All;

            Notify = notify;
            NotifyParameterChange();
            Notify = notifyOri;
        }

        public override PropertyAnalyzeRecording DeepCopy()
        {
            // The new instance's constructor runs Reset first, with Notify still at its default.
            // Only the assignments that follow are made with Notify off. Version and
            // LastChangedValue are not copied.
            PropertyAnalyzeRecording property = new PropertyAnalyzeRecording();
            property.Notify = false;

            // The same ordering rule holds here: AveragePostHBInterval comes before
            // TDetectorSearchStop, so the copy ends with the source's stop value.
            property.AveragePostHBInterval = AveragePostHBInterval;
            property.AveragePreHBInterval = AveragePreHBInterval;
            property.DetectDeadTime = DetectDeadTime;
            property.DetectFixedThreshold = DetectFixedThreshold;
            property.DetectMaxRiseTime = DetectMaxRiseTime;
            property.DetectMinRiseTime = DetectMinRiseTime;
            property.DetectSearchInterval = DetectSearchInterval;
            property.DetectStdDevFactor = DetectStdDevFactor;
            property.HBDetectMode = HBDetectMode;
            property.HBDetectOn = HBDetectOn;
            property.HBMinMaxMode = HBMinMaxMode;
            property.HBTimeStampType = HBTimeStampType;
            property.MinimumClusterChannels = MinimumClusterChannels;
            property.PropagationOn = PropagationOn;
            property.PropagationPath = PropagationPath;

            property.PropagationPathElectrodeIDs = new List<int>();
            for (int i = 0; i < PropagationPathElectrodeIDs.Count; i++)
            {
                property.PropagationPathElectrodeIDs.Add(PropagationPathElectrodeIDs[i]);
            }
            property.PropagationTimeMax = PropagationTimeMax;
            property.PropagationUnit = PropagationUnit;

            // Cutouts are rebuilt from Start and Stop, giving the same result as CutOut.DeepCopy.
            property.RawDataCutOuts = new List<CutOut>();
            for (int i = 0; i < RawDataCutOuts.Count; i++)
            {
                CutOut cutOut = new CutOut();
                cutOut.Start = RawDataCutOuts[i].Start;
                cutOut.Stop = RawDataCutOuts[i].Stop;

                property.RawDataCutOuts.Add(cutOut);
            }
            property.RawDataCutOutsType = RawDataCutOutsType;
            property.RecordingID = RecordingID;
            property.TDetectorDetectionMode = TDetectorDetectionMode;
            property.TDetectorDiffNeighbours = TDetectorDiffNeighbours;
            property.TDetectorMinPeakDuration = TDetectorMinPeakDuration;
            property.TDetectorNoiseTime = TDetectorNoiseTime;
            property.TDetectorPeakFactor = TDetectorPeakFactor;
            property.TDetectorSearchStart = TDetectorSearchStart;
            property.TDetectorSearchStop = TDetectorSearchStop;

            // The copy is returned with Notify set to true, whatever the source's Notify was.
            property.Notify = true;
            return property;
        }

        #region comd
        /// <summary>
        /// Removes Cutouts from the range of interest
        /// </summary>
        /// <param name="recordingDuration"></param>
        /// inverts cutouts from ExcludeTypeCutout to include timespans if recording should be analyzed
        public List<CutOut> GetROIToAnalyze(long tick, long recordingDuration)
        {

            
            // roi receives the result. cutoutlist receives the sorted cutouts, merged and clamped
            // to 0..recordingDuration. tick is the largest gap across which two cutouts still
            // count as touching, and it is also the margin kept between a gap and its neighbouring
            // cutouts.
            List<CutOut> roi = new List<CutOut>();      //return list
            List<CutOut> cutoutlist = new List<CutOut>();      //return list


            //copy cutouts to a new list so we don't manipulate the original cutouts
            CutOut[] temp = new CutOut[RawDataCutOuts.Count];
            // CopyTo copies the references into a new array, so the sorting and removals below
            // leave RawDataCutOuts' order intact. The CutOut objects themselves are still shared
            // with RawDataCutOuts.
            RawDataCutOuts.CopyTo(temp);
            List<CutOut> cutOuts = new List<CutOut>();
            cutOuts.AddRange(temp);
            // CutOut.CompareTo orders by ascending Start, then ascending Stop. Each pass can
            // therefore treat cutOuts[0] as the earliest remaining span.
            cutOuts.Sort();     //sort to present a chronological format
            

            //detect overlapping cutouts and merge them to get a consistent list of cutouts
            while (cutOuts.Count > 0)
            {
                // deletes all highlighted cutout sections and points (-1) which do not affect timespans (outside of recorded data).
                // 2019-06-18  This causes an uncorrected offset between trigger cutouts (at recordingstart & 10s (editing time span) and the detected timecutouts (previously +1)
                if (cutOuts[0].Stop<0  || cutOuts[0].Start > recordingDuration) 
                {
                    // A cutout that ends before 0, or starts after recordingDuration, lies wholly
                    // outside the recording and is dropped. One that only partly overlaps is kept
                    // and clamped further down.
                    cutOuts.RemoveAt(0);
                }
                else
                { //copy current cutout ROI - this one will be improved by following loop
                    // Cloned so that stretching Stop does not change the shared CutOut held in
                    // RawDataCutOuts.
                    CutOut roiCurrent = cutOuts[0].DeepCopy();

                    //remove the just copied ROI from list
                    cutOuts.RemoveAt(0);

                    //loop for detecting overlaping cutouts
                    while (cutOuts.Count>0 )
                    {
                        // if the next ROI would not merge with our current ROI - end the 
                        if ((roiCurrent.Stop + tick) < cutOuts[0].Start)
                        {//current ROI is untouched
                            // The gap is larger than tick, so the current span is final. Example
                            // with tick 1 and current 10-20: a next span of 22-30 gives 21 < 22,
                            // so 10-20 stays as it is. A next span of 21-30 fails the test and
                            // merges into 10-30.
                            break;
                        }
                        else
                        { //check if ROI are overlapping
                            if (roiCurrent.Stop < cutOuts[0].Stop)
                            {//if so merge them (e.g. 228-240 --> 233 236 --> 240 is overlapping and will become 228-240)
                                // The next span starts within tick of the current one and ends
                                // later, so the current span is stretched to its Stop.
                                roiCurrent.Stop = cutOuts[0].Stop;
                                
                                //new ROIs are in overlapping
                                cutOuts.RemoveAt(0);//remove important to recheck
                            }
                            else
                            {// if not new ROI is completely inside current ROI
                               
                                // The next span lies within the current one's end, so dropping it
                                // leaves the current span unchanged.
                                cutOuts.RemoveAt(0);
                            }
                        }
                    }

                    // Clamping runs only after merging, so merging works on the raw bounds.
                    // Example: -5..20 becomes 0..20, and 90..120 with a duration of 100 becomes
                    // 90..100.
                    if (roiCurrent.Start < 0)
                    {
                        roiCurrent.Start = 0;
                    }
                    if (roiCurrent.Stop > recordingDuration)
                    {
                        roiCurrent.Stop = recordingDuration;
                    }

                    //add merged and cleaned ROI to the return list
                    cutoutlist.Add(roiCurrent);
                }
            }
            
            // Exclude mode returns the complement of the merged cutouts within
            // 0..recordingDuration. Each gap is moved tick away from the cutouts on either side.
            if (RawDataCutOutsType == enCutOutType.Exclude)
            {//check includes
                long searchStart = 0;
                long searchStop = recordingDuration;



                // After clamping, Start <= 0 means Start == 0. A cutout there moves the first
                // gap's start past it, instead of leaving an empty gap before it.
                if ((cutoutlist.Count > 0) && (cutoutlist[0].Start <= 0))
                {
                    searchStart = cutoutlist[0].Stop + tick;
                    cutoutlist.RemoveAt(0);
                }
                // A cutout reaching the end likewise moves the last gap's stop to just before it.
                // A single cutout covering the whole recording is removed by the first test only.
                // That leaves searchStart = recordingDuration + tick, above searchStop, so nothing
                // is returned.
                if ((cutoutlist.Count > 0) && (cutoutlist[cutoutlist.Count - 1].Stop >= recordingDuration))
                {
                    searchStop = cutoutlist[cutoutlist.Count - 1].Start - tick;
                    cutoutlist.RemoveAt(cutoutlist.Count - 1);
                }

                if (cutoutlist.Count > 0)
                {
                    // Runs Count + 1 times: one span before the first cutout, one between each
                    // neighbouring pair, and one after the last. Example: duration 100, tick 1,
                    // merged 0-10, 30-40, 90-100. The edge tests give searchStart 11 and
                    // searchStop 89 and leave only 30-40, so the loop yields 11-29 and 41-89.
                    for (int i = 0; i <= cutoutlist.Count; i++)
                    {
                        CutOut tempROI = new CutOut();

                        if (i == 0)
                        {
                            tempROI.Start = searchStart;
                            tempROI.Stop =  cutoutlist[i].Start - tick;
                        }
                        else if (i == cutoutlist.Count)
                        {
                            tempROI.Start = cutoutlist[i - 1].Stop + tick;
                            tempROI.Stop = searchStop;
                        }
                        else
                        {
                            tempROI.Start = cutoutlist[i - 1].Stop + tick;
                            tempROI.Stop = cutoutlist[i].Start - tick;
                        }

                        roi.Add(tempROI);
                    }
                }
                else
                {
                    // No interior cutouts remain, so there is at most one span, from searchStart
                    // to searchStop, added only if it is non-empty. With no cutouts at all the
                    // result is 0..recordingDuration.
                    if (searchStart < searchStop)
                    {
                        CutOut tempROI = new CutOut();
                        tempROI.Start = searchStart;
                        tempROI.Stop = searchStop;
                        roi.Add(tempROI);
                    }
                }
            }
            else
            {
                // Include mode returns the merged, clamped cutouts directly. With no cutouts this
                // list is empty.
                roi = cutoutlist;
            }
            return roi;
        }
        #endregion comd

        public void Write(XmlWriter writer)
        {
            // Version is written as writeVersion, which is 2. Time and enum values are written as
            // their AS text; the averager and T-detector values as raw integers. Of the T-detector
            // settings only SearchStart, SearchStop and DiffNeighbours are written, and HBDetectOn
            // and PropagationOn are not written at all. Each element needs a matching branch in
            // Read.
            writer.WriteStartElement(name);

            // version
            writer.WriteAttributeString("Version", writeVersion.ToString());

            // recordingID
            writer.WriteElementString("RecordingID", RecordingID.ToString());

            // analyzeThisRecording
            writer.WriteElementString("AnalyzeThisRecording", AnalyzeThisRecording.ToString());

            // The Count attribute tells Read how many Start/Stop pairs follow. Pairs go out in
            // list order, Start before Stop, and Read relies on that order to complete each cutout
            // when it reaches Stop.
            writer.WriteStartElement("RawDataCutOuts");
            writer.WriteAttributeString("Type", RawDataCutOutsType.ToString());
            writer.WriteAttributeString("Count", RawDataCutOuts.Count.ToString());
            foreach (CutOut it in RawDataCutOuts)
            {
                writer.WriteElementString("Start", it.Start.ToString());
                writer.WriteElementString("Stop", it.Stop.ToString());
            }
            writer.WriteEndElement();

            // HBDetectMode
            writer.WriteElementString("HBDetectMode", HBDetectModeAS);

            // HBTimeStampType
            writer.WriteElementString("HBTimeStampType", HBTimeStampTypeAS);

            // HBMinMaxMode
            writer.WriteElementString("HBMinMaxMode", HBMinMaxTypeAS);

            // pre detect min rise time
            writer.WriteElementString("DetectMinRiseTime", DetectMinRiseTimeAS);

            // pre detect max rise time
            writer.WriteElementString("DetectMaxRiseTime", DetectMaxRiseTimeAS);

            // pre detect amplitude factor
            writer.WriteElementString("DetectFixedThreshold", DetectFixedThresholdAS);

            // pre detect std dev factor
            writer.WriteElementString("DetectStdDevFactor", DetectStdDevFactorAS);

            // pre detect dead time
            writer.WriteElementString("DetectDeadTime", DetectDeadTimeAS);

            // pre detect search interval
            writer.WriteElementString("DetectSearchInterval", DetectSearchIntervalAS);

            // propagationPath
            writer.WriteElementString("PropagationPath", propagationPath.ToString());

            // propagationPath Unit
            writer.WriteElementString("PropagationUnit", PropagationUnitAS);

            // propagationPath Max Time
            writer.WriteElementString("PropagationTimeMax", PropagationTimeMaxAS);

            // minimum clustering
            writer.WriteElementString("MinimumClusterChannels", MinimumClusterChannels.ToString());

            // Count is written here too, but Read collects ChID children until the closing tag.
            writer.WriteStartElement("PropagationPathElectrodeIDs");
            writer.WriteAttributeString("Count", propagationPathElectrodeIDs.Count.ToString());

            for (int i = 0; i < propagationPathElectrodeIDs.Count; i++)
                writer.WriteElementString("ChID", propagationPathElectrodeIDs[i].ToString());
            writer.WriteEndElement();

            // averger - pre
            writer.WriteElementString("AveragePreHBInterval", AveragePreHBInterval.ToString());

            // averger - post
            writer.WriteElementString("AveragePostHBInterval", AveragePostHBInterval.ToString());

            // t-detector
            writer.WriteElementString("TDetectorSearchStart", TDetectorSearchStart.ToString());
            writer.WriteElementString("TDetectorSearchStop", TDetectorSearchStop.ToString());
            writer.WriteElementString("TDetectorDiffNeighbours", TDetectorDiffNeighbours.ToString());

            // end
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Only the two lists are cleared. Reset is not called, so any value missing from the
            // XML, or written as an empty element, keeps its current value.
            propagationPathElectrodeIDs.Clear();
            rawDataCutOuts.Clear();
            // Notify stays false while parsing. If the name check below throws, Notify is left
            // false.
            Notify = false;
            reader.Read();
            // IsStartElement moves the reader to the next content node. Its bool result is
            // ignored; the name comparison below is what checks the position.
            reader.IsStartElement();

            if (name == reader.Name)
            {
                string at = reader.GetAttribute("Version");
                // A file without a Version attribute counts as version 1. The version is stored,
                // but the parsing below is the same for every version.
                if (at == null)
                {
                    Version = 1;
                }
                else
                {
                    Version = Int32.Parse(at);
                }
            }
            else
            {
                throw new System.FieldAccessException("Cannot read analyze info from settings file.");
            }

            // The loop stops at the matching end element. The tests below are independent ifs, not
            // else-ifs. After ReadString, the reader sits on that element's end tag, whose name
            // matches none of the other tests.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    if (reader.Name == name)
                        break;

                if (
                    (reader.NodeType == XmlNodeType.Element) &&
                    (!reader.IsEmptyElement)
                   )
                {
                    if ("RecordingID" == reader.Name)
                        RecordingID = Int32.Parse(reader.ReadString());

                    if ("AnalyzeThisRecording" == reader.Name)
                        AnalyzeThisRecording = bool.Parse(reader.ReadString());

                    if ("RawDataCutOuts" == reader.Name)
                    {
                        // Type and Count are required here. GetAttribute returns null when an
                        // attribute is missing, and both parse calls then throw.
                        RawDataCutOutsType = (enCutOutType)Enum.Parse(typeof(enCutOutType), reader.GetAttribute("Type"));
                        int count = Int32.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            CutOut cutOut = new CutOut();
                            // Reads forward to the next Start and then to the next Stop. The
                            // cutout is added only at Stop, so each iteration consumes one pair in
                            // the order Write produces.
                            while (reader.Read())
                            {
                                if (reader.Name == "Start")
                                    cutOut.Start = XmlConvert.ToInt64(reader.ReadString());
                                if (reader.Name == "Stop")
                                {
                                    cutOut.Stop = XmlConvert.ToInt64(reader.ReadString());
                                    // Added to the field directly, so no notification is raised
                                    // and LastChangedValue is not updated for cutouts.
                                    rawDataCutOuts.Add(cutOut);
                                    break;
                                }
                            }
                        }
                    }

                    if ("HBDetectMode" == reader.Name)
                        HBDetectModeAS = reader.ReadString();

                    if ("HBTimeStampType" == reader.Name)
                        HBTimeStampTypeAS = reader.ReadString();

                    if ("HBMinMaxMode" == reader.Name)
                        HBMinMaxTypeAS = reader.ReadString();

                    if ("DetectMinRiseTime" == reader.Name)
                        DetectMinRiseTimeAS = reader.ReadString();

                    if ("DetectMaxRiseTime" == reader.Name)
                        DetectMaxRiseTimeAS = reader.ReadString();

                    if ("DetectFixedThreshold" == reader.Name)
                        DetectFixedThresholdAS = reader.ReadString();

                    if ("DetectStdDevFactor" == reader.Name)
                        DetectStdDevFactorAS = reader.ReadString();

                    if ("DetectDeadTime" == reader.Name)
                        DetectDeadTimeAS = reader.ReadString();

                    if ("DetectSearchInterval" == reader.Name)
                        DetectSearchIntervalAS = reader.ReadString();

                    // Assigned to the field, not the property, so this value bypasses the setter,
                    // raises no notification and leaves LastChangedValue unchanged.
                    if ("PropagationPath" == reader.Name)
                        propagationPath = (CardioTools.enPropagationPath)Enum.Parse(typeof(CardioTools.enPropagationPath), reader.ReadString());

                    if ("PropagationUnit" == reader.Name)
                        PropagationUnitAS = reader.ReadString();

                    if ("PropagationTimeMax" == reader.Name)
                        PropagationTimeMaxAS = reader.ReadString();

                    if ("MinimumClusterChannels" == reader.Name)
                        MinimumClusterChannels = Int32.Parse(reader.ReadString());

                    if ("PropagationPathElectrodeIDs" == reader.Name)
                    {
                        propagationPathElectrodeIDs.Clear();
                        int count = Int32.Parse(reader.GetAttribute("Count"));
                        // Collects every non-empty ChID element up to the
                        // PropagationPathElectrodeIDs end tag.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement)
                                if (reader.Name == "PropagationPathElectrodeIDs")
                                    break;

                            if (
                                (reader.NodeType == XmlNodeType.Element) &&
                                (!reader.IsEmptyElement)
                               )
                            {
                                if ("ChID" == reader.Name)
                                    propagationPathElectrodeIDs.Add(Int32.Parse(reader.ReadString()));
                            }
                        }
                    }

                    if ("AveragePreHBInterval" == reader.Name)
                        AveragePreHBInterval = Int64.Parse(reader.ReadString());

                    // Goes through the setter, so TDetectorSearchStop takes the same value. Write
                    // emits TDetectorSearchStop after this element, so the file's own stop value
                    // then replaces it.
                    if ("AveragePostHBInterval" == reader.Name)
                        AveragePostHBInterval = Int64.Parse(reader.ReadString());

                    if ("TDetectorSearchStart" == reader.Name)
                        TDetectorSearchStart = Int64.Parse(reader.ReadString());

                    if ("TDetectorSearchStop" == reader.Name)
                        TDetectorSearchStop = Int64.Parse(reader.ReadString());

                    if ("TDetectorDiffNeighbours" == reader.Name)
                        TDetectorDiffNeighbours = Int32.Parse(reader.ReadString());
                }
            }

            // Set to true unconditionally, not restored to its value before the call.
            Notify = true;
        }

        /// <summary>
        /// A time span from Start to Stop, in the same units as recordingDuration in
        /// GetROIToAnalyze. Nothing enforces Start &lt;= Stop. CompareTo orders by Start, then
        /// Stop, and List.Sort uses it to put the spans in chronological order.
        /// </summary>
        public class CutOut : IComparable
        {
            public long Start
            {
                get;
                set;
            }

            public long Stop
            {
                get;
                set;
            }

            /// <summary>
            /// Copies both values into this instance. The parameterless overload below uses it to
            /// return a new clone.
            /// </summary>
            public void DeepCopy(CutOut cutOut)
            {
                Start = cutOut.Start;
                Stop = cutOut.Stop;
            }

            public CutOut DeepCopy()
            {
                CutOut cutOut = new CutOut();
                cutOut.DeepCopy(this);
                return cutOut;
            }

            public int CompareTo(object obj)
            {
                if (obj is CutOut)
                {
                    CutOut cutOut = (CutOut)obj;
                    // Example, 10-20 against 10-30: the Starts are equal and 20 < 30, so it
                    // returns -1 and 10-20 sorts first.
                    if (this.Start > cutOut.Start)
                        return 1;
                    else if (this.Start == cutOut.Start)
                    {
                        if (this.Stop > cutOut.Stop)
                            return 1;
                        else if (this.Stop == cutOut.Stop)
                            return 0;
                        else
                            return -1;
                    }
                    else
                        return -1;
                }
                // Reached for any argument that is not a CutOut. A direct call with null also ends
                // here.
                throw new ArgumentException("Object is not of type \"CutOut\"");
            }
        }
    }
}
