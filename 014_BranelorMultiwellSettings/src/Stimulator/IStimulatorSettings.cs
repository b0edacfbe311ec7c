/*
 * Exposes stimulator timing and the total duration of the stimulation pattern.
 */
namespace Branelor.Multiwell.Settings.Stimulator
{
    public interface IStimulatorSettings
    {
        StimulatorTiming Timing { get; }
        long GetPatternDuration();
    }
}
