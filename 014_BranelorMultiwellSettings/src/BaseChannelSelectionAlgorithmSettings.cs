/*
 * Abstract base for channel-selection algorithm settings that only forwards the ID to
 * BaseAlgorithmSettings.
 */
using Branelor.InstrumentBase;
using Branelor.Multiwell.Utilities;
using GalmeNex;
namespace Branelor.Multiwell.Settings
{
    public abstract class BaseChannelSelectionAlgorithmSettings : BaseAlgorithmSettings
    {
        protected BaseChannelSelectionAlgorithmSettings(int id) : base(id) { }
    }
}
