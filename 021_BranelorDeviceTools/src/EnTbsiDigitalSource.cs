namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify which signal is routed to the DIGITAL_OUT connector of an TBSi device.
    /// </summary>
    public enum EnTbsiDigitalSource
    {
        /// <summary>
        /// The explicit values keep the codes fixed if members are added or moved.
        /// </summary>
        AuxIn1 = 0,
        AuxIn2 = 1,
        DigitalIn = 2,           // Digital input on the DB-25
        DigitalIn1 = 3,          // Signals of the 32-bit digital input
        DigitalIn2 = 4,
        DigitalIn3 = 5,
        DigitalIn4 = 6,
        DigitalIn5 = 7,
        DigitalIn6 = 8,
        DigitalIn7 = 9,
        DigitalIn8 = 10,
        DigitalIn9 = 11,
        DigitalIn10 = 12,
        DigitalIn11 = 13,
        DigitalIn12 = 14,
        DigitalIn13 = 15,
        DigitalIn14 = 16,
        DigitalIn15 = 17,
        DigitalIn16 = 18,
        DigitalIn17 = 19,
        DigitalIn18 = 20,
        DigitalIn19 = 21,
        DigitalIn20 = 22,
        DigitalIn21 = 23,
        DigitalIn22 = 24,
        DigitalIn23 = 25,
        DigitalIn24 = 26,
        DigitalIn25 = 27,
        DigitalIn26 = 28,
        DigitalIn27 = 29,
        DigitalIn28 = 30,
        DigitalIn29 = 31,
        DigitalIn30 = 32,
        DigitalIn31 = 33,
        DigitalIn32 = 34,
        DigitalPulse = 35,        // Use a pulse output (800 microseconds interval, 200 microseconds width)

        Feedback = 36,

        /// <summary>
        /// Without headstage blocks, One directly follows Feedback.
        /// </summary>
        One = 37,                 // Outputs a constant '1' on all bits
        Zero = 38,                // Outputs a constant '0' on all bits

        /// ************
        /// ** DEBUGGING
        /// ************
        DigitalOutStimulator = 39,
        DigitalData = 40,
        DeviceRunStatus = 41
    }
}
