namespace Branelor.DeviceTools
{
    /// <summary>
    /// Helper enum to specify which signal is routed to the DIGITAL_OUT connector of an MEA2100-256 device.
    /// </summary>
    public enum EnMea2100_256_DigitalSource
    {
        /// <summary>
        /// The values are implied by position; the blocks of eighteen entries push later members
        /// far past other families.
        /// </summary>
        AuxIn1 = 0,
        AuxIn2,
        DigitalIn,         // Digital input on the DB-25
        DigitalIn1,        // Signals of the 32-bit digital input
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
        DigitalPulse,      // Use a pulse output (800 microseconds interval, 200 microseconds width)

        /// <summary>
        /// The value 36 matches the other families, but everything after it differs.
        /// </summary>
        Feedback,          // [Only MEA2100-256]
        
        /// <summary>
        /// The marker sits on entry six, after which this device goes beyond the six-entry
        /// headstage blocks.
        /// </summary>
        HS1SideBand1,      // Signals on the headstage 1 side band
        HS1SideBand2,
        HS1SideBand3,
        HS1SideBand4,
        HS1SideBand5,
        HS1SideBand6,      // [Only MEA2100-256]
        HS1SideBand7,
        HS1SideBand8,
        HS1SideBand9,
        HS1SideBand10,
        HS1SideBand11,
        HS1SideBand12,
        HS1SideBand13,
        HS1SideBand14,
        HS1SideBand15,
        HS1SideBand16,
        HS1SideBand17,
        HS1SideBand18,

        HS1Trigger1Status, // Signals, routed to the digital inputs of headstage 1
        HS1Trigger2Status,
        HS1Trigger3Status,
        HS1Trigger4Status,
        HS1Trigger5Status,
        HS1Trigger6Status,  // [Only MEA2100-256]
        HS1Trigger7Status,
        HS1Trigger8Status,
        HS1Trigger9Status,
        HS1Trigger10Status,
        HS1Trigger11Status,
        HS1Trigger12Status,
        HS1Trigger13Status,
        HS1Trigger14Status,
        HS1Trigger15Status,
        HS1Trigger16Status,
        HS1Trigger17Status,
        HS1Trigger18Status,

        HS2SideBand1,     // Signals on the headstage 2 side band
        HS2SideBand2,
        HS2SideBand3,
        HS2SideBand4,
        HS2SideBand5,
        HS2SideBand6,     // [Only MEA2100-256]
        HS2SideBand7,
        HS2SideBand8,
        HS2SideBand9,
        HS2SideBand10,
        HS2SideBand11,
        HS2SideBand12,
        HS2SideBand13,
        HS2SideBand14,
        HS2SideBand15,
        HS2SideBand16,
        HS2SideBand17,
        HS2SideBand18,

        HS2Trigger1Status, // Signals, routed to the digital inputs of the headstage 2
        HS2Trigger2Status,
        HS2Trigger3Status,
        HS2Trigger4Status,
        HS2Trigger5Status,
        HS2Trigger6Status,  // [Only MEA2100-256]
        HS2Trigger7Status,
        HS2Trigger8Status,
        HS2Trigger9Status,
        HS2Trigger10Status,
        HS2Trigger11Status,
        HS2Trigger12Status,
        HS2Trigger13Status,
        HS2Trigger14Status,
        HS2Trigger15Status,
        HS2Trigger16Status,
        HS2Trigger17Status,
        HS2Trigger18Status,

        /// <summary>
        /// One has the value 109 here; conversions between device enums must go by name, not by
        /// number.
        /// </summary>
        One,              // Outputs a constant '1' on all bits
        Zero,             // Outputs a constant '0' on all bits

        /// ************
        /// ** DEBUGGING
        /// ************
        DigitalOutStimulator,
        DigitalData,
        DeviceRunStatus
    }
}
