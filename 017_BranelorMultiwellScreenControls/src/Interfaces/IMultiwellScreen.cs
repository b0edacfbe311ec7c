/*
 * Defines what the main multiwell screen offers to the code that drives it. This covers error and
 * warning popups, most with matching close calls, plus pipetting and liquid-handler dialogs and
 * modal file and message boxes. It also covers save-path access, preferred-device queries and
 * per-item status text. The file also declares enStatusItem and enCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Settings;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls.Interfaces
{
	public interface IMultiwellScreen
    {
        bool IsHandleCreated { get; }
        void ShowErrorPopup (string message);
        /// <summary>
        /// Read-only flags the screen reports to its caller; nothing here sets them.
        /// </summary>
        bool DisableScanner { get; }
        bool IsExperimentInitialized { get; }

        void SetResultsExportEnabledState(bool state);

        void ShowModifiedSettingsDialog();

        /// <summary>
        /// The item picks which status slot receives the text.
        /// </summary>
        void SetStatusString(enStatusItem item, string text);

        void EnableSettingsIcons(bool enable);

        void StartReportGeneration();

        void ShowUsbVendorWarningDialog(string usbVendor);
        void ShowUsbSpeedWarningDialog(string usbSpeed);
        void CloseUsbWarningDialog();
        /// <summary>
        /// The powerDown flag is passed through to the dialog.
        /// </summary>
        void ShowUnidentifiedPlateDialog(bool powerDown);
        void CloseUnidentifiedPlateDialog();
        void ShowRecorderErrorDialog (string errorMsg);
        void CloseRecorderErrorDialog ();

        /// <summary>
        /// Construction takes the plate, settings and whether a liquid handler is used. The later
        /// show call only supplies the dose index and the wells available for it.
        /// </summary>
        void ConstructPipetDialog(InfoPlate plate, ExperimentSettings settings, bool useLiquidHandler);
        void FinishPipetDialog();
        void ShowPipetDialog(int currentDoseIndex, List<int> availableWells);
        void ShowLiquidHandlerDialog(IPipetControl pipetControl, string doseLabel);

        void CloseLiquidHandlerDialog();

		/// <summary>
		/// Returns the DialogResult of the shown dialog, so the caller can tell confirmation from
		/// cancel.
		/// </summary>
		DialogResult ShowFileDialogModal(FileDialog dlg);
		DialogResult ShowMessageBox(string message,
									string caption,
									MessageBoxButtons buttons,
									MessageBoxIcon icon);

		string GetSavePath();
		void SetSavePath(string path);
		(bool ok, string filePath, string directory) GetReplayerFileName();

        void UpdateLedItemsVisibility();
        void UpdateLiquidHandlerItemsVisibility();

		InfoHeadstage GetPreferredMultiwellDevice();
        string GetPreferredLedDevice ();
        string GetPreferredPipetDevice();

        /// <summary>
        /// The upgradeFirmware callback is optional and defaults to null. The async flag defaults
        /// to true.
        /// </summary>
        void ShowDeviceSelection (DeviceControl deviceControl, Func<InfoHeadstage, bool> upgradeFirmware = null, bool async = true);

        void ShowScanIncub8DevicesDlg ();
        void ShowTriggerWarningDlg ();
	}


    /// <summary>
    /// Status slots addressed by SetStatusString.
    /// </summary>
    public enum enStatusItem
    {
        MultiwellSystem,
        DataSource,
        Stimulation,
        Recorder,
        LedStimulation,
        LiquidHandler
    }


    /// <summary>
    /// Command kinds the screen controls can request.
    /// </summary>
    public enum enCommand
    {
        ExperimentStartStop,
        ExplorerStartStop,
        StimulationStartStop,
        SkipCurrentExperimentPhase,
        PlateInsertEject,
        HeadstagePower,
        RemoveInsertIncubatorPlate,
        OpenFile,
        SaveResults,
        LedStimulationStartStop,
        MeaXpress
    }
}
