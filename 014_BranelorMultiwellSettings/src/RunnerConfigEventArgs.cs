/*
 * Event data pairing an analysis instrument with a list of runner configurations; both are set
 * once in the constructor and are read-only afterwards.
 */
using System;
using Branelor.Multiwell.Settings;

// ReSharper disable once CheckNamespace
namespace Branelor.Multiwell.Settings
{
    public class RunnerConfigEventArgs : EventArgs
    {
        public BaseRunnerConfigList RunnerConfigs { get; }
        public enAnalysisInstrument Instrument { get; }

        public RunnerConfigEventArgs(enAnalysisInstrument instrument, BaseRunnerConfigList runnerConfigs)
        {
            RunnerConfigs = runnerConfigs;
            Instrument = instrument;
        }
    }
}
