/*
 * Defines a settings panel that exposes its WinForms Control and raises item-activation events. It
 * can be enabled or disabled as a whole, and can show or hide its LED stimulation items.
 */
using System;
using System.Windows.Forms;

namespace Branelor.Multiwell.ScreenControls.Interfaces
{
    public interface ISettingsControls
    {
        Control Control { get; }

        event EventHandler<PanelItemActivateEventArgs> EvtItemActivate;

        void Enable(bool enable);

        void ShowLedStimItems(bool visible);

        void ApplyExperimentDefinition(Settings.ExperimentDefinitionSettings definition);
    }
}
