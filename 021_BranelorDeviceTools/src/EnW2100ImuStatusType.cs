namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify if the inertial measurement unit is availabe
    /// </summary>
    // The number describe the bits set in 'ImuMask' (defined in the HEADSTAGE_DESCRIPTOR) which indicates the availibility.
    public enum EnW2100ImuStatusType
    {
        /// <summary>
        /// The values are bit flags, so Both is Gyroscop OR Accelerometer.
        /// </summary>
        None         = 0,
        Gyroscop     = 1,       // 0x01
        Accelerometer= 2,       // 0x02
        Both         = 3        // 0x03
    } // End enum EnW2100ImuStatusType
}
