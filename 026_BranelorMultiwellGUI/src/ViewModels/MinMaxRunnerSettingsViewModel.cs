/*
 * Holds the average min/max detector settings shown in the view, together with the plate they
 * refer to. Populate swaps in settings, hasValue, plate, well ID and tick with userAction cleared,
 * then raises SignalPopulate. The getters return null where hasValue marks no single value. The
 * label helpers map trigger type and auto flag to display strings and back, and the Process
 * methods forward edits under their property names.
 */
namespace Branelor.Multiwell.GUI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Settings.Cardio;
    using GalmeNex;

    public class MinMaxRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Starts as a dummy-layout plate and is replaced on each Populate; GetChannelLabels looks
        /// up the well in it by settings.ID.
        /// </summary>
        public InfoPlate Plate { get; private set; }

        public MinMaxRunnerSettingsViewModel()
        {
            Plate = new InfoPlate();
            Plate.Initialize(InfoPlate.enPlateLayout.Dummy);

            // Default settings built on the dummy plate, so the object can be read before
            // Populate.
            settings = new AverageMinMaxAlgorithmSettings(0, 1, 0, -12, Plate);
        }

        public void Populate(AverageMinMaxAlgorithmSettings settings, DataSourceSettings dataSourceSettings, InfoPlate plate, Dictionary<string, bool> hasValue)
        {
            // userAction is false while the fields are swapped and SignalPopulate runs, which
            // makes ProcessTriggerTypeResult ignore calls made during population.
            userAction = false;

            this.settings = settings;
            this.hasValue = hasValue;
            Plate = plate;
            wellID = settings.ID;
            tick = dataSourceSettings.Tick;

            SignalPopulate(enAnalysisInstrument.MinMaxDetector);

            userAction = true;
        }

        #region Getter

        public IEnumerable<string> GetChannelLabels()
        {
            // Labels of the recording electrodes of the well whose ID matches settings.ID, sorted
            // with the default string comparer.
            return (from well in Plate.Wells[settings.ID].RecordingElectrodes select well.Label).OrderBy(x => x);
        }

        public string GetTriggerSourceTypeLabel()
        {
            // Auto is null when the wells disagree, which yields plain "Heartbeat"; no single
            // trigger type gives null.
            var triggerType = GetTriggerSourceType();
            var auto = GetTriggerChannelAuto();

            return triggerType.HasValue 
                ? GetTriggerSourceTypeLabel(triggerType.Value, auto) 
                : null;
        }

        /// <summary>
        /// Heartbeat depends on auto: null gives "Heartbeat", true gives "(Representative)" and
        /// false gives "(Manual)", and the default of false means callers that omit auto get the
        /// Manual form. Unlisted enum values throw ArgumentOutOfRangeException.
        /// </summary>
        public string GetTriggerSourceTypeLabel(AverageMinMaxAlgorithmSettings.enTriggerSource triggerType, bool? auto = false)
        {
            switch (triggerType)
            {
                case AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat:
                    return !auto.HasValue 
                        ? "Heartbeat" 
                        : $"Heartbeat {(auto.Value ? "(Representative)" : "(Manual)")}";
                case AverageMinMaxAlgorithmSettings.enTriggerSource.Stimulator:
                    return "Stimulator";
                case AverageMinMaxAlgorithmSettings.enTriggerSource.DigitalIn:
                    return "Digital-In";
                default:
                    throw new ArgumentOutOfRangeException(nameof(triggerType), triggerType, null);
            }
        }

        /// <summary>
        /// Reverses GetTriggerSourceTypeLabel; all three heartbeat labels map to Heartbeat, and
        /// unknown or null text returns null instead of throwing.
        /// </summary>
        public AverageMinMaxAlgorithmSettings.enTriggerSource? GetTriggerTypeFromLabel(string label)
        {
            if (label == "Heartbeat (Representative)" ||
                label == "Heartbeat (Manual)" ||
                label == "Heartbeat")
            {
                return AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat;
            }

            if (label == "Stimulator")
            {
                return AverageMinMaxAlgorithmSettings.enTriggerSource.Stimulator;
            }

            if (label == "Digital-In")
            {
                return AverageMinMaxAlgorithmSettings.enTriggerSource.DigitalIn;
            }

            return null;
        }

        public bool? GetTriggerAutoFromLabel(string label)
        {
            // Only "Heartbeat (Representative)" gives true; any other non-empty text, "Stimulator"
            // included, gives false.
            return string.IsNullOrEmpty(label) ? (bool?)null : label == "Heartbeat (Representative)";
        }

        /// <summary>
        /// True for Digital-In, and for Heartbeat only when auto is known and false; false for
        /// Stimulator, for no single type, and for Heartbeat when auto is true or unknown.
        /// </summary>
        public bool ShowTriggerChannel()
        {
            var type = GetTriggerSourceType();
            var auto = GetTriggerChannelAuto();

            if (!type.HasValue)
            {
                return false;
            }

            if (type.Value == AverageMinMaxAlgorithmSettings.enTriggerSource.DigitalIn)
            {
                return true;
            }

            return type.Value == AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat && auto.HasValue && !auto.Value;
        }

        /// <summary>
        /// Null when the post-trigger interval has no single value; otherwise valid when -value
        /// &lt; post, that is when pre + post &gt; 0. Example: with post 100, pre -50 passes (50
        /// &lt; 100) and pre -150 fails.
        /// </summary>
        public bool? IsValidPreTriggerInterval(long value)
        {
            var postTrigger = GetPostTriggerInterval();

            return !postTrigger.HasValue ? (bool?) null : -value < postTrigger.Value;
        }

        /// <summary>
        /// Mirror of the check above, this time testing the post value: with pre 200, post -250
        /// fails (-200 &lt; -250 is false) and post -150 passes.
        /// </summary>
        public bool? IsValidPostTriggerInterval(long value)
        {
            var preTrigger = GetPreTriggerInterval();

            return !preTrigger.HasValue ? (bool?)null : -preTrigger.Value < value;
        }

        #endregion

        #region Processor

        public void ProcessPreTriggerResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.MinMaxDetector, newValue, nameof(AverageMinMaxAlgorithmSettings.PreTriggerInterval));
        }

        public void ProcessPostTriggerResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.MinMaxDetector, newValue, nameof(AverageMinMaxAlgorithmSettings.PostTriggerInterval));
        }

        public void ProcessEnabledResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.MinMaxDetector, newValue, nameof(AverageMinMaxAlgorithmSettings.Enabled));
        }

        public void ProcessRawDataChannelLabelResult(string newValue)
        {
            ProcessStringResult(enAnalysisInstrument.MinMaxDetector, newValue, nameof(AverageMinMaxAlgorithmSettings.RawDataSourceChannelLabel));
        }

        public void ProcessTriggerChannelResult(string newValue)
        {
            ProcessStringResult(enAnalysisInstrument.MinMaxDetector, newValue, nameof(AverageMinMaxAlgorithmSettings.TriggerSourceChannelLabel));
        }

        public void ProcessTriggerTypeResult(AverageMinMaxAlgorithmSettings.enTriggerSource? newValue, bool? newAuto)
        {
            // Alias for Heartbeat, the only type that carries the auto flag.
            const AverageMinMaxAlgorithmSettings.enTriggerSource Representative = AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat;

            var oldValue = GetTriggerSourceType();

            // Nothing is forwarded while userAction is false, and an unchanged type is not
            // forwarded again; a change to null is forwarded as null.
            if (userAction && newValue != oldValue)
            {
                ProcessEnumResult(enAnalysisInstrument.MinMaxDetector, newValue, nameof(AverageMinMaxAlgorithmSettings.TriggerSourceType));
            }

            // Auto is processed only when the new type is Heartbeat; a null type fails this
            // comparison. Choosing Stimulator or Digital-In leaves the stored auto flag as it was.
            if (newValue == Representative)
            {
                var oldAuto = GetTriggerChannelAuto();

                if (userAction && newAuto != oldAuto)
                {
                    ProcessBoolResult(enAnalysisInstrument.MinMaxDetector, newAuto, nameof(AverageMinMaxAlgorithmSettings.TriggerChannelAuto));
                }
            }
        }

        #endregion

        #region Results

        public AverageMinMaxAlgorithmSettings.enTriggerSource? GetTriggerSourceType()
        {
            // Reads hasValue directly, so a missing key makes the Dictionary indexer throw.
            if (!hasValue[nameof(AverageMinMaxAlgorithmSettings.TriggerSourceType)])
            {
                return null;
            }

            return ((AverageMinMaxAlgorithmSettings)settings).TriggerSourceType;
        }

        public bool? GetEnabled()
        {
            return GetBoolResult(nameof(AverageMinMaxAlgorithmSettings.Enabled));
        }

        public bool? GetTriggerChannelAuto()
        {
            return GetBoolResult(nameof(AverageMinMaxAlgorithmSettings.TriggerChannelAuto));
        }

        public long? GetPreTriggerInterval()
        {
            return GetLongResult(nameof(AverageMinMaxAlgorithmSettings.PreTriggerInterval));
        }

        public long? GetPostTriggerInterval()
        {
            return GetLongResult(nameof(AverageMinMaxAlgorithmSettings.PostTriggerInterval));
        }

        public string GetTriggerSourceChannelLabel()
        {
            return GetStringResult(nameof(AverageMinMaxAlgorithmSettings.TriggerSourceChannelLabel));
        }

        public string GetRawDataSourceChannelLabel()
        {
            return GetStringResult(nameof(AverageMinMaxAlgorithmSettings.RawDataSourceChannelLabel));
        }

        #endregion
    }
}
