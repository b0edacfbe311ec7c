/*
 * Holds the QT detector's parameters as typed AlgorithmParameter objects registered with the base
 * class. Each property setter passes its value through ChangeParameter. Time-valued settings are
 * kept as whole multiples of Tick: their setters round up with CorrectForTick, and changing Tick
 * rescales NoiseSuppression and rounds all four time values again. The constructor must create the
 * parameter objects before any property is used. Three named presets can be recognised from a
 * settings object, and Write serialises the ID and the detection parameters to XML.
 */
using Branelor.CardioTools;
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

namespace Branelor.Multiwell.Settings.Cardio
{
    public class QTDetectorAlgorithmSettings : BaseAlgorithmSettings
    {
        /// <summary>
        /// Each field is created in InitializeParameters; until then every property getter or
        /// setter would dereference null.
        /// </summary>
        private AlgorithmParameter<long> paramTick = null;
        private AlgorithmParameter<long> paramConversionFactor = null;
        private AlgorithmParameter<int> paramSignalExponent = null;

        private AlgorithmParameter<long> paramSearchIntervalStartOffset = null;
        private AlgorithmParameter<long> paramSearchIntervalStopOffset = null;
        private AlgorithmParameter<int> paramNoiseSuppression = null;

        private AlgorithmParameter<int> paramPeakFactor = null;
        private AlgorithmParameter<long> paramInterPeakNoiseTime = null;
        private AlgorithmParameter<long> paramMinPeakDuration = null;

        private AlgorithmParameter<Branelor.CardioTools.enTDetectionTarget> paramDetectionMode = null;
        private AlgorithmParameter<bool> paramOverwriteManualQT = null;

        public long Tick
        {
            get
            {
                return paramTick.Value;
            }
            // The old tick is read before ChangeParameter stores the new one, so NoiseSuppression
            // is scaled by old over new in integer arithmetic: 10 at tick 1000 moved to tick 500
            // becomes 20. An old tick below 20 skips the scaling.
            set
            {
                // If reference ticks greather than 20us and convert to submicrostep resolution
                // then extend NoiseSuppression by a factor
                if (paramTick.Value >= 20)
                    paramNoiseSuppression.Value = (int)(paramNoiseSuppression.Value * paramTick.Value / value);

                ChangeParameter(paramTick, value);
                // Runs after the new tick is stored, so the time values are rounded onto the new
                // tick grid.
                CheckTickSetting();
            }
        }

        public long ConversionFactor
        {
            get { return paramConversionFactor.Value; }
            set { ChangeParameter(paramConversionFactor, value); }
        }

        public int SignalExponent
        {
            get
            {
                return paramSignalExponent.Value;
            }
            set
            {
                ChangeParameter(paramSignalExponent, value);
            }
        }

        public long SearchIntervalStartOffset
        {
            get
            {
                return paramSearchIntervalStartOffset.Value;
            }
            set
            {
                // Values that are not multiples of Tick are rounded up before storing; at tick
                // 1000, 2500 is stored as 3000.
                ChangeParameter(paramSearchIntervalStartOffset, CorrectForTick(value));
            }
        }

        public long SearchIntervalStopOffset
        {
            get
            {
                return paramSearchIntervalStopOffset.Value;
            }
            set
            {
                ChangeParameter(paramSearchIntervalStopOffset, CorrectForTick(value));
            }
        }

        public int NoiseSuppression
        {
            get
            {
                return paramNoiseSuppression.Value;
            }
            set
            {
                ChangeParameter(paramNoiseSuppression, value);
            }
        }


        public int PeakFactor
        {
            get
            {
                return paramPeakFactor.Value;
            }
            set
            {
                ChangeParameter(paramPeakFactor, value);
            }
        }

        public long InterPeakNoiseTime
        {
            get
            {
                return paramInterPeakNoiseTime.Value;
            }
            set
            {
                ChangeParameter(paramInterPeakNoiseTime, CorrectForTick(value));
            }
        }

        public long MinPeakDuration
        {
            get
            {
                return paramMinPeakDuration.Value;
            }
            set
            {
                ChangeParameter(paramMinPeakDuration, CorrectForTick(value));
            }
        }

        public enTDetectionTarget TDetectionMode
        {
            get
            {
                return paramDetectionMode.Value;
            }
            set
            {
                ChangeParameter(paramDetectionMode, value);
            }
        }

