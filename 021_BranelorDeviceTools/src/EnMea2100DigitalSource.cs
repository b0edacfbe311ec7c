namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify which signal is routed to the DIGITAL_OUT connector of an MEA2100 system.
    /// </summary>
    public enum EnMea2100DigitalSource
    {
        /// <summary>
        /// The values are implied by position and shared with other device enums only up to
        /// Feedback, which has the value 36.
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
        DigitalPulse,        // Use a pulse output (800 microseconds interval, 200 microseconds width)

        Feedback,

        /// <summary>
        /// Six side band signals and six trigger states per headstage, which keeps this list
        /// shorter than the ME2100 one.
        /// </summary>
        HS1SideBand1,        // Signals on the headstage 1 side band
        HS1SideBand2,
        HS1SideBand3,
        HS1SideBand4,
        HS1SideBand5,
        HS1SideBand6,
        HS1Trigger1Status,   // Signals, routed to the digital inputs of headstage 1
        HS1Trigger2Status,
        HS1Trigger3Status,
        HS1Trigger4Status,
        HS1Trigger5Status,
        HS1Trigger6Status,

        HS2SideBand1,       // Signals on the headstage 2 side band
        HS2SideBand2,
        HS2SideBand3,
        HS2SideBand4,
        HS2SideBand5,
        HS2SideBand6,
        HS2Trigger1Status,  // Signals, routed to the digital inputs of the headstage 2
        HS2Trigger2Status,
        HS2Trigger3Status,
        HS2Trigger4Status,
        HS2Trigger5Status,
        HS2Trigger6Status,

        /// <summary>
        /// One has the value 61 here, so the same names map to different values across device
        /// families.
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
