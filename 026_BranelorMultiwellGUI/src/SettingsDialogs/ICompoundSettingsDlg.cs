using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Wrapper interface for PartialCompoundSettingsDlg class.
    /// </summary>
    public interface ICompoundSettingsDlg
    {
        /// <summary>
        /// Returns the control which implements ICompondSettingsDlg.
        /// Used to add control to the form wich uses it.
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// Reads out the compound settings and fills the settings
        /// dialog with content.
        /// </summary>
        void ReadOut();

        /// <summary>
        /// Disables/enables all Controls defined in CompoundSettingsDlg.
        /// Needed because the behaviour is different according to the
        /// ID of the selected experiment.
        /// </summary>
        /// <param name="enable">Flag for enabling controls.</param>
        /// <param name="enableCompoundSelect">Flag for enabling selecting compounds.</param>
        void EnableControls(bool enable, bool enableCompoundSelect);

        /// <summary>
        /// Editing is finished, call remaining stuff.
        /// </summary>
        void Finish();
    }
}
