/*
 * Holds the timing of a spike analysis: a tick, a bin width, pre- and post-trigger durations, and
 * the trigger source. The setters keep these values nested on a grid. The bin width is rounded up
 * to a multiple of the tick. Each trigger duration is first kept apart from the other by at least
 * a tick, then rounded up to a multiple of the bin width. Changing the tick re-aligns the bin
 * width, which in turn re-aligns both durations, so a single assignment can cascade through all
 * three.
 */
using Branelor.Tools;

using System;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class SpikeAnalyzerAlgorithmSettings : BaseAlgorithmSettings
    {
        #region Properties

        public long Tick
        {
            get { return paramTick.Value; }
            // The tick is stored as given. CheckTickSetting then pushes it through the bin width
            // and, from there, into the trigger durations.
            set { ChangeParameter(paramTick, value); CheckTickSetting(); }
        }

        public long BinWidth
        {
            get { return paramBinWidth.Value; }
            // Notify is off while the bin width and the dependent durations change. A single
            // change named after the bin width is signalled at the end.
            set { Notify = false; ChangeParameter(paramBinWidth, CorrectForTick(value)); CheckBinWidthSetting(); Notify = true; SignalSettingsChanged(paramBinWidth.FieldName); }
        }

        public long PreTriggerDuration
        {
            get { return paramPreTrigger.Value; }
            // Tick rounding and the separation check come first, and bin-width rounding comes
            // last.
            set { ChangeParameter(paramPreTrigger, CorrectForBinWidth(CheckPreTrigger(value))); }
        }

        public long PostTriggerDuration
        {
            get { return paramPostTrigger.Value; }
            set { ChangeParameter(paramPostTrigger, CorrectForBinWidth(CheckPostTrigger(value))); }
        }

        public enAnalysisTriggerSource TriggerSource
        {
            get { return paramTriggerSource.Value; }
            set { ChangeParameter(paramTriggerSource, value); }
        }

        #endregion

        #region Constructor, Initialization


        /// <summary>
        /// Parameters are created before Tick is set, so the defaults of 100 ms, 500 ms and 1 s are
        /// re-aligned to the given tick straight away.
        /// </summary>
        public SpikeAnalyzerAlgorithmSettings(int id, long tick)
          : base(id)
        {
            InitializeParameters();
            Tick = tick;
        }

        private void InitializeParameters()
        {
            // The default tick of 1 makes tick rounding a no-op until the constructor assigns the
            // real tick.
            paramTick = new AlgorithmParameter<long>("Tick", 1, LongWriter, LongReader);
            AddParameter(paramTick);

            paramBinWidth = new AlgorithmParameter<long>("BinWidth", Convert.Time("100 ms"), Convert.Time, Convert.Time);
            AddParameter(paramBinWidth);

            paramPreTrigger = new AlgorithmParameter<long>("PreTriggerDuration", Convert.Time("500 ms"), Convert.Time, Convert.Time);
            AddParameter(paramPreTrigger);

            paramPostTrigger = new AlgorithmParameter<long>("PostTriggerDuration", Convert.Time("1 s"), Convert.Time, Convert.Time);
            AddParameter(paramPostTrigger);

            paramTriggerSource = new AlgorithmEnumParameter<enAnalysisTriggerSource>("TriggerSource",
                                                                                     enAnalysisTriggerSource.ElectricalStimulation,
                                                                                     EnumWriter<enAnalysisTriggerSource>,
                                                                                     EnumReader<enAnalysisTriggerSource>);
            AddParameter(paramTriggerSource);
        }

        /// <summary>
        /// Lets the field names PreTrigger and PostTrigger resolve to the same parameters as
        /// PreTriggerDuration and PostTriggerDuration.
        /// </summary>
        protected override IAlgorithmParameter GetAlias(string fieldName)
        {
            if (fieldName == "PreTrigger")
            {
                return paramPreTrigger;
            }
            if (fieldName == "PostTrigger")
            {
                return paramPostTrigger;
            }

            return base.GetAlias(fieldName);
        }

        #endregion

        #region Read Write

        /// <summary>
        /// Only ID, bin width, both durations and trigger source are written; Tick is not among
        /// them.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            WriteParameter(paramID, writer);
            WriteParameter(paramBinWidth, writer);
            WriteParameter(paramPreTrigger, writer);
            WriteParameter(paramPostTrigger, writer);
            WriteParameter(paramTriggerSource, writer);

            writer.WriteEndElement();
        }


        #endregion


        #region Internals

        protected override string GetName()
        {
            return name;
        }

        private void CheckTickSetting()
        {
            BinWidth = CorrectForTick(BinWidth);
        }

        private long CheckPreTrigger(long preTrigger)
        {
            preTrigger = CorrectForTick(preTrigger);
            // Keeps -preTrigger below the post-trigger duration. Example: with post 1 s and pre -1
            // s, -pre equals post, so the result is -1 s plus one tick.
            if (-preTrigger >= paramPostTrigger.Value)
            {
                return -paramPostTrigger.Value + paramTick.Value;
            }
            return preTrigger;
        }

        private long CheckPostTrigger(long postTrigger)
        {
            postTrigger = CorrectForTick(postTrigger);
            // The mirror rule: if -pre is not below postTrigger, the result is one tick above
            // -pre.
            if (-paramPreTrigger.Value >= postTrigger)
            {
                return -paramPreTrigger.Value + paramTick.Value;
            }
            return postTrigger;
        }

        /// <summary>
        /// Rounds up, toward positive infinity, to the next multiple of Tick. With Tick 3, 10
        /// becomes 12 and -10 becomes -9, while exact multiples stay unchanged. A Tick of zero
        /// makes the modulo throw DivideByZeroException.
        /// </summary>
        private long CorrectForTick(long value)
        {
            if (value % Tick != 0)
            {
                value = (long)Math.Ceiling((double)value / Tick) * Tick;
            }

            return value;
        }

        private void CheckBinWidthSetting()
        {
            // Assigning through the setters reruns the tick and separation checks as well as the
            // bin-width rounding.
            PreTriggerDuration = CorrectForBinWidth(PreTriggerDuration);
            PostTriggerDuration = CorrectForBinWidth(PostTriggerDuration);
        }

        private long CorrectForBinWidth(long value)
        {
            // Uses the same upward rounding as CorrectForTick, but on the bin width. With BinWidth
            // 100 ms, 250 ms becomes 300 ms.
            if (value % BinWidth != 0)
            {
                value = (long)Math.Ceiling((double)value / BinWidth) * BinWidth;
            }

            return value;
        }


        #endregion

        private const int writeVersion = 3;// 12.12.2013 version 3: PreTriggerDuration,PostTriggerDuration; 26.11.2013 version 2: ElectricalEvents

        private const string name = "SpikeAnalyzerAlgorithmSettings";

        private AlgorithmParameter<long> paramTick;
        private AlgorithmParameter<long> paramBinWidth;
        private AlgorithmParameter<long> paramPreTrigger;
        private AlgorithmParameter<long> paramPostTrigger;
        private AlgorithmEnumParameter<enAnalysisTriggerSource> paramTriggerSource;
    }
}
