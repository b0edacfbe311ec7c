namespace Branelor.DeviceTools
{
    /// <summary>
    /// Settings and state of a single W2100 IMU; the sample rate actually used may differ from the
    /// desired one.
    /// </summary>
    public class W2100ImuInfo
    {
        /// <summary>
        /// Hard-wired resolution (ADC bits) of the W2100 IMU (for gyroscope and acceleration).
        /// </summary>
        public int ADCBits
        {
            // A fixed value that does not depend on the unit or the range.
            get { return 16; }
        }

        /// <summary>
        /// Serial number of the W2100 IMU.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// State if the W2100 IMU is available
        /// </summary>
        public EnW2100ImuStatusType ImuStatus { get; set; }

        /// <summary>
        /// Timeslot allocated for the W2100 IMU.
        /// </summary>
        public int TimeslotNumber { get; set; }

        /// <summary>
        /// Sample rate (in Hertz) desired for the W2100 IMU.
        /// </summary>
        public int DesiredSampleRate { get; set; }

        /// <summary>
        /// Sample rate (in Hertz) actually used by the W2100 IMU.
        /// </summary>
        public int CurrentSampleRate { get; set; }

        /// <summary>
        /// Technical range (in milli G).
        /// </summary>
        public int AccelerationRangeInMilliG { get; set; }

        /// <summary>
        /// Technical range (in degree per second).
        /// </summary>
        public int GyroscopeRangeInDegreesPerSecond { get; set; }
    }
}
