/*
 * Read-only pulse values for one LED: amplitude, duration, pause and enabled state.
 */
namespace Branelor.Multiwell.Settings.Stimulator
{
    public interface ISingleLedPulse
    {
        long Amplitude { get; }
        long Duration { get; }
        long Pause { get; }
        bool Enabled { get; }
        int Led { get; }
    }
}
