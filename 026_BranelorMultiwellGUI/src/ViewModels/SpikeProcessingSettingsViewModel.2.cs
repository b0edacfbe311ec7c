using System;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// View model for the spike processing panel.
    /// </summary>
    public partial class SpikeProcessingSettingsViewModel : BaseRunnerSettingsViewModel
    {
    }
}
