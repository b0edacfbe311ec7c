/*
 * Holds the outcome of mode selection: the chosen strategy, its tip count, a deferred script
 * generator, and flags that translate the mode into which pipette does which job.
 */
using System;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    public class PreparationMode
    {
        public enum enPreparationMode
        {
            MultiPipetteOnly,
            BothPipettes,
            SinglePipetteOnly,
        }

        public int NumTips
        {
            get;
        }

        public enPreparationMode Mode
        {
            get;
        }

        /// <summary>
        /// In BothPipettes both diluent flags are true, while serial dilution uses only the
        /// single-channel pipette. MultiPipetteOnly is the only mode that sets the multi-channel
        /// serial-dilution flag.
        /// </summary>
        public bool UseSingleChannelPipetteForDiluent
        {
            get
            {
                return Mode != enPreparationMode.MultiPipetteOnly;
            }
        }

        public bool UseMultiChannelPipetteForDiluent
        {
            get
            {
                return !(Mode == enPreparationMode.SinglePipetteOnly);
            }
        }

        public bool UseSingleChannelPipetteForSerialDilution
        {
            get
            {
                return Mode != enPreparationMode.MultiPipetteOnly;
            }
        }

        public bool UseMultiChannelPipetteForSerialDilution
        {
            get
            {
                return Mode == enPreparationMode.MultiPipetteOnly;
            }
        }

        /// <summary>
        /// The caller invokes this to build the script text; construction does not run it.
        /// </summary>
        public Func<string> SnippetGenerator
        {
            get;
        }

        public PreparationMode(enPreparationMode mode, int numTips, Func<string> generator)
        {
            Mode = mode;
            NumTips = numTips;
            SnippetGenerator = generator;
        }
    }
}
