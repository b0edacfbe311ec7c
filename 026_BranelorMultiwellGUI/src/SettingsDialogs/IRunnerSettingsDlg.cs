using System;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Interface for all the mixed up stuff in RunnerSettingsDlg
    /// which has nothing to do the ProtocolSettingsDlg.
    /// </summary>
    public interface IRunnerSettingsDlg : IDisposable
    {
        /// <summary>
        /// Lets the host enable or disable the whole dialog and dock it in a container without
        /// knowing the concrete control type.
        /// </summary>
        bool Enabled { get; set; }

        DockStyle Dock { get; set; }

        Control Control { get; }
        
        /// <summary>
        /// Commits values still being typed into numeric fields so they are not lost when settings
        /// are read.
        /// </summary>
        void ProcessPendingNumericUpDownChanges();
    }
}
