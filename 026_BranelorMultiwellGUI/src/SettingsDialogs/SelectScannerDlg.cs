/*
 * Provides a Windows Forms dialog where the user picks a Bluetooth code scanner by MAC address,
 * connects to it, and checks the link by scanning a test code. The constructor subscribes to the
 * scanner's discovery, connect/disconnect and disconnect-timer events. Populate then starts
 * discovery and fills the combo box. Connecting and disconnecting run on new threads, and their
 * outcome comes back through EvtDisConnectScanner, which attaches or detaches the scan-data
 * handler and updates the button text. Scanner events can arrive off the UI thread, so every
 * control update goes through helpers that check InvokeRequired and marshal with Invoke.
 * AvailableMacAddresses is read under CodeScanner.LockObject, and FormClosed removes all handlers
 * and disconnects if a connection is still open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{ 
    public class SelectScannerDlg : Form
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanelParent;
        private Label labelComPort;
        private ComboBox comboBoxMacAddresses;
        private Button buttonRefresh;
        private Button buttonScan;
        private Panel panel1;
        private Label labelTestCode;
        private PictureBox pictureBoxTestQrCode;
        private PictureBox pictureBoxCkeckMark;
        /// <summary>
        /// Shared scanner controller passed in by the caller; the dialog subscribes to its events
        /// but does not dispose it.
        /// </summary>
        public ICodeScannerControl CodeScanner { get; set; }

        /// <summary>
        /// Opens the dialog at the mouse cursor, subscribes to scanner events, builds the controls
        /// and fills the list. Only then, if the scanner is not initialized, it offers one
        /// initialization attempt. Populate has already run by then, so a successful initialization
        /// here does not start discovery; that happens later through Refresh or Scan.
        /// </summary>
        public SelectScannerDlg(ICodeScannerControl codeScanner)
        {
            StartPosition = FormStartPosition.Manual;
            Location = MousePosition;

            CodeScanner = codeScanner;
            CodeScanner.EvtNewMacAddressDiscovered += CodeScannerOnEvtNewMacAddressDiscovered;
            CodeScanner.EvtDisConnectScanner += CodeScannerOnEvtDisConnectScanner;
            CodeScanner.EvtDisconnectTimerChanged += CodeScannerOnEvtDisconnectTimerChanged;


            this.InitializeComponent();
            Populate();

            if (!CodeScanner.IsInitialized)
            {
                DialogResult result = MessageBox.Show(@"Codescanner couldn't be initialized yet.
Would you like to retry initializing the Codescanner?
A bluetooth adapter is necessary for this to succeed.", @"Initialize Codescanner?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                switch (result)
                {
                    case DialogResult.Yes:
                        ResultTuple initResult = CodeScanner.Initialize();
                        if (!initResult.IsOK())
                        {
                            MessageBox.Show("Initializing failed:\n" + initResult.Message, "Init failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        break;
                    case DialogResult.No:
                    case DialogResult.OK:
                    case DialogResult.Cancel:
                    case DialogResult.Abort:
                    case DialogResult.Retry:
                    case DialogResult.Ignore:
                    case DialogResult.None:
                        return;
                    default:
                        // Unreachable for the values a YesNo box can return, since every defined
                        // DialogResult is listed above.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The zero-size, non-tabbable button exists only to be the form's CancelButton, so
        /// pressing Escape closes the dialog. Discovery is started only when the scanner is
        /// initialized and not already scanning, and a failure only warns. The combo box is
        /// refreshed in every case.
        /// </summary>
        private void Populate()
        {
            Button cancelButton = new Button
            {
                Height             = 0,
                Width              = 0,
                TabStop            = false,
            };
            Controls.Add(cancelButton);
            CancelButton = cancelButton;

            if (CodeScanner.IsInitialized && !CodeScanner.IsScanning)
            {
                ResultTuple tuple = CodeScanner.StartScanningForScanners();
                if (!tuple.IsOK())
                {
                    MessageBox.Show("Starting the scan for scanners failed with error message:\n" + tuple.Message + "\nPlease check if a bluetooth adapter is connected and working.", "Scanning for scanners failed",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            UpdateComboBoxMacAddressesEntries();
        }

        private void ConnectToScanner()
        {
            bool containsMacAddress;
            lock (CodeScanner.LockObject)
            {
                // Both checks read scanner state under LockObject, so the list cannot change
                // between the null/empty test and Contains.
                containsMacAddress = !string.IsNullOrEmpty(CodeScanner.GetCurrentMacAddress()) && CodeScanner.AvailableMacAddresses.Contains(CodeScanner.GetCurrentMacAddress());
            }

            if (containsMacAddress)
            {
                SetCustomButtonScanText("Connecting...");
                // The connect runs on its own thread so the dialog stays responsive. Its success
                // or failure is reported later through EvtDisConnectScanner, which replaces the
                // "Connecting..." text.
                Thread thd = new Thread(CodeScanner.ConnectToScanner);
                thd.Start();
            }
            else
            {
                MessageBox.Show("Select a valid device before attempting to scan.");
            }
        }

        private void DisconnectFromScanner()
        {
            SetCustomButtonScanText("Disconnecting...");

            // Like connecting, this runs on a separate thread, and completion arrives through
            // EvtDisConnectScanner.
            Thread thd = new Thread(CodeScanner.DisconnectFromScanner);
            thd.Start();
        }

        /// <summary>
        /// Restarts discovery, refreshes the list, hides the check mark and drops the list open.
        /// Any exception along the way is caught and shown rather than propagated to the button
        /// handler.
        /// </summary>
        private void RestartScanningForScanners()
        {
            try
            {
                ResultTuple startScanResult = CodeScanner.StartScanningForScanners();
                if (!startScanResult.IsOK())
                {
                    // The uninitialized case is recognised by exact message text, so any other
                    // wording falls through to the generic error branch. After a successful
                    // initialization the method continues to refresh the list without calling
                    // StartScanningForScanners again.
                    if (startScanResult.Message == @"CodeScanner hasn't been initialized yet.")
                    {
                        DialogResult result = MessageBox.Show(@"Codescanner couldn't be initialized yet.
Would you like to retry initializing the Codescanner?
A bluetooth adapter is necessary for this to succeed.", @"Initialize Codescanner?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        switch (result)
                        {
                            case DialogResult.Yes:
                                ResultTuple initResult = CodeScanner.Initialize();
                                if (!initResult.IsOK())
                                {
                                    MessageBox.Show("Initializing failed:\n" + initResult.Message, "Init failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }
                                else
                                {
                                    MessageBox.Show("Initializing succeeded", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                break;
                            case DialogResult.No:
                            case DialogResult.OK:
                            case DialogResult.Cancel:
                            case DialogResult.Abort:
                            case DialogResult.Retry:
                            case DialogResult.Ignore:
                            case DialogResult.None:
                                return;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        MessageBox.Show($"Starting the scan went wrong with message:\n{startScanResult.Message}", "Start scanning failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                UpdateComboBoxMacAddressesEntries();
                ResetPictureBoxesForQrCodeScan(false);

                if (comboBoxMacAddresses.InvokeRequired)
                {
                    // Opening the drop-down shows the user the freshly rebuilt entries right away.
                    comboBoxMacAddresses.Invoke((MethodInvoker) (() => comboBoxMacAddresses.DroppedDown = true));
                }
                else
                {
                    comboBoxMacAddresses.DroppedDown = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to restart scanning for scanners:\n" + ex.Message, "Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Only a timer switching off resets the button to "Scan Testcode"; enabling the timer
        /// leaves the text unchanged.
        /// </summary>
        private void CodeScannerOnEvtDisconnectTimerChanged(object sender, DisconnectTimerChangedEventArgs e)
        {
            if (!e.TimerEnabled)
            {
                UpdateButtonScanText(false);
            }
        }

        /// <summary>
        /// Invoke blocks the raising thread until the address has been added on the UI thread.
        /// </summary>
        private void CodeScannerOnEvtNewMacAddressDiscovered(object sender, string e)
        {
            if (comboBoxMacAddresses.InvokeRequired)
            {
                comboBoxMacAddresses.Invoke((MethodInvoker)(() => CodeScannerOnEvtNewMacAddressDiscoveredInternal(e)));
                return;
            }
            CodeScannerOnEvtNewMacAddressDiscoveredInternal(e);
        }

        /// <summary>
        /// Duplicates are ignored. If the new address equals the last used one it is selected,
        /// which raises SelectedIndexChanged, disconnects any open connection and makes it the
        /// scanner's current address.
        /// </summary>
        private void CodeScannerOnEvtNewMacAddressDiscoveredInternal(string e)
        {
            if (!comboBoxMacAddresses.Items.Contains(e))
            {
                comboBoxMacAddresses.Items.Add(e);

                if (CodeScanner.Settings.LastUsedMacAddress != null && CodeScanner.Settings.LastUsedMacAddress == e)
                {
                    comboBoxMacAddresses.SelectedIndex = comboBoxMacAddresses.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Handles the completion of both connect and disconnect attempts. On a successful connect
        /// it attaches the scan-data handler. On a successful disconnect it detaches that handler.
        /// </summary>
        private void CodeScannerOnEvtDisConnectScanner(object sender, DisConnectedScannerEventArgs e)
        {
            ResultTuple result;

            switch (e.DisOrConnect)
            {
                case enDisOrConnect.Connect:
                    if (e.Result.IsOK())
                    {
                        var invocationList = CodeScanner.GetEvtScannerDataReceivedInvocationList();

                        var className = GetType().Name;

                        // Prevents double subscription over repeated connects by looking for any
                        // invocation-list entry whose text contains this type's name.
                        if (!invocationList.Any(s => s.Contains(className)))
                        {
                            CodeScanner.EvtScannerDataReceived += OnEvtScannerDataReceived;
                        }
                    }

                    // The button reads "Scanning..." only when the connect succeeded; a failed
                    // connect restores "Scan Testcode".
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
                // Other enum values are ignored, and no error dialog is shown for them.
                default:
                    return;
            }


            // On failure, Yes restarts discovery so the user can pick another device; No and
            // Cancel just close the message. A YesNoCancel box cannot return anything else, so the
            // default case is not reached.
            if (!result.IsOK())
            {
                DialogResult dialogResult = MessageBox.Show("Error while (dis-)connecting to scanner:\n" + result.Message + "\nWould you like to rescan for available scanners and select an available one?", "Error", MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Error);

                switch (dialogResult)
                {
                    case DialogResult.Cancel:
                        break;
                    case DialogResult.No:
                        break;
                    case DialogResult.Yes:

                        RestartScanningForScanners();
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RestartScanningForScanners();
        }

        /// <summary>
        /// Works as a toggle. When connected it disconnects. Otherwise it restarts discovery and
        /// connects only if the selected address shows up again in the live list.
        /// </summary>
        private void buttonScan_Click(object sender, EventArgs e)
        {
            if (CodeScanner.IsCurrentlyConnectedToScanner())
            {
                DisconnectFromScanner();
            }
            else
            {
                var containsMacAddress = false;
                const int iterations = 100;
                int i = 0;
                string currentMacAddress = CodeScanner.GetCurrentMacAddress();
                List<string> availableMacAddresses;

                lock (CodeScanner.LockObject)
                {
                    // Copies the list under the lock so the check below works on a snapshot taken
                    // before discovery is restarted.
                    availableMacAddresses = new List<string>(CodeScanner.AvailableMacAddresses);
                }

                ResultTuple tuple = CodeScanner.StartScanningForScanners();
                if (!tuple.IsOK())
                {
                    MessageBox.Show("Starting the scan for scanners failed with error message:\n" + tuple.Message + "\nPlease check if a bluetooth adapter is connected and working.", "Scanning for scanners failed",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (!string.IsNullOrEmpty(currentMacAddress) && availableMacAddresses.Contains(currentMacAddress))
                {
                    const int waitTimeInMs = 10;
                    // Polls up to 100 times with a 10 ms sleep, so it waits about 1 s at most on
                    // the calling thread for the address to appear in the live list.
                    for (i = 0; i < iterations; i++)
                    {
                        Thread.Sleep(waitTimeInMs);

                        lock (CodeScanner.LockObject)
                        {
                            if (!CodeScanner.AvailableMacAddresses.Contains(currentMacAddress)) continue;
                            containsMacAddress = true;
                            break;
                        }
                    }
 
                    // i equals iterations only when the loop ran out without breaking. For
                    // example, a hit on the third poll leaves i at 2 and leads to
                    // ConnectToScanner.
                    if (i == iterations)
                    {
                        UpdateComboBoxMacAddressesEntries();
                        MessageBox.Show("Select a valid device before attempting to scan.");
                        // The device is not available anymore (get the last info at this point in case the client disconnected during the iterations above
                    }
                    else
                    {
                        ConnectToScanner();
                    }
                }
                else
                {
                    MessageBox.Show("Select a valid device before attempting to scan.");
                }
            }

            // Every path ends with the check mark hidden and the instruction label shown, ready
            // for a new test scan.
            ResetPictureBoxesForQrCodeScan(false);
        }

        /// <summary>
        /// Any open connection belongs to the previously chosen address, so it is closed before the
        /// new selection is passed on. Picking the placeholder at index 0 passes its text, which
        /// ConnectToScanner rejects unless it appears in AvailableMacAddresses. An empty selection
        /// passes null.
        /// </summary>
        private void ComboBoxMacAddressesSelectedIndexChanged(object sender, EventArgs e)
        {
            if (CodeScanner != null && CodeScanner.IsCurrentlyConnectedToScanner())
            {
                DisconnectFromScanner();
            }

            if (CodeScanner != null)
            {
                if (comboBoxMacAddresses.InvokeRequired)
                {
                    comboBoxMacAddresses.BeginInvoke((MethodInvoker)(() => CodeScanner.SetCurrentMacAddress(comboBoxMacAddresses.SelectedItem?.ToString())));
                }
                else 
                {
                    CodeScanner.SetCurrentMacAddress(comboBoxMacAddresses.SelectedItem?.ToString());
                }
            }

            ResetPictureBoxesForQrCodeScan(false);
        }
        /// <summary>
        /// Detaches the change handler around the assignment, so a programmatic selection neither
        /// disconnects nor overwrites the scanner's current address.
        /// </summary>
        private void SetSelectedComboBoxMacAddressesWithoutFiringEvent(int selectedIndex)
        {
            if (comboBoxMacAddresses.InvokeRequired)
            {
                comboBoxMacAddresses.Invoke((MethodInvoker)(() =>
                {
                    comboBoxMacAddresses.SelectedIndexChanged -= ComboBoxMacAddressesSelectedIndexChanged;
                    comboBoxMacAddresses.SelectedIndex = selectedIndex;
                    comboBoxMacAddresses.SelectedIndexChanged += ComboBoxMacAddressesSelectedIndexChanged;
                }));
            }
            else
            {
                comboBoxMacAddresses.SelectedIndexChanged -= ComboBoxMacAddressesSelectedIndexChanged;
                comboBoxMacAddresses.SelectedIndex = selectedIndex;
                comboBoxMacAddresses.SelectedIndexChanged += ComboBoxMacAddressesSelectedIndexChanged;
            }
        }

        /// <summary>
        /// Attached only while connected. Undefined and Invalid scans show the raw Data. The typed
        /// cases use Payload, and any enum value not listed throws.
        /// </summary>
        private void OnEvtScannerDataReceived(object sender, ScannerDataEventArgs e)
        {
            switch (e.DataType)
            {
                case enScannerDataType.Undefined:      
                case enScannerDataType.Invalid:
                    MessageBox.Show($"{e.DataType} scan:\n{e.Data}", $"{e.DataType} Data", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case enScannerDataType.HeadStageId:
                    OnEvtHeadstageDataReceived(e);
                    break;
                case enScannerDataType.PlateId:
                    OnEvtPlateDataReceived(e);
                    break;
                case enScannerDataType.Test: 
                    OnEvtTestDataReceived(e);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnEvtPlateDataReceived(ScannerDataEventArgs e)
        {
            MessageBox.Show($"Successfully received Plate code: {e.Payload}", "Plate scan", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void OnEvtHeadstageDataReceived(ScannerDataEventArgs e)
        {
            MessageBox.Show($"Successfully received Headstage code: {e.Payload}", "Headstage scan", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A received test code proves the selected device works. The dialog shows the check mark
        /// and then disconnects, since the test is complete.
        /// </summary>
        private void OnEvtTestDataReceived(ScannerDataEventArgs e)
        {
            ResetPictureBoxesForQrCodeScan(true);

            DisconnectFromScanner();
        }

        /// <summary>
        /// Maps the connection state to the two fixed button captions used across the dialog.
        /// </summary>
        private void UpdateButtonScanText(bool scanning)
        {
            if (buttonScan.InvokeRequired)
            {
                buttonScan.Invoke((MethodInvoker)(() => buttonScan.Text = scanning ? "Scanning..." : "Scan Testcode"));
                return;
            }
            buttonScan.Text = scanning ? "Scanning..." : "Scan Testcode";
        }

        private void SetCustomButtonScanText(string text)
        {
            if (buttonScan.InvokeRequired)
            {
                buttonScan.Invoke((MethodInvoker)(() => buttonScan.Text = text));
                return;
            }
            buttonScan.Text = text;
        }

        /// <summary>
        /// The check mark has the same location and size as the test code picture and was added to
        /// panel1 first, so it covers the picture when visible. The label is shown only while no
        /// test scan has arrived.
        /// </summary>
        private void ResetPictureBoxesForQrCodeScan(bool scanned)
        {
            if (pictureBoxCkeckMark.InvokeRequired)
            {
                pictureBoxCkeckMark.Invoke((MethodInvoker)(() =>
                {
                    pictureBoxCkeckMark.Visible = scanned;
                    labelTestCode.Visible = !scanned;
                }));
                return;
            }

            pictureBoxCkeckMark.Visible = scanned;
            labelTestCode.Visible = !scanned;
        }

        private void UpdateComboBoxMacAddressesEntries()
        {
            if (comboBoxMacAddresses.InvokeRequired)
            {
                comboBoxMacAddresses.Invoke((MethodInvoker)UpdateComboBoxMacAddressesEntriesInternal);
                return;
            }
            UpdateComboBoxMacAddressesEntriesInternal();
        }

        /// <summary>
        /// Rebuilds the list from the scanner, then puts the placeholder at index 0. The
        /// placeholder shifts every entry down by one, so the remembered selection is moved by one
        /// as well.
        /// </summary>
        private void UpdateComboBoxMacAddressesEntriesInternal()
        {
            comboBoxMacAddresses.Items.Clear();
            comboBoxMacAddresses.SelectedIndex = -1;

            if (CodeScanner != null)
            {
                List<string> availableMacAddresses;

                lock (CodeScanner.LockObject)
                {
                    availableMacAddresses = CodeScanner.AvailableMacAddresses;
                }

                for (int i = 0; i < availableMacAddresses.Count; i++)
                {
                    comboBoxMacAddresses.Items.Add(availableMacAddresses[i]);

                    if (CodeScanner.Settings.LastUsedMacAddress != null && CodeScanner.Settings.LastUsedMacAddress == availableMacAddresses[i])
                    {
                        // This assignment happens while the change handler is still attached.
                        // Selecting the last-used entry therefore also sets it as the scanner's
                        // current address.
                        comboBoxMacAddresses.SelectedIndex = i;
                    }
                }
            }

            // Traced: if the last-used address is third in the list, SelectedIndex is 2 and the
            // target becomes 3 after the insert. If none matched, -1 becomes 0, which selects the
            // placeholder.
            var offset = comboBoxMacAddresses.SelectedIndex;
            comboBoxMacAddresses.Items.Insert(0, CodeScannerSettings.SelectMacAddressString);

            SetSelectedComboBoxMacAddressesWithoutFiringEvent(offset + 1);
        }

        /// <summary>
        /// All four handlers are removed before the disconnect starts, so its completion event no
        /// longer reaches this closed dialog. The button text is reset regardless.
        /// </summary>
        private void SelectScannerDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (CodeScanner != null)
            {
                CodeScanner.EvtNewMacAddressDiscovered -= CodeScannerOnEvtNewMacAddressDiscovered;
                CodeScanner.EvtScannerDataReceived -= OnEvtScannerDataReceived;
                CodeScanner.EvtDisConnectScanner -= CodeScannerOnEvtDisConnectScanner;
                CodeScanner.EvtDisconnectTimerChanged -= CodeScannerOnEvtDisconnectTimerChanged;

                if (CodeScanner.IsCurrentlyConnectedToScanner())
                {
                    DisconnectFromScanner();
                }
            }
            UpdateButtonScanText(false);
        }

        /// <summary>
        /// Releases only designer components; the shared scanner is left to its owner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a three-column, two-row grid, with panel1 spanning both rows of the last
        /// column. The combo box uses DropDownList, so only listed entries can be chosen.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectScannerDlg));
            this.tableLayoutPanelParent = new TableLayoutPanel();
            this.labelComPort = new Label();
            this.comboBoxMacAddresses = new ComboBox();
            this.buttonScan = new Button();
            this.panel1 = new Panel();
            this.pictureBoxCkeckMark = new PictureBox();
            this.pictureBoxTestQrCode = new PictureBox();
            this.labelTestCode = new Label();
            this.buttonRefresh = new Button();
            this.tableLayoutPanelParent.SuspendLayout();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)this.pictureBoxCkeckMark).BeginInit();
            ((ISupportInitialize)this.pictureBoxTestQrCode).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelParent
            // 
            this.tableLayoutPanelParent.ColumnCount = 3;
            this.tableLayoutPanelParent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelParent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelParent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelParent.Controls.Add(this.labelComPort, 0, 0);
            this.tableLayoutPanelParent.Controls.Add(this.comboBoxMacAddresses, 1, 0);
            this.tableLayoutPanelParent.Controls.Add(this.buttonScan, 1, 1);
            this.tableLayoutPanelParent.Controls.Add(this.panel1, 2, 0);
            this.tableLayoutPanelParent.Controls.Add(this.buttonRefresh, 0, 1);
            this.tableLayoutPanelParent.Dock = DockStyle.Fill;
            this.tableLayoutPanelParent.Location = new Point(0, 0);
            this.tableLayoutPanelParent.Margin = new Padding(4);
            this.tableLayoutPanelParent.Name = "tableLayoutPanelParent";
            this.tableLayoutPanelParent.RowCount = 2;
            this.tableLayoutPanelParent.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelParent.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelParent.Size = new Size(528, 188);
            this.tableLayoutPanelParent.TabIndex = 0;
            // 
            // labelComPort
            // 
            this.labelComPort.Anchor = AnchorStyles.Right;
            this.labelComPort.AutoSize = true;
            this.labelComPort.Location = new Point(5, 39);
            this.labelComPort.Name = "labelComPort";
            this.labelComPort.Size = new Size(168, 16);
            this.labelComPort.TabIndex = 14;
            this.labelComPort.Text = "Scanner with Mac Address:";
            this.labelComPort.TextAlign = ContentAlignment.MiddleRight;
            // 
            // comboBoxMacAddresses
            // 
            this.comboBoxMacAddresses.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxMacAddresses.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxMacAddresses.FormattingEnabled = true;
            this.comboBoxMacAddresses.Location = new Point(179, 35);
            this.comboBoxMacAddresses.Margin = new Padding(3, 2, 3, 2);
            this.comboBoxMacAddresses.Name = "comboBoxMacAddresses";
            this.comboBoxMacAddresses.Size = new Size(170, 24);
            this.comboBoxMacAddresses.TabIndex = 15;
            this.comboBoxMacAddresses.SelectedIndexChanged += new EventHandler(this.ComboBoxMacAddressesSelectedIndexChanged);
            // 
            // buttonScan
            // 
            this.buttonScan.Anchor = AnchorStyles.None;
            this.buttonScan.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonScan.Location = new Point(198, 128);
            this.buttonScan.Margin = new Padding(3, 2, 3, 2);
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.Size = new Size(131, 26);
            this.buttonScan.TabIndex = 21;
            this.buttonScan.Text = "Scan Testcode";
            this.buttonScan.UseVisualStyleBackColor = true;
            this.buttonScan.Click += new EventHandler(this.buttonScan_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pictureBoxCkeckMark);
            this.panel1.Controls.Add(this.pictureBoxTestQrCode);
            this.panel1.Controls.Add(this.labelTestCode);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(356, 4);
            this.panel1.Margin = new Padding(4);
            this.panel1.Name = "panel1";
            this.tableLayoutPanelParent.SetRowSpan(this.panel1, 2);
            this.panel1.Size = new Size(168, 180);
            this.panel1.TabIndex = 22;
            // 
            // pictureBoxCkeckMark
            // 
            this.pictureBoxCkeckMark.Image = Resources.Checkmark_clear;
            this.pictureBoxCkeckMark.Location = new Point(21, 10);
            this.pictureBoxCkeckMark.Margin = new Padding(3, 2, 3, 2);
            this.pictureBoxCkeckMark.Name = "pictureBoxCkeckMark";
            this.pictureBoxCkeckMark.Size = new Size(96, 89);
            this.pictureBoxCkeckMark.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxCkeckMark.TabIndex = 40;
            this.pictureBoxCkeckMark.TabStop = false;
            this.pictureBoxCkeckMark.Visible = false;
            // 
            // pictureBoxTestQrCode
            // 
            this.pictureBoxTestQrCode.BackColor = Color.White;
            this.pictureBoxTestQrCode.Image = Resources.TestCode_Clear;
            this.pictureBoxTestQrCode.Location = new Point(21, 10);
            this.pictureBoxTestQrCode.Margin = new Padding(3, 2, 3, 2);
            this.pictureBoxTestQrCode.Name = "pictureBoxTestQrCode";
            this.pictureBoxTestQrCode.Size = new Size(96, 89);
            this.pictureBoxTestQrCode.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxTestQrCode.TabIndex = 39;
            this.pictureBoxTestQrCode.TabStop = false;
            // 
            // labelTestCode
            // 
            this.labelTestCode.AutoSize = true;
            this.labelTestCode.Location = new Point(5, 102);
            this.labelTestCode.MaximumSize = new Size(133, 0);
            this.labelTestCode.Name = "labelTestCode";
            this.labelTestCode.Size = new Size(133, 32);
            this.labelTestCode.TabIndex = 37;
            this.labelTestCode.Text = "Scan this code to test if port is correct";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = AnchorStyles.None;
            this.buttonRefresh.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonRefresh.Location = new Point(50, 128);
            this.buttonRefresh.Margin = new Padding(3, 2, 3, 2);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new Size(76, 26);
            this.buttonRefresh.TabIndex = 20;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new EventHandler(this.buttonRefresh_Click);
            // 
            // SelectScannerDlg
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(528, 188);
            this.Controls.Add(this.tableLayoutPanelParent);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.Name = "SelectScannerDlg";
            this.Text = "Select Scanner";
            this.FormClosed += new FormClosedEventHandler(this.SelectScannerDlg_FormClosed);
            this.tableLayoutPanelParent.ResumeLayout(false);
            this.tableLayoutPanelParent.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)this.pictureBoxCkeckMark).EndInit();
            ((ISupportInitialize)this.pictureBoxTestQrCode).EndInit();
            this.ResumeLayout(false);
        }
    }
}
