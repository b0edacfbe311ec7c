/*
 * Burst stimulation switch, pulse count per burst and the interval between bursts.
 */
namespace Branelor.Multiwell.Settings.Stimulator
{
    public interface IBurstStimulusDefinition
    {
        bool BurstStimulationOn { get; set; }
        int BurstPulseCount { get; set; }
        long InterBurstIntervalDuration { get; set; }
    }
}
