/*
 * Asks for the headstage and plate codes to be scanned before a removed plate is put back. It
 * keeps one flag per expected code, and Insert Plate is enabled only once both flags are set. The
 * constructor subscribes to the scanner only when a scanner is given and not disabled; otherwise
 * both flags start set, so no scan is needed. Scanner events are moved onto the UI thread before
 * they touch the flags, and the handler is detached when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using GalmeNex;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Shown while the plate of a running experiment is out of the incubator. Before the plate goes
    /// back (OK), the codes of the headstage and the plate are scanned to make sure they belong to
    /// this experiment; with the scanner disabled or absent, no scan is asked for. Cancel stops the
    /// experiment.
    /// </summary>
    public class ScanIncub8DevicesDlg : Form
    {
        /// <summary>
        /// Stays null when the scanner is not used, and OnFormClosed relies on that to decide
        /// whether to detach the handler.
        /// </summary>
        private readonly ICodeScannerControl codeScanner;
        private readonly string headStageId;
        private readonly string plateId;
        /// <summary>
        /// These flags only ever change from false to true, because the handler ORs into them; a
        /// code that matches neither ID leaves both as they are.
        /// </summary>
        private bool headStageScanned;
        private bool plateScanned;

        private Label labelMessage;
        private Label labelHeadstage;
        private Label labelPlate;
        private Button buttonInsert;
        private Button buttonStop;

        public ScanIncub8DevicesDlg(ICodeScannerControl codeScanner, string headStageId, string plateId,
            DataSourceSettings.enDataSource dataSource, bool disableScanner)
        {
            InitializeComponent();
            this.headStageId = headStageId;
            this.plateId = plateId;

            string device = dataSource == DataSourceSettings.enDataSource.MultiwellSysavik ? "Incub8 headstage" : "Headstage";
            labelHeadstage.Text = $"{device}: {headStageId}";
            labelPlate.Text = $"Plate: {plateId}";

            if (codeScanner != null && !disableScanner)
            {
                this.codeScanner = codeScanner;
                codeScanner.EvtScannerDataReceived += OnScannerDataReceived;
                labelMessage.Text = "The plate has been removed from the incubator.\n\nScan the codes of the headstage and the plate before the plate is inserted again.";
            }
            else
            {
                // With no scan to wait for, both flags start true, so UpdateState leaves Insert
                // Plate enabled right away.
                headStageScanned = plateScanned = true;
                labelMessage.Text = "The plate has been removed from the incubator.\n\nInsert the plate again or stop the experiment.";
            }
            // A new Button is enabled, so this call is what disables Insert Plate until both codes
            // are scanned.
            UpdateState();
        }

        private void OnScannerDataReceived(object sender, ScannerDataEventArgs e)
        {
            // The scanner may raise its event on another thread; BeginInvoke reposts the same call
            // onto the UI thread and returns.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => OnScannerDataReceived(sender, e)));
                return;
            }

            // Trimming lets a code read with surrounding whitespace still match its ID.
            string code = e.Data?.Trim();
            // The two codes may be scanned in either order, and repeated scans change nothing.
            headStageScanned |= code == headStageId;
            plateScanned |= code == plateId;
            UpdateState();
        }

        private void UpdateState()
        {
            labelHeadstage.ForeColor = headStageScanned ? Color.Green : Color.Black;
            labelPlate.ForeColor = plateScanned ? Color.Green : Color.Black;
            buttonInsert.Enabled = headStageScanned && plateScanned;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (codeScanner != null)
            {
                // Detaching stops the scanner from calling into a form that has closed.
                codeScanner.EvtScannerDataReceived -= OnScannerDataReceived;
            }
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            labelMessage = new Label();
            labelHeadstage = new Label();
            labelPlate = new Label();
            buttonInsert = new Button();
            buttonStop = new Button();
            SuspendLayout();
            // 
            // labelMessage
            // 
            labelMessage.Location = new Point(12, 12);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(396, 60);
            // 
            // labelHeadstage
            // 
            labelHeadstage.Location = new Point(12, 80);
            labelHeadstage.Name = "labelHeadstage";
            labelHeadstage.Size = new Size(396, 20);
            // 
            // labelPlate
            // 
            labelPlate.Location = new Point(12, 104);
            labelPlate.Name = "labelPlate";
            labelPlate.Size = new Size(396, 20);
            // 
            // buttonInsert
            // 
            buttonInsert.DialogResult = DialogResult.OK;
            buttonInsert.Location = new Point(168, 136);
            buttonInsert.Name = "buttonInsert";
            buttonInsert.Size = new Size(115, 28);
            buttonInsert.Text = "Insert Plate";
            // 
            // buttonStop
            // 
            buttonStop.DialogResult = DialogResult.Cancel;
            buttonStop.Location = new Point(293, 136);
            buttonStop.Name = "buttonStop";
            buttonStop.Size = new Size(115, 28);
            buttonStop.Text = "Stop Experiment";
            // 
            // ScanIncub8DevicesDlg
            // 
            AcceptButton = buttonInsert;
            ClientSize = new Size(420, 176);
            ControlBox = false;
            Controls.Add(labelMessage);
            Controls.Add(labelHeadstage);
            Controls.Add(labelPlate);
            Controls.Add(buttonInsert);
            Controls.Add(buttonStop);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "ScanIncub8DevicesDlg";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Plate removed";
            ResumeLayout(false);
        }
    }
}