        public bool OverwriteManualQT
        {
            get
            {
                return paramOverwriteManualQT.Value;
            }
            set
            {
                ChangeParameter(paramOverwriteManualQT, value);
            }
        }

        /// <summary>
        /// Builds a preset with ID -1, tick 1000 and conversion factor 1. The object initializer
        /// runs after the constructor, so its NoiseSuppression replaces the value the constructor
        /// derived from 10 ms.
        /// </summary>
        private static QTDetectorAlgorithmSettings MakeQTParameterSet(enTDetectionTarget target, int noiseSuppression, int peakFactor, long ipnt)
        {
            return new QTDetectorAlgorithmSettings(-1, 1000, 1)
            {
                TDetectionMode = target,
                NoiseSuppression = noiseSuppression,
                PeakFactor = peakFactor,
                InterPeakNoiseTime = ipnt
            };
        }

        /// <summary>
        /// Static and shared by every caller; the three entries differ only in noise suppression
        /// and peak factor.
        /// </summary>
        public static Dictionary<string, QTDetectorAlgorithmSettings> PredefinedParameterSets =
            new Dictionary<string, QTDetectorAlgorithmSettings>
            {
                ["Strong Noise Suppression"] = MakeQTParameterSet(enTDetectionTarget.GlobalExtremum, 10, 300, Tools.Convert.Time("30 ms")),
                ["Medium Noise Suppression"] = MakeQTParameterSet(enTDetectionTarget.GlobalExtremum, 2, 300, Tools.Convert.Time("30 ms")),
                ["Weak Noise Suppression"] = MakeQTParameterSet(enTDetectionTarget.GlobalExtremum, 2, 100, Tools.Convert.Time("30 ms"))
            };


        /// <summary>
        /// Returns the first preset whose peak factor and inter-peak noise time match exactly and
        /// whose noise suppression, rescaled from the preset's tick to the set's tick, equals the
        /// set's value. Strong stores 10 at tick 1000, so a set at tick 500 matches with 20. The
        /// rescaling uses integer division. Search offsets, minimum peak duration and detection
        /// mode are not compared. If nothing matches, the result is "User Defined".
        /// </summary>
        public static string GetPredefinedParameterSetName(QTDetectorAlgorithmSettings set)
        {
            foreach(var kvp in PredefinedParameterSets)
                if (kvp.Value.PeakFactor == set.PeakFactor && kvp.Value.InterPeakNoiseTime == set.InterPeakNoiseTime && kvp.Value.NoiseSuppression * kvp.Value.Tick / set.Tick == set.NoiseSuppression)  // Take ticks into account
                    return kvp.Key;
            return "User Defined";
        }

        /// <summary>
        /// Applies the same test as GetPredefinedParameterSetName, so it returns true exactly when
        /// that method would return "User Defined".
        /// </summary>
        public static bool IsUserDefinedSet(QTDetectorAlgorithmSettings set)
        {
            foreach (var preset in PredefinedParameterSets.Values)
                if (preset.PeakFactor == set.PeakFactor && preset.InterPeakNoiseTime == set.InterPeakNoiseTime && preset.NoiseSuppression * preset.Tick / set.Tick == set.NoiseSuppression)     // Take ticks into account
                    return false;
            return true;
        }

        public QTDetectorAlgorithmSettings(int id, long tick, long conversionFactor)
            : base(id)
        {
            // Must come first: the Tick setter reads paramTick and paramNoiseSuppression, and
            // every other setter needs its own field.
            InitializeParameters();
            Tick = tick;
            ConversionFactor = conversionFactor;
            // Replaces whatever scaling the Tick setter applied with the number of ticks in 10 ms,
            // truncated by integer division.
            NoiseSuppression = (int)(Tools.Convert.Time("10 ms") / tick);
            // Set only after all initial values have been assigned.
            Notify = true;
        }

