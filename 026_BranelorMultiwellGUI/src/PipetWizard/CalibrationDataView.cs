/*
 * A fixed-size dialog that shows one labware's stored calibration offsets and offers to reset them
 * after the user confirms. Initialize must run before the dialog is shown, because the reset uses
 * the hash of the info it stores. The dialog changes no offsets itself: it raises EvtReset with
 * that hash and closes, and the subscriber does the reset.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Calibration.Labware;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Shows the stored calibration offsets of one labware and lets the user reset them.
    /// </summary>
    public class CalibrationDataView : Form
    {
        /// <summary>
        /// Carries the hash of the calibration that is to be reset.
        /// </summary>
        public class CalibrationResetEventArgs : EventArgs
        {
            public string Hash { get; }

            public CalibrationResetEventArgs(string hash)
            {
                Hash = hash;
            }
        }

        public event EventHandler<CalibrationResetEventArgs> EvtReset;

        private LabwareCalibrationInfo calibrationInfo;
        private readonly Label labelInfo;
        private readonly Button buttonReset;

        public CalibrationDataView()
        {
            Text = "Labware and Calibration Info";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 200);

            labelInfo = new Label { Location = new Point(12, 12), Size = new Size(336, 140) };
            buttonReset = new Button { Text = "Reset Offsets", Location = new Point(12, 160), Size = new Size(110, 28) };
            buttonReset.Click += OnButtonResetClick;
            // DialogResult.OK closes the dialog with OK, and AcceptButton lets Enter press this
            // button.
            var buttonClose = new Button { Text = "Close", Location = new Point(248, 160), Size = new Size(100, 28), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { labelInfo, buttonReset, buttonClose });
            AcceptButton = buttonClose;
        }

        public void Initialize(string labwareName, LabwareCalibrationInfo info)
        {
            calibrationInfo = info;
            Text = labwareName;
            // A null or empty hash counts as "no calibration stored".
            bool calibrated = !string.IsNullOrEmpty(info.Hash);
            // The invariant culture gives two decimals with a dot, e.g. 1.5 → "1.50 mm", whatever
            // the system locale is.
            labelInfo.Text = "Labware: " + labwareName + Environment.NewLine +
                "Opentrons ID: " + info.OpentronsID + Environment.NewLine + Environment.NewLine +
                (calibrated
                    ? string.Format(CultureInfo.InvariantCulture, "Offset X: {0:0.00} mm\nOffset Y: {1:0.00} mm\nOffset Z: {2:0.00} mm\nModified: {3}",
                        info.OffsetX, info.OffsetY, info.OffsetZ, info.Modified)
                    : "No calibration data stored.");
            // Nothing to reset without a stored calibration, so the button is disabled.
            buttonReset.Enabled = calibrated;
        }

        private void OnButtonResetClick(object sender, EventArgs e)
        {
            // Cancel leaves the dialog open and raises nothing.
            if (MessageBox.Show("Reset the calibration offsets of this labware?", "Reset Calibration",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                // Passes the hash from the info that Initialize stored, then closes the dialog.
                EvtReset?.Invoke(this, new CalibrationResetEventArgs(calibrationInfo.Hash));
                Close();
            }
        }
    }
}
