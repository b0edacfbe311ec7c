namespace Branelor.Multiwell.GUI
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Base of the button panels of both programs: holds the panel's items by id, lays out an item
    /// with its texts per state and hands its clicks to OnPanelControlItemEvtClick.
    /// </summary>
    public class PanelControls : UserControl
    {
        public enum enPanelControlItem
        {
            Analyzer, ClearItem, Compounds, DataSource, Definitions, EjectPlate, ElectricalStim, ExperimentStartStop,
            ExperimentalFlow, ExploreStartStop, HeadstagePower, ImportFile, InsertPlateAndReset, LabBook, LedLib,
            LedStimulation, LightStimulator, MEAXpress, MeaXpress, NetworkSubsystem, OpenFile, OpenFileButton,
            OptoStimulatorStartStop, PlateInsertEject, PlateLocationAutomatic, PowerUpDown, Recorder,
            RemoveInsertIncubatorPlate, Report, SaveData, SaveResults, SettingsAnalyzer, SettingsCompounds,
            SettingsDataSource, SettingsExperimentFlow, SettingsLabbook, SettingsLedStimulator, SettingsRecorder,
            SettingsReport, SettingsStimulator, StartMeasurement, StartStopRecording, Stimulate1, Stimulate2, Stimulator,
            StimulatorStartStop, SystemSettings, TestInterface, btnAnalyzeOf, btnClearOf, btnImportOf, btnSaveOf
        }

        protected readonly Dictionary<enPanelControlItem, IPanelControlItem> controlItems = new Dictionary<enPanelControlItem, IPanelControlItem>();

        protected int minimumWidth;

        private readonly Size itemImageSize;

        public PanelControls(Size itemImageSize)
        {
            this.itemImageSize = itemImageSize;
        }

        /// <summary>
        /// The texts go to the states in the order Disabled, Enabled, EnabledMouseOver, Running,
        /// RunningMouseOver.
        /// </summary>
        protected void SetControlButtonLayout(IPanelControlItem item, params string[] texts)
        {
            PanelControlItem.enGUIItemState[] order =
            {
                PanelControlItem.enGUIItemState.Disabled, PanelControlItem.enGUIItemState.Enabled,
                PanelControlItem.enGUIItemState.EnabledMouseOver, PanelControlItem.enGUIItemState.Running,
                PanelControlItem.enGUIItemState.RunningMouseOver
            };
            for (int i = 0; i < texts.Length && i < order.Length; i++)
            {
                // The mouse-over states keep the white text that the item gives them.
                item.CustomizeItemStateText(order[i], texts[i], i % 2 == 0 && i > 0 ? Color.White : Color.Black);
            }
            item.SetLayout(0, itemImageSize, 10);
            item.EvtMouseClick += OnPanelControlItemEvtClick;
        }

        protected virtual void OnPanelControlItemEvtClick(object sender, PanelControlItem.MouseClickEventArgs e)
        {
        }
    }
}
