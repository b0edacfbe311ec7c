using Branelor.Tools;
using System.Collections.Generic;
using GalmeNex;


namespace VelvaVia
{
    /// <summary>
    /// Electrical stimulator with two stimuli, each split into even and odd DAC electrode sets.
    /// </summary>
    public interface IStimulator : IBaseStimulator
    {
        StimulatorSettings Settings { get; }

        StimulusConfiguration LastStimulusConfiguration { get; }

        VelvaVia.enDeviceType DeviceType { get; }

        /// <summary>
        /// sets the stimulation electrodes (in both modes, RA and Train).
        /// set 0 to any of the DAC sets to not use it.
        /// </summary>
        ResultTuple SetStimulationElectrodes(List<int> electrodeIDsStimulus0EvenDACs, List<int> electrodeIDsStimulus0OddDACs, List<int> electrodeIDsStimulus1EvenDACs, List<int> electrodeIDsStimulus1OddDACs);

        #region PGA
        /// <summary>
        /// DownloadDACAmplificationFactors transfers the factors given by
        /// SetDACAmplificationFactors, which are keyed per DAC.
        /// </summary>
        ResultTuple DownloadDACAmplificationFactors();

        void SetDACAmplificationFactors(Dictionary<int, double> amplificationFactors);

        #endregion

        /// <summary>
        /// Checks whether a configuration fits device memory without downloading it.
        /// </summary>
        ResultTuple CheckConfigFitsMemory(StimulusConfiguration config);
    }
}
