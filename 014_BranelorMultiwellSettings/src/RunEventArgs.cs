using System;
using Branelor.Multiwell.Utilities;

// ReSharper disable once CheckNamespace
namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Carries one processing command for one analysis instrument.
    /// </summary>
    public class RunEventArgs : EventArgs
    {
        /// <param name="instrument">Which analysis algorithm should be triggered</param>
        /// <param name="command">processing command</param>
        public RunEventArgs(enAnalysisInstrument instrument, BaseAnalysisSettingsHandler.enAnalysisState command)
        {
            this.Instrument = instrument;
            this.Command = command;
            // Without an explicit choice, the command applies to the modified wells only.
            OnlyModifiedWells = true;
        }

        /// <param name="instrument">Which analysis algorithm should be triggered</param>
        /// <param name="command">processing command</param>
        /// <param name="onlyModifiedWells">specify PlatePositions or not</param>
        public RunEventArgs(enAnalysisInstrument instrument, BaseAnalysisSettingsHandler.enAnalysisState command, bool onlyModifiedWells)
        {
            this.Instrument = instrument;
            this.Command = command;
            OnlyModifiedWells = onlyModifiedWells;
        }

        /// <summary>
        /// Returns the analysis algorithm type to which the event is relevant
        /// </summary>
        public enAnalysisInstrument Instrument { get; }

        /// <summary>
        /// Returns the analysis processing command that should be forwarded to the corresponding Runner
        /// </summary>
        public BaseAnalysisSettingsHandler.enAnalysisState Command { get; }

        /// <summary>
        /// Returns the if the processing command should be only applied to selected wells or to all enabled wells
        /// </summary>
        public bool OnlyModifiedWells { get; }

    }
}
