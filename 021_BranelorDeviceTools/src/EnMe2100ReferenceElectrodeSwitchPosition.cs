namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify the positions for reference electrode subtraction as used with the MC Card and or the Experimenter.
    /// </summary>
    public enum EnMe2100ReferenceElectrodeSwitchPosition
    {
        /// <summary>
        /// Members are declared in steps of eight channels after Off, and their values are implied
        /// by position.
        /// </summary>
        Off,
        Ref8,
        Ref16,
        Ref24,
        Ref32
    } // End enum EnMe2100ReferenceElectrodeSwitchPosition
}
