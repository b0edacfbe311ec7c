/*
 * Defines the parameters shared by offline channel selection settings. Each value lives in a typed
 * parameter object, registered in the constructor with its name, default value and XML
 * writer/reader pair. Each property reads that object's Value and writes through ChangeParameter.
 * SignalExponent differs: a change first lets the derived class adjust its own values with Notify
 * switched off, then records the new exponent through ChangeParameter. Derived classes supply
 * ApplySignalExponentChange.
 */
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
  #region

  public abstract class BaseOfflineChannelSelectionAlgorithmSettings : BaseChannelSelectionAlgorithmSettings
  {
    public enum enChannelSelectionCriterion
    {
      MinSpikesPerMinute,
      MinSpikeAmplitude,
      MinBeatsPerMinute,
      MinNaPeakAmplitude,
      MaxBeatRateCV,
      HasTDetection
    }

    public enum enChannelSelectionType
    {
      Best,
      AllActive
    }

    public long ConversionFactor
    {
      get => paramConversionFactor.Value;
      set => ChangeParameter(paramConversionFactor, value);
    }

    public int MinActiveChannelsPerWell
    {
      get => paramMinActiveChannelsPerWell.Value;
      set => ChangeParameter(paramMinActiveChannelsPerWell, value);
    }

    public enChannelSelectionType ChannelSelectionType
    {
      get => paramChannelSelectionType.Value;
      set => ChangeParameter(paramChannelSelectionType, value);
    }

    public bool OnlyActiveWells
    {
      get => paramOnlyActiveWells.Value;
      set => ChangeParameter(paramOnlyActiveWells, value);
    }

    public string SelectionForDose
    {
      get => paramSelectionForDose.Value;
      set => ChangeParameter(paramSelectionForDose, value);
    }

    public bool IncludePreviousDoses
    {
      get => paramIncludePreviousDoses.Value;
      set => ChangeParameter(paramIncludePreviousDoses, value);
    }

    public bool AutoUpdateSelection
    {
      get => paramAutoUpdateSelection.Value;
      set => ChangeParameter(paramAutoUpdateSelection, value);
    }

    public bool RunOnlyActiveChannelUpdate
    {
      get => paramRunOnlyActiveChannelUpdate.Value;
      set => ChangeParameter(paramRunOnlyActiveChannelUpdate, value);
    }

    /// <summary>
    /// Setting the current value does nothing. Otherwise ApplySignalExponentChange runs while
    /// paramSignalExponent still holds the old exponent, so the derived class sees both the old and
    /// the new value.
    /// </summary>
    public int SignalExponent
    {
      get => paramSignalExponent.Value;
      set
      {
        if (paramSignalExponent.Value != value)
        {
          // Notify is off during the derived adjustment and is set to true afterwards, whatever it
          // was before the call.
          Notify = false;
          ApplySignalExponentChange(value);
          Notify = true;
          // The exponent is stored last, once Notify is back on.
          ChangeParameter(paramSignalExponent, value);
        }
      }
    }

    /// <summary>
    /// Called only when the exponent actually changes, and before the stored value is updated.
    /// </summary>
    protected abstract void ApplySignalExponentChange(int newExponent);

    #region private and protected

    protected AlgorithmParameter<long> paramConversionFactor;
    protected AlgorithmParameter<int> paramMinActiveChannelsPerWell;
    protected AlgorithmEnumParameter<enChannelSelectionType> paramChannelSelectionType;
    protected AlgorithmParameter<bool> paramOnlyActiveWells;
    protected AlgorithmParameter<string> paramSelectionForDose;
    protected AlgorithmParameter<bool> paramIncludePreviousDoses;
    protected AlgorithmParameter<bool> paramAutoUpdateSelection;
    protected AlgorithmParameter<bool> paramRunOnlyActiveChannelUpdate;
    protected AlgorithmParameter<int> paramSignalExponent;

    /// <summary>
    /// Registers all parameters with their defaults once the base constructor has run.
    /// </summary>
    protected BaseOfflineChannelSelectionAlgorithmSettings(int id) : base(id)
    {
      InitializeParameter();
    }

    /// <summary>
    /// Defaults are ConversionFactor 1, ChannelSelectionType Best, MinActiveChannelsPerWell 3,
    /// SelectionForDose the dilution series control label, SignalExponent -12, and false for every
    /// boolean. Each parameter is built with a name, a default and the writer/reader pair for its
    /// type, then passed to AddParameter.
    /// </summary>
    private void InitializeParameter()
    {
      paramConversionFactor = new AlgorithmParameter<long>("ConversionFactor", 1, LongWriter, LongReader);
      AddParameter(paramConversionFactor);
      // The enum parameter uses the generic enum writer and reader delegates, instantiated for
      // enChannelSelectionType.
      paramChannelSelectionType = new AlgorithmEnumParameter<enChannelSelectionType>("ChannelSelectionType",
        enChannelSelectionType.Best,
        EnumWriter<enChannelSelectionType>,
        EnumReader<enChannelSelectionType>);
      AddParameter(paramChannelSelectionType);
      paramIncludePreviousDoses = new AlgorithmParameter<bool>("IncludePreviousDoses", false, BoolWriter, BoolReader);
      AddParameter(paramIncludePreviousDoses);
      paramMinActiveChannelsPerWell = new AlgorithmParameter<int>("MinActiveChannelsPerWell", 3, IntWriter, IntReader);
      AddParameter(paramMinActiveChannelsPerWell);
      paramOnlyActiveWells = new AlgorithmParameter<bool>("OnlyActiveWells", false, BoolWriter, BoolReader);
      AddParameter(paramOnlyActiveWells);
      paramSelectionForDose = new AlgorithmParameter<string>("SelectionForDose", DilutionSeries.ControlLabel,
        StringWriter, StringReader);
      AddParameter(paramSelectionForDose);
      paramAutoUpdateSelection = new AlgorithmParameter<bool>("AutoUpdateSelection", false, BoolWriter, BoolReader);
      AddParameter(paramAutoUpdateSelection);
      paramRunOnlyActiveChannelUpdate =
        new AlgorithmParameter<bool>("RunOnlyActiveChannelUpdate", false, BoolWriter, BoolReader);
      AddParameter(paramRunOnlyActiveChannelUpdate);
      paramSignalExponent = new AlgorithmParameter<int>("SignalExponent", -12, IntWriter, IntReader);
      AddParameter(paramSignalExponent);
    }

    #endregion
  }

  #endregion
}
