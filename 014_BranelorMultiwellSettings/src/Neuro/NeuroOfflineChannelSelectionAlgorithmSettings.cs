/*
 * Holds the neuro-specific channel-selection filters on top of the shared selection parameters of
 * the base class: a spike-rate threshold and a spike-amplitude threshold, each with an on/off
 * switch. Each value lives in an AlgorithmParameter registered in InitializeParameter, and the
 * properties read it from there and change it through ChangeParameter. The amplitude is a long
 * whose scale depends on the signal exponent. It is written and read as voltage text at the
 * current exponent, except that version 1 input is parsed as a raw integer, and
 * ApplySignalExponentChange rescales it when the exponent moves.
 */
using System;
using Branelor.Tools;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class NeuroOfflineChannelSelectionAlgorithmSettings : BaseOfflineChannelSelectionAlgorithmSettings
    {
        #region Properties

        /// <summary>
        /// Gets or sets if a minimum spike frequency is taken into account.
        /// </summary>
        public bool UseMinSpikesPerMinute
        {
            get { return paramUseMinSpikesPerMinute.Value; }
            set { ChangeParameter(paramUseMinSpikesPerMinute, value); }
        }

        /// <summary>
        /// The minimum number of spikes per minute to consider a channel for selection.
        /// </summary>
        public int MinSpikesPerMinute
        {
            get { return paramMinSpikesPerMinute.Value; }
            set { ChangeParameter(paramMinSpikesPerMinute, value); }
        }

        /// <summary>
        /// Gets or sets if a minimum spike amplitude is taken into account.
        /// </summary>
        public bool UseMinSpikeAmplitude
        {
            get { return paramUseMinSpikeAmplitude.Value; }
            set { ChangeParameter(paramUseMinSpikeAmplitude, value); }
        }

        /// <summary>
        /// The minimum spike amplitude (unit independent) to consider a channel for selection.
        /// </summary>
        public long MinSpikeAmplitude
        {
            get { return paramMinSpikeAmplitude.Value; }
            set { ChangeParameter(paramMinSpikeAmplitude, value); }
        }

        #endregion

        #region Constructor, Initialization

        /// <summary>
        /// The base constructor runs first. InitializeParameter must follow before any property is
        /// touched, because every accessor dereferences a param field that stays null until then.
        /// </summary>
        public NeuroOfflineChannelSelectionAlgorithmSettings(int id)
          : base(id)
        {
            InitializeParameter();
        }

        private void InitializeParameter()
        {
            // Both delegates read paramSignalExponent.Value when they run, not when they are
            // created, so writing and reading use whatever exponent is current at that moment.
            AlgorithmParameter<long>.DelegateWrite WriteVoltage =
                (value) => { return Convert.Voltage(value, paramSignalExponent.Value); };

            AlgorithmParameter<long>.DelegateRead ReadVoltage = (text) =>
            {
                // Version is the value taken from the data being loaded. Version 1 data holds the
                // amplitude as a plain integer, so it is parsed without any unit conversion.
                return Version == 1 ? long.Parse(text) : Convert.Voltage(text, paramSignalExponent.Value);
            };

            // The 20 µV default is converted at exponent -12, whatever the current signal exponent
            // is.
            paramMinSpikeAmplitude = new AlgorithmParameter<long>("MinSpikeAmplitude",
                                                                     Convert.Voltage("20 µV", -12),
                                                                     WriteVoltage, ReadVoltage);
            AddParameter(paramMinSpikeAmplitude);

            paramMinSpikesPerMinute = new AlgorithmParameter<int>("MinSpikesPerMinute", 10, IntWriter, IntReader);
            AddParameter(paramMinSpikesPerMinute);

            paramUseMinSpikesPerMinute = new AlgorithmParameter<bool>("UseMinSpikesPerMinute", true, BoolWriter, BoolReader);
            AddParameter(paramUseMinSpikesPerMinute);

            paramUseMinSpikeAmplitude = new AlgorithmParameter<bool>("UseMinSpikeAmplitude", true, BoolWriter, BoolReader);
            AddParameter(paramUseMinSpikeAmplitude);
        }

        #endregion

        #region Read Write

        /// <summary>
        /// Writes version 2 under the shared element name. The base parameters come first, then the
        /// amplitude pair and then the rate pair, with each switch placed just before its value.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            WriteParameter(paramID, writer);
            WriteParameter(paramChannelSelectionType, writer);
            WriteParameter(paramSelectionForDose, writer);
            WriteParameter(paramIncludePreviousDoses, writer);
            WriteParameter(paramMinActiveChannelsPerWell, writer);
            WriteParameter(paramOnlyActiveWells, writer);

            WriteParameter(paramUseMinSpikeAmplitude, writer);
            WriteParameter(paramMinSpikeAmplitude, writer);

            WriteParameter(paramUseMinSpikesPerMinute, writer);
            WriteParameter(paramMinSpikesPerMinute, writer);

            writer.WriteEndElement();
        }


        #endregion

        #region Internals

        protected override string GetName()
        {
            return name;
        }

        protected override void ApplySignalExponentChange(int newExponent)
        {
            // Takes paramSignalExponent.Value as the old exponent, so this must run before that
            // parameter takes newExponent. Example: a value of 20,000,000 moving from -12 to -9
            // becomes 20,000,000 × 10^-3 = 20,000. The cast truncates, so moving to a coarser
            // exponent drops any fraction.
            long newValue = (long)(MinSpikeAmplitude * Math.Pow(10, paramSignalExponent.Value - newExponent));
            MinSpikeAmplitude = newValue;
        }

        #endregion

        private const int writeVersion = 2; //11.5.2015: version 2; adapt reading/writing of amplitudes according to changing exponent

        /// <summary>
        /// Used both as the XML element name and as the value returned by GetName.
        /// </summary>
        private const string name = "ChannelSelectionAlgorithmSettings";

        private AlgorithmParameter<bool> paramUseMinSpikesPerMinute;
        private AlgorithmParameter<int> paramMinSpikesPerMinute;

        private AlgorithmParameter<bool> paramUseMinSpikeAmplitude;
        private AlgorithmParameter<long> paramMinSpikeAmplitude;
    }
}