        /// <summary>
        /// Creates every parameter with its default value and registers it through AddParameter.
        /// The time defaults come from Tools.Convert.Time unrounded; the constructor's later Tick
        /// assignment rounds them.
        /// </summary>
        private void InitializeParameters()
        {
            paramConversionFactor = new AlgorithmParameter<long>("ConversionFactor", 0,
                LongWriter, LongReader);
            this.AddParameter(paramConversionFactor);

            paramSignalExponent = new AlgorithmParameter<int>("SignalExponent", -12,
                IntWriter, IntReader);
            this.AddParameter(paramSignalExponent);

            paramDetectionMode = new AlgorithmEnumParameter<enTDetectionTarget>("TDetectionMode",
                enTDetectionTarget.GlobalExtremum,
                EnumWriter<enTDetectionTarget>, EnumReader<enTDetectionTarget>);
            this.AddParameter(paramDetectionMode);

            paramNoiseSuppression = new AlgorithmParameter<int>("NoiseSuppression",
                100, IntWriter, IntReader);
            this.AddParameter(paramNoiseSuppression);

            paramInterPeakNoiseTime = new AlgorithmParameter<long>("InterPeakNoiseTime",
                Tools.Convert.Time("30 ms"), LongWriter, LongReader);
            this.AddParameter(paramInterPeakNoiseTime);

            paramMinPeakDuration = new AlgorithmParameter<long>("MinPeakDuration",
                Tools.Convert.Time("2 ms"), LongWriter, LongReader);
            this.AddParameter(paramMinPeakDuration);

            paramPeakFactor = new AlgorithmParameter<int>("PeakFactor",
                300, IntWriter, IntReader);
            this.AddParameter(paramPeakFactor);

            paramSearchIntervalStartOffset = new AlgorithmParameter<long>(
                "SearchIntervalStartOffset", Tools.Convert.Time("50 ms"), LongWriter, LongReader);
            this.AddParameter(paramSearchIntervalStartOffset);

            paramSearchIntervalStopOffset = new AlgorithmParameter<long>(
                "SearchIntervalStopOffset", Tools.Convert.Time("500 ms"), LongWriter, LongReader);
            this.AddParameter(paramSearchIntervalStopOffset);

            // Tick defaults to 0, and CorrectForTick takes the value modulo Tick, so the time
            // setters cannot run before Tick is assigned.
            paramTick = new AlgorithmParameter<long>("Tick",
                0, LongWriter, LongReader);
            this.AddParameter(paramTick);

            paramOverwriteManualQT = new AlgorithmParameter<bool>("OverwriteManualQT",
                false, BoolWriter, BoolReader);
            this.AddParameter(paramOverwriteManualQT);

        }

        private const int writeVersion = 2;
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            // Tick, ConversionFactor and SignalExponent are not written, so a reader gets them
            // from the constructor it calls. NoiseSuppression goes through the overload that takes
            // an explicit name.
            WriteParameter(this.paramID, writer);

            WriteParameter(this.paramSearchIntervalStartOffset, writer);
            WriteParameter(this.paramSearchIntervalStopOffset, writer);
            WriteParameter("NoiseSuppression", paramNoiseSuppression, writer);

            WriteParameter(this.paramPeakFactor, writer);
            WriteParameter(this.paramInterPeakNoiseTime, writer);
            WriteParameter(this.paramMinPeakDuration, writer);

            WriteParameter(this.paramDetectionMode, writer);
            WriteParameter(this.paramOverwriteManualQT, writer);            

            writer.WriteEndElement();
        }

        private const string name = "QTDetectorAlgorithmSettings";
        protected override string GetName()
        {
            return name;
        }

        /// <summary>
        /// Each setter applies CorrectForTick again, which leaves an already rounded value
        /// unchanged.
        /// </summary>
        private void CheckTickSetting()
        {
            SearchIntervalStartOffset = CorrectForTick(SearchIntervalStartOffset);
            SearchIntervalStopOffset = CorrectForTick(SearchIntervalStopOffset);
            InterPeakNoiseTime = CorrectForTick(InterPeakNoiseTime);
            MinPeakDuration = CorrectForTick(MinPeakDuration);
        }

        /// <summary>
        /// Rounds up to the next multiple of Tick using double division and Math.Ceiling: at tick
        /// 1000, 2500 becomes 3000 and 3000 stays 3000. A Tick of 0 makes the long modulo throw
        /// DivideByZeroException.
        /// </summary>
        private long CorrectForTick(long value)
        {
            if (value % Tick != 0)
                value = (long)Math.Ceiling((double)value / Tick) * Tick;
            return value;
        }
    }
}
