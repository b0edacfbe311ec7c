namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify the modes for reference electrode subtraction as used with the MC Card and or the Experimenter.
    /// </summary>
    public enum EnMe2100ReferenceElectrodeMode
    {
        /// <summary>
        /// No subtraction.
        /// </summary>
        SubtractionOff,
        /// <summary>
        /// Subtracts the selected reference channel from all other data channels.
        /// </summary>
        SubtractFromAllOther,
        /// <summary>
        /// The selected reference channel is subtracted from all other data channels. The selected reference channel appears as already manipulated data.
        /// </summary>
        SubtractFromReferenceElectrodeOnly,
        /// <summary>
        /// All signals are subtracted by the selected reference channel.
        /// </summary>
        SubtractFromAll
    } // End enum EnMe2100ReferenceElectrodeMode
}
