/*
 * Edits a LabBook settings object in a tabbed user control and, when Settings.IsSysavik is true,
 * checks headstage and plate IDs either through a code scanner or by a manual Validate button. The
 * constructor fills the controls through Populate, and ReadOut later writes them back into the
 * same Settings object. On the scanner path, buttonScan_Click leads to ConnectToScanner or
 * DisconnectFromScanner, which run the scanner calls on worker threads. The results come back
 * through scanner events, whose handlers set the validHeadstageScanned and validPlateScanned flags
 * and the checkmark and alert icons. UI helpers marshal through Invoke when InvokeRequired, and
 * the owner calls OnFormClosed to detach the scanner handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class LabBookSettingsDlg : UserControl
    {
        /// <summary>
        /// Populate reads the fields of this object and ReadOut assigns them back, so edits land on
        /// the instance the caller passed in.
        /// </summary>
        public Settings.LabBook Settings { get; }
        /// <summary>
        /// Null when the constructor received no scanner; Populate and the checkbox handler then
        /// show the Validate button and hide buttonScan.
        /// </summary>
        public ICodeScannerControl CodeScanner { get; }
        /// <summary>
        /// Last value given to EnableControls. The plate handler reads it to choose between
        /// comparing against the stored plate ID (false) and accepting a new one (true), and the
        /// checkbox handler passes it back into EnableControls.
        /// </summary>
        private bool ControlsEnabled { get; set; }
        /// <summary>
        /// Set by a headstage scan or by Validate. A plate scan is accepted only while it is true,
        /// it picks the "Scanning Plate..." or "Scanning Headstage..." text, and it is cleared
        /// after an accepted plate scan, so the next cycle starts with the headstage again.
        /// </summary>
        private bool validHeadstageScanned;
        /// <summary>
        /// Together with validHeadstageScanned, decides in ReadOut whether a manually validated
        /// plate ID is stored while the scanner is disabled.
        /// </summary>
        private bool validPlateScanned;
        /// <summary>
        /// Starts from the constructor argument and afterwards follows checkBoxDisableScanner; it
        /// selects scan or validate mode and whether ReadOut stores the IDs unconditionally.
        /// </summary>
        private bool disableScanner;
        /// <summary>
        /// True only while Populate runs, because setting CheckState there raises CheckedChanged
        /// and the handler must not treat that as a user toggle.
        /// </summary>
        private bool inPopulate;
        private readonly ToolTip toolTipCellCultureAge;
        /// <summary>
        /// Kept from the last EnableControls call so the checkbox handler can reapply the same
        /// read-only state after switching modes.
        /// </summary>
        private DataSourceSettings.enDataSource experimentType;

        #region Constructor/Populate

        /// <summary>
        /// The scanner is optional. Without one, Populate shows only manual validation for
        /// sysavikd plates. The handlers are subscribed before Populate runs.
        /// </summary>
        public LabBookSettingsDlg(Settings.LabBook set, bool disableScanner, ICodeScannerControl scanner = null)
        {
            toolTipCellCultureAge = new ToolTip();
            // Assigned before Populate runs, because Populate reads it to choose between the scan
            // and validate buttons.
            this.disableScanner = disableScanner;
            InitializeComponent();
            // Must be set before Populate, which reads every field from it.
            Settings = set;
            if (scanner != null)
            {
                CodeScanner = scanner;
                // The handlers are attached before any scanning starts, so connect results and
                // timer changes reach this control.
                CodeScanner.EvtDisConnectScanner += CodeScannerOnEvtDisConnectScanner;
                CodeScanner.EvtDisconnectTimerChanged += CodeScannerOnEvtDisconnectTimerChanged;
                // Starts scanning for scanners only if the scanner is initialized and not already
                // scanning, so a scan that is already running is not started again.
                if (CodeScanner.IsInitialized && !CodeScanner.IsScanning)
                {
                    CodeScanner.StartScanningForScanners();
                }
            }
            Populate();
        }

        private void Populate()
        {
            // Setting checkBoxDisableScanner.CheckState below raises CheckedChanged; this flag
            // makes the handler return at once instead of clearing textBoxPlateID and calling
            // EnableControls.
            inPopulate = true;
            // Non-sysavikd plates show neither scan nor validate controls, and the disable box is
            // kept checked while hidden.
            if (Settings.IsSysavik)
            {
                // Without a scanner, or with the scanner disabled, the manual Validate button
                // replaces the Scan button, and the checkbox is checked to match that mode.
                if (CodeScanner == null || disableScanner)
                {
                    buttonScan.Visible = false;
                    buttonScan.Enabled = false;
                    buttonValidate.Visible = true;
                    buttonValidate.Enabled = true;
                    checkBoxDisableScanner.CheckState = CheckState.Checked;
                }
                else
                {
                    buttonScan.Visible = true;
                    buttonScan.Enabled = true;
                    buttonValidate.Visible = false;
                    buttonValidate.Enabled = false;
                    checkBoxDisableScanner.CheckState = CheckState.Unchecked;
                }
            }
            else
            {
                buttonScan.Visible = false;
                buttonScan.Enabled = false;
                buttonValidate.Visible = false;
                buttonValidate.Enabled = false;
                checkBoxDisableScanner.Visible = false;
                checkBoxDisableScanner.Enabled = false;
                checkBoxDisableScanner.CheckState = CheckState.Checked;
            }
            textBoxStudyID.Text = Settings.StudyID;
            textBoxStudyName.Text = Settings.StudyName;
            // textBoxHeadStageId is read-only, so in manual mode the headstage ID shown is always
            // the stored one.
            textBoxHeadStageId.Text = Settings.HeadStageID;
            textBoxPlateID.Text = Settings.PlateID;
            checkBoxIsRequired.Checked = Settings.IsRequired;
            textBoxExperimentID.Text = Settings.ExperimentID;
            textBoxCellLineID.Text = Settings.CellLineID;
            textBoxCellLineName.Text = Settings.CellLineName;
            // A CellCultureAge of 0 or less shows an empty box instead of the formatted string;
            // for example, an age of 0 gives "".
            textBoxCellCultureAge.Text = Settings.CellCultureAge > 0 ? Settings.CellCultureAgeString : "";
            textBoxDilutionMedium.Text = Settings.DilutionMedium;
            textBoxInstitution.Text = Settings.Institution;
            textBoxDirector.Text = Settings.Director;
            textBoxLab.Text = Settings.Lab;
            textBoxScientist.Text = Settings.Scientist;
            textBoxOperator.Text = Settings.Operator;
            richTextBoxNotes.Text = Settings.Notes;
            inPopulate = false;
        }

        private void LabBookSettingsDlg_Load(object sender, EventArgs e)
        {
            toolTipCellCultureAge.SetToolTip(textBoxCellCultureAge, @"Format: wdh (w=weeks; d=days; h=hours), e.g. 2w 3d 5h");
            // Aligns the left edge of the scan button with the plate ID box; the button shares a
            // spot with buttonValidate, and only one of the two is visible at a time.
            FixCodeScannerElementsAlignments();
        }

        private void FixCodeScannerElementsAlignments()
        {
            // Same marshalling pattern as the other UI helpers: when InvokeRequired is true, the
            // change runs on the control's thread; otherwise it is applied directly.
            if (buttonScan.InvokeRequired)
            {
                buttonScan.Invoke(new MethodInvoker(() =>
                {
// ReSharper disable once AccessToModifiedClosure
                    buttonScan.Left = textBoxPlateID.Left;
                }));
            }
            else
            {
                buttonScan.Left = textBoxPlateID.Left;
            }
        }


        /// <summary>
        /// Sets every editable field to ReadOnly = !enable. The plate ID box is the exception: with
        /// the scanner disabled it follows enable, and with the scanner in use it is also read-only
        /// for ReplayFile. For example, enable=true with ReplayFile and the scanner on gives
        /// ReadOnly=true. The headstage box is always read-only. Exactly one of buttonScan and
        /// buttonValidate can be enabled, depending on disableScanner.
        /// </summary>
        public void EnableControls(bool enable, DataSourceSettings.enDataSource experimentType)
        {
            this.experimentType = experimentType;
            ControlsEnabled = enable;
            textBoxCellCultureAge.ReadOnly = !enable;
            textBoxCellLineID.ReadOnly = !enable;
            textBoxCellLineName.ReadOnly = !enable;
            textBoxDilutionMedium.ReadOnly = !enable;
            textBoxDirector.ReadOnly = !enable;
            textBoxExperimentID.ReadOnly = !enable;
            textBoxInstitution.ReadOnly = !enable;
            textBoxLab.ReadOnly = !enable;
            textBoxOperator.ReadOnly = !enable;
            textBoxPlateID.ReadOnly = disableScanner ? !enable : experimentType == DataSourceSettings.enDataSource.ReplayFile ||
                                                      !enable;
            textBoxScientist.ReadOnly = !enable;
            textBoxStudyID.ReadOnly = !enable;
            textBoxStudyName.ReadOnly = !enable;
            textBoxHeadStageId.ReadOnly = true;
            checkBoxIsRequired.Enabled = enable;
            buttonScan.Enabled = !disableScanner & enable;
            buttonValidate.Enabled = disableScanner & enable;
        }

        #endregion

        #region Scanner

        /// <summary>
        /// Connects only if the selected MAC address is non-empty and listed as available;
        /// otherwise it resets the button text and opens the selection dialog. When the address is
        /// listed, it restarts the scan, waits for the address to reappear and connects on a worker
        /// thread. The outcome then arrives through CodeScannerOnEvtDisConnectScanner.
        /// </summary>
        private void ConnectToScanner()
        {
            bool availableMacAddress;
            // The current address and the available list are read together under the scanner's
            // LockObject, the same lock the polling loop below takes.
            lock (CodeScanner.LockObject)
            {
                availableMacAddress = !string.IsNullOrEmpty(CodeScanner.GetCurrentMacAddress()) && CodeScanner.AvailableMacAddresses.Contains(CodeScanner.GetCurrentMacAddress());
            }
            if (availableMacAddress)
            {
                ResultTuple resultStart = CodeScanner.StartScanningForScanners();
                if (!resultStart.IsOK())
                {
                    MessageBox.Show(
                        "Starting the scan for scanners failed with error message:\n" + resultStart.Message +
                        "\nPlease check if a bluetooth adapter is connected and working.", @"Scanning for scanners failed",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
                SetCustomButtonScanText("Connecting...");
                int i;
                // Polls up to 100 times with a 10 ms sleep, which blocks the calling thread for up
                // to about one second while the scan refreshes the available list.
                for (i = 0; i < 100; i++)
                {
                    Thread.Sleep(10);
                    lock (CodeScanner.LockObject)
                    {
                        availableMacAddress = CodeScanner.AvailableMacAddresses.Contains(
                            CodeScanner.GetCurrentMacAddress());
                    }
                    if (availableMacAddress)
                    {
                        break;
                    }
                }
                // i is below 100 only when the loop ended by break, meaning the address was found;
                // after all 100 tries without it, i is exactly 100.
                if (i < 100)
                {
                    // Connecting runs on its own thread, so this method returns before the
                    // connection is made; the button text stays "Connecting..." until the event
                    // handler calls UpdateButtonScanText.
                    Thread t = new Thread(CodeScanner.ConnectToScanner);
                    t.Start();
                }
                else
                {
                    MessageBox.Show("Originally selected device is no longer available.\nIt may be connected to another instance or switched off.");
                    UpdateButtonScanText(false);
                    OpenSelectScannerDlg();
                }
            }
            else
            {
                UpdateButtonScanText(false);
                OpenSelectScannerDlg();
            }
        }

        /// <summary>
        /// Disconnecting runs on a worker thread. On success, the EvtDisConnectScanner handler
        /// detaches OnEvtScannerDataReceived.
        /// </summary>
        private void DisconnectFromScanner()
        {
            SetCustomButtonScanText("Disconnecting...");
            Thread t = new Thread(CodeScanner.DisconnectFromScanner);
            t.Start();
        }

        private void CodeScannerOnEvtDisconnectTimerChanged(object sender, DisconnectTimerChangedEventArgs e)
        {
            // When the scanner reports that its disconnect timer has stopped, the button goes back
            // to the idle text.
            if (e.TimerEnabled == false)
            {
                UpdateButtonScanText(false);
            }
        }

        /// <summary>
        /// On a successful connect, attaches the data handler unless an existing subscriber's name
        /// already contains this class name; the check is by class name, not by instance, and it
        /// keeps reconnects from adding a second subscription. On a successful disconnect, the data
        /// handler is removed.
        /// </summary>
        private void CodeScannerOnEvtDisConnectScanner(object sender, DisConnectedScannerEventArgs e)
        {
            ResultTuple result;
            switch (e.DisOrConnect)
            {
                case enDisOrConnect.Connect:
                    if (e.Result.IsOK())
                    {
                        List<string> invocationList = CodeScanner.GetEvtScannerDataReceivedInvocationList();
                        string className = GetType().Name;
                        if (invocationList.All(s => !s.Contains(className)))
                        {
                            CodeScanner.EvtScannerDataReceived += OnEvtScannerDataReceived;
                        }
                    }
                    // The button shows a scanning text only if the connect succeeded; otherwise it
                    // returns to idle before the error prompt below.
                    UpdateButtonScanText(e.Result.IsOK());
                    result = e.Result;
                    break;
                case enDisOrConnect.Disconnect:
                    if (e.Result.IsOK())
                    {
                        CodeScanner.EvtScannerDataReceived -= OnEvtScannerDataReceived;
                    }
                    result = e.Result;
                    break;
                case enDisOrConnect.Undefined:
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (!result.IsOK())
            {
                // This exact message text, when compared, sends the user straight to the selection
                // dialog without a prompt; any other failure asks Yes/No/Cancel.
                if (result.Message == @"Select a valid mac address before attempting to scan.")
                {
                    OpenSelectScannerDlg();
                    return;
                }
                DialogResult answer = MessageBox.Show("Error while (dis-)connecting to scanner:\n" + result.Message +
                    "\nWould you like to rescan for available scanners and select an available one?", @"Error",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error);
                // A YesNoCancel box can return only Yes, No or Cancel, so the remaining cases
                // throw.
                switch (answer)
                {
                    case DialogResult.Cancel:
                    case DialogResult.No:
                        break;
                    case DialogResult.Yes:
                        OpenSelectScannerDlg();
                        break;
                    case DialogResult.None:
                    case DialogResult.OK:
                    case DialogResult.Abort:
                    case DialogResult.Retry:
                    case DialogResult.Ignore:
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// If the scanner is not initialized, the user can retry initialization; execution
        /// continues only if Initialize succeeds. After that, the click toggles the connection:
        /// when scanning and connected it disconnects, when scanning and not connected it connects,
        /// and when not scanning it opens the selection dialog.
        /// </summary>
        private void buttonScan_Click(object sender, EventArgs e)
        {
            if (!CodeScanner.IsInitialized)
            {
                DialogResult answer = MessageBox.Show("Would you like to retry initializing the Codescanner?\nA bluetooth adapter is necessary for this to succeed.", @"Initialize Codescanner?",
                    MessageBoxButtons.RetryCancel, MessageBoxIcon.Question);

                switch (answer)
                {
                    case DialogResult.Retry:
                        ResultTuple resultInit = CodeScanner.Initialize();
                        if (!resultInit.IsOK())
                        {
                            MessageBox.Show("Initializing failed:\n" + resultInit.Message, @"Init failed",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return;
                        }
                        break;
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.Abort:
                    case DialogResult.Ignore:
                    case DialogResult.None:
                    case DialogResult.No:
                    case DialogResult.OK:
                    case DialogResult.Yes:
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // If we are scanning
            if (CodeScanner.IsScanning)
            {
                // and connected, then disconnect
                if (CodeScanner.IsCurrentlyConnectedToScanner())
                {
                    DisconnectFromScanner();
                }
                // else connect.
                else
                {
                    ConnectToScanner();
                }
            }
            // not scanning
            else
            {
                OpenSelectScannerDlg();
            }
        }

        private void buttonValidate_Click(object sender, EventArgs e)
        {
            // The headstage box is read-only and filled from Settings, so this compares the shown
            // ID with the stored one.
            validHeadstageScanned = textBoxHeadStageId.Text == Settings.HeadStageID;
            InValidHeadstageCodeScanned(validHeadstageScanned);
            // The plate text must pass the regex without a prefix, and its number before the first
            // '-' must equal Settings.PlateType; for example, "24-0051" with a PlateType of 24 is
            // valid if the regex accepts it.
            validPlateScanned = CheckPlateTypeIdWithoutPrefix(textBoxPlateID.Text);
            InValidPlateCodeScanned(validPlateScanned);
        }

        private void OpenSelectScannerDlg()
        {
            // Both handlers are detached while the modal dialog runs, so events the dialog
            // triggers do not reach this control. They are attached again after ShowDialog
            // returns, leaving one subscription each.
            CodeScanner.EvtDisConnectScanner -= CodeScannerOnEvtDisConnectScanner;
            CodeScanner.EvtDisconnectTimerChanged -= CodeScannerOnEvtDisconnectTimerChanged;
            SelectScannerDlg d = new SelectScannerDlg(CodeScanner);
            d.ShowDialog();
            CodeScanner.EvtDisConnectScanner += CodeScannerOnEvtDisConnectScanner;
            CodeScanner.EvtDisconnectTimerChanged += CodeScannerOnEvtDisconnectTimerChanged;
        }

        /// <summary>
        /// With scanning true, the text names the next code expected: the plate once a valid
        /// headstage is scanned, otherwise the headstage. With scanning false, the text is the idle
        /// label.
        /// </summary>
        private void UpdateButtonScanText(bool scanning)
        {
            if (buttonScan.InvokeRequired)
            {
                buttonScan.Invoke(new MethodInvoker(() =>
                {
// ReSharper disable once AccessToModifiedClosure
                    if (scanning)
                    {
                        buttonScan.Text = validHeadstageScanned ? @"Scanning Plate..." : @"Scanning Headstage...";
                    }
                    else
                    {
                        buttonScan.Text = @"Scan Headstage/Plate";
                    }
                }));
            }
            else
            {
                if (scanning)
                {
                    buttonScan.Text = validHeadstageScanned ? @"Scanning Plate..." : @"Scanning Headstage...";
                }
                else
                {
                    buttonScan.Text = @"Scan Headstage/Plate";
                }
            }
        }

        /// <summary>
        /// Used for transient states such as "Connecting..." and "Disconnecting..."; callers may
        /// run off the UI thread, so the text is marshalled.
        /// </summary>
        private void SetCustomButtonScanText(string text)
        {
            if (buttonScan.InvokeRequired)
            {
                buttonScan.Invoke(new MethodInvoker(() =>
                {
// ReSharper disable once AccessToModifiedClosure
                    buttonScan.Text = text;
                }));
            }
            else
            {
                buttonScan.Text = text;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only headstage and plate scans change state; invalid and undefined scans are just shown. Unknown
        /// types throw.
        /// </summary>
        private void OnEvtScannerDataReceived(object sender, ScannerDataEventArgs e)
        {
            switch (e.DataType)
            {
                case enScannerDataType.Invalid:
                case enScannerDataType.Undefined:
                    MessageBox.Show($"{e.DataType} scan:\n{e.Data}", $@"{e.DataType} Data", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    break;
                case enScannerDataType.HeadStageId:
                    OnEvtHeadstageDataReceived(e);
                    break;
                case enScannerDataType.PlateId:
                    OnEvtPlateDataReceived(e);
                    break;
                // Test scans only show a message and leave both validity flags unchanged.
                case enScannerDataType.Test:
                    OnEvtTestDataReceived();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnEvtHeadstageDataReceived(ScannerDataEventArgs e)
        {
            // If the payload is not ScannerDataHeadstage, the previous flag value stays and the
            // icons and button text are refreshed from it.
            if (e.Payload is ScannerDataHeadstage scannedHeadstage)
            {
                validHeadstageScanned = scannedHeadstage.HeadstageSerialNumber == Settings.HeadStageID;
            }
            InValidHeadstageCodeScanned(validHeadstageScanned);
            // After a valid headstage, the button text switches to "Scanning Plate...".
            UpdateButtonScanText(true);
        }

        private void OnEvtPlateDataReceived(ScannerDataEventArgs e)
        {
            // Plate events whose payload is not ScannerDataPlate are ignored entirely.
            if (e.Payload is ScannerDataPlate scannedPlate)
            {
                bool disconnect = false;
                // Only accept a plate scan after a valid headstage scan.
                if (validHeadstageScanned)
                {
                    // don't scan in plate!
                    if (!ControlsEnabled) // READ ONLY
                    {
                        // scanned the same plate id
                        if (scannedPlate.PlateTypeID + "-" + scannedPlate.PlateSerialNumber == Settings.PlateID)
                        {
                            MessageBox.Show(@"Successfully received Plate code in LabBook.", @"Valid Code",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                            disconnect = true;
                            InValidPlateCodeScanned(true);
                            validPlateScanned = true;
                        }
                        else
                        {
                            MessageBox.Show("Successfully received Plate code in LabBook.\nIt's not the same Plate...", @"Valid Code", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            InValidPlateCodeScanned(false);
                            validPlateScanned = false;
                        }
                    }
                    // try scanning plate new
                    else
                    {
                        // Plate codes start with the prefix MWP or MWC
                        string prefix;
                        // The prefix comes from the raw e.Data, while the type and serial come
                        // from the parsed payload; for example, raw data starting with "MWP" plus
                        // type 24 and serial 0051 is checked as "MWP24-0051", and the box shows
                        // "24-0051".
                        if (e.Data.StartsWith(@"MWP"))
                        {
                            prefix = @"MWP";
                        }
                        else if (e.Data.StartsWith("MWC"))
                        {
                            prefix = "MWC";
                        }
                        else
                        {
                            // With an empty prefix, CheckPlateTypeIdWithPrefix returns false,
                            // because neither prefix branch sets isValidAdapterUsed.
                            prefix = string.Empty;
                        }

                        // The box is updated even when the check fails, so the rejected ID stays
                        // visible next to the alert icon.
                        SetPlateId(scannedPlate.PlateTypeID + @"-" + scannedPlate.PlateSerialNumber);
                        if (CheckPlateTypeIdWithPrefix(prefix + scannedPlate.PlateTypeID + @"-" + scannedPlate.PlateSerialNumber))
                        {
                            validPlateScanned = true;
                            disconnect = true;
                        }
                        else
                        {
                            validPlateScanned = false;
                        }
                        InValidPlateCodeScanned(validPlateScanned);
                    }
                }
                else
                {
                    MessageBox.Show(@"Please scan the headstage first", @"", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }

                // After an accepted plate, the scanner is disconnected and the headstage flag
                // cleared, so the next plate needs a new headstage scan; validPlateScanned stays
                // true for ReadOut.
                if (disconnect)
                {
                    DisconnectFromScanner();
                    validHeadstageScanned = false;
                }
            }
        }

        /// <summary>
        /// After the regex check, the prefix decides the adapter that is required: "MWP" needs
        /// Incub8Native and "MWC" needs Incub8WithMultiwellAdapter. The digits between the prefix
        /// and the first '-' must parse and equal Settings.PlateType. For example, "MWC24-0051"
        /// passes only with that adapter and a PlateType of 24.
        /// </summary>
        private bool CheckPlateTypeIdWithPrefix(string plateTypeID)
        {
            // plateTypeID format: [prefix: MWP/MWC][type][sep: -][SN]
            if (!CodeScannerControlBase.PlateIdWithPrefixRegex.IsMatch(plateTypeID))
            {
                return false;
            }
            bool isValidAdapterUsed = false;
            bool trySuccessfully = false;
            int type = -1;
            if (plateTypeID.StartsWith(@"MWP"))
            {
                isValidAdapterUsed =
                    (Settings.Incub8Adapter == PlateSupportInfo.enIncub8Adapter.Incub8Native);
                trySuccessfully = int.TryParse(plateTypeID.Substring(@"MWP".Length).Split('-').First(), out type);
            }
            else if (plateTypeID.StartsWith(@"MWC"))
            {
                isValidAdapterUsed =
                    (Settings.Incub8Adapter == PlateSupportInfo.enIncub8Adapter.Incub8WithMultiwellAdapter ||
                     Settings.Incub8Adapter == PlateSupportInfo.enIncub8Adapter.Incub8WithMultiwellAdapter);
                trySuccessfully = int.TryParse(plateTypeID.Substring(@"MWC".Length).Split('-').First(), out type);
            }
            return (isValidAdapterUsed && trySuccessfully && type == Settings.PlateType);
        }

        private bool CheckPlateTypeIdWithoutPrefix(string plateTypeID)
        {
            // plateTypeID format: [type][sep: -][SN]
            if (!CodeScannerControlBase.PlateIdWithoutPrefixRegex.IsMatch(plateTypeID))
            {
                return false;
            }

            // Split('-').First() takes the text before the first dash; if TryParse fails, the
            // result is false.
            return (int.TryParse(plateTypeID.Split('-').First(), out int type) && type == Settings.PlateType);
        }

        private void OnEvtTestDataReceived()
        {
            MessageBox.Show($"Test data received", $"Test data received",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void InValidHeadstageCodeScanned(bool validity)
        {
            // The checkmark and alert icons are shown as a pair with opposite visibility, so
            // exactly one of them is visible after this call.
            if (pictureBoxHeadstageCheckmark.InvokeRequired)
            {
                pictureBoxHeadstageCheckmark.Invoke(new MethodInvoker(() =>
                {
                    pictureBoxHeadstageCheckmark.Visible = validity;
                    pictureBoxHeadstageAlert.Visible = !validity;

                    if (validPlateScanned)
                    {
                        pictureBoxPlateAlert.Visible = true;
                        pictureBoxPlateCheckmark.Visible = false;
                    }
                }));
            }
            else
            {
                pictureBoxHeadstageCheckmark.Visible = validity;
                pictureBoxHeadstageAlert.Visible = !validity;
                if (validPlateScanned)
                {
                    pictureBoxPlateAlert.Visible = true;
                    pictureBoxPlateCheckmark.Visible = false;
                }
            }
        }

        private void InValidPlateCodeScanned(bool validity)
        {
            // Same exclusive checkmark/alert pattern as for the headstage, applied to the plate
            // icons.
            if (pictureBoxPlateCheckmark.InvokeRequired)
            {
                pictureBoxPlateCheckmark.Invoke(new MethodInvoker(() =>
                {
                    pictureBoxPlateCheckmark.Visible = validity;
                    pictureBoxPlateAlert.Visible = !validity;
                })
                );
            }
            else
            {
                pictureBoxPlateCheckmark.Visible = validity;
                pictureBoxPlateAlert.Visible = !validity;
            }
        }

        /// <summary>
        /// Public and marshalled, so it can be called from a scanner event thread as well as from
        /// the UI thread.
        /// </summary>
        public void SetPlateId(string plateId)
        {
            if (textBoxPlateID.InvokeRequired)
            {
                textBoxPlateID.Invoke(new MethodInvoker(() => { textBoxPlateID.Text = plateId; }));
            }
            else
            {
                textBoxPlateID.Text = plateId;
            }
        }

        #endregion

        #region ReadOutControls

        /// <summary>
        /// Copies all fields back into Settings. With the scanner disabled, the headstage ID is
        /// stored only after a successful Validate, and the plate ID only if the plate was also
        /// valid, so unvalidated entries are dropped. With the scanner in use, both IDs are stored
        /// as shown. The cell culture age is assigned as raw text, including an empty box.
        /// </summary>
        public void ReadOut()
        {
            Settings.StudyID = textBoxStudyID.Text;
            Settings.StudyName = textBoxStudyName.Text;
            if (disableScanner)
            {
                if (validHeadstageScanned)
                {
                    Settings.HeadStageID= textBoxHeadStageId.Text;
                    if (validPlateScanned)
                    {
                        Settings.PlateID = textBoxPlateID.Text;
                    }
                }
                // else do nothing because the headstage and plate haven't been validated.
            }
            else
            {
                Settings.HeadStageID = textBoxHeadStageId.Text;
                Settings.PlateID = textBoxPlateID.Text;
            }
            Settings.IsRequired = checkBoxIsRequired.Checked;
            Settings.ExperimentID = textBoxExperimentID.Text;
            Settings.CellLineID = textBoxCellLineID.Text;
            Settings.CellLineName = textBoxCellLineName.Text;
            Settings.CellCultureAgeString = textBoxCellCultureAge.Text;
            Settings.DilutionMedium = textBoxDilutionMedium.Text;
            Settings.Institution = textBoxInstitution.Text;
            Settings.Director = textBoxDirector.Text;
            Settings.Lab = textBoxLab.Text;
            Settings.Scientist = textBoxScientist.Text;
            Settings.Operator = textBoxOperator.Text;
            Settings.Notes = richTextBoxNotes.Text;
        }

        #endregion

        /// <summary>
        /// Detaching the handlers before disconnecting means the disconnect result is not reported
        /// to this closing control. EvtScannerDataReceived is removed here as well, because the
        /// disconnect event that would remove it is no longer handled.
        /// </summary>
        public void OnFormClosed()
        {
            // remove event handlers
            if (CodeScanner != null)
            {
                CodeScanner.EvtDisConnectScanner -= CodeScannerOnEvtDisConnectScanner;
                CodeScanner.EvtDisconnectTimerChanged -= CodeScannerOnEvtDisconnectTimerChanged;
                CodeScanner.EvtScannerDataReceived -= OnEvtScannerDataReceived;

                if (CodeScanner.IsCurrentlyConnectedToScanner())
                {
                    DisconnectFromScanner();
                }
            }
            // Resets the button to the idle text whether or not a scanner is attached.
            UpdateButtonScanText(false);
        }

        /// <summary>
        /// Repeats Populate's choice of buttons for the new mode. Switching to manual mode clears
        /// the plate box so a plate ID must be entered and validated, and switching back restores
        /// Settings.PlateID. EnableControls is then reapplied with the stored arguments so the
        /// plate box's read-only state fits the new mode. All icons are hidden, and a connected
        /// scanner is disconnected when the scanner is turned off.
        /// </summary>
        private void OnCheckBoxUseScannerCheckedChanged(object sender, EventArgs e)
        {
            if (inPopulate) { return;}

            disableScanner = checkBoxDisableScanner.CheckState == CheckState.Checked;
            if (Settings.IsSysavik)
            {
                if (CodeScanner == null | disableScanner)
                {
                    buttonScan.Visible = false;
                    buttonScan.Enabled = false;
                    buttonValidate.Visible = true;
                    buttonValidate.Enabled = true;
                    textBoxPlateID.Text = string.Empty;
                }
                else
                {
                    buttonScan.Visible = true;
                    buttonScan.Enabled = true;
                    buttonValidate.Visible = false;
                    buttonValidate.Enabled = false;
                    textBoxPlateID.Text = Settings.PlateID;
                }
            }
            else
            {
                buttonScan.Visible = false;
                buttonScan.Enabled = false;
                buttonValidate.Visible = false;
                buttonValidate.Enabled = false;
                checkBoxDisableScanner.Visible = false;
                checkBoxDisableScanner.Enabled = false;
            }
            EnableControls(ControlsEnabled, experimentType);
            pictureBoxHeadstageAlert.Visible = false;
            pictureBoxHeadstageCheckmark.Visible = false;
            pictureBoxPlateAlert.Visible = false;
            pictureBoxPlateCheckmark.Visible = false;
            if (disableScanner && CodeScanner != null && CodeScanner.IsCurrentlyConnectedToScanner())
            {
                DisconnectFromScanner();
            }
        }
    }
}
