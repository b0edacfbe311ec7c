/*
 * Defines the stimulator error kinds and run states used by stimulator code.
 */
using Branelor.Tools;

namespace VelvaVia
{
    public enum enStimulatorError
    {
        Unknown,
        ConnectionInterrupt,
        HardwareNotFound,
    }

    public enum enStimulatorState
    {
        Idle, Running, Disabled
    }

   
}
