/*
 * LED stimulation per well: the ActiveWells map from int keys to sets of ints, queries per well
 * and LED, enabled and disabled LEDs, and each LED's pulse definition.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.Stimulator
{
    public interface ILedStimulusDefinition
    {
        Dictionary<int, HashSet<int>> ActiveWells { get; }
        bool IsWellActive(int wellID);
        bool IsLedActiveForWell(int wellID, int led);
        IEnumerable<int> GetEnabledLeds();
        IEnumerable<int> GetDisabledLeds();
        ISingleLedPulse GetLedPulseDefinition(int led);
    }
}
