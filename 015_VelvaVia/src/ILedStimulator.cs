/*
 * Extends the base stimulator contract with LED stimulator info, the last stimulus configuration
 * per integer key, LED selection per key, and firmware version retrieval.
 */
using GalmeNex;
using System.Collections.Generic;

namespace VelvaVia
{
    public interface ILedStimulator : IBaseStimulator
    {
        InfoLedStimulator StimulatorInfo { get; }

        Dictionary<int, StimulusConfiguration> LastStimulusConfiguration { get; }
        bool SetStimulationLeds(Dictionary<int, List<int>> stimulationElectrodes);

        void GetFirmwareVersions();

    }
}
