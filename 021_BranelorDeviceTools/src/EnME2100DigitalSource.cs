namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify which signal is routed to the DIGITAL_OUT connector of an ME2100 device.
    /// </summary>
    public enum EnME2100DigitalSource
    {
        /// <summary>
        /// The numeric values are implied by position, so inserting or reordering members changes
        /// the codes of every later member.
        /// </summary>
        AuxIn1 = 0,
        AuxIn2,
        DigitalIn,           // Digital input on the DB-25
        DigitalIn1,          // Signals of the 32-bit digital input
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
        /// <summary>
        /// The pulse has an 800 microsecond period and a 200 microsecond width, so the signal is
        /// high 25 percent of the time.
        /// </summary>
        DigitalPulse,        // Use a pulse output (800 microseconds interval, 200 microseconds width)

        Feedback,

        /// <summary>
        /// There are twelve side band signals and twelve trigger states per SCU; the SCU2 block
        /// follows directly after SCU1.
        /// </summary>
        Scu1SideBand1,       // Signals on the SCU1 side band
        Scu1SideBand2,
        Scu1SideBand3,
        Scu1SideBand4,
        Scu1SideBand5,
        Scu1SideBand6,
        Scu1SideBand7,
        Scu1SideBand8,
        Scu1SideBand9,
        Scu1SideBand10,
        Scu1SideBand11,
        Scu1SideBand12,
        Scu1Trigger1Status,  // Signals, routed to the digital inputs of SCU1
        Scu1Trigger2Status,
        Scu1Trigger3Status,
        Scu1Trigger4Status,
        Scu1Trigger5Status,
        Scu1Trigger6Status,
        Scu1Trigger7Status,
        Scu1Trigger8Status,
        Scu1Trigger9Status,
        Scu1Trigger10Status,
        Scu1Trigger11Status,
        Scu1Trigger12Status,

        Scu2SideBand1,       // Signals on the SCU2 side band
        Scu2SideBand2,
        Scu2SideBand3,
        Scu2SideBand4,
        Scu2SideBand5,
        Scu2SideBand6,
        Scu2SideBand7,
        Scu2SideBand8,
        Scu2SideBand9,
        Scu2SideBand10,
        Scu2SideBand11,
        Scu2SideBand12,
        Scu2Trigger1Status,  // Signals, routed to the digital inputs of SCU2
        Scu2Trigger2Status,
        Scu2Trigger3Status,
        Scu2Trigger4Status,
        Scu2Trigger5Status,
        Scu2Trigger6Status,
        Scu2Trigger7Status,
        Scu2Trigger8Status,
        Scu2Trigger9Status,
        Scu2Trigger10Status,
        Scu2Trigger11Status,
        Scu2Trigger12Status,

        /// <summary>
        /// One and Zero come after the SCU blocks, so their values depend on the length of those
        /// blocks.
        /// </summary>
        One,                 // Outputs a constant '1' on all bits
        Zero,                // Outputs a constant '0' on all bits

        /// ************
        /// ** DEBUGGING
        /// ************
        DigitalOutStimulator,
        DigitalData,
        DeviceRunStatus
    }
}
