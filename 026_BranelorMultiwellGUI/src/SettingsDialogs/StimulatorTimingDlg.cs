using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Stimulator;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Shows one <see cref="StimulationPhaseTimingDlg"/> per experiment phase of the stimulator
    /// timing; each edits its phase timing in place.
    /// </summary>
    public class StimulatorTimingDlg : UserControl
    {
        private readonly FlowLayoutPanel panelPhases = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true
        };

        public StimulatorTimingDlg()
        {
            Controls.Add(panelPhases);
        }

        public void Initialize(StimulatorTiming timing, ExperimentSettings experimentSettings, bool showOffPhase)
        {
            // Disposing a phase control also removes it from the panel.
            while (panelPhases.Controls.Count > 0)
                panelPhases.Controls[0].Dispose();
            foreach (StimulatorPhaseTiming phaseTiming in timing.PhaseTiming.Values)
                panelPhases.Controls.Add(new StimulationPhaseTimingDlg(phaseTiming, showOffPhase));
        }

        public void EnableControls(bool enable)
        {
            foreach (StimulationPhaseTimingDlg phaseDlg in panelPhases.Controls)
                phaseDlg.EnableControls(enable);
        }
    }
}
