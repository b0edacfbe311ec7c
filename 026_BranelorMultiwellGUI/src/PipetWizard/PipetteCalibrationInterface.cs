/*
 * A user control that shows one pipette's name beside Calibrate and Skip buttons in a three-column
 * table, and reports button presses to its owner through EvtCalibrate and EvtSkip. Populate stores
 * the pipette that both events carry, so it must be called before the buttons are used; until then
 * the events carry null. Skip sets the Skipped flag, while Calibrate and Populate clear it.
 * EnableCalibrate switches both buttons together, and SetCalibrationResult swaps the Calibrate
 * image between its normal icon and a check mark.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// One row of the pipette calibration step: the pipette with a calibrate and a skip button.
    /// </summary>
    public class PipetteCalibrationInterface : UserControl
    {
        /// <summary>
        /// Carries the pipette of the row that raised the event, so one handler can serve several
        /// rows.
        /// </summary>
        public class PipetteCalibrationEventArgs : EventArgs
        {
            public InfoPipette Pipette { get; }

            public PipetteCalibrationEventArgs(InfoPipette pipette)
            {
                Pipette = pipette;
            }
        }

        /// <summary>
        /// Both events are raised after Skipped has been updated, so a handler that reads Skipped
        /// sees the new value.
        /// </summary>
        public event EventHandler<PipetteCalibrationEventArgs> EvtCalibrate;
        public event EventHandler<PipetteCalibrationEventArgs> EvtSkip;

        private readonly Label labelName;
        private readonly Button buttonCalibrate;
        private readonly Button buttonSkip;
        /// <summary>
        /// Null until Populate is called.
        /// </summary>
        private InfoPipette pipette;

        public InfoPipette Pipette => pipette;

        /// <summary>
        /// True once the user skipped this pipette and did not calibrate it afterwards.
        /// </summary>
        public bool Skipped { get; private set; }

        public PipetteCalibrationInterface()
        {
            // The name column takes whatever width is left; the two button columns are fixed at
            // 130 and 110 pixels.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            labelName = new Label { Anchor = AnchorStyles.Left, AutoSize = true };
            buttonCalibrate = new Button
            {
                Text = "Calibrate", Dock = DockStyle.Fill, Image = Properties.Resources.Calibrate_en_32,
                ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight
            };
            buttonCalibrate.Click += (s, e) =>
            {
                // Set before the event, so a handler reading Skipped already sees false.
                Skipped = false;
                EvtCalibrate?.Invoke(this, new PipetteCalibrationEventArgs(pipette));
            };
            buttonSkip = new Button
            {
                Text = "Skip", Dock = DockStyle.Fill, Image = Properties.Resources.Skip_en_32,
                ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight
            };
            buttonSkip.Click += (s, e) =>
            {
                Skipped = true;
                EvtSkip?.Invoke(this, new PipetteCalibrationEventArgs(pipette));
            };
            table.Controls.Add(labelName, 0, 0);
            table.Controls.Add(buttonCalibrate, 1, 0);
            table.Controls.Add(buttonSkip, 2, 0);
            Controls.Add(table);
            // Fill docking lets the row stretch with its container; 480 by 50 is only the starting
            // size.
            Dock = DockStyle.Fill;
            Size = new Size(480, 50);
        }

        /// <summary>
        /// Shows the pipette; only a preselected row can be calibrated or skipped at once,
        /// the other waits for <see cref="EnableCalibrate"/>.
        /// </summary>
        public void Populate(InfoPipette infoPipette, bool preselected)
        {
            pipette = infoPipette;
            // A reused row starts unskipped for its new pipette.
            Skipped = false;
            // Built from the type, volume and mount as their ToString values: type, the word
            // "Pipette", volume, then the mount in parentheses.
            labelName.Text = infoPipette.PipetteType + " Pipette " + infoPipette.Volume + " (" + infoPipette.Mount + " Mount)";
            // Clears a check mark left on this row by an earlier SetCalibrationResult(true).
            buttonCalibrate.Image = Properties.Resources.Calibrate_en_32;
            EnableCalibrate(preselected);
        }

        /// <summary>
        /// Calibrate and Skip are always enabled or disabled together.
        /// </summary>
        public void EnableCalibrate(bool enable)
        {
            buttonCalibrate.Enabled = enable;
            buttonSkip.Enabled = enable;
        }

        /// <summary>
        /// Changes only the image; the buttons keep their enabled state, so a calibrated pipette
        /// can still be calibrated or skipped again.
        /// </summary>
        public void SetCalibrationResult(bool calibrated)
        {
            buttonCalibrate.Image = calibrated ? Properties.Resources.Check_en_24 : Properties.Resources.Calibrate_en_32;
        }
    }
}
