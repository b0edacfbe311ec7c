/*
 * Shows one labware item in a deck slot as a row, with its slot label, name, small image, a
 * calibrate button for each pipette mount and an info button. Populate must run first because it
 * binds the slot, labware and pipettes, subscribes to each pipette's tips-changed event and sets
 * button text and visibility. Every change to the buttons' Enabled state goes through
 * SetCalibrateButtonEnableState, which is called from Populate, EnableCalibrate, selection changes
 * and tip events. A calibrate click raises EvtCalibrate for that mount's pipette, and the host
 * reports back through SetCalibrationResult. The info button opens a modal CalibrationDataView and
 * passes its reset event on as EvtCalibrationOffsetsReset.
 */
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Settings.Pipetting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public class LabwareCalibrationInterface : UserControl
    {
        /// <summary>
        /// Master switch for the calibrate buttons: while false, neither button is ever enabled.
        /// </summary>
        private bool calibrateAllowed = false;
        /// <summary>
        /// Rebuilt from the labware's OpentronsID on each Populate, can be replaced by
        /// SetCalibrationData, and is what the info dialog displays.
        /// </summary>
        private LabwareCalibrationInfo calibrationInfo;
        private int selectedPipetteIndex = 0;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelName;
        private Label labelSlot;
        private Button buttonCalibrateRight;
        private PictureBox pictureBoxImage;
        private ToolTip toolTip1;
        private Button buttonCalibrationInfo;
        private Button buttonCalibrateLeft;

        public int Slot { get; private set; }
        public InfoLabware Labware { get; private set; }

        /// <summary>
        /// Starts empty so that the unsubscribe loop in the first Populate has nothing to detach.
        /// </summary>
        public List<InfoPipette> PossiblePipettes { get; private set; }

        public int SelectedPipetteIndex
        {
            get { return selectedPipetteIndex; }
            // The setter refreshes the buttons on every assignment, even when the value does not
            // change.
            private set { selectedPipetteIndex = value; OnPipetteSelectedIndexChanged(); }
        }

        public LabwareCalibrationInterface()
        {
            InitializeComponent();
            PossiblePipettes = new List<InfoPipette>();
        }

        /// <summary>
        /// May be called again for a new labware; handlers are first removed from the previous
        /// pipette list so those pipettes no longer refresh this control.
        /// </summary>
        public void Populate(int slot, InfoLabware labware, List<InfoPipette> pipettes, bool enableCalibrate = true)
        {
            Slot = slot;
            Labware = labware;

            foreach (InfoPipette pipette in PossiblePipettes)
            {
                pipette.EvtHasTipsChanged -= OnHasTipsChanged;
            }

            PossiblePipettes = pipettes;
            // Falls back to OpentronsID when Name is null or empty.
            labelName.Text = String.IsNullOrEmpty(labware.Name) ? labware.OpentronsID : labware.Name;
            labelSlot.Text = "Slot " + slot.ToString();
            pictureBoxImage.Image = LabwareView.GetSmallImage(labware);

            // Resetting both images clears any check mark left by an earlier SetCalibrationResult.
            buttonCalibrateRight.Image = Properties.Resources.Calibrate_en_32;
            buttonCalibrateLeft.Image = Properties.Resources.Calibrate_en_32;

            foreach (InfoPipette pipette in pipettes)
            {
                string text = GetPipetteText(pipette);

                // If two pipettes share a mount, the later one's text wins; a pipette on neither
                // mount sets no text but is still subscribed.
                if (pipette.Mount == InfoPipettor.enMount.Left)
                {
                    buttonCalibrateLeft.Text = text;
                }
                else if (pipette.Mount == InfoPipettor.enMount.Right)
                {
                    buttonCalibrateRight.Text = text;
                }

                pipette.EvtHasTipsChanged += OnHasTipsChanged;
            }
            // Both buttons are shown first; with a single pipette, the button for the mount that
            // has no pipette is then hidden.
            buttonCalibrateLeft.Visible = true;
            buttonCalibrateRight.Visible = true;
            // This reduces to Count == 1, so with zero or two or more pipettes both buttons stay
            // visible.
            if (pipettes.Count != 2 && pipettes.Count == 1)
            {
                if (pipettes[0].Mount == InfoPipettor.enMount.Left)
                {
                    //Hide right button
                    buttonCalibrateRight.Visible = false;
                }
                else if (pipettes[0].Mount == InfoPipettor.enMount.Right)
                {
                    //Hide left button
                    buttonCalibrateLeft.Visible = false;
                }
            }

            // This assignment triggers a refresh before calibrateAllowed is updated, so the
            // explicit refresh at the end of Populate is needed to apply the new enableCalibrate
            // value.
            SelectedPipetteIndex = 0;

            calibrateAllowed = enableCalibrate;
            calibrationInfo = new LabwareCalibrationInfo(labware.OpentronsID);

            SetCalibrateButtonEnableState();
        }

        private string GetPipetteText(InfoPipette pipette)
        {
            return pipette.PipetteType.ToString() + " (" + pipette.Mount.ToString() + ")";
        }

        public void SetText(string text)
        {
            labelName.Text = text;
        }

        public void SetImage(Image image)
        {
            pictureBoxImage.Image = image;
        }

        #region Calibrate
        private void OnHasTipsChanged(object sender, EventArgs e)
        {
            SetCalibrateButtonEnableState();
        }

        private delegate void DelegateSetEnableState();

        /// <summary>
        /// Tip events may arrive off the UI thread, so the call is queued with BeginInvoke and this
        /// invocation returns; the queued call then runs on the UI thread.
        /// </summary>
        private void SetCalibrateButtonEnableState()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetEnableState(SetCalibrateButtonEnableState));
                return;
            }

            // Mix plate buttons follow only whether calibration is allowed. The index check skips
            // the update when the pipette list is empty.
            if (Labware.Type != InfoLabware.enLabwareType.MixPlate && SelectedPipetteIndex >= 0 && SelectedPipetteIndex < PossiblePipettes.Count)
            {
                foreach (InfoPipette pipette in PossiblePipettes)
                {
                    if (pipette.Mount == InfoPipettor.enMount.Right)
                    {
                        // Tip racks can be calibrated without tips, while other labware needs tips
                        // on that mount. For example, with calibrateAllowed true and HasTips
                        // false, a plate disables the button but a tip rack enables it.
                        buttonCalibrateRight.Enabled = calibrateAllowed && (pipette.HasTips || Labware.Type == InfoLabware.enLabwareType.TipRack);
                    }
                    else if (pipette.Mount == InfoPipettor.enMount.Left)
                    {
                        buttonCalibrateLeft.Enabled = calibrateAllowed && (pipette.HasTips || Labware.Type == InfoLabware.enLabwareType.TipRack);
                    }
                }
            }
            else if (Labware.Type == InfoLabware.enLabwareType.MixPlate)
            {
                buttonCalibrateLeft.Enabled = calibrateAllowed;
                buttonCalibrateRight.Enabled = calibrateAllowed;
            }
        }

        /// <summary>
        /// Marks the button of the selected pipette, not necessarily the one clicked, because only
        /// mix-plate clicks move the selection; the host may need to call SelectPipette first. On
        /// an empty list the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetCalibrationResult(bool calibrated)
        {
            if (PossiblePipettes[SelectedPipetteIndex].Mount == InfoPipettor.enMount.Left)
            {
                buttonCalibrateLeft.Image = calibrated ? Properties.Resources.Check_en_24 : Properties.Resources.Calibrate_en_32;
            }
            else if (PossiblePipettes[SelectedPipetteIndex].Mount == InfoPipettor.enMount.Right)
            {
                buttonCalibrateRight.Image = calibrated ? Properties.Resources.Check_en_24 : Properties.Resources.Calibrate_en_32;
            }
        }

        public void EnableCalibrate(bool enabled)
        {
            calibrateAllowed = enabled;

            SetCalibrateButtonEnableState();
        }

        /// <summary>
        /// Carries an InfoSlotCalibration built from the slot, labware and chosen pipette.
        /// </summary>
        public class CalibrateClickEventArgs : EventArgs
        {
            public InfoSlotCalibration Calibration { get; }

            public CalibrateClickEventArgs(int slot, InfoLabware labware, InfoPipette pipette)
            {
                Calibration = new InfoSlotCalibration(slot, labware, pipette);
            }
        }

        /// <summary>
        /// Uses the first pipette on the clicked button's mount and raises the event once. If no
        /// pipette is on that mount, nothing is raised.
        /// </summary>
        private void OnButtonCalibrateClick(object sender, EventArgs e)
        {
            if (sender == buttonCalibrateLeft)
            {
                for (int i = 0; i < PossiblePipettes.Count; i++)
                {
                    if (PossiblePipettes[i].Mount == InfoPipettor.enMount.Left)
                    {
                        if (Labware.Type == InfoLabware.enLabwareType.MixPlate)
                        {
                            SelectedPipetteIndex = i;
                        }
                        EvtCalibrate?.Invoke(this, new CalibrateClickEventArgs(Slot, Labware, PossiblePipettes[i]));
                        break;
                    }
                }
            }
            else if (sender == buttonCalibrateRight)
            {
                for (int i = 0; i < PossiblePipettes.Count; i++)
                {
                    if (PossiblePipettes[i].Mount == InfoPipettor.enMount.Right)
                    {
                        if (Labware.Type == InfoLabware.enLabwareType.MixPlate)
                        {
                            SelectedPipetteIndex = i;
                        }
                        EvtCalibrate?.Invoke(this, new CalibrateClickEventArgs(Slot, Labware, PossiblePipettes[i]));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handlers receive this control as sender and the slot calibration request in the
        /// arguments.
        /// </summary>
        public event EventHandler<CalibrateClickEventArgs> EvtCalibrate;

        void OnPipetteSelectedIndexChanged()
        {
            SetCalibrateButtonEnableState();
        }

        /// <summary>
        /// A pipette that is not in the list is ignored; equality decides the match, and the first
        /// equal entry is selected.
        /// </summary>
        public void SelectPipette(InfoPipette pipette)
        {
            if (PossiblePipettes.Contains(pipette))
            {
                int index = PossiblePipettes.IndexOf(pipette);
                if (index != -1)
                {
                    SelectedPipetteIndex = index;
                }
            }
        }
        #endregion

        #region CalibrationInfo
        /// <summary>
        /// ShowDialog blocks until the dialog closes, so the reset handler is attached only while
        /// the dialog is open and is removed before the view is disposed.
        /// </summary>
        private void OnButtonCalibrationInfoClick(object sender, EventArgs e)
        {
            using (CalibrationDataView view = new CalibrationDataView())
            {
                view.Initialize(Labware.Name, calibrationInfo);
                view.EvtReset += OnCalibrationOffsetsReset;

                view.StartPosition = FormStartPosition.CenterParent;
                view.ShowDialog();

                view.EvtReset -= OnCalibrationOffsetsReset;
            }
        }

        /// <summary>
        /// Re-raised with this control as sender so listeners know which slot row the reset came
        /// from.
        /// </summary>
        public event EventHandler<CalibrationDataView.CalibrationResetEventArgs> EvtCalibrationOffsetsReset;

        void OnCalibrationOffsetsReset(object sender, CalibrationDataView.CalibrationResetEventArgs e)
        {
            EvtCalibrationOffsetsReset?.Invoke(this, e);
        }

        /// <summary>
        /// A later Populate replaces this with a fresh LabwareCalibrationInfo.
        /// </summary>
        public void SetCalibrationData(LabwareCalibrationInfo data)
        {
            calibrationInfo = data;
        }
        #endregion

        #region Designer
        /// <summary>
        /// Disposes the container that owns the tooltip; child controls are disposed by the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a one-row table with six columns: slot (50), image (75), name filling the rest,
        /// left button (110), right button (110) and info button (28), so the left button sits
        /// before the right one.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.labelSlot = new Label();
            this.labelName = new Label();
            this.pictureBoxImage = new PictureBox();
            this.buttonCalibrateRight = new Button();
            this.buttonCalibrationInfo = new Button();
            this.buttonCalibrateLeft = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxImage)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 75F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28F));
            this.tableLayoutPanel1.Controls.Add(this.labelSlot, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelName, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBoxImage, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonCalibrateRight, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonCalibrationInfo, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonCalibrateLeft, 3, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(530, 47);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // labelSlot
            // 
            this.labelSlot.Anchor = AnchorStyles.None;
            this.labelSlot.AutoSize = true;
            this.labelSlot.Location = new Point(12, 17);
            this.labelSlot.Name = "labelSlot";
            this.labelSlot.Size = new Size(25, 13);
            this.labelSlot.TabIndex = 0;
            this.labelSlot.Text = "Slot";
            // 
            // labelName
            // 
            this.labelName.Anchor = AnchorStyles.Left;
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(135, 17);
            this.labelName.Margin = new Padding(10, 0, 3, 0);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(35, 13);
            this.labelName.TabIndex = 1;
            this.labelName.Text = "Name";
            // 
            // pictureBoxImage
            // 
            this.pictureBoxImage.Dock = DockStyle.Fill;
            this.pictureBoxImage.Location = new Point(53, 3);
            this.pictureBoxImage.Name = "pictureBoxImage";
            this.pictureBoxImage.Size = new Size(69, 41);
            this.pictureBoxImage.TabIndex = 8;
            this.pictureBoxImage.TabStop = false;
            // 
            // buttonCalibrateRight
            // 
            this.buttonCalibrateRight.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.buttonCalibrateRight.Image = Properties.Resources.Calibrate_en_32;
            this.buttonCalibrateRight.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonCalibrateRight.Location = new Point(395, 3);
            this.buttonCalibrateRight.Name = "buttonCalibrateRight";
            this.buttonCalibrateRight.Size = new Size(104, 41);
            this.buttonCalibrateRight.TabIndex = 6;
            this.buttonCalibrateRight.Text = "Right";
            this.buttonCalibrateRight.TextAlign = ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonCalibrateRight, "Calibrate the Labware");
            this.buttonCalibrateRight.UseVisualStyleBackColor = true;
            this.buttonCalibrateRight.Click += new EventHandler(this.OnButtonCalibrateClick);
            // 
            // buttonCalibrationInfo
            // 
            this.buttonCalibrationInfo.Anchor = AnchorStyles.None;
            this.buttonCalibrationInfo.BackgroundImageLayout = ImageLayout.Zoom;
            this.buttonCalibrationInfo.Image = Properties.Resources.info;
            this.buttonCalibrationInfo.Location = new Point(505, 11);
            this.buttonCalibrationInfo.Name = "buttonCalibrationInfo";
            this.buttonCalibrationInfo.Size = new Size(22, 24);
            this.buttonCalibrationInfo.TabIndex = 9;
            this.toolTip1.SetToolTip(this.buttonCalibrationInfo, "View Labware and Calibration Info");
            this.buttonCalibrationInfo.UseVisualStyleBackColor = true;
            this.buttonCalibrationInfo.Click += new EventHandler(this.OnButtonCalibrationInfoClick);
            // 
            // buttonCalibrateLeft
            // 
            this.buttonCalibrateLeft.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.buttonCalibrateLeft.Image = Properties.Resources.Calibrate_en_32;
            this.buttonCalibrateLeft.ImageAlign = ContentAlignment.MiddleRight;
            this.buttonCalibrateLeft.Location = new Point(285, 3);
            this.buttonCalibrateLeft.Name = "buttonCalibrateLeft";
            this.buttonCalibrateLeft.Size = new Size(104, 41);
            this.buttonCalibrateLeft.TabIndex = 10;
            this.buttonCalibrateLeft.Text = "Left";
            this.buttonCalibrateLeft.TextAlign = ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.buttonCalibrateLeft, "Calibrate the Labware");
            this.buttonCalibrateLeft.UseVisualStyleBackColor = true;
            this.buttonCalibrateLeft.Click += new EventHandler(this.OnButtonCalibrateClick);
            // 
            // LabwareCalibrationInterface
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "LabwareCalibrationInterface";
            this.Size = new Size(530, 47);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)(this.pictureBoxImage)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
