namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify which signal is routed to the DIGITAL_OUT connector of a W2100 system.
    /// </summary>
    public enum EnW2100DigitalSource
    {
        AuxIn1 = 0,
        AuxIn2,
        DigitalIn,       // Digital input on the DB-25
        DigitalIn1,      // Signals of the 32-bit digital input
        DigitalIn2,
        DigitalIn3,
        DigitalIn4,
        DigitalIn5,
        DigitalIn6,
        DigitalIn7,
        DigitalIn8,
        DigitalIn9,
        DigitalIn10,
        DigitalIn11,
        DigitalIn12,
        DigitalIn13,
        DigitalIn14,
        DigitalIn15,
        DigitalIn16,
        DigitalIn17,
        DigitalIn18,
        DigitalIn19,
        DigitalIn20,
        DigitalIn21,
        DigitalIn22,
        DigitalIn23,
        DigitalIn24,
        DigitalIn25,
        DigitalIn26,
        DigitalIn27,
        DigitalIn28,
        DigitalIn29,
        DigitalIn30,
        DigitalIn31,
        DigitalIn32,
        DigitalPulse,    // Use a pulse output (800 microseconds interval, 200 microseconds width)

        Feedback,

        /// <summary>
        /// Three stimulator control signals take the place where other families put their headstage
        /// blocks.
        /// </summary>
        Stimulator1,    // Stimulator control signals
        Stimulator2,
        Stimulator3,

        /// <summary>
        /// One has the value 40 here.
        /// </summary>
        One,            // Outputs a constant '1' on all bits
        Zero,           // Outputs a constant '0' on all bits

        /// ************
        /// ** DEBUGGING
        /// ************
        DigitalOutStimulator,
        DigitalData,
        DeviceRunStatus
    }
}
